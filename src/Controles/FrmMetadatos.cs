/*
 * Grid editor for a string dictionary. SetValues adds one row per pair, the user edits the rows
 * freely, and SaveTo writes them back into a dictionary supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Edita los atributos (clave, valor) del predio; las filas sin clave no se guardan.
    /// </summary>
    public class FrmMetadatos : Form
    {
        public DataGridView GridAtributos;
        public Button btnAceptar;
        public Button btnCancelar;

        public FrmMetadatos()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Metadatos del Predio", out btnAceptar, out btnCancelar);
            GridAtributos = FormUtil.Fila(t, null, new DataGridView());
            GridAtributos.Size = new System.Drawing.Size(520, 320);
            GridAtributos.Columns.Add("Clave", "Clave");
            GridAtributos.Columns.Add("Valor", "Valor");
            GridAtributos.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        }

        public void SetValues(Dictionary<string, string> valores)
        {
            // Rows are appended without clearing, so calling this twice shows each pair twice.
            foreach (KeyValuePair<string, string> kv in valores) GridAtributos.Rows.Add(kv.Key, kv.Value);
        }

        public void SaveTo(Dictionary<string, string> valores)
        {
            foreach (DataGridViewRow r in GridAtributos.Rows)
            {
                // The grid's blank new row is skipped. Convert.ToString turns an empty cell into
                // "", and the key is trimmed, so blank keys are dropped.
                string clave = r.IsNewRow ? null : Convert.ToString(r.Cells[0].Value).Trim();
                // Assigning by key means a duplicate key keeps the value from its last row. Keys
                // deleted in the grid are never removed from valores, and values are stored
                // untrimmed.
                if (!string.IsNullOrEmpty(clave)) valores[clave] = Convert.ToString(r.Cells[1].Value);
            }
        }
    }
}
