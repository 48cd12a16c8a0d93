/*
 * Performs pixel arithmetic on FITS images: stacking a numbered series with outlier rejection,
 * dividing or multiplying two images, scaling, offsetting, bit-shifting, log-stretching, filling
 * rectangles, merging two overlapping spectra and flagging outlying pixels against a
 * median-filtered copy. Each public image method builds its file names as path + name +
 * Global.FITS, loads the file through FileIO.LoadImage into an IMAGE and changes its pic array in
 * place. It then writes the result with writeFits32 and returns false as soon as a load or write
 * fails or an exception is caught and shown. The header is passed by ref to every load and write,
 * so whatever the loads leave in it is what the output files carry. Overloads that take a TextBox
 * append progress text and call Application.DoEvents so the window repaints during the work.
 */
using System;
using System.Windows.Forms;


namespace dalsavan
{
    partial class Processing
    {
        public bool Add_clip(string path, string generique, int nombre, string result, int seuil, ref FITS_2D header, System.Windows.Forms.TextBox txtOut)
        {

            try
            {
                FileIO FileIO2 = new FileIO();

                string nom;
                IMAGE pict_in = new IMAGE { sh = 4095 };
                IMAGE pict_sum = new IMAGE { sh = 4095 };
                IMAGE pict_out = new IMAGE { sh = 4095 };
                IMAGE pict_info = new IMAGE { sh = 4095 };

                if (Global.LANGUE == "FR") {
                    txtOut.Text = "Addition avec rejection...\r\n";
                } else {
                    txtOut.Text = "Sum with rejection...\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Frame 1 is loaded straight into pict_sum, which then serves as the accumulator,
                // and its exposure time seeds the running total.
                nom = path + generique + 1 + Global.FITS;
                if (FileIO2.LoadImage(nom, ref pict_sum, ref header) == false)
                    return false;

                // Every later pixel loop indexes all frames by this count, so all frames are
                // expected to have the first frame's dimensions.
                int nb_pixel = pict_sum.imax * pict_sum.jmax;
                double somme_exposure = header.exptime;

                // pict_out collects the sum of the corrected frames and pict_info collects the
                // rejection mask. Both are sized like the first frame.
                NewImage(ref pict_out, pict_sum.imax, pict_sum.jmax);
                NewImage(ref pict_info, pict_sum.imax, pict_sum.jmax);

                // Starts at 2 because frame 1 is already in pict_sum.
                for (int i = 2; i <= nombre; i++)
                {
                    nom = path + generique + i.ToString() + Global.FITS;
                    if (FileIO2.LoadImage(nom, ref pict_in, ref header) == false)
                        return false;

                    somme_exposure += header.exptime;
                    for (int j = 0; j < nb_pixel; j++)
                        pict_sum.pic[j] += pict_in.pic[j];
                }

                // Converts to double so the division is not integer division. The cast to int then
                // truncates, so a sum of 3001 over 3 frames gives 1000.
                double d_nombre = nombre;
                for (int j = 0; j < nb_pixel; j++)
                    pict_sum.pic[j] = (int)(pict_sum.pic[j] / d_nombre);

                // The mean frame's background level is the reference that each frame's own
                // background is compared against.
                int moy_background_sum = 0;
                GetBackground(pict_sum, ref moy_background_sum);

                // Frame 1 is reloaded too, because pict_sum now holds the mean rather than frame
                // 1.
                for (int i = 1; i <= nombre; i++)
                {
                    nom = path + generique + i.ToString() + Global.FITS;
                    if (FileIO2.LoadImage(nom, ref pict_in, ref header) == false)
                        return false;

                    int moy_background = 0;
                    GetBackground(pict_in, ref moy_background);
                    // A positive delta means the frame sits brighter than the mean. Subtracting it
                    // before the comparison keeps a uniform sky difference from being rejected.
                    int delta = moy_background - moy_background_sum;

                    for (int j = 0; j < nb_pixel; j++)
                    {
                        // A rejected pixel takes the mean value shifted back by delta, so it stays
                        // on this frame's background level. Every pixel, replaced or not, is added
                        // to pict_out.
                        if (Math.Abs(pict_in.pic[j] - delta - pict_sum.pic[j]) > seuil)
                        {
                            pict_in.pic[j] = pict_sum.pic[j] + delta;
                            pict_info.pic[j] = 255;
                        }

                        pict_out.pic[j] += pict_in.pic[j];
                    }

                    // Each corrected frame is saved under the fixed "@-" prefix plus its index,
                    // not under generique.
                    nom = path + "@-" + i.ToString() + Global.FITS;

                    if (Global.LANGUE == "FR") {
                        txtOut.Text = txtOut.Text + "Sauvegarde de l'image " + nom + "\r\n";
                    } else {
                        txtOut.Text = txtOut.Text + "Save image " + nom + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // Every saved frame, and the final sum and mask after them, carry the total
                    // exposure of the whole stack rather than their own.
                    header.exptime = somme_exposure;

                    if (FileIO2.writeFits32(nom, pict_in, header) == false)
                        return false;
                }

                nom = path + result + Global.FITS;

                if (Global.LANGUE == "FR") {
                    txtOut.Text = txtOut.Text + "Sauvegarde de l'image " + nom + "\r\n";
                } else {
                    txtOut.Text=txtOut.Text + "Save image " + nom + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // pict_out is the sum of the corrected frames, not their mean, which matches the
                // summed exposure time in the header.
                if (FileIO2.writeFits32(nom, pict_out, header) == false)
                    return false;

                nom = path + "@clip" + Global.FITS;
                if (Global.LANGUE == "FR") {
                    txtOut.Text = txtOut.Text + "Sauvegarde de l'image " + nom + "\r\n";
                } else {
                    txtOut.Text = txtOut.Text + "Save image " + nom + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The mask is 255 wherever any frame had that pixel replaced. Other pixels keep
                // whatever NewImage put there.
                if (FileIO2.writeFits32(nom, pict_info, header) == false)
                    return false;

                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch(Exception ex)
            {
                // Files written before the exception remain on disk.
                MessageBox.Show("Erreur : " + ex);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Calls AddDif once per numbered frame, pairing entree+i with the single operande image
        /// and naming the output sortie+i. For example, with nombre 3, "img" and "out" it handles
        /// img1→out1, img2→out2 and img3→out3. It stops at the first failure and leaves earlier
        /// outputs in place.
        /// </summary>
        public bool Soust2(string path, string entree, string operande, string sortie, int nombre, ref FITS_2D header,System.Windows.Forms.TextBox txtOut)
        {

            try
            {
                FileIO FileIO2 = new FileIO();

                for (int i = 1; i <= nombre; i++)
                {
                    string nom_entree = entree + i.ToString();
                    string nom_sortie = sortie + i.ToString();
                    if (AddDif(path, nom_entree, operande, 1, nom_sortie, ref header,txtOut) == false)
                        return false;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }

            return true;
        }

        
        /// <summary>
        /// Computes coef * image1 / image2 per pixel, truncated to int, and writes it as result.
        /// Example: coef 1000, pixels 500 and 250 give 2000. Where image2 is 0, the output pixel is
        /// set to 0 instead of dividing.
        /// </summary>
        public bool DivImg(string path, string image1, string image2, string result, double coef,ref FITS_2D header, System.Windows.Forms.TextBox txtOut)
        {
            try
            {
                FileIO FileIO2 = new FileIO();

                string image1_entree = path + image1 + Global.FITS;
                string image2_entree = path + image2 + Global.FITS;
                // This progress text is French only, unlike the messages in Add_clip and Offset.
                txtOut.Text = txtOut.Text + "Calcul de " + image1_entree+ " / "+ image2_entree + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // image2 is loaded before image1, so the header left for the output is whatever
                // the image1 load put into it.
                IMAGE pict_img2 = new IMAGE { sh = 4095 };
                if (FileIO2.LoadImage(image2_entree, ref pict_img2, ref header) == false)
                {
                    return false;
                }
                IMAGE pict_img1 = new IMAGE { sh = 4095 };
                if (FileIO2.LoadImage(image1_entree, ref pict_img1, ref header) == false)
                {
                    return false;
                }

                // Only the dimensions are compared; the pixel loop below runs over image1's pic
                // length.
                if (pict_img1.imax != pict_img2.imax || pict_img1.jmax != pict_img2.jmax)
                {
                    System.Windows.Forms.MessageBox.Show("La taille des images est incompatible.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Each iteration reads and writes only index i of the two arrays, so iterations
                // share no state and can run in any order.
                System.Threading.Tasks.Parallel.For(0, pict_img1.pic.Length, i =>
                {
                    if (pict_img2.pic[i] != 0)
                    {
                        pict_img1.pic[i] = (int)((coef * pict_img1.pic[i]) / pict_img2.pic[i]);
                    }
                    else
                    {
                        pict_img1.pic[i] = 0;
                    }
                 }
                );



                string chemin = path + result + Global.FITS;
                txtOut.Text = txtOut.Text + "Sauvegarde de l'image " + chemin + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (FileIO2.writeFits32(chemin, pict_img1, header) == false)
                    return false;

                txtOut.Text = txtOut.Text + "Ok \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                return true;
            }
            catch(Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
        }

        /// <summary>
        /// Same ratio as the TextBox overload, without progress output and with a sequential loop.
        /// </summary>
        public bool DivImg(string path, string image1, string image2, string result, double coef, ref FITS_2D header)
        {
            try
            {
                FileIO FileIO2 = new FileIO();

                string image1_entree = path + image1 + Global.FITS;
                string image2_entree = path + image2 + Global.FITS;

                IMAGE pict_img2 = new IMAGE { sh = 4095 };
                if (FileIO2.LoadImage(image2_entree, ref pict_img2, ref header) == false)
                    return false;

                IMAGE pict_img1 = new IMAGE { sh = 4095 };
                if (FileIO2.LoadImage(image1_entree, ref pict_img1, ref header) == false)
                    return false;

                if (pict_img1.imax != pict_img2.imax || pict_img1.jmax != pict_img2.jmax)
                {
                    System.Windows.Forms.MessageBox.Show("La taille des images est incompatible.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                for (int i = 0; i < pict_img1.pic.Length; i++)
                {
                    if (pict_img2.pic[i] != 0)
                    {
                        pict_img1.pic[i] = (int)((coef * pict_img1.pic[i]) / pict_img2.pic[i]);
                    }
                    else
                    {
                        pict_img1.pic[i] = 0;
                    }
                }

                string chemin = path + result + Global.FITS;
                if (FileIO2.writeFits32(chemin, pict_img1, header) == false)
                        return false;

                return true;
            }
            catch(Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
        }


        /// <summary>
        /// Computes image1 * image2 / coef per pixel, truncated to int. Example: 200 * 300 / 100 =
        /// 600. The product is formed in double, so two large int pixels do not overflow before the
        /// division. Pixels where image2 is 0 are set to 0.
        /// </summary>
        public bool ProdImg(string path, string image1, string image2, string result, double coef, ref FITS_2D header)
        {
            try
            {
                FileIO FileIO2 = new FileIO();

                string image1_entree = path + image1 + Global.FITS;
                string image2_entree = path + image2 + Global.FITS;

                IMAGE pict_img2 = new IMAGE { sh = 4095 };
                if (FileIO2.LoadImage(image2_entree, ref pict_img2, ref header) == false)
                    return false;

                IMAGE pict_img1 = new IMAGE { sh = 4095 };
                if (FileIO2.LoadImage(image1_entree, ref pict_img1, ref header) == false)
                    return false;

                if (pict_img1.imax != pict_img2.imax || pict_img1.jmax != pict_img2.jmax)
                {
                    System.Windows.Forms.MessageBox.Show("La taille des images est incompatible.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                for (int i = 0; i < pict_img1.pic.Length; i++)
                {
                    if (pict_img2.pic[i] != 0)
                    {
                        pict_img1.pic[i] = (int)(((double)pict_img1.pic[i] * (double)pict_img2.pic[i]) / coef);
                    }
                    else
                    {
                        pict_img1.pic[i] = 0;
                    }
                }

                string chemin = path + result + Global.FITS;
                if (FileIO2.writeFits32(chemin, pict_img1, header) == false)
                    return false;

                return true;
            }
            catch(Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
        }


        /// <summary>
        /// Multiplies every pixel by coef, truncating toward zero, and scales the header exposure
        /// time by the same factor so the two stay consistent. Example: coef 0.5 turns pixel 1001
        /// into 500 and exptime 60 into 30.
        /// </summary>
        public bool CoefMult(string path, string image, double coef, string result, ref FITS_2D header, System.Windows.Forms.TextBox txtOut)
        {

            try
            {
                FileIO FileIO2 = new FileIO();
                string chemin = path + image + Global.FITS;
                txtOut.Text = txtOut.Text + "Multplication de + " + chemin + " par une constante...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
               
                IMAGE pict_in=new IMAGE { sh = 4095 };
                if (FileIO2.LoadImage(chemin, ref pict_in, ref header) == false)
                    return false;

                // Each iteration touches only its own pixel, so the parallel loop needs no
                // locking.
                System.Threading.Tasks.Parallel.For(0, pict_in.pic.Length, i =>
                {
                    pict_in.pic[i] = (int)(pict_in.pic[i] * coef);
                }
                );

                header.exptime = (header.exptime * coef);

                string nom=path + result + Global.FITS;
                txtOut.Text = txtOut.Text + "Sauvegarde de l'image " + nom + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (FileIO2.writeFits32(nom, pict_in, header) == false)
                    return false;

                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch(Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Sequential, silent version of the TextBox overload, with the same pixel and exposure
        /// scaling.
        /// </summary>
        public bool CoefMult(string path, string image, double coef, string result, ref FITS_2D header)
        {

            try
            {
                FileIO FileIO2 = new FileIO();

                string chemin = path + image + Global.FITS;


                IMAGE pict_in = new IMAGE { sh = 4095 };
                if (FileIO2.LoadImage(chemin, ref pict_in, ref header) == false)
                    return false;

                for (int i = 0; i < pict_in.pic.Length; i++)
                    pict_in.pic[i] = (int)((double)pict_in.pic[i] * coef);

                header.exptime = (header.exptime * coef);

                string nom = path + result + Global.FITS;
                if (FileIO2.writeFits32(nom, pict_in, header) == false)
                    return false;

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets every pixel in an inclusive rectangle, given in 1-based coordinates, to value.
        /// Example: x1=2, x2=4, y1=y2=1 on an image 10 wide writes pic[1], pic[2] and pic[3].
        /// </summary>
        public bool ImageFill(string path, string image, int x1, int y1, int x2, int y2, int value, string result, ref FITS_2D header)
        {

            try
            {
                // The swaps let the two corners be given in either order. After them x1 <= x2 and
                // y1 <= y2.
                if (x2 < x1)
                {
                    int swap = x1;
                    x1 = x2;
                    x2 = swap;
                }

                if (y2 < y1)
                {
                    int swap = y1;
                    y1 = y2;
                    y2 = swap;
                }

                FileIO FileIO2 = new FileIO();

                string chemin = path + image + Global.FITS;

                IMAGE pict_in = new IMAGE { sh = 4095 };

                if (FileIO2.LoadImage(chemin, ref pict_in, ref header) == false)
                    return false;


                // These bounds checks come after the load because the upper limits need the
                // image's imax and jmax.
                if (x1 < 1)
                {
                    MessageBox.Show("Incorrect X1 value");
                    return false;
                }

                if (y1 < 1)
                {
                    MessageBox.Show("Incorrect Y1 value");
                    return false;
                }

                if (x2 > pict_in.imax)
                {
                    MessageBox.Show("Incorrect X2 value");
                    return false;
                }

                if (y2 > pict_in.jmax)
                {
                    MessageBox.Show("Incorrect Y2 value");
                    return false;
                }

                // Rows are stored one after another, so row j starts at j * imax and the loops
                // shift to 0-based indices.
                for (int j = y1 - 1; j < y2; j++)
                {
                    int v = j * pict_in.imax;
                    for (int i = x1 - 1; i < x2; i++)
                    {
                        pict_in.pic[v + i] = value;
                    }
                }

                string nom = path + result + Global.FITS;
                if (FileIO2.writeFits32(nom, pict_in, header) == false)
                    return false;
            }
            catch(Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills columns 1..x (1-based) on every row with value. x must lie between 1 and imax.
        /// Example: x=3 sets the first three pixels of each row.
        /// </summary>
        public bool ImageFillLeft(string path, string image, int x, int value, string result, ref FITS_2D header)
        {

            try
            {
                int x1, y1, x2, y2;
                FileIO FileIO2 = new FileIO();

                string chemin = path + image + Global.FITS;

                IMAGE pict_in = new IMAGE { sh = 4095 };

                if (FileIO2.LoadImage(chemin, ref pict_in, ref header) == false)
                    return false;

                x1 = 1;
                y1 = 1;
                x2 = x;
                y2 = pict_in.jmax;

                if (x2 > pict_in.imax)
                {
                    MessageBox.Show("Incorrect X value");
                    return false;
                }

                if (x2 < 1)
                {
                    MessageBox.Show("Incorrect X value");
                    return false;
                }

                for (int j = y1 - 1; j < y2; j++)
                {
                    int v = j * pict_in.imax;
                    for (int i = x1 - 1; i < x2; i++)
                    {
                        pict_in.pic[v + i] = value;
                    }
                }

                string nom = path + result + Global.FITS;
                if (FileIO2.writeFits32(nom, pict_in, header) == false)
                    return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills columns x..imax (1-based) on every row with value, the mirror of ImageFillLeft. x
        /// must lie between 1 and imax.
        /// </summary>
        public bool ImageFillRight(string path, string image, int x, int value, string result, ref FITS_2D header)
        {

            try
            {
                int x1, y1, x2, y2;
                FileIO FileIO2 = new FileIO();

                string chemin = path + image + Global.FITS;

                IMAGE pict_in = new IMAGE { sh = 4095 };

                if (FileIO2.LoadImage(chemin, ref pict_in, ref header) == false)
                    return false;

                x1 = x;
                y1 = 1;
                x2 = pict_in.imax;
                y2 = pict_in.jmax;

                if (x1 > pict_in.imax)
                {
                    MessageBox.Show("Incorrect X value");
                    return false;
                }


                if (x1 < 1)
                {
                    MessageBox.Show("Incorrect X value");
                    return false;                  
                }

                for (int j = y1 - 1; j < y2; j++)
                {
                    int v = j * pict_in.imax;
                    for (int i = x1 - 1; i < x2; i++)
                    {
                        pict_in.pic[v + i] = value;
                    }
                }

                string nom = path + result + Global.FITS;
                if (FileIO2.writeFits32(nom, pict_in, header) == false)
                    return false;
            }
            catch(Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Applies an arithmetic right shift to every pixel, which divides by 2^shift and rounds
        /// toward negative infinity. Example: 1000 &gt;&gt; 2 = 250, and -5 &gt;&gt; 1 = -3. C#
        /// uses only the low five bits of an int shift count. The header, including exposure time,
        /// is written unchanged.
        /// </summary>
        public bool Shift(string path, string image, string result, int shift, ref FITS_2D header)
        {

            try
            {
                FileIO FileIO2 = new FileIO();

                string chemin = path + image + Global.FITS;

                IMAGE pict_in = new IMAGE { sh = 4095 };

                if (FileIO2.LoadImage(chemin, ref pict_in, ref header) == false)
                    return false;


                for (int j = 0; j < pict_in.pic.Length; j++)
                {
                    pict_in.pic[j] = pict_in.pic[j] >> shift;
                }

                string nom = path + result + Global.FITS;
                if (FileIO2.writeFits32(nom, pict_in, header) == false)
                    return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds constante to every pixel and reports progress in French or English. The exposure
        /// time in the header is left as loaded.
        /// </summary>
        public bool Offset(string path, string image, int constante, string result, ref FITS_2D header, System.Windows.Forms.TextBox txtOut)
        {

            try
            {
                FileIO FileIO2 = new FileIO();

                string nom = path + image + Global.FITS;
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ajout de la constante " + constante + " à l'image " + nom + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Add constant  " + constante + " to image " + nom + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                IMAGE pict_in = new IMAGE { sh = 4095 };
                if (FileIO2.LoadImage(nom, ref pict_in, ref header) == false)
                    return false;

                for (int j = 0; j < pict_in.pic.Length; j++)
                    pict_in.pic[j] = pict_in.pic[j] + constante;

                string chemin = path + result + Global.FITS;

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ecriture du fichier image : " + chemin + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Write image file : " + chemin + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (FileIO2.writeFits32(chemin, pict_in,header) == false)
                    return false;

                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch(Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Silent version of the TextBox overload, with the same per-pixel addition.
        /// </summary>
        public bool Offset(string path, string image, int constante, string result, ref FITS_2D header)
        {

            try
            {
                FileIO FileIO2 = new FileIO();

                string nom = path + image + Global.FITS;

                IMAGE pict_in = new IMAGE { sh = 4095 };
                if (FileIO2.LoadImage(nom, ref pict_in, ref header) == false)
                    return false;

                for (int i = 0; i < pict_in.pic.Length; i++)
                    pict_in.pic[i] = pict_in.pic[i] + constante;

                string chemin = path + result + Global.FITS;

                if (FileIO2.writeFits32(chemin, pict_in, header) == false)
                    return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces each positive pixel by log10 of its value, scaled so the brightest pixel maps
        /// to 65535. Zero and negative pixels become 0.
        /// </summary>
        public bool Log(string path, string image, string result, ref FITS_2D header)
        {

            try
            {
                FileIO FileIO2 = new FileIO();

                string nom = path + image + Global.FITS;

                IMAGE pict_in = new IMAGE { sh = 4095 };
                if (FileIO2.LoadImage(nom, ref pict_in, ref header) == false)
                    return false;

                // Starts far below any log10 of a positive int. If no pixel is positive it keeps
                // this value, but the second loop then sets every pixel to 0 anyway.
                double val_max = -100000;
                for (int i = 0; i < pict_in.pic.Length; i++)
                {
                    if (pict_in.pic[i] > 0)
                    {
                        double val = (double)Math.Log10(pict_in.pic[i]);
                        if (val > val_max)
                            val_max = val;
                    }
                }

                // Example: a maximum pixel of 10000 gives val_max 4 and coef 16383.75, so a pixel
                // of 100 becomes 2 * 16383.75 = 32767.
                double coef = 65535 / val_max;

                for (int i = 0; i < pict_in.pic.Length; i++)
                {
                    if (pict_in.pic[i] > 0)
                        pict_in.pic[i] = (int)(Math.Log10(pict_in.pic[i]) * coef);
                    else
                        pict_in.pic[i] = 0;

                }

                string chemin = path + result + Global.FITS;

                if (FileIO2.writeFits32(chemin, pict_in, header) == false)
                    return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
            return true;
        }

        
        /// <summary>
        /// Joins two overlapping spectra into one file, sortie. Spectrum 2 must start after
        /// spectrum 1 and before spectrum 1 ends. It is resampled onto spectrum 1's wavelength step
        /// with a spline and scaled to spectrum 1's level over the overlap. Overlapping points are
        /// averaged, then the rest of spectrum 2 is appended. There is no try/catch here, so file
        /// or index exceptions reach the caller.
        /// </summary>
        public  bool merge_spectre(string path, string nom1, string nom2, string sortie)
        {
            double val;
            double[] spec1_x, spec1_y, spec2_x, spec2_y;
            double coef;
            double[] spec2_x2, spec2_y2;
            double[] spec2_x2_carre, spec2_y2_carre;
            double[] carre_spline;
            string nom1_fits = path + nom1 + Global.FITS;
            string nom2_fits = path + nom2 + Global.FITS;
            string nom3 = path + "@.dat";
            string nom_sortie = path + sortie + Global.FITS;

            FileIO FileIO2 = new FileIO();

            MathUtil MathUtil2 = new MathUtil();

            int nbr_element1 = 0;
            // ChargeSpectreFits leaves the points in FileIO2.spectre, with x in column 0 and y in
            // column 1. They are copied out before the second load reuses the same object.
            if (FileIO2.ChargeSpectreFits(nom1_fits, ref nbr_element1) != 0) return false;

            spec1_x = new double[nbr_element1];
            spec1_y = new double[nbr_element1];

            for (int i = 0; i < nbr_element1; i++)
            {
                spec1_x[i] = FileIO2.spectre[i, 0];
                spec1_y[i] = FileIO2.spectre[i, 1];
            }

            int nbr_element2 = 0;
            if (FileIO2.ChargeSpectreFits(nom2_fits, ref nbr_element2) != 0) return false;

            spec2_x = new double[nbr_element2];
            spec2_y = new double[nbr_element2];

            for (int i = 0; i < nbr_element2; i++)
            {
                spec2_x[i] = FileIO2.spectre[i, 0];
                spec2_y[i] = FileIO2.spectre[i, 1];
            }

            // Spectrum 2 must start strictly after spectrum 1 starts.
            if (spec2_x[0] <= spec1_x[0])
            {
                MessageBox.Show("Les spectres ne sont pas dans le bon ordre.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Spectrum 2 must also start no later than spectrum 1's last point, so the two ranges
            // overlap.
            if (spec2_x[0] > spec1_x[nbr_element1 - 1])
            {
                MessageBox.Show("Les spectres ne se superposent pas.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // This is the average step of spectrum 1, which assumes evenly spaced points. Example:
            // 1000 points from 4000 to 4999 give a step of 1.0.
            double delta_pixel_s1 = (spec1_x[nbr_element1 - 1] - spec1_x[0]) / (nbr_element1 - 1);
            // The overlap begins 4 steps past the first spectrum 1 grid point below spectrum 2's
            // start. Example: spec2 starting at 4500.3 on that grid gives index 500 + 4 = 504, at
            // wavelength 4504.
            int num_point_depart_chev = (int)((spec2_x[0] - spec1_x[0]) / delta_pixel_s1) + 4;
            double lamba_depart_chev = num_point_depart_chev * delta_pixel_s1 + spec1_x[0];
            // Counts the grid steps from the overlap start up to spectrum 2's fourth-from-last
            // point. Example: 5500 - 4504 at step 1 gives 996 resampled points. Spectrum 2 needs
            // at least 4 points for this index.
            int nbr_point_s2_extra = (int)((spec2_x[nbr_element2 - 4] - lamba_depart_chev) / delta_pixel_s1);

            spec2_x2 = new double[nbr_point_s2_extra];
            spec2_y2 = new double[nbr_point_s2_extra];

            spec2_x2_carre = new double[nbr_element2];
            spec2_y2_carre = new double[nbr_element2];
            carre_spline = new double[nbr_element2];

            // spline fills the three coefficient arrays from spectrum 2's points. seval then uses
            // them to evaluate spectrum 2 at each new grid wavelength.
            MathUtil2.spline(nbr_element2, spec2_x, spec2_y, spec2_x2_carre, spec2_y2_carre, carre_spline);

            for (int i = 0; i < nbr_point_s2_extra; i++)
            {
                // The resampled x values fall exactly on spectrum 1's grid, which lets the
                // wavelength match below pair them point for point.
                double new_x = (num_point_depart_chev + i) * delta_pixel_s1 + spec1_x[0];
                val = MathUtil2.seval(nbr_element2, new_x, spec2_x, spec2_y, spec2_x2_carre, spec2_y2_carre, carre_spline);

                spec2_x2[i] = new_x;
                spec2_y2[i] = val;
            }

            // Sums both spectra over wavelengths that agree to one decimal, skipping -32000
            // values. The break matches each spectrum 1 point at most once. Their ratio brings
            // spectrum 2 to spectrum 1's flux level.
            double somme_s1 = 0;
            double somme_s2 = 0;
            for (int i = 0; i < nbr_element1; i++)
            {
                for (int j = 0; j < nbr_point_s2_extra; j++)
                {
                    if (Math.Round(spec1_x[i], 1) == Math.Round(spec2_x2[j], 1)
                        && spec1_y[i] != -32000 && spec2_y2[j] != -32000)
                    {
                        somme_s1 += spec1_y[i];
                        somme_s2 += spec2_y2[j];
                        break;
                    }
                }
            }

            coef = somme_s1 / somme_s2;

            // Writes an intermediate text file "@.dat" with one "x y" line per point. The numbers
            // are formatted through string concatenation, so they follow the current culture.
            System.IO.StreamWriter os = new System.IO.StreamWriter(nom3);

            int max = 0;
            for (int i = 0; i < nbr_element1; i++)
            {
                double new_y = 0;
                for (int j = 0; j < nbr_point_s2_extra; j++)
                {
                    if (Math.Round(spec1_x[i], 1) == Math.Round(spec2_x2[j], 1)
                        && spec1_y[i] != -32000 && spec2_y2[j] != -32000)
                    {
                        // Inside the overlap, each output point is the average of spectrum 1 and
                        // the scaled spectrum 2 at the same wavelength. Outside it, new_y is
                        // spectrum 1's own value.
                        new_y = (spec1_y[i] + (spec2_y2[j] * coef)) / 2;
                        // Keeps the index of the latest matched resampled point. After the loop
                        // this is where the overlap ends in spectrum 2.
                        max = j;
                        break;
                    }
                    new_y = spec1_y[i];
                }

                string line = spec1_x[i] + " " + new_y;
                os.WriteLine(line);
            }
            max++;

            // Appends only the scaled resampled points that lie past the last overlap match.
            for (int i = max; i < nbr_point_s2_extra; i++)
            {
                double val2 = spec2_y2[i] * coef;
                string line = spec2_x2[i] + " " + val2;
                os.WriteLine(line);
            }
            os.Flush();
            os.Close();

            int resultat = 0;
            // The text file is read back with ChargeSpectre, and SauveSpectreFits then writes
            // resultat points as the output FITS spectrum.
            if (FileIO2.ChargeSpectre(nom3, 2, ref resultat) != 0) return false;

            FileIO2.SauveSpectreFits(nom_sortie, resultat);

            return true;
        }


        /// <summary>
        /// Marks bright outlier pixels of p in map. A copy of the image goes through _median_libre
        /// with size 5 and coef, and the result is read back from that copy. The filtered copy is
        /// subtracted from the original, and any residual above seuil sets map to 32767. Example:
        /// pixel 5000, filtered 1200, seuil 300 gives a residual of 3800, which is flagged. Only
        /// positive residuals are flagged. nb receives the count of flagged pixels.
        /// </summary>
        private bool _cosmic_med(ref IMAGE p, int[] map, double coef, int seuil, ref int nb)
        {
            int max_x, max_y, k;

            int imax = p.imax;
            int jmax = p.jmax;
            // A separate array is used so that p.pic stays intact for the subtraction below.
            int[] im = new int[imax * jmax];

            for (k = 0; k < im.Length; k++)
                im[k] = p.pic[k];

            if (_median_libre(im, imax, jmax, 5, coef) == false)
                return false;

            int pix = 0;
            for (max_y = 0; max_y < jmax; max_y++)
            {
                for (max_x = 0; max_x < imax; max_x++)
                {
                    // pix runs in row-major order and equals max_x + max_y * imax, so im ends up
                    // holding original minus filtered at every pixel.
                    im[pix] = p.pic[pix] - im[pix];
                    pix++;
                }
            }

            int somme = 0;

            // A 3-pixel border is skipped, and map entries there keep whatever the caller passed
            // in. map must have at least imax * jmax entries.
            for (max_y = 3; max_y < jmax - 3; max_y++)
            {
                for (max_x = 3; max_x < imax - 3; max_x++)
                {
                    k = max_x + max_y * imax;
                    if (im[k] > seuil)
                    {
                        map[k] = 32767;
                        somme++;
                    }
                    else
                        map[k] = 0;
                }
            }

            nb = somme;
            return true;
        }

        /// <summary>
        /// Same detection as the other overload, except the row limits limite_y1 and limite_y2 are
        /// passed to _median_libre. The flagging loop still covers the whole interior regardless of
        /// those limits.
        /// </summary>
        private bool _cosmic_med(ref IMAGE p, int[] map, double coef, int seuil, ref int nb, int limite_y1, int limite_y2)
        {
            int max_x, max_y, k;

            int imax = p.imax;
            int jmax = p.jmax;
            int[] im = new int[imax * jmax];

            for (k = 0; k < im.Length; k++)
                im[k] = p.pic[k];

            if (_median_libre(im, imax, jmax, 5, coef, limite_y1, limite_y2) == false)
                return false;

            int pix = 0;
            for (max_y = 0; max_y < jmax; max_y++)
            {
                for (max_x = 0; max_x < imax; max_x++)
                {
                    im[pix] = p.pic[pix] - im[pix];
                    pix++;
                }
            }

            int somme = 0;

            for (max_y = 3; max_y < jmax - 3; max_y++)
            {
                for (max_x = 3; max_x < imax - 3; max_x++)
                {
                    k = max_x + max_y * imax;
                    if (im[k] > seuil)
                    {
                        map[k] = 32767;
                        somme++;
                    }
                    else
                        map[k] = 0;
                }
            }

            nb = somme;
            return true;
        }
    }
}
