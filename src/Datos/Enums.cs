/*
 * Enumerations whose numbers are stored in drawings, XRecords and entity attributes, each name
 * carrying a Description text. Many names are aliases with the same number and description, so any
 * alias reads and writes the same stored value. GrupoNiveles is a flag set with one bit per layer
 * group, plus unions for composite groups. CapaDibujo tests membership with (grupos[i] & grupo) ==
 * grupos[i]. Several of these enums index arrays in CapaDibujo, so their numbers must keep
 * matching those arrays.
 */
using System;
using System.ComponentModel;

namespace BRIVINO.Catastro.Datos
{
    /// <summary>
    /// Tipo de piso de un poligono de construccion. Los numeros se guardan en XRecords y atributos:
    /// 0,1,2,3,6,7,11 son las opciones de c_tipopiso; 4,5,8,9,10 no se leen de vuelta (AcXRecord).
    /// Los alias (mismo numero) llevan la misma descripcion.
    /// </summary>
    public enum TipoPlanta
    {
        /// <summary>
        /// Piso1 and Normal are also 0, so a stored value cannot tell which alias was used.
        /// CapaPlanta.SetTipoPlanta writes the number; Terraza, for example, is written as "3".
        /// Piso is the only value without a color in CapaDibujo: GetColorTipoPiso gives it 256, and
        /// any unmatched color reads back as Piso.
        /// </summary>
        [Description("Piso")] Piso = 0,
        [Description("Piso")] Piso1 = Piso,
        [Description("Piso")] Normal = Piso,
        [Description("Mezzanine")] Mezanine = 1,
        [Description("Altillo")] Altillo = 2,
        [Description("Terraza")] Terraza = 3,
        [Description("Azotea")] Azotea = 4,
        [Description("Cubierta")] Cubierta = 5,
        [Description("Sotano")] Sotano = 6,
        [Description("Semisotano")] SemiSotano = 7,
        [Description("Torreta")] Torreta = 8,
        [Description("Atico")] Aticco = 9,
        [Description("Entrepiso")] Entrepiso = 10,
        [Description("Volado / Balcon")] Volado = 11,
        [Description("Parqueo")] Parqueo = 12,
        [Description("Area verde de losa")] AreaVerdeLosa = 13,
        [Description("Area libre verde")] AreaLibreVerde = 14,
        [Description("Area de maquinas")] AreaMaquinas = 15,
        [Description("Piso 1 / Area de maquinas")] P1AM = 16,
        [Description("Arcada")] Arcada = 17,
        [Description("Loft")] Loft = 18,
        [Description("PH Duplex")] PHDuplex = 19,
        [Description("Obra complementaria")] ObraComplementaria = 20,
        [Description("Tanque, bomba, cisterna")] TANQUE_BOMBA_CISTERNA = 21,
        [Description("Tanque, bomba, elevado")] TANQUE_BOMBA_ELEVADO = 22
    }

    /// <summary>
    /// Clave corta de cada TipoPlanta (mismo numero) para el texto de tipos de piso.
    /// </summary>
    public enum TipoPlantaClave
    {
        /// <summary>
        /// A key converts to and from its TipoPlanta by number:
        /// (TipoPlantaClave)(int)TipoPlanta.SemiSotano is SS, and Volado (11) is B. A new plant
        /// type needs a key with the same number.
        /// </summary>
        P = 0, M = 1, A = 2, T = 3, Az = 4, C = 5, S = 6, SS = 7, To = 8, At = 9, E = 10, B = 11,
        Pq = 12, AVL = 13, ALV = 14, AM = 15, P1AM = 16, Ar = 17, L = 18, PHD = 19, OC = 20, TC = 21, TE = 22
    }

    /// <summary>
    /// Grupos de capas (ver CapaDibujo). Los alias nombran el mismo grupo; los compuestos son uniones.
    /// </summary>
    [Flags]
    public enum GrupoNiveles
    {
        /// <summary>
        /// Each base group owns one bit, Lote 1 through Rampa 4096, thirteen in all, so groups
        /// combine with | and are tested with &amp;. Aliases such as Terreno or AP are the same
        /// bits, not new groups.
        /// </summary>
        [Description("Ninguno")] None = 0,
        [Description("Lote")] Lote = 1,
        [Description("Lote")] Terreno = Lote,
        [Description("Lote")] NRT = Lote,
        [Description("Pisos")] Pisos = 2,
        [Description("Pisos")] CONSTRUCCION = Pisos,
        [Description("Pisos")] AP = Pisos,
        [Description("Sotanos")] Sotanos = 4,
        [Description("Sotanos")] SOTANOS = Sotanos,
        [Description("Sotanos")] AU = Sotanos,
        [Description("Complementarias de pisos")] CONS_COMPLEMENTARIA = 8,
        [Description("Complementarias de sotanos")] SOTAN_COMPLEMENT = 16,
        [Description("Semisotanos")] Semisotanos = 32,
        [Description("Semisotanos")] NRS = Semisotanos,
        [Description("Zocalos")] Zocalos = 64,
        [Description("Zocalos")] NRe = Zocalos,
        [Description("Aticos")] PisosAtico = 128,
        [Description("AMC")] AMC = 256,
        [Description("Propiedad horizontal")] Verticales = 512,
        [Description("Propiedad horizontal")] Predio = Verticales,
        [Description("Curvas de nivel")] CurvaNivel = 1024,
        [Description("Suelo")] Suelo = 2048,
        [Description("Rampa")] Rampa = 4096,
        /// <summary>
        /// Pisos | Sotanos = 2 | 4 = 6, so it covers both the C_NIVEL_P and the C_NIVEL_S layers.
        /// </summary>
        [Description("Construcciones")] Construcciones = Pisos | Sotanos,
        [Description("Construcciones")] SotanosPisos = Construcciones,
        [Description("Construcciones")] AREAS = Construcciones,
        [Description("Construcciones")] GrupoCapasAvaluo = Construcciones,
        /// <summary>
        /// 8 | 16 = 24: the _AC companion groups of pisos and sotanos.
        /// </summary>
        [Description("Complementarias")] Datos = CONS_COMPLEMENTARIA | SOTAN_COMPLEMENT,
        [Description("Todos")] Todos = 8191
    }

    /// <summary>
    /// Tipo de registro del predio. El orden importa: los comandos comparan con &lt;
    /// (EDIFICADO, Edificaciones, PropiedadHorizontal).
    /// </summary>
    public enum TipoRegistroPredio
    {
        /// <summary>
        /// Values rise from lote to unit of horizontal property, so a &lt; comparison ranks
        /// records: Lote (1) &lt; Construccion (2) &lt; Propiedad_Horizontal_Matriz (3) &lt;
        /// Propiedad_Horizontal (4). New values must be numbered to fit that ranking.
        /// </summary>
        [Description("Ninguno")] Ninguno = 0,
        [Description("Ninguno")] Undefined = Ninguno,
        [Description("Ninguno")] Normal = Ninguno,
        [Description("Lote")] Lote = 1,
        [Description("Lote")] Lote_Trabajo = Lote,
        [Description("Construccion")] Construccion = 2,
        [Description("Construccion")] Unifamiliar = Construccion,
        [Description("Construccion")] PropiedadUnifamiliar = Construccion,
        [Description("Construccion")] Picuna = Construccion,
        [Description("Construccion")] Aportado = Construccion,
        [Description("Construccion")] Edificio = Construccion,
        [Description("Construccion")] EDIFICADO = Construccion,
        [Description("Construccion")] Edificaciones = Construccion,
        [Description("Propiedad horizontal matriz")] Propiedad_Horizontal_Matriz = 3,
        [Description("Propiedad horizontal matriz")] PredioMatriz = Propiedad_Horizontal_Matriz,
        [Description("Propiedad horizontal matriz")] Matriz = Propiedad_Horizontal_Matriz,
        [Description("Propiedad horizontal matriz")] Horizontal = Propiedad_Horizontal_Matriz,
        [Description("Propiedad horizontal")] Propiedad_Horizontal = 4,
        [Description("Propiedad horizontal")] PropiedadHorizontal = Propiedad_Horizontal,
        [Description("Propiedad horizontal")] PH = Propiedad_Horizontal,
        [Description("Propiedad horizontal")] UnidadPH = Propiedad_Horizontal,
        [Description("Propiedad horizontal")] Cpriv = Propiedad_Horizontal,
        [Description("Propiedad horizontal")] VERTICAL = Propiedad_Horizontal
    }

    public enum TipoModoPH
    {
        [Description("Horizontal")] Horizontal = 0,
        [Description("Vertical")] Vertical = 1,
        [Description("Vertical")] CREACION = Vertical
    }

    /// <summary>
    /// Tipo de poligono de propiedad horizontal; Ninguno para capas que no son PH.
    /// </summary>
    public enum TipoPoligonoPH
    {
        /// <summary>
        /// The number indexes CapaDibujo's PH layer names and colors. Terreno (1) is layer
        /// "C_PH_TERRENO" with color 3, and NroCasaPH (6) is "C_PH_NRO_CASA" with color 6.
        /// Ninguno's name slot is null, and GetTipoPoligonoPH returns Ninguno when no name matches.
        /// </summary>
        [Description("Ninguno")] Ninguno = 0,
        [Description("Terreno")] Terreno = 1,
        [Description("Terreno")] PREDIO_SUPERFICIE = Terreno,
        [Description("Area comun")] AreaComun = 2,
        [Description("Area comun")] AREA_COMUN = AreaComun,
        [Description("Post indiviso")] PostIndiviso = 3,
        [Description("Post indiviso")] BIEN_COMUN = PostIndiviso,
        [Description("Propiedad individual")] PropIndividual = 4,
        [Description("Propiedad individual")] PORCION_PH = PropIndividual,
        [Description("Unidad PH")] UnidadPH = 5,
        [Description("Unidad PH")] PROPIETARIOS_PH = UnidadPH,
        [Description("Numero de casa PH")] NroCasaPH = 6,
        [Description("Numero de casa PH")] VOLUMEN_PH = NroCasaPH
    }

    public enum ModoProrrateoMPH
    {
        [Description("Prorrateo automatico")] Prorrateo_Automatico = 0,
        [Description("Prorrateo manual")] Prorrateo_Manual = 1
    }

    public enum ModoEdicionSupBloques
    {
        [Description("Automatico")] Automatico = 0,
        [Description("Manual")] Manual = 1
    }

    /// <summary>
    /// VoladoSobreVia pairs with the DASHED linetype in CapaDibujo; any other linetype reads back
    /// as Indefinido.
    /// </summary>
    public enum PCTipoVoladizo
    {
        [Description("Indefinido")] Indefinido = 0,
        [Description("Volado sobre via")] VoladoSobreVia = 1
    }

    public enum PCModoCalculoArea
    {
        [Description("Automatico")] Automatico = 0,
        [Description("Automatico")] ModoNulo = Automatico,
        [Description("Polilinea DWG")] PolilineaDWG = 1
    }

    /// <summary>
    /// The number indexes CapaDibujo's colors {256, 3, 1, 5}: Comun is color 3, NoComunes 1 and
    /// SemiComunales 5. Ninguno's 256 (ByLayer) is not matched back, so reading color 256 gives
    /// false with Ninguno.
    /// </summary>
    public enum PCAreaComplementaria
    {
        [Description("Ninguno")] Ninguno = 0,
        [Description("Comun")] Comun = 1,
        [Description("No comunes")] NoComunes = 2,
        [Description("Semicomunales")] SemiComunales = 3
    }

    public enum PCTipoAreaExcedente
    {
        /// <summary>
        /// NoTable (0) is the value for an excess area that belongs to none of the six kinds that
        /// follow.
        /// </summary>
        [Description("No tabla")] NoTable = 0,
        [Description("Areas de mayor fondo")] AreasMayorFondo = 1,
        [Description("Retiro frontal")] RetiroFrontal = 2,
        [Description("Retiro de fondo")] RetiroFondo = 3,
        [Description("Retiro lateral 1")] RetiroLateral1 = 4,
        [Description("Retiro lateral 2")] RetiroLateral2 = 5,
        [Description("Volado sobre via")] VoladoSobreVia = 6
    }

    public enum TipoAreaPredio
    {
        [Description("Desconocido")] Desconocido = 0,
        [Description("Afectacion vial")] AfectacionVial = 1,
        [Description("Servidumbre")] Servidumbre = 2,
        [Description("Area verde")] AreaVerde = 3,
        [Description("Invasion")] Invasion = 4,
        [Description("Otra")] Otra = 5
    }

    public enum TipoVia
    {
        [Description("Calle")] Calle = 0,
        [Description("Avenida")] Avenida = 1,
        [Description("Pasaje")] Pasaje = 2,
        [Description("Camino")] Camino = 3,
        [Description("Carretera")] Carretera = 4
    }

    public enum TipoMaterialVia
    {
        [Description("Tierra")] Tierra = 0,
        [Description("Ripio")] Ripio = 1,
        [Description("Asfalto")] Asfalto = 2,
        [Description("Concreto")] Concreto = 3,
        [Description("Adoquin")] Adoquin = 4
    }

    public enum CapaEnum
    {
        /// <summary>
        /// CapaDibujo.NombreCapa(CapaEnum) builds the layer name from the enum name, not the
        /// number. POLIGONO_TEMPORAL gives "TEMP_POLIGONO_TEMPORAL", so renaming the member renames
        /// the layer.
        /// </summary>
        POLIGONO_TEMPORAL = 0
    }
}
