/*
 * Estimates the horizontal shift between two one-dimensional profiles by normalised
 * cross-correlation over a fixed window of integer offsets. The offset is then refined either by
 * taking the argmax on a spline-resampled grid (ComputeCorrel_Alpy with ResampleVecteur) or by
 * passing the argmax and a starting width to MathUtil.MipsParaFit (ComputeCorrel0, ComputeCorrel).
 * The l_correl* wrappers load two profiles from .dat or FITS files, take the intensity row, call a
 * correlation routine and scale the index shift by the x step. find_x_pos correlates each image
 * row from y1 to y2 against the image's middle row and saves the per-row shifts. dithering_profil
 * uses such a shift array to drop each row's pixels, shifted, onto a finer grid and build one
 * oversampled profile. ComputeCorrel_Alpy, ComputeCorrel0 and ComputeCorrel each write their
 * correlation curve to path + "@correl.dat", so consecutive calls overwrite it.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using System.Windows;
using System.Drawing.Imaging;

namespace dalsavan
{
    partial class Processing2
    {
        // ********************** Computation of profiles cross-correlation for Alpy ************
        public bool ComputeCorrel_Alpy(string path, double[] profil01, double[] profil02, ref double position, TextBox txtOut)
        {

            // Any exception from resampling, saving or the loops is caught below, shown in a
            // message box and turned into a false return.
            try
            {
                FileIO IO = new FileIO();
                MathUtil MU = new MathUtil();

                // res is the oversampling factor handed to ResampleVecteur, and dec is the largest
                // offset searched on the resampled grid: 110 * 4 = 440 fine steps, which is ±110
                // original samples.
                int res = 4;
                int dec = 110 * res;

                // The size check runs in either language branch and only the wording differs.
                // Equal lengths matter because both resampled vectors are indexed with the same
                // nbrpix.
                if (Global.LANGUE == "FR")
                {
                    if (profil01.Length != profil02.Length)
                    {
                        MessageBox.Show("Les deux spectres n'ont pas la même taille.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                else
                {
                    if (profil01.Length != profil02.Length)
                    {
                        MessageBox.Show("The two spectra are not of the same size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                // These are placeholders: ResampleVecteur replaces both through ref with arrays of
                // res * length points. The mean removal below therefore works on these copies and
                // leaves profil01 and profil02 untouched.
                double[] profil1 = new double[1];
                double[] profil2 = new double[1];

                ResampleVecteur(profil01, ref profil1, res);
                ResampleVecteur(profil02, ref profil2, res);

                // Each resampled vector has 4 * N points for N input points, so 1000 samples give
                // nbrpix = 4000.
                int nbrpix = profil1.Length;

                // Mise à 0 moyenne

                double moyennep1 = 0.0, moyennep2 = 0.0;
                // Subtracting each profile's mean turns the product sum below into a covariance,
                // so a common positive background does not dominate the peak.
                for (int i = 0; i < nbrpix; i++)
                {
                    moyennep1 += profil1[i];
                    moyennep2 += profil2[i];
                }
                moyennep1 /= nbrpix;
                moyennep2 /= nbrpix;
                for (int i = 0; i < nbrpix; i++)
                {
                    profil1[i] -= moyennep1;
                    profil2[i] -= moyennep2;
                }

                // Norme des profils
                double Somme2partie = 0.0;
                double Somme2total = 0.0;
                // The sums of squares cover the full length while the products below use only the
                // central window. Magnitudes stay at most 1, but a perfect match scores below 1
                // when signal lies outside the window.
                for (int i = 0; i < nbrpix; i++)
                {
                    Somme2partie += profil1[i] * profil1[i];
                    Somme2total += profil2[i] * profil2[i];
                }

                // A constant profile has a zero sum of squares after mean removal, which makes
                // normepartie 0 and every correlation value NaN or infinite.
                double normepartie = Math.Sqrt(Somme2partie * Somme2total);

                // Calcul intercorrélation

                double[,] intercor = new double[(2 * dec) + 1, 2];
                // ecartentreSpBBA is a fixed 0, so offsets run from -dec to +dec and give 2*dec+1
                // rows that exactly fill intercor.
                int ecartentreSpBBA = 0;
                int nbrcalcul = 0;

                // For each offset, profil1[j] is paired with profil2[j + offset]. Because j stays
                // dec away from both ends and |offset| ≤ dec, l always lands inside the array. If
                // nbrpix ≤ 2*dec, for example 220 or fewer input samples here, the inner loop
                // never runs and every value is 0.
                for (int offset = (-dec + ecartentreSpBBA); offset <= (dec + ecartentreSpBBA); offset++)
                {
                    double vecteurMultiplie = 0.0;
                    for (int j = dec; j < (nbrpix - dec); j++)
                    {
                        int l = j + offset;
                        if (l >= 0 && l < nbrpix)
                        {
                            vecteurMultiplie += (profil1[j] * profil2[l]);

                        }


                    }

                    // Column 0 keeps the offset and column 1 the normalised product, so row n
                    // corresponds to offset n - dec.
                    intercor[nbrcalcul, 0] = offset;
                    intercor[nbrcalcul, 1] = vecteurMultiplie / normepartie;

                    nbrcalcul++;
                }

                // The saved curve negates the offset: the x column of @correl.dat runs from +dec
                // down to -dec, and a peak at offset +12 appears at x = -12. IO.spectre is the
                // buffer that SauveSpectre writes from.
                IO.spectre = new double[nbrcalcul, 2];

                for (int j = 0; j < nbrcalcul; j++)
                {

                    IO.spectre[j, 0] = -intercor[j, 0];
                    IO.spectre[j, 1] = intercor[j, 1];

                }

                // The file name is appended straight to path with no separator, so path must
                // already end with one.
                string output = path + "@correl.dat";

                IO.SauveSpectre(output, nbrcalcul);


                double[] intercortable = new double[nbrcalcul];

                for (int i = 0; i < nbrcalcul; i++)
                {
                    intercortable[i] = intercor[i, 1];
                }

                // The search starts from 0 rather than from the first element, so only positive
                // correlations can be chosen. If none is above 0, PositionMx stays 0 and the
                // result is -dec/res = -110. The strict test makes the first of equal maxima win.
                double ValeurMx = 0, PositionMx = 0;

                for (int i = 0; i < nbrcalcul; ++i)
                {
                    if (intercortable[i] > ValeurMx)
                    {
                        ValeurMx = intercortable[i];
                        PositionMx = i;
                    }
                }

                // Adding intercor[0, 0] (= -dec) turns the row index into an offset on the fine
                // grid, and dividing by res returns to input samples. A peak at row 452 gives 452
                // - 440 = 12, and 12 / 4 = 3.0 samples. Results therefore come in steps of 1/res =
                // 0.25.
                position = PositionMx + intercor[0, 0];

                position /= res;

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Delta X = " + position.ToString("0.0000") + " (unité d'échantillon)\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Delta X = " + position.ToString("0.0000") + " (sample unit)\r\n";
                }
                // Moving the caret to the end and scrolling keeps the newest line visible.
                // DoEvents lets the form repaint while the caller is still busy on the UI thread.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }

            return true;
        }

        // ********************* Resampling of a vector of values ************
        public bool ResampleVecteur(double[] vecteur_entree, ref double[] vecteur_sortie, int coef)
        {
            // Builds a spline through the points (i, vecteur_entree[i]) with MathUtil.spline,
            // which fills D1, D2 and Et. It then evaluates the spline with seval at coef evenly
            // spaced x positions per input step.
            try
            {
                int nbr_pts_entree = vecteur_entree.Length;

                double[] X = new double[nbr_pts_entree];
                double[] Y = new double[nbr_pts_entree];
                double[] D1 = new double[nbr_pts_entree];
                double[] D2 = new double[nbr_pts_entree];
                double[] Et = new double[nbr_pts_entree];

                for (int i = 0; i < nbr_pts_entree; i++)
                {
                    // X is the plain sample index 0..N-1, so the output grid is measured in input
                    // samples.
                    X[i] = i;
                    Y[i] = vecteur_entree[i];
                }

                MathUtil MU = new MathUtil();
                MU.spline(nbr_pts_entree, X, Y, D1, D2, Et);

                // Output length is coef * N, so the last x evaluated is N - 1/coef, past the last
                // knot at N - 1. For N = 3 and coef = 4 the x values are 0, 0.25, ..., 2.75, and
                // the final three lie beyond x = 2.
                int nbr_pts_sortie = coef * nbr_pts_entree;
                vecteur_sortie = new double[nbr_pts_sortie];

                // xtest is advanced by repeated addition of delta. With coef = 4 the step 0.25 is
                // exact in binary, so xtest hits j/4 exactly.
                double delta = 1.0 / coef;
                double xtest = 0.0;

                for (int j = 0; j < nbr_pts_sortie; j++)
                {
                    double v = MU.seval(nbr_pts_entree, xtest, X, Y, D1, D2, Et);
                    vecteur_sortie[j] = v;
                    xtest += delta;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }
            return true;

        }

        // ********************* Cross-correlation of two profiles of any size, with fit of the peak ************
        public bool ComputeCorrel0(string path, double[] profil1, double[] profil2, ref double position, TextBox txtOut)
        {
            // Unlike ComputeCorrel, the two profiles may differ in length. Offsets are measured
            // from profil1's central window into profil2, and pairs whose profil2 index falls
            // outside that array are skipped.
            try
            {
                FileIO IO = new FileIO();
                MathUtil MU = new MathUtil();

                // dec = 80 gives 161 offsets. profil1 needs more than 160 points for the inner
                // loop to run; otherwise every correlation is 0.
                int dec = 80;

                int nbrpix1 = profil1.Length;
                int nbrpix2 = profil2.Length;

                // Mise à 0 moyenne

                double moyennep1 = 0.0, moyennep2 = 0.0;
                // The mean subtraction that follows is applied to the caller's arrays in place, so
                // both profiles come back with zero mean.
                for (int i = 0; i < nbrpix1; i++)
                {
                    moyennep1 += profil1[i];
                }
                for (int i = 0; i < nbrpix2; i++)
                {
                    moyennep2 += profil2[i];
                }
                moyennep1 /= nbrpix1;
                moyennep2 /= nbrpix2;
                for (int i = 0; i < nbrpix1; i++)
                {
                    profil1[i] -= moyennep1;
                }
                for (int i = 0; i < nbrpix2; i++)
                {
                    profil2[i] -= moyennep2;
                }

                // Norme des profils
                double Somme2partie = 0.0;
                double Somme2total = 0.0;
                for (int i = 0; i < nbrpix1; i++)
                {
                    Somme2partie += profil1[i] * profil1[i];
                }
                for (int i = 0; i < nbrpix2; i++)
                {
                    Somme2total += profil2[i] * profil2[i];
                }

                double normepartie = Math.Sqrt(Somme2partie * Somme2total);

                // Calcul intercorrélation

                double[,] intercor = new double[(2 * dec) + 1, 2];
                int ecartentreSpBBA = 0;
                int nbrcalcul = 0;

                for (int offset = (-dec + ecartentreSpBBA); offset <= (dec + ecartentreSpBBA); offset++)
                {
                    double vecteurMultiplie = 0.0;
                    // j covers profil1 from index 80 to nbrpix1 - 81. When profil2 has a different
                    // length, l can fall outside it and the bounds test drops that pair, so the
                    // number of summed terms can vary with the offset.
                    for (int j = dec; j < (nbrpix1 - dec); j++)
                    {
                        int l = j + offset;
                        if (l >= 0 && l < nbrpix2)
                        {
                            vecteurMultiplie += (profil1[j] * profil2[l]);

                        }


                    }

                    intercor[nbrcalcul, 0] = offset;
                    intercor[nbrcalcul, 1] = vecteurMultiplie / normepartie;

                    nbrcalcul++;
                }

                IO.spectre = new double[nbrcalcul, 2];

                for (int j = 0; j < nbrcalcul; j++)
                {

                    IO.spectre[j, 0] = -intercor[j, 0];
                    IO.spectre[j, 1] = intercor[j, 1];

                }

                string output = path + "@correl.dat";

                IO.SauveSpectre(output, nbrcalcul);


                double[] intercortable = new double[nbrcalcul];

                // PARAM carries the starting guess into MipsParaFit, which receives the array
                // reference and can update its four entries. PARAM[1] is read back afterwards as
                // the peak location.
                double[] PARAM = new double[4];
                for (int i = 0; i < nbrcalcul; i++)
                {
                    intercortable[i] = intercor[i, 1];
                }

                double mypoids = 0.0;
                // -32000 is a very low start, so the first correlation value always replaces it,
                // even when every value is negative.
                PARAM[0] = -32000.0;
                PARAM[1] = 0.0;

                for (int i = 0; i < nbrcalcul; ++i)
                {
                    if (intercortable[i] > PARAM[0])
                    {
                        PARAM[0] = intercortable[i];
                        PARAM[1] = i;
                    }
                }
                // larg is a starting width in offset steps; here the expression gives (4 /
                // 1.665109)^2 ≈ 5.77.
                double larg = 4;
                PARAM[2] = (larg / 1.665109) * (larg / 1.665109);
                // PARAM[3] starts as the mean of the two end values of the curve, and PARAM[0]
                // becomes the peak height above that level.
                PARAM[3] = (intercortable[0] + intercortable[nbrcalcul - 1]) / 2;
                PARAM[0] = PARAM[0] - PARAM[3];
                // MipsParaFit receives the curve length, the curve and PARAM. mypoids is passed by
                // ref but not read afterwards in this method.
                MU.MipsParaFit(nbrcalcul, intercortable, PARAM, ref mypoids);

                // PARAM[1] is an index into intercortable, so adding intercor[0, 0] = -80 converts
                // it to an offset: a fitted centre of 83.4 gives +3.4 samples. No division follows
                // because this routine works on the original sampling.
                position = PARAM[1] + intercor[0, 0];


                // This message is always in French, whatever Global.LANGUE is.
                txtOut.Text = txtOut.Text + "Delta X = " + position.ToString("0.000") + " (en fraction d'échantillon)\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }

            return true;
        }

        // ********************* Cross-correlation of two profiles of the same size, with fit of the peak ************
        public bool ComputeCorrel(string path, double[] profil1, double[] profil2, ref double position)
        {
            // Same steps as ComputeCorrel0, but it requires equal lengths and excludes a 5-sample
            // margin at each end. It reports only through position and error boxes and writes
            // nothing to a text box.
            try
            {
                FileIO IO = new FileIO();
                MathUtil MU = new MathUtil();

                // Together with the 5-sample margins below, dec = 80 means the profiles need more
                // than 170 points for any product to be summed; with fewer, all 161 values are 0.
                int dec = 80;

                if (profil1.Length != profil2.Length)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Les deux spectres n'ont pas la même taille.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    else
                    {
                        MessageBox.Show("The two spectra are not of same size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                int nbrpix = profil1.Length;

                // Mise à 0 moyenne

                double moyennep1 = 0.0, moyennep2 = 0.0;
                // As in ComputeCorrel0, the caller's arrays are shifted to zero mean in place.
                for (int i = 0; i < nbrpix; i++)
                {
                    moyennep1 += profil1[i];
                    moyennep2 += profil2[i];

                }
                moyennep1 /= nbrpix;
                moyennep2 /= nbrpix;
                for (int i = 0; i < nbrpix; i++)
                {
                    profil1[i] -= moyennep1;
                    profil2[i] -= moyennep2;

                }

                // Norme des profils
                double Somme2partie = 0.0;
                double Somme2total = 0.0;
                for (int i = 0; i < nbrpix; i++)
                {
                    Somme2partie += profil1[i] * profil1[i];
                    Somme2total += profil2[i] * profil2[i];

                }

                double normepartie = Math.Sqrt(Somme2partie * Somme2total);

                // Calcul intercorrélation

                double[,] intercor = new double[(2 * dec) + 1, 2];
                int ecartentreSpBBA = 0;
                int nbrcalcul = 0;

                for (int offset = (-dec + ecartentreSpBBA); offset <= (dec + ecartentreSpBBA); offset++)
                {
                    double vecteurMultiplie = 0.0;
                    // j runs from 85 to nbrpix - 86 and l must stay within 5..nbrpix - 6. With
                    // |offset| ≤ 80 that always holds, so every offset sums the same nbrpix - 170
                    // terms.
                    for (int j = 5 + dec; j < (nbrpix - 5 - dec); j++)
                    {
                        int l = j + offset;
                        if (l >= 5 && l < (nbrpix - 5))
                        {
                            vecteurMultiplie += (profil1[j] * profil2[l]);
                        }
                        
                    }

                    intercor[nbrcalcul, 0] = offset;
                    intercor[nbrcalcul, 1] = vecteurMultiplie / normepartie;

                    nbrcalcul++;
                }

                IO.spectre = new double[nbrcalcul, 2];

                for (int j = 0; j < nbrcalcul; j++)
                {

                    IO.spectre[j, 0] = -intercor[j, 0];
                    IO.spectre[j, 1] = intercor[j, 1];

                }

                string output = path + "@correl.dat";

                IO.SauveSpectre(output, nbrcalcul);

                double[] intercortable = new double[nbrcalcul];

                double[] PARAM = new double[4];
                for (int i = 0; i < nbrcalcul; i++)
                {
                    intercortable[i] = intercor[i, 1];
                }

                double mypoids = 0.0;
                PARAM[0] = -32000.0;
                PARAM[1] = 0.0;

                for (int i = 0; i < nbrcalcul; ++i)
                {
                    if (intercortable[i] > PARAM[0])
                    {
                        PARAM[0] = intercortable[i];
                        PARAM[1] = i;
                    }
                }

                // This starting width is larger than in ComputeCorrel0: (20 / 1.665109)^2 ≈ 144.3.
                double larg = 20;
                PARAM[2] = (larg / 1.665109) * (larg / 1.665109);
                PARAM[3] = (intercortable[0] + intercortable[nbrcalcul - 1]) / 2;
                PARAM[0] = PARAM[0] - PARAM[3];
                MU.MipsParaFit(nbrcalcul, intercortable, PARAM, ref mypoids);

                // Same index-to-offset conversion as ComputeCorrel0, where index 80 means offset
                // 0.
                position = PARAM[1] + intercor[0, 0];
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }

            return true;
        }

        // compute the correlation of two profiles (.dat)
        public bool l_correl(string path, string profil1, string profil2, TextBox txtOut)
        {
            // Reads two .dat profiles from path and checks that both exist and have equal length.
            // It then passes the intensity rows to the ComputeCorrel overload that takes a text
            // box and reports the shift in x units.
            FileIO fileIO = new FileIO();

            string file = path + profil1 + ".dat";

            if (!File.Exists(file))
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Profil " + file + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Profile " + file + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }

            // charge le premier profil
            double[,] profile = new double[1, 1];

            // ChargeSpectre replaces profile. The code then treats row 0 as x and row 1 as
            // intensity, with one column per sample.
            if (!fileIO.ChargeSpectre(file, 2, ref profile))
            {
                return false;
            }

            // GetLength(1) is the column count, which is the number of samples.
            int nbrpix1 = profile.GetLength(1);
            double[] profileH = new double[nbrpix1];

            for (int i = 0; i < nbrpix1; i++)
            {
                profileH[i] = profile[1, i];
            }

            // charge le 2nd profil (correspondant)
            file = path + profil2 + ".dat";

            if (!File.Exists(file))
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Profil " + file + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Profile " + file + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }

            double[,] profile2 = new double[1, 1];

            if (!fileIO.ChargeSpectre(file, 2, ref profile2))
            {
                return false;
            }

            int nbrpix2 = profile2.GetLength(1);
            double[] profileV = new double[nbrpix2];

            for (int i = 0; i < nbrpix2; i++)
            {
                profileV[i] = profile2[1, i];
            }

            // on vérifie si les deux vecteurs contiennent le même nombre de pixel
            if (nbrpix1 != nbrpix2)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Les profils n'ont pas la même longueur.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("The profiles are not of the same size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }

            // position comes back in samples from the correlation call and is converted to x units
            // below.
            double position = 0;

            if (!ComputeCorrel(path, profileH, profileV, ref position, txtOut))
            {
                return false;
            }

            // convert the delta x in profile unit (fs or A)
            double scale = profile[0, 1] - profile[0, 0];
            // The x step is taken from the first two samples only, which assumes uniform spacing
            // and at least two columns. A shift of 2.5 samples with x values 4000.0 and 4000.2
            // gives 0.5.
            double real_shift = position * scale;  // shift en fs

            txtOut.Text = txtOut.Text + "Delta X = " + real_shift.ToString("0.0000") + " (en valeur d'échantillon)\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            return true;
        }

        // compute the correlation of two profiles (.dat)
        public bool l_correl2(string path, string profil1, string profil2, TextBox txtOut)
        {
            // Unlike l_correl, the two profiles may lie on different x grids. The first and second
            // are passed through Processing.SameBase2 into profil03, then both are cropped to the
            // x range where each holds values other than the -32000 edge marker before
            // correlating.
            FileIO fileIO = new FileIO();

            string file = path + profil1 + ".dat";

            if (!File.Exists(file))
            {
                MessageBox.Show("Profil " + file + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // charge le premier profil
            double[,] profile = new double[1, 1];

            if (!fileIO.ChargeSpectre(file, 2, ref profile))
            {
                return false;
            }

            int nbrpix1 = profile.GetLength(1);

            // charge le 2nd profil (correspondant)
            file = path + profil2 + ".dat";

            if (!File.Exists(file))
            {
                MessageBox.Show("Profil " + file + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            double[,] profile2 = new double[1, 1];

            if (!fileIO.ChargeSpectre(file, 2, ref profile2))
            {
                return false;
            }

            // both profile must have the same x scale !!
            Processing pr = new Processing();
            // profil03 receives its data through ref. Every later loop indexes it with profile's
            // column indices, up to taille and nbrpix1, so it must have at least as many columns
            // as profile.
            double[,] profil03 = new double[1, 1];

            pr.SameBase2(profile, profile2, ref profil03, true);


            // crop the vector with same x scale
            int taille = profile.GetLength(1);

            int p = 0;
            int i;

            // on calcul le nombre d'element total du vecteur 1
            int vecteur1Scale = 0;

            // on calcul les vrais bords du vecteur 1
            for (p = 0; (profile[1, p] == -32000) && (p < nbrpix1 - 1); p++) ;
            // The empty-bodied loop above leaves p at the first column whose value is not -32000,
            // stopping at nbrpix1 - 1 at most. For values -32000, -32000, 5, 6, 7, -32000 it gives
            // p = 2.
            i = p;


            // on calcul le nombre d'element du vecteur 1 SANS les bords
            vecteur1Scale = 0;
            // Counts the run of values from p up to the next -32000 or the column before last; the
            // example above gives vecteur1Scale = 3. Only this first run is kept, so a -32000
            // inside the data cuts it short.
            for (; (profile[1, i] != -32000) && (i < nbrpix1 - 1); i++)
            {
                vecteur1Scale++;
            }

            // on stock dans un tableau les valeurs du vecteur
            double[,] Spec1 = new double[2, vecteur1Scale];
            int taille1 = vecteur1Scale;

            // copie du tableau "profil" dans "profilv" sans les bords
            for (i = 0; i < vecteur1Scale; i++)
            {
                Spec1[0, i] = profile[0, i + p];
                Spec1[1, i] = profile[1, i + p];
            }

            p = 0;
            i = 0;


            // La même chose pour le vecteur 2
            int vecteur2Scale = 0;

            // on calcul les vrais bords du vecteur 2
            for (p = 0; (profil03[1, p] == -32000) && (p < nbrpix1 - 1); p++) ;
            // The same edge scan is run on profil03, still bounded by nbrpix1 because it shares
            // profile's columns.
            i = p;


            // on calcul le nombre d'element du vecteur 2 SANS les bords
            vecteur2Scale = 0;
            for (; (profil03[1, i] != -32000) && (i < nbrpix1 - 1); i++)
            {
                vecteur2Scale++;
            }

            // on stock dans un tableau les valeurs du vecteur
            double[,] Spec2 = new double[2, vecteur2Scale];
            int taille2 = vecteur2Scale;

            // copie du tableau "profil" dans "profilv" sans les bords
            for (i = 0; i < vecteur2Scale; i++)
            {
                Spec2[0, i] = profil03[0, i + p];
                Spec2[1, i] = profil03[1, i + p];
            }

            // find same range
            double V1, V2;
            // V1 is the larger of the two first x values and V2 the smaller of the two last ones,
            // so [V1, V2] is the x range both trimmed vectors cover. Spec1 and Spec2 serve only to
            // find these bounds; the data copied later comes from profile and profil03.
            if (Spec1[0, 0] < Spec2[0, 0]) V1 = Spec2[0, 0]; else V1 = Spec1[0, 0];
            if (Spec1[0, taille1 - 1] > Spec2[0, taille2 - 1]) V2 = Spec2[0, taille2 - 1]; else V2 = Spec1[0, taille1 - 1];


            // crop edge offset

            int decalage = 10;

            // p becomes the first column where both x values are strictly above V1; if there is
            // none, p stays 0.
            p = 0;
            for (i = 0; i < taille; i++)
            {

                if (profile[0, i] > V1 && profil03[0, i] > V1)
                {
                    p = i;
                    break;

                }
            }

            // Skipping decalage columns here and subtracting the same 10 from the count trims 10
            // columns at each end of the common range. If the first column above V1 is 21, p = 31;
            // if columns 31..218 lie below V2, the count is 188, minus 10 gives 178 columns,
            // 31..208.
            p += decalage;

            // determine number of pixel common to the both saved vectors

            int nbrPixel = 0;

            // Every column from p on where both x values are below V2 is counted, whether or not
            // they form one run.
            for (i = p; i < taille; i++)
            {
                if (profile[0, i] < V2 && profil03[0, i] < V2)
                {
                    nbrPixel++;
                }
            }

            nbrPixel -= decalage;

            double[,] _spectre1 = new double[2, nbrPixel];
            double[,] _spectre2 = new double[2, nbrPixel];

            int nbre_pixel = 0;


            // replace the vector in table without the edge
            for (i = p; i < nbrPixel + p; i++)
            {
                // Both arrays take the same column indices p..p+nbrPixel-1, so sample k of each
                // comes from the same column of the shared base.
                _spectre1[0, nbre_pixel] = profile[0, i];
                _spectre1[1, nbre_pixel] = profile[1, i];

                _spectre2[0, nbre_pixel] = profil03[0, i];
                _spectre2[1, nbre_pixel] = profil03[1, i];

                nbre_pixel++;
            }

            // convert into simple vector of value

            double[] profileH = new double[nbrPixel];

            for (i = 0; i < nbrPixel; i++)
            {
                profileH[i] = _spectre1[1, i];
            }

            double[] profileV = new double[nbrPixel];

            for (i = 0; i < nbrPixel; i++)
            {
                profileV[i] = _spectre2[1, i];
            }


            double position = 0;

            if (!ComputeCorrel(path, profileH, profileV, ref position, txtOut))
            {
                return false;
            }

            // convert the delta x in profile unit (fs or A)
            double scale = (_spectre1[0, nbrPixel - 1] - _spectre1[0, 0]) / (nbrPixel - 1);
            // Here the step is the mean spacing over the cropped range, span / (nbrPixel - 1). For
            // example, 178 columns from 4000 to 4035.4 give 35.4 / 177 = 0.2 per sample.
            double real_shift = position * scale;  // shift en fs

            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Delta X = " + real_shift.ToString("0.0000") + " (en unité d'échantillon)\r\n";
            }
            else
            {
                txtOut.Text = txtOut.Text + "Delta X = " + real_shift.ToString("0.0000") + " (sampling unit)\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            return true;
        }

        // compute the correlation of 2 profiles
        public bool l_correl_dat(string path, string profil1, string profil2, ref double shift)
        {
            // Loads the two profiles the same way as l_correl, but uses the ComputeCorrel overload
            // without a text box and returns the scaled shift through shift instead of printing
            // it.
            FileIO fileIO = new FileIO();

            string file = path + profil1 + ".dat";

            if (!File.Exists(file))
            {
                MessageBox.Show("Profil " + file + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // charge le premier profil
            double[,] profile = new double[1, 1];

            if (!fileIO.ChargeSpectre(file, 2, ref profile))
            {
                return false;
            }

            int nbrpix1 = profile.GetLength(1);
            double[] profileH = new double[nbrpix1];

            for (int i = 0; i < nbrpix1; i++)
            {
                profileH[i] = profile[1, i];
            }

            // charge le 2nd profil (correspondant)
            file = path + profil2 + ".dat";

            if (!File.Exists(file))
            {
                MessageBox.Show("Profil " + file + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            double[,] profile2 = new double[1, 1];

            if (!fileIO.ChargeSpectre(file, 2, ref profile2))
            {
                return false;
            }

            int nbrpix2 = profile2.GetLength(1);
            double[] profileV = new double[nbrpix2];

            for (int i = 0; i < nbrpix2; i++)
            {
                profileV[i] = profile2[1, i];
            }

            // on vérifie si les deux vecteurs contiennent le même nombre de pixel
            if (nbrpix1 != nbrpix2)
            {
                MessageBox.Show("Les profils n'ont pas la même longueur.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            double position = 0;

            if (!ComputeCorrel(path, profileH, profileV, ref position))
            {
                return false;
            }

            // convert the delta x in profile unit (fs or A)
            double scale = (profile[0, nbrpix1 - 1] - profile[0, 0]) / nbrpix1;
            // The step is the x span divided by the point count: 1001 points from 4000 to 4200
            // give 200 / 1001 ≈ 0.1998 per sample.
            double real_shift = position * scale;  // shift en fs

            shift = real_shift;

            return true;
        }

        // compute the cross correlation of two fits profiles
        public bool l_correl_fits(string path, string profil1, string profil2, ref double shift, ref FITS header)
        {
            // readFits_Bess sets len to the point count and leaves x and intensity in
            // fileIO.spectre as [i, 0] and [i, 1]. The same FitsUtil instance is reused, which is
            // why the first profile is copied out before the second read.
            FitsUtil fileIO = new FitsUtil();

            string file = path + profil1 + Global.FITS;
            if (!File.Exists(file))
            {
                MessageBox.Show("Profil " + file + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            int len = 0;
            // header is passed by ref to both reads, so the caller ends up with whatever the
            // second read leaves in it.
            if (!fileIO.readFits_Bess(file, ref len, ref header))
            {
                return false;
            }

            // charge le premier profil
            double[,] profile = new double[2, len];

            for (int i = 0; i < len; i++)
            {
                profile[0, i] = fileIO.spectre[i, 0];
                profile[1, i] = fileIO.spectre[i, 1];
            }

            int nbrpix1 = profile.GetLength(1);
            double[] profileH = new double[nbrpix1];

            for (int i = 0; i < nbrpix1; i++)
            {
                profileH[i] = profile[1, i];
            }

            // Charge le 2nd profil (correspondant)
            file = path + profil2 + Global.FITS;

            if (!File.Exists(file))
            {
                MessageBox.Show("Profi2 " + file + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            len = 0;

            if (!fileIO.readFits_Bess(file, ref len, ref header))
            {
                return false;
            }

            double[,] profile2 = new double[2, len];

            for (int i = 0; i < len; i++)
            {
                profile2[0, i] = fileIO.spectre[i, 0];
                profile2[1, i] = fileIO.spectre[i, 1];
            }

            int nbrpix2 = profile2.GetLength(1);
            double[] profileV = new double[nbrpix2];

            for (int i = 0; i < nbrpix2; i++)
            {
                profileV[i] = profile2[1, i];
            }

            // on vérifie si les deux vecteurs contiennent le même nombre de pixel
            if (nbrpix1 != nbrpix2)
            {
                MessageBox.Show("Les profils n'ont pas la même longueur.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            double position = 0;

            // The result reaches the caller only through shift, scaled the same way as in
            // l_correl_dat.
            if (!ComputeCorrel(path, profileH, profileV, ref position))
            {
                return false;
            }

            // convert the delta x in profile unit (fs or A)
            double scale = (profile[0, nbrpix1 - 1] - profile[0, 0]) / nbrpix1;
            double real_shift = position * scale;  // shift en fs

            shift = real_shift;

            return true;
        }

        /// <summary>
        /// Checks that the two vectors have equal length and returns the offset from the text-box
        /// ComputeCorrel overload in samples, with no x scaling.
        /// </summary>
        public bool l_correl2(string path, double[] vecteur1, double[] vecteur2, ref double shift, TextBox txtOut)
        {
            int taille1 = vecteur1.Length;
            int taille2 = vecteur2.Length;

            if (taille1 != taille2)
            {
                MessageBox.Show("Les profils n'ont pas la même longueur.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            double position = 0;
            if (!ComputeCorrel(path, vecteur1, vecteur2, ref position, txtOut))
            {
                return false;
            }

            shift = position;

            return true;
        }

        public bool find_x_pos(string path, string nom_in, int y1, int y2, ref double[] shift, ref FITS_2D header, TextBox txtOut)
        {
            // y2>y1 ?
            if (y1 > y2)
            {
                int y = y1;	// oui -> on les échange
                y1 = y2;
                y2 = y;
            }

            // After the swap y2 ≥ y1, so jmax is the inclusive row count; y1 = 10 and y2 = 14 give
            // 5.
            int jmax = y2 - y1 + 1;

            if (jmax < 1)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Nombre de profils incorrect.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Invalid number of profiles.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }

            FileIO fileIO = new FileIO();
            IMAGE image;

            // IMAGE is a local struct, which must be fully assigned before it can be passed by
            // ref; hence these defaults. LoadImage then fills in the pixels and dimensions.
            image.pic = null;
            image.date = null;
            image.imax = 0;
            image.jmax = 0;
            image.jd = 0.0;
            image.exposure = 0.0;
            image.sh = 4095;
            image.sb = 0;

            string file;

            file = path + nom_in + Global.FITS;

            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Traitement de : " + file + "...\r\n";
            }
            else
            {
                txtOut.Text = txtOut.Text + "Processing of: " + file + "...\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            if (!fileIO.LoadImage(file, ref image, ref header))
            {
                return false;
            }

            // y2< ymax de l'image ?
            if ((y1 < 0) || (y2 > image.jmax - 1))
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Coordonnées Y1/Y2 incorrectes.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Invalid Y1/Y2 coordinates.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }

            // on récupère la taille de l'image
            int imax = image.imax;

            double[] profil = new double[imax];
            double[] profil2 = new double[imax];

            shift = new double[jmax];

            // The reference is the middle row of the whole image, image.jmax / 2 with integer
            // division, so a 101-row image uses row 50. It is not the middle of y1..y2, so every
            // shift is relative to that one row.
            int yMidl = (image.jmax / 2);

            // on récupère le profil du milieu
            for (int i = 0; i < imax; i++)
            {
                // pic is stored row by row: pixel (i, y) sits at i + y * imax.
                profil[i] = image.pic[i + (yMidl * imax)];
            }

            int j = 0;

            for (int y = y1; y <= y2; y++)
            {
                // on récupère le profil suivant
                for (int i = 0; i < imax; i++)
                {
                    profil2[i] = image.pic[i + (y * imax)];
                }

                double pos = 0;
                // shift[j] takes pos as the call leaves it, which is 0 if the call never sets it.
                // profil is passed to every call as the same array.
                ComputeCorrel(path, profil, profil2, ref pos, txtOut);

                shift[j] = pos;

                j++;
            }

            file = path + "@shift.dat";
            // SauveRawSpec writes the jmax values in row order, with entry 0 belonging to y1.
            if (!fileIO.SauveRawSpec(file, shift))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Combines rows y1..y2 of an image into one profile sampled resolution times finer. Each
        /// pixel is moved by its row's shift, scaled onto the fine grid, spread over a footprint
        /// 1.2 fine pixels wide and averaged with earlier contributions to the same fine pixels.
        /// The result is saved to path + nom_profil + ".dat".
        /// </summary>
        public bool dithering_profil(string path, string nom_in, int y1, int y2, double[] shift, double resolution, string nom_profil, ref FITS_2D header, TextBox txtOut)
        {
            // y2>y1 ?
            if (y1 > y2)
            {
                int y = y1;	// oui -> on les échange
                y1 = y2;
                y2 = y;
            }

            int jmax = y2 - y1 + 1;

            txtOut.Text = txtOut.Text + "Dithering... \r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            // The footprint width is in fine-grid pixels whatever the resolution. halfwidth is
            // 0.6, and farea = 1 / 1.44 ≈ 0.694 turns each overlap length into a weight.
            double pixelWidthMax = 1.2;
            double halfwidth = pixelWidthMax / 2;
            double farea = 1 / (pixelWidthMax * pixelWidthMax);

            if (jmax < 1)
            {
                MessageBox.Show("Nombre de profils incorrect.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            FileIO fileIO = new FileIO();
            IMAGE image;

            image.pic = null;
            image.date = null;
            image.imax = 0;
            image.jmax = 0;
            image.jd = 0.0;
            image.exposure = 0.0;
            image.sh = 4095;
            image.sb = 0;

            string file;

            file = path + nom_in + Global.FITS;
            txtOut.Text = txtOut.Text + "Traitement de : " + file + "...\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            if (!fileIO.LoadImage(file, ref image, ref header))
            {
                return false;
            }

            // y2< ymax de l'image ?
            if ((y1 < 0) || (y2 > image.jmax - 1))
            {
                MessageBox.Show("Coordonnées Y1/Y2 incorrectes.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }


            int imax = image.imax;
            // The product is truncated: imax = 1000 and resolution 2.5 give 2500 fine pixels, and
            // any fractional part is dropped.
            int imaxUp = (int)((resolution * imax));

            // upsample  (suréchantillonnage)
            double[] ZoomCounts = new double[imaxUp];
            // ZoomCounts holds the running weighted mean of each fine pixel and pixelFraction the
            // total weight so far. Both start at 0, and fine pixels that no footprint reaches stay
            // 0.
            double[] pixelFraction = new double[imaxUp];
            // jjj indexes shift, so shift[0] belongs to row y1 and shift must have at least y2 -
            // y1 + 1 entries.
            int jjj = 0;

            for (int j = y1; j <= y2; j++)
            {
                for (int i = 0; i < imax; i++)
                {
                    double ADUcount = image.pic[i + imax * j];

                    // Coarse pixel i, moved by the row shift, lands at resolution * (i - shift) on
                    // the fine grid, plus 0.5. With resolution 4, i = 10 and shift 0.3, centre is
                    // 39.3.
                    double centre = resolution * (i - shift[jjj]) + 0.5;

                    // The cast truncates toward zero, so centres in (-1, 0) also give 0. Checking
                    // columns lowerPixel - 1 to lowerPixel + 1 covers the whole 1.2-wide
                    // footprint, which spans at most three fine pixels.
                    int lowerPixel = (int)centre;
                    
                    for (int k = -1; k <= 1; k++)
                    {
                        int col = lowerPixel + k;

                        if (col < 0 || col > imaxUp - 1)
                        {
                            continue;
                        }

                        // This is the overlap of the footprint [centre - 0.6, centre + 0.6] with
                        // fine pixel [col, col + 1]. For centre 39.3, column 38 gets 39 - 38.7 =
                        // 0.3, column 39 gets 39.9 - 39 = 0.9, and column 40 gets none because
                        // 39.9 < 40.
                        double lowerEdge = Math.Max(centre - halfwidth, col);
                        double upperEdge = Math.Min(centre + halfwidth, col + 1);

                        if (upperEdge > lowerEdge)
                        {
                            // In that example the weights are 0.3 * 0.694 ≈ 0.208 and 0.9 * 0.694
                            // ≈ 0.625.
                            double ah = (upperEdge - lowerEdge) * farea;
                            double sum = ZoomCounts[col];
                            double prev = pixelFraction[col];
                            pixelFraction[col] = prev + ah;
                            // Updates a weighted mean rather than a sum, so the output keeps the
                            // ADU scale of the input. On the first contribution prev is 0 and the
                            // value becomes exactly ADUcount. Since ah > 0 inside this branch, the
                            // divisor is never 0.
                            ZoomCounts[col] = (sum * prev + ah * ADUcount) / (prev + ah);
                        }
                    }
                }

                jjj++;
            }

            
            file = path + nom_profil + ".dat";
            // SauveRawSpec writes values only, so the position of fine pixel k is implied by its
            // index.
            if (!fileIO.SauveRawSpec(file, ZoomCounts))
            {
                return false;
            }

            txtOut.Text = txtOut.Text + "Ok. \r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            return true;
        }


    }
}
