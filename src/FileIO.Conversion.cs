/*
 * Converts spectra and images between the program's file formats, renames numbered spectrum series
 * and writes a progress line per file into a caller's TextBox. The indexed batch methods build
 * each name from a path, a generic name and an index, either plain or zero-padded by concat_index
 * or concat_index2. They check that every input file exists before converting any, then load each
 * file and save it again through one FileIO instance, whose loaded state the save reads. Data2Fits
 * writes per-order and full spectra as FITS with a filled header, and loadppm writes a binary PPM
 * as 32-bit FITS. Most failures show a message box and return false or -1.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace dalsavan
{
    partial class FileIO
    {

        /// <summary>
        /// Determine les bornes min et max si spectre calibre 
        /// saute les 20 1eres valeurs et les 20 dernieres valeurs
        /// </summary>
        /// <param name="nom"></param>
        /// <param name="nb_colonne"></param>
        /// <param name="Max"></param>
        /// <param name="Min"></param>
        /// <returns></returns>
        public bool SpectreMinMax2(string nom, int nb_colonne, ref double Max, ref double Min)
        {
            try
            {
                // These starting values come back unchanged when no line falls inside the window
                // below. The window is empty when the file has 41 or fewer non-empty lines, giving
                // Max = -1E10 and Min = 1E10 with a true result.
                double max = -1E10;
                double min = 1E10;

                int i = 0;
                StreamReader srFile;
                string LigneLue;
                string[] tst;
                char[] sep = { ' ', '\t' };

                // The first pass only counts non-empty lines and checks the column count on every
                // line. The count is needed before the second pass can tell which lines are within
                // 20 of the end.
                int nb_lines = 0;
                srFile = new StreamReader(nom);
                while ((LigneLue = srFile.ReadLine()) != null)
                {
                    LigneLue = LigneLue.Trim();
                    // Blank or whitespace-only lines are skipped and do not count toward nb_lines,
                    // so they shift neither end of the window.
                    if (LigneLue.Length != 0)
                    {
                        // Spaces and tabs both separate columns, and RemoveEmptyEntries lets runs
                        // of them count as a single separator.
                        tst = LigneLue.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                        if (tst.Length != nb_colonne)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de " + nb_colonne.ToString());
                            srFile.Close();
                            srFile.Dispose();
                            return false;
                        }

                        nb_lines++;
                    }
                }
                srFile.Close();
                srFile.Dispose();

                // The file is reopened because StreamReader cannot rewind here. The index i again
                // counts only non-empty lines, so it matches the count from the first pass.
                i = 0;
                srFile = new StreamReader(nom);
                while ((LigneLue = srFile.ReadLine()) != null)
                {
                    LigneLue = LigneLue.Trim();
                    if (LigneLue.Length != 0)
                    {
                        tst = LigneLue.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                        if (tst.Length != nb_colonne)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de " + nb_colonne.ToString());
                            srFile.Close();
                            srFile.Dispose();
                            return false;
                        }

                        // Only lines with index 21 to nb_lines - 21 are used. For example, with
                        // nb_lines = 100, i runs from 21 to 79, so 59 values are used, the first
                        // 21 lines and the last 20 are skipped.
                        if ((i > 20) && (i < (nb_lines - 20)))
                        {
                            double x = Convert.ToDouble(tst[0]);
                            // Only the second column is compared, so with nb_colonne below 2 this
                            // index throws and the catch returns false.
                            double y = Convert.ToDouble(tst[1]);
                            if (y > max) max = y;
                            if (y < min) min = y;
                        }
                        i++;
                    }
                }
                srFile.Close();
                srFile.Dispose();

                Max = max;
                Min = min;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Conversion format fits avec header specifique en fits standard
        /// </summary>
        /// <param name="nom_in"></param>
        /// <param name="nom_out"></param>
        /// <param name="header"></param>
        /// <param name="txtOut"></param>
        /// <returns></returns>
        public bool ConvertFitsToFits(string nom_in, string nom_out, ref FITS_2D header, TextBox txtOut)
        {
            // The exception handler covers loading, writing and the UI updates. A false result
            // from LoadImage or writeFits32 returns without a message here.
            try
            {
                FileIO fileIO = new FileIO();

                // The IMAGE fields are set before the call because it is passed by ref. LoadImage
                // is expected to replace the pixel buffer and dimensions from the input file.
                IMAGE img;
                img.pic = null;
                img.date = null;
                img.imax = 0;
                img.jmax = 0;
                img.jd = 0.0;
                img.exposure = 0.0;
                img.sh = 4095;
                img.sb = 0;

                // The header filled by LoadImage is the one written into the output, so keywords
                // read from the input file carry over to the standard FITS file.
                if (!LoadImage(nom_in, ref img, ref header))
                    return false;

                if (!writeFits32(nom_out, img, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "Conversion : " + nom_in + "  ->  " + nom_out + Environment.NewLine;
                else
                    txtOut.Text += "Convert : " + nom_in + "  ->  " + nom_out + Environment.NewLine;

                // Moving the caret to the end and scrolling keeps the newest line visible.
                // DoEvents lets the window repaint between files of a long batch.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts the series generic_in with indices 1 to n into generic_out1 to generic_outn.
        /// Input indices are zero-padded to three digits when flag_format is true and to four when
        /// it is false. Output indices are never padded. With generic_in "img" and i = 7, the input
        /// is img007 or img0007, and the output is generic_out + "7". The header passed by ref
        /// holds whatever the last loaded file left in it.
        /// </summary>
        public bool Convert_Index(string path, string generic_in, string generic_out, int n, bool flag_format, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                FileIO fileIO = new FileIO();

                // The first loop only checks that every file exists, so a missing file stops the
                // run before any output is written. With n below 1, both loops are skipped and the
                // method returns true.
                for (int i = 1; i <= n; i++)
                {
                    string nom_in;
                    if (flag_format)
                        nom_in = path + concat_index(generic_in, i) + Global.FITS;
                    else
                        nom_in = path + concat_index2(generic_in, i) + Global.FITS;

                    if (!System.IO.File.Exists(nom_in))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier " + nom_in + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("File " + nom_in + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                // The second loop rebuilds each name the same way as the first loop, so both loops
                // must stay in step on padding and extension.
                for (int i = 1; i <= n; i++)
                {
                    string nom_in;
                    if (flag_format)
                        nom_in = path + concat_index(generic_in, i) + Global.FITS;
                    else
                        nom_in = path + concat_index2(generic_in, i) + Global.FITS;

                    // The IMAGE is reset for every file so that no field from the previous file
                    // carries into the next load.
                    IMAGE img;
                    img.pic = null;
                    img.date = null;
                    img.imax = 0;
                    img.jmax = 0;
                    img.jd = 0.0;
                    img.exposure = 0.0;
                    img.sh = 4095;
                    img.sb = 0;

                    if (!LoadImage(nom_in, ref img, ref header))
                        return false;

                    string nom_out = path + generic_out + i.ToString() + Global.FITS;

                    // The write goes through a separate FileIO instance, while the load uses this
                    // instance. The image and header are passed explicitly, so the write does not
                    // depend on state inside either instance.
                    if (!fileIO.writeFits32(nom_out, img, header))
                        return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Conversion : " + nom_in + "  ->  " + nom_out + Environment.NewLine;
                    else
                        txtOut.Text += "Convert : " + nom_in + "  ->  " + nom_out + Environment.NewLine;

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Conversion format ISIS au format FITS 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="generic_in"></param>
        /// <param name="generic_out"></param>
        /// <param name="n"></param>
        /// <param name="txtOut"></param>
        /// <returns></returns>
        public bool ConvertFormat(string path, string generic_in, string generic_out, int n, bool flag, TextBox txtOut)
        {
            // Converts between two-column .dat spectra and FITS spectra. When flag is true, the
            // direction is .dat to FITS, and when false, FITS to .dat. When n is 1 or more, files
            // 1 to n are converted with plain, unpadded indices. When n is 0 or negative, one file
            // named without an index is converted.
            try
            {
                FileIO fileIO = new FileIO();

                if (n >= 1)
                {
                    // Both existence loops finish before the text box is cleared, so a missing
                    // file leaves the previous log untouched and writes nothing.
                    if (flag)
                    {
                        for (int i = 1; i <= n; i++)
                        {
                            string nom_in = path + generic_in + i.ToString() + ".dat";

                            if (!System.IO.File.Exists(nom_in))
                            {
                                if (Global.LANGUE == "FR")
                                    MessageBox.Show("Le fichier " + nom_in + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                else
                                    MessageBox.Show("File " + nom_in + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 1; i <= n; i++)
                        {
                            string nom_in = path + generic_in + i.ToString() + Global.FITS;

                            if (!System.IO.File.Exists(nom_in))
                            {
                                if (Global.LANGUE == "FR")
                                    MessageBox.Show("Le fichier " + nom_in + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                else
                                    MessageBox.Show("File " + nom_in + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                        }
                    }


                    // The log is cleared only once every input is known to exist. Each converted
                    // file then adds one line, and a final "Ok." closes the log.
                    txtOut.Text = "";

                    if (flag)
                    {
                        for (int i = 1; i <= n; i++)
                        {
                            int nb = 0;
                            string nom_in = path + generic_in + i.ToString() + ".dat";
                            // Loading and saving both run on fileIO, and the save is given only
                            // the name and the point count. The data written is therefore what
                            // this load placed in that instance.
                            if (fileIO.ChargeSpectre(nom_in, 2, ref nb) != 0) return false;

                            // The header state is cleared after each .dat load and before the FITS
                            // save, so keywords left by an earlier file do not carry into this
                            // output.
                            fileIO.clear_header_profil();   // efface le Header du fichier courant

                            string nom_out = path + generic_out + i.ToString() + Global.FITS;
                            if (fileIO.SauveSpectreFits(nom_out, nb) != 0) return false;

                            if (Global.LANGUE == "FR")
                                txtOut.Text += "Conversion : " + nom_in + " -> " + nom_out + Environment.NewLine;
                            else
                                txtOut.Text += "Convert : " + nom_in + " -> " + nom_out + Environment.NewLine;
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                        }
                    }
                    else
                    {
                        for (int i = 1; i <= n; i++)
                        {
                            int nb = 0;
                            string nom_in = path + generic_in + i.ToString() + Global.FITS;
                            // No header clear is done in this direction, because loading a FITS
                            // file is expected to supply its own header state.
                            if (fileIO.ChargeSpectreFits(nom_in, ref nb) != 0) return false;


                            string nom_out = path + generic_out + i.ToString() + ".dat";
                            if (fileIO.SauveSpectre(nom_out, nb) != 0) return false;

                            if (Global.LANGUE == "FR")
                                txtOut.Text += "Conversion : " + nom_in + " -> " + nom_out + Environment.NewLine;
                            else
                                txtOut.Text += "Convert : " + nom_in + " -> " + nom_out + Environment.NewLine;
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                        }
                    }
                }
                else
                {
                    // In the single-file case, no existence check is made first. A missing file is
                    // left to the load call, which then returns non-zero or throws into the catch.
                    txtOut.Text = "";

                    if (flag)
                    {
                        int nb = 0;
                        string nom_in = path + generic_in + ".dat";
                        if (fileIO.ChargeSpectre(nom_in, 2, ref nb) != 0) return false;

                        fileIO.clear_header_profil();   // efface le Header du fichier courant

                        string nom_out = path + generic_out + Global.FITS;
                        if (fileIO.SauveSpectreFits(nom_out, nb) != 0) return false;

                        if (Global.LANGUE == "FR")
                            txtOut.Text += "Conversion : " + nom_in + " -> " + nom_out + Environment.NewLine;
                        else
                            txtOut.Text += "Convert : " + nom_in + " -> " + nom_out + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    else
                    {
                        int nb = 0;
                        string nom_in = path + generic_in + Global.FITS;
                        if (fileIO.ChargeSpectreFits(nom_in, ref nb) != 0) return false;

                        string nom_out = path + generic_out + ".dat";
                        // The single-file FITS to .dat path saves with SauveSpectre_noformat,
                        // while the indexed path above uses SauveSpectre.
                        if (fileIO.SauveSpectre_noformat(nom_out, nb) != 0) return false;

                        if (Global.LANGUE == "FR")
                            txtOut.Text += "Conversion : " + nom_in + " -> " + nom_out + Environment.NewLine;
                        else
                            txtOut.Text += "Convert : " + nom_in + " -> " + nom_out + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                }

                txtOut.Text += "Ok. " + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Renames a FITS spectrum series by rewriting the files with indices first_index to n as
        /// generic_out1, generic_out2 and so on, counted by k. For example, first_index 3 and n 5
        /// turn inputs 3, 4 and 5 into outputs 1, 2 and 3. The existence check always covers
        /// indices 1 to n, whatever first_index is. When first_index is greater than n, nothing is
        /// written, but "Ok." is still logged.
        /// </summary>
        public bool RenommeSpectre(string path, string generic_in, string generic_out, int first_index, int n, ref FITS header, TextBox txtOut)
        {
            try
            {
                FileIO fileIO = new FileIO();

                for (int i = 1; i <= n; i++)
                {
                    string nom_in = path + generic_in + i.ToString() + Global.FITS;
                    if (!System.IO.File.Exists(nom_in))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier " + nom_in + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("File " + nom_in + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                txtOut.Text = "";
                int k = 1;
                for (int i = first_index; i <= n; i++)
                {
                    int nb = 0;
                    string nom_in = path + generic_in + i.ToString() + Global.FITS;
                    // readFits_Bess fills the header by ref, and it fills nb and the instance's
                    // spectre array. The header read here is the one written to the new name.
                    if (!fileIO.readFits_Bess(nom_in, ref nb, ref header)) return false;

                    string nom_out = path + generic_out + k.ToString() + Global.FITS;

                    float[] f = new float[nb];
                    // Only the flux column, spectre[j, 1], is copied into the output array,
                    // narrowed to float. The wavelength scale travels in the header instead.
                    for (int j = 0; j < nb; j++) f[j] = (float)fileIO.spectre[j, 1];

                    if (fileIO.writeFits_Bess(nom_out, f, header) != 0) return false;

                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Renomme : " + nom_in + " -> " + nom_out + Environment.NewLine;
                    else
                        txtOut.Text += "Rename : " + nom_in + " -> " + nom_out + Environment.NewLine;
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    k++;
                }


                txtOut.Text += "Ok. " + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Concat d'un index avec 3 charactères pour l'indice
        /// </summary>
        /// <param name="nom"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public string concat_index(string nom, int n)
        {
            // Builds the name followed by the index padded to three digits, so "img" with 7 gives
            // "img007" and with 42 gives "img042". An index of 1000 or more fails every test and
            // returns an empty string. A negative index takes the first branch, so -5 gives
            // "img00-5".
            string chaine = "";

            if (n < 10)
                chaine = nom.Trim() + "00" + n.ToString();
            else if (n < 100)
                chaine = nom.Trim() + "0" + n.ToString();
            else if (n < 1000)
                chaine = nom.Trim() + n.ToString();

            return chaine;
        }

        /// <summary>
        /// Concat d'un index avec 4 charactères pour l'indice
        /// </summary>
        /// <param name="nom"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public string concat_index2(string nom, int n)
        {
            // Builds the name followed by the index padded to four digits, so "img" with 7 gives
            // "img0007" and with 123 gives "img0123". An index of 10000 or more returns an empty
            // string.
            string chaine = "";

            if (n < 10)
                chaine = nom.Trim() + "000" + n.ToString();
            else if (n < 100)
                chaine = nom.Trim() + "00" + n.ToString();
            else if (n < 1000)
                chaine = nom.Trim() + "0" + n.ToString();
            else if (n < 10000)
                chaine = nom.Trim() + n.ToString();

            return chaine;
        }

        /// <summary>
        /// Supprime les fichiers intermediaires
        /// </summary>
        /// <param name="generic_name"></param>
        /// <param name="working_path"></param>
        public void DeleteData(string generic_name, string working_path)
        {
            // Deletes generic_name_28.dat through generic_name_54.dat in working_path if they
            // exist. Missing indices are skipped, so the method can be called when only some
            // orders were produced.
            for (int i = 28; i < 55; i++)
            {
                string nom = working_path + generic_name + "_" + i.ToString() + ".dat";
                if (System.IO.File.Exists(nom))
                    System.IO.File.Delete(nom);
            }

        }

        /// <summary>
        /// Conversion format .dat -> .fits en 2 parties, les ordres par ordre et le fichier en absolu
        /// </summary>
        public int Data2Fits(string generic_name, 
            string reponse_name, string transmission_name, bool per_order,
            string working_path, string subpath,
            string nom_objet, double exposure_time, DateTime date, string date_fits, double jd_start, double jd_mid, double jd_hel, string true_exposure, 
            string instrument, string site, string observateur, double longitude, double latitude, double altitude, string resolution_power, double shift, double RV, 
            ref int nb_ordre, ref string gen_out,
            bool flag_normalise, double la1, double la2)
        {
            // A single header struct is reused for every order and for the full spectrum. Every
            // field written below is set again before each write, so no value leaks from one file
            // to the next.
            FITS header;

            try
            {
                int annee, mois, jour;
                string yr, mth, dy;
                double hrs, mnt, scn;
                double jj;
                string total_jd;
                string ordre;
                string nom;

                annee = date.Year;
                yr = annee.ToString();

                mois = date.Month;
                mth = mois.ToString();
                // Month and day are padded to two digits, so month 3 becomes "03". Together with
                // the year, they form a YYYYMMDD block in the output name.
                if (date.Month < 10) mth = "0" + mth;

                jour = date.Day;
                dy = jour.ToString();
                if (date.Day < 10) dy = "0" + dy;

                hrs = date.Hour;
                mnt = date.Minute;
                scn = date.Second;
                // The time of day as a fraction of a day. For 18:00:00, this is 18 / 24 = 0.75.
                jj = ((hrs + (mnt / 60.0) + (scn / 3600.0)) / 24.0); // jj en complement au jour

                // The ".000" format drops the leading zero and keeps three decimals, so 0.75
                // becomes ".750", and removing the dot leaves "750". A time that rounds up to a
                // full day gives "1.000", which becomes "1000".
                total_jd = jj.ToString(".000", System.Globalization.CultureInfo.InvariantCulture);
                total_jd = total_jd.Replace(".", "");

                // Builds the output prefix. An object "My Star" observed at 18:00:00 gives
                // "_mystar_YYYYMMDD_750_". Any '*' in the object name becomes '_'.
                ordre = "_" + nom_objet.Replace(" ", "").ToLower() + "_" + yr + mth + dy + "_" + total_jd + "_";
                ordre = ordre.Replace("*", "_");
                int nb = 0;
                // Looks for order files generic_name_26.dat to generic_name_89.dat and converts
                // only those that exist. nb counts the orders written, and that count is returned
                // through nb_ordre.
                for (int i = 26; i < 90; i++)
                {
                    nom = working_path + generic_name + "_" + i.ToString() + ".dat";
                    if (System.IO.File.Exists(nom))
                    {
                        int nb_points = 0;
                        // ChargeSpectre loads into the instance's spectre array, which every later
                        // step reads and replaces. Any load failure returns -1 at once, and orders
                        // already written stay on disk.
                        if (ChargeSpectre(nom, 2, ref nb_points) != 0) return -1;

                        // The response correction runs only when a response name is given and
                        // per_order is false. The order spectrum is copied to spectre2 first,
                        // because loading the response overwrites spectre.
                        if (reponse_name.Length != 0 && !per_order)
                        {
                            double[,] spectre2 = new double[nb_points, 2];
                            for (int j = 0; j < nb_points; j++)
                            {
                                spectre2[j, 0] = spectre[j, 0];
                                spectre2[j, 1] = spectre[j, 1];
                            }
                            int nb2 = nb_points;

                            string rep = working_path + subpath + reponse_name + ".dat";
                            if (ChargeSpectre(rep, 2, ref nb_points) != 0) return -1;
                            int nb3 = nb_points;

                            MathUtil mathUtil = new MathUtil();
                            // spectre2 holds the order data and spectre holds the freshly loaded
                            // response. The result is read back from spectre2, which is then
                            // copied into a new spectre sized for the order's original nb2 points.
                            mathUtil.divise_spectre(spectre2, nb2, spectre, nb3);

                            spectre = new double[nb2, 2];
                            for (int j = 0; j < nb2; j++)
                            {
                                spectre[j, 0] = spectre2[j, 0];
                                spectre[j, 1] = spectre2[j, 1];
                            }
                            nb_points = nb2;
                        }

                        // The transmission curve is divided out in the same way, but it is loaded
                        // from a FITS file in working_path, without subpath. When both names are
                        // given, it is applied after the response.
                        if (transmission_name.Length != 0 && !per_order)
                        {
                            double[,] spectre2 = new double[nb_points, 2];
                            for (int j = 0; j < nb_points; j++)
                            {
                                spectre2[j, 0] = spectre[j, 0];
                                spectre2[j, 1] = spectre[j, 1];
                            }
                            int nb2 = nb_points;

                            string trans = working_path + transmission_name + Global.FITS;
                            if (ChargeSpectreFits(trans, ref nb_points) != 0) return -1;
                            int nb3 = nb_points;

                            MathUtil mathUtil = new MathUtil();
                            mathUtil.divise_spectre(spectre2, nb2, spectre, nb3);

                            spectre = new double[nb2, 2];
                            for (int j = 0; j < nb2; j++)
                            {
                                spectre[j, 0] = spectre2[j, 0];
                                spectre[j, 1] = spectre2[j, 1];
                            }
                            nb_points = nb2;
                        }

                        // Shifts below 0.0001 in magnitude are treated as zero and skipped. For
                        // example, 0.00005 * 10000 = 0.5 truncates to 0.
                        if ((int)(shift * 10000) != 0)
                        {
                            MathUtil mathUtil = new MathUtil();
                            mathUtil.translate_spectre(spectre, nb_points, shift);
                        }

                        string fullname = working_path + ordre + (i).ToString() + Global.FITS;
                        header.bitpix = -32;
                        header.naxis = 1;
                        header.naxis1 = nb_points;
                        header.naxis2 = 0;
                        header.crval1 = spectre[0, 0];
                        // The step is taken as linear between the first and last wavelengths. For
                        // 1001 points from 6500 to 6600, cdelt1 = 100 / 1000 = 0.1. The formula
                        // needs at least two points.
                        header.cdelt1 = (spectre[nb_points - 1, 0] - spectre[0, 0]) / (nb_points - 1);  
                        header.objname = nom_objet;
                        header.date_obs = date_fits;
                        header.exptime = exposure_time;
                        header.bss_inst = instrument;
                        header.bss_site = site;
                        header.bss_typical_resolution = resolution_power;
                        header.bss_resolution = "";
                        header.bss_wave_resolution = "";
                        if (resolution_power != "")
                            header.resolution = Convert.ToDouble(resolution_power);      // pour le R
                        else
                            header.resolution = 0;      // pour le R

                        header.observer = observateur;
                        header.cunit1 = "Angstrom";
                        header.ctype1 = "Wavelength";
                        header.bunit = "";
                        header.btype = "";
                        header.o_cal = "";
                        header.s_cal = "";
                        header.q_cal = 0;
                        header.origin = "";

                        header.crpix1 = 1;

                        header.bss_vhel = Math.Round(RV,3);
                        header.bss_cosm = "Removed";
                        header.bss_tell = "None";
                        header.bss_norm = "None";
                        // Each order file records the full prefix in bss_ord. The full-spectrum
                        // header below leaves this field empty.
                        header.bss_ord = ordre;

                        header.version = Global.VERSION;
                        header.comment1 = "Generated by ISIS software";
                        header.comment2 = "";

                        header.objra = "";
                        header.objdec = "";
                        header.objbmag = 0;
                        header.objvmag = 0;
                        header.sptype = "";
                        header.objrv = 0;

                        // The Julian dates are stored rounded to four decimals, and the radial
                        // velocity above to three.
                        header.jd_obs = Math.Round(jd_start,4);
                        header.jd_mid = Math.Round(jd_mid,4);
                        header.jd_hel = Math.Round(jd_hel,4);
                        header.exptime2 = true_exposure;

                        header.longitude = longitude;
                        header.latitude = latitude;
                        header.altitude = altitude;

                        float[] f = new float[nb_points];
                        // Only the flux column goes into the file. The wavelength axis is
                        // described by crval1, cdelt1 and crpix1 = 1.
                        for (int j = 0; j < nb_points; j++) f[j] = (float)spectre[j, 1];

                        FitsUtil fitsUtil = new FitsUtil();
                        // The write goes through a separate FitsUtil instance, and its result is
                        // not checked. An order counts in nb once this call is reached.
                        fitsUtil.writeFits_Bess(fullname, f, header);

                        nb += 1;
                    }

                }

                // nb_ordre is set before the full-spectrum step, so the caller gets the order
                // count even when no _full.dat file exists.
                nb_ordre = nb;

                // The combined spectrum follows the same response, transmission and shift steps as
                // the orders. It can also be normalised, and it is saved both as FITS and as .dat.
                nom = working_path + generic_name + "_full.dat";
                if (System.IO.File.Exists(nom))
                {
                    int nb_points = 0;
                    if (ChargeSpectre(nom, 2, ref nb_points) != 0) return -1;

                    if (reponse_name.Length != 0 && !per_order)
                    {
                        double[,] spectre2 = new double[nb_points, 2];
                        for (int j = 0; j < nb_points; j++)
                        {
                            spectre2[j, 0] = spectre[j, 0];
                            spectre2[j, 1] = spectre[j, 1];
                        }
                        int nb2 = nb_points;

                        string rep = working_path + subpath + reponse_name + ".dat";
                        if (ChargeSpectre(rep, 2, ref nb_points) != 0) return -1;
                        int nb3 = nb_points;

                        MathUtil mathUtil = new MathUtil();
                        mathUtil.divise_spectre(spectre2, nb2, spectre, nb3);

                        spectre = new double[nb2, 2];
                        for (int j = 0; j < nb2; j++)
                        {
                            spectre[j, 0] = spectre2[j, 0];
                            spectre[j, 1] = spectre2[j, 1];
                        }
                        nb_points = nb2;
                    }

                    if (transmission_name.Length != 0 && !per_order)
                    {
                        double[,] spectre2 = new double[nb_points, 2];
                        for (int j = 0; j < nb_points; j++)
                        {
                            spectre2[j, 0] = spectre[j, 0];
                            spectre2[j, 1] = spectre[j, 1];
                        }
                        int nb2 = nb_points;

                        string trans = working_path + transmission_name + Global.FITS;
                        if (ChargeSpectreFits(trans, ref nb_points) != 0) return -1;
                        int nb3 = nb_points;

                        MathUtil mathUtil = new MathUtil();
                        mathUtil.divise_spectre(spectre2, nb2, spectre, nb3);

                        spectre = new double[nb2, 2];
                        for (int j = 0; j < nb2; j++)
                        {
                            spectre[j, 0] = spectre2[j, 0];
                            spectre[j, 1] = spectre2[j, 1];
                        }
                        nb_points = nb2;
                    }

                    MathUtil mathUtil2 = new MathUtil();
                    if ((int)(shift * 10000) != 0)
                    {
                        mathUtil2.translate_spectre(spectre, nb_points, shift);
                    }

                    if (flag_normalise)
                        mathUtil2.normalise_spectre(spectre, nb_points, la1, la2);

                    string fullname = working_path + ordre + "full" + Global.FITS;
                    header.bitpix = -32;
                    header.naxis = 1;
                    header.naxis1 = nb_points;
                    header.naxis2 = 0;
                    header.crval1 = spectre[0,0];
                    header.cdelt1 = (spectre[nb_points - 1, 0] - spectre[0, 0]) / (nb_points-1);
                    header.objname = nom_objet;
                    header.date_obs = date_fits;
                    header.exptime = exposure_time;
                    header.bss_inst = instrument;
                    header.bss_site = site;
                    // Here bss_typical_resolution is left empty, while the order files store
                    // resolution_power in it.
                    header.bss_typical_resolution = "";
                    header.bss_resolution = "";
                    header.bss_wave_resolution = "";
                    if (resolution_power != "")
                        header.resolution = Convert.ToDouble(resolution_power);      // pour le R
                    else
                        header.resolution = 0;      // pour le R

                    header.observer = observateur;
                    header.cunit1 = "Angstrom";
                    header.ctype1 = "Wavelength";
                    header.bunit = "";
                    header.btype = "";
                    header.o_cal = "";
                    header.s_cal = "";
                    header.q_cal = 0;
                    header.origin = "";

                    header.crpix1 = 1;

                    header.bss_vhel = Math.Round(RV,3);
                    header.bss_cosm = "Removed";
                    header.bss_tell = "None";
                    header.bss_norm = "None";
                    header.bss_ord = "";

                    header.version = Global.VERSION;
                    header.comment1 = "Generated by ISIS software";
                    header.comment2 = "";

                    header.objra = "";
                    header.objdec = "";
                    header.objbmag = 0;
                    header.objvmag = 0;
                    header.sptype = "";
                    header.objrv = 0;

                    header.jd_obs = Math.Round(jd_start,4);
                    header.jd_mid = Math.Round(jd_mid,4);
                    header.jd_hel = Math.Round(jd_hel,4);
                    header.exptime2 = true_exposure;

                    header.longitude = longitude;
                    header.latitude = latitude;
                    header.altitude = altitude;

                    float[] f = new float[nb_points];
                    for (int j = 0; j < nb_points; j++) f[j] = (float)spectre[j, 1];

                    FitsUtil fitsUtil = new FitsUtil();
                    fitsUtil.writeFits_Bess(fullname, f, header);

                    fullname = working_path + ordre + "full" + ".dat";
                    // The .dat copy is saved from the corrected, shifted and possibly normalised
                    // spectre, with the same prefix as the FITS file.
                    this.SauveSpectre(fullname, nb_points);

                    // gen_out is set only when the full spectrum exists, so otherwise the caller's
                    // value stays unchanged.
                    gen_out = ordre;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Deletes every file directly in path whose name starts with '@' or with '#'.
        /// Subdirectories are not searched, and a file that cannot be deleted throws to the caller,
        /// since no try block is used.
        /// </summary>
        public void delete_tempo_file(string path)
        {
            // Delete '@*.*'
            string[] filePaths = Directory.GetFiles(path, "@*.*", SearchOption.TopDirectoryOnly);
            foreach (string fp in filePaths)
            {
                File.Delete(fp);
            }

            filePaths = Directory.GetFiles(path, "#*.*", SearchOption.TopDirectoryOnly);
            foreach (string fp in filePaths)
            {
                File.Delete(fp);
            }
        }

        /// <summary>
        /// Reads path + nom_in + ".ppm" as a binary P6 image and stores the sum of red, green and
        /// blue per pixel. It fills header and buffer by ref and writes the result as path +
        /// nom_out + FITS. There is no try block, so parse and read errors propagate to the caller.
        /// A wrong magic or maximum value returns false without a message.
        /// </summary>
        public bool loadppm(string path, string nom_in, string nom_out, ref IMAGE buffer, ref FITS_2D header)
        {
            string nom = path + nom_in + ".ppm";
            if (!System.IO.File.Exists(nom))
            {
                MessageBox.Show("Le fichier " + nom + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            System.IO.BinaryReader binary = new BinaryReader(new FileStream(nom, FileMode.Open));
            // The header must read exactly "P6", one separator, the width, a space, the height,
            // one separator, then 255 or 65535 and one more character. Comment lines or extra
            // whitespace break this parse.
            if (binary.ReadChar() != 'P' || binary.ReadChar() != '6')
            {
                binary.Close();
                return false;
            }

            binary.ReadChar();  // ' '

            // taille en x
            string naxis1 = "";
            char c;
            while ((c = binary.ReadChar()) != ' ')
            {
                naxis1 += c.ToString();
            }

            // taille en y
            string naxis2 = "";
            // The height is read digit by digit. The first non-digit ends it and is consumed,
            // which also skips the separator before the maximum value.
            while ((c = binary.ReadChar()) >= '0' && c <= '9')
            {
                naxis2 += c.ToString();
            }

            // check 8 bits ou 16 bits
            int type_data = 0;
            // A first digit of '2' requires "255" and selects 8-bit samples. Any other first
            // character is consumed and must be followed by "5535", as in "65535", which selects
            // 16-bit samples.
            if (binary.ReadChar() == '2')
            {
                type_data = 1;  // 8bits
                if (binary.ReadChar() != '5' || binary.ReadChar() != '5')
                {
                    binary.Close();
                    return false;
                }
            }
            else
            {
                type_data = 2;  // 16bits
                if (binary.ReadChar() != '5' || binary.ReadChar() != '5' || binary.ReadChar() != '3' || binary.ReadChar() != '5')
                {
                    binary.Close();
                    return false;
                }
            }
            // Consumes the single character after the maximum value, so the next byte read is the
            // first pixel sample.
            binary.ReadChar();  // '\n'

            int taille_x = Int32.Parse(naxis1);
            int taille_y = Int32.Parse(naxis2);

            // on mets en forme le header
            header.naxis = 2;
            header.naxis1 = taille_x;
            header.naxis2 = taille_y;

            header.bitpix = 32;
            header.bscale = 1.0;
            header.bzero = 0.0;
            header.bin1 = 1;
            header.bin2 = 1;
            header.date_obs = "";
            header.date_end = "";
            header.exptime = 0;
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

            buffer.pic = null;
            buffer.date = null;
            buffer.imax = taille_x;
            buffer.jmax = taille_y;
            buffer.jd = 0.0;
            buffer.exposure = 0.0;
            buffer.sh = 4095;
            buffer.sb = 0;

            // valeur 32 bits
            buffer.pic = new int[taille_x * taille_y];

            if (type_data == 1)
            {
                for (int i = 0; i < taille_y; i++)
                {
                    // Rows are stored bottom-up, so the first row of the file goes to the last row
                    // of the buffer. With taille_y = 3, file row 0 starts at index 2 * taille_x.
                    int iy = (taille_y - i - 1) * taille_x;

                    for (int j = 0; j < taille_x; j++)
                    {
                        int index = iy + j;

                        int r = binary.ReadByte();
                        int g = binary.ReadByte();
                        int b = binary.ReadByte();

                        // The sum of three 8-bit samples ranges from 0 to 765.
                        buffer.pic[index] = r + g + b;
                    }
                }
            }
            else
            {
                for (int i = 0; i < taille_y; i++)
                {
                    int iy = (taille_y - i - 1) * taille_x;

                    for (int j = 0; j < taille_x; j++)
                    {
                        int index = iy + j;

                        byte[] b = binary.ReadBytes(2);
                        // PPM stores 16-bit samples big-endian. Reversing the two bytes gives the
                        // order BitConverter reads on a little-endian machine. Each sum of three
                        // samples ranges from 0 to 196605.
                        Array.Reverse(b);
                        int r = BitConverter.ToUInt16(b, 0);

                        b = binary.ReadBytes(2);
                        Array.Reverse(b);
                        int g = BitConverter.ToUInt16(b, 0);

                        b = binary.ReadBytes(2);
                        Array.Reverse(b);
                        int bb = BitConverter.ToUInt16(b, 0);

                        buffer.pic[index] = r + g + bb;
                    }
                }
            }

            binary.Close();

            nom = path + nom_out + Global.FITS;
            // The image is written with the 32-bit header set above. Its bitpix of 32 matches the
            // int pixel buffer.
            if (!this.writeFits32(nom, buffer, header))
                return false;

            return true;
        }
    }
}
