using BRIVINO.Catastro.Datos;
using FDRCReporte;

namespace BRIVINO.Catastro.Controles.Imprimir
{
    /// <summary>Vista previa e impresion de la hoja del levantamiento topografico.</summary>
    public class FrmImprimirLev : FrmVistaImpresion
    {
        public PrintFDRCLevTop PaginasFormulario { get; set; }

        /// <summary>Crea la hoja del predio.</summary>
        public void SetPredio(PredioCatastro predio)
        {
            PaginasFormulario = new PrintFDRCLevTop { Predio = predio };
        }

        protected override DocumentoPaginas Documento
        {
            get { return PaginasFormulario; }
        }
    }
}
