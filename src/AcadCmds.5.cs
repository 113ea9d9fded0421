/*
 * Adds AutoCAD commands that move cadastral geometry between the drawing and outside sources. The
 * export command writes the current parcel's outlines to a KML or zipped KMZ file. The import
 * commands read KML/KMZ or GML files, or query a WFS service, and draw the shapes as polylines,
 * points and text in model space. Local file imports put their shapes on temporary layers. Each
 * import then zooms to the bounds of what it drew. The lot and block commands run only for users
 * in one domain, and getWClausePredio turns a typed cadastral code into the filter for the WFS
 * query.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using BRIVINO.Catastro.Datos;


namespace BRIVINO.Catastro.Formulario
{
	public sealed partial class AcadCmds : IExtensionApplication
	{
        /// <summary>
        /// Writes the lot outline, the lot layer entities and, for building or horizontal records,
        /// every floor-plan entity of every block to a KML document. The user picks the file in a
        /// save dialog.
        /// </summary>
        [CommandMethod("c_exportarkml")]
        public void ExportarKML()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Both the init parameters and the parcel are read before either is checked. The init
            // check comes first, so a drawing without the form started gets that message even when
            // the parcel also fails to load.
            InitParams cinit = GetInitObject();
			PredioCatastro predio = RestorePredioCatastro();
            if (cinit == null)
            {
                doc.Editor.WriteMessage("\nLa Ficha Catastral no esta iniciado en este dibujo!");
                return;
            }
			if(predio == null)
			{
                doc.Editor.WriteMessage("\nNo se pudo recuperar los datos del Predio!");
                return;
			}
			System.Text.StringBuilder sbWarnings=new StringBuilder();
            // Fills in the parcel data before export so the geometry read below is complete;
            // warnings go into sbWarnings.
            completarDatosPredio(cinit, predio, true,false,false,sbWarnings);

            // The ".dwg" test ignores case, but the cut is taken from the name as written. For
            // example, "Lote1.DWG" becomes "Lote1" as the dialog's suggested name.
            string snamefile = doc.Name.ToLower().EndsWith(".dwg")
                ? doc.Name.Substring(0, doc.Name.Length - 4)
                : doc.Name;

            // FileInfo only splits the path into a folder and a bare name to seed the dialog; no
            // file is touched.
            System.IO.FileInfo filedwg = new System.IO.FileInfo(snamefile);

            System.Windows.Forms.SaveFileDialog dlgSave = new System.Windows.Forms.SaveFileDialog();

            dlgSave.Filter = "Archivo KML (*.kml)|*.kml|KML Comprimido (*.kmz)|*.kmz";
            dlgSave.Title = "Exportar Formulario Catastro a KML";
            dlgSave.FileName = filedwg.Name;
            dlgSave.InitialDirectory = filedwg.DirectoryName;
            // Cancelling the dialog ends the command silently without writing anything.
            if (dlgSave.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // filedwg is reused to hold the chosen output file, so its Extension decides
                // between KML and KMZ below.
                filedwg = new System.IO.FileInfo(dlgSave.FileName);
                try
                {
                    string snamespace = "http://www.opengis.net/kml/2.2";

                    System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                    // Starts from a fixed KML skeleton whose root declares the KML 2.2 namespace
                    // as default, so Document is the only place placemarks are added.
                    string snewdoc = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n"
                        + "<kml xmlns=\"http://www.opengis.net/kml/2.2\">\r\n"
                        + "<Document></Document>\r\n"
                        + "</kml>\r\n";
                    xmlDoc.LoadXml(snewdoc);

                    // XPath cannot match a default namespace without a prefix, so the KML
                    // namespace is bound to "kml" just for the lookup of Document.
                    System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(xmlDoc.NameTable);
                    nsmgr.AddNamespace("kml", snamespace);

                    System.Xml.XmlNode nodeDoc = xmlDoc.SelectSingleNode("descendant::kml:Document", nsmgr);

                    // Every element is created in the KML namespace; an element created with no
                    // namespace under this root would be written with an empty xmlns and fall
                    // outside KML.
                    System.Xml.XmlElement eleFolderLote = xmlDoc.CreateElement("Folder", snamespace);
                    System.Xml.XmlElement eleFolLoteName = xmlDoc.CreateElement("name", snamespace);
                    eleFolLoteName.AppendChild(xmlDoc.CreateTextNode("Lote"));
                    eleFolderLote.AppendChild(eleFolLoteName);
                    // The lot polygon goes first, then each entity of the lot layer, so they
                    // appear in that order in the "Lote" folder. Either source may be null and is
                    // then skipped.
                    List<BRIVINO.Catastro.Geometria.Entidad> slstLineas = new List<BRIVINO.Catastro.Geometria.Entidad>();
                    if (predio.PoligonoLote != null)
                        slstLineas.Add(predio.PoligonoLote);

                    if (predio.CapaLote != null)
                    {
                        foreach (BRIVINO.Catastro.Geometria.Entidad ent in predio.CapaLote.Entidades)
                        {
                            slstLineas.Add(ent);
                        }
                    }

                    foreach (BRIVINO.Catastro.Geometria.Entidad ent in slstLineas)
                    {
                        System.Xml.XmlElement eleLotePlace = NTSGeom.EntidadToKMLPlaceMark(ent, xmlDoc, "ffff5500", 3.0, 0.0);
                        eleFolderLote.AppendChild(eleLotePlace);
                    }

                    // The "Lote" folder is always added, even when it holds only its name.
                    nodeDoc.AppendChild(eleFolderLote);
                    // Only building and horizontal-property records export floors; other record
                    // types produce a file with just the lot folder.
                    if (predio.TipoRegistro == TipoRegistroPredio.Edificio || predio.TipoRegistro == TipoRegistroPredio.Horizontal)
                    {
                        System.Xml.XmlElement eleFolderPisos = xmlDoc.CreateElement("Folder", snamespace);
                        System.Xml.XmlElement eleFolderPisosName = xmlDoc.CreateElement("name", snamespace);
                        eleFolderPisosName.AppendChild(xmlDoc.CreateTextNode("Pisos"));
                        eleFolderPisos.AppendChild(eleFolderPisosName);

                        foreach (BloqueEdificado bloq in predio.Bloques)
                        {
                            foreach (CapaPlanta capaPlanta in bloq.Plantas)
                            {
                                foreach (BRIVINO.Catastro.Geometria.Entidad ent in capaPlanta.Entidades)
                                {
                                    // Floor entities get their own colour and different numeric
                                    // style arguments from the lot lines.
                                    System.Xml.XmlElement elePlantaPlace = NTSGeom.EntidadToKMLPlaceMark(ent, xmlDoc, "ff0066ff", 2, 3);
                                    eleFolderPisos.AppendChild(elePlantaPlace);
                                }
                            }

                        }
                        nodeDoc.AppendChild(eleFolderPisos);
                    }

                    // The extension test is an exact, case-sensitive match on ".kmz"; any other
                    // extension is saved as plain KML under the chosen name.
                    if (filedwg.Extension == ".kmz")
                    {
                        // For KMZ, the XML is first saved to a temp file that Utility.ZipitKml
                        // packs into the chosen file. The finally block deletes the temp file even
                        // when zipping throws.
                        string stmpxml = System.IO.Path.GetTempFileName();
                        try
                        {
                            xmlDoc.Save(stmpxml);
                            Utility.ZipitKml(dlgSave.FileName, stmpxml);
                        }
                        finally
                        {
                            System.IO.File.Delete(stmpxml);
                        }
                    }
                    else
                    {
                        xmlDoc.Save(dlgSave.FileName);
                    }

                    doc.Editor.WriteMessage("\nSe exportó el Archivo: {0}", dlgSave.FileName);
                }
                catch (System.Exception ex)
                {
                    // Any failure while building or saving is shown in a dialog and the command
                    // ends with no partial-success message.
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Error al Exportar", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Draws each Placemark from a KML or KMZ file into model space. Ring coordinates become
        /// closed polylines, line strings become open polylines, and named points become a point
        /// plus a text label. The view then zooms to everything drawn.
        /// </summary>
        [CommandMethod("c_importarkml")]
        public void ImportarKML()
        {
            System.Windows.Forms.OpenFileDialog filedlg = Utility.MakeOpenDialogKML();
            if (filedlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                System.Xml.XmlDocument xmlDoc;
                System.Xml.XmlNamespaceManager nsmgr;
                // A file that can't be read or parsed is reported on the command line, and nothing
                // is drawn or created.
                try
                {
                    System.IO.FileInfo finfo = new System.IO.FileInfo(filedlg.FileName);
                    // KMZ is chosen by extension, ignoring case, and unpacked into an XmlDocument.
                    // Any other extension is loaded as plain XML.
                    if (finfo.Extension.ToLower() == ".kmz")
                        xmlDoc = Utility.DecompressKmzFile(finfo.FullName);
                    else
                    {
                        xmlDoc = new System.Xml.XmlDocument();
                        xmlDoc.Load(finfo.FullName);
                    }
                    nsmgr = new System.Xml.XmlNamespaceManager(xmlDoc.NameTable);
                    nsmgr.AddNamespace("kml", "http://www.opengis.net/kml/2.2");
                }
                catch (System.Exception ex)
                {
                    doc.Editor.WriteMessage("Error: {0}", ex.Message);
                    return;
                }

                string svoid;
                // The three temporary layers are created only when missing, so repeated imports
                // reuse them. CreateLayer's out value is not used here.
                if (!CheckExistLayer("TEMP_GOOGLE_PLG"))
                {
                    CreateLayer("TEMP_GOOGLE_PLG", null, Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 8), out svoid);
                }
                if (!CheckExistLayer("TEMP_GOOGLE_ARC"))
                {
                    CreateLayer("TEMP_GOOGLE_ARC", null, Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 8), out svoid);
                }
                if (!CheckExistLayer("TEMP_GOOGLE_PNT"))
                {
                    CreateLayer("TEMP_GOOGLE_PNT", null, Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 8), out svoid);
                }

                System.Xml.XmlNodeList lstPlacemark = xmlDoc.SelectNodes("//kml:Placemark", nsmgr);
                doc.Editor.WriteMessage("\nPlacemark encontrados: {0}", lstPlacemark.Count);
                int icntPL = 0;
                int icntLines = 0;
                int icntPoints = 0;
                // One envelope gathers the bounds of every entity from every placemark, so the
                // final zoom covers the whole import.
                BRIVINO.Catastro.Geometria.Envelope env = new BRIVINO.Catastro.Geometria.Envelope();
                foreach (System.Xml.XmlNode placemark in lstPlacemark)
                {
                    // Each placemark gets its own transaction. If one throws, it is disposed
                    // without Commit and only that placemark's entities are abandoned; the loop
                    // goes on with the next.
                    using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // descendant:: finds rings and line strings at any depth, including
                            // inside MultiGeometry. Every LinearRing, outer or inner boundary,
                            // becomes its own closed polyline.
                            System.Xml.XmlNodeList coordinatesPl = placemark.SelectNodes("descendant::kml:LinearRing/kml:coordinates", nsmgr);
                            System.Xml.XmlNodeList coordinatesLines = placemark.SelectNodes("descendant::kml:LineString/kml:coordinates", nsmgr);
                            System.Xml.XmlNode coordinatesPoint = placemark.SelectSingleNode("descendant::kml:Point/kml:coordinates", nsmgr);
                            System.Xml.XmlNode nodeName = placemark.SelectSingleNode("descendant::kml:name", nsmgr);

                            BlockTable btTable = trans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                            BlockTableRecord btRecord = trans.GetObject(btTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                            // FirstChild.Value is the coordinate text of the node; each ring
                            // yields one polyline added to model space and counted.
                            foreach (System.Xml.XmlNode coordinates in coordinatesPl)
                            {
                                List<Point2d> pnts = NTSGeom.StringToCoordinates(coordinates.FirstChild.Value, true);
                                Polyline pline = Utility.MakePolyline(pnts, true);
                                pline.SetDatabaseDefaults();
                                pline.Layer = "TEMP_GOOGLE_PLG";
                                // ColorIndex 256 is ByLayer, so the entity takes the colour of its
                                // temporary layer.
                                pline.ColorIndex = 256;
                                btRecord.AppendEntity(pline);
                                trans.AddNewlyCreatedDBObject(pline, true);
                                env.Extend(Utility.EntityEnvelope(doc.Editor, pline));
                                icntPL++;
                            }

                            foreach (System.Xml.XmlNode coordinates in coordinatesLines)
                            {
                                List<Point2d> pnts = NTSGeom.StringToCoordinates(coordinates.FirstChild.Value, true);
                                // Line strings are drawn as open polylines. Unlike rings,
                                // SetDatabaseDefaults isn't called here before the layer is set.
                                Polyline pline = Utility.MakePolyline(pnts, false);
                                pline.Layer = "TEMP_GOOGLE_ARC";
                                pline.ColorIndex = 256;
                                btRecord.AppendEntity(pline);
                                trans.AddNewlyCreatedDBObject(pline, true);
                                env.Extend(Utility.EntityEnvelope(doc.Editor, pline));
                                icntLines++;
                            }

                            // A point is drawn only when the placemark also has a name, because
                            // the name becomes the label text. An unnamed point is skipped.
                            if (coordinatesPoint != null && nodeName != null)
                            {
                                List<Point2d> pnts = NTSGeom.StringToCoordinates(coordinatesPoint.FirstChild.Value, true);
                                // Only the first coordinate of the Point is used; the point and
                                // its left-aligned label share that position at Z 0.
                                Point2d p = pnts[0];

                                DBPoint dbpoint = new DBPoint();
                                dbpoint.Position = new Point3d(p.X, p.Y, 0);
                                dbpoint.SetDatabaseDefaults();
                                dbpoint.Layer = "TEMP_GOOGLE_PNT";
                                dbpoint.ColorIndex = 256;
                                btRecord.AppendEntity(dbpoint);
                                trans.AddNewlyCreatedDBObject(dbpoint, true);
                                env.Extend(Utility.EntityEnvelope(doc.Editor, dbpoint));

                                DBText dbtext = Utility.MakeDBText(nodeName.FirstChild.Value, "TEMP_GOOGLE_PNT",256, 1, new Point3d(p.X, p.Y, 0), 0, TextHorizontalMode.TextLeft, TextVerticalMode.TextBase);
                                btRecord.AppendEntity(dbtext);
                                trans.AddNewlyCreatedDBObject(dbtext, true);
                                env.Extend(Utility.EntityEnvelope(doc.Editor, dbtext));
                                icntPoints++;
                            }

                            // Commit makes this placemark's entities permanent. The counters were
                            // already raised as each entity was added.
                            trans.Commit();
                        }
                        catch (System.Exception ex)
                        {
                            doc.Editor.WriteMessage("\nError: {0}.", ex.Message);
                        }
                    }
                }

                doc.Editor.WriteMessage("\nSe crearon {0} polygonos, {1} lineas y {2} puntos.", icntPL, icntLines, icntPoints);
                if (!env.IsEmpty)
                {
                    // A lone point gives a zero-size envelope, so it is given a 1 by 1 size to
                    // leave the zoom window a real area. ReSize(1.5) then adds a margin around the
                    // content.
                    if (env.Width == 0 && env.Height == 0)
                        env.SetSize(1, 1);
                    env.ReSize(1.5);
                    Utility.ZoomWin(doc.Editor, new Point3d(env.Left, env.Bottom, 0), new Point3d(env.Right, env.Top, 0));
                }
            }
        }

        /// <summary>
        /// Draws every GML Polygon ring from a chosen XML file as a closed polyline on a temporary
        /// layer, reporting how many were created.
        /// </summary>
        [CommandMethod("c_importarxml")]
        public void ImportalGML()
        {
            System.Windows.Forms.OpenFileDialog filedlg = Utility.MakeOpenDialogGML();
            if (filedlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                int icntpol = 0;

                string svar;
                if (!CheckExistLayer("TEMP_CATASTROXML"))
                {
                    CreateLayer("TEMP_CATASTROXML", null, Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 8), out svar);
                }

                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // Unlike the KML import, loading is outside any try block, so a missing or
                // malformed file ends the command with the exception itself.
                xmlDoc.Load(filedlg.FileName);

                System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(xmlDoc.NameTable);
                nsmgr.AddNamespace("gml", "http://www.opengis.net/gml");
                nsmgr.AddNamespace("catastro", "http://www.municipio.example/catastro");
                // "//descendant::" selects Polygon elements at any depth in the GML namespace,
                // wherever they sit in the feature structure.
                System.Xml.XmlNodeList lstPolygon = xmlDoc.SelectNodes("//descendant::gml:Polygon", nsmgr);
                doc.Editor.WriteMessage("\nPoligonos encontrados: {0}", lstPolygon.Count);
                foreach (System.Xml.XmlNode node in lstPolygon)
                {
                    // Every LinearRing of the polygon, outer and inner, becomes a separate closed
                    // polyline.
                    System.Xml.XmlNodeList coordinates = node.SelectNodes("descendant::gml:LinearRing/gml:coordinates", nsmgr);
                    // Each polygon has its own transaction, so a failure discards only that
                    // polygon's rings.
                    using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            BlockTable btTable = trans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                            BlockTableRecord btRecord = trans.GetObject(btTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                            // The envelope is new for each polygon and the zoom runs inside the
                            // loop, so the view ends on the last polygon drawn rather than on the
                            // whole set.
                            BRIVINO.Catastro.Geometria.Envelope env = new BRIVINO.Catastro.Geometria.Envelope();

                            foreach (System.Xml.XmlNode coordinate in coordinates)
                            {
                                // The second argument is false here but true in the KML import, so
                                // coordinate text is parsed differently for the two formats.
                                List<Point2d> pnts = NTSGeom.StringToCoordinates(coordinate.FirstChild.Value, false);
                                Polyline pline = Utility.MakePolyline(pnts, true);
                                pline.Layer = "TEMP_CATASTROXML";
                                pline.ColorIndex = 256;
                                btRecord.AppendEntity(pline);
                                trans.AddNewlyCreatedDBObject(pline, true);
                                env.Extend(Utility.EntityEnvelope(doc.Editor, pline));
                                icntpol++;
                            }
                            if (!env.IsEmpty)
                            {
                                if (env.Width == 0 && env.Height == 0)
                                    env.SetSize(1, 1);
                                env.ReSize(1.5);
                                Utility.ZoomWin(doc.Editor, new Point3d(env.Left, env.Bottom, 0), new Point3d(env.Right, env.Top, 0));
                            }

                            trans.Commit();
                        }
                        catch (System.Exception ex)
                        {
                            doc.Editor.WriteMessage("\nError: {0}.", ex.Message);
                        }
                    }
                }

                doc.Editor.WriteMessage("\nSe crearon {0} polygonos.", icntpol);
            }
        }

        /// <summary>
        /// Downloads cadastral lots matching a typed code from the WFS lots layer. Each lot's
        /// geometry is drawn on the "CatastroLote" layer, and its code is labelled at a point
        /// inside the shape.
        /// </summary>
        [CommandMethod("c_importarlotes")]
        public void CmdImportarLotes()
        {

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            
            // Users whose domain, compared in upper case, doesn't equal NOMBRE_DOMINIO are turned
            // away before any prompt.
            if (Common.GetUserDomain().ToUpper() != NOMBRE_DOMINIO)
            {
                doc.Editor.WriteMessage("\nEste comando esta restringido y no puede ser utilizado en este ambito.");
                return;
            }
            PromptStringOptions prosl = new PromptStringOptions("Código Catastral del Lote (d-m-p): ");
            // With spaces disallowed, pressing space ends the input, so a code can't contain
            // blanks.
            prosl.AllowSpaces = false;
            PromptResult prores = doc.Editor.GetString(prosl);
            if (prores.Status == PromptStatus.OK)
            {
                string codsifca;
                // scql is the filter already URL-encoded for the query string, and codsifca is the
                // padded code it matches. A null filter means the input fitted none of the
                // accepted formats.
                string scql = getWClausePredio(prores.StringResult, out codsifca);
                if (scql == null)
                {
                    doc.Editor.WriteMessage("\nEl código catastral no es válido.");
                    return;
                }

                try
                {
                    doc.Editor.WriteMessage("\nBuscando lote(s) " + codsifca);
                    // The service root comes from configuration, with the built-in value used only
                    // when the setting is absent.
                    string surlgs = getConfigValue("UrlGeoServer") ?? "http://geoserver.example:8080/geoserver";
                    // WFS 1.0.0 GetFeature on the lots type, capped at 200 features; the filter is
                    // appended as given because it is already encoded.
                    string qryurl = surlgs + "/catastro/ows?service=WFS&version=1.0.0&request=GetFeature&typeName=catastro:lotes&maxFeatures=200&CQL_FILTER=" + scql;
                    System.Net.WebRequest reqC = System.Net.WebRequest.Create(qryurl);
                    reqC.ContentType = "text/xml";
                    reqC.Method = "GET";
                    string strResponse;
                    // The response is read whole, with the encoding taken from a byte-order mark
                    // if there is one, and trimmed. An empty body is treated as no lots found.
                    using (System.Net.WebResponse resC = reqC.GetResponse())
                    using (System.IO.StreamReader srdResponse = new System.IO.StreamReader(resC.GetResponseStream(), true))
                        strResponse = srdResponse.ReadToEnd().Trim();
                    if (!string.IsNullOrEmpty(strResponse))
                    {
                        string strLay = "CatastroLote";
                        // The target layer is checked and created if missing, with colour number
                        // 4, before parsing the response.
                        CheckAndCreateLayer(strLay, 4);

                        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                        xmlDoc.LoadXml(strResponse);

                        System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(xmlDoc.NameTable);
                        nsmgr.AddNamespace("catastro", "http://www.municipio.example/catastro");
                        nsmgr.AddNamespace("gml", "http://www.opengis.net/gml");

                        int icntpol = 0;
                        BRIVINO.Catastro.Geometria.Envelope env = new BRIVINO.Catastro.Geometria.Envelope();
                        // All lots go in one transaction, so an exception on any feature abandons
                        // every lot from this response and only the message is shown.
                        using (Transaction trans = (doc.TransactionManager as Autodesk.AutoCAD.DatabaseServices.TransactionManager).StartTransaction())
                        {
                            BlockTable btTable = trans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                            BlockTableRecord btRecord = trans.GetObject(btTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                            // Only lots features directly inside gml:featureMember are read; a
                            // feature without a geom child is skipped and not counted.
                            System.Xml.XmlNodeList lstlotes = xmlDoc.SelectNodes("//gml:featureMember/catastro:lotes", nsmgr);
                            foreach (System.Xml.XmlNode nodelote in lstlotes)
                            {
                                System.Xml.XmlNode nodegeo = nodelote.SelectSingleNode("catastro:geom", nsmgr);
                                if (nodegeo == null)
                                    continue;
                                NetTopologySuite.Geometries.Geometry geo = NTSGeom.GetGMLGeometry(nodegeo);
                                drawIGeometry2(trans, btRecord, geo, strLay);
                                icntpol++;
                                // The envelope is widened with the geometry's min and max corners,
                                // giving the zoom area for all lots.
                                NetTopologySuite.Geometries.Envelope env2 = geo.EnvelopeInternal;
                                env.Extend(env2.MinX, env2.MinY);
                                env.Extend(env2.MaxX, env2.MaxY);

                                //insertar texto codigo catastral
                                System.Xml.XmlNode nodecdc = nodelote.SelectSingleNode("catastro:predio", nsmgr);
                                if(nodecdc == null)
                                    continue;
                                // PointOnSurface is used instead of the centroid because it always
                                // falls on the geometry, so labels stay inside concave lots.
                                NetTopologySuite.Geometries.Point pip = geo.PointOnSurface;
                                string scdc = (nodecdc.HasChildNodes && nodecdc.FirstChild.NodeType == System.Xml.XmlNodeType.Text)
                                    ? nodecdc.FirstChild.Value
                                    : null;
                                if(scdc == null)
                                    continue;
                                // The label is centred both ways on that point, with the predio
                                // text as it appears in the response.
                                DBText dbtext = Utility.MakeDBText(scdc, strLay, 256, 2, new Point3d(pip.X, pip.Y, 0), 0, TextHorizontalMode.TextCenter, TextVerticalMode.TextVerticalMid);
                                btRecord.AppendEntity(dbtext);
                                trans.AddNewlyCreatedDBObject(dbtext, true);
                            }
                            
                            trans.Commit();
                        }

                        // Zooming happens after commit; a single-point extent is given a 1 by 1
                        // size, then enlarged by 1.5 for a margin.
                        if (!env.IsEmpty)
                        {
                            if (env.Width == 0 && env.Height == 0)
                                env.SetSize(1, 1);
                            env.ReSize(1.5);
                            Utility.ZoomWin(doc.Editor, new Point3d(env.Left, env.Bottom, 0), new Point3d(env.Right, env.Top, 0));
                        }
                        // The count is of drawn geometries, not of labels, and the message echoes
                        // the code as typed.
                        doc.Editor.WriteMessage("\nLote(s) importado(s) {0} código {1}", icntpol, prores.StringResult);
                    }
                    else
                    {
                        doc.Editor.WriteMessage("\nNo se pudo encontar Lote(s) con {0}", prores.StringResult);
                    }
                }
                catch (System.Exception exerr)
                {
                    doc.Editor.WriteMessage(exerr.Message);
                }
            }
        }

        /// <summary>
        /// Downloads city blocks for a district-block code from the WFS blocks layer. Each is drawn
        /// on "CatastroManzana" and labelled "district-block" at a point inside its shape.
        /// </summary>
        [CommandMethod("c_importarmanzana")]
        public void CmdImportarManzana()
        {

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            if (Common.GetUserDomain().ToUpper() != NOMBRE_DOMINIO)
            {
                doc.Editor.WriteMessage("\nEste comando esta restringido y no puede ser utilizado en este ambito.");
                return;
            }

            PromptStringOptions prosl = new PromptStringOptions("Código Manzana (d-m): ");
            prosl.AllowSpaces = false;
            PromptResult prores = doc.Editor.GetString(prosl);
            if (prores.Status == PromptStatus.OK)
            {
                string scql = null;

                System.Text.RegularExpressions.Regex reg;
                // Accepts only "d-m" with 1–3 district digits and 1–4 block digits, e.g. "5-123".
                reg = new System.Text.RegularExpressions.Regex(@"^(\d{1,3})-(\d{1,4})$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (reg.IsMatch(prores.StringResult))
                {
                    System.Text.RegularExpressions.GroupCollection grpc =reg.Match(prores.StringResult).Groups;
                    // Builds an encoded CQL filter. For "5-123" it decodes to "distritocatastral =
                    // 5 AND manzana = 123", comparing as numbers, so leading zeros make no
                    // difference.
                    scql = "distritocatastral%20%3D%20" + grpc[1].Value + "%20AND%20manzana%20%3D%20" + grpc[2].Value;
                }
                else
                {
                    doc.Editor.WriteMessage("\nEl código de manzana no es válido.");
                    return; 
                }

                try
                {
                    doc.Editor.WriteMessage("\nBuscando manzana(s) {0}", prores.StringResult);
                    string surlgs = getConfigValue("UrlGeoServer") ?? "http://geoserver.example:8080/geoserver";
                    // Same WFS request as for lots but on the blocks type, again capped at 200
                    // features.
                    string qryurl = surlgs + "/catastro/ows?service=WFS&version=1.0.0&request=GetFeature&typeName=catastro:manzanas&maxFeatures=200&CQL_FILTER=" + scql;
                    System.Net.WebRequest reqC = System.Net.WebRequest.Create(qryurl);
                    reqC.ContentType = "text/xml";
                    reqC.Method = "GET";
                    string strResponse;
                    using (System.Net.WebResponse resC = reqC.GetResponse())
                    using (System.IO.StreamReader srdResponse = new System.IO.StreamReader(resC.GetResponseStream(), true))
                        strResponse = srdResponse.ReadToEnd().Trim();
                    if (!string.IsNullOrEmpty(strResponse))
                    {
                        string strLay = "CatastroManzana";
                        // The layer is checked and created if missing, with colour number 6.
                        CheckAndCreateLayer(strLay, 6);

                        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                        xmlDoc.LoadXml(strResponse);

                        System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(xmlDoc.NameTable);
                        nsmgr.AddNamespace("catastro", "http://www.municipio.example/catastro");
                        nsmgr.AddNamespace("gml", "http://www.opengis.net/gml");

                        int icntpol = 0;
                        BRIVINO.Catastro.Geometria.Envelope env = new BRIVINO.Catastro.Geometria.Envelope();
                        // One transaction covers all blocks, so an error on any feature abandons
                        // every block from this response.
                        using (Transaction trans = (doc.TransactionManager as Autodesk.AutoCAD.DatabaseServices.TransactionManager).StartTransaction())
                        {
                            BlockTable btTable = trans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                            BlockTableRecord btRecord = trans.GetObject(btTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                            System.Xml.XmlNodeList lstlotes = xmlDoc.SelectNodes("//gml:featureMember/catastro:manzanas", nsmgr);
                            foreach (System.Xml.XmlNode nodemzn in lstlotes)
                            {
                                System.Xml.XmlNode nodegeo = nodemzn.SelectSingleNode("catastro:geom", nsmgr);
                                if (nodegeo == null)
                                    continue;
                                NetTopologySuite.Geometries.Geometry geo = NTSGeom.GetGMLGeometry(nodegeo);
                                drawIGeometry2(trans, btRecord, geo, strLay);
                                icntpol++;
                                NetTopologySuite.Geometries.Envelope env2 = geo.EnvelopeInternal;
                                env.Extend(env2.MinX, env2.MinY);
                                env.Extend(env2.MaxX, env2.MaxY);

                                //insertar texto
                                System.Xml.XmlNode nodecdtr = nodemzn.SelectSingleNode("catastro:distritocatastral", nsmgr);
                                System.Xml.XmlNode nodemzno = nodemzn.SelectSingleNode("catastro:manzana", nsmgr);
                                if (nodecdtr == null && nodemzno == null)
                                    continue;
                                string stxt = (nodecdtr != null && nodecdtr.HasChildNodes && nodecdtr.FirstChild.NodeType == System.Xml.XmlNodeType.Text)
                                    ? nodecdtr.FirstChild.Value
                                    : "D";
                                stxt += "-";
                                stxt += (nodemzno != null && nodemzno.HasChildNodes && nodemzno.FirstChild.NodeType == System.Xml.XmlNodeType.Text)
                                    ? nodemzno.FirstChild.Value
                                    : "M";

                                NetTopologySuite.Geometries.Point pip = geo.PointOnSurface;
                                // The label is centred on PointOnSurface, which lies inside the
                                // block shape.
                                DBText dbtext = Utility.MakeDBText(stxt, strLay, 256, 4, new Point3d(pip.X, pip.Y, 0), 0, TextHorizontalMode.TextCenter, TextVerticalMode.TextVerticalMid);
                                btRecord.AppendEntity(dbtext);
                                trans.AddNewlyCreatedDBObject(dbtext, true);
                            }
                            
                            trans.Commit();
                        }

                        if (!env.IsEmpty)
                        {
                            if (env.Width == 0 && env.Height == 0)
                                env.SetSize(1, 1);
                            env.ReSize(1.5);
                            Utility.ZoomWin(doc.Editor, new Point3d(env.Left, env.Bottom, 0), new Point3d(env.Right, env.Top, 0));
                        }
                        doc.Editor.WriteMessage("\nManzana(s) importado(s) {0} código {1}", icntpol, prores.StringResult);
                    }
                    else
                    {
                        doc.Editor.WriteMessage("\nNo se pudo encontar Manzana(s) con código {0}", prores.StringResult);
                    }
                }
                catch (System.Exception exerr)
                {
                    doc.Editor.WriteMessage(exerr.Message);
                }
            }
        }

        /// <summary>
        /// Turns a typed lot code into an encoded CQL filter on codigocatastral and returns the
        /// 15-digit code or prefix in codsifca. Null or empty input, or input that fits no pattern,
        /// returns null and leaves codsifca null.
        /// </summary>
        private string getWClausePredio(string scod, out string codsifca)
        {
            codsifca = null;
            if (string.IsNullOrEmpty(scod))
                return null;
            System.Text.RegularExpressions.Regex reg;
            // Full "d-m-p" code: parts are padded to 3, 4 and 4 digits and "0000" is added. For
            // example, "1-23-4" becomes "001002300040000", 15 digits in all.
            reg = new System.Text.RegularExpressions.Regex(@"^(\d{1,3})-(\d{1,4})-(\d{1,4})$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (reg.IsMatch(scod))
            {
                System.Text.RegularExpressions.GroupCollection grpc = reg.Match(scod).Groups;
                codsifca = grpc[1].Value.PadLeft(3, '0')
                    + grpc[2].Value.PadLeft(4, '0')
                    + grpc[3].Value.PadLeft(4, '0')
                    + "0000";
                // Exact match, which decodes to codigocatastral = '001002300040000' for the
                // example above.
                return "codigocatastral%20%3D%20'" + codsifca + "'";
            }
            // A "d-m" code selects every lot in that block. "1-23" becomes the prefix "0010023"
            // and is matched with LIKE against codes starting with it.
            reg = new System.Text.RegularExpressions.Regex(@"^(\d{1,3})-(\d{1,4})$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (reg.IsMatch(scod))
            {
                System.Text.RegularExpressions.GroupCollection grpc = reg.Match(scod).Groups;
                codsifca = grpc[1].Value.PadLeft(3, '0')
                    + grpc[2].Value.PadLeft(4, '0');
                return "codigocatastral%20LIKE%20'" + codsifca + "%'";
            }
            // Exactly 15 digits are taken as an already complete code and used unchanged for an
            // exact match.
            reg = new System.Text.RegularExpressions.Regex(@"^(\d{15})$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (reg.IsMatch(scod))
            {
                System.Text.RegularExpressions.GroupCollection grpc = reg.Match(scod).Groups;
                codsifca = grpc[1].Value;
                return "codigocatastral%20%3D%20'" + codsifca + "'";
            }
            return null;
        }

    }
}
