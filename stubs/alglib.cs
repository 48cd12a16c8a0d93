// Stand-in for the ALGLIB numerical library (class `alglib`), which no package registry here serves.
// It holds only the members the program calls (1D splines, least-squares polynomial fit and its
// evaluation), written from those calls; the computing is real, the internals are its own.
using System;

namespace dalsavan
{
    public class alglib
    {
        // Spline 1D : sur [x[i], x[i+1]], f = a + b.t + c.t^2 + d.t^3 avec t = u - x[i]
        public class spline1dinterpolant
        {
            public double[] x, a, b, c, d;
        }

        public static void spline1dbuildlinear(double[] x, double[] y, out spline1dinterpolant s)
        {
            int n = x.Length;
            double[] t = new double[n];
            for (int i = 0; i < n - 1; i++) t[i] = (y[i + 1] - y[i]) / (x[i + 1] - x[i]);
            t[n - 1] = t[n - 2];
            s = hermite(x, y, t);
            for (int i = 0; i < n; i++) { s.c[i] = 0; s.d[i] = 0; }
        }

        // Spline cubique naturelle (derivees secondes nulles aux extremites)
        public static void spline1dbuildcubic(double[] x, double[] y, out spline1dinterpolant s)
        {
            int n = x.Length;
            if (n < 3) { spline1dbuildlinear(x, y, out s); return; }
            double[] m = new double[n];      // derivees secondes
            double[] diag = new double[n], rhs = new double[n], up = new double[n];
            diag[0] = 1; diag[n - 1] = 1;
            for (int i = 1; i < n - 1; i++)
            {
                double h0 = x[i] - x[i - 1], h1 = x[i + 1] - x[i];
                double lo = h0 / 6.0;
                diag[i] = (h0 + h1) / 3.0;
                up[i] = h1 / 6.0;
                rhs[i] = (y[i + 1] - y[i]) / h1 - (y[i] - y[i - 1]) / h0;
                // elimination (la ligne precedente a deja ete reduite)
                double f = lo / diag[i - 1];
                diag[i] -= f * up[i - 1];
                rhs[i] -= f * rhs[i - 1];
            }
            m[n - 1] = 0;
            for (int i = n - 2; i >= 1; i--) m[i] = (rhs[i] - up[i] * m[i + 1]) / diag[i];
            m[0] = 0;

            double[] t = new double[n];
            for (int i = 0; i < n - 1; i++)
            {
                double h = x[i + 1] - x[i];
                t[i] = (y[i + 1] - y[i]) / h - h * (2.0 * m[i] + m[i + 1]) / 6.0;
            }
            double hl = x[n - 1] - x[n - 2];
            t[n - 1] = (y[n - 1] - y[n - 2]) / hl + hl * (m[n - 2] + 2.0 * m[n - 1]) / 6.0;
            s = hermite(x, y, t);
        }

        // Spline d'Akima
        public static void spline1dbuildakima(double[] x, double[] y, out spline1dinterpolant s)
        {
            int n = x.Length;
            if (n < 3) { spline1dbuildlinear(x, y, out s); return; }
            // pentes des segments, prolongees de deux de chaque cote : m[k + 2] = pente du segment k
            double[] m = new double[n + 3];
            for (int k = 0; k < n - 1; k++) m[k + 2] = (y[k + 1] - y[k]) / (x[k + 1] - x[k]);
            m[1] = 2.0 * m[2] - m[3];
            m[0] = 2.0 * m[1] - m[2];
            m[n + 1] = 2.0 * m[n] - m[n - 1];
            m[n + 2] = 2.0 * m[n + 1] - m[n];
            double[] t = new double[n];
            for (int i = 0; i < n; i++)
            {
                double w1 = Math.Abs(m[i + 3] - m[i + 2]);
                double w2 = Math.Abs(m[i + 1] - m[i]);
                if (w1 + w2 == 0.0) t[i] = 0.5 * (m[i + 1] + m[i + 2]);
                else t[i] = (w1 * m[i + 1] + w2 * m[i + 2]) / (w1 + w2);
            }
            s = hermite(x, y, t);
        }

        // Cubique d'Hermite par morceaux : valeurs y, derivees t aux noeuds
        private static spline1dinterpolant hermite(double[] x, double[] y, double[] t)
        {
            int n = x.Length;
            spline1dinterpolant s = new spline1dinterpolant();
            s.x = (double[])x.Clone();
            s.a = new double[n]; s.b = new double[n]; s.c = new double[n]; s.d = new double[n];
            for (int i = 0; i < n; i++)
            {
                s.a[i] = y[i];
                s.b[i] = t[i];
            }
            for (int i = 0; i < n - 1; i++)
            {
                double h = x[i + 1] - x[i];
                double p = (y[i + 1] - y[i]) / h;
                s.c[i] = (3.0 * p - 2.0 * t[i] - t[i + 1]) / h;
                s.d[i] = (t[i] + t[i + 1] - 2.0 * p) / (h * h);
            }
            return s;
        }

        public static double spline1dcalc(spline1dinterpolant s, double u)
        {
            int n = s.x.Length;
            if (n == 1) return s.a[0];
            int i = 0, j = n - 1;
            while (j - i > 1)
            {
                int k = (i + j) >> 1;
                if (u < s.x[k]) j = k; else i = k;
            }
            double t = u - s.x[i];
            return s.a[i] + t * (s.b[i] + t * (s.c[i] + t * s.d[i]));
        }

        // Polynome obtenu par moindres carres ; garde en base des puissances de (x - xc) / xs
        public class barycentricinner
        {
            public double xc, xs = 1.0;
            public double[] q = new double[1];
        }

        public class barycentricinterpolant
        {
            public barycentricinner innerobj = new barycentricinner();
        }

        public class polynomialfitreportinner
        {
            public double maxerror;
        }

        public class polynomialfitreport
        {
            public polynomialfitreportinner innerobj = new polynomialfitreportinner();
            public double maxerror { get { return innerobj.maxerror; } }
        }

        public static double barycentriccalc(barycentricinterpolant p, double x)
        {
            return polyval(p.innerobj, x);
        }

        private static double polyval(barycentricinner b, double x)
        {
            double t = (x - b.xc) / b.xs;
            double v = 0;
            for (int k = b.q.Length - 1; k >= 0; k--) v = v * t + b.q[k];
            return v;
        }

        public class lsfit
        {
            // Ajuste un polynome a m coefficients (degre m - 1) sur les n points (x, y). info = 1 si succes.
            public static void polynomialfit(double[] x, double[] y, int n, int m, ref int info, barycentricinner p, polynomialfitreportinner rep)
            {
                double xmin = x[0], xmax = x[0];
                for (int i = 1; i < n; i++) { xmin = Math.Min(xmin, x[i]); xmax = Math.Max(xmax, x[i]); }
                p.xc = 0.5 * (xmin + xmax);
                p.xs = (xmax > xmin) ? 0.5 * (xmax - xmin) : 1.0;

                // moindres carres par QR (Householder) sur la matrice de Vandermonde en t = (x - xc) / xs
                double[,] a = new double[n, m];
                double[] r = new double[n];
                for (int i = 0; i < n; i++)
                {
                    double t = (x[i] - p.xc) / p.xs, v = 1.0;
                    for (int k = 0; k < m; k++) { a[i, k] = v; v *= t; }
                    r[i] = y[i];
                }
                int mm = Math.Min(m, n);
                double[] q = new double[m];
                for (int k = 0; k < mm; k++)
                {
                    double norm = 0;
                    for (int i = k; i < n; i++) norm += a[i, k] * a[i, k];
                    norm = Math.Sqrt(norm);
                    if (norm == 0.0) continue;
                    double alpha = (a[k, k] > 0) ? -norm : norm;
                    a[k, k] -= alpha;
                    double vv = 0;
                    for (int i = k; i < n; i++) vv += a[i, k] * a[i, k];
                    for (int j = k + 1; j < m; j++)
                    {
                        double s = 0;
                        for (int i = k; i < n; i++) s += a[i, k] * a[i, j];
                        s = 2.0 * s / vv;
                        for (int i = k; i < n; i++) a[i, j] -= s * a[i, k];
                    }
                    double sr = 0;
                    for (int i = k; i < n; i++) sr += a[i, k] * r[i];
                    sr = 2.0 * sr / vv;
                    for (int i = k; i < n; i++) r[i] -= sr * a[i, k];
                    a[k, k] = alpha;
                }
                for (int k = mm - 1; k >= 0; k--)
                {
                    double s = r[k];
                    for (int j = k + 1; j < mm; j++) s -= a[k, j] * q[j];
                    q[k] = (a[k, k] != 0.0) ? s / a[k, k] : 0.0;
                }
                p.q = q;

                rep.maxerror = 0;
                for (int i = 0; i < n; i++)
                    rep.maxerror = Math.Max(rep.maxerror, Math.Abs(polyval(p, x[i]) - y[i]));
                info = 1;
            }
        }

        // Coefficients a[] du polynome p en puissances de (x - c) / s
        public static void polynomialbar2pow(barycentricinterpolant p, double c, double s, out double[] a)
        {
            barycentricinner b = p.innerobj;
            int m = b.q.Length;
            // t = (x - xc) / xs = alpha.u + beta avec u = (x - c) / s
            double alpha = s / b.xs, beta = (c - b.xc) / b.xs;
            a = new double[m];
            // Horner : P = q[m-1]; P = P.(alpha.u + beta) + q[k]
            for (int k = m - 1; k >= 0; k--)
            {
                double[] na = new double[m];
                for (int i = 0; i < m; i++)
                {
                    if (a[i] == 0.0) continue;
                    na[i] += a[i] * beta;
                    if (i + 1 < m) na[i + 1] += a[i] * alpha;
                }
                na[0] += b.q[k];
                a = na;
            }
        }
    }
}
