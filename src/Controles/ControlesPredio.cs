/*
 * Builds the titled group boxes that edit each part of a predio and converts between their
 * controls and the data objects. Each group derives from CtrlGrupo and adds its fields as labelled
 * rows of the group's two-column table, through FormUtil.Fila. A Set method fills the controls
 * from an object and replaces a null argument with a new object. A Get method builds a fresh
 * object from the current control values. The grid-based groups read their cells through Celda, so
 * a null or DBNull cell counts as empty and any text is trimmed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Base de los controles de FrmPredio: un grupo con titulo y una tabla (etiqueta, control).
    /// </summary>
    public class CtrlGrupo : UserControl
    {
        /// <summary>
        /// Two-column table (label, control) inside the group box; derived groups add their rows
        /// here, and FormUtil.Fila puts the label first, then the control.
        /// </summary>
        protected TableLayoutPanel Tabla;

        /// <summary>
        /// Both the group and the table grow and shrink with their content, so the user control
        /// takes the size of its rows; the table is offset (6, 18) inside the group box, leaving
        /// room for the title.
        /// </summary>
        public CtrlGrupo(string titulo)
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            GroupBox g = new GroupBox();
            g.Text = titulo;
            g.AutoSize = true;
            g.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Tabla = new TableLayoutPanel();
            Tabla.ColumnCount = 2;
            Tabla.AutoSize = true;
            Tabla.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Tabla.Location = new System.Drawing.Point(6, 18);
            g.Controls.Add(Tabla);
            Controls.Add(g);
        }

        /// <summary>
        /// Creates a grid with one text column per name, using the name as both column name and
        /// header; for example, Grilla("Nombre", "Documento") gives two columns. Row headers are
        /// hidden and the size is fixed at 460 by 110.
        /// </summary>
        protected static DataGridView Grilla(params string[] columnas)
        {
            DataGridView g = new DataGridView();
            g.RowHeadersVisible = false;
            g.Size = new System.Drawing.Size(460, 110);
            foreach (string c in columnas) g.Columns.Add(c, c);
            return g;
        }

        /// <summary>
        /// Reads cell i as trimmed text; null and DBNull both give null, while a cell holding only
        /// spaces gives an empty string, which callers count as filled.
        /// </summary>
        protected static string Celda(DataGridViewRow r, int i)
        {
            object v = r.Cells[i].Value;
            return v == null || v == DBNull.Value ? null : v.ToString().Trim();
        }
    }

    public class CtrlCodigoCatastral : CtrlGrupo
    {
        public NumericUpDown NumDistrito;
        public NumericUpDown NumManzana;
        public NumericUpDown NumPredio;

        /// <summary>
        /// Each box accepts whole numbers from 0 to 999999.
        /// </summary>
        public CtrlCodigoCatastral() : base("Codigo catastral")
        {
            NumDistrito = FormUtil.Fila(Tabla, "Distrito:", FormUtil.Numero(0, 999999));
            NumManzana = FormUtil.Fila(Tabla, "Manzana:", FormUtil.Numero(0, 999999));
            NumPredio = FormUtil.Fila(Tabla, "Predio:", FormUtil.Numero(0, 999999));
        }

        /// <summary>
        /// Assigning Value throws ArgumentOutOfRangeException when a part of the code falls outside
        /// 0..999999.
        /// </summary>
        public void SetCodigoCatastral(CodigoCatastral codigo)
        {
            if (codigo == null) codigo = new CodigoCatastral();
            NumDistrito.Value = codigo.Distrito;
            NumManzana.Value = codigo.Manzana;
            NumPredio.Value = codigo.Predio;
        }

        public CodigoCatastral GetCodigoCatastral()
        {
            CodigoCatastral c = new CodigoCatastral();
            // The cast from decimal to int drops any fraction, rounding toward zero.
            c.Distrito = (int)NumDistrito.Value;
            c.Manzana = (int)NumManzana.Value;
            c.Predio = (int)NumPredio.Value;
            return c;
        }
    }

    /// <summary>
    /// Direccion del predio; edificio y bloque solo se editan en los registros de propiedad horizontal.
    /// </summary>
    public class CtrlDireccion : CtrlGrupo
    {
        public ComboEnum<TipoVia> CmbTipoVia;
        public TextBox TxtNombreVia;
        public TextBox TxtNumero;
        public TextBox TxtZona;
        public TextBox TxtEdificio;
        public TextBox TxtBloque;

        public CtrlDireccion() : base("Direccion")
        {
            CmbTipoVia = FormUtil.Fila(Tabla, "Tipo de via:", new ComboEnum<TipoVia>());
            TxtNombreVia = FormUtil.Fila(Tabla, "Nombre de via:", FormUtil.Texto(false, false));
            TxtNumero = FormUtil.Fila(Tabla, "Numero:", FormUtil.Texto(false, false));
            TxtZona = FormUtil.Fila(Tabla, "Zona:", FormUtil.Texto(false, false));
            TxtEdificio = FormUtil.Fila(Tabla, "Edificio:", FormUtil.Texto(false, false));
            TxtBloque = FormUtil.Fila(Tabla, "Bloque:", FormUtil.Texto(false, false));
        }

        /// <summary>
        /// Edificio and Bloque are enabled only for the two horizontal-property record types; with
        /// any other tipo, the boxes still show the stored text but cannot be edited.
        /// </summary>
        public void SetDireccion(DireccionPredio d, TipoRegistroPredio tipo)
        {
            if (d == null) d = new DireccionPredio();
            CmbTipoVia.Valor = d.TipologiaVia;
            TxtNombreVia.Text = d.NombreVia;
            TxtNumero.Text = d.Numero;
            TxtZona.Text = d.Zona;
            TxtEdificio.Text = d.Edificio;
            TxtBloque.Text = d.Bloque;
            bool ph = tipo == TipoRegistroPredio.Propiedad_Horizontal || tipo == TipoRegistroPredio.Propiedad_Horizontal_Matriz;
            TxtEdificio.Enabled = ph;
            TxtBloque.Enabled = ph;
        }

        /// <summary>
        /// Reads every box, including a disabled Edificio or Bloque, so text loaded into them comes
        /// back unchanged apart from trimming.
        /// </summary>
        public DireccionPredio GetDireccion()
        {
            DireccionPredio d = new DireccionPredio();
            d.TipologiaVia = CmbTipoVia.Valor;
            d.NombreVia = TxtNombreVia.Text.Trim();
            d.Numero = TxtNumero.Text.Trim();
            d.Zona = TxtZona.Text.Trim();
            d.Edificio = TxtEdificio.Text.Trim();
            d.Bloque = TxtBloque.Text.Trim();
            return d;
        }
    }

    /// <summary>
    /// Propietarios: una fila por propietario; las filas sin nombre ni documento no se guardan.
    /// </summary>
    public class CtrlPropietarios : CtrlGrupo
    {
        public DataGridView GridPropietarios;

        public CtrlPropietarios() : base("Propietarios")
        {
            GridPropietarios = FormUtil.Fila(Tabla, null, Grilla("Nombre", "Documento"));
        }

        /// <summary>
        /// Clears the grid first, so a null list leaves it empty; each owner becomes one row, name
        /// first, then document.
        /// </summary>
        public void SetPropietarios(List<Propietario> propietarios)
        {
            GridPropietarios.Rows.Clear();
            if (propietarios == null) return;
            foreach (Propietario p in propietarios) GridPropietarios.Rows.Add(p.Nombre, p.Documento);
        }

        public List<Propietario> GetPropietarios()
        {
            List<Propietario> lista = new List<Propietario>();
            foreach (DataGridViewRow r in GridPropietarios.Rows)
            {
                // IsNewRow skips the blank row the grid keeps for adding. The ?? test skips a row
                // only when both name and document are null, so a row with only a document still
                // yields a Propietario whose Nombre is null.
                if (r.IsNewRow || (Celda(r, 0) ?? Celda(r, 1)) == null) continue;
                Propietario p = new Propietario();
                p.Nombre = Celda(r, 0);
                p.Documento = Celda(r, 1);
                lista.Add(p);
            }
            return lista;
        }
    }

    /// <summary>
    /// Testimonios de derecho propietario; la superficie vacia queda sin valor.
    /// </summary>
    public class CtrlDerechosPropietario : CtrlGrupo
    {
        public DataGridView GridDerechos;

        public CtrlDerechosPropietario() : base("Derecho propietario")
        {
            // Four text columns from Grilla come first, then a fifth Superficie column typed as
            // double, so the grid parses typed text as a number; GetDerechos relies on this order
            // when it reads cell index 4.
            GridDerechos = FormUtil.Fila(Tabla, null, Grilla("Notario", "Testimonio", "Fecha", "Matricula"));
            DataGridViewTextBoxColumn sup = new DataGridViewTextBoxColumn();
            sup.Name = "Superficie";
            sup.HeaderText = "Superficie";
            sup.ValueType = typeof(double);
            GridDerechos.Columns.Add(sup);
        }

        public void ClearItems()
        {
            GridDerechos.Rows.Clear();
        }

        /// <summary>
        /// Appends one row in column order Notario, Testimonio, Fecha, Matricula, Superficie;
        /// because it only appends, reloading needs ClearItems first, and d must not be null.
        /// </summary>
        public void AddDerechoPropietario(DerechoPropietario d)
        {
            GridDerechos.Rows.Add(d.Notario, d.NumeroTestimonio, d.Fecha, d.Matricula, d.Superficie);
        }

        public List<DerechoPropietario> GetDerechos()
        {
            List<DerechoPropietario> lista = new List<DerechoPropietario>();
            foreach (DataGridViewRow r in GridDerechos.Rows)
            {
                if (r.IsNewRow) continue;
                DerechoPropietario d = new DerechoPropietario();
                d.Notario = Celda(r, 0);
                d.NumeroTestimonio = Celda(r, 1);
                d.Fecha = Celda(r, 2);
                d.Matricula = Celda(r, 3);
                // Superficie is read raw instead of through Celda because it holds a number; it
                // stays null when the cell is empty.
                object s = r.Cells[4].Value;
                if (s != null && s != DBNull.Value) d.Superficie = Convert.ToDouble(s);
                // A row is kept when any of its five values is present; a row whose cells are all
                // empty is dropped.
                if (d.Notario != null || d.NumeroTestimonio != null || d.Fecha != null || d.Matricula != null || d.Superficie != null)
                    lista.Add(d);
            }
            return lista;
        }
    }

    public class CtrlServicios : CtrlGrupo
    {
        public CheckBox ChkAgua;
        public CheckBox ChkAlcantarillado;
        public CheckBox ChkEnergiaElectrica;
        public CheckBox ChkGas;
        public CheckBox ChkTelefono;

        /// <summary>
        /// The check boxes go straight into the two-column table, two per row in this order, with
        /// Telefono alone on the third row.
        /// </summary>
        public CtrlServicios() : base("Servicios")
        {
            ChkAgua = Casilla("Agua");
            ChkAlcantarillado = Casilla("Alcantarillado");
            ChkEnergiaElectrica = Casilla("Energia electrica");
            ChkGas = Casilla("Gas");
            ChkTelefono = Casilla("Telefono");
        }

        /// <summary>
        /// Adds an auto-sized check box to Tabla with no label, unlike FormUtil.Fila.
        /// </summary>
        private CheckBox Casilla(string texto)
        {
            CheckBox c = new CheckBox();
            c.Text = texto;
            c.AutoSize = true;
            Tabla.Controls.Add(c);
            return c;
        }

        public void SetValue(ServiciosPredio s)
        {
            // A null argument is replaced by a new ServiciosPredio, so the boxes take that
            // object's initial values.
            if (s == null) s = new ServiciosPredio();
            ChkAgua.Checked = s.Agua;
            ChkAlcantarillado.Checked = s.Alcantarillado;
            ChkEnergiaElectrica.Checked = s.EnergiaElectrica;
            ChkGas.Checked = s.Gas;
            ChkTelefono.Checked = s.Telefono;
        }

        public ServiciosPredio GetValue()
        {
            ServiciosPredio s = new ServiciosPredio();
            s.Agua = ChkAgua.Checked;
            s.Alcantarillado = ChkAlcantarillado.Checked;
            s.EnergiaElectrica = ChkEnergiaElectrica.Checked;
            s.Gas = ChkGas.Checked;
            s.Telefono = ChkTelefono.Checked;
            return s;
        }
    }
}
