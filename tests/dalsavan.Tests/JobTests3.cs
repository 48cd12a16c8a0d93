/*
 * Runs the main window's image, spectrum, video, file and animation jobs end to end on small
 * synthetic data whose expected result can be worked out by hand. Each test makes a fresh folder
 * and writes inputs with Write, Spectrum, Ser or plain text. It fills the job's fields by control
 * name, clicks its button, and reads the outputs with Read, ReadSpectrum or ReadDat, mostly after
 * the window is disposed. Images are row-major int arrays indexed through Pixel, and most pixel
 * values come from Level, so a pixel landing in the wrong place changes the value checked. The
 * readers' failure messages carry MainWindow.Messages to show what the job reported.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    // The main window's image, spectrum and video jobs (Image 2/3, Spectra, Video tabs): fields filled, tab shown, button clicked, result checked.
    public class JobTests3
    {
        /// <summary>
        /// Header shared by written images: binning 1 × 1, the given exposure, a fixed observation
        /// date, and empty text for every other string field.
        /// </summary>
        static FITS_2D Header(double exptime) => new FITS_2D
        {
            bin1 = 1, bin2 = 1, exptime = exptime, date_obs = "2020-03-20T22:00:00", date_end = "", objname = "", observer = "", telescop = "",
            swcreate = "", sitename = "", sitelong = "", sitelat = "", siteelev = "", comment1 = "", comment2 = ""
        };

        /// <summary>
        /// Writes an imax × jmax 32-bit FITS image from f(i, j), rounded to the nearest integer,
        /// with the exposure in the header. The 60 s default matters only to jobs that read
        /// exposures, such as the dark scaling.
        /// </summary>
        static void Write(string file, int imax, int jmax, Func<int, int, double> f, double exptime = 60)
        {
            IMAGE p = new IMAGE { imax = imax, jmax = jmax, pic = new int[imax * jmax], date = "", sh = 4095 };
            for (int j = 0; j < jmax; j++)
                for (int i = 0; i < imax; i++)
                    p.pic[j * imax + i] = (int)Math.Round(f(i, j));
            Assert.True(new FileIO().writeFits32(file + Global.FITS, p, Header(exptime)));
        }

        /// <summary>
        /// Fails first, with the program's messages, if the job never wrote file plus Global.FITS,
        /// and then fails if LoadImage reports an error.
        /// </summary>
        static IMAGE Read(string file)
        {
            Assert.True(File.Exists(file + Global.FITS), file + Global.FITS + " not written " + string.Join("\n", MainWindow.Messages));
            IMAGE p = new IMAGE { sh = 4095 };
            FITS_2D h = new FITS_2D();
            Assert.True(new FileIO().LoadImage(file + Global.FITS, ref p, ref h));
            return p;
        }

        /// <summary>
        /// Row-major lookup of column i in row j; i must be below imax.
        /// </summary>
        static int Pixel(IMAGE p, int i, int j) => p.pic[j * p.imax + i];

        /// <summary>
        /// Gives a distinct value to every pixel of images under 10 rows, e.g. (3, 2) is 1032. A
        /// pixel that is off by one column changes by 10, and one off by one row changes by 1.
        /// </summary>
        static int Level(int i, int j) => 1000 + 10 * i + j;

        /// <summary>
        /// Unnormalized Gaussian with a peak of 1 at x0.
        /// </summary>
        static double Gauss(double x, double x0, double sigma) => Math.Exp(-(x - x0) * (x - x0) / (2 * sigma * sigma));

        /// <summary>
        /// Writes an n-sample spectrum with wavelengths lambda0, lambda0 + 1 and so on in 1 Å
        /// steps, and flux(λ) in row 1 of the data array.
        /// </summary>
        static void Spectrum(string file, double lambda0, int n, Func<double, double> flux)
        {
            var data = new double[2, n];
            for (int i = 0; i < n; i++) { data[0, i] = lambda0 + i; data[1, i] = flux(lambda0 + i); }
            Assert.True(new FileIO().SauveSpectreFits(file + Global.FITS, data));
        }

        /// <summary>
        /// The 1 × 1 array is only a starting value. ChargeSpectreFits hands back the loaded data
        /// through the ref parameter, with wavelengths in row 0 and flux in row 1.
        /// </summary>
        static double[,] ReadSpectrum(string file)
        {
            var s = new double[1, 1];
            Assert.True(File.Exists(file + Global.FITS), file + Global.FITS + " not written " + string.Join("\n", MainWindow.Messages));
            Assert.True(new FileIO().ChargeSpectreFits(file + Global.FITS, ref s));
            return s;
        }

        /// <summary>
        /// Parses a whitespace-separated table, one array per non-blank line, with numbers read in
        /// the current culture.
        /// </summary>
        static double[][] ReadDat(string file)
        {
            return File.ReadAllLines(file).Where(l => l.Trim().Length > 0)
                .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(double.Parse).ToArray()).ToArray();
        }

        // a SER video of n frames w x h in 16 bits (or fewer, in two bytes), pixel (x, y) of frame k given by f
        static void Ser(string name, int w, int h, int n, Func<int, int, int, int> f, int depth = 16)
        {
            // The header follows the SER layout, 178 bytes in all. It holds a 14-byte file ID and
            // three zero ints for the camera, colour and endianness fields. Then come width,
            // height, bit depth and frame count, 120 empty bytes of observer, instrument and
            // telescope text, and two zero timestamps.
            using (var b = new BinaryWriter(File.Create(name)))
            {
                b.Write(Encoding.ASCII.GetBytes("LUCAM-RECORDER"));
                b.Write(0); b.Write(0); b.Write(0); b.Write(w); b.Write(h); b.Write(depth); b.Write(n);
                b.Write(new byte[120]); b.Write(0L); b.Write(0L);
                // Frames follow from k = 1, each written row by row, with every pixel a
                // little-endian ushort even when depth is 12.
                for (int k = 1; k <= n; k++)
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++) b.Write((ushort)f(k, x, y));
            }
        }

        // Image 2: a dark of 30 s scaled to each 60 s image of the series before it is taken off.
        [Fact]
        public void SubtractDarkScaledByExposure()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // Images are 60 s with Level + 100k, and the dark is 30 s with 20 + i. Scaled by
                // 60 / 30 = 2, the dark at column 3 becomes 46.
                for (int k = 1; k <= 2; k++) Write(d + "img" + k, 6, 4, (i, j) => Level(i, j) + 100 * k, 60);
                Write(d + "dark", 6, 4, (i, j) => 20 + i, 30);
                w.Text("txtPath", d);
                w.Text("txt2DSoustraireNom1_bis", "img");
                w.Text("txt2DSoustraireNom2_bis", "dark");
                w.Text("txt2DSoustraireNom3_bis", "sub");
                w.Text("txt2DSoustraireNombre_bis", "2");
                w.Click("btn2DSoustraireGo_bis");
            }
            // sub2 at (3, 2): 1032 + 200 − 46 = 1186.
            Assert.Equal(Level(3, 2) + 200 - 2 * 23, Pixel(Read(d + "sub2"), 3, 2));
        }

        // Image 2: a series registered on one star: the second image's star is brought back onto the first's.
        [Fact]
        public void RegisterSeriesOnOneStar()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // A star of peak 5000 on a background of 100, at (20, 20) in r1 and at (23, 18) in
                // r2.
                Write(d + "r1", 40, 40, (i, j) => 100 + 5000 * Gauss(i, 20, 1.5) * Gauss(j, 20, 1.5));
                Write(d + "r2", 40, 40, (i, j) => 100 + 5000 * Gauss(i, 23, 1.5) * Gauss(j, 18, 1.5));
                w.Text("txtPath", d);
                w.Text("txt2DTranslationNom1", "r");
                // Counting the r series fills the number field, which is checked as 2 before the
                // job runs.
                w.Click("btn2DTranslationNb");
                Assert.Equal("2", w.Text("txt2DTranslationNombre"));
                w.Text("txt2DTranslationNom2", "g");
                w.Check("radio_UneEtoile");
                w.Text("txt2DTranslationX", "21");
                w.Text("txt2DTranslationY", "21");
                w.Text("txt2DTranslationW", "8");
                w.Click("btn2DTranslationGo");
            }
            // Row 1 of shift.lst is the second image's shift, −3 in x and +2 in y, the move that
            // takes (23, 18) onto (20, 20).
            var shift = ReadDat(d + "shift.lst");
            Assert.Equal(-3.0, shift[1][0], 1);
            Assert.Equal(2.0, shift[1][1], 1);
            IMAGE g = Read(d + "g2");
            // The brightest pixel of g2 is found by index and split into column index % 40 and row
            // index / 40, both expected at 20.
            int best = Enumerable.Range(0, g.pic.Length).OrderByDescending(k => g.pic[k]).First();
            Assert.Equal(20, best % 40);
            Assert.Equal(20, best / 40);
        }

        // Image 2: the sky gradient fitted off the pixels below the threshold and taken off; the star stays.
        [Fact]
        public void SubtractSkyMaskingTheStar()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // A plane 1000 + 5i + 3j plus a star of peak 20000 at (55, 40); a fit of order 1
                // can match the plane exactly.
                Write(d + "sky", 80, 60, (i, j) => 1000 + 5 * i + 3 * j + 20000 * Gauss(i, 55, 1.2) * Gauss(j, 40, 1.2));
                w.Text("txtPath", d);
                w.Text("txt2DSubskyNom1", "sky");
                w.Text("txt2DSubskyNom2", "flat");
                w.Text("txt2DSubskyOrdre", "1");
                w.Text("txt2DSubskySeuil", "200");
                w.Click("btn2DSubskyGo");
            }
            IMAGE p = Read(d + "flat");
            // Corners far from the star must come out near zero, and the star's peak must stay
            // near its 20000 above the plane.
            Assert.InRange(Pixel(p, 2, 2), -3, 3);
            Assert.InRange(Pixel(p, 77, 57), -3, 3);
            Assert.InRange(Pixel(p, 55, 40), 19990, 20010);
        }

        // Image 2: a plain sum of a series, then a sum with rejection that drops a hot pixel of one image.
        [Fact]
        public void SumSeriesPlainAndWithRejection()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // Three 8 × 6 images at Level, the second with 3000 added at (4, 3) as a hot
                // pixel.
                for (int k = 1; k <= 3; k++) Write(d + "s" + k, 8, 6, (i, j) => Level(i, j) + (k == 2 && i == 4 && j == 3 ? 3000 : 0));
                w.Text("txtPath", d);
                w.Text("txt2DSommeNom1", "s");
                w.Click("btn2DSommeNb");
                Assert.Equal("3", w.Text("txt2DSommeNombre"));
                w.Text("txt2DSommeNom2", "sum");
                w.Click("btn2DSommeGo");
                // Plain sum at (4, 3): 3 · 1043 + 3000 = 6129.
                Assert.Equal(3 * Level(4, 3) + 3000, Pixel(Read(d + "sum"), 4, 3));
                // The same series is summed again with rejection at threshold 1500 into clip,
                // under a different name so both results stay.
                w.Check("chk2DSommeRejection");
                w.Text("txt2DSommeSeuil", "1500");
                w.Text("txt2DSommeNom2", "clip");
                w.Click("btn2DSommeGo");
            }
            IMAGE c = Read(d + "clip");
            // Pixel (1, 1) has nothing to reject: 3 · 1011 = 3033.
            Assert.Equal(3 * Level(1, 1), Pixel(c, 1, 1));
            // At (4, 3) only an upper bound is checked: the value must be below 3 · 1043 + 1500 =
            // 4629, so the 3000 was not kept whole.
            Assert.True(Pixel(c, 4, 3) < 3 * Level(4, 3) + 1500);
            // The @-prefixed image is the rejection mask: 255 where a value was rejected, 0
            // elsewhere.
            IMAGE mask = Read(d + "@clip");
            Assert.Equal(255, Pixel(mask, 4, 3));
            Assert.Equal(0, Pixel(mask, 1, 1));
        }

        // Image 3: each image of a source folder cut to a window, written in the working folder with a journal.
        [Fact]
        public void CropEveryFileOfAFolder()
        {
            string src = MainWindow.NewFolder();
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // Two 10 × 8 images in the source folder; b is Level + 1, so its result can be
                // told apart from a's.
                Write(src + "a", 10, 8, (i, j) => Level(i, j));
                Write(src + "b", 10, 8, (i, j) => Level(i, j) + 1);
                w.Text("txtPath", d);
                // The source folder is given without its trailing separator.
                w.Text("txt2DSourcePath", src.TrimEnd(Path.DirectorySeparatorChar));
                // X from 3 to 6 and Y from 2 to 5 give 4 × 4 pixels, so the bounds are inclusive.
                w.Text("txtCropX12", "3"); w.Text("txtCropY12", "2");
                w.Text("txtCropX22", "6"); w.Text("txtCropY22", "5");
                w.Click("btn2DCropFiles");
            }
            IMAGE b = Read(d + "b");
            Assert.Equal(4, b.imax);
            Assert.Equal(4, b.jmax);
            // The first output pixel is source column 2, row 1, so the window coordinates count
            // from 1: Level(2, 1) + 1 = 1022.
            Assert.Equal(Level(2, 1) + 1, Pixel(b, 0, 0));
            Assert.True(File.Exists(d + "a" + Global.FITS));
            // Each source file keeps its name in the working folder, and a journal_crop.lst is
            // written beside them.
            Assert.True(File.Exists(d + "journal_crop.lst"));
        }

        // Spectra: a numbered series counted, then renumbered from the index given.
        [Fact]
        public void RenumberSpectraFromFirstIndex()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // Three spectra whose first flux equals their number k, rising 0.01 per Å.
                for (int k = 1; k <= 3; k++) Spectrum(d + "s" + k, 6500, 50, l => k + (l - 6500) * 0.01);
                w.Text("txtPath", d);
                w.Text("txtRenameSpectreIn", "s");
                w.Click("btnRenameSpectreGetNb");
                Assert.Equal("3", w.Text("txtRenameSpectreNb"));
                w.Text("txtRenameSpectreOut", "t");
                // With first index 2, only s2 and s3 are renumbered, to t1 and t2.
                w.Text("txtRenameFirstIndex", "2");
                w.Click("btnRenameSpectre");
            }
            var t1 = ReadSpectrum(d + "t1");
            Assert.Equal(6500.0, t1[0, 0], 3);
            Assert.Equal(2.0, t1[1, 0], 3);
            Assert.Equal(3.0, ReadSpectrum(d + "t2")[1, 0], 3);
            // 3 − 2 + 1 = 2 outputs, so there is no t3.
            Assert.False(File.Exists(d + "t3" + Global.FITS));
        }

        // Spectra: a spectrum mirrored about 6550 A puts its line at 6520 A onto 6580 A.
        [Fact]
        public void MirrorSpectrumAboutWavelength()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // 100 samples from 6500 to 6599 Å with an absorption line at 6520.
                Spectrum(d + "in", 6500, 100, l => 1 - 0.5 * Gauss(l, 6520, 2));
                w.Text("txtPath", d);
                w.Text("txtMiroirEntree", "in");
                w.Text("txtMiroirLambda", "6550");
                w.Text("txtMiroirSortie", "out");
                w.Click("btnMiroirGo");
            }
            var s = ReadSpectrum(d + "out");
            int n = s.GetLength(1);
            // Mirroring λ to 2 · 6550 − λ sends 6599 to 6501 and 6500 to 6600, and the output runs
            // in rising wavelength.
            Assert.Equal(6501.0, s[0, 0], 3);
            Assert.Equal(6600.0, s[0, n - 1], 3);
            int min = Enumerable.Range(0, n).OrderBy(i => s[1, i]).First();
            // The flux minimum sits at 2 · 6550 − 6520 = 6580.
            Assert.Equal(6580.0, s[0, min], 3);
        }

        // Spectra: a spectrum scaled to the flux density of a star of magnitude 0 at 5556 A.
        [Fact]
        public void FluxDensityFromMagnitude()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // A flat spectrum of 2, so the scaling factor alone decides the output value.
                Spectrum(d + "in", 5500, 100, l => 2.0);
                w.Text("txtPath", d);
                w.Text("txtFluxEntree", "in");
                w.Text("txtFluxMagnitude", "0");
                w.Text("txtFluxSortie", "out");
                w.Click("btnFluxGo");
            }
            var s = ReadSpectrum(d + "out");
            // Index 50 is 5550 Å. On a flat input every sample is scaled alike, and for magnitude
            // 0 the result must match 10^−8.449 to four decimals of the ratio.
            Assert.Equal(1.0, s[1, 50] / Math.Pow(10, -8.449), 4);
        }

        // Spectra: the profile of the binning zone given in the binning dialog, normalized to its maximum.
        [Fact]
        public void ExtractProfileOfBinningZone()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // Only rows 8 to 12 are lit, with a Gaussian of peak 1000 at column 30 on a level
                // of 100; all other rows are 0.
                Write(d + "raw", 50, 20, (i, j) => j >= 8 && j <= 12 ? 100 + 1000 * Gauss(i, 30, 2) : 0);
                w.Text("txtPath", d);
                // The binning zone comes from the binning dialog held by the window, set through
                // its BINY1 and HAUTEUR properties rather than a text box.
                var bin = w.Get<Binning>("frm_binning");
                bin.BINY1 = "11";
                bin.HAUTEUR = "4";
                w.Text("txtExtractProfilEntree", "raw");
                w.Text("txtExtractProfilDark", "");
                w.Text("txtExtractProfilOffset", "");
                w.Text("txtSlantAngle", "0");
                w.Text("txtExtractProfilSortie", "prof");
                w.Click("btnExtractProfil");
            }
            var p = ReadDat(d + "prof.dat");
            // There is one profile row per column of the 50-pixel-wide image.
            Assert.Equal(50, p.Length);
            Assert.Equal(1.0, p.Max(r => r[1]), 6);
            Assert.Equal(1.0, p[30][1], 6);
            // At column 5 the Gaussian is negligible, leaving 100 over the peak of 1100, about
            // 0.0909. Every lit row has the same shape, so the ratio holds whichever lit rows the
            // zone sums.
            Assert.Equal(100.0 / 1100, p[5][1], 3);
        }

        // Video: files dropped on the list copied into the working folder as a numbered series.
        [Fact]
        public void DroppedFilesBecomeANumberedSeries()
        {
            string src = MainWindow.NewFolder();
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                Write(src + "x", 5, 4, (i, j) => Level(i, j));
                Write(src + "y", 5, 4, (i, j) => Level(i, j) + 7);
                w.Text("txtPath", d);
                // Full paths are put straight into the list's Items, the state a drop would leave;
                // output numbers follow the list order.
                w.Get<ListBox>("listDropRename").Items.Add(src + "x" + Global.FITS);
                w.Get<ListBox>("listDropRename").Items.Add(src + "y" + Global.FITS);
                w.Text("txtRenameDrop", "n");
                w.Click("btnRenameDrop");
            }
            // Level(2, 3) = 1023 in n1 and 1030 in n2.
            Assert.Equal(Level(2, 3), Pixel(Read(d + "n1"), 2, 3));
            Assert.Equal(Level(2, 3) + 7, Pixel(Read(d + "n2"), 2, 3));
        }

        // Video, Maxim: a 16-bit series from the camera software counted, then rewritten as standard 32-bit FITS.
        [Fact]
        public void MaximSeriesToStandardFits()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                for (int k = 1; k <= 2; k++)
                {
                    // Two 5 × 4 images with 1000k + n at index n, written in 16 bits.
                    IMAGE p = new IMAGE { imax = 5, jmax = 4, pic = new int[20], date = "", sh = 4095 };
                    for (int n = 0; n < 20; n++) p.pic[n] = 1000 * k + n;
                    Assert.True(new FileIO().writeFits16(d + "m" + k + Global.FITS, p, Header(60), false));
                }
                w.Text("txtPath", d);
                w.Text("txtMaximIn", "m");
                w.Text("txtMaximOut", "std");
                w.Click("btnMaximGetNb");
                // The count button finds the two m files.
                Assert.Equal("2", w.Text("txtMaximNombre"));
                w.Click("btnMaximGo");
            }
            // Index 13 of std2 holds 2000 + 13, so the values survive conversion to 32 bits.
            Assert.Equal(2013, Read(d + "std2").pic[13]);
        }

        // Video, Data: the files dropped on the list rewritten as a numbered series of standard FITS.
        [Fact]
        public void DroppedDataFilesToStandardFits()
        {
            string src = MainWindow.NewFolder();
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                Write(src + "a", 5, 4, (i, j) => Level(i, j));
                w.Text("txtPath", d);
                // The same dropped-list path as above, but through the data list and its convert
                // button; one input gives data1.
                w.Get<ListBox>("listDataDrop").Items.Add(src + "a" + Global.FITS);
                w.Text("txtDataOut", "data");
                w.Click("btnMaximConvert");
            }
            Assert.Equal(Level(2, 3), Pixel(Read(d + "data1"), 2, 3));
        }

        // Video: each image of a numbered series cut to the window.
        [Fact]
        public void CropSeries()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // Two 10 × 8 images at Level + 100k.
                for (int k = 1; k <= 2; k++) Write(d + "v" + k, 10, 8, (i, j) => Level(i, j) + 100 * k);
                w.Text("txtPath", d);
                w.Text("txt2DCropNom3", "v");
                w.Text("txt2DCropNom4", "c");
                w.Text("txt2DCropNombre", "2");
                w.Text("txtCrop2X1", "3"); w.Text("txtCrop2Y1", "2");
                w.Text("txtCrop2X2", "6"); w.Text("txtCrop2Y2", "5");
                w.Click("btnCrop2Go");
            }
            IMAGE c = Read(d + "c2");
            Assert.Equal(4, c.imax);
            Assert.Equal(4, c.jmax);
            // The same inclusive, 1-based window as the folder crop: c2(0, 0) = Level(2, 1) + 200
            // = 1221.
            Assert.Equal(Level(2, 1) + 200, Pixel(c, 0, 0));
        }

        // Video: a line curved by the smile of radius 20 about row 11 comes out straight.
        [Fact]
        public void SmileCorrectionStraightensALine()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // Offset of the line at row j, with y counted from row 11, taken as j = 10. The
                // terms y²/40 + y⁴/64000 + 5y⁶/51200000 are the first three of R − √(R² − y²) for
                // R = 20. At j = 0, y = −10 gives 2.5 + 0.156 + 0.098 ≈ 2.75, putting the line
                // near column 17.25.
                Func<int, double> smile = j => { double y = j + 1 - 11; return y * y / 40.0 + Math.Pow(y, 4) / 8.0 / 8000.0 + 5 * Math.Pow(y, 6) / 16.0 / 3200000.0; };
                // Each row holds a Gaussian line of peak 5000 on a level of 100, centred at 20
                // minus the offset.
                Write(d + "sm1", 40, 21, (i, j) => 100 + 5000 * Gauss(i, 20 - smile(j), 1.5));
                w.Text("txtPath", d);
                w.Text("txtSmileIn", "sm");
                w.Text("txtSmileOut", "st");
                w.Text("txtSmileNumber", "1");
                w.Text("txtSmileY", "11");
                w.Text("txtSmileRadius", "20");
                w.Text("txtSlantAngle", "0");
                w.Click("btnSmileOk");
            }
            IMAGE p = Read(d + "st1");
            for (int j = 0; j < 21; j++)
            {
                double s = 0, sx = 0;
                // Centroid of columns 10 to 29 after removing the level of 100; every row must
                // land within 0.2 of column 20.
                for (int i = 10; i < 30; i++) { s += Pixel(p, i, j) - 100; sx += i * (Pixel(p, i, j) - 100.0); }
                Assert.True(Math.Abs(sx / s - 20) < 0.2, "row " + j + ": line at " + sx / s);
            }
        }

        // Video: each row of the image divided by the reference's mean over the columns X1-X2 (scaled to the coefficient).
        [Fact]
        public void TransversaliumFlattensRows()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                Write(d + "ref", 12, 6, (i, j) => 100 * (j + 1));
                // Reference rows are flat at 100(j + 1), and input rows are that times 1 + i.
                Write(d + "in", 12, 6, (i, j) => 100 * (j + 1) * (1 + i));
                w.Text("txtPath", d);
                w.Text("txtTransIn", "in");
                w.Text("txtTransRef", "ref");
                w.Text("txtTransOut", "out");
                w.Text("txtTransX1", "3");
                w.Text("txtTransX2", "8");
                w.Click("btnTransOk");
            }
            IMAGE p = Read(d + "out");
            // At column 4 the input is 500(j + 1) and the reference mean is 100(j + 1), a ratio of
            // 5 in every row. The expected 5000 is that ratio times 1000, with no coefficient
            // field set here.
            for (int j = 0; j < 6; j++) Assert.Equal(1000 * 5, Pixel(p, 4, j));
        }

        // Video: one frame of a SER video written as a FITS image, 12-bit videos as 16-bit ones.
        [Theory]
        [InlineData(16)]
        [InlineData(12)]
        public void SerFrameToFits(int depth)
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // Three 6 × 4 frames valued 100k + x + 10y, in 16 or 12 bits; every value is below
                // 4096, so it fits 12 bits.
                Ser(d + "video.ser", 6, 4, 3, (k, x, y) => k * 100 + x + 10 * y, depth);
                w.Text("txtPath", d);
                w.Text("txtSERFrameIn", "video");
                w.Text("txtSERFrameOut", "frame");
                w.Text("txtSERFrameN", "2");
                w.Click("btnSERFrameOK");
            }
            IMAGE p = Read(d + "frame");
            Assert.Equal(6, p.imax);
            Assert.Equal(4, p.jmax);
            var expected = Enumerable.Range(0, 24).Select(i => 200 + i % 6 + 10 * (i / 6)).OrderBy(v => v);
            // Frame 2 must give 200 + x + 10y. Values are compared sorted, so only the dimensions
            // and contents are checked, not the row or column order.
            Assert.Equal(expected, p.pic.OrderBy(v => v));
        }

        // Video: a scanned image stretched by the X and Y factors.
        [Fact]
        public void ScanGeometryScalesTheImage()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // A uniform 20 × 10 image at 1000.
                Write(d + "scan", 20, 10, (i, j) => 1000);
                w.Text("txtPath", d);
                w.Text("txtSERGeoIn", "scan");
                w.Text("txtSERGeoOut", "geo");
                w.Text("txtSERGeoX", "2");
                w.Text("txtSERGeoY", "1");
                w.Text("txtSERGeoSlant", "0");
                w.Click("btnSERGeoOK");
            }
            IMAGE p = Read(d + "geo");
            // X factor 2 doubles the width to 40, Y factor 1 keeps the 10 rows, and an inner pixel
            // stays near 1000.
            Assert.Equal(40, p.imax);
            Assert.Equal(10, p.jmax);
            Assert.InRange(Pixel(p, 20, 5), 990, 1010);
        }

        // Video: the quick scan takes, in each frame, the column DX beside the line (the darkest column), one frame per output column.
        [Fact]
        public void QuickSerScanBuildsTheSunImage()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // 50 frames of 8 × 6. Column 3 is 10, the darkest; column 4 beside it is 1500 +
                // 10k + y, and the other columns are 1000 + 10k + y.
                Ser(d + "sun.ser", 8, 6, 50, (k, x, y) => x == 3 ? 10 : 1000 + 10 * k + y + (x == 4 ? 500 : 0));
                w.Text("txtPath", d);
                w.Text("txtSERQuickEntree", "sun");
                w.Text("txtSERQuickSortie", "disk");
                w.Text("txtSERQuickDX", "1");
                w.Click("btnSERQuikOK");
            }
            IMAGE p = Read(d + "disk");
            Assert.Equal(50, p.imax);
            Assert.Equal(6, p.jmax);
            // With DX = 1, column 4 is taken, so output column k − 1 gets 1500 + 10k + y from
            // frame k. Over the 300 values, i % 50 + 1 = k and i / 50 = y; the comparison is
            // sorted, so placement is not checked.
            var expected = Enumerable.Range(0, 300).Select(i => 1500 + 10 * (i % 50 + 1) + i / 50).OrderBy(v => v);
            Assert.Equal(expected, p.pic.OrderBy(v => v));
        }

        // Files: a 32-bit image written again in 16 bits.
        [Fact]
        public void Image32To16Bits()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // Values run from 21000 to 21053, inside the signed 16-bit range.
                Write(d + "i32", 6, 4, (i, j) => 20000 + Level(i, j));
                w.Text("txtPath", d);
                w.Text("txtImage32bits", "i32");
                w.Text("txtImage16bits", "i16");
                w.Click("btnGo32To16");
            }
            int bitpix = 0, imax = 0, jmax = 0;
            // The header must now say BITPIX 16, and pixel (5, 3) must keep 20000 + 1053 = 21053.
            Assert.True(new FileIO().GetFitsHeaderInfo(d + "i16" + Global.FITS, ref bitpix, ref imax, ref jmax, 1));
            Assert.Equal(16, bitpix);
            Assert.Equal(20000 + Level(5, 3), Pixel(Read(d + "i16"), 5, 3));
        }

        // Spectra: a spectrum turned into radial velocities about H-alpha: a line at +100 km/s.
        [Fact]
        public void SpectrumToRadialVelocity()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // H-alpha moved by +100 km/s is 6562.8 · (1 + 100/299792.458) ≈ 6565.0 Å. The
                // spectrum covers 6530 to 6599 Å in 1 Å steps.
                double lc = 6562.8 * (1 + 100 / 299792.458);
                Spectrum(d + "in", 6530, 70, l => 1 - 0.5 * Gauss(l, lc, 1));
                w.Text("txtPath", d);
                w.Text("txtRVIn", "in");
                w.Text("txtRVOut", "rv");
                w.Text("txtRVLambda", "6562.8");
                w.Text("txtRVIncrement", "5");
                w.Click("btnRVGo");
            }
            var rv = ReadDat(d + "rv.dat");
            // The velocity grid passes through 0 exactly and steps by 5 km/s.
            Assert.Equal(0.0, rv.First(r => Math.Abs(r[0]) < 1)[0], 6);
            Assert.Equal(5.0, rv[1][0] - rv[0][0], 6);
            // Among rows with nonzero flux, the lowest flux is at +100 km/s, the line's own shift.
            Assert.Equal(100.0, rv.Where(r => r[1] != 0).OrderBy(r => r[1]).First()[0], 6);
        }

        // Animation: the list of spectra and dates turned into phases, sorted, with a wrap-around line at each end.
        [Fact]
        public void DatesToPhases()
        {
            string d = MainWindow.NewFolder();
            using (var w = new MainWindow())
            {
                // With JD0 2450000 and a 1-day period, the phases are 0.25 for a, 0 for b (three
                // whole periods) and 0.5 for c.
                File.WriteAllLines(d + "obs.lst", new[] { "a 2450000.25", "b 2450003", "c 2450000.5" });
                w.Text("txtPath", d);
                w.Text("txtAnimIn", "obs");
                w.Text("txtAnimOut2", "phase");
                w.Text("txt_JD0", "2450000");
                w.Text("txt_Periode", "1");
                w.Click("btnGoPhase");
            }
            // Sorted by phase this gives b 0, a 0.25, c 0.5. The last, c, is also written first at
            // 0.5 − 1 = −0.5, and the first, b, is written last at 0 + 1 = 1, with whole phases
            // printed without decimals.
            Assert.Equal(new[] { "c -0.5", "b 0", "a 0.25", "c 0.5", "b 1" }, File.ReadAllLines(d + "phase.lst"));
        }
    }
}
