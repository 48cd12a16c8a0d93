/*
 * Turns a series of raw 2D long-slit frames into one wavelength-calibrated 1D spectrum, and
 * reports progress in a text box while polling a stop flag between stages. Frames are read into an
 * in-memory stack, offset- and dark-corrected, aligned vertically and sky-subtracted, then summed
 * so the tilt can be measured and the sum saved. The tilt is then applied to each frame, and each
 * frame gets a second sky pass and is written out. Each frame is extracted to a profile, and the
 * profiles are combined and calibrated in wavelength from the dispersion and the pixel of the
 * 6562.81 line. The spectrum can be divided by an instrument response, and is saved as DAT and
 * normalized FITS with a name built from the object and start time.
 */
using System;
using System.Windows.Forms;
using System.Threading.Tasks;
using dalsavan;

namespace dalsavan
{
	partial class Spectro
    {
        /// <summary>
        /// Returns true only when every stage completes, and false on a load or write failure, a
        /// bad geometry check, a user stop or any exception. Frames are read as entree plus a
        /// 1-based index plus Global.FITS, and all outputs are written under the prefix path. On
        /// success nom_out receives the generated spectrum base name. header is overwritten by
        /// every LoadImage call, so it carries the fields of the most recently loaded file.
        /// </summary>
        public bool process_quicklook(string path,
                                     string entree,
                                     int nombre,
                                     bool type_objet,
                                     string offset,
                                     string dark,
                                     string reponse_file,
                                     int pos_x,
                                     int pos_y,
                                     double dispersion,
                                     string objet,
                                     string sortie,
                                     ref string nom_out,
                                     ref FITS_2D header,
                                     TextBox txtOut)
		{
            try
            {
                FileIO oFIO = new FileIO();
                Processing processing = new Processing();
                string nom_simu;

                double exptime = 0.0;
                
				// buffer is reused throughout as the working image: each stage copies one stack
				// row into buffer.pic, processes it, and copies it back.
				IMAGE buffer = new IMAGE();
                buffer.pic = null;
                buffer.date = null;
                buffer.imax = 0;
                buffer.jmax = 0;
                buffer.jd = 0.0;
                buffer.exposure = 0.0;
                buffer.sh = 4095;
                buffer.sb = 0;
                
                txtOut.Text = "";

                // dt_d and dt_f become the DATE values of the first and last frames and later give
                // the acquisition span and the mid-exposure date.
                DateTime dt_d = DateTime.Now;
                DateTime dt_f = DateTime.Now;

                // With nombre below 1, entree names a single image. It is copied to path + "@@1"
                // so the rest of the method can treat it as a series of one frame named path +
                // "@@" + index.
                if (nombre < 1)
                {
                    nom_simu = entree + Global.FITS;
                    
					if (!oFIO.LoadImage(nom_simu, ref buffer, ref header)) return false;
					
                    nom_simu = path + "@@1" + Global.FITS;
                    
					if (!oFIO.writeFits32(nom_simu, buffer, header)) return false;
					
                    nombre = 1;
                    entree = path + "@@";
                }
                // Only the header of the first frame is read here, to get its size and exposure
                // before the stack is allocated; dt is used later for the summed exposure time.
                nom_simu = entree + "1" + Global.FITS;
                if (!oFIO.readFitsHeader(nom_simu, ref buffer)) return false;

                double dt = buffer.exposure;

                // fenêtre d'analyse du spectre
                int xs = buffer.imax / 2 - 200;
                int xe = buffer.imax / 2 + 200;

                // The analysis window is 400 columns centred on the image. For example, imax =
                // 1000 gives columns 300 to 700. Any imax of 401 or less makes xs fall below 1 and
                // is rejected.
                if ((xs < 1) || (xe > buffer.imax))
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("La longueur du spectre est insuffisante.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("The spectrum length is too short.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Each stack holds one row per frame with the whole image flattened, imax*jmax
                // pixels. tampon keeps the working frames; tampon2 receives the sky-subtracted
                // copies of the first pass.
                int[,] tampon = new int[nombre, buffer.imax * buffer.jmax];
                int[,] tampon2 = new int[nombre, buffer.imax * buffer.jmax];
                double[] Dt = new double[nombre];

                for (int k = 1; k <= nombre; k++)
                {
                    nom_simu = entree + (k).ToString() + Global.FITS;
                    if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Chargement de l'image : " + nom_simu + "\r\n";
                    else txtOut.Text = txtOut.Text + "Load the image : " + nom_simu + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    if (!oFIO.LoadImage(nom_simu, ref buffer, ref header)) return false;
                    // A zero exposure only triggers a warning and processing continues. Dt then
                    // holds 0 for that frame, which makes its dark coefficient 0.
                    if (buffer.exposure == 0)
                    {
                        if (Global.LANGUE == "FR") MessageBox.Show("Le temps de pose est nul dans l'image " + nom_simu + "\r" +
                             "ou entête FITS non conforme (mot clef EXPTIME absent)", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else MessageBox.Show("The exposure tile is null in image " + nom_simu + "\r" +
                            "or FITS header not valid (EXPTIME key not found)", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    }
                    Dt[k - 1] = buffer.exposure;
                    // DateTime.Parse throws if the DATE value is missing or unparseable, which
                    // lands in the catch block and returns false.
                    if (k == 1) dt_d = DateTime.Parse(buffer.date);
                    if (k == nombre) dt_f = DateTime.Parse(buffer.date);
                    if (k == nombre) exptime = buffer.exposure;

                    for (int ii = 0; ii < buffer.pic.Length; ii++)
                    {
                        tampon[k - 1, ii] = buffer.pic[ii];
                    }

                    // DoEvents lets the UI handle the stop button while this long loop runs on the
                    // UI thread, and Form1.StopPgm is checked right after it.
                    Application.DoEvents();
                    if (Form1.StopPgm == true)
                    {
                        if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                        else txtOut.Text = txtOut.Text + "User stop.\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        return false;
                    }
                }

                //***********offset
                if (offset != "")
                {
                    // The offset frame is subtracted pixel by pixel from every frame in the stack.
                    // Parallel.For returns only when all pixels are done, so capturing k inside
                    // the lambda is consistent.
                    nom_simu = offset + Global.FITS;
                    if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Soustraction de l'image d'offset : " + nom_simu + "\r\n";
                    else txtOut.Text = txtOut.Text + "Substract offset image : " + nom_simu + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    if (!oFIO.LoadImage(nom_simu, ref buffer, ref header)) return false;

                    for (int k = 0; k < nombre; k++)
                    {
                        Parallel.For(0, (buffer.pic.Length), (ii) =>
                        {
                            tampon[k, ii] = tampon[k, ii] - buffer.pic[ii];
                        });
                    }
                }
                if (dark != "")
                {
                    nom_simu = dark + Global.FITS;
                    if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Soustraction du dark : " + nom_simu + "\r\n";
                    else txtOut.Text = txtOut.Text + "Substract the dark : " + nom_simu + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    if (!oFIO.LoadImage(nom_simu, ref buffer, ref header)) return false;
                    if (buffer.exposure == 0)
                    {
                        if (Global.LANGUE == "FR") MessageBox.Show("Le temps de pose de l'image DARK est nul\r" +
                            "ou entête FITS non conforme (mot clef EXPTIME absent)", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else MessageBox.Show("The exposure time of DARK image is null\r" +
                            "or FITS header not valid (EXPTIME key not found)", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    // The dark is scaled to each frame's exposure. For example, a 300 s frame and
                    // a 600 s dark give coef = 0.5, so a dark pixel of 100 removes 50. If the dark
                    // exposure is 0, coef stays 1 and the dark is subtracted unscaled.
                    double t2 = buffer.exposure;

                    for (int k = 0; k < nombre; k++)
                    {
                        double coef = 1;
                        if (t2 != 0) coef = Dt[k] / (t2);
                        if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Coefficient du dark (" + (k + 1).ToString() + ") : " + coef.ToString("0.0000") + "\r\n";
                        else txtOut.Text = txtOut.Text + "Dark coefficient (" + (k + 1).ToString() + ") : " + coef.ToString("0.0000") + "\r\n";
                        
                        Parallel.For(0, (buffer.pic.Length), (ii) =>
                        {
                            // The (int) cast truncates the scaled dark toward zero before
                            // subtracting.
                            tampon[k, ii] = tampon[k, ii] - (int)(buffer.pic[ii] * coef);
                        });
                    }
                }
                //fin soustraction de l'offset et du dark

                /////////////////////////////
                double pos_ajust = 0.0;
                // y_int is the reference row that all frames are aligned to, and it later centres
                // the sky and extraction bands.
                double y_int = 0.0;
                //détection y_int////////////////////////////
                if (type_objet == true)
                {
                    // For an object, pos_y must leave 31 rows of margin on both sides inside rows
                    // 0 to jmax-1.
                    if (((pos_y - 31) < 0) || ((pos_y + 31) > (buffer.jmax - 1)))
                    {
                        if (Global.LANGUE == "FR") MessageBox.Show("La coordonnée Y de la raie Halpha semble incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else MessageBox.Show("The Halpha Y-coordinate seem to incorrect.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    pos_ajust = 0.0;
                    y_int = (double)pos_y;
                    if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Registration transverse à la coordonnée intermédiaire Y = " + y_int.ToString("0.00") + "\r\n";
                    else txtOut.Text = txtOut.Text + "Vertical registration at Y coordinate = " + y_int.ToString("0.00") + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    // k starts at 1, so the first frame is the unshifted reference. Each later
                    // frame is measured by l_pos_y3 inside columns xs..xe near pos_y and shifted
                    // by dy. For example, pos_y = 250 and a measured position of 252.3 give dy =
                    // -2.3.
                    for (int k = 1; k < nombre; k++)
                    {
                        for (int ii = 0; ii < (buffer.pic.Length); ii++)
                        {
                            buffer.pic[ii] = tampon[k, ii];
                        }
                        if (!processing.l_pos_y3(buffer, xs, xe, pos_y, ref pos_ajust)) return false;
                        double dy = y_int - pos_ajust;
                        processing.translate_interpol(0, dy, ref buffer);
                        for (int ii = 0; ii < (buffer.pic.Length); ii++)
                        {
                            tampon[k, ii] = buffer.pic[ii];
                        }
                    }
                }
                else
                {
                    y_int = (double)pos_y;
                }
                Application.DoEvents();
                if (Form1.StopPgm == true)
                {
                    if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                    else txtOut.Text = txtOut.Text + "User stop.\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    return false;
                }
                //calcul du fond de ciel
                int yb_s_h = 0;
                // The sky bands lie 24 to 54 rows below and above the rounded y_int. For example,
                // y_int = 250.4 rounds to 250, giving rows 196..226 below and 274..304 above.
                int yb_s_b = 0;
                int yb_i_h = 0;
                int yb_i_b = 0;
                if (type_objet == true)
                {
                    if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Retrait du fond de ciel\r\n";
                    else txtOut.Text = txtOut.Text + "Remove sky background\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    yb_i_b = ((int)(y_int + 0.5)) - 24;
                    yb_s_b = ((int)(y_int + 0.5)) - 54;
                    yb_i_h = ((int)(y_int + 0.5)) + 24;
                    yb_s_h = ((int)(y_int + 0.5)) + 54;

                    for (int k = 0; k < nombre; k++)
                    {
                        for (int ii = 0; ii < (buffer.pic.Length); ii++)
                        {
                            buffer.pic[ii] = tampon[k, ii];
                        }
                        // This first sky pass writes into tampon2, so tampon keeps the registered
                        // frames without sky removal for the second pass.
                        if (!processing.l_sky(ref buffer, yb_s_b, yb_i_b, yb_i_h, yb_s_h)) return false;
                        for (int ii = 0; ii < (buffer.pic.Length); ii++)
                        {
                            tampon2[k, ii] = buffer.pic[ii];
                        }
                    }
                }
                else
                {
                    for (int k = 0; k < nombre; k++)
                    {
                        for (int ii = 0; ii < (buffer.pic.Length); ii++)
                        {
                            tampon2[k, ii] = tampon[k, ii];
                        }
                    }

                }

                // buffer is cleared and the sky-subtracted frames are accumulated into it, giving
                // the integer pixel sum of all frames.
                Parallel.For(0, (buffer.pic.Length), (ii) =>
                {
                    buffer.pic[ii] = 0;
                });

                for (int k = 0; k < nombre; k++)
                {
                    Parallel.For(0, (buffer.pic.Length), (ii) =>
                    {
                        buffer.pic[ii] += tampon2[k, ii];
                    });
                }

                double theta_ajust = 0.0;
                if (type_objet == true)
                {
                    // The tilt is measured on the summed image over the window columns and the
                    // rows of the outer sky bands widened by 5. theta_ajust stays 0 when
                    // type_objet is false.
                    processing.l_ori(buffer, xs, (yb_s_b - 5), xe, (yb_s_h + 5), ref theta_ajust);
                }
                //correction de l'inclinaison
                if (type_objet == true)
                {
                    if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Correction du tilt (" + theta_ajust.ToString("0.00") + "°) \r\n";
                    else txtOut.Text = txtOut.Text + "Tilt correction (" + theta_ajust.ToString("0.00") + "°) \r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    // The sum is rotated about the central column, imax/2, by the measured angle.
                    processing.Tilt(ref buffer, buffer.imax / 2, theta_ajust);
                }
                //fin
                nom_simu = path + "_" + objet + Global.FITS;
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Sauvegarde du produit 0b : " + nom_simu + " (image 2D)\r\n";
                else txtOut.Text = txtOut.Text + "Save 0b product : " + nom_simu + " (2D image)\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                // The summed image's exposure is set to nombre times the first frame's exposure.
                // For example, 10 frames of 120 s give 1200 s.
                header.exptime = nombre * dt;
                if (!oFIO.writeFits32(nom_simu, buffer, header)) return false;

                Application.DoEvents();
                if (Form1.StopPgm == true)
                {
                    if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                    else txtOut.Text = txtOut.Text + "User stop.\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    return false;
                }

                if (type_objet == true)
                {
                    // The line row is measured again, now on the tilt-corrected sum, and this
                    // result replaces y_int for the second pass and for extraction.
                    if (!processing.l_pos_y3(buffer, xs, xe, pos_y, ref y_int)) return false;
                }
                else y_int = (double)pos_y;

                if (type_objet == true)
                {
                    if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Correction du tilt (deuxième passe)\r\n";
                    else txtOut.Text = txtOut.Text + "Tilt correction (second pass)\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    // The same angle is applied to each registered frame in tampon; these frames
                    // have not had sky removed yet.
                    for (int k = 0; k < nombre; k++)
                    {
                        for (int ii = 0; ii < (buffer.pic.Length); ii++)
                        {
                            buffer.pic[ii] = tampon[k, ii];
                        }
                        processing.Tilt(ref buffer, buffer.imax / 2, theta_ajust);
                        for (int ii = 0; ii < (buffer.pic.Length); ii++)
                        {
                            tampon[k, ii] = buffer.pic[ii];
                        }
                    }
                    Application.DoEvents();
                    if (Form1.StopPgm == true)
                    {
                        if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                        else txtOut.Text = txtOut.Text + "User stop.\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        return false;
                    }
                }
                if (type_objet == true)
                {
                    if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Retrait du fond de ciel (deuxième passe)\r\n";
                    else txtOut.Text = txtOut.Text + "Remove sky background (second pass)\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    yb_i_b = ((int)(y_int + 0.5)) - 24;
                    yb_s_b = ((int)(y_int + 0.5)) - 54;
                    yb_i_h = ((int)(y_int + 0.5)) + 24;
                    yb_s_h = ((int)(y_int + 0.5)) + 54;

                    // The second pass checks the full ±54 row span of the sky bands against the
                    // image height, because the first check only covered ±31.
                    if ((yb_s_b < 0) || (yb_s_h > (buffer.jmax - 1)))
                    {
                        if (Global.LANGUE == "FR") MessageBox.Show("La coordonnée Y de la raie Halpha semble incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else MessageBox.Show("The Halpha Y-coordinate seem to incorrect.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    for (int k = 0; k < nombre; k++)
                    {
                        for (int ii = 0; ii < (buffer.pic.Length); ii++)
                        {
                            buffer.pic[ii] = tampon[k, ii];
                        }
                        if (!processing.l_sky(ref buffer, yb_s_b, yb_i_b, yb_i_h, yb_s_h)) return false;
                        for (int ii = 0; ii < (buffer.pic.Length); ii++)
                        {
                            tampon[k, ii] = buffer.pic[ii];
                        }
                    }
                }

                // Each fully corrected frame is written as path + "@" + index, using the header
                // currently held.
                for (int k = 0; k < nombre; k++)
                {
                    for (int ii = 0; ii < (buffer.pic.Length); ii++)
                    {
                        buffer.pic[ii] = tampon[k, ii];
                    }
                    int k2 = k + 1;
                    nom_simu = path + "@" + k2.ToString() + Global.FITS;
                    if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Ecriture de l'image 2D : " + nom_simu + "\r\n";
                    else txtOut.Text = txtOut.Text + "Write 2D image : " + nom_simu + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    if (!oFIO.writeFits32(nom_simu, buffer, header)) return false;

                    Application.DoEvents();
                    if (Form1.StopPgm == true)
                    {
                        if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                        else txtOut.Text = txtOut.Text + "User stop.\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        return false;
                    }
                }
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Binning optimal\r\n";
                else txtOut.Text = txtOut.Text + "Optimal binning\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                double[,] profile = new double[nombre, (buffer.imax)];
                double[] star = new double[(buffer.imax)];
                double[] star2 = new double[(buffer.imax)];

                // The extraction band is the rounded y_int ±18 rows for an object and ±30 rows
                // otherwise.
                int yb_i = 0; 
				int yb_s = 0;
                if (type_objet == true)
                {
                    yb_i = ((int)(y_int + 0.5)) - 18;
                    yb_s = ((int)(y_int + 0.5)) + 18;
                }
                else
                {
                    yb_i = ((int)(y_int + 0.5)) - 30;
                    yb_s = ((int)(y_int + 0.5)) + 30;
                }
                IMAGE oBuffer2 = new IMAGE();
                oBuffer2.pic = null;
                oBuffer2.date = null;
                oBuffer2.imax = 0;
                oBuffer2.jmax = 0;
                oBuffer2.jd = 0.0;
                oBuffer2.exposure = 0.0;
                oBuffer2.sh = 4095;
                oBuffer2.sb = 0;

                // The summed 2D image just written is read back into oBuffer2 and passed to l_opt5
                // with every frame.
                nom_simu = path + "_" + objet + Global.FITS;
                if (!oFIO.LoadImage(nom_simu, ref oBuffer2, ref header)) return false;

                for (int k = 0; k < nombre; k++)
                {
                    for (int ii = 0; ii < (buffer.pic.Length); ii++)
                    {
                        buffer.pic[ii] = tampon[k, ii];
                    }
                    double offset_min = 20;
                    // l_opt5 extracts a 1D profile of imax samples from the frame within rows
                    // yb_i..yb_s, and it also receives the summed image and offset_min. Each
                    // profile becomes one row of profile and is saved as path + "@raw" + index +
                    // ".dat".
                    if (!processing.l_opt5(buffer, oBuffer2, ref star, yb_i, yb_s, offset_min)) return false;
                    star.CopyTo(star2, 0);
                    for (int i = 0; i < buffer.imax; i++)
                    {
                        profile[k, i] = star[i];
                    }
                    int k2 = k + 1;
                    nom_simu = path + "@raw" + k2.ToString() + ".dat";

                    if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Ecriture du profil brut : " + nom_simu + "\r\n";
                    else txtOut.Text = txtOut.Text + "Write raw profile : " + nom_simu + "\r\n";
                    oFIO.SauveRawSpec(nom_simu, star);
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                double somme_med_lim = 10.0;
                double[] star3 = new double[(buffer.imax)];
                int edge_max = 0;
                // compo_somme merges the nombre rows of profile into the single profile star3,
                // using the limit 10.0 and the mode value 1; edge_max is returned but not read
                // here.
                processing.compo_somme(profile, ref star3, nombre, somme_med_lim, 1, ref edge_max);

                Application.DoEvents();
                if (Form1.StopPgm == true)
                {
                    if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                    else txtOut.Text = txtOut.Text + "User stop.\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    return false;
                }

                nom_simu = path + "@star.dat";
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Sauvegarde du profil non étalonné : " + nom_simu + "\r\n";
                else txtOut.Text = txtOut.Text + "Save uncalibrated spectral profile : " + nom_simu + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                oFIO.SauveRawSpec(nom_simu, star3);

                double[,] expectra = new double[1, 1];
                // This converts the pixel profile to a linear wavelength scale, anchored at
                // 6562.81 Å at column pos_x with the given dispersion. Row 0 of expectra holds
                // wavelengths and row 1 holds intensities, so Length/2 is the sample count.
                processing.pic2data_lin(star3, ref expectra, dispersion, 6562.81, pos_x, (dispersion / 2.0), false);

                if (reponse_file.Length != 0)
                {
                    // The spectrum is copied into spectra_corr, which divise_spectre2 then divides
                    // by the response loaded from reponse_file.
                    int long_expectra = expectra.Length / 2;
                    double[,] spectra_corr = new double[2, (long_expectra)];
                    for (int i = 0; i < (long_expectra); i++)
                    {
                        spectra_corr[0, i] = expectra[0, i];
                        spectra_corr[1, i] = expectra[1, i];
                    }
                    int lng_rep = long_expectra;

                    nom_simu = reponse_file + Global.FITS;

                    if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Division par la réponse instrumentale : " + nom_simu + "\r\n";
                    else txtOut.Text = txtOut.Text + "Divide by the instrumental response : " + nom_simu + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    double[,] Data_rep = new double[1, 1];
                    if (!oFIO.ChargeSpectreFits(nom_simu, ref Data_rep)) return false;
                    int bidon = Data_rep.Length / 2;
                    processing.divise_spectre2(spectra_corr, lng_rep, Data_rep, bidon, false);

                    // After division, -32000 marks samples with no response value. j1 skips the
                    // leading marked run, and lg counts the following unmarked run. For example,
                    // [-32000, -32000, 5, 6, 7, -32000] gives j1 = 2 and lg = 3, so only 5, 6, 7
                    // are kept in the rebuilt expectra.
                    int j1 = 0;
                    int j2 = 0;
                    int lg = 0;
                    while ((spectra_corr[1, j1] == -32000) && (j1 < (long_expectra - 1))) j1++;
                    j2 = j1;

                    lg = 0;
                    while ((spectra_corr[1, j2] != -32000) && (j2 < (long_expectra - 1)))
                    {
                        j2++;
                        lg++;
                    }
                    expectra = new double[2, (lg)];
                    for (int i = 0; i < lg; i++)
                    {
                        expectra[0, i] = spectra_corr[0, i + j1];
                        expectra[1, i] = spectra_corr[1, i + j1];
                    }
                }

                // The duration is the span between the first and last frame dates plus the last
                // frame's exposure. For example, a 10 min span with a 300 s exposure gives 900 s.
                // Hours, Minutes and Seconds are components of the span, not totals.
                TimeSpan ts = dt_f.Subtract(dt_d);
                double hh = ts.Hours;
                double mn = ts.Minutes;
                double ss = ts.Seconds;
                double delai = 3600.0 * hh + 60.0 * mn + ss + exptime;

                string datatot = dt_d.ToString("s");
                string datatot_a = (dt_d.Year).ToString();
                string datatot_mm = (dt_d.Month).ToString();
                if (dt_d.Month < 10) datatot_mm = "0" + datatot_mm;
                string datatot_j = (dt_d.Day).ToString();
                if (dt_d.Day < 10) datatot_j = "0" + datatot_j;
                double datatot_h = dt_d.Hour;
                double datatot_m = dt_d.Minute;
                double datatot_s = dt_d.Second;
                // The fraction of the day at the start is converted to three digits with the point
                // removed. For example, 02:24:00 gives 0.1, then ".100", then "100".
                double day_fraction = (datatot_h + (datatot_m / 60.0) + (datatot_s / 3600)) / 24;
                string day_fraction_ = day_fraction.ToString(".000", System.Globalization.CultureInfo.InvariantCulture);
                day_fraction_ = day_fraction_.Replace(".", "");

                // The spectrum name is "_" + object in lower case without spaces + "_" + YYYYMMDD
                // + "_" + those three digits. An object "Star A" gives "_stara_" followed by the
                // date part.
                string data_tot_nom_spectre = "_" + objet.Replace(" ", "").ToLower() + "_" + datatot_a + datatot_mm + datatot_j + "_" + day_fraction_;

                // Julian Day
                Vhelio helio = new Vhelio();
                // The mid-exposure instant is the start day plus its fraction plus half the
                // duration in days. It is converted to a Julian day, and jd2date turns that Julian
                // day back into a calendar day, month and year for the report.
                double d2 = dt_d.Day + day_fraction + ((delai / 2.0) / 86400);
                double jjjj = helio.date2jd(d2, dt_d.Month, dt_d.Year);

                double jour = 0.0;
                int mois = 0;
                int annee = 0;
                helio.jd2date(jjjj, ref jour, ref mois, ref annee);

                //On va préparer les headers pour les deux fichiers de sortie
                int PHASELAMBDA = expectra.Length / 2;
                // The 1D FITS header describes a linear wavelength axis. crval1 is the first
                // wavelength at crpix1 = 1, and cdelt1 is the step between the first two samples,
                // so expectra must hold at least two samples.
                FITS hdr;
                hdr.bitpix = -32;
                hdr.naxis = 1;
                hdr.naxis1 = PHASELAMBDA;
                hdr.naxis2 = 0;
                hdr.crval1 = expectra[0, 0]; // longueur de réference à pixel = 1
                hdr.cdelt1 = expectra[0, 1] - expectra[0, 0]; // dans l'unité de l'axe des abscisse (ici Angstrom)
                hdr.objname = objet;
                hdr.date_obs = datatot; //DATE-OBS in format : YYYY-MM-DDThh:mm:ss[.SSS...]; 
                hdr.exptime = delai; // EXPTIME = Exposure time in seconds //
                hdr.bss_inst = ""; // name of the instrument // //TELESCOP
                hdr.bss_site = ""; // where the telescope is // //TELESCOP
                hdr.observer = ""; // name of the observer // //OBSERVER
                hdr.bss_typical_resolution = "0";
                hdr.bss_resolution = ""; // shape of the line spread function : GAUS G / RECT R / TRIA T / Unknown U // //FILTER = specresp

                hdr.resolution = 0.0; // Nominal Resolution, in meters //
                hdr.bss_wave_resolution = ""; // Wavelenght Resolution, in meters
                hdr.cunit1 = "Angstrom";
                hdr.ctype1 = "Wavelength";

                hdr.bunit = ""; // intensity unit // //BUNIT
                hdr.btype = ""; // telescope/calibration/simulated // 
                hdr.o_cal = ""; // Object spectra : RAW/NOTCALIBRATED/CALIBRATED/MULTIPLE/OTHER // //
                hdr.s_cal = ""; // Sky spectra : RAW/NOTCALIBRATED/CALIBRATED/MULTIPLE/OTHER // //
                hdr.q_cal = 0;
                hdr.origin = ""; // ORIGIN // //ORIGIN
                hdr.crpix1 = 1;
                hdr.bss_vhel = 0.0; // radial velocity
                hdr.bss_cosm = "Removed"; // is cosmic correction applied // //
                hdr.bss_tell = "None"; // is telluric correction applied // //
                hdr.bss_norm = "None"; // is normalization correction applied // //
                hdr.version = Global.VERSION; // File format version. //
                hdr.bss_ord = ""; // specified if individual orders are present // //
                hdr.comment1 = "Generated by ISIS software";
                hdr.comment2 = "";
                hdr.objra = "";
                hdr.objdec = "";
                hdr.objbmag = 0.0;
                hdr.objvmag = 0.0;
                hdr.sptype = "";
                hdr.objrv = 0.0;
                // jd_obs is the Julian day of the first frame's start, and jd_mid is the
                // mid-exposure Julian day; both are rounded to 4 decimals.
                hdr.jd_obs = Math.Round(helio.date2jd(dt_d), 4);
                hdr.jd_mid = Math.Round(jjjj, 4);
                hdr.jd_hel = 0.0;
                hdr.exptime2 = "";
                hdr.longitude = 0;
                hdr.latitude = 0;
                hdr.altitude = 0;

                //FIN Header FITS
                
				// Passage en float
                float[] star4 = new float[PHASELAMBDA];

                
				nom_simu = path + data_tot_nom_spectre + ".dat";
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Ecriture du profil final (DAT) : " + nom_simu + "\r\n";
                else txtOut.Text = txtOut.Text + "Write final profile (DAT) : " + nom_simu + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                // The DAT file receives the spectrum before normalization.
                oFIO.SauveSpectre(nom_simu, expectra);

                // The normalization interval runs from the sixth wavelength to the one five
                // samples before the end; normalise_spectre returns the continuum level in Cont.
                double lambda_norm_min = expectra[0, 5];
                double lambda_norm_max = expectra[0, expectra.GetLength(1) - 5];

                double Cont = 0.0;
                processing.normalise_spectre(expectra, lambda_norm_min, lambda_norm_max, ref Cont);

                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Valeur de normalisation : " + Cont.ToString("0.0") + "\r\n";
                else txtOut.Text = txtOut.Text + "Normalization value : " + Cont.ToString("0.0") + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // star4 is filled after normalise_spectre, so the FITS file gets the values
                // expectra holds after that call, converted to float.
                for (int i = 0; i < PHASELAMBDA; i++)
                {
                    star4[i] = (float)expectra[1, i];
                }
                nom_simu = path + data_tot_nom_spectre + Global.FITS;
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Ecriture du profil final (FITS) : " + nom_simu + "\r\n";
                else txtOut.Text = txtOut.Text + "Write final profile (FITS) : " + nom_simu + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                oFIO.writeFits_Bess(nom_simu, star4, hdr);
                
				txtOut.Text = txtOut.Text + "-------------------------------------\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Date début de prise de vue : " + dt_d.ToString("G") + "\r\n";
                else txtOut.Text = txtOut.Text + "Acquisition starting date : " + dt_d.ToString("G") + "\r\n";
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Durée : " + delai.ToString("0.0") + " secondes\r\n";
                else txtOut.Text = txtOut.Text + "Duration : " + delai.ToString("0.0") + " secondes\r\n";
                string jutot;
                if (Global.LANGUE == "FR")
                {
                    // The displayed day keeps three decimals from jour, and the month is
                    // zero-padded when the start month is below 10.
                    if (dt_d.Month < 10) jutot = jour.ToString(".000") + "/0" + mois.ToString() + "/" + annee.ToString();
                    else jutot = jour.ToString(".000") + "/" + mois.ToString() + "/" + annee.ToString();
                    txtOut.Text = txtOut.Text + "Date de milieu de prise de vue : " + jutot + "\r\n";
                }
                else
                {
                    if (dt_d.Month < 10) jutot = jour.ToString(".000") + "/0" + mois.ToString() + "/" + annee.ToString();
                    else jutot = jour.ToString(".000") + "/" + mois.ToString() + "/" + annee.ToString();
                    txtOut.Text = txtOut.Text + "Mid-exposure date : " + jutot + "\r\n";
                }
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Jour Julien du milieu de prise de vue : " + jjjj.ToString(".000") + "\r\n";
                else txtOut.Text = txtOut.Text + "Mid-exposure Julian day : " + jjjj.ToString(".000") + "\r\n";
                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Only the base name, without path or extension, is returned so the caller can
                // build both output file names.
                nom_out = data_tot_nom_spectre;
                return true;
            }
			catch (Exception ex)
            {
                // Any exception, including date parsing or index errors, is shown with its full
                // text and the method reports failure.
                MessageBox.Show("Erreur : " + ex);
                return false;
            }
        } // process
    } // Spectro
} //namespace
