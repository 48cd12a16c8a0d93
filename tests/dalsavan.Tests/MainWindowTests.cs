/*
 * Two window tests: one checks that settings chosen in one window reach the next start, and the
 * other walks every tab page and gathers layout faults into a list asserted empty, so a single
 * failure reports them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    public class MainWindowTests
    {
        // The language and file type chosen on the settings tab are saved on closing and shown at the next start.
        [Fact]
        public void LanguageAndFileTypeAreKeptAcrossStarts()
        {
            var settings = dalsavan.Properties.Settings.Default;
            // Kept so the finally block can put the previous settings and their Global copies
            // back.
            string langue = settings.LANGUE, fits = settings.FITS;
            try
            {
                using (var w = new MainWindow())
                {
                    w.Check("radioAnglais");
                    w.Check("radioFITS");
                }
                // false skips the settings reset, so this window reads what closing the first one
                // saved.
                using (var w = new MainWindow(false))
                {
                    Assert.True(w.Get<RadioButton>("radioAnglais").Checked);
                    Assert.True(w.Get<RadioButton>("radioFITS").Checked);
                    Assert.Equal(".fits", Global.FITS);
                    Assert.Equal("US", Global.LANGUE);
                }
            }
            finally
            {
                settings.LANGUE = langue;
                settings.FITS = fits;
                settings.Save();
                Global.LANGUE = langue;
                Global.FITS = fits;
            }
        }
        // Every caption of the main window shows whole, none is twice in one box, each field of a box has its own caption
        // at its left, no control hides another, and no tab (Standard, eShel...) needs a sideways scroll bar.
        [Fact]
        public void EveryCaptionIsWholeDistinctAndBesideItsField()
        {
            using (var w = new MainWindow())
            {
                var bad = new List<string>();
                var all = new List<Control> { w.Form };
                // The list grows while it is read, so the index loop reaches every control in the
                // tree, breadth first.
                for (int i = 0; i < all.Count; i++) all.AddRange(all[i].Controls.Cast<Control>());
                foreach (TabPage p in all.OfType<TabPage>())
                {
                    // Climbs TabPage, TabControl, container, selecting each enclosing tab so that
                    // pages inside nested tab controls are shown before they are measured.
                    for (Control c = p; c is TabPage; c = c.Parent.Parent) ((TabControl)c.Parent).SelectedTab = (TabPage)c;
                    Application.DoEvents();
                    // A display rectangle wider than the client area means a horizontal scroll
                    // bar; only the pages of tabControl1 are checked.
                    if (p.Parent == w.Get<TabControl>("tabControl1") && p.DisplayRectangle.Width > p.ClientSize.Width) bad.Add("scroll " + p.Text);
                    var boxes = new List<Control> { p };
                    for (int i = 0; i < boxes.Count; i++) boxes.AddRange(boxes[i].Controls.Cast<Control>().Where(c => c.Visible && !(c is TableLayoutPanel)));
                    foreach (Control box in boxes)
                    {
                        var kids = box.Controls.Cast<Control>().Where(c => c.Visible).ToList();
                        var labels = kids.OfType<Label>().Where(l => l.Text != "").ToList();
                        foreach (var l in labels)
                            if (l.PreferredWidth > l.Width || labels.Count(k => k.Text == l.Text) > 1) bad.Add("caption " + l.Text);
                        foreach (var t in kids.OfType<TextBox>().Where(t => t.Name.StartsWith("txt") && !t.Multiline && kids.OfType<TextBox>().Count() > 1))
                            if (!labels.Any(l => l.Right <= t.Left && l.Right >= t.Left - 10 && Math.Abs(l.Top - t.Top - 3) <= 3)) bad.Add("field " + t.Name);
                        foreach (var c in kids)
                            if (kids.Any(k => k != c && k.Bounds.IntersectsWith(c.Bounds))) bad.Add("hidden " + c.Name);
                    }
                }
                Assert.Empty(bad);
            }
        }
    }
}
