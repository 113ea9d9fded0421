using Xunit;

namespace CatastroBase.Tests
{
    public class HostTests
    {
        [Fact]
        public void PolilineaCerradaEnCapaSeLista()
        {
            Acad acad = new Acad();
            acad.Run("LAYER", "LOTE", "3");
            string dibujo = acad.Run("PLINE", "0,0", "20,0", "20,10", "0,10", "C");
            string handle = acad.Host.Ultimo.Handle.ToString();
            Assert.Contains("Polyline " + handle, dibujo);
            string lista = acad.Run("LIST", handle);
            Assert.Null(acad.Error);
            Assert.Contains("Polyline  Handle = " + handle + "  Layer: LOTE  Color: BYLAYER", lista);
            Assert.Contains("at point (20,10)", lista);
            Assert.Contains("Closed  area 200  length 60", lista);
        }
    }
}
