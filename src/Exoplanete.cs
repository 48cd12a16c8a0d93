/*
 * Measures radial velocities from spectra, and their periodic variation from date/velocity tables,
 * writing each stage to text files under the given path and logging to a TextBox. ComputeRV shifts
 * two FITS spectra with ShiftSpectral, trims them to a shared range, resamples both to a constant
 * velocity step and passes them to ComputeCorrel to correlate, plot and fit. The appel_correl_CCF
 * methods pad a spectrum with padd_CCF, sum its flux in Doppler-shifted mask windows with
 * correl_CCF, and fit the dip with RV_CCF and Fit_CCF. ComputePeriod, ComputePhase and
 * ComputeEphemeride fit, fold or tabulate a sinusoid. Methods share no state; arrays travel by
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace dalsavan
{
    /// <summary>
    /// Has no fields, so calls are independent of each other; each method creates its own FileIO,
    /// MathUtil, MathLib or Processing objects and reports problems with message boxes or the log
    /// box.
    /// </summary>
    class Exoplanete
    {
        public Boolean ComputeRV(string path, string spectre, string reference,
                                    double largeur_ccf, double step_ccf, double Vh1,
                                    double Vh2,
                                    ref double rv, ref double rv2,
                                    TextBox txtOut, Graphics g, int w, int h)
        {
            Int32 i;
            double dl;
            // Placeholders handed by ref to ChargeSpectreFits; below they are read as [0, i]
            // wavelength and [1, i] flux.
            double[,] spectre1 = new double[1, 1]; ;
            double[,] spectre2 = new double[1, 1]; ;

            FileIO F = new FileIO();
            Processing P = new Processing();

            // centre is a zero margin; lar and hau are one less than the picture size, so the
            // frame rectangle, whose far edge lands at centre + lar, stays inside the w by h area.
            Int32 centre = 0;
            int lar = w - 2 * centre - 1;
            int hau = h - 2 * centre - 1;

            // Utilisé pour dessiner dans le picturebox
            Pen crayon = new Pen(Color.Blue);
            // Clearing first means a run that stops early leaves only the empty frame on screen,
            // not the previous plot.
            g.Clear(Color.White);
            g.DrawRectangle(crayon, centre, centre, lar, hau);

            // Chargement du spectre référence (le premier)
            string ifits = path + spectre + Global.FITS;
            // A missing file is reported in French or English according to Global.LANGUE and ends
            // the method with false.
            if (!File.Exists(ifits))
            {
                // message d'erreur
                if (Global.LANGUE == "FR")
                    System.Windows.Forms.MessageBox.Show("Profil " + ifits + " non trouvée.",
                                                        Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    System.Windows.Forms.MessageBox.Show("File " + ifits + " not found.",
                                                        Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // A loader failure returns false without a message at this level.
            if (!F.ChargeSpectreFits(ifits, ref spectre1))
                return false;
            // length1 is taken here and bounds the sentinel scans over both spectre1 and out1
            // below.
            Int32 length1 = spectre1.GetLength(1);

            // ShiftSpectral rewrites the flux row in place and writes -32000 where it cannot
            // re-interpolate, which is the sentinel the trimming loops look for; Vh1 acts as a
            // velocity, since ShiftSpectral divides it by a per-pixel velocity step.
            if (!ShiftSpectral(spectre1, Vh1))
                return false;

            // Chargement du spectre cible
            ifits = path + reference + Global.FITS;
            if (!File.Exists(ifits))
            {
                // message d'erreur
                if (Global.LANGUE == "FR")
                    System.Windows.Forms.MessageBox.Show("Profil " + ifits + " non trouvée.",
                                                        Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    System.Windows.Forms.MessageBox.Show("File " + ifits + " not found.",
                                                        Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (!F.ChargeSpectreFits(ifits, ref spectre2))
                return false;

            if (!ShiftSpectral(spectre2, Vh2))
                return false;

            // Calcul de la base commune
            double[,] out1 = new double[1, 1];
            // The loops below read out1 at the same indices as spectre1 and compare their
            // wavelength rows, so they rely on out1 having at least spectre1's length in the same
            // [row, index] layout.
            P.SameBase2(spectre1, spectre2, ref out1 ,true);

            // Decoupage eventuel des parties commune
            Int32 length = spectre1.GetLength(1);
            int deb = 0;
            // Skips leading -32000 points; the second test stops deb at the last index, so an
            // all-sentinel spectrum cannot run past the array.
            while (spectre1[1, deb] == -32000.0 && deb < length1 - 1)
                deb++;
            int fin = deb;

            Int32 longueurValide = 0;
            // Counts the contiguous run of valid flux from deb; the run ends at the first sentinel
            // or before the last index, which is never counted. With flux [-32000, -32000, a, b,
            // c], deb is 2 and the count is 2 (a and b).
            while (spectre1[1, fin] != -32000 && fin < length1 - 1)
            {
                fin++;
                longueurValide++;
            }

            // temp holds only the valid run of the first spectrum; just its first and last
            // wavelengths are used, to bound the overlap.
            double[,] temp = new double[2, longueurValide];
            int longtemp = longueurValide;

            for (i = 0; i < longueurValide; i++)
            {
                temp[0, i] = spectre1[0, i + deb];
                temp[1, i] = spectre1[1, i + deb];
            }

            // Same scan over the second spectrum after SameBase2, still bounded by length1.
            deb = 0;
            fin = 0;
            while (out1[1, deb] == -32000.0 && deb < length1 - 1)
                deb++;
            fin = deb;

            longueurValide = 0;
            while (out1[1, fin] != -32000 && fin < length1 - 1)
            {
                fin++;
                longueurValide++;
            }

            // out2 is the valid run of the second spectrum, again needed only for its end
            // wavelengths.
            double[,] out2 = new double[2, longueurValide];
            int longout = longueurValide;

            for (i = 0; i < longueurValide; i++)
            {
                out2[0, i] = out1[0, i + deb];
                out2[1, i] = out1[1, i + deb];
            }

            // debutTemp and finTemp become the overlap of the two valid ranges, the later start
            // and the earlier end: temp spanning 6500 to 6600 and out2 6502 to 6610 give 6502 to
            // 6600. Both valid runs must be non-empty, or these index reads throw, and this method
            // has no catch of its own.
            double debutTemp = 0.0, finTemp = 0.0;

            if (temp[0, 0] < out2[0, 0])
                debutTemp = out2[0, 0];
            else
                debutTemp = temp[0, 0];

            if (temp[0, longtemp - 1] > out2[0, longout - 1])
                finTemp = out2[0, longout - 1];
            else
                finTemp = temp[0, longtemp - 1];

            // A fixed margin of 10 samples is dropped at each end of the overlap, after the first
            // sample inside it and before the last.
            int debutTemp_ = 10; // on saute le début ...
            int startpt = 0;
            // Finds the first index where both wavelength rows are strictly past debutTemp; if
            // none is found startpt stays 0 and only the margin is added.
            for (i = 0; i < length; i++)
            {
                if (spectre1[0, i] > debutTemp && out1[0, i] > debutTemp)
                {
                    startpt = i;
                    break;
                }
            }
            startpt += debutTemp_;
            int taillenew = 0;
            // Counts, from startpt on, the samples whose two wavelengths are both below finTemp,
            // then removes the end margin. Example: a first match at 40 gives startpt 50; 900
            // qualifying samples from there leave taillenew 890, copied from indices 50 to 939.
            // taillenew must be positive for the arrays, the reads at taillenew - 1 and the spline
            // calls below.
            for (i = startpt; i < length; i++)
            {
                if (spectre1[0, i] < finTemp && out1[0, i] < finTemp)
                    taillenew++;
            }
            taillenew -= debutTemp_; // on saute la fin ...

            double[,] nonCorrige = new double[2, taillenew];
            double[,] ccf = new double[2, taillenew];

            // Copies the window from both spectra at the same indices, the first spectrum into
            // nonCorrige and the second into ccf; from here on both have length taillenew.
            Int32 k = 0;
            int j = startpt;
            while (j < taillenew + startpt)
            {
                nonCorrige[0, k] = spectre1[0, j];
                nonCorrige[1, k] = spectre1[1, j];
                ccf[0, k] = out1[0, j];
                ccf[1, k] = out1[1, j];
                j++;
                k++;
            }

            // Test des spectres avant CCF
            FileIO FF = new FileIO();
            // SauveSpectre writes from FileIO.spectre in [row, 0 = x / 1 = y] layout, transposed
            // from the [2, n] arrays above, and is told how many rows to write.
            FF.spectre = new double[taillenew, 2];
            // Diagnostic copies of the trimmed spectra on their wavelength base are written before
            // resampling; @correl1.dat holds the first spectrum and @correl2.dat the second.
            string o1 = path + "@correl1.dat";
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Sauvegarde de : " + o1 + " (base en longueur d'onde)" + "\r\n";
            else
                txtOut.Text = txtOut.Text + "Save : " + o1 + " (wavelength base)" + "\r\n";
            // Moving the caret to the end scrolls the log to the newest line, and DoEvents lets
            // the form repaint while this work runs on the UI thread; the same three statements
            // follow most log messages in this class.
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();
            for (i = 0; i < taillenew; i++)
            {
                FF.spectre[i, 0] = nonCorrige[0, i];
                FF.spectre[i, 1] = nonCorrige[1, i];
            }
            // A non-zero result from SauveSpectre is treated as failure.
            if (FF.SauveSpectre(o1, taillenew) != 0)
                return false;

            string o2 = path + "@correl2.dat";
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Sauvegarde de : " + o2 + " (base en longueur d'onde)" + "\r\n";
            else
                txtOut.Text = txtOut.Text + "Save : " + o2 + " (wavelength base)" + "\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();
            for (i = 0; i < taillenew; i++)
            {
                FF.spectre[i, 0] = ccf[0, i];
                FF.spectre[i, 1] = ccf[1, i];
            }
            if (FF.SauveSpectre(o2, taillenew) != 0)
                return false;

            // Modification de la base de donnees (en vitesse via une fonction log)
            double l0 = nonCorrige[0, 0];
            double ln = nonCorrige[0, taillenew - 1];
            dl = step_ccf;
            // Builds a grid whose sample i lies at l0 * exp(i * dl / c), with c = 299792.458, so
            // neighbouring samples differ by dl in velocity. aa is the number of such steps across
            // l0..ln, bb equals c / dl, and cc equals -bb * ln(l0). Example: l0 6500, ln 6600 and
            // dl 1 give ln(ln / l0) about 0.015268 and aa about 4577.2.
            double aa = 299792.458 * Math.Log(ln / l0) / dl;
            double bb = aa / Math.Log(ln / l0);
            double cc = -aa * Math.Log(l0) / Math.Log(ln / l0);

            // MathUtil acts as an interpolator: spline fills b, c and d for knots x, y of n
            // points, and seval returns the curve's value at a given abscissa from the same
            // arrays, so spline must run on the current x, y before seval.
            MathUtil m = new MathUtil();
            double[] x = new double[taillenew];
            double[] y = new double[taillenew];
            double[] b = new double[taillenew];
            double[] c = new double[taillenew];
            double[] d = new double[taillenew];

            for (i = 0; i < taillenew; i++)
            {
                x[i] = nonCorrige[0, i];
                y[i] = nonCorrige[1, i];
            }
            // Knots are the trimmed wavelengths and fluxes of the first spectrum.
            m.spline(taillenew, x, y, b, c, d);

            // Sample count on the velocity grid; dropping one keeps the last sample below ln,
            // inside the knots. Continuing the example, aa 4577.2 gives 4576 samples.
            Int32 taillenew2 = (int)(aa) - 1;
            double[] nonCorrige2 = new Double[taillenew2];

            for (i = 0; i < taillenew2; i++)
            {
                // x2 = exp((i - cc) / bb) = l0 * exp(i * dl / c); at i = 0 it is l0, the first
                // knot.
                double x2 = Math.Exp((i - cc) / bb);
                double y2 = m.seval(taillenew, x2, x, y, b, c, d);
                nonCorrige2[i] = y2;
            }

            // x, y, b, c and d are reused for the second spectrum, so spline is rerun before its
            // seval calls; doing them in the other order would interpolate the second grid from
            // the first spectrum's coefficients.
            for (i = 0; i < taillenew; i++)
            {
                x[i] = ccf[0, i];
                y[i] = ccf[1, i];
            }

            m.spline(taillenew, x, y, b, c, d);
            double[] ccf2 = new Double[taillenew2];

            for (i = 0; i < taillenew2; i++)
            {
                double x2 = Math.Exp((i - cc) / bb);
                double y2 = m.seval(taillenew, x2, x, y, b, c, d);
                ccf2[i] = y2;
            }

            // The saved x column is the sample index, not a velocity; multiplying by step_ccf
            // gives the velocity.
            F.spectre = new Double[taillenew2, 2];

            for (i = 0; i < taillenew2; i++)
            {
                F.spectre[i, 0] = i;
                F.spectre[i, 1] = nonCorrige2[i];
            }
            string o11 = path + "@correl11.dat";
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Sauvegarde de : " + o11 + " (base en vitesse)" + "\r\n";
            else
                txtOut.Text = txtOut.Text + "Save : " + o11 + " (velocity base)" + "\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            F.SauveSpectre(o11, taillenew2);

            for (i = 0; i < taillenew2; i++)
            {
                F.spectre[i, 0] = i;
                F.spectre[i, 1] = ccf2[i];
            }
            string o22 = path + "@correl22.dat";
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Sauvegarde de : " + o22 + " (base en vitesse)" + "\r\n";
            else
                txtOut.Text = txtOut.Text + "Save : " + o22 + " (velocity base)" + "\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            F.SauveSpectre(o22, taillenew2);
            
            // ComputeCorrel
            int range = (int)(largeur_ccf / dl);
            double position = 0;
            double position2 = 0;

            // ComputeCorrel subtracts each profile's mean in place, so nonCorrige2 and ccf2 hold
            // centred values after this call.
            if (!ComputeCorrel(path, nonCorrige2, ccf2, range, ref position, ref position2,
                               txtOut, g, w, h))
                return false;

            // position (Gaussian fit) and position2 (highest sample) are lags in samples, each
            // worth step_ccf, so a lag of -3.4 with step 1 gives rv = -3.4. A positive lag means
            // the second profile matches the first when read that many samples further along the
            // grid.
            rv = position * dl;
            rv2 = position2 * dl;

            return true;
        }

        public Boolean ComputeCorrel(string path, double[] profil1, double[] profil2, 
                                     int range, ref double position, ref double position2,
                                     TextBox txtOut, Graphics g, int w, int h)
        {
            // Everything runs inside try, so any exception, including an out-of-range read, ends
            // with a message box and false.
            try
            {
                FileIO f = new FileIO();
                MathUtil m = new MathUtil();

                // Equal lengths are required because lags are counted on one shared index.
                if (profil1.Length != profil2.Length)
                {
                    // message d'erreur
                    if (Global.LANGUE == "FR")
                        System.Windows.Forms.MessageBox.Show("Les spectres n'ont pas la même taille.",
                                                        Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        System.Windows.Forms.MessageBox.Show("Spectra are not of the same size.",
                                                        Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                int pas = profil1.Length;

                // Centrage des deux spectres
                double average1 = 0;
                double average2 = 0;

                // Mean subtraction removes each profile's constant level from the correlation; it
                // overwrites the caller's arrays.
                for (int i = 0; i < pas; i++)
                {
                    average1 += profil1[i];
                    average2 += profil2[i];
                }
                average1 = average1 / pas;
                average2 = average2 / pas;

                for (int i = 0; i < pas; i++)
                {
                    profil1[i] = profil1[i] - average1;
                    profil2[i] = profil2[i] - average2;
                }

                // Normalisation
                double sum1 = 0;
                double sum2 = 0;
                for (int i = 0; i < pas; i++)
                {
                    sum1 += profil1[i] * profil1[i];
                    sum2 += profil2[i] * profil2[i];
                }
                // Dividing by the root of both sums of squares makes identical profiles give 1 at
                // zero lag and keeps every value within [-1, 1]. A flat profile makes normalize
                // zero, and the double division then gives infinity or NaN instead of throwing.
                double normalize = Math.Sqrt(sum1 * sum2);

                // Calcul de la CCF
                double[,] out1 = new double[2 * range + 1, 2];
                int j2 = 0;
                int bias = 0;
                for (int j = -range + bias; j <= range + bias; j++)
                {
                    double sum = 0.0;
                    for (int i = 0; i < pas; i++)
                    {
                        // Only pairs with both indices inside the profile add to the sum; nothing
                        // wraps around, so large lags sum fewer terms and tend toward zero.
                        int key = i + j;
                        if (key >= 0 && key < pas)
                            sum = sum + profil1[i] * profil2[key];
                    }
                    out1[j2, 0] = j;
                    out1[j2, 1] = sum / normalize;
                    j2++;
                }

                // Sauvegarde du profil sur disque
                f.spectre = new double[j2, 2];
                // Seeds for the plot's vertical scale; normalized values lie well inside them.
                double min = 100000.0;
                double max = -100000.0;
                
                for (int i = 0; i < j2; i++)
                {
                    // The saved x column is the negated lag, so @ccf.dat runs from +range down to
                    // -range, and the plot below is built from these negated values.
                    f.spectre[i, 0] = -out1[i, 0];
                    f.spectre[i, 1] = out1[i, 1];

                    if (out1[i, 1] > max)
                        max = out1[i, 1];

                    if (out1[i, 1] < min)
                        min = out1[i, 1];

                }

                string o1 = path + "@ccf.dat";
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de la CCF : " + o1 + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Save CCF : " + o1 + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
                f.SauveSpectre(o1, j2);

                // Plottage dans le picturebox
                int centre = 0;
                int lar = w - 2 * centre - 1;
                int hau = h - 2 * centre - 1;

                // x1 is +range and x2 is -range, so pasWidth is negative; together with the w - x
                // flip below, lag -range lands at the right edge (x = w) and lag +range at x = w -
                // lar on the left. The green line at w / 2 marks lag 0.
                double x1 = f.spectre[0, 0];
                double x2 = f.spectre[j2 - 1, 0];
                double y1 = min;
                double y2 = max;

                // changement de repère
                double pasWidth = (double)(lar) / (x2 - x1);
                // The vertical scale leaves headroom: max maps to hau / 1.1 above min, and y is
                // flipped so larger values sit higher, with min 2 pixels above the bottom edge.
                // With h = 201, min is drawn at y = 199 and max near y = 17.
                double pasHeight = (double)(hau) / ((1.1) * (y2 - y1));

                double xmin = x1;
                double ymin = y1;

                x1 = (f.spectre[0, 0] - xmin) * pasWidth;
                y1 = (f.spectre[0, 1] - ymin) * pasHeight;
                Pen crayon = new Pen(Color.Firebrick);

                // Segments join consecutive points; each end point becomes the next start.
                for (int i = 1; i < j2; i++)
                {
                    x2 = (f.spectre[i, 0] - xmin) * pasWidth;
                    y2 = (f.spectre[i, 1] - ymin) * pasHeight;
                    float x_1 = w - ((float)(x1) + centre);
                    float x_2 = w - ((float)(x2) + centre);
                    float y_1 = h - ((float)(y1) + centre + 2);
                    float y_2 = h - ((float)(y2) + centre + 2);

                    g.DrawLine(crayon, x_1, y_1, x_2, y_2);

                    x1 = x2;
                    y1 = y2;
                }
                crayon = new Pen(Color.LightGreen);
                g.DrawLine(crayon, (float)(w / 2), (float)centre, (float)(w / 2), (float)(centre + hau));

                // Fitting gaussien
                double[] icf = new double[j2];
                double[] p = new double[4];
                double ecart = 0.0;

                for (int i = 0; i < j2; i++)
                    icf[i] = out1[i, 1];

                // Starting guesses for MipsParaFit: p[0] is the peak height above the baseline
                // p[3] (mean of the two end values), p[1] the peak's array index, p[2] a width
                // term.
                p[0] = -32000;
                p[1] = 0;

                for (int i = 0; i < j2; i++)
                {
                    if (icf[i] > p[0])
                    {
                        p[0] = icf[i];
                        p[1] = i;
                    }
                }
                double fwhm = 4.0;

                // p[2] is seeded as (4 / 1.665109)^2, the inverse of RV_CCF's width formula
                // 1.665109 * sqrt(p[2]), so under that formula it starts at a width of 4 samples.
                p[2] = (fwhm / 1.665109) * (fwhm / 1.665109);
                p[3] = (icf[0] + icf[j2 - 1]) / 2.0;
                p[0] = p[0] - p[3];

                m.MipsParaFit(j2, icf, p, ref ecart);

                double psf_fwhmx = Math.Sqrt(p[2]);

                // p[1] is an array index after the fit; adding out1[0, 0] (-range) turns it into a
                // lag, so index 53.4 with range 50 gives 3.4.
                position = p[1] + out1[0, 0];

                // position du max
                double max2 = -0.00000000001;
                double posmax = 0.0;
                for (int i = 0; i < j2; i++)
                {
                    if (icf[i] > max2)
                    {
                        max2 = icf[i];
                        posmax = i;
                    }
                }
                position2 = posmax+out1[0, 0];
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : "+ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shifts a spectrum in place by shift_lambda, which is divided by a per-pixel velocity
        /// step and so acts as a velocity in the units of c. The flux is spline-sampled onto 32768
        /// pixels equally spaced in log wavelength, moved by a fractional pixel count,
        /// spline-fitted again on the pixel grid and read back at the original wavelengths. Row 0
        /// (wavelengths) is left unchanged. Returns false after a message box on any exception, by
        /// which time the flux row may be partly overwritten.
        /// </summary>
        public Boolean ShiftSpectral(double[,] spectre, double shift_lambda)
        {
            try
            {
                MathUtil m = new MathUtil();
                int taille_lambda = spectre.GetLength(1);

                // Ajout du spectre dans un cube [PIXEL,FLUX] équidistant en longueur d'onde.
                int taille_pixels = 32768;
                double[,] projection_spectre = new double[2, taille_pixels];

                // The ends of row 0 set the grid, so wavelengths must be positive and increasing
                // for the logarithms of their ratio below to be positive.
                double lambda0 = spectre[0, 0];
                double lambdan = spectre[0, taille_lambda - 1];

                // Calcul des constantes multiplicatives pour l'echelle en vitesse
                double dl = 299792.458 * Math.Log(lambdan / lambda0) / taille_pixels;
                double aa = (double)(taille_pixels) / Math.Log(lambdan / lambda0);
                double bb = -(double)(taille_pixels) * Math.Log(lambda0) / Math.Log(lambdan / lambda0);

                double decalage_pixels = shift_lambda / dl;

                // On copie dans des tableaux le spectre de départ pour interpolation
                double[] old_wl = new double[taille_lambda];
                double[] old_flux = new double[taille_lambda];
                double[] s1 = new double[taille_lambda];
                double[] s2 = new double[taille_lambda];
                double[] s3 = new double[taille_lambda];

                // Flat copies feed spline and seval, with the original wavelengths as knots.
                for (int i = 0; i < taille_lambda; i++)
                {
                    old_wl[i] = spectre[0, i];
                    old_flux[i] = spectre[1, i];
                }
                // Calcul des splines de l'original
                m.spline(taille_lambda,
                         old_wl,
                         old_flux,
                         s1,
                         s2,
                         s3
                         );


                // On remplit avec des zeros le tableau du nouveau spectre a interpoler
                for (int i = 0; i < taille_pixels; i++)
                {
                    // Row 0 holds the pixel index; pixels never reached by the shifted source keep
                    // flux 0, not the -32000 sentinel.
                    projection_spectre[0, i] = i;
                    projection_spectre[1, i] = 0;
                }

                // Le spectre est projeté en vitesse pour commencer par une translation
                for (int i = 0; i < taille_pixels; i++)
                {
                    // Pixel i takes the original flux found at the wavelength of pixel i -
                    // decalage_pixels, so the content moves toward higher pixels, longer
                    // wavelength, for a positive shift. Sources outside lambda0..lambdan are
                    // skipped, leaving 0 at that edge.
                    double obs_wl = Math.Exp((i - bb - decalage_pixels) / aa);
                    if (obs_wl >= lambda0 && obs_wl <= lambdan)
                    {
                        double obs_flux = m.seval(taille_lambda,
                                                  obs_wl,
                                                  old_wl,
                                                  old_flux,
                                                  s1,
                                                  s2,
                                                  s3
                                                  );
                        projection_spectre[1, i] = obs_flux;
                    }
                }


                // Despite the names these are pixel indices, 0 and N - 1, read from row 0.
                double min_lambda = projection_spectre[0, 0];
                double max_lambda = projection_spectre[0, taille_pixels - 1];

                // preparation des splines
                old_wl = new double[taille_pixels];
                old_flux = new double[taille_pixels];
                s1 = new double[taille_pixels];
                s2 = new double[taille_pixels];
                s3 = new double[taille_pixels];
                
                for (int i = 0; i < taille_pixels; i++)
                {
                    old_wl[i] = projection_spectre[0, i];
                    old_flux[i] = projection_spectre[1, i];
                }

                // Second spline over all N pixels with the pixel index as abscissa; this is the
                // curve read back below.
                m.spline(taille_pixels,
                         old_wl,
                         old_flux,
                         s1,
                         s2,
                         s3
                         );

                // Puis on re-projette en longueur d'onde
                // On recopie tout d'abord la base de longueur d'onde originale
                for (int i = 0; i < taille_lambda; i++)
                    spectre[1, i] = -32000.0;

                // interpolation
                for (int i = 0; i < taille_lambda; i++)
                {
                    // Each original wavelength maps to a fractional pixel aa * ln(lambda) + bb.
                    // Points outside 0..N - 1 keep the -32000 written just above; lambdan maps to
                    // N, so the last point is always marked, which is what ComputeRV's trimming
                    // loops detect.
                    double obs_wl = aa * Math.Log(spectre[0, i]) + bb;
                    if (obs_wl <= max_lambda && obs_wl >= min_lambda)
                    {
                        double obs_flux = m.seval(taille_pixels, 
                                                  obs_wl, 
                                                  old_wl,
                                                  old_flux,
                                                  s1,
                                                  s2,
                                                  s3
                                                  );
                        spectre[1, i] = obs_flux;
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : "+ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scans trial periods from start to end in steps of step for the sinusoid that best
        /// explains the mean-subtracted velocities. It then reports the mean velocity, best period,
        /// semi-amplitude and date of the model's first maximum, and writes period.dat, fit.dat,
        /// phase.dat, phase2.dat and delta_phase.dat under path. step must be positive, since the
        /// scan loop has no other exit. Returns false only when the input fails to load.
        /// </summary>
        public Boolean ComputePeriod(string path, string nom_in, double start, double end, double step,
                                     TextBox txtOut)
        {
            try
            {
                // Weight written for every point in phase.dat when cunits equals 2; otherwise the
                // weights read from the file are kept.
                double weight_base = 15;

                double[] weight = new double[1];
                int cunits = 0;
                FileIO fi = new FileIO();
                int taille = 0;

                string input = path + nom_in + ".dat";
                // ChargeSpectre_exo fills fi.spectre (column 0 date, column 1 velocity), the
                // weight array, cunits and the row count taille; a non-zero result ends the
                // method.
                if (fi.ChargeSpectre_exo(input, ref weight, ref cunits, ref taille) != 0)
                    return false;

                if (cunits == 2)
                {
                    for (int i = 0; i < taille; i++)
                        weight[i] = weight_base;
                }

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Périodogramme de " + input + " ..." + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Periodogram of " + input + " ..." + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                double[] jd_ = new double[taille];
                double[] rv_ = new double[taille];
                
                string output = path + "period.dat";
                // period.dat stays open through the scan and gets one "period power" line per
                // trial; numbers use ToString() and so the current culture's decimal separator.
                StreamWriter file = new StreamWriter(output);

                // Moyenne de toutes les RV
                double average_rv = 0.0; 
                for (int i = 0; i < taille; i++)
                {
                    jd_[i] = fi.spectre[i, 0];
                    rv_[i] = fi.spectre[i, 1];
                    average_rv += rv_[i]; 
                }

                // Subtracting the mean lets the sinusoid fits below run about zero; average_rv is
                // reported as the velocity and added back in fit.dat.
                average_rv /= (int)(taille);
                for (int i = 0; i < taille; i++)
                    rv_[i] = rv_[i] - average_rv;

                // Calcul du periodogramme
                double cc = 0.0;
                double p_max = 0.0;
                for (double pp = start; pp <= end; pp = pp + step)
                {
                    // Angular frequency for trial period pp, in radians per date unit.
                    double w = Math.PI*2 / pp;

                    double sum1 = 0;
                    double sum2 = 0;
                    for (int i = 0; i < taille; i++)
                    {
                        sum1 += Math.Sin(2 * w * jd_[i]);
                        sum2 += Math.Cos(2 * w * jd_[i]);
                    }

                    // beta0 is the time offset at which the shifted sines and cosines are
                    // uncorrelated over the sample dates (their summed product is zero), which
                    // lets the cosine and sine fits be done separately and added.
                    double beta0 = Math.Atan2(sum1, sum2) / 2 / w;

                    double num_gc1 = 0.0; // somme num_csteq1**2
                    double num_gc2 = 0.0; // somme num_csteq2**2
                    double num_gs2 = 0.0; // somme num_sinteq2**2
                    double num_xc = 0.0; // somme num_csteq1*num_csteq2
                    double num_xs = 0.0; // somme num_sinteq1*num_sinteq2

                    for (int i = 0; i < taille; i++)
                    {
                        num_gc1 += rv_[i] * rv_[i];
                        num_gc2 += rv_[i] * Math.Cos(w * (jd_[i] - beta0));
                        num_xc += (Math.Cos(w * (jd_[i] - beta0)) * Math.Cos(w * (jd_[i] - beta0)));
                        num_gs2 += rv_[i] * Math.Sin(w * (jd_[i] - beta0));
                        num_xs += Math.Sin(w * (jd_[i] - beta0)) * Math.Sin(w * (jd_[i] - beta0));
                    }

                    // syn is the share of the velocity sum of squares explained by the best cosine
                    // plus the best sine at this period, so it lies between 0 and 1; the trial
                    // with the largest syn becomes cc. With p_max starting at 0, cc stays 0 if no
                    // trial gives a positive value.
                    double syn = (1 / num_gc1) * ((num_gc2 * num_gc2 / num_xc) + (num_gs2 * num_gs2 / num_xs));
                    if (syn > p_max)
                    {
                        p_max = syn;
                        cc = pp;
                    }
                    string str1 = pp.ToString() + " " + syn.ToString();
                    file.WriteLine(str1);
                }

                file.Close();
                file.Dispose();

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Vitesse radiale = " + average_rv.ToString("0.000") + "  km/s" + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Radial velocity = " + average_rv.ToString("0.000") + "  km/s" + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Période = " + cc.ToString("0.0000000") + "  jours" + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Périod = " + cc.ToString("0.0000000") + "  days" + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Fichier contenant la courbe RV ajustée
                string ouput2 = path + "fit.dat";
                file = new StreamWriter(ouput2);

                // Refits at the best period: Kc and Ks are the least-squares cosine and sine
                // amplitudes about offset b0, and K_ their combined amplitude, so Kc 3 and Ks 4
                // give K_ 5.
                double mww = Math.PI*2 / cc;
                double sumww1 = 0;
                double sumww2 = 0;

                for (int i = 0; i < taille; i++)
                {
                    sumww1 += Math.Sin(2 * mww * jd_[i]);
                    sumww2 += Math.Cos(2 * mww * jd_[i]);
                }
                double b0 = Math.Atan2(sumww1, sumww2) / 2 / mww;
                double num_gc2_ = 0.0; // somme num_csteq2
                double num_gs2_ = 0.0; // somme num_sinteq2
                double num_xc_ = 0.0; // somme num_csteq1*num_csteq2
                double num_xs_ = 0.0; // somme num_sinteq1*num_sinteq2

                for (int i = 0; i < taille; i++)
                {
                    num_gc2_ += rv_[i] * Math.Cos(mww * (jd_[i] - b0));
                    num_xc_ += (Math.Cos(mww * (jd_[i] - b0)) * Math.Cos(mww * (jd_[i] - b0)));
                    num_gs2_ += rv_[i] * Math.Sin(mww * (jd_[i] - b0));
                    num_xs_ += Math.Sin(mww * (jd_[i] - b0)) * Math.Sin(mww * (jd_[i] - b0));
                }

                double Kc = num_gc2_ / num_xc_;
                double Ks = num_gs2_ / num_xs_;
                double K_ = Math.Sqrt(Kc*Kc + Ks*Ks);

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "K = " + K_.ToString("0.0000") + "  km/s (demi-amplitude)" + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "K = " + K_.ToString("0.0000") + "  km/s (semi-amplitude)" + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Écriture du fichier de courbe RV
                for (double xx = jd_[0] - cc/2; xx <= jd_[taille - 1] + cc/2; xx = xx + cc/50)
                {
                    // fit.dat runs from half a period before the first date to half a period after
                    // the last, 50 points per period, with the mean velocity added back; it takes
                    // jd_[0] and jd_[taille - 1] as the earliest and latest dates, so the input
                    // must be in date order.
                    double yy = (Kc * Math.Cos(mww * (xx - b0)) + Ks * Math.Sin(mww * (xx - b0))
                        + average_rv) * 1;
                    string str1 = xx.ToString() + " " + yy.ToString();
                    file.WriteLine(str1);
                }

                file.Close();
                file.Dispose();

                // Calcul du premier maximum et écriture de la courbe de phase
                double max_ = -100000.0; // calcul du max
                double posmax_ = 0.0;
                // Samples one period from the first date in 1000 steps for the model's maximum;
                // posmax_ (J0) is accurate to cc / 1000 and becomes phase zero below.
                for (double xx = jd_[0]; xx <= jd_[0] + cc; xx = xx + cc/1000)
                {
                    double yy = Kc * Math.Cos(mww * (xx - b0)) + Ks * Math.Sin(mww * (xx - b0)) + average_rv;
                    if (yy > max_)
                    {
                        max_ = yy;
                        posmax_ = xx;
                    }
                }

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "J0 = " + posmax_.ToString("0.0000") + "    (date du premier maximum)" + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "J0 = " + posmax_.ToString("0.0000") + "    (date of first maximum)" + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Fichier courbe de phase
                string output3 = path + "phase.dat";
                file = new StreamWriter(output3);

                for (int i = 0; i < taille; i++)
                {
                    // Phase from J0: J0 lies within one period after jd_[0], so a date-ordered
                    // input gives xx no lower than -cc, and adding one period makes it
                    // non-negative before the modulo. Example: cc 10 and xx -3.2 give 6.8, phase
                    // 0.68.
                    double xx = jd_[i] - posmax_;
                    if (xx < 0)
                        xx = cc + xx;

                    xx = xx % cc;
                    xx = xx / cc;
                    // Velocities in phase.dat are multiplied by 1000, like the model in
                    // phase2.dat.
                    double yy = rv_[i] * 1000.0;

                    string str1 = xx.ToString() + " " + yy.ToString() + " " + weight[i].ToString();
                    file.WriteLine(str1);

                    // Points near phase 0 are also written at phase + 1 and points near 1 at phase
                    // - 1, so a plot shows the curve continuing past both ends.
                    if (xx <= 0.2)
                    {
                        xx = 1.0 + xx;
                        str1 = xx.ToString() + " " + yy.ToString() + " " + weight[i].ToString();
                        file.WriteLine(str1);
                    }
                    if (xx >= 0.8)
                    {
                        xx = xx - 1.0;
                        str1 = xx.ToString() + " " + yy.ToString() + " " + weight[i].ToString();
                        file.WriteLine(str1);
                    }
                }
                file.Close();
                file.Dispose();

                // Fichier courbe de phase theorique
                string output4 = path + "phase2.dat";
                file = new StreamWriter(output4);
                for (double xx = -0.25; xx <= 1.25; xx = xx + 0.002)
                {
                    // J0 is the model's maximum, so a plain cosine of phase with no offset matches
                    // it, scaled by 1000 like phase.dat; the mean is not added because rv_ is
                    // mean-subtracted.
                    double yy = K_ * Math.Cos(2 * Math.PI * (xx)) * 1000.0;

                    string str1 = xx.ToString() + " " + yy.ToString();
                    file.WriteLine(str1);
                }
                file.Close();
                file.Dispose();

                // Fichier O-C de la courbe de phase
                string output5 = path + "delta_phase.dat";
                file = new StreamWriter(output5);

                for (int i = 0; i < taille; i++)
                {
                    double xx = jd_[i] - posmax_;
                    if (xx < 0)
                        xx = cc + xx;

                    xx = xx % cc;
                    xx = xx / cc;

                    double yy;
                    double yy1;
                    yy = K_ * Math.Cos(2 * Math.PI * (xx));
                    // Residual, observed minus model, in the unscaled units of rv_, unlike
                    // phase.dat.
                    yy1 = rv_[i] - yy;

                    string str1 = xx.ToString() + " " + yy1.ToString();
                    file.WriteLine(str1);

                    // Copies use a 0.25 window here instead of phase.dat's 0.2; the model is
                    // recomputed at the moved phase and gives the same value, since the cosine has
                    // period 1.
                    if (xx <= 0.25)
                    {
                        xx = 1.0 + xx;
                        yy = K_ * Math.Cos(2 * Math.PI * xx);
                        yy1 = rv_[i] - yy;

                        str1 = xx.ToString() + " " + yy1.ToString();
                        file.WriteLine(str1);
                    }
                    if (xx >= 0.75)
                    {
                        xx = xx - 1.0f;
                        yy = K_ * Math.Cos(2 * Math.PI * xx);
                        yy1 = rv_[i] - yy;

                        str1 = xx.ToString() + " " + yy1.ToString();
                        file.WriteLine(str1);
                    }

                }

                file.Close();
                file.Dispose();

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Fichier périodogramme -> " + output + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Periodogram file -> " + output + "\r\n";

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Vitesse radiale ajustée -> " + ouput2 + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "RV fitted curve -> " + ouput2 + "\r\n";

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Courbe de phase (données d'entrée) -> " + output3 + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Phase curve (input data) -> " + output3 + "\r\n";

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Courbe de phase (modèle) -> " + output4 + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Phase curve (model) -> " + output4 + "\r\n";

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Erreur O-C de la courbe de phase -> " + output5 + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "O-C error phase curve -> " + output5 + "\r\n";

                txtOut.Text = txtOut.Text + "Ok. " + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex);
            }
            return true;
        }

        /// <summary>
        /// Folds a date/velocity table on a given ephemeris instead of searching for one: phase
        /// counts from JD0 in periods of P, velocities have RV subtracted, and the model is K *
        /// cos(2 pi phase). Writes phase.dat with incertitude as a third column, phase2.dat and
        /// delta_phase.dat under path, the same names ComputePeriod uses, so either run overwrites
        /// the other's files. Returns false only if the input fails to load.
        /// </summary>
        public Boolean ComputePhase(string path, string nom_in, double JD0, double P, double K, double RV,
                                     double incertitude, TextBox txtOut)
        {
            try
            {
                FileIO fi = new FileIO();
                int taille = 0;
                // Chargement du spectre cible
                string input = path + nom_in + ".dat";
                // ChargeSpectre with 2 fills fi.spectre with date, velocity rows and sets taille;
                // non-zero means failure.
                if (fi.ChargeSpectre(input, 2, ref taille) != 0)
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Périodogramme de " + input + " ..." + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Periodogram of " + input + " ..." + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                double[] jd_ = new double[taille];
                double[] rv_ = new double[taille];

                // Chargement du fichier en entree
                for (int i = 0; i < taille; i++)
                {
                    jd_[i] = fi.spectre[i, 0];
                    rv_[i] = fi.spectre[i, 1] - RV;
                }

                // Epoque souhaitee
                double jd_0 = JD0;

                string output = path + "phase.dat";
                StreamWriter file = new StreamWriter(output);

                for (int i = 0; i < taille; i++)
                {
                    double xx = jd_[i] - jd_0;
                    // calcul des phases
                    if (xx < 0)
                    {
                        // For dates before JD0, whole periods are added first, the count truncated
                        // toward zero, then one more if still negative. Example: xx -25.3 and P 10
                        // give ssss 2, then -5.3, then 4.7, phase 0.47.
                        int ssss = -(int)(xx / P);
                        xx = xx + ssss * P;
                        if (xx < 0)
                            xx = P + xx;
                    }
                    xx = xx % P;
                    xx = xx / P;

                    double yy = rv_[i];
                    string str1 = xx.ToString() + " " + yy.ToString() + " " + incertitude.ToString();
                    file.WriteLine(str1);

                    // Edge copies use a 0.15 window; phase.dat here holds the velocities unscaled.
                    if (xx <= 0.15)
                    {
                        xx = 1.0 + xx;
                        str1 = xx.ToString() + " " + yy.ToString() + " " + incertitude.ToString();
                        file.WriteLine(str1);
                    }
                    if (xx >= 0.85)
                    {
                        xx = xx - 1.0;
                        str1 = xx.ToString() + " " + yy.ToString() + " " + incertitude.ToString();
                        file.WriteLine(str1);
                    }
                }
                file.Close();
                file.Dispose();

                // Fichier courbe de phase theorique
                string output4 = path + "phase2.dat";
                file = new StreamWriter(output4);

                for (double xx = -0.15; xx <= 1.15; xx = xx + 0.002)
                {
                    double yy = K * Math.Cos(2 * Math.PI * (xx));
                    string str1 = xx.ToString() + " " + yy.ToString();
                    file.WriteLine(str1);
                }
                file.Close();
                file.Dispose();

                // Fichier O-C de la courbe de phase
                string output5 = path + "delta_phase.dat";
                file = new StreamWriter(output5);

                for (int i = 0; i < taille; i++)
                {
                    double xx = jd_[i] - jd_0;
                    // Same phase as above by another route: C# % keeps the sign of the dividend,
                    // so -25.3 % 10 is -5.3 and P plus that is 4.7.
                    if (xx < 0)
                        xx = P + xx % P;

                    xx = xx % P;
                    xx = xx / P;
                    double yy = K * Math.Cos(2 * Math.PI * (xx));
                    double yy1 = rv_[i] - yy;

                    string str1 = xx.ToString() + " " + yy1.ToString();
                    file.WriteLine(str1);

                    if (xx <= 0.15)
                    {
                        xx = 1.0 + xx;
                        yy = K * Math.Cos(2 * Math.PI * xx);
                        yy1 = rv_[i] - yy;

                        str1 = xx.ToString() + " " + yy1.ToString();
                        file.WriteLine(str1);
                    }
                    if (xx >= 0.85)
                    {
                        xx = xx - 1.0;
                        yy = K * Math.Cos(2 * Math.PI * xx);
                        yy1 = rv_[i] - yy;

                        str1 = xx.ToString() + " " + yy1.ToString();
                        file.WriteLine(str1);
                    }
                }

                file.Close();
                file.Dispose();

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Courbe de phase (à partir données d'entrée) -> " + output + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Phase curve (from input data) -> " + output + "\r\n";

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Courbe de phase (à partir du modèle) -> " + output4 + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Phase curve (from model) -> " + output4 + "\r\n";

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "O-C de la courbe de phase -> " + output5 + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Phase curve O-C -> " + output5 + "\r\n";

                txtOut.Text = txtOut.Text + "Ok. " + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex);
            }
            return true;
        }

        /// <summary>
        /// Tabulates rv + k * cos(2 pi (t - jd0) / p) from jd1 to jd2 in steps of step into nom_out
        /// + ".dat", with 2.45e+6 subtracted from each date in the written x column while the model
        /// uses the full date. Rejects jd2 &lt;= jd1, p == 0 and step &lt;= 0 with a message and
        /// false; the step check also keeps the loop finite.
        /// </summary>
        public Boolean ComputeEphemeride(string path, string nom_out, double jd1, double jd2, double step,
                                     double jd0, double p, double k, double rv, TextBox txtOut)
        {
            try
            {
                if (jd2 <= jd1)
                {
                    if (Global.LANGUE == "FR")
                        System.Windows.Forms.MessageBox.Show("Date de fin inférieure à la date de départ.",
                                                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        System.Windows.Forms.MessageBox.Show("Final date inferior to starting date.",
                                                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (p == 0)
                {
                    if (Global.LANGUE == "FR")
                        System.Windows.Forms.MessageBox.Show("La valeur de la période est nulle.",
                                                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        System.Windows.Forms.MessageBox.Show("Null period value.",
                                                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (step <= 0)
                {
                    if (Global.LANGUE == "FR")
                        System.Windows.Forms.MessageBox.Show("Le valeur du pas de calcul est égale à zéro.",
                                                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        System.Windows.Forms.MessageBox.Show("Null stepping computation value.",
                                                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                string output = path + nom_out + ".dat";
                StreamWriter file = new StreamWriter(output);

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Ecriture du fichier : "+output + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Write file : " + output + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                // Angular frequency; with the cosine taken at xx - jd0 the model peaks at jd0 and
                // at every p after it.
                double mww = Math.PI*2 / p;

                for (double xx = jd1; xx <= jd2; xx = xx + step)
                {
                    double xx_ = xx - 2.45e+6;
                    double yy = (rv + k * Math.Cos(mww*(xx - jd0)));

                    string str1 = xx_.ToString() + " " + yy.ToString();
                    file.WriteLine(str1);
                }

                file.Close();
                file.Dispose();

                txtOut.Text = txtOut.Text + "Ok. " + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex);
            }
            return true;
        }

        /// <summary>
        /// Measures one spectrum's velocity with a line mask: loads the nom_profil FITS, pads it,
        /// correlates it with path + "calib\mask_G2_" + ordre + ".lst" over targetRV ± widthccf in
        /// steps of stepccf, saves the padded spectrum and the CCF, fits the CCF with RV_CCF and
        /// logs RV and FWHM. Returns false on a missing file, a failed load or save, or any
        /// exception.
        /// </summary>
        public Boolean appel_correl_CCF(string path, string nom_profil, string nom_mask, int ordre, 
                                        string nom_CCF,
                                        double targetRV, double widthccf, double stepccf, int wpad,
                                        TextBox txtOut)
        {
            try
            {
                string calib = "calib\\";

                string input1 = path + nom_profil + Global.FITS;

                FileIO f = new FileIO();

                // Si le profil est introuvable on indique qu'il manque un fichier
                // dans le répertoire.
                if (File.Exists(input1))
                {
                    // Chargement du spectre
                    Int32 nbChannels = 0;

                    // This overload returns an int and fills f.spectre with wavelength, flux rows
                    // and nbChannels with their count.
                    if (f.ChargeSpectreFits(input1, ref nbChannels) != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "CCF sur le spectre : " + input1 + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "CCF on spectrum: " + input1 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    double[] void_sp_wave = new double[nbChannels];
                    double[] void_sp_flux = new double[nbChannels];

                    for (int i = 0; i < nbChannels; i++)
                    {
                        void_sp_wave[i] = f.spectre[i, 0];
                        void_sp_flux[i] = f.spectre[i, 1];
                    }

                    // Calcul du padd
                    double[] sp_wave = new double[1];
                    double[] sp_flux = new double[1];

                    // Padding adds wpad samples on each side, so Doppler-shifted mask windows near
                    // the edges can still fall inside the wavelength range that correl_CCF
                    // requires.
                    padd_CCF(void_sp_wave, void_sp_flux, ref sp_wave, ref sp_flux, wpad);

                    // Sauvegarde du spectre padde
                    FileIO fi2 = new FileIO();
                    int length_ = sp_wave.Length;
                    fi2.spectre = new double[length_, 2];

                    for (int i = 0; i < length_; i++)
                    {
                        fi2.spectre[i, 0] = sp_wave[i];
                        fi2.spectre[i, 1] = sp_flux[i];
                    }

                    // check_CCF_<ordre>.dat holds the padded spectrum for inspection.
                    string o1 = path + "check_CCF_" + ordre.ToString() + ".dat";
                    if (fi2.SauveSpectre(o1, length_) != 0)
                        return false;


                    string mask_file = path + calib + "mask_G2_" + ordre.ToString() + ".lst";
                    int nbLine = 0;
                    double[] ll1 = new double[1];
                    double[]ll2 = new double[1];
                    double[] pondera = new double[1];

                    // ChargeMask gives per-line start and end wavelengths (ll1, ll2) and weights
                    // (pondera); correl_CCF indexes all three with the same line number.
                    if (fi2.ChargeMask(mask_file, ref ll1, ref ll2, ref pondera, ref nbLine) != 0)
                        return false;

                    // Calcul de la CCF
                    double[] vrange = new double[1];
                    double[] ccf = new double[1];

                    correl_CCF(sp_wave, sp_flux, ll1, ll2, pondera,
                               targetRV, widthccf, stepccf, ref vrange, ref ccf);

                    // Sauvegarde de la CCF
                    int length = vrange.Length;
                    fi2.spectre = new double[length, 2];

                    for (int i = 0; i < length; i++)
                    {
                        fi2.spectre[i, 0] = vrange[i];
                        fi2.spectre[i, 1] = ccf[i];
                    }

                    string o2 = path +  nom_CCF + ".dat";
                    if (fi2.SauveSpectre(o2, length) != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "CCF : " + o2 + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "CCF: " + o2 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();


                    Processing P = new Processing();

                    double psf_fwhmx = 0.0;
                    double psf_posx = 0.0;
                    RV_CCF(ccf, ref psf_fwhmx, ref psf_posx);

                    // RV_CCF gives the fitted centre and width in CCF samples; vrange[0] is the
                    // velocity of sample 0 and each sample is stepccf. Example: targetRV 20,
                    // widthccf 30 and stepccf 0.5 give vrange[0] -10, so a centre at 56.4 means
                    // 18.2.
                    double computedRV = psf_posx * stepccf + vrange[0];
                    double computedFWHM = psf_fwhmx * stepccf;

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "RV : " + computedRV.ToString("0.000") + "km/s \r\n";
                        txtOut.Text = txtOut.Text + "FWHM : " + computedFWHM.ToString("0.00") + "km/s \r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "RV: " + computedRV.ToString("0.0000") + "km/s \r\n";
                        txtOut.Text = txtOut.Text + "FWHM: " + computedFWHM.ToString("0.0000") + "km/s \r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : le fichier "+input1+" n'est pas trouvé.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same flow as appel_correl_CCF, but with the mask path + "masque_fpi.lst", a fixed check
        /// file name and correl_CCF_FPI, and it also reports the velocity of the lowest CCF sample.
        /// The saved CCF x column and that minimum are scaled by 2375.0 / 300000.0, while the
        /// fitted RV printed before them uses unscaled vrange.
        /// </summary>
        public Boolean appel_correl_CCF_FPI(string path, string nom_profil, string nom_mask,
                                        string nom_CCF,
                                        double targetRV, double widthccf, double stepccf, int wpad,
                                        TextBox txtOut)
        {
            try
            {
                string input1 = path + nom_profil + Global.FITS;

                FileIO F2 = new FileIO();

                // Si le profil est introuvable on indique qu'il manque un fichier
                // dans le répertoire.
                if (File.Exists(input1))
                {
                    // Chargement du spectre
                    Int32 nbChannels = 0;

                    if (F2.ChargeSpectreFits(input1, ref nbChannels) != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "CCF sur le spectre : " + input1 + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "CCF on spectrum: " + input1 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    double[] void_sp_wave = new double[nbChannels];
                    double[] void_sp_flux = new double[nbChannels];

                    for (int i = 0; i < nbChannels; i++)
                    {
                        void_sp_wave[i] = F2.spectre[i, 0];
                        void_sp_flux[i] = F2.spectre[i, 1];
                    }

                    // Calcul du padd
                    double[] sp_wave = new double[1];
                    double[] sp_flux = new double[1];

                    padd_CCF(void_sp_wave, void_sp_flux, ref sp_wave, ref sp_flux, wpad);

                    // Sauvegarde du spectre padde
                    FileIO fi2 = new FileIO();
                    int length_ = sp_wave.Length;
                    fi2.spectre = new double[length_, 2];

                    for (int i = 0; i < length_; i++)
                    {
                        fi2.spectre[i, 0] = sp_wave[i];
                        fi2.spectre[i, 1] = sp_flux[i];
                    }

                    string o1 = path + "check_CCF_.dat";
                    if (fi2.SauveSpectre(o1, length_) != 0)
                        return false;


                    string mask_file = path + "masque_fpi.lst";
                    int nbLine = 0;
                    double[] ll1 = new double[1];
                    double[] ll2 = new double[1];
                    double[] pondera = new double[1];

                    if (fi2.ChargeMask(mask_file, ref ll1, ref ll2, ref pondera, ref nbLine) != 0)
                        return false;

                    // Calcul de la CCF
                    double[] vrange = new double[1];
                    double[] ccf = new double[1];

                    correl_CCF_FPI(sp_wave, sp_flux, ll1, ll2, pondera,
                                targetRV, widthccf, stepccf, ref vrange, ref ccf);

                    // Sauvegarde de la CCF
                    int length = vrange.Length;
                    fi2.spectre = new double[length, 2];

                    for (int i = 0; i < length; i++)
                    {
                        fi2.spectre[i, 0] = vrange[i] * 2375.0 / 300000.0;
                        fi2.spectre[i, 1] = ccf[i];
                    }

                    string o2 = path + nom_CCF + ".dat";
                    if (fi2.SauveSpectre(o2, length) != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "CCF : " + o2 + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "CCF: " + o2 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();


                    Processing P = new Processing();

                    double psf_fwhmx = 0.0;
                    double psf_posx = 0.0;
                    RV_CCF(ccf, ref psf_fwhmx, ref psf_posx);

                    double computedRV = psf_posx * stepccf + vrange[0];
                    double computedFWHM = psf_fwhmx * stepccf;

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "RV : " + computedRV.ToString("0.0000") + "km/s \r\n";
                        txtOut.Text = txtOut.Text + "FWHM : " + computedFWHM.ToString("0.00") + "km/s \r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "RV: " + computedRV.ToString("0.0000") + "km/s \r\n";
                        txtOut.Text = txtOut.Text + "FWHM: " + computedFWHM.ToString("0.0000") + "km/s \r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    // position du min
                    double min_ = 1000000.0;
                    double posmin_ = 0.0;
                    for (int i = 0; i < length; i++)
                    {
                        if (ccf[i] < min_)
                        {
                            min_ = ccf[i];
                            posmin_ = vrange[i];
                        }
                    }
                    posmin_ = posmin_ * 2375.0 / 300000.0;
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "RV (min) : " + posmin_.ToString("0.0000") + "km/s \r\n";
                    else
                        txtOut.Text = txtOut.Text + "RV (min) : " + posmin_.ToString("0.0000") + "km/s \r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + input1 + " n'est pas trouvé.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the multi-order measurement twice, re-centring the second pass on the first pass's
        /// velocity of the lowest summed-CCF sample. By argument position, posmin_ receives
        /// appel_correl_CCF2's Gaussian velocity and compRV its minimum-sample velocity. RV1 and
        /// RV2 hold whatever the last pass assigned. If the first pass ends before setting compRV,
        /// the second pass is centred on 0.
        /// </summary>
        public void appel_correl_CCF3(string path, string nom_profil, string nom_mask,
                                        string nom_CCF,
                                        double targetRV, double widthccf, double stepccf, int wpad,
                                        ref double RV1, ref double RV2,
                                        TextBox txtOut)
        {
            double posmin_ = 0, compRV = 0;

            for (int i = 0; i < 2; i++)
            {
                appel_correl_CCF2(path, nom_profil, "mask_G2_", nom_CCF,
                                  targetRV, widthccf, stepccf, wpad,
                                  ref posmin_, ref compRV,
                                  ref RV1, ref RV2,
                                  txtOut);
                targetRV = compRV;
            }
        }

        /// <summary>
        /// Measures velocity from orders 26 to 40 of nom_profil, each file named nom_profil + order
        /// + FITS. Each order is padded, correlated with calib\mask_G2_&lt;order&gt;.lst, saved as
        /// nom_CCF + order + ".dat", fitted and logged, and all fifteen CCFs are summed. The sum
        /// gives a Gaussian velocity (computed_RV, RV1), the velocity of its lowest sample
        /// (computed_min_RV) and a parabola-based velocity (RV2), and is saved as nom_CCF +
        /// "full.dat". Any missing order file stops the method with false.
        /// </summary>
        public Boolean appel_correl_CCF2(string path, string nom_profil, string nom_mask,
                                        string nom_CCF,
                                        double targetRV, double widthccf, double stepccf, int wpad,
                                        ref double computed_RV, ref double computed_min_RV,
                                        ref double RV1, ref double RV2,
                                        TextBox txtOut)
        {
            try
            {
                string calib = "calib\\";

                FileIO F2 = new FileIO();

				// Fixed offsets subtracted from the Gaussian velocities (shift_RVO1) and from the
				// parabola velocity (shift_HARPS); computed_min_RV gets neither.
				double shift_RVO1 = -0.401;
				double shift_HARPS = -0.349;

                double[] ccf_total = new double[1];
                double[] RV_total = new double[1];

                // Orders run from 26 to 40 inclusive; each order's mask file is chosen by the same
                // number.
                Int32 spectrum_start = 26, spectrum_end = 40;

                for (Int32 i2 = spectrum_start; i2 <= spectrum_end; i2++)
                {
                    string input1 = path + nom_profil + i2.ToString() + Global.FITS;
                
                    // Si le profil est introuvable on indique qu'il manque un fichier
                    // dans le répertoire.
                    if (File.Exists(input1))
                    {
                        // Chargement du spectre
                        Int32 nbChannels = 0;
                        if (F2.ChargeSpectreFits(input1, ref nbChannels) != 0)
                            return false;

                        if (Global.LANGUE == "FR")
                            txtOut.Text = txtOut.Text + "CCF sur le spectre : " + input1 + "\r\n";
                        else
                            txtOut.Text = txtOut.Text + "CCF on spectrum: " + input1 + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        System.Windows.Forms.Application.DoEvents();    

                        double[] void_sp_wave = new double[nbChannels];
                        double[] void_sp_flux = new double[nbChannels];
                        for (int i = 0; i < nbChannels; i++)
                        {
                            void_sp_wave[i] = F2.spectre[i, 0];
                            void_sp_flux[i] = F2.spectre[i, 1];
                        }

                        // Calcul du padd
                        double[] sp_wave = new double[1];
                        double[] sp_flux = new double[1];

                        padd_CCF(void_sp_wave, void_sp_flux, ref sp_wave, ref sp_flux, wpad);

                        // Sauvegarde du spectre padde
                        FileIO fi2 = new FileIO();
                        int length_ = sp_wave.Length;
                        fi2.spectre = new double[length_, 2];

                        for (int i = 0; i < length_; i++)
                        {
                            fi2.spectre[i, 0] = sp_wave[i];
                            fi2.spectre[i, 1] = sp_flux[i];
                        }

                        string o1 = path + "check_CCF_" + i2.ToString()+ ".dat";
                        if (fi2.SauveSpectre(o1, length_) != 0)
                            return false;

                        string mask_file = path + calib + "mask_G2_" + i2.ToString() + ".lst";
                        int nbLine = 0;
                        double[] ll1 = new double[1];
                        double[]ll2 = new double[1];
                        double[] pondera = new double[1];

                        if (fi2.ChargeMask(mask_file, ref ll1, ref ll2, ref pondera, ref nbLine) != 0)
                            return false;

                        // Calcul de la CCF
                        double[] vrange = new double[1];
                        double[] ccf = new double[1];

                        correl_CCF(sp_wave, sp_flux, ll1, ll2, pondera,
                                   targetRV, widthccf, stepccf, ref vrange, ref ccf);

                        // Sauvegarde de la CCF
                        int length = vrange.Length;
                        fi2.spectre = new double[length, 2];

                        for (int i = 0; i < length; i++)
                        {
                            fi2.spectre[i, 0] = vrange[i];
                            fi2.spectre[i, 1] = ccf[i];
                        }

                        string o2 = path + nom_CCF + i2.ToString() + ".dat";
                        if (fi2.SauveSpectre(o2, length) != 0)
                            return false;

                        if (Global.LANGUE == "FR")
                            txtOut.Text = txtOut.Text + "CCF : " + o2 + "\r\n";
                        else
                            txtOut.Text = txtOut.Text + "CCF: " + o2 + "\r\n";

                        double psf_fwhmx = 0.0;
                        double psf_posx = 0.0;
                        RV_CCF(ccf, ref psf_fwhmx, ref psf_posx);

                        double computedRV = psf_posx * stepccf + vrange[0] - shift_RVO1;
                        double computedFWHM = psf_fwhmx * stepccf;

                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "RV : " + computedRV.ToString("0.000") + " km/s \r\n";
                            txtOut.Text = txtOut.Text + "FWHM : " + computedFWHM.ToString("0.00") + " km/s \r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "RV: " + computedRV.ToString("0.0000") + " km/s \r\n";
                            txtOut.Text = txtOut.Text + "FWHM: " + computedFWHM.ToString("0.0000") + " km/s \r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        System.Windows.Forms.Application.DoEvents();

                        // on cumule les CCF pour former la CCF moyenne
                        if (i2 == spectrum_start)
                        {
                            // The velocity axis of the sum is taken from the first order only.
                            RV_total = new double[length];
                            ccf_total = new double[length];

                            for (int i = 0; i < length; i++)
                            {
                                RV_total[i] = vrange[i];
                            }
                        }

                        // Adding index by index is sound because vrange depends only on targetRV,
                        // widthccf and stepccf, so every order gives the same length and
                        // velocities.
                        for (int i = 0; i < length; i++)
                        {
                            ccf_total[i] = ccf_total[i] + ccf[i];
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Erreur : le fichier "+input1+" n'est pas trouvé.");
                        return false;
                    }
                }

                double psf_fwhmx2 = 0.0;
                double psf_posx2 = 0.0;
                double posmin_ = 0.0;

                RV_CCF(ccf_total, ref psf_fwhmx2, ref psf_posx2);
                MIN_CCF(ccf_total, ref posmin_);

                // Interpolation parabolique ....
                MathLib m = new MathLib();
                double x1_int = 0.0, x2_int = 0.0;
                double a_int = 0.0;
                double delta_min1 = 0.0, delta_min2 = 0.0, delta_min3 = 0.0;
                double Err = 0.0;
                // MIN_CCF returns the index of the lowest summed value; the parabola fits read 6,
                // 8 and 12 samples either side of it, so that index must be at least 12 from both
                // ends, or the read throws and the catch returns false.
                int posmin_2 = (int)posmin_;
                // Each call passes three points spaced equally around the minimum, with sample
                // indices as x; the delta_min results are averaged and then converted with stepccf
                // and RV_total[0], so they are treated as sample positions.
                m.interpol_parabolique(posmin_2 - 6, ccf_total[posmin_2 - 6], posmin_2, ccf_total[posmin_2],
                                       posmin_2 + 6, ccf_total[posmin_2 + 6], 
                                       ref x1_int, ref x2_int, ref a_int, ref delta_min1, ref Err);
                m.interpol_parabolique(posmin_2 - 8, ccf_total[posmin_2 - 8], posmin_2, ccf_total[posmin_2],
                                       posmin_2 + 8, ccf_total[posmin_2 + 8],
                                       ref x1_int, ref x2_int, ref a_int, ref delta_min2, ref Err);
                m.interpol_parabolique(posmin_2 - 12, ccf_total[posmin_2 - 12], posmin_2, ccf_total[posmin_2],
                                       posmin_2 + 12, ccf_total[posmin_2 + 12],
                                       ref x1_int, ref x2_int, ref a_int, ref delta_min3, ref Err);
                double delta_minm = (delta_min1 + delta_min2 + delta_min3) / 3.0;
                // Fin interpolation parabolique


                // on applique la conversion pixel -> km/s
                computed_RV = psf_posx2 * stepccf + RV_total[0] - shift_RVO1;
                // Each conversion maps a sample position p to p * stepccf + RV_total[0], the
                // velocity of the first CCF sample, before any fixed offset.
                computed_min_RV = posmin_ * stepccf + RV_total[0];
                double computed_minm_RV = delta_minm * stepccf + RV_total[0] - shift_HARPS;
                double computedFWHM2 = psf_fwhmx2 * stepccf;

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "------------------------------------------- \r\n";
                    txtOut.Text = txtOut.Text + "RV (gaussien) : " + computed_RV.ToString("0.000") + " km/s \r\n";

                    txtOut.Text = txtOut.Text + "RV (parabolique) : " + computed_minm_RV.ToString("0.000") + " km/s \r\n";

                    txtOut.Text = txtOut.Text + "FWHM : " + computedFWHM2.ToString("0.00") + " km/s \r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "------------------------------------------- \r\n";
                    txtOut.Text = txtOut.Text + "RV (gaussian): " + computed_RV.ToString("0.000") + " km/s \r\n";

                    txtOut.Text = txtOut.Text + "RV (parabolic): " + computed_minm_RV.ToString("0.000") + " km/s \r\n";

                    txtOut.Text = txtOut.Text + "FWHM: " + computedFWHM2.ToString("0.00") + " km/s \r\n";
                }

                RV1 = computed_RV;
                RV2 = computed_minm_RV;

                // sauvegarde de la CCF cumulee
                FileIO fi3 = new FileIO();
                int length2 = ccf_total.Length;
                fi3.spectre = new double[length2, 2];

                for (int i = 0; i < length2; i++)
                {
                    fi3.spectre[i, 0] = RV_total[i];
                    fi3.spectre[i, 1] = ccf_total[i];
                }

                // RV1 and RV2 are already assigned at this point, so a failed save returns false
                // with them set.
                string output = path + nom_CCF + "full.dat";
                if (fi3.SauveSpectre(output, length2) != 0)
                    return false;

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "CCF cumulée : " + output + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "cumulated CCF: " + output + "\r\n";
                }

                txtOut.Text = txtOut.Text + "------------------------------------------- \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Cross correlation function
        /// </summary>
        /// <param name="sp_wave"></param>
        /// <param name="sp_flux"></param>
        /// <param name="ll1"></param>
        /// <param name="ll2"></param>
        /// <param name="pondera"></param>
        /// <param name="targetRV"></param>
        /// <param name="widthccf"></param>
        /// <param name="stepccf"></param>
        /// <param name="vrange"></param>
        /// <param name="ccf"></param>
        private void correl_CCF(double[] sp_wave, double[] sp_flux, 
                                double[] ll1, double[] ll2, double[] pondera,
                                double targetRV, double widthccf, double stepccf,
                                ref double[] vrange, ref double[] ccf)
        {
            // Builds the velocity axis from targetRV - widthccf to targetRV + widthccf in steps of
            // stepccf. For each velocity it adds, over every mask line, the line's weight times
            // the flux inside its window shifted by (1 + v / c). Absorption lines at the matching
            // velocity lower the sum, so the CCF shows a dip there. stepccf must be positive, or
            // the counting loop never ends.
            int num_v = 0, i = 0;
            double v = targetRV - widthccf;

            while (v <= targetRV + widthccf)
            {
                v = v + stepccf;
                num_v++;
            }

            // The first loop counts steps and the second repeats the same additions to fill the
            // array, so both reach the same count. Example: targetRV 0, widthccf 1 and stepccf 0.5
            // give -1, -0.5, 0, 0.5, 1; rounding in the repeated sums decides whether the last
            // value is kept.
            vrange = new double[num_v];
            num_v = 0;
            v = targetRV - widthccf;

            while (v <= targetRV + widthccf)
            {
                vrange[num_v] = v;
                v = v + stepccf;
                num_v++;
            }

            ccf = new double[vrange.Length];
            int poscount = 0;
            // Speed of light in km/s, so velocities here are in km/s.
            double light_kms = 299792.46;

            int now_pixel1 = 0;
            int now_pixel2 = sp_wave.Length - 1;
            // Pixel positions assume a uniform wavelength step equal to the first one, with
            // sp_wave[0] at pixel 0.
            double pixel_wave = sp_wave[1] - sp_wave[0];

            for (i = 0; i < vrange.Length; i++)
            {
                double v_ = vrange[i];

                for (int l = 0; l < ll1.Length; l++)
                {
                    double ll1_ = ll1[l] * (1.0 + v_ / light_kms);
                    double ll2_ = ll2[l] * (1.0 + v_ / light_kms);
                    // A line counts only if its whole shifted window lies strictly inside the
                    // spectrum's wavelength range; now_pixel1 and now_pixel2 stay at the two ends.
                    if (ll1_ > sp_wave[now_pixel1] && ll2_ < sp_wave[now_pixel2])
                    {
                        double l12_ = (ll1_ - sp_wave[0]) / pixel_wave;
                        double l22_ = (ll2_ - sp_wave[0]) / pixel_wave;

                        // Pixel k covers positions k - 0.5 to k + 0.5; whole pixels strictly
                        // between the rounded ends are summed and the end pixels add the fraction
                        // of them inside the window. Example: l12_ 10.3 and l22_ 13.8 give ndm 10
                        // and ndp 14; pixels 11 to 13 count fully, pixel 10 by 0.2 and pixel 14 by
                        // 0.3, 3.5 pixels in all. Math.Round sends halves to even, and an edge at
                        // exactly 10.5 still gets weight 0 for pixel 10.
                        int ndm = (int)Math.Round(l12_);
                        int ndp = (int)Math.Round(l22_);

                        double sum = 0.0;
                        if (ndm + 1 <= sp_flux.Length - 1 && ndp <= sp_flux.Length - 1 
                        && ndm + 1 >= 0 && ndp >= 0)
                        {
                            for (int m = ndm + 1; m < ndp; m++)
                            {
                                sum = sum + sp_flux[m];
                            }
                            // The window sum, weighted by the line's pondera, adds to the CCF
                            // value of this velocity; poscount advances once per velocity, in step
                            // with i.
                            ccf[poscount] = ccf[poscount] + pondera[l] *
                                (sum + (ndm + 0.5 - l12_) * sp_flux[ndm] + (l22_ - ndp + 0.5) * sp_flux[ndp]);
                        }
                    }
                }
                poscount++;
            }
        }

        /// <summary>
        /// Cross correlation function for the FPI
        /// </summary>
        /// <param name="sp_wave"></param>
        /// <param name="sp_flux"></param>
        /// <param name="ll1"></param>
        /// <param name="ll2"></param>
        /// <param name="pondera"></param>
        /// <param name="targetRV"></param>
        /// <param name="widthccf"></param>
        /// <param name="stepccf"></param>
        /// <param name="vrange"></param>
        /// <param name="ccf"></param>
        private void correl_CCF_FPI(double[] sp_wave, double[] sp_flux,
                                double[] ll1, double[] ll2, double[] pondera,
                                double targetRV, double widthccf, double stepccf,
                                ref double[] vrange, ref double[] ccf)
        {
            // Same computation as correl_CCF, step for step; the two share no code, so a change to
            // one does not reach the other.
            int num_v = 0, i = 0;
            double v = targetRV - widthccf;

            while (v <= targetRV + widthccf)
            {
                v = v + stepccf;
                num_v++;
            }

            vrange = new double[num_v];
            num_v = 0;
            v = targetRV - widthccf;

            while (v <= targetRV + widthccf)
            {
                vrange[num_v] = v;
                v = v + stepccf;
                num_v++;
            }

            ccf = new double[vrange.Length];
            int poscount = 0;
            double light_kms = 299792.46;

            int now_pixel1 = 0;
            int now_pixel2 = sp_wave.Length - 1;
            double pixel_wave = sp_wave[1] - sp_wave[0];

            for (i = 0; i < vrange.Length; i++)
            {
                double v_ = vrange[i];

                for (int l = 0; l < ll1.Length; l++)
                {
                    double ll1_ = ll1[l] * (1.0 + v_ / light_kms);
                    double ll2_ = ll2[l] * (1.0 + v_ / light_kms);
                    if (ll1_ > sp_wave[now_pixel1] && ll2_ < sp_wave[now_pixel2])
                    {
                        double l12_ = (ll1_ - sp_wave[0]) / pixel_wave;
                        double l22_ = (ll2_ - sp_wave[0]) / pixel_wave;

                        int ndm = (int)Math.Round(l12_);
                        int ndp = (int)Math.Round(l22_);

                        double sum = 0.0;
                        if (ndm + 1 <= sp_flux.Length - 1 && ndp <= sp_flux.Length - 1 
                        && ndm + 1 >= 0 && ndp >= 0)
                        {
                            for (int m = ndm + 1; m < ndp; m++)
                            {
                                sum = sum + sp_flux[m];
                            }
                            ccf[poscount] = ccf[poscount] + pondera[l] *
                                (sum + (ndm + 0.5 - l12_) * sp_flux[ndm] + (l22_ - ndp + 0.5) * sp_flux[ndp]);
                        }
                    }
                }
                poscount++;
            }
        }

        /// <summary>
        /// Compute padded spectrum
        /// </summary>
        /// <param name="sp_wave"></param>
        /// <param name="sp_flux"></param>
        /// <param name="sp_wave2"></param>
        /// <param name="sp_flux2"></param>
        /// <param name="wpad"></param>
        private void padd_CCF(double[] sp_wave, double[] sp_flux,
                              ref double[] sp_wave2, ref double[] sp_flux2,
                              int wpad)
        {
            // Returns a copy of the spectrum with wpad extra samples before and after, spaced by
            // the first wavelength step and filled with one flux value, the sample 150 from the
            // end of sp_flux. The result has sp_wave.Length + 2 * wpad points: 1000 samples with
            // wpad 50 give 1100, the first at sp_wave[0] - 50 * step. sp_flux must hold at least
            // 150 values.
            Processing P = new Processing();

            double[] wave_ = new double[sp_wave.Length];
            sp_wave.CopyTo(wave_,0);

            P.hmedian(ref wave_);

            double median_ = sp_flux[sp_flux.Length - 150];
            double adsu = sp_wave[1] - sp_wave[0];

            // The three counting loops simply add wpad, the spectrum length and wpad into klm.
            int klm = 0;
            int zem = 0;

            while (zem < wpad)
            {
                zem++;
                klm++;
            }

            int now = 0;
            while (now < sp_wave.Length)
            {
                now++;
                klm++;
            }

            int pd = 0;
            while (pd < wpad)
            {
                pd++;
                klm++;
            }

            sp_wave2 = new double[klm];
            sp_flux2 = new double[klm];

            klm = 0;
            int u = 0;
            while (u < wpad)
            {
                // Left padding climbs toward the data: u = 0 is wpad steps below sp_wave[0] and u
                // = wpad - 1 one step below.
                sp_wave2[klm] = sp_wave[0] - (wpad - u) * adsu;
                sp_flux2[klm] = median_;
                u++;
                klm++;
            }

            int tg = 0;
            while (tg < sp_wave.Length)
            {
                sp_wave2[klm] = sp_wave[tg];
                sp_flux2[klm] = sp_flux[tg];
                tg++;
                klm++;
            }

            u = 0;
            while (u < wpad)
            {
                // Right padding starts one step above the last wavelength.
                sp_wave2[klm] = sp_wave[sp_wave.Length - 1] + (u + 1) * adsu;
                sp_flux2[klm] = median_;
                u++;
                klm++;
            }
        }
        

        /// <summary>
        /// Fits a Gaussian to a CCF whose feature is a dip: the profile is flipped into a peak,
        /// seeded and passed to Fit_CCF. psf_posx is the fitted centre as a fractional sample index
        /// and psf_fwhmx is 1.665109 * sqrt(p[2]) in samples; callers turn both into velocities
        /// with stepccf.
        /// </summary>
        public void RV_CCF(double[] profil, ref double psf_fwhmx, ref double psf_posx)
        {
            // Gaussian fitting ...
            double[] icf = new double[profil.Length];
            double[] p = new double[4];
            double ecart = 0.0;

            int elementnbr = profil.Length;

            // CCF profile centered on 0 ...
            double moy1 = (profil[0] + profil[profil.Length - 1]) / 2.0;
            // icf = 2.2 * moy1 - profil, with moy1 the mean of the two end values, turns a dip
            // into a peak over a baseline near 1.2 * moy1. Example: moy1 100 turns an end value of
            // 100 into 120 and a dip of 60 into 160.
            for (int i = 0; i < elementnbr; i++)
            {
                icf[i] = moy1 - profil[i] + 1.2 * moy1;
            }

            // Starting guesses: height above baseline, index of the highest point, width term 900
            // (square root 30 samples), and a baseline from the ends.
            p[0] = -32000;
            p[1] = 0;
            for (int i = 0; i < elementnbr; i++)
            {
                if (icf[i] > p[0])
                {
                    p[0] = icf[i];
                    p[1] = i;
                }
            }
            p[2] = Math.Pow(30.0,2);
            p[3] = (icf[0] + icf[elementnbr - 1]) / 2.0;
            p[0] = p[0] - p[3];

            Fit_CCF(elementnbr, icf, p, ref ecart);

            double psf_fwhmx_temp = Math.Sqrt(p[2]);
            double psf_fwhmx_temp2 = 1.665109 * psf_fwhmx_temp;

            psf_fwhmx = psf_fwhmx_temp2;
            psf_posx = p[1];
        }

        /// <summary>
        /// Returns the index of the first smallest value as a double; values of 100000 or more are
        /// never chosen, leaving 0 if all are that large.
        /// </summary>
        public void MIN_CCF(double[] profil, ref double x_min)
        {
            int elementnbr = profil.Length;

            double double_min = 100000;
            int min_ = 0;
            for (int i = 0; i < elementnbr; i++)
            {
                if (profil[i] < double_min)
                {
                    min_ = i;
                    double_min = profil[i];
                }
            }

            x_min = (double)min_;
        }
        /// <summary>
        /// Takes the index of the smallest value and moves it by -b / a, computed from the negated
        /// samples at that index and 6 either side; the minimum must lie at least 6 from both ends
        /// of profil.
        /// </summary>
        public void PARABOLA_CCF(double[] profil, ref double x_min)
        {
            int elementnbr = profil.Length;

            double double_min = 100000;
            int min_ = 0;
            for (int i = 0; i < elementnbr; i++)
            {
                if (profil[i] < double_min)
                {
                    min_ = i;
                    double_min = profil[i];
                }
            }

            double[] y = new double[3];
            y[0] = -profil[min_-6];
            y[1] = -profil[min_];
            y[2] = -profil[min_+6];

            double b = 0.5 * (y[2] - y[0]);
            double a = (y[2] + y[0] - 2 * y[1]);

            x_min = (double)(min_) - b/a;
        }

        /// <summary>
        /// Least-squares fit of y[i] to p[0] * exp(-(i - p[1])^2 / p[2]) + p[3], changing one
        /// parameter at a time. Each trial multiplies a parameter by (1 - fg2[j]); a worse trial
        /// restores it and halves and reverses that step, a better one keeps it and grows the step
        /// by 1.2. Passes repeat until the residual sum changes by less than 2e-5 relative, reaches
        /// zero, 250 passes have run, or p[2] drops below 0.05. ecart is the residual RMS over n -
        /// 4 degrees of freedom.
        /// </summary>
        private void Fit_CCF(int n, double[] y, double[] p, ref double ecart)
        {
            int fg, j, i, count;
            double chi2 = 0.0, ok = 0.0;
            double st, test, tr, pt, gt, lt, tt, zz;

            double[] fg2 = new double[4];

            // Step fractions start at 0.5, so the first trial of each parameter halves it; after a
            // reversal the next trial is 1.25 times it.
            ecart = 1;
            fg = 4;
            test = 0.00002;
            tr = 0.5;
            st = 250;

            for (j = 0; j < fg; j++)
            {
                fg2[j] = tr;
            }

            count = 0;
            chi2 = 1e10;

            do
            {
                for (j = 0; j < fg; j++)
                {
                    // Trials are multiples of gt, so a parameter that is exactly zero, such as a
                    // centre at index 0, never moves.
                    gt = p[j];
                    do
                    {
                        ok = 0;

                        for (i = 0; i < n; i++)
                        {
                            lt = i;
                            // The width guard returns with the current parameters before p[2] gets
                            // near zero in the division.
                            if (p[2] < 0.05) return ;
                            pt = p[0] * Math.Exp(-(lt - p[1]) * (lt - p[1]) / p[2]);
                            pt = pt + p[3];
                            ok = ok + (y[i] - pt) * (y[i] - pt);
                        }
                        tt = ok;
                        p[j] = gt * (1 - fg2[j]);

                        ok = 0;
                        for (i = 0; i < n; i++)
                        {
                            lt = i;
                            if (p[2] < 0.05) return ;
                            pt = p[0] * Math.Exp(-(lt - p[1]) * (lt - p[1]) / p[2]);
                            pt = pt + p[3];
                            ok = ok + (y[i] - pt) * (y[i] - pt);
                        }
                        ecart = Math.Sqrt(ok / (Convert.ToDouble(n) - Convert.ToDouble(fg)));

                        zz = ok;

                        // zz and ok hold the same trial sum; an equal sum changes nothing and,
                        // like an improvement, ends the inner loop.
                        if (ok > tt) fg2[j] = -fg2[j] / 2.0;
                        if (zz < tt) fg2[j] = 1.2 * fg2[j];
                        if (zz > tt) p[j] = gt;
                    }
                    while (zz > tt);
                }
                count++;
                if (count == st) return ;

                if (ok == 0) return;
                // Relative change of the sum between passes; chi2 starts at 1e10, so the first
                // pass does not stop here.
                if (Math.Abs((chi2 - ok) / ok) < test) return ;
                chi2 = ok;
            }
            while (true);
        }

    }
}
