using System;
using System.IO;
using Xunit;

namespace dalsavan.Tests
{
    // Jobs each checked on its own small input: fill corners, merge tail, PSF background, animation limits.
    public class SmallInputTests : IClassFixture<CommandSession>
    {
        readonly CommandSession s;
        public SmallInputTests(CommandSession session) { s = session; }

        // fill x1 y1 x2 y2 (1-based, inclusive): (10, 3) is in the box
        [Fact]
        public void FillTakesTheCornersInOrder()
        {
            s.RunClean("fill img o_fill2 2 3 10 8 777");
            // Read back at (9, 2), one less on each axis than the 1-based (10, 3) above. This
            // pixel lies inside the box only if the corners are taken as given.
            Assert.Equal(777, CommandSession.Pixel(s.F("o_fill2"), 9, 2));
        }

        // level 100 merged with level 200: the second spectrum is brought to level 100 beyond the overlap too
        [Fact]
        public void MergeScalesTheTail()
        {
            s.RunClean("l_fill o_m1 5000 6000 1 100");
            s.RunClean("l_fill o_m2 5800 7000 1 200");
            s.RunClean("l_merge o_m1 o_m2 o_m3");
            var data = new double[1, 1];
            Assert.True(new FileIO().ChargeSpectreFits(s.F("o_m3"), ref data));
            // A last wavelength past 6900 shows the output runs on to the end of o_m2 (7000), not
            // just to the end of the overlap (5800..6000).
            Assert.True(data[0, data.GetLength(1) - 1] > 6900);
            Assert.Equal(100, data[1, data.GetLength(1) - 1], 3);
        }

        // a star on a background of 500 in a 20 x 40 box (Compute PSF): the background shown is 500
        [Fact]
        public void PsfBackgroundInAnOblongBox()
        {
            // The star peaks 5000 above a flat 500, centred at (30, 30). The box x 21..40, y
            // 11..50 holds that centre and is 20 columns by 40 rows.
            CommandSession.Image(s.Dir + "psf", 64, 64, (i, j) => 500 + (int)(5000 * Math.Exp(-((i - 30) * (i - 30) + (j - 30) * (j - 30)) / 4.0)));
            s.W.Text("txtLoadName", "psf");
            s.W.Click("btnLoad");   // the box drawn on the image, 20 x 40:
            s.W.Set("m_rec_x1", 21); s.W.Set("m_rec_x2", 40); s.W.Set("m_rec_y1", 11); s.W.Set("m_rec_y2", 50);
            s.W.Click("btnComputePSF");
            // The fifth line of @psf.txt holds the background as "name = value". Only the text
            // after the first '=' is parsed, with the current culture.
            string fond = File.ReadAllLines(s.Dir + "@psf.txt")[4];
            Assert.InRange(double.Parse(fond.Substring(fond.IndexOf('=') + 1)), 495, 505);
        }

        // Go Animation on FITS spectra 6450..6650 with lambda 6400..6700: the program's message, not an exception
        [Fact]
        public void AnimationLimitsOutsideTheSpectra()
        {
            var w = s.W;
            w.Check("radioAnimFits");
            w.Text("txtAnimInSpectres", "s"); w.Text("txtAnimNombre", "3"); w.Text("txtAnimNomInterpol", "anim");
            w.Text("txtAnimX1", "6400"); w.Text("txtAnimX2", "6700"); w.Text("txtAnimLambdaPas", "1");
            w.Text("txtAnimJD1", "2458849"); w.Text("txtAnimJD2", "2458850"); w.Text("txtAnimJdPas", "0.5");
            // Emptied first so only messages raised by this click are searched.
            MainWindow.Messages.Clear();
            w.Click("btnGoAnimation");
            Assert.Contains(MainWindow.Messages, m => m.Contains("(lambda1, lambda2)"));
        }
    }
}
