/*
 * Turns a spectral image into one-dimensional order profiles and marks calibration checks on a
 * second image. The two l_opt2 overloads do a weighted profile extraction column by column: one
 * takes the spatial profile from a separate reference image p_tung and weights by RMS and gain,
 * the other takes both profile and data from one image with a fixed variance floor; l_add simply
 * sums rows. All three write column numbers and fluxes into a 2×N profil array. check_rot uses
 * predic_pos and compute_pos (the inverse of compute_px2lambda) to place three control wavelengths
 * on their order traces, draw_circle_calib marks them in a check image, and save_check writes that
 * image out. extract_all_order loads a FITS frame, may median-filter it, and for each flagged
 * order calls extract_order and saves a rectified image and a text profile.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace dalsavan
{
    partial class Eshel
    {
        //---------------------------
        // OPTIMAL EXTRACTION METHOD
        //   Horne(1986)
        //---------------------------
        public bool l_opt2(int[] p_objet, int[] p_tung, int imax, int jmax, int lmin, int lmax,
                 int xmin, int xmax, double RMS, double gain, double opt_coef, double[,] profil)
        {
            // Optimal extraction of p_objet over rows lmin..lmax (1-based, inclusive), with the
            // spatial profile taken from p_tung. Both images are row-major with width imax, so the
            // pixel at 0-based column i and row j sits at j*imax + i. Results go to profil[0,k]
            // (1-based column number) and profil[1,k] (flux) for k = 0..xmax-xmin after clamping,
            // so profil needs at least that many columns. Returns false only when the row band is
            // rejected.
            int i, j, k;
            double ss, a, b, c, xp;
            double[] profile;
            double[] Pf;
            double[] Varp;
            int[] ok;
            // Each pass masks at most one row, so at most five rows of a column are rejected.
            int nite = 5;
            Processing P = new Processing();


            // Bounds may arrive in either order and are swapped. The row band must then lie inside
            // 1..jmax and span at least five rows (lmax - lmin >= 4), otherwise the method stops
            // with a message before touching any array.
            if (lmax < lmin) { k = lmax; lmax = lmin; lmin = k; }
            if (lmax > jmax || lmin < 1 || ((lmax - lmin) < 4))
            {
                MessageBox.Show("ERREUR : erreur interne dans L_OPT");
                return false;
            }
            // The column range is swapped if reversed and clamped to 1..imax rather than rejected.
            if (xmax < xmin) { k = xmax; xmax = xmin; xmin = k; }
            if (xmax > imax) xmax = imax;
            if (xmin < 1) xmin = 1;
            // RC holds one flux per image column, indexed 0-based; only columns xmin-1..xmax-1 are
            // filled and output.
            double[] RC = new double[imax];


            // Allocate arrays
            profile = new double[lmax - lmin + 1];
            // Work buffers cover only the row band, indexed k = j - (lmin - 1).
            Pf = new double[lmax - lmin + 1];
            Varp = new double[lmax - lmin + 1];
            ok = new int[lmax - lmin + 1];

            // Extract first columns 
            // and compute profile
            for (i = xmin - 1; i < xmin + 3; i++)
            {
                // Extract
                k = 0;
                // The first four columns (0-based xmin-1..xmin+2) use their own p_tung column as
                // the profile, so the nine-column window used further down (i-4..i+4) stays inside
                // the selected columns.
                for (j = lmin - 1; j < lmax; j++) { Pf[k] = p_tung[j * imax + i]; k++; }

                // Normalize
                a = 0;
                k = 0;
                for (j = lmin - 1; j < lmax; j++)
                {
                    // Negative reference values are clipped to zero before normalising, so the
                    // profile is non-negative and sums to 1.
                    if (Pf[k] < 0) Pf[k] = 0;
                    a = a + Pf[k]; k++;
                }
                k = 0;
                // A column that sums to 0 makes every Pf NaN (0/0), and the NaN test below catches
                // it.
                for (j = lmin - 1; j < lmax; j++) { Pf[k] = Pf[k] / a; k++; }
                ss = 0;
                k = 0;
                for (j = lmin - 1; j < lmax; j++) { ss = ss + Pf[k] * Pf[k]; k++; }
                // xp = Σ P², the denominator of the unweighted least-squares scale flux = Σ P·D /
                // Σ P². Example: P = {0.25, 0.5, 0.25} and D = {10, 20, 10} give Σ P·D = 15, Σ P²
                // = 0.375 and flux = 40, which is the sum of D when D follows P.
                xp = ss;

                // Compute
                a = 0;
                if (xp != 0.0 && !double.IsNaN(xp))
                {
                    k = 0;
                    for (j = lmin - 1; j < lmax; j++)
                    {
                        b = p_objet[j * imax + i];
                        c = Pf[k];
                        a += (c * b);
                        k++;
                    }
                    RC[i] = a / xp;
                }
                else
                {
                    // A zero or NaN denominator yields flux 0 for the column instead of an
                    // infinite or NaN value.
                    RC[i] = 0;
                }
            }


            // Extract end columns 
            for (i = xmax - 4; i < xmax; i++)
            {
                // Extract
                k = 0;
                // The last four columns (0-based xmax-4..xmax-1) get the same treatment. When xmax
                // - xmin >= 7, the head, middle and tail ranges cover every column from xmin-1 to
                // xmax-1 exactly once.
                for (j = lmin - 1; j < lmax; j++) { Pf[k] = p_tung[j * imax + i]; k++; }

                // Normalize
                a = 0;
                k = 0;
                for (j = lmin - 1; j < lmax; j++)
                {
                    if (Pf[k] < 0) Pf[k] = 0;
                    a = a + Pf[k]; k++;
                }
                k = 0;
                for (j = lmin - 1; j < lmax; j++) { Pf[k] = Pf[k] / a; k++; }
                ss = 0;
                k = 0;
                for (j = lmin - 1; j < lmax; j++) { ss = ss + Pf[k] * Pf[k]; k++; }
                xp = ss;

                // Compute
                a = 0;
                if (xp != 0.0 && !double.IsNaN(xp))
                {
                    k = 0;
                    for (j = lmin - 1; j < lmax; j++)
                    {
                        b = p_objet[j * imax + i];
                        c = Pf[k];
                        a += (c * b);
                        k++;
                    }
                    RC[i] = a / xp;
                }
                else
                {
                    RC[i] = 0;
                }
            }


            //
            // Compute median profile
            //
            int[] A = new int[9];
            // S is reset on the first pass of each column, so no value carries from one column to
            // the next.
            double S=0;
            // Middle columns run from xmin+3 to xmax-5 (0-based). Since xmin >= 1 and xmax <=
            // imax, the window i-4..i+4 never leaves the image.
            for (i = xmin + 3; i < xmax - 4; i++)
            {
                // Initial pixel values
                k = 0;
                for (j = lmin - 1; j < lmax; j++)
                {
                    // Every row of the band starts accepted. ok[k] is 0 or 1 and multiplies each
                    // term, so rejected rows drop out of both sums.
                    ok[k] = 1;
                    k++;
                }

                //
                // Extract profile;iteratively
                //   -Compute median profile
                //   -Optimal extraction
                //   -Reject upper outlier and iterate
                //


                for (int lIter = 0; lIter < nite; lIter++)
                {
                    // Extract
                    xp = 0;
                    k = 0;
                    for (j = lmin - 1; j < lmax; j++)
                    {

                        // A is refilled for every row, so whatever hmedian does to its contents
                        // through ref does not carry over to the next row.
                        A[0] = p_tung[j * imax + i - 4];
                        A[1] = p_tung[j * imax + i - 3];
                        A[2] = p_tung[j * imax + i - 2];
                        A[3] = p_tung[j * imax + i - 1];
                        A[4] = p_tung[j * imax + i + 0];
                        A[5] = p_tung[j * imax + i + 1];
                        A[6] = p_tung[j * imax + i + 2];
                        A[7] = p_tung[j * imax + i + 3];
                        A[8] = p_tung[j * imax + i + 4];

                        profile[k] = (P.hmedian(ref A));
                        k++;
                    }

                    // Normalize
                    a = 0;
                    k = 0;
                    for (j = lmin - 1; j < lmax; j++)
                    {
                        // The profile does not depend on ok, so it comes out the same on every
                        // pass; only the mask changes between passes.
                        if (profile[k] < 0) profile[k] = 0;
                        a = a + profile[k];
                        k++;
                    }
                    k = 0;
                    for (j = lmin - 1; j < lmax; j++) { profile[k] = profile[k] / a; k++; }

                    // Compute variance profile
                    if (lIter == 0)
                    {
                        // On the first pass only, S is the sum over the band of hmedian of the
                        // nine p_objet columns around i. The variance model and the rejection test
                        // use it as the column's total.
                        S = 0;

                        for (j = lmin - 1; j < lmax; j++)
                        {

                            A[0] = p_objet[j * imax + i - 4];
                            A[1] = p_objet[j * imax + i - 3];
                            A[2] = p_objet[j * imax + i - 2];
                            A[3] = p_objet[j * imax + i - 1];
                            A[4] = p_objet[j * imax + i + 0];
                            A[5] = p_objet[j * imax + i + 1];
                            A[6] = p_objet[j * imax + i + 2];
                            A[7] = p_objet[j * imax + i + 3];
                            A[8] = p_objet[j * imax + i + 4];
                            S +=  P.hmedian(ref A);
                        }
                    }
                    k = 0;
                    for (j = lmin - 1; j < lmax; j++)
                    {
                        // Variance per row is RMS² plus the profile's share of S divided by gain.
                        // A gain below 0.0001 drops the signal term and leaves constant RMS²
                        // weights. Example: RMS = 10, gain = 2, profile = 0.2 and S = 1000 give
                        // 100 + 100 = 200.
                        if (gain < 0.0001)
                        { Varp[k] = RMS * RMS; }
                        else
                        { Varp[k] = RMS * RMS + (profile[k] * S / gain); }
                        k++;
                    }

                    // Compute
                    a = 0;
                    k = 0;
                    // Weighted least squares: flux = Σ ok·P·D/V ÷ Σ ok·P²/V. With equal V and all
                    // rows accepted, this reduces to the unweighted formula used for the edge
                    // columns.
                    for (j = lmin - 1; j < lmax; j++) { a = a + (ok[k] * profile[k] * profile[k] / Varp[k]); k++; }
                    xp = a;
                    a = 0;
                    if (xp != 0.0 && !double.IsNaN(xp))
                    {
                        k = 0;
                        for (j = lmin - 1; j < lmax; j++)
                        {
                            b = p_objet[j * imax + i];
                            c = (ok[k] * profile[k] * b / Varp[k]);
                            a += c;

                            k++;
                        }
                        RC[i] = a / xp;
                        // S is rebuilt from the same p_objet windows as on the first pass, so it
                        // keeps its value. The rejection test below compares each pixel with S·P,
                        // not with the new RC[i].
                        S = 0;

                        for (j = lmin - 1; j < lmax; j++)
                        {

                            A[0] = p_objet[j * imax + i - 4];
                            A[1] = p_objet[j * imax + i - 3];
                            A[2] = p_objet[j * imax + i - 2];
                            A[3] = p_objet[j * imax + i - 1];
                            A[4] = p_objet[j * imax + i + 0];
                            A[5] = p_objet[j * imax + i + 1];
                            A[6] = p_objet[j * imax + i + 2];
                            A[7] = p_objet[j * imax + i + 3];
                            A[8] = p_objet[j * imax + i + 4];
                            S +=  P.hmedian(ref A);
                        }

                    }
                    else
                    {
                        // With S = 0 after a failed estimate, the rejection test compares raw
                        // pixel values against the threshold.
                        RC[i] = 0; S = 0;
                    }



                    k = 0;
                    // Starts just below zero so the first row that passes the threshold always
                    // becomes the candidate.
                    double chi2 = -0.0000000001;
                    int ibad = -1;       // Bad pixel index
                    for (j = lmin - 1; j < lmax; j++)
                    {
                        // A still-accepted row counts as an outlier when |D - S·P| exceeds
                        // opt_coef times sqrt(Varp). Because of Math.Abs, deviations in both
                        // directions count. Among the outliers only the largest is masked.
                        // Example: opt_coef = 5 and Varp = 200 give a limit of about 70.7.
                        if (ok[k] == 1 && Math.Abs(p_objet[j * imax + i] - S * profile[k]) >
                            opt_coef * Math.Sqrt(Varp[k]))
                        {


                            if (Math.Abs(p_objet[j * imax + i] - S * profile[k]) > chi2)
                            {
                                chi2 = Math.Abs(p_objet[j * imax + i] - S * profile[k]);
                                ibad = k;
                            }
                        }
                        k++;
                    }
                    // ibad stays -1 when no row exceeds the limit, and the remaining passes then
                    // run with the same mask.
                    if (ibad != -1) ok[ibad] = 0;
                }
            }


            k = 0;
            // Output covers columns xmin-1..xmax-1, written as 1-based numbers. For example, xmin
            // = 10 and xmax = 12 fill profil[*,0..2] with columns 10, 11 and 12.
            for (i = xmin - 1; i < xmax; i++)
            {
                profil[0, k] = i + 1;
                profil[1, k] = RC[i];
                k++;
            }


            return true;
        }


        /// <summary>
        /// Variant that takes both profile and data from the single image p. Its variance model is
        /// profile·S plus a constant floor, and each pass feeds the flux estimate back into S.
        /// Indexing, bound handling, the profil layout and the false-on-bad-rows return match the
        /// other overload.
        /// </summary>
        public bool l_opt2(int[] p, int imax, int jmax, int lmin, int lmax,
                 int xmin, int xmax, double[,] profil)
        {
            int i, j, k;
            double ss, a, b, c, xp, S;
            double[] profile;
            double[] Varp;
            int[] ok;
            // Four passes, each masking at most one row.
            const int nite = 4;
            double seuil = 18;
            Processing P = new Processing();

            // seuil becomes 18² = 324, the constant variance term added to every row.
            seuil *= seuil;
            if (lmax < lmin) { k = lmax; lmax = lmin; lmin = k; }
            if (lmax > jmax || lmin < 1 || ((lmax - lmin) < 4))
            {
                MessageBox.Show("ERREUR : erreur interne dans L_OPT");
                return false;
            }
            if (xmax < xmin) { k = xmax; xmax = xmin; xmin = k; }
            if (xmax > imax) xmax = imax;
            if (xmin < 1) xmin = 1;
            double[] RC = new double[imax];





            // Allocate arrays
            double[] SP = new double[lmax - lmin + 1];
            profile = new double[lmax - lmin + 1];
            Varp = new double[lmax - lmin + 1];
            ok = new int[lmax - lmin + 1];

            // Extract first columns 
            // and compute profile
            for (i = xmin - 1; i < xmin + 3; i++)
            {
                // Extract
                k = 0;
                // Edge columns use their own pixels as the profile. When no value is negative, P =
                // D/ΣD and the flux reduces to the column sum. Example: D = {1, 2, 1} gives P =
                // {0.25, 0.5, 0.25}, Σ P·D = 1.5, Σ P² = 0.375 and flux = 4.
                for (j = lmin - 1; j < lmax; j++) { SP[k] = p[j * imax + i]; k++; }

                // Normalize
                a = 0;
                k = 0;
                for (j = lmin - 1; j < lmax; j++)
                {
                    if (SP[k] < 0) SP[k] = 0;
                    a = a + SP[k]; k++;
                }
                k = 0;
                for (j = lmin - 1; j < lmax; j++) { SP[k] = SP[k] / a; k++; }
                ss = 0;
                k = 0;
                for (j = lmin - 1; j < lmax; j++) { ss = ss + SP[k] * SP[k]; k++; }
                xp = ss;

                // Compute
                a = 0;
                if (xp != 0.0 && !double.IsNaN(xp))
                {
                    k = 0;
                    for (j = lmin - 1; j < lmax; j++)
                    {
                        b = p[j * imax + i];
                        c = SP[k];
                        a += (c * b); k++;
                    }
                    RC[i] = a / xp;
                }
                else
                {
                    RC[i] = 0;
                }
            }


            // Extract end columns 
            for (i = xmax - 4; i < xmax; i++)
            {
                // Extract
                k = 0;
                for (j = lmin - 1; j < lmax; j++) { SP[k] = p[j * imax + i]; k++; }

                // Normalize
                a = 0;
                k = 0;
                for (j = lmin - 1; j < lmax; j++)
                {
                    if (SP[k] < 0) SP[k] = 0;
                    a = a + SP[k]; k++;
                }
                k = 0;
                for (j = lmin - 1; j < lmax; j++) { SP[k] = SP[k] / a; k++; }
                ss = 0;
                k = 0;
                for (j = lmin - 1; j < lmax; j++) { ss = ss + SP[k] * SP[k]; k++; }
                xp = ss;

                // Compute
                a = 0;
                if (xp != 0.0 && !double.IsNaN(xp))
                {
                    k = 0;
                    for (j = lmin - 1; j < lmax; j++)
                    {
                        b = p[j * imax + i];
                        c = SP[k];
                        a += (c * b); k++;
                    }
                    RC[i] = a / xp;
                }
                else
                {
                    RC[i] = 0;
                }
            }


            //
            // Compute median profile
            //
            int[] A = new int[9];
            // S is overwritten on the first pass of every column before it is read.
            S = 0;
            for (i = xmin + 3; i < xmax - 4; i++)
            {
                // Initial pixel values
                k = 0;
                for (j = lmin - 1; j < lmax; j++) { ok[k] = 1; k++; }

                //
                // Extract profile;iteratively
                //   -Compute median profile
                //   -Optimal extraction
                //   -Reject upper outlier and iterate
                //
                for (int lIter = 0; lIter < nite; lIter++)
                {
                    // Extract
                    xp = 0;
                    k = 0;
                    for (j = lmin - 1; j < lmax; j++)
                    {

                        // The profile at each row is hmedian of the nine columns of p around i; it
                        // is clipped and normalised below.
                        A[0] = p[j * imax + i - 4];
                        A[1] = p[j * imax + i - 3];
                        A[2] = p[j * imax + i - 2];
                        A[3] = p[j * imax + i - 1];
                        A[4] = p[j * imax + i + 0];
                        A[5] = p[j * imax + i + 1];
                        A[6] = p[j * imax + i + 2];
                        A[7] = p[j * imax + i + 3];
                        A[8] = p[j * imax + i + 4];

                        profile[k] = (P.hmedian(ref A));
                        k++;
                    }

                    // Normalize
                    a = 0;
                    k = 0;
                    for (j = lmin - 1; j < lmax; j++)
                    {
                        if (profile[k] < 0) profile[k] = 0;
                        a = a + profile[k];
                        k++;
                    }
                    k = 0;
                    for (j = lmin - 1; j < lmax; j++) { profile[k] = profile[k] / a; k++; }

                    // Compute variance profile
                    if (lIter == 0)
                    {
                        k = 0;

                        // First pass: S starts as the plain sum of column i over the band, since
                        // ok is all 1 here.
                        S = 0;
                        for (j = lmin - 1; j < lmax; j++)
                        {


                            S += p[j * imax + i] * ok[k];
                            k++;
                        }
                    }
                    k = 0;
                    for (j = lmin - 1; j < lmax; j++)
                    {
                        // From the second pass on, S is the previous pass's flux, so the weights
                        // follow the current estimate. Example: profile = 0.1 and S = 5000 give
                        // 500 + 324 = 824.
                        Varp[k] = profile[k] * S + seuil;
                        k++;
                    }

                    // Compute
                    a = 0;
                    k = 0;
                    for (j = lmin - 1; j < lmax; j++) { a = a + (ok[k] * profile[k] * profile[k] / Varp[k]); k++; }
                    xp = a;
                    a = 0;
                    if (xp != 0.0 && !double.IsNaN(xp))
                    {
                        k = 0;
                        for (j = lmin - 1; j < lmax; j++)
                        {
                            b = p[j * imax + i];
                            c = (ok[k] * profile[k] * b / Varp[k]);
                            a += c;

                            k++;
                        }
                        // The flux is stored both as the column result and as S, which the
                        // variance and rejection steps use on the next pass.
                        RC[i] = S = a / xp;


                    }
                    else
                    {
                        // After a failed estimate, the next pass's variances fall back to the 324
                        // floor alone.
                        RC[i] = S = 0;
                    }
                    k = 0;
                    double chi2 = -0.0000000001;
                    int ibad = -1;       // Bad pixel index
                    for (j = lmin - 1; j < lmax; j++)
                    {
                        // The squared residual against S·P is compared with 20.2·Varp, a cut of
                        // about 4.49 standard deviations, and only the largest violating row is
                        // masked. Example: Varp = 824 gives a limit of 16644.8, about 129 in pixel
                        // units.
                        if (ok[k] == 1 && Math.Pow(p[j * imax + i] - S * profile[k], 2.0) >
                            20.2 * Varp[k])
                        {

                            if (Math.Pow(p[j * imax + i] - S * profile[k], 2.0) > chi2)
                            {
                                chi2 = Math.Pow(p[j * imax + i] - S * profile[k], 2.0);
                                ibad = k;
                            }
                        }
                        k++;
                    }
                    if (ibad != -1) ok[ibad] = 0;
                }
            }


            k = 0;
            // Writes 1-based column numbers and fluxes exactly as the other overload does.
            for (i = xmin - 1; i < xmax; i++)
            {
                profil[0, k] = i + 1;
                profil[1, k] = RC[i];
                k++;
            }


            return true;
        }

        /* L_ADD sums the image rows lmin..lmax for each column xmin..xmax
         * 
         *  p points to the image
         *  imax,jmax are its dimensions
         *  profil is the output 2-dimensional array (not type checked)
         */
        public bool l_add(int[] p, int imax, int jmax, int lmin, int lmax,
                 int xmin, int xmax, double[,] profil)
        {
            // Applies the same checks as l_opt2: rows are swapped and must span at least five rows
            // inside 1..jmax, and columns are swapped and clamped to 1..imax.
            int i, j, k;

            Processing P = new Processing();

            if (lmax < lmin) { k = lmax; lmax = lmin; lmin = k; }
            if ((lmax > jmax) || (lmin < 1) || ((lmax - lmin) < 4))
            {
                MessageBox.Show("ERREUR : problème interne dans L_ADD");
                return false;
            }
            if (xmax < xmin) { k = xmax; xmax = xmin; xmin = k; }
            if (xmax > imax) xmax = imax;
            if (xmin < 1) xmin = 1;

            // Compute profile
            double[] sumprof = new double[imax];
            int yp;
            for (i = xmin - 1; i < xmax; i++)
            {
                // The sum is accumulated in an int and only then stored as a double. For example,
                // rows holding 100, 120 and 80 give 300.
                yp = 0;
                for (j = lmin - 1; j < lmax; j++)
                {
                    yp += p[j * imax + i];
                }
                sumprof[i] = yp;
            }



            k = 0;
            // One entry per column from xmin to xmax: the 1-based column number and its row sum.
            for (i = xmin - 1; i < xmax; i++)
            {
                profil[0, k] = i + 1;
                profil[1, k] = sumprof[i];
                k++;
            }

            return true;
        }



        /// <summary>
        /// Resets header to fixed defaults: 16-bit, two 256×256 axes, scale 1, zero 0, unit
        /// binning, zero exposure and empty text fields. It is passed by ref, so the caller's own
        /// header is overwritten.
        /// </summary>
        private void Clear_Header_2D(ref FITS_2D header)
        {

            header.bitpix = 16;
            header.naxis = 2;
            header.naxis1 = 256;
            header.naxis2 = 256;
            header.bscale = 1.0;
            header.bzero = 0;
            header.bin1 = 1;
            header.bin2 = 1;
            header.date_obs = "";
            header.date_end = "";
            header.exptime = 0;
            header.objname = "";
            header.observer = "";
            header.telescop = "";
            header.swcreate = "";
            header.sitename = "";
            header.sitelong = "";
            header.sitelat = "";
            header.siteelev = "";
            header.comment1 = "";
            header.comment2 = "";

        }


        /// <summary>
        /// Marks where three control wavelengths should fall in check. predic_pos first derives the
        /// x shift dx from the reference line lambda_ref measured at thar_ref_x. Each pair
        /// lambda1/ordre1, lambda2/ordre2 and lambda3/ordre3 is then placed with compute_pos and
        /// circled on its order trace. A wavelength below 3000 stops with a message in the UI
        /// language and returns false, and circles already drawn remain. Exceptions are shown and
        /// also give false.
        /// </summary>
        public bool check_rot(ORDRE[] ordre, ESHEL param, int[] check)
        {
            try
            {

                // PREDICTION
                double dx = 0.0;
                predic_pos(param.lambda_ref, param.thar_ref_x, ref dx, param);

                // Recherche layer central
                double lambda = param.lambda1;

                // Checked before use, so a zero or unset wavelength is reported instead of being
                // passed to Math.Asin.
                if (lambda < 3000.0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Longueur d'onde de contôle " + lambda.ToString() + " incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Invalid control wavelength " + lambda.ToString(), Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }
                int ordre1 = param.ordre1;
                double pos = compute_pos(ordre1, lambda, dx, param);
                // The order number indexes ordre directly, and diameter 18 becomes radius 9 in
                // draw_circle.
                draw_circle_calib(check, param.imax, param.jmax, ordre1, pos, ordre, 18);




                // Recherche layer haut
                lambda = param.lambda2;
                if (lambda < 3000.0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Longueur d'onde de contôle " + lambda.ToString() + " incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Invalid control wavelength " + lambda.ToString(), Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }
                int ordre2 = param.ordre2;
                pos = compute_pos(ordre2, lambda, dx, param);
                draw_circle_calib(check, param.imax, param.jmax, ordre2, pos, ordre, 18);



                // Recherche layer bas
                lambda = param.lambda3;
                if (lambda < 3000.0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Longueur d'onde de contôle " + lambda.ToString() + " incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Invalid control wavelength " + lambda.ToString(), Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }
                int ordre3 = param.ordre3;
                pos = compute_pos(ordre3, lambda, dx, param);
                draw_circle_calib(check, param.imax, param.jmax, ordre3, pos, ordre, 18);



                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }

        }



        /// <summary>
        /// Finds the row of order n at column px from its trace polynomial, y = Σ poly_order[d]·(px
        /// - 1)^d for d = 0..5, so poly_order needs at least six coefficients. It then draws a
        /// circle of diameter taille there.
        /// </summary>
        private void draw_circle_calib(int[] check, int imax, int jmax, int n, double px, ORDRE[] ordre, int taille)
        {
            double ly;
            int pos;
            int maxdeg = 5;

            ly = 0;
            for (pos = 0; pos <= maxdeg; pos++)
            {
                ly = ly + (ordre[n].poly_order[pos] * Math.Pow((px - 1), pos));
            }
            // Rounds by adding 0.5 and truncating. For example, px = 412.6 gives 413, but negative
            // values truncate toward zero, so -0.7 gives 0.
            double x = (int)(px + 0.5);
            double y = (int)(ly + 0.5);
            draw_circle((int)x, (int)y, taille, check, imax, jmax);
        }

        /// <summary>
        /// Draws a circle outline of radius taille/2 (integer division, so 18 gives 9) into the
        /// row-major check image. The angle steps by 0.05 rad from 0 to 2π, about 126 samples. Each
        /// point is truncated to int, points outside imax×jmax are skipped, and pixels hit are set
        /// to 25000.
        /// </summary>
        private void draw_circle(int px, int py, int taille, int[] check, int imax, int jmax)
        {
            double angle;
            int r = taille / 2;
            /*
             *  X = px + r * cos(a)
             *  Y = py + r * sin(a)
             *  a [0 .. 2PI]
             */
            int x;
            int y;
            int pos;
            for (angle = 0; angle <= 2.0 * Math.PI; angle += 0.05)
            {
                x = (int)(px + r * Math.Cos(angle));
                y = (int)(py + r * Math.Sin(angle));
                if (x < 0 || x >= imax || y < 0 || y >= jmax) continue;
                pos = x + y * imax;
                check[pos] = 25000;
            }

        }


        /// <summary>
        /// Uses the same trace lookup and rounding as draw_circle_calib, but marks a square through
        /// draw_box, with mode passed through.
        /// </summary>
        private void draw_rect_calib(int[] check, int imax, int jmax, int n, double px, ORDRE[] ordre, int taille, int mode)
        {
            double ly;
            int pos;
            int maxdeg = 5;

            ly = 0;
            for (pos = 0; pos <= maxdeg; pos++)
            {
                ly = ly + (ordre[n].poly_order[pos] * Math.Pow((px - 1), pos));
            }
            double x = (int)(px + 0.5);
            double y = (int)(ly + 0.5);
            draw_box((int)x, (int)y, taille, mode, check, imax, jmax);
        }


        /// <summary>
        /// Draws the outline of a square centred on (px, py) with value 32000, with edges at rows
        /// py±h and columns px±h where h = taille/2; taille = 10 gives a side of 11 pixels. Mode 0
        /// sets every pixel along each edge, and any other mode sets every second pixel from -h,
        /// giving a dashed outline. Each pixel is bounds-checked on its own, so a box partly off
        /// the image is clipped rather than skipped.
        /// </summary>
        private void draw_box(int px, int py, int taille, int mode, int[] check, int imax, int jmax)
        {


            int x, y, i, j;

            // mode 0 : ligne normale
            // mode 1 : ligne discontinue

            if (mode == 0)
            {
                y = taille / 2;
                for (i = -y; i <= y; i++)
                {
                    if ((px + i) < 0 || (px + i) >= imax || (py + y) < 0 || (py + y) >= jmax) continue;
                    x = (px + i) + (py + y) * imax;
                    check[x] = 32000;
                }
                for (i = -y; i <= y; i++)
                {
                    if ((px + i) < 0 || (px + i) >= imax || (py - y) < 0 || (py - y) >= jmax) continue;
                    x = (px + i) + (py - y) * imax;
                    check[x] = 32000;
                }

                for (i = -y; i <= y; i++)
                {
                    if ((px - y) < 0 || (px - y) >= imax || (py + i) < 0 || (py + i) >= jmax) continue;
                    x = (px - y) + (py + i) * imax;
                    check[x] = 32000;
                }
                for (i = -y; i <= y; i++)
                {
                    if ((px + y) < 0 || (px + y) >= imax || (py + i) < 0 || (py + i) >= jmax) continue;
                    x = (px + y) + (py + i) * imax;
                    check[x] = 32000;
                }
            }
            else
            {
                y = taille / 2;
                for (i = -y; i <= y; i += 2)
                {
                    if ((px + i) < 0 || (px + i) >= imax || (py + y) < 0 || (py + y) >= jmax) continue;
                    x = (px + i) + (py + y) * imax;
                    check[x] = 32000;
                }
                for (i = -y; i <= y; i += 2)
                {
                    if ((px + i) < 0 || (px + i) >= imax || (py - y) < 0 || (py - y) >= jmax) continue;
                    x = (px + i) + (py - y) * imax;
                    check[x] = 32000;
                }

                for (i = -y; i <= y; i += 2)
                {
                    if ((px - y) < 0 || (px - y) >= imax || (py + i) < 0 || (py + i) >= jmax) continue;
                    x = (px - y) + (py + i) * imax;
                    check[x] = 32000;
                }
                for (i = -y; i <= y; i += 2)
                {
                    if ((px + y) < 0 || (px + y) >= imax || (py + i) < 0 || (py + i) >= jmax) continue;
                    x = (px + y) + (py + i) * imax;
                    check[x] = 32000;
                }
            }
        }

        /// <summary>
        /// Fits a Gaussian to buf over [pos - wide/2, pos + wide/2) and returns the centre in buf
        /// coordinates and the FWHM. If the window leaves buf, it returns false and leaves pos_x
        /// and fwhm unchanged. Data holds 512 samples, so 2·(wide/2) must not exceed 512.
        /// </summary>
        private bool spec_gauss(int pos, int wide, double[] buf, ref double pos_x, ref double fwhm)
        {
            double[] Data, dataFit;
            double chisqr = 0;
            Data = new double[512];
            dataFit = new double[4];

            int i, k;
            int idem = wide / 2;

            // An odd wide loses one sample: wide = 11 gives idem = 5 and a 10-sample window.
            k = 0;
            for (i = pos - idem; i < pos + idem; i++)
            {
                if (i < 0 || i > buf.Length - 1) return false;
                Data[k] = buf[i];
                k++;
            }

            // Init A _xc y0 w
            double max_value = -32000;
            double max_index = 0;

            for (i = 0; i < k; i++)
            {
                if (Data[i] > max_value)
                {
                    max_value = Data[i];
                    max_index = i;
                }
            }

            // Starting values for MipsParaFit are: [0] peak above the offset, [1] peak index
            // within the window, [2] width term starting at 3, and [3] offset.
            dataFit[0] = max_value;
            dataFit[1] = max_index;
            dataFit[2] = 3;
            // Offset = moyenne des deux pixels background = (x[0]+x[n]) / 2
            dataFit[3] = (Data[0] + Data[k - 1]) / 2;
            // Must follow the offset line. For example, a peak of 900 with end samples 100 and 120
            // gives offset 110 and amplitude 790.
            dataFit[0] = dataFit[0] - dataFit[3]; // Remove offset

            MathUtil mu = new MathUtil();
            mu.MipsParaFit(k, Data, dataFit, ref chisqr);

            // After the fit, sqrt(dataFit[2]/2) is treated as sigma and multiplied by 2.3548
            // (2·sqrt(2·ln 2)) to get the FWHM. For example, dataFit[2] = 8 gives sigma 2 and FWHM
            // ≈ 4.71.
            double w = Math.Sqrt(dataFit[2] / 2.0);
            fwhm = 2.3548 * w;
            // The window start is added back to put the centre in buf coordinates. For example,
            // pos = 100 and wide = 10 start the window at 95, so a fitted centre of 4.3 gives
            // 99.3.
            pos_x = dataFit[1] + (pos - idem); // Ajout début frame
            return true;
        }

        /// <summary>
        /// Returns in posx the index of the largest sample in [pos - wide/2, pos + wide/2), moving
        /// the window to stay inside buf when it runs off either end. posx keeps its incoming value
        /// when no sample exceeds -1e-10.
        /// </summary>
        private void line_pos_approx(int pos, int wide, double[] buf, ref int posx)
        {

            int i;
            int l1, l2;
            int idem = wide / 2;
            l1 = pos - idem;
            l2 = pos + idem;
            // Near the start the window is shifted rather than cut. For example, pos = 2 and wide
            // = 10 give l1 = 0 and l2 = 10.
            if (l1 < 0)
            {
                l1 = 0;
                l2 = l1 + wide;
            }
            // Near the end, l2 is pinned to buf.Length - 1 and l1 is set wide samples before it;
            // the scan stops before l2.
            if (l2 > buf.Length - 1)
            {
                l2 = buf.Length - 1;
                l1 = l2 - wide;
            }



            // RECHERCHE MAXIMUM
            double max = -0.0000000001;
            for (i = l1; i < l2; i++)
            {
                if (buf[i] > max)
                {
                    max = buf[i];
                    posx = i;
                }
            }
        }


        //
        // Convertir la position x d'un pixel en longueur d'onde
        //
        // Pour les optiques comportant un angle alpha et gamma
        public double compute_px2lambda(double px, double k, ESHEL param)
        {
            // Grating relation from pixel to wavelength. The pixel's offset from the centre
            // (imax/2 plus delta_pos_x), times pixel/focale, gives an angle that is added to
            // alpha. Then λ = 1e7·cos γ·(sin α + sin x1)/(k·m). Angles in param are in degrees and
            // are converted to radians here.
            double gamma = param.gamma * Math.PI / 180;
            double alpha = param.alpha * Math.PI / 180;
            double x1, x;

            double milieu_x = (double)param.imax / 2;
            double d = (double)param.delta_pos_x;
            x = px - milieu_x - d;

            x1 = (x * param.pixel / param.focale) + alpha;
            return (1.0e7 * Math.Cos(gamma) * (Math.Sin(alpha) + Math.Sin(x1))) / k / param.m;

        }
        /// <summary>
        /// Inverse of compute_px2lambda. It solves sin(θ + α) = k·m·λ/(1e7·cos γ) - sin α for θ and
        /// maps θ to a column as focale·θ/pixel + imax/2 + dx, with dx in place of delta_pos_x.
        /// When the asin argument falls outside [-1, 1], Math.Asin gives NaN and so does the
        /// position.
        /// </summary>
        private double compute_pos(double k, double lam, double dx, ESHEL param)
        {

            //
            // k=ordre,lam=lambda,dx=erreur sur position du HeNe (devrait etre en callib)
            //
            double gamma = param.gamma * Math.PI / 180;
            double alpha = param.alpha * Math.PI / 180;
            double x1;

            x1 = Math.Asin((k * param.m * lam / 1.0e7 - Math.Cos(gamma) * Math.Sin(alpha)) / Math.Cos(gamma)) - alpha;
            double milieu_x = (double)param.imax / 2;
            return ((param.focale * x1 / param.pixel) + milieu_x + dx);


        }
        /// <summary>
        /// Predicts the column of lambda in order ordre_ref with no shift and returns dx = measured
        /// minus predicted. For example, predicted 1020.4 and measured 1023.0 give dx = 2.6.
        /// compute_pos(ordre_ref, lambda, dx) then returns x_mesure, and the same dx shifts every
        /// other order's positions.
        /// </summary>
        private void predic_pos(double lambda, double x_mesure, ref double dx, ESHEL param)
        {

            //
            // retourne le decalage de position mesuré
            //
            double k, posit;
            double gamma = param.gamma * Math.PI / 180;
            double alpha = param.alpha * Math.PI / 180;
            double x1;

            k = param.ordre_ref;
            x1 = Math.Asin((k * param.m * lambda / 1.0e7 - Math.Cos(gamma) * Math.Sin(alpha)) / Math.Cos(gamma)) - alpha;
            double milieu_x = (double)param.imax / 2;
            posit = (param.focale * x1 / param.pixel) + milieu_x;
            dx = x_mesure - posit;

        }





        /// <summary>
        /// Writes check to path + name + Global.FITS as a 32-bit FITS image of param.imax ×
        /// param.jmax. IMAGE is a struct local, so every field is assigned before it is passed on.
        /// CopyTo throws when check is longer than imax·jmax, and nothing is caught here. Returns
        /// the result of writeFits32.
        /// </summary>
        public bool save_check(string path, string name, int[] check, ESHEL param, FITS_2D header)
        {
            IMAGE spectre;
            spectre.pic = null;
            spectre.date = null;

            spectre.imax = param.imax;
            spectre.jmax = param.jmax;
            spectre.jd = 0;
            spectre.exposure = 0;
            spectre.sh = param.sh;
            spectre.sb = param.sb;
            spectre.pic = new int[spectre.imax * spectre.jmax];

            FileIO Fits = new FileIO();
            string file = path + name + Global.FITS;

            check.CopyTo(spectre.pic, 0);


            if (!Fits.writeFits32(file, spectre, header))
            {
                return false;
            }


            return true;
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        // Extrait l'ensemble des ordres (toutes le longueurs d'ondes) 
        // Flag=2 indique que l'ordre doit etre lu
        //
        private bool extract_all_order(string path, string nom_spectre, string nom_out, ORDRE[] ordre, ESHEL param,
                           ref  FITS_2D header, int mode_interpol, TextBox txtOut)
        {
            // Loads path + nom_spectre + Global.FITS. For each order from min_order to max_order
            // whose flag is 2, it calls extract_order, then writes the rectified image
            // nom_out_<order>, optionally nom_out2_<order>, and the text profile
            // nom_out_<order>.dat. Progress goes to txtOut. A failed step or exception returns
            // false, and files already written stay in place.
            try
            {

                IMAGE spectre;
                spectre.pic = null;
                spectre.date = null;
                spectre.imax = 0;
                spectre.jmax = 0;
                spectre.jd = 0;
                spectre.exposure = 0;
                spectre.sh = param.sh;
                spectre.sb = param.sb;

                FileIO Fits = new FileIO();
                string file = path + nom_spectre + Global.FITS;

                // LoadImage fills header, which is then reused unchanged for every file written
                // below.
                if (!Fits.LoadImage(file, ref spectre, ref header)) return false;

                // Extraction works on a copy, so spectre.pic can serve as the write buffer for
                // output images.
                int[] raw_spectre = new int[spectre.pic.Length];
                spectre.pic.CopyTo(raw_spectre, 0);

                int imax = spectre.imax;
                int jmax = spectre.jmax;



                // Filtering happens here only when sum_before is false; raw_spectre goes to the
                // filter and then to every order's extraction.
                if (param.median_filter && param.sum_before == false)
                {
                    Processing Proc = new Processing();

                    if (Global.LANGUE == "FR")
                        txtOut.Text = (txtOut.Text + "Filtrage médian (" + param.median_filter_kernel_size.ToString() + ")..." + System.Environment.NewLine);
                    else
                        txtOut.Text = (txtOut.Text + "Median filtering (" + param.median_filter_kernel_size.ToString() + ")..." + System.Environment.NewLine);

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    // DoEvents lets the text box repaint while the long loop runs.
                    System.Windows.Forms.Application.DoEvents();

                    if (!Proc.median_filter(raw_spectre, imax, jmax, param.median_filter_kernel_size)) return false;
                }


                int image_width = spectre.imax;


                int y_size = param.crop_y;
                // Rectified images are image_width × crop_y pixels; X_offset is zeroed before each
                // order.
                int[] X_offset = new int[image_width * y_size];
                int[] X_offset2 = new int[image_width * y_size];


                for (int lOrdre = param.min_order; lOrdre <= param.max_order; lOrdre++)
                {
                    // RAZ image
                    for (int i = 0; i < X_offset.Length; i++) X_offset[i] = 0;

                    if (ordre[lOrdre].flag == 2)
                    {
                        // Arret interface
                        Application.DoEvents();
                        // StopPgm is polled once per flagged order, after DoEvents has processed
                        // pending UI events such as a stop click.
                        if (Form1.StopPgm == true)
                        {
                            if (Global.LANGUE == "FR")
                                txtOut.Text = (txtOut.Text + "Arrêt utilisateur.\r\n");
                            else
                                txtOut.Text = (txtOut.Text + "User stop.\r\n");

                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                            return false;
                        }


                        // profil gets one column for each x from the order's min_x to max_x,
                        // inclusive.
                        double[,] profil = new double[2, ordre[lOrdre].max_x - ordre[lOrdre].min_x + 1];

                        if (!extract_order(raw_spectre, imax, jmax, lOrdre, ordre, param, X_offset, X_offset2,
                            image_width, y_size, profil, mode_interpol, txtOut)) return false;




                        // Save file
                        file = path + nom_out + "_" + lOrdre.ToString() + Global.FITS;
                        // spectre.pic keeps the loaded image's length, so image_width·crop_y must
                        // not exceed it. imax and jmax are set to the rectified size before
                        // writing.
                        X_offset.CopyTo(spectre.pic, 0);
                        spectre.imax = image_width;
                        spectre.jmax = y_size;
                        if (!Fits.writeFits32(file, spectre, header)) return false;

                        if (Global.LANGUE == "FR")
                            txtOut.Text = (txtOut.Text + "Sauvegarde de l'image rectifiée 2D : " + file + System.Environment.NewLine);
                        else
                            txtOut.Text = (txtOut.Text + "Save rectified 2D image   : " + file + System.Environment.NewLine);

                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        System.Windows.Forms.Application.DoEvents();

                        if (param.test3)
                        {
                            // With test3 set, the second buffer is also saved under nom_out + "2_"
                            // + order.
                            file = path + nom_out + "2_" + lOrdre.ToString() + Global.FITS;
                            X_offset2.CopyTo(spectre.pic, 0);
                            spectre.imax = image_width;
                            spectre.jmax = y_size;
                            if (!Fits.writeFits32(file, spectre, header)) return false;

                            if (Global.LANGUE == "FR")
                                txtOut.Text = (txtOut.Text + "Sauvegarde de l'image rectifiée 2D : " + file + System.Environment.NewLine);
                            else
                                txtOut.Text = (txtOut.Text + "Save rectified 2D image   : " + file + System.Environment.NewLine);

                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            System.Windows.Forms.Application.DoEvents();
                        }


                        // Save profil
                        string strProfil;
                        file = path + nom_out + "_" + lOrdre.ToString() + ".dat";

                        StreamWriter writer = new StreamWriter(file);
                        // bordure samples are dropped at each end, since profil.Length / 2 is the
                        // column count. For example, 1000 columns and bordure 20 write entries
                        // 20..979: 960 lines of "x flux" with up to eight decimals, formatted in
                        // the current culture.
                        int idem = param.bordure;

                        for (int i = idem; i < profil.Length / 2 - idem; i++)
                        {
                            strProfil = profil[0, i].ToString() + " " + profil[1, i].ToString("0.########");
                            writer.WriteLine(strProfil);
                        }
                        writer.Flush();
                        writer.Close();

                        if (Global.LANGUE == "FR")
                            txtOut.Text = (txtOut.Text + "Sauvegarde du profil non calibré   : " + file + System.Environment.NewLine);
                        else
                            txtOut.Text = (txtOut.Text + "Save uncalibrated profile : " + file + System.Environment.NewLine);

                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        System.Windows.Forms.Application.DoEvents();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception in loading, filtering, extraction or writing ends here with a
                // message and false.
                MessageBox.Show("Erreur : " + ex);
                return false;
            }

        }







    } // end class
} // end dalsavan
