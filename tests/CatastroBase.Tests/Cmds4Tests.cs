/*
 * Exercises the commands that write a block number, floor type, fill style and void mark into
 * Xrecords on polylines, and the commands that label them. Pline draws through the PLINE command
 * and returns the handle of the newest entity, and Textos pulls the content of every text from a
 * LIST ALL dump. Dialogo handlers read a form's initial state, set its values and press Aceptar,
 * or close the form so that nothing is stored. The tests then read the stored Xrecord back through
 * LIST.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BRIVINO.Catastro.Controles;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Geometria;
using Xunit;

namespace CatastroBase.Tests
{
    /// <summary>
    /// AcadCmds.8 y .9: numero de bloque, tipo de piso, estilo de relleno y vacio (Xrecords de los poligonos) y los
    /// textos que los muestran.
    /// </summary>
    public class Cmds4Tests
    {
        private static string Pline(Acad acad, params string[] puntos)
        {
            acad.Run("PLINE", puntos);
            // Read right after PLINE, while the polyline is still the last entity made.
            return acad.Host.Ultimo.Handle.ToString();
        }

        private static string[] Textos(Acad acad) =>
            Regex.Matches(acad.Run("LIST", "ALL"), "text \"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void NumeroBloqueEscritoLeidoYRotulado()
        {
            Acad acad = new Acad().Iniciar(TipoRegistroPredio.Construccion, 2, 2, 0);
            acad.Run("LAYER", "C_NIVEL_P_001", "");
            string p1 = Pline(acad, "0,0", "20,0", "20,10", "0,10", "C");
            acad.Run("LAYER", "C_NIVEL_P_002", "");
            string p2 = Pline(acad, "0,0", "10,0", "10,10", "0,10", "C");
            acad.Run("LAYER", "C_NIVEL_P_003", "");
            // A third polygon on level 3, which c_textobloque reports as outside the defined
            // levels.
            Pline(acad, "0,0", "10,0", "10,10", "0,10", "C");

            string mensaje = null;
            // The handler saves the message shown before any change, then sets block 2 and
            // accepts.
            acad.Dialogo(f =>
            {
                FrmNroBloque frm = (FrmNroBloque)f;
                mensaje = frm.TxtMensaje.Text;
                frm.NumBloque.Value = 2;
                frm.btnAceptar.PerformClick();
            }).Run("c_numerobloque", p1 + " " + p2);
            // sin Xrecord la entidad es del bloque 1
            Assert.Contains("Polyline (Piso) en C_NIVEL_P_002, Bloque =  1", mensaje);
            // Both p1 and p2 are selected, and neither has a block yet.
            Assert.Contains("* Numero de entidades = 2, Bloque = 1", mensaje);
            Assert.Contains("Xrecord CATASTRO_ID_BLOQUE: (90 2) (1 BLOQUE_02)", acad.Run("LIST", p2));

            int leido = 0;
            // Closing without Aceptar only reads: the form opens with p1's stored number, 2,
            // written by the accepted run above.
            acad.Dialogo(f => { leido = ((FrmNroBloque)f).NumeroBloque; f.Close(); }).Run("c_numerobloque", p1);
            Assert.Equal(2, leido);

            // Two points: the "B2" label is placed, and a two-point polyline from (5,5) to (30,30)
            // is drawn on C_REFERENCIAS.
            string salida = acad.Run("c_textobloque", "5,5", "30,30");
            Assert.Contains("La 'Polyline' en la capa \"C_NIVEL_P_003\" esta fuera de los niveles definidos!", salida);
            string lista = acad.Run("LIST", "ALL").Replace("\r", "");
            Assert.Matches("DBText  Handle = \\w+  Layer: C_REFERENCIAS  Color: BYLAYER\n  text \"B2\"", lista);
            Assert.Matches("Layer: C_REFERENCIAS  Color: BYLAYER\n  at point \\(5,5\\)\n  at point \\(30,30\\)", lista);
            Assert.Null(acad.Error);
        }

        [Fact]
        public void TipoPisoEscritoYLeido()
        {
            Acad acad = new Acad().Iniciar(TipoRegistroPredio.Construccion, 1, 1, 1);
            acad.Run("LAYER", "C_NIVEL_S_001", "");
            string s1 = Pline(acad, "0,0", "20,0", "20,10", "0,10", "C");
            // Answer 6 selects Sotano, and on a plain level layer the polygon also gets colour 9.
            Assert.Contains("Se asigno tipo de piso 'Sotano'", acad.Run("c_tipopiso", "6", s1));
            Assert.Contains("Tipo piso: Sotano", acad.Run("c_vertipopiso", s1));
            string lista = acad.Run("LIST", s1);
            Assert.Contains("Color: 9", lista);
            Assert.Contains("Xrecord CATASTRO_TIPO_PISO: (90 6) (1 Sotano)", lista);

            // en capa "_X" no cambia el color: el tipo se lee del Xrecord
            acad.Run("LAYER", "C_NIVEL_P_001_X", "");
            string x = Pline(acad, "0,0", "5,0", "5,5", "C");
            string salida = acad.Dialogo(f =>
            {
                ((FrmTipoPiso)f).TipoPlantaId = TipoPlanta.Mezanine;
                ((FrmTipoPiso)f).btnAceptar.PerformClick();
            }).Run("c_editartipopiso", x);
            Assert.Contains("Se asigno 'Mezzanine' a 1 entidades", salida);
            Assert.Contains("Color: BYLAYER", acad.Run("LIST", x));

            // Starting from Piso makes the check prove that the value came from the form.
            TipoPlanta leido = TipoPlanta.Piso;
            string mensaje = null;
            // Closing the form keeps the stored type; the handler only reads the form's values.
            acad.Dialogo(f => { leido = ((FrmTipoPiso)f).TipoPlantaId; mensaje = ((FrmTipoPiso)f).TxtMensaje.Text; f.Close(); })
                .Run("c_editartipopiso", x);
            Assert.Equal(TipoPlanta.Mezanine, leido);
            Assert.Equal("Mezzanine, Bloque '1', Polyline, C_NIVEL_P_001_X", mensaje);
            Assert.Null(acad.Error);
        }

        [Fact]
        public void EstiloRellenoMarcado()
        {
            // No Iniciar: the fill style works without the initial parameters.
            Acad acad = new Acad();
            acad.Run("LAYER", "C_REFAREAS", "");
            string a = Pline(acad, "0,0", "20,0", "20,10", "0,10", "C");
            // Starting from Ninguno shows that the form's initial value is its own.
            EstiloRelleno previo = EstiloRelleno.Ninguno;
            string salida = acad.Dialogo(f =>
            {
                FrmEstiloPoligono frm = (FrmEstiloPoligono)f;
                previo = frm.Valor;
                frm.Valor = EstiloRelleno.Solido;
                frm.btnAceptar.PerformClick();
            }).Run("c_estilorelleno", a);
            // An unmarked C_REFAREAS polygon opens the form with ConCesped.
            Assert.Equal(EstiloRelleno.ConCesped, previo);
            Assert.Contains("El poligono se marco como 'Solido'", salida);
            Assert.Contains("Xrecord CATASTRO_ESTILO_POLIGONO: (1 Solido) (90 1)", acad.Run("LIST", a));
        }

        [Fact]
        public void TextoTipoPisoConArcoYVacioYBorrado()
        {
            Acad acad = new Acad().Iniciar(TipoRegistroPredio.Construccion, 1, 2, 0);
            acad.Run("LAYER", "C_NIVEL_P_001", "");
            // rectangulo con un semicirculo sobre y = 10 (centro 10,10, radio 10)
            Pline(acad, "0,0", "20,0", "20,10", "A", "180", "0,10", "C");
            // An open triangle on the same level, which both c_datosbloque and c_textotipopiso
            // report as open.
            Pline(acad, "30,0", "31,1", "30,1", "");
            acad.Run("LAYER", "C_NIVEL_P_002", "");
            Pline(acad, "0,0", "20,0", "20,20", "0,20", "C");
            // A 6 by 6 void inside level 2's 20 by 20 square.
            string vacio = Pline(acad, "2,12", "8,12", "8,18", "2,18", "C");
            string salida = acad.Dialogo(f =>
            {
                ((FrmPoligonoVacio)f).Valor = PoligonoVacio.Vacio;
                ((FrmPoligonoVacio)f).btnAceptar.PerformClick();
            }).Run("c_vacio", vacio);
            Assert.Contains("Se identificaron 'Vacio' poligonos como vacío.", salida);
            Assert.Contains("Xrecord CATASTRO_TIPO_POLIGONO: (1 Vacio) (90 1)", acad.Run("LIST", vacio));
            // superficies del bloque: el arco suma su segmento circular (200 + 50 pi) y el vacio resta (400 - 36)
            string[] sup = null;
            acad.Dialogo(f => f.Close()).Dialogo(f =>   // el aviso de la polilinea abierta, luego los bloques
            {
                sup = ((FrmBloques)f).GridSuperficies.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + "=" + r.Cells[1].Value).ToArray();
                f.Close();
            }).Run("c_datosbloque");
            // 50π ≈ 157.08, so level 1 gives 357.08; level 2 is a whole 364.
            Assert.Equal(new[] { "C_NIVEL_P_001=357.08", "C_NIVEL_P_002=364" }, sup);

            // 10,15 esta en el arco del nivel 1 y en el nivel 2; 5,15 ademas en el vacio; 18,18 fuera del arco
            salida = acad.Run("c_textotipopiso", "10,15") + acad.Run("c_textotipopiso", "5,15") + acad.Run("c_textotipopiso", "18,18");
            Assert.Contains("La entidad 'Polyline' en la capa \"C_NIVEL_P_001\" esta abierta!.", salida);
            // Three texts are placed on C_REFPISOS, one for each picked point, and Textos returns
            // them in LIST order.
            Assert.Equal(new[] { "2P", "1P", "1Pv" }, Textos(acad));
            Assert.Contains("Layer: C_REFPISOS", acad.Run("LIST", "ALL"));

            // Answered "No", the three texts stay; answered "Si", all of them are erased.
            acad.Run("c_borrartextopiso", "No");
            Assert.Equal(3, Textos(acad).Length);
            acad.Run("c_borrartextopiso", "Si");
            Assert.Empty(Textos(acad));
            Assert.Null(acad.Error);
        }

        [Fact]
        public void SinParametrosTipoLoteYDialogoCancelado()
        {
            Acad acad = new Acad();
            // Before Iniciar, the command only prints this message.
            Assert.Contains("Parametros iniciales no estan definidos.", acad.Run("c_numerobloque"));
            acad.Iniciar(TipoRegistroPredio.Lote);
            Assert.Contains("Asignar bloques no esta permitido en tipo de registro Lote.", acad.Run("c_numerobloque"));
            acad.Run("LAYER", "C_LOTE", "");
            string lote = Pline(acad, "0,0", "20,0", "20,10", "0,10", "C");
            // On C_LOTE the void form still opens; with no handler it is cancelled and no Xrecord
            // is written.
            Assert.Contains("[dialog: Polígono Vacío]", acad.Run("c_vacio", lote));
            Assert.DoesNotContain("Xrecord", acad.Run("LIST", lote));
        }
    }
}
