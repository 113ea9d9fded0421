using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Opcion de una lista: un valor con el texto que se muestra.
    /// </summary>
    public class ItemLista
    {
        public object Valor;
        public string Texto;

        public ItemLista(object valor, string texto)
        {
            Valor = valor;
            Texto = texto;
        }

        public override string ToString()
        {
            return Texto;
        }
    }

    /// <summary>
    /// Lista desplegable de un enum que muestra la descripcion ([Description]) de cada valor.
    /// Los nombres alias de un mismo valor aparecen una sola vez.
    /// </summary>
    public class ComboEnum<T> : ComboBox where T : struct
    {
        public ComboEnum()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Width = 240;
            List<object> valores = new List<object>();
            List<bool> descritos = new List<bool>();
            foreach (FieldInfo fi in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                object v = fi.GetValue(null);
                DescriptionAttribute[] da = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                int i = valores.IndexOf(v);
                if (i < 0)
                {
                    valores.Add(v);
                    descritos.Add(da.Length > 0);
                    Items.Add(new ItemLista(v, da.Length > 0 ? da[0].Description : fi.Name));
                }
                else if (da.Length > 0 && !descritos[i])
                {
                    descritos[i] = true;
                    // un alias con descripcion reemplaza al nombre sin descripcion
                    Items[i] = new ItemLista(v, da[0].Description);
                }
            }
            if (Items.Count > 0) SelectedIndex = 0;
        }

        /// <summary>
        /// Valor elegido; un valor que no esta en la lista deja la lista sin eleccion.
        /// </summary>
        public T Valor
        {
            get { return SelectedItem == null ? default(T) : (T)((ItemLista)SelectedItem).Valor; }
            set
            {
                SelectedIndex = -1;
                for (int i = 0; i < Items.Count; i++)
                {
                    if (((ItemLista)Items[i]).Valor.Equals(value)) SelectedIndex = i;
                }
            }
        }
    }

    /// <summary>
    /// Caja de numero cuyo valor es el texto que muestra. UpdateEditText de Mono marca ChangingText
    /// y solo lo baja el cambio de texto que espera; si el texto queda igual, la marca se come la
    /// siguiente edicion del usuario (seleccionar y teclear un digito) y Value no la toma.
    /// </summary>
    public class CajaNumero : NumericUpDown
    {
        protected override void UpdateEditText()
        {
            base.UpdateEditText();
            ChangingText = false;
        }
    }

    /// <summary>
    /// Armado comun de los cuadros de dialogo.
    /// </summary>
    public static class FormUtil
    {
        /// <summary>
        /// Prepara un dialogo con una tabla de dos columnas (etiqueta, control) y la barra de
        /// botones Aceptar/Cancelar al pie, asignados como AcceptButton y CancelButton.
        /// </summary>
        public static TableLayoutPanel Dialogo(Form frm, string titulo, out Button aceptar, out Button cancelar)
        {
            frm.Text = titulo;
            frm.FormBorderStyle = FormBorderStyle.FixedDialog;
            frm.MaximizeBox = false;
            frm.MinimizeBox = false;
            frm.ShowInTaskbar = false;
            frm.StartPosition = FormStartPosition.CenterParent;
            frm.AutoSize = true;
            frm.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // sin Dock: el formulario toma el tamano de su contenido
            TableLayoutPanel marco = new TableLayoutPanel();
            marco.ColumnCount = 1;
            marco.AutoSize = true;
            marco.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            marco.Padding = new Padding(6);
            TableLayoutPanel tabla = new TableLayoutPanel();
            tabla.ColumnCount = 2;
            tabla.AutoSize = true;
            tabla.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FlowLayoutPanel barra = new FlowLayoutPanel();
            barra.FlowDirection = FlowDirection.RightToLeft;
            barra.AutoSize = true;
            barra.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            barra.Anchor = AnchorStyles.Right;
            cancelar = Boton(barra, "Cancelar", DialogResult.Cancel);
            aceptar = Boton(barra, "Aceptar", DialogResult.OK);
            frm.AcceptButton = aceptar;
            frm.CancelButton = cancelar;
            marco.Controls.Add(tabla);
            marco.Controls.Add(barra);
            frm.Controls.Add(marco);
            return tabla;
        }

        public static Button Boton(Control padre, string texto, DialogResult resultado)
        {
            Button b = new Button();
            b.Text = texto;
            b.AutoSize = true;
            b.DialogResult = resultado;
            padre.Controls.Add(b);
            return b;
        }

        /// <summary>
        /// Agrega una fila a la tabla: la etiqueta (o ninguna) y el control.
        /// </summary>
        public static T Fila<T>(TableLayoutPanel tabla, string etiqueta, T control) where T : Control
        {
            // sin etiqueta la primera columna queda vacia (Mono no mide los controles que abarcan columnas)
            Label lbl = new Label();
            lbl.Text = etiqueta ?? "";
            lbl.AutoSize = true;
            lbl.Anchor = AnchorStyles.Left;
            tabla.Controls.Add(lbl);
            tabla.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// Agrega una ficha a las fichas y devuelve su tabla de dos columnas (etiqueta, control).
        /// </summary>
        public static TableLayoutPanel Ficha(TabControl fichas, string titulo)
        {
            TabPage pagina = new TabPage(titulo);
            TableLayoutPanel tabla = new TableLayoutPanel();
            tabla.ColumnCount = 2;
            tabla.Dock = DockStyle.Fill;
            tabla.AutoScroll = true;
            pagina.Controls.Add(tabla);
            fichas.TabPages.Add(pagina);
            return tabla;
        }

        public static TextBox Texto(bool multilinea, bool soloLectura)
        {
            TextBox t = new TextBox();
            t.Width = 240;
            t.ReadOnly = soloLectura;
            if (multilinea)
            {
                t.Multiline = true;
                t.ScrollBars = ScrollBars.Vertical;
                t.Size = new Size(420, 120);
            }
            return t;
        }

        public static NumericUpDown Numero(int minimo, int maximo)
        {
            NumericUpDown n = new CajaNumero();
            n.Minimum = minimo;
            n.Maximum = maximo;
            return n;
        }

        /// <summary>
        /// Lista con casillas de los niveles entre nivelMin y nivelMax (sin el nivel 0); cada
        /// opcion lleva el nombre de la capa del nivel.
        /// </summary>
        public static void LlenarNiveles(CheckedListBox lista, int nivelMin, int nivelMax)
        {
            for (int i = nivelMin; i <= nivelMax; i++)
            {
                if (i != 0) lista.Items.Add(BRIVINO.Catastro.Datos.CapaDibujo.NombreCapa(i));
            }
        }

        public static List<string> Marcados(CheckedListBox lista)
        {
            List<string> res = new List<string>();
            foreach (object o in lista.CheckedItems) res.Add(o.ToString());
            return res;
        }
    }
}
