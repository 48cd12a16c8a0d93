/*
 * Turns a band of rows in a 2-D spectral image into a 1-D profile, combines several such profiles,
 * and measures lines and noise in them. The in-memory extractors sum, take the median, take the
 * noise, or do a variance-weighted profile fit that replaces outliers, giving one value per
 * column. The string-based wrappers load the image file named path + nom_image + Global.FITS, call
 * the matching extractor and save the result as a .dat file. The compositors work on a [profile,
 * column] array and build one composite by mean with clipping, plain sum or flux-weighted sum;
 * egalise_profil can first rescale every input to a common total flux. The line routines take a
 * 1-based column window, widen it to five columns when narrower and keep it inside the profile;
 * the fitting ones refine the peak with the four-parameter Gaussian search in MipsParaFit.
 * l_calib_free_150 chains line location and fitting on a reference spectrum before handing off to
 * the rectification and resolution routines.
 */
using System;
using System.Windows.Forms;
using System.Runtime;
using System.Windows.Forms.DataVisualization.Charting;


namespace dalsavan
{
    //-------------------------------------------------------------------------
    // Classe processing
    //-------------------------------------------------------------------------
    partial class Processing
    {
        //**************************************************************
        // spectroscope optimal extraction 5th release
        //**************************************************************
        public bool l_opt5(int[] p, int[] p2, int imax, int jmax, ref double[,] profil, int lmin, int lmax, int px1, int px2, double coef)
        {
            //*******************************************************
            //* Extraction optimale du spectre
            //* Extrait les pixels dans la fenetre lmin:lmax (incluse)
            //* int* p2 : matrice contenant le profil normé

            //******************************
            //* Vérifications élémentaires
            if (px2 < px1) { int tem = px2; px2 = px1; px1 = tem; }
            // px1 and px2 are 1-based, inclusive column limits, and only they are ordered and
            // clipped here. The output in profil covers exactly these columns.
            if (px2 > imax) { px2 = imax; }
            if (px1 < 1) { px1 = 1; }
            //*
            int px, py, ii;
            double I, J, ff, num, den, dum;
            // This is the half-width of the horizontal median window, so each core column is
            // compared with two neighbours on each side. That is why medval and medfil hold five
            // values. The first three and last two columns of px1..px2 have no full median window,
            // so the edge loops below handle them.
            const int imed_opt = 2;
            int[] medval = new int[2 * imed_opt + 1];
            int[] medfil = new int[2 * imed_opt + 1];
            // These are the read noise and gain used in the variance model V1 = |J1·S·gain| +
            // RON². Both are fixed here, not taken from the caller.
            double RON = 4.3;
            double gain_adu_e = 0.255;
            if (lmax < lmin) { int tem = lmax; lmax = lmin; lmin = tem; }
            // The row window lmin..lmax is 1-based and inclusive. It must lie inside 1..jmax and
            // hold at least five rows; otherwise a message box is shown and false is returned
            // before anything is written.
            if (lmax > jmax || lmin < 1 || lmax - lmin < 4)
            {
                MessageBox.Show("ERREUR : erreur interne dans L_OPT");
                return (false);
            }
            // resu is indexed by 0-based column. The window-sized buffers hold one entry per row
            // of lmin..lmax: I1 holds the median-filtered data, J1 the normalized spatial profile,
            // V1 the per-pixel variance, and A1 a flag that stays 1 while that row may still be
            // rejected in the current column.
            double[] resu = new double[imax];
            double[] I1 = new double[lmax - lmin + 1];
            double[] J1 = new double[lmax - lmin + 1];
            double[] V1 = new double[lmax - lmin + 1];
            int[] A1 = new int[lmax - lmin + 1];

            //**********************************************************************
            // Extraction directe pour les effets de bord
            //---------------
            //--> bord gauche
            for (px = px1 - 1; px < px1 + imed_opt; px++)
            {
                // Edge columns are fitted directly. The p2 column across the row window becomes
                // J1, negatives are set to 0 and J1 is scaled to sum 1. The flux is then the
                // unweighted least-squares scale Σ J1·p / Σ J1², the value that minimises Σ (p −
                // flux·J1)².
                for (ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                {
                    J1[ii] = p2[py * imax + px];
                }
                for (J = 0, ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                {
                    if (J1[ii] < 0) { J1[ii] = 0; }
                    J += J1[ii];
                }
                for (ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                {
                    // If every profile value in the window was zero or negative, J is 0 and this
                    // division gives 0/0 = NaN. den then becomes NaN, and the IsNaN test below
                    // stores 0 for that column.
                    J1[ii] = J1[ii] / J;
                }
                for (J = 0, ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                {
                    J += J1[ii] * J1[ii];
                }
                den = J;
                num = 0;
                if (den != 0 && !Double.IsNaN(den))
                {
                    for (ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                    {
                        I = p[py * imax + px];
                        ff = J1[ii];
                        num = num + ff * I;
                    }
                    // Example: J1 = 0.25, 0.5, 0.25 and p = 10, 22, 9 give num = 2.5 + 11 + 2.25 =
                    // 15.75 and den = 0.375, so the column flux is 42.
                    resu[px] = num / den;
                }
                else { resu[px] = 0; }
            }
            //--> bord droit
            for (px = px2 - imed_opt; px < px2; px++)
            {
                // This is the same direct fit for the last two columns of the range, 0-based px2 −
                // 2 and px2 − 1.
                for (ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                {
                    J1[ii] = p2[py * imax + px]; //subwindow
                }
                for (J = 0, ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                {
                    if (J1[ii] < 0) { J1[ii] = 0; }
                    J += J1[ii];
                }
                for (ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                {
                    J1[ii] = J1[ii] / J;
                }
                for (J = 0, ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                {
                    J += J1[ii] * J1[ii];
                }
                den = J;
                num = 0;
                if (den != 0 && !Double.IsNaN(den))
                {
                    for (ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                    {
                        I = p[py * imax + px];
                        ff = J1[ii];
                        num = num + ff * I;
                    }
                    resu[px] = num / den;
                }
                else { resu[px] = 0; }
            }

            // S carries the flux estimate between the three passes made on a core column. The
            // first pass starts from the raw column sum, and each later pass uses the weighted
            // result of the pass before.
            double S = 0;
            //---
            //--> cœur de l'image
            for (px = px1 + imed_opt; px < px2 - imed_opt; px++)
            {
                //---
                //--> init
                for (ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                {
                    // Every row of the window starts out eligible for rejection. A row's flag is
                    // cleared once its pixel has been replaced, so no row is replaced twice in one
                    // column.
                    A1[ii] = 1;
                }
                //---
                //--> on itère trois fois
                for (int it = 0; it < 3; it++)
                {
                    // Each pass rebuilds I1 and J1 as the median of the five pixels px − 2..px + 2
                    // in the same row, taken from p and p2. Replaced pixels are written back into
                    // p, so these medians, and the medians of later columns, see the replaced
                    // values. If p and p2 are the same array, the profile changes as well.
                    for (J = 0, ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                    {
                        int k = 0;
                        for (int m = -imed_opt; m <= imed_opt; m++)
                        {
                            medval[k] = p[py * imax + px + m];
                            medfil[k] = p2[py * imax + px + m];
                            k++;
                        }
                        // medval and medfil are refilled before every call, so whatever state
                        // hmedian leaves in them does not carry over.
                        I1[ii] = hmedian(ref medval);
                        J1[ii] = hmedian(ref medfil);
                    }
                    //---
                    //--> normation du profil (renforce le bord faible du spectre)
                    for (J = 0, ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                    {
                        // Negative profile values are zeroed and the profile is scaled to sum 1,
                        // so S·J1 predicts each pixel of the column.
                        if (J1[ii] < 0) { J1[ii] = 0; }
                        J += J1[ii];
                    }
                    //---
                    for (ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                    {
                        J1[ii] = J1[ii] / J;
                    }
                    //---
                    if (it == 0)
                    {
                        //---
                        //--> génération dun profil brut normé, le plus propre possible
                        for (ii = 0, S = 0, py = lmin - 1; py < lmax; py++, ii++)
                        {
                            // On the first pass only, the starting flux is the raw sum of p over
                            // the window. This sets the variance weights before any weighted
                            // estimate exists.
                            S += p[py * imax + px];
                        }
                    }
                    //---
                    //--> flux le long de la ligne
                    for (ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                    {
                        // This is the expected variance of each pixel: the predicted signal J1·S
                        // times the gain, plus the read noise squared. Example: J1 = 0.2 and S =
                        // 1000 give 0.2·1000·0.255 + 4.3² = 51 + 18.49 = 69.49.
                        V1[ii] = Math.Abs(J1[ii] * S * gain_adu_e) + (Math.Pow(RON, 2));
                    }
                    //---
                    //--> intensite extraite
                    for (J = 0, ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                    {
                        // This is weighted least squares with weights 1/V1: flux = Σ J1·p/V1 ÷ Σ
                        // J1²/V1, so low-variance pixels count more. The result also becomes the S
                        // used for the next pass's variances and for the rejection test below.
                        J = J + J1[ii] * J1[ii] / V1[ii];
                    }
                    den = J;
                    num = 0;
                    if (den != 0 && !Double.IsNaN(den))
                    {
                        for (ii = 0, py = lmin - 1; py < lmax; py++, ii++)
                        {
                            dum = J1[ii] * p[py * imax + px] / V1[ii];
                            num = num + dum;
                        }
                        // When den is zero or NaN, both the column and S become 0, so the next
                        // pass's variances reduce to RON² alone.
                        resu[px] = S = num / den;
                    }
                    else { resu[px] = S = 0; }

                    //---
                    //--> Rejection des pixels aberrants 
                    //***********************************************
                    //* recherche du maximum que l'on pourra rejeter

                    //---
                    //--> auto
                    ii = 0; double dmax = -1e-10; int pos_max = 0; int i_rej = -1;
                    // Among rows still eligible, this picks the one pixel with the largest squared
                    // residual ((p − S·J1)·gain)² among those above coef²·V1. Only that pixel is
                    // handled per pass, so at most three pixels per column are replaced. Example:
                    // coef = 5 and V1 = 69.49 give a threshold of 1737, and a residual of 200 ADU
                    // gives 51² = 2601, which is rejected.
                    for (int jj = lmin - 1; jj < lmax; jj++, ii++)
                    {
                        if ((A1[ii] == 1) && (Math.Pow((p[jj * imax + px] - S * J1[ii]) * gain_adu_e, 2) >
                            (coef * coef) * V1[ii]) && (Math.Pow((p[jj * imax + px] - S * J1[ii]) * gain_adu_e, 2) > dmax))
                        {
                            dmax = Math.Pow((p[jj * imax + px] - S * J1[ii]) * gain_adu_e, 2);
                            pos_max = jj * imax + px;
                            i_rej = ii;
                        }
                    }
                    if (i_rej != -1)
                    {
                        // The outlier is overwritten in the caller's p array by its 5-column
                        // median rounded with + 0.5, so the input image itself changes. Its row is
                        // then excluded from further rejection in this column.
                        p[pos_max] = (int)(I1[i_rej] + 0.5);
                        A1[i_rej] = 0;
                    }
                }
            }
            ii = 0;
            // Row 0 of profil receives the 1-based column number and row 1 the extracted flux, for
            // columns px1..px2. profil must therefore have at least px2 − px1 + 1 entries in its
            // second dimension.
            for (px = px1 - 1; px < px2; px++)
            {
                profil[0, ii] = (px + 1);
                profil[1, ii] = resu[px];
                ii++;
            }
            return (true);
        }


        //**************************************************************
        // spectroscope optimal extraction subroutine
        //**************************************************************
        public Boolean l_opt(string path, string nom_image, string nom_profil, int y1, int y2)
        {
            // Loads the image, extracts it with the in-memory l_opt overload, and saves the
            // profile as path + nom_profil + ".dat". False is returned only when the load or the
            // save fails.
            FileIO disk_read = new FileIO();
            string file = path + nom_image + Global.FITS;
            // The IMAGE fields are reset before loading and LoadImage fills them. header_tmp,
            // which is declared outside this method, receives the header.
            IMAGE pic_tmp = new IMAGE();
            pic_tmp.pic = null;
            pic_tmp.date = null;
            pic_tmp.imax = 0;
            pic_tmp.jmax = 0;
            pic_tmp.jd = 0;
            pic_tmp.exposure = 0;
            pic_tmp.sh = 4095; // overscan
            pic_tmp.sb = 0; // precise offset bias

            if (disk_read.LoadImage(file, ref pic_tmp, ref header_tmp) == false) return (false);

            // The buffer holds one output value per image column.
            double[] profilspectre = new double[pic_tmp.imax];
            l_opt(pic_tmp, ref profilspectre, y1, y2);

            file = path + nom_profil + ".dat";
            if (disk_read.SauveRawSpec(file, profilspectre) == false)
            {
                return (false);
            }
            return (true);

        }

        //**************************************************************
        // spectroscope add5 subroutine
        //**************************************************************
        public Boolean l_opt5(string path, string nom_image, string nom_profil, int y1, int y2)
        {
            // This runs the same load–extract–save sequence, but the loaded image is passed as
            // both image arguments of the l_opt5 image overload.
            FileIO disk_read = new FileIO();
            string file = path + nom_image + Global.FITS;
            IMAGE pic_tmp = new IMAGE();
            pic_tmp.pic = null;
            pic_tmp.date = null;
            pic_tmp.imax = 0;
            pic_tmp.jmax = 0;
            pic_tmp.jd = 0;
            pic_tmp.exposure = 0;
            pic_tmp.sh = 4095; // overscan
            pic_tmp.sb = 0; // precise offset bias

            if (disk_read.LoadImage(file, ref pic_tmp, ref header_tmp) == false) return (false);

            double[] profilspectre = new double[pic_tmp.imax];
            l_opt5(pic_tmp, pic_tmp, ref profilspectre, y1, y2, 20); // pixel norm

            file = path + nom_profil + ".dat";
            if (disk_read.SauveRawSpec(file, profilspectre) == false)
            {
                return (false);
            }
            return (true);

        }

        /// <summary>
        /// This is the same load–extract–save wrapper, but it forwards the caller's rejection
        /// coefficient, read noise and gain to the l_opt6 image overload, again with the loaded
        /// image passed in both image arguments.
        /// </summary>
        public Boolean l_opt6(string path, string nom_image, string nom_profil, int y1, int y2,
            double coef_rejection, double RON, double gain)
        {

            FileIO disk_read = new FileIO();
            string file = path + nom_image + Global.FITS;
            IMAGE pic_tmp = new IMAGE();
            pic_tmp.pic = null;
            pic_tmp.date = null;
            pic_tmp.imax = 0;
            pic_tmp.jmax = 0;
            pic_tmp.jd = 0;
            pic_tmp.exposure = 0;
            pic_tmp.sh = 4095; // overscan
            pic_tmp.sb = 0; // precise offset bias

            if (disk_read.LoadImage(file, ref pic_tmp, ref header_tmp) == false) return (false);

            double[] profilspectre = new double[pic_tmp.imax];
            l_opt6(pic_tmp, pic_tmp, ref profilspectre, y1, y2, coef_rejection, RON, gain); // pixel norm

            file = path + nom_profil + ".dat";
            if (disk_read.SauveRawSpec(file, profilspectre) == false)
            {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// profil is indexed [profile, column], and x = profil.Length / nbprofil is the number of
        /// columns, so composit needs at least x entries. Each pass finds one noise level for the
        /// whole set and replaces outliers in profil itself by their column median. The final
        /// composite is the plain mean of the modified values.
        /// </summary>
        public void compo_sigma_clipping0(double[,] profil, ref double[] composit, int nbprofil, double coef, int nbiter, ref int nb_reject)
        {
            int i, j;
            double med = 0;
            double sig = 0;

            // At least one clipping pass is always made.
            if (nbiter < 1)
            {
                nbiter = 1;
            }

            int x = profil.Length / nbprofil;

            double global_sigma = 0;
            double[] tmp_profil = new double[nbprofil];

            for (int iter = 0; iter < nbiter; iter++)
            {
                //----
                for (i = 0; i < x; i++)   //calcul de sig
                {
                    double sum_tmp = 0, square_tmp = 0;

                    for (j = 0; j < nbprofil; j++)
                    {
                        sum_tmp += profil[j, i];
                        square_tmp += profil[j, i] * profil[j, i];
                    }
                    med = sum_tmp / nbprofil;
                    // This is the population standard deviation of column i across profiles, from
                    // E[v²] − mean². Abs keeps rounding from making the root's argument negative.
                    sig = Math.Sqrt(Math.Abs(square_tmp / nbprofil - med * med));
                    global_sigma += sig;
                }
                // Dividing by x turns the accumulated per-column deviations into one threshold
                // shared by all columns.
                global_sigma = global_sigma / x;

                //----
                int tmp_nb = 0;
                for (i = 0; i < x; i++)     //tassement du profil
                {
                    for (j = 0; j < nbprofil; j++)
                    {
                        tmp_profil[j] = profil[j, i];
                    }
                    double med_tmp = hmedian(ref tmp_profil);  //med_tmp est la médiane sur la bande spectrale "i"
                    for (j = 0; j < nbprofil; j++)
                    {
                        // Example: coef = 3 and global_sigma = 10 replace any value more than 30
                        // away from its column median. Replaced values stay in profil for later
                        // passes and for the caller.
                        if (Math.Abs(profil[j, i] - med_tmp) > (coef * global_sigma))
                        {
                            profil[j, i] = med_tmp;  //rejet pixel selon global_sigma
                            tmp_nb++;
                        }
                    }
                }
                // nb_reject reports the replacements of the last pass only, not a total across
                // passes.
                nb_reject = tmp_nb;
            }
            //---recomposition du profil moyen
            for (i = 0; i < x; i++)
            {
                composit[i] = 0;  //makes sure it is empty

                for (j = 0; j < nbprofil; j++)
                {
                    composit[i] += profil[j, i];
                }
                // This is the mean over all nbprofil profiles, including the replaced values.
                composit[i] = composit[i] / nbprofil;
            }
        }

        //scclip
        //portage en c# d'une subroutine fortran du logiciel profit
        //http://www.stsci.edu/institute/software_hardware/stsdas/analysis/ctools
        public void compo_sigma_clipping(double[,] profil, ref double[] composit, int nbprofil,
            double coef, int nbiter, ref int nb_reject)
        {
            // profil is not modified here. Instead a reject mask indexed [profile, column] records
            // excluded values, and each column gets its own deviation. Each pass excludes at most
            // one value per column, the one farthest from the current mean beyond coef·sig, then
            // recomputes the means from the values that remain.
            int i, j;
            double med = 0;
            double sig = 0;

            if (nbiter < 1)
            {
                nbiter = 1;
            }

            int x = profil.Length / nbprofil;

            // reject starts out all zero, so the first composite is the mean of every profile.
            int[,] reject = new int[nbprofil, x];

            //---recomposition du profil moyen
            for (i = 0; i < x; i++)
            {
                composit[i] = 0;  //makes sure it is empty

                for (j = 0; j < nbprofil; j++)
                {
                    composit[i] += profil[j, i];
                }
                composit[i] = composit[i] / nbprofil;
            }

            //---boucle a nbiter
            for (int iter = 0; iter < nbiter; iter++)
            {
                //calcul du sigma de la bande
                // computing bande width sigma: 

                int nb_reject_tmp = 0;
                for (i = 0; i < x; i++)   //calcul de sig
                {
                    double square_tmp = 0;
                    double nb = 0;
                    for (j = 0; j < nbprofil; j++)
                    {
                        if (reject[j, i] == 0)//accumulates profiles without any rejection 
                        {
                            square_tmp += profil[j, i] * profil[j, i];
                            nb++;
                        }
                    }
                    med = composit[i];//mean profile
                    // sig is the spread of the still-included values around composit[i], which is
                    // their mean from the previous recomputation. Example: 10, 11, 9, 30 give mean
                    // 15 and sig ≈ 8.69, so with coef = 1.5 the value 30 (diff 15 > 13.0) is
                    // excluded. The next pass has mean 10 and sig ≈ 0.82, and nothing more is
                    // excluded.
                    sig = Math.Sqrt(Math.Abs(square_tmp / nb - med * med));


                    //---decide reject the profile point if (> cut off) times sigma
                    //check if there is someting to reject on the current bande width
                    double d = 0;
                    int i_max = 0;
                    Boolean flag_reject = false;
                    for (j = 0; j < nbprofil; j++)
                    {
                        if (reject[j, i] == 0)
                        {
                            double diff = Math.Abs(profil[j, i] - med);
                            if (diff > (coef * sig) && diff > d)
                            {
                                d = diff;
                                i_max = j;
                                flag_reject = true;
                            }
                        }
                    }

                    //reject and iterate
                    if (flag_reject)
                    {
                        reject[i_max, i] = 1;
                        nb_reject_tmp += 1;
                    }
                }
                // This counts only the exclusions made in the final pass.
                nb_reject = nb_reject_tmp;
                //---end computing bande width sigma

                //---recomposition du profil moyen
                for (i = 0; i < x; i++)
                {
                    composit[i] = 0;  //makes sure it is empty
                    double nb = 0; //number of pixels in the bande (i)
                    for (j = 0; j < nbprofil; j++)
                    {
                        if (reject[j, i] == 0)
                        {
                            nb++;
                            composit[i] += profil[j, i];
                        }
                    }
                    // The new mean uses only the included values, and it feeds the next pass's sig
                    // and rejection test.
                    composit[i] = composit[i] / nb;
                }
            }
        }

        //************************
        // null scale average (somme)
        //
        public void compo_somme(double[,] profil, ref double[] composit, int nbprofil, double coef, int nbiter, ref int nb_reject)
        {
            // This is a column-by-column sum over all nbprofil profiles, not a mean, and it gives
            // the same result as the three-argument overload below.
            int x = profil.Length / nbprofil;
            for (int i = 0; i < x; i++)   //calcul de somme des pixels des profils par colonne.
            {
                composit[i] = 0;
                for (int j = 0; j < nbprofil; j++)
                {
                    composit[i] += profil[j, i];
                }
            }
            return;
        }

        public void compo_somme(double[,] profil, ref double[] composit, int nbprofil)
        {
            // This computes the same sum without clipping parameters. composit must hold at least
            // profil.Length / nbprofil entries.
            int x = profil.Length / nbprofil;
            for (int i = 0; i < x; i++)   //calcul de somme des pixels des profils par colonne.
            {
                composit[i] = 0;
                for (int j = 0; j < nbprofil; j++)
                {
                    composit[i] += profil[j, i];
                }
            }
            return;
        }

        //************************
        // somme ponderee des bandes spectrales
        // avec normalisation pour les bandes spectrale "too bright" et "too faint"
        //
        public void compo_somme_ponderee(double[,] profil, ref double[] composit, int nbprofil, ref double[] weigth)
        {
            // The weights come from the central half of the columns, [j1, j2). Example: x = 1000
            // gives j1 = 250 and j2 = 750.
            int x = profil.Length / nbprofil;
            int j1 = (x / 2) - (int)(0.25 * x);
            int j2 = (x / 2) + (int)(0.25 * x);
            double[] ponder = new double[nbprofil];
            double nb_images = 0;
            double max_ponder;

            // ponder[j] is the flux of profile j within that range. nb_images accumulates the
            // total of those fluxes, not a count.
            for (int j = 0; j < nbprofil; j++)   // somme of weights dans range of spectral lines

            {
                double tmp = 0;
                for (int i = j1; i < j2; i++)
                {
                    tmp = tmp + profil[j, i];
                }
                ponder[j] = tmp;
                nb_images += ponder[j];
            }

            //find max of the ponder un but de normalisation
            max_ponder = -10000;
            for (int j = 0; j < nbprofil; j++)
            {
                // After this division the weights add up to 1. A total flux of zero makes them NaN
                // or infinite.
                ponder[j] = ponder[j] / nb_images;//normalize the wright
                weigth[j] = ponder[j];
                //recheche max for next step
                if (ponder[j] > max_ponder) { max_ponder = ponder[j]; }
            }
            for (int j = 0; j < nbprofil; j++)//nomalize the weight betwen 0 and 1
            {
                // weigth is rescaled so the profile with the largest central flux gets 1. Example:
                // central fluxes 300 and 100 give ponder 0.75 and 0.25, and weigth 1 and 0.333.
                weigth[j]/= max_ponder;
            }

            //recomposition du profil composite
            for (int i = 0; i < x; i++)
            {
                composit[i] = 0;
                for (int j = 0; j < nbprofil; j++)
                {
                    // The composite uses ponder, which sums to 1, so it is a flux-weighted mean.
                    // With the example weights above, composit = 0.75·a + 0.25·b.
                    composit[i] = composit[i] + profil[j, i] * ponder[j];
                }
            }
        }

        //************************
        // compute images weight  in somme ponderee des bandes spectrales
        // avec normalisation pour les bandes spectrale "too bright" et "too faint"
        //

        public void compo_poids(double[,] profil, int nbprofil, ref double[] weigth)
        {
            // This computes the same weights as compo_somme_ponderee, scaled so the largest is 1,
            // without building a composite. weigth must hold nbprofil entries.
            int x = profil.Length / nbprofil;
            int j1 = (x / 2) - (int)(0.25 * x);
            int j2 = (x / 2) + (int)(0.25 * x);
            double[] ponder = new double[nbprofil];
            double nb_images = 0;
            double max_ponder;

            for (int j = 0; j < nbprofil; j++)   // somme of weights dans range of spectral lines

            {
                double tmp = 0;
                for (int i = j1; i < j2; i++)
                {
                    tmp = tmp + profil[j, i];
                }
                ponder[j] = tmp;
                nb_images += ponder[j];
            }

            //find max of the ponder un but de normalisation
            max_ponder = -10000;
            for (int j = 0; j < nbprofil; j++)
            {
                ponder[j] = ponder[j] / nb_images;//normalize the wright
                weigth[j] = ponder[j];
                //recheche max for next step
                if (ponder[j] > max_ponder) { max_ponder = ponder[j]; }
            }
            for (int j = 0; j < nbprofil; j++)//nomalize the weight betwen 0 and 1
            {
                weigth[j] /= max_ponder;
            }
        }

        /// <summary>
        /// mean[k] comes from the central columns [j1, j2) of profile k, while mediane[k] is the
        /// median over all x columns of profile k. Both output arrays need nbprofil entries.
        /// </summary>
        public void get_profil_mean_mediane(double[,] profil, int nbprofil, ref double[] mean, ref double[] mediane)
        {
            //extrait la moyenne et la mediane des profil dans la zone spectrale
            int x = profil.Length / nbprofil;
            int j1 = (x / 2) - (int)(0.25 * x);
            int j2 = (x / 2) + (int)(0.25 * x);

            for (int filename_index = 0; filename_index < nbprofil; filename_index++)
            {
                double sum = 0;
                for (int i = j1; i < j2; i++)
                {
                    sum += profil[filename_index, i];
                }
                mean[filename_index] = sum / (j2 - j1 + 1);
            }

            //---profil median
            double[] tmp = new double[x];
            for (int filename_index = 0; filename_index < nbprofil; filename_index++)
            {
                for (int i = 0; i < x; i++)
                {
                    // tmp is refilled completely for each profile, so any state hmedian leaves in
                    // it does not reach the next profile.
                    tmp[i] = profil[filename_index, i];
                }
                mediane[filename_index] = hmedian(ref tmp);
            }
        }

        //******************
        //accroit le SNR pour l'image "composite" mais sans
        //changer le rapport entre les bandes spectrales
        //Pour les images composites "somme" ou "ponderé".
        /// <summary>
        /// spectroscope equalization of spectral bands
        /// get total flux (compo_somme) then equalize a normalizing factor
        /// </summary>
        /// <param name="profil">spectra (px) * nbprofil</param>
        /// <param name="nbprofil">number of images</param>
        public void egalise_profil(double[,] profil, int nbprofil)
        {
            // x is the common profile length, and profil is rescaled in place.
            int x = profil.Length / nbprofil;

            double flux_tmp = 0;
            for (int col = 0; col < x; col++)
            {
                for (int file_index = 0; file_index < nbprofil; file_index++)
                {
                    flux_tmp = flux_tmp + profil[file_index, col];  //calcul du flux total en sommant les spectre autant de fois qu'il y en a
                }
            }
            // myfac is the mean total flux per profile. Example: totals of 200 and 600 give 400.
            double myfac = flux_tmp / nbprofil;

            //---gonflement pour chaque profil
            for (int filename_index = 0; filename_index < nbprofil; filename_index++)
            {
                double flux_tmp_image = 0;
                for (int col = 0; col < x; col++)
                {
                    flux_tmp_image = flux_tmp_image + profil[filename_index, col];
                    //computing flux in spectrum (integrated intensity)
                }
                // Scaling each profile by myfac over its own total gives every profile the same
                // total flux while keeping its shape. For the example, the factors are 2 and
                // 0.667. A profile whose total is 0 gets an infinite or NaN factor.
                double fnor = myfac / flux_tmp_image; //normalisation factor : fnor key to normalize intensity in Bands
                for (int col = 0; col < x; col++)
                {
                    profil[filename_index, col] = profil[filename_index, col] * fnor;
                }
            }
        }

        /// <summary>
        /// Sums the image column by column over 1-based rows y1 through y2 − 1; row y2 itself is
        /// not included. Example: y1 = 10 and y2 = 20 sum rows 10..19, ten values per column.
        /// profil must hold p.imax entries.
        /// </summary>
        public void l_add(IMAGE p, ref double[] profil, int y1, int y2)
        {
            //*******************************
            // spectroscope add sans outils d'optimisation
            //

            if (y1 > y2) { int tem = y1; y1 = y2; y2 = tem; } //permute y1 et y2
            for (int px = 0; px < p.imax; px++)
            {
                double S = 0;
                for (int py = y1 - 1; py < y2 - 1; py++) // cut the image
                {
                    // pic is stored row by row, so the pixel at column px and 0-based row py is at
                    // px + py·imax.
                    S += p.pic[px + py * p.imax]; // lit dans image
                }
                profil[px] = S; // vers profil
            }
            return;
        } // l_add


        /// <summary>
        /// Takes the per-column sample standard deviation (divisor nb − 1) over the same rows
        /// y1..y2 − 1 as l_add. y2 must exceed y1 + 1, so that at least two rows are used and the
        /// divisor is nonzero.
        /// </summary>
        public void l_noise(IMAGE p, ref double[] profil, int y1, int y2)
        {
            //********************************
            // spectroscope S/N without outils 
            //

            if (y1 > y2) { int tem = y1; y1 = y2; y2 = tem; } //permute y1 et y2
            for (int px = 0; px < p.imax; px++)
            {
                double S = 0;
                int nb = 0;
                for (int py = y1 - 1; py < y2 - 1; py++) // cut the image
                {
                    S += p.pic[px + py * p.imax]; // lit dans image
                    nb++;
                }
                double moy = S / nb;
                S = 0;
                for (int py = y1 - 1; py < y2 - 1; py++) // cut the image
                {
                    S += (double)Math.Pow(p.pic[px + py * p.imax] - moy, 2);
                }
                // The mean is found first and squared deviations from it are summed afterwards, so
                // this avoids the E[v²] − mean² subtraction used elsewhere in this class.
                double reel = S / (nb - 1);
                profil[px] = Math.Sqrt(reel);// vers profil

            }
            return;
        } // l_noise

        /// <summary>
        /// This wrapper loads the image, sums rows with l_add and saves the profile as path +
        /// nom_profil + ".dat", returning false if the load or the save fails.
        /// </summary>
        public Boolean l_add(string path, string nom_image, string nom_profil, int y1, int y2)
        {

            FileIO disk_read = new FileIO();
            string file = path + nom_image + Global.FITS;
            IMAGE pic_tmp = new IMAGE();
            pic_tmp.pic = null;
            pic_tmp.date = null;
            pic_tmp.imax = 0;
            pic_tmp.jmax = 0;
            pic_tmp.jd = 0;
            pic_tmp.exposure = 0;
            pic_tmp.sh = 4095; // overscan
            pic_tmp.sb = 0; // precise offset bias

            if (disk_read.LoadImage(file, ref pic_tmp, ref header_tmp) == false) return (false);

            double[] profilspectre = new double[pic_tmp.imax];
            l_add(pic_tmp, ref profilspectre, y1, y2);

            file = path + nom_profil + ".dat";
            if (disk_read.SauveRawSpec(file, profilspectre) == false)
            {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// This wrapper writes the per-column noise profile from l_noise to path + nom_profil +
        /// ".dat".
        /// </summary>
        public Boolean l_noise(string path, string nom_image, string nom_profil, int y1, int y2)
        {
            FileIO disk_read = new FileIO();
            string file = path + nom_image + Global.FITS;
            IMAGE pic_tmp = new IMAGE();
            pic_tmp.pic = null;
            pic_tmp.date = null;
            pic_tmp.imax = 0;
            pic_tmp.jmax = 0;
            pic_tmp.jd = 0;
            pic_tmp.exposure = 0;
            pic_tmp.sh = 4095; // overscan
            pic_tmp.sb = 0; // precise offset bias

            if (disk_read.LoadImage(file, ref pic_tmp, ref header_tmp) == false) return (false);

            double[] profilspectre = new double[pic_tmp.imax];
            l_noise(pic_tmp, ref profilspectre, y1, y2);

            file = path + nom_profil + ".dat";
            if (disk_read.SauveRawSpec(file, profilspectre) == false)
            {
                return (false);
            }
            return (true);
        } // l_noise

        /// <summary>
        /// Unlike l_add, this includes row y2. tm holds the y2 − y1 + 1 pixels of 1-based rows
        /// y1..y2 in each column, and the column's value is their median.
        /// </summary>
        public void l_median(IMAGE p, ref double[] profil, int y1, int y2)
        {
            //*******************************
            // spectroscope add sans outils d'optimisation
            //

            if (y1 > y2) { int tem = y1; y1 = y2; y2 = tem; } //permute y1 et y2
            int[] tm = new int[y2 - y1 + 1];
            for (int px = 0; px < p.imax; px++)
            {
                for (int py = y1 - 1; py < y2; py++) // cut the image
                {
                    // py − y1 + 1 maps 0-based row y1 − 1 to index 0.
                    tm[py - y1 + 1] = p.pic[px + py * p.imax]; // lit dans image
                }
                profil[px] = hmedian(ref tm); // vers profil
            }
            return;
        } // l_median

        //****************
        // profil expand
        public void l_expand(double[] profil, ref IMAGE p, int norme)
        {
            // Fills every row of p with the same profile, scaled so that the mean pixel value
            // along a row equals norme.
            double S = 0;
            for (int px = 0; px < p.imax; px++)
            {
                S += profil[px];
            }
            // fac = norme / Σprofil · imax, so Σ fac·profil = norme·imax. Example: norme = 1000, a
            // profile sum of 500 and imax = 100 give fac = 200, so a profile value of 2.5 becomes
            // 500. The int cast truncates, and a zero profile sum makes fac infinite.
            double fac = ((double)((double)((double)norme / (double)S) * (double)p.imax));
            for (int px = 0; px < p.imax; px++)
            {
                for (int py = 0; py < p.jmax; py++)
                {
                    p.pic[px + py * p.imax] = (int)(fac * profil[px]);
                };
            };
            return;
        } // l_expand


        //******************************
        // Line positioning pour absorption
        public void line_pos_absorption0(double[] profil, int x1, int x2, ref int position)
        {
            // x1 and x2 are 1-based and inclusive. Windows narrower than five columns become the
            // five columns centred on their midpoint. A window running past the start becomes
            // 1..6, and one running past the end becomes length − 5..length.
            if (x1 > x2) { int tem = x1; x1 = x2; x2 = tem; }
            if ((x2 - x1 + 1) < 5) { int mil = (x2 + x1) / 2; x1 = mil - 2; x2 = mil + 2; }
            if (x1 < 1) { x1 = 1; x2 = x1 + 5; }
            if (x2 > profil.Length) { x2 = profil.Length; x1 = x2 - 5; }

            int px;
            double min = 100000000000;
            {
                for (px = x1 - 1; px < x2; px++)
                {
                    // The result is the 1-based column of the smallest value; the strict
                    // comparison keeps the first of equal minima. position keeps its incoming
                    // value if no value is below 1e11.
                    if (profil[px] < min) { position = px + 1; min = profil[px]; }
                }
            }
        } // line_pos absorption

        //******************************
        // Line positioning pour emission
        public void line_pos_emission(double[] profil, int x1, int x2, ref int position)
        {
            // n is the width before widening, and when the window is pushed back inside the
            // profile it is rebuilt from n. Example: x1 = −3 and x2 = 3 give n = 7 and a window of
            // 1..7.
            if (x1 > x2) { int tem = x1; x1 = x2; x2 = tem; }
            int px;
            int n = x2 - x1 + 1;
            if ((x2 - x1 + 1) < 5) { int mil = (x2 + x1) / 2; x1 = mil - 2; x2 = mil + 2; }
            if (x1 < 1) { x1 = 1; x2 = n; }
            if (x2 > profil.Length) { x2 = profil.Length; x1 = profil.Length - n; }

            double max = -1032768;
            {
                for (px = x1 - 1; px < x2; px++)
                {
                    // The result is the 1-based column of the first maximum; position keeps its
                    // incoming value if nothing exceeds the starting maximum.
                    if (profil[px] > max) { position = px + 1; max = profil[px]; }
                }
            }
        } // line_pos emission

        //******************************
        // Line positioning pour absorption from profile.Dat
        public void line_pos_absorption(double[] profil, int x1, int x2, ref double psf_fwhmx, ref double psf_posx)
        {
            // Turns an absorption dip into a peak and fits it with the Gaussian search, returning
            // the FWHM and a 1-based centre.
            int i;
            int nl;
            double[] x = new double[profil.Length];
            double[] p = new double[4];
            double ecart = 0;

            if (x1 > x2) { int tem = x1; x1 = x2; x2 = tem; }
            if ((x2 - x1 + 1) < 5) { int mil = (x2 + x1) / 2; x1 = mil - 2; x2 = mil + 2; }
            if (x1 < 1) { x1 = 1; x2 = x1 + 5; }
            if (x2 > profil.Length) { x2 = profil.Length; x1 = x2 - 5; }

            nl = 0;
            for (i = x1 - 1; i < x2; i++)
            {
                // With c the mean of the two window end values, each point becomes 2.2·c −
                // profil[i], so the deepest point of the dip is the highest value. Example: ends
                // of 1.0 and a centre of 0.4 give 1.8 at the centre against 1.2 at the ends.
                x[nl] = (profil[x1 - 1] + profil[x2 - 1]) / 2 - profil[i] + 1.2 * (profil[x1 - 1] + profil[x2 - 1]) / 2;
                nl++;
            }
            int n;
            n = x2 - x1 + 1;
            // The starting guess takes the amplitude from the highest point and the centre from
            // its window index. It sets the width parameter to 3 and the background to the mean of
            // the two end values, then makes the amplitude relative to that background.
            p[0] = -32000;
            p[1] = 0;
            for (i = 0; i < n; i++)
            {
                if (x[i] > p[0])
                {
                    p[0] = x[i];
                    p[1] = i;
                }
            }
            p[2] = 3;
            p[3] = (x[0] + x[n - 1]) / 2;
            p[0] = p[0] - p[3];

            this.MipsParaFit(n, x, p, ref ecart);

            double fwhm, posx, sigma;

            // The model is p0·exp(−(i − p1)²/p2) + p3, so half maximum lies at ±√(p2·ln 2) and the
            // full width is 2√(ln 2)·√p2 = 1.665109·√p2. The variable named sigma holds √p2.
            sigma = Math.Sqrt(p[2]);
            fwhm = 1.665109 * sigma;
            // p1 is a 0-based index in the window, and index 0 is 1-based column x1, so p1 + x1 is
            // a 1-based position. Example: x1 = 100 and p1 = 3.4 give 103.4.
            posx = p[1] + x1;

            psf_fwhmx = fwhm;
            psf_posx = posx;
        } // line_pos absorption

        /// <summary>
        /// Sums 1 − profil[i] over 1-based columns x1..x2 − 1 and multiplies by dlambda, which
        /// assumes a continuum of 1; absorption gives a positive value. Example: 0.8, 0.6, 0.9 give
        /// 0.7, and dlambda = 0.5 gives ew = 0.35.
        /// </summary>
        public void equivalent_width(double[] profil, int x1, int x2, double dlambda, ref double ew)
        {

            if (x1 > x2) { int tem = x1; x1 = x2; x2 = tem; }
            if ((x2 - x1 + 1) < 5) { int mil = (x2 + x1) / 2; x1 = mil - 2; x2 = mil + 2; }
            if (x1 < 1) { x1 = 1; x2 = x1 + 5; }
            if (x2 > profil.Length) { x2 = profil.Length; x1 = x2 - 5; }

            int x1p;
            int x2p;
            x1p = x1 - 1;
            x2p = x2 - 1;
            double dummy = profil[x1p];
            dummy = profil[x2p];
            double pixstep = 0;
            double idum = 0;
            double iline = 0;
            double ewvalue = 0;
            for (int i = x1p; i < x2p; i++)
            {
                pixstep = 1;
                iline = profil[i];

                idum = (pixstep - iline) / pixstep;
                ewvalue = ewvalue + idum;
            }
            ew = ewvalue * dlambda;
            return;
        }

        //compute snr on a portion of the image
        //from x1 to x2 -> x1 and x2 included
        //if nothing is defined : from 1 to end of profile
        // sigma returned with different methods (check in the source code):
        // snr = flux/sigmaPoisson
        // snr2 = fluxCorrected/sigmaPersonal
        // snr3 = column/MedianSpikeEstimator
        public void compute_snr(double[] profil, int x1, int x2, ref double snr, ref double snr2, ref double snr3, ref double sum, ref double average, ref double median, ref double std, ref double max, ref double min)
        {


            // The window keeps at least five columns, with x1 ≥ 3 and x2 ≤ length − 2, so the ±2
            // neighbours used for SNR 3 exist for every column in it.
            if (x1 > x2) { int tem = x1; x1 = x2; x2 = tem; }
            if ((x2 - x1 + 1) < 5) { int mil = (x2 + x1) / 2; x1 = mil - 2; x2 = mil + 2; }
            if (x1 < 3) { x1 = 3; }
            if (x2 > profil.Length - 2) { x2 = profil.Length - 2; }

            int x1p;
            int x2p;
            x1p = x1 - 1;
            x2p = x2 - 1;

            //---
            //--> SNR 1
            //---

            double[] column = new double[x2p - x1p + 1];

            double som_1 = 0;
            double som2_1 = 0;
            double Max_1 = -100000;
            double Min_1 = 100000;

            // Measure average and std via one pass algorithm.
            int n = 0;
            // One pass collects the sum, the sum of squares, the extremes and a copy of the values
            // for the median. The spread is the population form sqrt(|E[v²] − mean²|).
            for (int i = x1p; i <= x2p; i++)
            {
                double pixel_value = profil[i];

                som_1 = som_1 + pixel_value; ;
                som2_1 = som2_1 + pixel_value * pixel_value;

                column[n] = pixel_value;

                if (pixel_value > Max_1) { Max_1 = pixel_value; }
                if (pixel_value < Min_1) { Min_1 = pixel_value; }

                n++; // compute the length of the range.

            }
            if (n == 0) { n = 1; }

            double moy_1 = (double)som_1 / n;
            double sigma_1 = Math.Sqrt(Math.Abs(som2_1 / n - moy_1 * moy_1));

            // snr is the mean over the spread, so any slope or line inside the window counts as
            // noise here.
            if (sigma_1 != 0) { snr = moy_1 / sigma_1; } else snr = 0;
            sum = som_1; // better stability
            average = moy_1;
            // column is overwritten by the SNR 3 step, so the median must be taken here, before
            // that.
            median = hmedian(ref column);
            std = sigma_1;
            max = Max_1;
            min = Min_1;

            //---
            //--> SNR 2
            //---
            MathLib myPolyFit1 = new MathLib();
            // A straight line is fitted against the local index 0..n − 1 with unit weights.
            // zdataX1 receives the coefficients, and below [0] is used as the intercept and [1] as
            // the slope.
            int polynomial_order = 1; //fit a straight line
            double[] zdataX1 = new double[5];
            zdataX1[0] = 0; zdataX1[1] = 0; zdataX1[2] = 0; zdataX1[3] = 0; zdataX1[4] = 0;

            //---
            //--> compute profile ou star spectrum
            //---
            double[] col = new double[n]; double[] lin = new double[n]; double[] weigh = new double[n];
            int j3 = 0;

            for (int j2 = x1p; j2 <= x2p; j2++)
            {
                col[j3] = j3;
                lin[j3] = profil[j2];
                weigh[j3] = 1;
                j3++;
            }

            double dummy = 0;
            myPolyFit1.fitPoly(j3, polynomial_order, col, lin, weigh, zdataX1, ref dummy);
            som_1 = 0;
            som2_1 = 0;
            n = 0;

            for (int i = x1p; i <= x2p; i++)
            {
                // Removing the fitted line and adding back the mean leaves values centred on the
                // original mean, so snr2 measures scatter about the trend rather than the trend
                // itself. n here is the same local index used in the fit.
                double pixel_value = profil[i] - (n * zdataX1[1] + zdataX1[0]) + moy_1;
                som_1 = som_1 + pixel_value;
                som2_1 = som2_1 + pixel_value * pixel_value;
                n++;
            }

            if (n == 0) { n = 1; }
            moy_1 = (double)som_1 / n;
            sigma_1 = Math.Sqrt(Math.Abs(som2_1 / n - moy_1 * moy_1));

            if (sigma_1 != 0) { snr2 = moy_1 / sigma_1; } else snr2 = 0;


            //---
            //--> SNR 3
            //---
            double mediane_tmp = median;

            n = 0;
            for (int i = x1p; i <= x2p; i++)
            {
                // For independent noise of spread σ, 2f(i) − f(i − 2) − f(i + 2) has variance 4σ²
                // + σ² + σ² = 6σ², so dividing by √6 recovers σ. The factor 1.482602 converts the
                // median of these absolute values into a Gaussian σ.
                double tmp = Math.Abs(2 * profil[i] - profil[i - 2] - profil[i + 2]);
                column[n] = tmp;
                n++;
            }
            double sigma_tmp = (double)(1.482602 / Math.Sqrt(6)) * hmedian(ref column);
            // snr3 divides the window median, not the mean, by this noise estimate. A window whose
            // second differences are all zero gives sigma_tmp = 0 and an infinite or NaN result.
            snr3 = (double)mediane_tmp / sigma_tmp;
        }
        /// <summary>
        /// Fits a Gaussian plus a constant to the raw values in the widened and clamped window and
        /// returns the FWHM and 1-based centre. The data are not inverted, so the starting guess
        /// looks for a peak.
        /// </summary>
        public void line_pos(double[] profil, int x1, int x2, ref double psf_fwhmx, ref double psf_posx)
        {
            //
            //calcul fwhm and sigma avec la meme precision que calcul_profil
            //
            int i;
            int nl;
            double[] x = new double[profil.Length];
            double[] p = new double[4];
            double ecart = 0;

            if (x1 > x2) { int tem = x1; x1 = x2; x2 = tem; }
            if ((x2 - x1 + 1) < 5) { int mil = (x2 + x1) / 2; x1 = mil - 2; x2 = mil + 2; }
            if (x1 < 1) { x1 = 1; x2 = x1 + 5; }
            if (x2 > profil.Length) { x2 = profil.Length; x1 = x2 - 5; }

            nl = 0;
            for (i = x1 - 1; i < x2; i++)
            {
                x[nl] = profil[i];
                nl++;
            }
            int n;
            n = x2 - x1 + 1;
            p[0] = -32000;
            p[1] = 0;
            for (i = 0; i < n; i++)
            {
                if (x[i] > p[0])
                {
                    p[0] = x[i];
                    p[1] = i;
                }
            }
            // The starting width parameter is 4, where the absorption version starts from 3.
            p[2] = 4;
            p[3] = (x[0] + x[n - 1]) / 2;
            p[0] = p[0] - p[3];

            this.MipsParaFit(n, x, p, ref ecart);

            double fwhm, posx, sigma;

            sigma = Math.Sqrt(p[2]);
            fwhm = 1.665109 * sigma;
            posx = p[1] + x1;

            psf_fwhmx = fwhm;
            psf_posx = posx;
        }

        /// <summary>
        /// Runs the same fit as the overload above, but also returns the fitted amplitude above
        /// background and the background level, both in the units of profil.
        /// </summary>
        public void line_pos(double[] profil, int x1, int x2,
            ref double psf_fwhmx, ref double psf_posx, ref double psf_max, ref double psf_background)
        {
            //
            //calcul fwhm and sigma avec la meme precision que calcul_profil
            //
            int i;
            int nl;
            double[] x = new double[profil.Length];
            double[] p = new double[4];
            double ecart = 0;

            if (x1 > x2) { int tem = x1; x1 = x2; x2 = tem; }
            if ((x2 - x1 + 1) < 5) { int mil = (x2 + x1) / 2; x1 = mil - 2; x2 = mil + 2; }
            if (x1 < 1) { x1 = 1; x2 = x1 + 5; }
            if (x2 > profil.Length) { x2 = profil.Length; x1 = x2 - 5; }

            nl = 0;
            for (i = x1 - 1; i < x2; i++)
            {
                x[nl] = profil[i];
                nl++;
            }
            int n;
            n = x2 - x1 + 1;
            p[0] = -32000;
            p[1] = 0;
            for (i = 0; i < n; i++)
            {
                if (x[i] > p[0])
                {
                    p[0] = x[i];
                    p[1] = i;
                }
            }
            p[2] = 4;
            p[3] = (x[0] + x[n - 1]) / 2;
            p[0] = p[0] - p[3];

            this.MipsParaFit(n, x, p, ref ecart);

            double fwhm, posx, sigma;

            sigma = Math.Sqrt(p[2]);
            fwhm = 1.665109 * sigma;
            posx = p[1] + x1;

            psf_fwhmx = fwhm;
            psf_posx = posx;
            psf_max = p[0];
            psf_background = p[3];
        }

        /// <summary>
        /// Fits y[i] ≈ p0·exp(−(i − p1)²/p2) + p3 for i = 0..n − 1 by adjusting one parameter at a
        /// time with relative steps. p is updated in place, and ecart receives the RMS residual
        /// with four degrees of freedom removed, so n must exceed 4.
        /// </summary>
        private void MipsParaFit(int n, double[] y, double[] p, ref double ecart)
        {
            int m, j;
            int i1;
            double s1, s0 = 0;
            double serr, err, aa1, bb, de2, k0;
            double[] pt = new double[4];

            ecart = 1;
            m = 4; 	    // m : nombre de parametres
            de2 = 0.005; 	// de2 : parametres de precision
            k0 = 0.5; 	// k0 : parametres du pas
            err = 250; 	//err : nb max iterations
            for (i1 = 0; i1 < m; i1++)  //boucle qui remplit pt avec 0.5 un par un
            {
                pt[i1] = k0; // pt : pas initial
            }
            j = 0;
            s1 = 1.0e10;  //s1 set a very high number
            do
            {
                // Each outer pass visits the four parameters in order. For each one, trial values
                // aa1·(1 − step) are tried until one does not raise the squared error.
                for (i1 = 0; i1 < m; i1++)   //boucle qui teste les params
                {
                    aa1 = p[i1];
                    do
                    {
                        s0 = 0.0;
                        for (int i = 0; i < n; i++) //boucle sur les points du profil
                        {
                            double x = i;
                            //erreur si p(1)=032768
                            if (p[2] < 0.05) { return; }
                            bb = p[0] * Math.Exp(-(x - p[1]) * (x - p[1]) / p[2]) + p[3];
                            s0 = s0 + (y[i] - bb) * (y[i] - bb);
                        }
                        serr = s0;
                        // Steps are relative to the current value, so a parameter that is exactly
                        // 0 never moves. Example: aa1 = 10 with step 0.5 tries 5.
                        p[i1] = aa1 * (1 - pt[i1]);

                        s0 = 0.0;
                        for (int i = 0; i < n; i++)
                        {
                            double x = i;
                            //erreur if (p[2]=0)
                            if (p[2] < 0.05) { return; }
                            bb = p[0] * Math.Exp(-(x - p[1]) * (x - p[1]) / p[2]) + p[3];
                            s0 = s0 + (y[i] - bb) * (y[i] - bb);
                        }
                        ecart = Math.Sqrt(((double)s0 / (n - m)));

                        // A worse trial restores the old value and reverses and halves the step;
                        // for aa1 = 10 the trials go 5, 12.5, 8.75 as the step goes 0.5, −0.25,
                        // 0.125. A better trial keeps the new value and grows the step by 1.2 for
                        // the next visit.
                        if (s0 > serr) { pt[i1] = -pt[i1] / 2; } // changer d'orient
                        if (s0 < serr) { pt[i1] = 1.2 * pt[i1]; } // en cas d'err
                        if (s0 > serr) { p[i1] = aa1; } // si amelio on fait rien
                    }
                    while (s0 > serr);
                }
                j = j + 1;
                // The search stops after 250 outer passes, on a perfect fit, or when the squared
                // error changes by less than 0.5% of its latest value.
                if (j == err) { return; }
                if (s0 == 0) { return; }
                if ((Math.Abs(s1 - s0) / s0 < de2)) { return; }
                s1 = s0;
            }
            while (true);
        }

        //********************
        // Interpolation en Lambda Bi-cubique a pas Free. Version avec Dispersion 
        // et chromatisme variables.
        // L'etoile utilise pour la calib lambda peut etre differente de l'etoile utilise pour faire le profil

        public void l_calib_free_150(double[] etoile, double[] neon, double pixel_size, double pos_first_line,
        ref double[,] resultat, ref double a4, ref double a3, ref double a2, ref double a1, ref double a0, ref double rms,
        ref double resolution, Boolean flag_interpol)
        {
            // Finds an emission line near pos_first_line in neon and fits it for centre and FWHM.
            // It then passes the star spectrum, the coefficients and that centre to pic2data3 to
            // fill resultat, and estimates resolution from the same FWHM.
            double fwhm = 0, posx = 0;
            int x1, x2;
            int position = 0;
            // A pixel size of 0 is treated as 9 before redim = 2.8·pixel_size/9 is formed, so 9
            // gives 2.8 and 4.5 gives 1.4.
            if (pixel_size == 0) { pixel_size = 9; }
            //---convert fwhm from 9um pixel to actual pixel

            //---get all the needed parameters (fwhm, etc.)
            double redim = (2.8 * pixel_size) / 9;
            double[] a = new double[5];
            // a[4] is set to 0 and the a4 argument is not copied into it, although a4 itself is
            // passed to compute_resolution.
            a[4] = 0;
            a[3] = a3;
            a[2] = a2;
            a[1] = a1;
            a[0] = a0;

            double posneon = 0;
            //---calcul des raies et de leur FWHM
            double pos = pos_first_line;
            // The (short) casts truncate toward zero. The first search spans pos_first_line ± 6
            // and returns its brightest column, and the fit window is then re-centred ± 6 on that
            // column.
            x1 = (short)(pos - 6);
            x2 = (short)(pos + 6);
            line_pos_emission(neon, x1, x2, ref position); //position=position d'une raie d'emission faible
            x1 = (short)(position - 6);
            x2 = (short)(position + 6);
            line_pos(neon, x1, x2, ref fwhm, ref posx); //calcule pos et fwhm => ne pas modifier cette procedure, utilisee
            //dans plusieurs fonctions qui ne devraient pas etre modifiees

            posneon = fwhm;
            //---generate the rectified spectrum
            double myRMS = 0;
            // pic2data3 receives the coefficients by value, together with the fitted line centre
            // posx and a0 + 1, and its RMS is returned in myRMS.
            pic2data3(etoile, ref resultat, a[4], a[3], a[2], a[1], 5852.488, posx, a[0] + 1, redim,
                flag_interpol, ref myRMS);

            //---update a for subsequent processing
            a3 = a[3];
            // a still holds the values copied in at the start, so these assignments return the
            // coefficients unchanged.
            a2 = a[2];
            a1 = a[1];
            a0 = a[0];

            //---compute resolution
            compute_resolution(a4, a[3], a[2], a[1], a[0], 0, posneon, etoile.Length, ref resolution);
            //---
            return;
        }
    }
}
