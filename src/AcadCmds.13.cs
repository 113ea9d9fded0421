/*
 * Provides AutoCAD commands and a form callback that let the user pick drawing entities, read or
 * change classification values kept on them, merge the polygons of several levels into new outline
 * polylines, and import an XML LUSU card into the stored parcel data. The four classification
 * commands share one flow. A filtered selection is followed by a read pass in one transaction that
 * collects each entity's current value and a description line. A modal dialog is preselected only
 * when all picked entities agree, and on OK a write pass commits in that same transaction. The two
 * commands near the end first check the initial parameters and the register type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.Geometry;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Geometria;

using IGeometry = NetTopologySuite.Geometries.Geometry;
using IPolygon = NetTopologySuite.Geometries.Polygon;
using ILinearRing = NetTopologySuite.Geometries.LinearRing;
using NetTopologySuite.Operation.Union;
using NetTopologySuite.Operation.Buffer;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BRIVINO.Catastro.Formulario
{
    public sealed partial class AcadCmds : IExtensionApplication
    {
        /// <summary>
        /// Reacts to buttons of the LUSU parameter form. The button name picks a prompt text, and a
        /// name outside the list leaves it null so nothing happens. "AreaLoteEdif" asks for one
        /// polygon and takes its area; each other name asks for a distance and writes it into the
        /// matching form property. The sender must be a FrmParamsLUSU because it is cast directly.
        /// </summary>
        private void Frm_ClickButtonAux(object sender, BRIVINO.Catastro.Controles.ButtonClickEventArgs e)
        {
            string msgprop = null;
            // The null default is the only signal that the button is not one this handler serves;
            // the later branch tests it.
            switch (e.ButtonName)
            {
                case "FrenteMinLote":
                    msgprop = "\nFrete de Lote: ";
                    break;
                case "AnchoVia":
                    msgprop = "\nFrete de Lote: ";
                    break;
                case "RetiroFrontal":
                    msgprop = "\nRetiro Frontal: ";
                    break;
                case "RetiroFondo":
                    msgprop = "\nRetiro de Fondo: ";
                    break;
                case "RetiroLat1":
                    msgprop = "\nRetiro Lateral 1: ";
                    break;
                case "RetiroLat2":
                    msgprop = "\nRetiro Lateral 2: ";
                    break;
                case "AreaLoteEdif":
                    msgprop = "\nSeleccione Polígono ALE: ";
                    break;
                default:
                    msgprop = null;
                    break;
            }
            if (msgprop != null)
            {
                // A direct cast, so a sender of another type raises InvalidCastException here
                // instead of being ignored.
                BRIVINO.Catastro.Controles.FrmParamsLUSU frm = (BRIVINO.Catastro.Controles.FrmParamsLUSU)sender;

                // The form is hidden so the user can work in the drawing, and frm.Show at the end
                // brings it back once the prompt ends, whether or not a value was taken.
                frm.Hide();
                Document acDoc = AcApp.DocumentManager.MdiActiveDocument;
                if (e.ButtonName == "AreaLoteEdif")
                {
                    // area and respok stay 0 and false unless the area is read, so a cancelled
                    // pick or a failed area leaves AreaLoteEdificable on the form unchanged.
                    double area = 0;
                    bool respok = false;
                    try
                    {
                        PromptSelectionOptions selOpts = new PromptSelectionOptions();
                        // SingleOnly ends the selection after the first pick, which is why only
                        // pse.Value[0] is read below.
                        selOpts.SingleOnly = true;
                        selOpts.MessageForAdding = msgprop;
                        selOpts.MessageForRemoval = "\nDeseleccione polígono ALE: ";
                        List<TypedValue> oValuesFilter = new List<TypedValue>();
                        // addFiltroPoligonos fills the passed list in place with the polygon
                        // filter values.
                        AcFiltros.addFiltroPoligonos(oValuesFilter);
                        SelectionFilter filter = new SelectionFilter(oValuesFilter.ToArray());
                        PromptSelectionResult pse = acDoc.Editor.GetSelection(selOpts, filter);
                        if (pse.Status == PromptStatus.OK)
                        {
                            // The transaction is only read from and never committed, so disposing
                            // it leaves the drawing as it was.
                            using (Transaction tr = acDoc.TransactionManager.StartTransaction())
                            {
                                Entity entidad = (Entity)tr.GetObject(pse.Value[0].ObjectId, OpenMode.ForRead);
                                StringBuilder msg = new StringBuilder();
                                // GetAreaPoligono2 returns the area through the out parameter; on
                                // false the reason is in msg and is printed instead.
                                if (Utility.GetAreaPoligono2(tr, entidad, out area, msg))
                                {
                                    // Rounded to two decimals before reaching the form, e.g.
                                    // 152.3456 becomes 152.35.
                                    area = Math.Round(area, 2);
                                    respok = true;
                                }
                                else
                                {
                                    acDoc.Editor.WriteMessage("\n" + msg.ToString());
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Any exception during the pick or the area read is printed and respok is
                        // forced false, so the form keeps its old area.
                        acDoc.Editor.WriteMessage("\nError: " + ex.Message);
                        respok = false;
                    }

                    if (respok)
                    {
                        // ActualizarDatos is called only after a successful read, right after the
                        // new area is set.
                        frm.AreaLoteEdificable = area;
                        frm.ActualizarDatos();
                    }
                }
                else
                {
                    // GetDistance accepts a typed value or two picked points and returns a
                    // distance in drawing units.
                    PromptDistanceOptions pdOptions = new PromptDistanceOptions(msgprop);
                    PromptDoubleResult resPrompt = acDoc.Editor.GetDistance(pdOptions);
                    // Cancel or any other status leaves every form property untouched.
                    if (resPrompt.Status == PromptStatus.OK)
                    {
                        // Same names as the first switch minus AreaLoteEdif, which took the other
                        // branch; unknown names never reach here because msgprop was null for
                        // them.
                        switch (e.ButtonName)
                        {
                            case "FrenteMinLote":
                                frm.FrenteLote = resPrompt.Value;
                                break;
                            case "AnchoVia":
                                frm.AnchoVia = resPrompt.Value;
                                break;
                            case "RetiroFrontal":
                                frm.RMEFrontal = resPrompt.Value;
                                break;
                            case "RetiroFondo":
                                frm.RMEFondo = resPrompt.Value;
                                break;
                            case "RetiroLat1":
                                frm.RMELateral1 = resPrompt.Value;
                                break;
                            case "RetiroLat2":
                                frm.RMELateral2 = resPrompt.Value;
                                break;
                            default:
                                break;
                        }
                    }
                }
                frm.Show();
            }
        }

        //Cambiar Area Complementaria de poligonos
        [CommandMethod("c_areacomplem", CommandFlags.Modal)]
        public void CmdEditarAreaComplementaria()
        {
            // c_areacomplem: reads each entity's complementary-area value with
            // AdminTerritorial.GetAreaComplementaria and writes the chosen one with
            // SetAreaComplementaria, both given the open transaction.
            Document acDocument = AcApp.DocumentManager.MdiActiveDocument;
            Editor acCaretDocument = acDocument.Editor;
            Database acCurDatabase = acDocument.Database;

            PromptSelectionOptions selOpts = new PromptSelectionOptions();
            selOpts.MessageForAdding = "Seleccione polylineas : ";
            selOpts.MessageForRemoval = "Deseleccione polylineas: ";

            // The filter comes ready from getFiltroAreasComplementarias, unlike the next commands,
            // which build a layer pattern first.
            SelectionFilter filter = new SelectionFilter(AcFiltros.getFiltroAreasComplementarias().ToArray());
            PromptSelectionResult pse = acCaretDocument.GetSelection(selOpts, filter);
            if (pse.Status == PromptStatus.OK)
            {
                // The entities opened here are kept in entsProc so the write pass reuses the same
                // objects inside the same transaction without reopening them.
                using (Transaction tr = acDocument.TransactionManager.StartTransaction())
                {
                    // listaTmp holds the distinct current values, listDescript one text line per
                    // entity, and entsProc the entities in selection order.
                    List<PCAreaComplementaria> listaTmp = new List<PCAreaComplementaria>();
                    List<string> listDescript = new List<string>();
                    List<Entity> entsProc = new List<Entity>();
                    try
                    {
                        foreach (SelectedObject so in pse.Value)
                        {
                            Entity plTmp = (Entity)tr.GetObject(so.ObjectId, OpenMode.ForRead);
                            entsProc.Add(plTmp);
                            PCAreaComplementaria tipo = AdminTerritorial.GetAreaComplementaria(tr, plTmp);
                            listDescript.Add(plTmp.GetType().Name + ", " +  Utility.GetEnumDescription(tipo) + ", " + plTmp.Layer);
                            // Contains keeps listaTmp distinct: three entities valued A, A, B
                            // leave two entries, so the dialog gets no preselection.
                            if (!listaTmp.Contains(tipo)) listaTmp.Add(tipo);
                        }
                        BRIVINO.Catastro.Controles.FrmAreaComplem frmP = new BRIVINO.Catastro.Controles.FrmAreaComplem();
                        // Only when every picked entity shares one value does the dialog open on
                        // it; otherwise it keeps its own default.
                        if (listaTmp.Count == 1) frmP.AreaComplementariaId = listaTmp[0];

                        // The dialog message lists each entity as "class name, value description,
                        // layer", one per line.
                        frmP.Mensaje = String.Join(System.Environment.NewLine, listDescript.ToArray());
                        // On cancel there is no Commit, so disposing the transaction drops
                        // everything and no entity changes.
                        if (frmP.ShowDialog() == DialogResult.OK)
                        {
                            PCAreaComplementaria areaC = frmP.AreaComplementariaId;
                            foreach (var plTmp in entsProc)
                            {
                                AdminTerritorial.SetAreaComplementaria(tr, plTmp, areaC);
                            }
                            // Commit runs only after all entities were set; an exception inside
                            // the loop jumps to the catch first, so none of the changes are kept.
                            tr.Commit();
                            // The count is the number of selected entities, e.g. picking 4 prints
                            // "Fueron asignados 4 entidades".
                            acCaretDocument.WriteMessage("\nFueron asignados {0} entidades como '{1}'", entsProc.Count, Utility.GetEnumDescription(areaC));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // The using block then disposes the uncommitted transaction, discarding
                        // any value already written in this run.
                        acCaretDocument.WriteMessage("\nError: {0}", ex.Message);
                    }
                }
            }
        }

        //Cambiar Tipo Voladizo de poligonos
        [CommandMethod("c_tipovoladizo", CommandFlags.Modal)]
        public void CmdTipoVoladizo()
        {
            // c_tipovoladizo: same flow for the cantilever type, read with
            // AdminTerritorial.GetTipoVoladizo, which takes no transaction, and written with
            // SetTipoVoladizo.
            Document acDocument = AcApp.DocumentManager.MdiActiveDocument;
            Editor acCaretDocument = acDocument.Editor;
            Database acCurDatabase = acDocument.Database;

            PromptSelectionOptions selOpts = new PromptSelectionOptions();
            selOpts.MessageForAdding = "Seleccione polylineas : ";
            selOpts.MessageForRemoval = "Deseleccione polylineas: ";

            // One layer pattern per level group from CapaDibujo.FiltroCAD; joined with commas they
            // form a single pattern, and in AutoCAD wildcard matching a comma separates
            // alternatives, so a polygon on any of the six groups is selectable.
            string[] filtrosCapa = new string[]{
                CapaDibujo.FiltroCAD(GrupoNiveles.AMC),
                CapaDibujo.FiltroCAD(GrupoNiveles.AU),
                CapaDibujo.FiltroCAD(GrupoNiveles.AP),
                CapaDibujo.FiltroCAD(GrupoNiveles.NRe),
                CapaDibujo.FiltroCAD(GrupoNiveles.NRS),
                CapaDibujo.FiltroCAD(GrupoNiveles.NRT),
             };
            string filtroNiveles = string.Join(",", filtrosCapa);

            SelectionFilter filter = new SelectionFilter(AcFiltros.getFiltroPoligonos(filtroNiveles).ToArray());
            PromptSelectionResult pse = acCaretDocument.GetSelection(selOpts, filter);
            if (pse.Status == PromptStatus.OK)
            {
                using (Transaction tr = acDocument.TransactionManager.StartTransaction())
                {
                    List<PCTipoVoladizo> listaTmp = new List<PCTipoVoladizo>();
                    List<string> listDescript = new List<string>();
                    List<Entity> entsProc = new List<Entity>();
                    try
                    {
                        foreach (SelectedObject so in pse.Value)
                        {
                            Entity plTmp = (Entity)tr.GetObject(so.ObjectId, OpenMode.ForRead);
                            entsProc.Add(plTmp);
                            PCTipoVoladizo tipo = AdminTerritorial.GetTipoVoladizo(plTmp);
                            listDescript.Add(plTmp.GetType().Name + ", " + Utility.GetEnumDescription(tipo) + ", " + plTmp.Layer);
                            if (!listaTmp.Contains(tipo)) listaTmp.Add(tipo);
                        }
                        BRIVINO.Catastro.Controles.FrmTipoVoladizo frmP = new BRIVINO.Catastro.Controles.FrmTipoVoladizo();
                        // Preselect only when all picked entities carry the same cantilever type.
                        if (listaTmp.Count == 1) frmP.TipoVoladizoId = listaTmp[0];

                        frmP.Mensaje = String.Join(System.Environment.NewLine, listDescript.ToArray());
                        if (frmP.ShowDialog() == DialogResult.OK)
                        {
                            PCTipoVoladizo pcTipoVol = frmP.TipoVoladizoId;
                            foreach (var plTmp in entsProc)
                            {
                                // Every entity in the selection gets the same chosen type,
                                // whatever it had before.
                                AdminTerritorial.SetTipoVoladizo(tr, plTmp, pcTipoVol);
                            }
                            tr.Commit();
                            acCaretDocument.WriteMessage("\nFueron asignados {0} entidades como '{1}'", entsProc.Count, Utility.GetEnumDescription(pcTipoVol));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        acCaretDocument.WriteMessage("\nError: {0}", ex.Message);
                    }
                }
            }
        }

        //Cambiar PCTipoAreaExcedente de poligonos
        [CommandMethod("c_tipoareaex", CommandFlags.Modal)]
        public void CmdPCTipoAreaX()
        {
            // c_tipoareaex: same flow for the excess-area type, read with
            // AcXRecord.GetPCTipoAreaExcedente and written with
            // AcXRecord.AddXDataPCTipoAreaExcendente.
            Document acDocument = AcApp.DocumentManager.MdiActiveDocument;
            Editor acCaretDocument = acDocument.Editor;
            Database acCurDatabase = acDocument.Database;

            PromptSelectionOptions selOpts = new PromptSelectionOptions();
            selOpts.MessageForAdding = "Seleccione areas Excedente: ";
            selOpts.MessageForRemoval = "Deseleccione areas: ";

            // "_X" is appended to the AU and AP patterns, so only layers matching those patterns
            // followed by _X are offered, not the plain AU or AP layers.
            string[] filtrosCapa = new string[]{
                CapaDibujo.FiltroCAD(GrupoNiveles.AU) + "_X",
                CapaDibujo.FiltroCAD(GrupoNiveles.AP) + "_X",
             };
            string filtroNiveles = string.Join(",", filtrosCapa);

            SelectionFilter filter = new SelectionFilter(AcFiltros.getFiltroPoligonos(filtroNiveles).ToArray());
            PromptSelectionResult pse = acCaretDocument.GetSelection(selOpts, filter);
            if (pse.Status == PromptStatus.OK)
            {
                using (Transaction tr = acDocument.TransactionManager.StartTransaction())
                {
                    List<PCTipoAreaExcedente> listaTmp = new List<PCTipoAreaExcedente>();
                    List<string> listDescript = new List<string>();
                    List<Entity> entsProc = new List<Entity>();
                    try
                    {
                        foreach (SelectedObject so in pse.Value)
                        {
                            Entity ent = (Entity)tr.GetObject(so.ObjectId, OpenMode.ForRead);
                            entsProc.Add(ent);
                            PCTipoAreaExcedente tipo = AcXRecord.GetPCTipoAreaExcedente(tr, ent);
                            listDescript.Add(ent.GetType().Name + ", " + Utility.GetEnumDescription(tipo) + ", " + ent.Layer);
                            if (!listaTmp.Contains(tipo)) listaTmp.Add(tipo);
                        }
                        BRIVINO.Catastro.Controles.FrmTipoAreaX frmP = new BRIVINO.Catastro.Controles.FrmTipoAreaX();
                        // Preselect only when the selection agrees on one excess-area type.
                        if (listaTmp.Count == 1) frmP.TipoAreaExcedenteId = listaTmp[0];

                        frmP.Mensaje = String.Join(System.Environment.NewLine, listDescript.ToArray());
                        if (frmP.ShowDialog() == DialogResult.OK)
                        {
                            PCTipoAreaExcedente pcTipoArea = frmP.TipoAreaExcedenteId;
                            foreach (var ent in entsProc)
                            {
                                // The chosen type is written to each selected entity within the
                                // open transaction, which is committed once after the loop.
                                AcXRecord.AddXDataPCTipoAreaExcendente(tr, ent, pcTipoArea);
                            }
                            tr.Commit();
                            acCaretDocument.WriteMessage("\nFueron asignados {0} entidades como '{1}'", entsProc.Count, Utility.GetEnumDescription(pcTipoArea));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        acCaretDocument.WriteMessage("\nError: {0}", ex.Message);
                    }
                }
            }
        }

        //Cambiar PCModoCalculoArea de poligonos
        [CommandMethod("c_forzararea", CommandFlags.Modal)]
        public void CmdPCModoCalculoArea()
        {
            // c_forzararea: same flow for the area calculation mode, read with
            // GetPCModoCalculoArea and written with AddXDataPCModoCalculoArea.
            Document acDocument = AcApp.DocumentManager.MdiActiveDocument;
            Editor acCaretDocument = acDocument.Editor;
            Database acCurDatabase = acDocument.Database;

            PromptSelectionOptions selOpts = new PromptSelectionOptions();
            selOpts.MessageForAdding = "Seleccione polylineas : ";
            selOpts.MessageForRemoval = "Deseleccione polylineas: ";


            // Same six level groups as c_tipovoladizo, joined the same way into one
            // comma-separated pattern.
            string[] filtrosCapa = new string[]{
                CapaDibujo.FiltroCAD(GrupoNiveles.AMC),
                CapaDibujo.FiltroCAD(GrupoNiveles.AU),
                CapaDibujo.FiltroCAD(GrupoNiveles.AP),
                CapaDibujo.FiltroCAD(GrupoNiveles.NRe),
                CapaDibujo.FiltroCAD(GrupoNiveles.NRS),
                CapaDibujo.FiltroCAD(GrupoNiveles.NRT),
             };
            string filtroNiveles = string.Join(",", filtrosCapa);

            SelectionFilter filter = new SelectionFilter(AcFiltros.getFiltroPoligonos(filtroNiveles).ToArray());
            PromptSelectionResult pse = acCaretDocument.GetSelection(selOpts, filter);
            if (pse.Status == PromptStatus.OK)
            {
                using (Transaction tr = acDocument.TransactionManager.StartTransaction())
                {
                    List<PCModoCalculoArea> listaTmp = new List<PCModoCalculoArea>();
                    List<string> listDescript = new List<string>();
                    List<Entity> entsProc = new List<Entity>();
                    try
                    {
                        foreach (SelectedObject so in pse.Value)
                        {
                            Entity plTmp = (Entity)tr.GetObject(so.ObjectId, OpenMode.ForRead);
                            entsProc.Add(plTmp);
                            PCModoCalculoArea tipo = AcXRecord.GetPCModoCalculoArea(tr, plTmp);
                            // The plan type is read only for the description text; it does not
                            // enter listaTmp and so never affects the preselection.
                            TipoPlanta tpp = Common.GetTipoPlantaEntidad(tr, plTmp);
                            // The line order differs from the other commands: layer first, then
                            // mode, plan type and class name.
                            listDescript.Add(plTmp.Layer + ", " + Utility.GetEnumDescription(tipo) + ", " + Utility.GetEnumDescription(tpp) + ", " + plTmp.GetType().Name);
                            if (!listaTmp.Contains(tipo)) listaTmp.Add(tipo);
                        }
                        BRIVINO.Catastro.Controles.FrmModoCalculoArea frmP = new BRIVINO.Catastro.Controles.FrmModoCalculoArea();
                        if (listaTmp.Count == 1) frmP.ModoCalculoArea = listaTmp[0];
                        
                        frmP.Mensaje = String.Join(System.Environment.NewLine,listDescript.ToArray());
                        if (frmP.ShowDialog() == DialogResult.OK)
                        {
                            PCModoCalculoArea modoCalcArea = frmP.ModoCalculoArea;
                            foreach (var plTmp in entsProc)
                            {
                                AcXRecord.AddXDataPCModoCalculoArea(tr, plTmp, modoCalcArea);
                            }
                            tr.Commit();
                            acCaretDocument.WriteMessage("\nFueron asignados {0} entidades como '{1}'", entsProc.Count, Utility.GetEnumDescription(modoCalcArea));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        acCaretDocument.WriteMessage("\nError: {0}", ex.Message);
                    }
                }
            }
        }

        [CommandMethod("c_amccrear")]
        public void CmdCombinarNiveles()
        {
            // c_amccrear: builds AMC outlines by merging the polygons of the levels the user
            // chooses and drawing them on the chosen layer.
            Document acDocument = AcApp.DocumentManager.MdiActiveDocument;
            InitParams initpar = GetInitObject();
            // Without initial parameters the command stops before any dialog opens.
            if (initpar == null)
            {
                acDocument.Editor.WriteMessage("\nParametros iniciales no estan definidos.");
                return;
            }

            // Only the PropiedadHorizontal register type is accepted; any other prints its
            // description and stops.
            if (initpar.TipoRegistro != TipoRegistroPredio.PropiedadHorizontal)
            {
                acDocument.Editor.WriteMessage("\nDibujar AMC No se puede realizar en tipo de registro " + Utility.GetEnumDescription(initpar.TipoRegistro) + ".");
                return;
            }

            BRIVINO.Catastro.Controles.FrmCombinarCapas frm = new BRIVINO.Catastro.Controles.FrmCombinarCapas();
            // Basements are passed as a negative lower bound, e.g. 2 basements and 5 floors pass
            // -2 and 5.
            frm.SetNiveles(initpar.NumeroSotanos * -1, initpar.NumeroPisos);
            // Fixed list of target layers offered in the dialog, with "0" as the first entry.
            List<string> capasAMC = new List<string>(
                new string[]{
                     "0",
                     "AMC_SOTANO",
                     "AMC_SEMISOTANO",
                     "AMC_ZOCALO",
                     "AMC_TORRE"
            });
            frm.SetCapasDibujo(capasAMC);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                // Each returned level string is used later as a layer pattern for a full-drawing
                // selection.
                List<string> niveles = frm.GetNivelesSeleccionados();
                StringBuilder msg = new StringBuilder();
                string capaAMC = frm.GetCapaDibujo();
                // If the chosen layer does not exist, crearCapasAMC is called and its messages are
                // printed only when they are not blank.
                if (!CheckExistLayer(capaAMC))
                {
                    StringBuilder msgx = new StringBuilder();
                    crearCapasAMC(msgx);
                    if (!string.IsNullOrWhiteSpace(msgx.ToString())) acDocument.Editor.WriteMessage(msgx.ToString());
                }
                // Messages gathered while merging go into msg and are printed once it ends.
                dibujarAMCxNivel(niveles, capaAMC, msg);
                // All gathered text is printed under one "Error:" prefix.
                if (msg.Length > 0) acDocument.Editor.WriteMessage("\nError: " + msg.ToString());
            }
        }

        private void dibujarAMCxNivel(List<string> capas, string drawlayer, StringBuilder sbmsj)
        {
            // Merges all polygons on the given levels and draws the result's outlines on
            // drawlayer.
            Document acDocument = AcApp.DocumentManager.MdiActiveDocument;
            // One transaction covers reading all levels and writing the result, so a failure part
            // way leaves no partial set of outlines. Errors go to the caller's message buffer,
            // which the caller prints.
            using(Transaction tr = acDocument.TransactionManager.StartTransaction())
            try
            {
                //Comparar las capas/niveles, devuelva un listado de poligonos no combinados
                List<IGeometry> plgAux = new List<IGeometry>();
                // SelectAll searches the whole drawing with the level's polygon filter and never
                // prompts the user.
                foreach (string nivelSel in capas)
                {
                    List<TypedValue> oValuesFilter = AcFiltros.getFiltroPoligonos(nivelSel);
                    SelectionFilter filter = new SelectionFilter(oValuesFilter.ToArray());
                    PromptSelectionResult pse = acDocument.Editor.SelectAll(filter);
                    // A level with no matching polygons gives a status other than OK and is
                    // skipped.
                    if (pse.Status == PromptStatus.OK)
                    {
                       List<Entity> ents = new List<Entity>();
                       List<Entity> entsBorders = new List<Entity>();
                       for (int i = 0; i < pse.Value.Count; i++)
                        {
                            Entity ent = tr.GetObject(pse.Value[i].ObjectId, OpenMode.ForRead) as Entity;
                            // Polygons marked Vacio go to entsBorders and all others to ents;
                            // NTSGeom.UnionEntities receives both lists for the level.
                            PoligonoVacio taux = AcXRecord.GetPoligonoVacio(tr, ent);
                            if (taux == PoligonoVacio.Vacio)
                            {
                                entsBorders.Add(ent);
                            }
                            else
                            {
                                ents.Add(ent);
                            }
                        }

                        IGeometry rg = NTSGeom.UnionEntities(ents, entsBorders);
                        // Null or empty level results are dropped, so the fold below only sees
                        // real geometry.
                        if (rg != null && !rg.IsEmpty) plgAux.Add(rg);
                    }
                }
                //Comparar el Listado de poligonos, que devuelva un solo poligono.
                IGeometry poligonosMerge = null;
                // Fold over the levels: the first result seeds the merge and each next one is
                // unioned in, e.g. levels A, B, C give (A ∪ B) ∪ C; an empty union result keeps
                // the previous merge.
                foreach (IGeometry plgTemp in plgAux)
                {
                    if (poligonosMerge == null)
                    {
                        poligonosMerge = plgTemp;
                        continue;
                    }
                    IGeometry nrs = poligonosMerge.Union(plgTemp);
                    if (nrs != null && !nrs.IsEmpty) poligonosMerge = nrs;
                }
                
                // When no level produced geometry nothing is drawn and the transaction is never
                // committed.
                if (poligonosMerge != null)
                {
                    bool guardar = false;
                    IGeometry gtmp = null;
                    BlockTable acBlkTbl;
                    BlockTableRecord acBlkTblRec;
                    acBlkTbl = tr.GetObject(acDocument.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                    // Model space is opened for write once and every new polyline is appended to
                    // it.
                    acBlkTblRec = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    // A single Polygon counts as one geometry, and a MultiPolygon or collection
                    // yields one part per index, each drawn separately.
                    for (int i = 0; i < poligonosMerge.NumGeometries; i++)
                    {
                        gtmp = poligonosMerge.GetGeometryN(i);
                        List<Point2d> points=null;
                        // Polygons give a closed polyline for the outer ring plus one per hole;
                        // any other part type is drawn from its coordinates in the else branch.
                        if (gtmp.GeometryType == "Polygon")
                        {
                            IPolygon p = gtmp as IPolygon;
                            // IGeometryToCoordinates turns the ring into 2D points; an empty or
                            // null list draws nothing for that ring.
                            points = NTSGeom.IGeometryToCoordinates(p.ExteriorRing);
                            if (points != null && points.Count > 0)
                            {
                                Polyline pm = Utility.MakePolyline(points, true);
                                pm.SetDatabaseDefaults();
                                pm.Layer = drawlayer;
                                // Colour index 256 is ByLayer, so the outline takes the colour of
                                // drawlayer.
                                pm.ColorIndex = 256;
                                acBlkTblRec.AppendEntity(pm);
                                // Registering the new polyline with the transaction makes it
                                // commit or vanish together with the rest of the result.
                                tr.AddNewlyCreatedDBObject(pm, true);
                                guardar = true;
                            }
                            // Each hole ring becomes its own closed polyline on the same layer.
                            if (p.Holes != null)
                            {
                                foreach (ILinearRing hole in p.Holes)
                                {
                                    points = NTSGeom.IGeometryToCoordinates(hole);
                                    if (points != null && points.Count > 0)
                                    {
                                        Polyline pm = Utility.MakePolyline(points, true);
                                        pm.SetDatabaseDefaults();
                                        pm.Layer = drawlayer;
                                        pm.ColorIndex = 256;
                                        acBlkTblRec.AppendEntity(pm);
                                        tr.AddNewlyCreatedDBObject(pm, true);
                                        // A new polyline is already open for write, so it is
                                        // upgraded only if not. It is tagged as a void, so the hole
                                        // outline carries the same empty-polygon mark that the
                                        // union step reads back to subtract borders.
                                        if (!pm.IsWriteEnabled) pm.UpgradeOpen();
                                        AcXRecord.AddXDataPoligonoVacio(tr, pm, PoligonoVacio.Vacio);

                                        guardar = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Parts that are not polygons, such as lines, are drawn from all their
                            // coordinates as one closed polyline.
                            points = NTSGeom.IGeometryToCoordinates(gtmp);
                            if (points != null && points.Count > 0)
                            {
                                Polyline pm = Utility.MakePolyline(points, true);
                                pm.SetDatabaseDefaults();
                                pm.Layer = drawlayer;
                                pm.ColorIndex = 256;
                                acBlkTblRec.AppendEntity(pm);
                                tr.AddNewlyCreatedDBObject(pm, true);
                                guardar = true;
                            }
                        }
                    }
                    // Commit only when at least one polyline was added; otherwise disposing the
                    // transaction discards the model space open.
                    if (guardar) tr.Commit();
                }

            }
            catch (System.Exception ex)
            {
                // Only the message is kept; the transaction is disposed uncommitted, so no outline
                // from this run remains.
                sbmsj.AppendLine(ex.Message);
            }
        }

        [CommandMethod("c_cartillalusu")]
        public void cmdCargarCartillaLUSU()
        {
            // c_cartillalusu: loads a LUSU card from an XML file and stores it with the parcel
            // data.
            Document acDocument = AcApp.DocumentManager.MdiActiveDocument;
            
            //Recuperar Datos de Plano Catastral o de Proyecto
            InitParams initpar = GetInitObject();
            // Same two guards as c_amccrear: initial parameters must exist and the register type
            // must be PropiedadHorizontal.
            if (initpar == null)
            {
                acDocument.Editor.WriteMessage("\nParametros iniciales no estan definidos.");
                return;
            }

            if (initpar.TipoRegistro != TipoRegistroPredio.PropiedadHorizontal)
            {
                acDocument.Editor.WriteMessage("\nDibujar AMC No se puede realizar en tipo de registro " + Utility.GetEnumDescription(initpar.TipoRegistro) + ".");
                return;
            }

            //Recuperar Datos del Predio
            PredioCatastro predio = RestorePredioCatastro();
            // Without restored parcel data there is nothing to attach the card to, so the command
            // stops before the file dialog.
            if (predio == null)
            {
                acDocument.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
                return;
            }

            // The filter shows one entry matching *.XML, and Multiselect is off so exactly one
            // file is taken.
            string ext = "Cartilla LUSU (*.XML)|*.XML";
            OpenFileDialog op = new OpenFileDialog();
            op.Filter = ext;
            op.Multiselect = false;
            op.Title = "Importar Cartilla LUSU XML";

            if (op.ShowDialog() == DialogResult.OK)
            {
                StringBuilder msg = new StringBuilder();
                // ImportarCartilla returns null on failure and leaves the reason in msg, which is
                // printed in the else branch.
                LUSUCartilla cartilla = LUSUCartilla.ImportarCartilla(op.FileName, msg);
                if (cartilla != null)
                {
                    // The card is set on the restored parcel object, which is then saved back with
                    // StorePredioCatastro; a failed import stores nothing.
                    predio.CartillaLUSU = cartilla;
                    StorePredioCatastro(predio);
                    // The confirmation shows the pattern name read from cartilla.Cartilla.patron.
                    acDocument.Editor.WriteMessage("Cartilla '{0}' Almacenada.", cartilla.Cartilla.patron);
                }
                else
                {
                    acDocument.Editor.WriteMessage("No se pudo cargar cartilla. {0}", msg.ToString());
                }
            }
        }
    }
}
