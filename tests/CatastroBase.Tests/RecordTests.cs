/*
 * Checks the catastral record model without the host: error search on a built record, cartilla
 * import from XML files, and the per-block area table's sums, rounding, copying and resizing.
 * Completo builds a record that passes validation, which the error test then breaks in two places.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Geometria;
using Xunit;

namespace CatastroBase.Tests
{
    public class RecordTests
    {
        /// <summary>
        /// Construction record with 2 blocks. Each block gets one planta on the level 1 layer
        /// holding a circle, and the block area table has one row with 80.25 under B2.
        /// </summary>
        private static PredioCatastro Completo()
        {
            PredioCatastro p = new PredioCatastro(TipoRegistroPredio.Construccion, 2);
            p.CodigoCatastral = new CodigoCatastral { Distrito = 1, Manzana = 23, Predio = 456 };
            p.Propietarios.Add(new Propietario { Nombre = "Ana Quispe", Documento = "1234567" });
            p.Direccion.NombreVia = "Av. Busch";
            p.Frente = 12.5;
            p.SetSuperficieLevantamiento(250.004);
            PoliLinea lote = new PoliLinea { Closed = true };
            lote.Vertices.AddRange(new[] { new Vertice(0, 0), new Vertice(10, 0, 0.5), new Vertice(10, 25), new Vertice(0, 25) });
            p.PoligonoLote = lote;
            p.Bloques = new List<BloqueEdificado>();
            for (int b = 1; b <= 2; b++)
            {
                // NivelBase is 0.5 for block 1 and 1.0 for block 2.
                BloqueEdificado bloque = new BloqueEdificado(b) { NivelBase = 0.5m * b };
                CapaPlanta planta = new CapaPlanta(1, b) { LayerName = CapaDibujo.NombreCapa(1) };
                planta.Entidades.Add(new Circulo(new Punto(b, b), 2));
                bloque.Plantas.Add(planta);
                p.Bloques.Add(bloque);
            }
            p.SuperficieBloques = new BloqueCollection("PLANTAS", 2);
            p.SuperficieBloques.AddItem(new ItemBloques(CapaDibujo.NombreCapa(1), 2));
            p.SuperficieBloques[0]["B2"] = 80.25m;
            p.ListaAreas = new Dictionary<TipoAreaPredio, double> { { TipoAreaPredio.AfectacionVial, 20 } };
            p.ListaDerechoProp.Add(new DerechoPropietario { Notario = "N. 5", Superficie = 248 });
            p.SetAttribute("PLANO_CONSTRUC_NUMERO", "P-77");
            return p;
        }

        [Fact]
        public void BuscarErroresCompletoYSinPropietario()
        {
            StringBuilder sb = new StringBuilder();
            // sb stays empty after the clean run, so the text checked below comes only from the
            // second call.
            Assert.Equal(0, Completo().BuscarErrores(sb));
            Assert.Equal(0, sb.Length);

            PredioCatastro p = Completo();
            p.Propietarios.Clear();
            // Two faults, no owner and block 2 with no plantas, count as 2 errors, and each is
            // named in the text.
            p.Bloques[1].Plantas.Clear();
            Assert.Equal(2, p.BuscarErrores(sb));
            string texto = sb.ToString();
            Assert.Contains("propietario", texto);
            Assert.Contains("bloque 2", texto);
        }

        [Theory]
        [InlineData("<cartilla patron=\"U-1\"><parametro nombre=\"RetiroFrontal\" valor=\"3.5\"/></cartilla>", true)]
        [InlineData("<cartilla patron=\"U-1\"><parametro nombre=\"RetiroFrontal\" valor=\"tres\"/></cartilla>", false)]
        [InlineData("<cartilla><parametro nombre=\"RetiroFrontal\" valor=\"3\"/>", false)]
        [InlineData("<normas patron=\"U-1\"/>", false)]
        public void CartillaDesdeArchivo(string xml, bool valida)
        {
            string archivo = Path.GetTempFileName();
            try
            {
                File.WriteAllText(archivo, xml);
                StringBuilder sb = new StringBuilder();
                // A valid file yields patron U-1 and valor parsed to 3.5. The other cases (a
                // non-numeric valor, an unclosed root with no patron, a root other than cartilla)
                // return null and write a message to sb.
                LUSUCartilla c = LUSUCartilla.ImportarCartilla(archivo, sb);
                if (valida)
                {
                    Assert.Equal("U-1", c.Cartilla.patron);
                    Assert.Equal(3.5, c.Cartilla.parametro[0].valor);
                    Assert.Equal(0, sb.Length);
                }
                else
                {
                    Assert.Null(c);
                    Assert.NotEqual(0, sb.Length);
                }
            }
            finally
            {
                File.Delete(archivo);
            }
        }

        [Fact]
        public void TablaPorBloquesSumas()
        {
            BloqueCollection t = new BloqueCollection("PLANTAS", 2);
            ItemBloques fila = new ItemBloques("NIVEL 1", 0);
            t.AddItem(fila);
            // B1 = 10.254 + 4.5 = 14.754 and B2 = 5, so the row sums to 19.754. After
            // RoundValues(2), B1 at index 0 is 14.75.
            fila["B1"] += 10.254m;
            fila["B1"] += 4.5m;
            fila["B2"] += 5m;
            Assert.Equal(19.754m, fila.SumarValores());
            t.RoundValues(2);
            Assert.Equal(14.75m, fila[0]);

            // Changing the clone's B2 leaves the original at 5, so the two tables share no row
            // values.
            BloqueCollection copia = t.Clone();
            copia[0]["B2"] = 1m;
            Assert.Equal(5m, t[0][1]);
            // An unknown description gives null rather than an exception.
            Assert.Null(t.GetByDescription("NIVEL 9"));

            // al crecer a 3 bloques la fila conserva sus valores y suma una columna en cero
            t.NumeroBloques = 3;
            // BuildNivelesBase(3) puts the NIVEL_BASE row first. Copying each block's column over
            // gives NIVEL 1 a sum of 14.75 + 5 + 0 = 19.75, with B3 at zero.
            BloqueCollection niveles = BloqueCollection.BuildNivelesBase(3);
            for (int i = 0; i < t.NumeroBloques; i++)
                niveles.ActualizarBloque(i, t.ValoresBloque(i), true);
            Assert.Equal(19.75m, niveles.GetByDescription("NIVEL 1").SumarValores());
            Assert.Equal(0m, niveles.GetByDescription("NIVEL 1")["B3"]);
            Assert.Equal(BloqueCollection.NIVEL_BASE, niveles[0].Descripcion);
        }
    }
}
