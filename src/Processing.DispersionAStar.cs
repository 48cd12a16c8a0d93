/*
 * Corrects an image's pixel values with a polynomial and builds wavelength-calibration polynomials
 * from a one-dimensional star spectrum, optionally combined with a second emission spectrum. Each
 * l_compute_* method follows the same path. A quadratic is fitted to a built-in table of
 * wavelengths and pixel positions, and evaluated at each wavelength to predict where that line
 * falls. The prediction is shifted so a reference line lands at pos_line_ref, then refined in two
 * passes of line finding. Wavelength is then fitted against the measured positions, the
 * coefficients and residuals are logged to the text box, and a sampled table is saved to path +
 * "@dispersion.dat".
 */
using System;

namespace dalsavan
{
    partial class Processing
    {

        /// <summary>
        /// Reads the input header first, only to get the image size, then loads the pixels and
        /// header. It applies RectifLinearity in place with coefficients a0..a4 and writes the
        /// result as a 32-bit FITS file under nom_out. Each failing step returns false at once, so
        /// no output is written after a failed load or correction. Any exception is shown in a
        /// message box and also yields false, so callers see it the same way as an I/O failure.
        /// header is filled by LoadImage and written back unchanged with the output.
        /// </summary>
        public bool RectifLinearity3(string nom_in,string nom_out,double a0,double a1,double a2,double a3,double a4, ref FITS_2D header, System.Windows.Forms.TextBox txtOut)
        {
            try
            {
                string nom;
                FileIO F = new FileIO();
                IMAGE Im;
                // IMAGE is a struct local here, so every field is assigned before Im is passed by
                // ref.
                Im.pic = null;
                Im.date = null;
                Im.imax = 0;
                Im.jmax = 0;
                Im.jd = 0.0;
                Im.exposure = 0.0;
                Im.sh = Global.PIXEL_SATURE;
                Im.sb = 0;

                nom = nom_in + Global.FITS;
                // imax and jmax are captured from this header read and are later passed to
                // RectifLinearity as the pixel array size.
                if (!F.readFitsHeader(nom, ref Im)) return false;
                int imax = Im.imax;
                int jmax = Im.jmax;

                nom = nom_in + Global.FITS;

                // envoyer la legende texte
                txtOut.Text += "Traitement de l'image " + nom + "\r\n";
                // Moving the caret to the end and scrolling keeps the newest log line visible.
                // DoEvents lets the box repaint while the work continues on the UI thread.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                if (!F.LoadImage(nom, ref Im, ref header)) return false;
                // Changes Im.pic in place through ref, so the pixels written below are the
                // corrected ones.
                if (!RectifLinearity(ref Im.pic, imax, jmax, a0, a1, a2, a3, a4)) return false;


                nom = nom_out + Global.FITS;
                if (!F.writeFits32(nom, Im, header)) return false;

                txtOut.Text += "Ok \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

            }


            catch (Exception E)
            {
                // The exception is reported but not rethrown; the false return is the only signal
                // the caller gets.
                System.Windows.Forms.MessageBox.Show("Erreur : " + E);
                return false;
            }
            return true;
        }

        /* Compute the fit : lamb as a function of position 
        */
        public void l_compute_polyA2(double[] etoile, double pixel_size, double lambda_line_ref, double pos_line_ref, ref double a4, ref double a3, ref double a2, ref double a1, ref double a0, ref double rms, int ordre_final, ref double[] liste_lambda, ref double[] liste_position, string path, System.Windows.Forms.TextBox txtOut)
        {

            // This variant uses nine reference lines. After the linear wavelength-versus-position
            // fit, only its residuals are fitted with ordre_final. The returned a0..a4 therefore
            // describe the deviation from that straight line, not the full wavelength, and a full
            // wavelength needs a1p * x + a0p added. liste_lambda and liste_position are
            // reallocated with nine entries and receive each reference wavelength and its measured
            // center. rms ends up as the value from the residual fit.
            double lambda = 0.0;      //add 28/03/2017
            double center = 0.0;
            double line_position;
            int xmin, xmax, first_pic = 0;
            const int NPOINTS_MAX = 9;
            double[] liste_lambda_ref = new double[NPOINTS_MAX];
            double[] liste_position_theo = new double[NPOINTS_MAX];
            txtOut.Text = "";
            liste_lambda = new double[NPOINTS_MAX];  // add 28/03/2017
            liste_position = new double[NPOINTS_MAX];
            int type_fit = 2;  /* 1 si lin, 2 si poly2, 3 si poly3 */
            double[] sigma = new double[NPOINTS_MAX];
            double[] A = new double[5];
            MathLib ml = new MathLib();

            // Scales the table positions by pixel size. With pixel_size 5.4, m is 1 and the
            // positions are used as written; with 10.8, m is 0.5 and entry 6 sits at 1085.
            double m = 5.4 / pixel_size;
            // définition de lambda_ref
            liste_lambda_ref[0] = 3835.4;
            liste_position_theo[0] = 901 * m;
            sigma[0] = 1;
            liste_lambda_ref[1] = 3889.0;
            liste_position_theo[1] = 927 * m;
            sigma[1] = 1;
            liste_lambda_ref[2] = 3970.1;
            liste_position_theo[2] = 965 * m;
            sigma[2] = 1;
            liste_lambda_ref[3] = 4101.7;
            liste_position_theo[3] = 1026 * m;
            sigma[3] = 1;
            liste_lambda_ref[4] = 4340.5;
            liste_position_theo[4] = 1138 * m;
            sigma[4] = 1;
            liste_lambda_ref[5] = 4861.3;
            liste_position_theo[5] = 1380 * m;
            sigma[5] = 1;
            // HALPHA = 17
            liste_lambda_ref[6] = 6562.8;
            liste_position_theo[6] = 2170 * m;
            sigma[6] = 1;

            liste_lambda_ref[7] = 6872.0;
            liste_position_theo[7] = 2312 * m;
            sigma[7] = 1;

            liste_lambda_ref[8] = 7606.0;
            liste_position_theo[8] = 2647 * m;
            sigma[8] = 1;

            A[0] = A[1] = A[2] = A[3] = A[4] = 0.0;
            // The quadratic is fitted with wavelength as x and position as y, so evaluating A at a
            // wavelength below gives a predicted pixel position.
            ml.fitPoly(NPOINTS_MAX, type_fit, liste_lambda_ref, liste_position_theo, sigma, A, ref rms);  // rms n'est pas utilisé
            line_position = pos_line_ref;
            // Predictions are shifted by line_position - ref_position + 1, which moves entry 6 to
            // about pos_line_ref + 1. For example, with m = 1 and pos_line_ref = 2100 the shift is
            // -69, so a line tabulated near 1380 is searched near 1311. The +1 pairs with the -1
            // applied when positions are printed.
            double ref_position = liste_position_theo[6]; //Ha = 2170
            for (int i = 0; i < NPOINTS_MAX; i++)
            {
                // calculer la position des raies C1                    
                double xx = (A[4] * liste_lambda_ref[i] * liste_lambda_ref[i] * liste_lambda_ref[i] * liste_lambda_ref[i] + A[3] * liste_lambda_ref[i] * liste_lambda_ref[i] * liste_lambda_ref[i] + A[2] * liste_lambda_ref[i] * liste_lambda_ref[i] + A[1] * liste_lambda_ref[i] + A[0] + line_position - ref_position + 1.0);
                double delta = 2.0;
                // Larger pixels need narrower windows. The coarse search spans ±8 pixels for
                // pixel_size ≤ 8 and ±4 above; the (int) cast truncates toward zero.
                if (pixel_size > 8) delta = 1.0;
                xmin = (int)(xx - delta * 4.0);
                xmax = (int)(xx + delta * 4.0);
                // Two passes locate each line. line_pos_absorption0 picks a peak pixel inside the
                // coarse window, and line_pos_absorption then measures the center in a narrower
                // window around it: ±6 or ±3 pixels.
                line_pos_absorption0(etoile, xmin, xmax, ref first_pic);
                xmin = (int)(first_pic - delta * 3.0);
                xmax = (int)(first_pic + delta * 3.0);
                line_pos_absorption(etoile, xmin, xmax, ref lambda, ref center);    // add 28/03/2017
                // The predicted position is overwritten with the measured center, so every later
                // fit in this method works on measured positions.
                liste_position_theo[i] = center;
                sigma[i] = 1;
                liste_lambda[i] = liste_lambda_ref[i];
                liste_position[i] = center;
            }

            ////////////////////

            type_fit = 1;  /* 1 si lin, 2 si poly2, 3 si poly3 */
            A[0] = A[1] = A[2] = A[3] = A[4] = 0.0;
            // The axes are now swapped: wavelength is fitted as a linear function of measured
            // position. a1p and a0p keep this line for the residual step, the log and the saved
            // table.
            ml.fitPoly(NPOINTS_MAX, type_fit, liste_position_theo, liste_lambda_ref, sigma, A, ref rms);

            double a1p, a0p;
            a1p = A[1];
            a0p = A[0];

            // polynome ordre 2, 3 ou 4

            double[] residus = new double[NPOINTS_MAX];
            // The residual of each point is its reference wavelength minus the straight-line
            // wavelength at its measured position.
            for (int i = 0; i < NPOINTS_MAX; i++)
            {
                double x = A[1] * liste_position_theo[i] + A[0];
                double lambda1 = liste_lambda_ref[i];
                residus[i] = lambda1 - x;
            };


            type_fit = ordre_final;
            A[0] = A[1] = A[2] = A[3] = A[4] = 0.0;
            // ordre_final is passed straight through as the fit type. A has five slots, so at most
            // a fourth-order polynomial is returned.
            ml.fitPoly(NPOINTS_MAX, type_fit, liste_position_theo, residus, sigma, A, ref rms);
            a4 = A[4];
            a3 = A[3];
            a2 = A[2];
            a1 = A[1];
            a0 = A[0];

            // affichage
            {
                txtOut.Text += "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR") txtOut.Text += "Equation de dispersion inverse  \r\n";
                else txtOut.Text += "Inverse dispersion equation  \r\n";


                txtOut.Text += "Coefficient a4 : " + a4.ToString("0.000000E00") + "\r\n";
                txtOut.Text += "Coefficient a3 : " + a3.ToString("0.000000E00") + "\r\n";
                txtOut.Text += "Coefficient a2 : " + a2.ToString("0.000000E00") + "\r\n";
                txtOut.Text += "Coefficient a1 : " + a1.ToString("0.00000") + "\r\n";
                txtOut.Text += "Coefficient a0 : " + a0.ToString("0.000") + "\r\n";
                txtOut.Text += "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR") txtOut.Text += "RMS : " + rms.ToString("0.000000") + " (en angstroms)\r\n";
                else txtOut.Text += "RMS : " + rms.ToString("0.000000") + " (in angstroms)\r\n";
                txtOut.Text += "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR") txtOut.Text += "Ecart d'ajustement en longueur d'onde\r\n";
                else txtOut.Text += "Wavelength fit deviation\r\n";

                double x, lambda1, delta;
                for (int i = 0; i < NPOINTS_MAX; i++)
                {
                    // Rebuilds the full wavelength at each point as the residual polynomial plus
                    // the linear term, so dlambda is the reference minus that sum. The x printed
                    // is the stored position minus 1.
                    x = A[4] * liste_position_theo[i] * liste_position_theo[i] * liste_position_theo[i] * liste_position_theo[i] + A[3] * liste_position_theo[i] * liste_position_theo[i] * liste_position_theo[i] + A[2] * liste_position_theo[i] * liste_position_theo[i] + A[1] * liste_position_theo[i] + A[0];
                    int ipp = i + 1;
                    delta = a1p * liste_position_theo[i] + a0p;
                    x = x + delta;
                    lambda1 = liste_lambda_ref[i];
                    double dlambda = lambda1 - x;
                    double pt = liste_position_theo[i] - 1.0;
                    txtOut.Text += "point #" + ipp.ToString() + "  x = " + pt.ToString("0.000") + "  lambda = " + x.ToString("0.000") + "  dlambda = " + dlambda.ToString("0.000") + "\r\n";
                }
                txtOut.Text += "--------------------------------------------------------------------------\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
            }

            FileIO F = new FileIO();
            String name = path + "@dispersion.dat";
            int nx_max = 0;
            // Counts unit steps from the first to the last measured position. For example, from
            // 901.3 up to below 2647.8 gives 1747 samples. If the last position is not greater
            // than the first, the count is 0 and an empty table is saved. The loop below must step
            // exactly the same way to fill the array without overrunning it.
            for (double xx = liste_position_theo[0]; xx < liste_position_theo[NPOINTS_MAX - 1]; xx++) nx_max++;
            double[,] res = new double[2, nx_max];
            nx_max = 0;
            {
                double xx;
                for (xx = liste_position_theo[0]; xx < liste_position_theo[NPOINTS_MAX - 1]; xx++)
                {
                    // Row 0 holds the full wavelength, the residual polynomial plus the linear
                    // law, and row 1 holds the residual part alone. Both are sampled at the raw
                    // position xx.
                    double p_ref = (a4 * xx * xx * xx * xx + a3 * xx * xx * xx + a2 * xx * xx + a1 * xx + a0);

                    res[0, nx_max] = p_ref + a1p * xx + a0p;
                    res[1, nx_max] = p_ref;
                    nx_max++;
                }
                F.SauveSpectre(name, res);
            }
        }


        /* Compute the fit : lamb as a function of position 
        */
        public void l_compute_polyA(double[] etoile, double pixel_size, double lambda_line_ref, double pos_line_ref, ref double a4, ref double a3, ref double a2, ref double a1, ref double a0, ref double rms, int ordre_final, ref double[] liste_lambda, ref double[] liste_position, string path, System.Windows.Forms.TextBox txtOut)
        {
            // This variant uses seven reference lines, with entry 5 as the anchor. Unlike
            // l_compute_polyA2, the final ordre_final fit is made directly on wavelength against
            // measured position, so a0..a4 give the full wavelength. The linear fit is kept
            // separately for the saved difference row. liste_position receives each center minus
            // 1, while the fits use the center itself.
            double lambda = 0.0;
            double center = 0.0;
            int first_pic = 0;
            const int NPOINTS_MAX = 7;
            double[] liste_lambda_ref = new double[NPOINTS_MAX];
            double[] liste_position_theo = new double[NPOINTS_MAX];

            txtOut.Text = "";
            liste_lambda = new double[NPOINTS_MAX];  // add 28/03/2017
            liste_position = new double[NPOINTS_MAX];

            int type_fit = 2;  /* 1 si lin, 2 si poly2, 3 si poly3 */
            double[] sigma = new double[NPOINTS_MAX];

            double[] A = new double[5];
            MathLib ml = new MathLib();

            double m = 5.4 / pixel_size;


            // définition de lambda_ref
            liste_lambda_ref[0] = 3889.05;
            liste_position_theo[0] = 927 * m;
            sigma[0] = 1;
            liste_lambda_ref[1] = 3970.08;
            liste_position_theo[1] = 965 * m;
            sigma[1] = 1;
            liste_lambda_ref[2] = 4101.75;
            liste_position_theo[2] = 1026 * m;
            sigma[2] = 1;
            liste_lambda_ref[3] = 4340.48;
            liste_position_theo[3] = 1138 * m;
            sigma[3] = 1;
            liste_lambda_ref[4] = 4861.34;
            liste_position_theo[4] = 1380 * m;
            sigma[4] = 1;
            liste_lambda_ref[5] = 6562.81;
            liste_position_theo[5] = 2170 * m;
            sigma[5] = 1;



            liste_lambda_ref[6] = 6868;
            liste_position_theo[6] = 2312 * m;
            sigma[6] = 1;

            A[0] = A[1] = A[2] = A[3] = A[4] = 0.0;
            // Wavelength is x and position is y, so A maps wavelength to predicted pixel position
            // for the search loop.
            ml.fitPoly(NPOINTS_MAX, type_fit, liste_lambda_ref, liste_position_theo, sigma, A, ref rms);

            double line_position = pos_line_ref;
            // Anchor for the shift: predictions are moved so entry 5 lands at pos_line_ref + 1.
            double ref_position = liste_position_theo[5];

            for (int i = 0; i < NPOINTS_MAX; i++)
            {
                // calculer la position des raies C1                    
                double xx = (A[4] * liste_lambda_ref[i] * liste_lambda_ref[i] * liste_lambda_ref[i] * liste_lambda_ref[i] + A[3] * liste_lambda_ref[i] * liste_lambda_ref[i] * liste_lambda_ref[i] + A[2] * liste_lambda_ref[i] * liste_lambda_ref[i] + A[1] * liste_lambda_ref[i] + A[0] + line_position - ref_position + 1.0);
                double delta = 2.0;
                if (pixel_size > 8) delta = 1.0;

                int xmin = (int)(xx - delta * 4.0);
                int xmax = (int)(xx + delta * 4.0);
                // Coarse peak search within ±8 or ±4 pixels of the prediction, then a center fit
                // within ±6 or ±3 pixels of that peak.
                line_pos_absorption0(etoile, xmin, xmax, ref first_pic);

                xmin = (int)(first_pic - delta * 3.0);
                xmax = (int)(first_pic + delta * 3.0);

                line_pos_absorption(etoile, xmin, xmax, ref lambda, ref center);    // add 28/03/2017

                // The measured center replaces the table position, so the fits below run on
                // measured data.
                liste_position_theo[i] = center;
                sigma[i] = 1;
                liste_lambda[i] = liste_lambda_ref[i];
                liste_position[i] = center - 1;
            }

            ////////////////////

            type_fit = 1;  /* 1 si lin, 2 si poly2, 3 si poly3 */
            A[0] = A[1] = A[2] = A[3] = A[4] = 0.0;
            // The linear fit of wavelength against position is kept in a*p and used only for row 1
            // of the saved table.
            ml.fitPoly(NPOINTS_MAX, type_fit, liste_position_theo, liste_lambda_ref, sigma, A, ref rms);

            double a4p, a3p, a2p, a1p, a0p;
            a4p = A[4];
            a3p = A[3];
            a2p = A[2];
            a1p = A[1];
            a0p = A[0];

            // polynome ordre 2, 3 ou 4

            type_fit = ordre_final;
            A[0] = A[1] = A[2] = A[3] = A[4] = 0.0;
            // Fitted on the same points as the linear fit, so rms is overwritten and reports this
            // final fit.
            ml.fitPoly(NPOINTS_MAX, type_fit, liste_position_theo, liste_lambda_ref, sigma, A, ref rms);
            a4 = A[4];
            a3 = A[3];
            a2 = A[2];
            a1 = A[1];
            a0 = A[0];

            // affichage
            {
                txtOut.Text += "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR") txtOut.Text += "Equation de dispersion inverse  \r\n";
                else txtOut.Text += "Inverse dispersion equation  \r\n";


                txtOut.Text += "Coefficient a4 : " + a4.ToString("0.000000E00") + "\r\n";
                txtOut.Text += "Coefficient a3 : " + a3.ToString("0.000000E00") + "\r\n";
                txtOut.Text += "Coefficient a2 : " + a2.ToString("0.000000E00") + "\r\n";
                txtOut.Text += "Coefficient a1 : " + a1.ToString("0.00000") + "\r\n";
                txtOut.Text += "Coefficient a0 : " + a0.ToString("0.000") + "\r\n";
                txtOut.Text += "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (en angstroms)\r\n";
                else txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (in angstroms)\r\n";
                txtOut.Text += "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR") txtOut.Text += "Ecart d'ajustement en longueur d'onde\r\n";
                else txtOut.Text += "Wavelength fit deviation\r\n";

                double x, lambda1;
                for (int i = 0; i < NPOINTS_MAX; i++)
                {
                    // Evaluates the full polynomial at each measured position; dlambda is the
                    // reference wavelength minus that value.
                    x = A[4] * liste_position_theo[i] * liste_position_theo[i] * liste_position_theo[i] * liste_position_theo[i] + A[3] * liste_position_theo[i] * liste_position_theo[i] * liste_position_theo[i] + A[2] * liste_position_theo[i] * liste_position_theo[i] + A[1] * liste_position_theo[i] + A[0];
                    int ipp = i + 1;
                    lambda1 = liste_lambda_ref[i];
                    double dlambda = lambda1 - x;
                    double pt = liste_position_theo[i] - 1.0;
                    txtOut.Text += "point #" + ipp.ToString() + "  x = " + pt.ToString("0.000") + "  lambda = " + x.ToString("0.000") + "  dlambda = " + dlambda.ToString("0.000") + "\r\n";
                }
                txtOut.Text += "--------------------------------------------------------------------------\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
            }


            // sauver la fonction de dispersion
            FileIO F = new FileIO();
            String name = path + "@dispersion.dat";
            int nx_max = 0;
            // One sample per unit step from the first to the last measured position; both loops
            // must step identically so the array is filled exactly.
            for (double xx = liste_position_theo[0]; xx < liste_position_theo[NPOINTS_MAX - 1]; xx++) nx_max++;
            double[,] res = new double[2, nx_max];
            nx_max = 0;
            {
                double xx;
                for (xx = liste_position_theo[0]; xx < liste_position_theo[NPOINTS_MAX - 1]; xx++)
                {
                    double p_ref = (a4 * xx * xx * xx * xx + a3 * xx * xx * xx + a2 * xx * xx + a1 * xx + a0);
                    double p_ref_Neon = (a4p * xx * xx * xx * xx + a3p * xx * xx * xx + a2p * xx * xx + a1p * xx + a0p);
                    // Row 0 is the final dispersion wavelength and row 1 is its departure from the
                    // straight-line fit at the same position.
                    res[0, nx_max] = p_ref;
                    res[1, nx_max] = p_ref - p_ref_Neon;
                    nx_max++;
                }
                F.SauveSpectre(name, res);
            }
        }

        // Neon ou LN2 : pas d'etalon
        public void l_compute_polyA_neon(double[] etoile, double[] neon, double pixel_size, double pos_line_ref, ref double a4, ref double a3, ref double a2, ref double a1, ref double a0, ref double rms, int ordre_final, ref double[] liste_lambda, ref double[] liste_position, string path, ref int nb, bool flag_uv, double RV, System.Windows.Forms.TextBox txtOut)
        {

            // Combines absorption lines measured in etoile for the blue part with emission lines
            // measured in neon for the red part, and fits them together. Lines predicted off the
            // usable range are dropped. On return nb holds the number of points actually measured,
            // and liste_lambda and liste_position hold them in their first nb slots. RV shifts
            // only the star wavelengths.
            double lambda = 0.0;      //add 28/03/2017
            double center = 0.0;
            int xmin, xmax, first_pic = 0;
            const int NPOINTS_MAX = 13;
            double[] liste_lambda_ref = new double[NPOINTS_MAX];
            double[] liste_position_theo = new double[NPOINTS_MAX];
            liste_lambda = new double[NPOINTS_MAX];  // add 28/03/2017
            liste_position = new double[NPOINTS_MAX];

            int type_fit = 2;  /* 1 si lin, 2 si poly2, 3 si poly3 */
            double[] sigma = new double[NPOINTS_MAX];

            double[] A = new double[5];
            MathLib ml = new MathLib();

            // nuv and neuv are set again in both branches below. neuv is how many leading entries
            // are star lines, and nuv is the end of the whole list.
            int nuv = 7;

            double m = 5.4 / pixel_size;

            // définition de lambda_ref

            // HELIUM HDELTA 17
            liste_lambda_ref[0] = 3889.05;
            liste_position_theo[0] = 871 * m;
            sigma[0] = 1;
            liste_lambda_ref[1] = 3970.08;
            liste_position_theo[1] = 908 * m;
            sigma[1] = 1;
            liste_lambda_ref[2] = 4101.75;
            liste_position_theo[2] = 970 * m;
            sigma[2] = 1;
            liste_lambda_ref[3] = 4340.48;
            liste_position_theo[3] = 1081 * m;
            sigma[3] = 1;
            liste_lambda_ref[4] = 4861.34;
            liste_position_theo[4] = 1324 * m;
            sigma[4] = 1;
            liste_lambda_ref[5] = 6562.81;
            liste_position_theo[5] = 2115 * m;
            sigma[5] = 1;

            liste_lambda_ref[6] = 6868.0;
            liste_position_theo[6] = 2258 * m;
            sigma[6] = 1;

            A[0] = A[1] = A[2] = A[3] = A[4] = 0.0;
            // The predicting quadratic is fitted on the first seven table entries before the
            // wavelength list is replaced below. The count is given as 7 because only seven
            // entries are filled at this point.
            ml.fitPoly(7, type_fit, liste_lambda_ref, liste_position_theo, sigma, A, ref rms);

            /* UV  et Visible */
            double cel = 299792.458;
            int neuv = 6;

            // With flag_uv, six star wavelengths and seven emission wavelengths are used, 13
            // entries in all. Without it, the two shortest star wavelengths are dropped, giving
            // four star and seven emission entries, 11 in all.
            if (flag_uv)
            {
                nuv = 13;
                neuv = 6;

                // loi NOUVELLE : identique avec visible
                liste_lambda_ref[0] = 3835.39 * (1 + RV / cel);
                liste_lambda_ref[1] = 3889.05 * (1 + RV / cel);
                liste_lambda_ref[2] = 3970.08 * (1 + RV / cel);
                liste_lambda_ref[3] = 4101.75 * (1 + RV / cel);
                liste_lambda_ref[4] = 4340.48 * (1 + RV / cel);
                liste_lambda_ref[5] = 4861.34 * (1 + RV / cel);
                liste_lambda_ref[6] = 5400.56;
                liste_lambda_ref[7] = 5944.83;
                liste_lambda_ref[8] = 6266.49;
                liste_lambda_ref[9] = 6506.53;
                liste_lambda_ref[10] = 6598.95;
                liste_lambda_ref[11] = 6717.04;
                liste_lambda_ref[12] = 6929.47;
            }
            else
            {
                nuv = 11;
                neuv = 4;
                // sans les 2 uv 
                liste_lambda_ref[0] = 3970.08 * (1 + RV / cel);
                liste_lambda_ref[1] = 4101.75 * (1 + RV / cel);
                liste_lambda_ref[2] = 4340.48 * (1 + RV / cel);
                liste_lambda_ref[3] = 4861.34 * (1 + RV / cel);
                liste_lambda_ref[4] = 5400.56;
                liste_lambda_ref[5] = 5944.83;
                liste_lambda_ref[6] = 6266.49;
                liste_lambda_ref[7] = 6506.53;
                liste_lambda_ref[8] = 6598.95;
                liste_lambda_ref[9] = 6717.04;
                liste_lambda_ref[10] = 6929.47;
            }


            double line_position = pos_line_ref;
            // Same anchor as table entry 5: predictions are shifted so that position lands at
            // pos_line_ref + 1.
            double ref_position = 2115 * m;  //raie 17 HALPHA   
            nb = 0;
            int nbbon = 0;
            int itbois = 0;
            for (int i = 0; i < neuv; i++)
            {  /* partie U.V */

                // calculer la position des raies C1   (futures ou passees)                 
                double xx = (A[4] * liste_lambda_ref[i] * liste_lambda_ref[i] * liste_lambda_ref[i] * liste_lambda_ref[i] + A[3] * liste_lambda_ref[i] * liste_lambda_ref[i] * liste_lambda_ref[i] + A[2] * liste_lambda_ref[i] * liste_lambda_ref[i] + A[1] * liste_lambda_ref[i] + A[0]);
                xx = xx + line_position - ref_position + 1.0;
                double delta;
                // Window factor by pixel size: 2.0 below 6, 1.78 from 6 up to 8, and 1.2 from 8
                // up.
                if (pixel_size < 6) delta = 2.0;
                else if (pixel_size >= 6.0 && pixel_size < 8.0) delta = 1.78;
                else delta = 1.2;
                // A line predicted within delta * 10 pixels of the start is treated as absent. For
                // example, with delta 2.0 anything before pixel 20 is skipped. No point is stored,
                // but nb still advances.
                if (xx < delta * 10.0)
                {   // raie non présente (passée ou future)                
                    nb++;
                    continue;
                }
                int iuu = (int)Math.Round(xx);
                // The coarse half-width truncates: 8 pixels for delta 2.0, 7 for 1.78 (7.12), and
                // 4 for 1.2 (4.8).
                int it = (int)(delta * 4.0);
                int xmin1 = iuu - it;
                int xmax1 = iuu + it;

                // !!! etoile à la place de neon : gere la position post DiCon 
                line_pos_absorption0(etoile, xmin1, xmax1, ref first_pic);
                // Logs the window edges relative to the found peak, and the peak minus 1.
                int i330 = xmin1 - first_pic;
                int i340 = xmax1 - first_pic;
                int i3417 = first_pic - 1;
                txtOut.Text = txtOut.Text + "|  " + i330.ToString() + "  |  " + i3417.ToString() + "  |  " + i340.ToString() + "  |\r\n";

                // The center-fit half-width is (int)(delta * 4.2): 8, 7 or 5 pixels. itbois keeps
                // the last value used here for the closing message.
                it = (int)(delta * 4.2);
                xmin = first_pic - it;
                xmax = first_pic + it;
                line_pos_absorption(etoile, xmin, xmax, ref lambda, ref center);

                // !!! etoile à la place de neon : gere la position post DiCon 
                liste_position_theo[nbbon] = center;
                sigma[nbbon] = 1;
                liste_lambda[nbbon] = liste_lambda_ref[nb];
                liste_position[nbbon] = center - 1;
                nb++;
                nbbon++;
                itbois = it;
            }
            // From here nb counts only kept points, and the emission points are appended after
            // them.
            nb = nbbon;

            // Neon
            for (int i = neuv; i < nuv; i++)
            {
                // Predicted with the same quadratic as the star lines, fitted before the
                // wavelength list was replaced.
                double cx = (A[4] * liste_lambda_ref[i] * liste_lambda_ref[i] * liste_lambda_ref[i] * liste_lambda_ref[i] + A[3] * liste_lambda_ref[i] * liste_lambda_ref[i] * liste_lambda_ref[i] + A[2] * liste_lambda_ref[i] * liste_lambda_ref[i] + A[1] * liste_lambda_ref[i] + A[0]);

                cx = cx + line_position - ref_position + 1;

                double delta = 2.5;

                if (pixel_size > 8) delta = 1.5;
                // Stops at the first emission line predicted within delta * 7 pixels of the end of
                // neon (17.5 or 10.5 pixels). Because this is a break, no later entry is tried
                // either.
                if (cx > neon.Length - delta * 7.0) break;

                // Entries 11 and 12 get a wider coarse window, ±12 or ±7 pixels against ±8 or ±5.
                // Without flag_uv, nuv is 11, so every emission entry takes the narrower window.
                if (i < 11)
                {
                    int iuu = (int)Math.Round(cx);
                    int it = (int)(delta * 3.5);
                    xmin = iuu - it;
                    xmax = iuu + it;
                    line_pos_emission(neon, xmin, xmax, ref first_pic);
                }
                else
                {
                    int iuu = (int)Math.Round(cx);
                    int it = (int)(delta * 5.0);
                    xmin = iuu - it;
                    xmax = iuu + it;
                    line_pos_emission(neon, xmin, xmax, ref first_pic);
                }

                int i2 = xmin - first_pic;
                int i3 = xmax - first_pic;
                int i7 = first_pic - 1;
                txtOut.Text = txtOut.Text + "|  " + i2.ToString() + "  |  " + i7.ToString() + "  |  " + i3.ToString() + "  |\r\n";
                int it1 = (int)(delta * 4.2);

                xmin = first_pic - it1;
                xmax = first_pic + it1;

                // Centers emission lines with line_pos on neon, in a window of ±10 or ±6 pixels
                // around the found peak.
                line_pos(neon, xmin, xmax, ref lambda, ref center);
                liste_position_theo[nb] = center;
                sigma[nb] = 1;
                liste_lambda[nb] = liste_lambda_ref[i];
                liste_position[nb] = center - 1;
                nb++;
            }

            if (Global.LANGUE == "FR")
            {
                txtOut.Text += "Ajustement gaussien sur : +/-" + itbois.ToString() + " pixels  \r\n";
            }
            else
            {
                txtOut.Text += "Gaussian fit on : +/-" + itbois.ToString() + " pixels  \r\n";
            }
            type_fit = 1;  /* 1 si lin, 2 si poly2, 3 si poly3 */
            A[0] = A[1] = A[2] = A[3] = A[4] = 0.0;
            // Both fits use the first nb points and liste_lambda, which holds only the lines
            // actually measured, not the whole reference list.
            ml.fitPoly(nb, type_fit, liste_position_theo, liste_lambda, sigma, A, ref rms);
            double a4p, a3p, a2p, a1p, a0p;
            a4p = A[4];
            a3p = A[3];
            a2p = A[2];
            a1p = A[1];
            a0p = A[0];

            // polynome ordre 2, 3 ou 4

            type_fit = ordre_final;
            A[0] = A[1] = A[2] = A[3] = A[4] = 0.0;
            ml.fitPoly(nb, type_fit, liste_position_theo, liste_lambda, sigma, A, ref rms);
            a4 = A[4];
            a3 = A[3];
            a2 = A[2];
            a1 = A[1];
            a0 = A[0];
            // Sets the range of the saved table to run from the first kept star point to the last
            // kept emission point. It needs at least one measured point, since index nuv - 1 is
            // read below.
            nuv = nb;

            // affichage
            {
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Loi de dispersion inverse  \r\n";
                else txtOut.Text = txtOut.Text + "Reciprocical inverse dispersion equation  \r\n";
                txtOut.Text = txtOut.Text + "Coefficient a4 : " + a4.ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a3 : " + a3.ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a2 : " + a2.ToString("0.000000E00") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a1 : " + a1.ToString("0.00000") + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficient a0 : " + a0.ToString("0.000") + "\r\n";
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Ecart d'ajustement en longueur d'onde\r\n";
                else txtOut.Text = txtOut.Text + "Fitting deviation (wavelength)\r\n";
                double x, lambda1, dlambda;
                for (int i = 0; i < nb; i++)
                {
                    // Full polynomial at each measured position; dlambda is its deviation from the
                    // point's wavelength, RV-shifted for star lines.
                    x = A[4] * liste_position_theo[i] * liste_position_theo[i] * liste_position_theo[i] * liste_position_theo[i] + A[3] * liste_position_theo[i] * liste_position_theo[i] * liste_position_theo[i] + A[2] * liste_position_theo[i] * liste_position_theo[i] + A[1] * liste_position_theo[i] + A[0];
                    lambda1 = liste_lambda[i];
                    dlambda = lambda1 - x;
                    int ipp = i + 1;
                    double pt = liste_position_theo[i] - 1.0;
                    txtOut.Text = txtOut.Text + "point #" + ipp.ToString() + "  x = " + pt.ToString("0.000") + "  lambda = " + x.ToString("0.000") + "  dlambda = " + dlambda.ToString("0.000") + "\r\n";
                }


                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (en angstroms)\r\n";
                else txtOut.Text = txtOut.Text + "RMS : " + rms.ToString("0.000000") + " (in angstroms)\r\n";
                txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
            }

            FileIO F = new FileIO();
            String name = path + "@dispersion.dat";
            int nx_max = 0;
            // One sample per unit step across the measured range; both loops must step the same
            // way to match the allocated size.
            for (double xx = liste_position_theo[0]; xx < liste_position_theo[nuv - 1]; xx++) nx_max++;
            double[,] res = new double[2, nx_max];
            nx_max = 0;
            {
                double xx;
                for (xx = liste_position_theo[0]; xx < liste_position_theo[nuv - 1]; xx++)
                {
                    double p_ref = (a4 * xx * xx * xx * xx + a3 * xx * xx * xx + a2 * xx * xx + a1 * xx + a0);
                    double p_ref_Neon = (a4p * xx * xx * xx * xx + a3p * xx * xx * xx + a2p * xx * xx + a1p * xx + a0p);

                    // Row 0 is the final wavelength and row 1 is its difference from the linear
                    // fit at the same position.
                    res[0, nx_max] = p_ref;
                    res[1, nx_max] = p_ref - p_ref_Neon;
                    nx_max++;
                }
                F.SauveSpectre(name, res);
            }
        }

    }
}
