using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace dalsavan.Tests
{
    // The main window as Main builds it, with access to its private controls and methods.
    public sealed class MainWindow : IDisposable
    {
        public readonly Form1 Form;

        public MainWindow()
        {
            Form = new Form1();
            Form.Show();
            Application.DoEvents();
        }

        public T Get<T>(string name) where T : class
        {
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
            if (value != null) c.Text = value;
            return c.Text;
        }

        public void Check(string radioOrCheck)
        {
            var c = Get<Control>(radioOrCheck);
            if (c is RadioButton r) r.Checked = true; else ((CheckBox)c).Checked = true;
        }

        public void Click(string button)
        {
            Get<Button>(button).PerformClick();
            Application.DoEvents();
        }

        public object Call(string method, params object[] args)
        {
            return typeof(Form1).GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(Form, args);
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
        }

        // a new empty working folder, ending with the separator the code expects
        public static string NewFolder()
        {
            string d = Path.Combine(Path.GetTempPath(), "ispec_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d + Path.DirectorySeparatorChar;
        }
    }
}
