// Stand-in for AutoCAD's program: opens a drawing, loads the plug-in and reads the command line from standard input.
// Usage: mono AcadHost.exe [drawing.dwg] [path/to/CatastroBase.dll]
using System;
using System.IO;

namespace AcadStub
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            string dibujo = args.Length > 0 ? args[0] : "Drawing1.dwg";
            string dll = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../../bin/Debug/net48/CatastroBase.dll");
            Host host = new Host(dibujo, dll);
            string linea;
            while ((linea = Input.Next("\nCommand: ")) != null)
                host.Run(linea);
            return 0;
        }
    }
}
