using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BRIVINO.Catastro.Geometria
{
    /// <summary>
    /// Par clave/valor de un atributo, la forma XML de Entidad.Attributos
    /// </summary>
    public class Atributo
    {
        [XmlAttribute]
        public string Key { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
    }

    /// <summary>
    /// Entidad de dibujo generica guardada en el registro del predio
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(PoliLinea)), XmlInclude(typeof(Circulo)), XmlInclude(typeof(Linea))]
    [XmlInclude(typeof(Arco)), XmlInclude(typeof(ETexto)), XmlInclude(typeof(MLTexto))]
    public abstract class Entidad
    {
        /// <summary>
        /// Paso angular con que se recorren los arcos
        /// </summary>
        protected const double PASO_ARCO = Math.PI / 36;

        private Dictionary<string, string> attributos = new Dictionary<string, string>();

        [XmlIgnore]
        public Dictionary<string, string> Attributos { get { return attributos; } }

        [XmlArray("Attributos"), XmlArrayItem("Atributo")]
        public Atributo[] AttributosXml
        {
            get { return Datos.XmlAtributos.Desde(attributos); }
            set { attributos = Datos.XmlAtributos.Hacia(value); }
        }

        /// <summary>
        /// Verdadero para un poligono vacio (su area se resta)
        /// </summary>
        public bool IsNegative { get; set; }

        public int Nivel { get; set; }

        public EstiloRelleno Estilo { get; set; }

        public void SetAttribute(string key, string value)
        {
            attributos[key] = value;
        }

        /// <summary>
        /// El valor del atributo, o null si no existe
        /// </summary>
        public string GetAttribute(string key)
        {
            string valor;
            return attributos.TryGetValue(key, out valor) ? valor : null;
        }

        /// <summary>
        /// Los puntos de la entidad en orden; arcos recorridos en tramos y anillos cerrados
        /// repitiendo el primer punto
        /// </summary>
        public abstract List<IPunto> Coordenadas();

        public Envelope GetEnvelope()
        {
            Envelope env = new Envelope();
            foreach (IPunto p in Coordenadas()) env.Extend(p.X, p.Y);
            return env;
        }

        /// <summary>
        /// Agrega los puntos de un arco de centro (cx,cy) y radio r desde el angulo a0, con
        /// barrido (positivo antihorario); el punto inicial no se agrega
        /// </summary>
        protected static void AgregarArco(List<IPunto> puntos, double cx, double cy, double r, double a0, double barrido)
        {
            int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(barrido) / PASO_ARCO - 1e-9));
            for (int k = 1; k <= n; k++)
            {
                double a = a0 + barrido * k / n;
                puntos.Add(new Punto(cx + r * Math.Cos(a), cy + r * Math.Sin(a)));
            }
        }
    }

    [Serializable]
    public class PoliLinea : Entidad
    {
        public List<Vertice> Vertices { get; set; } = new List<Vertice>();

        public bool Closed { get; set; }

        public int NumeroVertices { get { return Vertices.Count; } }

        public override List<IPunto> Coordenadas()
        {
            List<IPunto> puntos = new List<IPunto>();
            int n = Vertices.Count;
            if (n == 0) return puntos;
            puntos.Add(new Punto(Vertices[0].X, Vertices[0].Y));
            int tramos = Closed ? n : n - 1;
            for (int i = 0; i < tramos; i++)
            {
                Vertice a = Vertices[i], b = Vertices[(i + 1) % n];
                if (a.Bulge != 0)
                {
                    // centro a la izquierda de la cuerda a una distancia c(1-b^2)/(4b)
                    double dx = b.X - a.X, dy = b.Y - a.Y, c = Math.Sqrt(dx * dx + dy * dy);
                    if (c > 0)
                    {
                        double h = c * (1 - a.Bulge * a.Bulge) / (4 * a.Bulge);
                        double cx = (a.X + b.X) / 2 - dy / c * h, cy = (a.Y + b.Y) / 2 + dx / c * h;
                        double r = Math.Sqrt((a.X - cx) * (a.X - cx) + (a.Y - cy) * (a.Y - cy));
                        AgregarArco(puntos, cx, cy, r, Math.Atan2(a.Y - cy, a.X - cx), 4 * Math.Atan(a.Bulge));
                        puntos[puntos.Count - 1] = new Punto(b.X, b.Y);
                        continue;
                    }
                }
                puntos.Add(new Punto(b.X, b.Y));
            }
            return puntos;
        }
    }

    [Serializable]
    public class Circulo : Entidad
    {
        public Punto Centro { get; set; }
        public double Radio { get; set; }

        public Circulo()
        {
        }

        public Circulo(Punto centro, double radio)
        {
            Centro = centro;
            Radio = radio;
        }

        public override List<IPunto> Coordenadas()
        {
            List<IPunto> puntos = new List<IPunto> { new Punto(Centro.X + Radio, Centro.Y) };
            AgregarArco(puntos, Centro.X, Centro.Y, Radio, 0, 2 * Math.PI);
            return puntos;
        }
    }

    [Serializable]
    public class Linea : Entidad
    {
        public Punto PuntoInicio { get; set; }
        public Punto PuntoFinal { get; set; }

        public override List<IPunto> Coordenadas()
        {
            return new List<IPunto> { PuntoInicio, PuntoFinal };
        }
    }

    /// <summary>
    /// Arco antihorario desde AnguloInicial hasta AnguloFinal (radianes)
    /// </summary>
    [Serializable]
    public class Arco : Entidad
    {
        public Punto Centro { get; set; }
        public double Radio { get; set; }
        public double AnguloInicial { get; set; }
        public double AnguloFinal { get; set; }

        public Arco()
        {
        }

        public Arco(Punto centro, double radio, double anguloInicial, double anguloFinal)
        {
            Centro = centro;
            Radio = radio;
            AnguloInicial = anguloInicial;
            AnguloFinal = anguloFinal;
        }

        public override List<IPunto> Coordenadas()
        {
            double barrido = AnguloFinal - AnguloInicial;
            if (barrido <= 0) barrido += 2 * Math.PI;
            List<IPunto> puntos = new List<IPunto>
            {
                new Punto(Centro.X + Radio * Math.Cos(AnguloInicial), Centro.Y + Radio * Math.Sin(AnguloInicial))
            };
            AgregarArco(puntos, Centro.X, Centro.Y, Radio, AnguloInicial, barrido);
            return puntos;
        }
    }

    /// <summary>
    /// Texto de una linea; Rotacion en radianes
    /// </summary>
    [Serializable]
    public class ETexto : Entidad
    {
        public Punto Posicion { get; set; }
        public double AlturaTexto { get; set; }
        public double Rotacion { get; set; }
        public string Texto { get; set; }

        public override List<IPunto> Coordenadas()
        {
            return new List<IPunto> { Posicion };
        }
    }

    /// <summary>
    /// Texto de varias lineas; Rotacion en radianes
    /// </summary>
    [Serializable]
    public class MLTexto : Entidad
    {
        public Punto Posicion { get; set; }
        public double Ancho { get; set; }
        public double AlturaTexto { get; set; }
        public double Rotacion { get; set; }
        public string Contenido { get; set; }

        public override List<IPunto> Coordenadas()
        {
            return new List<IPunto> { Posicion };
        }
    }
}
