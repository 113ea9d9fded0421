/*
 * Registers AutoCAD commands for a cadastral drawing. They cover boolean operations between two
 * picked polygons, drawing "excess area" polygons on "_X" layers by intersecting a cutting polygon
 * with level polygons, erasing those layers, and editing and storing excess-area totals for the
 * parcel. Other commands open configured programs or URLs, show the source file of an imported
 * parcel, and copy an entity's WKT to the clipboard. Each command reads the active document,
 * prompts the user, and works inside a single transaction that is committed only after something
 * has been drawn or erased. The modoqgis field is the only state shared between calls: one branch
 * of the WKT command sets it, and the copy branch reads it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using BRIVINO.Catastro.Controles;
using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Geometria;
using ICSharpCode.SharpZipLib.Zip;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BRIVINO.Catastro.Formulario
{
    public sealed partial class AcadCmds : IExtensionApplication
    {
        /// <summary>
        /// Mode 1 makes operacionBoeana call NTSGeom.Substract, with polygon A passed first and
        /// polygon B second.
        /// </summary>
        [CommandMethod("c_sustraer")]
        public void SubstractEnts()
        {
            operacionBoeana(1);
        }

        /// <summary>
        /// Mode 3 is neither 1 nor 2, so it reaches the final else branch of operacionBoeana, which
        /// draws NTSGeom.Intersects of the two picked polygons.
        /// </summary>
        [CommandMethod("c_diferencia")]
        public void DifferencetEnts()
        {
            operacionBoeana(3);
        }

        /// <summary>
        /// Mode 2 makes operacionBoeana draw NTSGeom.Union of polygons A and B.
        /// </summary>
        [CommandMethod("c_union")]
        public void UniontEnts()
        {
            operacionBoeana(2);
        }

        /// <summary>
        /// Gathers the polygons on the "_X" layer of every basement and floor level into CapaDibujo
        /// objects. Each converted Entidad is tagged with the excess-area type, the empty-polygon
        /// flag, the floor type and the block number read from the drawing entity. Only layers that
        /// end up with at least one entity are returned. Entities that cannot be converted are
        /// reported in mensajes.
        /// </summary>
        private List<CapaDibujo> getCapasAreasExcedentes(int sotanos, int pisos, StringBuilder mensajes)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            List<string> lstLayers = new List<string>();
            List<CapaDibujo> lstCapaDibujo = new List<CapaDibujo>();
            int i, cuantos;
            // Basements use negative levels and level 0 is never produced. For example, sotanos=2
            // and pisos=3 give levels -2, -1, 1, 2 and 3, and each name is
            // CapaDibujo.NombreCapa(level) followed by "_X".
            cuantos = sotanos*-1; //los sotanos se dibujan en niveles negativos
            for (i = cuantos; i < 0; i++) lstLayers.Add(CapaDibujo.NombreCapa(i) + "_X");
            for (i = 1; i <= pisos; i++) lstLayers.Add(CapaDibujo.NombreCapa(i) + "_X");

            // One transaction serves every layer. It only reads objects and is never committed.
            using (Transaction acTrans = doc.TransactionManager.StartTransaction())
            {
                foreach (string nombreCapa in lstLayers)
                {
                    CapaDibujo capa = getCapaDibujoFromLayerName(acTrans, nombreCapa, mensajes);
                    // When no CapaDibujo can be built from the layer name, an empty one named
                    // after the layer lets collection continue.
                    if (capa == null) capa = new CapaDibujo(nombreCapa);

                    //se selecciona todas las entidades que esten dentro de la capa y de tipo contorno
                    List<TypedValue> lstTypedV = AcFiltros.getFiltroPoligonos(nombreCapa);
                    SelectionFilter filter = new SelectionFilter(lstTypedV.ToArray());

                    // When nothing on this layer matches the filter, the status is not OK and no
                    // entities are added from this layer.
                    PromptSelectionResult psr = doc.Editor.SelectAll(filter);
                    if (psr.Status == PromptStatus.OK)
                    {
                        foreach (SelectedObject sObj in psr.Value)
                        {
                            Entity ent = acTrans.GetObject(sObj.ObjectId, OpenMode.ForRead) as Entity;
                            Entidad pent = Utility.EntidadFromEntity(ent);
                            if (pent != null)
                            {
                                PCTipoAreaExcedente tipoAreaEx = AcXRecord.GetPCTipoAreaExcedente(acTrans, ent);
                                // The excess-area type is stored as the integer value of the enum,
                                // written as a string.
                                pent.SetAttribute("TipoAreaExcedente", ((int) tipoAreaEx).ToString());
                                //recupera atributo poligono vacio
                                PoligonoVacio VacioActual = AcXRecord.GetPoligonoVacio(acTrans, ent);
                                // Only PoligonoVacio.Vacio sets IsNegative. Any other value leaves
                                // the flag as the converter produced it.
                                if (VacioActual == PoligonoVacio.Vacio) pent.IsNegative = true;

                                //recupera atributo tipo planta
                                TipoPlanta tipoplanta = AcXRecord.GetTipoPlanta(acTrans, ent);
                                CapaPlanta.SetTipoPlanta(pent, tipoplanta);
                                //numero de bloque
                                int numBloque = Common.GetNumeroBloqueEntidad(acTrans, ent);
                                pent.SetAttribute("NumeroBloque", numBloque.ToString());
                                //agrega la poligono desde el plano
                                capa.Entidades.Add(pent);
                            }
                            else
                            {
                                // An entity that Utility.EntidadFromEntity cannot convert is
                                // reported and skipped, and the loop goes on with the next one.
                                mensajes.AppendLine("No se pudo convertir la entidad '" + ent.GetType().Name + "' en la capa '" +
                                                    ent.Layer + "'.");
                            }
                        }
                    }
                    //si se recuperaron entidades se agrega la capa a la lista
                    if (capa.Entidades != null && capa.Entidades.Count > 0) lstCapaDibujo.Add(capa);
                }
            }

            return lstCapaDibujo;
        }

        /// <summary>
        /// Allowed only for the PropiedadHorizontal registry type. The user picks one cutting
        /// polygon, then chooses levels and an excess-area type in a dialog. The intersection of
        /// every polygon on each chosen layer with the cutting polygon is drawn in model space, on
        /// the source layer's name plus "_X". Each new polygon gets color 6, the source's empty
        /// flag, floor type and block number, the chosen type, and the source's elevation and
        /// thickness.
        /// </summary>
        [CommandMethod("c_crearareasex")]
        public void cmdCrearAreasExcendentes()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            //leer datos del objeto inicial
            InitParams datosIni = GetInitObject();
            // Without initial parameters there are no basement or floor counts, so the command
            // stops here.
            if (datosIni == null)
            {
                doc.Editor.WriteMessage("\nParametros iniciales no estan definidos.");
                return;
            }
            if (datosIni.TipoRegistro != TipoRegistroPredio.PropiedadHorizontal)
            {
                doc.Editor.WriteMessage("\nDibujar Areas Excedentes No se puede realizar en tipo de registro " +
                                        Utility.GetEnumDescription(datosIni.TipoRegistro) + ".");
                return;
            }

            PromptSelectionOptions pso = new PromptSelectionOptions();
            // SingleOnly ends the selection after the first pick, so psr.Value[0] below is the one
            // cutting polygon.
            pso.SingleOnly = true;
            pso.MessageForAdding = "\nSeleccione polilíneas de Corte: ";
            pso.MessageForRemoval = "\nDeseleccione polilínea: ";

            // getFiltroPoligonos receives null instead of a layer name here. operacionBoeana
            // builds the same filter for both of its operands.
            SelectionFilter filter = new SelectionFilter(AcFiltros.getFiltroPoligonos(null).ToArray());
            PromptSelectionResult psr = ed.GetSelection(pso, filter);

            // Only do the following if at least one entity is selected
            if (psr.Status == PromptStatus.OK)
            {
                Entity brepEnt = null;
                bool hayEntidades = false;
                //iniciar transaccion
                using (Transaction acTrans = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        //obtiene entidad poligono de corte
                        brepEnt = acTrans.GetObject(psr.Value[0].ObjectId, OpenMode.ForRead) as Entity;
                        sb.AppendLine("Se crearan areas excedentes a partir de la entidad:");
                        sb.AppendLine(string.Format("'{0}' en la capa '{1}'", brepEnt.GetType().Name, brepEnt.Layer));
                        FrmCrearExcedentes frm = new FrmCrearExcedentes();
                        // Basements are passed negated, matching the negative level numbers used
                        // for basement layers.
                        frm.SetNiveles(datosIni.NumeroSotanos*-1, datosIni.NumeroPisos);
                        frm.Mensaje = sb.ToString();

                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            //obtener las capas de niveles validas que se seleccionaron
                            List<string> lstCapas = frm.GetNivelesSeleccionados();
                            PCTipoAreaExcedente tipoAreaEx = frm.TipoAreaExcedenteId;

                            //obtiene un tablerecord de entidades (abierta para escribir )
                            BlockTable bt = (BlockTable) acTrans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                            BlockTableRecord btr =
                                (BlockTableRecord) acTrans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                            //dibuja las areas de intersección con cada nivel de la capa de dibujo
                            foreach (string nombreCapa in lstCapas)
                            {
                                List<TypedValue> lstTypedV = AcFiltros.getFiltroPoligonos(nombreCapa);
                                SelectionFilter capaFilter = new SelectionFilter(lstTypedV.ToArray());
                                PromptSelectionResult resultCapa = doc.Editor.SelectAll(capaFilter);

                                if (resultCapa.Status == PromptStatus.OK)
                                {
                                    StringBuilder sb3 = new StringBuilder();
                                    foreach (SelectedObject sObj in resultCapa.Value)
                                    {
                                        Entity ent = acTrans.GetObject(sObj.ObjectId, OpenMode.ForRead) as Entity;
                                        // The target layer is derived from each source entity's
                                        // own layer. A polygon on layer L yields a result on layer
                                        // L_X.
                                        string nombreCapaEx = ent.Layer + "_X";

                                        //comprobar crear la capa
                                        double elevation = 0;
                                        double thickness = 0;
                                        if (ent is Polyline)
                                        {
                                            Polyline pline = ent as Polyline;
                                            elevation = pline.Elevation;
                                            thickness = pline.Thickness;
                                        }
                                        if (ent is Circle)
                                        {
                                            Circle pline = ent as Circle;
                                            elevation = pline.Center.Z;
                                            thickness = pline.Thickness;
                                        }
                                        // A missing target layer is created with ACI color 6. Any
                                        // message returned by CreateLayer is collected in sb3.
                                        if (!CheckExistLayer(nombreCapaEx))
                                        {
                                            string str2;
                                            CreateLayer(nombreCapaEx, null, Color.FromColorIndex(ColorMethod.ByAci, 6),
                                                out str2);
                                            if (!string.IsNullOrEmpty(str2)) sb3.AppendLine(str2);
                                        }
                                        //atributos necesarios para poder dibujar la entidad
                                        TipoPlanta tipoplanta = Common.GetTipoPlantaEntidad(acTrans, ent);
                                        PoligonoVacio VacioActual = AcXRecord.GetPoligonoVacio(acTrans, ent);
                                        int numBloque = AcXRecord.GetNumeroBloque(acTrans, ent);

                                        // Tank polygons of either kind (cistern or elevated) never
                                        // produce excess areas. They are skipped after the layer
                                        // check above.
                                        if (tipoplanta == TipoPlanta.TANQUE_BOMBA_CISTERNA ||
                                            tipoplanta == TipoPlanta.TANQUE_BOMBA_ELEVADO)
                                            continue;

                                        //Calcula la interseccion con la capa seleccionada
                                        List<Point2d> poligono = NTSGeom.Intersects(brepEnt, ent);
                                        if (poligono != null && poligono.Count > 0)
                                        {
                                            Polyline acPoly = Utility.MakePolyline(poligono, true);
                                            acPoly.SetDatabaseDefaults();
                                            acPoly.Layer = nombreCapaEx;
                                            acPoly.ColorIndex = 6;
                                            btr.AppendEntity(acPoly);
                                            acTrans.AddNewlyCreatedDBObject(acPoly, true);
                                            // The extended data below is attached to the open
                                            // object; a new polygon is already open for write, so
                                            // it is upgraded only if not.
                                            if (!acPoly.IsWriteEnabled) acPoly.UpgradeOpen();

                                            //agrega los datos extendidos
                                            AcXRecord.AddXDataPoligonoVacio(acTrans, acPoly, VacioActual);
                                            AcXRecord.AddXDataTipoPlanta(acTrans, acPoly, tipoplanta);
                                            AcXRecord.AddXDataPCTipoAreaExcendente(acTrans, acPoly, tipoAreaEx);
                                            AcXRecord.AddXDataNumeroBloque(acTrans, acPoly, numBloque);
                                            // Copying elevation and thickness keeps the excess
                                            // polygon at the same height as the level polygon it
                                            // was cut from.
                                            acPoly.Elevation = elevation;
                                            acPoly.Thickness = thickness;
                                            hayEntidades = true;
                                        }
                                    }
                                }
                            }
                            // Commit happens only when at least one polygon was drawn. If the
                            // dialog is cancelled or no intersection is found, the transaction is
                            // disposed uncommitted and its changes are rolled back.
                            if (hayEntidades) acTrans.Commit();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Because Commit is the last step inside the try, any exception leaves the
                        // transaction uncommitted, so nothing from this run is kept.
                        doc.Editor.WriteMessage("Error: " + ex.Message);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Combina dos entidades bajo el modo indicado
        /// </summary>
        /// <param name="modo"> Modo:1- Sustraer, 2-Union, 3-Intersect</param>
        private void operacionBoeana(int modo)
        {
            // Asks for polygon A, then polygon B, each as a single pick with the polygon filter. B
            // is asked for only when A was picked. The result is drawn as one polyline in model
            // space on layer "0" with color 6.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.SingleOnly = true;
            pso.MessageForAdding = "\nSeleccione poligono A: ";
            pso.MessageForRemoval = "\nDeseleccione poligonos A: ";

            SelectionFilter filter = new SelectionFilter(AcFiltros.getFiltroPoligonos(null).ToArray());
            PromptSelectionResult psr = ed.GetSelection(pso, filter);

            // Only do the following if at least one entity is selected
            if (psr.Status == PromptStatus.OK)
            {
                PromptSelectionOptions pso2 = new PromptSelectionOptions();
                pso2.SingleOnly = true;
                pso2.MessageForAdding = "\nSeleccione poligono B: ";
                pso2.MessageForRemoval = "\nDeseleccione poligonos B: ";
                SelectionFilter filter2 = new SelectionFilter(AcFiltros.getFiltroPoligonos(null).ToArray());
                PromptSelectionResult psr2 = ed.GetSelection(pso2, filter2);

                if (psr2.Status == PromptStatus.OK)
                {
                    // Index 0 is always present here, because both selections returned OK with
                    // SingleOnly.
                    SelectedObject sel1 = psr.Value[0];
                    SelectedObject sel2 = psr2.Value[0];

                    //iniciar transaccion
                    using (Transaction acTrans = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            //obtiene las entidades
                            Entity ent1 = (Entity) acTrans.GetObject(sel1.ObjectId, OpenMode.ForRead);
                            Entity ent2 = (Entity) acTrans.GetObject(sel2.ObjectId, OpenMode.ForRead);

                            List<Point2d> poligono;

                            // Only 1 and 2 are checked explicitly, so every other value of modo, 3
                            // included, computes the intersection.
                            if (modo == 1)
                            {
                                poligono = NTSGeom.Substract(ent1, ent2);
                            }
                            else if (modo == 2)
                            {
                                poligono = NTSGeom.Union(ent1, ent2);
                            }
                            else
                            {
                                poligono = NTSGeom.Intersects(ent1, ent2);
                            }

                            // With a null or empty result nothing is written, and the read-only
                            // transaction is disposed without Commit.
                            if (poligono != null && poligono.Count > 0)
                            {
                                //obtiene un tablerecord de entidades (abierta para escribir )
                                BlockTable bt = (BlockTable) acTrans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                                BlockTableRecord btr =
                                    (BlockTableRecord)
                                    acTrans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                                Polyline acPoly = Utility.MakePolyline(poligono, true);
                                acPoly.SetDatabaseDefaults();
                                // Results go to layer "0", unlike the "_X" layers that
                                // cmdCrearAreasExcendentes uses.
                                acPoly.Layer = "0";
                                acPoly.ColorIndex = 6;
                                btr.AppendEntity(acPoly);
                                acTrans.AddNewlyCreatedDBObject(acPoly, true);
                                acTrans.Commit();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Exceptions from the geometry calls or from drawing are only
                            // reported. The transaction is then disposed without Commit.
                            ed.WriteMessage("Error: {0}", ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects every polygon on layers that match the basement or floor layer patterns with
        /// "_X" appended, asks for confirmation showing the count, and erases them all in one
        /// transaction.
        /// </summary>
        [CommandMethod("c_limpiarareasex")]
        public void cmdLimpiarAreasConflicto()
        {
            //busca todos los dibujos en las capas _X
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            // The "<OR" and "OR>" operators group the two layer-name conditions so that matching
            // either pattern is enough. addFiltroPoligonos then appends its conditions to the same
            // list, after the group.
            List<TypedValue> lstTypedV = new List<TypedValue>()
            {
                new TypedValue((int) DxfCode.Operator, "<OR"),
                new TypedValue((int) DxfCode.LayerName, CapaDibujo.FiltroCAD(GrupoNiveles.Sotanos)+ "_X"),
                new TypedValue((int) DxfCode.LayerName, CapaDibujo.FiltroCAD(GrupoNiveles.Pisos) + "_X"),
                new TypedValue((int) DxfCode.Operator, "OR>")
            };
            AcFiltros.addFiltroPoligonos(lstTypedV);
            SelectionFilter filter = new SelectionFilter((TypedValue[]) lstTypedV.ToArray());
            PromptSelectionResult resultCapa = ed.SelectAll(filter);

            if (resultCapa.Status == PromptStatus.OK)
            {

                string mensaje = string.Format("Se eliminaran {0} entidades en las capas X\n¿Esta seguro?", resultCapa.Value.Count);
                // Cancel leaves the drawing untouched.
                if (MessageBox.Show(mensaje, "Limpiar Capas X", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    using (Transaction acTrans = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            for (int i = 0; i < resultCapa.Value.Count; i++)
                            {
                                // Erase needs write access, so each entity is opened ForWrite.
                                // Commit comes only after the loop, so a failure on any entity
                                // rolls back every erase already done.
                                Entity ent = acTrans.GetObject(resultCapa.Value[i].ObjectId, OpenMode.ForWrite) as Entity;
                                ent.Erase();
                            }
                            acTrans.Commit();
                            ed.WriteMessage("\nSe borraron {0} entidades. ", resultCapa.Value.Count);
                        }
                        catch (System.Exception ex)
                        {
                            ed.WriteMessage("Error: {0}", ex.Message);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Recomputes the excess-area items and their totals and shows them in FrmAreasX. When the
        /// user accepts, the edited object is saved into the parcel data.
        /// </summary>
        [CommandMethod("c_datosareasex")]
        public void cmdCalcularAreasX()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;

            InitParams datosIni = GetInitObject();
            if (datosIni == null)
            {
                doc.Editor.WriteMessage("\nParametros iniciales no estan definidos.");
            }
            else if (datosIni.TipoRegistro < TipoRegistroPredio.PropiedadHorizontal)
            {
                doc.Editor.WriteMessage("\nCalcular Superficies Excedentes no esta permitido en tipo de registro " +
                                        Utility.GetEnumDescription(datosIni.TipoRegistro) + ".");
            }
            else
            {
                // Without the stored parcel there is nowhere to save the result, so the command
                // stops before computing anything.
                PredioCatastro datosPc = RestorePredioCatastro();
                if (datosPc == null)
                {
                    doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
                    return;
                }
                int sotanos = datosIni.NumeroSotanos;
                int pisos = datosIni.NumeroPisos;
                StringBuilder msgAreasX = new StringBuilder();
                List<ItemAreaEx> lstItemsX = AdminTerritorial.CalcularAreasExcedentes(sotanos, pisos, true, msgAreasX);

                //crea un nuevo areasExcedentes y carga los datos recibidos de parametros
                AreasExcedentes AreasOriginales = new AreasExcedentes();
                AreasOriginales.SumRetiroFrontal = ItemAreaEx.SumarRetiroFrontal(lstItemsX);
                AreasOriginales.SumRetiroFondo = ItemAreaEx.SumarRetiroFondo(lstItemsX);
                AreasOriginales.SumRetiroLateral1 = ItemAreaEx.SumarRetiroLateral1(lstItemsX);

                AreasOriginales.SumRetiroLateral2 = ItemAreaEx.SumarRetiroLateral2(lstItemsX);
                AreasOriginales.SumSupeficieAMF = ItemAreaEx.SumarSupAMF(lstItemsX);
                AreasOriginales.SumVoladizoVia = ItemAreaEx.SumarSupVoladizoVia(lstItemsX);

                foreach (ItemAreaEx item in lstItemsX) AreasOriginales.AddItem(item);

                // Messages collected while computing are shown only when there are any.
                if (msgAreasX.Length > 0) doc.Editor.WriteMessage("\nInfo: " + msgAreasX.ToString());

                //muestra el formulario de ingreso de datos
                FrmAreasX frm = new FrmAreasX();
                // When saved areas exist, the form shows them and receives the freshly computed
                // object separately through InitObjAreaEx. Otherwise the computed object is what
                // the form shows.
                if (datosPc.AreasExedentesPC != null)
                {
                    frm.SetData(datosPc.AreasExedentesPC); //si hay datos previos los pone
                    frm.InitObjAreaEx = AreasOriginales;
                }
                else
                {
                    frm.SetData(AreasOriginales);
                }

                frm.UpdateLUSUParams(datosPc.ParametrosLUSU, datosPc.CartillaLUSU);

                if (frm.ShowDialog() == DialogResult.OK)
                {
                    // The form's result replaces AreasExedentesPC, and the whole parcel is stored
                    // again. Cancelling discards the edits.
                    AreasExcedentes ExAreas = frm.GetAreaExObject();
                    //guarda los cambios en los datos extendidos de AutoCAD
                    datosPc.AreasExedentesPC = ExAreas;
                    StorePredioCatastro(datosPc);
                }
            }
        }

        /// <summary>
        /// Reads a program file name from the configuration key FDRCDesktopApp, looks for it in the
        /// support search paths, and opens it through explorer. It does nothing when the key is
        /// empty or the file is not found.
        /// </summary>
        [CommandMethod("c_abrirfdrc")]
        public void abrirFDRCDesktop()
        {
            const string nomApp = "FDRCDesktopApp";
            string binaryName = getConfigValue(nomApp);
            if (!string.IsNullOrWhiteSpace(binaryName))
            {
                string exePath = null;
                string[] paths = Common.GetSupportSearhPath();
                // The loop does not break, so when the file exists in several support paths, the
                // last matching path in the list is used.
                foreach (string spath in paths)
                {
                    string path = Path.Combine(spath, binaryName);
                    if (File.Exists(path))
                    {
                        exePath = path;
                    }
                }

                if (!string.IsNullOrWhiteSpace(exePath))
                {
                    using (Process p = new Process())
                    {
                        // Explorer receives the quoted path, which keeps paths with spaces intact.
                        // Disposing the Process object afterwards only releases its handle.
                        p.StartInfo.FileName = "explorer";
                        p.StartInfo.Arguments = "\"" + exePath + "\"";
                        p.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the URL stored under UrlFDRCWebApp through explorer. The empty catch means a
        /// failure to launch is silently ignored.
        /// </summary>
        [CommandMethod("c_webfdrc")]
        public void abrirFDRCWeb()
        {
            const string nomApp = "UrlFDRCWebApp";
            string url = getConfigValue(nomApp);
            if (!string.IsNullOrWhiteSpace(url))
            {
                try
                {
                    using (Process p = new Process())
                    {
                        p.StartInfo.FileName = "explorer";
                        p.StartInfo.Arguments = "\"" + url + "\"";
                        p.Start();
                    }
                }  catch {}
            }
        }

        /// <summary>
        /// Same as abrirFDRCWeb, but reads the URL from the UrlWebCatastro key.
        /// </summary>
        [CommandMethod("c_webcatastro")]
        public void abrirWebCatastro()
        {
            const string nomApp = "UrlWebCatastro";
            string url = getConfigValue(nomApp);
            if (!string.IsNullOrWhiteSpace(url))
            {
                try
                {
                    using (Process p = new Process())
                    {
                        p.StartInfo.FileName = "explorer";
                        p.StartInfo.Arguments = "\"" + url + "\"";
                        p.Start();
                    }
                }  catch {}
            }
        }

        /// <summary>
        /// Reads the "CATASTRO_ARCHIVO_FUENTE" extension dictionary entry of a picked entity, loads
        /// the parcel from the file it names, and shows it in FrmPredio.
        /// </summary>
        [CommandMethod("c_verarchivofuente")]
        public void VerPredioImportado()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;

            PromptEntityResult peO = doc.Editor.GetEntity("Seleccione entidad: ");
            if (peO.Status == PromptStatus.OK)
            {
                using (Transaction acTrans = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Entity ent = acTrans.GetObject(peO.ObjectId, OpenMode.ForRead) as Entity;
                        ResultBuffer rb = AcXRecord.GetXDict(acTrans, "CATASTRO_ARCHIVO_FUENTE", ent);
                        // Echoes the dictionary data and the entity's layer to the command line
                        // before the null check below.
                        doc.Editor.WriteMessage("--> {0}, layer: {1}", AcXRecord.GetXDict(acTrans, "CATASTRO_ARCHIVO_FUENTE", ent), ent.Layer);
                        if (rb != null)
                        {
                            string archivo = null;
                            TipoRegistroPredio tipo = 0;
                            // Text entries give the file name and Int32 entries give the registry
                            // type. When a code repeats, later entries overwrite earlier ones.
                            foreach (TypedValue tv in rb)
                            {
                                switch (tv.TypeCode)
                                {
                                    case (int) DxfCode.Text:
                                        archivo = (string) tv.Value;
                                        break;

                                    case (int) DxfCode.Int32:
                                        tipo = (TipoRegistroPredio) ((int) tv.Value);
                                        break;
                                }
                            }
                            string msg;
                            // archivo stays null when the buffer holds no Text entry, and it is
                            // passed on as it is.
                            PredioCatastro datosPC = Serializacion.GetPredioDesdeArchivo(archivo,out msg);
                            if (datosPC != null)
                            {
                                FrmPredio frm = new FrmPredio();
                                frm.SetPredioCatastro(datosPC);
                                frm.ShowDialog();
                                // The parcel's CATASTRO_TIMESTAMP attribute is written only after
                                // the dialog closes.
                                doc.Editor.WriteMessage("--> {0}", datosPC.GetAttribute("CATASTRO_TIMESTAMP"));
                            }
                            else if (msg != null)
                            {
                                doc.Editor.WriteMessage(msg);
                            }
                        }
                        else
                        {
                            doc.Editor.WriteMessage("\nLa entidad no tiene ningun predio externo asociado.");
                        }
                    }
                    catch (System.Exception ex)
                    {
                        doc.Editor.WriteMessage("\nError: {0}", ex.Message);
                    }
                }
            }
        }


        /// <summary>
        /// Copies the picked entity's WKT text to the clipboard. The "Opciones" keyword instead
        /// asks whether to turn on QGIS mode, which is stored in modoqgis and applies to later
        /// copies.
        /// </summary>
        [CommandMethod("EntToWKTString")]
        public void EntToWKTClip()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            PromptEntityOptions opts = new PromptEntityOptions("Seleccione entidad ");
            opts.Keywords.Add("Opciones");

            PromptEntityResult entres = ed.GetEntity(opts);
            if (entres.Status == PromptStatus.OK)
            {
                Database db = doc.Database;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Entity ent = (Entity) tr.GetObject(entres.ObjectId, OpenMode.ForRead);
                        // A null WKT means the entity could not be converted, and the else branch
                        // reports it.
                        string wkt = Utility.GetWKTString(ent);

                        if (wkt != null)
                        {
                            Clipboard.Clear();
                            // In QGIS mode, a "wkt_geom" header line and a CRLF come before the
                            // geometry, for example "wkt_geom\r\nPOLYGON((...))".
                            if (modoqgis) wkt = "wkt_geom\r\n" + wkt;
                            Clipboard.SetText(wkt);
                            ed.WriteMessage("\nSe copio '" + ent.GetType().Name + "' WKT al Portapapels.");
                        }
                        else
                        {
                            ed.WriteMessage("\nNo se pudo copiar entidad.");
                        }
                    }
                    catch (System.Exception ex)
                    {
                        ed.WriteMessage("\nError: " + ex.Message);
                    }
                }
            }
            else if (entres.Status == PromptStatus.Keyword)
            {
                if (entres.StringResult == "Opciones")
                {
                    // AllowNone with default "No" lets Enter accept "No". Any result other than
                    // "Si", cancellation included, turns QGIS mode off.
                    PromptKeywordOptions pko = new PromptKeywordOptions("\nHabilitar modo QGIS?");
                    pko.AllowNone = true;
                    pko.Keywords.Add("Si");
                    pko.Keywords.Add("No");
                    pko.Keywords.Default = "No";
                    PromptResult resultado = ed.GetKeywords(pko);
                    modoqgis = resultado.StringResult == "Si";
                }
            }
        }
    }
}
