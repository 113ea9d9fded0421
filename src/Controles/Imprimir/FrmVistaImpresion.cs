/*
 * Base print dialog. Each time it becomes visible, it renders every page of the subclass's
 * Documento to a 96 DPI image and stacks the pages in a scrolling gray panel. Imprimir checks that
 * a printer exists, shows the print dialog on the same document and prints. It then closes the
 * form with the subclass's ResultadoImpresion. Documento must therefore be ready before the form
 * is shown.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using FDRCReporte;

namespace BRIVINO.Catastro.Controles.Imprimir
{
    /// <summary>
    /// Vista previa de las paginas de un documento (dibujadas como imagenes, sin necesitar
    /// impresora) con Imprimir (elige la impresora e imprime) y Cancelar.
    /// </summary>
    public abstract class FrmVistaImpresion : Form
    {
        private const float DPI_VISTA = 96f;

        private readonly FlowLayoutPanel vista = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Color.Gray
        };

        public FrmVistaImpresion()
        {
            Text = "Imprimir";
            Size = new Size(880, 900);
            StartPosition = FormStartPosition.CenterScreen;
            Button btnImprimir = new Button { Text = "Imprimir", Anchor = AnchorStyles.Top | AnchorStyles.Right, Location = new Point(690, 8) };
            Button btnCancelar = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Top | AnchorStyles.Right, Location = new Point(780, 8) };
            btnImprimir.Click += (s, e) => Imprimir();
            Panel botones = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            Controls.Add(vista);
            Controls.Add(botones);
            botones.Controls.AddRange(new Control[] { btnImprimir, btnCancelar });
            AcceptButton = btnImprimir;
            CancelButton = btnCancelar;
        }

        /// <summary>El documento que se muestra e imprime.</summary>
        protected abstract DocumentoPaginas Documento { get; }

        /// <summary>El resultado del dialogo una vez impreso.</summary>
        protected virtual DialogResult ResultadoImpresion
        {
            get { return DialogResult.Yes; }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible) MostrarPaginas();
        }

        private void MostrarPaginas()
        {
            // Images from an earlier showing are disposed first, so showing the form again neither
            // stacks duplicate pages nor keeps old bitmaps.
            foreach (PictureBox pb in vista.Controls.OfType<PictureBox>().ToList())
            {
                pb.Image.Dispose();
                pb.Dispose();
            }
            DocumentoPaginas doc = Documento;
            for (int i = 0; i < doc.NumeroPaginas; i++)
                vista.Controls.Add(new PictureBox { Image = doc.PaginaToImage(i, DPI_VISTA), SizeMode = PictureBoxSizeMode.AutoSize, Margin = new Padding(10) });
        }

        private void Imprimir()
        {
            // The document that is rendered is also the PrintDocument that gets printed.
            PrintDocument doc = Documento;
            if (PrinterSettings.InstalledPrinters.Count == 0)
            {
                MessageBox.Show(this, "No hay impresoras instaladas.", Text);
                return;
            }
            using (PrintDialog dlg = new PrintDialog { Document = doc, UseEXDialog = true })
            {
                // Cancelling the print dialog leaves the preview open and nothing is printed.
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
            }
            doc.Print();
            // Setting DialogResult closes a modal form; subclasses choose the value their callers
            // expect.
            DialogResult = ResultadoImpresion;
        }
    }
}
