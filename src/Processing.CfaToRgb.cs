using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using System.Drawing;

namespace dalsavan
{
    partial class Processing
    {

        #region agran3

        /// <summary>
        /// Enlarges p by the integer factor iscale, capped at i_out by j_out. exten interpolates
        /// each input row horizontally into one of four rows of xden, and each output row is a
        /// psi-weighted sum of those four rows. The result replaces p.pic, p.imax and p.jmax, its
        /// size is copied to im and jm, and the method returns true.
        /// </summary>
        private bool agran3(ref IMAGE p, int iscale, int imax, int jmax, int i_out, int j_out, ref int im, ref int jm)
        {
            double i1 = (double)iscale;
            double j1 = (double)iscale;
            // Holds one input row; only the first imax entries are filled.
            int xdim = 20 * imax + 2;
            int[] xi = new int[xdim];
            // Holds four interpolated rows of i_out entries each, with row r starting at r *
            // i_out.
            xdim = 160 * i_out + 2;
            double[] xden = new double[xdim];
            // Holds four blocks of iscale weights: block b, at b * iscale, is the weight of the
            // b-th of four neighbouring samples at each sub-position.
            xdim = 160 * iscale + 2;
            double[] psi = new double[xdim];
            // With a start of 2, the four-sample window k-2..k+1 in exten and the vertical window
            // both begin at index 0.
            int idep = 2;
            int jdep = 2;
            // taille de l'image résultante en fonction du facteur d'échelle
            int ifin = Math.Min(i_out, (int)(imax * i1));
            int jfin = Math.Min(j_out, (int)(jmax * j1));

            double zero;
            // An even factor shifts the sample positions by one step: iscale = 2 gives x = 0.5 and
            // 1.0, while iscale = 3 gives 0, 1/3 and 2/3.
            if (iscale == 2 * (iscale / 2)) zero = 1.0;
            else zero = 0.0;

            // calcul du kernel
            for (int i = 0; i < iscale; i++)
            {
                // These are the cubic B-spline weights, which sum to 1 for any x. At x = 0 they
                // are 1/6, 2/3, 1/6 and 0. At x = 0.5 they are 0.0208, 0.4792, 0.4792 and 0.0208.
                double x = ((double)i + zero) / i1;
                double x2 = x * x;
                double x3 = x2 * x;
                double xx1 = (1.0 - x) * (1.0 - x) * (1.0 - x);
                psi[i] = xx1 / 6.0;
                psi[iscale + i] = (0.5 * x3 - x2) + 2.0 / 3.0;
                psi[2 * iscale + i] = -0.5 * x3 + 0.5 * x2 + 0.5 * x + 1.0 / 6.0;
                psi[3 * iscale + i] = x3 / 6.0;
            }

            // pic_out starts at zero, so output rows whose source row jt reaches jmax are skipped
            // and stay 0.
            xdim = ifin * jfin;
            int[] pic_out = new int[xdim];

            // Clears the four rows, so columns that exten never writes read as 0.
            for (int i = 0; i < 4 * i_out; i++) xden[i] = 0;

            // Seeds all four rows with row 0, so the first vertical sum has a full window.
            for (int i = 0; i < imax; i++) xi[i] = p.pic[i];
            exten(psi, iscale, idep, ifin, imax, i_out, ref xden, 0, xi);  // 0 matrice xden (image récupérée)

            for (int i = 0; i < i_out; i++) xden[i_out + i] = xden[i];
            for (int i = 0; i < i_out; i++) xden[2 * i_out + i] = xden[i_out + i];
            for (int i = 0; i < i_out; i++) xden[3 * i_out + i] = xden[2 * i_out + i];

            // imate is the input row last interpolated into xden row 3. Because jt is at least 2,
            // a start of 0 makes the first output row load a row.
            int imate = 0;

            for (int j = 0; j < jfin; j++)
            {
                int jj = j * ifin;
                // Example with iscale = 3: output rows 0–2 use input row 2, and rows 3–5 use input
                // row 3.
                int jt = j / iscale + jdep;
                if (jt < jmax)
                {
                    // On a new source row, the oldest row is dropped by shifting rows 1→0, 2→1 and
                    // 3→2. The shift has to come before exten, because exten overwrites row 3.
                    if (jt != imate)  // la matrice change
                    {
                        imate = jt;
                        int jm1 = imate * imax;
                        for (int i = 0; i < imax; i++) xi[i] = p.pic[jm1 + i];

                        for (int i = 0; i < ifin; i++)
                        {
                            xden[i] = xden[i_out + i];
                            xden[i_out + i] = xden[2 * i_out + i];
                            xden[2 * i_out + i] = xden[3 * i_out + i];
                        }


                        exten(psi, iscale, idep, ifin, imax, i_out, ref xden, 3, xi); // 3 matrice xden (image récupérée)
                    }

                    // ipp equals j mod iscale, the sub-row position. It picks the vertical weights
                    // from the same psi table used horizontally.
                    int ipp = j - (jt - jdep) * iscale;
                    for (int i = 0; i < ifin; i++)
                    {
                        double xx = 0;
                        for (int jj1 = 0; jj1 < 4; jj1++)
                        {
                            // Rows 0 to 3 run from the oldest to the newest interpolated input
                            // row.
                            xx += xden[jj1 * i_out + i] * psi[jj1 * iscale + ipp];
                        }
                        // The cast truncates toward zero rather than rounding.
                        pic_out[jj + i] = (int)xx;

                    }
                }
            }

            // p is changed in place: the new pixel array replaces the old one, and im and jm
            // mirror the new size.
            p.pic = new int[ifin * jfin];
            p.imax = ifin;
            p.jmax = jfin;
            pic_out.CopyTo(p.pic, 0);
            im = ifin;
            jm = jfin;
            return true;
        }

        /// <summary>
        /// Fills row p of xden with the horizontal interpolation of value. Each input column k from
        /// idep to imax-2 yields iscale outputs at l = (k-idep)*iscale + i, each a weighted sum of
        /// value[k-2..k+1]. Outputs at l ≥ ifin are skipped, and columns from (imax-2)*iscale up
        /// are left unchanged. Example with iscale = 2: k = 2 writes l = 0 and l = 1 from
        /// value[0..3].
        /// </summary>
        private void exten(double[] psi, int iscale, int idep, int ifin, int imax, int i_out, ref double[] xden, int p, int[] value)
        {
            for (int k = idep; k < imax - 1; k++)
            {
                int l = 0;
                for (int i = 0; i < iscale; i++)
                {
                    l = i + (k - idep) * iscale;
                    if (l < ifin)
                    {
                        double xx = 0;
                        for (int j = 0; j < 4; j++)
                        {
                            // k+j-2 runs from k-2 to k+1, which stays inside 0..imax-1 because k
                            // lies between 2 and imax-2.
                            xx += value[k + j - 2] * psi[j * iscale + i];
                        }
                        xden[p * i_out + l] = xx;
                    }
                }
            }
        }

        #endregion

        #region loadjpg

        /// <summary>
        /// Reads path+nom_in with the .jpg extension, falling back to .jpeg. Each pixel is stored
        /// as R+G+B, in the range 0..765, and the result is written as a 32-bit FITS file at
        /// path+nom_out+Global.FITS with header. Returns false if no file is found, if the write
        /// fails, or if an exception occurs (shown in a message box).
        /// </summary>
        public bool loadjpg(string path, string nom_in, string nom_out, ref FITS_2D header, TextBox txtOut)
        {
            FileIO f = new FileIO();
            MathUtil mu = new MathUtil();

            try
            {
                string filein = path + nom_in + ".jpg";
                if (!File.Exists(filein))
                {
                    filein = path + nom_in + ".jpeg";
                }
                
                    if (File.Exists(filein))
                    {

                    Bitmap bitmap;
                    // A Bitmap built from a stream needs that stream to stay open. Copying it into
                    // a new Bitmap lets the file close before the pixels are read. The argument
                    // true turns on embedded colour management.
                    using (FileStream fs = new FileStream(filein, FileMode.Open, FileAccess.Read))
                    using (Bitmap src = new Bitmap(fs, true))
                    {
                        bitmap = new Bitmap(src);
                    }
                        int imax = bitmap.Width;
                        int jmax = bitmap.Height;
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Taille : " + imax.ToString() + " X " + jmax.ToString() + Environment.NewLine;
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Size: " + imax.ToString() + " X " + jmax.ToString() + Environment.NewLine;
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();

                        IMAGE img = new IMAGE();
                        int xdim = imax * jmax;
                        img.pic = new int[xdim];
                        Color p;
                        int k = 0;
                        // Rows are read from the bottom up, so row 0 of pic is the bottom row of
                        // the picture. k advances in row-major order.
                        for (int i = 0; i < jmax; i++)
                        {
                            for (int j = 0; j < imax; j++)
                            {
                                p = bitmap.GetPixel(j, jmax - 1 - i);
                                // Example: a pixel of (200, 100, 50) stores 350.
                                img.pic[k] = p.R + p.G + p.B;
                                k++;
                            }
                        }
                        // The bitmap is released once every pixel is copied and before the FITS
                        // write.
                        bitmap.Dispose();
                        img.date = null;
                        img.imax = imax;
                        img.jmax = jmax;
                        img.jd = 0.0;
                        img.exposure = 0.0;
                        img.sh = 4096;
                        img.sb = 0;
                        string fileout = path + nom_out + Global.FITS;
                        if (!f.writeFits32(fileout, img, header))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Fichier " + filein + " nom trouvé." + "\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "File " + filein + " not found" + "\r\n";
                        }
                        return false;
                    }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }


            return true;
        }
        #endregion

        #region  zeeman
        public bool l_zeeman(string path, string nom_sortie, string ordre, TextBox txtOut)
        {
            FileIO f = new FileIO();
            Processing t = new Processing();

            int n = 0;
            string filename = path + "il" + Global.FITS;
            // A non-zero return means the load failed. Each load overwrites f.spectre, so every
            // spectrum is copied out before the next load.
            if (f.ChargeSpectreFits(filename, ref n) != 0)
            {
                return false;
            }
            // il stays the reference grid; ilout shares its wavelength column, and column 1 is
            // rewritten for each output.
            double[,] il = new double[n, 2];
            double[,] ilout = new double[n, 2];
            for (int i = 0; i < n; i++)
            {
                il[i, 0] = ilout[i, 0] = f.spectre[i, 0];
                il[i, 1] = ilout[i, 1] = f.spectre[i, 1];
            }

            filename = path + "ir" + Global.FITS;
            int nr = 0;
            if (f.ChargeSpectreFits(filename, ref nr) != 0)
            {
                return false;
            }
            double[,] ir = new double[1, 2];
            double[,] sp = new double[nr, 2];
            for (int i = 0; i < nr; i++)
            {
                sp[i, 0] = f.spectre[i, 0];
                sp[i, 1] = f.spectre[i, 1];
            }
            // ir is passed as a 1×2 array and filled by reference. The loops below index ir, ilp
            // and irp up to n-1, so they depend on SameBase returning n rows on il's grid.
            t.SameBase(il, sp, ref ir, true);

            filename = path + "ilp" + Global.FITS;
            if (f.ChargeSpectreFits(filename, ref nr) != 0)
            {
                return false;
            }
            double[,] ilp = new double[1, 2];
            sp = new double[nr, 2];
            for (int i = 0; i < nr; i++)
            {
                sp[i, 0] = f.spectre[i, 0];
                sp[i, 1] = f.spectre[i, 1];
            }
            t.SameBase(il, sp, ref ilp, true);

            filename = path + "irp" + Global.FITS;
            if (f.ChargeSpectreFits(filename, ref nr) != 0)
            {
                return false;
            }
            double[,] irp = new double[1, 2];
            sp = new double[nr, 2];
            for (int i = 0; i < nr; i++)
            {
                sp[i, 0] = f.spectre[i, 0];
                sp[i, 1] = f.spectre[i, 1];
            }
            t.SameBase(il, sp, ref irp, true);

            for (int i = 0; i < n; i++)
            {
                // Example: il = 10, ir = 8, ilp = 12 and irp = 10 give ((10-8)+(12-10))/40 = 0.1.
                // A zero sum gives NaN or infinity, not an exception.
                ilout[i, 1] = ((il[i, 1] - ir[i, 1]) + (ilp[i, 1] - irp[i, 1])) /
                         (il[i, 1] + ir[i, 1] + ilp[i, 1] + irp[i, 1]);
            }

            //Stokes V
            f.spectre = new double[n, 2];
            for (int i = 0; i < n; i++)
            {
                f.spectre[i, 0] = il[i, 0];
                f.spectre[i, 1] = ilout[i, 1];
            }
            // Example: nom_sortie "s" and ordre "3" give the name "sV3" followed by Global.FITS.
            filename = path + nom_sortie + "V" + ordre + Global.FITS;
            f.SauveSpectreFits(filename, n);
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Stockes V : " + filename + "\r\n";
            }
            else
            {
                txtOut.Text = txtOut.Text + "Stokes V: " + filename + "\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents(); //Stockes V

            for (int i = 0; i < n; i++)
            {
                // With the same example values: ((10-12)+(8-10))/40 = -0.1.
                ilout[i, 1] = ((il[i, 1] - ilp[i, 1]) + (ir[i, 1] - irp[i, 1])) /
                         (il[i, 1] + ir[i, 1] + ilp[i, 1] + irp[i, 1]);
            }

            //Stokes N
            f.spectre = new double[n, 2];
            for (int i = 0; i < n; i++)
            {
                f.spectre[i, 0] = il[i, 0];
                f.spectre[i, 1] = ilout[i, 1];
            }
            filename = path + nom_sortie + "N" + ordre + Global.FITS;
            f.SauveSpectreFits(filename, n);
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Stockes N : " + filename + "\r\n";
            }
            else
            {
                txtOut.Text = txtOut.Text + "Stokes N: " + filename + "\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            //Stockes I
            for (int i = 0; i < n; i++)
            {
                // With the same example values: 40 / 4 = 10.
                ilout[i, 1] = (il[i, 1] + ir[i, 1] + ilp[i, 1] + irp[i, 1]) / 4.0;
            }

            f.spectre = new double[n, 2];
            for (int i = 0; i < n; i++)
            {
                f.spectre[i, 0] = il[i, 0];
                f.spectre[i, 1] = ilout[i, 1];
            }
            filename = path + nom_sortie + "I" + ordre + Global.FITS;
            f.SauveSpectreFits(filename, n);
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Stockes I : " + filename + "\r\n";
            }
            else
            {
                txtOut.Text = txtOut.Text + "Stokes I: " + filename + "\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents(); //Stockes I

            return true;
        }

        #endregion

        #region famille_wavelet

        /// <summary>
        /// Performs an à trous decomposition of a spectrum over ns = 7 scales, using the kernel
        /// [1/16, 1/4, 3/8, 1/4, 1/16] with gaps that double at each scale. It writes the raw
        /// details as coef1..coef7 and the last smooth as residu. It then soft-thresholds every
        /// detail scale with a noise level taken from the finest scale and writes them as
        /// coeff1..coeff7. The output is the filtered details plus residu. At scale 6 the offset
        /// step2 is 128, so only samples 128 to n-129 get a full window.
        /// </summary>
        public bool l_wavelet(string path, string nom_entree, string nom_sortie, TextBox txtOut)
        {
            FileIO f = new FileIO();
            Processing t = new Processing();

            int n = 0;
            int ns = 7;
            string filename = path + nom_entree + Global.FITS;
            if (f.ChargeSpectreFits(filename, ref n) != 0)
            {
                return false;
            }
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Entrée : " + filename + "\r\n";
            }
            else
            {
                txtOut.Text = txtOut.Text + "Input: " + filename + "\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            double[] rk = new double[n];
            double[] av = new double[n];
            double[] data = new double[n];
            // cxa[i,l] is the smoothed signal at scale i; cap[i,l] is the previous smooth minus
            // this one.
            double[,] cxa = new double[ns, n];
            double[,] cap = new double[ns, n];
            for (int i = 0; i < n; i++) data[i] = f.spectre[i, 1];

            for (int i = 0; i < ns; i++)
            {
                int scale = i;
                // At scale 0 the taps are at ±1 and ±2; at scale 3 they are at ±8 and ±16.
                int step1 = (int)(Math.Pow(2, scale));
                int step2 = (int)(Math.Pow(2, scale + 1));
                for (int l = step2; l < (n - step2); l++)
                {
                    if (i == 0)
                    {      // spectre  signal original
                        // The weights sum to 1 (0.375 + 2×0.25 + 2×0.0625), so a flat signal is
                        // unchanged and its detail is zero.
                        cxa[i, l] = 0.375 * data[l] + 0.25 * data[l - step1] + 0.25 * data[l + step1] + 0.0625 * data[l - step2]
                             + 0.0625 * data[l + step2];
                        cap[i, l] = data[l] - cxa[i, l];
                        rk[l] = cap[i, l];
                        av[l] = cxa[i, l];
                    }
                    else
                    {
                        cxa[i, l] = 0.375 * cxa[i - 1, l] + 0.25 * cxa[i - 1, l - step1] + 0.25 * cxa[i - 1, l + step1]
                           + 0.0625 * cxa[i - 1, l - step2] + 0.0625 * cxa[i - 1, l + step2];
                        // Each detail is the difference of two successive smooths. Summing every
                        // cap level plus cxa[ns-1] therefore telescopes back to data wherever
                        // every scale has a full window.
                        cap[i, l] = cxa[i - 1, l] - cxa[i, l];
                        rk[l] = cap[i, l];
                        av[l] = cxa[i, l];
                    }
                }
                // The first and last step2 samples have no full window. Their smooth is set to 1.0
                // and their detail to 0, and those values feed the next scale's window.
                for (int l = 0; l < step2; l++)
                {
                    cxa[i, l] = 1.0;
                    av[l] = 1.0;
                    rk[l] = 0.0;
                    cap[i, l] = 0.0;
                }
                for (int l = (n - step2); l < n; l++)
                {
                    cxa[i, l] = 1.0;
                    av[l] = 1.0;
                    rk[l] = 0.0;
                    cap[i, l] = 0.0;
                }
                int ns1 = i + 1;
                // f.spectre serves as the output buffer: column 0 keeps the loaded wavelengths and
                // column 1 is replaced.
                for (int ii = 0; ii < n; ii++) f.spectre[ii, 1] = cap[i, ii];
                filename = path + "coef" + ns1.ToString() + Global.FITS;
                f.SauveSpectreFits(filename, n);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Coefficient : " + filename + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Coefficient: " + filename + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            for (int im = 0; im < n; im++) f.spectre[im, 1] = cxa[ns - 1, im];
            filename = path + "residu" + Global.FITS;
            f.SauveSpectreFits(filename, n);
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Résidu : " + filename + "\r\n";
            }
            else
            {
                txtOut.Text = txtOut.Text + "Residue: " + filename + "\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            // FILTRAGE
            double[] adc = new double[n];
            // Noise is estimated from the finest scale as the median absolute value divided by
            // 0.6745, the usual MAD estimate for Gaussian noise. The zero border entries are
            // included in the median.
            for (int i = 0; i < n; i++) adc[i] = Math.Abs(cap[0, i]);
            double sigma = hmedian(ref adc) / 0.6745;

            for (int i = 0; i < ns; i++)
            {
                // Example with n = 1024 and sigma = 1: 2·sqrt(2 ln 1024) = 7.447, then /32 and
                // ×0.9 gives 0.209. Multiplied by 2^(ns-1-i), that is 13.40 at i = 0 and 0.209 at
                // i = 6.
                double th = 2.0 * sigma * Math.Sqrt(2.0 * Math.Log(n)) * Math.Pow(2, ((double)ns - (double)i - 1.0) / 1.0) / Math.Sqrt(n) * 0.9;
                for (int j = 0; j < n; j++)
                {
                    // Soft thresholding: values at or below th become 0, and others shrink toward
                    // 0 by th. With th = 2, a value of 5 becomes 3 and -5 becomes -3.
                    if (Math.Abs(cap[i, j]) <= th) cap[i, j] = 0.0;
                    else cap[i, j] = Math.Sign(cap[i, j]) * (Math.Abs(cap[i, j]) - th);
                    f.spectre[j, 1] = cap[i, j];
                }
                int ns1 = i + 1;
                filename = path + "coeff" + ns1.ToString() + Global.FITS;
                f.SauveSpectreFits(filename, n);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Coefficient filtré : " + filename + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Coefficient filtered: " + filename + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }

            // Per-scale weights for the rebuild. A weight of 1.0 keeps a filtered scale at full
            // strength; a lower weight would damp that scale.
            double[] coef = new double[ns];
            coef[0] = 1.0;
            coef[1] = 1.0;
            coef[2] = 1.0;
            coef[3] = 1.0;
            coef[4] = 1.0;
            coef[5] = 1.0;
            coef[6] = 1.0;
            for (int i = 0; i < n; i++)
            {
                double sum = 0.0;
                for (int j = 0; j < ns; j++)
                {
                    sum = sum + cap[j, i] * coef[j];
                }
                // Where scale 6 has no window, in the first and last 128 samples, the residual
                // term adds 1.0.
                f.spectre[i, 1] = sum + cxa[ns - 1, i];
            }
            filename = path + nom_sortie + Global.FITS;
            f.SauveSpectreFits(filename, n);
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Sortie : " + filename + "\r\n";
            }
            else
            {
                txtOut.Text = txtOut.Text + "Output: " + filename + "\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();
            return true;
        }

        #endregion

        #region cfa2rgb

        /// <summary>
        /// Loads path+entree, splits it with compute_cfa2rgb, and writes three planes, sortie_R,
        /// sortie_V and sortie_B, with the same header. It stops at the first failed write, leaving
        /// earlier planes on disk. An exception shows its full text and returns false.
        /// </summary>
        public bool cfa2rgb(string path, string entree, string sortie, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                FileIO f = new FileIO();
                string filein = path + entree + Global.FITS;
                string fileoutR = path + sortie + "_R" + Global.FITS;
                string fileoutV = path + sortie + "_V" + Global.FITS;
                string fileoutB = path + sortie + "_B" + Global.FITS;

                // IMAGE is used as a value type here: its fields are set one by one before img is
                // passed by reference to LoadImage.
                IMAGE img, imgR, imgG, imgB;
                img.pic = null;
                img.date = null;
                img.imax = 0;
                img.jmax = 0;
                img.jd = 0;
                img.exposure = 0;
                img.sh = 4095;
                img.sb = 0;
                if (!f.LoadImage(filein, ref img, ref header))
                {
                    return false;
                }

                imgR.pic = null;
                imgR.date = null;
                imgR.imax = 0;
                imgR.jmax = 0;
                imgR.jd = 0; imgR.exposure = 0; imgR.sh = 4095; imgR.sb = 0;
                imgG.pic = null;
                imgG.date = null;
                imgG.imax = 0;
                imgG.jmax = 0;
                imgG.jd = 0; imgG.exposure = 0; imgG.sh = 4095; imgG.sb = 0;
                imgB.pic = null;
                imgB.date = null;
                imgB.imax = 0;
                imgB.jmax = 0;
                imgB.jd = 0; imgB.exposure = 0; imgB.sh = 4095; imgB.sb = 0;

                
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Conversion..." + Environment.NewLine;
                else txtOut.Text = txtOut.Text + "Convertion..." + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The return value is not checked; the shown overload returns true in every case.
                compute_cfa2rgb(img, ref imgR, ref imgG, ref imgB);

                if (!f.writeFits32(fileoutR, imgR, header))
                {
                    return false;
                }
                txtOut.Text = txtOut.Text + "-> " + fileoutR + Environment.NewLine;
                if (!f.writeFits32(fileoutV, imgG, header))
                {
                    return false;
                }
                txtOut.Text = txtOut.Text + "-> " + fileoutV + Environment.NewLine;
                if (!f.writeFits32(fileoutB, imgB, header))
                {
                    return false;
                }
                txtOut.Text = txtOut.Text + "-> " + fileoutB + Environment.NewLine;

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Interpolates a mosaic whose red sites are at even columns and rows (i, j), with green at
        /// (i-1, j) and (i, j-1) and blue at (i-1, j-1). Each inner step fills that 2×2 cell in R,
        /// V and B. Pixels no cell reaches stay 0: column 0, row 0, and the last column or row
        /// depending on parity. Example: imax = 8 gives i = 2, 4, 6, so columns 1–6 are filled and
        /// columns 0 and 7 stay 0.
        /// </summary>
        public bool compute_cfa2rgb(IMAGE p, ref IMAGE R, ref IMAGE V, ref IMAGE B)
        {

            int idep = 2;
            int jdep = 2;
            //  calcul du kernel
            int box = 3;

            int xdim = box * box;
            int imax = p.imax;
            int jmax = p.jmax;

            R.pic = new int[imax * jmax];
            R.imax = imax;
            R.jmax = jmax;
            V.pic = new int[imax * jmax];
            V.imax = imax;
            V.jmax = jmax;
            B.pic = new int[imax * jmax];
            B.imax = imax;
            B.jmax = jmax;

            int[] psi = new int[xdim];
            double[] value1 = new double[xdim];

            int box1 = box / 2;
            for (int j = 0; j < box; j++)
            {
                for (int i = 0; i < box; i++)
                {
                    // Offsets of the 3×3 neighbours from the centre. Indices 0–2 lie at +imax-1,
                    // +imax and +imax+1, indices 3–5 at -1, 0 and +1, and indices 6–8 at -imax-1,
                    // -imax and -imax+1. So 4 is the centre, 1, 3, 5 and 7 are the edge
                    // neighbours, and 0, 2, 6 and 8 are the diagonals.
                    psi[j + i * box] = (box1 - i) * imax + j - box1;
                }
            }

            int k1 = 0;
            // j stays below jmax-1 so the row at +imax exists. Reads reach back to j-2 and i-2,
            // which is why both loops start at 2.
            for (int j = jdep; j < jmax - box1; j += 2)
            {
                int jj = j * imax;
                // k1 = j*imax + 2 is the index of (2, j). Because k1 advances by 2 with i, it
                // equals jj+i at each step.
                k1 = jj + box1 + idep - 1;
                for (int i = idep; i < imax - box1; i += 2)
                {
                    for (int jj1 = 0; jj1 < xdim; jj1++)
                    {
                        value1[jj1] = p.pic[k1 + psi[jj1]];
                    }

                    // The centre (i, j) is red. Green is the mean of the four edge neighbours and
                    // blue the mean of the four diagonals; for example, edges 100, 110, 90 and 100
                    // give green 100.
                    double dr = value1[4];
                    double dg = (value1[1] + value1[3] + value1[5] + value1[7]) / 4.0;
                    double db = (value1[0] + value1[2] + value1[6] + value1[8]) / 4.0;
                    // Adding 0.5 before truncating rounds non-negative values to the nearest
                    // integer: 99.5 becomes 100.
                    R.pic[jj + i] = (int)(dr + 0.5);
                    V.pic[jj + i] = (int)(dg + 0.5);
                    B.pic[jj + i] = (int)(db + 0.5);
                    // Pixel (i-1, j) is green. Its red comes from (i-2, j) and (i, j), and its
                    // blue from (i-1, j+1) and (i-1, j-1).
                    dr = (p.pic[k1 + (psi[3] - 1)] + value1[4]) / 2.0;
                    dg = value1[3];
                    db = (value1[0] + value1[6]) / 2.0;
                    R.pic[jj + (i - 1)] = (int)(dr + 0.5);
                    V.pic[jj + (i - 1)] = (int)(dg + 0.5);
                    B.pic[jj + (i - 1)] = (int)(db + 0.5);
                    // Pixel (i, j-1) is green. Its red comes from (i, j) and (i, j-2), and its
                    // blue from (i-1, j-1) and (i+1, j-1). The division by 2 happens in double
                    // because value1 is double.
                    dr = (value1[4] + p.pic[k1 + (psi[7] - imax)]) / 2;
                    dg = value1[7];
                    db = (value1[6] + value1[8]) / 2.0; ;
                    R.pic[jj + (i - imax)] = (int)(dr + 0.5);
                    V.pic[jj + (i - imax)] = (int)(dg + 0.5);
                    B.pic[jj + (i - imax)] = (int)(db + 0.5);
                    // Pixel (i-1, j-1) is blue. Its red is the mean of the corners (i-2, j), (i,
                    // j), (i-2, j-2) and (i, j-2). Its green is the mean of (i-1, j), (i-2, j-1),
                    // (i, j-1) and (i-1, j-2).
                    dr = (p.pic[k1 + (psi[3] - 1)] + value1[4] + p.pic[k1 + (psi[6] - imax - 1)] + p.pic[k1 + (psi[7] - imax)]) / 4.0;
                    dg = (value1[3] + p.pic[k1 + (psi[6] - 1)] + value1[7] + p.pic[k1 + (psi[6] - imax)]) / 4.0;
                    db = value1[6];
                    R.pic[jj + (i - imax - 1)] = (int)(dr + 0.5);
                    V.pic[jj + (i - imax - 1)] = (int)(dg + 0.5);
                    B.pic[jj + (i - imax - 1)] = (int)(db + 0.5);
                    // Moves to the next 2×2 cell in the same rows.
                    k1 += 2;
                }
            }

            return true;
        }

        #endregion

        #region cfa2rgb2

        /// <summary>
        /// Applies the cfa2rgb split to a numbered series: entree1 to entreeN become sortie_R1,
        /// sortie_V1, sortie_B1 and so on. It stops at the first failing file, keeping earlier
        /// outputs. If nombre ≤ 0, nothing is written and the method returns true.
        /// </summary>
        public bool cfa2rgb2(string path, string entree, string sortie, int nombre, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                FileIO f = new FileIO();
                IMAGE img, imgR, imgG, imgB;
                img.pic = null;
                img.date = null;
                img.imax = 0;
                img.jmax = 0;
                img.jd = 0;
                img.exposure = 0;
                img.sh = 4095;
                img.sb = 0;
                
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Conversion..." + Environment.NewLine;
                else txtOut.Text = txtOut.Text + "Convertion..." + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                for (int i = 1; i <= nombre; i++)
                {
                    string filein = path + entree + i.ToString() + Global.FITS;
                    string fileoutR = path + sortie + "_R" + i.ToString() + Global.FITS;
                    string fileoutV = path + sortie + "_V" + i.ToString() + Global.FITS;
                    string fileoutB = path + sortie + "_B" + i.ToString() + Global.FITS;
                    
                    // img is reused across files; LoadImage refills it by reference each pass.
                    if (!f.LoadImage(filein, ref img, ref header))
                    {
                        return false;
                    }

                    // The output images are reset each pass, so compute_cfa2rgb allocates fresh
                    // arrays for every frame.
                    imgR.pic = null;
                    imgR.date = null;
                    imgR.imax = 0;
                    imgR.jmax = 0;
                    imgR.jd = 0; imgR.exposure = 0; imgR.sh = 4095; imgR.sb = 0;
                    imgG.pic = null;
                    imgG.date = null;
                    imgG.imax = 0;
                    imgG.jmax = 0;
                    imgG.jd = 0; imgG.exposure = 0; imgG.sh = 4095; imgG.sb = 0;
                    imgB.pic = null;
                    imgB.date = null;
                    imgB.imax = 0;
                    imgB.jmax = 0;
                    imgB.jd = 0; imgB.exposure = 0; imgB.sh = 4095; imgB.sb = 0;

                    // Calls the four-argument overload.
                    compute_cfa2rgb(img, ref imgR, ref imgG, ref imgB);

                    if (!f.writeFits32(fileoutR, imgR, header))
                    {
                        return false;
                    }
                    txtOut.Text = txtOut.Text + "-> " + fileoutR + Environment.NewLine;
                    if (!f.writeFits32(fileoutV, imgG, header))
                    {
                        return false;
                    }
                    txtOut.Text = txtOut.Text + "-> " + fileoutV + Environment.NewLine;
                    if (!f.writeFits32(fileoutB, imgB, header))
                    {
                        return false;
                    }
                    txtOut.Text = txtOut.Text + "-> " + fileoutB + Environment.NewLine;
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Performs the same interpolation as the four-argument overload, step for step; the
        /// comments there apply here.
        /// </summary>
        public bool compute_cfa2rgb(IMAGE p, ref IMAGE R, ref IMAGE V, ref IMAGE B, int nombre)
        {

            int idep = 2;
            int jdep = 2;
            //  calcul du kernel
            int box = 3;

            int xdim = box * box;
            int imax = p.imax;
            int jmax = p.jmax;

            R.pic = new int[imax * jmax];
            R.imax = imax;
            R.jmax = jmax;
            V.pic = new int[imax * jmax];
            V.imax = imax;
            V.jmax = jmax;
            B.pic = new int[imax * jmax];
            B.imax = imax;
            B.jmax = jmax;

            int[] psi = new int[xdim];
            double[] value1 = new double[xdim];

            int box1 = box / 2;
            for (int j = 0; j < box; j++)
            {
                for (int i = 0; i < box; i++)
                {
                    psi[j + i * box] = (box1 - i) * imax + j - box1;
                }
            }

            int k1 = 0;
            for (int j = jdep; j < jmax - box1; j += 2)
            {
                int jj = j * imax;
                k1 = jj + box1 + idep - 1;
                for (int i = idep; i < imax - box1; i += 2)
                {
                    for (int jj1 = 0; jj1 < xdim; jj1++)
                    {
                        value1[jj1] = p.pic[k1 + psi[jj1]];
                    }

                    double dr = value1[4];
                    double dg = (value1[1] + value1[3] + value1[5] + value1[7]) / 4.0;
                    double db = (value1[0] + value1[2] + value1[6] + value1[8]) / 4.0;
                    R.pic[jj + i] = (int)(dr + 0.5);
                    V.pic[jj + i] = (int)(dg + 0.5);
                    B.pic[jj + i] = (int)(db + 0.5);
                    dr = (p.pic[k1 + (psi[3] - 1)] + value1[4]) / 2.0;
                    dg = value1[3];
                    db = (value1[0] + value1[6]) / 2.0;
                    R.pic[jj + (i - 1)] = (int)(dr + 0.5);
                    V.pic[jj + (i - 1)] = (int)(dg + 0.5);
                    B.pic[jj + (i - 1)] = (int)(db + 0.5);
                    dr = (value1[4] + p.pic[k1 + (psi[7] - imax)]) / 2;
                    dg = value1[7];
                    db = (value1[6] + value1[8]) / 2.0; ;
                    R.pic[jj + (i - imax)] = (int)(dr + 0.5);
                    V.pic[jj + (i - imax)] = (int)(dg + 0.5);
                    B.pic[jj + (i - imax)] = (int)(db + 0.5);
                    dr = (p.pic[k1 + (psi[3] - 1)] + value1[4] + p.pic[k1 + (psi[6] - imax - 1)] + p.pic[k1 + (psi[7] - imax)]) / 4.0;
                    dg = (value1[3] + p.pic[k1 + (psi[6] - 1)] + value1[7] + p.pic[k1 + (psi[6] - imax)]) / 4.0;
                    db = value1[6];
                    R.pic[jj + (i - imax - 1)] = (int)(dr + 0.5);
                    V.pic[jj + (i - imax - 1)] = (int)(dg + 0.5);
                    B.pic[jj + (i - imax - 1)] = (int)(db + 0.5);
                    k1 += 2;
                }
            }

            return true;
        }

        #endregion

    }
}
