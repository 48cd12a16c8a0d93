/*
 * Numerical tools for signals and spectra. Spline, polynomial fit and two-point interpolation are
 * forwarded to a fresh MathLib instance on each call. The other routines are computed here: a
 * pivoting linear solver, two smoothers, a weighted smoothing spline, a radix-2 FFT and a damped
 * least-squares Gaussian fit. The spectrum routines take [i,0] as wavelength and [i,1] as flux and
 * overwrite the flux column. The Gaussian fit uses SolveLin and GaussChi2, the smoothing spline
 * uses SolvePenta and EvalSpline2, and the class keeps no state between calls.
 */
using System;

namespace dalsavan
{
    class MathUtil
    {
        // Spline cubique : calcul des coefficients b, c, d (voir MathLib)
        public int spline(int n, double[] x, double[] y, double[] b, double[] c, double[] d)
        {
            // A new MathLib is made on each call, so nothing carries over from one call to the
            // next.
            MathLib ml = new MathLib();
            return ml.spline(n, x, y, b, c, d);
        }

        // Evaluation de la spline en u (flag = false : interpolation lineaire)
        public double seval(int n, double u, double[] x, double[] y, double[] b, double[] c, double[] d, bool flag = true)
        {
            MathLib ml = new MathLib();
            return ml.seval(n, u, x, y, b, c, d, flag);
        }

        // Ajustement polynomial aux moindres carres ponderes
        public bool fitPoly(int numpts, int degree, double[] x, double[] y, double[] wt, double[] coeffs, ref double rms)
        {
            MathLib ml = new MathLib();
            return ml.fitPoly(numpts, degree, x, y, wt, coeffs, ref rms);
        }

        public void interpol_2p(double xa, double ya, double xb, double yb, double x, ref double y)
        {
            MathLib ml = new MathLib();
            ml.interpol_2p(xa, ya, xb, yb, x, ref y);
        }

        // Resout A.X = B (A : n x n rangee par lignes, B : n x nrhs), resultat dans B. A n'est pas modifiee.
        public bool SolveLin(double[] a, double[] b, int n, int nrhs)
        {
            // The matrix is cloned so the caller's a keeps its values, but b is permuted and
            // overwritten in place and ends up holding the solution, row-major n × nrhs.
            double[] m = (double[])a.Clone();
            for (int k = 0; k < n; k++)
            {
                int piv = k;
                for (int i = k + 1; i < n; i++)
                    if (Math.Abs(m[i * n + k]) > Math.Abs(m[piv * n + k])) piv = i;
                // false is returned only for an exactly zero pivot; a nearly singular matrix
                // passes and yields whatever the divisions give.
                if (m[piv * n + k] == 0.0) return false;
                if (piv != k)
                {
                    for (int j = 0; j < n; j++) { double t = m[k * n + j]; m[k * n + j] = m[piv * n + j]; m[piv * n + j] = t; }
                    for (int j = 0; j < nrhs; j++) { double t = b[k * nrhs + j]; b[k * nrhs + j] = b[piv * nrhs + j]; b[piv * nrhs + j] = t; }
                }
                for (int i = k + 1; i < n; i++)
                {
                    double f = m[i * n + k] / m[k * n + k];
                    // Elimination starts at column k because the columns to its left are already
                    // zero below the diagonal.
                    for (int j = k; j < n; j++) m[i * n + j] -= f * m[k * n + j];
                    for (int j = 0; j < nrhs; j++) b[i * nrhs + j] -= f * b[k * nrhs + j];
                }
            }
            // Back substitution on the upper triangle left in m, done separately for each
            // right-hand column.
            for (int i = n - 1; i >= 0; i--)
            {
                for (int j = 0; j < nrhs; j++)
                {
                    double s = b[i * nrhs + j];
                    for (int l = i + 1; l < n; l++) s -= m[i * n + l] * b[l * nrhs + j];
                    b[i * nrhs + j] = s / m[i * n + i];
                }
            }
            return true;
        }

        // Lissage gaussien (sigma en pixels) sur place
        public void smtGauss(double[] data, double sigma)
        {
            int n = data.Length;
            if (sigma <= 0.0 || n == 0) return;
            // The kernel is cut at 4 sigma, rounded up: sigma 1.5 gives dm 6, that is 13 weights.
            int dm = (int)Math.Ceiling(4.0 * sigma);
            double[] filtre = new double[2 * dm + 1];
            for (int i = -dm; i <= dm; i++)
                filtre[i + dm] = Math.Exp(-0.5 * i * i / (sigma * sigma));

            double[] temp = new double[n];
            for (int i = 0; i < n; i++)
            {
                double s = 0, w = 0;
                for (int k = -dm; k <= dm; k++)
                {
                    int l = i + k;
                    // Near the ends the kernel is truncated and the sum is divided by the weights
                    // actually used, so a constant signal stays constant up to the edges. w is
                    // never zero because the k = 0 tap is always inside.
                    if (l < 0 || l > n - 1) continue;
                    s += filtre[k + dm] * data[l];
                    w += filtre[k + dm];
                }
                temp[i] = s / w;
            }
            // Results are built in temp first, so each output uses only the original samples.
            Array.Copy(temp, data, n);
        }

        // Moyenne glissante sur une fenetre de largeur points, sur place. Retourne 0 si OK.
        public int smthMovingAverage(int n, int largeur, double[] data)
        {
            // A bad n or width returns 1 and leaves data untouched.
            if (n < 1 || largeur < 1) return 1;
            int dm = largeur / 2;
            double[] temp = new double[n];
            for (int i = 0; i < n; i++)
            {
                int i1 = Math.Max(0, i - dm);
                // The window is i-dm to i-dm+largeur-1, clipped to the array. With largeur 4 it
                // spans i-2 to i+1; at i = 0 with largeur 5 it keeps only indices 0 to 2 and
                // averages 3 values.
                int i2 = Math.Min(n - 1, i - dm + largeur - 1);
                double s = 0;
                for (int k = i1; k <= i2; k++) s += data[k];
                temp[i] = s / (i2 - i1 + 1);
            }
            Array.Copy(temp, data, n);
            return 0;
        }

        // Spline de lissage (Reinsch) : ajuste x[n1..n2], y, poids dy (ecart-type), avec
        // somme((g(x)-y)/dy)^2 <= s, puis evalue aux points xout[n1..m] -> yout
        public void interpol_spline(int n1, int n2, double[] x, double[] y, double[] dy, double s, int m, double[] xout, double[] yout)
        {
            // Only x, y and dy from n1 to n2 inclusive are used, copied into 0-based local arrays.
            int n = n2 - n1 + 1;
            double[] xx = new double[n];
            double[] yy = new double[n];
            double[] w = new double[n];         // 1/dy^2
            for (int i = 0; i < n; i++)
            {
                xx[i] = x[n1 + i];
                yy[i] = y[n1 + i];
                // The weight is 1/dy², so dy = 0.5 gives 4.
                w[i] = 1.0 / (dy[n1 + i] * dy[n1 + i]);
            }

            // With fewer than 3 points or s <= 0, g stays equal to y and gam stays zero, so the
            // output is piecewise-linear interpolation through the data.
            double[] g = (double[])yy.Clone();
            double[] gam = new double[n];       // derivees secondes (nulles aux bords)

            if (n >= 3 && s > 0)
            {
                int nn = n - 2;
                double[] h = new double[n - 1];
                // Every h is used as a divisor, so x must be strictly increasing over n1..n2.
                for (int i = 0; i < n - 1; i++) h[i] = xx[i + 1] - xx[i];

                // Q (n x nn) : colonne k (noeud k+1) a 3 termes
                double[] q0 = new double[nn], q1 = new double[nn], q2 = new double[nn];
                double[] qty = new double[nn];
                // Column k of Q belongs to interior node k+1 and holds the second divided
                // difference weights for rows k, k+1 and k+2; qty is Q'y.
                for (int k = 0; k < nn; k++)
                {
                    q0[k] = 1.0 / h[k];
                    q1[k] = -1.0 / h[k] - 1.0 / h[k + 1];
                    q2[k] = 1.0 / h[k + 1];
                    qty[k] = q0[k] * yy[k] + q1[k] * yy[k + 1] + q2[k] * yy[k + 2];
                }
                // R tridiagonale, M = Q' W^-1 Q pentadiagonale
                double[] r0 = new double[nn], r1 = new double[nn];
                double[] m0 = new double[nn], m1 = new double[nn], m2 = new double[nn];
                for (int k = 0; k < nn; k++)
                {
                    r0[k] = (h[k] + h[k + 1]) / 3.0;
                    if (k < nn - 1) r1[k] = h[k + 1] / 6.0;
                    // Entries of the symmetric band matrix M = Q' W⁻¹ Q: m0 is the diagonal, and
                    // m1 and m2 are the first and second off-diagonals.
                    m0[k] = q0[k] * q0[k] / w[k] + q1[k] * q1[k] / w[k + 1] + q2[k] * q2[k] / w[k + 2];
                    if (k < nn - 1) m1[k] = q1[k] * q0[k + 1] / w[k + 1] + q2[k] * q1[k + 1] / w[k + 2];
                    if (k < nn - 2) m2[k] = q2[k] * q0[k + 2] / w[k + 2];
                }

                double[] gk = new double[nn];
                double[] e = new double[n];
                // For a given lambda it solves (R + lambda M) gk = Q'y and sets e = lambda W⁻¹ Q
                // gk (the residual y − g), returning its weighted sum of squares. It overwrites
                // the captured gk and e, so the last call decides the final result.
                Func<double, double> residu = delegate (double lambda)
                {
                    double[] d0 = new double[nn], d1 = new double[nn], d2 = new double[nn];
                    for (int k = 0; k < nn; k++)
                    {
                        d0[k] = r0[k] + lambda * m0[k];
                        d1[k] = r1[k] + lambda * m1[k];
                        d2[k] = lambda * m2[k];
                    }
                    SolvePenta(nn, d0, d1, d2, qty, gk);
                    double f = 0;
                    for (int i = 0; i < n; i++)
                    {
                        double qg = 0;
                        // Row i of Q gk gathers columns i-2, i-1 and i, the only columns with a
                        // nonzero entry in that row.
                        if (i - 2 >= 0 && i - 2 < nn) qg += q2[i - 2] * gk[i - 2];
                        if (i - 1 >= 0 && i - 1 < nn) qg += q1[i - 1] * gk[i - 1];
                        if (i < nn) qg += q0[i] * gk[i];
                        e[i] = lambda * qg / w[i];
                        f += w[i] * e[i] * e[i];
                    }
                    return f;
                };

                // recherche de lambda tel que residu(lambda) = s (residu croissant avec lambda)
                double hm = (xx[n - 1] - xx[0]) / (n - 1);
                double wm = 0;
                for (int i = 0; i < n; i++) wm += w[i];
                wm /= n;
                double l0 = hm * hm * hm * wm;
                double lo = Math.Log(l0) - 30.0, hi = Math.Log(l0) + 30.0;
                // If even the largest lambda gives a residual not above s, no search is done and
                // gk and e from that call, the smoothest fit, are kept.
                if (residu(Math.Exp(hi)) > s)
                {
                    // 80 halvings of a log interval 60 wide leave a bracket of about 60/2^80, far
                    // below double precision.
                    for (int it = 0; it < 80; it++)
                    {
                        double mid = 0.5 * (lo + hi);
                        if (residu(Math.Exp(mid)) > s) hi = mid; else lo = mid;
                    }
                    // Recomputed at lo so that gk and e belong to the lower end of the bracket,
                    // not to the last midpoint tried.
                    residu(Math.Exp(lo));
                }
                // g holds the smoothed values y − e; gam gets the interior second derivatives and
                // keeps zero at both ends, giving a natural spline.
                for (int i = 0; i < n; i++) g[i] = yy[i] - e[i];
                for (int k = 0; k < nn; k++) gam[k + 1] = gk[k];
            }

            // Output indices run from n1 to m inclusive, with the same starting index as the input
            // range.
            for (int k = n1; k <= m; k++)
                yout[k] = EvalSpline2(xx, g, gam, xout[k]);
        }

        // Resolution d'un systeme pentadiagonal symetrique (diagonales d0, d1, d2) par LDL'
        private void SolvePenta(int n, double[] d0, double[] d1, double[] d2, double[] b, double[] x)
        {
            // LDL' factorisation of the band: d is the diagonal of D, and l1 and l2 are the first
            // and second sub-diagonals of L. There is no test for a zero pivot.
            double[] d = new double[n], l1 = new double[n], l2 = new double[n];
            for (int i = 0; i < n; i++)
            {
                double v = d0[i];
                if (i >= 1) v -= l1[i - 1] * l1[i - 1] * d[i - 1];
                if (i >= 2) v -= l2[i - 2] * l2[i - 2] * d[i - 2];
                d[i] = v;
                if (i < n - 1)
                {
                    double u = d1[i];
                    if (i >= 1) u -= l1[i - 1] * l2[i - 1] * d[i - 1];
                    l1[i] = u / d[i];
                }
                if (i < n - 2) l2[i] = d2[i] / d[i];
            }
            // Forward substitution with L, then division by D, then back substitution with L'.
            for (int i = 0; i < n; i++)
            {
                double v = b[i];
                if (i >= 1) v -= l1[i - 1] * x[i - 1];
                if (i >= 2) v -= l2[i - 2] * x[i - 2];
                x[i] = v;
            }
            for (int i = 0; i < n; i++) x[i] /= d[i];
            for (int i = n - 1; i >= 0; i--)
            {
                if (i + 1 < n) x[i] -= l1[i] * x[i + 1];
                if (i + 2 < n) x[i] -= l2[i] * x[i + 2];
            }
        }

        // Evaluation d'une spline cubique donnee par ses valeurs g et derivees secondes gam aux noeuds x
        private double EvalSpline2(double[] x, double[] g, double[] gam, double u)
        {
            int n = x.Length;
            // With a single node the spline is the constant g[0].
            if (n == 1) return g[0];
            int i = 0, j = n - 1;
            // Binary search for the interval with x[i] <= u < x[i+1], kept within 0..n-2, so a u
            // outside the nodes is extrapolated from the end interval.
            while (j - i > 1)
            {
                int k = (i + j) >> 1;
                if (u < x[k]) j = k; else i = k;
            }
            double h = x[i + 1] - x[i];
            double a = (x[i + 1] - u) / h;
            double b = (u - x[i]) / h;
            // Cubic spline form from values and second derivatives: at u = x[i], a = 1 and b = 0,
            // so it returns g[i] exactly.
            return a * g[i] + b * g[i + 1] + ((a * a * a - a) * gam[i] + (b * b * b - b) * gam[i + 1]) * h * h / 6.0;
        }

        // FFT 1D sur place (n puissance de 2), isign = 1 : directe exp(-2i.pi.k.n/N), sinon inverse ; sans normalisation
        public void faFFT(int n, double[] re, double[] im, int isign)
        {
            // Bit-reversal reordering: for n = 8, index 1 (001) swaps with 4 (100) and 3 (011)
            // with 6 (110); the test i < j stops each pair from being swapped twice.
            int j = 0;
            for (int i = 0; i < n - 1; i++)
            {
                if (i < j)
                {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
                int k = n >> 1;
                while (k <= j) { j -= k; k >>= 1; }
                j += k;
            }
            // isign 1 gives a negative exponent and any other value the positive one; without 1/n
            // scaling, a forward transform followed by an inverse one multiplies the data by n.
            double sgn = (isign == 1) ? -1.0 : 1.0;
            // Butterfly stages of size 2, 4, ..., n; the twiddle factor is advanced by complex
            // multiplication rather than a fresh cos and sin for each k.
            for (int len = 2; len <= n; len <<= 1)
            {
                double ang = sgn * 2.0 * Math.PI / len;
                double wr = Math.Cos(ang), wi = Math.Sin(ang);
                for (int i = 0; i < n; i += len)
                {
                    double cr = 1.0, ci = 0.0;
                    for (int k = 0; k < len / 2; k++)
                    {
                        int a = i + k, b = i + k + len / 2;
                        double tr = re[b] * cr - im[b] * ci;
                        double ti = re[b] * ci + im[b] * cr;
                        re[b] = re[a] - tr; im[b] = im[a] - ti;
                        re[a] += tr; im[a] += ti;
                        double t = cr * wr - ci * wi;
                        ci = cr * wi + ci * wr;
                        cr = t;
                    }
                }
            }
        }

        // Ajustement d'une gaussienne y = p0.exp(-(x-p1)^2/p2) + p3 sur y[0..n-1] (x = indice)
        // p contient l'estimation initiale, ecart = ecart-type des residus
        public void MipsParaFit(int n, double[] y, double[] p, ref double ecart)
        {
            // Levenberg–Marquardt: the normal matrix J'J has its diagonal multiplied by 1 +
            // lambda, and lambda starts at 0.001. The initial p[2] must be nonzero because every
            // evaluation divides by it.
            double lambda = 0.001;
            double[] jac = new double[4];
            double chi2 = GaussChi2(n, y, p);
            for (int iter = 0; iter < 200; iter++)
            {
                double[,] a = new double[4, 4];
                double[] g = new double[4];
                for (int i = 0; i < n; i++)
                {
                    double dx = i - p[1];
                    double ex = Math.Exp(-dx * dx / p[2]);
                    double r = y[i] - (p[0] * ex + p[3]);
                    jac[0] = ex;
                    // Derivatives of p0·exp(-(x-p1)²/p2): with respect to p1 it is p0·ex·2dx/p2,
                    // and with respect to p2 it is p0·ex·dx²/p2².
                    jac[1] = p[0] * ex * 2.0 * dx / p[2];
                    jac[2] = p[0] * ex * dx * dx / (p[2] * p[2]);
                    jac[3] = 1.0;
                    for (int k = 0; k < 4; k++)
                    {
                        g[k] += jac[k] * r;
                        for (int l = 0; l < 4; l++) a[k, l] += jac[k] * jac[l];
                    }
                }
                bool ameliore = false;
                // A rejected step multiplies lambda by 10 and tries again, up to 1e10. A step that
                // makes p[2] <= 0 is rejected, so the width stays positive.
                while (lambda < 1e10)
                {
                    double[] m = new double[16];
                    double[] dp = new double[4];
                    for (int k = 0; k < 4; k++)
                    {
                        for (int l = 0; l < 4; l++) m[k * 4 + l] = a[k, l];
                        m[k * 4 + k] *= 1.0 + lambda;
                        dp[k] = g[k];
                    }
                    double[] pt = new double[4];
                    if (SolveLin(m, dp, 4, 1))
                    {
                        for (int k = 0; k < 4; k++) pt[k] = p[k] + dp[k];
                        if (pt[2] > 0)
                        {
                            double c2 = GaussChi2(n, y, pt);
                            if (c2 <= chi2)
                            {
                                // When the relative drop of chi² is at most 1e-10, the step is
                                // still accepted but ameliore becomes false and the outer loop
                                // ends.
                                bool fin = (chi2 - c2) <= 1e-10 * chi2;
                                Array.Copy(pt, p, 4);
                                chi2 = c2;
                                // On success lambda shrinks tenfold, and break skips the ×10
                                // below.
                                lambda *= 0.1;
                                ameliore = !fin;
                                break;
                            }
                        }
                    }
                    lambda *= 10.0;
                }
                // The fit stops when no step lowers chi² or the gain is negligible, and in any
                // case after 200 passes.
                if (!ameliore) break;
            }
            // The residual standard deviation uses n − 4 degrees of freedom for the four
            // parameters: n = 20 and chi² = 32 give √2 ≈ 1.414.
            ecart = (n > 4) ? Math.Sqrt(chi2 / (n - 4)) : Math.Sqrt(chi2);
        }

        private double GaussChi2(int n, double[] y, double[] p)
        {
            double s = 0;
            for (int i = 0; i < n; i++)
            {
                double dx = i - p[1];
                double r = y[i] - (p[0] * Math.Exp(-dx * dx / p[2]) + p[3]);
                s += r * r;
            }
            return s;
        }

        // Divise le spectre num[i,0..1] par le spectre den (interpole par spline aux longueurs d'onde de num)
        // Hors du domaine de den : 0
        public void divise_spectre(double[,] num, int taille_num, double[,] den, int taille_den)
        {
            double[] x = new double[taille_den];
            double[] y = new double[taille_den];
            double[] b = new double[taille_den];
            double[] c = new double[taille_den];
            double[] d = new double[taille_den];
            for (int i = 0; i < taille_den; i++)
            {
                x[i] = den[i, 0];
                y[i] = den[i, 1];
            }
            // The spline of den is built once and evaluated at every wavelength of num.
            spline(taille_den, x, y, b, c, d);
            for (int i = 0; i < taille_num; i++)
            {
                double t = num[i, 0];
                // Points of num outside den's wavelength range get flux 0, as do points where the
                // interpolated den is exactly 0.
                if (t < x[0] || t > x[taille_den - 1])
                {
                    num[i, 1] = 0.0;
                    continue;
                }
                double v = seval(taille_den, t, x, y, b, c, d);
                num[i, 1] = (v != 0.0) ? num[i, 1] / v : 0.0;
            }
        }

        // Decale le spectre de shift (meme unite que spectre[i,0]) vers le rouge, par spline
        public void translate_spectre(double[,] spectre, int taille, double shift)
        {
            double[] x = new double[taille];
            double[] y = new double[taille];
            double[] b = new double[taille];
            double[] c = new double[taille];
            double[] d = new double[taille];
            for (int i = 0; i < taille; i++)
            {
                x[i] = spectre[i, 0];
                y[i] = spectre[i, 1];
            }
            spline(taille, x, y, b, c, d);
            for (int i = 0; i < taille; i++)
            {
                // Sampling at x − shift moves features toward larger x: with shift 2, the point at
                // 6565 takes the old value at 6563. Clamping repeats the first or last value at
                // the edges.
                double t = x[i] - shift;
                if (t < x[0]) t = x[0];
                if (t > x[taille - 1]) t = x[taille - 1];
                // The spline reads from the copies x and y, so writing into spectrum does not
                // disturb later samples.
                spectre[i, 1] = seval(taille, t, x, y, b, c, d);
            }
        }

        // Normalise le spectre par sa moyenne entre les longueurs d'onde la1 et la2
        public bool normalise_spectre(double[,] spectre, int taille, double la1, double la2)
        {
            double s = 0;
            int n = 0;
            for (int i = 0; i < taille; i++)
            {
                // Both limits are inclusive.
                if (spectre[i, 0] >= la1 && spectre[i, 0] <= la2)
                {
                    s += spectre[i, 1];
                    n++;
                }
            }
            // With no point in the range or a zero sum, it returns false and leaves the spectrum
            // unchanged.
            if (n == 0 || s == 0.0) return false;
            s /= n;
            // Every point is divided by the mean: fluxes 2 and 4 in range give a mean of 3, and
            // the whole spectrum is divided by 3.
            for (int i = 0; i < taille; i++) spectre[i, 1] /= s;
            return true;
        }
    }
}
