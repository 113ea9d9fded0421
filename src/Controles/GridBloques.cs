using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Grilla de una tabla por bloques: columna "Descripcion" y una columna por bloque "B1".."Bn".
    /// </summary>
    public class GridBloques : DataGridView
    {
        public GridBloques()
        {
            RowHeadersVisible = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            Size = new System.Drawing.Size(560, 180);
        }

        /// <summary>
        /// Muestra la tabla (null = vacia). Con filasLibres el usuario agrega, renombra y quita filas.
        /// </summary>
        public void SetTabla(BloqueCollection tabla, int nroBloques, bool editable, bool filasLibres)
        {
            Columns.Add("Descripcion", "Descripcion");
            for (int b = 1; b <= nroBloques; b++)
            {
                DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
                col.Name = "B" + b;
                col.HeaderText = "B" + b;
                col.ValueType = typeof(decimal);
                Columns.Add(col);
            }
            ReadOnly = !editable;
            AllowUserToAddRows = editable && filasLibres;
            AllowUserToDeleteRows = editable && filasLibres;
            Columns[0].ReadOnly = !(editable && filasLibres);
            if (tabla == null) return;
            foreach (ItemBloques item in tabla)
            {
                object[] fila = new object[nroBloques + 1];
                fila[0] = item.Descripcion;
                for (int i = 0; i < nroBloques; i++) fila[i + 1] = i < item.Valores.Length ? item[i] : 0m;
                Rows.Add(fila);
            }
        }

        /// <summary>
        /// Escribe las filas de la grilla en la tabla (o en una nueva si es null) y la devuelve; las
        /// filas que ya existian conservan sus atributos y las que se quitaron se eliminan.
        /// </summary>
        public BloqueCollection GuardarEn(BloqueCollection tabla, string nombre)
        {
            int n = Columns.Count - 1;
            if (tabla == null) tabla = new BloqueCollection(nombre, n);
            tabla.NumeroBloques = n;
            List<ItemBloques> items = new List<ItemBloques>();
            foreach (DataGridViewRow r in Rows)
            {
                string desc = r.IsNewRow ? null : Convert.ToString(r.Cells[0].Value).Trim();
                if (string.IsNullOrEmpty(desc)) continue;
                ItemBloques item = tabla.GetByDescription(desc) ?? new ItemBloques(desc, n);
                for (int i = 0; i < n; i++) item[i] = ValorCelda(r.Cells[i + 1]);
                items.Add(item);
            }
            tabla.Items = items;
            return tabla;
        }

        internal static decimal ValorCelda(DataGridViewCell celda)
        {
            return celda.Value == null || celda.Value == DBNull.Value ? 0m : Convert.ToDecimal(celda.Value);
        }
    }

    /// <summary>
    /// Grilla de los valores de un solo bloque: "Descripcion" y "Valor" por fila de la tabla.
    /// </summary>
    public class GridValores : DataGridView
    {
        public GridValores()
        {
            RowHeadersVisible = false;
            Size = new System.Drawing.Size(360, 150);
            Columns.Add("Descripcion", "Descripcion");
            DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
            col.Name = "Valor";
            col.HeaderText = "Valor";
            col.ValueType = typeof(decimal);
            Columns.Add(col);
        }

        /// <summary>
        /// Muestra la columna indiceBloque de la tabla; con filasLibres se pueden agregar filas.
        /// </summary>
        public void SetValores(BloqueCollection tabla, int indiceBloque, bool editable, bool filasLibres)
        {
            ReadOnly = !editable;
            AllowUserToAddRows = editable && filasLibres;
            AllowUserToDeleteRows = false;
            Columns[0].ReadOnly = !(editable && filasLibres);
            if (tabla == null) return;
            foreach (ItemBloques item in tabla)
            {
                int i = Rows.Add(item.Descripcion, indiceBloque < item.Valores.Length ? item[indiceBloque] : 0m);
                Rows[i].Cells[0].ReadOnly = true; // las filas de la tabla no se renombran aqui
            }
        }

        /// <summary>
        /// Escribe los valores en la columna indiceBloque de la tabla (nueva si es null, con
        /// nroBloques columnas); las filas agregadas se crean en la tabla.
        /// </summary>
        public BloqueCollection GuardarEn(BloqueCollection tabla, string nombre, int indiceBloque, int nroBloques)
        {
            if (tabla == null) tabla = new BloqueCollection(nombre, nroBloques);
            if (tabla.NumeroBloques < nroBloques) tabla.NumeroBloques = nroBloques;
            Dictionary<string, decimal> valores = new Dictionary<string, decimal>();
            foreach (DataGridViewRow r in Rows)
            {
                string desc = r.IsNewRow ? null : Convert.ToString(r.Cells[0].Value).Trim();
                if (!string.IsNullOrEmpty(desc)) valores[desc] = GridBloques.ValorCelda(r.Cells[1]);
            }
            tabla.ActualizarBloque(indiceBloque, valores, true);
            return tabla;
        }
    }
}
