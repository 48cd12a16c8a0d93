/*
 * Drives the program's spectrum reduction and processing from the test side: each test writes
 * synthetic inputs with the program's own FileIO writers, runs a job through MainWindow controls
 * or directly through Spectro, then reads the outputs back and checks wavelengths and fluxes.
 * WriteSpectrum and WriteImage build the inputs, ReadFits and ReadDat load the results, and At and
 * Peak reduce a spectrum to one checked number. Several tests assign the settings' extension to
 * the shared Global.FITS before writing files, so the names built here match the names the window
 * builds. The SIMBAD test changes a persisted setting around a local server process and then
 * restores it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    // Spectrum jobs: the standard reduction, spectrum arithmetic and tools, SIMBAD, heliocentric correction.
    public class SpectroTests
    {
        // a 1-D spectrum lambda0 + i * step written by the program's own writer
        static void WriteSpectrum(string file, double lambda0, double step, Func<double, double> flux, int n = 400)
        {
            // Row 0 holds wavelengths and row 1 fluxes, the 2 x n layout the FITS spectrum reader
            // returns. With lambda0 5000, step 1 and the default n of 400, the samples run from
            // 5000 to 5399.
            var data = new double[2, n];
            for (int i = 0; i < n; i++) { data[0, i] = lambda0 + i * step; data[1, i] = flux(data[0, i]); }
            // The extension picks the writer: a name ending in .dat goes to the text writer and
            // any other name to the FITS writer, so callers must append Global.FITS themselves.
            if (file.EndsWith(".dat")) new FileIO().SauveSpectre(file, data); else new FileIO().SauveSpectreFits(file, data);
        }

        static double[,] ReadFits(string file)
        {
            var data = new double[1, 1];
            // The failure text carries the program's collected messages, which is where a job that
            // wrote no file reports why.
            Assert.True(File.Exists(file), file + " " + string.Join("\n", MainWindow.Messages));
            // The 1 x 1 array is only a starting value; ChargeSpectreFits replaces it through ref
            // with the loaded 2 x n spectrum.
            Assert.True(new FileIO().ChargeSpectreFits(file, ref data));
            return data;
        }

        static double[][] ReadDat(string file)
        {
            // Blank lines are dropped, and each remaining line becomes one row of numbers split on
            // spaces or tabs, so r[0] is the abscissa and r[1] the value. double.Parse here uses
            // the current culture.
            return File.ReadAllLines(file).Where(l => l.Trim().Length > 0)
                .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(double.Parse).ToArray()).ToArray();
        }

        static double At(double[,] s, double lambda)
        {
            // This is a nearest-sample lookup. The strict comparison keeps the first of two
            // equally near samples, and the final read needs the spectrum to have at least one
            // sample.
            int best = 0;
            for (int i = 0; i < s.GetLength(1); i++) if (Math.Abs(s[0, i] - lambda) < Math.Abs(s[0, best] - lambda)) best = i;
            return s[1, best];
        }

        // wavelength of the highest point of s between l1 and l2
        static double Peak(double[,] s, double l1, double l2)
        {
            // If no sample lies in [l1, l2] the result stays 0, which fails any range assertion
            // made on it. When several samples share the maximum, the first one wins.
            double best = double.MinValue, at = 0;
            for (int i = 0; i < s.GetLength(1); i++)
                if (s[0, i] >= l1 && s[0, i] <= l2 && s[1, i] > best) { best = s[1, i]; at = s[0, i]; }
            return at;
        }

        /// <summary>
        /// This Gaussian is not normalised: it has height 1 at x0. It serves both for line profiles
        /// and for the row profile of the star trace.
        /// </summary>
        static double Gauss(double x, double x0, double sigma) { return Math.Exp(-(x - x0) * (x - x0) / (2 * sigma * sigma)); }

        static void WriteImage(string file, int imax, int jmax, Func<int, int, double> adu)
        {
            // Pixels are stored row by row at index i + j * imax, so (i, j) is column i of row j.
            var im = new IMAGE { imax = imax, jmax = jmax, pic = new int[imax * jmax], date = "", sh = 4095 };
            for (int j = 0; j < jmax; j++) for (int i = 0; i < imax; i++) im.pic[i + j * imax] = (int)adu(i, j);
            // The reduced spectrum's file name is built from this header's observation date
            // together with the object name.
            var h = new FITS_2D { date_obs = "2020-03-20T22:00:00", date_end = "", exptime = 60, objname = "", observer = "", telescop = "",
                swcreate = "", sitename = "", sitelong = "", sitelat = "", siteelev = "", comment1 = "", comment2 = "" };
            Assert.True(new FileIO().writeFits32(file, im, h));
        }

        // The standard reduction from the Standard tab: a 2-D star spectrum with two emission lines, an offset and a
        // lamp image with lines at known places give a calibrated 1-D BeSS spectrum with the star's lines at their wavelengths
        // (dispersion 1 A/pixel: lambda = 6000 + x).
        [Fact]
        public void StandardReductionGivesCalibratedBessSpectrum()
        {
            string dir = MainWindow.NewFolder();
            // These are lamp lines in pixels. The list file maps each one to 6000 + x, so 40 px is
            // 6040 A, which is also the reference pair typed below.
            int[] lamp = { 40, 90, 150, 210, 260 };
            using (var w = new MainWindow())
            {
                string F = Global.FITS;
                WriteImage(dir + "offset" + F, 300, 60, (i, j) => 200);
                // The star image is offset 200 plus sky 20, then a continuum of 1000 with lines of
                // 3000 at x = 120 and 2000 at x = 230, all scaled by a trace centred on row 30. At
                // 1 A per pixel, the lines should land at 6120 A and 6230 A.
                WriteImage(dir + "star-1" + F, 300, 60, (i, j) => 200 + 20 + (1000 + 3000 * Gauss(i, 120, 1.5) + 2000 * Gauss(i, 230, 1.5)) * Gauss(j, 30, 1.5));
                WriteImage(dir + "neon" + F, 300, 60, (i, j) => 200 + lamp.Sum(x => 5000 * Gauss(i, x, 1.2)));
                // The list starts with two header lines, then one wavelength per lamp line: 6040,
                // 6090, 6150, 6210 and 6260.
                File.WriteAllLines(dir + "neon.lst", new[] { "1", "1.0" }.Concat(lamp.Select(x => (6000 + x).ToString())).ToArray());
                w.Text("txtPath", dir);
                w.Text("txtStdGenerique", "star-");
                w.Text("txtStdNb", "1");
                w.Text("txtStdObjet", "Test star");
                w.Text("txtStdOffset", "offset");
                w.Text("txtStdDark", ""); w.Text("txtStdFlat", ""); w.Text("txtStdCosme", "");
                w.Text("txtStdCalib", "neon");
                w.Text("txtStdListe", "neon.lst");
                // Row 30 is the centre of the star trace, and columns 1 to 300 span the whole
                // image width.
                w.Text("txtStdPosY", "30"); w.Text("txtStdX1", "1"); w.Text("txtStdX2", "300");
                w.Text("txtStdSlant", "0"); w.Text("txtStdLa1", "0"); w.Text("txtStdLa2", "0");
                w.Text("txtStdLambdaRef", "6040"); w.Text("txtStdPosRef", "40");
                var bin = w.Get<Binning>("frm_binning");
                // The binning heights belong to the binning form that the Standard tab reads, so
                // they are set there rather than on the main window.
                bin.BINY1 = "6"; bin.BINY2 = "12"; bin.BINY3 = "6"; bin.BINY4 = "12"; bin.HAUTEUR = "6";
                w.Click("btnStdGo");
                string output = w.Text("txtStdOut");
                // The output name is an underscore, the object name lowercased with its space
                // removed, and the header's observation date. Exactly one such file must exist.
                string[] finals = Directory.GetFiles(dir, "_teststar_20200320_*" + F);
                Assert.True(finals.Length == 1, output + string.Join("\n", MainWindow.Messages));
                var s = ReadFits(finals[0]);
                // A window of 1.2 A around each expected wavelength allows for a sub-pixel error
                // in the lamp fit.
                Assert.InRange(Peak(s, 6110, 6130), 6119.4, 6120.6);
                Assert.InRange(Peak(s, 6220, 6240), 6229.4, 6230.6);
            }
        }

        // SIMBAD look-up from the main window: the button fills the star's coordinates from the stand-in server.
        [Fact]
        public void SimbadButtonFillsCoordinates()
        {
            // The loop climbs from the test binaries' folder until it finds the server script.
            // Trimming the trailing '/' makes GetDirectoryName return the parent rather than the
            // same folder.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "simbad", "simbad.py"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            // The script runs under python3 with argument 0, and its standard output is redirected
            // so that its first line can be read below.
            var psi = new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "simbad", "simbad.py") + "\" 0")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // The current URL is kept so the finally block can put it back and save it, because
            // Save persists the setting beyond this test.
            var settings = dalsavan.Properties.Settings.Default;
            string url = settings.SimbadUrl;
            using (var server = Process.Start(psi))
            {
                try
                {
                    using (var w = new MainWindow())
                    {
                        // ReadLine waits until the server prints the address it serves on, and
                        // that address becomes the URL the button queries.
                        settings.SimbadUrl = server.StandardOutput.ReadLine();
                        w.Text("txtPath", MainWindow.NewFolder());
                        w.Text("txt_ObjetSimbad", "Vega");
                        w.Click("btnGetSimbad");
                        // Right ascension fills the hour, minute and second boxes, and
                        // declination, with its sign, fills the degree, minute and second boxes.
                        Assert.Equal(new[] { "18", "36", "56.336", "+38", "47", "01.28" },
                            new[] { "txtHelioHeure", "txtHelioMinute", "txtHelioSeconde", "txtHelioDeg", "txtHelioMin", "txtHelioSec" }.Select(c => w.Text(c)));
                        Assert.Equal("Type = A0Va", w.Text("lblHelioType"));
                    }
                }
                finally
                {
                    // The server is stopped and the saved URL restored whatever the assertions
                    // did.
                    server.Kill();
                    settings.SimbadUrl = url;
                    settings.Save();
                }
            }
        }

        // Operations between two spectra (sum, difference, product, division) from the main window's button.
        [Fact]
        public void ArithmeticBetweenTwoSpectra()
        {
            // Assigning the settings' extension to Global.FITS makes the files written here carry
            // the extension the window appends when it opens them.
            string dir = MainWindow.NewFolder(), F = Global.FITS = dalsavan.Properties.Settings.Default.FITS;   // the extension the window takes
            WriteSpectrum(dir + "a" + F, 5000, 1, l => 6);
            WriteSpectrum(dir + "b" + F, 5000, 1, l => 2);
            using (var w = new MainWindow())
            {
                w.Text("txtPath", dir); w.Text("txtSomme1", "a"); w.Text("txtSomme2", "b");
                // Each radio button names an operation and also serves as the output file name.
                // With inputs 6 and 2, the expected values are 8, 4, 12 and 3.
                var ops = new[] { Tuple.Create("radioSomme", 8.0), Tuple.Create("radioDifference", 4.0), Tuple.Create("radioMultiplier", 12.0), Tuple.Create("radioDiviser", 3.0) };
                foreach (var op in ops)
                {
                    w.Check(op.Item1);
                    w.Text("txtSommeOut", op.Item1);
                    w.Click("btnSommeGo");
                    Assert.Equal(op.Item2, At(ReadFits(dir + op.Item1 + F), 5200), 3);
                    // The 400 samples end at 5399, so 5398 lies in the final interval, between the
                    // last two samples.
                    Assert.Equal(op.Item2, At(ReadFits(dir + op.Item1 + F), 5398), 3);   // the last interval too
                }
            }
        }

        // Constant added to a spectrum, constant product, increasing constant over a series (main window buttons).
        [Fact]
        public void ConstantAddMultiplyAndIncrementalSeries()
        {
            string dir = MainWindow.NewFolder(), F = Global.FITS = dalsavan.Properties.Settings.Default.FITS;   // the extension the window takes
            // Spectra s1 to s3 hold the same value 2 as s, so each output of the series differs
            // only by the constant added.
            WriteSpectrum(dir + "s" + F, 5000, 1, l => 2);
            WriteSpectrum(dir + "s1" + F, 5000, 1, l => 2);
            WriteSpectrum(dir + "s2" + F, 5000, 1, l => 2);
            WriteSpectrum(dir + "s3" + F, 5000, 1, l => 2);
            using (var w = new MainWindow())
            {
                w.Text("txtPath", dir);
                w.Text("txtAddIn", "s"); w.Text("txtAddValue", "1.5"); w.Text("txtAddOut", "plus");
                w.Click("btnAdd");
                w.Text("txtMultIn", "s"); w.Text("txtMultValue", "3"); w.Text("txtMultOut", "fois");
                w.Click("btnMult");
                w.Text("txtAddIn2", "s"); w.Text("txtAddIncr", "0.5"); w.Text("txtAddNb", "3"); w.Text("txtAddOut2", "inc");
                w.Click("btnAdd2");
            }
            // The expected values are 2 + 1.5 = 3.5 for the added constant and 2 * 3 = 6 for the
            // product, read at 5100.
            Assert.Equal(3.5, At(ReadFits(dir + "plus" + F), 5100), 4);
            Assert.Equal(6.0, At(ReadFits(dir + "fois" + F), 5100), 4);
            // With an increment of 0.5 over 3 spectra, the added constants are 0, 0.5 and 1.0,
            // giving 2.0, 2.5 and 3.0 in inc1 to inc3. Rounding to 4 places lets the sequences
            // compare exactly.
            Assert.Equal(new[] { 2.0, 2.5, 3.0 }, new[] { 1, 2, 3 }.Select(k => Math.Round(At(ReadFits(dir + "inc" + k + F), 5100), 4)));
        }

        // Sum of a series of spectra and subtraction of one spectrum from each of a series (main window buttons).
        [Fact]
        public void SeriesSumAndSubtraction()
        {
            string dir = MainWindow.NewFolder(), F = Global.FITS = dalsavan.Properties.Settings.Default.FITS;   // the extension the window takes
            for (int k = 1; k <= 3; k++)
            {
                // Each lambda captures its own copy of k, so p1, p2 and p3 hold the constants 1, 2
                // and 3.
                int kk = k;
                WriteSpectrum(dir + "p" + k + F, 5000, 1, l => kk);
            }
            WriteSpectrum(dir + "q" + F, 5000, 1, l => 0.5);
            using (var w = new MainWindow())
            {
                w.Text("txtPath", dir);
                w.Text("txtSommeSpectreNom", "p"); w.Text("txtSommeSpectreNombre", "3"); w.Text("txtSommeSpectreSortie", "somme");
                w.Click("btnSommeSpectreGo");
                w.Text("txtSoustraireSpectreNom1", "p"); w.Text("txtSoustraireSpectreNom2", "q");
                w.Text("txtSoustraireSpectreNombre", "3"); w.Text("txtSoustraireSpectreSortie", "diff");
                w.Click("btnSoustraireSpectreGo");
            }
            // The sum of p1 to p3 is 1 + 2 + 3 = 6. Subtracting q = 0.5 from each gives 0.5, 1.5
            // and 2.5 in diff1 to diff3.
            Assert.Equal(6.0, At(ReadFits(dir + "somme" + F), 5100), 3);
            Assert.Equal(new[] { 0.5, 1.5, 2.5 }, new[] { 1, 2, 3 }.Select(k => Math.Round(At(ReadFits(dir + "diff" + k + F), 5100), 3)));
        }

        // Binning (main window button) and resampling (main window button) keep the line at its wavelength.
        [Fact]
        public void BinningAndResampling()
        {
            string dir = MainWindow.NewFolder(), F = Global.FITS = dalsavan.Properties.Settings.Default.FITS;   // the extension the window takes
            // The input is sampled every 0.5 A from 6500 to 6699.5, with a line of height 1 at
            // 6563 on a continuum of 1.
            WriteSpectrum(dir + "raie" + F, 6500, 0.5, l => 1 + Gauss(l, 6563, 2));
            using (var w = new MainWindow())
            {
                w.Text("txtPath", dir);
                w.Text("txtBinIn", "raie"); w.Text("txtBinCoef", "2"); w.Text("txtBinOut", "bin");
                w.Click("btnBin");
                w.Text("txtEchantEntree", "raie"); w.Text("txtEchantValeur", "0.2"); w.Text("txtEchantSortie", "echant");
                // This radio button makes the resampled output a FITS file, which ReadFits reads
                // back below.
                w.Check("radioEchantFITS");
                w.Click("btnEchantGo");
            }
            var bin = ReadFits(dir + "bin" + F);
            // Binning by 2 doubles the step from 0.5 A to 1.0 A, so the peak may fall on either
            // side of 6563 within 1 A.
            Assert.Equal(1.0, bin[0, 1] - bin[0, 0], 3);
            Assert.InRange(Peak(bin, 6550, 6580), 6562, 6564);
            var ech = ReadFits(dir + "echant" + F);
            // Resampling sets the step to 0.2 A, fine enough for the peak sample to lie within 0.2
            // A of 6563.
            Assert.Equal(0.2, ech[0, 1] - ech[0, 0], 3);
            Assert.InRange(Peak(ech, 6550, 6580), 6562.8, 6563.2);
        }

        // Mirror about a wavelength and conversion to flux density from the V magnitude (the class, as the tools call it).
        [Fact]
        public void MirrorAndFluxConversion()
        {
            // Global.FITS is used as it currently stands, unlike the window tests that first copy
            // it from the settings.
            string dir = MainWindow.NewFolder(), F = Global.FITS;
            WriteSpectrum(dir + "raie" + F, 6500, 0.5, l => 1 + Gauss(l, 6560, 1));
            WriteSpectrum(dir + "plat" + F, 5000, 5, l => 2);
            var sp = new Spectro();
            // The TextBox only receives the methods' report text.
            var box = new TextBox();
            Assert.True(sp.MiroirSpectre(dir, "raie", 6563, "miroir", box));
            // Reflecting the 6560 line about 6563 puts it at 2 * 6563 - 6560 = 6566.
            Assert.InRange(Peak(ReadFits(dir + "miroir" + F), 6550, 6580), 6565.5, 6566.5);
            Assert.True(sp.FluxConverter(dir, "plat", 0.0, "flux", box));
            // The comparison uses 12 decimal places because the converted flux is of order 1e-9.
            Assert.Equal(Math.Pow(10, -8.449), At(ReadFits(dir + "flux" + F), 5800), 12);
        }

        // Radial velocity shift of a DAT profile and its conversion to a velocity scale.
        [Fact]
        public void VelocityShiftAndRadialVelocityScale()
        {
            string dir = MainWindow.NewFolder(), F = Global.FITS;
            // The 1200 samples at 0.1 A cover 6500 to 6619.9, and this text copy has its line at
            // 6563.
            WriteSpectrum(dir + "raie.dat", 6500, 0.1, l => 1 + Gauss(l, 6563, 0.5), 1200);
            // A shift of 100 km/s moves 6563 by 6563 * 100 / 299792.458, about 2.189 A, so this
            // FITS copy holds the line at 6565.189.
            WriteSpectrum(dir + "raie" + F, 6500, 0.1, l => 1 + Gauss(l, 6565.189, 0.5), 1200);
            var sp = new Spectro();
            sp.ShiftSpectral2(dir, "raie", "decale", 100.0, new TextBox());
            var shifted = ReadDat(dir + "decale.dat");
            // The row with the greatest value gives the line's new wavelength, which should be
            // near 6563 + 2.19.
            Assert.InRange(shifted.OrderByDescending(r => r[1]).First()[0], 6565.0, 6565.4);
            sp.ConvertRV(dir, "raie", "vitesse", 6563.0, 5.0, false, new TextBox());
            var rv = ReadDat(dir + "vitesse.dat");
            // The peak of the velocity scale should read about 100 km/s, the velocity of a
            // 6565.189 line measured against 6563. A peak at 6563 would read 0.
            Assert.InRange(rv.OrderByDescending(r => r[1]).First()[0], 95.0, 105.0);
        }
    }
}
