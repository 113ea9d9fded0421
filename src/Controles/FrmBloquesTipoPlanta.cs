/*
 * Shows one grid of a BloqueCollection with only the Aceptar button exposed; the Cancelar button
 * that FormUtil.Dialogo creates stays in a local variable.
 */
using System.Windows.Forms;
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Muestra (solo lectura) las superficies por tipo de planta de cada bloque.
    /// </summary>
    public class FrmBloquesTipoPlanta : Form
    {
        public GridBloques GridTipoPlanta;
        public Button btnAceptar;

        public FrmBloquesTipoPlanta()
        {
            Button cancelar;
            TableLayoutPanel t = FormUtil.Dialogo(this, "Superficies por Tipo de Planta", out btnAceptar, out cancelar);
            GridTipoPlanta = FormUtil.Fila(t, null, new GridBloques());
            GridTipoPlanta.Size = new System.Drawing.Size(640, 320);
        }

        public void SetItemsCollection(BloqueCollection tabla)
        {
            // The block count comes from the table itself, and both flags are false, unlike in the
            // editable grids; tabla must not be null.
            GridTipoPlanta.SetTabla(tabla, tabla.NumeroBloques, false, false);
        }
    }
}
