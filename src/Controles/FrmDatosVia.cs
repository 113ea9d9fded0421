/*
 * Dialog for a road axis. The inherited enum combo holds the road type, and this class adds rows
 * for the name and the material, exposing all three as read/write properties.
 */
using System.Windows.Forms;
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Datos de un eje de via: tipo, nombre y material.
    /// </summary>
    public class FrmDatosVia : FrmSeleccionEnum<TipoVia>
    {
        public TextBox TxtNombreVia;
        public ComboEnum<TipoMaterialVia> CmbMaterial;

        public FrmDatosVia() : base("Datos de Vía", "Tipo de vía:")
        {
            // These rows are added to the base class's Tabla after the base constructor has run,
            // so they come after whatever rows the base added.
            TxtNombreVia = FormUtil.Fila(Tabla, "Nombre:", FormUtil.Texto(false, false));
            CmbMaterial = FormUtil.Fila(Tabla, "Material:", new ComboEnum<TipoMaterialVia>());
        }

        public string NombreVia
        {
            get { return TxtNombreVia.Text; }
            set { TxtNombreVia.Text = value; }
        }

        public TipoVia TipoDeVia
        {
            get { return CmbValor.Valor; }
            set { CmbValor.Valor = value; }
        }

        public TipoMaterialVia MaterialVia
        {
            get { return CmbMaterial.Valor; }
            set { CmbMaterial.Valor = value; }
        }
    }
}
