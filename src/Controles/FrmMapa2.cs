using System.Globalization;
using System.Windows.Forms;
using BRIVINO.Catastro.Datos;
using FDRCReporte;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Prepara el plano: la escala del croquis de ubicacion (ESCALA_UBICACION), con la vista del
    /// lote a esa escala.
    /// </summary>
    public class FrmMapa2 : Form
    {
        public NumericUpDown NumEscala;
        public PictureBox PicMapa;
        public Button btnAceptar;
        public Button btnCancelar;

        private PredioCatastro predio;

        public FrmMapa2()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Plano del Predio", out btnAceptar, out btnCancelar);
            NumEscala = FormUtil.Fila(t, "Escala de ubicación 1:", FormUtil.Numero(50, 1000000));
            NumEscala.Increment = 500;
            NumEscala.Value = 5000; // cuando el registro no tiene escala de ubicacion
            PicMapa = FormUtil.Fila(t, null, new PictureBox());
            PicMapa.SizeMode = PictureBoxSizeMode.AutoSize;
            NumEscala.ValueChanged += delegate { Dibujar(); };
        }

        private void Dibujar()
        {
            if (PicMapa.Image != null) PicMapa.Image.Dispose();
            PicMapa.Image = DrawUtil.MapaToImage(predio, 96, 124f, (int)NumEscala.Value, true, true, true);
        }

        public void SetPredioCatastro(PredioCatastro predio)
        {
            this.predio = predio;
            decimal escala;
            if (decimal.TryParse(predio.GetAttribute("ESCALA_UBICACION"), NumberStyles.Number, CultureInfo.InvariantCulture, out escala))
                NumEscala.Value = escala;
            Dibujar();
        }

        /// <summary>Guarda la escala de ubicacion elegida en el registro.</summary>
        public void SavePlanoTo(PredioCatastro destino)
        {
            destino.SetAttribute("ESCALA_UBICACION", ((int)NumEscala.Value).ToString(CultureInfo.InvariantCulture));
        }
    }
}
