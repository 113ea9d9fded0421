/*
 * Drives the plug-in's commands end to end through the Acad helper. Each test draws a lot and
 * block polylines on the catastro layers, then runs commands with command-line answers. The forms
 * those commands open are answered by callbacks chained on Dialogo, in the order the command opens
 * them. The tests check the command output and the record read back from an exported file.
 * Registro is the common final step: it runs c_exportar, answers either the errors form or the
 * save dialog, and loads the saved file with PredioCatastro.FromFile.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using BRIVINO.Catastro.Controles;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Geometria;
using Xunit;

namespace CatastroBase.Tests
{
    /// <summary>c_validar c_exportar c_importar c_extraerfotos c_copiarformulario c_datosbloque c_detallebloque
    /// c_detallesupbloque c_datospredio c_resetpredio c_mapa c_fotografias, and the error paths "no initial
    /// parameters" and "cancelled dialog".</summary>
    public class Cmds1Tests
    {
        /// <summary>
        /// Shared by every test in the class and never emptied, so tests that check a file's
        /// presence or absence delete that file first.
        /// </summary>
        private static readonly string dir = Path.Combine(Path.GetTempPath(), "cmds1");

        /// <summary>
        /// xUnit builds a new instance for each test, so the folder is ensured before every test;
        /// CreateDirectory does nothing when the folder already exists.
        /// </summary>
        public Cmds1Tests()
        {
            Directory.CreateDirectory(dir);
        }

        /// <summary>Construction record: lot 20x30 and floor 1 of block 1, 16x18 (288).</summary>
        private static Acad Dibujo(int bloques = 1)
        {
            // Iniciar sets the initial parameters, here a construction record with the given block
            // count; without them commands only report the missing parameters, as
            // SinParametrosIniciales checks.
            Acad acad = new Acad().Iniciar(TipoRegistroPredio.Construccion, bloques);
            acad.Run("LAYER", "C_LOTE", "150");
            // The closed 20 x 30 rectangle gives the 600 area later asserted as
            // SuperficieLevantamiento.
            acad.Run("PLINE", "0,0", "20,0", "20,30", "0,30", "C");
            acad.Run("LAYER", "C_NIVEL_P_001", "20");
            // Inset by 2 and stopping at y = 20, this gives 16 x 18 = 288, the area stored for
            // block B1 under C_NIVEL_P_001.
            acad.Run("PLINE", "2,2", "18,2", "18,20", "2,20", "C");
            return acad;
        }

        /// <summary>Draws a road axis on C_REFVIAS and gives it its data with c_datosvia; returns its handle.</summary>
        private static string Via(Acad acad)
        {
            acad.Run("LAYER", "C_REFVIAS", "200");
            // After the two points, the third answer ends LINE, so the new segment is Host.Ultimo.
            acad.Run("LINE", "-5,-3", "25,-3", "");
            string via = acad.Host.Ultimo.Handle.ToString();
            // c_datosvia takes the axis handle as its entity answer; the road type and name
            // entered here come back later as Direccion and in the CATASTRO_VIAS xrecord.
            acad.Dialogo(f =>
            {
                FrmDatosVia fv = (FrmDatosVia)f;
                fv.TipoDeVia = TipoVia.Avenida;
                fv.NombreVia = "Busch";
                fv.btnAceptar.PerformClick();
            }).Run("c_datosvia", via);
            return via;
        }

        /// <summary>Exports the record with c_exportar (accepting its errors, if any) and reads the file back.</summary>
        private static PredioCatastro Registro(Acad acad, string archivo, Action<string> salida = null)
        {
            // Deleted first so that FromFile cannot read a file left by an earlier run.
            File.Delete(archivo);
            // One responder handles either form: it accepts FrmErrores when validation finds
            // problems, and otherwise answers the save dialog with the path.
            Action<Form> responder = f => { if (f is FrmErrores e) e.btnAceptar.PerformClick(); else Acad.Archivo(f, archivo); };
            // Queued twice because the errors form may or may not come before the save dialog; a
            // record without errors uses only the first responder.
            string s = acad.Dialogo(responder).Dialogo(responder).Run("c_exportar");
            Assert.Contains("Se guardo el Archivo en: " + archivo, s);
            salida?.Invoke(s);
            return PredioCatastro.FromFile(archivo);
        }

        /// <summary>
        /// Values of every cell in the first row, in column order, so a whole row can be compared
        /// at once.
        /// </summary>
        private static object[] Fila(DataGridView g) => g.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value).ToArray();

        /// <summary>Clicks the MessageBox button with that text.</summary>
        private static Action<Form> Boton(string texto) => f => f.Controls.OfType<Button>().Single(b => b.Text == texto).PerformClick();

        [Fact]
        public void ValidarMapaYExportarConErrores()
        {
            Acad acad = Dibujo();
            string errores = null;
            bool pregunta = true;
            // c_validar on a drawing with no owner shows FrmErrores; the responder keeps its text
            // for the export check and records whether a Cancel choice was offered.
            string s = acad.Dialogo(f =>
            {
                FrmErrores fe = (FrmErrores)f;
                errores = fe.TxtErrores.Text;
                pregunta = fe.btnCancelar.Visible;
                fe.btnAceptar.PerformClick();
            }).Run("c_validar");
            Assert.Contains("[dialog: Errores del Formulario]", s);
            // Plain validation offers only Accept, so btnCancelar is hidden.
            Assert.False(pregunta);
            Assert.Contains("No se registro ningun propietario", errores);

            Image mapa = null;
            acad.Dialogo(f =>
            {
                FrmMapa2 fm = (FrmMapa2)f;
                // The scale set on the map form is the one the export stores as ESCALA_UBICACION.
                fm.NumEscala.Value = 2500;
                mapa = fm.PicMapa.Image;
                fm.btnAceptar.PerformClick();
            }).Run("c_mapa");
            Assert.NotNull(mapa);

            // The record still exports because the responder accepts FrmErrores.
            PredioCatastro p = Registro(acad, Path.Combine(dir, "errores.fdrx"));
            Assert.Equal("2500", p.GetAttribute("ESCALA_UBICACION"));
            // The stored errors use bare line feeds, so they are widened to Environment.NewLine
            // before being compared with the text box.
            Assert.Equal(errores, p.GetAttribute("ErroresFormulario").Replace("\n", Environment.NewLine));
            Assert.Equal(600.0, p.SuperficieLevantamiento);
            // Four vertices, one for each point given to PLINE; closing the polyline adds none.
            Assert.Equal(4, ((PoliLinea)p.PoligonoLote).Vertices.Count);
            Assert.Equal(288m, p.SuperficieBloques.GetByDescription("C_NIVEL_P_001")["B1"]);
            Assert.Matches("^PU-", p.GetAttribute("CATASTRO_TIMESTAMP"));
        }

        [Fact]
        public void DatosPredioDesdeDibujoYMatrizLuegoValidoYReset()
        {
            // A Matriz record written straight to a file, to be brought in by BtnImportar on
            // FrmPredio.
            PredioCatastro m = new PredioCatastro(TipoRegistroPredio.Propiedad_Horizontal_Matriz, 1);
            m.CodigoCatastral = new CodigoCatastral { Distrito = 4, Manzana = 12, Predio = 7 };
            m.Propietarios.Add(new Propietario { Nombre = "Ana Quispe", Documento = "123" });
            m.SetAttribute("PLANO_CONSTRUC_NUMERO", "P-9");
            m.SetAttribute("PLANO_CONSTRUC_FECHA", "5/3/2020");
            string matriz = Path.Combine(dir, "matriz.fdrc");
            PredioCatastro.ExportToFile(m, matriz);

            Acad acad = Dibujo();
            string via = Via(acad);
            // posted, so that the file dialog BtnImportar opens is answered too
            string s = acad.Dialogo(f => f.BeginInvoke(new Action(() =>
            {
                FrmPredio fp = (FrmPredio)f;
                fp.BtnImportar.PerformClick();
                fp.BtnVia.PerformClick();
                fp.BtnFrente.PerformClick();
                fp.btnAceptar.PerformClick();
            }))).Dialogo(f => Acad.Archivo(f, matriz)).Run("c_datospredio", via, "12.5");
            Assert.Contains("Frente del lote: 12.5", s);

            // With owner, road and frontage now set, validation shows its confirmation dialog
            // instead of FrmErrores.
            s = acad.Run("c_validar");
            Assert.Contains("[dialog: Vericar Datos del Formulario]", s);
            // The export output must not mention the errors form, which shows the record passed
            // validation.
            PredioCatastro p = Registro(acad, Path.Combine(dir, "predio.fdrz"), r => Assert.DoesNotContain("Errores del Formulario", r));
            // District 4, block 12 and lot 7 are zero-padded to three, four and four digits.
            Assert.Equal(new[] { "004", "0012", "0007" }, p.CodigoCatastral.ToArrayString());
            Assert.Equal("Ana Quispe", p.Propietarios.Single().Nombre);
            Assert.Equal("Busch", p.Direccion.NombreVia);
            Assert.Equal(TipoVia.Avenida, p.Direccion.TipologiaVia);
            Assert.Equal(12.5, p.Frente);
            Assert.Equal("P-9", p.GetAttribute("PLANO_CONSTRUC_NUMERO"));
            // The imported date 5/3/2020 comes back with a two-digit day and month.
            Assert.Equal("05/03/2020", p.GetAttribute("PLANO_CONSTRUC_FECHA"));

            // c_resetpredio: the record starts over, so the owner is missing again
            acad.Dialogo(Boton("OK")).Run("c_resetpredio");
            string errores = null;
            // The text is read before the form is closed; closing alone is enough to end
            // c_validar.
            acad.Dialogo(f => { errores = ((FrmErrores)f).TxtErrores.Text; f.Close(); }).Run("c_validar");
            Assert.Contains("No se registro ningun propietario", errores);
        }

        [Fact]
        public void BloquesDetalleYSuperficiePorTipoPlanta()
        {
            // Two blocks, so that a second polyline can be numbered as block 2.
            Acad acad = Dibujo(2);
            // Drawn on the current layer C_NIVEL_P_001, above block 1.
            acad.Run("PLINE", "10,22", "14,22", "14,27", "10,27", "C");
            string b2 = acad.Host.Ultimo.Handle.ToString();
            // c_numerobloque assigns number 2 to that polyline through FrmNroBloque.
            acad.Dialogo(f => { ((FrmNroBloque)f).NumBloque.Value = 2; ((FrmNroBloque)f).btnAceptar.PerformClick(); }).Run("c_numerobloque", b2);

            object[] superficies = null;
            acad.Dialogo(f =>
            {
                FrmBloques fb = (FrmBloques)f;
                // The row is read before any edit: the first surface row lists the floor layer and
                // its 288 area.
                superficies = Fila(fb.GridSuperficies);
                // A use row with one value per block: 10 for block 1 and 0 for block 2.
                fb.GridUsos.Rows.Add("Comercio", 10m, 0m);
                fb.btnAceptar.PerformClick();
            }).Run("c_datosbloque");
            Assert.Equal(new object[] { "C_NIVEL_P_001", 288m, 20m }, superficies);

            string titulo = null;
            acad.Dialogo(f =>
            {
                FrmBloqueSimple fs = (FrmBloqueSimple)f;
                titulo = fs.Text;
                // FrmBloqueSimple edits a single block, so its use row has one value, which lands
                // in block 2's slot.
                fs.GridUsos.Rows.Add("Vivienda", 50m);
                fs.btnAceptar.PerformClick();
            }).Run("c_detallebloque", b2);
            Assert.Equal("Datos del Bloque 2", titulo);

            object[] fila = null;
            acad.Dialogo(f =>
            {
                fila = Fila(((FrmBloquesTipoPlanta)f).GridTipoPlanta);
                f.Close();
            }).Run("c_detallesupbloque");
            // Skip(1) drops the row label; the remaining cells match the surface row seen in
            // FrmBloques.
            Assert.Equal(new object[] { 288m, 20m }, fila.Skip(1));

            PredioCatastro p = Registro(acad, Path.Combine(dir, "bloques.fdrc"));
            // Each use keeps one value per block: Comercio comes from FrmBloques, and Vivienda
            // from the single-block form with 0 left for block 1.
            Assert.Equal(new[] { 10m, 0m }, p.Usos.GetByDescription("Comercio").Valores);
            Assert.Equal(new[] { 0m, 50m }, p.Usos.GetByDescription("Vivienda").Valores);
        }

        [Fact]
        public void ImportarDibujaElRegistro()
        {
            string archivo = Path.Combine(dir, "importar.fdrx");
            Acad origen = Dibujo();
            Via(origen);
            // c_generar3d gives the block its height, so the imported drawing shows the 2.7
            // thickness.
            origen.Run("c_generar3d");
            Registro(origen, archivo);

            // A fresh drawing with no record, so c_importar builds the record from the file.
            Acad acad = new Acad("Lote2.dwg");
            string boton = null;
            // The file dialog comes first, then FrmPredio, whose accept button reads Importar in
            // this mode.
            acad.Dialogo(f => Acad.Archivo(f, archivo)).Dialogo(f =>
            {
                boton = ((FrmPredio)f).btnAceptar.Text;
                ((FrmPredio)f).btnAceptar.PerformClick();
            }).Run("c_importar");
            Assert.Equal("Importar", boton);
            // LIST ALL prints every entity with its layer, area, elevation and xrecords, which the
            // asserts search as text.
            string lista = acad.Run("LIST", "ALL");
            Assert.Contains("Layer: C_LOTE", lista);
            Assert.Contains("Layer: C_NIVEL_P_001", lista);
            Assert.Contains("Closed  area 288", lista);
            Assert.Contains("elevation 0  thickness 2.7", lista);
            // The source path and the road data are kept as xrecords in the new drawing.
            Assert.Contains("Xrecord CATASTRO_ARCHIVO_FUENTE: (1 " + archivo, lista);
            Assert.Contains("Xrecord CATASTRO_VIAS: (1 Busch) (90 1)", lista);
            // After the import the drawing has its initial parameters, so validation no longer
            // asks for them.
            Assert.DoesNotContain("parametros iniciales", acad.Run("c_validar"));

            // with the record already there, only the drawing is imported again
            acad.Dialogo(Boton("Yes")).Dialogo(f => Acad.Archivo(f, archivo)).Dialogo(f => ((FrmPredio)f).btnAceptar.PerformClick()).Run("c_importar");
            // The lot and the block are drawn a second time: two polylines per import, four in
            // all.
            Assert.Equal(4, Regex.Matches(acad.Run("LIST", "ALL"), "Polyline ").Count);
        }

        [Fact]
        public void OtroObjetoEnLugarDelRegistroNoSeLee()
        {
            byte[] otro;
            using (MemoryStream ms = new MemoryStream())
            {
                // A valid BinaryFormatter payload that holds a type which is not part of a record.
                new BinaryFormatter().Serialize(ms, new Hashtable { { "a", 1 } });
                otro = ms.ToArray();
            }
            // The message expected in both places where a record is read.
            const string rechazo = "El tipo 'System.Collections.Hashtable' no forma parte de un registro de predio.";

            // a record file (c_importar)
            string archivo = Path.Combine(dir, "otro.fdrc");
            File.WriteAllBytes(archivo, otro);
            Acad acad = new Acad();
            string mensaje = null;
            acad.Dialogo(f => Acad.Archivo(f, archivo)).Dialogo(f =>
            {
                // The message box text is read from its form's private msgbox_text field by
                // reflection.
                mensaje = (string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
                f.Close();
            }).Run("c_importar");
            Assert.Equal(rechazo, mensaje);

            // the record stored in the drawing (c_validar)
            Acad.EnUI(() =>
            {
                Database db = acad.Host.Documento.Database;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // The same bytes are placed where the drawing keeps its record: a text item
                    // followed by the binary chunk, under CATASTRO_PREDIO_DATA in the named
                    // objects dictionary.
                    Xrecord x = new Xrecord { Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, "x"), new TypedValue((int)DxfCode.BinaryChunk, otro)) };
                    ((DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite)).SetAt("CATASTRO_PREDIO_DATA", x);
                    tr.AddNewlyCreatedDBObject(x, true);
                    tr.Commit();
                }
            });
            // Reading the stored record for validation rejects the type in the same way.
            Assert.Contains(rechazo, acad.Run("c_validar"));
        }

        [Fact]
        public void FotografiasExtraerYCopiarFormulario()
        {
            string png = Path.Combine(dir, "fachada.png");
            // A 40 x 30 image, so the extracted copy can be recognised by its width.
            using (Bitmap bmp = new Bitmap(40, 30)) bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            Acad acad = Dibujo();
            acad.Dialogo(f =>
            {
                FrmFotografias ff = (FrmFotografias)f;
                // AgregarFotos adds the file; the description set next is stored with it.
                ff.AgregarFotos(new[] { png });
                ff.TxtDescripcion.Text = "Fachada";
                ff.btnAceptar.PerformClick();
            }).Run("c_fotografias");
            string origen = Path.Combine(dir, "fotos.fdrz");
            // The photo travels inside the exported file, which both extraction and copying read.
            Registro(acad, origen);

            string carpeta = Path.Combine(dir, "extraidas");
            Directory.CreateDirectory(carpeta);
            // Removed so the existence check below can only pass through this extraction.
            File.Delete(Path.Combine(carpeta, "fachada.png"));
            string s = acad.Dialogo(f => Acad.Archivo(f, origen)).Dialogo(f =>
            {
                ((FolderBrowserDialog)f.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f)).SelectedPath = carpeta;
                Boton("OK")(f);
            }).Run("c_extraerfotos");
            Assert.Contains("Se extrajeron 1 archivos, en la carpeta " + carpeta, s);
            using (Image img = Image.FromFile(Path.Combine(carpeta, "fachada.png")))
                Assert.Equal(40, img.Width);

            string copia = Path.Combine(dir, "copia.fdrc");
            File.Delete(copia);
            // Two file dialogs: the source record first, then the destination of the copy.
            s = acad.Dialogo(f => Acad.Archivo(f, origen)).Dialogo(f => Acad.Archivo(f, copia)).Run("c_copiarformulario");
            Assert.Contains("Se guardo el Archivo a: " + copia, s);
            // The copy keeps the photo's description and its original file name.
            ItemFoto foto = PredioCatastro.FromFile(copia).Fotos.Single();
            Assert.Equal("Fachada", foto.Descripcion);
            Assert.Equal("fachada.png", foto.NombreArchivo);
        }

        [Fact]
        public void SinParametrosIniciales()
        {
            Acad acad = new Acad();
            // A new drawing has no initial parameters, so the command stops with this message.
            Assert.Contains("Debe definir los parametros iniciales!", acad.Run("c_datospredio"));
            Assert.Null(acad.Error);
        }

        [Fact]
        public void DialogoCanceladoNoExporta()
        {
            string archivo = Path.Combine(dir, "cancelado.fdrz");
            File.Delete(archivo);
            Acad acad = Dibujo();
            // Closing FrmErrores cancels the export, so the queued save-dialog responder is never
            // used and no file is written.
            string s = acad.Dialogo(f => f.Close()).Dialogo(f => Acad.Archivo(f, archivo)).Run("c_exportar");
            Assert.Contains("[dialog: Errores del Formulario]", s);
            Assert.DoesNotContain("Se guardo", s);
            Assert.False(File.Exists(archivo));
        }
    }
}
