/*
 * The caller fills the error text and level with SetErrores and picks the mode through ModoInfo
 * before showing the dialog. The answer comes back as the DialogResult of the button pressed.
 */
using System.Text;
using System.Windows.Forms;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Muestra los errores del formulario. En modo informativo solo se cierra con Aceptar (OK);
    /// si no, pregunta si se continua: Si (Yes) continua y No (No) detiene la operacion.
    /// </summary>
    public class FrmErrores : Form
    {
        public TextBox TxtErrores;
        public Label LblNivel;
        public Label LblPregunta;
        public Button btnAceptar;
        public Button btnCancelar;

        public FrmErrores()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Errores del Formulario", out btnAceptar, out btnCancelar);
            LblNivel = FormUtil.Fila(t, null, new Label());
            LblNivel.AutoSize = true;
            TxtErrores = FormUtil.Fila(t, null, FormUtil.Texto(true, true));
            TxtErrores.Size = new System.Drawing.Size(480, 220);
            LblPregunta = FormUtil.Fila(t, null, new Label());
            LblPregunta.AutoSize = true;
            LblPregunta.Text = "¿Desea continuar de todos modos?";
            // This must run after LblPregunta exists, because the setter shows or hides it. The
            // dialog starts in question mode.
            ModoInfo = false;
        }

        public void SetErrores(StringBuilder errores, int nivel)
        {
            // errores must not be null, because ToString is called on it directly.
            TxtErrores.Text = errores.ToString();
            LblNivel.Text = "Nivel de error: " + nivel;
        }

        public bool ModoInfo
        {
            set
            {
                // In information mode, Aceptar returns OK, the No button and the question are
                // hidden, and Escape also returns OK through the accept button. In question mode,
                // Si returns Yes, and both No and Escape return No.
                btnAceptar.DialogResult = value ? DialogResult.OK : DialogResult.Yes;
                btnAceptar.Text = value ? "Aceptar" : "Si";
                btnCancelar.DialogResult = DialogResult.No;
                btnCancelar.Text = "No";
                btnCancelar.Visible = !value;
                LblPregunta.Visible = !value;
                CancelButton = value ? btnAceptar : btnCancelar;
            }
        }
    }
}
