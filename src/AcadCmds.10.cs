/*
 * Provides AutoCAD commands for a cadastral drawing. They record and report an area type on
 * polygon entities and label it, store and show road data (name, type, material) on road axes, add
 * fixed reference texts, and gather the areas and road layers into CapaDibujo collections for
 * export. Each command takes the active document, prompts the user (mostly through a one-pick
 * selection filtered by AcFiltros), then works inside a transaction that is committed only when
 * the user finishes the prompts and no exception occurs. Disposing a transaction without a commit
 * rolls it back. Labels go to layer C_REFERENCIAS, ensured first by CheckAndCreateLayer. Their
 * heights are one of H_TEXTO1..H_TEXTO3 multiplied by GetScaleFactor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using AA = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Controles;
using BRIVINO.Catastro.Geometria;
namespace BRIVINO.Catastro.Formulario
{
    public sealed partial class AcadCmds : IExtensionApplication
    {
        /// <summary>
        /// Lets the user pick one area polygon and opens FrmAreasId preloaded with the polygon's
        /// current area type. A new type is written back only when the user accepts the dialog and
        /// changes the value.
        /// </summary>
        [CommandMethod("c_tipoarea")]
        public void CatastroTipoArea()
        {
            Document doc = AA.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;
            PromptSelectionOptions pso = new PromptSelectionOptions();
            // SingleOnly ends the selection after the first pick, so only result.Value[0] is ever
            // used.
            pso.SingleOnly = true;
            pso.MessageForAdding = "Seleccione poligonos (areas): ";
            pso.MessageForRemoval = "Deseleccione poligonos: ";
            SelectionFilter filter = new SelectionFilter(AcFiltros.getFiltroAreas().ToArray());
            PromptSelectionResult result = ed.GetSelection(pso, filter);

            // A cancelled or empty selection leaves before any transaction is started.
            if (result.Status != PromptStatus.OK) return;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                try
                {
                    SelectedObject so = result.Value[0];

                    // The entity is opened only for read here. Writing is left to
                    // AcXRecord.AddXDataAreaId, which receives the same transaction.
                    Entity ent = (Entity)tr.GetObject(so.ObjectId, OpenMode.ForRead);
                    StringBuilder msgError = new StringBuilder();
                    // When the check fails, VerificarPoligono leaves its reasons in msgError, and
                    // that text is what the alert shows.
                    if (Utility.VerificarPoligono(ent, msgError))
                    {
                        // The stored type serves twice: as the dialog's initial value and as the
                        // baseline compared after the dialog closes.
                        TipoAreaPredio ta = AcXRecord.GetTipoAreaIdentificada(tr, ent);

                        using FrmAreasId frmAreaId = new FrmAreasId();
                        frmAreaId.TipoAreaId = ta;

                        if (frmAreaId.ShowDialog() == DialogResult.OK)
                        {
                            if (frmAreaId.TipoAreaId != ta) //Para aceptar y evitar error si no hay cambios
                            {
                                AcXRecord.AddXDataAreaId(tr, ent, frmAreaId.TipoAreaId);
                            }
                            // The commit sits inside the OK branch, so cancelling the dialog
                            // disposes the transaction uncommitted and the entity stays as it was.
                            tr.Commit();
                        }
                    }
                    else
                        Common.ShowAlerts(msgError.ToString(), "Error al asignar Tipo de Area");
                }
                catch (System.Exception ex)
                {
                    // The exception is caught inside the using block, so the transaction is still
                    // disposed and any partial change is rolled back.
                    ed.WriteMessage("Error: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Labels one area polygon with the description of its area type. The label is drawn with a
        /// leader running from the polygon's centroid to a point the user picks.
        /// </summary>
        [CommandMethod("c_textotipoarea")]
        public void CatastroTextoTipoArea()
        {
            Document doc = AA.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.SingleOnly = true;
            pso.MessageForAdding = "\nSeleccione poligono de la capa 'C_REFAREAS': ";
            pso.MessageForRemoval = "\nDeseleccionar poligonos: ";
            SelectionFilter filter = new SelectionFilter(AcFiltros.getFiltroAreas().ToArray());

            PromptSelectionResult result = doc.Editor.GetSelection(pso, filter);

            if (result.Status != PromptStatus.OK) return;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                try
                {
                    SelectedObject so = result.Value[0];
                    Entity entPoly = (Entity)tr.GetObject(so.ObjectId, OpenMode.ForRead);
                    StringBuilder msgError = new StringBuilder();
                    if (Utility.VerificarPoligono(entPoly, msgError))
                    {
                        // The polygon is reduced to a point list. Fewer than three points (or
                        // null) gives no centroid to anchor on, so the command ends quietly with
                        // no label and no commit.
                        List<Point2d> vertices = Utility.ToSegments(entPoly, 2.0);
                        if (vertices != null && vertices.Count > 2)
                        {
                            CheckAndCreateLayer("C_REFERENCIAS", 7);
                            TipoAreaPredio taP = AcXRecord.GetTipoAreaIdentificada(tr, entPoly);
                            // The centroid is both the leader's start and the base point of the
                            // rubber-band line shown while picking the insertion point.
                            Point2d p2dCenter = Utility.CentroidSegments(vertices);
                            // Text height is H_TEXTO1 times this factor. With a factor of 2, the
                            // label is twice H_TEXTO1.
                            double escala = GetScaleFactor();

                            PromptPointOptions ppo = new PromptPointOptions("\nPunto de insercion: ");
                            ppo.BasePoint = new Point3d(p2dCenter.X, p2dCenter.Y, 0.0);
                            ppo.UseBasePoint = true;
                            PromptPointResult ppRes = doc.Editor.GetPoint(ppo);
                            if (ppRes.Status == PromptStatus.OK)
                            {

                                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                                // Model space is opened for write because the leader and text are
                                // appended to it.
                                BlockTableRecord btrSS = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                                DrawTextWithLeader(tr, btrSS, Utility.GetEnumDescription(taP), "C_REFERENCIAS",
                                    p2dCenter, new Point2d(ppRes.Value.X, ppRes.Value.Y), H_TEXTO1 * escala, 256);

                                // Committing only after a point is picked means cancelling the
                                // point prompt leaves the drawing untouched.
                                tr.Commit();
                            }
                        }
                    }
                    else
                        Common.ShowAlerts(msgError.ToString(), "Error al etiquetar area.");

                }
                catch (System.Exception ex)
                {
                    doc.Editor.WriteMessage("\nError: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Read-only command that prints the area type stored on one selected polygon.
        /// </summary>
        [CommandMethod("c_vertipoarea")]
        public void CatastroVerTipoArea()
        {
            Document doc = AA.DocumentManager.MdiActiveDocument;

            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.SingleOnly = true;
            pso.MessageForAdding = "\nSeleccione poligono de la capa 'C_REFAREAS': ";
            pso.MessageForRemoval = "\nDeseleccionar poligonos: ";

            List<TypedValue> listTv = AcFiltros.getFiltroAreas();
            SelectionFilter filter = new SelectionFilter(listTv.ToArray());
            PromptSelectionResult result = doc.Editor.GetSelection(pso, filter);

            if (result.Status == PromptStatus.None)
            {
                // Status None gets this explanatory message. Execution then falls through to the
                // next check, which returns for every status other than OK.
                doc.Editor.WriteMessage("\nLa seleccion No valida, debe elegir polygonos de la capa \"{0}\".", "C_REFAREAS");
            }

            if (result.Status != PromptStatus.OK) return;

            // Only reads happen here, so the transaction ends on dispose without a commit.
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                Entity entArea = tr.GetObject(result.Value[0].ObjectId, OpenMode.ForRead) as Entity;
                TipoAreaPredio ta = AcXRecord.GetTipoAreaIdentificada(tr, entArea);
                doc.Editor.WriteMessage("\nTipo area: " + Utility.GetEnumDescription(ta));
            }
        }

        /// <summary>
        /// Fills capa_areas with every polygon on layer C_REFAREAS that passes VerificarPoligono.
        /// Each becomes an Entidad carrying its void flag, fill style and area-type code and
        /// description. Entities that fail the check are skipped, and their reasons accumulate in
        /// mensajes across the whole loop. A null capa_areas throws before anything is read.
        /// </summary>
        private void SaveCapaAreas(CapaDibujo capa_areas, StringBuilder mensajes)
        {
            if (capa_areas == null) throw new System.Exception("La capa de dibujo no puede ser nulo!");
            Document doc = AA.DocumentManager.MdiActiveDocument;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // DXF group code 8 is the layer name. This selection therefore matches every
                // entity on C_REFAREAS, not the AcFiltros area filter the interactive commands
                // use.
                TypedValue[] tvs = new TypedValue[1]{ 
				new TypedValue(8, "C_REFAREAS"),
			};
                SelectionFilter filter = new SelectionFilter(tvs);

                // SelectAll does not prompt. When the layer has no entities the status is not OK
                // and capa_areas is left unchanged.
                PromptSelectionResult result = doc.Editor.SelectAll(filter);

                if (result.Status == PromptStatus.OK)
                {
                    foreach (SelectedObject so in result.Value)
                    {
                        Entity ent = tr.GetObject(so.ObjectId, OpenMode.ForRead) as Entity;

                        string et = ent.GetType().Name;
                        string capa = ent.Layer;

                        if (Utility.VerificarPoligono(ent, mensajes))
                        {
                            TipoAreaPredio ta = AcXRecord.GetTipoAreaIdentificada(tr, ent);
                            PoligonoVacio pv = AcXRecord.GetPoligonoVacio(tr, ent);
                            EstiloRelleno er = AcXRecord.GetEstiloRelleno(tr, ent);

                            Entidad entidad = Utility.EntidadFromEntity(ent);
                            // An entity marked Con_vacio becomes a negative (hole) entity. A fill
                            // style is set only when one other than Ninguno is stored, so
                            // otherwise Entidad keeps its own default.
                            if (pv == PoligonoVacio.Con_vacio) entidad.IsNegative = true;
                            if (er != EstiloRelleno.Ninguno) entidad.Estilo = er;
                            // The code attribute holds the enum's integer value as text, so a
                            // member with value 3 is stored as "3". The description attribute
                            // holds the enum's description text.
                            entidad.SetAttribute("CodigoTipoArea", ((int)ta).ToString());
                            entidad.SetAttribute("DescripcionTipoArea", Utility.GetEnumDescription(ta));
                            capa_areas.Entidades.Add(entidad);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Edits the road data kept in the CATASTRO_VIAS entry of one road axis. The dialog is
        /// prefilled from the stored values. On OK the data is saved and a label is drawn at the
        /// axis midpoint, turned to follow the axis.
        /// </summary>
        [CommandMethod("c_datosvia")]
        public void CatastroDatosVia()
        {
            Document doc = AA.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.SingleOnly = true;
            pso.MessageForAdding = "Seleccione entidad (eje de via): ";
            pso.MessageForRemoval = "Deseleccione entidad: ";
            SelectionFilter filter = new SelectionFilter(AcFiltros.getFiltroVias().ToArray());

            PromptSelectionResult result = ed.GetSelection(pso, filter);
            if (result.Status == PromptStatus.None)
            {
                ed.WriteMessage("\nLa seleccion no es valida, debe elegir poligono de la capa 'C_REFVIAS'.");
            }

            if (result.Status != PromptStatus.OK) return;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                SelectionSet ss = result.Value;
                try
                {
                    // The reference layer is ensured before the dialog appears, so it is created
                    // even if the user then cancels.
                    CheckAndCreateLayer("C_REFERENCIAS", 7);
                    SelectedObject so = result.Value[0];

                    Entity entVia = (Entity)tr.GetObject(so.ObjectId, OpenMode.ForRead);

                    using FrmDatosVia frmDatosVia = new FrmDatosVia();

                    // A null result means the axis has no stored data yet, and the dialog keeps
                    // its own defaults.
                    ResultBuffer rbDatosVia = AcXRecord.GetXDict(tr, "CATASTRO_VIAS", entVia);
                    if (rbDatosVia != null)
                    {
                        ResultBufferEnumerator rbEnum = rbDatosVia.GetEnumerator();
                        while (rbEnum.MoveNext())
                        {
                            TypedValue tv = rbEnum.Current;

                            // Code Text holds the road name, 90 the road type and 91 the material.
                            // SaveCapasVias reads the same three codes back, so the codes must
                            // stay in step.
                            if (tv.TypeCode == (int)DxfCode.Text)
                            {
                                frmDatosVia.NombreVia = (string)tv.Value;
                                continue;

                            }
                            if (tv.TypeCode == 90)
                            {
                                frmDatosVia.TipoDeVia = (TipoVia)tv.Value;
                                continue;
                            }

                            if (tv.TypeCode == 91)
                            {
                                frmDatosVia.MaterialVia = (TipoMaterialVia)tv.Value;
                                continue;
                            }
                        }
                    }

                    if (frmDatosVia.ShowDialog() == DialogResult.OK)
                    {
                        // grabar notacion en eje de via
                        AcXRecord.AddXDataVia(tr, entVia, frmDatosVia.TipoDeVia, frmDatosVia.NombreVia, frmDatosVia.MaterialVia);

                        // Fewer than two points cannot yield a midpoint. In that case the data is
                        // still saved and committed, but no label is drawn.
                        List<Point2d> vertices = Utility.ToSegments(entVia, 2.0);
                        // dibujar etiqueta con datos de via
                        if (vertices != null && vertices.Count > 1)
                        {
                            BlockTable bt = tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                            BlockTableRecord btrMS = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                            double param;
                            // MidPointSegments returns the midpoint and, through param, the angle
                            // used as the text rotation.
                            Point2d p2dMedio = Utility.MidPointSegments(vertices, out param);
                            // Angles in (π/2, 3π/2] are turned by π so the label does not read
                            // upside down. For example, π (pointing left) becomes 0, and 2π/3
                            // becomes −π/3.
                            if (param > Math.PI / 2 && param <= Math.PI * 3 / 2)
                            {
                                param = param - Math.PI;
                            }
                            // In this method escala is the text height itself: H_TEXTO2 times the
                            // scale factor.
                            double escala = H_TEXTO2 * GetScaleFactor();
                            // The insertion point is moved perpendicular to the text direction
                            // (param + π/2) by a quarter of the text height, so the text sits off
                            // the axis line. With param 0 and height 4, it moves 1 unit in +Y.
                            Point2d p2dPunto = Utility.PolarPoint(new Point2d(p2dMedio.X, p2dMedio.Y), param + Math.PI / 2, escala * 0.25);
                            Point3d punto = new Point3d(p2dPunto.X, p2dPunto.Y, 0.0);
                            string datosvia = Utility.GetEnumDescription(frmDatosVia.TipoDeVia) + " " + frmDatosVia.NombreVia + " (" + Utility.GetEnumDescription(frmDatosVia.MaterialVia) + ")";
                            // TextCenter with TextBase places the middle of the baseline on the
                            // offset point.
                            DBText texto = Utility.MakeDBText(datosvia, "C_REFERENCIAS", 256, escala, punto, param, TextHorizontalMode.TextCenter, TextVerticalMode.TextBase);
                            btrMS.AppendEntity(texto);
                            tr.AddNewlyCreatedDBObject(texto, true);
                        }
                        // One commit covers both the stored data and the label, so a failure
                        // before this line discards both.
                        tr.Commit();
                        ed.WriteMessage("\nAsignando datos a eje de via.");
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage("\nOcurrio un error: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Prints the road data of one selected axis. Only the first value with code Subclass in
        /// CATASTRO_VIAS is printed, after which the loop stops. The values under codes Text, 90
        /// and 91 are not printed here.
        /// </summary>
        [CommandMethod("c_verdatosvia")]
        public void VerDatosVia()
        {
            Document doc = AA.DocumentManager.MdiActiveDocument;

            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.SingleOnly = true;
            pso.MessageForAdding = "Seleccione eje de via: ";
            pso.MessageForRemoval = "Seleccione entidades a remover:";
            List<TypedValue> listTv = AcFiltros.getFiltroVias();
            SelectionFilter filter = new SelectionFilter(listTv.ToArray());

            PromptSelectionResult result = doc.Editor.GetSelection(pso, filter);

            if (result.Status == PromptStatus.None)
            {
                doc.Editor.WriteMessage("\nLa seleccion No valida, debe elegir polygonos de la capa \"{0}\".", "C_REFVIAS");
            }

            if (result.Status != PromptStatus.OK) return;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                Entity ent = tr.GetObject(result.Value[0].ObjectId, OpenMode.ForRead) as Entity;
                ResultBuffer rb = AcXRecord.GetXDict(tr, "CATASTRO_VIAS", ent);
                if (rb != null)
                {
                    ResultBufferEnumerator enumer = rb.GetEnumerator();

                    while (enumer.MoveNext())
                    {
                        TypedValue tv = enumer.Current;
                        if (tv.TypeCode == (int)DxfCode.Subclass)
                        {
                            doc.Editor.WriteMessage("\nDatos via: {0}", tv.Value);
                            break;
                        }
                    }
                }
                else
                {
                    // An axis without a CATASTRO_VIAS entry reports "Sin Datos".
                    doc.Editor.WriteMessage("\nDatos via: Sin Datos.");
                }
            }
        }

        /// <summary>
        /// Fills capa_vias with every entity on layer C_REFVIAS. There is no polygon check here: an
        /// entity that EntidadFromEntity cannot convert is reported in mensajes and skipped. An
        /// axis without stored road data is still added, just without road attributes.
        /// </summary>
        private void SaveCapasVias(CapaDibujo capa_vias, StringBuilder mensajes)
        {
            if (capa_vias == null) throw new System.Exception("La capa de dibujo no puede ser nulo!");
            Document doc = AA.DocumentManager.MdiActiveDocument;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                TypedValue[] tvs = new TypedValue[1]{ 
				new TypedValue(8, "C_REFVIAS"),
			};
                SelectionFilter filter = new SelectionFilter(tvs);

                PromptSelectionResult result = doc.Editor.SelectAll(filter);

                if (result.Status == PromptStatus.OK)
                {
                    foreach (SelectedObject so in result.Value)
                    {
                        Entity ent = tr.GetObject(so.ObjectId, OpenMode.ForRead) as Entity;
                        Entidad entidad = Utility.EntidadFromEntity(ent);
                        if (entidad == null)
                        {
                            mensajes.AppendLine("No se reconoce la entidad '" + ent.GetType().Name + "' en la capa '" + ent.Layer + "'.");
                            continue;
                        }
                        ResultBuffer xRec = AcXRecord.GetXDict(tr, "CATASTRO_VIAS", ent);
                        if (xRec != null)
                        {
                            ResultBufferEnumerator enumer = xRec.GetEnumerator();
                            while (enumer.MoveNext())
                            {
                                TypedValue tv = enumer.Current;
                                // Values are stored as text, so a type code of 2 under group 90
                                // becomes "2". Group codes other than the three in the switch are
                                // ignored.
                                string val = tv.Value.ToString();
                                switch (tv.TypeCode)
                                {
                                    case (int)DxfCode.Text:
                                        entidad.SetAttribute("NombreVia", val);
                                        break;
                                    case 90:
                                        entidad.SetAttribute("CodigoTipoVia", val);
                                        break;
                                    case 91:
                                        entidad.SetAttribute("CodigoMaterialVia", val);
                                        break;
                                }
                            }
                        }
                        capa_vias.Entidades.Add(entidad);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a point and draws the given text there, horizontal and centered, on
        /// C_REFERENCIAS at the given height. A cancelled prompt draws nothing.
        /// </summary>
        private void drawTextoReferencia(string texto, double alturatexto)
        {
            Document doc = AA.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            PromptPointOptions ppo = new PromptPointOptions("\nPunto de inserción: ");
            PromptPointResult ppRes = ed.GetPoint(ppo);
            if (ppRes.Status == PromptStatus.OK)
            {
                try
                {
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        CheckAndCreateLayer("C_REFERENCIAS", 7);

                        BlockTable bt = tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord btrMS = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        // TextCenter with TextVerticalMid makes the picked point the visual center
                        // of the text, and rotation 0 keeps it horizontal.
                        DBText texto1 = Utility.MakeDBText(texto, "C_REFERENCIAS", 256, alturatexto, ppRes.Value, 0,
                            TextHorizontalMode.TextCenter, TextVerticalMode.TextVerticalMid);
                        btrMS.AppendEntity(texto1);
                        tr.AddNewlyCreatedDBObject(texto1, true);
                        tr.Commit();
                    }
                }
                catch (System.Exception exc)
                {
                    doc.Editor.WriteMessage("Error: {0}", exc.Message);
                }
            }
        }

        /// <summary>
        /// Places "VECINO" at a picked point, with height H_TEXTO3 times the drawing scale factor.
        /// </summary>
        [CommandMethod("c_textovecino")]
        public void DrawTextoVecino()
        {
            double escala = GetScaleFactor();
            drawTextoReferencia("VECINO", H_TEXTO3 * escala);
        }

        /// <summary>
        /// Same as the VECINO command, but with the text "PATIO".
        /// </summary>
        [CommandMethod("c_textopatio")]
        public void DrawTextoPato()
        {
            double escala = GetScaleFactor();
            drawTextoReferencia("PATIO", H_TEXTO3 * escala);
        }

        /// <summary>
        /// Asks for two points and writes "A esquina = &lt;distance&gt; mts" at the first, rotated
        /// toward the second. The distance between the picks is formatted with NumFormato2.
        /// </summary>
        [CommandMethod("c_textoaesquina")]
        public void DrawTextoAEsquina()
        {
            Document doc = AA.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            PromptPointOptions ppo = new PromptPointOptions("\nPunto de inserción:");
            PromptPointResult ppRes = ed.GetPoint(ppo);
            if (ppRes.Status == PromptStatus.OK)
            {
                PromptPointOptions ppo1 = new PromptPointOptions("\nSegundo Punto: ");
                ppo1.BasePoint = ppRes.Value;
                ppo1.UseBasePoint = true;

                PromptPointResult ppRes1 = ed.GetPoint(ppo1);
                // Cancelling the second point returns before the layer is ensured, so nothing
                // changes in the drawing.
                if (ppRes1.Status != PromptStatus.OK) return;

                CheckAndCreateLayer("C_REFERENCIAS", 7);
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        BlockTable bt = tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord btrMS = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        double escala = H_TEXTO1 * GetScaleFactor();

                        Point2d pInsert = new Point2d(ppRes.Value.X, ppRes.Value.Y);
                        Point2d pDir = new Point2d(ppRes1.Value.X, ppRes1.Value.Y);
                        // The direction from the first pick to the second sets the text rotation,
                        // and the distance between them becomes the number shown in the text.
                        double angle = Utility.Angle(pInsert, pDir);
                        double distancia = Utility.Distance(pInsert, pDir);
                        string texto = "A esquina = " + Utility.NumberToString(distancia, Utility.NumFormato2) + " mts";

                        // The first pick, not the second, is the insertion point passed to
                        // drawTextoRotado.
                        drawTextoRotado(tr, btrMS, texto, ppRes.Value,
                            angle, escala, 0.2, "C_REFERENCIAS");
                        tr.Commit();
                    }
                    catch (System.Exception exc)
                    {
                        doc.Editor.WriteMessage("Error: {0}", exc.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Places the fixed text "L. Mcpal." at a picked point, rotated by an angle the user gives
        /// relative to that point.
        /// </summary>
        [CommandMethod("c_textolm")]
        public void DrawTextoLMcpal()
        {
            Document doc = AA.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            PromptPointOptions ppo = new PromptPointOptions("\nPunto de inserción:");
            PromptPointResult ppRes = ed.GetPoint(ppo);
            if (ppRes.Status == PromptStatus.OK)
            {
                PromptAngleOptions pADo = new PromptAngleOptions("\nRotación: ");
                pADo.BasePoint = ppRes.Value;
                pADo.UseBasePoint = true;
                // GetAngle shows a rubber-band line from the base point and returns the angle in
                // radians. That value goes straight to drawTextoRotado as the rotation.
                PromptDoubleResult pAngRes = ed.GetAngle(pADo);
                if (pAngRes.Status != PromptStatus.OK) return;

                CheckAndCreateLayer("C_REFERENCIAS", 7);
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        BlockTable bt = tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord btrMS = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        double escala = H_TEXTO1 * GetScaleFactor();
                        drawTextoRotado(tr, btrMS, "L. Mcpal.", ppRes.Value, pAngRes.Value,
                            escala, 0.2, "C_REFERENCIAS");
                        tr.Commit();
                    }
                    catch (System.Exception exc)
                    {
                        doc.Editor.WriteMessage("Error: {0}", exc.Message);
                    }
                }
            }
        }
    }
}
