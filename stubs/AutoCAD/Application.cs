// Stand-in of the AutoCAD .NET API: application, documents, runtime attributes, colours, file dialog and the COM preferences.
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public sealed class Document
    {
        internal Document(string name)
        {
            Name = name;
            Database = new Database { Filename = Path.GetFullPath(name) };
            Editor = new Editor(this);
        }

        public string Name { get; }
        public Database Database { get; }
        public Editor Editor { get; }
        public Autodesk.AutoCAD.DatabaseServices.TransactionManager TransactionManager => Database.TransactionManager;
    }

    public sealed class DocumentCollection
    {
        public Document MdiActiveDocument { get; private set; }

        /// <summary>Opens a new empty drawing of the given name (model space, layer "0") and makes it the active one.</summary>
        public Document Add(string templateFileName) => MdiActiveDocument = new Document(templateFileName);
    }

    public sealed class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        /// <summary>The COM application object, read by late binding (Preferences.Files.SupportPath).</summary>
        public static object AcadApplication { get; } = new Autodesk.AutoCAD.Interop.AcadApplication();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public sealed class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

namespace Autodesk.AutoCAD.Interop
{
    public class AcadApplication
    {
        public AcadPreferences Preferences { get; } = new AcadPreferences();
    }

    public class AcadPreferences
    {
        public AcadPreferencesFiles Files { get; } = new AcadPreferencesFiles();
    }

    /// <summary>The support search path (';'-separated); the host sets it.</summary>
    public class AcadPreferencesFiles
    {
        public string SupportPath { get; set; } = "";
    }
}

// Namespaces the plug-in names in using directives, though it calls nothing in them.
namespace Autodesk.AutoCAD.Interop.Common
{
    public enum AcColor { acByLayer = 256 }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public enum TransientDrawingMode { Main = 3 }
}

namespace Autodesk.AutoCAD.DatabaseServices.Filters
{
    public class LayerFilter
    {
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags { Modal = 0, UsePickSet = 2 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        /// <summary>
        /// The flags are dropped here and the attribute has no Flags property, unlike the library's
        /// attribute, which keeps them.
        /// </summary>
        public CommandMethodAttribute(string globalName, CommandFlags flags) : this(globalName) { }
        public string GlobalName { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum ErrorStatus { InvalidInput, InvalidExtents, KeyNotFound, DuplicateRecordName, NullObjectId, WasErased, NotInDatabase, AlreadyInDb, UnknownHandle, WasOpenForWrite }

    public class Exception : System.Exception
    {
        /// <summary>
        /// The status lives only in the message here ("e" plus its name), whereas the library's
        /// exception also exposes it through an ErrorStatus property.
        /// </summary>
        public Exception(ErrorStatus errorStatus) : base("e" + errorStatus) { }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByAci = 195 }

    public struct EntityColor
    {
        internal EntityColor(System.Drawing.Color c) { Red = c.R; Green = c.G; Blue = c.B; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    /// <summary>An AutoCAD colour: by layer (index 256), by block (0) or an ACI index 1-255.</summary>
    public sealed class Color
    {
        private Color(short index) { ColorIndex = index; }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex) =>
            new Color(colorMethod == ColorMethod.ByLayer ? (short)256 : colorIndex);

        public short ColorIndex { get; }
        public System.Drawing.Color ColorValue => Aci(ColorIndex);
        public EntityColor EntityColor => new EntityColor(ColorValue);

        /// <summary>RGB of an ACI index: 1-9 the standard colours, 10-249 hue rows of ten shades, 250-255 greys; by layer/block white.</summary>
        private static System.Drawing.Color Aci(short i)
        {
            int[][] basic = { new[] { 255, 0, 0 }, new[] { 255, 255, 0 }, new[] { 0, 255, 0 }, new[] { 0, 255, 255 }, new[] { 0, 0, 255 }, new[] { 255, 0, 255 }, new[] { 255, 255, 255 }, new[] { 128, 128, 128 }, new[] { 192, 192, 192 } };
            if (i <= 0 || i > 255) i = 7;
            if (i <= 9) return System.Drawing.Color.FromArgb(basic[i - 1][0], basic[i - 1][1], basic[i - 1][2]);
            if (i >= 250) { int g = new[] { 51, 91, 132, 173, 214, 255 }[i - 250]; return System.Drawing.Color.FromArgb(g, g, g); }
            double hue = (i / 10 - 1) * 15.0, v = new[] { 1.0, 0.8, 0.6, 0.5, 0.3 }[(i % 10) / 2], sat = i % 2 == 0 ? 1.0 : 0.5;
            Func<double, int> f = n =>
            {
                double k = (n + hue / 60) % 6;
                return (int)Math.Round(255 * v * (1 - sat * Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1))));
            };
            return System.Drawing.Color.FromArgb(f(5), f(3), f(1));
        }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>AutoCAD's file-open dialog, shown as a WinForms OpenFileDialog.</summary>
    public class OpenFileDialog
    {
        [Flags]
        public enum OpenFileDialogFlags { AllowMultiple = 0x8, NoTestFileCreate = 0x10 }

        private readonly string title, defaultName, extension;
        private readonly OpenFileDialogFlags flags;

        public OpenFileDialog(string title, string defaultName, string extension, string dialogName, OpenFileDialogFlags flags)
        {
            this.title = title; this.defaultName = defaultName; this.extension = extension; this.flags = flags;
        }

        public string Filename { get; private set; }

        public System.Windows.Forms.DialogResult ShowDialog()
        {
            using (var dlg = new System.Windows.Forms.OpenFileDialog())
            {
                string exts = string.Join(";", extension.Split(';').Select(e => "*." + e.Trim()));
                dlg.Title = title;
                dlg.FileName = defaultName;
                dlg.Filter = exts + "|" + exts;
                dlg.Multiselect = (flags & OpenFileDialogFlags.AllowMultiple) != 0;
                System.Windows.Forms.DialogResult r = dlg.ShowDialog();
                if (r == System.Windows.Forms.DialogResult.OK) Filename = dlg.FileName;
                return r;
            }
        }
    }
}
