using System.Windows.Forms;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Pide el numero de bloque (1 al maximo) que se asigna a las entidades elegidas; 0 indica que
    /// aun no se eligio y no permite aceptar.
    /// </summary>
    public class FrmNroBloque : Form
    {
        public TextBox TxtMensaje;
        public NumericUpDown NumBloque;
        public Button btnAceptar;
        public Button btnCancelar;

        public FrmNroBloque()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Numero de Bloque", out btnAceptar, out btnCancelar);
            TxtMensaje = FormUtil.Fila(t, null, FormUtil.Texto(true, true));
            NumBloque = FormUtil.Fila(t, "Bloque:", FormUtil.Numero(0, 0));
            NumBloque.ValueChanged += delegate { btnAceptar.Enabled = NumBloque.Value > 0; };
            btnAceptar.Enabled = false;
        }

        public void setValue(int valor, int maximo)
        {
            NumBloque.Maximum = maximo;
            NumBloque.Value = valor;
            btnAceptar.Enabled = NumBloque.Value > 0;
        }

        public string Mensaje
        {
            set { TxtMensaje.Text = value; }
        }

        public int NumeroBloque
        {
            get { return (int)NumBloque.Value; }
        }
    }
}
