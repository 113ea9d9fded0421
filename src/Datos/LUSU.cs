using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace BRIVINO.Catastro.Datos
{
    /// <summary>Parametros de uso de suelo (LUSU) calculados del dibujo y editados en el formulario.</summary>
    [Serializable]
    public class LUSUParams
    {
        public LUSUParams()
        {
            Items = new List<ItemNivelPC>();
        }

        public double AreaLoteEdificable { get; set; }
        public double FrenteLote { get; set; }
        public double AnchoVia { get; set; }
        public double AreaMaxEdificada { get; set; }
        public double AreaTotalConstruida { get; set; }
        public double AlturaMaxFachada { get; set; }
        public double AMCTorre { get; set; }
        public double AMCZocalo { get; set; }
        public double AMCSemisotano { get; set; }
        public double AMCSotano { get; set; }
        public double AreaMinVerde { get; set; }
        public double SupVoladizoVia { get; set; }
        /// <summary>Retiros minimos (frontal, fondo, laterales) editados en FrmParamsLUSU.</summary>
        public double RMEFrontal { get; set; }
        public double RMEFondo { get; set; }
        public double RMELateral1 { get; set; }
        public double RMELateral2 { get; set; }
        /// <summary>Superficies por nivel (la ultima fila es el subtotal).</summary>
        public List<ItemNivelPC> Items { get; set; }
        /// <summary>Capas de areas complementarias del dibujo.</summary>
        public List<CapaDibujo> ListaCapas { get; set; }

        public void AddItem(ItemNivelPC item)
        {
            Items.Add(item);
        }
    }

    /// <summary>Superficies de areas excedentes (retiros, AMF, voladizo sobre via) por nivel.</summary>
    [Serializable]
    public class AreasExcedentes
    {
        public AreasExcedentes()
        {
            Items = new List<ItemAreaEx>();
        }

        public double SumRetiroFrontal { get; set; }
        public double SumRetiroFondo { get; set; }
        public double SumRetiroLateral1 { get; set; }
        public double SumRetiroLateral2 { get; set; }
        public double SumSupeficieAMF { get; set; }
        public double SumVoladizoVia { get; set; }
        public List<ItemAreaEx> Items { get; set; }
        /// <summary>Capas "_X" de areas excedentes del dibujo.</summary>
        public List<CapaDibujo> ListaCapas { get; set; }

        public void AddItem(ItemAreaEx item)
        {
            Items.Add(item);
        }
    }

    /// <summary>
    /// Cartilla LUSU (normas del patron de asentamiento). Formato XML:
    /// &lt;cartilla patron="U-1"&gt;&lt;parametro nombre="RetiroFrontal" valor="3.00"/&gt;...&lt;/cartilla&gt;
    /// con valores numericos en formato invariante.
    /// </summary>
    [Serializable]
    public class LUSUCartilla
    {
        public Cartilla Cartilla { get; set; }

        private static readonly XmlSerializer lector = new XmlSerializer(typeof(Cartilla));

        public static LUSUCartilla ImportarCartilla(string archivo, StringBuilder mensajes)
        {
            using (FileStream fs = File.OpenRead(archivo))
                return ImportarCartilla(fs, mensajes);
        }

        /// <summary>Lee la cartilla; si el XML no es valido devuelve null y el motivo en mensajes.</summary>
        public static LUSUCartilla ImportarCartilla(Stream datos, StringBuilder mensajes)
        {
            try
            {
                return new LUSUCartilla { Cartilla = (Cartilla)lector.Deserialize(datos) };
            }
            catch (InvalidOperationException ex)
            {
                mensajes.AppendLine("XML de cartilla no valido: " + (ex.InnerException ?? ex).Message);
                return null;
            }
        }
    }

    [Serializable]
    [XmlRoot("cartilla")]
    public class Cartilla
    {
        [XmlAttribute]
        public string patron;
        [XmlElement]
        public List<ParametroCartilla> parametro = new List<ParametroCartilla>();
    }

    [Serializable]
    public class ParametroCartilla
    {
        [XmlAttribute]
        public string nombre;
        [XmlAttribute]
        public double valor;
    }
}
