/*
 * Builds calibration and correction products from FITS images: master dark, flat and median frames
 * from a numbered series, a cosmetic pixel list, filled areas, a normalised flat profile, a
 * sub-pixel spectrum position, per-column sky removal and resampled geometric transforms. Series
 * routines read image 1's header to size a Buffer[image, pixel] of ints, load every image with
 * FileIO, and let MedianeSerie write the per-pixel median into pic before writeFits32 saves it.
 * Pixels are stored row by row at j * imax + i with 0-based i and j, while coordinates from
 * callers are 1-based. Most file routines catch exceptions, show them in a message box and return
 * false, and each returns false when a load, check or write fails.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace dalsavan
{
    partial class Processing
    {
        #region DARK, FLAT, COSME
        // médiane pixel à pixel d'une série chargée dans Buffer[image, pixel]
        private void MedianeSerie(int[,] Buffer, int nombre, int[] pic)
        {
            // pic.Length sets how many pixels are processed, so Buffer needs nombre rows and at
            // least that many columns; one Ma array is refilled for each pixel and hmedian's
            // return value becomes the output pixel.
            int[] Ma = new int[nombre];
            for (int i = 0; i < pic.Length; i++)
            {
                for (int k = 0; k < nombre; k++)
                    Ma[k] = Buffer[k, i];
                pic[i] = hmedian(ref Ma);
            }
        }

        // Dark maître : médiane de la série (offset retiré), multipliée par param.coef_dark
        public bool ComputeDark(string nom_in, string nom_offset, string nom_out, int nombre, PARAM param, ref FITS_2D header, bool flag_crop, TextBox txtOut)
        {
            try
            {
                string fic;
                FileIO fi = new FileIO();
                Form1.Message(txtOut, "Calcul d'une image de dark...", "Compute dark image...");
                IMAGE img = new IMAGE { sh = 4095 };
                // offset starts from img before any pixels exist and is loaded only for a
                // non-empty nom_offset; the offset.pic test below decides whether subtraction
                // takes place.
                IMAGE offset = img;
                FITS_2D header_offset = header;
                if (nom_offset != "")
                {
                    fic = nom_offset + Global.FITS;
                    Form1.Message(txtOut, "Chargement de l'offset " + fic, "Load offset " + fic);
                    if (fi.LoadImage(fic, ref offset, ref header_offset) == false)
                        return false;
                }
                // Series files are nom_in + k + Global.FITS for k = 1..nombre; image 1 is read
                // first for its size only, then loaded again in full inside the loop.
                fic = nom_in + "1" + Global.FITS;
                if (fi.readFitsHeader(fic, ref img) == false)
                    return false;
                // One int per pixel per image, all in memory: 20 images of 1000 × 1000 pixels take
                // 20 million ints.
                int[,] Buffer = new int[nombre, img.imax * img.jmax];
                for (int k = 1; k <= nombre; k++)
                {
                    fic = nom_in + k.ToString() + Global.FITS;
                    Form1.Message(txtOut, "Chargement de l'image " + fic, "Load image " + fic);
                    // Each load goes through the ref header, so the header written at the end is
                    // the one read with the last image.
                    if (fi.LoadImage(fic, ref img, ref header) == false)
                        return false;
                    for (int i = 0; i < img.pic.Length; i++)
                    {
                        if (offset.pic != null)
                            Buffer[k - 1, i] = img.pic[i] - offset.pic[i];
                        else
                            Buffer[k - 1, i] = img.pic[i];
                    }
                }
                Form1.Message(txtOut, "Traitement... ", "Processing... ");
                MedianeSerie(Buffer, nombre, img.pic);
                for (int i = 0; i < img.pic.Length; i++)
                    img.pic[i] = (int)(img.pic[i] * param.coef_dark);
                fic = nom_out + Global.FITS;
                Form1.Message(txtOut, "Sauvegarde de l'image " + fic, "Save image " + fic);
                if (fi.writeFits32(fic, img, header) == false)
                    return false;
                Form1.Message(txtOut, "Ok. ", "Ok. ");
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
            return true;
        }

        // Flat maître : offset et dark retirés (noms vides = pas de retrait), niveaux ramenés à celui de la
        // dernière image, médiane ; gainage colonne optionnel entre y_gain_min et y_gain_max (niveau target, 0 = moyenne de la zone)
        public bool ComputeFlat(string nom_in, string nom_dark, string nom_offset, string nom_out, int nombre, PARAM param, ref FITS_2D header, bool flag_crop,
                                bool flag_gain, int y_gain_min, int y_gain_max, double target, TextBox txtOut)
        {
            try
            {
                string fic;
                FileIO fi = new FileIO();
                Form1.Message(txtOut, "Calcul d'une image de flat...", "Compute flat image...");
                IMAGE img = new IMAGE { sh = 4095 };
                IMAGE offset = img;
                // Offset and dark are loaded only for non-empty names, both into the local
                // header_calib; the null tests on their pic arrays below decide what is
                // subtracted.
                IMAGE dark = img;
                FITS_2D header_calib = header;
                if (nom_offset != "")
                {
                    fic = nom_offset + Global.FITS;
                    Form1.Message(txtOut, "Chargement de l'offset " + fic, "Load offset " + fic);
                    if (fi.LoadImage(fic, ref offset, ref header_calib) == false)
                        return false;
                }
                if (nom_dark != "")
                {
                    fic = nom_dark + Global.FITS;
                    Form1.Message(txtOut, "Chargement du dark " + fic, "Load dark " + fic);
                    if (fi.LoadImage(fic, ref dark, ref header_calib) == false)
                        return false;
                }
                fic = nom_in + "1" + Global.FITS;
                if (fi.readFitsHeader(fic, ref img) == false)
                    return false;
                int[,] Buffer = new int[nombre, img.imax * img.jmax];
                int[] Median = new int[nombre];
                for (int k = 1; k <= nombre; k++)
                {
                    fic = nom_in + k.ToString() + Global.FITS;
                    Form1.Message(txtOut, "Chargement de l'image " + fic, "Load image " + fic);
                    if (fi.LoadImage(fic, ref img, ref header) == false)
                        return false;
                    for (int i = 0; i < img.pic.Length; i++)
                    {
                        int v = img.pic[i];
                        if (offset.pic != null) v -= offset.pic[i];
                        if (dark.pic != null) v -= (int)(dark.pic[i] * param.coef_dark);
                        img.pic[i] = v;
                    }
                    // Each calibrated image's overall median is taken on a copy of its pixels, and
                    // Buffer is filled from img.pic itself.
                    int[] MedianBuf = new int[img.pic.Length];
                    img.pic.CopyTo(MedianBuf, 0);
                    Median[k - 1] = hmedian(ref MedianBuf);
                    for (int i = 0; i < img.pic.Length; i++)
                        Buffer[k - 1, i] = img.pic[i];
                }
                Form1.Message(txtOut, "Traitement... ", "Processing... ");
                for (int k = 0; k < nombre; k++)
                {
                    if (Median[k] == 0) continue;
                    // Every image is brought to the level of the last one: a last median of 20000
                    // and an image median of 10000 give coef 2, doubling each pixel before
                    // truncation; images with median 0 are skipped and stay unscaled.
                    double coef = (double)Median[nombre - 1] / Median[k];
                    for (int i = 0; i < img.pic.Length; i++)
                        Buffer[k, i] = (int)(Buffer[k, i] * coef);
                }
                // Combining after level matching compares images of different brightness on one
                // scale.
                MedianeSerie(Buffer, nombre, img.pic);
                if (flag_gain)
                {
                    Form1.Message(txtOut, "Gainage des colonnes (Y = " + y_gain_min.ToString() + " - " + y_gain_max.ToString() + ")", "Column gain (Y = " + y_gain_min.ToString() + " - " + y_gain_max.ToString() + ")");
                    // Gain rows are clamped to 1..jmax and turned into 0-based indices.
                    int y1 = Math.Max(y_gain_min, 1) - 1;
                    int y2 = Math.Min(y_gain_max, img.jmax) - 1;
                    double[] colonne = new double[img.imax];
                    double niveau = 0;
                    for (int i = 0; i < img.imax; i++)
                    {
                        double s = 0;
                        for (int j = y1; j <= y2; j++)
                            s += img.pic[j * img.imax + i];
                        // colonne[i] is the mean of column i over the gain rows; niveau becomes
                        // the mean of these column means, replaced by target when target is
                        // non-zero.
                        colonne[i] = s / (y2 - y1 + 1);
                        niveau += colonne[i];
                    }
                    niveau /= img.imax;
                    if (target != 0) niveau = target;
                    for (int i = 0; i < img.imax; i++)
                    {
                        if (colonne[i] == 0) continue;
                        for (int j = 0; j < img.jmax; j++)
                            img.pic[j * img.imax + i] = (int)(img.pic[j * img.imax + i] * niveau / colonne[i]);
                    }
                }
                fic = nom_out + Global.FITS;
                Form1.Message(txtOut, "Sauvegarde de l'image " + fic, "Save image " + fic);
                if (fi.writeFits32(fic, img, header) == false)
                    return false;
                Form1.Message(txtOut, "Ok. ", "Ok. ");
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
            return true;
        }

        // Carte cosmétique : les pixels du dark au-dessus du seuil, écrits "P x y" dans nom_cosme.lst (lu par Cosmic)
        public bool ComputeCosme(string nom_dark, string nom_cosme, int seuil, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                string fic;
                FileIO fi = new FileIO();
                Form1.Message(txtOut, "Calcul de la carte cosmétique...", "Compute cosmetic map...");
                IMAGE img = new IMAGE { sh = 4095 };
                fic = nom_dark + Global.FITS;
                Form1.Message(txtOut, "Chargement de l'image " + fic, "Load image " + fic);
                // The dark is loaded through the ref header, so the caller's header can change to
                // this file's.
                if (fi.LoadImage(fic, ref img, ref header) == false)
                    return false;
                fic = nom_cosme + ".lst";
                int nb = 0;
                // StreamWriter writes the list from the start, replacing any existing file of that
                // name.
                using (StreamWriter writer = new StreamWriter(fic))
                {
                    for (int j = 0; j < img.jmax; j++)
                    {
                        for (int i = 0; i < img.imax; i++)
                        {
                            // Strictly above seuil; scanning row by row, lines come out ordered by
                            // y then x in 1-based coordinates, so the pixel at index 0 is written
                            // as "P 1 1".
                            if (img.pic[j * img.imax + i] > seuil)
                            {
                                writer.WriteLine("P " + (i + 1).ToString() + " " + (j + 1).ToString());
                                nb++;
                            }
                        }
                    }
                }
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Nombre de pixels cosmétiques : " + nb.ToString() + "\r\nSauvegarde de " + fic + "\r\n";
                else
                    txtOut.Text += "Number of cosmetic pixels : " + nb.ToString() + "\r\nSave " + fic + "\r\n";
                Form1.Message(txtOut, "Ok. ", "Ok. ");
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
            return true;
        }
        #endregion

        #region SMEAN
        // smean : image moyenne (mode 0) ou médiane (mode 1) d'une séquence path+nom_in+1..nombre
        public bool smean(string path, string nom_in, string nom_out, int nombre, int mode, ref FITS_2D header, TextBox txtOut)
        {
            // Mode 0 is delegated to ComputeMoyenne with a default PARAM; every other mode value
            // gives the median below.
            if (mode == 0)
            {
                PARAM param = new PARAM();
                return ComputeMoyenne(path + nom_in, path + nom_out, nombre, param, ref header, false, txtOut);
            }
            try
            {
                string fic;
                FileIO fi = new FileIO();
                Form1.Message(txtOut, "Calcul d'une image médiane...", "Compute median image...");
                IMAGE img = new IMAGE { sh = 4095 };
                // Here path is prefixed to input and output names, whereas ComputeDark and
                // ComputeFlat take names as given.
                fic = path + nom_in + "1" + Global.FITS;
                if (fi.readFitsHeader(fic, ref img) == false)
                    return false;
                int[,] Buffer = new int[nombre, img.imax * img.jmax];
                for (int k = 1; k <= nombre; k++)
                {
                    fic = path + nom_in + k.ToString() + Global.FITS;
                    Form1.Message(txtOut, "Chargement de l'image " + fic, "Load image " + fic);
                    if (fi.LoadImage(fic, ref img, ref header) == false)
                        return false;
                    for (int i = 0; i < img.pic.Length; i++)
                        Buffer[k - 1, i] = img.pic[i];
                }
                MedianeSerie(Buffer, nombre, img.pic);
                fic = path + nom_out + Global.FITS;
                Form1.Message(txtOut, "Sauvegarde de l'image " + fic, "Save image " + fic);
                if (fi.writeFits32(fic, img, header) == false)
                    return false;
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
            return true;
        }
        #endregion

        #region FILL_AREA
        // Remplit le rectangle (x1..x2, y1..y2) par interpolation linéaire, ligne par ligne, entre les pixels qui le bordent à gauche et à droite
        public bool Fill_Area(string path, string nom_in, string nom_out, FITS_2D header, int x1, int x2, int y1, int y2, TextBox txtOut)
        {
            try
            {
                // Corners may come in either order; swapping gives x1 <= x2 and y1 <= y2.
                if (x2 < x1) { int t = x1; x1 = x2; x2 = t; }
                if (y2 < y1) { int t = y1; y1 = y2; y2 = t; }
                FileIO fio = new FileIO();
                IMAGE p = new IMAGE { sh = 4095 };

                string name = path + nom_in + Global.FITS;
                if (!fio.LoadImage(name, ref p, ref header))
                    return false;
                if (x1 < 1 || y1 < 1 || x2 > p.imax || y2 > p.jmax)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Zone en dehors de l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    else
                        MessageBox.Show("Area out of the image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
                // xa and xb are the 0-based columns just left and right of the area: x1 = 10 and
                // x2 = 12 cover indices 9..11, with xa = 8 and xb = 12. At the image edges they
                // clamp to 0 and imax - 1, which then lie inside the area itself.
                int xa = Math.Max(x1 - 2, 0);
                int xb = Math.Min(x2, p.imax - 1);
                for (int j = y1 - 1; j < y2; j++)
                {
                    // Both border values are read before the row is rewritten, so a clamped border
                    // inside the area still supplies its original value.
                    double va = p.pic[j * p.imax + xa];
                    double vb = p.pic[j * p.imax + xb];
                    for (int i = x1 - 1; i < x2; i++)
                    {
                        // Linear in the column index: in the example above the three pixels get va
                        // plus 1/4, 1/2 and 3/4 of vb - va. xa equals xb only on a one-column
                        // image, where the left value is copied.
                        double v = (xb == xa) ? va : va + (vb - va) * (i - xa) / (xb - xa);
                        p.pic[j * p.imax + i] = (int)Math.Round(v);
                    }
                }
                name = path + nom_out + Global.FITS;
                if (!fio.writeFits32(name, p, header))
                    return false;
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
            return true;
        }
        #endregion

        #region L_SYNTHE_FLAT
        // Profil d'un flat : moyenne des lignes y1..y2, normalisée à 1 sur x1..x2 (1 en dehors), écrit en .dat
        public bool l_synthe_flat(string path, string nom_in, string nom_out, FITS_2D header, int x1, int x2, int y1, int y2)
        {
            try
            {
                if (x2 < x1) { int t = x1; x1 = x2; x2 = t; }
                if (y2 < y1) { int t = y1; y1 = y2; y2 = t; }
                FileIO fio = new FileIO();
                IMAGE p = new IMAGE { sh = 4095 };

                string name = path + nom_in + Global.FITS;
                if (!fio.LoadImage(name, ref p, ref header))
                    return false;
                if (x1 < 1 || y1 < 1 || x2 > p.imax || y2 > p.jmax)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Zone en dehors de l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    else
                        MessageBox.Show("Area out of the image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
                double[] profil = new double[p.imax];
                double niveau = 0;
                // Only columns x1..x2 get a mean over rows y1..y2, and niveau is the mean of those
                // column means.
                for (int i = x1 - 1; i < x2; i++)
                {
                    double s = 0;
                    for (int j = y1 - 1; j < y2; j++)
                        s += p.pic[j * p.imax + i];
                    profil[i] = s / (y2 - y1 + 1);
                    niveau += profil[i];
                }
                niveau /= (x2 - x1 + 1);
                for (int i = 0; i < p.imax; i++)
                {
                    // Outside the columns, or when niveau is 0, the value is 1, so the array spans
                    // the full width imax. Column means 900, 1000 and 1100 give niveau 1000 and
                    // values 0.9, 1.0 and 1.1.
                    if (i < x1 - 1 || i >= x2 || niveau == 0)
                        profil[i] = 1.0;
                    else
                        profil[i] = profil[i] / niveau;
                }
                name = path + nom_out + ".dat";
                if (!fio.SauveRawSpec(name, profil))
                    return false;
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
            return true;
        }
        #endregion

        #region POSITION Y
        // Coordonnée Y (1..jmax, sous-pixel) du spectre cherché à +/-30 lignes de y, sur les colonnes x1..x2 :
        // maximum du profil transverse puis barycentre sur +/-7 lignes au-dessus du minimum local
        public bool l_pos_y3(IMAGE p, int x1, int x2, int y, ref double pos)
        {
            int imax = p.imax;
            int jmax = p.jmax;
            // Columns are reordered and clamped to the image, but a y outside 1..jmax is rejected
            // with a message.
            if (x2 < x1) { int t = x1; x1 = x2; x2 = t; }
            if (x1 < 1) x1 = 1;
            if (x2 > imax) x2 = imax;
            if (y < 1 || y > jmax)
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Coordonnée Y du spectre en dehors de l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                else
                    MessageBox.Show("Spectrum Y coordinate out of the image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            double[] profil = new double[jmax];
            // profil[j] sums row j over the chosen columns; it is built for every row although
            // only a window is searched.
            for (int j = 0; j < jmax; j++)
            {
                double s = 0;
                for (int i = x1 - 1; i < x2; i++)
                    s += p.pic[j * imax + i];
                profil[j] = s;
            }

            // Search window of 30 rows on each side of 0-based y - 1, clamped to the image: y =
            // 100 spans 0-based rows 69..129.
            int j1 = Math.Max(y - 1 - 30, 0);
            int j2 = Math.Min(y - 1 + 30, jmax - 1);
            int posy = y - 1;
            double max = double.MinValue;
            for (int j = j1; j <= j2; j++)
            {
                // Strict > keeps the first of equal maxima.
                if (profil[j] > max)
                {
                    max = profil[j];
                    posy = j;
                }
            }

            double min = double.MaxValue;
            // The window j = -7..7 covers 15 rows; its minimum is the baseline removed before the
            // centroid, so the lowest row gets weight 0.
            for (int j = -7; j < 8; j++)
                if (posy + j >= 0 && posy + j < jmax && profil[posy + j] < min) min = profil[posy + j];
            double sum = 0, sum2 = 0;
            for (int j = -7; j < 8; j++)
            {
                if (posy + j >= 0 && posy + j < jmax)
                {
                    double v = profil[posy + j] - min;
                    sum += (posy + j) * v;
                    sum2 += v;
                }
            }
            // A zero sum means every row in the window equals the baseline; the integer peak row
            // is returned, made 1-based.
            if (sum2 <= 0)
            {
                pos = posy + 1;
                return true;
            }
            // Centroid plus 1 for a 1-based result: weights 0, 2, 2 on 0-based rows 49, 50, 51
            // give 50.5 and pos 51.5.
            pos = sum / sum2 + 1;
            return true;
        }

        // Même mesure sur toute la largeur de l'image
        public bool l_pos_y2(IMAGE p, int y, ref double pos)
        {
            return l_pos_y3(p, 1, p.imax, y, ref pos);
        }
        #endregion

        #region SKY
        // Fond de ciel : par colonne, droite ajustée (moindres carrés) sur les lignes y11..y12 et y21..y22, retirée de toute la colonne
        public bool l_sky(int[] p, int imax, int jmax, int y11, int y12, int y21, int y22)
        {
            return l_sky_poly(p, imax, jmax, y11, y12, y21, y22, 1);
        }

        // fond de ciel par colonne : polynôme de degré 1 ou 2 ajusté sur les deux zones, retiré de toute la colonne
        private bool l_sky_poly(int[] p, int imax, int jmax, int y11, int y12, int y21, int y22, int degre)
        {
            if (y12 < y11) { int t = y11; y11 = y12; y12 = t; }
            if (y22 < y21) { int t = y21; y21 = y22; y22 = t; }
            // Zone limits are 1-based rows inside the image; overlapping zones put shared rows
            // into the fit twice.
            if (y11 < 1 || y21 < 1 || y12 > jmax || y22 > jmax)
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Zone de fond de ciel en dehors de l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                else
                    MessageBox.Show("Sky background area out of the image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            MathLib math = new MathLib();
            // n counts the rows of both zones: rows 1..10 and 91..100 give 20 samples per column.
            int n = (y12 - y11 + 1) + (y22 - y21 + 1);
            double[] X = new double[n];
            double[] Y = new double[n];
            double[] W = new double[n];
            double[] a = new double[degre + 1];
            double rms = 0;
            for (int k = 0; k < n; k++) W[k] = 1.0;
            for (int i = 0; i < imax; i++)
            {
                int k = 0;
                // X holds the 0-based row index, the same index used to evaluate the polynomial
                // below; all weights are 1.
                for (int j = y11 - 1; j < y12; j++) { X[k] = j; Y[k] = p[j * imax + i]; k++; }
                for (int j = y21 - 1; j < y22; j++) { X[k] = j; Y[k] = p[j * imax + i]; k++; }
                // A failed fit returns false at once, after the earlier columns have already been
                // corrected.
                if (!math.fitPoly(n, degre, X, Y, W, a, ref rms))
                    return false;
                for (int j = 0; j < jmax; j++)
                {
                    // a[0] is evaluated as the constant term, a[1] as the linear and a[2] as the
                    // quadratic one; the rounded value is subtracted from every row, inside and
                    // outside the zones.
                    double v = a[0] + a[1] * j;
                    if (degre == 2) v += a[2] * j * j;
                    p[j * imax + i] -= (int)Math.Round(v);
                }
            }
            return true;
        }

        public bool l_sky(ref IMAGE p, int y11, int y12, int y21, int y22)
        {
            // The correction works in place on the IMAGE's own pixel array.
            return l_sky(p.pic, p.imax, p.jmax, y11, y12, y21, y22);
        }

        // l_sky [entrée] [sortie] [y11] [y12] [y21] [y22]
        public bool l_sky(string path, string nom_in, string nom_out, FITS_2D header, int y11, int y12, int y21, int y22)
        {
            FileIO fio = new FileIO();
            IMAGE p = new IMAGE { sh = 4095 };

            string name = path + nom_in + Global.FITS;
            // Load, correction and write run in order; a failure at any step returns false before
            // the next.
            if (!fio.LoadImage(name, ref p, ref header))
                return false;
            if (!l_sky(ref p, y11, y12, y21, y22))
                return false;
            name = path + nom_out + Global.FITS;
            if (!fio.writeFits32(name, p, header))
                return false;
            return true;
        }

        // l_sky2 : comme l_sky, avec un polynôme du 2e ordre par colonne
        public bool l_sky2(string path, string nom_in, string nom_out, FITS_2D header, int y11, int y12, int y21, int y22)
        {
            FileIO fio = new FileIO();
            IMAGE p = new IMAGE { sh = 4095 };

            string name = path + nom_in + Global.FITS;
            if (!fio.LoadImage(name, ref p, ref header))
                return false;
            // Same sequence as the l_sky file overload, with degree 2.
            if (!l_sky_poly(p.pic, p.imax, p.jmax, y11, y12, y21, y22, 2))
                return false;
            name = path + nom_out + Global.FITS;
            if (!fio.writeFits32(name, p, header))
                return false;
            return true;
        }

        // l_sky3 : par colonne, médiane de chaque zone (y1..y2, y3..y4), droite passant par ces deux valeurs retirée de la colonne
        public bool l_sky3(ref IMAGE p, int y1, int y2, int y3, int y4)
        {
            int imax = p.imax;
            int jmax = p.jmax;
            if (y2 < y1) { int t = y1; y1 = y2; y2 = t; }
            if (y4 < y3) { int t = y3; y3 = y4; y4 = t; }
            if (y1 < 1 || y3 < 1 || y2 > jmax || y4 > jmax)
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Zone de fond de ciel en dehors de l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                else
                    MessageBox.Show("Sky background area out of the image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            // ya and yb are the 0-based centres of the two zones: rows 11..20 give ya = 14.5.
            double ya = (y1 + y2) / 2.0 - 1;
            double yb = (y3 + y4) / 2.0 - 1;
            int[] za = new int[y2 - y1 + 1];
            int[] zb = new int[y4 - y3 + 1];
            for (int i = 0; i < imax; i++)
            {
                // za and zb are sized once and refilled for each column before their medians are
                // taken.
                for (int j = y1 - 1; j < y2; j++) za[j - y1 + 1] = p.pic[j * imax + i];
                for (int j = y3 - 1; j < y4; j++) zb[j - y3 + 1] = p.pic[j * imax + i];
                double ma = hmedian(ref za);
                double mb = hmedian(ref zb);
                // Line through (ya, ma) and (yb, mb); when both zones share a centre the slope is
                // 0 and the mean of the two medians is removed instead.
                double pente = (yb == ya) ? 0 : (mb - ma) / (yb - ya);
                if (yb == ya) ma = (ma + mb) / 2;
                for (int j = 0; j < jmax; j++)
                    p.pic[j * imax + i] -= (int)Math.Round(ma + pente * (j - ya));
            }
            return true;
        }
        #endregion

        #region TRANSFORMATIONS GEOMETRIQUES
        // Translation (dx, dy) : le pixel (x, y) reçoit la valeur interpolée en (x - dx, y - dy) ; spline 32 si interpolateur, bilinéaire sinon
        public void translate_interpol(double dx, double dy, bool interpolateur, ref IMAGE p)
        {
            int mode = interpolateur ? 5 : 0;
            IMAGE src = p;
            // src carries a clone of the pixel array as the source interpol_image samples, while
            // results go into p.pic.
            src.pic = (int[])p.pic.Clone();
            for (int j = 0; j < p.jmax; j++)
            {
                for (int i = 0; i < p.imax; i++)
                {
                    int v = 0;
                    // Output pixel i takes the value found at i - dx: with dx = 2.5, column 10
                    // receives the value interpolated at 7.5, 0-based.
                    interpol_image(i - dx, j - dy, ref src, ref v, mode);
                    p.pic[j * p.imax + i] = v;
                }
            }
        }

        public void translate_interpol(double dx, double dy, ref IMAGE p)
        {
            translate_interpol(dx, dy, true, ref p);
        }

        // Rotation d'angle (degrés, sens trigonométrique) autour de (cx, cy) (coordonnées 1..imax, 1..jmax)
        public void rotation_interpol(double cx, double cy, double angle, ref IMAGE p)
        {
            // Using the centre as target point makes the translation part zero.
            rotation_translation_interpol(cx, cy, angle, cx, cy, ref p);
        }

        // Rotation d'angle autour de (xc, yc) puis translation amenant (xc, yc) en (x0, y0)
        public void rotation_translation_interpol(double xc, double yc, double angle, double x0, double y0, ref IMAGE p)
        {
            double w = angle * Math.PI / 180.0;
            double c = Math.Cos(w);
            double s = Math.Sin(w);
            IMAGE src = p;
            src.pic = (int[])p.pic.Clone();
            for (int j = 0; j < p.jmax; j++)
            {
                // ddx and ddy are the 1-based offsets of the output pixel from (x0, y0).
                double ddy = j + 1 - y0;
                for (int i = 0; i < p.imax; i++)
                {
                    double ddx = i + 1 - x0;
                    // Each output pixel finds its source by rotating its offset about (xc, yc); -1
                    // turns the 1-based result into the 0-based coordinates interpol_image takes.
                    // For angle 90, c = 0 and s = 1, so the pixel one column right of (x0, y0)
                    // reads from (xc, yc - 1).
                    double x = xc + c * ddx + s * ddy - 1;
                    double y = yc - s * ddx + c * ddy - 1;
                    int v = 0;
                    // Mode 5 is used here unconditionally, unlike translate_interpol.
                    interpol_image(x, y, ref src, ref v, 5);
                    p.pic[j * p.imax + i] = v;
                }
            }
        }

        // Keystone : échelle en X variant linéairement avec Y, x' = xc + (x - xc) * (1 + gamma * (y - y0)), xc centre de l'image
        public void keystone_interpol(double gamma, double y0, ref IMAGE p)
        {
            // xc is the 1-based image centre, 50.5 for imax = 100.
            double xc = (p.imax + 1) / 2.0;
            IMAGE src = p;
            src.pic = (int[])p.pic.Clone();
            for (int j = 0; j < p.jmax; j++)
            {
                // Scale for this row: with gamma = 0.001 and y0 = 1, 1-based row 101 gets k = 1.1,
                // and row y0 keeps k = 1.
                double k = 1.0 + gamma * (j + 1 - y0);
                for (int i = 0; i < p.imax; i++)
                {
                    // Column 60 of that row samples 50.5 + 9.5 × 1.1 = 60.95, 59.95 once made
                    // 0-based; the row index is passed unchanged, so only X is resampled.
                    double x = xc + (i + 1 - xc) * k - 1;
                    int v = 0;
                    interpol_image(x, j, ref src, ref v, 5);
                    p.pic[j * p.imax + i] = v;
                }
            }
        }
        #endregion
    }
}
