/*
 * Converts spectrum profiles from pixel index to wavelength. The two l_calib_LISA_telescope
 * methods start from a fixed table of reference wavelengths and their LISA pixel positions,
 * rescaled to the camera's pixel size. They fit a primary pixel-from-wavelength law and use it,
 * shifted by a user-supplied offset, to locate each line in the argon profile. They then fit the
 * inverse wavelength-from-pixel law on the measured positions and pass it to pic2data3 and
 * compute_resolution, reporting coefficients, residuals and RMS in the text box. The pic2data
 * variants differ in how the law's constant term is obtained, in whether MathLib splines or alglib
 * interpolants are used, and in whether the output length is computed or imposed by taille_finale.
 */
using System;


using System.Windows.Forms;


namespace dalsavan
{
    partial class Processing
    {
        //-------------
        //-------------
        // Methodes
        //-------------
        //-------------

        // Cette méthode effectue le calibration du spectre obtenu avec LISA
        public void l_calib_LISA_telescope(double[] etoile, double[] argon, double pixel_size, double lambda_line_ref, double pos_line_ref, ref double[,] resultat, ref double a4, ref double a3, ref double a2, ref double a1, ref double a0, ref double rms, ref double resolution, bool flag_interpol, ref int taille_finale, TextBox txtOut)
        {

            // lambda1_raie and lambda_raie receive the two outputs of line_pos for each
            // calibration line; position receives the peak index found by line_pos_emission.
            double lambda1_raie = 0;
            double lambda_raie = 0;
            int position = 0;
            // Fourteen calibration pairs. Every array below is sized from this count, so adding a
            // pair means raising it and filling the new slot in lambda, Px and new_mask.
            int nb_points = 14;
            double[] lambda = new double[nb_points];
            double[] Px = new double[nb_points];
            // Halved when passed to pic2data3, so the output wavelength grid steps by 0.5.
            double d_lambda = 1;
            // Degree of the primary fit; it is raised to 3 before the final fit.
            int deg = 2;
            // Passed to fitPoly alongside the points; every entry is set to 1 in this method.
            double[] new_mask = new double[nb_points];
            // Five slots, a0 to a4, so the reporting loops can always evaluate a full quartic
            // whatever degree was fitted.
            double[] coeffs = new double[5];
            MathLib math = new MathLib();

            double LISA_pixel_size = 5.4;
            // Example: a camera with pixel_size 2.7 gives 5.4 / 2.7 = 2, so the first table
            // position 1084 becomes 2168; pixel_size 5.4 leaves the table unchanged.
            double coeff_unit = LISA_pixel_size / pixel_size; // Coefficient pour passer des pixels de LISA aux pixedls de la CCD utilisee

            // Each entry pairs a reference wavelength with its expected LISA position scaled to
            // the current camera. Here the entries run in increasing wavelength. Px is overwritten
            // later with measured positions, so these scaled values only feed the primary fit and
            // the anchor taken below.
            lambda[0] = 4200.674;
            Px[0] = 1084 * coeff_unit;
            new_mask[0] = 1;

            lambda[1] = 4426.001;
            Px[1] = 1192 * coeff_unit;
            new_mask[1] = 1;

            lambda[2] = 4657.901;
            Px[2] = 1300 * coeff_unit;
            new_mask[2] = 1;

            lambda[3] = 4764.865;
            Px[3] = 1352 * coeff_unit;
            new_mask[3] = 1;

            lambda[4] = 4879.864;
            Px[4] = 1404 * coeff_unit;
            new_mask[4] = 1;

            lambda[5] = 5535.48;
            Px[5] = 1708 * coeff_unit;
            new_mask[5] = 1;

            lambda[6] = 6416.307;
            Px[6] = 2116 * coeff_unit;
            new_mask[6] = 1;

            lambda[7] = 6677.282;
            Px[7] = 2234 * coeff_unit;
            new_mask[7] = 1;

            lambda[8] = 6752.834;
            Px[8] = 2274 * coeff_unit;
            new_mask[8] = 1;

            lambda[9] = 6871.289;
            Px[9] = 2328 * coeff_unit;
            new_mask[9] = 1;

            lambda[10] = 6965.431;
            Px[10] = 2370 * coeff_unit;
            new_mask[10] = 1;

            lambda[11] = 7067.218;
            Px[11] = 2416 * coeff_unit;
            new_mask[11] = 1;

            lambda[12] = 7383.98;
            Px[12] = 2562 * coeff_unit;
            new_mask[12] = 1;

            lambda[13] = 7635.106;
            Px[13] = 2674 * coeff_unit;
            new_mask[13] = 1;


            // Fit en r?solution primaire
            coeffs[4] = coeffs[3] = coeffs[2] = coeffs[1] = coeffs[0] = 0;


            // Wavelength is the abscissa and pixel the ordinate, giving a pixel-from-wavelength
            // law. The loop below confirms these roles: it evaluates coeffs at lambda[j] and
            // compares the result with Px[j]. That is why this RMS is reported in pixels.
            math.fitPoly(nb_points, deg, lambda, Px, new_mask, coeffs, ref rms);

            txtOut.Text += "--------------------------------------------------------------------------" + "\r\n";
            txtOut.Text += "Dispersion primaire : " + "\r\n";
            txtOut.Text += "Coefficient a4 : " + coeffs[4].ToString("0.000000E00") + "\r\n";
            txtOut.Text += "Coefficient a3 : " + coeffs[3].ToString("0.000000E00") + "\r\n";
            txtOut.Text += "Coefficient a2 : " + coeffs[2].ToString("0.000000E00") + "\r\n";
            txtOut.Text += "Coefficient a1 : " + coeffs[1].ToString("0.00000") + "\r\n";
            txtOut.Text += "Coefficient a0 : " + coeffs[0].ToString("0.000") + "\r\n";
            txtOut.Text += "--------------------------------------------------------------------------" + "\r\n";
            txtOut.Text += "RMS : " + rms.ToString("0.000000") + " (en pixels)" + "\r\n";
            txtOut.Text += "--------------------------------------------------------------------------" + "\r\n";
            txtOut.Text += "Ecart d'ajustement sur les points primaires :" + "\r\n";
            for (int j = 0; j < nb_points; j++)
            {
                // Evaluates the primary law at the table wavelength. dx is the table position
                // minus the fitted position, so a positive dx means the table places the line
                // above the fit.
                double ajust_loi_disp1 = coeffs[4] * lambda[j] * lambda[j] * lambda[j] * lambda[j] + coeffs[3] * lambda[j] * lambda[j] * lambda[j] + coeffs[2] * lambda[j] * lambda[j] + coeffs[1] * lambda[j] + coeffs[0];
                int j2 = j + 1;
                double ecart1 = Px[j] - ajust_loi_disp1;
                txtOut.Text += "point #" + j2 + "  Lambda = " + lambda[j].ToString("0.000") + "  px = " + ajust_loi_disp1.ToString("0.000") + "  dx = " + ecart1.ToString("0.000") + "\r\n";
            }
            // Moving the caret to the end and scrolling keeps the latest lines visible. DoEvents
            // lets the form repaint the text box before the line search that follows.
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();




            // Holds pos_line_ref, a pixel position despite the variable's name. It is added as an
            // offset to every predicted line position in the loop below.
            double lambda_ref_line = pos_line_ref; // Raie de l'argon à définir suivant les conditions expérimentrale
            lambda1_raie = 0;



            // Captured before the loop because the loop overwrites Px in place, Px[6] included.
            // This keeps the scaled table position of entry 6 as the anchor for the shift.
            double position_argon_incertitude = Px[6]; // Incertitude sur la position en pixels dans final_image1 avant interpolation (pos_avant_interpol)
            double position_argon_tmp = 0;
            double[] tmp_position_argon_incertitude = new double[nb_points];
            for (int i = 0; i < nb_points; i++)
            {
                int j = 0, j2 = 0;
                // Predicted position is the primary law at lambda[i] plus (pos_line_ref - Px[6]),
                // so entry 6 is sought near pos_line_ref and the others keep their spacing.
                // Example with coeff_unit 1: Px[6] = 2116 and pos_line_ref = 2200 give a shift of
                // +84, so a line the law puts at 1708 is sought near 1792.
                double position_argon_incertitude_tmp = coeffs[4] * lambda[i] * lambda[i] * lambda[i] * lambda[i] + coeffs[3] * lambda[i] * lambda[i] * lambda[i] + coeffs[2] * lambda[i] * lambda[i] + coeffs[1] * lambda[i] + coeffs[0] + lambda_ref_line - position_argon_incertitude;
                double window = 2;

                // Coarse pass over ±10 pixels (window * 5) around the prediction. The int cast
                // truncates, so 1792.7 gives the range 1782 to 1802. line_pos_emission writes the
                // peak index it finds into position.
                j = (int)(position_argon_incertitude_tmp - window * 5);
                j2 = (int)(position_argon_incertitude_tmp + window * 5);
                line_pos_emission(argon, j, j2, ref position); // Recherche du pic du profil de la raie d'émission de l'argon dans l'image prise avec LISA

                // Fine pass re-centred on the found peak with a narrower ±8 window (window * 4).
                // For example, a peak at 1795 gives 1787 to 1803, and line_pos then fills
                // lambda1_raie and lambda_raie for that range.
                j = (int)(position - window * 4);
                j2 = (int)(position + window * 4);
                line_pos(argon, j, j2, ref lambda1_raie, ref lambda_raie); // Calcul de l'incertitude sur la position du pic de l'argon dans l'image prise avec LISA
                // The table position is replaced by the measured one. After the loop, Px holds
                // measured positions for every entry, and both the final fit and the wavelength
                // residual report use them.
                Px[i] = lambda_raie;
                new_mask[i] = 1;
                // Collects the first output of line_pos for each line. The median of these becomes
                // the single value handed to compute_resolution, so one badly measured line does
                // not dominate it.
                tmp_position_argon_incertitude[i] = lambda1_raie;
            }
            position_argon_tmp = hmedian(ref tmp_position_argon_incertitude);


            // // Fit en r?solution finale
            deg = 3;
            // Reset so values from the degree-2 fit cannot remain in slots the cubic fit may leave
            // untouched. The report below and pic2data3 read all five slots.
            coeffs[4] = coeffs[3] = coeffs[2] = coeffs[1] = coeffs[0] = 0;
            // Roles are swapped from the primary fit: measured pixel is the abscissa and
            // wavelength the ordinate, giving the wavelength-from-pixel law used for the
            // conversion. rms now comes out in angstroms.
            math.fitPoly(nb_points, deg, Px, lambda, new_mask, coeffs, ref rms);

            // The ref outputs are assigned before compute_resolution is called. That call reads a4
            // to a1 from these outputs and the constant directly from coeffs[0].
            a4 = coeffs[4];
            a3 = coeffs[3];
            a2 = coeffs[2];
            a1 = coeffs[1];
            a0 = coeffs[0];



            // conversion pic => data


            double pos_ref = 0;
            // The output grid starts at the law's constant rounded up, plus 2. For example,
            // coeffs[0] = 3800.3 gives 3803.
            double lambda2 = Math.Ceiling(coeffs[0]) + 2;
            double new_a0 = 0;

            // When taille_finale is 0, pic2data3 chooses the length from the wavelength span, and
            // that length is stored back into taille_finale. When it is nonzero, the length is
            // imposed, so later calls with the same taille_finale produce arrays of equal length.
            if (taille_finale == 0)
            {
                // pos_ref is 0 and coeffs[0] is passed as lambda_ref. pic2data3 subtracts the
                // law's non-constant terms at pos_ref, which are all zero at 0, so the constant
                // stays coeffs[0] and new_a0 comes back equal to it.
                pic2data3(etoile, ref resultat, coeffs[4], coeffs[3], coeffs[2], coeffs[1], coeffs[0], pos_ref, lambda2, d_lambda / 2, flag_interpol, ref new_a0);
                // resultat has two rows (wavelength and flux), so Length / 2 is the sample count;
                // a 2 x 6395 array gives 6395.
                taille_finale = resultat.Length / 2;
            }
            else
            {
                pic2data3(etoile, ref resultat, coeffs[4], coeffs[3], coeffs[2], coeffs[1], coeffs[0], pos_ref, lambda2, d_lambda / 2, flag_interpol, taille_finale, ref new_a0);
            }

            //// Calcul de la résolution

            compute_resolution(a4, a3, a2, a1, coeffs[0], pos_ref, position_argon_tmp, etoile.Length, ref resolution);
            // Et enregistrement des resultats


            txtOut.Text += "--------------------------------------------------------------------------" + "\r\n";
            txtOut.Text += "Loi de dispersion inverse  " + "\r\n";
            txtOut.Text += "Coefficient a4 : " + coeffs[4].ToString("0.000000E00") + "\r\n";
            txtOut.Text += "Coefficient a3 : " + coeffs[3].ToString("0.000000E00") + "\r\n";
            txtOut.Text += "Coefficient a2 : " + coeffs[2].ToString("0.000000E00") + "\r\n";
            txtOut.Text += "Coefficient a1 : " + coeffs[1].ToString("0.00000") + "\r\n";
            txtOut.Text += "Coefficient a0 : " + coeffs[0].ToString("0.000") + "\r\n";
            txtOut.Text += "--------------------------------------------------------------------------" + "\r\n";
            // Only this line switches language on Global.LANGUE; the other labels stay in French.
            if (Global.LANGUE == "FR")
                txtOut.Text += "RMS : " + rms.ToString("0.000000") + " (en angstroms)" + "\r\n";
            else
                txtOut.Text += "RMS : " + rms.ToString("0.000000") + " (in angstroms)" + "\r\n";
            txtOut.Text += "--------------------------------------------------------------------------" + "\r\n";
            txtOut.Text += "Ecart d'ajustement en longueur d'onde" + "\r\n";
            // Residuals of the final law at the measured positions: dlambda is the table
            // wavelength minus the fitted wavelength, in angstroms.
            for (int j = 0; j < nb_points; j++)
            {
                double ajust_loi_disp = coeffs[4] * Px[j] * Px[j] * Px[j] * Px[j] + coeffs[3] * Px[j] * Px[j] * Px[j] + coeffs[2] * Px[j] * Px[j] + coeffs[1] * Px[j] + coeffs[0];
                int j2 = j + 1;
                double ecart = lambda[j] - ajust_loi_disp;
                txtOut.Text += "point #" + j2 + "  x = " + Px[j].ToString("0.000") + "  lambda = " + ajust_loi_disp.ToString("0.000") + "  dlambda = " + ecart.ToString("0.000") + "\r\n";
            }
            txtOut.Text += "--------------------------------------------------------------------------" + "\r\n";
            // Same scroll and repaint as after the primary report, so the final results show
            // before the method returns.
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();
        }

        /// <summary>
        /// Same two-fit procedure as l_calib_LISA_telescope, over a thirteen-entry table that
        /// reaches longer wavelengths with its own LISA positions. The anchor for the search offset
        /// is entry 0 instead of entry 6.
        /// </summary>
        public void l_calib_LISA_telescope_IR(double[] etoile, double[] argon, double pixel_size, double lambda_line_ref, double pos_line_ref, ref double[,] resultat, ref double a4, ref double a3, ref double a2, ref double a1, ref double a0, ref double rms, ref double resolution, bool flag_interpol, ref int taille_finale, TextBox txtOut)
        {

            double lambda1_raie = 0;
            double lambda_raie = 0;
            int position = 0;
            // Thirteen calibration pairs; all arrays below are sized from this count.
            int nb_points = 13;
            double[] lambda = new double[nb_points];
            double[] Px = new double[nb_points];
            double d_lambda = 1;
            int deg = 2;
            double[] new_mask = new double[nb_points];
            double[] coeffs = new double[5];
            MathLib math = new MathLib();

            double LISA_pixel_size = 5.4;
            double coeff_unit = LISA_pixel_size / pixel_size; // Coefficient pour passer des pixels de LISA aux pixedls de la CCD utilisee

             // The table is not in wavelength order: entries 9 and 10 lie below entry 0, and
             // entries 11 and 12 lie above entry 8. Both residual reports list points in this
             // index order.
             lambda[0] = 6965.431;
             Px[0] = 1724 * coeff_unit;
             new_mask[0] = 1;

             lambda[1] = 7067.218;
             Px[1] = 1772 * coeff_unit;
             new_mask[1] = 1;

             lambda[2] = 7383.98;
             Px[2] = 1918 * coeff_unit;
             new_mask[2] = 1;

             lambda[3] = 7635.106;
             Px[3] = 2036 * coeff_unit;
             new_mask[3] = 1;

             lambda[4] = 7724.207;
             Px[4] = 2076 * coeff_unit;
             new_mask[4] = 1;

             lambda[5] = 7948.176;
             Px[5] = 2178 * coeff_unit;
             new_mask[5] = 1;

             lambda[6] = 8264.522;
             Px[6] = 2326 * coeff_unit;
             new_mask[6] = 1;

             lambda[7] = 8521.442;
             Px[7] = 2444 * coeff_unit;
             new_mask[7] = 1;

             lambda[8] = 9122.967;
             Px[8] = 2722 * coeff_unit;
             new_mask[8] = 1;

             lambda[9] = 6752.834;
             Px[9] = 1624 * coeff_unit;
             new_mask[9] = 1;

             lambda[10] = 6871.289;
             Px[10] = 1680 * coeff_unit;
             new_mask[10] = 1;

             lambda[11] = 9224.499;
             Px[11] = 2768 * coeff_unit;
             new_mask[11] = 1;

             lambda[12] = 9657.786;
             Px[12] = 2968 * coeff_unit;
             new_mask[12] = 1;


            // Fit en r?solution primaire
            coeffs[4] = coeffs[3] = coeffs[2] = coeffs[1] = coeffs[0] = 0;


            // Primary pixel-from-wavelength fit of degree 2, as in the visible-range method; its
            // RMS is in pixels.
            math.fitPoly(nb_points, deg, lambda, Px, new_mask, coeffs, ref rms);

            txtOut.Text += "--------------------------------------------------------------------------" + "\r\n";
            txtOut.Text += "Dispersion primaire : " + "\r\n";
            txtOut.Text += "Coefficient a4 : " + coeffs[4].ToString("0.000000E00") + "\r\n";
            txtOut.Text += "Coefficient a3 : " + coeffs[3].ToString("0.000000E00") + "\r\n";
            txtOut.Text += "Coefficient a2 : " + coeffs[2].ToString("0.000000E00") + "\r\n";
            txtOut.Text += "Coefficient a1 : " + coeffs[1].ToString("0.00000") + "\r\n";
            txtOut.Text += "Coefficient a0 : " + coeffs[0].ToString("0.000") + "\r\n";
            txtOut.Text += "--------------------------------------------------------------------------" + "\r\n";
            txtOut.Text += "RMS : " + rms.ToString("0.000000") + " (en pixels)" + "\r\n";
            txtOut.Text += "--------------------------------------------------------------------------" + "\r\n";
            txtOut.Text += "Ecart d'ajustement sur les points primaires :" + "\r\n";
            for (int j = 0; j < nb_points; j++)
            {
                double ajust_loi_disp1 = coeffs[4] * lambda[j] * lambda[j] * lambda[j] * lambda[j] + coeffs[3] * lambda[j] * lambda[j] * lambda[j] + coeffs[2] * lambda[j] * lambda[j] + coeffs[1] * lambda[j] + coeffs[0];
                int j2 = j + 1;
                double ecart1 = Px[j] - ajust_loi_disp1;
                txtOut.Text += "point #" + j2 + "  Lambda = " + lambda[j].ToString("0.000") + "  px = " + ajust_loi_disp1.ToString("0.000") + "  dx = " + ecart1.ToString("0.000") + "\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();




            double lambda_ref_line = pos_line_ref; // Raie de l'argon à définir suivant les conditions expérimentrale
            lambda1_raie = 0;



            // Px[0] is read before the loop overwrites it at i = 0. Example with coeff_unit 1:
            // Px[0] = 1724 and pos_line_ref = 1750 shift every prediction by +26.
            double position_argon_incertitude = Px[0]; // Incertitude sur la position en pixels dans final_image1 avant interpolation (pos_avant_interpol)
            double position_argon_tmp = 0;
            double[] tmp_position_argon_incertitude = new double[nb_points];
            for (int i = 0; i < nb_points; i++)
            {
                int j = 0, j2 = 0;
                // Primary law at lambda[i] plus (pos_line_ref - Px[0]), so entry 0 is sought near
                // pos_line_ref.
                double position_argon_incertitude_tmp = coeffs[4] * lambda[i] * lambda[i] * lambda[i] * lambda[i] + coeffs[3] * lambda[i] * lambda[i] * lambda[i] + coeffs[2] * lambda[i] * lambda[i] + coeffs[1] * lambda[i] + coeffs[0] + lambda_ref_line - position_argon_incertitude;
                double window = 2;

                // Coarse ±10-pixel window around the prediction, truncated to int, for the peak
                // search.
                j = (int)(position_argon_incertitude_tmp - window * 5);
                j2 = (int)(position_argon_incertitude_tmp + window * 5);
                line_pos_emission(argon, j, j2, ref position); // Recherche du pic du profil de la raie d'émission de l'argon dans l'image prise avec LISA

                // Fine ±8-pixel window around the peak found by line_pos_emission.
                j = (int)(position - window * 4);
                j2 = (int)(position + window * 4);
                line_pos(argon, j, j2, ref lambda1_raie, ref lambda_raie); // Calcul de l'incertitude sur la position du pic de l'argon dans l'image prise avec LISA
                // Measured position replaces the table value used by the primary fit.
                Px[i] = lambda_raie;
                new_mask[i] = 1;
                tmp_position_argon_incertitude[i] = lambda1_raie;
            }
            // Median of the first line_pos output over all thirteen lines, passed to
            // compute_resolution.
            position_argon_tmp = hmedian(ref tmp_position_argon_incertitude);


            // // Fit en r?solution finale
            deg = 3;
            // Clears the degree-2 coefficients before the cubic fit.
            coeffs[4] = coeffs[3] = coeffs[2] = coeffs[1] = coeffs[0] = 0;
            // Inverse fit on the measured positions; this RMS is in angstroms.
            math.fitPoly(nb_points, deg, Px, lambda, new_mask, coeffs, ref rms);

            a4 = coeffs[4];
            a3 = coeffs[3];
            a2 = coeffs[2];
            a1 = coeffs[1];
            a0 = coeffs[0];



            // conversion pic => data


            double pos_ref = 0;
            // Grid start is the constant rounded up plus 2, stepping by 0.5.
            double lambda2 = Math.Ceiling(coeffs[0]) + 2;
            double new_a0 = 0;

            // A taille_finale of 0 lets pic2data3 pick the length and stores it; otherwise the
            // length is imposed.
            if (taille_finale == 0)
            {
                pic2data3(etoile, ref resultat, coeffs[4], coeffs[3], coeffs[2], coeffs[1], coeffs[0], pos_ref, lambda2, d_lambda / 2, flag_interpol, ref new_a0);
                // Two rows per sample, so halving the total length gives the sample count.
                taille_finale = resultat.Length / 2;
            }
            else
            {
                pic2data3(etoile, ref resultat, coeffs[4], coeffs[3], coeffs[2], coeffs[1], coeffs[0], pos_ref, lambda2, d_lambda / 2, flag_interpol, taille_finale, ref new_a0);
            }

            //// Calcul de la résolution

            compute_resolution(a4, a3, a2, a1, coeffs[0], pos_ref, position_argon_tmp, etoile.Length, ref resolution);
            // Et enregistrement des resultats


            txtOut.Text += "--------------------------------------------------------------------------" + "\r\n";
            txtOut.Text += "Loi de dispersion inverse  " + "\r\n";
            txtOut.Text += "Coefficient a4 : " + coeffs[4].ToString("0.000000E00") + "\r\n";
            txtOut.Text += "Coefficient a3 : " + coeffs[3].ToString("0.000000E00") + "\r\n";
            txtOut.Text += "Coefficient a2 : " + coeffs[2].ToString("0.000000E00") + "\r\n";
            txtOut.Text += "Coefficient a1 : " + coeffs[1].ToString("0.00000") + "\r\n";
            txtOut.Text += "Coefficient a0 : " + coeffs[0].ToString("0.000") + "\r\n";
            txtOut.Text += "--------------------------------------------------------------------------" + "\r\n";
            // The unit text follows Global.LANGUE.
            if (Global.LANGUE == "FR")
                txtOut.Text += "RMS : " + rms.ToString("0.000000") + " (en angstroms)" + "\r\n";
            else
                txtOut.Text += "RMS : " + rms.ToString("0.000000") + " (in angstroms)" + "\r\n";
            txtOut.Text += "--------------------------------------------------------------------------" + "\r\n";
            txtOut.Text += "Ecart d'ajustement en longueur d'onde" + "\r\n";
            // Wavelength residuals of the final law at the measured positions.
            for (int j = 0; j < nb_points; j++)
            {
                double ajust_loi_disp = coeffs[4] * Px[j] * Px[j] * Px[j] * Px[j] + coeffs[3] * Px[j] * Px[j] * Px[j] + coeffs[2] * Px[j] * Px[j] + coeffs[1] * Px[j] + coeffs[0];
                int j2 = j + 1;
                double ecart = lambda[j] - ajust_loi_disp;
                txtOut.Text += "point #" + j2 + "  x = " + Px[j].ToString("0.000") + "  lambda = " + ajust_loi_disp.ToString("0.000") + "  dlambda = " + ecart.ToString("0.000") + "\r\n";
            }
            txtOut.Text += "--------------------------------------------------------------------------" + "\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();
        }
        //-------------
        // conversion pic => data
        //-------------		
        public void pic2data_lin(double[] profil, ref double[,] resultat, double dispersion, double lambda_ref, double pos_ref, double pas, bool flag_interpol)
        {
            // Resamples profil onto a regular wavelength grid using the linear law lambda = (x -
            // pos_ref) * dispersion + lambda_ref. For example, dispersion 2, lambda_ref 5000 and
            // pos_ref 100 give 4802 for the first pixel. A MathLib spline through the (wavelength,
            // flux) nodes is evaluated by seval at each grid point. There is no catch here, so
            // exceptions reach the caller.
            int nb_points = profil.Length, j;
            // tailles_CCD de l'image (données), taille_transfo du fichier a tester, j indice dans les boucles
            double x;  // numero du pixel

            double[] lambda = new double[nb_points];
            double[] data = new double[nb_points];
            double[] b = new double[nb_points];
            double[] c = new double[nb_points];
            double[] d = new double[nb_points];
            double[] vecteur_lambda = new double[nb_points];


            for (j = 0; j < nb_points; j++)
            {
                x = j + 1;
                // Pixel numbers are 1-based, so profil[0] maps to x = 1.
                vecteur_lambda[j] = (x - pos_ref) * dispersion + lambda_ref;
            }
            MathLib math = new MathLib();
            for (j = 0; j < nb_points; j++)
            {
                lambda[j] = vecteur_lambda[j];
                data[j] = profil[j];
            }

            // Fills the coefficient arrays b, c and d that every seval call below reads together
            // with the same nodes, so it must run before the sampling loop.
            math.spline(nb_points, lambda, data, b, c, d);

            double lambda_raie;
            // n keeps the node count because nb_points is reused next as the output sample count.
            int n = nb_points;

            // Span divided by step, truncated. A span of 3000 with pas 0.5 gives 6000 samples. A
            // law that decreases with pixel gives a negative count, and the array allocation then
            // throws.
            nb_points = (int)((vecteur_lambda[nb_points - 1] - vecteur_lambda[0]) / pas);

            resultat = new double[2, nb_points];
            for (j = 0; j < nb_points; j++)
            {
                // The grid starts exactly at the first node's wavelength.
                lambda_raie = vecteur_lambda[0] + j * pas;
                if (lambda_raie < vecteur_lambda[0])
                {
                    // Out-of-range samples are not extrapolated. Below the nodes they take the
                    // value at the second node, and above the nodes the value at the
                    // second-to-last node.
                    resultat[1, j] = math.seval(n, vecteur_lambda[1], lambda, data, b, c, d, flag_interpol);
                }
                else if (lambda_raie > vecteur_lambda[n - 1])
                {
                    resultat[1, j] = math.seval(n, vecteur_lambda[n - 2], lambda, data, b, c, d, flag_interpol);
                }
                else
                {
                    resultat[1, j] = math.seval(n, lambda_raie, lambda, data, b, c, d, flag_interpol);
                }
                // Row 0 holds the wavelength and row 1 the interpolated flux.
                resultat[0, j] = lambda_raie;
            }
        }
        /// <summary>
        /// Resamples as pic2data_lin does, but the law is a full quartic with coef0 as its
        /// constant, and the grid starts at lambda0 rather than at the first node. Samples can
        /// therefore fall outside the nodes and take the clamped values. Exceptions are caught and
        /// shown in a message box, and the method then returns normally.
        /// </summary>
        public void pic2data33_raw(double[] profil, ref double[,] resultat, double coef4, double coef3, double coef2, double coef1, double coef0, double lambda0, double pas, bool flag_interpol)
        {
            try
            {
                int nb_points = profil.Length, j;
                // tailles_CCD de l'image (données), taille_transfo du fichier a tester, j indice dans les boucles
                double x;  // numero du pixel

                double[] lambda = new double[nb_points];
                double[] data = new double[nb_points];
                double[] b = new double[nb_points];
                double[] c = new double[nb_points];
                double[] d = new double[nb_points];
                double[] vecteur_lambda = new double[nb_points];


                for (j = 0; j < nb_points; j++)
                {
                    x = j + 1;
                    // Quartic in the 1-based pixel. For example, coef1 = 2, coef0 = 4000 and the
                    // others 0 give 4002 at pixel 1 and 4200 at pixel 100.
                    vecteur_lambda[j] = coef4 * x * x * x * x + coef3 * x * x * x + coef2 * x * x + coef1 * x + coef0;
                }
                MathLib math = new MathLib();
                for (j = 0; j < nb_points; j++)
                {
                    lambda[j] = vecteur_lambda[j];
                    data[j] = profil[j];
                }

                math.spline(nb_points, lambda, data, b, c, d);

                double lambda_raie;
                int n = nb_points;

                // The count comes from the law's span and ignores lambda0. With lambda0 above the
                // first node, the grid runs past the last node, and those trailing samples take
                // the clamped value.
                nb_points = (int)((vecteur_lambda[nb_points - 1] - vecteur_lambda[0]) / pas);

                resultat = new double[2, nb_points];
                for (j = 0; j < nb_points; j++)
                {
                    lambda_raie = lambda0 + j * pas;
                    // Clamping below the first node uses the second node's wavelength; clamping
                    // above the last node uses the second-to-last.
                    if (lambda_raie < vecteur_lambda[0])
                    {
                        resultat[1, j] = math.seval(n, vecteur_lambda[1], lambda, data, b, c, d, flag_interpol);
                    }
                    else if (lambda_raie > vecteur_lambda[n - 1])
                    {
                        resultat[1, j] = math.seval(n, vecteur_lambda[n - 2], lambda, data, b, c, d, flag_interpol);
                    }
                    else
                    {
                        resultat[1, j] = math.seval(n, lambda_raie, lambda, data, b, c, d, flag_interpol);
                    }
                    resultat[0, j] = lambda_raie;
                }
            }
            catch (Exception ee)
            {
                // Any exception is reported here and swallowed, so the caller gets no error
                // signal. resultat may still be the array the caller passed in if the failure came
                // before the new allocation.
                MessageBox.Show("Erreur : " + ee);
            }
        }

        /// <summary>
        /// Same as the overload above, except that the output length is taille_finale instead of
        /// being derived from the span.
        /// </summary>
        public void pic2data33_raw(double[] profil, ref double[,] resultat, double coef4, double coef3, double coef2, double coef1, double coef0, double lambda0, double pas, bool flag_interpol, int taille_finale)
        {
            try
            {
                int nb_points = profil.Length, j;
                // tailles_CCD de l'image (données), taille_transfo du fichier a tester, j indice dans les boucles
                double x;  // numero du pixel

                double[] lambda = new double[nb_points];
                double[] data = new double[nb_points];
                double[] b = new double[nb_points];
                double[] c = new double[nb_points];
                double[] d = new double[nb_points];
                double[] vecteur_lambda = new double[nb_points];


                for (j = 0; j < nb_points; j++)
                {
                    x = j + 1;
                    vecteur_lambda[j] = coef4 * x * x * x * x + coef3 * x * x * x + coef2 * x * x + coef1 * x + coef0;
                }
                MathLib math = new MathLib();
                for (j = 0; j < nb_points; j++)
                {
                    lambda[j] = vecteur_lambda[j];
                    data[j] = profil[j];
                }

                math.spline(nb_points, lambda, data, b, c, d);

                double lambda_raie;
                int n = nb_points;

                // Imposed length: lambda0 4000, pas 0.5 and taille_finale 6000 put the last sample
                // at 6999.5 whatever span the law covers. A negative taille_finale makes the
                // allocation throw into the catch.
                nb_points = taille_finale;

                resultat = new double[2, nb_points];
                for (j = 0; j < nb_points; j++)
                {
                    lambda_raie = lambda0 + j * pas;
                    if (lambda_raie < vecteur_lambda[0])
                    {
                        // Same clamping to the second and second-to-last node wavelengths.
                        resultat[1, j] = math.seval(n, vecteur_lambda[1], lambda, data, b, c, d, flag_interpol);
                    }
                    else if (lambda_raie > vecteur_lambda[n - 1])
                    {
                        resultat[1, j] = math.seval(n, vecteur_lambda[n - 2], lambda, data, b, c, d, flag_interpol);
                    }
                    else
                    {
                        resultat[1, j] = math.seval(n, lambda_raie, lambda, data, b, c, d, flag_interpol);
                    }
                    resultat[0, j] = lambda_raie;
                }
            }
            catch (Exception ee)
            {
                // Errors are shown and swallowed, as in the other overload.
                MessageBox.Show("Erreur : " + ee);
            }
        }
        /// <summary>
        /// Quartic law with coef0 as its constant, as in pic2data33_raw, but interpolation uses an
        /// alglib interpolant instead of MathLib's spline and seval.
        /// </summary>
        public void pic2data3_raw(double[] profil, ref double[,] resultat, double coef4, double coef3, double coef2, double coef1, double coef0, double lambda0, double pas, bool flag_interpol)
        {
            try
            {
                int nb_points = profil.Length, j;
                // tailles_CCD de l'image (données), taille_transfo du fichier a tester, j indice dans les boucles
                double x;  // numero du pixel

                double[] lambda = new double[nb_points];
                double[] vecteur_lambda = new double[nb_points];


                for (j = 0; j < nb_points; j++)
                {
                    x = j + 1;
                    vecteur_lambda[j] = coef4 * x * x * x * x + coef3 * x * x * x + coef2 * x * x + coef1 * x + coef0;
                }

                double[] data = new double[nb_points];
                for (j = 0; j < nb_points; j++)
                {
                    lambda[j] = vecteur_lambda[j];
                    data[j] = profil[j];
                }

                alglib.spline1dinterpolant spline1dobj;

                // flag_interpol false builds a piecewise-linear interpolant; true builds an Akima
                // spline, which follows the data with less overshoot near sharp features than a
                // plain cubic spline.
                if (!flag_interpol)
                    alglib.spline1dbuildlinear(lambda, data, out spline1dobj);
                else
                    alglib.spline1dbuildakima(lambda, data, out spline1dobj);

                double lambda_raie;
                int n = nb_points;

                // Count is span / pas truncated, as in the MathLib version.
                nb_points = (int)((vecteur_lambda[nb_points - 1] - vecteur_lambda[0]) / pas);

                resultat = new double[2, nb_points];
                for (j = 0; j < nb_points; j++)
                {
                    lambda_raie = lambda0 + j * pas;
                    if (lambda_raie < vecteur_lambda[0])
                    {
                        // spline1dcalc evaluates the interpolant; out-of-range samples are clamped
                        // to the second or second-to-last node wavelength.
                        resultat[1, j] = alglib.spline1dcalc(spline1dobj, vecteur_lambda[1]);
                    }
                    else if (lambda_raie > vecteur_lambda[n - 1])
                    {
                        resultat[1, j] = alglib.spline1dcalc(spline1dobj, vecteur_lambda[n - 2]);
                    }
                    else
                    {
                        resultat[1, j] = alglib.spline1dcalc(spline1dobj, lambda_raie);
                    }
                    resultat[0, j] = lambda_raie;
                }
            }
            catch (Exception ee)
            {
                // Errors are shown in a message box and swallowed.
                MessageBox.Show("Erreur : " + ee);
            }
        }

        /// <summary>
        /// alglib variant with its output length imposed by taille_finale.
        /// </summary>
        public void pic2data3_raw(double[] profil, ref double[,] resultat, double coef4, double coef3, double coef2, double coef1, double coef0, double lambda0, double pas, bool flag_interpol, int taille_finale)
        {
            try
            {
                int nb_points = profil.Length, j;
                // tailles_CCD de l'image (données), taille_transfo du fichier a tester, j indice dans les boucles
                double x;  // numero du pixel

                double[] lambda = new double[nb_points];
                double[] vecteur_lambda = new double[nb_points];


                for (j = 0; j < nb_points; j++)
                {
                    x = j + 1;
                    vecteur_lambda[j] = coef4 * x * x * x * x + coef3 * x * x * x + coef2 * x * x + coef1 * x + coef0;
                }

                double[] data = new double[nb_points];
                for (j = 0; j < nb_points; j++)
                {
                    lambda[j] = vecteur_lambda[j];
                    data[j] = profil[j];
                }

                alglib.spline1dinterpolant spline1dobj;

                if (!flag_interpol)
                    alglib.spline1dbuildlinear(lambda, data, out spline1dobj);
                else
                    alglib.spline1dbuildakima(lambda, data, out spline1dobj);

                double lambda_raie;
                int n = nb_points;

                // Length comes from the caller, so samples past the last node take the clamped
                // value.
                nb_points = taille_finale;

                resultat = new double[2, nb_points];
                for (j = 0; j < nb_points; j++)
                {
                    lambda_raie = lambda0 + j * pas;
                    if (lambda_raie < vecteur_lambda[0])
                    {
                        // Below-range samples read the interpolant at the second node.
                        resultat[1, j] = alglib.spline1dcalc(spline1dobj, vecteur_lambda[1]);
                    }
                    else if (lambda_raie > vecteur_lambda[n - 1])
                    {
                        resultat[1, j] = alglib.spline1dcalc(spline1dobj, vecteur_lambda[n - 2]);
                    }
                    else
                    {
                        resultat[1, j] = alglib.spline1dcalc(spline1dobj, lambda_raie);
                    }
                    resultat[0, j] = lambda_raie;
                }
            }
            catch (Exception ee)
            {
                // Errors are shown and swallowed.
                MessageBox.Show("Erreur : " + ee);
            }
        }

        // Conversion soustractive (celle utilisée, en général)
        public void pic2data33(double[] profil, ref double[,] resultat, double coef4, double coef3, double coef2, double coef1, double lambda_ref, double pos_ref, double lambda0, double pas, bool flag_interpol, ref double new_a0)
        {
            // The constant term is not taken as a coefficient. It is solved so the law passes
            // through (pos_ref, lambda_ref) and returned through new_a0; the rest follows
            // pic2data33_raw with MathLib splines.
            try
            {
                int nb_points = profil.Length, j;
                // tailles_CCD de l'image (données), taille_transfo du fichier a tester, j indice dans les boucles
                double x, lambda_loc;  // numero du pixel

                double[] lambda = new double[nb_points];
                double[] data = new double[nb_points];
                double[] b = new double[nb_points];
                double[] c = new double[nb_points];
                double[] d = new double[nb_points];
                double[] vecteur_lambda = new double[nb_points];
                // Example: coef1 = 2, other coefficients 0, lambda_ref 5000 and pos_ref 100 give
                // lambda_loc 4800. The law then yields 5000 at x = 100 and 4802 at pixel 1.
                lambda_loc = lambda_ref - (pos_ref * coef1 + pos_ref * pos_ref * coef2 + pos_ref * pos_ref * pos_ref * coef3 + pos_ref * pos_ref * pos_ref * pos_ref * coef4);
                // Set before any interpolation, so new_a0 is updated even if a later step throws
                // into the catch.
                new_a0 = lambda_loc;
                for (j = 0; j < nb_points; j++)
                {
                    x = j + 1;
                    vecteur_lambda[j] = coef4 * x * x * x * x + coef3 * x * x * x + coef2 * x * x + coef1 * x + lambda_loc;
                }
                MathLib math = new MathLib();
                for (j = 0; j < nb_points; j++)
                {
                    lambda[j] = vecteur_lambda[j];
                    data[j] = profil[j];
                }

                // Spline coefficients must be built before the sampling loop reads them.
                math.spline(nb_points, lambda, data, b, c, d);

                double lambda_raie;
                int n = nb_points;

                // Output count comes from the span of the shifted law, truncated.
                nb_points = (int)((vecteur_lambda[nb_points - 1] - vecteur_lambda[0]) / pas);
                resultat = new double[2, nb_points];
                for (j = 0; j < nb_points; j++)
                {
                    lambda_raie = lambda0 + j * pas;
                    // Samples outside the nodes take the value at the second or second-to-last
                    // node.
                    if (lambda_raie < vecteur_lambda[0])
                    {
                        resultat[1, j] = math.seval(n, vecteur_lambda[1], lambda, data, b, c, d, flag_interpol);
                    }
                    else if (lambda_raie > vecteur_lambda[n - 1])
                    {
                        resultat[1, j] = math.seval(n, vecteur_lambda[n - 2], lambda, data, b, c, d, flag_interpol);
                    }
                    else
                    {
                        resultat[1, j] = math.seval(n, lambda_raie, lambda, data, b, c, d, flag_interpol);
                    }
                    resultat[0, j] = lambda_raie;
                }
            }
            catch (Exception ee)
            {
                // Errors are shown in a message box and swallowed.
                MessageBox.Show("Erreur : " + ee);
            }
        }

        /// <summary>
        /// Same solved-constant conversion with the output length imposed by taille_finale.
        /// </summary>
        public void pic2data33(double[] profil, ref double[,] resultat, double coef4, double coef3, double coef2, double coef1, double lambda_ref, double pos_ref, double lambda0, double pas, bool flag_interpol, int taille_finale, ref double new_a0)
        {
            try
            {
                int nb_points = profil.Length, j;
                // tailles_CCD de l'image (données), taille_transfo du fichier a tester, j indice dans les boucles
                double x, lambda_loc;  // numero du pixel

                double[] lambda = new double[nb_points];
                double[] data = new double[nb_points];
                double[] b = new double[nb_points];
                double[] c = new double[nb_points];
                double[] d = new double[nb_points];
                double[] vecteur_lambda = new double[nb_points];
                lambda_loc = lambda_ref - (pos_ref * coef1 + pos_ref * pos_ref * coef2 + pos_ref * pos_ref * pos_ref * coef3 + pos_ref * pos_ref * pos_ref * pos_ref * coef4);
                // Returned constant of the shifted law.
                new_a0 = lambda_loc;
                for (j = 0; j < nb_points; j++)
                {
                    x = j + 1;
                    vecteur_lambda[j] = coef4 * x * x * x * x + coef3 * x * x * x + coef2 * x * x + coef1 * x + lambda_loc;
                }
                MathLib math = new MathLib();
                for (j = 0; j < nb_points; j++)
                {
                    lambda[j] = vecteur_lambda[j];
                    data[j] = profil[j];
                }

                math.spline(nb_points, lambda, data, b, c, d);

                double lambda_raie;
                int n = nb_points;

                // Imposed length, so a wide lambda0 + taille_finale * pas range relies on the
                // clamping below.
                nb_points = taille_finale;

                resultat = new double[2, nb_points];
                for (j = 0; j < nb_points; j++)
                {
                    lambda_raie = lambda0 + j * pas;
                    if (lambda_raie < vecteur_lambda[0])
                    {
                        resultat[1, j] = math.seval(n, vecteur_lambda[1], lambda, data, b, c, d, flag_interpol);
                    }
                    else if (lambda_raie > vecteur_lambda[n - 1])
                    {
                        resultat[1, j] = math.seval(n, vecteur_lambda[n - 2], lambda, data, b, c, d, flag_interpol);
                    }
                    else
                    {
                        resultat[1, j] = math.seval(n, lambda_raie, lambda, data, b, c, d, flag_interpol);
                    }
                    resultat[0, j] = lambda_raie;
                }
            }
            catch (Exception ee)
            {
                // Errors are shown and swallowed.
                MessageBox.Show("Erreur : " + ee);
            }
        }

        /// <summary>
        /// Solved-constant conversion with alglib interpolation, called by both calibration methods
        /// when taille_finale is 0. It trims the output so no sample lies above the last node.
        /// </summary>
        public void pic2data3(double[] profil, ref double[,] resultat, double coef4, double coef3, double coef2, double coef1, double lambda_ref, double pos_ref, double lambda0, double pas, bool flag_interpol, ref double new_a0)
        {
            try
            {
                int nb_points = profil.Length, j;
                // tailles_CCD de l'image (données), taille_transfo du fichier a tester, j indice dans les boucles
                double x, lambda_loc;  // numero du pixel

                double[] vecteur_lambda = new double[nb_points];
                // With pos_ref 0, as the calibration methods pass it, every subtracted term is
                // zero and lambda_loc equals lambda_ref.
                lambda_loc = lambda_ref - (pos_ref * coef1 + pos_ref * pos_ref * coef2 + pos_ref * pos_ref * pos_ref * coef3 + pos_ref * pos_ref * pos_ref * pos_ref * coef4);
                new_a0 = lambda_loc;
                for (j = 0; j < nb_points; j++)
                {
                    x = j + 1;
                    vecteur_lambda[j] = coef4 * x * x * x * x + coef3 * x * x * x + coef2 * x * x + coef1 * x + lambda_loc;
                }

                double[] lambda = new double[nb_points];
                double[] data = new double[nb_points];

                for (j = 0; j < nb_points; j++)
                {
                    lambda[j] = vecteur_lambda[j];
                    data[j] = profil[j];
                }

                alglib.spline1dinterpolant spline1dobj;

                // Linear or Akima interpolant, chosen by flag_interpol.
                if (!flag_interpol)
                    alglib.spline1dbuildlinear(lambda, data, out spline1dobj);
                else
                    alglib.spline1dbuildakima(lambda, data, out spline1dobj);



                double lambda_raie;
                int n = nb_points;

                // Upper bound for the count, taken from the span of the law.
                nb_points = (int)((vecteur_lambda[nb_points - 1] - vecteur_lambda[0]) / pas);

                // Counts the leading grid samples up to the last node. Example: nodes from 3800 to
                // 7000 with pas 0.5 give 6400, but starting at lambda0 3803 the sample at j = 6395
                // is 7000.5, so the loop stops with 6395.
                int taille_utile = 0;

                for (j = 0; j < nb_points; j++)
                {
                    lambda_raie = lambda0 + j * pas;
                    if (lambda_raie > vecteur_lambda[n - 1])
                        break;
                    taille_utile++;
                }

                // Only ever shortens the output; a grid that never passes the last node keeps the
                // span-derived count.
                if (taille_utile < nb_points)
                    nb_points = taille_utile;

                // After trimming, every sample lies at or below the last node. Samples below the
                // first node still take the value at the second node.
                resultat = new double[2, nb_points];
                for (j = 0; j < nb_points; j++)
                {
                    lambda_raie = lambda0 + j * pas;
                    if (lambda_raie < vecteur_lambda[0])
                    {
                        resultat[1, j] = alglib.spline1dcalc(spline1dobj, vecteur_lambda[1]);
                    }
                    else if (lambda_raie > vecteur_lambda[n - 1])
                    {
                        resultat[1, j] = alglib.spline1dcalc(spline1dobj, vecteur_lambda[n - 2]);
                    }
                    else
                    {
                        resultat[1, j] = alglib.spline1dcalc(spline1dobj, lambda_raie);
                    }
                    resultat[0, j] = lambda_raie;
                }
            }
            catch (Exception ee)
            {
                // Errors are shown and swallowed, leaving new_a0 already set.
                MessageBox.Show("Erreur : " + ee);
            }
        }

        /// <summary>
        /// alglib solved-constant conversion with an imposed length and no trimming, used when the
        /// calibration methods receive a nonzero taille_finale.
        /// </summary>
        public void pic2data3(double[] profil, ref double[,] resultat, double coef4, double coef3, double coef2, double coef1, double lambda_ref, double pos_ref, double lambda0, double pas, bool flag_interpol, int taille_finale, ref double new_a0)
        {
            try
            {
                int nb_points = profil.Length, j;
                // tailles_CCD de l'image (données), taille_transfo du fichier a tester, j indice dans les boucles
                double x, lambda_loc;  // numero du pixel

                double[] vecteur_lambda = new double[nb_points];
                lambda_loc = lambda_ref - (pos_ref * coef1 + pos_ref * pos_ref * coef2 + pos_ref * pos_ref * pos_ref * coef3 + pos_ref * pos_ref * pos_ref * pos_ref * coef4);
                new_a0 = lambda_loc;
                for (j = 0; j < nb_points; j++)
                {
                    x = j + 1;
                    vecteur_lambda[j] = coef4 * x * x * x * x + coef3 * x * x * x + coef2 * x * x + coef1 * x + lambda_loc;
                }

                double[] lambda = new double[nb_points];
                double[] data = new double[nb_points];

                for (j = 0; j < nb_points; j++)
                {
                    lambda[j] = vecteur_lambda[j];
                    data[j] = profil[j];
                }

                alglib.spline1dinterpolant spline1dobj;

                if (!flag_interpol)
                    alglib.spline1dbuildlinear(lambda, data, out spline1dobj);
                else
                    alglib.spline1dbuildakima(lambda, data, out spline1dobj);



                double lambda_raie;
                int n = nb_points;

                // The caller's length wins, so the grid can extend past the last node; those
                // samples read the interpolant at the second-to-last node.
                nb_points = taille_finale;

                resultat = new double[2, nb_points];
                for (j = 0; j < nb_points; j++)
                {
                    lambda_raie = lambda0 + j * pas;
                    if (lambda_raie < vecteur_lambda[0])
                    {
                        resultat[1, j] = alglib.spline1dcalc(spline1dobj, vecteur_lambda[1]);
                    }
                    else if (lambda_raie > vecteur_lambda[n - 1])
                    {
                        resultat[1, j] = alglib.spline1dcalc(spline1dobj, vecteur_lambda[n - 2]);
                    }
                    else
                    {
                        resultat[1, j] = alglib.spline1dcalc(spline1dobj, lambda_raie);
                    }
                    resultat[0, j] = lambda_raie;
                }
            }
            catch (Exception ee)
            {
                // Errors are shown in a message box and swallowed.
                MessageBox.Show("Erreur : " + ee);
            }
        }
    }
}
