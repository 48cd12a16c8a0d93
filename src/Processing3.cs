/*
 * Loads FITS images or spectra named path + name + Global.FITS, transforms them, and writes the
 * result with FileIO.writeFits32 or SauveSpectreFits, echoing progress in the caller's TextBox.
 * Circle fitting runs through arc_center, which turns threshold crossings into edge points and
 * fits a circle to them by linear least squares; appel_center, appel_center2, appel_center3 and
 * cregister all depend on it. Frame alignment in pregister runs through _fcorrel2, which chains
 * tfd, frecpol, fpolrec, tfi and fpermut into a phase correlation. The remaining methods
 * synthesize a disk or a diffraction pattern, resample or transform 1-D spectra, sharpen images
 * and find band edges from averaged profiles; no state is kept between calls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace dalsavan
{
    /// <summary>
    /// Declares no fields: each method builds its own FileIO, Processing or MathUtil helpers, so
    /// one instance can serve any sequence of calls.
    /// </summary>
    class Processing3
    {
        //------------------------------------------------------------------
        // Remplissage du disque solaire
        //------------------------------------------------------------------
        public bool fill_disk1(string path, string nom_in, string nom_out,
                               double xc, double yc, double r,
                               ref FITS_2D header, TextBox txtOut)
        {
            // Sets the inside of a circle of radius r around the 1-based centre (xc, yc) to zero
            // and keeps the outside, with a soft transition. A 0/10000 mask is built, blurred by
            // gauss_filter, then used as a per-pixel gain on a saved copy of the original pixels.
            // The result goes to nom_out; a failed load or write returns false.
            try
            {
                FileIO fits = new FileIO();
                Processing proc = new Processing();

                // Lecteur d'une image FITS
                IMAGE image;

                // Init image
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0;
                image.sh = Global.PIXEL_SATURE;
                image.sb = 0;

                // Fichier d'entrée
                string fic = path + nom_in + Global.FITS;
  
                // Lecture d'un fichier FITS normalisé dans le buffer image
                if (fits.LoadImage(fic, ref image, ref header) == false)
                {
                    // A failed load returns false at once, before any file is written.
                    return false;
                }

                // Dimensions
                int imax = image.imax;
                int jmax = image.jmax;
                int pos = 0;
                
                // Shifts the centre from 1-based to the 0-based indices used by the loops: with xc
                // = 100, column i = 99 gets x = 0.
                xc--;
                yc--;
 
                // Allocation dynamique d'un buffer 2D
                int[] pic2 = new int[imax * jmax];
                // The mask below overwrites image.pic, so the original pixels must be kept in pic2
                // for the final multiplication.
                image.pic.CopyTo(pic2, 0);

                // Pixels are visited row by row, so pos equals j * imax + i, which is the layout
                // used for image.pic throughout this class.
                for (int j = 0; j < jmax; j++)
                {
                    for (int i = 0; i <= imax - 1; i++)
                    {
                        double x = i - xc;
                        double y = j - yc;
                        double radius = Math.Sqrt(x * x + y * y);

                        // Pixels strictly closer than r become 0 and all others become 10000. With
                        // r = 50, a pixel at distance 49.9 is masked and one at 50.0 is kept.
                        if (radius < r)
                        {
                            image.pic[pos] = 0;
                        }
                        else
                        {
                            image.pic[pos] = 10000;
                        }
                        pos++;
                    }
                }

                // Lissage
                proc.gauss_filter(ref image, 1.0);

                // pos must restart at 0 for the second pass. Each original pixel is then scaled by
                // blurred mask / 10000: a pixel of 500 where the blurred mask reads 5000 becomes
                // 250, deep inside the disk it becomes 0, and far outside it stays 500. The cast
                // truncates toward zero.
                pos = 0;
                for (int j = 0; j < jmax; j++)
                {
                    for (int i = 0; i < imax; i++)
                    {
                        pic2[pos] = (int)((double)pic2[pos] * (double)image.pic[pos] / 10000.0);
                        pos++;
                    }
                }

                // Sauvegarde
                pic2.CopyTo(image.pic, 0);
                // Fichier de sortie
                fic = path + nom_out + Global.FITS;
                // Only the pixel values differ from the loaded frame; the header read at load time
                // is passed back unchanged to the writer.
                if (fits.writeFits32(fic, image, header)==false)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
            }
            return true;
        }


        //------------------------------------------------------------------
        // Remplissage du disque solaire par l'extérieur
        //------------------------------------------------------------------
        public bool fill_disk2(string path, string nom_in, string nom_out,
                               double xc, double yc, double r,
                               ref FITS_2D header, TextBox txtOut)
        {
            // Mirror image of fill_disk1: keeps the disk and zeroes everything at or beyond radius
            // r around the 1-based centre (xc, yc). It again goes through a blurred 0/10000 mask,
            // so the limb edge is softened rather than cut.
            try
            {
                FileIO fits = new FileIO();
                Processing proc = new Processing();

                // Lecteur d'une image FITS
                IMAGE image;

                // Init image
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0;
                image.sh = Global.PIXEL_SATURE;
                image.sb = 0;

                // Fichier d'entrée
                string fic = path + nom_in + Global.FITS;

                // Lecture d'un fichier FITS normalisé dans le buffer image
                if (fits.LoadImage(fic, ref image, ref header) == false)
                {
                    return false;
                }

                // Dimensions
                int imax = image.imax;
                int jmax = image.jmax;
                int pos = 0;

                // Same 1-based to 0-based shift as in fill_disk1.
                xc--;
                yc--;

                // Allocation dynamique d'un buffer 2D
                int[] pic2 = new int[imax * jmax];
                image.pic.CopyTo(pic2, 0);

                for (int j = 0; j < jmax; j++)
                {
                    for (int i = 0; i <= imax - 1; i++)
                    {
                        double x = i - xc;
                        double y = j - yc;
                        double radius = Math.Sqrt(x * x + y * y);

                        // This test is the exact complement of the one in fill_disk1: a distance
                        // >= r gives 0, so a pixel at exactly r is zeroed here and kept there.
                        if (radius >= r)
                        {
                            image.pic[pos] = 0;
                        }
                        else
                        {
                            image.pic[pos] = 10000;
                        }
                        pos++;
                    }
                }

                // Lissage
                proc.gauss_filter(ref image, 1.0);

                pos = 0;
                for (int j = 0; j < jmax; j++)
                {
                    for (int i = 0; i < imax; i++)
                    {
                        // Scales the saved original by blurred mask / 10000. Far inside the disk
                        // the mask is 10000, so a pixel of 800 stays 800, while a mask value of
                        // 2500 near the edge turns it into 200.
                        pic2[pos] = (int)((double)pic2[pos] * (double)image.pic[pos] / 10000.0);
                        pos++;   
                    }
                }

                // Sauvegarde
                pic2.CopyTo(image.pic, 0);
                // Fichier de sortie
                fic = path + nom_out + Global.FITS;
                if (fits.writeFits32(fic, image, header)==false)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
            }
            return true;
        }

        //------------------------------------------------------------------
        // Calcul du centre des limbes
        //------------------------------------------------------------------
        public bool appel_center(string path, string nom_in,
                                int level,
                                ref FITS_2D header, TextBox txtOut)
        {
            // Fits a circle to the threshold crossings of the whole image and only reports it; no
            // file is written. When arc_center fails, the only feedback is the message box that
            // arc_center itself raises.
            try
            {
                FileIO fits = new FileIO();
                Processing proc = new Processing();

                // Lecteur d'une image FITS
                IMAGE image;

                // Init image
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0;
                image.sh = Global.PIXEL_SATURE;
                image.sb = 0;

                // Fichier d'entrée
                string fic = path + nom_in + Global.FITS;

                // Lecture d'un fichier FITS normalisé dans le buffer image
                if (fits.LoadImage(fic, ref image, ref header) == false)
                {
                    return false;
                }

                // Dimensions 
                int x1 = 1;
                int y1 = 1;
                // The window spans the full image in the 1-based convention that arc_center
                // expects, from (1, 1) to (imax, jmax).
                int x2 = image.imax;
                int y2 = image.jmax;

                double xc = 0, yc = 0, rayon = 0;

                // Fabrique l'image masque
                if (arc_center(image, x1, y1, x2, y2, level, ref xc, ref yc, ref rayon) == true)
                {
                    // The ".00" custom format prints two decimals with no forced leading digit, so
                    // 0.5 appears as ".50" and 512.346 as "512.35".
                    string ch = "XC = " + xc.ToString(".00") + " - YC = " + yc.ToString(".00") +
                        " - R = " + rayon.ToString(".00");
                    txtOut.Text = txtOut.Text + ch + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    // Appending to Text and scrolling to the end keeps the newest line visible;
                    // DoEvents lets the form repaint while the UI thread is busy with this work.
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
            }
            return true;
        }

        //------------------------------------------------------------------
        // Calcul du centre des limbes avecc maillage
        //------------------------------------------------------------------
        public bool appel_center2(string path, string nom_in, string nom_out,
                                int level,
                                ref FITS_2D header, TextBox txtOut)
        {
            // Performs the same fit as appel_center, but also draws the fitted circle into the
            // image with the value 262140 and saves the marked image as nom_out, which gives a
            // visual check of the limb fit.
            try
            {
                FileIO fits = new FileIO();
                Processing proc = new Processing();

                // Lecteur d'une image FITS
                IMAGE image;

                // Init image
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0;
                image.sh = Global.PIXEL_SATURE;
                image.sb = 0;

                // Fichier d'entrée
                string fic = path + nom_in + Global.FITS;

                // Lecture d'un fichier FITS normalisé dans le buffer image
                if (fits.LoadImage(fic, ref image, ref header) == false)
                {
                    return false;
                }

                // Dimensions 
                int x1 = 1;
                int y1 = 1;
                int x2 = image.imax;
                int y2 = image.jmax;

                double xc = 0, yc = 0, rayon = 0;

                // Fabrique l'image masque
                if (arc_center(image, x1, y1, x2, y2, level, ref xc, ref yc, ref rayon) == true)
                {
                    string ch = "XC = " + xc.ToString(".00") + " - YC = " + yc.ToString(".00") +
                        " - R = " + rayon.ToString(".00");
                    txtOut.Text = txtOut.Text + ch + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }

                // Steps in 0.5 degree increments from 0 to 360.5, giving 722 points; 0.0174532
                // scales degrees to radians. Sine goes to X and cosine to Y, so angle 0 lands at
                // (xc, yc + rayon). If arc_center failed, centre and radius stay 0, every point
                // rounds to index -1, and nothing is drawn.
                for (double angle = 0.0; angle < 360.6; angle += 0.5)
                {
                    double X = rayon * Math.Sin(0.0174532 * angle) + xc;
                    double Y = rayon * Math.Cos(0.0174532 * angle) + yc;
                    // Rounds the 1-based fitted coordinate to the nearest pixel and converts it to
                    // a 0-based index: X = 100.6 gives (int)101.1 - 1 = 100.
                    int XI = (int)(X + 0.5) - 1;
                    int YI = (int)(Y + 0.5) - 1;

                    // Parts of the circle that fall outside the frame are skipped rather than
                    // clipped to the border.
                    if (XI >= 0 && XI < image.imax &&
                        YI >= 0 && YI < image.jmax)
                    {
                        int ind_pixel = XI + image.imax * YI;
                        image.pic[ind_pixel] = 262140;   
                    }
                }

                // Fichier de sortie
                fic = path + nom_out + Global.FITS;

                // Ecriture d'un fichier FITS normalisé 32 bits
                if (fits.writeFits32(fic, image, header) == false)
                {
                    return false;
                }

                
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
            }
            return true;
        }

        //------------------------------------------------------------------
        // Calcul du centre des limbes par histogramme
        //------------------------------------------------------------------
        public bool appel_center3(string path, string nom_in, string nom_out,
                                ref FITS_2D header, TextBox txtOut)
        {
            // Works like appel_center2, but derives the threshold from the image itself. A sample
            // square at the image centre gives a median, and the level is that median divided by
            // 2.6. The window is also pulled in by 20 pixels on each side before fitting.
            try
            {
                FileIO fits = new FileIO();
                Processing proc = new Processing();

                // Lecteur d'une image FITS
                IMAGE image;

                // Init image
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0;
                image.sh = Global.PIXEL_SATURE;
                image.sb = 0;

                // Fichier d'entrée
                string fic = path + nom_in + Global.FITS;

                // Lecture d'un fichier FITS normalisé dans le buffer image
                if (fits.LoadImage(fic, ref image, ref header) == false)
                {
                    return false;
                }

                // The sample square runs from -12 to +11 around (imax/2, jmax/2) with integer
                // halving, so a 1025 x 1025 image is sampled over indices 500 to 523 on each axis.
                int px1 = image.imax/2;
                int py1 = image.jmax/2;
                int ww = 12;
                int nn = 0;
                // Counts the samples rather than computing the count; with ww = 12 both loops run
                // 24 times, so nn is 576.
                for (int j = -ww; j < ww; j++)
                {
                    for (int i = -ww; i < ww; i++)
                    {
                        nn++;
                    }
                }
                int[] data = new int[nn];
                int pos = 0;
                for (int j = -ww; j < ww; j++)
                {
                    for (int i = -ww; i < ww; i++)
                    {
                        int i1 = px1 + i;
                        int j1 = py1 + j;
                        // The image must extend at least 12 pixels before and 11 pixels after its
                        // centre on both axes. Otherwise the index leaves image.pic and the catch
                        // block reports the exception.
                        int ind_pixel = j1 * image.imax + i1;
                        data[pos] = image.pic[ind_pixel];
                        pos++;
                    }
                }

                // Fabrique l'image masque
                int level = (int)(proc.hmedian(ref data)/2.6);

                // Dimensions 
                int x1 = 1;
                int y1 = 1;
                int x2 = image.imax;
                int y2 = image.jmax;

                // Shrinks the 1-based window by 20 on every side, so 1..1024 becomes 21..1004 and
                // arc_center ignores the frame borders. The level used here comes from the centre
                // median: a median of 26000 gives a level near 10000.
                x1 = x1 + 20;
                x2 = x2 - 20;
                y1 = y1 + 20;
                y2 = y2 - 20;

                double xc = 0, yc = 0, rayon = 0;
                // If arc_center returns false, the centre and radius stay 0 and the drawing loop
                // below marks no pixel.
                if (arc_center(image, x1, y1, x2, y2, level, ref xc, ref yc, ref rayon) == true)
                {
                    string ch = "XC = " + xc.ToString(".00") + " - YC = " + yc.ToString(".00") +
                        " - R = " + rayon.ToString(".00");
                    txtOut.Text = txtOut.Text + ch + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }

                // This drawing loop is identical to the one in appel_center2: 722 points at 0.5
                // degree steps, rounded to 0-based indices and skipped outside the frame.
                for (double angle = 0.0; angle < 360.6; angle += 0.5)
                {
                    double X = rayon * Math.Sin(0.0174532 * angle) + xc;
                    double Y = rayon * Math.Cos(0.0174532 * angle) + yc;
                    int XI = (int)(X + 0.5) - 1;
                    int YI = (int)(Y + 0.5) - 1;

                    if (XI >= 0 && XI < image.imax &&
                        YI >= 0 && YI < image.jmax)
                    {
                        int ind_pixel = XI + image.imax * YI;
                        image.pic[ind_pixel] = 262140;
                    }
                }

                // Fichier de sortie
                fic = path + nom_out + Global.FITS;

                // Ecriture d'un fichier FITS normalisé 32 bits
                if (fits.writeFits32(fic, image, header) == false)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
            }
            return true;
        }


        //------------------------------------------------------------------
        // Calcul du polynome pour CCDPSF
        //------------------------------------------------------------------
        public bool poly_line(string path, string nom_in,
                                  int x1,int y1,int x2,int y2,
                                  ref double A0,ref double A1,ref double A2,
                                  bool flag_interpol,
                                  ref FITS_2D header, TextBox txtOut)
        {
            // Fits a parabola, column = A0 + A1*row + A2*row^2, through the smallest non-zero
            // pixel of each row in a window. It then shifts every row horizontally so the curve
            // lines up with the column it has on the middle row. Two diagnostic images are saved:
            // the straightened frame as check2 and the bare fitted curve as check. The
            // coefficients are returned through A0, A1 and A2 and printed together with the fit
            // RMS.
            try
            {
                // This flag is always true here, so the row correction below runs on every call.
                bool flag_fix = true;
                
                FileIO fits = new FileIO();
                Processing proc = new Processing();

                txtOut.Text = txtOut.Text + "Start..." + System.Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Lecteur d'une image FITS
                IMAGE image;

                // Init image
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0;
                image.sh = Global.PIXEL_SATURE;
                image.sb = 0;

                // Fichier d'entrée
                string fic = path + nom_in + Global.FITS;

                // Lecture d'un fichier FITS normalisé dans le buffer image
                if (fits.LoadImage(fic, ref image, ref header) == false)
                {
                    return false;
                }

                
                // Borne la region d'intêret
                if (x1 > x2) { int tp = x1; x1 = x2; x2 = tp; }
                if (y1 > y2) { int tp = y1; y1 = y2; y2 = tp; }
                // After the corners are put in order, each is clamped into the 1-based image
                // range. A window given as (900, 10)-(-5, 2000) on a 1024 x 1024 frame becomes (1,
                // 10)-(900, 1024).
                if (x1 < 1) x1 = 1;
                if (x2 > image.imax) x2 = image.imax;
                if (y1 < 1) y1 = 1;
                if (y2 > image.jmax) y2 = image.jmax;


                // Fenetre de profils 
                int imax = image.imax;
                int jmax = image.jmax;
                int wx = x2 - x1 + 1;
                int wy = y2 - y1 + 1;

                // Controles
                if (wx > imax || wy > jmax || x2 > imax || y2 > jmax || x1 < 1 || y1 < 1)
                {
                    // The bounds test is repeated after clamping and shows a French or English
                    // message depending on Global.LANGUE; on failure nothing is written.
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Fenêtre incorrecte.", Global.APPLICATION,
                                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        MessageBox.Show("Incorrect window.", Global.APPLICATION,
                                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    
                    return false;
                }


                // Allocation des buffers pour calculer le rectangle
                double[] x = new double[wy];
                // One slot per window row: the loop below runs from y1-1 to y2-1, exactly wy = y2
                // - y1 + 1 times, so k ends equal to wy.
                double[] y = new double[wy];
                double[] weigth = new double[wy];
                int k = 0;

                // Calcul des centres intensite-ponderes sur chaque ligne du rectangle
                for (int j = y1 - 1; j < y2; j++)
                {
                    // For each row, the column holding the smallest non-zero value is kept, and
                    // zero pixels are treated as empty. A row with no qualifying pixel leaves
                    // ind_pos at 0, so that row contributes a point at column 0.
                    int index_j = j * imax;
                    // Starting value for the minimum; only pixels strictly below 565000 can be
                    // chosen.
                    int tmp_xm = 565000;
                    int ind_pos = 0;

                    // Analyse des pixels de la ligne
                    for (int i = x1 - 1; i < x2; i++)
                    {
                        int pix = image.pic[index_j + i];
                        // The strict comparison keeps the leftmost column when several pixels
                        // share the minimum.
                        if (pix != 0 && pix < tmp_xm)
                        {
                            tmp_xm = pix;
                            ind_pos = i;
                        }
                    }
                    
                    // These coordinates are 0-based, unlike the 1-based points in arc_center, and
                    // every point gets weight 1.
                    x[k] = ind_pos;
                    y[k] = j;
                    weigth[k] = 1;
                    k++;
                }

                // Computes polynome
                int nbData = k;
                // coef is zeroed before the fit, and only its first three entries are read
                // afterwards.
                int degre = 2;
                MathLib mL = new MathLib();
                double[] coef = new double[5];
                double rms = 0;

                // Ajustement
                coef[4] = coef[3] = coef[2] = coef[1] = coef[0] = 0.0;
                // Row numbers y are passed before the columns x, which matches how the
                // coefficients are evaluated below: column = coef[0] + coef[1]*row +
                // coef[2]*row^2.
                mL.fitPoly(nbData, degre, y, x, weigth, coef, ref rms);

                // Calcule la position du milieu
                double ymid = jmax / 2;
                // jmax / 2 is integer division before conversion, so a frame of 1001 rows uses row
                // 500. xp_mid is the fitted column on that row and becomes the target for every
                // other row.
                double xp_mid = coef[0] + ymid * coef[1] + ymid * ymid * coef[2];

                // Applique les corrections lateralement
                if (flag_fix == true)
                {
                    // Each row is shifted by xp_mid - XP: if the curve sits at column 310.4 on a
                    // row and at 300.0 on the middle row, that row moves by -10.4. Rows whose
                    // fitted column lies outside 0..imax-1 are left untouched.
                    for (int j = 0; j < jmax; j++)
                    {
                        double Y = j;
                        // Calcule la position en cet point
                        double XP = coef[0] + Y * coef[1] + Y * Y * coef[2];
                        if (XP < 0.0 || XP > imax - 1) continue;

                        // Applique la corrections
                        double decalage = xp_mid - XP;
                        // flag_interpol is passed through unchanged, so the caller chooses the
                        // shift mode of translate_line22.
                        proc.translate_line22(ref image, j, decalage, flag_interpol);
                    }
                }

                // Fichier de sortie
                fic = path + "check2" + Global.FITS;

                // The corrected frame is saved under the fixed name check2 in the input folder. A
                // write failure stops the method before the curve image and the coefficients are
                // produced.
                if (fits.writeFits32(fic, image, header) == false)
                {
                    return false;
                }

                // Buffer image
                int[] pic = new int[image.imax * image.jmax];

                // Calcule une parabole theorique
                for (int j = 0; j < jmax; j++)
                {
                    // pic starts as all zeros, so the saved check image holds only the fitted
                    // curve: each row has the pixel at its rounded fitted column set to 262540.
                    int jp = j * imax;
                    for (int i = 0; i < imax; i++)
                    {
                        double Y = j;
                        // Calcule la position en cet point
                        double XP = coef[0] + Y * coef[1] + Y * Y * coef[2];
                        if (XP < 0.0 || XP > imax - 1) continue;
                        // XP has already been limited to 0..imax-1, so rounding cannot leave the
                        // row; XP = 1023.0 on a 1024-wide frame rounds to 1023.
                        int ind_pixel = (int)(XP + 0.5);
                        pic[jp + ind_pixel] = 262540;
                    }
                }
                
                // Remplit le tampon d'affichage
                pic.CopyTo(image.pic, 0);
                
                // pic has replaced the straightened pixels in image, so check holds the curve
                // alone, written with the same header and dimensions.
                fic = path + "check" + Global.FITS;
                if (fits.writeFits32(fic, image, header) == false)
                {
                    return false;
                }
                
                // The coefficients are copied out only after both diagnostic files are written; an
                // earlier failure leaves A0, A1 and A2 as the caller passed them.
                A0 = coef[0];
                A1 = coef[1];
                A2 = coef[2];

                // Resultats
                string ch1 = "A0 = " + coef[0].ToString("0.0") + System.Environment.NewLine;
                // The linear and quadratic terms are printed in scientific notation, so 0.000123
                // appears as "1.230E-04", while A0 keeps one decimal.
                ch1 = ch1 + "A1 = " + coef[1].ToString("0.000E00") + System.Environment.NewLine;
                ch1 = ch1 + "A2 = " + coef[2].ToString("0.000E00") + System.Environment.NewLine;
                ch1 = ch1 + "RMS = " + rms.ToString("0.000") + System.Environment.NewLine;

                // Affiche les resultats
                txtOut.Text = txtOut.Text + ch1;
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

        //------------------------------------------------------------------
        // Calcul du translation continue
        //------------------------------------------------------------------
        public bool cregister(string path, string nom_in, string nom_out,
                                  int level, bool interpolateur,int nombre,
                                  ref FITS_2D header, TextBox txtOut)
        {
            // Aligns a numbered sequence nom_in1, nom_in2, ... up to nom_in<nombre> on the limb
            // centre of the first frame. Each later frame is shifted by the difference between the
            // first frame's fitted centre and its own, then written as nom_out with the same
            // number.
            try
            {
                FileIO fits = new FileIO();
                Processing proc = new Processing();

                // Lecteur d'une image FITS
                IMAGE image;

                // Init image
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0;
                image.sh = Global.PIXEL_SATURE;
                image.sb = 0;
                // Only the header of frame 1 is read here; its dimensions fix the fitting window
                // for the whole sequence.
                string fic = path + nom_in + "1" + Global.FITS;

                // Lecture d'un fichier FITS normalisé dans le buffer image
                if (fits.readFitsHeader(fic, ref image) == false)
                {
                    return false;
                }
                
                // Zone de calcul
                int x1 = 1;
                int y1 = 1;
                // Full-frame 1-based window, as in appel_center. Frames larger than frame 1 are
                // fitted on their low-index part only, and smaller ones make arc_center reject the
                // window.
                int x2 = image.imax;
                int y2 = image.jmax;

                // Reference centre, set by frame 1 and read by every later frame.
                double xc0 = 0;
                double yc0 = 0;
                
                // boucle principale
                for (int n = 1; n <= nombre; n++)
                {
                    // n.ToString() gives the plain decimal number, so file names run nom_in1 ...
                    // nom_in10 with no zero padding.
                    string num = n.ToString();

                    // fichier d'entrée
                    fic = path + nom_in + num + Global.FITS;

                    // Lecture d'un fichier FITS normalisé dans le buffer image
                    if (fits.LoadImage(fic, ref image, ref header) == false)
                    {
                        return false;
                    }


                    // Frame 1 is only measured and then written unchanged; later frames are
                    // measured and translated.
                    if (n != 1)
                    {
                        double xc1 = 0, yc1 = 0, r1 = 0;
                        // Calcul le centre des limbes
                        if (arc_center(image, x1, y1, x2, y2, level, ref xc1, ref yc1, ref r1) == false)
                            break;

                        // The offset passed to translate_interpol is the reference centre minus
                        // the current centre: xc0 = 512.3 and xc1 = 515.1 give dx = -2.8.
                        double dx = xc0 - xc1;
                        double dy = yc0 - yc1;

                        // Applique la translation
                        proc.translate_interpol(dx, dy, interpolateur, ref image);
                    }
                    else
                    {
                        // A failed fit on any frame leaves the loop, so the remaining frames are
                        // not processed; the outputs already written stay on disk.
                        double r0 = 0;
                        if (arc_center(image, x1, y1, x2, y2, level, ref xc0, ref yc0, ref r0) == false)
                            break;
                    }

                    // fichier de sortie
                    string fic2 = path + nom_out + num + Global.FITS;

                    // Affiche les resultats
                    string ch = fic + " ---> " + fic2;
                    // The log line is shown before the write, so a frame whose write fails still
                    // appears in the log.
                    txtOut.Text = txtOut.Text + ch + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // Ecrit l'image de sortie
                    if (fits.writeFits32(fic2, image, header) == false)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
            }
            return true;
        }

        // Calcul du limbe
        private bool arc_center(IMAGE buffer,
                                int x1, int y1, int x2, int y2,
                                int level,
                                ref double xc, ref double yc, ref double radius)
        {
            // Collects every point where a row of the window crosses level, either from below to
            // at-or-above or back again, and fits a circle to these points. The results are the
            // centre (xc, yc) in 1-based pixel coordinates and the radius. The method returns
            // false, after a message box, for a bad window, too many points, fewer than three
            // points, or a singular system.
            int inimb = 0;
            int lim, nlim;
            // Fixed capacity of both point buffers.
            int MAX_DATA_SIZE = 28192;
            int MAXX = buffer.imax;
            int MAXY = buffer.jmax;

            // Buffers
            int[] tab_y = new int[MAX_DATA_SIZE];
            int[] tab_x = new int[MAX_DATA_SIZE];
            int cpt = 0;

            // Borne la region d'intêret
            if (x1 > x2) { int tp = x1; x1 = x2; x2 = tp; }
            if (y1 > y2) { int tp = y1; y1 = y2; y2 = tp; }
            
            // Fenetre de profils 
            int wx = x2 - x1 + 1;
            // The window is 1-based and inclusive; after its corners are ordered it must lie
            // within 1..imax by 1..jmax, so x1 = 0 is refused.
            int wy = y2 - y1 + 1;

            // Controles
            if (wx > MAXX || wy > MAXY || x2 > MAXX || y2 > MAXY || x1 < 1 || y1 < 1)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Fenêtre incorrecte.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    MessageBox.Show("Incorrect window.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }

            // Extraction des contours 
            for (int j = y1 - 1; j < y2; j++)
            {
                // j and i are 0-based here, so window row y1 is scanned as index y1 - 1; j2 is the
                // offset where that row starts in the buffer.
                int j2 = j * MAXX;
                for (int i = x1 - 1; i < x2; i++)
                {
                    int pix = buffer.pic[j2 + i];
                    // The first pixel of each row only sets the starting state inimb: 1 at or
                    // above level, 0 below. No crossing can be recorded at the window's left edge,
                    // and the state does not carry over from the previous row.
                    if (i == x1 - 1)
                    {
                        if (pix >= level) inimb = 1;
                        else inimb = 0;
                        continue;
                    }
                    if (pix >= level) lim = 1;
                    else lim = 0;
                    
                    // A crossing is recorded at the pixel where the state changes. A row reading
                    // 50, 80, 120, 130, 90 with level 100 gives points at the 120 and at the 90,
                    // so a disk crossing a row yields one point on each limb.
                    if (lim != inimb)
                    {
                        // Too many crossings abort the whole fit with a message.
                        if (cpt > MAX_DATA_SIZE)
                        {
                            if (Global.LANGUE == "FR")
                            {
                                MessageBox.Show("Fenêtre trop grande.", Global.APPLICATION,
                                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            else
                            {
                                MessageBox.Show("Window too big.", Global.APPLICATION,
                                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            return false;
                        }
                        // Points are stored in 1-based coordinates, the same convention as the
                        // window corners.
                        tab_x[cpt] = i + 1;
                        tab_y[cpt] = j + 1;
                        cpt++;
                        inimb = lim;
                    }
                }
            }
            nlim = cpt;
            
            // At least three points are needed to define a circle.
            if (nlim < 3)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Fenêtre trop petite.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    MessageBox.Show("Window too small.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }

            // Calcul du limbe
            double S1 = 0, S2 = 0, S3 = 0, S4 = 0, S5 = 0, S6 = 0, S7 = 0, S8 = 0, S9 = 0;

            // Preparation des calculs
            for (int l = 0; l < nlim; l++)
            {
                double tmp1 = tab_x[l];
                double tmp2 = tab_y[l];

                // Power sums of the points: S1 = sum x, S2 = sum y, S3 = sum x^2, S4 = sum y^2, S5
                // = sum xy, S6 = sum xy^2, S7 = sum x^2y, S8 = sum x^3, S9 = sum y^3. The linear
                // system below needs nothing else, so the points are not read again.
                S1 = S1 + tmp1;
                S2 = S2 + tmp2;
                S3 = S3 + tmp1 * tmp1;
                S4 = S4 + tmp2 * tmp2;
                S5 = S5 + tmp1 * tmp2;
                S6 = S6 + tmp1 * tmp2 * tmp2;
                S7 = S7 + tmp1 * tmp1 * tmp2;
                S8 = S8 + tmp1 * tmp1 * tmp1;
                S9 = S9 + tmp2 * tmp2 * tmp2;
            }

            double c3, c4, cc;
            // The circle fit's normal equations are written as a 2x2 system a * (xc, yc) = b and
            // solved by Cramer's rule. For the four points (2,1), (0,1), (1,2), (1,0): a11 = a22 =
            // -16, a12 = 0 and b1 = b2 = -16, so both determinants are 256 and the raw centre is
            // (1, 1).
            double a11 = a11 = 2 * (S1 * S1 - nlim * S3);
            double a12 = 2 * (S1 * S2 - nlim * S5);
            double a21 = a12;
            
            double a22 = 2 * (S2 * S2 - nlim * S4);
            double b1 = S3 * S1 - nlim * S8 + S1 * S4 - nlim * S6;
            double b2 = S3 * S2 - nlim * S9 + S2 * S4 - nlim * S7;
            double dd = b1 * a22 - b2 * a12;
            double d = a11 * a22 - a21 * a12;

            // d is zero when the points are degenerate, for example when every crossing lies on a
            // single row, because a12 and a22 then both vanish.
            if (d == 0.0)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Erreur interne.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    MessageBox.Show("Internal error.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }

            // Only the x centre is shifted by -0.5 after solving; in the four-point example xc
            // becomes 0.5 while yc stays 1.
            cc = dd / d - 0.5;

            dd = a11 * b2 - a21 * b1;
            c3 = dd / d;
            // The radius is the root-mean-square distance of the points from (cc, c3), using the
            // already shifted x centre; the four-point example gives sqrt(5/4), about 1.118.
            c4 = Math.Sqrt((S3 - 2 * S1 * cc + nlim * cc * cc +
                 S4 - 2 * S2 * c3 + nlim * c3 * c3) / nlim);

            // Results reach the ref parameters only on success; on any false return they keep the
            // caller's values.
            xc = cc;
            yc = c3;
            radius = c4;

            return true;
        }

        // Calcul du limbe
        private bool arc_center_line(string path,
                                     ref FITS_2D header, IMAGE buffer,
                                     int x1, int y1, int x2, int y2,
                                     ref double xc, ref double yc, ref double radius, ref double residu)
        {
            // Variant of the fit for a dark curve rather than a threshold edge. It takes one point
            // per row at the smallest non-zero pixel, fits a circle, and returns the sum of
            // squared radial residuals in residu. Before fitting, it also replaces buffer.pic with
            // a marker image of the chosen pixels, passes buffer to proc.Mirrorx, and saves the
            // result as check2 in path.
            Processing proc = new Processing();
            FileIO fits = new FileIO();

            int nlim;
            int MAX_DATA_SIZE = 28192;
            int MAXX = buffer.imax;
            int MAXY = buffer.jmax;

            // Buffers
            int[] tab_y = new int[MAX_DATA_SIZE];
            int[] tab_x = new int[MAX_DATA_SIZE];
            int cpt = 0;

            // Borne la region d'intêret
            if (x1 > x2) { int tp = x1; x1 = x2; x2 = tp; }
            if (y1 > y2) { int tp = y1; y1 = y2; y2 = tp; }

            // Fenetre de profils 
            int wx = x2 - x1 + 1;
            int wy = y2 - y1 + 1;


            // Zero-filled marker image with one entry per pixel of the whole frame.
            int[] tmpBF = new int[buffer.imax * buffer.jmax];

            // Controles
            if (wx > MAXX || wy > MAXY || x2 > MAXX || y2 > MAXY || x1 < 1 || y1 < 1)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Fenêtre incorrecte.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    MessageBox.Show("Incorrect window.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }

            // Same per-row minimum search as in poly_line: zero pixels are ignored, only values
            // below 565000 count, ties keep the leftmost column, and a row with no qualifying
            // pixel leaves column 0.
            for (int j = y1 - 1; j < y2; j++)
            {
                int j2 = j * MAXX;

                // Valeur minimale par ligne
                int tmp_xm = 565000;
                int ind_pos = 0;

                // Analyse des pixels de la ligne
                for(int i=x1-1;i<x2;i++)
                {
                    int pix = buffer.pic[j2 + i];
                    if (pix != 0 && pix < tmp_xm)
                    {
                        tmp_xm = pix;
                        ind_pos = i;
                    }
                }

                // positions pour ajustement
                tab_x[cpt] = ind_pos + 1 + x1;
                // The stored point adds x1 and y1 on top of the 1-based conversion, so a pixel at
                // 0-based column 40 in a window starting at x1 = 10 is stored as 51; the other
                // overload stores 41.
                tab_y[cpt] = j + 1 + y1;
                cpt++;

                // Position dans l'image de contrôle
                int ind_pixel = j * buffer.imax + ind_pos;
                // The marker goes at the 0-based pixel itself, without the offsets used for the
                // fit.
                tmpBF[ind_pixel] = 262140;
            }

            // pic is an array, so this copy overwrites the caller's pixel data through the shared
            // reference even though the IMAGE struct is passed by value.
            tmpBF.CopyTo(buffer.pic, 0);

            // Info
            proc.Mirrorx(buffer);

            // fichier de sortie
            string fic = path + "check2" + Global.FITS;
            // The check file is written before the point count is tested, so it exists even when
            // the fit is then refused.
            if (fits.writeFits32(fic, buffer, header) == false)
            {
                return false;
            }
            
            // One point is stored per window row, so nlim equals the window height, and the
            // three-point test fails only for windows shorter than three rows.
            nlim = cpt;

            if (nlim < 3)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Fenêtre trop petite.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    MessageBox.Show("Window too small.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }

            // Calcul du limbe
            double S1 = 0, S2 = 0, S3 = 0, S4 = 0, S5 = 0, S6 = 0, S7 = 0, S8 = 0, S9 = 0;

            // Preparation des calculs
            for (int l = 0; l < nlim; l++)
            {
                double tmp1 = tab_x[l];
                double tmp2 = tab_y[l];

                S1 = S1 + tmp1;
                S2 = S2 + tmp2;
                S3 = S3 + tmp1 * tmp1;
                S4 = S4 + tmp2 * tmp2;
                S5 = S5 + tmp1 * tmp2;
                S6 = S6 + tmp1 * tmp2 * tmp2;
                S7 = S7 + tmp1 * tmp1 * tmp2;
                S8 = S8 + tmp1 * tmp1 * tmp1;
                S9 = S9 + tmp2 * tmp2 * tmp2;
            }

            double c3, c4, cc;
            double a11 = a11 = 2 * (S1 * S1 - nlim * S3);
            double a12 = 2 * (S1 * S2 - nlim * S5);
            double a21 = a12;

            double a22 = 2 * (S2 * S2 - nlim * S4);
            double b1 = S3 * S1 - nlim * S8 + S1 * S4 - nlim * S6;
            double b2 = S3 * S2 - nlim * S9 + S2 * S4 - nlim * S7;
            double dd = b1 * a22 - b2 * a12;
            double d = a11 * a22 - a21 * a12;

            if (d == 0.0)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Erreur interne.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    MessageBox.Show("Internal error.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }

            // Same solution and same -0.5 x shift as in arc_center.
            cc = dd / d - 0.5;

            dd = a11 * b2 - a21 * b1;
            c3 = dd / d;
            c4 = Math.Sqrt((S3 - 2 * S1 * cc + nlim * cc * cc +
                 S4 - 2 * S2 * c3 + nlim * c3 * c3) / nlim);

            xc = cc;
            yc = c3;
            radius = c4;


            // residus
            double res = 0;
            // residu is the sum, not the mean, of the squared differences between each point's
            // distance to the centre and the radius. Points at distances 10.5 and 9.5 from a
            // centre with radius 10 give 0.25 + 0.25 = 0.5.
            for (int i = 0; i < nlim; i++)
            {
                double x = tab_x[i];
                double y = tab_y[i];
                double r1 = xc - x;
                double r2 = yc - y;

                double r0 = Math.Sqrt(r1 * r1 + r2 * r2);
                double res1 = r0 - radius;
                res += res1 * res1;
            }
            residu = res;

            return true;
        }

        // Calcul du limbe
        private bool arc_center_line(IMAGE buffer,
                                     int x1, int y1, int x2, int y2,
                                     ref double xc, ref double yc, ref double radius, ref double residu)
        {
            // Same minimum-per-row circle fit and residual as the other arc_center_line overload,
            // but without the marker image, the Mirrorx call or any file. Points use plain 1-based
            // coordinates, ind_pos + 1 and j + 1, and buffer.pic is left untouched.
            Processing proc = new Processing();
            FileIO fits = new FileIO();

            int nlim;
            int MAX_DATA_SIZE = 28192;
            int MAXX = buffer.imax;
            int MAXY = buffer.jmax;

            // Buffers
            int[] tab_y = new int[MAX_DATA_SIZE];
            int[] tab_x = new int[MAX_DATA_SIZE];
            int cpt = 0;

            // Borne la region d'intêret
            if (x1 > x2) { int tp = x1; x1 = x2; x2 = tp; }
            if (y1 > y2) { int tp = y1; y1 = y2; y2 = tp; }

            // Fenetre de profils 
            int wx = x2 - x1 + 1;
            int wy = y2 - y1 + 1;

            // Controles
            if (wx > MAXX || wy > MAXY || x2 > MAXX || y2 > MAXY || x1 < 1 || y1 < 1)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Fenêtre incorrecte.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    MessageBox.Show("Incorrect window.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }

            for (int j = y1 - 1; j < y2; j++)
            {
                int j2 = j * MAXX;

                // Valeur minimale par ligne
                int tmp_xm = 565000;
                int ind_pos = 0;

                // Analyse des pixels de la ligne
                for (int i = x1 - 1; i < x2; i++)
                {
                    int pix = buffer.pic[j2 + i];
                    if (pix != 0 && pix < tmp_xm)
                    {
                        tmp_xm = pix;
                        ind_pos = i;
                    }
                }

                // positions pour ajustement
                tab_x[cpt] = ind_pos + 1;
                // Unlike the other overload, this one does not add the window origin, so its
                // points share arc_center's coordinates.
                tab_y[cpt] = j + 1;
                cpt++;
            }

            nlim = cpt;

            if (nlim < 3)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Fenêtre trop petite.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    MessageBox.Show("Window too small.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }

            // Calcul du limbe
            double S1 = 0, S2 = 0, S3 = 0, S4 = 0, S5 = 0, S6 = 0, S7 = 0, S8 = 0, S9 = 0;

            // Preparation des calculs
            for (int l = 0; l < nlim; l++)
            {
                double tmp1 = tab_x[l];
                double tmp2 = tab_y[l];

                S1 = S1 + tmp1;
                S2 = S2 + tmp2;
                S3 = S3 + tmp1 * tmp1;
                S4 = S4 + tmp2 * tmp2;
                S5 = S5 + tmp1 * tmp2;
                S6 = S6 + tmp1 * tmp2 * tmp2;
                S7 = S7 + tmp1 * tmp1 * tmp2;
                S8 = S8 + tmp1 * tmp1 * tmp1;
                S9 = S9 + tmp2 * tmp2 * tmp2;
            }

            double C3, C4, CC;
            double A11 = A11 = 2 * (S1 * S1 - nlim * S3);
            double A12 = 2 * (S1 * S2 - nlim * S5);
            double A21 = A12;

            double A22 = 2 * (S2 * S2 - nlim * S4);
            double B1 = S3 * S1 - nlim * S8 + S1 * S4 - nlim * S6;
            double B2 = S3 * S2 - nlim * S9 + S2 * S4 - nlim * S7;
            double DD = B1 * A22 - B2 * A12;
            double D = A11 * A22 - A21 * A12;

            if (D == 0.0)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Erreur interne.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    MessageBox.Show("Internal error.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }

            CC = DD / D - 0.5;

            DD = A11 * B2 - A21 * B1;
            C3 = DD / D;
            C4 = Math.Sqrt((S3 - 2 * S1 * CC + nlim * CC * CC +
                 S4 - 2 * S2 * C3 + nlim * C3 * C3) / nlim);

            xc = CC;
            yc = C3;
            radius = C4;


            // residus
            double res = 0;
            // Same residual sum as the other overload: the squared distance errors are added, not
            // averaged, so residu grows with the window height.
            for (int i = 0; i < nlim; i++)
            {
                double x = tab_x[i];
                double y = tab_y[i];
                double r1 = xc - x;
                double r2 = yc - y;

                double r0 = Math.Sqrt(r1 * r1 + r2 * r2);
                double res1 = r0 - radius;
                res += res1 * res1;
            }
            residu = res;

            return true;
        }

        //------------------------------------------------------------------
        // Synthe_sun
        //------------------------------------------------------------------
        public bool synthe_sun(string path,
                               string entree,
                               string sortie,
                               int cx, int cy, double r,
                               double lambda, int value,
                               ref FITS_2D header)
        {
            // Overwrites the pixels of a loaded image with a synthetic disk. Inside radius r
            // around the 1-based centre (cx, cy), each pixel is value times a fifth-degree
            // polynomial in mu = cos(asin(rho / r)), whose coefficients depend on the wavelength;
            // pixels outside the disk become 0. The loaded image supplies only the size and the
            // header.
            try
            {
                // Variables de travail
                double HU;
                double WMU;
                double DI;
                double DL;
                double WM;

                // Parametres d'entree
                double UMB;
                
                double A;
                double B;
                double C;
                double D;
                double E;
                double F;
                double G;
                
                double H;
                double I;
                double J;
                double K;
                double L;
                double M;
                
                FileIO fits = new FileIO();

                // Fichiers d'entree/sortie
                string fic1 = path + entree + Global.FITS;
                // Input and output names share path; entree only provides the frame whose pixels
                // are overwritten.
                string fic2 = path + sortie + Global.FITS;

                // Lecture du fichier FITS
                IMAGE image;

                // Init image
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0;
                image.sh = 4095;
                image.sb = 0;

                // Lecture d'un fichier FITS normalisé dans le buffer image
                if (fits.LoadImage(fic1, ref image, ref header) == false)
                {
                    return false;
                }

                // Controle de la longueur d'onde
                if (lambda < 385 || lambda > 1100)
                {
                    // The wavelength, in nm, must lie within 385..1100. This check runs after the
                    // load, so a failed load returns false before the wavelength is examined.
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("La longueur d'onde spécifié est en dehors du domaine spectral " +
                                        "accepté (385 - 1100 nm).",
                                        Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        MessageBox.Show("Wavelength out of accepted range (385 - 1100 nm).",
                                        Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    
                    
                    return false;
                }

                // Dimensions de l'image
                int imax = image.imax;
                int jmax = image.jmax;

                // Two coefficient sets are used, one above 422.6 nm and one at or below it, and
                // the model switches from one to the other at that wavelength.
                if (lambda > 422.6)
                {
                    A = 0.75267;
                    B = -0.265577;
                    C = 0.93874;
                    D = 0.265577;
                    E = -0.004095;
                    F = -1.89287;
                    G = 0.012582;
                    H = 2.422340;
                    I = -0.017117;
                    J = -1.711500;
                    K = 0.011977;
                    L = 0.490620;
                    M = -0.003347;
                }
                else
                {
                    A = 0.099;
                    B = 0.010643;
                    C = 1.96884;
                    D = -0.010643;
                    E = -0.009166;
                    F = -2.80511;
                    G = 0.024873;
                    H = 3.327800;
                    I = -0.029317;
                    J = -2.178780;
                    K = 0.018273;
                    L = 0.588250;
                    M = -0.004663;
                }


                // Longueur d'onde
                lambda = lambda / 1000.0;

                // lambda is now in micrometres (nm / 1000); X1 = 1/lambda and X5 = lambda^-5 are
                // the only wavelength terms the coefficients use. At 500 nm, lambda = 0.5, X1 = 2
                // and X5 = 32.
                double X1 = Math.Pow(lambda, -1.0);
                double X5 = Math.Pow(lambda, -5.0);

                // Centre
                int cntx = cx - 1;
                // cx and cy are 1-based; subtracting 1 matches the 0-based loop indices.
                int cnty = cy - 1;

                // Balayage
                int buffer_pos = 0;
                for (int j = 0; j < jmax; j++)
                {
                    for (int i = 0; i < imax; i++)
                    {
                        double XP = i - cntx;
                        double YP = j - cnty;
                        double tetha = Math.Sqrt(XP * XP + YP * YP);

                        double bds;
                        // The test rho / r <= 1 keeps the limb itself inside the disk, and pixels
                        // at exactly r get mu = 0.
                        if (tetha / r <= 1.0)
                        {
                            // cos(asin(t)) equals sqrt(1 - t^2): it is 1 at the centre, 0 at the
                            // limb, and 0.6 at t = 0.8.
                            HU = Math.Cos(Math.Asin(tetha / r));

                            // These six coefficients depend only on the wavelength, not on the
                            // pixel.
                            WMU = A + B * X1;
                            DI = C + D * X1 + E * X5;
                            DL = F + G * X5;
                            WM = H + I * X5;

                            double WL = J + K * X5;
                            double WH = L + M * X5;
                            // At the limb mu = 0 and bds reduces to WMU = A + B*X1. At 500 nm that
                            // is 0.75267 - 0.265577*2 = 0.221516, so value = 10000 gives a limb
                            // pixel of 2215. At the centre mu = 1 and bds is the sum of all six
                            // coefficients.
                            bds = WMU + DI * Math.Pow(HU, 1.0) +
                                              DL * Math.Pow(HU, 2.0) +
                                              WM * Math.Pow(HU, 3.0) +
                                              WL * Math.Pow(HU, 4.0) +
                                              WH * Math.Pow(HU, 5.0);
                        }
                        else
                        {
                            bds = 0;
                        }

                        // value scales the normalised profile to pixel units, and the cast
                        // truncates toward zero.
                        UMB = value * bds;
                        
                        // Sauvegarde pixel en sortie
                        image.pic[buffer_pos] = (int)UMB;
                        buffer_pos++;
                    }
                }
                
                // Sauvegarde
                if (fits.writeFits32(fic2, image, header) == false)
                {
                    return false;
                }

                return true;


                
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
        }

        // FFT
        private void tfd(double[] real_in, double[] imag_in,
                         double[] real_out, double[] imag_out, int puissance)
        {
            // Two-dimensional transform of a square largeur x largeur array (largeur =
            // 2^puissance) stored row by row, built from two passes of the 1-D MathUtil.faFFT with
            // direction argument 1. Each pass divides by largeur, so the overall scale is 1 /
            // largeur^2; with puissance = 8 that is 1 / 65536. The input arrays are only read.
            MathUtil maths = new MathUtil();

            // Alloue les buffers
            int largeur = (int)Math.Pow(2.0, (double)puissance);

            // renorm is the per-pass scale factor. tab and tab2 hold one column or row at a time,
            // are reused for every one, and the results are read back from them after each faFFT
            // call.
            double renorm = (double)largeur;
            double[] tab = new double[largeur];
            double[] tab2 = new double[largeur];

            // The first pass walks column i with stride largeur, gathering element (i, j) for j =
            // 0..largeur-1, and writes the transformed column back to the same positions of the
            // output arrays.
            for (int i = 0; i < largeur; i++)
            {
                // Recopie la ligne dans le table de FFT
                int lig = i;
                for (int j = 0; j < largeur; j++)
                {
                    tab[j] = real_in[lig];
                    tab2[j] = imag_in[lig];
                    lig = lig + largeur;
                }

                // FFT sur les lignes
                maths.faFFT((int)Math.Pow(2.0, (double)puissance), tab, tab2, 1);
                
                // Retour dans la table d'arrivee
                lig = i;
                for (int j = 0; j < largeur; j++)
                {
                    real_out[lig] = tab[j] / renorm;
                    imag_out[lig] = tab2[j] / renorm;
                    lig = lig + largeur;
                }
            }

            // FFT des colonnes
            for (int i = 0; i < largeur; i++)
            {
                // The second pass reads the first pass's output along contiguous rows and
                // transforms them within real_out and imag_out, so the first pass must finish
                // before this one starts.
                int lig = i * largeur;
                for (int j = 0; j < largeur; j++)
                {
                    tab[j] = real_out[lig];
                    tab2[j] = imag_out[lig];
                    lig++;
                }

                // FFT sur les lignes (=)
                maths.faFFT((int)Math.Pow(2.0, (double)puissance), tab, tab2, 1);
                
                // Retour dans la table d'arrivee
                lig = i * largeur;
                for (int j = 0; j < largeur; j++)
                {
                    real_out[lig] = tab[j] / renorm;
                    imag_out[lig] = tab2[j] / renorm;
                    lig++;
                }
            }
        }

        // FFT inverse
        private void tfi(double[] real_in, double[] imag_in,
                         double[] real_out, double[] imag_out, int puissance)
        {
            // Runs the same two passes as tfd, with the same faFFT direction argument, except that
            // each pass multiplies by largeur instead of dividing. A tfd followed by tfi at the
            // same power therefore gets its scaling back: 1 / largeur^2 times largeur^2.
            MathUtil maths = new MathUtil();

            // Alloue les buffers
            int largeur = (int)Math.Pow(2.0, (double)puissance);

            double renorm = (double)largeur;
            double[] tab = new double[largeur];
            double[] tab2 = new double[largeur];

            for (int i = 0; i < largeur; i++)
            {
                // Recopie la ligne dans le table de FFT
                int lig = i;
                for (int j = 0; j < largeur; j++)
                {
                    tab[j] = real_in[lig];
                    tab2[j] = imag_in[lig];
                    lig = lig + largeur;
                }

                // FFT sur les lignes
                maths.faFFT((int)Math.Pow(2.0, (double)puissance), tab, tab2, 1);

                // Retour dans la table d'arrivee
                lig = i;
                for (int j = 0; j < largeur; j++)
                {
                    real_out[lig] = tab[j] * renorm;
                    imag_out[lig] = tab2[j] * renorm;
                    lig = lig + largeur;
                }
            }

            // FFT des colonnes
            for (int i = 0; i < largeur; i++)
            {
                int lig = i * largeur;
                for (int j = 0; j < largeur; j++)
                {
                    tab[j] = real_out[lig];
                    tab2[j] = imag_out[lig];
                    lig++;
                }

                // FFT sur les lignes (=)
                maths.faFFT((int)Math.Pow(2.0, (double)puissance), tab, tab2, 1);

                // Retour dans la table d'arrivee
                lig = i * largeur;
                for (int j = 0; j < largeur; j++)
                {
                    real_out[lig] = tab[j] * renorm;
                    imag_out[lig] = tab2[j] * renorm;
                    lig++;
                }
            }
        }

        // Convert r1,i1 to polar
        private void frecpol(double[] r1, double[] i1, int largeur)
        {
            // Converts each complex element in place from real and imaginary parts to modulus
            // (stored in r1) and phase (stored in i1). jmax is only a running flat index over the
            // largeur x largeur array.
            double pi = 3.14159265358979323846;

            for (int j = 0; j < largeur; j++)
            {
                int jmax = j * largeur;
                for (int i = 0; i < largeur; i++)
                {
                    double r = r1[jmax];
                    double i0 = i1[jmax];
                    double my_module = Math.Sqrt(r * r + i0 * i0);
                    double my_phase = 0.0;

                    // With a zero real part, the phase is +pi/2 or -pi/2, or 0 when the imaginary
                    // part is also 0, because Math.Sign returns 0 there.
                    if (r == 0)
                    {
                        my_phase = Math.Sign(i0) * pi / 2.0;
                    }
                    else
                    {
                        // atan returns values in -pi/2..pi/2, and (1 - Sign(r)) * pi/2 adds pi for
                        // a negative real part, so phases lie in -pi/2..3pi/2. For example, r =
                        // -1, i = 1 gives -pi/4 + pi = 3pi/4. The atan term is rounded to float
                        // precision before pi is added.
                        my_phase = (float)Math.Atan(i0 / r) + (1 - Math.Sign(r)) * pi / 2.0;
                    }

                    r1[jmax] = my_module;
                    i1[jmax] = my_phase;

                    jmax++;
                }
            }
        }

        // Convert module, phase to real,imag
        private void fpolrec(double[] r1, double[] i1, int largeur)
        {
            // Inverse of frecpol, done in place: modulus m and phase p become real = m cos(p) and
            // imaginary = m sin(p).
            for (int j = 0; j < largeur; j++)
            {
                int jmax = j * largeur;
                for (int i = 0; i < largeur; i++)
                {
                    double modulus = r1[jmax];
                    double phase = i1[jmax];

                    // calculate norm and phase
                    r1[jmax] = modulus * Math.Cos(phase);
                    i1[jmax] = modulus * Math.Sin(phase);

                    jmax++;
                }
            }
        }

        // Permutation
        private void fpermut(double[] p, double[] p2, int largeur)
        {
            // size of submatrix
            int npoints = largeur;

            // resizing
            int n = npoints / 2;

            int x, y;
            // Swaps the four quadrants diagonally so element (0, 0) moves to the centre (n, n).
            // With largeur = 4 and n = 2, output (0, 0) reads input (2, 2) and output (3, 1) reads
            // input (1, 3). p and p2 must be distinct arrays, because p is read while p2 is
            // written.
            for (int j = 0; j < npoints; j++)
            {
                for (int i = 0; i < npoints; i++)
                {
                    // shift quadrants diagonally
                    if (i + 1 > n)
                    {
                        if (j + 1 > n)
                        {
                            x = i - n;
                            y = j - n;
                        }
                        else
                        {
                            x = i - n;
                            y = j + n;

                        }
                    }
                    else
                    {
                        if (j + 1 > n)
                        {
                            x = i + n;
                            y = j - n;
                        }
                        else
                        {
                            x = i + n;
                            y = j + n;
                        }
                    }
                    p2[j * npoints + i] = p[y * npoints + x];
                }
            }
        }

        // Power
        private int power(int nfft)
        {
            // Returns the smallest p >= 1 with nfft / 2^p <= 1: 256 gives 8, 300 gives 9, and 1 or
            // 2 give 1. For a power of two it is the exponent.
            int power = 0;
            double quotient = 0;
            do
            {
                power++;
                quotient = nfft / Math.Pow(2.0, (double)power);
            }
            while (quotient > 1);

            return power;
        }

        // Inter-correlation
        private void _fcorrel(int[] buf_in1, int[] buf_in2,
                                    double[] buf_out, int nfft)
        {
            // Phase correlation of two nfft x nfft images stored row by row. Both images are
            // transformed, and their cross spectrum is formed as the product of the moduli with
            // the difference of the phases. It is then divided by its own modulus so only the
            // phase remains, transformed back with tfi, and quadrant-swapped so zero shift sits at
            // the centre of buf_out. nfft is expected to be a power of two, because tfd and tfi
            // work on 2^power(nfft).
            int NFFT2 = nfft * nfft;

            double[] p1 = new double[NFFT2];
            double[] ps2 = new double[NFFT2];
            double[] ss = new double[NFFT2];
            double[] ss2 = new double[NFFT2];
            double[] mod1 = new double[NFFT2];
            double[] mod2 = new double[NFFT2];

            // Image 1
            for (int n = 0; n < NFFT2; n++)
            {
                p1[n] = (double)buf_in1[n];
                ss[n] = 0.0;
            }

            // Puissance
            int puissance = power(nfft);

            // Image 1's spectrum: real part in mod1, imaginary part in ss2.
            tfd(p1, ss, mod1, ss2, puissance);


            // Image 2
            for (int n = 0; n < NFFT2; n++)
            {
                p1[n] = (double)buf_in2[n];
                ss[n] = 0.0;
            }

            // p1 and ss are reloaded with image 2 and a zero imaginary part, and its spectrum
            // lands in ps2 (real) and mod2 (imaginary).
            tfd(p1, ss, ps2, mod2, puissance);


            // After these two calls, mod1 and ps2 hold the two moduli, and ss2 and mod2 hold the
            // two phases.
            frecpol(mod1, ss2, nfft);
            frecpol(ps2, mod2, nfft);

            // Each element gets modulus |F1|*|F2| in p1, which is copied into mod1 for the later
            // division, and phase phi1 - phi2 in ss.
            for (int n = 0; n < NFFT2; n++)
            {
                p1[n] = mod1[n] * ps2[n];
                mod1[n] = p1[n];
                ss[n] = ss2[n] - mod2[n];
            }

            // p1 and ss now hold the real and imaginary parts of the cross spectrum.
            fpolrec(p1, ss, nfft);

            for (int n = 0; n < NFFT2; n++)
            {
                // Dividing by the modulus leaves the cosine and sine of the phase difference, a
                // unit-magnitude spectrum; elements with zero modulus are set to 0 rather than
                // divided by zero.
                if (mod1[n] != 0.0)
                {
                    p1[n] = p1[n] / mod1[n];
                    ss[n] = ss[n] / mod1[n];
                }
                else
                {
                    p1[n] = 0;
                    ss[n] = 0;
                }
            }
            // tfi writes the real part into mod1 and the imaginary part into ss2; only the real
            // part is used afterwards.
            tfi(p1, ss, mod1, ss2, puissance);

            // fpermut reads mod1 and writes ss2, replacing the imaginary part from tfi. After the
            // swap, zero shift is at 0-based (nfft/2, nfft/2).
            fpermut(mod1, ss2, nfft);

            for (int n = 0; n < NFFT2; n++)
            {
                 buf_out[n]=ss2[n];
            }
        }

        // Interccorel
        private bool _fcorrel2(int[] buf_in1, int[] buf_in2 ,
                              int nfft ,
                              ref double px, ref double py, ref double intensity)
        {
            // Measures the translation between two images with _fcorrel. The correlation map is
            // smoothed, and its highest value is located away from the borders. A 9 x 9 box around
            // that value is passed to compute_psf2, whose xc and yc become the peak position,
            // which is then converted into a shift relative to the zero-shift cell. px and py
            // receive the shift, and intensity receives the peak value.
            Processing proc = new Processing();

            int i_max = 0;
            int j_max = 0;

            double[] cc = new double[nfft * nfft];

            _fcorrel(buf_in1, buf_in2, cc, nfft);

            // A false result from gauss_filter abandons the measurement without changing px, py or
            // intensity.
            if(proc.gauss_filter(cc , nfft , nfft , 1.5)==false)
            {
                return false;
            }

            // Recherche maximum
            double imax = -10000000000;
            // The search skips a 10-cell margin on every side, and ties keep the first cell in row
            // order.
            for (int j = 10; j < nfft - 10; j++)
            {
                int j2 = j * nfft;
                for (int i = 10; i < nfft - 10; i++)
                {
                    int pos = j2 + i;

                    if (cc[pos] > imax)
                    {
                        imax = cc[pos];
                        i_max = i;
                        j_max = j;
                    }
                }
            }

            // Bords
            int bx1 = i_max + 1 - 4;
            int by1 = j_max + 1 - 4;
            int bx2 = i_max + 1 + 4;
            int by2 = j_max + 1 + 4;
            // The box is 1-based and extends four cells on each side of the peak. Because the
            // search excludes the outer 10 cells, this test can fail only when no cell beat the
            // starting value, for example when nfft <= 20, which leaves i_max and j_max at 0.
            if (bx1 < 0 || by1 < 0 || bx2 > nfft - 1 || by2 > nfft - 1)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Impossible d'effectuer le calcul.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    MessageBox.Show("Unable to compute.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }

            double xc = 0;
            double yc = 0;
            double rad = 0;
            double rad2 = 0;

            // Calcul du barycentre
            proc.compute_psf2(cc, nfft, nfft, bx1, by1, bx2, by2,
                              ref rad, ref rad2, ref xc, ref yc, ref rad, ref rad2);

            // After fpermut, zero shift sits at 0-based nfft/2, which is 1-based nfft/2 + 1.
            // Subtracting it from the 1-based peak position gives the shift: nfft = 256 and xc =
            // 131.4 give px = 2.4.
            px = xc - (nfft / 2 + 1);
            py = yc - (nfft / 2 + 1);

            intensity = imax;
            return true;
        }

        //------------------------------------------------------------------
        // Calcul du recalage polynomial
        //------------------------------------------------------------------
        public bool pregister(string path, string nom_in, string nom_out,
                                  bool interpolateur, int nb,
                                  ref FITS_2D header, TextBox txtOut)
        {
            // Registers a numbered sequence on its first frame by phase correlation. Frame 1 is
            // copied unchanged to nom_out1. Each frame n = 2..nb is then cropped to the same
            // square and correlated with frame 1's square. It is reloaded at full size, translated
            // by the negated shift, and written as nom_out<n>.
            try
            {
                FileIO fits = new FileIO();
                Processing proc = new Processing();

                // Lecteur d'une image FITS
                IMAGE image;

                // Init image
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0;
                image.sh = Global.PIXEL_SATURE;
                image.sb = 0;

                // Numéro du fichier
                string num = "1";

                // Fichier d'entrée
                string fic = path + nom_in + num + Global.FITS;

                // Lecture d'un fichier FITS normalisé dans le buffer image
                if (fits.LoadImage(fic, ref image, ref header) == false)
                {
                    return false;
                }

                // Dimensions de l'image
                int imax = image.imax;
                int jmax = image.jmax;

                // Sauvegarde frame 1
                string fic2 = path + nom_out + num + Global.FITS;

                // Affiche les resultats
                string ch = fic + " ---> " + fic2;
                // For frame 1 the log line is shown before the write; in the loop below it comes
                // after the write.
                txtOut.Text = txtOut.Text + ch + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Ecrit l'image de sortie
                if (fits.writeFits32(fic2, image, header) == false)
                {
                    return false;
                }

                // Calcul la puissance de 2 de l'image
                int p1 = (int)(Math.Floor((double)Math.Log10((double)image.imax) / Math.Log10(2.0)));
                // Takes the largest power of two not above each dimension, then the smaller of the
                // two: a 1000 x 800 frame gives exponents 9 and 9, so s = 512.
                int p2 = (int)(Math.Floor((double)Math.Log10((double)image.jmax) / Math.Log10(2.0)));
                
                // Prend la plus petite
                int pmin = Math.Min(p1,p2);

                // Dimension pour FFT
                int s = (int)Math.Round(Math.Pow(2, pmin));

                // Origine
                int orgx = 1;
                // The crop origin (1, 1) keeps the top-left s x s block of each frame. Crop
                // receives the image by reference, and image.pic is then read as that block, which
                // is why each frame is reloaded before translation.
                int orgy = 1;

                // Taille
                int lx = s;
                int ly = s;

                // Effectue un decoupage strict en puissance de 2
                if (proc.Crop(ref image, orgx, orgy, lx, ly) == false)
                {
                    return false;
                }

                // Taille de l'image
                int wtaille = s*s;

                // Buffer de reference sur le premier pixel
                int[] buf1 = new int[wtaille];
                // buf1 holds frame 1's cropped square and stays fixed as the reference for the
                // whole sequence.
                for (int i = 0; i < wtaille; i++)
                {
                    buf1[i] = image.pic[i];
                }

                // Buffer 2
                int[] buf2 = new int[wtaille];
               
                // Iteration sur les images
                for (int n = 2; n <= nb; n++)
                {
                    num = n.ToString();

                    // Fichier d'entrée
                    fic = path + nom_in + num + Global.FITS;

                    // Lecture d'un fichier FITS normalisé dans le buffer image
                    if (fits.LoadImage(fic, ref image, ref header) == false)
                    {
                        return false;
                    }
                    
                    // Controle geometrie
                    if (imax != image.imax || jmax != image.jmax)
                    {
                        // Every frame must have frame 1's full dimensions; a mismatch stops the
                        // run, and frames already written stay on disk.
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("Taille incohérente des images.", Global.APPLICATION,
                                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else
                        {
                            MessageBox.Show("Uncoherent images size.", Global.APPLICATION,
                                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        return false;
                    }

                    // Effectue un decoupage strict en puissance de 2
                    if (proc.Crop(ref image, orgx, orgy, lx, ly) == false)
                    {
                        return false;
                    }
                    
                    // Recopie l'image courante dans le buffer 2D
                    for (int i = 0; i < wtaille; i++)
                    {
                        // buf2 is reused for each frame; the copy fills it completely, so nothing
                        // from the previous frame remains.
                        buf2[i] = image.pic[i];
                    }

                    // Calcul l'intercorrelation
                    double x = 0;
                    double y = 0;
                    double intensity = 0;
                    // x and y are the offset of the correlation peak from the zero-shift cell.
                    // Because the crop changed image, the frame is reloaded at full size, and
                    // translate_interpol then applies (-x, -y) using the caller's interpolateur
                    // choice.
                    if (_fcorrel2(buf1, buf2, s, ref x, ref y, ref intensity) == false)
                    {
                        return false;
                    }

                    // Relit le fichier
                    if (fits.LoadImage(fic, ref image, ref header) == false)
                    {
                        return false;
                    }

                    // Dell'inclinaison
                    proc.translate_interpol(-x, -y, interpolateur, ref image);

                    // fichier de sortie
                    fic2 = path + nom_out + num + Global.FITS;

                    // Ecriture d'un fichier FITS normalisé 32 bits
                    if (fits.writeFits32(fic2, image, header) == false)
                    {
                        // A write failure stops the sequence; earlier outputs remain on disk.
                        return false;
                    }
                 
                    // Affiche les resultats
                    ch = fic + " ---> " + fic2;
                    txtOut.Text = txtOut.Text + ch + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                 
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
            }
            return true;
        }

        //------------------------------------------------------------------
        // Vecteur du phaseur de MaXXI
        //------------------------------------------------------------------
        public bool _computeFFD(string path, string nom_in, string module,
                                 ref FITS_2D header, TextBox txtOut)
        {
            // Computes the 2-D Fourier modulus of the largest top-left power-of-two square of an
            // image. It centres the zero frequency with fpermut, rescales so the maximum becomes
            // 32767, and saves the result under the name given by module. The saved image has the
            // cropped size.
            try
            {
                FileIO fits = new FileIO();
                Processing proc = new Processing();

                // Lecteur d'une image FITS
                IMAGE image;

                // Init image
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0;
                image.sh = Global.PIXEL_SATURE;
                image.sb = 0;

                // fichier d'entrée
                string fic = path + nom_in + Global.FITS;

                // Lecture d'un fichier FITS normalisé dans le buffer image
                if (fits.LoadImage(fic, ref image, ref header) == false)
                {
                    return false;
                }

                // Calcul la puissance de 2 de l'image
                int pw1 = (int)(Math.Floor((double)Math.Log10((double)image.imax) / Math.Log10(2.0)));
                // Uses the same size rule as pregister: 512 x 300 gives exponents 9 and 8, so the
                // square is 256 x 256.
                int pw2 = (int)(Math.Floor((double)Math.Log10((double)image.jmax) / Math.Log10(2.0)));
                
                // Prend la plus petite
                int pw = Math.Min(pw1,pw2);

                // Dimension pour FFT
                int s = (int)Math.Round(Math.Pow(2, pw));

                // Origine
                int orgx = 1;
                int orgy = 1;

                // Taille
                int lx = s;
                int ly = s;

                // Effectue un decoupage strict en puissance de 2
                if (proc.Crop(ref image, orgx, orgy, lx, ly) == false)
                {
                    return false;
                }

                // Taille de l'image
                int wtaille = s * s;

                // Buffer 2D
                double[] p1 = new double[wtaille];
                double[] ss = new double[wtaille];
                double[] mod1 = new double[wtaille];
                double[] ss2 = new double[wtaille];

                // The real part is the cropped pixels and the imaginary part is zero; image.pic
                // must hold wtaille = s * s values after the crop.
                for (int i = 0; i < wtaille; i++)
                {
                    p1[i] = image.pic[i];
                    ss[i] = 0;
                }

                // FFT sur l'image
                tfd(p1, ss, mod1, ss2, pw);

                // Transfo polaire
                frecpol(mod1, ss2, s);

                // Permutation
                double[] p2 = new double[wtaille];
                // The moduli go into p2 with element (0, 0) moved to the centre, and mod1 is left
                // as it was.
                fpermut(mod1, p2, s); 
                
                // Max
                double vmax = 0.0;
                // The maximum starts at 0, and moduli are never negative, so this loop finds the
                // true maximum.
                for (int i = 0; i < wtaille; i++)
                {
                    if (p2[i] > vmax)
                    {
                        vmax = p2[i];
                    }
                }

                // Ajuste les niveaux
                double factor = 32767.0/vmax;
                for (int i = 0; i < wtaille; i++)
                {
                    // Scales so the brightest cell becomes 32767: with vmax = 65534 each modulus
                    // is halved. Values are truncated to integers.
                    image.pic[i]=(int)((p2[i]*factor));
                 }

                 // Fichier de sortie
                 fic = path + module + Global.FITS;

                 // Ecriture d'un fichier FITS normalisé 32 bits
                 if (fits.writeFits32(fic, image, header) == false)
                 {
                     return false;
                 }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
            }
            return true;
        }

        // Unsharp masking
        public bool _unsharp(string path, string nom_in, string nom_out, double sigma, double coef, bool flag_regulation,
                             ref FITS_2D header)
        {
            // Sharpens by unsharp masking that only brightens. Wherever a pixel exceeds its
            // Gaussian blur, it is pushed up by coef times the difference; elsewhere it keeps its
            // value. With flag_regulation, a smoothed gradient map is then used to attenuate
            // pixels with strong local gradients. The result goes to nom_out.
            try
            {
                FileIO fits = new FileIO();
                Processing proc = new Processing();

                // Exponent applied to the gradient magnitude in the regulation step.
                double pp = 3;

                // Lecteur d'une image FITS
                IMAGE image;

                // Init image
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0;
                image.sh = Global.PIXEL_SATURE;
                image.sb = 0;

                // Controle
                if (sigma <= 0 || sigma > 20)
                {
                    // sigma must lie in (0, 20], and this test runs before any file is read.
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Valeur de sigma incorrecte.", Global.APPLICATION,
                                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        MessageBox.Show("Incorrect sigma value.", Global.APPLICATION,
                                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    return false;
                }

                // Fichier d'entrée
                string fic = path + nom_in + Global.FITS;

                // Lecture d'un fichier FITS normalisé dans le buffer image
                if (fits.LoadImage(fic, ref image, ref header) == false)
                {
                    return false;
                }

                int imax = image.imax;
                int jmax = image.jmax;
                int npix = imax*jmax;
                
                // Sauvegarde image en entree
                int[] tmp=new int[npix];
                // The original pixels are kept in tmp, because image.pic is read as the blurred
                // version after gauss_filter.
                image.pic.CopyTo(tmp, 0);

                // Blur du signal
                if (proc.gauss_filter(ref image, sigma) == false)
                {
                    return false;
                }

                // Construit nouvelle image
                int pos = 0;
                
                for (int j = 0; j < jmax; j++)
                {
                    for (int i = 0; i < imax; i++)
                    {
                        int p1 = tmp[pos];
                        int p2 = image.pic[pos];
                        
                        // Only positive detail is amplified: with p1 = 1200, p2 = 1000 and coef =
                        // 0.5, the pixel becomes (int)(1300 + 0.5) = 1300. Where p1 <= p2, the
                        // original value is kept.
                        if ((p1 - p2) > 0)
                        {
                            double new_pixel1 = p1 + coef * (p1 - p2);
                            // Adding 0.5 before the cast rounds positive values to the nearest
                            // integer.
                            image.pic[pos] = (int)(new_pixel1+0.5);
                        }
                        else
                        {
                            image.pic[pos] = p1;
                        }

                        
                        
                        pos++;
                    }
                }


                // Mode regulation de flux
                if (flag_regulation)
                {
                    // Fixed regulation settings: a blur width of 1.3 for the map, and ex = 1,
                    // which selects the 2 and -2 centre weights below.
                    double sg = 1.3;
                    int ex = 1;

                    // Genere carte
                    double[] ptr = new double[npix];

                    // Flat-index offsets to the eight neighbours: int1..int3 address the row above
                    // (left, centre, right), and int4..int6 the row below.
                    int int1 = -imax - 1;
                    int int2 = -imax;
                    int int3 = -imax + 1;
                    int int4 = imax - 1;
                    int int5 = imax;
                    int int6 = imax + 1;

                    double prma1 = 0;
                    double prma2 = 0;

                    if (ex == 1)
                    {
                        prma1 = 2.0;
                        prma2 = -2.0;
                    }
                    else
                    {
                        prma1 = 1.0;
                        prma2 = -1.0;
                    }
                    
                    // Border pixels are skipped so every neighbour stays inside the frame; this
                    // loop never writes the outermost rows and columns of ptr.
                    for (int j = 1; j < jmax-1; j++)
                    {
                        int jp = j * imax;
                        for (int i = 1; i < imax-1; i++)
                        {
                            // Calcul les derivees d une image
                            double pix1 = image.pic[jp + int4 + i];
                            double pix22 = prma1 * image.pic[jp + int5 + i];
                            double pix3 = image.pic[jp + int6 + i];
                            double pix4 = prma2 * image.pic[jp + -1 + i];
                            double pix5 = prma1 * image.pic[jp + 1 + i];
                            double pix6 = -image.pic[jp + int1 + i];
                            double pix7 = prma2 * image.pic[jp + int2 + i];
                            double pix8 = -image.pic[jp + int3 + i];

                            // dy is a Sobel-style vertical derivative, the row below minus the row
                            // above with weights 1, 2, 1; dx is likewise the right column minus
                            // the left column. Both are computed on the already sharpened pixels.
                            double dy = pix1 + pix22 + pix3 + pix6 + pix7 + pix8;
                            double dx = -pix1 + pix3 + pix4 + pix5 + pix6 - pix8;

                            double df = Math.Sqrt(dx * dx + dy * dy);
                            // The magnitude is raised to the power pp = 3, which stretches the
                            // contrast between weak and strong gradients: a magnitude twice as
                            // large gives eight times the value.
                            df = Math.Pow(df, pp);
                            ptr[jp + i] = df;
                            
                            
                        }
                    }
                    
                    // Lisse
                    if (proc.gauss_filter(ptr,imax,jmax,sg) == false)
                    {
                        return false;
                    }
                    
                    // Recherche max et normalisation
                    double mx = -1000.0;
                    // The maximum is taken over interior cells only, after smoothing, starting
                    // from -1000.
                    for (int j = 1; j < jmax-1; j++)
                    {
                        int jp = j * imax;
                        for (int i = 1; i < imax-1; i++)
                        {
                            if (mx < ptr[jp + i])
                            {
                                mx = ptr[jp + i];
                            }
                        }
                    }

                    // An all-zero map keeps its zeros instead of being divided by zero.
                    if (mx == 0) { mx = 1; }
                    
                    // Normalisation 
                    double a2 = 1;

                    for (int j = 1; j < jmax-1; j++)
                    {
                        int jp = j * imax;
                        for (int i = 1; i < imax-1; i++)
                        {
                            // Each interior value is divided by the maximum and capped at a2 = 1.
                            ptr[jp + i] = ptr[jp + i] / mx;
                            if (ptr[jp + i] >= a2)
                                ptr[jp + i] = a2;
                        }
                    }

                    for (int i = 0; i < npix; i++)
                    {
                        // Each pixel is scaled by 1 - map: a map value of 0.25 turns 2000 into
                        // 1500, and a cell with map value 1 goes to 0. Every pixel takes part,
                        // including the border.
                        image.pic[i] = (int)((double)image.pic[i] * (1.0 - ptr[i]) + 0.5);
                    }
                }
                

                // fichier de sortie
                fic = path + nom_out + Global.FITS;

                // Ecriture d'un fichier FITS normalisé 32 bits
                if (fits.writeFits32(fic, image, header) == false)
                {
                    return false;
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
            }
            return true;
        }

        // Fonction de Bessel J1
        private double bessj1(double x)
        {
            // Bessel function of the first kind of order 1. Below |x| = 8, it is x times a ratio
            // of two polynomials in x^2. Above that, it uses an amplitude-and-phase asymptotic
            // form with polynomial corrections in (8/|x|)^2. J1 is odd, so the large-argument
            // branch works on |x| and flips the sign for negative x, while the small branch is odd
            // by construction.
            double ax, z;
            double xx, y, ans, ans1, ans2;
            if ((ax = Math.Abs(x)) < 8.0)
            {
                // At x = 0 the numerator is 0, so the result is exactly 0.
                y = x * x;
                ans1 = x *
                (72362614232.0 + y *
                (-7895059235.0 + y *
                (242396853.1 + y *
                (-2972611.439 + y *
                (15704.48260 + y *
                (-30.16036606))))));

                ans2 = 144725228442.0 + y *
                (2300535178.0 + y *
                (18583304.74 + y *
                (99447.43394 + y *
                (376.9991397 + y *
                (1.0)))));

                ans = ans1 / ans2;

            }
            else
            {
                z = 8.0 / ax;
                y = z * z;
                xx = ax - 2.356194491;
                ans1 = 1.0 + y * (0.183105e-2 + y *
                    (-0.3516396496e-4 + y *
                    (0.2457520174e-5 + y * (-0.240337019e-6))));
                ans2 = 0.04687499995 + y *
                    (-0.2002690873e-3 + y *
                    (0.8449199096e-5 + y *
                    (-0.88228987e-6 + y *
                    0.105787412e-6)));

                ans = Math.Sqrt(0.636619772 / ax) *
                    (Math.Cos(xx) * ans1 - z * Math.Sin(xx) * ans2);

                if (x < 0.0) ans = -ans;
            }

            return ans;
        }

        // Trace disque d'Airy
        private double calc_airy(double i0, double d, double epsilon, double lambda, double angle)
        {
            // Intensity at angular distance angle, in arcseconds, from the centre of a diffraction
            // pattern with peak i0, aperture d, ratio epsilon and wavelength lambda. The first
            // line converts arcseconds to radians.
            angle = angle * Math.PI / 180.0 / 3600;

            // premier argument
            double arg = Math.PI * angle * d / lambda / 0.001;

            // second argument
            double arg1 = Math.PI * angle * d * epsilon / lambda / 0.001;

            double new_pix;
            // At the exact centre the Bessel ratio would be 0/0, so the peak value i0 is returned
            // directly.
            if (arg == 0)
            {
                new_pix = i0;
            }
            else
            {
                if (arg1 != 0)
                {
                    // With a non-zero epsilon, the inner term is subtracted and the square is
                    // divided by (1 - epsilon^2)^2. Near the centre 2 J1(x)/x tends to 1, so coef
                    // tends to 1 - epsilon^2 and the value tends to i0, matching the centre
                    // branch.
                    double coef = 2 * bessj1(arg) / arg - 2 * epsilon * epsilon * bessj1(arg1) / arg1;
                    new_pix = i0 * 1.0 / (1 - epsilon * epsilon) / (1 - epsilon * epsilon) * coef * coef;
                }
                else
                {
                    // epsilon = 0 gives the plain form i0 * (2 J1(arg) / arg)^2.
                    double coef = 2 * bessj1(arg) / arg;
                    new_pix = i0 * coef * coef;
                }
            }

            return new_pix;
        }

        // Trace disque d'Airy
        public bool draw_airy(string path, string nom,
                              int size_x, int size_y, int pos_x, int pos_y,
                              double i0, double d, double epsilon, double lambda, double scale,
                              TextBox txtOut)
        {
            // Variables
            double xtmp, ytmp;
            // Renders the pattern from calc_airy into a new size_x x size_y image centred on
            // (pos_x, pos_y) and saves it as nom. scale converts pixel distances into the
            // arcseconds that calc_airy expects. No file is read, so the header is built here.
            int buffer_pos, i, j;
            
            FITS_2D header;
            // Header fields are set to fixed values: a 16-bit bitpix, two axes of 256, unit
            // bscale, zero bzero, and empty text fields.
            header.bitpix = 16;
            header.naxis = 2;
            header.naxis1 = 256;
            header.naxis2 = 256;
            header.bscale = 1.0d;
            header.bzero = 0.0d;
            header.bin1 = 1;
            header.bin2 = 1;
            header.date_obs = "";
            header.date_end = "";
            header.exptime = 0.0d;
            header.objname = "";
            header.observer = "";
            header.telescop = "";
            header.swcreate = "";
            header.sitename = "";
            header.sitelong = "";
            header.sitelat = "";
            header.siteelev = "";
            header.comment1 = "";
            header.comment2 = "";

            // Lecteur d'une image FITS
            IMAGE image;

            // Init image
            image.pic = null;
            image.date = null;
            image.imax = size_x;
            image.jmax = size_y;
            image.jd = 0;
            image.exposure = 0;
            image.sh = Global.PIXEL_SATURE;
            image.sb = 0;
            // The pixel buffer follows size_x and size_y and starts at zero.
            image.pic = new int[image.imax * image.jmax];

            FileIO fits = new FileIO();

            // nom du fichier
            string fic2 = path + nom + Global.FITS;

            // Position centrale
            double x0 = pos_x;
            // pos_x and pos_y are used directly as 0-based coordinates, without the -1 applied to
            // centres elsewhere in this class.
            double y0 = pos_y;

            // Balayage image
            for (i = 0; i < size_y; i++)
            {
                // i runs over rows (y) and j over columns (x), so the buffer index is j + i *
                // size_x.
                for (j = 0; j < size_x; j++)
                {
                    // The distance is computed in pixels and then converted to arcseconds: with
                    // scale = 0.5, a pixel 10 columns from the centre is at 5 arcseconds.
                    xtmp = Math.Sqrt((j - x0) * (j - x0) + (i - y0) * (i - y0));
                    xtmp *= scale;

                    // Calcul
                    ytmp = calc_airy(i0, d, epsilon, lambda, xtmp);

                    // Sauvegarde pixel en sortie
                    buffer_pos = j + i * size_x;
                    // The value is truncated to int, so parts of the pattern between 0 and 1
                    // become 0.
                    image.pic[buffer_pos] = (int)ytmp;
                }
            }

            // Ecriture image
            txtOut.Text = txtOut.Text + "Sauvegarde de l'image " + fic2 + "\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            if (fits.writeFits32(fic2, image, header) == false)
            {
                return false;
            }

            return true;
        }

        // Fonction sincardinal
        private double sinc(double v)
        {
            // Normalised sinc, sin(pi v) / (pi v). It is 1 at v = 0 and 0 at every other integer,
            // so resampling at an integer position returns the sample itself.
            v *= Math.PI;

            if (v == 0)
            {
                return 1;
            }
            return Math.Sin(v) / v;
        }

        // choix de l'apodisation
        private double apo(double v, int mode)
        {
            // Window weights on -1 < v < 1, and zero elsewhere: mode 1 is Hann, mode 2 Hamming,
            // mode 3 Blackman, and any other mode returns 0 everywhere. Each is 1 at v = 0
            // (Hamming 0.46 + 0.54, Blackman 0.5 + 0.08 + 0.42).
            if (mode == 1)
            {
                if (Math.Abs(v) < 1)
                {
                    return 0.5 * Math.Cos(v * Math.PI) + 0.5;
                }
                else
                {
                    return 0;
                }
            }
            else if (mode == 2)
            {
                if (Math.Abs(v) < 1)
                {
                    return 0.46 * Math.Cos(v * Math.PI) + 0.54;
                }
                else
                {
                    return 0;
                }
            }
            else if (mode == 3)
            {
                if (Math.Abs(v) < 1)
                {
                    return 0.5 * Math.Cos(v * Math.PI) + 0.08 * Math.Cos(2.0 * v * Math.PI) + 0.42;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        // Module de changement d'échantillonage d'un spectre
        public bool l_sinc(string path, string nom_in, string nom_out,
                           double factor, TextBox txtOut)
        {
            // Lecture fichier d'entrée
            string fic = path + nom_in + Global.FITS;

            // Lecteur spectre
            FileIO fits = new FileIO();

            // Resamples a spectrum by factor with a 64-tap Blackman-windowed sinc. Output sample z
            // is interpolated at input position z / factor from both columns of fits.spectre, and
            // the result, (int)(factor * pas) samples long, is saved as nom_out. Unlike l_fft and
            // l_sin, this method does not catch exceptions.
            int wide = 64;

            if (File.Exists(fic) == true)
            {
                int pas = 0;
                // A non-zero return from ChargeSpectreFits means failure; on success, pas holds
                // the sample count used below.
                if (fits.ChargeSpectreFits(fic, ref pas) != 0)
                {
                    return false;
                }

                // Affiche resultats
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + fic + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Input spectrum: " + fic + "\r\n";
                }

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The output length is truncated: a factor of 2.5 on 101 samples gives 252.
                int pas2 = (int)(factor * pas);

                // Resultats
                double[,] new_spectrum = new double[pas2, 2];

                // x,y,z
                for (int z = 0; z < pas2; z++)
                {
                    // position is the fractional input index. With factor 2, z = 3 maps to 1.5, so
                    // pos = 1 and the nearest taps are at offsets 0.5 and -0.5.
                    double position = (double)(z + 0.0) / factor;
                    int pos = (int)Math.Floor(position);
                    
                    double inter_g = 0;
                    double inter_r = 0;

                    // Taps run over j = -31 .. 32 around pos, 64 in all. Each weight is
                    // sinc(ecart) times the Blackman window over a half-width of 32, so taps near
                    // the ends get weights close to zero.
                    for (int j = -wide / 2 + 1; j <= wide / 2; j++)
                    {
                        double ecart = position - pos - j;

                        // Indices before the start are mirrored about sample 0, so -3 reads sample
                        // 3.
                        if (pos + j < 0)
                        {
                            inter_r = inter_r + fits.spectre[-(pos + j), 1] * sinc(ecart) * apo(ecart / (wide / 2), 3);
                            inter_g = inter_g + fits.spectre[-(pos + j), 0] * sinc(ecart) * apo(ecart / (wide / 2), 3);
                        }
                        else if (pos + j >= pas)
                        {
                            // Indices past the end are mirrored about the last sample: with pas =
                            // 100, index 101 reads 97 (2*100 - 101 - 2) and index 100 reads 98.
                            inter_r = inter_r + fits.spectre[2 * pas - (pos + j) - 2, 1] * sinc(ecart) * apo(ecart / (wide / 2), 3);
                            inter_g = inter_g + fits.spectre[2 * pas - (pos + j) - 2, 0] * sinc(ecart) * apo(ecart / (wide / 2), 3);
                        }
                        else
                        {
                            inter_r = inter_r + fits.spectre[pos + j, 1] * sinc(ecart) * apo(ecart / (wide / 2), 3);
                            inter_g = inter_g + fits.spectre[pos + j, 0] * sinc(ecart) * apo(ecart / (wide / 2), 3);
                        }
                    }

                    // Column 1 and column 0 are interpolated the same way, so both are resampled.
                    new_spectrum[z, 1] = inter_r;
                    new_spectrum[z, 0] = inter_g;
                }

                // Sauvegarde tableau
                fits.spectre = new double[pas2, 2];
                // fits.spectre is replaced by a new array of the output length before saving, and
                // SauveSpectreFits receives that length as pas2.
                for (int z = 0; z < pas2; z++)
                {
                    fits.spectre[z, 0] = new_spectrum[z, 0];
                    fits.spectre[z, 1] = new_spectrum[z, 1];
                }
                
                // Fichier de sortie
                string fic2 = path + nom_out + Global.FITS;
                fits.SauveSpectreFits(fic2, pas2);

                // Affiche resultats
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + fic2 + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + fic2 + "\r\n";
                }

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();



            }
            else
            {
                MessageBox.Show("Erreur : le fichier " + fic + " n'est pas trouvé.");
                return false;
            }
            return true;
        }

        // Module de FFT 1-D
        public bool l_fft(string path, string nom_in, string nom_out,
                           TextBox txtOut)
        {
            // Replaces a spectrum with the modulus of the FFT of its column 1, taken over the
            // largest power-of-two prefix and divided by its length. Column 0 is rewritten as the
            // frequency index i / s, in cycles per sample.
            try
            {
                // Lecture fichier d'entrée
                string fic = path + nom_in + Global.FITS;

                // Lecteur spectre
                FileIO fits = new FileIO();

                if (File.Exists(fic) == true)
                {
                    // Lecture spectre
                    int pas = 0;

                    if (fits.ChargeSpectreFits(fic, ref pas) != 0)
                    {
                        return false;
                    }

                    // Affiche resultats
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Spectre d'entrée : " + fic + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Input spectrum: " + fic + "\r\n";
                    }

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // Puissance de 2 du spectre
                    int p1 = (int)(Math.Floor((double)Math.Log10((double)pas) / Math.Log10(2.0)));

                    // Dimension pour FFT
                    int s = (int)Math.Round(Math.Pow(2.0, p1));

                    // Buffers 1D
                    double[] m1 = new double[s];
                    // The prefix length is the largest power of two not above pas: 1500 samples
                    // give s = 1024, and samples from index 1024 on are dropped.
                    double[] m2 = new double[s];
                    double[] pm1 = new double[s];
                    double[] pm2 = new double[s];

                    int i;
                    for (i = 0; i < s; i++)
                    {
                        // Column 1 is the real input, and the imaginary part is zero.
                        m1[i] = (double)fits.spectre[i, 1];
                        m2[i] = 0;
                    }

                    // FFT de mod1 et mod2
                    MathUtil maths = new MathUtil();
                    // faFFT is called with direction argument 1, the same as in tfd, and the
                    // results are read back from m1 and m2.
                    maths.faFFT(s, m1, m2, 1);
                    
                    for (i = 0; i < s; i++)
                    {
                        pm1[i] = m1[i] / s;
                        pm2[i] = m2[i] / s;
                    }

                    // Transfo en coordonnees polaires
                    for (i = 0; i < s; i++)
                    {
                        // Uses the same polar conversion as frecpol; only the modulus is written
                        // out below.
                        double real_out = pm1[i];
                        double imag_out = pm2[i];
                        double my_module = Math.Sqrt(real_out * real_out + imag_out * imag_out);
                        double my_phase = 0.0;

                        if (real_out == 0)
                        {
                            my_phase = Math.Sign(imag_out) * Math.PI / 2.0;
                        }
                        else
                        {
                            my_phase = (float)Math.Atan(imag_out / real_out) + (1 - Math.Sign(real_out)) * Math.PI / 2.0;
                        }

                        pm1[i] = my_module;
                        pm2[i] = my_phase;
                    }

                    fits.spectre = new double[s, 2];
                    for (i = 0; i < s; i++)
                    {
                        // Frequencies run from 0 to (s - 1) / s, so with s = 1024 column 0 ends at
                        // 1023/1024.
                        fits.spectre[i, 0] = ((double)i) / s;
                        fits.spectre[i, 1] = pm1[i];
                    }

                    // Fichier de sortie
                    string fic2 = path + nom_out + Global.FITS;
                    fits.SauveSpectreFits(fic2, s);

                    // Affiche resultats
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Spectre de sortie : " + fic2 + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Output spectrum: " + fic2 + "\r\n";
                    }

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + fic + " n'est pas trouvé.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }
            return true;
        }

        // Module de generation d'une sinusoide
        public bool l_sin(string path, string nom_in, string nom_out, double periode,
                           TextBox txtOut)
        {
            // Overwrites column 1 of an existing spectrum with sin(2 pi i / periode), keeping its
            // column 0 and its length, and saves it as nom_out; the input serves only as a
            // template.
            try
            {
                // Lecture fichier d'entrée
                string fic = path + nom_in + Global.FITS;

                // Lecteur spectre
                FileIO fits = new FileIO();

                if (File.Exists(fic) == true)
                {
                    // Lecture spectre
                    int pas = 0;

                    if (fits.ChargeSpectreFits(fic, ref pas) != 0)
                    {
                        return false;
                    }

                    // Affiche resultats
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Spectre d'entrée : " + fic + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Input spectrum: " + fic + "\r\n";
                    }

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // Genere un sinus
                    for (int i = 0; i < pas; i++)
                    {
                        // periode is measured in samples: with periode = 20, sample 5 gets
                        // sin(pi/2) = 1 and sample 10 gets about 0.
                        fits.spectre[i, 1]=Math.Sin(2.0*Math.PI*i/periode);
                    }

                    // Fichier de sortie
                    string fic2 = path + nom_out + Global.FITS;
                    fits.SauveSpectreFits(fic2, pas);

                    // Affiche resultats
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Spectre de sortie : " + fic2 + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Output spectrum: " + fic2 + "\r\n";
                    }

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + fic + " n'est pas trouvé.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }
            return true;
        }


        // detection bords
        public bool detect_bord(string path, string nom_in, int axis, int offset, 
                                ref int a1,ref int a2,
                                ref FITS_2D header)
        {
            // Finds two edges of a bright band from a mean profile of the image. With axis 1, each
            // row is averaged to give a profile along y; any other value averages each column to
            // give one along x. The profile is smoothed with sigma 11 and differenced. The
            // strongest rise gives a1 and the strongest fall gives a2, both as 0-based indices, or
            // 0 when too close to the profile ends.
            try
            {
                // Lecteur d'une image FITS
                IMAGE buffer;

                // Init image
                buffer.pic = null;
                buffer.date = null;
                buffer.imax = 0;
                buffer.jmax = 0;
                buffer.jd = 0;
                buffer.exposure = 0;
                buffer.sh = Global.PIXEL_SATURE;
                buffer.sb = 0;

                // Fichier d'entrée
                string fic = path + nom_in + Global.FITS;

                // Lecture d'un fichier FITS normalisé dans le buffer image
                FileIO fits = new FileIO();
                Processing proc = new Processing();

                if (fits.LoadImage(fic, ref buffer, ref header) == false)
                {
                    return false;
                }

                // Buffers de sortie
                int[] plot1 = new int[buffer.imax];
                // Both profile arrays are allocated, but only the one for the chosen axis is
                // filled.
                int[] plot2 = new int[buffer.jmax];

                if (axis == 1)
                {
                    int n1, n2;

                    // profil horizontal
                    for (int j = 0; j < buffer.jmax; j++)
                    {
                        // Row mean, truncated to int when stored.
                        double avg = 0;
                        int jj = j * buffer.imax;

                        for (int i = 0; i < buffer.imax; i++)
                        {
                            avg = avg + buffer.pic[jj + i];
                        }

                        plot2[j] = (int)((double)avg / (double)buffer.imax);
                    }

                    // Sigma 11 gives a 133-tap kernel. The gradient then turns the profile into
                    // step differences, so a band spanning rows 100 to 400 gives a rise near index
                    // 99 and a fall near index 400.
                    l_gauss(ref plot2, 11.0); l_gradient(ref plot2);
                    // offset moves the rise earlier and the fall later, widening the band; it is
                    // applied only on this axis.
                    n1 = l_argmax(plot2) - offset;
                    n2 = l_argmin(plot2) + offset;

                    // contrôle
                    if (n1 <= 11) { n1 = 0; }
                    // A rise within the first 12 entries or a fall within the last 11 is reported
                    // as 0: with jmax = 1000, n2 = 989 is replaced by 0 while n2 = 988 is kept.
                    if (n2 > buffer.jmax - 12) { n2 = 0; }

                    a1 = n1;
                    a2 = n2;
                }
                else
                {
                    // Profil vertical
                    int n1, n2;

                    // Column means, reading down each column with stride imax.
                    for (int i = 0; i < buffer.imax; i++)
                    {
                        double avg = 0;
                        for (int j = 0; j < buffer.jmax; j++)
                        {
                            int jj = j * buffer.imax;
                            avg = avg + buffer.pic[jj + i];
                        }
                        plot1[i] = (int)((double)avg / (double)buffer.jmax);
                    }

                    l_gauss(ref plot1, 11.0);
                    l_gradient(ref plot1);
                    // No offset is applied here, unlike the row profile.
                    n1 = l_argmax(plot1);
                    n2 = l_argmin(plot1);

                    // contrôle
                    if (n1 <= 11) { n1 = 0; }
                    if (n2 > buffer.imax - 12) { n2 = 0; }

                    a1 = n1;
                    a2 = n2;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }
            return true;
        }

        // lissage
        private void l_gauss(ref int[] data, double sigma)
        {
            // Smooths an integer profile in place with a normalised Gaussian kernel, mirroring
            // indices at both ends, and truncates the smoothed values back to int.
            int size1, mm2;

            double tp, qq;
            // Fixed kernel storage: the kernel width mm2 must not exceed 900, which holds for
            // sigma up to about 74.
            double[] tab = new double[900];
            double[] data2;

            size1 = data.Length;

            // Largeur du filtre

            mm2 = (int)((12.0 * sigma) + 1);
            // The width is 12 sigma + 1, at least 3, and forced odd so the kernel has a centre
            // tap: sigma 11 gives 133 taps with a half-width of 66.
            if (mm2 < 3) { mm2 = 3; }
            if (mm2 % 2 == 0)
            {
                mm2 = mm2 + 1;
            }
            int mm1 = (mm2 - 1) / 2;

            if (mm1 < 2)
            {
                mm1 = 2;
            }

            // Calcul des coefficients
            tp = 0.0;

            // Tap i sits at offset i - mm1; the weights are then divided by their sum, so a flat
            // profile stays flat.
            for (int i = 0; i < mm2; i++)
            {
                qq = i - mm1;
                tab[i] = Math.Exp(-qq * qq / (2 * sigma * sigma));
                tp = tp + tab[i];
            }

            for (int i = 0; i < mm2; i++)
            {
                tab[i] = tab[i] / tp;

            }


            data2 = new double[size1];

            for (int i = 0; i < size1; i++)
            {
                double sum = 0;

                for (int j = 0; j < mm2; j++)
                {
                    // Out-of-range indices are reflected without repeating the end sample: -3
                    // reads index 3, and with 100 entries index 102 reads 96.
                    int jj = i + j - mm1;
                    if (jj < 0)
                    {
                        jj = -jj;
                    }
                    if (jj > size1 - 1)
                    {
                        jj = 2 * size1 - jj - 2;
                    }
                    sum = sum + tab[j] * data[jj];
                }

                data2[i] = sum;
            }

            for (int i = 0; i < size1; i++)
            {
                // Truncation toward zero stores a smoothed 12.9 as 12.
                data[i] = (int)data2[i];
            }
        }

        // gradient
        private void l_gradient(ref int[] data)
        {
            // Forward difference, output[i] = data[i+1] - data[i], written back in place, with the
            // last two entries ending as 0. [1, 4, 9, 16] becomes [3, 5, 0, 0], so index i marks
            // the step from i to i+1.
            int size1 = data.Length;
            int[] output = new int[size1];

            for (int i = 0; i < size1 - 2; i++)
            {
                output[i] = data[i + 1] - data[i];
            }

            for (int i = 0; i < size1; i++)
            {
                data[i] = output[i];
            }

            data[size1 - 1] = 0;
        }

        // Arg max
        private int l_argmax(int[] data)
        {
            // Returns the index of the first largest value among all entries except the last.
            // Values must exceed -999 to be picked; otherwise 0 is returned.
            int size1 = data.Length;
            int vmax = -999;
            int ind_max = 0;
            for (int i = 0; i < size1-1; i++)
            {
                if (data[i] > vmax)
                {
                    vmax=data[i];
                    ind_max=i;
                }
            }
            return ind_max;
        }

        // Arg min
        private int l_argmin(int[] data)
        {
            // Returns the index of the first smallest value among all entries except the last.
            // Values must be below 999 to be picked; otherwise 0 is returned, the same value
            // detect_bord reports for a rejected edge.
            int size1 = data.Length;
            int vmin = 999;
            int ind_max = 0;
            for (int i = 0; i < size1 - 1; i++)
            {
                if (data[i] < vmin)
                {
                    vmin = data[i];
                    ind_max = i;
                }
            }
            return ind_max;
        }
    }
}
