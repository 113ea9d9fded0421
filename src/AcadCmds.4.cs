/* Comando */


using System;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;

using FDRCReporte;
using BRIVINO.Catastro;
using BRIVINO.Catastro.Controles;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Geometria;
using BRIVINO.Catastro.Formulario;

using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BRIVINO.Catastro.Formulario
{
    public sealed partial class AcadCmds: IExtensionApplication
    {
        /// <summary>
        /// Runs AutoCAD commands for a cadastral parcel drawing. Most commands load the parcel
        /// stored in the drawing, and often the initial parameters too, then show a form or prompt,
        /// write the changes back with StorePredioCatastro, and stop with a message if the data is
        /// missing. The initial parameters live in an Xrecord named CATASTRO_CONFIG in the
        /// drawing's named objects dictionary. SaveInitParams writes each field under its own DXF
        /// group code and GetInitObject maps the codes back, so the two must stay in step. Optional
        /// settings come from an XML file found on the support search path and are cached in
        /// dictConfig. The drawing scale is kept in the Userr4 system variable.
        /// </summary>
        [CommandMethod("c_mapafichaimg")]
        public void CmdMapa2Imagen()
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;

            // Both records are loaded before anything is checked, and the missing-parameters
            // message wins when both are absent, so c_iniciar has to run before this command can
            // render.
            InitParams initprms = GetInitObject();
            PredioCatastro predtCat = RestorePredioCatastro();
            if (initprms == null)
            {
                doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
            }
            else if (predtCat == null)
            {
                doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
            }
            else
            {
                try
                {
                    StringBuilder mensajeAdevertir = new StringBuilder();
                    // The parcel is completed from the initial parameters in memory before it is
                    // rendered, so the image reflects the current settings without storing the
                    // parcel back into the drawing.
                    completarDatosPredio(initprms, predtCat, true, false,false, mensajeAdevertir);

                    // The default name is the drawing name with a .png extension. For example, a
                    // document named C:\planos\lote.dwg proposes lote.png in C:\planos. When
                    // doc.Name is null the fallback name is used and no initial folder is set.
                    string nombreImagen = doc.Name ?? "Drawing.dwg";
                    nombreImagen = Path.ChangeExtension(nombreImagen, ".png");

                    SaveFileDialog svfd = new SaveFileDialog();
                    svfd.Filter = "Imagen PNG (*.png)|*.png|Imagen JPEG (*.jpeg)|*.jpeg|Imagen JPEG (*.jpg)|*.jpg";
                    svfd.Title = "Guardar Mapa como Imagen";

                    // FileInfo splits the proposed path into the bare file name the dialog shows
                    // and the folder it starts in.
                    FileInfo ingFile = new FileInfo(nombreImagen);
                    svfd.FileName = ingFile.Name;
                    if (doc.Name != null)
                        svfd.InitialDirectory = ingFile.DirectoryName;

                    if (svfd.ShowDialog() == DialogResult.OK)
                    {
                        ingFile = new FileInfo(svfd.FileName);
                        float dpi = 150;
                        // Images are rendered at 150 dpi, with height 149 for UnidadPH parcels and
                        // 124 for every other type. The remaining MapaToImage arguments are passed
                        // unchanged.
                        float height = predtCat.TipoRegistro ==TipoRegistroPredio.UnidadPH?149f:124f;
                        // The bitmap is disposed as soon as it has been written, so its GDI
                        // resources are not held while the external viewer starts.
                        using (Bitmap bt = DrawUtil.MapaToImage(predtCat,dpi, height,200,false,false,true))
                        {
                            // A .jpg or .jpeg name is written as JPEG; any other name as PNG.
                            string ext = ingFile.Extension.ToLower();
                            bt.Save(ingFile.FullName, ext == ".jpg" || ext == ".jpeg" ? System.Drawing.Imaging.ImageFormat.Jpeg : System.Drawing.Imaging.ImageFormat.Png);
                        }
                        Utility.Editor.WriteMessage("\nSe guardo el mapa como imagen en: \"{0}\"", svfd.FileName); 

                        // If the OpenImageMap setting holds a program, that program is started
                        // with the saved path wrapped in quotes as its only argument, so paths
                        // containing spaces stay one argument. A missing or blank setting skips
                        // this step.
                        string imgOpenCmd = getConfigValue("OpenImageMap");
                        if (!string.IsNullOrWhiteSpace(imgOpenCmd))
                        {
                            // Disposing the Process object right after Start only releases its
                            // handle; the launched program keeps running.
                            using (Process prc = new Process())
                            {
                                prc.StartInfo.FileName = imgOpenCmd.Trim();
                                prc.StartInfo.Arguments = "\"" + svfd.FileName + "\"";
                                prc.Start();
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // A failure while completing the parcel, rendering, saving or launching is
                    // reported in the command line instead of escaping the command.
                    doc.Editor.WriteMessage("\nError: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Shows the credits form centred on screen and prints a confirmation only when it closes
        /// with OK.
        /// </summary>
        [CommandMethod("c_creditos")]
        public void FDRCCreditos()
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            FrmCreditos frmc = new FrmCreditos();
            frmc.StartPosition = FormStartPosition.CenterScreen;
            if (frmc.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                doc.Editor.WriteMessage("\nOk!");
            }
        }

        /// <summary>
        /// Zooms to the lot entity found by the lot selection filter. When the selection holds more
        /// than one entity, only a message is printed. When nothing matches, the status is not OK
        /// and the method does nothing.
        /// </summary>
        private void ZoomToLote()
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            TypedValue[] tvsLote = AcFiltros.getFiltroLote().ToArray();
            SelectionFilter slFLote = new SelectionFilter(tvsLote);
            PromptSelectionResult res = doc.Editor.SelectAll(slFLote);

            if (res.Status == PromptStatus.OK)
            {
                if (res.Value.Count > 1)
                    doc.Editor.WriteMessage("\nEl la capa \"{0}\" hay mas de una entidad!.", CapaDibujo.NombreCapa(CapaEnum.POLIGONO_TEMPORAL));
                else
                {
                    using (Transaction tran = doc.TransactionManager.StartTransaction())
                    {
                        // An OK status with a count that is not above one means the selection
                        // holds exactly one entity, so index 0 exists.
                        Entity ent = tran.GetObject(res.Value[0].ObjectId, OpenMode.ForRead) as Entity;
                        Extents3d ext = ent.GeometricExtents;
                        // GeometricExtents are in world coordinates. Transforming them by the
                        // inverse of the current UCS expresses the window corners in the UCS that
                        // ZoomWin receives.
                        ext.TransformBy(doc.Editor.CurrentUserCoordinateSystem.Inverse());
                        Utility.ZoomWin(doc.Editor,ext.MinPoint,ext.MaxPoint);
                        // The transaction only reads, so committing changes nothing in the
                        // database.
                        tran.Commit();
                    }
                  
                }

            
            }
            
        }

        /// <summary>
        /// Loads the settings on the first call and returns null for a null key, an unknown key or
        /// a settings file that was not found. While dictConfig stays null, because no usable file
        /// was found, each call searches the support paths again.
        /// </summary>
        private  string getConfigValue(string k){

            if (dictConfig == null)
                updateCongifDict();

            if (dictConfig != null && k != null && dictConfig.ContainsKey(k))
                return dictConfig[k];
            else
                return null;

        }

        /// <summary>
        /// Scans every support search folder in order. Each folder that holds both CatastroBase.dll
        /// and FDRCConfig.xml contributes its Parametros/Item entries. A key found in a later
        /// folder overwrites the value from an earlier one, so the last matching folder decides.
        /// </summary>
        private void updateCongifDict()
        {
            
            try
            {
                // Buscar la ruta en paths 
                string[] soporterutas = Common.GetSupportSearhPath();
                foreach (string ruta in soporterutas)
                {
                    string cbFile =  Path.Combine(ruta,"CatastroBase.dll");
                    string pConfigPath = Path.Combine(ruta,"FDRCConfig.xml");

                    if (File.Exists(cbFile) && File.Exists(pConfigPath))
                    {
                        XmlDocument doc = new XmlDocument();
                        // A null XmlResolver stops the loader from fetching external DTDs or
                        // entities that the file references.
                        doc.XmlResolver = null;
                        doc.Load(pConfigPath);

                        XmlElement paramEl = null;

                        // Only the first element named Parametros directly under the root is read;
                        // any later ones are ignored.
                        foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                        {
                            XmlElement el = node as XmlElement;
                            if (el != null && node.LocalName == "Parametros")
                            {
                                paramEl = el;
                                break;
                            }
                        }

                        if (paramEl != null)
                        {
                            if (dictConfig == null)
                                dictConfig = new Dictionary<string, string>();

                            foreach (XmlNode node in paramEl.ChildNodes)
                            {
                                XmlElement el = node as XmlElement;
                                if (el != null && el.LocalName == "Item")
                                {
                                    // The value is the text of the Item's first child when that
                                    // child is text or CDATA. For example, <Item
                                    // Key="OpenImageMap">visor.exe</Item> yields "visor.exe". An
                                    // empty Item, or one that starts with a comment or element,
                                    // yields null.
                                    string v = el.HasChildNodes && (el.FirstChild.NodeType == XmlNodeType.Text || el.FirstChild.NodeType == XmlNodeType.CDATA) ? el.FirstChild.Value : null;
                                    string k = el.GetAttribute("Key");

                                    // GetAttribute returns an empty string when Key is absent, so
                                    // those Items are skipped.
                                    if (!string.IsNullOrEmpty(k))
                                    {
                                        // A duplicate key replaces the stored value instead of
                                        // making Add throw.
                                        if (dictConfig.ContainsKey(k))
                                            dictConfig[k] = v;
                                        else
                                            dictConfig.Add(k, v);
                                    }

                                }

                            }

                        }
                    }

                }
            }catch (System.Exception ex) {
                // Entries read before an error stay in dictConfig, so a file that breaks partway
                // leaves a partial set of settings.
                Utility.Editor.WriteMessage("No se pudo recuperar el archivo de configuración: {0}", ex.Message);
            }
            
        }


        /// <summary>
        /// Exports the parcel, merged with the initial parameters, to the default FDRC file in the
        /// first support folder that contains CatastroBase.dll. If no such folder exists, nothing
        /// is written and no message is shown.
        /// </summary>
        [CommandMethod("c_guardarpordefecto")]
        public void SaveFDRCAsDefault()
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            try
            {
                InitParams initprms = GetInitObject();

                if (initprms == null)
                {
                    doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
                    return;
                }

                PredioCatastro predtCat = RestorePredioCatastro();

                if (predtCat == null)
                {
                    doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
                    return;
                }

                string[] soporterutas = Common.GetSupportSearhPath();

                string workDir = null;

                    foreach (string ruta in soporterutas)
                    {
                        string cbDll = Path.Combine(ruta,"CatastroBase.dll");

                        if (File.Exists(cbDll))
                        {
                            workDir = ruta;
                            break;

                        }


                    }


                if (workDir != null)
                {
                    string defFile = Common.GetDefaulFdrcFile();
                    string savePath =Path.Combine(workDir,defFile);

                    // The parameters are copied onto the in-memory parcel so the exported file
                    // carries them. The drawing's stored parcel is not updated here.
                    InitParams.UpdatePredioWithInitParams(predtCat, initprms);
                    PredioCatastro.ExportToFile(predtCat, savePath);
                    doc.Editor.WriteMessage("\nSe guardo el archivo FDRZ por defecto en: {0}", workDir);

                }

            }
            catch (System.Exception ex)
            {
                doc.Editor.WriteMessage("Error: {0}", ex.Message);
            }


        }


        /// <summary>
        /// Edits the initial parameters in FrmInicial, preloaded with the stored values. On OK the
        /// parameters are rebuilt from the form and saved, layers are created if requested, and the
        /// stored parcel is updated or created. Cancel leaves the drawing unchanged.
        /// </summary>
        [CommandMethod("c_iniciar")]
        public void ParamInit()
        {
            // frminit is a field that gets a fresh form on every run, so no state carries over
            // from an earlier dialog.
            frminit = new FrmInicial();
            InitParams initprms = GetInitObject();

            if (initprms != null)
            {
                frminit.TipoRegistro = initprms.TipoRegistro;
                frminit.NumeroBloques = initprms.NumeroBloques;
                frminit.Pisos = initprms.NumeroPisos;
                frminit.Sotanos = initprms.NumeroSotanos;
                frminit.ModoPH = initprms.ModoPH;
                frminit.PropesionalResponsable = initprms.ProfesionalResponsable;
                frminit.NroRegistroProfesional = initprms.NroRegistroProfesional;
                // An unset date has Ticks 0, which equals DateTime.MinValue, so the form opens
                // with the current date instead of year 1.
                frminit.FechaDeRegistro = (initprms.FechaDeRegistro.Ticks > DateTime.MinValue.Ticks) ? initprms.FechaDeRegistro : DateTime.Now;
                frminit.EditarSupBloques = initprms.EditarSupBloques;
                // Null phone and e-mail values are shown as empty fields.
                frminit.Telefono = initprms.Telefono ?? string.Empty;
                frminit.EMail = initprms.EMail ?? string.Empty;
                frminit.SetSolcitante(initprms.Solicitante);
                frminit.NumeroSitram = initprms.NumeroSitram;
                frminit.IdLevantamiento = initprms.IdLevantamiento;
                frminit.Supervisor = initprms.Supervisor;

                // Prorrateo is preloaded for UnidadPH and PH matrix records; on OK it is always
                // copied back from the form.
                if (initprms.TipoRegistro == TipoRegistroPredio.UnidadPH || initprms.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal_Matriz)
                {
                    frminit.Prorrateo = initprms.Prorrateo;
                }
            }


            string defFDZR = Common.GetDefaultFDRZ();
            frminit.DefaultFdrc = defFDZR;

            if (frminit.ShowDialog() == DialogResult.OK)
            {
                // On the first run no CATASTRO_CONFIG record exists, so the parameters start from
                // a new object filled entirely from the form.
                if (initprms == null)
                    initprms = new InitParams();

                initprms.TipoRegistro = frminit.TipoRegistro;
                initprms.NumeroBloques = frminit.NumeroBloques;
                initprms.NumeroPisos = frminit.Pisos;
                initprms.NumeroSotanos = frminit.Sotanos;
                initprms.ModoPH = frminit.ModoPH;
                initprms.ProfesionalResponsable = frminit.PropesionalResponsable;
                initprms.NroRegistroProfesional = frminit.NroRegistroProfesional;
                initprms.FechaDeRegistro = frminit.FechaDeRegistro;
                initprms.EditarSupBloques = frminit.EditarSupBloques;
                initprms.Telefono = frminit.Telefono;
                initprms.EMail = frminit.EMail;
                initprms.Prorrateo = frminit.Prorrateo;
                initprms.Solicitante = frminit.GetSolicitanteString();
                initprms.NumeroSitram = frminit.NumeroSitram;
                initprms.IdLevantamiento = frminit.IdLevantamiento;
                initprms.Supervisor = frminit.Supervisor;

                // The parameters are written to the drawing before the layers and the parcel are
                // updated, so they are kept even if the later steps fail.
                SaveInitParams(initprms);

                // Initial layers are created only when the form requests it and the record type is
                // not the enum's zero value.
                if (frminit.ActualizarCapas && frminit.TipoRegistro != 0 )
                {
                    CrearCapasIniciales(initprms);
                }

                PredioCatastro predCat = RestorePredioCatastro();

                // An existing parcel keeps its other data, and only its type and block count
                // change. Without a stored parcel, a new one is built from the form's type and
                // block count.
                if (predCat == null)
                {
                    predCat = new PredioCatastro(frminit.TipoRegistro, frminit.NumeroBloques);
                }
                else
                {
                    predCat.TipoRegistro = frminit.TipoRegistro;
                    predCat.SetNumeroBloques(frminit.NumeroBloques);
                }

                // The PH mode is copied only for PropiedadHorizontal and UnidadPH parcels; other
                // types keep their previous mode.
                if (predCat.TipoRegistro == TipoRegistroPredio.PropiedadHorizontal || predCat.TipoRegistro == TipoRegistroPredio.UnidadPH)
                {
                    predCat.ModoPH = frminit.ModoPH;
                }

                predCat.Prorrateo = frminit.Prorrateo;
                predCat.EditarSupBloques = frminit.EditarSupBloques;
                
                // The parameters are merged into the parcel last, so the stored parcel matches
                // what SaveInitParams just wrote.
                InitParams.UpdatePredioWithInitParams(predCat, initprms);
                StorePredioCatastro(predCat);

            }

        }


        /// <summary>
        /// Edits the parcel's attribute dictionary in FrmMetadatos. On OK the dictionary is cleared
        /// and refilled by the form, so afterwards it holds exactly what the form writes. The
        /// parameters are then updated from it so both stored records agree.
        /// </summary>
        [CommandMethod("C_METADATOS")]
        public void CmdMetadatosPredio()
        {       
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            InitParams initprms = GetInitObject();
            PredioCatastro predtCat = RestorePredioCatastro();

            if (initprms == null)
            {
                doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
                return;
            }

            if (predtCat == null)
            {
                doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
                return;
            }

            try
            {


                FrmMetadatos frm =  new FrmMetadatos();
                frm.SetValues(predtCat.Attributos);

                if (frm.ShowDialog() == DialogResult.OK)
                {
                    predtCat.Attributos.Clear();
                    frm.SaveTo(predtCat.Attributos);

                    StorePredioCatastro(predtCat);

                    // The parameters are saved after the parcel, from the attribute values the
                    // form just wrote.
                    InitParams.UpdateInitParamsFromDictionary(initprms, predtCat.Attributos);
                    SaveInitParams(initprms);

                }


            }catch (System.Exception ex)
            {
                doc.Editor.WriteMessage("Error: {0}", ex.Message);
            }

        }



        /// <summary>
        /// Lets the user choose extra non-FDRC layers to export. Layers already listed in the
        /// comma-separated CAPAS_ADICIONALES attribute start on the export side and are removed
        /// from the available side. For example, "A,B" preselects A and B and leaves C available.
        /// </summary>
        [CommandMethod("C_CAPASADICIONALES")]
        public void CmdExportarCapasAdicionales()
        {       
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
          
            PredioCatastro predtCat = RestorePredioCatastro();

            if (predtCat == null)
            {
                doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
                return;
            }


            List<string> capasAll= new List<string>();

            // The layer table is only read and the transaction is not committed, so disposing it
            // leaves the drawing unchanged.
            using (Transaction tran = doc.TransactionManager.StartTransaction())
            {
                LayerTable acLyrTbl = tran.GetObject(doc.Database.LayerTableId, OpenMode.ForRead) as LayerTable;

                foreach (ObjectId acObjId in acLyrTbl)
                {

                    LayerTableRecord acLyrTblRec = tran.GetObject(acObjId, OpenMode.ForRead) as LayerTableRecord;
                    string capaName = acLyrTblRec.Name;
                    if (!CapaDibujo.EsCapaFDRC(capaName))
                        capasAll.Add(capaName);

                }
            }


            List<string> capasAExportar = new List<string>();
            string s = predtCat.GetAttribute("CAPAS_ADICIONALES");

            if (!string.IsNullOrWhiteSpace(s))
            {

                string[] capas = s.Split(",".ToCharArray());

                foreach (string c in capas)
                {
                    // Stored names are added even if the layer no longer exists, so they still
                    // appear in the export list.
                    capasAExportar.Add(c);

                    if (capasAll.Contains(c))
                        capasAll.Remove(c);
                }
            }
            // Both lists are sorted with the default string comparer before the form fills.
            capasAExportar.Sort();
            capasAll.Sort();

            FrmCapasExtras frm = new FrmCapasExtras();
            frm.SetCapasDisponibles(capasAll);
            frm.SetCapasExportar(capasAExportar);

            if (frm.ShowDialog() == DialogResult.OK)
            {
                // The chosen layers are stored as one comma-joined string, and an empty selection
                // stores an empty string.
                string capasStr = String.Join(",", frm.GetCapasAExportar());
                predtCat.SetAttribute("CAPAS_ADICIONALES", capasStr);
                StorePredioCatastro(predtCat);

            }

            
        }




        /// <summary>
        /// Serializes the parameters into a ResultBuffer with one distinct group code per field and
        /// stores it as the CATASTRO_CONFIG Xrecord. SetAt replaces any earlier record under that
        /// name. GetInitObject reads the fields back by these same codes, so any change here must
        /// be matched there.
        /// </summary>
        private void SaveInitParams(InitParams paramObj)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    Xrecord acXRec = new Xrecord();
                    // Create the resbuf and assign it to our Xrecord

                    ResultBuffer rb = new ResultBuffer();
                    rb.Add(new TypedValue((int)DxfCode.Int32, (int)paramObj.TipoRegistro));
                    rb.Add(new TypedValue((int)DxfCode.Int32 + 1, paramObj.NumeroBloques));
                    rb.Add(new TypedValue((int)DxfCode.Int32 + 2, paramObj.NumeroPisos));
                    rb.Add(new TypedValue((int)DxfCode.Int32 + 3, paramObj.NumeroSotanos));
                    rb.Add(new TypedValue((int)DxfCode.Int32 + 5, (int)paramObj.ModoPH));
                    rb.Add(new TypedValue((int)DxfCode.Text, paramObj.ProfesionalResponsable));
                    rb.Add(new TypedValue((int)DxfCode.Subclass, paramObj.NroRegistroProfesional));
                    rb.Add(new TypedValue((int)DxfCode.Subclass + 1, paramObj.Telefono));
                    rb.Add(new TypedValue((int)DxfCode.ControlString, paramObj.EMail));
                    // The date is stored as its Ticks count written as text, and GetInitObject
                    // parses it back with long.Parse.
                    rb.Add(new TypedValue((int)DxfCode.LayoutName, paramObj.FechaDeRegistro.Ticks.ToString()));
                    rb.Add(new TypedValue((int)DxfCode.Int32 + 6, (int)paramObj.EditarSupBloques));
                    rb.Add(new TypedValue((int)DxfCode.Int32 + 7, (int)paramObj.Prorrateo));
                    rb.Add(new TypedValue((int)DxfCode.LayoutName + 1, paramObj.Solicitante));
                    rb.Add(new TypedValue((int)DxfCode.LayoutName + 2, paramObj.NumeroSitram));
                    rb.Add(new TypedValue((int)DxfCode.LayoutName + 3, paramObj.IdLevantamiento));
                    rb.Add(new TypedValue((int)DxfCode.LayoutName + 4, paramObj.Supervisor));
                    acXRec.Data = rb;

                    DBDictionary catDict = tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;

                    catDict.SetAt("CATASTRO_CONFIG", acXRec);
                    // The new Xrecord has to be registered with the transaction before Commit. On
                    // an error the transaction is disposed without committing, and the previous
                    // record stays in place.
                    tr.AddNewlyCreatedDBObject(acXRec, true);


                    tr.Commit();
                }
                catch (System.Exception ex)
                {
                   
                        doc.Editor.WriteMessage("\nError al establecer parametros iniciales. {0}", ex.Message);
                }


            }
        }

        /// <summary>
        /// Returns the stored buffer, or null when the drawing has no CATASTRO_CONFIG entry. GetAt
        /// throws for a missing key, and the catch turns that, or any other read error, into null.
        /// </summary>
        private ResultBuffer GetInitResBuff()
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            ResultBuffer rb = null;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {


                try
                {

                    DBDictionary catDict = tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                    ObjectId xId = catDict.GetAt("CATASTRO_CONFIG");
                    Xrecord xrec1 = tr.GetObject(xId, OpenMode.ForRead) as Xrecord;
                    rb = xrec1.Data;
                  

                }
                catch
                {
                    rb = null;
                }

            }

            return rb;
        }

        /// <summary>
        /// Returns null when the drawing was never initialized. Otherwise each known group code
        /// sets its field, fields absent from the buffer keep the InitParams defaults, and codes
        /// with no case are skipped.
        /// </summary>
        private InitParams GetInitObject()
        {

            ResultBuffer rb = GetInitResBuff();

            InitParams prms = null;

            if (rb != null)
            {

                prms = new InitParams();

                ResultBufferEnumerator rb1 = rb.GetEnumerator();

                while (rb1.MoveNext())
                {
                    TypedValue rb2 = rb1.Current;

                    switch (rb2.TypeCode)
                    {
                        case (int)DxfCode.Int32:
                            prms.TipoRegistro = (TipoRegistroPredio)rb2.Value;
                            break;
                        case (int)DxfCode.Int32 + 1:
                            prms.NumeroBloques = (int)rb2.Value;
                            break;
                        case (int)DxfCode.Int32 + 2:
                            prms.NumeroPisos = (int)rb2.Value;
                            break;
                        case (int)DxfCode.Int32 + 3:
                            prms.NumeroSotanos = (int)rb2.Value;
                            break;
                        case (int)DxfCode.Int32 + 5:
                            int v = (int)rb2.Value;
                            prms.ModoPH = (TipoModoPH)v;
                            break;
                        case (int)DxfCode.Text:
                            prms.ProfesionalResponsable = (string)rb2.Value;
                            break;
                        case (int)DxfCode.Subclass:
                            prms.NroRegistroProfesional = (string)rb2.Value;
                            break;
                        case (int)DxfCode.Subclass + 1:
                            prms.Telefono = (string)rb2.Value;
                            break;
                        case (int)DxfCode.ControlString:
                            prms.EMail = (string)rb2.Value;
                            break;
                        case (int)DxfCode.LayoutName:
                            // The date is read back from its text tick count; a non-numeric text
                            // would throw out of this method.
                            long t = long.Parse(rb2.Value.ToString());
                            prms.FechaDeRegistro = new DateTime(t);
                            break;
                        case (int)DxfCode.Int32 + 6:
                            int i = (int)rb2.Value;
                            prms.EditarSupBloques = (ModoEdicionSupBloques)i;
                            break;
                        case (int)DxfCode.Int32 + 7:
                            int i1 = (int)rb2.Value;
                            prms.Prorrateo = (ModoProrrateoMPH)i1;
                            break;
                        case (int)DxfCode.LayoutName + 1:
                            prms.Solicitante = (string)rb2.Value;
                            break;
                        case (int)DxfCode.LayoutName + 2:
                            prms.NumeroSitram = (string)rb2.Value;
                            break;
                        case (int)DxfCode.LayoutName + 3:
                            prms.IdLevantamiento = (string)rb2.Value;
                            break;
                        case (int)DxfCode.LayoutName + 4:
                            prms.Supervisor = (string)rb2.Value;
                            break;
                     
                        // These group codes are recognised and deliberately skipped, so buffers
                        // written with them still load.
                        case (int)DxfCode.Int32 + 4:
                        case (int)DxfCode.Int32 + 8:          // Ya no se usa
                        case (int)DxfCode.Int32 + 9:          // Ya no se usa
                            break;
                    }

                }
            }

            return prms;
        }

        /// <summary>
        /// Returns the file name of the active document's database.
        /// </summary>
        private string GetDwgName()
        {
            return AcadApp.DocumentManager.MdiActiveDocument.Database.Filename;
        }

        /// <summary>
        /// Stores a print view window as the VISTA_IMPRESION attribute. The window is an Envelope
        /// built from the X and Y of two picked corners, and Z is ignored.
        /// </summary>
        [CommandMethod("c_vista")]
        public void DefinirVistaImpresion()
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            PredioCatastro predtCat = RestorePredioCatastro();

            if (predtCat == null)
            {
                doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
                return;
            }

            PromptPointOptions pto1 = new PromptPointOptions("Primera esquina: ");
            PromptPointResult retPrompt1 = ed.GetPoint(pto1);

            // Cancelling either prompt leaves the attribute and the stored parcel unchanged.
            if (retPrompt1.Status == PromptStatus.OK)
            {
                PromptCornerOptions pto = new PromptCornerOptions("Segunda esquina: ", retPrompt1.Value);
                PromptPointResult retPrompt = ed.GetCorner(pto);

                if (retPrompt.Status == PromptStatus.OK)
                {
                    Envelope env = new Envelope(retPrompt1.Value.X, retPrompt1.Value.Y, retPrompt.Value.X, retPrompt.Value.Y);
                    predtCat.SetAttribute("VISTA_IMPRESION", env.ToString()); 
                    StorePredioCatastro(predtCat);
                }
            }
        }


        /// <summary>
        /// Prompts for the scale denominator and stores it in Userr4 divided by 1000. For example,
        /// entering 500 stores 0.5 and prints 1:500. When Userr4 is unset, the default offered is
        /// 0.2 × 1000 = 200.
        /// </summary>
        [CommandMethod("c_escala")]
        public void DefinirEscalaDibujo()
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            Database map = doc.Database;

            double factor = GetScaleFactor() * 1000;
            PromptDoubleOptions pdo = new PromptDoubleOptions("\nIngrese la escala del dibujo del Formuladio 1/");
            pdo.AllowNegative = false;
            pdo.AllowZero = false;
            pdo.DefaultValue = factor;
            pdo.UseDefaultValue = true;

            PromptDoubleResult pdr = ed.GetDouble(pdo);

            if (pdr.Status == PromptStatus.OK)
            {
                // Userr4 is a drawing system variable, so the scale is saved with the drawing.
                map.Userr4 = pdr.Value / 1000;
                // The value is read back through GetScaleFactor so the message shows the scale the
                // other commands will use.
                factor = GetScaleFactor() * 1000;
                ed.WriteMessage("\nEscala = 1:{0}", Utility.NumberToString(factor, Utility.NumFormato2));
            }

        }

        /// <summary>
        /// Reports an approximate scale for fitting a picked window into a 149 × 149 ViewBox at a
        /// DPI of 25.4. Only a message is printed; the drawing scale in Userr4 is not changed.
        /// </summary>
        [CommandMethod("C_CALCULARESCALA")]
        public void CalcularEscalaDibujo()
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

  
            PromptPointOptions pto1 = new PromptPointOptions("Primera esquina: ");
            PromptPointResult retPrompt1 = ed.GetPoint(pto1);

            if (retPrompt1.Status == PromptStatus.OK)
            {
                PromptCornerOptions pto = new PromptCornerOptions("Segunda esquina: ", retPrompt1.Value);
                PromptPointResult retPrompt = ed.GetCorner(pto);

                if (retPrompt.Status == PromptStatus.OK)
                {

                    try
                    {
                        Envelope env = new Envelope(retPrompt1.Value.X, retPrompt1.Value.Y, retPrompt.Value.X, retPrompt.Value.Y);
                        BRIVINO.Catastro.Geometria.ViewBox vw = new BRIVINO.Catastro.Geometria.ViewBox(149, 149);
                        vw.DPI = 25.4;
                        vw.SetView(env);
                        ed.WriteMessage("\nEscala aproximada {0}.", vw.GetScale().ToString());
                    }
                    catch (System.Exception ex)
                    {
                        ed.WriteMessage("\nError: {0}", ex.Message);
                    }
                    
                }
            }




        }

        /// <summary>
        /// A value of zero or below counts as unset, so 0.2 (scale 1:200) is used instead, while
        /// GetScaleFactorReal returns the raw value.
        /// </summary>
        private double GetScaleFactor()
        {
            double scale = GetScaleFactorReal();
            return scale > 0.0 ? scale : 0.2;
        }

        private double GetScaleFactorReal()
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Database map = doc.Database;
            return map.Userr4;
        }

        /// <summary>
        /// Sets the label used for the OTRA area type, stored as the DESCRIPCION_AREA_OTRA
        /// attribute. The prompt allows spaces and offers the current label as its default, or
        /// "OTRA" when none is stored. Cancel keeps the old value.
        /// </summary>
        [CommandMethod("C_DESC_AREA_OTRA")]
        public void CmdSetDescripcionAreaOtrA()
        {

            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            PredioCatastro predtCat = RestorePredioCatastro();

            if (predtCat == null)
            {
                doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
                return;
            }

            try
            {

                string currentValue = predtCat.GetAttribute("DESCRIPCION_AREA_OTRA") ?? "OTRA";
                PromptStringOptions pso = new PromptStringOptions("\nDescripción para Tipo de Area OTRA: ");
                pso.AllowSpaces = true;
                pso.DefaultValue = currentValue;
                PromptResult pr = ed.GetString(pso);

                if (pr.Status == PromptStatus.OK)
                {
                    predtCat.SetAttribute("DESCRIPCION_AREA_OTRA",pr.StringResult);
                    StorePredioCatastro(predtCat);
                    ed.WriteMessage("\nSe establecio el tipo de area OTRA a '{0}'", pr.StringResult);
                }

            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("Error: " + ex.Message);
            }

        }


    }

}
