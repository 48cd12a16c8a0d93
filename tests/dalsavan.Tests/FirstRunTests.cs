using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    // A new user's first run: default settings, a small raw file, fields that must react or check.
    public class FirstRunTests
    {
        // tiny uncompressed DNG (16 bits, RGGB) that Debian's dcraw reads; f(x, y) at dcraw's row y (top row first)
        static void Dng(string file, int w, int h, Func<int, int, int> f)
        {
            // Every value fits in its 4-byte entry, so the pixels start right after the IFD at 8 +
            // 2 + 13 * 12 + 4 = 170. SHORT values written as int land in the entry's first two
            // bytes. 33421 holds the two shorts 2 and 2, and 33422 the bytes 0, 1, 1, 2.
            int[][] tags = { new[] { 254, 4, 1, 0 }, new[] { 256, 3, 1, w }, new[] { 257, 3, 1, h }, new[] { 258, 3, 1, 16 },
                new[] { 259, 3, 1, 1 }, new[] { 262, 3, 1, 32803 }, new[] { 273, 4, 1, 8 + 2 + 13 * 12 + 4 }, new[] { 277, 3, 1, 1 },
                new[] { 278, 3, 1, h }, new[] { 279, 4, 1, w * h * 2 }, new[] { 33421, 3, 2, 2 | 2 << 16 },
                new[] { 33422, 1, 4, 0x02010100 }, new[] { 50706, 1, 4, 0x0101 } };
            using (var b = new BinaryWriter(File.Create(file)))
            {
                // 0x002A4949 written little-endian gives the bytes "II", 42, 0; then the first IFD
                // at 8.
                b.Write(0x002A4949); b.Write(8); b.Write((short)tags.Length);
                // The (short) casts of tag numbers above 32767 wrap in the default unchecked
                // context but write the same two bytes.
                foreach (var t in tags) { b.Write((short)t[0]); b.Write((short)t[1]); b.Write(t[2]); b.Write(t[3]); }
                // No further IFD.
                b.Write(0);
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++) b.Write((ushort)f(x, y));
            }
        }

        // the clicks run on a thread of their own: a job that loops for ever fails the test instead of hanging the run
        static void Within(int seconds, Action clicks)
        {
            Exception error = null;
            // An exception on the worker thread is kept and rethrown here, so a failed assertion
            // inside still fails the test.
            var t = new Thread(() => { try { clicks(); } catch (Exception e) { error = e; } });
            t.Start();
            bool done = t.Join(seconds * 1000);
            // Aborted before the assertion so a job that never ends does not go on running.
            if (!done) t.Abort();
            Assert.True(done, "not finished after " + seconds + " s");
            if (error != null) throw new Exception("clicks", error);
        }

        static double[,] Spectrum(string file)
        {
            // A placeholder that ChargeSpectreFits replaces through ref. The layout is [column,
            // sample]: [0, i] is wavelength, [1, i] intensity.
            var data = new double[1, 1];
            Assert.True(new FileIO().ChargeSpectreFits(file, ref data), file);
            return data;
        }

        // loadraw on a flat RGGB field R=1000, G=2000, B=500: @r and @b are the red and blue of the sensor
        [Fact]
        public void LoadRawGivesTheSensorColours()
        {
            using (var s = new CommandSession())
            {
                // Even x and y give 1000, odd x and y give 500, the rest 2000, matching the 0, 1,
                // 1, 2 pattern written in the tags.
                Dng(s.Dir + "flat.dng", 24, 24, (x, y) => x % 2 + y % 2 == 0 ? 1000 : x % 2 + y % 2 == 2 ? 500 : 2000);
                s.RunClean("loadraw flat.dng out");
                Assert.Equal(1000, CommandSession.Pixel(s.F("@r"), 11, 12));
                Assert.Equal(500, CommandSession.Pixel(s.F("@b"), 11, 12));
            }
        }

        // Poly Compa, Bin and Echant with the steps and factor of the default settings end, and give their result
        [Fact]
        public void SpectrumToolsEndWithTheDefaultSettings()
        {
            Within(60, () =>
            {
                using (var s = new CommandSession())
                {
                    s.W.Click("btnPolyCompaGo");
                    Assert.Equal(140, File.ReadAllLines(s.Dir + "@disp_ref.dat").Length);   // x = 1, 11 .. 1391
                    s.W.Text("txtBinIn", "sp"); s.W.Text("txtBinOut", "bin");
                    s.W.Click("btnBin");
                    Assert.Equal(Spectrum(s.F("sp"))[1, 100], Spectrum(s.F("bin"))[1, 100], 5);
                    s.W.Text("txtEchantEntree", "sp"); s.W.Text("txtEchantSortie", "ech");
                    s.W.Click("btnEchantGo");
                    // 201 samples over 200 A means one per angstrom.
                    Assert.Equal(201, Spectrum(s.F("ech")).GetLength(1));   // 6450 .. 6650 A
                }
            });
        }

        // master dark, display and profile extraction with the coefficient, range and zone height of the default settings
        [Fact]
        public void ImageJobsGiveResultsWithTheDefaultSettings()
        {
            Within(60, () =>
            {
                using (var s = new CommandSession())
                {
                    var w = s.W;
                    w.Text("txtGenDark", "i"); w.Text("txtNbDark", "3"); w.Text("txtOffsetDark", "off"); w.Text("txtOutDark", "md");
                    w.Click("btnGoDark");
                    Assert.Equal(CommandSession.Img(15, 10) + 20 - 100, CommandSession.Pixel(s.F("calib/md"), 15, 10));

                    w.Text("txtLoadName", "img");
                    w.Click("btnLoad");
                    var bmp = w.Get<Bitmap>("m_bmpBuffer");   // first image row at the bottom
                    // Row 47 is the bitmap's last, so image row j is drawn at bitmap row 47 - j.
                    Assert.True(bmp.GetPixel(15, 47 - 10).R > bmp.GetPixel(0, 47).R, "star as bright as the background");

                    w.Get<Binning>("frm_binning").BINY1 = "24";
                    w.Text("txtExtractProfilEntree", "img"); w.Text("txtExtractProfilSortie", "prof");
                    w.Click("btnExtractProfil");
                    var p = File.ReadAllLines(s.Dir + "prof.dat").Select(l => double.Parse(l.Split(' ', '\t').Last())).ToArray();
                    Func<int, double> column = i => Enumerable.Range(18, 10).Sum(j => CommandSession.Img(i, j));
                    // Comparing ratios cancels any overall scale the extraction applies; column
                    // sums rows 18 to 27.
                    Assert.Equal(column(40) / column(30), p[40] / p[30], 3);
                }
            });
        }

        // Image 2 "2D Somme": ticking Rejection lets the threshold be typed, unticking it greys it again
        [Fact]
        public void RejectionTickEnablesTheThreshold()
        {
            using (var w = new MainWindow())
            {
                w.Check("chk2DSommeRejection");
                Assert.True(w.Get<TextBox>("txt2DSommeSeuil").Enabled);
                w.Get<CheckBox>("chk2DSommeRejection").Checked = false;
                Assert.False(w.Get<TextBox>("txt2DSommeSeuil").Enabled);
            }
        }

        // Standard, eShel, Vhires: an empty or mistyped number gives the program's message and the job does not start
        [Fact]
        public void MistypedNumbersOnTheReductionTabsGiveAMessage()
        {
            using (var w = new MainWindow())
            {
                w.Text("txtPath", MainWindow.NewFolder());
                w.Click("btnStdGo");   // Position Y empty
                // Either language passes, but the box must hold that one message and nothing else.
                Assert.Matches("^(Position Y invalide|Invalid Y position)\\.\r\n$", w.Get<TextBox>("txtStdOut").Text);
                w.Text("txtEshelNb", "x");
                w.Click("btnEshelGo");
                Assert.Matches("^(Nombre invalide|Invalid number)\\.\r\n$", w.Get<TextBox>("txtEshelOut").Text);
                w.Click("btnVhiresGo");   // Pixel empty
                Assert.Matches("^(Pixel invalide|Invalid pixel)\\.\r\n$", w.Get<TextBox>("txtVhiresOut").Text);
            }
        }
    }
}
