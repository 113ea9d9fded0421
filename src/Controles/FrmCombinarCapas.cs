/*
 * Dialog that gathers a set of checked levels and one target drawing layer. The caller fills it
 * with SetNiveles and SetCapasDibujo before showing it, then reads GetNivelesSeleccionados and
 * GetCapaDibujo after it closes.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Elige los niveles (capas) que se combinan y la capa donde se dibuja el resultado.
    /// </summary>
    public class FrmCombinarCapas : Form
    {
        public CheckedListBox LstNiveles;
        public ComboBox CmbCapaDibujo;
        public Button btnAceptar;
        public Button btnCancelar;

        public FrmCombinarCapas()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Combinar Niveles", out btnAceptar, out btnCancelar);
            LstNiveles = FormUtil.Fila(t, "Niveles:", new CheckedListBox());
            // CheckOnClick makes a single click toggle a level's check, without a first click that
            // only selects it.
            LstNiveles.CheckOnClick = true;
            CmbCapaDibujo = FormUtil.Fila(t, "Capa de dibujo:", new ComboBox());
            // DropDownList prevents typing, so SelectedItem is either one of the strings given to
            // SetCapasDibujo or null.
            CmbCapaDibujo.DropDownStyle = ComboBoxStyle.DropDownList;
            CmbCapaDibujo.Width = 200;
        }

        public void SetNiveles(int nivelMin, int nivelMax)
        {
            FormUtil.LlenarNiveles(LstNiveles, nivelMin, nivelMax);
        }

        public void SetCapasDibujo(List<string> capas)
        {
            foreach (string c in capas) CmbCapaDibujo.Items.Add(c);
            // Items are appended without clearing. Preselecting the first layer lets GetCapaDibujo
            // return a value even if the user never touches the combo; with an empty list nothing
            // is selected.
            if (CmbCapaDibujo.Items.Count > 0) CmbCapaDibujo.SelectedIndex = 0;
        }

        /// <summary>
        /// Nombres de las capas de los niveles marcados.
        /// </summary>
        public List<string> GetNivelesSeleccionados()
        {
            return FormUtil.Marcados(LstNiveles);
        }

        public string GetCapaDibujo()
        {
            return (string)CmbCapaDibujo.SelectedItem;
        }
    }
}
