/*
 * Tests the echelle and Vhires reductions end to end through the main window, on synthetic frames
 * drawn from the same optical formulas the assertions use. MakeEshelData and MakeVhiresData write
 * the line lists, order files and FITS frames (tungsten, ThAr, star, plus offset, dark and flat
 * for Vhires) into a fresh folder. The Fill helpers type those names into the tab, ShowTab brings
 * the tab up, and a click runs the reduction. The checks then read the tab's output text and the
 * merged or per-order spectrum. The echelle tests snapshot the ESHEL_ settings first and write
 * them back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    public class EshelTests
    {
        /// <summary>
        /// Frame size in columns and rows; the grating formulas measure columns from the centre
        /// column IMAX / 2 = 200.
        /// </summary>
        const int IMAX = 400, JMAX = 300;
        // eShel-like optics of the synthetic frames
        const double ALPHA = 63.5, GROOVES = 79, FOCALE = 24, PIXEL = 9;     // short focal: the orders overlap
        /// <summary>
        /// The five orders drawn on the echelle frames; OrderY puts order 35 on row 150 and the
        /// others 35 rows apart.
        /// </summary>
        static readonly int[] ORDRES = { 33, 34, 35, 36, 37 };
        /// <summary>
        /// Columns of the six ThAr lines made in each order; column 230 is reused as the reference
        /// line in SetupEshel.
        /// </summary>
        static readonly double[] LINES_X = { 60, 110, 170, 230, 290, 340 };

        /// <summary>
        /// Higher orders sit lower: 33 → 220, 34 → 185, 35 → 150, 36 → 115, 37 → 80, all inside the
        /// 300 rows.
        /// </summary>
        static int OrderY(int k) { return 150 + (35 - k) * 35; }

        // grating equation (gamma = 0): wavelength (A) at column x of order k, and back
        static double Lambda(int k, double x)
        {
            // Degrees to radians; the column's distance from the centre, times PIXEL / 1000 /
            // FOCALE, is added to this angle.
            double a = ALPHA * Math.PI / 180;
            // λ = 1e7 (sin α + sin β) / (k · GROOVES). For example, at x = 200 β equals α, so
            // Lambda(35, 200) = 1e7 · 2 sin 63.5° / 2765 ≈ 6473 Å.
            return 1.0e7 * (Math.Sin(a) + Math.Sin((x - IMAX / 2.0) * PIXEL / 1000.0 / FOCALE + a)) / k / GROOVES;
        }
        static double X(int k, double lambda)
        {
            double a = ALPHA * Math.PI / 180;
            // Inverse of Lambda. Math.Asin gives NaN when its argument leaves [-1, 1], which is
            // why callers test for NaN.
            return FOCALE * (Math.Asin(k * GROOVES * lambda / 1.0e7 - Math.Sin(a)) - a) / (PIXEL / 1000.0) + IMAX / 2.0;
        }

        /// <summary>
        /// Unnormalised Gaussian: 1 at d = 0, about 0.61 at d = sigma.
        /// </summary>
        static double Gauss(double d, double sigma) { return Math.Exp(-d * d / (2 * sigma * sigma)); }

        /// <summary>
        /// Minimal 2D header: binning 1, scale 1, the given date and exposure, and every text field
        /// set to "".
        /// </summary>
        static FITS_2D Header(string date, double exptime)
        {
            FITS_2D h = new FITS_2D();
            h.bin1 = h.bin2 = 1;
            h.bscale = 1;
            h.date_obs = date; h.date_end = "";
            h.exptime = exptime;
            h.objname = h.observer = h.telescop = h.swcreate = h.sitename = "";
            h.sitelong = h.sitelat = h.siteelev = h.comment1 = h.comment2 = "";
            return h;
        }

        // a frame written by the program's own FITS writer; f(x, y) gives the pixels
        static void WriteFrame(string file, Func<int, int, double> f, string date = "", double exptime = 0)
        {
            // Pixels are stored row by row at index x + y · IMAX; the double from f is truncated
            // to int.
            IMAGE im = new IMAGE();
            im.imax = IMAX; im.jmax = JMAX;
            im.pic = new int[IMAX * JMAX];
            for (int y = 0; y < JMAX; y++)
                for (int x = 0; x < IMAX; x++)
                    im.pic[x + y * IMAX] = (int)f(x, y);
            im.sh = Global.PIXEL_SATURE; im.sb = 0;
            // The test fails right here if the program's FITS writer reports failure.
            Assert.True(new FileIO().writeFits32(file, im, Header(date, exptime)));
        }

        /// <summary>
        /// Copies every setting whose name starts with ESHEL_, so that RestoreSettings can put back
        /// whatever the reduction or the setup form changes.
        /// </summary>
        static Dictionary<string, object> SaveSettings()
        {
            var s = dalsavan.Properties.Settings.Default;
            var d = new Dictionary<string, object>();
            foreach (SettingsProperty p in s.Properties)
                if (p.Name.StartsWith("ESHEL_")) d[p.Name] = s[p.Name];
            return d;
        }

        static void RestoreSettings(Dictionary<string, object> d)
        {
            var s = dalsavan.Properties.Settings.Default;
            // Writes each saved value back and persists it with Save.
            foreach (var kv in d) s[kv.Key] = kv.Value;
            s.Save();
        }

        // synthetic eShel night: tungsten flat with 5 orders, ThAr with 6 known lines an order, one star frame with an emission line
        static void MakeEshelData(string dir, double lambdaEmission)
        {
            // The calib subfolder receives the line list and the order file that the reduction
            // reads.
            Directory.CreateDirectory(dir + "calib");
            var lines = new List<double>();
            // 5 orders × 6 columns = 30 wavelengths, rounded to 3 decimals. The frames below use
            // the same rounded values, so the listed lines and the drawn peaks agree.
            foreach (int k in ORDRES)
                foreach (double x in LINES_X)
                    lines.Add(Math.Round(Lambda(k, x), 3));
            // Invariant culture keeps '.' as the decimal mark whatever the machine's culture is.
            using (var w = new StreamWriter(dir + "calib" + Path.DirectorySeparatorChar + "lines.lst"))
                foreach (double l in lines) w.WriteLine(l.ToString("0.000", CultureInfo.InvariantCulture));
            using (var w = new StreamWriter(dir + "calib" + Path.DirectorySeparatorChar + "def_order.lst"))
                foreach (int k in ORDRES) w.WriteLine(k + " 10 390 0");

            // Cross-dispersion profile: a Gaussian of sigma 2 rows centred on each order's row.
            Func<int, double> profil = y =>
            {
                double v = 0;
                foreach (int k in ORDRES) v += Gauss(y - OrderY(k), 2.0);
                return v;
            };
            // Order whose band (within 11 rows of its centre) holds row y, else 0. The bands are
            // 35 rows apart, so they never overlap.
            Func<int, int, int> ordre = (x, y) =>
            {
                foreach (int k in ORDRES) if (Math.Abs(y - OrderY(k)) < 12) return k;
                return 0;
            };
            // Tungsten: bias 100 plus a continuum that goes from 0.6 at the edges to 1.0 at the
            // centre column.
            WriteFrame(dir + "tung" + Global.FITS, (x, y) => 100 + 10000 * (0.6 + 0.4 * Math.Sin(Math.PI * x / IMAX)) * profil(y), "2020-01-15T22:00:00", 10);
            // ThAr: every listed line whose column in this order falls within 8 columns of x adds
            // a Gaussian peak. Lines computed for a neighbouring order also land here wherever the
            // overlapping orders place them.
            WriteFrame(dir + "thar" + Global.FITS, (x, y) =>
            {
                int k = ordre(x, y);
                double v = 0;
                if (k != 0)
                    foreach (double l in lines)
                    {
                        double xl = X(k, l);
                        // X is NaN for wavelengths that this order cannot reach, and those lines
                        // are skipped.
                        if (!double.IsNaN(xl) && Math.Abs(xl - x) < 8) v += 8000 * Gauss(x - xl, 1.2);
                    }
                return 100 + v * profil(y);
            }, "2020-01-15T22:05:00", 10);
            // Star: continuum of 3000 with the same envelope, and a 300 s exposure.
            WriteFrame(dir + "obj-1" + Global.FITS, (x, y) =>
            {
                int k = ordre(x, y);
                double v = 3000 * (0.6 + 0.4 * Math.Sin(Math.PI * x / IMAX));
                // The emission triples the continuum at its centre (1 + 2) with sigma 1.5, drawn
                // in every order where X gives it a column.
                if (k != 0) v *= 1 + 2 * Gauss(x - X(k, lambdaEmission), 1.5);
                return 100 + v * profil(y);
            }, "2020-01-15T22:30:00", 300);
        }

        // wavelength of the highest point within 2 A of lambda in a spectrum written by the program
        static double Peak(string fits, double lambda)
        {
            // ChargeSpectreFits must return 0; it fills spectre with wavelength in column 0 and
            // intensity in column 1, for n samples.
            FileIO io = new FileIO();
            int n = 0;
            Assert.Equal(0, io.ChargeSpectreFits(fits, ref n));
            double best = 0, max = double.MinValue;
            for (int i = 0; i < n; i++)
                if (Math.Abs(io.spectre[i, 0] - lambda) < 2 && io.spectre[i, 1] > max) { max = io.spectre[i, 1]; best = io.spectre[i, 0]; }
            // Returns 0 when no sample falls in the window, which then fails the caller's InRange
            // check.
            return best;
        }

        static void SetupEshel(DisplaySetupeShel s)
        {
            // The order range and reference order match ORDRES; REFY = OrderY(35) = 150.
            s.ORDRE_START = 33; s.ORDRE_END = 37; s.ORDREREF = 35; s.REFY = OrderY(35);
            s.BINNING = 7; s.BOXSEARCH = 20; s.NBITERCALIB = 1; s.SEUIL = 500; s.AUTO_ORDRES = true;
            // The reference wavelength is the listed ThAr line at column 230 of order 35, and
            // REFWAVEX is its column recomputed from the rounded value, so it lies close to 230.
            s.REFWAVE = Math.Round(Lambda(35, 230), 3); s.REFWAVEX = X(35, Math.Round(Lambda(35, 230), 3));
            // The optics are the same constants that drew the frames, so the program's model
            // matches the synthetic data; NBTRAITS takes GROOVES as 79.
            s.ALPHA = ALPHA; s.GAMMA = 0; s.NBTRAITS = (int)GROOVES; s.TAILLEX = IMAX; s.TAILLEY = JMAX;
            s.PIXEL = PIXEL; s.FOCALE = FOCALE; s.DRAW_ZONE = false;
            s.LAMBDA1 = 6400; s.LAMBDA2 = 6500; s.LAMBDA3 = 6600; s.ORDRE1 = 35; s.ORDRE2 = 35; s.ORDRE3 = 34;
            s.COSMIC_RAY = 0; s.RESOLUTION = 10000; s.OPT_COEF = 5; s.GAIN = 1; s.RON = 10;
        }

        static void ShowTab(MainWindow w, string titre)
        {
            // Selects the tab whose title matches, then pumps the message loop up to 50 times
            // until the page is shown.
            TabControl tabs = w.Get<TabControl>("tabControl1");
            foreach (TabPage p in tabs.TabPages) if (p.Text == titre) tabs.SelectedTab = p;
            for (int i = 0; i < 50 && !tabs.SelectedTab.Visible; i++) Application.DoEvents();
            // Fails if no tab carries that title, because the selection then stays on the previous
            // tab.
            Assert.Equal(titre, tabs.SelectedTab.Text);
        }

        static void FillEshel(MainWindow w, string dir)
        {
            // The names carry no extension; "obj-" with count 1 refers to the obj-1 frame written
            // by MakeEshelData.
            w.Text("txtEshelPath", dir);
            w.Text("txtEshelGenerique", "obj-");
            w.Text("txtEshelNb", "1");
            w.Text("txtEshelObjet", "synth");
            w.Text("txtEshelTung", "tung");
            w.Text("txtEshelThar", "thar");
            // Applies the optics and reduction parameters on the setup form held by the window.
            SetupEshel(w.Get<DisplaySetupeShel>("frm_setup_eshel"));
        }

        // eShel reduction from the eShel tab: the 5 orders of the flat are found at their places, the ThAr calibrates
        // each order and the star's emission line comes out at its wavelength in the merged spectrum.
        [Fact]
        public void EshelReductionFindsOrdersAndCalibrates()
        {
            // Taken before the window opens, so the finally block restores these settings even
            // when an assertion fails.
            var settings = SaveSettings();
            try
            {
                using (var w = new MainWindow())
                {
                    string dir = MainWindow.NewFolder();
                    // About 6473 Å: the centre column of order 35, where the emission is brightest
                    // on the envelope.
                    double lambdaEmission = Lambda(35, 200);
                    MakeEshelData(dir, lambdaEmission);
                    FillEshel(w, dir);
                    ShowTab(w, "eShel");
                    w.Click("btnEshelGo");
                    string output = w.Text("txtEshelOut");
                    // Any message raised during the reduction fails the test, and both the
                    // messages and the output text are shown.
                    Assert.True(MainWindow.Messages.Count == 0, string.Join("\n", MainWindow.Messages) + "\n" + output);
                    foreach (int k in ORDRES)
                        Assert.Contains("#" + k + " - Position : " + OrderY(k), output);
                    Assert.Contains("def_lambda.lst", output);     // the optional order limits file is missing: said, and the reduction goes on
                    // Name of the merged spectrum, built from the object name and the observation
                    // date of the frames.
                    string fits = dir + "_synth_20200115_938_full" + Global.FITS;
                    // The peak must come within 0.1 Å of the wavelength at which it was drawn.
                    Assert.InRange(Peak(fits, lambdaEmission), lambdaEmission - 0.1, lambdaEmission + 0.1);   // the star's line at its wavelength
                }
            }
            finally { RestoreSettings(settings); }
        }
            // ---------------- very high resolution (Vhires): 18 orders 24..41, optics fixed in the code ----------------
        const int VIMAX = 200, VJMAX = 450, VREFX = 100, VREFY = 420;
        /// <summary>
        /// Pixel size typed into the Vhires tab and used by VR and S.
        /// </summary>
        const double VPIXEL = 15;
        /// <summary>
        /// Indexed by k − 22, so it covers orders 22 to 41; VLambda shifts each order's axis by its
        /// entry times S.
        /// </summary>
        static readonly int[] VFIRST = { 0, 0, -5, -2, 0, 8, 13, 22, 28, 33, 41, 48, 57, 64, 70, 81, 90, 97, 112, 120 };   // lambda_first_line of orders 22..41
        /// <summary>
        /// Row offsets indexed by k − 24 for orders 24 to 41; order 25 has 0 and so sits on VREFY.
        /// </summary>
        static readonly int[] VPOS = { 34, 0, -35, -73, -112, -153, -197, -243, -291, -342, -394, -451, -509, -572, -638, -715, -791, -871 }; // orders 24..41
        /// <summary>
        /// Scale applied to the table entries: 9.08 / 15 · 328 / 450 ≈ 0.4412.
        /// </summary>
        static double S { get { return 9.08 / VPIXEL * 328 / 450.0; } }
        /// <summary>
        /// Rounded to the nearest row: order 24 → 34 · 0.4412 + 420 ≈ 435, order 25 → 420, order 41
        /// → −871 · 0.4412 + 420 ≈ 36. All 18 orders fit in the 450 rows, at least about 15 rows
        /// apart.
        /// </summary>
        static int VOrderY(int k) { return (int)(VPOS[k - 24] * S + VREFY + 0.5); }
        /// <summary>
        /// Wavelength at the reference column for order k; VC(25) ≈ 6568.5 Å.
        /// </summary>
        static double VC(int k) { double r = Math.PI / 180; return 1.0e7 * (Math.Sin(65.083 * r) + Math.Sin(64.083 * r)) / k / 110.0; }
        /// <summary>
        /// Wavelength step per column for order k; VR(25) ≈ 0.0727 Å.
        /// </summary>
        static double VR(int k) { double r = Math.PI / 180; return 1.0e7 * VPIXEL / 1000.0 * Math.Cos(64.083 * r) / k / 110.0 / 328.0; }
        // wavelength at index x of the extracted order k when the reference line (order 25) is VC(25) at x = VREFX
        static double VLambda(int k, double x) { return VC(k) + VR(k) * (x - VREFX - VFIRST[k - 22] * S); }

        /// <summary>
        /// Writes one line file per order into calib, then the calibration frames and the three
        /// night frames, all 200 × 450.
        /// </summary>
        static void MakeVhiresData(string dir, double lambdaEmission)
        {
            string calib = dir + "calib" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(calib);
            // Columns whose wavelengths go into each order file; the ThAr frame draws its lines at
            // these columns shifted by 2.
            double[] xs = { 20, 50, 80, 110, 140, 170 };
            for (int k = 24; k <= 41; k++)
                using (var w = new StreamWriter(calib + "order" + k + ".lst"))
                {
                    // The first value of each order file is written as 2, followed by the scaled
                    // step on the next line.
                    w.WriteLine("2");
                    // The step VR(k) scaled by 9.08 / VPIXEL, with 6 decimals.
                    w.WriteLine((VR(k) * 9.08 / VPIXEL).ToString("0.000000", CultureInfo.InvariantCulture));
                    foreach (double x in xs) w.WriteLine(Math.Round(VLambda(k, x), 3).ToString("0.000", CultureInfo.InvariantCulture));
                }
            // Band of ±4 rows around each order's row; the bands stay apart because the orders are
            // about 15 rows apart.
            Func<int, int> ordre = y =>
            {
                for (int k = 24; k <= 41; k++) if (Math.Abs(y - VOrderY(k)) < 5) return k;
                return 0;
            };
            // Gaussian of sigma 1.3 rows around each order, narrower than the echelle profile.
            Func<int, double> profil = y =>
            {
                double v = 0;
                for (int k = 24; k <= 41; k++) v += Gauss(y - VOrderY(k), 1.3);
                return v;
            };
            // Uniform offset of 100, zero dark with the star's 300 s exposure, and a uniform flat
            // of 1000.
            WriteV(calib + "offset" + Global.FITS, (x, y) => 100, "2020-01-15T21:00:00", 0);
            WriteV(calib + "dark" + Global.FITS, (x, y) => 0, "2020-01-15T21:00:00", 300);
            WriteV(calib + "flat" + Global.FITS, (x, y) => 1000, "2020-01-15T21:00:00", 1);
            WriteV(dir + "tung" + Global.FITS, (x, y) => 100 + 10000 * profil(y), "2020-01-15T22:00:00", 10);
            // Every order gets the same six peaks, at columns xs + 2; the listed wavelengths
            // differ per order through VLambda.
            WriteV(dir + "thar" + Global.FITS, (x, y) =>
            {
                int k = ordre(y);
                double v = 0;
                if (k != 0)
                    foreach (double xl in xs) v += 8000 * Gauss(x - 2 - xl, 1.2);
                return 100 + v * profil(y);
            }, "2020-01-15T22:05:00", 10);
            WriteV(dir + "obj-1" + Global.FITS, (x, y) =>
            {
                int k = ordre(y);
                double v = 3000;
                // Only order 25 carries the line, placed at VREFX + (λ − VC(25)) / VR(25), plus
                // the same 2-column shift as the ThAr peaks.
                if (k == 25) v *= 1 + 2 * Gauss(x - 2 - (VREFX + (lambdaEmission - VC(25)) / VR(25)), 1.5);
                return 100 + v * profil(y);
            }, "2020-01-15T22:30:00", 300);
        }

        /// <summary>
        /// Same as WriteFrame on the 200 × 450 frame, with the date and exposure required.
        /// </summary>
        static void WriteV(string file, Func<int, int, double> f, string date, double exptime)
        {
            IMAGE im = new IMAGE();
            im.imax = VIMAX; im.jmax = VJMAX;
            im.pic = new int[VIMAX * VJMAX];
            for (int y = 0; y < VJMAX; y++)
                for (int x = 0; x < VIMAX; x++)
                    im.pic[x + y * VIMAX] = (int)f(x, y);
            im.sh = Global.PIXEL_SATURE; im.sb = 0;
            Assert.True(new FileIO().writeFits32(file, im, Header(date, exptime)));
        }

        static void FillVhires(MainWindow w, string dir)
        {
            w.Text("txtVhiresPath", dir);
            w.Text("txtVhiresGenerique", "obj-");
            w.Text("txtVhiresNb", "1");
            w.Text("txtVhiresObjet", "synth");
            w.Text("txtVhiresOffset", "offset");
            w.Text("txtVhiresDark", "dark");
            w.Text("txtVhiresFlat", "flat");
            w.Text("txtVhiresTung", "tung");
            w.Text("txtVhiresThar", "thar");
            // Written with the current culture's decimal separator, so the value reads as a user
            // would type it on that machine.
            w.Text("txtVhiresPixel", VPIXEL.ToString(CultureInfo.CurrentCulture));
            // The reference line is order 25 at VREFX, VREFY, the place where VC(25) sits by
            // construction.
            w.Text("txtVhiresRefLambda", Math.Round(VC(25), 3).ToString(CultureInfo.CurrentCulture));
            w.Text("txtVhiresRefX", VREFX.ToString());
            w.Text("txtVhiresRefY", VREFY.ToString());
        }

        // Vhires reduction from the Vhires tab: the 18 orders of the tungsten are placed from the reference order,
        // each is calibrated on the ThAr and the star's line of order 25 comes out at its wavelength.
        [Fact]
        public void VhiresReductionFindsOrdersAndCalibrates()
        {
            using (var w = new MainWindow())
            {
                string dir = MainWindow.NewFolder();
                // 1.5 Å above the reference, which puts the line about 20.6 columns to the right
                // of VREFX (1.5 / 0.0727).
                double lambdaEmission = VC(25) + 1.5;
                MakeVhiresData(dir, lambdaEmission);
                FillVhires(w, dir);
                ShowTab(w, "Vhires");
                w.Click("btnVhiresGo");
                string output = w.Text("txtVhiresOut");
                Assert.True(MainWindow.Messages.Count == 0, string.Join("\n", MainWindow.Messages) + "\n" + output);
                for (int k = 24; k <= 41; k++)
                    Assert.Contains(k + "    " + (Global.LANGUE == "FR" ? "Coordonnée Y de l'ordre" : "Order Y-coordinate") + " : " + VOrderY(k), output);
                // Per-order spectrum of order 25, named like the echelle merged file but with the
                // order number as suffix.
                string fits = dir + "_synth_20200115_938_25" + Global.FITS;
                Assert.InRange(Peak(fits, lambdaEmission), lambdaEmission - 0.1, lambdaEmission + 0.1);
            }
        }
            // A missing ThAr frame stops both reductions before any work with the program's own message (shown in a box, closed by MainWindow).
        [Fact]
        public void MissingTharFileIsReported()
        {
            // Restores the ESHEL_ settings, because the echelle half of this test goes through
            // SetupEshel as well.
            var settings = SaveSettings();
            try
            {
                using (var w = new MainWindow())
                {
                    string dir = MainWindow.NewFolder();
                    MakeEshelData(dir, 6470);
                    // Only the ThAr frame goes missing; every other input file is still present.
                    File.Delete(dir + "thar" + Global.FITS);
                    FillEshel(w, dir);
                    ShowTab(w, "eShel");
                    w.Click("btnEshelGo");
                    // Exactly one message, naming the full path of the missing file, and nothing
                    // written to the output box.
                    Assert.Single(MainWindow.Messages);
                    Assert.Contains(dir + "thar" + Global.FITS, MainWindow.Messages[0]);
                    Assert.Equal("", w.Text("txtEshelOut"));

                    // Cleared so that the Vhires half of the test counts its own message alone.
                    MainWindow.Messages.Clear();
                    dir = MainWindow.NewFolder();
                    MakeVhiresData(dir, 6570);
                    File.Delete(dir + "thar" + Global.FITS);
                    FillVhires(w, dir);
                    ShowTab(w, "Vhires");
                    w.Click("btnVhiresGo");
                    Assert.Single(MainWindow.Messages);
                    Assert.Contains(dir + "thar" + Global.FITS, MainWindow.Messages[0]);
                    Assert.Equal("", w.Text("txtVhiresOut"));
                }
            }
            finally { RestoreSettings(settings); }
        }
    }
}
