/*
 * Post-processes extracted echelle spectra stored as per-order two-column text files named path +
 * base + "_" + order + ".dat". Most steps load a file through FileIO, change its wavelength or
 * flux column and save it back under the same name. Only orders whose ORDRE entry has flag 2 and
 * whose index lies between param.min_order and param.max_order are touched. aboute_spectres builds
 * "_full0.dat" through merge_spectre, planck_correct turns that into "_full.dat", and
 * applied_velocity_correction then shifts the "full" and per-order products it finds. A flux of
 * -32000.0 marks a point with no value or one already consumed while merging.
 */
namespace dalsavan
{
    internal partial class Eshel
    {
        /*---------------------------------------------------*/
        /* Cherche les spectres correspondant a l'etoile     */
        /* de reference, et les normalise en flux.           */
        /*---------------------------------------------------*/
        bool normalise_all_spec(string path, string entree, ORDRE[] ordre, ESHEL param, double b1, double b2, System.Windows.Forms.TextBox txtOut)
        {
            // Appends a bilingual progress line, then moves the caret to the end, scrolls and
            // calls DoEvents so the log repaints while the work runs on the UI thread; the same
            // pattern recurs throughout.
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Normalisation des spectres (" + b1.ToString() + " - " + b2.ToString() + ")... \r\n";
            }
            else
            {
                txtOut.Text = txtOut.Text + "Spectra normalization (" + b1.ToString() + " - " + b2.ToString() + ")... \r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
            FileIO fileio = new FileIO();
            // If the reference order is not flagged 2 or falls outside the processed range, the
            // method logs a warning and returns true, so the caller continues with the spectra
            // left unnormalised instead of treating it as an error.
            if (ordre[param.ordre_ref].flag != 2 || param.min_order > param.ordre_ref || param.max_order < param.ordre_ref)
            {
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Attention, l'ordre #" + param.ordre_ref.ToString() + " n'est pas trouvé : la normalisation n'est pas faite !\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Warning, order #" + param.ordre_ref.ToString() + " is not found: normalization is not effective !\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
                return true;
            }
            // The scale factor is the mean flux of the reference order's points whose wavelength
            // lies in [b1, b2], both ends included; for example, points at 6500, 6550 and 6600
            // with fluxes 2, 3 and 4, with b1 = 6500 and b2 = 6600, give flux = 3.
            string nom_in = path + entree + "_" + param.ordre_ref.ToString() + ".dat";
            int npts_ = 0; //nombre de points du spectre
            int ier = fileio.ChargeSpectre(nom_in, 2, ref npts_);
            if (ier != 0)
                return false;
            double flux = 0.0;
            int nb = 0;
            for (int k = 0; k < npts_; k++)
            {
                if ((fileio.spectre[k, 0] >= b1) && (fileio.spectre[k, 0] <= b2))
                {
                    flux += fileio.spectre[k, 1];
                    nb++;
                }
            }
            // With no point inside the window the mean is undefined, so the user gets a message
            // box and false is returned before any file has been modified.
            if (nb != 0)
                flux /= nb;
            else
            {
                if (Global.LANGUE == "FR")
                {
                    System.Windows.Forms.MessageBox.Show("Le spectre ne peut pas être normalisé.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("The spectrum can not be normalized.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
                return false;
            }
            // Every flagged order in range, the reference order included, is divided by the same
            // mean and overwritten in place; with a mean of 3, a flux of 6 becomes 2. A load or
            // save failure stops the loop at once, and orders already processed stay rescaled.
            for (int i = param.min_order; i <= param.max_order; i++)
            {
                if (ordre[i].flag != 2)
                    continue;
                nom_in = path + entree + "_" + i.ToString() + ".dat";
                npts_ = 0;
                ier = fileio.ChargeSpectre(nom_in, 2, ref npts_);
                if (ier != 0)
                    return false;
                for (int k = 0; k < npts_; k++)
                    fileio.spectre[k, 1] = fileio.spectre[k, 1] / flux;
                ier = fileio.SauveSpectre(nom_in, npts_);
                if (ier != 0)
                    return false;
            }
            return true;
        }

        //---------------------------------------
        //corrige la vitesse radiale heliocentrique
        //et le decalage instrumental
        //---------------------------------------
        public bool applied_velocity_correction(string path, string nom_objet, System.DateTime date, double RV, System.Windows.Forms.TextBox txtOut)
        {
            // Shifts the final products of one observation by RV and stores RV, rounded to three
            // decimals, in bss_vhel of a header otherwise filled with neutral defaults. The header
            // is passed by ref to each FITS shift, so it serves as the template for all of them.
            // Any exception is shown in a message box and makes the result false.
            try
            {
                FITS header = new FITS();
                header.bitpix = -32;
                header.naxis = 1;
                header.naxis1 = header.naxis2 = 0;
                header.crval1 = 0.0;
                header.cdelt1 = 0.0;
                header.objname = "";
                header.date_obs = "";
                header.exptime = 0.0;
                header.bss_inst = "";
                header.bss_site = "";                
                header.bss_typical_resolution = "";
                header.bss_resolution = "";
                header.bss_wave_resolution = "";
                header.resolution = 0.0;
                header.observer = "";
                header.cunit1 = "Angstrom";
                header.ctype1 = "Wavelength";
                header.bunit = "";
                header.btype = "";
                header.o_cal = "";
                header.s_cal = "";
                header.q_cal = 0;
                header.origin = "";
                header.crpix1 = 1;
                header.bss_vhel = System.Math.Round(RV, 3);
                header.bss_cosm = "Removed";
                header.bss_tell = "None";
                header.bss_norm = "None";
                header.bss_ord = "";
                header.version = Global.VERSION;
                header.comment1 = "Generated by ISIS software";
                header.comment2 = "";
                header.objra = "";
                header.objdec = "";
                header.objbmag = 0.0;
                header.objvmag = 0.0;
                header.sptype = "";
                header.objrv = 0.0;
                header.jd_mid = 0.0;
                header.jd_obs = 0.0;
                header.jd_hel = 0.0;
                header.exptime2 = "";
                header.longitude = 0.0;
                header.latitude = 0.0;
                header.altitude = 0.0;

                string dateTime = date.ToString("s");

                // generic_name rebuilds the output file prefix: "_" + object name with spaces
                // removed and lowercased + "_" + yyyymmdd with zero-padded month and day + "_" +
                // time of day as a fraction of 24 hours, printed with three decimals and the point
                // removed.
                string annee = date.Year.ToString();
                string mois = date.Month.ToString();
                if (date.Month < 10)
                    mois = "0" + mois;
                string jour = date.Day.ToString();
                if (date.Day < 10)
                    jour = "0" + jour;
                double heures = date.Hour;
                double minutes = date.Minute;
                double secondes = date.Second;
                // For a time of 18:00:00, number = 18 / 24 = 0.75. The ".000" format in the
                // invariant culture, whose separator is always a point, prints it as ".750", and
                // Replace turns that into "750". With an object named "X Y", the prefix becomes
                // "_xy_<yyyymmdd>_750_".
                double number = (heures + (minutes / 60.0) + (secondes / 3600.0)) / 24;
                string number2 = number.ToString(".000", System.Globalization.CultureInfo.InvariantCulture);
                number2 = number2.Replace(".", "");

                string generic_name = "_" + nom_objet.Replace(" ", "").ToLower() + "_" + annee + mois + jour + "_" + number2 + "_";

                FileIO fileio = new FileIO();

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Décalage spectral : " + RV.ToString("0.000") + " km/s\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Spectral shift : " + RV.ToString("0.000") + " km/s\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                string outputfile;
                // Each per-order FITS numbered 26 to 58 that exists is shifted, with the same name
                // given to ShiftSpectralFits2 as input and output. Absent orders are simply
                // skipped, so any subset of orders is handled.
                for (int n = 26; n < 59; n++)
                {
                    outputfile = path + generic_name + n.ToString() + Global.FITS;
                    if (System.IO.File.Exists(outputfile))
                    {
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "décalage de " + outputfile + "\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Shift of " + outputfile + "\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        System.Windows.Forms.Application.DoEvents();
                        Spectro spectro = new Spectro();
                        string name = generic_name + n.ToString();
                        spectro.ShiftSpectralFits2(path, name, name, RV, ref header);
                    }
                }
                // The merged spectrum is handled in both forms when present: the FITS version
                // through ShiftSpectralFits2 with the header, and the "full.dat" text version
                // through ShiftSpectral2, which takes no header.
                outputfile = path + generic_name + "full" + Global.FITS;
                if (System.IO.File.Exists(outputfile))
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Décalage de " + outputfile + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Shift of " + outputfile + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                    Spectro spectro = new Spectro();
                    string name = generic_name + "full";
                    spectro.ShiftSpectralFits2(path, name, name, RV, ref header);
                }
                outputfile = path + generic_name + "full.dat";
                if (System.IO.File.Exists(outputfile))
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Décalage de " + outputfile + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Shift of " + outputfile + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                    Spectro spectro = new Spectro();
                    string name = generic_name + "full";
                    spectro.ShiftSpectral2(path, name, name, RV);
                }
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }

        /*--------------------------------------------------------------------*/
        /* Divise les spectres par une reference fournie par l'utilisateur.   */
        /*--------------------------------------------------------------------*/
        public bool divise_atmo_par_ordre(string path, string spectre, string atmosphere, ORDRE[] ordre, ESHEL param, System.Windows.Forms.TextBox txtOut)
        {
            // Loads the atmospheric reference from a FITS file and passes its points to
            // mathlib.spline, which fills ddxref, cref and dref for the later seval calls that
            // interpolate the reference at each order wavelength.
            string nom_ref = path + atmosphere + Global.FITS;
            FileIO fileio = new FileIO();
            int npts_ = 0;
            int ier = fileio.ChargeSpectreFits(nom_ref, ref npts_);
            if (ier != 0)
                return false;
            double[] waveref = new double[npts_];
            double[] fluxref = new double[npts_];
            double[] ddxref = new double[npts_];
            double[] cref = new double[npts_];
            double[] dref = new double[npts_];
            for (int k = 0; k < npts_; k++)
            {
                waveref[k] = fileio.spectre[k, 0];
                fluxref[k] = fileio.spectre[k, 1];
            }
            MathLib mathlib = new MathLib();
            mathlib.spline(npts_, waveref, fluxref, ddxref, cref, dref);

            // A second FileIO is used for the orders so that fileio.spectre keeps the reference
            // data, whose first and last wavelengths bound the interpolation range below.
            FileIO fileio2 = new FileIO();

            for (int i = param.min_order; i <= param.max_order; i++)
            {
                if (ordre[i].flag != 2)
                    continue;
                string nom_in = path + spectre + "_" + i.ToString() + ".dat";
                int npts2 = 0;
                ier = fileio2.ChargeSpectre(nom_in, 2, ref npts2);
                if (ier != 0)
                    return false;
                int np1 = npts2;
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Corrige la transmission atmosphèrique de " + nom_in + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Correct atmospheric transmission of " + nom_in + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
                // A point outside the reference wavelength range, or where the interpolated
                // reference is exactly zero, gets the -32000.0 marker instead of a quotient, so
                // nothing is extrapolated or divided by zero. Every other point is divided by the
                // interpolated reference value.
                for (int k = 0; k < np1; k++)
                {
                    double w1 = fileio2.spectre[k, 0];
                    if ((w1 < fileio.spectre[0, 0]) || (w1 > fileio.spectre[npts_ - 1, 0]))
                    {
                        fileio2.spectre[k, 1] = -32000.0;
                    }
                    else
                    {
                        double yai = mathlib.seval(npts_, w1, waveref, fluxref, ddxref, cref, dref, false);
                        if (yai != 0.0)
                            fileio2.spectre[k, 1] = fileio2.spectre[k, 1] / yai;
                        else
                            fileio2.spectre[k, 1] = -32000.0;
                    }
                }
                // The corrected order overwrites its input file. A failed load or save returns
                // false immediately, and earlier orders stay corrected.
                ier = fileio2.SauveSpectre(nom_in, np1);
                if (ier != 0)
                    return false;
            }
            return true;
        }

        //---------------------------------------------------------------------
        // Divise les spectres par une reponse fournie dans le sous repertoire.

        public bool divise_reponse_par_ordre(string path, string subpath, string spectre, string reponse, ORDRE[] ordre, ESHEL param, System.Windows.Forms.TextBox txtOut)
        {
            // fileio holds the spectrum and fileio2 the response of the current order; keeping
            // them apart lets the response wavelength limits be read while the spectrum is being
            // rewritten.
            FileIO fileio = new FileIO();
            FileIO fileio2 = new FileIO();
            int npts;

            for (int i = param.min_order; i <= param.max_order; i++)
            {
                if (ordre[i].flag == 2)
                {
                    //lecture de la reponse
                    string nom_rep = path + subpath + reponse + "_" + i.ToString() + ".dat";
                    // The response for order i is read from path + subpath, while the spectrum
                    // sits directly in path. Both files must exist for every flagged order in
                    // range, or false is returned.
                    npts = 0;
                    int ier = fileio2.ChargeSpectre(nom_rep, 2, ref npts);
                    if (ier != 0)
                        return false;
                    int np1 = npts;

                    //lecture du spectre1
                    string nom_in = path + spectre + "_" + i.ToString() + ".dat";
                    npts = 0;
                    ier = fileio.ChargeSpectre(nom_in, 2, ref npts);
                    if (ier != 0)
                        return false;
                    int np2 = npts;

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Corrige la réponse de " + nom_in + " par " + nom_rep + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Correct response of " + nom_in + " by " + nom_rep + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    // The mean response is the fallback divisor for points the spline does not
                    // cover; a zero mean is replaced by 1, so the fallback never divides by zero.
                    // For a response averaging 0.8, an uncovered point of flux 4 becomes 5.
                    double sum = 0.0;
                    for (int k = 0; k < np1; k++)
                        sum += fileio2.spectre[k, 1];
                    sum /= np1;
                    if (sum == 0.0)
                        sum = 1.0;

                    double[] waveref = new double[np1];
                    double[] fluxref = new double[np1];
                    double[] ddxref = new double[np1];
                    double[] cref = new double[np1];
                    double[] dref = new double[np1];
                    for (int k = 0; k < np1; k++)
                    {
                        waveref[k] = fileio2.spectre[k, 0];
                        fluxref[k] = fileio2.spectre[k, 1];
                    }
                    MathLib mathlib = new MathLib();
                    mathlib.spline(np1, waveref, fluxref, ddxref, cref, dref);

                    // Unlike the atmospheric division, a point outside the response range or with
                    // a zero interpolated response is divided by the mean rather than blanked, so
                    // every point keeps a flux value.
                    for (int k = 0; k < np2; k++)
                    {
                        double w1 = fileio.spectre[k, 0];
                        if ((w1 < fileio2.spectre[0, 0]) || (w1 > fileio2.spectre[np1 - 1, 0]))
                        {
                            fileio.spectre[k, 1] = fileio.spectre[k, 1] / sum;
                        }
                        else
                        {
                            double yai = mathlib.seval(np1, w1, waveref, fluxref, ddxref, cref, dref, false);
                            if (yai != 0.0)
                                fileio.spectre[k, 1] = fileio.spectre[k, 1] / yai;
                            else
                                fileio.spectre[k, 1] = fileio.spectre[k, 1] / sum;
                        }
                    }
                    ier = fileio.SauveSpectre(nom_in, np2);
                    if (ier != 0)
                        return false;
                }
            }
            return true;
        }

        /*------------------------------------------*/
        /* detouage des spectres dans les ordres.   */
        /* detouage en deliminte a utiliser.        */
        /*------------------------------------------*/
        bool crop_lambda(string path, string subpath, string nom_lst, string gen_nom, ORDRE[] ordre, ESHEL param, System.Windows.Forms.TextBox txtOut)
        {
            // Crops orders to wavelength windows listed in path + subpath + nom_lst + ".lst". Each
            // non-blank line must hold exactly three space- or tab-separated columns: order
            // number, lower wavelength and upper wavelength. A line with any other column count
            // aborts with a message. Any exception, such as a number that fails to parse, is
            // caught and shown.
            try
            {
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Détourage des spectres... \r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Crop... \r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
                FileIO fileio = new FileIO();
                System.IO.StreamReader r;
                int ncol = 3;
                char[] delimiters = new char[] { ' ', '\t' };
                string line;
                string[] split;
                r = new System.IO.StreamReader(path + subpath + nom_lst + ".lst");
                while (true)
                {
                    line = r.ReadLine();
                    if (line == null)
                        break;
                    line = line.Trim();// remove leading spaces.
                    if (line.Length != 0)
                    {
                        split = line.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
                        if (split.Length != ncol)
                        {
                            if (Global.LANGUE == "FR")
                            {
                                System.Windows.Forms.MessageBox.Show("ERREUR : le nombre de colonnes est différent de " + ncol.ToString());
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("ERROR : colum difference " + ncol.ToString());
                            }
                            r.Close();
                            r.Dispose();
                            return false;
                        }
                        else
                        {
                            // Each limit is pulled 0.5 inward, so a line "34 6500 6600" keeps only
                            // points with 6500.5 <= wavelength <= 6599.5. Lines for orders that
                            // are not flagged 2 or lie outside min_order..max_order are skipped.
                            // The flag is read first, so the order number must still be a valid
                            // index into ordre.
                            int ord = System.Convert.ToInt32(split[0]);
                            double l1 = System.Convert.ToDouble(split[1]) + 0.5;
                            double l2 = System.Convert.ToDouble(split[2]) - 0.5;
                            if (ordre[ord].flag != 2)
                                continue;
                            if (ord < param.min_order || ord > param.max_order)
                                continue;
                            int npts3 = 0;
                            string nom_in = path + gen_nom + "_" + ord.ToString() + ".dat";
                            int ier = fileio.ChargeSpectre(nom_in, 2, ref npts3);
                            if (ier != 0)
                                return false;
                            double[] wave = new double[npts3];
                            double[] flux = new double[npts3];
                            for (int k = 0; k < npts3; k++)
                            {
                                wave[k] = fileio.spectre[k, 0];
                                flux[k] = fileio.spectre[k, 1];
                            }
                            // Two passes: the first counts the points inside the window so that
                            // fileio.spectre can be replaced by an array of exactly that size, and
                            // the second copies them in their original order. The data were copied
                            // into wave and flux beforehand because the reallocation discards the
                            // old array.
                            int np = 0;
                            for (int k = 0; k < npts3; k++)
                            {
                                if ((wave[k] >= l1) && (wave[k] <= l2))
                                    np++;
                            }
                            int npts4 = np;
                            fileio.spectre = new double[npts4, 2];
                            np = 0;
                            for (int k = 0; k < npts3; k++)
                            {
                                if ((wave[k] >= l1) && (wave[k] <= l2))
                                {
                                    fileio.spectre[np, 0] = wave[k];
                                    fileio.spectre[np, 1] = flux[k];
                                    np++;
                                }
                            }
                            // Saving under the input name replaces the order file with its cropped
                            // version.
                            ier = fileio.SauveSpectre(nom_in, npts4);
                            if (ier != 0)
                                return false;
                        }
                    }
                }
                r.Close();
                r.Dispose();
                return true;
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Trims delta_lambda from both ends of every flagged order in range, measured from the
        /// first and last wavelengths of each file. An order spanning 6500 to 6600 with
        /// delta_lambda = 5 keeps 6505 to 6595 inclusive. It uses the same count-then-copy passes
        /// as crop_lambda and overwrites each order file.
        /// </summary>
        bool crop_lambda2(string path, string gen_nom, double delta_lambda, ORDRE[] ordre, ESHEL param, System.Windows.Forms.TextBox txtOut)
        {
            try
            {
                FileIO fileio = new FileIO();
                for (int i = param.min_order; i <= param.max_order; i++)
                {
                    if (ordre[i].flag != 2)
                        continue;
                    int npts3 = 0;
                    string nom_in = path + gen_nom + "_" + i.ToString() + ".dat";
                    int ier = fileio.ChargeSpectre(nom_in, 2, ref npts3);
                    if (ier != 0)
                        return false;
                    double[] wave = new double[npts3];
                    double[] flux = new double[npts3];
                    for (int k = 0; k < npts3; k++)
                    {
                        wave[k] = fileio.spectre[k, 0];
                        flux[k] = fileio.spectre[k, 1];
                    }
                    double l1 = wave[0] + delta_lambda;
                    double l2 = wave[npts3 - 1] - delta_lambda;
                    int np = 0;
                    for (int k = 0; k < npts3; k++)
                    {
                        if ((wave[k] >= l1) && (wave[k] <= l2))
                            np++;
                    }
                    int npts4 = np;
                    fileio.spectre = new double[npts4, 2];
                    np = 0;
                    for (int k = 0; k < npts3; k++)
                    {
                        if ((wave[k] >= l1) && (wave[k] <= l2))
                        {
                            fileio.spectre[np, 0] = wave[k];
                            fileio.spectre[np, 1] = flux[k];
                            np++;
                        }
                    }
                    ier = fileio.SauveSpectre(nom_in, npts4);
                    if (ier != 0)
                        return false;
                }
                return true;
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns h / λ^5 / (exp(h_c_kb / (λ·T)) − 1), with λ first divided by 10000. For λ = 6690
        /// and T = 10000, λ becomes 0.669 and the exponent is about 2.15. planck_correct only uses
        /// ratios of this value, so the factor h cancels there.
        /// </summary>
        public double compute_black_body(double lambda, double temperature)
        {
            double h = 37398.76;
            double h_c_kb = 14387.69;
            lambda = lambda / 10000.0;
            double I = h / System.Math.Pow(lambda, 5) * (1.0 / (System.Math.Exp(h_c_kb / lambda / temperature) - 1.0));
            return I;
        }

        bool planck_correct(string path, string entree, string sortie, double temperature, bool flag_process, System.Windows.Forms.TextBox txtOut)
        {
            if (flag_process)
            {
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Correction de la fonction de Planck... \r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Planck function correction... \r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
            }
            FileIO fileio = new FileIO();
            int npts = 0;
            // Reads entree + "_full0.dat" and always writes sortie + "_full.dat". With
            // flag_process false the flux is copied unchanged, so the output file exists either
            // way.
            string nom_in = path + entree + "_full0.dat";
            int ier = fileio.ChargeSpectre(nom_in, 2, ref npts);
            if (ier != 0)
                return false;
            double[] wave = new double[npts];
            double[] flux = new double[npts];
            for (int k = 0; k < npts; k++)
            {
                wave[k] = fileio.spectre[k, 0];
                flux[k] = fileio.spectre[k, 1];
            }
            double I = 0.0;
            double I2 = 0.0;
            int found = 0;
            // The anchor is a point whose wavelength, truncated to hundredths, equals 6690.00,
            // that is, lies in [6690.00, 6690.01). I2 is its flux times the Planck value there,
            // and if several points match, the last one wins. Without an anchor I2 stays 1, so the
            // correction is applied without normalisation.
            for (int k = 0; k < npts; k++)
            {
                if (((int)(100.0 * wave[k]) == (669000)))
                {
                    I = compute_black_body(wave[k], temperature);
                    I2 = flux[k] * I;
                    found = 1;
                }
            }
            if (found == 0)
                I2 = 1.0;

            if (flag_process)
            {
                // Each flux is multiplied by the Planck value at its wavelength and divided by I2,
                // giving f·I(λ) / (f_a·I(6690)). At the anchor point this is exactly 1, so the
                // corrected spectrum is normalised there.
                for (int k = 0; k < npts; k++)
                {
                    I = compute_black_body(wave[k], temperature);
                    fileio.spectre[k, 1] = flux[k] * I / I2;
                }
            }
            else
            {
                for(int k = 0; k < npts; k++)
                    fileio.spectre[k, 1] = flux[k];
            }
            nom_in = path + sortie + "_full.dat";
            ier = fileio.SauveSpectre(nom_in, npts);
            if (ier != 0)
                return false;
            return true;
        }

        /*-----------------------------------------------------*/
        /* Enchaine les ordres des spectres pour faire un seul */
        /* spectre.                                            */
        /*-----------------------------------------------------*/
        bool aboute_spectres(string path, string nom_objet, string nom_out, ORDRE[] ordre, ESHEL param, System.Windows.Forms.TextBox txtOut)
        {
            // ord1 becomes the lowest and ord2 the highest order in range with flag 2. ord3 then
            // steps down from ord2 − 1 to the next flagged order, stopping at ord1 at the latest.
            int ord1 = 1000;
            for (int i = param.min_order; i <= param.max_order; i++)
            {
                if (ordre[i].flag == 2)
                {
                    ord1 = i;
                    break;
                }
            }
            int ord2 = -1000;
            for (int i = param.min_order; i <= param.max_order; i++)
            {
                if (ordre[i].flag == 2)
                    ord2 = i;
            }
            int ord3 = ord2 - 1;
            while (ord3 > ord1 && ordre[ord3].flag != 2)
                ord3--;
            // Merging starts with the two highest flagged orders into nom_out + "_full0.dat". Each
            // lower flagged order from ord3 − 1 down to ord1 is then folded in, with full0 used as
            // both input and output. param.compute_order_mergin decides whether each new order is
            // flux-scaled to the accumulated spectrum.
            string filename1 = path + nom_objet + "_" + ord2.ToString() + ".dat";
            string filename2 = path + nom_objet + "_" + ord3.ToString() + ".dat";
            string filename3 = path + nom_out + "_full0.dat";
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Fusion des ordres... \r\n";
            }
            else
            {
                txtOut.Text = txtOut.Text + "Merge the orders... \r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
            if (!merge_spectre(filename1, filename2, filename3, param.compute_order_mergin))
            {
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Problème dans la fusion de " + filename1 + " et " + filename2 + " \r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Problem during merging of " + filename1 + " and " + filename2 + " \r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                return false;
            }
            for (int i = ord3 - 1; i >= ord1; i--)
            {
                if (ordre[i].flag != 2)
                    continue;
                filename2 = path + nom_objet + "_" + i.ToString() + ".dat";
                if (!merge_spectre(filename3, filename2, filename3, param.compute_order_mergin))
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Problème dans la fusion de " + filename3 + " et " + filename2 + " \r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Problem during mergin of " + filename3 + " and " + filename2 + " \r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    return false;
                }
                // Between merges the UI is pumped and Form1.StopPgm is checked, so a user stop
                // ends the chain with false and leaves full0 holding only the orders merged so
                // far.
                System.Windows.Forms.Application.DoEvents();
                if (Form1.StopPgm)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "User stop.\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                    return false;
                }
            }
            return true;
        }

        /*-----------------------------------------------------------------------------------*/
        /* Fusionne deux spectres de resolution differentes.                                 */
        /* Tandis que les constantes Craw et Cerr ne sont pas determinees, on prend la       */
        /* moyenne des flux des deux spectres.                                               */
        /*-----------------------------------------------------------------------------------*/
        public bool merge_spectre(string nom1, string nom2, string sortie, bool OrderMerging)
        {
            // Merges two wavelength/flux text files into sortie. Both inputs are read fully into
            // arrays before the output is opened, which is what lets sortie be the same file as
            // nom1. Two points match when their wavelengths, truncated to hundredths, are equal.
            double flux_tmp = 0.0;
            FileIO fileio = new FileIO();
            int npts1 = 0;
            int ier = fileio.ChargeSpectre(nom1, 2, ref npts1);
            if (ier != 0)
                return false;
            double[] wave1 = new double[npts1];
            double[] flux1 = new double[npts1];
            for (int i = 0; i < npts1; i++)
            {
                wave1[i] = fileio.spectre[i, 0];
                flux1[i] = fileio.spectre[i, 1];
            }
            int npts2 = 0;
            ier = fileio.ChargeSpectre(nom2, 2, ref npts2);
            if (ier != 0)
                return false;
            double[] wave2 = new double[npts2];
            double[] flux2 = new double[npts2];
            for (int i = 0; i < npts2; i++)
            {
                wave2[i] = fileio.spectre[i, 0];
                flux2[i] = fileio.spectre[i, 1];
            }
            // s1 and s2 sum the fluxes of every matching pair. With OrderMerging and at least one
            // match, spectrum 2 is scaled by s1/s2 to the level of spectrum 1; otherwise the
            // factor is 1. For s1 = 10 and s2 = 8, the factor is 1.25.
            double s1 = 0.0;
            double s2 = 0.0;
            int npi = 0;
            int rt = 0;
            for (int i = 0; i < npts1; i++)
            {
                for (int j = 0; j < npts2; j++)
                {
                    if ((int)(100.0 * wave1[i]) == (int)(100.0 * wave2[j]))
                    {
                        if (rt == 0)
                            rt = 1;
                        s1 = s1 + flux1[i];
                        s2 = s2 + flux2[j];
                        npi++;
                    }
                }
            }
            double rapport_flux;
            if (OrderMerging && npi != 0)
                rapport_flux = s1 / s2;
            else
                rapport_flux = 1.0;
            // Each point of spectrum 1 is written exactly once. If it matches an unused point of
            // spectrum 2, the value written is the mean of its own flux and the scaled partner,
            // and both are then set to -32000.0 so neither can pair again. Otherwise its own flux
            // is written. With fluxes 5 and 4 and a factor of 1.25, the result is (5 + 5) / 2 = 5.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(sortie);
            for (int i = 0; i < npts1; i++)
            {
                double cont = 0;
                for (int j = 0; j < npts2; j++)
                {
                    if (((int)(100.0 * wave1[i]) == (int)(100.0 * wave2[j])) && (flux1[i] != -32000.0) && (flux2[j] != -32000.0))
                    {
                        flux_tmp = (flux1[i] + flux2[j] * rapport_flux) / 2.0;
                        flux1[i] = -32000.0;
                        flux2[j] = -32000.0;
                        cont = 1;
                    }
                }
                string newline;
                if (cont == 0)
                {
                    newline = wave1[i].ToString() + " " + flux1[i].ToString();
                    sw.WriteLine(newline);
                }
                else
                {
                    newline = wave1[i].ToString() + " " + flux_tmp.ToString();
                    sw.WriteLine(newline);
                }
            }
            // The points of spectrum 2 still unpaired are appended after all of spectrum 1, scaled
            // by the factor and without any sorting. Points holding -32000.0, whether paired above
            // or already blank on input, are left out.
            for (int j = 0; j < npts2; j++)
            {
                if (flux2[j] != -32000.0)
                {
                    double x = flux2[j] * rapport_flux;
                    string newline = wave2[j].ToString() + " " + x.ToString();
                    sw.WriteLine(newline);
                }
            }
            sw.Flush();
            sw.Close();
            return true;
        }

        /*--------------------------------------------------------*/
        /* Evaluation du continuum par filtrage median iteratif.  */
        /*--------------------------------------------------------*/
        bool find_continuum(string path, string n_spectre, string n_continuum, System.Windows.Forms.TextBox txtOut)
        {
            // The continuum comes from an iterated moving average: lwin is the window passed to
            // smthMovingAverage and niter the number of passes.
            int lwin = 281;
            int niter = 80;

            txtOut.Text = txtOut.Text + "Evaluation du continuum... \r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();

            FileIO fileio = new FileIO();


            string nom_in = path + n_spectre + ".dat";
            int npts = 0;
            int ier = fileio.ChargeSpectre(nom_in, 2, ref npts);
            if (ier != 0)
                return false;
            double[] wave = new double[npts];
            double[] flux = new double[npts];
            double[] flux2 = new double[npts];
            double[] d = new double[npts];
            double[] d2 = new double[npts];

            for (int k = 0; k < npts; k++)
            {
                wave[k] = fileio.spectre[k, 0];
                flux2[k] = flux[k] = fileio.spectre[k, 1];
                d[k] = 1.0;
            }
            MathUtil mathUtil = new MathUtil();

            // Wavelengths are shifted to start at zero during the work, and the offset is added
            // back when saving, so the output keeps the input wavelengths.
            double offset = wave[0];
            for (int i = 0; i < npts; i++)
                wave[i] = wave[i] - offset;

            if (mathUtil.smthMovingAverage(npts, lwin, d2) != 0)
            {
                System.Windows.Forms.MessageBox.Show("Problème d'ajustement (fonction MovingAverage)", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return false;
            }
            // Each pass raises every flux point lying below the current smoothed curve up to that
            // curve, then smooths the result again. Flux can only increase, so dips are pulled up
            // pass after pass while higher points are kept. A nonzero return from
            // smthMovingAverage aborts with a message.
            for (int iter = 0; iter < niter; iter++)
            {
                for (int i = 0; i < npts; i++)
                {
                    if (flux[i] < d2[i])
                        flux[i] = d2[i];
                }
                for (int i = 0; i < npts; i++)
                {
                    d2[i] = flux[i];
                }
                if (mathUtil.smthMovingAverage(npts, lwin, d2) != 0)
                {
                    System.Windows.Forms.MessageBox.Show("Problème d'ajustement (fonction MovingAverage)", "Reshel", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    return false;
                }
            }
            // The final smoothed curve d2, not the modified flux, is what gets saved as the
            // continuum in path + n_continuum + ".dat".
            for (int i = 0; i < npts; i++)
            {
                fileio.spectre[i, 0] = wave[i] + offset;
                fileio.spectre[i, 1] = d2[i];
            }
            nom_in = path + n_continuum + ".dat";
            ier = fileio.SauveSpectre(nom_in, npts);
            if (ier != 0)
                return false;
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Ecriture du fichier : " + nom_in + "\r\n";
            }
            else
            {
                txtOut.Text = txtOut.Text + "Write file : " + nom_in + "\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
            return true;
        }

        /*-------------------------------------------------------------*/
        /* Elimine les rayons cosmiques des images de type ECHELLE16.  */
        /* Il utilise une liste .lst fournie par l'utilisateur.        */
        /* Les rayons cosmiques sont remplacés par le mediane de 8     */
        /* pixels avoisinant celui qui est défectueux.                 */
        /*-------------------------------------------------------------*/
        public bool Cosmic(string path, string subpath, ref IMAGE p, string nom_cosme)
        {
            // Repairs pixels of image p listed in path + subpath + nom_cosme + ".lst". Each
            // non-blank line must have three columns. Only lines whose type is "P" or "p" act, and
            // they use the next two columns as the 1-based column i and row j. The image is
            // changed in place through p.pic, and any exception is reported and returns false.
            try
            {
                string nom_in = path + subpath + nom_cosme + ".lst";
                System.IO.StreamReader r;
                int ncol = 3;
                char[] delimiters = new char[] { ' ', '\t' };
                Processing pro = new Processing();
                r = new System.IO.StreamReader(nom_in);
                string line;
                string[] split;
                int lcosme = 0;
                while (true)
                {
                    line = r.ReadLine();
                    if (line == null)
                        break;
                    line = line.Trim(); // remove leading spaces.
                    if (line.Length != 0)
                    {
                        split = line.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
                        if (split.Length != ncol)
                        {
                            System.Windows.Forms.MessageBox.Show("ERREUR : le nombre de colonnes est différent de " + ncol.ToString());
                            r.Close();
                            r.Dispose();
                            return false;
                        }
                        else
                        {
                            string type = split[0];
                            int[] z = new int[8];
                            if ((type.CompareTo("P") == 0) || (type.CompareTo("p") == 0))
                            {
                                int i = System.Convert.ToInt32(split[1]);
                                int j = System.Convert.ToInt32(split[2]);
                                // Pixels close to the border are left untouched so that all eight
                                // neighbours exist; with imax = 100, only i from 3 to 97 is
                                // accepted, and j is limited the same way by jmax.
                                if ((i > 2) && (j > 2) && (i < p.imax - 2) && (j < p.jmax - 2))
                                {
                                    // k is the zero-based index in row-major order with imax
                                    // pixels per row, so ±1 moves along i and ±imax along j. z
                                    // collects the 3×3 block around the pixel without its centre,
                                    // and the value pro.hmedian returns for it replaces the pixel.
                                    int k = (i - 1) + ((j - 1) * p.imax);
                                    z[0] = p.pic[k - p.imax - 1];
                                    z[1] = p.pic[k - 1];
                                    z[2] = p.pic[k + p.imax - 1];
                                    z[3] = p.pic[k - p.imax];
                                    z[4] = p.pic[k + p.imax];
                                    z[5] = p.pic[k - p.imax + 1];
                                    z[6] = p.pic[k + 1];
                                    z[7] = p.pic[k + p.imax + 1];
                                    p.pic[k] = pro.hmedian(ref z);
                                }
                            }
                            lcosme++;
                        }
                    }
                }
                r.Close();
                r.Dispose();
                return true;
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
        }
    }
}
