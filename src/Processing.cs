/*
 * Mirrors, transposes, shifts, rotates and keystones FITS images, and resamples pixel values with
 * a choice of interpolation kernels. Each public driver logs progress to a TextBox, loads a file
 * into an IMAGE struct and a FITS_2D header through FileIO, transforms the pixel array in place
 * and writes it back with writeFits32. The mirror helpers copy the pixel array into a buffer
 * before writing, so every output pixel is taken from the unmodified source. interpol_image and
 * translate_line sample one pixel or one row, clamping neighbour indices to the image edges. The
 * transposing mirror swaps imax and jmax, and its caller copies the new sizes into the header
 * before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace dalsavan
{
    partial class Processing
    {
#region MIRROR
        /// <summary>
        /// Processes either a numbered sequence (nombre &gt;= 1) or a single image, applying mode 0
        /// (Mirrory), 1 (Mirrorx) or 2 (Mirrorxy) to each one. It returns false only when a load or
        /// a write fails; an exception is shown in a message box and the method then still returns
        /// true.
        /// </summary>
        public bool ComputeMirror(string nom_in, string nom_out, int nombre, int mode, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                // A Global.LANGUE value of "FR" selects the French message; any other value gives
                // the English one.
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Permutation d'une séquence d'images...\r\n";
                else
                    txtOut.Text += "Invert a sequence of images...\r\n";

                // Moving the caret to the end scrolls the log to the newest line, and
                // Application.DoEvents processes pending window messages so the text appears while
                // this synchronous work runs.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                string name;
                int i;
                FileIO fitsfio = new FileIO();
                // IMAGE is a struct local, so every field has to be assigned before p is
                // definitely assigned and can be passed by ref to LoadImage.
                IMAGE p;
                p.pic = null;
                p.date = null;
                p.imax = 0;
                p.jmax = 0;
                p.jd = p.exposure = 0;
                p.sh = 4095;
                p.sb = 0;


                // A count of zero or less means one unnumbered file is processed instead of a
                // sequence.
                if (nombre >= 1)
                {
                    for (i = 1; i <= nombre; i++)
                    {
                        // File numbers start at 1, not 0. With nom_in "img" and nombre 3, the
                        // inputs are img1, img2 and img3, each followed by Global.FITS.
                        name = nom_in + i.ToString() + Global.FITS;
                        if (Global.LANGUE == "FR")
                            txtOut.Text += "Chargement de l'image " + name + "\r\n";
                        else
                            txtOut.Text += "Load image " + name + "\r\n";

                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();

                        // LoadImage refills p and header on each pass, so the header written later
                        // describes the current image.
                        if (!fitsfio.LoadImage(name, ref p, ref header)) return false;

                        if (Global.LANGUE == "FR")
                            txtOut.Text += "Traitement...\r\n";
                        else
                            txtOut.Text += "Processing...\r\n";

                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();

                        // Any mode other than 0, 1 or 2 leaves the pixels untouched, and the image
                        // is saved unchanged.
                        switch (mode)
                        {
                            case 0:
                                // The by-value overload is enough here: the copied struct still
                                // refers to the same pixel array, so the flip shows up in p.
                                Mirrory(p);
                                break;

                            case 1:
                                Mirrorx(p);
                                break;

                            case 2:
                                // The transpose swaps imax and jmax, so it needs ref, and the
                                // header axes must be updated to match before the file is written.
                                Mirrorxy(ref p);
                                header.naxis1 = p.imax;
                                header.naxis2 = p.jmax;
                                break;
                        }

                        name = nom_out + i.ToString() + Global.FITS;
                        if (Global.LANGUE == "FR")
                            txtOut.Text += "Sauvegarde de l'image " + name + "\r\n";
                        else
                            txtOut.Text += "Save image " + name + "\r\n";

                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        if (!fitsfio.writeFits32(name, p, header)) return false;
                    }
                }
                else
                {
                    // Single-file path: the same steps as the loop body, without a number in
                    // either file name.
                    name = nom_in + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Chargement de l'image " + name + "\r\n";
                    else
                        txtOut.Text += "Load image " + name + "\r\n";

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (!fitsfio.LoadImage(name, ref p, ref header)) return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Traitement...\r\n";
                    else
                        txtOut.Text += "Processing...\r\n";

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    switch (mode)
                    {
                        case 0:
                            Mirrory(p);
                            break;

                        case 1:
                            Mirrorx(p);
                            break;

                        case 2:
                            Mirrorxy(ref p);
                            header.naxis1 = p.imax;
                            header.naxis2 = p.jmax;
                            break;
                    }

                    name = nom_out + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Sauvegarde de l'image " + name + "\r\n";
                    else
                        txtOut.Text += "Save image " + name + "\r\n";

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    if (!fitsfio.writeFits32(name, p, header)) return false;
                }


                txtOut.Text += "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

            }
            catch (Exception ex)
            {
                // After an exception, control falls through to return true, so the caller cannot
                // tell this case apart from success.
                MessageBox.Show("Erreur : " + ex);
            }

            return true;
        }

        /// <summary>
        /// Reverses each row left to right in place. The ref overload runs serially; the result is
        /// the same as the parallel overload below.
        /// </summary>
        public bool Mirrory(ref IMAGE p)
        {
            // The snapshot is needed because writing directly would overwrite pixels that are
            // still to be read: in a 4-wide row, index 3 would be replaced before it is copied to
            // index 0.
            int[] pic1 = new int[p.pic.Length];
            p.pic.CopyTo(pic1, 0);

            for (int j = 0; j < p.jmax; j++)
            {
                int j1 = j * p.imax;
                for (int i = 0; i < p.imax; i++)
                {
                    // With imax 4, source columns 0,1,2,3 land at columns 3,2,1,0 of the same row.
                    p.pic[j1 + p.imax - i - 1] = pic1[j1 + i];
                }
            }
            return true;
        }

        /// <summary>
        /// Parallel version of the row reversal. Each iteration reads only the snapshot and writes
        /// only its own row, so no two iterations write the same element.
        /// </summary>
        public bool Mirrory(IMAGE p)
        {
            int[] tampon = new int[p.pic.Length];
            p.pic.CopyTo(tampon, 0);
            System.Threading.Tasks.Parallel.For(0, p.jmax, (j) =>
            {
                int j1 = j * p.imax;
                for (int i = 0; i < p.imax; i++)
                {
                    p.pic[j1 + p.imax - i - 1] = tampon[j1 + i];
                }
            }
            );
            return true;
        }

        /// <summary>
        /// Reverses the order of rows in place: row j moves to row jmax-1-j, and the columns keep
        /// their order.
        /// </summary>
        public bool Mirrorx(ref IMAGE p)
        {
            int[] pic1 = new int[p.pic.Length];
            p.pic.CopyTo(pic1, 0);

            for (int j = 0; j < p.jmax; j++)
            {
                int j1 = j * p.imax;
                // With jmax 5, row 0 goes to row 4, row 1 to row 3, and row 2 stays put.
                int j2 = (p.jmax - j - 1) * p.imax;
                for (int i = 0; i < p.imax; i++)
                {
                    p.pic[j2 + i] = pic1[j1 + i];
                }
            }
            return true;
        }

        /// <summary>
        /// Parallel row swap. Each j writes a distinct target row, and all reads come from the
        /// untouched buffer.
        /// </summary>
        public bool Mirrorx(IMAGE p)
        {
            int[] tampon = new int[p.pic.Length];
            p.pic.CopyTo(tampon, 0);
            System.Threading.Tasks.Parallel.For(0, p.jmax, (j) =>
            {
                int j1 = j * p.imax;
                int j2 = (p.jmax - j - 1) * p.imax;
                for (int i = 0; i < p.imax; i++)
                {
                    p.pic[j2 + i] = tampon[j1 + i];
                }
            }
            );
            return true;
        }

        /// <summary>
        /// Transposes the image: the pixel at column i, row j moves to column j, row i, and the new
        /// rows are jmax wide.
        /// </summary>
        public bool Mirrorxy(ref IMAGE p)
        {
            int[] pic1 = new int[p.pic.Length];
            p.pic.CopyTo(pic1, 0);

            for (int j = 0; j < p.jmax; j++)
            {
                int j1 = j * p.imax;
                for (int i = 0; i < p.imax; i++)
                {
                    // With imax 3 and jmax 2, the source (i=1, j=0) at index 1 goes to index 1*2+0
                    // = 2; (i=2, j=1) at index 5 stays at 5.
                    p.pic[i * p.jmax + j] = pic1[j1 + i];
                }
            }
            // The dimensions are swapped only after the loop, because the loop indexes with the
            // old imax and jmax.
            int itemp = p.imax;
            int jtemp = p.jmax;
            p.imax = jtemp;
            p.jmax = itemp;
            return true;
        }

        /// <summary>
        /// Array-only transpose with the same index mapping. It does not return new sizes, so the
        /// caller has to treat the result as jmax wide and imax tall.
        /// </summary>
        public bool Mirrorxy(ref int[] p, int imax, int jmax)
        {
            int[] pic1 = new int[p.Length];
            p.CopyTo(pic1, 0);

            for (int j = 0; j < jmax; j++)
            {
                int j1 = j * imax;
                for (int i = 0; i < imax; i++)
                {
                    p[i * jmax + j] = pic1[j1 + i];
                }
            }
            return true;
        }
        #endregion

        #region TRANSLATE ROTATE
        /// <summary>
        /// Loads path+nom_in, shifts it by (dx, dy) with translate_interpol and saves it as
        /// path+nom_out. The return value follows the same false/true rules as ComputeMirror.
        /// </summary>
        public bool TransImage(string path, string nom_in, string nom_out, double dx, double dy, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Translation d'une image...\r\n";
                else
                    txtOut.Text += "Shift an image...\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                string name;
                FileIO fitsfio = new FileIO();
                IMAGE p;
                p.pic = null;
                p.date = null;
                p.imax = 0;
                p.jmax = 0;
                p.jd = p.exposure = 0;
                p.sh = 4095;
                p.sb = 0;

                name = path + nom_in + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Chargement de l'image " + name + "\r\n";
                else
                    txtOut.Text += "Load image " + name + "\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fitsfio.LoadImage(name, ref p, ref header)) return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "Translation...\r\n";
                else
                    txtOut.Text += "Shift...\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // translate_interpol works on p by ref; the header is written back as it was
                // loaded, so the image size is assumed unchanged.
                translate_interpol(dx, dy, ref p);

                name = path + nom_out + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Sauvegarde de l'image " + name + "\r\n";
                else
                    txtOut.Text += "Save image " + name + "\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fitsfio.writeFits32(name, p, header)) return false;

                txtOut.Text += "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
            }

            return true;
        }

        /// <summary>
        /// Same load, transform and save sequence as TransImage, using rotation_interpol about (cx,
        /// cy) by angle.
        /// </summary>
        public bool RotImage(string path, string nom_in, string nom_out, double cx, double cy, double angle, ref FITS_2D header, TextBox txtOut)
        {
            try
            {

                if (Global.LANGUE == "FR")
                    txtOut.Text += "Rotation d'une image...\r\n";
                else
                    txtOut.Text += "Rotate an image...\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                string name;
                FileIO fitsfio = new FileIO();
                IMAGE p;
                p.pic = null;
                p.date = null;
                p.imax = 0;
                p.jmax = 0;
                p.jd = p.exposure = 0;
                p.sh = 4095;
                p.sb = 0;

                name = path + nom_in + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Chargement de l'image " + name + "\r\n";
                else
                    txtOut.Text += "Load image " + name + "\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fitsfio.LoadImage(name, ref p, ref header)) return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "Rotation...\r\n";
                else
                    txtOut.Text += "Rotate...\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The rotated pixels replace p in place before the save.
                rotation_interpol(cx, cy, angle, ref p);

                name = path + nom_out + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Sauvegarde de l'image " + name + "\r\n";
                else
                    txtOut.Text += "Save image " + name + "\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fitsfio.writeFits32(name, p, header)) return false;

                txtOut.Text += "Ok \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
            }

            return true;
        }

        /// <summary>
        /// Same load, transform and save sequence, using keystone_interpol with gamma and y0. Both
        /// log branches print the same "Keystone..." text.
        /// </summary>
        public bool KeystoneImage(string path, string nom_in, string nom_out, double gamma, double y0, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Keystone d'une image...\r\n";
                else
                    txtOut.Text += "Image keystone...\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                string name;
                FileIO fitsfio = new FileIO();
                IMAGE p;
                p.pic = null;
                p.date = null;
                p.imax = 0;
                p.jmax = 0;
                p.jd = p.exposure = 0;
                p.sh = 4095;
                p.sb = 0;

                name = path + nom_in + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Chargement de l'image " + name + "\r\n";
                else
                    txtOut.Text += "Load image " + name + "\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fitsfio.LoadImage(name, ref p, ref header)) return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "Keystone...\r\n";
                else
                    txtOut.Text += "Keystone...\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                keystone_interpol(gamma, y0, ref p);

                name = path + nom_out + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Sauvegarde de l'image " + name + "\r\n";
                else
                    txtOut.Text += "Save image " + name + "\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fitsfio.writeFits32(name, p, header)) return false;

                txtOut.Text += "Ok \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
            }

            return true;
        }

        /// <summary>
        /// Refines the centre (cx, cy) to a measured centroid, reports it rounded through
        /// current_x/current_y, then rotates about that centroid and applies the x0, y0 offsets
        /// with rotation_translation_interpol. Unlike the other drivers, it writes no opening line
        /// to the log.
        /// </summary>
        public bool RotTransImage(string path, string nom_in, string nom_out, int cx, int cy, double angle, double x0, double y0, ref int current_x, ref int current_y, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                string name;
                FileIO fitsfio = new FileIO();
                IMAGE p;
                p.pic = null;
                p.date = null;
                p.imax = 0;
                p.jmax = 0;
                p.jd = p.exposure = 0;
                p.sh = 4095;
                p.sb = 0;

                name = path + nom_in + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Chargement de l'image " + name + "\r\n";
                else
                    txtOut.Text += "Load image " + name + "\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fitsfio.LoadImage(name, ref p, ref header)) return false;

                double fmax, fwhmx, xcm, ycm, fmin;
                fmax = fwhmx = xcm = ycm = fmin = 0;
                // The first search box spans 12 pixels on each side of (cx, cy); l_max returns its
                // result in max_x and max_y.
                int ii0 = cx - 12;
                int jj0 = cx + 12;
                int ki0 = cy - 12;
                int kj0 = cy + 12;
                int max_x = 0, max_y = 0;
                l_max(p, ii0, ki0, jj0, kj0, ref max_x, ref max_y);

                // A second box, 10 pixels on each side of the l_max result, is passed to l_fwhm,
                // which fills xcm and ycm among its outputs.
                ii0 = max_x - 10; jj0 = max_x + 10;
                ki0 = max_y - 10; kj0 = max_y + 10;
                l_fwhm(p, ii0, ki0, jj0, kj0, ref fmax, ref fwhmx, ref xcm, ref ycm, ref fmin);

                // Adding 0.5 before the int cast rounds half up for non-negative values: xcm 41.6
                // gives 42 and 41.4 gives 41.
                current_x = (int)(xcm + 0.5);
                current_y = (int)(ycm + 0.5);


                if (Global.LANGUE == "FR")
                    txtOut.Text += "Transformation géométrique...\r\n";
                else
                    txtOut.Text += "Geometric transformation...\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The unrounded centroid is passed on, so the rotation centre keeps its sub-pixel
                // position.
                rotation_translation_interpol(xcm, ycm, angle, x0, y0, ref p);

                name = path + nom_out + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Sauvegarde de l'image " + name + "\r\n";
                else
                    txtOut.Text += "Save image " + name + "\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fitsfio.writeFits32(name, p, header)) return false;

                txtOut.Text += "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
            }

            return true;

        }
        #endregion

        #region INTERPOL
        /// <summary>
        /// Samples p at the fractional position (x, y) and stores the rounded result in p2. Mode 0
        /// is plain bilinear; modes 1 to 6 use separable kernels whose weights come from the
        /// intpol_* helpers. Positions outside the image, and unknown modes, leave p2 unchanged.
        /// </summary>
        public void interpol_image(double x, double y, ref IMAGE p, ref int p2, int mode)
        {
            int i2, j2, im_max, jm_max, i, j, k;
            double x2, y2, dx, dx2, dy, dy2, pp, pp1;
            int p0, p1, p3, p4, ix, jy;
            double poids;
            // Sixteen weights are enough for the widest kernel used, the 16-tap sinc of mode 6.
            double[] r = new double[16], interpol = new double[16];

            im_max = p.imax;
            jm_max = p.jmax;
            x2 = im_max; y2 = jm_max;
            i2 = im_max - 1; j2 = jm_max - 1;

            // The test uses strict upper bounds: x must be below imax and y below jmax.
            if (x >= 0 && x < x2 && y >= 0 && y < y2)
            {
                // Bilinear
                if (mode == 0)
                {
                    // Example: x=2.25, y=5.5 gives i=2, j=5, dx=0.25, dy=0.5, so pp = 0.75*(0.5*p0
                    // + 0.5*p3) + 0.25*(0.5*p1 + 0.5*p4).
                    i = (int)(x);
                    j = (int)(y);
                    // On the last column or row, the right or lower neighbour is clamped to the
                    // edge pixel, so reads never go past the image.
                    ix = Math.Min(i + 1, i2);
                    jy = Math.Min(j + 1, j2);

                    dx = x - i;
                    dx2 = 1 - dx;
                    dy = y - j;
                    dy2 = 1 - dy;
                    p0 = p.pic[i + j * im_max];
                    p1 = p.pic[ix + j * im_max];
                    p3 = p.pic[i + jy * im_max];
                    p4 = p.pic[ix + jy * im_max];
                    pp = dx2 * (dy2 * p0 + dy * p3) + dx * (dy2 * p1 + dy * p4);

                    // Adding 0.5 before truncating rounds non-negative results to the nearest
                    // integer.
                    p2 = (int)(pp + 0.5);
                }
                // Nearest, 2D Bilinear, 2D Cubic Interpolation
                else if ((mode == 1) || (mode == 2) || (mode == 3))
                {
                    int quadsize = 1, hq = 0;
                    if (mode == 1) quadsize = 1;     // Nearest
                    if (mode == 2) quadsize = 2;     // 2D Bilinear Interpolation
                    if (mode == 3) quadsize = 4;     // 2D Cubic   Interpolation

                    // hq works out to 1 for quadsizes 1 and 2, and 2 for quadsize 4, so the window
                    // starts at floor(x) for modes 1 and 2, and at floor(x)-1 for mode 3 (columns
                    // floor-1 to floor+2).
                    hq = (quadsize + 1) / 2;
                    int hx = (int)(Math.Floor(x)), hy = (int)(Math.Floor(y));
                    dx = x - hx; dy = y - hy;
                    j = hy + 1 - hq; i = hx + 1 - hq;
                    // Mode 1 uses a single weight of 1 on the pixel at floor(x), floor(y).
                    if (mode == 1) r[0] = 1.0;
                    else if (mode == 2) intpol_bilin(dx, ref r);
                    else if (mode == 3) intpol_cubic(dx, ref r);

                    // Horizontal pass: each of the quadsize rows in the window is reduced to one
                    // value using the x weights, and the results are kept in interpol.
                    for (int row = 0; row < quadsize; row++)
                    {
                        pp1 = 0.0;
                        for (int col = 0; col < quadsize; col++)
                        {
                            poids = r[col];
                            // Indices are clamped to [0, i2] and [0, j2], so near the border the
                            // edge pixels are repeated instead of being read out of range.
                            ix = Math.Max(Math.Min(i + col, i2), 0);
                            jy = Math.Max(Math.Min(j + row, j2), 0);
                            k = ix + jy * im_max;
                            pp1 += p.pic[k] * poids;
                        }
                        interpol[row] = pp1;
                    }
                    // The weights are recomputed for the vertical fraction dy and applied to the
                    // row sums from the horizontal pass.
                    if (mode == 1) r[0] = 1.0;
                    else if (mode == 2) intpol_bilin(dy, ref r);
                    else if (mode == 3) intpol_cubic(dy, ref r);

                    pp1 = 0.0;
                    for (int col = 0; col < quadsize; col++)
                    {
                        poids = r[col];
                        pp1 += interpol[col] * poids;
                    }

                    p2 = (int)(pp1 + 0.5);
                }
                // Spline 16, Spline 32, Sinc 16 Interpolation
                else if ((mode == 4) || (mode == 5) || (mode == 6))
                {
                    int quadsize = 4, hq = 1;
                    if (mode == 4) quadsize = 4;     // Spline 16
                    if (mode == 5) quadsize = 6;     // Spline 32
                    if (mode == 6) quadsize = 16;    // Sinc 16

                    // hq = quadsize/2 gives windows of floor-1 to floor+2 (4 taps), floor-2 to
                    // floor+3 (6 taps) and floor-7 to floor+8 (16 taps).
                    hq = quadsize / 2;
                    int hx = (int)(Math.Floor(x)), hy = (int)(Math.Floor(y));
                    dx = x - hx; dy = y - hy;
                    j = hy + 1 - hq; i = hx + 1 - hq;
                    if (mode == 4) intpol_spline16(dx, ref r);  // spline 16
                    else if (mode == 5) intpol_spline32(dx, ref r);  // spline 32
                    else if (mode == 6) intpol_sinc(dx, ref r, quadsize); // sinc 16

                    for (int row = 0; row < quadsize; row++)
                    {
                        pp1 = 0.0;

                        for (int col = 0; col < quadsize; col++)
                        {
                            poids = r[col];
                            ix = Math.Max(Math.Min(i + col, i2), 0);
                            jy = Math.Max(Math.Min(j + row, j2), 0);
                            k = ix + jy * im_max;
                            pp1 += p.pic[k] * poids;
                        }
                        interpol[row] = pp1;
                    }
                    // Second stage, as for modes 1 to 3: the weights for dy are applied to the
                    // per-row sums.
                    if (mode == 4) intpol_spline16(dy, ref r);  // spline 16
                    else if (mode == 5) intpol_spline32(dy, ref r);  // spline 32
                    else if (mode == 6) intpol_sinc(dy, ref r, quadsize); // sinc 16
                    pp1 = 0.0;

                    for (int col = 0; col < quadsize; col++)
                    {
                        poids = r[col];
                        pp1 += interpol[col] * poids;
                    }
                    p2 = (int)(pp1 + 0.5);
                }
            }
        }

        /// <summary>
        /// Shifts row `line` horizontally by delta_x. Output column i takes the value sampled at i
        /// - delta_x, so a delta_x of 2.5 makes column 5 sample at 2.5.
        /// </summary>
        void translate_line(ref IMAGE p, int line, double delta_x,  bool flag_interpol)
        {
            int i, j, index, im_max, jm_max, i2, j2, mode;
            double px, py;
            int[] temporary;

            // Passing true selects the 6-tap kernel branch; passing false selects linear
            // interpolation.
            if (flag_interpol) mode = 3; else mode = 0;
            im_max = p.imax;
            jm_max = p.jmax;
            i2 = im_max - 1;
            j2 = jm_max - 1;
            // The buffer starts at zero, so columns whose source falls outside the row end up as
            // 0.
            temporary = new int[im_max];
            j = line;
            for (i = 0; i < im_max; i++)
            {
                px = i - delta_x;
                py = j;
                if ((px >= 0) && (px < im_max))
                {
                    if (mode == 0)
                    {
                        int xx = (int)px;
                        int yy = (int)py;
                        int ix = Math.Min(xx + 1, i2);
                        int yx = Math.Min(yy + 1, j2);
                        double dx, dx2, dy, dy2, pp;
                        dx = px - xx;
                        dx2 = 1 - dx;
                        // With dy fixed at 0 and dy2 at 1, p3 and p4 get zero weight, and only the
                        // two horizontal neighbours on this row contribute.
                        dy = 0;
                        dy2 = 1;

                        int p0 = p.pic[xx + yy * im_max];
                        int p1 = p.pic[ix + yy * im_max];
                        int p3 = p.pic[xx + yx * im_max];
                        int p4 = p.pic[ix + yx * im_max];
                        pp = dx2 * (dy2 * p0 + dy * p3) + dx * (dy2 * p1 + dy * p4);
                        temporary[i] = (int)(pp + 0.5);
                    } // Bilinear
                    else if (mode == 3)      // Spline 32
                    {
                        double px1, py1;
                        double[] r = new double[16], interpol = new double[16];
                        int quadsize = 0, hq = 0;
                        quadsize = 6;
                        hq = quadsize / 2;
                        int hx = (int)(Math.Floor(px)), hy = (int)(Math.Floor(py));
                        px1 = px - hx; py1 = 0.0;
                        double pp1;
                        int i1, j1, x0, y0;
                        // The window covers columns hx-2 to hx+3 and rows line-2 to line+3,
                        // clamped to the image edges like interpol_image.
                        y0 = hy + 1 - hq; x0 = hx + 1 - hq;
                        intpol_spline32(px1, ref r);

                        for (j1 = 0; j1 < quadsize; j1++)
                        {
                            pp1 = 0.0;

                            for (i1 = 0; i1 < quadsize; i1++)
                            {
                                double poids = r[i1];
                                int ix = Math.Max(Math.Min(x0 + i1, i2), 0);
                                int jy = Math.Max(Math.Min(y0 + j1, j2), 0);
                                index = ix + jy * im_max;
                                pp1 += p.pic[index] * poids;
                            }
                            interpol[j1] = pp1;
                        }
                        // The vertical weights are taken at fraction 0, because the sample lies
                        // exactly on the row.
                        intpol_spline32(py1, ref r);
                        pp1 = 0.0;
                        for (i1 = 0; i1 < quadsize; i1++)
                        {
                            double poids = r[i1];
                            pp1 += interpol[i1] * poids;
                        }
                        temporary[i] = (int)(pp1 + 0.5);
                    } // 1d spline32
                }
            }
            // The row is written back only after every column has been computed, so each sample
            // reads the unshifted source pixels.
            for (i = 0; i < im_max; i++)
            {
                index = j * im_max + i;
                p.pic[index] = temporary[i];
            }
        }
    }
    #endregion

}
