using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Geometria;
using FDRCReporte;

namespace BRIVINO.Catastro.Controles.Imprimir
{
    /// <summary>
    /// Hoja del levantamiento topografico (una pagina carta, en mm): datos del predio, el plano del
    /// lote con sus bloques, vias y areas junto a las parcelas de referencia, y el croquis de
    /// ubicacion a EscalaUbicacion sobre el mapa WMS (GetMap) del servidor.
    /// </summary>
    public class PrintFDRCLevTop : DocumentoPaginas
    {
        /// <summary>Resolucion pedida al servidor WMS para el croquis.</summary>
        private const float DPI_WMS = 150f;
        /// <summary>Sistema de coordenadas del dibujo: UTM zona 19 sur.</summary>
        private const string SRS = "EPSG:32719";

        public PredioCatastro Predio { get; set; }
        public List<CapaDibujo> CapasReferencias { get; set; }
        /// <summary>Envolvente (Envelope.ToString) que limita las parcelas de referencia.</summary>
        public string BBoxRef { get; set; }
        public string UrlWmsService { get; set; }
        public string WmsLayers { get; set; }
        public string WmsStyles { get; set; }
        public double EscalaUbicacion { get; set; } = 5000;

        private static readonly RectangleF MarcoUbicacion = new RectangleF(DrawUtil.MARGEN, 188f, 100f, 75f);

        /// <summary>Las entidades de referencia que tocan BBoxRef (todas si no hay BBoxRef).</summary>
        private List<Entidad> Referencias()
        {
            Envelope bbox = Envelope.Parse(BBoxRef);
            return DrawUtil.Entidades(CapasReferencias).Where(e =>
            {
                if (bbox == null) return true;
                Envelope env = e.GetEnvelope();
                return !env.IsEmpty && env.Left <= bbox.Right && env.Right >= bbox.Left && env.Bottom <= bbox.Top && env.Top >= bbox.Bottom;
            }).ToList();
        }

        public override int NumeroPaginas
        {
            get { return 1; }
        }

        /// <summary>El mapa WMS 1.1.1 del croquis de ubicacion centrado en (cx,cy) (UrlWmsService termina en "?").</summary>
        private Image GetMap(double cx, double cy)
        {
            double mx = MarcoUbicacion.Width / 2.0 * EscalaUbicacion / 1000, my = MarcoUbicacion.Height / 2.0 * EscalaUbicacion / 1000;
            string url = UrlWmsService + string.Format(CultureInfo.InvariantCulture,
                "SERVICE=WMS&VERSION=1.1.1&REQUEST=GetMap&LAYERS={0}&STYLES={1}&SRS={2}&BBOX={3},{4},{5},{6}&WIDTH={7}&HEIGHT={8}&FORMAT=image/png",
                WmsLayers, WmsStyles, SRS, cx - mx, cy - my, cx + mx, cy + my,
                (int)Math.Round(MarcoUbicacion.Width / 25.4 * DPI_WMS), (int)Math.Round(MarcoUbicacion.Height / 25.4 * DPI_WMS));
            using (WebResponse resp = WebRequest.Create(url).GetResponse())
            using (Stream s = resp.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                ms.Position = 0;
                using (Image img = Image.FromStream(ms)) return new Bitmap(img);
            }
        }

        public override void DibujarPagina(Graphics g, int pagina)
        {
            List<Entidad> referencias = Referencias();

            float y = DrawUtil.Encabezado(g, "LEVANTAMIENTO TOPOGRAFICO", Predio);
            y = DrawUtil.DatosPredio(g, Predio, y);
            float ancho = DrawUtil.ANCHO_PAGINA - 2 * DrawUtil.MARGEN;
            RectangleF plano = new RectangleF(DrawUtil.MARGEN, y, ancho, Math.Max(40f, MarcoUbicacion.Y - 4 - y));
            DrawUtil.DibujarMapa(g, plano, Predio, DrawUtil.EscalaDibujo(Predio), true, true, true, referencias);

            // croquis de ubicacion: fondo WMS, parcelas de referencia y el lote resaltado
            RectangleF m = MarcoUbicacion;
            // centro del lote (0,0 sin lote)
            Envelope env = DrawUtil.EnvelopeDe(DrawUtil.EntidadesLote(Predio));
            double cx = env.IsEmpty ? 0 : (env.Left + env.Right) / 2, cy = env.IsEmpty ? 0 : (env.Bottom + env.Top) / 2;
            Func<double, double, PointF> tr = DrawUtil.Transformacion(m, cx, cy, EscalaUbicacion);
            g.DrawString("CROQUIS DE UBICACION  Escala 1:" + EscalaUbicacion.ToString("0", CultureInfo.InvariantCulture), DrawUtil.FuenteEtiqueta, Brushes.Black, m.X, m.Y - 4);
            System.Drawing.Drawing2D.GraphicsState st = g.Save();
            g.SetClip(m);
            if (UrlWmsService != null)
                using (Image fondo = GetMap(cx, cy)) g.DrawImage(fondo, m);
            using (Pen pRef = new Pen(Color.DimGray, 0.15f))
            using (Pen pLote = new Pen(Color.Red, 0.5f))
            {
                DrawUtil.DibujarEntidades(g, tr, referencias, pRef);
                DrawUtil.DibujarEntidades(g, tr, DrawUtil.EntidadesLote(Predio), pLote);
            }
            g.Restore(st);
            using (Pen p = new Pen(Color.Black, 0.3f)) g.DrawRectangle(p, m.X, m.Y, m.Width, m.Height);
            DrawUtil.DibujarNorte(g, m.Right - 8, m.Y + 3);

            DrawUtil.TablaAreas(g, Predio, m.Right + 5, m.Y, DrawUtil.ANCHO_PAGINA - DrawUtil.MARGEN - m.Right - 5);
            DrawUtil.Pie(g, Predio);
        }
    }
}
