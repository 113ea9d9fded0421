using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Elige el tipo de planta que se asigna a los poligonos elegidos.
    /// </summary>
    public class FrmTipoPiso : FrmSeleccionEnum<TipoPlanta>
    {
        public FrmTipoPiso() : base("Tipo de Planta", "Tipo de planta:")
        {
        }

        public TipoPlanta TipoPlantaId
        {
            get { return CmbValor.Valor; }
            set { CmbValor.Valor = value; }
        }
    }
}
