/*
 * Covers the reference commands: area type and road data stored as Xrecords on polylines with
 * their labels, fixed reference texts, dimensions, vertex numbers and observations with a leader.
 * Pline answers LAYER with the layer name and 3, then draws through PLINE and returns the new
 * polyline's handle. Results are read back from command output and the LIST dump, where label
 * positions are compared to the printed decimals.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using BRIVINO.Catastro.Controles;
using BRIVINO.Catastro.Datos;
using Xunit;

namespace CatastroBase.Tests
{
    public class Cmds5Tests
    {
        private static string Pline(Acad acad, string capa, params string[] puntos)
        {
            acad.Run("LAYER", capa, "3");
            acad.Run("PLINE", puntos);
            return acad.Host.Ultimo.Handle.ToString();
        }

        [Fact]
        public void TipoAreaSeGuardaMuestraYEtiqueta()
        {
            Acad acad = new Acad();
            string h = Pline(acad, "C_REFAREAS", "0,0", "10,0", "10,10", "0,10", "C");
            // Accepting with AfectacionVial stores it; reopening the form and closing it then
            // shows the stored value.
            acad.Dialogo(f => { ((FrmAreasId)f).TipoAreaId = TipoAreaPredio.AfectacionVial; ((FrmAreasId)f).btnAceptar.PerformClick(); })
                .Run("c_tipoarea", h);
            Assert.Contains("Tipo area: Afectacion vial", acad.Run("c_vertipoarea", h));
            TipoAreaPredio leido = TipoAreaPredio.Desconocido;
            acad.Dialogo(f => { leido = ((FrmAreasId)f).TipoAreaId; f.Close(); }).Run("c_tipoarea", h);
            Assert.Equal(TipoAreaPredio.AfectacionVial, leido);

            // The label goes at (20,5), and its leader starts at (5,5), the centre of the 10 by 10
            // square, runs to the picked point and goes on to x 24.59.
            acad.Run("c_textotipoarea", h, "20,5");
            string lista = acad.Run("LIST", "ALL");
            Assert.Contains("Xrecord CATASTRO_AREAS: (1 Afectacion vial) (90 1)", lista);
            Assert.Contains("Layer: C_REFERENCIAS  Color: BYLAYER\n  text \"Afectacion vial\"  at point (20.072,5.072)", lista);
            Assert.Contains("at point (5,5)\n  at point (20,5)\n  at point (24.59,5)\n  Open", lista);

            // Open polygon: refused with an alert, nothing stored.
            string abierto = Pline(acad, "C_REFAREAS", "0,20", "10,20", "10,30", "");
            Assert.Contains("[dialog: Error al asignar Tipo de Area]", acad.Run("c_tipoarea", abierto));
            Assert.DoesNotContain("Xrecord", acad.Run("LIST", abierto));
        }

        [Fact]
        public void DatosViaSeGuardanMuestranYRotulan()
        {
            Acad acad = new Acad();
            string v = Pline(acad, "C_REFVIAS", "0,0", "10,0", "");
            // A road with no Xrecord shows "Sin Datos.".
            Assert.Contains("Datos via: Sin Datos.", acad.Run("c_verdatosvia", v));
            string salida = acad.Dialogo(f =>
            {
                FrmDatosVia d = (FrmDatosVia)f;
                d.NombreVia = "Busch";
                d.TipoDeVia = TipoVia.Avenida;
                d.MaterialVia = TipoMaterialVia.Asfalto;
                d.btnAceptar.PerformClick();
            }).Run("c_datosvia", v);
            Assert.Contains("Asignando datos a eje de via.", salida);
            Assert.Contains("Datos via: AVENIDA Busch (Asfalto)", acad.Run("c_verdatosvia", v));

            // The dialog opens with the stored data; cancelled, a change is not kept.
            string nombre = null;
            TipoMaterialVia material = TipoMaterialVia.Tierra;
            acad.Dialogo(f =>
            {
                FrmDatosVia d = (FrmDatosVia)f;
                nombre = d.NombreVia;
                material = d.MaterialVia;
                d.NombreVia = "Otra";
                d.btnCancelar.PerformClick();
            }).Run("c_datosvia", v);
            Assert.Equal("Busch", nombre);
            Assert.Equal(TipoMaterialVia.Asfalto, material);

            string lista = acad.Run("LIST", "ALL");
            Assert.Contains("Xrecord CATASTRO_VIAS: (1 Busch) (90 1) (91 2) (100 AVENIDA Busch (Asfalto))", lista);
            Assert.Contains("Layer: C_REFERENCIAS  Color: BYLAYER\n  text \"Avenida Busch (Asfalto)\"  at point (1.964,0.11)", lista);
            // Only one DBText: the accepted run writes a label, and the cancelled run writes none.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(lista, "DBText"));
        }

        [Fact]
        public void TextosDeReferenciaYDeVia()
        {
            Acad acad = new Acad();
            // Each command writes a fixed text on C_REFERENCIAS at the picked point or points.
            acad.Run("c_textovecino", "30,30");
            acad.Run("c_textopatio", "40,30");
            // The label shows the distance from (0,20) to (30,60): √(30²+40²) = 50.
            acad.Run("c_textoaesquina", "0,20", "30,60");
            acad.Run("c_textolm", "0,40", "90");
            acad.Run("C_TEXTOANCHOVIA", "0,-10", "10,-10");
            acad.Run("C_TEXTOACERA", "0,-12", "10,-12");
            // Picked from right to left, the axis still gets its "10.00" at x 4.46, like the width
            // label.
            acad.Run("C_TEXTOEJEVIA", "10,-14", "0,-14");
            string lista = acad.Run("LIST", "ALL");
            foreach (string t in new[] { "\"VECINO\"  at point (29.01,29.725)", "\"PATIO\"  at point (39.175,29.725)",
                "\"A esquina = 50.00 mts\"  at point (-0.16,20.12)", "\"L. Mcpal.\"  at point (-0.2,40)",
                "\"10.00\"  at point (4.46,-9.892)", "\"Ancho vía\"  at point (4.028,-10.468)", "\"Acera\"  at point (4.46,-12.468)",
                "\"10.00\"  at point (4.46,-13.892)", "\"Eje de vía\"  at point (3.92,-14.468)" })
                Assert.Contains("Layer: C_REFERENCIAS  Color: BYLAYER\n  text " + t, lista);
            // Besides its text, the sidewalk command draws the line between its two points.
            Assert.Contains("from point (0,-12)  to point (10,-12)  length 10", lista);
        }

        [Fact]
        public void CotasYVertices()
        {
            Acad acad = new Acad();
            // A 3-4-5 triangle, so the label reads "5.00".
            acad.Run("c_acotar", "0,0", "3,4");
            // Straight from (0,0) to (10,0), then a half circle to (10,10) with centre (10,5) and
            // radius 5, then two straight sides back.
            string lote = Pline(acad, "C_LOTE", "0,0", "10,0", "A", "180", "10,10", "0,10", "C");
            acad.Run("c_acotarpl", lote);
            string lista = acad.Run("LIST", "ALL");
            Assert.Contains("Layer: C_REFCOTAS  Color: BYLAYER\n  text \"5.00\"  at point (1.1688,1.7084)", lista);
            // On the lot layer the labels are taller (H_TEXTO2), one per straight side, inside the lot; two radii on the arc.
            foreach (string p in new[] { "\"10.00\"  at point (4.34,0.11)", "\"10.00\"  at point (4.34,9.45)", "\"10.00\"  at point (0.55,4.34)",
                "\"R=5.00\"  at point (10.55,1.708)", "\"R=5.00\"  at point (9.89,6.708)" })
                Assert.Contains("text " + p, lista);
            // Only the three straight sides get "10.00"; the arc gets radii instead.
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(lista, "\"10.00\"").Count);

            acad = new Acad();
            string h = Pline(acad, "C_REFAREAS", "0,0", "10,0", "10,10", "");
            acad.Run("c_enumvertices", h);
            lista = acad.Run("LIST", "ALL");
            // Each vertex gets a circle of radius 0.1 and its number 0.11 above it; vertex 3 is
            // (10,10).
            Assert.Contains("Layer: C_REFCOTAS  Color: BYLAYER\n  center point (10,10)  radius 0.1", lista);
            Assert.Contains("Layer: C_REFCOTAS  Color: BYLAYER\n  text \"3\"  at point (10,10.11)", lista);

            // An old-style 2D polyline (POLYLINE), which both selections let through, is numbered and measured too.
            acad = new Acad();
            Acad.EnUI(() =>
            {
                Database db = acad.Host.Documento.Database;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTableRecord ms = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                    // A closed triangle with corners (0,0), (10,0) and (10,10).
                    Polyline2d pl = new Polyline2d { Closed = true };
                    h = ms.AppendEntity(pl).Handle.ToString();
                    foreach (Point3d p in new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0) })
                        pl.AppendVertex(new Vertex2d(p, 0, 0, 0, 0));
                    tr.Commit();
                }
            });
            acad.Run("c_enumvertices", h);
            acad.Run("c_acotarpl", h);
            lista = acad.Run("LIST", "ALL");
            Assert.Contains("Layer: C_REFCOTAS  Color: BYLAYER\n  text \"3\"  at point (10,10.11)", lista);
            // The closing side from (10,10) to (0,0) measures √200 ≈ 14.14.
            Assert.Contains("text \"14.14\"  at point (4.9364,4.3)", lista);
        }

        [Fact]
        public void ObservacionConLider()
        {
            Acad acad = new Acad();
            // Before Iniciar, the command stops with this message and draws nothing.
            Assert.Contains("Debe definir los parametros iniciales!", acad.Run("C_OBSERVACIONES", "1,1", "5,5", "Muro"));
            acad.Iniciar();
            // The leader runs from (1,1) to the text point (5,5) and then along the text.
            acad.Run("C_OBSERVACIONES", "1,1", "5,5", "Muro sin revocar");
            string lista = acad.Run("LIST", "ALL");
            Assert.Contains("Layer: TEMP_OBSERVACIONES  Color: BYLAYER\n  text \"Muro sin revocar\"  at point (5.088,5.088)", lista);
            Assert.Contains("at point (1,1)\n  at point (5,5)\n  at point (10.984,5)\n  Open", lista);
        }
    }
}
