/*
 * Dialog that chooses a PCTipoVoladizo from the shared enum combo; TipoVoladizoId reads and writes
 * its selection.
 */
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    public class FrmTipoVoladizo : FrmSeleccionEnum<PCTipoVoladizo>
    {
        public FrmTipoVoladizo() : base("Tipo de Voladizo", "Tipo de voladizo:")
        {
        }

        public PCTipoVoladizo TipoVoladizoId
        {
            get { return CmbValor.Valor; }
            set { CmbValor.Valor = value; }
        }
    }
}
