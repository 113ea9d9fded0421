/*
 * Dialog that chooses a PoligonoVacio from the shared enum combo; Valor reads and writes its
 * selection.
 */
using BRIVINO.Catastro.Geometria;

namespace BRIVINO.Catastro.Controles
{
    public class FrmPoligonoVacio : FrmSeleccionEnum<PoligonoVacio>
    {
        public FrmPoligonoVacio() : base("Polígono Vacío", "Tipo de vacío:")
        {
        }

        public PoligonoVacio Valor
        {
            get { return CmbValor.Valor; }
            set { CmbValor.Valor = value; }
        }
    }
}
