/*
 * Opens tool windows from MainWindow and checks what they display or write: the database dialog's
 * spectra, the two assistant windows' file counts, the animation pipeline, date conversion and the
 * exposure calculator. Private controls are reached by reflection through Field or found by
 * caption through ButtonOf. Inputs come from the program's .dat writer or from helper files that
 * Stub locates. Loaded spectra are read back from the window's profil_courant array, with
 * wavelength in column 0 and value in column 1. The pickles test sets Global.WORKING_PATH and
 * clears it at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    // Databases, LISA assistants, animation and exposure-time calculator, started from the main window.
    public class ToolTests
    {
        static T Field<T>(object o, string name) where T : class
        {
            // This reads an instance field by name, whether public or not. The cast fails if the
            // field holds another type.
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
        }

        static void Buttons(Control c, List<Button> found)
        {
            // The walk is depth-first through nested containers, so buttons inside panels and tab
            // pages are found too, in the order of each Controls collection.
            foreach (Control k in c.Controls)
            {
                if (k is Button b) found.Add(b);
                Buttons(k, found);
            }
        }

        static Button ButtonOf(Control c, string text)
        {
            var all = new List<Button>();
            Buttons(c, all);
            // Find returns the first button in walk order whose caption matches exactly, or null
            // if none does.
            return all.Find(b => b.Text == text);
        }

        // a spectrum written by the program's own .dat writer
        static void WriteDat(string file, double l0, int n, Func<double, double> f)
        {
            var io = new FileIO();
            // This writer takes an n x 2 array, the transpose of the FITS layout: column 0 holds
            // wavelength, column 1 the value, with a step of 1.
            io.spectre = new double[n, 2];
            for (int i = 0; i < n; i++)
            {
                io.spectre[i, 0] = l0 + i;
                io.spectre[i, 1] = f(l0 + i);
            }
            // SauveSpectre is given the sample count and must return 0.
            Assert.Equal(0, io.SauveSpectre(file, n));
        }

        static double PeakWavelength(MainWindow w)
        {
            var p = w.Get<double[,]>("profil_courant");
            int k = 0;
            // The loop finds the index of the first maximum in column 1, and its wavelength is
            // returned.
            for (int i = 1; i < p.GetLength(0); i++) if (p[i, 1] > p[k, 1]) k = i;
            return p[k, 0];
        }

        // The Database button opens the database window; its SUN button loads sun.dat from the folder typed in the settings tab.
        [Fact]
        public void SunSpectrumLoadsFromTheDatabaseFolder()
        {
            string db = MainWindow.NewFolder();
            // There are 50 samples from 5000 to 5049 with value l / 1000, so the last sample is
            // 5.049.
            WriteDat(db + "sun.dat", 5000, 50, l => l / 1000.0);
            using (var w = new MainWindow())
            {
                // The database folder is typed into the settings field that the dialog reads when
                // SUN is clicked.
                w.Text("txtDataBase", db);
                w.Click("btn_DisplayDataBase");
                var dialog = w.Get<Form>("frm_display_database");
                Assert.True(dialog.Visible);
                ButtonOf(dialog, "SUN").PerformClick();
                var p = w.Get<double[,]>("profil_courant");
                Assert.Equal(50, p.GetLength(0));
                Assert.Equal(5049.0, p[49, 0], 3);
                Assert.Equal(5.049, p[49, 1], 3);
            }
        }

        // Without the full database the pickles list holds the embedded spectra: each is the black body of the type shown,
        // so a K0V peaks redder than a B0V (SelectDataBase indexes the same list).
        [Fact]
        public void EmbeddedPicklesSpectrumIsTheTypeChosen()
        {
            string db = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                w.Text("txtDataBase", db);
                w.Click("btn_DisplayDataBase");
                var dialog = w.Get<Form>("frm_display_database");
                var combo = Field<ComboBox>(dialog, "comboPickles");
                // ButtonOf returns the first match in walk order, which here is the pickles
                // display button.
                var afficher = ButtonOf(dialog, "Afficher");   // the first one is the pickles one
                combo.SelectedItem = "K0V";
                afficher.PerformClick();
                double k0 = PeakWavelength(w);
                combo.SelectedItem = "B0V";
                afficher.PerformClick();
                double b0 = PeakWavelength(w);
                // Wien's law gives 2.9e7 / 5250 ≈ 5524 A for K0V. For B0V it gives 2.9e7 / 30000 ≈
                // 967 A, below the first sample, so the maximum is the first sample.
                Assert.InRange(k0, 5000, 6000);   // Wien: 2.9e7 / 5250 K
                Assert.InRange(b0, 1150, 1200);   // 30000 K peaks below the first wavelength
            }
            var select = new SelectDataBase(false);
            var sc = Field<ComboBox>(select, "comboPickles");
            sc.SelectedItem = "K0V";
            // The selection writes the chosen pickles spectrum into WORKING_PATH, and the path is
            // reset at the end so that later tests do not inherit it.
            Global.WORKING_PATH = db;
            select.Show();
            Field<Button>(select, "btnPickles").PerformClick();
            // The written file is named P_ plus the type plus .dat, inside the working path.
            Assert.Equal(db + "P_K0V.dat", select.Nom);
            Assert.True(File.Exists(select.Nom));
            Global.WORKING_PATH = "";
        }

        // Both LISA assistants open from the Master tab; their count buttons call Form1's NombreMoyenne2 / NombreFlat3.
        [Fact]
        public void LisaAssistantsOpenAndCountTheirSeries()
        {
            string dir = MainWindow.NewFolder();
            // Empty files are enough, because only names matching the generic prefix are counted:
            // three star- files and two flat- files.
            for (int i = 1; i <= 3; i++) File.WriteAllText(dir + "star-" + i + Global.FITS, "");
            for (int i = 1; i <= 2; i++) File.WriteAllText(dir + "flat-" + i + Global.FITS, "");
            using (var w = new MainWindow())
            {
                w.Text("txtPath", dir);
                w.Click("btnAssistantLISA1");
                var lisa1 = w.Get<AssistantLISA>("frm_assistant_LISA1");
                Assert.True(lisa1.Visible);
                lisa1.GEN_MOYENNE = "star-";
                Field<Button>(lisa1, "btnNombreMoyenne2").PerformClick();
                Assert.Equal("3", lisa1.NB_MOYENNE);

                w.Click("btnAssistantLISA2");
                var lisa2 = w.Get<AssistantLISA2>("frm_assistant_LISA2");
                Assert.True(lisa2.Visible);
                lisa2.GEN_FLAT3 = "flat-";
                Field<Button>(lisa2, "btnNombreFlat3").PerformClick();
                Assert.Equal("2", lisa2.NB_FLAT3);
            }
        }

        static string Stub(string relative)
        {
            // The loop climbs from the test binaries' folder through each parent until the
            // relative path exists there. Past the root with no match, it throws.
            for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, relative))) return Path.Combine(d.FullName, relative);
            throw new FileNotFoundException(relative);
        }

        // Go Animation on a .dat series: interpolated spectra @anim1..5, the frame image @anim.fit, gnuplot frames and the GIF.
        [Fact]
        public void AnimationWritesAGifWithOneFramePerInterpolatedSpectrum()
        {
            string dir = MainWindow.NewFolder();
            // A second folder keeps the gnuplot tree apart from the working folder whose outputs
            // are checked.
            string db = MainWindow.NewFolder();   // holds the gnuplot folder
            // gnuplot folder: bin/pgnuplot.exe and the std.gnu template (the stand-in)
            Directory.CreateDirectory(db + "gnuplot/bin");
            File.Copy(Stub("stubs/pgnuplot/pgnuplot.exe"), db + "gnuplot/bin/pgnuplot.exe");
            // chmod marks the copied helper as executable so the program can start it.
            System.Diagnostics.Process.Start("chmod", "+x " + db + "gnuplot/bin/pgnuplot.exe").WaitForExit();
            File.Copy(Stub("stubs/pgnuplot/std.gnu"), db + "gnuplot/std.gnu");
            for (int k = 1; k <= 3; k++)
            {
                double h = k;
                // h copies k for the lambda. Each spectrum has 101 samples from 6500 to 6600 with
                // a line of height h at 6550, so s1, s2 and s3 peak at 2, 3 and 4.
                WriteDat(dir + "s" + k + ".dat", 6500, 101, l => 1 + h * Math.Exp(-(l - 6550) * (l - 6550) / 50.0));
            }
            // Each line pairs a spectrum name with its Julian day, one day apart.
            File.WriteAllLines(dir + "in.lst", new[] { "s1 2450000", "s2 2450001", "s3 2450002" });
            using (var w = new MainWindow())
            {
                w.Text("txtPath", dir);
                w.Text("txtAnimGnuplot", db + "gnuplot/");
                w.Check("radioAnimDat");
                w.Text("txtAnimInList", "in");
                w.Text("txtAnimNomInterpol", "anim");
                w.Text("txtAnimTitre", "test");
                w.Text("txtAnimX1", "6510"); w.Text("txtAnimX2", "6590"); w.Text("txtAnimLambdaPas", "1");
                // JD 2450000 to 2450002 in steps of 0.5 gives 5 times, at offsets 0, 0.5, 1, 1.5
                // and 2 days. That means 5 interpolated spectra, 5 PNG frames and 5 GIF frames.
                w.Text("txtAnimJD1", "2450000"); w.Text("txtAnimJD2", "2450002"); w.Text("txtAnimJdPas", "0.5");
                w.Text("txtAnimY1", "0"); w.Text("txtAnimY2", "5"); w.Text("txtAnimCoef", "1000");
                w.Text("txtPlotTailleX2", "320"); w.Text("txtPlotTailleY2", "240"); w.Text("txtAnimDelay", "200");
                w.Check("chkMakeGif");
                w.Click("btnGoAnimation");
            }
            Assert.True(File.Exists(dir + "@anim.fit" ) || File.Exists(dir + "@anim.fits"));
            for (int i = 1; i <= 5; i++) Assert.True(File.Exists(dir + "@anim" + i + ".png"), "frame " + i);
            using (var gif = Image.FromFile(dir + "@anim.gif"))
            {
                Assert.Equal(5, gif.GetFrameCount(FrameDimension.Time));
                // The GIF width follows the 320 typed into txtPlotTailleX2.
                Assert.Equal(320, gif.Width);
            }
            // the middle frame (JD 2450001) is spectrum s2: peak 1 + 2
            string[] mid = File.ReadAllLines(dir + "@anim3.dat");
            // Frame 3 falls at 2450001, exactly on s2. Its samples start at 6510 with step 1, so
            // row 40 is 6550, the line centre, where s2 is 1 + 2 = 3. The value is parsed with the
            // invariant culture.
            Assert.Equal(3.0, double.Parse(mid[40].Split(' ')[1], CultureInfo.InvariantCulture), 3);
        }

        // Anim JD turns the date into a Julian day, Anim Day turns it back.
        [Fact]
        public void AnimDateAndJulianDayConvertBothWays()
        {
            using (var w = new MainWindow())
            {
                // The fractional day carries the time of day, so 1.5 is noon of day 1.
                w.Text("txtAnimJour", "1.5"); w.Text("txtAnimMois", "1"); w.Text("txtAnimAnnee", "2000");
                w.Click("btnAnimJD");
                // The expected Julian day is shown as an integer string with no fractional part.
                Assert.Equal("2451545", w.Text("txtAnimJd"));
                w.Text("txtAnimJd", "2460000.25");
                w.Click("btnAnimDay");
                // Julian days start at noon, so a fraction of .25 is 18 h, which is .75 of the
                // civil day.
                Assert.Equal("24.75", w.Text("txtAnimJour"));
                Assert.Equal("2", w.Text("txtAnimMois"));
                Assert.Equal("2023", w.Text("txtAnimAnnee"));
            }
        }

        static double[] Snr(string output)
        {
            var v = new List<double>();
            foreach (string line in output.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only lines holding "SNR1 = " count. The number is the text after those 7
                // characters up to the next space, parsed in the current culture.
                int i = line.IndexOf("SNR1 = ");
                if (i >= 0) v.Add(double.Parse(line.Substring(i + 7).Split(' ')[0]));
            }
            return v.ToArray();
        }

        // The ETC tab computes the Alpy signal-to-noise of a star for the telescope typed; a fainter star gives less.
        [Fact]
        public void EtcGivesTheSignalToNoiseOfTheStar()
        {
            using (var w = new MainWindow())
            {
                w.Text("txtETCMagnitude", "8");
                w.Click("btnETCAlpyGo");
                double[] bright = Snr(w.Text("txtOutETC"));
                w.Text("txtETCMagnitude", "10");
                w.Click("btnETCAlpyGo");
                double[] faint = Snr(w.Text("txtOutETC"));
                // The first button reports five SNR1 lines. Each must be positive and finite, and
                // a star two magnitudes fainter must give a lower value on every line.
                Assert.Equal(5, bright.Length);
                for (int i = 0; i < 5; i++)
                {
                    Assert.True(bright[i] > 0 && !double.IsInfinity(bright[i]));
                    Assert.True(faint[i] < bright[i]);
                }
                w.Click("btnETCUVEXGo");
                // The second calculator button reports seven SNR1 lines for the same inputs.
                Assert.Equal(7, Snr(w.Text("txtOutETC")).Length);
            }
        }
    }
}
