/*
 * Wavelength-calibrates a spectrum in three variants that share one two-pass scheme. A built-in
 * table of wavelengths and nominal pixel positions, scaled by a fixed pixel size divided by
 * pixel_size, is fitted as a wavelength-to-pixel polynomial. That polynomial, shifted so a
 * reference position lands on pos_line_ref, predicts where each line of a second wavelength list
 * sits in the neon profile. Each prediction is searched coarsely for a peak and then refined, and
 * the measured positions are fitted as a pixel-to-wavelength polynomial returned through a0..a4
 * and rms. The etoile profile is then passed with those coefficients to pic2data3 to fill
 * resultat, and taille_finale either fixes or records the output size. When flag_display is set,
 * each stage appends coefficients and per-line residuals to txtOut, in French or English according
 * to Global.LANGUE.
 */
namespace dalsavan
{
    using System;
    using System.Windows.Forms;

    internal partial class Processing
    {
        /// <summary>
        /// Calibrates from 7 primary points fitted with degree 2 and 10 emission lines measured in
        /// neon, fitted with an inverse polynomial of degree 3, and also computes resolution from
        /// the median line width. pixel_size must be non-zero, since it divides 6.45 to form scale
        /// and every predicted position depends on scale.
        /// </summary>
        public void l_calib_LISA_neon(double[] etoile, double[] neon, double pixel_size, double lambda_line_ref, double pos_line_ref, ref double[,] resultat, ref double a4, ref double a3, ref double a2, ref double a1, ref double a0, ref double rms, ref double resolution, bool flag_interpol, ref int taille_finale, bool flag_display, TextBox txtOut)
        {
            double lineWidth = 0.0;
            double linePos = 0.0;
            int start;
            int end;
            int peak = 0;
            // Sizes x, y, weights and widths. The primary pass uses only the first primaryCount
            // (7) entries and the secondary pass uses all 10, so both passes share the same
            // arrays.
            int lineCount = 10;
            double[] x = new double[lineCount];
            double[] y = new double[lineCount];
            // Passed to pic2data3 as width / 2.0, that is 0.5, in both branches below.
            double width = 1.0;
            int degree = 2;
            double[] weights = new double[lineCount];
            double[] coeffs = new double[5];
            MathLib lib = new MathLib();
            // Converts the table's nominal pixel positions to the camera's pixel size. For
            // example, pixel_size 6.45 gives scale 1, while 3.75 gives 1.72, so y[3] becomes 206.0
            // * 1.72 = 354.32.
            double scale = 6.45 / pixel_size;
            int primaryCount = 7;
            // Each entry pairs a wavelength in x with a nominal pixel position in y, all with
            // weight 1.
            x[0] = 3889.05;
            y[0] = 29.0 * scale;
            weights[0] = 1.0;
            x[1] = 3970.08;
            y[1] = 60.0 * scale;
            weights[1] = 1.0;
            x[2] = 4101.75;
            y[2] = 112.5 * scale;
            weights[2] = 1.0;
            x[3] = 4340.48;
            y[3] = 206.0 * scale;
            weights[3] = 1.0;
            x[4] = 4861.34;
            y[4] = 409.5 * scale;
            weights[4] = 1.0;
            x[5] = 6562.81;
            y[5] = 1070.5 * scale;
            weights[5] = 1.0;
            x[6] = 6868.0;
            y[6] = 1189.5 * scale;
            weights[6] = 1.0;
            // Clears every coefficient before the fit, so that nothing from an earlier state sits
            // in a4 or a3 even though this fit asks only for degree 2.
            coeffs[4] = coeffs[3] = coeffs[2] = coeffs[1] = coeffs[0] = 0.0;
            // x is the abscissa and y the ordinate, so the resulting polynomial maps wavelength to
            // pixel. rms is written here and is reported in pixels, and the second fit overwrites
            // it later.
            lib.fitPoly(primaryCount, degree, x, y, weights, coeffs, ref rms);
            if (flag_display)
            {
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Dispersion primaire : \r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Primary dispersion : \r\n";
                }
                txtOut.Text = txtOut.Text + "Coefficient a4 : " + coeffs[4].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a3 : " + coeffs[3].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a2 : " + coeffs[2].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a1 : " + coeffs[1].ToString("0.00000") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a0 : " + coeffs[0].ToString("0.000") + "\r\n";
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (en pixels)\r\n";
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ecart d'ajustement en longueur d'onde sur les points primaires\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Primary wavelength fit deviation\r\n";
                }
            }
            // For each primary point, evaluates the fitted polynomial at its wavelength to get px
            // and reports dx = table pixel - px.
            for (int i = 0; i < primaryCount; i++)
            {
                // Includes the a4 and a3 terms explicitly, so the same expression works whatever
                // degree the fit used.
                double highTerms = ((((coeffs[4] * x[i]) * x[i]) * x[i]) * x[i]) + (((coeffs[3] * x[i]) * x[i]) * x[i]);
                double px = ((highTerms + ((coeffs[2] * x[i]) * x[i])) + (coeffs[1] * x[i])) + coeffs[0];
                int pointNumber = i + 1;
                double dx = y[i] - px;
                if (flag_display)
                {
                    txtOut.Text = txtOut.Text + "point #" + pointNumber.ToString() + "  Lambda = " + x[i].ToString("0.000") + "  px = " + px.ToString("0.000") + "  dx = " + dx.ToString("0.000") + "\r\n";
                }
            }
            if (flag_display)
            {
                // Moves the caret to the end and pumps the message loop, so the text box shows the
                // new lines while the rest of the calibration runs on the UI thread.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            // Reuses x for the secondary wavelengths. y still holds the primary pixels until the
            // loop below replaces each entry with a measured position.
            x[0] = 4042.89;
            x[1] = 4259.36;
            x[2] = 5113.67;
            x[3] = 5400.56;
            x[4] = 5944.83;
            x[5] = 6030.0;
            x[6] = 6217.28;
            x[7] = 6598.95;
            x[8] = 6929.47;
            x[9] = 7173.94;
            double refPos = pos_line_ref;
            // The primary model's pixel at the reference line is taken as 831.8 * scale.
            // Subtracting it and adding pos_line_ref shifts every prediction so that this point
            // falls on the observed reference position.
            double refOffset = 831.8 * scale;
            double medianWidth = 0.0;
            double[] widths = new double[lineCount];
            for (int j = 0; j < lineCount; j++)
            {
                double highTerms = ((((coeffs[4] * x[j]) * x[j]) * x[j]) * x[j]) + (((coeffs[3] * x[j]) * x[j]) * x[j]);
                // Worked example with scale 1: if the model gives 500.0 and pos_line_ref is 900.0,
                // then expected = 500.0 + 900.0 - 831.8 = 568.2.
                double expected = ((((highTerms + ((coeffs[2] * x[j]) * x[j])) + (coeffs[1] * x[j])) + coeffs[0]) + refPos) - refOffset;
                double sigma = 2.0;
                // The coarse search spans ±4 sigma = ±8 pixels, and casting to int truncates
                // toward zero. For expected 568.2 this gives start 560 and end 576.
                start = (int)(expected - (sigma * 4.0));
                end = (int)(expected + (sigma * 4.0));
                // line_pos_emission looks for a peak in neon between start and end and writes its
                // index to peak.
                line_pos_emission(neon, start, end, ref peak);
                // Re-centres a narrower window of ±6 pixels on the found peak before the refined
                // measurement.
                start = (int)(peak - (sigma * 3.0));
                end = (int)(peak + (sigma * 3.0));
                // line_pos returns both the line width and its position. The position becomes the
                // new abscissa y[j], and the width is kept for the median.
                line_pos(neon, start, end, ref lineWidth, ref linePos);
                y[j] = linePos;
                weights[j] = 1.0;
                widths[j] = lineWidth;
            }
            // The median width of the 10 lines is later passed to compute_resolution.
            medianWidth = hmedian(ref widths);
            degree = 3;
            coeffs[4] = coeffs[3] = coeffs[2] = coeffs[1] = coeffs[0] = 0.0;
            // The arrays are swapped compared with the first fit, so this degree-3 polynomial maps
            // measured pixel position to wavelength. rms is now reported in angstroms.
            lib.fitPoly(lineCount, degree, y, x, weights, coeffs, ref rms);
            // These are the returned dispersion coefficients, with a4 left at the value the
            // degree-3 fit leaves it.
            a4 = coeffs[4];
            a3 = coeffs[3];
            a2 = coeffs[2];
            a1 = coeffs[1];
            a0 = coeffs[0];
            double extra = 0.0;
            // Rounds a0, the wavelength at position 0, up and adds 2. For example, a0 = 3712.4
            // gives 3713 + 2 = 3715.
            double lambdaStart = Math.Ceiling(coeffs[0]) + 2.0;
            // A taille_finale of 0 means the caller wants the output size chosen here. Any other
            // value forces that size through the other pic2data3 overload.
            if (taille_finale == 0)
            {
                pic2data3(etoile, ref resultat, coeffs[4], coeffs[3], coeffs[2], coeffs[1], coeffs[0], 0.0, lambdaStart, width / 2.0, flag_interpol, ref extra);
                // Length counts every element of the two-dimensional array, so the stored size is
                // that total divided by two. A caller that passes it back takes the fixed-size
                // branch next time.
                taille_finale = resultat.Length / 2;
            }
            else
            {
                pic2data3(etoile, ref resultat, coeffs[4], coeffs[3], coeffs[2], coeffs[1], coeffs[0], 0.0, lambdaStart, width / 2.0, flag_interpol, taille_finale, ref extra);
            }
            // Passes the final coefficients, the median width in pixels and the etoile length, and
            // receives the resolution by reference.
            compute_resolution(a4, a3, a2, a1, coeffs[0], 0.0, medianWidth, etoile.Length, ref resolution);
            if (flag_display)
            {
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Equation de dispersion inverse  \r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Inverse dispersion equation  \r\n";
                }
                txtOut.Text = txtOut.Text + "Coefficient a4 : " + coeffs[4].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a3 : " + coeffs[3].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a2 : " + coeffs[2].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a1 : " + coeffs[1].ToString("0.00000") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a0 : " + coeffs[0].ToString("0.000") + "\r\n";
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (en angstroms)\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (in angstroms)\r\n";
                }
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ecart d'ajustement en longueur d'onde\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Wavelength fit deviation\r\n";
                }
            }
            // For each secondary line, evaluates the inverse polynomial at its measured position
            // and reports dlambda = catalogue wavelength - fitted wavelength.
            for (int k = 0; k < lineCount; k++)
            {
                double highTerms = ((((coeffs[4] * y[k]) * y[k]) * y[k]) * y[k]) + (((coeffs[3] * y[k]) * y[k]) * y[k]);
                double lambda = ((highTerms + ((coeffs[2] * y[k]) * y[k])) + (coeffs[1] * y[k])) + coeffs[0];
                int pointNumber = k + 1;
                double dlambda = x[k] - lambda;
                if (flag_display)
                {
                    txtOut.Text = txtOut.Text + "point #" + pointNumber.ToString() + "  x = " + y[k].ToString("0.000") + "  lambda = " + lambda.ToString("0.000") + "  dlambda = " + dlambda.ToString("0.000") + "\r\n";
                }
            }
            if (flag_display)
            {
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Uses the 11-point primary table (scale 9.08 / pixel_size, degree 4), then locates up to
        /// 8 lines in neon with an absorption search whose width depends on pixel_size, fits a
        /// degree-4 inverse polynomial, and sets lambda_start only when it also chooses the output
        /// size.
        /// </summary>
        public void l_calib_ALPY_Balmer(double[] etoile, double[] neon, double pixel_size, double lambda_line_ref, double pos_line_ref, ref double[,] resultat, ref double a4, ref double a3, ref double a2, ref double a1, ref double a0, ref double rms, ref double resolution, bool flag_interpol, ref int taille_finale, ref double lambda_start, bool flag_display, TextBox txtOut)
        {
            double lineWidth = 0.0;
            double linePos = 0.0;
            int start;
            int end;
            int peak = 0;
            // Sizes x, y and weights at 15, which is larger than both the 11 primary points and
            // the 8 secondary lines used.
            int lineCount = 15;
            double[] x = new double[lineCount];
            double[] y = new double[lineCount];
            double width = 1.0;
            int degree = 4;
            double[] weights = new double[lineCount];
            double[] coeffs = new double[5];
            MathLib lib = new MathLib();
            int primaryCount = 11;
            // For example, pixel_size 4.54 gives scale 2, so y[8] becomes 876.2 * 2 = 1752.4.
            double scale = 9.08 / pixel_size;
            // The same 11-point wavelength and pixel table is used by l_calib_ALPY_neon.
            x[0] = 3770.63;
            y[0] = 314.27 * scale;
            weights[0] = 1.0;
            x[1] = 3797.3;
            y[1] = 319.9 * scale;
            weights[1] = 1.0;
            x[2] = 3835.39;
            y[2] = 327.4 * scale;
            weights[2] = 1.0;
            x[3] = 3889.05;
            y[3] = 338.32 * scale;
            weights[3] = 1.0;
            x[4] = 3970.08;
            y[4] = 354.72 * scale;
            weights[4] = 1.0;
            x[5] = 4101.75;
            y[5] = 381.08 * scale;
            weights[5] = 1.0;
            x[6] = 4340.48;
            y[6] = 428.79 * scale;
            weights[6] = 1.0;
            x[7] = 4861.34;
            y[7] = 532.26 * scale;
            weights[7] = 1.0;
            x[8] = 6562.85;
            y[8] = 876.2 * scale;
            weights[8] = 1.0;
            x[9] = 6869.0;
            y[9] = 940.45 * scale;
            weights[9] = 1.0;
            x[10] = 7605.0;
            y[10] = 1097.63 * scale;
            weights[10] = 1.0;
            coeffs[4] = coeffs[3] = coeffs[2] = coeffs[1] = coeffs[0] = 0.0;
            // A degree-4 fit over 11 points, with wavelength as the abscissa and pixel as the
            // ordinate.
            lib.fitPoly(primaryCount, degree, x, y, weights, coeffs, ref rms);
            if (flag_display)
            {
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Dispersion primaire : \r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Primary dispersion : \r\n";
                }
                txtOut.Text = txtOut.Text + "Coefficient a4 : " + coeffs[4].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a3 : " + coeffs[3].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a2 : " + coeffs[2].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a1 : " + coeffs[1].ToString("0.00000") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a0 : " + coeffs[0].ToString("0.000") + "\r\n";
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (en pixels)\r\n";
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ecart d'ajustement en longueur d'onde sur les points primaires\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Primary wavelength fit deviation\r\n";
                }
            }
            // The polynomial is summed without its constant, and a0 is added where px and dx are
            // formed.
            for (int i = 0; i < primaryCount; i++)
            {
                double highTerms = (((coeffs[4] * x[i]) * x[i]) * x[i]) * x[i];
                double noConstant = ((highTerms + (((coeffs[3] * x[i]) * x[i]) * x[i])) + ((coeffs[2] * x[i]) * x[i])) + (coeffs[1] * x[i]);
                int pointNumber = i + 1;
                double dx = y[i] - (noConstant + coeffs[0]);
                if (flag_display)
                {
                    txtOut.Text = txtOut.Text + "point #" + pointNumber.ToString() + "  Lambda = " + x[i].ToString("0.000") + "  px = " + (noConstant + coeffs[0]).ToString("0.000") + "  dx = " + dx.ToString("0.000") + "\r\n";
                }
            }
            if (flag_display)
            {
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            // Only the first 8 entries are overwritten. x[8..10] keep primary values, but
            // lineCount below limits every later loop and the fit to at most 8.
            x[0] = 3835.39;
            x[1] = 3889.05;
            x[2] = 3970.08;
            x[3] = 4101.75;
            x[4] = 4340.48;
            x[5] = 4861.34;
            x[6] = 6562.81;
            x[7] = 6872.0;
            lineCount = 8;
            double refPos = pos_line_ref;
            // 876.0 is close to the primary pixel listed for the 6562.85 entry (876.2).
            // Subtracting it and adding pos_line_ref aligns the model with the observed reference
            // position.
            double refOffset = 876.0 * scale;
            if (flag_display)
            {
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Zone de recherche des raies  \r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Lines search zone  \r\n";
                }
            }
            // Sized after lineCount was set to 8, so the loop index never exceeds this array.
            double[] widths = new double[lineCount];
            int fitHalfWidth = 0;
            for (int j = 0; j < lineCount; j++)
            {
                double highTerms = (((coeffs[4] * x[j]) * x[j]) * x[j]) * x[j];
                double lowTerms = (highTerms + (((coeffs[3] * x[j]) * x[j]) * x[j])) + ((coeffs[2] * x[j]) * x[j]);
                double expected = (((lowTerms + (coeffs[1] * x[j])) + coeffs[0]) + refPos) - refOffset;
                double sigma = 0.0;
                // sigma shrinks as pixels grow: below 6 it is 2.0, from 6 up to but not including
                // 8 it is 1.78, and from 8 up it is 1.2. Both search windows scale with it.
                if (pixel_size < 6.0)
                {
                    sigma = 2.0;
                }
                else if ((pixel_size >= 6.0) && (pixel_size < 8.0))
                {
                    sigma = 1.78;
                }
                else
                {
                    sigma = 1.2;
                }
                // Stops at the first line predicted closer than 7 sigma to the end of etoile, for
                // example beyond 1486 when etoile has 1500 samples and sigma is 2. lineCount
                // becomes j, so the fit and the residual list use only the lines measured before
                // it.
                if (expected > (etoile.Length - (sigma * 7.0)))
                {
                    lineCount = j;
                    break;
                }
                // Math.Round here uses the default to-even rounding, whereas the other variants
                // truncate with a cast.
                int center = (int)Math.Round(expected);
                // The cast truncates: sigma 2.0 gives 7, 1.78 gives 6, and 1.2 gives 4.
                int halfWindow = (int)(sigma * 3.5);
                start = center - halfWindow;
                end = center + halfWindow;
                // line_pos_absorption0 searches neon between start and end and writes the index it
                // finds to peak.
                line_pos_absorption0(neon, start, end, ref peak);
                // The displayed zone is the coarse window expressed relative to the found peak,
                // followed by peak - 1. These values are only printed.
                int zoneStart = start - peak;
                int zoneEnd = end - peak;
                int zoneCenter = peak - 1;
                if (flag_display)
                {
                    txtOut.Text = txtOut.Text + "|  " + zoneStart.ToString() + "  |  " + zoneCenter.ToString() + "  |  " + zoneEnd.ToString() + "  |\r\n";
                }
                // The refinement window is ±4.2 sigma around peak, truncated: 8 for sigma 2.0, 7
                // for 1.78, and 5 for 1.2.
                halfWindow = (int)(sigma * 4.2);
                start = peak - halfWindow;
                end = peak + halfWindow;
                line_pos_absorption(neon, start, end, ref lineWidth, ref linePos);
                y[j] = linePos;
                weights[j] = 1.0;
                widths[j] = lineWidth;
                // sigma is fixed for the whole call, so the half-width kept from the last
                // iteration is the one used for every line, and it is printed below.
                fitHalfWidth = halfWindow;
            }
            hmedian(ref widths);
            if (flag_display)
            {
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ajustement gaussien sur : +/-" + fitHalfWidth.ToString() + " pixels  \r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Gaussian fit on : +/-" + fitHalfWidth.ToString() + " pixels  \r\n";
                }
            }
            degree = 4;
            coeffs[4] = coeffs[3] = coeffs[2] = coeffs[1] = coeffs[0] = 0.0;
            // Fits wavelength as a function of measured position over the lineCount lines that
            // survived the edge check.
            lib.fitPoly(lineCount, degree, y, x, weights, coeffs, ref rms);
            a4 = coeffs[4];
            a3 = coeffs[3];
            a2 = coeffs[2];
            a1 = coeffs[1];
            a0 = coeffs[0];
            double extra = 0.0;
            // lambda_start is computed only when the output size is being chosen here. Otherwise
            // the caller's lambda_start is reused, so repeated calls with the returned size and
            // start share the same starting wavelength.
            if (taille_finale == 0)
            {
                lambda_start = Math.Ceiling(coeffs[0]) + 2.0;
                pic2data3(etoile, ref resultat, coeffs[4], coeffs[3], coeffs[2], coeffs[1], coeffs[0], 0.0, lambda_start, width / 2.0, flag_interpol, ref extra);
                taille_finale = resultat.Length / 2;
            }
            else
            {
                // Uses the caller-supplied lambda_start and taille_finale unchanged.
                pic2data3(etoile, ref resultat, coeffs[4], coeffs[3], coeffs[2], coeffs[1], coeffs[0], 0.0, lambda_start, width / 2.0, flag_interpol, taille_finale, ref extra);
            }
            resolution = 0.0;
            if (flag_display)
            {
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Equation de dispersion inverse \r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Inverse dispersion equation  \r\n";
                }
                txtOut.Text = txtOut.Text + "Coefficient a4 : " + coeffs[4].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a3 : " + coeffs[3].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a2 : " + coeffs[2].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a1 : " + coeffs[1].ToString("0.00000") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a0 : " + coeffs[0].ToString("0.000") + "\r\n";
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (en angstroms)\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (in angstroms)\r\n";
                }
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ecart d'ajustement en longueur d'onde\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Wavelength fit deviation\r\n";
                }
            }
            for (int k = 0; k < lineCount; k++)
            {
                double highTerms = (((coeffs[4] * y[k]) * y[k]) * y[k]) * y[k];
                double noConstant = ((highTerms + (((coeffs[3] * y[k]) * y[k]) * y[k])) + ((coeffs[2] * y[k]) * y[k])) + (coeffs[1] * y[k]);
                int pointNumber = k + 1;
                double dlambda = x[k] - (noConstant + coeffs[0]);
                if (flag_display)
                {
                    // Only the printed position is reduced by 1. The fit and dlambda use y[k] as
                    // measured.
                    double shownX = y[k] - 1.0;
                    txtOut.Text = txtOut.Text + "point #" + pointNumber.ToString() + "  x = " + shownX.ToString("0.000") + "  lambda = " + (noConstant + coeffs[0]).ToString("0.000") + "  dlambda = " + dlambda.ToString("0.000") + "\r\n";
                }
            }
            if (flag_display)
            {
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Uses the same 11-point primary table and degree-4 fit as l_calib_ALPY_Balmer, then
        /// measures 13 emission lines in neon with fixed ±5 and ±4 pixel windows, fits a degree-4
        /// inverse polynomial, and computes resolution from the median width.
        /// </summary>
        public void l_calib_ALPY_neon(double[] etoile, double[] neon, double pixel_size, double lambda_line_ref, double pos_line_ref, ref double[,] resultat, ref double a4, ref double a3, ref double a2, ref double a1, ref double a0, ref double rms, ref double resolution, bool flag_interpol, ref int taille_finale, bool flag_display, TextBox txtOut)
        {
            double lineWidth = 0.0;
            double linePos = 0.0;
            int start;
            int end;
            int peak = 0;
            int lineCount = 13;
            double[] x = new double[lineCount];
            double[] y = new double[lineCount];
            double width = 1.0;
            int degree = 4;
            double[] weights = new double[lineCount];
            double[] coeffs = new double[5];
            MathLib lib = new MathLib();
            int primaryCount = 11;
            double scale = 9.08 / pixel_size;
            x[0] = 3770.63;
            y[0] = 314.27 * scale;
            weights[0] = 1.0;
            x[1] = 3797.3;
            y[1] = 319.9 * scale;
            weights[1] = 1.0;
            x[2] = 3835.39;
            y[2] = 327.4 * scale;
            weights[2] = 1.0;
            x[3] = 3889.05;
            y[3] = 338.32 * scale;
            weights[3] = 1.0;
            x[4] = 3970.08;
            y[4] = 354.72 * scale;
            weights[4] = 1.0;
            x[5] = 4101.75;
            y[5] = 381.08 * scale;
            weights[5] = 1.0;
            x[6] = 4340.48;
            y[6] = 428.79 * scale;
            weights[6] = 1.0;
            x[7] = 4861.34;
            y[7] = 532.26 * scale;
            weights[7] = 1.0;
            x[8] = 6562.85;
            y[8] = 876.2 * scale;
            weights[8] = 1.0;
            x[9] = 6869.0;
            y[9] = 940.45 * scale;
            weights[9] = 1.0;
            x[10] = 7605.0;
            y[10] = 1097.63 * scale;
            weights[10] = 1.0;
            coeffs[4] = coeffs[3] = coeffs[2] = coeffs[1] = coeffs[0] = 0.0;
            lib.fitPoly(primaryCount, degree, x, y, weights, coeffs, ref rms);
            if (flag_display)
            {
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Dispersion primaire : \r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Primary dispersion : \r\n";
                }
                txtOut.Text = txtOut.Text + "Coefficient a4 : " + coeffs[4].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a3 : " + coeffs[3].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a2 : " + coeffs[2].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a1 : " + coeffs[1].ToString("0.00000") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a0 : " + coeffs[0].ToString("0.000") + "\r\n";
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (en pixels)\r\n";
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ecart d'ajustement en longueur d'onde sur les points primaires\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Primary wavelength fit deviation\r\n";
                }
            }
            for (int i = 0; i < primaryCount; i++)
            {
                double highTerms = (((coeffs[4] * x[i]) * x[i]) * x[i]) * x[i];
                double noConstant = ((highTerms + (((coeffs[3] * x[i]) * x[i]) * x[i])) + ((coeffs[2] * x[i]) * x[i])) + (coeffs[1] * x[i]);
                int pointNumber = i + 1;
                double dx = y[i] - (noConstant + coeffs[0]);
                if (flag_display)
                {
                    txtOut.Text = txtOut.Text + "point #" + pointNumber.ToString() + "  Lambda = " + x[i].ToString("0.000") + "  px = " + (noConstant + coeffs[0]).ToString("0.000") + "  dx = " + dx.ToString("0.000") + "\r\n";
                }
            }
            if (flag_display)
            {
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            // All 13 entries are overwritten, so none of the primary wavelengths remain in x for
            // the second pass.
            x[0] = 3946.1;
            x[1] = 4158.59;
            x[2] = 4510.73;
            x[3] = 4545.05;
            x[4] = 4657.9;
            x[5] = 4764.87;
            x[6] = 4965.08;
            x[7] = 5400.56;
            x[8] = 5852.49;
            x[9] = 6266.49;
            x[10] = 6506.53;
            x[11] = 7147.04;
            x[12] = 7383.98;
            double refPos = pos_line_ref;
            // The model position 730.0 * scale is mapped onto pos_line_ref for every predicted
            // line.
            double refOffset = 730.0 * scale;
            double medianWidth = 0.0;
            double[] widths = new double[lineCount];
            for (int j = 0; j < lineCount; j++)
            {
                double highTerms = (((coeffs[4] * x[j]) * x[j]) * x[j]) * x[j];
                double expected = ((((highTerms + (((coeffs[3] * x[j]) * x[j]) * x[j])) + ((coeffs[2] * x[j]) * x[j])) + (coeffs[1] * x[j])) + coeffs[0]) + refPos;
                expected -= refOffset;
                double sigma = 2.0;
                // The coarse window is ±2.5 sigma = ±5 pixels, truncated. For expected 411.7 this
                // gives start 406 and end 416.
                start = (int)(expected - (sigma * 2.5));
                end = (int)(expected + (sigma * 2.5));
                line_pos_emission(neon, start, end, ref peak);
                // The refinement window is ±4 pixels around the found peak, narrower than the
                // search window.
                start = (int)(peak - (sigma * 2.0));
                end = (int)(peak + (sigma * 2.0));
                line_pos(neon, start, end, ref lineWidth, ref linePos);
                y[j] = linePos;
                weights[j] = 1.0;
                widths[j] = lineWidth;
            }
            medianWidth = hmedian(ref widths);
            degree = 4;
            coeffs[4] = coeffs[3] = coeffs[2] = coeffs[1] = coeffs[0] = 0.0;
            // Fits all 13 measured positions, with no edge check, as a degree-4
            // pixel-to-wavelength polynomial.
            lib.fitPoly(lineCount, degree, y, x, weights, coeffs, ref rms);
            a4 = coeffs[4];
            a3 = coeffs[3];
            a2 = coeffs[2];
            a1 = coeffs[1];
            a0 = coeffs[0];
            double extra = 0.0;
            // Unlike the Balmer variant, the start wavelength is recomputed from a0 on every call,
            // including when taille_finale is already fixed.
            double lambdaStart = Math.Ceiling(coeffs[0]) + 2.0;
            if (taille_finale == 0)
            {
                pic2data3(etoile, ref resultat, coeffs[4], coeffs[3], coeffs[2], coeffs[1], coeffs[0], 0.0, lambdaStart, width / 2.0, flag_interpol, ref extra);
                taille_finale = resultat.Length / 2;
            }
            else
            {
                pic2data3(etoile, ref resultat, coeffs[4], coeffs[3], coeffs[2], coeffs[1], coeffs[0], 0.0, lambdaStart, width / 2.0, flag_interpol, taille_finale, ref extra);
            }
            // The resolution comes from the final coefficients and the median width of the 13
            // lines.
            compute_resolution(a4, a3, a2, a1, coeffs[0], 0.0, medianWidth, etoile.Length, ref resolution);
            if (flag_display)
            {
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Equation de dispersion inverse \r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Inverse dispersion equation  \r\n";
                }
                txtOut.Text = txtOut.Text + "Coefficient a4 : " + coeffs[4].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a3 : " + coeffs[3].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a2 : " + coeffs[2].ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a1 : " + coeffs[1].ToString("0.00000") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a0 : " + coeffs[0].ToString("0.000") + "\r\n";
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (en angstroms)\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (in angstroms)\r\n";
                }
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ecart d'ajustement en longueur d'onde\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Wavelength fit deviation\r\n";
                }
            }
            // Reports, for each of the 13 lines, its measured position, the wavelength the inverse
            // fit gives there, and the difference from the catalogue value.
            for (int k = 0; k < lineCount; k++)
            {
                double highTerms = (((coeffs[4] * y[k]) * y[k]) * y[k]) * y[k];
                double noConstant = ((highTerms + (((coeffs[3] * y[k]) * y[k]) * y[k])) + ((coeffs[2] * y[k]) * y[k])) + (coeffs[1] * y[k]);
                int pointNumber = k + 1;
                double dlambda = x[k] - (noConstant + coeffs[0]);
                if (flag_display)
                {
                    txtOut.Text = txtOut.Text + "point #" + pointNumber.ToString() + "  x = " + y[k].ToString("0.000") + "  lambda = " + (noConstant + coeffs[0]).ToString("0.000") + "  dlambda = " + dlambda.ToString("0.000") + "\r\n";
                }
            }
            if (flag_display)
            {
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
        }
    }
}
