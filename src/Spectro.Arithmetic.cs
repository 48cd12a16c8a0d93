/*
 * Runs arithmetic jobs on spectrum files for the Spectro form. Each public method builds file
 * names from a folder, a base name and either ".dat" or Global.FITS, loads spectra through FileIO,
 * changes them in memory and writes the result back through FileIO. The two-spectrum operations
 * pass both arrays to Processing according to flag, then trim the first array's row 1 of leading
 * and trailing -32000 entries before saving. Constant addition, scaling, binning and incremental
 * addition each change one spectrum. Progress goes into the caller's TextBox, which is scrolled to
 * its end and followed by Application.DoEvents so the window refreshes during the job. Methods
 * return false on a failed load, a missing sequence file or any exception, which is shown in a
 * MessageBox, and true once all steps finish.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace dalsavan
{
    partial class Spectro
    {
               /// <summary>
               /// Combines two raw ".dat" spectra from the same folder element by element and saves
               /// the result as path + result + ".dat". flag picks the operation: 0 and 1 go to
               /// somme_spectre, 2 to multiplie_spectre and 3 to divise_spectre2. flag_interpol is
               /// passed unchanged to whichever one runs. Returns false if either load fails or
               /// anything throws.
               /// </summary>
               public bool ArithmetiqueSpectre_dat(string path, string spectre1, string spectre2, int flag, string result,bool flag_interpol,TextBox txtOut)
        {
           
            // The whole job sits in one try, so an exception from loading, processing or saving
            // ends in the MessageBox below and a false return instead of propagating to the
            // caller.
            try
            {
                FileIO fileIO = new FileIO();
                Processing process = new Processing();
                // This 1×1 array is only a placeholder. ChargeSpectre receives it by ref, and the
                // width is then read from the array the loader leaves here, so the real size comes
                // from the file.
                double[,] image1 = new double[1, 1];

                // Charger le spectre 1 - format BRUT
                string nomfichier = path + spectre1 + ".dat";
                // Global.LANGUE only chooses the language of the log text: "FR" gives French, and
                // any other value gives English.
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Chargement de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Load :  " + nomfichier + " ...\r\n";
                // Moving the caret to the end and scrolling keeps the newest log line in view.
                // DoEvents then lets the form process pending messages, so the text appears before
                // the file read starts.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // A false return from the loader ends the job with false and no message from this
                // method. Nothing has been written yet at this point.
                if (!fileIO.ChargeSpectre(nomfichier, 2, ref image1)) return false;
                // larg is the column count (dimension 1) of the loaded array, that is, the number
                // of samples. Rows 0 and 1 are indexed further down.
                int larg = image1.GetLength(1);

                // Charger le spectre 2 - format BRUT
                double[,] image2 = new double[1, 1];
                nomfichier = path + spectre2 + ".dat";
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Chargement de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Load :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fileIO.ChargeSpectre(nomfichier, 2, ref image2)) return false;
                // larg2 is taken separately because the two spectra need not have the same number
                // of samples. Both widths go to the operation together with flag_interpol.
                int larg2 = image2.GetLength(1);

                // Only the log line depends on flag here. A flag outside 0–3 writes no operation
                // line.
                if (Global.LANGUE == "FR")
                {
                 if (flag == 0) txtOut.Text = txtOut.Text + "Somme... \r\n";
                else if (flag == 1) txtOut.Text = txtOut.Text + "Différence... \r\n";
                 else if (flag == 2) txtOut.Text = txtOut.Text + "Produit... \r\n";
                 else if (flag == 3) txtOut.Text = txtOut.Text + "Division... \r\n";
                }
                else
                {
                    if (flag == 0) txtOut.Text = txtOut.Text + "Sum... \r\n";
                    else if (flag == 1) txtOut.Text = txtOut.Text + "Substraction... \r\n";
                    else if (flag == 2) txtOut.Text = txtOut.Text + "Product... \r\n";
                    else if (flag == 3) txtOut.Text = txtOut.Text + "Division... \r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();



                
                
                // Flags 0 and 1 make the same call to somme_spectre; flag itself is the only
                // argument that differs. The code afterwards reads the result from image1 itself.
                // Arrays are reference types, so whatever the call writes into image1 is what gets
                // trimmed and saved. For a flag outside 0–3 no call runs, and image1 is trimmed
                // and saved as loaded.
                if (flag == 0) process.somme_spectre(image1, larg, image2, larg2,flag,flag_interpol);
                else if (flag == 1) process.somme_spectre(image1, larg, image2, larg2, flag, flag_interpol);
                else if (flag == 2) process.multiplie_spectre(image1, larg, image2, larg2, flag_interpol);
                else if (flag == 3) process.divise_spectre2(image1, larg, image2, larg2, flag_interpol);




                // The next two loops find the run of row-1 values that are not -32000. debut skips
                // the leading -32000 entries, then nbval counts consecutive entries until the next
                // -32000. Example: with larg = 6 and row 1 = [-32000, -32000, 5, 7, 9, -32000],
                // debut stops at 2 and j walks 2, 3, 4 before halting at index 5. That gives nbval
                // = 3, so columns 2 to 4 are kept.
                int nbval=0;
                int j=0;
                int debut;
                // The value test comes before the bound test, and debut never exceeds larg - 1, so
                // the read stays in range. If every entry is -32000, debut ends at larg - 1.
                for (debut = 0; image1[1, debut] == -32000 && debut < larg - 1; debut++) ;
                j = debut;
                nbval = 0;
                // The count starts from debut. With a row that is all -32000 the first test fails
                // at once, nbval stays 0 and the result is an empty 2×0 array. A -32000 inside the
                // run also stops the count, so values past it are dropped.
                while (image1[1, j] != -32000 && j < larg - 1) 
                {
                    j++;
                    nbval++;
                }

                // Holds only the kept run. Both row 0 and row 1 are copied, so each value stays
                // paired with the row-0 entry from the same column. nbval may be 0.
                double[,] newspectre = new double[2, nbval];
                for (j = 0; j < nbval; j++)
                {
                    newspectre[0, j] = image1[0, j + debut];
                    newspectre[1, j] = image1[1, j + debut];
                }
                
                // Enregistrer le résultat
                nomfichier = path + result + ".dat";
                // The output name uses the same folder as the inputs, so a result equal to
                // spectre1 or spectre2 names one of the input files.
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Save :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The trimmed array is written, not image1, so the saved spectrum has nbval
                // columns.
                fileIO.SauveSpectre(nomfichier, newspectre);
               

                // "Ok." is appended in both languages once the save call returns.
                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                return true;

            }
            catch (Exception e)
            {
                // Concatenating e puts its full ToString text into the box: the exception type,
                // message and stack trace.
                MessageBox.Show("Erreur : " + e);
                return false;
            }
        }


  


        /// <summary>
        /// FITS counterpart of ArithmetiqueSpectre_dat. It runs the same load, combine, trim and
        /// save steps, with file names ending in Global.FITS and FileIO's FITS loader and saver.
        /// Unlike ChargeSpectre, ChargeSpectreFits takes no extra number argument.
        /// </summary>
        public bool ArithmetiqueSpectre(string path, string spectre1, string spectre2, int flag, string result,bool flag_interpol,TextBox txtOut)
        {
          
            try
            {
                FileIO fileIO = new FileIO();
                Processing process = new Processing();
                double[,] image1 = new double[1, 1];

                // Charger le spectre 1 - format FITS
                string nomfichier = path + spectre1 + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Chargement de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Load :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // On a false return the method stops with false before the second file is touched.
                if (!fileIO.ChargeSpectreFits(nomfichier, ref image1)) return false;
                int larg = image1.GetLength(1);

                // Charger le spectre 2 - format FITS
                double[,] image2 = new double[1, 1];
                nomfichier = path + spectre2 + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Chargement de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Load :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fileIO.ChargeSpectreFits(nomfichier, ref image2)) return false;
                int larg2 = image2.GetLength(1);

                if (Global.LANGUE == "FR")
                {
                    if (flag == 0) txtOut.Text = txtOut.Text + "Somme... \r\n";
                    else if (flag == 1) txtOut.Text = txtOut.Text + "Différence... \r\n";
                    else if (flag == 2) txtOut.Text = txtOut.Text + "Produit... \r\n";
                    else if (flag == 3) txtOut.Text = txtOut.Text + "Division... \r\n";
                }
                else
                {
                    if (flag == 0) txtOut.Text = txtOut.Text + "Sum... \r\n";
                    else if (flag == 1) txtOut.Text = txtOut.Text + "Substraction... \r\n";
                    else if (flag == 2) txtOut.Text = txtOut.Text + "Product... \r\n";
                    else if (flag == 3) txtOut.Text = txtOut.Text + "Division... \r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();


                // Same dispatch as in the ".dat" method: image1 carries the result that is trimmed
                // next.
                if (flag == 0) process.somme_spectre(image1, larg, image2, larg2,flag,flag_interpol);
                else if (flag == 1) process.somme_spectre(image1, larg, image2, larg2, flag, flag_interpol);
                else if (flag == 2) process.multiplie_spectre(image1, larg, image2, larg2, flag_interpol);
                else if (flag == 3) process.divise_spectre2(image1, larg, image2, larg2, flag_interpol);

                // Same trim as above. It keeps the first run of row-1 values that are not -32000,
                // starting after any leading -32000 entries, and both loops stop by index larg -
                // 1.
                int nbval=0;
                int j=0;
                int debut;
                for (debut = 0; image1[1, debut] == -32000 && debut < larg - 1; debut++) ;
                j = debut;
                nbval = 0;
                while (image1[1, j] != -32000 && j < larg - 1)
                {
                    j++;
                    nbval++;
                }

                // A new 2×nbval array, so the saved FITS spectrum contains only the kept columns.
                double[,] newspectre = new double[2, nbval];
                for (j = 0; j < nbval; j++)
                {
                    newspectre[0, j] = image1[0, j + debut];
                    newspectre[1, j] = image1[1, j + debut];
                }

                // Enregistrer le résultat
                nomfichier = path + result + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Save :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The output name is path + result + Global.FITS, and the trimmed array is saved
                // through SauveSpectreFits.
                fileIO.SauveSpectreFits(nomfichier, newspectre);
               

                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                return true;

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
        }

        /// <summary>
        /// Adds the constant valeur to every row-1 value of one raw ".dat" spectrum and saves it as
        /// path + result + ".dat". Row 0 is left as loaded. No -32000 trimming is done, so entries
        /// equal to -32000 are shifted along with the rest.
        /// </summary>
        public bool AddSpectre_dat(string path, string entree, double valeur, string result,TextBox  txtOut)
        {
        
            try
            {
                FileIO fileIO = new FileIO();
                // The heading follows Global.LANGUE, with "FR" giving French and any other value
                // English.
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Ajout d'une constante à un spectre... \r\n";
                else txtOut.Text = txtOut.Text + "Add a constant to a spectrum... \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // A placeholder that ChargeSpectre replaces, through ref, with the loaded array.
                double[,] spectre = new double[1, 1];

                // Charger le spectre  - format BRUT
                string nomfichier = path + entree + ".dat";
                txtOut.Text = txtOut.Text + "Chargement de :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // On a failed load the method returns false and no output file is written.
                if (!fileIO.ChargeSpectre(nomfichier, 2, ref spectre)) return false;


                // Traiter le spectre
                var larg2 = spectre.GetLength(1);
                // The loop bound is the loaded width, so every column changes. Example: valeur =
                // 2.5 turns row-1 values 10 and 12 into 12.5 and 14.5.
                for (var i = 0; i < larg2; i++)
                    spectre[1, i] += valeur;


                // Enregistrer le résultat
                nomfichier = path + result + ".dat";

                txtOut.Text = txtOut.Text + "Sauvegarde de :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The same array that was loaded is saved, now with row 1 shifted.
                fileIO.SauveSpectre(nomfichier, spectre);

                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                return true;

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
        }

        /// <summary>
        /// FITS counterpart of AddSpectre_dat. It loads path + entree + Global.FITS, adds valeur to
        /// every row-1 value and saves to path + result + Global.FITS.
        /// </summary>
        public bool AddSpectre(string path, string entree, double valeur, string result, TextBox txtOut)
        {


            try
            {
                FileIO fileIO = new FileIO();
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Ajout d'une constante à un spectre... \r\n";
                else txtOut.Text = txtOut.Text + "Add a constant to a spectrum... \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                double[,] spectre = new double[1, 1];

                // Charger le spectre  - format FITS
                string nomfichier = path + entree + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Chargement de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Load :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // On false nothing is saved and the method returns false.
                if (!fileIO.ChargeSpectreFits(nomfichier, ref spectre)) return false;


                // Traiter le spectre
                var larg2 = spectre.GetLength(1);
                // Every column of row 1 gets the same offset; row 0 is untouched.
                for (var i = 0; i < larg2; i++) 
                    spectre[1, i] +=  valeur;
                

                // Enregistrer le résultat
                nomfichier = path + result + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Save :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                fileIO.SauveSpectreFits(nomfichier, spectre);

                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                return true;

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
        }
        /// <summary>
        /// Scales every row-1 value of one raw ".dat" spectrum by coef and saves it as path +
        /// result + ".dat", keeping row 0 as loaded. coef = 0 zeroes row 1 and a negative coef
        /// flips its sign. Entries equal to -32000 are scaled like any other value.
        /// </summary>
        public bool MultSpectre_dat(string path, string entree, double coef, string result, TextBox txtOut)
        {
            
            try
            {
                FileIO fileIO = new FileIO();
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Multiplication d'un spectre par une constante... \r\n";
                else txtOut.Text = txtOut.Text + "Multiply of a spectrum by a constant... \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                double[,] spectre = new double[1, 1];

                // Charger le spectre - format BRUT
                string nomfichier = path + entree + ".dat";
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Chargement de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Load :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fileIO.ChargeSpectre(nomfichier, 2, ref spectre)) return false;


                // Traiter le spectre
                var larg2 = spectre.GetLength(1);
                // Example: coef = 2 turns row-1 values 3 and 4.5 into 6 and 9.
                for (var i = 0; i < larg2; i++)
                    spectre[1, i] *= coef;


                // Enregistrer le résultat
                nomfichier = path + result + ".dat";
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Save :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                fileIO.SauveSpectre(nomfichier, spectre);

                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                return true;

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
        }
        /// <summary>
        /// FITS counterpart of MultSpectre_dat, using Global.FITS file names and the FITS loader
        /// and saver.
        /// </summary>
        public bool MultSpectre(string path, string entree, double coef, string result, TextBox txtOut)
        {
            
            try
            {
                FileIO fileIO = new FileIO();
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Multiplication d'un spectre par une constante... \r\n";
                else txtOut.Text = txtOut.Text + "Multiply of a spectrum by a constant... \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                double[,] spectre = new double[1, 1];

                // Charger le spectre - format FITS
                string nomfichier = path + entree + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Chargement de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Load :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fileIO.ChargeSpectreFits(nomfichier, ref spectre)) return false;


                // Traiter le spectre
                var larg2 = spectre.GetLength(1);
                // Same in-place scaling of row 1 across all loaded columns.
                for (var i = 0; i < larg2; i++)
                    spectre[1, i] *= coef;


                // Enregistrer le résultat
                nomfichier = path + result + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Save :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                fileIO.SauveSpectreFits(nomfichier, spectre);

                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                return true;

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
        }
        /// <summary>
        /// Loads one raw ".dat" spectrum and passes it to Processing.binning_spectre together with
        /// coef. It then saves whatever array the variable holds afterwards as path + result +
        /// ".dat".
        /// </summary>
        public bool BinSpectre_dat(string path, string entree,  int coef, string result, TextBox txtOut)
        {
          
            try
            {
                FileIO fileIO = new FileIO();
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Binning en longueur d'onde... \r\n";
                else txtOut.Text = txtOut.Text + "Wavelength binning... \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                double[,] spectre = new double[1, 1];

                // Charger le spectre- format BRUT
                string nomfichier = path + entree + ".dat";
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Chargement de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Load :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The raw loader is called with 2, as in the other ".dat" methods. A false return
                // ends the job before binning.
                if (!fileIO.ChargeSpectre(nomfichier, 2, ref spectre)) return false;
                Processing process = new Processing();

                // spectre is passed by ref, so binning_spectre may replace it with a new array of
                // a different size. The save below uses the variable after the call, not the
                // loaded array.
                process.binning_spectre(ref spectre, coef);

                // Enregistrer le résultat
                nomfichier = path + result + ".dat";
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Save :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                fileIO.SauveSpectre(nomfichier, spectre);

                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                return true;

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
        }

        /// <summary>
        /// FITS counterpart of BinSpectre_dat: the same binning call, with Global.FITS names and
        /// the FITS loader and saver.
        /// </summary>
        public bool BinSpectre(string path, string entree, int coef, string result, TextBox txtOut)
        {
           
            try
            {
                FileIO fileIO = new FileIO();
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Binning en longueur d'onde... \r\n";
                else txtOut.Text = txtOut.Text + "Wavelength binning... \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                double[,] spectre = new double[1, 1];

                // Charger le spectre - format Fits
                string nomfichier = path + entree + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Chargement de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Load :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fileIO.ChargeSpectreFits(nomfichier, ref spectre)) return false;
                Processing process = new Processing();

                // Same ref call, so the save writes the array that spectre refers to after
                // binning.
                process.binning_spectre(ref spectre, coef);

                // Enregistrer le résultat
                nomfichier = path + result + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de :  " + nomfichier + " ...\r\n";
                else txtOut.Text = txtOut.Text + "Save :  " + nomfichier + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                fileIO.SauveSpectreFits(nomfichier, spectre);

                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                return true;

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
        }
       
        /// <summary>
        /// Processes a numbered sequence of raw ".dat" spectra, entree1 to entreeN where N =
        /// nombre. Spectrum k gets the constant (k - 1) × increment added and is saved as sortie +
        /// k + ".dat" in the same folder. Example: increment = 0.5 and nombre = 3 add 0, 0.5 and
        /// 1.0 to files 1, 2 and 3. With nombre ≤ 0 no file is read or written, yet the method
        /// still logs "Ok." and returns true.
        /// </summary>
        public bool AddSpectreInc_dat(string path, string entree, string sortie, double increment, int nombre,TextBox txtOut)
                {
                   
    try
    {
        FileIO fileIO = new FileIO();
        // The heading is split over two lines in both languages.
        if (Global.LANGUE == "FR")
        {
            txtOut.Text = txtOut.Text + "Ajout d'une constante incrémentale\r\n";
            txtOut.Text = txtOut.Text + "à une séquence de spectres... \r\n";
        }
        else
        {
            txtOut.Text = txtOut.Text + "Add an incremental constant\r\n";
            txtOut.Text = txtOut.Text + "to a spectra sequences... \r\n";
     }
        txtOut.SelectionStart = txtOut.TextLength;
        txtOut.ScrollToCaret();
        Application.DoEvents();

        // Vérification de l'existence des fichiers
        for (int k = 1; k <= nombre; k++)
        {

            // Every input is checked before any output is written, so a missing file anywhere in
            // the sequence stops the job with no output created. Names are built from k without
            // padding: entree "spec" gives spec1.dat, spec2.dat … spec10.dat.
            string nomfichier = path + entree + k.ToString() + ".dat";
            if (!File.Exists(nomfichier))
            {
                // The error box uses Global.APPLICATION as its title and appears once, for the
                // first missing index.
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Le fichier " + nomfichier + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else MessageBox.Show("File " + nomfichier + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;

            }
        }
        // The running offset starts at 0, so the first spectrum is saved with no change to its
        // values, and it grows by increment after each save.
        double valeur = 0;
        for (int k = 1; k <= nombre; k++)
        {

            double[,] spectre = new double[1, 1];

            // A load failure here returns false after earlier outputs in the sequence have already
            // been saved, and those files stay on disk.
            string nomfichier = path + entree + k.ToString() + ".dat";
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Chargement de :  " + nomfichier + " ...\r\n";
            else txtOut.Text = txtOut.Text + "Load :  " + nomfichier + " ...\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            // Charger le spectre - format BRUT
            if (!fileIO.ChargeSpectre(nomfichier, 2, ref spectre)) return false;

            // Traiter le spectre
            var larg2 = spectre.GetLength(1);
            // Adds the current offset to every row-1 value of spectrum k.
            for (var i = 0; i < larg2; i++)
                spectre[1, i] += valeur;

            // The output index k matches the input index, so sortie + k pairs with entree + k.
            nomfichier = path + sortie + k.ToString() + ".dat";
            if (Global.LANGUE == "FR")
                txtOut.Text = txtOut.Text + "Sauvegarde de :  " + nomfichier + " ...\r\n";
            else txtOut.Text = txtOut.Text + "Save :  " + nomfichier + " ...\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            fileIO.SauveSpectre(nomfichier, spectre);

            // The increment comes after the save, so spectrum k + 1 gets one step more than
            // spectrum k.
            valeur += increment;
        }



        txtOut.Text = txtOut.Text + "Ok. \r\n";
        txtOut.SelectionStart = txtOut.TextLength;
        txtOut.ScrollToCaret();
        Application.DoEvents();
        return true;

    }
    catch (Exception e)
    {
        MessageBox.Show("Erreur : " + e);
        return false;
    }
}

        /// <summary>
        /// FITS counterpart of AddSpectreInc_dat. It runs the same existence check and applies the
        /// same offset of (k - 1) × increment to spectrum k, with file names ending in Global.FITS.
        /// </summary>
        public bool AddSpectreInc(string path, string entree, string sortie, double increment, int nombre, TextBox txtOut)
        {
            
            try
            {
                FileIO fileIO = new FileIO();
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ajout d'une constante incrémentale\r\n";
                    txtOut.Text = txtOut.Text + "à une séquence de spectres... \r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Add an incremental constant\r\n";
                    txtOut.Text = txtOut.Text + "to a spectra sequences... \r\n";
                }
                    txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Vérification de l'existence des fichiers
                for (int k = 1; k <= nombre; k++)
                {

                    // All FITS inputs must exist before any is processed. One missing name gives
                    // an error box and false, with nothing written.
                    string nomfichier = path + entree + k.ToString() + Global.FITS;
                    if (!File.Exists(nomfichier))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier " + nomfichier + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else MessageBox.Show("File " + nomfichier + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;

                    }
                }
                // Starts at 0, so entree1 is saved with no offset.
                double valeur = 0;
                for (int k = 1; k <= nombre; k++)
                {

                    double[,] spectre = new double[1, 1];

                    // If a FITS load fails partway through, the outputs already saved for earlier
                    // k remain on disk.
                    string nomfichier = path + entree + k.ToString() + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Chargement de :  " + nomfichier + " ...\r\n";
                    else txtOut.Text = txtOut.Text + "Load :  " + nomfichier + " ...\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // Charger le spectre - format Fits
                    if (!fileIO.ChargeSpectreFits(nomfichier, ref spectre)) return false;

                    // Traiter le spectre
                    var larg2 = spectre.GetLength(1);
                    // Same per-column offset as in the ".dat" variant.
                    for (var i = 0; i < larg2; i++)
                        spectre[1, i] +=valeur;

                    // Enregistrer le résultat
                    nomfichier = path + sortie + k.ToString() + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Sauvegarde de :  " + nomfichier + " ...\r\n";
                    else txtOut.Text = txtOut.Text + "Save :  " + nomfichier + " ...\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    fileIO.SauveSpectreFits(nomfichier, spectre);

                    // Step for the next file in the sequence.
                    valeur += increment;
                }

                

                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                return true;

            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
        }

        /// <summary>
        /// For a numbered sequence entree1 to entreeN, reports for each file k ≥ 2 the value that
        /// the Processing2 correlation routine returns against file 1. File 1 is the reference and
        /// is listed as 0. type_profil selects FITS names (Global.FITS) when true and ".dat" names
        /// when false. header is passed by ref only to the FITS routine. Nothing is saved; results
        /// go only to txtOut, and the method returns false as soon as a file is missing or a call
        /// fails.
        /// </summary>
        public bool FindDecalageSpectre(string path, string entree, int nombre, bool type_profil, ref FITS header,TextBox txtOut)
        {
           
            try
            {
                Processing2 process2 = new Processing2();
                FileIO fileIO = new FileIO();
                FitsUtil fitsUtil = new FitsUtil();
                // The log is cleared first, so only this run's results remain in the TextBox.
                txtOut.Text="";

                // Vérification de l'existence des fichiers
                for (int k = 1; k <= nombre; k++)
                {

                    string nomfichier;
                    // The extension depends on type_profil. A missing file stops the method before
                    // any comparison runs.
                    if (type_profil) nomfichier = path + entree + k.ToString() + Global.FITS;
                    else nomfichier = path + entree + k.ToString() + ".dat";
                    if (!File.Exists(nomfichier))
                    {
                        MessageBox.Show("Le fichier " + nomfichier + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;

                    }
                }

                // Trouver le décalage - type_profil : FITS si vrai, DAT sinon
                double lambda = 0;
                if (type_profil)
                {
                    
                    // The first file of the sequence is the reference, and every later file is
                    // compared with it rather than with its predecessor.
                    string fichier1 = entree + "1";
                    string nomfichier = path + fichier1 + Global.FITS;
                    // val is shown as 0 for the reference itself and is then reused as the ref
                    // output of each call below.
                    double val = 0;
                    txtOut.Text = txtOut.Text + "Image " + nomfichier + " : " + val.ToString("0.00") + " A \r\n";
                     txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    for (int k = 2; k <= nombre; k++)
                    {
                        string s1 = entree + k.ToString();
                        nomfichier = path + s1 + Global.FITS;
                        // l_correl_fits receives the folder and the two base names without
                        // extension and writes its result into val. header goes through by ref, so
                        // the callee can read or change it. A false return aborts the whole
                        // listing with false, and lines already logged for earlier files stay in
                        // the TextBox.
                        if (!process2.l_correl_fits(path, fichier1, s1, ref val, ref header)) return false;
                        // FITS results are printed with two decimals followed by " A", so 2.5
                        // shows as "2.50".
                        txtOut.Text = txtOut.Text + "Image " + nomfichier + " : " + val.ToString("0.00") + " A \r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }

                }
                else
                {     string fichier1 = entree + "1";
                      // Reference file for the ".dat" branch. Names are built as in the FITS
                      // branch; only the extension differs.
                      string nomfichier = path + fichier1 + ".dat";
                    double val = 0;
                    txtOut.Text = txtOut.Text + "Image " + nomfichier + " : " + val.ToString("0.000") + " A \r\n";
                     txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    for (int k = 2; k <= nombre; k++)
                    {
                        string s1 = entree + k.ToString();
                        nomfichier = path + s1 + ".dat";
                        // The ".dat" routine takes no header, and its result lands in val the same
                        // way.
                        if (!process2.l_correl_dat(path, fichier1, s1, ref val)) return false;
                        // ".dat" results are printed with three decimals, so 2.5 shows as "2.500".
                        txtOut.Text = txtOut.Text + "Image " + nomfichier + " : " + val.ToString("0.000") + " A \r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }


                }


                // Reached after every file k ≥ 2 has been compared. With nombre ≤ 1 no comparison
                // runs, and only the reference line precedes it.
                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                return true;

            }
            catch (Exception e)
            {
                // Any exception, including one thrown by the correlation routine, is shown in a
                // box and turned into a false return.
                MessageBox.Show("Erreur : " + e);
                return false;
            }


        }


    }





}
