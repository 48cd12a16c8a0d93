/*
 * Three spectral utilities: a PSF measurement over a rectangular image zone, reddening applied to
 * or removed from a FITS spectrum, and generation of a flat synthetic spectrum. Each method runs
 * its work in a try block. It reports any exception in a message box and returns false, and it
 * also returns false when the helper it calls reports a failure. Text shown to the user is in
 * French or English, chosen from Global.LANGUE. Outputs are written under path, with the name
 * followed by the FITS extension or by .txt.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace dalsavan
{
    partial class Spectro
    {
        //------------------------------------------------------------------
        // Mesure de la PSF dans la zone (x1, x2, y1, y2) d'une image
        // Le resultat est affiche et ecrit dans path + nom + ".txt"
        //------------------------------------------------------------------
        public bool compute_psf(string path, IMAGE image, string nom, int x1, int x2, int y1, int y2)
        {
            try
            {
                Processing pr = new Processing();
                double fwhmx = 0.0, fwhmy = 0.0, posx = 0.0, posy = 0.0, fond = 0.0, integrale = 0.0;

                // The measured values come back through the ref arguments; on failure nothing is
                // written or shown.
                if (!pr.compute_psf(image, x1, y1, x2, y2, ref fwhmx, ref fwhmy, ref posx, ref posy, ref fond, ref integrale))
                    return false;

                string s;
                if (Global.LANGUE == "FR")
                {
                    // Values are formatted with the current culture, so the decimal separator in
                    // the file follows the system settings.
                    s = "Position X = " + posx.ToString("0.00") + "\r\n"
                        + "Position Y = " + posy.ToString("0.00") + "\r\n"
                        + "FWHM X = " + fwhmx.ToString("0.00") + " pixels\r\n"
                        + "FWHM Y = " + fwhmy.ToString("0.00") + " pixels\r\n"
                        + "Fond = " + fond.ToString("0.0") + "\r\n"
                        + "Intégrale = " + integrale.ToString("0.0") + "\r\n";
                }
                else
                {
                    s = "X position = " + posx.ToString("0.00") + "\r\n"
                        + "Y position = " + posy.ToString("0.00") + "\r\n"
                        + "FWHM X = " + fwhmx.ToString("0.00") + " pixels\r\n"
                        + "FWHM Y = " + fwhmy.ToString("0.00") + " pixels\r\n"
                        + "Background = " + fond.ToString("0.0") + "\r\n"
                        + "Integral = " + integrale.ToString("0.0") + "\r\n";
                }

                // The file is written before the message box is shown, so it already exists while
                // the dialog is open; an existing file of that name is overwritten.
                StreamWriter sw = new StreamWriter(path + nom + ".txt");
                sw.Write(s);
                sw.Close();

                MessageBox.Show(s, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }

        //------------------------------------------------------------------
        // Correction (correction = true) ou application de l'extinction
        // interstellaire E(B-V) a un profil (loi de Cardelli, Clayton & Mathis 1989, Rv = 3.1)
        //------------------------------------------------------------------
        public bool ComputeInterstellarExtinction(string path, string nom_in, string nom_out, double ebv, bool correction, TextBox txtOut)
        {
            try
            {
                string fichier_entree = path + nom_in + Global.FITS;
                FileIO fio = new FileIO();
                int nb_data = 0;
                // ChargeSpectreFits fills fio.spectre with nb_data rows of wavelength and
                // intensity; any nonzero return stops the method before anything is logged.
                if (fio.ChargeSpectreFits(fichier_entree, ref nb_data) != 0) return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + fichier_entree + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Input spectrum: " + fichier_entree + "\r\n";

                double rv = 3.1;
                for (int i = 0; i < nb_data; i++)
                {
                    // Wavelength is taken in angstroms, so 10000/lambda gives inverse microns:
                    // 6563 gives x = 1.524, which falls in the optical branch with y = -0.296.
                    double x = 10000.0 / fio.spectre[i, 0];     // micron^-1
                    double a, b;
                    // Below x = 1.1 the infrared power law is used, from 1.1 to 3.3 the optical
                    // polynomials in y = x - 1.82, and above 3.3 the ultraviolet formula.
                    if (x < 1.1)
                    {
                        a = 0.574 * Math.Pow(x, 1.61);
                        b = -0.527 * Math.Pow(x, 1.61);
                    }
                    else if (x <= 3.3)
                    {
                        double y = x - 1.82;
                        a = 1.0 + y * (0.17699 + y * (-0.50447 + y * (-0.02427 + y * (0.72085 + y * (0.01979 + y * (-0.77530 + y * 0.32999))))));
                        b = y * (1.41338 + y * (2.28305 + y * (1.07233 + y * (-5.38434 + y * (-0.62251 + y * (5.30260 + y * -2.09002))))));
                    }
                    else
                    {
                        double fa = 0.0, fb = 0.0;
                        // The far-ultraviolet terms fa and fb stay zero between 3.3 and 5.9, so
                        // they only change the result beyond 5.9.
                        if (x > 5.9)
                        {
                            double y = x - 5.9;
                            fa = -0.04473 * y * y - 0.009779 * y * y * y;
                            fb = 0.2130 * y * y + 0.1207 * y * y * y;
                        }
                        a = 1.752 - 0.316 * x - 0.104 / ((x - 4.67) * (x - 4.67) + 0.341) + fa;
                        b = -3.090 + 1.825 * x + 1.206 / ((x - 4.62) * (x - 4.62) + 0.263) + fb;
                    }
                    // The extinction is E(B-V) (Rv a + b) in magnitudes. One magnitude scales the
                    // intensity by 10^0.4 = 2.512, which multiplies it when correcting and divides
                    // it when reddening, so the two modes undo each other for the same ebv.
                    double ext = ebv * (rv * a + b);                // magnitudes
                    if (correction)
                        fio.spectre[i, 1] = fio.spectre[i, 1] * Math.Pow(10.0, 0.4 * ext);
                    else
                        fio.spectre[i, 1] = fio.spectre[i, 1] * Math.Pow(10.0, -0.4 * ext);
                }

                string fichier_sortie = path + nom_out + Global.FITS;
                if (fio.SauveSpectreFits(fichier_sortie, nb_data) != 0) return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + fichier_sortie + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Output spectrum: " + fichier_sortie + "\r\n";
                // Moving the caret to the end and scrolling keeps the newest line visible;
                // DoEvents lets the window repaint during a long run of calls.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }

        //------------------------------------------------------------------
        // Profil synthetique plat : intensite constante de lambda1 a lambda2 par pas
        //------------------------------------------------------------------
        public bool l_fill(string path, string nom_out, double lambda1, double lambda2, double pas, double intensite)
        {
            try
            {
                FileIO fio = new FileIO();

                int n = 0;
                // The first pass only counts points so the array can be sized, and the second pass
                // repeats the same accumulation, so it fills exactly n rows. For 4000 to 4010 by
                // steps of 2, n is 5 (4000 to 4008), because lambda2 itself is excluded.
                for (double lbd = lambda1; lbd < lambda2; lbd += pas)
                    n++;

                fio.spectre = new double[n, 2];
                n = 0;
                for (double lbd = lambda1; lbd < lambda2; lbd += pas)
                {
                    fio.spectre[n, 0] = lbd;
                    fio.spectre[n, 1] = intensite;
                    n++;
                }

                if (fio.SauveSpectreFits(path + nom_out + Global.FITS, n) != 0) return false;
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }
    }
}
