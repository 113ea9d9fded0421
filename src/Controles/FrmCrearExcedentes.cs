/*
 * Dialog for creating excess areas. The caller sets a message and the level range and shows the
 * dialog, then reads the checked levels and the area type chosen in the enum combo.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Elige los niveles (capas) en que se crean areas excedentes y su tipo.
    /// </summary>
    public class FrmCrearExcedentes : Form
    {
        public TextBox TxtMensaje;
        public CheckedListBox LstNiveles;
        public ComboEnum<PCTipoAreaExcedente> CmbTipoArea;
        public Button btnAceptar;
        public Button btnCancelar;

        public FrmCrearExcedentes()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Crear Areas Excedentes", out btnAceptar, out btnCancelar);
            TxtMensaje = FormUtil.Fila(t, null, FormUtil.Texto(true, true));
            LstNiveles = FormUtil.Fila(t, "Niveles:", new CheckedListBox());
            // A single click toggles a level's check.
            LstNiveles.CheckOnClick = true;
            CmbTipoArea = FormUtil.Fila(t, "Tipo de area:", new ComboEnum<PCTipoAreaExcedente>());
        }

        public void SetNiveles(int nivelMin, int nivelMax)
        {
            FormUtil.LlenarNiveles(LstNiveles, nivelMin, nivelMax);
        }

        public string Mensaje
        {
            // This property is write-only: callers set the text shown in the dialog but cannot
            // read it back.
            set { TxtMensaje.Text = value; }
        }

        /// <summary>
        /// Nombres de las capas de los niveles marcados.
        /// </summary>
        public List<string> GetNivelesSeleccionados()
        {
            return FormUtil.Marcados(LstNiveles);
        }

        public PCTipoAreaExcedente TipoAreaExcedenteId
        {
            // Read from the combo on every access; nothing is cached.
            get { return CmbTipoArea.Valor; }
        }
    }
}
