/*
 * AutoCAD commands that load the initial parameters and the stored parcel record from the active
 * drawing, refresh the record from the drawing's layers and geometry, open a Windows Forms dialog
 * on it, and store it back when the dialog returns OK. Most commands keep the same order:
 * GetInitObject, then RestorePredioCatastro, then completarDatosPredio, then the dialog, then
 * StorePredioCatastro. They stop early with a message when either object is missing.
 * completarDatosPredio appends problems it finds to a shared StringBuilder, which the caller shows
 * as an alert. The parcel form's click handlers hide the modal form so the user can pick in the
 * drawing, then show it again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Windows.Forms;
using IOPath = System.IO.Path;
// para Map
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
// para FDRZ
using System.IO;
// para visor de documentos
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Controles;
using AcEnt = Autodesk.AutoCAD.DatabaseServices.Entity;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using ICSharpCode.SharpZipLib.Zip;
using BRIVINO.Catastro.Geometria;
using FDRCReporte;

namespace BRIVINO.Catastro.Formulario
{
	public sealed partial class AcadCmds : IExtensionApplication
	{

		/// <summary>
		/// Updates pred in place from iparams and the current drawing, and writes warnings into
		/// mensajes instead of throwing. The three flags switch on the heavier parts: addGeometry
		/// reads lot, block and layer entities; addImages normalizes and checks photos;
		/// addTimestamp stamps control attributes. The dialog commands pass false for all three,
		/// while c_mapa passes true only for addGeometry.
		/// </summary>
		private void completarDatosPredio(InitParams iparams, PredioCatastro pred, bool addGeometry,
			bool addImages, bool addTimestamp, StringBuilder mensajes)
		{
			//--- Prorrateo
			if (iparams.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal_Matriz)
			{
				// Prorrateo is copied only for the matrix type, while ModoPH is copied for both
				// horizontal-property types.
				pred.Prorrateo = iparams.Prorrateo;
				pred.ModoPH = iparams.ModoPH;
			}
			if (iparams.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal)
			{
				pred.ModoPH = iparams.ModoPH;
			}
			// Copied only when the two values differ, so an equal value leaves the property setter
			// untouched.
			if (iparams.EditarSupBloques != pred.EditarSupBloques) pred.EditarSupBloques = iparams.EditarSupBloques;
			// actualizar datos del archivo de inicio
			InitParams.UpdatePredioWithInitParams(pred, iparams);
			// guardar escala
			pred.SaveScalaDibujo(GetScaleFactorReal());
			// area dibujo
			if(iparams.TipoRegistro == TipoRegistroPredio.Lote ||
				iparams.TipoRegistro == TipoRegistroPredio.Construccion ||
				iparams.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal_Matriz)
			{
				 // se calcula la superficie del lote
				pred.SetSuperficieLevantamiento(getSuperficieLote(mensajes));
			}
			else
			{
				// Types other than Lote, Construccion and the matrix type, such as Ninguno or
				// Propiedad_Horizontal, get a survey area of 0 rather than a measured lot area.
				pred.SetSuperficieLevantamiento(0);
			}

			// The conflict-area list is rebuilt for every record type and replaces whatever list
			// was stored before.
			pred.ListaAreas = GetAreasConflicto(mensajes);
			// datos relativos segun el tipo
			switch (iparams.TipoRegistro)
			{
				// Types without buildings lose all block surfaces, the per-floor-type surfaces,
				// uses, destinations and the building and block parts of the address. Data left
				// from an earlier record type therefore does not persist.
				case TipoRegistroPredio.Ninguno:
				case TipoRegistroPredio.Lote:
					if(pred.SuperficieBloques != null)
						pred.SuperficieBloques.ClearItems();
					pred.SuperficieBloquesTipoPlanta = null;
					pred.Usos.ClearItems();
					pred.Destinos.ClearItems();
					pred.Direccion.Edificio = string.Empty;
					pred.Direccion.Bloque = String.Empty;
					break;

				// Buildings are recalculated from the drawing using the counts of blocks,
				// basements and floors. Three collections are rebuilt: the surface per level, the
				// base level per block, and the surface per floor type per block.
				case TipoRegistroPredio.Construccion:
				case TipoRegistroPredio.Propiedad_Horizontal_Matriz:
					// SUPERFICIE POR NIVEL
					BloqueCollection coll = GetSuperficieBloques(pred.NumeroBloques, iparams.NumeroSotanos, iparams.NumeroPisos, mensajes);
					pred.SuperficieBloques = coll;
					// ACTUALIZAR NIVELES DE BLOQUES
					BloqueCollection coll2 = ActualizarNivelesBloque(pred.NivelBaseBloques, pred.NumeroBloques, iparams.NumeroSotanos, iparams.NumeroPisos, mensajes);
					// ActualizarNivelesBloque receives the current NivelBaseBloques as input, so
					// the old levels are read before this line replaces them.
					pred.NivelBaseBloques = coll2;
					// Sup x tipo planta por bloque
					BloqueCollection coll3 = getSupBloquesTipoPlanta(iparams.NumeroBloques, iparams.NumeroSotanos, iparams.NumeroPisos, mensajes);
					pred.SuperficieBloquesTipoPlanta = coll3;
					break;

				// A horizontal-property unit keeps its uses and destinations but loses the block
				// surface collections.
				case TipoRegistroPredio.Propiedad_Horizontal:
					pred.ModoPH = iparams.ModoPH;
					if (pred.SuperficieBloques != null)
						pred.SuperficieBloques.ClearItems();
					pred.SuperficieBloquesTipoPlanta = null;
					break;
				default:
					break;
			}
			// geometria
			if (addGeometry)
			{
				// Exactly one entity on the lot layer is stored as the single lot polygon. Zero or
				// several entities keep the whole layer and set the polygon to null. For example,
				// two closed outlines on the layer end up in CapaLote with PoligonoLote null.
				CapaDibujo capa = GetCapaLote(mensajes);
				if (capa.Entidades.Count == 1)
				{
					pred.PoligonoLote = capa.Entidades[0];
					pred.CapaLote = null;
				}
				else
				{
					pred.PoligonoLote = null;
					pred.CapaLote = capa;
				}
				// Only buildings get edificated blocks and the three count attributes, stored as
				// decimal strings. Other types have the blocks cleared and the attributes removed,
				// so a type change leaves no stale counts.
				if (pred.TipoRegistro == TipoRegistroPredio.Construccion ||
					pred.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal_Matriz)
				{
					pred.Bloques  = GetBloquesEdificados(iparams.NumeroBloques, iparams.NumeroSotanos, iparams.NumeroPisos, 
						pred.NivelBaseBloques, mensajes);
					pred.SetAttribute("NUMERO_BLOQUES", iparams.NumeroBloques.ToString());
					pred.SetAttribute("NUMERO_SOTANOS", iparams.NumeroSotanos.ToString());
					pred.SetAttribute("NUMERO_PISOS", iparams.NumeroPisos.ToString());
				}
				else
				{
					if (pred.Bloques != null) pred.Bloques.Clear();
					pred.Attributos.Remove("NUMERO_BLOQUES");
					pred.Attributos.Remove("NUMERO_SOTANOS");
					pred.Attributos.Remove("NUMERO_PISOS");
				}
				//--- Obtiene las capas definidas en el plano
				if (pred.CapasDibujo != null)
					pred.CapasDibujo.Clear();
				else
					pred.CapasDibujo = new List<CapaDibujo>();

				// The existing list is reused when present, and cleared first so layers are not
				// duplicated on repeated calls.
				SetCapasDibujo(pred.CapasDibujo, mensajes);
				// guarda vias de referencias
				pred.CapaVias = new CapaDibujo("C_REFVIAS", 200);
				// The reference roads and reference areas are recreated on every call, each as a
				// new CapaDibujo with a fixed layer name, before being filled from the drawing.
				SaveCapasVias(pred.CapaVias, mensajes);
				// guarda areas de referencia
				pred.CapaAreas = new CapaDibujo("C_REFAREAS", 100);
				SaveCapaAreas(pred.CapaAreas, mensajes);
				//--- PH
				if (pred.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal)
				{
					// CapasPH is refilled only when it already exists; a null list stays null and
					// no PH layers are saved.
					if (pred.CapasPH != null)
					{
						pred.CapasPH.Clear();
						saveCapasPH(pred.ModoPH, pred.CapasPH, mensajes);
					}
				}
				// li, le, ln
				if (pred.ParametrosLUSU != null)
				{
					// The complementary-area layers are gathered only when ParametrosLUSU already
					// exists; nothing creates it here.
					pred.ParametrosLUSU.ListaCapas = getCapasAreasComplementarias(iparams.NumeroSotanos, iparams.NumeroPisos, mensajes);
				}

				//--- Excedentes
				if (pred.AreasExedentesPC != null)
				{
					// Unlike ParametrosLUSU, the excess-areas object is created when missing, so
					// it is never null after this block.
					pred.AreasExedentesPC.ListaCapas = getCapasAreasExcedentes(iparams.NumeroSotanos, iparams.NumeroPisos, mensajes);
				}
				else
				{
					pred.AreasExedentesPC = new AreasExcedentes();
					pred.AreasExedentesPC.ListaCapas = getCapasAreasExcedentes(iparams.NumeroSotanos, iparams.NumeroPisos, mensajes);
				}

				// CAPAS_ADICIONALES is a comma-separated list of layer names. TEMP_OBSERVACIONES
				// and TERRENO_3D are appended when those layers exist in the drawing and are not
				// yet in the list. For example, "A" with both layers present becomes
				// "A,TEMP_OBSERVACIONES,TERRENO_3D"; an empty list with only TERRENO_3D present
				// becomes "TERRENO_3D".
				string names = pred.GetAttribute("CAPAS_ADICIONALES");
				bool create = CheckExistLayer("TEMP_OBSERVACIONES");
				if(create && !string.IsNullOrEmpty(names) && names.LastIndexOf("TEMP_OBSERVACIONES") == -1)
				{
					names += ",TEMP_OBSERVACIONES";
				}
				if (create && string.IsNullOrEmpty(names))
					names = "TEMP_OBSERVACIONES";

				bool create3D = CheckExistLayer("TERRENO_3D");
				if (create3D && !string.IsNullOrEmpty(names) && names.LastIndexOf("TERRENO_3D") == -1)
				{
					names += ",TERRENO_3D";
				}
				if (create3D && string.IsNullOrEmpty(names))
					names = "TERRENO_3D";

				if (!string.IsNullOrEmpty(names))
				{
				   	// Split only on commas with no trimming, so each name reaches
				   	// getCapasAdicionales exactly as written between the commas.
				   	pred.CapasExternas = getCapasAdicionales(names.Split(",".ToCharArray()), mensajes);
				}
			}

			//-- Todas las fotografias pintar la ruta
			try
			{
				// Each photo is pointed at the folder of the current drawing whatever the flags
				// say. Any exception, such as a null photo list or an unusable drawing path, is
				// swallowed so the remaining steps still run.
				string path_dwg = GetDwgName();
				FileInfo info = new FileInfo(path_dwg);
				string path = info.DirectoryName;
				foreach (ItemFoto foto in pred.Fotos)
				{
					foto.EstablecerCarpeta(path);
				}
			}
			catch { }



			//// Imagenes
			if (addImages && pred.Fotos != null)
			{
				// With addImages set, each photo refreshes its data, is normalized and then
				// checked, with its problems appended to the same message buffer.
				foreach (ItemFoto foto in pred.Fotos)
				{
					foto.UpdateData();
					// actualiza foto
					foto.NormalizarImagen();
					foto.BuscarErrores(mensajes);
				}
			}
			/////// timestamp
			if (addTimestamp)
			{
				// The control code depends on the record type. The date uses a fixed
				// day/month/year 24-hour pattern with the invariant culture, so it does not change
				// with the machine's regional settings.
				pred.SetAttribute("CATASTRO_TIMESTAMP", Utility.MakeCodigoControl(pred.TipoRegistro));
				pred.SetAttribute("FECHA_CONTROL", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
			}
			// The drawing name is written on every call, whatever the flags.
			pred.SetAttribute("DWGPREFIX", GetDwgName());
		}



		/// <summary>
		/// Opens the block data dialog for buildings and horizontal-property records. Records of
		/// type Lote are refused.
		/// </summary>
		[CommandMethod("c_datosbloque")]
		public void DatosBloques()
		{
			Document doc = AcadApp.DocumentManager.MdiActiveDocument;
			try
			{
				// recuperar predio
				InitParams initparams = GetInitObject();
				PredioCatastro predio = RestorePredioCatastro();
				// si no hay parametros definidos
				if (initparams == null)
				{	// no se tienen datos iniciales, salir
					doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
					return;
				}
				// si no hay datos del predio
				if (predio == null)
				{	// no hay datos del predio, salir
					doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
					return;
				}
				// The check uses the stored record's type, while the alert text describes the type
				// from the initial parameters.
				if (predio.TipoRegistro == TipoRegistroPredio.Lote)
				{
					Common.ShowAlerts("No se puede trabajar con bloques edificados en tipo de registro " +
					   Utility.GetEnumDescription(initparams.TipoRegistro) + ".", "Comando no permitido.");

					return;
				}

				// completa datos junto con los mensajes
				StringBuilder mensaje = new StringBuilder();
				// Refreshes surfaces and levels from the drawing, without geometry, images or
				// timestamp, so the dialog shows current values.
				completarDatosPredio(initparams, predio, false, false, false, mensaje);
				//// Alert if needed
				if (mensaje.Length > 3)
				{
					Common.ShowAlerts(mensaje.ToString(), "Existen algunos errores.");
				}

				// crear cuadro de dialogo
				using (BRIVINO.Catastro.Controles.FrmBloques mforms = new BRIVINO.Catastro.Controles.FrmBloques())
				{
					// Horizontal-property units open the dialog on tab index 1 instead of the
					// default tab.
					if (predio.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal)
						mforms.FichaActual = 1;
					mforms.SetDatosConstruccion(predio);
					if (mforms.ShowDialog() == DialogResult.OK)
					{
						mforms.UpdateDatosConstruccion(predio);
						//- guardar datos del predio
						StorePredioCatastro(predio);
					}
				}
			}
			catch (System.Exception exc)
			{
				Common.ShowAlerts(exc.Message, "Ocurrio un Error!");
			}
		}

		/// <summary>
		/// Edits one block that the user picks in the drawing. The command is allowed only for
		/// construction and matrix records, and refused for a matrix with manual proration.
		/// </summary>
		[CommandMethod("c_detallebloque")]
		public void DatosBloqueSimple()
		{
			Document doc = AcadApp.DocumentManager.MdiActiveDocument;

			InitParams initparams = GetInitObject();
			if (initparams == null)
			{
				doc.Editor.WriteMessage("\nParametros iniciales no estan definidos.");

			}
			else
			{
				if (initparams.TipoRegistro == TipoRegistroPredio.Construccion ||
					initparams.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal_Matriz)
				{
					if (initparams.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal_Matriz && initparams.Prorrateo == ModoProrrateoMPH.Prorrateo_Manual)
					{
						Common.ShowAlerts("No se puede modificar un bloque en detalle en tipo de registro " +
						   Utility.GetEnumDescription(initparams.TipoRegistro) + " con Prorrateo Manual.", "Comando no permitido.");
						return;
					}
				}
				else
				{
					Common.ShowAlerts("No se puede trabajar con bloques edificados en tipo de registro " +
					   Utility.GetEnumDescription(initparams.TipoRegistro) + ".", "Comando no permitido.");
					return;
				}

				PredioCatastro predio = RestorePredioCatastro();
				if (predio == null)
				{
					Common.ShowAlerts("No se pudo recuperar los datos del Predio!", "Error");
				}
				else
				{
					PromptSelectionOptions options = new PromptSelectionOptions();
					options.SingleOnly = true; // solo un elemento
					options.MessageForAdding = "\nSeleccione contruccion[Bloque]: ";
					options.MessageForRemoval = "\nDeseleccionar construcciones: ";

					// solo bloques
					SelectionFilter filter = new SelectionFilter(AcFiltros.getFiltroConstrucciones().ToArray());

					// solicitar seleccion
					PromptSelectionResult psr = doc.Editor.GetSelection(options, filter);
					// A value of 0 stands for either a cancelled selection or an entity without a
					// block number. Valid numbers run from 1 to NumeroBloques.
					int iSel = 0;
					if (psr.Status == PromptStatus.OK)
					{	// determinar si tiene el Bloque Numero asignado
						using (Transaction Tr = doc.TransactionManager.StartTransaction())
						{
							AcEnt entity = (AcEnt)Tr.GetObject(psr.Value[0].ObjectId, OpenMode.ForRead);
							// The transaction is only read from and is disposed without Commit,
							// which simply ends it.
							iSel = Common.GetNumeroBloqueEntidad(Tr, entity);
						}
					}
					// The block number is 1-based while the form expects a 0-based index. For
					// example, block 3 is passed as index 2.
					if (iSel == 0)
					{
						Common.ShowAlerts("La entidad no tiene Numero de Bloque Asignado.", "Error");
					}
					else
						if (iSel > initparams.NumeroBloques)
						{
							Common.ShowAlerts("El numero de bloque asignado esta fuera de los parametros definidos.", "Error");
						}
						else
						{
							try
							{
								//--- completar predio
								StringBuilder mensaje = new StringBuilder();
								completarDatosPredio(initparams, predio, false, false, false, mensaje);
								// mostrar errores
								if (mensaje.Length > 0)
								{
									Common.ShowAlerts(mensaje.ToString(), "Advertencia");
								}
								FrmBloqueSimple frm = new FrmBloqueSimple();
								frm.SetDatosConstruccion(predio, iSel - 1);
								if (frm.ShowDialog() == DialogResult.OK)
								{
									frm.GuardarDatos(predio);
									StorePredioCatastro(predio);
								}
							}
							catch (System.Exception exc)
							{
								doc.Editor.WriteMessage("\nError: {0}", exc.Message);
							}

						}
				}
			}


		}

		/// <summary>
		/// Shows the surfaces per floor type and block, calculated from the drawing. The type
		/// checks are the same as c_detallebloque. The restored record is only checked for
		/// existence, and nothing is stored after the dialog closes.
		/// </summary>
		[CommandMethod("c_detallesupbloque")]
		public void CmdDetalleSupBloques()
		{
			Document doc = AcadApp.DocumentManager.MdiActiveDocument;

			InitParams initparams = GetInitObject();
			if (initparams == null)
			{
				doc.Editor.WriteMessage("\nParametros iniciales no estan definidos.");

			}
			else
			{
				if (initparams.TipoRegistro == TipoRegistroPredio.Construccion ||
				   initparams.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal_Matriz)
				{
					if (initparams.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal_Matriz && initparams.Prorrateo == ModoProrrateoMPH.Prorrateo_Manual)
					{
						Common.ShowAlerts("No se puede modificar un bloque en detalle en tipo de registro " +
						   Utility.GetEnumDescription(initparams.TipoRegistro) + " con Prorrateo Manual.", "Comando no permitido.");
						return;
					}
				}
				else
				{
					Common.ShowAlerts("No se puede trabajar con bloques edificados en tipo de registro " +
					   Utility.GetEnumDescription(initparams.TipoRegistro) + ".", "Comando no permitido.");
				   return;
				}

				PredioCatastro predio = RestorePredioCatastro();
				if (predio == null)
				{
					Common.ShowAlerts("No se pudo recuperar los datos del Predio!", "Error");
				}
				else
				{					
						try
						{
							StringBuilder mensajes = new StringBuilder();
							// Only this calculation runs here, not completarDatosPredio, so the
							// record stays unchanged.
							BloqueCollection coll3 = getSupBloquesTipoPlanta(initparams.NumeroBloques, initparams.NumeroSotanos, initparams.NumeroPisos, mensajes);
							// update mensajes
							if (mensajes.Length > 0)
								doc.Editor.WriteMessage(mensajes.ToString());

							FrmBloquesTipoPlanta frm = new FrmBloquesTipoPlanta();
							frm.SetItemsCollection(coll3);
							frm.ShowDialog();
						}
						catch (System.Exception exc)
						{
							doc.Editor.WriteMessage("Error: " + exc.Message);
						}
					
				}
			}
		}

		/// <summary>
		/// Edits the general parcel data. While the modal form is open, its buttons call the
		/// handlers below so the user can pick values in the drawing.
		/// </summary>
		[CommandMethod("c_datospredio")]
		public void DatosPredio()
		{
			Document doc = AcadApp.DocumentManager.MdiActiveDocument;
			try
			{
				// recuperar predio
				InitParams initparams = GetInitObject();
				// si no hay parametros definidos
				if (initparams == null)
				{	// no se tienen datos iniciales, salir
					doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
					return;
				}

				// si no hay datos del predio
				PredioCatastro predio = RestorePredioCatastro();
				if (predio == null)
				{	// no hay datos del predio, salir
					doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
					return;
				}

				// completa datos junto con los mensajes
				StringBuilder mensaje = new StringBuilder();
				completarDatosPredio(initparams, predio, false, false, false, mensaje);
				//// Alert if needed
				if (mensaje.Length > 3) Common.ShowAlerts(mensaje.ToString(), "Advertencia.");
				using (FrmPredio frmPred = new FrmPredio())
				{
					frmPred.StartPosition = FormStartPosition.CenterScreen;
					frmPred.ClickFondo += new EventHandler(frmPred_ClickFondo);
					frmPred.ClickFrente += new EventHandler(frmPred_ClickFrente);
					frmPred.ClickVia += new EventHandler(frmPred_ClickVia);
					frmPred.ClickImportar += new EventHandler(frmPred_ClickImportar);
                    // The default FDRZ value is assigned before SetPredioCatastro loads the record
                    // into the form.
                    String fdrcDefault = Common.GetDefaultFDRZ();
                    frmPred.DefaultFdrc = fdrcDefault;
					frmPred.SetPredioCatastro(predio);
					if (frmPred.ShowDialog() == DialogResult.OK)
					{
						frmPred.SaveDataTo(predio);
						StorePredioCatastro(predio);
					}
					// Removing with a new delegate works because delegates with the same target
					// and method are equal. The form then no longer refers back to this instance.
					frmPred.ClickFondo -= new EventHandler(frmPred_ClickFondo);
					frmPred.ClickFrente -= new EventHandler(frmPred_ClickFrente);
					frmPred.ClickVia -= new EventHandler(frmPred_ClickVia);
					frmPred.ClickImportar -= new EventHandler(frmPred_ClickImportar);
				}


			}
			catch (System.Exception exc)
			{
				Common.ShowAlerts(exc.Message, "Ocurrio un Error!");
			}
		}

		/// <summary>
		/// Hides the parcel form and asks for one road axis. The road's type and name are read from
		/// its "CATASTRO_VIAS" dictionary and put into the form's address. If there are several
		/// Int32 or Text entries, the last of each wins. Both must be found, or the address is left
		/// unchanged. The Int32 is cast directly to TipoVia.
		/// </summary>
		private void frmPred_ClickVia(object sender, EventArgs e)
		{
			FrmPredio frm = (FrmPredio)sender;
			frm.Hide();
			Document doc = AcadApp.DocumentManager.MdiActiveDocument;
			PromptSelectionOptions soptions = new PromptSelectionOptions();
			soptions.SingleOnly = true;
			soptions.MessageForAdding = "Seleccione eje de via: ";
			soptions.MessageForRemoval = "Seleccione entidades a remover:";
			// crear un filtro
			List<TypedValue> lst = AcFiltros.getFiltroVias();
			SelectionFilter filter = new SelectionFilter(lst.ToArray());
			PromptSelectionResult pr = doc.Editor.GetSelection(soptions, filter);
			if (pr.Status == PromptStatus.OK)
			{
				using (Transaction Tr = doc.TransactionManager.StartTransaction())
				{
					try
					{
						// A failed cast yields null, and any exception in the read is swallowed by
						// the empty catch, leaving the form as it was.
						AcEnt entity = Tr.GetObject(pr.Value[0].ObjectId, OpenMode.ForRead) as AcEnt;
						ResultBuffer rb = AcXRecord.GetXDict(Tr, "CATASTRO_VIAS", entity);
						int tipo = -1;
						string nombre = null;
						if (rb != null)
						{
							ResultBufferEnumerator enm = rb.GetEnumerator();
							while (enm.MoveNext())
							{
								TypedValue v = enm.Current;
								if (v.TypeCode == (int)DxfCode.Int32)
								{
									tipo = (int)v.Value;
								}
								else if (v.TypeCode == (int)DxfCode.Text)
								{
									nombre = (string)v.Value;
								}
							}//end ciclo
							if (tipo != -1 && nombre != null)
							{
								DireccionPredio d = frm.ControlDireccion.GetDireccion();
								d.NombreVia = nombre;
								d.TipologiaVia = (TipoVia)tipo;
								frm.ControlDireccion.SetDireccion(d, frm.Predio.TipoRegistro);
							}
						}
					}
					catch { }
				}//end transaction
			}
			// The form is shown again on every path, including a cancelled selection.
			frm.Show();
		}

		/// <summary>
		/// Takes the lot frontage as a distance picked in the drawing. The form changes only when
		/// the prompt returns OK.
		/// </summary>
		private void frmPred_ClickFrente(object sender, EventArgs e)
		{
			FrmPredio frm = (FrmPredio)sender;
			frm.Hide();
			Document doc = AcadApp.DocumentManager.MdiActiveDocument;
			PromptDistanceOptions options = new PromptDistanceOptions("\nFrente del lote: ");
			PromptDoubleResult dr = doc.Editor.GetDistance(options);
			if (dr.Status == PromptStatus.OK)
			{
				frm.SetFrente(dr.Value);
			}
			frm.Show();
		}

		/// <summary>
		/// Same pattern as the frontage handler, for the lot depth.
		/// </summary>
		private void frmPred_ClickFondo(object sender, EventArgs e)
		{
			FrmPredio frm = (FrmPredio)sender;
			frm.Hide();
			Document doc = AcadApp.DocumentManager.MdiActiveDocument;
			PromptDistanceOptions options = new PromptDistanceOptions("\nFondo del lote: ");
			PromptDoubleResult dr = doc.Editor.GetDistance(options);
			if (dr.Status == PromptStatus.OK)
			{
				frm.SetFondo(dr.Value);
			}
			frm.Show();
		}

		/// <summary>
		/// Copies selected data from a saved PH or matrix PH record file into the open form. The
		/// copied data is the address, cadastral code, owners, the notary of each ownership right,
		/// services, depreciation, and the approved plan number and date. Records of other types
		/// are rejected with a message.
		/// </summary>
		private void frmPred_ClickImportar(object sender, EventArgs e)
		{
			FrmPredio frm = (FrmPredio)sender;
			string mensaje;
			PredioCatastro predio = Serializacion.GetPredioDesdeArchivo("IMPORTAR CARACTERISTICAS DESDE MATRIZ PH", "Matriz", out mensaje);
			if (predio != null)
			{
				try
				{
					if (predio.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal_Matriz ||
						predio.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal)
					{
						if (predio.Direccion != null)
							frm.ControlDireccion.SetDireccion(predio.Direccion, frm.Predio.TipoRegistro);
						if(predio.CodigoCatastral != null)
							frm.ControlCodigoCat.SetCodigoCatastral(predio.CodigoCatastral);
						if (predio.Propietarios != null && predio.Propietarios.Count > 0)
						{
							frm.ControlPropietarios.SetPropietarios(predio.Propietarios);
						}
						if (predio.ListaDerechoProp != null && predio.ListaDerechoProp.Count > 0)
						{
							// The rights list is replaced, and each new entry copies only the
							// notary from the imported right.
							frm.ControlDerechosPropietario.ClearItems();
							foreach (DerechoPropietario p in predio.ListaDerechoProp)
							{
								DerechoPropietario d = new DerechoPropietario();
								d.Notario = p.Notario;
								frm.ControlDerechosPropietario.AddDerechoPropietario(d);
							}
						}
						// servicios
						frm.ControlServicios.SetValue(predio.Servicios);
						// depreciaciones /////
						if (predio.Depreciacion != null && predio.Depreciacion.NumeroBloques == frm.Predio.NumeroBloques)
						{
							// Depreciation is cloned, and only when the block counts match, so a
							// differently sized building keeps its own values.
							frm.Predio.Depreciacion = predio.Depreciacion.Clone();
						}
						#region actualizar plano aprob
						string str = (string)predio.GetAttribute("PLANO_CONSTRUC_NUMERO");
						if (str != null && str.Trim() != string.Empty)
						{
							frm.TxtPlanoAprobNumero.Text = str.Trim();
						}
						string st = (string)predio.GetAttribute("PLANO_CONSTRUC_FECHA");
						if (st != null && st.Trim() != string.Empty)
						{
							// The stored date is parsed with the es-BO culture and rewritten with
							// Utility.FormatoFecha. Text that does not parse leaves the field
							// unchanged.
							System.Globalization.DateTimeFormatInfo format = new CultureInfo("es-BO").DateTimeFormat;
							System.Globalization.DateTimeStyles style = System.Globalization.DateTimeStyles.None;
							DateTime date;
							if (DateTime.TryParse(st.Trim(), format, style, out date))
							{
								frm.TxtPlanoAprobFecha.Text = date.ToString(Utility.FormatoFecha);
							}
						}
						#endregion
					}
					else
					{
						MessageBox.Show("El tipo de registro eledigo debe ser PH o Matriz PH.");
					}
				}
				catch (System.Exception exc)
				{
					MessageBox.Show(exc.Message, "Error");
				}
			}
			else
			{
				// A null record with a null message ends silently.
				if (mensaje != null)
				{
					MessageBox.Show(mensaje);
				}
			}
		}

		/// <summary>
		/// After the user confirms, replaces the stored record with an empty one built from the
		/// record type and block count. The previous form data is lost.
		/// </summary>
		[CommandMethod("c_resetpredio")]
		public void ResetPredio()
		{
			DialogResult dresult = MessageBox.Show("\r\nSe borraran los datos alfanuméricos almacenados con el formulario.\r\n" +
				 "Solo realize esta acción si desea eliminar todos los datos.\r\n\r\n¿ESTA SEGURO?", "RESTABLECER DATOS",
				 MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
			if (dresult == DialogResult.OK)
			{
				// recuperar predio
				InitParams initparams = GetInitObject();
				// si no hay parametros definidos
				if (initparams != null)
				{	
					// Without initial parameters, nothing is stored even after confirmation.
					PredioCatastro predio = new PredioCatastro(initparams.TipoRegistro, initparams.NumeroBloques);
					if (initparams.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal ||
					   initparams.TipoRegistro == TipoRegistroPredio.Propiedad_Horizontal_Matriz)
					{
						// Only the two horizontal-property types carry ModoPH into the fresh
						// record.
						predio.ModoPH = initparams.ModoPH;
					}
					StorePredioCatastro(predio);
				}
			}	

		}
		/// <summary>
		/// Prepares the map plan. This is the only command here that asks completarDatosPredio for
		/// geometry, so the lot polygon, blocks and layers are loaded before the map form opens.
		/// </summary>
		[CommandMethod("c_mapa")]
		public void Mapa()
		{
			Document doc = AcadApp.DocumentManager.MdiActiveDocument;
			try
			{
				// recuperar predio
				InitParams initparams = GetInitObject();
				// si no hay parametros definidos
				if (initparams == null)
				{	// no se tienen datos iniciales, salir
					doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
					return;
				}

				// si no hay datos del predio
				PredioCatastro predio = RestorePredioCatastro();
				if (predio == null)
				{	// no hay datos del predio, salir
					doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
					return;
				}

				//// completa datos junto con los mensajes
				StringBuilder mensaje = new StringBuilder();
				completarDatosPredio(initparams, predio, true, false, false, mensaje);
				//// Alert if needed
				if (mensaje.Length > 3) Common.ShowAlerts(mensaje.ToString(), "Advertencia.");

				// crear envoltura y preparar para imprimir el plano
				FrmMapa2 frm = new FrmMapa2();
				frm.StartPosition = FormStartPosition.CenterScreen;
				frm.SetPredioCatastro(predio);
				if (frm.ShowDialog() == DialogResult.OK)
				{
					// The form writes its plan settings into the record before the record is
					// stored.
					frm.SavePlanoTo(predio);
					StorePredioCatastro(predio);
				}
			}
			catch (System.Exception exc)
			{
				Common.ShowAlerts(exc.Message, "Ocurrio un Error!");
			}
		}

		/// <summary>
		/// Edits the photo list of the stored record without refreshing it from the drawing. On OK,
		/// the form's list replaces predio.Fotos entirely.
		/// </summary>
		[CommandMethod("c_fotografias")]
		public void Fotografias()
		{
			Document doc = AcadApp.DocumentManager.MdiActiveDocument;
			try
			{
				// recuperar predio
				InitParams initparams = GetInitObject();
				// si no hay parametros definidos
				if (initparams == null)
				{	// no se tienen datos iniciales, salir
					doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
					return;
				}

				// si no hay datos del predio
				PredioCatastro predio = RestorePredioCatastro();
				if (predio == null)
				{	// no hay datos del predio, salir
					doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
					return;
				}

				StringBuilder mensaje = new StringBuilder();
				//// Alert if needed
				if (mensaje.Length > 3) Common.ShowAlerts(mensaje.ToString(), "Advertencia.");
				FrmFotografias frm = new FrmFotografias();
				frm.StartPosition = FormStartPosition.CenterScreen;
				frm.SetListaFotos(predio.Fotos, false);
				if (frm.ShowDialog() == DialogResult.OK)
				{
					predio.Fotos = frm.Fotografias;
					StorePredioCatastro(predio);
				}
			}
			catch (System.Exception exc)
			{
				Common.ShowAlerts(exc.Message, "Ocurrio un Error!");
			}
		}
		

	}
}
