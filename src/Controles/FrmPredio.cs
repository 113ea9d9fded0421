/*
 * Edits the data of a land parcel object. SetPredioCatastro keeps the object and loads it into the
 * controls. If DefaultFdrc was set beforehand, it then fills an empty address and empty services
 * from that default file. SaveDataTo writes the control values into whichever object it receives.
 * The road, front, depth and import buttons only raise events. Their handlers work on the drawing
 * and can then return measurements through SetFrente and SetFondo.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Datos del predio: codigo, direccion, propietarios, derecho propietario, servicios, frente,
    /// fondo, superficies corregidas y plano aprobado. Los botones de via, frente, fondo e
    /// importar solo avisan (eventos); quien abre el formulario hace el trabajo en el dibujo.
    /// </summary>
    public class FrmPredio : Form
    {
        /// <summary>
        /// Attribute keys: the approved-plan number and date are stored as parcel attributes, not
        /// as fields.
        /// </summary>
        public const string PLANO_NUMERO = "PLANO_CONSTRUC_NUMERO";
        public const string PLANO_FECHA = "PLANO_CONSTRUC_FECHA";

        public CtrlCodigoCatastral ControlCodigoCat;
        public CtrlDireccion ControlDireccion;
        public CtrlPropietarios ControlPropietarios;
        public CtrlDerechosPropietario ControlDerechosPropietario;
        public CtrlServicios ControlServicios;
        public NumericUpDown NumFrente;
        public NumericUpDown NumFondo;
        public TextBox TxtSupLevCorregida;
        public TextBox TxtSupUtilCorregida;
        public TextBox TxtPlanoAprobNumero;
        public TextBox TxtPlanoAprobFecha;
        public Button BtnVia;
        public Button BtnFrente;
        public Button BtnFondo;
        public Button BtnImportar;
        public Button btnAceptar;
        public Button btnCancelar;

        public event EventHandler ClickVia;
        public event EventHandler ClickFrente;
        public event EventHandler ClickFondo;
        public event EventHandler ClickImportar;

        private PredioCatastro predio;
        /// <summary>
        /// Path to the default data file; while null, CompletarConDefecto does nothing.
        /// </summary>
        private string defaultFdrc;

        public FrmPredio()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Datos del Predio", out btnAceptar, out btnCancelar);
            // The action buttons share one flow panel placed as a row at the top of the dialog.
            FlowLayoutPanel acciones = FormUtil.Fila(t, null, new FlowLayoutPanel());
            acciones.AutoSize = true;
            BtnVia = FormUtil.Boton(acciones, "Via del dibujo...", DialogResult.None);
            BtnFrente = FormUtil.Boton(acciones, "Medir frente...", DialogResult.None);
            BtnFondo = FormUtil.Boton(acciones, "Medir fondo...", DialogResult.None);
            BtnImportar = FormUtil.Boton(acciones, "Importar de matriz PH...", DialogResult.None);
            BtnVia.Click += delegate { if (ClickVia != null) ClickVia(this, EventArgs.Empty); };
            BtnFrente.Click += delegate { if (ClickFrente != null) ClickFrente(this, EventArgs.Empty); };
            BtnFondo.Click += delegate { if (ClickFondo != null) ClickFondo(this, EventArgs.Empty); };
            BtnImportar.Click += delegate { if (ClickImportar != null) ClickImportar(this, EventArgs.Empty); };

            // The left table holds label and control pairs; the right panel stacks services,
            // owners and rights from top to bottom.
            TableLayoutPanel izq = new TableLayoutPanel();
            izq.ColumnCount = 2;
            izq.AutoSize = true;
            FlowLayoutPanel der = new FlowLayoutPanel();
            der.FlowDirection = FlowDirection.TopDown;
            der.WrapContents = false;
            der.AutoSize = true;
            t.Controls.Add(izq);
            t.Controls.Add(der);

            ControlCodigoCat = FormUtil.Fila(izq, null, new CtrlCodigoCatastral());
            ControlDireccion = FormUtil.Fila(izq, null, new CtrlDireccion());
            NumFrente = FormUtil.Fila(izq, "Frente (m):", Metros());
            NumFondo = FormUtil.Fila(izq, "Fondo (m):", Metros());
            TxtSupLevCorregida = FormUtil.Fila(izq, "Sup. lev. corregida:", FormUtil.Texto(false, false));
            TxtSupUtilCorregida = FormUtil.Fila(izq, "Sup. util corregida:", FormUtil.Texto(false, false));
            TxtPlanoAprobNumero = FormUtil.Fila(izq, "Plano aprobado, numero:", FormUtil.Texto(false, false));
            TxtPlanoAprobFecha = FormUtil.Fila(izq, "Plano aprobado, fecha:", FormUtil.Texto(false, false));
            ControlServicios = new CtrlServicios();
            ControlPropietarios = new CtrlPropietarios();
            ControlDerechosPropietario = new CtrlDerechosPropietario();
            der.Controls.Add(ControlServicios);
            der.Controls.Add(ControlPropietarios);
            der.Controls.Add(ControlDerechosPropietario);
        }

        private static NumericUpDown Metros()
        {
            // Range 0 to 1,000,000 through FormUtil.Numero, with two decimals.
            NumericUpDown n = FormUtil.Numero(0, 1000000);
            n.DecimalPlaces = 2;
            return n;
        }

        /// <summary>
        /// El predio que se muestra; los cambios hechos directamente en el (p.ej. Depreciacion) se conservan.
        /// </summary>
        public PredioCatastro Predio
        {
            get { return predio; }
        }

        /// <summary>
        /// Archivo de datos por defecto del usuario (o null): su direccion y servicios llenan los
        /// del predio que estan vacios.
        /// </summary>
        public string DefaultFdrc
        {
            set { defaultFdrc = value; }
        }

        public void SetFrente(double frente)
        {
            // Rounds to the two shown decimals. The value is not clamped, so it must already lie
            // within the box range or NumericUpDown throws.
            NumFrente.Value = (decimal)Math.Round(frente, 2);
        }

        public void SetFondo(double fondo)
        {
            NumFondo.Value = (decimal)Math.Round(fondo, 2);
        }

        public void SetPredioCatastro(PredioCatastro pred)
        {
            // The object is stored first because CompletarConDefecto reads its TipoRegistro.
            predio = pred;
            ControlCodigoCat.SetCodigoCatastral(pred.CodigoCatastral);
            ControlDireccion.SetDireccion(pred.Direccion, pred.TipoRegistro);
            ControlPropietarios.SetPropietarios(pred.Propietarios);
            if (pred.ListaDerechoProp != null)
                foreach (DerechoPropietario d in pred.ListaDerechoProp) ControlDerechosPropietario.AddDerechoPropietario(d);
            ControlServicios.SetValue(pred.Servicios);
            SetFrente(pred.Frente);
            SetFondo(pred.Fondo);
            // A missing corrected surface shows as blank; Superficie turns a blank box back into
            // null when saving.
            TxtSupLevCorregida.Text = pred.SuperficieLevCorregida.HasValue ? pred.SuperficieLevCorregida.Value.ToString() : "";
            TxtSupUtilCorregida.Text = pred.SuperficieUtilCorregida.HasValue ? pred.SuperficieUtilCorregida.Value.ToString() : "";
            TxtPlanoAprobNumero.Text = pred.GetAttribute(PLANO_NUMERO) ?? "";
            TxtPlanoAprobFecha.Text = pred.GetAttribute(PLANO_FECHA) ?? "";
            CompletarConDefecto();
        }

        private void CompletarConDefecto()
        {
            if (defaultFdrc == null) return;
            PredioCatastro def = PredioCatastro.FromFile(defaultFdrc);
            // The default file is read on every call. Its address is used only if the road name is
            // blank.
            if (ControlDireccion.TxtNombreVia.Text.Trim().Length == 0 && def.Direccion != null)
                ControlDireccion.SetDireccion(def.Direccion, predio.TipoRegistro);
            ServiciosPredio s = ControlServicios.GetValue();
            // Default services are applied only if none of the five service flags is set.
            if (!(s.Agua || s.Alcantarillado || s.EnergiaElectrica || s.Gas || s.Telefono) && def.Servicios != null)
                ControlServicios.SetValue(def.Servicios);
        }

        private static double? Superficie(TextBox txt)
        {
            double v;
            // Parsed with the current culture, the same culture that ToString used when the box
            // was filled. Blank or unreadable text gives null rather than zero.
            return double.TryParse(txt.Text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out v) ? (double?)v : null;
        }

        private static void Atributo(PredioCatastro pred, string clave, TextBox txt)
        {
            // Trimmed text is stored; a blank box removes the key, so no empty attribute stays
            // behind.
            if (txt.Text.Trim().Length > 0)
                pred.SetAttribute(clave, txt.Text.Trim());
            else
                pred.Attributos.Remove(clave);
        }

        public void SaveDataTo(PredioCatastro pred)
        {
            // Writes into the object it is given, which need not be the one held in Predio.
            pred.CodigoCatastral = ControlCodigoCat.GetCodigoCatastral();
            pred.Direccion = ControlDireccion.GetDireccion();
            pred.Propietarios = ControlPropietarios.GetPropietarios();
            pred.ListaDerechoProp = ControlDerechosPropietario.GetDerechos();
            pred.Servicios = ControlServicios.GetValue();
            pred.Frente = (double)NumFrente.Value;
            pred.Fondo = (double)NumFondo.Value;
            pred.SuperficieLevCorregida = Superficie(TxtSupLevCorregida);
            pred.SuperficieUtilCorregida = Superficie(TxtSupUtilCorregida);
            Atributo(pred, PLANO_NUMERO, TxtPlanoAprobNumero);
            Atributo(pred, PLANO_FECHA, TxtPlanoAprobFecha);
        }
    }
}
