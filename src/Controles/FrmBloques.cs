/*
 * Edits all the per-block tables of a predio at once, with one GridBloques per table spread over
 * three tabs. SetDatosConstruccion loads every table, sized by the predio's NumeroBloques.
 * UpdateDatosConstruccion writes the grids back into the same predio. FichaActual reads or selects
 * the tab that is shown.
 */
using System.Windows.Forms;
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Edita las tablas por bloque del predio: superficies por nivel (editables solo en modo
    /// manual) y niveles base; usos y destinos; depreciacion.
    /// </summary>
    public class FrmBloques : Form
    {
        public TabControl Fichas;
        public GridBloques GridSuperficies;
        public GridBloques GridNiveles;
        public GridBloques GridUsos;
        public GridBloques GridDestinos;
        public GridBloques GridDepreciacion;
        public Button btnAceptar;
        public Button btnCancelar;

        public FrmBloques()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Datos de Bloques Edificados", out btnAceptar, out btnCancelar);
            Fichas = FormUtil.Fila(t, null, new TabControl());
            Fichas.Size = new System.Drawing.Size(720, 440);
            TableLayoutPanel f = FormUtil.Ficha(Fichas, "Superficies y niveles");
            GridSuperficies = FormUtil.Fila(f, "Superficie por nivel:", new GridBloques());
            GridNiveles = FormUtil.Fila(f, "Niveles:", new GridBloques());
            f = FormUtil.Ficha(Fichas, "Usos y destinos");
            GridUsos = FormUtil.Fila(f, "Usos:", new GridBloques());
            GridDestinos = FormUtil.Fila(f, "Destinos:", new GridBloques());
            f = FormUtil.Ficha(Fichas, "Depreciacion");
            GridDepreciacion = FormUtil.Fila(f, "Depreciacion:", new GridBloques());
        }

        /// <summary>
        /// Zero-based index of the tab shown: 0 is superficies y niveles, 1 is usos y destinos, 2
        /// is depreciacion.
        /// </summary>
        public int FichaActual
        {
            get { return Fichas.SelectedIndex; }
            set { Fichas.SelectedIndex = value; }
        }

        public void SetDatosConstruccion(PredioCatastro predio)
        {
            // n sets the block count for every grid; the superficies grid passes true as the third
            // argument only in Manual mode.
            int n = predio.NumeroBloques;
            GridSuperficies.SetTabla(predio.SuperficieBloques, n, predio.EditarSupBloques == ModoEdicionSupBloques.Manual, false);
            GridNiveles.SetTabla(predio.NivelBaseBloques, n, true, false);
            GridUsos.SetTabla(predio.Usos, n, true, true);
            GridDestinos.SetTabla(predio.Destinos, n, true, true);
            GridDepreciacion.SetTabla(predio.Depreciacion, n, true, true);
        }

        public void UpdateDatosConstruccion(PredioCatastro predio)
        {
            // Follows the same rule as FrmBloqueSimple.GuardarDatos but across all blocks:
            // superficies and niveles are written only into existing tables, superficies only in
            // Manual mode, and the other three tables are replaced by the result of GuardarEn.
            if (predio.EditarSupBloques == ModoEdicionSupBloques.Manual && predio.SuperficieBloques != null)
                GridSuperficies.GuardarEn(predio.SuperficieBloques, null);
            if (predio.NivelBaseBloques != null)
                GridNiveles.GuardarEn(predio.NivelBaseBloques, null);
            predio.Usos = GridUsos.GuardarEn(predio.Usos, "USOS");
            predio.Destinos = GridDestinos.GuardarEn(predio.Destinos, "DESTINOS");
            predio.Depreciacion = GridDepreciacion.GuardarEn(predio.Depreciacion, "DEPRECIACION");
        }
    }
}
