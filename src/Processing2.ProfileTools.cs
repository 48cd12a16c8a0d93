/*
 * Provides the image and spectrum operations of Processing2, each driven by file names under a
 * directory and reporting progress in a WinForms TextBox. dithering2D puts a numbered series of
 * FITS images, moved by offsets read from shift.lst, onto a finer grid by area-weighted spreading.
 * DivFit fits a nine-term surface with MathLib to selected pixels and passes it to
 * Processing.DivImg. Most l_* methods load a profile into the spectre array of a FileIO instance
 * (column 0 wavelength, column 1 intensity), change that array in place and save it through the
 * same instance, so loading must come first and saving last. Every method except test catches
 * exceptions, shows them in a MessageBox and returns false.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace dalsavan
{
    //=================================================================
    // Classe : Processing2
    //=================================================================
    partial class Processing2
    {
        //================================================================
        // Dithering 2D
        // path       : chemin d'acces
        // nom_in     : image in (sans extension)
        // nom_out    : image out (sans extension)
        // resolution : facteur de zoom
        // nb_pic     : nombre d'images
        // ================================================================
        public bool dithering2D(string path, string nom_in, string nom_out, double resolution, int nb_pic, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                // Appends a line, puts the caret at the end and scrolls to it;
                // Application.DoEvents lets the form repaint while the long loops below run.
                txtOut.Text = txtOut.Text + "Dithering... \r\n"; txtOut.SelectionStart = txtOut.TextLength; txtOut.ScrollToCaret(); Application.DoEvents();

                // Each input pixel is spread over a square 1.2 output pixels wide, half-width
                // facteur = 0.6; surface = 1/1.44 scales overlap areas so that a footprint lying
                // fully inside the grid adds a total weight of exactly 1.
                double width2 = (double)1.200;
                double facteur = width2 / 2.0;
                double surface = 1 / (width2 * width2);

                // Zero or negative counts are refused before any file is opened.
                if (nb_pic < 1)
                {
                    MessageBox.Show("Nombre d'images incorrect.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return (false);
                }


                // Vérif cohérence :
                int i;
                string image;
                // Files are named path + nom_in + index + Global.FITS with no zero padding, e.g.
                // img1, img2 … img10, and all of them are checked before any processing starts.
                for (i = 1; i <= nb_pic; i++)
                {
                    image = path + nom_in + i.ToString() + Global.FITS;
                    if (!File.Exists(image))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("L'image " + image + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("Image " + image + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return (false);
                    }
                }


                // Lecture du fichier de décalage shift.lst
                string fichier;
                // shift.lst is read twice: the first pass checks and counts lines so the shift
                // arrays can be sized, the second fills them; the k-th non-empty line holds the X
                // then Y shift of image k.
                fichier = path + "shift.lst";
                int nc;
                nc = 2;
                // Spaces and tabs both separate fields, and RemoveEmptyEntries makes runs of them
                // count as one separator.
                char[] sep = { ' ', '\t' };
                StreamReader sr = new StreamReader(fichier);
                string line;
                StringSplitOptions SPLIT;
                SPLIT = StringSplitOptions.RemoveEmptyEntries;
                int nbLignes = 0;
                string[] tab = null;
                while ((line = sr.ReadLine()) != null)
                {
                    line.Trim();
                    // Only truly empty lines are skipped; a line holding just spaces or tabs
                    // splits into zero fields and fails the two-column check.
                    if (line.Length != 0)
                    {
                        tab = line.Split(sep, SPLIT);
                        if (tab.Length != nc)
                        {
                            MessageBox.Show("Le nombre de colonnes est différent de " + nc.ToString() + "\r\ndans la ligne : " + line + "\r\ndu fichier : " + fichier, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            sr.Close(); sr.Dispose();
                            return (false);
                        }
                        nbLignes++;
                    }
                }
                sr.Close(); sr.Dispose();
                // Exactly one shift line per image is required, so a file with extra or missing
                // lines stops the run here.
                if (nbLignes != nb_pic)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Nombre d'images et le nombre de lignes dans le fichier de décalage est incohérent.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Incoherent number of images and number of lines in shift file.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return (false);
                }

                double[] shift_X;
                double[] shift_Y;
                shift_X = new double[nbLignes];
                shift_Y = new double[nbLignes];

                sr = new StreamReader(fichier);
                nbLignes = 0;
                while ((line = sr.ReadLine()) != null)
                {
                    line.Trim();
                    if (line.Length != 0)
                    {
                        tab = line.Split(sep, SPLIT);
                        if (tab.Length != nc)
                        {
                            MessageBox.Show("Le nombre de colonnes est différent de " + nc.ToString() + "\r\ndans la ligne : " + line + "\r\ndu fichier : " + fichier, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            sr.Close(); sr.Dispose();
                            return (false);
                        }
                        shift_X[nbLignes] = Convert.ToDouble(tab[0]);
                        shift_Y[nbLignes] = Convert.ToDouble(tab[1]);
                        nbLignes++;
                    }
                }
                sr.Close(); sr.Dispose();


                // Lecture de la première image pour connaitre les dimensions n x m :
                string photosource;
                FileIO fio = new FileIO();
                IMAGE img = new IMAGE();
                img.pic = null;
                img.date = null;
                img.imax = 0;
                img.jmax = 0;
                img.jd = 0;
                img.exposure = 0;
                img.sh = 4095;
                img.sb = 0;

                // The first image is read only for its size and mean here; it is read again as k =
                // 1 in the main loop. header is passed by reference into every load, so what
                // LoadImage leaves in it after the last image is what writeFits32 receives.
                photosource = path + nom_in + "1" + Global.FITS;
                if (!fio.LoadImage(photosource, ref img, ref header))
                {
                    return (false);
                }
                int nx_in, ny_in, nt_in, nx_out, ny_out, nt_out, k, l, l_out;
                // Every image of the series is indexed with these dimensions, so all of them must
                // share the first image's width and height.
                nx_in = img.imax;
                ny_in = img.jmax;
                nt_in = nx_in * ny_in;
                // Output dimensions are truncated: 100 x 80 at resolution 1.5 gives 150 x 120, and
                // a width of 101 gives 151, not 152.
                nx_out = (int)(resolution * nx_in);
                ny_out = (int)(resolution * ny_in);
                nt_out = nx_out * ny_out;

                double[] image_out;
                double[] image_poids;
                image_out = new double[nx_out * ny_out];
                // image_out keeps a running weighted mean per output pixel and image_poids the
                // total weight already put into it; pixels no footprint reaches stay 0.
                image_poids = new double[nx_out * ny_out];
                for (i = 0; i < nt_out; i++)
                {
                    image_out[i] = 0;
                    image_poids[i] = 0;
                }

                // Moyenne de la première image :
                double somme1 = 0, sum1;
                // The first image's mean is the reference level that every image of the series is
                // scaled to.
                for (i = 0; i < nt_in; i++)
                {
                    somme1 = somme1 + img.pic[i];
                }
                sum1 = somme1 / nt_in;

                // Intégration des images :
                int x, y, ix_in, iy_in, ix_out, iy_out, ix, iy;
                double dx, dy, x1, y1, x2, y2, S, I, I2;
                // Images are added in order 1..nb_pic, and shift_X[k - 1], shift_Y[k - 1] belong
                // to image k.
                for (k = 1; k <= nb_pic; k++)
                {
                    photosource = path + nom_in + k.ToString() + Global.FITS;
                    if (!fio.LoadImage(photosource, ref img, ref header))
                    {
                        return (false);
                    }
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Traitement de l'image " + photosource + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Process image " + photosource + "\r\n";

                    txtOut.SelectionStart = txtOut.TextLength; txtOut.ScrollToCaret(); Application.DoEvents();
                    //------------------------
                    // Calcul de la moyenne
                    //------------------------
                    double tempo = 0, sum_in, f;
                    for (i = 0; i < nt_in; i++)
                    {
                        tempo = tempo + img.pic[i];
                    }
                    sum_in = tempo / nt_in;
                    // f brings this image's mean to the reference: a mean of 800 against 1000
                    // gives f = 1.25. An image with zero mean makes f infinite or NaN.
                    f = sum1 / sum_in;
                    //-----------------------------
                    // Multiply pic by f
                    //-----------------------------
                    for (iy_in = 0; iy_in < ny_in; iy_in++)
                    {
                        l = iy_in * nx_in;
                        // Output coordinate of the footprint centre for this row; the cell index
                        // is its integer part.
                        dy = resolution * (iy_in + shift_Y[k - 1]) + 0.5;
                        iy_out = (int)dy;
                        for (ix_in = 0; ix_in < nx_in; ix_in++)
                        {
                            I = img.pic[l + ix_in] * f;

                            // Example with resolution 2, ix_in = 3 and shift 0.25: dx = 2 * 3.25 +
                            // 0.5 = 7.0, so ix_out = 7 and the footprint runs from 6.4 to 7.6.
                            dx = resolution * (ix_in + shift_X[k - 1]) + 0.5;
                            ix_out = (int)dx;

                            // Because the footprint spans dx - 0.6 to dx + 0.6 and ix_out is the
                            // integer part of dx, it can only touch cells ix_out - 1 to ix_out +
                            // 1, so this 3 x 3 neighbourhood covers it; cells outside the grid are
                            // skipped.
                            for (iy = -1; iy <= 1; iy++)
                            {
                                y = iy_out + iy;
                                if (y < 0 || y > ny_out - 1)
                                    continue;
                                l_out = y * nx_out;
                                for (ix = -1; ix <= 1; ix++)
                                {
                                    x = ix_out + ix;
                                    if (x < 0 || x > nx_out - 1)
                                        continue;

                                    // Overlap of the footprint with cell [x, x + 1): in the
                                    // example above, cell 6 gets 6.4..7 (0.6) and cell 7 gets
                                    // 7..7.6 (0.6).
                                    x1 = Math.Max(dx - facteur, (double)x);
                                    x2 = Math.Min(dx + facteur, (double)(x + 1));

                                    y1 = Math.Max(dy - facteur, (double)y);
                                    y2 = Math.Min(dy + facteur, (double)(y + 1));

                                    // Cells the footprint misses give x2 <= x1 or y2 <= y1; in the
                                    // example cell 8 gives x1 = 8 and x2 = 7.6, so nothing is
                                    // added and no division by zero weight can occur.
                                    if (x2 > x1 && y2 > y1)
                                    {
                                        // S is the share of the footprint falling in this cell;
                                        // the new mean is (old mean * old weight + S * I) / (old
                                        // weight + S). With mean 100, weight 0.5, I = 200 and S =
                                        // 0.25 the cell becomes 133.33 with weight 0.75.
                                        S = ((x2 - x1) * (y2 - y1)) * surface;
                                        I2 = image_out[l_out + x];
                                        tempo = image_poids[l_out + x];
                                        image_poids[l_out + x] = tempo + S;
                                        image_out[l_out + x] = (I2 * tempo + S * I) / (tempo + S);
                                    }
                                }
                            }
                        }
                    }
                }

                // img is reused as the output image: its pixels are replaced by the new grid and
                // its dimensions by the output size before saving.
                img.pic = new int[nx_out * ny_out];
                img.imax = nx_out;
                img.jmax = ny_out;
                for (i = 0; i < nt_out; i++)
                {
                    // Math.Round rounds midpoints to the nearest even integer by default, so 2.5
                    // becomes 2 and 3.5 becomes 4.
                    img.pic[i] = (int)Math.Round(image_out[i]);
                }

                //----------------------
                // On sauvegarde img
                //----------------------
                string fichier_sortie;
                fichier_sortie = path + nom_out + Global.FITS;
                txtOut.Text = txtOut.Text + "Sauvegarde de l'image " + fichier_sortie + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength; txtOut.ScrollToCaret(); Application.DoEvents();

                // The result is written by writeFits32 with the header taken from the loads; a
                // failed write returns false.
                if (!fio.writeFits32(fichier_sortie, img, header))
                    return (false);





            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e); return (false); }

            return (true);
        }




        //======================================
        // Test 
        //======================================
        public void test()
        {
            // The nine z values lie exactly on the plane z = 100 - 8x + 12y over a 3 x 3 grid, so
            // the four coefficients shown in the box can be checked against those numbers for the
            // terms fmodele builds with M = 4.
            int M = 4;
            int N = 9;
            double[] x = new double[N];
            double[] y = new double[N];
            double[] z = new double[N];

            x[0] = 0.0; y[0] = 0.0; z[0] = 100.0;
            x[1] = 1.0; y[1] = 0.0; z[1] = 92;
            x[2] = 2.0; y[2] = 0.0; z[2] = 84;
            x[3] = 0.0; y[3] = 1.0; z[3] = 112;
            x[4] = 1.0; y[4] = 1.0; z[4] = 104;
            x[5] = 2.0; y[5] = 1.0; z[5] = 96;
            x[6] = 0.0; y[6] = 2.0; z[6] = 124;
            x[7] = 1.0; y[7] = 2.0; z[7] = 116;
            x[8] = 2.0; y[8] = 2.0; z[8] = 108;

            double[] b = new double[N];
            double[,] A = new double[N, M];
            // Unit weights give every point the same influence in the least-squares solve.
            double[] w = new double[N];
            double[] coef = new double[M];

            int i;
            for (i = 0; i < N; i++)
            {
                w[i] = 1.0;
            }
            MathLib m = new MathLib();
            // fmodele has to run first: it fills the design matrix A and right-hand side b that
            // GeneralLeastSquare solves for coef.
            m.fmodele(M, x, y, z, A, b);
            m.GeneralLeastSquare(b, w, A, N, M, coef);

            string MessageTempo = coef[0].ToString() + "  " + coef[1].ToString() + " " + coef[2].ToString() + " " + coef[3].ToString();
            MessageBox.Show(MessageTempo);
        }





        // ------------------------------
        // Division par un fit d'ordre 3
        // ------------------------------
        public bool DivFit(string path, string image, string result, ref FITS_2D header)
        {
            try
            {
                FileIO fio = new FileIO();

                string fichier_entree;
                fichier_entree = path + image + Global.FITS;
                // Every field is set before LoadImage so that photo is fully assigned when it is
                // passed by reference.
                IMAGE photo;
                photo.pic = null;
                photo.date = null;
                photo.imax = 0;
                photo.jmax = 0;
                photo.jd = 0;
                photo.exposure = 0;
                photo.sh = 4095;
                photo.sb = 0;

                if (!fio.LoadImage(fichier_entree, ref photo, ref header))
                    return (false);
                // Vérif amplitude :
                int i, j, l, k;
                int xWidth = photo.imax;
                int yWidth = photo.jmax;
                int nt;

                nt = 0;
                // First pass only counts usable pixels so the point arrays can be sized; border
                // pixels are skipped because their neighbour indices would leave the image.
                for (j = 1; j < yWidth - 1; j++)
                {
                    for (i = 1; i < xWidth - 1; i++)
                    {
                        int val = photo.pic[i + j * xWidth];
                        int dif_i1 = Math.Abs(photo.pic[(i + 1) + j * xWidth] - val);
                        int dif_i2 = Math.Abs(photo.pic[(i - 1) + j * xWidth] - val);
                        int dif_j1 = Math.Abs(photo.pic[i + (j + 1) * xWidth] - val);
                        int dif_j2 = Math.Abs(photo.pic[i + (j - 1) * xWidth] - val);

                        // A pixel is used when its value is above 10 and each of its four
                        // neighbours differs from it by less than 200: 500 with neighbours 450,
                        // 520, 510 and 690 passes, but a neighbour at 720 (difference 220) rejects
                        // it.
                        if (photo.pic[i + j * xWidth] > 10 && dif_i1 < 200 && dif_i2 < 200 && dif_j1 < 200 & dif_j2 < 200) nt += 1;
                    }
                }


                // fit sur l'image ---------------------------------------------------------
                int M = 9;
                double[] x = new double[nt];
                double[] y = new double[nt];
                double[] z = new double[nt];

                k = 0;
                // Second pass applies the same test as the count, so k ends equal to nt; changing
                // one test without the other would make the arrays too short or partly unfilled.
                for (j = 1; j < yWidth - 1; j++)
                {
                    for (i = 1; i < xWidth - 1; i++)
                    {
                        int val = photo.pic[i + j * xWidth];
                        int dif_i1 = Math.Abs(photo.pic[(i + 1) + j * xWidth] - val);
                        int dif_i2 = Math.Abs(photo.pic[(i - 1) + j * xWidth] - val);
                        int dif_j1 = Math.Abs(photo.pic[i + (j + 1) * xWidth] - val);
                        int dif_j2 = Math.Abs(photo.pic[i + (j - 1) * xWidth] - val);

                        if (photo.pic[i + j * xWidth] > 10 && dif_i1 < 200 && dif_i2 < 200 && dif_j1 < 200 & dif_j2 < 200)
                        {
                            // Points carry their pixel column, row and value, which fmodele turns
                            // into rows of the M = 9 model.
                            x[k] = i;
                            y[k] = j;
                            z[k] = (double)photo.pic[i + j * xWidth];
                            k++;
                        }
                    }
                }

                double[] b = new double[nt];
                double[,] A = new double[nt, M];
                double[] w = new double[nt];
                double[] coef = new double[M];

                for (l = 0; l < nt; l++)
                {
                    w[l] = 1.0;
                }
                MathLib m = new MathLib();
                m.fmodele(M, x, y, z, A, b);
                // Unit weights, then the nine coefficients are solved from A and b; SyntheImage
                // then takes those coefficients and photo.
                m.GeneralLeastSquare(b, w, A, nt, M, coef);
                // After this call the code treats photo.pic as the synthetic surface: it is saved
                // as @synthe and its mean is taken below.
                m.SyntheImage(M, photo, coef);

                // Sauvegarde img synthétique
                string fichier_sortie;
                // The synthetic image always uses the fixed name @synthe in path, overwriting any
                // earlier one; DivImg reads it back by that name.
                fichier_sortie = path + "@synthe" + Global.FITS;
                if (!fio.writeFits32(fichier_sortie, photo, header))
                    return (false);

                // Moyenne de l'image
                long S = 0;
                for (j = 0; j < yWidth; j++)
                {
                    for (i = 0; i < xWidth; i++)
                    {
                        S = S + photo.pic[i + j * xWidth];
                    }
                }
                double Mo = S / ((double)xWidth * (double)yWidth);

                Processing im = new Processing();
                // DivImg receives the input name, the synthetic name, the result name and the
                // synthetic image's mean Mo.
                im.DivImg(path, image, "@synthe", result, Mo, ref header);

                return true;
            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e); return (false); }
        }





        //============================================================================
        // Translation du spectre d'une quantité delta_lambda : L_SHIFT    
        // path         : chemin d'accès 
        // nom_in       : fichier de profil de raies (fichier d'entree) sans .dat !!!
        // nom_out      : fichier de profil de raies (fichier de sortie) sans .dat !!!
        // delta_lambda : déplacement en angstroms
        // txtOut       : textBox pour commentaires
        // --------------------------------------------------------------------------------

        public bool l_shift(string path, string nom_in, string nom_out, double delta_lambda, TextBox txtOut)
        {
            try
            {
                // This method reads a text .dat profile through ChargeSpectre, while the other l_*
                // methods read FITS through ChargeSpectreFits; a non-zero return code stops it.
                string nom_fichier = path + nom_in + ".dat";
                FileIO fio = new FileIO();
                MathUtil util = new MathUtil();

                if (File.Exists(nom_fichier))
                {
                    // Lecture du spectre d'entrée        
                    int nb_data = 0;
                    if (fio.ChargeSpectre(nom_fichier, 2, ref nb_data) != 0) return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre d'entrée : " + nom_fichier + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Input spectrum: " + nom_fichier + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // x and y are copies of the loaded columns so that the spline still sees the
                    // original intensities while fio.spectre[i, 1] is overwritten below.
                    double[] x, y, c, d, a;
                    x = new double[nb_data];
                    y = new double[nb_data];
                    c = new double[nb_data];
                    d = new double[nb_data];
                    a = new double[nb_data];

                    int i;
                    for (i = 0; i < nb_data; i++)
                    {
                        x[i] = fio.spectre[i, 0];
                        y[i] = fio.spectre[i, 1];
                    }


                    // spline fills the coefficient arrays c, d and a from x and y; seval needs all
                    // of them to evaluate the curve.
                    util.spline(nb_data, x, y, c, d, a);

                    for (i = 0; i < nb_data; i++)
                    {
                        double lambda;
                        double intensity;
                        // Each output point takes the input value at its own wavelength minus
                        // delta_lambda, so features move by +delta_lambda: with delta_lambda = 2
                        // the value at 6565 comes from 6563. Wavelengths stay unchanged.
                        lambda = fio.spectre[i, 0] - delta_lambda;

                        intensity = util.seval(nb_data, lambda, x, y, c, d, a);

                        fio.spectre[i, 1] = intensity;

                    }

                    //----------------------
                    // On sauvegarde img
                    //----------------------
                    string fichier_sortie;
                    fichier_sortie = path + nom_out + ".dat";

                    // The output keeps the same number of points and the same wavelength column as
                    // the input.
                    fio.SauveSpectre(fichier_sortie, nb_data);
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre de sortie : " + fichier_sortie + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Output spectrum: " + fichier_sortie + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + nom_fichier + " n'est pas trouvé.");
                    return (false);
                }
            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e.Message); return (false); }

            return (true);
        }




        //===============================================================
        // Put d'une valeur du spectre : L_PUT
        // path         : chemin d'accès 
        // nom_in       : fichier de spectre (fichier d'entree) sans extension
        // nom_out      : fichier de spectre (fichier de sortie) sans extension
        // lambda       : en angstroms
        // intensity    : intensité à mettre
        // txtOut       : textBox pour commentaires
        // ---------------------------------------------------------------

        public bool l_put(string path, string nom_in, string nom_out, double lambda, double intensity, TextBox txtOut)
        {
            try
            {

                string nom_fichier_entree;
                nom_fichier_entree = path + nom_in + Global.FITS;

                FileIO fio = new FileIO();

                if (File.Exists(nom_fichier_entree))
                {
                    // Lecture du spectre d'entrée        
                    int nb_data = 0;
                    if (fio.ChargeSpectreFits(nom_fichier_entree, ref nb_data) != 0) return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre d'entrée : " + nom_fichier_entree + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Input spectrum: " + nom_fichier_entree + "\r\n";

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    int i_tempo=0;
                    // Nearest-sample search: min_tempo starts at 1e6, so if every sample is at
                    // least that far from lambda the first sample is written; the strict
                    // comparison keeps the earlier sample on ties, e.g. lambda 6562.25 between
                    // 6562.0 and 6562.5 selects 6562.0.
                    double min_tempo=1000000;

                    for (int i = 0; i < nb_data; i++)
                    {
                        if (Math.Abs(lambda - fio.spectre[i,0])< min_tempo)
                        {
                            min_tempo = Math.Abs(lambda - fio.spectre[i, 0]);
                            i_tempo = i;
                        }
                    }
                    // Only the one nearest sample changes; nothing is interpolated and no sample
                    // is added.
                    fio.spectre[i_tempo,1] = intensity;

                    //----------------------
                    // On sauvegarde img
                    //----------------------
                    string fichier_sortie;
                    fichier_sortie = path + nom_out + Global.FITS;

                    fio.SauveSpectreFits(fichier_sortie, nb_data);
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre de sortie : " + fichier_sortie + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Output spectrum: " + fichier_sortie + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + nom_fichier_entree + " n'est pas trouvé.");
                    return (false);
                }
            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e.Message); return (false); }

            return (true);
        }


        //===============================================================
        // Remplissage du contenu du spectre : L_FILL
        // path         : chemin d'accès 
        // nom_in       : fichier de spectre (fichier d'entree) sans extension
        // nom_out      : fichier de spectre (fichier de sortie) sans extension
        // intensity    : intensité à mettre
        // txtOut       : textBox pour commentaires
        // ---------------------------------------------------------------

        public bool l_fill(string path, string nom_in, string nom_out, double intensity, TextBox txtOut)
        {
            try
            {

                string nom_fichier_entree;
                nom_fichier_entree = path + nom_in + Global.FITS;

                FileIO fio = new FileIO();

                if (File.Exists(nom_fichier_entree))
                {
                    // Lecture du spectre d'entrée        
                    int nb_data = 0;
                    if (fio.ChargeSpectreFits(nom_fichier_entree, ref nb_data) != 0) return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre d'entrée : " + nom_fichier_entree + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Input spectrum: " + nom_fichier_entree + "\r\n";

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // Every intensity becomes the given value while wavelengths are kept, giving a
                    // flat profile on the input's sampling.
                    for (int i = 0; i < nb_data; i++)
                    {
                        fio.spectre[i, 1] = intensity;
                    }

                    //----------------------
                    // On sauvegarde img
                    //----------------------
                    string fichier_sortie;
                    fichier_sortie = path + nom_out + Global.FITS;

                    fio.SauveSpectreFits(fichier_sortie, nb_data);
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre de sortie : " + fichier_sortie + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Output spectrum: " + fichier_sortie + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + nom_fichier_entree + " n'est pas trouvé.");
                    return (false);
                }
            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e.Message); return (false); }

            return (true);
        }


        //===============================================================
        // Transfo du spectre d'un lambda vers lambda*intensity
        // path         : chemin d'accès 
        // nom_in       : fichier de spectre (fichier d'entree) sans extension
        // nom_out      : fichier de spectre (fichier de sortie) sans extension
        // txtOut       : textBox pour commentaires
        // ---------------------------------------------------------------
        public bool l_w2p(string path, string nom_in, string nom_out, TextBox txtOut)
        {
            try
            {

                string nom_fichier_entree;
                nom_fichier_entree = path + nom_in + Global.FITS;

                FileIO fio = new FileIO();

                if (File.Exists(nom_fichier_entree))
                {
                    // Lecture du spectre d'entrée        
                    int nb_data = 0;
                    if (fio.ChargeSpectreFits(nom_fichier_entree, ref nb_data) != 0) return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre d'entrée : " + nom_fichier_entree + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Input spectrum: " + nom_fichier_entree + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    for (int i = 0; i < nb_data; i++)
                    {
                        // Each intensity is multiplied by its own wavelength: 0.5 at 6563 becomes
                        // 3281.5.
                        fio.spectre[i, 1] = fio.spectre[i, 1] * fio.spectre[i, 0];
                    }

                    //----------------------
                    // On sauvegarde img
                    //----------------------
                    string fichier_sortie;
                    fichier_sortie = path + nom_out + Global.FITS;

                    fio.SauveSpectreFits(fichier_sortie, nb_data);
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre de sortie : " + fichier_sortie + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Output spectrum: " + fichier_sortie + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + nom_fichier_entree + " n'est pas trouvé.");
                    return (false);
                }
            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e.Message); return (false); }

            return (true);
        }




        //=============================================================================
        // Effet d'histogramme du spectre : L_HISTO_EFFECT : arguments d'entrée
        // path         : chemin d'accès 
        // nom_in       : fichier de spectre (fichier d'entree) sans extension
        // nom_out      : fichier de spectre (fichier de sortie) sans extension
        // facteur      : pas d'échantillonnage apres barrettes
        // level        : niveau de lumiere dans interstices de barrettes
        // ------------------------------------------------------------------------------
        public bool l_histo_effect(string path, string nom_in, string nom_out, int facteur, double level, TextBox txtOut)
        {
            try
            {
                string nom_fichier;
                nom_fichier = path + nom_in + Global.FITS;

                FileIO fio = new FileIO();
                if (File.Exists(nom_fichier))
                {
                    // Lecture du spectre d'entrée        
                    int nb_data = 0;
                    if (fio.ChargeSpectreFits(nom_fichier, ref nb_data) != 0) return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre d'entrée : " + nom_fichier + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Input spectrum: " + nom_fichier + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();


                    // Calcul taille spectre de sortie.
                    int taille_out = 0;
                    // The count equals nb_data * (2 * facteur + 2) + 1: one level entry plus 2 *
                    // facteur + 1 copies per sample, then a closing entry. With 3 samples and
                    // facteur 1 that is 3 * 4 + 1 = 13; a negative facteur adds no copies.
                    for (int i = 0; i < nb_data; i++)
                    {
                        taille_out++;
                        for (int j = -facteur; j <= facteur; j++)
                        {
                            taille_out++;
                        }
                    }
                    taille_out++;


                    // Remplissage du spectre
                    double[,] spectre_tempo = new double[taille_out, 2];
                    int k = 0;
                    // For each sample, a point at level is followed by the copies of its
                    // intensity, all at that sample's wavelength, so the output repeats
                    // wavelengths to draw a step shape with gaps at level.
                    for (int i = 0; i < nb_data; i++)
                    {
                        spectre_tempo[k, 0] = fio.spectre[i, 0];
                        spectre_tempo[k, 1] = level;
                        k++;
                        for (int j = -facteur; j <= facteur; j++)
                        {
                            spectre_tempo[k, 0] = fio.spectre[i, 0];
                            spectre_tempo[k, 1] = fio.spectre[i, 1];
                            k++;
                        }
                    }
                    // The closing level point uses the last input wavelength; an empty input makes
                    // this index -1 and ends in the catch block.
                    spectre_tempo[k, 0] = fio.spectre[nb_data - 1, 0];
                    spectre_tempo[k, 1] = level;

                    // fio.spectre is replaced by the longer array so that SauveSpectreFits writes
                    // all taille_out points.
                    fio.spectre = new double[taille_out, 2];
                    for (int i = 0; i < taille_out; i++)
                    {
                        fio.spectre[i, 0] = spectre_tempo[i, 0];
                        fio.spectre[i, 1] = spectre_tempo[i, 1];
                    }

                    // Sauvegarde
                    string fichier_sortie;
                    fichier_sortie = path + nom_out + Global.FITS;
                    fio.SauveSpectreFits(fichier_sortie, taille_out);
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre de sortie : " + fichier_sortie + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Output spectrum: " + fichier_sortie + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + nom_fichier + " n'est pas trouvé.");
                    return (false);
                }
            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e.Message); return (false); }

            return (true);
        }



        //===========================================
        // Blackbody : L_BLACKBODY
        // path         : chemin d'accès
        // nom_out      : fichier de spectre (fichier de sortie) sans extension
        // V            : en magnitude
        // BC           : en magnitude
        // T            : en degrés Kelvins
        // flag         : si false en quantum/s/m/m/nm
        //              : si true en ergs/cm/cm/s
        // txtOut       : textBox pour commentaires
        //---------------------------------------------
        public bool l_blackbody(string path, string nom_out, double V, double BC, double T, bool flag, TextBox txtOut)
        {
            try
            {
                FileIO photospectre = new FileIO();
                int taille = 0;
                // 3000 to 10000 inclusive in steps of 1 gives 7001 points, one per wavelength.
                for (double i = 3000; i <= 10000.0; i++)
                {
                    taille++;
                }
                photospectre.spectre = new double[taille, 2];

                // Calcul par pas de 1 de 3000 A à 10000 A
                int index_spectre = 0;
                for (double wl = 3000; wl <= 10000.0; wl++, index_spectre++)
                {
                    // A depends only on V + BC and scales the whole curve: V + BC = 0 gives
                    // 8.46E+34, and each added magnitude multiplies it by 10^-0.4, about 0.398.
                    double A = 8.46E+34 * Math.Pow(10.0, (-0.4) * (V + BC));
                    // For T = 10000 and wl = 5000 the exponent is 1.44e8 / 5e7 = 2.88, so the
                    // bracket is about 17.81 - 1 = 16.81.
                    double B = Math.Pow(T, 4) * Math.Pow(wl, 4) * (Math.Exp(1.44e8 / T / wl) - 1);
                    double P = A / B;

                    double PRO = 1.99E-08 * P / wl; // conversion en quantum/s/m/m/nm
                    // flag selects which of the two computed values is stored; the wavelength
                    // column is the same either way.
                    if (flag == false)
                        photospectre.spectre[index_spectre, 1] = PRO;
                    else
                        photospectre.spectre[index_spectre, 1] = P;

                    photospectre.spectre[index_spectre, 0] = wl;
                }


                string fichier_sortie;
                fichier_sortie = path + nom_out + Global.FITS;

                // No input file is read here; the FileIO instance only holds the generated array
                // for saving.
                photospectre.SauveSpectreFits(fichier_sortie, taille);
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + fichier_sortie + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Output spectrum: " + fichier_sortie + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();


            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e.Message); return (false); }

            return (true);
        }






        //==============================================================================
        // Mise à zéro d'une plage de longueurs d'onde : L_PAD : 
        // path         : chemin d'accès 
        // nom_in       : fichier de spectre (fichier d'entree) sans extension
        // nom_out      : fichier de spectre (fichier de sortie) sans extension
        // lambda1      : Longueur d'onde de début (en angstroms)
        // lambda2      : Longueur d'onde de fin (en angstroms)
        // txtOut       : textBox pour commentaires
        //===============================================================================
        public bool l_pad(string path, string nom_in, string nom_out, double lambda1, double lambda2, TextBox txtOut)
        {
            try
            {
                string nom_fichier;
                nom_fichier = path + nom_in + Global.FITS;

                FileIO fio = new FileIO();


                // The bounds are swapped when given in reverse so the range test below always sees
                // lambda1 <= lambda2.
                if (lambda2 < lambda1)
                {
                    double lambda_tempo;
                    lambda_tempo = lambda2; lambda2 = lambda1; lambda1 = lambda_tempo;
                }

                if (File.Exists(nom_fichier))
                {
                    // Lecture du spectre d'entrée        
                    int nb_data = 0;
                    if (fio.ChargeSpectreFits(nom_fichier, ref nb_data) != 0) return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre d'entrée : " + nom_fichier + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Input spectrum: " + nom_fichier + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    for (int i = 0; i < nb_data; i++)
                    {
                        // Both bounds are inclusive: with 6550 and 6570, samples at exactly 6550
                        // and 6570 are also set to 0.
                        if (fio.spectre[i, 0] >= lambda1 && fio.spectre[i, 0] <= lambda2) fio.spectre[i, 1] = 0;
                    }

                    string fichier_sortie;
                    fichier_sortie = path + nom_out + Global.FITS;
                    fio.SauveSpectreFits(fichier_sortie, nb_data);
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre de sortie : " + fichier_sortie + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Output spectrum: " + fichier_sortie + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + nom_fichier + " n'est pas trouvé.");
                    return (false);
                }
            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e.Message); return (false); }

            return (true);
        }







        //===================================================================
        // Calcul du signal dans une bande : L_BAND 
        // path         : chemin d'accès 
        // nom_in       : fichier de spectre (fichier d'entree) sans extension
        // nom_out      : fichier de spectre (fichier de sortie) sans extension
        // lambda1      : Longueur d'onde de début (en angstroms)
        // lambda2      : Longueur d'onde de fin (en angstroms)
        // txtOut       : textBox pour commentaires
        //=====================================================================
        public bool l_band(string path, string nom_in, string nom_out, double lambda1, double lambda2, TextBox txtOut)
        {
            try
            {
                // Reversed bounds are swapped so the band test below works whichever order they
                // are given in.
                if (lambda2 < lambda1)
                {
                    double lambda_tempo;
                    lambda_tempo = lambda2; lambda2 = lambda1; lambda1 = lambda_tempo;
                }


                string nom_fichier;
                nom_fichier = path + nom_in + Global.FITS;

                FileIO fio = new FileIO();

                if (File.Exists(nom_fichier))
                {
                    // Lecture du spectre d'entrée        
                    int nb_data = 0;
                    if (fio.ChargeSpectreFits(nom_fichier, ref nb_data) != 0) return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre d'entrée : " + nom_fichier + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Input spectrum: " + nom_fichier + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    double somme = 0;
                    int nb = 0;
                    for (int i = 0; i < nb_data; i++)
                    {
                        // Unlike l_pad, both bounds are exclusive here: samples at exactly lambda1
                        // or lambda2 are zeroed and left out of the mean, and everything outside
                        // the band is zeroed in the saved spectrum.
                        if (fio.spectre[i, 0] <= lambda1 || fio.spectre[i, 0] >= lambda2)
                            fio.spectre[i, 1] = 0;
                        else
                        {
                            somme = somme + fio.spectre[i, 1];
                            nb++;
                        }
                    }

                    string fichier_sortie;
                    fichier_sortie = path + nom_out + Global.FITS;
                    // The zeroed spectrum is saved before the mean is reported.
                    fio.SauveSpectreFits(fichier_sortie, nb_data);
                    // Double division: a band holding no samples gives 0 / 0 = NaN, which is
                    // printed rather than raising an exception.
                    double moyenne = somme / nb;
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Spectre de sortie : " + fichier_sortie + "\r\n";
                        txtOut.Text = txtOut.Text + "Signal moyen : " + moyenne.ToString() + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Output spectrum: " + fichier_sortie + "\r\n";
                        txtOut.Text = txtOut.Text + "Mean signal: " + moyenne.ToString() + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                else
                {
                    MessageBox.Show("Erreur : le fichier " + nom_fichier + " n'est pas trouvé.");
                    return (false);
                }
            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e.Message); return (false); }

            return (true);
        }




        //================================================================================
        // Calcul du signal dans une bande sur une série : L_BAND2 
        // path         : chemin d'accès 
        // nom_in       : fichier de spectre (fichier d'entree) sans .fit !!! 
        // nb           : nb images à traiter
        // lambda1      : Longueur d'onde de début (en angstroms)
        // lambda2      : Longueur d'onde de fin (en angstroms)
        // delta_jd     : décalage en HJD
        // delta_mag    : décalage en magnitude
        // phot_out     : nom du fichier de sortie (photométrie pour PHOTOMETRYVI)        
        // txtOut       : textBox pour commentaires
        // ===============================================================================
        public bool l_band2(string path, string nom_in, int nb, double lambda1, double lambda2, double delta_jd, double delta_mag, string phot_out, TextBox txtOut)
        {
            try
            {
                FileIO fio = new FileIO();
                Processing processing = new Processing();

                if (lambda2 < lambda1)
                {
                    double lambda_tempo;
                    lambda_tempo = lambda2; lambda2 = lambda1; lambda1 = lambda_tempo;
                }

                // Test présence des fichiers d'images à traiter
                int q;
                // Files are named path + nom_in + index + Global.FITS, and all nb of them must
                // exist before the output file is created.
                for (q = 1; q <= nb; q++)
                {
                    string file = path + nom_in + q.ToString() + Global.FITS;
                    if (!File.Exists(file))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier " + file + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("File " + file + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return (false);
                    }
                }


                // The photometry file gets one line per spectrum, in input order: shifted date, a
                // space, then magnitude, formatted with the current culture.
                StreamWriter sr = new StreamWriter(path + phot_out + ".dat");

                // Traitement de chaque image
                for (int i = 1; i <= nb; i++)
                {

                    string nom_fichier;
                    nom_fichier = path + nom_in + i.ToString() + Global.FITS;

                    int nb_data = 0;
                    // The same FileIO instance is reused, so spectre and header_profil are read
                    // from it right after each load.
                    if (fio.ChargeSpectreFits(nom_fichier, ref nb_data) != 0) return false;

                    double somme = 0;
                    int nb_points = 0;
                    for (int j = 0; j < nb_data; j++)
                    {
                        // Same exclusive band test as l_band: samples exactly on lambda1 or
                        // lambda2 are not counted.
                        if (!(fio.spectre[j, 0] <= lambda1 || fio.spectre[j, 0] >= lambda2))
                        {
                            somme = somme + fio.spectre[j, 1];
                            nb_points++;
                        }
                    }

                    // Calcul et écriture du point de luminosité :
                    double decalage_jd = fio.header_profil.jd_mid - delta_jd;
                    double moyenne = somme / nb_points;
                    // Magnitude is -2.5 log10 of the band mean plus delta_mag: a mean of 100 gives
                    // -5 + delta_mag, 1000 gives -7.5 + delta_mag; a zero mean gives negative
                    // infinity and an empty band or negative mean gives NaN.
                    double magnitude = (-2.5) * Math.Log10(moyenne) + delta_mag;
                    txtOut.Text = txtOut.Text + nom_fichier + "  ->  (" + decalage_jd.ToString() + "  ,  " + magnitude.ToString() + ")\r\n";
                    string phot_line = decalage_jd.ToString() + " " + magnitude.ToString();
                    sr.WriteLine(phot_line);
                }

                // Flushing and closing writes any buffered lines to disk and releases the file.
                sr.Flush(); sr.Close();
            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e.Message); return (false); }

            return (true);
        }

    }
}
