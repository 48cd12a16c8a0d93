/*
 * Derives a pixel-to-wavelength dispersion polynomial for a spectrum from spectral lines at known
 * wavelengths. Each method starts from a built-in table of wavelengths and approximate pixels,
 * scaled for the pixel size. It fits that table to predict where each line should fall, then
 * shifts the prediction so a reference line lands at the measured pos_line_ref. Around each
 * prediction it finds the line with a coarse locator and refines it with a second one, then fits
 * pixel to wavelength twice: linearly, and at the requested order. Results go to the TextBox and
 * to path + "@dispersion.dat", which holds the fitted wavelength per pixel step and its departure
 * from the linear fit; the methods differ in line lists, spectra searched and window sizes.
 */
using System;
using System.Windows.Forms;


namespace dalsavan
{
    internal partial class Processing
    {            
        // calibrate with UV and Visible  stars lines
        public void l_compute_polyA_neon_ALPY(double[] etoile, double[] neon, double pixel_size, double pos_line_ref, 
            ref double a4, ref double a3, ref double a2, ref double a1, ref double a0, ref double rms,  int ordre_final, 
            ref double[] liste_lambda, ref double[] liste_position,
            string path, ref int nb, bool flag_uv, double RV, TextBox txtOut)
        {
            // Calibrates from star absorption lines found in etoile plus neon emission lines found
            // in neon, both indexed by the same pixel positions. On return liste_lambda and
            // liste_position hold nb matched pairs, star lines first and then neon lines. a4..a0
            // hold the ordre_final pixel-to-wavelength coefficients, and rms is the value left by
            // that final fit. f_resolution is filled by the refining calls but only f_pos is read
            // afterwards.
            double f_pos = 0;
            double f_resolution =0;

            int i_l, i_r;           
            int position = 0;

// UV + Visible + Neon          
            int NTAB_Etoile = 13;
            // The working arrays are sized for thirteen entries, the length of either later line
            // list; the seed table uses only the first eleven. liste_lambda and liste_position are
            // replaced by new arrays, so whatever the caller passed in is discarded.
            double[] TabLambda_Etoile = new double[NTAB_Etoile];
            double[] TabPos_Etoile = new double[NTAB_Etoile];
            liste_lambda = new double[NTAB_Etoile];
            liste_position = new double[NTAB_Etoile];

            // Every weight in ErrEtoileStandard is set to 1, so all fits here are unweighted. The
            // polynomial evaluations below read only coefficient slots 0 to 4, degree 0 to 4.
            int OrdreEtoileStandard = 4;
            double[] ErrEtoileStandard = new double[NTAB_Etoile];
            double[] CoefficientsEtoileStandard = new double[5];
            MathLib me = new MathLib();
           
// UV + Visible         
            // nombre de raies de l'etoile
            int nb_etoile = 11;

            // Seed pixel positions are tabulated for a 9.08 pixel size and rescaled by 9.08 /
            // pixel_size. For example pixel_size 4.54 gives sampling 2, so the first entry moves
            // from 314.27 to 628.54.
            double sampling = 9.08 / pixel_size;
            TabLambda_Etoile[0] = 3770.63;
            TabPos_Etoile[0] = 314.27 * sampling;
            ErrEtoileStandard[0] = 1;
            TabLambda_Etoile[1] = 3797.30;
            TabPos_Etoile[1] = 319.9 * sampling;
            ErrEtoileStandard[1] = 1;
            TabLambda_Etoile[2] = 3835.39;
            TabPos_Etoile[2] = 327.4 * sampling;
            ErrEtoileStandard[2] = 1;
            TabLambda_Etoile[3] = 3889.05;
            TabPos_Etoile[3] = 338.32 * sampling;
            ErrEtoileStandard[3] = 1;
            TabLambda_Etoile[4] = 3970.08;
            TabPos_Etoile[4] = 354.72 * sampling;
            ErrEtoileStandard[4] = 1;
            TabLambda_Etoile[5] = 4101.75;
            TabPos_Etoile[5] = 381.08 * sampling;
            ErrEtoileStandard[5] = 1;
            TabLambda_Etoile[6] = 4340.48;
            TabPos_Etoile[6] = 428.79 * sampling;
            ErrEtoileStandard[6] = 1;
            TabLambda_Etoile[7] = 4861.34;
            TabPos_Etoile[7] = 532.26 * sampling;
            ErrEtoileStandard[7] = 1;
            TabLambda_Etoile[8] = 6562.85;
            TabPos_Etoile[8] = 876.20 * sampling;
            ErrEtoileStandard[8] = 1;

            TabLambda_Etoile[9] = 6869;
            TabPos_Etoile[9] = 940.45 * sampling;
            ErrEtoileStandard[9] = 1;
            TabLambda_Etoile[10] = 7605.0;
            TabPos_Etoile[10] = 1097.63 * sampling;
            ErrEtoileStandard[10] = 1;

            CoefficientsEtoileStandard[4] = 0;
            CoefficientsEtoileStandard[3] = 0;
            CoefficientsEtoileStandard[2] = 0;
            CoefficientsEtoileStandard[1] = 0;
            CoefficientsEtoileStandard[0] = 0;

            // Fits pixel position as an order-4 polynomial in wavelength over the first eleven
            // seed pairs. The loops below evaluate these coefficients with wavelength as the
            // variable to predict where each line should fall. The rms written here is overwritten
            // by the later fits.
            me.fitPoly(nb_etoile, OrdreEtoileStandard, TabLambda_Etoile, TabPos_Etoile, ErrEtoileStandard, CoefficientsEtoileStandard, ref rms);

            // recalibration
            const double RRV = 299792.458; // km.s-1
            // etoile_calibration is how many leading entries of the new list are star lines
            // searched in etoile; the remaining entries are neon lines searched in neon. The
            // wavelength table is overwritten in place, but the seed coefficients already hold all
            // the search needs.
            int etoile_calibration = 6;
            if (flag_uv)
            {
               // tableaux etoiles avec uv
                NTAB_Etoile = 13;
                // With flag_uv, six star lines are searched and entries 6 to 12 are neon
                // wavelengths.
                etoile_calibration = 6;

                // doppler correction on visible
                TabLambda_Etoile[0] = 3835.39*(1 + RV / RRV);
                TabLambda_Etoile[1] = 3889.05*(1 + RV / RRV);
                TabLambda_Etoile[2] = 3970.08*(1 + RV / RRV);
                TabLambda_Etoile[3] = 4101.75*(1 + RV / RRV);
                TabLambda_Etoile[4] = 4340.48*(1 + RV / RRV);
                TabLambda_Etoile[5] = 4861.34*(1 + RV / RRV);
                // fixed uv lines
                TabLambda_Etoile[6] = 5852.49;
                TabLambda_Etoile[7] = 5944.83;
                TabLambda_Etoile[8] = 6266.49;
                TabLambda_Etoile[9] = 6506.53;
                TabLambda_Etoile[10] = 7147.04;
                TabLambda_Etoile[11] = 7383.95;
                TabLambda_Etoile[12] = 7723.76;
            }
            else
            {
                NTAB_Etoile = 13;
                // Without flag_uv only five star lines are searched, and an extra neon wavelength
                // fills index 6, so all thirteen slots are still set.
                etoile_calibration =5;

                TabLambda_Etoile[0] = 3889.05*(1 + RV / RRV);
                TabLambda_Etoile[1] = 3970.08*(1 + RV / RRV);
                TabLambda_Etoile[2] = 4101.75*(1 + RV / RRV);
                TabLambda_Etoile[3] = 4340.48*(1 + RV / RRV);
                TabLambda_Etoile[4] = 4861.34*(1 + RV / RRV);
                // fixed uv lines
                TabLambda_Etoile[5] = 5852.49;
                TabLambda_Etoile[6] = 5764.42;
                TabLambda_Etoile[7] = 5944.83;
                TabLambda_Etoile[8] = 6266.49;
                TabLambda_Etoile[9] = 6506.53;
                TabLambda_Etoile[10] = 7147.04;
                TabLambda_Etoile[11] = 7383.95;
                TabLambda_Etoile[12] = 7723.76;
            }
            
            // Predictions are shifted so that the seed pixel pos_line_hbeta (876.2 scaled, the
            // seed pixel of the 6562.85 entry) coincides with the measured pos_line_ref. For
            // example, with sampling 1 and pos_line_ref 880, every prediction moves by 3.8 pixels,
            // plus the extra 1 added in each loop.
            double pos_line_visible = pos_line_ref; 
            double pos_line_hbeta = 876.2 * sampling;

            // The table printed under this header lists, for each located line, the window edges
            // relative to the found position and that position minus one.
            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Zone de recherche des raies  \r\n";
            else
                txtOut.Text = txtOut.Text + "Lines search zone  \r\n";

            // nb counts every star line visited, including those skipped near the left edge, while
            // nbl counts only lines measured and stored. After the loop nb is reset to nbl. hbeta2
            // keeps the last refinement half-width for the log and stays 0 if no star line is
            // accepted.
            nb = 0;
            int nbl = 0;
            int hbeta2 = 0;

            for (int j = 0; j < etoile_calibration; j++)
            {
                // Predicted pixel of star line j from the order-4 seed polynomial in wavelength.
                double xx = CoefficientsEtoileStandard[4] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[3] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[2] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[1] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[0];
                xx = xx + pos_line_visible - pos_line_hbeta + 1; // 1 est necessaire
                double Dist =0;

                // The search scale Dist depends on pixel size: 2 below 6, 1.78 from 6 up to 8, and
                // 1.2 otherwise.
                if (pixel_size < 6)  Dist = 2;
                else if (pixel_size >= 6 && pixel_size < 8) Dist = 1.78;
                else Dist = 1.2;
                                
                // Lines predicted within Dist*10 pixels of the start of the spectrum (20, 17.8 or
                // 12 pixels) are skipped. nb still advances so it stays equal to j, but nothing is
                // stored.
                if (xx < Dist*10)
                {
                    nb++;
                }
                else
                {
                    // The coarse window is centred on the rounded prediction with half-width
                    // (int)(Dist*3.5): 7 pixels for Dist 2, 6 for 1.78 and 4 for 1.2. For example,
                    // xx 500.4 with Dist 2 gives i_l 493 and i_r 507.
                    i_l = (int)Math.Round(xx);

                    int aa_line = (int)(Dist * 3.5);

                    i_l = i_l - aa_line;
                    i_r = i_l + 2* aa_line;
                 
                    // calcule la position exacte de l'absorption
                    line_pos_absorption0(etoile, i_l, i_r, ref position);

                    // The log row shows the window edges relative to the integer position found by
                    // line_pos_absorption0, and that position minus one, the same shift later
                    // applied to liste_position.
                    int nfl = i_l - position;
                    int nfr = i_r - position;
                    int center = position - 1;
                    txtOut.Text = txtOut.Text + "|  " + nfl.ToString() + "  |  " + center.ToString() + "  |  " + nfr.ToString() + "  |\r\n";



                    // The refinement window is recentred on the coarse position with half-width
                    // (int)(Dist*4.2): 8 pixels for Dist 2, 7 for 1.78 and 5 for 1.2. It is
                    // therefore slightly wider than the search window.
                    aa_line = (int)(Dist * 4.2);

                    i_l = position - aa_line;
                    i_r = position + aa_line;

                    line_pos_absorption(etoile, i_l, i_r, ref f_resolution, ref f_pos);

                    // Measured positions are packed at nbl, so skipped lines leave no gaps.
                    // Because nb still equals j here, TabLambda_Etoile[nb] is the current line's
                    // wavelength. TabPos_Etoile keeps f_pos for fitting, while liste_position
                    // reports f_pos minus 1.
                    TabPos_Etoile[nbl] = f_pos;
                    ErrEtoileStandard[nbl] = 1;

                    liste_lambda[nbl] = TabLambda_Etoile[nb];
                    liste_position[nbl] = f_pos - 1;

                    nb++;
                    nbl++;
                    // taille demi fenetre apres
                    hbeta2 = aa_line;
                }
             }
             // From here nb is the count of stored star pairs and serves as the write index for
             // neon lines.
             nb = nbl;
            // autres raies du neon
            for (int j = etoile_calibration; j < NTAB_Etoile; j++)
            {
                // Neon lines use the same shifted seed prediction, with Dist 2.5, or 1.5 when
                // pixel_size exceeds 8.
                double xx = CoefficientsEtoileStandard[4] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[3] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[2] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[1] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[0];
                xx = xx + pos_line_visible - pos_line_hbeta + 1; // 1 est necessaire
                double Dist = 2.5;
                if (pixel_size > 8) Dist = 1.5;
                // The loop stops at the first neon line predicted within Dist*7 pixels (17.5 or
                // 10.5) of the end of the neon array. Any entries after it are not tried.
                if (xx > neon.Length - Dist*7) break;

                int aa_line;
                // j indexes the combined list, so entries below index 11 search ±(int)(Dist*4),
                // which is 10 or 6 pixels. The last two entries, 11 and 12, search ±(int)(Dist*5),
                // which is 12 or 7 pixels.
                if (j < 11)
                {
                    i_l = (int)Math.Round(xx);
                    aa_line = (int)(Dist * 4);

                    i_l = i_l - aa_line;
                    i_r = i_l + 2*aa_line;

                    line_pos_emission(neon, i_l, i_r, ref position);
                }
                else
                {
                    i_l = (int)Math.Round(xx);

                    aa_line = (int)(Dist * 5);

                    i_l = i_l - aa_line;
                    i_r = i_l + 2*aa_line;
                    line_pos_emission(neon, i_l, i_r, ref position);
                }


                // The log row uses the same format as for star lines: edges relative to the found
                // peak, and the peak minus one.
                int nfl = i_l - position;
                int nfr = i_r - position;
                int center = position - 1;
                txtOut.Text = txtOut.Text + "|  " + nfl.ToString() + "  |  " + center.ToString() + "  |  " + nfr.ToString() + "  |\r\n";

                // The refinement half-width (int)(Dist*4.2) is 10 pixels for Dist 2.5 and 6 for
                // Dist 1.5. hbeta2 is not updated here, so the logged fit width reflects star
                // lines only.
                aa_line = (int)(Dist * 4.2);

                i_l = position - aa_line;
                i_r = position + aa_line;

                line_pos(neon, i_l, i_r, ref f_resolution, ref f_pos);

                // Neon results follow the star results. The star loop covers indices below
                // etoile_calibration and this loop the rest up to 13, so the stored count never
                // exceeds the thirteen array slots.
                TabPos_Etoile[nb] = f_pos;
                ErrEtoileStandard[nb] = 1;

                liste_lambda[nb] = TabLambda_Etoile[j];
                liste_position[nb] = f_pos -1;

                nb++;
            }

            // lineaire pour le Min
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Ajustement gaussien sur : +/-" + hbeta2.ToString() + " pixels  \r\n";
            else
                txtOut.Text = txtOut.Text + "Gaussian fit on : +/-" + hbeta2.ToString() + " pixels  \r\n";

            // A linear pixel-to-wavelength fit over the nb measured pairs is kept as min_a*. It is
            // used only for the second column of the output file.
            OrdreEtoileStandard = 1;
            CoefficientsEtoileStandard[4] = CoefficientsEtoileStandard[3] = CoefficientsEtoileStandard[2] = CoefficientsEtoileStandard[1] = CoefficientsEtoileStandard[0] = 0;
            // Measured positions are now the variable and wavelengths the fitted values, the
            // reverse of the seed fit, so the coefficients convert pixel to wavelength.
            me.fitPoly(nb, OrdreEtoileStandard, TabPos_Etoile, liste_lambda, ErrEtoileStandard, CoefficientsEtoileStandard, ref rms);

            double min_a4 = CoefficientsEtoileStandard[4];
            double min_a3 = CoefficientsEtoileStandard[3];
            double min_a2 = CoefficientsEtoileStandard[2];
            double min_a1 = CoefficientsEtoileStandard[1];
            double min_a0 = CoefficientsEtoileStandard[0];

            // fit demande
            OrdreEtoileStandard = ordre_final;
            CoefficientsEtoileStandard[4] = CoefficientsEtoileStandard[3] = CoefficientsEtoileStandard[2] = CoefficientsEtoileStandard[1] = CoefficientsEtoileStandard[0] = 0;
            // This requested-order fit gives the returned coefficients, and rms is the value this
            // last call leaves; the log reports it in angstroms.
            me.fitPoly(nb, OrdreEtoileStandard, TabPos_Etoile, liste_lambda, ErrEtoileStandard, CoefficientsEtoileStandard, ref rms);

            a4 = CoefficientsEtoileStandard[4];
            a3 = CoefficientsEtoileStandard[3];
            a2 = CoefficientsEtoileStandard[2];
            a1 = CoefficientsEtoileStandard[1];
            a0 = CoefficientsEtoileStandard[0];

            // From here NTAB_Etoile limits the residual listing and the file range to the stored
            // pairs.
            NTAB_Etoile = nb;

            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Loi de dispersion inverse  \r\n";

            }
            else
                txtOut.Text = txtOut.Text + "Reciprocical inverse dispersion equation  \r\n";
            txtOut.Text = txtOut.Text + "Coefficient a4 : " + a4.ToString("0.000000E00") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a3 : " + a3.ToString("0.000000E00") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a2 : " + a2.ToString("0.000000E00") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a1 : " + a1.ToString("0.00000") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a0 : " + a0.ToString("0.000") + "\r\n";

            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";

            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Ecart d'ajustement en longueur d'onde\r\n";
            }
            else
                txtOut.Text = txtOut.Text + "Fitting deviation (wavelength)\r\n";
                
            for (int j = 0; j < NTAB_Etoile; j++)
            {
                // The final polynomial is evaluated at each measured position. dlambda is
                // catalogue wavelength minus fitted wavelength, so a positive value means the fit
                // falls short. x is printed minus one, like liste_position.
                double xx = CoefficientsEtoileStandard[4] * TabPos_Etoile[j] * TabPos_Etoile[j] * TabPos_Etoile[j] * TabPos_Etoile[j] + CoefficientsEtoileStandard[3] * TabPos_Etoile[j] * TabPos_Etoile[j] * TabPos_Etoile[j] + CoefficientsEtoileStandard[2] * TabPos_Etoile[j] * TabPos_Etoile[j] + CoefficientsEtoileStandard[1] * TabPos_Etoile[j] + CoefficientsEtoileStandard[0];
                int num = j + 1;
                double diff3 = liste_lambda[j] - xx;
                double x_p = TabPos_Etoile[j] - 1;

                txtOut.Text = txtOut.Text + "point #" + num.ToString() + "  x = " + x_p.ToString("0.000") + "  lambda = " + xx.ToString("0.000") + "  dlambda = " + diff3.ToString("0.000") + "\r\n";
            }
            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (en angstroms)\r\n";
            else
                txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (in angstroms)\r\n";

            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";

            // Moving the caret to the end keeps the newest lines in view, and Application.DoEvents
            // lets the box repaint before the file is written.
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();


            // ecriture dans le fichier
            FileIO FichierIO1 = new FileIO();
            // No separator is inserted between path and "@dispersion.dat", so path must supply any
            // directory separator.
            string fich1 = path + "@dispersion.dat";

            // 1 point par pixel
            int leng = 0;
            // This first pass counts samples: k starts at the first stored position and steps by
            // one pixel while below the last. For example, 100.3 and 105.0 give k = 100.3 to
            // 104.3, five samples. With nb zero the index is -1 and throws
            // IndexOutOfRangeException. If the last position does not exceed the first, the table
            // is empty.
            for (double k = TabPos_Etoile[0]; k < TabPos_Etoile[NTAB_Etoile - 1]; k++)
            {
                leng++;
            }
            // Row 0 holds the final-fit wavelength at each sample. Row 1 holds its difference from
            // the linear fit, the non-linear part of the dispersion at that pixel.
            double[,] inex = new double[2, leng];
            leng = 0;
            for (double k = TabPos_Etoile[0]; k < TabPos_Etoile[NTAB_Etoile - 1]; k++)
            {
                double xx = min_a4 * k * k * k * k + min_a3 * k * k * k + min_a2 * k * k + min_a1 * k + min_a0;
                double yy = a4 * k * k * k * k + a3 * k * k * k + a2 * k * k + a1 * k + a0;
                double ee = yy - xx;
                inex[0, leng] = yy; inex[1, leng] = ee;
                leng++;
            }
            // Writes the 2 by leng table.
            FichierIO1.SauveSpectre(fich1, inex);

        }

        // calibrate with visible neon lines
        public void l_compute_poly_neon(double[] neon, double pixel_size, double pos_line_ref, 
            ref double a4, ref double a3, ref double a2, ref double a1, ref double a0, ref double rms, int ordre_final,  
            ref double[] liste_lambda, ref double[] liste_position,
            string path,  ref int nb, TextBox txtOut)
        {
            // Calibrates from neon emission lines alone. A seed table predicts where each of ten
            // neon wavelengths falls in neon, and each is located and refined before the pairs are
            // fitted. On return liste_lambda and liste_position hold nb pairs, a4..a0 the
            // ordre_final pixel-to-wavelength coefficients, and rms the last fit's value.
            double f_pos = 0;
            double f_resolution=0;

            int i_l, i_r;           // bornes pour  raies 
            int position = 0;

            // Neon visible
            int NTAB_Etoile=13;
            // The arrays hold 13 slots although the seed uses 7 and the neon list 10. liste_lambda
            // and liste_position are replaced by new arrays, and only their first nb slots are
            // filled.
            double[] TabLambda_Etoile = new double[NTAB_Etoile];
            double[] TabPos_Etoile = new double[NTAB_Etoile];
            liste_lambda = new double[NTAB_Etoile];
            liste_position = new double[NTAB_Etoile];


            // The seed fit is of order 2, with all weights 1.
            int OrdreEtoileStandard = 2;
            double[] ErrEtoileStandard = new double[NTAB_Etoile];
            double[] CoefficientsEtoileStandard = new double[5];
            MathLib me = new MathLib();
            int nb_etoile = 7;

            // Neon visible             
            double sampling = 6.45 / pixel_size;
            // Seed pixels are tabulated for a 6.45 pixel size and rescaled by 6.45 / pixel_size.
            // pixel_size 6.45 leaves them as listed; 12.9 halves them.
            TabLambda_Etoile[0] = 3889.05;
            TabPos_Etoile[0] = 29 * sampling;
            ErrEtoileStandard[0] = 1;
            TabLambda_Etoile[1] = 3970.08;
            TabPos_Etoile[1] = 60 * sampling;
            ErrEtoileStandard[1] = 1;
            TabLambda_Etoile[2] = 4101.75;
            TabPos_Etoile[2] = 112.5 * sampling;
            ErrEtoileStandard[2] = 1;
            TabLambda_Etoile[3] = 4340.48;
            TabPos_Etoile[3] = 206 * sampling;
            ErrEtoileStandard[3] = 1;
            TabLambda_Etoile[4] = 4861.34;
            TabPos_Etoile[4] = 409.5 * sampling;
            ErrEtoileStandard[4] = 1;
            TabLambda_Etoile[5] = 6562.81;
            TabPos_Etoile[5] = 1070.5 * sampling;
            ErrEtoileStandard[5] = 1;
            TabLambda_Etoile[6] = 6868;
            TabPos_Etoile[6] = 1189.5 * sampling;
            ErrEtoileStandard[6] = 1;

            // fit par defaut ordre 2
            CoefficientsEtoileStandard[4] = 0;
            CoefficientsEtoileStandard[3] = 0;
            CoefficientsEtoileStandard[2] = 0;
            CoefficientsEtoileStandard[1] = 0;
            CoefficientsEtoileStandard[0] = 0;


            // Fits pixel as a quadratic in wavelength over the seven seed pairs. Only the
            // coefficients are carried into the search below.
            me.fitPoly(nb_etoile, OrdreEtoileStandard, TabLambda_Etoile, TabPos_Etoile, ErrEtoileStandard, CoefficientsEtoileStandard, ref rms);
      

            // redefine tableaux
            NTAB_Etoile = 10;
            TabLambda_Etoile[0] = 4042.89;
            TabLambda_Etoile[1] = 4259.36;

            TabLambda_Etoile[2] = 5113.67;
            TabLambda_Etoile[3] = 5400.56;
            TabLambda_Etoile[4] = 5944.83;
            TabLambda_Etoile[5] = 6030;
            TabLambda_Etoile[6] = 6217.28;
            TabLambda_Etoile[7] = 6598.95;
            TabLambda_Etoile[8] = 6929.47;
            TabLambda_Etoile[9] = 7173.94;

            double pos_line_visible = pos_line_ref;
            // Predictions are shifted so that 831.8 scaled by sampling coincides with the measured
            // pos_line_ref; the same pixel offset applies to every neon line.
            double pos_line_hbeta = 831.8 * sampling;
            // nb is the write index, and after the loop it is the count of stored pairs.
            nb = 0;

            for (int j = 0; j < NTAB_Etoile; j++)
            {
                double xx = CoefficientsEtoileStandard[4] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[3] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[2] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[1] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[0];
                xx = xx + pos_line_visible - pos_line_hbeta + 1; // 1 est necessaire

                // Dist is 2, or 1 for pixel sizes above 8. The loop ends at the first line
                // predicted within Dist*6 pixels (12 or 6) of the end of neon, leaving later
                // entries untried.
                double Dist = 2;
                if (pixel_size > 8) Dist = 1;
                if (xx > neon.Length - Dist*6) break;

                // debut fit pos test continu
                i_l = (int)(xx - Dist*4);
                // The search window is xx ± Dist*4, truncated toward zero rather than rounded. For
                // example, xx 300.7 with Dist 2 gives i_l 292 and i_r 308.
                i_r = (int)(xx + Dist*4);

                // calcule la position exacte de l'emission
                line_pos_emission(neon, i_l, i_r, ref position);

                // cadre de plus ou moins 3 pixels
                i_l = (int)(position - Dist*3);
                // The refinement window is ±Dist*3 around the coarse peak: 6 pixels for Dist 2, 3
                // for Dist 1.
                i_r = (int)(position + Dist*3);


                // calcule la position exacte
                line_pos(neon, i_l, i_r, ref f_resolution, ref f_pos);

                // Every line reached before the break is stored, so nb equals the number of
                // entries tried. The fit uses f_pos, while liste_position carries f_pos minus 1.
                TabPos_Etoile[nb] = f_pos;
                ErrEtoileStandard[nb] = 1;

                liste_lambda[nb] = TabLambda_Etoile[j];
                liste_position[nb] = f_pos -1;

                nb++;
            }

            // A linear fit with measured position as the variable, kept as min_a* for the file's
            // second column.
            OrdreEtoileStandard = 1;
            CoefficientsEtoileStandard[4] = CoefficientsEtoileStandard[3] = CoefficientsEtoileStandard[2] = CoefficientsEtoileStandard[1] = CoefficientsEtoileStandard[0] = 0;

            me.fitPoly(nb, OrdreEtoileStandard, TabPos_Etoile, liste_lambda, ErrEtoileStandard, CoefficientsEtoileStandard, ref rms);

            double min_a4 = CoefficientsEtoileStandard[4];
            double min_a3 = CoefficientsEtoileStandard[3];
            double min_a2 = CoefficientsEtoileStandard[2];
            double min_a1 = CoefficientsEtoileStandard[1];
            double min_a0 = CoefficientsEtoileStandard[0];

            // fit demande
            OrdreEtoileStandard = ordre_final;
            CoefficientsEtoileStandard[4] = CoefficientsEtoileStandard[3] = CoefficientsEtoileStandard[2] = CoefficientsEtoileStandard[1] = CoefficientsEtoileStandard[0] = 0;

            // The requested-order fit supplies the returned a4..a0 and the final rms.
            me.fitPoly(nb, OrdreEtoileStandard, TabPos_Etoile, liste_lambda, ErrEtoileStandard, CoefficientsEtoileStandard, ref rms);

            a4 = CoefficientsEtoileStandard[4];
            a3 = CoefficientsEtoileStandard[3];
            a2 = CoefficientsEtoileStandard[2];
            a1 = CoefficientsEtoileStandard[1];
            a0 = CoefficientsEtoileStandard[0];


            // From here the residual listing and the file range cover only the stored pairs.
            NTAB_Etoile = nb;

            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Equation de dispersion inverse  \r\n";
            else
                txtOut.Text = txtOut.Text + "Inverse dispersion equation  \r\n";

            txtOut.Text = txtOut.Text + "Coefficient a4 : " + a4.ToString("0.000000E00") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a3 : " + a3.ToString("0.000000E00") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a2 : " + a2.ToString("0.000000E00") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a1 : " + a1.ToString("0.00000") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a0 : " + a0.ToString("0.000") + "\r\n";

            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (en angstroms)\r\n";
            else
                txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (in angstroms)\r\n";

            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";

            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Ecart d'ajustement en longueur d'onde\r\n";
            }
            else
                txtOut.Text = txtOut.Text + "Wavelength fit deviation\r\n";

            // dlambda is catalogue wavelength minus the final fit at the measured position; x is
            // printed minus one.
            for (int j = 0; j < NTAB_Etoile; j++)
            {
                double xx = CoefficientsEtoileStandard[4] * TabPos_Etoile[j] * TabPos_Etoile[j] * TabPos_Etoile[j] * TabPos_Etoile[j] + CoefficientsEtoileStandard[3] * TabPos_Etoile[j] * TabPos_Etoile[j] * TabPos_Etoile[j] + CoefficientsEtoileStandard[2] * TabPos_Etoile[j] * TabPos_Etoile[j] + CoefficientsEtoileStandard[1] * TabPos_Etoile[j] + CoefficientsEtoileStandard[0];
                int num = j + 1;
                double diff3 = liste_lambda[j] - xx;
                double x_p = TabPos_Etoile[j] - 1;

                txtOut.Text = txtOut.Text + "point #" + num.ToString() + "  x = " + x_p.ToString("0.000") + "  lambda = " + xx.ToString("0.000") + "  dlambda = " + diff3.ToString("0.000") + "\r\n";
            }


            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";

            // Scrolls to the newest output and lets the box repaint before the file is written.
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            // ecriture dans le fichier
            FileIO FichierIO1 = new FileIO();
            // Uses the same file name under path as the other methods here.
            string fich1 = path + "@dispersion.dat";

            // 1 point par pixel
            int leng = 0;
            // Counts one-pixel steps from the first to the last stored position. With nb zero the
            // index is -1 and throws IndexOutOfRangeException.
            for (double k = TabPos_Etoile[0]; k < TabPos_Etoile[NTAB_Etoile - 1]; k++)
            {
                leng++;
            }
            // Row 0 holds the final-fit wavelength and row 1 its difference from the linear fit.
            double[,] inex = new double[2, leng];
            leng = 0;
            for (double k = TabPos_Etoile[0]; k < TabPos_Etoile[NTAB_Etoile - 1]; k++)
            {
                double xx = min_a4 * k * k * k * k + min_a3 * k * k * k + min_a2 * k * k + min_a1 * k + min_a0;
                double yy = a4 * k * k * k * k + a3 * k * k * k + a2 * k * k + a1 * k + a0;
                double ee = yy - xx;
                inex[0, leng] = yy; inex[1, leng] = ee;
                leng++;
            }
            FichierIO1.SauveSpectre(fich1, inex);

        }

        /// <summary>
        /// Calibrates from nine absorption lines located in etoile alone, and clears txtOut first.
        /// Every line is searched and stored; nothing here checks the windows against the length of
        /// etoile. liste_lambda and liste_position are replaced and filled at all nine indices.
        /// </summary>
        public void l_compute_polyG(double[] etoile, double pixel_size, double lambda_line_ref, double pos_line_ref, ref double a4, ref double a3, ref double a2, ref double a1, ref double a0, ref double rms, int ordre_final,  ref double[] liste_lambda, ref double[] liste_position, string path, TextBox txtOut)
        {
            double f_pos=0;
            double f_resolution=0;

            int i_l, i_r;           // bornes pour  raies
            int position = 0;


            // The same arrays serve first as the seed table and then as the store for measured
            // positions.
            int NTAB_Etoile = 9;
            double[] TabLambda_Etoile = new double[NTAB_Etoile];
            double[] TabPos_Etoile = new double[NTAB_Etoile];
            liste_lambda = new double[NTAB_Etoile];
            liste_position = new double[NTAB_Etoile];

            txtOut.Text = "";

            // The seed fit is of order 2, with all weights 1.
            int OrdreEtoileStandard = 2;
            double[] ErrEtoileStandard = new double[NTAB_Etoile];
            double[] CoefficientsEtoileStandard = new double[5];
            MathLib me = new MathLib();

            // Seed pixels are tabulated for a 5.4 pixel size and rescaled by 5.4 / pixel_size.
            double sampling = 5.4 / pixel_size;
            TabLambda_Etoile[0] = 3933.7;
            TabPos_Etoile[0] = 948 * sampling;
            ErrEtoileStandard[0] = 1;
            TabLambda_Etoile[1] = 3968.5;
            TabPos_Etoile[1] = 964 * sampling;
            ErrEtoileStandard[1] = 1;
            TabLambda_Etoile[2] = 4101.7;
            TabPos_Etoile[2] = 1026 * sampling;
            ErrEtoileStandard[2] = 1;
            TabLambda_Etoile[3] = 4384.2;
            TabPos_Etoile[3] = 1158 * sampling;
            ErrEtoileStandard[3] = 1;
            TabLambda_Etoile[4] = 4861.3;
            TabPos_Etoile[4] = 1381 * sampling;
            ErrEtoileStandard[4] = 1;
            TabLambda_Etoile[5] = 5327;
            TabPos_Etoile[5] = 1598 * sampling;
            ErrEtoileStandard[5] = 1;
            TabLambda_Etoile[6] = 6562.8;
            TabPos_Etoile[6] = 2170 * sampling;
            ErrEtoileStandard[6] = 1;
            TabLambda_Etoile[7] = 6872;
            TabPos_Etoile[7] = 2312 * sampling;
            ErrEtoileStandard[7] = 1;
            TabLambda_Etoile[8] = 7606;
            TabPos_Etoile[8] = 2647 * sampling;
            ErrEtoileStandard[8] = 1;

            CoefficientsEtoileStandard[4] = 0;
            CoefficientsEtoileStandard[3] = 0;
            CoefficientsEtoileStandard[2] = 0;
            CoefficientsEtoileStandard[1] = 0;
            CoefficientsEtoileStandard[0] = 0;


            // Quadratic wavelength-to-pixel seed fit over all nine pairs.
            me.fitPoly(NTAB_Etoile, OrdreEtoileStandard, TabLambda_Etoile, TabPos_Etoile, ErrEtoileStandard, CoefficientsEtoileStandard, ref rms);

            double pos_line_visible = pos_line_ref;
            // The reference is seed entry 6 (6562.8 at 2170 scaled). It is copied before the loop
            // overwrites TabPos_Etoile[6], so the offset to pos_line_ref still uses the seed
            // number.
            double pos_line_hbeta = TabPos_Etoile[6];

            for (int j = 0; j < NTAB_Etoile; j++)
            {
                // The prediction reads only the coefficients, so overwriting TabPos_Etoile inside
                // the loop does not affect later iterations.
                double xx = CoefficientsEtoileStandard[4] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[3] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[2] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[1] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[0] + pos_line_visible - pos_line_hbeta + 1; // 1 est necessaire

                // Dist is 2, or 1.2 above pixel size 8. The search spans xx ± Dist*3.5, 7 or 4.2
                // pixels, truncated toward zero.
                double Dist = 2;
                if (pixel_size > 8) Dist = 1.2;

                i_l = (int)(xx- Dist*3.5);
                i_r = (int)(xx+ Dist*3.5);

                // calcule la position exacte de l'absorption
                line_pos_absorption0(etoile, i_l, i_r, ref position);

                // The refinement window is ±Dist*3 with truncation. For example, with Dist 1.2 and
                // position 100, 96.4 and 103.6 become 96 and 103.
                i_l = (int)(position - Dist*3);
                i_r = (int)(position + Dist*3);

                // calcule la position exacte
                line_pos_absorption(etoile, i_l, i_r, ref f_resolution, ref f_pos);

                // Measured positions are stored in place at j. liste_lambda repeats the
                // wavelength, and liste_position is f_pos minus 1.
                TabPos_Etoile[j] = f_pos;
                ErrEtoileStandard[j] = 1;

                liste_lambda[j] = TabLambda_Etoile[j];
                liste_position[j] = f_pos -1;

            }

            // Linear pixel-to-wavelength fit, kept as min_a* for the file's second column.
            OrdreEtoileStandard = 1;
            CoefficientsEtoileStandard[4] = CoefficientsEtoileStandard[3] = CoefficientsEtoileStandard[2] = CoefficientsEtoileStandard[1] = CoefficientsEtoileStandard[0] = 0;
            me.fitPoly(NTAB_Etoile, OrdreEtoileStandard, TabPos_Etoile , TabLambda_Etoile, ErrEtoileStandard, CoefficientsEtoileStandard, ref rms);

            double min_a4 = CoefficientsEtoileStandard[4];
            double min_a3 = CoefficientsEtoileStandard[3];
            double min_a2 = CoefficientsEtoileStandard[2];
            double min_a1 = CoefficientsEtoileStandard[1];
            double min_a0 = CoefficientsEtoileStandard[0];

            // fit demande
            OrdreEtoileStandard = ordre_final;
            CoefficientsEtoileStandard[4] = CoefficientsEtoileStandard[3] = CoefficientsEtoileStandard[2] = CoefficientsEtoileStandard[1] = CoefficientsEtoileStandard[0] = 0;
            // The final fit uses TabLambda_Etoile directly, which equals liste_lambda here; its
            // rms is the one reported.
            me.fitPoly(NTAB_Etoile, OrdreEtoileStandard, TabPos_Etoile, TabLambda_Etoile, ErrEtoileStandard, CoefficientsEtoileStandard, ref rms);

            a4 = CoefficientsEtoileStandard[4];
            a3 = CoefficientsEtoileStandard[3];
            a2 = CoefficientsEtoileStandard[2];
            a1 = CoefficientsEtoileStandard[1];
            a0 = CoefficientsEtoileStandard[0];


            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Equation de dispersion inverse  \r\n";
            else
                txtOut.Text = txtOut.Text + "Inverse dispersion equation  \r\n";


            txtOut.Text = txtOut.Text + "Coefficient a4 : " + a4.ToString("0.000000E00") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a3 : " + a3.ToString("0.000000E00") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a2 : " + a2.ToString("0.000000E00") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a1 : " + a1.ToString("0.00000") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a0 : " + a0.ToString("0.000") + "\r\n";

            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (en angstroms)\r\n";
            else
                txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (in angstroms)\r\n";

            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
            

            
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Ecart d'ajustement en longueur d'onde\r\n";
            }
            else
                txtOut.Text = txtOut.Text + "Wavelength fit deviation\r\n";

            // Residual is catalogue wavelength minus the final fit at each measured position.
            for (int j = 0; j < NTAB_Etoile; j++)
            {
                double xx = CoefficientsEtoileStandard[4] * TabPos_Etoile[j] * TabPos_Etoile[j] * TabPos_Etoile[j] * TabPos_Etoile[j] + CoefficientsEtoileStandard[3] * TabPos_Etoile[j] * TabPos_Etoile[j] * TabPos_Etoile[j] + CoefficientsEtoileStandard[2] * TabPos_Etoile[j] * TabPos_Etoile[j] + CoefficientsEtoileStandard[1] * TabPos_Etoile[j] + CoefficientsEtoileStandard[0];

                int num = j+1;
                double diff3 = TabLambda_Etoile[j] - xx ;
                double x_p = TabPos_Etoile[j] - 1;

                txtOut.Text = txtOut.Text + "point #" + num.ToString() + "  x = " + x_p.ToString("0.000") + "  lambda = " + xx.ToString("0.000") + "  dlambda = " + diff3.ToString("0.000") + "\r\n";
            }


            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";

            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            // ecriture dans le fichier
            FileIO FichierIO1 = new FileIO();
            string fich1 = path + "@dispersion.dat";


            // 1 point par pixel
            int leng = 0;
            // Counts one-pixel steps from the first to the last measured position; if the last
            // does not exceed the first, the table is empty.
            for (double k = TabPos_Etoile[0]; k < TabPos_Etoile[NTAB_Etoile - 1]; k++)
            {
                leng++;
            }
            double[,] inex = new double[2, leng];
            leng = 0;
            for (double k = TabPos_Etoile[0]; k < TabPos_Etoile[NTAB_Etoile - 1]; k++)
            {
                double xx = min_a4 * k * k * k * k + min_a3 * k * k * k + min_a2 * k * k + min_a1 * k + min_a0;
                double yy = a4 * k * k * k * k + a3 * k * k * k + a2 * k * k + a1 * k + a0;
                double ee = yy - xx;
                inex[0, leng] = yy; inex[1, leng] = ee;
                leng++;
            }
            FichierIO1.SauveSpectre(fich1, inex);


        }

        /// <summary>
        /// Calibrates from fourteen emission lines located in the array passed as etoile, using the
        /// same seed, shift, search, refine and fit steps. It returns only the coefficients and
        /// rms, with no line lists, and clears txtOut first.
        /// </summary>
        public void l_compute_polyArVis(double[] etoile, double pixel_size, double lambda_line_ref, double pos_line_ref, ref double a4, ref double a3, ref double a2, ref double a1, ref double a0, ref double rms, int ordre_final, string path, TextBox txtOut)
        {
            double f_pos=0;
            double f_resolution=0;

            int i_l, i_r;           // bornes pour  raies
            int position = 0;


            // The fourteen-slot arrays serve as the seed table and then store the measured
            // positions.
            int NTAB_Etoile = 14;
            double[] TabLambda_Etoile = new double[NTAB_Etoile];
            double[] TabPos_Etoile = new double[NTAB_Etoile];
            txtOut.Text = "";

            int OrdreEtoileStandard = 2;
            double[] ErrEtoileStandard = new double[NTAB_Etoile];
            double[] CoefficientsEtoileStandard = new double[5];
            MathLib me = new MathLib();

            // Seed pixels are tabulated for a 5.4 pixel size and rescaled by 5.4 / pixel_size.
            double sampling = 5.4 / pixel_size;
            TabLambda_Etoile[0] = 4200.674;
            TabPos_Etoile[0] = 1084 * sampling;
            ErrEtoileStandard[0] = 1;
            TabLambda_Etoile[1] = 4426.001;
            TabPos_Etoile[1] = 1192 * sampling;
            ErrEtoileStandard[1] = 1;
            TabLambda_Etoile[2] = 4657.901;
            TabPos_Etoile[2] = 1300 * sampling;
            ErrEtoileStandard[2] = 1;
            TabLambda_Etoile[3] = 4764.865;
            TabPos_Etoile[3] = 1352 * sampling;
            ErrEtoileStandard[3] = 1;
            TabLambda_Etoile[4] = 4879.864;
            TabPos_Etoile[4] = 1404 * sampling;
            ErrEtoileStandard[4] = 1;
            TabLambda_Etoile[5] = 5535.48;
            TabPos_Etoile[5] = 1708 * sampling;
            ErrEtoileStandard[5] = 1;
            TabLambda_Etoile[6] = 6416.307;
            TabPos_Etoile[6] = 2116 * sampling;
            ErrEtoileStandard[6] = 1;
            TabLambda_Etoile[7] = 6677.282;
            TabPos_Etoile[7] = 2234 * sampling;
            ErrEtoileStandard[7] = 1;
            TabLambda_Etoile[8] = 6752.834;
            TabPos_Etoile[8] = 2274 * sampling;
            ErrEtoileStandard[8] = 1;
            TabLambda_Etoile[9] = 6871.289;
            TabPos_Etoile[9] = 2328 * sampling;
            ErrEtoileStandard[9] = 1;
            TabLambda_Etoile[10] = 6965.431;
            TabPos_Etoile[10] = 2370 * sampling;
            ErrEtoileStandard[10] = 1;
            TabLambda_Etoile[11] = 7067.218;
            TabPos_Etoile[11] = 2416 * sampling;
            ErrEtoileStandard[11] = 1;
            TabLambda_Etoile[12] = 7383.98;
            TabPos_Etoile[12] = 2562 * sampling;
            ErrEtoileStandard[12] = 1;
            TabLambda_Etoile[13] = 7635.106;
            TabPos_Etoile[13] = 2674 * sampling;
            ErrEtoileStandard[13] = 1;

            CoefficientsEtoileStandard[4] = 0;
            CoefficientsEtoileStandard[3] = 0;
            CoefficientsEtoileStandard[2] = 0;
            CoefficientsEtoileStandard[1] = 0;
            CoefficientsEtoileStandard[0] = 0;


            // Quadratic wavelength-to-pixel seed fit over all fourteen pairs.
            me.fitPoly(NTAB_Etoile, OrdreEtoileStandard, TabLambda_Etoile, TabPos_Etoile, ErrEtoileStandard, CoefficientsEtoileStandard, ref rms);

            double pos_line_visible = pos_line_ref;
            // The reference is seed entry 6 (6416.307 at 2116 scaled), copied before the loop
            // replaces TabPos_Etoile[6] with a measured value.
            double pos_line_hbeta = TabPos_Etoile[6];


            for (int j = 0; j < NTAB_Etoile; j++)
            {
                double xx = CoefficientsEtoileStandard[4] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[3] * TabLambda_Etoile[j] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[2] * TabLambda_Etoile[j] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[1] * TabLambda_Etoile[j] + CoefficientsEtoileStandard[0] + pos_line_visible - pos_line_hbeta + 1; // 1 est necessaire

                // Dist is 2, or 1 above pixel size 8. The search spans xx ± Dist*5, 10 or 5
                // pixels, truncated toward zero.
                double Dist = 2;
                if (pixel_size > 8) Dist = 1;

                i_l = (int)(xx - Dist*5);
                i_r = (int)(xx + Dist*5);

                // calcule la position exacte de l'emission
                line_pos_emission(etoile, i_l, i_r, ref position);

                // cadre de plus ou moins 3 pixels d'emission
                i_l = (int)(position - Dist*3);
                // The refinement window is ±Dist*3 around the coarse peak, 6 or 3 pixels.
                i_r = (int)(position + Dist*3);

                // calcule la position exacte
                line_pos(etoile, i_l, i_r, ref f_resolution, ref f_pos);

                // Every line is stored in place at j, so all fourteen pairs enter the fits.
                TabPos_Etoile[j] = f_pos;
                ErrEtoileStandard[j] = 1;
            }

            OrdreEtoileStandard = 1;
            CoefficientsEtoileStandard[4] = CoefficientsEtoileStandard[3] = CoefficientsEtoileStandard[2] = CoefficientsEtoileStandard[1] = CoefficientsEtoileStandard[0] = 0;

            // Linear pixel-to-wavelength fit, kept as min_a* for the file's second column.
            me.fitPoly(NTAB_Etoile, OrdreEtoileStandard, TabPos_Etoile, TabLambda_Etoile, ErrEtoileStandard, CoefficientsEtoileStandard, ref rms);

            double min_a4 = CoefficientsEtoileStandard[4];
            double min_a3 = CoefficientsEtoileStandard[3];
            double min_a2 = CoefficientsEtoileStandard[2];
            double min_a1 = CoefficientsEtoileStandard[1];
            double min_a0 = CoefficientsEtoileStandard[0];

            // fit demande
            OrdreEtoileStandard = ordre_final;
            CoefficientsEtoileStandard[4] = CoefficientsEtoileStandard[3] = CoefficientsEtoileStandard[2] = CoefficientsEtoileStandard[1] = CoefficientsEtoileStandard[0] = 0;

            // The requested-order fit gives the returned coefficients and the final rms.
            me.fitPoly(NTAB_Etoile, OrdreEtoileStandard, TabPos_Etoile, TabLambda_Etoile, ErrEtoileStandard, CoefficientsEtoileStandard, ref rms);

            a4 = CoefficientsEtoileStandard[4];
            a3 = CoefficientsEtoileStandard[3];
            a2 = CoefficientsEtoileStandard[2];
            a1 = CoefficientsEtoileStandard[1];
            a0 = CoefficientsEtoileStandard[0];


            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Equation de dispersion inverse  \r\n";
            else
                txtOut.Text = txtOut.Text + "Inverse dispersion equation  \r\n";



            txtOut.Text = txtOut.Text + "Coefficient a4 : " + a4.ToString("0.000000E00") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a3 : " + a3.ToString("0.000000E00") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a2 : " + a2.ToString("0.000000E00") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a1 : " + a1.ToString("0.00000") + "\r\n";
            txtOut.Text = txtOut.Text + "Coefficient a0 : " + a0.ToString("0.000") + "\r\n";

            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (en angstroms)\r\n";
            else
                txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (in angstroms)\r\n";

            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";

            
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Ecart d'ajustement en longueur d'onde\r\n";
            }
            else
                txtOut.Text = txtOut.Text + "Wavelength fit deviation\r\n";
                
            // Residual is catalogue wavelength minus the final fit at each measured position; x is
            // printed minus one.
            for (int j = 0; j < NTAB_Etoile; j++)
            {
                double xx = CoefficientsEtoileStandard[4] * TabPos_Etoile[j] * TabPos_Etoile[j] * TabPos_Etoile[j] * TabPos_Etoile[j] + CoefficientsEtoileStandard[3] * TabPos_Etoile[j] * TabPos_Etoile[j] * TabPos_Etoile[j] + CoefficientsEtoileStandard[2] * TabPos_Etoile[j] * TabPos_Etoile[j] + CoefficientsEtoileStandard[1] * TabPos_Etoile[j] + CoefficientsEtoileStandard[0];


                int num = j + 1;
                double diff3 = TabLambda_Etoile[j] - xx;
                double x_p = TabPos_Etoile[j] - 1;

                txtOut.Text = txtOut.Text + "point #" + num.ToString() + "  x = " + x_p.ToString("0.000") + "  lambda = " + xx.ToString("0.000") + "  dlambda = " + diff3.ToString("0.000") + "\r\n";
            }


            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";

            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();
            // create interpolation file  
            // ecriture dans le fichier
            FileIO FichierIO1 = new FileIO();
            string fich1 = path + "@dispersion.dat";

            // 1 point par pixel
            int leng = 0;
            // Counts one-pixel steps from the first to the last measured position for the
            // per-pixel table.
            for (double k = TabPos_Etoile[0]; k < TabPos_Etoile[NTAB_Etoile - 1]; k++)
            {
                leng++;
            }
            double[,] inex = new double[2, leng];
            leng = 0;
            for (double k = TabPos_Etoile[0]; k < TabPos_Etoile[NTAB_Etoile - 1]; k++)
            {
                double xx = min_a4 * k * k * k * k + min_a3 * k * k * k + min_a2 * k * k + min_a1 * k + min_a0;
                double yy = a4 * k * k * k * k + a3 * k * k * k + a2 * k * k + a1 * k + a0;
                double ee = yy - xx;
                inex[0, leng] = yy; inex[1, leng] = ee;
                leng++;
            }
            FichierIO1.SauveSpectre(fich1, inex);

        }
    }
}
