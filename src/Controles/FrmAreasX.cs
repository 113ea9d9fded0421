/*
 * Edits the six surplus-area sums of a predio. Each sum has an editable box beside a label with
 * the value computed from the drawing, and the dialog also shows a read-only per-layer grid and
 * the LUSU text. SetData loads the stored object into the boxes. InitObjAreaEx fills the reference
 * labels and, once set, supplies the detail that is both shown and returned. GetAreaExObject joins
 * the edited sums, that detail and the stored ListaCapas into a new object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Superficies de areas excedentes: las sumas que se guardan (editables), junto a las
    /// calculadas del dibujo como referencia, el detalle por capa y la norma LUSU del predio.
    /// </summary>
    public class FrmAreasX : Form
    {
        public NumericUpDown NumRetiroFrontal;
        public NumericUpDown NumRetiroFondo;
        public NumericUpDown NumRetiroLateral1;
        public NumericUpDown NumRetiroLateral2;
        public NumericUpDown NumSupAMF;
        public NumericUpDown NumVoladizoVia;
        public DataGridView GridDetalle;
        public TextBox TxtLUSU;
        public Button btnAceptar;
        public Button btnCancelar;
        /// <summary>
        /// Labels of the Calculado column, indexed in the order of the Suma calls and of Sumas:
        /// frontal, fondo, lateral 1, lateral 2, AMF, volado.
        /// </summary>
        private Label[] referencias = new Label[6];
        /// <summary>
        /// Object passed to SetData; it supplies the detail only while no computed object is set,
        /// and it is the source of the ListaCapas copied into the result.
        /// </summary>
        private AreasExcedentes datos;
        private AreasExcedentes calculadas;

        public FrmAreasX()
        {
            TableLayoutPanel d = FormUtil.Dialogo(this, "Superficies Excedentes", out btnAceptar, out btnCancelar);
            // A nested three-column table (label, value, calculated value) placed in an unlabelled
            // row of the dialog table.
            TableLayoutPanel t = FormUtil.Fila(d, null, new TableLayoutPanel());
            t.ColumnCount = 3;
            t.AutoSize = true;
            // An empty corner cell, so that the Valor and Calculado headers sit over the second
            // and third columns.
            t.Controls.Add(new Label());
            t.Controls.Add(Etiqueta("Valor"));
            t.Controls.Add(Etiqueta("Calculado"));
            NumRetiroFrontal = Suma(t, "Retiro frontal:", 0);
            NumRetiroFondo = Suma(t, "Retiro de fondo:", 1);
            NumRetiroLateral1 = Suma(t, "Retiro lateral 1:", 2);
            NumRetiroLateral2 = Suma(t, "Retiro lateral 2:", 3);
            NumSupAMF = Suma(t, "Area mayor fondo:", 4);
            NumVoladizoVia = Suma(t, "Volado sobre via:", 5);
            GridDetalle = new DataGridView();
            GridDetalle.ReadOnly = true;
            GridDetalle.AllowUserToAddRows = false;
            GridDetalle.RowHeadersVisible = false;
            GridDetalle.Size = new System.Drawing.Size(640, 160);
            foreach (string c in new[] { "Capa", "Detalle", "Ret. frontal", "Ret. fondo", "Ret. lateral 1", "Ret. lateral 2", "AMF", "Volado via" })
                GridDetalle.Columns.Add(c, c);
            FormUtil.Fila(d, null, GridDetalle);
            TxtLUSU = FormUtil.Fila(d, null, FormUtil.Texto(true, true));
            TxtLUSU.Size = new System.Drawing.Size(640, 90);
        }

        private static Label Etiqueta(string texto)
        {
            Label l = new Label();
            l.Text = texto;
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Left;
            return l;
        }

        private NumericUpDown Suma(TableLayoutPanel t, string etiqueta, int i)
        {
            // The range is ±10,000,000 with two decimals; SetData throws
            // ArgumentOutOfRangeException for a stored sum outside it.
            NumericUpDown n = FormUtil.Numero(-10000000, 10000000);
            n.DecimalPlaces = 2;
            n.Width = 120;
            // Adds the label, the box and the reference label in that order, which fills exactly
            // one row of the three-column table.
            referencias[i] = Etiqueta("");
            t.Controls.Add(Etiqueta(etiqueta));
            t.Controls.Add(n);
            t.Controls.Add(referencias[i]);
            return n;
        }

        private static decimal Dec(double v)
        {
            // Rounds to two places before converting; for example, 3.14159 gives 3.14. A NaN or
            // infinite value makes the conversion to decimal throw OverflowException.
            return (decimal)Math.Round(v, 2);
        }

        private static double[] Sumas(AreasExcedentes a)
        {
            // The order must match the nums array in SetData and the indices of referencias.
            return new[] { a.SumRetiroFrontal, a.SumRetiroFondo, a.SumRetiroLateral1, a.SumRetiroLateral2, a.SumSupeficieAMF, a.SumVoladizoVia };
        }

        /// <summary>
        /// Valores que se editan; sin InitObjAreaEx su detalle es tambien el que se muestra.
        /// </summary>
        public void SetData(AreasExcedentes areas)
        {
            // Keeps the object for Detalle and GetAreaExObject; each box shows its sum rounded to
            // two places.
            datos = areas;
            NumericUpDown[] nums = { NumRetiroFrontal, NumRetiroFondo, NumRetiroLateral1, NumRetiroLateral2, NumSupAMF, NumVoladizoVia };
            double[] s = Sumas(areas);
            for (int i = 0; i < nums.Length; i++) nums[i].Value = Dec(s[i]);
            MostrarDetalle();
        }

        /// <summary>
        /// Sumas y detalle recien calculados del dibujo: se muestran como referencia y su detalle
        /// es el que se guarda.
        /// </summary>
        public AreasExcedentes InitObjAreaEx
        {
            set
            {
                // Once the computed object is set, its Items become the detail, whether SetData
                // ran before or after. The labels use thousands grouping; for example, 1234.5
                // shows as 1,234.50 under a culture with comma grouping.
                calculadas = value;
                double[] s = Sumas(value);
                for (int i = 0; i < s.Length; i++) referencias[i].Text = Dec(s[i]).ToString("#,##0.00");
                MostrarDetalle();
            }
        }

        private List<ItemAreaEx> Detalle
        {
            // The computed detail takes priority over the stored one; the result is null when
            // neither object has been given.
            get { return calculadas != null ? calculadas.Items : datos != null ? datos.Items : null; }
        }

        private void MostrarDetalle()
        {
            // Cleared before refilling, so SetData and InitObjAreaEx can both call this without
            // duplicating rows.
            GridDetalle.Rows.Clear();
            if (Detalle == null) return;
            // The Capa column shows Descripcion, and every amount is rounded the same way as in
            // the boxes.
            foreach (ItemAreaEx it in Detalle)
                GridDetalle.Rows.Add(it.Descripcion, it.Detalle, Dec(it.RetiroFrontal), Dec(it.RetiroFondo), Dec(it.RetiroLateral1),
                    Dec(it.RetiroLateral2), Dec(it.SuperficieAMF), Dec(it.SupVoladizoVia));
        }

        /// <summary>
        /// Muestra la norma de referencia: parametros LUSU del predio y la cartilla (ambos pueden ser null).
        /// </summary>
        public void UpdateLUSUParams(LUSUParams parametros, LUSUCartilla cartilla)
        {
            StringBuilder sb = new StringBuilder();
            // Cartilla lines come first, then the predio parameters; numbers use the format 0.00
            // under the current culture.
            if (cartilla != null && cartilla.Cartilla != null)
            {
                sb.AppendLine("Cartilla LUSU, patron: " + cartilla.Cartilla.patron);
                foreach (ParametroCartilla p in cartilla.Cartilla.parametro)
                    sb.AppendLine("  " + p.nombre + " = " + p.valor.ToString("0.00"));
            }
            if (parametros != null)
            {
                sb.AppendLine("Frente del lote: " + parametros.FrenteLote.ToString("0.00") + ", ancho de via: " + parametros.AnchoVia.ToString("0.00"));
                sb.AppendLine("Volado sobre via (LUSU): " + parametros.SupVoladizoVia.ToString("0.00"));
            }
            // When neither argument produces any text, a fixed message fills the box instead.
            TxtLUSU.Text = sb.Length > 0 ? sb.ToString() : "Sin parametros LUSU.";
        }

        public AreasExcedentes GetAreaExObject()
        {
            AreasExcedentes res = new AreasExcedentes();
            // The sums come from the boxes, so the user's edits are returned, not the computed
            // values.
            res.SumRetiroFrontal = (double)NumRetiroFrontal.Value;
            res.SumRetiroFondo = (double)NumRetiroFondo.Value;
            res.SumRetiroLateral1 = (double)NumRetiroLateral1.Value;
            res.SumRetiroLateral2 = (double)NumRetiroLateral2.Value;
            res.SumSupeficieAMF = (double)NumSupAMF.Value;
            res.SumVoladizoVia = (double)NumVoladizoVia.Value;
            // The detail is copied into a new list holding the same items; the field keeps its
            // initial value when there is no detail.
            if (Detalle != null) res.Items = new List<ItemAreaEx>(Detalle);
            // ListaCapas comes only from the object given to SetData, never from the computed one.
            if (datos != null) res.ListaCapas = datos.ListaCapas;
            return res;
        }
    }
}
