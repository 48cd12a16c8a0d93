using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    // Image processing jobs: the Master tab's buttons and the Processing class as the program calls it,
    // on small images written by the program's own FITS writer.
    public class ProcessingTests
    {
        /// <summary>
        /// All string fields are given empty values rather than left null.
        /// </summary>
        static readonly FITS_2D header = new FITS_2D
        {
            bin1 = 1, bin2 = 1, date_obs = "", date_end = "", objname = "", observer = "", telescop = "", swcreate = "",
            sitename = "", sitelong = "", sitelat = "", siteelev = "", comment1 = "", comment2 = ""
        };

        static void Write(string file, int imax, int jmax, Func<int, int, int> f)
        {
            IMAGE p = new IMAGE();
            // Pixels are stored row by row: (i, j) sits at j * imax + i, with i the column. For a
            // 5-wide image, (1,2) is at 11.
            p.imax = imax; p.jmax = jmax; p.pic = new int[imax * jmax];
            for (int j = 0; j < jmax; j++)
                for (int i = 0; i < imax; i++)
                    p.pic[j * imax + i] = f(i, j);
            // Names carry no extension; Global.FITS is appended. It is set when a MainWindow is
            // built, so such tests build the window first.
            Assert.True(new FileIO().writeFits32(file + Global.FITS, p, header));
        }

        static IMAGE Read(string file)
        {
            IMAGE p = new IMAGE();
            p.sh = 4095;
            FITS_2D h = new FITS_2D();
            Assert.True(new FileIO().LoadImage(file + Global.FITS, ref p, ref h));
            return p;
        }

        static void Pixels(string file, int imax, int jmax, Func<int, int, int> f)
        {
            IMAGE p = Read(file);
            Assert.Equal(imax, p.imax);
            Assert.Equal(jmax, p.jmax);
            for (int j = 0; j < jmax; j++)
                for (int i = 0; i < imax; i++)
                    Assert.True(f(i, j) == p.pic[j * imax + i], $"pixel ({i},{j}): expected {f(i, j)}, got {p.pic[j * imax + i]}");
        }

        // only the pixels at least `border` away from the edges
        static void Interior(string file, int imax, int jmax, int bx, int by, Func<int, int, int> f)
        {
            IMAGE p = Read(file);
            Assert.Equal(imax, p.imax);
            // bx columns and by rows at each edge are skipped.
            for (int j = by; j < jmax - by; j++)
                for (int i = bx; i < imax - bx; i++)
                    Assert.True(f(i, j) == p.pic[j * imax + i], $"pixel ({i},{j}): expected {f(i, j)}, got {p.pic[j * imax + i]}");
        }

        /// <summary>
        /// The plane's slope makes any misplaced pixel show. For example, Bias(4,3) = 100 + 12 + 21
        /// = 133.
        /// </summary>
        static int Bias(int i, int j) => 100 + 3 * i + 7 * j;

        // Master offset: the frames' levels are brought to the last one's, then the median of each pixel is kept (a hot pixel in one frame is dropped).
        [Fact]
        public void MasterOffsetFromMasterTab()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())   // first: it sets the file type (Global.FITS) from the settings
            {
                for (int k = 1; k <= 3; k++)
                    Write(d + "off" + k, 5, 4, (i, j) => Bias(i, j) + 10 * k + (k == 2 && i == 1 && j == 2 ? 5000 : 0));
                w.Text("txtPath", d);
                w.Text("txtGenOffset", "off");
                w.Text("txtNbOffset", "3");
                w.Text("txtOutOffset", "master_off");
                w.Click("btnGoOffset");
                Pixels(d + "master_off", 5, 4, (i, j) => Bias(i, j) + 30);
            }
        }

        // Master dark: the offset is taken off each frame, then the median of each pixel is kept.
        [Fact]
        public void MasterDarkFromMasterTab()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())   // first: it sets the file type (Global.FITS) from the settings
            {
                Write(d + "off", 5, 4, Bias);
                for (int k = 1; k <= 3; k++)
                    Write(d + "dk" + k, 5, 4, (i, j) => Bias(i, j) + 20 + i * j + (k == 3 && i == 4 && j == 0 ? 900 : 0));
                w.Text("txtPath", d);
                w.Text("txtCoefDark", "1");
                w.Text("txtGenDark", "dk");
                w.Text("txtNbDark", "3");
                w.Text("txtOffsetDark", "off");
                w.Text("txtOutDark", "master_dark");
                w.Click("btnGoDark");
                Pixels(d + "master_dark", 5, 4, (i, j) => 20 + i * j);
            }
        }

        // Master flat: offset and dark taken off, each frame scaled to the last one's median level, median of each pixel.
        [Fact]
        public void MasterFlatFromMasterTab()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())   // first: it sets the file type (Global.FITS) from the settings
            {
                Directory.CreateDirectory(d + "calib");   // masters read from and written to calib
                Write(d + "calib/off", 5, 4, Bias);
                Write(d + "calib/dark", 5, 4, (i, j) => 4);
                int[] scale = { 0, 1, 2, 4 };
                for (int k = 1; k <= 3; k++)
                    Write(d + "fl" + k, 5, 4, (i, j) => Bias(i, j) + 4 + scale[k] * (100 + 10 * i));
                w.Text("txtPath", d);
                w.Text("txtGenFlat", "fl");
                w.Text("txtNbFlat", "3");
                w.Text("txtOffsetFlat", "off");
                w.Text("txtDarkFlat", "dark");
                w.Text("txtOutFlat", "master_flat");
                // The column gain is switched off with an empty row range, so only the flat steps
                // are tested.
                w.Text("txtGainColonneYmin", "0");
                w.Text("txtGainColonneYmax", "0");
                w.Get<CheckBox>("chkGainColonne").Checked = false;
                w.Click("btnGoFlat");
                Pixels(d + "calib/master_flat", 5, 4, (i, j) => 4 * (100 + 10 * i));
            }
        }

        // Cosmetic map: the dark's pixels above the threshold are listed; Cosmic then replaces them by the median of their 8 neighbours.
        [Fact]
        public void CosmeticMapFromMasterTabRepairsHotPixels()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())   // first: it sets the file type (Global.FITS) from the settings
            {
                Write(d + "dark", 8, 8, (i, j) => (i == 3 && j == 4) || (i == 4 && j == 2) ? 3000 : 10);
                Write(d + "img", 8, 8, (i, j) => (i == 3 && j == 4) || (i == 4 && j == 2) ? 9000 : 200 + i);
                w.Text("txtPath", d);
                w.Text("txtCosmeDark", "dark");
                w.Text("txtOutCosme", "cosme");
                w.Text("txtCosmeSeuil", "1000");
                w.Click("btnGoCosme");
                // The lines read "P x y", 1-based: (3,4) becomes "P 4 5" and (4,2) becomes "P 5
                // 3". They are listed row by row.
                Assert.Equal(new[] { "P 5 3", "P 4 5" }, File.ReadAllLines(d + "cosme.lst"));
                FITS_2D h = header;
                Assert.True(new Processing().Cosmic_File(d, d, "img", "img_c", "cosme", ref h, new TextBox()));
                // The neighbours of (3,4) are 202, 203 and 204 three times each except 203 twice,
                // so their median is 203. Those of (4,2) give 204. The two hot pixels are not
                // neighbours of each other.
                Pixels(d + "img_c", 8, 8, (i, j) => (i == 3 && j == 4) ? 203 : (i == 4 && j == 2) ? 204 : 200 + i);
            }
        }

        // 2-D sum and difference of two images (the Somme 2D button), and the sum of a numbered series (Add2).
        [Fact]
        public void Sum2D()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())   // first: it sets the file type (Global.FITS) from the settings
            {
                Write(d + "a", 4, 3, (i, j) => 10 * i + j);
                Write(d + "b", 4, 3, (i, j) => 1000 + i * j);
                w.Text("txtPath", d);
                w.Text("txtSomme2D1", "a");
                w.Text("txtSomme2D2", "b");
                w.Text("txtSomme2DOut", "s");
                w.Check("radioSomme2D");
                w.Click("btnSomme2DGo");
                Pixels(d + "s", 4, 3, (i, j) => 10 * i + j + 1000 + i * j);

                for (int k = 1; k <= 3; k++)
                    Write(d + "n" + k, 4, 3, (i, j) => k * (i + 1) + j);
                FITS_2D h = header;
                Assert.True(new Processing().Add2(d, "n", 3, "sum", ref h, new TextBox()));
                // The sum over k = 1 to 3 of k(i + 1) + j is 6(i + 1) + 3j.
                Pixels(d + "sum", 4, 3, (i, j) => 6 * (i + 1) + 3 * j);
            }
        }

        // Translation: pixel (x, y) takes the value at (x - dx, y - dy); what comes from outside is 0.
        [Fact]
        public void TranslateImage()
        {
            string d = MainWindow.NewFolder();
            Write(d + "in", 7, 6, (i, j) => 100 * j + i);
            FITS_2D h = header;
            Assert.True(new Processing().TransImage(d, "in", "out", 2, -1, ref h, new TextBox()));
            // With dx = 2 and dy = -1, out(x, y) = in(x - 2, y + 1). Columns 0 to 1 and the last
            // row come from outside and read 0.
            Pixels(d + "out", 7, 6, (i, j) => i - 2 >= 0 && j + 1 < 6 ? 100 * (j + 1) + i - 2 : 0);
        }

        // Rotation by 180 degrees about the centre (3, 3) of a 5x5 image.
        [Fact]
        public void RotateImage()
        {
            string d = MainWindow.NewFolder();
            Write(d + "in", 5, 5, (i, j) => 100 * j + i);
            FITS_2D h = header;
            // The centre (3,3) counts from 1, so it is (2,2), the middle of the 5x5 image, and 180
            // degrees maps (i, j) to (4 - i, 4 - j). The one-pixel border is not checked.
            Assert.True(new Processing().RotImage(d, "in", "out", 3, 3, 180, ref h, new TextBox()));
            Interior(d + "out", 5, 5, 1, 1, (i, j) => 100 * (4 - j) + 4 - i);
        }

        // Tilt: column x moves by (x - x0) tan(angle) along Y; slant: line y moves by (y - y0) tan(angle) along X.
        [Fact]
        public void TiltAndSlant()
        {
            string d = MainWindow.NewFolder();
            Write(d + "tall", 4, 8, (i, j) => 100 * j + i);
            Write(d + "wide", 8, 4, (i, j) => 100 * j + i);
            var pr = new Processing();
            Assert.True(pr.Tilt(d, "tall", "tilt", header, 2, 45));
            // x0 = 2 counts from 1, so column i is i + 1 - 2 from it. With tan 45° = 1 the shifts
            // run from -1 to 2 rows, and 2 rows at the top and bottom take outside data.
            Interior(d + "tilt", 4, 8, 0, 2, (i, j) => 100 * (j - (i + 1 - 2)) + i);
            Assert.True(pr.Slant(d, "wide", "slant", header, 2, 45, false));
            // In the same way, row j moves j - 1 columns, and 2 columns at each side are skipped.
            Interior(d + "slant", 8, 4, 2, 0, (i, j) => 100 * j + i - (j + 1 - 2));
        }

        // Smile: line y moves along X by about (y - y0)^2 / 2R; the line y0 stays.
        [Fact]
        public void SmileCorrection()
        {
            string d = MainWindow.NewFolder();
            Write(d + "in", 8, 21, (i, j) => 100 + 10 * i);
            // y0 = 11 is row index 10 and R = 50. Rows 0 and 20 lie 10 lines away.
            Assert.True(new Processing().Smile(d, "in", "out", header, 11, 50, false));
            IMAGE p = Read(d + "out");
            // Columns 2 to 5 keep the one-column shift inside the image. The ramp of 10 per column
            // shows the shift directly.
            for (int i = 2; i < 6; i++)
            {
                Assert.Equal(100 + 10 * i, p.pic[10 * 8 + i]);
                Assert.Equal(100 + 10 * (i - 1), p.pic[0 * 8 + i]);     // y - y0 = -10: shift 1.01
                Assert.Equal(100 + 10 * (i - 1), p.pic[20 * 8 + i]);
            }
        }

        // Median filter (3x3) takes out a hot pixel; binning 2x2 sums the pixels; crop keeps the window x1..x2, y1..y2 (from 1).
        [Fact]
        public void MedianBinningCrop()
        {
            string d = MainWindow.NewFolder();
            Write(d + "in", 6, 4, (i, j) => (i == 2 && j == 1) ? 5000 : 10 * i + j);
            FITS_2D h = header;
            var pr = new Processing();
            Assert.True(pr.call_median_filter(d, "in", "med", 3, ref h));
            IMAGE m = Read(d + "med");
            // The 3x3 window around (2,1) holds 10, 11, 12, 20, 22, 30, 31, 32 and 5000, whose
            // median is 22. At (4,2) the plane's median equals the pixel itself, 42.
            Assert.Equal(22, m.pic[1 * 6 + 2]);
            Assert.Equal(42, m.pic[2 * 6 + 4]);

            Assert.True(pr.binning_image(d, "in", "bin", 2, ref h, new TextBox()));
            // Block (I, J) sums columns 2I to 2I + 1 and rows 2J to 2J + 1, giving 80I + 8J + 22.
            // Block (1,0) holds the 5000 together with 20, 30 and 31.
            Pixels(d + "bin", 3, 2, (i, j) => i == 1 && j == 0 ? 5000 + 20 + 30 + 31 : 4 * 10 * 2 * i + 20 + 4 * 2 * j + 2);

            IMAGE c = Read(d + "in");
            // The arguments are x1, y1, x2, y2 counted from 1, and c is changed in place. Columns
            // 2 to 4 and rows 3 to 4 give 10i + j for i = 1 to 3 and j = 2 to 3.
            Assert.True(pr.Crop(ref c, 2, 3, 4, 4));
            Assert.Equal(3, c.imax);
            Assert.Equal(2, c.jmax);
            Assert.Equal(new[] { 12, 22, 32, 13, 23, 33 }, c.pic);
        }

        // The numerics the spectral code calls: least-squares polynomial (coefficients from degree 0) and cubic spline through the points.
        [Fact]
        public void FitPolyAndSpline()
        {
            var ml = new MathLib();
            // a has degree + 1 entries. The points lie exactly on the parabola with equal weights,
            // so the fit must return its coefficients.
            double[] x = { 0, 1, 2, 3, 4, 5 }, y = new double[6], w = { 1, 1, 1, 1, 1, 1 }, a = new double[3];
            for (int k = 0; k < 6; k++) y[k] = 1 + 2 * x[k] - 0.5 * x[k] * x[k];
            double rms = 0;
            Assert.True(ml.fitPoly(6, 2, x, y, w, a, ref rms));
            Assert.Equal(1, a[0], 6);
            Assert.Equal(2, a[1], 6);
            Assert.Equal(-0.5, a[2], 6);

            int n = 11;
            // spline fills b, c and dd, and seval reads them back. The knots run from 0 to 3 in
            // steps of 0.3.
            double[] xs = new double[n], ys = new double[n], b = new double[n], c = new double[n], dd = new double[n];
            for (int k = 0; k < n; k++) { xs[k] = 0.3 * k; ys[k] = Math.Sin(xs[k]); }
            ml.spline(n, xs, ys, b, c, dd);
            // At a knot the spline passes through the data itself.
            Assert.Equal(ys[4], ml.seval(n, xs[4], xs, ys, b, c, dd, true), 9);
            // 1.35 lies between the knots 1.2 and 1.5, so only 3 decimals are expected.
            Assert.Equal(Math.Sin(1.35), ml.seval(n, 1.35, xs, ys, b, c, dd, true), 3);
        }
    }
}
