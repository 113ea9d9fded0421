/*
 * Dialog that chooses a PCTipoAreaExcedente from the shared enum combo; TipoAreaExcedenteId reads
 * and writes its selection.
 */
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    public class FrmTipoAreaX : FrmSeleccionEnum<PCTipoAreaExcedente>
    {
        public FrmTipoAreaX() : base("Tipo de Área Excedente", "Tipo de área excedente:")
        {
        }

        public PCTipoAreaExcedente TipoAreaExcedenteId
        {
            get { return CmbValor.Valor; }
            set { CmbValor.Valor = value; }
        }
    }
}
