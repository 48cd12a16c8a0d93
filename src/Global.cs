/*
 * Holds settings shared across the program as public static fields that any code can read and
 * overwrite. It also declares plain structs that group related values: an image buffer, header
 * fields for spectral profiles and 2D images, reduction parameter sets, and saved control
 * positions and sizes used when the window is resized. Each struct is a value type, so assigning
 * one copies its numbers and string references, while its arrays stay shared between the copies. A
 * default instance has zeros, false and null strings, not empty strings.
 */
using System;

namespace dalsavan
{
    //------------------------------------------
    // Valeurs communes a tout le programme
    //------------------------------------------
    public static class Global
    {
        /// <summary>
        /// The handlers compare it with == "FR", so the test is case-sensitive and "fr" selects
        /// English.
        /// </summary>
        public static string LANGUE = "FR";         // "FR" ou autre (anglais)
        /// <summary>
        /// The value includes the leading dot.
        /// </summary>
        public static string FITS = ".fit";         // extension des fichiers FITS (".fit" ou ".fits")
        /// <summary>
        /// Used as the caption of the warning message boxes.
        /// </summary>
        public static string APPLICATION = "i-Spec";
        public static string VERSION = "";
        /// <summary>
        /// Both paths start empty and stay so until something assigns them at run time.
        /// </summary>
        public static string DATABASE = "";         // repertoire des bases de donnees
        public static string WORKING_PATH = "";     // repertoire de travail
        /// <summary>
        /// 32767 equals short.MaxValue, the largest signed 16-bit value.
        /// </summary>
        public static int PIXEL_SATURE = 32767;     // niveau de saturation d'un pixel
    }

    // Image 2D en memoire
    public struct IMAGE
    {
        /// <summary>
        /// Copying an IMAGE copies only the reference to pic, so both copies read and write the
        /// same pixels.
        /// </summary>
        public int[] pic;
        public int imax, jmax;
        public string date;
        public double jd;
        public double exposure;
        public int sh, sb;
    }

    // Entete d'un profil spectral (format BeSS)
    public struct FITS
    {
        /// <summary>
        /// The struct has the same name as the string field Global.FITS: Global.FITS is the
        /// extension, and plain FITS is this type.
        /// </summary>
        public int bitpix, naxis, naxis1, naxis2;
        public double crval1, cdelt1, crpix1;
        public string objname, date_obs;
        public double exptime;
        public string bss_inst, bss_site, bss_typical_resolution, bss_resolution, bss_wave_resolution;
        public double resolution;
        /// <summary>
        /// In a default instance these strings are null, so any code that formats them has to set
        /// or test each one first.
        /// </summary>
        public string observer, cunit1, ctype1, bunit, btype, o_cal, s_cal;
        public int q_cal;
        public string origin;
        public double bss_vhel;
        public string bss_cosm, bss_tell, bss_norm, bss_ord, version, comment1, comment2;
        public string objra, objdec;
        public double objbmag, objvmag;
        public string sptype;
        public double objrv, jd_mid, jd_obs, jd_hel;
        public string exptime2;
        public double longitude, latitude, altitude;
    }

    // Entete d'une image 2D
    public struct FITS_2D
    {
        public int bitpix, naxis, naxis1, naxis2;
        public double bscale, bzero;
        public int bin1, bin2;
        public string date_obs, date_end;
        public double exptime;
        public string objname, observer, telescop, swcreate, sitename, sitelong, sitelat, siteelev, comment1, comment2;
    }

    // Parametres d'un traitement standard
    public struct PARAM
    {
        public int pos_y, wide_y;
        public double coef_dark, slant, tilt, lambda1, lambda2, radius;
        public string path, path_calib;
    }

    public struct STANDARD_PARAM
    {
        /// <summary>
        /// Strings here are null and numbers zero until assigned, since a struct has no field
        /// initialisers.
        /// </summary>
        public string path, objet, reponse_name, atmophere_name;
        public int nombre, pos_y, wide_y;
        public double slant, tilt, lambda1, lambda2, radius;
    }

    // Description d'un ordre eShel
    public struct ORDRE
    {
        public int flag;
        public int min_x, max_x;
        public int pos_y;
        /// <summary>
        /// The arrays are null until allocated, and copying an ORDRE shares them rather than
        /// duplicating them.
        /// </summary>
        public double[] poly_order;
        public double rms_order;
        public double slant;
        public double[] a;
        public double[] position_lines;
        public int nb_lines;
        public double rms_calib_spec;
        public double central_lambda, disp, fwhm;
    }

    // Parametres de la reduction eShel
    public struct ESHEL
    {
        public int imax, jmax, sh, sb;
        public int min_order, max_order, ordre_ref, ordre_ref_y;
        public int wide_y, bordure, box_search, calib_degre, spline_degre, crop_y, m;
        public double alpha, gamma, focale, pixel, delta_pos_x, resolution;
        public double lambda_ref, thar_ref_x;
        public double lambda1, lambda2, lambda3;
        public int ordre1, ordre2, ordre3;
        public double coef_sigma, gain, RON, opt_coef, seuil_ordre;
        public int iter_sigma, nb_iter, median_filter_kernel_size;
        public int cosmic_ray;
        /// <summary>
        /// In a default instance every one of these options is false.
        /// </summary>
        public bool bin_opt, compute_order_mergin, median_filter, smooth_blaze, sum_before, test3;
    }

    public struct ESHEL_PARAM
    {
        public string nom_generique, nom_objet, nom_offset, nom_dark, nom_flat, nom_thar, nom_tung, nom_led;
        public string nom_cosmetique, nom_atmosphere, reponse;
        public string instrument, observatoire, observateur;
        public double longitude, latitude, altitude;
        public int nb;
        public double AOD, temperature, la1, la2, shift_RV, decalage;
        /// <summary>
        /// Every one of these flags starts false in a default instance.
        /// </summary>
        public bool atmo_auto, auto_ordres, bin_opt, compute_order_merging, cosmique, flag_add_nom_observateur;
        public bool flag_norme, flag_RV, median_filter, per_order, sigma_clipping, smooth_blaze, sum_before, test, test2;
        public string resolution;
    }

    public struct VHIRES_PARAM
    {
        public string nom_generique, nom_objet, nom_offset, nom_dark, nom_flat, nom_thar, nom_tung, nom_cosmetique, nom_reponse;
        public string instrument, observatoire, observateur;
        public double longitude, latitude, altitude;
        public int nb, binning;
        public double pixel_size, ref_lambda, ref_x, ref_y, decalage, vitesse_radiale;
        public int mode_median, force_cosmique;
        public bool compute_CCF, cosmique, div_tung, mode_verif, normalisation;
    }

    // Positions et tailles des controles (redimensionnement de la fenetre)
    public struct REZISE_CALIB
    {
        /// <summary>
        /// Point and Size are value types, so these fields hold snapshots of positions and sizes,
        /// not live links to the controls.
        /// </summary>
        public System.Drawing.Point pos_Tab, pos_trackBarShBis, pos_trackBarSbBis, pos_hScrollBarBis, pos_vScrollBarBis;
        public System.Drawing.Size size_Tab, size_trackBarShBis, size_trackBarSbBis, size_hScrollBarBis, size_vScrollBarBis;
        public System.Drawing.Point panel_Etalonnage1, panel_Etalonnage2, panel_Etalonnage3, panel_Etalonnage4;
    }

    public struct REZISE_IMAGE
    {
        public System.Drawing.Point pos_trackBarSh, pos_trackBarSb, pos_btnSaveImage, pos_btn_header_2D, pos_btnComputeFWHM, pos_btnComputeStat;
        public System.Drawing.Point pos_btnComputeTilt, pos_btnComputeSlant, pos_btnComputePSF, pos_groupXY, pos_lbl_Domaine, pos_lblDispSh, pos_lblDispSb;
        public System.Drawing.Point pos_txtRangeMax, pos_txtRangeMin, pos_hScrollBar, pos_vScrollBar;
        /// <summary>
        /// Updating a control from these values needs an explicit assignment back to its Location
        /// or Size.
        /// </summary>
        public System.Drawing.Size size_trackBarSh, size_trackBarSb, size_hScrollBar, size_vScrollBar, size_picDisplay;
        public System.Drawing.Point panel_Image3, panel_Image4;
    }

    public struct REZISE_PROFIL
    {
        public System.Drawing.Point panel_Profil1, panel_Profil2, pos_hScrollNorm;
        public System.Drawing.Size size_hScrollNorm, size_picPlot3;
    }
}
