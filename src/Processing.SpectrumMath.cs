/*
 * Spectrum and image processing routines on two layouts of table: most methods use a [2, n] array
 * with wavelengths in row 0 and intensities in row 1, while SameBase and the H2O profile builders
 * use [n, 2] with the same meaning in columns 0 and 1. Resampling, arithmetic between spectra and
 * translation all fit a cubic spline with MathLib.spline and evaluate it with seval. Points that
 * fall outside the other spectrum's wavelength range are marked with -32000. The image side is a
 * separable Gaussian blur that clamps at the edges, plus wrappers that load a FITS file, blur it
 * and write it back. The H2O builders model a telluric transmission curve from a line table and
 * divide the base spectrum by it.
 */
using System;
using System.Windows.Forms;
using dalsavan;


//Fonctions de traitement du spectre
//Filtrage gaussien - Normalisation - Etalonnage spectral...


namespace dalsavan
{
   partial class Processing
    {
        //-----------------------------------------------------------
        //DETERMINE LE PROFIL DE RAIE
        //-----------------------------------------------------------
        public void pic2data04(double[] profil, ref double[,] resultat, double coef4, double coef3, double coef2, double coef1, double coef0, double lambda_ref, double pos_ref, double lambda0, double pas, bool flag_interpol)
        {
            //déterminer les paramètres de fit du profil

            //déterminer le profil =  Table[0]=lambda - Table[1]=integration

            int imax, i;
            // Maps pixel indices to wavelengths with a fourth-degree dispersion polynomial,
            // shifted so that pixel pos_ref lands on lambda_ref, fits a spline of the profile
            // against those wavelengths, and resamples it on a regular grid starting at lambda0
            // with step pas. The result goes into the two-row resultat, which this method
            // replaces.
            double t;
            // b, c and d receive the spline coefficients from MathLib.spline, and seval needs them
            // again for every output sample.
            double[] xval = new double[profil.Length], yval = new double[profil.Length], b = new double[profil.Length], c = new double[profil.Length], d = new double[profil.Length], cval = new double[profil.Length];
            double delta_lambda_ref;

            //Correction du delta_lambda si le point lambda_ref n'est pas au max
            //On sait que y position du pixel de référence est égale à pos_ref donc en ce point y = lambda_ref
            delta_lambda_ref = (coef0 + pos_ref * coef1 + pos_ref * pos_ref * coef2 + pos_ref * pos_ref * pos_ref * coef3 + pos_ref * pos_ref * pos_ref * pos_ref * coef4) - lambda_ref;
            //cela revient à une translation de la courbe - Dérivée de l'equation par y

            // translate x0
            t = (3 * coef3 * pos_ref * pos_ref + 2 * coef2 * pos_ref + coef1);
            // Dividing by the slope t, built from coef1 to coef3 at pos_ref, turns the wavelength
            // error into a pixel offset. For example, an error of +2 with a slope of 0.5 per pixel
            // gives a shift of 4 pixels.
            delta_lambda_ref /= t;
            for (i = 0; i < profil.Length; i++)
            {

                // Shifting each pixel coordinate by the offset moves the whole curve so that
                // pos_ref maps close to lambda_ref. With an offset of 4, array index 0 (image row
                // 1) is evaluated at t = -3.
                t = i + 1 - delta_lambda_ref; //+1 because coordonnées Y image commencent à 1....

                // cval[i] is the wavelength given to pixel i after the correction, and it is the
                // spline abscissa below.
                cval[i] = coef4 * t * t * t * t + coef3 * t * t * t + coef2 * t * t + coef1 * t + coef0;

            }
            for (i = 0; i < profil.Length; i++)
            {
                // The spline is fitted with wavelength as x and raw profile value as y, so the
                // later resampling runs in wavelength space.
                xval[i] = cval[i];
                yval[i] = (double)profil[i];
            }

            MathLib matlib = new MathLib();
            // Fills b, c and d from xval and yval. These coefficients must exist before seval is
            // called.
            matlib.spline(profil.Length, xval, yval, b, c, d);
            //determiner le profil
            imax = profil.Length;
            // The sample count is the covered wavelength span divided by pas, truncated. A span of
            // 6500 to 6600 with pas 0.5 gives 200 samples. The grid starts at lambda0, not at
            // cval[0].
            imax = (int)((cval[imax - 1] - cval[0]) / pas);
            // The caller's array is replaced, so any reference the caller held to the previous
            // array is no longer updated.
            resultat = new double[2, imax];
            for (i = 0; i < imax; i++)
            {
                // Output wavelengths are regularly spaced from lambda0, independent of the fitted
                // pixel wavelengths.
                resultat[0, i] = lambda0 + (double)i * pas;
                // Grid points outside the calibrated range have no data to interpolate from, so
                // they are set to zero instead of being extrapolated.
                if (resultat[0, i] < cval[0] || resultat[0, i] > cval[profil.Length - 1])
                {
                    resultat[1, i] = 0.0;
                }
                else
                {
                    // flag_interpol is passed through to seval unchanged. The value is the profile
                    // interpolated at this grid wavelength.
                    resultat[1, i] = matlib.seval(profil.Length, resultat[0, i], xval, yval, b, c, d,flag_interpol);
                }
            }
        }

        //------------------------------------
        //CALCULE LA RESOLUTION DU SPECTRE
        //------------------------------------
        public void compute_resolution(double coef4,double coef3,double coef2,double coef1,double lambda_ref, double pos_ref,double fwhm,int imax,ref double resolution)
        {
            // t acts as a replacement constant term, chosen so that the polynomial gives exactly
            // lambda_ref at pos_ref. coef0 is therefore not needed as a parameter.
            double t = lambda_ref - (pos_ref * coef1 + pos_ref * pos_ref * coef2 + pos_ref * pos_ref * pos_ref * coef3 + pos_ref * pos_ref * pos_ref * pos_ref * coef4);
            // Uses the centre of an imax-pixel detector as a 1-based coordinate. With imax 1000, x
            // is 501.
            double x = (imax / 2.0) + 1;
            // x2 is the wavelength at the centre pixel.
            double x2 = coef4 * x * x * x * x + coef3 * x * x * x + coef2 * x * x + coef1 * x + t;
            x = (imax / 2.0) + 2;
            // x3 is the wavelength one pixel further, so x3 - x2 is the local dispersion per
            // pixel.
            double x3 = coef4 * x * x * x * x + coef3 * x * x * x + coef2 * x * x + coef1 * x + t;
            // Resolution is wavelength divided by line width in wavelength units, with fwhm given
            // in pixels. A wavelength of 6563, a dispersion of 0.1 and an fwhm of 2 give 6563 /
            // 0.2 = 32815.
            resolution = x2 / (fwhm * (x3-x2));
        }

        //-----------------------------------------------------
        //Fonction de translation de l'axe X pour le spectre num
        //----------------------------------------------------

        public void translate_spectre(double[,] table_in,double delta_lambda, bool flag_interpol)
        {
            //Déclarations
            int i;
            int taille;
            double[] x, y, b, c, d, resultat;
            double t;


            //initailisation des tableaux à 0
            taille = table_in.Length / 2;
            // Shifts the intensities of a [2, n] spectrum along its own wavelength axis by
            // delta_lambda, in place. Row 0 is left unchanged.
            x = new double[taille];
            y = new double[taille];
            resultat = new double[taille];
            b = new double[taille];
            c = new double[taille];
            d = new double[taille];

            //Initailisation du spectre d'entrée
            for (i = 0; i < taille; i++)
            {
                // Copies both rows because the spline must be fitted on the unshifted data while
                // row 1 is later overwritten.
                x[i] = table_in[0, i];
                y[i] = table_in[1, i];
            }

            MathLib matlib = new MathLib();
            // The spline is built once on the copies x and y. Overwriting table_in afterwards does
            // not affect evaluation.
            matlib.spline(taille, x, y, b, c, d);

            // Each output sample takes the value found delta_lambda earlier on the axis. For a
            // delta of 2, the value at 6565 becomes the old value at 6563, so features move toward
            // longer wavelengths.
            for (i = 0; i < taille; i++)
            {
                //trnaslation directe vers le rouge = soustraire l'axe X
                t = table_in[0, i] - delta_lambda;
                // A source position before the first sample is clamped to the second wavelength,
                // table_in[0, 1]. This needs at least two samples.
                if (t < table_in[0, 0])
                {
                    resultat[i] = matlib.seval(taille, table_in[0, 1], x, y, b, c, d, flag_interpol);
                }
                else if (t > table_in[0, taille - 1])
                {
                    // A source position past the last sample is clamped to the second-to-last
                    // wavelength.
                    resultat[i] = matlib.seval(taille, table_in[0, (taille - 2)], x, y, b, c, d, flag_interpol);
                }
                else
                {
                    // An in-range source position is interpolated with the spline directly.
                    resultat[i] = matlib.seval(taille, t, x, y, b, c, d, flag_interpol);
                }


            }
            // Results are buffered in resultat and written back only after every sample has been
            // evaluated.
            for (i = 0; i < taille; i++)
            {
                // Only intensities change. The wavelength row keeps its original values.
                table_in[1, i] = resultat[i];
            }
        }

        //-----------------------------------------------------
        //Fonction de division pour les spectres num et de ref
        //----------------------------------------------------
        public void divise_spectre(double[,] table_num, int taille_num, double[,] table_den, int taille_den, bool flag_interpol)
        {
            int i;
            double[] x;
            double[] y;
            double[] b;
            double[] c;
            double[] d;
            double[] resultat2;
            double t;



            //allocation des tableaux résultats
            x = new double[taille_den];
            // Divides the numerator spectrum by a spline interpolation of the denominator spectrum
            // at each numerator wavelength, in place. Both tables use the [2, n] layout and only
            // the first taille_num numerator columns are processed.
            y = new double[taille_den];
            resultat2 = new double[taille_den];
            b = new double[taille_den];
            c = new double[taille_den];
            d = new double[taille_den];


            //copie des valeurs
            for (i = 0; i < taille_den; i++)
            {
                // The denominator's wavelengths and intensities become the spline abscissa and
                // ordinate.
                x[i] = table_den[0, i];
                y[i] = table_den[1, i];
            }


            MathLib matlib = new MathLib();
            // The spline is fitted on the denominator only. The numerator is never resampled.
            matlib.spline(taille_den, x, y, b, c, d);

            //Divison
            for (i = 0; i < taille_num; i++)
            {
                // The numerator wavelength is the point where the denominator is evaluated.
                t = table_num[0, i];

                // Numerator wavelengths outside the denominator's range get the -32000 marker
                // instead of an extrapolated ratio.
                if (t < table_den[0, 0] || t > table_den[0, taille_den - 1])
                {
                    table_num[1, i] = -32000.0;
                }
                else
                {
                    // t is reused to hold the interpolated denominator value at this wavelength.
                    t = matlib.seval(taille_den, t, x, y, b, c, d, flag_interpol);
                    // An exactly zero denominator yields 0 instead of an infinite value. Values
                    // that are only very small still divide through.
                    if (t != 0.0)
                    {
                        table_num[1, i] = table_num[1, i] / t;
                    }
                    else
                    {
                        table_num[1, i] = 0.0;
                    }
                }


            }


        }

        //-----------------------------------------------------
        //Fonction de division pour les spectres num et de ref
        //----------------------------------------------------
        public void divise_spectre2(double[,] table_num, int taille_num, double[,] table_den, int taille_den, bool flag_interpol)
        {
            int i;
            double[] x;
            double[] y;
            double[] b;
            double[] c;
            double[] d;
            double[] resultat2;
            double t;



            //allocation des tableaux résultats
            x = new double[taille_den];
            // Same in-place division as divise_spectre, with the same -32000 marker for
            // wavelengths outside the denominator range, but with a tolerance on the denominator.
            y = new double[taille_den];
            resultat2 = new double[taille_den];
            b = new double[taille_den];
            c = new double[taille_den];
            d = new double[taille_den];


            //copie des valeurs
            for (i = 0; i < taille_den; i++)
            {
                x[i] = table_den[0, i];
                y[i] = table_den[1, i];
            }


            MathLib matlib = new MathLib();
            matlib.spline(taille_den, x, y, b, c, d);

            //Divison
            for (i = 0; i < taille_num; i++)
            {
                t = table_num[0, i];

                if (t < table_den[0, 0] || t > table_den[0, taille_den - 1])
                {
                    table_num[1, i] = -32000.0;
                }
                else
                {
                    t = matlib.seval(taille_den, t, x, y, b, c, d, flag_interpol);
                    // Denominators within 0.00005 of zero give 0 instead of a huge ratio. For
                    // example, t = 0.00001 yields 0 while t = 0.0001 divides normally.
                    if (Math.Abs(t) > 0.00005)
                    {
                        table_num[1, i] = table_num[1, i] / t;
                    }
                    else
                    {
                        table_num[1, i] = 0.0;
                    }
                }


            }


        }
        //-----------------------------------------------------
        //Fonction de multiplication pour les spectres num et de référence
        //----------------------------------------------------
        public void multiplie_spectre(double[,] table_num, int taille_num, double[,] table_den, int taille_den, bool flag_interpol)
        {
            int i;
            double[] x;
            double[] y;
            double[] b;
            double[] c;
            double[] d;
            double[] resultat2;
            double t;


            //allocation des tableaux résultats
            x = new double[taille_den];
            // Multiplies the first taille_num numerator intensities by the spline-interpolated
            // second spectrum, in place, on [2, n] tables.
            y = new double[taille_den];
            resultat2 = new double[taille_den];
            b = new double[taille_den];
            c = new double[taille_den];
            d = new double[taille_den];


            //copie des valeurs
            for (i = 0; i < taille_den; i++)
            {
                x[i] = table_den[0, i];
                y[i] = table_den[1, i];
            }


            MathLib matlib = new MathLib();
            matlib.spline(taille_den, x, y, b, c, d);

            //Multiplication
            for (i = 0; i < taille_num; i++)
            {
                t = table_num[0, i];

                if (t < table_den[0, 0] || t > table_den[0, taille_den - 1])
                {
                    // Wavelengths outside the second spectrum's range get the -32000 marker rather
                    // than a product.
                    table_num[1, i] = -32000.0;
                }
                else
                {
                    t = matlib.seval(taille_den, t, x, y, b, c, d, flag_interpol);
                    // No zero check is needed here because multiplication cannot overflow on a
                    // zero factor.
                    table_num[1, i] = table_num[1, i] * t;
                }


            }
        }
        //------------------------------
        //SOMME OU SOUSTRATION SPECTRE
        //-----------------------------
        public void somme_spectre(double[,] table_num, int taille_num, double[,] table_den, int taille_den, int flag, bool flag_interpol)
        {
            int i;
            double[] x;
            double[] y;
            double[] b;
            double[] c;
            double[] d;
            double[] resultat2;
            double t;


            //allocation des tableaux résultats
            x = new double[taille_den];
            // Adds the interpolated second spectrum to the first when flag is 0, and subtracts it
            // for any other flag value, in place on [2, n] tables.
            y = new double[taille_den];
            resultat2 = new double[taille_den];
            b = new double[taille_den];
            c = new double[taille_den];
            d = new double[taille_den];


            //copie des valeurs
            for (i = 0; i < taille_den; i++)
            {
                x[i] = table_den[0, i];
                y[i] = table_den[1, i];
            }

            MathLib matlib = new MathLib();
            matlib.spline(taille_den, x, y, b, c, d);

            //Somme
            if (flag == 0)
            {
                // Addition branch: each numerator wavelength is matched against the spline of
                // table_den.
                for (i = 0; i < taille_num; i++)
                {
                    t = table_num[0, i];
                    if (t < table_den[0, 0] || t > table_den[0, taille_den - 1])
                    {
                        // Out-of-range wavelengths are marked with -32000 in both branches.
                        table_num[1, i] = -32000.0;
                    }
                    else
                    {
                        t = matlib.seval(taille_den, t, x, y, b, c, d, flag_interpol);
                        table_num[1, i] = table_num[1, i] + t;
                    }
                }
            }
            //Soustraction
            else
            {
                // Subtraction branch: it is chosen for any non-zero flag, not only 1.
                for (i = 0; i < taille_num; i++)
                {
                    t = table_num[0, i];
                    if (t < table_den[0, 0] || t > table_den[0, taille_den - 1])
                    {
                        table_num[1, i] = -32000.0;
                    }
                    else
                    {
                        t = matlib.seval(taille_den, t, x, y, b, c, d, flag_interpol);
                        table_num[1, i] = table_num[1, i] - t;
                    }
                }
            }
        }
        //----------------------------
        //NORMALISATION SPECTRE
        //-------------------------------
        //b1 b2 valeurs des coordonnées pour normaliser le spectre
        public bool normalise_spectre(double[,] table, double b1, double b2,ref double normalisation)
        {
            // Divides row 1 by the mean intensity found between b1 and b2, inclusive, and returns
            // that mean through normalisation. It returns false without touching the table when no
            // sample lies in the window.
            int i;
            int n = 0;
            double t = 0.0;
            // A [2, n] array has 2n elements, so half its Length is the sample count.
            int taille = table.Length / 2;
            
           
            // v1 and v2 are the spectrum's first and last wavelengths, shown in the warning when
            // the window misses the data.
            double v1 = table[0, 0];
            double v2 = table[0, taille - 1];

            //s=somme
            for (i = 0; i < taille; i++)
            {
                // Both bounds are inclusive. Samples at exactly b1 or b2 count.
                if (table[0, i] >= b1 && table[0, i] <= b2)
                {
                    t = t + table[1, i];
                    n++;
                }
            }

            if (n != 0)
            {
                // Mean over the window. For example, three samples valued 2, 4 and 6 inside [b1,
                // b2] give 4.
                t = t / (double)n;
            }
            else
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Le spectre ne peut pas être normalisé - Bornes \r\nimposées [" + b1.ToString("0.0") + " - " + b2.ToString("0.0") + "] incorrectes par \r\nrapports aux valeurs actuelles [" + v1.ToString("0.0") + " - " + v2.ToString("0.0")+"].", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    MessageBox.Show("Impossible to normalize the spectrum - The given \r\nnormalisation limits [" + b1.ToString("0.0") + " - " + b2.ToString("0.0") + "] are not compatibles with \r\nactual values [" + v1.ToString("0.0") + " - " + v2.ToString("0.0")+"].", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Returns early, so neither the table nor normalisation is changed in this case.
                return false;
            }

            // A mean below 0.000001, including any negative mean, triggers a warning. The divisor
            // is then forced to 1, which leaves the spectrum unchanged but still returns true with
            // normalisation = 1.
            if (t < 0.000001)
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Le spectre ne peut pas être normalisé : valeur de normalisation nulle (vérifier l'étalonnage spectral et la coordonnée Y du spectre).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    MessageBox.Show("Unable to normalize the spectrum: null normalization value (check spectral calibration and Y position value of the spectra).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                t = 1.0;
            }

            // Every sample is divided, including those outside the window.
            for (i = 0; i < taille; i++)
            {
                table[1, i] = table[1, i] / t;
            }
            // normalisation reports the divisor actually used, so callers can undo the scaling by
            // multiplying.
            normalisation = t;
            return true;
        }

        //-------------------------------------------------
        //Détermine l'intensité d'un spectre en mode immediate
        //--------------------------------------------------------
        public bool get_spectre_intensite(double[,] table, double b1, double b2,ref double intensite)
        {
            // Computes the mean intensity between b1 and b2, inclusive, into intensite, and
            // returns false if no sample lies in the window.
            int n = 0;

            // Sample count of the [2, n] table.
            int taille = table.Length / 2;



            //s=somme
            for (int i = 0; i < taille; i++)
            {
                // Same inclusive window test as normalise_spectre.
                if (table[0, i] >= b1 && table[0, i] <= b2)
                {
                    // Accumulation starts from the value passed in through intensite, not from
                    // zero.
                    intensite += table[1, i];
                    n++;
                }
            }

            if (n != 0)
            {
                // Divides the accumulated total by the number of samples in the window.
                intensite = intensite / (double)n;
            }
            else
            {
                // On an empty window intensite keeps whatever value the caller passed.
                return false;
            }




            return true;
        }

        //----------------------------
        //NORMALISATION SPECTRE
        //-------------------------------
        //normalisation au max
        public void normalise_spectre_to_max(double[,] table, ref double normalisation)
        {
            
            // Scales row 1 so that its largest value becomes 1 and reports that maximum through
            // normalisation.
            int taille = table.Length / 2;
           
           

            double v1 = table[0, 0];
            double v2 = table[0, taille - 1];
            // The search starts just below zero, so a spectrum whose largest value is 0 ends with
            // t = 0.
            double t = -0.0000000001;
            for (int i = 0; i < taille; i++)
            {
                // Tracks the running maximum of the intensities. A peak of 250 leads to division
                // by 250.
                if (table[1, i] > t) t = table[1, i];

            }

            // When the maximum is exactly zero, division is skipped and the table is left
            // unchanged.
            if (t != 0.0)
            {
                for (int i = 0; i < taille; i++)
                {
                    table[1, i] = table[1, i] / t;
                }
            }
            // normalisation is the divisor used, or the raw maximum when no division happened.
            normalisation = t;
        }

        //--------------------------------------
        //Distribution de Planck
        //-------------------------------------
        private double compute_black_body(double lambda, double temperature)
        {
            // Black-body intensity at a given wavelength and temperature, computed with the Planck
            // law in micron units.
            double retval;
            double c1 = 37398.76;
            double c2 = 14387.69;


            //exprimé en microns
            lambda = lambda / 10000.0;
            // Planck form c1 / λ^5 / (exp(c2 / (λT)) - 1), with λ in microns. Because the input is
            // divided by 10000 first, 5000 on the input axis becomes 0.5.
            retval = c1 / Math.Pow(lambda, 5.0) * (1.0 / (Math.Exp(c2 / lambda / (temperature)) - 1));


            return retval;
        }

        //----------------------------
        //PLANCK
        //-------------------------------
        public void planck_correct(ref double[,] table, double temperature)
        {
            // Multiplies each sample by the black-body curve at its wavelength, in place, and
            // zeroes everything outside 3000 to 12000 on the wavelength axis.
            int taille = table.Length / 2;
            for (int i = 0; i < taille; i++)
            {
                // The curve is evaluated for every sample, including those that the range test
                // then zeroes.
                double t = compute_black_body(table[0, i], temperature);

                // Samples outside 3000 to 12000 are set to 0 instead of being scaled.
                if (table[0, i] < 3000.0 || table[0, i] > 12000.0)
                {
                    table[1, i] = 0.0;
                }
                else
                {
                    // In-range samples are multiplied by the black-body value at their own
                    // wavelength.
                    table[1, i] = table[1, i] * t;
                }
            }
        }

        //=======================================
        //FILTRAGE
        //======================================
        public bool gauss2(string path, string entree, string sortie, double sigma, ref FITS_2D header, TextBox txtOut)
        {


            // Loads path + entree + Global.FITS, blurs it with the IMAGE overload of gauss_filter,
            // and writes path + sortie + Global.FITS as 32-bit FITS. It returns false on load,
            // write or any exception.
            try
            {
                //update
                FileIO globfile = new FileIO();
                // File names are plain concatenation, so path must already end with its separator.
                string inputname = path + entree + Global.FITS;
                string outputname = path + sortie + Global.FITS;
                IMAGE img_data = new IMAGE();
                img_data.sh = 4095;

                //load inputname img to data
                if (globfile.LoadImage(inputname, ref img_data, ref header) == false) return false;

                //Filter
                if (Global.LANGUE == "FR")
                {
                    // The progress line is appended in the language chosen by Global.LANGUE.
                    txtOut.Text = txtOut.Text + "Filtrage..." + System.Environment.NewLine;

                }
                else
                {
                    txtOut.Text = txtOut.Text + "Filtering..." + System.Environment.NewLine;
                }
                // Scrolls to the end and runs pending UI messages so the text appears before the
                // blocking filter starts.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();




                // The image pixels are filtered in place inside img_data.
                gauss_filter(ref img_data, sigma);

                //save to outputname
                if (globfile.writeFits32(outputname, img_data, header) == false) return false;


                return true;

            }
            catch (Exception Ex)
            {

                // Any exception is shown to the user and turned into a false return.
                MessageBox.Show("Erreur : " + Ex);
                return false;

            }




        }

        //Similaire à gauss_2 mais on ne filtre pas la partie de l'image "non spectrale" à droite
        public bool gauss_opt(string path, string entree, string sortie, double sigma, int limite_x, ref FITS_2D header, TextBox txtOut)
        {


            // Like gauss2, but after blurring, columns from limite_x to the right edge are
            // restored to their original values, so only the columns left of limite_x stay
            // filtered.
            try
            {
                //update
                FileIO globfile = new FileIO();
                string inputname = path + entree + Global.FITS;
                string outputname = path + sortie + Global.FITS;
                IMAGE img_data = new IMAGE();
                img_data.sh = 4095;

                //load inputname img to data
                if (globfile.LoadImage(inputname, ref img_data, ref header) == false) return false;

                // limite_x must lie inside the image width. Otherwise the method logs a message
                // and returns false without writing a file.
                if(limite_x>img_data.imax-1)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Limite X incorrecte." + System.Environment.NewLine;

                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Incorrect value for X-limit" + System.Environment.NewLine;
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    return false;
                }
                //Sauvegarde dans un tableau temporaire la zone avant X limite
                int[] pic_init = new int[img_data.imax * img_data.jmax];
                // A full copy of the pixels is taken before filtering. It is the source for
                // restoring the right-hand columns.
                img_data.pic.CopyTo(pic_init, 0);
               
                //Filter
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Filtrage..." + System.Environment.NewLine;

                }
                else
                {
                    txtOut.Text = txtOut.Text + "Filtering..." + System.Environment.NewLine;
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                //Filtrage normal
                gauss_filter(ref img_data, sigma);
                //Ecriture de la partie initiale sur l'image filtrée par pas de x dans le vecteur optimisé
                for (int j = 0; j < img_data.jmax; j++)
                {
                   // Pixels are stored row by row, so pixel (i, j) is at j * imax + i.
                   int ind=j*img_data.imax;
                   // Restores columns limite_x to imax - 1 in every row. With imax 1000 and
                   // limite_x 800, columns 800 to 999 get their original values. Columns just left
                   // of the limit were still blurred using neighbours from the right-hand part.
                   for (int i = limite_x; i < img_data.imax; i++)
                    {
                        img_data.pic[ind + i] = pic_init[ind + i];
                    }
                }



                //save to outputname
                if (globfile.writeFits32(outputname, img_data, header) == false) return false;


                return true;

            }
            catch (Exception Ex)
            {

                MessageBox.Show("Erreur : " + Ex);
                return false;

            }

        }
        /// <summary>
        /// Blurs an IMAGE in place with a separable normalized Gaussian kernel: first a horizontal
        /// pass into a double buffer, then a vertical pass back into the int pixels. Edges are
        /// clamped. sigma must be in (0, 25]. Zero or negative values return false silently, and
        /// values above 25 show a message and return false.
        /// </summary>
        public bool gauss_filter(ref IMAGE p, double sigma)
        {



            if (sigma <= 0.0)
            { return false; }
            if (sigma > 25.0)
            {
                MessageBox.Show("ERREUR : la valeur de sigma doit être comprise entre 0 et 25");
                return false;
            }

            // The kernel width is 15σ + 1, truncated, with a minimum of 3. σ = 1 gives 16, which
            // the odd-size step makes 17.
            int masque = (int)(15.0 * sigma + 1);
            if (masque < 3) masque = 3;
            // The weight array gets 5 spare slots, so the later increment that makes masque odd
            // still fits.
            double[] filtre = new double[masque + 5];

            // An odd width gives a kernel with a single centre tap. dm1 is its half-width, for
            // example 8 when masque is 17.
            if (masque % 2 == 0) masque++;
            int dm1 = (masque - 1) / 2;
            double s = 0;

            // Unnormalized Gaussian weight exp(-t² / 2σ²) for each offset t from -dm1 to +dm1.
            for (int i = 0; i < masque; i++)
            {
                double t = (double)(i - dm1);
                filtre[i] = (double)Math.Exp(-1.0 * t * t / 2.0 / sigma / sigma);
                s += filtre[i];
            }
            // Dividing by the sum makes the weights add to 1, so a flat region keeps its level
            // after filtering.
            for (int i = 0; i < masque; i++)
            {
                filtre[i] = filtre[i] / s;
            }

            int imax = p.imax;
            int jmax = p.jmax;

            // The intermediate result is kept in doubles so the first pass does not lose precision
            // before the second.
            double[] temp = new double[imax * jmax];

            // Horizontal pass: each row is convolved with the kernel into temp.
            for (int j = 0; j < jmax; j++)
            {
                int el = j * imax;

                for (int i = 0; i < imax; i++)
                {
                    double t = 0.0;
                    for (int i2 = 0; i2 < masque; i2++)
                    {
                        int ktemp = i + i2 - dm1;
                        // Neighbours past either edge reuse the border pixel. For i = 0 and dm1 =
                        // 8, offsets -8 to -1 all read column 0.
                        if (ktemp < 0) ktemp = 0;
                        if (ktemp > imax - 1) ktemp = imax - 1;
                        t = t + filtre[i2] * (double)p.pic[el + ktemp];
                    }
                    temp[el + i] = t;
                }
            }

            // Vertical pass: each column of temp is convolved and written back to the image, with
            // the same edge clamping on rows.
            for (int i = 0; i < imax; i++)
            {

                for (int j = 0; j < jmax; j++)
                {
                    double t = 0.0;

                    int ktemp = j * imax + i;

                    for (int j2 = 0; j2 < masque; j2++)
                    {
                        int l = j + j2 - dm1;
                        if (l < 0) l = 0;
                        if (l > jmax - 1) l = jmax - 1;
                        t = t + filtre[j2] * temp[l * imax + i];
                    }

                    // The cast truncates toward zero, so 12.9 is stored as 12.
                    p.pic[ktemp] = (int)t;
                }
            }
            return true;
        }





        //Fonction de filtrage gaussien sur l'image
        public bool gauss_filter(int[] p, int imax, int jmax, double sigma)
        {
            // Overload on a raw int array of imax × jmax row-major pixels. The sigma checks are
            // the same, but the kernel is narrower, 5σ + 1. The fixed 130-weight array covers the
            // largest kernel allowed: σ = 25 gives 126, rounded up to 127.
            double[] filtre = new double[130];

            if (sigma <= 0.0)
            { return false; }
            if (sigma > 25.0)
            {
                MessageBox.Show("ERREUR : la valeur de sigma doit être comprise entre 0 et 25");
                return false;
            }

            // σ = 2 gives 11, which is already odd, so dm1 = 5.
            int masque = (int)(5.0* sigma + 1);
            if (masque < 3) masque = 3;
            double s = 0;
            if (masque % 2 == 0) masque++;
            int dm1 = (masque - 1) / 2;

            for (int i = 0; i < masque; i++)
            {
                double t = (double)(i - dm1);
                filtre[i] = (double)Math.Exp(-1.0 * t * t / 2.0 / sigma / sigma);
                s += filtre[i];
            }
            for (int i = 0; i < masque; i++)
            {
                filtre[i] = filtre[i] / s;
            }



            // The horizontal pass writes into temp so that the vertical pass reads unmodified
            // horizontal results.
            double[] temp = new double[imax * jmax];

            for (int j = 0; j < jmax; j++)
            {
                int el = j * imax;
                for (int i = 0; i < imax; i++)
                {
                    double t = 0;
                    for (int i2 = 0; i2 < masque; i2++)
                    {
                        int ktemp = i + i2 - dm1;
                        // The same border clamping as in the IMAGE overload is applied to columns.
                        if (ktemp < 0) ktemp = 0;
                        if (ktemp > imax - 1) ktemp = imax - 1;
                        t = t + filtre[i2] * (double)p[el + ktemp];
                    }
                    temp[el + i] = t;
                }
            }


            for (int i = 0; i < imax; i++)
            {

                for (int j = 0; j < jmax; j++)
                {
                    double t = 0;
                    int ktemp = j * imax + i;
                    for (int j2 = 0; j2 < masque; j2++)
                    {
                        int l = j + j2 - dm1;
                        if (l < 0) l = 0;
                        if (l > jmax - 1) l = jmax - 1;
                        t = t + filtre[j2] * temp[l * imax + i];

                    }
                    // The result overwrites the caller's array and is truncated to int.
                    p[ktemp] = (int)t;
                }
            }
            return true;
        }

        //Fonction de filtrage gaussien sur l'image
        public bool gauss_filter(double[] p, int imax, int jmax, double sigma)
        {
            // Double overload with the same kernel and passes as the int[] version. The result is
            // written back without truncation.
            double[] filtre = new double[130];
            if (sigma <= 0.0)
            { return false; }
            if (sigma > 25.0)
            {
                MessageBox.Show("ERREUR : la valeur de sigma doit être comprise entre 0 et 25");
                return false;
            }

            int masque = (int)(5.0 * sigma + 1);
            if (masque < 3) masque = 3;
            if (masque % 2 == 0) masque++;
            int dm1 = (masque - 1) / 2;
            double s = 0;

            for (int i = 0; i < masque; i++)
            {
                double t = (double)(i - dm1);
                filtre[i] = (double)Math.Exp(-1.0 * t * t / 2.0 / sigma / sigma);
                s += filtre[i];
            }
            for (int i = 0; i < masque; i++)
            {
                filtre[i] = filtre[i] / s;
            }



            double[] temp = new double[imax * jmax];

            for (int j = 0; j < jmax; j++)
            {
                int el = j * imax;
                for (int i = 0; i < imax; i++)
                {
                    double t = 0;
                    for (int i2 = 0; i2 < masque; i2++)
                    {
                        int ktemp = i + i2 - dm1;
                        if (ktemp < 0) ktemp = 0;
                        if (ktemp > imax - 1) ktemp = imax - 1;
                        t = t + filtre[i2] * p[el + ktemp];
                    }
                    temp[el + i] = t;
                }
            }


            for (int i = 0; i < imax; i++)
            {

                for (int j = 0; j < jmax; j++)
                {
                    double t = 0;
                    int ktemp = j * imax + i;
                    for (int j2 = 0; j2 < masque; j2++)
                    {
                        int l = j + j2 - dm1;
                        if (l < 0) l = 0;
                        if (l > jmax - 1) l = jmax - 1;
                        t = t + filtre[j2] * temp[l * imax + i];
                    }
                    // Stores the full double value in the caller's array.
                    p[ktemp] = t;
                }
            }
            return true;
        }
        //-----------------------------------------------
        //REDUCTION PORTION DE SPECTRE
        //----------------------------------------------
        public void crop_spectre(ref double[,] table, double lambda1, double lambda2)
        {
            // Replaces the [2, n] table with only the samples whose wavelength lies in [lambda1,
            // lambda2], inclusive, in their original order. Exceptions are shown in a message box
            // instead of being thrown.
            try
            {
                int taille;
                // Sample count of the two-row table.
                taille = table.Length / 2;
                double[] longueur_onde = new double[taille];
                double[] intensite = new double[taille];
                //init juste pour taille
                for (int i = 0; i < taille; i++)
                {

                    // Copies are needed because the table reference is replaced before the samples
                    // are copied into it.
                    longueur_onde[i] = table[0, i];
                    intensite[i] = table[1, i];
                }

                int i_debut, i_fin;
                //Nouvelles tailles
                i_debut = 0;
                // The first pass only counts matching samples to size the new array.
                for (int i = 0; i < taille; i++)
                {
                    if (longueur_onde[i] >= lambda1 && longueur_onde[i] <= lambda2) i_debut++;
                }


                i_fin = i_debut;


                // If no sample matches, the table becomes a [2, 0] array.
                table = new double[2, i_fin];
                i_debut = 0;
                for (int i = 0; i < taille; i++)
                {

                    // The second pass repeats the same test and fills the new array in order, so
                    // both passes must keep identical conditions.
                    if (longueur_onde[i] >= lambda1 && longueur_onde[i] <= lambda2)
                    {
                        table[0, i_debut] = longueur_onde[i];
                        table[1, i_debut] = intensite[i];

                        i_debut++;
                    }
                }


            }
            catch (Exception Ex)
            {
                MessageBox.Show("Erreur : " + Ex);

            }





        }

        //-----------------------------------------------
        //BINNING SPECTRE
        //----------------------------------------------
        public void binning_spectre(ref double[,] table, int coef)
        {
            // Averages groups of coef consecutive samples, both wavelength and intensity, into a
            // shorter [2, n] table, replacing the caller's array.
            try
            {
                int taille;
                taille = table.Length / 2;
                double[] longueur_onde = new double[taille];
                double[] intensite = new double[taille];
                //init juste pour taille
                for (int i = 0; i < taille; i++)
                {

                    // The original data is copied out before the table reference is replaced.
                    longueur_onde[i] = table[0, i];
                    intensite[i] = table[1, i];
                }

                int i_spec;
                //Nouvelles tailles
                i_spec = 0;
                // Group starts are 0, coef, 2·coef… while below taille - coef. With 10 samples and
                // coef 3, the starts are 0, 3 and 6, giving 3 bins, and sample 9 is not used.
                for (int i = 0; i < taille - coef; i += coef)
                {

                    i_spec++;
                }


                int n = i_spec;


                table = new double[2, n];

                double sum_lambda, sum_temp;
                i_spec = 0;

                for (int i = 0; i < taille - coef; i += coef)
                {
                    sum_lambda = 0; ;
                    sum_temp = 0;
                    for (int j = 0; j < coef; j++)
                    {
                        if (i + j < taille)
                        {
                            sum_lambda += longueur_onde[i + j];
                            sum_temp += intensite[i + j];
                        }
                    }
                    // Each bin's wavelength and intensity are plain means, each divided by coef.
                    table[0, i_spec] = sum_lambda / (double)coef;
                    table[1, i_spec] = sum_temp / (double)coef;
                    i_spec++;

                }


            }
            catch (Exception Ex)
            {
                MessageBox.Show("Erreur : " + Ex);

            }


        }


        //------------------------------
        //COMPENSATION RAIE H2O
        //-------------------------
        public void MakeH2OProfil(double[,] spectre_base, ref double[,] spectre_H2O, ref double[,] spectre_ratio,double sigma,double intensite,double shift)
        {
            // Builds a telluric model spectre_H2O, starting at 1 and lowered at each tabulated H2O
            // line, smooths it with smtGauss, and fills spectre_ratio with base divided by model.
            // All tables use the [n, 2] layout.
            int i;
            // In this layout GetLength(0) is the sample count.
            int length_spec = spectre_base.GetLength(0);
            spectre_H2O = new double[length_spec, 2];
            spectre_ratio = new double[length_spec, 2];
            for (i = 0; i < length_spec; i++)
            {
                spectre_H2O[i, 0] = spectre_base[i, 0];
                // The model starts as full transmission, 1, and each line subtracts from it.
                spectre_H2O[i, 1] = 1;
            }

            //Calcul du pas d'image
            double step = (spectre_base[length_spec - 1, 0] - spectre_base[0, 0]) / double.Parse((length_spec - 1).ToString());
            // Column 0 of the line table is used as wavelength and column 1 as line strength.
            H2O H2O_lines = new H2O();
            int taille = H2O_lines.lines.GetLength(0);
            int k;
            double lambda;
            for (i = 0; i < taille; i++)
            {

                lambda = H2O_lines.lines[i, 0];
                // Assumes a uniform step to find the sample just below the line. A start of 6500,
                // a step of 0.5 and a line at 6501.2 give k = 2.
                k = (int)((lambda - spectre_base[0, 0]) / step);

                // Requires k + 1 to exist too, because the line depth is shared between two
                // neighbouring samples.
                if (k >= 0 && k < length_spec - 1)
                {

                    double temp = H2O_lines.lines[i, 1];
                    // a is the fractional position between samples k and k + 1. In the example,
                    // (6501.2 - 6501) / 0.5 = 0.4.
                    double a = (lambda - spectre_base[k, 0]) / step;
                    // Linear split of the depth: 60% goes to sample k and 40% to k + 1 when a =
                    // 0.4, both scaled by intensite.
                    spectre_H2O[k, 1] -= (1 - a) * temp * intensite;
                    spectre_H2O[k + 1, 1] -= (a) * temp * intensite;
                }


            }

            // Smoothing spreads the two-sample dips into lines of finite width. It works on a 1-D
            // copy of the model column.
            MathUtil gauss = new MathUtil();

            double[] temp_gauss = new double[length_spec];


            for (i = 0; i < length_spec; i++)
            {
                temp_gauss[i] = spectre_H2O[i, 1];
            }

            gauss.smtGauss(temp_gauss, sigma);
            for (i = 0; i < length_spec; i++)
            {
                spectre_H2O[i, 1] = temp_gauss[i];
            }
            //----------------------------------------
            //Décalage du spectre h20 2 - smoother que la méthode spline
            //-------------------------------------
            int[] flag = new int[length_spec];

            // Only when shift is non-zero is spectre_base passed to TranslateSpectre together with
            // flag. Otherwise flag stays all zero.
            if (shift != 0)
            {

                TranslateSpectre(spectre_base, flag, shift);
            }



            //Ratio base/h2o
            for (i = 0; i < length_spec; i++)
            {
                // The ratio keeps the base wavelengths.
                spectre_ratio[i, 0] = spectre_base[i, 0];
                // Divides only where the model is non-zero and the sample is not flagged 1.
                // Otherwise the base intensity is copied unchanged.
                if (spectre_H2O[i, 1] != 0.0 && flag[i] != 1)
                {

                    spectre_ratio[i, 1] = spectre_base[i, 1] / spectre_H2O[i, 1];
                }
                else
                {
                    spectre_ratio[i, 1] = spectre_base[i, 1];
                }


            }


        }

        //-----------------------
        //Tentative de fit gaussien des raies atmospheriques
        //------------------------
        public void MakeH2OProfil2(double[,] spectre_base, ref double[,] spectre_H2O, ref double[,] spectre_ratio, double sigma, double intensite, double shift,bool flag_Na)
        {
            // Variant of MakeH2OProfil that draws each line as a five-sample Gaussian dip, and can
            // use the lines_na table instead of lines when flag_Na is true.
            int i;
            int length_spec = spectre_base.GetLength(0);
            spectre_H2O = new double[length_spec, 2];
            spectre_ratio = new double[length_spec, 2];
            for (i = 0; i < length_spec; i++)
            {
                spectre_H2O[i, 0] = spectre_base[i, 0];
                spectre_H2O[i, 1] = 1;
            }

            //Calcul du pas d'image
            double step = (spectre_base[length_spec - 1, 0] - spectre_base[0, 0]) / double.Parse((length_spec - 1).ToString());
            // Both line tables are read the same way: column 0 is wavelength and column 1 is
            // strength.
            H2O H2O_lines = new H2O();
            int taille;
            if (flag_Na == false)
            { taille = H2O_lines.lines.GetLength(0); }
            else
            {
                taille = H2O_lines.lines_na.GetLength(0);
            }

            // The Gaussian variance comes from 1.5 sample steps in wavelength units. A step of 0.5
            // gives a width of about 0.3185 and a variance of about 0.1014.
            double variance = 1.5 * step / 2.3548;
            variance = variance * variance;

            double lambda;


            for (i = 0; i < taille; i++)
            {
                if (flag_Na == false)
                {

                    lambda = H2O_lines.lines[i, 0];
                }
                else
                {
                    lambda = H2O_lines.lines_na[i, 0];
                }


                // d is the fractional sample index of the line. center is the nearest sample.
                double d = (lambda - spectre_base[0, 0]) / step;
                int center = (int)Math.Round(d);

                // Keeps center - 2 to center + 2 inside the array, with one extra sample of
                // margin.
                if (center >= 3 && center < length_spec - 3)
                {
                    double temp_p;

                    if (flag_Na == false)
                    {
                        temp_p = H2O_lines.lines[i, 1];
                    }
                    else
                    {
                        temp_p = H2O_lines.lines_na[i, 1];
                    }
               
                    // Each of the five taps is weighted by its wavelength distance from the true
                    // line position. For d = 10.3, the offsets are -2.3, -1.3, -0.3, 0.7 and 1.7
                    // samples, each multiplied by step.
                    double d2= ((center - 2) - d) * step;
                    double p_temp= temp_p * Math.Exp(-0.5 * (d2 * d2) / variance);
                    spectre_H2O[center - 2, 1] -=  p_temp * intensite;

                     d2 = ((center - 1) - d) * step;
                     p_temp = temp_p * Math.Exp(-0.5 * (d2 * d2) / variance);
                    spectre_H2O[center - 1, 1] -=  p_temp * intensite;

                     d2 = ((center) - d) * step;
                     p_temp = temp_p * Math.Exp(-0.5 * (d2 * d2) / variance);
                    spectre_H2O[center, 1] = spectre_H2O[center, 1] - p_temp * intensite;

                    d2 = ((center + 1) - d) * step;
                    p_temp = temp_p * Math.Exp(-0.5 * (d2 * d2) / variance);
                    spectre_H2O[center + 1, 1] -=  p_temp * intensite;

                    d2 = ((center + 2) - d) * step;
                    p_temp = temp_p * Math.Exp(-0.5 * (d2 * d2) / variance);
                    spectre_H2O[center + 2, 1] -=  p_temp * intensite;

                }

            }

            // The five-tap dips are smoothed further with smtGauss, as in MakeH2OProfil.
            MathUtil gauss = new MathUtil();

            double[] temp_gauss = new double[length_spec];


            for (i = 0; i < length_spec; i++)
            {
                temp_gauss[i] = spectre_H2O[i, 1];
            }

            // The smoothed copy replaces the model column before the ratio is taken.
            gauss.smtGauss(temp_gauss, sigma);
            for (i = 0; i < length_spec; i++)
            {
                spectre_H2O[i, 1] = temp_gauss[i];
            }
            //----------------------------------------
            //Décalage du spectre h20 2 - smoother que la méthode spline
            //-------------------------------------
            int[] flag = new int[length_spec];

            if (shift != 0)
            {

                // The shift is applied only when it is non-zero.
                TranslateSpectre(spectre_base, flag, shift);
            }



            //Ratio base/h2o
            for (i = 0; i < length_spec; i++)
            {
                // The ratio is computed with the same exclusion rules as MakeH2OProfil.
                spectre_ratio[i, 0] = spectre_base[i, 0];
                if (spectre_H2O[i, 1] != 0.0 && flag[i] != 1)
                {

                    spectre_ratio[i, 1] = spectre_base[i, 1] / spectre_H2O[i, 1];
                }
                else
                {
                    spectre_ratio[i, 1] = spectre_base[i, 1];
                }


            }


        }
        //-----------------
        //Generation spectre H2O globale - à lire
        //------------------------
        public void MakeH2OProfil3(double[,] spectre_base, ref double[,] spectre_H2O, ref double[,] spectre_ratio, double sigma, double intensite, double shift, bool flag_Na)
        {
            // Variant that draws each line directly as a Gaussian of width step × sigma over a
            // window set by sigma, with no extra smoothing pass. Entries from lines_na are scaled
            // down by 0.1.
            int i;
            int length_spec = spectre_base.GetLength(0);
            spectre_H2O = new double[length_spec, 2];
            spectre_ratio = new double[length_spec, 2];
            for (i = 0; i < length_spec; i++)
            {
                spectre_H2O[i, 0] = spectre_base[i, 0];
                spectre_H2O[i, 1] = 1;
            }

            //Calcul du pas d'image
            double step = (spectre_base[length_spec - 1, 0] - spectre_base[0, 0]) / double.Parse((length_spec - 1).ToString());
            // The line table is selected by flag_Na, as in MakeH2OProfil2.
            H2O H2O_lines = new H2O();
            int taille;
            if (flag_Na == false)
            { taille = H2O_lines.lines.GetLength(0); }
            else
            {
                taille = H2O_lines.lines_na.GetLength(0);
            }
     

            // Window length 18σ + 1, made odd, with a minimum of 3. σ = 1 gives 19 and dm1 = 9.
            // dm1 is kept at 2 or more.
            int wing = (int)(18.0 * sigma + 1);
            if (wing < 3) wing = 3;
            if (wing % 2 == 0) wing++;
            int dm1 = (wing - 1) / 2;
            if (dm1 < 2) dm1 = 2;
            



            // S is the Gaussian width in wavelength units, because sigma here counts sample steps.
            double S=step*sigma;




            for (int cnt = 0; cnt < taille; cnt++)
            {
                
                double temp_lambda, temp_p;
                if (flag_Na == false)
                {
                     temp_lambda = H2O_lines.lines[cnt, 0];
                     temp_p = H2O_lines.lines[cnt, 1];
                }
                else
                {
                    temp_lambda = H2O_lines.lines_na[cnt, 0];
                    // Line strengths from lines_na are scaled by 0.1.
                    temp_p = 0.1*H2O_lines.lines_na[cnt, 1];
                }


                // xPos is the sample nearest the line, again assuming a uniform step.
                int xPos = (int)(Math.Round(((temp_lambda - spectre_base[0, 0]) / step)));//position relative de l'epc
                double pw = intensite * temp_p;
                // Holds -1 / (2S²), the factor applied to the squared distance in the exponent.
                double twoSigmaSquared = -0.5/S / S;
                // Offsets run from -dm1 to dm1 - 1, so the window has one more sample on the left
                // than on the right.
                for (int cnt2 = -dm1; cnt2 < dm1; cnt2++)
                {
                    int x = xPos + cnt2;
                    // Samples outside the spectrum are skipped, so lines near or beyond the ends
                    // are partly drawn or not drawn at all.
                    if (x >= 0 && x < length_spec)
                    {
                        // The distance uses the sample's actual wavelength, not its index offset.
                        double temp = spectre_base[x, 0] - temp_lambda;
                        double depth_of_nth_value = pw * (double)Math.Exp(twoSigmaSquared * temp * temp);

                        // Overlapping lines add their depths, so the model can fall below zero for
                        // strong or crowded lines.
                        spectre_H2O[x, 1] -= depth_of_nth_value;
                    }
                }


            }



            //----------------------------------------
            //Décalage du spectre h20 2 - smoother que la méthode spline
            //-------------------------------------
            int[] flag = new int[length_spec];

            if (shift != 0)
            {

                // The shift is applied only when it is non-zero.
                TranslateSpectre(spectre_base, flag, shift);
            }



            //Ratio base/h2o
            for (i = 0; i < length_spec; i++)
            {
                // The ratio is computed with the same exclusion rules as the other H2O builders.
                spectre_ratio[i, 0] = spectre_base[i, 0];
                if (spectre_H2O[i, 1] != 0.0 && flag[i] != 1)
                {

                    spectre_ratio[i, 1] = spectre_base[i, 1] / spectre_H2O[i, 1];
                }
                else
                {
                    spectre_ratio[i, 1] = spectre_base[i, 1];
                }


            }


        }

        //-----------------------------------------------------
        //Rééchantillonnage d'un spectre sur la base d'un spectre de référence
        //----------------------------------------------------
        public void SameBase(double[,] table_ref, double[,] table_input, ref double[,] table_output, bool flag_interpol)
        {
            // Resamples table_input onto the wavelengths of table_ref with a spline. Both use the
            // [n, 2] layout, and the output gets one row per reference sample.
            int i;
            // In this layout GetLength(0) is the number of samples.
            int taille_ref = table_ref.GetLength(0);
            int taille_in = table_input.GetLength(0);
            double[] x;
            double[] y;
            double[] b;
            double[] c;
            double[] d;
            double[] resultat2;
            double t;


            //allocation des tableaux résultats
            x = new double[taille_in];
            y = new double[taille_in];
            b = new double[taille_in];
            c = new double[taille_in];
            d = new double[taille_in];
            resultat2 = new double[taille_in];
            // Only column 1 of table_output is filled below. Column 0 keeps its default value.
            table_output = new double[taille_ref, 2];


            //copie des valeurs
            for (i = 0; i < taille_in; i++)
            {
                // The spline is fitted on the input spectrum, whose wavelengths serve as the
                // abscissa.
                x[i] = table_input[i, 0];
                y[i] = table_input[i, 1];
            }

            MathLib matlib = new MathLib();
            matlib.spline(taille_in, x, y, b, c, d);

            //Interpolation
            for (i = 0; i < taille_ref; i++)
            {
                // Each reference wavelength is a point where the input spline is evaluated.
                t = table_ref[i, 0];

                // Reference wavelengths outside the input's range get the -32000 marker.
                if (t < table_input[0, 0] || t > table_input[taille_in - 1, 0])
                {
                    table_output[i, 1] = -32000.0;
                }
                else
                {
                    // An in-range point gets the interpolated input intensity.
                    t = matlib.seval(taille_in, t, x, y, b, c, d, flag_interpol);
                    table_output[i, 1] = t;
                }
            }
        }
    }
}
