/*
 * Drives the catastro commands through the Acad test host and checks their printed output, the
 * entities that LIST reports and the state of the layers. Capas reads the layer table inside
 * Acad.EnUI and turns each layer into a short "colour on|off" string, so one assertion can check a
 * layer's colour, its visibility and whether it is current. Veces counts how often a piece of text
 * occurs in a dump, and Temporal gives a temp-folder path for files that the commands write or
 * read. Each test builds its own Acad, and a Dialogo handler chained before Run answers the file
 * or form dialog that the command opens.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using BRIVINO.Catastro.Datos;
using Xunit;

namespace CatastroBase.Tests
{
    /// <summary>AcadCmds.5, .6 and .7: KML/GML import and export, level layers, block numbers.</summary>
    public class Cmds3Tests
    {
        /// <summary>Each layer of the drawing as "colour on|off", with " *" for the current one.</summary>
        private static Dictionary<string, string> Capas(Acad acad)
        {
            // Keyed by layer name, so each layer appears once; the lambda below fills it.
            Dictionary<string, string> capas = new Dictionary<string, string>();
            Acad.EnUI(() =>
            {
                Database db = acad.Host.Documento.Database;
                // The transaction only reads, so it is disposed without a commit.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                    foreach (ObjectId id in (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead))
                    {
                        LayerTableRecord l = (LayerTableRecord)tr.GetObject(id, OpenMode.ForRead);
                        // Example: a layer with colour index 20 that is on and current gives "20
                        // on *"; the same layer turned off and not current gives "20 off".
                        capas[l.Name] = l.Color.ColorIndex + (l.IsOff ? " off" : " on") + (id == db.Clayer ? " *" : "");
                    }
            });
            return capas;
        }

        /// <summary>
        /// Splitting with no options keeps empty pieces, so n non-overlapping occurrences give n +
        /// 1 pieces: "a,b,a" split on "a" gives "", ",b," and "", so the count is 2.
        /// </summary>
        private static int Veces(string texto, string parte) => texto.Split(new[] { parte }, 0).Length - 1;

        private static string Temporal(string extension, string texto = null)
        {
            // GetRandomFileName brings its own random name and extension, so the path ends like
            // "cmds3_xxxxxxxx.yyy.kml" and changes from call to call.
            string ruta = Path.Combine(Path.GetTempPath(), "cmds3_" + Path.GetRandomFileName() + extension);
            // With no text, only the path is made, and the command under test creates the file.
            if (texto != null) File.WriteAllText(ruta, texto);
            return ruta;
        }

        [Fact]
        public void KmlExportadoEnWgs84YLeidoDeVueltaEnUtm19S()
        {
            Acad acad = new Acad().Iniciar(TipoRegistroPredio.Edificio);
            // A 20 by 30 lot on C_LOTE and a 10 by 10 floor on C_NIVEL_P_001 give the export one
            // placemark for each folder.
            acad.Run("LAYER", "C_LOTE", "");
            acad.Run("PLINE", "600000,8200000", "600020,8200000", "600020,8200030", "600000,8200030", "C");
            acad.Run("LAYER", "C_NIVEL_P_001", "");
            acad.Run("PLINE", "600002,8200002", "600012,8200002", "600012,8200012", "600002,8200012", "C");
            // Tags the floor just drawn as block 1, answering with the handle of the last entity.
            acad.Run("c_bloque", "1", acad.Host.Ultimo.Handle.ToString());
            string kml = Temporal(".kml"), kmz = Temporal(".kmz");

            // The dialog answer gives the export its file name, and the success message must echo
            // that same path.
            Assert.Contains("Se exportó el Archivo: " + kml, acad.Dialogo(f => Acad.Archivo(f, kml)).Run("c_exportarkml"));
            string texto = File.ReadAllText(kml);
            // The lot's corner (600000, 8200000) in UTM 19S is this longitude, latitude (checked apart with the
            // transverse Mercator series), in its "Lote" folder; the floor polygon goes to "Pisos" at height 3.
            Assert.Contains("<name>Lote</name>", texto);
            Assert.Matches(@"<coordinates>-68\.064073547\d*,-16\.278763497\d*,0 ", texto);
            Assert.Contains("<name>Pisos</name>", texto);
            Assert.Matches(@"<color>ff0066ff</color>\s*<width>2</width>[\s\S]*,3 ", texto);

            // Reading the file back converts to UTM again, so the lot returns to its exact corners
            // on layer TEMP_GOOGLE_PLG.
            string leido = acad.Dialogo(f => Acad.Archivo(f, kml)).Run("c_importarkml");
            Assert.Contains("Placemark encontrados: 2", leido);
            Assert.Contains("Se crearon 2 polygonos, 0 lineas y 0 puntos.", leido);
            string lista = acad.Run("LIST", "ALL");
            Assert.Contains("Layer: TEMP_GOOGLE_PLG  Color: BYLAYER\n  at point (600000,8200000)\n  at point (600020,8200000)\n"
                + "  at point (600020,8200030)\n  at point (600000,8200030)\n", lista.Replace("\r", ""));
            // Area 100 and length 40 are the 10 by 10 floor: 10·10 and 4·10.
            Assert.Equal(2, Veces(lista, "Closed  area 100  length 40")); // the floor and its copy read back
            // The import layer has colour 8, is on, and is not made current.
            Assert.Equal("8 on", Capas(acad)["TEMP_GOOGLE_PLG"]);

            // KMZ: the KML zipped as doc.kml, read back the same way.
            acad.Dialogo(f => Acad.Archivo(f, kmz)).Run("c_exportarkml");
            // The same file name answers both the export and the import dialogs.
            Assert.Contains("Se crearon 2 polygonos", acad.Dialogo(f => Acad.Archivo(f, kmz)).Run("c_importarkml"));

            // A LineString becomes an open polyline; a named Point a point with its name beside it.
            string lineaYPunto = Temporal(".kml", "<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document>"
                + "<Placemark><LineString><coordinates>-68.0640735470575,-16.2787634971517 -68.0638876657101,-16.2784915003413</coordinates></LineString></Placemark>"
                + "<Placemark><name>Hito 1</name><Point><coordinates>-68.0638863798248,-16.2787626692277,0</coordinates></Point></Placemark>"
                + "</Document></kml>");
            // The LineString's two points come back as the lot corners (600000,8200000) and
            // (600020,8200030), and the Point comes back as (600020,8200000).
            Assert.Contains("Se crearon 0 polygonos, 1 lineas y 1 puntos.", acad.Dialogo(f => Acad.Archivo(f, lineaYPunto)).Run("c_importarkml"));
            // Carriage returns are stripped so that the multi-line expectations written with "\n"
            // match.
            lista = acad.Run("LIST", "ALL").Replace("\r", "");
            Assert.Contains("Layer: TEMP_GOOGLE_ARC  Color: BYLAYER\n  at point (600000,8200000)\n  at point (600020,8200030)\n  Open", lista);
            // The point itself is a DBPoint, and its name is a separate text on TEMP_GOOGLE_PNT.
            Assert.Contains("DBPoint  Handle", lista);
            Assert.Contains("Layer: TEMP_GOOGLE_PNT  Color: BYLAYER\n  text \"Hito 1\"  at point (600020,8200000)", lista);
            foreach (string f in new[] { kml, kmz, lineaYPunto }) File.Delete(f);
        }

        [Fact]
        public void GmlCadaAnilloEsUnaPolilineaCerrada()
        {
            // No Iniciar: GML import runs without the initial parameters.
            Acad acad = new Acad();
            string gml = Temporal(".gml", "<wfs:FeatureCollection xmlns:wfs=\"http://www.opengis.net/wfs\" xmlns:gml=\"http://www.opengis.net/gml\">"
                + "<gml:featureMember><gml:Polygon><gml:outerBoundaryIs><gml:LinearRing><gml:coordinates>0,0 30,0 30,20 0,20 0,0</gml:coordinates></gml:LinearRing></gml:outerBoundaryIs>"
                + "<gml:innerBoundaryIs><gml:LinearRing><gml:coordinates>5,5 10,5 10,10 5,5</gml:coordinates></gml:LinearRing></gml:innerBoundaryIs></gml:Polygon></gml:featureMember>"
                + "</wfs:FeatureCollection>");
            string salida = acad.Dialogo(f => Acad.Archivo(f, gml)).Run("c_importarxml");
            // The import has finished by now, so the file can go before the checks.
            File.Delete(gml);
            Assert.Contains("Poligonos encontrados: 1", salida);
            // One Polygon with an outer and an inner ring gives two closed polylines.
            Assert.Contains("Se crearon 2 polygonos.", salida);
            string lista = acad.Run("LIST", "ALL");
            Assert.Contains("Layer: TEMP_CATASTROXML", lista);
            // The outer ring is 30 by 20: area 30·20 = 600 and perimeter 2·(30+20) = 100.
            Assert.Contains("Closed  area 600  length 100", lista);
            // The inner triangle (5,5), (10,5), (10,10) has legs of 5, so its area is 5·5/2 =
            // 12.5.
            Assert.Contains("Closed  area 12.5", lista);
            Assert.Equal("8 on", Capas(acad)["TEMP_CATASTROXML"]);
        }

        [Fact]
        public void ImportarLotesYManzanaRestringidosPorDominio()
        {
            Acad acad = new Acad();
            foreach (string cmd in new[] { "c_importarlotes", "c_importarmanzana" })
            {
                // The code "1-23-456" is offered, but the refusal comes before any "Código" prompt
                // is shown.
                string salida = acad.Run(cmd, "1-23-456");
                Assert.Contains("Este comando esta restringido y no puede ser utilizado en este ambito.", salida);
                Assert.DoesNotContain("Código", salida);
            }
            // Being refused, neither command creates the CatastroLote layer.
            Assert.DoesNotContain("CatastroLote", Capas(acad).Keys);
        }

        [Fact]
        public void NivelLeeNivelYGrupoDeLaCapaYEnciendeOApagaPorGrupo()
        {
            Acad acad = new Acad().Iniciar(TipoRegistroPredio.Construccion, 1, 2, 1);
            // The later checks show LAYER leaves C_NIVEL_S_001 current, so c_nivel starts from
            // basement level -1 in group Sotanos, and the answer "2" moves to floor 2.
            acad.Run("LAYER", "C_NIVEL_S_001", "");
            string salida = acad.Run("c_nivel", "2");
            Assert.Contains("Nivel Actual -1, grupo Actual Sotanos", salida);
            Assert.Contains("Capa Nivel Actual: \"C_NIVEL_P_002\"", salida);
            // C_NIVEL_P_002 has colour 20 and is on and current.
            Assert.Equal("20 on *", Capas(acad)["C_NIVEL_P_002"]);

            // "Ninguno" turns off the lot and level layers but leaves C_REFERENCIAS on.
            acad.Run("c_nivel", "Ninguno");
            Dictionary<string, string> capas = Capas(acad);
            foreach (string c in new[] { "C_LOTE", "C_NIVEL_P_001", "C_NIVEL_S_001" }) Assert.EndsWith(" off", capas[c]);
            Assert.Equal("7 on", capas["C_REFERENCIAS"]);

            // Level 2 is the top level here, so "Arriba" is refused.
            Assert.Contains("Se alcanso el número máximo de niveles '2'", acad.Run("c_nivel", "Arriba"));
            // The printed level and group are those before the move; "Lote" then makes C_LOTE
            // current and turns floor 1 off.
            salida = acad.Run("c_nivel", "Lote");
            Assert.Contains("Nivel Actual 2, grupo Actual Pisos", salida);
            capas = Capas(acad);
            Assert.Equal("150 on *", capas["C_LOTE"]);
            Assert.Equal("20 off", capas["C_NIVEL_P_001"]);

            // "Debajo" from the lot goes to basement 1, which has colour 30.
            acad.Run("c_nivel", "Debajo");
            Assert.Equal("30 on *", Capas(acad)["C_NIVEL_S_001"]);
            acad.Run("c_nivel", "Todo");
            Assert.DoesNotContain(Capas(acad).Values, v => v.Contains("off"));
        }

        [Fact]
        public void CapasComplementariasObservacionesYTerreno3dSeCreanYSeApagan()
        {
            Acad acad = new Acad().Iniciar(TipoRegistroPredio.Construccion, 1, 1, 1);
            // These three commands create the "_AC" layers of floor 1 and basement 1, the AMC
            // layers, TEMP_OBSERVACIONES and TERRENO_3D, with the colours asserted below.
            acad.Run("c_crearcapascomplem");
            acad.Run("c_crearcapaobserv");
            acad.Run("c_crearcapaterreno3d");
            // C_NIVEL_P_001_X is an excess "_X" layer made by hand, for c_excedentesoff to act on.
            acad.Run("LAYER", "C_NIVEL_P_001_X", "");
            Dictionary<string, string> capas = Capas(acad);
            Assert.Equal("61 on", capas["C_NIVEL_P_001_AC"]);
            Assert.Equal("61 on", capas["C_NIVEL_S_001_AC"]);
            Assert.Equal("124 on", capas["AMC_TORRE"]);
            Assert.Equal("122 on", capas["AMC_ZOCALO"]);
            Assert.Equal("113 on", capas["AMC_SEMISOTANO"]);
            Assert.Equal("111 on", capas["AMC_SOTANO"]);
            Assert.Equal("241 on", capas["TEMP_OBSERVACIONES"]);
            Assert.Equal("43 on", capas["TERRENO_3D"]);

            // The three commands switch off the "_X", "_AC" and AMC layers, while the plain level
            // layer and the observations layer stay on.
            acad.Run("c_excedentesoff");
            acad.Run("c_complementariasoff");
            acad.Run("c_capasamcoff");
            capas = Capas(acad);
            foreach (string c in new[] { "C_NIVEL_P_001_X", "C_NIVEL_P_001_AC", "C_NIVEL_S_001_AC", "AMC_TORRE", "AMC_ZOCALO", "AMC_SEMISOTANO", "AMC_SOTANO" })
                Assert.Contains(" off", capas[c]);
            Assert.Equal("20 on", capas["C_NIVEL_P_001"]);
            Assert.Equal("241 on", capas["TEMP_OBSERVACIONES"]);
        }

        [Fact]
        public void BloqueSeAsignaAPoligonosDelGrupoDeConstruccionYSeMuestra()
        {
            Acad acad = new Acad().Iniciar(TipoRegistroPredio.Construccion, 2, 1, 1);
            string[] h = new string[4];
            // The heights run from 5 to 8 (i + 5); the fourth polygon, h[3], is never given to
            // c_bloque.
            string[] capas = { "C_NIVEL_P_001", "C_NIVEL_S_001_X", "C_LOTE", "C_NIVEL_P_001" };
            for (int i = 0; i < 4; i++)
            {
                acad.Run("LAYER", capas[i], "");
                acad.Run("PLINE", "0,0", "10,0", "10," + (i + 5), "C");
                h[i] = acad.Host.Ultimo.Handle.ToString();
            }
            // The filter by layer group keeps the floor and basement polygons and leaves out the lot's.
            string salida = acad.Run("c_bloque", "2", h[0] + " " + h[1] + " " + h[2]);
            // Three handles are given, and the C_LOTE polygon is filtered out, so exactly two
            // polygons get the block 2 Xrecord.
            Assert.Contains("Número de Bloque a asignar <1>", salida);
            Assert.Contains("3 encontrado(s), 1 filtrado(s)", salida);
            string lista = acad.Run("LIST", h[0] + " " + h[1] + " " + h[2]);
            Assert.Equal(2, Veces(lista, "Xrecord CATASTRO_ID_BLOQUE: (90 2) (1 BLOQUE_02)"));

            // The "_X" layer passes the group filter, so h[1] carries block 2.
            Assert.Contains("IdBloque = 2.", acad.Run("c_verbloque", h[1]));
            Assert.Contains("IdBloque = 1.", acad.Run("c_verbloque", h[3])); // untagged: the first block
            // The last number given (USERI5) is the next default.
            Assert.Contains("Número de Bloque a asignar <2>", acad.Run("c_bloque", ""));
            // No command in the sequence left an error on the host.
            Assert.Null(acad.Error);
        }

        [Fact]
        public void SinParametrosInicialesTipoDeRegistroNoPermitidoODialogoCancelado()
        {
            Acad acad = new Acad();
            // c_nivel needs Iniciar first.
            Assert.Contains("Primero debe definir los parametros iniciales.", acad.Run("c_nivel"));

            acad.Iniciar(TipoRegistroPredio.Lote);
            // The Lote register type refuses c_bloque, even with parameters set.
            Assert.Contains("Asignar bloques no esta permitido en tipo de registro Lote.", acad.Run("c_bloque"));

            // Unanswered, the file dialog is cancelled: nothing is read, written nor drawn.
            Assert.DoesNotContain("Se exportó", acad.Run("c_exportarkml"));
            Assert.DoesNotContain("Placemark", acad.Run("c_importarkml"));
            Assert.DoesNotContain("TEMP_GOOGLE_PLG", Capas(acad).Keys);
        }
    }
}
