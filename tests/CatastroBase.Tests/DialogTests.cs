/*
 * Checks which dialog result FrmErrores returns for each mode and button, with the form shown
 * modally on the shared UI thread.
 */
using System.Text;
using System.Windows.Forms;
using BRIVINO.Catastro.Controles;
using Xunit;

namespace CatastroBase.Tests
{
    public class DialogTests
    {
        /// <summary>c_validar only informs (OK); c_exportar goes on only with Yes and stops with No.</summary>
        [Theory]
        [InlineData(true, true, DialogResult.OK)]
        [InlineData(false, true, DialogResult.Yes)]
        [InlineData(false, false, DialogResult.No)]
        public void FrmErroresRespondeSegunModo(bool info, bool aceptar, DialogResult esperado)
        {
            DialogResult r = DialogResult.None;
            Acad.EnUI(() =>
            {
                using (FrmErrores f = new FrmErrores())
                {
                    f.SetErrores(new StringBuilder("Error: falta el codigo catastral."), 2);
                    f.ModoInfo = info;
                    // Clicking from Shown answers the modal loop as soon as it starts, so
                    // ShowDialog returns that button's result.
                    f.Shown += (s, e) => (aceptar ? f.btnAceptar : f.btnCancelar).PerformClick();
                    r = f.ShowDialog();
                }
            });
            Assert.Equal(esperado, r);
        }
    }
}
