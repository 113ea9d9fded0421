using System.Windows.Forms;
using BRIVINO.Catastro.Datos;
using FDRCReporte;

namespace BRIVINO.Catastro.Controles.Imprimir
{
    /// <summary>Vista previa e impresion de la ficha del predio o de sus fotografias.</summary>
    public class FrmImprimirFicha : FrmVistaImpresion
    {
        public bool ModoFotografias { get; set; }

        public XFichaBase DocumentoFicha { get; private set; }

        public void SetPredio(PredioCatastro predio)
        {
            DocumentoFicha = XFichaBase.Crear(predio, ModoFotografias);
        }

        protected override DocumentoPaginas Documento
        {
            get { return DocumentoFicha; }
        }

        /// <summary>C_IMPRIMIRFOTOS espera OK; c_imprimir y c_vistaprevia, Yes.</summary>
        protected override DialogResult ResultadoImpresion
        {
            get { return ModoFotografias ? DialogResult.OK : DialogResult.Yes; }
        }
    }
}
