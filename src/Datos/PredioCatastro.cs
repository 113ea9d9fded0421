/*
 * Holds a cadastral property record and moves it between memory, the XML form kept in the drawing,
 * and files. Dictionaries are hidden from XmlSerializer and written through array surrogate
 * properties, which rebuild them on load. FromFile recognises the format by content: gzip by its
 * header bytes, binary by a leading zero byte, otherwise XML. ExportToFile chooses the format from
 * the extension instead. BuscarErrores picks its checks by TipoRegistro and returns the worst
 * severity found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.GZip;
using BRIVINO.Catastro.Geometria;

namespace BRIVINO.Catastro.Datos
{
    /// <summary>
    /// Registro catastral del predio: datos del formulario, geometria del dibujo y atributos.
    /// Se guarda en el dibujo como XML (FormularioXML) y en archivos .fdrz (XML comprimido),
    /// .fdrc (binario) y .fdrx (XML).
    /// </summary>
    [Serializable]
    public class PredioCatastro
    {
        /// <summary>
        /// Created on first use by the Serializador property and then reused for every serialize
        /// and deserialize call.
        /// </summary>
        private static XmlSerializer serializador;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. SuperficieBloques,
        /// SuperficieBloquesTipoPlanta, NivelBaseBloques, Bloques and ListaAreas stay null here,
        /// and the members below check those for null.
        /// </summary>
        public PredioCatastro()
        {
            Attributos = new Dictionary<string, string>();
            Usos = new BloqueCollection("USOS", 0);
            Destinos = new BloqueCollection("DESTINOS", 0);
            Depreciacion = new BloqueCollection("DEPRECIACION", 0);
            Direccion = new DireccionPredio();
            CodigoCatastral = new CodigoCatastral();
            Propietarios = new List<Propietario>();
            ListaDerechoProp = new List<DerechoPropietario>();
            Servicios = new ServiciosPredio();
            Fotos = new List<ItemFoto>();
        }

        /// <summary>
        /// Chaining to this() first creates the tables before SetNumeroBloques updates them.
        /// CapasPH is created only for Propiedad_Horizontal.
        /// </summary>
        public PredioCatastro(TipoRegistroPredio tipo, int numeroBloques) : this()
        {
            TipoRegistro = tipo;
            SetNumeroBloques(numeroBloques);
            if (tipo == TipoRegistroPredio.Propiedad_Horizontal)
                CapasPH = new List<CapaPH>();
        }

        public TipoRegistroPredio TipoRegistro { get; set; }
        public TipoModoPH ModoPH { get; set; }
        public ModoProrrateoMPH Prorrateo { get; set; }
        public ModoEdicionSupBloques EditarSupBloques { get; set; }
        public int NumeroBloques { get; set; }

        /// <summary>
        /// XmlSerializer cannot serialize a Dictionary, so this property is skipped and written
        /// through AttributosXml as an array named Attributos.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> Attributos { get; set; }
        [XmlArray("Attributos")]
        public Atributo[] AttributosXml
        {
            get { return XmlAtributos.Desde(Attributos); }
            // On load, a missing array becomes an empty dictionary, so Attributos is not null
            // afterwards. Repeated keys make ToDictionary throw.
            set { Attributos = XmlAtributos.Hacia(value); }
        }

        public CodigoCatastral CodigoCatastral { get; set; }
        public DireccionPredio Direccion { get; set; }
        public List<Propietario> Propietarios { get; set; }
        public List<DerechoPropietario> ListaDerechoProp { get; set; }
        public ServiciosPredio Servicios { get; set; }
        public double Frente { get; set; }
        public double Fondo { get; set; }

        public double SuperficieLevantamiento { get; set; }
        /// <summary>
        /// Null means no corrected value was entered, which is distinct from a correction of zero.
        /// </summary>
        public double? SuperficieLevCorregida { get; set; }
        public double? SuperficieUtilCorregida { get; set; }

        /// <summary>Superficie de levantamiento menos las areas identificadas (C_REFAREAS).</summary>
        public double SuperficieUtil
        {
            get
            {
                // Areas of type Desconocido are not subtracted. For example, 500.0 surveyed with
                // 20.456 of another type and 5.0 Desconocido gives 500 - 20.456 = 479.544, rounded
                // to 479.54.
                double afectada = ListaAreas == null ? 0 :
                    ListaAreas.Where(a => a.Key != TipoAreaPredio.Desconocido).Sum(a => a.Value);
                return Math.Round(SuperficieLevantamiento - afectada, 2);
            }
        }

        /// <summary>Suma de las superficies de los testimonios de derecho propietario; null si ninguno la tiene.</summary>
        public double? SuperficieTestimonio
        {
            get
            {
                // Once at least one testimony has a surface, those without one count as zero, so
                // 120.0 and null give 120.0. If none has a value, the result is null rather than
                // 0.
                if (ListaDerechoProp == null || !ListaDerechoProp.Any(d => d.Superficie.HasValue)) return null;
                return ListaDerechoProp.Sum(d => d.Superficie ?? 0);
            }
        }

        [XmlIgnore]
        public Dictionary<TipoAreaPredio, double> ListaAreas { get; set; }
        /// <summary>
        /// Surrogate for ListaAreas in the XML, with each entry written as an AreaPredio. On load,
        /// repeated Tipo values make ToDictionary throw.
        /// </summary>
        [XmlArray("ListaAreas")]
        public AreaPredio[] ListaAreasXml
        {
            get { return ListaAreas == null ? null : ListaAreas.Select(a => new AreaPredio { Tipo = a.Key, Superficie = a.Value }).ToArray(); }
            set { ListaAreas = value == null ? null : value.ToDictionary(a => a.Tipo, a => a.Superficie); }
        }

        public BloqueCollection Usos { get; set; }
        public BloqueCollection Destinos { get; set; }
        public BloqueCollection Depreciacion { get; set; }
        public BloqueCollection SuperficieBloques { get; set; }
        public BloqueCollection SuperficieBloquesTipoPlanta { get; set; }
        public BloqueCollection NivelBaseBloques { get; set; }
        public List<BloqueEdificado> Bloques { get; set; }

        public Entidad PoligonoLote { get; set; }
        public CapaDibujo CapaLote { get; set; }
        public List<CapaDibujo> CapasDibujo { get; set; }
        public CapaDibujo CapaVias { get; set; }
        public CapaDibujo CapaAreas { get; set; }
        public List<CapaPH> CapasPH { get; set; }
        public List<CapaDibujo> CapasExternas { get; set; }

        public Fraccionamiento UnidadPH { get; set; }
        public List<Fraccionamiento> UnidadesPH { get; set; }

        public LUSUParams ParametrosLUSU { get; set; }
        public LUSUCartilla CartillaLUSU { get; set; }
        public AreasExcedentes AreasExedentesPC { get; set; }
        public List<ItemFoto> Fotos { get; set; }

        public void SetAttribute(string key, string value)
        {
            // Assigning through the indexer adds the key or overwrites an existing value.
            Attributos[key] = value;
        }

        public string GetAttribute(string key)
        {
            string value;
            // A missing key returns null instead of throwing. This lets UpdateInitParamsFromPredio
            // fall back when int.TryParse fails.
            return Attributos.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>Guarda la escala del dibujo (USERR4 = escala/1000) como denominador, p.ej. "200".</summary>
        public void SaveScalaDibujo(double userr4)
        {
            // A USERR4 of 0.2 gives 0.2 × 1000 = 200, stored as "200". Rounding to three decimals
            // trims floating-point residue from the product, and a zero or negative value removes
            // the attribute.
            if (userr4 > 0)
                SetAttribute("ESCALA_DIBUJO", Math.Round(userr4 * 1000, 3).ToString(System.Globalization.CultureInfo.InvariantCulture));
            else
                Attributos.Remove("ESCALA_DIBUJO");
        }

        public void SetSuperficieLevantamiento(double superficie)
        {
            // Stored rounded to two decimals, the same rounding SuperficieUtil applies.
            SuperficieLevantamiento = Math.Round(superficie, 2);
        }

        /// <summary>Cambia el numero de bloques y ajusta las tablas por bloque.</summary>
        public void SetNumeroBloques(int numero)
        {
            NumeroBloques = numero;
            // Tables that are still null are skipped: after the default constructor, that is the
            // last three. The others receive the new count.
            foreach (BloqueCollection tabla in new[] { Usos, Destinos, Depreciacion, SuperficieBloques, SuperficieBloquesTipoPlanta, NivelBaseBloques })
            {
                if (tabla != null) tabla.NumeroBloques = numero;
            }
        }

        public static bool RequiereLote(TipoRegistroPredio tipo)
        {
            return tipo == TipoRegistroPredio.Lote || tipo == TipoRegistroPredio.Construccion ||
                tipo == TipoRegistroPredio.Propiedad_Horizontal_Matriz;
        }

        public static bool RequiereNiveles(TipoRegistroPredio tipo)
        {
            return tipo == TipoRegistroPredio.Construccion || tipo == TipoRegistroPredio.Propiedad_Horizontal_Matriz ||
                tipo == TipoRegistroPredio.Propiedad_Horizontal;
        }

        /// <summary>
        /// Revisa los datos del registro; cada problema va a una linea de errores. Devuelve 0 sin
        /// problemas, 1 si solo hay advertencias y 2 si hay errores.
        /// </summary>
        public int BuscarErrores(StringBuilder errores)
        {
            int nivel = 0;
            // The lambda captures nivel, so each call raises it to the highest severity seen.
            // Severity 2 is prefixed "Error" and 1 "Advertencia".
            Action<int, string> agregar = (n, texto) =>
            {
                errores.AppendLine((n > 1 ? "Error: " : "Advertencia: ") + texto);
                nivel = Math.Max(nivel, n);
            };
            if (TipoRegistro == TipoRegistroPredio.Ninguno)
                agregar(2, "No esta definido el tipo de registro.");
            // Distrito, manzana and predio must all be positive; zero counts as missing.
            if (CodigoCatastral == null || CodigoCatastral.Distrito <= 0 || CodigoCatastral.Manzana <= 0 || CodigoCatastral.Predio <= 0)
                agregar(2, "Falta el codigo catastral (distrito, manzana y predio).");
            if (Propietarios == null || Propietarios.Count == 0)
                agregar(2, "No se registro ningun propietario.");
            else if (Propietarios.Any(p => string.IsNullOrWhiteSpace(p.Nombre)))
                agregar(2, "Hay propietarios sin nombre.");
            if (Direccion == null || string.IsNullOrWhiteSpace(Direccion.NombreVia))
                agregar(2, "Falta la direccion del predio (nombre de via).");
            if (RequiereLote(TipoRegistro))
            {
                // The lot polygon may come either as PoligonoLote or as entities on CapaLote; this
                // is an error only when both are absent.
                if (PoligonoLote == null && (CapaLote == null || CapaLote.Entidades == null || CapaLote.Entidades.Count == 0))
                    agregar(2, "No existe el poligono del lote.");
                if (SuperficieLevantamiento <= 0)
                    agregar(1, "La superficie de levantamiento es cero.");
                if (Frente <= 0)
                    agregar(1, "No se registro el frente del lote.");
            }
            // Propiedad_Horizontal needs levels but is excluded here; it is checked through
            // UnidadPH below instead.
            if (RequiereNiveles(TipoRegistro) && TipoRegistro != TipoRegistroPredio.Propiedad_Horizontal)
            {
                // When blocks exist, each block without plants is reported on its own line,
                // identified by its Numero.
                if (Bloques == null || Bloques.Count == 0)
                    agregar(2, "No existen bloques edificados.");
                else
                    foreach (BloqueEdificado b in Bloques.Where(b => b.Plantas == null || b.Plantas.Count == 0))
                        agregar(2, "El bloque " + b.Numero + " no tiene plantas dibujadas.");
            }
            if (TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal && UnidadPH == null)
                agregar(2, "Faltan los datos de la unidad PH.");
            // Each photo writes its own messages and returns 0, 1 or 2 on the same scale, so its
            // result can raise the overall level directly.
            if (Fotos != null)
                foreach (ItemFoto foto in Fotos)
                    nivel = Math.Max(nivel, foto.BuscarErrores(errores));
            return nivel;
        }

        private static XmlSerializer Serializador
        {
            get { return serializador ?? (serializador = new XmlSerializer(typeof(PredioCatastro))); }
        }

        /// <summary>El registro como documento XML (el que se guarda en el dibujo y en .fdrx).</summary>
        public XmlDocument FormularioXML()
        {
            XmlDocument doc = new XmlDocument();
            using (MemoryStream ms = new MemoryStream())
            {
                Serializador.Serialize(ms, this);
                // Rewinding is required: after Serialize, the position is at the end and Load
                // would find no content.
                ms.Position = 0;
                doc.Load(ms);
            }
            return doc;
        }

        public static PredioCatastro FromXmlDocument(XmlDocument doc)
        {
            using (XmlNodeReader r = new XmlNodeReader(doc))
            {
                return (PredioCatastro)Serializador.Deserialize(r);
            }
        }

        /// <summary>Lee un registro .fdrz, .fdrc o .fdrx; el formato se reconoce por el contenido.</summary>
        public static PredioCatastro FromFile(string archivo)
        {
            byte[] datos = File.ReadAllBytes(archivo);
            // 0x1F 0x8B is the gzip header, so a compressed file is recognised whatever its
            // extension. Its inflated bytes are then tested again below.
            if (datos.Length > 1 && datos[0] == 0x1F && datos[1] == 0x8B)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (GZipInputStream gz = new GZipInputStream(new MemoryStream(datos)))
                        gz.CopyTo(ms);
                    datos = ms.ToArray();
                }
            }
            using (MemoryStream ms = new MemoryStream(datos))
            {
                // A BinaryFormatter stream starts with a zero byte and XML text does not, so the
                // first byte decides the branch. An empty file falls through to the XML branch.
                if (datos.Length > 0 && datos[0] == 0)
                    return (PredioCatastro)new BinaryFormatter { Binder = new Formulario.DomainBinder() }.Deserialize(ms);
                XmlDocument doc = new XmlDocument();
                doc.Load(ms);
                return FromXmlDocument(doc);
            }
        }

        /// <summary>Escribe el registro segun la extension: .fdrz XML comprimido, .fdrx XML, otro binario.</summary>
        public static void ExportToFile(PredioCatastro predio, string archivo)
        {
            // The extension is lowercased, so ".FDRZ" is treated like ".fdrz". FileMode.Create
            // replaces any existing file.
            string ext = Path.GetExtension(archivo).ToLowerInvariant();
            using (FileStream fs = new FileStream(archivo, FileMode.Create, FileAccess.Write))
            {
                if (ext == ".fdrz")
                {
                    // Disposing the gzip stream finishes the compressed data and writes its
                    // trailer before the file stream is closed.
                    using (GZipOutputStream gz = new GZipOutputStream(fs))
                        predio.FormularioXML().Save(gz);
                }
                else if (ext == ".fdrx")
                    predio.FormularioXML().Save(fs);
                else
                    new BinaryFormatter().Serialize(fs, predio);
            }
        }
    }

    /// <summary>Conversion de los diccionarios de atributos a su forma XML (Geometria.Atributo).</summary>
    internal static class XmlAtributos
    {
        /// <summary>
        /// A null dictionary becomes a null array. Hacia, the reverse, turns a null array into an
        /// empty dictionary.
        /// </summary>
        internal static Atributo[] Desde(Dictionary<string, string> d)
        {
            return d == null ? null : d.Select(kv => new Atributo { Key = kv.Key, Value = kv.Value }).ToArray();
        }

        internal static Dictionary<string, string> Hacia(Atributo[] a)
        {
            return a == null ? new Dictionary<string, string>() : a.ToDictionary(x => x.Key, x => x.Value);
        }
    }

    /// <summary>Superficie de un tipo de area identificada, para guardar ListaAreas en XML.</summary>
    public class AreaPredio
    {
        public TipoAreaPredio Tipo { get; set; }
        public double Superficie { get; set; }
    }
}
