/*
 * Builds a 2D spectrum and a normalized 1D profile from a numbered series of FITS frames, saving
 * intermediate and final images and printing a progress log with the acquisition timing. It first
 * checks that every frame exists, then reads the first and last headers for the image size, the
 * series start and end times and the last exposure. When mode is true, all frames are loaded into
 * one integer buffer and corrected in turn for offset, exposure-scaled dark, flat-field and
 * optional cosmetic and cosmic defects, then written back as "@@1".."@@N", which become the input
 * for the next stage. Each frame is then rotated and translated, the frames are summed into "@@",
 * the zeroth order is centroided, sky is removed and the image is saved, binned into a profile and
 * normalized. Processing then reports the duration and mid-exposure Julian day. Form1.StopPgm is
 * polled between stages, and many failed steps or any exception end the method with false.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Windows;

// Class providing all the image loops that need to be done in series, because
// each calculation needs the result of the previous.
namespace dalsavan
{
    partial class Spectro
    {
        // Sub... Create the 2D spectrum from a set of calibrated images
        public bool Process_SA(string path, string objet, string entree, int nombre,
            double cx, double cy, double angle, double x0, double y0,
            int BinY1, int BinY2, int BinY3, int BinY4, int BinHauteur, ref int posy0, bool FlagOpt, bool mode,
            string offset, string dark, string flat, string cosme_name, bool flag_cosmique,
            ref FITS_2D header, TextBox txtOut)
        {
            string fichier;
            // Holds the exposure of the last frame, read from its header, which is added to the
            // start-to-last-frame span to get the series duration.
            double n;
            Int32 iaxes;
            Int32 jaxes;
            Int32 Ytmp;

            // Array for the 2D spectrum (Y profile)
            double[] yl;

            // Correction buffer: row k holds frame k+1 (zero-based rows, one-based file numbers),
            // and each row is the flattened pixel array of that frame.
            int[,] tampon;

            // Date of SERIES start = date/hour of 1st image
            System.DateTime dt1;

            // Date of SERIES end = date/hour of last image + exposure
            System.DateTime dt2;


            // Image and background summarized
            double fwhmx;
            double fwhmy;
            double posx;
            double posy;
            double intensite = 0;


            // Counters
            int i;
            // The counters i, j and a are reused: j and a receive the running alignment result
            // from RotTransImage, and later i, a and j become rows of the sky-background box.
            int j;
            int a;

            // Image file names
            string name_in;
            string name_out;
            string name_tmp;

            // Box sizes for centroiding and sky background
            int xmin;
            int xmax;
            int ymin;
            int ymax;

            // Processing class instance
            Processing TraitementClasseur = new Processing();

            // FileIO class instance
            FileIO LectureEcriture = new FileIO();

            // Any exception from here on, including a date that cannot be parsed, is reported in a
            // message box by the catch at the end and turns into a false return.
            try
            {
                // Check the files to be processed
                for (i = 1; i <= nombre; i++)
                {
                    // Filename construction
                    fichier = path + entree + i.ToString() + Global.FITS;

                    // Found ?
                    if (System.IO.File.Exists(fichier) == false)
                    {
                        // Frames are named path + entree + index + FITS extension, numbered
                        // 1..nombre with no zero padding (img1, img2 … img10), and the first
                        // missing one stops the run before any pixel is read.
                        MessageBox.Show("L'image " + fichier + " est introuvable.", Global.APPLICATION,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                } // End of the checking phase


                // Now we can work on valid files


                // Ensure default value of image
                IMAGE image = new IMAGE();
                // The same IMAGE instance is reused for every load below (frames, offset, dark,
                // flat, summed image), so its fields always reflect the most recently loaded file.
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0;
                image.sh = 4095;
                image.sb = 0;

                // Build 1st image filename
                fichier = path + entree + "1" + Global.FITS;

                // Frame 1's header supplies the series start date and the dimensions iaxes × jaxes
                // that every frame, offset, dark and flat loaded later must match.
                if (!LectureEcriture.readFitsHeader(fichier, ref image))
                {
                    return false;
                }

                // Date of Series Start
                dt1 = new DateTime();
                dt2 = new DateTime();
                dt1 = DateTime.Now;
                dt2 = DateTime.Now;
                // If image.date was left null or holds text DateTime.Parse cannot read, Parse
                // throws and the outer catch returns false.
                dt1 = DateTime.Parse(image.date);
                iaxes = image.imax;
                jaxes = image.jmax;


                // Build Nth image filename
                fichier = path + entree + nombre.ToString() + Global.FITS;
                // Reading the last frame's header overwrites image again; only its date and
                // exposure are kept, as the series end and the exposure added to the duration.
                if (!LectureEcriture.readFitsHeader(fichier, ref image))
                {
                    return false;
                }
                dt2 = DateTime.Parse(image.date);

                n = image.exposure;


                // SERIES READ AND FITS CORRECTIONS : OFFSET, DARK, FLAT
                if (mode == true)
                {
                    // All frames are held in memory at once: e.g. 10 frames of 1536×1024 need
                    // 15,728,640 ints, about 63 MB.
                    tampon = new int[nombre, iaxes * jaxes];

                    // Per-frame exposures kept so that each frame can scale the dark by its own
                    // exposure time.
                    double[] exposure = new double[nombre];

                    // Series Loop
                    for (int k = 1; k <= nombre; k++)
                    {
                        //  Images Read
                        fichier = path + entree + k.ToString() + Global.FITS;
                        if (Global.LANGUE=="FR")
                            txtOut.Text = txtOut.Text + "Chargement de l'image : " + fichier + "\r\n";
                        else
                            txtOut.Text = txtOut.Text + "Load the image : " + fichier + "\r\n";
                        // Moving the caret to the end and scrolling keeps the newest log line
                        // visible; DoEvents then lets pending window messages run, so the log
                        // repaints during this long loop.
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        System.Windows.Forms.Application.DoEvents();

                        // Read FITS 32 bits file
                        if (!LectureEcriture.LoadImage(fichier, ref image, ref header))
                        {
                            // LoadImage also refreshes header, so after the loop header belongs to
                            // the last frame loaded.
                            return false;
                        }

                        // Image dimensions check
                        if (iaxes != image.imax || jaxes != image.jmax)
                        {
                            // A frame whose size differs from frame 1 would not fit its row of
                            // tampon, so the run stops here.
                            if (Global.LANGUE == "FR")
                                MessageBox.Show("La taille des images est incompatible ( " + fichier + ").", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            else
                                MessageBox.Show("Image sizes are incompatibles ( " + fichier + ").", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }


                        // Exposure time check
                        if (image.exposure == 0)
                        {
                            // A zero exposure would make the dark coefficient zero for this frame
                            // and silently skip its dark subtraction, so it is rejected instead.
                            if (Global.LANGUE == "FR")
                                MessageBox.Show("Le temps de pose de l'image " + fichier + " est nul\rou entête FITS non conforme (mot clef EXPTIME absent)",
                                Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            else
                                MessageBox.Show("The exposure time of image " + fichier + " is null\ror FITS header not valid (EXPTIME key not found)",
                                Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                        // k runs from 1, so the exposure is stored at k-1 to line up with the
                        // zero-based rows of tampon.
                        exposure[k - 1] = image.exposure;


                        // Copy in series array
                        for (int l = 0; l < image.pic.Length; l++)
                        {
                            // The earlier size check makes image.pic.Length equal iaxes*jaxes, so
                            // the copy fits the row exactly.
                            tampon[k - 1, l] = image.pic[l];
                        }
                        //-----------------------
                        // IDE
                        //--------
                        System.Windows.Forms.Application.DoEvents();

                        // Test Stop programm
                        if (Form1.StopPgm == true)
                        {
                            // The stop flag is polled once per loaded frame, so a stop takes
                            // effect after the current frame has been copied.
                            if (Global.LANGUE == "FR")
                                txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                            else
                                txtOut.Text = txtOut.Text + "User stop.\r\n";
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            System.Windows.Forms.Application.DoEvents();
                            return false;
                        }
                    } // End of the series loop


                    // OFFSET filename
                    fichier = path + offset + Global.FITS;
                    // The offset, dark and flat are single files named path + name + FITS
                    // extension, with no index.
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Soustraction de l'offset : " + fichier + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Substract the offset : " + fichier + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();


                    // Read FITS 32 bits file
                    if (!LectureEcriture.LoadImage(fichier, ref image, ref header))
                    {
                        return false;
                    }
                    // Dimensions check
                    if (iaxes != image.imax || jaxes != image.jmax)
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("La taille des images est incompatible ( " + fichier + ").", Global.APPLICATION,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("Image sizes are incompatibles ( " + fichier + ").", Global.APPLICATION,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }


                    // Looooop each image
                    for (int k = 0; k < nombre; k++)
                    {
                        // Loop each pixel
                        System.Threading.Tasks.Parallel.For(0, image.pic.Length, ii =>
                        {
                            // Parallel.For blocks until every pixel is done, so the captured loop
                            // variable k cannot change while the lambda runs; each index ii writes
                            // its own cell. Results can go negative, e.g. 1200 − 1000 = 200 but
                            // 950 − 1000 = −50.
                            tampon[k, ii] = tampon[k, ii] - image.pic[ii];
                        });
                    }

                    // DARK 
                    fichier = path + dark + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Soustraction du dark : " + fichier + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Substract the dark : " + fichier + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();


                    // Read FITS 32 bits file
                    if (!LectureEcriture.LoadImage(fichier, ref image, ref header))
                    {
                        return false;
                    }
                    // Exposure time check
                    if (image.exposure == 0)
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le temps de pose de l'image " + fichier + " est nul\rou entête FITS non conforme (mot clef EXPTIME absent)",
                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else
                            MessageBox.Show("The exposure time of image " + fichier + " is null\ror FITS header not valid (EXPTIME key not found)",
                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    // The dark's own exposure is the denominator of each frame's scaling
                    // coefficient; it has just been checked to be nonzero.
                    double n_dark = image.exposure;
                    // Dimensions check
                    if (iaxes != image.imax || jaxes != image.jmax)
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("La taille des images est incompatible ( " + fichier + ").", Global.APPLICATION,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("Image sizes are incompatibles ( " + fichier + ").", Global.APPLICATION,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }


                    // Loop each image
                    for (int k = 0; k < nombre; k++)
                    {
                        double coef = 1.0;
                        if (n_dark != 0)
                        {
                            // Scales the dark to the frame's exposure: a 120 s frame with a 300 s
                            // dark gives coef 0.4.
                            coef = exposure[k] / n_dark;
                        }

                        // Loop each pixel
                        System.Threading.Tasks.Parallel.For(0, image.pic.Length, ii =>
                        {
                            // The scaled dark value is truncated toward zero before subtraction: a
                            // dark pixel of 253 with coef 0.4 gives 101.2, so 101 is subtracted.
                            tampon[k, ii] = tampon[k, ii] - (int)(image.pic[ii] * coef);
                        });

                        // The coefficient is logged with four decimals for each frame, numbered
                        // from 1.
                        if (Global.LANGUE == "FR")
                            txtOut.Text = txtOut.Text + "Image " + (k + 1).ToString() + " -> coefficient du dark = " + coef.ToString("0.0000") + "\r\n";
                        else
                            txtOut.Text = txtOut.Text + "Image #" + (k + 1).ToString() + " -> dark coefficient = " + coef.ToString("0.0000") + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        System.Windows.Forms.Application.DoEvents();

                    }

                    // Flat-field
                    fichier = path + flat + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Division par le flat-field : " + fichier + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Divide by the flat-field : " + fichier + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();


                    // Read FITS 32 bits file
                    if (!LectureEcriture.LoadImage(fichier, ref image, ref header))
                    {
                        return false;
                    }
                    // Dimensions check
                    if (iaxes != image.imax || jaxes != image.jmax)
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("La taille des images est incompatible ( " + fichier + ").", Global.APPLICATION,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("Image sizes are incompatibles ( " + fichier + ").", Global.APPLICATION,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }


                    // Flat Field level of the complex image
                    int niveau_plage = 0;
                    // The flat's level from GetBackground is used below to rescale each
                    // flat-divided pixel, so corrected frames keep about their original scale
                    // rather than becoming ratios near 1.
                    TraitementClasseur.GetBackground(image, ref niveau_plage);
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Niveau du flat-field : " + niveau_plage.ToString() + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Flat-field level : " + niveau_plage.ToString() + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();


                    // Loop on each image
                    for (int k = 0; k < nombre; k++)
                    {
                        // Loop each pixel
                        System.Threading.Tasks.Parallel.For(0, image.pic.Length, ii =>
                        {
                            // Pixels where the flat is zero are left as they are, which avoids a
                            // division by zero.
                            if (image.pic[ii] != 0)
                            {
                                // The division runs in double before the truncating cast: 500 /
                                // 20000 × 20000 = 500, while under a flat pixel of 10000 (half the
                                // level) 500 becomes 1000.
                                tampon[k, ii] = (int)(tampon[k, ii] / (double)image.pic[ii] * niveau_plage);
                            }
                        });
                    }

                    // Test - Stop programm
                    System.Windows.Forms.Application.DoEvents();
                    if (Form1.StopPgm == true)
                    {
                        if (Global.LANGUE == "FR")
                            txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                        else
                            txtOut.Text = txtOut.Text + "User stop.\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        System.Windows.Forms.Application.DoEvents();
                        return false;
                    }

                    // Correction colonnes mortes et chaudes
                    if (cosme_name.Trim().Length != 0)
                    {
                        // The cosmetic list is path + cosme_name + ".lst", and the step runs only
                        // when the name is not blank after trimming; Cosmic itself receives the
                        // path and bare name.
                        fichier = path + cosme_name + ".lst";
                        if (Global.LANGUE == "FR")
                            txtOut.Text = txtOut.Text + "Correction cosmétique : " + fichier + "\r\n";
                        else
                            txtOut.Text = txtOut.Text + "Cosmetic correction : " + fichier + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        System.Windows.Forms.Application.DoEvents();

                        for (int k = 0; k < nombre; k++)
                        {
                            for (int l = 0; l < image.pic.Length; l++)
                            {
                                // image.pic serves from here on as a scratch buffer: the flat
                                // division is finished, so its flat data can be overwritten with
                                // each frame in turn.
                                image.pic[l] = tampon[k, l];
                            }
                            // Each frame goes through Cosmic and back into its tampon row; a
                            // failure for any frame ends the whole run.
                            if (!TraitementClasseur.Cosmic(path, ref image, cosme_name))
                            {
                                return false;
                            }
                            for (int l = 0; l < image.pic.Length; l++)
                            {
                                tampon[k, l] = image.pic[l];
                            }
                        }
                    }


                    // Remove cosmic
                    if (flag_cosmique == true)
                    {
                        // Boucle des images
                        for (int k = 0; k < nombre; k++)
                        {
                            for (int l = 0; l < image.pic.Length; l++)
                            {
                                // Same round trip as the cosmetic step: the row is copied into
                                // image.pic, corrected in place and copied back.
                                image.pic[l] = tampon[k, l];
                            }

                            // The current frame is passed with a one-based index (k+1) together
                            // with the image's jmax and the current header and log box.
                            if (!TraitementClasseur.cosmic_removal(path, ref image, 100, k+1, 5, image.jmax - 5, header, txtOut))
                            {
                                return false;
                            }

                            for (int l = 0; l < image.pic.Length; l++)
                            {
                                tampon[k, l] = image.pic[l];
                            }

                            // IDE
                            //--------
                            System.Windows.Forms.Application.DoEvents();
                            // Cosmic removal can be stopped between frames; frames already
                            // corrected are not written anywhere.
                            if (Form1.StopPgm == true)
                            {
                                if (Global.LANGUE == "FR")
                                    txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                                else
                                    txtOut.Text = txtOut.Text + "User stop.\r\n";
                                txtOut.SelectionStart = txtOut.TextLength;
                                txtOut.ScrollToCaret();
                                System.Windows.Forms.Application.DoEvents();
                                return false;
                            }
                        } //end boucle images
                    } //end cosmic1(



                    // DEBUG ..IDE
                    System.Windows.Forms.Application.DoEvents();

                    // Test - Stop programm
                    if (Form1.StopPgm == true)
                    {
                        if (Global.LANGUE == "FR")
                            txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                        else
                            txtOut.Text = txtOut.Text + "User stop.\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        System.Windows.Forms.Application.DoEvents();
                        return false;
                    }

                    // Série de fichiers temporaires rendues par la boucle des corrections
                    // copie des niveaux corrigés dans les images FITS
                    for (int k = 1; k <= nombre; k++)
                    {
                        // Nth Image Header Read
                        fichier = path + entree + k.ToString() + Global.FITS;
                        // Frame k's original header is read into header, so each corrected file
                        // carries its own header fields instead of those of the last file loaded.
                        if (!LectureEcriture.readFitsHeader(fichier, ref header))
                        {
                            return false;
                        }

                        // Nth Image Save
                        fichier = path + "@@" + k.ToString() + Global.FITS;
                        for (int l = 0; l < image.pic.Length; l++)
                        {
                            // Files are numbered from 1 but tampon rows from 0, hence k-1; e.g.
                            // "@@3" receives row 2.
                            image.pic[l] = tampon[k - 1, l];
                        }
                        if (!LectureEcriture.writeFits32(fichier, image, header))
                        {
                            return false;
                        }
                    }

                    // Input filename
                    entree = "@@";
                } // End corrections


                // IMAGES ROTATION AND TRANSLATION : ALIGNMENT IN X

                // Rotation, translation
                i = 0;
                // j and a start at zero and, after each RotTransImage call, carry the values that
                // seed the next frame's cx and cy.
                j = 0;
                a = 0;
                for (int k = 1; k <= nombre; k++)
                {
                    // SERIES LOOP
                    name_in = entree + k.ToString();
                    // Aligned frames are written as "@" + objet + "-" + k, from either the raw
                    // frames or the corrected "@@k" files, depending on mode.
                    name_out = "@" + objet + "-" + k.ToString();

                    // cx and cy are truncated after adding 1, e.g. cx = 511.7 gives (Int32)512.7 =
                    // 512.
                    TraitementClasseur.RotTransImage(path, name_in, name_out, (Int32)(cx + 1), (Int32)(cy + 1), angle,
                        x0, y0, ref j, ref a, ref header, txtOut);

                    // The values returned through j and a replace cx and cy, so each frame is
                    // aligned from the previous frame's result rather than the caller's original
                    // values.
                    cx = j;
                    cy = a;
                }
                // IDE
                //--------
                System.Windows.Forms.Application.DoEvents();

                // Stop programm
                if (Form1.StopPgm == true)
                {
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                    else
                        txtOut.Text = txtOut.Text + "User stop.\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                    return false;
                }


                // Summation starts from the first aligned frame and accumulates into the image
                // "@@" (a file distinct from "@@1".."@@N").
                name_in = "@" + objet + "-1";       // Name of first processed image
                name_out = "@@";                    // Name of output image

                // Adds up the images
                if (nombre > 1)
                {
                    // Loop through the images
                    for (int k = 2; k <= nombre; k++)
                    {
                        // Get the next image
                        name_tmp = "@" + objet + "-" + k.ToString();

                        // Add image
                        TraitementClasseur.AddDif(path, name_in, name_tmp, 0, name_out, ref header, txtOut);

                        // After the first addition the running sum becomes the input: with three
                        // frames, @objet-1 + @objet-2 → @@, then @@ + @objet-3 → @@.
                        name_in = name_out;
                    }
                }
                else
                {
                    // Only one image: copy it as the result
                    string fullin = path + name_in + Global.FITS;
                    string fullout = path + name_out + Global.FITS;
                    // File.Copy without the overwrite flag throws if the destination exists, so
                    // any earlier "@@" file is deleted first.
                    if (System.IO.File.Exists(fullout))
                    {
                        System.IO.File.Delete(fullout);
                    }
                    System.IO.File.Copy(fullin, fullout);
                }


                // Save image
                fichier = path + "@@" + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de l'image : " + fichier + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Sauvegarde de l'image : " + fichier + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // Read FITS 32 bits file
                fichier = path + "@@" + Global.FITS;
                // The summed image is reloaded, replacing both image and header, for the centroid
                // and sky steps.
                if (!LectureEcriture.LoadImage(fichier, ref image, ref header))
                {
                    return false;
                }


                // Zeroth order position
                xmin = (Int32)x0 - 8;
                // A 17×17-pixel box centered on the caller's zeroth-order estimate, e.g. x0 =
                // 412.6 truncates to 412, giving columns 404..420.
                xmax = (Int32)x0 + 8;
                ymin = (Int32)y0 - 8;
                ymax = (Int32)y0 + 8;
                fwhmx = 0.0;
                fwhmy = 0.0;
                posx = 0.0;
                posy = 0.0;
                Ytmp = 0;
                // l_fwhm fills the centroid (posx, posy), the widths and the intensity from the
                // box.
                TraitementClasseur.l_fwhm(image, xmin, ymin, xmax, ymax, ref fwhmx, ref fwhmy, ref posx, ref posy, ref intensite);


                // Case when horizontal spectra : X and Y inverted !
                int Y0 = (Int32)(posy + 0.5);
                // posy is rounded to the nearest row (302.6 + 0.5 → 303) and handed back to the
                // caller through posy0; Y0 anchors the sky box and the binning band.
                posy0 = Y0;

                // Affichage Pos Abscisse Ordre 0
                txtOut.Text = txtOut.Text + "Coordonnées de l'ordre 0 : (" + posx.ToString("0.0") + ", " + posy.ToString("0.0") + ")\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();


                // Stop programm
                if (Form1.StopPgm == true)
                {
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                    else
                        txtOut.Text = txtOut.Text + "User stop.\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                    return false;
                }


                // Retrait du fond de ciel
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Retrait du fond de ciel\r\n";
                else
                    txtOut.Text = txtOut.Text + "Remove sky background\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // Box boundaries around horizontal line
                Ytmp = Y0 - BinY2;
                // The four rows are offsets from Y0: with Y0 = 300 and BinY1..BinY4 = 40, 20, 20,
                // 40, l_sky receives 260, 280, 320, 340 in the order i, Ytmp, a, j.
                i = Y0 - BinY1;
                a = Y0 + BinY3;
                j = Y0 + BinY4;

                // Remove sky background
                if (!TraitementClasseur.l_sky(ref image, i, Ytmp, a, j))
                {
                    return false;
                }

                // Output
                // 09/11/2015
                // Sauvegarde du résultat avant le Binning (version alignée)
                fichier = path + "@@@" + Global.FITS;
                // "@@@" and objet + "_2D" are written from the same sky-subtracted image and
                // header, so both files hold identical data.
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de l'image : " + fichier + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Sauvegarde de l'image : " + fichier + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                if (!LectureEcriture.writeFits32(fichier, image, header))
                {
                    return false;
                }


                // Image saving before average
                fichier = path + objet + "_2D" + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de l'image : " + fichier + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Sauvegarde de l'image : " + fichier + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // Save
                if (!LectureEcriture.writeFits32(fichier, image, header))
                {
                    return false;
                }


                // BINNING - Image Rounding
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Binning optimal\r\n";
                else
                    txtOut.Text = txtOut.Text + "Optimal binning\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // One profile value per column, so the profile length is the image width imax.
                yl = new double[image.imax];

                // Binning
                Ytmp = Y0 - BinHauteur / 2;
                // Integer halving gives a band of Y0 ± BinHauteur/2: BinHauteur = 15 gives 7, so
                // rows 293..307 when Y0 = 300.
                a = Y0 + BinHauteur / 2;

                // FlagOpt selects l_opt; otherwise l_add is used over the same band.
                if (FlagOpt)
                {
                    TraitementClasseur.l_opt(image, ref yl, Ytmp, a);
                }
                else
                {
                    TraitementClasseur.l_add(image, ref yl, Ytmp, a);
                }

                // Profile normalization
                double lmax = 0;
                // lmax starts at 0, so only a positive maximum is found; if every value is zero or
                // negative, the profile is left unscaled.
                for (i = 0; i < image.imax; i++)
                {
                    if (yl[i] > lmax) { lmax = yl[i]; }
                }
                for (i = 0; i < image.imax; i++)
                {
                    // Dividing by the maximum puts the peak at exactly 1.0, e.g. values 50, 200,
                    // 100 become 0.25, 1.0, 0.5.
                    if (lmax != 0) { yl[i] = yl[i] / lmax; }
                }


                // Raw profile backup
                fichier = path + "@raw.dat";
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Ecriture du profil brut : " + fichier + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Write raw profile : " + fichier + "\r\n";

                // The same normalized profile is saved twice, under the fixed name "@raw.dat" and
                // under objet + "_raw.dat".
                LectureEcriture.SauveRawSpec(fichier, yl);
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();


                fichier = path + objet + "_raw.dat";
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Ecriture du profil brut : " + fichier + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Write raw profile : " + fichier + "\r\n";

                LectureEcriture.SauveRawSpec(fichier, yl);
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();


                // TIME UNITS : Duration Calculation in Seconds
                TimeSpan duree = dt2.Subtract(dt1);
                // Only the Hours, Minutes and Seconds components of the span enter the sum; its
                // Days component and fractional seconds do not.
                double dur_heures = duree.Hours;
                double dur_min = duree.Minutes;
                double dur_s = duree.Seconds;
                // Example: first frame at 22:10:00 and last at 23:40:30 with a 120 s exposure
                // gives 5430 + 120 = 5550 s.
                double duration = 3600 * dur_heures + 60 * dur_min + dur_s + n;


                // TIME UNITS : Start of Acquisition
                string dt_debut_acq = dt1.ToString("s");
                string mois = dt1.Month.ToString();
                if (dt1.Month < 10) { mois = "0" + mois; }
                string jour = dt1.Day.ToString();
                if (dt1.Day < 10) { jour = "0" + jour; }
                double hj = dt1.Hour;
                double mj = dt1.Minute;
                double sj = dt1.Second;
                // Start time as a fraction of a day: 21:36:00 gives (21 + 0.6 + 0) / 24 = 0.9.
                double hjm = (hj + mj / 60 + sj / 3600) / 24;


                // TIME UNITS : Middle of Acquisition
                Vhelio calcul = new Vhelio();
                // Calcul de demi-durée
                double dateJJ_j = (double)(dt1.Day) + hjm + (duration / 2) / 86400;

                // The mid-exposure day is the start day plus the start fraction plus half the
                // duration in days: day 14, 0.9 and 5550 s give 14 + 0.9 + 2775/86400 ≈ 14.932,
                // converted to a Julian day together with the start month and year.
                double dateJJ_jd = calcul.date2jd(dateJJ_j, dt1.Month, dt1.Year);

                // Calcul de la date de milieu de poser
                double dprec = 0;
                int jjmm = 0;
                int jjpre = 0;
                // jd2date turns the Julian day back into a fractional day, a month and a year,
                // which are used only for the log lines below.
                calcul.jd2date(dateJJ_jd, ref dprec, ref jjmm, ref jjpre);


                // TIME UNITS : display UI
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Date début de prise de vue : " + dt1.ToString("G") + "\r\n";
                    txtOut.Text = txtOut.Text + "(" + dt_debut_acq + ")\r\n";
                    txtOut.Text = txtOut.Text + "Durée : " + duration.ToString("0.0") + " secondes\r\n";
                    string dpre;
                    // The mid-exposure date is shown as day with three decimals, then month and
                    // year; the zero padding of the month depends on the start month dt1.Month.
                    if (dt1.Month < 10)
                        dpre = dprec.ToString(".000") + "/0" + jjmm.ToString() + "/" + jjpre.ToString();
                    else
                        dpre = dprec.ToString(".000") + "/" + jjmm.ToString() + "/" + jjpre.ToString();
                    txtOut.Text = txtOut.Text + "Date de milieu de prise de vue : " + dpre + "\r\n";
                    txtOut.Text = txtOut.Text + "Jour Julien du milieu de prise de vue : " + dateJJ_jd.ToString(".000") + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Acquisition starting date : " + dt1.ToString("G") + "\r\n";
                    txtOut.Text = txtOut.Text + "(" + dt_debut_acq + ")\r\n";
                    txtOut.Text = txtOut.Text + "Duration : " + duration.ToString("0.0") + " secondes\r\n";
                    string dpre;
                    if (dt1.Month < 10)
                        dpre = dprec.ToString(".000") + "/0" + jjmm.ToString() + "/" + jjpre.ToString();
                    else
                        dpre = dprec.ToString(".000") + "/" + jjmm.ToString() + "/" + jjpre.ToString();
                    txtOut.Text = txtOut.Text + "Mid-exposure date : " + dpre + "\r\n";
                    txtOut.Text = txtOut.Text + "Mid-exposure Julian day : " + dateJJ_jd.ToString(".000") + "\r\n";
                }
                // "Ok." marks a completed run just before the true return.
                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // All is OK
                return true;
            }
            catch (Exception ex)
            {
                // Concatenating the exception puts its full ToString text, type and stack trace
                // included, in the message box.
                MessageBox.Show("Erreur : " + ex, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        } // End Process_SA
    } // End of Class Spectro
}
