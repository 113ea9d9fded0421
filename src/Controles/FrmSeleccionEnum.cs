using System.Windows.Forms;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Base de los dialogos que eligen un valor de un enum: un mensaje opcional (solo lectura),
    /// la lista del enum con sus descripciones y los botones Aceptar/Cancelar.
    /// </summary>
    public class FrmSeleccionEnum<T> : Form where T : struct
    {
        public TextBox TxtMensaje;
        public ComboEnum<T> CmbValor;
        public Button btnAceptar;
        public Button btnCancelar;
        protected TableLayoutPanel Tabla;

        public FrmSeleccionEnum(string titulo, string etiqueta)
        {
            Tabla = FormUtil.Dialogo(this, titulo, out btnAceptar, out btnCancelar);
            TxtMensaje = FormUtil.Fila(Tabla, null, FormUtil.Texto(true, true));
            TxtMensaje.Visible = false;
            CmbValor = FormUtil.Fila(Tabla, etiqueta, new ComboEnum<T>());
        }

        /// <summary>
        /// Texto que describe lo seleccionado; sin texto el cuadro no se muestra.
        /// </summary>
        public string Mensaje
        {
            set
            {
                TxtMensaje.Text = value;
                TxtMensaje.Visible = !string.IsNullOrEmpty(value);
            }
        }
    }
}
