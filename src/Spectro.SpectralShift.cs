/*
 * Turns long-slit spectra into one-dimensional profiles and transforms those profiles on disk. It
 * also computes orbital phases and writes a model of atmospheric transmission. ExtractProfil
 * calibrates and rectifies a 2D FITS image, bins a band of rows and writes a normalized raw
 * profile. The shift methods fit a cubic spline to a two-column spectrum (wavelength, intensity)
 * with MathUtil.spline and read it back at displaced wavelengths with seval, so spline must always
 * run first on the same arrays. ConvertRV resamples a spectrum onto a radial-velocity grid, and
 * ComputeExtinction builds four transmission curves. Each method creates its own FileIO, FitsUtil
 * or MathUtil and reads Global settings; ExtractProfil also reads Form1.StopPgm.
 */
using System;
using System.Collections.Generic;

namespace dalsavan
{
    partial class Spectro
    {
        #region Fonction "Extraire un profil "




        /// <summary>
        /// Calibrates, rectifies and bins a 2D spectrum image. It subtracts the offset, then
        /// subtracts the dark scaled by exposure. It applies the slant or smile correction, then
        /// tilt, and saves the rectified image to Sortie_Image. It sums a band of rows centred on
        /// pos_y into a profile, normalizes it and saves it to sortie as a .dat file. It returns
        /// false after showing a message on any missing file, load or save failure, zero exposure,
        /// user stop or exception.
        /// </summary>
        public bool ExtractProfil(string path, string path_calib, string entree, string dark, string offset, double slant, double tilt,
            double radius_y, double radius_value,
            int pos_y, int BinHauteur,
            bool flag_interpol, string Sortie_Image, string sortie, int spectro_model, ref FITS_2D header, System.Windows.Forms.TextBox txtOut)
        {
            // Receives one profile value per image column (length img.imax); filled by l_add after
            // rectification.
            double[] dd;


            try
            {
                var oP = new Processing();
                var oF = new FileIO();
                var img = new IMAGE() { pic = null, date = null, imax = 0, jmax = 0, jd = 0, exposure = 0, sh = 4095, sb = 0 };


                // Every input file is checked before anything is logged or loaded, so a bad name
                // stops the run with no partial output.
                var f = path + entree + Global.FITS;
                if (!System.IO.File.Exists(f))
                {
                    System.Windows.Forms.MessageBox.Show("Le fichier " + f + " est introuvable.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }

                // Dark and offset are optional; a blank name skips both the check here and the
                // subtraction later.
                if (dark.Trim() != "")
                {
                    f = path_calib + dark + Global.FITS;
                    if (!System.IO.File.Exists(f))
                    {
                        System.Windows.Forms.MessageBox.Show("Le fichier de dark " + f + " est introuvable.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return false;
                    }
                }
                if (offset.Trim() != "")
                {
                    f = path_calib + offset + Global.FITS;
                    if (!System.IO.File.Exists(f))
                    {
                        System.Windows.Forms.MessageBox.Show("Le fichier d'offet " + f + " est introuvable.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return false;
                    }
                }

                // Each log step appends text, moves the caret to the end and calls DoEvents, so
                // the box stays scrolled to the newest line and the window repaints during the
                // long run.
                txtOut.Text = txtOut.Text + "------------------------------------------\r\n";
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Extraction d'un profil spectral... \r\n";
                else
                    txtOut.Text = txtOut.Text + "Extract spectral profile... \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();


                // Image d'entrée
                f = path + entree + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Image d'entrée : " + f + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Input image : " + f + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();



                // header is passed by ref, so the caller gets the input image's header, and the
                // same header is written with the rectified image later.
                if (!oF.LoadImage(f, ref img, ref header))
                    return false;

                // A zero input exposure is rejected here because the dark scaling below uses it as
                // the numerator of the exposure ratio.
                if (img.exposure == 0)
                {
                    if (Global.LANGUE == "FR")
                        System.Windows.Forms.MessageBox.Show("Le temps de pose de l'image " + f + " est nul\rou entête FITS non conforme (mot clef EXPTIME absent)", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    else
                        System.Windows.Forms.MessageBox.Show("The exposure time of image " + f + " is null\ror FITS header not valid (EXPTIME key not found)", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return false;
                }

                // Saved before img_calib is loaded, because the dark ratio needs the input
                // exposure.
                var exposure_entree = img.exposure;

                // Calibration works on this integer copy; img.pic keeps the raw pixels until the
                // copy is written back before rectification.
                int[] pic_corrigee = new int[img.pic.Length];
                img.pic.CopyTo(pic_corrigee, 0);

                // The offset and dark loads share this one IMAGE and header, so the dark load
                // replaces the offset frame once the offset has been subtracted.
                var img_calib = new IMAGE() { pic = null, date = null, imax = 0, jmax = 0, jd = 0, exposure = 0, sh = 4095, sb = 0 };
                var header_calib = new FITS_2D();

                // offset
                if (offset != "")
                {
                    f = path_calib + offset + Global.FITS;
                    if (!oF.LoadImage(f, ref img_calib, ref header_calib))
                        return false;
                    // Pixel-by-pixel subtraction runs over the calibration frame's length and uses
                    // the same index into the corrected copy, so both frames are addressed as flat
                    // arrays with the same layout.
                    for (int i = 0; i < img_calib.pic.Length; i++)
                        pic_corrigee[i] = pic_corrigee[i] - img_calib.pic[i];
                }

                //dark
                if (dark != "")
                {
                    f = path_calib + dark + Global.FITS;
                    if (!oF.LoadImage(f, ref img_calib, ref header_calib))
                        return false;
                    if (img_calib.exposure == 0)
                    {
                        if (Global.LANGUE == "FR")
                            System.Windows.Forms.MessageBox.Show("Le temps de pose de l'image " + f + " est nul\rou entête FITS non conforme (mot clef EXPTIME absent)", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        else
                            System.Windows.Forms.MessageBox.Show("The exposure time of image " + f + " is null\ror FITS header not valid (EXPTIME key not found)", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        return false;
                    }
                    // At this point img_calib holds the dark, so this is the dark frame's
                    // exposure, which was checked above to be non-zero.
                    var exposure_offset = img_calib.exposure;
                    // Scales the dark to the input exposure: a 300 s image with a 60 s dark gives
                    // ccc = 5, so a dark pixel of 20 removes 100 counts.
                    var ccc = 1.0;
                    if (exposure_offset != 0)
                        ccc = exposure_entree / exposure_offset;

                    // The scaled dark value is cast to int, which truncates toward zero per pixel,
                    // before it is subtracted.
                    for (int i = 0; i < img_calib.pic.Length; i++)
                        pic_corrigee[i] = pic_corrigee[i] - (int)(img_calib.pic[i] * ccc);
                }



                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Coordonnée Y de la zone de binning : " + pos_y.ToString() + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Y-coordinate of binning zone : " + pos_y.ToString() + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();


                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Hauteur de la zone de binning : " + BinHauteur.ToString() + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Binning zone width : " + BinHauteur.ToString() + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();


                // Writes the calibrated pixels back into img, because Slant22, Smile and Tilt all
                // work on img by ref.
                pic_corrigee.CopyTo(img.pic, 0);

                // spectro_model 1 gets a slant correction referenced to the binning row pos_y. Any
                // other model gets the smile correction from radius_y and radius_value, and
                // flag_interpol only affects that branch.
                if (spectro_model == 1)
                    oP.Slant22(ref img, pos_y, slant, true);
                else
                {
                    oP.Smile(ref img, (int)radius_y, radius_value, flag_interpol);
                }

                // Tilt is applied in both cases after the slant or smile step, with the pivot
                // passed as half the image width (img.imax / 2).
                oP.Tilt(ref img, img.imax / 2, tilt);

                img.pic.CopyTo(pic_corrigee, 0);



                f = path + Sortie_Image + Global.FITS;

                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de l'image rectifiée : " + f + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Sauve the rectified image : " + f + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // The rectified image is saved before the stop check and before profile
                // extraction, so it exists even when the run stops afterwards.
                if (!oF.writeFits32(f, img, header))
                    return false;

                System.Windows.Forms.Application.DoEvents();
                // The stop flag is read only here, after DoEvents has let a pending click run;
                // stopping returns false without writing the profile.
                if (Form1.StopPgm)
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

                // calcul du binning
                int j1 = pos_y - BinHauteur / 2;
                int j2 = pos_y + BinHauteur / 2;



                // The band runs from pos_y - BinHauteur/2 to pos_y + BinHauteur/2 with integer
                // halving: pos_y = 100 and BinHauteur = 11 give rows 95 to 105.
                dd = new double[img.imax];
                // l_add fills dd from the rectified image between rows j1 and j2.
                oP.l_add(img, ref dd, j1, j2);


                // Finds the largest profile value; dividing by it below makes the peak exactly 1
                // and scales every other column relative to it.
                double dcmax = -20000.0;
                for (int i = 0; i < dd.Length; i++)
                    if (dd[i] > dcmax)
                        dcmax = dd[i];
                for (int i = 0; i < dd.Length; i++)
                    dd[i] = dd[i] / dcmax;


                f = path + sortie + ".dat";
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde du profil : " + f + "  (spectre non calibré)\r\n";
                else
                    txtOut.Text = txtOut.Text + "Save the profile : " + f + "  (uncalibrated spectra)\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // The normalized profile is written with column indices only, without a wavelength
                // scale, as the log line says.
                oF.SauveRawSpec(f, dd);



                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                return true;
            }
            catch (Exception ex)
            {
                // Any exception shows its full text, including the stack trace, and reports
                // failure.
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex.ToString());
                return false;
            }
        }
        #endregion

        #region décalage spectre

        /// <summary>
        /// Shifts a two-column .dat spectrum by a constant amount in wavelength units, using spline
        /// resampling, and writes it to nom_out.dat. It returns 0 on success and -1 when the file
        /// is missing, the load fails or an exception occurs.
        /// </summary>
        public int ShiftSpectral0(string working_path, string nom_in, string nom_out, double shift, System.Windows.Forms.TextBox txtOut)
        {


            try
            {

                // spectre d'entrée :
                var filein = working_path + nom_in + ".dat";


                var o_File = new FileIO();
                var oMath = new MathUtil();

                if (System.IO.File.Exists(filein))
                {
                    // A - lecture des données
                    var nn = 0;
                    // ChargeSpectre fills o_File.spectre and sets nn to the number of rows; a
                    // non-zero result aborts with -1.
                    if (o_File.ChargeSpectre(filein, 2, ref nn) != 0)
                        return -1;
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + filein + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();


                    // Vecteur Y
                    var x = new double[nn];
                    // The spline is fitted on these copies because the loop below overwrites
                    // o_File.spectre column 1 in place; b, c and d1 receive the spline
                    // coefficients.
                    var y1 = new double[nn];
                    var b = new double[nn];
                    var c = new double[nn];
                    var d1 = new double[nn];

                    for (var i = 0; i < nn; i++)
                    {
                        x[i] = o_File.spectre[i, 0];
                        y1[i] = o_File.spectre[i, 1];
                    }

                    // Fits the cubic spline once over all nn points; every seval call below reuses
                    // x, y1 and the three coefficient arrays.
                    var ier = oMath.spline(nn, x, y1, b, c, d1);

                    for (var i = 0; i < nn; i++)
                    {
                        var xshift = shift;
                        // Reading the curve at wavelength minus shift moves features by +shift:
                        // with shift = 0.5, a line at 6562.8 in the input appears at 6563.3 in the
                        // output.
                        var r = o_File.spectre[i, 0] - xshift;
                        double y = oMath.seval(nn, r, x, y1, b, c, d1);
                        o_File.spectre[i, 1] = y;
                    }


                    var fileout = working_path + nom_out + ".dat";
                    // Writes the nn rows of o_File.spectre, where column 0 keeps the original
                    // wavelengths and column 1 now holds the shifted intensities.
                    o_File.SauveSpectre(fileout, nn);
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + fileout + "\r\n";
                    txtOut.Text = txtOut.Text + "Ok \r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + filein + " n'est pas trouvé.");
                    return -1;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex.Message);
                return -1;
            }
            return 0;
        }



        /// <summary>
        /// FITS version of the constant shift. It reads the spectrum with readFits_Bess, resamples
        /// it into a separate array and writes it with the caller's header unchanged.
        /// </summary>
        public int ShiftSpectralFits0(string working_path, string nom_in, string nom_out, double shift, ref FITS header, System.Windows.Forms.TextBox txtOut)
        {
            try
            {

                // spectre d'entrée :
                var filein = working_path + nom_in + Global.FITS;


                var oFits = new FitsUtil();
                var oMath = new MathUtil();

                if (System.IO.File.Exists(filein))
                {
                    // A - lecture des données
                    var nn = 0;
                    // readFits_Bess fills oFits.spectre and nn and updates the caller's header
                    // through ref.
                    if (!oFits.readFits_Bess(filein, ref nn, ref header))
                        return -1;
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre d'entrée : " + filein + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Input spectrum : " + filein + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    // Output array: column 0 copies the input wavelengths and column 1 takes the
                    // resampled intensities, so the input stays intact for the spline.
                    var ap = new double[nn, 2];

                    // Vecteur Y
                    var x = new double[nn];
                    var y = new double[nn];
                    var b = new double[nn];
                    var c = new double[nn];
                    var d = new double[nn];

                    for (var i = 0; i < nn; i++)
                    {
                        x[i] = oFits.spectre[i, 0];
                        y[i] = oFits.spectre[i, 1];
                    }

                    var ier = oMath.spline(nn, x, y, b, c, d);

                    for (var i = 0; i < nn; i++)
                    {
                        var xshift = shift;
                        var r = oFits.spectre[i, 0] - xshift;
                        var yy = oMath.seval(nn, r, x, y, b, c, d);
                        ap[i, 0] = oFits.spectre[i, 0];
                        ap[i, 1] = yy;
                    }



                    // The output name is passed without an extension; the log line below shows the
                    // resulting .fits path.
                    if (!oFits.WriteMemory2BeSS(ap, working_path, nom_out, header))
                        return -1;


                    var fileout = working_path + nom_out + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre de sortie : " + fileout + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Output spectrum : " + fileout + "\r\n";
                    txtOut.Text = txtOut.Text + "Ok \r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + filein + " n'est pas trouvé.");
                    return -1;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex.Message);
                return -1;
            }
            return 0;
        }




        /// <summary>
        /// Applies a Doppler shift given in km/s to a FITS spectrum. Each point moves by shift/c
        /// times its own wavelength, so redder points move further. It then fills the edge left
        /// without data and records the velocity in the header. It returns 0 on success and -1 on
        /// failure.
        /// </summary>
        public int ShiftSpectralFits2(string working_path, string nom_in, string nom_out, double shift, ref FITS header, System.Windows.Forms.TextBox txtOut)
        {
            try
            {

                // spectre d'entrée :
                var filein = working_path + nom_in + Global.FITS;


                var oFits = new FitsUtil();
                var oMath = new MathUtil();

                if (System.IO.File.Exists(filein))
                {
                    // A - lecture des données
                    var nn = 0;
                    if (!oFits.readFits_Bess(filein, ref nn, ref header))
                        return -1;
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre d'entrée : " + filein + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Input spectrum : " + filein + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    var ap = new double[nn, 2];

                    // Speed of light in km/s, so shift must be in km/s.
                    var cc = 299792.458;

                    // Vecteur Y
                    var aw1 = new double[nn];
                    var aint = new double[nn];
                    var b = new double[nn];
                    var c = new double[nn];
                    var d = new double[nn];

                    for (var i = 0; i < nn; i++)
                    {
                        aw1[i] = oFits.spectre[i, 0];
                        aint[i] = oFits.spectre[i, 1];
                    }

                    var ier = oMath.spline(nn, aw1, aint, b, c, d);

                    var xshift = 0.0;
                    for (var i = 0; i < nn; i++)
                    {
                        // Example: shift = 30 km/s at 6563 gives xshift = 30 / 299792.458 × 6563 ≈
                        // 0.657 in wavelength units; the curve is then read at 6563 − 0.657.
                        xshift = shift / cc * oFits.spectre[i, 0];
                        var r = oFits.spectre[i, 0] - xshift;
                        double y = oMath.seval(nn, r, aw1, aint, b, c, d);
                        ap[i, 0] = oFits.spectre[i, 0];
                        ap[i, 1] = y;
                    }

                    // Mean sample spacing, taken from the first and last wavelengths, so it
                    // assumes the samples are evenly spaced.
                    double inc = (ap[nn - 1, 0] - ap[0, 0]) / (nn - 1);
                    // xshift still holds the value from the final loop pass, the shift at the last
                    // wavelength. With xshift ≈ 0.657 and inc = 0.1, npix = 6 + 1 = 7 edge
                    // samples.
                    var npix = (int)(System.Math.Abs(xshift) / inc) + 1;

                    // A positive shift leaves the blue end without valid data, so its first npix
                    // values are set to sample npix. A zero or negative shift fills the last npix
                    // values from sample nn − npix − 1 instead.
                    if (xshift > 0)
                        for (var i = 0; i < npix; i++)
                            ap[i, 1] = ap[npix, 1];
                    else
                        for (var i = nn - npix; i < nn; i++)
                            ap[i, 1] = ap[nn - npix - 1, 1];

                    // The applied velocity is stored in the header, which the caller also sees
                    // through ref, and is written with the output.
                    header.bss_vhel = shift;


                    if (!oFits.WriteMemory2BeSS(ap, working_path, nom_out, header))
                        return -1;


                    var fileout = working_path + nom_out + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Spectre de sortie : " + fileout + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Output spectrum : " + fileout + "\r\n";
                    txtOut.Text = txtOut.Text + "Ok. \r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + filein + " n'est pas trouvé.");
                    return -1;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex.Message);
                return -1;
            }
            return 0;
        }



        /// <summary>
        /// Same Doppler shift as the overload above, but with no log output and with the stored
        /// velocity rounded to 3 decimals.
        /// </summary>
        public int ShiftSpectralFits2(string working_path, string nom_in, string nom_out, double shift, ref FITS header)
        {
            try
            {

                // spectre d'entrée :
                var filein = working_path + nom_in + Global.FITS;


                var oFits = new FitsUtil();
                var oMath = new MathUtil();

                if (System.IO.File.Exists(filein))
                {
                    // A - lecture des données
                    var nn = 0;
                    if (!oFits.readFits_Bess(filein, ref nn, ref header))
                        return -1;

                    var ap = new double[nn, 2];

                    var cc = 299792.458;

                    // Vecteur Y
                    var aw1 = new double[nn];
                    var aint = new double[nn];
                    var b = new double[nn];
                    var c = new double[nn];
                    var d = new double[nn];

                    for (var i = 0; i < nn; i++)
                    {
                        aw1[i] = oFits.spectre[i, 0];
                        aint[i] = oFits.spectre[i, 1];
                    }

                    var ier = oMath.spline(nn, aw1, aint, b, c, d);

                    var xshift = 0.0;
                    for (var i = 0; i < nn; i++)
                    {
                        xshift = shift / cc * oFits.spectre[i, 0];
                        var r = oFits.spectre[i, 0] - xshift;
                        double y = oMath.seval(nn, r, aw1, aint, b, c, d);
                        ap[i, 0] = oFits.spectre[i, 0];
                        ap[i, 1] = y;
                    }

                    double inc = (ap[nn - 1, 0] - ap[0, 0]) / (nn - 1);
                    var npix = (int)(System.Math.Abs(xshift) / inc) + 1;

                    if (xshift > 0)
                        for (var i = 0; i < npix; i++)
                            ap[i, 1] = ap[npix, 1];
                    else
                        for (var i = nn - npix; i < nn; i++)
                            ap[i, 1] = ap[nn - npix - 1, 1];

                    // Example: shift = 12.34567 is written as 12.346.
                    header.bss_vhel = System.Math.Round(shift, 3);


                    if (!oFits.WriteMemory2BeSS(ap, working_path, nom_out, header))
                        return -1;

                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + filein + " n'est pas trouvé.");
                    return -1;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex.Message);
                return -1;
            }
            return 0;
        }




        /// <summary>
        /// .dat version of the Doppler shift. It loads with ChargeSpectre, resamples column 1 of
        /// o_File.spectre in place, fills the edge and saves to nom_out.dat; it returns 0 or -1.
        /// </summary>
        public int ShiftSpectral2(string working_path, string nom_in, string nom_out, double shift, System.Windows.Forms.TextBox txtOut)
        {


            try
            {
                // spectre d'entrée :
                var filein = working_path + nom_in + ".dat";


                var o_File = new FileIO();
                var oMath = new MathUtil();

                if (System.IO.File.Exists(filein))
                {
                    // A - lecture des données
                    var nn = 0;
                    if (o_File.ChargeSpectre(filein, 2, ref nn) != 0)
                        return -1;
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + filein + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();


                    var cc = 299792.458;

                    // Vecteur Y
                    var x = new double[nn];
                    // Copies of both columns are needed because column 1 is overwritten during
                    // resampling, while the spline must keep the original values.
                    var y1 = new double[nn];
                    var b = new double[nn];
                    var c = new double[nn];
                    var d1 = new double[nn];

                    for (var i = 0; i < nn; i++)
                    {
                        x[i] = o_File.spectre[i, 0];
                        y1[i] = o_File.spectre[i, 1];
                    }

                    var ier = oMath.spline(nn, x, y1, b, c, d1);

                    var xshift = 0.0;
                    for (var i = 0; i < nn; i++)
                    {
                        xshift = shift / cc * o_File.spectre[i, 0];
                        var r = o_File.spectre[i, 0] - xshift;
                        double y = oMath.seval(nn, r, x, y1, b, c, d1);
                        o_File.spectre[i, 1] = y;
                    }

                    // Column 0 is never modified, so the spacing is computed from the original
                    // wavelengths.
                    double inc = (o_File.spectre[nn - 1, 0] - o_File.spectre[0, 0]) / (nn - 1);
                    var npix = (int)(System.Math.Abs(xshift) / inc) + 1;

                    if (xshift > 0)
                        for (var i = 0; i < npix; i++)
                            o_File.spectre[i, 1] = o_File.spectre[npix, 1];
                    else
                        for (var i = nn - npix; i < nn; i++)
                            o_File.spectre[i, 1] = o_File.spectre[nn - npix - 1, 1];

                    var fileout = working_path + nom_out + ".dat";
                    o_File.SauveSpectre(fileout, nn);
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + fileout + "\r\n";
                    txtOut.Text = txtOut.Text + "Ok \r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + filein + " n'est pas trouvé.");
                    return -1;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex.Message);
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Bool overload of the .dat Doppler shift with no logging; it returns false on a missing
        /// file, load failure or exception.
        /// </summary>
        public bool ShiftSpectral2(string path, string nom_in, string nom_out, double shift)
        {


            try
            {
                // spectre d'entrée :
                var filein = path + nom_in + ".dat";


                var o_File = new FileIO();
                var oMath = new MathUtil();

                if (System.IO.File.Exists(filein))
                {
                    // A - lecture des données
                    var nn = 0;
                    // A load failure returns false silently, unlike the missing-file case, which
                    // shows a message.
                    if (o_File.ChargeSpectre(filein, 2, ref nn) != 0)
                        return false;


                    var cc = 299792.458;

                    // Vecteur Y
                    var aw1 = new double[nn];
                    var aint = new double[nn];
                    var b = new double[nn];
                    var c = new double[nn];
                    var d1 = new double[nn];

                    for (var i = 0; i < nn; i++)
                    {
                        aw1[i] = o_File.spectre[i, 0];
                        aint[i] = o_File.spectre[i, 1];
                    }

                    var ier = oMath.spline(nn, aw1, aint, b, c, d1);

                    var xshift = 0.0;
                    for (var i = 0; i < nn; i++)
                    {
                        xshift = shift / cc * o_File.spectre[i, 0];
                        var r = o_File.spectre[i, 0] - xshift;
                        double y = oMath.seval(nn, r, aw1, aint, b, c, d1);
                        o_File.spectre[i, 1] = y;
                    }

                    double inc = (o_File.spectre[nn - 1, 0] - o_File.spectre[0, 0]) / (nn - 1);
                    var npix = (int)(System.Math.Abs(xshift) / inc) + 1;

                    if (xshift > 0)
                        for (var i = 0; i < npix; i++)
                            o_File.spectre[i, 1] = o_File.spectre[npix, 1];
                    else
                        for (var i = nn - npix; i < nn; i++)
                            o_File.spectre[i, 1] = o_File.spectre[nn - npix - 1, 1];

                    var fileout = path + nom_out + ".dat";
                    o_File.SauveSpectre(fileout, nn);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + filein + " n'est pas trouvé.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Resamples a FITS spectrum onto an evenly spaced radial-velocity grid around the rest
        /// wavelength lambda0 and writes a two-column .dat file. Column 0 holds the velocity in
        /// km/s and column 1 the interpolated intensity. inversion reverses the order and negates
        /// the velocities. It returns 0 or -1.
        /// </summary>
        public int ConvertRV(string working_path, string nom_in, string nom_out, double lambda0, double increment, bool inversion, System.Windows.Forms.TextBox txtOut)
        {
            #region Convertion du spectre en vitesses radiales
            try
            {
                var filein = working_path + nom_in + Global.FITS;


                var o_File = new FileIO();
                var oMath = new MathUtil();

                if (System.IO.File.Exists(filein))
                {
                    // A - lecture des données
                    var nn = 0;
                    // The spectrum is read from FITS into o_File.spectre, while the output is
                    // written as .dat.
                    if (o_File.ChargeSpectreFits(filein, ref nn) != 0)
                        return -1;
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + filein + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();


                    var cc = 299792.458;

                    // Vecteur Y
                    var x = new double[nn];
                    var y1 = new double[nn];
                    var b = new double[nn];
                    var c = new double[nn];
                    var d = new double[nn];

                    for (var i = 0; i < nn; i++)
                    {
                        x[i] = o_File.spectre[i, 0];
                        y1[i] = o_File.spectre[i, 1];
                    }

                    var ier = oMath.spline(nn, x, y1, b, c, d);

                    // Velocity of the first and last wavelengths relative to lambda0: v = (λ −
                    // λ0)/λ0 × c. For λ0 = 6563 and a range 6553 to 6573, that is about ±457 km/s.
                    var vmin = ((o_File.spectre[0, 0] - lambda0) / lambda0 * cc);
                    var vmax = ((o_File.spectre[nn - 1, 0] - lambda0) / lambda0 * cc);

                    var n0 = 0;
                    // Counts the points of the non-positive side, starting at 0: with vmin = −25
                    // and increment = 10, the values 0, −10 and −20 give n0 = 3.
                    for (var j = 0.0; j > vmin; j = j - increment)
                        n0++;


                    var n = n0;
                    // Adds the points of the positive side, starting one step above 0: with vmax =
                    // 25, the values 10 and 20 bring n to 5.
                    for (var j = increment; j < vmax; j = j + increment)
                        n++;

                    var ap = new double[n, 2];

                    // Fills the non-positive side backwards from index n0 − 1, so the array ends
                    // up ascending. In the example, 0 goes to index 2, −10 to index 1 and −20 to
                    // index 0.
                    var kk = 0;
                    var dx = 0.0;
                    while (dx > vmin)
                    {
                        // Converts each velocity back to a wavelength with λ = λ0 (1 + v/c) to
                        // sample the spline.
                        var d0 = lambda0 + dx / cc * lambda0;
                        ap[n0 - kk - 1, 0] = dx;
                        // Velocities whose wavelength falls on or outside the input range keep
                        // intensity 0, the array's default, instead of being extrapolated.
                        if ((d0 > o_File.spectre[0, 0]) && (d0 < o_File.spectre[nn - 1, 0]))
                        {
                            double ddd = oMath.seval(nn, d0, x, y1, b, c, d);
                            ap[n0 - kk - 1, 1] = ddd;
                        }

                        dx = dx - increment;
                        kk++;
                    }
                    // The positive side continues from kk = n0, the index right after velocity 0,
                    // and uses the same loop conditions as the count above, so it fills exactly up
                    // to n.
                    dx = increment;
                    while (dx < vmax)
                    {
                        var dd0 = lambda0 + dx / cc * lambda0;
                        ap[kk, 0] = dx;
                        if ((dd0 > o_File.spectre[0, 0]) && (dd0 < o_File.spectre[nn - 1, 0]))
                        {
                            double ddd = oMath.seval(nn, dd0, x, y1, b, c, d);
                            ap[kk, 1] = ddd;
                        }
                        dx = dx + increment;
                        kk++;
                    }


                    o_File.spectre = new double[n, 2];
                    // Without inversion the grid is copied as is. With inversion, rows are taken
                    // from the end and the velocity is negated, so the output stays ascending;
                    // −20, …, 20 becomes −20, …, 20 with the intensities mirrored.
                    if (!inversion)
                    {
                        for (var i = 0; i < n; i++)
                        {
                            o_File.spectre[i, 0] = ap[i, 0];
                            o_File.spectre[i, 1] = ap[i, 1];
                        }
                    }
                    else
                    {
                        for (var i = 0; i < n; i++)
                        {
                            o_File.spectre[i, 0] = -ap[n - i - 1, 0];
                            o_File.spectre[i, 1] = ap[n - i - 1, 1];
                        }
                    }

                    var fileout = working_path + nom_out + ".dat";
                    o_File.SauveSpectre(fileout, n);
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + fileout + "\r\n";
                    txtOut.Text = txtOut.Text + "Ok. \r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + filein + " n'est pas trouvé.");
                    return -1;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex.Message);
                return -1;
            }
            #endregion

            return 0;
        }



        #region bass2

        /// <summary>
        /// Returns the phase in [0, 1) of date jd for an epoch j0 and a period. Example: jd = 10.5,
        /// j0 = 0, period = 4 gives 10.5 % 4 = 2.5, so phase 0.625.
        /// </summary>
        public double compute_phase(double jd, double j0, double period)
        {

            var jd_0 = jd - j0;
            jd_0 = jd_0 % period;
            jd_0 = jd_0 / period;
            // The C# % operator keeps the sign of the dividend, so dates before j0 give a negative
            // fraction that is wrapped: jd = −1 gives −0.25, which becomes 0.75.
            if (jd_0 < 0.0) jd_0 = 1.0 + jd_0;

            return (jd_0);

        }

        /// <summary>
        /// Models atmospheric transmission from lambda1 to lambda2 in steps of pas, all in
        /// Ångström. It uses site altitude alt in metres, source elevation hauteur in degrees and
        /// aerosol optical depth aod. It writes four FITS curves: the total and the Rayleigh, ozone
        /// and aerosol parts. It returns false on a failed save or an exception.
        /// </summary>
        public bool ComputeExtinction(double lambda1, double lambda2, double pas, double alt, double hauteur, double aod, string path, string fichier, System.Windows.Forms.TextBox txtOut)
        {

            try
            {
                // The formulas below work in kilometres and microns, so altitude is divided by
                // 1000 and the wavelengths by 10000 (6563 Å becomes 0.6563 µm).
                var alt_m = alt / 1000.0;
                lambda1 = lambda1 / 10000.0;
                lambda2 = lambda2 / 10000.0;
                pas = pas / 10000.0;
                // Swapping lets the caller pass the bounds in either order; the grid always
                // ascends.
                if (lambda1 > lambda2)
                {
                    var xtp = lambda1;
                    lambda1 = lambda2;
                    lambda2 = xtp;
                }


                var fileName = path + fichier + Global.FITS;
                var fileName_r = path + fichier + "_rayleigh" + Global.FITS;
                var fileName_o = path + fichier + "_ozone" + Global.FITS;
                var fileName_a = path + fichier + "_aerosol" + Global.FITS;


                var npas = 0;

                // Counts the grid points with the same floating-point loop used to fill them, so
                // the array size matches the fill loop exactly.
                for (var ii = lambda1; ii <= lambda2; ii += pas)
                    npas += 1;

                // Each array holds the wavelength in Å in row 0 and the transmission in row 1, one
                // column per grid point.
                var awarray = new double[2, npas];
                var awarray_r = new double[2, npas];
                var awarray_a = new double[2, npas];
                var awarray_o = new double[2, npas];

                var o_Fits = new FileIO();

                npas = 0;
                for (var ii = lambda1; ii <= lambda2; ii += pas)
                {
                    var aw = ii * 10000.0;
                    // x is squared in the Rayleigh term; the Rayleigh extinction also falls with
                    // altitude through the exp(−alt_m / 7.996) factor.
                    var x = 0.23465 + 107.6 / (146 - Math.Pow(ii, -2)) + 0.93161 / (41 - Math.Pow(ii, -2));
                    // extinction Rayleigh
                    var kr = 0.0094977 * Math.Pow(ii, -4) * Math.Exp(-alt_m / 7.996) * x * x;

                    // The ozone term peaks where ii equals 0.59 µm and decays exponentially on
                    // both sides; kO3_m converts it to magnitudes.
                    var so2 = Math.Exp(-15 * Math.Abs(ii - 0.59));
                    var kO3 = 0.14 * so2;
                    var kO3_r = Math.Exp(-0.14 * kO3);
                    var kO3_m = -2.5 * Math.Log10(kO3_r); // kO3 en magnitudes focntion

                    // extinction Schumann
                    var s_schu = 0.0;
                    var KSO = 0.0;
                    // extinction fonction gaussienne centrée à 0.175 micron
                    var OSch = 0.3;

                    // The Schumann term is added only below 0.365 µm; above it s_schu stays 0.
                    if (ii < 0.365)
                    {
                        KSO = 24700 * Math.Exp(-Math.Pow(ii - 0.175, 2) / 2.0e-3);
                        s_schu = 1.11 * OSch * KSO;
                    }

                    // extinction totale à alt
                    var kO3S = kO3_m + s_schu;
                    // Aerosol extinction in magnitudes: 2.5 log10(exp(aod × (λ/0.55)^−1.3)), which
                    // equals about 1.086 × aod at 0.55 µm.
                    var ktot_r = 2.5 * Math.Log10(Math.Exp(aod * (Math.Pow((ii / 0.55), (-1.3)))));
                    var ktot = ktot_r + kO3S + kr;

                    // application éq. Forster
                    var hh = 90.0 - hauteur;
                    // hh is the zenith distance in degrees, converted to radians. m follows from
                    // it: at hauteur = 90, cos(hp) = 1 and m ≈ 1.
                    var hp = (Math.PI / 180.0) * hh;
                    var m = 1.0 / (Math.Cos(hp) + 0.025 * Math.Exp(-11 * Math.Cos(hp)));
                    // fonction Forster (1829)
                    var f = Math.Pow(10.0, (-0.4 * m * ktot));
                    // Each extinction in magnitudes becomes a transmission 10^(−0.4 m k). For
                    // example, k = 0.1 at m = 1 gives about 0.912. The ozone curve includes the
                    // Schumann term.
                    var f_aod = Math.Pow(10.0, (-0.4 * m * ktot_r));
                    var f_o3 = Math.Pow(10.0, (-0.4 * m * kO3S));
                    var f_r = Math.Pow(10.0, (-0.4 * m * kr)) ;

                    // All four curves share the same wavelength row, so they line up point for
                    // point.
                    awarray[0, npas] = aw;
                    awarray[1, npas] = f;

                    awarray_r[0, npas] = aw;
                    awarray_r[1, npas] = f_r;

                    awarray_a[0, npas] = aw;
                    awarray_a[1, npas] = f_aod;

                    awarray_o[0, npas] = aw;
                    awarray_o[1, npas] = f_o3;
                    npas++;
                }

                // The profile header is cleared once, before the four saves that share this
                // FileIO.
                o_Fits.clear_header_profil();

                txtOut.Text = txtOut.Text + "Ecriture du fichier : " + fileName + "\r\n";
                // Saves run in order (total, Rayleigh, ozone, aerosol), and the first failure
                // returns false, leaving the earlier files already written.
                if (!o_Fits.SauveSpectreFits(fileName, awarray))
                    return false;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                txtOut.Text = txtOut.Text + "Ecriture du fichier : " + fileName_r + "\r\n";

                if (!o_Fits.SauveSpectreFits(fileName_r, awarray_r))
                    return false;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                txtOut.Text = txtOut.Text + "Ecriture du fichier : " + fileName_o + "\r\n";

                if (!o_Fits.SauveSpectreFits(fileName_o, awarray_o))
                    return false;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                txtOut.Text = txtOut.Text + "Ecriture du fichier : " + fileName_a + "\r\n";

                if (!o_Fits.SauveSpectreFits(fileName_a, awarray_a))
                    return false;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();


                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }
            // Reached only after all four files are written.
            return true;
        }








        #endregion
    }
}
