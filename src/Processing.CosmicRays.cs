/*
 * Finds and repairs cosmic-ray hits in flat row-major integer images, applies a median filter, and
 * measures and corrects detector non-linearity across a numbered series of exposures. Each
 * cosmic_removal overload runs two passes that hand a flag array to _cosmic_med and then to
 * _cosmic_repair, which reads 32767 as a hit and replaces each hit with the median of its
 * unflagged neighbours. The flags from both passes are merged into a mask. That mask is swapped
 * into the image buffer so writeFits32 can save it, then swapped back out. ComputeLinearity
 * derives a fourth-degree correction polynomial from window medians and writes each stage to .dat
 * files, while RectifLinearity2 applies such a polynomial to every image of a series through
 * RectifLinearity. Progress text is appended to a TextBox and pumped with Application.DoEvents so
 * the window updates during long loops.
 */
using System;

namespace dalsavan
{
    //#################################################################
    //	
    //		classe Processing
    //
    //#################################################################

    partial class Processing
    {
        //--------------------------------------------------------------
        //	Réparation des pixels touchés par les rayons cosmiques
        //--------------------------------------------------------------
        private void _cosmic_repair(ref IMAGE p, int[] map)
        {
            // Replaces every pixel whose map entry is 32767 with the median of those of its eight
            // neighbours whose map entry is not 32767. The map is never changed here, so a pixel
            // repaired earlier in the scan still counts as flagged and is never used as a source
            // for a later one. The result therefore does not depend on scan order. Rows and
            // columns within 3 of the edge are skipped, which also keeps every ±1 neighbour offset
            // inside the arrays.
            int k, l, n;
            // Scratch buffer for up to eight neighbour values, reused for every flagged pixel;
            // only its first nn entries belong to the current pixel.
            int[] data  = new int[8];
            // i1 is the row stride: with n = k + l * i1, n - i1 is the same column one row earlier
            // and n + i1 one row later.
            int i1      = p.imax;
            for (l = 3; l < p.jmax - 3; l++) 
            {
                for (k = 3; k < i1 - 3; k++) 
                {
                    n = k + l * i1;
                    // 32767 in map marks a pixel to repair; any other value means the pixel is
                    // usable as a source.
                    if (map[n] == 32767) 
                    {
                        int nn = 0;
                        // Neighbours are taken column by column (previous column, then same
                        // column, then next column) and only if unflagged. For example, with a
                        // two-pixel horizontal hit, each hit pixel gathers seven values because
                        // the other hit pixel is skipped.
                        if (map[n - i1 - 1] != 32767) 
                         {
                             data[nn] = p.pic[n - i1 - 1];
                             nn++;
                         }
                         if (map[n - 1] != 32767) 
                         {
                             data[nn] = p.pic[n - 1];
                             nn++;
                         }
                         if (map[n + i1 - 1] != 32767) 
                         {
                             data[nn] = p.pic[n + i1 - 1];
                             nn++;
                         }
                         if (map[n - i1] != 32767) 
                         {
                             data[nn] = p.pic[n - i1];
                             nn++;
                         }
                         if (map[n + i1] != 32767) 
                         {
                             data[nn] = p.pic[n + i1];
                             nn++;
                         }
                         if (map[n - i1 + 1] != 32767) 
                         {
                             data[nn] = p.pic[n - i1 + 1];
                             nn++;
                         }
                         if (map[n + 1] != 32767) 
                         {
                             data[nn] = p.pic[n + 1];
                             nn++;
                         }
                         if (map[n + i1 + 1] != 32767) 
                         {
                             data[nn] = p.pic[n + i1 + 1];
                             nn++;
                         }
                        // Copying exactly nn values keeps stale entries left in data by earlier
                        // pixels out of the median.
                        int[] vals = new int[nn];
                        Array.Copy(data, vals, nn);
                        // When all eight neighbours are flagged, nn is 0 and the pixel keeps its
                        // original value.
                        if (nn > 0)
                            p.pic[n] = hmedian(ref vals);
                    }
                }
            }
        }

        //--------------------------------------------------------------
        //	Réparation des pixels touchés par les rayons cosmiques
        //  La correction est limitée à une bande verticale
        //--------------------------------------------------------------
        private void _cosmic_repair(ref IMAGE p, int[] map, int limite_y1, int limite_y2)
        {
            // Same repair as the overload above, but over rows limite_y1 to limite_y2 - 1 with no
            // 3-row margin. Rows one above and one below are read, so limite_y1 must be at least 1
            // and limite_y2 at most jmax - 1 for every index to stay inside the arrays. Columns
            // still skip 3 on each side.
            int[] data = new int[8];
            int i1 = p.imax;
            for (int l = limite_y1; l < limite_y2; l++) 
            {
                for (int k = 3; k < i1 - 3; k++) 
                {
                    int n = k + l * i1;
                    if (map[n] == 32767) 
                    {
                        int nn = 0;
                        if (map[n - i1 - 1] != 32767) 
                         {
                             data[nn] = p.pic[n - i1 - 1];
                             nn++;
                         }
                         if (map[n - 1] != 32767)
                         {
                             data[nn] = p.pic[n - 1];
                             nn++;
                         }
                         if (map[n + i1 - 1] != 32767) 
                         {
                             data[nn] = p.pic[n + i1 - 1];
                             nn++;
                         }
                         if (map[n - i1] != 32767) 
                         {
                             data[nn] = p.pic[n - i1];
                             nn++;
                         }
                         if (map[n + i1] != 32767) 
                         {
                             data[nn] = p.pic[n + i1];
                             nn++;
                         }
                         if (map[n - i1 + 1] != 32767) 
                         {
                             data[nn] = p.pic[n - i1 + 1];
                             nn++;
                         }
                         if (map[n + 1] != 32767) 
                         {
                             data[nn] = p.pic[n + 1];
                             nn++;
                         }
                         if (map[n + i1 + 1] != 32767) 
                         {
                             data[nn] = p.pic[n + i1 + 1];
                             nn++;
                         }
                        // A new vals array is made per flagged pixel, so whatever hmedian does to
                        // its argument by reference leaves data and the image untouched.
                        int[] vals = new int[nn];
                        Array.Copy(data, vals, nn);
                        if (nn > 0)
                            p.pic[n] = hmedian(ref vals);
                    }
                }
            }
        }

        //--------------------------------------------------------------
        //	Retrait des rayons cosmiques
        //--------------------------------------------------------------
        public bool cosmic_removal(string path, ref IMAGE p, int seuil, int index, FITS_2D header, System.Windows.Forms.TextBox txtOut)
        {
            // Cleans p in place with two detect-and-repair passes. N counts each pixel flagged in
            // either pass once. The mask is written to path + "@map" + index + Global.FITS and N
            // is reported. Returns false when that write fails, true otherwise.
            int l;
            int y = 0, tmp2;
            int N = 0;
            int k, j, i;
            // Two passes: the second pass runs detection on the image as already repaired by the
            // first pass.
            int count = 2;

            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Correction des impacts de rayons cosmiques..." + Environment.NewLine;
            else
                txtOut.Text = txtOut.Text + "Cosmic-ray hits correction..." + Environment.NewLine;
            // Moving the caret to the end and scrolling keeps the newest line visible. DoEvents
            // lets the window process pending messages so the text shows before the long loop
            // starts.
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
            //
            int imax = p.imax;
            int jmax = p.jmax;
            // debut is refilled by _cosmic_med on each pass, while pro accumulates the union of
            // flags over both passes. Both are imax * jmax and start at zero.
            int[] debut = new int[imax * jmax];
            int[] pro = new int[imax * jmax];
            //
            for (i = 0; i < count; i++) 
            {
              // Detection must come before repair in each pass, because _cosmic_repair reads debut
              // as its flag map. y is passed by reference and not read again in this method.
              _cosmic_med(ref p, debut, 0.6, seuil, ref y);
              _cosmic_repair(ref p, debut);

              for (j = 3; j < jmax - 3; j++) 
              {
                for (k = 3; k < imax - 3; k++) 
                {
                  l = k + j * imax;
                  // The pro[l] == 0 test counts a pixel only the first time it is flagged. For
                  // example, 5 hits in pass one and 7 in pass two, 4 of them already seen, give N
                  // = 8.
                  if (pro[l] == 0 && debut[l] == 32767) 
                  {
                      pro[l] = 32767;
                      N++;
                  }
                }
             }
           }

            //
            // Sauvegarde de l'image qui localise les rayons cosmiques
            //
            i = 0;
            // Exchanges p.pic and pro element by element so that p, with its dimensions,
            // temporarily holds the mask (0 or 32767 per pixel) for writeFits32. p.pic must hold
            // at least imax * jmax values for this loop.
            for (j = 0; j < jmax; j++) 
            {
              for (k = 0; k < imax; k++) 
              {
                tmp2   = p.pic[i];
                p.pic[i] = pro[i];
                pro[i] = tmp2;
                i++;
               }
            }

            FileIO fileIo   = new FileIO();
            // Example: path "run/" and index 3 give "run/@map3" followed by Global.FITS.
            string path_out = path + "@map" + index.ToString() + Global.FITS;
            if (!fileIo.writeFits32(path_out, p, header))
                return false;
            //
            i = 0;
            // The second exchange puts the repaired pixels back into p.pic and the mask back into
            // pro, so the caller receives the cleaned image rather than the mask.
            for (j = 0; j < jmax; j++)
            {
                for (k = 0; k < imax; k++)
                {
                    tmp2 = p.pic[i];
                    p.pic[i] = pro[i];
                    pro[i] = tmp2;
                    i++;
                 }
             }
            
            //
            if (Global.LANGUE == "FR")
            {
                // N is the number of distinct pixels flagged over both passes, not the sum of
                // per-pass counts.
                txtOut.Text = txtOut.Text + "Nombre de rayons cosmiques trouvé : " + N.ToString() + Environment.NewLine;
                txtOut.Text = txtOut.Text + "(voir l'image @map" + index.ToString() + ".fit)" + Environment.NewLine;
            }
            else
            {
                txtOut.Text = txtOut.Text + "Number of cosmic-ray hits find : " + N.ToString() + Environment.NewLine;
                txtOut.Text = txtOut.Text + "(see image @map" + index.ToString() + ".fit)" + Environment.NewLine;
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
            
            return true;
        }

        /// <summary>
        /// Same two-pass detection, repair, mask output and swap as the first overload, limited to
        /// rows limite_y1 to limite_y2 - 1 and passing 0.65 instead of 0.6 to _cosmic_med. Messages
        /// are in French only. Pixels outside the band are never flagged, so they are 0 in the
        /// written mask.
        /// </summary>
        public bool cosmic_removal(string path, ref IMAGE p, int seuil, int index, int limite_y1, int limite_y2, FITS_2D header, System.Windows.Forms.TextBox txtOut)
        {
            int l;
            int y = 0, tmp2;
            int N = 0;
            int k, j, i;
            int count = 2;

            txtOut.Text = txtOut.Text + "Retrait des rayons cosmiques...\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
            //
            int imax = p.imax;
            int jmax = p.jmax;
            int[] debut = new int[imax * jmax];
            int[] pro = new int[imax * jmax];
            //
            for (i = 0; i < count; i++)
            {
                // The band limits go to both _cosmic_med and _cosmic_repair, so detection and
                // repair cover the same rows.
                _cosmic_med(ref p, debut, 0.65, seuil, ref y, limite_y1, limite_y2);
                _cosmic_repair(ref p, debut, limite_y1, limite_y2);

                // Counting uses the same band as the repair, so N covers band pixels only.
                for (j = limite_y1; j < limite_y2; j++)
                {
                    for (k = 3; k < imax - 3; k++)
                    {
                        l = k + j * imax;
                        if (pro[l] == 0 && debut[l] == 32767)
                        {
                            pro[l] = 32767;
                            N++;
                        }
                    }
                }
            }

            //
            // Sauvegarde de l'image qui localise les rayons cosmiques
            //
            i = 0;
            // The swap still spans the whole frame, so the saved mask has the full image size.
            for (j = 0; j < jmax; j++)
            {
                for (k = 0; k < imax; k++)
                {
                    tmp2 = p.pic[i];
                    p.pic[i] = pro[i];
                    pro[i] = tmp2;
                    i++;
                }
            }

            FileIO fileIo = new FileIO();
            string path_out = path + "@map" + index.ToString() + Global.FITS;
            if (!fileIo.writeFits32(path_out, p, header))
                return false;
            //
            i = 0;
            for (j = 0; j < jmax; j++)
            {
                for (k = 0; k < imax; k++)
                {
                    tmp2 = p.pic[i];
                    p.pic[i] = pro[i];
                    pro[i] = tmp2;
                    i++;
                }
            }

            //
            txtOut.Text = txtOut.Text + "Nombre de rayons cosmiques trouvé : " + N.ToString() + "\r\n";
            txtOut.Text = txtOut.Text + "(voir l'image @map" + index.ToString() + ".fit)\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
            return true;
        }
        //--------------------------------------------------------------
        //	Retrait des rayons cosmiques
        //--------------------------------------------------------------
        public bool cosmic_removal(string path, string image, string result, int seuil, FITS_2D header, System.Windows.Forms.TextBox txtOut)
        {
            // Loads the image from path + image + Global.FITS into a local IMAGE and runs the same
            // two passes. It writes the mask to path + "@map" + Global.FITS and the repaired image
            // to path + result + Global.FITS. Returns false if loading or either write fails.
            int l;
            int x = 0, tmp;
            int N = 0;
            int k, j, i;
            int count = 2;

            txtOut.Text = txtOut.Text + "Retrait des rayons cosmiques...\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();

            FileIO fileIo   = new FileIO();
            string path_in  = path + image + Global.FITS;
            // IMAGE is a struct here, so every field must be assigned before p can be passed by
            // reference. LoadImage then fills it from the file.
            IMAGE p;
            p.pic   = null;
            p.date  = null;
            p.imax  = 0;
            p.jmax  = 0;
            p.jd    = 0.0;
            p.exposure = 0.0;
            p.sh    = 4095;
            p.sb    = 0;

            //
            // Lecture du fichier image
            //
            if (!fileIo.LoadImage(path_in, ref p, ref header))
                return false;

            //
            int imax = p.imax;
            int jmax = p.jmax;
            int[] debut = new int[imax * jmax];
            int[] pro = new int[imax * jmax];
            //
            for (i = 0; i < count; i++) 
            {
              // x plays the part that y plays in the other overloads: passed by reference and not
              // read afterwards.
              _cosmic_med(ref p, debut, 0.6, seuil, ref x);
              _cosmic_repair(ref p, debut);

              for (j = 3; j < jmax - 3; j++) 
              {
                for (k = 3; k < imax - 3; k++) 
                {
                  l = k + j * imax;
                  if (pro[l] == 0 && debut[l] == 32767) 
                  {
                      pro[l] = 32767;
                      N++;
                  }
                }
             }
           }

            //
            // Sauvegarde de l'image qui localise les rayons cosmiques
            //
            i = 0;
            for (j = 0; j < jmax; j++) 
            {
              for (k = 0; k < imax; k++) 
              {
                tmp = p.pic[i];
                p.pic[i] = pro[i];
                pro[i] = tmp;
                i++;
               }
            }

            // This name carries no index, so each call overwrites the same mask file in path.
            string path_out = path + "@map" + Global.FITS;
            if (!fileIo.writeFits32(path_out, p, header))
                return false;
            //
            i = 0;
            for (j = 0; j < jmax; j++)
            {
                for (k = 0; k < imax; k++)
                {
                    tmp = p.pic[i];
                    p.pic[i] = pro[i];
                    pro[i] = tmp;
                    i++;
                 }
             }
            
            //
            txtOut.Text = txtOut.Text + "Nombre de rayons cosmiques trouvé : " + N.ToString() + "\r\n";
            txtOut.Text = txtOut.Text + "(voir l'image @map.fit)\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();

            // The cleaned image is written only after the mask has been swapped back out of p.pic.
            // Otherwise this file would hold the mask.
            path_out = path + result + Global.FITS;
            txtOut.Text = txtOut.Text + "Sauvegarde de l'image " + path_out + "\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();

            if (!fileIo.writeFits32(path_out, p, header))
                return false;
            txtOut.Text = txtOut.Text + "Ok \r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();

            return true;
        }

        //--------------------------------------------------------------
        //	Retrait des rayons cosmiques
        //--------------------------------------------------------------
        public bool cosmic_removal(string path, ref IMAGE p, int seuil, FITS_2D header, System.Windows.Forms.TextBox txtOut)
        {
            // Same processing as the first overload on a caller-supplied image. The mask goes to
            // path + "@map" + Global.FITS, a single unindexed file that each call overwrites.
            int l;
            int y = 0, tmp;
            int N = 0;
            int k, j, i;
            int count = 2;

            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Retrait des impacts de rayons cosmiques..." + Environment.NewLine;
            else
                txtOut.Text = txtOut.Text + "Removing cosmic-rays hits..." + Environment.NewLine;
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();

            //
            int imax = p.imax;
            int jmax = p.jmax;
            int[] debut = new int[imax * jmax];
            int[] pro = new int[imax * jmax];
            //
            for (i = 0; i < count; i++) 
            {
              // Same order as the other overloads: detect into debut, then repair from it, then
              // merge the flags into pro.
              _cosmic_med(ref p, debut, 0.6, seuil, ref y);
              _cosmic_repair(ref p, debut);

              for (j = 3; j < jmax - 3; j++) 
              {
                for (k = 3; k < imax - 3; k++) 
                {
                  l = k + j * imax;
                  if (pro[l] == 0 && debut[l] == 32767) 
                  {
                      pro[l] = 32767;
                      N++;
                  }
                }
             }
           }

            //
            // Sauvegarde de l'image qui localise les rayons cosmiques
            //
            i = 0;
            for (j = 0; j < jmax; j++) 
            {
              for (k = 0; k < imax; k++) 
              {
                tmp = p.pic[i];
                p.pic[i] = pro[i];
                pro[i] = tmp;
                i++;
               }
            }

            FileIO fileIo   = new FileIO();
            // Unlike the indexed overloads, successive calls with the same path replace this mask
            // file.
            string path_out = path + "@map" + Global.FITS;
            if (!fileIo.writeFits32(path_out, p, header))
                return false;
            //
            i = 0;
            for (j = 0; j < jmax; j++)
            {
                for (k = 0; k < imax; k++)
                {
                    tmp = p.pic[i];
                    p.pic[i] = pro[i];
                    pro[i] = tmp;
                    i++;
                 }
             }

            //
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Nombre d'impact de rayons cosmiques trouvé : " + N.ToString() + Environment.NewLine;
                txtOut.Text = txtOut.Text + "(voir l'image @map.fit)" + Environment.NewLine;
            }
            else
            {
                txtOut.Text = txtOut.Text + "Number of cosmic-ray hits find: " + N.ToString() + Environment.NewLine;
                txtOut.Text = txtOut.Text + "(see image @map.fit)" + Environment.NewLine;
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();

            return true;
        }

        //--------------------------------------------------------------
        //	Retrait des rayons cosmiques
        //--------------------------------------------------------------
        public bool cosmic_removal(string path, ref IMAGE p, int seuil, FITS_2D header, int index, System.Windows.Forms.TextBox txtOut)
        {
            // Same as the first overload, with index placed after the header in the parameters.
            // The reported file name uses Global.FITS instead of a fixed ".fit" suffix.
            int l;
            int y = 0, tmp;
            int N = 0;
            int k, j, i;
            int count = 2;

            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Retrait des impacts de rayons cosmiques..." + Environment.NewLine;
            else
                txtOut.Text = txtOut.Text + "Removing cosmic-rays hits..." + Environment.NewLine;
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
 
            //
            int imax = p.imax;
            int jmax = p.jmax;
            int[] debut = new int[imax * jmax];
            int[] pro = new int[imax * jmax];
            //
            for (i = 0; i < count; i++) 
            {
              _cosmic_med(ref p, debut, 0.6, seuil, ref y);
              _cosmic_repair(ref p, debut);

              for (j = 3; j < jmax - 3; j++) 
              {
                for (k = 3; k < imax - 3; k++) 
                {
                  l = k + j * imax;
                  if (pro[l] == 0 && debut[l] == 32767) 
                  {
                      pro[l] = 32767;
                      N++;
                  }
                }
             }
           }

            //
            // Sauvegarde de l'image qui localise les rayons cosmiques
            //
            i = 0;
            for (j = 0; j < jmax; j++) 
            {
              for (k = 0; k < imax; k++) 
              {
                tmp = p.pic[i];
                p.pic[i] = pro[i];
                pro[i] = tmp;
                i++;
               }
            }

            FileIO fileIo   = new FileIO();
            // Example: path "run/" and index 2 give "run/@map2" followed by Global.FITS.
            string path_out = path + "@map" + index.ToString() + Global.FITS;
            if (!fileIo.writeFits32(path_out, p, header))
                return false;
            //
            i = 0;
            for (j = 0; j < jmax; j++)
            {
                for (k = 0; k < imax; k++)
                {
                    tmp = p.pic[i];
                    p.pic[i] = pro[i];
                    pro[i] = tmp;
                    i++;
                 }
             }

            //
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Nombre d'impact de rayons cosmiques trouvé : " + N.ToString() + Environment.NewLine;
                txtOut.Text = txtOut.Text + "(voir l'image @map" + index.ToString() + Global.FITS +")" + Environment.NewLine;
            }
            else
            {
                txtOut.Text = txtOut.Text + "Number of cosmic-ray hits find: " + N.ToString() + Environment.NewLine;
                txtOut.Text = txtOut.Text + "(see image @map" + index.ToString() + Global.FITS + ")" + Environment.NewLine;
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();

            return true;
        }

        /// <summary>
        /// Applies a square median filter of odd side dimension to a flat row-major image and
        /// writes the result back into image. With parametre &gt; 0, a pixel takes the local median
        /// only when it departs from it by more than parametre times a spread read from data. With
        /// parametre &lt;= 0, every visited pixel takes the median. An even size, or an image
        /// smaller than twice the kernel in either axis, gives a message box and false.
        /// </summary>
        private bool _median_libre(int[] image, int imax, int jmax, int dimension, double parametre)
        {
            if ((dimension % 2) == 0) 
            {
                System.Windows.Forms.MessageBox.Show("ERREUR : la dimension de la matrice doit être impaire.");
                return false;
            }

            int k, l, r, x, j;
            int n = dimension;
            int n2 = n * n;
            int n3 = imax * jmax;
            // Example: dimension 5 requires imax and jmax of at least 10.
            if (imax < (2 * n) || jmax < (2 * n))
            {
                System.Windows.Forms.MessageBox.Show("ERREUR : Filtre median : kernel trop grand.");
                return false;
            }

            //
            int[] RES = new int[n3];
            int[] indx = new int[n2];
            int[] data = new int[n2];
            int q = n / 2;

            for (k = 0; k < n; k++)
            {
                for (l = 0; l < n; l++)
                {
                    // Offset of kernel column k and row l from the centre: (q - l) rows plus (k -
                    // q) columns. Example with n = 3, q = 1, imax = 100: k = 0, l = 0 gives 99; k
                    // = 1, l = 1 gives 0 (the centre); k = 2, l = 2 gives -99.
                    indx[k + l * n] = (q - l) * imax + k - q;

                }
            }

            for (l = q; l < jmax - q; l++)
            {
                // total equals k - q at each step, so j + q + total is j + k, the index of the
                // centre pixel that RES[j + k] receives.
                j = l * imax;
                int total = 0;

                for (k = q; k < imax - q; k++)
                {
                    for (x = 0; x < n2; x++)
                    {
                        data[x] = image[j + q + indx[x] + total];
                    }

                    // hmedian receives data by reference. The spread test below reads data[1] and
                    // data[n2 - 2] as they stand after that call.
                    r = hmedian(ref data);
                    if (parametre > 0.0)
                    {
                        // Example: parametre 0.6 with data[1] = 100 and data[n2 - 2] = 140 gives a
                        // threshold of 24. A centre of 200 against a median of 120 differs by 80
                        // and is replaced; a centre of 130 differs by 10 and is kept.
                        if (Math.Abs(image[j + q + total] - r) > (parametre * (double)(data[n2 - 2] - data[1])))
                            RES[j + k] = r;
                        else
                            RES[j + k] = image[j + q + total];
                    }
                    else
                    {
                        RES[j + k] = r;
                    }

                    total++;
                 }
            }

            for (k = 0; k < RES.Length; k++)
            {
                image[k] = RES[k];
            }

            return true;
        }

        /// <summary>
        /// Same filter over rows limite_y1 + q to limite_y2 - q - 1. Kernel reads stay between rows
        /// limite_y1 and limite_y2 - 1, so limite_y1 &gt;= 0 and limite_y2 &lt;= jmax keep them
        /// inside the array. RES still covers the whole frame, so after the copy-back every row
        /// outside the filtered band is 0.
        /// </summary>
        private bool _median_libre(int[] image, int imax, int jmax, int dimension, double parametre, int limite_y1, int limite_y2)
        {
            if ((dimension % 2) == 0) 
            {
                System.Windows.Forms.MessageBox.Show("ERREUR : la dimension de la matrice doit être impaire.");
                return false;
            }

            int k, l, r, x, j;
            int n = dimension;
            int n2 = n * n;
            int n3 = imax * jmax;
            if (imax < (2 * n) || jmax < (2 * n))
            {
                System.Windows.Forms.MessageBox.Show("ERREUR : Filtre median : kernel trop grand.");
                return false;
            }

            //
            int[] RES = new int[n3];
            int[] indx = new int[n2];
            int[] data = new int[n2];
            int q = n / 2;

            for (k = 0; k < n; k++)
            {
                for (l = 0; l < n; l++)
                {
                    indx[k + l * n] = (q - l) * imax + k - q;

                }
            }

            for (l = limite_y1 + q; l < limite_y2 - q; l++)
            {
                j = l * imax;
                int total = 0;

                for (k = q; k < imax - q; k++)
                {
                    for (x = 0; x < n2; x++)
                    {
                        data[x] = image[j + q + indx[x] + total];
                    }

                    r = hmedian(ref data);
                    if (parametre > 0.0)
                    {
                        if (Math.Abs(image[j + q + total] - r) > (parametre * (double)(data[n2 - 2] - data[1])))
                            RES[j + k] = r;
                        else
                            RES[j + k] = image[j + q + total];
                    }
                    else
                    {
                        RES[j + k] = r;
                    }

                    total++;
                }
            }

            for (k = 0; k < RES.Length; k++)
            {
                image[k] = RES[k];
            }

            return true;
        }

        //--------------------------------------------------------------
        //	Calcul de non linearite
        //--------------------------------------------------------------
        public bool ComputeLinearity(string nom_in, string nom_out, int nombre, int x1, int y1, int x2, int y2,  ref FITS_2D header, double[] coefficient, System.Windows.Forms.TextBox txtOut)
        {
            // Takes the median signal in a window of images nom_in + "1" to nom_in + nombre. It
            // fits a straight line of signal against exposure, then a fourth-degree polynomial of
            // the shortfall below a line through the first and last points, as a function of
            // signal. Each stage is written to a .dat file prefixed by nom_out, and the five
            // polynomial coefficients are returned in coefficient. Any exception shows a message
            // box and gives false.
            try
            {
                txtOut.Text = txtOut.Text + "Calcul de la non linéarité...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // The corners may come in either order. They are 1-based and read as x - 1 and y -
                // 1. Example: x1 = 12, x2 = 10, y1 = 5, y2 = 6 becomes columns 9 to 11 and rows 4
                // to 5, six pixels.
                if (x2 < x1)
                { int tmp = x1; x1 = x2; x2 = tmp; }
                if (y2 < y1)
                { int tmp = y1; y1 = y2; y2 = tmp; }

                //
                string fileOut;
                FileIO fileIo = new FileIO();
                IMAGE p;
                p.pic = null;
                p.date = null;
                p.imax = 0;
                p.jmax = 0;
                p.jd = 0.0;
                p.exposure = 0.0;
                p.sh = Global.PIXEL_SATURE;
                p.sb = 0;
                fileOut = nom_in + "1" + Global.FITS;
                // Only the header of image 1 is read, and its width imax is used to index the
                // window in every image of the series.
                if (!fileIo.readFitsHeader(fileOut, ref p))
                    return false;
                int imax = p.imax;

                //
                int k = 0;
                // One window buffer is reused for every image, since its size depends only on the
                // corners.
                int[] TMP = new int[(x2 - x1 + 1) * (y2 - y1 + 1)];
                double[] exposition = new double[nombre];
                double[] signal = new double[nombre];
                double[] U = new double[nombre];
                // Starting at -1000 lets the first exposure replace it. max_expo later sets the
                // sampling step of the _fit.dat line.
                double max_expo = -1000.0;

                for (int j = 1; j <= nombre; j++)
                {
                    fileOut = nom_in + j.ToString() + Global.FITS;
                    if (!fileIo.LoadImage(fileOut, ref p, ref header))
                        return false;

                    // fenetre
                    k = 0;
                    for (int y = y1 - 1; y <= y2 - 1; y++)
                    {
                        for (int x = x1 - 1; x <= x2 - 1; x++)
                        {
                            int nm = x + y * imax;
                            TMP[k] = p.pic[nm];
                            k++;
                        }
                    }

                    // The median of the window is the signal, so a few outlying pixels inside the
                    // window barely move it.
                    double s = hmedian(ref TMP);
                    double e = p.exposure;
                    if (e > max_expo) max_expo = e;
                    exposition[j - 1] = e;
                    signal[j - 1] = s;
                    txtOut.Text = txtOut.Text + "Image #" + j.ToString() + "     Exposition : "+e.ToString()+" s        Signal : " + s.ToString() + " ADU\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                //
                // Sauvegarde des points S(t)
                //
                FileIO file = new FileIO();
                // SauveSpectre writes the first rows of file.spectre (exposure, value). A non-zero
                // return is treated as failure throughout.
                file.spectre = new double[nombre, 2];
                for (int j = 0; j < nombre; j++)
                {
                    file.spectre[j, 0]  = exposition[j];
                    file.spectre[j, 1]  = signal[j];
                    // U is passed to fitPoly filled with 1.0 for every point.
                    U[j] = 1.0;
                }
                fileOut = nom_out + "_raw.dat";
                txtOut.Text = txtOut.Text + "\r\n";
                txtOut.Text = txtOut.Text + "Ecriture de : " + fileOut + " \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                if (file.SauveSpectre(fileOut, nombre) != 0)
                    return false;

                //
                // Ajustement d'un polynome de degre 1
                //
                MathLib funcs2 = new MathLib();

                double[] coeffs2 = new double[5];
                double err = 0.0;
                // Below, coeffs2[0] is used as the intercept and coeffs2[1] as the slope of the
                // fitted line.
                funcs2.fitPoly(nombre, 1, exposition, signal, U, coeffs2, ref err);
                for (int j = 0; j < nombre; j++)
                {
                    file.spectre[j, 0]  = exposition[j];
                    double eva          =  coeffs2[1] * exposition[j] + coeffs2[0];
                    file.spectre[j, 1]  = eva;
                }
                fileOut = nom_out + "_fit0.dat";
                txtOut.Text = txtOut.Text + "Ecriture de : " + fileOut + " \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                if (file.SauveSpectre(fileOut, nombre) != 0)
                    return false;
                txtOut.Text = txtOut.Text + "Coefficients d'ajustement :\r\n";
                txtOut.Text = txtOut.Text + "a0 = " + coeffs2[0].ToString() + "\r\n";
                txtOut.Text = txtOut.Text + "a1 = " + coeffs2[1].ToString() + "\r\n";
                txtOut.Text = txtOut.Text + "RMS = " + err.ToString() + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                //
                // Sauvegarde de la deviation individuelle
                //
                for (int j = 0; j < nombre; j++)
                {
                    file.spectre[j, 0]  = exposition[j];
                    // Deviation in percent relative to the slope term alone. Example: a0 = 50, a1
                    // = 1000, t = 2, signal = 2100 gives a fit of 2050 and d = 100 * 50 / 2000 =
                    // 2.5. An exposure of 0 divides by zero in double arithmetic, giving infinity
                    // or NaN rather than an exception.
                    double d            = 100.0 * (signal[j] - (coeffs2[1] * exposition[j] + coeffs2[0])) / (coeffs2[1] * exposition[j]);
                    file.spectre[j,1]   = d;
                }
                fileOut = nom_out + "_deviation.dat";
                txtOut.Text = txtOut.Text + "Ecriture de : " + fileOut + " \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                if (file.SauveSpectre(fileOut, nombre) != 0)
                    return false;

                //
                // Fit à partir du point 0,0 et du dernier point du vecteur des signaux
                //
                double a = (signal[nombre - 1] - signal[0]) / (exposition[nombre - 1] - exposition[0]);
                int i = 0;
                // Samples the line a * xx from 0 to about max_expo + pas in 100ths of max_expo,
                // about 102 points. A step of 0 (max_expo of 0) would never advance, hence the
                // early return.
                double pas = max_expo / 100.0;
                if (pas == 0.0)
                    return false;
                // Counting with the same floating-point loop as the filling loop below makes the
                // array size match exactly, even if accumulated rounding adds or drops a point.
                for (double xx = 0.0; xx <= (max_expo + pas); xx += pas)
                    i++;
                file.spectre = new double[i, 2];
                i = 0;
                for (double xx = 0.0; xx <= (max_expo + pas); xx += pas)
                {
                    file.spectre[i, 0]  = xx;
                    file.spectre[i, 1]  = a * xx;
                    i++;
                }
                fileOut = nom_out + "_fit.dat";
                txtOut.Text = txtOut.Text + "Ecriture de : " + fileOut + " \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                if (file.SauveSpectre(fileOut, i) != 0)
                    return false;

                //
                // Ajustement d'un polynome de degre 4 entre la difference des deux droites
                //
                double[] signated = new double[nombre];
                double[] diff = new double[nombre];
                double[] U2 = new double[nombre];
                double[] coeffs = new double[5];
                double err2 = 0.0;
                for (int j = 0; j < nombre; j++)
                {
                    signated[j] = signal[j];
                    // diff is how far each measured signal falls below the line a * t. Fitting it
                    // against the signal itself gives a correction that depends only on the
                    // measured value, with no exposure time needed.
                    diff[j] = a * exposition[j] - signal[j];
                    U2[j] = 1.0;
                }
                err2 = 0.0;
                // The five coefficients in coeffs are used below as a0 to a4 of P(s) = a0 + a1 s +
                // a2 s² + a3 s³ + a4 s⁴.
                funcs2.fitPoly(nombre, 4, signated, diff, U2, coeffs, ref err2);
 
                //
                // Sauvegarde des erreurs (avec offset)
                //
                file.spectre = new double[nombre, 2];
                double sum = 0.0;
                for (int j = 0; j < nombre; j++)
                    sum += diff[j];
                // The mean of diff is removed only for the _OC_raw.dat output. The polynomial fit
                // above used the raw differences.
                sum /= (double)nombre;
                for (int j = 0; j < nombre; j++)
                {
                    file.spectre[j, 0] = signated[j];
                    file.spectre[j, 1] = diff[j] - sum;
                }
                fileOut = nom_out + "_OC_raw.dat";
                txtOut.Text = txtOut.Text + "Ecriture de : " + fileOut + " \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                if (file.SauveSpectre(fileOut, nombre) != 0)
                    return false;

                //
                // Sauvegarde des points S(t) corrigés
                //
                file.spectre = new double[nombre, 2];
                for (int j = 0; j < nombre; j++)
                {
                    file.spectre[j, 0]  = exposition[j];
                    double _t           = signal[j];
                    // Corrected signal s + P(s), the same formula RectifLinearity applies to every
                    // pixel.
                    double error        = coeffs[4] * _t * _t * _t * _t + coeffs[3] * _t * _t * _t + coeffs[2] * _t * _t + coeffs[1] * _t + coeffs[0];
                    file.spectre[j, 1]  = _t + error;
                }
                fileOut = nom_out + "_corrected.dat";
                txtOut.Text = txtOut.Text + "Ecriture de : " + fileOut + " \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                if (file.SauveSpectre(fileOut, nombre) != 0)
                    return false;
               
                // 
                // Sauvegarde des erreurs
                //
                file.spectre = new double[nombre, 2];
                for (int j = 0; j < nombre; j++)
                {
                    double temp, temp2;
                    file.spectre[j, 0] = temp = signal[j];
                    temp2 = temp;
                    double error = coeffs[4] * temp2 * temp2 * temp2 * temp2 + coeffs[3] * temp2 * temp2 * temp2 + coeffs[2] * temp2 * temp2 + coeffs[1] * temp2 + coeffs[0];
                    // Residual after correction: the line value a * t minus the corrected signal.
                    // It would be zero where the polynomial fits exactly.
                    file.spectre[j, 1] = a * exposition[j] - (temp2 + error);
                }
                fileOut = nom_out + "_OC.dat";
                txtOut.Text = txtOut.Text + "Ecriture de : " + fileOut + " \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                if (file.SauveSpectre(fileOut, nombre) != 0)
                    return false;

                //
                txtOut.Text = txtOut.Text + "\r\n";
                txtOut.Text = txtOut.Text + "Coefficients d'ajustement :\r\n";
                txtOut.Text = txtOut.Text + "a0 = " + coeffs[0].ToString() + "\r\n";
                txtOut.Text = txtOut.Text + "a1 = " + coeffs[1].ToString() + "\r\n";
                txtOut.Text = txtOut.Text + "a2 = " + coeffs[2].ToString() + "\r\n";
                txtOut.Text = txtOut.Text + "a3 = " + coeffs[3].ToString() + "\r\n";
                txtOut.Text = txtOut.Text + "a4 = " + coeffs[4].ToString() + "\r\n";
                txtOut.Text = txtOut.Text + "RMS = " + err2.ToString() + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                //
                // retour des coefficients d'ajustement
                //
                for (int j = 0; j < 5; j++)
                    coefficient[j] = coeffs[j];
                txtOut.Text = txtOut.Text + "Ok \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
            }
            catch (Exception erreur)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + erreur);
                return false;
            }

            return true;
        }

        //--------------------------------------------------------------
        //	Calcul de la non-linearite
        //--------------------------------------------------------------
        public bool RectifLinearity2(string nom_in, string nom_out, int nombre, double a0, double a1, double a2, double a3, double a4, ref FITS_2D header, System.Windows.Forms.TextBox txtOut)
        {
            // Applies the correction t + P(t) to every image nom_in + i for i from 1 to nombre and
            // writes each result to nom_out + i + Global.FITS. It stops with false at the first
            // load, correction or write failure, and images already written stay on disk.
            try
            {
                txtOut.Text = txtOut.Text + "Rectification de la non linéarité...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                //
                //     Lecture des dimensions des images de la sequence
                //
                string fileOut;
                FileIO fileIo = new FileIO();
                IMAGE p;
                p.pic = null;
                p.date = null;
                p.imax = 0;
                p.jmax = 0;
                p.jd = 0.0;
                p.exposure = 0.0;
                p.sh = Global.PIXEL_SATURE;
                p.sb = 0;
                fileOut = nom_in + "1" + Global.FITS;
                if (!fileIo.readFitsHeader(fileOut, ref p))
                    return false;
                // The dimensions of image 1 are used for every image in the series.
                int imax = p.imax;
                int jmax = p.jmax; 

                for (int i = 1; i <= nombre; i++)
                {
                    fileOut = nom_in + i.ToString() + Global.FITS;
                    txtOut.Text = txtOut.Text + "Traitement de l'image #" + i.ToString() + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                    //
                    if (!fileIo.LoadImage(fileOut, ref p, ref header))
                        return false;
                    //
                    if (!RectifLinearity(ref p.pic, imax, jmax, a0, a1, a2, a3, a4))
                        return false;

                    //
                    fileOut = nom_out + i.ToString() + Global.FITS;
                    if (!fileIo.writeFits32(fileOut, p, header))
                        return false;
                }
                txtOut.Text = txtOut.Text + "Ok \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
            }
            catch (Exception erreur)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + erreur);
                return false;
            }

            return true;
        }

        //--------------------------------------------------------------
        //	Calcul de la non-linearite
        //--------------------------------------------------------------
        public bool RectifLinearity(ref int[] p, int imax, int jmax, double a0, double a1, double a2, double a3, double a4)
        {
            try
            {
                // Each of the first imax * jmax values becomes (int)(t + P(t)), where the cast
                // truncates toward zero. Example: t = 1000, a0 = 5, a1 = 0.0123 and higher terms 0
                // give 1017.3, stored as 1017. An exception shows a message and returns false, and
                // values already processed stay changed.
                int nn = imax * jmax;
                for (int i = 0; i < nn; i++)
                {
                    double t = p[i];
                    double eval = a4 * t * t * t * t + a3 * t * t * t + a2 * t * t + a1 * t + a0;
                    p[i] = (int)(t + eval);
                }
            }
            catch (Exception erreur)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + erreur.Message);
                return false;
            }

            return true;
        }

    }
}
