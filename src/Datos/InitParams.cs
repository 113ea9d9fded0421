/*
 * Carries the drawing's initial parameters between a PredioCatastro record and an editable object.
 * UpdateInitParamsFromPredio copies the record's type, block count and modes and derives floor and
 * basement counts. It then hands the text and date fields to UpdateInitParamsFromDictionary.
 * UpdatePredioWithInitParams writes those same fields back as record attributes. Both directions
 * go through CAMPOS, which pairs each attribute key with a property name read or set by
 * reflection, so the table and the properties must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BRIVINO.Catastro.Datos
{
    /// <summary>
    /// Parametros iniciales del dibujo (Xrecord CATASTRO_CONFIG). Los datos del profesional y del
    /// tramite tambien viajan en el registro como atributos (ver CAMPOS).
    /// </summary>
    public class InitParams
    {
        /// <summary>
        /// Used both when writing and when parsing FECHA_REGISTRO, so changing it makes dates
        /// already stored fail to parse, and they are then ignored.
        /// </summary>
        private const string FORMATO_FECHA = "dd/MM/yyyy";

        public TipoRegistroPredio TipoRegistro { get; set; }
        public int NumeroBloques { get; set; }
        public int NumeroPisos { get; set; }
        public int NumeroSotanos { get; set; }
        public TipoModoPH ModoPH { get; set; }
        public ModoEdicionSupBloques EditarSupBloques { get; set; }
        public ModoProrrateoMPH Prorrateo { get; set; }
        public string ProfesionalResponsable { get; set; } = string.Empty;
        public string NroRegistroProfesional { get; set; } = string.Empty;
        public string Telefono { get; set; } = string.Empty;
        public string EMail { get; set; } = string.Empty;
        public DateTime FechaDeRegistro { get; set; }
        public string Solicitante { get; set; } = string.Empty;
        public string NumeroSitram { get; set; } = string.Empty;
        public string IdLevantamiento { get; set; } = string.Empty;
        public string Supervisor { get; set; } = string.Empty;

        /// <summary>Atributo del registro que guarda cada dato de texto de los parametros.</summary>
        private static readonly Dictionary<string, string> CAMPOS = new Dictionary<string, string>
        {
            { "PROFESIONAL_RESPONSABLE", "ProfesionalResponsable" }, { "NRO_REGISTRO_PROFESIONAL", "NroRegistroProfesional" },
            { "TELEFONO", "Telefono" }, { "EMAIL", "EMail" }, { "SOLICITANTE", "Solicitante" },
            { "NUMERO_SITRAM", "NumeroSitram" }, { "ID_LEVANTAMIENTO", "IdLevantamiento" }, { "SUPERVISOR", "Supervisor" }
        };

        /// <summary>Parametros de un registro importado: tipo, bloques, niveles, modos y datos del profesional.</summary>
        public static void UpdateInitParamsFromPredio(InitParams ip, PredioCatastro predio)
        {
            ip.TipoRegistro = predio.TipoRegistro;
            ip.NumeroBloques = predio.NumeroBloques;
            ip.ModoPH = predio.ModoPH;
            ip.Prorrateo = predio.Prorrateo;
            ip.EditarSupBloques = predio.EditarSupBloques;
            int n;
            // Level numbers of every plant of every block. With no blocks the list is empty, and
            // DefaultIfEmpty(0) below gives 0 for both counts.
            List<int> niveles = predio.Bloques == null ? new List<int>() :
                predio.Bloques.SelectMany(b => b.Plantas).Select(p => CapaDibujo.NivelCapa(p.LayerName)).ToList();
            // An explicit, numeric NUMERO_PISOS or NUMERO_SOTANOS attribute wins. Otherwise the
            // highest level is used, and the lowest level is negated for basements: levels -2, 0
            // and 3 give 3 floors and 2 basements.
            ip.NumeroPisos = int.TryParse(predio.GetAttribute("NUMERO_PISOS"), out n) ? n : niveles.DefaultIfEmpty(0).Max();
            ip.NumeroSotanos = int.TryParse(predio.GetAttribute("NUMERO_SOTANOS"), out n) ? n : -niveles.DefaultIfEmpty(0).Min();
            UpdateInitParamsFromDictionary(ip, predio.Attributos);
        }

        /// <summary>Copia los datos del profesional y del tramite a los atributos del registro.</summary>
        public static void UpdatePredioWithInitParams(PredioCatastro predio, InitParams ip)
        {
            foreach (KeyValuePair<string, string> campo in CAMPOS)
            {
                // Reflection looks up the property named in CAMPOS, so the second column must
                // match a property name exactly, or GetProperty returns null.
                string texto = (string)typeof(InitParams).GetProperty(campo.Value).GetValue(ip, null);
                // A null property removes the attribute. The properties start as string.Empty, so
                // a field never edited is still written, with an empty value.
                if (texto == null) predio.Attributos.Remove(campo.Key);
                else predio.SetAttribute(campo.Key, texto);
            }
            // A default DateTime has zero ticks, so an unset date writes nothing and leaves any
            // existing FECHA_REGISTRO as it was.
            if (ip.FechaDeRegistro.Ticks > 0)
                predio.SetAttribute("FECHA_REGISTRO", ip.FechaDeRegistro.ToString(FORMATO_FECHA, CultureInfo.InvariantCulture));
        }

        /// <summary>Toma de los atributos (p.ej. editados en metadatos) los datos presentes.</summary>
        public static void UpdateInitParamsFromDictionary(InitParams ip, Dictionary<string, string> atributos)
        {
            string valor;
            foreach (KeyValuePair<string, string> campo in CAMPOS)
            {
                // Only keys present in the dictionary are copied; fields with no key keep their
                // current values, so a partial attribute set can be applied.
                if (atributos.TryGetValue(campo.Key, out valor))
                    typeof(InitParams).GetProperty(campo.Value).SetValue(ip, valor, null);
            }
            DateTime fecha;
            // A date that does not match the format exactly is skipped without raising, and
            // FechaDeRegistro keeps its value.
            if (atributos.TryGetValue("FECHA_REGISTRO", out valor) &&
                DateTime.TryParseExact(valor, FORMATO_FECHA, CultureInfo.InvariantCulture, DateTimeStyles.None, out fecha))
                ip.FechaDeRegistro = fecha;
        }
    }
}
