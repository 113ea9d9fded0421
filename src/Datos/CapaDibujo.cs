using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using BRIVINO.Catastro.Geometria;

namespace BRIVINO.Catastro.Datos
{
    /// <summary>
    /// Capa de dibujo guardada en el registro del predio, y las reglas de nombres de capas:
    /// nivel 0 = lote "C_LOTE"; pisos "C_NIVEL_P_001".."C_NIVEL_P_998"; sotanos (niveles negativos)
    /// "C_NIVEL_S_001"..; otros grupos de nivel "C_NIVEL_SS_", "_Z_", "_A_"; las capas companeras
    /// agregan "_AC" (areas complementarias, NombreCapaPC) y/o "_X" (areas excedentes).
    /// </summary>
    [Serializable]
    public class CapaDibujo
    {
        const string CAPA_LOTE = "C_LOTE";
        const string PREFIJO_NIVEL = "C_NIVEL_";
        const string PREFIJO_PH = "C_PH_";

        // Grupos simples con su patron (comodines de AutoCAD). Los complementarios van antes que su
        // grupo base, para que el primero que coincide por prefijo sea el mas preciso.
        static readonly GrupoNiveles[] grupos = {
            GrupoNiveles.CONS_COMPLEMENTARIA, GrupoNiveles.SOTAN_COMPLEMENT, GrupoNiveles.Lote,
            GrupoNiveles.Pisos, GrupoNiveles.Sotanos, GrupoNiveles.Semisotanos, GrupoNiveles.Zocalos,
            GrupoNiveles.PisosAtico, GrupoNiveles.AMC, GrupoNiveles.Verticales,
            GrupoNiveles.CurvaNivel, GrupoNiveles.Suelo, GrupoNiveles.Rampa };
        static readonly string[] patrones = {
            "C_NIVEL_P_###_AC", "C_NIVEL_S_###_AC", CAPA_LOTE,
            "C_NIVEL_P_###", "C_NIVEL_S_###", "C_NIVEL_SS_###", "C_NIVEL_Z_###",
            "C_NIVEL_A_###", "AMC_*", PREFIJO_PH + "*",
            "C_CURVANIVEL", "C_SUELO", "C_RAMPA" };

        static readonly Regex reNivel = new Regex("^C_NIVEL_(P|S|SS|Z|A)_(\\d{3})(_AC)?(_X)?$", RegexOptions.IgnoreCase);

        static readonly string[] nombresPH = { null, "TERRENO", "AREA_COMUN", "POST_INDIVISO", "PROP_INDIVIDUAL", "UNIDAD", "NRO_CASA" };
        static readonly int[] coloresPH = { 7, 3, 4, 5, 1, 2, 6 };

        // Piso (por defecto) no tiene color propio: queda ByLayer (256) y se lee del XRecord.
        static readonly TipoPlanta[] tiposColor = {
            TipoPlanta.Mezanine, TipoPlanta.Altillo, TipoPlanta.Terraza, TipoPlanta.Azotea, TipoPlanta.Cubierta,
            TipoPlanta.Sotano, TipoPlanta.SemiSotano, TipoPlanta.Torreta, TipoPlanta.Aticco, TipoPlanta.Entrepiso,
            TipoPlanta.Volado, TipoPlanta.Parqueo, TipoPlanta.AreaVerdeLosa, TipoPlanta.AreaLibreVerde,
            TipoPlanta.AreaMaquinas, TipoPlanta.P1AM, TipoPlanta.Arcada, TipoPlanta.Loft, TipoPlanta.PHDuplex,
            TipoPlanta.ObraComplementaria, TipoPlanta.TANQUE_BOMBA_CISTERNA, TipoPlanta.TANQUE_BOMBA_ELEVADO };
        static readonly int[] coloresTipo = { 4, 3, 2, 40, 50, 9, 92, 140, 160, 5, 1, 250, 82, 84, 12, 14, 32, 210, 220, 62, 170, 180 };

        static readonly int[] coloresAreaComplem = { 256, 3, 1, 5 };

        const string TIPO_LINEA_VOLADO = "DASHED";

        public CapaDibujo()
        {
            Entidades = new List<Entidad>();
            ColorIndex = 7;
        }

        public CapaDibujo(string layerName) : this()
        {
            LayerName = layerName;
        }

        public CapaDibujo(string layerName, int colorIndex) : this(layerName)
        {
            ColorIndex = colorIndex;
        }

        /// <summary>
        /// El color es el que reciben las capas del grupo al crearse (lote 150, pisos 20, sotanos 30).
        /// </summary>
        public CapaDibujo(string layerName, GrupoNiveles grupo) : this(layerName)
        {
            if (grupo == GrupoNiveles.Lote) ColorIndex = 150;
            else if (grupo == GrupoNiveles.Pisos) ColorIndex = 20;
            else if (grupo == GrupoNiveles.Sotanos) ColorIndex = 30;
        }

        public string LayerName { get; set; }
        public string TipoLinea { get; set; }
        public int ColorIndex { get; set; }
        public int GrosorLinea { get; set; }
        /// <summary>"r,g,b"</summary>
        public string RgbColor { get; set; }
        public bool NoImprimible { get; set; }
        public List<Entidad> Entidades { get; set; }

        #region Nombres de capas

        public static string NombreCapaLote()
        {
            return CAPA_LOTE;
        }

        /// <summary>
        /// 0 es el lote, 1..998 los pisos y -1..-998 los sotanos. Ejemplo: 3 da "C_NIVEL_P_003" y
        /// -2 da "C_NIVEL_S_002".
        /// </summary>
        public static string NombreCapa(int nivel)
        {
            if (nivel == 0) return CAPA_LOTE;
            return PREFIJO_NIVEL + (nivel > 0 ? "P_" : "S_") + Math.Abs(nivel).ToString("000");
        }

        /// <summary>
        /// Capa de areas complementarias del nivel: la del nivel con "_AC".
        /// </summary>
        public static string NombreCapaPC(int nivel)
        {
            return NombreCapa(nivel) + "_AC";
        }

        public static string NombreCapaPH(TipoPoligonoPH tipo)
        {
            return PREFIJO_PH + nombresPH[(int)tipo];
        }

        public static string NombreCapa(CapaEnum capa)
        {
            return "TEMP_" + capa.ToString();
        }

        public static List<string> ListarCapasConstruccion(int nsotanos, int npisos, string sufijo)
        {
            List<string> capas = new List<string>();
            for (int i = -nsotanos; i < 0; i++) capas.Add(NombreCapa(i) + sufijo);
            for (int i = 1; i <= npisos; i++) capas.Add(NombreCapa(i) + sufijo);
            return capas;
        }

        /// <summary>
        /// Nivel de una capa de nivel (con o sin "_AC"/"_X"); 0 para el lote y cualquier otra capa.
        /// </summary>
        public static int NivelCapa(string layerName)
        {
            Match m = reNivel.Match(layerName ?? string.Empty);
            if (!m.Success) return 0;
            int n = int.Parse(m.Groups[2].Value);
            return m.Groups[1].Value.ToUpper().StartsWith("S") ? -n : n;
        }

        /// <summary>
        /// Falso (nivel 0, None) cuando la capa no es de ningun grupo.
        /// </summary>
        public static bool GetGrupoYNivelCapa(string layer, out int nivel, out GrupoNiveles grupo)
        {
            nivel = NivelCapa(layer);
            grupo = GrupoNiveles.None;
            string nombre = (layer ?? string.Empty).ToUpper();
            for (int i = 0; i < grupos.Length; i++)
            {
                if (Regex.IsMatch(nombre, FiltroRE(grupos[i], true)))
                {
                    grupo = grupos[i];
                    return true;
                }
            }
            return false;
        }

        public static TipoPoligonoPH GetTipoPoligonoPH(string layerName)
        {
            string nombre = (layerName ?? string.Empty).ToUpper();
            int i = nombre.StartsWith(PREFIJO_PH) ? Array.IndexOf(nombresPH, nombre.Substring(PREFIJO_PH.Length)) : -1;
            return i > 0 ? (TipoPoligonoPH)i : TipoPoligonoPH.Ninguno;
        }

        /// <summary>
        /// Capas que el programa crea y guarda por si mismo (no son capas adicionales).
        /// </summary>
        public static bool EsCapaFDRC(string layerName)
        {
            string nombre = layerName.ToUpper();
            return nombre.StartsWith("C_REF") || Regex.IsMatch(nombre, FiltroRE(GrupoNiveles.Todos, true));
        }

        #endregion

        #region Filtros de grupos

        /// <summary>
        /// Patron de comodines de AutoCAD (filtro LayerName) de las capas del grupo; los grupos
        /// compuestos sin patron propio dan sus patrones separados por comas. Null para None.
        /// </summary>
        public static string FiltroCAD(GrupoNiveles grupo)
        {
            if (grupo == GrupoNiveles.Construcciones) return "C_NIVEL_[PS]_###";
            if (grupo == GrupoNiveles.Datos) return "C_NIVEL_[PS]_###_AC";
            List<string> lista = new List<string>();
            for (int i = 0; i < grupos.Length; i++)
                if ((grupos[i] & grupo) == grupos[i]) lista.Add(patrones[i]);
            return lista.Count == 0 ? null : string.Join(",", lista.ToArray());
        }

        /// <summary>
        /// Expresion regular (nombres en mayusculas) equivalente a FiltroCAD. Con parcial tambien
        /// coinciden las capas companeras ("_AC", "_X"). Null para None.
        /// </summary>
        public static string FiltroRE(GrupoNiveles grupo, bool parcial = false)
        {
            string cad = FiltroCAD(grupo);
            if (cad == null) return null;
            List<string> partes = new List<string>();
            foreach (string patron in cad.Split(','))
            {
                StringBuilder sb = new StringBuilder();
                foreach (char c in patron)
                {
                    if (c == '#') sb.Append("\\d");
                    else if (c == '*') sb.Append(".*");
                    else if (c == '?') sb.Append('.');
                    else if (c == '[' || c == ']') sb.Append(c);
                    else sb.Append(Regex.Escape(c.ToString()));
                }
                partes.Add(sb.ToString());
            }
            return "^(?:" + string.Join("|", partes.ToArray()) + ")" + (parcial ? "" : "$");
        }

        #endregion

        #region Colores y tipos de linea

        public static bool GetTipoPisoPorColor(int colorIndex, out TipoPlanta tipo)
        {
            int i = Array.IndexOf(coloresTipo, colorIndex);
            tipo = i < 0 ? TipoPlanta.Piso : tiposColor[i];
            return i >= 0;
        }

        /// <summary>
        /// 256 (ByLayer) para Piso.
        /// </summary>
        public static int GetColorTipoPiso(TipoPlanta tipo)
        {
            int i = Array.IndexOf(tiposColor, tipo);
            return i < 0 ? 256 : coloresTipo[i];
        }

        public static bool GetVoladizoPorTipoLinea(string linetype, out PCTipoVoladizo tipo)
        {
            bool volado = string.Equals(linetype, TIPO_LINEA_VOLADO, StringComparison.OrdinalIgnoreCase);
            tipo = volado ? PCTipoVoladizo.VoladoSobreVia : PCTipoVoladizo.Indefinido;
            return volado;
        }

        public static string GetTipoLineaVoladizo(PCTipoVoladizo tipo)
        {
            return tipo == PCTipoVoladizo.VoladoSobreVia ? TIPO_LINEA_VOLADO : "ByLayer";
        }

        public static bool GetAreaComplementariaPorColor(int colorIndex, out PCAreaComplementaria tipo)
        {
            int i = Array.IndexOf(coloresAreaComplem, colorIndex);
            tipo = i > 0 ? (PCAreaComplementaria)i : PCAreaComplementaria.Ninguno;
            return i > 0;
        }

        public static int GetColorAreaComplementaria(PCAreaComplementaria tipo)
        {
            return coloresAreaComplem[(int)tipo];
        }

        public static int ColorCapaPH(TipoPoligonoPH tipo)
        {
            return coloresPH[(int)tipo];
        }

        #endregion
    }

    [Serializable]
    public class CapaPlanta : CapaDibujo
    {
        public CapaPlanta()
        {
        }

        public CapaPlanta(int nivel, int nroBloque)
            : base(NombreCapa(nivel), nivel < 0 ? GrupoNiveles.Sotanos : GrupoNiveles.Pisos)
        {
            NumeroBloque = nroBloque;
        }

        public int NumeroBloque { get; set; }

        /// <summary>
        /// Agrega la entidad con su tipo de piso, bloque y nivel (los atributos que se leen al
        /// dibujar el predio).
        /// </summary>
        public void AddPiso(Entidad ent, TipoPlanta tipo)
        {
            SetTipoPlanta(ent, tipo);
            ent.SetAttribute("NumeroBloque", NumeroBloque.ToString());
            ent.Nivel = NivelCapa(LayerName);
            Entidades.Add(ent);
        }

        public static void SetTipoPlanta(Entidad ent, TipoPlanta tipo)
        {
            ent.SetAttribute("TipoPlanta", ((int)tipo).ToString());
        }
    }

    [Serializable]
    public class CapaPH : CapaDibujo
    {
        public CapaPH()
        {
        }

        public CapaPH(TipoPoligonoPH tipo) : base(NombreCapaPH(tipo), ColorCapaPH(tipo))
        {
        }
    }
}
