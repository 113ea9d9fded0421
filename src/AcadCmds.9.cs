/*
 * Builds level-by-level summaries of building entities whose layers carry a level number. One
 * command writes a label at a picked point, built from the floor types of the entities that
 * contain that point, and another command erases those labels. The helper methods group entities
 * or their areas by level, block number and floor type into BloqueCollection tables or
 * BloqueEdificado lists, or they sum areas by area type on the C_REFAREAS layer. Most methods
 * select entities with SelectAll and read each entity's floor type, block number and void flag
 * through Common and AcXRecord inside a transaction. Problems are reported as Spanish message
 * text. Only the two commands commit their transactions; every other method only reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using BRIVINO.Catastro.Geometria;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Formulario;

namespace BRIVINO.Catastro.Formulario
{
    public sealed partial class AcadCmds : IExtensionApplication
    {

        /// <summary>
        /// Counts how many entities, by floor type, contain the point pt, as a net value. Each
        /// entity that contains the point adds 1 to the count for its type, and a void polygon adds
        /// -1 instead. For example, two Piso outlines and one void Piso outline that all contain
        /// the point leave Piso at 2-1 = 1. Levels that contain the point are added to niveles once
        /// each. Floor types not already in cuentaniveles are added as new keys, so the caller's
        /// loops see them too.
        /// </summary>
        private void contar_tipopisos_y_niveles(Transaction trans, SelectionSet ss1, Point3d pt, int sub_suelos, int pisos, Dictionary<TipoPlanta, int> cuentaniveles, List<int> niveles, out string mensajes)
        {
            // The messages are rebuilt on every call, so a caller that runs this twice must read
            // them between calls.
            mensajes = "";
            foreach (SelectedObject selitem in ss1)
            {
                Entity item = trans.GetObject(selitem.ObjectId, OpenMode.ForRead) as Entity;

                // An open polyline is reported and skipped whatever its level, because a
                // containment test needs a closed outline.
                if (item is Polyline && !(item as Polyline).Closed)
                    mensajes += "\nLa entidad '" + item.GetType().Name + "' en la capa \"" + item.Layer + "\" esta abierta!.";
                else
                {
                    int nivel = CapaDibujo.NivelCapa(item.Layer);

                    // The allowed range runs from -sub_suelos to pisos, both ends included, so
                    // with 2 basements and 5 floors only levels -2 to 5 are counted. An entity
                    // outside that range is reported even when it does not contain the point.
                    if (nivel >= sub_suelos * -1 && nivel<=pisos)
                    {
                        if (NTSGeom.CoordinateInPolygon(pt.X, pt.Y, item))
                        {
                            if (!niveles.Contains(nivel))
                                niveles.Add(nivel);
                            TipoPlanta tplanta = Common.GetTipoPlantaEntidad(trans, item);
                            PoligonoVacio pvacio = AcXRecord.GetPoligonoVacio(trans, item);
                            // A void polygon subtracts its count instead of adding to it, so a
                            // void drawn over a floor cancels that floor at this point.
                            int scale = (pvacio == PoligonoVacio.Vacio) ? (-1) : (1);

                            if (cuentaniveles.ContainsKey(tplanta))
                            {
                                cuentaniveles[tplanta] += scale;
                            }
                            else
                            {
                                cuentaniveles.Add(tplanta, scale);
                            }
                        }
                    }
                    else
                        mensajes += "\nLa entidad '" + item.GetType().Name + "' en la capa \"" + item.Layer + "\" esta fuera de los niveles definidos!.";
                }
            }
        }

        /// <summary>
        /// Command that labels a picked point with a text listing the floor types stacked at that
        /// point. It needs the initial parameters to be defined first. The text is placed on layer
        /// C_REFPISOS, which c_borrartextopiso later clears.
        /// </summary>
        [CommandMethod("c_textotipopiso")]
        public void DrawNomenclatura()
        {
            Document doc1 = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc1.Editor;
            InitParams info = GetInitObject();
            
            if (info == null)
            {
                ed.WriteMessage("\nPrimero debe definir los parametros iniciales.");
                return;
            }

            PromptPointOptions ppo2 = new PromptPointOptions("\nDesigne punto (ubicación texto):");
            PromptPointResult ppr2 = ed.GetPoint(ppo2);
            if (ppr2.Status == PromptStatus.OK)
            {
                // The layer is created before the transaction starts and outside it, so it stays
                // even if no text is drawn later.
                if (!CheckExistLayer("C_REFPISOS"))
                {
                    string msg;
                    CreateLayer("C_REFPISOS", null, Color.FromColorIndex(ColorMethod.ByAci, 5), out msg);
                }

                using (Transaction tr = doc1.TransactionManager.StartTransaction())
                {
                    List<string> niveleslist = new List<string>();
                    List<int> niveles = new List<int>();

                    // The first pass counts only these five upper-floor types. Seeding them with 0
                    // fixes which types take part and the order they are listed in, before any
                    // others that contar_tipopisos_y_niveles adds.
                    Dictionary<TipoPlanta, int> cuentaniveles = new Dictionary<TipoPlanta, int>();
                    cuentaniveles.Add(TipoPlanta.Piso, 0);
                    cuentaniveles.Add(TipoPlanta.Aticco, 0);
                    cuentaniveles.Add(TipoPlanta.Azotea, 0);
                    cuentaniveles.Add(TipoPlanta.Cubierta, 0);
                    cuentaniveles.Add(TipoPlanta.Torreta, 0);
                    string mensajes;

                    SelectionFilter filter = new SelectionFilter(AcFiltros.getFiltroConstrucciones(GrupoNiveles.PisosAtico).ToArray());

                    PromptSelectionResult psr = ed.SelectAll(filter);
                    if (psr.Status == PromptStatus.OK)
                    {
                        // The first pass uses the PisosAtico level group. The levels it collects
                        // are cleared before the second pass, so they do not affect the "v"
                        // suffix.
                        contar_tipopisos_y_niveles(tr, psr.Value, ppr2.Value, info.NumeroSotanos, info.NumeroPisos, cuentaniveles, niveles, out mensajes);

                        if (mensajes != string.Empty)
                            ed.WriteMessage(mensajes);

                        foreach (TipoPlanta piso in cuentaniveles.Keys)
                        {
                            int n = cuentaniveles[piso];
                            // Types whose net count is zero or negative, for example when voids
                            // cancel them, are left out of the label.
                            if (n > 0)
                            {
                                int clavepiso = (int)piso;
                                // In this pass a count of 1 is written without a number, while
                                // larger counts are written before the type key; a count of 3
                                // gives "3" followed by the TipoPlantaClave name of that type.
                                string keytipopiso = (n == 1) ? ("") : n.ToString();
                                keytipopiso += ((TipoPlantaClave)clavepiso).ToString();
                                niveleslist.Add(keytipopiso);
                            }
                        }
                    }
                    // The same dictionary is reused for the second pass with lower-floor and
                    // intermediate types. Clearing it first keeps the upper-floor counts from
                    // being listed twice.
                    cuentaniveles.Clear();
                    cuentaniveles.Add(TipoPlanta.Normal, 0);
                    cuentaniveles.Add(TipoPlanta.Volado, 0);
                    cuentaniveles.Add(TipoPlanta.Altillo, 0);
                    cuentaniveles.Add(TipoPlanta.Entrepiso, 0);
                    cuentaniveles.Add(TipoPlanta.Mezanine, 0);
                    cuentaniveles.Add(TipoPlanta.Parqueo, 0);
                    cuentaniveles.Add(TipoPlanta.SemiSotano, 0);

                    niveles.Clear();
                    SelectionFilter filter2 = new SelectionFilter(AcFiltros.getFiltroConstrucciones(GrupoNiveles.SotanosPisos).ToArray());

                    PromptSelectionResult psr2 = ed.SelectAll(filter2);
                    if (psr2.Status == PromptStatus.OK)
                    {
                        contar_tipopisos_y_niveles(tr, psr2.Value, ppr2.Value, info.NumeroSotanos, info.NumeroPisos, cuentaniveles, niveles, out mensajes);
                        if (mensajes != string.Empty)
                            ed.WriteMessage(mensajes);

                        foreach (TipoPlanta piso in cuentaniveles.Keys)
                        {
                            int n = cuentaniveles[piso];
                            if (n > 0)
                            {
                                int clavepiso = (int)piso;
                                string keytipopiso = ((TipoPlantaClave)clavepiso).ToString();
                                // Unlike the first pass, the count is always written for the type
                                // key "P", even when it is 1.
                                string cvez1 = (n == 1 && keytipopiso != "P") ? ("") : n.ToString();
                                // A "v" suffix is added to every entry of this pass unless level 1
                                // was among the levels that contained the point in this second
                                // pass.
                                cvez1 = cvez1 + keytipopiso + ((niveles.Contains(1)) ? "" : "v");

                                niveleslist.Add(cvez1);
                            }
                        }
                    }

                    // Entries are joined with "+", upper-floor types first, then the second pass.
                    // If nothing was counted the string is empty, no text is drawn and the
                    // transaction ends without a commit.
                    string texto = String.Join("+", niveleslist.ToArray());
                    if (texto != null && texto != string.Empty)
                    {
                        try
                        {
                            double sc = GetScaleFactor();

                            // This rewrites every "Bv" sequence in the joined text as "B",
                            // wherever it appears, and it runs after the suffixes were added.
                            texto = texto.Replace("Bv", "B");
                            Database db = doc1.Database;

                            BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                            BlockTableRecord btr = (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead);

                            DBText dbText = new DBText();
                            dbText.SetDatabaseDefaults();
                            dbText.TextString = texto;
                            dbText.Layer = "C_REFPISOS";
                            // Colour index 256 is ByLayer, so the text takes the blue colour given
                            // to C_REFPISOS when it was created.
                            dbText.ColorIndex = 256;

                            // The text height is the H_TEXTO2 constant times the drawing scale
                            // factor, so the label keeps the same size relative to the plot at any
                            // scale.
                            dbText.Height = H_TEXTO2 * sc;
                            dbText.Position = ppr2.Value;

                            dbText.HorizontalMode = TextHorizontalMode.TextCenter;

                            // With any justification other than left, AutoCAD places the text from
                            // AlignmentPoint rather than Position. The centre mode was just set,
                            // so this branch runs and anchors the text's centre on the picked
                            // point.
                            if (dbText.HorizontalMode != TextHorizontalMode.TextLeft)
                            {
                                dbText.AlignmentPoint = new Point3d(ppr2.Value.X, ppr2.Value.Y, ppr2.Value.Z);
                            }

                            dbText.VerticalMode = TextVerticalMode.TextVerticalMid;

                            // The model space record was opened for read and has to be upgraded
                            // before an entity can be appended to it.
                            btr.UpgradeOpen();
                            btr.AppendEntity(dbText);

                            tr.AddNewlyCreatedDBObject(dbText, true);
                            tr.Commit();
                        }
                        catch (System.Exception ex)
                        {
                            // On failure the transaction is disposed without a commit, so the text
                            // is not added to the drawing.
                            doc1.Editor.WriteMessage("\nError: {0}", ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one BloqueEdificado per block, numbered from 1 to nrobloques. Each qualifying
        /// entity is converted to an Entidad and filed under its block and level, grouped in one
        /// CapaPlanta per level. If the selection finds nothing, the blocks are returned with only
        /// their base levels and no plantas.
        /// </summary>
        public List<BloqueEdificado> GetBloquesEdificados(int nrobloques, int sotanos, int pisos, BloqueCollection bloniveles, StringBuilder mensajes)
        {
            List<BloqueEdificado> bloques = new List<BloqueEdificado>();

            for (int i = 0; i < nrobloques; i++)
            {
                BloqueEdificado bloque = new BloqueEdificado(i + 1);
                // Base levels are copied only when the stored collection has no more blocks than
                // requested, and they always come from its first row, indexed by block; blocks
                // past its last column keep a base level of 0.
                if (bloniveles != null && bloniveles.NumeroBloques <= nrobloques && i < bloniveles.NumeroBloques)
                {
                    ItemBloques item = bloniveles[0];
                    decimal nivelbase = bloniveles[0][i];
                    bloque.NivelBase = (nivelbase);
                }

                bloques.Add(bloque);
            }

            Document doc1 = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            SelectionFilter filter = new SelectionFilter(AcFiltros.getFiltroConstrucciones(GrupoNiveles.Todos).ToArray());

            PromptSelectionResult psr = doc1.Editor.SelectAll(filter);

            if (psr.Status == PromptStatus.OK)
            {
                using (Transaction tr = doc1.TransactionManager.StartTransaction())
                {
                    foreach (SelectedObject item in psr.Value)
                    {
                        Entity ent = tr.GetObject(item.ObjectId, OpenMode.ForRead) as Entity;

                        // Entities that fail VerificarPoligono are skipped here without a message
                        // of their own, so any report has to come from that call.
                        if (Utility.VerificarPoligono(ent, mensajes))
                        {
                            string entname = ent.GetType().Name;
                            string layer = ent.Layer;
                            int nivel = CapaDibujo.NivelCapa(layer);

                            // Level 0 is excluded, along with anything outside -sotanos to pisos.
                            // Levels used here run from the basements up, skipping zero.
                            if (nivel >= sotanos * -1 && nivel <= pisos && nivel != 0)
                            {
                                int nrobloque = Common.GetNumeroBloqueEntidad(tr, ent);

                                // A valid block number runs from 1 to nrobloques and is used as
                                // bloques[nrobloque - 1]. Zero means no block was assigned, and
                                // negative numbers or numbers above the range fall into the
                                // invalid branch.
                                if (nrobloque > 0 && nrobloque <= nrobloques)
                                {
                                    TipoPlanta tplanta = Common.GetTipoPlantaEntidad(tr, ent);
                                    PCTipoVoladizo tvoladizo = AdminTerritorial.GetTipoVoladizo(ent);
                                    PCModoCalculoArea modoCalculoArea = AcXRecord.GetPCModoCalculoArea(tr,ent);
                                    Entidad nuevaentidad = Utility.EntidadFromEntity(ent);
                                    if (nuevaentidad != null)
                                    {
                                        CapaPlanta nuevocapaplanta = bloques[nrobloque - 1].BuscarPorNivel(nivel);
                                        // The CapaPlanta for a level is created by the first
                                        // entity found on that level in that block. Its LayerName
                                        // comes from that first entity's layer.
                                        if(nuevocapaplanta==null)
                                        {
                                            nuevocapaplanta = new CapaPlanta(nivel, nrobloque);
                                            nuevocapaplanta.LayerName = layer;
                                            bloques[nrobloque - 1].Plantas.Add(nuevocapaplanta);
                                        }
                                        PoligonoVacio poligonovacio = AcXRecord.GetPoligonoVacio(tr, ent);
                                        // Void polygons are kept but marked negative, so their
                                        // area can be taken away from the planta's total.
                                        if (poligonovacio == PoligonoVacio.Vacio)
                                            nuevaentidad.IsNegative = true;
                                        // The voladizo type and the area mode are stored as
                                        // attributes only when they differ from their defaults
                                        // (Indefinido and Automatico), as their integer enum
                                        // values.
                                        if (tvoladizo != PCTipoVoladizo.Indefinido)
                                            nuevaentidad.SetAttribute("TIPO_VOLADIZO", ((int)tvoladizo).ToString());
                                        if (modoCalculoArea != PCModoCalculoArea.Automatico)
                                            nuevaentidad.SetAttribute("MODO_CALCULO_AREA", ((int)modoCalculoArea).ToString());

                                        nuevocapaplanta.AddPiso(nuevaentidad, tplanta);
                                    }
                                    else
                                    {
                                        mensajes.AppendLine("No se pudo convertir la entidad '" + entname + "' de la capa '" + layer + "'.");
                                    }
                                }
                                else if (nrobloque == 0)
                                {
                                    mensajes.AppendLine("La entidad '" + entname + "' en la capa '" + layer + "' no tiene asignado Número de Bloque.");
                                }
                                else
                                {
                                    mensajes.AppendLine("E número de Bloque de La entidad '" + entname + "' en la capa '" + layer + "' no es valido.");
                                }
                            }
                            else
                            {
                                mensajes.AppendLine("La entidad '" + entname + "' en la capa '" + layer + "' esta fuera de los niveles o pisos definidos.");
                            }
                        }
                    }
                }
            }
            return bloques;
        }
        /// <summary>
        /// Builds an area table with one row per level and one column per block. The rows run from
        /// the lowest basement to -1 and then 1 to pisos; for example, 2 basements and 3 floors
        /// give levels -2, -1, 1, 2 and 3. Level 0 gets no row. Azotea, Torreta and Cubierta areas
        /// go to a separate terrace-and-balcony row. The table also gets the total, useful and
        /// uncovered sums as formatted attributes.
        /// </summary>
        private BloqueCollection GetSuperficieBloques(int nrobloques, int sotanos, int pisos, StringBuilder msgs)
        {
            BloqueCollection bloniveles = new BloqueCollection("PLANTAS", nrobloques);
            int nivelmin = sotanos * (-1);

            for (int i = nivelmin; i < 0; i++)
            {
                string descripcion = CapaDibujo.NombreCapa(i);
                ItemBloques item = new ItemBloques(descripcion, nrobloques);
                bloniveles.AddItem(item);
            }
            for (int i = 1; i <= pisos; i++)
            {
                string descripcion = CapaDibujo.NombreCapa(i);
                ItemBloques item = new ItemBloques(descripcion, nrobloques);
                bloniveles.AddItem(item);
            }

            // The terrace row is filled during the loop but added to the table only at the end,
            // and only if it holds a positive sum.
            ItemBloques itemterrazas = new ItemBloques("(TERRAZA+BALCON)", nrobloques);
            itemterrazas.SetAttribute("DESCRIPCION", "(T+B)");
     
            Document doc1 = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc1.Editor;
            List<TypedValue> filtro = AcFiltros.getFiltroConstrucciones();
            SelectionFilter filter = new SelectionFilter(filtro.ToArray());
            PromptSelectionResult psr = ed.SelectAll(filter);

            if (psr.Status == PromptStatus.OK)
            {
                List<TipoPlanta> ignorartipos = new List<TipoPlanta>();
                ignorartipos.Add(TipoPlanta.Azotea);
                ignorartipos.Add(TipoPlanta.Torreta);
                ignorartipos.Add(TipoPlanta.Cubierta);

                using (Transaction tr = doc1.TransactionManager.StartTransaction())
                {
                    double sumatotal = 0;
                    double sumaUtil = 0;
                    double sumaDescubiertos = 0;

                    for (int i = 0; i < psr.Value.Count; i++)
                    {
                        Entity ent = tr.GetObject(psr.Value[i].ObjectId, OpenMode.ForRead) as Entity;

                        string entname = ent.GetType().Name;
                        string layer = ent.Layer;

                        // Rows are found by exact match between the entity's layer name and the
                        // level name from CapaDibujo.NombreCapa. Entities on any other layer are
                        // reported and not counted.
                        ItemBloques nivelitem = bloniveles.GetByDescription(layer);

                        if (nivelitem == null)
                            msgs.AppendLine("La entidad '" + entname + "' en la capa '" + layer + "' esta fuera de los niveles definidos.");
                        else
                        {
                            double areaneta;

                            if (!Utility.GetAreaPoligono2(tr, ent, out areaneta, msgs))
                                continue;

                            // Each area is rounded to 2 decimals before it is added, so the totals
                            // are sums of rounded values rather than rounded sums.
                            areaneta = Math.Round(areaneta, 2);

                            TipoPlanta tplanta = Common.GetTipoPlantaEntidad(tr, ent);
                            int nrobloque = Common.GetNumeroBloqueEntidad(tr, ent);
                            if (nrobloque == 0)
                                msgs.AppendLine("La entidad '" + entname + "' en la capa '" + layer + "' no tiene Numero de bloque asignado.");
                            else if (nrobloque > nrobloques)
                                msgs.AppendLine("La entidad '" + entname + "' en la capa '" + layer + "' tiene el Número Bloque fuera del rango.");
                            else
                            {
                                // Block columns are addressed by keys such as "B3" for block 3.
                                // Block 0 and numbers above nrobloques are reported instead of
                                // summed.
                                string descriptor = "B" + nrobloque.ToString();
                                if (!ignorartipos.Contains(tplanta))
                                {
                                    nivelitem[descriptor] += (decimal)areaneta;
                                    sumaUtil += areaneta;
                                }
                                else
                                {
                                    itemterrazas[descriptor] += (decimal)areaneta;
                                    sumaDescubiertos += areaneta;
                                }
                                // The total gets every counted area, so it always equals sumaUtil
                                // plus sumaDescubiertos.
                                sumatotal += areaneta;
                            }
                        }
                    }

                    Dictionary<string, string> tipoplantas = null;
                    tipoplantas = getLayerAlias(tr, doc1.Database, sotanos, pisos);

                    // Level rows whose layer name has an alias get the alias as DESCRIPCION and
                    // keep the original name as LAYER_NAME. The terrace row is not in the table
                    // yet, so it keeps its "(T+B)" description.
                    foreach (ItemBloques item in bloniveles)
                    {
                        if (tipoplantas.ContainsKey(item.Descripcion))
                        {
                            string alias = tipoplantas[item.Descripcion];
                            item.SetAttribute("LAYER_NAME", item.Descripcion);
                            item.SetAttribute("DESCRIPCION", alias);
                        }
                    }
                    if (itemterrazas.SumarValores() > 0)
                    {
                        bloniveles.AddItem(itemterrazas);
                    }

                    System.Globalization.NumberFormatInfo nFormat = Utility.NFI;

                    // The three totals are set only when the selection found entities; otherwise
                    // the table has its rows but no total attributes.
                    bloniveles.SetAttribute("SUPERFICIE_CONSTRUIDA_TOTAL", sumatotal.ToString(nFormat));
                    bloniveles.SetAttribute("SUPERFICIE_CONSTRUIDA_UTIL", sumaUtil.ToString(nFormat));
                    bloniveles.SetAttribute("SUPERFICIE_DESCUBIERTA", sumaDescubiertos.ToString(nFormat));
                }
            }

            bloniveles.RoundValues(2);
            return bloniveles;
        }
        /// <summary>
        /// Builds a table of polygon areas per block with one row per pair of level layer and floor
        /// type, such as "L$Piso" for the Piso areas on layer L. A row is created the first time a
        /// pair is seen, so rows follow the order of levels and then the order in which the
        /// entities were found. Each level layer is selected separately with its own read-only
        /// transaction.
        /// </summary>
        private BloqueCollection getSupBloquesTipoPlanta(int nrobloques, int sotanos, int pisos, StringBuilder msgs)
        {
            List<string> nombrecapas = new List<string>();
            int nivelmin = sotanos * (-1);

            for (int i = nivelmin; i < 0; i++)
            {
                string descripcion = CapaDibujo.NombreCapa(i);
                nombrecapas.Add(descripcion);
            }
            for (int i = 1; i <= pisos; i++)
            {
                string descripcion = CapaDibujo.NombreCapa(i);
                nombrecapas.Add(descripcion);
            }

            Document doc1 = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc1.Editor;

            List<TipoPlanta> ignorartipos = new List<TipoPlanta>();
            ignorartipos.Add(TipoPlanta.Azotea);
            ignorartipos.Add(TipoPlanta.Torreta);
            ignorartipos.Add(TipoPlanta.Cubierta);

            BloqueCollection supbloques = new BloqueCollection("NIVELES", nrobloques);
            foreach (string layer in nombrecapas)
            {
                List<TypedValue> filtro = AcFiltros.getFiltroPoligonos(layer);
                SelectionFilter filter = new SelectionFilter(filtro.ToArray());
                PromptSelectionResult psr = ed.SelectAll(filter);
                if (psr.Status == PromptStatus.OK)
                {
                    using (Transaction tr = doc1.TransactionManager.StartTransaction())
                    {
                        for (int i = 0; i < psr.Value.Count; i++)
                        {
                            Entity ent = tr.GetObject(psr.Value[i].ObjectId, OpenMode.ForRead) as Entity;

                            string entname = ent.GetType().Name;
                            string entlayer = ent.Layer;

                            double areaneta;
                            if (!Utility.GetAreaPoligono2(tr, ent, out areaneta, msgs))
                                continue;

                            areaneta = Math.Round(areaneta, 2);

                            TipoPlanta tplanta = Common.GetTipoPlantaEntidad(tr, ent);
                            int nrobloque = Common.GetNumeroBloqueEntidad(tr, ent);
                            // Block numbers above the range, or 0, are reported only when a
                            // message builder was passed, and they are skipped in either case.
                            if (nrobloque > nrobloques)
                            {
                                if (msgs != null)
                                    msgs.AppendLine("Numero de bloque fuera del intervalo en capa " + entlayer);
                                continue;
                            }

                            if (nrobloque == 0)
                            {
                                if (msgs != null)
                                    msgs.AppendLine("Entidad sin número de bloque asignado " + entlayer);
                                continue;
                            }

                            string nivel = entlayer + "$" + tplanta.ToString();

                            ItemBloques item = supbloques.GetByDescription(nivel);

                            if (item == null)
                            {
                                item = new ItemBloques(nivel, nrobloques);
                                // LAYER_NAME records the level layer being scanned, and the floor
                                // type is stored apart from the combined row description.
                                item.SetAttribute("LAYER_NAME", layer);
                                item.SetAttribute("TipoPlanta", tplanta.ToString());
                                supbloques.AddItem(item);
                            }

                            string indblq = "B" + nrobloque.ToString();

                            item[indblq] += (decimal)areaneta;
                        }

                    }
                }
                // Rounding runs after each level layer, so the values are rounded to 2 decimals
                // again after every layer is scanned.
                supbloques.RoundValues(2);
            }

            return supbloques;
        }
        /// <summary>
        /// Rebuilds the levels table for the current number of blocks and levels. It starts from
        /// BuildNivelesBase, adds one empty row per level (level 0 skipped), and copies each block
        /// column from the old table through ActualizarBloque.
        /// </summary>
        private BloqueCollection ActualizarNivelesBloque(BloqueCollection bloniveles, int nrobloques, int sotanos, int pisos, StringBuilder msgs)
        {
            BloqueCollection newbloniveles = BloqueCollection.BuildNivelesBase(nrobloques);

            int nivel = sotanos * (-1);

            for (int i = nivel; i < 0; i++)
            {
                string descripcion = CapaDibujo.NombreCapa(i);
                ItemBloques item = new ItemBloques(descripcion, nrobloques);
                newbloniveles.AddItem(item);
            }
            for (int i = 1; i <= pisos; i++)
            {
                string descripcion = CapaDibujo.NombreCapa(i);
                ItemBloques item = new ItemBloques(descripcion, nrobloques);
                newbloniveles.AddItem(item);
            }
            if (bloniveles != null)
            {
                // This changes the caller's table, so its block count matches nrobloques before
                // its columns are read. The loop then runs over exactly nrobloques columns.
                bloniveles.NumeroBloques = nrobloques;
                for (int i = 0; i < bloniveles.NumeroBloques; i++)
                {
                    var cols = bloniveles.ValoresBloque(i);
                    newbloniveles.ActualizarBloque(i, cols, false);
                }
            }

            return newbloniveles;
        }

        /// <summary>
        /// Command that erases the labels written by c_textotipopiso after the user confirms. Only
        /// the answer "Si" erases anything; "No", pressing Enter (allowed by AllowNone, which gives
        /// a None status) or cancelling leaves the drawing unchanged.
        /// </summary>
        [CommandMethod("c_borrartextopiso")]
        public void BorrarDescTipoPiso()
        {
            Document doc1 = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc1.Editor;
            PromptKeywordOptions pko = new PromptKeywordOptions("Borrar anotaciones Tipo Piso?");
            pko.Keywords.Add("Si");
            pko.Keywords.Add("No");
            pko.AppendKeywordsToMessage = true;
            pko.AllowNone = true;

            PromptResult pr = ed.GetKeywords(pko);
            if (pr.Status == PromptStatus.OK)
            {
                if (pr.StringResult == "Si")
                {
                    List<TypedValue> filtro = new List<TypedValue>();
                    // DXF code 0 matches the entity type and code 8 matches the layer. Only
                    // single-line TEXT on C_REFPISOS is matched, which is the DBText that
                    // c_textotipopiso creates.
                    filtro.Add(new TypedValue((int)DxfCode.Start, "TEXT"));
                    filtro.Add(new TypedValue(8, "C_REFPISOS"));

                    SelectionFilter filter = new SelectionFilter(filtro.ToArray());
                    PromptSelectionResult psr = ed.SelectAll(filter);
                    if (psr.Status == PromptStatus.OK)
                    {
                        using (Transaction tr = doc1.TransactionManager.StartTransaction())
                        {
                            for (int i = 0; i < psr.Value.Count; i++)
                            {
                                // Each label is opened for write, because Erase needs a write-open
                                // object. The erasures take effect only when the commit that
                                // follows succeeds.
                                Entity item = tr.GetObject(psr.Value[i].ObjectId, OpenMode.ForWrite) as Entity;
                                item.Erase();
                            }
                            tr.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums the areas of the closed shapes on layer C_REFAREAS by their area type, read from
        /// AcXRecord. Each area is rounded to 2 decimals before it is added. The result has keys
        /// only for the types found, and it is empty when the layer has no entities or none give an
        /// area.
        /// </summary>
        private Dictionary<TipoAreaPredio, double> GetAreasConflicto(StringBuilder mensajes)
        {
            Dictionary<TipoAreaPredio, double> areasTipo = new Dictionary<TipoAreaPredio, double>();

            Document doc1 = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (Transaction tr = doc1.TransactionManager.StartTransaction())
            {
                // The filter matches on layer name alone, so every entity type on the layer is
                // read. GetAreaPoligono2 decides which ones give an area.
                TypedValue[] filtro = new TypedValue[1] { new TypedValue((int)DxfCode.LayerName, "C_REFAREAS") };
                SelectionFilter filter = new SelectionFilter(filtro);
                PromptSelectionResult psr = doc1.Editor.SelectAll(filter);

                if (psr.Status == PromptStatus.OK)
                {
                    foreach (SelectedObject item in psr.Value)
                    {
                        Entity ent = tr.GetObject(item.ObjectId, OpenMode.ForRead) as Entity;

                        string entname = ent.GetType().Name;
                        string layer = ent.Layer;

                        double area;

                        if (Utility.GetAreaPoligono2(tr, ent, out area, mensajes))
                        {
                            TipoAreaPredio tipoArea = AcXRecord.GetTipoAreaIdentificada(tr, ent);
                            area = Math.Round(area, 2);
                            if (areasTipo.ContainsKey(tipoArea))
                            {
                                areasTipo[tipoArea] += area;
                            }
                            else
                            {
                                areasTipo.Add(tipoArea, area);
                            }
                        }
                    }
                }
            }
            return areasTipo;
        }

    }
}
