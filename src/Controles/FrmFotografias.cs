/*
 * Dialog that edits a list of photos, where each list entry wraps an ItemFoto. Selecting an entry
 * shows its image and description, and edits to the description are written straight back to that
 * ItemFoto. SetListaFotos loads existing photos, Agregar adds image files through AgregarFotos,
 * and Quitar removes the selected entry. After the dialog closes, Fotografias returns the current
 * list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BRIVINO.Catastro.Datos;

namespace BRIVINO.Catastro.Controles
{
    /// <summary>
    /// Fotografias del predio: se agregan desde archivos de imagen, se quitan y se describen.
    /// </summary>
    public class FrmFotografias : Form
    {
        public ListBox LstFotos;
        public PictureBox PicFoto;
        public TextBox TxtDescripcion;
        public Button btnAgregar;
        public Button btnQuitar;
        public Button btnAceptar;
        public Button btnCancelar;

        public FrmFotografias()
        {
            TableLayoutPanel t = FormUtil.Dialogo(this, "Fotografías", out btnAceptar, out btnCancelar);
            LstFotos = new ListBox();
            LstFotos.Size = new Size(200, 240);
            PicFoto = new PictureBox();
            PicFoto.Size = new Size(320, 240);
            PicFoto.SizeMode = PictureBoxSizeMode.Zoom;
            PicFoto.BorderStyle = BorderStyle.FixedSingle;
            t.Controls.Add(LstFotos);
            t.Controls.Add(PicFoto);
            TxtDescripcion = FormUtil.Fila(t, "Descripción:", FormUtil.Texto(false, false));
            TxtDescripcion.Width = 320;
            FlowLayoutPanel botones = new FlowLayoutPanel();
            botones.AutoSize = true;
            btnAgregar = FormUtil.Boton(botones, "Agregar...", DialogResult.None);
            btnQuitar = FormUtil.Boton(botones, "Quitar", DialogResult.None);
            FormUtil.Fila(t, null, botones);

            LstFotos.SelectedIndexChanged += delegate { MostrarFoto(); };
            // MostrarFoto also sets this text, which raises this event. By then the new photo is
            // already selected, so the event only writes that photo's own description back.
            TxtDescripcion.TextChanged += delegate
            {
                ItemFoto foto = Seleccionada();
                if (foto != null) foto.Descripcion = TxtDescripcion.Text;
            };
            btnAgregar.Click += delegate
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "Imágenes (*.jpg;*.jpeg;*.png;*.bmp)|*.jpg;*.jpeg;*.png;*.bmp";
                dlg.Multiselect = true;
                dlg.Title = "Agregar Fotografías";
                if (dlg.ShowDialog(this) == DialogResult.OK) AgregarFotos(dlg.FileNames);
            };
            btnQuitar.Click += delegate
            {
                int i = LstFotos.SelectedIndex;
                if (i < 0) return;
                LstFotos.Items.RemoveAt(i);
                // The selection stays at the same position or moves to the new last entry.
                // Removing index 2 of 3 selects index 1, and removing the only entry gives -1,
                // which leaves nothing selected.
                LstFotos.SelectedIndex = Math.Min(i, LstFotos.Items.Count - 1);
                // This call is made explicitly so the picture and description follow the new
                // selection whether or not the index change raised SelectedIndexChanged.
                MostrarFoto();
            };
        }

        private ItemFoto Seleccionada()
        {
            ItemLista it = LstFotos.SelectedItem as ItemLista;
            // Each list entry holds its ItemFoto in Valor. Returns null when nothing is selected.
            return it == null ? null : (ItemFoto)it.Valor;
        }

        private void MostrarFoto()
        {
            ItemFoto foto = Seleccionada();
            // The previous image is disposed before it is replaced, so moving through the list
            // does not keep old bitmaps alive.
            if (PicFoto.Image != null) PicFoto.Image.Dispose();
            PicFoto.Image = null;
            TxtDescripcion.Text = foto == null ? "" : foto.Descripcion;
            if (foto != null && foto.Imagen != null) PicFoto.Image = Image.FromStream(new MemoryStream(foto.Imagen));
        }

        private void Agregar(ItemFoto foto)
        {
            LstFotos.Items.Add(new ItemLista(foto, foto.NombreArchivo));
        }

        /// <summary>Agrega una foto por archivo de imagen, reducida al tamaño normal.</summary>
        public void AgregarFotos(string[] archivos)
        {
            foreach (string archivo in archivos)
            {
                ItemFoto foto = new ItemFoto(archivo);
                foto.NormalizarImagen();
                Agregar(foto);
            }
            // Selecting the last added entry previews it. With no files and an empty list this
            // sets -1.
            LstFotos.SelectedIndex = LstFotos.Items.Count - 1;
        }

        public void SetListaFotos(List<ItemFoto> fotos, bool soloLectura)
        {
            if (fotos != null) foreach (ItemFoto foto in fotos) Agregar(foto);
            // New entries go after any existing ones. The first entry is selected only when the
            // list is not empty.
            if (LstFotos.Items.Count > 0) LstFotos.SelectedIndex = 0;
        }

        public List<ItemFoto> Fotografias
        {
            get
            {
                List<ItemFoto> fotos = new List<ItemFoto>();
                // The list is built fresh on each read, in list order, from the same ItemFoto
                // objects, so descriptions edited in the dialog are included.
                foreach (ItemLista it in LstFotos.Items) fotos.Add((ItemFoto)it.Valor);
                return fotos;
            }
        }
    }
}
