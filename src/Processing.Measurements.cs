/*
 * Measures and corrects astronomical-style images stored row by row in p.pic, with p.imax columns
 * and p.jmax rows. Most routines take rectangle corners in 1-based inclusive pixel coordinates,
 * swap reversed corners, clamp them, and return results through ref parameters. l_gainx rescales
 * the image in place and l_opt fills a caller-supplied profile array; the other routines only read
 * the pixels. The routines are independent of each other and share only the image and the class
 * helpers hmedian and MipsParaFit.
 */
namespace dalsavan
{
    using System;
    using System.Windows.Forms;

    internal partial class Processing
    // processing algorithms
    {
        /// <summary>
        /// Flattens the image row by row. It computes one mean level over the chosen rectangle,
        /// then multiplies every full image row by that mean divided by the row's median over
        /// columns x1..x2. Coordinates arrive 1-based, and the return value is false, after a
        /// message box, when the range is rejected.
        /// </summary>
        public bool l_gainx(ref IMAGE p, int _x1, int _y1, int _x2, int _y2)
        {
            // division of each line with its median over a given range
            int x1, y1, x2, y2, i, j, k, h, n, width;
            int[] tab;
            double sum, mean;

            // Turns the 1-based user corners into 0-based indices, then orders each pair so that
            // x1 <= x2 and y1 <= y2.
            x1 = _x1 - 1;
            x2 = _x2 - 1;
            y1 = _y1 - 1;
            y2 = _y2 - 1;
            if (x1 > x2)
            {
                int _t = x1; x1 = x2; x2 = _t;
            }
            if (y1 > y2)
            {
                int _t = y1; y1 = y2; y2 = _t;
            }
            width = x2 - x1 + 1;
            // Rejects a column range wider than the image width plus one. The message language
            // follows Global.LANGUE.
            if (p.imax < width - 1)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("La largeur minimale de l'image doit être au moins de " + width.ToString() + " pixels.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    MessageBox.Show("The minimal image vertical size is of " + width.ToString() + " pixels", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                return false;
            }
            // After this check and the next one, x1..x2 and y1..y2 are valid 0-based column and
            // row indices.
            if (x1 < 0 || x2 > p.imax - 1)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Limite X1 ou X2 en dehors de l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    MessageBox.Show("(X1, X2) domain out of the image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                return false;
            }
            if (y1 < 0 || y2 > p.jmax - 1)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Limite Y1 ou Y2 en dehors de l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    MessageBox.Show("(Y1, Y2) domain out of the image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                return false;
            }


            // The mean loops stop before x2 and y2, so the last column and row of the rectangle
            // are not summed. For example, x1=0 and x2=3 sum columns 0, 1 and 2.
            n = 0; sum = 0;	//calcul de la moyenne globale
            for (j = y1; j < y2; j++)
            {
                for (i = x1; i < x2; i++)
                {
                    sum += p.pic[i + j * p.imax];
                    n++;
                }
            }
            mean = sum / n;	// valeur moyenne utilisee pour remise a niveau

            // The buffer has one slot per column x1..x2 inclusive and is refilled for each row, so
            // any reordering hmedian makes does not carry over to the next row.
            tab = new int[x2 - x1 + 1];
            int i_gainx;
            // Every row of the image is rescaled, not only rows y1..y2. The row range only chooses
            // where the reference mean comes from.
            for (h = 0; h < p.jmax; h++)  // for all lines of the image
            {
                i_gainx = 0;
                for (i = x1; i <= x2; i++)
                {
                    tab[i_gainx] = p.pic[i + h * p.imax];
                    i_gainx++;
                }
                // n is reused here to hold the value hmedian returns for this row's slice.
                n = hmedian(ref tab);
                // Rows whose median is 0 are left unchanged, which avoids a division by zero.
                if (n != 0)
                {
                    for (k = 0; k < p.imax; k++)
                    {
                        // The whole row, all p.imax pixels, is scaled. With mean 1000 and median
                        // 500, a pixel of 300 becomes 600. The int cast truncates the fraction
                        // toward zero.
                        p.pic[k + h * p.imax] = (int)(mean * p.pic[k + h * p.imax] / n);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Gathers statistics of the 1-based inclusive rectangle x1,y1 to x2,y2: extremes, mean,
        /// standard deviation, the plain sum (cumul and count_total), and count, which is the sum
        /// divided by the number of columns.
        /// </summary>
        public void l_stat(IMAGE p, int x1, int y1, int x2, int y2, ref int max, ref int min, ref double moyenne, ref double sigma, ref int count, ref double count_total, ref double cumul)
        //calcul min, max, moyenne, sigma dans le rectangle x1,y1 x2,y2
        {
            int imax, jmax, i, j, ind, val;
            double val_d, sum, sum2;

            imax = p.imax;
            jmax = p.jmax;

            if (x2 < x1)
            {
                int _t = x2; x2 = x1; x1 = _t;
            }
            if (y2 < y1)
            {
                int _t = y2; y2 = y1; y1 = _t;
            }
            // A corner below 1 is moved to 2, and one past the image edge is moved to the
            // last-but-one pixel. The loops then run over 0-based indices x1-1..x2-1 and
            // y1-1..y2-1.
            if (x1 < 1) x1 = 2;
            if (x2 > imax) x2 = imax - 1;
            if (y1 < 1) y1 = 2;
            if (y2 > jmax) y2 = jmax - 1;

            // These sentinels sit far outside the int pixel range normally seen, so the first
            // pixel read replaces both of them.
            max = -1032768;
            min = 1032768;
            sum = 0;
            sum2 = 0;
            int n = 0;
            for (j = y1 - 1; j < y2; j++)
            {
                for (i = x1 - 1; i < x2; i++)
                {
                    ind = j * imax + i;
                    val = p.pic[ind];
                    val_d = p.pic[ind];
                    sum += val_d;
                    sum2 += val_d * val_d;
                    if (val > max) max = val;
                    if (val < min) min = val;
                    n++;
                }
            }
            // An empty rectangle gives mean 0 instead of a division by zero.
            if (n == 0) n = 1;
            moyenne = sum / n;
            // Uses the variance as mean of squares minus square of mean. Abs keeps a tiny negative
            // rounding result from giving NaN in Sqrt.
            sigma = Math.Sqrt(Math.Abs(sum2 / n - moyenne * moyenne));
            cumul = sum;

            //comptage sur 1 ligne
            n = 0;
            sum = 0;
            // Columns are the outer loop and n counts columns, so count is the average column sum.
            // For example, 4 columns by 3 rows of value 10 give sum 120, n=4 and count 30.
            for (i = x1 - 1; i < x2; i++)
            {
                for (j = y1 - 1; j < y2; j++)
                {
                    ind = j * imax + i;
                    sum += p.pic[ind];
                }
                n++;
            }
            count = (int)(sum / n);
            count_total = sum;
        }

        /// <summary>
        /// Same as l_stat, but it also returns the median. Max, min, mean and sigma are taken after
        /// dropping the first and last 20 entries of the pixel buffer, as it stands after hmedian.
        /// </summary>
        public void l_stat2(IMAGE p, int x1, int y1, int x2, int y2, ref int max, ref int min, ref double moyenne, ref double sigma, ref double mediane, ref int count)
        //calcul min, max, moyenne, sigma, media @ rectangle x1,y1 x2,y2
        {
            int imax, jmax, i, j, ind, val;
            double val_d;

            imax = p.imax;
            jmax = p.jmax;

            if (x2 < x1)
            {
                int _t = x2; x2 = x1; x1 = _t;
            }
            if (y2 < y1)
            {
                int _t = y2; y2 = y1; y1 = _t;
            }
            if (x1 < 1) x1 = 2;
            if (x2 > imax) x2 = imax - 1;
            if (y1 < 1) y1 = 2;
            if (y2 > jmax) y2 = jmax - 1;

            // Counts the rectangle's pixels first so that tab can be sized exactly.
            int n = 0;
            for (j = y1 - 1; j < y2; j++)
            {
                for (i = x1 - 1; i < x2; i++)
                {
                    n++;
                }
            }

            int[] tab = new int[n];
            n = 0;
            for (j = y1 - 1; j < y2; j++)
            {
                for (i = x1 - 1; i < x2; i++)
                {
                    ind = j * imax + i;
                    tab[n] = p.pic[ind];
                    n++;
                }
            }

            // hmedian receives tab by ref, and the trimming below reads tab in whatever order it
            // is left in.
            mediane = hmedian(ref tab);

            // This loop leaves n equal to tab.Length - 40, or 0 for buffers of 40 pixels or fewer.
            // A 10 by 10 rectangle, for example, gives 100 - 40 = 60 values.
            n = 0;
            for (i = 20; i < tab.Length - 20; i++)
            {
                n++;
            }
            // With fewer than 3 values left (43 pixels or fewer), the method returns with only
            // mediane set. max, min, moyenne, sigma and count keep the caller's values.
            if (n < 3) return;
            int[] tab2 = new int[n];
            n = 0;
            for (i = 20; i < tab.Length - 20; i++)
            {
                tab2[n] = tab[i];
                n++;
            }

            max = -1032768;
            min = 1032768;
            double sum = 0;
            double sum2 = 0;
            int n2 = 0;
            for (j = 0; j < n; j++)
            {
                val = tab2[j];
                val_d = tab2[j];
                sum += val_d;
                sum2 += val_d * val_d;
                if (val > max) max = val;
                if (val < min) min = val;
                n2++;
            }
            if (n2 == 0) n2 = 1;
            moyenne = sum / n2;
            sigma = Math.Sqrt(Math.Abs(sum2 / n2 - moyenne * moyenne));

            //comptage sur 1 ligne
            n2 = 0;
            sum = 0;
            // count uses every pixel of the rectangle, not the trimmed values, divided by the
            // number of columns, as in l_stat.
            for (i = x1 - 1; i < x2; i++)
            {
                for (j = y1 - 1; j < y2; j++)
                {
                    ind = j * imax + i;
                    sum += p.pic[ind];
                }
                n2++;
            }
            count = (int)(sum / n2);
        }

        /// <summary>
        /// Finds the brightest pixel in the clamped rectangle and returns its position as 1-based
        /// coordinates.
        /// </summary>
        public void l_max(IMAGE p, int x1, int y1, int x2, int y2, ref int posx, ref int posy)
        //recherche position maxi
        {
            int imax, jmax, i, j, ind, val, max;

            imax = p.imax;
            jmax = p.jmax;

            if (x2 < x1)
            {
                int _t = x2; x2 = x1; x1 = _t;
            }
            if (y2 < y1)
            {
                int _t = y2; y2 = y1; y1 = _t;
            }
            if (x1 < 1) x1 = 2;
            if (x2 > imax) x2 = imax - 1;
            if (y1 < 1) y1 = 2;
            if (y2 > jmax) y2 = jmax - 1;

            max = -1032768;
            for (j = y1 - 1; j < y2; j++)
            {
                for (i = x1 - 1; i < x2; i++)
                {
                    ind = j * imax + i;
                    val = p.pic[ind];
                    // The strict comparison keeps the first maximum in row-major order, so ties
                    // resolve to the lowest row and then the lowest column. If the rectangle is
                    // empty, posx and posy are not written.
                    if (val > max)
                    {
                        max = val;
                        posx = i + 1;
                        posy = j + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Estimates width, centre and intensity of a spot. It collapses the rectangle into a
        /// column-sum profile along x and a row-sum profile along y, seeds param for each one, and
        /// passes it to MipsParaFit. It then reads param[0] as the height, param[1] as the centre
        /// index, param[2] as the width term and param[3] as the background.
        /// </summary>
        public void l_fwhm(IMAGE p, int x1, int y1, int x2, int y2, ref double fwhmx, ref double fwhmy, ref double posx, ref double posy, ref double intensite)
        {
            double[] param = new double[4];
            double sigma = 0;
            int imax, jmax, i, j, ind;
            double fwhm0x, fwhm0y;

            // Both axes start from a width term of 4. With that value left unchanged, sqrt gives 2
            // and fwhmx would be 3.330218.
            fwhm0x = fwhm0y = 4;
            sigma = 0.0;

            imax = p.imax;
            jmax = p.jmax;
            if (x2 < x1)
            {
                int _t = x2; x2 = x1; x1 = _t;
            }
            if (y2 < y1)
            {
                int _t = y2; y2 = y1; y1 = _t;
            }
            if (y1 < 1) y1 = 2;
            if (y2 > jmax) y2 = jmax - 1;
            if (x1 < 1) x1 = 2;
            if (x2 > imax) x2 = imax - 1;

            //stocke image en tableau memoire
            double[] tab = new double[x2 - x1 + 1];
            int n = 0;
            // Each tab entry is the sum of one column over rows y1..y2. There are x2-x1+1 columns,
            // so every slot is filled and n ends equal to tab.Length.
            for (i = x1 - 1; i < x2; i++)
            {
                double sum = 0;
                for (j = y1 - 1; j < y2; j++)
                {
                    ind = j * imax + i;
                    sum += p.pic[ind];
                }
                tab[n] = sum;
                n++;
            }

            //---------------- suivant x ---------------------
            param[0] = -32000;
            // The start height is the largest profile value, and the start centre is the index
            // where it first occurs.
            param[1] = 0;	//hauteur et val. centrale.
            for (i = 0; i < n; i++)
            {
                if (tab[i] > param[0])
                {
                    param[0] = tab[i];
                    param[1] = i;
                }
            }
            param[2] = fwhm0x;
            // The background guess is the average of the two end samples of the profile. The
            // height is then measured above it.
            param[3] = (tab[0] + tab[n - 1]) / 2;
            param[0] = param[0] - param[3];	//hauteur reelle

            // param is passed as an array, and the lines that follow take its entries as the
            // fitted values for this axis.
            MipsParaFit(n, tab, param, ref sigma);

            double var = Math.Sqrt(param[2]);
            fwhmx = 1.665109 * var;
            // Profile index 0 is 0-based column x1-1, so adding x1 gives a 1-based column. A
            // centre at index 3 with x1=50, for example, reports 53.
            posx = param[1] + x1;
            double rms = 0.7071088839816545 * var;
            // The x-axis intensity is height times rms times 2.507, where rms is derived from the
            // same width term as fwhmx.
            double adu_x = param[0] * rms * 2.507;

            //---------------- suivant y ---------------------
            double[] tab2 = new double[y2 - y1 + 1];
            n = 0;
            // Repeats the profile for y, summing each row over columns x1..x2.
            for (j = y1 - 1; j < y2; j++)
            {
                double sum = 0;
                for (i = x1 - 1; i < x2; i++)
                {
                    ind = j * imax + i;
                    sum += p.pic[ind];
                }
                tab2[n] = sum;
                n++;
            }
            // All four param entries are reset here, so nothing from the x fit leaks into the y
            // fit except through the shared sigma argument.
            param[0] = -32000;
            param[1] = 0;	//hauteur et val. centrale.
            for (i = 0; i < n; i++)
            {
                if (tab2[i] > param[0])
                {
                    param[0] = tab2[i];
                    param[1] = i;
                }
            }
            param[2] = fwhm0y;
            param[3] = (tab2[0] + tab2[n - 1]) / 2;
            param[0] = param[0] - param[3];	//hauteur reelle

            MipsParaFit(n, tab2, param, ref sigma);

            double var2 = Math.Sqrt(param[2]);
            fwhmy = 1.665109 * var2;
            posy = param[1] + y1;
            rms = 0.7071088839816545 * var2;
            double adu_y = param[0] * rms * 2.507;

            // The reported intensity is the mean of the x and y estimates.
            intensite = (adu_x + adu_y) / 2;
        }

        /// <summary>
        /// Measures the tilt of a roughly horizontal trace. At columns x1 and x2 it finds the
        /// brightest row in y1..y2, refines it to a background-subtracted centroid over 15 rows,
        /// and converts the row difference over the column gap into degrees.
        /// </summary>
        public void l_ori(IMAGE p, int x1, int y1, int x2, int y2, ref double angle)
        //calcul orientation du spectre
        // point haut (x1,y1) point bas (x2,y2)
        {
            int i, j, imax, jmax, ind, val, max, min;

            int posy = 0;

            imax = p.imax;
            jmax = p.jmax;

            if (x2 < x1)
            {
                int _t = x2; x2 = x1; x1 = _t;
            }
            if (y2 < y1)
            {
                int _t = y2; y2 = y1; y1 = _t;
            }
            // Only the rows are clamped here. The columns x1 and x2 are used as given.
            if (y1 < 1) y1 = 2;
            if (y2 > jmax) y2 = jmax - 1;

            max = -1032768;
            // The search runs down 0-based column x1-1, and posy keeps the first row holding the
            // maximum.
            i = x1 - 1;
            for (j = y1 - 1; j < y2; j++)	//recherche max
            {
                ind = j * imax + i;
                val = p.pic[ind];
                if (val > max)
                {
                    posy = j;
                    max = val;
                }
            }
            double sum = 0;
            double sum2 = 0;
            i = x1 - 1;
            // The centroid reads columns i-1 and i+1, so a column at either image edge is moved
            // one step inward.
            if (i == 0) i++;
            if (i == imax - 1) i--;
            min = 1032767;
            // The local minimum comes from the centre column over rows posy-7..posy+7 that lie
            // inside the image. It serves as the background for all three columns.
            for (j = -7; j < 8; j++)	// calcule min
            {
                if ((posy + j >= 0) && (posy + j < jmax))
                {
                    ind = (posy + j) * imax + i;
                    val = p.pic[ind];
                    if (val < min) min = val;
                }
            }
            // Each row's weight is the background-subtracted sum of three adjacent columns. The
            // centroid is the sum of row times weight divided by the sum of weights.
            for (j = -7; j < 8; j++)
            {
                if ((posy + j >= 0) && (posy + j < jmax))
                {
                    ind = (posy + j) * imax + i;
                    val = p.pic[ind] - min;
                    ind = (posy + j) * imax + i - 1;
                    int val8 = p.pic[ind] - min;
                    ind = (posy + j) * imax + i + 1;
                    int val2 = p.pic[ind] - min;
                    double tempo2 = (double)val8 + (double)val + val2;
                    sum += (posy + j) * tempo2;
                    sum2 += tempo2;
                }
            }
            // Adding 1 turns the 0-based centroid row into 1-based.
            double middle1 = sum / sum2 + 1;

            // Repeats the peak search and centroid at column x2-1.
            max = -1032768;
            i = x2 - 1;
            for (j = y1 - 1; j < y2; j++)	//recherche max
            {
                ind = j * imax + i;
                val = p.pic[ind];
                if (val > max)
                {
                    posy = j;
                    max = val;
                }
            }

            sum = 0;
            sum2 = 0;
            i = x2 - 1;
            if (i == 0) i++;
            if (i == imax - 1) i--;
            min = 1032767;
            for (j = -7; j < 8; j++)	// calcule min
            {
                if ((posy + j >= 0) && (posy + j < jmax))
                {
                    ind = (posy + j) * imax + i;
                    val = p.pic[ind];
                    if (val < min) min = val;
                }
            }
            for (j = -7; j < 8; j++)
            {
                if ((posy + j >= 0) && (posy + j < jmax))
                {
                    ind = (posy + j) * imax + i;
                    val = p.pic[ind] - min;
                    ind = (posy + j) * imax + i - 1;
                    int val8 = p.pic[ind] - min;
                    ind = (posy + j) * imax + i + 1;
                    int val2 = p.pic[ind] - min;
                    double temp2 = (double)val8 + (double)val + val2;
                    sum += (posy + j) * temp2;
                    sum2 += temp2;
                }
            }
            double middle2 = sum / sum2 + 1;

            // A positive angle means the trace sits at a higher row at x1 than at x2. For example,
            // middle1=105, middle2=100 and x2-x1=500 give atan(0.01), about 0.573 degrees.
            angle = Math.Atan((middle1 - middle2) / (double)(x2 - x1)) * 180.0 / 3.141592654;
        }

        /// <summary>
        /// Transposed form of l_ori for a roughly vertical trace. At rows y1 and y2 it finds the
        /// brightest column in x1..x2, refines it to a 15-column centroid, and returns the angle of
        /// the column shift over the row gap.
        /// </summary>
        public void l_slant(IMAGE p, int x1, int y1, int x2, int y2, ref double angle)
        //calcul orientation du spectre
        // point haut (x1,y1) point bas (x2,y2)
        {
            int i, j, imax, jmax, ind, val, max, min;
            int posx = 0;
            int maxh = -1000;
            int maxb = -1000;

            imax = p.imax;
            jmax = p.jmax;

            if (x2 < x1)
            {
                int _t = x2; x2 = x1; x1 = _t;
            }
            if (y2 < y1)
            {
                int _t = y2; y2 = y1; y1 = _t;
            }
            if (x1 < 1) x1 = 2;
            if (x2 > imax) x2 = imax - 1;

            max = -1032768;
            // The peak is searched along 0-based row y1-1, and posx keeps the first column with
            // the maximum.
            j = y1 - 1;
            for (i = x1 - 1; i < x2; i++)	//recherche max
            {
                ind = j * imax + i;
                val = p.pic[ind];
                if (val > max)
                {
                    posx = i;
                    max = val;
                }
            }
            double sum = 0;
            double sum2 = 0;
            j = y1 - 1;
            // The centroid reads rows j-1 and j+1, so a row at the top or bottom edge is moved one
            // step inward.
            if (j == 0) j++;
            if (j == jmax - 1) j--;
            min = 1032767;
            // The minimum of row j over columns posx-7..posx+7 inside the image is the background
            // for all three rows.
            for (i = -7; i < 8; i++)	// calcule min
            {
                if ((posx + i >= 0) && (posx + i < imax))
                {
                    ind = j * imax + i + posx;
                    val = p.pic[ind];
                    if (val < min) min = val;
                    if (val > maxh) maxh = val;
                }
            }
            // Each column's weight is the background-subtracted sum of rows j-1, j and j+1 at that
            // column.
            for (i = -7; i < 8; i++)
            {
                if ((posx + i >= 0) && (posx + i < imax))
                {
                    ind = j * imax + i + posx;
                    val = p.pic[ind] - min;
                    ind = j * imax + i - 1 + posx;
                    int val8 = p.pic[ind] - min;
                    ind = j * imax + i + 1 + posx;
                    int val2 = p.pic[ind] - min;
                    double tempo2 = (double)val8 + (double)val + val2;
                    sum += (posx + i) * tempo2;
                    sum2 += tempo2;
                }
            }
            // Adding 1 turns the 0-based centroid column into 1-based.
            double middle1 = sum / sum2 + 1;

            max = -1032768;
            j = y2 - 1;
            for (i = x1 - 1; i < x2; i++)	//recherche max
            {
                ind = j * imax + i;
                val = p.pic[ind];
                if (val > max)
                {
                    posx = i;
                    max = val;
                }
            }
            sum = 0;
            sum2 = 0;
            j = y2 - 1;
            if (j == 0) j++;
            if (j == jmax - 1) j--;
            min = 1032767;
            for (i = -7; i < 8; i++)	// calcule min
            {
                if ((posx + i >= 0) && (posx + i < imax))
                {
                    ind = j * imax + i + posx;
                    val = p.pic[ind];
                    if (val < min) min = val;
                    if (val > maxb) maxb = val;
                }
            }
            for (i = -7; i < 8; i++)
            {
                if ((posx + i >= 0) && (posx + i < imax))
                {
                    ind = j * imax + i + posx;
                    val = p.pic[ind] - min;
                    ind = j * imax + i - 1 + posx;
                    int val8 = p.pic[ind] - min;
                    ind = j * imax + i + 1 + posx;
                    int val2 = p.pic[ind] - min;
                    double temp2 = (double)val8 + (double)val + val2;
                    sum += (posx + i) * temp2;
                    sum2 += temp2;
                }
            }
            double middle2 = sum / sum2 + 1;

            // A positive angle means the trace is further right at y1 than at y2. The result is in
            // degrees over the row gap y2-y1.
            angle = Math.Atan((middle1 - middle2) / (double)(y2 - y1)) * 180.0 / 3.141592654;
        }

        /// <summary>
        /// Like l_slant, but the two sample rows are posy-50 and posy+50. If one of them shows a
        /// peak under a quarter of the other's, it is moved closer to posy by using half of wy, and
        /// the angle is measured again.
        /// </summary>
        public void l_slant_lisa(IMAGE p, int x1, int x2, int posy, int wy, ref double angle)
        {
            int i, j, imax, jmax, ind, val, max, min;
            int posx = 0;
            int max1, max2, ymin, ymax;

            imax = p.imax;
            jmax = p.jmax;
            // The rows are clamped to 1..jmax, which keeps j = ymin-1 and j = ymax-1 inside the
            // image.
            ymin = posy - 50;
            ymax = posy + 50;
            if (ymin < 1) ymin = 1;
            if (ymax > jmax) ymax = jmax;

            if (x2 < x1)
            {
                int _t = x2; x2 = x1; x1 = _t;
            }
            if (ymax < ymin)
            {
                int _t = ymax; ymax = ymin; ymin = _t;
            }
            if (x1 < 1) x1 = 2;
            if (x2 > imax) x2 = imax - 1;

            // max1 and max2 record the brightest pixel in the 15-pixel window at the upper and the
            // lower sample row.
            max1 = -1000;
            max2 = -1000;
            max = -1032768;
            j = ymin - 1;
            for (i = x1 - 1; i < x2; i++)	//recherche max
            {
                ind = j * imax + i;
                val = p.pic[ind];
                if (val > max)
                {
                    posx = i;
                    max = val;
                }
            }
            double sum = 0;
            double sum2 = 0;
            j = ymin - 1;
            if (j == 0) j++;
            if (j == jmax - 1) j--;
            min = 1032767;
            for (i = -7; i < 8; i++)	// calcule min
            {
                if ((posx + i >= 0) && (posx + i < imax))
                {
                    ind = j * imax + i + posx;
                    val = p.pic[ind];
                    if (val < min) min = val;
                    if (val > max1) max1 = val;
                }
            }
            for (i = -7; i < 8; i++)
            {
                if ((posx + i >= 0) && (posx + i < imax))
                {
                    ind = j * imax + i + posx;
                    val = p.pic[ind] - min;
                    ind = j * imax + i - 1 + posx;
                    int val8 = p.pic[ind] - min;
                    ind = j * imax + i + 1 + posx;
                    int val2 = p.pic[ind] - min;
                    double tempo2 = (double)val8 + (double)val + val2;
                    sum += (posx + i) * tempo2;
                    sum2 += tempo2;
                }
            }
            double middle1 = sum / sum2 + 1;

            max = -1032768;
            j = ymax - 1;
            for (i = x1 - 1; i < x2; i++)	//recherche max
            {
                ind = j * imax + i;
                val = p.pic[ind];
                if (val > max)
                {
                    posx = i;
                    max = val;
                }
            }
            sum = 0;
            sum2 = 0;
            j = ymax - 1;
            if (j == 0) j++;
            if (j == jmax - 1) j--;
            min = 1032767;
            for (i = -7; i < 8; i++)	// calcule min
            {
                if ((posx + i >= 0) && (posx + i < imax))
                {
                    ind = j * imax + i + posx;
                    val = p.pic[ind];
                    if (val < min) min = val;
                    if (val > max2) max2 = val;
                }
            }
            for (i = -7; i < 8; i++)
            {
                if ((posx + i >= 0) && (posx + i < imax))
                {
                    ind = j * imax + i + posx;
                    val = p.pic[ind] - min;
                    ind = j * imax + i - 1 + posx;
                    int val8 = p.pic[ind] - min;
                    ind = j * imax + i + 1 + posx;
                    int val2 = p.pic[ind] - min;
                    double tempo2 = (double)val8 + (double)val + val2;
                    sum += (posx + i) * tempo2;
                    sum2 += tempo2;
                }
            }
            double middle2 = sum / sum2 + 1;
            // The unsorted peaks are kept, because the swap below loses which row was fainter.
            int max1x = max1;
            int max2y = max2;
            if (max2 > max1)
            {
                int _t = max1; max1 = max2; max2 = _t;
            }

            // Both peaks are accepted when the fainter one is above 25% of the brighter. For
            // example, 300 against 1000 keeps the first angle, and 200 against 1000 triggers the
            // second pass.
            if (max2 > 0.25 * max1)
            {
                angle = Math.Atan((middle1 - middle2) / (double)(ymax - ymin)) * 180.0 / 3.141592654;
            }
            else
            {
                //rebelotte
                if (max1x < max2y)
                {
                    // The upper row was the fainter one, so only ymin moves, to posy - wy/2. With
                    // posy=200 and wy=40, rows 150 and 250 become 180 and 250.
                    ymin = posy - wy / 2;
                }
                else
                {
                    // Otherwise the lower row was fainter, or the peaks were equal, and ymax moves
                    // to posy + wy/2.
                    ymax = posy + wy / 2;
                }
                // The new bounds are clamped again to keep both sample rows inside the image.
                if (ymin < 1) ymin = 1;
                if (ymax > jmax) ymax = jmax;
                max1 = -1000;
                max2 = -1000;
                max = -1032768;
                // The second pass repeats the same peak search and centroid on the new rows.
                j = ymin - 1;
                for (i = x1 - 1; i < x2; i++)	//recherche max
                {
                    ind = j * imax + i;
                    val = p.pic[ind];
                    if (val > max)
                    {
                        posx = i;
                        max = val;
                    }
                }
                sum = 0;
                sum2 = 0;
                j = ymin - 1;
                if (j == 0) j++;
                if (j == jmax - 1) j--;
                min = 1032767;
                for (i = -7; i < 8; i++)	// calcule min
                {
                    if ((posx + i >= 0) && (posx + i < imax))
                    {
                        ind = j * imax + i + posx;
                        val = p.pic[ind];
                        if (val < min) min = val;
                        if (val > max1) max1 = val;
                    }
                }
                for (i = -7; i < 8; i++)
                {
                    if ((posx + i >= 0) && (posx + i < imax))
                    {
                        ind = j * imax + i + posx;
                        val = p.pic[ind] - min;
                        ind = j * imax + i - 1 + posx;
                        int val8 = p.pic[ind] - min;
                        ind = j * imax + i + 1 + posx;
                        int val2 = p.pic[ind] - min;
                        double tempo2 = (double)val8 + (double)val + val2;
                        sum += (posx + i) * tempo2;
                        sum2 += tempo2;
                    }
                }
                middle1 = sum / sum2 + 1;

                max = -1032768;
                j = ymax - 1;
                for (i = x1 - 1; i < x2; i++)	//recherche max
                {
                    ind = j * imax + i;
                    val = p.pic[ind];
                    if (val > max)
                    {
                        posx = i;
                        max = val;
                    }
                }
                sum = 0;
                sum2 = 0;
                j = ymax - 1;
                if (j == 0) j++;
                if (j == jmax - 1) j--;
                min = 1032767;
                for (i = -7; i < 8; i++)	// calcule min
                {
                    if ((posx + i >= 0) && (posx + i < imax))
                    {
                        ind = j * imax + i + posx;
                        val = p.pic[ind];
                        if (val < min) min = val;
                        if (val > max2) max2 = val;
                    }
                }
                for (i = -7; i < 8; i++)
                {
                    if ((posx + i >= 0) && (posx + i < imax))
                    {
                        ind = j * imax + i + posx;
                        val = p.pic[ind] - min;
                        ind = j * imax + i - 1 + posx;
                        int val8 = p.pic[ind] - min;
                        ind = j * imax + i + 1 + posx;
                        int val2 = p.pic[ind] - min;
                        double tempo2 = (double)val8 + (double)val + val2;
                        sum += (posx + i) * tempo2;
                        sum2 += tempo2;
                    }
                }
                middle2 = sum / sum2 + 1;
                // The angle divides by the updated row gap ymax-ymin.
                angle = Math.Atan((middle1 - middle2) / (double)(ymax - ymin)) * 180.0 / 3.141592654;
            }
        }

        /// <summary>
        /// Builds a one-value-per-column spectrum from rows lmin..lmax (1-based, inclusive). For
        /// each column it forms a non-negative weight profile that sums to 1, then gives sum(weight
        /// times pixel) divided by sum(weight squared). It returns false, after a message, for bad
        /// rows. profil must hold at least p.imax values.
        /// </summary>
        public bool l_opt(IMAGE p, ref double[] profil, int lmin, int lmax)
        // extrait le spectre d'une image uniquement si non degrade
        //(simule correction optique)
        {
            int ix, iy, k, imax, jmax;
            double norm, num, den, p0, p1;
            int[] ftm = new int[7];

            imax = p.imax;
            jmax = p.jmax;

            // The rows are ordered, then required to lie inside the image and to span at least 5
            // rows, since lmax-lmin must be at least 4.
            if (lmax < lmin)
            {
                int _t = lmax; lmax = lmin; lmin = _t;
            }
            if ((lmax > jmax) || (lmin < 1))
            {
                MessageBox.Show("ERREUR : position de ligne(s) en dehors de l'image");
                return false;
            }

            if ((lmax - lmin) < 4)
            {
                MessageBox.Show("ERREUR : valeur ligne2-ligne1 trop petite (min=4)");
                return false;
            }

            // res starts at zeros, so a column whose weights all clip to zero reports 0.
            double[] res = new double[imax];
            double[] image_box = new double[lmax - lmin + 1];

            // The first three columns cannot take a 7-wide median, so their weight profile is the
            // column's own pixels.
            for (ix = 0; ix < 3; ix++)
            {
                num = 0;
                k = 0;
                for (iy = lmin - 1; iy < lmax; iy++)
                {
                    image_box[k] = p.pic[iy * imax + ix];
                    k++;
                }
                den = 0;
                k = 0;
                for (iy = lmin - 1; iy < lmax; iy++)
                {
                    // Negative pixels are clipped to zero before the sum, so weights are never
                    // negative.
                    if (image_box[k] < 0)
                    {
                        image_box[k] = 0;
                    }
                    den += image_box[k];
                    k++;
                }
                k = 0;
                if (den != 0)
                {
                    for (iy = lmin - 1; iy < lmax; iy++)
                    {
                        // Dividing by the sum makes the weights add up to 1.
                        image_box[k] = image_box[k] / den;
                        k++;
                    }
                    den = 0;
                    k = 0;
                    for (iy = lmin - 1; iy < lmax; iy++)
                    {
                        den += image_box[k] * image_box[k];
                        k++;
                    }
                    norm = den;
                    k = 0;
                    for (iy = lmin - 1; iy < lmax; iy++)
                    {
                        p0 = p.pic[iy * imax + ix];
                        p1 = image_box[k];
                        // num is accumulated against the raw pixels, not the clipped copy.
                        num = num + (p1 * p0);
                        k++;
                    }
                    if (norm == 0)
                    {
                        res[ix] = 0;
                    }
                    else
                    {
                        // If the profile equals the column itself, the result is the column sum.
                        // For example, 0,10,30,10,0 gives weights 0,0.2,0.6,0.2,0 with squared sum
                        // 0.44, num 22, and 22/0.44 = 50.
                        res[ix] = num / norm;
                    }
                }
            }

            // The last three columns use their own pixels as weights, for the same reason as the
            // first three.
            for (ix = imax - 3; ix < imax; ix++)
            {
                num = 0;
                k = 0;
                for (iy = lmin - 1; iy < lmax; iy++)
                {
                    image_box[k] = p.pic[iy * imax + ix];
                    k++;
                }
                den = 0;
                k = 0;
                for (iy = lmin - 1; iy < lmax; iy++)
                {
                    if (image_box[k] < 0)
                    {
                        image_box[k] = 0;
                    }
                    den += image_box[k];
                    k++;
                }
                k = 0;
                if (den != 0)
                {
                    for (iy = lmin - 1; iy < lmax; iy++)
                    {
                        image_box[k] = image_box[k] / den;
                        k++;
                    }
                    den = 0;
                    k = 0;
                    for (iy = lmin - 1; iy < lmax; iy++)
                    {
                        den += image_box[k] * image_box[k];
                        k++;
                    }
                    norm = den;
                    k = 0;
                    for (iy = lmin - 1; iy < lmax; iy++)
                    {
                        p0 = p.pic[iy * imax + ix];
                        p1 = image_box[k];
                        num = num + (p1 * p0);
                        k++;
                    }
                    if (norm == 0)
                    {
                        res[ix] = 0;
                    }
                    else
                    {
                        res[ix] = num / norm;
                    }
                }
            }

            // Inner columns take their weight for each row from the hmedian of the 7 pixels
            // ix-3..ix+3 in that row, which smooths the profile along the trace. ftm is refilled
            // before every call.
            for (ix = 3; ix < imax - 3; ix++)
            {
                num = 0;
                k = 0;
                for (iy = lmin - 1; iy < lmax; iy++)
                {
                    ftm[0] = p.pic[iy * imax + ix - 3];
                    ftm[1] = p.pic[iy * imax + ix - 2];
                    ftm[2] = p.pic[iy * imax + ix - 1];
                    ftm[3] = p.pic[iy * imax + ix];
                    ftm[4] = p.pic[iy * imax + ix + 1];
                    ftm[5] = p.pic[iy * imax + ix + 2];
                    ftm[6] = p.pic[iy * imax + ix + 3];
                    image_box[k] = hmedian(ref ftm);
                    k++;
                }
                den = 0;
                k = 0;
                for (iy = lmin - 1; iy < lmax; iy++)
                {
                    if (image_box[k] < 0)
                    {
                        image_box[k] = 0;
                    }
                    den += image_box[k];
                    k++;
                }
                k = 0;
                if (den != 0)
                {
                    for (iy = lmin - 1; iy < lmax; iy++)
                    {
                        image_box[k] = image_box[k] / den;
                        k++;
                    }
                    den = 0;
                    k = 0;
                    for (iy = lmin - 1; iy < lmax; iy++)
                    {
                        den += image_box[k] * image_box[k];
                        k++;
                    }
                    norm = den;
                    k = 0;
                    for (iy = lmin - 1; iy < lmax; iy++)
                    {
                        p0 = p.pic[iy * imax + ix];
                        p1 = image_box[k];
                        num = num + (p1 * p0);
                        k++;
                    }
                    if (norm == 0)
                    {
                        res[ix] = 0;
                    }
                    else
                    {
                        res[ix] = num / norm;
                    }
                }
            }

            // Only the first p.imax entries of the caller's array are written.
            for (ix = 0; ix < imax; ix++)
            {
                profil[ix] = res[ix];
            }
            return true;
        }
    }
}
