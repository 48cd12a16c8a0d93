/*
 * Wavelength calibration routines that either take polynomial coefficients from the caller (the
 * free variants) or measure reference features and fit a polynomial mapping pixel position to
 * catalogue wavelength. The measuring variants predict each feature's pixel position from a
 * dispersion and the position of a first line, take a coarse integer position with one finder and
 * refine it to a sub-pixel value with a second finder in a narrower window. MathLib.fitPoly then
 * fits the positions against the catalogue values, and pic2data3 writes the result for etoile into
 * resultat. The coefficients go back through a0..a4, with compute_resolution evaluated at the mean
 * line position. The ref taille_finale is shared state between calls: zero lets pic2data3 choose
 * the output length and reports it back, and a non-zero value is passed on so later calls produce
 * that length.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    partial class Processing
    {

        /// <summary>
        /// Does no line search or fitting: it uses the caller's coefficients as they are and passes
        /// a starting value plus a step derived from a1 to pic2data3. rms and resolution come back
        /// as zero.
        /// </summary>
        public void l_calib_free_raw(
            double[] etoile,
            double pixel_size,
            ref double[,] resultat,
            ref double a4,
            ref double a3,
            ref double a2,
             ref double a1,
            ref double a0,
            ref double rms,
            ref double resolution,
            bool flag_interpol,
            ref int taille_finale)
        {
            if (pixel_size == 0)
            {
                pixel_size = 9;
            }
            // The value sent to pic2data3 is dispertion / 2, which is a1 / 4. For example, a1 =
            // 0.2 gives 0.1 here and 0.05 in the call.
            double dispertion = a1 / 2;
            
            // Evaluates the polynomial at pixel 1, which reduces to a4 + a3 + a2 + a1 + a0. For
            // example, a1 = 0.2, a0 = 6500 and zero higher terms give 6500.2.
            double positionCorrected= 1;
            double lambdaCorrected = a4 * (positionCorrected * positionCorrected * positionCorrected * positionCorrected) + a3 * (positionCorrected * positionCorrected * positionCorrected) + a2 * (positionCorrected * positionCorrected) + a1 * positionCorrected + a0;


            // Index equals the power of the term, the same layout fitPoly fills in the other
            // methods, so each call passes coefs[4] down to coefs[0].
            double[] coefs = new double[5];
            coefs[4] = a4;
            coefs[3] = a3;
            coefs[2] = a2;
            coefs[1] = a1;
            coefs[0] = a0;

            // Zero means no length has been fixed yet, so pic2data3 picks one. Length on a
            // two-dimensional array counts every element, so halving it gives the count along the
            // other dimension when one dimension is 2. A non-zero value forces that same length.
            if (taille_finale == 0)
            {
                
                pic2data3_raw(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], coefs[0],lambdaCorrected , dispertion / 2, flag_interpol);
                taille_finale = resultat.Length / 2;
            }
            else
            {
                pic2data3_raw(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], coefs[0], lambdaCorrected, dispertion / 2, flag_interpol, taille_finale);
            }
            a4 = coefs[4];
            a3 = coefs[3];
            a2 = coefs[2];
            a1 = coefs[1];
            a0 = coefs[0];
            // No fit is made here, so neither value has anything to report.
            resolution = 0;
            rms = 0;
        }

        /// <summary>
        /// Measures one line in etoile itself near pos_first_line, using the absorption or emission
        /// finder according to flag_absorption. Its sub-pixel position reste anchors
        /// lambda_first_line in pic2data3, while the polynomial coefficients are returned as
        /// supplied. new_a0 receives whatever pic2data3 writes to it.
        /// </summary>
        public void l_calib_free_local(
            double[] etoile,
            double pixel_size,
            double lambda_first_line,
            double pos_first_line,
            ref double[,] resultat,
            ref double a4,
            ref double a3,
            ref double a2,
            ref double a1,
            ref double a0,
            ref double rms,
            ref double resolution,
            bool flag_interpol,
            ref int taille_finale,
            bool flag_absorption,
            ref double new_a0)
        {
            double debut_entier, reste;
            double dispertion;
            short bas, haut;
            double centre;
            double position;

            debut_entier = 0;
            reste = 0;

            if (pixel_size == 0)
            {
                pixel_size = 9;
            }
            dispertion = a1 / 2;

            double[] coefs = new double[5];
            coefs[4] = a4;
            coefs[3] = a3;
            coefs[2] = a2;
            coefs[1] = a1;
            coefs[0] = a0;

            position = pos_first_line;
            // The search window is pos_first_line ± 7, truncated toward zero into short, so
            // positions must stay within short range. For example, 512.6 gives bas = 505 and haut
            // = 519.
            bas = (short)(position - 7);
            haut = (short)(position + 7);

            if (flag_absorption)
                line_pos_absorption(etoile, bas, haut, ref debut_entier, ref reste);
            else
                line_pos(etoile, bas, haut, ref debut_entier, ref reste);

            // Only the integer part of the line position is kept as centre, the point where
            // compute_resolution evaluates the polynomial.
            centre = debut_entier;


            // Uses the same sizing rule as the other methods: zero lets pic2data3 choose the
            // length and records it, and any other value is passed through.
            if (taille_finale == 0)
            {
                pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], lambda_first_line, reste, coefs[0] + 1, dispertion / 2, flag_interpol, ref new_a0);
                taille_finale = resultat.Length / 2;
            }
            else
            {
                pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], lambda_first_line, reste, coefs[0] + 1, dispertion / 2, flag_interpol, taille_finale, ref new_a0);
            }
            a4 = coefs[4];
            a3 = coefs[3];
            a2 = coefs[2];
            a1 = coefs[1];
            a0 = coefs[0];

            // Passes 0 where the other calls also pass 0 and etoile.Length as the span, with
            // centre as the single measured line.
            compute_resolution(a4, a3, a2, a1, coefs[0], 0, centre, etoile.Length, ref resolution);

              
           }


        /// <summary>
        /// Same anchoring as l_calib_free_local, but the line is located in neon with a two-stage
        /// search while the resampling is applied to etoile. The coefficients are the caller's and
        /// are not refitted.
        /// </summary>
        public void l_calib_free_2400(
            double[] etoile,
            double[] neon,
            double pixel_size,
            double lambda_first_line,
            double pos_first_line,
            ref double[,] resultat,
            ref double a4,
            ref double a3,
            ref double a2,
            ref double a1,
            ref double a0,
            ref double rms,
            ref double resolution,
            bool flag_interpol,
            ref int taille_finale, 
            ref double new_a0)
        {
            double debut_entier, reste;
            double dispertion;
            short bas, haut;
            double centre, position;
            int debut_entier1;
            debut_entier = 0;
            reste = 0;
            debut_entier1 = 0;
            if (pixel_size == 0)
            {
                pixel_size = 9;
            }
            dispertion = a1 / 2;

            double[] coefs = new double[5];
            coefs[4] = a4;
            coefs[3] = a3;
            coefs[2] = a2;
            coefs[1] = a1;
            coefs[0] = a0;

            centre = 0;

        
            position = pos_first_line;
            bas = (short)(position - 7);
            haut = (short)(position + 7);

            // The first pass returns only an integer position debut_entier1 within ±7 of the
            // guess.
            line_pos_emission(neon, bas, haut, ref debut_entier1);

            // Recentring the ±7 window on the coarse result lets the sub-pixel finder see the line
            // centred even when pos_first_line is off by up to 7 pixels.
            bas = (short)(debut_entier1 - 7);
            haut = (short)(debut_entier1 + 7);
            line_pos(neon, bas, haut, ref debut_entier, ref reste);

            centre = debut_entier;


            if (taille_finale == 0)
            {
                pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], lambda_first_line, reste, coefs[0] + 1, dispertion / 2, flag_interpol, ref new_a0);
                taille_finale = resultat.Length / 2;
            }
            else
            {
                pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], lambda_first_line, reste, coefs[0] + 1, dispertion / 2, flag_interpol, taille_finale,ref new_a0);
            }
            a4 = coefs[4];
            a3 = coefs[3];
            a2 = coefs[2];
            a1 = coefs[1];
            a0 = coefs[0];

            compute_resolution(a4, a3, a2, a1, coefs[0], 0, centre, etoile.Length, ref resolution);

        }

        /// <summary>
        /// Calibrates etoile from thirteen built-in catalogue values found as absorption features
        /// in etoile itself, with no second spectrum. It fits a degree-2 polynomial, drops the
        /// single worst-fitting point and fits again. The output length is left to pic2data3 and is
        /// not reported.
        /// </summary>
        public void l_calib_2400_tel(
            double[] etoile,
            double pixel_size,
            double pos_first_line,
            ref double[,] resultat,
            ref double a4,
            ref double a3,
            ref double a2,
            ref double a1,
            ref double a0,
            ref double rms,
            ref double resolution,
            bool flag_interpol)
        {

            int i, j;
            double debut_entier0 = 0, reste0 = 0, pos;
            int debut_2 = 0;
            int bas, haut;
            double[] absorption = new double[13];
            double[] position = new double[13];
            double dispertion;

            if (pixel_size == 0)
            {
                pixel_size = 9;
            }

            // The factor scales with pixel_size / 9. For example, pixel_size 13.5 gives 0.1157 ×
            // 1.5 = 0.17355, and the default of 9 leaves 0.1157.
            dispertion = 0.1157 * pixel_size / 9;

            int deg_fit = 2;
            double[] poids = new double[13];
            double[] coefs = new double[5];

            absorption[0] = 6574.852;
            absorption[1] = 6543.907;
            absorption[2] = 6548.622;
            absorption[3] = 6552.629;
            absorption[4] = 6572.086;
            absorption[5] = 6532.359;
            absorption[6] = 6580.785;
            absorption[7] = 6586.57;
            absorption[8] = 6599.325;
            absorption[9] = 6490.794;
            absorption[10] = 6508.605;
            absorption[11] = 6512.134;
            absorption[12] = 6523.848;


            int nb_absorptions = 13;
            j = 0;

            // Each prediction is offset from absorption[0] by the catalogue difference divided by
            // dispertion. Predictions within 7 of either end are skipped so the windows stay
            // inside etoile. For example, pos_first_line 300 and absorption[1] give 300 − 30.945 /
            // 0.1157 ≈ 32.5, which is kept, with bas 27 and haut 37.
            for (i = 0; i < nb_absorptions; i++)
            {
                pos = pos_first_line + (absorption[i] - absorption[0]) / dispertion;
                if ((pos < 7) || (pos > (etoile.Length - 7)))
                    continue;
                bas = (int)(pos - 5);
                haut = (int)(pos + 5);
                // The coarse pass works in ±5 around the prediction, and the fine pass works in ±5
                // around the coarse integer result.
                line_pos_absorption0(etoile, bas, haut, ref debut_2);
                bas = (int)(debut_2 - 5);
                haut = (int)(debut_2 + 5);
                line_pos_absorption(etoile, bas, haut, ref debut_entier0, ref reste0);
                // Kept entries are packed to the front in place; j never exceeds i. Only reste0,
                // the sub-pixel position, is stored.
                position[j] = reste0;
                absorption[j] = absorption[i];
                poids[j] = 1;
                j = j + 1;
            }

            // From here on, only the first nb_absorptions entries of position, absorption and
            // poids take part.
            nb_absorptions = j;

            MathLib math1 = new MathLib();
            coefs[4] = 0; coefs[3] = 0; coefs[2] = 0; coefs[1] = 0; coefs[0] = 0;

            math1.fitPoly(nb_absorptions, deg_fit, position, absorption, poids, coefs,ref rms);

            // Finds the point with the largest absolute residual against the degree-2 fit,
            // counting only residuals above 1e-10. If none exceeds that floor, scrap_index stays 0
            // and the first point is removed. At least one point must have been kept, or index
            // nb_absorptions − 1 is −1 and throws.
            double scrap_level, cur_value;
            int scrap_index;
            int nb = nb_absorptions;
            scrap_level = 0.0000000001;
            scrap_index = 0;
            for (i = 0; i < (nb); i++)
            {
                cur_value = (coefs[2] * (position[i] * position[i]) + coefs[1] * position[i] + coefs[0]);
                cur_value = absorption[i] - cur_value;
                if (Math.Abs(cur_value) > scrap_level)
                {
                    scrap_level = Math.Abs(cur_value);
                    scrap_index = i;
                }
            }

            // remplacer la mauvaise valeur par son double et decrementer le nombre de le nb de points
            absorption[scrap_index] = absorption[nb_absorptions - 1];
            position[scrap_index] = position[nb_absorptions - 1];
            // The last entry was copied into the rejected slot, so shrinking the count removes the
            // duplicate and leaves every other point once.
            nb_absorptions--;
            // Coefficients are cleared before the refit on the reduced set, and rms is overwritten
            // by this second fit.
            coefs[4] = 0; coefs[3] = 0; coefs[2] = 0; coefs[1] = 0; coefs[0] = 0;
            math1.fitPoly(nb_absorptions, deg_fit, position, absorption, poids, coefs,ref rms);

            double new_a0 = 0;
            // Unlike most other calls, dispertion is passed without halving. new_a0 is a local
            // here, so its result is not returned.
            pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                coefs[1], coefs[0], 0, coefs[0] + 1, dispertion, flag_interpol, ref new_a0);
            // Zero because deg_fit is 2, so only coefs[0..2] carry the fit.
            a4 = 0;
            a3 = 0;
            a2 = coefs[2];
            a1 = coefs[1];
            a0 = coefs[0];

            resolution = 0;

        }


        /// <summary>
        /// Reads a catalogue file whose first value is the polynomial degree, second the dispersion
        /// and the rest catalogue wavelengths. It locates each catalogue entry in neon, fits,
        /// resamples etoile and returns true. It returns false, after a message in the language set
        /// by Global.LANGUE, when loading fails, the degree is outside 1–4, the dispersion exceeds
        /// 500 or a predicted position falls off neon.
        /// </summary>
        public bool l_calib_file(string nom_liste,
            double[] etoile,
            double[] neon,
            double pixel_size,
            double lambda_first_line,
            double pos_first_line,
            ref double[,] resultat,
            ref double a4,
            ref double a3,
            ref double a2,
            ref double a1,
            ref double a0,
            ref double rms,
            ref double resolution,
            bool flag_interpol,
            ref double[] liste_lambda,
            ref double[] liste_position,
            ref int taille_finale)
        {
            int i;
            double debut_entier, reste;
            int val_scan = 0;


            debut_entier = 0;
            reste = 0;

            FileIO fio=new FileIO();
            double[] Liste=new double[1];
            if (!fio.ChargeListe(nom_liste, ref Liste))
                return false;

            // For example, Liste = {2, 0.5, 6506.5, 6598.9} gives degree 2, dispertion 0.5 and two
            // catalogue points. A list with fewer than two values makes the array size negative,
            // and the allocation throws.
            int nb_pts_catalogue = Liste.Length-2 ;
            double[] lambda_liste = new double[nb_pts_catalogue];
            for (i = 2; i < nb_pts_catalogue + 2; i++)
                lambda_liste[i-2] = Liste[i];

            int deg_fit = (int)Liste[0];
            double dispertion = Liste[1]; ;

            // The degree is capped at 4 because coefs holds the five terms of powers 0 to 4.
            if (deg_fit != 1 && deg_fit != 2 && deg_fit != 3 && deg_fit != 4)
            {
                if (Global.LANGUE == "FR")
                {
                    System.Windows.Forms.MessageBox.Show("Ordre du polynôme dans le fichier " + nom_liste + " incorrect (doit être compris entre 1 et 4).", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Invalid polynom order in the file " + nom_liste + " (valid values between 1 and 4).", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
            if (dispertion > 500)
            {
                if (Global.LANGUE == "FR")
                {
                    System.Windows.Forms.MessageBox.Show("Valeur de la dispersion spectrale incorrecte dans le fichier " + nom_liste + ".", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Invalid dispersion value in the file " + nom_liste + ".", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }

            double[] positions = new double[nb_pts_catalogue];
            double[] poids = new double[nb_pts_catalogue];
            double[] coefs = new double[5];


            // Both arrays are allocated before the position loop, so a false return from inside
            // the loop leaves the caller with new arrays filled only up to the failing entry and
            // zeros after it.
            liste_lambda = new double[nb_pts_catalogue];
            liste_position = new double[nb_pts_catalogue];


            double centre = 0;
            double position;
            int bas, haut;
            for (i = 0; i < nb_pts_catalogue; i++)
            {
                // For example, pos_first_line 400, lambda_first_line 6506.528, a catalogue value
                // of 6598.953 and dispertion 0.5 predict 400 + 92.425 / 0.5 = 584.85.
                position = pos_first_line + (lambda_liste[i] - lambda_first_line) / dispertion;
                // A single out-of-range entry abandons the whole calibration, so no partial fit is
                // made.
                if ((position < 3) || (position > (neon.Length - 4)))
                {
                    if (Global.LANGUE == "FR")
                    {
                        System.Windows.Forms.MessageBox.Show("La longueur d'onde " + lambda_liste[i] + " A  dans le fichier " + nom_liste + " est incorrecte.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("The wavelength " + lambda_liste[i] + " A  in the file " + nom_liste + " is not valid.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);                        
                    }
                    return false;
                }
                // The coarse window is ±10 when dispertion is below 0.08 and ±12 otherwise. The
                // sub-pixel pass that follows always uses ±6 around the coarse result.
                if (dispertion < 0.08)
                {
                    bas = (int)(position - 10); haut = (int)(position + 10);
                    line_pos_emission(neon, bas, haut, ref val_scan);
                }
                else
                {
                    bas = (int)(position - 12); haut = (int)(position + 12);
                    line_pos_emission(neon, bas, haut, ref val_scan);
                }
                bas = (int)(val_scan - 6); haut = (int)(val_scan + 6);
                line_pos(neon, bas, haut, ref debut_entier, ref reste);

                // The fit uses reste rounded to 3 decimals, while liste_position reports one less
                // than that value, also rounded.
                positions[i] = Math.Round(reste, 3);
                poids[i] = 1;
                centre = centre + debut_entier;

                liste_lambda[i] = Math.Round(lambda_liste[i], 3);
                liste_position[i] = Math.Round(reste - 1, 3);

            }
            // centre is the mean of the integer line positions and is used only by
            // compute_resolution. With an empty catalogue this is 0 / 0, which gives NaN in double
            // arithmetic.
            centre = centre / (nb_pts_catalogue);

            coefs[4] = 0; coefs[3] = 0; coefs[2] = 0; coefs[1] = 0; coefs[0] = 0;

            double new_a0 = 0;
            MathLib math1 = new MathLib();
            math1.fitPoly(nb_pts_catalogue, deg_fit, positions, lambda_liste, poids, coefs, ref rms);

            // This variant passes coefs[0] + 2 and the halved dispertion to pic2data3, under the
            // usual taille_finale sizing rule.
            if (taille_finale == 0)
            {
                pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], coefs[0], 0, coefs[0] + 2, dispertion / 2, flag_interpol, ref new_a0);
                taille_finale = resultat.Length / 2;
            }
            else
            {
                pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], coefs[0], 0, coefs[0] + 2, dispertion / 2, flag_interpol, taille_finale, ref new_a0);
            }
            a4 = coefs[4];
            a3 = coefs[3];
            a2 = coefs[2];
            a1 = coefs[1];
            a0 = coefs[0];

            compute_resolution(a4, a3, a2, a1, coefs[0], 0, centre, etoile.Length, ref resolution);
             return true;

        }
        /// <summary>
        /// Fits six built-in catalogue values found in neon with a degree-3 polynomial. Each
        /// position is predicted from lambda_first_line at pos_first_line, searched coarsely in ±35
        /// and refined in ±6.
        /// </summary>
        public void l_calib_1200(
             double[] etoile,
            double[] neon,
            double pixel_size,
            double lambda_first_line,
            double pos_first_line,
            ref double[,] resultat,
            ref double a4,
            ref double a3,
            ref double a2,
            ref double a1,
            ref double a0,
            ref double rms,
            ref double resolution,
            bool flag_interpol,
            ref double[] liste_lambda,
            ref double[] liste_position,
            ref int taille_finale)
        {

            int i,nb_raies;
            double debut_entier, reste;
            double pos;
            nb_raies = 6;
    
            double[] longeur_onde = new double[nb_raies];
            double[] position = new double[nb_raies];  //position de raie en pixels
            if (pixel_size == 0)
            {
                pixel_size = 9;
            }
            // For example, pixel_size 13.5 gives 0.346 × 1.5 = 0.519, while a zero pixel_size
            // defaults to 9 and leaves the factor at 1.
            double dispertion = 0.346 * pixel_size / 9;


            debut_entier = 0;
            reste = 0;

            int deg_fit = 3;
            double[] poids = new double[nb_raies];


            double[] coefs = new double[5];

            liste_lambda = new double[nb_raies];
            liste_position = new double[nb_raies];


            longeur_onde[0] = 6506.528;
            longeur_onde[1] = 6532.882;
            longeur_onde[2] = 6598.953;
            longeur_onde[3] = 6678.276;
            longeur_onde[4] = 6717.043;
            longeur_onde[5] = 6402.246;

            double centre = 0;
            for (i = 0; i < nb_raies; i++)
            {
                // The windows are not clipped to neon's bounds, so pos_first_line and
                // lambda_first_line must put every catalogue value at least 35 pixels inside neon.
                pos = pos_first_line + (longeur_onde[i] - lambda_first_line) / dispertion;
                int bas = (int)(pos - 35);
                int haut = (int)(pos + 35);
                int val_scan = 0;
                line_pos_emission(neon, bas, haut, ref val_scan);

                bas = (int)(val_scan - 6);
                haut = (int)(val_scan + 6);

                line_pos(neon, bas, haut, ref debut_entier, ref reste);
                position[i] = (reste);
                poids[i] = 1;
                centre = centre + debut_entier;

                liste_lambda[i] = longeur_onde[i];
                liste_position[i] = (reste);
           }
            // Mean integer position of the six lines, used only as the evaluation point for
            // compute_resolution.
            centre = centre / (nb_raies);


            coefs[4] = 0; coefs[3] = 0; coefs[2] = 0; coefs[1] = 0; coefs[0] = 0;

            double new_a0 = 0;
            MathLib math1 = new MathLib();
            // Six points against the four coefficients of a cubic. liste_lambda and liste_position
            // already hold the same pairs for the caller.
            math1.fitPoly(nb_raies, deg_fit, position, longeur_onde, poids, coefs,ref rms);

            // Uses coefs[0] + 2 and the halved dispertion, the same as l_calib_file.
            if (taille_finale == 0)
            {
                pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], coefs[0], 0, coefs[0] + 2, dispertion /2, flag_interpol, ref new_a0);
                taille_finale = resultat.Length / 2;
            }
            else
            {
                pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], coefs[0], 0, coefs[0] + 2, dispertion / 2, flag_interpol,taille_finale, ref new_a0);
            }
            a4 = coefs[4];
            a3 = coefs[3];
            a2 = coefs[2];
            a1 = coefs[1];
            a0 = coefs[0];

            compute_resolution(a4, a3, a2, a1, coefs[0], 0, centre, etoile.Length, ref resolution);

        }

        /// <summary>
        /// Works like l_calib_1200 with a seventh catalogue value and a factor of 0.344. It has no
        /// taille_finale, so each call's output length is chosen by pic2data3, and it passes
        /// dispertion unhalved.
        /// </summary>
        public void l_calib_1200_7(
            double[] etoile,
            double[] neon,
            double pixel_size,
            double lambda_first_line,
            double pos_first_line,
            ref double[,] resultat,
            ref double a4,
            ref double a3,
            ref double a2,
            ref double a1,
            ref double a0,
            ref double rms,
            ref double resolution,
            bool flag_interpol,
            ref double[] liste_lambda,
            ref double[] liste_position)
        {

            int i, nb_raies;
            double debut_entier, reste;
            nb_raies = 7;
            double pos;
            double[] longeur_onde = new double[nb_raies];
            double[] position = new double[nb_raies];  //position de raie en pixels

            if (pixel_size == 0)
            {
                pixel_size = 9;
            }
            double dispertion = 0.344 * pixel_size / 9;


            debut_entier = 0;
            reste = 0;

            int deg_fit = 3;
            double[] poids = new double[nb_raies];
            
            double[] coefs = new double[5];

            liste_lambda = new double[nb_raies];
            liste_position = new double[nb_raies];


            longeur_onde[0] = 6506.528;
            longeur_onde[1] = 6532.882;
            longeur_onde[2] = 6598.953;
            longeur_onde[3] = 6678.276;
            longeur_onde[4] = 6717.043;
            longeur_onde[5] = 6402.246;
            longeur_onde[6] = 6382.992;

            double centre = 0;
            for (i = 0; i < nb_raies; i++)
            {
                // Same prediction as l_calib_1200, and the ±35 windows are likewise not clipped,
                // so all seven values must land well inside neon.
                pos = pos_first_line + (longeur_onde[i] - lambda_first_line) / dispertion;
                int bas = (int)(pos - 35);
                int haut = (int)(pos + 35);
                int val_scan = 0;
                line_pos_emission(neon, bas, haut, ref val_scan);
                bas = (int)(val_scan - 6);
                haut = (int)(val_scan + 6);
                line_pos(neon, bas, haut, ref debut_entier, ref reste);
                position[i] = (reste);
                poids[i] = 1;
                centre = centre + debut_entier;

                liste_lambda[i] = longeur_onde[i];
                liste_position[i] = (reste);
            }
            // Mean integer position over all seven lines, used as the evaluation point for
            // compute_resolution.
            centre = centre / (nb_raies);

            coefs[4] = 0; coefs[3] = 0; coefs[2] = 0; coefs[1] = 0; coefs[0] = 0;

            double new_a0 = 0;
            MathLib math1 = new MathLib();
            math1.fitPoly(nb_raies, deg_fit, position, longeur_onde, poids, coefs,ref rms);


            // There is no size argument, so the resampled length is whatever pic2data3 produces
            // for this call.
            pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
               coefs[1], coefs[0], 0, coefs[0] + 2, dispertion, flag_interpol, ref new_a0);
            a4 = coefs[4];
            a3 = coefs[3];
            a2 = coefs[2];
            a1 = coefs[1];
            a0 = coefs[0];

            compute_resolution(a4, a3, a2, a1, coefs[0], 0, centre, etoile.Length, ref resolution);

        }

        /// <summary>
        /// Two-point variant: it fits a straight line through two built-in values, using ±55 coarse
        /// windows and the 0.1157 factor.
        /// </summary>
        public void l_calib_2400_2L(
          double[] etoile,
          double[] neon,
          double pixel_size,
          double lambda_first_line,
          double pos_first_line,
          ref double[,] resultat,
          ref double a4,
          ref double a3,
          ref double a2,
          ref double a1,
          ref double a0,
          ref double rms,
          ref double resolution,
          bool flag_interpol,
          ref double[] liste_lambda,
          ref double[] liste_position,
          ref int taille_finale)
        {


            int i, nb_raies;
            double debut_entier, reste;
            nb_raies = 2;
            double pos;
            double[] longeur_onde = new double[nb_raies];
            double[] position = new double[nb_raies];  //position de raie en pixels

            if (pixel_size == 0)
            {
                pixel_size = 9;
            }
            double dispertion = 0.1157 * pixel_size / 9;


            debut_entier = 0;
            reste = 0;

            int deg_fit = 1;
            double[] poids = new double[nb_raies];
            
            double[] coefs = new double[5];
            liste_lambda = new double[nb_raies];
            liste_position = new double[nb_raies];

            longeur_onde[0] = 6532.882;
            longeur_onde[1] = 6598.953;

            double centre = 0;
            for (i = 0; i < nb_raies; i++)
            {
                // For example, lambda_first_line 6532.882 at pos_first_line 500 puts the second
                // value at 500 + 66.071 / 0.1157 ≈ 1071.05, so bas = 1016 and haut = 1126.
                pos = pos_first_line + (longeur_onde[i] - lambda_first_line) / dispertion;
                int bas = (int)(pos - 55);
                int haut = (int)(pos + 55);
                int val_scan = 0;
                line_pos_emission(neon, bas, haut, ref val_scan);

                bas = (int)(val_scan - 6);
                haut = (int)(val_scan + 6);

                line_pos(neon, bas, haut, ref debut_entier, ref reste);
                position[i] = (reste);
                poids[i] = 1;
                centre = centre + debut_entier;

                liste_lambda[i] = longeur_onde[i];
                liste_position[i] = (reste);
            }
            centre = centre / (nb_raies);


            coefs[4] = 0; coefs[3] = 0; coefs[2] = 0; coefs[1] = 0; coefs[0] = 0;

            double new_a0 = 0;
            MathLib math1 = new MathLib();
            // The point count equals the number of coefficients for degree 1, so the line is
            // determined entirely by the two measured positions.
            math1.fitPoly(nb_raies, deg_fit, position, longeur_onde, poids, coefs,ref rms);

            // Passes coefs[0] + 1 and the halved dispertion, under the usual taille_finale rule.
            if (taille_finale == 0)
            {
                pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], coefs[0], 0, coefs[0] + 1, dispertion / 2, flag_interpol, ref new_a0);
                taille_finale = resultat.Length / 2;
            }
            else
            {
                pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], coefs[0], 0, coefs[0] + 1, dispertion / 2, flag_interpol,taille_finale, ref new_a0);
            }
            a4 = coefs[4];
            a3 = coefs[3];
            a2 = coefs[2];
            a1 = coefs[1];
            a0 = coefs[0];

            compute_resolution(a4, a3, a2, a1, coefs[0], 0, centre, etoile.Length, ref resolution);

        }

        /// <summary>
        /// Three-point variant: it uses the same ±55 search as l_calib_2400_2L with one more
        /// catalogue value and a degree-2 fit.
        /// </summary>
        public void l_calib_2400(
            double[] etoile,
            double[] neon,
            double pixel_size,
            double lambda_first_line,
            double pos_first_line,
            ref double[,] resultat,
            ref double a4,
            ref double a3,
            ref double a2,
            ref double a1,
            ref double a0,
            ref double rms,
            ref double resolution,
            bool flag_interpol,
            ref double[] liste_lambda,
            ref double[] liste_position,
            ref int taille_finale)
        {

            
            int i, nb_raies;
            double debut_entier, reste;
            nb_raies = 3;
            double pos;
            double[] longeur_onde = new double[nb_raies];
            double[] position = new double[nb_raies];  //position de raie en pixels

            if (pixel_size == 0)
            {
                pixel_size = 9;
            }
            double dispertion = 0.1157 * pixel_size / 9;


            debut_entier = 0;
            reste = 0;

            int deg_fit = 2;
            double[] poids = new double[nb_raies];


            double[] coefs = new double[5];
            liste_lambda = new double[nb_raies];
            liste_position = new double[nb_raies];

            longeur_onde[0] = 6506.528;
            longeur_onde[1] = 6532.882;
            longeur_onde[2] = 6598.953;


            double centre = 0;
            for (i = 0; i < nb_raies; i++)
            {
                pos = pos_first_line + (longeur_onde[i] - lambda_first_line) / dispertion;
                int bas = (int)(pos - 55);
                int haut = (int)(pos + 55);
                int val_scan = 0;
                line_pos_emission(neon, bas, haut, ref val_scan);

                bas = (int)(val_scan - 6);
                haut = (int)(val_scan + 6);

                line_pos(neon, bas, haut, ref debut_entier, ref reste);
                position[i] = (reste);
                poids[i] = 1;
                centre = centre + debut_entier;

                liste_lambda[i] = longeur_onde[i];
                liste_position[i] = (reste);
            }
            centre = centre / (nb_raies);


            coefs[4] = 0; coefs[3] = 0; coefs[2] = 0; coefs[1] = 0; coefs[0] = 0;

            double new_a0 = 0;
            MathLib math1 = new MathLib();
            
            // Three points against the three coefficients of a quadratic, so the count equals the
            // coefficient count.
            math1.fitPoly(nb_raies, deg_fit, position, longeur_onde, poids, coefs,ref rms);

            if (taille_finale == 0)
            {
                pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], coefs[0], 0, coefs[0] + 1, dispertion / 2, flag_interpol, ref new_a0);
                taille_finale = resultat.Length / 2;
            }
            else
            {
                pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], coefs[0], 0, coefs[0] + 1, dispertion / 2, flag_interpol,taille_finale, ref new_a0);
            }

            a4 = coefs[4];
            a3 = coefs[3];
            a2 = coefs[2];
            a1 = coefs[1];
            a0 = coefs[0];

            compute_resolution(a4, a3, a2, a1, coefs[0], 0, centre, etoile.Length, ref resolution);

        }

        /// <summary>
        /// Four-point variant: it adds a fourth catalogue value to the l_calib_2400 set and keeps
        /// the degree-2 fit, leaving one point more than there are coefficients.
        /// </summary>
        public void l_calib_2400_4(
          double[] etoile,
          double[] neon,
          double pixel_size,
          double lambda_first_line,
          double pos_first_line,
          ref double[,] resultat,
          ref double a4,
          ref double a3,
          ref double a2,
          ref double a1,
          ref double a0,
          ref double rms,
          ref double resolution,
          bool flag_interpol,
          ref double[] liste_lambda,
          ref double[] liste_position,
          ref int taille_finale)
        {


            int i, nb_raies;
            double debut_entier, reste;
            nb_raies = 4;
            double pos;
            double[] longeur_onde = new double[nb_raies];
            double[] position = new double[nb_raies];  //position de raie en pixels

            if (pixel_size == 0)
            {
                pixel_size = 9;
            }
            double dispertion = 0.1157 * pixel_size / 9;


            debut_entier = 0;
            reste = 0;

            int deg_fit = 2;
            double[] poids = new double[nb_raies];

            double[] coefs = new double[5];

            liste_lambda = new double[nb_raies];
            liste_position = new double[nb_raies];




            longeur_onde[0] = 6506.528;
            longeur_onde[1] = 6532.882;
            longeur_onde[2] = 6598.953;
            longeur_onde[3] = 6678.276;

            double centre = 0;
            for (i = 0; i < nb_raies; i++)
            {
                pos = pos_first_line + (longeur_onde[i] - lambda_first_line) / dispertion;
                int bas = (int)(pos - 55);
                int haut = (int)(pos + 55);
                int val_scan = 0;
                line_pos_emission(neon, bas, haut, ref val_scan);

                bas = (int)(val_scan - 6);
                haut = (int)(val_scan + 6);

                line_pos(neon, bas, haut, ref debut_entier, ref reste);
                position[i] = (reste);
                poids[i] = 1;
                centre = centre + debut_entier;
                liste_lambda[i] = longeur_onde[i];
                liste_position[i] = (reste);
            }
            centre = centre / (nb_raies);


            coefs[4] = 0; coefs[3] = 0; coefs[2] = 0; coefs[1] = 0; coefs[0] = 0;

            double new_a0 = 0;
            MathLib math1 = new MathLib();
            // rms comes from this four-point quadratic fit and is returned unchanged.
            math1.fitPoly(nb_raies, deg_fit, position, longeur_onde, poids, coefs,ref rms);

            if (taille_finale == 0)
            {
                pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], coefs[0], 0, coefs[0] + 1, dispertion / 2, flag_interpol, ref new_a0);
                taille_finale = resultat.Length / 2;
            }
            else
            {
                pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                    coefs[1], coefs[0], 0, coefs[0] + 1, dispertion / 2, flag_interpol, taille_finale, ref new_a0);
            }

            a4 = coefs[4];
            a3 = coefs[3];
            a2 = coefs[2];
            a1 = coefs[1];
            a0 = coefs[0];

            compute_resolution(a4, a3, a2, a1, coefs[0], 0, centre, etoile.Length, ref resolution);

        }
        /// <summary>
        /// Fits ten built-in catalogue values found in neon with a cubic. pos_first_line must be
        /// the position of longeur_onde[0], since predictions are measured from that entry rather
        /// than from a caller-supplied wavelength. It returns no line lists and no output length,
        /// and passes dispertion unhalved.
        /// </summary>
        public void l_calib_600(
            double[] etoile,
            double[] neon,
            double pixel_size,
            double pos_first_line,
            ref double[,] resultat,
            ref double a4,
            ref double a3,
            ref double a2,
            ref double a1,
            ref double a0,
            ref double rms,
            ref double resolution,
            bool flag_interpol)
        {

            int i, nb_raies;
            double debut_entier, reste;
            nb_raies = 10;
            double pos;

            double[] longeur_onde = new double[nb_raies];
            double[] position = new double[nb_raies];  //position de raie en pixels
            if (pixel_size == 0)
            {
                pixel_size = 9;
            }
            double dispertion = 0.7301 * pixel_size / 9;


            debut_entier = 0;
            reste = 0;

            int deg_fit = 3;
            double[] poids = new double[nb_raies];


            double[] coefs = new double[5];

            longeur_onde[0] = 5852.49;
            longeur_onde[1] = 5944.83;
            longeur_onde[2] = 6096.16;
            longeur_onde[3] = 6143.06;
            longeur_onde[4] = 6217.28;
            longeur_onde[5] = 6266.49;
            longeur_onde[6] = 6506.53;
            longeur_onde[7] = 6598.95;
            longeur_onde[8] = 6678.28;
            longeur_onde[9] = 6717.04;

            double centre = 0;
            for (i = 0; i < nb_raies; i++)
            {
                // For example, pos_first_line 100 and dispertion 0.7301 put the second value at
                // 100 + 92.34 / 0.7301 ≈ 226.47, so the coarse window runs from 191 to 261.
                pos = pos_first_line + (longeur_onde[i] - longeur_onde[0]) / dispertion;
                int bas = (int)(pos - 35);
                int haut = (int)(pos + 35);
                int val_scan = 0;
                line_pos_emission(neon, bas, haut, ref val_scan);

                bas = (int)(val_scan - 6);
                haut = (int)(val_scan + 6);

                line_pos(neon, bas, haut, ref debut_entier, ref reste);
                position[i] = (reste);
                poids[i] = 1;
                centre = centre + debut_entier;
               
           }
            // Mean integer position of the ten lines, used only by compute_resolution.
            centre = centre / (nb_raies);


            coefs[4] = 0; coefs[3] = 0; coefs[2] = 0; coefs[1] = 0; coefs[0] = 0;

            double new_a0 = 0;
           MathLib math1 = new MathLib();
            math1.fitPoly(nb_raies, deg_fit, position, longeur_onde, poids, coefs,ref rms);



            // The step argument is the full dispertion, and new_a0 is local, so the value
            // pic2data3 writes to it is not returned.
            pic2data3(etoile, ref resultat, coefs[4], coefs[3], coefs[2],
                coefs[1], coefs[0], 0, coefs[0] + 1, dispertion, flag_interpol, ref new_a0);
            a4 = coefs[4];
            a3 = coefs[3];
            a2 = coefs[2];
            a1 = coefs[1];
            a0 = coefs[0];
            compute_resolution(a4, a3, a2, a1, coefs[0], 0, centre, etoile.Length, ref resolution);

        }
    }
}
