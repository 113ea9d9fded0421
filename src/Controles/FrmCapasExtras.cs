using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Elige las capas adicionales que se exportan con el formulario: pasa capas entre la lista
    /// de disponibles y la de exportar.
    /// </summary>
    public class FrmCapasExtras : Form
    {
        public ListBox LstDisponibles;
        public ListBox LstExportar;
        public Button btnAgregar;
        public Button btnQuitar;
        public Button btnAceptar;
        public Button btnCancelar;

        public FrmCapasExtras()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Capas Adicionales", out btnAceptar, out btnCancelar);
            t.ColumnCount = 3;
            LstDisponibles = Lista();
            FlowLayoutPanel botones = new FlowLayoutPanel();
            botones.FlowDirection = FlowDirection.TopDown;
            botones.AutoSize = true;
            btnAgregar = FormUtil.Boton(botones, ">", DialogResult.None);
            btnQuitar = FormUtil.Boton(botones, "<", DialogResult.None);
            LstExportar = Lista();
            t.Controls.Add(new Label { Text = "Disponibles:", AutoSize = true });
            t.Controls.Add(new Label());
            t.Controls.Add(new Label { Text = "Exportar:", AutoSize = true });
            t.Controls.Add(LstDisponibles);
            t.Controls.Add(botones);
            t.Controls.Add(LstExportar);
            btnAgregar.Click += delegate { Mover(LstDisponibles, LstExportar); };
            btnQuitar.Click += delegate { Mover(LstExportar, LstDisponibles); };
        }

        static ListBox Lista()
        {
            ListBox l = new ListBox();
            l.SelectionMode = SelectionMode.MultiExtended;
            l.Sorted = true;
            l.Size = new System.Drawing.Size(200, 240);
            return l;
        }

        static void Mover(ListBox origen, ListBox destino)
        {
            List<object> elegidos = new List<object>();
            foreach (object o in origen.SelectedItems) elegidos.Add(o);
            foreach (object o in elegidos)
            {
                origen.Items.Remove(o);
                destino.Items.Add(o);
            }
        }

        public void SetCapasDisponibles(List<string> capas)
        {
            LstDisponibles.Items.Clear();
            LstDisponibles.Items.AddRange(capas.ToArray());
        }

        public void SetCapasExportar(List<string> capas)
        {
            LstExportar.Items.Clear();
            LstExportar.Items.AddRange(capas.ToArray());
        }

        public string[] GetCapasAExportar()
        {
            string[] capas = new string[LstExportar.Items.Count];
            LstExportar.Items.CopyTo(capas, 0);
            return capas;
        }
    }
}
