using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    // The Master tab's Star Analyser buttons (series count, orientation + Spectro.Process_SA) and NOISE (Processing2.l_addnoise).
    public class SATests
    {
        /// <summary>
        /// Every frame is drawn at this angle, and the orientation step must find it to 1 decimal.
        /// </summary>
        const double Angle = 5.0;

        static FITS_2D Header(string date) => new FITS_2D
        {
            bin1 = 1, bin2 = 1, exptime = 30, date_obs = date, date_end = "", objname = "", observer = "", telescop = "", swcreate = "",
            sitename = "", sitelong = "", sitelat = "", siteelev = "", comment1 = "", comment2 = ""
        };

        // Star Analyser frame, 200 x 100, background 100: zero order star at (sx, sy) (1-based), first order spectrum
        // from 30 to 140 px along a line rising at Angle degrees, with an absorption line 80 px from the star.
        static void Frame(string file, double sx, double sy, string date, Func<int, int, int> raw = null)
        {
            double w = Angle * Math.PI / 180, c = Math.Cos(w), s = Math.Sin(w);
            IMAGE p = new IMAGE { imax = 200, jmax = 100, pic = new int[200 * 100] };
            for (int j = 0; j < p.jmax; j++)
                for (int i = 0; i < p.imax; i++)
                {
                    // x and y are offsets from the star, counted from 1. u runs along the spectrum
                    // and v across it, and v = 0 is the line y = -x tan(Angle).
                    double x = i + 1 - sx, y = j + 1 - sy;
                    double u = x * c - y * s, v = x * s + y * c;
                    // The star's profile has a sigma of 1.5 px, since 2σ² = 4.5.
                    double val = 100 + 20000 * Math.Exp(-(x * x + y * y) / 4.5);
                    if (u >= 30 && u <= 140)
                        val += 3000 * (1 - 0.6 * Math.Exp(-(u - 80) * (u - 80) / 8.0)) * Math.Exp(-v * v / 4.5);
                    // raw receives the column and the computed value, so a test can apply a flat
                    // and an offset.
                    p.pic[j * p.imax + i] = raw == null ? (int)val : raw(i, (int)val);
                }
            Assert.True(new FileIO().writeFits32(file + Global.FITS, p, Header(date)));
        }

        static void Constant(string file, Func<int, int> f)
        {
            IMAGE p = new IMAGE { imax = 200, jmax = 100, pic = new int[200 * 100] };
            // The value depends only on the column, k % imax.
            for (int k = 0; k < p.pic.Length; k++) p.pic[k] = f(k % p.imax);
            Assert.True(new FileIO().writeFits32(file + Global.FITS, p, Header("2021-03-01T21:00:00")));
        }

        // SA: the series is counted, the spectrum's angle measured from the zero order of the first frame, then the
        // frames are turned and shifted (zero order to X0, Y0), added and the spectrum summed along row Y0.
        [Fact]
        public void StarAnalyserSeriesOrientedAndReduced()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                Frame(d + "sa1", 40, 60, "2021-03-01T22:00:00");
                Frame(d + "sa2", 42, 61, "2021-03-01T22:01:00");
                w.Text("txtPath", d);
                w.Text("txtSAEntree", "sa");
                w.Click("btnSANombreImage");
                // Two files, sa1 and sa2, make up the series.
                Assert.Equal("2", w.Text("txtSANombre"));
                w.Text("txtSAObjet", "vega");
                w.Text("txtSACx", "40");
                w.Text("txtSACy", "60");
                w.Text("txtSAXSpectre", "150");
                w.Text("txtSAX0", "40");
                w.Text("txtSAY0", "50");
                Binning b = w.Get<Binning>("frm_binning");
                b.BINY1 = "20"; b.BINY2 = "10"; b.BINY3 = "10"; b.BINY4 = "20"; b.HAUTEUR = "6";
                w.Click("btn_SA_Orientation");
                Assert.Equal(Angle, double.Parse(w.Text("txtSAAngle")), 1);
                Assert.Contains("Ok.", w.Text("txtSAOut"));
            }
            IMAGE r = new IMAGE { sh = 4095 };
            FITS_2D h = new FITS_2D();
            Assert.True(new FileIO().LoadImage(d + "vega_2D" + Global.FITS, ref r, ref h));
            // the spectrum now lies along row 50, not along its old slanted path
            Assert.True(r.pic[49 * r.imax + 149] > 5000, "spectrum not on row Y0");
            Assert.True(r.pic[40 * r.imax + 149] < 500, "spectrum still slanted");
            double[] raw = File.ReadAllLines(d + "vega_raw.dat").Select(l => double.Parse(l.Split(' ')[1])).ToArray();
            Assert.Equal(200, raw.Length);
            Assert.Equal(1.0, raw[39], 3);                       // zero order at X0
            // Index 119 is X0 + 80, the line centre, at 40% of the continuum. Index 109, 10 px
            // earlier, is continuum.
            Assert.True(raw[119] < 0.6 * raw[109], "absorption line not 80 px from the zero order");
            Assert.True(raw[109] > 0.1);
        }

        // SA with the Master tab's offset, dark and flat (from the calib folder): a flat twice darker on the right half
        // and an offset in the frames are taken off, so the spectrum's continuum is as high on both halves.
        [Fact]
        public void StarAnalyserFramesCorrectedByMasters()
        {
            string d = MainWindow.NewFolder();
            Directory.CreateDirectory(d + "calib");
            Func<int, int> flat = i => i < 100 ? 1000 : 500;
            using (var w = new MainWindow())
            {
                // Each frame is multiplied by the flat, which is halved for columns 100 and up,
                // and then 200 is added. The masters below undo both steps.
                Frame(d + "sa1", 40, 60, "2021-03-01T22:00:00", (i, v) => v * flat(i) / 1000 + 200);
                Constant(d + "calib/moff", i => 200);
                Constant(d + "calib/mdark", i => 0);
                Constant(d + "calib/mflat", flat);
                w.Text("txtPath", d);
                // The masters are named in the boxes that made them. An empty cosmetic name means
                // no map.
                w.Text("txtOutOffset", "moff");
                w.Text("txtOutDark", "mdark");
                w.Text("txtOutFlat", "mflat");
                w.Text("txtOutCosme", "");
                w.Text("txtSAEntree", "sa");
                w.Text("txtSANombre", "1");
                w.Text("txtSAObjet", "vega");
                w.Text("txtSACx", "40");
                w.Text("txtSACy", "60");
                w.Text("txtSAXSpectre", "150");
                w.Text("txtSAX0", "40");
                w.Text("txtSAY0", "50");
                w.Check("chkSACorrection");
                Binning b = w.Get<Binning>("frm_binning");
                b.BINY1 = "20"; b.BINY2 = "10"; b.BINY3 = "10"; b.BINY4 = "20"; b.HAUTEUR = "6";
                w.Click("btn_SA_Orientation");
                Assert.Contains("Ok.", w.Text("txtSAOut"));
            }
            double[] raw = File.ReadAllLines(d + "vega_raw.dat").Select(l => double.Parse(l.Split(' ')[1])).ToArray();
            // Index 149 is on the right half and index 89 on the left; both lie on the continuum
            // and clear of the line at index 119.
            Assert.InRange(raw[149] / raw[89], 0.9, 1.1);
        }

        static void Spectrum(string file, int n, double level)
        {
            // The wavelength of pixel k is 6000 + k Å, with crpix1 = 1 and a step of 1.
            FITS h = new FITS { crval1 = 6000, cdelt1 = 1, crpix1 = 1, exptime = 10, cunit1 = "Angstrom", ctype1 = "Wavelength" };
            object bx = h;
            foreach (FieldInfo fi in typeof(FITS).GetFields())
                if (fi.FieldType == typeof(string) && fi.GetValue(bx) == null) fi.SetValue(bx, "");
            // writeFits_Bess returns 0 on success.
            Assert.Equal(0, new FileIO().writeFits_Bess(file + Global.FITS, Enumerable.Repeat((float)level, n).ToArray(), (FITS)bx));
        }

        static double NoiseRms(string file, double level)
        {
            // The loader replaces the 1x1 array: row 0 holds wavelengths and row 1 holds values.
            var s = new double[1, 1];
            Assert.True(new FileIO().ChargeSpectreFits(file + Global.FITS, ref s));
            int n = s.GetLength(1);
            Assert.Equal(6000.0, s[0, 0], 3);
            Assert.Equal(6000.0 + n - 1, s[0, n - 1], 3);
            // The rms is taken about the known level, not the sample mean.
            return Math.Sqrt(Enumerable.Range(0, n).Sum(i => (s[1, i] - level) * (s[1, i] - level)) / n);
        }

        // NOISE: gaussian read noise sigma, plus photon noise of the signal when the gain (e-/ADU) is given.
        [Fact]
        public void NoiseAddedToSpectrum()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                Spectrum(d + "flat", 4000, 1000);
                w.Text("txtPath", d);
                w.Text("txtNoiseIn", "flat");
                w.Text("txtNoiseOut", "read");
                w.Text("txtNoiseSigma", "5");
                // A gain of 0 leaves only the read noise: the rms should be 5, and 4000 samples
                // keep it within 0.5.
                w.Text("txtNoiseAdu", "0");
                w.Click("btn_NOISE_Go");
                w.Text("txtNoiseOut", "photon");
                w.Text("txtNoiseAdu", "1");
                w.Click("btn_NOISE_Go");
            }
            Assert.InRange(NoiseRms(d + "read", 1000), 4.5, 5.5);
            Assert.InRange(NoiseRms(d + "photon", 1000), 29, 35);   // sqrt(5^2 + 1000 / 1) = 32
        }
    }
}
