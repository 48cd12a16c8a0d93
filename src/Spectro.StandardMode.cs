/*
 * Reduces a sequence of 2D spectral frames to wavelength-calibrated 1D spectra in one long
 * synchronous pass. Each frame is held as a row of the tampon array and copied through the shared
 * buffer image for every correction step. Frames are offset, dark and flat corrected, cleaned,
 * straightened, registered in Y, tilt corrected and sky subtracted, then binned into profiles. The
 * summed profile and each frame's profile are calibrated by the fit that flag_reseau selects, then
 * corrected, normalized, optionally re-registered and summed with weights. Results go to FITS,
 * DAT, XML and log files, progress goes to txtOut, and Form1.StopPgm is polled between stages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Xml;

namespace dalsavan
{
    partial class Spectro
    {
        /// <summary>
        /// Returns true when the whole pipeline finishes, or when the uncalibrated branch saves its
        /// products and exits early. Returns false on a failed load or write, a size or exposure
        /// check, a user stop, a declined coordinate dialog or any exception, and files already
        /// written stay on disk. Frames are read as spectre_name followed by 1 to n and
        /// Global.FITS, where n is param.nombre. On return, the ref arguments hold the dispersion
        /// coefficients A0–A4 for the modes that copy them back, the output base name nom_out, the
        /// resolution text and the line lists filled by the modes that take them.
        /// </summary>
        public bool Standard_Process(string path, string spectre_name, string offset_name, string dark_name, string flat_name, string calib_name,
                    string calib_flat_name, string cosme_name,
                    double pixel_size, double lambda_first_line, double pos_first_line, double shift,
                    int limite_x1, int limite_x2, STANDARD_PARAM param, string nom_objet, string instrument, string site,
                    string observateur, ref string resolution_power, double delta_heure, int flag_reseau, int flag_y, bool flag_NoSky, int binning,
                    ref double A0, ref double A1, ref double A2, ref double A3, ref double A4, ref string nom_out,
                    ref FITS_2D header, bool flag_crop, bool flag_cosmique, double force_cosmique,
                    int BinY1, int BinY2, int BinY3, int BinY4, int BinHauteur, bool FlagOpt, double filtre, double coefficient_rejection,
                    double RON, double gain, bool EtalonnageSpectral, bool flag_interpol, bool flag_somme, bool flag_atmo, bool flag_atmo2,
                    double AOD, bool flag_RV, double longitude, double latitude, double altitude, bool flag_recentrer,
                    ref double[] liste_lambda, ref double[] liste_position, string line_list,
                    bool flag_calib_mode, bool del_tempo_file, ref bool flag_out_type, bool flag_SA, bool flag_absorption,
                    bool flag_add_observer_name, string object_suffix, string calib_suffix, string calib_prefix, int camera_model,
                    string RA_H, string RA_M, string RA_S, string DEC_D, string DEC_M, string DEC_S,
                    double register_lambda1, double register_lambda2, 
                    TextBox txtOut)
        {
            // Every exception thrown from here to the end is caught at the bottom, shown in a
            // message box and turned into a false result. This includes parse failures on header
            // dates or coordinates and array index errors.
            try
            {
                FileIO fileIO = new FileIO();
                Processing processClass = new Processing();
                // TEXP2 is the exposure of the last frame. It is added to the span between the
                // first and last start times to give the sequence duration, and half of it gives
                // the mid-exposure offset of each frame.
                double TEXP2 = 0;
                // coef is the dark scale factor of the first frame. It is only written to the log
                // file at the end; each frame uses its own factor.
                double coef = 1.0;
                bool flag_absolute = false;
                // Mode 2 with a reference line position of zero selects the raw fit from the given
                // coefficients (l_calib_free_raw). That path also skips building any calibration
                // lamp or lateral profile.
                if (pos_first_line == 0 && flag_reseau == 2) flag_absolute = true;
                // buffer is the working image shared by every stage. A correction copies one
                // tampon row into buffer.pic, processes it and copies it back. Loading an offset,
                // dark, flat, lamp or saved image replaces its pixels and size, and also refills
                // header.
                IMAGE buffer;
                buffer.pic = null;
                buffer.date = null;
                buffer.imax = 0;
                buffer.jmax = 0;
                buffer.jd = 0;
                buffer.exposure = 0;
                buffer.sh = 4095;
                buffer.sb = 0;
                txtOut.Text = "";
                DateTime DateRef = System.DateTime.Now;
                DateTime DateRef2 = System.DateTime.Now;
                // The frame count, target name, response file name and transmission file name all
                // come from param.
                int n_spec = param.nombre;
                string objet = param.objet;
                string response_name = param.reponse_name;
                string atmo_name = param.atmophere_name;

                string FileName = "";
                // With no frame count, the single image named spectre_name is copied to path@@1,
                // and spectre_name becomes path@@. The numbered loop below then reads that image
                // as frame 1 of a one-frame sequence.
                if (n_spec < 1)
                {
                    FileName = spectre_name + Global.FITS;
                    if (!fileIO.LoadImage(FileName, ref buffer, ref header)) return (false);
                    FileName = path + "@@1" + Global.FITS;
                    if (!fileIO.writeFits32(FileName, buffer, header)) return (false);
                    n_spec = 1;
                    spectre_name = path + "@@";
                }
                // This array is filled with the current time only so it has a value for every
                // frame. The loop below overwrites each entry with the frame's parsed header date.
                DateTime[] dateArray = new DateTime[n_spec];
                for (int i = 0; i < n_spec; i++) dateArray[i] = System.DateTime.Now;

                // Only the header of frame 1 is read here. It gives the image width for the
                // X-limit check and the exposure that labels the sequence, so 5 frames of 300 s
                // give the text "5 x 300 s".
                FileName = spectre_name + "1" + Global.FITS;
                if (!fileIO.readFitsHeader(FileName, ref buffer)) return (false);
                string temps2 = n_spec.ToString() + " x " + buffer.exposure.ToString() + " s";

                // These modes take the spectrum between the two X limits, so the limits are put in
                // order first: 900 and 100 become 100 and 900. Equal limits, a left limit below 1
                // or a right limit beyond the image width stop the run. Other modes ignore the
                // limits at this point.
                switch (flag_reseau)
                {
                    case 2:
                    case 9:
                    case 10:
                    case 12:
                    case 20:
                    case 30:
                    case 31:
                        {
                            if (limite_x1 > limite_x2)
                            {
                                int itampon = limite_x1;
                                limite_x1 = limite_x2;
                                limite_x2 = itampon;
                            }
                            if (limite_x1 == limite_x2 || limite_x1 < 1 || limite_x2 > buffer.imax)
                            {
                                if (Global.LANGUE == "FR")
                                {
                                    MessageBox.Show("Délimitation horizontale de la zone du spectre incorrecte (Limite X1, Limite x2).", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                else
                                {
                                    MessageBox.Show("Invalid spectrum horizontal zone definition (Left limit, Right limit).", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                return (false);
                            }
                        }
                        break;
                }

                // tampon has one int row per frame that holds the whole frame, or only the cropped
                // band of wide_y lines. tampon_original only receives the frames after the first
                // sky pass; the later stages read and write tampon.
                int[,] tampon, tampon_original;
                if (flag_crop)
                {
                    tampon = new int[n_spec, buffer.imax * param.wide_y];
                    tampon_original = new int[n_spec, buffer.imax * param.wide_y];
                }
                else
                {
                    tampon = new int[n_spec, buffer.imax * buffer.jmax];
                    tampon_original = new int[n_spec, buffer.imax * buffer.jmax];
                }
                // imax2 and jmax2 are the uncropped size of frame 1. Every later frame, and the
                // offset, dark and flat, must match this size before any cropping, or the run
                // stops with a message.
                int imax2 = buffer.imax;
                int jmax2 = buffer.jmax;

                // Temps d'exposition unitaire
                double[] exptime_unit = new double[n_spec];
                // The summed exposure becomes EXPTIME of the summed 2D images. The per-frame
                // values scale each frame's dark and go into that frame's output headers.
                double exptime_tot = 0;

                // Frames are numbered from 1 in file names but stored from row 0, so frame i goes
                // to tampon row i-1.
                for (int i = 1; i <= n_spec; i++)
                {
                    FileName = spectre_name + i.ToString() + Global.FITS;

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Chargement de l'image : " + FileName + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Load the image : " + FileName + "\r\n";
                    }
                    // Moving the caret to the end and calling Application.DoEvents lets the log
                    // box repaint and a stop click register during this long call on the UI
                    // thread. The same three lines follow most log messages below.
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // LoadImage replaces buffer and header with the frame. The size test after it
                    // compares the uncropped frame, before any crop.
                    if (!fileIO.LoadImage(FileName, ref buffer, ref header)) return (false);
                    if (buffer.imax != imax2 || buffer.jmax != jmax2)
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("La taille des images à traiter n'est pas homgène.", Global.APPLICATION,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("Uncoherent size of input images.", Global.APPLICATION,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return (false);
                    }
                    // Controle temps de pose

                    if (buffer.exposure == 0.0)
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("Le temps de pose est nul dans l'image " + FileName + "\r" +
                                "ou entête FITS non conforme (mot clef EXPTIME absent)", Global.APPLICATION,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("The exposure tile is null in image " + FileName + "\r" +
                                "or FITS header not valid (EXPTIME key not found)", Global.APPLICATION,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return (false);
                    }
                    // A frame with zero exposure has already stopped the run above, so every
                    // stored exposure is non-zero. That keeps the later dark ratios and
                    // mid-exposure offsets meaningful.
                    exptime_unit[i - 1] = buffer.exposure;
                    exptime_tot = exptime_tot + buffer.exposure;


                    // DateRef is the start of the first frame and DateRef2 the start of the last
                    // frame. Their difference plus TEXP2 gives the duration of the whole sequence.
                    if (i == 1)
                    {
                        DateRef = DateTime.Parse(buffer.date);
                    }

                    if (i == n_spec)
                    {
                        DateRef2 = DateTime.Parse(buffer.date);
                    }
                    if (i == n_spec)
                    {
                        TEXP2 = buffer.exposure;
                    }

                    // DateTime.Parse throws on a header date it cannot read. The outer catch turns
                    // that into a false result.
                    dateArray[i - 1] = DateTime.Parse(buffer.date);

                    if (flag_crop)
                    {
                        int x1, x2, y1, y2;
                        x1 = 1;
                        x2 = buffer.imax;
                        y1 = param.pos_y - param.wide_y / 2;
                        y2 = y1 + param.wide_y - 1;
                        if (!processClass.Crop(ref buffer, x1, y1, x2, y2)) return (false);

                    }
                    int a;
                    // The row copy uses buffer.pic.Length, which is the cropped size when
                    // cropping. It therefore fits the row width chosen when tampon was allocated.
                    for (a = 0; a < buffer.pic.Length; a++)
                    {

                        tampon[i - 1, a] = buffer.pic[a];
                    }

                    Application.DoEvents();
                    // Form1.StopPgm is a shared flag that a stop action can set while DoEvents
                    // runs. When it is set, the run ends with false right away, and files written
                    // so far remain.
                    if (Form1.StopPgm)
                    {
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "User stop.\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        return (false);
                    }
                }

                // ********************** REMOVE OFFSET ***********************************************

                if (offset_name != "")
                {
                    // The offset is checked against the uncropped size, cut to the band when
                    // cropping, and then subtracted pixel by pixel from every frame row.
                    FileName = offset_name + Global.FITS;
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Soustraction de l'offset : " + FileName + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Substract the offset : " + FileName + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (!fileIO.LoadImage(FileName, ref buffer, ref header)) return (false);


                    if (buffer.imax != imax2 || buffer.jmax != jmax2)
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("La taille de l'image d'offset n'est pas cohérente avec celles des images à traiter.",
                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("Uncoherent size of offset image relative to images to process.",
                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return (false);
                    }

                    // CropBand must run after the size check, because that check compares against
                    // the uncropped size.
                    if (flag_crop && !CropBand(processClass, ref buffer, param)) return (false);

                    // Each Parallel.For finishes before the outer loop moves on, so the captured
                    // frame index i stays fixed during a pass. Every pixel index is written by
                    // exactly one iteration.
                    for (int i = 0; i < n_spec; i++)
                    {
                        Parallel.For(0, buffer.pic.Length, ii =>
                        {
                            tampon[i, ii] = tampon[i, ii] - buffer.pic[ii];
                        });
                    }
                }
                // **************************** REMOVE DARK ***************************************

                if (dark_name != "")
                {

                    // The dark must match the frame size and carry a non-zero exposure. It is then
                    // scaled separately for each frame.
                    FileName = dark_name + Global.FITS;
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Soustraction du dark : " + FileName + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Substract the dark : " + FileName + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (!fileIO.LoadImage(FileName, ref buffer, ref header)) return (false);
                    if (buffer.imax != imax2 || buffer.jmax != jmax2)
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("La taille de l'image de dark n'est pas cohérente avec celles des images à traiter.",
                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("Uncoherent size of dark image relative to images to process.",
                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return (false);
                    }
                    if (buffer.exposure == 0.0)
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("Le temps de pose de l'image " + FileName + " est nul\r" +
                                "ou entête FITS non conforme (mot clef EXPTIME absent)", Global.APPLICATION,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            MessageBox.Show("The exposure time of image " + FileName + " is null\r" +
                                "or FITS header not valid (EXPTIME key not found)", Global.APPLICATION,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        return (false);
                    }

                    // The dark exposure is read before cropping, because CropBand may replace
                    // buffer's content.
                    double exp_dark = buffer.exposure;
                    if (flag_crop && !CropBand(processClass, ref buffer, param)) return (false);

                    for (int i = 0; i < n_spec; i++)
                    {
                        double coef_i = 1.0;
                        // The dark is scaled by frame exposure over dark exposure, and each
                        // product is truncated to int. A 300 s frame with a 600 s dark gives 0.5,
                        // so a dark pixel of 81 removes 40 ADU.
                        if (exp_dark != 0.0) coef_i = exptime_unit[i] / exp_dark;
                        // Only the first frame's factor is kept for the log. The subtraction
                        // itself uses coef_i for each frame.
                        if (i == 0) coef = coef_i;
                        int ni = i + 1;
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Coefficient du dark (" + ni.ToString() + ") : " + coef_i.ToString("0.0000") + "\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Dark coefficient (" + ni.ToString() + ") : " + coef_i.ToString("0.0000") + "\r\n";
                        }

                        Parallel.For(0, buffer.pic.Length, ii =>
                        {
                            tampon[i, ii] = tampon[i, ii] - (int)(buffer.pic[ii] * coef_i);
                        });
                    }
                }

                // ************** DIVIDE BY FLAT FIELD

                double[] flat_background = new double[buffer.imax];
                // flag_background keeps the value 1.0 in every column throughout this method. The
                // later multiplications and divisions by it therefore leave profiles unchanged,
                // and its zero checks never trigger.
                for (int i = 0; i < buffer.imax; i++) flat_background[i] = 1.0;

                if (flat_name != "")
                {
                    FileName = flat_name + Global.FITS;
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Division par le flat-field : " + FileName + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Divide by the flat-field : " + FileName + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (!fileIO.LoadImage(FileName, ref buffer, ref header)) return (false);
                    if (buffer.imax != imax2 || buffer.jmax != jmax2)
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("La taille de l'image flat-field n'est pas cohérente avec celles des images à traiter.",
                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("Uncoherent size of flat-field image relative to images to process.",
                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return (false);
                    }
                    // The flat's level is measured by GetBackground at pos_y of the uncropped
                    // flat. The limit-based modes measure between the X limits; the others measure
                    // from column 2 to imax-2. Dividing by the flat and multiplying by this level
                    // keeps frames on their ADU scale.
                    int level = 0;
                    switch (flag_reseau)
                    {
                        case 2:
                        case 9:
                        case 10:
                        case 12:
                        case 20:
                        case 30:
                        case 31:
                            processClass.GetBackground(buffer, limite_x1, limite_x2, param.pos_y, ref level);
                            break;
                        default:
                            processClass.GetBackground(buffer, 2, buffer.imax - 2, param.pos_y, ref level);
                            break;
                    }
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Niveau du flat-field : " + level.ToString() + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Flat-field level : " + level.ToString() + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (flag_crop && !CropBand(processClass, ref buffer, param)) return (false);

                    for (int i = 0; i < n_spec; i++)
                    {
                        Parallel.For(0, buffer.pic.Length, ii =>
                        {
                            // Flat pixels of zero leave the frame pixel unchanged instead of
                            // dividing by zero. Otherwise, a frame value of 1000 under a flat
                            // value of 20000 with level 25000 becomes 1250 after truncation.
                            if (buffer.pic[ii] != 0)
                            {
                                tampon[i, ii] = (int)((double)tampon[i, ii] / (double)buffer.pic[ii] * (double)level);
                            }
                        });
                    }
                }
                Application.DoEvents();
                // This stop check covers the whole calibration-image stage, since the offset, dark
                // and flat loops have no check of their own.
                if (Form1.StopPgm)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "User stop.\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    return (false);
                }
                // ************** COSMETIQUE

                if (cosme_name.Trim().Length != 0)
                {

                    // Cosmic receives cosme_name as given; the .lst name only appears in the log
                    // line. Each frame is copied into buffer, corrected and copied back, and a
                    // failure stops the run.
                    FileName = cosme_name + ".lst";
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Correction cosmétique : " + FileName + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Cosmetic correction : " + FileName + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    for (int i = 0; i < n_spec; i++)
                    {
                        int a;
                        for (a = 0; a < buffer.pic.Length; a++)
                        {
                            buffer.pic[a] = tampon[i, a];
                        }
                        if (!processClass.Cosmic("", ref buffer, cosme_name)) return (false);
                        for (a = 0; a < buffer.pic.Length; a++)
                        {
                            tampon[i, a] = buffer.pic[a];
                        }
                    }
                }

                // ************** COSMIC RAYS 

                if (flag_cosmique)
                {
                    // The cleaning is limited to a row range around pos_y. BinY1 and BinY4 are put
                    // in order so the smaller one sets the lower side; 25 rows are added on each
                    // side, and the range is clamped to 3 and jmax-4. For pos_y 100 and values 20
                    // and 40, rows 55 to 165 are cleaned.
                    int sy1, sy2, cminy, cmaxy;
                    sy1 = BinY1;
                    sy2 = BinY4;
                    if (sy1 > sy2)
                    {
                        int itampon = sy1;
                        sy1 = sy2;
                        sy2 = itampon;
                    }
                    cminy = param.pos_y - sy1 - 25;
                    cmaxy = param.pos_y + sy2 + 25;
                    if (cminy < 3) cminy = 3;
                    if (cmaxy > buffer.jmax - 4) cmaxy = buffer.jmax - 4;

                    for (int i = 0; i < n_spec; i++)
                    {
                        int a;
                        for (a = 0; a < buffer.pic.Length; a++)
                        {
                            buffer.pic[a] = tampon[i, a];
                        }
                        // A negative strength is passed to cosmic_removal as its absolute value.
                        // It also switches on the median filtering stage below, which runs even
                        // when flag_cosmique is off.
                        if (force_cosmique < 0)
                        {
                            // The frame number i+1 and path are passed so cosmic_removal can tell
                            // frames apart. It may also write its own messages to txtOut.
                            if (!processClass.cosmic_removal(path, ref buffer, -(int)force_cosmique, i + 1, cminy, cmaxy, header, txtOut))
                                return (false);
                        }
                        else
                        {
                            if (!processClass.cosmic_removal(path, ref buffer, (int)force_cosmique, i + 1, cminy, cmaxy, header, txtOut))
                                return (false);
                        }
                        for (a = 0; a < buffer.pic.Length; a++)
                        {

                            tampon[i, a] = buffer.pic[a];
                        }

                        Application.DoEvents();
                        if (Form1.StopPgm)
                        {
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "User stop.\r\n";
                            }
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                            return (false);
                        }
                    }
                }

                Application.DoEvents();
                if (Form1.StopPgm)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "User stop.\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    return (false);
                }

                // ************** SUPPRESION DFIFFUSE COSMIQUE

                if (force_cosmique < 0)
                {
                    // The median filter with size argument 3 runs only when force_cosmique is
                    // negative. It runs on every frame after the cosmic-ray step.
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Filtrage médian...\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Median filtering...\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    for (int i = 0; i < n_spec; i++)
                    {
                        int a;
                        for (a = 0; a < buffer.pic.Length; a++)
                        {
                            buffer.pic[a] = tampon[i, a];
                        }
                        if (!processClass.median_filter(buffer, 3)) return (false);
                        for (a = 0; a < buffer.pic.Length; a++)
                        {
                            tampon[i, a] = buffer.pic[a];
                        }
                        Application.DoEvents();
                        if (Form1.StopPgm)
                        {
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "User stop.\r\n";
                            }
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                            return (false);
                        }
                    }
                }

                // For camera models 4 and 5, the slant value is truncated to an integer and used
                // as the Y0 of a smile correction together with radius. Other models use it as a
                // slant angle in degrees.
                int slant = (int)param.slant;
                double radius = param.radius;

                if (camera_model == 4 || camera_model == 5)
                {
                    if (Global.LANGUE == "FR")
                    {
                        // Y0 and radius are printed with no decimals, so this log line shows the
                        // integer actually passed to Smile.
                        txtOut.Text = txtOut.Text + "Correction du smile - Y0 = " + slant.ToString("0") +
                            "  Rayon = " + radius.ToString("0") + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Smile correction - Y0 = " + slant.ToString("0") +
                            "  Radius = " + radius.ToString("0") + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    for (int i = 0; i < n_spec; i++)
                    {
                        int a;
                        for (a = 0; a < buffer.pic.Length; a++)
                        {
                            buffer.pic[a] = tampon[i, a];
                        }

                        if (flag_crop)
                        {
                            // The smile correction uses the same arguments whether or not the
                            // frame is cropped. Y0 is therefore read in the coordinates of
                            // whichever image buffer holds.
                            processClass.Smile(ref buffer, slant, radius, flag_interpol);
                        }
                        else
                        {
                            processClass.Smile(ref buffer, slant, radius, flag_interpol);
                        }

                        for (a = 0; a < buffer.pic.Length; a++)
                        {
                            tampon[i, a] = buffer.pic[a];
                        }

                        Application.DoEvents();
                        if (Form1.StopPgm)
                        {
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "User stop.\r\n";
                            }
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                            return (false);
                        }
                    }
                }
                else
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Correction de l'angle de slant de " + param.slant.ToString("0.00") + " degré(s)\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Correct the slant angle : " + param.slant.ToString("0.00") + " degree(s)\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    for (int i = 0; i < n_spec; i++)
                    {
                        int a;
                        for (a = 0; a < buffer.pic.Length; a++)
                        {
                            buffer.pic[a] = tampon[i, a];
                        }

                        if (flag_crop)
                        {
                            // With cropping, the rotation row is the band centre wide_y/2; without
                            // cropping it is pos_y in full-frame rows. An angle of exactly zero
                            // skips the call, so the frame is not resampled.
                            if (param.slant != 0.0) processClass.Slant22(ref buffer, param.wide_y / 2, param.slant, true);
                        }
                        else
                        {
                            if (param.slant != 0.0) processClass.Slant22(ref buffer, param.pos_y, param.slant, true);
                        }

                        for (a = 0; a < buffer.pic.Length; a++)
                        {
                            tampon[i, a] = buffer.pic[a];
                        }

                        Application.DoEvents();
                        if (Form1.StopPgm)
                        {
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "User stop.\r\n";
                            }
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                            return (false);
                        }
                    }
                }
                Application.DoEvents();
                if (Form1.StopPgm)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "User stop.\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    return (false);
                }

                // ************** RECTIFICATION VERTICALE

                double yc = 0;
                // flag_y equal to 0 turns on transverse registration: each frame's spectrum row is
                // measured and the frame is shifted so the spectrum sits on pos_y.
                if (flag_y == 0)
                {
                    double y0 = 0, y1 = 0;

                    // yc is the target row of the registration, and later the centre of the sky
                    // bands and the binning window.
                    yc = param.pos_y;
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Registration transverse à la coordonnée intermédiaire Y = " + yc.ToString("0.00") + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Transverse registration at intermediate Y coordinate = " + yc.ToString("0.00") + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    y1 = 0;
                    // flag_init marks the first frame. That frame's search starts from pos_y; each
                    // later frame starts from the previous frame's result.
                    bool flag_init = true;
                    for (int i = 0; i < n_spec; i++)
                    {
                        int a;
                        for (a = 0; a < buffer.pic.Length; a++)
                        {
                            buffer.pic[a] = tampon[i, a];
                        }
                        switch (flag_reseau)
                        {
                            case 2:
                            case 9:
                            case 10:
                            case 12:
                            case 20:
                            case 30:
                            case 31:
                                {
                                    // The limit-based modes search between the X limits with
                                    // l_pos_y3; other modes use l_pos_y2 on the whole width. A
                                    // failed search stops the run.
                                    if (flag_init)
                                    {
                                        if (!processClass.l_pos_y3(buffer, limite_x1, limite_x2, param.pos_y, ref y0))
                                            return (false);
                                        y1 = y0;
                                        flag_init = false;
                                    }
                                    else
                                    {
                                        // The previous centre is truncated to int before it seeds
                                        // the next search. This lets a slow drift along the
                                        // sequence be followed frame after frame.
                                        if (!processClass.l_pos_y3(buffer, limite_x1, limite_x2, (int)y1, ref y0))
                                            return (false);
                                        y1 = y0;
                                    }

                                }
                                break;

                            default:
                                {
                                    if (flag_init)
                                    {
                                        if (!processClass.l_pos_y2(buffer, param.pos_y, ref y0)) return (false);
                                        y1 = y0;
                                        flag_init = false;
                                    }
                                    else
                                    {
                                        if (!processClass.l_pos_y2(buffer, (int)y1, ref y0)) return (false);
                                        y1 = y0;
                                    }
                                }
                                break;
                        }
                        int ni = i + 1;
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Coordonnée Y du spectre " + ni.ToString() + " = " + y0.ToString("0.00") + "\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Spectrum Y coordinate Y " + ni.ToString() + " = " + y0.ToString("0.00") + "\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        // The frame is shifted vertically by yc - y0 with interpolation. A
                        // spectrum found at row 101.4 with yc 100 moves by -1.4 rows.
                        double shift_y = yc - y0;
                        processClass.translate_interpol(0.0, shift_y, ref buffer);

                        for (a = 0; a < buffer.pic.Length; a++)
                        {
                            tampon[i, a] = buffer.pic[a];
                        }
                    }
                }
                else
                {
                    // Without registration, the spectrum is taken to be at pos_y, or at the middle
                    // row jmax/2 (integer division) of the cropped band.
                    if (flag_crop)
                    {
                        yc = buffer.jmax / 2;
                    }
                    else
                    {
                        yc = param.pos_y;
                    }
                }

                Application.DoEvents();
                if (Form1.StopPgm)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "User stop.\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    return (false);
                }
                // ********************** SKY BACKGROUND
                if (!flag_NoSky)
                {

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Retrait du fond de ciel\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Remove sky background\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }
                // The sky bands are the rounded yc minus BinY2 to BinY1 below, and plus BinY3 to
                // BinY4 above. With yc 120.4 and values 20, 40, 20 and 40, the bands are rows
                // 80–100 and 140–160.
                int l_cy2 = (int)(yc + 0.5) - BinY2;
                int l_cy1 = (int)(yc + 0.5) - BinY1;
                int u_cy3 = (int)(yc + 0.5) + BinY3;
                int u_cy4 = (int)(yc + 0.5) + BinY4;
                // This first pass writes its sky-subtracted frames only into tampon_original, and
                // tampon keeps the sky. The @s images written next therefore still contain the sky
                // that lateral calibration reads back. With flag_NoSky the loop only copies the
                // frames.
                for (int i = 0; i < n_spec; i++)
                {
                    int a;
                    for (a = 0; a < buffer.pic.Length; a++)
                    {
                        buffer.pic[a] = tampon[i, a];

                    }
                    if (!flag_NoSky)
                    {
                        if (!processClass.l_sky3(ref buffer, l_cy1, l_cy2, u_cy3, u_cy4)) return (false);
                    }
                    for (a = 0; a < buffer.pic.Length; a++)
                    {

                        tampon_original[i, a] = buffer.pic[a];
                    }
                }

                // **************** FIRST TILE CORRECTION (no sky background removed)
                if (flag_recentrer && !flag_calib_mode)
                {
                    // With wavelength registration and no lamp mode, each frame is tilt corrected
                    // with the sky still present and saved as @sN. Lateral calibration can then
                    // build one profile per frame. The tilt here only affects the copy in buffer;
                    // tampon is unchanged.
                    for (int i = 0; i < n_spec; i++)
                    {
                        int a;
                        for (a = 0; a < buffer.pic.Length; a++)
                        {
                            buffer.pic[a] = tampon[i, a];
                        }
                        double tilt = param.tilt;
                        // Tilt pivots on column imax/2 (integer division). The same pivot is used
                        // in every tilt call in this method.
                        processClass.Tilt(ref buffer, buffer.imax / 2, tilt);
                        int ni = i + 1;
                        FileName = param.path + "@s" + ni.ToString() + Global.FITS;
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Sauvegarde de l'image : " + FileName + " (ciel non retiré)\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Save image : " + FileName + " (sky not removed)\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();

                        if (!fileIO.writeFits32(FileName, buffer, header)) return (false);
                    }
                }

                // All frames, with the sky still present, are summed into buffer, tilt corrected
                // and saved as @s. The header gets the total exposure and the first frame's start
                // date, and lateral calibration without registration reads this file.
                Parallel.For(0, buffer.pic.Length, ii =>
                {
                    buffer.pic[ii] = 0;
                });
                for (int i = 0; i < n_spec; i++)
                {
                    Parallel.For(0, buffer.pic.Length, ii =>
                    {
                        buffer.pic[ii] = buffer.pic[ii] + tampon[i, ii];
                    });
                }
                double tilt2 = param.tilt;
                processClass.Tilt(ref buffer, buffer.imax / 2, tilt2);
                FileName = param.path + "@s" + Global.FITS;
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Sauvegarde de l'image : " + FileName + " (ciel non retiré)\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Save image : " + FileName + " (sky not removed)\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                header.exptime = exptime_tot;
                header.date_obs = dateArray[0].ToString("s");
                header.date_end = "";
                if (!fileIO.writeFits32(FileName, buffer, header)) return (false);

                // When registration and sky removal are both on, yc is measured again on the
                // summed image, starting from pos_y. The second sky pass, the binning window and
                // the lamp window all use this refined yc.
                if (flag_y == 0)
                {
                    if (!flag_NoSky)
                    {
                        switch (flag_reseau)
                        {
                            case 2:
                            case 9:
                            case 10:
                            case 12:
                            case 20:
                            case 30:
                            case 31:
                                {
                                    if (!processClass.l_pos_y3(buffer, limite_x1, limite_x2, param.pos_y, ref yc))
                                        return (false);
                                }
                                break;

                            default:
                                {
                                    if (!processClass.l_pos_y2(buffer, param.pos_y, ref yc)) return (false);
                                }
                                break;
                        }
                    }
                    if (flag_crop)
                    {
                        // With cropping, the adopted row is given in band coordinates, so it is
                        // not comparable with pos_y in the log.
                        txtOut.Text = txtOut.Text + "Position Y adoptée dans l'image croppée : " + yc.ToString("0.00") + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    else
                    {
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Coordonnée Y adoptée : " + yc.ToString("0.00") + "\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Adopted Y coordinate : " + yc.ToString("0.00") + "\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                }

                // ************** SECOND TILT CORRECTION
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Correction du tilt (deuxième passe)\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Tilt correction (second pass)\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // ****** TILT ***********
                for (int i = 0; i < n_spec; i++)
                {
                    int a;
                    for (a = 0; a < buffer.pic.Length; a++)
                    {
                        buffer.pic[a] = tampon[i, a];
                    }
                    // This second pass applies tilt2 to every frame in tampon itself. Binning
                    // below therefore works on tilt-corrected frames.
                    processClass.Tilt(ref buffer, buffer.imax / 2, tilt2);
                    for (a = 0; a < buffer.pic.Length; a++)
                    {
                        tampon[i, a] = buffer.pic[a];
                    }
                }
                Application.DoEvents();
                if (Form1.StopPgm)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "User stop.\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    return (false);
                }

                // ************** SECOND SKY BACKGROUND REMOVING
                if (!flag_NoSky)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Retrait du fond de ciel (deuxième passe)\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Remove sky background (second pass)\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // The second sky pass recomputes the bands from the refined yc and writes its
                    // result into tampon. From here on, the frames are free of sky when flag_NoSky
                    // is off.
                    int l_y1, l_y2, u_y3, u_y4;
                    l_y2 = (int)(yc + 0.5) - BinY2;
                    l_y1 = (int)(yc + 0.5) - BinY1;
                    u_y3 = (int)(yc + 0.5) + BinY3;
                    u_y4 = (int)(yc + 0.5) + BinY4;
                    for (int i = 0; i < n_spec; i++)
                    {
                        int a;
                        for (a = 0; a < buffer.pic.Length; a++)
                        {
                            buffer.pic[a] = tampon[i, a];
                        }

                        if (!processClass.l_sky3(ref buffer, l_y1, l_y2, u_y3, u_y4)) return (false);

                        for (a = 0; a < buffer.pic.Length; a++)
                        {
                            tampon[i, a] = buffer.pic[a];
                        }
                    }
                }



                // Each corrected frame is saved as @N with its own exposure and DATE-OBS, and
                // DATE-END is cleared. The stop check inside the loop can leave only part of the
                // set written.
                for (int i = 0; i < n_spec; i++)
                {
                    int a;
                    for (a = 0; a < buffer.pic.Length; a++)
                    {
                        buffer.pic[a] = tampon[i, a];
                    }
                    int ni = i + 1;
                    FileName = param.path + "@" + ni.ToString() + Global.FITS;
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Ecriture de l'image 2D : " + FileName + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Write 2D image : " + FileName + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    header.exptime = exptime_unit[i];
                    header.date_obs = dateArray[i].ToString("s");
                    header.date_end = "";

                    if (!fileIO.writeFits32(FileName, buffer, header)) return (false);

                    Application.DoEvents();
                    if (Form1.StopPgm)
                    {
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "User stop.\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        return (false);
                    }
                }

                // ******* SOMME IMAGES 2D

                Parallel.For(0, buffer.pic.Length, ii =>
                {
                    // buffer is cleared before the frames are summed, because the loop below adds
                    // into it.
                    buffer.pic[ii] = 0;
                });
                // The summed 2D frame is written as _objet and then loaded back into
                // moyenne_image. The rejection binning uses that image as a reference, so it must
                // be written first.
                for (int i = 0; i < n_spec; i++)
                {
                    Parallel.For(0, buffer.pic.Length, ii =>
                    {
                        buffer.pic[ii] = buffer.pic[ii] + tampon[i, ii];
                    });
                }
                FileName = param.path + "_" + objet + Global.FITS;
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Sauvegarde du produit 0b : " + FileName + " (image 2D)\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Save 0b product : " + FileName + " (2D image)\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                header.exptime = exptime_tot;
                header.date_obs = dateArray[0].ToString("s");
                header.date_end = "";
                if (!fileIO.writeFits32(FileName, buffer, header)) return (false);

                Application.DoEvents();
                if (Form1.StopPgm)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "User stop.\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    return (false);
                }

                if (FlagOpt)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Binning optimal\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Optimal binning\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                // profil has one row per frame and one column per image column. It holds each
                // frame's binned profile, which is later smoothed and then calibrated.
                double[,] profil = new double[n_spec, buffer.imax];
                double[] somme_new = new double[buffer.imax];
                double[] somme_orig = new double[buffer.imax];
                // The binning window is the rounded yc plus and minus half of BinHauteur, using
                // integer division. yc 120.4 and BinHauteur 11 give rows 115 to 125.
                int binning_y = (int)(yc + 0.5) - BinHauteur / 2;
                int binning_yy = (int)(yc + 0.5) + BinHauteur / 2;
                IMAGE moyenne_image;
                moyenne_image.pic = null;
                moyenne_image.date = null;
                moyenne_image.imax = 0;
                moyenne_image.jmax = 0;
                moyenne_image.jd = 0;
                moyenne_image.exposure = 0;
                moyenne_image.sh = 4095;
                moyenne_image.sb = 0;
                FileName = param.path + "_" + objet + Global.FITS;
                if (!fileIO.LoadImage(FileName, ref moyenne_image, ref header)) return (false);

                for (int i = 0; i < n_spec; i++)
                {
                    int a;
                    for (a = 0; a < buffer.pic.Length; a++)
                    {
                        buffer.pic[a] = tampon[i, a];
                    }
                    if (FlagOpt)
                    {
                        // A rejection coefficient above 999 selects l_opt, which takes no noise
                        // model. Otherwise l_opt6 compares each frame with the summed image using
                        // read noise and gain, and a failure stops the run.
                        if (coefficient_rejection > 999)
                        {
                            processClass.l_opt(buffer, ref somme_new, binning_y, binning_yy);
                        }
                        else
                        {
                            if (!processClass.l_opt6(buffer, moyenne_image, ref somme_new, binning_y, binning_yy,
                                coefficient_rejection, RON, gain)) return (false);
                        }
                    }
                    else
                    {
                        // Without optimal binning, l_add sums the rows of the window into
                        // somme_new for each column.
                        processClass.l_add(buffer, ref somme_new, binning_y, binning_yy);
                    }

                    somme_new.CopyTo(somme_orig, 0);

                    // The profile row and somme_new get the same values, so the raw DAT written
                    // next matches the stored row.
                    for (a = 0; a < buffer.imax; a++)
                    {
                        profil[i, a] = somme_new[a] * flat_background[a];
                        somme_new[a] = somme_new[a] * flat_background[a];
                    }
                    int ni = i + 1;
                    FileName = param.path + "@raw" + ni.ToString() + ".dat";
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Ecriture du profil brut : " + FileName + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Write raw profile : " + FileName + "\r\n";
                    }

                    // Each raw binned profile is saved as @rawN.dat before any smoothing or
                    // calibration.
                    fileIO.SauveRawSpec(FileName, somme_new);
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                double[] mean, med;
                mean = new double[n_spec];
                med = new double[n_spec];
                // The mean and median of each profile are computed only for the log. Very
                // different values between frames show up here before summation.
                processClass.get_profil_mean_mediane(profil, n_spec, ref mean, ref med);

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Intensité des profils individuels (ADU)...\r\n";
                    for (int i = 0; i < n_spec; i++)
                    {
                        int ni = i + 1;
                        txtOut.Text = txtOut.Text + "Moyenne (médiane) profil " + ni.ToString() +
                             " : " + mean[i].ToString("0") + " (" + med[i].ToString("0") + ")\r\n";
                    }
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Intensity of individual profiles (ADU)...\r\n";
                    for (int i = 0; i < n_spec; i++)
                    {
                        int ni = i + 1;
                        txtOut.Text = txtOut.Text + "Mean (median) for profile #" + ni.ToString() +
                             " : " + mean[i].ToString("0") + " (" + med[i].ToString("0") + ")\r\n";
                    }
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                // ****************** SOMMATION DES SPECTRES
                double[] coeff_pond = new double[n_spec];
                // coeff_pond is the per-frame weight. It is used twice: here, to build the summed
                // profile ycup, and at the end, to sum the calibrated frames.
                double[] ycup = new double[buffer.imax];
                if (!flag_somme)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Sommation standard des profils individuels\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Standard summation of individual profiles\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    for (int i = 0; i < n_spec; i++)
                    {
                        coeff_pond[i] = 1.0;
                    }
                    // Standard summation gives every profile weight 1. The final average near the
                    // end then reduces to a plain mean.
                    processClass.compo_somme(profil, ref ycup, n_spec);
                }
                else
                {
                    // Weighted summation lets compo_somme_ponderee set coeff_pond, and the weights
                    // are listed in the log.
                    processClass.compo_somme_ponderee(profil, ref ycup, n_spec, ref coeff_pond);
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Sommation pondérée des profils individuels...\r\n";
                        for (int i = 0; i < n_spec; i++)
                        {
                            int ni = i + 1;
                            txtOut.Text = txtOut.Text + "Pondération profil " + ni.ToString() +
                                " : " + coeff_pond[i].ToString("0.0000") + "\r\n";
                        }
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Weighted summation of individual profiles...\r\n";
                        for (int i = 0; i < n_spec; i++)
                        {
                            int ni = i + 1;
                            txtOut.Text = txtOut.Text + "Weight for profile #" + ni.ToString() +
                                " : " + coeff_pond[i].ToString("0.0000") + "\r\n";
                        }
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                // ***************** LISSAGE ***********
                MathUtil math = new MathUtil();
                // Gaussian smoothing of the summed profile runs only when filtre exceeds 0.1, so a
                // value of 0 turns it off.
                if (filtre > 0.1) math.smtGauss(ycup, filtre);

                for (int i = 0; i < buffer.imax; i++)
                {
                    if (flat_background[i] != 0)
                    {
                        ycup[i] = ycup[i] / flat_background[i];
                    }
                }

                // With spectral calibration on, the summed profile is saved as @star.dat before
                // any wavelength axis exists.
                if (EtalonnageSpectral)
                {
                    FileName = param.path + "@star.dat";
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Sauvegarde du profil non étalonné : " + FileName + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Save uncalibrated spectral profile : " + FileName + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    fileIO.SauveRawSpec(FileName, ycup);
                }


                // ********** FILTRAGE DES ADUs correspondant à 0 - LISSAGE
                for (int i = 0; i < n_spec; i++)
                {
                    int a;
                    for (a = 0; a < buffer.imax; a++)
                    {
                        somme_new[a] = profil[i, a];
                    }
                    // Each frame's profile gets the same smoothing threshold and width as the
                    // summed profile before it is calibrated on its own.
                    if (filtre > 0.1) math.smtGauss(somme_new, filtre);
                    for (a = 0; a < buffer.imax; a++)
                    {
                        if (flat_background[a] != 0) // Evite la division par 0
                        {
                            somme_new[a] = somme_new[a] / flat_background[a];
                        }
                    }
                    for (a = 0; a < buffer.imax; a++)
                    {
                        profil[i, a] = somme_new[a];
                    }
                }
                // Without spectral calibration, the limits become 10 and imax-10 and the ends of
                // the summed profile are zeroed. With imax 1000, indices 0–8 and 989–999 become 0.
                // The profile is then saved as 1D DAT and as an 80-row FITS strip, and the method
                // returns true.
                if (!EtalonnageSpectral)
                {
                    limite_x1 = 10;
                    limite_x2 = buffer.imax - 10;
                    for (int i = 0; i < limite_x1 - 1; i++) ycup[i] = 0.0;
                    for (int i = limite_x2 - 1; i < buffer.imax; i++) ycup[i] = 0.0;
                    double max1 = 0.0;
                    for (int i = 0; i < buffer.imax; i++)
                    {
                        // The peak is taken after the ends are zeroed, so edge values do not set
                        // it. It is logged and then used to scale the strip.
                        if (ycup[i] > max1) max1 = ycup[i];
                    }
                    FileName = param.path + "@" + nom_objet.Replace(" ", "").ToLower() + ".dat";
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Sauvegarde du profil non étalonné (forme 1D) : " + FileName + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Save uncalibrated profile (1D aspect) : " + FileName + "\r\n";
                    }
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Valeur d'intensité au pic avant normalisation : " + max1.ToString("0.00") + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Pic intensity value before normalisation  : " + max1.ToString("0.00") + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    fileIO.SauveRawSpec(FileName, ycup);

                    // flag_out_type tells the caller that the uncalibrated products were written
                    // instead of the calibrated ones.
                    flag_out_type = true;
                    IMAGE skymap;
                    skymap.pic = null;
                    skymap.date = null;
                    skymap.imax = limite_x2 - limite_x1 + 1;
                    skymap.jmax = 80;
                    skymap.jd = 0;
                    skymap.exposure = 0;
                    skymap.sh = 4095;
                    skymap.sb = 0;

                    skymap.pic = new int[(limite_x2 - limite_x1 + 1) * 80];

                    max1 = 0;
                    for (int i = 0; i < buffer.imax; i++)
                    {
                        if (ycup[i] > max1) max1 = ycup[i];
                    }
                    // kk scales the peak to 32766. A peak of 500 gives kk 65.532, so a value of
                    // 250 becomes 16383. A peak of zero would make kk infinite.
                    double kk = 32766.0 / max1;
                    for (int j = 0; j < 80; j++)
                    {
                        int ii = 0;
                        // Each of the 80 rows gets the same columns, limite_x1 to limite_x2-1, so
                        // the strip repeats the profile vertically.
                        for (int i = limite_x1; i < limite_x2; i++)
                        {
                            int coul;
                            coul = (int)(kk * ycup[i]);
                            skymap.pic[ii + j * skymap.imax] = coul;
                            ii++;
                        }
                    }
                    FileName = param.path + "2D_" + nom_objet.Replace(" ", "").ToLower() + Global.FITS;
                    if (!fileIO.writeFits32(FileName, skymap, header)) return (false);

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Sauvegarde du profil non étalonné (forme 2D) : " + FileName + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Save uncalibrated profile (2D aspect) : " + FileName + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // nom_out returns the DAT base name without its extension.
                    string ext = "@" + nom_objet.Replace(" ", "").ToLower();
                    nom_out = ext;

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Attention, l'étalonnage spectral n'est pas réalisé.\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Warning, spectral profile is not calibrated.\r\n";
                    }
                    txtOut.Text = txtOut.Text + "Ok.\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    return (true);
                }

                // ********************** SKY BACKGROUND IN SPECTRE DIRECTION **********
                double[] ycup2 = new double[buffer.imax];
                // profil3 holds one lateral calibration profile per frame. Only mode 12 with
                // wavelength registration fills and reads it.
                double[,] profil3 = new double[n_spec, buffer.imax];

                // A lamp or lateral profile, ycup2, is built only when neither the raw fit nor the
                // SA fit is chosen. Those two fit the star profile from given coefficients.
                if (!flag_absolute && !flag_SA)
                {
                    // In lamp mode, the lamp image goes through the same offset, dark, cosmetic
                    // and straightening steps as the frames, but without flat, cosmic-ray,
                    // registration, tilt or sky steps.
                    if (flag_calib_mode)
                    {
                        FileName = calib_name + Global.FITS;
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Traitement de l'image de calibration : " + FileName + "\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Processing of calibration image : " + FileName + "\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();

                        if (!fileIO.LoadImage(FileName, ref buffer, ref header)) return (false);

                        if (buffer.exposure == 0.0)
                        {
                            if (Global.LANGUE == "FR")
                            {
                                MessageBox.Show("Le temps de pose est nul dans l'image " + FileName + "\r" +
                                    "ou entête FITS non conforme (mot clef EXPTIME absent)", Global.APPLICATION,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                MessageBox.Show("The exposure tile is null in image " + FileName + "\r" +
                                    "or FITS header not valid (EXPTIME key not found)", Global.APPLICATION,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            return (false);
                        }
                        // The lamp exposure sets the dark scale for the lamp, the same way each
                        // frame's exposure did for that frame.
                        double exp_spec = buffer.exposure;
                        int y1, y2;
                        if (flag_crop)
                        {
                            int x1, x2;
                            x1 = 1;
                            x2 = buffer.imax;
                            y1 = param.pos_y - param.wide_y / 2;
                            y2 = y1 + param.wide_y - 1;
                            if (!processClass.Crop(ref buffer, x1, y1, x2, y2)) return (false);

                        }
                        // The lamp is kept in temp while buffer is reused to load the offset and
                        // dark. temp is copied back into buffer before straightening.
                        int[] temp = new int[buffer.pic.Length];
                        buffer.pic.CopyTo(temp, 0);
                        // ************** OFFSET

                        if (offset_name != "")
                        {
                            FileName = offset_name + Global.FITS;

                            if (!fileIO.LoadImage(FileName, ref buffer, ref header)) return (false);

                            // The offset here has no size check, unlike the frame stage. It is cut
                            // with CropBand to the lamp's band before subtraction.
                            if (flag_crop && !CropBand(processClass, ref buffer, param)) return (false);

                            for (int ii = 0; ii < buffer.pic.Length; ii++)
                            {
                                temp[ii] = temp[ii] - buffer.pic[ii];
                            }
                        }
                        // **************** DARK

                        if (dark_name != "")
                        {
                            FileName = dark_name + Global.FITS;

                            if (!fileIO.LoadImage(FileName, ref buffer, ref header)) return (false);

                            if (buffer.exposure == 0.0)
                            {
                                if (Global.LANGUE == "FR")
                                {
                                    MessageBox.Show("Le temps de pose de l'image " + FileName + " est nul\r" +
                                        "ou entête FITS non conforme (mot clef EXPTIME absent)", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                else
                                {
                                    MessageBox.Show("The exposure time of image " + FileName + " is null\r" +
                                        "or FITS header not valid (EXPTIME key not found)", Global.APPLICATION,
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                return (false);
                            }

                            double exp_dark = buffer.exposure;
                            if (flag_crop && !CropBand(processClass, ref buffer, param)) return (false);

                            double coef2 = 1.0;
                            // The lamp's dark factor is lamp exposure over dark exposure: a 10 s
                            // lamp with a 600 s dark gives about 0.0167 of each dark pixel.
                            if (exp_dark != 0.0) coef2 = exp_spec / exp_dark;
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Coefficient du dark (étalonnage) : " + coef2.ToString("0.0000") + "\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "Dark coefficient (calibration) : " + coef2.ToString("0.0000") + "\r\n";
                            }

                            for (int ii = 0; ii < buffer.pic.Length; ii++)
                            {
                                temp[ii] = temp[ii] - (int)(buffer.pic[ii] * coef2);
                            }
                        }

                        // ************** COSMETIQUE

                        if (cosme_name.Trim().Length != 0)
                        {
                            FileName = cosme_name + ".lst";
                            temp.CopyTo(buffer.pic, 0);
                            // Cosmic reads and writes buffer, so temp is copied in and out around
                            // the call.
                            if (!processClass.Cosmic("", ref buffer, cosme_name)) return (false);
                            buffer.pic.CopyTo(temp, 0);
                        }


                        temp.CopyTo(buffer.pic, 0);


                        // ************** REDRESSEMENT

                        if (camera_model == 4 || camera_model == 5)
                        {
                            if (flag_crop)
                            {
                                processClass.Smile(ref buffer, slant, radius, flag_interpol);
                            }
                            else
                            {
                                processClass.Smile(ref buffer, slant, radius, flag_interpol);
                            }
                        }
                        else
                        {
                            if (flag_crop)
                            {
                                // Unlike the frames, the lamp always goes through Slant22, even
                                // when the angle is zero.
                                processClass.Slant22(ref buffer, param.wide_y / 2, param.slant, true);
                            }
                            else
                            {
                                processClass.Slant22(ref buffer, param.pos_y, param.slant, true);
                            }
                        }
                        // ************** SKY BACKGROUND

                        buffer.pic.CopyTo(temp, 0);

                        FileName = param.path + "@calib" + Global.FITS;
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Sauvegarde de l'image : " + FileName + " (image 2D)\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Save image : " + FileName + " (2D image)\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        // The straightened lamp is saved as @calib before its profile is
                        // extracted.
                        if (!fileIO.writeFits32(FileName, buffer, header)) return (false);

                        Application.DoEvents();
                        if (Form1.StopPgm)
                        {
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "User stop.\r\n";
                            }
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                            return (false);
                        }
                        // Lamp rows are summed over a window 16 rows wider on each side than the
                        // binning height, around (int)yc. With yc 120.7 and BinHauteur 11, rows 99
                        // to 141 are summed.
                        y1 = (int)yc - BinHauteur / 2 - 16;
                        y2 = (int)yc + BinHauteur / 2 + 16;
                        processClass.l_add(buffer, ref ycup2, y1, y2);
                        // In mode 31, the lamp profile is divided by its maximum. Its continuum is
                        // then removed by a separate Spectro instance using the reference position
                        // and pixel size, and the result is copied back into ycup2.
                        if (flag_reseau == 31)
                        {
                            double maxi = -2000;
                            for (int i = 0; i < buffer.imax; i++)
                            {
                                if (ycup2[i] > maxi) maxi = ycup2[i];
                            }
                            for (int i = 0; i < buffer.imax; i++)
                            {
                                ycup2[i] = ycup2[i] / maxi;
                            }
                            Spectro spec = new Spectro();
                            double[,] profile_spectre = new double[buffer.imax, 2];
                            for (int i = 0; i < buffer.imax; i++)
                            {
                                profile_spectre[i, 0] = i;
                                profile_spectre[i, 1] = ycup2[i];
                            }
                            spec.remove_continuum_spectre_raw_ALPY(path, ref profile_spectre,
                            pos_first_line, pixel_size, txtOut);
                            for (int i = 0; i < buffer.imax; i++)
                            {
                                ycup2[i] = profile_spectre[i, 1];
                            }
                        }
                        FileName = param.path + "@calib.dat";
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Sauvegarde du profil : " + FileName + "\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Save spectral profile : " + FileName + "\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        fileIO.SauveRawSpec(FileName, ycup2);
                    }
                    else
                    {
                        // Lateral calibration reads the @s image, which still contains the sky. It
                        // averages the band below the track (rounded yc minus BinY2 to BinY1) with
                        // the band above it (plus BinY3 to BinY4), so the spectrum beside the
                        // object becomes the calibration profile.
                        if (!flag_recentrer)
                        {
                            FileName = param.path + "@s" + Global.FITS;
                            if (!fileIO.LoadImage(FileName, ref buffer, ref header)) return (false);

                            double[] rightProfile = new double[buffer.imax];
                            int y1, y2;
                            y1 = (int)(yc + 0.5) - BinY2;
                            y2 = (int)(yc + 0.5) - BinY1;
                            processClass.l_add(buffer, ref rightProfile, y1, y2);

                            double[] leftProfile = new double[buffer.imax];
                            y1 = (int)(yc + 0.5) + BinY3;
                            y2 = (int)(yc + 0.5) + BinY4;
                            processClass.l_add(buffer, ref leftProfile, y1, y2);

                            for (int i = 0; i < buffer.imax; i++)
                            {
                                ycup2[i] = (rightProfile[i] + leftProfile[i]) / 2;
                            }

                            FileName = param.path + "@calib.dat";
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Sauvegarde du profil : " + FileName + "\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "Save spectral profile : " + FileName + "\r\n";
                            }
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();

                            fileIO.SauveRawSpec(FileName, ycup2);
                        }
                        else
                        {
                            // With wavelength registration, each frame's @sN image gives its own
                            // lateral profile, stored in profil3 and saved as @calibN.dat.
                            for (int ii = 0; ii < n_spec; ii++)
                            {
                                int n2 = ii + 1;

                                FileName = param.path + "@s" + n2.ToString() + Global.FITS;
                                if (!fileIO.LoadImage(FileName, ref buffer, ref header)) return (false);

                                double[] rightProfile = new double[buffer.imax];
                                int y1, y2;
                                y1 = (int)(yc + 0.5) - BinY2;
                                y2 = (int)(yc + 0.5) - BinY1;
                                processClass.l_add(buffer, ref rightProfile, y1, y2);

                                double[] leftProfile = new double[buffer.imax];
                                y1 = (int)(yc + 0.5) + BinY3;
                                y2 = (int)(yc + 0.5) + BinY4;
                                processClass.l_add(buffer, ref leftProfile, y1, y2);

                                double[] temp;
                                temp = new double[buffer.imax];

                                for (int i = 0; i < buffer.imax; i++)
                                {
                                    profil3[ii, i] = (rightProfile[i] + leftProfile[i]) / 2;
                                    temp[i] = profil3[ii, i];
                                }

                                FileName = param.path + "@calib" + n2.ToString() + ".dat";
                                if (Global.LANGUE == "FR")
                                {
                                    txtOut.Text = txtOut.Text + "Sauvegarde du profil : " + FileName + "\r\n";
                                }
                                else
                                {
                                    txtOut.Text = txtOut.Text + "Save spectral profile : " + FileName + "\r\n";
                                }
                                txtOut.SelectionStart = txtOut.TextLength;
                                txtOut.ScrollToCaret();
                                Application.DoEvents();

                                fileIO.SauveRawSpec(FileName, temp);
                            }
                        }
                    }
                }

                // ********** SPECTRAL CALIBRATION
                double[,] profile_star = new double[1, 1];
                // These arrays are replaced through ref by the fit routines. StarCalibration is
                // allocated with its real size once the first frame's result is known.
                double[,] profil_calib = new double[1, 1];
                double[,,] StarCalibration = new double[1, 1, 1];
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Etalonnage spectral\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Spectral calibration\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // a0–a4 start at zero and are passed by ref to every fit. Each call therefore
                // starts from the coefficients the previous call left.
                double a0 = 0.0;
                double a1 = 0.0;
                double a2 = 0.0;
                double a3 = 0.0;
                double a4 = 0.0;
                double dlambda_rms = 0.0;
                double resolving_power = 0.0;

                if (flag_absolute)
                {
                    // Raw mode starts from the coefficients the caller supplied and fits the
                    // summed profile without any lamp profile.
                    a4 = A4;                    // a4 a3 a2 a1 a0 mis pour spectre solaire
                    a3 = A3;
                    a2 = A2;
                    a1 = A1;
                    a0 = A0;
                    int odr = 0;
                    processClass.l_calib_free_raw(ycup, pixel_size, ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms,
                        ref resolving_power, flag_interpol, ref odr);

                    for (int i = 0; i < n_spec; i++)
                    {
                        for (int j = 0; j < buffer.imax; j++)
                        {
                            somme_new[j] = profil[i, j];
                        }
                        processClass.l_calib_free_raw(somme_new, pixel_size, ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms,
                                    ref resolving_power, flag_interpol, ref odr);
                        // profil_calib is a 2×n array of wavelengths and intensities, so half its
                        // length is n. StarCalibration takes its third dimension from the first
                        // frame; a longer profile from a later frame would index past it and end
                        // the run through the catch.
                        int dimension = (int)(profil_calib.Length / 2);
                        if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                        for (int j = 0; j < dimension; j++)
                        {
                            StarCalibration[i, 0, j] = profil_calib[0, j];
                            StarCalibration[i, 1, j] = profil_calib[1, j];
                        }
                    }
                }
                else if (flag_SA && !flag_absolute)
                {
                    a4 = A4;
                    a3 = A3;
                    a2 = A2;
                    a1 = A1;
                    a0 = A0;
                    // SA mode needs a non-zero A0 in the given coefficients. Otherwise it stops
                    // with a warning about incompatible calibration modes.
                    if (A0 == 0)
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("Incompatibilité entre des modes d'étalonnage.",
                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            MessageBox.Show("Incompatibility between spectral calibration modes",
                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        return (false);
                    }

                    int odr = 0;
                    double Aa = 0.0;
                    // l_calib_free_local returns, in Aa, an A0 computed from the reference line.
                    // It is logged next to the given A0 for comparison.
                    processClass.l_calib_free_local(ycup, pixel_size, lambda_first_line, pos_first_line,
                        ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms,
                        ref resolving_power, flag_interpol, ref odr, flag_absorption, ref Aa);
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Paramètre A0 calculé : " + Aa.ToString("0.000") +
                        " (polynôme actuel A0 = " + A0.ToString("0.000") + ")\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Computed A0 parameter : " + Aa.ToString("0.000") +
                        " (actual polynom A0 = " + A0.ToString("0.000") + ")\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    for (int i = 0; i < n_spec; i++)
                    {
                        for (int j = 0; j < buffer.imax; j++)
                        {
                            somme_new[j] = profil[i, j];
                        }
                        processClass.l_calib_free_local(somme_new, pixel_size, lambda_first_line, pos_first_line,
                            ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol, ref odr,
                            flag_absorption, ref Aa);
                        int dimension = (int)(profil_calib.Length / 2);
                        if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                        for (int j = 0; j < dimension; j++)
                        {
                            StarCalibration[i, 0, j] = profil_calib[0, j];
                            StarCalibration[i, 1, j] = profil_calib[1, j];
                        }
                    }
                }
                else if (flag_recentrer && !flag_calib_mode && flag_reseau == 12)
                {
                    // With per-frame wavelength registration and a line-list file, each frame is
                    // fitted against its own lateral profile from profil3, and the coefficients
                    // are logged for each frame. A failed fit stops the run.
                    double[] profil_star_moyen_ini = new double[buffer.imax];
                    int odr = 0;

                    for (int i = 0; i < n_spec; i++)
                    {
                        for (int j = 0; j < buffer.imax; j++)
                        {
                            somme_new[j] = profil[i, j];
                            profil_star_moyen_ini[j] = profil3[i, j];
                        }
                        if (!processClass.l_calib_file(line_list, somme_new, profil_star_moyen_ini, pixel_size, lambda_first_line,
                            pos_first_line, ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms,
                            ref resolving_power, flag_interpol, ref liste_lambda, ref liste_position, ref odr)) return (false);
                        // Here StarCalibration is sized from odr, the point count returned by the
                        // first frame's fit, instead of from the array length.
                        if (i == 0) StarCalibration = new double[n_spec, 2, odr];
                        int dimension = odr;
                        for (int j = 0; j < dimension; j++)
                        {
                            StarCalibration[i, 0, j] = profil_calib[0, j];
                            StarCalibration[i, 1, j] = profil_calib[1, j];
                        }
                        if (Global.LANGUE == "FR")
                        {
                            if (flag_reseau == 2)
                            {
                                txtOut.Text = txtOut.Text + "Polynôme de dispersion prédéfini :\r\n";
                            }
                            if (flag_reseau == 12)
                            {
                                txtOut.Text = txtOut.Text + "Fichier de longueurs d'onde : " + line_list + "\r\n";
                            }
                        }
                        else
                        {
                            if (flag_reseau == 2)
                            {
                                txtOut.Text = txtOut.Text + "Predefined dispersion polynom :\r\n";
                            }
                            if (flag_reseau == 12)
                            {
                                txtOut.Text = txtOut.Text + "Wavelength file : " + line_list + "\r\n";
                            }
                        }
                        txtOut.Text = txtOut.Text + "Coefficient a4 : " + a4.ToString("0.000000E00") + "\r\n";
                        txtOut.Text = txtOut.Text + "Coefficient a3 : " + a3.ToString("0.000000E00") + "\r\n";
                        txtOut.Text = txtOut.Text + "Coefficient a2 : " + a2.ToString("0.000000E00") + "\r\n";
                        txtOut.Text = txtOut.Text + "Coefficient a1 : " + a1.ToString("0.00000") + "\r\n";
                        txtOut.Text = txtOut.Text + "Coefficient a0 : " + a0.ToString("0.000") + "\r\n";
                        if (flag_reseau != 2)
                        {
                            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                            txtOut.Text = txtOut.Text + "RMS : " + dlambda_rms.ToString("0.000000") + "\r\n";
                            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        if (Form1.StopPgm)
                        {
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "User stop.\r\n";
                            }
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                            return (false);
                        }
                    }
                }
                else
                {
                    if (flag_recentrer && !flag_calib_mode && flag_reseau != 12)
                    {
                        // Mode 0 is refused in this combination with an error message, and the run
                        // stops.
                        if (flag_reseau == 0)
                        {
                            if (Global.LANGUE == "FR")
                            {
                                MessageBox.Show("Le mode polynôme pré-calculé n'est pas compatible avec votre choix du mode d'étalonnage.",
                                    Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                MessageBox.Show("The pre-defined polynom mode is not compatible with your calibration mode choice.",
                                    Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            return (false);

                        }
                    }
                    else
                    {
                        // Each mode below follows one pattern. The summed profile ycup is fitted
                        // against ycup2 into profile_star, then each frame's profile is fitted
                        // starting from the previous coefficients and stored as
                        // StarCalibration[i]. Most modes then copy the coefficients out through
                        // A0–A4.
                        if (flag_reseau == 0)
                        {
                            int odr = 0;
                            processClass.l_calib_1200(ycup, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                ref liste_lambda, ref liste_position, ref odr);

                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < buffer.imax; j++)
                                {
                                    somme_new[j] = profil[i, j];
                                }
                                processClass.l_calib_1200(somme_new, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                    ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                    ref liste_lambda, ref liste_position, ref odr);
                                int dimension = (int)(profil_calib.Length / 2);
                                if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                                for (int j = 0; j < dimension; j++)
                                {
                                    StarCalibration[i, 0, j] = profil_calib[0, j];
                                    StarCalibration[i, 1, j] = profil_calib[1, j];
                                }
                            }
                            // Copying the fit out through A0–A4 lets the caller keep it. Modes 2
                            // and 5 do not copy back, so the caller's coefficients are unchanged
                            // for them.
                            A0 = a0;
                            A1 = a1;
                            A2 = a2;
                            A3 = a3;
                            A4 = a4;
                        }
                        else if (flag_reseau == 1)
                        {
                            int odr = 0;
                            processClass.l_calib_2400(ycup, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                ref liste_lambda, ref liste_position, ref odr);

                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < buffer.imax; j++)
                                {
                                    somme_new[j] = profil[i, j];
                                }
                                processClass.l_calib_2400(somme_new, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                    ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                    ref liste_lambda, ref liste_position, ref odr);
                                int dimension = (int)(profil_calib.Length / 2);
                                if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                                for (int j = 0; j < dimension; j++)
                                {
                                    StarCalibration[i, 0, j] = profil_calib[0, j];
                                    StarCalibration[i, 1, j] = profil_calib[1, j];
                                }
                            }
                            A0 = a0;
                            A1 = a1;
                            A2 = a2;
                            A3 = a3;
                            A4 = a4;
                        }
                        else if (flag_reseau == 11)
                        {
                            int odr = 0;
                            processClass.l_calib_2400_2L(ycup, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                ref liste_lambda, ref liste_position, ref odr);

                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < buffer.imax; j++)
                                {
                                    somme_new[j] = profil[i, j];
                                }
                                processClass.l_calib_2400_2L(somme_new, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                    ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                    ref liste_lambda, ref liste_position, ref odr);
                                int dimension = (int)(profil_calib.Length / 2);
                                if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                                for (int j = 0; j < dimension; j++)
                                {
                                    StarCalibration[i, 0, j] = profil_calib[0, j];
                                    StarCalibration[i, 1, j] = profil_calib[1, j];
                                }
                            }
                            A0 = a0;
                            A1 = a1;
                            A2 = a2;
                            A3 = a3;
                            A4 = a4;
                        }
                        else if (flag_reseau == 12)
                        {
                            int odr = 0;
                            // Mode 12 reads its lines from line_list, and a failed read or fit
                            // stops the run. It also fills liste_lambda and liste_position with
                            // the matched lines listed below.
                            if (!processClass.l_calib_file(line_list, ycup, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                   ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                   ref liste_lambda, ref liste_position, ref odr)) return (false);

                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < buffer.imax; j++)
                                {
                                    somme_new[j] = profil[i, j];
                                }
                                if (!processClass.l_calib_file(line_list, somme_new, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                    ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                    ref liste_lambda, ref liste_position, ref odr)) return (false);
                                int dimension = (int)(profil_calib.Length / 2);
                                if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                                for (int j = 0; j < dimension; j++)
                                {
                                    StarCalibration[i, 0, j] = profil_calib[0, j];
                                    StarCalibration[i, 1, j] = profil_calib[1, j];
                                }
                            }
                            A0 = a0;
                            A1 = a1;
                            A2 = a2;
                            A3 = a3;
                            A4 = a4;
                            int ncalib = liste_lambda.Length;
                            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Ecart d'ajustement en longueur d'onde\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "Wavelength fitting error\r\n";
                            }
                            for (int ii = 0; ii < ncalib; ii++)
                            {
                                // Each line position is offset by one before the polynomial is
                                // evaluated. With a1 2.0, a0 4000 and the other terms 0, a line at
                                // x 99.5 maps to 4201.0 Å, so a listed 4200.5 gives dlambda -0.5.
                                double xcalib = liste_position[ii] + 1;
                                double lambda2 = a4 * xcalib * xcalib * xcalib * xcalib + a3 * xcalib * xcalib * xcalib + a2 * xcalib * xcalib + a1 * xcalib + a0;
                                int n5 = ii + 1;
                                double marge = liste_lambda[ii] - lambda2;
                                if (Global.LANGUE == "FR")
                                {
                                    txtOut.Text = txtOut.Text + "Raie #" + n5.ToString() + "  x = " + liste_position[ii].ToString("0.000") +
                                    "  lambda = " + liste_lambda[ii].ToString("0.000") + "  dlambda = " + marge.ToString("0.000") + "\r\n";
                                }
                                else
                                {
                                    txtOut.Text = txtOut.Text + "Line #" + n5.ToString() + "  x = " + liste_position[ii].ToString("0.000") +
                                    "  lambda = " + liste_lambda[ii].ToString("0.000") + "  dlambda = " + marge.ToString("0.000") + "\r\n";
                                }
                            }
                            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                        }
                        else if (flag_reseau == 2)
                        {
                            // Mode 2 starts from the caller's coefficients and refuses an A0 of
                            // zero. Its fit returns a computed A0 in a02, which is logged for
                            // comparison only, and A0–A4 are not updated.
                            a4 = A4;
                            a3 = A3;
                            a2 = A2;
                            a1 = A1;
                            a0 = A0;

                            int odr = 0;
                            if (A0 == 0)
                            {
                                if (Global.LANGUE == "FR")
                                {
                                    MessageBox.Show("Le polynôme de dispersion est incorrect.",
                                    Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                else
                                {
                                    MessageBox.Show("Incorrect dispersion polynom.",
                                    Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                return (false);
                            }
                            double a02 = 0.0;
                            processClass.l_calib_free_2400(ycup, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                ref odr, ref a02);
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Paramètre A0 calculé : " + a02.ToString("0.000") + " (polynôme actuel A0 = " + A0.ToString("0.000") + ")\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "Computed A0 parameter : " + a02.ToString("0.000") + " (actual polynom A0 = " + A0.ToString("0.000") + ")\r\n";
                            }
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();

                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < buffer.imax; j++)
                                {
                                    somme_new[j] = profil[i, j];
                                }
                                processClass.l_calib_free_2400(somme_new, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                    ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                    ref odr, ref a02);
                                int dimension = (int)(profil_calib.Length / 2);
                                if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                                for (int j = 0; j < dimension; j++)
                                {
                                    StarCalibration[i, 0, j] = profil_calib[0, j];
                                    StarCalibration[i, 1, j] = profil_calib[1, j];
                                }
                            }
                        }
                        else if (flag_reseau == 3)
                        {
                            // Mode 3 fits from the reference position and pixel size alone. It
                            // uses no lamp profile and no reference wavelength.
                            processClass.l_calib_2400_tel(ycup, pixel_size, pos_first_line,
                                ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol);

                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < buffer.imax; j++)
                                {
                                    somme_new[j] = profil[i, j];
                                }
                                processClass.l_calib_2400_tel(somme_new, pixel_size, pos_first_line,
                                    ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol);
                                int dimension = (int)(profil_calib.Length / 2);
                                if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                                for (int j = 0; j < dimension; j++)
                                {
                                    StarCalibration[i, 0, j] = profil_calib[0, j];
                                    StarCalibration[i, 1, j] = profil_calib[1, j];
                                }
                            }
                            A0 = a0;
                            A1 = a1;
                            A2 = a2;
                            A3 = a3;
                            A4 = a4;
                        }
                        else if (flag_reseau == 4)
                        {
                            int odr = 0;
                            processClass.l_calib_2400_4(ycup, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                ref liste_lambda, ref liste_position, ref odr);

                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < buffer.imax; j++)
                                {
                                    somme_new[j] = profil[i, j];
                                }
                                processClass.l_calib_2400_4(somme_new, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                    ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                    ref liste_lambda, ref liste_position, ref odr);
                                int dimension = (int)(profil_calib.Length / 2);
                                if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                                for (int j = 0; j < dimension; j++)
                                {
                                    StarCalibration[i, 0, j] = profil_calib[0, j];
                                    StarCalibration[i, 1, j] = profil_calib[1, j];
                                }
                            }
                            A0 = a0;
                            A1 = a1;
                            A2 = a2;
                            A3 = a3;
                            A4 = a4;
                        }
                        else if (flag_reseau == 5)
                        {
                            // Mode 5 also starts from the caller's coefficients and does not copy
                            // its result back to A0–A4. Its summed profile is later cropped to a
                            // fixed wavelength range.
                            a4 = A4;
                            a3 = A3;
                            a2 = A2;
                            a1 = A1;
                            a0 = A0;
                            processClass.l_calib_free_150(ycup, ycup2, pixel_size, pos_first_line,
                                ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol);

                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < buffer.imax; j++)
                                {
                                    somme_new[j] = profil[i, j];
                                }
                                processClass.l_calib_free_150(somme_new, ycup2, pixel_size, pos_first_line,
                                    ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol);
                                int dimension = (int)(profil_calib.Length / 2);
                                if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                                for (int j = 0; j < dimension; j++)
                                {
                                    StarCalibration[i, 0, j] = profil_calib[0, j];
                                    StarCalibration[i, 1, j] = profil_calib[1, j];
                                }
                            }
                        }
                        else if (flag_reseau == 6)
                        {
                            processClass.l_calib_600(ycup, ycup2, pixel_size, pos_first_line,
                                ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol);

                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < buffer.imax; j++)
                                {
                                    somme_new[j] = profil[i, j];
                                }
                                processClass.l_calib_600(somme_new, ycup2, pixel_size, pos_first_line,
                                    ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol);
                                int dimension = (int)(profil_calib.Length / 2);
                                if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                                for (int j = 0; j < dimension; j++)
                                {
                                    StarCalibration[i, 0, j] = profil_calib[0, j];
                                    StarCalibration[i, 1, j] = profil_calib[1, j];
                                }
                            }
                            A0 = a0;
                            A1 = a1;
                            A2 = a2;
                            A3 = a3;
                            A4 = a4;
                        }
                        else if (flag_reseau == 9)
                        {
                            int odr = 0;
                            // Modes 9, 10, 20, 30 and 31 also receive txtOut so the fit routine
                            // can write its own log lines.
                            processClass.l_calib_LISA_telescope(ycup, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                ref odr, txtOut);

                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < buffer.imax; j++)
                                {
                                    somme_new[j] = profil[i, j];
                                }
                                processClass.l_calib_LISA_telescope(somme_new, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                    ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                    ref odr, txtOut);
                                int dimension = (int)(profil_calib.Length / 2);
                                if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                                for (int j = 0; j < dimension; j++)
                                {
                                    StarCalibration[i, 0, j] = profil_calib[0, j];
                                    StarCalibration[i, 1, j] = profil_calib[1, j];
                                }
                            }
                            A0 = a0;
                            A1 = a1;
                            A2 = a2;
                            A3 = a3;
                            A4 = a4;
                        }
                        else if (flag_reseau == 10)
                        {
                            int odr = 0;
                            processClass.l_calib_LISA_telescope_IR(ycup, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                ref odr, txtOut);

                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < buffer.imax; j++)
                                {
                                    somme_new[j] = profil[i, j];
                                }
                                processClass.l_calib_LISA_telescope_IR(somme_new, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                    ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                    ref odr, txtOut);
                                int dimension = (int)(profil_calib.Length / 2);
                                if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                                for (int j = 0; j < dimension; j++)
                                {
                                    StarCalibration[i, 0, j] = profil_calib[0, j];
                                    StarCalibration[i, 1, j] = profil_calib[1, j];
                                }
                            }
                            A0 = a0;
                            A1 = a1;
                            A2 = a2;
                            A3 = a3;
                            A4 = a4;
                        }
                        else if (flag_reseau == 20)
                        {
                            int odr = 0;
                            // The summed-profile fit passes true for the boolean argument and the
                            // per-frame fits pass false. Modes 30 and 31 follow the same rule.
                            processClass.l_calib_LISA_neon(ycup, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                ref odr, true, txtOut);

                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < buffer.imax; j++)
                                {
                                    somme_new[j] = profil[i, j];
                                }
                                processClass.l_calib_LISA_neon(somme_new, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                    ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                    ref odr, false, txtOut);
                                int dimension = (int)(profil_calib.Length / 2);
                                if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                                for (int j = 0; j < dimension; j++)
                                {
                                    StarCalibration[i, 0, j] = profil_calib[0, j];
                                    StarCalibration[i, 1, j] = profil_calib[1, j];
                                }
                            }
                            A0 = a0;
                            A1 = a1;
                            A2 = a2;
                            A3 = a3;
                            A4 = a4;
                        }
                        else if (flag_reseau == 30)
                        {
                            int odr = 0;
                            processClass.l_calib_ALPY_neon(ycup, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                ref odr, true, txtOut);

                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < buffer.imax; j++)
                                {
                                    somme_new[j] = profil[i, j];
                                }
                                processClass.l_calib_ALPY_neon(somme_new, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                    ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                    ref odr, false, txtOut);
                                int dimension = (int)(profil_calib.Length / 2);
                                if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                                for (int j = 0; j < dimension; j++)
                                {
                                    StarCalibration[i, 0, j] = profil_calib[0, j];
                                    StarCalibration[i, 1, j] = profil_calib[1, j];
                                }
                            }
                            A0 = a0;
                            A1 = a1;
                            A2 = a2;
                            A3 = a3;
                            A4 = a4;
                        }
                        else if (flag_reseau == 31)
                        {
                            int odr = 0;
                            double temp = 0;
                            // The ref value temp is shared between the summed fit and every frame
                            // fit, so each call sees the value the previous call left.
                            processClass.l_calib_ALPY_Balmer(ycup, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                ref profile_star, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                ref odr, ref temp, true, txtOut);

                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < buffer.imax; j++)
                                {
                                    somme_new[j] = profil[i, j];
                                }
                                processClass.l_calib_ALPY_Balmer(somme_new, ycup2, pixel_size, lambda_first_line, pos_first_line,
                                    ref profil_calib, ref a4, ref a3, ref a2, ref a1, ref a0, ref dlambda_rms, ref resolving_power, flag_interpol,
                                    ref odr, ref temp, false, txtOut);
                                int dimension = (int)(profil_calib.Length / 2);
                                if (i == 0) StarCalibration = new double[n_spec, 2, dimension];
                                for (int j = 0; j < dimension; j++)
                                {
                                    StarCalibration[i, 0, j] = profil_calib[0, j];
                                    StarCalibration[i, 1, j] = profil_calib[1, j];
                                }
                            }
                            A0 = a0;
                            A1 = a1;
                            A2 = a2;
                            A3 = a3;
                            A4 = a4;
                        }
                        if (Global.LANGUE == "FR")
                        {
                            if (flag_reseau == 2)
                            {
                                txtOut.Text = txtOut.Text + "Polynôme de dispersion prédéfini :\r\n";
                            }
                            if (flag_reseau == 12)
                            {
                                txtOut.Text = txtOut.Text + "Fichier de longueurs d'onde : " + line_list + "\r\n";
                            }
                        }
                        else
                        {
                            if (flag_reseau == 2)
                            {
                                txtOut.Text = txtOut.Text + "Predefined dispersion polynom :\r\n";
                            }
                            if (flag_reseau == 12)
                            {
                                txtOut.Text = txtOut.Text + "Wavelength file : " + line_list + "\r\n";
                            }
                        }
                        txtOut.Text = txtOut.Text + "Coefficient a4 : " + a4.ToString("0.000000E00") + "\r\n";
                        txtOut.Text = txtOut.Text + "Coefficient a3 : " + a3.ToString("0.000000E00") + "\r\n";
                        txtOut.Text = txtOut.Text + "Coefficient a2 : " + a2.ToString("0.000000E00") + "\r\n";
                        txtOut.Text = txtOut.Text + "Coefficient a1 : " + a1.ToString("0.00000") + "\r\n";
                        txtOut.Text = txtOut.Text + "Coefficient a0 : " + a0.ToString("0.000") + "\r\n";
                        // The RMS line is left out for mode 2, whose coefficients are given rather
                        // than fitted.
                        if (flag_reseau != 2)
                        {
                            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                            txtOut.Text = txtOut.Text + "RMS : " + dlambda_rms.ToString("0.000000") + "\r\n";
                            txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        if (Form1.StopPgm)
                        {
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "User stop.\r\n";
                            }
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                            return (false);
                        }
                    }
                }
                //--------- END SPECTRAL CALIBRATION
                if (flag_recentrer && !flag_calib_mode && flag_reseau == 12)
                {
                    // With per-frame calibration, the summed profile is rebuilt from the
                    // calibrated frames. Frame 0 is copied, then somme_spectre adds each other
                    // frame onto that wavelength grid, so the result is a sum, not a mean.
                    int n = StarCalibration.GetLength(2);
                    profile_star = new double[2, n];
                    double[,] profile = new double[2, n];
                    for (int i = 0; i < n; i++)
                    {
                        profile_star[0, i] = StarCalibration[0, 0, i];
                        profile_star[1, i] = StarCalibration[0, 1, i];
                    }
                    for (int i = 1; i < n_spec; i++)
                    {
                        for (int j = 0; j < n; j++)
                        {
                            profile[0, j] = StarCalibration[i, 0, j];
                            profile[1, j] = StarCalibration[i, 1, j];
                        }
                        processClass.somme_spectre(profile_star, n, profile, n, 0, flag_interpol);
                    }
                }
                else
                {
                    // Truncating shift times 1000 skips shifts smaller than 0.001 Å. A shift of
                    // 0.0009 gives 0 and is ignored, while -0.002 gives -2 and is applied to the
                    // summed profile and to every frame profile.
                    if ((int)(shift * 1000) != 0)
                    {
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Décalage spectral de " + shift.ToString("0.000") + " A \r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Spectral shift " + shift.ToString("0.000") + " A \r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();

                        processClass.translate_spectre(profile_star, shift, flag_interpol);

                        for (int i = 0; i < n_spec; i++)
                        {
                            int dimension = StarCalibration.GetLength(2);
                            profil_calib = new double[2, dimension];
                            for (int j = 0; j < dimension; j++)
                            {
                                profil_calib[0, j] = StarCalibration[i, 0, j];
                                profil_calib[1, j] = StarCalibration[i, 1, j];
                            }
                            processClass.translate_spectre(profil_calib, shift, flag_interpol);
                            for (int j = 0; j < dimension; j++)
                            {
                                StarCalibration[i, 0, j] = profil_calib[0, j];
                                StarCalibration[i, 1, j] = profil_calib[1, j];
                            }
                        }
                    }
                }
                // ************** DIVIDE BY RESPONSE FUNCTION
                int indice1 = 0;
                // indice1 and dim2 record where the valid part of the response-divided summed
                // profile starts and how long it is. The frames are cut with the same values
                // below.
                int dim2 = 0;
                if (response_name.Length != 0)
                {
                    int dimension2 = profile_star.Length / 2;
                    double[,] profile_star2 = new double[2, dimension2];
                    for (int j = 0; j < dimension2; j++)
                    {
                        profile_star2[0, j] = profile_star[0, j];
                        profile_star2[1, j] = profile_star[1, j];
                    }
                    int ni2 = dimension2;

                    FileName = param.path + response_name + Global.FITS;
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Division par la réponse instrumentale : " + FileName + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Divide by the instrumental response : " + FileName + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    int nbi = 0;
                    double[,] profile_response = new double[1, 1];
                    if (!fileIO.ChargeSpectreFits(FileName, ref profile_response)) return (false);

                    nbi = profile_response.Length / 2;
                    // divise_spectre2 marks samples outside the response's coverage with -32000.
                    // The two loops below skip the leading marks and count the valid run that
                    // follows.
                    processClass.divise_spectre2(profile_star2, ni2, profile_response, nbi, flag_interpol);
                    int odr = 0;

                    // With 1000 samples marked at 0–4 and 995–999, the first loop stops at 5 and
                    // the second counts 990 valid samples. indice1 is then 5 and dim2 is 990.
                    for (odr = 0; profile_star2[1, odr] == -32000 && odr < dimension2 - 1; odr++) ;
                    indice1 = odr;
                    int odr2 = 0;
                    for (odr2 = 0; profile_star2[1, odr] != -32000 && odr < dimension2 - 1;
                        odr2++, odr++) ;
                    dim2 = odr2;
                    profile_star = new double[2, dim2];
                    for (odr = 0; odr < dim2; odr++)
                    {
                        profile_star[0, odr] = profile_star2[0, odr + indice1];
                        profile_star[1, odr] = profile_star2[1, odr + indice1];
                    }
                }
                // profile_star3 holds the per-frame calibrated profiles from here on. With a
                // response, they are divided and then cut with the summed profile's indice1 and
                // dim2, so every frame shares the summed profile's trimmed range.
                double[,,] profile_star3 = new double[n_spec, 2, StarCalibration.GetLength(2)];
                if (response_name.Length != 0)
                {
                    double[,] profile_response = new double[1, 1];
                    FileName = param.path + response_name + Global.FITS;
                    // The response is loaded again for the frames, because the earlier copy was
                    // local to the summed-profile block.
                    if (!fileIO.ChargeSpectreFits(FileName, ref profile_response)) return (false);
                    int nbi = profile_response.Length / 2;

                    for (int i = 0; i < n_spec; i++)
                    {
                        int ni2 = StarCalibration.GetLength(2);
                        double[,] profile33 = new double[2, ni2];
                        for (int j = 0; j < ni2; j++)
                        {
                            profile33[0, j] = StarCalibration[i, 0, j];
                            profile33[1, j] = StarCalibration[i, 1, j];
                        }
                        int n3 = ni2;

                        processClass.divise_spectre2(profile33, n3, profile_response, nbi, flag_interpol);

                        for (int j = 0; j < ni2; j++)
                        {
                            StarCalibration[i, 0, j] = profile33[0, j];
                            StarCalibration[i, 1, j] = profile33[1, j];
                        }
                    }
                    profile_star3 = new double[n_spec, 2, dim2];

                    for (int i = 0; i < n_spec; i++)
                    {
                        for (int j = 0; j < dim2; j++)
                        {
                            profile_star3[i, 0, j] = StarCalibration[i, 0, j + indice1];
                            profile_star3[i, 1, j] = StarCalibration[i, 1, j + indice1];
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < n_spec; i++)
                    {
                        for (int j = 0; j < StarCalibration.GetLength(2); j++)
                        {
                            profile_star3[i, 0, j] = StarCalibration[i, 0, j];
                            profile_star3[i, 1, j] = StarCalibration[i, 1, j];
                        }
                    }
                }
                // delta_heure shifts every stored date, so all later times, names and Julian days
                // use the corrected clock.
                DateRef = DateRef.AddHours(delta_heure);
                DateRef2 = DateRef2.AddHours(delta_heure);
                for (int i = 0; i < n_spec; i++)
                {
                    dateArray[i] = dateArray[i].AddHours(delta_heure);
                }
                // The duration is the start-to-start span built from its hours, minutes and
                // seconds, plus the last exposure. Starts at 22:00:00 and 22:30:00 with TEXP2 of
                // 300 s give 2100 s.
                TimeSpan lasted = DateRef2.Subtract(DateRef);
                double hh = lasted.Hours;
                double mm = lasted.Minutes;
                double ss = lasted.Seconds;
                double lasted1 = 3600 * hh + 60 * mm + ss + TEXP2;
                string date_debut = DateRef.ToString("s");
                string[] dateDebut = new string[n_spec];
                for (int i = 0; i < n_spec; i++)
                {
                    dateDebut[i] = dateArray[i].ToString("s");
                }
                double[] dateDebut2 = new double[n_spec];

                string ayear = DateRef.Year.ToString();
                string amonth = DateRef.Month.ToString();
                if (DateRef.Month < 10) amonth = "0" + amonth;
                string aday = DateRef.Day.ToString();
                if (DateRef.Day < 10) aday = "0" + aday;
                double h2 = DateRef.Hour;
                double m2 = DateRef.Minute;
                double s2 = DateRef.Second;
                // ab is the start time as a fraction of the day. 21:36:00 gives 0.9, written
                // ".900", and the point is removed to give "900".
                double ab = (h2 + m2 / 60.0 + s2 / 3600.0) / 24.0;
                String d1 = ab.ToString(".000", System.Globalization.CultureInfo.InvariantCulture);
                d1 = d1.Replace(".", "");
                // The output name is the object name without spaces, in lowercase, then the start
                // date as yyyymmdd, then that three-digit day fraction. "My Star" at 21:36 becomes
                // "_mystar_" plus the date plus "_900".
                string final_name = "_" + nom_objet.Replace(" ", "").ToLower() + "_" + ayear + amonth + aday + "_" + d1;
                if (flag_add_observer_name) final_name = final_name + "_" + observateur.Trim();
                Vhelio vh = new Vhelio();
                // dd1 is the fractional day of mid-sequence: the start day plus the day fraction
                // plus half the duration in days. date2jd turns it into the Julian day written as
                // the mid time.
                double dd1 = DateRef.Day + ab + lasted1 / 2 / 86400.0;
                double date_julian = vh.date2jd(dd1, DateRef.Month, DateRef.Year);
                double julianFinal1 = 0;
                int month1 = 0;
                int year1 = 0;
                // The Julian day is converted back into a fractional day, month and year, because
                // compute_helio takes those three values.
                vh.jd2date(date_julian, ref julianFinal1, ref month1, ref year1);
                double[] julienFinal = new double[n_spec];
                int[] month = new int[n_spec];
                int[] year = new int[n_spec];

                // Each frame's mid time adds half of TEXP2 to that frame's start. The resulting
                // Julian days go to @phot.dat.
                for (int i = 0; i < n_spec; i++)
                {
                    h2 = dateArray[i].Hour;
                    m2 = dateArray[i].Minute;
                    s2 = dateArray[i].Second;
                    ab = (h2 + m2 / 60.0 + s2 / 3600.0) / 24.0;
                    dd1 = dateArray[i].Day + ab + TEXP2 / 2.0 / 86400.0;
                    double dateJulian = vh.date2jd(dd1, dateArray[i].Month, dateArray[i].Year);
                    dateDebut2[i] = dateJulian;
                    julienFinal[i] = 0;
                    month[i] = 0;
                    year[i] = 0;
                    vh.jd2date(dateJulian, ref julienFinal[i], ref month[i], ref year[i]);
                }

                // ***************************** RADIAL VELOCITY CORRECTION

                double gradap = 0;
                double masseAirMoyenne = 0;
                double[] elevation = new double[n_spec];
                double[] masseAir = new double[n_spec];
                // Computed transmission needs the target's coordinates. They come from
                // web.GetRaDec2; if that fails, a dialog offers the RA and DEC passed in, and
                // answering No stops the run.
                if (flag_atmo)
                {
                    Web web = new Web();
                    string adh = "", adm = "", ads = "", decd = "", decm = "", decs = "";
                    string actualSA = "", actualWD = "";
                    if (!web.GetRaDec2(path, objet, ref adh, ref adm, ref ads, ref decd, ref decm, ref decs,
                        ref actualSA, ref actualWD))
                    {
                        if (Global.LANGUE == "FR")
                        {
                            string aaa = "Echec de requette sur Simbad. \r\nVoulez-vous utiliser les coordonnées équatoriales prédéfinies suivantes :\r\n";
                            aaa = aaa + "AD = " + RA_H + " H " + RA_M + " M " + RA_S + " S \r\n";
                            aaa = aaa + "DEC = " + DEC_D + " D " + DEC_M + " M " + DEC_S + " S";
                            DialogResult resul = MessageBox.Show(aaa,
                            Global.APPLICATION, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            if (resul == DialogResult.No) return (false);
                            if (resul == DialogResult.Yes)
                            {
                                adh = RA_H;
                                adm = RA_M;
                                ads = RA_S;
                                decd = DEC_D;
                                decm = DEC_M;
                                decs = DEC_S;
                            }
                        }
                        else
                        {
                            string aaa = "Access to Simbad fail. \r\nWould you use the following predefined equatorial coordinates:\r\n";
                            aaa = aaa + "RA = " + RA_H + " H " + RA_M + " M " + RA_S + " S \r\n";
                            aaa = aaa + "DEC = " + DEC_D + " D " + DEC_M + " M " + DEC_S + " S";
                            DialogResult resul = MessageBox.Show(aaa,
                            Global.APPLICATION, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            if (resul == DialogResult.No) return (false);
                            if (resul == DialogResult.Yes)
                            {
                                adh = RA_H;
                                adm = RA_M;
                                ads = RA_S;
                                decd = DEC_D;
                                decm = DEC_M;
                                decs = DEC_S;
                            }
                        }
                    }
                    else
                    {
                        // A lookup that succeeds but returns an hour field shorter than two
                        // characters is treated as an unknown object, and the run stops.
                        if (adh.Length < 2)
                        {
                            if (Global.LANGUE == "FR")
                            {
                                MessageBox.Show("Référence SIMBAD non trouvée.",
                                Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                MessageBox.Show("SIMBAD reference not found.",
                                Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            return (false);
                        }
                    }
                    Vhelio vh2 = new Vhelio();
                    int aaa2 = int.Parse(adh);
                    int bbb = int.Parse(adm);
                    double ccc = double.Parse(ads);
                    int ddd = int.Parse(decd);
                    int eee = int.Parse(decm);
                    double fff = double.Parse(decs);
                    double sign1 = 0;
                    // The sign is taken from the text because int.Parse of "-00" gives 0. A
                    // declination of -00° 30' would otherwise lose its sign.
                    if (decd.Substring(0, 1) == "-")
                    {
                        sign1 = -1.0;
                    }
                    else
                    {
                        sign1 = 1.0;
                    }
                    double alpha = vh2.dms2dd(1.0, aaa2, bbb, ccc);
                    double delta = vh2.dms2dd(sign1, ddd, eee, fff);
                    double vr = 0;
                    double aux2 = 0;
                    double aux3 = 0;
                    double masse = 0;
                    double aux6 = 0;
                    double aux7 = 0;
                    double aux8 = 0;
                    // compute_helio at mid-sequence gives the elevation gradap and the air mass
                    // masse. The air mass becomes masseAirMoyenne.
                    vh2.compute_helio(julianFinal1, month1, year1, alpha, delta, longitude, latitude, altitude,
                        ref vr, ref aux2, ref aux3, ref gradap, ref masse, ref aux6, ref aux7, ref aux8);
                    masseAirMoyenne = masse;
                    // gradap is overwritten for each frame here, so the elevation printed next and
                    // passed to ComputeExtinction is the last frame's value.
                    for (int i = 0; i < n_spec; i++)
                    {
                        vr = 0;
                        aux2 = 0;
                        aux3 = 0;
                        masse = 0;
                        aux6 = 0;
                        aux7 = 0;
                        aux8 = 0;
                        vh2.compute_helio(julienFinal[i], month[i], year[i], alpha, delta, longitude, latitude, altitude,
                            ref vr, ref aux2, ref aux3, ref gradap, ref masse, ref aux6, ref aux7, ref aux8);
                        masseAir[i] = masse;
                        elevation[i] = gradap;
                    }
                    txtOut.Text = txtOut.Text + "----------------------------------------------------------------------------\r\n";
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Hauteur angulaire de l'objet : " + gradap.ToString("0.00") + "  degrés\r\n";
                        txtOut.Text = txtOut.Text + "Masse d'air : " + masseAirMoyenne.ToString("0.0000") + "\r\n";
                        txtOut.Text = txtOut.Text + "Aerosol Optical Depth : " + AOD.ToString("0.000") + " \r\n";
                        txtOut.Text = txtOut.Text + "La transmission atmosphérique est calculée \r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Object angular elevation : " + gradap.ToString("0.00") + "  degree\r\n";
                        txtOut.Text = txtOut.Text + "Air mass : " + masseAirMoyenne.ToString("0.0000") + "\r\n";
                        txtOut.Text = txtOut.Text + "Aerosol Optical Depth : " + AOD.ToString("0.000") + " \r\n";
                        txtOut.Text = txtOut.Text + "The atmospheric transmission is computed \r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    for (int i = 0; i < n_spec; i++)
                    {
                        int ni = i + 1;
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Spectre " + ni.ToString() + "  -  Hauteur : " + elevation[i].ToString("0.00") +
                            "  degrés  -  Masse d'air : " + masseAir[i].ToString("0.0000") + "\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Spectrum " + ni.ToString() + "  -  Elevation : " + elevation[i].ToString("0.00") +
                            "  degrés  -  Air mass : " + masseAir[i].ToString("0.0000") + "\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    int nindice = profile_star.Length / 2;
                    double minLam = profile_star[0, 0];
                    double maxLam = profile_star[0, nindice - 1];
                    // The transmission grid spans the summed profile's wavelength range with half
                    // the linear dispersion as its step: a1 of 2.0 Å per pixel gives 1.0 Å. The
                    // result is saved under the name "atmo_" plus the object name, without spaces.
                    double step = a1 / 2.0;
                    string ExtensionOut = "atmo_" + objet;
                    ExtensionOut = ExtensionOut.Replace(" ", "");
                    if (!ComputeExtinction(minLam, maxLam, step, altitude, gradap, AOD, path, ExtensionOut)) return (false);
                }
                if (!flag_atmo)
                {
                    // With an air-mass-adjusted transmission file, the coordinates and air masses
                    // are computed the same way, but no transmission is generated; the file named
                    // atmo_name is raised to the air mass below.
                    if (flag_atmo2 && atmo_name.Length != 0)
                    {
                        Web web = new Web();
                        string adh = "", adm = "", ads = "", decd = "", decm = "", decs = "";
                        string actualSA = "", actualWD = "";
                        if (!web.GetRaDec2(path, objet, ref adh, ref adm, ref ads, ref decd, ref decm, ref decs,
                            ref actualSA, ref actualWD))
                        {
                            if (Global.LANGUE == "FR")
                            {
                                string aaa = "Echec de requette sur Simbad. \r\nVoulez-vous utiliser les coordonnées équatoriales prédéfinies suivantes :\r\n";
                                aaa = aaa + "AD = " + RA_H + " H " + RA_M + " M " + RA_S + " S \r\n";
                                aaa = aaa + "DEC = " + DEC_D + " D " + DEC_M + " M " + DEC_S + " S";
                                DialogResult resul = MessageBox.Show(aaa,
                                Global.APPLICATION, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                if (resul == DialogResult.No) return (false);
                                if (resul == DialogResult.Yes)
                                {
                                    adh = RA_H;
                                    adm = RA_M;
                                    ads = RA_S;
                                    decd = DEC_D;
                                    decm = DEC_M;
                                    decs = DEC_S;
                                }
                            }
                            else
                            {
                                string aaa = "Access to Simbad fail. \r\nWould you use the following predefined equatorial coordinates:\r\n";
                                aaa = aaa + "RA = " + RA_H + " H " + RA_M + " M " + RA_S + " S \r\n";
                                aaa = aaa + "DEC = " + DEC_D + " D " + DEC_M + " M " + DEC_S + " S";
                                DialogResult resul = MessageBox.Show(aaa,
                                Global.APPLICATION, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                if (resul == DialogResult.No) return (false);
                                if (resul == DialogResult.Yes)
                                {
                                    adh = RA_H;
                                    adm = RA_M;
                                    ads = RA_S;
                                    decd = DEC_D;
                                    decm = DEC_M;
                                    decs = DEC_S;
                                }
                            }
                        }
                        else
                        {
                            if (adh.Length < 2)
                            {
                                if (Global.LANGUE == "FR")
                                {
                                    MessageBox.Show("Référence SIMBAD non trouvée.",
                                    Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                else
                                {
                                    MessageBox.Show("SIMBAD reference not found.",
                                    Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                return (false);
                            }
                        }
                        Vhelio vh2 = new Vhelio();
                        int aaa2 = int.Parse(adh);
                        int bbb = int.Parse(adm);
                        double ccc = double.Parse(ads);
                        int ddd = int.Parse(decd);
                        int eee = int.Parse(decm);
                        double fff = double.Parse(decs);
                        double sign1 = 0;
                        if (decd.Substring(0, 1) == "-")
                        {
                            sign1 = -1.0;
                        }
                        else
                        {
                            sign1 = 1.0;
                        }
                        double alpha = vh2.dms2dd(1.0, aaa2, bbb, ccc);
                        double delta = vh2.dms2dd(sign1, ddd, eee, fff);
                        double vr = 0;
                        double aux2 = 0;
                        double aux3 = 0;
                        double masse = 0;
                        double aux6 = 0;
                        double aux7 = 0;
                        double aux8 = 0;
                        vh2.compute_helio(julianFinal1, month1, year1, alpha, delta, longitude, latitude, altitude,
                            ref vr, ref aux2, ref aux3, ref gradap, ref masse, ref aux6, ref aux7, ref aux8);
                        masseAirMoyenne = masse;
                        for (int i = 0; i < n_spec; i++)
                        {
                            vr = 0;
                            aux2 = 0;
                            aux3 = 0;
                            masse = 0;
                            aux6 = 0;
                            aux7 = 0;
                            aux8 = 0;
                            vh2.compute_helio(julienFinal[i], month[i], year[i], alpha, delta, longitude, latitude, altitude,
                                ref vr, ref aux2, ref aux3, ref gradap, ref masse, ref aux6, ref aux7, ref aux8);
                            masseAir[i] = masse;
                            elevation[i] = gradap;
                        }
                        txtOut.Text = txtOut.Text + "----------------------------------------------------------------------------\r\n";
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Hauteur angulaire moyenne de l'objet : " + gradap.ToString("0.00") + "  degrés\r\n";
                            txtOut.Text = txtOut.Text + "Masse d'air moyenne : " + masseAirMoyenne.ToString("0.0000") + "\r\n";
                            txtOut.Text = txtOut.Text + "La transmission atmosphérique est ajustée \r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Mean object angular elevation : " + gradap.ToString("0.00") + "  degree\r\n";
                            txtOut.Text = txtOut.Text + "Mean Air mass : " + masseAirMoyenne.ToString("0.0000") + "\r\n";
                            txtOut.Text = txtOut.Text + "The atmospheric transmission is adjusted \r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();

                        for (int i = 0; i < n_spec; i++)
                        {
                            int ni = i + 1;
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Spectre " + ni.ToString() + "  -  Hauteur : " + elevation[i].ToString("0.00") +
                                "  degrés  -  Masse d'air : " + masseAir[i].ToString("0.0000") + "\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "Spectrum " + ni.ToString() + "  -  Elevation : " + elevation[i].ToString("0.00") +
                                "  degrés  -  Air mass : " + masseAir[i].ToString("0.0000") + "\r\n";
                            }
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                        }
                    }
                }
                if (atmo_name.Length != 0 || flag_atmo)
                {
                    // The summed profile is divided by the transmission and then trimmed of
                    // leading and trailing -32000 marks. This works like the response trimming,
                    // using start and pos.
                    int dimension = profile_star.Length / 2;
                    double[,] profil5 = new double[2, dimension];
                    for (int j = 0; j < dimension; j++)
                    {
                        profil5[0, j] = profile_star[0, j];
                        profil5[1, j] = profile_star[1, j];
                    }
                    int n2 = dimension;

                    string FileName2 = "";
                    if (flag_atmo)
                    {
                        FileName2 = param.path + "atmo_" + objet + Global.FITS;
                        FileName2 = FileName2.Replace(" ", "");
                    }
                    else
                    {
                        FileName2 = param.path + atmo_name + Global.FITS;
                    }
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Division par la transmission atmosphérique : " + FileName2 + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Divide by atmospheric transmission : " + FileName2 + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    double[,] profile_ext = new double[1, 1];
                    if (!fileIO.ChargeSpectreFits(FileName2, ref profile_ext)) return (false);
                    int dimension2 = profile_ext.Length / 2;
                    if (atmo_name.Length != 0)
                    {
                        if (flag_atmo2)
                        {
                            for (int j = 0; j < dimension2; j++)
                            {
                                // With flag_atmo2, each transmission value is raised to the mean
                                // air mass: 0.8 at air mass 1.5 becomes about 0.716.
                                profile_ext[1, j] = Math.Pow(profile_ext[1, j], masseAirMoyenne);
                            }
                        }
                    }
                    processClass.divise_spectre(profil5, n2, profile_ext, dimension2, flag_interpol);
                    int start = 0;
                    for (start = 0; profil5[1, start] == -32000 && start < dimension - 1; start++) ;
                    int pos = start;
                    int odr = 0;
                    for (odr = 0; profil5[1, pos] != -32000 && pos < dimension - 1; odr++, pos++) ;
                    profile_star = new double[2, odr];
                    for (int j = 0; j < odr; j++)
                    {
                        profile_star[0, j] = profil5[0, j + start];
                        profile_star[1, j] = profil5[1, j + start];
                    }
                    // After a computed transmission, atmo_name is set to the generated name. The
                    // XML and log then report the file that was actually used.
                    if (flag_atmo)
                    {
                        atmo_name = "atmo_" + objet;
                        atmo_name = atmo_name.Replace(" ", "");
                    }
                }
                if (atmo_name.Length != 0 || flag_atmo)
                {
                    double[,] profile_response = new double[1, 1];

                    string FileName2 = "";
                    if (flag_atmo)
                    {
                        FileName2 = param.path + "atmo_" + objet + Global.FITS;
                        FileName2 = FileName2.Replace(" ", "");
                    }
                    else
                    {
                        FileName2 = param.path + atmo_name + Global.FITS;
                    }

                    if (!fileIO.ChargeSpectreFits(FileName2, ref profile_response)) return (false);

                    int nbi = profile_response.Length / 2;
                    double[,] profile_star2 = new double[2, nbi];

                    // The frames are divided without trimming. With a per-frame air mass, each
                    // frame gets the transmission raised to its own air mass, and plain division
                    // is used otherwise.
                    for (int i = 0; i < n_spec; i++)
                    {
                        int dimension2 = profile_star3.GetLength(2);
                        double[,] profile55 = new double[2, dimension2];
                        for (int j = 0; j < dimension2; j++)
                        {
                            profile55[0, j] = profile_star3[i, 0, j];
                            profile55[1, j] = profile_star3[i, 1, j];
                        }
                        int n55 = dimension2;

                        if (flag_atmo)
                        {
                            for (int j = 0; j < nbi; j++)
                            {
                                profile_star2[0, j] = profile_response[0, j];
                                profile_star2[1, j] = profile_response[1, j];
                            }
                            processClass.divise_spectre(profile55, n55, profile_star2, nbi, flag_interpol);
                        }
                        else if (flag_atmo2 && atmo_name.Length != 0)
                        {
                            for (int j = 0; j < nbi; j++)
                            {
                                profile_star2[0, j] = profile_response[0, j];
                                profile_star2[1, j] = Math.Pow(profile_response[1, j], masseAir[i]);
                            }
                            processClass.divise_spectre(profile55, n55, profile_star2, nbi, flag_interpol);
                        }
                        else if (!flag_atmo2 && atmo_name.Length != 0)
                        {
                            processClass.divise_spectre(profile55, n55, profile_response, nbi, flag_interpol);
                        }
                        for (int j = 0; j < dimension2; j++)
                        {
                            profile_star3[i, 0, j] = profile55[0, j];
                            profile_star3[i, 1, j] = profile55[1, j];
                        }
                    }
                }

                // noctetsl is the per-frame profile length. It bounds the copies in the binning,
                // normalization, velocity and output loops.
                int noctetsl = profile_star3.GetLength(2);
                // ********************** RESTITULLE AVEC BINNING
                if (binning != 1) processClass.binning_spectre(ref profile_star, binning);
                // binning_spectre takes the summed profile and each frame profile by ref, and runs
                // only for a factor other than 1.
                if (binning != 1)
                {
                    noctetsl = profile_star3.GetLength(2);
                    profil_calib = new double[2, noctetsl];

                    for (int i = 0; i < n_spec; i++)
                    {
                        for (int j = 0; j < noctetsl; j++)
                        {
                            profil_calib[0, j] = profile_star3[i, 0, j];
                            profil_calib[1, j] = profile_star3[i, 1, j];
                        }
                        processClass.binning_spectre(ref profil_calib, binning);
                        for (int j = 0; j < noctetsl; j++)
                        {
                            profile_star3[i, 0, j] = profil_calib[0, j];
                            profile_star3[i, 1, j] = profil_calib[1, j];
                        }
                    }
                }

                double[] normalize = new double[n_spec];

                // ************************* NORMALIZE STARS INTENSITY
                if (param.lambda1 == 0 && param.lambda2 == 0)
                {
                    // A normalization range of 0 to 0 leaves every profile on its calibrated ADU
                    // scale. The final sum is then not divided by the weight total either.
                    txtOut.Text = txtOut.Text + "----------------------------------------------------------------------------\r\n";
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Attention : les profils spectraux ne sont pas normalisés.\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Warning : The spectral profiles are not normalized.\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                else
                {
                    // A reversed range is put in order, and param keeps the ordered values for the
                    // XML and log.
                    if (param.lambda2 < param.lambda1)
                    {
                        double sign10 = param.lambda1;
                        param.lambda1 = param.lambda2;
                        param.lambda2 = sign10;
                    }
                    bool flag_norm = true;
                    double normalization = 0.0;
                    // If the range cannot be used, the summed profile is normalized to its
                    // maximum, and flag_norm makes every frame follow the same choice.
                    if (!processClass.normalise_spectre(profile_star, param.lambda1, param.lambda2,
                        ref normalization))
                    {
                        flag_norm = false;
                        processClass.normalise_spectre_to_max(profile_star, ref normalization);
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "----------------------------------------------------------------------------\r\n";
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Domaine spectral de normalisation : ["
                            + param.lambda1.ToString() + "  -  " + param.lambda2.ToString() + "]\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Normalization spectral range : ["
                            + param.lambda1.ToString() + "  -  " + param.lambda2.ToString() + "]\r\n";
                        }
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Valeur de normalisation (profil final) : " + normalization.ToString("0.0") + "\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Normalization value (final profile) : " + normalization.ToString("0.0") + "\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }

                    for (int i = 0; i < n_spec; i++)
                    {
                        for (int j = 0; j < noctetsl; j++)
                        {
                            profil_calib[0, j] = profile_star3[i, 0, j];
                            profil_calib[1, j] = profile_star3[i, 1, j];
                        }
                        if (flag_norm)
                        {
                            processClass.normalise_spectre(profil_calib, param.lambda1, param.lambda2, ref normalization);
                            int ni2 = i + 1;
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Valeur de normalisation (profil individuel " + ni2.ToString() +
                                    ") : " + normalization.ToString("0.0") + "\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "Normalization value (individulal profile #" + ni2.ToString() +
                                ") : " + normalization.ToString("0.0") + "\r\n";
                            }
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                        }
                        else
                        {
                            processClass.normalise_spectre_to_max(profil_calib, ref normalization);
                        }
                        // Each frame's normalization value is stored for @phot.dat.
                        normalize[i] = normalization;
                    }
                    Application.DoEvents();
                    if (Form1.StopPgm)
                    {
                        if (Global.LANGUE == "FR")
                        {
                            txtOut.Text = txtOut.Text + "Arrêt utilisateur.\r\n";
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "User stop.\r\n";
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        return (false);
                    }
                }
                // Modes 5 and 6 crop only the summed profile, to 4430–7850 Å and 5680–6705 Å.
                // noctetsl is then taken again from that profile.
                if (flag_reseau == 5) processClass.crop_spectre(ref profile_star, 4430.0, 7850.0);
                else if (flag_reseau == 6) processClass.crop_spectre(ref profile_star, 5680.0, 6705.0);
                noctetsl = profile_star.Length / 2;
                FITS fits = new FITS();
                fits.bitpix = -32;
                fits.naxis = 1;
                fits.naxis1 = noctetsl;
                fits.naxis2 = 0;
                // The header assumes a uniform grid: its start is the first wavelength and its
                // step the difference of the first two. Samples at 6500.0 and 6500.5 give a step
                // of 0.5 Å.
                fits.crval1 = profile_star[0, 0];
                fits.cdelt1 = profile_star[0, 1] - profile_star[0, 0];
                fits.objname = nom_objet;
                fits.date_obs = date_debut;
                fits.exptime = lasted1;
                fits.bss_inst = instrument;
                fits.bss_site = site;
                fits.observer = observateur;
                fits.longitude = longitude;
                fits.latitude = latitude;
                fits.altitude = altitude;
                fits.resolution = Math.Round(resolving_power);
                // A computed resolving power is rounded and also returned through
                // resolution_power. When none was computed, the caller's text is written instead.
                if (resolving_power != 0)
                {
                    double resol = Math.Round(resolving_power);
                    fits.bss_typical_resolution = resol.ToString();
                    resolution_power = resol.ToString();
                }
                else
                {
                    fits.bss_typical_resolution = resolution_power;
                }
                fits.bss_resolution = "";
                fits.bss_wave_resolution = "";
                fits.cunit1 = "Angstrom";
                fits.ctype1 = "Wavelength";
                fits.bunit = "";
                fits.btype = "";
                fits.o_cal = "";
                fits.s_cal = "";
                fits.q_cal = 0;
                fits.origin = "";
                fits.crpix1 = 1;
                fits.bss_vhel = 0.0;
                fits.bss_cosm = "Removed";
                fits.bss_tell = "None";
                fits.bss_norm = "None";
                fits.version = Global.VERSION;
                fits.bss_ord = "";
                fits.comment1 = "Generated by ISIS software";
                fits.comment2 = "";
                fits.objra = "";
                fits.objdec = "";
                fits.objbmag = 0;
                fits.objvmag = 0;
                fits.sptype = "";
                fits.objrv = 0;
                // jd_mid is the mid-sequence Julian day and jd_obs is the start of the first
                // frame, both rounded to four decimals.
                fits.jd_mid = Math.Round(date_julian, 4);
                fits.jd_obs = Math.Round(vh.date2jd(dateArray[0]), 4);
                fits.jd_hel = 0;
                fits.exptime2 = temps2;
                double vguide = 0;
                double[] vguide3 = new double[n_spec];
                // The velocity correction uses the same coordinate lookup and fallback dialog as
                // the transmission step. It sets the heliocentric Julian day of the sequence and
                // shifts every profile by the radial velocity.
                if (flag_RV)
                {
                    Web web = new Web();
                    string adh = "", adm = "", ads = "", decd = "", decm = "", decs = "";
                    string actualSA = "", actualWD = "";
                    if (!web.GetRaDec2(path, objet, ref adh, ref adm, ref ads, ref decd, ref decm, ref decs, ref actualSA, ref actualWD))
                    {
                        if (Global.LANGUE == "FR")
                        {
                            string aaa = "Echec de requette sur Simbad. \r\nVoulez-vous utiliser les coordonnées équatoriales prédéfinies suivantes :\r\n";
                            aaa = aaa + "AD = " + RA_H + " H " + RA_M + " M " + RA_S + " S \r\n";
                            aaa = aaa + "DEC = " + DEC_D + " D " + DEC_M + " M " + DEC_S + " S";
                            DialogResult resul = MessageBox.Show(aaa,
                            Global.APPLICATION, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            if (resul == DialogResult.No) return (false);
                            if (resul == DialogResult.Yes)
                            {
                                adh = RA_H;
                                adm = RA_M;
                                ads = RA_S;
                                decd = DEC_D;
                                decm = DEC_M;
                                decs = DEC_S;
                            }
                        }
                        else
                        {
                            string aaa = "Access to Simbad fail. \r\nWould you use the following predefined equatorial coordinates:\r\n";
                            aaa = aaa + "RA = " + RA_H + " H " + RA_M + " M " + RA_S + " S \r\n";
                            aaa = aaa + "DEC = " + DEC_D + " D " + DEC_M + " M " + DEC_S + " S";
                            DialogResult resul = MessageBox.Show(aaa,
                            Global.APPLICATION, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            if (resul == DialogResult.No) return (false);
                            if (resul == DialogResult.Yes)
                            {
                                adh = RA_H;
                                adm = RA_M;
                                ads = RA_S;
                                decd = DEC_D;
                                decm = DEC_M;
                                decs = DEC_S;
                            }
                        }
                    }
                    else
                    {
                        if (adh.Length < 2)
                        {
                            if (Global.LANGUE == "FR")
                            {
                                MessageBox.Show("Référence SIMBAD non trouvée.",
                                Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            else
                            {
                                MessageBox.Show("SIMBAD reference not found.",
                                Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            return (false);
                        }
                    }
                    Vhelio vh2 = new Vhelio();
                    int aaa2 = int.Parse(adh);
                    int bbb = int.Parse(adm);
                    double ccc = double.Parse(ads);
                    int ddd = int.Parse(decd);
                    int eee = int.Parse(decm);
                    double fff = double.Parse(decs);
                    double sign1 = 0;
                    if (decd.Substring(0, 1) == "-")
                    {
                        sign1 = -1.0;
                    }
                    else
                    {
                        sign1 = 1.0;
                    }
                    double alpha = vh2.dms2dd(1.0, aaa2, bbb, ccc);
                    double delta = vh2.dms2dd(sign1, ddd, eee, fff);
                    double vitesse = 0;
                    double vr = 0;
                    double aux2 = 0;
                    double aux3 = 0;
                    double hauteur = 0;
                    double masse = 0;
                    double aux6 = 0;
                    double JJhelio = 0;
                    double aux8 = 0;
                    vh2.compute_helio(julianFinal1, month1, year1, alpha, delta, longitude, latitude, altitude,
                        ref vr, ref aux2, ref aux3, ref hauteur, ref masse, ref aux6, ref JJhelio, ref aux8);
                    vitesse = vr;
                    fits.jd_hel = Math.Round(JJhelio, 4);
                    // Each frame's mid time is its start plus half its own exposure, so a 300 s
                    // frame adds 150 s. The heliocentric Julian day for that time is stored in
                    // vguide3[i].
                    for (int i = 0; i < n_spec; i++)
                    {
                        DateTime dateigr = dateArray[i].AddHours(exptime_unit[i] / 2.0 / 3600.0);
                        double dateJulianIGR = Math.Round(vh.date2jd(dateigr), 4);
                        double julianFinalIGR = 0;
                        int monthIGR = 0;
                        int yearIGR = 0;
                        vh.jd2date(dateJulianIGR, ref julianFinalIGR, ref monthIGR, ref yearIGR);
                        vh2.compute_helio(julianFinalIGR, monthIGR, yearIGR, alpha, delta, longitude, latitude, altitude,
                            ref vr, ref aux2, ref aux3, ref hauteur, ref masse, ref aux6, ref JJhelio, ref aux8);
                        vguide3[i] = JJhelio;
                        // vitesse is overwritten for each frame, so the shift applied below uses
                        // the velocity computed for the last frame.
                        vitesse = vr;
                    }
                    txtOut.Text = txtOut.Text + "----------------------------------------------------------------------------\r\n";
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Vitesse héliocentrique : " + vitesse.ToString("0.000") + "  km/s\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Radial velocity : " + vitesse.ToString("0.000") + "  km/s\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // TranslateSpectre2 takes an n×2 layout, so the profile is transposed into
                    // profile33 and transposed back after the shift.
                    double[,] profile33 = new double[noctetsl, 2];
                    for (int j = 0; j < noctetsl; j++)
                    {
                        profile33[j, 0] = profile_star[0, j];
                        profile33[j, 1] = profile_star[1, j];
                    }
                    Processing processClass11 = new Processing();
                    int[] pixels = new int[noctetsl];
                    processClass11.TranslateSpectre2(profile33, pixels, vitesse);

                    for (int j = 0; j < noctetsl; j++)
                    {
                        profile_star[0, j] = profile33[j, 0];
                        profile_star[1, j] = profile33[j, 1];
                    }
                    for (int i = 0; i < n_spec; i++)
                    {
                        for (int j = 0; j < noctetsl; j++)
                        {
                            profile33[j, 0] = profile_star3[i, 0, j];
                            profile33[j, 1] = profile_star3[i, 1, j];
                        }
                        processClass11.TranslateSpectre2(profile33, pixels, vitesse);
                        for (int j = 0; j < noctetsl; j++)
                        {
                            profile_star3[i, 0, j] = profile33[j, 0];
                            profile_star3[i, 1, j] = profile33[j, 1];
                        }
                    }
                    vguide = vitesse;
                    fits.bss_vhel = Math.Round(vguide, 3);
                }
                txtOut.Text = txtOut.Text + "----------------------------------------------------------------------------\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                // For camera models 1, 4 and 5, the mean intensity of each frame at 4200–4240 Å
                // and 6700–6740 Å is logged. A failed extraction ends the frame loop, yet the
                // means are still divided by n_spec.
                switch (camera_model)
                {
                    case 1:
                    case 4:
                    case 5:
                        {
                            double[] colorblue = new double[n_spec];
                            double[] colorred = new double[n_spec];
                            int nele = profile_star3.GetLength(2);
                            profil_calib = new double[2, nele];
                            double cblue = 0.0;
                            double cred = 0.0;
                            for (int i = 0; i < n_spec; i++)
                            {
                                for (int j = 0; j < nele; j++)
                                {
                                    profil_calib[0, j] = profile_star3[i, 0, j];
                                    profil_calib[1, j] = profile_star3[i, 1, j];
                                }
                                double cb = 0.0, cr = 0.0;
                                if (!processClass.get_spectre_intensite(profil_calib, 4200, 4240, ref cb)) break;
                                cblue = cblue + cb;
                                colorblue[i] = cb;
                                if (!processClass.get_spectre_intensite(profil_calib, 6700, 6740, ref cr)) break;
                                cred = cred + cr;
                                colorred[i] = cr;
                                int ni = i + 1;
                                if (Global.LANGUE == "FR")
                                {
                                    txtOut.Text = txtOut.Text + "Spectre " + ni.ToString() + "    Intensité ( b ) - ( v ) = ( "
                                    + cb.ToString("0.000") + " ) - ( " + cr.ToString("0.000") + " )\r\n";
                                }
                                else
                                {
                                    txtOut.Text = txtOut.Text + "Spectrum #" + ni.ToString() + "   ( b ) - ( v ) intensity = ( "
                                    + cb.ToString("0.000") + " ) - ( " + cr.ToString("0.000") + " )\r\n";
                                }
                            }
                            cblue = cblue / n_spec;
                            cred = cred / n_spec;
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Intensité ( b ) - ( v ) moyenne = ( " + cblue.ToString("0.000") + " ) - ( " +
                                    cred.ToString("0.000") + " )\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "( b ) - ( v ) mean intensity = ( " + cblue.ToString("0.000") + " ) - ( " +
                                    cred.ToString("0.000") + " )\r\n";
                            }
                            // hmedian takes the arrays by ref, so the colour arrays may be
                            // reordered. They are not used after this point.
                            cblue = processClass.hmedian(ref colorblue);
                            cred = processClass.hmedian(ref colorred);
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Intensité ( b ) - ( v ) médiane = ( " + cblue.ToString("0.000") + " ) - ( " +
                                    cred.ToString("0.000") + " )\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "( b ) - ( v ) median intensity = ( " + cblue.ToString("0.000") + " ) - ( " +
                                    cred.ToString("0.000") + " )\r\n";
                            }
                            txtOut.Text = txtOut.Text + "----------------------------------------------------------------------------\r\n";
                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                        }
                        break;
                }
                float[] bess_final = new float[noctetsl];
                // Each processed frame profile is saved as @proN.dat with its wavelength column.
                for (int i = 0; i < n_spec; i++)
                {
                    int ni = i + 1;
                    FileName = param.path + "@pro" + ni.ToString() + ".dat";
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Ecriture du profil DAT individuel traité : " + FileName + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Write individual DAT processed profile : " + FileName + "\r\n";
                    }
                    int ni2 = profile_star3.GetLength(2);
                    profil_calib = new double[2, ni2];
                    for (int j = 0; j < ni2; j++)
                    {
                        profil_calib[0, j] = profile_star3[i, 0, j];
                        profil_calib[1, j] = profile_star3[i, 1, j];
                    }
                    fileIO.SauveSpectre(FileName, profil_calib);
                }
                // ************************ Photometrie
                FileName = param.path + "@phot.dat";
                // @phot.dat gets one line per frame: the frame's mid Julian day from dateDebut2,
                // three spaces, and its normalization value.
                StreamWriter fichierFinal1 = new StreamWriter(FileName);
                for (int i = 0; i < n_spec; i++)
                {
                    for (int j = 0; j < noctetsl; j++)
                    {
                        bess_final[j] = (float)profile_star3[i, 1, j];
                    }
                    int ni = i + 1;
                    FileName = param.path + "@pro" + ni.ToString() + Global.FITS;
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Ecriture du profil FITS individuel traité : " + FileName + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Write individual FITS processed profile : " + FileName + "\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // The sequence values in fits are saved, replaced with the frame's start,
                    // exposure and Julian days for the write, then restored. The final summed file
                    // therefore keeps the sequence values.
                    string date3 = fits.date_obs;
                    double bb3 = fits.exptime;
                    double d32 = fits.jd_obs;
                    double d4 = fits.jd_mid;
                    double d5 = fits.jd_hel;
                    string s5 = fits.exptime2;
                    fits.date_obs = dateDebut[i];
                    fits.exptime = exptime_unit[i];
                    fits.exptime2 = exptime_unit[i].ToString() + " s";
                    DateTime dateigr = dateArray[i].AddHours(exptime_unit[i] / 2.0 / 3600.0);
                    fits.jd_obs = Math.Round(vh.date2jd(dateArray[i]), 4);
                    fits.jd_mid = Math.Round(vh.date2jd(dateigr), 4);
                    fits.jd_hel = Math.Round(vguide3[i], 4);

                    fileIO.writeFits_Bess(FileName, bess_final, fits);
                    fits.date_obs = date3;
                    fits.exptime = bb3;
                    fits.jd_obs = d32;
                    fits.jd_mid = d4;
                    fits.jd_hel = d5;
                    fits.exptime2 = s5;
                    string ch2 = dateDebut2[i].ToString() + "   " + normalize[i].ToString();
                    fichierFinal1.WriteLine(ch2);
                }
                fichierFinal1.Flush();
                fichierFinal1.Close();

                // ************************** RECENTRER

                if (flag_recentrer)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Recentrage des spectres individuels de la séquence... \r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Registration of individual spectra... \r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // Frame 1's FITS profile is loaded from path, not param.path, and saved as
                    // @@pro1. l_register_bis receives that name together with the @pro generic
                    // name, n_spec and a wavelength window. A non-zero return from this load stops
                    // the run.
                    string ch22 = path + "@pro1" + Global.FITS;
                    int n22 = 0;
                    if (fileIO.ChargeSpectreFits(ch22, ref n22) != 0) return (false);
                    ch22 = path + "@@pro1" + Global.FITS;
                    fileIO.SauveSpectreFits(ch22, n22);
                    if (register_lambda2 < register_lambda1)
                    {
                        double sign = register_lambda2;
                        register_lambda2 = register_lambda1;
                        register_lambda1 = sign;
                    }
                    Processing2 pro2 = new Processing2();
                    string ch = "@pro";

                    double lambda_min = profile_star[0, 0];
                    double lambda_max = profile_star[0, noctetsl - 1];
                    // When no valid window lies inside the spectrum, 12% of the span is dropped at
                    // each end. A spectrum from 4000 to 7000 Å gives a window of 4360 to 6640 Å.
                    if (register_lambda1 == 0 || register_lambda2 == 0 || register_lambda1 <= lambda_min || register_lambda2 >= lambda_max)
                    {
                        double marge = lambda_max - lambda_min;
                        double rejection = 0.12 * marge;
                        lambda_min = lambda_min + rejection;
                        lambda_max = lambda_max - rejection;
                    }
                    else
                    {
                        lambda_min = register_lambda1;
                        lambda_max = register_lambda2;
                    }
                    pro2.l_register_bis(path, ch, "@@pro1", ch, n_spec, lambda_min, lambda_max, response_name, txtOut);
                }
                // Every @proN.fits is read back and only its intensities replace the frame rows,
                // so the sum below uses whatever is on disk after registration. profile_star keeps
                // the wavelength axis of the last file read.
                for (int i = 0; i < n_spec; i++)
                {
                    int ni = i + 1;
                    FileName = param.path + "@pro" + ni.ToString() + Global.FITS;
                    if (!fileIO.ChargeSpectreFits(FileName, ref profile_star)) return (false);
                    for (int j = 0; j < noctetsl; j++)
                    {
                        profile_star3[i, 1, j] = profile_star[1, j];
                    }
                }

                double sumNormal = 0;
                for (int i = 0; i < n_spec; i++)
                {
                    // The weight total is used only when normalizing. Two normalized frames with
                    // weight 1 sum to about 2, and dividing by 2 brings the result back to about
                    // 1.
                    sumNormal = sumNormal + coeff_pond[i];
                }
                for (int i = 0; i < noctetsl; i++)
                {
                    profile_star[1, i] = 0;
                }
                // The final profile is the weighted sum of the calibrated frames on the summed
                // profile's wavelength axis, using the weights from the summation stage.
                for (int k = 0; k < n_spec; k++)
                {
                    for (int i = 0; i < noctetsl; i++)
                    {
                        profile_star[1, i] = profile_star[1, i] + profile_star3[k, 1, i] * coeff_pond[k];
                    }
                }
                if (param.lambda1 != 0 || param.lambda2 != 0)
                {
                    for (int i = 0; i < noctetsl; i++)
                    {
                        profile_star[1, i] = profile_star[1, i] / sumNormal;
                    }
                }
                // The final profile is normalized again over the same range, or to its maximum if
                // the range cannot be used.
                if (param.lambda1 != 0 || param.lambda2 != 0)
                {
                    double sum1 = 0;
                    if (!processClass.normalise_spectre(profile_star, param.lambda1, param.lambda2, ref sum1))
                    {
                        processClass.normalise_spectre_to_max(profile_star, ref sum1);
                    }
                }
                txtOut.Text = txtOut.Text + "----------------------------------------------------------------------------\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                for (int i = 0; i < noctetsl; i++)
                {
                    bess_final[i] = (float)profile_star[1, i];
                }
                // The final FITS uses the sequence header built above, under the name
                // _object_date_fraction.
                FileName = param.path + final_name + Global.FITS;
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ecriture du profil final : " + FileName + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Write final profile : " + FileName + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                fileIO.writeFits_Bess(FileName, bess_final, fits);
                nom_out = final_name;
                FileName = param.path + final_name + ".dat";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Ecriture du profil final : " + FileName + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Write final profile : " + FileName + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                fileIO.SauveSpectre(FileName, profile_star);
                // @plot.dat is written only when temporary files are kept. Otherwise
                // delete_tempo_file clears them from param.path.
                if (!del_tempo_file)
                {
                    FileName = param.path + "@plot.dat";
                    fileIO.SauveSpectre(FileName, profile_star);
                }
                if (del_tempo_file)
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Fichiers intermédiaires effacés\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Intermediate files removed\r\n";
                    }
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    fileIO.delete_tempo_file(param.path);
                }
                txtOut.Text = txtOut.Text + "----------------------------------------------------------------------------\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                string b2;
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Date début de prise de vue : " + DateRef.ToString("G") + "\r\n";
                    txtOut.Text = txtOut.Text + "Durée : " + lasted1.ToString("0.0") + " secondes\r\n";
                    // The mid date is written as fractional day/month/year. The leading zero
                    // depends on DateRef's month, so 14.562 in month 3 gives "14.562/03/" followed
                    // by the year.
                    if (DateRef.Month < 10)
                    {
                        b2 = julianFinal1.ToString(".000") + "/0" + month1.ToString() + "/" + year1.ToString();
                    }
                    else
                    {
                        b2 = julianFinal1.ToString(".000") + "/" + month1.ToString() + "/" + year1.ToString();
                    }
                    txtOut.Text = txtOut.Text + "Date de milieu de prise de vue : " + b2 + "\r\n";
                    txtOut.Text = txtOut.Text + "Jour Julien du milieu de prise de vue : " + date_julian.ToString("0.0000") + "\r\n";
                    txtOut.Text = txtOut.Text + "Pouvoir de résolution : " + resolving_power.ToString("0.0") + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Acquisition starting date : " + DateRef.ToString("G") + "\r\n";
                    txtOut.Text = txtOut.Text + "Duration : " + lasted1.ToString("0.0") + " secondes\r\n";
                    if (DateRef.Month < 10)
                    {
                        b2 = julianFinal1.ToString(".000") + "/0" + month1.ToString() + "/" + year1.ToString();
                    }
                    else
                    {
                        b2 = julianFinal1.ToString(".000") + "/" + month1.ToString() + "/" + year1.ToString();
                    }
                    txtOut.Text = txtOut.Text + "Mid-exposure date : " + b2 + "\r\n";
                    txtOut.Text = txtOut.Text + "Mid-exposure Julian day : " + date_julian.ToString(".0000") + "\r\n";
                    txtOut.Text = txtOut.Text + "Resolution power : " + resolving_power.ToString("0.0") + "\r\n";
                }
                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // *********XML file
                FileName = param.path + final_name + ".xml";
                // The XML file records every processing choice under one General element, so a run
                // can be read back and repeated.
                XmlTextWriter xmlFic = new XmlTextWriter(FileName, System.Text.Encoding.UTF8);
                xmlFic.WriteStartDocument(true);
                xmlFic.Formatting = Formatting.Indented;
                xmlFic.Indentation = 2;

                xmlFic.WriteComment(Global.VERSION);

                xmlFic.WriteStartElement("General");
                xmlFic.WriteElementString("ObjectName", nom_objet);
                xmlFic.WriteElementString("ProcessingDate", DateTime.Now.ToString("dd/MM/yyyy  HH:mm:ss"));
                xmlFic.WriteElementString("Path", path);
                xmlFic.WriteElementString("GenericName", Path.GetFileName(spectre_name));
                xmlFic.WriteElementString("Number", n_spec.ToString());

                if (offset_name.Length == 0) xmlFic.WriteElementString("Offset", "NA");
                else xmlFic.WriteElementString("Offset", Path.GetFileName(offset_name));

                if (dark_name.Length == 0) xmlFic.WriteElementString("Dark", "NA");
                else xmlFic.WriteElementString("Dark", Path.GetFileName(dark_name));

                if (flat_name.Length == 0) xmlFic.WriteElementString("Flat", "NA");
                else xmlFic.WriteElementString("Flat", Path.GetFileName(flat_name));

                // Lamp mode with a reference wavelength is recorded as Standard with the lamp
                // file. Lamp mode without one, or an empty lamp name, is recorded as Standard with
                // NA, and anything else as Lateral.
                if (flag_calib_mode && lambda_first_line != 0)
                {
                    xmlFic.WriteElementString("Calibration", "Standard");
                    xmlFic.WriteElementString("ReferenceFile", Path.GetFileName(calib_name));
                }
                else
                {
                    if ((flag_calib_mode && lambda_first_line == 0) || calib_name.Length == 0)
                    {
                        xmlFic.WriteElementString("Calibration", "Standard");
                        xmlFic.WriteElementString("ReferenceFile", "NA");
                    }
                    else
                    {
                        xmlFic.WriteElementString("Calibration", "Lateral");
                        xmlFic.WriteElementString("ReferenceFile", "NA");
                    }
                }

                xmlFic.WriteElementString("YPos", param.pos_y.ToString());
                xmlFic.WriteElementString("PixelSize", pixel_size.ToString());
                if (flag_y == 0) xmlFic.WriteElementString("VerticalRegistration", "Yes");
                else xmlFic.WriteElementString("VerticalRegistration", "No");
                if (!flag_NoSky) xmlFic.WriteElementString("RemoveSky", "Yes");
                else xmlFic.WriteElementString("RemoveSky", "No");
                if (flag_recentrer)
                {
                    xmlFic.WriteElementString("WavelengthRegistration", "Yes");
                }
                else xmlFic.WriteElementString("WavelengthRegistration", "No");
                xmlFic.WriteElementString("SlantAngle", param.slant.ToString());
                xmlFic.WriteElementString("TiltAngle", param.tilt.ToString());
                if (!flag_cosmique) xmlFic.WriteElementString("CosmicRemoved", "No");
                else xmlFic.WriteElementString("CosmicRemoved", "Yes");
                if (cosme_name.Length == 0) xmlFic.WriteElementString("CosmeticFile", "NA");
                else xmlFic.WriteElementString("CosmeticFile", Path.GetFileName(cosme_name));
                if (response_name.Length == 0) xmlFic.WriteElementString("ResponseFile", "NA");
                else xmlFic.WriteElementString("ResponseFile", response_name);
                if (flag_atmo)
                {
                    xmlFic.WriteElementString("AutoAtmosphericTransmission", "Yes");
                    xmlFic.WriteElementString("AOD", AOD.ToString("0.00"));
                }
                else
                {
                    xmlFic.WriteElementString("AutoAtmosphericTransmission", "No");
                    xmlFic.WriteElementString("AOD", AOD.ToString("0.00"));
                }
                if (atmo_name.Length == 0) xmlFic.WriteElementString("AtmoTrans", "NA");
                else xmlFic.WriteElementString("AtmoTrans", atmo_name);
                xmlFic.WriteElementString("SpectralShift", shift.ToString());
                if (flag_RV)
                {
                    xmlFic.WriteElementString("RadialVelocityCorrection", "Yes");
                }
                else
                    xmlFic.WriteElementString("RadialVelocityCorrection", "No");
                // The calibration mode is stored as the numeric flag_reseau value that selected
                // the fit above.
                xmlFic.WriteElementString("CalibrationMode", flag_reseau.ToString());
                xmlFic.WriteElementString("WavelengthReference", lambda_first_line.ToString());
                xmlFic.WriteElementString("XPosReference", pos_first_line.ToString());
                if (Path.GetFileNameWithoutExtension(line_list).Length == 0) xmlFic.WriteElementString("LineCalibrationFile", "NA");
                else xmlFic.WriteElementString("LineCalibrationFile", Path.GetFileNameWithoutExtension(line_list));
                xmlFic.WriteElementString("Instrument", instrument);
                xmlFic.WriteElementString("Resolution", resolution_power);
                xmlFic.WriteElementString("Site", site);
                xmlFic.WriteElementString("Observer", observateur);
                xmlFic.WriteElementString("DeltaHour", delta_heure.ToString());
                xmlFic.WriteElementString("SkyY1", BinY1.ToString());
                xmlFic.WriteElementString("SkyY2", BinY2.ToString());
                xmlFic.WriteElementString("SkyY3", BinY3.ToString());
                xmlFic.WriteElementString("SkyY4", BinY4.ToString());
                xmlFic.WriteElementString("Binning", BinHauteur.ToString());
                if (FlagOpt)
                {
                    xmlFic.WriteElementString("OptimizedBinning", "Yes");
                }
                else
                {
                    xmlFic.WriteElementString("OptimizedBinning", "No");
                }
                xmlFic.WriteElementString("RejectionCoef", coefficient_rejection.ToString());
                xmlFic.WriteElementString("NormLambda1", param.lambda1.ToString());
                xmlFic.WriteElementString("NormLambda2", param.lambda2.ToString());
                if (!flag_somme) xmlFic.WriteElementString("SumMethod", "Standard");
                else xmlFic.WriteElementString("SumMethod", "Weight");
                if (flag_interpol) xmlFic.WriteElementString("InterpollationMode", "Spline");
                else xmlFic.WriteElementString("InterpollationMode", "Bilinear");
                // The coefficients are the local a0–a4 left by the fit. For modes 2 and 5 the
                // caller's A0–A4 remain unchanged.
                xmlFic.WriteElementString("A4", a4.ToString());
                xmlFic.WriteElementString("A3", a3.ToString());
                xmlFic.WriteElementString("A2", a2.ToString());
                xmlFic.WriteElementString("A1", a1.ToString());
                xmlFic.WriteElementString("A0", a0.ToString());
                // Extension
                if (object_suffix.Length == 0) xmlFic.WriteElementString("ObjectSuffix", "NA");
                else xmlFic.WriteElementString("ObjectSuffix", object_suffix);
                if (calib_suffix.Length == 0) xmlFic.WriteElementString("CalibSuffix", "NA");
                else xmlFic.WriteElementString("CalibSuffix", calib_suffix);
                if (calib_prefix.Length == 0) xmlFic.WriteElementString("CalibPrefix", "NA");
                else xmlFic.WriteElementString("CalibPrefix", calib_prefix);
                xmlFic.WriteElementString("SmileRadius", param.radius.ToString());
                if (flag_atmo2) xmlFic.WriteElementString("AutoAtmosphericAirMass", "Yes");
                else xmlFic.WriteElementString("AutoAtmosphericAirMass", "No");
                xmlFic.WriteElementString("SpectralCalibrationError", dlambda_rms.ToString("0.00000"));
                xmlFic.WriteElementString("AcquisitionDate", DateRef.ToString("G"));
                xmlFic.WriteElementString("Exposure", lasted1.ToString("0.0"));
                xmlFic.WriteElementString("MidExpoure", b2);
                xmlFic.WriteElementString("MidJD", date_julian.ToString(".0000"));
                xmlFic.WriteElementString("SpectralResolutionPower", resolving_power.ToString("0.0"));
                xmlFic.WriteEndElement();
                xmlFic.WriteEndDocument();
                xmlFic.Flush();
                xmlFic.Close();

                //*********** LOG file
                FileName = param.path + final_name + ".log";
                // The log repeats the settings in French, including the first frame's dark factor,
                // the output binning, the limits after any swap and the heliocentric Julian day
                // when one was computed.
                StreamWriter writer;
                writer = new StreamWriter(FileName);
                string ch1 = "-----------------";
                writer.WriteLine(ch1);
                ch1 = "Version : " + Global.VERSION;
                writer.WriteLine(ch1);
                ch1 = "Date du traitement : " + DateTime.Now.ToString("dd/MM/yyyy  HH:mm:ss");
                writer.WriteLine(ch1);
                ch1 = "-----------------";
                writer.WriteLine(ch1);
                ch1 = "Nom de l'objet traité : " + nom_objet;
                writer.WriteLine(ch1);
                ch1 = "Nom complet du fichier de l'objet traité : " + final_name + Global.FITS;
                writer.WriteLine(ch1);
                ch1 = "Chemin de sauvegarde : " + path;
                writer.WriteLine(ch1);
                ch1 = "-----------------";
                writer.WriteLine(ch1);
                ch1 = "Nom générique des spectres 2D bruts : " + spectre_name;
                writer.WriteLine(ch1);
                ch1 = "Nombre de spectres bruts : " + n_spec.ToString();
                writer.WriteLine(ch1);
                ch1 = "Offset : " + offset_name;
                writer.WriteLine(ch1);
                ch1 = "Dark : " + dark_name;
                writer.WriteLine(ch1);
                ch1 = "Coefficient du dark : " + coef.ToString("0.0000");
                writer.WriteLine(ch1);
                ch1 = "Flat : " + flat_name;
                writer.WriteLine(ch1);
                if (flag_calib_mode)
                {
                    ch1 = "Etalonnage : mode standard";
                    writer.WriteLine(ch1);
                    ch1 = "Spectre lampe étalon : " + calib_name;
                    writer.WriteLine(ch1);
                }
                else
                {
                    ch1 = "Etalonnage : mode latéral";
                    writer.WriteLine(ch1);
                }
                ch1 = "Position Y de référence : " + param.pos_y.ToString();
                writer.WriteLine(ch1);
                ch1 = "Taille pixel : " + pixel_size.ToString();
                writer.WriteLine(ch1);
                if (flag_y == 0)
                {
                    ch1 = "Registration verticale : oui";
                }
                else
                {
                    ch1 = "Registration verticale : non";
                }
                writer.WriteLine(ch1);
                if (!flag_NoSky)
                {
                    ch1 = "Soustraction du fond de ciel : oui";
                }
                else
                {
                    ch1 = "Soustraction du fond de ciel : non";
                }
                writer.WriteLine(ch1);
                if (flag_recentrer)
                {
                    ch1 = "Recentrage des spectres en longueur d'onde : oui";
                }
                else
                {
                    ch1 = "Recentrage des spectres en longueur d'onde : non";
                }
                writer.WriteLine(ch1);
                ch1 = "Angle de slant : " + param.slant.ToString();
                writer.WriteLine(ch1);
                ch1 = "Angle de tilt : " + param.tilt.ToString();
                writer.WriteLine(ch1);
                if (!flag_cosmique)
                {
                    ch1 = "Retrait des rayons cosmiques : non";
                }
                else
                {
                    ch1 = "Retrait des rayons cosmiques : oui";
                }
                writer.WriteLine(ch1);
                ch1 = "Limite X1 : " + limite_x1.ToString();
                writer.WriteLine(ch1);
                ch1 = "Limite X2 : " + limite_x2.ToString();
                writer.WriteLine(ch1);
                ch1 = "Fichier cosmétique : " + cosme_name;
                writer.WriteLine(ch1);
                ch1 = "Filtre gaussien : " + filtre.ToString();
                writer.WriteLine(ch1);
                ch1 = "Fichier de réponse spectrale : " + response_name;
                writer.WriteLine(ch1);
                if (flag_atmo)
                {
                    ch1 = "Calcul automatique de la transmission atmosphérique (H = " + gradap.ToString("0.00") + "°)";
                    writer.WriteLine(ch1);
                    ch1 = "Aerosol Optical Depth : " + AOD.ToString("0.000");
                    writer.WriteLine(ch1);
                }
                ch1 = "Fichier de transmission atmosphérique : " + atmo_name;
                writer.WriteLine(ch1);
                ch1 = "Décalage spectral : " + shift.ToString();
                writer.WriteLine(ch1);
                ch1 = "Correction vitesse radiale : " + vguide.ToString();
                writer.WriteLine(ch1);
                ch1 = "Facteur de binning en sortie : " + binning.ToString();
                writer.WriteLine(ch1);
                ch1 = "Indicatif du mode d'étalonnage : " + flag_reseau.ToString();
                writer.WriteLine(ch1);
                ch1 = "Longueur d'onde de référence : " + lambda_first_line.ToString();
                writer.WriteLine(ch1);
                ch1 = "Position X de référence : " + pos_first_line.ToString();
                writer.WriteLine(ch1);
                if (flag_reseau == 12)
                {
                    ch1 = "Fichier de longueurs d'onde : " + line_list;
                    writer.WriteLine(ch1);
                }
                ch1 = "Instrument : " + instrument;
                writer.WriteLine(ch1);
                ch1 = "Résolution : " + resolution_power;
                writer.WriteLine(ch1);
                ch1 = "Site : " + site;
                writer.WriteLine(ch1);
                ch1 = "Observateur : " + observateur;
                writer.WriteLine(ch1);
                ch1 = "Delta heure : " + delta_heure.ToString();
                writer.WriteLine(ch1);
                ch1 = "Ciel Y1 : " + BinY1.ToString();
                writer.WriteLine(ch1);
                ch1 = "Ciel Y2 : " + BinY2.ToString();
                writer.WriteLine(ch1);
                ch1 = "Ciel Y3 : " + BinY3.ToString();
                writer.WriteLine(ch1);
                ch1 = "Ciel Y4 : " + BinY4.ToString();
                writer.WriteLine(ch1);
                ch1 = "Largeur de la zone de binning : " + BinHauteur.ToString();
                writer.WriteLine(ch1);
                if (FlagOpt)
                {
                    ch1 = "Binning optimisé : oui";
                }
                else
                {
                    ch1 = "Binning optimisé : non";
                }
                writer.WriteLine(ch1);
                if (FlagOpt)
                {
                    ch1 = "Coefficient de rejection des cosmiques pour le binning : " + coefficient_rejection.ToString();
                    writer.WriteLine(ch1);
                }
                ch1 = "Zone de normalisation [Lambda 1 - Lambda 2] : [ " + param.lambda1.ToString() + "  -  " + param.lambda2.ToString() + " ]";
                writer.WriteLine(ch1);
                if (!flag_somme)
                {
                    ch1 = "Sommation standard des profils individuels";
                }
                else
                {
                    ch1 = "Sommation pondérée des profils individuels";
                }
                writer.WriteLine(ch1);
                if (flag_interpol)
                {
                    ch1 = "Interpollation : spline";
                }
                else
                {
                    ch1 = "Interpollation : bilinéaire";
                }
                writer.WriteLine(ch1);
                ch1 = "A4 : " + a4.ToString();
                writer.WriteLine(ch1);
                ch1 = "A3 : " + a3.ToString();
                writer.WriteLine(ch1);
                ch1 = "A2 : " + a2.ToString();
                writer.WriteLine(ch1);
                ch1 = "A1 : " + a1.ToString();
                writer.WriteLine(ch1);
                ch1 = "A0 : " + a0.ToString();
                writer.WriteLine(ch1);
                ch1 = "-----------------";
                writer.WriteLine(ch1);
                ch1 = "Date de prive de vue : " + DateRef.ToString("G");
                writer.WriteLine(ch1);
                ch1 = "Durée de prise de vue : " + lasted1.ToString("0.0");
                writer.WriteLine(ch1);
                ch1 = "Durée de prise de vue décomposée : " + temps2;
                writer.WriteLine(ch1);
                ch1 = "Date de milieu de prise de vue : " + b2;
                writer.WriteLine(ch1);
                ch1 = "Jour Julien géocentrique du milieu de prise de vue : " + date_julian.ToString(".0000");
                writer.WriteLine(ch1);
                // fits.jd_hel stays 0 unless the velocity correction ran, so the heliocentric line
                // appears only in that case.
                if (fits.jd_hel != 0)
                {
                    ch1 = "Jour Julien héliocentrique du milieu de prise de vue : " + fits.jd_hel.ToString(".0000");
                    writer.WriteLine(ch1);
                }
                ch1 = "Pouvoir de résolution : " + resolving_power.ToString("0.0");
                writer.WriteLine(ch1);
                ch1 = "RMS de l'étalonnage spectral : " + dlambda_rms.ToString("0.00000");
                writer.WriteLine(ch1);
                writer.Close();
                writer.Dispose();
                return (true);
            }
            catch (Exception erreur)
            {
                // The message shows the full exception text, and the method reports failure
                // without removing files already written.
                MessageBox.Show("Erreur : " + erreur);
                return (false);
            }
        }

        // the band of wide_y lines around pos_y that flag_crop keeps of each frame
        static bool CropBand(Processing processClass, ref IMAGE buffer, STANDARD_PARAM param)
        {
            // The band starts wide_y/2 rows below pos_y and is wide_y rows tall across the full
            // width. pos_y 100 and wide_y 51 give rows 75 to 125, the same cut applied to the
            // frames when they were loaded.
            int y1 = param.pos_y - param.wide_y / 2;
            return processClass.Crop(ref buffer, 1, y1, buffer.imax, y1 + param.wide_y - 1);
        }
    }
}
