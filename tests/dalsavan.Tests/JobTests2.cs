/*
 * Drives the main window's linearity and radial velocity jobs end to end. Each test makes a fresh
 * folder with MainWindow.NewFolder and writes input images or text data into it. It then fills
 * text boxes by control name, clicks the job's button, and reads back the files or the output box
 * the job leaves. WriteImage makes the small 32-bit FITS inputs, and Rows parses the
 * whitespace-separated .dat outputs. Output boxes are read inside the using block, while the
 * window is still open.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    // The main window's jobs of the settings tab (linearity) and of the radial velocity row (Exoplanete).
    public class JobTests2
    {
        /// <summary>
        /// Writes a 6 × 5 image to file plus Global.FITS, with f(i, j) at column i, row j, stored
        /// row-major at index j * 6 + i. It fails the test at once if writeFits32 reports failure.
        /// The exposure goes into the header's exptime, and every string field of the header is
        /// given a value.
        /// </summary>
        static void WriteImage(string file, double exptime, Func<int, int, int> f)
        {
            var header = new FITS_2D
            {
                bin1 = 1, bin2 = 1, date_obs = "", date_end = "", objname = "", observer = "", telescop = "", swcreate = "",
                sitename = "", sitelong = "", sitelat = "", siteelev = "", comment1 = "", comment2 = "", exptime = exptime
            };
            IMAGE p = new IMAGE();
            p.imax = 6; p.jmax = 5; p.pic = new int[30];
            for (int j = 0; j < 5; j++)
                for (int i = 0; i < 6; i++)
                    p.pic[j * 6 + i] = f(i, j);
            Assert.True(new FileIO().writeFits32(file + Global.FITS, p, header));
        }

        /// <summary>
        /// Turns a whitespace-separated text output into one array of numbers per non-blank line,
        /// with spaces and tabs both counting as separators. Numbers are parsed in the current
        /// culture, so the file has to use that culture's decimal separator.
        /// </summary>
        static double[][] Rows(string file) =>
            File.ReadAllLines(file).Where(l => l.Trim().Length > 0)
                .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.CurrentCulture)).ToArray()).ToArray();

        // Go Lin: the median level of a window in each image of a series, against its exposure, written to <out>_raw.dat.
        [Fact]
        public void LinearityOfASeries()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // Image k has exposure k seconds and level 1000k + 20k² everywhere except column
                // 0, which is 5000 higher. The 20k² term bends the series away from a straight
                // line. Even if column 0 fell inside the window, it would be only 5 of 30 pixels,
                // too few to move a median.
                for (int k = 1; k <= 4; k++)
                    WriteImage(d + "flat" + k, k, (i, j) => 1000 * k + 20 * k * k + (i == 0 ? 5000 : 0));
                w.Text("txtPath", d);
                w.Text("txtGenLin", "flat");
                w.Text("txtNbLin", "4");
                w.Text("txtOutLin", "lin");
                w.Text("txtX1Lin", "2"); w.Text("txtY1Lin", "1");
                w.Text("txtX2Lin", "6"); w.Text("txtY2Lin", "5");
                w.Click("btnGoLin");
                // The info box reporting an a4 term shows that the fit ran; its values are not
                // checked.
                Assert.Contains("a4 = ", w.Text("txtLinInfo"));
            }
            var raw = Rows(d + "lin_raw.dat");
            Assert.Equal(4, raw.Length);
            // Third row, k = 3: exposure 3 and median 1000 · 3 + 20 · 9 = 3180.
            Assert.Equal(3.0, raw[2][0], 6);
            Assert.Equal(3180.0, raw[2][1], 6);
            // Only the existence of lin_OC.dat is checked, not what it holds.
            Assert.True(File.Exists(d + "lin_OC.dat"));
        }

        // Lin Go: each pixel t of an image becomes t + a0 + a1 t + a2 t².
        [Fact]
        public void LinearityCorrectionOfAnImage()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // Pixel (i, j) holds 100i + j, so each value names its own position.
                WriteImage(d + "raw", 1, (i, j) => 100 * i + j);
                w.Text("txtPath", d);
                w.Text("txtLinIn", "raw");
                w.Text("txtLinOut", "cor");
                w.Text("txtLinA0", "10");
                w.Text("txtLinA1", "0.5");
                w.Text("txtLinA2", "0.001");
                w.Click("btnLinGo");
            }
            IMAGE p = new IMAGE();
            p.sh = 4095;
            FITS_2D h = new FITS_2D();
            Assert.True(new FileIO().LoadImage(d + "cor" + Global.FITS, ref p, ref h));
            double t = 302;
            // Index 2 * 6 + 3 is column 3, row 2, whose input is 302. The expected value is 302 +
            // 10 + 151 + 91.204 = 554.204, which gives 554 whether it is truncated or rounded.
            Assert.Equal((int)(t + 10 + 0.5 * t + 0.001 * t * t), p.pic[2 * 6 + 3]);
        }

        // Ephemeris: rv + K cos(2π (JD - JD0) / P) from JD1 to JD2, dates written less 2450000.
        [Fact]
        public void RadialVelocityEphemeris()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                w.Text("txtPath", d);
                w.Text("txtEphemOut", "eph");
                // JD1 to JD2 in steps of 0.5 day gives three dates: 2459000, 2459000.5 and
                // 2459001.
                w.Text("txtEphemJD1", "2459000"); w.Text("txtEphemJD2", "2459001"); w.Text("txtEphemStep", "0.5");
                w.Text("txtEphemJD0", "2459000"); w.Text("txtEphemP", "2"); w.Text("txtEphemK", "10"); w.Text("txtEphemRV", "5");
                w.Click("btnEphemGo");
            }
            var rows = Rows(d + "eph.dat");
            Assert.Equal(3, rows.Length);
            // The second date, 2459000.5 less 2450000, is 9000.5.
            Assert.Equal(9000.5, rows[1][0], 6);
            // With P = 2 the angle is π (JD − JD0). At 0 days the velocity is 5 + 10 = 15, at 0.5
            // day cos(π/2) = 0 leaves 5, and at 1 day cos π = −1 gives −5.
            Assert.Equal(15.0, rows[0][1], 6);
            Assert.Equal(5.0, rows[1][1], 6);
            Assert.Equal(-5.0, rows[2][1], 6);
        }

        // Ephemeris: an empty period gives the program's message in the output box and no file.
        [Fact]
        public void EphemerisWithoutPeriodSaysSo()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // English is chosen so the message can be matched as an English string.
                w.Check("radioAnglais");
                w.Text("txtPath", d);
                w.Text("txtEphemOut", "eph");
                w.Text("txtEphemJD1", "2459000"); w.Text("txtEphemJD2", "2459001"); w.Text("txtEphemStep", "0.5");
                w.Text("txtEphemJD0", "2459000"); w.Text("txtEphemP", ""); w.Text("txtEphemK", "10");
                // The output box is cleared first, so any text found after the click comes from
                // this run.
                w.Text("txtOut101", "");
                w.Click("btnEphemGo");
                Assert.Contains("Invalid period.", w.Text("txtOut101"));
            }
            Assert.False(File.Exists(d + "eph.dat"));
        }

        // Periodogram: radial velocities of a 3-day orbit give back a 3-day period.
        [Fact]
        public void PeriodOfRadialVelocities()
        {
            string d = MainWindow.NewFolder();
            // Forty dates 0.37 day apart cover about 14.4 days, nearly five cycles of a 3-day sine
            // with mean 12 and amplitude 8.
            File.WriteAllLines(d + "rv.dat", Enumerable.Range(0, 40).Select(i =>
            {
                double jd = 2459000 + 0.37 * i;
                return jd.ToString("0.00000") + " " + (12 + 8 * Math.Sin(2 * Math.PI * (jd - 2459000) / 3.0)).ToString("0.0000");
            }));
            using (var w = new MainWindow())
            {
                w.Check("radioAnglais");
                w.Text("txtPath", d);
                w.Text("txtPeriodIn", "rv");
                // The search runs from 2 to 4 days in steps of 0.01, so 3 lies inside it.
                w.Text("txtPeriodStart", "2"); w.Text("txtPeriodEnd", "4"); w.Text("txtPeriodStep", "0.01");
                w.Click("btnPeriodGo");
                string s = w.Text("txtOut101");
                int k = s.IndexOf("Périod = ");
                Assert.True(k >= 0, s);
                // The number starts 9 characters after the match, the length of "Périod = ", and
                // ends at the next space. The assertion with precision 1 compares both values
                // rounded to one decimal.
                double p = double.Parse(s.Substring(k + 9).Split(' ')[0]);
                Assert.Equal(3.0, p, 1);
            }
            Assert.True(File.Exists(d + "period.dat"));
        }

        // Radial velocity by cross-correlation: a spectrum and the same spectrum shifted by 50 km/s.
        [Fact]
        public void RadialVelocityByCrossCorrelation()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                w.Check("radioAnglais");
                w.Text("txtPath", d);
                // Spectrum a is at rest and b is shifted by 50 km/s; a is then given as the
                // spectrum and b as the reference.
                foreach (var (name, v) in new[] { ("a", 0.0), ("b", 50.0) })
                {
                    var data = new double[2, 2000];
                    for (int i = 0; i < 2000; i++)
                    {
                        // There are 2000 samples at 0.1 Å from 6400 to 6599.9 Å, flat at 1, with
                        // three absorption lines of depth 0.5. Each line is moved by the Doppler
                        // factor 1 + v/c.
                        double l = 6400 + 0.1 * i;
                        double f = 1.0;
                        foreach (double l0 in new[] { 6450.0, 6500.0, 6563.0 })
                        {
                            // At 6500 Å a 50 km/s shift is about 1.08 Å, roughly ten samples.
                            double c = l0 * (1 + v / 299792.458);
                            f -= 0.5 * Math.Exp(-(l - c) * (l - c) / 0.5);
                        }
                        data[0, i] = l; data[1, i] = f;
                    }
                    Assert.True(new FileIO().SauveSpectreFits(d + name + Global.FITS, data));
                }
                w.Text("txtRVSpectre", "a");
                w.Text("txtRVReference", "b");
                w.Text("txtRVLargeurCCF", "200");
                w.Text("txtRVPasCCF", "1");
                w.Text("txtOut101", "");
                w.Click("btnGoRV");
                string s = w.Text("txtOut101");
                int k = s.IndexOf("Radial velocity = ");
                // On failure, the box content and the program's collected messages go into the
                // assertion text.
                Assert.True(k >= 0, "[" + s + "]" + string.Join("|", MainWindow.Messages));
                double rv = double.Parse(s.Substring(k + 18).Split(' ')[0]);
                // Only the size is checked, within 1 km/s of 50, so either sign convention for
                // spectrum against reference passes.
                Assert.True(Math.Abs(Math.Abs(rv) - 50.0) < 1.0, s + string.Join("|", MainWindow.Messages));
            }
        }
    }
}
