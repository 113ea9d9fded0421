/*
 * Saves and loads a PredioCatastro either as a file on disk or inside the current AutoCAD drawing.
 * The file path uses BinaryFormatter or XmlSerializer, and only the binary file format is read
 * back here. The drawing path serializes to memory, splits the bytes with ChunkStream and stores
 * them as an Xrecord in the named objects dictionary. That Xrecord holds one Text entry with the
 * type's full name, followed by ordered BinaryChunk entries. The restore methods join the chunks
 * back up, and the binary readers attach CurrentDomain_AssemblyResolve only while they
 * deserialize. Most methods catch exceptions and report them through an out string instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Reflection;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
#region Autocad References
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
#endregion

using BRIVINO.Catastro.Datos;
namespace BRIVINO.Catastro.Formulario
{
    /// <summary>
    /// Every member is static, so the class keeps no state between calls. Callers of the drawing
    /// methods supply the Document and an open Transaction.
    /// </summary>
    public sealed class Serializacion{
        /// <summary>
        /// Breaks the input stream into 127-byte chunks and stores each chunk in a byte
        /// array. All of these byte arrays are stored in a jagged byte array, which 
        /// is returned to the caller.
        /// </summary>
        /// <param name="stream">A System.IO.MemoryStream object for the stream to be 
        /// broken into chunks.</param>
        private const int MAX_CHUNK_LENGTH = 127;  
        /// <summary>
        /// Returns NumElements arrays: every one has 127 bytes except the last, which holds the
        /// remainder. For example, a 300-byte stream gives three chunks of 127, 127 and 46 bytes.
        /// An empty stream gives a zero-length jagged array, which the store methods treat as
        /// nothing to write.
        /// </summary>
        public static byte[][] ChunkStream(MemoryStream stream)
        {
            // Decimal division keeps the fraction so Math.Ceiling can round up. For example,
            // 300/127 ≈ 2.36 becomes 3, whereas integer division would give 2 and drop the last 46
            // bytes.
            int NumElements = (int) Math.Ceiling(((decimal) stream.Length)/new decimal(MAX_CHUNK_LENGTH));
            byte[][] jagged = new byte[NumElements][];

            // Serializers leave the position at the end of the stream. Without this rewind, the
            // first Read would return 0 and the loop would stop with every entry still null.
            stream.Position = 0;
            // BufferSize counts the bytes not yet copied. The int cast limits this method to
            // streams under 2 GB.
            int ArrayIndex = 0,BufferSize = (int)stream.Length,ChunkSize;
            while (BufferSize > 0)
            {
                ChunkSize = MAX_CHUNK_LENGTH;
                // Only the final pass can have fewer than 127 bytes left, so only the last chunk
                // is sized down to the remainder.
                if(ChunkSize > BufferSize)
                    ChunkSize = BufferSize;
                byte[] buffer = new byte[ChunkSize];
                int BytesRead = stream.Read(buffer, 0, ChunkSize);
                // If the stream yields no bytes, the loop stops and any remaining slots of jagged
                // stay null.
                if (BytesRead==0) break;
                jagged[ArrayIndex] = buffer;
                ArrayIndex++; 
                BufferSize -= BytesRead;
            }

            return jagged;
        }

        /// <summary>
        /// Runs when the runtime cannot bind an assembly by its full name. It compares only the
        /// simple name, the text before the first comma of a string such as "Name, Version=...,
        /// Culture=...", against assemblies already loaded in the AppDomain. This lets a stored
        /// type bind to whatever build is loaded; returning null leaves the resolution failure
        /// unchanged.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender,ResolveEventArgs args){
            Assembly assemblyToLoad =null;

            string name = args.Name.Split(new char[] {','})[0];
            Assembly[] loadedAssemblies =AppDomain.CurrentDomain.GetAssemblies();

            // The first loaded assembly whose simple name matches is returned, even if several
            // share that name.
            foreach (Assembly a in loadedAssemblies)
            {
                if (name == a.FullName.Split(new char[] { ',' })[0])
                {
                    assemblyToLoad = a;
                    break;
                }
            }

            return assemblyToLoad;
        }
        
        /// <summary>
        /// FileMode.Create overwrites an existing file. The predio object graph must be marked
        /// serializable for BinaryFormatter. On any failure the method returns false, and mensajes
        /// holds "Error: " plus the exception message.
        /// </summary>
        public static bool GuardarPredioArchivo(PredioCatastro predio, string archivo, out string mensajes)
        {
            bool retValue = false;
            mensajes = null;

            try
            {
                IFormatter formatter =	new BinaryFormatter();
                using (Stream stream = new FileStream(archivo,
                    FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    formatter.Serialize(stream, predio);
                    stream.Close();
                }

                retValue = true;
                
            }
            catch (Exception ex)
            {
                mensajes = "Error: " + ex.Message + ".";
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Writes the same object as XML through XmlSerializer, which serializes public read/write
        /// members. Building the serializer also throws if the type is unsuitable, and that case
        /// lands in the same catch. GetPredioDesdeArchivo cannot read these files back, because it
        /// expects the binary format.
        /// </summary>
        public static bool GuardarPredioArchivoXML(BRIVINO.Catastro.Datos.PredioCatastro predio, string archivo, out string mensajes)
        {
            bool retValue = false;
            mensajes = null;
            try
            {
                XmlSerializer xmlSerializar = new XmlSerializer(typeof(BRIVINO.Catastro.Datos.PredioCatastro));
                using (Stream stream = new FileStream(archivo,
                    FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    xmlSerializar.Serialize(stream, predio);
                    stream.Close();
                }

                retValue = true;
                
            }
            catch (Exception ex)
            {
                mensajes = "Error: " + ex.Message + ".";
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Shows the AutoCAD open dialog, with archivo as the initial name and "fdrc" as the
        /// extension, then loads the chosen path through the overload below. If the user cancels,
        /// it returns null and msg stays null. Only opdlg.Filename is read, even though multiple
        /// selection is allowed.
        /// </summary>
        public static PredioCatastro GetPredioDesdeArchivo(string titulo, string archivo, out string msg)
        {
            msg = null;
            PredioCatastro predio = null;
            Autodesk.AutoCAD.Windows.OpenFileDialog opdlg;

            opdlg = new Autodesk.AutoCAD.Windows.OpenFileDialog(
                titulo,archivo, "fdrc", "IMPORTARCATASTRO",
                Autodesk.AutoCAD.Windows.OpenFileDialog.OpenFileDialogFlags.AllowMultiple|
                Autodesk.AutoCAD.Windows.OpenFileDialog.OpenFileDialogFlags.NoTestFileCreate );

            if (opdlg.ShowDialog() == DialogResult.OK)
            {
                predio = GetPredioDesdeArchivo(opdlg.Filename, out msg);
            }
            return predio;
        }
        /// <summary>
        /// A missing path returns null with a Spanish message before any handler is attached.
        /// Otherwise the file is opened exclusively and deserialized, and its path is recorded on
        /// the result under the attribute "ArchivoFuente". If deserialization throws, msg holds the
        /// exception text and the result is null.
        /// </summary>
        public static PredioCatastro GetPredioDesdeArchivo(string archivo_predio, out string msg)
        {
            msg = null;
            PredioCatastro predio = null;
            if (!File.Exists(archivo_predio))
            {
                msg = "No existe el archivo '" + archivo_predio + "'.";
                return null;
            }
            // The resolver is attached only around deserialization. Because the catch swallows
            // every exception, the removal below runs on both the success and the failure path.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            try
            {
                // The formatter uses DomainBinder to map type names to types during
                // deserialization.
                IFormatter formatter = new BinaryFormatter { Binder = new DomainBinder() };
                using (Stream stream = new FileStream(archivo_predio,
                    FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    predio = (PredioCatastro)formatter.Deserialize(stream);
                    predio.SetAttribute("ArchivoFuente", archivo_predio);
                    stream.Close();

                }

            }
            catch (Exception ex)
            {
                msg = ex.Message ;
            }

            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            return predio;
        }

        /// <summary>
        /// Reads back what StorePredioCatastro wrote under the key "CATASTRO_PREDIO_DATA". If the
        /// key is absent, the method returns null with msg left null. Any exception while reading
        /// or deserializing is returned as msg with a null predio.
        /// </summary>
        public static PredioCatastro RestorePredioCatastro(Document doc, Transaction trans, out string msg){

            msg = null;
            PredioCatastro predio = null;
            
            BinaryFormatter formatter = new BinaryFormatter { Binder = new DomainBinder() };
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            try
            {
                //Open the options DB dictionary in read-only mode
                DBDictionary nod = trans.GetObject(
                	doc.Database.NamedObjectsDictionaryId,
                	OpenMode.ForRead) as DBDictionary;
                // This early return skips the removal at the end of the method, so the handler has
                // to be detached here too.
                if(!nod.Contains("CATASTRO_PREDIO_DATA"))
                {
                    AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                    return null;
                }
                	
				// Look up the data Xrecord by its key name
                ObjectId id = nod.GetAt("CATASTRO_PREDIO_DATA");
                
				// Open the Xrecord object for read
                Xrecord xrec =trans.GetObject(id,OpenMode.ForRead) as Xrecord;
                
                int value =0;
                
                // The using statement disposes the ResultBuffer that xrec.Data returns once the
                // bytes have been copied out.
                using(ResultBuffer rb = xrec.Data)
                    if(rb!=null)   
                    {
                        using(MemoryStream stream = new MemoryStream())
                        {
                            TypedValue[] values = rb.AsArray();
                            if(values!=null)
                            {
                                // The first entry must be the Text value holding the type name
                                // written by the store method. Its text is not compared, only its
                                // type code.
                                TypedValue first = values[0];
                                if(first.TypeCode == (short)DxfCode.Text)
                                {
                                    // Starting at index 1 skips the type name. Chunks are appended
                                    // in stored order, and entries of any other type code are
                                    // ignored.
                                    for (int i = 1; i< (values.Length); i++)
                                    {
                                
                                        if (values[i].TypeCode == (short)DxfCode.BinaryChunk)
                                        {
                                            byte[] chunk = (byte[])values[i].Value;
                                            value=chunk.Length;
                                            stream.Write(chunk,0,value);
                                        }
                                        
                                    }

                                    // The stream is rewound so the formatter reads from the first
                                    // byte. The as cast yields null if the stored object is not a
                                    // PredioCatastro.
                                    stream.Position = 0;
                                    predio = formatter.Deserialize(stream) as PredioCatastro;

                                }
                            }
                        }
                    }

                }
            catch (Exception ex)
            {
				msg=ex.Message;
            }
            
			// Detaches the resolver after both a normal read and a caught exception.
			AppDomain.CurrentDomain.AssemblyResolve-=new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            return predio;

		}
       /// <summary>
       /// Metodo que permite almacenar el objeto de tipo prediocatastro en la base de datos actual
       /// </summary>
       /// <param name="doc"></param>
       /// <param name="trans"></param>
       /// <param name="predio"></param>
       /// <param name="msg"></param>
        public static void StorePredioCatastro(Document doc, Transaction trans, PredioCatastro predio, out string msg)
        {
            // Serializes predio with BinaryFormatter and writes a new Xrecord under
            // "CATASTRO_PREDIO_DATA": a Text entry with the type's full name, then one BinaryChunk
            // per 127-byte chunk in order. AddNewlyCreatedDBObject registers the new Xrecord with
            // the caller's transaction. msg is set in both branches, so it is always assigned.
            try
            {
                msg = null;
                using (MemoryStream stream = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(stream, predio);
                    byte[][] chunks = ChunkStream(stream);
                    // When serialization produced no bytes, nothing is written and msg stays null.
                    if (chunks.Length != 0)
                    {
                        List<TypedValue> valuesChunks = new List<TypedValue>();
                        valuesChunks.Add(new TypedValue((int)DxfCode.Text, predio.GetType().FullName));
                        for (int i = 0; i < chunks.Length; i++)
                        {
                            valuesChunks.Add(new TypedValue((int)DxfCode.BinaryChunk, chunks[i]));
                        }
                        ResultBuffer combinedData = new ResultBuffer(valuesChunks.ToArray());
                        Xrecord xrec = new Xrecord();
                        xrec.Data = combinedData;
                        combinedData.Dispose();

                        // The named objects dictionary is opened for write only after the data is
                        // ready, so a serialization failure leaves it untouched.
                        DBDictionary nod = trans.GetObject(
                            doc.Database.NamedObjectsDictionaryId,
                            OpenMode.ForWrite) as DBDictionary;
                        nod.SetAt("CATASTRO_PREDIO_DATA", xrec);
                        trans.AddNewlyCreatedDBObject(xrec, true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                msg = ex.Message;
            }
        }

        /// <summary>
        /// The XML counterpart of RestorePredioCatastro, reading the key
        /// "XREC_CATASTRO_PREDIO_XML". When the key is missing it returns null with a Spanish
        /// message rather than silently. The chunk bytes are parsed as an XmlDocument and converted
        /// by PredioCatastro.FromXmlDocument.
        /// </summary>
        public static PredioCatastro RestorePredioXML(Document doc, Transaction trans, out string msg)
        {

            msg = null;
            PredioCatastro predio = null;
			try
			{
                //Open the options DB dictionary in read-only mode
                DBDictionary nod = trans.GetObject(
                	doc.Database.NamedObjectsDictionaryId,
                	OpenMode.ForRead) as DBDictionary;
				if(!nod.Contains("XREC_CATASTRO_PREDIO_XML")){
					msg = "No hay informacion de Predio Almacenado en este dibujo!";
					return null;
				}
                	
				// Look up the data Xrecord by its key name
                ObjectId id = nod.GetAt("XREC_CATASTRO_PREDIO_XML");
                
				// Open the Xrecord object for read
                Xrecord xrec =trans.GetObject(id,OpenMode.ForRead) as Xrecord;
                
                int value =0;
                
                using(ResultBuffer rb = xrec.Data)
                {
                    if(rb!=null)   
                    {
                        using(MemoryStream stream = new MemoryStream())
                        {
                            TypedValue[] values = rb.AsArray();
                            if(values!=null)
                            {
                                TypedValue first = values[0];
                                if(first.TypeCode == (short)DxfCode.Text)
                                {
                                    for (int i = 1; i< (values.Length); i++)
                                    {
                                
                                        if (values[i].TypeCode == (short)DxfCode.BinaryChunk)
                                        {
                                            byte[] chunk = (byte[])values[i].Value;
                                            value=chunk.Length;
                                            stream.Write(chunk,0,value);
                                        }
                                        
                                    }

                                    stream.Position = 0;
                                    // The bytes are exactly what XmlDocument.Save produced in
                                    // StorePredioXML, so Load reads back the same text and
                                    // encoding.
                                    System.Xml.XmlDocument document2 = new XmlDocument();  
                                    document2.Load(stream);
                                    predio = BRIVINO.Catastro.Datos.PredioCatastro.FromXmlDocument(document2);  
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex){
				msg=ex.Message;
            }
            
			// No handler is attached in this method, so this removal has no effect.
			AppDomain.CurrentDomain.AssemblyResolve-=new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            return predio;

		}
        /// <summary>
        /// With a null predio, the XML entry is removed from the named objects dictionary.
        /// Otherwise predio.FormularioXML() is saved and stored with the same Text-plus-chunks
        /// layout as the binary store. Because it uses the key "XREC_CATASTRO_PREDIO_XML", it does
        /// not touch the binary entry.
        /// </summary>
        public static void StorePredioXML(Document doc, Transaction trans, PredioCatastro predio, out string msg)
        {
            msg = null;
            try
            {
                if (predio == null)
                {
                    DBDictionary nod = trans.GetObject(
                        doc.Database.NamedObjectsDictionaryId,
                        OpenMode.ForWrite) as DBDictionary;
                    nod.Remove("XREC_CATASTRO_PREDIO_XML");
                }
                else
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        XmlDocument xmldoc = predio.FormularioXML();
                        // Save leaves the stream positioned at its end; ChunkStream rewinds it
                        // before reading.
                        xmldoc.Save(stream);
                        byte[][] chunks = ChunkStream(stream);
                        if (chunks.Length != 0)
                        {
                            List<TypedValue> valuesChunks = new List<TypedValue>();
                            valuesChunks.Add(new TypedValue((int)DxfCode.Text, predio.GetType().FullName));
                            for (int i = 0; i < chunks.Length; i++)
                            {
                                valuesChunks.Add(new TypedValue((int)DxfCode.BinaryChunk, chunks[i]));
                            }
                            ResultBuffer combinedData = new ResultBuffer(valuesChunks.ToArray());
                            Xrecord xrec = new Xrecord();
                            xrec.Data = combinedData;
                            combinedData.Dispose();

                            DBDictionary nod = trans.GetObject(doc.Database.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                            nod.SetAt("XREC_CATASTRO_PREDIO_XML", xrec);
                            trans.AddNewlyCreatedDBObject(xrec, true);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                msg = ex.Message;
            }
        }
    }
}
