/*
 * Small dialog that shows the program title with the name and version of the assembly that defines
 * FrmCreditos.
 */
using System.Reflection;
using System.Windows.Forms;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Creditos del programa: nombre y version de la libreria.
    /// </summary>
    public class FrmCreditos : Form
    {
        public FrmCreditos()
        {
            Button aceptar, cancelar;
            TableLayoutPanel t = FormUtil.Dialogo(this, "Creditos", out aceptar, out cancelar);
            AssemblyName an = typeof(FrmCreditos).Assembly.GetName();
            Label lbl = FormUtil.Fila(t, null, new Label());
            lbl.AutoSize = true;
            // The version is the one in that assembly's metadata.
            lbl.Text = "Formulario de Registro Catastral\r\n" + an.Name + " version " + an.Version;
        }
    }
}
