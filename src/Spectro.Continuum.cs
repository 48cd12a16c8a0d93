/*
 * Three routines transform a two-column spectrum in place through the ref array `profil`, where
 * column 0 is the abscissa and column 1 the intensity. The two continuum routines first predict
 * the pixel position of each reference line from a polynomial fitted to a fixed wavelength–pixel
 * table. They overwrite a window around each line with a straight bridge between its edge samples
 * and smooth the result. They then divide the untouched original by that smooth curve.
 * `lisse_spectre_A` bridges fixed abscissa ranges instead, then replaces the profile with its
 * spline-smoothed form. Each stage is written to files named from `path`. Any exception is shown
 * in a message box and gives false, leaving `profil` partly modified.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace dalsavan
{
    partial class Spectro
    {
        public bool remove_continuum_spectre_raw(string path, ref double[,] profil, double pos_x_line_ref, double pixel_size, TextBox txtOut)
        {
            try
            {
                // *****************************************************
                // ***************  REFERENCES RAIES    ****************
                // *****************************************************
                int nbr_raie = 9;
                double[] ang_lambda = new double[nbr_raie];
                double[] pos_x = new double[nbr_raie];
                // Polynomial order passed to `fitPoly`; the evaluation below always uses
                // `angVar[0..4]`, so it is read as a quartic whatever the order.
                int ordre = 2;
                double[] ero_variance = new double[nbr_raie];
                double[] test_variance = new double[nbr_raie];
                double[] angVar = new double[nbr_raie];

                double sigma = 0.0;

                int size_prof = profil.GetLength(0);
                // Keeps the original intensities, because `profil` is overwritten by the line
                // bridging and the final division must use the unbridged values.
                double[,] profil_ref = new double[size_prof, 2];
                for (int k = 0; k < size_prof; k++)
                {
                    profil_ref[k, 0] = profil[k, 0];
                    profil_ref[k, 1] = profil[k, 1];
                }

                MathLib mlb = new MathLib();

                // Rescales the table's pixel positions and window half-widths to the given pixel
                // size; e.g. `pixel_size` 2.7 gives a factor 2, turning 901.0 into 1802 and
                // half-width 12 into 24.
                double fact_11_5 = 5.4 / (pixel_size);

                ang_lambda[0] = 3835.4; pos_x[0] = 901.0 * fact_11_5; ero_variance[0] = 1.0;
                test_variance[0] = 12.0 * fact_11_5;
                ang_lambda[1] = 3889.0; pos_x[1] = 927.0 * fact_11_5; ero_variance[1] = 1.0;
                test_variance[1] = 13.0 * fact_11_5;
                ang_lambda[2] = 3970.1; pos_x[2] = 965.0 * fact_11_5; ero_variance[2] = 1.0;
                test_variance[2] = 14.0 * fact_11_5;
                ang_lambda[3] = 4101.7; pos_x[3] = 1026.0 * fact_11_5; ero_variance[3] = 1.0;
                test_variance[3] = 16.0 * fact_11_5;
                ang_lambda[4] = 4340.5; pos_x[4] = 1138.0 * fact_11_5; ero_variance[4] = 1.0;
                test_variance[4] = 22.0 * fact_11_5;
                ang_lambda[5] = 4861.3; pos_x[5] = 1380.0 * fact_11_5; ero_variance[5] = 1.0;
                test_variance[5] = 30.0 * fact_11_5;
                ang_lambda[6] = 6562.8; pos_x[6] = 2170.0 * fact_11_5; ero_variance[6] = 1.0;
                test_variance[6] = 24.0 * fact_11_5;
                ang_lambda[7] = 6872.0; pos_x[7] = 2312.0 * fact_11_5; ero_variance[7] = 1.0;
                test_variance[7] = 26.0 * fact_11_5;
                ang_lambda[8] = 7606.0; pos_x[8] = 2647.0 * fact_11_5; ero_variance[8] = 1.0;
                test_variance[8] = 50.0 * fact_11_5;

                angVar[4] = angVar[3] = angVar[2] = angVar[1] = angVar[0] = 0.0;
                // Called with the wavelengths, the scaled pixel positions and unit weights; the
                // coefficients it leaves in `angVar` are evaluated at each wavelength below, so
                // they map wavelength to pixel.
                mlb.fitPoly(nbr_raie, ordre, ang_lambda, pos_x, ero_variance, angVar, ref sigma);

                double ref_pos_x_line_ref = pos_x_line_ref;
                // Despite its name this is a pixel position, that of table entry 6 (6562.8);
                // subtracting it and adding `pos_x_line_ref` shifts every prediction so that entry
                // lands on the measured position, e.g. measured 2180 against 2170 moves all
                // windows by +10.
                double ref_lambda = pos_x[6];

                // Only entries 0 to 6 are bridged; entries 7 and 8 serve only to constrain the
                // fit.
                for (int ial = 0; ial <= 6; ial++)
                {
                    double pos_theo_ev = (angVar[4] * ang_lambda[ial] * ang_lambda[ial] * ang_lambda[ial] * ang_lambda[ial]
                                        + angVar[3] * ang_lambda[ial] * ang_lambda[ial] * ang_lambda[ial]
                                        + angVar[2] * ang_lambda[ial] * ang_lambda[ial]
                                        + angVar[1] * ang_lambda[ial] + angVar[0]) + ref_pos_x_line_ref - ref_lambda;
                    // Window bounds truncate the prediction and half-width separately; e.g.
                    // prediction 1138.7 with half-width 22 gives samples 1116 to 1160.
                    int xa_raie = (int)pos_theo_ev - (int)test_variance[ial];
                    int xb_raie = (int)pos_theo_ev + (int)test_variance[ial];
                    // A window touching the first or last sample, or falling outside the array, is
                    // skipped rather than clipped.
                    if (xa_raie >= 1 && xb_raie < size_prof - 1)
                    {
                        double va_raie = profil[xa_raie, 0];
                        double via_raie = profil[xa_raie, 1];
                        double vb_raie = profil[xb_raie, 0];
                        double vib_raie = profil[xb_raie, 1];
                        double vi_raie = 0.0;
                        // Samples `xa_raie` up to but excluding `xb_raie` get the two-point
                        // interpolated value between the window edges; the right edge keeps its
                        // own value, which is the bridge's endpoint anyway.
                        for (int ir = xa_raie; ir < xb_raie; ir++)
                        {
                            double xi_raie = profil[ir, 0];
                            mlb.interpol_2p(va_raie, via_raie, vb_raie, vib_raie, xi_raie, ref vi_raie);
                            profil[ir, 1] = vi_raie;
                        }
                    }
                }

                FileIO flo_defringe = new FileIO();
                flo_defringe.spectre = new double[size_prof, 2];
                for (int k = 0; k < size_prof; k++)
                {
                    flo_defringe.spectre[k, 0] = profil[k, 0];
                    flo_defringe.spectre[k, 1] = profil[k, 1];
                }

                // Writes the bridged profile, before smoothing, to `path` + "@@.dat".
                string filename = path + "@@.dat";
                flo_defringe.SauveSpectre(filename, size_prof);

                MathUtil mlu = new MathUtil();

                double resolution = 1.50;

                double[] absi, absf, spectf, spectb, spectp;
                double facsmt;

                // The spline works on 1-based arrays of length `size_prof + 1`; index 0 is left
                // unused.
                absi = new double[size_prof + 1];
                spectb = new double[size_prof + 1];
                spectp = new double[size_prof + 1];
                spectf = new double[size_prof + 1];
                absf = new double[size_prof + 1];

                // Smoothing strength grows with the sample count; e.g. 2500 samples give 1.5 ×
                // 2500 / 25000 = 0.15.
                facsmt = resolution * size_prof / 25000.0;

                for (int k = 0; k < size_prof; k++)
                {
                    absi[k + 1] = profil[k, 0];
                    spectb[k + 1] = profil[k, 1];
                    // Every sample gets weight 1, and `spectf` asks for the curve at the original
                    // abscissae; the smoothed values are read back from `absf`.
                    spectp[k + 1] = 1;
                    spectf[k + 1] = profil[k, 0];
                }
                mlu.interpol_spline(1, size_prof, absi, spectb, spectp, facsmt, size_prof, spectf, absf);

                // Stops before the last sample, which keeps its bridged value instead of being
                // divided.
                for (int k = 0; k < size_prof - 1; k++)
                {
                    // A smooth value within 0.0001 of zero yields 0 rather than a division by zero
                    // or a huge ratio.
                    if (Math.Abs(absf[k + 1]) > 0.0001)
                    {
                        profil[k, 1] = profil_ref[k, 1] / absf[k + 1];
                    }
                    else
                    {
                        profil[k, 1] = 0.0;
                    }
                }

                // Reuses the array allocated for the first save, overwriting it with the
                // normalized profile.
                for (int k = 0; k < size_prof; k++)
                {
                    flo_defringe.spectre[k, 0] = profil[k, 0];
                    flo_defringe.spectre[k, 1] = profil[k, 1];
                }
                filename = path + "@@@.dat";
                flo_defringe.SauveSpectre(filename, size_prof);

                return true;
            }
            catch (Exception e1)
            {
                // Any failure, including an index error from a short profile, ends here; `profil`
                // keeps whatever changes were made before the exception.
                MessageBox.Show("Erreur : " + e1.Message);
                return false;
            }
        }


        /// <summary>
        /// Same bridging and normalizing flow as `remove_continuum_spectre_raw`, but with an
        /// 11-entry table at another scale, all entries bridged, and a Gaussian smooth instead of
        /// the spline.
        /// </summary>
        public bool remove_continuum_spectre_raw_ALPY(string path, ref double[,] profil, double pos_x_line_ref, double pixel_size, TextBox txtOut)
        {
            try
            {
                // *****************************************************
                // ***************  REFERENCES RAIES    ****************
                // *****************************************************
                int nbr_raie = 11;
                double[] ang_lambda = new double[nbr_raie];
                double[] pos_x = new double[nbr_raie];
                int ordre = 4;
                double[] ero_variance = new double[nbr_raie];
                double[] test_variance = new double[nbr_raie];
                double[] angVar = new double[nbr_raie];

                double sigma = 0.0;

                int size_prof = profil.GetLength(0);
                double[,] profil_ref = new double[size_prof, 2];
                for (int k = 0; k < size_prof; k++)
                {
                    profil_ref[k, 0] = profil[k, 0];
                    profil_ref[k, 1] = profil[k, 1];
                }

                MathLib mlb = new MathLib();

                // Scales positions and half-widths from a 9.08 pixel size; e.g. `pixel_size` 4.54
                // doubles them, so 314.27 becomes 628.54.
                double fact_9_08 = 9.08 / (pixel_size);

                ang_lambda[0] = 3770.63; pos_x[0] = 314.27 * fact_9_08; ero_variance[0] = 1.0;
                test_variance[0] = 3 * fact_9_08;
                ang_lambda[1] = 3797.3; pos_x[1] = 319.9 * fact_9_08; ero_variance[1] = 1.0;
                test_variance[1] = 4 * fact_9_08;
                ang_lambda[2] = 3835.39; pos_x[2] = 327.4 * fact_9_08; ero_variance[2] = 1.0;
                test_variance[2] = 6 * fact_9_08;
                ang_lambda[3] = 3889.05; pos_x[3] = 338.32 * fact_9_08; ero_variance[3] = 1.0;
                test_variance[3] = 13 * fact_9_08;
                ang_lambda[4] = 3970.08; pos_x[4] = 354.72 * fact_9_08; ero_variance[4] = 1.0;
                test_variance[4] = 14 * fact_9_08;
                ang_lambda[5] = 4101.75; pos_x[5] = 381.08 * fact_9_08; ero_variance[5] = 1.0;
                test_variance[5] = 16 * fact_9_08;
                ang_lambda[6] = 4340.48; pos_x[6] = 428.79 * fact_9_08; ero_variance[6] = 1.0;
                test_variance[6] = 20 * fact_9_08;
                ang_lambda[7] = 4861.34; pos_x[7] = 532.26 * fact_9_08; ero_variance[7] = 1.0;
                test_variance[7] = 20 * fact_9_08;
                ang_lambda[8] = 6562.85; pos_x[8] = 876.2 * fact_9_08; ero_variance[8] = 1.0;
                test_variance[8] = 25 * fact_9_08;
                ang_lambda[9] = 6869.0; pos_x[9] = 940.45 * fact_9_08; ero_variance[9] = 1.0;
                test_variance[9] = 40 * fact_9_08;
                ang_lambda[10] = 7605.0; pos_x[10] = 1097.63 * fact_9_08; ero_variance[10] = 1.0;
                test_variance[10] = 50 * fact_9_08;

                angVar[4] = angVar[3] = angVar[2] = angVar[1] = angVar[0] = 0.0;
                // Same fit call as the other routine, here with order 4 over eleven points.
                mlb.fitPoly(nbr_raie, ordre, ang_lambda, pos_x, ero_variance, angVar, ref sigma);

                double ref_pos_x_line_ref = pos_x_line_ref;
                // Anchors predictions on table entry 8 (6562.85); the offset `pos_x_line_ref -
                // pos_x[8]` moves every window.
                double ref_lambda = pos_x[8];

                // Unlike the other routine, every table entry is bridged, including the last two.
                for (int ial = 0; ial < nbr_raie; ial++)
                {
                    double pos_theo_ev = (angVar[4] * ang_lambda[ial] * ang_lambda[ial] * ang_lambda[ial] * ang_lambda[ial]
                                        + angVar[3] * ang_lambda[ial] * ang_lambda[ial] * ang_lambda[ial]
                                        + angVar[2] * ang_lambda[ial] * ang_lambda[ial]
                                        + angVar[1] * ang_lambda[ial] + angVar[0]) + ref_pos_x_line_ref - ref_lambda;
                    int xa_raie = (int)pos_theo_ev - (int)test_variance[ial];
                    int xb_raie = (int)pos_theo_ev + (int)test_variance[ial];
                    // Windows touching either end of the profile are skipped.
                    if (xa_raie >= 1 && xb_raie < size_prof-1)
                    {
                        double va_raie = profil[xa_raie, 0];
                        double via_raie = profil[xa_raie, 1];
                        double vb_raie = profil[xb_raie, 0];
                        double vib_raie = profil[xb_raie, 1];
                        double vi_raie = 0.0;
                        for (int ir = xa_raie; ir < xb_raie; ir++)
                        {
                            double xi_raie = profil[ir, 0];
                            mlb.interpol_2p(va_raie, via_raie, vb_raie, vib_raie, xi_raie, ref vi_raie);
                            profil[ir, 1] = vi_raie;
                        }
                    }
                }

                FileIO flo_defringe = new FileIO();
                flo_defringe.spectre = new double[size_prof, 2];
                for (int k = 0; k < size_prof; k++)
                {
                    flo_defringe.spectre[k, 0] = profil[k, 0];
                    flo_defringe.spectre[k, 1] = profil[k, 1];
                }

                string filename = path + "@@.dat";
                flo_defringe.SauveSpectre(filename, size_prof);

                MathUtil mlu = new MathUtil();

                double[] spectb;
                // Plain 0-based copy of the bridged intensities; no abscissae or weights are
                // passed to this smoother.
                spectb = new double[size_prof];
                for (int k = 0; k < size_prof; k++)
                {
                    spectb[k] = profil[k, 1];
                }
                // The division below reads `spectb` after this call, so it relies on `smtGauss`
                // writing the smoothed curve back into the same array.
                mlu.smtGauss(spectb, 2.0);

                // Covers all samples, including the last, unlike the spline version.
                for (int k = 0; k < size_prof; k++)
                {
                    if (Math.Abs(spectb[k]) > 0.0001)
                    {
                        profil[k, 1] = profil_ref[k, 1] / spectb[k];
                    }
                    else
                    {
                        profil[k, 1] = 0.0;
                    }
                }

                for (int k = 0; k < size_prof; k++)
                {
                    flo_defringe.spectre[k, 0] = profil[k, 0];
                    flo_defringe.spectre[k, 1] = profil[k, 1];
                }
                filename = path + "@@@.dat";
                flo_defringe.SauveSpectre(filename, size_prof);

                return true;
            }
            catch (Exception e1)
            {
                MessageBox.Show("Erreur : " + e1.Message);
                return false;
            }
        }

        /// <summary>
        /// Bridges fixed abscissa ranges of the profile, then replaces it with a spline-smoothed
        /// version scaled by `lissage`. It saves the input, the bridged profile and the smoothed
        /// result as both .dat and FITS files.
        /// </summary>
        public bool lisse_spectre_A(string path, ref double[,] profil, double lissage)
        {
            try
            {
                int nbraie = 14;
                double[] deb_raie = new double[nbraie];
                double[] fin_raie = new double[nbraie];
                int size_prof = profil.GetLength(0);
                MathLib mlb = new MathLib();

                FileIO flo_defringe = new FileIO();

                flo_defringe.spectre = new double[size_prof, 2];

                for (int k = 0; k < size_prof; k++)
                {
                    flo_defringe.spectre[k, 0] = profil[k, 0];
                    flo_defringe.spectre[k, 1] = profil[k, 1];
                }
                // Saves the untouched input as "@.dat" and as "@" plus `Global.FITS`, clearing the
                // header before the FITS write.
                string filename = path + "@.dat";
                flo_defringe.SauveSpectre(filename, size_prof);
                filename = path + "@" + Global.FITS;
                flo_defringe.clear_header_profil();
                flo_defringe.SauveSpectreFits(filename, size_prof);

                // Ranges are in abscissa units, not pixels; they are matched against column 0
                // below.
                deb_raie[0] = 3760; fin_raie[0] = 3783;
                deb_raie[1] = 3783; fin_raie[1] = 3814;
                deb_raie[2] = 3815; fin_raie[2] = 3860;
                deb_raie[3] = 3863; fin_raie[3] = 3920;
                deb_raie[4] = 3940; fin_raie[4] = 4000;
                deb_raie[5] = 4078; fin_raie[5] = 4124;
                deb_raie[6] = 4295; fin_raie[6] = 4375;
                deb_raie[7] = 4805; fin_raie[7] = 4915;
                deb_raie[8] = 5826; fin_raie[8] = 6061;
                deb_raie[9] = 6260; fin_raie[9] = 6312;
                deb_raie[10] = 6450; fin_raie[10] = 6644;
                deb_raie[11] = 6848; fin_raie[11] = 7070;
                deb_raie[12] = 7129; fin_raie[12] = 7400;
                deb_raie[13] = 7555; fin_raie[13] = 7714;
                for (int r = 0; r < nbraie; r++)
                {
                    // Defaults mean the range start was not found (`k_deb = size_prof`) or no
                    // sample lies beyond the range end (`k_fin` is the last index).
                    int k_deb = size_prof;
                    int k_fin = size_prof - 1;
                    // `k_deb` becomes the first sample strictly above the range start; e.g.
                    // abscissae 3700, 3701, ... and start 3760 give index 61 (3761).
                    for (int k = 0; k < size_prof; k++)
                    {
                        if (profil[k, 0] > deb_raie[r])
                        {
                            k_deb = k;
                            break;
                        }
                    }
                    for (int k = 0; k < size_prof; k++)
                    {
                        // `k_fin` is the sample just before the first one above the range end;
                        // with end 3783 the first larger sample is 3784 at index 84, so `k_fin` is
                        // 83.
                        if (profil[k, 0] > fin_raie[r])
                        {
                            k_fin = k - 1;
                            break;
                        }
                    }
                    double pas_x_raie, pas2_y_raie, x_raie, piy_raie;
                    // `k_fin` reaches the last index only by its default, so this case is a range
                    // that runs past the end of the data; the bridge then goes to the last sample
                    // and ends at 0.985 times the start value.
                    if (k_deb < size_prof - 2 && k_fin >= size_prof - 1)
                    {
                        pas_x_raie = profil[k_deb, 0];
                        pas2_y_raie = profil[k_deb, 1];
                        k_fin = size_prof - 1;
                        x_raie = profil[k_fin, 0];
                        piy_raie = 0.985 * pas2_y_raie;
                    }
                    else
                    {
                        // An interior range needs at least two samples before it and one after;
                        // otherwise it lies outside the data or too near an edge and is skipped.
                        if (k_deb >= 2 && k_fin <= size_prof - 2 && k_fin > 0)
                        {
                            pas_x_raie = profil[k_deb, 0];
                            pas2_y_raie = profil[k_deb, 1];
                            x_raie = profil[k_fin, 0];
                            piy_raie = profil[k_fin, 1];
                        }
                        else
                        {
                            continue;
                        }
                    }

                    double vi_raie = 0.0;
                    // Overwrites samples `k_deb` up to but excluding `k_fin`; if `k_deb` exceeds
                    // `k_fin` nothing changes.
                    for (int ir = k_deb; ir < k_fin; ir++)
                    {
                        double xi_raie = profil[ir, 0];
                        mlb.interpol_2p(pas_x_raie, pas2_y_raie, x_raie, piy_raie, xi_raie, ref vi_raie);
                        profil[ir, 1] = vi_raie;
                    }
                }

                // Allocates a fresh array for the bridged profile, saved as "@@" .dat and FITS
                // files.
                flo_defringe.spectre = new double[size_prof, 2];
                for (int k = 0; k < size_prof; k++)
                {
                    flo_defringe.spectre[k, 0] = profil[k, 0];
                    flo_defringe.spectre[k, 1] = profil[k, 1];
                }
                filename = path + "@@.dat";
                flo_defringe.SauveSpectre(filename, size_prof);
                filename = path + "@@" + Global.FITS;
                flo_defringe.clear_header_profil();
                flo_defringe.SauveSpectreFits(filename, size_prof);

                MathUtil mlu = new MathUtil();

                // Scales `lissage` so that 7.5 gives resolution 1.5; with 2500 samples `facsmt` is
                // then 7.5 × 2500 / 125000 = 0.15.
                double resolution = lissage / 5.0;

                double[] absi, absf, spectf, spectb, spectp;
                double facsmt;

                absi = new double[size_prof + 1];
                spectb = new double[size_prof + 1];
                spectp = new double[size_prof + 1];
                spectf = new double[size_prof + 1];
                absf = new double[size_prof + 1];

                facsmt = resolution * size_prof / 25000.0;

                // Same 1-based layout as the continuum spline: index 0 unused, unit weights, and
                // the curve requested at the original abscissae.
                for (int k = 0; k < size_prof; k++)
                {
                    absi[k + 1] = profil[k, 0];
                    spectb[k + 1] = profil[k, 1];
                    spectp[k + 1] = 1;
                    spectf[k + 1] = profil[k, 0];
                }
                mlu.interpol_spline(1, size_prof, absi, spectb, spectp, facsmt, size_prof, spectf, absf);

                // The smoothed curve replaces the intensities outright; the last sample keeps its
                // bridged value.
                for (int k = 0; k < size_prof - 1; k++)
                {
                    profil[k, 1] = absf[k + 1];
                }

                for (int k = 0; k < size_prof; k++)
                {
                    flo_defringe.spectre[k, 0] = profil[k, 0];
                    flo_defringe.spectre[k, 1] = profil[k, 1];
                }

                // Saves the smoothed profile as "@@@" .dat and FITS files.
                filename = path + "@@@.dat";
                flo_defringe.SauveSpectre(filename, size_prof);
                filename = path + "@@@" + Global.FITS;
                flo_defringe.clear_header_profil();
                flo_defringe.SauveSpectreFits(filename, size_prof);

                return true;
            }
            catch (Exception e1)
            {
                MessageBox.Show("Erreur : " + e1.Message);
                return false;
            }
        }


    }
}
