using BRIVINO.Catastro.Geometria;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Chooses a polygon fill style among the EstiloRelleno values.
    /// </summary>
    public class FrmEstiloPoligono : FrmSeleccionEnum<EstiloRelleno>
    {
        public FrmEstiloPoligono() : base("Estilo de Relleno", "Estilo:")
        {
        }

        public EstiloRelleno Valor
        {
            get { return CmbValor.Valor; }
            set { CmbValor.Valor = value; }
        }
    }
}
