using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace FDRCReporte
{
    /// <summary>
    /// Documento de paginas carta dibujadas en mm por DibujarPagina: las mismas paginas van a la
    /// impresora (PrintDocument), a imagenes (vista previa) y a un PDF.
    /// </summary>
    public abstract class DocumentoPaginas : PrintDocument
    {
        /// <summary>Resolucion de las paginas del PDF.</summary>
        private const float DPI_PDF = 150f;

        private int pagina;

        public abstract int NumeroPaginas { get; }

        /// <summary>Dibuja la pagina (base 0) en milimetros, con origen en la esquina de la hoja.</summary>
        public abstract void DibujarPagina(Graphics g, int pagina);

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            pagina = 0;
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            DrawUtil.PrepararMm(e.Graphics);
            DibujarPagina(e.Graphics, pagina++);
            e.HasMorePages = pagina < NumeroPaginas;
        }

        /// <summary>La pagina como imagen de la hoja completa a dpi.</summary>
        public Bitmap PaginaToImage(int n, float dpi)
        {
            Bitmap bmp = DrawUtil.NuevaImagen(DrawUtil.ANCHO_PAGINA, DrawUtil.ALTO_PAGINA, dpi);
            using (Graphics g = DrawUtil.GraficoMm(bmp)) DibujarPagina(g, n);
            return bmp;
        }

        /// <summary>
        /// Escribe las paginas en un PDF, cada una como imagen de la hoja. Sin sobrescribir, un
        /// archivo existente se deja y devuelve false.
        /// </summary>
        public bool PrintToFile(string archivo, bool sobrescribir)
        {
            if (!sobrescribir && File.Exists(archivo)) return false;
            using (PdfDocument pdf = new PdfDocument())
            {
                for (int i = 0; i < NumeroPaginas; i++)
                {
                    PdfPage page = pdf.AddPage();
                    page.Width = XUnit.FromMillimeter(DrawUtil.ANCHO_PAGINA);
                    page.Height = XUnit.FromMillimeter(DrawUtil.ALTO_PAGINA);
                    using (Bitmap bmp = PaginaToImage(i, DPI_PDF))
                    using (MemoryStream ms = new MemoryStream())
                    {
                        bmp.Save(ms, ImageFormat.Png);
                        ms.Position = 0;
                        using (XGraphics xg = XGraphics.FromPdfPage(page))
                        using (XImage img = XImage.FromStream(ms))
                            xg.DrawImage(img, 0, 0, page.Width.Point, page.Height.Point);
                    }
                }
                pdf.Save(archivo);
            }
            return true;
        }
    }
}
