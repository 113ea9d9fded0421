/*
 * Provides the drawing commands for a cadastral registration form held as a PredioCatastro:
 * checking it for errors, exporting it to a form file, importing a form file into the drawing,
 * extracting the photos it carries, and copying one form file to another. Commands that work on
 * the current drawing first read its initial parameters through GetInitObject and its form through
 * RestorePredioCatastro. When either is missing they stop with a message. Validation and export
 * then run completarDatosPredio and BuscarErrores into one shared error buffer. Import runs the
 * reverse path: it reads a file, lets the user review it, rebuilds drawing entities with
 * drawEntitiesFromPredio and, for a drawing without a form, saves new parameters and stores the
 * form in the drawing with StorePredioCatastro.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Controles;
using BRIVINO.Catastro.Controles.Imprimir;
using gm = BRIVINO.Catastro.Geometria;
using ad = Autodesk.AutoCAD.DatabaseServices;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BRIVINO.Catastro.Formulario
{
    public sealed partial class AcadCmds : IExtensionApplication
    {        
        private FrmInicial frminit = null;

        public const double H_TEXTO1 = 1.8;     //Titulos 
        public const double H_TEXTO2 = 2.2;     //Codigos
        public const double H_TEXTO3 = 2.75;    //Datos
        public const double H_TEXTO4 = 3.2;     //Datos SubBloques

        public const int DECIMALES_AREA = 2;

        private const string NOMBRE_DOMINIO = "DOMINIO-EJEMPLO";
        
        private FrmImprimirFicha frmprint = null;
        private FrmImprimirLev frmprintlev = null;
        private bool modoqgis = false;
        private Dictionary<string, string> dictConfig = null;

        /// <summary>
        /// Command that only reports problems. Both the parameters and the form are read before
        /// either is checked, and the parameters are tested first. If the form cannot be restored,
        /// RestorePredioCatastro has already printed its own reasons, and the message below is
        /// added after them.
        /// </summary>
        [CommandMethod("c_validar")]
        public void ValidarDatosPredio()
        {
            Document acdoc = AcAp.DocumentManager.MdiActiveDocument;
            InitParams ip = GetInitObject();
            PredioCatastro predio = this.RestorePredioCatastro();
            if (ip == null)
            {
                acdoc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
                return;
            }
            if (predio == null)
            {
                acdoc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
                return;
            }
            StringBuilder sberrores = new StringBuilder();
            // The three flags differ from the export command, which passes true for all of them.
            // Messages from this completion step and from BuscarErrores go into the same builder,
            // so the dialog shows both kinds.
            this.completarDatosPredio(ip, predio, true, false, false, sberrores);
            int erlev = predio.BuscarErrores(sberrores);
            // The dialog opens when BuscarErrores returns a positive count or when any text was
            // collected, even if the count is zero. For example, erlev = 0 with one completion
            // message still opens it.
            if (erlev > 0 || sberrores.Length > 0)
            {
                FrmErrores frmerrores = new FrmErrores();
                frmerrores.SetErrores(sberrores, erlev);
                // In info mode the dialog is only shown; its result does not change anything that
                // follows here.
                frmerrores.ModoInfo = true;
                if (frmerrores.ShowDialog() == DialogResult.OK)
                {
                }
            }
            else
            {
                MessageBox.Show("No se encontraron errores.", "Vericar Datos del Formulario",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Command that writes the drawing's form to a file chosen by the user. It uses the same
        /// checks as c_validar, but here the user must accept the errors to go on.
        /// </summary>
        [CommandMethod("c_exportar")]
        public void SerializeBinary()
        {            
            Document acdoc = AcAp.DocumentManager.MdiActiveDocument;
            InitParams ip = GetInitObject();
            PredioCatastro predio = this.RestorePredioCatastro();
            if (ip == null)
            {
                acdoc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
                return;
            }
            if (predio == null)
            {
                acdoc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
                return;
            }
            StringBuilder sberrores = new StringBuilder();            
            this.completarDatosPredio(ip, predio, true, true, true, sberrores);
            int erlev = predio.BuscarErrores(sberrores);
            // The export continues past errors only if the dialog returns Yes. Any other result
            // ends the command before a file is chosen.
            if (erlev > 0 || sberrores.Length > 0)
            {
                FrmErrores frmerrores = new FrmErrores();
                frmerrores.SetErrores(sberrores, erlev);
                frmerrores.ModoInfo = false;
                if (frmerrores.ShowDialog() == DialogResult.Yes)
                {
                    // The accepted error text is stored on the form under ErroresFormulario before
                    // export, so the exported file carries it.
                    predio.SetAttribute("ErroresFormulario", sberrores.ToString());
                }
                else
                    return;
            }
            // Strips a trailing .dwg to suggest a file name. The test is case-insensitive, but
            // Substring keeps the original casing. For example, "C:\Planos\Lote12.DWG" becomes
            // "C:\Planos\Lote12".
            string filename = acdoc.Name.ToLower().EndsWith(".dwg") ? 
                acdoc.Name.Substring(0, acdoc.Name.Length - 4) : acdoc.Name;
            FileInfo dwgfi = new FileInfo(filename);
            SaveFileDialog dlg = Utility.MakeSaveDialogFDRC();
            // The dialog is seeded with the drawing's base name and folder, so by default the form
            // file sits next to the drawing.
            dlg.FileName = dwgfi.Name;
            dlg.InitialDirectory = dwgfi.DirectoryName;
            dlg.Title = "Exportar Formulario de Catastro";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                dwgfi = new FileInfo(dlg.FileName);
                // Export failures are shown in a message box and do not end the command with an
                // exception. The success line is written only after ExportToFile returns.
                try
                {
                    PredioCatastro.ExportToFile(predio, dlg.FileName);
                    acdoc.Editor.WriteMessage("\nSe guardo el Archivo en: {0}", dlg.FileName);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error al Exportar", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Command that loads a form file. When the drawing already has initial parameters, only
        /// the geometry is drawn, and the drawing's existing parameters and stored form are left as
        /// they are.
        /// </summary>
        [CommandMethod("c_importar")]
        public void DeserializeBinary()
        {
            Document acdoc = AcAp.DocumentManager.MdiActiveDocument;
            InitParams ip = GetInitObject();
            bool imp_datos = false;
            // A non-null InitParams marks the drawing as already holding a form. Answering No to
            // the warning returns before any file is opened.
            if (ip != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Este dibujo ya tiene definido un Formulario de Registro Catastral,");
                sb.AppendLine("Solo se importaran los datos del dibujo.");
                sb.AppendLine("¿Desea Continuar?");
                if (MessageBox.Show(sb.ToString(), "Advertencia", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning) == DialogResult.No)
                    return;
                // Selects the geometry-only branch further down.
                imp_datos = true;
            }
            OpenFileDialog fdlg = Utility.MakeOpenDialogoFDRC();
            fdlg.Title = "Importar Formulario de Registro Catastral";            
            if (fdlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    PredioCatastro predio = null;
                    predio = PredioCatastro.FromFile(fdlg.FileName);
                    // The source path is recorded on the form before drawing.
                    // drawEntitiesFromPredio reads ArchivoFuente and tags every entity it creates
                    // with it.
                    predio.SetAttribute("ArchivoFuente", fdlg.FileName);
                    // Reuses the form editor as a review step, relabelled as an import. Only OK
                    // continues; cancelling leaves the drawing untouched.
                    FrmPredio frmpredio = new FrmPredio();
                    frmpredio.btnAceptar.Text = "Importar";
                    frmpredio.btnAceptar.Image = BRIVINO.Catastro.Controles.Properties.Resources.document_import_16;
                    frmpredio.SetPredioCatastro(predio);
                    if (frmpredio.ShowDialog() == DialogResult.OK)
                    {
                        if (imp_datos)
                        {
                            drawEntitiesFromPredio(predio);                            
                        }
                        else
                        {
                            // For a drawing without a form, the order matters. Parameters are
                            // built from the imported form and saved, the initial layers are
                            // created, then the geometry is drawn, and last the form itself is
                            // stored in the drawing.
                            InitParams newip = new InitParams();
                            InitParams.UpdateInitParamsFromPredio(newip, predio);
                            SaveInitParams(newip);
                            CrearCapasIniciales(newip);
                            drawEntitiesFromPredio(predio);                            
                            StorePredioCatastro(predio);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error al Exportar", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Command that works only on a form file, not on the current drawing. It reads the file,
        /// asks for a target folder and writes each photo there.
        /// </summary>
        [CommandMethod("c_extraerfotos")]
        public void ExtraerFotosPredio()
        {
            OpenFileDialog fdlg = Utility.MakeOpenDialogoFDRC();
            fdlg.Title = "Extraer Fotos de Formulario de Registro Catastral";
            if (fdlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    PredioCatastro predio = null;
                    FileInfo fi = new FileInfo(fdlg.FileName);
                    predio = PredioCatastro.FromFile(fdlg.FileName);
                    if (predio != null)
                    {
                        FolderBrowserDialog fddlg = new FolderBrowserDialog();
                        fddlg.ShowNewFolderButton = true;
                        if (fddlg.ShowDialog() == DialogResult.OK)
                        {
                            // succ counts only the photos that SaveToFolder reported as written.
                            // When Fotos is null, no photo is tried and the summary reports 0.
                            int succ = 0;
                            if (predio.Fotos != null)
                            {
                                foreach (ItemFoto foto in predio.Fotos)
                                {
                                    string filepath;
                                    // A photo that fails to save is reported by its file name, and
                                    // the loop goes on with the next photo.
                                    bool svok = foto.SaveToFolder(fddlg.SelectedPath, out filepath);
                                    if (!svok)
                                    {
                                        Utility.Document.Editor.WriteMessage("No se pudo guardar el archivo: {0}", foto.NombreArchivo);
                                    }
                                    else
                                    {
                                        succ++;
                                    }
                                }
                            }
                            // The summary line is written whenever a folder was chosen, including
                            // when nothing was saved.
                            Utility.Document.Editor.WriteMessage("Se extrajeron {0} archivos, en la carpeta {1}", succ, fddlg.SelectedPath);
                        }
                    }
                    else
                    {
                        Common.ShowAlerts("No se pudo recuperar la información del predio.", "Error al recuperar datos");
                    }
                }
                catch (System.Exception ex)
                {
                    Common.ShowAlerts(string.Format("Error: {0}", ex.Message), "Error");
                }
            }
        }
        /// <summary>
        /// Command that reads a form file and writes it out again through ExportToFile. The output
        /// is therefore produced by the exporter from the loaded object, not by copying bytes.
        /// </summary>
        [CommandMethod("c_copiarformulario")]
        public void CopiarFDRC()
        {
            OpenFileDialog fdlg = Utility.MakeOpenDialogoFDRC();
            fdlg.Title = "Abrir Formulario de Registro Catastral (Origen)";
            if (fdlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    PredioCatastro predio = null;
                    FileInfo fi = new FileInfo(fdlg.FileName);
                    predio = PredioCatastro.FromFile(fdlg.FileName);
                    if (predio != null)
                    {
                        SaveFileDialog dlg = Utility.MakeSaveDialogFDRC();
                        // Drops the extension to suggest a target name. Extension includes the
                        // dot, so for "Lote12.fdrc" the Name length 11 minus ".fdrc" length 5
                        // leaves "Lote12".
                        string filename = fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);                        
                        dlg.FileName = filename;
                        dlg.InitialDirectory = fi.DirectoryName;
                        dlg.Title = "Guardar Formulario de Registro Catastral (Destino)";
                        // Cancelling the save dialog ends the command without writing anything.
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            PredioCatastro.ExportToFile(predio, dlg.FileName);
                            Utility.Document.Editor.WriteMessage("\nSe guardo el Archivo a: {0}", dlg.FileName);
                        }
                    }
                    else
                    {
                        Common.ShowAlerts("No se pudo recuperar la información del predio.", "Error al recuperar datos");
                    }
                }
                catch (System.Exception ex)
                {
                    Common.ShowAlerts(string.Format("Error: {0}", ex.Message), "Error");
                }
            }
        }
        /// <summary>
        /// Turns every entity group of the form into drawing entities in model space, inside one
        /// transaction. It attaches extended data from the entity attributes and finally zooms to
        /// the combined extent. If an exception is thrown, including FormatException from any
        /// int.Parse of a stored attribute, the catch prints it and the transaction is disposed
        /// without Commit. None of the entities from this call stay in the drawing.
        /// </summary>
        private void drawEntitiesFromPredio(PredioCatastro predio)
        {            
            Document acdoc = AcAp.DocumentManager.MdiActiveDocument;
            using (Transaction acTrans = acdoc.TransactionManager.StartTransaction())
            {
                try
                {
                    Database db = acdoc.Database;
                    BlockTable acBlkTbl = acTrans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    // Model space is opened for write once, and every group below appends to it.
                    BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                        OpenMode.ForWrite) as BlockTableRecord;
                    // env grows by the extent of each entity that converts successfully and gives
                    // the zoom window at the end.
                    gm.Envelope env = new gm.Envelope();
                    // Null when the form has no source path recorded. In that case no entity gets
                    // the source-file tag.
                    string archivo = predio.GetAttribute("ArchivoFuente");
                    if (predio.Bloques != null)
                    {
                        foreach (BloqueEdificado bloq in predio.Bloques)
                        {
                            foreach (CapaPlanta capa in bloq.Plantas)
                            {
                                //Verificar existencia de capa
                                CheckAndCreateLayer(capa.LayerName, (short)capa.ColorIndex);
                                foreach (gm.Entidad ent in capa.Entidades)
                                {
                                    // EntityFromEntidad may return null. Such entities are skipped
                                    // completely: no layer, no extended data and no share in the
                                    // zoom extent.
                                    ad.Entity entdwg = Utility.EntityFromEntidad(ent);
                                    if (entdwg != null)
                                    {
                                        entdwg.Layer = capa.LayerName;
                                        acBlkTblRec.AppendEntity(entdwg);
                                        // The entity is appended and registered with the
                                        // transaction before any extended data is attached, and
                                        // every tag below is added through the same transaction.
                                        acTrans.AddNewlyCreatedDBObject(entdwg, true);
                                        if (ent.Attributos.ContainsKey("NumeroBloque"))
                                        {
                                            // Attributes are stored as strings and parsed as
                                            // integers here. A missing key skips the tag, but a
                                            // value that is not an integer aborts the whole
                                            // drawing step.
                                            int nb = int.Parse(ent.GetAttribute("NumeroBloque"));
                                            AcXRecord.AddXDataNumeroBloque(acTrans, entdwg, nb);
                                        }
                                        if (ent.Attributos.ContainsKey("TipoPlanta"))
                                        {
                                            int tp = int.Parse(ent.GetAttribute("TipoPlanta"));
                                            Common.SetTipoPiso(acTrans, entdwg, (TipoPlanta)tp);                                                
                                        }
                                        // TipoPlanta2 goes through the same SetTipoPiso call as
                                        // TipoPlanta and is applied after it when both keys are
                                        // present.
                                        if (ent.Attributos.ContainsKey("TipoPlanta2"))
                                        {
                                            int tp = int.Parse(ent.GetAttribute("TipoPlanta2"));
                                            Common.SetTipoPiso(acTrans, entdwg, (TipoPlanta)tp);                                                
                                        }
                                        if (ent.Attributos.ContainsKey("TIPO_VOLADIZO"))
                                        {
                                            int tp = int.Parse(ent.GetAttribute("TIPO_VOLADIZO"));
                                            AdminTerritorial.SetTipoVoladizo(acTrans, entdwg, (PCTipoVoladizo)tp); 
                                        }
                                        if (ent.Attributos.ContainsKey("MODO_CALCULO_AREA"))
                                        {
                                            int tp = int.Parse(ent.GetAttribute("MODO_CALCULO_AREA"));
                                            AcXRecord.AddXDataPCModoCalculoArea(acTrans, entdwg, (PCModoCalculoArea)tp);
                                        }
                                        if (archivo != null)
                                        {
                                            AcXRecord.AddXDataArchivoFuente(acTrans, entdwg, archivo, predio.TipoRegistro);
                                        }
                                        if (ent.IsNegative)
                                        {
                                            AcXRecord.AddXDataPoligonoVacio(acTrans, entdwg, gm.PoligonoVacio.ContornoInterior);
                                        }

                                        // Elevation and thickness are set only when
                                        // GetElevacionYAltura reports that the entity carries
                                        // them.
                                        double elev, altura;
                                        if (Utility.GetElevacionYAltura(ent, out elev, out altura))
                                        {
                                            AcXRecord.SetElevAndThickness(acTrans, entdwg, elev, altura);
                                        }
                                        env.Extend(ent.GetEnvelope());
                                    }
                                }
                            }
                        }
                    }
                    // The lot polygon and the lot layer's entities both go on the layer named by
                    // NombreCapaLote, with colour 150.
                    if (predio.PoligonoLote != null)
                    {
                        string layer = CapaDibujo.NombreCapaLote();
                        CheckAndCreateLayer(layer, 150);
                        gm.Entidad ent = predio.PoligonoLote;
                        ad.Entity entdwg = Utility.EntityFromEntidad(ent);
                        if (entdwg != null)
                        {
                            entdwg.Layer = layer;
                            acBlkTblRec.AppendEntity(entdwg);
                            acTrans.AddNewlyCreatedDBObject(entdwg, true);
                            if (archivo != null)
                            {
                                AcXRecord.AddXDataArchivoFuente(acTrans, entdwg, archivo, predio.TipoRegistro);
                            }
                            if (ent.IsNegative)
                            {
                                AcXRecord.AddXDataPoligonoVacio(acTrans, entdwg, gm.PoligonoVacio.ContornoInterior);
                            }
                            env.Extend(ent.GetEnvelope());
                        }
                    }
                    if (predio.CapaLote != null)
                    {
                        string layer = CapaDibujo.NombreCapaLote();
                        CheckAndCreateLayer(layer, 150);
                        foreach (gm.Entidad ent in predio.CapaLote.Entidades)
                        {
                            ad.Entity entdwg = Utility.EntityFromEntidad(ent);
                            if (entdwg != null)
                            {
                                entdwg.Layer = layer;
                                acBlkTblRec.AppendEntity(entdwg);
                                acTrans.AddNewlyCreatedDBObject(entdwg, true);
                                if (archivo != null)
                                {
                                    AcXRecord.AddXDataArchivoFuente(acTrans, entdwg, archivo, predio.TipoRegistro);
                                }
                                if (ent.IsNegative)
                                {
                                    AcXRecord.AddXDataPoligonoVacio(acTrans, entdwg, gm.PoligonoVacio.ContornoInterior);
                                }
                                env.Extend(ent.GetEnvelope());
                            }
                        }
                    }
                    if (predio.CapasPH != null)
                    {
                        foreach (CapaPH capa in predio.CapasPH)
                        {
                            //Verificar existencia de capa
                            CheckAndCreateLayer(capa.LayerName, (short)capa.ColorIndex);
                            foreach (gm.Entidad ent in capa.Entidades)
                            {
                                ad.Entity entdwg = Utility.EntityFromEntidad(ent);
                                if (entdwg != null)
                                {
                                    entdwg.Layer = capa.LayerName;
                                    acBlkTblRec.AppendEntity(entdwg);
                                    acTrans.AddNewlyCreatedDBObject(entdwg, true);
                                    if (archivo != null)
                                    {
                                        AcXRecord.AddXDataArchivoFuente(acTrans, entdwg, archivo, predio.TipoRegistro);
                                    }
                                    if (ent.IsNegative)
                                    {
                                        AcXRecord.AddXDataPoligonoVacio(acTrans, entdwg, gm.PoligonoVacio.ContornoInterior);
                                    }
                                    // Planta and area entities get a fill style tag only when
                                    // their style is not Ninguno.
                                    if (ent.Estilo != gm.EstiloRelleno.Ninguno)
                                    {
                                        AcXRecord.AddXDataEstiloRelleno(acTrans, entdwg, ent.Estilo);
                                    }
                                    env.Extend(ent.GetEnvelope());
                                }
                            }
                        }
                    }
                    if (predio.CapaAreas != null)
                    {
                        CheckAndCreateLayer(predio.CapaAreas.LayerName, (short)predio.CapaAreas.ColorIndex);
                        foreach (gm.Entidad ent in predio.CapaAreas.Entidades)
                        {
                            ad.Entity entdwg = Utility.EntityFromEntidad(ent);
                            if (entdwg != null)
                            {
                                entdwg.Layer = predio.CapaAreas.LayerName;
                                acBlkTblRec.AppendEntity(entdwg);
                                acTrans.AddNewlyCreatedDBObject(entdwg, true);
                                if (ent.Attributos.ContainsKey("CodigoTipoArea"))
                                {
                                    int tarea = int.Parse(ent.GetAttribute("CodigoTipoArea"));
                                    AcXRecord.AddXDataAreaId(acTrans, entdwg, (TipoAreaPredio)tarea);
                                }
                                if (archivo != null)
                                {
                                    AcXRecord.AddXDataArchivoFuente(acTrans, entdwg, archivo, predio.TipoRegistro);
                                }
                                if (ent.IsNegative)
                                {
                                    AcXRecord.AddXDataPoligonoVacio(acTrans, entdwg, gm.PoligonoVacio.ContornoInterior);
                                }
                                if (ent.Estilo != gm.EstiloRelleno.Ninguno)
                                {
                                    AcXRecord.AddXDataEstiloRelleno(acTrans, entdwg, ent.Estilo);
                                }
                                env.Extend(ent.GetEnvelope());
                            }
                        }
                    }
                    if (predio.CapaVias != null)
                    {
                        CheckAndCreateLayer(predio.CapaVias.LayerName, (short)predio.CapaVias.ColorIndex);
                        foreach (gm.Entidad ent in predio.CapaVias.Entidades)
                        {
                            ad.Entity entdwg = Utility.EntityFromEntidad(ent);
                            if (entdwg != null)
                            {
                                entdwg.Layer = predio.CapaVias.LayerName;
                                acBlkTblRec.AppendEntity(entdwg);
                                acTrans.AddNewlyCreatedDBObject(entdwg, true);
                                // Road data is attached only when all three keys are present; with
                                // any one missing, the road is drawn without it.
                                if (ent.Attributos.ContainsKey("NombreVia") && ent.Attributos.ContainsKey("CodigoTipoVia") &&
                                    ent.Attributos.ContainsKey("CodigoMaterialVia"))
                                {
                                    TipoVia codt = (TipoVia)int.Parse(ent.GetAttribute("CodigoTipoVia"));
                                    string nomv = ent.GetAttribute("NombreVia");
                                    TipoMaterialVia codm = (TipoMaterialVia)int.Parse(ent.GetAttribute("CodigoMaterialVia"));
                                    AcXRecord.AddXDataVia(acTrans, entdwg, codt, nomv, codm);
                                }
                                env.Extend(ent.GetEnvelope());
                            }
                        }
                    }
                    // General drawing layers are drawn as plain geometry on their layer, with no
                    // extended data.
                    if (predio.CapasDibujo != null)
                    {
                        foreach (CapaDibujo capa in predio.CapasDibujo)
                        {
                            //Verificar existencia de capa
                            CheckAndCreateLayer(capa.LayerName, (short)capa.ColorIndex);
                            foreach (gm.Entidad ent in capa.Entidades)
                            {
                                ad.Entity entdwg = Utility.EntityFromEntidad(ent);
                                if (entdwg != null)
                                {
                                    entdwg.Layer = capa.LayerName;
                                    acBlkTblRec.AppendEntity(entdwg);
                                    acTrans.AddNewlyCreatedDBObject(entdwg, true);
                                    env.Extend(ent.GetEnvelope());
                                }
                            }
                        }
                    }
                    if (predio.ParametrosLUSU != null && predio.ParametrosLUSU.ListaCapas != null)
                    {
                        // Layers in this list never receive the complementary-area tag, even when
                        // their entities carry TipoAreaComplem. Entities on every other layer in
                        // ListaCapas receive it when the key is present.
                        List<string> sinareacompl = new List<string>(){ "AMC_SOTANO", "AMC_SEMISOTANO",
                            "AMC_ZOCALO", "AMC_TORRE" };
                        foreach (CapaDibujo capa in predio.ParametrosLUSU.ListaCapas)
                        {
                            //Verificar existencia de capa
                            CheckAndCreateLayer(capa.LayerName, (short)capa.ColorIndex);
                            foreach (gm.Entidad ent in capa.Entidades)
                            {
                                ad.Entity entdwg = Utility.EntityFromEntidad(ent);
                                if (entdwg != null)
                                {
                                    entdwg.Layer = capa.LayerName;
                                    acBlkTblRec.AppendEntity(entdwg);
                                    acTrans.AddNewlyCreatedDBObject(entdwg, true);
                                    // On these layers an entity marked negative is tagged as an
                                    // interior contour, just as in the groups above.
                                    if (ent.IsNegative) AcXRecord.AddXDataPoligonoVacio(acTrans, entdwg, gm.PoligonoVacio.ContornoInterior);
                                    if (!sinareacompl.Contains(capa.LayerName) && ent.Attributos.ContainsKey("TipoAreaComplem"))
                                    {
                                        int tac = int.Parse(ent.GetAttribute("TipoAreaComplem"));
                                        AdminTerritorial.SetAreaComplementaria(acTrans, entdwg, (PCAreaComplementaria)tac);
                                    }
                                    env.Extend(ent.GetEnvelope());
                                }
                            }
                        }
                    }
                    if (predio.AreasExedentesPC != null && predio.AreasExedentesPC.ListaCapas != null)
                    {                        
                        foreach (CapaDibujo capa in predio.AreasExedentesPC.ListaCapas)
                        {
                            //Verificar existencia de capa
                            CheckAndCreateLayer(capa.LayerName, (short)capa.ColorIndex);
                            foreach (gm.Entidad ent in capa.Entidades)
                            {
                                ad.Entity entdwg = Utility.EntityFromEntidad(ent);
                                if (entdwg != null)
                                {
                                    entdwg.Layer = capa.LayerName;
                                    acBlkTblRec.AppendEntity(entdwg);
                                    acTrans.AddNewlyCreatedDBObject(entdwg, true);
                                    if (ent.IsNegative) AcXRecord.AddXDataPoligonoVacio(acTrans, entdwg, gm.PoligonoVacio.ContornoInterior);
                                    if (ent.Attributos.ContainsKey("TipoAreaExcedente"))
                                    {
                                        int tac = int.Parse(ent.GetAttribute("TipoAreaExcedente"));
                                        AcXRecord.AddXDataPCTipoAreaExcendente(acTrans, entdwg, (PCTipoAreaExcedente)tac);
                                    }
                                    // In this group planta types are written with
                                    // AddXDataTipoPlanta, not with Common.SetTipoPiso as for
                                    // building blocks. As above, TipoPlanta2 is written after
                                    // TipoPlanta.
                                    if (ent.Attributos.ContainsKey("TipoPlanta"))
                                    {
                                        int tp = int.Parse(ent.GetAttribute("TipoPlanta"));
                                        AcXRecord.AddXDataTipoPlanta(acTrans, entdwg, (TipoPlanta)tp);
                                    }
                                    if (ent.Attributos.ContainsKey("TipoPlanta2"))
                                    {
                                        int tp = int.Parse(ent.GetAttribute("TipoPlanta2"));
                                        AcXRecord.AddXDataTipoPlanta(acTrans, entdwg, (TipoPlanta)tp);
                                    }
                                    if (ent.Attributos.ContainsKey("NumeroBloque"))
                                    {
                                        int nb = int.Parse(ent.GetAttribute("NumeroBloque"));
                                        AcXRecord.AddXDataNumeroBloque(acTrans, entdwg, nb);
                                    }

                                    double elev, altura;
                                    if (Utility.GetElevacionYAltura(ent, out elev, out altura))
                                    {
                                        AcXRecord.SetElevAndThickness(acTrans, entdwg, elev, altura);
                                    }
                                    env.Extend(ent.GetEnvelope());
                                }
                            }
                        }
                    }
                    // External layers receive only elevation and thickness, when present.
                    if (predio.CapasExternas != null)
                    {
                        foreach (CapaDibujo capa in predio.CapasExternas)
                        {
                            //Verificar existencia de capa
                            CheckAndCreateLayer(capa.LayerName, (short)capa.ColorIndex);
                            foreach (gm.Entidad ent in capa.Entidades)
                            {
                                ad.Entity entdwg = Utility.EntityFromEntidad(ent);
                                if (entdwg != null)
                                {
                                    entdwg.Layer = capa.LayerName;
                                    acBlkTblRec.AppendEntity(entdwg);
                                    acTrans.AddNewlyCreatedDBObject(entdwg, true);
                                    double elev, altura;
                                    if (Utility.GetElevacionYAltura(ent, out elev, out altura))
                                    {
                                        AcXRecord.SetElevAndThickness(acTrans, entdwg, elev, altura);
                                    }
                                    env.Extend(ent.GetEnvelope());
                                }
                            }
                        }
                    }
                    if (env != null)
                    {
                        // The zoom window runs from the lower-left corner (Left, Bottom) to the
                        // upper-right corner (Right, Top) of the combined extent, at z = 0. It is
                        // requested before Commit, inside the open transaction.
                        Utility.ZoomWin(AcAp.DocumentManager.MdiActiveDocument.Editor,
                            new Point3d(env.Left, env.Bottom, 0), new Point3d(env.Right, env.Top, 0));
                    }
                    // Commit is reached only when every group finished without an exception.
                    acTrans.Commit();
                }
                catch (System.Exception ex)
                {
                    acdoc.Editor.WriteMessage("\nError: {0}", ex.Message);
                }
            }
        }
        #region Serializacion
        /// <summary>
        /// Writes the form into the drawing in XML form through Serializacion.StorePredioXML. A
        /// reported error is echoed to the command line, but the transaction is committed in either
        /// case.
        /// </summary>
        public void StorePredioCatastro(PredioCatastro predio)
        {
            Document acdoc = AcAp.DocumentManager.MdiActiveDocument;
            using (Transaction acTrans = acdoc.Database.TransactionManager.StartTransaction())
            {
                string error;
                Serializacion.StorePredioXML(acdoc, acTrans, predio, out error);
                if (error != null)
                    acdoc.Editor.WriteMessage("\n" + error);
                acTrans.Commit();
            }
        }
        /// <summary>
        /// Reads the form from the drawing. The XML store is tried first, then
        /// Serializacion.RestorePredioCatastro as a second source, and the result is null when both
        /// fail.
        /// </summary>
        public PredioCatastro RestorePredioCatastro()
        {
            Document acdoc = AcAp.DocumentManager.MdiActiveDocument;
            PredioCatastro predio = null;            
            using (Transaction acTrans = acdoc.Database.TransactionManager.StartTransaction())
            {
                string error_adicional = null;
                string errorxml = null;
                predio = Serializacion.RestorePredioXML(acdoc, acTrans, out errorxml);
                if (predio == null)
                    predio = Serializacion.RestorePredioCatastro(acdoc, acTrans, out error_adicional);
                // Both error texts are printed only when neither source produced a form. Empty or
                // null texts are skipped.
                if (predio == null)
                {
                    if (!string.IsNullOrEmpty(errorxml))
                        acdoc.Editor.WriteMessage("\n" + errorxml);
                    if (!string.IsNullOrEmpty(error_adicional))
                        acdoc.Editor.WriteMessage("\n" + error_adicional);
                }
            }
            // The transaction is disposed without Commit, which is enough here because it is used
            // only for reading.
            return predio;
        }        
        #endregion


    }
}
