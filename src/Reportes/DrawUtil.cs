using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Geometria;
using BRIVINO.Catastro.Formulario;

namespace FDRCReporte
{
    /// <summary>
    /// Dibujo comun de las fichas, de la hoja de levantamiento y de la imagen del mapa. Todo se
    /// dibuja en milimetros (ver PrepararMm) sobre una imagen o la impresora.
    /// </summary>
    public static class DrawUtil
    {
        /// <summary>Hoja carta y su margen, en mm.</summary>
        public const float ANCHO_PAGINA = 215.9f;
        public const float ALTO_PAGINA = 279.4f;
        public const float MARGEN = 10f;
        /// <summary>Ancho del recuadro del mapa de la ficha, en mm.</summary>
        public const float ANCHO_MAPA = 149f;

        /// <summary>Fuentes con su tamano en mm (unidades del mundo).</summary>
        public static readonly Font FuenteTitulo = new Font(FontFamily.GenericSansSerif, 4.5f, FontStyle.Bold, GraphicsUnit.World);
        public static readonly Font FuenteEtiqueta = new Font(FontFamily.GenericSansSerif, 2.8f, FontStyle.Bold, GraphicsUnit.World);
        public static readonly Font FuenteTexto = new Font(FontFamily.GenericSansSerif, 2.8f, FontStyle.Regular, GraphicsUnit.World);

        /// <summary>
        /// Mapa del predio de ANCHO_MAPA x altura mm a dpi puntos por pulgada, a la escala 1:escala
        /// (o la menor que contenga el lote); con marco, texto de escala y flecha del norte si se piden.
        /// </summary>
        public static Bitmap MapaToImage(PredioCatastro predio, float dpi, float altura, int escala, bool conMarco, bool conEscala, bool conNorte)
        {
            Bitmap bmp = NuevaImagen(ANCHO_MAPA, altura, dpi);
            using (Graphics g = GraficoMm(bmp))
                DibujarMapa(g, new RectangleF(0, 0, ANCHO_MAPA, altura), predio, escala, conMarco, conEscala, conNorte, null);
            return bmp;
        }

        /// <summary>Imagen blanca de ancho x alto mm a dpi.</summary>
        public static Bitmap NuevaImagen(float ancho, float alto, float dpi)
        {
            Bitmap bmp = new Bitmap(Math.Max(1, (int)Math.Round(ancho / 25.4 * dpi)), Math.Max(1, (int)Math.Round(alto / 25.4 * dpi)));
            bmp.SetResolution(dpi, dpi);
            using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.White);
            return bmp;
        }

        /// <summary>Graphics de la imagen, en milimetros.</summary>
        public static Graphics GraficoMm(Image img)
        {
            Graphics g = Graphics.FromImage(img);
            PrepararMm(g);
            return g;
        }

        /// <summary>Unidades del mundo en mm sobre los puntos del dispositivo (imagen o impresora).</summary>
        public static void PrepararMm(Graphics g)
        {
            g.PageUnit = GraphicsUnit.Pixel;
            g.ScaleTransform(g.DpiX / 25.4f, g.DpiY / 25.4f);
            g.SmoothingMode = SmoothingMode.AntiAlias;
        }

        public static string Numero(double valor)
        {
            return valor.ToString(Utility.NumFormato2, Utility.NFI);
        }

        /// <summary>Escala del dibujo guardada en el registro (ESCALA_DIBUJO), 200 si no hay.</summary>
        public static double EscalaDibujo(PredioCatastro predio)
        {
            double escala;
            return double.TryParse(predio.GetAttribute("ESCALA_DIBUJO"), NumberStyles.Float, CultureInfo.InvariantCulture, out escala) && escala > 0 ? escala : 200;
        }

        /// <summary>Convierte coordenadas del dibujo (m) a mm del marco, centrado en (cx,cy) a 1:escala.</summary>
        public static Func<double, double, PointF> Transformacion(RectangleF marco, double cx, double cy, double escala)
        {
            double f = 1000.0 / escala;
            double mx = marco.X + marco.Width / 2.0, my = marco.Y + marco.Height / 2.0;
            return (x, y) => new PointF((float)(mx + (x - cx) * f), (float)(my - (y - cy) * f));
        }

        /// <summary>Entidades de una capa (ninguna si la capa es null).</summary>
        public static IEnumerable<Entidad> Entidades(CapaDibujo capa)
        {
            return capa == null || capa.Entidades == null ? Enumerable.Empty<Entidad>() : capa.Entidades;
        }

        public static IEnumerable<Entidad> Entidades(IEnumerable<CapaDibujo> capas)
        {
            return capas == null ? Enumerable.Empty<Entidad>() : capas.SelectMany(c => Entidades(c));
        }

        /// <summary>El poligono del lote: las entidades de CapaLote o PoligonoLote.</summary>
        public static List<Entidad> EntidadesLote(PredioCatastro predio)
        {
            List<Entidad> lote = Entidades(predio.CapaLote).ToList();
            if (lote.Count == 0 && predio.PoligonoLote != null) lote.Add(predio.PoligonoLote);
            return lote;
        }

        public static Envelope EnvelopeDe(IEnumerable<Entidad> entidades)
        {
            Envelope env = new Envelope();
            foreach (Entidad e in entidades) env.Extend(e.GetEnvelope());
            return env;
        }

        /// <summary>Dibuja las entidades: lineas por sus coordenadas, textos a su altura.</summary>
        public static void DibujarEntidades(Graphics g, Func<double, double, PointF> tr, IEnumerable<Entidad> entidades, Pen pluma)
        {
            foreach (Entidad e in entidades)
            {
                ETexto et = e as ETexto;
                MLTexto mt = e as MLTexto;
                if (et != null || mt != null)
                {
                    Punto pos = et != null ? et.Posicion : mt.Posicion;
                    double altoTexto = et != null ? et.AlturaTexto : mt.AlturaTexto;
                    string texto = et != null ? et.Texto : mt.Contenido;
                    if (pos == null || string.IsNullOrEmpty(texto)) continue;
                    PointF p = tr(pos.X, pos.Y);
                    float alto = Math.Max(0.5f, (float)altoTexto * (tr(pos.X + 1, pos.Y).X - p.X));
                    GraphicsState st = g.Save();
                    g.TranslateTransform(p.X, p.Y);
                    g.RotateTransform((float)(-(et != null ? et.Rotacion : mt.Rotacion) * 180 / Math.PI));
                    using (Font fuente = new Font(FontFamily.GenericSansSerif, alto * 1.4f, GraphicsUnit.World))
                    using (Brush b = new SolidBrush(pluma.Color))
                        g.DrawString(texto, fuente, b, 0, et != null ? -alto * 1.6f : 0);
                    g.Restore(st);
                    continue;
                }
                PointF[] puntos = e.Coordenadas().Select(p => tr(p.X, p.Y)).ToArray();
                if (puntos.Length > 1) g.DrawLines(pluma, puntos);
            }
        }

        /// <summary>
        /// El mapa del predio en el marco: areas, vias, capas PH, bloques (con su numero) y el lote,
        /// centrado en el lote a 1:escala, o a la menor escala multiplo de 50 en que el lote cabe.
        /// Las referencias, si se dan, van debajo en gris.
        /// </summary>
        public static void DibujarMapa(Graphics g, RectangleF marco, PredioCatastro predio, double escala, bool conMarco, bool conEscala, bool conNorte, IEnumerable<Entidad> referencias)
        {
            List<Entidad> lote = EntidadesLote(predio);
            List<BloqueEdificado> bloques = predio.Bloques ?? new List<BloqueEdificado>();
            Envelope env = EnvelopeDe(lote);
            if (env.IsEmpty)
                env = EnvelopeDe(bloques.SelectMany(b => Entidades(b.Plantas)).Concat(Entidades(predio.CapaAreas)).Concat(Entidades(predio.CapasPH)));
            double cx = 0, cy = 0;
            if (!env.IsEmpty)
            {
                ViewBox vb = new ViewBox(marco.Width * 0.9, marco.Height * 0.9) { DPI = 25.4 };
                vb.SetView(env);
                escala = Math.Max(escala, Math.Ceiling(vb.GetScale() / 50) * 50);
                cx = (env.Left + env.Right) / 2;
                cy = (env.Bottom + env.Top) / 2;
            }
            Func<double, double, PointF> tr = Transformacion(marco, cx, cy, escala);

            GraphicsState st = g.Save();
            g.SetClip(marco);
            using (Pen pRef = new Pen(Color.Silver, 0.15f))
            using (Pen pArea = new Pen(Color.ForestGreen, 0.2f) { DashStyle = DashStyle.Dash })
            using (Pen pVia = new Pen(Color.Gray, 0.2f))
            using (Pen pPH = new Pen(Color.DarkOrange, 0.2f))
            using (Pen pBloque = new Pen(Color.RoyalBlue, 0.25f))
            using (Pen pLote = new Pen(Color.Black, 0.5f))
            {
                if (referencias != null) DibujarEntidades(g, tr, referencias, pRef);
                DibujarEntidades(g, tr, Entidades(predio.CapaAreas), pArea);
                DibujarEntidades(g, tr, Entidades(predio.CapaVias), pVia);
                DibujarEntidades(g, tr, Entidades(predio.CapasPH), pPH);
                foreach (BloqueEdificado b in bloques)
                {
                    List<Entidad> plantas = Entidades(b.Plantas).ToList();
                    DibujarEntidades(g, tr, plantas, pBloque);
                    Envelope eb = EnvelopeDe(plantas);
                    if (!eb.IsEmpty)
                    {
                        PointF c = tr((eb.Left + eb.Right) / 2, (eb.Bottom + eb.Top) / 2);
                        g.DrawString("B" + b.Numero, FuenteEtiqueta, Brushes.RoyalBlue, c.X - 2.5f, c.Y - 1.5f);
                    }
                }
                DibujarEntidades(g, tr, lote, pLote);
            }
            g.Restore(st);

            if (conMarco)
                using (Pen p = new Pen(Color.Black, 0.3f)) g.DrawRectangle(p, marco.X, marco.Y, marco.Width, marco.Height);
            if (conEscala)
                g.DrawString("Escala 1:" + escala.ToString("0", CultureInfo.InvariantCulture), FuenteTexto, Brushes.Black, marco.X + 2, marco.Bottom - 5);
            if (conNorte)
                DibujarNorte(g, marco.Right - 8, marco.Y + 3);
        }

        /// <summary>Flecha del norte de 10 mm con su punta en (x,y).</summary>
        public static void DibujarNorte(Graphics g, float x, float y)
        {
            g.FillPolygon(Brushes.Black, new[] { new PointF(x, y + 3), new PointF(x + 2.5f, y + 13), new PointF(x, y + 10.5f), new PointF(x - 2.5f, y + 13) });
            g.DrawString("N", FuenteEtiqueta, Brushes.Black, x - 1.5f, y - 1);
        }

        /// <summary>Texto en (x,y); devuelve la y de la linea siguiente.</summary>
        public static float Texto(Graphics g, string texto, Font fuente, float x, float y)
        {
            g.DrawString(texto ?? "", fuente, Brushes.Black, x, y);
            return y + fuente.Size * 1.25f;
        }

        /// <summary>"Etiqueta: valor" en (x,y); devuelve la y de la linea siguiente.</summary>
        public static float Campo(Graphics g, string etiqueta, string valor, float x, float y)
        {
            g.DrawString(etiqueta + ":", FuenteEtiqueta, Brushes.Black, x, y);
            return Texto(g, valor, FuenteTexto, x + 45, y);
        }

        /// <summary>
        /// Tabla con titulo y cabecera, de ancho dado desde x; la primera columna es el doble de
        /// ancha. Devuelve la y bajo la tabla.
        /// </summary>
        public static float Tabla(Graphics g, string titulo, string[] cabecera, List<string[]> filas, float x, float y, float ancho)
        {
            y = Texto(g, titulo, FuenteEtiqueta, x, y);
            float col = ancho / (cabecera.Length + 1), fila = 4.5f;
            using (Pen p = new Pen(Color.Black, 0.15f))
            {
                foreach (string[] celdas in new[] { cabecera }.Concat(filas))
                {
                    Font fuente = celdas == cabecera ? FuenteEtiqueta : FuenteTexto;
                    float cx = x;
                    for (int i = 0; i < cabecera.Length; i++)
                    {
                        float w = i == 0 ? 2 * col : col;
                        g.DrawRectangle(p, cx, y, w, fila);
                        if (i < celdas.Length)
                            g.DrawString(celdas[i], fuente, Brushes.Black, new RectangleF(cx + 0.5f, y + 0.5f, w - 1, fila - 0.5f));
                        cx += w;
                    }
                    y += fila;
                }
            }
            return y + 3;
        }

        /// <summary>Titulo de la hoja con el tipo de registro y el codigo; devuelve la y siguiente.</summary>
        public static float Encabezado(Graphics g, string titulo, PredioCatastro predio)
        {
            float y = Texto(g, titulo, FuenteTitulo, MARGEN, MARGEN);
            y = Campo(g, "Tipo de registro", Utility.GetEnumDescription(predio.TipoRegistro), MARGEN, y);
            y = Campo(g, "Codigo catastral", predio.CodigoCatastral == null ? "" : string.Join("-", predio.CodigoCatastral.ToArrayString()), MARGEN, y);
            using (Pen p = new Pen(Color.Black, 0.3f)) g.DrawLine(p, MARGEN, y + 1, ANCHO_PAGINA - MARGEN, y + 1);
            return y + 3;
        }

        /// <summary>Propietarios, direccion, derecho propietario y servicios; devuelve la y siguiente.</summary>
        public static float DatosPredio(Graphics g, PredioCatastro predio, float y)
        {
            foreach (Propietario pr in predio.Propietarios ?? new List<Propietario>())
                y = Campo(g, "Propietario", pr.Nombre + (string.IsNullOrWhiteSpace(pr.Documento) ? "" : " (" + pr.Documento + ")"), MARGEN, y);
            DireccionPredio d = predio.Direccion;
            if (d != null)
            {
                string dir = Utility.GetEnumDescription(d.TipologiaVia) + " " + d.NombreVia;
                if (!string.IsNullOrWhiteSpace(d.Numero)) dir += " N. " + d.Numero;
                if (!string.IsNullOrWhiteSpace(d.Zona)) dir += ", Zona " + d.Zona;
                if (!string.IsNullOrWhiteSpace(d.Edificio)) dir += ", Edificio " + d.Edificio;
                if (!string.IsNullOrWhiteSpace(d.Bloque)) dir += ", Bloque " + d.Bloque;
                y = Campo(g, "Direccion", dir, MARGEN, y);
            }
            if (predio.Frente > 0 || predio.Fondo > 0)
                y = Campo(g, "Frente / Fondo", Numero(predio.Frente) + " m / " + Numero(predio.Fondo) + " m", MARGEN, y);
            foreach (DerechoPropietario dp in predio.ListaDerechoProp ?? new List<DerechoPropietario>())
                y = Campo(g, "Derecho propietario", "Testimonio " + dp.NumeroTestimonio + " de " + dp.Fecha + ", Notario " + dp.Notario + ", Matricula " + dp.Matricula, MARGEN, y);
            ServiciosPredio s = predio.Servicios;
            if (s != null)
            {
                List<string> lista = new List<string>();
                if (s.Agua) lista.Add("Agua");
                if (s.Alcantarillado) lista.Add("Alcantarillado");
                if (s.EnergiaElectrica) lista.Add("Energia electrica");
                if (s.Gas) lista.Add("Gas");
                if (s.Telefono) lista.Add("Telefono");
                y = Campo(g, "Servicios", lista.Count == 0 ? "Ninguno" : string.Join(", ", lista), MARGEN, y);
            }
            return y + 2;
        }

        /// <summary>Superficie de levantamiento, areas identificadas, util y de testimonio.</summary>
        public static float TablaAreas(Graphics g, PredioCatastro predio, float x, float y, float ancho)
        {
            List<string[]> filas = new List<string[]> { new[] { "Superficie de levantamiento", Numero(predio.SuperficieLevantamiento) } };
            if (predio.ListaAreas != null)
                foreach (KeyValuePair<TipoAreaPredio, double> a in predio.ListaAreas)
                    filas.Add(new[] { Utility.GetEnumDescription(a.Key), Numero(a.Value) });
            filas.Add(new[] { "Superficie util", Numero(predio.SuperficieUtil) });
            if (predio.SuperficieTestimonio.HasValue)
                filas.Add(new[] { "Superficie segun testimonio", Numero(predio.SuperficieTestimonio.Value) });
            return Tabla(g, "SUPERFICIES (m2)", new[] { "Descripcion", "Superficie" }, filas, x, y, ancho);
        }

        /// <summary>Profesional responsable y fecha al pie de la hoja.</summary>
        public static void Pie(Graphics g, PredioCatastro predio)
        {
            float y = ALTO_PAGINA - MARGEN - 4;
            string texto = "Profesional responsable: " + predio.GetAttribute("PROFESIONAL_RESPONSABLE") + "  Reg. " +
                predio.GetAttribute("NRO_REGISTRO_PROFESIONAL") + "   Fecha de registro: " + predio.GetAttribute("FECHA_REGISTRO");
            Texto(g, texto, FuenteTexto, MARGEN, y);
        }
    }
}
