/*
 * Builds the data for spectral time-series animations from two-column text lists, where each line
 * pairs a name with a date value. gen_in or gen_out write such lists, and convert_phase rewrites
 * one with phases in place of dates. data_anim_dat and data_anim_fits resample each input spectrum
 * onto a common wavelength grid with a spline, then interpolate linearly in date to write one
 * @name.dat per output line. plot_anim, data2image and make_animated_gif turn those @ files into
 * plots, a 16-bit image and an animated GIF. Every path is path concatenated directly with a name,
 * so path needs its trailing separator; each public method logs progress to a TextBox, and most
 * failed checks show a message box and return false.
 */
using System;
using System.IO;
using System.Windows.Forms;

using System.Drawing;

namespace dalsavan
{
    /// <summary>
    /// AnimData keeps no state between calls: its methods create their helpers as locals and are
    /// linked only by the file names they write and read under path.
    /// </summary>
    class AnimData
    {
        /// <summary>
        /// Reads path+entree+".lst" twice: first to check that each non-empty line has exactly two
        /// fields and to count them, then to fill arrays sized from that count. Each date becomes a
        /// phase through Spectro.compute_phase with jd0 and periode. The phases and names go
        /// together to Processing.trie_2entrees, and the result is written to path+sortie+".lst"
        /// with one extra row at each end.
        /// </summary>
        public bool convert_phase(string path, string entree, string sortie, double jd0, double periode, TextBox txtOut)
        {
            try
            {
                // The list name is given without its .lst extension and is appended straight to
                // path.
                string path_entree = path + entree + ".lst";
                if (!File.Exists(path_entree))
                {
                    MessageBox.Show("Le fichier " + path_entree + " est introuvable.", Global.APPLICATION,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                StreamReader sr1 = new StreamReader(path_entree);
                string ligne;
                string[] line;
                // Splitting on spaces and tabs with RemoveEmptyEntries accepts any run of blanks
                // between columns; a line with one or three fields rejects the whole file.
                char[] token = { ' ', '\t' };
                int nombre = 0;
                // The first pass only counts valid lines, so a bad line anywhere aborts before any
                // array is built or anything is written.
                while ((ligne = sr1.ReadLine()) != null)
                {
                    ligne.Trim();
                    if (ligne.Length != 0)
                    {
                        line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                        if (line.Length != 2)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path_entree);
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }
                        nombre++;
                    }
                }
                sr1.Close();
                sr1.Dispose();

                // n1 keeps the first-pass count; the second pass refills nombre in the same order,
                // so both passes must see the same non-empty lines.
                int n1 = nombre;
                string[] name_entree = new string[nombre];
                double[] jd_entree = new double[nombre];
                double[] phase = new double[nombre];

                sr1 = new StreamReader(path_entree);

                nombre = 0;
                while ((ligne = sr1.ReadLine()) != null)
                {
                    ligne.Trim();
                    if (ligne.Length != 0)
                    {
                        line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                        if (line.Length != 2)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path_entree);
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }
                        name_entree[nombre] = Convert.ToString(line[0]);
                        jd_entree[nombre] = Convert.ToDouble(line[1]);
                        nombre++;
                    }
                }
                sr1.Close();
                sr1.Dispose();

                Spectro sp1 = new Spectro();
                for (int i = 0; i < n1; i++)
                {
                    // compute_phase gets each date with the reference date jd0 and the period, so
                    // phase[i] lines up with name_entree[i].
                    phase[i] = sp1.compute_phase(jd_entree[i], jd0, periode);
                }

                Processing pr1 = new Processing();
                // The writes below rely on each name still sitting at the same index as its phase
                // after this call.
                pr1.trie_2entrees(phase, name_entree, true);

                // StreamWriter creates the output or truncates an existing file of that name.
                path_entree = path + sortie + ".lst";
                StreamWriter sw1 = new StreamWriter(path_entree);

                // Appending to txtOut, moving the caret to the end, scrolling and calling
                // Application.DoEvents lets the log repaint while the method runs on the UI
                // thread. The same steps recur throughout the class.
                txtOut.Text = txtOut.Text + "Génération du fichier " + path_entree + "...\r\n"; txtOut.SelectionStart = txtOut.TextLength; txtOut.ScrollToCaret(); Application.DoEvents();

                // The first row repeats the last entry shifted down by one and the final row
                // repeats the first entry shifted up by one, so the list extends past both ends.
                // For example, with phases ending at 0.95 and starting at 0.02, the file opens
                // with -0.05 and closes with 1.02. With an empty list n1 is 0, so phase[n1-1]
                // throws and the catch reports it.
                double value1 = phase[n1-1] - 1.0;
                // Format "0.######" writes at most six decimals and drops trailing zeros, using
                // the current culture's separator.
                ligne = name_entree[n1-1] + " " + value1.ToString("0.######");
                sw1.WriteLine(ligne);

                for (int i = 0; i < n1; i++)
                {
                    ligne = name_entree[i] + " " + phase[i].ToString("0.######");
                    sw1.WriteLine(ligne);
                }

                value1 = phase[0]+ 1.0;
                ligne = name_entree[0] + " " + value1.ToString("0.######");
                sw1.WriteLine(ligne);

                sw1.Flush();
                sw1.Close();

                txtOut.Text = txtOut.Text + "Ok \r\n"; txtOut.SelectionStart = txtOut.TextLength; txtOut.ScrollToCaret(); Application.DoEvents();
            }
            catch (Exception e)
            {
                // Any exception from parsing, file access or indexing is shown with its full text.
                MessageBox.Show("Erreur : " + e.ToString());
            }
            return true;
        }

        public bool data_anim_dat(string path, string in_list, string out_list, double x1, double x2, double pas,
            bool flag_interpol, TextBox txtOut)
        {
            try
            {
                // The swap makes the order of the bounds irrelevant; the grid and the coverage
                // test below assume x1 <= x2.
                if (x1 > x2)
                {
                    double value = x1;
                    x1 = x2;
                    x2 = value;
                }

                int nombre1;
                int i, j;
                string path_entree = path + in_list + ".lst";
                if (!File.Exists(path_entree))
                {
                    MessageBox.Show("Le fichier " + path_entree + " est introuvable.", Global.APPLICATION,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                StreamReader sr1 = new StreamReader(path_entree);
                string ligne;
                string[] line;
                char[] token = { ' ', '\t' };
                nombre1 = 0;
                while ((ligne = sr1.ReadLine()) != null)
                {
                    ligne.Trim();
                    if (ligne.Length != 0)
                    {
                        line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                        if (line.Length != 2)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path_entree);
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }

                        // Parsing the date here makes a malformed number throw in this pass,
                        // before any data file is opened; the value is stored in the next pass.
                        string name = Convert.ToString(line[0]);
                        double val = Convert.ToDouble(line[1]);
                        // Each list name maps to path+name+".dat", a two-column x y text file.
                        string path_data = path + name + ".dat";
                        if (!File.Exists(path_data))
                        {
                            MessageBox.Show("Le fichier " + path_data + " est introuvable.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                        nombre1++;
                    }
                }
                sr1.Close();
                sr1.Dispose();

                int n1 = nombre1;
                // taille and val1 are indexed by list position: taille holds each data file's
                // point count so pass three can size its arrays, and val1 holds the date listed
                // for it.
                int[] taille = new int[nombre1];
                double[] val1 = new double[nombre1];

                sr1 = new StreamReader(path_entree);

                nombre1 = 0;
                int ok1, ok2;
                while ((ligne = sr1.ReadLine()) != null)
                {
                    ligne.Trim();
                    if (ligne.Length != 0)
                    {
                        line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                        if (line.Length != 2)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path_entree);
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }
                        string name = Convert.ToString(line[0]);
                        double val = Convert.ToDouble(line[1]);
                        string path_data = path + name + ".dat";

                        StreamReader sr2 = new StreamReader(path_data);
                        // ok1 and ok2 become 1 once some x is at or below x1 and some x is at or
                        // above x2, so the file must span the whole requested range. For a range
                        // of 6500..6600, a file running 6490..6610 passes and one starting at 6505
                        // fails; the test does not need sorted x.
                        ok1 = ok2 = 0;
                        int nombre2 = 0;
                        while ((ligne = sr2.ReadLine()) != null)
                        {
                            ligne.Trim();
                            if (ligne.Length != 0)
                            {
                                line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                                if (line.Length != 2)
                                {
                                    MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path_entree);
                                    sr1.Close();
                                    sr1.Dispose();
                                    return false;
                                }

                                // valy is not kept in this pass, but a malformed value still
                                // throws here.
                                double valx = Convert.ToDouble(line[0]);
                                double valy = Convert.ToDouble(line[1]);
                                if (valx <= x1) ok1 = 1;
                                if (valx >= x2) ok2 = 1;

                                nombre2++;
                            }
                        }
                        sr2.Close();
                        sr2.Dispose();

                        taille[nombre1] = nombre2;
                        val1[nombre1] = val;
                        nombre1++;
                        // Coverage is tested after the file is read in full; on failure the method
                        // returns before any output file exists.
                        if (ok1 == 0 || ok2 == 0)
                        {
                            MessageBox.Show("Limites (lambda1, lambda2) incorrectes dans le fichier" + path_data, Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }
                    }
                }
                sr1.Close();
                sr1.Dispose();

                // The point count truncates toward zero. For example, x1 = 6500, x2 = 6600 and pas
                // = 0.5 give n = 200 points, from 6500 to 6599.5, so x2 itself is not sampled. If
                // pas exceeds x2 - x1, n is 0 and every output file is created empty.
                int n = (int)((x2 - x1) / pas);
                // y2 has one row per input spectrum, in in_list order to match val1 and taille,
                // and one column per grid point.
                double[,] y2 = new double[n1, n];

                sr1 = new StreamReader(path_entree);

                nombre1 = 0;
                while ((ligne = sr1.ReadLine()) != null)
                {
                    ligne.Trim();
                    if (ligne.Length != 0)
                    {
                        line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                        if (line.Length != 2)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path_entree);
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }
                        string name = Convert.ToString(line[0]);
                        double val = Convert.ToDouble(line[1]);
                        string path_data = path + name + ".dat";

                        StreamReader sr2 = new StreamReader(path_data);
                        // The arrays are sized from the count pass two stored, so the file must
                        // not change between passes. a, b and c are filled by MathLib.spline and
                        // read back by seval.
                        double[] x_data = new double[taille[nombre1]];
                        double[] y_data = new double[taille[nombre1]];
                        double[] a = new double[taille[nombre1]];
                        double[] b = new double[taille[nombre1]];
                        double[] c = new double[taille[nombre1]];
                        int nombre2 = 0;
                        while ((ligne = sr2.ReadLine()) != null)
                        {
                            ligne.Trim();
                            if (ligne.Length != 0)
                            {
                                line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                                if (line.Length != 2)
                                {
                                    MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path_entree);
                                    sr1.Close();
                                    sr1.Dispose();
                                    return false;
                                }

                                double valx = Convert.ToDouble(line[0]);
                                double valy = Convert.ToDouble(line[1]);
                                x_data[nombre2] = valx;
                                y_data[nombre2] = valy;
                                nombre2++;
                            }
                        }
                        sr2.Close();
                        sr2.Dispose();

                        int nombre3 = nombre2;
                        MathLib ml1 = new MathLib();
      
                        // spline runs once per file on all its points, then seval evaluates it at
                        // each grid point; flag_interpol is passed straight through to seval.
                        ml1.spline(nombre3, x_data, y_data, a, b, c);
                        for (int k = 0; k < n; k++)
                        {
                            // Each grid point is recomputed as x1 + k*pas rather than accumulated,
                            // so rounding does not build up along the grid.
                            double x = x1 + k * pas;
                            double value1 = ml1.seval(nombre3, x, x_data, y_data, a, b, c, flag_interpol);
                            y2[nombre1, k] = value1;
                        }
                        nombre1++;
                    }
                }
                sr1.Close();
                sr1.Dispose();

                // For every grid point, val2 is refilled with the input dates and val3 with each
                // spectrum's sampled value there, giving lin_inter one value per date.
                double[] val2 = new double[nombre1];
                double[] val3 = new double[nombre1];
                // out_list is opened without an existence check; a missing file throws into the
                // catch.
                sr1 = new StreamReader(path + out_list + ".lst");
                while ((ligne = sr1.ReadLine()) != null)
                {
                    ligne.Trim();
                    if (ligne.Length != 0)
                    {
                        line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                        if (line.Length != 2)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path_entree);
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }

                        string name = Convert.ToString(line[0]);
                        double val = Convert.ToDouble(line[1]);

                        // Only the first and last input dates are compared, so in_list must list
                        // its spectra in increasing date order for this test and for lin_inter.
                        // With inputs at 100, 105 and 110, an output date of 107 is accepted and
                        // 111 is rejected.
                        if (val < val1[0] || val > val1[nombre1 - 1])
                        {
                            MessageBox.Show("Le jour julien " + val.ToString() + " est hors limites dans le fichier de sortie " + name, Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }

                        StreamWriter sw1;
                        // Output names get an "@" prefix, which plot_anim and data2image add back
                        // when they read the same out_list.
                        string path_data = path + "@" + name + ".dat";
                        sw1 = new StreamWriter(path + "@" + name + ".dat");
                        txtOut.Text = txtOut.Text + "Génération du fichier " + path_data + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        System.Windows.Forms.Application.DoEvents();
                        for (j = 0; j < n; j++)
                        {
                            for (i = 0; i < nombre1; i++)
                            {
                                val2[i] = val1[i];
                                val3[i] = y2[i,j];
                            }
                            // For an output date of 107, with inputs at 105 and 110 whose values
                            // here are 1.0 and 2.0, lin_inter returns 1.0 + (2/5)*1.0 = 1.4.
                            double val4 = lin_inter(nombre1, val, val2, val3);
                            double x = x1 + j * pas;
                            // x is written with ".0000", four decimals and no leading zero below
                            // one, and the value with the default format; each output file gets
                            // exactly n lines.
                            string ligne1 = x.ToString(".0000") + " " + val4.ToString();
                            sw1.WriteLine(ligne1);
                        }
                        sw1.Flush();
                        sw1.Close();

                    }
                }
                sr1.Close();
                sr1.Dispose();

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.ToString());
            }
            return true;
        }

        /// <summary>
        /// Performs the same three-pass resampling and date interpolation as data_anim_dat, but
        /// loads name+Global.FITS spectra with FileIO.ChargeSpectreFits. That call fills
        /// fio1.spectre (column 0 is read as x, column 1 as y) and returns the point count through
        /// its ref argument. Several messages choose French or English from Global.LANGUE.
        /// </summary>
        public bool data_anim_fits(string path, string in_list, string out_list, double x1, double x2, double pas,
            bool flag_interpol, TextBox txtOut)
        {
            try
            {
                if (x1 > x2)
                {
                    double value = x1;
                    x1 = x2;
                    x2 = value;
                }

                int nombre1;
                int i, j;
                string path_entree = path + in_list + ".lst";
                if (!File.Exists(path_entree))
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Le fichier " + path_entree + " est introuvable.", Global.APPLICATION,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("Le fichier " + path_entree + " est introuvable.", Global.APPLICATION,
                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    return false;
                }
                StreamReader sr1 = new StreamReader(path_entree);
                string ligne;
                string[] line;
                char[] token = { ' ', '\t' };
                nombre1=0;
                while ((ligne = sr1.ReadLine()) != null)
                {
                    ligne.Trim();
                    if (ligne.Length != 0)
                    {
                        line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                        if (line.Length != 2)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path_entree);
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }

                        string name = Convert.ToString(line[0]);
                        double val = Convert.ToDouble(line[1]);
                        string path_fits = path + name + Global.FITS;
                        if (!File.Exists(path_fits))
                        {
                            if (Global.LANGUE == "FR")
                            {
                                MessageBox.Show("Le fichier " + path_fits + " est introuvable.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                MessageBox.Show("File " + path_fits + " is not found.", Global.APPLICATION,
                                  MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                           return false;
                        }
                        nombre1++;
                    }
                }
                sr1.Close();
                sr1.Dispose();

                int n1 = nombre1;
                int[] taille = new int[nombre1];
                double[] val1 = new double[nombre1];

                // One FileIO serves every file; its spectre is read right after each
                // ChargeSpectreFits call, before the next file is loaded into the same object.
                FileIO fio1 = new FileIO();
                sr1 = new StreamReader(path_entree);

                nombre1 = 0;
                while ((ligne = sr1.ReadLine()) != null)
                {
                    ligne.Trim();
                    if (ligne.Length != 0)
                    {
                        line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                        if (line.Length != 2)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path_entree);
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }
                        string name = Convert.ToString(line[0]);
                        double val = Convert.ToDouble(line[1]);
                        string path_fits = path + name + Global.FITS;

                        int nombre2 = 0;
                        // nombre2 comes back as the number of points loaded and becomes taille for
                        // this file.
                        fio1.ChargeSpectreFits(path_fits, ref nombre2);
                        // The range test compares x1 and x2 only with the first and last x, so it
                        // assumes x increases. A spectrum from 6490 to 6610 accepts 6500..6600;
                        // one ending at 6595 is rejected.
                        if (x1 < fio1.spectre[0, 0] || x2 > fio1.spectre[nombre2 - 1, 0])
                        {
                            if (Global.LANGUE == "FR")
                            {
                                MessageBox.Show("Limites (lambda1, lambda2) incorrectes dans le fichier" + path_fits, Global.APPLICATION,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                MessageBox.Show("Invalid (lambda1, lambda2) interval in the file " + path_fits, Global.APPLICATION,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }

                        taille[nombre1] = nombre2;
                        val1[nombre1] = val;
                        nombre1++;
                    }
                }
                sr1.Close();
                sr1.Dispose();

                // The grid matches data_anim_dat's: n = (int)((x2 - x1)/pas) points, with the last
                // at x1+(n-1)*pas, below x2.
                int n = (int)((x2 - x1) / pas);
                double[,] y2 = new double[n1, n];

                sr1 = new StreamReader(path_entree);

                nombre1 = 0;
                while ((ligne = sr1.ReadLine()) != null)
                {
                    ligne.Trim();
                    if (ligne.Length != 0)
                    {
                        line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                        if (line.Length != 2)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path_entree);
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }
                        string name = Convert.ToString(line[0]);
                        double val = Convert.ToDouble(line[1]);
                        string path_fits = path + name + Global.FITS;

                        int nombre2 = 0;
                        // Each file is loaded a second time because pass two kept only counts and
                        // dates; both loads must return the same count, since taille sizes the
                        // arrays.
                        fio1.ChargeSpectreFits(path_fits, ref nombre2);

                        double[] x_data = new double[taille[nombre1]];
                        double[] y_data = new double[taille[nombre1]];
                        double[] a = new double[taille[nombre1]];
                        double[] b = new double[taille[nombre1]];
                        double[] c = new double[taille[nombre1]];

                        // Copying out of fio1.spectre gives spline and seval separate x and y
                        // arrays of exactly nombre2 entries.
                        for (i = 0; i < nombre2; i++)
                        {
                            x_data[i] = fio1.spectre[i, 0];
                            y_data[i] = fio1.spectre[i, 1];
                        }
                        int nombre3 = nombre2;
                        MathLib ml1 = new MathLib();

                        ml1.spline(nombre3, x_data, y_data, a, b, c);

                        for (j = 0; j < n; j++)
                        {
                            double x = x1 + j * pas;
                            double value1 = ml1.seval(nombre3, x, x_data, y_data, a, b, c, flag_interpol);
                            y2[nombre1, j] = value1;
                        }
                        nombre1++;

                    }
                }
                sr1.Close();
                sr1.Dispose();

                double[] val2 = new double[nombre1];
                double[] val3 = new double[nombre1];
                sr1 = new StreamReader(path + out_list + ".lst");
                while ((ligne = sr1.ReadLine()) != null)
                {
                    ligne.Trim();
                    if (ligne.Length != 0)
                    {
                        line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                        if (line.Length != 2)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path_entree);
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }

                        string name = Convert.ToString(line[0]);
                        double val = Convert.ToDouble(line[1]);

                        // This is the same date range test as data_anim_dat, so in_list dates must
                        // increase for the first and last to be the bounds.
                        if (val < val1[0] || val > val1[nombre1 - 1])
                        {
                            if (Global.LANGUE == "FR")
                            {
                                MessageBox.Show("Le jour julien " + val.ToString() + " est hors limites dans le fichier de sortie " + name, Global.APPLICATION,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                MessageBox.Show("The Julian day " + val.ToString() + " is out the limit in the output file " + name, Global.APPLICATION,
                               MessageBoxButtons.OK, MessageBoxIcon.Error);                      
                            }
                            
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }

                        StreamWriter sw1;
                        string path_data = path + "@" + name + ".dat";
                        sw1 = new StreamWriter(path + "@" + name + ".dat");
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Génération du fichier " + path_data + "\r\n";
                        }
                        else
                        {
                             txtOut.Text = txtOut.Text + "Synthesis of file " + path_data + "\r\n";
                        }
                        
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        System.Windows.Forms.Application.DoEvents();
                        // Column j of y2 gathers every input spectrum's value at this grid point,
                        // and lin_inter reads off the value at this output's date.
                        for (j = 0; j < n; j++)
                        {
                            for (i = 0; i < nombre1; i++)
                            {
                                val2[i] = val1[i];
                                val3[i] = y2[i, j];
                            }
                            double val4 = lin_inter(nombre1, val, val2, val3);
                            double x = x1 + j * pas;
                            string ligne1 = x.ToString(".0000") + " " + val4.ToString();
                            sw1.WriteLine(ligne1);
                        }
                        sw1.Flush();
                        sw1.Close();

                    }
                }
                sr1.Close();
                sr1.Dispose();

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.ToString());
            }
            return true;
        }

            /// <summary>
            /// Builds the list @@.lst from FITS spectra named name1 to nameN with the Global.FITS
            /// suffix, which data_anim_fits can read with in_list "@@". All N files are checked
            /// first, so a missing one stops the method before anything is written. Each file is
            /// then loaded, and the observation date in its header is converted with Vhelio.date2jd
            /// and written as a "name&lt;i&gt; date" line.
            /// </summary>
            public bool gen_in(string path, string name, int nombre, TextBox txtOut)
        {
            try
            {
                // Numbering runs from 1 to nombre with no zero padding (name9, name10); a nombre
                // of 0 writes an empty list.
                for (int i = 1; i <= nombre; i++)
                {
                    string path1 = path + name + i.ToString() + Global.FITS;
                    if (!File.Exists(path1))
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("L'image " + path1 + " est introuvable.", Global.APPLICATION,
                                  MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("Image " + path1 + " not found.", Global.APPLICATION,
                                 MessageBoxButtons.OK, MessageBoxIcon.Error);                      
                        }

                        return false;
                    }
                }

                // The list name is fixed, so each run overwrites the previous @@.lst in path.
                string path_out = path + "@@.lst";
                StreamWriter sw1 = new StreamWriter(path_out);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Génération du fichier " + path_out + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Synthesis file " + path_out + "\r\n";
                }         
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                FileIO fio1 = new FileIO();
                for (int i = 1; i <= nombre; i++)
                {
                    string path1 = path + name + i.ToString() + Global.FITS;
                    int nombre2 = 0;
                    // A nonzero return from ChargeSpectreFits counts as failure and ends the
                    // method with false.
                    if (fio1.ChargeSpectreFits(path1, ref nombre2) != 0)
                    {
                        return false;
                    }
                                        
                    DateTime date1 = DateTime.Now;
                    // date_obs is parsed by DateTime.Parse in the current culture; a string it
                    // cannot read throws and the catch returns false.
                    date1 = DateTime.Parse(fio1.header_profil.date_obs);
                    string val = date1.Year.ToString();
                    string month = date1.Month.ToString();
                    if (date1.Month < 10) month = "0" + month;
                    string day = date1.Day.ToString();
                    if (date1.Day < 10) day = "0" + day;
                    double hr = date1.Hour;
                    double min = date1.Minute;
                    double sec = date1.Second;
                    // The time of day becomes a day fraction added to the day of the month:
                    // 18:00:00 on the 12th gives 12 + 18/24 = 12.75, which date2jd receives with
                    // the month and year. Only whole seconds are used.
                    double num = hr + min / 60.0 + sec / 3600.0;
                    num = num / 24.0;
                    Vhelio vhelio1 = new Vhelio();
                    double num1 = date1.Day + num;
                    double jd1 = vhelio1.date2jd(num1, Convert.ToInt32(date1.Month), Convert.ToInt32(date1.Year));

                    // Dates use the same "0.######" format as convert_phase and gen_out.
                    string ligne = name + i.ToString() + " " + jd1.ToString("0.######");
                    sw1.WriteLine(ligne);
                }
                sw1.Flush();
               sw1.Close();

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes path+name+".lst" with lines text1, text2, ... paired with dates y1, y1+step, ...
        /// up to y2, and returns the line count through nombre. Passing that count and text to
        /// plot_anim and make_animated_gif lines the frame numbers up with these names.
        /// </summary>
        public bool gen_out(string path, string name, string text, double y1, double y2, double step,
            ref int nombre, TextBox txtOut)
        {
            try
            {
                // The swap allows the bounds in either order; step must still be positive for the
                // loop below to end.
                if (y1 > y2)
                {
                    double v = y1;
                    y1 = y2;
                    y2 = v;
                }

                string path_out = path + name + ".lst";       
                StreamWriter sw1 = new StreamWriter(path_out);
                txtOut.Text = txtOut.Text + "Génération du fichier " + path_out + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // nombre1 starts at 1, so the first name is text1; after the loop it is one past
                // the last number, hence nombre = nombre1 - 1.
                int nombre1 = 1;
                double jd1 = y1;
                // Both bounds are included when reached: y1 = 100, y2 = 101 and step = 0.25 write
                // 100, 100.25, 100.5, 100.75 and 101, and set nombre to 5. The date accumulates by
                // repeated addition, so a step with no exact binary form can push the last value
                // just past y2 and drop it.
                while(jd1 <= y2)
                {
                    string ligne = text + nombre1.ToString() + " " + jd1.ToString("0.######");
                    sw1.WriteLine(ligne);
                    jd1 = jd1 + step;
                    nombre1++;
                }
                nombre = nombre1-1;
                sw1.Flush();
                sw1.Close();

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Interpolates linearly at v over n points with increasing x. The loop stops at the first
        /// i from 1 with x[i] &gt;= v, and the value is taken on the segment x[i-1]..x[i]. For x =
        /// {0, 10, 20}, y = {1, 3, 5} and v = 12, i is 2 and the result is 3 + (2/10)*2 = 3.4; v
        /// equal to x[0] gives y[0]. Callers keep v within x[0]..x[n-1] and need n of at least 2.
        /// </summary>
        private double lin_inter(int n, double v, double[] x, double[] y)
        {
            int i;
            for (i = 1; i < n; i++)
            {
                if (x[i] >= v) break;
            }

            return y[i - 1] + (v - x[i - 1]) / (x[i] - x[i - 1]) * (y[i] - y[i - 1]);
        }

        /// <summary>
        /// Picks three consecutive points ending at the first i from 2 with x[i] &gt;= v, and hands
        /// them with v to MathLib.interpol_3p, which returns the value through val. For x = {0, 1,
        /// 2, 3} and v = 1.5, i is 2 and the points at x 0, 1 and 2 are used; this needs n of at
        /// least 3 and increasing x.
        /// </summary>
        private double quad_inter(int n, double v, double[] x, double[] y)
        {
            int i;
            double val = 0.0;

            for (i = 2; i < n; i++)
            {
                if (x[i] >= v) break;
            }
            double x1 = x[i - 2];
            double x2 = x[i - 1];
            double x3 = x[i];
            double y1 = y[i - 2];
            double y2 = y[i - 1];
            double y3 = y[i];
            MathLib ml1 = new MathLib();
            ml1.interpol_3p(x1, y1, x2, y2, x3, y3, v, ref val);
            return val;
        }

        public bool plot_anim(string path, string path_gnuplot, string out_list, double x1, double x2, double y1, double y2,
            int TailleX, int TailleY, ref int nombre, string titre, TextBox txtOut)
        {
            try
            {
                // Backslashes are doubled only in the path given to the plotting call; the
                // existence check and the log use path unchanged.
                string path2 = path.Replace("\\", "\\\\");

                Spectro sp1 = new Spectro();

                string path1 = path + out_list + ".lst";
                StreamReader sr1 = new StreamReader(path1);
                string ligne;
                string[] line;
                char[] token = { ' ', '\t' };
                int nombre1 = 1;
                while ((ligne = sr1.ReadLine()) != null)
                {
                    ligne.Trim();
                    if (ligne.Length != 0)
                    {
                        line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                        if (line.Length != 2)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path1);
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }

                        string name = Convert.ToString(line[0]);
                        name = "@" + name;
                        double val = Convert.ToDouble(line[1]);
                        string path_data = path + name + ".dat";
                        if (!File.Exists(path_data))
                        {
                            if (Global.LANGUE == "FR")
                            {
                                MessageBox.Show("Le fichier " + path_data + " est introuvable.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                MessageBox.Show("File " + path_data + " is not found.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            
                            return false;
                        }

                        // The title carries the frame number and the date to three decimals: titre
                        // "Star" on the third line dated 105.25 gives "Star (3) - JD = 105.250".
                        string title1 = titre + " (" + nombre1.ToString() + ") - JD = " + val.ToString("0.000");

                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Ecriture du fichier plot " + path + name + ".png \r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Write plot file " + path + name + ".png \r\n";
                        }
                        
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        System.Windows.Forms.Application.DoEvents();

                        if (!sp1.plot_spectre_manu2(path2, path_gnuplot, name, x1, y1, x2, y2, TailleX, TailleY, title1))
                        {
                            return false;
                        }
                        nombre1++;
                    }
                }
                // nombre1 started at 1 and grew once per plotted line, so nombre is the number of
                // plots, which make_animated_gif then takes.
                nombre = nombre1 - 1;
                sr1.Close();
                sr1.Dispose();

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.ToString());
                return false;
            }
            return true;
        }

        public bool data2image(string path, string out_list, string nom_image, double coef, TextBox txtOut)
        {
            try
            {
                int ny = 1;
                string path1 = path + out_list + ".lst";
                StreamReader sr1 = new StreamReader(path1);
                string ligne;
                string[] line;
                char[] token = { ' ', '\t' };
                // Only the first line is read here, to find the file that sets the width; it must
                // be the list's first line and hold two fields.
                ligne = sr1.ReadLine();
                ligne.Trim();
                line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                if (line.Length != 2)
                {
                    MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path1);
                    sr1.Close();
                    sr1.Dispose();
                    return false;
                }

                string name = Convert.ToString(line[0]);
                double val = Convert.ToDouble(line[1]);
                string path_data = path + "@" + name + ".dat";
                if (!File.Exists(path_data))
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Le fichier " + path_data + " est introuvable.", Global.APPLICATION,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("File " + path_data + " is not found.", Global.APPLICATION,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    
                    return false;
                }

                // spectre is passed by ref so ChargeSpectre can hand back the loaded two-column
                // array; nx is its element count divided by two, the number of points.
                double[,] spectre = new double[1, 1];
                FileIO fio1 = new FileIO();
                if (!fio1.ChargeSpectre(path_data, 2, ref spectre))
                {
                    return false;
                }
                int nx = spectre.Length / 2;
                 sr1.Close();
                sr1.Dispose();
                // A spectrum of fewer than two points is rejected before any image is built.
                if (nx < 2)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Taille suivant x incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("Invalid size along x-axis.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }

                path1 = path + out_list + ".lst";
                sr1 = new StreamReader(path1);
                while ((ligne = sr1.ReadLine()) != null)
                {
                    ligne.Trim();
                    if (ligne.Length != 0)
                    {
                        ny++;
                    }
                }
                sr1.Close();
                sr1.Dispose();

                // spectre2 is row-major: pixel j of row r sits at j + r*nombrex, so row r holds
                // the r-th listed spectrum.
                short[] spectre2 = new short[nx * ny];
                int nombrex = nx;
                int nombrey = ny;

                path1 = path + out_list + ".lst";
                sr1 = new StreamReader(path1);
                int nombre = 0;
                while ((ligne = sr1.ReadLine()) != null)
                {
                    ligne.Trim();
                    if (ligne.Length != 0)
                    {
                        line = ligne.Split(token, StringSplitOptions.RemoveEmptyEntries);
                        if (line.Length != 2)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de 2 dans le fichier " + path1);
                            sr1.Close();
                            sr1.Dispose();
                            return false;
                        }

                        name = Convert.ToString(line[0]);
                        val = Convert.ToDouble(line[1]);
                        path_data = path + "@" + name + ".dat";
                        if (!File.Exists(path_data))
                        {
                            if (Global.LANGUE == "FR")
                            {
                                MessageBox.Show("Le fichier " + path_data + " est introuvable.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                MessageBox.Show("File " + path_data + " is not found.", Global.APPLICATION,
                                   MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                           return false;
                        }

                        double[,] spectre1 = new double[1, 1];
                        if (!fio1.ChargeSpectre(path_data, 2, ref spectre1))
                        {
                            return false;
                        }

                        for (int j = 0; j < nombrex; j++)
                        {
                            // Reading spectre1[1, j] takes the loaded array as two rows of points,
                            // with row 1 holding the values; only the first nombrex points of each
                            // file are used.
                            double value1 = spectre1[1, j];
                            // With coef 1000, a value of 1.23456 becomes 1234, 40.5 becomes 40500
                            // and is clamped to 32767, and -40.5 is clamped to -32768. The cast
                            // truncates toward zero, so a scaled value of -1.7 becomes -1.
                            value1 = value1 * coef;
                            short sh;
                            if (value1 > Int16.MaxValue)
                            {
                                sh = Int16.MaxValue;
                            }
                            else if (value1 < Int16.MinValue)
                            {
                                sh = Int16.MinValue;
                            }
                            else
                            {
                                sh = (short)value1;
                            }

                            spectre2[j + nombre * nombrex] = sh;
                        }

                        nombre++;
                    }
                }

                sr1.Close();
                sr1.Dispose();

                FitsUtil fit1 = new FitsUtil();
                string path_out = path + "@" + nom_image + Global.FITS;
                // A nonzero return from writeFits counts as failure; the log line is written only
                // after a successful write.
                if (fit1.writeFits(path_out, spectre2, nombrex, nombrey) != 0)
                {
                    return false;
                }

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ecriture de l'image " + path_out + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Write image " + path_out + "\r\n";
                }
                
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
             }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.ToString());
                return false;
            }
            return true;
        }

        public bool make_animated_gif(string path, string nom, int nombre, int delai, TextBox txtOut)
        {
            try
            {
                for (int i = 1; i <= nombre; i++)
                {
                    string path1 = path + "@" + nom + i.ToString() + ".png";
                    if (!File.Exists(path1))
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("L'image " + path1 + " est introuvable.", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("Image " + path1 + " not found.", Global.APPLICATION,
                                   MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        
                        return false;
                    }
                }
                string path_out = path + "@" + nom + ".gif";
                AnimatedGifEncoder encoder1 = new AnimatedGifEncoder();
                encoder1.Start(path_out);
                encoder1.SetDelay(delai);
                encoder1.SetRepeat(0);

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ecriture du fichier " + path_out + " ...\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Write file " + path_out + " ...\r\n";
                }

                
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
                for (int i = 1; i <= nombre; i++)
                {
                    // One dot is logged per frame before it is added, so the dots show how far
                    // encoding has got.
                    txtOut.Text = txtOut.Text + ".";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                   string path1 = path + "@" + nom + i.ToString() + ".png";
                    // Each PNG is read fully into memory and the Image is built from a
                    // MemoryStream, so the file on disk is not held open the way Image.FromFile
                    // would hold it until disposal.
                    encoder1.AddFrame(Image.FromStream(new MemoryStream(File.ReadAllBytes(path1))));
                }
                // Finish is called once, after every frame has been added.
                encoder1.Finish();
                txtOut.Text = txtOut.Text + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.ToString());
                return false;
            }
        }
    }

}
