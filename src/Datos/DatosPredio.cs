/*
 * Serializable records for a predio's data: address, cadastral code, owner, title deed, services
 * and horizontal-property fractions. Most hold bare properties. The logic lies in zero-padding the
 * code parts and in summing a fraction's surfaces by polygon type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRIVINO.Catastro.Datos
{
    [Serializable]
    public class DireccionPredio
    {
        public TipoVia TipologiaVia { get; set; }
        public string NombreVia { get; set; }
        public string Numero { get; set; }
        public string Zona { get; set; }
        public string Edificio { get; set; }
        public string Bloque { get; set; }
    }

    /// <summary>Codigo catastral: distrito, manzana y predio.</summary>
    [Serializable]
    public class CodigoCatastral
    {
        public int Distrito { get; set; }
        public int Manzana { get; set; }
        public int Predio { get; set; }

        /// <summary>Partes del codigo con ceros a la izquierda: 3, 4 y 4 digitos.</summary>
        public string[] ToArrayString()
        {
            // PadLeft only adds zeros and never cuts. Distrito 7, Manzana 45 and Predio 3 give
            // "007", "0045", "0003", while a Manzana of 12345 stays five digits.
            return new[] { Distrito.ToString().PadLeft(3, '0'), Manzana.ToString().PadLeft(4, '0'), Predio.ToString().PadLeft(4, '0') };
        }
    }

    [Serializable]
    public class Propietario
    {
        public string Nombre { get; set; }
        /// <summary>Documento de identidad o NIT.</summary>
        public string Documento { get; set; }
    }

    /// <summary>Testimonio del derecho propietario.</summary>
    [Serializable]
    public class DerechoPropietario
    {
        public string Notario { get; set; }
        public string NumeroTestimonio { get; set; }
        public string Fecha { get; set; }
        public string Matricula { get; set; }
        /// <summary>Superficie segun el testimonio.</summary>
        public double? Superficie { get; set; }
    }

    /// <summary>Servicios con que cuenta el predio.</summary>
    [Serializable]
    public class ServiciosPredio
    {
        public bool Agua { get; set; }
        public bool Alcantarillado { get; set; }
        public bool EnergiaElectrica { get; set; }
        public bool Gas { get; set; }
        public bool Telefono { get; set; }
    }

    /// <summary>Unidad de propiedad horizontal y sus superficies por tipo de poligono PH.</summary>
    [Serializable]
    public class Fraccionamiento
    {
        public Fraccionamiento()
        {
            // A fresh object has an empty list, so GetValor returns 0 instead of failing.
            Superficies = new List<SuperficiePH>();
        }

        public string Descripcion { get; set; }
        public string NumeroPH { get; set; }
        public string Ubicacion { get; set; }
        public List<SuperficiePH> Superficies { get; set; }

        public double GetValor(TipoPoligonoPH tipo)
        {
            // Adds every entry of the type, so repeated entries accumulate. Two Terreno surfaces
            // of 120.5 and 30 give 150.5; a type with no entries gives 0.
            return Superficies.Where(s => s.Tipo == tipo).Sum(s => s.Superficie);
        }

        public static string GetDescripcionPH(TipoModoPH modo, TipoPoligonoPH tipo)
        {
            // Returns the type's description followed by the mode's in parentheses, both read with
            // Formulario.Utility.GetEnumDescription.
            return Formulario.Utility.GetEnumDescription(tipo) + " (" + Formulario.Utility.GetEnumDescription(modo) + ")";
        }
    }

    [Serializable]
    public class SuperficiePH
    {
        public TipoPoligonoPH Tipo { get; set; }
        public double Superficie { get; set; }
    }
}
