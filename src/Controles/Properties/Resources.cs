using System.Drawing;

namespace BRIVINO.Catastro.Controles.Properties
{
    /// <summary>
    /// Imagenes de los formularios (marcadores en blanco).
    /// </summary>
    public static class Resources
    {
        /// <summary>Icono de importar, 16x16, en blanco.</summary>
        public static Bitmap document_import_16
        {
            get { return new Bitmap(16, 16); }
        }
    }
}
