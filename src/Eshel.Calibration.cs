using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace dalsavan
{
    partial class Eshel
    {
        /// <summary>
        /// Extrait tous les ordres à l'aide des TUNGSTENS
        /// </summary>
        private Boolean extract_all_order_tung(string path, string nom_spectre, string nom_out, ORDRE[] ordre, ESHEL param, ref FITS_2D header, int mode_interpol, TextBox txtOut)
        {
            // largeur/hauteur keep the object frame's size, while n and h give the size of each
            // rectified order image (frame width by param.crop_y rows).
            int     largeur, hauteur, n, i, h, n2, marge;
            int[] pic_debias;
            int[] pic_out;
            int[] pic_flat;
            string nom;
            double[,] ew;
            // One IMAGE value is reused throughout: it first holds the object frame, is then
            // overwritten by each order's flat, and finally carries the rectified pixels to
            // writeFits32.
            IMAGE spectre;
            FileIO F = new FileIO();
       
            try
            {
                // IMAGE is used as a value type here, so its fields are set before the struct is
                // passed by ref to LoadImage, which needs it definitely assigned.
                spectre.pic = null;
                spectre.date = null;
                spectre.imax = 0;
                spectre.jmax = 0;
                spectre.jd = 0.0;
                spectre.exposure = 0.0;
                spectre.sh = param.sh;
                spectre.sb = param.sb;

                nom = path + nom_spectre + Global.FITS;
                if (F.LoadImage(nom, ref spectre, ref header) == false)
                    return (false);

                // The object pixels are copied out because spectre.pic is replaced by each flat
                // load inside the order loop; pic_debias is what the median filter and the
                // extraction work on.
                pic_debias = new int[spectre.pic.Length];
                spectre.pic.CopyTo(pic_debias, 0);

                // The object frame's dimensions are captured now, before spectre is overwritten by
                // the flats.
                largeur = spectre.imax;
                hauteur = spectre.jmax;

                //Filtre median de l'image
                if (param.median_filter && param.sum_before == false)
                {
                    // The median filter runs only when it is enabled and sum_before is off, and it
                    // is applied to pic_debias with the configured kernel size.
                    Processing proc = new Processing();

                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Filtrage médian (" + param.median_filter_kernel_size + ")..." + System.Environment.NewLine;
                    else
                        txtOut.Text = txtOut.Text + "Median filtering (" + param.median_filter_kernel_size + ")..." + System.Environment.NewLine;

                    // Moving the caret to the end and scrolling keeps the newest log line visible;
                    // DoEvents lets the window repaint during the long loop.
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (proc.median_filter(pic_debias, largeur, hauteur, param.median_filter_kernel_size) == false)
                        return (false);
                }

                // Each rectified order image is n columns by crop_y rows, so pic_out and pic_flat
                // hold n*h values; e.g. a 2000-pixel-wide frame with crop_y 40 gives 80000 values.
                n = spectre.imax;
                h = param.crop_y;
                pic_out = new int[n * h];
                pic_flat = new int[n * h];

                // The flat for each order in the range is loaded before the flag is checked, so a
                // missing flat_<p> file stops the run even for an order that would be skipped.
                for (int p = param.min_order; p <= param.max_order; p++)
                {
                    nom = path + "flat_" + p + Global.FITS;
                    if (F.LoadImage(nom, ref spectre, ref header) == false)
                        return (false);

                    // CopyTo needs pic_flat (n*h values) to be at least as long as the loaded
                    // flat's pixel array; a longer flat throws, and the catch below reports it.
                    spectre.pic.CopyTo(pic_flat, 0);
                    // pic_out is cleared for every order so values from the previous order's
                    // extraction cannot remain in the new image.
                    for (n2=0; n2<pic_out.Length; n2++)
                        pic_out[n2]= 0;

                    if (ordre[p].flag == 2)
                    {
                        Application.DoEvents();
                        // The user stop flag is checked once per extracted order, so a stop takes
                        // effect only between orders.
                        if (Form1.StopPgm)
                        {
                            if (Global.LANGUE == "FR")
                                txtOut.Text = txtOut.Text + "Arrêt utilisateur." + System.Environment.NewLine;
                            else
                                txtOut.Text = txtOut.Text + "User stop." + System.Environment.NewLine;

                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();

                            return (false);
                        }

                        // ew has two rows and one column per pixel of the order from min_x to
                        // max_x inclusive; e.g. min_x 100 and max_x 1099 give 1000 columns.
                        ew = new double[2, ordre[p].max_x - ordre[p].min_x + 1];

                        // extract_order_tung fills pic_out with the rectified order and ew with
                        // the profile that is written to the .dat file below.
                        if (extract_order_tung(pic_debias, pic_flat, largeur, hauteur, p, ordre, param, pic_out, n, h, ew, mode_interpol, txtOut) == false)
                            return (false);

                        nom = path + nom_out + "_" + p + Global.FITS;
                        // The output goes through spectre.pic, which at this point is the buffer
                        // left by the last flat load, so that buffer must hold at least n*h
                        // values; the header read with the flat is written unchanged.
                        pic_out.CopyTo(spectre.pic, 0);
                        spectre.imax = n;
                        spectre.jmax = h;
                        if (F.writeFits32(nom, spectre, header) == false)
                            return (false);

                        if (Global.LANGUE == "FR")
                            txtOut.Text = txtOut.Text + "Sauvegarde de l'image rectifiée 2D : " + nom + System.Environment.NewLine;
                        else
                            txtOut.Text = txtOut.Text + "Save rectified 2D image   : " + nom + System.Environment.NewLine;

                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();

                        // The 1D profile is written beside the FITS image under the same base name
                        // with a .dat extension.
                        nom = path + nom_out + "_" + p + ".dat";
                        StreamWriter SW = new System.IO.StreamWriter(nom);
                        marge = param.bordure;
                        // ew.Length / 2 is the column count because ew has two rows; bordure
                        // columns are dropped at both ends, e.g. 1000 columns with bordure 10
                        // write indices 10 to 989, 980 lines of "position flux".
                        for (i = marge; i < ew.Length / 2 - marge; i++)
                        {
                            string dummy = ew[0, i].ToString() + " " + ew[1, i].ToString("0.########");
                            SW.WriteLine(dummy);
                        }
                        SW.Flush();
                        SW.Close();

                        if (Global.LANGUE == "FR")
                            txtOut.Text = txtOut.Text + "Sauvegarde du profil non calibré   : " + nom + System.Environment.NewLine;
                        else
                            txtOut.Text = txtOut.Text + "Save uncalibrated profile : " + nom + System.Environment.NewLine;

                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                }

                return (true);
            }
            catch (System.Exception ex)
            {
                // Any exception, including a failed file open or an array size mismatch, ends the
                // extraction with a message box and a false result.
                MessageBox.Show("Erreur : " + ex);
                return (false);
            }
        }

        /// <summary>
        /// Calcule la fonction de blaze
        /// </summary>
        private Boolean compute_blaze(string path, string flat, string blaze, ORDRE[] ordre, ESHEL param, TextBox txtOut)
        {
            try
            {
                // For each flagged order, spectre_gauss reads flat_n.dat and writes the smoothed
                // curve to blaze_n.dat.
                for (int n = param.min_order; n <= param.max_order; n++)
                {
                    if (ordre[n].flag == 2)
                    {
                        string nom = path + blaze +"_"+ n + ".dat";

                        if (Global.LANGUE == "FR")
                            txtOut.Text = txtOut.Text + "Sauvegarde de la fonction de blaze : " + nom + System.Environment.NewLine;
                        else
                            txtOut.Text = txtOut.Text + "Save blaze function : " + nom + System.Environment.NewLine;

                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();

                        // The width chosen sets the kernel: sigma 18 gives npt = (int)(5*18+1) =
                        // 91 and half-width 45, while sigma 0.9 gives npt = (int)5.5 = 5 and
                        // half-width 2, a light smoothing.
                        if (param.smooth_blaze)
                        {
                            if (spectre_gauss(path, flat, blaze, 18.0, n) == false)
                                return (false);
                        }
                        else
                        {
                            if (spectre_gauss(path, flat, blaze, 0.9, n) == false)
                                return (false);
                        }
                    }
                }
                return (true);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return (false);
            }
        }

        /// <summary>
        /// Lissage gaussien d'un spectre donné
        /// </summary>
        private Boolean spectre_gauss(string path, string entree, string sortie, double sigma, int n)
        {
            try
            {
                FileIO F = new FileIO();
                // The .dat file has two columns, position and flux; ChargeSpectre sets nh to the
                // number of rows and returns 0 on success.
                string nom = path + entree +"_"+ n + ".dat";
                int nh = 0;
                if (F.ChargeSpectre(nom, 2, ref nh) != 0)
                {
                    return (false);
                }

                // The kernel lives in a fixed 500-slot array, so npt must stay at or below 500,
                // which holds while sigma is below 99.8.
                double[] k = new double[500];
                // The kernel spans about five sigma and is forced odd so it has a centre tap; e.g.
                // sigma 2 gives (int)11.0 = 11 taps, half-width 5.
                int npt = (int)(5.0 * sigma + 1.0);
                if (npt < 3)
                    npt = 3;
                if (npt % 2 == 0)
                    npt++;
                int halfpt = (npt - 1) / 2;
                if (halfpt < 2)
                    halfpt = 2;
                // The kernel is normalised to sum to 1 so that smoothing keeps the flux level of
                // the profile.
                double sum = 0.0;
                for (int i = 0; i < npt; i++)
                {
                    double x = i - halfpt;
                    k[i] = Math.Exp(-x * x / 2.0 / sigma / sigma);
                    sum = sum + k[i];
                }
                for (int i = 0; i < npt; i++)
                    k[i] = k[i] / sum;

                // Results go to a separate buffer so that already smoothed values never feed back
                // into the sums for later samples.
                double[] brut = new double[nh];
                for (int i = 0; i < nh; i++)
                {
                    double f = 0.0;
                    for (int j = 0; j < npt; j++)
                    {
                        int kk, jj; jj = j;
                        kk = i + jj - halfpt;

                        // Indices past either end are mirrored without repeating the edge sample:
                        // kk = -2 reads index 2, and with nh = 1000, kk = 1001 reads 2*1000-1001-2
                        // = 997; this needs halfpt to be smaller than nh.
                        if (kk < 0)
                            kk = -kk;
                        if (kk >= nh)
                            kk = 2 * nh - kk - 2;

                        // Only the flux column is smoothed; column 0 keeps the original positions
                        // and is saved unchanged.
                        f = f + k[jj] * F.spectre[kk, 1];
                    }
                    brut[i] = f;
                }
                for (int i = 0; i < nh; i++)
                    F.spectre[i, 1] = brut[i];

                nom = path + sortie +"_"+ n + ".dat";
                if (F.SauveSpectre(nom, nh) != 0)
                {
                    return (false);
                }
                return (true);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return (false);
            }
        }

        /// <summary>
        /// Calcule le polynome de Blaze
        /// </summary>
        private Boolean spectre_fit(string path, string flat, string blaze, int n)
        {
            try
            {
                FileIO F = new FileIO();
                // Fits a degree-9 polynomial in pixel index to the flat profile and saves the
                // evaluated polynomial as the blaze curve.
                string nom = path + flat + "_" + n + ".dat";
                int nh = 0;
                if (F.ChargeSpectre(nom, 2, ref nh) != 0)
                {
                    return (false);
                }

                double[] y, w, x = new double[nh];
                y = new double[nh];
                w = new double[nh];

                int ndeg = 9;
                double max = -1.0e-10;
                for (int i = 0; i < nh; i++)
                    if (F.spectre[i, 1] > max)
                        max = F.spectre[i, 1];

                // Flux is divided by its peak so the fit works on values of at most 1, with x as
                // the row index and equal weights.
                for (int i = 0; i < nh; i++)
                {
                    x[i] = i;
                    y[i] = F.spectre[i, 1] / max;
                    w[i] = 1.0;
                }

                double error = 0.0;
                double[] a = new double[ndeg + 1];
                for (int i = 0; i <= ndeg; i++)
                    a[i] = 0;

                MathUtil MU = new MathUtil();
                // fitPoly fills a with ndeg+1 coefficients and reports the fit error; a failed fit
                // is shown to the user and stops the order.
                if (MU.fitPoly(nh, ndeg, x, y, w, a, ref error) == false)
                {
                    MessageBox.Show("Problème d'ajutement de l'ordre " + n, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return (false);
                }

                // The polynomial is evaluated at every row index and not multiplied back by max,
                // so the saved curve is on the normalised scale with its peak near 1.
                for (int i = 0; i < nh; i++)
                {
                    double q = 0.0;
                    for (int j = 0; j <= ndeg; j++)
                        q = q + a[j] * Math.Pow((double)i, (double)j);

                    F.spectre[i, 1] = q;
                }

                nom = path + blaze + "_" + n + ".dat";
                if (F.SauveSpectre(nom, nh) != 0)
                {
                    return (false);
                }
                return (true);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return (false);
            }
        }

        /// <summary>
        /// Corrige tous les ordres de la fonction de blaze
        /// </summary>
        public Boolean flat_rectif_all_order(string path, string nom_in, string flat, string nom_out, ORDRE[] ordre, ESHEL param, TextBox txtOut)
        {
            try
            {
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Correction par la fonction de blaze..."+System.Environment.NewLine;
                else
                    txtOut.Text = txtOut.Text + "Blaze function correction..."+ System.Environment.NewLine;

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Each flagged order is divided by its blaze curve; the first order that fails
                // stops the loop.
                for (int n = param.min_order; n <= param.max_order; n++)
                {
                    if (ordre[n].flag == 2)
                    {
                        if (flat_rectif(path, nom_in, flat, nom_out, n) == false)
                            return (false);
                    }
                }
                return (true);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return (false);
            }
        }

        /// <summary>
        /// Corrige un ordre de la fonction de blaze
        /// </summary>
        private Boolean flat_rectif(string path, string nom_in, string flat, string nom_out, int n)
        {
            try
            {
                FileIO F = new FileIO();
                // The blaze curve is read first and copied out, because the same FileIO object is
                // then reused to load the profile being corrected.
                string nom = path + flat + "_" + n + ".dat";
                int nh = 0;
                if (F.ChargeSpectre(nom, 2, ref nh) != 0)
                {
                    return (false);
                }

                double[] flatspec = new double[nh];
                for (int i = 0; i < nh; i++)
                {
                    flatspec[i] = F.spectre[i, 1];
                }

                nom = path + nom_in + "_" + n + ".dat";
                nh = 0;
                if (F.ChargeSpectre(nom, 2, ref nh) != 0)
                {
                    return (false);
                }

                // The loop uses the profile's row count, so the blaze file must have at least as
                // many rows; where the blaze is exactly 0 the result is set to 0 instead of
                // dividing.
                for (int i = 0; i < nh; i++)
                {
                    if (flatspec[i] == 0.0)
                        F.spectre[i, 1] = 0.0;
                    else
                        F.spectre[i, 1] = F.spectre[i, 1] / flatspec[i];
                }

                nom = path + nom_out + "_" + n + ".dat";
                F.SauveSpectre(nom, nh);

                return (true);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return (false);
            }
        }

        /// <summary>
        /// Calcule la dispersion en longueur d'ondes à partir d'un spectre de ThAr
        /// </summary>
        private Boolean calib_all_spec(string path, string subpath, string nom, ref ESHEL param, ORDRE[] ordre, int[] check, TextBox txtOut, StreamWriter FichierCommande)
        {
            string ligne;

            // First pass: each flagged order is calibrated and its fit RMS and line count go both
            // to txtOut and to the command file.
            for (int n = param.min_order; n <= param.max_order; n++)
            {
                if (ordre[n].flag == 2)
                {
                    if (calib_spec(path, subpath, nom, n, ordre, ref param, check) == false)
                        return (false);


                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Ordre #" + n + " :   RMS = " + ordre[n].rms_calib_spec.ToString("#.0000") + "   -   Nb. raies = " + ordre[n].nb_lines + System.Environment.NewLine;
                    else
                        txtOut.Text = txtOut.Text + "Order #" + n + " :   RMS = " + ordre[n].rms_calib_spec.ToString("#.0000") + "   -   Nb. lines = " + ordre[n].nb_lines + System.Environment.NewLine;

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    // The command-file line always uses the French wording, whatever the interface
                    // language.
                    ligne = "Ordre #" + n + " :   RMS = " + ordre[n].rms_calib_spec.ToString("#.0000") + "   -   Nb. raies = " + ordre[n].nb_lines;
                    FichierCommande.WriteLine(ligne);
                }
            }

            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Résolution : " + System.Environment.NewLine;
            else
                txtOut.Text = txtOut.Text + "Resolution : " + System.Environment.NewLine;

            ligne ="Resolution : ";
            FichierCommande.WriteLine(ligne);

            // Second pass: reports the resolving power from values calib_spec stored for each
            // order.
            for (int n = param.min_order; n <= param.max_order; n++)
            {
                if (ordre[n].flag == 2)
                {
                    // fwhm is in pixels and disp in wavelength per pixel, so their product is the
                    // line width in wavelength; e.g. 6563 / (0.1 * 2.5) gives R = 26252.
                    double r = ordre[n].central_lambda / (ordre[n].disp * ordre[n].fwhm);
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Ordre #" + n + " :  FWHM = " + ordre[n].fwhm.ToString("#.00") + "  -  Dispersion = " + ordre[n].disp.ToString("#.000") + " A/pixel  -  R = " + r.ToString("#.0") + System.Environment.NewLine;
                    else
                        txtOut.Text = txtOut.Text + "Order #" + n + " :  FWHM = " + ordre[n].fwhm.ToString("#.00") + "  -  Dispersion = " + ordre[n].disp.ToString("#.000") + " A/pixel  -  R = " + r.ToString("#.0") + System.Environment.NewLine;

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    ligne = "Order #" + n + " :  FWHM = " + ordre[n].fwhm.ToString("#.00") + "  -  Dispersion = " + ordre[n].disp.ToString("#.000") + " A/pixel  -  R = " + r.ToString("#.0");
                    FichierCommande.WriteLine(ligne);
                }
            }

            return (true);
        }

        /// <summary>
        /// Calcule la dispersion en longueur d'ondes à partir d'un ordre de ThAr
        /// </summary>
        private Boolean calib_spec(string path, string subpath, string nom_in, int n, ORDRE[] ordre, ref ESHEL param, int[] check)
        {
            try
            { 
                // After the first pass a line is kept only if its catalogue wavelength is within
                // 1.5 times the previous fit RMS of the fitted value; e.g. RMS 0.02 accepts
                // differences under 0.03.
                double seuil_oc = 1.5;
      
                // Line data for one pass are stored in fixed 500-slot arrays indexed by j, the
                // count of accepted lines.
                double[] xold = new double[500];
                double[] xnew = new double[500];
                double[] yy = new double[500];
                double[] ww = new double[500];
                double[] a = new double[param.calib_degre + 1];

                double rms = 0.0, yy2, Xc2 = 0.0, fwhm = 0.0;
                double pos;
                MathUtil MU = new MathUtil();

                FileIO F = new FileIO();
                string nom = path + nom_in+"_"+n+".dat";
                int nh = 0;
                if (F.ChargeSpectre(nom, 2, ref nh) != 0)
                {
                    return (false);
                }

                double[] xpx = new double[nh];
                double[] ypx = new double[nh];

                for (int i = 0; i < nh; i++)
                {
                    xpx[i] = F.spectre[i, 0];
                    ypx[i] = F.spectre[i, 1];
                }

                int box_search = param.box_search;
                // half_wide, the spatial half-width plus 4, is the window handed to spec_gauss for
                // the line-centre fit.
                int half_wide = param.wide_y + 4;

                pos = 0.0;
                // predic_pos derives pos from the reference line and its pixel position; it is
                // kept in param.delta_pos_x, which the caller sees because param is passed by ref,
                // and is used to place every catalogue line.
                predic_pos(param.lambda_ref, param.thar_ref_x, ref pos, param);
                param.delta_pos_x = pos;

                int nb_iter = param.nb_iter;
                int j = 0;
                // The first pass accepts every line whose centre can be fitted; later passes
                // filter each line against the polynomial from the pass before.
                for (int itr=0; itr < nb_iter; itr++)
                {
                    j = 0;
                    int n1 = 0;
                    double rms2 = 0.0;
                    //ouverture fichier thar
                    string s;
                    char[] delimiterChars = { ' ', '\t' };
                    StreamReader lines = new StreamReader(path + subpath + "lines.lst");

                    while (true)
                    {
                        s = lines.ReadLine();
                        if (s == null) break;
                        s = s.Trim();
                        if (s.Length == 0) continue;

                        string[] words = s.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                        if (words.Length != 1)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de " + 1);
                            lines.Close();
                            lines.Dispose();
                            return (false);
                        }

                        double thar_x = Convert.ToDouble(words[0]);
                        // compute_pos turns the catalogue value into a predicted absolute pixel
                        // position for order n.
                        double line_x = compute_pos(n, thar_x, pos, param);

                        // A line is used only when its predicted position lies inside the order
                        // with room for half the search box plus one plus the border; e.g. min_x
                        // 50, box 20 and bordure 10 require a position above 71.
                        if ((int)line_x > ordre[n].min_x + (box_search / 2 + 1) + param.bordure && (int)line_x < ordre[n].max_x - (box_search / 2 + 1) - param.bordure)
                        {
                            double center = line_x;
                            draw_rect_calib(check, param.imax, param.jmax, n, center, ordre, box_search, 1);

                            // line_x is an absolute pixel while the profile arrays start at
                            // xpx[0], so off is the index into ypx; line_pos_approx searches the
                            // box around it and spec_gauss fits a Gaussian, giving Xc2 as a
                            // profile index and the fwhm.
                            int off = (int)line_x - (int)xpx[0];
                            int xc = 0;
                            line_pos_approx(off, box_search, ypx, ref xc);
                            if (spec_gauss(xc, half_wide, ypx, ref Xc2, ref fwhm))
                            {
                                if (itr != 0)
                                {
                                    yy2 = 0.0;
                                    for (int iy = 0; iy <= param.calib_degre; iy++)
                                    {
                                        yy2 = yy2 + a[iy] * Math.Pow(Xc2, (double)iy);
                                    }

                                    // The model wavelength is the base mapping at the absolute
                                    // column (Xc2 + min_x) plus the polynomial correction from the
                                    // previous pass.
                                    double thar_x_new = compute_px2lambda(Xc2 + ordre[n].min_x, n, param) + yy2;

                                    if (Math.Abs(thar_x - thar_x_new) < seuil_oc * rms)
                                    {
                                        // rms2 sums the fitted FWHM of accepted lines and is later
                                        // divided by j to give the mean width stored in
                                        // ordre[n].fwhm.
                                        rms2 = rms2 + fwhm;
                                        xnew[j] = thar_x;
                                        yy[j] = Xc2;
                                        ww[j] = 1.0;
                                        double ddd = compute_px2lambda(yy[j] + ordre[n].min_x, n, param);
                                        // xold keeps the gap between the catalogue wavelength and
                                        // the base mapping, so the polynomial fitted later is a
                                        // correction to compute_px2lambda, not a full wavelength
                                        // solution.
                                        xold[j] = xnew[j] - ddd;

                                        // Line marks and positions are recorded only on the last
                                        // pass, so they reflect the final set of accepted lines.
                                        if (itr == nb_iter - 1)
                                        {
                                            double Xc3 = Xc2 + xpx[0] - 1.0;
                                            draw_rect_calib(check, param.imax, param.jmax, n, Xc3, ordre, half_wide, 0);
                                            ordre[n].position_lines[j] = (int)yy[j] + ordre[n].min_x;
                                        }
                                        j = j + 1;
                                        if (j > 500)
                                        {
                                            j = j - 1;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // On the first pass no previous fit exists and rms is still 0,
                                    // so every fitted line is taken without the residual test.
                                    rms2 = rms2 + fwhm;
                                    xnew[j] = thar_x;
                                    yy[j] = Xc2;
                                    ww[j] = 1.0;
                                    double ddd = compute_px2lambda(yy[j] + ordre[n].min_x, n, param);
                                    xold[j] = xnew[j] - ddd;

                                    if (nb_iter == 1)
                                    {
                                        double Xc3 = Xc2 + xpx[0] - 1.0;
                                        // With a single pass the accepted lines are marked with a
                                        // fixed size of 16 instead of half_wide.
                                        draw_rect_calib(check, param.imax, param.jmax, n, Xc3, ordre, 16, 0);
                                        ordre[n].position_lines[j] = (int)yy[j] + ordre[n].min_x;
                                    }
                                    j = j + 1;
                                    if (j > 500)
                                    {
                                        j = j - 1;
                                        break;
                                    }
                                }
                            }
                        }
                        n1 = n1 + 1;
                    }
                    lines.Close();
                    lines.Dispose();

                    // At least two lines are needed for even a straight-line fit.
                    if (j < 2)
                    {
                        MessageBox.Show("Erreur : Le nombre de raies trouve est inférieur à 2.");
                        return (false);
                    }
                    // Clearing a first means that when fewer lines force a lower degree, the
                    // unused higher coefficients stay 0 and evaluating up to calib_degre still
                    // gives the low-degree curve.
                    for (int i = 0; i <= param.calib_degre; i++)
                        a[i] = 0.0;

                    // The degree drops with few lines: 2 lines give a straight line, 3 give a
                    // quadratic, 4 or more use calib_degre.
                    if (j == 2)
                    {
                        if (MU.fitPoly(j, 1, yy, xold, ww, a, ref rms) == false)
                            return (false);
                    }
                    else if (j == 3)
                    {
                        if (MU.fitPoly(j, 2, yy, xold, ww, a, ref rms) == false)
                            return (false);
                    }
                    else
                    {
                        if (MU.fitPoly(j, param.calib_degre, yy, xold, ww, a, ref rms) == false)
                            return (false);
                    }

                    // ordre[n].a is what interpol_spec later uses to build the wavelength scale of
                    // this order.
                    for (int i = 0; i <= param.calib_degre; i++)
                        ordre[n].a[i] = a[i];

                    ordre[n].rms_calib_spec = rms;
                    // Example: 30 accepted lines whose widths sum to 75 pixels give a mean FWHM of
                    // 2.5.
                    ordre[n].fwhm = rms2 / j;

                    //Sauvegarde de la calibration de l'ordre n
                    string fichier = path + "oc_" + n + ".dat";
                    StreamWriter SW = new System.IO.StreamWriter(fichier);

                    for (int i = 0; i < j; i++)
                    {
                        yy2 = 0.0;
                        for (int i1 = 0; i1 <= param.calib_degre; i1++)
                        {
                            yy2 = yy2 + a[i1] * Math.Pow(yy[i], (double)i1);
                        }
                        double XcA = compute_px2lambda(yy[i] + ordre[n].min_x, n, param) + yy2;
                        double diff_l = xnew[i] - XcA;
                        double XcB = yy[i] + xpx[0];
                        string ligne = xnew[i].ToString("#.####") + " " + XcA.ToString("#.####") + " " + diff_l.ToString("0.0000") + " (" + XcB.ToString("#.##") + ")";
                        SW.WriteLine(ligne);
                    }
                    SW.Flush();
                    SW.Close();
                    //Fin sauvegarde de la calibration de l'ordre n
                }

                // A straight-line fit of catalogue wavelength against profile index gives the mean
                // dispersion as its slope; it reuses a and rms, which is harmless because both
                // were already copied into ordre[n].
                if (!MU.fitPoly(j, 1, yy, xnew, ww, a, ref rms))
                {
                    return (false);
                }
                ordre[n].disp = a[1];
                ordre[n].nb_lines = j;

                // The central wavelength comes from the base mapping at half the frame width only,
                // without the polynomial correction.
                ordre[n].central_lambda = compute_px2lambda(param.imax / 2, n,  param);
                return (true);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return (false);
            }
        }

       
        /// <summary>
        /// Fait la combinaison des spectres
        /// </summary>
        public Boolean composit_all_spectra(string path, string entree, string sortie, int nb_profil, ORDRE[] ordre, ESHEL param, Boolean flag_method, TextBox txtOut)
        {
            try
            {
                FileIO F = new FileIO();
                Processing PROC = new Processing();
                string nom;

                double    coef    = param.coef_sigma;
                int       nbiter  = param.iter_sigma;

                for (int n = param.min_order; n <= param.max_order; n++)
                {
                    if (ordre[n].flag == 2)
                    {
                        
                        // The first exposure's file sets np, which sizes the profile table for
                        // every exposure of this order.
                        nom = path + entree + "1_" + n + ".dat";
                        int np = 0;
                        if (F.ChargeSpectre(nom, 2, ref np) != 0)
                            return (false);

                        double[,] profil = new double[nb_profil, np];
                        double[] composit = new double[np];

                        double med1 = 0.0;
                        double med2 = 0.0;
                        // flag_method true scales exposures to a common median and combines them
                        // by sigma clipping; false uses the weighted sum from Processing.
                        if (flag_method == true)
                        {
                            for (int i = 1; i <= nb_profil; i++)
                            {
                                nom = path + entree + i + "_" + n + ".dat";
                                np = 0;
                                if (F.ChargeSpectre(nom, 2, ref np) != 0)
                                    return (false);

                                for (int j = 0; j < np; j++)
                                {
                                    profil[i - 1, j] = F.spectre[j, 1];
                                    composit[j] = F.spectre[j, 1];
                                }

                                // The first exposure's median is the reference and each later one
                                // is scaled to it; e.g. medians of 1200 and 1000 give a factor of
                                // 1.2 for the second exposure.
                                if (i == 1)
                                {
                                    med2 = PROC.hmedian(ref composit);
                                }
                                else
                                {
                                    med1 = PROC.hmedian(ref composit);

                                    double rapport = med2 / med1;

                                    for (int j = 0; j < np; j++)
                                    {
                                        profil[i-1,j] = profil[i-1,j] * rapport;
                                    }
                                }
                            }

                            int nbrejet = 0;
                            // nbrejet starts at 0 because compo_sigma_clipping adds its count to
                            // the value passed in; composit receives the combined profile.
                            compo_sigma_clipping(profil, composit, nb_profil, coef, nbiter, ref nbrejet);

                            if (Global.LANGUE == "FR")
                                txtOut.Text = txtOut.Text + "Réjection ordre #" + n + " : " + nbrejet + " points " + System.Environment.NewLine;
                            else
                                txtOut.Text = txtOut.Text + "Rejection order #" + n + " : " + nbrejet + " points " + System.Environment.NewLine;

                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                        }
                        else
                        {
                            for (int i = 1; i <= nb_profil; i++)
                            {
                                nom = path + entree + i + "_" + n + ".dat";
                                np = 0;
                                if (F.ChargeSpectre(nom, 2, ref np) != 0)
                                    return (false);

                                for (int j = 0; j < np; j++)
                                    profil[i-1,j] = F.spectre[j, 1];
                            }


                            double[] poids = new double[nb_profil];
                            PROC.compo_somme_ponderee(profil, ref composit, nb_profil, ref poids);
                            // The weights are printed for order 34 only, not for every order.
                            if (n == 34)
                            {
                                for (int i = 1; i <= nb_profil; i++)
                                {
                                    if (Global.LANGUE == "FR")
                                        txtOut.Text = txtOut.Text + "Pondération pour le spectre " + i + " : " + poids[i - 1].ToString("0.0000") + "\r\n";
                                    else
                                        txtOut.Text = txtOut.Text + "Weight for spectrum " + i + " : " + poids[i - 1].ToString("0.0000") + "\r\n";

                                    txtOut.SelectionStart = txtOut.TextLength;
                                    txtOut.ScrollToCaret();
                                    Application.DoEvents();
                                }
                            }
                        }

                        // Column 0 of F.spectre still holds the positions of the last exposure
                        // loaded, and those are written with the combined flux.
                        for (int i = 0; i < np; i++)
                            F.spectre[i, 1] = composit[i];
                        
                        nom = path + sortie + "_" + n + ".dat";
                        if (F.SauveSpectre(nom, np) != 0)
                            return (false);

                        // The same combined profile is also saved with "0" after the output name,
                        // and this copy is the one reported in the log.
                        string nom2 = path + sortie + "0_" + n + ".dat";
                        if (F.SauveSpectre(nom2, np) != 0)
                            return (false);

                        if (Global.LANGUE == "FR")
                            txtOut.Text = txtOut.Text + "Ecriture du profil : " + nom2 + " \r\n";
                        else
                            txtOut.Text = txtOut.Text + "Write profile : " + nom2 + " \r\n";

                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                }
                return (true);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return (false);
            }


        }

       
        /// <summary>
        /// Rejection sigma clipping pour la composition.
        /// </summary>
        public void compo_sigma_clipping(double[,] profil, double[] composit, int nbprofil, double coef, int nbiter, ref int nb_reject)
        {
            Processing PROC = new Processing();

            int       nbcol, iter, j, i, nbrejet;
            double    moy = 0.0, sigma, moy2, para_sigma = 0.0;

            // At least one clipping pass always runs.
            if (nbiter < 1)
                nbiter = 1;

            // profil is laid out as [profile, column], so its total length divided by the profile
            // count gives the number of columns.
            nbcol = profil.Length / nbprofil;
            double[] para = new double[nbprofil];

            //calcul du ecart sigma du spectre composit
            for (iter = 0; iter < nbiter; iter++)
            {
                // For each column the spread across exposures is computed, and these are averaged
                // over all columns into one threshold, para_sigma, used for every column.
                for (j = 0; j < nbcol; j++) 
                {
                        moy = 0.0;
                        moy2 = 0.0;
                        for (i = 0; i < nbprofil; i++)
                        {
                            moy = moy + profil[i, j];
                            moy2 = moy2 + profil[i, j] * profil[i, j];
                        }
                        moy = moy / nbprofil;
                        // Math.Abs keeps the square root defined when rounding makes mean(x²) −
                        // mean(x)² slightly negative.
                        sigma = Math.Sqrt(Math.Abs(moy2 / nbprofil - moy * moy));
                        para_sigma = para_sigma + sigma;
                }

                para_sigma = para_sigma / nbcol;

                //Calcul mediane + rejection

                nbrejet = 0;
                // Each column's median across exposures replaces any sample farther from it than
                // coef*para_sigma; e.g. coef 3, para_sigma 10 and median 500 replace a value of
                // 540, since 40 > 30.
                for (j = 0; j < nbcol; j++)
                {
                    for (i = 0; i < nbprofil; i++)
                    {
                        // para is a copy of the column, so hmedian working on it by ref does not
                        // reorder the profiles.
                        para[i] = profil[i, j];
                        moy = moy + para[i];
                    }
                    double med = PROC.hmedian(ref para);

                    for (i = 0; i < nbprofil; i++)
                    {
                        if (Math.Abs(profil[i, j] - med) > coef * para_sigma)
                        {
                            profil[i, j] = med;
                            nbrejet = nbrejet + 1;
                        }
                    }
                }
                // The count is added to the caller's variable on every pass, so the total covers
                // all passes.
                nb_reject = nb_reject + nbrejet;
            }   //fin de iteration


            //calcul de la moyenne des profils sans rejection
            for (j = 0; j < nbcol; j++)
            {
                composit[j] = 0.0;
                for (i = 0; i < nbprofil; i++)
                    composit[j] = composit[j] + profil[i, j];
                
                composit[j] = composit[j] / nbprofil;
            }
        }

        /// <summary>
        /// Interpole tous les spectres 
        /// </summary>
        private Boolean Interpol_all_spec(string path, string entree, string sortie, ESHEL param, ORDRE[] ordre, Boolean flag_interpol, TextBox txtOut)
        {
            for (int n = param.min_order; n <= param.max_order; n++)
            {
                if (ordre[n].flag == 2 )
                {
                    // The log names the output file before interpolation, so it appears even if
                    // interpol_spec then fails.
                    string nom = path + sortie + "_" + n + ".dat";

                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre étalonné : " + nom + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Calibrated spectrum : " + nom + "\r\n";

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (interpol_spec(path, entree, sortie, n, ordre, param, flag_interpol) == false)
                        return (false);
                }
            }
            return (true);
        }

        /// <summary>
        /// Interpole un spectre 
        /// </summary>
        private Boolean interpol_spec(string path, string entree, string sortie, int n, ORDRE[] ordre, ESHEL param, Boolean flag_interpol)
        {
            // The order's wavelength coefficients are copied from ordre[n].a, as left by
            // calib_spec.
            double[] para = new double[param.calib_degre + 1];

            //Lecture du fichier de données
            FileIO F = new FileIO();
            string nom = path + entree + "_" + n + ".dat";
            int np = 0;
            if (F.ChargeSpectre(nom, 2, ref np) != 0)
            {
                return (false);
            }

            double[] table_px = new double[np];
            double[] flux = new double[np];
            for (int i = 0; i < np; i++)
            {
                table_px[i] = F.spectre[i, 0];
                flux[i] = F.spectre[i, 1];
            }

            for (int i = 0; i <= param.calib_degre; i++)
                para[i] = ordre[n].a[i];

            string nom_out = path + sortie + "_" + n + ".dat";
            
            // The spectrum is resampled with a step of 0.05 in the wavelength units of the
            // calibration, using the same min_x offset as the calibration.
            make_interpol(flux, para, param.calib_degre, ordre[n].min_x, param, n, 0.05, flag_interpol, path, nom_out);

            return (true);
        }

        /// <summary>
        /// Interpole et sauvegarde le resultat dans un fichier en longueur d'ondes à partir de la dispersion en px, la solution de dispersion et du min. du spectre 
        /// </summary>
        private void make_interpol(double[] table_in, double[] coef, int degre, double min_x, ESHEL param, int n, double pas, Boolean flag_interpol, string path, string nom_out)
        {
            double px;
            MathLib ML = new MathLib();

            //Calcul de la dispersion
            double[] xc1 = new double[table_in.Length];
            double[] xc2 = new double[table_in.Length];
            double[] xc3 = new double[table_in.Length];
            double[] xc4 = new double[table_in.Length];
            double[] xc5 = new double[table_in.Length];
            double[] x = new double[table_in.Length];

            // Each sample's wavelength is computed as in calib_spec: the base mapping at index +
            // min_x plus the correction polynomial at the index, so the profile's first row must
            // match the order's min_x.
            for (int i = 0; i < table_in.Length; i++)
            {
                px = i;
                double l0 = 0.0;
                for (int j = 0; j <= degre; j++)
                    l0 += coef[j] * Math.Pow(px, (double)j);

                x[i] = compute_px2lambda(px + min_x, n, param) + l0;
            }

            // xc1 (wavelengths) and xc2 (fluxes) go to spline, which fills xc3 to xc5 with the
            // spline coefficients that seval evaluates; the wavelengths have to increase along the
            // array.
            for (int i = 0; i < table_in.Length; i++)
            {
                xc1[i] = x[i];
                xc2[i] = table_in[i];
            }

            //Interpolation spline
            ML.spline(table_in.Length, xc1, xc2, xc3, xc4, xc5);

            //Calcul du nb de px pour l'interpolation
            int nb_pas = (int)((x[x.Length - 1] - x[0]) / pas);

            //Redefini le tableau d'interpolation
            double[] table_out = new double[nb_pas];

            //Translation du point de depart
            double debut = (int)x[0] + 1;
            // The grid starts at the integer just above the first wavelength: x[0] = 6500.37 and a
            // last wavelength of 6550.0 give debut 6501 and nb_pas = (int)(49.63 / 0.05) = 992
            // points, from 6501.00 to 6550.55.
            for (int i = 0; i < nb_pas; i++)
            {
                double lambda = debut + i * pas;
                // Grid points outside the measured range get 0 instead of an extrapolated spline
                // value; in the example, points above 6550.0 (indices 981 to 991) are set to 0.
                if (lambda < x[0] || lambda > x[table_in.Length - 1])
                {
                    table_out[i] = 0.0;
                    continue;
                }
                table_out[i] = ML.seval(table_in.Length, lambda, xc1, xc2, xc3, xc4, xc5, flag_interpol);
            }

            //Calcul du nb de points final pour supprimer les faux nb = 0.0
            int max_px = 0;
            // max_px counts grid points from index 1 until the wavelength passes the last measured
            // one, also stopping before index nb_pas − 1; in the example it stops at 980.
            for (int i = 1; i < nb_pas - 1; i++)
            {
                double lambda = debut + i * pas;
                if (lambda > x[table_in.Length - 1])
                    break;
                max_px++;
            }

            //Sauvegarde dans un fichier de donnees
            FileIO F = new FileIO();
            F.spectre = new double[max_px, 2];
            // Rows are written from grid index 1, so the first grid point is dropped; in the
            // example the file holds 980 rows from 6501.05 to 6550.00.
            for (int i = 1; i <= max_px; i++)
            {
                F.spectre[i - 1, 0] = debut + i * pas;
                F.spectre[i - 1, 1] = table_out[i];
            }
            // The file holds max_px rows of wavelength and interpolated flux.
            F.SauveSpectre(nom_out, max_px);
        }
    }
}
