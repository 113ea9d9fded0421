/*
 * Tables of values per building block, and the blocks themselves. BloqueEdificado keeps one
 * CapaPlanta per level and finds one by the level that CapaDibujo.NivelCapa reads from its layer
 * name. BloqueCollection holds rows (ItemBloques), each a decimal array with one column per block.
 * The collection fits every row it adds to its block count, and pads or cuts all rows when
 * NumeroBloques changes. Columns are read by zero-based index, or by name "B1".."Bn" through
 * ItemBloques. Both attribute dictionaries are hidden from XmlSerializer and written through
 * AttributosXml arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BRIVINO.Catastro.Geometria;

namespace BRIVINO.Catastro.Datos
{
    /// <summary>Bloque edificado: sus plantas (una capa por nivel) y su nivel base.</summary>
    [Serializable]
    public class BloqueEdificado
    {
        public BloqueEdificado()
        {
            Plantas = new List<CapaPlanta>();
        }

        public BloqueEdificado(int numero) : this()
        {
            Numero = numero;
        }

        public int Numero { get; set; }
        public decimal NivelBase { get; set; }
        public List<CapaPlanta> Plantas { get; set; }

        /// <summary>
        /// Returns the first planta whose layer name parses to nivel, or null if none does.
        /// NivelCapa gives 0 to the lote and to any name outside the C_NIVEL pattern, so nivel 0
        /// returns the first such planta. "C_NIVEL_S_002" matches -2.
        /// </summary>
        public CapaPlanta BuscarPorNivel(int nivel)
        {
            return Plantas.FirstOrDefault(p => CapaDibujo.NivelCapa(p.LayerName) == nivel);
        }
    }

    /// <summary>
    /// Tabla por bloques: filas (ItemBloques) con una columna por bloque, "B1".."Bn".
    /// </summary>
    [Serializable]
    public class BloqueCollection
    {
        public const string NIVEL_BASE = "NIVEL BASE";

        /// <summary>
        /// The constructor sets this field directly, bypassing the property; there are no rows yet
        /// to resize.
        /// </summary>
        private int numeroBloques;

        public BloqueCollection()
        {
            Items = new List<ItemBloques>();
            Attributos = new Dictionary<string, string>();
        }

        public BloqueCollection(string nombre, int nroBloques) : this()
        {
            Nombre = nombre;
            numeroBloques = nroBloques;
        }

        public string Nombre { get; set; }

        /// <summary>Al cambiarlo, cada fila crece (con ceros) o se recorta al nuevo numero de columnas.</summary>
        public int NumeroBloques
        {
            get { return numeroBloques; }
            set
            {
                // Array.Resize keeps the leading values: a row [1, 2, 3] set to 2 blocks becomes
                // [1, 2], and set to 5 it becomes [1, 2, 3, 0, 0]. A negative count makes
                // Array.Resize throw.
                numeroBloques = value;
                foreach (ItemBloques item in Items) item.AjustarColumnas(value);
            }
        }

        public List<ItemBloques> Items { get; set; }

        /// <summary>
        /// XmlSerializer cannot write a Dictionary, so it skips this one. AttributosXml below
        /// carries the entries as an "Attributos" array.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> Attributos { get; set; }
        [XmlArray("Attributos")]
        public Atributo[] AttributosXml
        {
            get { return XmlAtributos.Desde(Attributos); }
            set { Attributos = XmlAtributos.Hacia(value); }
        }

        public ItemBloques this[int fila]
        {
            get { return Items[fila]; }
        }

        /// <summary>
        /// A public GetEnumerator is enough for foreach over the collection. The class does not
        /// implement IEnumerable, so LINQ has to go through Items.
        /// </summary>
        public IEnumerator<ItemBloques> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        public void AddItem(ItemBloques item)
        {
            // The row is fitted to the current block count before it is stored, so every row added
            // here has one value per block. Rows put into Items directly skip this step.
            item.AjustarColumnas(numeroBloques);
            Items.Add(item);
        }

        public void ClearItems()
        {
            Items.Clear();
        }

        public ItemBloques GetByDescription(string descripcion)
        {
            return Items.FirstOrDefault(i => i.Descripcion == descripcion);
        }

        public void SetAttribute(string key, string value)
        {
            Attributos[key] = value;
        }

        public void RoundValues(int decimales)
        {
            foreach (ItemBloques item in Items) item.RoundValues(decimales);
        }

        public BloqueCollection Clone()
        {
            // Deep copy: new rows and a new attribute dictionary, so edits to the copy leave the
            // source untouched. The cloned rows keep their own length and go straight into Items.
            BloqueCollection copia = new BloqueCollection(Nombre, numeroBloques);
            copia.Attributos = new Dictionary<string, string>(Attributos);
            foreach (ItemBloques item in Items) copia.Items.Add(item.Clone());
            return copia;
        }

        /// <summary>Los valores de un bloque (columna indice base 0) por descripcion de fila.</summary>
        public Dictionary<string, decimal> ValoresBloque(int indiceBloque)
        {
            Dictionary<string, decimal> valores = new Dictionary<string, decimal>();
            // When descriptions repeat, later rows overwrite earlier ones in the result. An index
            // at or beyond a row's length throws IndexOutOfRangeException.
            foreach (ItemBloques item in Items) valores[item.Descripcion] = item[indiceBloque];
            return valores;
        }

        /// <summary>
        /// Copia los valores de un bloque a las filas de igual descripcion; con agregarFilas las filas
        /// que faltan se crean, si no se ignoran.
        /// </summary>
        public void ActualizarBloque(int indiceBloque, Dictionary<string, decimal> valores, bool agregarFilas)
        {
            // Example with 3 blocks: valores {"AREA": 10} and no "AREA" row. With agregarFilas
            // true, a row "AREA" [0, 0, 0] is added and then column indiceBloque is set to 10.
            // With false, the key is skipped. If descriptions repeat, only the first matching row
            // gets the value.
            foreach (KeyValuePair<string, decimal> v in valores)
            {
                ItemBloques item = GetByDescription(v.Key);
                if (item == null && agregarFilas)
                {
                    item = new ItemBloques(v.Key, numeroBloques);
                    AddItem(item);
                }
                if (item != null) item[indiceBloque] = v.Value;
            }
        }

        /// <summary>Tabla de niveles con la fila "NIVEL BASE" primero (nivel de cada bloque).</summary>
        public static BloqueCollection BuildNivelesBase(int nroBloques)
        {
            BloqueCollection coll = new BloqueCollection("NIVELES", nroBloques);
            coll.AddItem(new ItemBloques(NIVEL_BASE, nroBloques));
            return coll;
        }
    }

    /// <summary>Fila de una tabla por bloques: descripcion y un valor por bloque.</summary>
    [Serializable]
    public class ItemBloques
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor. The empty array and dictionary keep
        /// SumarValores, RoundValues and Clone working on a fresh row.
        /// </summary>
        public ItemBloques()
        {
            Valores = new decimal[0];
            Attributos = new Dictionary<string, string>();
        }

        public ItemBloques(string descripcion, int nroBloques) : this()
        {
            Descripcion = descripcion;
            Valores = new decimal[nroBloques];
        }

        public string Descripcion { get; set; }
        public decimal[] Valores { get; set; }

        [XmlIgnore]
        public Dictionary<string, string> Attributos { get; set; }
        [XmlArray("Attributos")]
        public Atributo[] AttributosXml
        {
            get { return XmlAtributos.Desde(Attributos); }
            set { Attributos = XmlAtributos.Hacia(value); }
        }

        internal void AjustarColumnas(int nroBloques)
        {
            decimal[] v = Valores;
            // A property cannot be passed by ref, so the array goes through a local. Array.Resize
            // makes a new array, and the property is then reassigned to it.
            Array.Resize(ref v, nroBloques);
            Valores = v;
        }

        public decimal this[int indiceBloque]
        {
            get { return Valores[indiceBloque]; }
            set { Valores[indiceBloque] = value; }
        }

        /// <summary>Valor por columna "B1".."Bn".</summary>
        public decimal this[string columna]
        {
            get { return Valores[IndiceColumna(columna)]; }
            set { Valores[IndiceColumna(columna)] = value; }
        }

        private static int IndiceColumna(string columna)
        {
            int n;
            // Parses the number after a leading B in either case: "B3" and "b3" give 2. "B0" gives
            // -1, which the indexer then rejects with IndexOutOfRangeException. Null, "X1" and "B"
            // throw ArgumentException.
            if (columna == null || !columna.StartsWith("B", StringComparison.OrdinalIgnoreCase) || !int.TryParse(columna.Substring(1), out n))
                throw new ArgumentException("Columna no valida: " + columna);
            return n - 1;
        }

        public void SetAttribute(string key, string value)
        {
            Attributos[key] = value;
        }

        public decimal SumarValores()
        {
            // A row with no columns sums to zero.
            return Valores.Sum();
        }

        public void RoundValues(int decimales)
        {
            // Math.Round on decimal rounds halves to even: 2.345 to 2 decimals gives 2.34, and
            // 2.355 gives 2.36.
            for (int i = 0; i < Valores.Length; i++) Valores[i] = Math.Round(Valores[i], decimales);
        }

        public ItemBloques Clone()
        {
            ItemBloques copia = new ItemBloques(Descripcion, Valores.Length);
            Array.Copy(Valores, copia.Valores, Valores.Length);
            copia.Attributos = new Dictionary<string, string>(Attributos);
            return copia;
        }
    }
}
