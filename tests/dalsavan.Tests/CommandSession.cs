using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    // The main window with a working folder of small images and spectra made for the command box.
    // A line is typed into txtCommande and Enter is sent (txtCommande_KeyPress), as the user does.
    // The message boxes that open meanwhile are closed by MainWindow's closer; their texts are in Dialogs.
    public sealed class CommandSession : IDisposable
    {
        public readonly MainWindow W;
        public readonly string Dir;
        /// <summary>
        /// The static MainWindow.Messages, shared by every session. Run clears it before each line.
        /// </summary>
        public List<string> Dialogs { get { return MainWindow.Messages; } }

        public static readonly FITS_2D Header = new FITS_2D
        {
            bitpix = 32, naxis = 2, bscale = 1, bin1 = 1, bin2 = 1, date_obs = "2020-01-01T00:00:00", date_end = "", exptime = 10,
            objname = "test", observer = "", telescop = "", swcreate = "", sitename = "", sitelong = "", sitelat = "", siteelev = "",
            comment1 = "", comment2 = ""
        };

        public CommandSession()
        {
            W = new MainWindow();   // first: it sets the file type (Global.FITS) from the settings
            Dir = MainWindow.NewFolder();
            MakeData(Dir);
            // Dir ends with '/' so that F can append names to it. The path box gets it without the
            // slash.
            W.Text("txtPath", Dir.TrimEnd('/'));
            var disp = W.Get<Dispersion>("frm_dispersion");   // the polynomial typed in the calibration window
            disp.A0 = 6500; disp.A1 = 1;
        }

        // types the line, sends Enter; returns what the output box shows
        public string Run(string line)
        {
            MainWindow.NewFolder();   // the message box closer on this thread (the test's thread may not be the fixture's)
            // Cleared first so Dialogs holds only this line's messages.
            Dialogs.Clear();
            TextBox box = W.Get<TextBox>("txtOutInfo21");
            box.Text = "";
            W.Text("txtCommande", line);
            // (char)13 is the carriage return that Enter sends.
            W.Call("txtCommande_KeyPress", W.Get<TextBox>("txtCommande"), new KeyPressEventArgs((char)13));
            // Lets queued window messages run before the output box is read.
            Application.DoEvents();
            return box.Text;
        }

        // runs a line that must go through without any message box
        public string RunClean(string line)
        {
            string o = Run(line);
            // The dialog texts are joined into the failure message.
            Assert.True(Dialogs.Count == 0, line + ": " + string.Join(" / ", Dialogs));
            Assert.DoesNotContain("Invalid parameter", o);
            return o;
        }

        /// <summary>
        /// Global.FITS is only known once MainWindow is built.
        /// </summary>
        public string F(string name) { return Dir + name + Global.FITS; }

        public static void Image(string file, int imax, int jmax, Func<int, int, int> f)
        {
            // pic is row-major: index j * imax + i, as Pixel reads it.
            IMAGE p = new IMAGE { imax = imax, jmax = jmax, pic = new int[imax * jmax] };
            for (int j = 0; j < jmax; j++)
                for (int i = 0; i < imax; i++)
                    p.pic[j * imax + i] = f(i, j);
            Assert.True(new FileIO().writeFits32(file + Global.FITS, p, Header));
        }

        public static IMAGE Read(string file)
        {
            IMAGE p = new IMAGE { sh = 4095 };
            FITS_2D h = new FITS_2D();
            Assert.True(new FileIO().LoadImage(file, ref p, ref h), file);
            return p;
        }

        public static int Pixel(string file, int i, int j)
        {
            IMAGE p = Read(file);
            return p.pic[j * p.imax + i];
        }

        // spectrum from l0, 0.5 A a sample, 401 samples: slight slope, lines at 6500 and 6563 (+ shift); .dat and BeSS FITS
        public static void Spectrum(string file, double shift, double l0 = 6450)
        {
            // 401 samples from 6450 at 0.5 each reach 6450 + 0.5 * 400 = 6650.
            float[] data = new float[401];
            using (StreamWriter sw = new StreamWriter(file + ".dat"))
                for (int i = 0; i < data.Length; i++)
                {
                    double l = l0 + 0.5 * i;
                    double a = l - 6563 - shift, b = l - 6500 - shift;
                    // Continuum 1 with a slope of 0.0005 per A around 6550. A dip of 0.6 at 6563
                    // (sigma 2 A) and one of 0.3 at 6500 (sigma 1 A).
                    double v = 1.0 + 0.0005 * (l - 6550) - 0.6 * Math.Exp(-a * a / 8.0) - 0.3 * Math.Exp(-b * b / 2.0);
                    data[i] = (float)v;
                    // Invariant culture writes a decimal point whatever the locale.
                    sw.WriteLine(l.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture) + " " + v.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            FITS h = new FITS
            {
                crval1 = l0, cdelt1 = 0.5, crpix1 = 1, objname = "test", date_obs = "2020-01-01T00:00:00", exptime = 10,
                cunit1 = "Angstrom", ctype1 = "Wavelength", bunit = "ADU", btype = "Intensity", jd_obs = 2458849.5, jd_mid = 2458849.5
            };
            // Going through one object means SetValue changes the very copy that is written, even
            // if FITS is a value type. Every string field left null becomes "".
            object bx = h;
            foreach (FieldInfo fi in typeof(FITS).GetFields())
                if (fi.FieldType == typeof(string) && fi.GetValue(bx) == null) fi.SetValue(bx, "");
            // writeFits_Bess returns 0 on success.
            Assert.Equal(0, new FileIO().writeFits_Bess(file + Global.FITS, data, (FITS)bx));
        }

        // image: background 100 + i + 2j, a spectrum trace along row 24 with a line at x = 40, a star at (15, 10)
        public static int Img(int i, int j)
        {
            double v = 100 + i + 2 * j;
            v += 2000 * Math.Exp(-((j - 24) * (j - 24)) / 8.0) * (1 - 0.8 * Math.Exp(-((i - 40) * (i - 40)) / 6.0));
            v += 5000 * Math.Exp(-((i - 15) * (i - 15) + (j - 10) * (j - 10)) / 4.0);
            // The cast truncates toward zero.
            return (int)v;
        }

        /// <summary>
        /// Radius 15 (r² &lt; 225) centred on (32, 32): 3100 inside, 100 outside.
        /// </summary>
        static int Disk(int i, int j) { return (i - 32) * (i - 32) + (j - 32) * (j - 32) < 225 ? 3100 : 100; }

        static void MakeData(string d)
        {
            Image(d + "img", 64, 48, Img);
            Image(d + "im2", 64, 48, (i, j) => 10 + i);
            Image(d + "big", 64, 240, (i, j) => Img(i, j % 48));
            for (int k = 1; k <= 3; k++)
            {
                int kk = k;
                Image(d + "i" + k, 64, 48, (i, j) => Img(i, j) + 10 * kk);
                Image(d + "i00" + k, 64, 48, (i, j) => Img(i, j) + 10 * kk);
                // sun1..sun3 move the disk k pixels along i. The spectra s1..s3 shift their lines
                // by 0.3 * k A.
                Image(d + "sun" + k, 64, 64, (i, j) => Disk(i - kk, j));
                Spectrum(d + "s" + k, 0.3 * k);
            }
            Image(d + "sun", 64, 64, Disk);
            Spectrum(d + "sp", 0);
            Spectrum(d + "sp2", 1);
            // sp3 covers 6600..6800, overlapping sp over 6600..6650.
            Spectrum(d + "sp3", 0, 6600);
            foreach (string n in new[] { "il", "ir", "ilp", "irp" }) Spectrum(d + n, 0);
            File.WriteAllText(d + "shift.lst", "0 0\n0.5 0.5\n1 1\n");
            const string mask = "6562.5 6563.5 1\n6499.8 6500.2 0.5\n";
            Directory.CreateDirectory(d + "calib");   // the darks and offsets of cmos_full are taken there
            Image(d + "calib/off", 64, 48, (i, j) => 100);
            Image(d + "calib/dark", 64, 48, (i, j) => 110);
            File.WriteAllText(d + "calib/mask_G2_1.lst", mask);
            File.WriteAllText(d + "masque_fpi.lst", mask);
            for (int o = 26; o <= 40; o++)
            {
                Spectrum(d + "ord" + o, 0);
                File.WriteAllText(d + "calib/mask_G2_" + o + ".lst", mask);
            }
            Directory.CreateDirectory(d + "src");
            Image(d + "src/a", 64, 48, Img);
            Image(d + "src/b", 64, 48, Img);
        }

        public void Dispose()
        {
            W.Dispose();
        }
    }
}
