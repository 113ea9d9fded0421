/*
 * Holds one per-level row of the surface table and computes its totals row and single-column
 * aggregates. Niveles drops every row flagged EsSubtotal, and every sum here passes through it. A
 * list ending in its TOTAL row therefore yields the same figures as one without it.
 * GetSuperficieAME sums only AreaRegular, and GetSuperficieVerde adds each row's slab and ground
 * green areas.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRIVINO.Catastro.Datos
{
    /// <summary>
    /// Fila por nivel de la relacion de superficies (AdminTerritorial.CalcularRelacionSuperficiesAME)
    /// </summary>
    [Serializable]
    public class ItemNivelPC
    {
        public string Descripcion { get; set; }
        public string Detalle { get; set; }
        public string IdPisos { get; set; }
        public double AreaRegular { get; set; }
        public double VoladizoSobreVia { get; set; }
        public double AreaComplemComun { get; set; }
        public double AreaNoComputable { get; set; }
        public double AreaVerdeLosa { get; set; }
        public double AreaVerdeTerreno { get; set; }
        public double ATCSuma { get; set; }
        public double AreaTotalConstruida { get; set; }
        /// <summary>
        /// Verdadero en la fila de totales; las sumas la omiten
        /// </summary>
        public bool EsSubtotal { get; set; }

        /// <summary>
        /// Deferred filter: each caller that enumerates it rescans the list. An empty list gives
        /// sums of 0.
        /// </summary>
        private static IEnumerable<ItemNivelPC> Niveles(List<ItemNivelPC> items)
        {
            return items.Where(i => !i.EsSubtotal);
        }

        /// <summary>
        /// Fila de totales de las filas de nivel
        /// </summary>
        public static ItemNivelPC SumarColumnas(List<ItemNivelPC> items)
        {
            // Filtered once into a list, so the eight column sums below do not each re-run the
            // subtotal filter.
            var n = Niveles(items).ToList();
            return new ItemNivelPC()
            {
                Descripcion = "TOTAL",
                Detalle = "",
                IdPisos = "",
                AreaRegular = n.Sum(i => i.AreaRegular),
                VoladizoSobreVia = n.Sum(i => i.VoladizoSobreVia),
                AreaComplemComun = n.Sum(i => i.AreaComplemComun),
                AreaNoComputable = n.Sum(i => i.AreaNoComputable),
                AreaVerdeLosa = n.Sum(i => i.AreaVerdeLosa),
                AreaVerdeTerreno = n.Sum(i => i.AreaVerdeTerreno),
                ATCSuma = n.Sum(i => i.ATCSuma),
                AreaTotalConstruida = n.Sum(i => i.AreaTotalConstruida),
                EsSubtotal = true
            };
        }

        /// <summary>
        /// Superficie computable edificada: suma del area regular
        /// </summary>
        public static double GetSuperficieAME(List<ItemNivelPC> items)
        {
            return Niveles(items).Sum(i => i.AreaRegular);
        }

        public static double GetAreaTotalConstruida(List<ItemNivelPC> items)
        {
            return Niveles(items).Sum(i => i.AreaTotalConstruida);
        }

        /// <summary>
        /// Area verde de losas y de terreno
        /// </summary>
        public static double GetSuperficieVerde(List<ItemNivelPC> items)
        {
            // Both green columns are added per row before summing. A row with 12.0 on slab and
            // 30.5 on ground contributes 42.5.
            return Niveles(items).Sum(i => i.AreaVerdeLosa + i.AreaVerdeTerreno);
        }

        public static double GetSuperficieVoladizo(List<ItemNivelPC> items)
        {
            return Niveles(items).Sum(i => i.VoladizoSobreVia);
        }
    }
}
