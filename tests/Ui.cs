/*
 * Provides the UI test harness. UiTest gives each test a fresh working directory and fresh program
 * state, plus helpers to find controls, click them and pump messages. Closer watches
 * Application.OpenForms from a background thread to record message box texts and close windows.
 * Tests must run one at a time because they share Program's static state and the process's current
 * directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SocialMediaPhoneExtractor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Closes the windows that the program opens, on whichever thread, keeping the message boxes' texts.
    /// </summary>
    public sealed class Closer : IDisposable
    {
        /// <summary>
        /// Message boxes are instances of MessageBox's non-public nested MessageBoxForm, whose
        /// private msgbox_text field holds the shown text.
        /// </summary>
        static readonly FieldInfo MessageText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        readonly Func<Form, bool> Which;
        readonly HashSet<Form> Seen = new HashSet<Form>();
        readonly List<string> texts = new List<string>();
        public readonly List<Form> Closed = new List<Form>();
        /// <summary>
        /// Runs on the window's own thread just before it is closed.
        /// </summary>
        public Action<Form> BeforeClose = f => { };
        readonly Thread Watcher;
        volatile bool Done;

        public Closer(Func<Form, bool> which = null)
        {
            // With no predicate, only message boxes are closed.
            Which = which ?? (f => false);
            Watcher = new Thread(Watch) { IsBackground = true };
            Watcher.Start();
        }

        public string[] Texts { get { lock (texts) return texts.ToArray(); } }

        void Watch()
        {
            while (!Done)
            {
                Thread.Sleep(100);
                Form[] forms;
                // The form list can change while another thread opens or closes a window, which
                // makes the enumeration throw; the pass is then retried.
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { continue; }
                foreach (Form f in forms)
                {
                    bool isMessage = f.GetType().DeclaringType == typeof(MessageBox);
                    // BeginInvoke needs a handle. Seen makes each form handled once, even though
                    // it stays open until its own thread runs the close.
                    if (!f.IsHandleCreated || !(isMessage || Which(f)) || !Seen.Add(f)) continue;
                    lock (texts)
                    {
                        if (isMessage) texts.Add((string)MessageText.GetValue(f));
                        Closed.Add(f);
                    }
                    // The close is posted to the form's own thread rather than done from the
                    // watcher.
                    f.BeginInvoke(new Action(() => { BeforeClose(f); f.Close(); }));
                }
            }
        }

        public void Dispose()
        {
            Done = true;
            // Waits for the watcher's current pass to end, so no further form is picked up after
            // Dispose returns.
            Watcher.Join();
        }
    }

    /// <summary>
    /// Each test runs in an empty working directory with the program's state as at a fresh start.
    /// </summary>
    public abstract class UiTest : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "spe-" + Guid.NewGuid().ToString("N"));

        protected UiTest()
        {
            Directory.CreateDirectory(Dir);
            // Relative file names used by the tests and the program resolve here.
            Directory.SetCurrentDirectory(Dir);
            Program.AppSettings = new Settings();
            Program.LanguagesManager = new Languages();
            Program.Stopped = false;
        }

        /// <summary>
        /// Pumps this thread's messages until the condition holds.
        /// </summary>
        protected static void WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                // DoEvents runs this thread's queued messages, such as the search's grid updates.
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        protected static void Pump(int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(50); }
        }

        protected static T Find<T>(Form form, string name) where T : Control
        {
            // Single fails the test if the name matches no control or more than one.
            return (T)form.Controls.Find(name, true).Single();
        }

        protected static void Click(Form form, string name)
        {
            Find<Button>(form, name).PerformClick();
        }

        /// <summary>
        /// Runs Program.Main until its main window has opened, then looks at the window and closes it.
        /// </summary>
        protected static MainForm RunMain(Action<MainForm> look = null)
        {
            using (Closer closer = new Closer(f => f is MainForm) { BeforeClose = f => look?.Invoke((MainForm)f) })
            {
                Program.Main();
                // Closed must hold only the main window, so a message box during start also fails
                // the test.
                return (MainForm)closer.Closed.Single();
            }
        }

        public virtual void Dispose()
        {
            // Moves out of the directory before deleting it; a delete that fails with IOException
            // is ignored.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
