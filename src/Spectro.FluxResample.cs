/*
 * Computes atmospheric transmission curves, refraction and airmass, compares two wavelength
 * polynomials, and resamples, mirrors or flux-scales spectra read from disk. The file-based
 * methods follow one pattern. They build a name from path, base name and extension, and report
 * progress in txtOut in the language picked by Global.LANGUE. They check that the file exists and
 * load it into a new FileIO, whose spectre array (column 0 wavelength, column 1 flux) they change
 * or replace. They then save it under the result name. Exceptions are caught inside each method
 * and shown in a MessageBox. The methods share no state beyond Global settings, and their outputs
 * come from ref parameters or written files.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace dalsavan
{
    partial class Spectro
    {
        //
        //  Fonctions relatives à la réalisation de spectres
        //

        // Calcul de l'extinction atmosphérique
        public bool ComputeExtinction(double lambda1, double lambda2, double pas, double alt, double hauteur, double aod, string path, string fichier)
        {
            // Builds four transmission curves (total, Rayleigh, aerosol, and the ozone-plus-fixed
            // term) on a regular wavelength grid and saves each as a FITS file. hauteur is an
            // elevation in degrees, since the code uses 90 - hauteur as the zenith angle. alt is
            // in metres. pas must be positive, otherwise the counting loop never ends. Returns
            // false if any save fails or an exception is caught.
            try
            {
                // Paramètres d'entrée
                double H = alt/1000.0;          // altitude en km

                // The two wavelengths and the step are divided by 10000 so the formulas below run
                // on the micron scale. Row 0 of each output multiplies by 10000 again, so saved
                // wavelengths keep the caller's unit.
                lambda1 = lambda1 / 10000.0;    // microns
                lambda2 = lambda2 / 10000.0;    // microns
                pas = pas / 10000.0;            // microns
                // The swap makes lambda1 the lower bound, so a reversed range still yields points
                // instead of an empty grid.
                if (lambda1 > lambda2)
                {
                    double tempo = lambda1;
                    lambda1 = lambda2;
                    lambda2 = tempo;
                }

                // stockage du résultat complet et des composantes
                string fichierout = path + fichier + Global.FITS;
                // The three component files share the main file's name with a suffix, so one call
                // always writes four files side by side.
                string fichierout_rayleigh = path + fichier + "_rayleigh" + Global.FITS;
                string fichierout_ozone = path + fichier + "_ozone" + Global.FITS;
                string fichierout_aerosol = path + fichier + "_aerosol" + Global.FITS;

                // calcul pour chaque pas
                int index = 0;
                // comptage
                for (double lambda = lambda1; lambda <= lambda2; lambda += pas)
                {
                    // Counts grid points to size the arrays. With inputs 4000, 4010 and 5 the loop
                    // visits 0.4, 0.4005 and 0.401, giving 3. Floating-point accumulation may drop
                    // the last point, but the fill loop repeats the same arithmetic and therefore
                    // visits the same count.
                    index++;
                }

                // Each array is 2 x N: row 0 holds the wavelength and row 1 the transmission, the
                // layout handed to SauveSpectreFits.
                double[,] extinction = new double[2, index];
                double[,] rayleigh = new double[2, index];
                double[,] aerosol = new double[2, index];
                double[,] ozone = new double[2, index];

                FileIO fio = new FileIO();

                // index is reset so the fill loop writes from column 0. The loop header is
                // identical to the counting loop, which keeps index within the allocated width.
                index = 0;
                for (double lambda = lambda1; lambda <= lambda2;lambda+=pas)
                {
                    double l = 10000 * lambda;
                    // Index depends on lambda^-2, and its square scales the Rayleigh term. At
                    // lambda = 0.55, lambda^-2 = 3.306, giving 0.23465 + 0.7541 + 0.0247 = 1.0135.
                    double Index = 0.23465 + 107.6 / (146.0 - Math.Pow(lambda, -2.0)) + 0.93161 / (41.0 - Math.Pow(lambda, -2.0));
                    // The Rayleigh term falls as lambda^-4 and decays with altitude through
                    // exp(-H/7.996). At 0.55 with H = 0: 0.0094977 x 10.93 x 1.0271 = about 0.107
                    // in magnitude units.
                    double ext_r = 0.0094977 * Math.Pow(lambda, -4) * Math.Exp(-H / 7.996) * Index * Index;

                    // Fx peaks at 0.14 at 0.59 micron and falls exponentially on both sides.
                    // ext_a1 simplifies to 2.5 x 0.14 x Fx x log10(e) = 0.152 x Fx, so about 0.021
                    // at the peak.
                    double Fx = 0.14 * Math.Exp(-15.0 * Math.Abs(lambda - 0.59));
                    double Fx2 = Math.Exp(-0.14 * Fx);
                    double ext_a1 = -2.5 * Math.Log10(Fx2);

                    double co3 = 0.3; // Centimetres

                    double ext_o = 0.0;
                    double ext_o2 = 0.0;

                    // Ozone applies only below 0.365 micron; above that ext_o and ext_o2 stay 0.
                    // The term is a Gaussian centred on 0.175 micron, scaled by the fixed column
                    // co3.
                    if (lambda < 0.365)
                    {
                        ext_o2 = 24700.0 * Math.Exp(-Math.Pow(lambda - 0.175, 2.0) / 0.002);
                        ext_o = 1.11 * co3 * ext_o2;
                    }

                    // ext_a adds the ozone term to the term peaking at 0.59; this sum is the one
                    // whose transmission goes into the _ozone file.
                    double ext_a = ext_a1 + ext_o;

                    // 2.5 x log10(exp(v)) equals 1.0857 x v. At 0.55 micron the ratio is 1, so aod
                    // = 0.1 gives 0.109. The -1.3 power raises the value at shorter wavelengths.
                    double ext_a3 = 2.5 * Math.Log10(Math.Exp(aod * Math.Pow(lambda / 0.55, -1.3)));
                    double ext = ext_a3 + ext_a + ext_r + 0.0;

                    // Airmass from elevation: the cosine of 90 - hauteur equals sin(hauteur), and
                    // the small exponential keeps the value finite near the horizon. hauteur = 30
                    // gives 1/(0.5 + 0.0001), about 2.0; hauteur = 90 gives about 1.
                    double mz = 1.0 / (Math.Cos(90.0 * Math.PI / 180.0 - hauteur * Math.PI / 180.0) + 0.025 * Math.Exp(-11.0 * Math.Cos(90.0 * Math.PI / 180.0 - hauteur * Math.PI / 180.0)));

                    // Each transmission is 10^(-0.4 x airmass x extinction), treating extinctions
                    // as magnitudes per airmass. For instance ext = 0.2 at mz = 2 gives 10^-0.16,
                    // about 0.69.
                    double T_aerosol = Math.Pow(10.0, -0.4 * mz * ext_a3);
                    double T_aerosol2 = Math.Pow(10.0, -0.4 * mz * ext_a);
                    double T_rayleigh = Math.Pow(10.0, -0.4 * mz * ext_r);
                    double T_extinction = Math.Pow(10.0, -0.4 * mz * ext);

                    // The main file gets the total. The _aerosol file gets only the aod-driven
                    // term ext_a3. The _ozone file gets ext_a, that is ext_a1 plus ozone.
                    extinction[0, index] = l;
                    extinction[1, index] = T_extinction;

                    rayleigh[0, index] = l;
                    rayleigh[1, index] = T_rayleigh;

                    aerosol[0, index] = l;
                    aerosol[1, index] = T_aerosol;

                    ozone[0, index] = l;
                    ozone[1, index] = T_aerosol2;

                    index++;
                }

                // The header is cleared once before the four saves. A failed save returns false at
                // once, leaving any files already written on disk.
                fio.clear_header_profil();
                if (!fio.SauveSpectreFits(fichierout, extinction)) return false;
                if (!fio.SauveSpectreFits(fichierout_rayleigh, rayleigh)) return false;
                if (!fio.SauveSpectreFits(fichierout_ozone, ozone)) return false;
                if (!fio.SauveSpectreFits(fichierout_aerosol, aerosol)) return false;
            }
            catch (System.Exception error)
            {
                // Any exception, for example while writing files, is reported to the user and
                // turns into a false result.
                MessageBox.Show("Erreur : " + error.Message);
                return false;
            }

            return true;
        }

        // Comparaison des polynomes
        public void ComparaisonPoly(string path, double A0ref, double A1ref, double A2ref, double A3ref, double A4ref, double A0comp, double A1comp, double A2comp, double A3comp, double A4comp,
            double x1, double x2, double step, TextBox txtOut)
        {
            // Compares two quartic polynomials, reference and compared, sampled from x1 to x2 by
            // step. It lists each point's offset from the mean shift, prints the mean shift and
            // RMS, and writes both curves to text files in path. step must be positive for the
            // loops to end.
            try
            {
                double sum = 0.0;
                int nb = 0;
                txtOut.Text = "Coordonnée X      Longueur d'onde (A)       Ecart (A)\r\n";
                for (double currX = x1; currX <= x2; currX += step)
                {
                    // Every loop writes out the same quartic evaluation. Any change to the formula
                    // must be made in all four loops, or the listed, averaged and saved values
                    // disagree.
                    double lref = A0ref + A1ref * currX + A2ref * (currX * currX) + A3ref * (currX * currX * currX) + A4ref * (currX * currX * currX * currX);
                    double lcomp = A0comp + A1comp * currX + A2comp * (currX * currX) + A3comp * (currX * currX * currX) + A4comp * (currX * currX * currX * currX);
                    double delta = lcomp - lref;
                    sum += delta;
                    nb++;
                }
                // m is the mean difference compared minus reference. If x1 > x2 no point is
                // visited, nb is 0 and m becomes NaN through the double division.
                double m = sum / nb;
                double some = 0;
                double some2 = 0;
                nb = 0;
                for (double currX = x1; currX <= x2; currX += step)
                {
                    double lref = A0ref + A1ref * currX + A2ref * (currX * currX) + A3ref * (currX * currX * currX) + A4ref * (currX * currX * currX * currX);
                    double lcomp = A0comp + A1comp * currX + A2comp * (currX * currX) + A3comp * (currX * currX * currX) + A4comp * (currX * currX * currX * currX);
                    // Second pass: residuals with the mean shift removed. If ref = 4000 + 2x and
                    // comp = 4001 + 2x, every delta is 1 - 1 = 0, so the table shows zeros and
                    // sigma is 0.
                    double delta = lcomp - lref - m;
                    some += delta;
                    some2 += (delta * delta);
                    // Appending to Text rebuilds the whole box content on each point, so long
                    // ranges grow slower as the text lengthens.
                    txtOut.Text += currX.ToString(".###") + "                    " + lref.ToString("0.00000") + "                     " + delta.ToString("0.00000")  + "\r\n";
                    nb++;
                }
                double mean = some / nb;
                // sigma is the population RMS, sqrt(mean of squares - square of mean). Abs keeps
                // rounding from feeding a tiny negative into Sqrt; mean is near zero because m was
                // already removed.
                double sigma = Math.Sqrt(Math.Abs((some2 / nb) - mean * mean));

                // sauvegarde des deux fichiers
                StreamWriter fichier = new StreamWriter(path + "@disp_ref.dat");
                // Each line holds X with four decimals and the reference value. The compared curve
                // follows in a second file of the same format.
                for (double currX = x1; currX <= x2; currX += step)
                {
                    double lref = A0ref + A1ref * currX + A2ref * (currX * currX) + A3ref * (currX * currX * currX) + A4ref * (currX * currX * currX * currX);
                    string dataLine = currX.ToString(".0000") + " " + lref.ToString("0.########");
                    fichier.WriteLine(dataLine);
                }
                fichier.Flush();
                fichier.Close();
                fichier = new StreamWriter(path + "@disp_comp.dat");
                for (double currX = x1; currX <= x2; currX += step)
                {
                    double lcomp = A0comp + A1comp * currX + A2comp * (currX * currX) + A3comp * (currX * currX * currX) + A4comp * (currX * currX * currX * currX);
                    string dataLine = currX.ToString(".0000") + " " + lcomp.ToString("0.########");
                    fichier.WriteLine(dataLine);
                }
                fichier.Flush();
                fichier.Close();
                txtOut.Text += "\r\n";
                // The summary reports m, the mean shift, and sigma, the scatter around it, both in
                // angstroms.
                txtOut.Text += "Ecart moyen = " + m.ToString(".0000") +" A       RMS : " + sigma.ToString("0.0000") +" A\r\n";
            }
            catch (System.Exception error)
            {
                MessageBox.Show("Erreur : " + error.Message);
            }
        }

        // FACTEUR DE REFRACTION ATMOSPHERIQUE 
        public bool ComputeRefraction(double hauteur, double temperature, double pression, double humidite, double lambda, ref double R, ref double indice, ref double masse)
        {
            // Returns the refraction R, the refraction index indice and the airmass masse through
            // ref. Inputs are elevation in degrees and temperature in Celsius (turned into kelvin
            // as TEH). Humidity is a percentage, and pressure shares the units of the vapour term
            // PSH subtracted from it.
            try
            {
                // Facteur de refraction
                double z = 90.0 - hauteur;
                // From z in radians come the airmass Secz and an angle Tgz whose tangent is
                // sqrt(Secz^2 - 1). R then uses a tangent consistent with the airmass formula. At
                // hauteur 30, Secz is about 2.0 and tan(Tgz) is about 1.732, i.e. tan 60 degrees.
                z = z * Math.PI / 180.0;

                // Facteur de masse
                double Secz = 1.0 / (Math.Cos(z) + 0.025 * Math.Exp(-11.0 * Math.Cos(z)));

                // Calcul tg(z) après Secz : c'est mieux ainsi !!!
                double Tgz = Math.Atan2(Math.Sqrt(Secz * Secz - 1.0), 1.0);

                // longeur d'onde en microns
                double sgm = 10000.0 / lambda;

                // Température en kelvins
                double TEH = 273.15 + temperature;


                // Vapeur d'eau pour des températures positives
                double sat = Math.Log((humidite + 0.01) / 100.0);

                // The +0.01 offset on the previous line keeps the logarithm finite at zero
                // humidity (ln 0.0001 = -9.21). When sat is 0 (100 % humidity) the expression
                // reduces exactly to temperature, and lower humidity pulls temp4 below it.
                double temp4 = 238.3 * ((temperature + 238.3) * (sat) + 17.2694 * (temperature)) / ((temperature + 238.3) * (17.2694 - sat) - 17.2694 * (temperature));
                // factor is a fifth-degree polynomial in temp4, so the vapour term rises steeply
                // as temp4 increases.
                double factor = 4.50874 + 0.341724 * temp4 + 0.0106778 * temp4*temp4 + 0.000184889 * temp4*temp4*temp4 + 0.0000238294 * temp4*temp4*temp4*temp4 + 0.0000000203447 * temp4*temp4*temp4*temp4*temp4;
                // PSH is subtracted from pression to form HPC, so each term of the index uses its
                // own share of the pressure.
                double PSH = 1.333224 * factor;
     


                // Pression
                double HPC = pression - PSH;

                // Coefficient de refraction
                double coef1 = 0.001254 * (273.15 + temperature) / 273.15;

                // Coefficient d'index
                double coef2 = 1.0;

                // Index atmosphérique
                double indice1 = (1 +HPC * (0.000000579 - 0.0009325 / TEH + 0.25844 / (TEH * TEH))) * HPC / TEH;
                // indice1 comes from HPC and indice3 from PSH, both divided by TEH. Below, each is
                // weighted by its own function of sgm = 10000/lambda, the same
                // reciprocal-wavelength quantity squared as X in ComputeRefraction2.
                double indice3 = (1 +PSH * (1 + 0.00037 * PSH) * (-0.00237321 + 2.23366 / TEH - 710.792 / (TEH * TEH) + 75141 / (TEH * TEH * TEH))) * PSH / TEH;
                 // The 1e-8 factor makes indice a value just above 1; only N = indice - 1 matters
                 // to R.
                 indice = (1 + 0.00000001 * ((2371.34 + 683939.7 / (130.0 - sgm * sgm) + 4547.3 / (38.9 - sgm * sgm)) * indice1 + (6487.31 + 58.058 * sgm * sgm - 0.71150 * Math.Pow(sgm, 4) + 0.88510 * Math.Pow(sgm, 6)) * indice3));

               
                // Résultat
                double N = indice - 1;
                // Two-term series in tan z. The first term dominates; the cubic term matters only
                // at low elevation where tan z is large. coef1 grows linearly with temperature,
                // and coef2 = 1 leaves the result unscaled.
                R = coef2 * N * (1 - coef1 ) * Math.Tan(Tgz) - coef2 * N * (coef1 - N / 2.0) * Math.Tan(Tgz) * Math.Tan(Tgz) * Math.Tan(Tgz);

                // Facteur de refraction et masse d'air
                R = 206264.80624709670 * R;
                // masse is the same Secz that set the tangent, so R and masse stay consistent for
                // a given elevation.
                masse = Secz;
            }
            catch (System.Exception error)
            {
                MessageBox.Show("Erreur : " + error);
            }

            return true;
        }

        // FACTEUR DE REFRACTION ATMOSPHERIQUE 
        public bool ComputeRefraction2(double hauteur, double temperature, double pression, double humidite, double lambda, ref double R, ref double indice, ref double masse)
        {
                // Same inputs and ref outputs as ComputeRefraction, but uses a different index
                // formula. Vapour pressure is chosen by temperature sign, and R is computed
                // directly from the index. lamb converts lambda by /10000 like ComputeExtinction.
                try
                {
                    double lamb = lambda / 10000.0;

                    // Calcul de l'indice de refraction à partir de avec la formule Ciddor (1998)
                    // remplace la formule de Edlen d 1953, pour l'eau
                    // formule Ciddor 1998, publication SPIE

                    // Température en kelvins
                    double TEH = 273.15 + temperature;
                    // The ten w coefficients are used only in the temperature >= 0 branch.
                    double w0 = 1167.05214528;
                    double w1 = -724213.167032;
                    double w2 = -17.0738469401;
                    double w3 = 12020.8247025;
                    double w4 = -3232555.03223;
                    double w5 = 14.9151086135;
                    double w6 = -4823.26573616;
                    double w7 = 405113.405421;
                    double w8 = -0.238555575678;
                    double w9 = 650.175348448;


                    double a0 = 0.0;
                    double a1 = 0.0;
                    double a2 = 0.0;

                    double Pc = 0.0;
                    double Ta = 0.0;

                    // Temperature selects the vapour model: the w-coefficient formula at or above
                    // 0 and the ice branch below. Pc from either feeds the moist correction to
                    // indice.
                    if (temperature >= 0)
                    {
                        double omega = TEH + w8 / (TEH - w9);
                        a0 = omega * omega + w0 * omega + w1;
                        a1 = w2 * omega * omega + w3 * omega + w4;
                        a2 = w5 * omega * omega + w6 * omega + w7;
                        // Xw is a root of a0 X^2 + a1 X + a2 = 0 written as 2c/(-b + sqrt(b^2 -
                        // 4ac)), the form that avoids cancellation when b is large. Pc scales Xw^4
                        // by the humidity fraction.
                        double Xw = 2.0 * a2 / (-a1 + Math.Sqrt(a1 * a1 - 4 * a0 * a2));
                        Pc = 1000000.0 * Math.Pow(Xw, 4.0) * humidite / 100.0;
                        Ta = Pc / 100.0;
                    }
                    else
                    {
                        // Données en glace
                        double lnP_re = -13.928169;
                        // Ice branch: teta is TEH over 273.16, so at TEH = 273.16 the exponent is
                        // 0 and Pc = 611.657 x humidite / 100.
                        double M = 34.7078238;
                        double teta = TEH / 273.16;
                        double expon = lnP_re * (1 - Math.Pow(teta, -1.5)) + M * (1 - Math.Pow(teta, -1.25));
                        Pc = 611.657 * Math.Exp(expon) * humidite / 100.0;
                        Ta = Pc / 100.0;
                    }

                    // indice de l'air

                    double k0 = 8342.54;
                    double k1 = 2406147.0;
                    double k2 = 15998.0;
                    double k3 = 96095.43;
                    double k4 = 0.601;
                    double k5 = 0.00972;
                    double k6 = 0.003661;


                    // X = 1/lamb^2 drives the dispersion term reSinv. P1 multiplies pression by
                    // 100, and Pws is a pressure and temperature correction.
                    double X = 1.0 / (lamb * lamb);
                    double P1 = 100.0 * pression;
                    double reSinv = 1 + 1e-8 * (k0 + k1 / (130 - X) + k2 / (38.9 - X));
                    double Pws = (1 + 1e-8 * (k4 - k5 * temperature) * P1) / (1.0 + k6 * temperature);


                    // indice is first the dry-air index scaled by P1 and Pws; the next line
                    // subtracts a term proportional to Pc for water vapour.
                    indice = 1 + P1 * (reSinv - 1.0) * Pws / k3;
                    indice = indice - 1e-10 * (292.75 / (temperature + 273.15)) * (3.7345 - 0.0401 * X) * Pc;


                    double z = 90.0 - hauteur;
                    z = z * Math.PI / 180.0;

                    // Same airmass and tangent construction as ComputeRefraction, so masse matches
                    // between the two methods.
                    double SEC_Z = 1.0 / (Math.Cos(z) + 0.025 * Math.Exp(-11.0 * Math.Cos(z)));

                    // Calcul tg(z) après Secz : c'est mieux ainsi !!!
                    double Tg_Z = Math.Atan2(Math.Sqrt(SEC_Z * SEC_Z - 1.0), 1.0);


                    // R = k(n^2 - 1)/(2n^2) x tan z. With n = 1.0003 the factor (n^2 - 1)/(2n^2)
                    // is about 0.0003, so R is about 61.8 x tan z; 61.8 at 45 degrees.
                    R = 206265.0 * (indice * indice - 1.0) / 2.0 / (indice * indice) * Math.Tan(Tg_Z);
                    masse = SEC_Z;


            }
            catch (System.Exception error)
            {
                MessageBox.Show("Erreur : " + error);
            }

            return true;
        }

        // Re-échantillonnage spectral des spectres de la série BD 
        public bool ResampleSpectre_dat(string path, string entree, double sample, string result,TextBox txtOut)
        {
            // Reads a two-column .dat spectrum and fits a spline through it. It evaluates that
            // spline on a regular grid from the first to the last wavelength with step sample, and
            // writes the result as .dat. sample must be positive, otherwise the counting loop
            // never ends.
            try
            {
                // Nom du fichier
                string filename = path + entree + ".dat";

                FileIO fio = new FileIO();
                MathUtil mu = new MathUtil();

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text += "Re-échantillonnage... \r\n";

                }
                else
                {
                    txtOut.Text += "Resampling... \r\n";
                }
                // Moving the caret and calling DoEvents lets the text box repaint before the
                // slower steps run.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // lecture des images
                if (File.Exists(filename))
                {
                    int nbdata = 0;
                    // A nonzero return code from the loader ends the method with false; no message
                    // is shown here.
                    int retour = fio.ChargeSpectre(filename, 2, ref nbdata);

                    if (retour != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Spectre d'entrée : " + filename + "\r\n";

                    }
                    else
                    {
                        txtOut.Text += "Input spectrum : " + filename + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // resampling
                    // 2014-04-08 résolution #50
                    // utilisation de spline pour calculer les Y en fonction de X à la longueur d'onde souhaitée
                    double[] x = new double[nbdata];
                    // x and y are copies of the loaded columns. xa, ya and y2a are filled by
                    // mu.spline and handed unchanged to every seval call, so spline must run
                    // first.
                    double[] y = new double[nbdata];
                    double[] y2a = new double[nbdata];
                    double[] xa = new double[nbdata];
                    double[] ya = new double[nbdata];

                    for (int i = 0; i < nbdata; i++)
                    {
                        x[i] = fio.spectre[i, 0];
                        y[i] = fio.spectre[i, 1];
                    }

                    // One spline fit serves every evaluation below; fio.spectre can be replaced
                    // afterwards because x and y keep the original data.
                    mu.spline(nbdata, x, y, xa, ya, y2a);
                  

                    // The grid spans the first and last loaded wavelengths. An empty file makes
                    // x[nbdata-1] throw, which the catch reports and turns into false.
                    double lambda1 = x[0];
                    double lambda2 = x[nbdata-1];
                    int size = 0;

                    // Counts grid points. From 4000 to 4010 with sample 2.5 the loop visits 4000,
                    // 4002.5, 4005, 4007.5 and 4010, giving 5.
                    for (double lambda = lambda1; lambda <= lambda2; lambda += sample)
                    {
                        size++;
                    }

                    // A new size x 2 array replaces the loaded one; the fill loop repeats the
                    // counting loop's arithmetic so index never passes size.
                    fio.spectre = new double[size, 2];

                    int index = 0;

                    for (double lambda = lambda1; lambda <= lambda2; lambda += sample)
                    {
                        fio.spectre[index, 0] = lambda;
                        // seval interpolates the flux at each grid wavelength from the fitted
                        // spline.
                        double FLUX = mu.seval(nbdata, lambda, x, y, xa, ya, y2a);
                        fio.spectre[index, 1] = FLUX;
                        index++;
                    }

                    nbdata = size;

                    // sauvegarde
                    string filenameresult = path + result + ".dat";
                    // nbdata was set to size just above so the save writes every resampled row.
                    fio.SauveSpectre(filenameresult, nbdata);

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Spectre de sortie : " + filenameresult + "\r\n";

                    }
                    else
                    {
                        txtOut.Text += "Output spectrum : " + filenameresult  + "\r\n";
                    }
                    txtOut.Text += "Ok. \r\n";


                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }
                else
                {
                    if (Global.LANGUE == "FR")
                    {
                        // A missing file is reported with a dialog and returns false without
                        // touching any output file.
                        MessageBox.Show("Le fichier " + filename + " n'est pas trouvé.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    }
                    else
                    {
                        MessageBox.Show("File " + filename + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }
            }
            catch (System.Exception error)
            {
                MessageBox.Show("Erreur : " + error.Message);
                return false;
            }
            return true;
        }

        // Re-échantillonnage spectral des spectres au format Fits
        public bool ResampleSpectre(string path, string entree, double sample, string result, bool flag, int mode, TextBox txtOut)
        {
            // Loads a FITS spectrum (flag true) or a .dat spectrum (flag false). It resamples with
            // step sample using a spline (mode 0) or sinc_resample (any other mode), and always
            // writes the result as FITS.
            try
            {
                // Nom du fichier
                string filename;
                // flag only chooses the extension and loader; the output name always takes the
                // FITS extension.
                if (flag)
                    filename = path + entree + Global.FITS;
                else
                    filename = path + entree + ".dat";

                FileIO fio = new FileIO();
                MathUtil mu = new MathUtil();

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text += "Re-échantillonnage... \r\n";

                }
                else
                {
                    txtOut.Text += "Resampling... \r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // lecture des images
                if (File.Exists(filename))
                {
                    int nbdata = 0;
                    if (flag)
                    {
                        int retour = fio.ChargeSpectreFits(filename, ref nbdata);

                        if (retour != 0)
                            return false;
                    }
                    else
                    {
                        int retour = fio.ChargeSpectre(filename, 2, ref nbdata);

                        if (retour != 0)
                            return false;

                        // A .dat input carries no FITS header, so the header profile held by fio
                        // is cleared before the FITS save.
                        fio.clear_header_profil();
                    }

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Spectre d'entrée : " + filename + "\r\n";

                    }
                    else
                    {
                        txtOut.Text += "Input spectrum : " + filename + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // resampling
                    if (mode == 0)
                    {
                        // 2014-04-08 résolution #50
                        // utilisation de spline pour calculer les Y en fonction de X à la longueur d'onde souhaitée
                        double[] x = new double[nbdata];
                        // Mode 0 follows the same spline path as ResampleSpectre_dat: copy the
                        // columns, fit once, count the grid, then evaluate each point.
                        double[] y = new double[nbdata];
                        double[] y2a = new double[nbdata];
                        double[] xa = new double[nbdata];
                        double[] ya = new double[nbdata];

                        for (int i = 0; i < nbdata; i++)
                        {
                            x[i] = fio.spectre[i, 0];
                            y[i] = fio.spectre[i, 1];
                        }

                        mu.spline(nbdata, x, y, xa, ya, y2a);


                        double lambda1 = x[0];
                        double lambda2 = x[nbdata - 1];
                        int size = 0;

                        for (double lambda = lambda1; lambda <= lambda2; lambda += sample)
                        {
                            size++;
                        }

                        fio.spectre = new double[size, 2];

                        int index = 0;

                        for (double lambda = lambda1; lambda <= lambda2; lambda += sample)
                        {
                            fio.spectre[index, 0] = lambda;
                            double FLUX = mu.seval(nbdata, lambda, x, y, xa, ya, y2a);
                            fio.spectre[index, 1] = FLUX;
                            index++;
                        }

                        nbdata = size;
                    }
                    else
                    {
                        // en utilisant la routine sinc_resample
                        Processing2 pr2 = new Processing2();
                        // sinc_resample receives fio.spectre by ref and may replace it. A false
                        // result ends the method with false, and nbdata is read back from the new
                        // row count.
                        if (!pr2.sinc_resample(ref fio.spectre, sample))
                            return false;
                        nbdata = fio.spectre.GetLength(0);
                        

                    }

                    // sauvegarde
                    string filenameresult = path + result + Global.FITS;
                    // nbdata now matches whichever method produced fio.spectre, so the save covers
                    // all rows.
                    fio.SauveSpectreFits(filenameresult, nbdata);

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Spectre de sortie : " + filenameresult + "\r\n";

                    }
                    else
                    {
                        txtOut.Text += "Output spectrum : " + filenameresult  + "\r\n";
                    }
                    txtOut.Text += "Ok. \r\n";


                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }
                else
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Le fichier " + filename + " n'est pas trouvé.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    }
                    else
                    {
                        MessageBox.Show("File " + filename + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }
            }
            catch (System.Exception error)
            {
                MessageBox.Show("Erreur : " + error.Message);
                return false;
            }
            return true;
        }

        // Effet miroir
        public bool MiroirSpectre(string path, string entree, double lambda, string result, TextBox txtOut)
        {
            // Reflects a FITS spectrum about the wavelength lambda and reverses the point order,
            // then saves it under result. Fluxes move with their points unchanged.
            try
            {
                // Nom du fichier
                string filename = path + entree + Global.FITS;

                FileIO fio = new FileIO();
                MathUtil mu = new MathUtil();

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text += "Effet miroir... \r\n";

                }
                else
                {
                    txtOut.Text += "Mirroring... \r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // lecture des images
                if (File.Exists(filename))
                {
                    int nbdata = 0;
                    int retour = fio.ChargeSpectreFits(filename, ref nbdata);

                    if (retour != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Spectre d'entrée : " + filename + "\r\n";

                    }
                    else
                    {
                        txtOut.Text += "Input spectrum : " + filename + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // effet miroir
                    double[,] dest = new double[nbdata, 2];

           
                    for (int i = 0; i < nbdata; i++)
                    {
                        // Reflection x' = 2 lambda - x: with lambda = 6563 a point at 6560 moves
                        // to 6566. Writing into dest keeps the source intact while the order is
                        // later reversed.
                        dest[i, 0] = 2 * lambda - fio.spectre[i, 0];
                        dest[i, 1] = fio.spectre[i, 1];

                    }

                    // Reflection turns ascending wavelengths into descending ones; reading dest
                    // backwards restores ascending order in fio.spectre.
                    for (int i = 0; i < nbdata; i++)
                    {
                        fio.spectre[i, 0] = dest[nbdata - i - 1, 0];
                        fio.spectre[i, 1] = dest[nbdata - i - 1, 1];
                    }

                    // sauvegarde
                    string filenameresult = path + result + Global.FITS;
                    fio.SauveSpectreFits(filenameresult, nbdata);

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Spectre de sortie : " + filenameresult + "\r\n";

                    }
                    else
                    {
                        txtOut.Text += "Output spectrum : " + filenameresult + "\r\n";
                    }
                    txtOut.Text += "Ok. \r\n";


                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }
                else
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Le fichier " + filename + " n'est pas trouvé.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    }
                    else
                    {
                        MessageBox.Show("File " + filename + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }
            }
            catch (System.Exception error)
            {
                MessageBox.Show("Erreur : " + error.Message);
                return false;
            }
            return true;
        }

        // Conversion de magnitude absolue --> densité de flux
        public bool FluxConverter(string path, string entree, double magnitude, string result, TextBox txtOut)
        {
            // Scales a FITS spectrum so that its mean flux near 5556 A equals the flux density for
            // the given magnitude. The rescaled spectrum is saved under result, and both computed
            // flux values are printed.
            try
            {
                // Nom du fichier
                string filename = path + entree + Global.FITS;

                FileIO fio = new FileIO();
                MathUtil mu = new MathUtil();

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text += "Conversion en densité de flux (erg/cm2/s/A)... \r\n";

                }
                else
                {
                    txtOut.Text += "Flux density conversion (erg/cm2/s/A)... \r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // lecture des images
                if (File.Exists(filename))
                {
                    int nbdata = 0;
                    int retour = fio.ChargeSpectreFits(filename, ref nbdata);

                    if (retour != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Spectre d'entrée : " + filename + "\r\n";

                    }
                    else
                    {
                        txtOut.Text += "Input spectrum : " + filename + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();


                    // The test requires 5556 strictly inside the first and last wavelengths,
                    // assuming ascending order. A range ending exactly at 5556 is rejected.
                    double lambda1 = fio.spectre[0, 0];
                    double lambda2 = fio.spectre[nbdata - 1, 0];

                    // vérification longeur d'onde de référence
                    if ((lambda1 >= 5556) || (lambda2 <= 5556))
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("La longueur d'onde de référence (5556 A) n'est pas dans le domaine spectral.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("The reference wavelength (5556 A) is out of the spectral range domain.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return false;
                    }
                       
                    // recherche de l'indice de coupure et moyenne 2 A autour
                    double dist = 1000000.0;
                    int indice = 0;
                    // Finds the sample nearest 5556; on equal distances the first one found is
                    // kept because the test is strict.
                    for (int i = 0; i < nbdata; i++)
                    {
                        if (Math.Abs(5556 - fio.spectre[i, 0]) < dist)
                        {
                            dist = Math.Abs(5556 - fio.spectre[i, 0]);
                            indice = i;
                        }
                    }
                   

                    int count = 0;
                    double moyenne = 0.0;
                    // Averages up to five points centred on the nearest sample, clipped at the
                    // array ends. If indice is 0 only indices 0 to 2 count, so count is 3. count
                    // is at least 1, but a zero mean makes coef infinite.
                    for (int i = indice - 2; i <= indice + 2; i++)
                    {
                        if ((i >= 0) && (i < nbdata))
                        {
                            moyenne += fio.spectre[i, 1];
                            count++;
                        }
                    }
                    moyenne /= count;

                    // calcul du flux à 5556 A
                    double Flux = Math.Pow(10.0, -0.4 * magnitude - 8.449);
                    // Flux2 differs only by 3 in the exponent, so it is Flux / 1000, printed in
                    // the second unit.
                    double Flux2 = Math.Pow(10.0, -0.4 * magnitude - 11.449);
                  
                    // coefficient de mise à l'échelle
                    double coef = Flux / moyenne;

                    // mise à l'échelle
                    for (int i = 0; i < nbdata; i++)
                    {
                        // Every flux is multiplied by the same coef, so the spectrum's shape is
                        // kept and only its level changes.
                        fio.spectre[i, 1] = coef * fio.spectre[i, 1];
 
                    }

                    // sauvegarde
                    string filenameresult = path + result + Global.FITS;
                    fio.SauveSpectreFits(filenameresult, nbdata);

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Flux à 5556 A : " + Flux.ToString("0.00E00") + " erg/cm2/s/A \r\n";
                        txtOut.Text += "Flux à 5556 A : " + Flux2.ToString("0.00E00") + " W/m2/A \r\n";


                        txtOut.Text += "Spectre de sortie : " + filenameresult + "\r\n";

                    }
                    else
                    {
                        txtOut.Text += "Flux at 5556 A : " + Flux.ToString("0.00E00") + " erg/cm2/s/A \r\n";
                        txtOut.Text += "Flux at 5556 A : " + Flux2.ToString("0.00E00") + " W/m2/A \r\n";

                        txtOut.Text += "Output spectrum : " + filenameresult + "\r\n";
                    }
                    txtOut.Text += "Ok. \r\n";


                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }
                else
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Le fichier " + filename + " n'est pas trouvé.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    }
                    else
                    {
                        MessageBox.Show("File " + filename + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }
            }
            catch (System.Exception error)
            {
                MessageBox.Show("Erreur : " + error.Message);
                return false;
            }
            return true;
        }


        // Conversion de magnitude absolue --> densité de flux avec la bande B de Bessel
        public bool FluxConverter_bessel(string path, string entree, double magnitude, string result, TextBox txtOut)
        {
            // Weights the spectrum by a 25-point response table from 4800 to 7200 A and integrates
            // the weighted flux. Each flux is divided by that integral and multiplied by
            // 10^(-0.4(magnitude + 13.7)), and the result is saved as FITS.
            try
            {
                // Bande B de Bessel

                double[,] Bessel = new double[25, 2];
                // Table rows are wavelength and response, every 100 A from 4800 to 7200, peaking
                // at 1.000 at 5300.
                Bessel[0, 0] = 4800.0;
                Bessel[0, 1] = 0.030;
                Bessel[1, 0] = 4900.0;
                Bessel[1, 1] = 0.163;
                Bessel[2, 0] = 5000.0;
                Bessel[2, 1] = 0.458;
                Bessel[3, 0] = 5100.0;
                Bessel[3, 1] = 0.780;
                Bessel[4, 0] = 5200.0;
                Bessel[4, 1] = 0.967;
                Bessel[5, 0] = 5300.0;
                Bessel[5, 1] = 1.000;
                Bessel[6, 0] = 5400.0;
                Bessel[6, 1] = 0.973;
                Bessel[7, 0] = 5500.0;
                Bessel[7, 1] = 0.898;
                Bessel[8, 0] = 5600.0;
                Bessel[8, 1] = 0.792;
                Bessel[9, 0] = 5700.0;
                Bessel[9, 1] = 0.684;
                Bessel[10, 0] = 5800.0;
                Bessel[10, 1] = 0.574;
                Bessel[11, 0] = 5900.0;
                Bessel[11, 1] = 0.461;
                Bessel[12, 0] = 6000.0;
                Bessel[12, 1] = 0.359;
                Bessel[13, 0] = 6100.0;
                Bessel[13, 1] = 0.270;
                Bessel[14, 0] = 6200.0;
                Bessel[14, 1] = 0.197;
                Bessel[15, 0] = 6300.0;
                Bessel[15, 1] = 0.135;
                Bessel[16, 0] = 6400.0;
                Bessel[16, 1] = 0.081;
                Bessel[17, 0] = 6500.0;
                Bessel[17, 1] = 0.045;
                Bessel[18, 0] = 6600.0;
                Bessel[18, 1] = 0.025;
                Bessel[19, 0] = 6700.0;
                Bessel[19, 1] = 0.017;
                Bessel[20, 0] = 6800.0;
                Bessel[20, 1] = 0.013;
                Bessel[21, 0] = 6900.0;
                Bessel[21, 1] = 0.009;
                Bessel[22, 0] = 7000.0;
                Bessel[22, 1] = 0.004;
                Bessel[23, 0] = 7100.0;
                Bessel[23, 1] = 0.002;
                Bessel[24, 0] = 7200.0;
                Bessel[24, 1] = 0.001;

                // Nom du fichier
                string filename = path + entree + Global.FITS;

                FileIO fio = new FileIO();
                MathUtil mu = new MathUtil();

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text += "Conversion en densité de flux (erg/cm2/s/A)... \r\n";

                }
                else
                {
                    txtOut.Text += "Flux density conversion (erg/cm2/s/A)... \r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // lecture des images
                if (File.Exists(filename))
                {
                    int nbdata = 0;
                    int retour = fio.ChargeSpectreFits(filename, ref nbdata);

                    if (retour != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Spectre d'entrée : " + filename + "\r\n";

                    }
                    else
                    {
                        txtOut.Text += "Input spectrum : " + filename + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // Lissage expérimental
                    Processing process = new Processing();
                    double[,] spectreLisse = new double[nbdata, 2];
                    // SameBase receives the spectrum and the table and fills spectreLisse, one row
                    // per spectrum point, whose column 1 is used below as the weight.
                    process.SameBase(fio.spectre, Bessel, ref spectreLisse, true);

                    // à l'extérieur de 4800 A à 7200 A on met à zéro la courbe
                    for (int i = 0; i < nbdata; i++)
                    {
                        // Outside 4800 to 7200 A the weight is forced to zero, so those points add
                        // nothing to the integral whatever SameBase produced there.
                        if ((fio.spectre[i, 0] < 4800.0) || (fio.spectre[i, 0] > 7200.0))
                        {
                            spectreLisse[i, 1] = 0.0;
                        }
                    }

                    // spectre paondéré
                    double[] spectrePondere = new double[nbdata];
                    for (int i = 0; i < nbdata; i++)
                    {
                        // Each weighted value is flux times weight at the same index; both arrays
                        // have nbdata rows.
                        spectrePondere[i] = fio.spectre[i, 1] * spectreLisse[i, 1];

                    }

                    // soit I le spectre pondéré
                    // deltalambda pas en longueur d'onde
                    double deltalambda = fio.spectre[1, 0] - fio.spectre[0, 0];

                    // somme intégrée de I(lambda) * deltalambda entre 4800 A et 7200 A

                    double sommeintegrale = 0.0;
                    // The integral is a plain sum times the first spacing, which assumes a uniform
                    // wavelength step. Fewer than two points make the spacing read throw, which
                    // the catch turns into false.
                    for (int i = 0; i < nbdata; i++)
                    {
                        sommeintegrale += spectrePondere[i] * deltalambda;
                    }

                    // résultat
                    double[] Result = new double[nbdata];
                    for (int i = 0; i < nbdata; i++)
                    {
                        // The whole spectrum is divided by the weighted integral and multiplied by
                        // 10^(-0.4(m + 13.7)); for m = 0 that factor is 10^-5.48, about 3.31e-6. A
                        // zero integral gives infinite or NaN values.
                        fio.spectre[i, 1] = (fio.spectre[i, 1] / sommeintegrale) * Math.Pow(10.0, -0.4 * (magnitude + 13.7));
                    }

                    // sauvegarde
                    string filenameresult = path + result + Global.FITS;
                    fio.SauveSpectreFits(filenameresult, nbdata);

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Spectre de sortie : " + filenameresult + "\r\n";

                    }
                    else
                    {
                        txtOut.Text += "Output spectrum : " + filenameresult + "\r\n";
                    }
                    txtOut.Text += "Ok. \r\n";


                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }
                else
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Le fichier " + filename + " n'est pas trouvé.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    }
                    else
                    {
                        MessageBox.Show("File " + filename + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }
            }
            catch (System.Exception error)
            {
                MessageBox.Show("Erreur : " + error.Message);
                return false;
            }
            return true;
        }

    }
}
