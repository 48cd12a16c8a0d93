/*
 * Numeric helpers that keep no state: every result goes back through ref parameters,
 * caller-supplied arrays that are overwritten in place, or return values. Polynomial least squares
 * is done either with ALGLIB or by building weighted normal equations and solving them with
 * linCholeskyDecomp. For image surfaces, fmodele builds a design matrix from x/y powers,
 * GeneralLeastSquare solves it, and SyntheImage evaluates the same term order over a pixel grid.
 * spline fills b, c, d arrays that seval then reads. The remaining methods are closed-form cubic
 * roots and local interpolators over two to four samples.
 */
using System;
using System.Windows.Forms;


namespace dalsavan
{
    /// <summary>
    /// Holds no fields, so any instance gives the same results and calls do not affect one another.
    /// </summary>
    class MathLib
    {
        private double max_value(double a, double b)
        {
            if (a > b)
                return a;
            else
                return b;

        }
        private double min_value(double a, double b)
        {
            if (a < b)
                return a;
            else
                return b;
        }
        /// <summary>
        /// Returns the magnitude of x1 with the sign of x2, where a zero x2 counts as positive;
        /// rootCubic uses it to take real cube roots of negative numbers.
        /// </summary>
        private double sign(double x1, double x2)
        {
            if (x2 >= 0.0)
            {
                if (x1 >= 0)
                    return (x1);
                else
                    return (-x1);
            }
            else
            {
                if (x1 >= 0)
                    return (-x1);
                else
                    return x1;
            }
        }

        /// <summary>
        /// Fits a degree-"degree" polynomial to all x.Length points with ALGLIB, then converts the
        /// barycentric result into power-basis coefficients in a.
        /// </summary>
        public bool fitPoly_alglib(int numpts, int degree, double[] x, double[] y,ref double[] a,ref double  rms) 
        {
            alglib.barycentricinterpolant p;
            alglib.polynomialfitreport rep;

            
           
            int info = 0;
            int n = x.Length;
            int m = degree + 1;
           
            p = new alglib.barycentricinterpolant();
            rep = new alglib.polynomialfitreport();

            // Fills the interpolant and report through their innerobj handles; m = degree + 1 is
            // the number of basis functions.
            alglib.lsfit.polynomialfit(x, y, n, m, ref info, p.innerobj, rep.innerobj);

            a = new double[0];
            
            // Centre of the first and last x; with x = {0..10} it is 5.
            double befor = (x[0] + x[n - 1]) / 2;
            
  
            // With offset befor and scale 1, a[k] multiplies (x - befor)^k, not x^k, so callers
            // must subtract the same centre before evaluating.
            alglib.polynomialbar2pow(p, befor, 1, out a);


            // Receives the report's maximum error, not a root-mean-square value.
            rms = rep.maxerror;
            
           
            return true;
         
        }

        /// <summary>
        /// Same ALGLIB fit as fitPoly_alglib, but leaves the result in the caller's interpolant p,
        /// which must already be constructed because only its innerobj is written.
        /// </summary>
        public bool interpolPoly_alglib(int numpts, int degree, double[] x, double[] y, alglib.barycentricinterpolant p,ref double rms)
        {
            
            alglib.polynomialfitreport rep;

            
            int info = 0;
            int n = x.Length;
            int m = degree + 1;

            
            rep = new alglib.polynomialfitreport();

            alglib.lsfit.polynomialfit(x, y, n, m, ref info, p.innerobj, rep.innerobj);

           
            rms = rep.maxerror;


            return true;

        }
        /// <summary>
        /// Solves a·x³ + b·x² + c·x + d = 0 by Cardano or the trigonometric form; roots needs at
        /// least 5 slots, laid out as a real root in [0] then two (real, imaginary) pairs in
        /// [1],[2] and [3],[4]; a must be nonzero or the normalised coefficients become infinite or
        /// NaN.
        /// </summary>
        public void rootCubic(double a, double b, double c, double d, ref double[] roots)
        {
            double it = 1.0/3.0;
            double sqr = 0.5 * Math.Sqrt(3);

            // Normalises to the monic cubic x³ + a1·x² + a2·x + a3.
            double a1 = b/a;
            double a2 = c/a;
            double a3 = d/a;

            double q = (3.0 * a2 - a1 * a1) / 9.0;
            double r = (a1 * a2 / 6.0) - (a3 / 2.0) - (a1 * a1 * a1 / 27.0);

            // Discriminant sign picks the branch: non-negative gives one real root plus a
            // conjugate pair (or repeated reals when it is zero), negative gives three distinct
            // real roots.
            double qr = q * q * q + r * r;

            if (qr >= 0)
            {
                double rt = Math.Sqrt(qr);

                double S = r + rt;
                double T = r - rt;

                // Real cube roots of S and T keeping their signs, which Math.Pow alone would
                // return as NaN for negative input.
                double SS = sign(Math.Pow(Math.Abs(S), it), S);
                double TT = sign(Math.Pow(Math.Abs(T), it), T);

                double sp_sm = it * a1;
                roots[0] = SS + TT - sp_sm;
                roots[1] = -0.5 * (SS + TT) - sp_sm;
                // Imaginary part of the complex pair; [3] and [4] then store its conjugate.
                roots[2] = (SS - TT) * sqr;

                roots[3] = roots[1];
                roots[4] =  -1.0* roots[2];
            }
            else
            {
                double thet;
                // q is negative on this branch, so q now holds sqrt(-q) and thet becomes r /
                // sqrt(-q)³.
                q = Math.Sqrt(Math.Abs(q));

                if (q == 0)
                    thet = 0;
                else
                    thet = r / (q * q * q);

                // Clamping keeps Acos defined when rounding pushes the ratio just outside [-1, 1].
                thet = Math.Acos(min_value(1.0, max_value(-1.0, thet))) * it;

                double cs = Math.Cos(thet);
                double si = Math.Sin(thet);

                // For x³ - 6x² + 11x - 6: q = -1/3, r = 0, so thet = π/6 and scaling by
                // 2·sqrt(1/3) then shifting by +2 gives roots 3, 1, 2 in slots 0, 1, 3.
                roots[0] = cs;
                roots[1] = -0.5 * cs - sqr * si;
                roots[2] = 0;

                roots[3] = -0.5 * cs + sqr * si;
                roots[4] = 0;
                // Slots 2 and 4 are the imaginary parts and stay zero; the three real slots are
                // scaled and shifted back from the depressed cubic.
                for (int k = 0; k < 5; ++k)
                {
                    if (k == 2 || k == 4)
                        roots[k] = 0;
                    else
                    {
                        roots[k] *= 2.0 * q;
                        roots[k] -= it * a1;
                    }
                }
            }

        }

        private double intPower(double x, int const_val)
        {
            return Math.Pow(x, Convert.ToDouble(const_val));
        }

        /// <summary>
        /// Factors the symmetric matrix as Rᵀ·R, with R written over the upper triangle of a (the
        /// lower triangle is never read), then solves for b in place. Returns 0 on success, 1 when
        /// order exceeds dim, or the 1-based column whose pivot is not positive.
        /// </summary>
        public int linCholeskyDecomp(int dim, int order, double[,] a, double[] b)
        {
            double V;
            int i, j, h;
            if (order > dim)

                return (1);

            // Column h: each above-diagonal entry becomes (a[i,h] - Σ R[j,i]·R[j,h]) / R[i,i], and
            // the diagonal becomes the square root of what remains.
            for (h = 0; h < order; h++)
            {

                int jm1 = h - 1;

                double dotsum = 0.0;

                for (i = 0; i <= jm1; i++)
                {

                    double subsum = 0.0;

                    for (j = 0; j <= i - 1; j++)

                        subsum += a[j, i] * a[j, h];

                    V = a[i, h] - subsum;

                    V /= a[i, i];

                    a[i, h] = V;

                    dotsum += V * V;

                }

                dotsum = a[h, h] - dotsum;

                // A zero or negative remainder means the matrix is not positive definite; a is
                // left partly factored and b untouched.
                if (dotsum <= 0.0)
                {

                    return (h + 1);

                }
                else

                    a[h, h] = Math.Sqrt(dotsum);

            }

            // Forward substitution solves Rᵀ·z = b, storing z in b.
            for (i = 0; i < order; i++)
            {

                double subsum = 0.0;

                for (j = 0; j <= i - 1; j++)

                    subsum += a[j, i] * b[j];

                V = subsum;

                b[i] = (b[i] - V) / a[i, i];

            }
            // Back substitution solves R·x = z column by column, pushing each solved value into
            // the earlier rows. Example: a = [[4,2],[2,5]], b = {8,9} gives R = [[2,1],[0,2]], z =
            // {4, 2.5}, x = {1.375, 1.25}.
            for (i = 0; i < order; i++)
            {

                int ip1 = order - i - 1;

                b[ip1] /= a[ip1, ip1];

                V = -1.0 * b[ip1];

                for (j = 0; j <= ip1 - 1; j++)

                    b[j] += V * a[j, ip1];

            }
            return (0);
        }


        /// <summary>
        /// Weighted least-squares polynomial fit. coeffs (length at least degree + 1) receives
        /// ascending-power coefficients, and rms the unweighted residual spread. Returns false when
        /// the normal matrix is not positive definite.
        /// </summary>
        public bool fitPoly(int numpts, int degree, double[] x, double[] y, double[] wt, double[] coeffs, ref double rms)
        {
            int i, j, k;

            int m = degree + 1;

            double pw, pxj, pxk;

            double[,] h = new double[m, m];

            // Only the upper triangle is cleared and filled, since that is all linCholeskyDecomp
            // reads.
            for (i = 0; i <= degree; i++)
            {
                for (j = i; j <= degree; j++)
                    h[i, j] = 0.0;

                coeffs[i] = 0.0;
            }

            for (i = 0; i < numpts; i++)
            {
                for (j = 0; j <= degree; j++)
                {
                    // intPower(x, 0) is 1 even for x = 0, because Math.Pow(0, 0) is 1, so the
                    // constant term is counted for every point.
                    pxj = intPower(x[i], j);

                    for (k = j; k <= degree; k++)
                    {
                        pxk = intPower(x[i], k);
                        h[j, k] = h[j, k] + (pxj * pxk * wt[i]);

                    }
                    coeffs[j] = coeffs[j] + (y[i] * pxj * wt[i]);
                }
            }


            // Solves the normal equations in place: coeffs holds the right-hand side going in and
            // the coefficients coming out.
            if (linCholeskyDecomp(m, m, h, coeffs) != 0)
                return false;


            rms = 0.0;

            for (i = 0; i < numpts; i++)
            {
                pw = coeffs[0];

                for (j = 1; j <= degree; j++)
                {

                    pw += coeffs[j] * intPower(x[i], j);

                }
                double w = pw - y[i];

                rms += (w * w);
            }

            // Divides by the degrees of freedom when there are more points than coefficients: 5
            // points with degree 1 divide by 3, while 2 points divide by 2.
            if (numpts <= m)
            {
                rms = Math.Sqrt(rms / (double)numpts);
            }
            else
            {
                rms = Math.Sqrt(rms / (double)(numpts - m));
            }

            return true;
        }

        /// <summary>
        /// Weighted least squares for any basis: fmatrice row i holds the m basis values at point
        /// i. Builds the upper triangle of the normal matrix, solves into coeffs, and returns false
        /// when the factorisation fails. Computes no residual.
        /// </summary>
        public bool GeneralLeastSquare(double[] y, double[] wt, double[,] fmatrice, int numpts, int m, double[] coeffs)
        {
            double[,] h = new double[m, m];


            for (int i = 0; i < m; i++)
            {
                for (int j = i; j < m; j++)
                    h[i, j] = 0.0;

                coeffs[i] = 0.0;
            }


            for (int i = 0; i < numpts; i++)
            {
                for (int j = 0; j < m; j++)
                {
                    double v = fmatrice[i, j];

                    for (int k = j; k < m; k++)
                    {

                        double w = fmatrice[i, k];
                        h[j, k] = h[j, k] + (v * w * wt[i]);

                    }
                    coeffs[j] = coeffs[j] + (y[i] * v * wt[i]);
                }
            }


            if (linCholeskyDecomp(m, m, h, coeffs) != 0)
                return false;




            return true;
        }



        /// <summary>
        /// Fills the design matrix and target vector for the surface model. For odd m in 3..13, the
        /// columns are 1, x, y, x², y², and so on up to power (m-1)/2, with no cross terms.
        /// fmatrice must have at least px.Length rows and m columns. Any other m leaves both
        /// outputs untouched.
        /// </summary>
        public void fmodele(int m, double[] px, double[] py, double[] signal, double[,] fmatrice, double[] y)
        {
            int i;

            int numpts = px.Length;
            if (m == 3)
            {

                for (i = 0; i < numpts; i++)
                {

                    fmatrice[i, 0] = 1.0;
                    fmatrice[i, 1] = px[i];
                    fmatrice[i, 2] = py[i];
                    y[i] = signal[i];
                }


            }

            else if (m == 5)
            {

                for (i = 0; i < numpts; i++)
                {

                    fmatrice[i, 0] = 1.0;
                    fmatrice[i, 1] = px[i];
                    fmatrice[i, 2] = py[i];
                    fmatrice[i, 3] = (px[i] * px[i]);
                    fmatrice[i, 4] = (py[i] * py[i]);
                    y[i] = signal[i];
                }

            }
            else if (m == 7)
            {

                for (i = 0; i < numpts; i++)
                {

                    fmatrice[i, 0] = 1.0;
                    fmatrice[i, 1] = px[i];
                    fmatrice[i, 2] = py[i];
                    fmatrice[i, 3] = (px[i] * px[i]);
                    fmatrice[i, 4] = (py[i] * py[i]);
                    fmatrice[i, 5] = (px[i] * px[i] * px[i]);
                    fmatrice[i, 6] = (py[i] * py[i] * py[i]);
                    y[i] = signal[i];
                }

            }

            else if (m == 9)
            {

                for (i = 0; i < numpts; i++)
                {

                    fmatrice[i, 0] = 1.0;
                    fmatrice[i, 1] = px[i];
                    fmatrice[i, 2] = py[i];
                    fmatrice[i, 3] = (px[i] * px[i]);
                    fmatrice[i, 4] = (py[i] * py[i]);
                    fmatrice[i, 5] = (px[i] * px[i] * px[i]);
                    fmatrice[i, 6] = (py[i] * py[i] * py[i]);
                    fmatrice[i, 7] = (px[i] * px[i] * px[i] * px[i]);
                    fmatrice[i, 8] = (py[i] * py[i] * py[i] * py[i]);

                    y[i] = signal[i];
                }

            }

            else if (m == 11)
            {

                for (i = 0; i < numpts; i++)
                {

                    fmatrice[i, 0] = 1.0;
                    fmatrice[i, 1] = px[i];
                    fmatrice[i, 2] = py[i];
                    fmatrice[i, 3] = (px[i] * px[i]);
                    fmatrice[i, 4] = (py[i] * py[i]);
                    fmatrice[i, 5] = (px[i] * px[i] * px[i]);
                    fmatrice[i, 6] = (py[i] * py[i] * py[i]);
                    fmatrice[i, 7] = (px[i] * px[i] * px[i] * px[i]);
                    fmatrice[i, 8] = (py[i] * py[i] * py[i] * py[i]);
                    fmatrice[i, 9] = (px[i] * px[i] * px[i] * px[i] * px[i]);
                    fmatrice[i, 10] = (py[i] * py[i] * py[i] * py[i] * py[i]);
                    y[i] = signal[i];
                }

            }

            else if (m == 13)
            {

                for (i = 0; i < numpts; i++)
                {

                    fmatrice[i, 0] = 1.0;
                    fmatrice[i, 1] = px[i];
                    fmatrice[i, 2] = py[i];
                    fmatrice[i, 3] = (px[i] * px[i]);
                    fmatrice[i, 4] = (py[i] * py[i]);
                    fmatrice[i, 5] = (px[i] * px[i] * px[i]);
                    fmatrice[i, 6] = (py[i] * py[i] * py[i]);
                    fmatrice[i, 7] = (px[i] * px[i] * px[i] * px[i]);
                    fmatrice[i, 8] = (py[i] * py[i] * py[i] * py[i]);
                    fmatrice[i, 9] = (px[i] * px[i] * px[i] * px[i] * px[i]);
                    fmatrice[i, 10] = (py[i] * py[i] * py[i] * py[i] * py[i]);
                    fmatrice[i, 11] = (px[i] * px[i] * px[i] * px[i] * px[i] * px[i]);
                    fmatrice[i, 12] = (py[i] * py[i] * py[i] * py[i] * py[i] * py[i]);

                    y[i] = signal[i];
                }

            }
        }

        /// <summary>
        /// Writes the fitted surface into buffer.pic, row-major with stride imax, using the same
        /// term order as fmodele. Coordinates are x = column index and y = row index, so the
        /// coefficients only reproduce the fit when px/py were given in those pixel units.
        /// </summary>
        public void SyntheImage(int m, IMAGE buffer, double[] c)
        {
            int Nx = buffer.imax;
            int Ny = buffer.jmax;



            if (m == 3)
            {
                for (int j = 0; j < Ny; j++)
                {
                    double y = (double)(j);
                    for (int i = 0; i < Nx; i++)
                    {
                        double x = (double)(i);
                        double v = c[0] + c[1] * x + c[2] * y;
                        // The cast truncates toward zero, so 12.9 becomes 12 and -0.7 becomes 0.
                        int pix = (int)v;

                        buffer.pic[i + j * Nx] = pix;
                    }
                }
            }
            else if (m == 5)
            {
                for (int j = 0; j < Ny; j++)
                {
                    double y = (double)(j);
                    for (int i = 0; i < Nx; i++)
                    {
                        double x = (double)(i);

                        double v = c[0] + c[1] * x + c[2] * y + c[3] * x * x + c[4] * y * y;
                        int pix = (int)v;

                        buffer.pic[i + j * Nx] = pix;
                    }
                }
            }
            else if (m == 7)
            {
                for (int j = 0; j < Ny; j++)
                {
                    double y = (double)(j);
                    for (int i = 0; i < Nx; i++)
                    {
                        double x = (double)(i);

                        double v = c[0] + c[1] * x + c[2] * y + c[3] * x * x + c[4] * y * y + c[5] * x * x * x + c[6] * y * y * y;
                        int pix = (int)v;

                        buffer.pic[i + j * Nx] = pix;
                    }
                }
            }


            if (m == 9)
            {
                for (int j = 0; j < Ny; j++)
                {
                    double y = (double)(j);
                    for (int i = 0; i < Nx; i++)
                    {
                        double x = (double)(i);

                        double v = c[0] + c[1] * x + c[2] * y + c[3] * x * x + c[4] * y * y + c[5] * x * x * x + c[6] * y * y * y + c[7] * x * x * x * x + c[8] * y * y * y * y;
                        int pix = (int)v;

                        buffer.pic[i + j * Nx] = pix;
                    }
                }
            }

            // Reached for any m, but only runs for 11; m values outside 3..13 odd leave the buffer
            // unchanged.
            if (m == 11)
            {
                for (int j = 0; j < Ny; j++)
                {
                    double y = (double)(j);
                    for (int i = 0; i < Nx; i++)
                    {
                        double x = (double)(i);

                        double v = c[0] + c[1] * x + c[2] * y + c[3] * x * x + c[4] * y * y + c[5] * x * x * x + c[6] * y * y * y + c[7] * x * x * x * x + c[8] * y * y * y * y + c[9] * x * x * x * x * x + c[10] * y * y * y * y * y;
                        int pix = (int)v;

                        buffer.pic[i + j * Nx] = pix;
                    }
                }
            }

            if (m == 13)
            {
                for (int j = 0; j < Ny; j++)
                {
                    double y = (double)(j);
                    for (int i = 0; i < Nx; i++)
                    {
                        double x = (double)(i);

                        double v = c[0] + c[1] * x + c[2] * y + c[3] * x * x + c[4] * y * y + c[5] * x * x * x + c[6] * y * y * y + c[7] * x * x * x * x + c[8] * y * y * y * y + c[9] * x * x * x * x * x + c[10] * y * y * y * y * y + c[11] * x * x * x * x * x * x + c[12] * y * y * y * y * y * y;
                        int pix = (int)v;

                        buffer.pic[i + j * Nx] = pix;
                    }
                }
            }

        }
        /// <summary>
        /// Builds a natural-form cubic spline through n points with strictly increasing x (repeated
        /// x values divide by zero). Afterwards b, c, d hold, per knot i, the first-, second- and
        /// third-order coefficients in powers of (u - x[i]), which seval reads. Returns 1 when n
        /// &lt; 2, otherwise 0.
        /// </summary>
        public int spline(int n, double[] x, double[] y, double[] b, double[] c, double[] d)
        {

            int ib = 0;
            int nm1 = n - 1;
            int nm2 = n - 2;
            int nm3 = n - 3;
            int nm4 = n - 4;
            double g, h;
            int i, ip1;
            if (n < 2)
            {
                return (1);
            }


            if (n >= 3)
            {

                // d holds interval widths and c first divided differences, then the differences of
                // neighbouring divided differences; b holds the tridiagonal diagonal.
                d[0] = x[1] - x[0];

                c[1] = (y[1] - y[0]) / d[0];


                for (i = 1; i < nm1; i++)
                {
                    ip1 = i + 1;

                    d[i] = x[ip1] - x[i];

                    b[i] = 2.0 * (d[i - 1] + d[i]);

                    c[ip1] = (y[ip1] - y[i]) / d[i];

                    c[i] = c[ip1] - c[i];

                }



                b[0] = -d[0];

                b[nm1] = -d[nm2];

                c[0] = 0;

                c[nm1] = 0.0;

                // With four or more points, the end rows get right-hand sides from divided
                // differences of the first and last four points, tying the end third derivatives
                // to cubics through those points. With exactly three points, they stay zero.
                if (n != 3)
                {

                    c[0] = c[2] / (x[3] - x[1]) - c[1] / (x[2] - x[0]);

                    c[nm1] = c[nm2] / (x[nm1] - x[nm3]) - c[nm3] / (x[nm2] - x[nm4]);

                    c[0] *= d[0] * d[0] / (x[3] - x[0]);

                    c[nm1] *= -d[nm2] * d[nm2] / (x[nm1] - x[nm4]);

                }

                // Forward elimination of the tridiagonal system, with d as the off-diagonal; the
                // back-substitution loop below then yields the second-derivative terms in c.
                for (i = 0; i < nm1; i++)
                {

                    ip1 = i + 1;

                    g = d[i] / b[i];

                    b[ip1] -= g * d[i];

                    c[ip1] -= g * c[i];

                }

                c[nm1] /= b[nm1];


                for (int j2 = 1; j2 <= nm1; j2++)
                {

                    i = n - j2 - 1;

                    c[i] = (c[i] - d[i] * c[i + 1]) / b[i];

                }




                // Slope at the last knot, so seval can extrapolate past x[n-1] with the final
                // cubic.
                b[nm1] = (y[nm1] - y[nm2]) / d[nm2] + d[nm2] * (c[nm2] + 2.0 * c[nm1]);

                for (i = 0; i < nm1; i++)
                {

                    ip1 = i + 1;


                    // Turns the solved values into the slope b, the quadratic term c (scaled by 3)
                    // and the cubic term d for each interval.
                    b[i] = (y[ip1] - y[i]) / d[i] - d[i] * (c[ip1] + 2.0 * c[i]);

                    d[i] = (c[ip1] - c[i]) / d[i];

                    c[i] = 3.0 * c[i];

                }


                c[nm1] = 3.0 * c[nm1];

                d[nm1] = d[nm2];
            }
            else
            {
                // Two points give a straight line with zero curvature terms.
                b[0] = (y[1] - y[0]) / (x[1] - x[0]);

                c[0] = 0.0;

                d[0] = 0.0;

                b[1] = b[0];

                c[1] = 0.0;

                d[1] = 0.0;
            }

            return (ib);
        }


        /// <summary>
        /// Evaluates at u using spline's arrays when flag is true, or straight lines between
        /// neighbouring knots when it is false.
        /// </summary>
        public double seval(int n, double u, double[] x, double[] y, double[] b, double[] c, double[] d, bool flag)
        {

            int i;
            double dx = 0.0;
            double vr = 0.0;


            int interval = 1;


            bool test = (u >= x[interval - 1] && u <= x[interval]);



            // Binary search over 1-based indices keeps x[interval-1] <= u, ending with interval in
            // 1..n. A u below x[0] keeps interval 1, and a u at or above x[n-1] reaches n.
            // Example: x = {0,1,2,3}, u = 2.5 probes j = 3 then j = 4 and settles on interval 3,
            // the segment from x[2].
            if (!test)
            {
                interval = 1;

                i = n + 1;
                do
                {

                    int j = (interval + i) >> 1;

                    if (u < x[j - 1])
                        i = j;

                    if (u >= x[j - 1])
                        interval = j;

                } while (i > interval + 1);

            }

            i = interval - 1;
            if (flag)
            {




                // Points outside the knot range are extrapolated with the end cubic.
                dx = u - x[i];


                vr = y[i] + dx * (b[i] + dx * (c[i] + dx * d[i]));
            }

            else
            {
                // At or past the last knot there is no next point, so the linear mode gives y[n-1]
                // only when u equals x[n-1] exactly, and 0 otherwise.
                if ((i < 0) || ((i + 1) > (n - 1)))
                    vr = (u == x[n - 1]) ? y[n - 1] : 0;
                else
                {
                    double e1 = x[i];
                    double e2 = x[i + 1];

                    double V1 = y[i];
                    double V2 = y[i + 1];

                    interpol_2p(e1, V1, e2, V2, u, ref vr);



                }

            }
            return (vr);
        }

        /// <summary>
        /// Straight line through (xa, ya) and (xb, yb), extended outside the pair as well; xa equal
        /// to xb divides by zero.
        /// </summary>
        public void interpol_2p(double xa, double ya, double xb, double yb, double x, ref double y)
        {
            y = ya + (x - xa) * (yb - ya) / (xb - xa);

        }
        /// <summary>
        /// Cubic between y2 at t = 0 (x = xa) and y3 at t = 1 (x = xb), shaped by neighbours y1 and
        /// y4; the coefficients sum to y3 at t = 1.
        /// </summary>
        public void interpol_cubique(double y1, double y2, double y3, double y4, double xa, double xb, double x, ref double y)
        {
            double t = (x - xa) / (xb - xa);
            double t2 = t * t;

            double tmp1 = y4 - y3 - y1 + y2;
            double tmp2 = (y1 - y2) - tmp1;
            double tmp3 = y3 - y1;
            double tmp4 = y2;

            y = tmp1 * t * t2 + tmp2 * t2 + tmp3 * t + tmp4;
        }

        /// <summary>
        /// Catmull-Rom form: the tangent at y2 is (y3 - y1)/2 per unit t, and at y3 it is (y4 -
        /// y2)/2; the coefficients at t = 1 reduce to exactly y3.
        /// </summary>
        public void interpol_cardinal_spline(double y1, double y2, double y3, double y4, double xa, double xb, double x, ref double y)
        {
            double t = (x - xa) / (xb - xa);
            double t2 = t * t;

            double tmp1 = (-0.5 * y1) + 1.5 * y2 - 1.5 * y3 + 0.5 * y4;
            double tmp2 = y1 - 2.5 * y2 + 2 * y3 - 0.5 * y4;
            double tmp3 = -0.5 * y1 + 0.5 * y3;
            double tmp4 = y2;

            y = tmp1 * t * t2 + tmp2 * t2 + tmp3 * t + tmp4;
        }

        /// <summary>
        /// Hermite curve from y2 to y3. With the fixed tension, bias and continuity, the tangents
        /// are m_0 = 0.125(y2 - y1) + 0.375(y3 - y2) and m_1 = 0.375(y3 - y2) + 0.125(y4 - y3).
        /// </summary>
        public void interpol_hermite(double y1, double y2, double y3, double y4, double xa, double xb, double x, ref double y)
        {
            double tension = 0.5;
            double bias = 0;
            double continuity = 0.5;

            double t = (x - xa) / (xb - xa);
            double t2 = t * t;
            double t3 = t2 * t;

            double m_0 = (y2 - y1) * (1 + bias) * (1 - tension) * (1 - continuity) / 2;
            m_0 += (y3 - y2) * (1 - bias) * (1 - tension) * (1 + continuity) / 2;

            double m_1 = (y3 - y2) * (1 + bias) * (1 - tension) * (1 + continuity) / 2;
            m_1 += (y4 - y3) * (1 - bias) * (1 - tension) * (1 - continuity) / 2;

            double tmp_1 = 2 * t3 - 3 * t2 + 1;
            double tmp_2 = t3 - 2 * t2 + t;
            double tmp_3 = t3 - t2;
            double tmp_4 = -2 * t3 + 3 * t2;

            y = tmp_1 * y2 + tmp_2 * m_0 + tmp_3 * m_1 + tmp_4 * y3;

        }

        /// <summary>
        /// Cosine weighting: the curve is flat at both ends, and t = 0.5 gives the plain average of
        /// ya and yb.
        /// </summary>
        public void interpol_cosinus(double xa, double ya, double xb, double yb, double x, ref double y)
        {
            double t = (x - xa) / (xb - xa);
            double t2 = (1 - Math.Cos(t * Math.PI)) / 2;

            y = ya * (1 - t2) + yb * t2;
        }

        /// <summary>
        /// Lagrange quadratic through three points with distinct x; each weight is 1 at its own
        /// point and 0 at the other two.
        /// </summary>
        public void interpol_3p(double x1, double y1, double x2, double y2, double x3, double y3, double x, ref double y)
        {
            double c1 = (x - x2) * (x - x3) / (x1 - x2) / (x1 - x3);
            double c2 = (x - x1) * (x - x3) / (x2 - x1) / (x2 - x3);
            double c3 = (x - x1) * (x - x2) / (x3 - x1) / (x3 - x2);

            y = y1 * c1 + y2 * c2 + y3 * c3;
        }

        /// <summary>
        /// Same parabola in Taylor form about x2. c1 is the second derivative, and c2 the slope at
        /// x2 taken from the divided difference on the wider side, chosen by comparing x3 - x2 with
        /// x2 - x1.
        /// </summary>
        public void interpol_3p2(double x1, double y1, double x2, double y2, double x3, double y3, double x, ref double y)
        {
            double c1 = 2 * ((y3 - y2) / (x3 - x2) - (y2 - y1) / (x2 - x1)) / (x3 - x1);
            double c2 = 0;
            if (x3 + x1 >= 2 * x2) c2 = (y3 - y2) / (x3 - x2) - c1 / 2 * (x3 - x2);
            else c2 = (y2 - y1) / (x2 - x1) + c1 / 2 * (x2 - x1);


            double c3 = x - x2;
            y = y2 + c3 * (c2 + c1 * c3 / 2);
        }

        /// <summary>
        /// Vertex of the parabola through three points. c1 and c2 are unscaled: the curve is c0 +
        /// (c1·dx + c2·dx²)/(a·b·(a - b)) with dx = x - x2. Collinear points make c2 zero, and the
        /// divisions become infinite or NaN.
        /// </summary>
        public void interpol_parabolique(double x1, double y1, double x2, double y2, double x3, double y3, ref double c0, ref double c1, ref double c2, ref double xm, ref double ym)
        {
            double a = x2 - x1, b = x2 - x3;

            c0 = y2;
            c1 = a * (a * (y2 - y3)) - b * (b * (y2 - y1));
            c2 = (a * (y2 - y3)) - (b * (y2 - y1));

            // Example: (0,0), (1,1), (3,9) give a = 1, b = -2, c1 = -12, c2 = -6, so xm = 0 and ym
            // = 0.
            xm = x2 - c1 / 2 / c2;
            ym = c0 + (c1 * (xm - x2) + c2 * (xm - x2) * (xm - x2)) / (a * b * (a - b));
        }



    }



}
