/*
 * Turns a two-row wavelength/intensity spectrum loaded from a .dat file into a one-dimensional
 * BeSS-style FITS file, and builds BeSS file names from observation dates. Convert_DAT_BeSS loads
 * the data through FileIO and derives the output name and ISO date from a fractional day. It then
 * fills a FITS header with a linear wavelength axis, copies the intensities to floats and passes
 * both to FileIO for writing, logging each step in the given TextBox. make_name reads the headers
 * of a numbered FITS series and builds the same kind of name from the first file's date.
 * compute_dispersion stands alone: it feeds fixed grating constants into a polynomial fit of
 * wavelength against pixel.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;


namespace dalsavan
{
    partial class Spectro
    {
        public bool Convert_DAT_BeSS(string path, string dat_name, string nom_objet, double jour, int mois, int annee, string instrument, string site, string observateur, double longitude, double latitude, double altitude, string resolution_power, double ti, bool tellurique, bool norme, bool add_observer_name, string observer, TextBox txtOut)
        {
            // conversion d'un fichier dat en fits de type BeSS
            // ------------------------------------------------
            try
            {
                // Each step appends a line to the log, moves the caret to the end so the newest
                // line shows, and calls DoEvents so the form repaints while the work runs on the
                // UI thread.
                txtOut.Text = "";
                // Chargement des données du fichier dat
                string inputfile = path + dat_name + ".dat";
                txtOut.Text = txtOut.Text + "Conversion du fichier : " + inputfile + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Example: jour = 5.25 gives jour1 = 5 (written "05") and jour2 = 0.25. The ".000"
                // format writes ".250", and removing the dot leaves "250", the day fraction in
                // thousandths used in the name.
                double jour2 = jour - (int)jour;
                string jour2_str = jour2.ToString(".000", System.Globalization.CultureInfo.InvariantCulture);
                jour2_str = jour2_str.Replace(".", "");
                int jour1 = (int)jour;
                string jour1_str = jour1.ToString();
                string mois_str = mois.ToString();
                string annee_str = annee.ToString();
                // Pads to two digits so names sort by date, e.g. month 3 becomes "03".
                if (mois < 10) mois_str = "0" + mois_str;
                if (jour1 < 10) jour1_str = "0" + jour1_str;

                string outfile;
                if (add_observer_name == false)
                {
                    // The name is path, "_", the object name without spaces in lower case,
                    // "_YYYYMMDD_", then the day fraction, optionally "_" and observateur, then
                    // Global.FITS. path is concatenated directly, so it must end with its own
                    // separator, as for inputfile.
                    outfile = path + "_" + nom_objet.Replace(" ", "").ToLower() + "_" + annee_str + mois_str + jour1_str + "_" + jour2_str + Global.FITS;
                }
                else
                {
                    outfile = path + "_" + nom_objet.Replace(" ", "").ToLower() + "_" + annee_str + mois_str + jour1_str + "_" + jour2_str + "_" + observateur + Global.FITS;
                }
                txtOut.Text = txtOut.Text + "Fichier de sortie : " + outfile + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();


                double[,] spectre = new double[1, 1];
                FileIO io = new FileIO();
                if (!io.ChargeSpectre(inputfile, 2, ref spectre))
                {
                    return false;
                }
                // Row 0 holds wavelengths and row 1 intensities, so half the total element count
                // is the number of points.
                int nx = spectre.Length / 2;
                txtOut.Text = txtOut.Text + "Nombre de points : " + nx.ToString() + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                FITS header;

                DateTime date = DateTime.Now;
                // Splits the day fraction by truncating at each unit: 0.25 gives 6 h with no
                // remainder, so 06:00:00. Fractions of a second are dropped.
                int heure = (int)(jour2 * 24.0);
                jour2 = jour2 * 24.0 - heure;
                int minute = (int)(jour2 * 60.0);
                jour2 = jour2 * 60.0 - minute;
                int seconde = (int)(jour2 * 60.0);
                // Parse reads the assembled text with the current culture. The "s" format then
                // writes yyyy-MM-ddTHH:mm:ss for the header date.
                date = DateTime.Parse(annee_str.ToString() + "/" + mois_str.ToString() + "/" + jour1_str.ToString() + " " + heure.ToString() + ":" + minute.ToString() + ":" + seconde.ToString());
                string date_str = date.ToString("s");

                txtOut.Text = txtOut.Text + "Date : " + date_str.ToString() + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Description du spectre
                // -------------------------
                header.bitpix = -32;
                header.naxis = 1; // 1D
                header.naxis1 = nx; // nombre de point de spectre
                header.naxis2 = 0;
                header.crval1 = spectre[0, 0]; // lambda demarrage (Angstrom)
                // Linear axis: crval1 is the first wavelength and cdelt1 the mean step. For
                // example, 6500 to 6600 Å over 101 points gives 1.0 Å per pixel, so uneven spacing
                // in the file is not kept. A single point gives 0/0, which is NaN.
                header.cdelt1 = (spectre[0, nx - 1] - spectre[0, 0]) / (nx - 1); // dispersion / pas

                header.objname = nom_objet;
                header.date_obs = date_str;
                header.exptime = ti;
                header.bss_inst = instrument;
                header.bss_site = site;
                header.bss_typical_resolution = "";
                header.bss_resolution = "";
                header.bss_wave_resolution = "";
                // An empty string stores 0. Any other text is parsed with the current culture, and
                // text that cannot be parsed throws into the catch below.
                if (resolution_power != "") header.resolution = Convert.ToDouble(resolution_power); else header.resolution = 0.0;
                header.observer = observateur;
                header.cunit1 = "Angstrom";
                header.ctype1 = "Wavelength";
                header.bunit = "";
                header.btype = "";
                header.o_cal = "";
                header.s_cal = "";
                header.q_cal = 0;
                header.origin = "";
                // FITS counts pixels from 1, so reference pixel 1 ties crval1 to the first sample.
                header.crpix1 = 1;
                header.bss_vhel = 0.0;
                header.bss_cosm = "Removed";
                // These flags only choose the text written to the header. The data themselves are
                // not changed here.
                if (tellurique == false) header.bss_tell = "None"; else header.bss_tell = "Telluric lines removed";
                if (norme == false) header.bss_norm = "None"; else header.bss_norm = "Continuum rectified to unity";
                header.version = Global.VERSION;
                header.bss_ord = "";
                header.comment1 = "Generated by ISIS software";
                header.comment2 = "";
                header.objra = "";
                header.objdec = "";
                header.objbmag = 0.0;
                header.objvmag = 0.0;
                header.sptype = "";
                header.objrv = 0.0;
                header.jd_obs = 0.0;
                header.jd_mid = 0.0;
                header.jd_hel = 0.0;
                header.exptime2 = "";
                header.longitude = longitude;
                header.latitude = latitude;
                header.altitude = altitude;
                // Intensities are narrowed to float to match bitpix -32, which is 32-bit IEEE
                // floating point in FITS.
                float[] valeur = new float[nx];
                for (int i = 0; i < nx; i++)
                {
                    valeur[i] = (float)spectre[1, i];
                }

                // Only this message depends on Global.LANGUE; the other log lines stay in French.
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ecriture du fichier : " + outfile + "\r\n";
                }
            else
                {
                    txtOut.Text = txtOut.Text + "Write file : " + outfile + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                io.writeFits_Bess(outfile, valeur, header);
                txtOut.Text = txtOut.Text + "OK\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as a bad resolution string or an unparsable date, shows the
                // full exception text and returns false. The log keeps the lines already written.
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
        }

        private void compute_dispersion()
        {
            // pour calculer la dispersion point à point
            double[] x = new double[100];
            double[] y = new double[100];
            double[] w = new double[100];
            // Angle de deviation en degres
            double del_degres = 0;
            // Ordre
            double m = 1;
            // Traits par mm
            double N = 2400;
            // Longueur d'onde centrale en mm
            double lambda_m = 0.0006563;
            // Pixel en mm
            double pixel = 0.009;
            // Focale camera en mm
            double f = 196;
            double deg_rad = System.Math.PI / 180.0;

            // Angle d'incidence en degres
            double alpha_deg = System.Math.Asin(m * N * lambda_m / (2.0 * System.Math.Cos(deg_rad * del_degres / 2.0))) / deg_rad + del_degres / 2.0;
            // Angle de diffraction au centre en degres
            double beta_m_deg = System.Math.Asin(m * N * lambda_m - System.Math.Sin(deg_rad * alpha_deg)) / deg_rad;

            int nombre_point = 0;
            // Samples 6560 to 6567 Å in 1 Å steps, eight points, within the 100-slot arrays.
            // Dividing by 10^7 converts Å to mm.
            for (double lambda_ang = 6560; lambda_ang < 6568; lambda_ang += 1.0)
            {
                // en mm
                double lambda = lambda_ang / 10000000.0;
                // Angle de diffraction en degres
                double beta_deg = System.Math.Asin(m * N * lambda - System.Math.Sin(deg_rad * alpha_deg)) / deg_rad;
                // Position en pixels
                x[nombre_point] = f * System.Math.Tan(deg_rad * (beta_deg - beta_m_deg)) / pixel;
                y[nombre_point] = lambda_ang;
                w[nombre_point] = 1;
                nombre_point++;
            }
            double rms = 0;
            double[] vars = new double[10];
            dalsavan.MathLib ml = new dalsavan.MathLib();
            // Fits a second-degree polynomial of wavelength against pixel position with equal
            // weights. The coefficients go to vars and the fit error to rms.
            ml.fitPoly(nombre_point, 2, x, y, w, vars, ref rms);
        }

        /// <summary>
        /// Reads the headers of spectre_name1 through spectre_nameN, each name followed by
        /// Global.FITS. It writes a base name without path or extension to nom_fichier and returns
        /// false if any header cannot be read.
        /// </summary>
        public bool make_name(string spectre_name, int nombre, string nom_objet, ref string nom_fichier, double delta_heure, bool flag_add_nom_observateur, string observateur)
        {
            try
            {
                string outName;
                FileIO io = new FileIO();
                IMAGE image;
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0.0;
                // IMAGE is assigned field by field without new, so each field must be set before
                // the struct can be passed by ref.
                image.sh = 4095;
                image.sb = 0;
                DateTime debut = DateTime.Now;
                DateTime fin = DateTime.Now;

                // Every header is read, so a missing file anywhere returns false, but only the
                // first and last dates are kept. With nombre at 0 the loop does not run and debut
                // stays the current time.
                for (int i = 1; i <= nombre; i++)
                {
                    outName = spectre_name + i.ToString() + Global.FITS;
                    if (!io.readFitsHeader(outName, ref image))
                    {
                        return false;
                    }
                    if (i == 1)
                    {
                        debut = DateTime.Parse(image.date);
                    }
                    if (i == nombre)
                    {
                        fin = DateTime.Parse(image.date);
                    }
                }

                // The shift can move the time across midnight, so year, month and day are taken
                // after it.
                debut = debut.AddHours(delta_heure);
                fin = fin.AddHours(delta_heure);

                string annee = debut.Year.ToString();
                string mois = debut.Month.ToString();
                if (debut.Month < 10.0) mois = "0" + mois;
                string jour = debut.Day.ToString();
                if (debut.Day < 10.0) jour = "0" + jour;

                double heure = debut.Hour;
                double minute = debut.Minute;
                double seconde = debut.Second;
                // Converts the time to a fraction of a day: 18:00:00 gives 18/24 = 0.75, written
                // "750", the same encoding Convert_DAT_BeSS uses.
                heure = heure + minute / 60.0 + seconde / 3600.0;
                heure = heure / 24.0;
                string heure_str = heure.ToString(".000", System.Globalization.CultureInfo.InvariantCulture);
                heure_str = heure_str.Replace(".", "");

                nom_fichier = "_" + nom_objet.Replace(" ", "").ToLower() + "_" + annee + mois + jour + "_" + heure_str;
                if (flag_add_nom_observateur == true)
                {
                    nom_fichier = nom_fichier + "_" + observateur;
                }
                return true;
            }
            catch (Exception ex)
            {
                // A header date that DateTime.Parse cannot read ends here with a message, and the
                // method returns false.
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
        }
    }
}
