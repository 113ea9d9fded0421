// Runs commands as the console host does (AcadStub.Host), on one UI thread: a new drawing per Acad, answers queued
// for the prompts, and dialogs answered by actions run on the form they open (unanswered ones are cancelled).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using AcadStub;
using BRIVINO.Catastro.Controles;
using BRIVINO.Catastro.Datos;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CatastroBase.Tests
{
    public class Acad
    {
        private static readonly BlockingCollection<Action> trabajos = new BlockingCollection<Action>();
        private readonly Queue<Action<Form>> dialogos = new Queue<Action<Form>>();

        static Acad()
        {
            Thread ui = new Thread(() => { foreach (Action a in trabajos.GetConsumingEnumerable()) a(); }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void EnUI(Action a)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim hecho = new ManualResetEventSlim())
            {
                trabajos.Add(() => { try { a(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } hecho.Set(); });
                hecho.Wait();
            }
            error?.Throw();
        }

        public Host Host { get; private set; }
        /// <summary>The exception the last command let out (printed by the host), or null.</summary>
        public Exception Error { get; private set; }

        public Acad(string dibujo = "Lote1.dwg")
        {
            EnUI(() => Host = new Host(dibujo, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CatastroBase.dll")));
        }

        /// <summary>Queues an answer to the next dialog (a Form, a MessageBox, or a file dialog's form: see Archivo).</summary>
        public Acad Dialogo(Action<Form> accion)
        {
            dialogos.Enqueue(accion);
            return this;
        }

        /// <summary>Runs a command line with the answers to its prompts (null once they run out); returns what it printed.</summary>
        public string Run(string comando, params string[] respuestas)
        {
            Queue<string> cola = new Queue<string>(respuestas);
            StringWriter salida = new StringWriter();
            EnUI(() =>
            {
                TextWriter consola = Console.Out;
                HashSet<Form> vistos = new HashSet<Form>();
                ExceptionDispatchInfo fallo = null;
                Console.SetOut(salida);
                Input.Source = () => cola.Count > 0 ? cola.Dequeue() : null;
                using (System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 50 })
                {
                    t.Tick += (s, e) =>
                    {
                        vistos.RemoveWhere(f => !f.Visible);
                        Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && x.Modal);
                        if (f == null || !vistos.Add(f)) return;
                        salida.WriteLine("\n[dialog: {0}]", f.Text);
                        // an answer that throws cancels its dialog; the test then fails with its exception
                        try { if (dialogos.Count > 0) dialogos.Dequeue()(f); else f.Close(); }
                        catch (Exception ex) { fallo = fallo ?? ExceptionDispatchInfo.Capture(ex); f.Close(); }
                    };
                    t.Start();
                    try { Error = Host.Run(comando); }
                    finally { Console.SetOut(consola); dialogos.Clear(); }
                }
                fallo?.Throw();
            });
            return salida.ToString();
        }

        /// <summary>Runs c_iniciar, answering FrmInicial with the record type and counts (layers created).</summary>
        public Acad Iniciar(TipoRegistroPredio tipo = TipoRegistroPredio.Construccion, int bloques = 1, int pisos = 1, int sotanos = 0)
        {
            Dialogo(f =>
            {
                FrmInicial fi = (FrmInicial)f;
                fi.TipoRegistro = tipo;
                // typed as a user types over the box's selected text
                fi.NumBloques.Text = bloques.ToString();
                fi.NumPisos.Text = pisos.ToString();
                fi.NumSotanos.Text = sotanos.ToString();
                fi.ChkActualizarCapas.Checked = true;
                fi.btnAceptar.PerformClick();
            }).Run("c_iniciar");
            return this;
        }

        /// <summary>Answers an Open/SaveFileDialog (Mono draws it as its own form) with a path and accepts it; null cancels it.</summary>
        public static void Archivo(Form f, string ruta)
        {
            // Mono lists the dialog's folder on a thread of its own: answering before it is done breaks the run.
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            if (ruta == null)
            {
                f.Close();
                return;
            }
            const BindingFlags F = BindingFlags.Instance | BindingFlags.NonPublic;
            object dlg = f.GetType().GetField("owner", F).GetValue(f);
            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", F).GetValue(dlg)).Text = ruta;
            ((Button)typeof(FileDialog).GetField("openSaveButton", F).GetValue(dlg)).PerformClick();
        }

        /// <summary>The control of the form with that name (searched through its children).</summary>
        public static T Buscar<T>(Form f, string nombre) where T : Control => (T)f.Controls.Find(nombre, true).Single();
    }
}
