/*
 * Draws NetTopologySuite polygons into an AutoCAD block as closed polylines and manages the
 * per-level drawing layers. The c_nivel command reads the initial parameters and the current
 * layer, clamps a default level into the allowed range, and prompts for a level or keyword. It
 * then turns layer groups on or off and makes a level layer current. Most helpers open their own
 * transaction on the active document's database and commit only when a layer record was changed.
 * The other commands create the complementary (PC and AMC), observation and 3D terrain layers when
 * they are missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

#region You must include all of these namespaces to run the code above
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using BRIVINO.Catastro.Geometria;
using BRIVINO.Catastro.Datos;
using IGeometry = NetTopologySuite.Geometries.Geometry;
using IPolygon = NetTopologySuite.Geometries.Polygon;
using ILinearRing = NetTopologySuite.Geometries.LinearRing;
using IGeometryCollection = NetTopologySuite.Geometries.GeometryCollection;
using IMultiPolygon = NetTopologySuite.Geometries.MultiPolygon;
using NetTopologySuite.Geometries;
using Autodesk.AutoCAD.GraphicsInterface;
#endregion

namespace BRIVINO.Catastro.Formulario
{
    public sealed partial class AcadCmds : IExtensionApplication
    {

        /// <summary>
        /// Draws a Polygon as one closed polyline for its exterior ring plus one per hole, with
        /// each hole also tagged with xdata. A MultiPolygon is drawn by recursing into each member.
        /// Any other geometry type draws nothing. Entities are appended to btr and registered with
        /// trans, so they persist only if the caller commits that transaction.
        /// </summary>
        private void drawIGeometry2(Transaction trans, BlockTableRecord btr, IGeometry geom, string slayer)
        {
            // A null or empty geometry produces no entities.
            if (geom != null && !geom.IsEmpty)
            {
                // Dispatch is on the type name string reported by NTS rather than on the CLR type.
                if (geom.GeometryType == "Polygon")
                {
                    var poly = geom as IPolygon;

                    List<Point2d> pts;

                    pts = NTSGeom.IGeometryToCoordinates(poly.ExteriorRing);

                    //para arc>-g las coordenadas son cerradas
                    //Si la lwpolilínea es cerrada, la última coordenada será igual a la primera.

                    // la coordenada inicial es la final tambien, en autocad no es necesario repetirlo al final
                    int maxidx = pts.Count;
                    // NTS rings repeat the first coordinate at the end, so the copy is dropped.
                    // For example, a square ring of 5 coordinates becomes 4 polyline vertices.
                    if (pts[0].IsEqualTo(pts[maxidx - 1]))
                        pts.RemoveAt(maxidx - 1); // remove the duplicate last point


                    if (pts != null && pts.Count > 0)
                    {
                        // The same true argument is used for both the exterior and the holes, so
                        // both are built the same way from the de-duplicated points.
                        var pline = Utility.MakePolyline(pts, true);
                        pline.SetDatabaseDefaults();
                        pline.Layer = slayer;
                        // ACI index 256 means ByLayer, so the colour follows slayer.
                        pline.ColorIndex = 256;
                        // The entity must be appended to the block before it is registered with
                        // the transaction, so that committing or aborting covers it.
                        btr.AppendEntity(pline);
                        trans.AddNewlyCreatedDBObject(pline, true);
                    }

                    // Holes go on the same layer as the exterior outline; only the xdata below
                    // distinguishes them.
                    if (poly.Holes != null)
                    {
                        foreach (ILinearRing hole in poly.Holes)
                        {
                            pts = NTSGeom.IGeometryToCoordinates(hole);
                            // la coordenada inicial es la final tambien, en autocad no es necesario repetirlo al final
                            int holeidx = pts.Count;
                            if (pts[0].IsEqualTo(pts[holeidx - 1]))
                                pts.RemoveAt(holeidx - 1); // remove the duplicate last point

                            if (pts != null && pts.Count > 0)
                            {
                                var pline = Utility.MakePolyline(pts, true);
                                pline.SetDatabaseDefaults();
                                pline.Layer = slayer;
                                pline.ColorIndex = 256;
                                btr.AppendEntity(pline);
                                trans.AddNewlyCreatedDBObject(pline, true);

                                // The xdata is written after the polyline has been added to the
                                // database. A new polyline is already open for write, so it is
                                // upgraded only if it is not. This xdata is what tells a hole
                                // apart from an exterior outline on the same layer.
                                if (!pline.IsWriteEnabled) pline.UpgradeOpen();
                                AcXRecord.AddXDataPoligonoVacio(trans, pline, PoligonoVacio.PatioOCorral);

                                
                            }
                        }
                    }

                }

                else if (geom.GeometryType == "MultiPolygon")
                {
                    var multipoly = geom as IMultiPolygon;
                    // Each member polygon goes back through this method, so its holes receive the
                    // same xdata as a single polygon's holes.
                    foreach (IGeometry _g in (multipoly as IGeometryCollection).Geometries)
                    {
                        // Empty members are skipped, so no entity is made for them.
                        if (_g.IsEmpty)
                        {
                            continue;
                        }
                        IPolygon g = _g as IPolygon;
                        drawIGeometry2(trans, btr, g, slayer);
                    }
                }
            }
        }


        /// <summary>
        /// This overload only reads data. Its transaction is never committed, and disposing it
        /// aborts without side effects.
        /// </summary>
        private Dictionary<string, string> getLayerAlias(int nsotanos, int npisos)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = doc.Database;
            Dictionary<string, string> aliases = null;
            using (Transaction acTrans = doc.TransactionManager.StartTransaction())
            {
                aliases = getLayerAlias(acTrans, acCurDb, nsotanos, npisos);
            }
            return aliases;
        }

        /// <summary>
        /// Maps each level layer name to a display alias. Keys are built by CapaDibujo.NombreCapa
        /// for basements -nsotanos..-1, then floors 1..npisos; level 0 is not included. For
        /// example, nsotanos=2 and npisos=3 give five keys for levels -2, -1, 1, 2 and 3. Zero or
        /// negative counts add no keys. Add throws if two levels produce the same name.
        /// </summary>
        private Dictionary<string, string> getLayerAlias(Transaction trans, Database acDb, int nsotanos, int npisos)
        {
            Dictionary<string, string> aliases = new Dictionary<string, string>();
            string layername;

            // Counting down from nsotanos and negating inserts the deepest basement first. For
            // example, i=2 gives level -2, then i=1 gives level -1.
            for (int i = nsotanos; i > 0; i--)
            {
                layername = CapaDibujo.NombreCapa((int)(i * -1));
                aliases.Add(layername, layername);
            }

            for (int i = 1; i <= npisos; i++)
            {
                layername = CapaDibujo.NombreCapa(i);
                aliases.Add(layername, layername);
            }

            LayerTable acLyrTbl = trans.GetObject(acDb.LayerTableId, OpenMode.ForRead) as LayerTable;

            foreach (ObjectId acObjId in acLyrTbl)
            {
                LayerTableRecord acLyrTblRec = trans.GetObject(acObjId, OpenMode.ForRead) as LayerTableRecord;
                layername = acLyrTblRec.Name;
                // The dictionary uses the default case-sensitive comparer, so only a layer whose
                // stored name matches the key exactly gets an alias.
                if (aliases.ContainsKey(layername))
                {
                    // The alias is the layer's Description trimmed. A null or blank description
                    // leaves the layer name as its own alias.
                    string alias = (acLyrTblRec.Description ?? String.Empty);
                    alias = alias.Trim();
                    aliases[layername] = alias != String.Empty ? alias : layername;
                }
            }
            return aliases;
        }

        [CommandMethod("c_nivel")]
        public void ActivarNivel()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor oEditor = acDoc.Editor;
            Database acCurDb = acDoc.Database;

            // A null result means the initial parameters were never set, and the command stops.
            InitParams initp = GetInitObject();

            if (initp == null)
            {
                oEditor.WriteMessage("\nPrimero debe definir los parametros iniciales.");
                return;
            }

            if (initp.TipoRegistro == TipoRegistroPredio.Undefined)
            {
                oEditor.WriteMessage("\nNo esta definido el tipo de registro."); return;
            }

            // If the registry type does not require levels, both limits become 0. Only level 0 can
            // then be chosen, and the command continues after the warning.
            bool reqnive = PredioCatastro.RequiereNiveles(initp.TipoRegistro);

            // Example: NumeroPisos=4 and NumeroSotanos=2 give an allowed range of -2..4.
            int nMaxNivelActual = reqnive ? initp.NumeroPisos : 0;
            int nMinNivelActual = reqnive ? initp.NumeroSotanos * -1 : 0;

            if (!reqnive)
            {
                oEditor.WriteMessage("\nAdvertencia: En '{0}' no esta permitido crear niveles o pisos.",Utility.GetEnumDescription(initp.TipoRegistro));
            }

            int nnivel;
            GrupoNiveles gnivel;
            // On success the current layer's level and group are shown. Either way, the values
            // placed in nnivel and gnivel are used below as the default and the group.
            if (GetNivelYGrupoActual(out nnivel, out gnivel))
            {
                oEditor.WriteMessage("\nNivel Actual {0}, grupo Actual {1}", nnivel, Utility.GetEnumDescription(gnivel));
            }

            // Clamps the default into the prompt limits, for example 7 becomes 4 with a maximum of
            // 4, and -5 becomes -2 with a minimum of -2. This is needed because GetInteger
            // enforces the limits on input.
            nnivel = nnivel > nMaxNivelActual ? nMaxNivelActual : nnivel;
            nnivel = nnivel < nMinNivelActual ? nMinNivelActual : nnivel;

            PromptIntegerOptions pOptNiveles = new PromptIntegerOptions("\nDigite número de Nivel o ");
            // Negative input must be allowed so that basement levels can be typed.
            pOptNiveles.AllowNegative = true;
            pOptNiveles.DefaultValue = nnivel;
            pOptNiveles.UpperLimit = nMaxNivelActual;
            pOptNiveles.LowerLimit = nMinNivelActual;
            pOptNiveles.Keywords.Add("Todo");
            pOptNiveles.Keywords.Add("Ninguno");
            pOptNiveles.Keywords.Add("Lote");
            pOptNiveles.Keywords.Add("Arriba");
            pOptNiveles.Keywords.Add("Debajo");
            pOptNiveles.UseDefaultValue = true;
            pOptNiveles.AppendKeywordsToMessage = true;

            // Typing a keyword gives status Keyword. A number gives OK with Value. Cancel and any
            // other status fall through the switch and do nothing.
            PromptIntegerResult ID1result = oEditor.GetInteger(pOptNiveles);


            switch (ID1result.Status)
            {
                case PromptStatus.Keyword:
                    switch (ID1result.StringResult)
                    {
                        case "Todo":
                            List<string> capasEesp = new List<string>() { "AMC_SOTANO", "AMC_SEMISOTANO", "AMC_TORRE", "AMC_ZOCALO" };
                            ApagarCapas(false, GrupoNiveles.Todos, true, capasEesp);
                            break;
                        // Ninguno turns the same set of layers off.
                        case "Ninguno":
                            List<string> capasEesp2 = new List<string>() { "AMC_SOTANO", "AMC_SEMISOTANO", "AMC_TORRE", "AMC_ZOCALO" };
                            ApagarCapas(true, GrupoNiveles.Todos, true, capasEesp2);
                            break;
                        // Lote activates level 0 within the current group.
                        case "Lote":
                            ActivarCapaNivel(0, gnivel);
                            break;
                        // Arriba and Debajo step one level from the clamped current level. For
                        // example, with nnivel=4 and a maximum of 4, only the limit message is
                        // printed.
                        case "Arriba":
                            if (nnivel < nMaxNivelActual)
                                ActivarCapaNivel(nnivel + 1, gnivel);
                            else
                                oEditor.WriteMessage("\nSe alcanso el número máximo de niveles '{0}'", nMaxNivelActual);
                            break;
                        case "Debajo":
                            if (nnivel > nMinNivelActual)
                                ActivarCapaNivel(nnivel - 1, gnivel);
                            else
                                oEditor.WriteMessage("\nSe alcanso el número minimo de niveles '{0}'", nMinNivelActual);
                            break;
                            
                    }
                    break;
                case PromptStatus.OK:
                    // The value is already within LowerLimit..UpperLimit because the prompt
                    // rejects anything outside them.
                    ActivarCapaNivel(ID1result.Value, gnivel);
                    break;
            }

        }

        /// <summary>
        /// Derives the level number from the current layer's name through CapaDibujo.NivelCapa. The
        /// transaction is only used for reading.
        /// </summary>
        private int GetNivelActual()
        {
            int nivel = 0;
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                LayerTableRecord ltr = acTrans.GetObject(acCurDb.Clayer, OpenMode.ForRead) as LayerTableRecord;
                nivel = CapaDibujo.NivelCapa(ltr.Name);
            }
            return nivel;
        }

        /// <summary>
        /// Returns whatever CapaDibujo.GetGrupoYNivelCapa reports for the current layer's name,
        /// along with the level and group it produced.
        /// </summary>
        private bool GetNivelYGrupoActual(out int nivel, out GrupoNiveles grupo)
        {
            nivel = 0;
            grupo = GrupoNiveles.None;
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            bool result = false;

            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                LayerTableRecord ltr = acTrans.GetObject(acCurDb.Clayer, OpenMode.ForRead) as LayerTableRecord;
                result = CapaDibujo.GetGrupoYNivelCapa(ltr.Name, out nivel, out grupo);
            }
            return result;

        }

        /// <summary>
        /// Turns off each layer named in capas when apagar is true, and turns it on otherwise.
        /// Names are matched case-insensitively by upper-casing both sides.
        /// </summary>
        private void ApagarCapas(bool apagar, List<string> capas)
        {

            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                bool uncommit = false;
                LayerTable acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForRead) as LayerTable;

                foreach (ObjectId acObjId in acLyrTbl)
                {

                    LayerTableRecord acLyrTblRec = acTrans.GetObject(acObjId, OpenMode.ForRead) as LayerTableRecord;

                    string layername = acLyrTblRec.Name.ToUpper();

                    foreach (string capa in capas)
                    {
                        if (capa.ToUpper() == layername)
                        {
                            acLyrTblRec.UpgradeOpen();
                            acLyrTblRec.IsOff = apagar;
                            uncommit = true;
                        }
                    }
                }
                // The transaction is committed only when a layer was changed. Otherwise it is
                // disposed, which aborts it.
                if (uncommit)
                {
                    acTrans.Commit();
                }

            }
        }

        /// <summary>
        /// For every GrupoNiveles value whose bits all lie within gniveles, tests the upper-cased
        /// layer name against the regex returned by CapaDibujo.FiltroRE(grupo, parcial). Matching
        /// layers are switched off or on according to apagar. Layers named in capasAdicionales are
        /// switched the same way.
        /// </summary>
        private void ApagarCapas(bool apagar, GrupoNiveles gniveles,bool parcial,List<string> capasAdicionales)
        {
            var grupos = Utility.EnumToList<GrupoNiveles>();

            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                bool uncommit = false;
                LayerTable acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForRead) as LayerTable;

                foreach (ObjectId acObjId in acLyrTbl)
                {
                    LayerTableRecord acLyrTblRec = acTrans.GetObject(acObjId, OpenMode.ForRead) as LayerTableRecord;

                    string layername = acLyrTblRec.Name.ToUpper();
                    foreach (GrupoNiveles grupo in grupos)
                    {
                        // A value passes when all of its bits are inside the mask. For example,
                        // with CurvaNivel|Suelo|Rampa, each of those three flags passes, as does
                        // any value made only of them.
                        if ((grupo & gniveles) == grupo)
                        {
                            string restr = CapaDibujo.FiltroRE(grupo, parcial);

                            // This writes the pattern to the process console, not to the AutoCAD
                            // command line.
                            System.Console.WriteLine(restr);

                            // A null pattern means that group has no filter and is skipped.
                            if (restr != null)
                            {
                                if (System.Text.RegularExpressions.Regex.IsMatch(layername, restr))
                                {
                                    // A layer can match several groups (and the enum's aliases
                                    // list a group more than once), so it is upgraded only once.
                                    if (!acLyrTblRec.IsWriteEnabled) acLyrTblRec.UpgradeOpen();
                                    acLyrTblRec.IsOff = apagar;
                                    uncommit = true;
                                }
                            }
                        }
                    }
                      
                    // List.Contains is case-sensitive, so extra names must be given in upper case
                    // to match the upper-cased layer name.
                    if (capasAdicionales != null && capasAdicionales.Contains(layername))
                    {
                        if (!acLyrTblRec.IsWriteEnabled) acLyrTblRec.UpgradeOpen();
                        acLyrTblRec.IsOff = apagar;
                        uncommit = true;
                    }
                }
                if (uncommit)
                    acTrans.Commit();
            }
        }

        /// <summary>
        /// Each ApagarCapas call first runs and commits in its own transaction: Lote layers are
        /// turned on, and contour, soil and ramp layers are turned off. The level layer is created
        /// if it is missing. Then the level layer, its PC layer and the _X variants of both are
        /// turned on where they exist and are not frozen. The level layer becomes current only if
        /// it exists or was just created successfully.
        /// </summary>
        private void ActivarCapaNivel(int nivel, GrupoNiveles grupo)
        {
            // re activar capa de nivel 0 al cambiar de grupo de niveles
            ApagarCapas(false, GrupoNiveles.Lote, true, null);
            ApagarCapas(true, (GrupoNiveles.CurvaNivel | GrupoNiveles.Suelo | GrupoNiveles.Rampa), true, null);
            Document dac = Application.DocumentManager.MdiActiveDocument;
            string layernameToActivate = null;
            string msg = string.Empty;
            string msg2;
            string layerName = CapaDibujo.NombreCapa(nivel);
            string layerPCName = CapaDibujo.NombreCapaPC(nivel);

            string layerXName = layerName + "_X";
            string layerPCXName = layerPCName + "_X";

            if (CheckExistLayer(layerName))
            {
                layernameToActivate = layerName;
            }
            else
            {
                // If creation fails, layernameToActivate stays null, so the current layer is not
                // changed below. The creation message is still reported.
                if (CreateLayer(nivel, out msg2)) layernameToActivate = layerName;
                msg += (msg2 ?? string.Empty);
            }

            Database acCurDb = dac.Database;

            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                bool uncommit = false;

                string[] layers = { layerName, layerPCName, layerXName, layerPCXName };

                LayerTable acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForRead) as LayerTable;

                foreach (string layername in layers)
                {
                    // Empty names, such as a PC name that comes back empty, are skipped.
                    if (String.IsNullOrEmpty(layername))
                    {
                        continue;
                    }

                    if (acLyrTbl.Has(layername))
                    {
                        LayerTableRecord acLyrTblRec = acTrans.GetObject(acLyrTbl[layername], OpenMode.ForRead) as LayerTableRecord;

                        // Frozen layers are neither turned on nor made current; they are only
                        // reported in the message.
                        if (!acLyrTblRec.IsFrozen)
                        {
                            acLyrTblRec.UpgradeOpen();
                            acLyrTblRec.IsOff = false;

                            if (layername == layernameToActivate)
                            {
                                // Only the level layer itself is made current. The PC and _X
                                // layers are just turned on.
                                acCurDb.Clayer = acLyrTbl[layername];
                                msg += string.Format("\nCapa Nivel Actual: \"{0}\"", layername);
                            }
                            uncommit = true;
                        }
                        else
                        {
                            msg += string.Format("\nLa capa \"{0}\" esta congelada.", layername);
                        }

                    }
                }

                if (uncommit)
                    acTrans.Commit();

                // The accumulated messages are written after the commit, including any that came
                // from layer creation.
                if (!String.IsNullOrEmpty(msg))
                {
                    dac.Editor.WriteMessage(msg);
                }
            }
        }

        /// <summary>
        /// Turns off every layer whose name ends in an underscore, three digits, any number of the
        /// letter w, and then _X, ignoring case. For example, a name ending in _001_X matches.
        /// </summary>
        private void ActivarCapaNivelX(int nivel)
        {
            string msg = string.Empty;
            string regKey = "_\\d{" + 3 + "}(w)*_X$";

            Document dac = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = dac.Database;

            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                bool uncommit = false;

                LayerTable acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForRead) as LayerTable;

                foreach (ObjectId acObjId in acLyrTbl)
                {

                    LayerTableRecord acLyrTblRec = acTrans.GetObject(acObjId, OpenMode.ForRead) as LayerTableRecord;

                    string layername = acLyrTblRec.Name;


                    if (System.Text.RegularExpressions.Regex.IsMatch(layername, regKey, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    {
                        acLyrTblRec.UpgradeOpen();
                        acLyrTblRec.IsOff = true;
                        uncommit = true;
                    }
                }
                if (uncommit)
                    acTrans.Commit();


                if (!String.IsNullOrEmpty(msg))
                {
                    dac.Editor.WriteMessage(msg);
                }
            }
        }

        /// <summary>
        /// Creates the layer with the given ACI colour only if it is missing. Any message from the
        /// creation is discarded.
        /// </summary>
        private void CheckAndCreateLayer(string nombrecapa, short indicecolor)
        {
            if (!CheckExistLayer(nombrecapa))
            {
                string _;
                CreateLayer(nombrecapa, null, Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, indicecolor), out _);
            }
        }
        
        /// <summary>
        /// Opens its own read-only transaction on the active document and only checks whether the
        /// layer table has the name.
        /// </summary>
        private bool CheckExistLayer(string layername)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            bool result = false;
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                LayerTable acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForRead) as LayerTable;
                result = acLyrTbl.Has(layername);
            }
            return result;
        }

        /// <summary>
        /// Uses the caller's transaction but reads the active document's layer table, so trans must
        /// belong to that database.
        /// </summary>
        private bool CheckExistLayer(Transaction trans, string layername)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            bool result = false;

            LayerTable acLyrTbl = trans.GetObject(acCurDb.LayerTableId, OpenMode.ForRead) as LayerTable;
            result = acLyrTbl.Has(layername);

            return result;
        }

        /// <summary>
        /// Works only when the registry type is PropiedadUnifamiliar. It creates PC layers for
        /// floors 1..NumeroPisos and basements -1..-NumeroSotanos, then the AMC layers. All
        /// creation messages are collected and printed once. Level 0 gets no PC layer.
        /// </summary>
        [CommandMethod("c_crearcapascomplem")]
        public void cmdCrearComplementariasPC()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            InitParams initp = GetInitObject();
            if (initp == null)
            {
                doc.Editor.WriteMessage("\nParametros iniciales no estan definidos.");
                return;
            }
           if (initp.TipoRegistro != TipoRegistroPredio.PropiedadUnifamiliar)
            {
                doc.Editor.WriteMessage("\nCapas complementarias no esta permitido en tipo de registro " + Utility.GetEnumDescription(initp.TipoRegistro) + ".");
                return;
            }

            string msg = "";

            // The earlier return already rules out other types, so in practice this branch depends
            // only on RequiereNiveles for PropiedadUnifamiliar.
            if (PredioCatastro.RequiereNiveles(initp.TipoRegistro) && initp.TipoRegistro == TipoRegistroPredio.PropiedadUnifamiliar)
            {

                string msg2;
                for (int i = 1; i <= initp.NumeroPisos; i++)
                {
                    CreateLayerPC(i, out msg2);
                    if (!string.IsNullOrEmpty(msg2))
                        msg += msg2;
                }
                for (int i = 1; i <= initp.NumeroSotanos; i++)
                {
                    CreateLayerPC(i * -1, out msg2);
                    if (!string.IsNullOrEmpty(msg2))
                        msg += msg2;
                }

                StringBuilder sbMensajes = new StringBuilder();
                // Adds a line to sbMensajes for each AMC layer whose creation returned a message.
                crearCapasAMC(sbMensajes);

                if (!string.IsNullOrWhiteSpace(sbMensajes.ToString())) msg += sbMensajes.ToString();

            }
            else
            {
                Utility.Editor.WriteMessage("Las capas PC solo pueden crearse en el tipo de registro PROPIEDAD UNIFAMILIAR");
            }

            if (msg != "")
                Utility.Editor.WriteMessage(msg);
        }

        /// <summary>
        /// Crea las capas de A.M.C. si es que no existen
        /// </summary>
        /// <param name="sbMensajes"></param>
        private void crearCapasAMC(StringBuilder sbMensajes)
        {
            // Fixed ACI colour for each AMC layer, used only when that layer has to be created.
            Dictionary<string, int> colores = new Dictionary<string, int>()
            {
                {"AMC_TORRE", 124},
                {"AMC_ZOCALO", 122},
                {"AMC_SEMISOTANO", 113},
                {"AMC_SOTANO", 111}
            };

            string msg;

            foreach (KeyValuePair<string, int> kvp in colores)
            {
                // Existing AMC layers are left untouched, including their colour.
                if (!CheckExistLayer(kvp.Key))
                {
                    var color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, (short)kvp.Value);
                    CreateLayer(kvp.Key, null, color, out msg);
                    // A null sbMensajes is allowed; the messages are then dropped.
                    if (!string.IsNullOrEmpty(msg) && sbMensajes != null) sbMensajes.AppendLine(msg);
                }
            }
        }

        /// <summary>
        /// Creates TEMP_OBSERVACIONES with ACI colour 241 if it is missing. The initial parameters
        /// are only checked for existence.
        /// </summary>
        [CommandMethod("c_crearcapaobserv")]
        public void cmdCrearCapaObservaciones()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            InitParams initp = GetInitObject();
            if (initp == null)
            {
                doc.Editor.WriteMessage("\nParametros iniciales no estan definidos.");
                return;
            }
            string msg = "";

            // crear capa
            if (!CheckExistLayer("TEMP_OBSERVACIONES"))
            {
                string msg2;
                Autodesk.AutoCAD.Colors.Color color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 241);
                CreateLayer("TEMP_OBSERVACIONES", null, color, out msg2);
                if (!string.IsNullOrEmpty(msg2))
                    msg += msg2;
            }

            if (msg != "")
                Utility.Editor.WriteMessage(msg);


        }
        /// <summary>
        /// Creates TERRENO_3D with ACI colour 43 if it is missing. Like the observation command, it
        /// requires the initial parameters to be defined first.
        /// </summary>
        [CommandMethod("c_crearcapaterreno3d")]
        public void cmdCrearCapaTerreno3d()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            InitParams initp = GetInitObject();
            if (initp == null)
            {
                doc.Editor.WriteMessage("\nParametros iniciales no estan definidos.");
                return;
            }
            string msg = "";

            // crear capa
            if (!CheckExistLayer("TERRENO_3D"))
            {
                string msg2;
                Autodesk.AutoCAD.Colors.Color color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 43);
                CreateLayer("TERRENO_3D", null, color, out msg2);
                if (!string.IsNullOrEmpty(msg2))
                    msg += msg2;
            }

            if (msg != "")
                Utility.Editor.WriteMessage(msg);


        }
    }
}
