/*
 * Applies corrections to 2D integer images read from FITS files. It normalises each row of an
 * input image by a profile measured on a reference image, pads images with zero borders, and
 * shifts rows or columns by sub-pixel amounts to undo a tilt. It also builds and applies a
 * flat-field correction, and replaces listed pixels with a value taken from their eight
 * neighbours. Most public methods load with FileIO.LoadImage, change the IMAGE struct in memory,
 * then write with writeFits32, and return false as soon as any of these steps fails. LoadImage
 * fills the header_tmp field, while the header passed in by the caller is the one written out. The
 * continuum methods also save intermediate profiles as "@.dat", "@@.dat" and "@@@.dat" in the
 * working folder.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace dalsavan
{
    partial class Processing
    {

        #region Correction du continu 

        /// <summary>
        /// Builds one correction factor per row from the reference image and divides every pixel of
        /// the input image by its row's factor. Each factor is the row's raw sum over columns
        /// x1..x2 (1-based, inclusive) divided by the same profile smoothed along the rows with a
        /// Gaussian whose sigma is coef. Slow changes from row to row are kept and fast ones are
        /// removed. Example: a row sum of 110 against a smoothed 100 gives a factor of 1.1, so a
        /// pixel of 550 becomes 500.
        /// </summary>
        public bool CorrectTransversalium2(string path, string nom_entree, string nom_ref, string nom_sortie, FITS_2D header, int x1, int x2, double coef)
        {
            double coef_gauss = coef;
            FileIO fio = new FileIO();
            // Setting every field lets the local struct count as definitely assigned, so it can be
            // passed by ref to LoadImage.
            IMAGE p;
            p.pic = null; p.date = null;
            p.imax = 0; p.jmax = 0;
            p.jd = 0; p.exposure = 0;
            p.sh = 4095; p.sb = 0;
		
		    double[] prof = null;

		    string name = path + nom_ref + Global.FITS;
		    double[] prof_gauss;

		    // The header read from the file goes into header_tmp, so the caller's header is left
		    // as given and is the one written at the end.
		    if (!fio.LoadImage(name, ref p, ref header_tmp))
			    return (false);
		    // p is reused for the second load below, so the reference height is kept here to check
		    // the input image against it.
		    int n_line = p.jmax;

		    // Correction des coordonnées en X

            if (x1 > x2)
            {
                int x = x1;
                x1 = x2;
                x2 = x;
            }

            // Both bounds must lie in 1..imax because they are used as 1-based column numbers; the
            // message language follows Global.LANGUE.
            if ((x1 < 1) || (x1 > p.imax) || (x2 < 1) || (x2 > p.imax))
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Coordonnées X incorrectes.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Unvalid X-coordinates.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                return (false);
            }

		    prof = new double[p.jmax];
            prof_gauss = new double[p.jmax];
            double[] f = new double[p.jmax];
            // The kernel fits in these 900 slots only while 12*coef+1 stays at or below 900, that
            // is for coef up to about 74.9.
            double[] gauss = new double[900];

            // The kernel spans about six sigma on each side. Example: coef = 2 gives 25 taps,
            // already odd, so k_gauss = 12 and the taps cover offsets -12..+12.
            int n_gauss = (int)(12 * coef_gauss + 1);
            if (n_gauss < 3) n_gauss = 3;
            if (n_gauss % 2 == 0) n_gauss++;

            // k_gauss is the index of the centre tap; tap i weights the sample at offset i -
            // k_gauss.
            int k_gauss = (n_gauss - 1) / 2;
            if (k_gauss < 2) k_gauss = 2;

            // The weights are summed here and divided by the sum below so that they add up to 1,
            // which leaves a flat profile at the same level after smoothing.
            double som = 0;
            for (int i = 0; i < n_gauss; i++)
            {
                double e = i - k_gauss;
                gauss[i] = Math.Exp(-e * e / 2 / coef_gauss / coef_gauss);
                som += gauss[i];
            }
            for (int i = 0; i < n_gauss; i++)
            {
                gauss[i] = gauss[i] / som;
            }

            // maxi tracks the brightest single pixel in the column window over all rows, and maxt
            // tracks the largest row sum.
            int maxi = -1000;
            double maxt = -1000;
            for (int j = 0; j < p.jmax; j++)
            {
                int l = j * p.imax;
                double value = 0;
                for (int i = x1 - 1; i < x2; i++)
                {
                    value += p.pic[l + i];
                    if (p.pic[l + i] > maxi)
                        maxi = p.pic[l + i];
                }
                prof[j] = value;
                if (value > maxt)
                    maxt = value;
            }

            // Rescales the profile so its peak equals the brightest pixel. Example: maxi 4000 and
            // maxt 200000 give 0.02. prof_gauss is built from the scaled profile, so this factor
            // cancels in f and only changes the levels saved in the .dat files.
            double rapport = (double)maxi / maxt;
            for (int j = 0; j < p.jmax; j++)
            {
                prof[j] = rapport * prof[j];
            }

            // Writes the raw profile; a failed write stops the method before the input image is
            // read.
            name = path + "@.dat";
            if (!fio.SauveRawSpec(name, prof))
                return false;

            // Convolves the profile with the kernel, mirroring indices that fall outside the
            // profile without repeating the end sample. Example with jmax = 100: index -1 reads 1,
            // and index 101 reads 200 - 101 - 2 = 97.
            for (int j = 0; j < p.jmax; j++)
            {
                double val = 0;
                for (int i = 0; i < n_gauss; i++)
                {
                    int kj = j + i - k_gauss;
                    if (kj < 0) kj = -kj;
                    if (kj > (p.jmax - 1)) kj = 2 * p.jmax - kj - 2;
                    val += gauss[i] * prof[kj];
                }
                prof_gauss[j] = val;
            }

            name = path + "@@.dat";
            if (!fio.SauveRawSpec(name, prof_gauss))
                return false;

            // Each factor is raw over smoothed. Where the smoothed value is zero, a factor of 1
            // leaves that row unchanged.
            for (int j = 0; j < p.jmax; j++)
            {
                if (prof_gauss[j] != 0)
                {
                    f[j] = prof[j] / prof_gauss[j];
                }
                else
                {
                    f[j] = 1;
                }
            }

            name = path + "@@@.dat";
            if (!fio.SauveRawSpec(name, f))
                return false;

		    // Loading the input replaces the reference pixels in p and the contents of header_tmp.
		    name = path + nom_entree + Global.FITS;
		    if (!fio.LoadImage(name, ref p, ref header_tmp))
			    return (false);

		    // Only the row counts must match, because f is indexed by row alone; the widths may
		    // differ.
		    if (n_line != p.jmax)
		    {
			    if (Global.LANGUE == "FR")
			    {
				    MessageBox.Show("Taille des images incompatible.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
			    }
			    else
			    {
				    MessageBox.Show("Unvalid images size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
			    }
			    return (false);
		    }

		    // Divides each pixel by its row factor; the int cast truncates toward zero.
		    for (int j = 0; j < p.jmax; j++)
		    {
			    int l = j * p.imax;
			    for (int i = 0; i < p.imax; i++)
			    {
				    p.pic[l + i] = (int)(p.pic[l + i] / f[j]);
			    }
		    }

            // Writes with the header the caller passed in, not the one read from either file.
            name = path + nom_sortie + Global.FITS;
            if (!fio.writeFits32(name, p, header))
                return (false);


		    return true;

        }
        #endregion

        #region Extend : agrandissement avec des 0 autour de l'image

        /// <summary>
        /// Pads the image with dx zero columns on the left and on the right, and dy zero rows at
        /// the top and at the bottom. Example: a 100x50 image with dx=10 and dy=5 becomes 120x60,
        /// and source pixel (0,0) lands at index 5*120+10 = 610.
        /// </summary>
        public bool Extend(string path, string nom_entree, string nom_sortie, FITS_2D header, int dx, int dy)
        {
            FileIO fio = new FileIO();
            IMAGE p;
            p.pic = null; p.date = null;
            p.imax = 0; p.jmax = 0;
            p.jd = 0; p.exposure = 0;
            p.sh = 4095; p.sb = 0;

            string name = path + nom_entree + Global.FITS;
            if (!fio.LoadImage(name, ref p, ref header_tmp))
                return (false);

            int imax = p.imax;
            int jmax = p.jmax;

            int iextend = imax + 2 * dx;
            int jextend = jmax + 2 * dy;

            // Takes a copy because p.pic is replaced by the larger array just below.
            int[] pic = new int[imax * jmax];
            p.pic.CopyTo(pic, 0);

            // A new int array starts filled with zeros, which supplies the border; only the
            // interior is written below.
            p.pic = new int[iextend * jextend];
            p.imax = iextend;
            p.jmax = jextend;

            for (int j = 0; j < jmax; j++)
            {
                for (int i = 0; i < imax; i++)
                {
                    int k = j * imax + i;
                    // Row j moves down by dy and column i moves right by dx, using the new row
                    // width iextend.
                    int kextend = (j + dy) * iextend + i + dx;
                    p.pic[kextend] = pic[k];
                }
            }

            name = path + nom_sortie + Global.FITS;
            if (!fio.writeFits32(name, p, header))
                return (false);

            return (true);
        }
        #endregion

        #region Correction du continu TransversaliumPro v2

        /// <summary>
        /// Corrects the input image row by row using a level measured on the reference image.
        /// Window bounds come from detect_bord. Each row's level is either the value hmedian
        /// returns for the window pixels above a threshold, or the window maximum when too few
        /// pixels pass. A polynomial of degree order is fitted over the thresholded rows, and each
        /// row's factor is its measured level divided by the fitted value.
        /// </summary>
        public bool CorrectTransversalium3(string path, string nom_entree, string nom_ref, string nom_sortie, FITS_2D header, int border, int order, TextBox txtOut)
        {
            FileIO fio = new FileIO();
            Processing3 pro = new Processing3();

            // order is kept in 1..8 because coef below has nine slots, one per power of the row
            // index from 0 to 8; border is kept in -15..15.
            if (order > 8)
                order = 8;
            if (order < 1)
                order = 1;
            if (border > 15)
                border = 15;
            if (border < -15)
                border = -15;

            int x1 = 0, x2 = 0;
            // detect_bord is called once with 0 and once with 1 (passing border) to get the two
            // pairs of bounds. These are used below as 1-based inclusive limits. header goes in by
            // ref, and its value after these calls is the one written at the end.
            pro.detect_bord(path, nom_ref, 0, 0, ref x1, ref x2, ref header);

            int y1 = 0, y2 = 0;
            pro.detect_bord(path, nom_ref, 1, border, ref y1, ref y2, ref header);

            txtOut.Text += "X1 = " + x1.ToString() + "     X2 = " + x2.ToString() + "\r\n";
            txtOut.Text += "Y1 = " + y1.ToString() + "     Y2 = " + y2.ToString() + "\r\n";

            // Scrolls the log to its end, and DoEvents lets the window repaint while the work
            // continues on the UI thread.
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();
            
            string name = path + nom_ref + Global.FITS;

            IMAGE p;
            p.pic = null; p.date = null;
            p.imax = 0; p.jmax = 0;
            p.jd = 0; p.exposure = 0;
            p.sh = 4095; p.sb = 0;

            if (!fio.LoadImage(name, ref p, ref header_tmp))
                return (false);
            int n_line = p.jmax;

            // f1 and f each hold one entry per row from y1 to y2, so entry n matches row y1-1+n.
            double[] f1 = new double[y2 - y1 + 1];
            double[] f = new double[y2 - y1 + 1];

            // Rows outside y1..y2 keep a factor of 1 and are left unchanged when the input is
            // divided.
            double[] c = new double[p.jmax];
            for (int j = 0; j < p.jmax; j++)
            {
                c[j] = 1;
            }

            int x = (x2 + x1) / 2;
            int y = (y2 + y1) / 2;

            // The reference level is the mean of the centre pixel and the four pixels 25 steps
            // above, below, left and right of it. The centre must therefore be at least 25 pixels
            // from every edge.
            double val = (p.pic[y * p.imax + x] + p.pic[(y + 25) * p.imax + x] + p.pic[(y - 25) * p.imax + x] + p.pic[y * p.imax + x + 25] + p.pic[y * p.imax + x - 25]) / 5.0;

            double low = 0.2;
            // Pixels above 20% of the reference level count as part of the lit area. Example: val
            // 5000 gives lim 1000.
            double lim = low * val;

            double[] yp0 = new double[p.jmax];
            double[] xp0 = new double[p.jmax];
            double[] wp0 = new double[p.jmax];

            // m counts only the rows given to the fit, while n counts every row from y1 to y2.
            int m = 0;
            int n = 0;
            for (int j = y1 - 1; j < y2; j++)
            {
                int l = j * p.imax;

                int compte = 0;
                for (int i = x1 - 1; i < x2; i++)
                {
                    if (p.pic[l + i] > lim)
                        compte++;
                }

                // A row needs at least three pixels above lim to provide a fit point; g is sized
                // to hold exactly those pixels.
                if (compte > 2)
                {
                    double[] g = new double[compte];
                    int k = 0;
                    for (int i = x1 - 1; i < x2; i++)
                    {
                        if (p.pic[l + i] > lim)
                        {
                            g[k] = p.pic[l + i];
                            k++;
                        }
                    }

                    // The abscissa is the 0-based row index with weight 1, and the same index is
                    // used when the polynomial is evaluated below.
                    double max = hmedian(ref g);
                    yp0[m] = j;
                    xp0[m] = max;
                    wp0[m] = 1;
                    f1[n] = max;
                    m++;
                    n++;
                }
                else
                {
                    // on sélectionne le max
                    double maxi = -1000;
                    // Dim rows take the window maximum. That value enters f1 for the ratio but not
                    // the fit points, so the row is still divided by the fitted curve.
                    for (int i = x1 - 1; i < x2; i++)
                    {
                        if (p.pic[l + i] > maxi)
                            maxi = p.pic[l + i];
                    }
                    double val2 = maxi;
                    f1[n] = val2;
                    n++;
                }
            }

            name = path + "@.dat";
            if (!fio.SauveRawSpec(name, f1))
                return false;

            // on fit la tache
            MathLib math = new MathLib();

           
            int m2 = order;
            double[] coef = new double[9];
            // Zeroing all nine slots ensures that terms above the requested order add nothing to
            // hx, whatever fitPoly fills.
            coef[8] = coef[7] = coef[6] = coef[5] = coef[4] = coef[3] = coef[2] = coef[1] = coef[0] = 0;
            double res = 0;
            // fitPoly receives the first m fit points and the degree m2. coef[k] multiplies the
            // k-th power of the row index, as the evaluation below shows.
            math.fitPoly(m, m2, yp0, xp0, wp0, coef, ref res);

            n = 0;
            for (int j = y1 - 1; j < y2; j++)
            {
                double jj = j;
                // Evaluates the fitted polynomial at this row, writing every power up to 8
                // explicitly.
                double hx = coef[0]
                    + jj * coef[1]
                    + jj * jj * coef[2]
                    + jj * jj * jj * coef[3]
                    + jj * jj * jj * jj * coef[4]
                    + jj * jj * jj * jj * jj * coef[5]
                    + jj * jj * jj * jj * jj * jj * coef[6]
                    + jj * jj * jj * jj * jj * jj * jj * coef[7]
                    + jj * jj * jj * jj * jj * jj * jj * jj * coef[8];

                f[n] = hx;
                n++;
            }

            name = path + "@@.dat";
            if (!fio.SauveRawSpec(name, f))
                return false;


            n = 0;
            for (int j = y1 - 1; j < y2; j++)
            {
                // The factor is measured level over fitted level. A zero fitted value gives 1, so
                // that row is not rescaled.
                if (f[n] != 0)
                {
                    c[j] = f1[n] / f[n];
                }
                else
                {
                    c[j] = 1;
                }
                n++;
            }

            name = path + "@@@.dat";
            if (!fio.SauveRawSpec(name, c))
                return false;

            // Loading the input reuses p; only its height is checked against the reference below.
            name = path + nom_entree + Global.FITS;
            if (!fio.LoadImage(name, ref p, ref header_tmp))
                return (false);

            if (n_line != p.jmax)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Taille des images incompatible.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Unvalid images size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return (false);
            }

            // Every pixel is divided by its row's factor and truncated by the int cast.
            for (int j = 0; j < p.jmax; j++)
            {
                int l = j * p.imax;
                for (int i = 0; i < p.imax; i++)
                {
                    p.pic[l + i] = (int)(p.pic[l + i] / c[j]);
                }
            }

            name = path + nom_sortie + Global.FITS;
            if (!fio.writeFits32(name, p, header))
                return (false);

            return true;


        }
        #endregion

        #region Extend0

        /// <summary>
        /// Performs the same zero padding as Extend: the source is copied to offset (dx, dy) inside
        /// a zero-filled image of width imax+2*dx and height jmax+2*dy.
        /// </summary>
        public bool Extend0(string path, string nom_entree, string nom_sortie, FITS_2D header, int dx, int dy)
        {
            FileIO fio = new FileIO();
            IMAGE p;
            p.pic = null; p.date = null;
            p.imax = 0; p.jmax = 0;
            p.jd = 0; p.exposure = 0;
            p.sh = 4095; p.sb = 0;

            string name = path + nom_entree + Global.FITS;
            if (!fio.LoadImage(name, ref p, ref header_tmp))
                return (false);

            int imax = p.imax;
            int jmax = p.jmax;

            int iextend = imax + 2 * dx;
            int jextend = jmax + 2 * dy;

            int[] pic = new int[imax * jmax];
            p.pic.CopyTo(pic, 0);

            p.pic = new int[iextend * jextend];
            p.imax = iextend;
            p.jmax = jextend;

            for (int j = 0; j < jmax; j++)
            {
                for (int i = 0; i < imax; i++)
                {
                    int k = j * imax + i;
                    int kextend = (j + dy) * iextend + i + dx;
                    p.pic[kextend] = pic[k];
                }
            }

            name = path + nom_sortie + Global.FITS;
            if (!fio.writeFits32(name, p, header))
                return (false);

            return (true);
        }
        #endregion

        #region Redressement à partir de l'image du masque de calibration

        /// <summary>
        /// Shifts one row of p sideways by delta_x, which may be fractional. Output pixel x takes
        /// the value at source position x - delta_x, so a positive delta_x moves the content right.
        /// flag_interpol selects the type code, and the result goes through tab so that no source
        /// sample is overwritten before it is read.
        /// </summary>
        public void translate_line22(ref IMAGE p, int line, double delta_x, bool flag_interpol)
        {
            int type;
            if (flag_interpol)
                type = 5;
            else
                type = 0;

            int imax = p.imax;
            int[] tab = new int[imax];
          
            if (type == 0)
            {
                double val = 0;
                for (int x = 0; x < imax; x++)
                {
                    double ii = (x - delta_x);
                    int j = (int)ii;
                    // Linear case: both neighbours j and j+1 must be inside the row with j+1 below
                    // imax-1; otherwise the output is 0. Example: delta_x = 2.3 and x = 10 give ii
                    // = 7.7, so val = p[7] + 0.7*(p[8]-p[7]).
                    if ((j >= 0) && (j + 1 < (imax - 1)))
                    {
                        int k = line * imax + j;
                        double alpha = ii - j;
                        double p0 = p.pic[k];
                        double p1 = p.pic[k + 1];
                        val = p0 + alpha * (p1 - p0);
                    }
                    else
                    {
                        val = 0;
                    }
                    // Adding 0.5 before the int cast rounds non-negative values to the nearest
                    // integer.
                    tab[x] = (int)(val + 0.5);

                }

                for (int i = 0; i < imax; i++)
                {
                    p.pic[line * imax + i] = tab[i];
                }

            }

            else if (type == 1)
            {
                double val = 0;
                for (int x = 0; x < imax; x++)
                {
                    double ii = (x - delta_x);
                    int j = (int)ii;
                    // This case needs the four samples j-1 to j+2, so positions too close to
                    // either end give 0.
                    if ((j >= 1) && (j + 2 < (imax - 1)))
                    {
                        double C = -0.5;
                        double T = 0;
                        double B = 0.5;

                        double v = ii - j;
                        double v2 = v * v;
                        double v3 = v2 * v;
                        int k = line * imax + j;
                        double f0 = p.pic[k - 1];
                        double f1 = p.pic[k];
                        double f2 = p.pic[k + 1];
                        double f3 = p.pic[k + 2];
                        //tangente 1
                        double d0 = (f1 - f0) * (1 + T) * (1 - C) * (1 - B) / 2.0;
                        d0 = d0 + (f2 - f1) * (1 - T) * (1 - C) * (1 + B) / 2.0;
                        //tangente 2
                        double d1 = (f2 - f1) * (1 + T) * (1 - C) * (1 + B) / 2.0;
                        d1 = d1 + (f3 - f2) * (1 - T) * (1 - C) * (1 - B) / 2.0;


                        double a_Hermite0 = 2 * v3 - 3 * v2 + 1;
                        double a_Hermite1 = v3 - 2 * v2 + v;
                        double a_Hermite2 = v3 - v2;
                        double a_Hermite3 = -2 * v3 + 3 * v2;
                        val = a_Hermite0 * f1 + a_Hermite1 * d0 + a_Hermite2 * d1 + a_Hermite3 * f2;
                    }
                    else
                    {
                        val = 0;
                    }
                    tab[x] = (int)(val + 0.5);

                }

                for (int i = 0; i < imax; i++)
                {
                    p.pic[line * imax + i] = tab[i];
                }

            }

            else if (type == 2)
            {
                double val = 0;
                for (int x = 0; x < imax; x++)
                {
                    double ii = (x - delta_x);
                    int j = (int)ii;
                    if ((j >= 1) && (j + 2 < (imax - 1)))
                    {
                        double u = ii - j;
                        double u2 = u * u;

                        int k = line * imax + j;
                        double m1 = p.pic[k - 1];
                        double m2 = p.pic[k];
                        double m3 = p.pic[k + 1];
                        double m4 = p.pic[k + 2];

                        // This cubic gives d = m2 at u=0 and a+b+c+d = m3 at u=1, so it passes
                        // through the two central samples, with a and b built from the outer ones.
                        double a = m4 - m3 - m1 + m2;
                        double b = m1 - m2 - a;
                        double c = m3 - m1;
                        double d = m2;

                        val = a * u * u2 + b * u2 + c * u + d;
                    }
                    else
                    {
                        val = 0;
                    }
                    tab[x] = (int)(val + 0.5);
                }

                for (int i = 0; i < imax; i++)
                {
                    p.pic[line * imax + i] = tab[i];
                }

            }

            else if (type == 3)
            {
                double val = 0;
                for (int x = 0; x < imax; x++)
                {
                  
                    double ii = (x - delta_x);
                    int j = (int)ii;
                    if ((j >= 1) && (j + 2 < (imax - 1)))
                    {
                        double u = ii - j;
                        double u2 = u * u;

                        int k = line * imax + j;
                        double a = p.pic[k - 1];
                        double b = p.pic[k];
                        double c = p.pic[k + 1];
                        double d = p.pic[k + 2];

                        // These are the Catmull-Rom coefficients: at u=0 the value is b, and at
                        // u=1 it is A+B+C+D = c, with slopes taken from the outer samples a and d.
                        double A = -0.5 * a + 1.5 * b - 1.5 * c + 0.5 * d;
                        double B = 1.0 * a - 2.5 * b + 2.0 * c - 0.5 * d;
                        double C = -0.5 * a + 0.5 * c;
                        double D = 1.0 * b;

                        val = A * u * u2 + B * u2 + C * u + D;
                    }
                    else
                    {
                        val = 0;
                    }
                    tab[x] = (int)(val + 0.5);
                }

                for (int i = 0; i < imax; i++)
                {
                    p.pic[line * imax + i] = tab[i];
                }

            }

            else if (type == 4)
            {
                // spline cubique

                double[] X = new double[imax];
                // Builds an alglib cubic spline through the whole row, with pixel indices as
                // abscissae, then samples it at i - delta_x. Positions outside the same range as
                // the linear case become 0.
                double[] F = new double[imax];

                for (int i = 0; i < imax; i++)
                {
                    X[i] = i;
                    F[i] = p.pic[line * imax + i];
                }

                alglib.spline1dinterpolant s;
                alglib.spline1dbuildcubic(X, F, out s);

                for (int i = 0; i < imax; i++)
                {
                    double x = i - delta_x;
                    int j = (int)x;
                    if ((j >= 0) && (j + 1 < (imax - 1)))
                    {
                        double val = alglib.spline1dcalc(s, x);
                        tab[i] = (int)(val + 0.5);
                    }
                    else
                    {
                        tab[i] = 0;
                    }
                }

                for (int i = 0; i < imax; i++)
                {
                    p.pic[line * imax + i] = tab[i];
                }
            }

            else if (type == 5)
            {
                // spline Akima

                double[] X = new double[imax];
                // Builds an alglib Akima spline through the row instead of a cubic spline, which
                // reduces overshoot next to sharp features; the rest matches the cubic-spline
                // case.
                double[] F = new double[imax];

                for (int i = 0; i < imax; i++)
                {
                    X[i] = i;
                    F[i] = p.pic[line * imax + i];
                }

                alglib.spline1dinterpolant s;
                alglib.spline1dbuildakima(X, F, out s);

                for (int i = 0; i < imax; i++)
                {
                    double x = i - delta_x;
                    int j = (int)x;
                    if ((j >= 0) && (j + 1 < (imax - 1)))
                    {
                        double val = alglib.spline1dcalc(s, x);
                        tab[i] = (int)(val + 0.5);
                    }
                    else
                    {
                        tab[i] = 0;
                    }
                }

                for (int i = 0; i < imax; i++)
                {
                    p.pic[line * imax + i] = tab[i];
                }
            }
        
        }

        /// <summary>
        /// Loads the input, applies the in-memory column shear below with the same arguments, and
        /// writes the result with the caller's header.
        /// </summary>
        public bool Tilt22(string path, string nom_entree, string nom_sortie, FITS_2D header, int x0, double alpha, bool flag_interpol)
        {
            FileIO fio = new FileIO();
            IMAGE p;
            p.pic = null; p.date = null;
            p.imax = 0; p.jmax = 0;
            p.jd = 0; p.exposure = 0;
            p.sh = 4095; p.sb = 0;

            string name = path + nom_entree + Global.FITS;
            if (!fio.LoadImage(name, ref p, ref header_tmp))
                return (false);

            Tilt22(ref p, x0, alpha, flag_interpol);

            name = path + nom_sortie + Global.FITS;
            if (!fio.writeFits32(name, p, header))
                return (false);

            return (true);
        }

        /// <summary>
        /// Straightens a tilt by moving each column vertically by (i+1-x0)*tan(alpha), with alpha
        /// in degrees; the 1-based column x0 does not move. Example: alpha = 1 and x0 = 500 move
        /// index 599 by 100*0.01746, or about 1.75 rows.
        /// </summary>
        public bool Tilt22(ref IMAGE p, int x0, double alpha, bool flag_interpol)
        {
           
            int imax = p.imax;
            double w = alpha * Math.PI / 180;
            for (int i = 0; i < imax; i++)
            {
                double delta_y = (i + 1 - x0) * Math.Tan(w);
                translate_col22(ref p, i, delta_y, flag_interpol);
            }
            return (true);
        }

        /// <summary>
        /// Performs the column version of translate_line22: the output at row y takes the value at
        /// row y - delta_y, with samples imax apart in the flat array. flag_interpol selects
        /// Catmull-Rom (type 3); otherwise linear (type 0) is used.
        /// </summary>
        void translate_col22(ref IMAGE p, int col, double delta_y, bool flag_interpol)
        {
            int type;
            if (flag_interpol)
                type = 3;
            else
                type = 0;

            int imax = p.imax;
            int jmax = p.jmax;

            int[] tab = new int[jmax];
         
            if (type == 0)
            {
                double val = 0;
                for (int y = 0; y < jmax; y++)
                {
                    double ii = (y - delta_y);
                    int j = (int)ii;
                    // Both rows j and j+1 must exist with j+1 below jmax-1; positions outside this
                    // range are written as 0.
                    if ((j >= 0) && (j + 1 < (jmax - 1)))
                    {
                        int k = j * imax + col;
                        double alpha = ii - j;
                        double p0 = p.pic[k];
                        // The next row of the same column lies one full row width, imax, further
                        // on.
                        double p1 = p.pic[k + imax];
                        val = p0 + alpha * (p1 - p0);
                    }
                    else
                    {
                        val = 0;
                    }
                    tab[y] = (int)(val + 0.5);

                }

                for (int j = 0; j < jmax; j++)
                {
                    p.pic[j * imax + col] = tab[j];
                }

            }

            else if (type == 1)
            {
                double val = 0;
                for (int y = 0; y < jmax; y++)
                {
                    double ii = (y - delta_y);
                    int j = (int)ii;
                    // The four rows j-1 to j+2 must all exist, so this case gives 0 for the first
                    // row and the last few rows it cannot reach.
                    if ((j >= 1) && (j + 2 < (jmax - 1)))
                    {
                        double C = -0.5;
                        double T = 0;
                        double B = 0.5;

                        double v = ii - j;
                        double v2 = v * v;
                        double v3 = v2 * v;
                        int k = j * imax + col;
                        double f0 = p.pic[k - imax];
                        double f1 = p.pic[k];
                        double f2 = p.pic[k + imax];
                        double f3 = p.pic[k + 2 * imax];
                        // Catmull-Rom
                        //tangente 1
                        double d0 = (f1 - f0) * (1 + T) * (1 - C) * (1 - B) / 2.0;
                        d0 = d0 + (f2 - f1) * (1 - T) * (1 - C) * (1 + B) / 2.0;
                        //tangente 2
                        double d1 = (f2 - f1) * (1 + T) * (1 - C) * (1 + B) / 2.0;
                        d1 = d1 + (f3 - f2) * (1 - T) * (1 - C) * (1 - B) / 2.0;


                        double a_Hermite0 = 2 * v3 - 3 * v2 + 1;
                        double a_Hermite1 = v3 - 2 * v2 + v;
                        double a_Hermite2 = v3 - v2;
                        double a_Hermite3 = -2 * v3 + 3 * v2;
                        val = a_Hermite0 * f1 + a_Hermite1 * d0 + a_Hermite2 * d1 + a_Hermite3 * f2;

                    }
                    else
                    {
                        val = 0;
                    }
                    tab[y] = (int)(val + 0.5);

                }

                for (int j = 0; j < jmax; j++)
                {
                    p.pic[j * imax + col] = tab[j];
                }

            }

            else if (type == 2)
            {
                double val = 0;
                for (int y = 0; y < jmax; y++)
                {
                    double ii = (y - delta_y);
                    int j = (int)ii;
                    if ((j >= 1) && (j + 2 < (jmax - 1)))
                    {
                        double u = ii - j;
                        double u2 = u * u;

                        int k = j * imax + col;
                        double m1 = p.pic[k - imax];
                        double m2 = p.pic[k];
                        double m3 = p.pic[k + imax];
                        double m4 = p.pic[k + 2 * imax];

                        // This cubic gives m2 at u=0 and m3 at u=1, with the outer rows shaping it
                        // in between.
                        double a = m4 - m3 - m1 + m2;
                        double b = m1 - m2 - a;
                        double c = m3 - m1;
                        double d = m2;

                        val = a * u * u2 + b * u2 + c * u + d;
                    }
                    else
                    {
                        val = 0;
                    }
                    tab[y] = (int)(val + 0.5);
                }
                for (int j = 0; j < jmax; j++)
                {
                    p.pic[j * imax + col] = tab[j];
                }

            }

            else if (type == 3)
            {
                double val = 0;
                for (int y = 0; y < jmax; y++)
                {
                    double ii = (y - delta_y);
                    int j = (int)ii;
                    if ((j >= 1) && (j + 2 < (jmax - 1)))
                    {
                        double u = ii - j;
                        double u2 = u * u;

                        int k = j * imax + col;
                        double a = p.pic[k - imax];
                        double b = p.pic[k];
                        double c = p.pic[k + imax];
                        double d = p.pic[k + 2 * imax];

                        // These are the Catmull-Rom weights, taken down the column: the curve
                        // meets b at u=0 and c at u=1.
                        double A = -0.5 * a + 1.5 * b - 1.5 * c + 0.5 * d;
                        double B = 1.0 * a - 2.5 * b + 2.0 * c - 0.5 * d;
                        double C = -0.5 * a + 0.5 * c;
                        double D = 1.0 * b;

                        val = A * u * u2 + B * u2 + C * u + D;
                    }
                    else
                    {
                        val = 0;
                    }
                    tab[y] = (int)(val + 0.5);
                }
                for (int j = 0; j < jmax; j++)
                {
                    p.pic[j * imax + col] = tab[j];
                }
            }

            
        }
        #endregion

        #region Correction d'une image sans image du masque de calibration pour le redressement
        /// <summary>
        /// Applies the same column shear as Tilt22, (i+1-x0)*tan(alpha) per column with alpha in
        /// degrees, but moves each column through translate_col.
        /// </summary>
        public bool Tilt(ref IMAGE p, int x0, double alpha)
        {
            int imax = p.imax;
            double w = alpha * Math.PI / 180;
            for (int i = 0; i < imax; i++)
            {
                double delta_y = (i + 1 - x0) * Math.Tan(w);
                translate_col(ref p, i, delta_y);
            }
            return (true);
        }

        /// <summary>
        /// Loads the input, shears it in memory with Tilt, and writes the result with the caller's
        /// header.
        /// </summary>
        public bool Tilt(string path, string nom_entree, string nom_sortie, FITS_2D header, int x0, double alpha)
        {
            FileIO fio = new FileIO();
            IMAGE p;
            p.pic = null; p.date = null;
            p.imax = 0; p.jmax = 0;
            p.jd = 0; p.exposure = 0;
            p.sh = 4095; p.sb = 0;

            string name = path + nom_entree + Global.FITS;
            if (!fio.LoadImage(name, ref p, ref header_tmp))
                return (false);

            Tilt(ref p, x0, alpha);

            name = path + nom_sortie + Global.FITS;
            if (!fio.writeFits32(name, p, header))
                return (false);

            return (true);
        }
        #endregion 

        #region Correction du flat
        /// <summary>
        /// Divides the image by a model built from its own row profile. The image is sheared
        /// straight, the flux of each row is summed over columns xmin..xmax, and the model is
        /// filled with 1000*flux/max across each row inside (ymin, ymax) and 1000 elsewhere. The
        /// model is sheared back, and the original is divided by it and scaled by 1000. Example: a
        /// row at 80% of the peak gives a model of 800, so an original pixel of 1600 becomes 2000.
        /// </summary>
        public bool rectify_flat(ref IMAGE p, int x0, double alpha, int xmin, int xmax, int ymin, int ymax)
        {
            int imax = p.imax;
            int jmax = p.jmax;

            double theta = alpha * Math.PI / 180;

            // xmin and xmax are 1-based; only the range is checked here, not their order.
            if ((xmin < 1) || (xmax > imax))
            {
                MessageBox.Show("La zone de validité (xmin, xmax) est incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            
            // copie de l'image
            int N = imax * jmax;
            // The original pixels are kept as doubles because p is overwritten by the shear and by
            // the model.
            double[] tf = new double[N];
            for (int i = 0; i < N; i++)
                tf[i] = p.pic[i];

            for (int i = 0; i < imax; i++)
            {
                double delta_y = (i + 1 - x0) * Math.Tan(theta);
                translate_col(ref p, i, delta_y);
            }

            // Converts ymin and ymax to 0-based values, puts them in order and clamps them to the
            // image.
            ymin = ymin - 1;
            ymax = ymax - 1;
            if (ymin > ymax)
            {
                int y = ymin;
                ymin = ymax;
                ymax = y;
            }

            if (ymin < 0) ymin = 0;
            if (ymax > jmax - 1) ymax = jmax - 1;

            int g = 0;

            double max = -1e10;
            
            for (int j = 0; j < jmax; j++)
            {
                double flux = 0;
                for (int i = xmin - 1; i < xmax; i++)
                {
                    g = i + j * imax;
                    flux += p.pic[g];
                }
                // Only rows strictly between ymin and ymax can set the peak, so the limit rows
                // themselves are excluded.
                if (j > ymin && j < ymax && flux > max)
                    max = flux;
            }

            g = 0;
            double[] f = new double[imax * jmax];
            for (int j = 0; j < jmax; j++)
            {
                double flux = 0;
                for (int i = xmin - 1; i < xmax; i++)
                {
                    g = i + j * imax;
                    flux += p.pic[g];
                }


                // The same strict test chooses which rows get the scaled profile; every other row
                // gets the neutral level of 1000.
                if (j > ymin && j < ymax)
                {
                    for (int i = 0; i < imax; i++)
                    {
                        g = i + j * imax;
                        f[g] = 1000.0 * flux / max;
                    }
                }

                else
                {
                    for (int i = 0; i < imax; i++)
                    {
                        g = i + j * imax;
                        f[g] = 1000;
                    }

                }
            }

            // The model is copied into p so that translate_col can move it back to the original
            // geometry.
            for (int j = 0; j < jmax; j++)
            {
                for (int i = 0; i < imax; i++)
                {
                    g = i + j * imax;
                    p.pic[g] = (int)f[g];
                }
            }

            for (int i = 0; i < imax; i++)
            {
                // Uses tan(-theta) = -tan(theta), so each column moves back by the amount it was
                // moved above.
                double delta_y = (i + 1 - x0) * Math.Tan(-theta);
                translate_col(ref p, i, delta_y);
            }


            // Pixels where the model is zero keep their original value; elsewhere the result is
            // original / model * 1000.
            for (int i = 0; i < N; i++)
                if (p.pic[i] != 0)
                    tf[i] = tf[i] / p.pic[i] * 1000;


            for (int i = 0; i < N; i++)
                p.pic[i] = (int)tf[i];


            return true;
        }
        #endregion

        #region Cosmic File
        /// <summary>
        /// Loads the input into the caller's header, removes listed bad pixels with Cosmic using
        /// path_calib+file+".lst", and writes the result. Each stage is logged in the language set
        /// by Global.LANGUE. Any exception is shown in a message box and returns false.
        /// </summary>
        public bool Cosmic_File(string path, string path_calib, string entree, string sortie, string file, ref FITS_2D header, TextBox txtOut)
        {
            try
            {

                FileIO fio = new FileIO();
                IMAGE p;
                p.pic = null; p.date = null;
                p.imax = 0; p.jmax = 0;
                p.jd = 0; p.exposure = 0;
                p.sh = 4095; p.sb = 0;

                string name = path + entree + Global.FITS;
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text += "Chargement de l'image : " + name + "\r\n";
                }
                else
                {
                    txtOut.Text += "Load image : " + name + "\r\n";
                }

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Unlike the other loaders here, this one fills the header passed by ref, so the
                // saved file carries the header just read.
                if (!fio.LoadImage(name, ref p, ref header))
                    return (false);

                string cosme = path_calib + file + ".lst";
               

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text += "Traitement cosmétique...\r\n";
                }
                else
                {
                    txtOut.Text += "Cosmetic processing...\r\n";
                }

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!Cosmic(path_calib, ref p, file))
                    return false;


                name = path + sortie + Global.FITS;
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text += "Sauvegarde de l'image : " + name + "\r\n";
                }
                else
                {
                    txtOut.Text += "Save image : " + name + "\r\n";
                }

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fio.writeFits32(name, p, header))
                    return (false);

                txtOut.Text += "Ok.\r\n";

                return (true);
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return (false);
            }
        }
        #endregion

        #region Cosmic
        /// <summary>
        /// Reads a text list with exactly three whitespace-separated columns per non-blank line.
        /// Lines whose first token is P or p give a 1-based x and y, and that pixel is replaced by
        /// what hmedian returns for its eight neighbours. A line with any other column count stops
        /// the method with false. Lines with another first token are read but do nothing.
        /// </summary>
        public bool Cosmic(string path, ref IMAGE p, string nom_cosme)
        {
            try
            {
                string name = path + nom_cosme + ".lst";
                StreamReader reader;

                int N_COLUMNS = 3;
                String[] strArrData;
                string ligne;
                char[] delimiterChars = { ' ', '\t' };

                reader = new StreamReader(name);
                
                int nb = 0;

                while (true)
                {
                    ligne = reader.ReadLine();
                    if (ligne == null)
                        break;
                    ligne = ligne.Trim();
                    if (ligne.Length == 0)
                        continue;

                    // RemoveEmptyEntries lets runs of spaces or tabs act as a single separator.
                    strArrData = ligne.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                    if (strArrData.Length != N_COLUMNS)
                    {
                        MessageBox.Show("ERREUR : le nombre de colonnes est différent de " + N_COLUMNS.ToString());
                        reader.Close();
                        reader.Dispose();
                        return (false);
                    }
                    string s;
                    int[] t = new int[8];
                    s = strArrData[0];
                    if (s.CompareTo("P") == 0 || s.CompareTo("p") == 0)
                    {
                        // A value that is not an integer makes Convert.ToInt32 throw, which the
                        // catch below turns into a message and a return of false.
                        int x = Convert.ToInt32(strArrData[1]);
                        int y = Convert.ToInt32(strArrData[2]);
                        // Only points with x in 3..imax-3 and y in 3..jmax-3 are processed; others
                        // are skipped without notice.
                        if (x > 2 && y > 2 && x < (p.imax - 2) && y < (p.jmax - 2))
                        {
                            // Converts the 1-based coordinates to a flat 0-based index. Example:
                            // imax = 100, x = 10 and y = 20 give 9 + 19*100 = 1909.
                            int o = (x - 1) + ((y - 1) * (p.imax));
                            // Collects the eight surrounding pixels, leaving out the pixel itself
                            // so its value has no influence on its replacement.
                            t[0] = p.pic[o - p.imax - 1];
                            t[1] = p.pic[o - 1];
                            t[2] = p.pic[o + p.imax - 1];
                            t[3] = p.pic[o - p.imax];
                            t[4] = p.pic[o + p.imax];
                            t[5] = p.pic[o - p.imax + 1];
                            t[6] = p.pic[o + 1];
                            t[7] = p.pic[o + p.imax + 1];
                            p.pic[o] = hmedian(ref t);
                        }
                    }
                    nb++;
                }
                
                reader.Close();
                reader.Dispose();

                return (true);
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return (false);
            }
        }

        #endregion 
    }
}
