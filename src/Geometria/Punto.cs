using System;

namespace BRIVINO.Catastro.Geometria
{
    public interface IPunto
    {
        double X { get; }
        double Y { get; }
    }

    [Serializable]
    public class Punto : IPunto
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Punto()
        {
        }

        public Punto(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Vertice de una polilinea; Bulge es la tangente de un cuarto del angulo del arco hacia el
    /// siguiente vertice (0 = tramo recto, positivo = antihorario)
    /// </summary>
    [Serializable]
    public class Vertice : Punto
    {
        public double Bulge { get; set; }

        public Vertice()
        {
        }

        public Vertice(double x, double y) : base(x, y)
        {
        }

        public Vertice(double x, double y, double bulge) : base(x, y)
        {
            Bulge = bulge;
        }
    }
}
