// Stand-in of the AutoCAD .NET API: application, documents, runtime attributes, colours, file dialog and the COM preferences.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace AcadStub
{
    public static class Settings
    {
        /// <summary>The support search path (';'-separated) that Preferences.Files.SupportPath reports; the host sets it.</summary>
        public static string SupportPath { get; set; } = "";
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public sealed class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }

    public sealed class Document
    {
        internal Document(string name)
        {
            Name = name;
            Database = new Database(true, false) { Filename = Path.GetFullPath(name) };
            Editor = new Editor(this);
        }

        public string Name { get; }
        public Database Database { get; }
        public Editor Editor { get; }
        public Autodesk.AutoCAD.DatabaseServices.TransactionManager TransactionManager => Database.TransactionManager;
        public DocumentLock LockDocument() => new DocumentLock();
    }

    public sealed class DocumentCollection : IEnumerable<Document>
    {
        private readonly List<Document> docs = new List<Document>();
        private Document active;

        public int Count => docs.Count;

        public Document MdiActiveDocument
        {
            get => active;
            set { active = value; HostApplicationServices.WorkingDatabase = value?.Database; }
        }

        /// <summary>Opens a new empty drawing of the given name (model space, layer "0") and makes it the active one.</summary>
        public Document Add(string templateFileName)
        {
            Document d = new Document(templateFileName);
            docs.Add(d);
            MdiActiveDocument = d;
            return d;
        }

        public IEnumerator<Document> GetEnumerator() => docs.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        /// <summary>The COM application object; its Preferences.Files.SupportPath reads AcadStub.Settings.SupportPath.</summary>
        public static object AcadApplication { get; } = new Autodesk.AutoCAD.Interop.AcadApplication();
        public static void ShowAlertDialog(string message) { Core.Application.ShowAlertDialog(message); }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public sealed class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static void ShowAlertDialog(string message) { Console.Out.WriteLine(message); }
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

    public class AcadPreferencesFiles
    {
        public string SupportPath { get => AcadStub.Settings.SupportPath; set => AcadStub.Settings.SupportPath = value; }
    }
}

namespace Autodesk.AutoCAD.Interop.Common
{
    public enum AcColor { acByBlock = 0, acRed = 1, acYellow = 2, acGreen = 3, acCyan = 4, acBlue = 5, acMagenta = 6, acWhite = 7, acByLayer = 256 }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public enum TransientDrawingMode { DirectShortTerm = 0, Highlight = 1, DirectTopmost = 2, Main = 3, Contrast = 4 }
}

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, NoPerspective = 8, NoMultiple = 16, NoTileMode = 32,
        NoPaperSpace = 64, NoOem = 256, Undefined = 512, InProgress = 1024, Defun = 2048, Session = 0x200000,
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(null, globalName, null, CommandFlags.Modal) { }
        public CommandMethodAttribute(string globalName, CommandFlags flags) : this(null, globalName, null, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags) : this(groupName, globalName, null, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
        {
            GroupName = groupName; GlobalName = globalName; LocalizedNameId = localizedNameId; Flags = flags;
        }
        public string GroupName { get; }
        public string GlobalName { get; }
        public string LocalizedNameId { get; }
        public CommandFlags Flags { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum ErrorStatus
    {
        OK = 0, NotImplementedYet, InvalidInput, InvalidIndex, InvalidExtents, KeyNotFound, DuplicateRecordName,
        NullObjectId, WasErased, NotInDatabase, AlreadyInDb, UnknownHandle, NotTopTransaction, NotOpenForWrite,
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus) : base("e" + errorStatus) { ErrorStatus = errorStatus; }
        public ErrorStatus ErrorStatus { get; }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195, ByPen = 196, Foreground = 197, LayerOff = 198, LayerFrozen = 199, None = 200 }

    public struct EntityColor
    {
        internal EntityColor(ColorMethod m, short index, byte r, byte g, byte b) { ColorMethod = m; ColorIndex = index; Red = r; Green = g; Blue = b; }
        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    /// <summary>An AutoCAD colour: by layer (index 256), by block (0), an ACI index 1-255, or a true colour.</summary>
    public sealed class Color
    {
        private readonly short index;
        private readonly System.Drawing.Color rgb;

        private Color(ColorMethod m, short index, System.Drawing.Color rgb) { ColorMethod = m; this.index = index; this.rgb = rgb; }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            if (colorIndex == 256 || colorMethod == ColorMethod.ByLayer) return new Color(ColorMethod.ByLayer, 256, System.Drawing.Color.White);
            if (colorIndex == 0 || colorMethod == ColorMethod.ByBlock) return new Color(ColorMethod.ByBlock, 0, System.Drawing.Color.White);
            if (colorIndex < 0 || colorIndex > 256) throw new ArgumentOutOfRangeException(nameof(colorIndex));
            return new Color(ColorMethod.ByAci, colorIndex, Aci(colorIndex));
        }

        public static Color FromRgb(byte red, byte green, byte blue) => new Color(ColorMethod.ByColor, -1, System.Drawing.Color.FromArgb(red, green, blue));

        public ColorMethod ColorMethod { get; }
        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;
        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;
        public bool IsByAci => ColorMethod == ColorMethod.ByAci;
        public bool IsByColor => ColorMethod == ColorMethod.ByColor;
        public System.Drawing.Color ColorValue => rgb;
        public byte Red => rgb.R;
        public byte Green => rgb.G;
        public byte Blue => rgb.B;

        /// <summary>The ACI index; a true colour gives the nearest ACI colour.</summary>
        public short ColorIndex => index >= 0 ? index
            : (short)Enumerable.Range(1, 255).OrderBy(i => Dist(Aci((short)i), rgb)).First();

        public EntityColor EntityColor => new EntityColor(ColorMethod, ColorIndex, rgb.R, rgb.G, rgb.B);

        public override string ToString() => IsByLayer ? "BYLAYER" : IsByBlock ? "BYBLOCK" : IsByAci ? index.ToString() : rgb.R + "," + rgb.G + "," + rgb.B;

        private static int Dist(System.Drawing.Color a, System.Drawing.Color b) => (a.R - b.R) * (a.R - b.R) + (a.G - b.G) * (a.G - b.G) + (a.B - b.B) * (a.B - b.B);

        /// <summary>RGB of an ACI index: 1-9 the standard colours, 10-249 hue rows of ten shades, 250-255 greys.</summary>
        private static System.Drawing.Color Aci(short i)
        {
            int[][] basic = { new[] { 255, 0, 0 }, new[] { 255, 255, 0 }, new[] { 0, 255, 0 }, new[] { 0, 255, 255 }, new[] { 0, 0, 255 }, new[] { 255, 0, 255 }, new[] { 255, 255, 255 }, new[] { 128, 128, 128 }, new[] { 192, 192, 192 } };
            if (i >= 1 && i <= 9) return System.Drawing.Color.FromArgb(basic[i - 1][0], basic[i - 1][1], basic[i - 1][2]);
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
        public enum OpenFileDialogFlags { NoUrls = 0x1, DefaultIsFolder = 0x2, ForceDefaultFolder = 0x4, AllowMultiple = 0x8, NoTestFileCreate = 0x10, SearchPath = 0x20 }

        private readonly string title, defaultName, extension;
        private readonly OpenFileDialogFlags flags;
        private string[] files = new string[0];

        public OpenFileDialog(string title, string defaultName, string extension, string dialogName, OpenFileDialogFlags flags)
        {
            this.title = title; this.defaultName = defaultName; this.extension = extension; this.flags = flags;
        }

        public string Filename => files.FirstOrDefault();
        public string[] GetFilenames() => files;

        public System.Windows.Forms.DialogResult ShowDialog()
        {
            using (var dlg = new System.Windows.Forms.OpenFileDialog())
            {
                string exts = string.Join(";", (extension ?? "*").Split(';').Select(e => "*." + e.Trim()));
                dlg.Title = title;
                dlg.FileName = defaultName;
                dlg.Filter = exts + "|" + exts;
                dlg.Multiselect = (flags & OpenFileDialogFlags.AllowMultiple) != 0;
                System.Windows.Forms.DialogResult r = dlg.ShowDialog();
                if (r == System.Windows.Forms.DialogResult.OK) files = dlg.FileNames;
                return r;
            }
        }
    }
}
