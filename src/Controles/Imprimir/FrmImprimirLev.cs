using BRIVINO.Catastro.Datos;
using FDRCReporte;

namespace BRIVINO.Catastro.Controles.Imprimir
{
    /// <summary>Vista previa e impresion de la hoja del levantamiento topografico.</summary>
    public class FrmImprimirLev : FrmVistaImpresion
    {
        public PrintFDRCLevTop PaginasFormulario { get; set; }

        /// <summary>Crea la hoja si no la hay y le asigna el predio.</summary>
        public void SetPredio(PredioCatastro predio)
        {
            if (PaginasFormulario == null) PaginasFormulario = new PrintFDRCLevTop();
            PaginasFormulario.Predio = predio;
        }

        protected override DocumentoPaginas Documento
        {
            get { return PaginasFormulario; }
        }
    }
}
