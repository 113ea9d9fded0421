/*
 * Helpers shared by the area calculations. Floor type is resolved from entity color with an xdata
 * fallback, and written to xdata with color kept in step. A missing block number defaults to block
 * 1. Linetypes are checked and loaded in the active drawing. A per-user default file is located on
 * the application's support path, and warning texts are shown truncated.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace BRIVINO.Catastro.Formulario
{
    public sealed class Common
    {
        public const string FDRC_DEFAULT_FILE = "Default.fdrx";
        public const string FDRC_LIB_FILE = "CatastroBase.dll";
        public const string FDRC_CONFIG_FILE = "FDRCConfig.xml";

        #region Atributos ACAD

        /// <summary>
        /// A color index that maps to a floor type wins. Otherwise the xdata value decides.
        /// </summary>
        public static BRIVINO.Catastro.Datos.TipoPlanta GetTipoPlantaEntidad(Transaction trans, Entity ent)
        {
            BRIVINO.Catastro.Datos.TipoPlanta tpln;
            if (BRIVINO.Catastro.Datos.CapaDibujo.GetTipoPisoPorColor(ent.ColorIndex, out tpln))
            {
                return tpln;
            }
            else
            {
                return AcXRecord.GetTipoPlanta(trans, ent);
            }
        }
        /// <summary>
        /// The floor type is always written to xdata. The entity is recolored only when its layer
        /// does not end in "_X", so excess-area polygons keep their own color, and their floor type
        /// can only be read from xdata.
        /// </summary>
        public static void SetTipoPiso(Transaction acTrans, Entity ent, BRIVINO.Catastro.Datos.TipoPlanta tpln)
        {
            if (!ent.IsWriteEnabled) ent.UpgradeOpen ();
            AcXRecord.AddXDataTipoPlanta(acTrans, ent, tpln);
            //Colorear segun idpiso

            if (!ent.Layer.EndsWith("_X"))
            {
                int ci = BRIVINO.Catastro.Datos.CapaDibujo.GetColorTipoPiso(tpln);
                ent.ColorIndex = ci;
            }
        }


        public static int GetNumeroBloqueEntidad(Transaction trans, Entity ent)
        {
            int nbe = AcXRecord.GetNumeroBloque(trans, ent);
            // An entity whose block number comes back as 0 is counted as block 1.
            if (nbe == 0) return 1;
            return nbe;
        }

        /// <summary>
        /// This opens and commits its own transaction on the active document's database, separate
        /// from any transaction the caller holds. The name is loaded from acad.lin only if it is
        /// not already in the table.
        /// </summary>
        public static void CargarTipoLinea(string ltype)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database acDb = doc.Database;

            using (Transaction acTrans = acDb.TransactionManager.StartTransaction())
            {
                // Get the linetype table from the drawing
                LinetypeTable acLineTypTbl = acTrans.GetObject(acDb.LinetypeTableId, OpenMode.ForRead) as LinetypeTable;

                string sLineTypName = ltype;

                if (!acLineTypTbl.Has(sLineTypName)){
                    acDb.LoadLineTypeFile(sLineTypName, "acad.lin");
                }

                acTrans.Commit();
            }
        }

        /// <summary>
        /// This checks the active document's linetype table through the caller's transaction,
        /// whichever drawing the entity belongs to.
        /// </summary>
        public static bool VerificarTipoLinea(Transaction acTrans, string ltype)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database acDb = doc.Database;
            LinetypeTable acLineTypTbl = acTrans.GetObject(acDb.LinetypeTableId, OpenMode.ForRead) as LinetypeTable;
            return acLineTypTbl.Has(ltype);
        }

        #endregion

        #region FDRC

        /// <summary>
        /// SupportPath is read through late-bound property calls on the application's COM object
        /// and split on ';'. A trailing ';' yields an empty entry.
        /// </summary>
        public static string[] GetSupportSearhPath()
        {
            object acadApp = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
            object acadPreferences = acadApp.GetType().InvokeMember
                        ("Preferences", System.Reflection.BindingFlags.GetProperty, null, acadApp, null);
            object acadFiles = acadPreferences.GetType().InvokeMember
                        ("Files", System.Reflection.BindingFlags.GetProperty, null, acadPreferences, null);
            string acadSupportDirs = acadFiles.GetType().InvokeMember
                        ("SupportPath", System.Reflection.BindingFlags.GetProperty, null, acadFiles, null) as String;
            return acadSupportDirs.Split(";".ToCharArray());
        }

        public static string GetUserName()
        {
            string usr = "usr";
            try
            {  // some enviroment do not allow this call
                usr = System.Environment.UserName;
                if (usr.Contains("\\"))
                {
                    usr = usr.Substring(usr.LastIndexOf("\\") + 1);
                }
            }
            catch
            {
                usr = "usr";
            }
            return usr;
        }

        public static string GetUserDomain()
        {
            string usr = "";
            try
            {  // some enviroment do not allow this call
                usr = System.Environment.UserDomainName;
            }
            catch
            {
                usr = "";
            }
            return usr;
        }

        /// <summary>
        /// For user "user1", the file name is "user1_Default.fdrx".
        /// </summary>
        public static String GetDefaulFdrcFile() { return GetUserName() + "_Default.fdrx"; }

        /// <summary>
        /// Support directories are tried in path order. The first one holding both the library and
        /// the per-user file wins. Null is returned when none qualifies or when reading the path
        /// throws, and in the second case a message goes to the editor.
        /// </summary>
        public static string GetDefaultFDRZ()
        {
            try {
                string df = GetDefaulFdrcFile(); 
                string[] supports = GetSupportSearhPath();
                foreach (string support in supports){
                    string path = System.IO.Path.Combine(support, df);
                    string path_lib = System.IO.Path.Combine(support, FDRC_LIB_FILE);
                    if (System.IO.File.Exists(path_lib) && System.IO.File.Exists(path)) return path;
                }
            }
            catch (Exception ex){
                Utility.Editor.WriteMessage("No se pudo recuperar fdrc por defecto: {0}", ex.Message);
            }
            return null;
        }
        #endregion

        #region Reportes

        public static void ShowAlerts(string mensajes, string titulo)
        {
            // Texts longer than 1600 characters are cut to their first 1600, and " ... mas" is
            // appended to show that more was omitted.
            int MAXIMO = 1600;
            string texto = (mensajes.Length > MAXIMO) ? mensajes.Substring(0, MAXIMO) + " ... mas" : mensajes;
            System.Windows.Forms.MessageBox.Show(texto, titulo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
        }

        #endregion
    }
}
