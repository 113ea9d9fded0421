using System.ComponentModel;

namespace BRIVINO.Catastro.Geometria
{
    /// <summary>
    /// Marca de poligono (xrecord CATASTRO_TIPO_POLIGONO). Los archivos escriben el vacio de varias
    /// formas (Vacio, Interior, ContornoInterior, Con_vacio, PatioOCorral): son un mismo valor.
    /// </summary>
    public enum PoligonoVacio
    {
        [Description("Sin vacio")]
        Ninguno = 0,
        [Description("Vacio")]
        Vacio = 1,
        [Description("Vacio")]
        Interior = Vacio,
        [Description("Vacio")]
        ContornoInterior = Vacio,
        [Description("Vacio")]
        Con_vacio = Vacio,
        [Description("Vacio")]
        PatioOCorral = Vacio
    }

    /// <summary>
    /// Estilo de relleno de un poligono (xrecord CATASTRO_ESTILO_POLIGONO); Ninguno es el de una
    /// entidad sin estilo propio.
    /// </summary>
    public enum EstiloRelleno
    {
        [Description("Ninguno")]
        Ninguno = 0,
        [Description("Solido")]
        Solido = 1,
        [Description("Con cesped")]
        ConCesped = 2
    }
}
