/*
 * AutoCAD commands for cadastral drawings. They record a block number, a fill style, a void
 * marking or a floor type on construction polygons, and two of them report: one lists a polygon's
 * floor type and one draws a leader label with the block numbers found under a picked point. Most
 * commands follow the same path. They take the active document, prompt for a selection through a
 * layer filter, open a transaction and read each entity's current value to build a message and
 * preselect a WinForms dialog. They write back and commit only when the user confirms. Commands
 * that depend on project parameters call GetInitObject first and stop when it returns null. A
 * transaction disposed without Commit discards its changes, so cancelling a dialog leaves the
 * drawing as it was.
 */
using System;
using System.Collections.Generic;
using System.Text;



// Requerimientos de AutoCAD
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Geometry;
using Exception = System.Exception;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;


using BRIVINO.Catastro.Controles;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Geometria;
using System.Windows.Forms;
using Polygon = NetTopologySuite.Geometries.Polygon;
using LinearRing = NetTopologySuite.Geometries.LinearRing;

namespace BRIVINO.Catastro.Formulario
{
    public sealed partial class AcadCmds : IExtensionApplication
    {
        /// <summary>
        /// Block number assignment works on constructions, data, basement and semibasement
        /// polygons, including the "_X" layer variants. It tallies the block numbers already
        /// stored, preselects the dialog when they agree, and then stores the chosen number on
        /// every selected entity. UsePickSet lets an existing pickfirst selection feed
        /// GetSelection.
        /// </summary>
        [CommandMethod("c_numerobloque", CommandFlags.UsePickSet)]
        public void NumeroBloqueEditar()
        {
            var doc = Core.Application.DocumentManager.MdiActiveDocument;
            // The init object holds the project parameters; NumeroBloques below sets the largest
            // block number the dialog can offer.
            var init = GetInitObject();

            if (init == null)
            {
                doc.Editor.WriteMessage("\nParametros iniciales no estan definidos.");
                return;
            }

            // Only registry types ordered at or after EDIFICADO may assign blocks. The
            // check relies on the enum's numeric order, so reordering TipoRegistro changes which
            // types pass.
            if (init.TipoRegistro < TipoRegistroPredio.EDIFICADO)
            {
                doc.Editor.WriteMessage("\nAsignar bloques no esta permitido en tipo de registro " +
                    Utility.GetEnumDescription(init.TipoRegistro) + ".");
                return;
            }

            var pso = new PromptSelectionOptions();
            pso.SingleOnly = false;
            pso.MessageForAdding = "\nSelecciones construcciones: ";
            pso.MessageForRemoval = "\nDeseleccionar construcciones: ";

            // Each FiltroCAD value is a layer pattern; the "_X" entries add a suffixed variant of
            // the constructions and data patterns, and the whole list is joined with commas into
            // one filter string.
            string[] layers = new[] { 
                CapaDibujo.FiltroCAD(GrupoNiveles.Construcciones),
                CapaDibujo.FiltroCAD(GrupoNiveles.Datos),
                CapaDibujo.FiltroCAD(GrupoNiveles.Sotanos),
                CapaDibujo.FiltroCAD(GrupoNiveles.Semisotanos),
                CapaDibujo.FiltroCAD(GrupoNiveles.Construcciones) + "_X", 
                CapaDibujo.FiltroCAD(GrupoNiveles.Datos) + "_X" };

            string layerfilter = string.Join(",", layers);
            var filter = new SelectionFilter(AcFiltros.getFiltroPoligonos(layerfilter).ToArray());
            var result = doc.Editor.GetSelection(pso, filter);
            // A cancelled or empty selection returns before any transaction is opened.
            if (result.Status != PromptStatus.OK) return;

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                // Maps each block number found to the number of entities carrying it; only the set
                // of keys matters below, to tell one shared number from several.
                var nroblques = new Dictionary<int, int>();
                var messages = new List<string>();
                var entities = new List<Entity>();
                foreach (var row in result.Value)
                {
                    Entity ent = (Entity)tr.GetObject(row.ObjectId, OpenMode.ForRead);
                    entities.Add(ent);
                    // The code below treats 0 as "no block assigned" and shows it as S/D.
                    var numbloque = Common.GetNumeroBloqueEntidad(tr, ent);
                    var nivel = Common.GetTipoPlantaEntidad(tr, ent);
                    // One line per entity (type, floor type, layer, block) is collected for the
                    // dialog's message box.
                    messages.Add(ent.GetType().Name + " (" + Utility.GetEnumDescription(nivel) + ") en " + ent.Layer + ", Bloque =  " + numbloque);
                    if (nroblques.ContainsKey(numbloque))
                        nroblques[numbloque] += 1;
                    else
                        nroblques.Add(numbloque, 1);
                }

                using FrmNroBloque frm = new FrmNroBloque();
                // The keys are copied to an array only to count the distinct block numbers and
                // read the single one when there is exactly one.
                int[] keys = new int[nroblques.Keys.Count];
                nroblques.Keys.CopyTo(keys, 0);
                // Example: three polygons all stored as block 2 with NumeroBloques = 4 give keys
                // {2}, so the dialog opens on 2; a mix of 0 and 2 gives two keys and falls to the
                // "varios" branch.
                if (keys.Length == 1)
                {
                    int firstvalue = keys[0];
                    // All selected entities lack a block, so the dialog starts at 0 and the
                    // summary line says S/D.
                    if (firstvalue == 0)
                    {
                        // No tiene bloque contador mostrar el proximo.
                        frm.setValue(0, init.NumeroBloques);
                        messages.Add("* Numero de entidades = " + result.Value.Count +
                                     ", Bloque = S/D");
                    }
                    else
                    {
                        // A stored number above the configured count, for example 5 when
                        // NumeroBloques is 4, is not offered; the dialog starts at 0 and a warning
                        // line is added.
                        if (firstvalue > init.NumeroBloques)
                        {
                            frm.setValue(0, init.NumeroBloques);
                            messages.Add("* Numero de entidades = " + result.Value.Count +
                                         ", Bloque = " + firstvalue);
                            messages.Add(" El número de bloque esta fuera del rango definido!");

                        }
                        else
                        {
                            frm.setValue(firstvalue, init.NumeroBloques);
                            messages.Add("* Numero de entidades = " + result.Value.Count +
                                         ", Bloque = " + firstvalue);

                        }
                    }
                }
                else if (keys.Length > 1)
                {
                    // Mixed block numbers: the dialog starts at 0 so the user must pick one
                    // explicitly for the whole selection.
                    frm.setValue(0, init.NumeroBloques);
                    messages.Add("* Numero de entidades = " + result.Value.Count +
                         ", Bloque = varios");
                }
                
                // Messages are joined with CRLF so each entity appears on its own line in the
                // form.
                frm.Mensaje = string.Join("\r\n", messages.ToArray());
                // Only OK writes anything; any other result leaves the transaction uncommitted and
                // nothing changes.
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    int numerobloque = frm.NumeroBloque;
                    // Every selected entity gets the same number, replacing whatever block it had
                    // before.
                    foreach (var entity in entities)
                    {
                        // add numero bloque xrecord
                        AcXRecord.AddXDataNumeroBloque(tr, entity, numerobloque);
                    }
                    // Commit sits inside the OK branch, so the XData writes above persist only on
                    // confirmation.
                    tr.Commit();
                }
            }
        }

       /// <summary>
       /// Draws a block label: the first point marks a spot inside a building and the second the
       /// text position. Every construction polygon in the drawing is tested for containing the
       /// first point; those within the configured levels contribute "B" plus their block number to
       /// a leader text on layer C_REFERENCIAS.
       /// </summary>
       [CommandMethod("c_textobloque")]
        public void DrawNumeroBloque()
        {
            var doc = Core.Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            var init = GetInitObject();
            if (init == null)
            {
                ed.WriteMessage("\nPrimero debe definir parametros iniciales.");
                return;
            }

            // Both points are read before any scan, so cancelling at either prompt exits with
            // nothing drawn.
            var options = new PromptPointOptions("\nPunto inicial (dentro del bloque):");
            PromptPointResult result = ed.GetPoint(options);
            if (result.Status != PromptStatus.OK) return;

            var option2 = new PromptPointOptions("\nSiguiente punto (ubicación del texto): ");
            // Using the first point as base gives a rubber-band line from it while the text
            // position is picked.
            option2.BasePoint = result.Value;
            option2.UseBasePoint = true;
            option2.UseDashedLine = false;
            
            PromptPointResult result2 = ed.GetPoint(option2);
            if (result2.Status != PromptStatus.OK) return;

            // Read all polylines witch layer C_CONSTRUCCION
            var filterlist = AcFiltros.getFiltroConstrucciones();
            var filter = new SelectionFilter(filterlist.ToArray());


            // SelectAll scans the whole drawing rather than a user selection; if it finds no
            // construction polygons, no text is drawn at all.
            PromptSelectionResult polylineSelection = ed.SelectAll(filter);
            if (polylineSelection.Status == PromptStatus.OK)
            {
                // The target layer is created (color 7) before the transaction so
                // DrawTextWithLeader can place text on it.
                CheckAndCreateLayer("C_REFERENCIAS", 7);

                using (var tr = doc.TransactionManager.StartTransaction())
                {
                    List<string> listaenblocados = new List<string>();
                    for (int i = 0; i < polylineSelection.Value.Count; i++)
                    {
                        var poly = tr.GetObject(polylineSelection.Value[i].ObjectId, OpenMode.ForRead) as Entity;
                        var polyline = poly as Polyline;

                        // Open polylines are reported and skipped because the point-in-polygon
                        // test needs a closed boundary; entities that are not Polyline skip this
                        // check.
                        if (polyline != null && !polyline.Closed)
                        {
                            ed.WriteMessage("\nLa '{0}' en la capa {1} esta abierta!", poly.GetType().Name, poly.Layer);
                            continue;
                        }

                        // filtrar por coordenadas en el poligono
                        if (NTSGeom.CoordinateInPolygon(result.Value.X, result.Value.Y, poly))
                        {
                            // filtrar por niveles
                            var nivel = CapaDibujo.NivelCapa(poly.Layer);
                            // The level comes from the layer name, with basements negative.
                            // Example: NumeroSotanos = 2 and NumeroPisos = 5 accept levels -2
                            // through 5; a polygon on level 6 that contains the point is only
                            // reported.
                            if (nivel >= init.NumeroSotanos * -1 && nivel <= init.NumeroPisos)
                            {
                                // Stacked floors of one block give the same label, e.g. "B3", and
                                // are kept once, so the text lists each block only once.
                                var enblocado = "B" + Common.GetNumeroBloqueEntidad(tr, poly);
                                if (!listaenblocados.Contains(enblocado))
                                {
                                    listaenblocados.Add(enblocado);
                                }
                            }
                            else
                            {
                                ed.WriteMessage("\nLa '{0}' en la capa \"{1}\" esta fuera de los niveles definidos!", poly.GetType().Name, poly.Layer);
                            }
                        }
                    }
                    // Example: blocks 1 and 3 give "B1,B3"; when no polygon qualifies the
                    // placeholder "XX" is drawn instead.
                    string textovalue = listaenblocados.Count > 0 ? string.Join(",", listaenblocados.ToArray()) : "XX";
                    // Draw block number in result
                    Point2d pt1 = new Point2d(result.Value.X, result.Value.Y);
                    Point2d pt2 = new Point2d(result2.Value.X, result2.Value.Y);
                    try
                    {
                        // Text height is H_TEXTO3 times the drawing's scale factor, so the label
                        // keeps its plotted size at any scale.
                        double esscala = GetScaleFactor();
                        BlockTable bt = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                        // Model space is opened for write because the text and leader are appended
                        // to it.
                        BlockTableRecord btr = (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace],
                                                                                OpenMode.ForWrite);
                        DrawTextWithLeader(tr, btr, textovalue, "C_REFERENCIAS", pt1, pt2, H_TEXTO3 * esscala, 256);
                        // Commit is reached only when drawing succeeds; on an exception the
                        // message is shown and the disposed transaction discards partial work.
                        tr.Commit();
                    }
                    catch (Exception ex)
                    {
                        doc.Editor.WriteMessage("\nError: {0}", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user view and change the fill style stored on one polygon from the vertical
        /// levels layers or C_REFAREAS, writing it only when the chosen value differs from the
        /// stored one.
        /// </summary>
        [CommandMethod("c_estilorelleno")]
        public void CatastroEstiloRelleno()
        {
            Document doc = Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            var pso = new PromptSelectionOptions();
            // SingleOnly ends the prompt after one pick, which is why only result.Value[0] is
            // read.
            pso.SingleOnly = true;
            pso.MessageForAdding = "\nSeleccione poligono: ";
            pso.MessageForRemoval = "\nDeseleccione poligonos: ";

            string[] layers = new[] { 
                CapaDibujo.FiltroCAD(GrupoNiveles.Verticales), "C_REFAREAS" };

            string layerfilter = string.Join(",", layers);
            var filter = new SelectionFilter(AcFiltros.getFiltroPoligonos(layerfilter).ToArray());
            var result = ed.GetSelection(pso, filter);
            if (result.Status != PromptStatus.OK) return;

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                try
                {
                    var objectId = result.Value[0];
                    Entity entity = (Entity)tr.GetObject(objectId.ObjectId, OpenMode.ForRead);
                    var mensaje = new System.Text.StringBuilder();
                    // VerificarPoligono returns false for unsuitable entities and explains why in
                    // mensaje, which is then shown instead of the dialog.
                    if (Utility.VerificarPoligono(entity, mensaje))
                    {
                        // Coger valor actual
                        EstiloRelleno estilo = AcXRecord.GetEstiloRelleno(tr, entity);
                        var frm = new FrmEstiloPoligono();
                        frm.Valor = estilo;
                        // The message shows the entity type and layer so the user can confirm
                        // which polygon was picked.
                        frm.Mensaje = "Entidad: '" + entity.GetType().Name + "'\r\nCapa : " + entity.Layer;

                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            // marcar el poligono si se cambio de valor.
                            if (frm.Valor != estilo)
                            {
                                // Writing and committing happen only on a real change; choosing
                                // the same style commits nothing and prints no message.
                                AcXRecord.AddXDataEstiloRelleno(tr, entity, frm.Valor);
                                tr.Commit();
                                ed.WriteMessage("\nEl poligono se marco como '{0}'", Utility.GetEnumDescription(frm.Valor));
                            }
                        }
                    }
                    else
                    {
                        Common.ShowAlerts(mensaje.ToString(), "Error al marcar poligonos vacios.");
                    }
                }
                catch (Exception ex)
                {
                    // Errors are printed and the transaction is disposed uncommitted, so no
                    // partial XData remains.
                    ed.WriteMessage("Error: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Sets the void marking (PoligonoVacio) on polygons from terrain, construction, data,
        /// vertical, plinth and basement layers, the "_X" variants and several fixed layer names.
        /// It shows each entity's current marking and block, then stores the chosen value on every
        /// entity read.
        /// </summary>
        [CommandMethod("c_vacio", CommandFlags.UsePickSet)]
        public void CatastroPoligonoVacio()
        {
            Document doc = Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            var pso = new PromptSelectionOptions();
            pso.SingleOnly = true;
            pso.MessageForAdding = "\nSeleccione poligono: ";
            pso.MessageForRemoval = "\nDeseleccione poligonos: ";

            string[] layers = new[] { 
                CapaDibujo.FiltroCAD(GrupoNiveles.Terreno),
                CapaDibujo.FiltroCAD(GrupoNiveles.Construcciones),
                CapaDibujo.FiltroCAD(GrupoNiveles.Datos),
                CapaDibujo.FiltroCAD(GrupoNiveles.Verticales),
                CapaDibujo.FiltroCAD(GrupoNiveles.Zocalos),
                CapaDibujo.FiltroCAD(GrupoNiveles.Sotanos),
                CapaDibujo.FiltroCAD(GrupoNiveles.Semisotanos),
                CapaDibujo.FiltroCAD(GrupoNiveles.Construcciones) + "_X",
                CapaDibujo.FiltroCAD(GrupoNiveles.Datos) + "_X", 
                "AMC_SOTANO", "AMC_SEMISOTANO", "AMC_ZOCALO",
                 "AMC_TORRE", "C_REFAREAS"};

            string layerfilter = string.Join(",", layers);
            var filter = new SelectionFilter(AcFiltros.getFiltroPoligonos(layerfilter).ToArray());
            var result = ed.GetSelection(pso, filter);
            if (result.Status != PromptStatus.OK) return;

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                // Distinct current markings; the dialog is preselected only when they all agree.
                var estilos = new List<PoligonoVacio>();
                var messages = new List<string>();
                var entities = new List<Entity>();
                try
                {
                    foreach (var objectId in result.Value)
                    {
                        Entity entity = (Entity)tr.GetObject(objectId.ObjectId, OpenMode.ForRead);
                        entities.Add(entity);
                        PoligonoVacio valor = AcXRecord.GetPoligonoVacio(tr, entity);
                        // Contains keeps each marking once, so estilos.Count is the number of
                        // different values in the selection.
                        if (!estilos.Contains(valor)) estilos.Add(valor);
                        int nrobloque = Common.GetNumeroBloqueEntidad(tr, entity);
                        var message = string.Format("{0}, Bloque '{1}', {2}, {3}",
                                                    Utility.GetEnumDescription(valor),
                                                    nrobloque,
                                                    entity.GetType().Name,
                                                    entity.Layer);
                        messages.Add(message);
                    }

                    FrmPoligonoVacio frm = new FrmPoligonoVacio();
                    // With mixed or no shared value the form keeps its own default instead of
                    // guessing.
                    if (estilos.Count == 1) frm.Valor = estilos[0];
                    frm.Mensaje = string.Join(Environment.NewLine, messages.ToArray());

                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        PoligonoVacio estilo = frm.Valor;
                        // The chosen marking overwrites the stored one on every entity in the
                        // list, whatever each had before.
                        foreach (var entity in entities) AcXRecord.AddXDataPoligonoVacio(tr, entity, frm.Valor);

                        tr.Commit();
                        // The message reports the value assigned, not how many entities changed.
                        ed.WriteMessage("\nSe identificaron '{0}' poligonos como vacío.",Utility.GetEnumDescription(frm.Valor));
                    }


                }
                catch (Exception ex)
                {
                    ed.WriteMessage("Error: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Assigns a floor type to one construction polygon: the type is asked first by keyword,
        /// then the polygon is picked, checked and written.
        /// </summary>
        [CommandMethod("c_tipopiso", CommandFlags.UsePickSet)]
        public void CatastroTipoPiso()
        {
            Document doc = Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            // 0=PISO (default),1=MEZZANINE,2=ALTILLO,3=TERRAZA, 6=SOTANO, 7=SEMISOTANO
            var tipopisokw = new PromptKeywordOptions("Asignar Tipo de Piso: ");
            // AllowNone false forces a choice; pressing Enter without a keyword is not accepted as
            // an answer.
            tipopisokw.AllowNone = false;
            tipopisokw.AppendKeywordsToMessage = true;
            // Every global keyword name is a number so it can be parsed straight into TipoPlanta;
            // the second argument is the name shown to the user.
            tipopisokw.Keywords.Add("0", "Piso");
            tipopisokw.Keywords.Add("1", "Mezzanine");
            tipopisokw.Keywords.Add("2", "Altillo", "Altillo");
            tipopisokw.Keywords.Add("3", "Terraza", "Terraza");
            tipopisokw.Keywords.Add("11", "Balcon");
            tipopisokw.Keywords.Add("6", "Sotano");
            tipopisokw.Keywords.Add("7", "SEmisotano");

            var tipopiso = ed.GetKeywords(tipopisokw);
            if (tipopiso.Status != PromptStatus.OK) return;

            // GetKeywords returns the global name, so "11" parses to 11 and casts to
            // (TipoPlanta)11; every keyword here is numeric, so Parse gets a number.
            int intoption = Int32.Parse(tipopiso.StringResult);
            TipoPlanta settipopiso = (TipoPlanta)intoption;

            var pso = new PromptSelectionOptions();
            pso.SingleOnly = true;
            pso.MessageForAdding = "Seleccione polylinea (construccion): ";
            pso.MessageForRemoval = "Deseleccione polylineas: ";

            var filter = new SelectionFilter(AcFiltros.getFiltroConstrucciones().ToArray());
            var result = ed.GetSelection(pso, filter);
            
            // OK continues; None gets an explanatory message; any other status, such as a cancel,
            // returns silently.
            if (result.Status == PromptStatus.OK) { }
            else if (result.Status == PromptStatus.None)
            {
                ed.WriteMessage("\nLa seleccion no es valida, debe elegir polygonos de construccion.");
                return;
            }
            else
            {
                return;
            }


            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                try
                {
                    Entity ent = tr.GetObject(result.Value[0].ObjectId, OpenMode.ForRead) as Entity;
                    var mensaje = new System.Text.StringBuilder();
                    // Only a polygon that passes VerificarPoligono receives the floor type;
                    // otherwise its reasons are shown as an alert.
                    if (Utility.VerificarPoligono(ent, mensaje))
                    {
                        // SetTipoPiso writes the value, and Commit right after makes it persist.
                        Common.SetTipoPiso(tr, ent, settipopiso);
                        tr.Commit();
                        ed.WriteMessage("\nSe asigno tipo de piso '{0}'", Utility.GetEnumDescription(settipopiso));
                    }
                    else
                    {
                        Common.ShowAlerts(mensaje.ToString(), "Error al asignar tipo de piso.");
                    }
                }
                catch (Exception ex)
                {
                    // The message names the command so the error can be traced to it.
                    ed.WriteMessage("\nOcurrio un error: {0} en 'CatastroTipoPiso'", ex.Message);
                }
            }
        }

        /// <summary>
        /// Read-only query: prints the floor type stored on one construction polygon.
        /// </summary>
        [CommandMethod("c_vertipopiso", CommandFlags.UsePickSet)]
        public void CatastroListarTipoPiso()
        {
            var doc = Core.Application.DocumentManager.MdiActiveDocument;
            var pso = new PromptSelectionOptions();
            pso.SingleOnly = true;
            pso.MessageForAdding = "Seleccione poligono de Construcción: ";
            pso.MessageForRemoval = "Seleccione poligonos a remover";

            var filterlist = AcFiltros.getFiltroConstrucciones();
            var filter = new SelectionFilter(filterlist.ToArray());
            var result = doc.Editor.GetSelection(pso, filter);

            // Same status handling as c_tipopiso: only None explains the failure, a cancel exits
            // quietly.
            if (result.Status == PromptStatus.OK) { }
            else if (result.Status == PromptStatus.None)
            {
                doc.Editor.WriteMessage("\nLa seleccion no es valida, debe elegir polygonos de construccion.");
                return;
            }
            else
            {
                return;
            }

            // Nothing is modified, so the transaction ends without Commit.
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                Entity ent = tr.GetObject(result.Value[0].ObjectId, OpenMode.ForRead) as Entity;
                // The value comes from the entity's stored data through GetTipoPlantaEntidad,
                // shown by its enum description.
                var tipoplanta = Common.GetTipoPlantaEntidad(tr, ent);
                doc.Editor.WriteMessage("\nTipo piso: " + Utility.GetEnumDescription(tipoplanta));

            }
        }

        /// <summary>
        /// Edits the floor type of many polygons at once on the construction and data layers and
        /// their "_X" variants, using the same read, prefill, confirm and write sequence as
        /// c_vacio.
        /// </summary>
        [CommandMethod("c_editartipopiso", CommandFlags.UsePickSet)]
        public void CatastroEditarTipoPiso()
        {
            Document doc = Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            // SingleOnly is left false, so the user can keep adding and removing entities before
            // ending the prompt.
            var pso = new PromptSelectionOptions();
            pso.MessageForAdding = "Seleccione construccion : ";
            pso.MessageForRemoval = "Deseleccione polylineas: ";

            string[] layers = new[] { 
               CapaDibujo.FiltroCAD(GrupoNiveles.Construcciones), 
               CapaDibujo.FiltroCAD(GrupoNiveles.Datos),
               CapaDibujo.FiltroCAD(GrupoNiveles.Construcciones) + "_X",
               CapaDibujo.FiltroCAD(GrupoNiveles.Datos) + "_X",
            };

            string layerfilter = string.Join(",", layers);
            var filter = new SelectionFilter(AcFiltros.getFiltroPoligonos(layerfilter).ToArray());
            PromptSelectionResult result = ed.GetSelection(pso, filter);

            if (result.Status != PromptStatus.OK) return;

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                var tipoplantas = new List<TipoPlanta>();
                var messages = new List<string>();
                var entities = new List<Entity>();
                try
                {
                    foreach (var objectId in result.Value)
                    {
                        Entity entity = (Entity)tr.GetObject(objectId.ObjectId, OpenMode.ForRead);
                        entities.Add(entity);
                        TipoPlanta valor = Common.GetTipoPlantaEntidad(tr, entity);
                        // Distinct floor types collected so the dialog can be prefilled when the
                        // selection is uniform.
                        if (!tipoplantas.Contains(valor)) tipoplantas.Add(valor);
                        int nrobloque = Common.GetNumeroBloqueEntidad(tr, entity);
                        var message = string.Format("{0}, Bloque '{1}', {2}, {3}",
                                                    Utility.GetEnumDescription(valor),
                                                    nrobloque,
                                                    entity.GetType().Name,
                                                    entity.Layer);
                        messages.Add(message);
                    }

                    FrmTipoPiso frm = new FrmTipoPiso();
                    // Mixed selections leave the form's default so no single existing type is
                    // imposed silently.
                    if (tipoplantas.Count == 1) frm.TipoPlantaId = tipoplantas[0];              
                    frm.Mensaje = string.Join(Environment.NewLine, messages.ToArray());
             
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        // The confirmed type is applied to every selected entity, replacing any
                        // type they held.
                        var tipoplanta = frm.TipoPlantaId;
                        foreach (var entity in entities)
                            Common.SetTipoPiso(tr, entity, tipoplanta);
                        tr.Commit();
                        // Reports the type assigned and the entity count, e.g. 4 entities after
                        // selecting four polygons.
                        ed.WriteMessage("\nSe asigno '{0}' a {1} entidades",Utility.GetEnumDescription(tipoplanta),entities.Count);
                    }
                }
                catch (Exception ex)
                {
                    ed.WriteMessage("\nError: {0}", ex.Message);
                }
            }
        }

    }
}
