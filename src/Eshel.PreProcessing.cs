/*
 * Turns raw CCD frames into 32-bit FITS images, optionally calibrated, and finds the row of each
 * spectral order on a master flat. The calibrating methods load the raw frame or frames first,
 * then the offset, dark and flat masters from path + subpath, in that order. They reuse one IMAGE
 * for every load, so each pixel array is copied into its own int array before the next load
 * overwrites it. The correction is raw − offset − dark × (raw exposure / dark exposure), then
 * scaling by the flat's mean divided by the flat pixel; PreProcessingSingle can also repair bad
 * pixels and cosmic rays, and PreProcessing sums several corrected frames. Find_y_pos profiles the
 * flat along its centre column, numbers the peaks from a reference order, refines them by centroid
 * and writes a control image. Each method logs to the TextBox, returns false on failure and shows
 * any exception in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;


namespace dalsavan
{
    partial class Eshel
    {

        // **************************************************
        // ***** Pre-processing sans slit ni calibration ****
        // **************************************************
        //
        // - path : location of files
        // - subpath : location of master files
        // - nom_entree : raw file name
        // - nom_offset : offset file name
        // - nom_dark : dark file name
        // - nom_flat : flat-field file nale
        // - nom_sortie : resulting file name
        // - flag_cosmique : flag for cosmic rays remove
        // - nom_cosmetique : bad pixels file name
        // - seuil_cosmic_ray : threshold for cosmic rays remove
        // - index : acquisition file number
        // - header : FITS header
        // - txtOut : Log text panel.
        //
        public bool PreProcessingNo(string path, string subpath, string nom_entree,
                                    string nom_offset, string nom_dark, string nom_flat, string nom_sortie,
                                    bool flag_cosmique, string nom_cosmetique, int seuil_cosmic_ray, int index, ref FITS_2D header, TextBox txtOut)
        {


            // On charge le fichier

            try
            {

                string fichier;
                FileIO rw = new FileIO();
                Processing co = new Processing();
                IMAGE im;

                // IMAGE is a struct filled field by field because all its fields must be assigned
                // before im can be passed by ref; sh starts at the saturation level and sb at 0.
                im.pic = null;
                im.date = null;
                im.imax = im.jmax = 0;
                im.jd = im.exposure = 0;
                im.sh = Global.PIXEL_SATURE;
                im.sb = 0;


                fichier = path + nom_entree + Global.FITS;
                // Reading only the header first yields imax and jmax, so the buffer can be sized
                // before the pixels are loaded.
                if (!rw.readFitsHeader(fichier, ref im)) return false;
                int[] tampon = new int[im.imax * im.jmax];


                fichier = path + nom_entree + Global.FITS;
                if (!rw.LoadImage(fichier, ref im, ref header)) return false;
                FITS_2D header2 = header;
                im.pic.CopyTo(tampon, 0);     // Sauvegarde de l'image (on change en 32 bits le format)


                if (Global.LANGUE == "FR") txtOut.Text += "Chargement de l'image brute : " + fichier + Environment.NewLine;
                else txtOut.Text += "Load raw image: " + fichier + Environment.NewLine;
                // Moving the caret to the end and scrolling keeps the newest log line visible, and
                // DoEvents lets the form repaint during this long synchronous work.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();


                // The output holds the raw pixels written in 32-bit format, together with the
                // header captured right after loading.
                fichier = path + nom_sortie + Global.FITS;
                if (!rw.writeFits32(fichier, im, header2)) return false;     // On sauve l'image au format 32 bits
                if (Global.LANGUE == "FR") txtOut.Text += "Sauvegarde de l'image prétraitée : " + fichier + Environment.NewLine;
                else txtOut.Text += "Save preprocessed image: " + fichier + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                return true;
            }
            catch (Exception ee)
            {
                // Any exception thrown in the steps above is shown with its full text and becomes
                // a false return, like the other failures.
                if (Global.LANGUE == "FR") MessageBox.Show("Erreur : " + ee);
                else MessageBox.Show("Error: " + ee);
                return false;
            }
        }


        // ************************************
        // ***** Single Pre-processing  **************
        // ************************************
        //
        // - path : location of files
        // - subpath : location of master files
        // - nom_entree : raw file name
        // - nom_offset : offset file name
        // - nom_dark : dark file name
        // - nom_flat : flat-field file nale
        // - nom_sortie : resulting file name
        // - flag_cosmique : flag for cosmic rays remove
        // - nom_cosmetique : bad pixels file name
        // - seuil_cosmic_ray : threshold for cosmic rays remove
        // - index : acquisition file number
        // - header : FITS header
        // - txtOut : Log text panel.
        //
        public bool PreProcessingSingle(string path, string subpath, string nom_entree,
                                    string nom_offset, string nom_dark, string nom_flat, string nom_sortie,
                                    bool flag_cosmique, string nom_cosmetique, int seuil_cosmic_ray, int index, ref FITS_2D header, TextBox txtOut)
        {

            string fichier;

            try
            {

                FileIO rw = new FileIO();
                Processing co = new Processing();
                IMAGE im;

                im.pic = null;
                im.date = null;
                im.imax = im.jmax = 0;
                im.jd = im.exposure = 0;
                im.sh = Global.PIXEL_SATURE;
                im.sb = 0;


                // On charge le fichier

                // Target file
                fichier = path + nom_entree + Global.FITS;
                if (!rw.readFitsHeader(fichier, ref im)) return false;
                // The raw frame's size and exposure are kept in locals because im is reused for
                // every later load and would lose them.
                int imax = im.imax;
                int jmax = im.jmax;
                double t1 = im.exposure;


                // On charge le fichier
                int[] tampon = new int[im.imax * im.jmax];

                fichier = path + nom_entree + Global.FITS;
                if (!rw.LoadImage(fichier, ref im, ref header)) return false;
                // header2 is taken after the raw load and before the master loads, which also
                // receive header by ref; header2 is the header written to the output.
                FITS_2D header2 = header;
                im.pic.CopyTo(tampon, 0);     // Sauvegarde de l'image (on change en 32 bits le format)

                if (Global.LANGUE == "FR") txtOut.Text += "Chargement de l'image brute : " + fichier + Environment.NewLine;
                else txtOut.Text += "Load raw image: " + fichier + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Offset file
                fichier = path + subpath + nom_offset + Global.FITS;
                // Each master must match the raw frame's size exactly, since the later loops
                // combine the arrays index by index.
                if (!rw.LoadImage(fichier, ref im, ref header)) return false;
                if (im.imax != imax || im.jmax != jmax)
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Taille incorrecte de l'image : " + fichier, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("Wrong image size for image : " + fichier, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                int[] offset = new int[im.pic.Length];             // Sauvegarde de l'offset
                im.pic.CopyTo(offset, 0);


                // Dark
                fichier = path + subpath + nom_dark + Global.FITS;
                if (!rw.LoadImage(fichier, ref im, ref header)) return false;
                if (im.imax != imax || im.jmax != jmax)
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Taille incorrecte de l'image : " + fichier, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("Wrong image size for image : " + fichier, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                int[] dark = new int[im.pic.Length];                        // Sauvegarde du dark
                im.pic.CopyTo(dark, 0);
                // A zero dark exposure only warns; t2 is then 0, the coefficient below stays 1,
                // and the dark is subtracted unscaled.
                if (im.exposure == 0)
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Le temps de pose de l'image DARK est nul" +
                                    "\rou entête FITS non conforme (mot clef EXPTIME absent)", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else MessageBox.Show("The exposure time of DARK image is null" +
                                    "\ror FITS header not valid (EXPTIME key not found)", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                double t2 = im.exposure;

                // Flat
                fichier = path + subpath + nom_flat + Global.FITS;
                if (!rw.LoadImage(fichier, ref im, ref header)) return false;
                if (im.imax != imax || im.jmax != jmax)
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Taille incorrecte de l'image : " + fichier, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("Wrong image size for image : " + fichier, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                int[] flat = new int[im.pic.Length];                        // Sauvegarde du flat
                im.pic.CopyTo(flat, 0);

                // Calcul du coefficient de multiplication du dark :
                double coef = 1;
                // Example: a 300 s raw frame with a 600 s dark gives coef = 0.5, so each dark
                // pixel is halved before subtraction.
                if (t2 != 0) coef = t1 / t2;
                if (Global.LANGUE == "FR") txtOut.Text += "Coefficient du dark : " + coef.ToString("0.0000") + "\r\n";
                else txtOut.Text += "Dark coefficient : " + coef.ToString("0.0000") + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // On soustrait l'offset et le dark fois le coefficient
                System.Threading.Tasks.Parallel.For(0, im.pic.Length, j =>
                {
                    // Each iteration writes only index j, so pixels are processed independently in
                    // parallel; the int cast truncates the scaled dark toward zero. Example: raw
                    // 1500, offset 300, dark 400 at coef 0.5 gives 1500 − 300 − 200 = 1000.
                    tampon[j] = tampon[j] - offset[j] - (int)(dark[j] * coef);
                });


                // On divise par le PRNU (toujours en parallele).
                double moyenne = 0;
                // Accumulating in a double keeps the sum of every flat pixel from overflowing int.
                for (int k = 0; k < im.pic.Length; k++)
                {
                    moyenne += flat[k];
                }
                moyenne /= im.pic.Length;

                System.Threading.Tasks.Parallel.For(0, im.pic.Length, j =>
                {
                    // Multiplying by mean/flat keeps the overall level while evening out pixel
                    // response. Example: mean 20000, flat pixel 25000 and corrected value 1000
                    // give (int)(20000 × 1000 / 25000) = 800.
                    tampon[j] = (int)(moyenne * tampon[j] / flat[j]);
                });
                // im.pic still holds the flat's pixels from the last load; the corrected frame
                // overwrites them here, and the later steps and the writer read it from im.
                tampon.CopyTo(im.pic, 0);


                // Look for bad pixels 
                if (nom_cosmetique.Length != 0)
                {
                    // An empty nom_cosmetique skips bad-pixel repair; Cosmic receives im by ref
                    // and works on the corrected pixels.
                    if (!Cosmic(path, subpath, ref im, nom_cosmetique)) return false;
                }


                // FLAG : Look for cosmic rays
                if (flag_cosmique)
                {
                    // Cosmic-ray removal runs after bad-pixel repair and before saving; this
                    // overload also receives the acquisition index.
                    if (!co.cosmic_removal(path, ref im, seuil_cosmic_ray, index, header, txtOut)) return false;
                }

                fichier = path + nom_sortie + Global.FITS;
                if (!rw.writeFits32(fichier, im, header2)) return false;     // On sauve l'image au format 32 bits
                if (Global.LANGUE == "FR") txtOut.Text += "Sauvegarde de l'image prétraitée : " + fichier + Environment.NewLine;
                else txtOut.Text += "Save preprocessed image: " + fichier + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();


                return true;
            }
            catch (Exception ee)
            {
                if (Global.LANGUE == "FR") MessageBox.Show("Erreur : " + ee);
                else MessageBox.Show("Error: " + ee);
                return false;
            }
        }



        // ************************************
        // ***** Pre-processing *************
        // ************************************
        //
        // - path : location of files
        // - subpath : location of master files
        // - nom_entree : radical of file names
        // - nom_offset : offset file name
        // - nom_dark : dark file name
        // - nom_flat : flat-field file nale
        // - nom_sortie : resulting file name
        // - nombre : number of acquisition files
        // - flag_cosmique : flag for cosmic rays remove
        // - cosmic_ray : threshold for cosmic rays remove
        // - header : FITS header
        // - txtOut : Log text panel.
        //
        public bool PreProcessing(string path, string subpath, string nom_entree, string nom_offset, string nom_dark,
                                 string nom_flat, string nom_sortie, int nombre,
                                 bool flag_cosmique, int cosmic_ray, ref FITS_2D header, TextBox txtOut)
        {

            string fichier;

            try
            {
                FileIO rw = new FileIO();
                Processing co = new Processing();
                IMAGE im;

                im.pic = null;
                im.date = null;
                im.imax = im.jmax = 0;
                im.jd = im.exposure = 0;
                im.sh = Global.PIXEL_SATURE;
                im.sb = 0;

                double temps = 0;
                // Frames are named nom_entree followed by 1 to nombre; the first one's header
                // fixes the size that every master is checked against.
                fichier = path + nom_entree + "1" + Global.FITS;
                if (!rw.readFitsHeader(fichier, ref im)) return false;
                int imax = im.imax;
                int jmax = im.jmax;

                // One row per frame keeps all frames in memory at once, so memory grows as nombre
                // × imax × jmax ints.
                int[,] tampon = new int[nombre, im.imax * im.jmax];
                double[] exposure = new double[nombre];

                // On charge les images
                for (int i = 0; i < nombre; i++)
                {
                    Application.DoEvents();
                    // The stop flag is checked before each frame is loaded, so a user stop returns
                    // false and nothing is written.
                    if (Form1.StopPgm == true)
                    {
                        if (Global.LANGUE == "FR") txtOut.Text += "Arrêt utilisateur." + Environment.NewLine;
                        else txtOut.Text += "User stop." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        return false;
                    }

                    fichier = path + nom_entree + (i + 1).ToString() + Global.FITS;
                    if (!rw.LoadImage(fichier, ref im, ref header)) return false;
                    // The warning appears for each frame whose exposure is zero; such a frame then
                    // gets a dark coefficient of 0 and no dark subtracted.
                    if (im.exposure == 0)
                    {
                        if (Global.LANGUE == "FR") MessageBox.Show("Le temps de pose des images est nul" +
                                    "\rou entête FITS non conforme (mot clef EXPTIME absent)", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else MessageBox.Show("The images exposure time is null" +
                                    "\ror FITS header not valid (EXPTIME key not found)", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    // Two exposure sources are used: im.exposure per frame drives the dark
                    // scaling, while header.exptime is summed into temps for the output header.
                    exposure[i] = im.exposure;
                    temps += header.exptime;
                    // Pixels are copied element by element into row i of the 2-D buffer.
                    for (int j = 0; j < im.pic.Length; j++) tampon[i, j] = im.pic[j];    // Sauvegarde des images
                    if (Global.LANGUE == "FR") txtOut.Text += "Chargement de l'image brute : " + fichier + Environment.NewLine;
                    else txtOut.Text += "Load raw file : " + fichier + Environment.NewLine;
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }


                // header2 keeps the header of the last raw frame before the master loads receive
                // header by ref.
                FITS_2D header2 = header;

                // On charge le fichier
                fichier = path + subpath + nom_offset + Global.FITS;
                if (!rw.LoadImage(fichier, ref im, ref header)) return false;
                if (im.imax != imax || im.jmax != jmax)
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Taille incorrecte de l'image : " + fichier, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("Wrong image size for image : " + fichier, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                int[] offset = new int[im.pic.Length];             // Sauvegarde de l'offset
                im.pic.CopyTo(offset, 0);
                if (Global.LANGUE == "FR") txtOut.Text += "Chargement de " + fichier + Environment.NewLine;
                else txtOut.Text += "Load file " + fichier + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                fichier = path + subpath + nom_dark + Global.FITS;
                if (!rw.LoadImage(fichier, ref im, ref header)) return false;
                if (im.imax != imax || im.jmax != jmax)
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Taille incorrecte de l'image : " + fichier, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("Wrong image size for image : " + fichier, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                int[] dark = new int[im.pic.Length];                        // Sauvegarde du dark
                im.pic.CopyTo(dark, 0);
                if (Global.LANGUE == "FR") txtOut.Text += "Chargement de " + fichier + Environment.NewLine;
                else txtOut.Text += "Load file " + fichier + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                if (im.exposure == 0)
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Le temps de pose de l'image DARK est nul" +
                                    "\rou entête FITS non conforme (mot clef EXPTIME absent).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else MessageBox.Show("The exposure time of DARK image is null" +
                                    "\ror FITS header not valid (EXPTIME key not found).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                // This dark exposure is shared by all frames; when it is 0 every frame falls back
                // to coefficient 1.
                double exposure_dark = im.exposure;

                // Flat
                fichier = path + subpath + nom_flat + Global.FITS;
                if (!rw.LoadImage(fichier, ref im, ref header)) return false;
                if (im.imax != imax || im.jmax != jmax)
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Taille incorrecte de l'image : " + fichier, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("Wrong image size for image : " + fichier, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                int[] flat = new int[im.pic.Length];                        // Sauvegarde du flat
                im.pic.CopyTo(flat, 0);
                if (Global.LANGUE == "FR") txtOut.Text += "Chargement de " + fichier + Environment.NewLine;
                else txtOut.Text += "Load file " + fichier + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();



                // On soustrait l'offset et le dark fois le coefficient
                if (Global.LANGUE == "FR") txtOut.Text += "Soustraction de l'offset et du dark...\r\n";
                else txtOut.Text += "Substract the offset and the dark...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                for (int i = 0; i < nombre; i++)
                {
                    double coef = 1;
                    // Each frame gets its own dark scale, so frames of different exposure can be
                    // mixed. Example: frames of 300 s and 600 s with a 600 s dark use 0.5 and 1.
                    if (exposure_dark != 0) coef = (double)exposure[i] / exposure_dark;   // Coefficient du dark
                    for (int j = 0; j < im.pic.Length; j++)
                    {
                        tampon[i, j] = tampon[i, j] - offset[j] - (int)(dark[j] * coef);
                    }
                }

                // On divise par le PRNU
                if (Global.LANGUE == "FR") txtOut.Text += "Division par le PRNU...\r\n";
                else txtOut.Text += "Division by the PRNU...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                double moyenne = 0;
                for (int j = 0; j < im.pic.Length; j++)
                {
                    moyenne += flat[j];
                }
                moyenne /= im.pic.Length;


                for (int i = 0; i < nombre; i++)
                {
                    for (int j = 0; j < im.pic.Length; j++)
                    {
                        // Same flat correction as in PreProcessingSingle, applied to every frame
                        // with one shared mean.
                        tampon[i, j] = (int)(moyenne * tampon[i, j] / flat[j]);
                    }
                }

                if (Global.LANGUE == "FR") txtOut.Text += "Addition des " + nombre.ToString() + " images...\r\n";
                else txtOut.Text += "Addition of " + nombre.ToString() + " images...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // im.pic is the flat's buffer from the last load; it is cleared here and reused as
                // the accumulator for the sum.
                for (int j = 0; j < im.pic.Length; j++) im.pic[j] = 0;
                for (int i = 0; i < nombre; i++)
                {
                    for (int j = 0; j < im.pic.Length; j++)
                    {
                        // Frames are summed, not averaged: three frames each corrected to 1000
                        // give 3000 at that pixel.
                        im.pic[j] += tampon[i, j];                          // Addition des images corrigees
                    }
                }


                if (flag_cosmique == true)
                {
                    // Cosmic-ray removal works on the summed image, using the overload without an
                    // index.
                    if (!co.cosmic_removal(path, ref im, cosmic_ray, header, txtOut)) return false;
                }

                fichier = path + nom_sortie + Global.FITS;
                // The caller's header is replaced by the raw frame header with exptime set to the
                // total, so three 600 s frames are saved with 1800 s; since header is ref, the
                // caller receives this too.
                header = header2;
                header.exptime = temps;
                if (!rw.writeFits32(fichier, im, header)) return false;
                if (Global.LANGUE == "FR") txtOut.Text += "Sauvegarde de l'image somme : " + fichier + Environment.NewLine;
                else txtOut.Text += "Save sum image : " + fichier + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                return true;
            }
            catch (Exception ee)
            {
                if (Global.LANGUE == "FR") MessageBox.Show("Erreur : " + ee);
                else MessageBox.Show("Error: " + ee);
                return false;
            }
        }



        // ************ Routines annexes ************

        // cherche la position Y des ordres, avec pour reference l'ordre n° j0
        private bool Find_y_pos(string path, string subpath, string nom_flat, ESHEL defaut, ORDRE[] ordre, int[] check, ref FITS_2D header, TextBox txtOut, StreamWriter FichierCommande)
        {
            // The flat is read from path + nom_flat. Each order's row goes into ordre indexed by
            // order number, with flag = 1, and markers are drawn into check. ordre must hold at
            // least 190 entries and check no more elements than the flat, since both are indexed
            // that way below.
            string fichier;
            // After a peak is detected the scan jumps this many rows plus the loop's own
            // increment, so one order is not counted twice.
            int taille_ordre = 12;        // ordres separes de maximum 12 pixels (verifie sur l'image de 30s)

            try
            {
                // Chargement du master flat
                FileIO rw = new FileIO();
                IMAGE flat;
                flat.pic = null;
                // Saturation bounds come from defaut here, not from the global default used by the
                // preprocessing methods.
                flat.sh = defaut.sh;
                flat.sb = defaut.sb;
                flat.date = null;
                flat.imax = flat.jmax = 0;
                flat.jd = flat.exposure = 0;


                fichier = path + nom_flat + Global.FITS;
                if (!rw.LoadImage(fichier, ref flat, ref header)) return false;
                if (flat.imax != defaut.imax || flat.jmax != defaut.jmax)
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("La taille (X = " + defaut.imax + ", Y = " + defaut.jmax + ") des images spécifiées n'est pas compatible avec la taille effective.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("Size (X = " + defaut.imax + ", Y = " + defaut.jmax + ") of specified images is not compatible with the effective size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                int[] tampon = new int[flat.pic.Length];
                flat.pic.CopyTo(tampon, 0);


                // Repérage de la er position y sur la colonne x0
                int[] yplot = new int[flat.jmax];
                // Each yplot entry is the mean of five neighbouring pixels centred on column
                // imax/2, giving a smoothed row profile; pixels are stored row by row at index y ×
                // imax + x.
                int x0 = flat.imax / 2;
                for (int y0 = 0; y0 < flat.jmax; y0++)
                {
                    int pos = y0 * flat.imax + x0;
                    double val = (double)tampon[pos] + tampon[pos - 1] + tampon[pos + 1] + tampon[pos - 2] + tampon[pos + 2];
                    yplot[y0] = (int)(val / 5);
                }

                int ecart = 10000;
                int total = 0;
                int reference = 0;
                // A second difference over ±2 rows below −seuil_ordre marks a sharp local maximum;
                // rows 5 to jmax − 6 are scanned so y0 ± 2 stays inside the profile.
                for (int y0 = 5; y0 < flat.jmax - 5; y0++)
                {
                    if (yplot[y0 - 2] - 2 * yplot[y0] + yplot[y0 + 2] < -defaut.seuil_ordre)
                    {
                        total++;
                        // ordre_ref_y is 1-based, hence the −1; reference ends as the ordinal of
                        // the detection nearest that row. Example: peaks at rows 100, 140 and 180
                        // with ordre_ref_y = 141 give reference = 2.
                        if (Math.Abs(y0 - (defaut.ordre_ref_y - 1)) < ecart)
                        {
                            ecart = Math.Abs(y0 - (defaut.ordre_ref_y - 1));
                            reference = total;
                        }
                        y0 += taille_ordre;
                    }
                }

                ecart = 10000;
                total = 0;
                // The second pass repeats the same scan and numbers each detection: ordinal
                // reference gets ordre_ref, and earlier, lower-row detections get higher numbers.
                // Example with reference = 2 and ordre_ref = 34: rows 100, 140 and 180 become
                // orders 35, 34 and 33.
                for (int y0 = 5; y0 < flat.jmax - 5; y0++)
                {
                    if (yplot[y0 - 2] - 2 * yplot[y0] + yplot[y0 + 2] < -defaut.seuil_ordre)
                    {
                        total++;
                        // Detections whose order number would fall below min_order still count in
                        // total but are not stored.
                        if ((reference - total + defaut.ordre_ref) >= defaut.min_order)
                        {
                            ordre[reference - total + defaut.ordre_ref].pos_y = y0;
                            ordre[reference - total + defaut.ordre_ref].flag = 1;
                        }
                        y0 += taille_ordre;
                    }
                }


                if (Global.LANGUE == "FR") txtOut.Text += "Nombre d'ordres trouvé : " + total.ToString() + Environment.NewLine;
                else txtOut.Text += "Nomber of orders find : " + total.ToString() + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                string tampon_fichier_order;
                // The command-file line is written in French whatever Global.LANGUE is.
                tampon_fichier_order = "Nombre d'ordres trouvé : " + total.ToString();
                FichierCommande.WriteLine(tampon_fichier_order);

                // Order numbers 0 to 189 are scanned; only entries flagged with 1 are refined and
                // reported.
                for (int i = 0; i < 190; i++)
                {
                    if (ordre[i].flag == 1)
                    {
                        // Utilisation du centre de gravite pour correction
                        double centroide = 0;
                        // The centroid is taken on the centre column over a window five rows
                        // either side of the detected peak; adding 0.5 before the int cast rounds
                        // a positive result to the nearest row.
                        calc_cdg_y(tampon, flat.imax, flat.jmax, flat.imax / 2, ordre[i].pos_y - 5, ordre[i].pos_y + 5, ref centroide);
                        ordre[i].pos_y = (int)(centroide + 0.5);


                        if (Global.LANGUE == "FR") txtOut.Text += "Ordre #" + i.ToString() + " - Position : " + ordre[i].pos_y.ToString() + Environment.NewLine;
                        else txtOut.Text += "Order #" + i.ToString() + " - Position : " + ordre[i].pos_y.ToString() + Environment.NewLine;
                        tampon_fichier_order = "Ordre #" + i.ToString() + " - Position : " + ordre[i].pos_y.ToString();
                        FichierCommande.WriteLine(tampon_fichier_order);
                    }
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Creation de l'image de controle
                for (int i = 0; i < 190; i++)
                {
                    int x_centre = flat.imax / 2;
                    if (ordre[i].flag == 1)
                    {
                        // on ajoute une fleche rouge pour indiquer la position du trace
                        for (int x = -3; x <= 3; x++)
                        {     // Segment horizontal
                            // Each flagged order gets a 7 × 7 square outline of value 32000 in
                            // check, centred on the refined row at the centre column. Rows pos_y ±
                            // 3 are drawn across columns x_centre − 3 to + 3, then columns
                            // x_centre ± 3 down the same rows.
                            int pos = x_centre + x + (ordre[i].pos_y + 3) * flat.imax;
                            check[pos] = 32000;
                            pos = x_centre + x + (ordre[i].pos_y - 3) * flat.imax;
                            check[pos] = 32000;
                        }
                        for (int y = -3; y <= 3; y++)
                        {     // Segment vertical
                            int pos = x_centre - 3 + (ordre[i].pos_y + y) * flat.imax;
                            check[pos] = 32000;
                            pos = x_centre + 3 + (ordre[i].pos_y + y) * flat.imax;
                            check[pos] = 32000;
                        }
                    }
                }

                defaut.imax = flat.imax;
                defaut.jmax = flat.jmax;

                fichier = path + "check" + Global.FITS;
                if (Global.LANGUE == "FR") txtOut.Text += "Image de contôle (position verticale des ordres) : " + fichier + Environment.NewLine;
                else txtOut.Text += "Control image (orders vertical position) : " + fichier + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The marked check array replaces the flat's pixels, so the control image keeps
                // the flat's size and header when saved as check in path.
                check.CopyTo(flat.pic, 0);
                if (!rw.writeFits32(fichier, flat, header)) return false;

                return true;
            }
            catch (Exception ee)
            {
                // Any exception, including an index outside ordre, check or the flat buffer, is
                // shown and returns false.
                if (Global.LANGUE == "FR") MessageBox.Show("Erreur : " + ee);
                else MessageBox.Show("Error : " + ee);
                return false;
            }
        }
    }
}
