/*
 * Opens the main window, writes two small files in a new temp folder and shows the Data Drop
 * list's tab. It then hands the list synthetic drag events: a text payload must be refused, and a
 * file-drop payload accepted as Copy, after which the list holds both files' full paths in drop
 * order.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    // The Video tab's "Data Drop" list: files dropped on it from the file manager are listed by their full path.
    public class JobTests4
    {
        /// <summary>
        /// The event starts with Effect None, so any other Effect the assertions see was set by the
        /// list's handler.
        /// </summary>
        static DragEventArgs Drag(DataObject data) => new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);

        static void Raise(Control c, string onEvent, DragEventArgs e)
        {
            // OnDragEnter and OnDragDrop are protected on Control, so reflection calls them to
            // fire the list's handlers without a real drag.
            typeof(Control).GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        }

        [Fact]
        public void DataDrop_ListsDroppedFiles_RefusesOtherData()
        {
            string dir = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                string a = dir + "a.dat", b = dir + "b.fit";
                File.WriteAllText(a, "1 2");
                File.WriteAllText(b, "x");
                var list = w.Get<ListBox>("listDataDrop");
                for (Control c = list; c != null; c = c.Parent)
                    if (c is TabPage page) ((TabControl)page.Parent).SelectedTab = page;
                Application.DoEvents();
                Assert.True(list.AllowDrop);

                var text = Drag(new DataObject(DataFormats.Text, "abc"));
                Raise(list, "OnDragEnter", text);
                Assert.Equal(DragDropEffects.None, text.Effect);

                var files = new DataObject(DataFormats.FileDrop, new[] { a, b });
                var enter = Drag(files);
                Raise(list, "OnDragEnter", enter);
                Assert.Equal(DragDropEffects.Copy, enter.Effect);
                Raise(list, "OnDragDrop", Drag(files));
                Assert.Equal(new[] { Path.GetFullPath(a), Path.GetFullPath(b) }, list.Items.Cast<object>().Select(o => o.ToString()).ToArray());
            }
        }
    }
}
