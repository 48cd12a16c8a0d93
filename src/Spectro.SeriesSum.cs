/*
 * Combines numbered series of spectrum files under a path and prefix, either .dat files through
 * ChargeSpectre and SauveSpectre or FITS files through ChargeSpectreFits and SauveSpectreFits, and
 * writes the results under an output prefix. Five of the six methods follow the same order: check
 * that every input built as path + prefix + index + extension exists, load, combine with
 * Processing.somme_spectre, trim, then save. RenameProfils only loads and re-saves each file under
 * a new prefix. Every step is logged to the caller's TextBox, followed by a pump of the message
 * loop. A failed load, a missing file or any exception ends a method with false.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace dalsavan
{
    partial class Spectro
    {
        /// <summary>
        /// Sums path+entree+1.dat through path+entree+nombre.dat into one spectrum and writes it to
        /// path+sortie.dat. It returns true once the save call has been made, and false on a
        /// missing input, a failed load or an exception. flag_interpol is passed unchanged to every
        /// somme_spectre call.
        /// </summary>
        public bool AddSpectre2_dat(string path, string entree, string sortie, int nombre, bool flag_interpol, TextBox txtOut)
        {
            try
            {
                Processing myprocessing = new Processing();
                FileIO myfileio = new FileIO();
                string fic;

                // Every input is checked before anything is loaded or written, so a missing file
                // aborts with no output at all. For example, nombre = 3 tests entree1.dat,
                // entree2.dat and entree3.dat. When nombre is below 1 this loop does nothing, yet
                // file 1 is still loaded below.
                for (int m = 1; m <= nombre; m++)
                {
                    fic = path + entree + m.ToString() + ".dat";
                    if (!File.Exists(fic))
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("Le fichier " + fic + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("File " + fic + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return false;
                    }
                }

                // This header line is written in French whatever Global.LANGUE holds, unlike the
                // other log lines, which pick French or English.
                txtOut.Text = txtOut.Text + "Somme d'une séquence de spectres" + "\r\n";
                // Putting the caret at the end and scrolling keeps the newest log line in view.
                // DoEvents then lets the box repaint before the blocking file work that follows.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Placeholder only: ChargeSpectre replaces it through the ref parameter, and the
                // loaded array then serves as the running sum for the rest of the method.
                double[,] spectre_inter = new double[1, 1];

                //  Chargement du premier spectre 
                fic = path + entree + "1" + ".dat";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Chargement de :  " + fic + " ...\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Load :  " + fic + " ...\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // On a failed load this method returns false without showing a message of its own.
                if (!myfileio.ChargeSpectre(fic, 2, ref spectre_inter))
                {
                    return false;
                }
                // The first file's point count fixes len_spectre for every later somme_spectre
                // call and for the trimming bounds, so the result keeps that count.
                int len_spectre = spectre_inter.GetLength(1);

                // Starts at 2 because file 1 is already in spectre_inter. Each pass loads one more
                // file into a fresh spectre2.
                for (int m = 2; m <= nombre; m++)
                {

                    double[,] spectre2 = new double[1, 1];

                    //  Chargement du fichier 
                    fic = path + entree + m.ToString() + ".dat";
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Addition de :  " + fic + " ...\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Add :  " + fic + " ...\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (!myfileio.ChargeSpectre(fic, 2, ref spectre2))
                    {
                        return false;
                    }
                    int len_spectre2 = spectre2.GetLength(1);

                    // Mode 0 with the running sum passed first. No value is returned, and the
                    // trimming below reads spectre_inter, so the accumulated result is taken from
                    // that array.
                    myprocessing.somme_spectre(spectre_inter, len_spectre, spectre2, len_spectre2, 0, flag_interpol);

                }

                // recherche les bornes des points pour etre le plus succinct possible 
                int almax = 0;
                // almax skips the leading row-1 values below -31000, then nbpt counts the run of
                // values above -31000 that follows. Both loops stop at index len_spectre - 1, so
                // that last index is never in the kept run, and a value of exactly -31000 ends
                // either loop. Example: row 1 = [-32000, -32000, 5, 7, 9, -32000] gives almax = 2
                // and nbpt = 3, keeping indices 2 to 4.
                int nbpt = 0;
                while (spectre_inter[1, almax] < -31000 && almax < (len_spectre - 1)) almax = almax + 1;
                int almax2 = almax;
                nbpt = 0;
                while (spectre_inter[1, almax2] > -31000 && almax2 < (len_spectre - 1))
                {
                    almax2 = almax2 + 1;
                    nbpt++;
                }
                // Only the kept run is copied, rows 0 and 1 together, shifted so that index almax
                // lands at 0. When nbpt is 0 the array saved has no points.
                double[,] spectre3 = new double[2, nbpt];
                almax2 = 0;
                while (almax2 < nbpt)
                {
                    spectre3[0, almax2] = spectre_inter[0, almax2 + almax];
                    spectre3[1, almax2] = spectre_inter[1, almax2 + almax];
                    almax2 = almax2 + 1;
                }
                // sauvegarde au format .dat 
                fic = path + sortie + ".dat";

                // The output name carries no index, unlike the inputs.
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Sauvegarde de :  " + fic + " ...\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Save :  " + fic + " ...\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                myfileio.SauveSpectre(fic, spectre3);
                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                // Concatenating the exception calls its ToString, so the box shows type, message
                // and stack trace. This text is not chosen by Global.LANGUE.
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sums the FITS series in consecutive groups of nbadd files and writes one file per
        /// complete group as path+sortie+pp+Global.FITS, where pp starts at 1. flag_interpol is
        /// forwarded to each somme_spectre call. All nbspectre inputs are checked for existence
        /// before any group is processed.
        /// </summary>
        public bool copyadd(string path, string entree, string sortie, int nbspectre, int nbadd, bool flag_interpol, TextBox txtOut)
        {

            try
            {
                Processing myprocessing = new Processing();
                FileIO myfileio = new FileIO();
                string fic, fits_input_fileName;

                for (int m = 1; m <= nbspectre; m++)
                {
                    fic = path + entree + m.ToString() + Global.FITS;
                    if (!File.Exists(fic))
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("Le fichier " + fic + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("File " + fic + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return false;
                    }
                }

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Somme par groupes d'une séquence de spectres...\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Sum by grouping a spectra sequence...\r\n";
                }

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // A zero or negative group size becomes 1, which turns each output into a trimmed
                // copy of a single input. Without this the outer loop's step would not move i
                // forward and the loop would not end.
                if (nbadd <= 0) nbadd = 1;
                double[,] spectre_inter = new double[1, 1];

                int len_spectre = 0;
                int almax, nbpt, almax2;
                int pp = 1;

                // Example: nbspectre = 7 and nbadd = 3 gives groups starting at i = 1, 4 and 7.
                // Files 1-3 go to output 1 and files 4-6 to output 2. The group holding only file
                // 7 is summed and trimmed but not saved.
                for (int i = 1; i <= nbspectre; i = i + nbadd)
                {
                    // Reset for each group. After the inner loop they hold the first file's
                    // date_obs and the sum of every exptime in the group.
                    string date_obs = "";
                    Double exptime = 0;
                    int j;
                    // j is declared outside the loop so the save test below can tell whether the
                    // group filled up. The break for k past nbspectre leaves j below nbadd.
                    for (j = 0; j < nbadd; j++)
                    {
                        int k = i + j;
                        if (k > nbspectre)
                        {
                            break;
                        }

                        // The first file of a group replaces spectre_inter through ref, so each
                        // group starts a new sum rather than adding to the previous group's.
                        if (j == 0)
                        {
                            //  Chargement du premier spectre 
                            fits_input_fileName = path + entree + k.ToString() + Global.FITS;

                            if (!myfileio.ChargeSpectreFits(fits_input_fileName, ref spectre_inter))
                            {
                                return false;
                            }
                            len_spectre = spectre_inter.GetLength(1);

                            // Read from header_profil right after the group's first load. Later
                            // loads in the group contribute only their exptime.
                            date_obs = myfileio.header_profil.date_obs;
                            exptime = myfileio.header_profil.exptime;
                        }
                        else
                        {
                            double[,] spectre2 = new double[1, 1];

                            //  Chargement du fichier 
                            fits_input_fileName = path + entree + k.ToString() + Global.FITS;

                            if (!myfileio.ChargeSpectreFits(fits_input_fileName, ref spectre2))
                            {
                                return false;
                            }
                            int len_spectre2 = spectre2.GetLength(1);

                            // Exposure times add across the group; for example, three files with
                            // exptime 60 give 180.
                            exptime = exptime + myfileio.header_profil.exptime;
                            // The group sum accumulates in spectre_inter, bounded by the length of
                            // the group's first file.
                            myprocessing.somme_spectre(spectre_inter, len_spectre, spectre2, len_spectre2, 0, flag_interpol);
                        }

                    }

                    // recherche les bornes des points pour etre le plus succinct possible 
                    almax = 0;
                    // The same trimming as in AddSpectre2_dat is applied to each group's sum: it
                    // skips values below -31000, keeps the run above it, and never includes index
                    // len_spectre - 1.
                    nbpt = 0;
                    while (spectre_inter[1, almax] < -31000 && almax < (len_spectre - 1)) almax = almax + 1;
                    almax2 = almax;
                    nbpt = 0;
                    while (spectre_inter[1, almax2] > -31000 && almax2 < (len_spectre - 1))
                    {
                        almax2 = almax2 + 1;
                        nbpt++;
                    }

                    double[,] spectre3 = new double[2, nbpt];
                    almax2 = 0;
                    while (almax2 < nbpt)
                    {
                        spectre3[0, almax2] = spectre_inter[0, almax2 + almax];
                        spectre3[1, almax2] = spectre_inter[1, almax2 + almax];
                        almax2 = almax2 + 1;
                    }

                    // True only when the inner loop ran all nbadd steps without reaching the end
                    // of the series.
                    if (j == nbadd)
                    {
                        // sauvegarde au format .fits
                        fic = path + sortie + pp.ToString() + Global.FITS;

                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Sauvegarde de :  " + fic + "\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Save :  " + fic + "\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();

                        // The group's first date and summed exposure are assigned to header_profil
                        // just before SauveSpectreFits is called, replacing what the last load of
                        // the group left there.
                        myfileio.header_profil.date_obs = date_obs;
                        myfileio.header_profil.exptime = exptime;
                        myfileio.SauveSpectreFits(fic, spectre3);
                    }
                    // pp rises for every group, including a partial last group that is not saved.
                    // Such a group can only be the final one.
                    pp++;
                }

            }

            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies each FITS file path+entree+m to path+sortie+m for m from 1 to nombre by loading
        /// and re-saving it; this method leaves the inputs in place. Every input is checked for
        /// existence first. The copy stops at the first failed load or save, and outputs already
        /// written stay on disk.
        /// </summary>
        public bool RenameProfils(string path, string entree, string sortie, int nombre, TextBox txtOut)
        {

            try
            {
                FileIO myfileio = new FileIO();

                {
                    string fic;
                    for (int m = 1; m <= nombre; m++)
                    {
                        fic = path + entree + m.ToString() + Global.FITS;
                        if (!File.Exists(fic))
                        {
                            if (Global.LANGUE == "FR")
                            {
                                MessageBox.Show("Le fichier " + fic + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                MessageBox.Show("File " + fic + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            return false;
                        }
                    }

                }
                for (int m = 1; m <= nombre; m++)
                {
                    double[,] spectre_inter = new double[1, 1];

                    //  Chargement du fichier 
                    string fic;
                    string fic2;

                    fic = path + entree + m.ToString() + Global.FITS;
                    fic2 = path + sortie + m.ToString() + Global.FITS;
                    // Both language branches log the same text.
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + fic + " ----->  " + fic2 + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + fic + " ----->  " + fic2 + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (!myfileio.ChargeSpectreFits(fic, ref spectre_inter))
                    {
                        return false;
                    }

                    // A false from SauveSpectreFits ends the method with false. In that case
                    // outputs for the earlier indices have already been written.
                    if (!myfileio.SauveSpectreFits(fic2, spectre_inter))
                    {
                        return false;
                    }


                }
            }

            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
            return true;
        }

        /*******************************************************************
         * Ce programme doit additionner les spectres de nom $fichier_x.fits  x allant de $début à $fin  
         * 
         ******************************************************************/

        public bool AddSpectre2(string path, string entree, string sortie, int nombre, bool flag_interpol, TextBox txtOut)
        {
            // FITS counterpart of AddSpectre2_dat. It sums path+entree+1 through
            // path+entree+nombre with Global.FITS as extension and writes the trimmed sum to
            // path+sortie+Global.FITS. The order is the same: check every input, load file 1, add
            // files 2 to nombre, trim, save.
            try
            {
                Processing myprocessing = new Processing();
                FileIO myfileio = new FileIO();
                string fic;

                // As in the .dat version, nombre below 1 skips this check, but file 1 is still
                // loaded below.
                for (int m = 1; m <= nombre; m++)
                {
                    fic = path + entree + m.ToString() + Global.FITS;
                    if (!File.Exists(fic))
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("Le fichier " + fic + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("File " + fic + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return false;
                    }
                }

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Somme d'une séquence de spectres...\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Sum of a spectra sequences...\r\n";
                }

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                double[,] spectre_inter = new double[1, 1];

                //  Chargement du premier spectre 
                fic = path + entree + "1" + Global.FITS;
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Chargement de :  " + fic + " ...\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Load :  " + fic + " ...\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // On a failed load this returns false before anything has been written.
                if (!myfileio.ChargeSpectreFits(fic, ref spectre_inter))
                {
                    return false;
                }
                // The first file's length bounds every later somme_spectre call and the trimming.
                int len_spectre = spectre_inter.GetLength(1);

                for (int m = 2; m <= nombre; m++)
                {

                    double[,] spectre2 = new double[1, 1];

                    //  Chargement du fichier 
                    fic = path + entree + m.ToString() + Global.FITS;
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Addition de :  " + fic + " ...\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Add :  " + fic + " ...\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (!myfileio.ChargeSpectreFits(fic, ref spectre2))
                    {
                        return false;
                    }
                    int len_spectre2 = spectre2.GetLength(1);

                    // Mode 0 with the running sum first. The result is read back from
                    // spectre_inter by the trimming below.
                    myprocessing.somme_spectre(spectre_inter, len_spectre, spectre2, len_spectre2, 0, flag_interpol);
                }

                // recherche les bornes des points pour etre le plus succinct possible 
                int almax = 0;
                // Same trimming rule: skip leading values below -31000, then keep the run above
                // -31000, stopping before index len_spectre - 1. For example, row 1 = [-32000, 3,
                // 6, -32000] gives almax = 1 and nbpt = 2.
                int nbpt = 0;
                while (spectre_inter[1, almax] < -31000 && almax < (len_spectre - 1)) almax = almax + 1;
                int almax2 = almax;
                nbpt = 0;
                while (spectre_inter[1, almax2] > -31000 && almax2 < (len_spectre - 1))
                {
                    almax2 = almax2 + 1;
                    nbpt++;
                }
                double[,] spectre3 = new double[2, nbpt];
                almax2 = 0;
                while (almax2 < nbpt)
                {
                    spectre3[0, almax2] = spectre_inter[0, almax2 + almax];
                    spectre3[1, almax2] = spectre_inter[1, almax2 + almax];
                    almax2 = almax2 + 1;
                }

                // sauvegarde au format fits 
                fic = path + sortie + Global.FITS;

                // The single output name has no index suffix.
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Sauvegarde de :  " + fic + " ...\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Save :  " + fic + " ...\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                myfileio.SauveSpectreFits(fic, spectre3);
                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
            return true;
        }
        /*******************************************************************
         * Ce programme doit soustraire le spectre2 aux 
         * spectres de l'intervalle de noms $fichier_x.dat
         * pour enregistrer le resultat sous le nom  $sortie_x.dat
         * avec x allant de $debut a $fin
         ******************************************************************/

        public bool SoustSpectre2_dat(string path, string entree1, string entree2, string sortie, int nombre, bool flag_interpol, TextBox txtOut)
        {
            // Runs each path+entree1+m.dat, m from 1 to nombre, through somme_spectre in mode 1
            // together with the single reference path+entree2.dat, and writes each trimmed result
            // to path+sortie+m.dat. flag_interpol is forwarded unchanged.
            try
            {
                Processing myprocessing = new Processing();
                FileIO myfileio = new FileIO();

                string fic;

                // Both the numbered inputs and the single reference are checked before any
                // loading, so nothing is written when one of them is missing.
                for (int m = 1; m <= nombre; m++)
                {
                    fic = path + entree1 + m.ToString() + ".dat";
                    if (!File.Exists(fic))
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("Le fichier " + fic + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("File " + fic + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return false;
                    }
                }
                fic = path + entree2 + ".dat";
                if (!File.Exists(fic))
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Le fichier " + fic + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("File " + fic + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Soustraction d'un spectre à une séquence...\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Substract a spectrum to a sequence...\r\n";
                }

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The reference is loaded once into spectre_inter, and that same array is passed
                // to every iteration below.
                double[,] spectre_inter = new double[1, 1];

                //  Chargement du spectre 2 
                fic = path + entree2 + ".dat";
                // fichtmp keeps the reference path for the log lines, because fic is reused for
                // each numbered input.
                string fichtmp = fic;
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Chargement de :  " + fic + " ...\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Load :  " + fic + " ...\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!myfileio.ChargeSpectre(fic, 2, ref spectre_inter))
                {
                    return false;
                }
                int len_spectre = spectre_inter.GetLength(1);

                // Starts at 1, unlike the summing loops, because every numbered file gets its own
                // output.
                for (int m = 1; m <= nombre; m++)
                {

                    double[,] spectre2 = new double[1, 1];

                    //  Chargement du fichier  
                    fic = path + entree1 + m.ToString() + ".dat";
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Calcul de :  " + fic + "  -  " + fichtmp + " ...\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Compute :  " + fic + "  -  " + fichtmp + " ...\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (!myfileio.ChargeSpectre(fic, 2, ref spectre2))
                    {
                        return false;
                    }

                    int len_spectre2 = spectre2.GetLength(1);
                    // The argument order is reversed from the summing methods: the loaded file
                    // comes first, with mode 1. The trimming below reads spectre2, so the result
                    // is taken from that array, bounded by len_spectre2.
                    myprocessing.somme_spectre(spectre2, len_spectre2, spectre_inter, len_spectre, 1, flag_interpol);
                    // Trimming here tests exact equality with -32000 rather than a threshold, so
                    // every other value, negative or not, is kept. Example: row 1 = [-32000, 4,
                    // -5, 8, -32000] gives almax = 1 and nbpt = 3, keeping indices 1 to 3. As in
                    // the summing methods, index len_spectre2 - 1 is never kept.
                    int almax = 0;
                    int nbpt = 0;
                    while (spectre2[1, almax] == -32000 && almax < (len_spectre2 - 1)) almax += 1;
                    int almax2 = almax;
                    nbpt = 0;
                    while (spectre2[1, almax2] != -32000 && almax2 < (len_spectre2 - 1))
                    {
                        almax2 = almax2 + 1;
                        nbpt++;
                    }
                    // spectre3 is allocated anew on each pass, so each output holds only its own
                    // file's kept run.
                    double[,] spectre3 = new double[2, nbpt];
                    almax2 = 0;
                    while (almax2 < nbpt)
                    {
                        spectre3[0, almax2] = spectre2[0, almax2 + almax];
                        spectre3[1, almax2] = spectre2[1, almax2 + almax];
                        almax2 = almax2 + 1;
                    }

                    //  Sauvegarde au format dat 
                    fic = path + sortie + m.ToString() + ".dat";
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Sauvegarde de :  " + fic + " ...\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Save :  " + fic + " ...\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // Each output is written inside the loop. An exception on a later m therefore
                    // leaves the earlier outputs saved, and the method returns false.
                    myfileio.SauveSpectre(fic, spectre3);
                }
                // The final Ok is logged once, after all nombre files.
                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
            return true;


        }
        /*******************************************************************
         * Ce programme doit soustraire le spectre2 aux 
         * spectres de l'intervalle de noms $fichier_x.fits
         * pour enregistrer le resultat sous le nom  $sortie_x.fits
         * avec x allant de $debut a $fin
         ******************************************************************/

        public bool SoustSpectre2(string path, string entree1, string entree2, string sortie, int nombre, bool flag_interpol, TextBox txtOut)
        {
            // FITS counterpart of SoustSpectre2_dat. It runs each path+entree1+m+Global.FITS
            // through somme_spectre in mode 1 together with the single reference
            // path+entree2+Global.FITS, and writes each trimmed result to
            // path+sortie+m+Global.FITS.
            try
            {
                Processing myprocessing = new Processing();
                FileIO myfileio = new FileIO();

                string fic;

                // Both the numbered inputs and the reference are checked before loading, so a
                // missing file aborts with no outputs.
                for (int m = 1; m <= nombre; m++)
                {
                    fic = path + entree1 + m.ToString() + Global.FITS;
                    if (!File.Exists(fic))
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("Le fichier " + fic + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("File " + fic + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return false;
                    }
                }
                fic = path + entree2 + Global.FITS;
                if (!File.Exists(fic))
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Le fichier " + fic + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("File " + fic + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Soustraction d'un spectre à une séquence...\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Substract a spectrum to a sequence...\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                double[,] spectre_inter = new double[1, 1];

                //  Chargement du spectre 2 
                fic = path + entree2 + Global.FITS;
                string fichtmp = fic;
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Chargement de :  " + fic + " ...\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Load :  " + fic + " ...\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The reference is loaded once and the same array is passed to every iteration.
                if (!myfileio.ChargeSpectreFits(fic, ref spectre_inter))
                {
                    return false;
                }
                int len_spectre = spectre_inter.GetLength(1);

                for (int m = 1; m <= nombre; m++)
                {

                    double[,] spectre2 = new double[1, 1];

                    //  Chargement du fichier 
                    fic = path + entree1 + m.ToString() + Global.FITS;

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Calcul de :  " + fic + "  -  " + fichtmp + " ...\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Compute :  " + fic + "  -  " + fichtmp + " ...\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (!myfileio.ChargeSpectreFits(fic, ref spectre2))
                    {
                        return false;
                    }


                    int len_spectre2 = spectre2.GetLength(1);
                    // The loaded file comes first with mode 1, and the result is read back from
                    // spectre2.
                    myprocessing.somme_spectre(spectre2, len_spectre2, spectre_inter, len_spectre, 1, flag_interpol);
                    // Keeps the run of row-1 values that are not exactly -32000, after skipping
                    // the leading ones that are, stopping before index len_spectre2 - 1.
                    int almax = 0;
                    int nbpt = 0;
                    while (spectre2[1, almax] == -32000 && almax < (len_spectre2 - 1)) almax += 1;
                    int almax2 = almax;
                    nbpt = 0;
                    while (spectre2[1, almax2] != -32000 && almax2 < (len_spectre2 - 1))
                    {
                        almax2 = almax2 + 1;
                        nbpt++;
                    }
                    double[,] spectre3 = new double[2, nbpt];
                    almax2 = 0;
                    while (almax2 < nbpt)
                    {
                        spectre3[0, almax2] = spectre2[0, almax2 + almax];
                        spectre3[1, almax2] = spectre2[1, almax2 + almax];
                        almax2 = almax2 + 1;
                    }

                    //  sauvegarde au format fits 
                    fic = path + sortie + m.ToString() + Global.FITS;

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Sauvegarde de :  " + fic + " ...\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Save :  " + fic + " ...\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // The outputs are written one per input inside the loop, so a later failure
                    // leaves the earlier files on disk.
                    myfileio.SauveSpectreFits(fic, spectre3);
                }
                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
            return true;


        }
    }
}
