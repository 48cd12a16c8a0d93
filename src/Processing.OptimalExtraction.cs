/*
 * Collapses each column of a horizontal band of rows of an IMAGE into one fitted amplitude,
 * producing one value per column. There are five variants, l_opt2 to l_opt6. Each reads pixels as
 * p.pic[row * imax + column] and treats lmin and lmax as 1-based inclusive row bounds, swapping
 * them if reversed. A band outside 1..jmax or shorter than five rows is refused with a MessageBox
 * and a false return. Columns closer than nold to either image edge take their profile straight
 * from the column, while inner columns build it from hmedian over a horizontal window of 2*nold+1
 * pixels and then refine the amplitude over several variance-weighted passes, which in l_opt3 to
 * l_opt6 also reject or repair rows with oversized residuals. l_opt4 to l_opt6 take the profile
 * shape from a second image p2 and the fitted data from p; all results land in profil, which needs
 * at least imax entries, and only l_opt5 writes back into p.pic.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    partial class Processing
    {
        #region Optimum3* functions


        #region  L_OPT 2

        /// <summary>
        /// For every column of the band, fits an amplitude over five passes of a weighted sum whose
        /// row variance is (ron/gain)^2 + |M * P|. No row is ever rejected. Returns false before
        /// profil is touched when the band check fails.
        /// </summary>
        public bool l_opt2(IMAGE p, ref double[] profil, int lmin, int lmax)
        {
            int i, n_i, n_j, n, dx, dy;
            double sum_j, profil_i, coef, M, val1, valinterd, val;
            // Half-width of the median window, giving 2*nold+1 = 7 samples. The first and last 3
            // columns skip the filter so the window n_i-3..n_i+3 never leaves the row.
            int nold = 3;        // (profond/2) de la mediane
            int[] tmpprof = new int[2 * nold + 1];
            // With these two values, (ron/gain)^2 = (4.3/0.255)^2 ≈ 16.86^2 ≈ 284.4, which is the
            // constant term of every variance computed in this method.
            double ron = 4.3;    // en photon
            double gain = 0.255; // en photon par ADU

            // capteur de mesure
            dx = p.imax;  // abscisse
            // dx is the row width used in every index n_j*dx + n_i, and dy is the row count
            // checked against lmax.
            dy = p.jmax;  // ordonnee

            // i_test des entrees
            if (lmax < lmin)
            {
                // Reversed bounds are accepted rather than refused: lmin=14 and lmax=10 become
                // lmin=10 and lmax=14 before the range checks.
                int swap_tmp = lmax;
                lmax = lmin;
                lmin = swap_tmp;
            }
            // The bounds are 1-based, so the band covers zero-based rows lmin-1 through lmax-1.
            // lmax may equal dy, but lmin may not be 0.
            if (lmax > dy || lmin < 1)
            {
                MessageBox.Show("ERREUR : position de ligne(s) en dehors de l'image");
                return (false);
            }
            // lmax-lmin must be at least 4, so the band holds at least five rows. For example,
            // lmin=10 and lmax=14 passes with zero-based rows 9 to 13.
            if (lmax - lmin < 4)
            {
                MessageBox.Show("ERREUR : valeur ligne2-ligne1 trop petite (min=4)");
                return (false);
            }

            // create memory space (automatic!)
            double[] l_opt = new double[dx];
            // partial arrays of the current line
            double[] v_pix1 = new double[lmax - lmin + 1];
            // Per-row work arrays indexed by n, starting at 0 for row lmin-1: v_pix1 holds the
            // normalized profile P, v_pix2 the weights P/V, and v_pix3 the terms P^2/V. They are
            // reused for each column, and l_opt reaches profil only after every column is done.
            double[] v_pix2 = new double[lmax - lmin + 1];
            double[] v_pix3 = new double[lmax - lmin + 1];
            double[] vtmpprof = new double[lmax - lmin + 1];

            // ********
            // traitement pour les (nold) 1er pixels
            // ********
            for (n_i = 0; n_i < nold; n_i++)
            {
                // A column whose clipped sum turns out to be zero skips the whole fit and keeps
                // the default 0 in l_opt.
                profil_i = 0;
                // recup image intensity line
                n = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    // In an edge column, the profile is simply the column's own raw pixels, with
                    // no filtering.
                    v_pix1[n] = p.pic[n_j * dx + n_i];
                    n++;
                }
                // Positity constraint
                sum_j = 0;
                n = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    // Negative pixels are clipped to zero before summing, so after division the
                    // profile is non-negative and adds up to 1. For example, 2, -1 and 6 become 2,
                    // 0 and 6, giving P = 0.25, 0 and 0.75.
                    if (v_pix1[n] < 0) { v_pix1[n] = 0; }
                    sum_j += v_pix1[n];
                    n++;
                }
                // pexp parameter normalization
                n = 0;
                // A zero sum means every pixel in the band was zero or negative. Dividing by it
                // would give NaN, so the column is skipped and stays 0.
                if (sum_j != 0)
                {
                    for (n_j = lmin - 1; n_j < lmax; n_j++)
                    {
                        v_pix1[n] = v_pix1[n] / sum_j;
                        n++;
                    }

                    // Optimal loop
                    sum_j = 0;
                    // M is seeded with the raw, unclipped column sum, which sets the variance of
                    // the first pass.
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        sum_j += p.pic[n_j * dx + n_i];
                    }
                    M = sum_j;
                    // Each pass rebuilds the variance from the amplitude M of the pass before.
                    // l_opt[n_i] is overwritten on every pass, so the value left after pass 5 is
                    // the one returned.
                    for (int it = 1; it <= 5; it++)
                    {
                        n = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            // Row variance is the read-noise term plus |M*P|. With M=1000 and
                            // P=0.25, coef ≈ 284.4 + 250 = 534.4, so bright rows weigh less than
                            // faint ones.
                            coef = Math.Pow((ron / gain), 2) + Math.Abs(M * v_pix1[n]);
                            v_pix2[n] = v_pix1[n] / coef;
                            v_pix3[n] = v_pix1[n] * v_pix1[n] / coef;
                            n++;
                        }
                        sum_j = 0;
                        n = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            sum_j += v_pix3[n];
                            n++;
                        }
                        // val1 is the sum of P^2/V, the denominator of the weighted amplitude.
                        val1 = sum_j;
                        n = 0;
                        profil_i = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            valinterd = p.pic[n_j * dx + n_i];
                            // On pass 1 the numerator is the plain column sum. From pass 2 onward
                            // it is the sum of (P/V)*D over the raw data D.
                            if (it == 1) { profil_i += valinterd; }
                            else { profil_i += (v_pix2[n] * valinterd); }
                            n++;
                        }
                        // A zero denominator sets both the result and M to 0 rather than dividing.
                        if (val1 == 0)
                        {
                            l_opt[n_i] = 0;
                            M = 0;
                        }
                        else
                        {
                            // The amplitude is also stored in M, so it drives the variance of the
                            // next pass.
                            l_opt[n_i] = profil_i / val1;
                            M = (profil_i / val1);
                        }
                    } // fin iteration
                } // fin test si sum_j !=0
            } // fin for (n_i...

            // ********
            // traitement pour les (nold) dernieres pixel
            // ********
            for (n_i = (dx - nold); n_i < dx; n_i++)
            {
                // Same procedure as for the first nold columns, applied to columns dx-3 through
                // dx-1, with val taking the place of val1.
                profil_i = 0;
                // recup image intensity line
                n = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    v_pix1[n] = p.pic[n_j * dx + n_i];
                    n++;
                }
                // Positity constraint
                sum_j = 0;
                n = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    if (v_pix1[n] < 0) { v_pix1[n] = 0; }
                    sum_j += v_pix1[n];
                    n++;
                }
                // As at the left edge, an all-nonpositive column leaves l_opt at 0.
                if (sum_j != 0)
                {
                    // pexp parameter normalization
                    n = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        v_pix1[n] = v_pix1[n] / sum_j;
                        n++;
                    }

                    // Optimal loop
                    sum_j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        sum_j += p.pic[n_j * dx + n_i];
                    }
                    M = sum_j;
                    // Five passes, each feeding its amplitude into the next pass's variance,
                    // exactly as for the left edge columns.
                    for (int it = 1; it <= 5; it++)
                    {
                        n = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            coef = Math.Pow((ron / gain), 2) + Math.Abs(M * v_pix1[n]);
                            v_pix2[n] = v_pix1[n] / coef;
                            v_pix3[n] = v_pix1[n] * v_pix1[n] / coef;
                            n++;
                        }

                        sum_j = 0;
                        n = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            sum_j += v_pix3[n];
                            n++;
                        }
                        val = sum_j;
                        n = 0;
                        profil_i = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            valinterd = p.pic[n_j * dx + n_i];
                            if (it == 1) { profil_i += valinterd; }
                            else { profil_i += (v_pix2[n] * valinterd); }
                            n++;
                        }
                        if (val == 0)
                        {
                            l_opt[n_i] = 0;
                            M = 0;
                        }
                        else
                        {
                            l_opt[n_i] = profil_i / val;
                            M = profil_i / val;
                        }
                    } // fin iteration
                } // fin test si sum_j !=0
            } // fin for (n_i...

            // ********
            // traitement pour les autres pixels
            // ********
            for (n_i = nold; n_i < (dx - nold); n_i++)
            {
                // For inner columns, each profile entry is hmedian over the 7 pixels n_i-3..n_i+3
                // of the same row. This smooths only the profile shape; the data fitted below
                // stays unfiltered.
                profil_i = 0;

                // recup image intensity line (filtree par mediane horizontale)
                n = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    int i2 = 0;
                    for (i = -nold; i <= nold; i++)
                    {
                        // tmpprof is rebuilt from p.pic before every hmedian call, so whatever
                        // hmedian leaves in it is never reused.
                        tmpprof[i2] = p.pic[n_j * dx + n_i + i];
                        i2++;
                    }
                    v_pix1[n] = hmedian(ref tmpprof);
                    n++;
                }
                // Positity constraint
                sum_j = 0;
                n = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    if (v_pix1[n] < 0) { v_pix1[n] = 0; }
                    sum_j += v_pix1[n];
                    n++;
                }

                if (sum_j != 0)
                {
                    // pexp parameter normalization
                    n = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        v_pix1[n] = v_pix1[n] / sum_j;
                        n++;
                    }

                    // Optimal loop
                    sum_j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        // Both the seed amplitude and the weighted sums read raw p.pic values, not
                        // the median-filtered ones.
                        sum_j += p.pic[n_j * dx + n_i];
                    }
                    M = sum_j;
                    for (int it = 1; it <= 5; it++)
                    {
                        n = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            coef = Math.Pow((ron / gain), 2) + Math.Abs(M * v_pix1[n]);
                            v_pix2[n] = v_pix1[n] / coef;
                            v_pix3[n] = v_pix1[n] * v_pix1[n] / coef;
                            n++;
                        }
                        sum_j = 0;
                        n = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            sum_j += v_pix3[n];
                            n++;
                        }
                        val = sum_j;
                        n = 0;
                        profil_i = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {    
                            valinterd = p.pic[n_j * dx + n_i];
                            if (it == 1) { profil_i += valinterd; }
                            else { profil_i += (v_pix2[n] * valinterd); }
                            n++;
                        }
                        if (val == 0)
                        {
                            l_opt[n_i] = 0;
                            M = 0;
                        }
                        else
                        {
                            l_opt[n_i] = profil_i / val;
                            M = profil_i / val;
                        }
                    } // fin iteration
                } // fin test si sum_j !=0
            } // fin for (n_i...

            // ********
            // Output profile
            // ********
            for (n_i = 0; n_i < dx; n_i++)
            {
                // The copy covers every column, including edge columns and columns left at 0, so
                // profil needs at least dx entries.
                profil[n_i] = l_opt[n_i];
            }

            return (true); // success
        }
        #endregion

        #region L_OPT 3

        /// <summary>
        /// Same band handling as l_opt2, with two differences. Edge columns get the unweighted fit
        /// sum(P*D)/sum(P^2). Inner columns run three weighted passes, each of which may drop the
        /// single row whose residual exceeds thcos standard deviations.
        /// </summary>
        public bool l_opt3(IMAGE p, ref double[] profil, int lmin, int lmax) 
        {
            int j, n_i, n_j;
            double d, f, g, e, mtmp, ncosmic;
            int dx = p.imax; // abscisse
            int dy = p.jmax; // ordonnee
            int nold = 3;
            int[] tmpprof = new int[2 * nold + 1];
            double ron = 4.3;    // en photon
            double gain = 0.255; // en photon par ADU
            // A row becomes a rejection candidate when its squared residual exceeds thcos^2 = 25
            // times its variance, that is, about five standard deviations.
            double thcos = 5;	// seuillage detection cosmic

            // ******
            // test de coherence
            // ******
            // test des entrees
            if (lmax < lmin)
            {
                int swap_tmp = lmax;
                lmax = lmin;
                lmin = swap_tmp;
            }
            // All three band failures share one message here, unlike the separate messages in
            // l_opt2.
            if (lmax > dy || lmin < 1 || lmax - lmin < 4)
            {
                MessageBox.Show("ERREUR : erreur interne dans L_OPT");
                return (false);
            }

            // ******
            // Allocation des variables
            // ******
            // Variables generales
            double[] l_opt = new double[dx];
            double[] v_pix1 = new double[lmax - lmin + 1];
            // Variance per row, rebuilt on every pass from the current amplitude.
            double[] v_bkgvar = new double[lmax - lmin + 1];
            // Row mask: 1 keeps a row, 0 rejects it. It multiplies both weighted sums, so a
            // rejected row drops out of the fit entirely.
            int[] v_pixval = new int[lmax - lmin + 1];

            // ******
            // traitement pour les (nold) 1er pixels
            // ******
            for (n_i = 0; n_i < nold; n_i++)
            {
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    v_pix1[j] = p.pic[n_j * dx + n_i];
                    j++;
                }
                // gestion des negatifs
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    if (v_pix1[j] < 0) { v_pix1[j] = 0; }
                    mtmp += v_pix1[j];
                    j++;
                }
                // normalisation
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    // There is no zero check before this division. An all-nonpositive column gives
                    // 0/0 = NaN for every P, which makes g NaN, and the IsNaN test below then
                    // writes 0 for the column.
                    v_pix1[j] = v_pix1[j] / mtmp;
                    j++;
                }
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    mtmp += v_pix1[j] * v_pix1[j];
                    j++;
                }
                // g = sum of P^2, the denominator of the unweighted least-squares amplitude.
                g = mtmp;

                // Optimal extraction (de la colonne)
                d = 0;
                if ((g != 0) && (!double.IsNaN(g)))
                {
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        f = p.pic[n_j * dx + n_i];
                        e = v_pix1[j];
                        d += e * f;
                        j++;
                    }
                    // Example: P = 0.25 and 0.75 with D = 20 and 60 gives d = 50 and g = 0.625, so
                    // the amplitude is 80, which equals the column sum.
                    l_opt[n_i] = d / g;
                }
                else { l_opt[n_i] = 0; }
            } // fin for (n_i...

            // ******
            // traitement pour les (nold) dernieres pixel
            // ******
            for (n_i = (dx - nold); n_i < dx; n_i++)
            {
                // The right edge columns dx-3 through dx-1 repeat the left edge's unweighted fit.
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    v_pix1[j] = p.pic[n_j * dx + n_i];
                    j++;
                }
                // gestion des negatifs
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    if (v_pix1[j] < 0) { v_pix1[j] = 0; }
                    mtmp += v_pix1[j];
                    j++;
                }

                // normalisation
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    v_pix1[j] = v_pix1[j] / mtmp;
                    j++;
                }
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    mtmp += v_pix1[j] * v_pix1[j];
                    j++;
                }
                g = mtmp;

                // Optimal extraction (de la colonne)
                d = 0;
                if ((g != 0) && (!double.IsNaN(g)))
                {
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        f = p.pic[n_j * dx + n_i];
                        e = v_pix1[j];
                        d += e * f;
                        j++;
                    }
                    l_opt[n_i] = d / g;
                }
                else { l_opt[n_i] = 0; }
            } // fin for (n_i...

            // ******
            // traitement pour les autres pixels
            // ******
            mtmp = 0; // Cette variable, qui represente le niveau dans la ligne, est utilisee
            // dans la detection des rayons cosmiques
            for (n_i = nold; n_i < (dx - nold); n_i++)
            {
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    // The mask is reset for each column, so rejections never carry over from one
                    // column to the next.
                    v_pixval[j] = 1; // 1 = pas de cosmic, 0 = cosmic
                    j++;
                }
                // ******
                // iteration du loop d'extraction
                // ******
                for (int i = 0; i < 3; i++)
                {
                    // filtrage median horizontal (remplace positivite)
                    d = 0;
                    // Each of the three passes recomputes the same median profile, since p.pic is
                    // not modified here. Only mtmp and the mask change between passes.
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        int i2 = 0;
                        for (int k = -nold; k <= nold; k++)
                        {
                            tmpprof[i2] = p.pic[n_j * dx + n_i + k];
                            i2++;
                        }
                        v_pix1[j] = hmedian(ref tmpprof);
                        j++;
                    }
                    // gestion des negatifs
                    g = 0;
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        if (v_pix1[j] < 0) { v_pix1[j] = 0; }
                        g += v_pix1[j];
                        j++;
                    }
                    // normalisation
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        v_pix1[j] = v_pix1[j] / g;
                        j++;
                    }

                    // On pass 0 the mask is all ones, so mtmp is the plain column sum. Passes 1
                    // and 2 keep the amplitude fitted in the pass before.
                    if (i == 0)
                    {
                        j = 0;
                        mtmp = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            mtmp += p.pic[n_j * dx + n_i] * v_pixval[j];
                            j++;
                        }
                    }

                    // Variance per row is V = |P*mtmp| + (ron/gain)^2, the same form as in l_opt2.
                    // Rejected rows still get a V, but their zero mask removes them from both
                    // sums.
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        // calcul estimation de la variance du bruit du background
                        v_bkgvar[j] = Math.Abs(v_pix1[j] * mtmp) + Math.Pow((ron / gain), 2);
                        j++;
                    }
                    // Optimal extraction (de la variable ligne)
                    g = 0;
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        g += v_pixval[j] * v_pix1[j] * v_pix1[j] / v_bkgvar[j];
                        j++;
                    }
                    // g is 0 only if every kept row has P=0, and NaN if the profile was NaN. In
                    // either case both the column result and mtmp become 0.
                    if ((g != 0) && (!double.IsNaN(g)))
                    {
                        j = 0;
                        d = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            e = v_pixval[j] * v_pix1[j] * p.pic[n_j * dx + n_i] / v_bkgvar[j];
                            d += e;
                            j++;
                        }
                        // The chained assignment stores the amplitude both as the result and as
                        // mtmp, which the residual test just below and the next pass's variance
                        // both use.
                        l_opt[n_i] = mtmp = d / g;
                    }
                    else { l_opt[n_i] = mtmp = 0; }

                    j = 0;
                    // ncosmic starts just below 0, so the first qualifying row (whose squared
                    // residual is at least 0) always wins. After that, only a larger residual
                    // replaces it.
                    ncosmic = -0.0000000001;
                    int n2 = -1;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        // A row qualifies if it is still kept and (D - mtmp*P)^2 > 25*V, and the
                        // largest such residual is chosen. For example, V = 400 gives a cutoff of
                        // 10000, so a residual of 101 qualifies and one of 99 does not.
                        if (v_pixval[j] == 1 && Math.Pow(p.pic[n_j * dx + n_i] - mtmp * v_pix1[j], 2) > thcos * thcos * v_bkgvar[j] &&
                            Math.Pow(p.pic[n_j * dx + n_i] - mtmp * v_pix1[j], 2) > ncosmic)
                        {
                            ncosmic = Math.Pow(p.pic[n_j * dx + n_i] - mtmp * v_pix1[j], 2);
                            n2 = j;
                        }
                        j++;
                    }
                    // At most one row is rejected per pass. The rejection made in the third pass
                    // feeds no later fit, so the final amplitude excludes at most two rows.
                    if (n2 != -1)
                    {
                        v_pixval[n2] = 0;
                    }
                } // fin iteration loop d'extraction
            } // fin for (n_i...

            // ******
            // Output profile
            // ******
            j = 0;
            // Results reach profil only here, after all columns, the same way as in l_opt2.
            for (n_i = 0; n_i < dx; n_i++)
            {
                profil[n_i] = l_opt[n_i];
            }

            return (true); // success
        }
        #endregion

        #region L_OPT 4

        /// <summary>
        /// Same structure as l_opt3, except the profile shape comes from p2 while the fitted data
        /// and the seed amplitude come from p. Variance and residuals here scale the signal by
        /// gain. p2.pic is indexed with p's width dx and p's band, so it needs at least as many
        /// entries laid out the same way.
        /// </summary>
        public bool l_opt4(IMAGE p, IMAGE p2, ref double[] profil, int lmin, int lmax)
        {
            int j, n_i, n_j; double d, e, f, g, mtmp, ncosmic;
            int dx = p.imax; // abscisse
            int dy = p.jmax; // ordonnee
            int nold = 3;
            int[] tmpprof = new int[2 * nold + 1];
            double ron = 4.3;    // en photon
            double gain = 0.255; // en photon par ADU
            double thcos = 5;	// seuillage detection cosmic

            // ******
            // test de coherence
            // ******
            // test des entrees
            if (lmax < lmin)
            {
                int swap_tmp = lmax;
                lmax = lmin;
                lmin = swap_tmp;
            }
            if (lmax > dy || lmin < 1 || lmax - lmin < 4)
            {
                MessageBox.Show("ERREUR : erreur interne dans L_OPT");
                return (false);
            }

            // ******
            // Allocation des variables
            // ******
            // Variables generales
            double[] l_opt = new double[dx];
            double[] v_pix1 = new double[lmax - lmin + 1];
            double[] v_bkgvar = new double[lmax - lmin + 1];
            int[] v_pixval = new int[lmax - lmin + 1];

            // ******
            // traitement pour les (nold) 1er pixels
            // ******
            for (n_i = 0; n_i < nold; n_i++)
            {
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    // Edge profiles are read from p2, but the data f summed below is read from p,
                    // so the amplitude fits p's column to p2's shape.
                    v_pix1[j] = p2.pic[n_j * dx + n_i];
                    j++;
                }
                // gestion des negatifs
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    if (v_pix1[j] < 0) { v_pix1[j] = 0; }
                    mtmp += v_pix1[j];
                    j++;
                }
                // normalisation
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    v_pix1[j] = v_pix1[j] / mtmp;
                    j++;
                }
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    mtmp += v_pix1[j] * v_pix1[j];
                    j++;
                }
                g = mtmp;

                // Optimal extraction (de la colonne)
                d = 0;
                if ((g != 0) && (!double.IsNaN(g)))
                {
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        // The amplitude is sum(P2*D)/sum(P2^2), with P2 taken from p2 and D taken
                        // from p.
                        f = p.pic[n_j * dx + n_i];
                        e = v_pix1[j];
                        d += e * f;
                        j++;
                    }
                    l_opt[n_i] = d / g;
                }
                else { l_opt[n_i] = 0; }
            } // fin for (n_i...

            // ******
            // traitement pour les (nold) dernieres pixel
            // ******
            for (n_i = (dx - nold); n_i < dx; n_i++)
            {
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    v_pix1[j] = p2.pic[n_j * dx + n_i];
                    j++;
                }
                // gestion des negatifs
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    if (v_pix1[j] < 0) { v_pix1[j] = 0; }
                    mtmp += v_pix1[j];
                    j++;
                }
                // normalisation
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    v_pix1[j] = v_pix1[j] / mtmp;
                    j++;
                }
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    mtmp += v_pix1[j] * v_pix1[j];
                    j++;
                }
                g = mtmp;

                // Optimal extraction (de la colonne)
                d = 0;
                if ((g != 0) && (!double.IsNaN(g)))
                {
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        f = p.pic[n_j * dx + n_i];
                        e = v_pix1[j];
                        d += e * f;
                        j++;
                    }
                    l_opt[n_i] = d / g;
                }
                else { l_opt[n_i] = 0; }
            } // fin for (n_i...

            // ******
            // traitement pour les autres pixels
            // ******
            mtmp = 0; // Cette variable, qui represente le niveau dans la ligne, est utilisee
            // dans la detection des rayons cosmiques
            for (n_i = nold; n_i < (dx - nold); n_i++)
            {
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    v_pixval[j] = 1; // 1 = pas de cosmic, 0 = cosmic
                    j++;
                }
                // ******
                // iteration du loop d'extraction
                // ******
                for (int i = 0; i < 3; i++)
                {
                    // filtrage median horizontal (remplace positivite)
                    d = 0;
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        int i2 = 0;
                        for (int k = -nold; k <= nold; k++)
                        {
                            // The median window samples p2, so the profile shape does not depend
                            // on any pixel of p, including outliers in p.
                            tmpprof[i2] = p2.pic[n_j * dx + n_i + k];
                            i2++;
                        }
                        v_pix1[j] = hmedian(ref tmpprof);
                        j++;
                    }
                    // gestion des negatifs
                    g = 0;
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        if (v_pix1[j] < 0) { v_pix1[j] = 0; }
                        g += v_pix1[j];
                        j++;
                    }
                    // normalisation
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        v_pix1[j] = v_pix1[j] / g;
                        j++;
                    }

                    if (i == 0)
                    {
                        j = 0;
                        mtmp = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            // Pass 0 seeds mtmp with p's plain column sum, since the mask is still
                            // all ones.
                            mtmp += p.pic[n_j * dx + n_i] * v_pixval[j];
                            j++;
                        }
                    }

                    // Here the variance is |P*mtmp*gain| + ron^2. For example, P=0.25 and
                    // mtmp=1000 give 0.25*1000*0.255 + 4.3^2 = 63.75 + 18.49 = 82.24.
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        // calcul estimation de la variance du bruit du background
                        v_bkgvar[j] = Math.Abs(v_pix1[j] * mtmp * gain) + Math.Pow(ron, 2);
                        j++;
                    }
                    // Optimal extraction (de la variable ligne)
                    g = 0;
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        g += v_pixval[j] * v_pix1[j] * v_pix1[j] / v_bkgvar[j];
                        j++;
                    }
                    if ((g != 0) && (!double.IsNaN(g)))
                    {
                        j = 0;
                        d = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            e = v_pixval[j] * v_pix1[j] * p.pic[n_j * dx + n_i] / v_bkgvar[j];
                            d += e;
                            j++;
                        }
                        l_opt[n_i] = mtmp = d / g;
                    }
                    else { l_opt[n_i] = mtmp = 0; }

                    j = 0;
                    ncosmic = -0.0000000001;
                    int n2 = -1;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        // The residual is multiplied by gain before squaring to match the units of
                        // v_bkgvar; the Abs in the second test does not change the square. With
                        // V=82.24 the cutoff is 25*82.24 = 2056, so a 200 ADU residual gives
                        // (200*0.255)^2 = 2601 and qualifies.
                        if (v_pixval[j] == 1 && Math.Pow((p.pic[n_j * dx + n_i] - mtmp * v_pix1[j]) * gain, 2) > thcos * thcos * v_bkgvar[j] &&
                            Math.Pow(Math.Abs(p.pic[n_j * dx + n_i] - mtmp * v_pix1[j]) * gain, 2) > ncosmic)
                        {
                            ncosmic = Math.Pow((p.pic[n_j * dx + n_i] - mtmp * v_pix1[j]) * gain, 2);
                            n2 = j;
                        }
                        j++;
                    }
                    // As in l_opt3, at most one row is rejected per pass, and only the first two
                    // rejections affect the final amplitude.
                    if (n2 != -1)
                    {
                        v_pixval[n2] = 0;
                    }
                } // fin iteration loop d'extraction
            } // fin for (n_i...

            // ******
            // Output profile
            // ******
            n_i = 0;
            // The copy covers all dx columns, edge and inner alike.
            for (n_i = 0; n_i < dx; n_i++)
            {
                profil[n_i] = l_opt[n_i];
            }

            return (true); // success
        }
        #endregion
        #region L_OPT 5

        /// <summary>
        /// Variant of l_opt4 with a 5-pixel median window, its own ron and gain, and a threshold
        /// coef supplied by the caller. Outliers are handled differently: instead of masking the
        /// worst row out of the sums, it overwrites that pixel in p.pic with p's median for the
        /// row, so the change persists in the caller's image.
        /// </summary>
        public bool l_opt5(IMAGE p, IMAGE p2, ref double[] profil, int lmin, int lmax, double coef)
        {
            int j, n_i, n_j;
            double d, e, f, g, mtmp;
            int dx = p.imax; // abscisse
            int dy = p.jmax; // ordonnee
            // With nold=2, only columns 0, 1, dx-2 and dx-1 take the unfiltered edge path.
            int nold = 2;
            int[] tmpprof = new int[2 * nold + 1];
            // tmpprof samples p and tmpprof2 samples p2 over the same window, so both medians
            // describe the same pixels.
            int[] tmpprof2 = new int[2 * nold + 1];
            double ron = 1.7;    // en photon
            double gain = 0.376; // en photon par ADU

            // ******
            // test de coherence
            // ******
            // test des entrees
            if (lmax < lmin)
            {
                int swap_tmp = lmax;
                lmax = lmin;
                lmin = swap_tmp;
            }
            if (lmax > dy || lmin < 1 || lmax - lmin < 4)
            {
                MessageBox.Show("ERREUR : erreur interne dans L_OPT");
                return (false);
            }

            // ******
            // Allocation des variables
            // ******
            // Variables generales
            double[] l_opt = new double[dx];
            double[] v_pix1 = new double[lmax - lmin + 1];
            // v_pix2 is the clipped and normalized profile from p2, and v_pix3 is the variance per
            // row. v_pix1 keeps p's median in data units.
            double[] v_pix2 = new double[lmax - lmin + 1];
            double[] v_pix3 = new double[lmax - lmin + 1];
            // The mask here only stops a row from being chosen twice in one column. It never
            // enters the weighted sums.
            int[] v_pixval = new int[lmax - lmin + 1];

            // ******
            // traitement pour les (nold) 1er pixels
            // ******
            for (n_i = 0; n_i < nold; n_i++)
            {
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    // Edge columns repeat l_opt4's unweighted fit, with the p2 profile held in
                    // v_pix2.
                    v_pix2[j] = p2.pic[n_j * dx + n_i];
                    j++;
                }
                // gestion des negatifs
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    if (v_pix2[j] < 0) { v_pix2[j] = 0; }
                    mtmp += v_pix2[j];
                    j++;
                }
                // normalisation
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    v_pix2[j] = v_pix2[j] / mtmp;
                    j++;
                }
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    mtmp += v_pix2[j] * v_pix2[j];
                    j++;
                }
                g = mtmp;

                // Optimal extraction (de la colonne)
                d = 0;
                if ((g != 0) && (!double.IsNaN(g)))
                {
                    j = 0;
                    for (n_j = lmin - 1; n_j < lmax; n_j++)
                    {
                        f = p.pic[n_j * dx + n_i];
                        e = v_pix2[j];
                        d += e * f;
                        j++;
                    }
                    l_opt[n_i] = d / g;
                }
                else { l_opt[n_i] = 0; }
            } // fin for (n_i...

            // ******
            // traitement pour les (nold) dernieres pixel
            // ******
            for (n_i = (dx - nold); n_i < dx; n_i++)
            {
                j = 0;
                for (n_j = lmin - 1; n_j < lmax; n_j++)
                {
                    v_pix2[j] = p2.pic[n_j * dx + n_i];
                    j++;
                }
                // gestion des negatifs
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    if (v_pix2[j] < 0) { v_pix2[j] = 0; }
                    mtmp += v_pix2[j];
                    j++;
                }
                // normalisation
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    v_pix2[j] = v_pix2[j] / mtmp;
                    j++;
                }
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    mtmp += v_pix2[j] * v_pix2[j];
                    j++;
                }
                g = mtmp;

                // Optimal extraction (de la colonne)
                d = 0;
                if ((g != 0) && (!double.IsNaN(g)))
                {
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        f = p.pic[n_j * dx + n_i];
                        e = v_pix2[j];
                        d += e * f;
                        j++;
                    }
                    l_opt[n_i] = d / g;
                }
                else { l_opt[n_i] = 0; }
            } // fin for (n_i...

            // ******
            // traitement pour les autres pixels
            // ******
            mtmp = 0; // Cette variable, qui represente le niveau dans la ligne, est utilisee
            // dans la detection des rayons cosmiques
            for (n_i = nold; n_i < (dx - nold); n_i++)
            {
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    // Reset per column, so every row of a new column can be repaired once.
                    v_pixval[j] = 1; // 1 = pas de cosmic, 0 = cosmic
                    j++;
                }
                // ******
                // iteration du loop d'extraction
                // ******
                for (int i = 0; i < 3; i++)
                {
                    // filtrage median horizontal (remplace positivite)
                    d = 0;
                    // Medians are recomputed on each pass from p.pic. A pixel repaired in an
                    // earlier pass, or in an earlier column whose window reaches this one,
                    // therefore changes both v_pix1 and the data used by later fits.
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        int i2 = 0;
                        for (int k = -nold; k <= nold; k++)
                        {
                            tmpprof[i2] = p.pic[n_j * dx + n_i + k];
                            tmpprof2[i2] = p2.pic[n_j * dx + n_i + k];
                            i2++;
                        }
                        // v_pix1 is neither clipped nor normalized, because it is the replacement
                        // value written back into p.pic.
                        v_pix1[j] = hmedian(ref tmpprof);
                        v_pix2[j] = hmedian(ref tmpprof2);
                        j++;
                    }
                    // gestion des negatifs
                    g = 0;
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        // Clipping and normalization apply only to the p2 profile used as the
                        // shape P.
                        if (v_pix2[j] < 0) { v_pix2[j] = 0; }
                        g += v_pix2[j];
                        j++;
                    }
                    // normalisation
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        v_pix2[j] = v_pix2[j] / g;
                        j++;
                    }

                    // On pass 0, mtmp is the raw sum of p's column. Passes 1 and 2 use the
                    // previous amplitude, which already reflects any repaired pixels.
                    if (i == 0)
                    {

                        mtmp = 0;
                        j = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            mtmp += p.pic[n_j * dx + n_i];
                            j++;
                        }
                    }

                    // Variance per row is |P*mtmp*gain| + ron^2, where ron^2 = 2.89. For example,
                    // P=0.2 and mtmp=500 give 0.2*500*0.376 + 2.89 = 37.6 + 2.89 = 40.49.
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        // calcul estimation de la variance du bruit du background
                        v_pix3[j] = Math.Abs(v_pix2[j] * mtmp * gain) + Math.Pow(ron, 2);
                        j++;
                    }
                    // Optimal extraction (de la variable ligne)
                    g = 0;
                    j = 0;
                    // Every row enters both sums; a repaired pixel counts with its replaced value
                    // instead of being excluded.
                    for (n_j = lmin - 1; n_j < lmax; n_j++)
                    {
                        g += v_pix2[j] * v_pix2[j] / v_pix3[j];
                        j++;
                    }
                    if ((g != 0) && (!double.IsNaN(g)))
                    {
                        j = 0;
                        d = 0;
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            e = v_pix2[j] * p.pic[n_j * dx + n_i] / v_pix3[j];
                            d += e;
                            j++;
                        }
                        // The new amplitude serves as the result, as the mtmp in the residual test
                        // below, and as the seed for the next pass's variance.
                        l_opt[n_i] = mtmp = d / g;
                    }
                    else { l_opt[n_i] = mtmp = 0; }

                    // ******
                    // fixage des rayons cosmiques
                    // ******
                    j = 0;
                    // ncosmic starts just below 0 so any qualifying row can win, and np records
                    // the flat p.pic index of the chosen pixel.
                    double ncosmic = -0.0000000001;
                    int np = 0, n2 = -1;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        // A row qualifies when (gain*(D - mtmp*P))^2 > coef^2 * V. For example,
                        // coef=4 and V=40.49 give a cutoff of 647.84, so a 100 ADU residual, which
                        // gives 37.6^2 = 1413.76, qualifies.
                        if (v_pixval[j] == 1 && Math.Pow((p.pic[n_j * dx + n_i] - mtmp * v_pix2[j]) * gain, 2) > coef * coef * v_pix3[j] &&
                            Math.Pow((p.pic[n_j * dx + n_i] - mtmp * v_pix2[j]) * gain, 2) > ncosmic)
                        {
                            ncosmic = Math.Pow((p.pic[n_j * dx + n_i] - mtmp * v_pix2[j]) * gain, 2);
                            np = (n_j * dx + n_i);
                            n2 = j;
                        }
                        j++;
                    }
                    if (n2 != -1)
                    {
                        // The chosen pixel takes p's median for its row, converted by adding 0.5
                        // and truncating, so a non-negative median like 12.7 becomes 13. The row
                        // is then marked so it is not picked again in this column.
                        p.pic[np]=(int)(v_pix1[n2]+0.5); 
                        v_pixval[n2] = 0;
                    }
                } // fin iteration loop d'extraction
            } // fin for (n_i...

            // ******
            // Output profile
            // ******
            for (n_i = 0; n_i < dx; n_i++)
            {
                // The copy covers all dx columns, edge and inner alike.
                profil[n_i] = l_opt[n_i];
            }

            return (true); // success
        }
        #endregion
        #region L_OPT 6
        /// <summary>
        /// Variant with a 25-pixel median window, with coef, RON and gain supplied by the caller,
        /// and a background level taken from two rows above and two rows below the band. Inner
        /// amplitudes go into pxp over six passes. The row mask is rebuilt from scratch on each
        /// pass, so every row over the threshold is excluded and a row can come back later.
        /// </summary>
        public bool l_opt6(IMAGE p, IMAGE p2, ref double[] profil, int lmin, int lmax, double coef, double RON, double gain ) 
        {
            int j, n_i, n_j;
            double d, e, f, g, mtmp;
            int dx = p.imax; // abscisse
            int dy = p.jmax; // ordonnee
            // With nold=12, the first and last 12 columns take the edge path, and inner windows
            // span n_i-12..n_i+12.
            int nold = 12;
            int[] tmpprof = new int[2 * nold + 1];
            // Holds 4 rows × 25 columns = 100 background samples around each inner column.
            int[] bkgprof = new int[4 * (2*nold+1)];
            // Recomputed for each inner column and added to the signal term of that column's
            // variance.
            int windowbkg = 0;

            if (lmax < lmin)
            {
                int swap_tmp = lmax;
                lmax = lmin;
                lmin = swap_tmp;
            }
            if (lmax > dy || lmin < 1 || lmax - lmin < 4)
            {
                MessageBox.Show("ERREUR : erreur interne dans L_OPT");
                return (false);
            }

            // ******
            // Allocation des variables
            // ******
            // Variables generales
            double[] l_opt = new double[dx];
            // pxp holds the inner column amplitudes and l_opt the edge ones. They are merged only
            // when profil is written.
            double[] pxp = new double[dx];
            double[] v_pix1 = new double[lmax - lmin + 1];
            double[] v_pix2alpha = new double[lmax - lmin + 1];
            double[] v_pix2sigmap = new double[lmax - lmin + 1];
            int[] v_pixval = new int[lmax - lmin + 1];

            // ******
            // traitement pour les (nold) 1er pixels
            // ******
            for (n_i = 0; n_i < nold; n_i++)
            {
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    // Edge columns use the same unweighted fit of p's column to the normalized p2
                    // profile as l_opt4.
                    v_pix2alpha[j] = p2.pic[n_j * dx + n_i];
                    j++;
                }
                // gestion des negatifs
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    if (v_pix2alpha[j] < 0) { v_pix2alpha[j] = 0; }
                    mtmp += v_pix2alpha[j];
                    j++;
                }
                // normalisation
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    v_pix2alpha[j] = v_pix2alpha[j] / mtmp;
                    j++;
                }
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    mtmp += v_pix2alpha[j] * v_pix2alpha[j];
                    j++;
                }
                g = mtmp;

                // Optimal extraction (de la colonne)
                d = 0;
                if ((g != 0) && (!double.IsNaN(g)))
                {
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        f = p.pic[n_j * dx + n_i];
                        e = v_pix2alpha[j];
                        d += e * f;
                        j++;
                    }
                    l_opt[n_i] = d / g;
                }
                else { l_opt[n_i] = 0; }
            } // fin for (n_i...

            // ******
            // traitement pour les (nold) dernieres pixel
            // ******
            for (n_i = (dx - nold); n_i < dx; n_i++)
            {
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    v_pix2alpha[j] = p2.pic[n_j * dx + n_i];
                    j++;
                }
                // gestion des negatifs
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    if (v_pix2alpha[j] < 0) { v_pix2alpha[j] = 0; }
                    mtmp += v_pix2alpha[j];
                    j++;
                }
                // normalisation
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    v_pix2alpha[j] = v_pix2alpha[j] / mtmp;
                    j++;
                }
                mtmp = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    mtmp += v_pix2alpha[j] * v_pix2alpha[j];
                    j++;
                }
                g = mtmp;

                // Optimal extraction (de la colonne)
                d = 0;
                if ((g != 0) && (!double.IsNaN(g)))
                {
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        f = p.pic[n_j * dx + n_i];
                        e = v_pix2alpha[j];
                        d += e * f;
                        j++;
                    }
                    l_opt[n_i] = d / g;
                }
                else { l_opt[n_i] = 0; }
            } // fin for (n_i...

            // ******
            // traitement pour les autres pixels
            // ******

            for (n_i = nold; n_i < (dx - nold); n_i++)
            {
                double sumbkg, stdbkg;
                double gaincalc;

                // ******
                // creation profil filtre median
                // ******

                j = 0;
                // The profile shape is hmedian of p2 over 25 pixels of each band row, then clipped
                // and normalized below.
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    int i2 = 0;
                    for (int k = -nold; k <= nold; k++)
                    {
                        tmpprof[i2] = p2.pic[n_j * dx + n_i + k];
                        i2++;
                    }
                    v_pix1[j] = hmedian(ref tmpprof);
                    j++;
                }
                // gestion des negatifs
                g = 0;
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    if (v_pix1[j] < 0) { v_pix1[j] = 0; }
                    g += v_pix1[j];
                    j++;
                }
                // normalisation
                j = 0;
                for (n_j = lmin-1; n_j < lmax; n_j++)
                {
                    v_pix1[j] = v_pix1[j] / g;
                    j++;
                }

                // ******
                // calcul variance NdP
                // ******
                j = 0;
                // Samples zero-based rows lmin-2 and lmin-3, the two rows just above the band,
                // clamped to row 0. With lmin=1 or 2, row 0 is sampled twice.
                for (n_j = lmin-2; n_j >= lmin-3; n_j--)
                {
                    for (int k = -nold; k <= nold; k++)
                    {
                        bkgprof[j] = p.pic[Math.Max(n_j, 0) * dx + n_i + k];
                        j++;
                    }
                }
                // Then samples rows lmax and lmax+1, the two rows just below the band, clamped to
                // dy-1, so a band ending at dy samples the last row twice.
                for (n_j = lmax; n_j<lmax+2; n_j++)
                {
                    for (int k = -nold; k <= nold; k++)
                    {
                        bkgprof[j] = p.pic[Math.Min(n_j, dy - 1) * dx + n_i + k];
                        j++;
                    }
                }

                // windowbkg ends up as sumbkg^2 - (RON/gain)^2 truncated to an int. For example,
                // hsigma returning 13 with RON/gain = 5 gives stdbkg = 12 and windowbkg = 144.
                sumbkg = hsigma(ref bkgprof);
                stdbkg = Math.Sqrt( (Math.Pow(sumbkg,2) - Math.Pow(RON/gain,2)) / 1 );
                windowbkg = (int)(stdbkg * stdbkg);

                // ******
                // iteration du loop d'extraction
                // ******
                gaincalc = RON/gain;
                // The constant variance term is gaincalc^2 = (RON/gain)^2. Six passes are run, and
                // pxp[n_i] carries the amplitude from each pass into the next.
                for (int i = 0; i < 6; i++)
                {
                    // ******
                    // variance du PROFIL avec extention a l'amplitude profil alpha_est
                    // ******
                    d = 0;
                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        // estimation initial
                        if (i == 0) 
                        {
                            // Pass 0 uses the profile itself as the variance, so sum1 reduces to
                            // the sum of D over rows with P≠0 and sum2 to the sum of P, which is 1
                            // after normalization. The first amplitude is thus the plain column
                            // sum.
                            v_pix2sigmap[j] = v_pix1[j];
                        }
                        else
                        {
                            // Later passes use V = |pxp*P + windowbkg| / gain + (RON/gain)^2. For
                            // example, pxp=1000, P=0.1, windowbkg=144, gain=2 and RON/gain=5 give
                            // 244/2 + 25 = 147.
                            v_pix2sigmap[j] = Math.Abs(pxp[n_i] * v_pix1[j] + windowbkg) / gain + Math.Pow(gaincalc, 2);
                        }              
                        j++;
                    }

                    j = 0;
                    for (n_j = lmin-1; n_j < lmax; n_j++)
                    {
                        // The mask is cleared on every pass, so a row dropped earlier is tested
                        // again against the new amplitude.
                        v_pixval[j] = 1;
                        j++;
                    }

                    j = 0;
                    // Pass 0 keeps every row. From pass 1 on, each row with (D - pxp*P)^2 >
                    // coef^2*V is dropped; with coef=3 and V=147 the cutoff is 1323, so a residual
                    // of 40 (squared 1600) is dropped.
                    if (i != 0)
                    {
                        for (n_j = lmin-1; n_j < lmax; n_j++)
                        {
                            // Calcul Chi2
                            double Chi2 = (p.pic[n_j * dx + n_i] - pxp[n_i] * v_pix1[j]);
                            if (Chi2 * Chi2 > coef * coef * v_pix2sigmap[j])
                            {
                                v_pixval[j] = 0;
                            }
                            j++;
                        }
                    }

                    double sum1=0, sum2=0;
                    // Optimal extraction (de la variable ligne)
                    j = 0;
                    for (n_j = lmin - 1; n_j < lmax; n_j++)
                    {
                        // Rows with zero variance are skipped to avoid dividing by zero. On pass 0
                        // these are exactly the rows where P=0.
                        if (v_pix2sigmap[j] != 0)
                        {
                            sum1 += v_pixval[j] * v_pix1[j] * p.pic[n_j * dx + n_i] / v_pix2sigmap[j];
                            sum2 += v_pixval[j] * v_pix1[j] * v_pix1[j] / v_pix2sigmap[j];
                        }
                        j++;
                    }

                    // If every row is masked or skipped, sum2 is 0 and the amplitude becomes 0,
                    // both for the next pass and for the output.
                    if ((sum2 != 0) && (!double.IsNaN(sum2)))
                    {
                        pxp[n_i] = sum1 / sum2;
                    }
                    else  pxp[n_i] = 0;
                } // fin iteration loop d'extraction
            } // fin for (n_i...

            // ******
            // Output profile
            // ******
            for (n_i = 0; n_i < dx; n_i++)
            {
                // Edge columns take the unweighted l_opt values, and inner columns take the final
                // pxp amplitude from the sixth pass.
                profil[n_i] = (n_i < nold || n_i >= dx - nold) ? l_opt[n_i] : pxp[n_i];
            }

            return (true); // success
        }

        #endregion
        #endregion
    }
}
