/*
 * Draws a property's cadastral record sheet onto a Graphics as the pages of a DocumentoPaginas.
 * Crear picks the sheet class from the photographs flag and the record type, and hands it the
 * PredioCatastro that every drawing member reads. The general page stacks the header, the property
 * data, the area table and a detail section, in that order. Each step takes the current top y and
 * returns the y below what it drew, so subclasses replace only Titulo and DibujarDetalle. The lot
 * map and footer are then pinned to the page bottom, while the photograph sheet overrides the page
 * count and the page layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using BRIVINO.Catastro.Datos;

namespace FDRCReporte
{
    /// <summary>
    /// Ficha de registro catastral del predio: para imprimir, ver o escribir en PDF.
    /// </summary>
    public abstract class XFichaBase : DocumentoPaginas
    {
        /// <summary>
        /// Null until SetPredio runs; DibujarPagina and the photo page count dereference it, so a
        /// sheet built without Crear or SetPredio throws when drawn.
        /// </summary>
        protected PredioCatastro predio;

        protected abstract string Titulo { get; }

        public void SetPredio(PredioCatastro predio)
        {
            this.predio = predio;
        }

        public override int NumeroPaginas
        {
            get { return 1; }
        }

        /// <summary>La ficha que corresponde al tipo de registro, o la de fotografias.</summary>
        public static XFichaBase Crear(PredioCatastro predio, bool fotografias)
        {
            XFichaBase ficha;
            // The photographs flag wins over any record type; every TipoRegistro other than the
            // two horizontal-property ones, UnidadPH included, gets XFichaUnifamiliar.
            if (fotografias) ficha = new XFichaFotos();
            else if (predio.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal_Matriz) ficha = new XFichaMatrizPH();
            else if (predio.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal) ficha = new XFichaPropHoriz();
            else ficha = new XFichaUnifamiliar();
            ficha.SetPredio(predio);
            return ficha;
        }

        /// <summary>Datos, superficies, el detalle de la ficha y el mapa del lote con el pie.</summary>
        public override void DibujarPagina(Graphics g, int pagina)
        {
            // pagina is not used here, since the base sheet has a single page.
            float y = DrawUtil.Encabezado(g, Titulo, predio);
            y = DrawUtil.DatosPredio(g, predio, y);
            y = DrawUtil.TablaAreas(g, predio, DrawUtil.MARGEN, y, 120);
            y = DibujarDetalle(g, y);
            // The map is 149 tall for UnidadPH and 124 otherwise, then cut to the room left above
            // the bottom margin and a 6-unit gap, but never below 40: with 20 units left it stays
            // 40 tall and, being pinned to the bottom, overlaps what was drawn above.
            float alto = predio.TipoRegistro == TipoRegistroPredio.UnidadPH ? 149f : 124f;
            alto = Math.Max(40f, Math.Min(alto, DrawUtil.ALTO_PAGINA - DrawUtil.MARGEN - 6 - y));
            RectangleF marco = new RectangleF((DrawUtil.ANCHO_PAGINA - DrawUtil.ANCHO_MAPA) / 2, DrawUtil.ALTO_PAGINA - DrawUtil.MARGEN - 6 - alto, DrawUtil.ANCHO_MAPA, alto);
            DrawUtil.DibujarMapa(g, marco, predio, DrawUtil.EscalaDibujo(predio), true, true, true, null);
            DrawUtil.Pie(g, predio);
        }

        /// <summary>Tabla de superficies por bloque (SuperficieBloques).</summary>
        protected virtual float DibujarDetalle(Graphics g, float y)
        {
            BloqueCollection sup = predio.SuperficieBloques;
            // With no block data the y comes back unchanged and no table is drawn.
            if (sup == null || sup.NumeroBloques == 0) return y;
            // Columns are Descripcion, one B1..Bn per block, and Total, so 3 blocks give 5
            // headings; each row holds the item's description, its values and their sum.
            string[] cabecera = new[] { "Descripcion" }.Concat(Enumerable.Range(1, sup.NumeroBloques).Select(i => "B" + i)).Concat(new[] { "Total" }).ToArray();
            List<string[]> filas = sup.Items.Select(it => new[] { it.Descripcion }
                .Concat(it.Valores.Select(v => DrawUtil.Numero((double)v))).Concat(new[] { DrawUtil.Numero((double)it.SumarValores()) }).ToArray()).ToList();
            return DrawUtil.Tabla(g, "SUPERFICIES POR BLOQUE (m2)", cabecera, filas, DrawUtil.MARGEN, y, DrawUtil.ANCHO_PAGINA - 2 * DrawUtil.MARGEN);
        }
    }

    public class XFichaUnifamiliar : XFichaBase
    {
        protected override string Titulo
        {
            get { return "FICHA DE REGISTRO CATASTRAL"; }
        }
    }

    /// <summary>Predio matriz de propiedad horizontal: bloques y sus unidades PH.</summary>
    public class XFichaMatrizPH : XFichaBase
    {
        protected override string Titulo
        {
            get { return "FICHA CATASTRAL - PREDIO MATRIZ PH"; }
        }

        protected override float DibujarDetalle(Graphics g, float y)
        {
            // The block table comes first, and the units table starts at the y it returns.
            y = base.DibujarDetalle(g, y);
            if (predio.UnidadesPH == null || predio.UnidadesPH.Count == 0) return y;
            List<string[]> filas = predio.UnidadesPH.Select(u => new[] { u.Descripcion, u.NumeroPH, u.Ubicacion, DrawUtil.Numero(u.Superficies.Sum(s => s.Superficie)) }).ToList();
            return DrawUtil.Tabla(g, "UNIDADES DE PROPIEDAD HORIZONTAL", new[] { "Descripcion", "Numero PH", "Ubicacion", "Superficie" }, filas,
                DrawUtil.MARGEN, y, DrawUtil.ANCHO_PAGINA - 2 * DrawUtil.MARGEN);
        }
    }

    /// <summary>Unidad de propiedad horizontal: sus superficies por tipo de poligono PH.</summary>
    public class XFichaPropHoriz : XFichaBase
    {
        protected override string Titulo
        {
            get { return "FICHA CATASTRAL - PROPIEDAD HORIZONTAL"; }
        }

        protected override float DibujarDetalle(Graphics g, float y)
        {
            Fraccionamiento u = predio.UnidadPH;
            if (u == null) return y;
            y = DrawUtil.Campo(g, "Unidad PH", u.NumeroPH + " " + u.Descripcion + " (" + u.Ubicacion + ")", DrawUtil.MARGEN, y);
            List<string[]> filas = u.Superficies.Select(s => new[] { Fraccionamiento.GetDescripcionPH(predio.ModoPH, s.Tipo), DrawUtil.Numero(s.Superficie) }).ToList();
            return DrawUtil.Tabla(g, "SUPERFICIES DE LA UNIDAD (m2)", new[] { "Tipo", "Superficie" }, filas, DrawUtil.MARGEN, y, 120);
        }
    }

    /// <summary>Las fotografias del predio, dos por pagina con su descripcion.</summary>
    public class XFichaFotos : XFichaBase
    {
        private const int FOTOS_POR_PAGINA = 2;

        protected override string Titulo
        {
            get { return "FOTOGRAFIAS DEL PREDIO"; }
        }

        public override int NumeroPaginas
        {
            // This is a ceiling division by two: 5 photos give (5 + 1) / 2 = 3 pages, and 0 photos
            // still give 1 page with only the header and footer.
            get { return Math.Max(1, (predio.Fotos.Count + FOTOS_POR_PAGINA - 1) / FOTOS_POR_PAGINA); }
        }

        public override void DibujarPagina(Graphics g, int pagina)
        {
            float y = DrawUtil.Encabezado(g, Titulo, predio);
            float ancho = DrawUtil.ANCHO_PAGINA - 2 * DrawUtil.MARGEN;
            // Each box gets an even share of the height below the header, less 8 for its caption.
            float alto = (DrawUtil.ALTO_PAGINA - DrawUtil.MARGEN - 6 - y) / FOTOS_POR_PAGINA - 8;
            // pagina counts from 0, so page 1 shows the photos at positions 2 and 3, and the last
            // page may hold just one.
            foreach (ItemFoto foto in predio.Fotos.Skip(pagina * FOTOS_POR_PAGINA).Take(FOTOS_POR_PAGINA))
            {
                RectangleF caja = new RectangleF(DrawUtil.MARGEN, y, ancho, alto);
                using (Pen p = new Pen(Color.Black, 0.2f)) g.DrawRectangle(p, caja.X, caja.Y, caja.Width, caja.Height);
                if (foto.Imagen != null)
                    using (Image img = Image.FromStream(new MemoryStream(foto.Imagen)))
                    {
                        // Scales the image to fit the box less one unit on each side, keeping its
                        // aspect ratio: a 1800x600 image in a 180x100 box gets f = min(178/1800,
                        // 98/600) ≈ 0.099, so it is drawn 178 by about 59 and centred vertically.
                        float f = Math.Min((caja.Width - 2) / img.Width, (caja.Height - 2) / img.Height);
                        float w = img.Width * f, h = img.Height * f;
                        g.DrawImage(img, caja.X + (caja.Width - w) / 2, caja.Y + (caja.Height - h) / 2, w, h);
                    }
                // The caption falls back to the file name when the description is blank, and the
                // next box starts 3 below this caption rather than below the box.
                y = DrawUtil.Texto(g, string.IsNullOrWhiteSpace(foto.Descripcion) ? foto.NombreArchivo : foto.Descripcion, DrawUtil.FuenteTexto, DrawUtil.MARGEN, caja.Bottom + 1) + 3;
            }
            DrawUtil.Pie(g, predio);
        }
    }
}
