using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Formulario
{
    /// <summary>
    /// Filtros de seleccion (SelectionFilter) por tipo de entidad y capa. Poligonos son polilineas y
    /// circulos; que la polilinea este cerrada lo verifican los comandos.
    /// </summary>
    public static class AcFiltros
    {
        /// <summary>
        /// Grupos cuyas capas tienen construcciones (poligonos con tipo de piso y bloque).
        /// </summary>
        const GrupoNiveles NIVELES_CONSTRUCCION = GrupoNiveles.Pisos | GrupoNiveles.Sotanos | GrupoNiveles.Semisotanos
            | GrupoNiveles.Zocalos | GrupoNiveles.PisosAtico;

        public static void addFiltroPoligonos(List<TypedValue> filtro)
        {
            filtro.Add(new TypedValue((int)DxfCode.Start, "LWPOLYLINE,CIRCLE"));
        }

        /// <summary>
        /// capas: nombre o patron de comodines, varios separados por comas; null = cualquier capa.
        /// </summary>
        public static List<TypedValue> getFiltroPoligonos(string capas)
        {
            List<TypedValue> filtro = new List<TypedValue>();
            if (capas != null) filtro.Add(new TypedValue((int)DxfCode.LayerName, capas));
            addFiltroPoligonos(filtro);
            return filtro;
        }

        public static List<TypedValue> getFiltroConstrucciones()
        {
            return getFiltroConstrucciones(GrupoNiveles.Todos);
        }

        public static List<TypedValue> getFiltroConstrucciones(GrupoNiveles grupo)
        {
            return getFiltroPoligonos(CapaDibujo.FiltroCAD(grupo & NIVELES_CONSTRUCCION));
        }

        public static List<TypedValue> getFiltroAreas()
        {
            return getFiltroPoligonos("C_REFAREAS");
        }

        /// <summary>
        /// Ejes de via: lineas, polilineas y arcos de C_REFVIAS.
        /// </summary>
        public static List<TypedValue> getFiltroVias()
        {
            List<TypedValue> filtro = new List<TypedValue>();
            filtro.Add(new TypedValue((int)DxfCode.LayerName, "C_REFVIAS"));
            filtro.Add(new TypedValue((int)DxfCode.Start, "LINE,LWPOLYLINE,ARC"));
            return filtro;
        }

        public static List<TypedValue> getFiltroLote()
        {
            return getFiltroPoligonos(CapaDibujo.NombreCapaLote());
        }

        public static List<TypedValue> getFiltroPH()
        {
            return getFiltroPH(GrupoNiveles.Verticales);
        }

        public static List<TypedValue> getFiltroPH(GrupoNiveles grupo)
        {
            return getFiltroPoligonos(CapaDibujo.FiltroCAD(grupo));
        }

        /// <summary>
        /// Poligonos de las capas "_AC" de pisos y sotanos.
        /// </summary>
        public static List<TypedValue> getFiltroAreasComplementarias()
        {
            return getFiltroPoligonos(CapaDibujo.FiltroCAD(GrupoNiveles.Datos));
        }
    }
}
