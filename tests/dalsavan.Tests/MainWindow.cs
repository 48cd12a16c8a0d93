using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace dalsavan.Tests
{
    // The main window as Main builds it, with access to its private controls and methods.
    public sealed class MainWindow : IDisposable
    {
        public readonly Form1 Form;

        // The program's message boxes are modal: a timer on the test's thread closes each one and keeps its text here.
        public static readonly List<string> Messages = new List<string>();
        /// <summary>
        /// A Forms timer ticks on the thread that created it, so each test thread keeps its own
        /// closer.
        /// </summary>
        [ThreadStatic] static Timer closer;
        // set by a test for the length of a call: every closer answers the boxes with it instead of closing them
        public static DialogResult? Answer;

        static void CloseMessageBoxes()
        {
            // Each thread gets only one timer. Later calls from every new MainWindow and every
            // NewFolder do nothing.
            if (closer != null) return;
            closer = new Timer { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                // The open forms are copied first, because closing a box changes
                // Application.OpenForms while it is being walked.
                foreach (Form f in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                {
                    // The message box is found by the name of its type, because that type cannot
                    // be named in code.
                    if (f.GetType().Name != "MessageBoxForm") continue;
                    // Every non-empty string field that differs from the caption is kept. One box
                    // may add several entries.
                    foreach (var fi in f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                        if (fi.FieldType == typeof(string) && fi.GetValue(f) is string t && t.Length > 0 && t != f.Text)
                            Messages.Add(t);
                    // Setting DialogResult on a modal form ends its ShowDialog with that result,
                    // just as Close would.
                    if (Answer != null) f.DialogResult = Answer.Value; else f.Close();
                }
            };
            closer.Start();
        }

        // fresh: the window starts from the default settings, not from what an earlier test left on closing
        public MainWindow(bool fresh = true)
        {
            Messages.Clear();
            CloseMessageBoxes();
            if (fresh) { _ = dalsavan.Properties.Settings.Default.FITS; dalsavan.Properties.Settings.Default.Reset(); }   // Mono resets only the values already read
            Form = new Form1();
            Form.Show();
            // The Load and Shown handlers run before the test reads any control.
            Application.DoEvents();
        }

        public T Get<T>(string name) where T : class
        {
            // An unknown name makes f null and GetValue throw. A wrong T makes the cast throw.
            var f = typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return (T)f.GetValue(Form);
        }

        public void Set(string name, object value)
        {
            typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(Form, value);
        }

        public string Text(string control, string value = null)
        {
            var c = Get<Control>(control);
            // A null value only reads the text. An empty string does clear it.
            if (value != null) c.Text = value;
            return c.Text;
        }

        public void Check(string radioOrCheck)
        {
            var c = Get<Control>(radioOrCheck);
            // Any control that is not a RadioButton is cast to CheckBox, so other types throw.
            if (c is RadioButton r) r.Checked = true; else ((CheckBox)c).Checked = true;
        }

        // a button clicks only on the tab shown (Mono): its tab pages are brought to the front first
        public void Click(string button)
        {
            for (Control c = Get<Control>(button); c != null; c = c.Parent)
                if (c is TabPage page) ((TabControl)page.Parent).SelectedTab = page;
            Application.DoEvents();
            Get<Button>(button).PerformClick();
            Application.DoEvents();
        }

        public object Call(string method, params object[] args)
        {
            // An overloaded name throws AmbiguousMatchException. Exceptions from the method arrive
            // wrapped in TargetInvocationException.
            return typeof(Form1).GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(Form, args);
        }

        public void Dispose()
        {
            // The form is closed before it is disposed, so its closing handlers run.
            // MainWindowTests relies on the settings being saved then.
            Form.Close();
            Form.Dispose();
        }

        // a new empty working folder, ending with the separator the code expects
        public static string NewFolder()
        {
            CloseMessageBoxes();
            // A GUID in "N" form is 32 hex digits, so every call gets a folder of its own.
            string d = Path.Combine(Path.GetTempPath(), "ispec_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            // Callers append file names straight onto the folder, as in dir + "a.dat".
            return d + Path.DirectorySeparatorChar;
        }
    }
}
