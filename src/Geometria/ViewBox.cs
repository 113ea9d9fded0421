using System;

namespace BRIVINO.Catastro.Geometria
{
    /// <summary>
    /// A drawing box of Ancho x Alto dots (DPI dots per inch) onto which a view of the drawing
    /// (metres) is fitted; GetScale gives the denominator N of the scale 1:N of that fit.
    /// </summary>
    public class ViewBox
    {
        private readonly double ancho;
        private readonly double alto;
        private Envelope vista;

        public double DPI { get; set; }

        public ViewBox(double ancho, double alto)
        {
            this.ancho = ancho;
            this.alto = alto;
            DPI = 96;
        }

        public void SetView(Envelope env)
        {
            vista = env;
        }

        /// <summary>Scale denominator at which the whole view fits in the box.</summary>
        public double GetScale()
        {
            double metrosPorPunto = 0.0254 / DPI;
            double ex = Math.Abs(vista.Right - vista.Left) / (ancho * metrosPorPunto);
            double ey = Math.Abs(vista.Top - vista.Bottom) / (alto * metrosPorPunto);
            return Math.Max(ex, ey);
        }
    }
}
