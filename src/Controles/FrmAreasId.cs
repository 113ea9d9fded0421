/*
 * Dialog that picks one TipoAreaPredio value; TipoAreaId reads and writes the base dialog's
 * CmbValor.Valor.
 */
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    public class FrmAreasId : FrmSeleccionEnum<TipoAreaPredio>
    {
        public FrmAreasId() : base("Tipo de Área", "Tipo de área:")
        {
        }

        public TipoAreaPredio TipoAreaId
        {
            get { return CmbValor.Valor; }
            set { CmbValor.Valor = value; }
        }
    }
}
