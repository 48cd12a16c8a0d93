/*
 * Finds the rows of spectral orders in a flat-field FITS image, follows each order across the
 * detector, and uses the fitted path to straighten one order, remove its background and collapse
 * it into a profile. Find_y_pos2 reads a two-column list of order numbers and rough rows, refines
 * each row by a centroid at the central column, and sets flag 1. load_def_ordre reads the x range
 * and slant, and changes flag 1 into flag 2. track_all_order then fits a degree-5 row polynomial
 * for every flag-2 order, and extract_order works from that polynomial. The ORDRE array and the
 * check marker buffer are shared across these steps, so the calls need that order.
 */
using System;

using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace dalsavan
{
    partial class Eshel
    {
        /// <summary>
        /// Returns false, after a message box, when the flat will not load, its size differs from
        /// defaut, or def_ypos.lst is missing or has a line without exactly two columns. Any
        /// exception, such as a non-integer field or an order number outside ordre, is caught and
        /// reported the same way.
        /// </summary>
        private bool Find_y_pos2(string path, string subpath, string nom_flat, ESHEL defaut, ORDRE[] ordre, int[] check, ref FITS_2D header, TextBox txtOut, StreamWriter FichierCommande)
        {
            try
            {
                string filename;
                FileIO iofits = new FileIO();
                IMAGE img;
                // IMAGE is declared without new, so every field must be assigned before img can be
                // passed by ref to LoadImage; sh and sb come from the defaults.
                img.pic = null;

                img.sh = defaut.sh;
                img.sb = defaut.sb;
                img.date = null;
                img.imax = 0;
                img.jmax = 0;
                img.jd = 0.0;
                img.exposure = 0.0;
                filename = path + nom_flat + Global.FITS;

                if (iofits.LoadImage(filename, ref img, ref header) != true)
                    return false;


                // Pixel offsets below are computed as x + y * imax, so a flat whose size differs
                // from the declared one is rejected before any indexing.
                if (img.imax != defaut.imax || img.jmax != defaut.jmax)
                {
                    if( Global.LANGUE == "FR")
                        MessageBox.Show("La taille (X = " + defaut.imax + ", Y = " + defaut.jmax + ") des images spécifiées n'est pas compatible avec la taille effective.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Size (X = " + defaut.imax + ", Y = " + defaut.jmax + ") of specified images is not compatible with the effective size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }

                // The untouched pixels are kept in p because img.pic is overwritten with the
                // marker image before it is written out.
                int[] p = new int[img.pic.Length];
                img.pic.CopyTo(p, 0); // save orginal image


                int count = 0;
                int taille = 2;
                string[] items;
                string line;
                char[] delimiterChars = { ' ', '\t' };
                // Each non-blank line holds an order number and an approximate row. For example,
                // "34 512" sets ordre[34].pos_y = 512 and flag = 1. A repeated number overwrites
                // the earlier row but is still counted again.
                string filename_in = path + subpath + "def_ypos.lst";
                if (!File.Exists(filename_in))
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Le fichier image d'entrée " + filename_in + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Image input file " + filename_in + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                StreamReader file = new StreamReader(filename_in);
                while ((line = file.ReadLine()) != null)
                {

                    line = line.Trim();
                    if (line.Length != 0)
                    {
                        items = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                        if (items.Length != taille)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de " + taille);
                            file.Close();
                            file.Dispose();
                            return false;
                        }

                        int number = Convert.ToInt32(items[0]);
                        ordre[number].pos_y = Convert.ToInt32(items[1]);
                        ordre[number].flag = 1;
                        count++;

                    }

                }

                file.Close();
                file.Dispose();

                if( Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Nombre d'ordres trouvé : " + count + Environment.NewLine;
                else
                    txtOut.Text = txtOut.Text + "Nomber of orders find : " + count  + Environment.NewLine;

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The command log gets the French wording whatever the interface language is.
                line = "Nombre d'ordres trouvé : " + count;
                FichierCommande.WriteLine(line);

                // Only entries flagged by the list are refined, and only indices 0 to 189 are
                // visited. The centroid is taken at the central column over pos_y-8..pos_y+8 (17
                // rows). For example, with imax 2048 and pos_y 512, it uses column 1024 and rows
                // 504..520.
                for (int i = 0; i < 190; i++)
                {
                    if (ordre[i].flag == 1)
                    {
                        double pos_y = 0.0;
                        calc_cdg_y(p, img.imax, img.jmax, img.imax / 2, ordre[i].pos_y - 8, ordre[i].pos_y + 8, ref pos_y);
                        // Adding 0.5 before truncation rounds a positive centroid to the nearest
                        // row: 511.6 becomes 512.
                        ordre[i].pos_y = (int)(pos_y + 0.5);
                        if( Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Ordre #" + i + " - Position : " + ordre[i].pos_y + Environment.NewLine;
                        else
                        txtOut.Text = txtOut.Text + "Order #" + i + " - Position : " + ordre[i].pos_y + Environment.NewLine;
               
                        line = "Ordre #" + i + " - Position : " + ordre[i].pos_y;
                        FichierCommande.WriteLine(line);
                    }
                }

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();


                // Draws the outline of a 7x7 square of value 32000 around each refined position at
                // the central column. The k loop draws the rows pos_y±3 and the j loop draws the
                // columns cx±3.
                for (int i = 0; i < 190; i++)
                {
                    int cx = img.imax / 2;
                    if (ordre[i].flag == 1)
                    {
                        for (int k = -3; k <= 3; k++)
                        {
                            int n = cx + k + (ordre[i].pos_y + 3) * img.imax;
                            check[n] = 32000;
                            n = cx + k + (ordre[i].pos_y - 3) * img.imax;
                            check[n] = 32000;
                        }
                        for (int j = -3; j <= 3; j++)
                        {
                            int n = cx - 3 + (ordre[i].pos_y + j) * img.imax;
                            check[n] = 32000;
                            n = cx + 3 + (ordre[i].pos_y + j) * img.imax;
                            check[n] = 32000;
                        }


                    }
                }

                defaut.imax = img.imax;
                defaut.jmax = img.jmax;

                filename = path + "check" + Global.FITS;
                if( Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Image de contôle (position verticale des ordres) : " + filename + Environment.NewLine;
                else
                    txtOut.Text = txtOut.Text + "Control image (orders vertical position) : " + filename + Environment.NewLine;

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The marker buffer replaces the image pixels, so the control file reuses the
                // flat's dimensions and FITS header.
                check.CopyTo(img.pic, 0);
                if (!iofits.writeFits32(filename, img, header))
                    return false;

                return true;



            }
            catch (Exception ex)
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Erreur : " + ex);
                else
                    MessageBox.Show("Error : " + ex);

                return false;
            }

        }

        /// <summary>
        /// Computes the intensity-weighted mean row over rows y1..y2 inclusive at column x. It
        /// returns false as soon as a row falls outside 0..jmax-1 and then leaves pos_y untouched.
        /// A zero total gives 0.0. For example, rows 10, 11 and 12 with intensities 1, 2 and 1 give
        /// 44 / 4 = 11.0.
        /// </summary>
        public bool calc_cdg_y(int[] p, int imax, int jmax, int x, int y1, int y2, ref double pos_y)
        {
            int j;
            double I;
            double sum_I = 0.0;
            double sum = 0.0;

            for (j = y1; j <= y2; j++)
            {
                if (j >= 0 && j < jmax)
                {
                    I = p[x + j * imax];
                    sum_I = sum_I + (j * I);
                    sum = sum + I;
                }
                else
                {
                    return false;
                }
            }

            if (sum == 0.0) pos_y = 0.0;
            else
                pos_y = sum_I / sum;

            return true;
        }

        /// <summary>
        /// Computes the same centroid, but first subtracts a local background from each pixel. The
        /// background is the hmedian of a seven-slot array filled from columns x-1, x and x+1 two
        /// rows above y1 and two rows below y2; slots not set stay 0. The window rows are
        /// range-checked, but the background rows are read directly.
        /// </summary>
        private bool calc_cdg_y2(int[] p, int imax, int jmax, int x, int y1, int y2, ref double pos_y)
        {
            int j;
            double I;

            double sum_I = 0.0;
            double sum = 0.0;
            int[] value = new int[3 * 2 + 1];

            value[0] = p[x + (y1 - 2) * imax];
            value[1] += p[x + 1 + (y1 - 2) * imax];
            value[3] += p[x - 1 + (y1 - 2) * imax];
            value[4] += p[x + (y2 + 2) * imax];
            value[5] += p[x + 1 + (y2 + 2) * imax];
            value[6] += p[x - 1 + (y2 + 2) * imax];

            Processing clProc = new Processing();
            int luminance = clProc.hmedian(ref value);

            for (j = y1; j <= y2; j++)
            {
                if (j >= 0 && j < jmax)
                {
                    // After the background is removed, net values can be negative, and they still
                    // enter both sums.
                    I = p[x + j * imax] - luminance;
                    sum_I = sum_I + (j * I);
                    sum = sum + I;
                }
                else
                {
                    return false;
                }
            }

            if (sum == 0.0) pos_y = 0.0;
            else
                pos_y = sum_I / sum;

            return true;
        }

        /// <summary>
        /// Reads path + nom + ".lst", in which each non-blank line holds four columns: order
        /// number, min_x, max_x and slant in degrees. For example, "34 100 1900 0.5" fills those
        /// fields of ordre[34]. Only orders already at flag 1 are promoted to flag 2, so an order
        /// that was not located earlier stays out of tracking. A missing file throws, is caught,
        /// and gives false.
        /// </summary>
        public bool load_def_ordre(string path, string nom, ORDRE[] ordre)
        {
            try
            {
                int taille = 4;
                string[] items;
                string line;

                char[] delimiterChars = { ' ', '\t' };

                string filename_in = path + nom + ".lst";

                StreamReader file = new StreamReader(filename_in);
                while ((line = file.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length != 0)
                    {
                        items = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                        if (items.Length != taille)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de " + taille);
                            file.Close();
                            file.Dispose();
                            return false;
                        }

                        int number = Convert.ToInt32(items[0]);
                        ordre[number].min_x= Convert.ToInt32(items[1]);
                        ordre[number].max_x = Convert.ToInt32(items[2]);
                        if (ordre[number].flag == 1) ordre[number].flag = 2;
                        // double.TryParse uses the current culture, which is why the message
                        // points to the decimal separator setting.
                        if (!double.TryParse(items[3], out ordre[number].slant))
                        {
                            MessageBox.Show("Le type de données dans le fichier " + filename_in + " n'est pas compatible (vérifier les paramètres régionaux pour le . et le ,)", "Reshel", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                    }

                }

                file.Close();
                file.Dispose();


                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }

        }



        /// <summary>
        /// Loads the flat again and tracks each flag-2 order from min_order to max_order inclusive,
        /// with a window height of 8 rows. It stops at the first order whose fit fails.
        /// </summary>
        public bool track_all_order(string path, string nom_flat, ESHEL param_init, int[] check, int wide_y, ORDRE[] ordre, ref FITS_2D header, TextBox txtOut)
        {
            try
            {

                // As in Find_y_pos2, the struct must be fully assigned before it is passed by ref.
                IMAGE img;
                img.pic = null;
                img.date = null;
                img.imax = 0;
                img.jmax = 0;
                img.jd = 0.0;
                img.exposure = 0.0;
                img.sh = param_init.sh;
                img.sb = param_init.sb;

                FileIO iofits = new FileIO();
                string filename = path + nom_flat + Global.FITS;
                if (iofits.LoadImage(filename, ref img, ref header) != true)
                    return false;

                int[] p = new int[img.pic.Length];
                img.pic.CopyTo(p, 0); // save orginal image

                for (int i = param_init.min_order; i <= param_init.max_order; i++)
                {
                    if (ordre[i].flag == 2)
                    {
                        if (!track_order(p, img.imax, img.jmax, check, 8, ordre, i, txtOut))
                            return false;
                    }
                }

                return true;

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }

        }

        /// <summary>
        /// Follows order n outward from the central column. It goes right from cx to max_x-1, then
        /// left from cx-1 to min_x-1, and each walk restarts at pos_y. At each column it takes the
        /// background-corrected centroid in cur_y±wide_y/2. A point is kept when the truncated
        /// centroid lies within 5 rows of cur_y, and the window then moves to it, so the track can
        /// follow a curved order. A rejected column leaves cur_y unchanged.
        /// </summary>
        public bool track_order(int[] p, int imax, int jmax, int[] check, int wide_y, ORDRE[] ordre, int n, TextBox txtOut)
        {

            int cx = imax / 2;
            int x;
            int cur_y = 0;
            int num = 0;
            double y_in = 0;

            // With min_x-1 ≤ cx ≤ max_x, the two walks together visit max_x-min_x+1 columns. For
            // example, min_x 100, max_x 1900 and cx 1024 give 876 + 925 = 1801.
            int max_point = Math.Abs(ordre[n].max_x - ordre[n].min_x + 1);
            double[] px = new double[max_point];
            double[] py = new double[max_point];
            double[] W = new double[max_point];

            num = 0;
            cur_y = ordre[n].pos_y;

            for (x = cx; x < ordre[n].max_x; x++)
            {
                calc_cdg_y2(p, imax, jmax, x, cur_y - wide_y / 2, cur_y + wide_y / 2, ref y_in);
                if (Math.Abs((int)y_in - cur_y) <= 5)
                {
                    px[num] = x;
                    py[num] = y_in;
                    W[num] = 1;
                    cur_y = (int)(y_in + 0.5);

                    // Accepted centroids are marked 10000 in the check buffer, after a bounds
                    // test.
                    if (x >= 0 && x < imax && cur_y >= 0 && cur_y < jmax)
                        check[x + cur_y * imax] = 10000;

                    num++;
                }
            }

            cur_y = ordre[n].pos_y;
            for (x = cx - 1; x >= ordre[n].min_x - 1; x--)
            {
                calc_cdg_y2(p, imax, jmax, x, cur_y - wide_y / 2, cur_y + wide_y / 2, ref y_in);
                if (Math.Abs((int)y_in - cur_y) <= 5)
                {
                    px[num] = x;
                    py[num] = y_in;
                    W[num] = 1;
                    cur_y = (int)(y_in + 0.5);

                    if (x >= 0 && x < imax && cur_y >= 0 && cur_y < jmax)
                        check[x + cur_y * imax] = 10000;

                    num++;
                }
            }


            // The fit is least squares with degree 5 and unit weights. The returned sd is kept as
            // the order's rms.
            MathUtil clMath = new MathUtil();

            double sd = 0.0;
            int degree = 5;
            double[] A = new double[degree + 1];
            num = max_point;
            for (x = 0; x <= degree; x++)
                A[x] = 0.0;


            if (!clMath.fitPoly(num, degree, px, py, W, A, ref sd))
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Problème d'ajustement de l'ordre " + n, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    MessageBox.Show("Problem for fit order " + n, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return false;
            }

            // A[0] is the constant term, so the row at column x is the sum of A[j]·x^j, as
            // evaluated below.
            for (x = 0; x <= degree; x++)
                ordre[n].poly_order[x] = A[x];

            ordre[n].rms_order = sd;


            // Draws the fitted curve at 32000 from min_x-1 to max_x-2. Where it lands on a tracked
            // point, it overwrites the 10000 mark.
            for (x = ordre[n].min_x - 1; x < ordre[n].max_x - 1; x++)
            {
                double pos_y = 0;
                for (int j = 0; j <= degree; j++)
                {
                    pos_y = pos_y + ordre[n].poly_order[j] * (Math.Pow((double)x, (double)j));
                }

                cur_y = (int)(pos_y + 0.5);
                if (x >= 0 && x < imax && cur_y >= 0 && cur_y < jmax)
                    check[x + cur_y * imax] = 32000;

            }

            return true;

        }



        /// <summary>
        /// Straightens order n column by column into p2, subtracts a background fitted on two
        /// inter-order rows, and shears the rows by the order's slant. It then sums a band of
        /// wide_y rows into profil with l_add or l_opt. With test3 set, it also writes a marked
        /// copy to p3. It returns false on a user stop, a bad background row, a failed fit or an
        /// exception.
        /// </summary>
        private bool extract_order(int[] p, int imax, int jmax, int n, ORDRE[] ordre, ESHEL param_init, int[] p2, int[] p3, int imax2, int jmax2, double[,] profil, int mode_interpol, TextBox txtOut)
        {
            int x, j, cur_y;
            double incline;
            double pos_y;
            int wy1, wy2;
            MathUtil clMath;
            double[] px;
            double[] py;
            double[] W;
            int num;
            int degree;
            double sd;
            double mean;
            double[] A;
            double[] A2;
            double SD;
            int min_x, max_x, line, mode;
            bool flag_continue = true;


            try
            {

                int eps_y = 5;
                Interpol clInterpol = new Interpol();
                for (x = 0; x < imax - 1; x++)
                {


                    Application.DoEvents();
                    // The stop flag is checked once per column, and DoEvents just before lets a
                    // click on the form set it.
                    if (Form1.StopPgm)
                    {
                        if( Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Arrêt utilisateur." + Environment.NewLine;
                        else
                        txtOut.Text = txtOut.Text + "User stop." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();

                        return false;
                    }

                    // eps_y is the highest power summed, so this evaluates the same degree-5 row
                    // polynomial as track_order.
                    pos_y = 0.0;
                    for (j = 0; j <= eps_y; j++)
                    {
                        pos_y = pos_y + ordre[n].poly_order[j] * (Math.Pow((double)x, (double)j));
                    }


                    // The column is shifted by the fitted row minus the reference row. For
                    // example, pos_y 512 and a fitted 518.3 give a shift of -6.3.
                    incline = pos_y - ordre[n].pos_y;
                    translate_col_eshel(p, imax, jmax, x, -incline, ordre, n, p2, imax2, jmax2, mode_interpol);



                }


                int min_y1, max_y1, min_y2, max_y2;

                // min_y2 lies half the gap to order n+1 below the centre row of p2. When n+1 is
                // not tracked, the gap to n-1 is used instead. This needs ordre[n-1] and
                // ordre[n+1] to exist. For example, jmax2 100 with rows 512 and 472 gives 50 - 20
                // = 30.
                if (ordre[n + 1].flag == 2)
                {

                    min_y2 = jmax2 / 2 - (ordre[n].pos_y - ordre[n + 1].pos_y) / 2;
                }
                else
                {
                    min_y2 = jmax2 / 2 - (ordre[n - 1].pos_y - ordre[n].pos_y) / 2;

                }
                // max_y2 mirrors this on the other side. For example, ordre[n-1].pos_y 556 gives
                // 50 + 22 = 72.
                if (ordre[n - 1].flag == 2)
                {
                    max_y2 = jmax2 / 2 + (ordre[n - 1].pos_y - ordre[n].pos_y) / 2;
                }
                else
                {
                    max_y2 = jmax2 / 2 + (ordre[n].pos_y - ordre[n + 1].pos_y) / 2;

                }

                if (min_y2 < 0 || max_y2 < 0)
                {
                    if( Global.LANGUE == "FR")
                        MessageBox.Show("Impossible d'extraire l'ordre (opération de soustraction du fond) : " + (n + 1), Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Unable to extract order (background soustraction operation) : " + (n + 1), Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }


                clMath = new MathUtil();
                int max_point = Math.Abs(ordre[n].max_x - ordre[n].min_x + 1);
                px = new double[max_point];
                py = new double[max_point];
                W = new double[max_point];

                degree = 5;

                // The mean of row min_y2 over min_x-1..max_x-2, plus 1000, sets a cutoff, and only
                // pixels below it are fitted. For example, a mean of 300 keeps pixels under 1300,
                // so bright intrusions do not bend the background fit.
                mean = 0.0;
                num = 0;
                for (x = ordre[n].min_x - 1; x < ordre[n].max_x - 1; x++)
                {
                    mean = mean + p2[min_y2 * imax2 + x];
                    num++;
                }

                mean = mean / num;
                num = 0;
                mean = mean + 1000;
                for (x = ordre[n].min_x - 1; x < ordre[n].max_x - 1; x++)
                {
                    if (p2[min_y2 * imax2 + x] < mean)
                    {
                        px[num] = x;
                        py[num] = p2[min_y2 * imax2 + x];
                        W[num] = 1;
                        num++;
                    }
                }



                sd = 0.0;
                A = new double[degree + 1];
                for (x = 0; x <= degree; x++)
                    A[x] = 0.0;

                if (!clMath.fitPoly(num, degree, px, py, W, A, ref sd))
                {
                    line = n + 1;
                    if( Global.LANGUE == "FR")
                        MessageBox.Show("Erreur d'ajutement du fond inter-ordre : " + line, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Fitting error during inter-order evaluation : " + line, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }



                // The same cutoff and fit are repeated on row max_y2, and the coefficients go into
                // A2.
                mean = 0.0;
                num = 0;
                for (x = ordre[n].min_x - 1; x < ordre[n].max_x - 1; x++)
                {
                    mean = mean + p2[max_y2 * imax2 + x];
                    num++;
                }

                mean = mean / num;
                num = 0;
                mean = mean + 1000;


                for (x = ordre[n].min_x - 1; x < ordre[n].max_x - 1; x++)
                {
                    if (p2[max_y2 * imax2 + x] < mean)
                    {
                        px[num] = x;
                        py[num] = p2[max_y2 * imax2 + x];
                        W[num] = 1;
                        num++;
                    }
                }


                SD = 0.0;
                A2 = new double[degree + 1];
                for (x = 0; x <= degree; x++)
                    A2[x] = 0.0;


                if (!clMath.fitPoly(num, degree, px, py, W, A2, ref SD))
                {
                    line = n + 1;
                    if( Global.LANGUE == "FR")
                        MessageBox.Show("Erreur d'ajutement du fond inter-ordre : " + line, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Fitting error during inter-order evaluation : " + line, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }


                // For every column, the two background polynomials are averaged, truncated and
                // subtracted from the whole column. For example, 310.4 and 289.8 give 300.
                for (x = 0; x < imax2; x++)
                {
                    double lum = 0;
                    for (j = 0; j <= degree; j++)
                    {
                        lum = lum + A[j] * (Math.Pow((double)x, (double)j));
                    }

                    double lum2 = 0;
                    for (j = 0; j <= degree; j++)
                    {
                        lum2 = lum2 + A2[j] * (Math.Pow((double)x, (double)j));
                    }

                    int lum3 = (int)((lum + lum2) / 2);
                    for (cur_y = 0; cur_y < jmax2; cur_y++)
                    {
                        int c = cur_y * imax2 + x;
                        p2[c] = p2[c] - lum3;
                    }
                }




                // The slant is converted from degrees to radians. Each row is shifted horizontally
                // by ((row+1)-cy)·tan(slant). For example, with slant 1° and cy 50, row 59 moves
                // about +0.175 px, row 39 about -0.175 px, and row 49 not at all.
                double slant = ordre[n].slant * Math.PI / 180.0;

                int cy = jmax2 / 2;
                for (cur_y = 0; cur_y < jmax2; cur_y++)
                {
                    double shift_x = ((cur_y + 1) - cy) * Math.Tan(slant);
                    translate_line_eshel(p2, imax2, jmax2, cur_y, shift_x, mode_interpol);
                }


                // The extraction band is centred on jmax2/2. For example, jmax2 100 and wide_y 20
                // give rows 40..60.
                wy1 = param_init.wide_y;


                min_y1 = jmax2 / 2 - wy1 / 2;
                max_y1 = jmax2 / 2 + wy1 / 2;

                if (!param_init.bin_opt)
                {
                    if (!l_add(p2, imax2, jmax2, min_y1, max_y1, ordre[n].min_x, ordre[n].max_x, profil))
                        return false;

                }
                else
                {
                    if (!l_opt(p2, imax2, jmax2, min_y1, max_y1, ordre[n].min_x, ordre[n].max_x, profil))
                        return false;

                }



                // The diagnostic copy gets value 10000 on rows min_y2-2 and max_y2. Because it is
                // taken after extraction, the marks never reach profil.
                if (param_init.test3)
                {
                    p2.CopyTo(p3, 0);
                    int c1 = min_y2 - 1;
                    int c2 = max_y2 - 1;
                    for (mode = 0; mode < imax2; mode++)
                    {
                        cur_y = (c1 - 1) * imax2 + mode;
                        p3[cur_y] = 10000;
                        cur_y = (c2 + 1) * imax2 + mode;
                        p3[cur_y] = 10000;
                    }
                }


                // Value 20000 marks rows min_y1-2 and max_y1 around the summed band.
                if (param_init.test3)
                {
                    int c1 = min_y1 - 1;
                    int c2 = max_y1 - 1;
                    for (mode = 0; mode < imax2; mode++)
                    {
                        cur_y = (c1 - 1) * imax2 + mode;
                        p3[cur_y] = 20000;
                        cur_y = (c2 + 1) * imax2 + mode;
                        p3[cur_y] = 20000;
                    }
                }


                // Value 30000 marks columns min_x-1 and max_x-1 on every row, which are the limits
                // used for the background fits.
                if (param_init.test3)
                {
                    for (line = 0; line < jmax2; line++)
                    {
                        cur_y = line * imax2 + ordre[n].min_x - 1;
                        p3[cur_y] = 30000;
                        cur_y = line * imax2 + ordre[n].max_x - 1;
                        p3[cur_y] = 30000;
                    }
                }

            }
            catch (Exception ex)
            {
                // A caught exception turns into a false return through flag_continue instead of
                // being thrown.
                MessageBox.Show("Erreur : " + ex);
                flag_continue = false;
            }

            return flag_continue;


        }


    }
}
