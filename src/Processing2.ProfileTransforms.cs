/*
 * Applies single-spectrum and two-spectrum operations to two-column spectra, with the first column
 * holding the wavelength and the second the value: AB magnitude conversion, constant-step
 * resampling, wavelength scaling, powers, limiting-magnitude and signal-to-noise computation,
 * Gaussian smoothing, absorption scaling, inversion, reversal, vacuum/air wavelength conversion
 * and batch normalisation. Every method follows the same path: it builds file names from path plus
 * a base name, loads through a fresh FileIO into its spectre array, changes that array or a copy,
 * then saves under the output name. Progress is appended to the supplied TextBox. Missing files
 * and exceptions are reported in a MessageBox, and each method returns false on any failure. No
 * state is shared between calls, so the methods can be called in any order.
 */
namespace dalsavan
{
    partial class Processing2
    {
        // =============================================================================
        // Conversion du flux en magnitude AB
        // =============================================================================
        public bool make_mag(string path, string nom_in, string nom_out, System.Windows.Forms.TextBox txtOut)
        {
            // Converts each flux value of a FITS spectrum to an AB magnitude, keeping the
            // wavelength column unchanged. It returns false when the file is missing, when loading
            // reports a nonzero code, or when an exception is caught.
            try
            {
                // The name is plain string concatenation, so path must already end with a
                // directory separator and nom_in must not carry the extension.
                string entree = path + nom_in + Global.FITS;
                FileIO cf = new FileIO();
                MathUtil mu = new MathUtil();

                if (System.IO.File.Exists(entree))
                {
                    int nbpts = 0;
                    // ChargeSpectreFits fills cf.spectre and sets nbpts to its row count. A
                    // nonzero return aborts here with no message, unlike the missing-file branch.
                    if (cf.ChargeSpectreFits(entree, ref nbpts) != 0) { return false; }

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre d'entrée : " + entree + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Input spectrum: " + entree + "\r\n"; }
                    // Moving the caret to the end and scrolling keeps the newest line visible.
                    // DoEvents lets the form repaint while this work runs on the UI thread.
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    //calcul
                    for (int i = 0; i < nbpts; i++)
                    {
                        double f = cf.spectre[i, 1];
                        // Turns per-wavelength flux into per-frequency flux by multiplying by λ²
                        // and dividing by the constant. For example, f = 1e-15 at λ = 5000 gives
                        // fnu ≈ 8.339e-27, and the magnitude below is about 16.60.
                        double fnu = f * System.Math.Pow(cf.spectre[i, 0], 2.0) / 2.9979e18;

                        // The logarithm is undefined for zero or negative flux, so such points are
                        // written as 0. A maintainer reading the output cannot tell these points
                        // from a real magnitude of 0.
                        if (f <= 0.0)
                            cf.spectre[i, 1] = 0.0;
                        else
                            cf.spectre[i, 1] = -2.5 * System.Math.Log10(fnu) - 48.6;
                    }

                    string sortie = path + nom_out + Global.FITS;
                    // Writes the first nbpts rows of the modified cf.spectre, so the output has
                    // exactly as many points as the input.
                    cf.SauveSpectreFits(sortie, nbpts);

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre de sortie : " + sortie + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Output spectrum: " + sortie + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + entree + " n'est pas trouvé."); return false; }
            }
            catch (System.Exception exc) { System.Windows.Forms.MessageBox.Show("Erreur : " + exc.Message); return false; }

            return true;
        }
        // =============================================================================
        // Rééchantillonage constant
        // =============================================================================
        public bool make_resample(string path, string nom_in, string nom_out, double pas, System.Windows.Forms.TextBox txtOut)
        {
            // Resamples a FITS spectrum onto a regular wavelength grid with step pas, from the
            // first to the last input wavelength. It uses lin_inter for the values and returns
            // false on the same failures as the other single-file methods.
            try
            {
                string entree = path + nom_in + Global.FITS;
                FileIO cf = new FileIO();
                MathUtil mu = new MathUtil();

                if (System.IO.File.Exists(entree))
                {
                    int nbpts = 0;
                    if (cf.ChargeSpectreFits(entree, ref nbpts) != 0) { return false; }

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre d'entrée : " + entree + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Input spectrum: " + entree + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    //calcul
                    double l1 = cf.spectre[0, 0];
                    // The grid runs from the first row to the last row. This assumes the
                    // wavelength column is ascending and that at least one point was loaded.
                    double l2 = cf.spectre[nbpts - 1, 0];

                    // The input is copied into separate arrays because cf.spectre is replaced by a
                    // new array further down. Without the copy, the source data would be lost
                    // before interpolation.
                    double[] xx = new double[nbpts];
                    double[] yy = new double[nbpts];
                    for (int j = 0; j < nbpts; j++)
                    {
                        xx[j] = cf.spectre[j, 0];
                        yy[j] = cf.spectre[j, 1];
                    }

                    //combien de points dans le spectre
                    int ii = 0;
                    // First pass only counts the grid points, so the output array can be sized.
                    // pas must be positive or this loop never ends. With l1 = 4000, l2 = 4010 and
                    // pas = 2.5 it counts 5 points. Accumulated rounding in l can drop the final
                    // point when l2 - l1 is not an exact multiple of pas.
                    for (double l = l1; l <= l2; l = l + pas)
                    {
                        ii++;
                    }

                    // Replacing the array discards the loaded data. From here on, cf.spectre is
                    // the output buffer of ii rows.
                    cf.spectre = new double[ii, 2];

                    ii = 0;
                    // This loop must step exactly like the counting loop, including the same
                    // floating-point accumulation. Otherwise ii would no longer match the array
                    // size allocated above.
                    for (double l = l1; l <= l2; l = l + pas)
                    {
                        // l never exceeds l2, which is the last input wavelength. So the search
                        // inside lin_inter always finds a bracketing pair when there are at least
                        // two input points.
                        double ff = lin_inter(nbpts, l, xx, yy);

                        cf.spectre[ii, 0] = l;
                        cf.spectre[ii, 1] = ff;

                        ii++;
                    }

                    string sortie = path + nom_out + Global.FITS;
                    // After the loop, ii equals the number of grid points written, which is the
                    // row count that is saved.
                    cf.SauveSpectreFits(sortie, ii);

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre de sortie : " + sortie + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Output spectrum: " + sortie + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + entree + " n'est pas trouvé."); return false; }
            }
            catch (System.Exception exc) { System.Windows.Forms.MessageBox.Show("Erreur : " + exc.Message); return false; }

            return true;
        }
        // =============================================================================
        // Mise a l'echelle de l'axe wave
        // =============================================================================
        public bool wave_scale(string path, string nom_in, string nom_out, double coef, System.Windows.Forms.TextBox txtOut)
        {
            // Multiplies every wavelength by coef and leaves the values untouched. The result is
            // saved under nom_out.
            try
            {
                string entree = path + nom_in + Global.FITS;
                FileIO cf = new FileIO();

                if (System.IO.File.Exists(entree))
                {
                    int nbpts = 0;
                    if (cf.ChargeSpectreFits(entree, ref nbpts) != 0) { return false; }

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre d'entrée : " + entree + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Input spectrum: " + entree + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    //calcul
                    for (int i = 0; i < nbpts; i++)
                    {
                        // For example, coef = 1.001 moves 6000 to 6006. A negative coef reverses
                        // the order of the wavelength axis.
                        cf.spectre[i, 0] = coef * cf.spectre[i, 0];
                    }

                    string sortie = path + nom_out + Global.FITS;
                    cf.SauveSpectreFits(sortie, nbpts);

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre de sortie : " + sortie + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Output spectrum: " + sortie + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + entree + " n'est pas trouvé."); return false; }
            }
            catch (System.Exception exc) { System.Windows.Forms.MessageBox.Show("Erreur : " + exc.Message); return false; }

            return true;
        }
        // =============================================================================
        // puissance de l'ordonnee
        // =============================================================================
        public bool l_power(string path, string nom_in, string nom_out, double power, System.Windows.Forms.TextBox txtOut)
        {
            // Raises every value of a FITS spectrum to the given power, keeping wavelengths, and
            // saves the result.
            try
            {
                string entree = path + nom_in + Global.FITS;
                FileIO cf = new FileIO();
                if (System.IO.File.Exists(entree))
                {
                    int nbpts = 0;
                    if (cf.ChargeSpectreFits(entree, ref nbpts) != 0) { return false; }

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre d'entrée : " + entree + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Input spectrum: " + entree + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    //calcul
                    for (int i = 0; i < nbpts; i++)
                    {
                        // Zero values are written as 1.0 instead of being passed to Math.Pow.
                        // Otherwise, 4 with power 0.5 gives 2. Math.Pow returns NaN for a negative
                        // value with a non-integer power.
                        if (cf.spectre[i, 1] != 0)
                            cf.spectre[i, 1] = System.Math.Pow(cf.spectre[i, 1], power);
                        else
                            cf.spectre[i, 1] = 1.0;
                    }

                    string sortie = path + nom_out + Global.FITS;
                    cf.SauveSpectreFits(sortie, nbpts);

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre de sortie : " + sortie + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Output spectrum: " + sortie + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + entree + " n'est pas trouvé."); return false; }
            }
            catch (System.Exception exc) { System.Windows.Forms.MessageBox.Show("Erreur : " + exc.Message); return false; }

            return true;
        }
        // =============================================================================
        // Calcul de RSB a partir de spectre de magnitude limite
        // =============================================================================
        public bool l_limit_mag(string path, string nom_magnitude, string nom_RSB, double RSB_target, string nom_out, System.Windows.Forms.TextBox txtOut)
        {
            // Combines a limiting-magnitude spectrum with an SNR spectrum to produce, on the SNR
            // spectrum's wavelength grid, the magnitude reached at the target SNR. RSB_target
            // values of zero or below are replaced by 1.
            try
            {
                FileIO cf = new FileIO();
                Processing CP = new Processing();

                // Each load overwrites cf.spectre, so the first spectrum must be copied into its
                // own array before the second file is read.
                double[,] mag, rsb;
                
                //mag
                string entree1 = path + nom_magnitude + Global.FITS;
                if (System.IO.File.Exists(entree1))
                {
                    int nbpts = 0;
                    if (cf.ChargeSpectreFits(entree1, ref nbpts) != 0) { return false; }

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre magnitude : " + entree1 + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Magnitude spectrum: " + entree1 + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    mag = new double[nbpts, 2];

                    for (int i = 0; i < nbpts; i++)
                    {
                        mag[i, 0] = cf.spectre[i, 0];
                        mag[i, 1] = cf.spectre[i, 1];
                    }
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + entree1 + " n'est pas trouvé."); return false; }
                
                //rsb
                string entree2 = path + nom_RSB + Global.FITS;
                if (System.IO.File.Exists(entree2))
                {
                    int nbpts = 0;
                    // After this second load, cf.spectre holds the SNR spectrum with its own row
                    // count. The loop below reuses it as the output buffer, which is why it has
                    // room for n rows.
                    if (cf.ChargeSpectreFits(entree2, ref nbpts) != 0) { return false; }

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre RSB : " + entree2 + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "SNR spectrum: " + entree2 + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    rsb = new double[nbpts, 2];

                    for (int i = 0; i < nbpts; i++)
                    {
                        rsb[i, 0] = cf.spectre[i, 0];
                        rsb[i, 1] = cf.spectre[i, 1];
                    }
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + entree2 + " n'est pas trouvé."); return false; }

                //calcul
                double[,] mag_zoom = new double[0, 0];

                //zoom du spectre de magnitude limite sur celui du rsb
                CP.SameBase(rsb, mag, ref mag_zoom, false);

                // SameBase is called with the SNR spectrum first and the magnitude spectrum
                // second. The loop below reads mag_zoom row by row alongside rsb, so it needs
                // mag_zoom to have at least as many rows as rsb.
                if (RSB_target <= 0)
                    RSB_target = 1.0;
                // The output length follows the SNR spectrum, not the magnitude spectrum.
                int n = rsb.GetLength(0);
                for (int i = 0; i < n; i++)
                {
                    // Points with zero or negative SNR become 0, because the logarithm is
                    // undefined for them. For example, an SNR of 100, a target of 10 and a
                    // magnitude of 20 give 2.5 × 1 + 20 = 22.5.
                    if (rsb[i, 1] <= 0)
                        cf.spectre[i, 1] = 0;
                    else
                        cf.spectre[i, 1] = 2.5 * System.Math.Log10(rsb[i, 1] / RSB_target) + mag_zoom[i, 1];
                    // The wavelength is copied from rsb. After the load above it already holds the
                    // same value, so the row stays consistent with its magnitude.
                    cf.spectre[i, 0] = rsb[i, 0];
                }

                string sortie = path + nom_out + Global.FITS;
                // Saves n rows, matching the row count of the SNR spectrum.
                cf.SauveSpectreFits(sortie, n);

                if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre de sortie : " + sortie + "\r\n"; }
                else { txtOut.Text = txtOut.Text + "Output spectrum: " + sortie + "\r\n"; }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

            }
            catch (System.Exception exc) { System.Windows.Forms.MessageBox.Show("Erreur : " + exc.Message); return false; }

            return true;
        }
        // =============================================================================
        // Convolution avec une gaussienne
        // =============================================================================
        public bool l_gauss(string path, string entree, string sortie, double sigma, System.Windows.Forms.TextBox txtOut)
        {
            // Smooths a FITS spectrum by convolving its values with a normalised Gaussian of
            // standard deviation sigma, in sample units, and saves it under sortie. Caught
            // exceptions are shown as the whole exception text rather than only its message.
            try
            {
                FileIO cf = new FileIO();

                //lecture du spectre source
                string nom_spectre1 = path + entree + Global.FITS;
                int n = 0;
                if (System.IO.File.Exists(nom_spectre1))
                {
                    // n is set by the load and is used below as the sample count for the
                    // convolution and the save.
                    if (cf.ChargeSpectreFits(nom_spectre1, ref n) != 0) { return false; }
                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre d'entrée : " + nom_spectre1 + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Input spectrum: " + nom_spectre1 + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + nom_spectre1 + " n'est pas trouvé."); return false; }

                //1) calcul d'un kernel gaussien
                double[] kernel = new double[900];
                // The kernel spans about six sigma on each side. For sigma = 2, larg = 25 and mid
                // = 12, so offsets run from -12 to +12. A width of at least 3 is enforced, and an
                // even width is made odd so that one tap sits at the centre.
                int larg = (int)(12 * sigma + 1);
                if (larg < 3) { larg = 3; }
                if (larg % 2 == 0) { larg = larg + 1; }
                int mid = (larg - 1) / 2;
                // mid is kept at 2 or more, which only changes the centre for the smallest widths.
                if (mid < 2) { mid = 2; }

                double sum = 0.0;
                for (int i = 0; i < larg; i++)
                {
                    double va = i - mid;
                    // Weights are unnormalised Gaussian values. Dividing them by their sum in the
                    // next loop makes them add up to 1, so a flat spectrum keeps its level after
                    // smoothing.
                    kernel[i] = System.Math.Exp(-va * va / 2.0 / sigma / sigma);
                    sum = sum + kernel[i];
                }
                for (int i = 0; i < larg; i++)
                {
                    kernel[i] = kernel[i] / sum;
                }

                //2) convolution
                double[] fill_yy = new double[n];
                // Results go into fill_yy rather than straight into cf.spectre. This way, every
                // output point is computed from the unsmoothed input.
                for (int i = 0; i < n; i++)
                {
                    double sum2 = 0.0;
                    for (int i2 = 0; i2 < larg; i2++)
                    {
                        // Indices past either end are mirrored about the edge sample without
                        // repeating it. With n = 10, bin -2 becomes 2 and bin 11 becomes 7.
                        int bin = i + i2 - mid;
                        if (bin < 0) { bin = -bin; }
                        if (bin > n - 1) { bin = 2 * n - bin - 2; }
                        sum2 = sum2 + kernel[i2] * cf.spectre[bin, 1];
                    }
                    fill_yy[i] = sum2;
                }
                // Only the value column is replaced, so the wavelengths stay as loaded.
                for (int i = 0; i < n; i++)
                    cf.spectre[i, 1] = fill_yy[i];

                //3) sauvegard
                string nom_spectre2 = path + sortie + Global.FITS;
                cf.SauveSpectreFits(nom_spectre2, n);

                //rapport
                if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre de sortie : " + nom_spectre2 + "\r\n"; }
                else { txtOut.Text = txtOut.Text + "Output spectrum: " + nom_spectre2 + "\r\n"; }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // Success is returned from inside the try block. Every failure path returns false,
                // either directly or from the catch.
                return true;
            }
            catch (System.Exception exc) { System.Windows.Forms.MessageBox.Show("Erreur : " + exc); return false; }

        }
        // =============================================================================
        // calcul RSB
        // =============================================================================
        public bool l_rsb(string path, string nom_signal, string nom_noise, double t1, double t2, double ns, string nom_out, System.Windows.Forms.TextBox txtOut)
        {
            // Builds an SNR spectrum on the noise spectrum's wavelength grid, scaling the ratio of
            // the signal, matched through SameBase, to the noise. It uses ns, t1 and t2 in a fixed
            // formula.
            try
            {
                FileIO cf = new FileIO();
                Processing CP = new Processing();

                // Each load overwrites cf.spectre, so both inputs are copied into their own arrays
                // first.
                double[,] signal, noise;

                //signal
                string entree1 = path + nom_signal + Global.FITS;
                if (System.IO.File.Exists(entree1))
                {
                    int nbpts = 0;
                    if (cf.ChargeSpectreFits(entree1, ref nbpts) != 0) { return false; }

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre signal : " + entree1 + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Signal spectrum: " + entree1 + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    signal = new double[nbpts, 2];

                    for (int i = 0; i < nbpts; i++)
                    {
                        signal[i, 0] = cf.spectre[i, 0];
                        signal[i, 1] = cf.spectre[i, 1];
                    }
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + entree1 + " n'est pas trouvé."); return false; }

                //noise
                string entree2 = path + nom_noise + Global.FITS;
                if (System.IO.File.Exists(entree2))
                {
                    int nbpts = 0;
                    if (cf.ChargeSpectreFits(entree2, ref nbpts) != 0) { return false; }

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre bruit : " + entree2 + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Noise spectrum: " + entree2 + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    noise = new double[nbpts, 2];

                    for (int i = 0; i < nbpts; i++)
                    {
                        noise[i, 0] = cf.spectre[i, 0];
                        noise[i, 1] = cf.spectre[i, 1];
                    }
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + entree2 + " n'est pas trouvé."); return false; }

                //calcul
                double[,] noise_zoom = new double[0, 0];

                // The noise spectrum is passed first and the signal second. The loop reads
                // noise_zoom row by row against noise, so it relies on noise_zoom having at least
                // noise's row count.
                CP.SameBase(noise, signal, ref noise_zoom, false);

                // cf.spectre still holds the noise spectrum from the last load, so it has n rows
                // and serves as the output buffer.
                int n = noise.GetLength(0);
                for (int i = 0; i < n; i++)
                {
                    // Zero or negative noise gives 0 to avoid dividing by it. For example, ns = 4,
                    // t1 = 60 and t2 = 1800 give 2 × 60 / 1 = 120 times the signal-to-noise ratio.
                    // t1 and t2 must be nonzero.
                    if (noise[i, 1] <= 0)
                        cf.spectre[i, 1] = 0;
                    else
                        cf.spectre[i, 1] = System.Math.Sqrt(ns) * (3600.0 / t1) / System.Math.Sqrt(3600.0 / t2 / 2.0) * noise_zoom[i, 1] / noise[i, 1];
                    // The output keeps the noise spectrum's wavelengths.
                    cf.spectre[i, 0] = noise[i, 0];
                }

                string sortie = path + nom_out + Global.FITS;
                cf.SauveSpectreFits(sortie, n);

                if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre RSB : " + sortie + "\r\n"; }
                else { txtOut.Text = txtOut.Text + "SNR spectrum: " + sortie + "\r\n"; }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

            }
            catch (System.Exception exc) { System.Windows.Forms.MessageBox.Show("Erreur : " + exc.Message); return false; }

            return true;
        }
        // =============================================================================
        // Multiplication de la transmission absorbption (0..1) par le facteur
        // =============================================================================
        public bool l_scale_abs(string path, string nom_in, string nom_out, double facteur, System.Windows.Forms.TextBox txtOut)
        {
            // Scales the depth of an absorption profile: each value T becomes 1 - (1 - T) ×
            // facteur. The wavelengths are kept.
            try
            {
                string entree = path + nom_in + Global.FITS;
                FileIO cf = new FileIO();
                if (System.IO.File.Exists(entree))
                {
                    int nbpts = 0;
                    if (cf.ChargeSpectreFits(entree, ref nbpts) != 0) { return false; }

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre d'entrée : " + entree + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Input spectrum: " + entree + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    //calcul
                    for (int i = 0; i < nbpts; i++)
                    {
                        // A transmission of 0.8 with factor 2 becomes 0.6. A transmission of 0.4
                        // with factor 2 would become -0.2, which the next step clamps to 0.
                        cf.spectre[i, 1] = 1.0 - (1.0 - cf.spectre[i, 1]) * facteur;
                        // Only the lower bound is enforced. A factor below zero can push values
                        // above 1, and they are kept as they are.
                        if (cf.spectre[i, 1] < 0.0)
                            cf.spectre[i, 1] = 0.0;
                    }

                    string sortie = path + nom_out + Global.FITS;
                    cf.SauveSpectreFits(sortie, nbpts);

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre de sortie : " + sortie + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Output spectrum: " + sortie + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + entree + " n'est pas trouvé."); return false; }
            }
            catch (System.Exception exc) { System.Windows.Forms.MessageBox.Show("Erreur : " + exc.Message); return false; }

            return true;
        }

        // =============================================================================
        // Inversion de l'ordonnée
        // =============================================================================
        public bool l_invert(string path, string nom_in, string nom_out, System.Windows.Forms.TextBox txtOut)
        {
            // Replaces each value by its reciprocal, keeping wavelengths. For example, 4 becomes
            // 0.25.
            try
            {
                string entree = path + nom_in + Global.FITS;
                FileIO cf = new FileIO();
                if (System.IO.File.Exists(entree))
                {
                    int nbpts = 0;
                    if (cf.ChargeSpectreFits(entree, ref nbpts) != 0) { return false; }

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre d'entrée : " + entree + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Input spectrum: " + entree + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    //calcul
                    for (int i = 0; i < nbpts; i++)
                    {
                        // Zero values stay 0 instead of dividing by zero.
                        if (cf.spectre[i, 1] != 0)
                            cf.spectre[i, 1] = 1.0 / cf.spectre[i, 1];
                        else
                            cf.spectre[i, 1] = 0;
                    }

                    string sortie = path + nom_out + Global.FITS;
                    cf.SauveSpectreFits(sortie, nbpts);

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre de sortie : " + sortie + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Output spectrum: " + sortie + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + entree + " n'est pas trouvé."); return false; }
            }
            catch (System.Exception exc) { System.Windows.Forms.MessageBox.Show("Erreur : " + exc.Message); return false; }

            return true;
        }
        // =============================================================================
        // Retournement du fits
        // =============================================================================
        public bool l_swap(string path, string nom_in, string nom_out, System.Windows.Forms.TextBox txtOut)
        {
            // Reverses the order of the rows of a FITS spectrum, wavelength and value together. A
            // descending wavelength axis therefore becomes ascending, and an ascending one becomes
            // descending.
            try
            {
                string entree = path + nom_in + Global.FITS;
                FileIO cf = new FileIO();
                if (System.IO.File.Exists(entree))
                {
                    int nbpts = 0;
                    if (cf.ChargeSpectreFits(entree, ref nbpts) != 0) { return false; }

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre d'entrée : " + entree + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Input spectrum: " + entree + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    //calcul
                    double[] templ = new double[nbpts];
                    double[] teml2 = new double[nbpts];
                    // The reversed rows are gathered in temporary arrays first. Reversing in place
                    // row by row would overwrite rows of the first half before they are read.
                    for (int i = 0; i < nbpts; i++)
                    {
                        templ[i] = cf.spectre[nbpts - i - 1, 0];
                        teml2[i] = cf.spectre[nbpts - i - 1, 1];
                    }
                    for (int i = 0; i < nbpts; i++)
                    {
                        cf.spectre[i, 0] = templ[i];
                        cf.spectre[i, 1] = teml2[i];
                    }

                    string sortie = path + nom_out + Global.FITS;
                    cf.SauveSpectreFits(sortie, nbpts);

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre de sortie : " + sortie + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Output spectrum: " + sortie + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + entree + " n'est pas trouvé."); return false; }
            }
            catch (System.Exception exc) { System.Windows.Forms.MessageBox.Show("Erreur : " + exc.Message); return false; }

            return true;
        }
        // =============================================================================
        // Retournement du dat
        // =============================================================================
        public bool l_swap_dat(string path, string nom_in, string nom_out, System.Windows.Forms.TextBox txtOut)
        {
            // Does the same reversal as l_swap but on text files: it reads and writes the name
            // with a ".dat" extension through ChargeSpectre and SauveSpectre, not the FITS
            // routines.
            try
            {
                string entree = path + nom_in + ".dat";
                FileIO cf = new FileIO();
                if (System.IO.File.Exists(entree))
                {
                    int nbpts = 0;
                    // A nonzero return means the text file could not be loaded, and the method
                    // returns false without a message.
                    if (cf.ChargeSpectre(entree, 2, ref nbpts) != 0) { return false; }

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre d'entrée : " + entree + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Input spectrum: " + entree + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    //calcul
                    double[] templ = new double[nbpts];
                    double[] teml2 = new double[nbpts];
                    for (int i = 0; i < nbpts; i++)
                    {
                        templ[i] = cf.spectre[nbpts - i - 1, 0];
                        teml2[i] = cf.spectre[nbpts - i - 1, 1];
                    }
                    for (int i = 0; i < nbpts; i++)
                    {
                        cf.spectre[i, 0] = templ[i];
                        cf.spectre[i, 1] = teml2[i];
                    }

                    string sortie = path + nom_out + ".dat";
                    cf.SauveSpectre(sortie, nbpts);

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre de sortie : " + sortie + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Output spectrum: " + sortie + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + entree + " n'est pas trouvé."); return false; }
            }
            catch (System.Exception exc) { System.Windows.Forms.MessageBox.Show("Erreur : " + exc.Message); return false; }

            return true;
        }
        // =============================================================================
        // Vacuum 2 Air
        // =============================================================================
        public bool l_vacuum2air(string path, string nom_in, string nom_out, System.Windows.Forms.TextBox txtOut)
        {
            //https://classic.sdss.org/dr6/algorithms/spectraldiff/SpecDiffConv.php

            try
            {
                // Converts the wavelength column of a .dat spectrum from vacuum to air by dividing
                // each wavelength by a factor built from 1/λ² and 1/λ⁴ terms. Values are left
                // unchanged.
                string entree = path + nom_in + ".dat";
                FileIO cf = new FileIO();
                if (System.IO.File.Exists(entree))
                {
                    int nbpts = 0;
                    if (cf.ChargeSpectre(entree, 2, ref nbpts) != 0) { return false; }

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre d'entrée : " + entree + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Input spectrum: " + entree + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    //calcul
                    for (int i = 0; i < nbpts; i++)
                    {
                        // For example, λ = 5000 gives a factor of about 1.00027922, so the new
                        // wavelength is about 4998.60. The factor is evaluated at the incoming
                        // wavelength, and a wavelength of 0 divides by zero.
                        cf.spectre[i, 0] = cf.spectre[i, 0] / (1.0002735182 + (131.4182 / System.Math.Pow(cf.spectre[i, 0], 2.0)) + (2.76249e8 / System.Math.Pow(cf.spectre[i, 0], 4.0)));
                    }

                    string sortie = path + nom_out + ".dat";
                    cf.SauveSpectre(sortie, nbpts);

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre de sortie : " + sortie + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Output spectrum: " + sortie + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + entree + " n'est pas trouvé."); return false; }
            }
            catch (System.Exception exc) { System.Windows.Forms.MessageBox.Show("Erreur : " + exc.Message); return false; }

            return true;
        }
        // =============================================================================
        // air 2 Vacuum
        // =============================================================================
        public bool l_air2vacuum(string path, string nom_in, string nom_out, System.Windows.Forms.TextBox txtOut)
        {
            //https://classic.sdss.org/dr6/algorithms/spectraldiff/SpecDiffConv.php

            try
            {
                // Converts the wavelength column of a .dat spectrum from air to vacuum by
                // multiplying by the same factor that l_vacuum2air divides by.
                string entree = path + nom_in + ".dat";
                FileIO cf = new FileIO();
                if (System.IO.File.Exists(entree))
                {
                    int nbpts = 0;
                    if (cf.ChargeSpectre(entree, 2, ref nbpts) != 0) { return false; }

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre d'entrée : " + entree + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Input spectrum: " + entree + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    //calcul
                    for (int i = 0; i < nbpts; i++)
                    {
                        // The factor is evaluated at the air wavelength being converted. For
                        // example, 5000 becomes about 5001.40.
                        cf.spectre[i, 0] = cf.spectre[i, 0] * (1.0002735182 + (131.4182 / System.Math.Pow(cf.spectre[i, 0], 2.0)) + (2.76249e8 / System.Math.Pow(cf.spectre[i, 0], 4.0)));
                    }

                    string sortie = path + nom_out + ".dat";
                    cf.SauveSpectre(sortie, nbpts);

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Spectre de sortie : " + sortie + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Output spectrum: " + sortie + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else { System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + entree + " n'est pas trouvé."); return false; }
            }
            catch (System.Exception exc) { System.Windows.Forms.MessageBox.Show("Erreur : " + exc.Message); return false; }

            return true;
        }
        // =============================================================================
        // normalisation
        // =============================================================================
        public bool l_norme(string path, string nom_in, string nom_out, int nb, double wave1, double wave2, System.Windows.Forms.TextBox txtOut)
        {
            // Normalises a numbered series of FITS spectra, nom_in1 to nom_inN, writing nom_out1
            // to nom_outN with the same numbers. wave1 and wave2 are passed through to
            // Compute_Normalisation. With nb of zero or less, nothing is done and true is
            // returned.
            try
            {
                FileIO cf = new FileIO();
                Processing CP = new Processing();

                // Every input file is checked before any is processed, so a missing file stops the
                // batch before any output is written.
                for (int j = 1; j <= nb; j++)
                {
                    string entree = path + nom_in + j.ToString() + Global.FITS;
                    if (System.IO.File.Exists(entree) == false)
                    {
                        if (Global.LANGUE == "FR") { System.Windows.Forms.MessageBox.Show("Le fichier " + entree + " est introuvable.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop); }
                        else { System.Windows.Forms.MessageBox.Show("File " + entree + " not found.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop); }
                        return false;
                    }
                }

                for (int j = 1; j <= nb; j++)
                {
                    //calcul
                    string entree = path + nom_in + j.ToString() + Global.FITS;
                    string sortie = path + nom_out + j.ToString() + Global.FITS;

                    int n = 0;

                    if (Global.LANGUE == "FR") { txtOut.Text = txtOut.Text + "Normalise : " + entree + "  ->  " + sortie + "\r\n"; }
                    else { txtOut.Text = txtOut.Text + "Normalize: " + entree + "  ->  " + sortie + "\r\n"; }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    // A load failure part-way through returns false, and the outputs already saved
                    // for earlier numbers remain on disk.
                    if (cf.ChargeSpectreFits(entree, ref n) != 0) { return false; }

                    // The array reference itself is passed and the same array is saved next. Any
                    // change Compute_Normalisation makes to its contents is what ends up in the
                    // output file.
                    CP.Compute_Normalisation(cf.spectre, wave1, wave2);

                    cf.SauveSpectreFits(sortie, n);
                }
            }
            catch (System.Exception exc) { System.Windows.Forms.MessageBox.Show("Erreur : " + exc.Message); return false; }

            return true;
        }

        #region "Tools"
        //==============================================================================================
        private double lin_inter(int n, double v, double[] x, double[] y)
        {
            // Linear interpolation at v over points sorted by ascending x. It finds the first
            // index i ≥ 1 with x[i] ≥ v and interpolates between points i - 1 and i.
            int i;
            for (i = 1; i < n; i++)
            {
                // The search starts at 1, so a v at or below x[1] always uses the first two
                // points. A v equal to x[0] returns y[0].
                if (x[i] >= v)
                    break;
            }
            // For example, with x = {4000, 4005}, y = {1, 3} and v = 4002.5, the result is 1 +
            // (2.5 / 5) × 2 = 2.
            return y[i - 1] + (v - x[i - 1]) / (x[i] - x[i - 1]) * (y[i] - y[i - 1]);
        }
        //==============================================================================================
        #endregion
    }
}
