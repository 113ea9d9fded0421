/*
 * Covers the 3D-model, print-preview, PDF, record-attribute and settings commands on drawings kept
 * in a fresh temp folder for each test instance. Lote and Pline build the drawing through typed
 * commands and return entity handles. Alturas turns those handles back into database objects to
 * read elevation and thickness, and CapasDibujo lists the layers in the same way inside Acad.EnUI.
 * Files that the commands open are checked through the log named by EXPLORER_LOG, which Abiertos
 * polls. Forms are inspected and answered by responders chained on Dialogo, in the order the
 * command opens them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using BRIVINO.Catastro.Controles;
using BRIVINO.Catastro.Controles.Imprimir;
using BRIVINO.Catastro.Datos;
using FDRCReporte;
using Xunit;

namespace CatastroBase.Tests
{
    /// <summary>AcadCmds.3.cs and AcadCmds.4.cs: 3D model, print previews, PDF sheets, record attributes and settings.</summary>
    public class Cmds2Tests
    {
        /// <summary>A new folder per test (left in place: Mono's file dialog may keep it as its last folder).</summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cmds2-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>A drawing in its own folder with c_iniciar done, the lot and a floor-1 block drawn.</summary>
        private Acad Lote()
        {
            // After the type come one block, one floor and no basement, matching the single
            // C_NIVEL_P_001 layer drawn; the lot is 20 x 15 and the block 10 x 8.
            Acad acad = new Acad(Path.Combine(dir, "Lote1.dwg")).Iniciar(TipoRegistroPredio.Construccion, 1, 1, 0);
            Pline(acad, "C_LOTE", "0,0", "20,0", "20,15", "0,15");
            Pline(acad, "C_NIVEL_P_001", "2,2", "12,2", "12,10", "2,10");
            return acad;
        }

        private static string Pline(Acad acad, string capa, params string[] puntos)
        {
            acad.Run("LAYER", capa, "");
            // The closing C is appended so every call draws a closed polyline, which then becomes
            // Host.Ultimo.
            acad.Run("PLINE", puntos.Concat(new[] { "C" }).ToArray());
            return acad.Host.Ultimo.Handle.ToString();
        }

        /// <summary>"elevation/thickness" of a polyline, or "centre Z/thickness" of a circle.</summary>
        private static string Alturas(Acad acad, string handle)
        {
            string r = null;
            Acad.EnUI(() =>
            {
                Database db = acad.Host.Documento.Database;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // Handles print as hexadecimal, so the string is parsed in base 16 to look up
                    // the object.
                    Entity e = (Entity)tr.GetObject(db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0), OpenMode.ForRead);
                    // Any entity that is not a polyline is taken to be a circle.
                    r = e is Polyline p ? p.Elevation + "/" + p.Thickness : ((Circle)e).Center.Z + "/" + ((Circle)e).Thickness;
                }
            });
            return r;
        }

        /// <summary>The lines the explorer stand-in logged (it runs apart: waits for the count expected).</summary>
        private string[] Abiertos(int cuantos)
        {
            string log = Path.Combine(dir, "explorer.log");
            // Polls up to 100 times at 50 ms, about five seconds, until the log exists and has the
            // expected number of lines. After that it returns whatever is there, so a short result
            // fails the caller's assert instead of hanging.
            for (int i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length < cuantos); i++) Thread.Sleep(50);
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        private static int PaginasPdf(string archivo)
        {
            string pdf = File.ReadAllText(archivo);
            Assert.StartsWith("%PDF", pdf);
            // Counts page objects; the word boundary keeps /Pages from matching.
            return Regex.Matches(pdf, @"/Type\s*/Page\b").Count;
        }

        /// <summary>
        /// Each preview page is a PictureBox inside the form's single FlowLayoutPanel.
        /// </summary>
        private static int PaginasVista(Form f) => f.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<PictureBox>().Count();

        /// <summary>The record's attributes as C_METADATOS shows them (the dialog is then cancelled).</summary>
        private static Dictionary<string, string> Metadatos(Acad acad)
        {
            Dictionary<string, string> d = null;
            acad.Dialogo(f =>
            {
                // The grid's blank new row is skipped because its empty key would break
                // ToDictionary.
                d = ((FrmMetadatos)f).GridAtributos.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
                    .ToDictionary(r => (string)r.Cells[0].Value, r => (string)r.Cells[1].Value);
                f.Close();
            }).Run("C_METADATOS");
            return d;
        }

        [Fact]
        public void Modelo3DAlturasSeAplicanYSeRemueven()
        {
            // Opened files are logged inside this test's own folder.
            Environment.SetEnvironmentVariable("EXPLORER_LOG", Path.Combine(dir, "explorer.log"));
            // One block, two floors and one basement, which gives the P_001, P_002 and S_001
            // layers drawn below.
            Acad acad = new Acad(Path.Combine(dir, "Lote1.dwg")).Iniciar(TipoRegistroPredio.Construccion, 1, 2, 1);
            Pline(acad, "C_LOTE", "0,0", "20,0", "20,15", "0,15");
            string p1 = Pline(acad, "C_NIVEL_P_001", "2,2", "12,2", "12,10", "2,10");
            // A circle on the floor-1 layer is treated as part of that floor and gets the same
            // heights as the polyline.
            acad.Run("CIRCLE", "16,8", "2");
            string c1 = acad.Host.Ultimo.Handle.ToString();
            string p2 = Pline(acad, "C_NIVEL_P_002", "2,2", "12,2", "12,10", "2,10");
            string s1 = Pline(acad, "C_NIVEL_S_001", "2,2", "12,2", "12,10", "2,10");
            string filas = null;
            string salida = acad.Dialogo(f =>
            {
                FrmModelo3D m = (FrmModelo3D)f;
                // The row headers list the levels from the bottom: base, basement, then floors.
                filas = string.Join(",", m.GridAlturas.Rows.Cast<DataGridViewRow>().Select(r => r.HeaderCell.Value));
                m.GridAlturas[0, 0].Value = 1m;   // nivel base del bloque 1
                m.GridAlturas[0, 2].Value = 3m;   // altura del piso 1
                // btnVerModelo writes the model as Lote1.obj in the temp folder and opens it.
                m.btnVerModelo.PerformClick();
                m.btnAceptar.PerformClick();
            }).Run("c_modelo3d");
            Assert.Contains("[dialog: Modelo 3D 'Lote1']", salida);
            Assert.Equal("NIVEL BASE,C_NIVEL_S_001,C_NIVEL_P_001,C_NIVEL_P_002", filas);
            Assert.Equal(Path.Combine(Path.GetTempPath(), "Lote1.obj"), Abiertos(1).Single());
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "Lote1.obj")));   // borrado al cerrar

            acad.Run("c_generar3d");
            Assert.Null(acad.Error);
            // Trace: base level 1 and floor-1 height 3 give elevation 1 and thickness 3 for the
            // polyline and the circle. Floor 2 starts at 1 + 3 = 4 with the 2.7 height that the
            // untouched levels keep. The basement sits below the base at 1 - 2.7 = -1.7.
            Assert.Equal(new[] { "1/3", "1/3", "4/2.7", "-1.7/2.7" }, new[] { p1, c1, p2, s1 }.Select(h => Alturas(acad, h)));

            acad.Run("c_remover3D");
            // c_remover3D returns every entity to elevation 0 and thickness 0.
            Assert.Equal(new[] { "0/0", "0/0", "0/0", "0/0" }, new[] { p1, c1, p2, s1 }.Select(h => Alturas(acad, h)));
        }

        [Fact]
        public void VistasPreviasDeFichaYLevantamiento()
        {
            Acad acad = Lote();
            // Sets the location scale of 2000 that the survey previews report.
            acad.Dialogo(f => { ((FrmMetadatos)f).GridAtributos.Rows.Add("ESCALA_UBICACION", "2000"); ((FrmMetadatos)f).btnAceptar.PerformClick(); }).Run("C_METADATOS");
            List<string> vistas = new List<string>();
            Action<Form> ver = f =>
            {
                // Each preview is summed up as title, document and page count: FrmImprimirFicha
                // gives the sheet's document type and name, and FrmImprimirLev gives the name, the
                // scale and the map service URL.
                string doc = f is FrmImprimirFicha fi ? fi.DocumentoFicha.GetType().Name + " " + fi.DocumentoFicha.DocumentName
                    : ((FrmImprimirLev)f).PaginasFormulario.DocumentName + " 1:" + ((FrmImprimirLev)f).PaginasFormulario.EscalaUbicacion + " " + ((FrmImprimirLev)f).PaginasFormulario.UrlWmsService;
                // Only the top-view survey carries reference layers, so only it adds the bounding
                // box and the entity count of each reference layer.
                if (f is FrmImprimirLev fl && fl.PaginasFormulario.CapasReferencias != null)
                    doc += " " + fl.PaginasFormulario.BBoxRef + " " + string.Join(",", fl.PaginasFormulario.CapasReferencias.Select(c => c.LayerName + ":" + c.Entidades.Count));
                vistas.Add(f.Text + " | " + doc + " | " + PaginasVista(f));
                // Each button's screen rectangle, mapped back to the form, must lie inside the
                // client area, so neither button is cut off.
                foreach (Control boton in new[] { (Control)f.AcceptButton, (Control)f.CancelButton })   // Imprimir y Cancelar a la vista
                    Assert.True(f.ClientRectangle.Contains(f.RectangleToClient(boton.RectangleToScreen(boton.ClientRectangle))), boton.Text + " " + boton.Bounds);
                ((Button)f.CancelButton).PerformClick();
            };
            foreach (string cmd in new[] { "c_vistaprevia", "c_imprimirlev", "c_imprimirlevtop" })
                acad.Dialogo(ver).Run(cmd);
            Assert.Equal(new[]
            {
                "Vista Previa 'Lote1' | XFichaUnifamiliar Lote1 | 1",
                "Imprimir 'Lote1' | Lote1 1:2000 http://127.0.0.1:18080/geoserver/wms? | 1",
                "Imprimir 'Lote1' | Lote1 1:2000 http://127.0.0.1:18080/geoserver/wms? -30,-10,50,25 LOTES_REF:2 | 1",
            }, vistas);

            Size mapa = Size.Empty;
            acad.Dialogo(f => { mapa = ((FrmFichaMapa)f).PicMapa.Image.Size; f.Close(); }).Run("c_mapaficha");
            // Worked: 149 / 25.4 x 96 = 563.1 and 124 / 25.4 x 96 = 468.7, which round to 563 x
            // 469 pixels.
            Assert.Equal(new Size(563, 469), mapa);   // 149 x 124 mm a 96 dpi

            // c_imprimir: el registro exportado (con sus errores) se abre desde el archivo
            string fdrx = Path.Combine(dir, "Lote1.fdrx");
            // The export accepts its errors and saves to Lote1.fdrx, which c_imprimir then opens.
            acad.Dialogo(f => ((FrmErrores)f).btnAceptar.PerformClick()).Dialogo(f => Acad.Archivo(f, fdrx)).Run("c_exportar");
            vistas.Clear();
            // The order is: file dialog, then the errors and warnings form (closed), then the
            // preview, which is named after the file.
            string salida = acad.Dialogo(f => Acad.Archivo(f, fdrx)).Dialogo(f => f.Close()).Dialogo(ver).Run("c_imprimir");
            Assert.Contains("[dialog: Errores y/o Advertencias Econtrados]", salida);
            Assert.Equal("Imprimir 'Lote1.fdrx' | XFichaUnifamiliar Lote1.fdrx | 1", vistas.Single());
        }

        [Fact]
        public void FichaYFotosEnPdfYMapaEnImagen()
        {
            Environment.SetEnvironmentVariable("EXPLORER_LOG", Path.Combine(dir, "explorer.log"));
            Acad acad = Lote();
            string[] fotos = Enumerable.Range(1, 3).Select(i => Path.Combine(dir, "foto" + i + ".png")).ToArray();
            foreach (string foto in fotos)
                using (Bitmap b = new Bitmap(40, 30)) b.Save(foto);
            // Three 40 x 30 images are added to the record.
            acad.Dialogo(f => { ((FrmFotografias)f).AgregarFotos(fotos); ((FrmFotografias)f).btnAceptar.PerformClick(); }).Run("c_fotografias");

            int paginas = 0;
            acad.Dialogo(f => { paginas = PaginasVista(f); Assert.IsType<XFichaFotos>(((FrmImprimirFicha)f).DocumentoFicha); f.Close(); }).Run("C_IMPRIMIRFOTOS");
            Assert.Equal(2, paginas);   // dos fotos por pagina

            string ficha = Path.Combine(dir, "Ficha.pdf"), fotosPdf = Path.Combine(dir, "Fotos.pdf"), mapa = Path.Combine(dir, "Mapa.png");
            // Each command asks only for a save path; the file is then written and opened, which
            // Abiertos checks at the end.
            acad.Dialogo(f => Acad.Archivo(f, ficha)).Run("c_fichapdf");
            acad.Dialogo(f => Acad.Archivo(f, fotosPdf)).Run("c_fotospdf");
            Assert.Contains("Se guardo el mapa como imagen en: \"" + mapa + "\"", acad.Dialogo(f => Acad.Archivo(f, mapa)).Run("c_mapafichaimg"));
            Assert.Equal(1, PaginasPdf(ficha));
            Assert.Equal(2, PaginasPdf(fotosPdf));
            // Worked: 149 / 25.4 x 150 = 879.9 and 124 / 25.4 x 150 = 732.3, giving 880 x 732
            // pixels; this is the same map as c_mapaficha at a higher resolution.
            using (Bitmap b = new Bitmap(mapa)) Assert.Equal(new Size(880, 732), b.Size);   // 149 x 124 mm a 150 dpi
            // The files are opened in the order the three commands ran.
            Assert.Equal(new[] { ficha, fotosPdf, mapa }, Abiertos(3));
        }

        [Fact]
        public void AtributosEscalaYMetadatos()
        {
            Acad acad = Lote();
            acad.Run("LAYER", "MUROS", "");
            // c_vista takes two corners, which come back joined as VISTA_IMPRESION.
            acad.Run("c_vista", "-30,-10", "50,25");
            Assert.Contains("Se establecio el tipo de area OTRA a 'JARDIN INTERIOR'", acad.Run("C_DESC_AREA_OTRA", "JARDIN INTERIOR"));
            string[] disponibles = null;
            acad.Dialogo(f =>
            {
                FrmCapasExtras c = (FrmCapasExtras)f;
                disponibles = c.LstCapas.Items.Cast<string>().ToArray();
                c.LstCapas.SetItemChecked(c.LstCapas.Items.IndexOf("MUROS"), true);
                c.btnAceptar.PerformClick();
            }).Run("C_CAPASADICIONALES");
            // Only 0 and MUROS are offered; the C_ layers drawn by Lote are not listed.
            Assert.Equal(new[] { "0", "MUROS" }, disponibles);

            Dictionary<string, string> atributos = Metadatos(acad);
            Assert.Equal("-30,-10,50,25", atributos["VISTA_IMPRESION"]);
            Assert.Equal("JARDIN INTERIOR", atributos["DESCRIPCION_AREA_OTRA"]);
            Assert.Equal("MUROS", atributos["CAPAS_ADICIONALES"]);

            // C_METADATOS: lo editado queda en el registro y pasa a los parametros iniciales
            acad.Dialogo(f =>
            {
                DataGridView g = ((FrmMetadatos)f).GridAtributos;
                g.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "SUPERVISOR").Cells[1].Value = "Ana Paz";
                // Removing a row removes that attribute from the record.
                g.Rows.Remove(g.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "DESCRIPCION_AREA_OTRA"));
                ((FrmMetadatos)f).btnAceptar.PerformClick();
            }).Run("C_METADATOS");
            atributos = Metadatos(acad);
            Assert.Equal("Ana Paz", atributos["SUPERVISOR"]);
            Assert.False(atributos.ContainsKey("DESCRIPCION_AREA_OTRA"));
            string supervisor = null;
            // The form is closed without saving after its supervisor value has been read.
            acad.Dialogo(f => { supervisor = ((FrmInicial)f).Supervisor; f.Close(); }).Run("c_iniciar");
            Assert.Equal("Ana Paz", supervisor);

            // The prompt shows the current scale of 200 and the answer 500 replaces it; the next
            // run with an empty answer prints the 500 back.
            Assert.Contains("Formuladio 1/ <200>: 500", acad.Run("c_escala", "500"));
            Assert.Contains("Escala = 1:500.00", acad.Run("c_escala", ""));
            // Worked: the two points are 30 m apart along each axis, and 30000 mm / 149 mm =
            // 201.34.
            Assert.Contains("Escala aproximada 201.34", acad.Run("C_CALCULARESCALA", "0,0", "30,30"));   // 30 m en 149 mm
        }

        [Fact]
        public void IniciarGuardarPorDefectoYCreditos()
        {
            // The default file sits next to the test binaries and is named after the current user;
            // the finally block deletes it so later drawings do not pick it up.
            string defecto = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Environment.UserName + "_Default.fdrx");
            try
            {
                Acad acad = new Acad(Path.Combine(dir, "Lote1.dwg")).Iniciar(TipoRegistroPredio.Construccion, 1, 1, 0);
                object previo = null;
                acad.Dialogo(f =>
                {
                    FrmInicial fi = (FrmInicial)f;
                    // Type, blocks and floors as c_iniciar shows them after Iniciar.
                    previo = (fi.TipoRegistro, fi.NumeroBloques, fi.Pisos);
                    fi.NumeroBloques = 2;
                    fi.Pisos = 2;
                    fi.PropesionalResponsable = "Ing. Luis Rojas";
                    // Updating layers with two floors creates the C_NIVEL_P_002 layer checked
                    // below.
                    fi.ChkActualizarCapas.Checked = true;
                    fi.btnAceptar.PerformClick();
                }).Run("c_iniciar");
                Assert.Equal((TipoRegistroPredio.Construccion, 1, 1), previo);
                Assert.Contains("C_NIVEL_P_002", CapasDibujo(acad));

                // The path in the message has no trailing slash, hence TrimEnd.
                Assert.Contains("Se guardo el archivo FDRZ por defecto en: " + AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'), acad.Run("c_guardarpordefecto"));
                PredioCatastro guardado = PredioCatastro.FromFile(defecto);
                Assert.Equal(2, guardado.NumeroBloques);
                Assert.Equal("Ing. Luis Rojas", guardado.GetAttribute("PROFESIONAL_RESPONSABLE"));

                // un dibujo nuevo toma los datos del profesional del archivo por defecto
                string profesional = null;
                // The second drawing's c_iniciar reads the professional from the default file; the
                // form is then closed without changes.
                new Acad(Path.Combine(dir, "Lote2.dwg")).Dialogo(f => { profesional = ((FrmInicial)f).PropesionalResponsable; f.Close(); }).Run("c_iniciar");
                Assert.Equal("Ing. Luis Rojas", profesional);
            }
            finally
            {
                File.Delete(defecto);
            }
            // Accepting the credits box prints Ok!.
            Assert.Contains("Ok!", new Acad().Dialogo(f => ((Button)f.AcceptButton).PerformClick()).Run("c_creditos"));

            // matriz PH: el prorrateo manual vuelve al formulario y se conserva al aceptar
            Acad matriz = new Acad().Iniciar(TipoRegistroPredio.Matriz);
            // Manual apportionment is chosen and accepted; the next c_iniciar must show it again.
            matriz.Dialogo(f => { ((FrmInicial)f).Prorrateo = ModoProrrateoMPH.Prorrateo_Manual; ((FrmInicial)f).btnAceptar.PerformClick(); }).Run("c_iniciar");
            ModoProrrateoMPH leido = ModoProrrateoMPH.Prorrateo_Automatico;
            matriz.Dialogo(f => { leido = ((FrmInicial)f).Prorrateo; ((FrmInicial)f).btnAceptar.PerformClick(); }).Run("c_iniciar");
            Assert.Equal(ModoProrrateoMPH.Prorrateo_Manual, leido);
        }

        private static List<string> CapasDibujo(Acad acad)
        {
            List<string> capas = new List<string>();
            Acad.EnUI(() =>
            {
                Database db = acad.Host.Documento.Database;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                    foreach (ObjectId id in (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead))
                        capas.Add(((LayerTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name);
            });
            return capas;
        }

        [Fact]
        public void SinParametrosSinRegistroPolilineaAbiertaYDialogoCancelado()
        {
            Acad acad = new Acad(Path.Combine(dir, "Vacio.dwg"));
            // A drawing with no record: c_generar3d asks for the initial parameters.
            Assert.Contains("Debe definir los parametros iniciales!", acad.Run("c_generar3d"));
            // C_DESC_AREA_OTRA instead reports that the record cannot be read.
            Assert.Contains("No se pudo recuperar los datos del Predio!", acad.Run("C_DESC_AREA_OTRA", "X"));

            acad = Lote();
            acad.Run("PLINE", "14,2", "18,2", "18,10", "");   // abierta: c_generar3d la deja sin altura
            string abierta = acad.Host.Ultimo.Handle.ToString();
            // The floor-layer check rejects the open polyline, naming its type and layer.
            Assert.Contains("La entidad 'Polyline' en la capa 'C_NIVEL_P_001' debe estar cerrada.", acad.Run("c_generar3d"));
            // The open polyline stays at elevation 0 and thickness 0.
            Assert.Equal("0/0", Alturas(acad, abierta));
            // The rows are cleared but the form is closed, not accepted, so the record keeps its
            // attributes.
            acad.Dialogo(f => { ((FrmMetadatos)f).GridAtributos.Rows.Clear(); f.Close(); }).Run("C_METADATOS");
            Assert.True(Metadatos(acad).ContainsKey("PROFESIONAL_RESPONSABLE"));
            acad.Dialogo(f => Acad.Archivo(f, null)).Run("c_fichapdf");   // guardar cancelado: no se escribe nada
            // No PDF exists afterwards in the test's own folder.
            Assert.Empty(Directory.GetFiles(dir, "*.pdf"));
        }
    }
}
