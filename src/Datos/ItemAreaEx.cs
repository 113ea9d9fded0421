/*
 * Holds one row of excess-area surfaces (setbacks, AMF surface and overhang over the street) and
 * builds the totals row for a list of such rows. Every column sum goes through Sumar, which skips
 * rows flagged EsSubtotal. A list that already contains its TOTAL row can therefore be summed
 * again without counting that row twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRIVINO.Catastro.Datos
{
    /// <summary>
    /// Fila por capa "_X" de las areas excedentes (AdminTerritorial.CalcularAreasExcedentes)
    /// </summary>
    [Serializable]
    public class ItemAreaEx
    {
        public string Descripcion { get; set; }
        public string Detalle { get; set; }
        public double RetiroFrontal { get; set; }
        public double RetiroFondo { get; set; }
        public double RetiroLateral1 { get; set; }
        public double RetiroLateral2 { get; set; }
        public double SuperficieAMF { get; set; }
        public double SupVoladizoVia { get; set; }
        /// <summary>
        /// Verdadero en la fila de totales; las sumas la omiten
        /// </summary>
        public bool EsSubtotal { get; set; }

        /// <summary>
        /// Shared filter-and-sum behind every column total. An empty list, or one holding only
        /// subtotal rows, sums to 0.
        /// </summary>
        private static double Sumar(List<ItemAreaEx> items, Func<ItemAreaEx, double> columna)
        {
            return items.Where(i => !i.EsSubtotal).Sum(columna);
        }

        /// <summary>
        /// Fila de totales de las filas de capa
        /// </summary>
        public static ItemAreaEx SumarColumnas(List<ItemAreaEx> items)
        {
            // The returned row is itself marked EsSubtotal, so appending it to items and
            // recomputing gives the same values: rows of 2.5 and 1.0 plus a TOTAL of 3.5 still
            // total 3.5.
            return new ItemAreaEx()
            {
                Descripcion = "TOTAL",
                Detalle = "",
                RetiroFrontal = SumarRetiroFrontal(items),
                RetiroFondo = SumarRetiroFondo(items),
                RetiroLateral1 = SumarRetiroLateral1(items),
                RetiroLateral2 = SumarRetiroLateral2(items),
                SuperficieAMF = SumarSupAMF(items),
                SupVoladizoVia = SumarSupVoladizoVia(items),
                EsSubtotal = true
            };
        }

        public static double SumarRetiroFrontal(List<ItemAreaEx> items) { return Sumar(items, i => i.RetiroFrontal); }
        public static double SumarRetiroFondo(List<ItemAreaEx> items) { return Sumar(items, i => i.RetiroFondo); }
        public static double SumarRetiroLateral1(List<ItemAreaEx> items) { return Sumar(items, i => i.RetiroLateral1); }
        public static double SumarRetiroLateral2(List<ItemAreaEx> items) { return Sumar(items, i => i.RetiroLateral2); }
        public static double SumarSupAMF(List<ItemAreaEx> items) { return Sumar(items, i => i.SuperficieAMF); }
        public static double SumarSupVoladizoVia(List<ItemAreaEx> items) { return Sumar(items, i => i.SupVoladizoVia); }
    }
}
