/*
 * Edits the land-use parameters of a lot and shows a summary of the areas taken from the drawing.
 * Each number row except the surface row has a "..." button that raises ClickButtonAux with the
 * row's button name, so the owner can measure in the drawing and write the result back through the
 * setter properties. Picking a surface in the combo writes its value into the lot-area box, and
 * that box's ValueChanged rebuilds the summary through ActualizarDatos. SetParametrosLUSU keeps
 * the parameters object whose drawing areas are shown here and later copied by GetLUSUParamsObject
 * next to the edited values. A cartilla, set by property or loaded from XML, adds its norms to the
 * summary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Nombre del boton del formulario que pide medir un valor en el dibujo.
    /// </summary>
    public class ButtonClickEventArgs : EventArgs
    {
        public ButtonClickEventArgs(string buttonName)
        {
            ButtonName = buttonName;
        }

        /// <summary>
        /// Holds the Name that Fila gave the pressed button, for example "AreaLoteEdif" or
        /// "RetiroLat2".
        /// </summary>
        public string ButtonName { get; private set; }
    }

    /// <summary>
    /// Parametros de uso de suelo (LUSU): el lote, el frente, la via y los retiros se editan (o se
    /// miden en el dibujo con sus botones); las superficies del dibujo se muestran con los indices
    /// sobre el area de lote edificable y las normas de la cartilla.
    /// </summary>
    public class FrmParamsLUSU : Form
    {
        public ComboBox CmbSuperficie;
        public NumericUpDown NumAreaLote;
        public NumericUpDown NumFrenteLote;
        public NumericUpDown NumAnchoVia;
        public NumericUpDown NumRMEFrontal;
        public NumericUpDown NumRMEFondo;
        public NumericUpDown NumRMELateral1;
        public NumericUpDown NumRMELateral2;
        public TextBox TxtDatos;
        public Label LblCartilla;
        public Button btnCartilla;
        public Button btnRecalcular;
        public LinkLabel LnkCartillaPDF;
        public LinkLabel LnkMapaLUSU;
        public Button btnAceptar;
        public Button btnCancelar;

        /// <summary>Un boton de medir fue pulsado; sender es el formulario.</summary>
        public event EventHandler<ButtonClickEventArgs> ClickButtonAux;

        private TableLayoutPanel tabla;
        /// <summary>
        /// Starts as a new object so that the constructor's ActualizarDatos call and
        /// GetLUSUParamsObject have something to read before SetParametrosLUSU is called.
        /// </summary>
        private LUSUParams parametros = new LUSUParams();
        /// <summary>
        /// Drawing values kept for the "Valores del dibujo" button; while null that button stays
        /// hidden and ValoresDelDibujo does nothing.
        /// </summary>
        private LUSUParams initParams;
        private LUSUCartilla cartilla;

        public FrmParamsLUSU()
        {
            tabla = FormUtil.Dialogo(this, "Parámetros de Uso de Suelo (LUSU)", out btnAceptar, out btnCancelar);
            // Three columns: label, control and, for measurable rows, the "..." button.
            tabla.ColumnCount = 3;
            CmbSuperficie = new ComboBox();
            CmbSuperficie.DropDownStyle = ComboBoxStyle.DropDownList;
            CmbSuperficie.Width = 240;
            // Without a button name, Fila spans the combo over the control and button columns.
            Fila("Superficie del lote:", CmbSuperficie, null);
            NumAreaLote = Fila("Área lote edificable:", Numero(), "AreaLoteEdif");
            NumFrenteLote = Fila("Frente de lote:", Numero(), "FrenteMinLote");
            NumAnchoVia = Fila("Ancho de vía:", Numero(), "AnchoVia");
            NumRMEFrontal = Fila("Retiro frontal:", Numero(), "RetiroFrontal");
            NumRMEFondo = Fila("Retiro de fondo:", Numero(), "RetiroFondo");
            NumRMELateral1 = Fila("Retiro lateral 1:", Numero(), "RetiroLat1");
            NumRMELateral2 = Fila("Retiro lateral 2:", Numero(), "RetiroLat2");
            TxtDatos = FormUtil.Texto(true, true);
            TxtDatos.Size = new Size(420, 200);
            tabla.Controls.Add(TxtDatos);
            tabla.SetColumnSpan(TxtDatos, 3);
            LblCartilla = new Label();
            LblCartilla.AutoSize = true;
            btnCartilla = new Button();
            btnCartilla.Text = "Cargar...";
            btnCartilla.AutoSize = true;
            // Fila does not span labels, so btnCartilla, added next, fills the third cell of this
            // row.
            Fila("Cartilla:", LblCartilla, null);
            tabla.Controls.Add(btnCartilla);
            LnkCartillaPDF = Enlace("Cartilla LUSU (PDF)");
            LnkMapaLUSU = Enlace("Mapa LUSU");
            btnRecalcular = FormUtil.Boton(tabla, "Valores del dibujo", DialogResult.None);
            // Hidden until InitLUSUParams receives a non-null value.
            btnRecalcular.Visible = false;

            // The chosen surface goes through the clamping setter. The summary is refreshed by
            // NumAreaLote.ValueChanged, which fires only if the box value really changes.
            CmbSuperficie.SelectedIndexChanged += delegate
            {
                ItemLista it = CmbSuperficie.SelectedItem as ItemLista;
                if (it != null) AreaLoteEdificable = (double)it.Valor;
            };
            // Of the edited values, only the lot area takes part in the summary, since it is the
            // divisor of the indices.
            NumAreaLote.ValueChanged += delegate { ActualizarDatos(); };
            btnCartilla.Click += delegate
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "Cartilla LUSU (*.XML)|*.XML";
                dlg.Title = "Importar Cartilla LUSU XML";
                if (dlg.ShowDialog(this) == DialogResult.OK) CargarCartilla(dlg.FileName);
            };
            btnRecalcular.Click += delegate { ValoresDelDibujo(); };
            // First summary, built from the empty parameters and a zero lot area, so no indices
            // are shown yet.
            ActualizarDatos();
        }

        /// <summary>
        /// Adds a label and control row. With a button name it adds a "..." button in the third
        /// column whose click raises ClickButtonAux carrying that name. Otherwise it spans the
        /// control over two columns so the row still fills three cells. Labels are not spanned, so
        /// the caller can put its own control in the third cell.
        /// </summary>
        private T Fila<T>(string etiqueta, T control, string boton) where T : Control
        {
            FormUtil.Fila(tabla, etiqueta, control);
            if (boton != null)
            {
                Button b = FormUtil.Boton(tabla, "...", DialogResult.None);
                b.Name = boton;
                b.Click += delegate
                {
                    if (ClickButtonAux != null) ClickButtonAux(this, new ButtonClickEventArgs(boton));
                };
            }
            else if (!(control is Label))
            {
                tabla.SetColumnSpan(control, 2);
            }
            return control;
        }

        /// <summary>
        /// Two decimals and a maximum of 100,000,000; Poner clamps values to that maximum.
        /// </summary>
        private static NumericUpDown Numero()
        {
            NumericUpDown n = new CajaNumero();
            n.DecimalPlaces = 2;
            n.Maximum = 100000000;
            n.Width = 120;
            return n;
        }

        private LinkLabel Enlace(string texto)
        {
            LinkLabel l = new LinkLabel();
            l.Text = texto;
            l.AutoSize = true;
            // Opens whatever the Tag holds; the Tag is set through UrlCartillaPDF or UrlMapaLUSU.
            l.LinkClicked += delegate { Process.Start("explorer", (string)l.Tag); };
            tabla.Controls.Add(l);
            return l;
        }

        /// <summary>
        /// NumericUpDown rejects a Value outside its range, so the value is clamped into 0..Maximum
        /// before the decimal conversion. For example, -3.5 becomes 0 and 2e8 becomes 100000000.
        /// </summary>
        private static void Poner(NumericUpDown n, double valor)
        {
            n.Value = (decimal)Math.Max(0, Math.Min(valor, (double)n.Maximum));
        }

        /// <summary>
        /// These properties can only be set; callers read the results back from the boxes or from
        /// GetLUSUParamsObject.
        /// </summary>
        public double AreaLoteEdificable { set { Poner(NumAreaLote, value); } }
        public double FrenteLote { set { Poner(NumFrenteLote, value); } }
        public double AnchoVia { set { Poner(NumAnchoVia, value); } }
        public double RMEFrontal { set { Poner(NumRMEFrontal, value); } }
        public double RMEFondo { set { Poner(NumRMEFondo, value); } }
        public double RMELateral1 { set { Poner(NumRMELateral1, value); } }
        public double RMELateral2 { set { Poner(NumRMELateral2, value); } }

        public string UrlCartillaPDF { set { LnkCartillaPDF.Tag = value; } }
        public string UrlMapaLUSU { set { LnkMapaLUSU.Tag = value; } }

        /// <summary>Superficies del lote (descripcion, valor) para elegir el area de lote edificable.</summary>
        public void SetSuperficiesLote(Dictionary<string, double> superficies)
        {
            // Items are appended and never cleared, and each one shows "name: value" with two
            // decimals. ItemLista keeps the raw value, which the combo handler later writes to the
            // lot area.
            foreach (KeyValuePair<string, double> s in superficies)
                CmbSuperficie.Items.Add(new ItemLista(s.Value, s.Key + ": " + s.Value.ToString("N2")));
        }

        public void SetParametrosLUSU(LUSUParams prms)
        {
            // parametros is assigned before the boxes change. A lot-area change then fires
            // ActualizarDatos, which already reads the new areas. The final call covers the case
            // where the lot area did not change.
            parametros = prms;
            AreaLoteEdificable = prms.AreaLoteEdificable;
            FrenteLote = prms.FrenteLote;
            AnchoVia = prms.AnchoVia;
            RMEFrontal = prms.RMEFrontal;
            RMEFondo = prms.RMEFondo;
            RMELateral1 = prms.RMELateral1;
            RMELateral2 = prms.RMELateral2;
            ActualizarDatos();
        }

        /// <summary>Parametros recien calculados del dibujo; habilita "Valores del dibujo".</summary>
        public LUSUParams InitLUSUParams
        {
            set
            {
                initParams = value;
                // A null value hides the button again.
                btnRecalcular.Visible = value != null;
            }
        }

        /// <summary>Toma los valores del dibujo (InitLUSUParams) y conserva los retiros editados.</summary>
        private void ValoresDelDibujo()
        {
            if (initParams == null) return;
            // The setbacks are saved before SetParametrosLUSU overwrites the boxes with the
            // drawing values, and are restored afterwards. After the call, parametros refers to
            // initParams.
            decimal[] retiros = { NumRMEFrontal.Value, NumRMEFondo.Value, NumRMELateral1.Value, NumRMELateral2.Value };
            SetParametrosLUSU(initParams);
            NumRMEFrontal.Value = retiros[0];
            NumRMEFondo.Value = retiros[1];
            NumRMELateral1.Value = retiros[2];
            NumRMELateral2.Value = retiros[3];
        }

        public LUSUCartilla CartillaLUSU
        {
            get { return cartilla; }
            set
            {
                cartilla = value;
                // Refreshes both the label and the list of norms. Setting the cartilla through
                // this property leaves CartillaCambiada unchanged.
                ActualizarDatos();
            }
        }

        /// <summary>Verdadero si se cargo otra cartilla desde un archivo.</summary>
        public bool CartillaCambiada { get; private set; }

        /// <summary>Lee una cartilla XML; si no es valida se muestra el motivo y no cambia nada.</summary>
        private void CargarCartilla(string archivo)
        {
            StringBuilder msg = new StringBuilder();
            // ImportarCartilla returns null when it fails and writes the reason into msg. In that
            // case the current cartilla stays as it was.
            LUSUCartilla c = LUSUCartilla.ImportarCartilla(archivo, msg);
            if (c == null)
            {
                MessageBox.Show(this, msg.ToString(), "Cartilla LUSU", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            CartillaLUSU = c;
            // Only a successful load from a file sets this flag.
            CartillaCambiada = true;
        }

        /// <summary>Recalcula el resumen: superficies del dibujo, indices sobre el area del lote y normas de la cartilla.</summary>
        public void ActualizarDatos()
        {
            // The divisor is the lot area as edited in the box, not the value stored in
            // parametros.
            double ale = (double)NumAreaLote.Value;
            StringBuilder sb = new StringBuilder();
            Linea(sb, "Área máxima edificada (AME)", parametros.AreaMaxEdificada);
            Linea(sb, "Área total construida (ATC)", parametros.AreaTotalConstruida);
            Linea(sb, "Altura máxima de fachada (pisos)", parametros.AlturaMaxFachada);
            Linea(sb, "AMC torre", parametros.AMCTorre);
            Linea(sb, "AMC zócalo", parametros.AMCZocalo);
            Linea(sb, "AMC semisótano", parametros.AMCSemisotano);
            Linea(sb, "AMC sótano", parametros.AMCSotano);
            Linea(sb, "Área mínima verde", parametros.AreaMinVerde);
            Linea(sb, "Voladizo sobre vía", parametros.SupVoladizoVia);
            // Indices are computed only for a positive lot area, which avoids dividing by zero.
            // For example, AME 120, ATC 360, green 30 and ALE 200 give 0.60, 1.80 and 15.00.
            if (ale > 0)
            {
                Linea(sb, "Índice de ocupación (AME/ALE)", parametros.AreaMaxEdificada / ale);
                Linea(sb, "Índice de edificabilidad (ATC/ALE)", parametros.AreaTotalConstruida / ale);
                Linea(sb, "Área verde / ALE (%)", parametros.AreaMinVerde / ale * 100);
            }
            LblCartilla.Text = cartilla == null || cartilla.Cartilla == null ? "(sin cartilla)" : cartilla.Cartilla.patron;
            if (cartilla != null && cartilla.Cartilla != null)
            {
                sb.AppendLine("Normas de la cartilla '" + cartilla.Cartilla.patron + "':");
                // Each norm of the cartilla is listed with its name indented by two spaces.
                foreach (ParametroCartilla p in cartilla.Cartilla.parametro) Linea(sb, "  " + p.nombre, p.valor);
            }
            TxtDatos.Text = sb.ToString();
        }

        private static void Linea(StringBuilder sb, string texto, double valor)
        {
            // N2 uses the current culture, so the decimal and group separators follow the user's
            // settings.
            sb.AppendLine(texto + ": " + valor.ToString("N2"));
        }

        /// <summary>Los parametros con los valores editados; conserva los del dibujo, sus niveles y capas.</summary>
        public LUSUParams GetLUSUParamsObject()
        {
            // Editable fields come from the boxes. The drawing areas, Items and ListaCapas are
            // assigned from parametros, so the result carries whatever the last SetParametrosLUSU
            // or ValoresDelDibujo call supplied.
            LUSUParams p = new LUSUParams();
            p.AreaLoteEdificable = (double)NumAreaLote.Value;
            p.FrenteLote = (double)NumFrenteLote.Value;
            p.AnchoVia = (double)NumAnchoVia.Value;
            p.RMEFrontal = (double)NumRMEFrontal.Value;
            p.RMEFondo = (double)NumRMEFondo.Value;
            p.RMELateral1 = (double)NumRMELateral1.Value;
            p.RMELateral2 = (double)NumRMELateral2.Value;
            p.AreaMaxEdificada = parametros.AreaMaxEdificada;
            p.AreaTotalConstruida = parametros.AreaTotalConstruida;
            p.AlturaMaxFachada = parametros.AlturaMaxFachada;
            p.AMCTorre = parametros.AMCTorre;
            p.AMCZocalo = parametros.AMCZocalo;
            p.AMCSemisotano = parametros.AMCSemisotano;
            p.AMCSotano = parametros.AMCSotano;
            p.AreaMinVerde = parametros.AreaMinVerde;
            p.SupVoladizoVia = parametros.SupVoladizoVia;
            p.Items = parametros.Items;
            p.ListaCapas = parametros.ListaCapas;
            return p;
        }
    }
}
