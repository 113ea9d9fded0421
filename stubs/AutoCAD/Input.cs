// Stand-in for AutoCAD: where the Editor's prompts take their answers from.
// The console host reads them from standard input; a test queues them.
using System;

namespace AcadStub
{
    public static class Input
    {
        /// <summary>Returns the next answer line, or null at the end of input (AutoCAD's cancel).</summary>
        public static Func<string> Source = () => Console.In.ReadLine();

        /// <summary>Shows a prompt and returns the answer line (null when cancelled).</summary>
        public static string Next(string prompt)
        {
            Console.Out.Write(prompt);
            string s = Source();
            Console.Out.WriteLine(s ?? "*Cancel*");
            return s;
        }
    }
}
