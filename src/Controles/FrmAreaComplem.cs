/*
 * Dialog that picks one PCAreaComplementaria value; AreaComplementariaId reads and writes the base
 * dialog's CmbValor.Valor.
 */
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    public class FrmAreaComplem : FrmSeleccionEnum<PCAreaComplementaria>
    {
        public FrmAreaComplem() : base("Área Complementaria", "Área complementaria:")
        {
        }

        public PCAreaComplementaria AreaComplementariaId
        {
            get { return CmbValor.Valor; }
            set { CmbValor.Valor = value; }
        }
    }
}
