using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Geometria;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Modelo 3D del predio: edita las alturas por nivel y bloque (y el nivel base de cada bloque)
    /// y muestra el modelo de las plantas extruidas, escrito como archivo OBJ.
    /// </summary>
    public class FrmModelo3D : Form
    {
        /// <summary>Altura de un nivel sin altura propia, de una terraza y de un area verde.</summary>
        private const double ALTURA_PISO = 2.70, ALTURA_TERRAZA = 0.90, ALTURA_AVL = 0.30;

        public DataGridView GridAlturas;
        public Button btnVerModelo;
        public Button btnAceptar;
        public Button btnCancelar;

        private PredioCatastro predio;
        private string archivoFuente;
        private BloqueCollection alturas;
        private string archivoModelo;

        public FrmModelo3D()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Modelo 3D", out btnAceptar, out btnCancelar);
            GridAlturas = new DataGridView();
            GridAlturas.Size = new System.Drawing.Size(480, 240);
            GridAlturas.AllowUserToAddRows = false;
            GridAlturas.AllowUserToDeleteRows = false;
            GridAlturas.RowHeadersWidth = 140;
            FormUtil.Fila(t, null, GridAlturas);
            FlowLayoutPanel botones = new FlowLayoutPanel();
            botones.AutoSize = true;
            btnVerModelo = FormUtil.Boton(botones, "Ver modelo", DialogResult.None);
            FormUtil.Fila(t, null, botones);
            btnVerModelo.Click += delegate { Process.Start("explorer", "\"" + CrearModelo() + "\""); };
            FormClosed += delegate { if (BorrarArchivosCreados && archivoModelo != null) File.Delete(archivoModelo); };
        }

        /// <summary>Al cerrar se borran los archivos del modelo que el formulario creo.</summary>
        public bool BorrarArchivosCreados { get; set; }

        public void SetPredioCatastro(PredioCatastro predio, string archivoFuente)
        {
            this.predio = predio;
            this.archivoFuente = archivoFuente;
            alturas = predio.NivelBaseBloques != null ? predio.NivelBaseBloques.Clone() : BloqueCollection.BuildNivelesBase(predio.NumeroBloques);
            for (int b = 0; b < alturas.NumeroBloques; b++)
            {
                GridAlturas.Columns.Add("B" + (b + 1), "Bloque " + (b + 1));
                GridAlturas.Columns[b].ValueType = typeof(decimal);
            }
            foreach (ItemBloques item in alturas)
            {
                int fila = GridAlturas.Rows.Add();
                GridAlturas.Rows[fila].HeaderCell.Value = item.Descripcion;
                for (int b = 0; b < alturas.NumeroBloques; b++) GridAlturas[b, fila].Value = item[b];
            }
            Text = "Modelo 3D '" + Path.GetFileNameWithoutExtension(archivoFuente) + "'";
        }

        /// <summary>Lee las alturas de la tabla.</summary>
        private BloqueCollection LeerAlturas()
        {
            for (int fila = 0; fila < alturas.Items.Count; fila++)
            {
                for (int b = 0; b < alturas.NumeroBloques; b++) alturas[fila][b] = GridBloques.ValorCelda(GridAlturas[b, fila]);
            }
            return alturas;
        }

        /// <summary>Las alturas editadas pasan a ser los niveles de los bloques del predio.</summary>
        public void SaveModelo3dTo(PredioCatastro destino)
        {
            destino.NivelBaseBloques = LeerAlturas().Clone();
        }

        /// <summary>
        /// Escribe el modelo OBJ en la carpeta temporal: cada planta de cada bloque extruida desde su
        /// elevacion (nivel base del bloque mas las alturas de los niveles de abajo) con la altura de
        /// su nivel. Devuelve la ruta del archivo.
        /// </summary>
        private string CrearModelo()
        {
            LeerAlturas();
            string nombre = Path.GetFileNameWithoutExtension(archivoFuente);
            string archivo = Path.Combine(Path.GetTempPath(), (string.IsNullOrEmpty(nombre) ? "modelo3d" : nombre) + ".obj");
            StringBuilder obj = new StringBuilder("# Modelo 3D " + nombre + "\n");
            int nv = 0;
            if (predio.Bloques != null)
            {
                foreach (BloqueEdificado bloque in predio.Bloques)
                {
                    foreach (CapaPlanta planta in bloque.Plantas)
                    {
                        int nivel = CapaDibujo.NivelCapa(planta.LayerName);
                        int ib = planta.NumeroBloque - 1;
                        if (nivel == 0 || ib < 0 || ib >= alturas.NumeroBloques) continue;
                        double z = Altura(BloqueCollection.NIVEL_BASE, ib, 0);
                        if (nivel > 0) for (int n = 1; n < nivel; n++) z += Altura(CapaDibujo.NombreCapa(n), ib, ALTURA_PISO);
                        else for (int n = nivel; n < 0; n++) z -= Altura(CapaDibujo.NombreCapa(n), ib, ALTURA_PISO);
                        obj.AppendLine("g " + planta.LayerName + "_B" + planta.NumeroBloque);
                        foreach (Entidad ent in planta.Entidades)
                        {
                            double h = Altura(planta.LayerName, ib, ALTURA_PISO);
                            string tipo = ent.GetAttribute("TipoPlanta");
                            if (tipo == ((int)TipoPlanta.Terraza).ToString()) h = ALTURA_TERRAZA;
                            if (tipo == ((int)TipoPlanta.AreaLibreVerde).ToString()) h = ALTURA_AVL;
                            nv = Prisma(obj, ent.Coordenadas(), z, h, nv);
                        }
                    }
                }
            }
            File.WriteAllText(archivo, obj.ToString());
            return archivoModelo = archivo;
        }

        private double Altura(string nivel, int bloque, double omision)
        {
            ItemBloques item = alturas.GetByDescription(nivel);
            double v = item == null ? 0 : (double)item[bloque];
            return v > 0 || omision == 0 ? v : omision;
        }

        /// <summary>Caras de un poligono extruido de z a z+h; devuelve el nuevo total de vertices.</summary>
        private static int Prisma(StringBuilder obj, List<IPunto> puntos, double z, double h, int nv)
        {
            int n = puntos.Count;
            if (n > 1 && puntos[0].X == puntos[n - 1].X && puntos[0].Y == puntos[n - 1].Y) n--;
            if (n < 3) return nv;
            foreach (double zz in new[] { z, z + h })
                for (int i = 0; i < n; i++)
                    obj.AppendLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", puntos[i].X, puntos[i].Y, zz));
            StringBuilder abajo = new StringBuilder("f"), arriba = new StringBuilder("f");
            for (int i = 0; i < n; i++)
            {
                abajo.Append(" " + (nv + n - i));
                arriba.Append(" " + (nv + n + i + 1));
                int j = (i + 1) % n;
                obj.AppendLine(string.Format("f {0} {1} {2} {3}", nv + i + 1, nv + j + 1, nv + n + j + 1, nv + n + i + 1));
            }
            obj.AppendLine(abajo.ToString());
            obj.AppendLine(arriba.ToString());
            return nv + 2 * n;
        }
    }
}
