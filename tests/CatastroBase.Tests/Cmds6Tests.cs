/*
 * Drives catastral commands end to end through the Acad fixture, which runs each command on the
 * shared UI thread, feeds queued answers to its prompts and answers its dialogs with queued
 * actions. Each test draws closed polylines with Poligono, runs a command, then checks either the
 * printed output or the LIST text of the entities left behind, found with Entidades and Handle.
 * Dialog answers must be queued with Dialogo before the Run they belong to, because Run clears any
 * that go unused. Tests that need levels first call Iniciar, whose record type and block, floor
 * and basement counts set what the later commands find.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BRIVINO.Catastro.Controles;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Geometria;
using Xunit;

namespace CatastroBase.Tests
{
    public class Cmds6Tests
    {
        /// <summary>
        /// Sets the current layer with the LAYER command, then draws the points as a polyline
        /// closed by the final C answer. The host's last entity handle comes back as text that
        /// later prompts accept.
        /// </summary>
        private static string Poligono(Acad acad, string capa, params string[] puntos)
        {
            acad.Run("LAYER", capa, "3");
            acad.Run("PLINE", puntos.Concat(new[] { "C" }).ToArray());
            return acad.Host.Ultimo.Handle.ToString();
        }

        /// <summary>The LIST of each entity of the drawing, in drawing order.</summary>
        private static string[] Entidades(Acad acad)
        {
            // The split only happens at a newline followed by a word, two spaces and "Handle = ",
            // so each piece is one entity's listing. Skip(1) drops the text printed before the
            // first entity, so an empty drawing gives an empty array.
            return Regex.Split(acad.Run("LIST", "ALL"), @"\n(?=\w+  Handle = )").Skip(1).ToArray();
        }

        private static string Handle(string lista)
        {
            // Only the first match counts, so the text is expected to hold one entity's listing.
            return Regex.Match(lista, @"Handle = (\w+)").Groups[1].Value;
        }

        [Fact]
        public void OperacionesBooleanasDibujanElResultadoEnCapa0()
        {
            Acad acad = new Acad();
            string a = Poligono(acad, "C_NIVEL_P_001", "0,0", "10,0", "10,10", "0,10");
            string b = Poligono(acad, "C_NIVEL_P_002", "5,5", "15,5", "15,15", "5,15");
            // The two 10x10 squares overlap in a 5x5 corner, so the expected areas are 100 - 25 =
            // 75 for c_sustraer, 100 + 100 - 25 = 175 for c_union, and the shared 25 for
            // c_diferencia. The same a and b are reused each round, so each operation must leave
            // both inputs in the drawing.
            foreach (Tuple<string, string> op in new[] { Tuple.Create("c_sustraer", "75"), Tuple.Create("c_union", "175"), Tuple.Create("c_diferencia", "25") })
            {
                // The result is the newest entity, on layer 0 with color 6 whatever the inputs'
                // layers. The two spaces after the area stop 75 from matching a longer number such
                // as 750.
                acad.Run(op.Item1, a, b);
                string ultima = Entidades(acad).Last();
                Assert.Contains("Layer: 0  Color: 6", ultima);
                Assert.Contains("Closed  area " + op.Item2 + "  ", ultima);
            }
        }

        [Fact]
        public void EtiquetasDeAreaComplementariaVoladizoYModoCalculo()
        {
            Acad acad = new Acad();
            string p1 = Poligono(acad, "C_NIVEL_P_001", "0,0", "10,0", "10,10", "0,10");
            string p2 = Poligono(acad, "C_NIVEL_P_002", "0,0", "10,0", "10,12", "0,12");
            string ac = Poligono(acad, "C_NIVEL_P_001_AC", "0,0", "4,0", "4,4", "0,4");

            // The answer picks NoComunes and accepts. The entity then turns color 1 and carries an
            // Xrecord holding 2 under group code 90 and the label under code 1.
            string salida = acad.Dialogo(f => { ((FrmAreaComplem)f).AreaComplementariaId = PCAreaComplementaria.NoComunes; ((FrmAreaComplem)f).btnAceptar.PerformClick(); })
                .Run("c_areacomplem", ac);
            Assert.Contains("Fueron asignados 1 entidades como 'No comunes'", salida);
            string lista = acad.Run("LIST", ac);
            Assert.Contains("Color: 1", lista);
            Assert.Contains("Xrecord PC_TIPO_AREA_COMPLEM: (90 2) (1 No comunes)", lista);

            // c_forzararea stores the chosen calculation mode the same way, here as (90 1) with
            // its label.
            acad.Dialogo(f => { ((FrmModoCalculoArea)f).ModoCalculoArea = PCModoCalculoArea.PolilineaDWG; ((FrmModoCalculoArea)f).btnAceptar.PerformClick(); })
                .Run("c_forzararea", p1);
            Assert.Contains("Xrecord PC_MODO_CALC_AREA: (90 1) (1 Polilinea DWG)", acad.Run("LIST", p1));

            // Both handles go in one answer separated by a space, and the count of 2 in the
            // message confirms that both were taken from it.
            salida = acad.Dialogo(f => { ((FrmTipoVoladizo)f).TipoVoladizoId = PCTipoVoladizo.VoladoSobreVia; ((FrmTipoVoladizo)f).btnAceptar.PerformClick(); })
                .Run("c_tipovoladizo", p1 + " " + p2);
            Assert.Contains("Fueron asignados 2 entidades como 'Volado sobre via'", salida);
            string mensaje = null;
            PCTipoVoladizo preset = PCTipoVoladizo.Indefinido;
            // Closing the form cancels it; before that, the action reads what the dialog shows for
            // p2. Its message names the entity type, the stored overhang type and the layer, and
            // the selector starts on the type saved by the previous run.
            acad.Dialogo(f => { mensaje = ((FrmTipoVoladizo)f).TxtMensaje.Text; preset = ((FrmTipoVoladizo)f).TipoVoladizoId; f.Close(); }).Run("c_tipovoladizo", p2);
            Assert.Equal("Polyline, Volado sobre via, C_NIVEL_P_002", mensaje);
            Assert.Equal(PCTipoVoladizo.VoladoSobreVia, preset);
        }

        [Fact]
        public void AreasExcedentesCreadasTipificadasSumadasYLimpiadas()
        {
            // PH record with 1 block, 2 floors and no basements, so the level lists of the dialogs
            // below have the two entries that get checked.
            Acad acad = new Acad().Iniciar(TipoRegistroPredio.PH, 1, 2, 0);
            Poligono(acad, "C_NIVEL_P_001", "0,0", "10,0", "10,10", "0,10");
            Poligono(acad, "C_NIVEL_P_002", "5,5", "15,5", "15,15", "5,15");
            // A 20x7 strip on layer 0 cuts each checked level. The square from 0 to 10 keeps 10 x
            // 7 = 70, and the square from 5 to 15 keeps 10 x (7 - 5) = 20.
            string corte = Poligono(acad, "0", "0,0", "20,0", "20,7", "0,7");
            acad.Dialogo(f =>
            {
                FrmCrearExcedentes frm = (FrmCrearExcedentes)f;
                frm.LstNiveles.SetItemChecked(0, true);
                frm.LstNiveles.SetItemChecked(1, true);
                frm.CmbTipoArea.Valor = PCTipoAreaExcedente.RetiroFrontal;
                frm.btnAceptar.PerformClick();
            }).Run("c_crearareasex", corte);
            // Each excess area lands, in level order, on its level's layer plus _X with color 6,
            // and takes the type chosen in the dialog.
            string[] x = Entidades(acad).Where(e => e.Contains("_X  Color: 6")).ToArray();
            Assert.Equal(2, x.Length);
            Assert.Contains("Layer: C_NIVEL_P_001_X", x[0]);
            Assert.Contains("Closed  area 70  ", x[0]);
            Assert.Contains("Layer: C_NIVEL_P_002_X", x[1]);
            Assert.Contains("Closed  area 20  ", x[1]);
            Assert.All(x, e => Assert.Contains("Xrecord PC_TIPO_AREA_EX: (90 2) (1 Retiro frontal)", e));

            // Only the second excess area is retyped, so its record changes to (90 3) while the
            // first stays frontal.
            acad.Dialogo(f => { ((FrmTipoAreaX)f).TipoAreaExcedenteId = PCTipoAreaExcedente.RetiroFondo; ((FrmTipoAreaX)f).btnAceptar.PerformClick(); })
                .Run("c_tipoareaex", Handle(x[1]));
            Assert.Contains("Xrecord PC_TIPO_AREA_EX: (90 3) (1 Retiro de fondo)", acad.Run("LIST", Handle(x[1])));

            decimal frontal = 0, fondo = 0;
            // The form opens with the sums per type: 70 frontal, and 20 rear after the retype. The
            // frontal box is then overwritten with 72 and accepted.
            acad.Dialogo(f =>
            {
                FrmAreasX frm = (FrmAreasX)f;
                frontal = frm.NumRetiroFrontal.Value;
                fondo = frm.NumRetiroFondo.Value;
                frm.NumRetiroFrontal.Value = 72;
                frm.btnAceptar.PerformClick();
            }).Run("c_datosareasex");
            Assert.Equal(70m, frontal);
            Assert.Equal(20m, fondo);
            // Reopening shows 72, so the accepted value is kept instead of being recomputed from
            // the drawing.
            acad.Dialogo(f => { frontal = ((FrmAreasX)f).NumRetiroFrontal.Value; f.Close(); }).Run("c_datosareasex");
            Assert.Equal(72m, frontal);

            // Setting DialogResult on the modal form closes it with OK, which lets the command
            // delete both _X entities.
            string salida = acad.Dialogo(f => f.DialogResult = DialogResult.OK).Run("c_limpiarareasex");
            Assert.Contains("Se borraron 2 entidades.", salida);
            Assert.DoesNotContain(Entidades(acad), e => e.Contains("_X  Color"));
        }

        [Fact]
        public void AmcDibujadoComoUnionDeLosNiveles()
        {
            // Shared answer for c_amccrear: check the first two levels and draw on AMC_TORRE.
            Action<Form> dosNiveles = f =>
            {
                FrmCombinarCapas frm = (FrmCombinarCapas)f;
                frm.LstNiveles.SetItemChecked(0, true);
                frm.LstNiveles.SetItemChecked(1, true);
                frm.CmbCapaDibujo.SelectedItem = "AMC_TORRE";
                frm.btnAceptar.PerformClick();
            };
            Acad acad = new Acad().Iniciar(TipoRegistroPredio.PH, 1, 2, 0);
            Poligono(acad, "C_NIVEL_P_001", "0,0", "10,0", "10,10", "0,10");
            Poligono(acad, "C_NIVEL_P_002", "5,5", "15,5", "15,15", "5,15");
            acad.Dialogo(dosNiveles).Run("c_amccrear");
            // Union of the two overlapping squares: 100 + 100 - 25 = 175, drawn with BYLAYER
            // color.
            string amc = Entidades(acad).Last();
            Assert.Contains("Layer: AMC_TORRE  Color: BYLAYER", amc);
            Assert.Contains("Closed  area 175  ", amc);

            // A U on one level closed by a bar on the other: the union has a hole, drawn as its own outline marked as a void.
            acad = new Acad().Iniciar(TipoRegistroPredio.PH, 1, 2, 0);
            // The U is a 30x30 square with a notch from x 10 to 20 and y 10 to 30. The bar covers
            // y 20 to 30, so the union is the 900 square less a 10x10 hole from y 10 to 20, with
            // area 100 and length 40.
            Poligono(acad, "C_NIVEL_P_001", "0,0", "30,0", "30,30", "20,30", "20,10", "10,10", "10,30", "0,30");
            Poligono(acad, "C_NIVEL_P_002", "0,20", "30,20", "30,30", "0,30");
            acad.Dialogo(dosNiveles).Run("c_amccrear");
            string[] amcs = Entidades(acad).Where(e => e.Contains("Layer: AMC_TORRE")).ToArray();
            Assert.Equal(2, amcs.Length);
            Assert.Contains("Closed  area 900  ", amcs[0]);
            // The outer outline is listed first, then the void, with its Xrecord right after the
            // length line.
            Assert.Contains("Closed  area 100  length 40\n  Xrecord CATASTRO_TIPO_POLIGONO: (1 Vacio) (90 1)", amcs[1]);
        }

        [Fact]
        public void RegistroImportadoConCartillaLusuYUnidadPH()
        {
            // A new folder under the temp path holds the exported record and the R-2 cartilla, so
            // file names cannot clash between runs.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            PredioCatastro p = new PredioCatastro(TipoRegistroPredio.PH, 1);
            // The settlement pattern U-1 is what the LUSU dialog later shows as its cartilla.
            p.SetAttribute("PATRON_ASENTAMIENTO", "U-1");
            p.UnidadPH = new Fraccionamiento { Descripcion = "Departamento 1", NumeroPH = "PH-1", Ubicacion = "Piso 1" };
            p.UnidadPH.Superficies.Add(new SuperficiePH { Tipo = TipoPoligonoPH.Terreno, Superficie = 1234.5 });
            PoliLinea lote = new PoliLinea { Closed = true };
            lote.Vertices.AddRange(new[] { new Vertice(0, 0), new Vertice(20, 0), new Vertice(20, 10), new Vertice(0, 10) });
            p.PoligonoLote = lote;
            // Writes the record to ph.fdrc for c_importar to read back.
            PredioCatastro.ExportToFile(p, Path.Combine(dir, "ph.fdrc"));
            File.WriteAllText(Path.Combine(dir, "r2.xml"), "<cartilla patron=\"R-2\"><parametro nombre=\"COS\" valor=\"0.5\"/></cartilla>");

            Acad acad = new Acad();
            // Two dialogs are answered in order: the file dialog gets the path, then the record
            // form is accepted unchanged.
            acad.Dialogo(f => Acad.Archivo(f, Path.Combine(dir, "ph.fdrc"))).Dialogo(f => ((FrmPredio)f).btnAceptar.PerformClick()).Run("c_importar");
            // The first listed entity is the imported lot. Its source Xdata holds the file path
            // under code 1 and 4 under code 90, and the command also opens the record form, which
            // is closed here.
            string salida = acad.Dialogo(f => f.Close()).Run("c_verarchivofuente", Handle(Entidades(acad)[0]));
            Assert.Contains("--> ((1," + Path.Combine(dir, "ph.fdrc") + ")(90,4)), layer: C_LOTE", salida);
            Assert.Contains("[dialog: Datos del Predio]", salida);

            string ph = Poligono(acad, "C_PH_TERRENO", "0,0", "10,0", "10,10", "0,10");
            string cartilla = null;
            salida = acad.Dialogo(f =>
            {
                FrmParamsLUSU frm = (FrmParamsLUSU)f;
                cartilla = frm.LblCartilla.Text;
                // The buttons are found by control name. The queued answers 7.5 and ph are read in
                // that order by the prompts these clicks start, as the width 7.5 and lot area 100
                // read back below show.
                Acad.Buscar<Button>(frm, "AnchoVia").PerformClick();
                Acad.Buscar<Button>(frm, "AreaLoteEdif").PerformClick();
                frm.btnAceptar.PerformClick();
            }).Run("c_lusuparams", "7.5", ph);
            Assert.Equal("U-1", cartilla);
            Assert.Contains("Frete de Lote: 7.5", salida);

            // Loading r2.xml replaces the active cartilla, so the next dialog shows R-2 instead of
            // U-1. It keeps width 7.5 and lot area 100, which is the area of the 10x10 ph polygon.
            Assert.Contains("Cartilla 'R-2' Almacenada.", acad.Dialogo(f => Acad.Archivo(f, Path.Combine(dir, "r2.xml"))).Run("c_cartillalusu"));
            decimal ancho = 0, ale = 0;
            acad.Dialogo(f =>
            {
                FrmParamsLUSU frm = (FrmParamsLUSU)f;
                cartilla = frm.LblCartilla.Text;
                ancho = frm.NumAnchoVia.Value;
                ale = frm.NumAreaLote.Value;
                f.Close();
            }).Run("c_lusuparams");
            Assert.Equal("R-2", cartilla);
            Assert.Equal(7.5m, ancho);
            Assert.Equal(100m, ale);

            // Labels the PH polygon with the unit's description, number, location and terrain
            // surface. 1234.5 prints with a group separator and two decimals, and the pattern
            // accepts either line ending.
            acad.Run("c_textoph", ph, "");
            string texto = Entidades(acad).Last();
            Assert.Contains("Layer: C_REFERENCIAS", texto);
            Assert.Matches(@"contents ""Departamento 1\r?\nPH-1\r?\nPiso 1\r?\nSup\. 1,234\.50 m2", texto);
        }

        [Fact]
        public void AplicacionYPaginasWebSeAbrenConExplorer()
        {
            // EXPLORER_LOG names a file where each launch is expected to add its target, one line
            // per call. The variable is cleared in finally so later tests launch without it.
            string log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("EXPLORER_LOG", log);
            try
            {
                Acad acad = new Acad();
                acad.Run("c_abrirfdrc");
                acad.Run("c_webfdrc");
                acad.Run("c_webcatastro");
                // The launches can finish after the commands return, so the log is polled every 50
                // ms, up to 100 times (5 s), until it has three lines.
                for (int i = 0; i < 100 && File.ReadAllLines(log).Length < 3; i++) Thread.Sleep(50);
                string[] abiertos = File.ReadAllLines(log);
                Assert.Contains(abiertos, a => a.EndsWith("/stubs/explorer"));
                Assert.Contains("http://127.0.0.1:18080/fdrc/", abiertos);
                Assert.Contains("http://127.0.0.1:18080/catastro/", abiertos);
            }
            finally
            {
                Environment.SetEnvironmentVariable("EXPLORER_LOG", null);
                File.Delete(log);
            }
        }

        [Fact]
        public void EntidadCopiadaComoWktAlPortapapeles()
        {
            Acad acad = new Acad();
            string pl = Poligono(acad, "C_LOTE", "0,0", "10,0", "10,10", "0,10");
            Assert.Contains("Se copio 'Polyline' WKT al Portapapels.", acad.Run("EntToWKTString", pl));
            string wkt = null;
            // Clipboard access has to run on the STA UI thread, hence EnUI. The ring repeats its
            // first vertex to close itself.
            Acad.EnUI(() => wkt = Clipboard.GetText());
            Assert.Equal("POLYGON((0 0,10 0,10 10,0 10,0 0))", wkt);
            // "Opciones" then "Si" turns on an option that lasts for later runs on this host and
            // adds a wkt_geom header line before the geometry.
            acad.Run("EntToWKTString", "Opciones", "Si");
            acad.Run("EntToWKTString", pl);
            Acad.EnUI(() => wkt = Clipboard.GetText());
            Assert.StartsWith("wkt_geom\r\nPOLYGON", wkt);
        }

        [Fact]
        public void SinParametrosTipoNoAdmitidoPoligonoAbiertoYDialogoCancelado()
        {
            Acad acad = new Acad();
            // Before c_iniciar no parameters exist, so c_amccrear stops with a message.
            Assert.Contains("Parametros iniciales no estan definidos.", acad.Run("c_amccrear"));
            acad.Iniciar(TipoRegistroPredio.Construccion);
            // A Construccion record rejects excess areas outright.
            Assert.Contains("Dibujar Areas Excedentes No se puede realizar en tipo de registro Construccion.", acad.Run("c_crearareasex"));
            string ac = Poligono(acad, "C_NIVEL_P_001_AC", "0,0", "4,0", "4,4", "0,4");
            // No answer is queued, so the fixture closes the dialog. A cancelled dialog must
            // assign nothing and write no Xrecord.
            Assert.DoesNotContain("Fueron asignados", acad.Run("c_areacomplem", ac));
            Assert.DoesNotContain("Xrecord", acad.Run("LIST", ac));

            acad.Iniciar(TipoRegistroPredio.PH);
            acad.Run("LAYER", "C_PH_TERRENO", "3");
            // The empty answer ends the polyline without C, leaving it open. c_textoph reports
            // this in an error dialog and draws no label.
            acad.Run("PLINE", "0,0", "10,0", "10,10", "");
            string salida = acad.Dialogo(f => f.Close()).Run("c_textoph", acad.Host.Ultimo.Handle.ToString());
            Assert.Contains("[dialog: Error al etiquetar Unidad PH.]", salida);
            Assert.DoesNotContain("C_REFERENCIAS", acad.Run("LIST", "ALL"));
        }
    }
}
