/*
 * Runs spectrum operations on spectra kept as FITS or .dat files and logs progress to a TextBox
 * supplied by the calling form. Most methods build file names as path + base name + optional
 * 1-based index + extension, load the data into a new FileIO object's two-column spectre array
 * (column 0 wavelength, column 1 intensity), transform or measure it, and write a result file or a
 * text line. Series methods check that every indexed input exists before processing any, so a
 * missing file stops the run before output starts. Failures show a MessageBox and return false,
 * and true means the work finished. The registration methods rely on l_correl4, l_correl4_bis and
 * l_math from the same partial class.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace dalsavan
{
    partial class Processing2
    {
        //======================================================================================================
        // calcul la largeur equivalente
        //
        public bool l_ew(string path, string nom_in, int nb, double lambda1, double lambda2, int nb_point_continuum, double delta_jd, string ew_out, TextBox txtOut)
        {
            // Computes an equivalent width for each of the spectra nom_in1..nom_in{nb}. It finds
            // the pixels bounding [lambda1, lambda2] and averages nb_point_continuum pixels at
            // each edge to get two continuum anchors. It then interpolates the continuum across
            // the band, sums the fractional depth (1 - flux/continuum) and scales by the
            // wavelength step. Each result is written as a "jd width" line to ew_out.dat and
            // echoed to txtOut.
            try
            {
                FileIO o_fileio = new FileIO();
                Processing o_processing = new Processing();

                // met les lambda dans le bon sens
                if (lambda2 < lambda1)
                {
                    // Swapping lets the caller give the band edges in either order. The search for
                    // number2 below starts at number1, which only works when lambda1 <= lambda2.
                    double buf;
                    buf = lambda2;
                    lambda2 = lambda1;
                    lambda1 = buf;
                }

                // verif si fichier exist
                for (int k = 1; k <= nb; k++)
                {
                    // For example, path "D:\obs\", nom_in "star" and k = 3 give "D:\obs\star3"
                    // followed by Global.FITS.
                    string fn = path + nom_in + k.ToString() + Global.FITS;
                    // Every file is checked before the output file is created, so a missing index
                    // returns false without writing anything.
                    if (!File.Exists(fn))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier " + fn + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("File " + fn + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                MathUtil o_mathutil = new MathUtil();


                // The StreamWriter(string) constructor creates the file or overwrites an existing
                // one with the same name.
                StreamWriter sw = new StreamWriter(path + ew_out + ".dat");


                int nb_point = nb_point_continuum;

                for (int k = 1; k <= nb; k++)
                {
                    // charge spectre
                    // --------------
                    string fn = path + nom_in + k.ToString() + Global.FITS;
                    int number_point = 0;
                    // A nonzero return from ChargeSpectreFits is treated as a load failure and
                    // ends the method with false.
                    if (o_fileio.ChargeSpectreFits(fn, ref number_point) != 0)
                        return false;

                    // determine les pixels de référence
                    int number1 = 0;
                    // If no sample reaches lambda2, number2 stays 0, and the summation loop below
                    // then runs only when number1 is also 0.
                    int number2 = 0;
                    for (int j = 0; j < number_point; j++)
                    {
                        // Takes the first pixel whose wavelength is at or above lambda1, which
                        // relies on ascending wavelengths. For example, wavelengths 6550.0, 6550.5
                        // and 6551.0 with lambda1 = 6550.3 give number1 = 1.
                        if (o_fileio.spectre[j, 0] >= lambda1)
                        {
                            number1 = j;
                            break;
                        }
                    }

                    // The search starts at number1 because lambda2 is at least lambda1 after the
                    // swap.
                    for (int j = number1; j < number_point; j++)
                    {
                        if (o_fileio.spectre[j, 0] >= lambda2)
                        {
                            number2 = j;
                            break;
                        }
                    }



                    // recherche le niveau moyen pour le continuum en lambda1
                    double niv1 = 0.0;
                    double lam1 = 0.0;
                    // The blue continuum window is pixel number1 and the pixels just below it. For
                    // example, nb_point = 3 and number1 = 100 average pixels 100, 99 and 98 in
                    // both flux and wavelength.
                    for (int j = 0; j < nb_point; j++)
                    {
                        niv1 += o_fileio.spectre[number1 - j, 1];
                        lam1 += o_fileio.spectre[number1 - j, 0];
                    }
                    niv1 /= nb_point;
                    lam1 /= nb_point;

                    // recherche le niveau moyen pour le continuum en lambda2
                    double niv2 = 0.0;
                    double lam2 = 0.0;
                    // The red continuum window is pixel number2 and the pixels just above it, so
                    // it starts at the band's last pixel.
                    for (int j = 0; j < nb_point; j++)
                    {
                        niv2 += o_fileio.spectre[number2 + j, 1];
                        lam2 += o_fileio.spectre[number2 + j, 0];
                    }
                    niv2 /= nb_point;
                    lam2 /= nb_point;


                    // calcul la LE
                    double le = 0;
                    // Both band edges are included, so the sum covers number2 - number1 + 1
                    // pixels.
                    for (int j = number1; j <= number2; j++)
                    {
                        double lbd = o_fileio.spectre[j, 0];

                        // interpole le niveau du continuum
                        double cont = 0;
                        // interpol_2p fills cont from the two anchor points (lam1, niv1) and
                        // (lam2, niv2), evaluated at this pixel's wavelength lbd.
                        o_mathutil.interpol_2p(lam1, niv1, lam2, niv2, lbd, ref cont);

                        // ajoute
                        le += (1.0 - o_fileio.spectre[j, 1] / cont) / 1.0;
                    }

                    // on suppose que les marrches des lambda sont constants
                    double step_lbd = o_fileio.spectre[number1 + 1, 0] - o_fileio.spectre[number1, 0];

                    le *= step_lbd;


                    // delta_jd is subtracted from the header's mid-exposure Julian date, so the
                    // caller can shorten the time column by a fixed offset.
                    double jd = o_fileio.header_profil.jd_mid - delta_jd;

                    txtOut.Text += fn + "  ->  (" + jd.ToString() + "  ,  " + le.ToString("0.0000") + ")\r\n";

                    // The output line holds the date and the width with four decimals.
                    // double.ToString uses the current culture, so the decimal separator depends
                    // on it.
                    string s1 = jd.ToString() + " " + le.ToString("0.0000");
                    sw.WriteLine(s1);

                }

                // The writer is flushed and closed only after every spectrum in the series has
                // been processed.
                sw.Flush();
                sw.Close();

            }
            catch (Exception e)
            {
                // Any exception, from file access, array indexing or the UI, is shown with its
                // message and turned into a false return.
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }
        //======================================================================================================



        //======================================================================================================
        // calcul la temperature d'exitation
        //
        public bool l_temperature(string path, string nom_in, int nb, double lambda11, double lambda12, double lambda21, double lambda22, double delta_jd, string ew_out, TextBox txtOut)
        {
            // Estimates a colour temperature for each spectrum in the series from two wavelength
            // bands. For each band it takes the mean flux and the mean wavelength in microns, then
            // inverts the Wien approximation of Planck's law. One "jd temperature" line per
            // spectrum goes to ew_out.dat and to txtOut.
            try
            {
                FileIO o_fileio = new FileIO();
                Processing o_processing = new Processing();

                // met les lambda dans le bon sens
                if (lambda12 < lambda11)
                {
                    // Each band's edges are put in ascending order separately, because the second
                    // search of each pair starts from the first one's index.
                    double buf;
                    buf = lambda12;
                    lambda12 = lambda11;
                    lambda11 = buf;
                }
                if (lambda22 < lambda21)
                {
                    double buf;
                    buf = lambda22;
                    lambda22 = lambda21;
                    lambda21 = buf;
                }

                // verif si fichier exist
                for (int k = 1; k <= nb; k++)
                {
                    string fn = path + nom_in + k.ToString() + Global.FITS;
                    if (!File.Exists(fn))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier " + fn + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("File " + fn + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                MathUtil o_mathutil = new MathUtil();


                // The output file is created or overwritten only after every input has been found.
                StreamWriter sw = new StreamWriter(path + ew_out + ".dat");


                // This is the same value as C2 in l_planck, which is annotated in K.microns there,
                // so the band wavelengths below are converted to microns before use.
                double c2 = 14387.69;

                for (int k = 1; k <= nb; k++)
                {
                    // charge spectre
                    // --------------
                    string fn = path + nom_in + k.ToString() + Global.FITS;
                    int number_point = 0;
                    if (o_fileio.ChargeSpectreFits(fn, ref number_point) != 0)
                        return false;

                    // determine les pixels de référence
                    int numer11 = 0;
                    int numer12 = 0;
                    for (int j = 0; j < number_point; j++)
                    {
                        if (o_fileio.spectre[j, 0] >= lambda11)
                        {
                            numer11 = j;
                            break;
                        }
                    }

                    for (int j = numer11; j < number_point; j++)
                    {
                        if (o_fileio.spectre[j, 0] >= lambda12)
                        {
                            numer12 = j;
                            break;
                        }
                    }

                    // Band 2 bounds are found the same way, searching independently from the start
                    // of the array.
                    int numer21 = 0;
                    int numer22 = 0;
                    for (int j = 0; j < number_point; j++)
                    {
                        if (o_fileio.spectre[j, 0] >= lambda21)
                        {
                            numer21 = j;
                            break;
                        }
                    }

                    for (int j = numer21; j < number_point; j++)
                    {
                        if (o_fileio.spectre[j, 0] >= lambda22)
                        {
                            numer22 = j;
                            break;
                        }
                    }

                    // calcul la temp
                    double n11 = 0.0;
                    double b11 = 0.0;
                    int tot_1 = 0;
                    // Both ends are included, and tot_1 counts the pixels, which gives the divisor
                    // for the two means.
                    for (int j = numer11; j <= numer12; j++)
                    {
                        n11 += o_fileio.spectre[j, 1];
                        b11 += o_fileio.spectre[j, 0];
                        tot_1++;
                    }

                    double nm1 = n11 / tot_1;
                    // Dividing by 10000 turns the mean wavelength into microns to match c2, the
                    // same conversion l_planck uses.
                    double bm1 = b11 / tot_1 / 10000.0;


                    double n21 = 0.0;
                    double b21 = 0.0;
                    int tot_2 = 0;
                    for (int j = numer21; j <= numer22; j++)
                    {
                        n21 += o_fileio.spectre[j, 1];
                        b21 += o_fileio.spectre[j, 0];
                        tot_2++;
                    }

                    double nm2 = n21 / tot_2;
                    double bm2 = b21 / tot_2 / 10000.0;


                    // Under the Wien approximation, F1/F2 × (λ1/λ2)^5 equals exp(c2/T × (1/λ2 -
                    // 1/λ1)), which gives ratio here.
                    double ratio = nm1 / nm2 * Math.Pow(bm1 / bm2, 5.0);
                    // Worked case: nm1 = 2, nm2 = 1, bm1 = 0.4 and bm2 = 0.6 give ratio = 2 ×
                    // (2/3)^5 ≈ 0.2634 with ln ≈ -1.334. The numerator is 23979.5 - 35969.2 =
                    // -11989.7, so T ≈ 8988 K.
                    double temperature = (c2 / bm2 - c2 / bm1) / Math.Log(ratio);


                    // The same date offset is applied as in l_ew.
                    double jd = o_fileio.header_profil.jd_mid - delta_jd;

                    // The temperature is logged and written with one decimal.
                    txtOut.Text += fn + "  ->  (" + jd.ToString() + "  ,  " + temperature.ToString("0.0") + ")\r\n";

                    string s1 = jd.ToString() + " " + temperature.ToString("0.0");
                    sw.WriteLine(s1);

                }

                sw.Flush();
                sw.Close();

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }
        //======================================================================================================



        //======================================================================================================
        // ajuste sur une reference donnée
        public bool l_register(string path, string nom_in, string nom_reference, string nom_out, int nb, double lambda1, double lambda2, TextBox txtOut)
        {
            // Aligns each spectrum nom_in{k} to the single spectrum nom_reference. l_correl4
            // measures a wavelength shift over [lambda1, lambda2], the spectrum is reloaded and
            // translated by that shift, and the result is saved as nom_out{k}. The log reports the
            // shift with its sign reversed.
            try
            {
                FileIO o_fileio = new FileIO();
                Processing o_processing = new Processing();
                Processing2 o_processing2 = new Processing2();

                // met les lambda dans le bon sens
                if (lambda2 < lambda1)
                {
                    // The band edges are ordered before being passed to l_correl4.
                    double buf;
                    buf = lambda2;
                    lambda2 = lambda1;
                    lambda1 = buf;
                }

                // verif si fichier exist
                for (int k = 1; k <= nb; k++)
                {
                    // As in the other series methods, every input is checked before any shift is
                    // computed or any file is written.
                    string fn = path + nom_in + k.ToString() + Global.FITS;
                    if (!File.Exists(fn))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier " + fn + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("File " + fn + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                for (int k = 1; k <= nb; k++)
                {
                    string nom_in2 = nom_in + k.ToString();
                    // The same reference name is used for every k, so all spectra are aligned to
                    // one spectrum rather than to their neighbours.
                    string nom_ref2 = nom_reference;
                    double delta_lambda = 0.0;

                    // cherche le decalage a appliquer sur le spectre
                    l_correl4(path, nom_in2, nom_ref2, lambda1, lambda2, ref delta_lambda, k, txtOut);

                    // charge le spectre et applaque le décalage
                    string fn = path + nom_in + k.ToString() + Global.FITS;
                    int number = 0;
                    // The spectrum is reloaded from disk into o_fileio after the correlation and
                    // before the translation.
                    if (o_fileio.ChargeSpectreFits(fn, ref number) != 0)
                        return false;


                    // icorrection is sized to the loaded point count and handed to
                    // TranslateSpectre together with spectre and the shift.
                    int[] icorrection = new int[number];
                    o_processing.TranslateSpectre(o_fileio.spectre, icorrection, delta_lambda);

                    // ecrit le spectre corrigé
                    string fn_out = path + nom_out + k.ToString() + Global.FITS;
                    // SauveSpectreFits writes o_fileio's spectrum data, with number points, to the
                    // indexed output name.
                    o_fileio.SauveSpectreFits(fn_out, number);

                    // The sign is reversed only for the log line, after the shift has already been
                    // applied.
                    delta_lambda = -delta_lambda;
                    if (Global.LANGUE == "FR")
                        txtOut.Text += fn + "  ->  " + fn_out + "   (décalage =  " + delta_lambda.ToString("0.000") + " A)\r\n";
                    else
                        txtOut.Text += fn + "  ->  " + fn_out + "   (shift =  " + delta_lambda.ToString("0.000") + " A)\r\n";
                }


            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }
        //======================================================================================================



        //======================================================================================================
        // ajuste sur une reference donnée
        public bool l_register_bis(string path, string nom_in, string nom_reference, string nom_out, int nb, double lambda1, double lambda2, string reponse_name, TextBox txtOut)
        {
            // Registers the series against the first spectrum instead of the reference directly.
            // The shift l_correl4_bis measures for file 1 becomes the zero point delta_lambda0,
            // and files 2..nb are translated by their own shift minus that zero point. No nom_out
            // file is written for index 1. When reponse_name is non-empty, l_math is run with code
            // 3 on each input and with code 4 on each output.
            try
            {
                FileIO o_fileio = new FileIO();
                Processing o_processing = new Processing();
                Processing2 o_processing2 = new Processing2();

                // met les lambda dans le bon sens
                if (lambda2 < lambda1)
                {
                    double buf;
                    buf = lambda2;
                    lambda2 = lambda1;
                    lambda1 = buf;
                }

                // verif si fichier exist
                for (int k = 1; k <= nb; k++)
                {
                    string fn = path + nom_in + k.ToString() + Global.FITS;
                    if (!File.Exists(fn))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier " + fn + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("File " + fn + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }


                // Logs the ordered band used for correlation.
                txtOut.Text += "(" + lambda1.ToString() + ",  " + lambda2.ToString() + ")\r\n";


                // delta_lambda0 lives outside the loop, so file 1's shift is still available for
                // every later index.
                double delta_lambda0 = 0.0;
                for (int k = 1; k <= nb; k++)
                {
                    string nom_in2 = nom_in + k.ToString();
                    string nom_ref2 = nom_reference;
                    double delta_lambda = 0.0;

                    // cherche le decalage a appliquer sur le spectre
                    l_correl4_bis(path, nom_in2, nom_ref2, lambda1, lambda2, ref delta_lambda, k, txtOut);

                    // For index 1 a zero shift is logged by definition, and the file is neither
                    // translated nor saved.
                    if (k == 1)
                    {
                        delta_lambda0 = delta_lambda;
                        double decalage = 0.0;
                        if (Global.LANGUE == "FR")
                            txtOut.Text += "Fichier " + k.ToString() + "  ->  " + decalage.ToString("0.000") + " A\r\n";
                        else
                            txtOut.Text += "File #" + k.ToString() + "  ->  " + decalage.ToString("0.000") + " A\r\n";

                    }
                    else
                    {
                        // The l_math call with code 3 runs after this file's shift has been
                        // measured and before it is reloaded. Input and output are the same name,
                        // so it works on nom_in{k} itself.
                        if (reponse_name.Length != 0)
                        {
                            string nom = nom_in2;
                            l_math(path, nom, reponse_name, nom, 3);
                        }


                        // Worked case: delta_lambda0 = 0.40 and delta_lambda = 0.55 translate the
                        // spectrum by 0.15, and the log then shows -0.150 A.
                        double delta_lambda_x = delta_lambda - delta_lambda0;

                        // charge le spectre et applaque le décalage
                        string fn = path + nom_in + k.ToString() + Global.FITS;
                        int number = 0;
                        // Reloading after l_math means the translation acts on whatever l_math
                        // wrote to the input file.
                        if (o_fileio.ChargeSpectreFits(fn, ref number) != 0)
                            return false;


                        int[] icorrection = new int[number];
                        // The relative shift, not the raw measured shift, is applied here.
                        o_processing.TranslateSpectre(o_fileio.spectre, icorrection, delta_lambda_x);

                        // ecrit le spectre corrigé
                        string fn_out = path + nom_out + k.ToString() + Global.FITS;
                        o_fileio.SauveSpectreFits(fn_out, number);

                        //==========
                        // sauvegarde sous la forme d'un image FITS
                        if (reponse_name.Length != 0)
                        {
                            string nom = nom_out + k.ToString();
                            l_math(path, nom, reponse_name, nom, 4);
                        }
                        //==========

                        delta_lambda_x = -delta_lambda_x;
                        if (Global.LANGUE == "FR")
                            txtOut.Text += "Fichier " + k.ToString() + "  ->  " + delta_lambda_x.ToString("0.000") + " A\r\n";
                        else
                            txtOut.Text += "File #" + k.ToString() + "  ->  " + delta_lambda_x.ToString("0.000") + " A\r\n";

                    }

                }


            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }
        //======================================================================================================




        //======================================================================================================
        //======================================================================================================
        // Construit une courbe de planck
        //======================================================================================================
        //======================================================================================================
        public bool l_planck(string path, string nom_out, double temperature, double lambda1, double lambda2, double pas, TextBox txtOut)
        {
            // Generates a synthetic blackbody spectrum for the given temperature from lambda1 up
            // to, but not including, lambda2 in steps of pas, and saves it as nom_out FITS. A
            // first pass counts the points so the array has exactly that size, and a second pass
            // with identical stepping fills it.
            try
            {
                FileIO o_fileio = new FileIO();

                // calcule le nombre de points
                int npc = 0;
                // Worked case: lambda1 = 4000, lambda2 = 4010 and pas = 2.5 give 4000, 4002.5,
                // 4005 and 4007.5, so npc = 4, because the strict < excludes 4010. With lambda2 <=
                // lambda1, npc is 0.
                for (double lbd = lambda1; lbd < lambda2; lbd += pas)
                    npc++;

                // charge les données dans un tableau
                o_fileio.spectre = new double[npc, 2];


                // The constants are used in the micron-based form of Planck's law noted in their
                // unit comments.
                double C1 = 37398.76;    // W.microns^4.m^-2
                double C2 = 14387.69;    // K.microns

                // npc is reset so it serves as the write index and ends equal to the counted size.
                npc = 0;
                for (double lbd = lambda1; lbd < lambda2; lbd += pas)
                {
                    double lbd2 = lbd / 10000.0;   // la formule tient compte des micrones
                    // Planck's law: C1 / λ^5 / (exp(C2/(λT)) - 1). For example, λ = 0.5 µm and T =
                    // 5800 K give C2/(λT) ≈ 4.961, exp - 1 ≈ 141.7 and C1/λ^5 ≈ 1196760, so the
                    // intensity is about 8.44e3.
                    double spt0 = C1 / Math.Pow(lbd2, 5.0) * (1.0 / (Math.Exp(C2 / lbd2 / temperature) - 1.0));

                    // Column 0 keeps the wavelength in the caller's units. Only the formula works
                    // in microns.
                    o_fileio.spectre[npc, 0] = lbd;
                    o_fileio.spectre[npc, 1] = spt0;
                    npc++;

                }


                string fn_out = path + nom_out + Global.FITS;
                // npc now equals the number of points filled, which is the count SauveSpectreFits
                // is told to write.
                o_fileio.SauveSpectreFits(fn_out, npc);

                if (Global.LANGUE == "FR")
                    txtOut.Text += "Courbe de Planck : " + fn_out + "\r\n";
                else
                    txtOut.Text += "Planck curve: " + fn_out + "\r\n";

                // Moving the caret to the end scrolls the log to its newest line, and DoEvents
                // lets the form repaint before control returns.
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




        //======================================================================================================
        //======================================================================================================
        // Generate dispersion file
        //======================================================================================================
        //======================================================================================================
        public bool disersion_file(string path, double A0, double A1, double A2, double A3, double A4, TextBox txtOut)
        {
            // Writes a dispersion table to dispersion.lst in path. For each pixel i from 1 to
            // 4999, the quartic A0 + A1·i + … + A4·i^4 gives a wavelength. Only rows strictly
            // between 3700 and 9000 are kept, each with i, that value and the difference to the
            // value at i+1.
            try
            {
                // The file name is fixed, so each call overwrites the previous table in the same
                // folder.
                string fileDisp = path + "dispersion.lst";
                StreamWriter w_disp = new StreamWriter(fileDisp);
                
                String String1;
                for (int i = 1; i < 5000; ++i)
                {
                    double j = (double)i;
                    // Worked case: A0 = 4000, A1 = 2 and the other coefficients 0 give posi1 =
                    // 4020 at i = 10, and the next pixel gives 4022, so the step written is
                    // 2.0000.
                    double posi1 = j * j * j * j * A4 + j * j * j * A3 + j * j * A2 + j * A1 + A0;
                    if (posi1 > 3700 && posi1 < 9000)
                    {
                        // Only the local j moves to i + 1 for the difference. The loop counter i
                        // is unaffected.
                        j = j + 1;
                        double posi2 = j * j * j * j * A4 + j * j * j * A3 + j * j * A2 + j * A1 + A0 - posi1;
                        // Each row is the pixel, the wavelength with three decimals and the
                        // per-pixel step with four, using the current culture's decimal separator.
                        String1 = i.ToString() + " " + posi1.ToString("0.000") + " " + posi2.ToString("0.0000");
                        w_disp.WriteLine(String1);
                    }
  
                }

              

                w_disp.Flush();
                w_disp.Close();


                if (Global.LANGUE == "FR")
                    txtOut.Text += "Ecriture " + fileDisp + "\r\n";
                else
                    txtOut.Text += "Write: " + fileDisp + "\r\n";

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








        //======================================================================================================
        //======================================================================================================
        // convert name to name
        //======================================================================================================
        //======================================================================================================
        public bool l_name2name(string path, string nom_in, string nom_out, int number, int first_index, TextBox txtOut)
        {
            // Renumbers a series: nom_in{first_index}..nom_in{number} are loaded and saved as
            // nom_out1, nom_out2 and so on, stopping at the first missing input. Each copy goes
            // through ChargeSpectreFits and SauveSpectreFits, so the output is rewritten by FileIO
            // rather than copied byte for byte.
            try
            {
                string fn_in = path + nom_in + Global.FITS;

                FileIO o_fileio = new FileIO();


                // This method clears the log before starting, whereas most methods here append to
                // it.
                txtOut.Text = "";

                // Worked case: first_index = 5 and number = 8 run k = 1..4, read files 5..8 and
                // write files 1..4. If number < first_index, nothing is done and the result is
                // true.
                for (int k = 1; k <= number - first_index + 1; k++)
                {
                    int number2 = k + first_index - 1;

                    string name1 = path + nom_in + number2.ToString() + Global.FITS;
                    // A gap in the numbering ends the loop quietly with true, keeping the files
                    // already written.
                    if (!File.Exists(name1))
                        break;


                    // charge l'image
                    int number_point = 0;
                    if (o_fileio.ChargeSpectreFits(name1, ref number_point) != 0)
                        return false;



                    // number2 is reused for the output index, which always starts at 1.
                    number2 = k;
                    string name2 = path + nom_out + number2.ToString() + Global.FITS;
                    o_fileio.SauveSpectreFits(name2, number_point);


                    txtOut.Text += name1 + "  ---> " + name2 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }


            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }
        //======================================================================================================


        //======================================================================================================
        // Dilate un spectre en largeur
        public bool l_expand(string path, string nom_in, string nom_out, int nb_y, double coef, ref FITS_2D header, TextBox txtOut)
        {
            // Turns a one-dimensional spectrum into a two-dimensional image of nb_y identical
            // rows. Each pixel is the intensity times coef, rounded to an integer, and the image
            // is written as a 32-bit FITS file with the caller's header.
            try
            {

                string s1 = path + nom_in + Global.FITS;

                FileIO o_fileio = new FileIO();
                MathUtil o_mathutil = new MathUtil();
                // IMAGE is a struct declared without new, and C# requires a struct's fields to be
                // assigned before the value is used, so each field gets a starting value here.
                IMAGE image;
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0.0;
                image.exposure = 0.0;
                image.sh = 4095;
                image.sb = 0;



                // affiche
                if (File.Exists(s1))
                {

                    // charge le spectre
                    int number_point = 0;
                    if (o_fileio.ChargeSpectreFits(s1, ref number_point) != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Spectre d'entrée : " + s1 + "\r\n";
                    else
                        txtOut.Text += "Input spectrum: " + s1 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();


                    // The buffer is laid out row by row: pixel i of row j sits at i + j ×
                    // number_point. For example, with 1000 points, i = 10 in row 2 is element
                    // 2010.
                    image.pic = new int[number_point * nb_y];
                    image.imax = number_point;
                    image.jmax = nb_y;


                    for (int i = 0; i < number_point; i++)
                    {
                        // Adding 0.5 before the int cast rounds non-negative values, because the
                        // cast truncates toward zero: 12.34 × 10 = 123.4 becomes 123. Negative
                        // values above -0.5 after scaling become 0.
                        int val = (int)(o_fileio.spectre[i, 1] * coef + 0.5);
                        for (int j = 0; j < nb_y; j++)
                        {
                            image.pic[i + j * number_point] = val;
                        }
                    }


                    // ecrit le fichier fit
                    string fn = path + nom_out + Global.FITS;
                    // A false return from writeFits32 ends the method with false. header is passed
                    // by ref from the caller.
                    if (!o_fileio.writeFits32(fn, image, header))
                        return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Image de sortie : " + fn + "\r\n";
                    else
                        txtOut.Text += "Output image: " + fn + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }
                else
                {
                    // This message is in French regardless of Global.LANGUE.
                    MessageBox.Show("Erreur : le fichier " + s1 + " n'est pas trouvé.");
                    return false;
                }

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }
        //======================================================================================================



        //======================================================================================================
        // Decale un spectre en longueur d'onde
        public bool l_shift2(string path, string nom_in, string nom_out, double delta_lambda, TextBox txtOut)
        {
            // Shifts a .dat text spectrum in wavelength by adding delta_lambda to every
            // wavelength, leaves intensities unchanged, and writes the result to nom_out.dat.
            try
            {

                string s1 = path + nom_in + ".dat";

                FileIO o_fileio = new FileIO();
                MathUtil o_mathutil = new MathUtil();



                // affiche
                if (File.Exists(s1))
                {

                    // charge le spectre
                    int number_point = 0;
                    if (o_fileio.ChargeSpectre(s1, 2, ref number_point) != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Spectre d'entrée : " + s1 + "\r\n";
                    else
                        txtOut.Text += "Input spectrum: " + s1 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();


                    // décale
                    for (int i = 0; i < number_point; i++)
                    {
                        // For example, 6562.8 with delta_lambda = 1.5 becomes 6564.3. A negative
                        // delta moves the spectrum to shorter wavelengths.
                        o_fileio.spectre[i, 0] += delta_lambda;
                    }

                    // ecrit le fichier prof
                    string fn = path + nom_out + ".dat";
                    // SauveSpectre writes the text format, matching the .dat input read by
                    // ChargeSpectre.
                    o_fileio.SauveSpectre(fn, number_point);

                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Spectre de sortie : " + fn + "\r\n";
                    else
                        txtOut.Text += "Output spectrum: " + fn + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + s1 + " n'est pas trouvé.");
                    return false;
                }

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }
        //======================================================================================================




        //======================================================================================================
        // Cree ILS microscan
        public bool l_ILS_micro(string path, string nom_in, string nom_out, double delta_lambda, TextBox txtOut)
        {
            // Resamples a .dat spectrum onto 994 output pixels. For each pixel a fixed cubic
            // polynomial gives a target wavelength, and the intensity of the nearest input sample
            // is taken if it lies within 5.0 of that target, otherwise 0. The output's first
            // column holds the pixel index 0..993 rather than a wavelength.
            try
            {

                string s1 = path + nom_in + ".dat";

                FileIO o_fileio = new FileIO();
                MathUtil o_mathutil = new MathUtil();



                // affiche
                if (File.Exists(s1))
                {

                    // charge le spectre
                    int number_point = 0;
                    if (o_fileio.ChargeSpectre(s1, 2, ref number_point) != 0)
                        return false;

                    // Log lines in this method are in French regardless of Global.LANGUE.
                    txtOut.Text += "Spectre d'entrée : " + s1 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();


                    // génère le nouveau spectre
                    double[,] s = new double[994, 2];
                    for (int i = 0; i < 994; i++)
                    {
                        // The polynomial is evaluated at the 1-based pixel number j = i + 1, while
                        // the stored index stays 0-based.
                        double j = (double)i + 1.0;
                        double lam = 15913.3473 + 0.213720028 * j
                            + 2.46184909E-5 * j * j - 5.8229637908E-9 * j * j * j - 15956.59805;

                        // cherche le pixel le + proche
                        double min = 1e10;
                        double val = 0.0;
                        // A full linear scan finds the nearest sample without assuming sorted
                        // wavelengths. The strict < keeps the first of two equally close samples.
                        for (int k = 0; k < number_point; k++)
                        {
                            double dif = Math.Abs(o_fileio.spectre[k, 0] - lam);
                            if (dif < min)
                            {
                                min = dif;
                                val = o_fileio.spectre[k, 1];
                            }
                        }

                        s[i, 0] = (double)i;
                        // Targets farther than 5.0 from every input wavelength get zero intensity
                        // instead of a distant value.
                        if (min < 5.0)
                            s[i, 1] = val;
                        else
                            s[i, 1] = 0;
                    }


                    number_point = 994;
                    // spectre is replaced with a 994-row array so that SauveSpectre writes the
                    // resampled data.
                    o_fileio.spectre = new double[number_point, 2];
                    for (int i = 0; i < 994; i++)
                    {
                        o_fileio.spectre[i, 0] = s[i, 0];
                        o_fileio.spectre[i, 1] = s[i, 1];
                    }



                    // ecrit le fichier prof
                    string fn = path + nom_out + ".dat";
                    o_fileio.SauveSpectre(fn, number_point);

                    txtOut.Text += "Spectre de sortie : " + fn + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + s1 + " n'est pas trouvé.");
                    return false;
                }

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }
        //======================================================================================================






        //======================================================================================================
        // Efface un segment de spectre
        public bool l_erase(string path, string nom_in, string nom_out, double lambda1, double lambda2, TextBox txtOut)
        {
            // Sets the intensity to zero for every sample whose wavelength lies in [lambda1,
            // lambda2], keeps all wavelengths, and saves the result as nom_out FITS.
            try
            {

                string s1 = path + nom_in + Global.FITS;

                FileIO o_fileio = new FileIO();
                MathUtil o_mathutil = new MathUtil();



                // affiche
                if (File.Exists(s1))
                {

                    // charge le spectre
                    int number_point = 0;
                    if (o_fileio.ChargeSpectreFits(s1, ref number_point) != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Spectre d'entrée : " + s1 + "\r\n";
                    else
                        txtOut.Text += "Input spectrum: " + s1 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // met les lambda dans le bon sens
                    if (lambda1 > lambda2)
                    {
                        // The swap makes the order of the two limits irrelevant.
                        double bb;
                        bb = lambda1;
                        lambda1 = lambda2;
                        lambda2 = bb;
                    }

                    // efface
                    for (int i = 0; i < number_point; i++)
                    {
                        double lk = o_fileio.spectre[i, 0];
                        // Both limits are inclusive. For example, lambda1 = 6560 and lambda2 =
                        // 6565 zero the samples at 6560.0 and 6565.0 as well as those between.
                        if (lk >= lambda1 && lk <= lambda2)
                            o_fileio.spectre[i, 1] = 0.0;
                    }

                    // ecrit le fichier resultat
                    string fn = path + nom_out + Global.FITS;
                    o_fileio.SauveSpectreFits(fn, number_point);


                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Spectre de sortie : " + fn + "\r\n";
                    else
                        txtOut.Text += "Output spectrum: " + fn + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + s1 + " n'est pas trouvé.");
                    return false;
                }

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }
        //======================================================================================================



        //======================================================================================================
        // Calcul le module d'un spectre
        public bool l_abs(string path, string nom_in, string nom_out, TextBox txtOut)
        {
            // Replaces each intensity with its absolute value and saves the result as nom_out
            // FITS. Wavelengths are unchanged.
            try
            {

                string s1 = path + nom_in + Global.FITS;

                FileIO o_fileio = new FileIO();
                MathUtil o_mathutil = new MathUtil();



                // affiche
                if (File.Exists(s1))
                {

                    // charge le spectre
                    int number_point = 0;
                    if (o_fileio.ChargeSpectreFits(s1, ref number_point) != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Spectre d'entrée : " + s1 + "\r\n";
                    else
                        txtOut.Text += "Input spectrum: " + s1 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();


                    // valeur absolue
                    for (int i = 0; i < number_point; i++)
                    {
                        double lk = o_fileio.spectre[i, 0];
                        // For example, -3.2 becomes 3.2 and 0 stays 0.
                        o_fileio.spectre[i, 1] = Math.Abs(o_fileio.spectre[i, 1]);
                    }

                    // ecrit le fichier resultat
                    string fn = path + nom_out + Global.FITS;
                    o_fileio.SauveSpectreFits(fn, number_point);


                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Spectre de sortie : " + fn + "\r\n";
                    else
                        txtOut.Text += "Output spectrum: " + fn + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + s1 + " n'est pas trouvé.");
                    return false;
                }

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }
        //======================================================================================================



        //======================================================================================================
        // Moyenne et mediane d'un spectre
        public bool l_mean_median(string path, string nom_in, double lambda1, double lambda2, TextBox txtOut)
        {
            // Reports the mean and the median of the intensities whose wavelengths lie in
            // [lambda1, lambda2], inclusive, in txtOut only. No file is written.
            try
            {

                string s1 = path + nom_in + Global.FITS;

                FileIO o_fileio = new FileIO();
                MathUtil o_mathutil = new MathUtil();

                double median = 0.0;
                double moyenne = 0.0;


                // affiche
                if (File.Exists(s1))
                {

                    // charge le spectre
                    int number_point = 0;
                    if (o_fileio.ChargeSpectreFits(s1, ref number_point) != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Spectre analysé : " + s1 + "\r\n";
                    else
                        txtOut.Text += "Analysed spectrum: " + s1 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // met les lambda dans le bon sens
                    if (lambda1 > lambda2)
                    {
                        // Ordering the limits lets the caller give the range either way round.
                        double bb;
                        bb = lambda1;
                        lambda1 = lambda2;
                        lambda2 = bb;
                    }


                    // ajuste le tableau
                    int number = 0;
                    double sum = 0.0;
                    // The first pass counts and sums the samples in range, so the array built
                    // below can be sized exactly.
                    for (int i = 0; i < number_point; i++)
                    {
                        double lk = o_fileio.spectre[i, 0];
                        if (lk >= lambda1 && lk <= lambda2)
                        {
                            sum += o_fileio.spectre[i, 1];
                            number++;
                        }
                    }

                    // moyenne
                    moyenne = sum / number;


                    // construit le tableau
                    double[] val = new double[number];
                    int k = 0;
                    // The second pass uses the same inclusive test as the first, so k ends equal
                    // to number.
                    for (int i = 0; i < number_point; i++)
                    {
                        double lk = o_fileio.spectre[i, 0];
                        if (lk >= lambda1 && lk <= lambda2)
                        {
                            val[k] = o_fileio.spectre[i, 1];
                            k++;
                        }
                    }

                    // mediane
                    Processing o_processing = new Processing();
                    // hmedian receives val by ref, and its return value is reported as the median.
                    median = o_processing.hmedian(ref val);



                    // result
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Moyenne : " + moyenne.ToString("0.0000") + "        Médiane : " + median.ToString("0.0000") + "\r\n";
                    else
                        txtOut.Text += "Mean : " + moyenne.ToString("0.0000") + "        Median : " + median.ToString("0.0000") + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + s1 + " n'est pas trouvé.");
                    return false;
                }

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }
        //======================================================================================================


        //======================================================================================================
        // Logarithme decimal (x 2.5) d'un spectre
        public bool make_log(string path, string nom_in, string nom_out, TextBox txtOut)
        {
            // Replaces each intensity with 2.5 × log10 of itself and saves the result as nom_out
            // FITS. Zero or negative intensities, which have no logarithm, are set to 0.
            try
            {

                string s1 = path + nom_in + Global.FITS;

                FileIO o_fileio = new FileIO();
                MathUtil o_mathutil = new MathUtil();



                // affiche
                if (File.Exists(s1))
                {

                    // charge le spectre
                    int number_point = 0;
                    if (o_fileio.ChargeSpectreFits(s1, ref number_point) != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Spectre d'entrée : " + s1 + "\r\n";
                    else
                        txtOut.Text += "Input spectrum: " + s1 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();


                    // log
                    for (int i = 0; i < number_point; i++)
                    {
                        double vv = o_fileio.spectre[i, 1];

                        // For example, 100 becomes 2.5 × 2 = 5.0 and 1 becomes 0. Note that a
                        // value of 0 in the output can come from an input of 1 or from a
                        // non-positive input.
                        if (vv <= 0.0)
                            o_fileio.spectre[i, 1] = 0.0;
                        else
                            o_fileio.spectre[i, 1] = 2.5 * Math.Log10(vv);
                    }

                    // ecrit le fichier resultat
                    string fn = path + nom_out + Global.FITS;
                    o_fileio.SauveSpectreFits(fn, number_point);


                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Spectre de sortie : " + fn + "\r\n";
                    else
                        txtOut.Text += "Output spectrum: " + fn + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + s1 + " n'est pas trouvé.");
                    return false;
                }

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }
        //======================================================================================================



    }
}
