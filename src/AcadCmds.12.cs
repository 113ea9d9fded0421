/*
 * Runs AutoCAD commands and helpers for cadastral records in the active drawing. Polygons on named
 * layers are selected with filters from AcFiltros, and their areas are summed or turned into
 * Entidad objects grouped by layer, lot, horizontal-property (PH) type or building level. The two
 * commands share the property record loaded by RestorePredioCatastro and the InitParams from
 * GetInitObject: c_textoph labels one PH polygon with leader text, and c_lusuparams fills land-use
 * parameters and a form, optionally downloads a cartilla over HTTP, and saves the record back.
 * Helpers collect problems in a StringBuilder the caller passes in, and each opens its own
 * transaction on the active document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using NetTopologySuite.IO;

using BRIVINO.Catastro.Datos;
using BRIVINO.Catastro.Controles;
using BRIVINO.Catastro.Geometria;

using Autodesk;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Windows;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BRIVINO.Catastro.Formulario {
    public sealed partial class AcadCmds : IExtensionApplication {

        /// <summary>
        /// Selects every entity that passes the polygon filter for the layer and sums the areas
        /// that Utility.GetAreaPoligono2 accepts, rounding each one to two decimals first. For
        /// example, 10.004 and 5.126 give 10.00 + 5.13 = 15.13. When the selection finds nothing it
        /// adds a message and returns 0 with numelements 0. The transaction is never committed,
        /// which is harmless because objects are only opened for read.
        /// </summary>
        double getSuperficiePoligonosLayer(string layername, System.Text.StringBuilder mensajes, out int numelements) {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            List<TypedValue> filtro = AcFiltros.getFiltroPoligonos(layername);
            SelectionFilter sf = new SelectionFilter(filtro.ToArray());
            PromptSelectionResult res = doc.Editor.SelectAll(sf);
            double sup = 0;
            numelements = 0;
            if (res.Status == PromptStatus.OK) {
                using (Transaction tr = doc.TransactionManager.StartTransaction()) {
                    // Counts every selected object, including any whose area GetAreaPoligono2
                    // rejects, so this can be larger than the number of areas added.
                    numelements = res.Value.Count;
                    foreach (SelectedObject item in res.Value) {
                        Entity e = tr.GetObject(item.ObjectId, OpenMode.ForRead) as Entity;
                        double area;
                        if (Utility.GetAreaPoligono2(tr, e, out area, mensajes)) {
                            // Rounding before summing means the total is a sum of rounded values
                            // and can differ slightly from rounding the exact sum.
                            area = Math.Round(area, 2);
                            sup += area;
                        }
                    }
                }
            } else {
                mensajes.AppendLine(string.Format("La capas '{0}' no tiene poligonos dibujados.", layername));
            }
            return sup;
        }

        /// <summary>
        /// Area of the lot layer. More than one polygon is only a warning: the summed area of all
        /// of them is still returned.
        /// </summary>
        double getSuperficieLote(System.Text.StringBuilder mensajes) {
            string layername = CapaDibujo.NombreCapaLote();
            int numelements;
            double area = getSuperficiePoligonosLayer(layername, mensajes, out numelements);
            if (numelements > 1) {
                mensajes.AppendLine(string.Format("Advertencia: Existe '{0}' 'poligonos' en la capa '{1}'.", numelements, layername));
            }
            return area;
        }

        /// <summary>
        /// Builds a CapaDibujo for the lot layer in the Lote group. Each entity that passes
        /// VerificarPoligono becomes an Entidad at Nivel 0, and it is flagged IsNegative when its
        /// xrecord marks it as a void (PoligonoVacio.Vacio). If the selection is empty, the layer
        /// comes back with no entities.
        /// </summary>
        public CapaDibujo GetCapaLote(System.Text.StringBuilder mensajes) {
            CapaDibujo cd_lote = new CapaDibujo(CapaDibujo.NombreCapaLote(), GrupoNiveles.Lote);
            Document doc = Application.DocumentManager.MdiActiveDocument;
            List<TypedValue> filtro = AcFiltros.getFiltroLote();
            SelectionFilter sf = new SelectionFilter(filtro.ToArray());
            PromptSelectionResult res = doc.Editor.SelectAll(sf);
            if (res.Status == PromptStatus.OK) {
                using (Transaction tr = doc.TransactionManager.StartTransaction()) {
                    foreach (SelectedObject item in res.Value) {
                        Entity e = tr.GetObject(item.ObjectId, OpenMode.ForRead) as Entity;
                        if (Utility.VerificarPoligono(e, mensajes)) {
                            Entidad entidad = Utility.EntidadFromEntity(e);
                            if (entidad != null) {
                                entidad.Nivel = 0;
                                PoligonoVacio poli_vacio = AcXRecord.GetPoligonoVacio(tr, e);
                                // A void polygon is kept but flagged, so consumers can subtract it
                                // instead of adding it.
                                if (poli_vacio == PoligonoVacio.Vacio)
                                    entidad.IsNegative = true;
                                cd_lote.Entidades.Add(entidad);
                            } else {
                                mensajes.AppendLine("No se reconoce la entidad '" + e.GetType().Name + "' en la capa '" + e.Layer + "'.");
                            }
                        }
                    }
                }
            }
            return cd_lote;
        }

        /// <summary>
        /// Sums the rounded area per TipoPoligonoPH over all PH-filtered polygons. The first
        /// polygon of a type creates its key. Each further one is added to it and logs a warning,
        /// so 100.00 and 20.00 on the terrain layer give 120.00 plus one warning. Messages come
        /// back through msgs, which is empty when there was nothing to report.
        /// </summary>
        Dictionary<TipoPoligonoPH, double> getAreasPH(out string msgs) {
            System.Text.StringBuilder sb_msgs = new System.Text.StringBuilder();
            Dictionary<TipoPoligonoPH, double> area_layersPH = new Dictionary<TipoPoligonoPH, double>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            List<TypedValue> filtro = AcFiltros.getFiltroPH();
            SelectionFilter sf = new SelectionFilter(filtro.ToArray());
            PromptSelectionResult res = ed.SelectAll(sf);
            if (res.Status == PromptStatus.OK) {
                using (Transaction tr = doc.TransactionManager.StartTransaction()) {
                    for (int i = 0; i < res.Value.Count; i++) {
                        Entity e = tr.GetObject(res.Value[i].ObjectId, OpenMode.ForRead) as Entity;
                        string layername = e.Layer;
                        // The key is the PH type that the layer name maps to, so different layers
                        // that map to the same type are added together.
                        TipoPoligonoPH tipo_poligonoph = CapaDibujo.GetTipoPoligonoPH(e.Layer); ;
                        double area;
                        if (Utility.GetAreaPoligono2(tr, e, out area, sb_msgs)) {
                            area = Math.Round(area, 2);
                            if (area_layersPH.ContainsKey(tipo_poligonoph)) {
                                area_layersPH[tipo_poligonoph] = area_layersPH[tipo_poligonoph] + area;
                                sb_msgs.AppendLine("Existe mas de un poligono en la capa '" + layername + "'.");
                                continue;
                            }
                            area_layersPH.Add(tipo_poligonoph, area);
                        }
                    }
                }
            }
            msgs = sb_msgs.ToString();
            return area_layersPH;
        }

        /// <summary>
        /// Refills the caller's list, which must not be null and is cleared first, with one CapaPH
        /// per PH type in a fixed order. It then sorts the Predio-group PH polygons into them by
        /// layer. AreaComun and UnidadPH are listed only in Vertical mode. In other modes those two
        /// objects still exist so the switch can route entities to them, but since they are not in
        /// capas_ph their entities are not returned.
        /// </summary>
        void saveCapasPH(TipoModoPH modoph, List<CapaPH> capas_ph, System.Text.StringBuilder mensajes) {
            if (capas_ph == null) throw new System.Exception("La Lista de capas no debe ser nulo!");
            capas_ph.Clear();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            CapaPH capaTerreno = new CapaPH(TipoPoligonoPH.Terreno);
            CapaPH capaAreaComun = new CapaPH(TipoPoligonoPH.AreaComun);
            CapaPH capaPostIndiviso = new CapaPH(TipoPoligonoPH.PostIndiviso);
            CapaPH capaPropIndividual = new CapaPH(TipoPoligonoPH.PropIndividual);
            CapaPH capaUnidadPH = new CapaPH(TipoPoligonoPH.UnidadPH);
            CapaPH capaNroCasaPH = new CapaPH(TipoPoligonoPH.NroCasaPH);

            capas_ph.Add(capaTerreno);
            if (modoph == TipoModoPH.Vertical)
                capas_ph.Add(capaAreaComun);
            capas_ph.Add(capaPostIndiviso);
            capas_ph.Add(capaPropIndividual);
            if (modoph == TipoModoPH.Vertical)
                capas_ph.Add(capaUnidadPH);
            capas_ph.Add(capaNroCasaPH);
            using (Transaction tr = doc.TransactionManager.StartTransaction()) {
                List<TypedValue> filterPH = AcFiltros.getFiltroPH(GrupoNiveles.Predio);
                SelectionFilter sf = new SelectionFilter(filterPH.ToArray());
                PromptSelectionResult sel_res = ed.SelectAll(sf);
                if (sel_res.Status == PromptStatus.OK) {
                    for (int i = 0; i < sel_res.Value.Count; i++) {
                        Entity ent = tr.GetObject(sel_res.Value[i].ObjectId, OpenMode.ForRead) as Entity;
                        TipoPoligonoPH tipoph = CapaDibujo.GetTipoPoligonoPH(ent.Layer);
                        CapaPH capa_poligono = null;
                        switch (tipoph) {
                            case TipoPoligonoPH.Terreno:
                                capa_poligono = capaTerreno;
                                break;
                            case TipoPoligonoPH.AreaComun:
                                capa_poligono = capaAreaComun;
                                break;
                            case TipoPoligonoPH.PostIndiviso:
                                capa_poligono = capaPostIndiviso;
                                break;
                            case TipoPoligonoPH.PropIndividual:
                                capa_poligono = capaPropIndividual;
                                break;
                            case TipoPoligonoPH.UnidadPH:
                                capa_poligono = capaUnidadPH;
                                break;
                            case TipoPoligonoPH.NroCasaPH:
                                capa_poligono = capaNroCasaPH;
                                break;
                        }
                        // Any type not matched by the six cases leaves capa_poligono null, so that
                        // polygon is reported and skipped.
                        if (capa_poligono == null) {
                            mensajes.AppendLine("No se reconoce la capa '" + ent.Layer + "' en tipo registro PH.");
                            continue;
                        }
                        if (Utility.VerificarPoligono(ent, mensajes)) {
                            Entidad entidad = Utility.EntidadFromEntity(ent);
                            if (entidad != null) {
                                PoligonoVacio poli_vacio = AcXRecord.GetPoligonoVacio(tr, ent);
                                EstiloRelleno estiloRelleno = AcXRecord.GetEstiloRelleno(tr, ent);
                                if (poli_vacio == PoligonoVacio.Vacio)
                                    entidad.IsNegative = true;
                                // Only non-solid fill styles are written to the entity; a solid
                                // fill leaves Estilo at whatever Entidad defaults to.
                                if (estiloRelleno != EstiloRelleno.Solido)
                                    entidad.Estilo = estiloRelleno;
                                capa_poligono.Entidades.Add(entidad);
                            } else {
                                mensajes.AppendLine("No se reconoce la entidad " + ((Entity)ent).GetType().Name + ".");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Command that labels one PH polygon. It requires InitParams and a restored record of type
        /// PH. The user picks a single PH polygon, which is verified and reduced to points (at
        /// least three are needed), and its centroid becomes the default insertion point. Multiline
        /// text is then drawn with a leader on C_REFERENCIAS in model space and committed.
        /// </summary>
        [CommandMethod("c_textoph")]
        public void CatastroTextoUnidadPH() {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            InitParams initparams = GetInitObject();
            PredioCatastro predioCatastro = RestorePredioCatastro();
            if (initparams == null) {
                doc.Editor.WriteMessage("\nDebe definir los parametros iniciales!");
                return;
            }
            if (predioCatastro == null || predioCatastro.TipoRegistro != TipoRegistroPredio.PH) {
                doc.Editor.WriteMessage("Este comando solo esta disponible en tipo de registro PH.");
                predioCatastro = null;
                return;
            }
            
            // The record's PH mode is aligned with InitParams only for this labeling; this command
            // never passes the record to StorePredioCatastro.
            if(predioCatastro.ModoPH != initparams.ModoPH)
                predioCatastro.ModoPH = initparams.ModoPH;

            Database db = doc.Database;
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.SingleOnly = true;
            pso.MessageForAdding = "\nSeleccione poligono PH: ";
            pso.MessageForRemoval = "\nDeseleccionar poligono PH: ";
            List<TypedValue> filtro = AcFiltros.getFiltroPH();
            SelectionFilter sf = new SelectionFilter(filtro.ToArray());
            PromptSelectionResult pselres = doc.Editor.GetSelection(pso, sf);
            if (pselres.Status == PromptStatus.OK) {
                using (Transaction tr = doc.TransactionManager.StartTransaction()) {
                    try {
                        Entity ent = (Entity)tr.GetObject(pselres.Value[0].ObjectId, OpenMode.ForRead);
                        System.Text.StringBuilder msgs = new StringBuilder();
                        if (Utility.VerificarPoligono(ent, msgs)) {
                            List<Point2d> pointPoligono = Utility.ToSegments(ent, 2);
                            if (pointPoligono != null && pointPoligono.Count > 2) {
                                CheckAndCreateLayer("C_REFERENCIAS", 7);
                                Point2d basePoint = Utility.CentroidSegments(pointPoligono);
                                PromptPointOptions ppo = new PromptPointOptions("\nPunto de insercion <Centroide>: ");
                                ppo.BasePoint = new Point3d(basePoint.X, basePoint.Y, 0);
                                // AllowNone lets the user press Enter, which returns
                                // PromptStatus.None and places the text at the centroid (see the
                                // insertion point below).
                                ppo.AllowNone = true;
                                ppo.UseBasePoint = true;
                                PromptPointResult ppr = doc.Editor.GetPoint(ppo);
                                if (ppr.Status == PromptStatus.OK || ppr.Status == PromptStatus.None) {
                                    double scaleFactor = GetScaleFactor();
                                    TipoPoligonoPH tipoph = CapaDibujo.GetTipoPoligonoPH(ent.Layer);
                                    StringBuilder sb = new StringBuilder();
                                    // Uses the record's single UnidadPH if set, otherwise the
                                    // first entry of UnidadesPH, otherwise nothing, in which case
                                    // only the PH description is written.
                                    Fraccionamiento fraccionamiento = predioCatastro != null && predioCatastro.UnidadPH != null ? predioCatastro.UnidadPH :
                                        predioCatastro != null && predioCatastro.UnidadesPH != null && predioCatastro.UnidadesPH.Count > 0 ? predioCatastro.UnidadesPH[0] : null;
                                    string descripcion_ph = Fraccionamiento.GetDescripcionPH(predioCatastro.ModoPH, tipoph);
                                    if (fraccionamiento != null) {
                                        // A terrain label gets three lines: description, PH number
                                        // (empty if null) and location. Other types get the
                                        // upper-cased PH description. Either way an area line
                                        // follows.
                                        if (tipoph == TipoPoligonoPH.Terreno) {
                                            sb.AppendLine(fraccionamiento.Descripcion);
                                            sb.AppendLine(fraccionamiento.NumeroPH ?? string.Empty);
                                            sb.AppendLine(fraccionamiento.Ubicacion);
                                        } else {
                                            sb.AppendLine(descripcion_ph.ToUpper());
                                        }
                                        // "#,##0.00###" shows between two and five decimals with
                                        // group separators from Utility.NFI: 1234.5 shows as
                                        // 1234.50 with grouping, and 0.123456 as 0.12346.
                                        sb.AppendLine("Sup. " + fraccionamiento.GetValor(tipoph).ToString("#,##0.00###", Utility.NFI) + " m2");
                                    } else {
                                        // Append, not AppendLine, so a label without
                                        // fraccionamiento is a single line with no trailing line
                                        // break.
                                        sb.Append(descripcion_ph.ToUpper());
                                    }
                                    BlockTable btr_draw = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                                    // Model space is opened for write because the text and leader
                                    // are added to it.
                                    BlockTableRecord btr_ms = (BlockTableRecord)tr.GetObject(btr_draw[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                                    // The picked point is flattened to 2D; on Enter the centroid
                                    // serves as both the leader base and the text position.
                                    Point2d insertPoint = ppr.Status == PromptStatus.None ? basePoint : new Point2d(ppr.Value.X, ppr.Value.Y);
                                    DrawMTextWithLeader(tr, btr_ms, sb.ToString(), "C_REFERENCIAS",
                                        basePoint, insertPoint, H_TEXTO1 * scaleFactor, 256, 0);
                                    // Commit happens only on this path. Cancelling the point
                                    // prompt, a failed check or an exception leaves the
                                    // transaction uncommitted, so nothing is drawn.
                                    tr.Commit();
                                }                                
                            }
                        } else {
                            Common.ShowAlerts(msgs.ToString(), "Error al etiquetar Unidad PH.");
                        }
                    } catch (System.Exception ex) {
                        // Any exception inside the transaction is only written to the command
                        // line; the transaction is then disposed without commit.
                        doc.Editor.WriteMessage("\nError: {0}", ex.Message);
                    }
                }
            }
        }


        /// <summary>
        /// Collects polygons per building level and for the four complementary-area layers. Names
        /// come from NombreCapaPC for basements -sotanos..-1 and floors 1..pisos, skipping 0, then
        /// the AMC layers. For example, sotanos=2 and pisos=3 give levels -2, -1, 1, 2, 3 followed
        /// by the four AMC names. All layers are read in one transaction, and only layers that end
        /// up with at least one entity are returned.
        /// </summary>
        List<CapaDibujo> getCapasAreasComplementarias(int sotanos, int pisos, System.Text.StringBuilder mensajes) {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            List<string> layernames = new List<string>();
            List<CapaDibujo> capasDibujo = new List<CapaDibujo>();
            int semisotano1 = sotanos * -1;
            for (int i = semisotano1; i < 0; i++)
                layernames.Add(CapaDibujo.NombreCapaPC(i));
            for (int i = 1; i <= pisos; i++)
                layernames.Add(CapaDibujo.NombreCapaPC(i));
            var areasComplems = new List<string> { "AMC_SOTANO", "AMC_SEMISOTANO", "AMC_ZOCALO", "AMC_TORRE" };
            foreach (var areaComplem in areasComplems)
                layernames.Add(areaComplem);

            using (Transaction tr = doc.TransactionManager.StartTransaction()) {
                foreach (string layername in layernames) {
                    // Reuses the layer description from getCapaDibujoFromLayerName when one
                    // exists; otherwise a bare CapaDibujo named after the layer is used.
                    var capaDibujo = getCapaDibujoFromLayerName(tr, layername, mensajes);
                    if (capaDibujo == null)
                        capaDibujo = new CapaDibujo(layername);
                    var filtertype = AcFiltros.getFiltroPoligonos(layername);
                    SelectionFilter sf = new SelectionFilter(filtertype.ToArray());
                    PromptSelectionResult pselres = doc.Editor.SelectAll(sf);
                    if (pselres.Status == PromptStatus.OK) {
                        foreach (SelectedObject selobj in pselres.Value) {
                            Entity e = tr.GetObject(selobj.ObjectId, OpenMode.ForRead) as Entity;
                            // Unlike the lot and PH helpers, entities here are not passed through
                            // VerificarPoligono before conversion.
                            var entidad = Utility.EntidadFromEntity(e);
                            if (entidad != null) {
                                PoligonoVacio poli_vacio = AcXRecord.GetPoligonoVacio(tr, e);
                                if (poli_vacio == PoligonoVacio.Vacio)
                                    entidad.IsNegative = true;
                                // Only level polygons carry the TipoAreaComplem attribute, stored
                                // as the enum's integer text. Polygons on the AMC layers are
                                // already typed by their layer.
                                if (!areasComplems.Contains(layername)) {
                                    var areaComplem = AdminTerritorial.GetAreaComplementaria(tr, e);
                                    entidad.SetAttribute("TipoAreaComplem", ((int)areaComplem).ToString());
                                }
                                capaDibujo.Entidades.Add(entidad);
                            } else  {
                                mensajes.AppendLine("No se pudo convertir la entidad '" + e.GetType().Name + "' en la capa '" + e.Layer + "'.");
                            }
                        }
                    }
                    if(capaDibujo.Entidades != null && capaDibujo.Entidades.Count > 0)
                        capasDibujo.Add(capaDibujo);
                }
            }
            return capasDibujo;
        }

        /// <summary>
        /// Command that prepares land-use (LUSU) parameters. It needs InitParams, a registration
        /// type of at least Edificaciones, and a restored record. Surfaces are computed from the
        /// drawing, stored values and a cartilla are added, and the form is shown. Only when the
        /// user confirms are the parameters, and possibly the cartilla, saved back to the record.
        /// </summary>
        [CommandMethod("c_lusuparams")]
        public void CmdParametrosLUSU() {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            InitParams initparams = GetInitObject();
            if (initparams == null) {
                doc.Editor.WriteMessage("\nParametros iniciales no estan definidos.");
                return;
            }
            // The check relies on the numeric order of TipoRegistroPredio: every value declared
            // before Edificaciones is refused.
            if (initparams.TipoRegistro < TipoRegistroPredio.Edificaciones) {
                doc.Editor.WriteMessage("\nCalcular Relacion de superficies no esta permitido en tipo de registro " + Utility.GetEnumDescription(initparams.TipoRegistro) + ".");
                return;
            }
            int sotanos = initparams.NumeroSotanos;
            int pisos = initparams.NumeroPisos;
            System.Text.StringBuilder mensajes = new StringBuilder();
            PredioCatastro PredioCatastro = RestorePredioCatastro();
            if (PredioCatastro == null) {
                doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
                return;
            }

            List<ItemNivelPC> itemsNivelPC = AdminTerritorial.CalcularRelacionSuperficiesAME(0, sotanos, pisos, true, mensajes);
            LUSUParams paramsLUSU = new LUSUParams();
            paramsLUSU.AreaLoteEdificable = getSuperficieLote(mensajes);
            double anchovia;
            // AnchoVia is set only when the ANCHO_VIA_CATASTRO attribute parses as a number;
            // otherwise it keeps the default from LUSUParams.
            if (Utility.GetDoble(PredioCatastro.GetAttribute("ANCHO_VIA_CATASTRO"), out anchovia))
                paramsLUSU.AnchoVia = anchovia;
            paramsLUSU.AreaMaxEdificada = ItemNivelPC.GetSuperficieAME(itemsNivelPC);
            paramsLUSU.AreaTotalConstruida = ItemNivelPC.GetAreaTotalConstruida(itemsNivelPC);
            // Facade height is filled with the floor count from InitParams, not with a measured
            // length.
            paramsLUSU.AlturaMaxFachada = initparams.NumeroPisos;
            paramsLUSU.FrenteLote = PredioCatastro.Frente;
            foreach (var itemnivelpc in itemsNivelPC)
                paramsLUSU.AddItem(itemnivelpc);
            int numerelementos;
            // The element counts are discarded. A missing AMC layer adds a message and contributes
            // 0.
            paramsLUSU.AMCTorre = getSuperficiePoligonosLayer("AMC_TORRE", mensajes, out numerelementos);
            paramsLUSU.AMCZocalo = getSuperficiePoligonosLayer("AMC_ZOCALO", mensajes, out numerelementos);
            paramsLUSU.AMCSemisotano = getSuperficiePoligonosLayer("AMC_SEMISOTANO", mensajes, out numerelementos);
            paramsLUSU.AMCSotano = getSuperficiePoligonosLayer("AMC_SOTANO", mensajes, out numerelementos);
            // Messages from the lot, level and AMC steps are printed together, once, before the
            // form opens.
            if (mensajes.Length > 0) {
                doc.Editor.WriteMessage("\n" + mensajes.ToString());
            }
            paramsLUSU.AreaMinVerde = ItemNivelPC.GetSuperficieVerde(itemsNivelPC);
            paramsLUSU.SupVoladizoVia = ItemNivelPC.GetSuperficieVoladizo(itemsNivelPC);
            // Configured URLs take precedence and the built-in ones are used only when
            // getConfigValue returns null; each key is read twice.
            string UrlMapaLUSU = getConfigValue("UrlMapaLUSU") != null ? getConfigValue("UrlMapaLUSU") :
                @"http://gis.municipality.example/sit/LUSU/MapaLUSU.html";
            string UrlCartillaLUSUPdf = getConfigValue("UrlCartillaLUSUPdf") != null ? getConfigValue("UrlCartillaLUSUPdf") :
                @"http://gis.municipality.example/SitUtil/LusuCartillas.jsp";
            string UrlCartillaLUSUXml = getConfigValue("UrlCartillaLUSUXml") != null ? getConfigValue("UrlCartillaLUSUXml") :
                @"http://gis.municipality.example/SitUtil/LusuCartillaXml.jsp";
            // The cadastral code is appended to the map URL only when district, block and parcel
            // are all positive, with its parts joined without a separator.
            if (PredioCatastro.CodigoCatastral != null && PredioCatastro.CodigoCatastral.Distrito > 0 &&
                PredioCatastro.CodigoCatastral.Manzana > 0 && PredioCatastro.CodigoCatastral.Predio > 0) {
                var codcat = PredioCatastro.CodigoCatastral.ToArrayString();
                UrlMapaLUSU += "?codcat=" + String.Join("", codcat);
            }

            FrmParamsLUSU frmparams = new FrmParamsLUSU();
            frmparams.ClickButtonAux += Frm_ClickButtonAux;

            frmparams.UrlCartillaPDF = UrlCartillaLUSUPdf;
            frmparams.UrlMapaLUSU = UrlMapaLUSU;
            Dictionary<string, double> superficiesLote = new Dictionary<string, double>();
            // The survey and usable surfaces are always offered. Corrected and deed surfaces are
            // added only when they have values.
            superficiesLote.Add("Sup. Seg. Levantamiento", PredioCatastro.SuperficieLevantamiento);
            if (PredioCatastro.SuperficieLevCorregida != null)
                superficiesLote.Add("Sup. Lev. Corregida", PredioCatastro.SuperficieLevCorregida.Value);
            superficiesLote.Add("Sup. Util", PredioCatastro.SuperficieUtil);
            if (PredioCatastro.SuperficieUtilCorregida != null)
                superficiesLote.Add("Sup. Util Corregida", PredioCatastro.SuperficieUtilCorregida.Value);
            if (PredioCatastro.SuperficieTestimonio != null)
                superficiesLote.Add("Sup. Seg. Testimonio", PredioCatastro.SuperficieTestimonio.Value);
            frmparams.SetSuperficiesLote(superficiesLote);
            // When the record already holds parameters they are shown, and the freshly computed
            // ones are passed separately as InitLUSUParams. Otherwise the computed ones are shown
            // directly.
            if (PredioCatastro.ParametrosLUSU != null) {
                frmparams.SetParametrosLUSU(PredioCatastro.ParametrosLUSU);
                frmparams.InitLUSUParams = paramsLUSU;
            } else {
                frmparams.SetParametrosLUSU(paramsLUSU);
            }
            bool newcartilla = false;
            // A cartilla already stored in the record is reused. Otherwise, if the record has a
            // PATRON_ASENTAMIENTO attribute, the cartilla is downloaded as XML using that value as
            // the query parameter.
            if (PredioCatastro.CartillaLUSU != null) {
                frmparams.CartillaLUSU = PredioCatastro.CartillaLUSU;
            } else if (PredioCatastro.CartillaLUSU == null && PredioCatastro.GetAttribute("PATRON_ASENTAMIENTO") != null) {
                try {
                    string UrlCartillaLUSU = UrlCartillaLUSUXml + "?cartilla=" + PredioCatastro.GetAttribute("PATRON_ASENTAMIENTO");
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(UrlCartillaLUSU);
                    using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    // ImportarCartilla writes its problems to sb. On a null result or an exception
                    // the details go to Console rather than the editor, and the form opens without
                    // a cartilla.
                    LUSUCartilla cartillaLusu = LUSUCartilla.ImportarCartilla(response.GetResponseStream(), sb);
                    if (cartillaLusu != null) {
                        frmparams.CartillaLUSU = cartillaLusu;
                        // Marks a downloaded cartilla so it is saved on OK even if the user never
                        // changes it in the form.
                        newcartilla = true;
                    } else {
                        Console.WriteLine(sb.ToString());
                    }

                } catch (System.Exception ex) {
                    Console.WriteLine(ex.Message);
                }
            }
            // Modal dialog; if it is closed with anything other than OK, the computed values and
            // any downloaded cartilla are discarded.
            DialogResult resform = frmparams.ShowDialog();
            if (resform == DialogResult.OK) {
                LUSUParams parametersLUSU = frmparams.GetLUSUParamsObject();
                PredioCatastro.ParametrosLUSU = parametersLUSU;
                // The record's cartilla is replaced only when the form reports a change or a new
                // download happened, and never with null.
                if ((frmparams.CartillaCambiada || newcartilla) && frmparams.CartillaLUSU != null)
                    PredioCatastro.CartillaLUSU = frmparams.CartillaLUSU;
                // Persists the updated record, with its new parameters and possibly a new
                // cartilla, so later commands that call RestorePredioCatastro see it.
                StorePredioCatastro(PredioCatastro);
            }
        }
    }
}
