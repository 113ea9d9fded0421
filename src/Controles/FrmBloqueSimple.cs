/*
 * Edits one block's column of the predio's per-block tables, using one GridValores per table
 * across three tabs. SetDatosConstruccion stores the block index and loads each table for that
 * block. GuardarDatos writes the grids back into the predio using that index and the predio's
 * block count, so it must follow SetDatosConstruccion.
 */
using System.Windows.Forms;
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Edita los valores de un bloque en las tablas por bloque del predio.
    /// </summary>
    public class FrmBloqueSimple : Form
    {
        public GridValores GridSuperficies;
        public GridValores GridNiveles;
        public GridValores GridUsos;
        public GridValores GridDestinos;
        public GridValores GridDepreciacion;
        public Button btnAceptar;
        public Button btnCancelar;
        /// <summary>
        /// Zero-based index of the block being edited; it stays 0 until SetDatosConstruccion runs.
        /// </summary>
        private int indice;

        public FrmBloqueSimple()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Datos del Bloque", out btnAceptar, out btnCancelar);
            TabControl fichas = FormUtil.Fila(t, null, new TabControl());
            fichas.Size = new System.Drawing.Size(520, 400);
            TableLayoutPanel f = FormUtil.Ficha(fichas, "Superficies y niveles");
            GridSuperficies = FormUtil.Fila(f, "Superficie por nivel:", new GridValores());
            GridNiveles = FormUtil.Fila(f, "Niveles:", new GridValores());
            f = FormUtil.Ficha(fichas, "Usos y destinos");
            GridUsos = FormUtil.Fila(f, "Usos:", new GridValores());
            GridDestinos = FormUtil.Fila(f, "Destinos:", new GridValores());
            f = FormUtil.Ficha(fichas, "Depreciacion");
            GridDepreciacion = FormUtil.Fila(f, "Depreciacion:", new GridValores());
        }

        /// <summary>
        /// Muestra el bloque de indice base 0 (el bloque 1 es el indice 0).
        /// </summary>
        public void SetDatosConstruccion(PredioCatastro predio, int indiceBloque)
        {
            indice = indiceBloque;
            // The title shows the one-based number; for example, index 2 gives "Datos del Bloque
            // 3".
            Text = "Datos del Bloque " + (indiceBloque + 1);
            // Superficies pass true as the third argument only in Manual mode; usos, destinos and
            // depreciacion pass true as the fourth argument, unlike superficies and niveles.
            GridSuperficies.SetValores(predio.SuperficieBloques, indice, predio.EditarSupBloques == ModoEdicionSupBloques.Manual, false);
            GridNiveles.SetValores(predio.NivelBaseBloques, indice, true, false);
            GridUsos.SetValores(predio.Usos, indice, true, true);
            GridDestinos.SetValores(predio.Destinos, indice, true, true);
            GridDepreciacion.SetValores(predio.Depreciacion, indice, true, true);
        }

        public void GuardarDatos(PredioCatastro predio)
        {
            int n = predio.NumeroBloques;
            // Superficies and niveles are written only into tables that already exist, and
            // superficies only in Manual mode. Usos, destinos and depreciacion are replaced by
            // whatever GuardarEn returns for the named table.
            if (predio.EditarSupBloques == ModoEdicionSupBloques.Manual && predio.SuperficieBloques != null)
                GridSuperficies.GuardarEn(predio.SuperficieBloques, null, indice, n);
            if (predio.NivelBaseBloques != null)
                GridNiveles.GuardarEn(predio.NivelBaseBloques, null, indice, n);
            predio.Usos = GridUsos.GuardarEn(predio.Usos, "USOS", indice, n);
            predio.Destinos = GridDestinos.GuardarEn(predio.Destinos, "DESTINOS", indice, n);
            predio.Depreciacion = GridDepreciacion.GuardarEn(predio.Depreciacion, "DEPRECIACION", indice, n);
        }
    }
}
