/*
 * Adds AutoCAD commands that annotate model space: length labels between two picked points or
 * along every segment of a selected polyline, numbered vertex markers, observation text with a
 * leader, and distance-plus-description labels for streets. Each drawing command prompts the
 * editor first, then opens one transaction, takes model space for write, and scales its text
 * height (H_TEXTO1 or H_TEXTO2) by GetScaleFactor(). The shared private helpers (DrawCota,
 * drawTextoRotado, DrawTextWithLeader and others) build entities through Utility and append them
 * to the model space record they are given, inside the caller's transaction. When an exception is
 * thrown before Commit it is printed to the command line, and disposing the uncommitted
 * transaction discards what was drawn in it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;

using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Formulario
{
    public sealed partial class AcadCmds : IExtensionApplication
    {
        /// <summary>
        /// Command c_acotar asks for two points, the second rubber-banded from the first, and
        /// writes their distance as one text label. If either prompt is cancelled, nothing is drawn
        /// and no layer is touched.
        /// </summary>
        [CommandMethod("c_acotar")]
        public void DrawCotaSimple()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            //Prompt primer punto
            PromptPointOptions ppo1 = new PromptPointOptions("\nPrimer Punto:");
            PromptPointResult ppr1 = ed.GetPoint(ppo1);
            if (ppr1.Status == PromptStatus.OK)
            {
                //Prompt segundo punto
                PromptPointOptions ppo2 = new PromptPointOptions("\nSegundo Punto:");
                ppo2.BasePoint = ppr1.Value;
                ppo2.UseBasePoint = true;
                PromptPointResult ppr2 = ed.GetPoint(ppo2);
                if (ppr2.Status == PromptStatus.OK)
                {
                    // The layer is prepared before the transaction opens. The text itself is put
                    // on C_REFCOTAS with color 256 (ByLayer) inside DrawCota, whatever index is
                    // passed here.
                    CheckAndCreateLayer("C_REFCOTAS", 256);
                    using (Transaction trans = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            BlockTable bt = (BlockTable)trans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                            // Model space is opened for write because DrawCota appends the new
                            // text to it.
                            BlockTableRecord btr = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                            double escala = GetScaleFactor();
                            // Z is dropped, so the label is built in the XY plane at elevation 0
                            // even when the picked points are not.
                            Point2d p1 = new Point2d(ppr1.Value.X, ppr1.Value.Y);
                            Point2d p2 = new Point2d(ppr2.Value.X, ppr2.Value.Y);
                            double alturatexto = AcadCmds.H_TEXTO1 * escala;
                            // The label sits a quarter of the text height off the measured line;
                            // for example, a text height of 2.5 gives dy 0.625.
                            double dy = alturatexto * 0.25;
                            // A null prefix makes the label only the formatted distance.
                            DrawCota(trans, btr, p1, p2, alturatexto, null, dy);
                            trans.Commit();
                        }
                        catch (System.Exception ex)
                        {
                            // Any exception lands here before Commit, so the using block disposes
                            // the transaction uncommitted and the label is not kept.
                            ed.WriteMessage("Error: {0}", ex.Message);
                        }
                    }
                }
            }
		}
		
        /// <summary>
        /// Places a length label for segment p1-p2. The text is centered on the midpoint, pushed dy
        /// along the left-hand normal of the p1→p2 direction, rotated along the segment, and put on
        /// C_REFCOTAS with color 256. prefijo goes before the number, and DrawCotasPoligono passes
        /// "R=" for arc radii. Example: p1 (0,0), p2 (10,0) and dy 0.5 give the formatted 10 at (5,
        /// 0.5), angle 0, baseline mode. btr must be open for write, because this method appends
        /// the text and registers it with trans itself.
        /// </summary>
        private void DrawCota(Transaction trans, BlockTableRecord btr, Point2d p1, Point2d p2, double altura, string prefijo, double dy)
        {
            Point2d punto;
            DBText texto;
            TextVerticalMode modevertical = TextVerticalMode.TextBase;
            //Calcular datos de distancias y angulos
            punto = Utility.MidPoint(p1, p2);
            double distancia = Utility.Distance(p1, p2);
            double angulobase = Utility.Angle(p1, p2);
            // The offset uses the angle before the flip below. The point therefore lies on the
            // left of the p1→p2 direction, which for a segment picked right to left is below the
            // line.
            punto = Utility.PolarPoint(punto, angulobase + (Math.PI / 2), dy);
            // A null prefix becomes empty, so the concatenation adds nothing.
            String texto2 = (prefijo ?? string.Empty) + Utility.NumberToString(distancia, Utility.NumFormato2);

            // Directions in (90°, 270°] are turned by 180° so the text is not upside down. TextTop
            // then hangs the text from the offset point, away from the line. With TextBase, text
            // of height h whose base sits 0.25h below the line would reach 0.75h above it and
            // cross it.
            if (angulobase > (Math.PI / 2) && angulobase <= (3 * Math.PI / 2))
            {
                angulobase = angulobase - Math.PI;
                modevertical = TextVerticalMode.TextTop;
            }

            //Crear texto
            texto = Utility.MakeDBText(texto2, "C_REFCOTAS", 256, altura,
                new Point3d(punto.X, punto.Y, 0), angulobase, TextHorizontalMode.TextCenter, modevertical);
            btr.AppendEntity(texto);
            trans.AddNewlyCreatedDBObject(texto, true);
        }

        /// <summary>
        /// Writes one line of text near puntobase, used for vertex numbers. The angle is normalised
        /// as in DrawCota, but here the flip switches from left to right alignment. Either way the
        /// text runs away from puntobase in the original angulobase direction.
        /// </summary>
        private void drawTextoRotado(Transaction trans, BlockTableRecord btr, string texto, Point3d puntobase,
            double angulobase, double alturatexto, double dy, string capa)
        {
            Point2d puntobaseaux;
            Point3d puntotexto;
            double angulotexto;
            TextHorizontalMode textohormode;

            //si el angulo es mayor a  90° y menor a 270, rotamos 180 el texto y lo alineamos a la derecha
            if (angulobase > (Math.PI / 2) && angulobase <= (3 * Math.PI / 2))
            {
                textohormode = TextHorizontalMode.TextRight;
                angulotexto = angulobase - Math.PI;
            }
            else
            {
                textohormode = TextHorizontalMode.TextLeft;
                angulotexto = angulobase;
            }

            // The offset is applied after the flip, so a positive dy always lands above the text
            // as it is read, whatever the original direction was.
            puntobaseaux = Utility.PolarPoint(new Point2d(puntobase.X, puntobase.Y), angulotexto + (Math.PI / 2), dy);
            puntotexto = new Point3d(puntobaseaux.X, puntobaseaux.Y, 0);

            DBText textoDB;
            textoDB = Utility.MakeDBText(texto, capa, 256,
                alturatexto, puntotexto, angulotexto, textohormode, TextVerticalMode.TextBase);
            //Añadir a la transacción
            btr.AppendEntity(textoDB);
            trans.AddNewlyCreatedDBObject(textoDB, true);
        }

        /// <summary>
        /// Same orientation rule as the overload above, but the caller picks the alignment.
        /// </summary>
        private void drawTextoRotado(Transaction trans, BlockTableRecord btr, string texto, Point3d puntobase,
            double angulobase, double alturatexto, double dy, string capa, TextHorizontalMode t_hor_mode, TextVerticalMode t_ver_mode)
        {
            Point2d puntobaseaux;
            Point3d puntotexto;
            double angulotexto;

            // Only the rotation is normalised here; the alignment stays the one the caller passed.
            if (angulobase > (Math.PI / 2) && angulobase <= (3 * Math.PI / 2))
            {
                angulotexto = angulobase - Math.PI;
            }
            else
            {
                angulotexto = angulobase;
            }

            // As in the other overload, a positive dy moves the text above its readable baseline
            // and a negative dy moves it below. drawCotaDescLine relies on this to put two texts
            // on opposite sides of one line.
            puntobaseaux = Utility.PolarPoint(new Point2d(puntobase.X, puntobase.Y), angulotexto + (Math.PI / 2), dy);
            puntotexto = new Point3d(puntobaseaux.X, puntobaseaux.Y, 0);

            DBText textoDB;
            //Orientar texto
            textoDB = Utility.MakeDBText(texto, capa, 256,
                alturatexto, puntotexto, angulotexto, t_hor_mode, t_ver_mode);
            //Añadir a la transacción
            btr.AppendEntity(textoDB);
            trans.AddNewlyCreatedDBObject(textoDB, true);
        }

        /// <summary>
        /// Draws the given points as one polyline through Utility.MakePolyline, on layer capa with
        /// ACI color colorindex, appended to btr within trans. The points must be in drawing order.
        /// </summary>
        private void drawSegments(Transaction trans, BlockTableRecord btr, List<Point2d> puntos, string capa, int colorindex)
        {
            Polyline plinea2;
            Entity ent;
            plinea2 = Utility.MakePolyline(puntos, false);
            ent = (Entity)plinea2;
            ent.Layer = capa;
            ent.ColorIndex = colorindex;
            btr.AppendEntity(plinea2);
            trans.AddNewlyCreatedDBObject(plinea2, true);
        }

        //Métodos para dibujar textos de referencias de manzana con linea y curva

        private void DrawTextWithLeader(Transaction trans, BlockTableRecord btr, string texto, string capa,
            Point2d p1, Point2d p2, double altura, int colorindex)
        {
            // Draws text near p2 with a leader from p1 to p2 that continues as a horizontal tail
            // under the text, forming one polyline of three points.
            Point2d pflecha = default(Point2d);
            Point3d psalida = default(Point3d);

            // Text is lifted and pushed sideways from p2 by 20% of the height, so it sits just
            // above the tail rather than on it.
            double offset = altura * 0.2;
            double ang = Utility.Angle(p1, p2);
            TextHorizontalMode textoHorMode;

            // A leader pointing leftwards (angle in (90°, 270°]) puts the tail and right-aligned
            // text left of p2; otherwise both go to the right. The text itself is always
            // horizontal, with rotation 0.
            if (ang > (Math.PI / 2) && ang <= (3 * Math.PI / 2))
            {
                textoHorMode = TextHorizontalMode.TextRight;
                // The tail length estimates the text width as 0.85 of the height per character.
                // For example, height 2 and a 10-character text give a 17-unit tail.
                pflecha = Utility.PolarPoint(p2, Math.PI, altura * texto.Length * 0.85);
                psalida = new Point3d(p2.X - offset, p2.Y + offset, 0);
            }
            else
            {
                textoHorMode = TextHorizontalMode.TextLeft;
                pflecha = Utility.PolarPoint(p2, 0, altura * texto.Length * 0.85);
                psalida = new Point3d(p2.X + offset, p2.Y + offset, 0);
            }

            DBText textodb = Utility.MakeDBText(texto, capa, colorindex, altura, psalida, 0, textoHorMode, TextVerticalMode.TextBase);
            btr.AppendEntity(textodb);
            trans.AddNewlyCreatedDBObject(textodb, true);

            //dibujar polilinea
            List<Point2d> points;
            Polyline plinea;
            points = new List<Point2d>();
            // Vertex order p1 → p2 → pflecha gives the picked leader followed by the tail. When p1
            // equals p2, the first segment has zero length.
            points.Add(p1);
            points.Add(p2);
            points.Add(pflecha);
            plinea = Utility.MakePolyline(points, false);
            plinea.Layer = capa;
            plinea.ColorIndex = colorindex;
            btr.AppendEntity(plinea);
            trans.AddNewlyCreatedDBObject(plinea, true);
        }

        /// <summary>
        /// This version places an MText of width ancho anchored at p2, with a single straight
        /// leader from p1 and no horizontal tail. The leader is skipped entirely when p1 and p2
        /// coincide, leaving only the text.
        /// </summary>
        private void DrawMTextWithLeader(Transaction trans, BlockTableRecord btr, string texto, string capa,
            Point2d p1, Point2d p2, double altura, int colorindex, double ancho)
        {
            Point3d psalida = new Point3d(p2.X, p2.Y, 0);
            MText mtext = Utility.MakeMText(texto, capa, colorindex, altura, psalida, ancho, 0);
            btr.AppendEntity(mtext);
            trans.AddNewlyCreatedDBObject(mtext, true);

            if (Utility.Distance(p1, p2) > 0)
            {
                //dibujar polilinea
                List<Point2d> points;
                Polyline plinea;
                points = new List<Point2d>();
                points.Add(p1);
                points.Add(p2);
                plinea = Utility.MakePolyline(points, false);
                plinea.Layer = capa;
                plinea.ColorIndex = colorindex;
                btr.AppendEntity(plinea);
                trans.AddNewlyCreatedDBObject(plinea, true);
            }
        }

        /// <summary>
        /// The entity as a lightweight polyline: an old-style 2D polyline (POLYLINE) is copied into a
        /// new one, vertex by vertex with its bulges; any other entity is only cast.
        /// </summary>
        private static Polyline ComoPolyline(Transaction trans, Entity ent)
        {
            Polyline2d p2d = ent as Polyline2d;
            // Anything that is not a Polyline2d is returned through an as-cast: the same object
            // when it is a Polyline, null otherwise.
            if (p2d == null) return ent as Polyline;
            // The copy is never added to the database; callers only read its vertices, bulges and
            // arc segments.
            Polyline poly = new Polyline();
            foreach (ObjectId vId in p2d)
            {
                Vertex2d v = (Vertex2d)trans.GetObject(vId, OpenMode.ForRead);
                // Using NumberOfVertices as the index appends at the end, which keeps the source
                // vertex order; start and end widths are set to 0.
                poly.AddVertexAt(poly.NumberOfVertices, new Point2d(v.Position.X, v.Position.Y), v.Bulge, 0, 0);
            }
            poly.Closed = p2d.Closed;
            return poly;
        }

        /// <summary>
        /// Command c_acotarpl labels every segment of one selected polyline. Straight segments get
        /// their length; arc segments get two radius labels from the arc center instead of a chord
        /// length.
        /// </summary>
        [CommandMethod("c_acotarpl")]
        public void DrawCotasPoligono()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            //Prompt polilinea
            TypedValue[] Filter = {
                    new TypedValue((int)DxfCode.Operator, "<OR"),
                    new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                    new TypedValue((int)DxfCode.Start, "POLYLINE"),
                    new TypedValue((int)DxfCode.Operator, "OR>")
                };
            // SingleOnly ends selection after the first pick, and the OR filter limits that pick
            // to lightweight and old-style polylines.
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.SingleOnly = true;
            pso.MessageForAdding = "Seleccione polilinea:";
            pso.MessageForRemoval = "Seleccion entidades a remover";
            SelectionFilter filter = new SelectionFilter(Filter);

            PromptSelectionResult selres;
            selres = doc.Editor.GetSelection(pso, filter);
            if (selres.Status == PromptStatus.OK)
            {
                // Color index 8 is passed here, while c_acotar passes 256. The labels themselves
                // still get color 256 from DrawCota.
                CheckAndCreateLayer("C_REFCOTAS", 8);
                using (Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        BlockTable bt = (BlockTable)trans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                        BlockTableRecord btr = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                        //Obtener la entidad Polilinea y su geometria
                        Entity ent = trans.GetObject(selres.Value[0].ObjectId, OpenMode.ForRead) as Entity;
                        // The selection filter lets LWPOLYLINE and POLYLINE through; an old-style
                        // 2D POLYLINE is read through its vertices.
                        Polyline poly = ComoPolyline(trans, ent);
                        //esta variable controlara el tamaño de los textos
                        double dtext = ent.Layer == Datos.CapaDibujo.NombreCapaLote() ? H_TEXTO2 : H_TEXTO1;
                        // The text size was chosen from the selected entity's layer: H_TEXTO2 on
                        // the layer named by Datos.CapaDibujo.NombreCapaLote(), H_TEXTO1
                        // otherwise. Inside the loop it is multiplied by this scale factor.
                        double escala = GetScaleFactor();
                        //Recorre todos los vertices
                        int numVertices = poly.NumberOfVertices;
                        // Each vertex index i labels the segment that starts at vertex i.
                        for (int i = 0; i < numVertices; i++)
                        {
                            Point2d vertexAtI = poly.GetPoint2dAt(i);
                            double bulgeAtI = poly.GetBulgeAt(i);
                            double alturatexto = dtext * escala;
                            double dy = alturatexto * 0.25;

                            // A nonzero bulge means the segment from vertex i is an arc. Both
                            // radii are labeled, center to start and center to end, each as "R="
                            // plus its length. A quarter arc of radius 5 therefore gets two labels
                            // of the formatted 5 lying along the radii.
                            if (bulgeAtI != 0)
                            {
                                CircularArc2d arcSeg = poly.GetArcSegment2dAt(i);
                                DrawCota(trans, btr, arcSeg.Center, arcSeg.StartPoint, alturatexto, "R=", dy);
                                DrawCota(trans, btr, arcSeg.Center, arcSeg.EndPoint, alturatexto, "R=", dy);
                            }
                            else
                            {
                                // For the last index the next vertex wraps to 0, so the final
                                // label spans from the last vertex back to the first.
                                int next = i + 1;
                                Point2d nextvertexAtI = next < numVertices ? poly.GetPoint2dAt(next) : poly.GetPoint2dAt(0);
                                DrawCota(trans, btr, vertexAtI, nextvertexAtI, alturatexto, null, dy);
                            }
                        }

                        trans.Commit();
                    }
                    catch (System.Exception ex)
                    {
                        ed.WriteMessage("Error: {0}", ex.Message);
                    }
                }
            }
        }      

        /// <summary>
        /// Command c_enumvertices marks every vertex of one selected polyline with a small circle
        /// and its index, counted from 1.
        /// </summary>
        [CommandMethod("c_enumvertices")]
        public void DrawVerticesPoligono()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            //Prompt polilinea
            TypedValue[] Filter = {
                    new TypedValue((int)DxfCode.Operator, "<OR"),
                    new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                    new TypedValue((int)DxfCode.Start, "POLYLINE"),
                    new TypedValue((int)DxfCode.Operator, "OR>")
                };
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.SingleOnly = true;
            pso.MessageForAdding = "Seleccione polilinea:";
            pso.MessageForRemoval = "Seleccion entidades a remover";
            SelectionFilter filter = new SelectionFilter(Filter);

            PromptSelectionResult selres;
            selres = doc.Editor.GetSelection(pso, filter);
            if (selres.Status == PromptStatus.OK)
            {
                CheckAndCreateLayer("C_REFCOTAS", 8);
                using (Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        BlockTable bt = (BlockTable)trans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                        BlockTableRecord btr = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                        //Obtener la entidad Polilinea y su geometria
                        Entity ent = trans.GetObject(selres.Value[0].ObjectId, OpenMode.ForRead) as Entity;
                        Polyline poly = ComoPolyline(trans, ent);
                        double dtext = H_TEXTO2; //el tamaño de los vertices es un poco mayor que los otros textos
                        double escala = GetScaleFactor();
                        //Recorre todos los vertices
                        int numVertices = poly.NumberOfVertices;
                        for (int i = 0; i < numVertices; i++)
                        {
                            // Passing angle 0 to drawTextoRotado keeps each number horizontal and
                            // left-aligned at the vertex, raised dy above it.
                            Point2d vertexAtI = poly.GetPoint2dAt(i);
                            double alturatexto = dtext * escala;
                            double dy = alturatexto * 0.25;
                            // The circle radius is 0.5 drawing units times the scale factor,
                            // independent of the text height.
                            double tamCir = 0.5 * escala;
                            Point3d vertexAtI3 = new Point3d(vertexAtI.X, vertexAtI.Y, 0);
                            //Dibujar circulo en el vertice
                            Circle crl = new Circle();
                            // Defaults come from the working database; the layer is then set
                            // explicitly to C_REFCOTAS.
                            crl.SetDatabaseDefaults();
                            crl.Radius = tamCir;
                            crl.Center = vertexAtI3;
                            crl.Layer = "C_REFCOTAS";
                            btr.AppendEntity(crl);
                            trans.AddNewlyCreatedDBObject(crl, true);

                            //Dibujar texto de indice
                            drawTextoRotado(trans, btr, (i + 1).ToString(), vertexAtI3, 0, alturatexto, dy, "C_REFCOTAS");
                        }
                        trans.Commit();
                    }
                    catch (System.Exception ex)
                    {
                        ed.WriteMessage("Error: {0}", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Command C_OBSERVACIONES draws an observation text with a leader on layer
        /// TEMP_OBSERVACIONES. It needs GetInitObject() to return parameters, then asks for a start
        /// point, an optional second point and the text.
        /// </summary>
        [CommandMethod("C_OBSERVACIONES")]
        public void CmdDibujarObservacion()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            InitParams sph = GetInitObject();
            PredioCatastro predioCatastro = RestorePredioCatastro();
            // Without initial parameters the command stops before any prompt.
            if (sph == null)
            {
                doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
                return;
            }
            Database db = doc.Database;

            //Primer punto
            PromptPointOptions ptOpts = new PromptPointOptions("\nPrimer punto: ");
            PromptPointResult ptRes = doc.Editor.GetPoint(ptOpts);
            if (ptRes.Status != PromptStatus.OK)
                return;
            //Segundo Punto
            ptOpts = new PromptPointOptions("\nSegunto punto: ");
            ptOpts.BasePoint = ptRes.Value;
            // AllowNone lets Enter skip the second point. That None status passes the check below,
            // and the leader then starts and bends at the first point.
            ptOpts.AllowNone = true;
            ptOpts.UseBasePoint = true;
            PromptPointResult ptRes2 = doc.Editor.GetPoint(ptOpts);
            if (ptRes2.Status != PromptStatus.OK && ptRes2.Status != PromptStatus.None)
                return;

            //Ingreso de observacion mediante command line
            PromptStringOptions strOpts = new PromptStringOptions("Texto Observacion (Intro para terminar): ");
            strOpts.AllowSpaces = true;
            PromptResult strRes = doc.Editor.GetString(strOpts);
            // Cancelling the text prompt, or pressing Enter at it, ends the command before any
            // layer or entity is created.
            if (strRes.Status != PromptStatus.OK || strRes.StringResult == string.Empty)
                return;

            CheckAndCreateLayer("TEMP_OBSERVACIONES", 241);

            using (Transaction t = doc.TransactionManager.StartTransaction())
            {
                try
                {
                    double escala = GetScaleFactor();
                    Point2d pt1 = new Point2d(ptRes.Value.X, ptRes.Value.Y);
                    BlockTable bt = t.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr = t.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    // With no second point pt2 equals pt1, so the leader's first segment has zero
                    // length and only the tail under the text remains visible.
                    Point2d pt2 = (ptRes2.Status == PromptStatus.None) ? pt1 :
                        new Point2d(ptRes2.Value.X, ptRes2.Value.Y);
                    // The text height is H_TEXTO2 times the scale, and color 256 leaves both the
                    // text and the leader ByLayer.
                    DrawTextWithLeader(t, btr, strRes.StringResult, "TEMP_OBSERVACIONES", pt1, pt2, H_TEXTO2 * escala, 256);

                    t.Commit();
                }
                catch (System.Exception ex) { doc.Editor.WriteMessage("\nError: {0}", ex.Message); }
            }
        }

        /// <summary>
        /// Shared body of the three street-label commands. It takes two picked points, draws the
        /// line between them on C_REFERENCIAS, and places two centered texts at its midpoint: the
        /// distance with two decimals on one side and descripcion on the other.
        /// </summary>
        private void drawCotaDescLine(string descripcion)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            //Prompt primer punto
            PromptPointOptions ppo1 = new PromptPointOptions("\nPrimer Punto:");
            PromptPointResult ppr1 = ed.GetPoint(ppo1);
            if (ppr1.Status == PromptStatus.OK)
            {
                //Prompt segundo punto
                PromptPointOptions ppo2 = new PromptPointOptions("\nSegundo Punto:");
                ppo2.BasePoint = ppr1.Value;
                ppo2.UseBasePoint = true;
                PromptPointResult ppr2 = ed.GetPoint(ppo2);
                if (ppr2.Status == PromptStatus.OK)
                {
                    try
		            {
                        // Layer setup sits inside the try, so a failure there is reported on the
                        // command line like any failure in the transaction.
                        CheckAndCreateLayer("C_REFERENCIAS", 7);
                        using (Transaction trans = doc.TransactionManager.StartTransaction())
                        {
                            BlockTable bt = (BlockTable)trans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                            BlockTableRecord btr = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                            double escala = GetScaleFactor();
                            Point2d p1a = new Point2d(ppr1.Value.X, ppr1.Value.Y);
                            Point2d p2a = new Point2d(ppr2.Value.X, ppr2.Value.Y);
                            Point2d ptomed = Utility.MidPoint(p1a, p2a);
                            Point3d pMid = new Point3d(ptomed.X, ptomed.Y, 0);
                            double angu = Utility.Angle(p1a, p2a);
                            double alturatexto = AcadCmds.H_TEXTO1 * escala;
                            // dy is 0.8 of the height. With TextVerticalMid, each text's middle
                            // lies 0.8h from the line, which leaves a gap of 0.3h between the line
                            // and the text edge.
                            double dy = alturatexto * 0.8;
                            double distancia = Utility.Distance(p1a, p2a);
                            
                            // +dy and -dy put the distance above the line and the description
                            // below it as read, because drawTextoRotado applies the offset after
                            // normalising the angle.
                            drawTextoRotado(trans, btr, distancia.ToString("#.00"), pMid, angu, alturatexto, dy, "C_REFERENCIAS", TextHorizontalMode.TextCenter, TextVerticalMode.TextVerticalMid);
                            drawTextoRotado(trans, btr, descripcion, pMid, angu, alturatexto, -dy, "C_REFERENCIAS", TextHorizontalMode.TextCenter, TextVerticalMode.TextVerticalMid);
                            // The line uses the picked 3D points as given, while both texts lie at
                            // Z 0.
                            Line line = new Line(ppr1.Value, ppr2.Value);
                            line.SetDatabaseDefaults(doc.Database);
                            line.Layer = "C_REFERENCIAS";
                            line.ColorIndex = 256;
                            btr.AppendEntity(line);
                            trans.AddNewlyCreatedDBObject(line, true);
                            trans.Commit();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        ed.WriteMessage("Error: {0}", ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// This command and the two that follow are drawCotaDescLine with a fixed description text.
        /// </summary>
        [CommandMethod("C_TEXTOANCHOVIA")]
        public void CmdDrawTextoAnchoVia()
        {
            drawCotaDescLine("Ancho vía");
        }
        [CommandMethod("C_TEXTOACERA")]
        public void CmdDrawTextoAcera()
        {
            drawCotaDescLine("Acera");
        }
        [CommandMethod("C_TEXTOEJEVIA")]
        public void CmdDrawTextoEjeVia()
        {
            drawCotaDescLine("Eje de vía");
        }

        #region IExtensionApplication
        /// <summary>
        /// Runs when the assembly is loaded and only writes a banner line to the command line.
        /// </summary>
        void IExtensionApplication.Initialize()
        {
            Utility.Editor.WriteMessage("\nBRIVINO-VELVAREN-BRILARIO, Formulario Digital de Registro Catastral, (c)2011-2021.");
        }

        /// <summary>
        /// Nothing is released when the assembly is unloaded.
        /// </summary>
        void IExtensionApplication.Terminate() { }
        #endregion

    }
}
