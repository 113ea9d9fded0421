using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace BRIVINO.Catastro.Datos
{
    /// <summary>
    /// Fotografia del predio guardada en el registro (bytes JPEG). El archivo de origen se busca
    /// por su nombre en la carpeta del dibujo.
    /// </summary>
    [Serializable]
    public class ItemFoto
    {
        /// <summary>Lado mayor, en pixeles, de una imagen normalizada.</summary>
        public const int LADO_MAXIMO = 1024;

        [NonSerialized]
        private string carpeta;

        public ItemFoto()
        {
        }

        /// <summary>Foto tomada de un archivo de imagen.</summary>
        public ItemFoto(string archivo)
        {
            carpeta = Path.GetDirectoryName(archivo);
            NombreArchivo = Path.GetFileName(archivo);
            UpdateData();
        }

        public string NombreArchivo { get; set; }
        public string Descripcion { get; set; }
        public byte[] Imagen { get; set; }

        public void EstablecerCarpeta(string carpeta)
        {
            this.carpeta = carpeta;
        }

        /// <summary>Vuelve a leer la imagen si su archivo existe en la carpeta establecida.</summary>
        public void UpdateData()
        {
            if (carpeta == null || string.IsNullOrEmpty(NombreArchivo)) return;
            string ruta = Path.Combine(carpeta, NombreArchivo);
            if (File.Exists(ruta)) Imagen = File.ReadAllBytes(ruta);
        }

        /// <summary>Reduce la imagen a LADO_MAXIMO pixeles en su lado mayor y la guarda como JPEG.</summary>
        public void NormalizarImagen()
        {
            if (Imagen == null || Imagen.Length == 0) return;
            Image img;
            try
            {
                img = Image.FromStream(new MemoryStream(Imagen));
            }
            catch (ArgumentException)
            {
                return;   // no es una imagen reconocible: se deja como esta
            }
            using (img)
            {
                double factor = Math.Min(1.0, (double)LADO_MAXIMO / Math.Max(img.Width, img.Height));
                if (factor >= 1.0 && img.RawFormat.Equals(ImageFormat.Jpeg)) return;
                int ancho = Math.Max(1, (int)Math.Round(img.Width * factor));
                int alto = Math.Max(1, (int)Math.Round(img.Height * factor));
                using (Bitmap bmp = new Bitmap(ancho, alto))
                using (MemoryStream salida = new MemoryStream())
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.White);
                        g.DrawImage(img, 0, 0, ancho, alto);
                    }
                    bmp.Save(salida, ImageFormat.Jpeg);
                    Imagen = salida.ToArray();
                }
            }
        }

        /// <summary>Devuelve 2 si falta la imagen, 1 si falta la descripcion, 0 si esta completa.</summary>
        public int BuscarErrores(StringBuilder errores)
        {
            if (Imagen == null || Imagen.Length == 0)
            {
                errores.AppendLine("Error: La fotografia '" + NombreArchivo + "' no tiene imagen.");
                return 2;
            }
            if (string.IsNullOrWhiteSpace(Descripcion))
            {
                errores.AppendLine("Advertencia: La fotografia '" + NombreArchivo + "' no tiene descripcion.");
                return 1;
            }
            return 0;
        }

        /// <summary>Escribe la imagen en la carpeta; ruta es null si no se pudo.</summary>
        public bool SaveToFolder(string folder, out string ruta)
        {
            ruta = null;
            if (Imagen == null || Imagen.Length == 0) return false;
            try
            {
                string archivo = Path.Combine(folder, string.IsNullOrEmpty(NombreArchivo) ? "foto.jpg" : NombreArchivo);
                File.WriteAllBytes(archivo, Imagen);
                ruta = archivo;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
