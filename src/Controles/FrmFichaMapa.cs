using System.Windows.Forms;
using BRIVINO.Catastro.Datos;
using FDRCReporte;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Vista del mapa del lote tal como sale en la ficha (escala del dibujo, marco, escala y norte).
    /// </summary>
    public class FrmFichaMapa : Form
    {
        public PictureBox PicMapa;
        public Button btnAceptar;
        public Button btnCancelar;

        public FrmFichaMapa()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Mapa de la Ficha", out btnAceptar, out btnCancelar);
            PicMapa = FormUtil.Fila(t, null, new PictureBox());
            PicMapa.SizeMode = PictureBoxSizeMode.AutoSize;
        }

        public void SetPredioCatastro(PredioCatastro predio)
        {
            float alto = predio.TipoRegistro == TipoRegistroPredio.UnidadPH ? 149f : 124f;
            if (PicMapa.Image != null) PicMapa.Image.Dispose();
            PicMapa.Image = DrawUtil.MapaToImage(predio, 96, alto, (int)DrawUtil.EscalaDibujo(predio), true, true, true);
        }
    }
}
