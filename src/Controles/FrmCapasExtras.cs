/*
 * Shows a sorted checked list of layer names; callers add available layers unchecked and
 * already-exported layers checked, then read back the names left checked.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Elige las capas adicionales que se exportan con el formulario: las marcadas de la lista.
    /// </summary>
    public class FrmCapasExtras : Form
    {
        public CheckedListBox LstCapas;
        public Button btnAceptar;
        public Button btnCancelar;

        public FrmCapasExtras()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Capas Adicionales", out btnAceptar, out btnCancelar);
            LstCapas = FormUtil.Fila(t, "Capas a exportar:", new CheckedListBox());
            LstCapas.CheckOnClick = true;
            // Sorting keeps the names alphabetical, whatever order the two Set methods add them
            // in.
            LstCapas.Sorted = true;
            LstCapas.Size = new System.Drawing.Size(240, 300);
        }

        public void SetCapasDisponibles(List<string> capas)
        {
            foreach (string c in capas) LstCapas.Items.Add(c, false);
        }

        /// <summary>
        /// Both Set methods only append, so a name passed to both appears twice.
        /// </summary>
        public void SetCapasExportar(List<string> capas)
        {
            foreach (string c in capas) LstCapas.Items.Add(c, true);
        }

        public string[] GetCapasAExportar()
        {
            // Returns the text of the checked items in list order, which is alphabetical.
            return FormUtil.Marcados(LstCapas).ToArray();
        }
    }
}
