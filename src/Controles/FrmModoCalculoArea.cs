/*
 * Dialog that chooses the area calculation mode from the inherited enum combo; ModoCalculoArea
 * reads and writes the selected mode.
 */
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    public class FrmModoCalculoArea : FrmSeleccionEnum<PCModoCalculoArea>
    {
        public FrmModoCalculoArea() : base("Modo de Cálculo de Área", "Modo de cálculo:")
        {
        }

        public PCModoCalculoArea ModoCalculoArea
        {
            get { return CmbValor.Valor; }
            set { CmbValor.Valor = value; }
        }
    }
}
