/*
 * Keeps an axis-aligned bounding rectangle that grows point by point through Extend, starting
 * empty so the first point sets every side. Another envelope is merged by extending to its two
 * corners, and SetSize and ReSize resize around the current centre. ToString and Parse round-trip
 * the four sides as invariant-culture text.
 */
using System;
using System.Globalization;

namespace BRIVINO.Catastro.Geometria
{
    /// <summary>
    /// Rectangulo envolvente; vacio hasta el primer Extend
    /// </summary>
    public class Envelope
    {
        /// <summary>
        /// While true, the sides hold no extent and stay at their default 0.
        /// </summary>
        private bool vacio = true;
        private double left, bottom, right, top;

        public Envelope()
        {
        }

        public Envelope(double x1, double y1, double x2, double y2)
        {
            // Going through Extend orders swapped corners: (5,1,2,4) gives Left 2, Bottom 1, Right
            // 5, Top 4.
            Extend(x1, y1);
            Extend(x2, y2);
        }

        public bool IsEmpty { get { return vacio; } }
        public double Left { get { return left; } }
        public double Bottom { get { return bottom; } }
        public double Right { get { return right; } }
        public double Top { get { return top; } }
        public double Width { get { return right - left; } }
        public double Height { get { return top - bottom; } }

        public void Extend(double x, double y)
        {
            // The first point becomes all four sides, so the initial zeros never act as bounds.
            if (vacio)
            {
                left = right = x;
                bottom = top = y;
                vacio = false;
                return;
            }
            left = Math.Min(left, x);
            right = Math.Max(right, x);
            bottom = Math.Min(bottom, y);
            top = Math.Max(top, y);
        }

        public void Extend(Envelope env)
        {
            // Extending to the lower-left and upper-right corners covers the whole other
            // rectangle.
            if (env == null || env.IsEmpty) return;
            Extend(env.Left, env.Bottom);
            Extend(env.Right, env.Top);
        }

        /// <summary>
        /// Cambia el tamaño manteniendo el centro
        /// </summary>
        public void SetSize(double ancho, double alto)
        {
            // Example: sides 0,0,10,4 with SetSize(20,8) keep the centre (5,2) and become
            // -5,-2,15,6.
            double cx = (left + right) / 2, cy = (bottom + top) / 2;
            left = cx - ancho / 2;
            right = cx + ancho / 2;
            bottom = cy - alto / 2;
            top = cy + alto / 2;
        }

        /// <summary>
        /// Escala el tamaño por el factor, manteniendo el centro
        /// </summary>
        public void ReSize(double factor)
        {
            SetSize(Width * factor, Height * factor);
        }

        /// <summary>
        /// "Left,Bottom,Right,Top" en cultura invariante (lo que Parse lee)
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", left, bottom, right, top);
        }

        /// <summary>
        /// Lee el texto de ToString; null si no es valido
        /// </summary>
        public static Envelope Parse(string texto)
        {
            // Null is read as empty text, which splits into one part and so fails the count check.
            string[] v = (texto ?? "").Split(',');
            double[] d = new double[4];
            if (v.Length != 4) return null;
            for (int i = 0; i < 4; i++)
                if (!double.TryParse(v[i], NumberStyles.Float, CultureInfo.InvariantCulture, out d[i])) return null;
            return new Envelope(d[0], d[1], d[2], d[3]);
        }
    }
}
