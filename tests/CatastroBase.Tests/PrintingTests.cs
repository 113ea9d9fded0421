using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Geometria;
using FDRCReporte;
using PdfSharp.Pdf.IO;
using Xunit;

namespace CatastroBase.Tests
{
    public class PrintingTests
    {
        private static PredioCatastro Predio(int fotos)
        {
            PredioCatastro predio = new PredioCatastro(TipoRegistroPredio.Construccion, 1);
            PoliLinea lote = new PoliLinea { Closed = true };
            lote.Vertices.AddRange(new[] { new Vertice(500000, 8000000), new Vertice(500012, 8000000), new Vertice(500012, 8000025), new Vertice(500000, 8000025) });
            predio.PoligonoLote = lote;
            byte[] jpeg;
            using (Bitmap bmp = new Bitmap(40, 30))
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Jpeg);
                jpeg = ms.ToArray();
            }
            for (int i = 0; i < fotos; i++) predio.Fotos.Add(new ItemFoto { NombreArchivo = "f" + i + ".jpg", Imagen = jpeg });
            return predio;
        }

        [Theory]
        [InlineData(false, 3, 1)]
        [InlineData(true, 3, 2)]
        public void SheetIsWrittenToPdfWithAPagePerSheet(bool fotografias, int fotos, int paginas)
        {
            string archivo = Path.Combine(Path.GetTempPath(), "ficha_" + fotografias + ".pdf");
            XFichaBase ficha = XFichaBase.Crear(Predio(fotos), fotografias);
            Assert.True(ficha.PrintToFile(archivo, true));
            byte[] datos = File.ReadAllBytes(archivo);
            Assert.Equal("%PDF", Encoding.ASCII.GetString(datos, 0, 4));
            Assert.Equal(paginas, PdfReader.Open(archivo, PdfDocumentOpenMode.Import).PageCount);
            Assert.False(ficha.PrintToFile(archivo, false));
            File.Delete(archivo);
        }

        [Theory]
        [InlineData(150f, 124f, 880, 732)]
        [InlineData(300f, 149f, 1760, 1760)]
        public void MapImageSizeFollowsDpiAndHeight(float dpi, float alto, int anchoPx, int altoPx)
        {
            using (Bitmap bmp = DrawUtil.MapaToImage(Predio(0), dpi, alto, 200, false, false, true))
            {
                Assert.Equal(anchoPx, bmp.Width);
                Assert.Equal(altoPx, bmp.Height);
            }
        }

        [Fact]
        public void ViewBoxScaleFitsTheEnvelope()
        {
            // 149 dots at 25.4 dpi = 149 mm: 298 m wide -> 1:2000; 149 m tall -> 1:1000
            ViewBox vb = new ViewBox(149, 149) { DPI = 25.4 };
            vb.SetView(new Envelope(0, 0, 298, 100));
            Assert.Equal(2000, vb.GetScale(), 6);
            vb.SetView(new Envelope(10, 10, 40, 159));
            Assert.Equal(1000, vb.GetScale(), 6);
        }
    }
}
