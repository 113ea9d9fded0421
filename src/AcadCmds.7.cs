/*
 * Creates the cadastral drawing's layers, reads layers and their entities into CapaDibujo objects,
 * and exposes AutoCAD commands that turn off groups of layers and that write or show a block
 * number on construction polygons. CrearCapasIniciales uses InitParams to decide which layers are
 * needed and routes each one through the level-based CreateLayer, which picks a name, alias and
 * color. That call then reaches the string-based CreateLayer, which adds a LayerTableRecord in its
 * own transaction. SetCapasDibujo and getCapasAdicionales call getCapaDibujoFromLayerName inside
 * one shared read-only transaction, select every entity on each layer by name, and convert each
 * one with Utility.EntidadFromEntity. The block commands keep the last chosen block number in the
 * database's Useri5 variable, so it becomes the next default.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Geometria;
using System.Text;
using Autodesk.AutoCAD.Colors;
using System.Linq;

namespace BRIVINO.Catastro.Formulario
{
    public sealed partial class AcadCmds : IExtensionApplication
    {
        #region Metodos Privados

        /// <summary>
        /// Creates the layers the registration type needs: the lot layer (level 0) when
        /// RequiereLote, one layer per floor and basement when RequiereNiveles, the PH layers only
        /// for VERTICAL, and four reference layers in every case. The callees skip existing layers
        /// without a message, and a successful creation also leaves msg empty. So repeated runs
        /// only add missing layers, and the printed text lists only names that ValidateSymbolName
        /// rejected.
        /// </summary>
        private void CrearCapasIniciales(InitParams iparams)
        {
            // showMsg collects the text from every call, while msg is overwritten by each out
            // parameter.
            string showMsg = "", msg;

            TipoRegistroPredio TipoRegistro = iparams.TipoRegistro;

            if (PredioCatastro.RequiereLote(TipoRegistro))
            {
                CreateLayer(0, out msg);
                showMsg += msg;
            }

            if (PredioCatastro.RequiereNiveles(TipoRegistro))
            {
                // Floors are positive levels 1..NumeroPisos; a NumeroPisos of zero or less creates
                // no floor layers.
                for (int i = 1; i <= iparams.NumeroPisos; i++)
                {
                    CreateLayer(i, out msg);
                    showMsg += msg;
                }

                for (int i = 1; i <= iparams.NumeroSotanos; i++)
                {
                    // Basements are stored as negative levels: NumeroSotanos = 2 gives levels -1
                    // and -2, which CreateLayer(int) treats as basements with aliases "1S" and
                    // "2S".
                    CreateLayer(i * -1, out msg);
                    showMsg += msg;
                }

                // The floor-reference layer exists only when the registration type uses levels.
                Color clrref = Color.FromColorIndex(ColorMethod.ByAci, 32);
                CreateLayer("C_REFPISOS", null, clrref, out msg);
                showMsg += msg;
            }

            if (TipoRegistro == TipoRegistroPredio.VERTICAL)
            {
                Color clrph0 = Color.FromColorIndex(ColorMethod.ByAci, (short)CapaDibujo.ColorCapaPH(TipoPoligonoPH.PORCION_PH));
                CreateLayer(CapaDibujo.NombreCapaPH(TipoPoligonoPH.PORCION_PH), null, clrph0, out msg);
                showMsg += msg;

                // The owners layer and the common-area layer are created only in CREACION mode;
                // the other PH layers are created for every vertical record.
                if (iparams.ModoPH == TipoModoPH.CREACION)
                {
                    Color clrph1 = Color.FromColorIndex(ColorMethod.ByAci, (short)CapaDibujo.ColorCapaPH(TipoPoligonoPH.PROPIETARIOS_PH));
                    CreateLayer(CapaDibujo.NombreCapaPH(TipoPoligonoPH.PROPIETARIOS_PH), null, clrph1, out msg);
                    showMsg += msg;
                }

                Color clrph2 = Color.FromColorIndex(ColorMethod.ByAci, (short)CapaDibujo.ColorCapaPH(TipoPoligonoPH.PREDIO_SUPERFICIE));
                CreateLayer(CapaDibujo.NombreCapaPH(TipoPoligonoPH.PREDIO_SUPERFICIE), null, clrph2, out msg);
                showMsg += msg;

                Color clrph3 = Color.FromColorIndex(ColorMethod.ByAci, (short)CapaDibujo.ColorCapaPH(TipoPoligonoPH.VOLUMEN_PH));
                CreateLayer(CapaDibujo.NombreCapaPH(TipoPoligonoPH.VOLUMEN_PH), null, clrph3, out msg);
                showMsg += msg;

                if (iparams.ModoPH == TipoModoPH.CREACION)
                {
                    Color clrph4 = Color.FromColorIndex(ColorMethod.ByAci, (short)CapaDibujo.ColorCapaPH(TipoPoligonoPH.AREA_COMUN));
                    CreateLayer(CapaDibujo.NombreCapaPH(TipoPoligonoPH.AREA_COMUN), null, clrph4, out msg);
                    showMsg += msg;
                }

                Color clrph5 = Color.FromColorIndex(ColorMethod.ByAci, (short)CapaDibujo.ColorCapaPH(TipoPoligonoPH.BIEN_COMUN));
                CreateLayer(CapaDibujo.NombreCapaPH(TipoPoligonoPH.BIEN_COMUN), null, clrph5, out msg);
                showMsg += msg;
            }

            // otras capas
            Color clr;
            // These reference layers are requested for every registration type; if one already
            // exists, the string overload returns false and adds no message.
            clr = Color.FromColorIndex(ColorMethod.ByAci, 7);
            CreateLayer("C_REFERENCIAS", null, clr, out msg);
            showMsg += msg;

            clr = Color.FromColorIndex(ColorMethod.ByAci, 8);
            CreateLayer("C_REFCOTAS", null, clr, out msg);
            showMsg += msg;

            clr = Color.FromColorIndex(ColorMethod.ByAci, 200);
            CreateLayer("C_REFVIAS", null, clr, out msg);
            showMsg += msg;

            clr = Color.FromColorIndex(ColorMethod.ByAci, 100);
            CreateLayer("C_REFAREAS", null, clr, out msg);
            showMsg += msg;

            // display message of layers
            if (showMsg != "") Utility.Editor.WriteMessage(showMsg);
        }

        /// <summary>
        /// Maps a signed level to a layer name with CapaDibujo.NombreCapa and picks its color by
        /// range. Level 0 is the lot (ACI 150, no alias), 1..998 are floors (ACI 20, alias such as
        /// "3P"), and -1..-998 are basements (ACI 30, alias such as "3S" for -3). Returns true only
        /// when a layer was created; an existing layer, or a level outside these ranges such as
        /// 999, returns false with an empty message.
        /// </summary>
        private bool CreateLayer(int nivel, out string showMsg)
        {
            showMsg = "";
            string layername = CapaDibujo.NombreCapa(nivel);
            string alias = null;
            Color clr;
            if (nivel == 0)// Lote
            {
                if (!CheckExistLayer(layername))
                {
                    clr = Color.FromColorIndex(ColorMethod.ByAci, 150);
                    return CreateLayer(layername, null, clr, out showMsg);
                }
            }
            // Both bounds are exclusive, so 999 and -999 match no branch and fall through to
            // return false.
            if ((nivel > 0) && (nivel < 999))// Pisos
            {
                if (!CheckExistLayer(layername))
                {
                    // The alias becomes the layer's description in the string overload; for
                    // example, level 3 gives "3P".
                    alias = nivel.ToString() + "P";
                    clr = Color.FromColorIndex(ColorMethod.ByAci, 20);
                    return CreateLayer(layername, alias, clr, out showMsg);
                }
            }
            if ((nivel < 0) && (nivel > -999))// Sotanos
            {
                if (!CheckExistLayer(layername))
                {
                    // Math.Abs removes the sign, so level -2 gives "2S".
                    alias = Math.Abs(nivel).ToString() + "S";
                    clr = Color.FromColorIndex(ColorMethod.ByAci, 30);
                    return CreateLayer(layername, alias, clr, out showMsg);
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same level ranges as CreateLayer(int), but takes names from NombreCapaPC, uses
        /// ACI 61 for every range and sets no alias. It returns false with an empty message when
        /// the layer exists or the level is out of range.
        /// </summary>
        private bool CreateLayerPC(int nivel, out string showMsg)
        {
            showMsg = "";
            string layername = CapaDibujo.NombreCapaPC(nivel);

            Color clr;
            if (nivel == 0)// Lote
            {
                if (!CheckExistLayer(layername))
                {
                    clr = Color.FromColorIndex(ColorMethod.ByAci, 61);
                    return CreateLayer(layername, null, clr, out showMsg);
                }
            }
            if ((nivel > 0) && (nivel < 999))// Pisos
            {
                if (!CheckExistLayer(layername))
                {
                    clr = Color.FromColorIndex(ColorMethod.ByAci, 61);
                    return CreateLayer(layername, null, clr, out showMsg);
                }
            }
            if ((nivel < 0) && (nivel > -999))// Sotanos
            {
                if (!CheckExistLayer(layername))
                {
                    clr = Color.FromColorIndex(ColorMethod.ByAci, 61);
                    return CreateLayer(layername, null, clr, out showMsg);
                }
            }

            return false;
        }

        /// <summary>
        /// Adds a layer with the given name, color and description (the alias, or an empty string)
        /// to the active document's layer table, in a transaction of its own. Returns true only
        /// when the new record was added and committed. Returns false with no message if the name
        /// already exists, and false with an error line if the name fails validation. In both false
        /// cases the transaction is disposed without Commit, which aborts it, and the table is left
        /// unchanged.
        /// </summary>
        private bool CreateLayer(string layername, string alias, Color clr, out string showMsg)
        {
            showMsg = "";

            Document doc = Utility.Document;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            Transaction trans = db.TransactionManager.StartTransaction();
            using (trans)
            {
                // Opened for read; UpgradeOpen below switches it to write only when a record
                // actually has to be added.
                LayerTable layerTable = (LayerTable)trans.GetObject(db.LayerTableId, OpenMode.ForRead);

                // Create our new layer
                if (!layerTable.Has(layername))
                {
                    try
                    {
                        // ValidateSymbolName throws on an invalid name; the catch turns that into
                        // a message and a false result. The false argument disallows vertical bars
                        // in the name.
                        SymbolUtilityServices.ValidateSymbolName(layername, false);
                    }
                    catch
                    {
                        showMsg += "\nError: nombre de capa No es Valido \"" + layername + "\"!";
                        return false;
                    }

                    // Create our new layer table record...
                    LayerTableRecord newLayer = new LayerTableRecord();
                    // ... and set its properties
                    newLayer.Name = layername;

                    newLayer.Color = clr;

                    // Add the new layer to the layer table
                    layerTable.UpgradeOpen();
                    ObjectId layerId = layerTable.Add(newLayer);
                    // A newly created record must be registered with the transaction so it is
                    // saved on commit, not left as an orphan object.
                    trans.AddNewlyCreatedDBObject(newLayer, true);

                    // Set after the record is in the table; a null alias is stored as an empty
                    // description.
                    newLayer.Description = alias ?? string.Empty;

                    // Commit the changes and dispose of the transaction

                    trans.Commit();

                    return true;
                }
            }
            return false;
        }

        #region Dibujo de las Capas a [NVar]
        /// <summary>
        /// Reads a layer's name, linetype name, ACI color index, lineweight and RGB string, using
        /// the caller's transaction so the caller controls its lifetime. Returns null when the
        /// layer does not exist. If a read throws, the message is appended to mensajes when it is
        /// not null, and the method returns whatever capa holds at that point. That can be a partly
        /// filled CapaDibujo if the failure happens after it was created.
        /// </summary>
        private CapaDibujo getCapaDibujoFromLayerName(Transaction trans, string lyrname, StringBuilder mensajes)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            CapaDibujo capa = null;
            try
            {
                LayerTable lyrTbl = trans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                if (lyrTbl.Has(lyrname))
                {
                    ObjectId lyrTblRecId = lyrTbl[lyrname];
                    LayerTableRecord lyrTblRec = trans.GetObject(lyrTblRecId, OpenMode.ForRead) as LayerTableRecord;
                    LinetypeTableRecord lyrltyp = trans.GetObject(lyrTblRec.LinetypeObjectId, OpenMode.ForRead) as LinetypeTableRecord;

                    capa = new CapaDibujo();
                    capa.LayerName = lyrTblRec.Name;
                    capa.TipoLinea = lyrltyp.Name;
                    capa.ColorIndex = lyrTblRec.Color.ColorIndex;
                    // Casting the LineWeight enum gives the weight in hundredths of a millimetre,
                    // for example 25 for 0.25 mm, or a negative value for ByLayer, ByBlock or
                    // Default.
                    capa.GrosorLinea = (int)lyrTblRec.LineWeight;

                    // The RGB components are joined with commas; red gives "255,0,0".
                    capa.RgbColor = string.Format("{0},{1},{2}",
                                        lyrTblRec.Color.ColorValue.R,
                                        lyrTblRec.Color.ColorValue.G,
                                        lyrTblRec.Color.ColorValue.B);
                }
            }
            catch(System.Exception ex)
            {
                if (mensajes != null) mensajes.AppendLine(ex.Message);
            }

            return capa;
        }

        /// <summary>
        /// Adds one CapaDibujo to capas for each of three fixed reference layers, whether or not
        /// the layer exists; a missing layer becomes a CapaDibujo built from the name alone. Every
        /// entity in the drawing on that layer is then converted and attached, and entities that
        /// cannot be converted are reported in mensajes. Nothing is opened for write, so the
        /// transaction is never committed.
        /// </summary>
        private void SetCapasDibujo(List<CapaDibujo> capas, StringBuilder mensajes)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            string[] capas_dibujo = { "C_REFERENCIAS", "C_REFPISOS", "C_REFCOTAS" };

            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                foreach (string capaname in capas_dibujo)
                {
                    CapaDibujo cd = getCapaDibujoFromLayerName(trans, capaname, mensajes);
                    if (cd == null) cd = new CapaDibujo(capaname);

                    #region Seleccionar todas las entidades de la capa

                    TypedValue[] paramFilter = new TypedValue[1];
                    // The filter has a single DXF group: the layer name, so SelectAll returns
                    // every entity on that layer across the whole database.
                    paramFilter.SetValue(new TypedValue((int)DxfCode.LayerName, capaname), 0);
                    SelectionFilter filter = new SelectionFilter(paramFilter);

                    PromptSelectionResult psr = doc.Editor.SelectAll(filter);

                    #endregion

                    #region Acceso a propiedades de cada entidad

                    // Any status other than OK, including a selection that matched nothing, leaves
                    // the layer with no entities but still adds it to the list.
                    if (psr.Status == PromptStatus.OK)
                    {
                        foreach (SelectedObject selobj in psr.Value)
                        {
                            Entity entcad = trans.GetObject(selobj.ObjectId, OpenMode.ForRead) as Entity;
                            Entidad entidad = Utility.EntidadFromEntity(entcad);
                            if (entidad != null)
                            {
                                cd.Entidades.Add(entidad);
                            }
                            else
                            {
                                if (mensajes != null) mensajes.AppendLine("No se pudo convertir la entidad '" + entcad.GetType().Name + "' en la capa '" + entcad.Layer + "'.");
                            }
                        }
                    }
                    #endregion

                    capas.Add(cd);
                }
            }
        }

        /// <summary>
        /// Unlike SetCapasDibujo, skips names that are not existing layers and returns a new list.
        /// For each converted entity it also records the lineweight, and it records the color for
        /// entities whose color is not ByLayer. Layers named TEMP_OBSERVACIONES and TERRENO_3D are
        /// marked NoImprimible.
        /// </summary>
        private List<CapaDibujo> getCapasAdicionales(string[] capas_ref, StringBuilder mensajes)
        {
            List<CapaDibujo> cdibujo = new List<CapaDibujo>();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                foreach (string capaname in capas_ref)
                {
                    if (!CheckExistLayer(trans, capaname)) continue;

                    CapaDibujo cd = getCapaDibujoFromLayerName(trans, capaname, mensajes);
                    if (cd == null) cd = new CapaDibujo(capaname);

                    // These two tests ignore case through ToUpper; the TERRENO_3D test on color
                    // further down compares the name exactly.
                    if (capaname.ToUpper() == "TEMP_OBSERVACIONES") cd.NoImprimible = true;
                    if (capaname.ToUpper() == "TERRENO_3D") cd.NoImprimible = true;

                    #region Seleccionar todas las entidades de la capa
                    TypedValue[] paramFilter = new TypedValue[1];
                    paramFilter.SetValue(new TypedValue((int)DxfCode.LayerName, capaname), 0);
                    SelectionFilter filter = new SelectionFilter(paramFilter);

                    PromptSelectionResult psr = doc.Editor.SelectAll(filter);
                    #endregion

                    #region Acceso a propiedades de cada entidad

                    if (psr.Status == PromptStatus.OK)
                    {
                        foreach (SelectedObject selobj in psr.Value)
                        {
                            Entity entcad = trans.GetObject(selobj.ObjectId, OpenMode.ForRead) as Entity;
                            Entidad entidad = Utility.EntidadFromEntity(entcad);
                            if (entidad != null)
                            {
                                Utility.SaveLineWeight(entcad, entidad);

                                // ColorIndex 256 means ByLayer, so only entities with an explicit
                                // color get it saved, except on TERRENO_3D, where the color is
                                // saved for every entity.
                                if (capaname == "TERRENO_3D")
                                {
                                    Utility.SaveColorEntity(entcad, entidad);
                                }
                                else if (entcad.ColorIndex != 256)
                                {
                                    Utility.SaveColorEntity(entcad, entidad);
                                }
                                cd.Entidades.Add(entidad);
                            }
                            else
                            {
                                if (mensajes != null) mensajes.AppendLine("No se pudo convertir la entidad '" + entcad.GetType().Name + "' en la capa '" + entcad.Layer + "'.");
                            }
                        }
                    }
                    #endregion

                    cdibujo.Add(cd);
                }
            }
            return cdibujo;
        }
        #endregion

        #endregion

        /// <summary>
        /// Turns off, via ApagarCapas, the construction layers that ListarCapasConstruccion builds
        /// with the "_X" suffix. Without initial parameters it prints a message and does nothing;
        /// exceptions from ApagarCapas are caught and printed rather than passed to AutoCAD.
        /// </summary>
        [CommandMethod("c_excedentesoff")]
        public void ApagarCapasEx()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            InitParams iparams = GetInitObject();
            if (iparams == null)
            {
                doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
                return;
            }

            List<string> lstCapas;

            // The basement and floor counts come from the stored initial parameters, so the list
            // covers only those levels.
            lstCapas = CapaDibujo.ListarCapasConstruccion(iparams.NumeroSotanos, iparams.NumeroPisos, "_X");

            try
            {
                ApagarCapas(true, lstCapas);
            }
            catch(System.Exception ex)
            {
                doc.Editor.WriteMessage("\nError: {0}",ex.Message);
            }
        }

        /// <summary>
        /// Follows the same flow as c_excedentesoff, but with the "_AC" suffix.
        /// </summary>
        [CommandMethod("c_complementariasoff")]
        public void ApagarCapasAC()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            InitParams iparams = GetInitObject();
            if (iparams == null)
            {
                doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
                return;
            }

            List<string> lstCapas;
            lstCapas = CapaDibujo.ListarCapasConstruccion(iparams.NumeroSotanos, iparams.NumeroPisos, "_AC");

            try
            {
                ApagarCapas(true, lstCapas);
            }
            catch (System.Exception ex)
            {
                doc.Editor.WriteMessage("\nError: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Turns off a fixed list of four layers. The initial parameters must exist, but the layer
        /// list does not depend on them.
        /// </summary>
        [CommandMethod("c_capasamcoff")]
        public void ApagarCapasAMC()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            InitParams iparams = GetInitObject();
            if (iparams == null)
            {
                doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
                return;
            }

            List<string> lstCapas;
            lstCapas = new List<string>() { 
                "AMC_SOTANO", "AMC_SEMISOTANO", "AMC_ZOCALO", "AMC_TORRE"       
            };

            try
            {
                ApagarCapas(true, lstCapas);
            }
            catch (System.Exception ex)
            {
                doc.Editor.WriteMessage("\nError: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Asks for a block number from 1 to NumeroBloques, defaulting to the last number used,
        /// then lets the user select polygons on the construction and basement layer patterns. It
        /// writes the number into each selected entity through AcXRecord.AddXDataNumeroBloque and
        /// commits once for the whole selection.
        /// </summary>
        [CommandMethod("c_bloque")]
        public void CatastroIdBloque()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            InitParams iparams = GetInitObject();
            if (iparams == null)
            {
                doc.Editor.WriteMessage("\nParametros iniciales no estan definidos.");
                return;
            }

            // Compares by enum order, so every registration type declared before EDIFICADO is
            // rejected.
            if (iparams.TipoRegistro < TipoRegistroPredio.EDIFICADO)
            {
                doc.Editor.WriteMessage("\nAsignar bloques no esta permitido en tipo de registro " + Utility.GetEnumDescription(iparams.TipoRegistro) + ".");
                return;
            }

            // Useri5 is a user integer saved with the drawing. It is clamped into 1..NumeroBloques
            // to serve as the default; with 4 blocks, a stored 0 becomes 1 and a stored 7 becomes
            // 4.
            int idBloqueAnterior = doc.Database.Useri5;
            idBloqueAnterior = idBloqueAnterior > iparams.NumeroBloques ? iparams.NumeroBloques : idBloqueAnterior;
            idBloqueAnterior = idBloqueAnterior < 1 ? 1 : idBloqueAnterior;

            PromptIntegerOptions pio = new PromptIntegerOptions("Número de Bloque a asignar ");
            pio.LowerLimit = 1;
            pio.UpperLimit = iparams.NumeroBloques;
            pio.DefaultValue = idBloqueAnterior;
            pio.UseDefaultValue = true;
            PromptIntegerResult numero = Utility.Editor.GetInteger(pio);

            if (numero.Status == PromptStatus.OK)
            {
                PromptSelectionOptions options = new PromptSelectionOptions();
                options.MessageForAdding = "\nSeleccione poligonos (construcciones): ";
                options.MessageForRemoval = "\nDeseleccione poligonos: ";
                options.SingleOnly = false;

                //Seleccion de Poligonos
                string[] filtro = {
                    CapaDibujo.FiltroCAD(GrupoNiveles.CONSTRUCCION), CapaDibujo.FiltroCAD(GrupoNiveles.SOTANOS),
                    CapaDibujo.FiltroCAD(GrupoNiveles.CONS_COMPLEMENTARIA), CapaDibujo.FiltroCAD(GrupoNiveles.SOTAN_COMPLEMENT),
                    CapaDibujo.FiltroCAD(GrupoNiveles.CONSTRUCCION) + "_X", CapaDibujo.FiltroCAD(GrupoNiveles.SOTANOS) + "_X"
                };
                // The patterns are joined with commas into one layer-pattern string, so a polygon
                // on any of the six layer groups can be selected.
                string capafilter = String.Join(",", filtro);

                SelectionFilter sFilter = new SelectionFilter(AcFiltros.getFiltroPoligonos(capafilter).ToArray());

                PromptSelectionResult ent = doc.Editor.GetSelection(options, sFilter);
                if (ent.Status == PromptStatus.OK)
                {
                    // Stored before the transaction starts, so the default changes even if writing
                    // the xdata later fails.
                    doc.Database.Useri5 = numero.Value;
                    using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                    {
                        // On an exception the message is printed and the transaction is disposed
                        // without Commit, which rolls back the xdata already written to earlier
                        // entities.
                        try
                        {
                            ObjectId[] ids = ent.Value.GetObjectIds();
                            foreach (ObjectId id in ids)
                            {
                                Entity e = (Entity)trans.GetObject(id, OpenMode.ForRead);
                                AcXRecord.AddXDataNumeroBloque(trans, e, numero.Value);
                            }
                            trans.Commit();
                        }
                        catch (System.Exception ex)
                        {
                            doc.Editor.WriteMessage("\nError en 'CatastroIdBloque' : " + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the block number stored on one selected construction polygon. A negative result
        /// from Common.GetNumeroBloqueEntidad is reported as no block assigned.
        /// </summary>
        [CommandMethod("c_verbloque")]
        public void ListarIdBloque()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            PromptSelectionOptions options = new PromptSelectionOptions();
            // SingleOnly ends the selection after the first pick, so ent.Value[0] is the only
            // selected object.
            options.SingleOnly = true;
            options.MessageForAdding = "Seleccione poligono de Construcción: ";
            options.MessageForRemoval = "Seleccione poligonos a remover";

            string[] filtro = {
                    CapaDibujo.FiltroCAD(GrupoNiveles.CONSTRUCCION), CapaDibujo.FiltroCAD(GrupoNiveles.SOTANOS),
                    CapaDibujo.FiltroCAD(GrupoNiveles.CONS_COMPLEMENTARIA), CapaDibujo.FiltroCAD(GrupoNiveles.SOTAN_COMPLEMENT),
                    CapaDibujo.FiltroCAD(GrupoNiveles.CONSTRUCCION) + "_X", CapaDibujo.FiltroCAD(GrupoNiveles.SOTANOS) + "_X"
            };
            string capafilter = String.Join(",", filtro);

            SelectionFilter sFilter = new SelectionFilter(AcFiltros.getFiltroPoligonos(capafilter).ToArray());
            PromptSelectionResult ent = doc.Editor.GetSelection(options, sFilter);

            if (ent.Status == PromptStatus.OK)
            {
                using (Transaction transaction = Utility.Document.TransactionManager.StartTransaction())
                {
                    // Only read access is needed, and the transaction is never committed.
                    Entity e = (Entity)transaction.GetObject(ent.Value[0].ObjectId, OpenMode.ForRead);
                    int numero = Common.GetNumeroBloqueEntidad(transaction, e);
                    if (numero < 0)
                    {
                        Utility.Editor.WriteMessage("\nNo tiene Bloque asignado.");
                        // Returning inside the using block still disposes the transaction.
                        return;
                    }
                    Utility.Editor.WriteMessage("\nIdBloque = " + numero.ToString() + ".");
                }
            }
        }
    }
}
