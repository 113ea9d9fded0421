/*
 * Commands in this part of the AutoCAD extension work on the cadastral parcel record
 * (PredioCatastro) of the active drawing. Most of them first load the init parameters and the
 * stored parcel through GetInitObject and RestorePredioCatastro, stopping with a command-line
 * message if either is null. Next they fill in derived data through completarDatosPredio, then
 * hand the parcel to a form, a printable document or a PDF report. The 3D commands write thickness
 * and elevation onto level polygons, and c_remover3D sets both back to zero. The print forms
 * frmprint and frmprintlev are fields kept across calls, created lazily and set to null after some
 * errors.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;

using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Controles;
using BRIVINO.Catastro.Controles.Imprimir;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BRIVINO.Catastro.Formulario
{
    using XFichaBase = FDRCReporte.XFichaBase;

    public sealed partial class AcadCmds : IExtensionApplication
    {
        /// <summary>
        /// Opens the record form in photo mode. The parcel is completed with the same flag
        /// combination that c_fotospdf uses.
        /// </summary>
        [CommandMethod("C_IMPRIMIRFOTOS")]
        public void ImprimirFotografias()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            
            try
            {
                InitParams initObject = GetInitObject();
                if (initObject == null)
                {
                    doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
                    return;
                }

                PredioCatastro predioMem = RestorePredioCatastro();
                if (predioMem == null)
                {
                    doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
                    return;
                }

                StringBuilder mensajes = new StringBuilder();
                completarDatosPredio(initObject, predioMem, false, true, false, mensajes);

                using (FrmImprimirFicha frmImprimirFicha = new FrmImprimirFicha())
                {
                    frmImprimirFicha.ModoFotografias = true;
                    frmImprimirFicha.SetPredio(predioMem);

                    if (frmImprimirFicha.ShowDialog() == DialogResult.OK)
                    {
                    }
                }
            }
            catch (System.Exception ex)
            {
                Common.ShowAlerts(ex.Message, "Ocurrio un Error!");
            }
        }

        #region  MODELO 3D
        
        /// <summary>
        /// Opens the 3D model form for the current parcel. The parcel is written back to storage
        /// only when the user confirms.
        /// </summary>
        [CommandMethod("c_modelo3d")]
        public void Modelo3D()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
			
            try
            {
                InitParams initObject = GetInitObject(); 
                if (initObject == null)
                {
                    doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!"); 
                    return;
                }

                PredioCatastro predioMem = RestorePredioCatastro(); 
                if (predioMem == null)
                {
                    doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!"); 
                    return;
                }
				
				string docname = doc.Name;
				// Drops a trailing ".dwg" without regard to case, so "C:\planos\lote.DWG" gives
				// "C:\planos\lote". A null name stays null and falls through to the timestamp case
				// below.
				string modelName = (docname != null && docname.ToLower().EndsWith(".dwg")) ? docname.Substring(0, docname.Length-4) : docname;
				string archivoFuente = "";
				
				// Source file precedence: an ArchivoFuente attribute stored on the parcel, then
				// the drawing path with ".dwg", then a 14-digit yyyyMMddHHmmss timestamp name.
				if (predioMem.Attributos.ContainsKey("ArchivoFuente")) {
					archivoFuente = predioMem.Attributos["ArchivoFuente"];
				}
				else if (!string.IsNullOrWhiteSpace(modelName)) {
					archivoFuente = modelName + ".dwg";
				} else { // nombre basado en la huella de tiempo
					archivoFuente = DateTime.Now.ToString("yyyyMMddHHmmss") + ".dwg";
				}
				
				// completar datos para modelo 3d
				StringBuilder mensajes3d = new StringBuilder();
                completarDatosPredio(initObject, predioMem, true, false, false, mensajes3d);
                // Warnings are shown only when more than three characters were collected, so a
                // very short message is not raised as an alert.
                if (mensajes3d.Length > 3)
                    Common.ShowAlerts(mensajes3d.ToString(), "Advertencia.");
				
				// posicionar ventana y atributos para carga del modelo
                FrmModelo3D frm3D = new FrmModelo3D();
                frm3D.StartPosition = FormStartPosition.CenterScreen;
				frm3D.BorrarArchivosCreados = true;
                frm3D.SetPredioCatastro(predioMem, archivoFuente);

                // Only an OK result copies the model into the parcel and persists it. On cancel
                // the stored parcel is left as it was.
                if (frm3D.ShowDialog() == DialogResult.OK)
                {
                    frm3D.SaveModelo3dTo(predioMem);
                    
                    StorePredioCatastro(predioMem);
                }
                frm3D.Dispose();
            }
            catch (System.Exception ex)
            {
                Common.ShowAlerts(ex.Message, "Ocurrio un Error!");
            }
        }
        #endregion

        /// <summary>
        /// Builds the 3D volumes. ActualizarNivelesBloque turns the parcel's base levels and the
        /// block, basement and floor counts into per-block level heights. generarModelo3D then
        /// applies them with defaults of 2.70 per floor, 0.90 for terraces and 0.30 for green open
        /// areas.
        /// </summary>
        [CommandMethod("c_generar3d")]
        public void CmdConstruirVolumen3D()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            
            try
            {
                InitParams initObject = GetInitObject();
                if (initObject == null)
                {
                    doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
                    return;
                }

                PredioCatastro predioMem = RestorePredioCatastro();
                if (predioMem == null)
                {
                    doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
                    return;
                }

                StringBuilder mensajes = new StringBuilder();
                BloqueCollection infoAlturas = ActualizarNivelesBloque(predioMem.NivelBaseBloques, initObject.NumeroBloques, initObject.NumeroSotanos, initObject.NumeroPisos, mensajes);
				
				generarModelo3D(infoAlturas, 2.70, 0.90, 0.30, mensajes);

                // Unlike the other commands, warnings here go to the command line instead of an
                // alert box.
                if (mensajes.Length > 0) {
                    doc.Editor.WriteMessage(mensajes.ToString());
                }
            }
            catch (System.Exception ex)
            {
                Common.ShowAlerts(ex.Message, "Ocurrio un Error!");
            }
        }
		
		/// <summary>
		/// Converts per-level heights into per-level elevations, then extrudes the polygons on each
		/// level layer. The first pass finds the lowest and highest level numbers. The second
		/// builds a clone whose values are bottom elevations, stacking basements downward from zero
		/// and upper floors upward from zero. The third selects each non-zero level's polygons and
		/// sets thickness to that level's height and elevation to its bottom plus the block's NIVEL
		/// BASE value.
		/// </summary>
		private void generarModelo3D(BloqueCollection infoAlturas, double alturaEntrePisos, double alturaTerraza, double alturaAVL, StringBuilder mensajes)
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;

			if (infoAlturas == null) return;
				
			// Both start at zero, so minCapa is never above 0 and maxCapa never below 0. Level 0
			// is the reference, and a drawing with no basements skips the downward loop entirely.
			int maxCapa = 0;
			int minCapa = 0;
			foreach (ItemBloques infoItem in infoAlturas)
			{
				string capaNivel = infoItem.Descripcion;
				
				int nivel = CapaDibujo.NivelCapa(capaNivel);
				maxCapa = Math.Max(nivel, maxCapa);
				minCapa = Math.Min(nivel, minCapa);
			}
			
			// crear nueva información de alturas
			BloqueCollection nuevaAltura = infoAlturas.Clone();
			// numBloque is the 0-based column index into each ItemBloques, one column per block.
			for (int numBloque = 0; numBloque < nuevaAltura.NumeroBloques; numBloque++) {
				Decimal offsetZ = 0;
				string nombreCapa;
				
				// Walks basements from -1 down to minCapa, accumulating negative offsets. Example:
				// heights 3.0 at level -1 and 0 at level -2 give -3.0 for level -1 and -3.0 - 2.70
				// = -5.70 for level -2, since the zero height falls back to alturaEntrePisos.
				for (int nivel = 0; nivel > minCapa; nivel--)   {
					nombreCapa = CapaDibujo.NombreCapa(nivel-1);
					 
					ItemBloques infoItem = infoAlturas.GetByDescription(nombreCapa);
					
					// A zero or negative stored height means "not set", and the default floor
					// height is used instead.
					Decimal altura = (infoItem[numBloque] <= 0) 
							? (Decimal)alturaEntrePisos 
							: infoItem[numBloque];

					ItemBloques nuevaInfoAltura = nuevaAltura.GetByDescription(nombreCapa);
					// For basements the stored value is the bottom of the level, i.e. the running
					// offset after subtracting this level's height.
					nuevaInfoAltura[numBloque] = offsetZ - altura;
					offsetZ -= altura;
				}
				
				offsetZ = 0;		
				// Walks upper floors from 1 to maxCapa. Each floor sits at the sum of the heights
				// below it. Example: heights 3.0 and 2.5 put level 1 at 0, level 2 at 3.0 and
				// level 3 at 5.5.
				for (int nivel = 0; nivel < maxCapa; nivel++)
				{
					nombreCapa = CapaDibujo.NombreCapa(nivel+1);
					
					ItemBloques infoItem = infoAlturas.GetByDescription(nombreCapa);
					
					Decimal altura = (infoItem[numBloque] <= 0) 
									? (Decimal)alturaEntrePisos 
									: infoItem[numBloque];
					
					ItemBloques nuevaInfoAltura = nuevaAltura.GetByDescription(nombreCapa);
					nuevaInfoAltura[numBloque] = offsetZ;
					offsetZ += altura;
				}			
				
			}

			// obtener informacion de nivel base - excavaciones
			ItemBloques linfoNA = infoAlturas.GetByDescription("NIVEL BASE");
			
			foreach (ItemBloques infoLayer in infoAlturas)
			{
				string capaNivel = infoLayer.Descripcion;
				
				int nivel = CapaDibujo.NivelCapa(capaNivel);
				// Polygons on level-0 layers are not touched by this method.
				if (nivel == 0) continue;
				
				// información del nuevo nivel
				ItemBloques nuevaAlt = nuevaAltura.GetByDescription(capaNivel);
				
				// One select-all and one transaction per level layer. Only polygon entities on
				// that exact layer are picked up.
				SelectionFilter elemConstructvos = new SelectionFilter(AcFiltros.getFiltroPoligonos(capaNivel).ToArray());
				PromptSelectionResult pselResult = doc.Editor.SelectAll(elemConstructvos);
				if (pselResult.Status == PromptStatus.OK) {
					using (Transaction trx = doc.TransactionManager.StartTransaction()) {
						foreach (SelectedObject seObj in pselResult.Value) {
							Entity objEnt = trx.GetObject(seObj.ObjectId, OpenMode.ForRead) as Entity;
							// Entities that fail the polygon check are skipped. The check may
							// append a message to mensajes.
							if (Utility.VerificarPoligono(objEnt, mensajes))
							{
								TipoPlanta tipoplanta = Common.GetTipoPlantaEntidad(trx, objEnt);
								// Block numbers on entities are 1-based, while the height columns
								// are 0-based. For example, block 2 reads column index 1.
								int numBloque = Common.GetNumeroBloqueEntidad(trx, objEnt);
								int indice = numBloque-1;
								
								double alturaBase = (linfoNA != null) ? (double)linfoNA[indice] : 0;
								double thick = (double)infoLayer[indice];
								double elev = (double)nuevaAlt[indice];
								
								// Thickness precedence: the stored height, or the floor default
								// when that is zero. Terrace and green-area plan types then
								// override it with their fixed heights whatever the stored value.
								if (thick == 0) thick = alturaEntrePisos;
								if (tipoplanta == TipoPlanta.Terraza) thick = alturaTerraza; 
								if (tipoplanta == TipoPlanta.AreaLibreVerde) thick = alturaAVL;

								// The entity was opened ForRead for the check, so it must be
								// upgraded before its properties are written.
								objEnt.UpgradeOpen();
								// Polylines carry their height in Elevation. Circles have no such
								// property, so their Z is set by rebuilding Center with the same X
								// and Y.
								if (objEnt is Polyline) {
									Polyline plyline = objEnt as Polyline;
									plyline.Thickness = thick;
									plyline.Elevation = elev + alturaBase;
								}
								if (objEnt is Circle) {
									Circle ccirc = objEnt as Circle;
									ccirc.Thickness = thick;
       								ccirc.Center = new Point3d(ccirc.Center.X, ccirc.Center.Y, elev + alturaBase);
								}
							}
						}
						// Commits this layer's changes. An exception before this point discards
						// them, while layers committed earlier keep theirs.
						trx.Commit();
					}
				}
			}
		}

		
        /// <summary>
        /// Undoes the 3D volumes. Every verified polyline or circle in the valuation layer group
        /// gets thickness 0 and Z 0. It needs neither init parameters nor a stored parcel.
        /// </summary>
        [CommandMethod("c_remover3D")]
        public void CmdRestablecer3D()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
			
			StringBuilder mensajes = new StringBuilder();
			
            try
            {
                SelectionFilter selFilter = new SelectionFilter(AcFiltros.getFiltroConstrucciones(GrupoNiveles.GrupoCapasAvaluo).ToArray()); 
                PromptSelectionResult pselResult = doc.Editor.SelectAll(selFilter);
                if  (pselResult.Status == PromptStatus.OK) {
                    using (Transaction trx = doc.TransactionManager.StartTransaction()) {
                        foreach (SelectedObject seObj in pselResult.Value) {
                            Entity objEnt = trx.GetObject(seObj.ObjectId, OpenMode.ForRead) as Entity;
                            if (Utility.VerificarPoligono(objEnt, mensajes)) {
								objEnt.UpgradeOpen();
                                if (objEnt is Polyline) {
                                    Polyline plyline = objEnt as Polyline;
                                    plyline.Thickness = 0;
                                    plyline.Elevation = 0;
                                }
                                if (objEnt is Circle) {
                                    Circle ccirc = objEnt as Circle;
                                    ccirc.Thickness = 0;
                                    ccirc.Center = new Point3d(ccirc.Center.X, ccirc.Center.Y, 0);
                                }
                            }
                        }
                        trx.Commit();
                    }
                }
                // Polygon-check warnings are reported once, after the transaction has been
                // committed.
                if (mensajes.Length > 0)
                    doc.Editor.WriteMessage("Avertencia: " + mensajes.ToString());
            }
            catch (System.Exception ex)
            {
                doc.Editor.WriteMessage("\nError: " + ex.Message);
            }
        }

        /// <summary>
        /// Prints a record loaded from a file the user picks, not the parcel stored in the drawing.
        /// </summary>
        [CommandMethod("c_imprimir")]
        public void ImprimirFormulario()
        {
			OpenFileDialog openFile = Utility.MakeOpenDialogoFDRC();
            openFile.Title = "Imprimir Formulario Digital de Catastro";
            if (openFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The form is reused across calls and rebuilt only after it has been set to
                    // null.
                    if (frmprint == null) frmprint = new FrmImprimirFicha();

                    PredioCatastro predioCatastro = null;
                    FileInfo fileinfo = new FileInfo(openFile.FileName);
					
					predioCatastro = PredioCatastro.FromFile(openFile.FileName);
                    
					// Errors recorded in the file's ErroresFormulario attribute are shown before
					// the form opens, but they do not stop printing.
					string errores = predioCatastro.GetAttribute("ErroresFormulario");
					
					if (errores != null && errores.Trim() != string.Empty) {
						Common.ShowAlerts(errores, "Errores y/o Advertencias Econtrados");
					}

                    frmprint.SetPredio(predioCatastro);

                    // DocumentoFicha can be null after SetPredio, hence the guard before naming
                    // the print job.
                    if (frmprint.DocumentoFicha != null) frmprint.DocumentoFicha.DocumentName = fileinfo.Name;
                    frmprint.Text = "Imprimir '" + fileinfo.Name + "'";

                    if (frmprint.ShowDialog() == DialogResult.Yes)
                    {
                    }
                }
                catch (System.Exception ex)
                {
                    // Clearing the field makes the next call build a fresh form instead of reusing
                    // one that may be in a failed state.
                    frmprint = null;
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nError: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Prints the survey pages for the stored parcel, with a WMS background configured below.
        /// </summary>
        [CommandMethod("c_imprimirlev")]
        public void CmdImprimirLevantamiento()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
			
			// Both values are loaded before checking, and the init parameters are reported first
			// when both are missing.
			InitParams initObject = GetInitObject();
			PredioCatastro predioMem = RestorePredioCatastro();
				
			if (initObject == null) {
				doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
				return;
			} else if (predioMem == null) {
				doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
				return;
			}
			
            try
            {
				StringBuilder mensajes = new StringBuilder();
				completarDatosPredio(initObject, predioMem, true, false, false, mensajes);
                if (mensajes.Length > 3)
                    Common.ShowAlerts(mensajes.ToString(), "Advertencia");
				
                if (frmprintlev == null) frmprintlev = new FrmImprimirLev();
                // Clearing the page document before SetPredio keeps a document from an earlier
                // call from being reused.
                frmprintlev.PaginasFormulario = null;
				frmprintlev.SetPredio(predioMem);
				
                string docname = doc.Name ?? "Drawing.dwg";
                string modelName = docname.ToLower().EndsWith(".dwg") ? docname.Substring(0, doc.Name.Length-4) : docname;
				
                // FileInfo.Name keeps only the last segment. For example, "C:\planos\lote.dwg"
                // becomes "C:\planos\lote" above and the job is named "lote".
                FileInfo fileinfo = new FileInfo(modelName);
				
                if (frmprintlev.PaginasFormulario != null) frmprintlev.PaginasFormulario.DocumentName = fileinfo.Name;
				
				// The location-map scale is applied only when the attribute parses with
				// Utility.NFI. Otherwise the document keeps its own value.
				string escalaubicacion = predioMem.GetAttribute("ESCALA_UBICACION");
				if (!string.IsNullOrWhiteSpace(escalaubicacion) && frmprintlev.PaginasFormulario != null) 	{
					double escalaubi;
					if (double.TryParse(escalaubicacion, NumberStyles.Number, Utility.NFI, out escalaubi)) {
						frmprintlev.PaginasFormulario.EscalaUbicacion = escalaubi;
					}
				}

				
                frmprintlev.PaginasFormulario.DocumentName = fileinfo.Name;
                // "/wms?" is appended to the configured or built-in base, so the UrlGeoServer
                // setting is the server root without the service path.
                string valWmsSrv = getConfigValue("UrlGeoServer") ?? "http://mapas.example/geoserver";
                valWmsSrv += "/wms?";
                frmprintlev.PaginasFormulario.UrlWmsService = valWmsSrv;
                frmprintlev.PaginasFormulario.WmsLayers = "g_restitucion_2006";
                frmprintlev.PaginasFormulario.WmsStyles = "";
				
				
				frmprintlev.Text = "Imprimir '" + fileinfo.Name + "'";

                if (frmprintlev.ShowDialog() == DialogResult.Yes)
                {
                }
				
            }
            catch (System.Exception ex)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nError: {0}", ex.Message);
            }
			
        }

        /// <summary>
        /// Prints the topographic survey variant. Here the print document is built in this method
        /// and assigned to the form, instead of coming from SetPredio.
        /// </summary>
        [CommandMethod("c_imprimirlevtop")]
        public void CmdImprimirLevTop()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
			
			InitParams initObject = GetInitObject();
			PredioCatastro predioMem = RestorePredioCatastro();
				
			if (initObject == null) {
				doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
				return;
			} else if (predioMem == null) {
				doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
				return;
			}
			
            try
            {
				PredioCatastro predioRef = null;
				// LevTopReferencias names a reference record file looked up in every support
				// search path. The loop does not stop at the first hit, so a match in a later path
				// replaces an earlier one.
				string refname = getConfigValue("LevTopReferencias");
				if (refname  != null) {
					string[] path = Common.GetSupportSearhPath();
					foreach (string dirpath in path) {
						string fullname = System.IO.Path.Combine(dirpath, refname) ;
						if (File.Exists(fullname)) {
							predioRef = PredioCatastro.FromFile(fullname); 
						}
					}
				}
				
				StringBuilder mensajes = new StringBuilder();
				completarDatosPredio(initObject, predioMem, true, false, false, mensajes);
                if (mensajes.Length > 3)
                    Common.ShowAlerts(mensajes.ToString(), "Advertencia");
				
                if (frmprintlev == null) frmprintlev = new FrmImprimirLev();
                frmprintlev.PaginasFormulario = null;
				
				PrintFDRCLevTop printdoc = new PrintFDRCLevTop();
				
				printdoc.Predio = predioMem;  
				// Reference layers, the print view box and the WMS settings are applied only when
				// a reference file was found. Without one, the document has only the parcel and
				// the scale.
				if (predioRef != null) {
					printdoc.CapasReferencias = predioRef.CapasExternas;
					printdoc.BBoxRef = predioRef.GetAttribute("VISTA_IMPRESION");
					
					string valWmsSrv = getConfigValue("UrlGeoServer") ?? "http://mapas.example/geoserver";
					valWmsSrv += "/wms?";
					printdoc.UrlWmsService = valWmsSrv;
					printdoc.WmsLayers = "g_restitucion_2006";
					printdoc.WmsStyles = "";
				}
				
				string escalaubicacion = predioMem.GetAttribute("ESCALA_UBICACION");
				if (!string.IsNullOrWhiteSpace(escalaubicacion)) 
				{
					double escalaubi;
					if (double.TryParse(escalaubicacion, NumberStyles.Number, Utility.NFI, out escalaubi)) {
						printdoc.EscalaUbicacion = escalaubi;
					}
				}
				
			    // The form prints whatever document this property holds, so it is set after every
			    // property of printdoc has been filled.
			    frmprintlev.PaginasFormulario = printdoc;					

				
                string docname = doc.Name ?? "Drawing.dwg";
                string modelName = docname.ToLower().EndsWith(".dwg") ? docname.Substring(0, doc.Name.Length-4) : docname;
				
                FileInfo fileinfo = new FileInfo(modelName);
                frmprintlev.PaginasFormulario.DocumentName = fileinfo.Name;
				
				frmprintlev.Text = "Imprimir '" + fileinfo.Name + "'";

                if (frmprintlev.ShowDialog() == DialogResult.Yes)
                {
                }
				
            }
            catch (System.Exception ex)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nError: {0}", ex.Message);
            }
			
        }


        /// <summary>
        /// Previews the record form for the stored parcel. Completion uses the flags of c_fichapdf,
        /// with the second flag also set as in the photo commands.
        /// </summary>
        [CommandMethod("c_vistaprevia")]
        public void VerFormulario()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
			
			InitParams initObject = GetInitObject();
			PredioCatastro predioMem = RestorePredioCatastro();
				
			if (initObject == null) {
				doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
				return;
			} else if (predioMem == null) {
				doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
				return;
			}

            try
            {
				StringBuilder mensajes = new StringBuilder();
				completarDatosPredio(initObject, predioMem, true, true, false, mensajes);
                if (mensajes.Length > 3)
                    Common.ShowAlerts(mensajes.ToString(), "Advertencia");

                if (frmprint == null) frmprint = new FrmImprimirFicha();
				frmprint.SetPredio(predioMem);
				
                string docname = doc.Name ?? "Drawing.dwg";
                string modelName = docname.ToLower().EndsWith(".dwg") ? docname.Substring(0, doc.Name.Length-4) : docname;
				
                FileInfo fileinfo = new FileInfo(modelName);
                if (frmprint.DocumentoFicha != null) frmprint.DocumentoFicha.DocumentName = fileinfo.Name;
				
				frmprint.Text = "Vista Previa '" + fileinfo.Name + "'";
				
                if (frmprint.ShowDialog() == DialogResult.Yes)
                {
                }
				
            }
            catch (System.Exception ex)
            {
                frmprint = null;
                doc.Editor.WriteMessage("\nError: {0}", ex.Message);
			}
			
			predioMem = null;
        }
		
		#region Exportacion de Ficha a PDF
		
        /// <summary>
        /// Exports the record form to a PDF chosen in a save dialog.
        /// </summary>
        [CommandMethod("c_fichapdf")]
        public void CmdExportarFichaPDF()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
			
			InitParams initObject = GetInitObject();
			PredioCatastro predioMem = RestorePredioCatastro();
				
			if (initObject == null) {
				doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
				return;
			} else if (predioMem == null) {
				doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
				return;
			}
			
			string docname = doc.Name ?? "FichaCatastral.dwg";
			// The suggested file name is the drawing's with its extension swapped, e.g. "lote.dwg"
			// becomes "lote.pdf" in the same folder.
			docname = Path.ChangeExtension(docname, ".pdf");
            FileInfo fileinfo = new FileInfo(docname);
			
            SaveFileDialog saveDlg = new SaveFileDialog();
            saveDlg.Filter = "Archivo PDF (*.pdf)|*.pdf";
            saveDlg.Title = "Guardar Ficha de Registro Catastral";
            saveDlg.FileName = fileinfo.Name;
            saveDlg.InitialDirectory = fileinfo.DirectoryName;

            if (saveDlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
					StringBuilder mensajes = new StringBuilder();
					completarDatosPredio(initObject, predioMem, true, false, false, mensajes);
                    if (mensajes.Length > 3)
                        Common.ShowAlerts(mensajes.ToString(), "Advertencia");
					
                    string fullname = saveDlg.FileName;
                    XFichaBase ficha = null;
                    // The report class depends on the registry type: Unifamiliar and Aportado
                    // share the single-family report, and PredioMatriz and PropiedadHorizontal
                    // each have their own. Any other type leaves ficha null, so no file is written
                    // and no viewer starts.
                    if (predioMem.TipoRegistro == TipoRegistroPredio.Unifamiliar || predioMem.TipoRegistro == TipoRegistroPredio.Aportado) {
                        ficha = new FDRCReporte.XFichaUnifamiliar();
                        ficha.SetPredio(predioMem);
                        ficha.PrintToFile(fullname, true);
                    } 
                    else if (predioMem.TipoRegistro == TipoRegistroPredio.PredioMatriz) {
                        ficha = new FDRCReporte.XFichaMatrizPH();
                        ficha.SetPredio(predioMem);
                        ficha.PrintToFile(fullname, true);
                    } 
                    else if (predioMem.TipoRegistro == TipoRegistroPredio.PropiedadHorizontal) {
                        ficha = new FDRCReporte.XFichaPropHoriz();
                        ficha.SetPredio(predioMem);
                        ficha.PrintToFile(fullname, true);
                    }
					
					if (ficha != null) {
						// OpenFichaPDF names a program that is started with the PDF path in
						// quotes, so paths with spaces arrive as one argument. Disposing the
						// Process object does not end the started program.
						string docViewApp = getConfigValue("OpenFichaPDF");
						if (!string.IsNullOrWhiteSpace(docViewApp)) {
							using (Process pp = new Process()) {
								pp.StartInfo.FileName = docViewApp.Trim();
								pp.StartInfo.Arguments = "\"" + fullname + "\"";
								pp.Start();
							}
						}
					}
                }
                catch (System.Exception ex)
                {
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nError: {0}", ex.Message);
                }
            }
        }

		#endregion

		#region Exportacion de Fotos a PDF	
		
        /// <summary>
        /// Exports the photo sheet to PDF. One photo report is used for every registry type, so the
        /// file is always written.
        /// </summary>
        [CommandMethod("c_fotospdf")]
        public void CmdExportarFotosPDF()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
			
			InitParams initObject = GetInitObject();
			PredioCatastro predioMem = RestorePredioCatastro();
				
			if (initObject == null) {
				doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
				return;
			} else if (predioMem == null) {
				doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
				return;
			}
			
			string docname = doc.Name ?? "FichaCatastral.dwg";
			docname = Path.ChangeExtension(docname, ".pdf");
            FileInfo fileinfo = new FileInfo(docname);
			
            SaveFileDialog saveDlg = new SaveFileDialog();
            saveDlg.Filter = "Archivo PDF (*.pdf)|*.pdf";
            saveDlg.Title = "Guardar Fotos a FDF";
            saveDlg.FileName = fileinfo.Name;
            saveDlg.InitialDirectory = fileinfo.DirectoryName;

            if (saveDlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
					StringBuilder mensajes = new StringBuilder();
					// Warnings from completion are collected but not shown by this command.
					completarDatosPredio(initObject, predioMem, false, true, false, mensajes);
                    string fullname = saveDlg.FileName;
                    XFichaBase ficha = null;
					
					// fotografias para todos los tipos de registros
					ficha = new FDRCReporte.XFichaFotos();
                    ficha.SetPredio(predioMem);
                    ficha.PrintToFile(fullname, true);
					
					if (ficha != null) {
						string docViewApp = getConfigValue("OpenFichaPDF");
						if (!string.IsNullOrWhiteSpace(docViewApp)) {
							using (Process pp = new Process()) {
								pp.StartInfo.FileName = docViewApp.Trim();
								pp.StartInfo.Arguments = "\"" + fullname + "\"";
								pp.Start();
							}
						}
					}
                }
                catch (System.Exception ex)
                {
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nError: {0}", ex.Message);
                }
            }
        }
		
		#endregion
		
		#region FICHA MAPA
		
		/// <summary>
		/// Opens the map form for the stored parcel once it has been completed, with any warnings
		/// shown first.
		/// </summary>
		[CommandMethod("c_mapaficha")]
		public void MapaFicha()
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			
            try
            {
				InitParams initObject = GetInitObject();
				if (initObject == null)
				{
					doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
					return;
				}

				PredioCatastro predioMem = RestorePredioCatastro();
				if (predioMem == null)
				{
					doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
					return;
				}

				StringBuilder mensajes = new StringBuilder();
                completarDatosPredio(initObject, predioMem, true, false, false, mensajes);
                if (mensajes.Length > 3)
                    Common.ShowAlerts(mensajes.ToString(), "Advertencia.");

				using (FrmFichaMapa frmFichaMapa = new FrmFichaMapa())
				{
                    frmFichaMapa.StartPosition = FormStartPosition.CenterScreen;
					frmFichaMapa.SetPredioCatastro(predioMem);

					if (frmFichaMapa.ShowDialog() == DialogResult.OK) {
					}
				}
			}
            catch (System.Exception ex)
            {
                Common.ShowAlerts(ex.Message, "Ocurrio un Error!");
            }
		}
		#endregion
    }
}
