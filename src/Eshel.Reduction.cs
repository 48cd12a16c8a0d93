/*
 * Reduces one observing sequence from raw 2D frames to a merged, wavelength-calibrated spectrum
 * saved as FITS. The method checks the setup values and required files, preprocesses each frame,
 * and can sum the frames. It then reads the FITS headers to get the start time, duration and
 * Julian days, and can fetch coordinates for atmospheric transmission and heliocentric velocity.
 * After writing XML and text logs, it locates and tracks the orders, extracts flat and ThAr
 * spectra, builds the blaze and calibrates. The object spectra are then extracted, combined,
 * corrected, cropped, merged and saved. Stages hand data to each other through files in path, the
 * def order table and eshel.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;


namespace dalsavan
{
    partial class Eshel
    {
        /// <summary>
        /// Scratch 2D FITS header used only for the control images. Clear_Header_2D resets it
        /// before each save_check call. Because it is an instance field and not a local, it keeps
        /// whatever it last held between runs on the same Eshel object.
        /// </summary>
        private FITS_2D header_tmp;
        /// <summary>
        /// Drives the whole reduction on the UI thread, reporting progress in txtOut and errors in
        /// message boxes. A false result means the run stopped before writing the final spectrum.
        /// The test modes can return true after saving only control images. header is passed by ref
        /// to every image step that reads or writes FITS data. gen_out2 receives the base name of
        /// the merged output profile. del_tempo_file deletes intermediate files at the end, and its
        /// negation decides whether per-image spectra are also produced. The RA and DEC strings are
        /// fallback coordinates, offered when the Simbad lookup fails.
        /// </summary>
        public bool Process_eShel(string path, DisplaySetupeShel frm_setup_eshel, ESHEL_PARAM param, ref FITS_2D header, ref string gen_out2, bool del_tempo_file, bool flag_interpol, string RA_H, string RA_M, string RA_S, string DEC_D, string DEC_M, string DEC_S, TextBox txtOut)
        {
            bool flag_separe, flag_sum_before, flag_bin_opt;
            int mode_filtre_median, sous_mode_filtre_median, taille_filtre_median;
            double temp_tung;
            Processing processing;
            FileIO IO;
            string sous_rep;
            string nom, nom2;
            int i, j;
            ESHEL eshel = new ESHEL();

            try
            {
                // Keeping intermediate files means each input frame is carried through blaze
                // removal, interpolation, response, atmosphere, normalisation and cropping under
                // the ##i names, and is saved as its own @pro FITS files. Deleting them leaves
                // only the combined objet spectrum.
                flag_separe = !del_tempo_file;
                flag_sum_before = param.sum_before;
                // The value 2 is the one tested before the median filter is applied to the summed
                // image further down. sous_mode_filtre_median is passed unchanged to every
                // extraction call.
                mode_filtre_median = 2;
                sous_mode_filtre_median = 3;
                flag_bin_opt = param.bin_opt;
                // The kernel size follows the line search box. A BOXSEARCH of 39 gives a 3-wide
                // median kernel, and 40 or more gives 5.
                if (frm_setup_eshel.BOXSEARCH < 40)
                    taille_filtre_median = 3;
                else
                    taille_filtre_median = 5;
                temp_tung = param.temperature;

                processing = new Processing();
                IO = new FileIO();
                // Offset, dark, PRNU, cosmetic, response, order-definition and line-catalogue
                // files are looked up in this subfolder. Raw frames, tungsten, LED, ThAr and
                // atmosphere spectra are looked up directly in path.
                sous_rep = "calib\\";

                eshel.sh = Global.PIXEL_SATURE;                           // High value to saturation value (typical 32767 for a 16 bits encoding image)
                eshel.sb = 0;                               // Low value to minimum image value (typical = 0)
                eshel.spline_degre = 2;                     // degré du spline pour la compensation du blaze
                eshel.calib_degre = 3;                      // degré du polynome pour la calibration en longueur d'onde
                eshel.coef_sigma = 5.0;
                eshel.iter_sigma = 2;
                eshel.delta_pos_x = 0.0;                    // deplacement en X de la position de l'ordre central
                eshel.crop_y = 0;
                eshel.bordure = 7;
                eshel.bin_opt = flag_bin_opt;
                eshel.median_filter = param.median_filter;
                eshel.median_filter_kernel_size = taille_filtre_median;
                eshel.sum_before = param.sum_before;
                eshel.compute_order_mergin = param.compute_order_merging;
                eshel.smooth_blaze = param.smooth_blaze;
                eshel.min_order = frm_setup_eshel.ORDRE_START;           // ordre minimum (eShel)
                eshel.max_order = frm_setup_eshel.ORDRE_END;             // ordre maximum (eShel)

                // wide_y takes the BINNING setting. Both logs write it out as the binning width.
                eshel.wide_y = frm_setup_eshel.BINNING;                     
                eshel.box_search = frm_setup_eshel.BOXSEARCH;               // boite de recherche de la raie de calibration
                eshel.nb_iter = frm_setup_eshel.NBITERCALIB;                // nombre d'itération du calcul de la calibration des longueurs d'onde
                eshel.ordre_ref = frm_setup_eshel.ORDREREF;                 // ordre de l'ordre de référence
                eshel.lambda1 = frm_setup_eshel.LAMBDA1;
                eshel.lambda2 = frm_setup_eshel.LAMBDA2;
                eshel.lambda3 = frm_setup_eshel.LAMBDA3;
                eshel.ordre1 = frm_setup_eshel.ORDRE1;
                eshel.ordre2 = frm_setup_eshel.ORDRE2;
                eshel.ordre3 = frm_setup_eshel.ORDRE3;
                eshel.cosmic_ray = frm_setup_eshel.COSMIC_RAY;
                eshel.resolution = frm_setup_eshel.RESOLUTION;              // résolution du spectrographe
                eshel.opt_coef = frm_setup_eshel.OPT_COEF;                  // seuil de suppression des pixels lors de l'extraction optimale
                eshel.gain = frm_setup_eshel.GAIN;
                eshel.RON = frm_setup_eshel.RON;
                eshel.test3 = frm_setup_eshel.DRAW_ZONE;    
                eshel.ordre_ref_y = frm_setup_eshel.REFY;

                // Each geometry and calibration value below is rejected only if it is negative, so
                // zero passes. The first negative value shows a message in the UI language and
                // ends the run before any file is checked, deleted or written.
                if (eshel.ordre_ref_y < 0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Coordonnée Y de l'ordre de référence non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Y coordinate of reference order is not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                eshel.lambda_ref = frm_setup_eshel.REFWAVE;        // longueur d'onde de la raie de référence choisie dans l'ordre de référence
                if (eshel.lambda_ref < 0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Longueur d'onde de référence non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Reference wavalength is not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                eshel.lambda_ref = frm_setup_eshel.REFWAVE;
                if (eshel.lambda_ref < 0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Longueur d'onde de la raie de référence non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Line reference wavelength is not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                eshel.thar_ref_x = frm_setup_eshel.REFWAVEX;     // position en X de la raie de référence dans l'ordre de référence
                if (eshel.thar_ref_x < 0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Position X de la raie de référence non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("X position of reference line is not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                eshel.seuil_ordre = frm_setup_eshel.SEUIL;      // seuil de détection des ordres
                if (eshel.seuil_ordre < 0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Seuil de recherche non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Detection threshold is not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                eshel.alpha = frm_setup_eshel.ALPHA;            // angle alpha du réseau (spectro eShel)
                if (eshel.alpha < 0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Angle alpha non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Angle alpha is not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                eshel.gamma = frm_setup_eshel.GAMMA;             // angle gamma du réseau (spectro eShel)
                if (eshel.gamma < 0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Angle gamma non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Angle gamma is not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                eshel.m = frm_setup_eshel.NBTRAITS;               // nombre de traits au mm
                if (eshel.m < 0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Nombre de traits par millimètre non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Grooves per millimeter value is not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                eshel.imax = frm_setup_eshel.TAILLEX;                // Size of image X
                if (eshel.imax < 0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Taille X de l'image non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("X image size is not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                eshel.jmax = frm_setup_eshel.TAILLEY;                // Size of image Y
                if (eshel.jmax < 0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Taille Y de l'image non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Y image size is not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // The setting is divided by 1000 so that it shares the millimetre unit of the
                // focal length. For example, 9 becomes 0.009. Both logs multiply it back by 1000
                // for display.
                eshel.pixel = frm_setup_eshel.PIXEL / 1000.0;                // Taille pixels (mm)
                if (eshel.pixel < 0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Taille du pixel non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Pixel size is not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                eshel.focale = frm_setup_eshel.FOCALE;               // focale de la caméra en mm
                if (eshel.focale < 0)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Distance focale non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Focal length is not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                //--------------------------------------------
                //--------------------------------------------
                //--------------------------------------------
				ORDRE[] def;
                int[] out_image;
                int nb_ordre_ok, nb_img_input;
                // FITS
                IMAGE fit;
                DateTime[] d;
                double[] exposure;
                double exp;
                DateTime date_debut, date_fin;
                string tmp, exposure2, duree, date_obs;
                TimeSpan start;
                double hour;
                double minute;
                double second;
                double delta_s, helio_jd;
                string year, month, day;
                double hh, mm, ss, frac_day, helio_jd_mid_day, helio_jd_coef;
                string nom_obj, resolution;
                double decimal_day = 0.0;
                double new_jd = 0.0;
                int new_month = 0, new_year = 0;
                double RV;
                double altitude_target = 0.0;

                // vérification des entrées**************************
                for (int num = 1; num <= param.nb; num++)
                {
                    // Raw frames are numbered from 1 with no separator. For example, generic name
                    // obj with nb = 3 requires obj1, obj2 and obj3 plus the FITS extension in
                    // path. Every frame must exist before any processing starts. If nb is 0 or
                    // less, the loop is skipped.
                    tmp = path + param.nom_generique.Trim() + num + Global.FITS;
                    if (!File.Exists(tmp))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier image d'entrée " + tmp + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("Image input file " + tmp + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                // Offset, dark and PRNU masters are optional. A blank name skips the check, and a
                // given name must exist in the calib subfolder.
                if (param.nom_offset.Trim().Length != 0)
                {
                    tmp = path + sous_rep + param.nom_offset + Global.FITS;
                    if (!File.Exists(tmp))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier offset " + tmp + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("The offset file " + tmp + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        return false;
                    }
                }
                if (param.nom_dark.Trim().Length != 0)
                {
                    tmp = path + sous_rep + param.nom_dark + Global.FITS;
                    if (!File.Exists(tmp))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier dark " + tmp + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("The dark file " + tmp + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                if (param.nom_flat.Trim().Length != 0)
                {
                    tmp = path + sous_rep + param.nom_flat + Global.FITS;
                    if (!File.Exists(tmp))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier PRNU " + tmp + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("The PRNU file " + tmp + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                // The tungsten frame is required. It supplies the flat spectra from which the
                // blaze is computed.
                tmp = path + param.nom_tung + Global.FITS;
                if (!File.Exists(tmp))
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Le fichier tungstène " + tmp + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("The tungsten file " + tmp + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // The LED frame is optional. When it is left empty, the tungsten name is copied
                // into nom_led, so the order search and tracking run on the tungsten frame. The
                // test here is against the empty string without trimming.
                if (param.nom_led != "")
                {
                    tmp = path + param.nom_led + Global.FITS;
                    if (!File.Exists(tmp))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier LED " + tmp + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("The LED file " + tmp + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                else
                {
                    param.nom_led = param.nom_tung;
                }
                // The ThAr frame is required. It is extracted as the calib spectra that drive the
                // wavelength solution.
                tmp = path + param.nom_thar + Global.FITS;
                if (!File.Exists(tmp))
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Le fichier Thorium-Argon " + tmp + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("The Thorium-Argon file " + tmp + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // Fichier de définition des ordres
                tmp = path + sous_rep + "def_order.lst";
                // The order definition list is required on every run. Its contents are read by
                // load_def_ordre after the order positions are found.
                if (!File.Exists(tmp))
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Le fichier de définition d'ordre " + tmp + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("The order definition file " + tmp + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // Catalogue raie ThorAr
                tmp = path + sous_rep + "lines.lst";
                // The ThAr line catalogue is required on every run, in the calib subfolder next to
                // the order definition list.
                if (!File.Exists(tmp))
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Le fichier catalogue des raies du ThAr " + tmp + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("The catalog file of ThAr wavelength lines " + tmp + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // Fichier de réponse instrumentale
                if (param.reponse.Trim().Length != 0 && !param.test2 && !param.test)
                {
                    // The response files are checked only when a response name is given and
                    // neither test mode is set, because both test modes return before the response
                    // is applied. Global mode needs a single name.dat. Per-order mode needs
                    // name_N.dat for every order from min_order to max_order, so orders 30 to 32
                    // with name resp need resp_30.dat, resp_31.dat and resp_32.dat.
                    if (!param.per_order)
                    {
                        tmp = path + sous_rep + param.reponse.Trim() + ".dat";
                        if (!File.Exists(tmp))
                        {
                            if (Global.LANGUE == "FR")
                                MessageBox.Show("Le fichier de réponse instrumentale " + tmp + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            else
                                MessageBox.Show("The instrumental response file " + tmp + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                    }
                    else
                    {
                        for (int rr = eshel.min_order; rr <= eshel.max_order; rr++)
                        {
                            tmp = path + sous_rep + param.reponse.Trim() + "_" + rr + ".dat";
                            if (!File.Exists(tmp))
                            {
                                if (Global.LANGUE == "FR")
                                    MessageBox.Show("Le fichier de réponse instrumentale " + tmp + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                else
                                    MessageBox.Show("The instrumental response file " + tmp + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                        }
                    }
                }
                // Correction cosmétique
                if (param.nom_cosmetique.Trim().Length != 0)
                {
                    // A cosmetic correction list, when named, must exist as a .lst file in the
                    // calib subfolder. The preprocessing routines receive the name.
                    tmp = path + sous_rep + param.nom_cosmetique.Trim() + ".lst";
                    if (!File.Exists(tmp))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier de correction cosmétique " + tmp + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("The cosmetic file correction file " + tmp + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                // Transmission atmosphérique
                if (param.nom_atmosphere.Trim().Length != 0 && !param.atmo_auto)
                {
                    // A user atmospheric transmission spectrum is checked only in manual mode. In
                    // automatic mode the spectrum is generated later under the atmo_ name.
                    tmp = path + param.nom_atmosphere.Trim() + Global.FITS;
                    if (!File.Exists(tmp))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le spectre de transmission atmosphérique " + tmp + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("The atmospheric transmission file " + tmp + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                //
                def = new ORDRE[190];
                // def is indexed directly by order number, so min_order, max_order and ordre_ref +
                // 1 must all stay below 190. Each entry gets a 6-term array for the order trace,
                // calib_degre + 1 = 4 coefficients for the wavelength polynomial, and room for 500
                // line positions.
                for (i = 0; i < 190; i++)
                {
                    def[i].poly_order = new double[6];
                    def[i].a = new double[eshel.calib_degre + 1];
                    def[i].position_lines = new double[500];
                }
                // The buffer has one int per detector pixel. An imax of 2048 and a jmax of 1024
                // give 2,097,152 entries. It goes to the order search, tracking, calibration and
                // check_rot calls, and save_check writes it out as a control image.
                out_image = new int[(eshel.imax * eshel.jmax)];

                //--------------------
                IO.DeleteData("objet", path);
                //--------------------

                txtOut.Text = "";

                //********************
                // Pré-traitement
                //********************
                nb_img_input = param.nb;

                // Progress lines are written in French or English depending on Global.LANGUE.
                // Later stages append their own lines to the same text box.
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Prétraitement..." + Environment.NewLine;
                else
                    txtOut.Text += "Preprocessing..." + Environment.NewLine;

                // Moving the caret to the end keeps the newest line visible. Application.DoEvents
                // lets the form repaint and process pending events while this long method holds
                // the UI thread. Form1.StopPgm can only change between the polls because of that.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Each raw frame i is preprocessed into a working image called #i. The later
                // summing, median and extraction steps read these #i images. The stop flag is
                // polled before each frame, so a stop request takes effect at the next frame
                // boundary.
                for (i = 1; i <= nb_img_input; i++)
                {
                    Application.DoEvents();
                    if (Form1.StopPgm == true)
                    {
                        if (Global.LANGUE == "FR")
                            txtOut.Text += "Arrêt utilisateur." + Environment.NewLine;
                        else
                            txtOut.Text += "User stop." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        return false;
                    }

                    nom = param.nom_generique + i;
                    nom2 = "#" + i;
                    nom2 = nom2.ToLower();
                    // Without an offset master, PreProcessingNo runs with its cosmic-ray flag set
                    // to false. With an offset master, PreProcessingSingle runs, and
                    // param.cosmique decides whether true or false is passed in that position.
                    if (param.nom_offset.Trim().Length == 0)
                    {
                        // Correction sans offset  
                        if (!PreProcessingNo(path, sous_rep, nom, param.nom_offset, param.nom_dark, param.nom_flat, nom2, false, param.nom_cosmetique, eshel.cosmic_ray, i, ref header, txtOut))
                            return false;
                    }
                    else
                    {
                        // Correction avec offset 
                        if (!param.cosmique)
                        {
                            if (!PreProcessingSingle(path, sous_rep, nom, param.nom_offset, param.nom_dark, param.nom_flat, nom2, false, param.nom_cosmetique, eshel.cosmic_ray, i, ref header, txtOut))
                                return false;
                        }
                        else
                        {
                            if (!PreProcessingSingle(path, sous_rep, nom, param.nom_offset, param.nom_dark, param.nom_flat, nom2, true, param.nom_cosmetique, eshel.cosmic_ray, i, ref header, txtOut))
                                return false;
                        }
                    }
                }
                // Application du filtre medien sur toutes les images
                if (param.nom_offset.Trim().Length != 0)
                {
                    if ((param.median_filter) && (flag_sum_before) && (mode_filtre_median == 1))
                    {
                        if (Global.LANGUE == "FR")
                            txtOut.Text += "Filtrage médian de la séquence d'entrée..." + Environment.NewLine;
                        else
                            txtOut.Text += "Median filtering of input séquence..." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();

                        if (!processing.call_median_filter(path, "#", "#", eshel.median_filter_kernel_size, nb_img_input, ref header, txtOut))
                            return false;
                    }
                }

                //********************
                // Somme des profils 2D
                //********************
                if (flag_sum_before)
                {
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Calcul de l'image somme..." + Environment.NewLine;
                    else
                        txtOut.Text += "Computation of sum image..." + Environment.NewLine;

                    // Add2 adds the #1 to #n working frames into image_sum1. When summing before
                    // extraction, that single image is the source that the extraction loop reads
                    // later.
                    if (!processing.Add2(path, "#", nb_img_input, "image_sum1", ref header))
                        return false;
                }

                //*************************
                // Calcul profil 2D moyen
                //*************************
                if (flag_sum_before)
                {
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Calcul de l'image moyenne..." + Environment.NewLine;
                    else
                        txtOut.Text += "Computation of mean image..." + Environment.NewLine;

                    // The mean is the sum scaled by 1 / n. For example, 4 frames give a factor of
                    // 0.25 for image_mean1.
                    double ratio = 1.0 / (double)nb_img_input;
                    if (!processing.CoefMult(path, "image_sum1", ratio, "image_mean1", ref header))
                        return false;
                }

                //************************
                // Filtrage spatial (image 2D)
                //************************
                if (param.median_filter)
                {
                    // This branch applies the median filter once, with the kernel chosen from
                    // BOXSEARCH, to the summed image under the image_sum base name. It runs only
                    // when the median filter is enabled and the frames are summed before
                    // extraction.
                    if ((flag_sum_before) && (mode_filtre_median == 2))
                    {
                        if (Global.LANGUE == "FR")
                            txtOut.Text += "Filtrage médian (" + eshel.median_filter_kernel_size + ")..." + Environment.NewLine;
                        else
                            txtOut.Text += "Median filtering (" + eshel.median_filter_kernel_size + ")..." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();

                        if (!processing.call_median_filter(path, "image_sum", "image_sum", eshel.median_filter_kernel_size, 1, ref header, txtOut))
                            return false;
                    }
                }

                //*************************
                // Données FITS
                //*************************
                fit.pic = null;
                // fit is a struct local filled by ref, so every field must be assigned before the
                // first readFitsHeader call. The date and exposure are then validated after each
                // read.
                fit.date = null;
                fit.imax = 0;
                fit.jmax = 0;
                fit.jd = 0;
                fit.exposure = 0;
                fit.sh = Global.PIXEL_SATURE;
                fit.sb = 0;
                // The arrays hold each frame's own start time and exposure. The per-image @pro
                // FITS headers at the end use these values instead of the sequence totals.
                d = new DateTime[nb_img_input];
                exposure = new double[nb_img_input];
                //-------------------------
                for (i = 0; i < nb_img_input; i++)
                {
                    // d[i] is seeded with the current time and then replaced by the parsed header
                    // date. DateTime.Parse uses the current culture, and a date it cannot read
                    // throws into the catch at the end.
                    d[i] = DateTime.Now;
                    tmp = path + param.nom_generique + (i + 1) + Global.FITS;
                    if (!IO.readFitsHeader(tmp, ref fit))
                        return false;
                    if (fit.date == null)
                    {
                        txtOut.Text += "Impossible de calculer la date automatiquement,\r\n";
                        txtOut.Text += "l'entête des fichiers n'est pas compatible.\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        return false;
                    }
                    // A zero exposure stops the run. That value is used for the exposure string,
                    // the acquisition duration and the per-image FITS headers, and it is also the
                    // value read when EXPTIME is absent.
                    if (fit.exposure == 0)
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le temps de pose est nul dans l'image " + tmp + "\rou entête FITS non conforme (mot clef EXPTIME absent)", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("The exposure tile is null in image " + tmp + "\ror FITS header not valid (EXPTIME key not found)", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    exposure[i] = fit.exposure;
                    d[i] = DateTime.Parse(fit.date);                                           
                }

                //----------------
                exp = 0.0;
                date_debut = DateTime.Now;
                date_fin = DateTime.Now;
                // la première image n'est pas toujours la première prise
                tmp = path + param.nom_generique + "1" + Global.FITS;
                if (!IO.readFitsHeader(tmp, ref fit))
                    return false;
                if (fit.date == null)
                {
                    txtOut.Text += "Impossible de calculer la date automatiquement,\r\n";
                    txtOut.Text += "l'entête des fichiers n'est pas compatible.\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    return false;
                }
                // The decomposed exposure string uses the frame count and the exposure of frame 1.
                // For example, 3 frames of 300 s give "3 x 300 s", even if later frames had other
                // exposures.
                exposure2 = nb_img_input + " x " + fit.exposure + " s";
                date_debut = DateTime.Parse(fit.date);
                exp = fit.exposure;

                // La dernière image est la dernière
                if (nb_img_input > 1)
                {
                    // For a sequence, the last numbered frame supplies the end time and the
                    // exposure that is added to the span. exp is overwritten with that last
                    // exposure.
                    tmp = path + param.nom_generique + nb_img_input + Global.FITS;
                    if (!IO.readFitsHeader(tmp, ref fit))
                        return false;
                    date_fin = DateTime.Parse(fit.date);
                    exp = fit.exposure;
                }

                // Only the Hours, Minutes and Seconds parts of the difference are used, so whole
                // days in the TimeSpan do not count. For example, frames starting at 22:00:00 and
                // 22:20:00 with a 300 s last exposure give delta_s = 1200 + 300 = 1500 s.
                start = date_fin.Subtract(date_debut);
                hour = start.Hours;
                minute = start.Minutes;
                second = start.Seconds;
                // durée d'acquisition = fin acquisition - début acquisition + pose de la dernière image
                if (nb_img_input == 1)
                    delta_s = exp;
                else
                    delta_s = 3600.0 * hour + 60.0 * minute + second + exp;

                // The hour offset is applied after the duration is computed, so the duration is
                // unchanged. The shifted start drives the file name, the Julian days, DATE-OBS and
                // the FITS start date.
                date_debut = date_debut.AddHours(param.decalage);

                year = date_debut.Year.ToString();
                month = date_debut.Month.ToString();
                // Month and day are zero-padded to two digits, so month 3 becomes "03" and the
                // name stamp always has eight digits.
                if (date_debut.Month < 10)
                    month = "0" + month;
                day = date_debut.Day.ToString();
                if (date_debut.Day < 10)
                    day = "0" + day;

                hh = date_debut.Hour;
                mm = date_debut.Minute;
                ss = date_debut.Second;
                // The start time is turned into a fraction of a day. For example, 21:36:00 gives
                // (21 + 36 / 60 + 0) / 24 = 0.9.
                frac_day = (hh + (mm / 60.0) + (ss / 3600.0)) / 24.0;
                // The fraction is formatted with three decimals using the invariant culture, and
                // the point is removed. So 0.9 becomes ".900" and then "900", 0.05 becomes "050",
                // and 23:59:59 rounds to "1.000" and becomes "1000".
                resolution = frac_day.ToString(".000", System.Globalization.CultureInfo.InvariantCulture);
                resolution = resolution.Replace(".", "");
                // The "#.#" format keeps at most one decimal and drops a zero integer part. 1500
                // gives "1500" and 1500.25 gives "1500.3". The string is parsed back into the FITS
                // exposure later.
                duree = delta_s.ToString("#.#");
                date_obs = date_debut.ToString("s");
                // The log base name joins the lower-cased object name with spaces removed, the
                // date stamp and the day fraction. For example, "My Star" at 21:36 gives
                // _mystar_<yyyyMMdd>_900.
                nom_obj = "_" + param.nom_objet.Replace(" ", "").ToLower() + "_" + year + month + day + "_" + resolution;
                if (param.flag_add_nom_observateur)
                    nom_obj = nom_obj + "_" + param.observateur.Trim();

                Vhelio hel2 = new Vhelio();

                // The mid-exposure time is passed as a fractional day of the month. Day 14 with a
                // fraction of 0.9 and a 1500 s duration gives 14 + 0.9 + 1500 / 2 / 86400 =
                // 14.90868. helio_jd_coef is the same conversion for the start instant.
                helio_jd_mid_day = date_debut.Day + frac_day + (delta_s / 2.0 / 86400.0);
                helio_jd = hel2.date2jd(helio_jd_mid_day, date_debut.Month, date_debut.Year);
                helio_jd_coef = hel2.date2jd(date_debut.Day + frac_day, date_debut.Month, date_debut.Year);

                new_jd = 0.0;
                decimal_day = 0.0;
                new_year = 0;
                new_month = 0;
                // The mid-exposure Julian day is converted back into a fractional day, month and
                // year. These feed the coordinate-based calculations below and the mid-exposure
                // date printed at the end.
                hel2.jd2date(helio_jd, ref decimal_day, ref new_month, ref new_year);

                //--------------------------------------
                // Transmission atmosphérique automatique
                //--------------------------------------
                altitude_target = 0.0;
                // Automatic transmission needs the target elevation at mid-exposure. The code
                // therefore resolves the object's coordinates, runs compute_helio with the site
                // position, and writes an extinction profile for the site altitude, that elevation
                // and the AOD.
                if (param.atmo_auto)
                {
                    Web web = new Web();
                    string H = "", M = "", S = "", D = "", M2 = "", S2 = "", J2000_RA = "", J2000_DEC = "";

                    // If the Simbad query fails, the user chooses between the fallback coordinates
                    // passed in and aborting. If the query succeeds but returns an hour field
                    // shorter than two characters, the object is treated as not found.
                    if (!web.GetRaDec2(path, param.nom_objet, ref H, ref M, ref S, ref D, ref M2, ref S2, ref J2000_RA, ref J2000_DEC))
                    {
                        DialogResult Confirm;
                        if (Global.LANGUE == "FR")
                        {
                            Confirm = MessageBox.Show("Echec de requette sur Simbad. \r\n" + "Voulez-vous utiliser les coordonnées équatoriales prédéfinies suivantes :\r\n" + "AD = " + RA_H + " H " + RA_M + " M " + RA_S + " S \r\n" + "DEC = " + DEC_D + " D " + DEC_M + " M " + DEC_S + " S", Global.APPLICATION, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        }
                        else
                        {
                            Confirm = MessageBox.Show("Access to Simbad fail. \r\n" + "Would you use the following predefined equatorial coordinates:\r\n" + "RA = " + RA_H + " H " + RA_M + " M " + RA_S + " S \r\n" + "DEC = " + DEC_D + " D " + DEC_M + " M " + DEC_S + " S", Global.APPLICATION, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        }

                        if (Confirm == DialogResult.No)
                            return false;
                        else if (Confirm == DialogResult.Yes)
                        {
                            H = RA_H; M = RA_M; S = RA_S;
                            D = DEC_D; M2 = DEC_M; S2 = DEC_S;
                        }
                    }
                    else
                    {
                        if (H.Length < 2)
                        {
                            if (Global.LANGUE == "FR")
                                MessageBox.Show("Référence SIMBAD non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            else
                                MessageBox.Show("SIMBAD reference not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                    }
                    Vhelio help = new Vhelio();
                    // int.Parse and double.Parse throw on malformed coordinate strings, and the
                    // catch at the end reports the error. double.Parse follows the current
                    // culture's decimal separator.
                    int hour_h = int.Parse(H);
                    int hour_m = int.Parse(M);
                    double hour_s = double.Parse(S);
                    int deg_d = int.Parse(D);
                    int deg_m = int.Parse(M2);
                    double deg_s = double.Parse(S2);

                    double sign;
                    // The sign is read from the text because int.Parse("-00") gives 0. A
                    // declination between 0 and -1 degree, such as -00 30 00, would otherwise lose
                    // its sign. The sign is passed to dms2dd separately, next to the unsigned
                    // degree value.
                    if (D.Substring(0, 1) == "-")
                        sign = -1.0;
                    else
                        sign = 1.0;

                    double RA_DEG = help.dms2dd(1.0, hour_h, hour_m, hour_s);
                    double DEC_DEG = help.dms2dd(sign, deg_d, deg_m, deg_s);

                    double rv_help = 0.0;
                    double bjd_help = 0.0;
                    double rjd_help = 0.0;
                    double vg_help = 0.0;
                    double vb_help = 0.0;
                    double hjd_help = 0.0;
                    double ra_coord = 0.0;

                    // Every output is received by ref, but this block keeps only the target
                    // elevation and the heliocentric Julian day. The elevation is also written to
                    // the text log.
                    help.compute_helio(decimal_day, new_month, new_year, RA_DEG, DEC_DEG, param.longitude, param.latitude, param.altitude, ref rv_help, ref bjd_help, ref rjd_help, ref altitude_target, ref vg_help, ref vb_help, ref hjd_help, ref ra_coord);
                    
                    // new_jd stays 0 unless one of the coordinate blocks runs. A non-zero value
                    // adds the heliocentric line to the log and is passed to Data2Fits.
                    new_jd = hjd_help;

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Hauteur angulaire de l'objet : " + altitude_target.ToString("0.00") + "  degrés" + Environment.NewLine;
                        txtOut.Text += "Aerosol Optical Depth : " + param.AOD.ToString("0.000") + " " + Environment.NewLine;
                        txtOut.Text += "La transmission atmosphérique est calculée " + Environment.NewLine;
                    }
                    else
                    {
                        txtOut.Text += "Object angular elevation : " + altitude_target.ToString("0.00") + "  degree" + Environment.NewLine;
                        txtOut.Text += "Aerosol Optical Depth : " + param.AOD.ToString("0.000") + " " + Environment.NewLine;
                        txtOut.Text += "The atmospheric transmission is computed " + Environment.NewLine;
                    }

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    double start_wl = 3700.0; double stop_wl = 8000.0; double step = 0.2;
                    // The profile name is the object name with spaces removed. The atmosphere
                    // division step rebuilds it from param.nom_objet, and that rebuild also turns
                    // * into _.
                    string file_profil = "atmo_" + param.nom_objet;
                    
                    file_profil = file_profil.Replace(" ", "");
                    Spectro spectro = new Spectro();

                    // ComputeExtinction samples the transmission from start_wl to stop_wl in steps
                    // of step and writes it into path. A failure stops the run.
                    if (!spectro.ComputeExtinction(start_wl, stop_wl, step, param.altitude, altitude_target, param.AOD, path, file_profil))
                        return false;
                }

                //--------------------------------------
                // Correction de la velocité heliocentrique
                //--------------------------------------
                RV = 0.0;
                // The velocity correction repeats the coordinate lookup on its own. With both
                // automatic transmission and RV on, Simbad is queried twice and the fallback
                // question can appear twice.
                if (param.flag_RV)
                {
                    Web web = new Web();
                    string H = "", M = "", S = "", D = "", M2 = "", S2 = "", J2000_RA = "", J2000_DEC = "";

                    if (!web.GetRaDec2(path, param.nom_objet, ref H, ref M, ref S, ref D, ref M2, ref S2, ref J2000_RA, ref J2000_DEC))
                    {
                        DialogResult Confirm;
                        if (Global.LANGUE == "FR")
                        {
                            Confirm = MessageBox.Show("Echec de requette sur Simbad. \r\n" + "Voulez-vous utiliser les coordonnées équatoriales prédéfinies suivantes :\r\n" + "AD = " + RA_H + " H " + RA_M + " M " + RA_S + " S \r\n" + "DEC = " + DEC_D + " D " + DEC_M + " M " + DEC_S + " S", Global.APPLICATION, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        }
                        else
                        {
                            Confirm = MessageBox.Show("Access to Simbad fail. \r\n" + "Would you use the following predefined equatorial coordinates:\r\n" + "RA = " + RA_H + " H " + RA_M + " M " + RA_S + " S \r\n" + "DEC = " + DEC_D + " D " + DEC_M + " M " + DEC_S + " S", Global.APPLICATION, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        }

                        if (Confirm == DialogResult.No)
                            return false;
                        else if (Confirm == DialogResult.Yes)
                        {
                            H = RA_H; M = RA_M; S = RA_S;
                            D = DEC_D; M2 = DEC_M; S2 = DEC_S;
                        }
                    }
                    else
                    {
                        if (H.Length < 2)
                        {
                            if (Global.LANGUE == "FR")
                                MessageBox.Show("Référence SIMBAD non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            else
                                MessageBox.Show("SIMBAD reference not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                    }
                    Vhelio help = new Vhelio();
                    int hour_h = int.Parse(H);
                    int hour_m = int.Parse(M);
                    double hour_s = double.Parse(S);
                    int deg_d = int.Parse(D);
                    int deg_m = int.Parse(M2);
                    double deg_s = double.Parse(S2);

                    double sign;
                    if (D.Substring(0, 1) == "-")
                        sign = -1.0;
                    else
                        sign = 1.0;

                    double RA_DEG = help.dms2dd(1.0, hour_h, hour_m, hour_s);
                    double DEC_DEG = help.dms2dd(sign, deg_d, deg_m, deg_s);

                    double rv_help = 0.0;
                    double bjd_help = 0.0;
                    double rjd_help = 0.0;
                    double vg_help = 0.0;
                    double vb_help = 0.0;
                    double hjd_help = 0.0;
                    double ra_coord = 0.0;

                    help.compute_helio(decimal_day, new_month, new_year, RA_DEG, DEC_DEG, param.longitude, param.latitude, param.altitude, ref rv_help, ref bjd_help, ref rjd_help, ref altitude_target, ref vg_help, ref vb_help, ref hjd_help, ref ra_coord);

                    // RV becomes the heliocentric velocity used to shift the merged and per-image
                    // spectra and reported in the text log. new_jd is set from the same
                    // compute_helio call.
                    RV = rv_help;
                    new_jd = hjd_help;
                }
                //
                //********************
                // Toilettage du nom
                //********************
                nom_obj = nom_obj.Replace("*", "_");

                //********************
                // Ecriture du log XML
                //********************
                XmlTextWriter xtw = new XmlTextWriter(path + nom_obj + "_full.xml", System.Text.Encoding.UTF8);
                // The XML log is named after the timestamped base name. Each parameter is one
                // child element of eShel, empty names appear as NA, flags appear as Yes or No, and
                // numbers are formatted with the current culture.
                xtw.WriteStartDocument(true);
                xtw.Formatting = Formatting.Indented;
                xtw.Indentation = 2;
                xtw.WriteComment(Global.VERSION);
                xtw.WriteStartElement("eShel");
                xtw.WriteElementString("ObjectName", param.nom_objet);
                // The processing time uses a fixed day/month/year pattern with two spaces before
                // the time.
                xtw.WriteElementString("ProcessingDate", DateTime.Now.ToString("dd/MM/yyyy  HH:mm:ss"));
                xtw.WriteElementString("Path", path);
                if (param.instrument.Length == 0) xtw.WriteElementString("Instrument", "NA"); else xtw.WriteElementString("Instrument", param.instrument);
                if (param.observatoire.Length == 0) xtw.WriteElementString("Site", "NA"); else xtw.WriteElementString("Site", param.observatoire);
                if (param.observateur.Length == 0) xtw.WriteElementString("Observer", "NA"); else xtw.WriteElementString("Observer", param.observateur);
                xtw.WriteElementString("GenericName", param.nom_generique.Trim());
                xtw.WriteElementString("Number", param.nb.ToString());
                if (param.nom_offset.Trim().Length == 0) xtw.WriteElementString("Offset", "NA"); else xtw.WriteElementString("Offset", param.nom_offset.Trim());
                if (param.nom_dark.Trim().Length == 0) xtw.WriteElementString("Dark", "NA"); else xtw.WriteElementString("Dark", param.nom_dark.Trim());
                if (param.nom_flat.Trim().Length == 0) xtw.WriteElementString("PRNU", "NA"); else xtw.WriteElementString("PRNU", param.nom_flat.Trim());
                if (param.nom_tung.Trim().Length == 0) xtw.WriteElementString("Tungsten", "NA"); else xtw.WriteElementString("Tungsten", param.nom_tung.Trim());
                if (param.nom_led.Trim().Length == 0) xtw.WriteElementString("LED", "NA"); else xtw.WriteElementString("LED", param.nom_led.Trim());
                if (param.nom_thar.Trim().Length == 0) xtw.WriteElementString("ThAr", "NA"); else xtw.WriteElementString("ThAr", param.nom_thar.Trim());
                if (param.nom_cosmetique.Trim().Length == 0) xtw.WriteElementString("CosmeticFile", "NA"); else xtw.WriteElementString("CosmeticFile", param.nom_cosmetique.Trim());
                if (!param.per_order)
                    xtw.WriteElementString("PerOrder", "No");
                else
                    xtw.WriteElementString("PerOrder", "Yes");

                if (param.reponse.Trim().Length == 0)
                    xtw.WriteElementString("Response", "NA");
                else
                    xtw.WriteElementString("Response", param.reponse.Trim());

                if (param.atmo_auto)
                    xtw.WriteElementString("AutoAtmosphericTransmission", "Yes");
                else
                    xtw.WriteElementString("AutoAtmosphericTransmission", "No");

                xtw.WriteElementString("AOD", param.AOD.ToString("0.00"));

                if (param.nom_atmosphere.Trim().Length == 0)
                    xtw.WriteElementString("AtmoTrans", "NA");
                else
                    xtw.WriteElementString("AtmoTrans", param.nom_atmosphere.Trim());

                if (param.flag_RV)
                    xtw.WriteElementString("RadialVelocityCorrection", "Yes");
                else
                    xtw.WriteElementString("RadialVelocityCorrection", "No");

                if (param.cosmique)
                    xtw.WriteElementString("CosmicRaysFilter", "Yes");
                else
                    xtw.WriteElementString("CosmicRaysFilter", "No");

                xtw.WriteElementString("FirstOrder", eshel.min_order.ToString());
                xtw.WriteElementString("LastOrder", eshel.max_order.ToString());
                xtw.WriteElementString("Binning", eshel.wide_y.ToString());
                xtw.WriteElementString("FindBox", eshel.box_search.ToString());
                xtw.WriteElementString("NbIter", eshel.nb_iter.ToString());
                xtw.WriteElementString("RefeOrderNumber", eshel.ordre_ref.ToString());
                xtw.WriteElementString("RefOrderY", eshel.ordre_ref_y.ToString());
                xtw.WriteElementString("RefWave", eshel.lambda_ref.ToString());
                xtw.WriteElementString("RefLineX", eshel.thar_ref_x.ToString());
                xtw.WriteElementString("DetectionThreshol", eshel.seuil_ordre.ToString());
                xtw.WriteElementString("Alpha", eshel.alpha.ToString());
                xtw.WriteElementString("Gamma", eshel.gamma.ToString());
                xtw.WriteElementString("Groove", eshel.m.ToString());
                xtw.WriteElementString("XMax", eshel.imax.ToString());
                xtw.WriteElementString("YMax", eshel.jmax.ToString());
                // The pixel size is converted back from millimetres to the unit entered in the
                // setup, with two decimals.
                xtw.WriteElementString("PixelSize", (eshel.pixel * 1000.0).ToString("0.00"));
                xtw.WriteElementString("FocalLength", eshel.focale.ToString());
                xtw.WriteElementString("DeltaHour", param.decalage.ToString());
                xtw.WriteElementString("CosmicRay", eshel.cosmic_ray.ToString());
                xtw.WriteElementString("Temperature", param.temperature.ToString("0.0"));
                if (param.sigma_clipping)
                    xtw.WriteElementString("SigmaClipping", "Yes");
                else
                    xtw.WriteElementString("SigmaClipping", "No");

                xtw.WriteElementString("Resolution", eshel.resolution.ToString());
                xtw.WriteElementString("SpectralShift", param.shift_RV.ToString());
                if (flag_interpol)
                    xtw.WriteElementString("InterpollationMode", "Spline");
                else
                    xtw.WriteElementString("InterpollationMode", "Bilinear");
                if (param.auto_ordres)
                    xtw.WriteElementString("AutoYPos", "Yes");
                else
                    xtw.WriteElementString("AutoYPos", "No");
                if (param.bin_opt)
                    xtw.WriteElementString("BinOpt", "Yes");
                else
                    xtw.WriteElementString("BinOpt", "No");
                if (param.median_filter)
                    xtw.WriteElementString("MedianFilter", "Yes");
                else
                    xtw.WriteElementString("MedianFilter", "No");
                if (param.sum_before)
                    xtw.WriteElementString("SumBefore", "Yes");
                else
                    xtw.WriteElementString("SumBefore", "No");
                if (param.compute_order_merging)
                    xtw.WriteElementString("ComputeOrderMerging", "Yes");
                else
                    xtw.WriteElementString("ComputeOrderMerging", "No");
                if (param.smooth_blaze)
                    xtw.WriteElementString("SmoothBlaze", "Yes");
                else
                    xtw.WriteElementString("SmoothBlaze", "No");
                //
                xtw.WriteElementString("OptCoef", eshel.opt_coef.ToString());
                xtw.WriteElementString("Gain", eshel.gain.ToString());
                xtw.WriteElementString("RON", eshel.RON.ToString());
                //
                xtw.WriteEndElement();
                xtw.WriteEndDocument();
                xtw.Flush();
                // The XML log is completed and closed before any order processing starts, so it
                // exists even when a later stage fails.
                xtw.Close();
                //
                StreamWriter sw = new StreamWriter(path + nom_obj + "_full.log");

                // The French text log with the same base name is written in two parts: input
                // parameters now, output parameters after a successful run. The same writer is
                // passed to Find_y_pos, Find_y_pos2 and calib_all_spec so that they can add their
                // own lines.
                tmp = "-------------- Paramètres d'entrée --------------";
                sw.WriteLine(tmp);
                tmp = "Objet : " + param.nom_objet;
                sw.WriteLine(tmp);
                tmp = "Instrument : " + param.instrument;
                sw.WriteLine(tmp);
                tmp = "Site : " + param.observatoire;
                sw.WriteLine(tmp);
                tmp = "Observateur : " + param.observateur;
                sw.WriteLine(tmp);
                tmp = "Répertoire de travail : " + path;
                sw.WriteLine(tmp);
                tmp = "Nom générique des spectres 2D : " + param.nom_generique.Trim();
                sw.WriteLine(tmp);
                tmp = "Nombre de spectres 2D bruts : " + param.nb;
                sw.WriteLine(tmp);
                tmp = "Fichier offset : " + param.nom_offset.Trim();
                sw.WriteLine(tmp);
                tmp = "Fichier dark : " + param.nom_dark.Trim();
                sw.WriteLine(tmp);
                tmp = "Ficher PRNU : " + param.nom_flat.Trim();
                sw.WriteLine(tmp);
                tmp = "Fichier tungstène : " + param.nom_tung.Trim();
                sw.WriteLine(tmp);
                tmp = "Fichier LED : " + param.nom_led.Trim();
                sw.WriteLine(tmp);
                tmp = "Fichier Thorium-Argon : " + param.nom_thar.Trim();
                sw.WriteLine(tmp);
                tmp = "Fichier cosmétique : " + param.nom_cosmetique.Trim();
                sw.WriteLine(tmp);
                if (!param.per_order)
                {
                    tmp = "Fichier de réponse spectrale (traitement global) : " + param.reponse.Trim();
                    sw.WriteLine(tmp);
                }
                else
                {
                    // In per-order mode, the "(_)" suffix shows that the files are named
                    // response_N.dat for each order.
                    tmp = "Nom générique des fichiers de réponse spectrale (traitement par ordre) : " + param.reponse.Trim() + "(_)";
                    sw.WriteLine(tmp);
                }
                tmp = "Température lampe tungstène : " + param.temperature;
                sw.WriteLine(tmp);
                if (param.atmo_auto)
                {
                    // The elevation written here comes from the automatic transmission block, or
                    // from the RV block if that ran too.
                    tmp = "Calcul automatique de la transmission atmosphérique (H = " + altitude_target.ToString("0.00") + "°)";
                    sw.WriteLine(tmp);
                    tmp = "Aerosol Optical Depth : " + param.AOD.ToString("0.000");
                    sw.WriteLine(tmp);
                }
                if (param.flag_RV)
                {
                    tmp = "Correction de la vitesse héliocentrique : " + RV.ToString("0.000") + " km/s";
                    sw.WriteLine(tmp);
                }
                tmp = "Décalage en vitesse : " + param.shift_RV;
                sw.WriteLine(tmp);
                if (param.nom_atmosphere.Trim().Length != 0 && !param.atmo_auto)
                {
                    tmp = "Transmission atmosphérique : " + param.nom_atmosphere.Trim();
                    sw.WriteLine(tmp);
                }
                if (param.cosmique)
                {
                    tmp = "Correction des rayons cosmiques effectuée";
                    sw.WriteLine(tmp);
                }
                else
                {
                    tmp = "Correction des rayons cosmiques non effectuée";
                    sw.WriteLine(tmp);
                }
                if (param.median_filter)
                {
                    tmp = "Filtrage médian effectuée";
                    sw.WriteLine(tmp);
                }
                else
                {
                    tmp = "Filtrage médian non effectué";
                    sw.WriteLine(tmp);
                }
                if (param.sum_before)
                {
                    tmp = "Sommation séquence 2D avec extraction spectre";
                    sw.WriteLine(tmp);
                }
                else
                {
                    tmp = "Extraction spectres et somme";
                    sw.WriteLine(tmp);
                }
                if (param.compute_order_merging)
                {
                    tmp = "Ajustement intensité lors de la fusion";
                    sw.WriteLine(tmp);
                }
                else
                {
                    tmp = "Pas d'ajustement d'intensité lors de la fusion des ordres";
                    sw.WriteLine(tmp);
                }
                tmp = "Coefficient de réjection pour l'extraction optimale : " + eshel.opt_coef;
                sw.WriteLine(tmp);
                tmp = "RON (e-) : " + eshel.RON;
                sw.WriteLine(tmp);
                tmp = "Gain caméra (e- par ADU) : " + eshel.gain;
                sw.WriteLine(tmp);
                tmp = "Premier ordre analysé : " + eshel.min_order;
                sw.WriteLine(tmp);
                tmp = "Dernier ordre analysé : " + eshel.max_order;
                sw.WriteLine(tmp);
                tmp = "Largeur de la zone de binning : " + eshel.wide_y;
                sw.WriteLine(tmp);
                tmp = "Largeur de la boite de recherche des raies : " + eshel.box_search;
                sw.WriteLine(tmp);
                tmp = "Nombre d'itération sélection des raies ThorAr : " + eshel.nb_iter;
                sw.WriteLine(tmp);
                tmp = "Rang de l'ordre de référence : " + eshel.ordre_ref;
                sw.WriteLine(tmp);
                tmp = "Coordonnée Y de l'ordre de référence (centre image) : " + eshel.ordre_ref_y;
                sw.WriteLine(tmp);
                tmp = "Longueur d'onde de référence : " + eshel.lambda_ref;
                sw.WriteLine(tmp);
                tmp = "Coordonnée X de la raie de référence : " + eshel.thar_ref_x;
                sw.WriteLine(tmp);
                tmp = "Seuil de détection des ordres : " + eshel.seuil_ordre;
                sw.WriteLine(tmp);
                tmp = "Angle alpha : " + eshel.alpha;
                sw.WriteLine(tmp);
                tmp = "Angle gamma : " + eshel.gamma;
                sw.WriteLine(tmp);
                tmp = "Nombre de traits au mm : " + eshel.m;
                sw.WriteLine(tmp);
                tmp = "Nombre de pixels en X : " + eshel.imax;
                sw.WriteLine(tmp);
                tmp = "Nombre de pixels en Y : " + eshel.jmax;
                sw.WriteLine(tmp);
                tmp = "Taille des pixels : " + (eshel.pixel * 1000.0).ToString("0.00");
                sw.WriteLine(tmp);
                tmp = "Focale : " + eshel.focale;
                sw.WriteLine(tmp);
                tmp = "Delta heure : " + param.decalage;
                sw.WriteLine(tmp);

                //------------------------
                tmp = "-------------------- Traitement --------------------";
                sw.WriteLine(tmp);
                //------------------------

                if (flag_sum_before)
                {
                    // After summing, the rest of the run sees one input. The extraction loop reads
                    // image_sum1 once and writes #1, and every per-image loop handles only index
                    // 1. param.nb is lowered as well.
                    nb_img_input = 1;
                    param.nb = 1;
                }

                //--------------------------------------
                // Position des ordres
                //--------------------------------------
                if (param.auto_ordres)
                {
                    // Both position searches read the LED frame, or the tungsten frame when no LED
                    // was given. They fill def and out_image and write to the text log.
                    // param.auto_ordres selects Find_y_pos over Find_y_pos2.
                    if (!Find_y_pos(path, sous_rep, param.nom_led, eshel, def, out_image, ref header, txtOut, sw))
                    {
                        sw.Close();
                        sw.Dispose();
                        return false;
                    }
                }
                else
                {
                    if (!Find_y_pos2(path, sous_rep, param.nom_led, eshel, def, out_image, ref header, txtOut, sw))
                    {
                        sw.Close();
                        sw.Dispose();
                        return false;
                    }
                }
                //
                eshel.crop_y = (int)(2.8 * (def[eshel.ordre_ref].pos_y - def[eshel.ordre_ref + 1].pos_y));

                //--------------------------------------
                // Charge fichier de définition des ordres
                //--------------------------------------
                string pp;
                pp = path + sous_rep;
                // def_order is read from the calib subfolder into the same def array that the
                // position search has just filled.
                if (!load_def_ordre(pp, "def_order", def))
                {
                    sw.Close();
                    sw.Dispose();
                    return false;
                }


                //--------------------------------------
                ////  Calcul de la déviation de la courbure des ordres (tracking)
                //--------------------------------------
                if (!track_all_order(path, param.nom_led, eshel, out_image, 8, def, ref header, txtOut))
                {
                    sw.Close();
                    sw.Dispose();
                    return false;
                }

                // Trace-only test: the traced orders are drawn into out_image and saved as check2.
                // AddDif combines that image with the ThAr frame into check3, and the run returns
                // true without extracting any spectra.
                if ((param.test2) && (!param.test))
                {
                    // Image contrôle des déviations des ordres
                    if (!check_rot(def, eshel, out_image))
                    {
                        sw.Close();
                        sw.Dispose();
                        return false;
                    }
                    // The header is cleared so that the control image does not carry keywords left
                    // over from an earlier save.
                    Clear_Header_2D(ref header_tmp);
                    if (!save_check(path, "check2", out_image, eshel, header_tmp))
                        return false;
                    tmp = path + "check2" + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Image de contrôle (ajustement de la trace des ordres) : " + tmp + Environment.NewLine;
                    else
                        txtOut.Text += "Control image (orders trace fitting) : " + tmp + Environment.NewLine;

                    //
                    if (!processing.AddDif(path, "check2", param.nom_thar, 0, "check3", ref header, txtOut))
                        return false;
                    //
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    //
                    sw.Close();
                    sw.Dispose();
                    return true;
                }
                // With both test flags set, the trace image is saved as check3 and processing
                // continues through calibration. The param.test block further down then ends the
                // run.
                if ((param.test2) && (param.test))
                {
                    // Image contrôle des déviations des ordres
                    if (!check_rot(def, eshel, out_image))
                        return true;
                    Clear_Header_2D(ref header_tmp);
                    if (!save_check(path, "check3", out_image, eshel, header_tmp))
                    {
                        sw.Close();
                        sw.Dispose();
                        return true;
                    }
                }
                //--------------------------------------
                ////  Extraction des Flat
                //--------------------------------------
                if (!extract_all_order(path, param.nom_tung, "flat", def, eshel, ref header, sous_mode_filtre_median, txtOut))
                {
                    // Reached when extract_all_order fails on the tungsten frame. On success, that
                    // call writes the flat spectra that compute_blaze reads next.
                    sw.Close();
                    sw.Dispose();
                    return false;
                }

                //--------------------------------------
                //// Extraction des références spectrales
                //--------------------------------------
                if (!extract_all_order(path, param.nom_thar, "calib", def, eshel, ref header, sous_mode_filtre_median, txtOut))
                {
                    // Reached when the ThAr frame cannot be extracted under the calib name. The
                    // wavelength calibration reads those spectra.
                    sw.Close();
                    sw.Dispose();
                    return false;
                }

                //--------------------------------------
                //// Calcul du spectre blaze
                //--------------------------------------
                if (!compute_blaze(path, "flat", "blaze", def, eshel, txtOut))
                {
                    // Reached when compute_blaze cannot build blaze from the flat spectra. The
                    // calib, objet and every ##i spectrum are divided by blaze later.
                    sw.Close();
                    sw.Dispose();
                    return false;
                }

                //--------------------------------------
                // Suppression du blaze (calib)
                //--------------------------------------
                if (!flat_rectif_all_order(path, "calib", "blaze", "calib", def, eshel, txtOut))
                {
                    // Reached when removing the blaze from the calib spectra fails. Input and
                    // output share the calib name, so the spectra are replaced in place.
                    sw.Close();
                    sw.Dispose();
                    return false;
                }

                //--------------------------------------
                //// Calibration en longueur d'onde
                //--------------------------------------
                if (!calib_all_spec(path, sous_rep, "calib", ref eshel, def, out_image, txtOut, sw))
                {
                    // calib_all_spec receives eshel by ref and may change it. It also uses def,
                    // draws into out_image and writes to the log, so it must run before any step
                    // that depends on the wavelength solution.
                    sw.Close();
                    sw.Dispose();
                    return false;
                }

                //
                if (param.test)
                {
                    // Calibration test: out_image, now holding the calibration drawing, is saved
                    // as check. AddDif combines it with the ThAr frame into check2, and the run
                    // returns true without extracting the object.
                    Clear_Header_2D(ref header_tmp);
                    if (!save_check(path, "check", out_image, eshel, header_tmp))
                    {
                        sw.Close();
                        sw.Dispose();
                        return false;
                    }
                    tmp = path + "check" + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Sauvegarde de l'image de contrôle : " + tmp + Environment.NewLine;
                    else
                        txtOut.Text += "Save the control image : " + tmp + Environment.NewLine;
                }
                if (param.test)
                        if (!processing.AddDif(path, "check", param.nom_thar, 0, "check2", ref header, txtOut))
                        {
                            sw.Close();
                            sw.Dispose();
                            return false;   
                        }
                if (param.test)
                {
                    txtOut.Text += "Ok." + Environment.NewLine;
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    sw.Close();
                    sw.Dispose();
                    return true;
                }

                //--------------------------------------
                // Extrait spectres cible
                //--------------------------------------
                for (i = 1; i <= nb_img_input; i++)
                {
                    // Each pass writes #i. The source is frame #i when spectra are extracted
                    // separately, or image_sum1 when the frames were summed; in that case the loop
                    // runs once.
                    string s;
                    if (!flag_sum_before)
                    {
                        s = "#" + i;
                    }
                    else
                    {
                        s = "image_sum1";
                    }
                    nom = "#" + i;
                    if (!extract_all_order_tung(path, s, nom, def, eshel, ref header, sous_mode_filtre_median, txtOut))
                    {
                        sw.Close();
                        sw.Dispose();
                        return false;
                    }
                }

                //--------------------------------------
                //// Composition des spectres
                //--------------------------------------
                composit_all_spectra(path, "#", "objet", nb_img_input, def, eshel, param.sigma_clipping, txtOut);

                //--------------------------------------
                //// Suppression du spectre blaze
                //--------------------------------------
                if (!flat_rectif_all_order(path, "objet", "blaze", "objet", def, eshel, txtOut))
                {
                    // objet is written by the composit_all_spectra call above from the # spectra,
                    // the image count and the sigma-clipping flag. The blaze is divided out of
                    // objet in place.
                    sw.Close();
                    sw.Dispose();
                    return false;
                }

                // Each #i is divided by the blaze into a new ##i, so #i stays unchanged and ##i
                // carries the per-image chain.
                if (flag_separe)
                {
                    for (i = 1; i <= nb_img_input; i++)
                    {
                        nom = "#" + i;
                        nom2 = "##" + i;
                        if (!flat_rectif_all_order(path, nom, "blaze", nom2, def, eshel, txtOut))
                        {
                            sw.Close();
                            sw.Dispose();
                            return false;
                        }
                    }
                }
                //--------------------------------------
                //// Interpollation des spectres
                //--------------------------------------
                if (!Interpol_all_spec(path, "objet", "objet", eshel, def, flag_interpol, txtOut))
                {
                    // Interpol_all_spec rewrites objet in place. flag_interpol selects the method
                    // that the XML log records as Spline or Bilinear.
                    sw.Close();
                    sw.Dispose();
                    return false;
                }

                if (flag_separe)
                {
                    for (i = 1; i <= nb_img_input; i++)
                    {
                        nom2 = "##" + i;
                        if (!Interpol_all_spec(path, nom2, nom2, eshel, def, flag_interpol, txtOut))
                        {
                            sw.Close();
                            sw.Dispose();
                            return false;
                        }
                    }
                }
                //
                //--------------------------------------
                // Correction de la réponse instrumentale
                //--------------------------------------
                string reponse_correct;
                // In per-order mode, each response_N file divides the matching order of objet and
                // of each ##i. In global mode, only the ##i spectra are divided here. The response
                // name and per_order are also passed to Data2Fits for the combined spectrum.
                reponse_correct = param.reponse.Trim();
                if (reponse_correct != "" && param.per_order)
                    if (!divise_reponse_par_ordre(path, sous_rep, "objet", reponse_correct, def, eshel, txtOut))
                    {
                        sw.Close();
                        sw.Dispose();
                        return false;
                    }

                if (reponse_correct != "" && param.per_order)
                if (flag_separe)
                {
                    for (i = 1; i <= nb_img_input; i++)
                    {
                        nom2 = "##" + i;
                        if (!divise_reponse_par_ordre(path, sous_rep, nom2, reponse_correct, def, eshel, txtOut))
                        {
                            sw.Close();
                            sw.Dispose();
                            return false;
                        }
                    }
                }
                if (reponse_correct != "" && !param.per_order)
                if (flag_separe)
                {
                    Spectro spectro = new Spectro();
	                for (i = 1; i <= nb_img_input; i++)
                        for (j = eshel.min_order; j <= eshel.max_order; j++)
                            if (def[j].flag == 2)
                            {
                                // Only orders with def[j].flag equal to 2 are divided, which is
                                // the same test the per-image FITS writer uses. Each ##i_j file is
                                // combined in place with the calib response file, using operation
                                // code 3.
                                string file1 = path + "##" + i + "_" + j + ".dat";
		                        if (!spectro.ArithmetiqueSpectre_dat(path, "##" + i + "_" + j, sous_rep + reponse_correct, 3, "##" + i + "_" + j, flag_interpol, txtOut))
						        {
                                    sw.Close();
                                    sw.Dispose();
                                    return false;
						        }
					        }
				}
                //--------------------------------------
                //// Correction de l'atmosphère
                //--------------------------------------
                string file_atmosphere2;
                // The atmosphere name is the generated atmo_ profile in automatic mode, with
                // spaces removed and * turned into _. Otherwise it is the user's file name.
                if (param.atmo_auto)
                {
                    file_atmosphere2 = "atmo_" + param.nom_objet;
                    file_atmosphere2 = file_atmosphere2.Replace(" ", "");
                    file_atmosphere2 = file_atmosphere2.Replace("*", "_");
                }
                else
                    file_atmosphere2 = param.nom_atmosphere.Trim();

                // The combined objet is divided here only in per-order mode. The ##i spectra are
                // divided whenever a name exists, and the name is also passed to Data2Fits.
                if (file_atmosphere2.Length != 0 && param.per_order)
                    if (!divise_atmo_par_ordre(path, "objet", file_atmosphere2, def, eshel, txtOut))
                    {
                        sw.Close();
                        sw.Dispose();
                        return false;
                    }

                if (file_atmosphere2.Length != 0)
                if (flag_separe)
                {
                    for (i = 1; i <= nb_img_input; i++)
                    {
                        nom2 = "##" + i;
                        if (!divise_atmo_par_ordre(path, nom2, file_atmosphere2, def, eshel, txtOut))
                        {
                            sw.Close();
                            sw.Dispose();
                            return false;
                        }
                    }
                }
                //--------------------------------------
                // Normaliser
                //--------------------------------------
                if (param.flag_norme)
                    if (!normalise_all_spec(path, "objet", def, eshel, param.la1, param.la2, txtOut))
                    {
                        sw.Close();
                        sw.Dispose();
                        return false;
                    }

                if (param.flag_norme)
                    if (flag_separe)
                    {
                        for (i = 1; i <= nb_img_input; i++)
                        {
                            nom2 = "##" + i;
                            if (!normalise_all_spec(path, nom2, def, eshel, param.la1, param.la2, txtOut))
                            {
                                sw.Close();
                                sw.Dispose();
                                return false;
                            }
                        }
                    }
                
                //--------------------------------------
                // Découpage spectral
                //--------------------------------------
                string lambda_file = path + sous_rep + "def_lambda.lst";
                // Cropping is optional. When def_lambda.lst is absent, only a warning is printed
                // and every order keeps its full range.
                if (File.Exists(lambda_file))
                {
                    if (!crop_lambda(path, sous_rep, "def_lambda", "objet", def, eshel, txtOut))
                    {
                        sw.Close();
                        sw.Dispose();
                        return false;
                    }
                }
                else
                {
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Attention, le fichier def_lambda.lst n'est pas trouvé !\r\n";
                    else
                        txtOut.Text += "Warning, le file def_lambda.lst is not found !\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }

                if (flag_separe)
                {
                    for (i = 1; i <= nb_img_input; i++)
                    {
                        nom2 = "##" + i;
                        // Each ##i is cropped with the same def_lambda list, and the list is
                        // checked again for each image.
                        if (File.Exists(lambda_file))
                            if (!crop_lambda(path, sous_rep, "def_lambda", nom2, def, eshel, txtOut))
                            {
                                sw.Close();
                                sw.Dispose();
                                return false;
                            }
                    }
                }
                //--------------------------------------
                // Rassemblement ordres
                //--------------------------------------
                nom_obj = param.nom_objet.Replace("*", "_");
                // The orders of objet are joined under the object name with * turned into _,
                // spaces removed and lower case. "My Star*" becomes "mystar_". nom_obj is reused
                // here, so it no longer holds the timestamped log name.
                if (!aboute_spectres(path, "objet", nom_obj.Replace(" ", "").ToLower().Trim(), def, eshel, txtOut))
                {
                    sw.Close();
                    sw.Dispose();
                    return false;
                }
                //--------------------------------------
                // Rassemblement et correction Planck
                //--------------------------------------
                if (!param.per_order)
                {
                    // The merged spectrum is corrected in place for the tungsten lamp temperature.
                    // The last argument is true in global response mode and false in per-order
                    // mode.
                    if (!planck_correct(path, nom_obj.Replace(" ", "").ToLower().Trim(), nom_obj.Replace(" ", "").ToLower().Trim(), temp_tung, true, txtOut))
                    {
                        sw.Close();
                        sw.Dispose();
                        return false;
                    }
                }
                else
                {
                    if (!planck_correct(path, nom_obj.Replace(" ", "").ToLower().Trim(), nom_obj.Replace(" ", "").ToLower().Trim(), temp_tung, false, txtOut))
                    {
                        sw.Close();
                        sw.Dispose();
                        return false;
                    }
                }
                //
                Application.DoEvents();
                // The stop flag is polled again before the FITS output, so a stop request during
                // the long correction chain still prevents the final files from being written.
                if (Form1.StopPgm == true)
                {
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Arrêt utilisateur.\r\n";
                    else
                        txtOut.Text += "User stop.\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    return false;
                }
                //--------------------------------------
                //  Sauvegarde au format FITS
                //--------------------------------------
                nb_ordre_ok = 0;
                // Instrument, site and observer are trimmed and placed in the FITS headers, both
                // for the merged spectrum and for each per-image profile.
                string mode = param.instrument.Trim();
                string site = param.observatoire.Trim();
                string observateur = param.observateur.Trim();
                double latitude = param.longitude;
                double longitude = param.latitude;
                double altitude = param.altitude;
                string pp2 = "objet";
                string reponse = param.reponse.Trim();
                string object_name = param.nom_objet.Trim();
                // The duration string is parsed back with the same current culture that formatted
                // it. A duration of 0 formats as an empty string, which fails to parse and leaves
                // exp at 0.
                if (!double.TryParse(duree, out exp))
                    exp = 0.0;
                // Rebuilding the date from its parts drops the fraction of a second from the
                // shifted start time.
                DateTime date_fits48 = new DateTime(date_debut.Year, date_debut.Month, date_debut.Day, date_debut.Hour, date_debut.Minute, date_debut.Second);
                double time_middle = 0.0;
                // The merged spectrum that aboute_spectres and planck_correct produce is copied to
                // objet_full.dat. Any existing copy is deleted first, because File.Copy without
                // overwrite throws when the target exists.
                string standard2 = (path + param.nom_objet.Replace(" ", "").ToLower().Trim() + "_full.dat").Replace("*", "_");
                string profil2 = path + "objet_full.dat";

                if (File.Exists(profil2))
                    File.Delete(profil2);

                File.Copy(standard2, profil2);

                string profil2_new;
                profil2_new = "";
                if (param.atmo_auto)
                {
                    file_atmosphere2 = "atmo_" + param.nom_objet;
                    file_atmosphere2 = file_atmosphere2.Replace(" ", "");
                    file_atmosphere2 = file_atmosphere2.Replace("*", "_");
                }
                else
                    file_atmosphere2 = param.nom_atmosphere.Trim();

                // Data2Fits signals failure with -1. It sets nb_ordre_ok and profil2_new, and
                // profil2_new becomes the reported output name.
                if (IO.Data2Fits(pp2, reponse, file_atmosphere2, param.per_order, path, sous_rep, object_name, exp, date_fits48, date_obs, helio_jd_coef, helio_jd, new_jd, exposure2, mode, site, observateur, latitude, longitude, altitude, param.resolution, time_middle, RV, ref nb_ordre_ok, ref profil2_new, param.flag_norme, param.la1, param.la2) == -1)
                {
                    sw.Close();
                    sw.Dispose();
                    return false;
                }
                // The warning appears whenever no response name was given, after the FITS output
                // has been written.
                if (reponse.Length == 0)
                {
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Attention, la correction de la réponse instrumentale n'est pas faite !\r\n";
                    else
                        txtOut.Text += "Warning, intrumental correction is not effective !\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }

                // The manual shift is applied only if it is at least 0.0001 in size after
                // truncation. 0.00005 gives (int)0.5 = 0 and is skipped, while 0.0002 gives 2 and
                // is applied.
                if ((int)(param.shift_RV * 10000.0) != 0)
                {
                    if (!applied_velocity_correction(path, object_name, date_fits48, param.shift_RV, txtOut))
                    {
                        sw.Close();
                        sw.Dispose();
                        return true;
                    }
                }

                // The heliocentric velocity is applied on top of any manual shift, so both can
                // move the same saved spectrum.
                if (param.flag_RV)
                {
                    if (!applied_velocity_correction(path, object_name, date_fits48, RV, txtOut))
                    {
                        sw.Close();
                        sw.Dispose();
                        return true;
                    }
                }

                //
                if (flag_separe)
                {
                    // The per-image FITS files are named @pro followed by the order, a dash and
                    // the 1-based image index.
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Ecriture des profils FITS individuels traités : @pro(ordre)-(index image)..." + Environment.NewLine;
                    else
                        txtOut.Text += "Write individual FITS processed profiles: @pro(ordre)-(image index)..." + Environment.NewLine;
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    string nom4;
                    int length;
                    // j loops over images from 0 and i over order numbers. Only orders with def
                    // flag equal to 2 are written. ChargeSpectre loads each ##(j+1)_i.dat into
                    // IO.spectre, where column 0 holds wavelength and column 1 holds intensity.
                    for (j = 0; j < nb_img_input; j++)
                    {
                        for (i = eshel.min_order; i <= eshel.max_order; i++)
                        {
                            if (def[i].flag == 2)
                            {
                                nom2 = "##" + (j + 1) + "_" + i;

                                nom4 = path + nom2 + ".dat";
                                length = 0;
                                if (IO.ChargeSpectre(nom4, 2, ref length) != 0)
                                    return false;
                                IO.clear_header_profil();
                                IO.header_profil.bitpix = -32;
                                IO.header_profil.naxis = 1;
                                IO.header_profil.naxis1 = length;
                                IO.header_profil.naxis2 = 0;
                                // CRVAL1 is the first wavelength and CDELT1 is the mean step over
                                // the span. For example, 1000 samples from 6500 to 6599.9 give
                                // 99.9 / 999 = 0.1.
                                IO.header_profil.crval1 = IO.spectre[0, 0];
                                IO.header_profil.cdelt1 = (IO.spectre[length - 1, 0] - IO.spectre[0, 0]) / (length - 1);
                                IO.header_profil.objname = object_name;
                                IO.header_profil.date_obs = date_obs;
                                IO.header_profil.exptime = exposure[j];
                                IO.header_profil.bss_inst = mode;
                                IO.header_profil.bss_site = site;
                                IO.header_profil.observer = observateur;
                                // Each per-image header uses that frame's own start and exposure.
                                // The mid time adds half the exposure, so a 300 s frame moves by
                                // 150 s, which is 150 / 3600 hours. Both Julian days are rounded
                                // to four decimals.
                                string cmaj = d[j].ToString("s");
                                IO.header_profil.date_obs = cmaj;
                                IO.header_profil.exptime = exposure[j];
                                IO.header_profil.exptime2 = exposure[j].ToString() + " s";
                                DateTime new_date = d[j].AddHours((exposure[j] / 2.0) / 3600.0);
                                IO.header_profil.jd_obs = Math.Round(hel2.date2jd(d[j]), 4);
                                IO.header_profil.jd_mid = Math.Round(hel2.date2jd(new_date), 4);

                                float[] buffer_spec = new float[length];
                                for (int ii = 0; ii < length; ii++)
                                {
                                    buffer_spec[ii] = (float)IO.spectre[ii, 1];
                                }
                                // IO.SauveSpectreFits writes this profile from IO's current
                                // spectrum and header. The same manual shift and velocity
                                // correction are then applied to it.
                                nom4 = path + "@pro" + i + "-" + (j + 1) + Global.FITS;
                                IO.SauveSpectreFits(nom4, length);
                                //

                                Spectro spectro = new Spectro();
                                nom4 = "@pro" + i + "-" + (j + 1);
                                if ((int)(param.shift_RV * 10000.0) != 0)
                                {
                                    spectro.ShiftSpectralFits2(path, nom4, nom4, param.shift_RV, ref IO.header_profil);
                                }
                                if (param.flag_RV)
                                {
                                    spectro.ShiftSpectralFits2(path, nom4, nom4, RV, ref IO.header_profil);
                                }
                            }
                        }
                    }
                }

                txtOut.Text += "----------------------------------------------------------------------------\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The reported output name adds "full" to the base name returned by Data2Fits.
                gen_out2 = profil2_new + "full";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text += "Nombre d'ordres traités : " + nb_ordre_ok + "\r\n";
                    txtOut.Text += "Sortie : " + path + gen_out2 + Global.FITS + "\r\n";
                }
                else
                {
                    txtOut.Text += "Nomber of processed order : " + nb_ordre_ok + "\r\n";
                    txtOut.Text += "Output : " + path + gen_out2 + Global.FITS + "\r\n";
                }

                // Intermediate files are deleted only after every output has been written, because
                // the earlier stages read them back from disk.
                if (del_tempo_file)
                {
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Fichiers intermédiaires effacés\r\n";
                    else
                        txtOut.Text += "Intermediate files removed\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    IO.delete_tempo_file(path);
                }

                // The mid-exposure date is written as the fractional day with three decimals, then
                // month and year, for example 14.909/03/<year>.
                string date_milieu = "";
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text += "Date début de prise de vue : " + date_debut.ToString("G") + "\r\n";
                    txtOut.Text += "Durée : " + delta_s.ToString("0.0") + " secondes\r\n";
                    if (date_debut.Month < 10)
                        date_milieu = decimal_day.ToString(".000") + "/0" + new_month + "/" + new_year;
                    else
                        date_milieu = decimal_day.ToString(".000") + "/" + new_month + "/" + new_year;
                    txtOut.Text += "Date de milieu de prise de vue : " + date_milieu + "\r\n";
                    txtOut.Text += "Jour Julien du milieu de prise de vue : " + helio_jd.ToString(".0000") + "\r\n";
                }
                else
                {
                    txtOut.Text += "Acquisition starting date : " + date_debut.ToString("G") + "\r\n";
                    txtOut.Text += "Duration : " + delta_s.ToString("0.0") + " secondes\r\n";
                    if (date_debut.Month < 10)
                        date_milieu = decimal_day.ToString(".000") + "/0" + new_month + "/" + new_year;
                    else
                        date_milieu = decimal_day.ToString(".000") + "/" + new_month + "/" + new_year;
                    txtOut.Text += "Mid-exposure date : " + date_milieu + "\r\n";
                    txtOut.Text += "Mid-exposure Julian day : " + helio_jd.ToString(".0000") + "\r\n";
                }
                txtOut.Text += "Ok.\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The output section goes to the same text log that the input section started.
                tmp = "-------------- Paramètres de sortie --------------";
                sw.WriteLine(tmp);
                tmp = "Nom du profil de sortie : " + gen_out2;
                sw.WriteLine(tmp);
                tmp = "Date de prive de vue : " + date_debut.ToString("G");
                sw.WriteLine(tmp);
                tmp = "Durée de prise de vue : " + delta_s.ToString("0.0");
                sw.WriteLine(tmp);
                tmp = "Durée de prise de vue décomposée : " + exposure2;
                sw.WriteLine(tmp);
                tmp = "Date de milieu de prise de vue : " + date_milieu;
                sw.WriteLine(tmp);
                tmp = "Jour Julien géocentrique du milieu de prise de vue : " + helio_jd.ToString(".0000");
                sw.WriteLine(tmp);
                // The heliocentric Julian day is logged only when a coordinate block set a
                // non-zero value.
                if (new_jd != 0.0)
                {
                    tmp = "Jour Julien héliocentrique du milieu de prise de vue : " + new_jd.ToString(".0000");
                    sw.WriteLine(tmp);
                }
                sw.Close();
                sw.Dispose();
                return true;

            }
            catch (Exception Ex)
            {
                // Any exception, including parse errors from dates or coordinates and file I/O
                // errors, is shown with its full text, and the run returns false.
                MessageBox.Show("Erreur : " + Ex); return false;
            }
        } // fin Process_eShel
    }
}
