/*
 * Image operations on the IMAGE struct, whose pixels sit row by row in one flat int array, so that
 * 1-based pixel (x, y) is at pic[(y-1)*imax + (x-1)]. Crop rebuilds that array. The statistics,
 * background and PSF routines only read a rectangle, a row or the whole image. The median and MMSE
 * filters build their result in a copy and write it back into the same array, so the caller's
 * pixels change even though IMAGE is passed by value. The call_ wrappers chain FileIO.LoadImage, a
 * filter and FileIO.writeFits32, and return false at the first step that fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
 

namespace dalsavan
{
    partial class Processing
    {
        private FITS_2D header_tmp;

        
        /// <summary>
        /// Allocates a fresh zero-filled buffer of imax*jmax pixels and sets the dimensions,
        /// dropping any earlier pixel data. Since p is passed by ref, the caller's variable is
        /// updated as well as the returned copy.
        /// </summary>
        public IMAGE NewImage(ref IMAGE p, int imax, int jmax)
        {
            
            p.pic = new int[imax*jmax];
            p.imax = imax;
            p.jmax = jmax;
            return p;
        }

        /// <summary>
        /// Replaces p with the inclusive rectangle (x1,y1)-(x2,y2), given in 1-based coordinates
        /// with the corners in either order. On out-of-range input it shows an error box in the
        /// language chosen by Global.LANGUE and returns false with p unchanged. Example: a 10x8
        /// image cropped with x1=3, x2=5, y1=2, y2=4 becomes 3x3, taken from 0-based columns 2..4
        /// of rows 1..3.
        /// </summary>
        public Boolean Crop(ref IMAGE p, int x1, int y1, int x2, int y2)
        {
            int i, j, xx, k, jmax2, imax2;
            int[] show_buffer;
            jmax2 = p.jmax;
            imax2 = p.imax;
            // Swapping lets the corners arrive in any order, so the widths computed below are
            // never negative.
            if (x1 > x2)
            { xx = x1; x1 = x2; x2 = xx; }
            if (y1 > y2)
            { xx = y1; y1 = y2; y2 = xx; }
            int imax = x2 - x1 + 1;
            int jmax = y2 - y1 + 1;
            
            // Accepts only rectangles lying fully inside the image in 1-based terms: x1 and y1 at
            // least 1, x2 no more than imax and y2 no more than jmax.
            if (imax > imax2 || jmax > jmax2 || x2 > imax2 || y2 > jmax2 || x1 < 1 || y1 < 1)
            {
                if (Global.LANGUE=="FR")
                    MessageBox.Show("Coordonnée d'entrée située en dehors de l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("Input coordinate out of the image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

           

            // Rows are gathered into a separate buffer first, because the source is indexed by its
            // old width imax2 while the output is packed at the new width.
            show_buffer = new int[imax * jmax];

            k = 0;
            for (j = y1-1 ; j < y2  ; j++)
            {
                // ij is the 0-based offset of row j in the source; the loop bounds turn the
                // 1-based x1..x2 into indices x1-1..x2-1.
                int ij = j * imax2;
                for (i = x1-1 ; i < x2 ; i++)
                {
                    show_buffer[k] = p.pic[ij + i];
                    k++;
                }
            }

            // A new array of exactly the cropped size replaces pic, so any other reference to the
            // old array keeps the uncropped pixels.
            p.pic = new int[imax * jmax];
            show_buffer.CopyTo(p.pic, 0);
            p.imax = imax;
            p.jmax = jmax;
            return true;
        }

        /// <summary>
        /// Same crop as Crop, with the same 1-based inclusive rectangle and corner swapping. It
        /// fails silently: out-of-range input only returns false, with no message box.
        /// </summary>
        public Boolean Crop2(ref IMAGE p, int x1, int y1, int x2, int y2)
        {
            int i, j, xx, k, jmax2, imax2;
            int[] show_buffer;
            jmax2 = p.jmax;
            imax2 = p.imax;
            if (x1 > x2)
            { xx = x1; x1 = x2; x2 = xx; }
            if (y1 > y2)
            { xx = y1; y1 = y2; y2 = xx; }
            int imax = x2 - x1 + 1;
            int jmax = y2 - y1 + 1;

            if (imax > imax2 || jmax > jmax2 || x2 > imax2 || y2 > jmax2 || x1 < 1 || y1 < 1)
            {
                return false;
            }



            show_buffer = new int[imax * jmax];

            k = 0;
            for (j = y1 - 1; j < y2; j++)
            {
                int ij = j * imax2;
                for (i = x1 - 1; i < x2; i++)
                {
                    show_buffer[k] = p.pic[ij + i];
                    k++;
                }
            }

            p.pic = new int[imax * jmax];
            show_buffer.CopyTo(p.pic, 0);
            p.imax = imax;
            p.jmax = jmax;
            return true;
        }

        /// <summary>
        /// Scans every pixel and leaves the largest value in level. The search starts from -32768,
        /// so an empty image, or one whose pixels all lie below that, reports -32768. It always
        /// returns true.
        /// </summary>
        public Boolean GetMax(IMAGE p, ref int level)
        {
            level = -32768;

            int n = p.imax * p.jmax;
            for (int k = 0; k < n; k++)
            {
                if (p.pic[k] > level) level = p.pic[k];
            }
            return true;
        }

        /// <summary>
        /// Like GetMax but skips a 5% margin on each side, using truncated limits: for a 100-wide
        /// image, 0-based columns 5 to 94 are scanned. When the limits meet, for example imax of 1
        /// gives 0 and 0, nothing is scanned and level stays -32768.
        /// </summary>
        public Boolean GetMax2(IMAGE p, ref int level)
        {
            level = -32768;


            int limite_x1 = (int)(p.imax * 0.05);
            int limite_x2 = (int)(p.imax * 0.95);
            int limite_y1 = (int)(p.jmax * 0.05);
            int limite_y2 = (int)(p.jmax * 0.95);


            for (int j = limite_y1; j < limite_y2; j++)
            {
                int ij = j * p.imax;
                for (int i = limite_x1; i < limite_x2; i++)
                {
                    if (p.pic[ij + i] > level) level = p.pic[ij + i];
                }
            }
            return true;
        }

        /// <summary>
        /// Background level of the whole image, taken as the value hmedian returns for all of its
        /// pixels.
        /// </summary>
        public Boolean GetBackground(IMAGE p, ref int level)
        {
            int[] show_buffer;

            // hmedian takes its array by ref, so it is handed a private copy and p.pic stays as it
            // is, whatever hmedian does to the array it receives.
            show_buffer = (int[])p.pic.Clone();     // must duplic, otherwite, modification is made on original data
            p.pic.CopyTo(show_buffer, 0);
            level = hmedian(ref show_buffer);
   
            return true;
        }

        /// <summary>
        /// Background of a single row. y0 is 1-based, so y0 = 1 reads pic[0..imax-1], and the row
        /// is copied out before hmedian sees it.
        /// </summary>
        public Boolean GetBackground(IMAGE p, int y0, ref int level)
        {
            int[] show_buffer;
            show_buffer = new int[p.imax];
            for (int i = 0; i < p.imax; i++)
            {
                // (y0 - 1) * imax is the start of 1-based row y0.
                show_buffer[i] = p.pic[i + (y0 - 1) * p.imax];

            }
            level = hmedian(ref show_buffer);

            return true;
        }

        /// <summary>
        /// Background over part of row y0, from column limite_x1 to limite_x2 inclusive, both
        /// 1-based and accepted in either order. Example: limite_x1=10 and limite_x2=4 become
        /// 0-based columns 3..9, so seven values go to hmedian.
        /// </summary>
        public Boolean GetBackground(IMAGE p, int limite_x1, int limite_x2, int y0, ref int level)
        {
            int[] show_buffer;
            int x1, x2, xx;
            x1 = limite_x1 - 1;
            x2 = limite_x2 - 1;
            if (x1 > x2)
            {
                xx = x1;
                x1 = x2;
                x2 = xx;
            }

            int largueur_image = x2 - x1 + 1;

            show_buffer = new int[largueur_image];
            int k1 = 0;
            for (int i = x1 ; i <= x2; i++)
            {
                show_buffer[k1] = p.pic[i + (y0 - 1) * p.imax];
                k1++;
            }
            level = hmedian(ref show_buffer);

            
  
            return true;           
        }

        /// <summary>
        /// Mean and population standard deviation over an inclusive 1-based rectangle, built from a
        /// running sum and sum of squares as sqrt(E[x²] − mean²). Unlike the other rectangle
        /// routines it does not reorder the corners: with x1 &gt; x2 or y1 &gt; y2, no pixel is
        /// read and both results come out 0.
        /// </summary>
        public void calc_sig_moy(IMAGE p, int x1, int y1, int x2, int y2, ref double sigma, ref double moyenne)
        {
            double m, s, temp;
            int i, j, k;
            int k1, kij, imax;
            m = 0.0; s = 0.0; k = 0; k1 = 0; imax = p.imax;
            for (j = y1 - 1; j < y2; j++)
            {
                kij = j * imax;
                for (i = x1 - 1; i < x2; i++)
                {
                    k++;
                    temp = p.pic[kij + i];
                    m += temp;
                    s += temp * temp;
                }
            }
            // An empty rectangle would divide by zero; with k forced to 1 and the sums still zero,
            // the results are 0.
            if (k == 0) k = 1;
            m /= k;
            // Math.Abs stops rounding error from making the variance slightly negative before the
            // square root. Example: pixels 1 and 3 give mean 2 and E[x²] = 5, so the variance is 5
            // − 4 = 1 and sigma is 1.
            sigma = Math.Sqrt(Math.Abs(s / k - m * m));
            moyenne = m;
        }

        /// <summary>
        /// Full statistics over an inclusive 1-based rectangle: mean, population sigma, the
        /// extremes and where they occur, the sums of non-negative and of negative pixels, and a
        /// background median drawn from sampled blocks. The minimum and maximum positions are
        /// stored as 0-based column and row indices, not in the 1-based terms of the inputs. Any
        /// exception is shown in a message box and the method returns false.
        /// </summary>
        public Boolean compute_stat(IMAGE p, int x1, int y1, int x2, int y2, ref double InfoStat_moyenne, ref double InfoStat_sigma, ref double InfoStat_maxi, ref int InfoStat_xmaxi, ref int InfoStat_ymaxi, ref double InfoStat_mini, ref int InfoStat_xmini, ref int InfoStat_ymini, ref double InfoStat_vol_max, ref double InfoStat_vol_min, ref int InfoStat_median)
        {
            try
            {
                // Holds the median samples: nine 5x5 blocks make at most 225 values, well inside
                // 1000.
                int[] buffer = new int[1000];
                int xx, i, j, k, imax, kij;
                double m, s, vol_max, vol_min, temp, maxi, mini;
                int xmax, ymax, xmin, ymin;
                int median;
                

                if (x1 > x2)
                {
                    xx = x1;
                    x1 = x2;
                    x2 = xx;
                }
                if (y1 > y2)
                {
                    xx = y1;
                    y1 = y2;
                    y2 = xx;
                }
                // After swapping, the rectangle must be at least 2 pixels wide and tall, otherwise
                // an internal error is reported.
                if ((x2 - x1 + 1) < 2 || (y2 - y1 + 1) < 2)
                {
                    MessageBox.Show("compute_stat : Internal error.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                imax = p.imax;
                k = 0;
                m = 0.0;
                s = 0.0;
                vol_max = 0.0;
                vol_min = 0.0;
                xmax = 0;
                ymax = 0;
                xmin = 0;
                ymin = 0;
                // If every pixel exceeds 32767, mini stays 32767 with position 0,0. Likewise, if
                // every pixel is below -32768, maxi stays -32768 with position 0,0.
                mini = 32767;
                maxi = -32768;
                for (j = y1 - 1; j < y2; j++)
                {
                    kij = j * imax;
                    for (i = x1 - 1; i < x2; i++)
                    {
                        k++;
                        temp = p.pic[kij + i];
                        m += temp;
                        s += temp * temp;
                        // vol_max collects the zero and positive pixels and vol_min the negative
                        // ones, so their total is the plain sum of the rectangle.
                        if (temp >= 0.0)
                            vol_max += temp;
                        else
                            vol_min += temp;
                        if (temp < mini)
                        {
                            mini = temp;
                            xmin = i;
                            ymin = j;
                        }
                        if (temp > maxi)
                        {
                            maxi = temp;
                            xmax = i;
                            ymax = j;
                        }
                    }
                }
                if (k == 0) k = 1;
                m /= k;
                s = Math.Sqrt(Math.Abs(s / k - m * m));
                // A flat rectangle gets sigma set to exactly 0 and the mean set to the common
                // value, dropping any rounding in the computed figures.
                if (mini == maxi)
                {
                    s = 0.0;
                    m = maxi;
                }
                median = 0;
                // The block median is used only when x2 − x1 and y2 − y1 both exceed 6, that is at
                // least 8 pixels each way. Smaller rectangles fall back on the mean.
                if ((x2 - x1 > 6) && (y2 - y1 > 6))
                {
                    k = 0;

                    // Top-left block: the first five rows and the first five columns of the
                    // rectangle.
                    for (j = y1 - 1; j < y1 + 4; j++)
                    {
                        kij = j * imax;
                        for (i = x1 - 1; i < x1 + 4; i++)
                        {
                            buffer[k++] = p.pic[kij + i];
                        }
                    }
                    // Top-right block: i starts at x2-1, and the -5 shifts the reads to 0-based
                    // columns x2-6..x2-2, five columns ending one short of the rectangle's last
                    // column, x2-1.
                    for (j = y1 - 1; j < y1 + 4; j++)
                    {
                        kij = j * imax;
                        for (i = x2 - 1; i < x2 + 4; i++)
                        {
                            buffer[k++] = p.pic[kij + i - 5];
                        }
                    }
                    // Bottom-left block: the rows shift the same way to y2-6..y2-2, ending one row
                    // above the last row.
                    for (j = y2 - 1; j < y2 + 4; j++)
                    {
                        kij = (j - 5) * imax;
                        for (i = x1 - 1; i < x1 + 4; i++)
                        {
                            buffer[k++] = p.pic[kij + i];
                        }
                    }
                    // Bottom-right block, combining both shifts.
                    for (j = y2 - 1; j < y2 + 4; j++)
                    {
                        kij = (j - 5) * imax;
                        for (i = x2 - 1; i < x2 + 4; i++)
                        {
                            buffer[k++] = p.pic[kij + i - 5];
                        }
                    }
                    // zone du milieu
                    int dx = x1 + (x2 - x1) / 2 - 1;
                    // dx and dy are 0-based midpoints of the rectangle. This centre block runs
                    // from dx−1 to dx+3 and from dy−1 to dy+3, while each of the four
                    // quarter-point blocks below runs from dx−2 to dx+2 across and dy−1 to dy+3
                    // down.
                    int dy = y1 + (y2 - y1) / 2 - 1;
                    for (j = dy - 1; j < dy + 4; j++)
                    {
                        kij = j * imax;
                        for (i = dx - 1; i < dx + 4; i++)
                        {
                            buffer[k++] = p.pic[kij + i];
                        }
                    }
                    // Block at one quarter of the width and half the height.
                    dx = x1 + (x2 - x1) / 4 - 1;
                    dy = y1 + (y2 - y1) / 2 - 1;
                    for (j = dy - 1; j < dy + 4; j++)
                    {
                        kij = j * imax;
                        for (i = dx - 2; i < dx + 3; i++)
                        {
                            buffer[k++] = p.pic[kij + i];
                        }
                    }
                    // Block at half the width and one quarter of the height.
                    dx = x1 + (x2 - x1) / 2 - 1;
                    dy = y1 + (y2 - y1) / 4 - 1;
                    for (j = dy - 1; j < dy + 4; j++)
                    {
                        kij = j * imax;
                        for (i = dx - 2; i < dx + 3; i++)
                        {
                            buffer[k++] = p.pic[kij + i];
                        }
                    }
                    // Block at three quarters of the width and half the height.
                    dx = x1 + 3 * (x2 - x1) / 4 - 1;
                    dy = y1 + (y2 - y1) / 2 - 1;
                    for (j = dy - 1; j < dy + 4; j++)
                    {
                        kij = j * imax;
                        for (i = dx - 2; i < dx + 3; i++)
                        {
                            buffer[k++] = p.pic[kij + i];
                        }
                    }
                    // Block at half the width and three quarters of the height.
                    dx = x1 + (x2 - x1) / 2 - 1;
                    dy = y1 + 3 * (y2 - y1) / 4 - 1;
                    for (j = dy - 1; j < dy + 4; j++)
                    {
                        kij = j * imax;
                        for (i = dx - 2; i < dx + 3; i++)
                        {
                            buffer[k++] = p.pic[kij + i];
                        }
                    }
                    // Only the k filled samples are copied out, so the unused tail of buffer does
                    // not enter the median.
                    int[] show_buffer = new int[k];
                    for (i = 0; i < k; i++)
                    {
                        show_buffer[i] = buffer[i];
                    }
                    median = hmedian(ref show_buffer);
                }
                else
                {
                    // Falls back on the mean, truncated toward zero by the int cast: 12.7 gives 12
                    // and -3.4 gives -3.
                    median = (int)m;
                }
                InfoStat_moyenne = m;
                InfoStat_sigma = s;
                InfoStat_maxi = maxi;
                InfoStat_xmaxi = xmax;
                InfoStat_ymaxi = ymax;
                InfoStat_mini = mini;
                InfoStat_xmini = xmin;
                InfoStat_ymini = ymin;
                InfoStat_vol_max = vol_max;
                InfoStat_vol_min = vol_min;
                InfoStat_median = median;

                return true;
            }
            catch (Exception Ex)
            {
                MessageBox.Show("Erreur : " + Ex);
                return false;
            }
        }

        /// <summary>
        /// Loads path + nom_in + Global.FITS into a fresh IMAGE, runs median_filter with the given
        /// kernel size, and saves to path + nom_out + Global.FITS with writeFits32, reusing the
        /// header that LoadImage filled. It returns false at the first failing step, so writeFits32
        /// is not reached if loading or filtering fails.
        /// </summary>
        public Boolean call_median_filter(string path, string nom_in, string nom_out, int taille_kernel, ref FITS_2D header)
        {
            IMAGE p;
            p.pic = null; p.date = null;
            p.imax = 0; p.jmax = 0;
            p.jd = 0;
            p.exposure = 0;
            p.sh = 4095;      // fits 12 bits
            p.sb = 0;

            FileIO fio = new FileIO();

            string path2 = path + nom_in + Global.FITS;

            if (!fio.LoadImage(path2, ref p, ref header))
            {
                return false;
            }
            // median_filter receives a copy of the IMAGE struct, but that copy shares the pic
            // array, so the filtered pixels are what writeFits32 saves.
            if(!median_filter(p, taille_kernel))
              {
                  return false;
              }
            path2 = path + nom_out + Global.FITS;
             
            if(!fio.writeFits32(path2, p,header))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same load, filter and save chain as call_median_filter, but using median_filter_opt,
        /// which replaces only pixels that stand out from their neighbourhood.
        /// </summary>
        public Boolean call_median_filter_opt(string path, string nom_in, string nom_out, int taille_kernel, ref FITS_2D header)
        {
            IMAGE p;
            p.pic = null; p.date = null;
            p.imax = 0; p.jmax = 0;
            p.jd = 0;
            p.exposure = 0;
            p.sh = 4095;      // fits 12 bits
            p.sb = 0;

            FileIO fio = new FileIO();

            string path2 = path + nom_in + Global.FITS;

            if (!fio.LoadImage(path2, ref p, ref header))
            {
                return false;
            }
            if (!median_filter_opt(p, taille_kernel))
            {
                return false;
            }
            path2 = path + nom_out + Global.FITS;

            if (!fio.writeFits32(path2, p, header))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Batch form that processes files numbered 1 to nb by appending the number to both base
        /// names. For example, nom_in "img" with k = 3 reads path + "img3" + Global.FITS and writes
        /// nom_out + "3". Progress lines go to txtOut, and each load refills the same IMAGE and
        /// header. With nb below 1, nothing is done and it returns true.
        /// </summary>
        public Boolean call_median_filter(string path, string nom_in, string nom_out, int taille_kernel, int nb, ref FITS_2D header, TextBox txtOut)
        {
            IMAGE p;
            p.pic = null; p.date = null;
            p.imax = 0; p.jmax = 0;
            p.jd = 0;
            p.exposure = 0;
            p.sh = 4095;      // fits 12 bits
            p.sb = 0;

            FileIO fio = new FileIO();



            for (int k = 1; k <= nb; k++)
            {
                // DoEvents lets the window handle input, such as whatever sets Form1.StopPgm,
                // before each file. The flag is checked only here, so a stop takes effect between
                // files, never in the middle of one.
                Application.DoEvents();
                if (Form1.StopPgm)
                {
                    if (Global.LANGUE == "FR")
                    { txtOut.Text = txtOut.Text + "Arrêt utilisateur." + Environment.NewLine; }
                    else
                    { txtOut.Text = txtOut.Text + "User stop." + Environment.NewLine; }
                    // Moving the caret to the end and scrolling keeps the newest log line in view.
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    // A user stop returns false just like an error, and files already written stay
                    // in place.
                    return false;
                }

                string path2 = path + nom_in + k.ToString() + Global.FITS;
                if (Global.LANGUE=="FR")
                { txtOut.Text = txtOut.Text + "Image : " + path2 + Environment.NewLine; }
                else
                { txtOut.Text = txtOut.Text + "Image: " + path2 + Environment.NewLine; }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                if (!fio.LoadImage(path2, ref p, ref header))
                {
                    return false;
                }
                if (!median_filter(p, taille_kernel))
                {
                    return false;
                }
                path2 = path + nom_out + k.ToString() + Global.FITS;

                if (!fio.writeFits32(path2, p, header))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces each interior pixel with hmedian of its taille_kernel x taille_kernel window,
        /// in place in p.pic. Every window reads the unfiltered p.pic while results go to temp, so
        /// earlier outputs never feed later windows. A border half a kernel wide keeps its original
        /// values. The kernel size must be odd: with 4, half is 2, the loops push 25 values into
        /// L's 16 slots, and the exception ends in the catch, which shows it and returns false.
        /// </summary>
        public Boolean median_filter(IMAGE p, int taille_kernel)
        {
            try
            {
                int moitie_taille_kernel = taille_kernel / 2;

                int[] L = new int[taille_kernel * taille_kernel];

                int imax = p.imax;
                int jmax = p.jmax;

                int[] temp = new int[imax * jmax];
                p.pic.CopyTo(temp, 0);

                // bords non traites
                for (int j = moitie_taille_kernel; j < (jmax - moitie_taille_kernel); j++)
                {
                    int jj = j * imax;
                    for (int i = moitie_taille_kernel; i < (imax - moitie_taille_kernel); i++)
                    {

                        // L is reused for every pixel and refilled completely before hmedian sees
                        // it, so nothing hmedian leaves in it carries over.
                        int L_k = 0;
                        int ij = jj + i;
                        for (int m = -moitie_taille_kernel; m <= moitie_taille_kernel; m++)
                        {
                            // iij is the flat index of the window row m rows away; adding k steps
                            // across the columns.
                            int iij = ij + m * imax;
                            for (int k = -moitie_taille_kernel; k <= moitie_taille_kernel; k++)
                            {
                                L[L_k] = p.pic[iij + k];
                                L_k++;
                            }
                        }

                        int x = hmedian(ref L);
                        temp[jj + i] = x;
                    }

                }
                temp.CopyTo(p.pic, 0);
                return true;
            }
            catch (Exception Ex)
            {
                MessageBox.Show("Erreur : " + Ex);
                return false;
            }
        }


        /// <summary>
        /// Same median filter on a bare pixel array with explicit dimensions. p must hold at least
        /// imax*jmax values and is changed in place.
        /// </summary>
        public Boolean median_filter(int[] p, int imax, int jmax, int taille_kernel)
        {
            try
            {
                int moitie_taille_kernel = taille_kernel / 2;

                int[] L = new int[taille_kernel * taille_kernel];

                int[] temp = new int[imax * jmax];
                p.CopyTo(temp, 0);

                // bords non traites
                for (int j = moitie_taille_kernel; j < (jmax - moitie_taille_kernel); j++)
                {
                    int jj = j * imax;
                    for (int i = moitie_taille_kernel; i < (imax - moitie_taille_kernel); i++)
                    {

                        int L_k = 0;
                        int ij = jj + i;
                        for (int m = -moitie_taille_kernel; m <= moitie_taille_kernel; m++)
                        {
                            int iij = ij + m * imax;
                            for (int k = -moitie_taille_kernel; k <= moitie_taille_kernel; k++)
                            {
                                L[L_k] = p[iij + k];
                                L_k++;
                            }
                        }

                        int x = hmedian(ref L);
                        temp[jj + i] = x;
                    }

                }
                temp.CopyTo(p, 0);
                return true;
            }
            catch (Exception Ex)
            {
                MessageBox.Show("Erreur : " + Ex);
                return false;
            }
        }

        /// <summary>
        /// Each interior pixel is compared with med1, the hmedian result for its whole window, and
        /// the threshold med2 comes from the deviations of the other entries. Example with a 3x3
        /// window: if med1 is 11 and med2 is 1, a centre of 100 (difference 89) becomes 11, while a
        /// centre of 12 (difference 1) is kept. Borders half a kernel wide are untouched, and the
        /// kernel size must be odd.
        /// </summary>
        public Boolean median_filter_opt(IMAGE p, int taille_kernel)
        {
            // fonction optimisée 
            // soustrait le FWHM médian à toutes les valeurs comprises dans le kernel
            // n'utilise pas la valeur du pixel à lui même
            // si la difference entre la valeur du pixel original (au centre du kernel) et la valeur médiane 
            // est superieur à la valeur médiane de la FWHM alors on remplace par la valeur médiane. 

            try
            {
                int moitie_taille_kernel = taille_kernel / 2;

                int[] L = new int[taille_kernel * taille_kernel];
                // M holds one entry fewer than L, because the entry at index L.Length/2 is
                // skipped.
                int[] M = new int[L.Length-1];

                int imax = p.imax;
                int jmax = p.jmax;

                int[] temp = new int[imax * jmax];
                p.pic.CopyTo(temp, 0);

                // bords non traites
                for (int j = moitie_taille_kernel; j < (jmax - moitie_taille_kernel); j++)
                {
                    int jj = j * imax;
                    for (int i = moitie_taille_kernel; i < (imax - moitie_taille_kernel); i++)
                    {

                        int L_k = 0;
                        int ij = jj + i;
                        for (int m = -moitie_taille_kernel; m <= moitie_taille_kernel; m++)
                        {
                            int iij = ij + m * imax;
                            for (int k = -moitie_taille_kernel; k <= moitie_taille_kernel; k++)
                            {
                                L[L_k] = p.pic[iij + k];
                                L_k++;
                            }
                        }

                            int med1 = hmedian(ref L);
                            L_k = 0;
                            for (int k = 0; k < L.Length; k++)
                            {
                                // L.Length/2 is the centre index of the window as gathered row by
                                // row, for example 4 for a 3x3 window. The test applies to L as it
                                // stands after the hmedian call.
                                if (k != (L.Length / 2))  // pas le pixel au centre
                                {
                                    M[L_k] = Math.Abs(L[k] - med1);
                                    L_k++;
                                }
                                
                            }


                            int med2 = hmedian(ref M);

                            // temp still holds this pixel's original value here, because each cell
                            // of temp is written only during its own pixel's step.
                            if (Math.Abs(temp[jj + i] - med1) > med2)
                                temp[jj + i] = med1;
                            
                        
                    }

                }
                temp.CopyTo(p.pic, 0);
                return true;
            }
            catch (Exception Ex)
            {
                MessageBox.Show("Erreur : " + Ex);
                return false;
            }
        }

        /// <summary>
        /// Like median_filter_opt, but the test runs iteration = 2 times per pixel on a private
        /// copy of the window, L2. The second pass sees a centre that the first pass may already
        /// have replaced, and it may change it again or leave it. Only the final centre value goes
        /// into temp.
        /// </summary>
        public Boolean median_filter_opt2(IMAGE p, int taille_kernel)
        {
            // fonction optimisée 
            // soustrait le FWHM médian à toutes les valeurs comprises dans le kernel
            // n'utilise pas la valeur du pixel à lui même
            // si la difference entre la valeur du pixel original (au centre du kernel) et la valeur médiane 
            // est superieur à la valeur médiane de la FWHM alors on remplace par la valeur médiane. 

            try
            {
                int moitie_taille_kernel = taille_kernel / 2;

                int[] L = new int[taille_kernel * taille_kernel];
                int[] L2 = new int[taille_kernel * taille_kernel];
                int[] M = new int[L.Length - 1];

                int imax = p.imax;
                int jmax = p.jmax;

                int[] temp = new int[imax * jmax];
                p.pic.CopyTo(temp, 0);

                int iteration = 2;

                // bords non traites
                for (int j = moitie_taille_kernel; j < (jmax - moitie_taille_kernel); j++)
                {
                    int jj = j * imax;
                    for (int i = moitie_taille_kernel; i < (imax - moitie_taille_kernel); i++)
                    {

                        int L_k = 0;
                        int ij = jj + i;
                        for (int m = -moitie_taille_kernel; m <= moitie_taille_kernel; m++)
                        {
                            int iij = ij + m * imax;
                            for (int k = -moitie_taille_kernel; k <= moitie_taille_kernel; k++)
                            {
                                L2[L_k] = p.pic[iij + k];
                                L_k++;
                            }
                        }

                        
                        for (int t = 0; t < iteration; t++)
                        {
                            // repetes xx fois le filtre
                            for (int l = 0; l < L.Length; l++)
                                L[l] = L2[l];

                            int med1 = hmedian(ref L);
                            L_k = 0;
                            for (int k = 0; k < L.Length; k++)
                            {
                                if (k != (L.Length / 2))  // pas le pixel au centre
                                {
                                    M[L_k] = Math.Abs(L[k] - med1);
                                    L_k++;
                                }

                            }


                            int med2 = hmedian(ref M);

                            // L2.Length/2 is the centre entry, for example entry 4 of 9 for a 3x3
                            // window; a replacement made here is what the next pass sees.
                            if (Math.Abs(L2[L2.Length /2] - med1) > med2)
                                L2[L2.Length / 2] = med1;

                        }

                        // The output is the centre after both passes. The neighbours in L2 are
                        // never changed, so they stay original values.
                        temp[jj + i] = L2[L2.Length / 2];
                    }

                }
                temp.CopyTo(p.pic, 0);
                return true;
            }
            catch (Exception Ex)
            {
                MessageBox.Show("Erreur : " + Ex);
                return false;
            }
        }

        /// <summary>
        /// Adaptive smoothing: for each interior pixel it takes the window mean and population
        /// variance d and sets the pixel to mean + max(0, d − sigma) / d × (pixel − mean). Because
        /// sigma is subtracted from a variance, it is on the scale of squared pixel values. A
        /// window whose variance is at most sigma gets its local mean, while a busy window keeps
        /// most of the pixel's offset. Borders half a kernel wide are untouched, and the kernel
        /// size must be odd.
        /// </summary>
        public Boolean mmse_filter(IMAGE p, double sigma, int taille_kernel)
        {
            try
            {
                int moitie_taille_kernel = taille_kernel / 2;

                int[] L = new int[taille_kernel * taille_kernel];
                int imax = p.imax;
                int jmax = p.jmax;

                int[] temp = new int[imax * jmax];
                p.pic.CopyTo(temp, 0);

                // bords non traites
                for (int j = moitie_taille_kernel; j < (jmax - moitie_taille_kernel); j++)
                {
                    int jj = j * imax;
                    for (int i = moitie_taille_kernel; i < (imax - moitie_taille_kernel); i++)
                    {

                        int L_k = 0;
                        int ij = jj + i;
                        for (int m = -moitie_taille_kernel; m <= moitie_taille_kernel; m++)
                        {
                            int iij = ij + m * imax;
                            for (int k = -moitie_taille_kernel; k <= moitie_taille_kernel; k++)
                            {
                                L[L_k] = p.pic[iij + k];
                                L_k++;
                            }
                        }

                        // For an odd kernel, n equals taille_kernel squared.
                        int n = L_k;

                        double moy = 0;
                        for (int t = 0; t < n; t++)
                        {
                            moy += L[t];
                        }

                        double moy_locale = moy / n;

                        moy = 0;

                        for (int t = 0; t < n; t++)
                        {
                            moy += (L[t] - moy_locale) * (L[t] - moy_locale);
                        }

                        // d is the population variance: the squared deviations are divided by n,
                        // not by n − 1.
                        double d = moy / n;

                        // A flat window has zero variance; keeping the pixel as it is avoids
                        // dividing by zero.
                        if (d == 0)
                            temp[jj + i] = p.pic[jj + i];
                        else
                        {
                            // Example: mean 100, d = 50, sigma = 20 and pixel 110 give coef 30 and
                            // 100 + 0.6 × 10 = 106; with sigma of 50 or more the result is 100.
                            // The int cast truncates toward zero.
                            double coef = Math.Max((double)0.0, (d - sigma));
                            temp[jj + i] = (int)(moy_locale + (coef / d) * (p.pic[jj + i] - moy_locale));
                        }
                    }

                }
                temp.CopyTo(p.pic, 0);
                return true;
            }
            catch (Exception Ex)
            {
                MessageBox.Show("Erreur : " + Ex);
                return false;
            }
        }

        /// <summary>
        /// Estimates a star profile in an inclusive 1-based rectangle. Pixels are summed down
        /// columns and along rows into two 1-D profiles, each profile gets starting values and goes
        /// to MipsParaFit, and the fitted parameters give widths, position, background and an
        /// integral. Results go out through the ref parameters. On the internal error or an
        /// exception, it shows a message and returns false with the outputs unchanged.
        /// </summary>
        public Boolean compute_psf(IMAGE p, int x1, int y1, int x2, int y2, ref double psf_fwhmx, ref double psf_fwhmy, ref double psf_posx, ref double psf_posy, ref double psf_fond, ref double psf_integrale)
        {
            try
            {
                int i, j, aux;
                // One profile sample per column or row; widths above 999 are refused below so that
                // they fit.
                double[] buffer = new double[1000];

                double[] PARAM_X = new double[4], PARAM_Y = new double[4];

                if (x1 > x2)
                {
                    aux = x1;
                    x1 = x2;
                    x2 = aux;
                }
                if (y1 > y2)
                {
                    aux = y1;
                    y1 = y2;
                    y2 = aux;
                }
                // A box narrower than five pixels is widened to five around its midpoint: x1 = 10,
                // x2 = 11 gives midpoint 10 and becomes 8..12.
                if ((x2 - x1 + 1) < 5)
                {
                    aux = (x2 + x1) / 2;
                    x1 = aux - 2;
                    x2 = aux + 2;
                }
                if ((y2 - y1 + 1) < 5)
                {
                    aux = (y2 + y1) / 2;
                    y1 = aux - 2;
                    y2 = aux + 2;
                }
                int imax = p.imax;
                int jmax = p.jmax;
                // A box past an edge is pulled back inside with a six-pixel span, for example x1 =
                // -1 becomes 1..6. This assumes the image is at least six pixels in that
                // direction.
                if (x1 < 1)
                {
                    x1 = 1;
                    x2 = x1 + 5;
                }
                if (y1 < 1)
                {
                    y1 = 1;
                    y2 = y1 + 5;
                }
                if (x2 > imax)
                {
                    x2 = imax;
                    x1 = x2 - 5;
                }
                if (y2 > jmax)
                {
                    y2 = jmax;
                    y1 = y2 - 5;
                }
                if ((x2 - x1 + 1) > 999 || (y2 - y1 + 1) > 999)
                {
                    MessageBox.Show("compute_psf : Internal error.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // buffer[k] is the sum of 0-based column x1−1+k over the box's rows, giving the
                // horizontal profile.
                int k = 0;
                for (i = x1 - 1; i < x2; i++)
                {
                    double m = 0.0;
                    for (j = y1 - 1; j < y2; j++)
                    {
                        int ij = j * imax;
                        m += p.pic[ij + i];
                    }
                    buffer[k] = m;
                    k++;
                }

                int n = x2 - x1 + 1;

                // Starting values for the fit: [0] the largest column sum, [1] its index in the
                // profile, [2] set to 1.0 and [3] the mean of the two end samples as a baseline.
                // [0] is then made relative to that baseline.
                PARAM_X[0] = -32000.0;
                PARAM_X[1] = 0.0;
                for (k = 0; k < n; k++)
                {
                    if (buffer[k] > PARAM_X[0])
                    {
                        PARAM_X[0] = buffer[k];
                        PARAM_X[1] = k;
                    }
                }
                PARAM_X[2] = 1.0;
                PARAM_X[3] = (buffer[0] + buffer[n - 1]) / 2.0;
                PARAM_X[0] -= PARAM_X[3];
                double VC = 0.0;
                // MipsParaFit receives the PARAM_X array itself, so the values read from PARAM_X
                // further down are whatever it leaves there.
                MipsParaFit(n, buffer, PARAM_X, ref VC);
                k = 0;
                // Second profile: buffer[k] now sums row y1−1+k across the box's columns, and n is
                // reset to the box height.
                for (i = y1 - 1; i < y2; i++)
                {
                    double m = 0.0;
                    int ii = i * imax;
                    for (j = x1 - 1; j < x2; j++)
                    {
                        m += p.pic[ii + j];
                    }
                    buffer[k] = m;
                    k++;
                }
                n = y2 - y1 + 1;
                PARAM_Y[0] = -32000.0;
                PARAM_Y[1] = 0.0;
                for (k = 0; k < n; k++)
                {
                    if (buffer[k] > PARAM_Y[0])
                    {
                        PARAM_Y[0] = buffer[k];
                        PARAM_Y[1] = k;
                    }
                }
                PARAM_Y[2] = 1.0;
                PARAM_Y[3] = (buffer[0] + buffer[n - 1]) / 2.0;
                PARAM_Y[0] -= PARAM_Y[3];
                double HC = 0.0;
                MipsParaFit(n, buffer, PARAM_Y, ref HC);
                // The square root of each fitted [2] is used as a width, and that width times
                // 1.665109 is reported as psf_fwhmx or psf_fwhmy.
                double sigma1 = Math.Sqrt(PARAM_X[2]);
                double sigma2 = Math.Sqrt(PARAM_Y[2]);
                double sigmax = 1.665109 * sigma1;
                double sigmay = 1.665109 * sigma2;
                double integrale = (PARAM_X[0] + PARAM_Y[0]) * (sigma1 + sigma2) * 1.7724538 / 4.0;
                PARAM_X[0] = PARAM_X[0] / sigma2 / 1.7724538;
                PARAM_Y[0] = PARAM_Y[0] / sigma1 / 1.7724538;
                double peak = (PARAM_X[0] + PARAM_Y[0]) / 2.0;
                // Adding x1 to the profile index gives a 1-based position: a peak at k = 3 in a
                // box starting at x1 = 10 reports 13, which is 0-based column 12. [1] is a double,
                // so a fractional fitted index carries through.
                double posx = PARAM_X[1] + x1;
                double posy = PARAM_Y[1] + y1;
                // Each baseline is a sum over the box's other dimension, so dividing by that pixel
                // count gives a per-pixel background, and psf_fond averages the two. Example: a
                // column baseline of 500 over 5 rows is 100 per pixel.
                PARAM_X[3] = PARAM_X[3] / (y2 - y1 + 1);
                PARAM_Y[3] = PARAM_Y[3] / (x2 - x1 + 1);
                double fond = (PARAM_X[3] + PARAM_Y[3]) / 2.0;


                psf_fwhmx = sigmax;
                psf_fwhmy = sigmay;
                psf_posx = posx;
                psf_posy = posy;
                psf_fond = fond;
                psf_integrale = integrale;

                return true;
            }
            catch (Exception Ex)
            {
                MessageBox.Show("Erreur : " + Ex);
                return false;
            }
        }

        /// <summary>
        /// Same estimate as compute_psf, but on a double pixel array with explicit imax and jmax. p
        /// must be stored row by row and hold at least imax*jmax values. Its error message still
        /// names compute_psf.
        /// </summary>
        public Boolean compute_psf2(double[] p, int imax, int jmax, int x1, int y1, int x2, int y2, ref double psf_fwhmx, ref double psf_fwhmy, ref double psf_posx, ref double psf_posy, ref double psf_fond, ref double psf_integrale)
        {
            try
            {
                int i, j, aux;
                double[] buffer = new double[1000];

                double[] PARAM_X = new double[4], PARAM_Y = new double[4];

                if (x1 > x2)
                {
                    aux = x1;
                    x1 = x2;
                    x2 = aux;
                }
                if (y1 > y2)
                {
                    aux = y1;
                    y1 = y2;
                    y2 = aux;
                }
                if ((x2 - x1 + 1) < 5)
                {
                    aux = (x2 + x1) / 2;
                    x1 = aux - 2;
                    x2 = aux + 2;
                }
                if ((y2 - y1 + 1) < 5)
                {
                    aux = (y2 + y1) / 2;
                    y1 = aux - 2;
                    y2 = aux + 2;
                }

                // Same edge clamping as compute_psf, against the imax and jmax passed in rather
                // than fields of an IMAGE.
                if (x1 < 1)
                {
                    x1 = 1;
                    x2 = x1 + 5;
                }
                if (y1 < 1)
                {
                    y1 = 1;
                    y2 = y1 + 5;
                }
                if (x2 > imax)
                {
                    x2 = imax;
                    x1 = x2 - 5;
                }
                if (y2 > jmax)
                {
                    y2 = jmax;
                    y1 = y2 - 5;
                }
                if ((x2 - x1 + 1) > 999 || (y2 - y1 + 1) > 999)
                {
                    MessageBox.Show("compute_psf : Internal error.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                int k = 0;
                for (i = x1 - 1; i < x2; i++)
                {
                    double m = 0.0;
                    for (j = y1 - 1; j < y2; j++)
                    {
                        int ij = j * imax;
                        m += p[ij + i];
                    }
                    buffer[k] = m;
                    k++;
                }

                int n = x2 - x1 + 1;

                PARAM_X[0] = -32000.0;
                PARAM_X[1] = 0.0;
                for (k = 0; k < n; k++)
                {
                    if (buffer[k] > PARAM_X[0])
                    {
                        PARAM_X[0] = buffer[k];
                        PARAM_X[1] = k;
                    }
                }
                PARAM_X[2] = 1.0;
                PARAM_X[3] = (buffer[0] + buffer[n - 1]) / 2.0;
                PARAM_X[0] -= PARAM_X[3];
                double VC = 0.0;
                MipsParaFit(n, buffer, PARAM_X, ref VC);
                k = 0;
                for (i = y1 - 1; i < y2; i++)
                {
                    double m = 0.0;
                    int ii = i * imax;
                    for (j = x1 - 1; j < x2; j++)
                    {
                        m += p[ii + j];
                    }
                    buffer[k] = m;
                    k++;
                }
                n = y2 - y1 + 1;
                PARAM_Y[0] = -32000.0;
                PARAM_Y[1] = 0.0;
                for (k = 0; k < n; k++)
                {
                    if (buffer[k] > PARAM_Y[0])
                    {
                        PARAM_Y[0] = buffer[k];
                        PARAM_Y[1] = k;
                    }
                }
                PARAM_Y[2] = 1.0;
                PARAM_Y[3] = (buffer[0] + buffer[n - 1]) / 2.0;
                PARAM_Y[0] -= PARAM_Y[3];
                double HC = 0.0;
                MipsParaFit(n, buffer, PARAM_Y, ref HC);
                double sigma1 = Math.Sqrt(PARAM_X[2]);
                double sigma2 = Math.Sqrt(PARAM_Y[2]);
                double sigmax = 1.665109 * sigma1;
                double sigmay = 1.665109 * sigma2;
                double integrale = (PARAM_X[0] + PARAM_Y[0]) * (sigma1 + sigma2) * 1.7724538 / 4.0;
                PARAM_X[0] = PARAM_X[0] / sigma2 / 1.7724538;
                PARAM_Y[0] = PARAM_Y[0] / sigma1 / 1.7724538;
                double peak = (PARAM_X[0] + PARAM_Y[0]) / 2.0;
                double posx = PARAM_X[1] + x1;
                double posy = PARAM_Y[1] + y1;
                PARAM_X[3] = PARAM_X[3] / (y2 - y1 + 1);
                PARAM_Y[3] = PARAM_Y[3] / (x2 - x1 + 1);
                double fond = (PARAM_X[3] + PARAM_Y[3]) / 2.0;


                psf_fwhmx = sigmax;
                psf_fwhmy = sigmay;
                psf_posx = posx;
                psf_posy = posy;
                psf_fond = fond;
                psf_integrale = integrale;

                return true;
            }
            catch (Exception Ex)
            {
                MessageBox.Show("Erreur : " + Ex);
                return false;
            }
        }
        
    }
}
