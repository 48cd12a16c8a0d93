/*
 * Each test fills the main window's fields by name, ticks options and clicks buttons, then checks
 * the files or output box the job leaves behind. Write and Read save and load 32-bit FITS images
 * through FileIO with one shared header, and Level gives every pixel its own value so that
 * subtraction and cropping can be traced to a single pixel. Image tests make a fresh folder with
 * MainWindow.NewFolder, write their inputs there and point txtPath at it before clicking. Output
 * files are read only after the window is disposed at the end of its using block.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    // The main window's jobs that had no handler or an empty one: fields filled, button clicked, result file checked.
    public class JobTests
    {
        /// <summary>
        /// Shared by every Write: binning 1 and every text keyword set to an empty string rather
        /// than left null.
        /// </summary>
        static readonly FITS_2D header = new FITS_2D
        {
            bin1 = 1, bin2 = 1, date_obs = "", date_end = "", objname = "", observer = "", telescop = "", swcreate = "",
            sitename = "", sitelong = "", sitelat = "", siteelev = "", comment1 = "", comment2 = ""
        };

        static void Write(string file, int imax, int jmax, Func<int, int, int> f)
        {
            IMAGE p = new IMAGE();
            // Pixels are stored row by row, index j * imax + i with i the column; in a 6 x 4
            // image, pixel (3, 2) is index 15.
            p.imax = imax; p.jmax = jmax; p.pic = new int[imax * jmax];
            for (int j = 0; j < jmax; j++)
                for (int i = 0; i < imax; i++)
                    p.pic[j * imax + i] = f(i, j);
            // Names are passed without extension; Global.FITS is added here and again in Read, so
            // both must use the same base name.
            Assert.True(new FileIO().writeFits32(file + Global.FITS, p, header));
        }

        static IMAGE Read(string file)
        {
            Assert.True(File.Exists(file + Global.FITS), file + Global.FITS + " not written");
            IMAGE p = new IMAGE();
            p.sh = 4095;
            FITS_2D h = new FITS_2D();
            Assert.True(new FileIO().LoadImage(file + Global.FITS, ref p, ref h));
            return p;
        }

        /// <summary>
        /// Same row-major indexing as Write, so a value written at (i, j) is read back at (i, j).
        /// </summary>
        static int Pixel(IMAGE p, int i, int j) => p.pic[j * p.imax + i];

        /// <summary>
        /// Every pixel differs, for example Level(3, 2) = 1000 + 30 + 2 = 1032, which shows where a
        /// cropped or shifted pixel came from.
        /// </summary>
        static int Level(int i, int j) => 1000 + 10 * i + j;

        // Image 2: an image taken off each image of a series, then a constant added to one image.
        [Fact]
        public void SubtractFromSeriesThenAddConstant()
        {
            string d = MainWindow.NewFolder();
            // img1 and img2 are Level plus 100 and plus 200, and the dark rises with the column
            // only.
            for (int k = 1; k <= 2; k++) Write(d + "img" + k, 6, 4, (i, j) => Level(i, j) + 100 * k);
            Write(d + "dark", 6, 4, (i, j) => 50 + i);
            using (var w = new MainWindow())
            {
                w.Text("txtPath", d);
                w.Text("txt2DSoustraireNom1", "img");
                // The series is counted from the prefix "img", which finds img1 and img2.
                w.Click("btn2DSoustraireGetNb");
                Assert.Equal("2", w.Text("txt2DSoustraireNombre"));
                w.Text("txt2DSoustraireNom2", "dark");
                w.Text("txt2DSoustraireNom3", "sub");
                w.Click("btn2DSoustraireGo");
                // The subtraction writes a numbered series from "sub", so sub2 is the second image
                // minus the dark, which the offset then reads.
                w.Text("txt2DOffsetNom1", "sub2");
                w.Text("txt2DOffsetConstante", "7");
                w.Text("txt2DOffsetNom2", "off");
                w.Click("btn2DOffsetGo");
            }
            IMAGE s = Read(d + "sub2");
            // At (3, 2): img2 is 1032 + 200 = 1232 and the dark is 50 + 3 = 53, giving 1179; the
            // offset file adds 7, giving 1186.
            Assert.Equal(Level(3, 2) + 200 - 53, Pixel(s, 3, 2));
            Assert.Equal(Level(3, 2) + 200 - 53 + 7, Pixel(Read(d + "off"), 3, 2));
        }

        // Image 2: an empty constant gives the program's message in the output box and no file.
        [Fact]
        public void OffsetWithoutConstantSaysSo()
        {
            string d = MainWindow.NewFolder();
            Write(d + "a", 4, 3, Level);
            using (var w = new MainWindow())
            {
                // French is selected so that the message matched below is the French one.
                w.Check("radioFrancais");
                w.Text("txtPath", d);
                w.Text("txt2DOffsetNom1", "a");
                w.Text("txt2DOffsetConstante", "");
                w.Text("txt2DOffsetNom2", "b");
                w.Text("txt2DOut", "");
                w.Click("btn2DOffsetGo");
                Assert.Contains("Constante invalide.", w.Text("txt2DOut"));
            }
            // An invalid constant must stop the job before any output file is written.
            Assert.False(File.Exists(d + "b" + Global.FITS));
        }

        // Image 3: a window cut out of an image keeps the pixels of the zone.
        [Fact]
        public void CropWindow()
        {
            string d = MainWindow.NewFolder();
            Write(d + "big", 10, 8, Level);
            using (var w = new MainWindow())
            {
                w.Text("txtPath", d);
                w.Text("txt2DCropNom1", "big");
                w.Text("txt2DCropNom2", "small");
                // Corners 3,2 and 6,5 are inclusive, giving a 4 x 4 window; the first pixel equals
                // Level(2, 1), so the fields count from 1 while the array counts from 0.
                w.Text("txt2DCropX1", "3");
                w.Text("txt2DCropY1", "2");
                w.Text("txt2DCropX2", "6");
                w.Text("txt2DCropY2", "5");
                w.Click("btn2DCropGo");
            }
            IMAGE p = Read(d + "small");
            Assert.Equal(4, p.imax);
            Assert.Equal(4, p.jmax);
            Assert.Equal(Level(2, 1), Pixel(p, 0, 0));
        }

        // Spectra: a numbered series of .dat spectra counted, then converted to FITS.
        [Fact]
        public void ConvertDatSeriesToFits()
        {
            string d = MainWindow.NewFolder();
            for (int k = 1; k <= 3; k++)
            {
                var data = new double[2, 50];
                // Wavelengths run 6500 to 6549 and the flux is k + 0.01 i, so the first point of
                // spectrum k has flux k.
                for (int i = 0; i < 50; i++) { data[0, i] = 6500 + i; data[1, i] = k + i * 0.01; }
                new FileIO().SauveSpectre(d + "s" + k + ".dat", data);
            }
            using (var w = new MainWindow())
            {
                w.Text("txtPath", d);
                w.Check("radioDatToFits");
                w.Text("txtConvertFormatIn", "s");
                // Clicking this control counts s1 to s3 in the folder and fills the number field.
                w.Click("txtConvertFormatGetNb");
                Assert.Equal("3", w.Text("txtConvertFormatNb"));
                w.Text("txtConvertFormatOut", "f");
                w.Click("btnConvertFormatGo");
            }
            var s = new double[1, 1];
            Assert.True(File.Exists(d + "f3" + Global.FITS));
            // The last converted spectrum keeps its first wavelength, 6500, and its first flux, 3.
            Assert.True(new FileIO().ChargeSpectreFits(d + "f3" + Global.FITS, ref s));
            Assert.Equal(6500.0, s[0, 0], 3);
            Assert.Equal(3.0, s[1, 0], 3);
        }

        // Shift of a .dat spectrum in angstroms: a line at 6563 moves to 6565.
        [Fact]
        public void ShiftSpectrumInAngstroms()
        {
            string d = MainWindow.NewFolder();
            var data = new double[2, 200];
            // An absorption line of depth 0.5 centred at 6563 A, a Gaussian with exp(-d^2 / 8), so
            // its minimum is a single clear sample.
            for (int i = 0; i < 200; i++) { data[0, i] = 6500 + i; data[1, i] = 1.0 - 0.5 * Math.Exp(-Math.Pow(6500 + i - 6563, 2) / 8.0); }
            new FileIO().SauveSpectre(d + "in.dat", data);
            using (var w = new MainWindow())
            {
                w.Text("txtPath", d);
                w.Text("txtShiftIn", "in");
                w.Text("txtShiftOut", "out");
                w.Check("radioShift_angstroms");
                // With the angstrom option ticked, this field holds the shift in angstroms rather
                // than a velocity.
                w.Text("txtShiftVitesse", "2");
                w.Click("btnShiftGo");
            }
            var rows = File.ReadAllLines(d + "out.dat").Where(l => l.Trim().Length > 0)
                .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(double.Parse).ToArray()).ToArray();
            // The wavelength of the lowest flux is the line's centre; precision 0 compares after
            // rounding to a whole number.
            double lmin = rows.OrderBy(r => r[1]).First()[0];
            Assert.Equal(6565.0, lmin, 0);
        }

        // Heliocentric correction of a date and a star's position, written in the output box.
        [Fact]
        public void HeliocentricCorrection()
        {
            using (var w = new MainWindow())
            {
                w.Check("radioAnglais");
                w.Text("txtHelioJour", "15"); w.Text("txtHelioMois", "3"); w.Text("txtHelioAnnee", "2020");
                w.Text("txtHelioHeure", "5"); w.Text("txtHelioMinute", "30"); w.Text("txtHelioSeconde", "0");
                w.Text("txtHelioDeg", "45"); w.Text("txtHelioMin", "0"); w.Text("txtHelioSec", "0");
                w.Text("txtOut101", "");
                w.Click("btnHelioGo");
                string s = w.Text("txtOut101");
                // Only the leading "-2" of the correction is checked, while the Julian date must
                // match to five decimals.
                Assert.Contains("Heliocentric correction = -2", s);
                Assert.Contains("JD = 2458923.50000", s);
            }
        }

        // J2000 positions of Vega and Mintaka (declination -0 deg 17') precessed to 1950.0 and 2050.0; expected values
        // from the IAU 1976 rotation matrices R3(-z) R2(theta) R3(-zeta) (IAU 2006 agrees within 0.15").
        [Fact]
        public void Precession()
        {
            using (var w = new MainWindow())
            {
                // Before any input, the equinox field already shows this value.
                Assert.Equal("2000.0", w.Text("txtPrecAnnee"));   // the equinox field's first value
                w.Check("radioAnglais");
                w.Text("txtOut101", "");
                // Each entry is RA hours, minutes, seconds, Dec degrees, minutes, seconds and the
                // target epoch; Mintaka's sign sits on "-0" because a degree of zero cannot carry
                // it as a number, and the last entry's epoch "x" must be rejected.
                foreach (var c in new[] { "18 36 56.33635 38 47 1.2802 1950.0", "18 36 56.33635 38 47 1.2802 2050.0",
                    "5 32 0.40009 -0 17 56.7424 1950.0", "5 32 0.40009 -0 17 56.7424 2050.0", "5 32 0.40009 -0 17 56.7424 x" })
                {
                    var f = c.Split(' ');
                    w.Text("txtPrecHeure", f[0]); w.Text("txtPrecMinute", f[1]); w.Text("txtPrecSeconde", f[2]);
                    w.Text("txtPrecDeg", f[3]); w.Text("txtPrecMin", f[4]); w.Text("txtPrecSec", f[5]); w.Text("txtPrecAnnee", f[6]);
                    w.Click("btnPrecGo");
                }
                // Each click appends one line to the output box, emptied beforehand, and the
                // rejected entry gives the English message because English was ticked.
                Assert.Equal("Precession J2000 -> 1950.0: RA = 18h 35m 15.60s   Dec = +38d 44' 24.1\"\r\n"
                    + "Precession J2000 -> 2050.0: RA = 18h 38m 37.11s   Dec = +38d 49' 45.7\"\r\n"
                    + "Precession J2000 -> 1950.0: RA = 5h 29m 27.04s   Dec = -0d 20' 04.4\"\r\n"
                    + "Precession J2000 -> 2050.0: RA = 5h 34m 33.84s   Dec = -0d 16' 00.2\"\r\n"
                    + "Invalid date or coordinates.\r\n", w.Text("txtOut101"));
            }
        }
    }
}
