/*
 * Removes curvature ("smile") and tilt ("slant") from 2D spectral images stored as row-major int
 * arrays (index = column + row * imax), and assembles scan series into a single image. Each
 * correction computes a sub-pixel shift per row, then moves that row with translate_line or
 * translate_line22, or moves one column with translate_col. Smile and SmileSlant_correct derive
 * the shift from a polynomial in the distance to a reference row; the Slant family multiplies that
 * distance by the tangent of an angle. Path-based overloads load a FITS file through
 * FileIO.LoadImage into the shared header_tmp field, run the in-memory correction, and write a
 * 32-bit FITS file with the caller's header. Batch variants repeat this for files suffixed
 * 1..nombre, log to a TextBox and pump Application.DoEvents so the form stays responsive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace dalsavan
{
    partial class Processing
    {
        /// <summary>
        /// Decale une colonne de l'image de delta_y
        /// </summary>
        /// <param name="p">image</param>
        /// <param name="colonne">colonne concernee</param>
        /// <param name="delta_y">amplitude du decalage</param>
        public void translate_col(ref IMAGE p, int colonne, double delta_y)
        {
            int imax, jmax, i;
            int j, inow, iref;
            double x, yref;
            // line selects the resampling kernel: 0 is linear between two rows, 1 is Keys cubic, 2
            // is a four-tap spline, 3 is a six-tap spline and 4 is a sixteen-tap windowed sinc. It
            // is set to 0 here.
            int line = 0;

            // nombre de colonnes et de lignes de l'image
            imax = p.imax;
            jmax = p.jmax;

            // imax1 et jmax1 servent a gerer les effets de bord
            int imax1 = imax - 1;
            int jmax1 = jmax - 1;

            // yline buffers the new column so every output pixel is computed from the untouched
            // source column; writing into p.pic directly would let later rows read already-shifted
            // values. Entries whose source row falls outside the image keep the array default 0.
            int[] yline = new int[jmax];
            int k = 0;

            // Output row j pulls from source row j - delta_y in the same column; k advances in
            // step with j and indexes yline.
            i = colonne;
            j = 0;
            while (j < jmax)
            {
                x = i;
                yref = j - delta_y;
                // Source positions before row 0 or at or after jmax are skipped. A shift of +3
                // therefore leaves rows 0..2 at 0, and a shift of -3 leaves the last three rows at
                // 0.
                if (yref >= 0 && yref < jmax)
                {
                    if (line == 0)
                    {
                        // yref is non-negative here, so the int cast floors it; x0 is the column
                        // itself.
                        int x0 = (int)x;
                        int y0 = (int)yref;
                        int x1 = Math.Min(x0 + 1, imax1);
                        int y1 = Math.Min(y0 + 1, jmax1);
                        // With u = 0 and v = 1, column x1 gets no weight, so this is linear
                        // interpolation between rows y0 and y1 of the same column. Example:
                        // delta_y = 0.3 and j = 5 give yref = 4.7, y0 = 4, t = 0.7, s = 0.3, so
                        // the result is 0.3 * row 4 + 0.7 * row 5. On the last row y1 is clamped
                        // to y0, so the pixel is copied.
                        double u = 0.0;
                        double v = 1.0;
                        double t = yref - y0;
                        double s = 1.0 - t;
                        double new_value;
                        inow = x0 + y0 * imax;
                        int a00 = p.pic[inow];
                        inow = x1 + y0 * imax;
                        int a10 = p.pic[inow];
                        inow = x0 + y1 * imax;
                        int a01 = p.pic[inow];
                        inow = x1 + y1 * imax;
                        int a11 = p.pic[inow];
                        new_value = v * (s * a00 + t * a01) + u * (s * a10 + t * a11);
                        // Adding 0.5 before the int cast rounds non-negative values to the nearest
                        // integer.
                        yline[k] = (int)(new_value + 0.5);
                    }
                    else if (line == 1)
                    {
                        const int dim = 4;
                        double x2;
                        double[] coeff = new double[4 * 4];
                        double[] column = new double[4 * 4];
                        double sum, w;
                        int ix, jx, jy, k2, l;
                        int dim2 = dim / 2;

                        // Separable two-pass form. The first pass evaluates the kernel at
                        // horizontal offset 0 (x2 = 0) across dim columns for each of dim rows
                        // around yref. The second pass combines those dim values with weights for
                        // the fractional row offset.
                        jy = (int)Math.Floor(x);

                        x2 = 0;
                        ix = (int)Math.Floor(yref);
                        // At offset 0 the Keys weights are 0, 1, 0, 0, and jy is shifted by 1 -
                        // dim2, so the only weighted tap is the column itself; the first pass just
                        // reads the pixel.
                        this.intpol_cubic(x2, ref coeff);
                        // jx = ix - 1 is the first of the four source rows ix - 1 .. ix + 2; jy
                        // becomes the first of the four columns, colonne - 1.
                        jx = ix + 1 - dim2;
                        jy = jy + 1 - dim2;
                        for (k2 = 0; k2 < dim; k2++)
                        {
                            sum = 0.0;
                            for (l = 0; l < dim; l++)
                            {
                                w = coeff[l];
                                // Here yy is a column index and xx a row index; both are clamped
                                // into the image, so taps past an edge repeat the border pixel.
                                int yy = Math.Min((jy + l), imax1);
                                int xx = Math.Min((jx + k2), jmax1);
                                yy = Math.Max(yy, 0);
                                xx = Math.Max(xx, 0);
                                inow = yy + xx * imax;
                                sum += (p.pic[inow] * w);
                            }
                            column[k2] = sum;
                        }
                        // yref now keeps only its fractional part in [0, 1); for example 4.7
                        // becomes 0.7 with ix = 4.
                        yref = yref - ix;
                        // Weights for the fractional row offset; for 0.5 they are -0.0625, 0.5625,
                        // 0.5625, -0.0625 across rows ix - 1 .. ix + 2.
                        this.intpol_cubic(yref, ref coeff);

                        sum = 0.0;
                        for (l = 0; l < dim; l++)
                        {
                            w = coeff[l];
                            sum += (column[l] * w);
                        }
                        // The cubic weights can be negative, so the rounded result may fall below
                        // the smallest or above the largest neighbour.
                        yline[k] = (int)(sum + 0.5);
                    }
                    else if (line == 2)
                    {
                        const int dim = 4;
                        double x2;
                        double[] coeff = new double[4 * 4];
                        double[] column = new double[4 * 4];
                        double sum, w;
                        int ix, jx, jy, k2, l;
                        int dim2 = dim / 2;

                        jy = (int)Math.Floor(x);

                        x2 = 0;
                        ix = (int)Math.Floor(yref);
                        // Same two-pass scheme as the cubic branch, using the four-tap spline
                        // weights, which are also 0, 1, 0, 0 at offset 0.
                        this.intpol_spline16(x2, ref coeff);
                        jx = ix + 1 - dim2;
                        jy = jy + 1 - dim2;
                        for (k2 = 0; k2 < dim; k2++)
                        {
                            sum = 0.0;
                            for (l = 0; l < dim; l++)
                            {
                                w = coeff[l];
                                int yy = Math.Min((jy + l), imax1);
                                int xx = Math.Min((jx + k2), jmax1);
                                yy = Math.Max(yy, 0);
                                xx = Math.Max(xx, 0);
                                inow = yy + xx * imax;
                                sum += (p.pic[inow] * w);
                            }
                            column[k2] = sum;
                        }
                        yref = yref - ix;
                        this.intpol_spline16(yref, ref coeff);

                        sum = 0.0;
                        for (l = 0; l < dim; l++)
                        {
                            w = coeff[l];
                            sum += (column[l] * w);
                        }
                        yline[k] = (int)(sum + 0.5);
                    }
                    else if (line == 3)
                    {
                        int dim = 6; /* kernel width */
                        double x2;
                        double[] coeff = new double[6 * 6];
                        double[] column = new double[6 * 6];
                        double sum, w;
                        int ix, jx, jy, k2, l;
                        int dim2 = dim / 2;

                        jy = (int)Math.Floor(x);

                        x2 = 0;
                        ix = (int)Math.Floor(yref);
                        // Six taps (dim2 = 3): rows ix - 2 .. ix + 3 and columns from colonne - 2.
                        // At offset 0 the weights are 0, 0, 1, 0, 0, 0, so the first pass again
                        // reads only the column itself.
                        this.intpol_spline32(x2, ref coeff);
                        jx = ix + 1 - dim2;
                        jy = jy + 1 - dim2;
                        for (k2 = 0; k2 < dim; k2++)
                        {
                            sum = 0.0;
                            for (l = 0; l < dim; l++)
                            {
                                w = coeff[l];
                                int yy = Math.Min((jy + l), imax1);
                                int xx = Math.Min((jx + k2), jmax1);
                                yy = Math.Max(yy, 0);
                                xx = Math.Max(xx, 0);
                                inow = yy + xx * imax;
                                sum += (p.pic[inow] * w);
                            }
                            column[k2] = sum;
                        }
                        yref = yref - ix;
                        this.intpol_spline32(yref, ref coeff);

                        sum = 0.0;
                        for (l = 0; l < dim; l++)
                        {
                            w = coeff[l];
                            sum += (column[l] * w);
                        }
                        yline[k] = (int)(sum + 0.5);
                    }
                    else if (line == 4)
                    {
                        const int dim = 16;
                        double x2;
                        double[] coeff = new double[16 * 16];
                        double[] column = new double[16 * 16];
                        double sum, w;
                        int ix, jx, jy, k2, l;
                        int dim2 = dim / 2;

                        jy = (int)Math.Floor(x);
                        x2 = 0;
                        ix = (int)Math.Floor(yref);
                        // Sixteen taps (dim2 = 8): rows ix - 7 .. ix + 8. At offset 0 the windowed
                        // sinc is 1 at tap 7, which is colonne, and zero up to rounding elsewhere.
                        this.intpol_sinc(x2, ref coeff, dim);
                        jx = ix + 1 - dim2;
                        jy = jy + 1 - dim2;
                        for (k2 = 0; k2 < dim; k2++)
                        {
                            sum = 0.0;
                            for (l = 0; l < dim; l++)
                            {
                                w = coeff[l];
                                int yy = Math.Min((jy + l), imax1);
                                int xx = Math.Min((jx + k2), jmax1);
                                yy = Math.Max(yy, 0);
                                xx = Math.Max(xx, 0);
                                inow = yy + xx * imax;
                                sum += (p.pic[inow] * w);
                            }
                            column[k2] = sum;
                        }
                        yref = yref - ix;
                        this.intpol_sinc(yref, ref coeff, dim);

                        sum = 0.0;
                        for (l = 0; l < dim; l++)
                        {
                            w = coeff[l];
                            sum += (column[l] * w);
                        }
                        yline[k] = (int)(sum + 0.5);
                    }
                }
                j++;
                k++;
            }

            // Writes the buffered column back, overwriting every row of column i, including the
            // rows left at 0.
            j = 0;
            while (j < jmax)
            {
                inow = j * imax + i;
                p.pic[inow] = yline[j];
                j++;
            }
        }

        /// <summary>
        /// Two-tap linear weights for a fractional offset x in [0, 1]: a[0] weights the lower
        /// sample and a[1] the upper; they sum to 1.
        /// </summary>
        private void intpol_bilin(double x, ref double[] a)
        {
            a[1] = x;
            a[0] = 1.0 - x;
        }

        /// <summary>
        /// Inner piece of the Keys cubic convolution kernel with a = -0.5, for 0 &lt;= x &lt;= 1:
        /// (a + 2)x^3 - (a + 3)x^2 + 1. It is 1 at x = 0 and 0 at x = 1.
        /// </summary>
        private double cubic01(double x)
        {
            double a = 0.0 - 0.5;
            return (((a + 2.0) * x - (a + 3.0)) * x - 0.0) * x + 1.0;
        }

        /// <summary>
        /// Outer piece for 1 &lt;= x &lt;= 2: a x^3 - 5a x^2 + 8a x - 4a, which equals a(x - 1)(x -
        /// 2)^2. It is zero at x = 1 and x = 2 and negative in between for a = -0.5.
        /// </summary>
        private static double cubic12(double x)
        {
            double a = 0.0 - 0.5;
            return ((a * x - 5.0 * a) * x + 8.0 * a) * x - 4.0 * a;
        }

        /// <summary>
        /// Fills a[0..3] for samples at distances 1 + x, x, 1 - x and 2 - x from the target, with x
        /// in [0, 1). Example x = 0.5: -0.0625, 0.5625, 0.5625, -0.0625, summing to 1.
        /// </summary>
        private void intpol_cubic(double x, ref double[] a)
        {

            a[3] = cubic12(2.0 - x);
            a[2] = cubic01(1.0 - x);
            a[1] = cubic01(x);
            a[0] = cubic12(x + 1.0);
        }

        /// <summary>
        /// Four-tap piecewise cubic spline weights for a fractional offset x in [0, 1]. x = 0 gives
        /// 0, 1, 0, 0 and x = 1 gives 0, 0, 1, 0, so a[1] and a[2] are the two samples bracketing
        /// the target.
        /// </summary>
        private void intpol_spline16(double x, ref double[] a)
        {

            a[3] = ((1.0 / 3.0 * x - 1.0 / 5.0) * x - 4.0 / 30.0) * x;
            a[2] = ((6.0 / 5.0 - x) * x + 4.0 / 5.0) * x;
            a[1] = ((x - 9.0 / 5.0) * x - 1.0 / 5.0) * x + 1.0;
            a[0] = ((-1.0 / 3.0 * x + 4.0 / 5.0) * x - 7.0 / 15.0) * x;
        }

        /// <summary>
        /// Six-tap spline weights, with a[2] and a[3] bracketing the target. x = 0 gives a[2] = 1
        /// and the rest 0; x = 1 gives a[3] = 1 and a[2] = 0.
        /// </summary>
        private void intpol_spline32(double x, ref double[] a)
        {
            a[5] = (((-5.0 / 55.0) * x + 12.0 / 209.0) * x + 7.0 / 209.0) * x;
            a[4] = ((30.0 / 55.0 * x - 72.0 / 209.0) * x - 42.0 / 209.0) * x;
            a[3] = ((-65.0 / 55.0 * x + 288.0 / 209.0) * x + 168.0 / 209.0) * x;
            a[2] = ((65.0 / 55.0 * x - 453.0 / 209.0) * x - 3.0 / 209.0) * x + 1.0;
            a[1] = ((-30.0 / 55.0 * x + 270.0 / 209.0) * x - 156.0 / 209.0) * x;
            a[0] = ((5.0 / 55.0 * x - 45.0 / 209.0) * x + 26.0 / 209.0) * x;
        }

        /// <summary>
        /// sinc0 = sinc(x*PI)
        /// </summary>
        private double sinc0(double x)
        {
            // Normalized sinc; the x = 0 branch returns the limit 1 instead of dividing by zero.
            x *= Math.PI;
            if (x != 0.0)
                return Math.Sin(x) / x;
            else return 1.0;
        }


        /// <summary>
        /// Fills ndim weights of a sinc multiplied by a sinc window stretched to ndim / 2 (Lanczos
        /// form). The first ndim / 2 entries use distances ndim/2 - 1 + x down to x; the rest use 1
        /// - x up to ndim/2 - x. With ndim = 16 and x = 0.25, a[7] is at distance 0.25 and a[8] at
        /// 0.75.
        /// </summary>
        private void intpol_sinc(double x, ref double[] a, int ndim)
        {
            int i = 0;
            double x2;

            x2 = ndim / 2 - 1.0 + x;
            while (i < ndim / 2)
            {
                a[i++] = sinc0(x2) * sinc0(x2 / (ndim / 2));
                x2 -= 1.0;
            }
            x2 = 1.0 - x;
            while (i < ndim)
            {
                a[i++] = sinc0(x2) * sinc0(x2 / (ndim / 2));
                x2 += 1.0;
            }
        }

        /// <summary>
        /// Correction de la courbure
        /// La correction doit etre independante de la table de dispersion et le resultat la plus proche possible de ce qu'on obtient sur le ciel
        /// </summary>
        public bool Smile(ref IMAGE p, int y0, double radius, bool flag_interpol)
        {
            int j;
            double y, delta;
            int jmax;

            jmax = p.jmax;
            // A zero radius would divide by zero in the formula below, so it is refused with a
            // localized message box and false. A negative radius passes and reverses the sign of
            // every shift.
            if (radius == 0.0)
            {
                if (Global.LANGUE == "FR")
                {
                    System.Windows.Forms.MessageBox.Show("Le rayon de courbure est incorrect.", Global.APPLICATION,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Hand);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Invalid radius.", Global.APPLICATION,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Hand);
                }
                return false;
            }
            for (j = 0; j < jmax; j++)
            {
                // y is the distance from the reference row with rows counted from 1: the row where
                // j + 1 == y0 gets y = 0 and no shift.
                y = j + 1 - y0;
                // Only even powers appear, so rows the same distance above and below y0 get the
                // same shift. Example: radius = 1000 and y = 100 give 5 + 0.0125 + 0.0003125,
                // about 5.013 pixels.
                delta = y * y / 2.0 / radius + Math.Pow(y, 4.0) / 8.0 / Math.Pow(radius, 3.0) + 5.0 * Math.Pow(y, 6.0) / 16.0 / Math.Pow(radius, 5.0);
                // Each row is moved in place by delta through translate_line22; flag_interpol is
                // passed straight through.
                this.translate_line22(ref p, j, delta, flag_interpol);
            }
            return true;
        }

        /// <summary>
        /// Single-file form: reads path + nom_entree + Global.FITS, corrects it, and writes path +
        /// nom_sortie + Global.FITS. The output uses the header argument, not the one just loaded
        /// into header_tmp. Only a failed load or write returns false.
        /// </summary>
        public bool Smile(String path, String nom_entree, String nom_sortie, FITS_2D header, int y0, double radius, bool flag_interpol)
        {
            FileIO f = new FileIO();
            String nom;

            // IMAGE is a struct (its fields are assigned on an unassigned local), so it must be
            // fully assigned before it can be passed by ref to LoadImage.
            IMAGE p;
            p.pic = null;
            p.date = null;
            p.imax = 0;
            p.jmax = 0;
            p.jd = 0.0;
            p.exposure = 0.0;
            p.sh = 4095;
            p.sb = 0;

            nom = path + nom_entree + Global.FITS;
            if (!f.LoadImage(nom, ref p, ref header_tmp))
            {
                return false;
            }
            Smile(ref p, y0, radius, flag_interpol);
            nom = path + nom_sortie + Global.FITS;
            if (!f.writeFits32(nom, p, header))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Batch form over files nom_entree1 .. nom_entreeN (N = nombre), each written to
        /// nom_sortie with the same index. It returns false at the first file that fails to load or
        /// write; outputs already written stay on disk.
        /// </summary>
        public bool Smile2(String path, String nom_entree, String nom_sortie, int nombre, FITS_2D header, int y0, double radius, bool flag_interpol, System.Windows.Forms.TextBox txtOut)
        {
            FileIO f = new FileIO();
            String nom1, nom2;

            for (int i = 1; i <= nombre; i++)
            {
                nom1 = path + nom_entree + System.Convert.ToString(i) + Global.FITS;
                // A fresh IMAGE is built on each iteration, so nothing from the previous frame
                // carries over.
                IMAGE p;
                p.pic = null;
                p.date = null;
                p.imax = 0;
                p.jmax = 0;
                p.jd = 0.0;
                p.exposure = 0.0;
                p.sh = 4095;
                p.sb = 0;
                if (!f.LoadImage(nom1, ref p, ref header_tmp))
                {
                    return false;
                }
                Smile(ref p, y0, radius, flag_interpol);
                nom2 = path + nom_sortie + System.Convert.ToString(i) + Global.FITS;
                if (!f.writeFits32(nom2, p, header)) return false;
                // Each input/output pair is logged and the box scrolled to the end; DoEvents lets
                // the form repaint during long batches.
                txtOut.Text += nom1 + " ---> " + nom2 + System.Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

            }
            txtOut.Text += " Ok. " + System.Environment.NewLine;
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
            return true;
        }

        /// <summary>
        /// correction du smile polynomial
        /// </summary>
        public bool SmileSlant_correct(String path, String nom_entree, String nom_sortie, int nombre, FITS_2D header,
                                                double A0, double A1, double A2, bool flag_interpol, System.Windows.Forms.TextBox txtOut)
        {
            FileIO f = new FileIO();
            // translate_line22 is called on this separate Processing instance, not on this.
            Processing p = new Processing();
            String nom1, nom2;

            IMAGE q;
            int h;
            q.pic = null;
            q.date = null;
            q.imax = 0;
            q.jmax = 0;
            q.jd = 0.0;
            q.exposure = 0.0;
            q.sh = 4095;
            q.sb = 0;

            // Only the single file numbered nombre is read and written.
            nom1 = path + nom_entree + System.Convert.ToString(nombre) + Global.FITS;
            if (!f.LoadImage(nom1, ref q, ref header_tmp)) return false;

            // The reference row is the middle row; q.jmax / 2 is integer division, so a height of
            // 201 gives 100.
            double yref = q.jmax / 2;
            double dref = A0 + yref * A1 + yref * yref * A2;
            for (h = 0; h < q.jmax; h++)
            {
                double y = h;
                // disp evaluates A0 + A1 h + A2 h^2 at the 0-based row h, and shifting by dref -
                // disp brings every row to the displacement of the middle row, so A0 cancels out.
                // Example: A1 = 0.01, A2 = 0.0001, jmax = 200 give dref - A0 = 2; row 0 gets delta
                // = 2 and row 100 gets 0.
                double disp = A0 + y * A1 + y * y * A2;
                double delta = dref - disp;
                p.translate_line22(ref q, h, delta, flag_interpol);
            }

            nom2 = path + nom_sortie + System.Convert.ToString(nombre) + Global.FITS;
            if (!f.writeFits32(nom2, q, header)) return false;
            txtOut.Text += nom1 + " ---> " + nom2 + System.Environment.NewLine;
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();

            txtOut.Text += "OK." + System.Environment.NewLine;
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
            return true;
        }

        /// <summary>
        /// Chains three file-based steps on the output name. Slanty goes from nom_entree to
        /// nom_sortie, then scale2D rewrites nom_sortie in place with facteur_x and facteur_y, then
        /// appel_center3 optionally runs on the same file. Returns false only when the first load
        /// fails.
        /// </summary>
        public bool ScanGeometrie(String path, String nom_entree, String nom_sortie, FITS_2D header, double facteur_x, double facteur_y, 
                                                                        double slant_angle, bool flag_circle, System.Windows.Forms.TextBox txtOut)
        {
            FileIO f = new FileIO();
            String nom;

            IMAGE q;
            q.pic = null;
            q.date = null;
            q.imax = 0;
            q.jmax = 0;
            q.jd = 0.0;
            q.exposure = 0.0;
            q.sh = 4095;
            q.sb = 0;

            nom = path + nom_entree + Global.FITS;
            if (!f.LoadImage(nom, ref q, ref header_tmp))
                return false;

            // Half the image width becomes the reference passed to Slanty as x0.
            int y0 = q.imax / 2;

            if (Global.LANGUE == "FR")
            {
                txtOut.Text += "Correction du slant...\r\n";
            }
            else
            {
                txtOut.Text += "Slant correction..." + nom + "\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
            // Slanty reloads the input from disk and writes nom_sortie; interpolation is forced on
            // here.
            this.Slanty(path, nom_entree, nom_sortie, header, y0, slant_angle, true);

            int imax_out = 0, jmax_out = 0;
            // header is passed by ref, so any change scale2D makes to it reaches appel_center3.
            this.scale2D(path, nom_sortie, nom_sortie, 2, facteur_x, facteur_y, 1, ref imax_out, ref jmax_out, ref header, txtOut);

            if (flag_circle)
            {
                Processing3 p3 = new Processing3();
                p3.appel_center3(path, nom_sortie, nom_sortie, ref header, txtOut);
            }

            return true;
        }    


        /// <summary>
        /// Extraction d'un temoin de largeur 1 ou 3 pixels dans une serie de scans
        /// </summary>
        public bool Scan2Fits(String path, String nom_entree, String nom_sortie, int nombre, FITS_2D header, int x0, bool somme, System.Windows.Forms.TextBox txtOut)
        {
            FileIO f = new FileIO();
            String nom;
            int imax = 0;
            int jmax = 0;
            int bitpix = 0;

            nom = path + nom_entree + "1" + Global.FITS;
            // The dimensions come from frame 1's header and are used for every frame, so all
            // frames are expected to match that width and height.
            if (!f.GetFitsHeaderInfo(nom, ref bitpix, ref imax, ref jmax, 1)) return false;
            int[] temp = new int[jmax];
            // The output image is nombre columns by jmax rows; frame i fills column i - 1.
            int[] image = new int[nombre * jmax];
            IMAGE q;
            q.pic = null;
            q.date = null;
            q.imax = 0;
            q.jmax = 0;
            q.jd = 0.0;
            q.exposure = 0.0;
            q.sh = 4095;
            q.sb = 0;


            for (int i = 1; i <= nombre; i++)
            {
                // DoEvents runs before the StopPgm test so a queued stop click can set the flag;
                // stopping returns false without writing any output.
                System.Windows.Forms.Application.DoEvents();
                if (Form1.StopPgm)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Arrêt utilisateur." + System.Environment.NewLine;
                    }
                    else
                    {
                        txtOut.Text += "User stop." + System.Environment.NewLine;
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                    return false;
                }
                nom = path + nom_entree + System.Convert.ToString(i) + Global.FITS;
                if (!f.LoadImage(nom, ref q, ref header_tmp)) return false;
                // x0 is 1-based: single mode reads index x0 - 1. The 3-pixel mode averages 1-based
                // columns x0 - 1, x0 and x0 + 1 with integer division, so 10, 11, 13 gives 11. It
                // stays within the row only when 2 <= x0 <= imax - 1.
                if (!somme)
                {
                    for (int j = 0; j < jmax; j++)
                    {
                        temp[j] = q.pic[j * imax + (x0 - 1)];
                    }
                }
                else
                {
                    for (int j = 0; j < jmax; j++)
                    {
                        temp[j] = (q.pic[j * imax + (x0 - 2)] + q.pic[j * imax + (x0 - 1)] + q.pic[j * imax + (x0)]) / 3;
                    }
                }

                for (int j = 0; j < jmax; j++)
                {
                    // Row-major write: with nombre = 3, frame 2's value for row j lands at index 1
                    // + 3j.
                    image[(i - 1) + (j * nombre)] = temp[j];
                }
                txtOut.Text += (nom + System.Environment.NewLine);
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
            }
            // q is reused as the output: its pixels become a copy of image and its size becomes
            // nombre by jmax before writing.
            q.pic = new int[nombre * jmax];
            q.imax = nombre;
            q.jmax = jmax;
            image.CopyTo(q.pic, 0);

            nom = path + nom_sortie + Global.FITS;
            if (!f.writeFits32(nom, q, header)) return false;
            txtOut.Text += " -----> " + nom + System.Environment.NewLine;
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();

            txtOut.Text += " Ok. " + System.Environment.NewLine;
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
            return true;
        }

        /// <summary>
        /// extraction d'un spectre
        /// </summary>
        public bool Scan2Fits_quick(string path, string nom_entree, string nom_sortie, int nombre, FITS_2D header, int[] tableX, bool somme, System.Windows.Forms.TextBox txtOut)
        {
            // Same assembly as Scan2Fits, but the sampled column varies per row through tableX.
            FileIO f = new FileIO();
            string nom;
            int imax = 0;
            int jmax = 0;
            int bitpix = 0;

            nom = path + nom_entree + "1" + Global.FITS;
            if (!f.GetFitsHeaderInfo(nom, ref bitpix, ref imax, ref jmax, 1)) return false;
            int[] temp = new int[jmax];
            int[] image = new int[nombre * jmax];
            IMAGE q;
            q.pic = null;
            q.date = null;
            q.imax = 0;
            q.jmax = 0;
            q.jd = 0.0;
            q.exposure = 0.0;
            q.sh = 4095;
            q.sb = 0;
            for (int i = 1; i <= nombre; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                if (Form1.StopPgm)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Arrêt utilisateur." + System.Environment.NewLine;
                    }
                    else
                    {
                        txtOut.Text += "User stop." + System.Environment.NewLine;
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                    return false;
                }
                nom = path + nom_entree + System.Convert.ToString(i) + Global.FITS;
                if (!f.LoadImage(nom, ref q, ref header_tmp)) return false;
                if (!somme)
                {
                    for (int j = 0; j < jmax; j++)
                    {
                        // tableX[j] is used directly as an index, so it is 0-based here, unlike x0
                        // in Scan2Fits; tableX needs at least jmax entries.
                        temp[j] = q.pic[j * imax + tableX[j]];
                    }
                }
                else
                {
                    for (int j = 0; j < jmax; j++)
                    {
                        // The averaging mode reads columns tableX[j] - 1 .. tableX[j] + 1 and
                        // divides by 3 with integer division.
                        temp[j] = (q.pic[j * imax + tableX[j] - 1] + q.pic[j * imax + tableX[j]] + q.pic[j * imax + tableX[j] + 1]) / 3;
                    }
                }

                for (int j = 0; j < jmax; j++)
                {
                    image[(i - 1) + (j * nombre)] = temp[j];
                }
                txtOut.Text += (nom + System.Environment.NewLine);
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
            }
            q.pic = new int[nombre * jmax];
            q.imax = nombre;
            q.jmax = jmax;
            image.CopyTo(q.pic, 0);

            nom = path + nom_sortie + Global.FITS;
            if (!f.writeFits32(nom, q, header)) return false;
            txtOut.Text += " -----> " + nom + System.Environment.NewLine;
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();

            txtOut.Text += " Ok. " + System.Environment.NewLine;
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
            return true;
        }

        /// <summary>
        /// Per-row shear: row j moves by (j + 1 - y0) * tan(alpha), with alpha in degrees, through
        /// translate_line. Example: alpha = 1, y0 = 100, j = 149 give y = 50 and delta of about
        /// 0.873. It always returns true.
        /// </summary>
        public bool Slant(ref IMAGE p, int y0, double alpha, bool flag_interpol)
        {
            int j, jmax;
            double y, delta;

            jmax = p.jmax;
            double a0 = alpha * Math.PI / 180.0;
            for (j = 0; j < jmax; j++)
            {
                y = j + 1 - y0;
                delta = y * Math.Tan(a0);
                translate_line(ref p, j, delta, flag_interpol);
            }
            return true;
        }

        /// <summary>
        /// Shears at doubled horizontal resolution: the image is enlarged in x, each row is shifted
        /// by a proportionally larger amount, then the image is reduced in x back to the original
        /// area.
        /// </summary>
        public bool Slant2(ref IMAGE p, int y0, double alpha, bool flag_interpol)
        {
            int imax, jmax;
            double hor_scale, vert_scale;
            int factorX;
            int imax_new, jmax_new;
            int areax, areay;
            int j;
            double y, alpharad, delta;

            imax = p.imax;
            jmax = p.jmax;
            double a0 = alpha * Math.PI / 180.0;

            hor_scale = 2;
            vert_scale = 1;

            // With hor_scale = 2 and vert_scale = 1, factorX is 1 and the test below fails (2 !=
            // 1). The branch taken is therefore agran2 with scales 2 and 1.
            factorX = (int)(Math.Min(hor_scale, vert_scale));

            imax_new = (int)0;
            jmax_new = (int)0;

            areax = (int)(Math.Floor(hor_scale * imax));
            areay = (int)(Math.Floor(vert_scale * jmax));
            // Equal integer scales go straight to agran3. Otherwise agran2 handles the remaining
            // ratio, followed by agran3 for the integer factor when that factor exceeds 1.
            if ((hor_scale == factorX) && (vert_scale == hor_scale))
            {
                if (!agran3(ref p, factorX, imax, jmax, areax, areay, ref imax_new, ref jmax_new)) return false;
                p.imax = imax_new;
                p.jmax = jmax_new;
            }
            else
            {
                hor_scale /= factorX;
                vert_scale /= factorX;
                if (factorX == 1)
                {
                    if (!agran2(ref p, hor_scale, vert_scale, imax, jmax, areax, areay, ref imax_new, ref jmax_new)) return false;
                    p.imax = imax_new;
                    p.jmax = jmax_new;
                }
                else
                {
                    int areax1 = (int)(Math.Floor(hor_scale * imax));
                    int areay1 = (int)(Math.Floor(vert_scale * jmax));
                    if (!agran2(ref p, hor_scale, vert_scale, imax, jmax, areax1, areay1, ref imax_new, ref jmax_new)) return false;
                    p.imax = imax_new;
                    p.jmax = jmax_new;
                    if (!agran3(ref p, factorX, imax_new, jmax_new, areax, areay, ref imax_new, ref jmax_new)) return false;
                    p.imax = imax_new;
                    p.jmax = jmax_new;
                }
            }

            for (j = 0; j < p.jmax; j++)
            {
                y = j + 1 - y0;
                // The shift is scaled by hor_scale because columns are hor_scale times narrower
                // after enlargement: 0.873 original pixels become 1.746 enlarged columns.
                alpharad = hor_scale * y * Math.Tan(a0);
                delta = alpharad;
                translate_line(ref p, j, delta, flag_interpol);
            }

            // The reduction applies 1 / hor_scale = 0.5 in x and leaves y unchanged, targeting the
            // original imax by jmax.
            hor_scale = 1.0 / hor_scale;
            vert_scale = 1.0;
            imax_new = 0;
            jmax_new = 0;
            areax = imax;
            areay = jmax;
            if (!reduc2(ref p, hor_scale, vert_scale, p.imax, p.jmax, areax, areay, ref imax_new, ref jmax_new)) return false;
            return true;
        }

        /// <summary>
        /// Single-file wrapper around Slant(ref ...): load, shear with translate_line, write with
        /// the given header; returns false if any step fails.
        /// </summary>
        public bool Slant(String path, String nom_entree, String nom_sortie, FITS_2D header, int y0, double alpha, bool flag_interpol)
        {
            FileIO f = new FileIO();
            String nom;

            IMAGE p;
            p.pic = null;
            p.date = null;
            p.imax = 0;
            p.jmax = 0;
            p.jd = 0.0;
            p.exposure = 0.0;
            p.sh = 4095;
            p.sb = 0;

            nom = path + nom_entree + Global.FITS;
            if (!f.LoadImage(nom, ref p, ref header_tmp))
            {
                return false;
            }
            if (!Slant(ref p, y0, alpha, flag_interpol)) return false;
            nom = path + nom_sortie + Global.FITS;
            if (!f.writeFits32(nom, p, header))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same wrapper for Slant22(ref ...), which moves rows with translate_line22.
        /// </summary>
        public bool Slant22(String path, String nom_entree, String nom_sortie, FITS_2D header, int y0, double alpha, bool flag_interpol)
        {
            FileIO f = new FileIO();
            String nom;

            IMAGE p;
            p.pic = null;
            p.date = null;
            p.imax = 0;
            p.jmax = 0;
            p.jd = 0.0;
            p.exposure = 0.0;
            p.sh = 4095;
            p.sb = 0;

            nom = path + nom_entree + Global.FITS;
            if (!f.LoadImage(nom, ref p, ref header_tmp))
            {
                return false;
            }
            if (!Slant22(ref p, y0, alpha, flag_interpol)) return false;
            nom = path + nom_sortie + Global.FITS;
            if (!f.writeFits32(nom, p, header))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Same wrapper for Slanty(ref ...); x0 is passed through as its reference.
        /// </summary>
        public bool Slanty(String path, String nom_entree, String nom_sortie, FITS_2D header, int x0, double alpha, bool flag_interpol)
        {
            FileIO f = new FileIO();
            string nom;

            IMAGE p;
            p.pic = null;
            p.date = null;
            p.imax = 0;
            p.jmax = 0;
            p.jd = 0.0;
            p.exposure = 0.0;
            p.sh = 4095;
            p.sb = 0;

            nom = path + nom_entree + Global.FITS;
            if (!f.LoadImage(nom, ref p, ref header_tmp))
            {
                return false;
            }

            if (!Slanty(ref p, x0, alpha, flag_interpol)) return false;

            nom = path + nom_sortie + Global.FITS;
            if (!f.writeFits32(nom, p, header))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Correction du slant
        /// </summary>
        /// <param name="flag_interpol">flag d'interpolation ou non</param>
        public bool Slant22(ref IMAGE p, int y0, double alpha, bool flag_interpol)
        {
            // Same shear formula as Slant, but rows are moved with translate_line22, the shifter
            // also used by Smile and Slanty.
            int j, jmax;
            double y, delta, d;

            jmax = p.jmax;
            double a0 = alpha * Math.PI / 180.0;
            for (j = 0; j < jmax; j++)
            {
                y = j + 1 - y0;
                d = Math.Tan(a0);
                delta = y * d;
                this.translate_line22(ref p, j, delta, flag_interpol);
            }
            return true;
        }

        public bool Slanty(ref IMAGE p, int x0, double alpha, bool flag_interpol)
        {
            int j, jmax;
            double y, delta;

            // The row shear runs between two Mirrorxy calls: the shifts act on the rows of the
            // first Mirrorxy result, and the image passes through Mirrorxy again before returning.
            // x0 plays the role y0 has in Slant22.
            this.Mirrorxy(ref p);
            // jmax is read after the first Mirrorxy, so it is the row count of that result.
            jmax = p.jmax;
            double a0 = alpha * Math.PI / 180.0;
            for (j = 0; j < jmax; j++)
            {
                y = j + 1 - x0;
                double dy = Math.Tan(a0);
                delta = y * dy;
                this.translate_line22(ref p, j, delta, flag_interpol);
            }
            this.Mirrorxy(ref p);
            return true;
        }


        /// <summary>
        /// Batch form of Slant over numbered files; returns false at the first file that fails to
        /// load, shear or write.
        /// </summary>
        public bool Slant3(String path, String nom_entree, String nom_sortie, int nombre, FITS_2D header, int y0, double angle, bool flag_interpol, System.Windows.Forms.TextBox txtOut)
        {
            FileIO f = new FileIO();

            string nom1, nom2;

            for (int i = 1; i <= nombre; i++)
            {
                nom1 = path + nom_entree + System.Convert.ToString(i) + Global.FITS;
                IMAGE q;
                q.pic = null;
                q.date = null;
                q.imax = 0;
                q.jmax = 0;
                q.jd = 0.0;
                q.exposure = 0.0;
                q.sh = 4095;
                q.sb = 0;
                if (!f.LoadImage(nom1, ref q, ref header_tmp))
                {
                    return false;
                }
                if (!Slant(ref q, y0, angle, flag_interpol)) return false;
                nom2 = path + nom_sortie + System.Convert.ToString(i) + Global.FITS;
                if (!f.writeFits32(nom2, q, header)) return false;
                txtOut.Text += nom1 + " ---> " + nom2 + System.Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
            }

            txtOut.Text += " Ok. " + System.Environment.NewLine;
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
            return true;
        }

        /// <summary>
        /// Divides each row of nom_entree by a factor taken from a reference image: the reference's
        /// mean over 1-based columns x1..x2, divided by coef, when that mean exceeds seuil. Results
        /// are rounded and written to nom_sortie.
        /// </summary>
        public bool CorrectTransversalium(String path, String nom_entree, String nom_ref, String nom_sortie, FITS_2D header, int x1, int x2, int seuil, double coef)
        {
            FileIO f = new FileIO();
            String nom;

            IMAGE p;
            p.pic = null;
            p.date = null;
            p.imax = 0;
            p.jmax = 0;
            p.jd = 0.0;
            p.exposure = 0.0;
            p.sh = 4095;
            p.sb = 0;

            // The bounds are swapped so x1 <= x2, allowing them to be given in either order.
            if (x1 > x2)
            {
                int temp = x1;
                x1 = x2;
                x2 = temp;
            }

            nom = path + nom_ref + Global.FITS;
            if (!f.LoadImage(nom, ref p, ref header_tmp))
            {
                return false;
            }
            int jmax = p.jmax;
            // Both bounds are 1-based and must lie within 1..imax of the reference image.
            if (x1 < 1 || x1 > p.imax || x2 < 1 || x2 > p.imax)
            {
                if (Global.LANGUE == "FR")
                {
                    System.Windows.Forms.MessageBox.Show("Coordonnées X incorrectes.", Global.APPLICATION,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Hand);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Unvalid X-coordinates.", Global.APPLICATION,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Hand);
                }
                return false;
            }
            double[] transversarium_norma = new double[p.jmax];
            // imax here is the count of averaged columns as a double, so sum / imax is a
            // floating-point mean; x1 = 10 and x2 = 19 give 10 columns.
            double imax = x2 - x1 + 1;
            for (int j = 0; j < p.jmax; j++)
            {
                int i0 = j * p.imax;
                double sum = 0;
                for (int i = x1 - 1; i < x2; i++)
                {
                    sum += p.pic[i0 + i];
                }
                // Rows whose mean is at or below seuil get divisor 1 and stay unchanged. Example:
                // a mean of 2000 with coef 1000 gives 2, so a pixel of 1500 becomes 750.
                if ((sum / imax) > seuil)
                {
                    transversarium_norma[j] = (sum / imax) / coef;
                }
                else transversarium_norma[j] = 1;
            }

            nom = path + nom_entree + Global.FITS;
            // The input is loaded into the same IMAGE, replacing the reference pixels. Only the
            // row counts are compared, so the two widths may differ.
            if (!f.LoadImage(nom, ref p, ref header_tmp))
            {
                return false;
            }
            if (jmax != p.jmax)
            {
                if (Global.LANGUE == "FR")
                {
                    System.Windows.Forms.MessageBox.Show("Taille des images incompatible.", Global.APPLICATION,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Hand);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Unvalid images size.", Global.APPLICATION,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Hand);
                }
                return false;
            }

            for (int j = 0; j < p.jmax; j++)
            {
                int j0 = j * p.imax;
                for (int i = 0; i < p.imax; i++)
                {
                    // Adding 0.5 before the int cast rounds non-negative quotients to the nearest
                    // integer.
                    p.pic[j0 + i] = (int)((((double)p.pic[j0 + i]) / transversarium_norma[j]) + 0.5);
                }
            }

            nom = path + nom_sortie + Global.FITS;
            if (!f.writeFits32(nom, p, header))
            {
                return false;
            }
            return true;
        }

    }
}
