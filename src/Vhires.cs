/*
 * Reduces a set of echelle object frames into wavelength-calibrated, one-dimensional spectra, one
 * per diffraction order. Process_Vhires checks that every input exists, loads optional per-order
 * response curves, preprocesses the frames and derives exposure and mid-exposure dates. It then
 * locates each order on the tungsten frame, rectifies and extracts the tungsten, ThAr and object
 * spectra, and calibrates wavelengths from ThAr line lists. After response division and scaling,
 * it sums the objects and writes one FITS file per order. The tungsten pass of each order must
 * come first: its fitted trace and rectified image are reused for the ThAr and object extractions.
 * The first calibration call fixes a spectrum length that all later orders and frames share.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using System.Globalization;

namespace dalsavan
{
	/// <summary>
	/// Holds no fields; every method creates the helper objects it needs. Process_Vhires is the
	/// entry point, and the other methods are steps it calls in a fixed order.
	/// </summary>
	class Vhires
	{
		/// <summary>
		/// Returns true only after every order has been written. It returns false, usually after a
		/// message box, on any missing file, failed load or write, failed fit, user stop or
		/// exception. The ref outputs are written as a side effect: header, the calibration
		/// coefficients A0–A4, the line lists, nom_sortie and, with CCF only, the quick_* values.
		/// Progress text is appended to txtOut throughout.
		/// </summary>
		public bool Process_Vhires(string path, VHIRES_PARAM param, ref FITS_2D header, 
			ref string gen_out2, bool del_tempo_file, bool flag_interpol, ref double[] liste_lambda, ref double[] liste_position,
			ref double A0, ref double A1, ref double A2, ref double A3, ref double A4, 
			bool FlagAddObserver, ref string nom_sortie, ref double quick_jd, ref double quick_rv1, ref double quick_rv2,
			bool flag_median, System.Windows.Forms.TextBox txtOut)
		{
			// Any exception raised in the whole pipeline lands in the catch at the end, which
			// shows it and returns false.
			try
			{
				// ORDRES UTILISES
				int min_ordre = 24;
				// Orders 24 to 41 inclusive are processed, 18 in all. Per-order arrays are indexed
				// by order_num - min_ordre, so order 24 maps to 0 and order 41 to 17.
				int max_ordre = 41;
				// 136.2 pixels sur le capteur de 15 microns (correspond à 5 angstrom)
				// 72.64 pixels sur le capteur de 15 microns (correspond à 2.67 angstrom)
				// 54.48 pixels sur le capteur de 15 microns (correspond à 2 angstrom)
				// 9.08 pixels sur le capteur de 15 microns (correspond à 1/3-eme d'angstrom)
				double focale = 328;		// En mm
				double pixel_size = param.pixel_size;
				int mode_median = param.mode_median;
				// Pixel distances are quoted for a reference scale and converted by the factor 1 /
				// pixel_size * focale / 450. For example, pixel_size 15 gives 136.2 / 15 * 328 /
				// 450 = 6.62, and adding 0.5 then truncating gives 7 rows.
				int wide_binning = (int)(136.2 / pixel_size * focale / 450.0 + 0.5);
				// Set to true here, so the black-body scaling block inside the object loop always
				// runs.
				bool flag_conserve_energie = true;
				// Passed to extract_order_vhires in its mode_interpol slot, so
				// translate_col_vhires always uses its mode 3 (cubic) branch.
				int deg_polynome_fond = 3;
				// Offset, dark, PRNU, cosmetic and response files are looked up under path +
				// calib_directory. The tungsten and ThAr frames are read from path itself.
				string calib_directory = "calib\\";
				// -----------------------------------

				Processing processing = new Processing();
				// This FileIO instance is shared: response curves are read through fits.spectre
				// after ChargeSpectre, and it also reads headers and deletes temporary files.
				FileIO fits = new FileIO();

				// ref_x is the X reference handed to calib_file_vhires as the reference position;
				// ref_y is truncated to an integer row.
				double ref_x = param.ref_x;						
				int ref_y = (int)param.ref_y;					
				// Inverted flag: when param.mode_verif is true this local is false. That enables
				// the summed preprocessing, the intermediate tung/calib/object files and the 2D
				// copy.
				bool mode_verif = !param.mode_verif;

				IMAGE image;
				// Starts as an empty image; LoadImage and readFitsHeader fill it later.
				image.pic = null; image.date = null; image.imax = image.jmax = 0; image.jd = image.exposure = 0; image.sh = (int)65535/2; image.sb = 0;
				// Numbered input frames are named generic_name + 1, generic_name + 2, and so on,
				// up to param.nb.
				string generic_name = param.nom_generique.Trim();

				// -------------------------------------------------------
				// Verification de la presence des fichiers
				// -------------------------------------------------------
				string fname;
				// These two buffers are reallocated for each order: one for the response division
				// of a single spectrum, one for the summed output.
				double[,] orderToBeFlattenedFromBlaze = null, orderToBeFlattenedFromCalib = null;

				// -------------------------------------------
				if( param.nb < 1 )
				{
					// Pré-traitement
					FileIO fc = new FileIO();
					// When no frame count is given, the single un-numbered image generic_name is
					// loaded here.
					fname = path + generic_name + Global.FITS;
					if( ! fc.LoadImage(fname, ref image, ref header) ) return false;
					// The image is rewritten as "@@1" so the numbered-frame code below handles it
					// like a one-frame series.
					fname = path + "@@1" + Global.FITS;
					if( ! fc.writeFits32(fname, image, header) ) return false;
					
					// From here on the run behaves as one frame named "@@1". Note that param is
					// modified.
					param.nb = 1;
					generic_name = "@@";
				}
				// Each numbered frame must exist; the first missing one stops the run before any
				// processing.
				for (int image_num = 1; image_num <= param.nb; image_num++) 
				{
					fname = path + generic_name + image_num.ToString() + Global.FITS;
					if( !File.Exists(fname) )  
					{
						if (Global.LANGUE == "FR")
							MessageBox.Show("Le fichier image d'entrée " + fname + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
						else
							MessageBox.Show("Image input file " + fname + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
						return false;
					}
				}

				// Offset, dark and PRNU frames are mandatory and live in the calibration
				// subfolder.
				fname = path + calib_directory + param.nom_offset + Global.FITS;
				if (!File.Exists(fname))
				{
					if (Global.LANGUE == "FR")
						MessageBox.Show("Le fichier offset " + fname + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					else
						MessageBox.Show("The offset file " + fname + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false;
				}
				fname = path + calib_directory + param.nom_dark + Global.FITS;
				if (!File.Exists(fname))
				{
					if (Global.LANGUE == "FR")
						MessageBox.Show("Le fichier dark " + fname + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					else
						MessageBox.Show("The dark file " + fname + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false;
				}
				fname = path + calib_directory + param.nom_flat + Global.FITS;
				if (!File.Exists(fname))
				{
					if (Global.LANGUE == "FR")
						MessageBox.Show("Le fichier PRNU " + fname + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					else
						MessageBox.Show("The PRNU file " + fname + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false;
				}
				// Tungsten and ThAr frames are mandatory and are looked up directly under path.
				fname = path + param.nom_tung + Global.FITS;
				if( !File.Exists(fname) )  
				{
					if (Global.LANGUE == "FR")
						MessageBox.Show("Le fichier tungstène " + fname + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					else
						MessageBox.Show("The tungsten file " + fname + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false;
				}
				fname = path + param.nom_thar + Global.FITS;
				if( !File.Exists(fname) )  
				{
					if (Global.LANGUE == "FR")
						MessageBox.Show("Le fichier Thorium-Argon " + fname + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					else
						MessageBox.Show("The Thorium-Argon file " + fname + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false;
				}
				// The cosmetic list is optional: it is checked only when a name is given, and it
				// uses the ".lst" extension.
				if( param.nom_cosmetique.Trim().Length != 0 )
				{
					fname = path + calib_directory + param.nom_cosmetique.Trim() + ".lst";
					if( !File.Exists(fname) )  
					{
						if (Global.LANGUE == "FR")
							MessageBox.Show("Le fichier de correction cosmétique " + fname + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
						else
							MessageBox.Show("The cosmetic file correction file " + fname + " is not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
						return false;
					}
				}

				// ---------------------------------------------
				// Vérification de la présence des fichiers réponses
				// ---------------------------------------------
				bool[] order_ok = new bool[max_ordre - min_ordre + 1];
				// One array per order number from 22 to 41. The loop below only visits min_ordre
				// to max_ordre, so only those can be filled.
				double[,] reponse22 = null, reponse23 = null, reponse24 = null, reponse25 = null, reponse26 = null;
				double[,] reponse27 = null, reponse28 = null, reponse29 = null, reponse30 = null, reponse31 = null;
				double[,] reponse32 = null, reponse33 = null, reponse34 = null, reponse35 = null, reponse36 = null;
				double[,] reponse37 = null, reponse38 = null, reponse39 = null, reponse40 = null, reponse41 = null;
				// Response files are named nom_reponse + order number + ".dat" in the calibration
				// folder. A missing file is not an error.
				for (int order_num = min_ordre; order_num <= max_ordre; order_num++) 
				{
					int n = 0;	

					fname = path + calib_directory + param.nom_reponse.Trim() + order_num.ToString() + ".dat";
					if( !File.Exists(fname) )  
					{
						order_ok[order_num - min_ordre] = false;
						continue;
					}
					order_ok[order_num - min_ordre] = true;

					if (Global.LANGUE == "FR")
						txtOut.Text = txtOut.Text + "Réponse pour ordre " + order_num.ToString() + Environment.NewLine;
					else
						txtOut.Text = txtOut.Text + "Response for order " + order_num.ToString() + Environment.NewLine;

					// Reads two columns into fits.spectre and n rows into n; a nonzero return
					// aborts the run. Each order gets its own copy, taken before the next load
					// through the same fits object.
					if( fits.ChargeSpectre(fname, 2, ref n) != 0 ) return false;
					// The if/else chain routes the loaded curve to the array for that order
					// number.
					if( order_num == 22 )
					{
						reponse22 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse22[i, 0] = fits.spectre[i, 0];
							reponse22[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 23 )
					{
						reponse23 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse23[i, 0] = fits.spectre[i, 0];
							reponse23[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 24 )
					{
						reponse24 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse24[i, 0] = fits.spectre[i, 0];
							reponse24[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 25 )
					{
						reponse25 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse25[i, 0] = fits.spectre[i, 0];
							reponse25[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 26 )
					{
						reponse26 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse26[i, 0] = fits.spectre[i, 0];
							reponse26[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 27 )
					{
						reponse27 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse27[i, 0] = fits.spectre[i, 0];
							reponse27[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 28 )
					{
						reponse28 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse28[i, 0] = fits.spectre[i, 0];
							reponse28[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 29 )
					{
						reponse29 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse29[i, 0] = fits.spectre[i, 0];
							reponse29[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 30 )
					{
						reponse30 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse30[i, 0] = fits.spectre[i, 0];
							reponse30[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 31 )
					{
						reponse31 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse31[i, 0] = fits.spectre[i, 0];
							reponse31[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 32 )
					{
						reponse32 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse32[i, 0] = fits.spectre[i, 0];
							reponse32[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 33 )
					{
						reponse33 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse33[i, 0] = fits.spectre[i, 0];
							reponse33[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 34 )
					{
						reponse34 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse34[i, 0] = fits.spectre[i, 0];
							reponse34[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 35 )
					{
						reponse35 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse35[i, 0] = fits.spectre[i, 0];
							reponse35[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 36 )
					{
						reponse36 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse36[i, 0] = fits.spectre[i, 0];
							reponse36[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 37 )
					{
						reponse37 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse37[i, 0] = fits.spectre[i, 0];
							reponse37[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 38 )
					{
						reponse38 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse38[i, 0] = fits.spectre[i, 0];
							reponse38[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 39 )
					{
						reponse39 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse39[i, 0] = fits.spectre[i, 0];
							reponse39[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 40 )
					{
						reponse40 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse40[i, 0] = fits.spectre[i, 0];
							reponse40[i, 1] = fits.spectre[i, 1];
						}
					}
					else if( order_num == 41 )
					{
						reponse41 = new double[n, 2];
						for (int i = 0; i < n; i++) 
						{
							reponse41[i, 0] = fits.spectre[i, 0];
							reponse41[i, 1] = fits.spectre[i, 1];
						}
					}
				}
				// -----------------------------------------
				// CORRECTION DU BIAS ET FICHIER OBJET BRUTE
				// -----------------------------------------
				int num_objet = param.nb;
				// Preprocessing turns every raw frame into a corrected frame "#1", "#2", and so
				// on; the extraction loop later reads those files back.
				if (Global.LANGUE == "FR")
					txtOut.Text = txtOut.Text + "Prétraitement..." + System.Environment.NewLine; 
				else
					txtOut.Text = txtOut.Text + "Preprocessing..." + System.Environment.NewLine; 
				// Moves the caret to the end and scrolls, so the latest line is visible. DoEvents
				// lets the form repaint during this long synchronous run. The same three-line
				// pattern recurs throughout.
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();
				Eshel eshel = new Eshel();
				for (int image_num = 1; image_num <= num_objet; image_num++) 
				{
					Application.DoEvents();
					// The stop flag is polled once per frame; a stop aborts the whole run with
					// false.
					if( Form1.StopPgm ) 
					{
						if (Global.LANGUE == "FR")
							txtOut.Text = txtOut.Text + "Arrêt utilisateur." + Environment.NewLine; 
						else
							txtOut.Text = txtOut.Text + "User stop." + Environment.NewLine; 
						txtOut.SelectionStart = txtOut.TextLength;
						txtOut.ScrollToCaret();
						Application.DoEvents();
						return false;
					}
					string nom_generique = generic_name + image_num.ToString();
					// Output name for the corrected frame. The extraction loop opens path + "#" +
					// h with the same numbering.
					string in_file = "#" + image_num.ToString();		// Va tous les chercher #1, #2,...
					in_file = in_file.ToLower();
					// Both branches run PreProcessingSingle, differing only in the cosmic-ray flag
					// passed (false or true). A failure in either returns false.
					if( ! param.cosmique ) 
					{
						if( eshel.PreProcessingSingle(path, calib_directory,
							nom_generique, param.nom_offset, param.nom_dark, 
							param.nom_flat, in_file, false, param.nom_cosmetique,
							(int)param.force_cosmique, image_num, ref header, txtOut) ) continue;
						else return false;
					}
					else
					{
						if( ! eshel.PreProcessingSingle(path, calib_directory,
							nom_generique, param.nom_offset, param.nom_dark, 
							param.nom_flat, in_file, true, param.nom_cosmetique,
							(int)param.force_cosmique, image_num, ref header, txtOut) ) return false;
					}
				}
				string general_name = generic_name;
				// With output enabled, all frames are also combined into "#sum". That file is
				// later copied as the 2D product.
				if( ! mode_verif )
				{
					// With no frames, the generic image is copied to "#-1" and treated as one
					// frame with prefix "#-".
					if( num_objet == 0 ) 
					{
						string fname1 = path + generic_name + Global.FITS;
						if( ! File.Exists(fname1) )
						{
							if (Global.LANGUE == "FR")
								MessageBox.Show("L'image  " + fname1 + " n'est pas trouvée.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Warning);
							else
								MessageBox.Show("The image  " + fname1 + " is not found.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Warning);
							return false;
						}
						string cp_fname1 = path + "#-1.fit";
						if (File.Exists(cp_fname1)) File.Delete(cp_fname1);
						File.Copy(fname1, cp_fname1);
						general_name = "#-";
						num_objet = 1;
					}
					if( ! eshel.PreProcessing(path, calib_directory,
						general_name, param.nom_offset, param.nom_dark, 
						param.nom_flat, "#sum", num_objet, false, (int)param.force_cosmique, ref header, txtOut) ) return false;
				}
				// Lire exposure time
				DateTime[] start_time = new DateTime[num_objet];
				double[] exposure_time = new double[num_objet];
				// Every raw frame header must give a date and a nonzero exposure; the first bad
				// header stops the run.
				for (int image_num = 0; image_num < num_objet; image_num++) 
				{
					start_time[image_num] = DateTime.Now;
					fname = path + generic_name + (image_num + 1).ToString() + Global.FITS;
					if( ! fits.readFitsHeader(fname, ref image) ) return false;
					if( image.date == null ) 
					{
						txtOut.Text = txtOut.Text + "Impossible de calculer la date automatiquement,\r\n";
						txtOut.Text = txtOut.Text + "l'entête des fichiers n'est pas compatible.\r\n";
						txtOut.SelectionStart = txtOut.TextLength;
						txtOut.ScrollToCaret();
						Application.DoEvents();
						return false;
					}
					if( image.exposure == 0 ) 
					{
						if (Global.LANGUE == "FR")
							MessageBox.Show("Le temps de pose est nul dans l'image " + fname + "\rou entête FITS non conforme (mot clef EXPTIME absent)", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
						else
							MessageBox.Show("The exposure tile is null in image " + fname + "\ror FITS header not valid (EXPTIME key not found)", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
						return false;
					}
					exposure_time[image_num] = image.exposure;
					// DateTime.Parse follows the current culture, so the header date must be
					// readable in that culture.
					start_time[image_num] = DateTime.Parse(image.date);
				}
				// Calcul de l'exposition complete
				double exposure_time2 = 0;
				DateTime start_date = DateTime.Now;
				DateTime end_date = DateTime.Now;
				// The first frame supplies the start date and the per-frame exposure. chaine
				// records the count, for example "3 x 300 s".
				fname = path + generic_name + "1" + Global.FITS;
				if( ! fits.readFitsHeader(fname, ref image) ) return false;
				if( image.date == null ) 
				{
					txtOut.Text = txtOut.Text + "Impossible de calculer la date automatiquement,\r\n";
					txtOut.Text = txtOut.Text + "l'entête des fichiers n'est pas compatible.\r\n";
					txtOut.SelectionStart = txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();
					return false;
				}
				string chaine = num_objet.ToString() + " x " + image.exposure.ToString() + " s";
				start_date = DateTime.Parse(image.date);
				exposure_time2 = image.exposure;
				// With several frames, the last frame's header gives the end date and its exposure
				// replaces exposure_time2.
				if( num_objet > 1 ) 
				{
					fname = path + generic_name + num_objet.ToString() + Global.FITS;		// Lire la date dans l'entête du dernier objet
					if( ! fits.readFitsHeader(fname, ref image) ) return false;
					end_date = DateTime.Parse(image.date);
					exposure_time2 = image.exposure;
				}
				// Only the Hours, Minutes and Seconds parts of the span are summed, then the last
				// exposure is added. Example: a 22:00:00 start, a 22:10:00 last frame and 300 s
				// give expo = 600 + 300 = 900 s.
				TimeSpan dt = end_date.Subtract(start_date);
				double ddd = dt.Hours;
				double ddm = dt.Minutes;
				double dds = dt.Seconds;
				double expo;
				if( num_objet == 1 ) expo = exposure_time2;
				else expo = (3600.0 * ddd + 60.0 * ddm + dds) + exposure_time2;

				// Calcul de la date de mi-pose
				start_date = start_date.AddHours(param.decalage);
				string sy = start_date.Year.ToString();
				string sM = start_date.Month.ToString();
				if( start_date.Month < 10.0 ) sM = "0" + sM;
				string sd = start_date.Day.ToString();
				if( start_date.Day < 10.0 ) sd = "0" + sd;
				double sh = start_date.Hour;
				double sm = start_date.Minute;
				double ss = start_date.Second;
				// Fraction of the day. Example: 22:30:00 gives 22.5 / 24 = 0.9375.
				double since_midnight = (sh + sm / 60.0 + ss / 3600.0) / 24.0;
				// Rounded to three decimals with the invariant culture, giving ".938". Removing
				// the point leaves "938".
				string decimale = since_midnight.ToString(".000", CultureInfo.InvariantCulture);
				decimale = decimale.Replace(".", "");
				// Day number followed by the fraction, for example "05.938". It is parsed back
				// further down to rebuild a DateTime.
				string date_day = sd + "." + decimale;
				string smonth = sM;
				string syear = sy;
				// Exposure text with at most one decimal. It is parsed back into dtiRes for the
				// FITS EXPTIME, with 0 as the fallback.
				string sexpo = expo.ToString("#.#");
				// The "s" format gives the sortable yyyy-MM-ddTHH:mm:ss form used as DATE-OBS.
				string date_fits = start_date.ToString("s");
				// Base name for the XML file. An object named "My Star" gives "_mystar_" +
				// YYYYMMDD + "_" + "938".
				string full_name = "_" + param.nom_objet.Replace(" ","").ToLower() + "_" + sy + sM + sd + "_" + decimale;

				// Calcul des dates Julienne : mi-pose et début de pose
				Vhelio vhelio = new Vhelio();
				// Adds half the total exposure to reach mid-exposure. For example, 900 s adds 450
				// / 86400 = 0.0052 day.
				double day_jd = start_date.Day + since_midnight + (expo / 2.0 / 86400.0);
				double jd = vhelio.date2jd(day_jd, start_date.Month, start_date.Year);
				// Julian day of the exposure start, without the half-exposure offset.
				double jd_start = vhelio.date2jd(start_date.Day + since_midnight, start_date.Month, start_date.Year);
				// Stays 0 and is written as the heliocentric Julian day in every output header.
				double rvh = 0;
				double myday = 0;
				int mymonth = 0, myyear = 0;
				// Converts the mid-exposure Julian day back to day, month and year, used only in
				// the final report.
				vhelio.jd2date(jd, ref myday, ref mymonth, ref myyear);

				// Ordre absolu des longueurs d'onde
				int[] lambda_order = new int[50];
				lambda_order[22] = 93;
				lambda_order[23] = 62;
				lambda_order[24] = 34;
				lambda_order[25] = 0;
				lambda_order[26] = -35;
				lambda_order[27] = -73;
				lambda_order[28] = -112;
				lambda_order[29] = -153;
				lambda_order[30] = -197;
				lambda_order[31] = -243;
				lambda_order[32] = -291;
				lambda_order[33] = -342;
				lambda_order[34] = -394;
				lambda_order[35] = -451;
				lambda_order[36] = -509;
				lambda_order[37] = -572;
				lambda_order[38] = -638;
				lambda_order[39] = -715;
				lambda_order[40] = -791;
				lambda_order[41] = -871;
				lambda_order[42] = -954;

						// -----------------------------------------
						// TUNGSTENE
						// -----------------------------------------
				FileIO fit1 = new FileIO();
				// One FileIO/IMAGE pair is reused for the tungsten, the ThAr, every object frame
				// and every FITS written below.
				IMAGE fitf1;
				fitf1.pic = null; fitf1.date = null; fitf1.imax = fitf1.jmax = 0; fitf1.jd = fitf1.exposure = 0; fitf1.sh = (int)65535/2; fitf1.sb = 0;
				fname = path + param.nom_tung + Global.FITS;
				if( ! fit1.LoadImage(fname, ref fitf1, ref header) ) return false;
				// The tungsten pixels are copied out because fitf1.pic is replaced by the next
				// LoadImage.
				int[] bias_tung = new int[fitf1.pic.Length];
				fitf1.pic.CopyTo(bias_tung, 0);
				int imax_tung = fitf1.imax;
				int jmax_tung = fitf1.jmax;


						// -----------------------------------------
						// FICHIER THAR
						// -----------------------------------------
				fname = path + param.nom_thar + Global.FITS;
				if( ! fit1.LoadImage(fname, ref fitf1, ref header) ) return false;
				int[] bias_thor = new int[fitf1.pic.Length];
				fitf1.pic.CopyTo(bias_thor, 0);
				// The ThAr frame must match the tungsten size exactly, because the same trace fit
				// and buffers serve both. Object frames are not compared here.
				if( (fitf1.imax != imax_tung) || (fitf1.jmax != jmax_tung) ) 
				{
					if (Global.LANGUE == "FR")
						MessageBox.Show("La taille (X = " + imax_tung.ToString() + ", Y = " + jmax_tung.ToString() + ") des images non compatible (tungstène vs ThorAr).", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
					else
						MessageBox.Show("Size (X = " + imax_tung.ToString() + ", Y = " + jmax_tung.ToString() + ") of images not compatible (tungsten vs ThorAr).", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false; 
				}
						// -----------------------------------------
						// FICHIER OBJET
						// -----------------------------------------
				// Ecriture header complet
				// -------------------------

				write_xml_vhires(path,
					full_name,
					param.nom_objet,
					param.instrument,
					param.observatoire,
					param.observateur,
					param.nom_generique,
					num_objet,
					param.nom_offset,
					param.nom_dark, 
					param.nom_flat, 
					param.nom_tung,
					param.nom_thar,
					param.nom_cosmetique,
					param.nom_reponse, 
					param.cosmique,
					(int)param.ref_x,
					(int)param.ref_y,
					param.decalage,
					param.pixel_size,
					param.ref_lambda,
					param.mode_median,
					param.binning);

				// ---------------------------------------------------
				// ----------- TRACE PRECISE DES ORDRES
				// ---------------------------------------------------
				for (int order_num = min_ordre; order_num <= max_ordre; order_num++) 
				{
					// Predicted row of the order. With pixel_size 15, ref_y 1000 and order 24
					// (offset 34), this gives 34 * 9.08 / 15 * 0.7289 + 1000 + 0.5, which
					// truncates to 1015.
					int pos_y = (int)(lambda_order[order_num] * 9.08 / pixel_size * focale / 450.0 + ref_y + 0.5);

					// 	Affine la position de l'ordre au centre de l'image pour affiner le fit
					// ---------------------------
					double ref_y_Module = 0;
					// Half-height of the centroid search: 4 rows when pixel_size is 15.
					int wide_y1 = (int)(72.64 / pixel_size * focale / 450.0 + 0.5);		
					// Measures the Y centroid of the tungsten light at the centre column within
					// pos_y ± wide_y1. The rounded result replaces the table entry, so
					// lambda_order now holds absolute rows for orders 24 to 41.
					eshel.calc_cdg_y(bias_tung, fitf1.imax, fitf1.jmax, fitf1.imax / 2, pos_y - wide_y1, pos_y + wide_y1, ref ref_y_Module);
					int pos_y_Module_Entier = (int)(ref_y_Module + 0.5);
					lambda_order[order_num] = pos_y_Module_Entier;
					if (Global.LANGUE == "FR")
						txtOut.Text = txtOut.Text + "Ordre : " + order_num.ToString() + "    Coordonnée Y de l'ordre : " + lambda_order[order_num].ToString() + System.Environment.NewLine;
					else
						txtOut.Text = txtOut.Text + "Order : " + order_num.ToString() + "    Order Y-coordinate : " + lambda_order[order_num].ToString() + System.Environment.NewLine;
					txtOut.SelectionStart = txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();
					// ------------------------------
				}

				// Hauteur des ordres extraits
				int crop_y = 2 * (lambda_order[24] - lambda_order[25]);
				// Degree of the trace polynomial, so A_ord_vhires holds three coefficients.
				int taille_x = 2;
				double[] A_ord_vhires = new double[taille_x + 1];	
				// Distance from the strip centre to the background bands: 9 rows when pixel_size
				// is 15.
				int sky_delta_y = (int)(136.2 / pixel_size * focale / 450.0 + 2.5);		// Fond de ciel

				// ------- correction de blaze (optimal extraction)
				txtOut.Text = txtOut.Text + "crop_y = " + crop_y + "\r\n";
				txtOut.Text = txtOut.Text + "sky_delta_y = " + sky_delta_y + "\r\n";
				txtOut.Text = txtOut.Text + "wide_binning = " + wide_binning + "\r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();
				
				// Boucle principale
				int nombrededossier = max_ordre-min_ordre+1;
				
				double resolution=0;
				// Placeholders only: calib_file_vhires replaces resultat2, and data_finale is
				// reallocated at the first object of the first order.
				double[,] resultat2 = new double[1, 1];
				double [,,,] data_finale = new double[1,1,1,1];
				int data_size = 0;
				int data_size2 = 0;

				double mydat = 1;
				// Display only. With crop_y 30 this prints 16, 7 and 25. The extraction itself
				// centres on jmax2 / 2, which is 15 for the same height.
				int imid = crop_y / 2 + 1;
				int imidm = imid - sky_delta_y;
				int imidp = imid + sky_delta_y;
				if (! mode_verif)		{
					if (Global.LANGUE == "FR")
					{
						txtOut.Text = txtOut.Text + "Coordonnée Y de la trace : " + imid.ToString() + System.Environment.NewLine;
						txtOut.Text = txtOut.Text + "Coordonnées Y calcul du fond : (" + imidm.ToString() + " , " + imidp.ToString() + ")" + System.Environment.NewLine;
					}
					else
					{
						txtOut.Text = txtOut.Text + "Trace Y-coordinate : " + imid.ToString() + System.Environment.NewLine;
						txtOut.Text = txtOut.Text + "Y-coordinates background computation : (" + imidm.ToString() + " , " + imidp.ToString() + ")" + System.Environment.NewLine;
					}
				}
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();	
									
				// For each order: fit the trace on the tungsten, extract the tungsten, then
				// extract the ThAr and each object frame with the same trace and the rectified
				// tungsten.
				for (int order_num = min_ordre; order_num <= max_ordre; order_num++) 
				{
					// Trace les zones a extraire
					if (! track_order_vhires(bias_tung, lambda_order[order_num], imax_tung, jmax_tung, wide_binning, taille_x, A_ord_vhires, order_num, txtOut)) return false;

					// Extrait le spectre TUNGSTENE
					int[] transpose_image1 = new int[imax_tung * crop_y];
					int[] transpose_image2 = new int[imax_tung * crop_y];
					// The spectrum spans columns 2 to imax - 2, so each profile array holds imax -
					// 3 points per row.
					int isup = imax_tung-2;
					int iinf = 2;
					double[,] spectre2 = new double[2, isup - iinf + 1];
					int numero_ordre = 0;
					// First overload: flag_sky is 1, so the l_sky background is used. flag_opt is
					// 0, so l_opt runs without a reference profile. Interpolation mode is 3
					// (cubic).
					if (! extract_order_vhires(bias_tung, imax_tung, jmax_tung,
						A_ord_vhires, lambda_order[order_num], sky_delta_y, wide_binning, 
						transpose_image1, imax_tung, crop_y, iinf, isup, 
						1, spectre2, numero_ordre, deg_polynome_fond, order_num, mode_median, pixel_size,
						focale, 
						txtOut)) return false;

					// Keeps the rectified tungsten strip; the ThAr and object extractions receive
					// it as their profile reference.
					transpose_image1.CopyTo(transpose_image2, 0);

					// Saves the rectified tungsten strip as tung_<order>.
					if (! mode_verif) 
					{
						// Ecriture du fichier tung
						fname = path + "tung_" + order_num.ToString() + Global.FITS;
						fitf1.pic = new int[transpose_image1.Length];
						transpose_image1.CopyTo(fitf1.pic, 0);
						fitf1.imax = imax_tung;
						fitf1.jmax = crop_y;
						if (! fit1.writeFits32(fname, fitf1, header)) return false;
						if (Global.LANGUE == "FR")
							txtOut.Text = txtOut.Text + "Sauvegarde image tungstène rectifiée : " + fname + System.Environment.NewLine; 
						else
							txtOut.Text = txtOut.Text + "Save rectified tungsten image : " + fname + System.Environment.NewLine; 
						txtOut.SelectionStart = txtOut.TextLength;
						txtOut.ScrollToCaret();
						Application.DoEvents();
					}
					// With degree 0 the write loops below output every point of the profile.
					int deg_polynome = 0;
					// Ecriture du fichier profil tung brut
					if (! mode_verif) 
					{
						fname = path + "tung_" + order_num.ToString() + ".dat";
						StreamWriter fich = new StreamWriter(fname);
						// Each line holds the column coordinate, then the intensity with up to
						// eight decimals.
						for (int i = deg_polynome; i < (spectre2.Length / 2 - deg_polynome); i++) 
						{
							string m = spectre2[0, i].ToString() + " " + spectre2[1, i].ToString("0.########");
							fich.WriteLine(m);
						}
						fich.Flush();
						fich.Close();
						if (Global.LANGUE == "FR")
							txtOut.Text = txtOut.Text + "Sauvegarde profil tungstène brut : " + fname + System.Environment.NewLine; 
						else
							txtOut.Text = txtOut.Text + "Save raw tungsten profile : " + fname + System.Environment.NewLine; 
						txtOut.SelectionStart = txtOut.TextLength;
						txtOut.ScrollToCaret();
						Application.DoEvents();
					}
					// Lissage tung
					if (! filtre_gauss(spectre2, 20)) return false;

					// Ecriture fichier profil tung lisse
					if (! mode_verif) 
					{
						fname = path + "blaze_" + order_num.ToString() + ".dat";
						StreamWriter fich = new StreamWriter(fname);
						for (int i = deg_polynome; i < (spectre2.Length / 2 - deg_polynome); i++) 
						{
							string m = spectre2[0, i].ToString() + " " + spectre2[1, i].ToString("0.########");
							fich.WriteLine(m);
						}
						fich.Flush();
						fich.Close();
						if (Global.LANGUE == "FR")
							txtOut.Text = txtOut.Text + "Sauvegarde du profil de blaze : " + fname + System.Environment.NewLine; 
						else
							txtOut.Text = txtOut.Text + "Save blaze profile : " + fname + System.Environment.NewLine; 
						txtOut.SelectionStart = txtOut.TextLength;
						txtOut.ScrollToCaret();
						Application.DoEvents();
					}

					// ---------------------------
					// EXTRACTION FICHIER THOR
					// ---------------------------
					transpose_image1 = new int[imax_tung * crop_y];
					double[,] spectre1 = new double[2, isup - iinf + 1];
					numero_ordre = 0;
					// Second overload: same trace and background handling, but the rectified
					// tungsten strip is passed to l_opt as the profile.
					if (! extract_order_vhires(bias_thor, transpose_image2, imax_tung, jmax_tung,
						A_ord_vhires, lambda_order[order_num], sky_delta_y, wide_binning, 
						transpose_image1, imax_tung, crop_y, iinf, isup, 
						1, spectre1, numero_ordre, deg_polynome_fond, order_num, mode_median, pixel_size,
						focale,
						txtOut)) return false;

					// Ecriture image ThAr
					if (! mode_verif) 
					{
						fname = path + "calib_" + order_num.ToString() + Global.FITS;
						fitf1.pic = new int[transpose_image1.Length];
						transpose_image1.CopyTo(fitf1.pic, 0);
						fitf1.imax = imax_tung;
						fitf1.jmax = crop_y;
						if (! fit1.writeFits32(fname, fitf1, header)) return false;
						if (Global.LANGUE == "FR")
							txtOut.Text = txtOut.Text + "Sauvegarde image ThAr rectifiée : " + fname + System.Environment.NewLine; 
						else
							txtOut.Text = txtOut.Text + "Save rectified ThAr image : " + fname + System.Environment.NewLine; 
						txtOut.SelectionStart = txtOut.TextLength;
						txtOut.ScrollToCaret();
						Application.DoEvents();
					}
					// Ecriture profil thor
					if (! mode_verif) 
					{
						fname = path + "calib_" + order_num.ToString() + ".dat";
						StreamWriter fich = new StreamWriter(fname);
						for (int i = deg_polynome; i < (spectre1.Length / 2 - deg_polynome); i++) 
						{
							string m = spectre1[0, i].ToString() + " " + spectre1[1, i].ToString("0.########");
							fich.WriteLine(m);
						}
						fich.Flush();
						fich.Close();
						if (Global.LANGUE == "FR")
							txtOut.Text = txtOut.Text + "Sauvegarde profil ThAr brut : " + fname + System.Environment.NewLine; 
						else
							txtOut.Text = txtOut.Text + "Save raw ThAr profile : " + fname + System.Environment.NewLine; 
						txtOut.SelectionStart = txtOut.TextLength;
						txtOut.ScrollToCaret();
						Application.DoEvents();
					}

					// Extraction des fichiers objets
					// ------------------------------

					int[] saveobj = new int[imax_tung * crop_y];
					if (! mode_verif) for (int k = 0; k < saveobj.Length; k++) saveobj[k] = 0;

					int ordrecour = 25;
					for (int h = 1; h <= num_objet; h++) 
					{
						// Reads the corrected frame produced by preprocessing. This also
						// overwrites header, which is then the one used for later writes.
						fname = path + "#" + (h).ToString() + Global.FITS;
						if( ! fit1.LoadImage(fname, ref fitf1, ref header) ) return false;
						// Copied because fitf1.pic is replaced when the strip is written out.
						int[] bias_object = new int[fitf1.pic.Length];
						fitf1.pic.CopyTo(bias_object, 0);

						// Extraction du spectre objet
						transpose_image1 = new int[imax_tung * crop_y];
						double[,] spectre = new double[2, isup - iinf + 1];
						if (! extract_order_vhires(bias_object, transpose_image2, imax_tung, jmax_tung,
							A_ord_vhires, lambda_order[order_num], sky_delta_y, wide_binning, 
							transpose_image1, imax_tung, crop_y, iinf, isup, 
							1, spectre, numero_ordre, deg_polynome_fond, order_num, mode_median, pixel_size,
							focale,
							txtOut)) return false;

						// Save l'objet 25
						if (! mode_verif && order_num == ordrecour) 
						{
							// Adds this frame's rectified strip pixel by pixel, so object_25 is
							// the sum over all frames.
							for (int k = 0; k < saveobj.Length; k++) 
							{
								saveobj[k] = saveobj[k] + transpose_image1[k];
							}
						}

						// Number of extracted points, imax - 3.
						int nbp = spectre.Length / 2;

						// Correction de blaze sur l'objet
						if (param.div_tung) 
						{
							for (int i = 0; i < nbp; i++) {
								if (spectre2[1, i] != 0) 
								{
									spectre[1, i] = spectre[1, i] / spectre2[1, i];
								}
							}
						}

						// ---------------------------
						// CALIBRATION EN LONGUEUR D'ONDE
						// ---------------------------
						double[] intens = new double[nbp];
						for (int i = 0; i < nbp; i++) 
						{
							intens[i] = spectre[1, i];
						}
						double[] neon = new double[nbp]; 			
						for (int i = 0; i < nbp; i++) 
						{
							neon[i] = spectre1[1, i];
						}
						// RECHERCHE LES FICHIERS CALIB_LIST
						String clpath;
						// Line lists come from the calib subfolder when it exists, otherwise from
						// path.
						if (Directory.Exists(path + "calib"))
							clpath = path + "calib\\";
						else
							clpath = path;
						// Name order<n>.lst, with n the absolute order number.
						string nom_liste = clpath + "order" + order_num.ToString() + ".lst";
						// -------------------------
						double A_0 = 0.0;
						double A_1 = 0.0;
						double A_2 = 0.0;
						double A_3 = 0.0;
						double A_4 = 0.0;
						double rms_error=0.0;
						double lambda_first_line = 0.0;
						// Per-order pixel offset in reference units. After scaling it is passed as
						// calib_file_vhires' offset_x, for example 28 * 0.4412 = 12.35 pixels for
						// order 30 at pixel_size 15.
						if (order_num == 22)
							lambda_first_line = -12;
						if (order_num == 23)
							lambda_first_line = -11;
						if (order_num == 24)
							lambda_first_line = -5;
						if (order_num == 25)
							lambda_first_line = -2;
						if (order_num == 26)
							lambda_first_line = 0;
						if (order_num == 27)
							lambda_first_line = 8;
						if (order_num == 28)
							lambda_first_line = 13;
						if (order_num == 29)
							lambda_first_line = 22;
						if (order_num == 30)
							lambda_first_line = 28;
						if (order_num == 31)
							lambda_first_line = 33;
						if (order_num == 32)
							lambda_first_line = 41;
						if (order_num == 33)
							lambda_first_line = 48;
						if (order_num == 34)
							lambda_first_line = 57;
						if (order_num == 35)
							lambda_first_line = 64;
						if (order_num == 36)
							lambda_first_line = 70;
						if (order_num == 37)
							lambda_first_line = 81;
						if (order_num == 38)
							lambda_first_line = 90;
						if (order_num == 39)
							lambda_first_line = 97;
						if (order_num == 40)
							lambda_first_line = 112;
						if (order_num == 41)
							lambda_first_line = 120;
						if (order_num == 42)
							lambda_first_line = 130;

						lambda_first_line = lambda_first_line * 9.08 / pixel_size * focale / 450.0;
						// Arguments fill the callee's slots by position: param.ref_lambda fills
						// lambda_first_line, ref_x fills pos_first_line, 25.0 fills
						// diffraction_order, and the local lambda_first_line fills offset_x.
						// data_size is shared by ref across every call.
						if (! calib_file_vhires(nom_liste, order_num, intens, neon, 
							param.pixel_size, param.ref_lambda, ref_x, 
							25.0, lambda_first_line,
							ref resultat2, ref A_4, ref A_3, ref A_2, ref A_1, ref A_0,
							ref rms_error, ref resolution, flag_interpol,
							ref liste_lambda, ref liste_position, ref data_size, focale, mode_verif, txtOut)) return false;

						// resultat2 is laid out [2, N]: wavelengths in row 0, intensities in row
						// 1.
						data_size2 = resultat2.Length / 2;

						// -------------------------
						// ORDER CORRECTION
						// --------------------------

						if (order_ok[order_num - min_ordre]) 
						{
							orderToBeFlattenedFromBlaze = new double[data_size2, 2];
							for (int k = 0; k < data_size2; k++) 
							{
								orderToBeFlattenedFromBlaze[k, 0] = resultat2[0, k];
								orderToBeFlattenedFromBlaze[k, 1] = resultat2[1, k];
							}
							if (order_num == 22) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse22);
							else if (order_num == 23) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse23);
							else if (order_num == 24) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse24);
							else if (order_num == 25) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse25);
							else if (order_num == 26) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse26);
							else if (order_num == 27) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse27);
							else if (order_num == 28) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse28);
							else if (order_num == 29) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse29);
							else if (order_num == 30) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse30);
							else if (order_num == 31) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse31);
							else if (order_num == 32) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse32);
							else if (order_num == 33) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse33);
							else if (order_num == 34) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse34);
							else if (order_num == 35) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse35);
							else if (order_num == 36) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse36);
							else if (order_num == 37) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse37);
							else if (order_num == 38) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse38);
							else if (order_num == 39) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse39);
							else if (order_num == 40) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse40);
							else if (order_num == 41) divise_reponse_whires(orderToBeFlattenedFromBlaze, reponse41);
							for (int k = 0; k < data_size2; k++) 
							{
								resultat2[0, k] = orderToBeFlattenedFromBlaze[k, 0];
								resultat2[1, k] = orderToBeFlattenedFromBlaze[k, 1];
							}
						}

						// Multiplies each point by eshel.compute_black_body at its wavelength and
						// 4700, divided by that function's mean over the order. The order's
						// overall level is therefore kept while its slope is reshaped.
						if (flag_conserve_energie) 
						{
							double dat = 0;
							double mydata = 0;	
							double TEXT = 4700.0;					
							for (int i = 0; i < data_size2; i++) 
							{
								dat = eshel.compute_black_body(resultat2[0, i], TEXT);
								mydata = mydata + dat;
							}
							mydata = mydata / data_size2;
							for (int i = 0; i < data_size2; i++) 
							{
								dat = eshel.compute_black_body(resultat2[0, i], TEXT);
								resultat2[1, i] = resultat2[1, i] * dat / mydata;
							}
						}
						// Binning changes the point count, so data_size2 is taken again from the
						// binned result.
						if (param.binning > 1) 
						{
							processing.binning_spectre(ref resultat2, param.binning);	
							data_size2 = resultat2.Length / 2;
						}
						// Sized from the first spectrum: 18 orders × frames × 2 × data_size2.
						// Later spectra must not exceed that length. calib_file_vhires makes this
						// hold by reusing the length fixed in data_size.
						if ((h == 1) && (order_num == min_ordre)) 
						{
							data_finale = new double[nombrededossier, num_objet, 2, data_size2];
						}
						int itest = h - 1;
						for (int i = 0; i < data_size2; i++) 
						{
							data_finale[order_num - min_ordre, itest, 0, i] = resultat2[0, i];
							data_finale[order_num - min_ordre, itest, 1, i] = resultat2[1, i];
						}
						// Overwritten on every pass, so the caller receives the coefficients of
						// the last frame of order 41.
						A0 = A_0;
						A1 = A_1;
						A2 = A_2;
						A3 = A_3;
						A4 = A_4;
						// The fit report is printed once per order, from the first frame.
						if (h == 1) 
						{
							int imax = liste_lambda.Length;
							if (Global.LANGUE == "FR")
								txtOut.Text = txtOut.Text + "Ecart d'ajustement en longueur d'onde - ordre " + order_num.ToString() + "\r\n";						
							else
								txtOut.Text = txtOut.Text + "Wavelength fitting error - order #" + order_num.ToString() + "\r\n";						
							for (int i = 0; i < imax; i++) 
							{
								// Evaluates the fitted polynomial at each line's measured
								// position. dlambda is catalogue wavelength minus fitted
								// wavelength.
								double xx = A4 * liste_position[i] * liste_position[i] * liste_position[i] * liste_position[i] + A3 * liste_position[i] * liste_position[i] * liste_position[i] +
								A2 * liste_position[i] * liste_position[i] + A1 * liste_position[i] + A_0;
								int kk = i + 1;
								double calc = liste_lambda[i] - xx;
								if (Global.LANGUE == "FR")
									txtOut.Text = txtOut.Text + "Raie #" + kk.ToString() + "  x = " + liste_position[i].ToString("0.000") 
										+ "  lambda = " + liste_lambda[i].ToString("0.0000") + "  dlambda = " 
										+ calc.ToString("0.0000") + "\r\n";
								else
									txtOut.Text = txtOut.Text + "Line #" + kk.ToString() + "  x = " + liste_position[i].ToString("0.000") 
										+ "  lambda = " + liste_lambda[i].ToString("0.0000") + "  dlambda = " 
										+ calc.ToString("0.0000") + "\r\n";
							}
							txtOut.Text = txtOut.Text + "RMS = " + rms_error.ToString("0.000000") + "\r\n";
							if (Global.LANGUE == "FR")
								txtOut.Text = txtOut.Text + "Pouvoir de résolution = " + resolution.ToString("0") + "\r\n";
							else
								txtOut.Text = txtOut.Text + "Resolution power = " + resolution.ToString("0") + "\r\n";
							txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
							txtOut.SelectionStart = txtOut.TextLength;
							txtOut.ScrollToCaret();
							Application.DoEvents();
						}
					}	// Fin boucle h

					// Ecriture fichier objet brut
					if (! mode_verif && (order_num == ordrecour)) 
					{
						fname = path + "object_" + ordrecour.ToString() + Global.FITS;
						fitf1.pic = new int[saveobj.Length];
						saveobj.CopyTo(fitf1.pic, 0);
						fitf1.imax = imax_tung;
						fitf1.jmax = crop_y;
						if (! fit1.writeFits32(fname, fitf1, header)) return false;
						if (Global.LANGUE == "FR")
							txtOut.Text = txtOut.Text + "Sauvegarde image objet rectifiée : " + fname + System.Environment.NewLine; 
						else
							txtOut.Text = txtOut.Text + "Save rectified object image : " + fname + System.Environment.NewLine; 
						txtOut.SelectionStart = txtOut.TextLength;
						txtOut.ScrollToCaret();
						Application.DoEvents();
					}
				}

				// --------------------------------------
				// Ecriture des fichiers spectre par ordre
				// --------------------------------------
				int nb_ordre=0;


				string so_instrument=param.instrument.Trim();
				string so_site=param.observatoire.Trim();
				string so_observer=param.observateur.Trim();
			
				double so_longitude=param.longitude;
				double so_latitude=param.latitude;
				double so_altitude=param.altitude;
				string so_object=param.nom_objet.Trim();
				double dtiRes=0;
				// Falls back to 0 when sexpo cannot be parsed, for example when it is empty.
				if (! double.TryParse(sexpo,out dtiRes)) dtiRes=0;
				
				// ------------------------------
				double tmid_d = double.Parse(date_day, CultureInfo.InvariantCulture);
				int tmid_days = (int)tmid_d;
				double tmid_h24 = 24.0 * (tmid_d - tmid_days);
				int tmid_h = (int)tmid_h24;
				double tmid_mi60 = 60.0 * (tmid_h24 - tmid_h);
				int tmid_mi = (int)tmid_mi60;
				int tmid_s = (int)(60.0 * (tmid_mi60 - tmid_mi));
				int tmid_m = int.Parse(smonth);
				int tmid_y = int.Parse(syear);

				// An invalid component here throws, and the outer catch then ends the run.
				DateTime date = new DateTime(tmid_y, tmid_m, tmid_days, tmid_h, tmid_mi,tmid_s);
				string gen_out1 = "";
				for (int order_num = min_ordre; order_num <= max_ordre; order_num++) 
				{
					int i0 = order_num;
					int i1 = i0 - min_ordre;
					// A new buffer per order, so the intensity sums start at 0. The wavelength
					// column is rewritten by each frame, so the last frame's wavelengths are kept.
					orderToBeFlattenedFromCalib = new double[data_size2, 2];
					for (int k = 0; k < num_objet; k++) 
					{
						for (int i = 0; i < data_size2; i++) 
						{
							orderToBeFlattenedFromCalib[i, 0] = data_finale[i1, k, 0, i];
							// Adds every frame's intensity at the same index. This assumes all
							// frames share one wavelength grid, which the fixed data_size ensures.
							orderToBeFlattenedFromCalib[i, 1] = orderToBeFlattenedFromCalib[i, 1] + data_finale[i1, k, 1, i];
						}
					}
					// Optional scaling of the summed order to a mean of 1. mydat keeps the last
					// order's mean.
					if (param.normalisation) 
					{
						double moyen_value = 0;
						for (int i = 0; i < data_size2; i++) 
						{
							moyen_value = moyen_value + orderToBeFlattenedFromCalib[i, 1];
						}
						mydat = moyen_value / data_size2;
						for (int i = 0; i < data_size2; i++) 
						{
							orderToBeFlattenedFromCalib[i, 1] = orderToBeFlattenedFromCalib[i, 1] / mydat;
						}
					}

					string res_pow = (resolution).ToString("0");
					string gen_out = "";
					// Writes one FITS file per order. gen_out receives the full path, and gen_out1
					// receives the shared name prefix used for the 2D file, the CCF and
					// nom_sortie.
					if (! MakeFits_vhires(orderToBeFlattenedFromCalib, path, calib_directory, so_object, i0, dtiRes, 
						date, date_fits, jd_start, jd, rvh, chaine, so_instrument,
						so_site, so_observer, so_longitude, so_latitude, so_altitude,
						res_pow, ref nb_ordre, ref gen_out, ref gen_out1, FlagAddObserver)) return false;
					if (Global.LANGUE == "FR")
						txtOut.Text = txtOut.Text + "Ecriture de : " + gen_out + "\r\n"; 
					else
						txtOut.Text = txtOut.Text + "Write: " + gen_out + "\r\n"; 
					txtOut.SelectionStart = txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();
				}

				// ------------------------------------
				// Ecriture du fichier 2d
				// ------------------------------------
				if (! mode_verif) 
				{
					// The 2D product is a plain copy of "#sum" under the shared prefix; any old
					// copy is deleted first.
					String fnom1 = path + gen_out1 + "2D" + Global.FITS;
					String fc = path + "#sum" + Global.FITS;
					if (Global.LANGUE == "FR")
						txtOut.Text = txtOut.Text + "Ecriture de : " + fnom1 + "\r\n"; 
					else
						txtOut.Text = txtOut.Text + "Write: " + fnom1 + "\r\n"; 
					if (File.Exists(fnom1)) File.Delete(fnom1);
					File.Copy(fc, fnom1);
				}
				// Names the order-25 product, with the observer suffix when requested, matching
				// the names MakeFits_vhires builds.
				if (! FlagAddObserver) nom_sortie = gen_out1 + "25";
				else nom_sortie = gen_out1 + "25_" + so_observer;

				// Effacement des fichiers temporaires
				// ------------------------------------
				if (del_tempo_file)
				{
					if (Global.LANGUE == "FR")
						txtOut.Text = txtOut.Text + "Fichiers intermédiaires effacés\r\n";
					else
						txtOut.Text = txtOut.Text + "Intermediate files removed\r\n";
					txtOut.SelectionStart = txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();
					// Temporary files are removed only after every output has been written.
					fits.delete_tempo_file(path);
				}

				// --------------------------------------------------
				// CALCUL VITESSE RADIALE
				// --------------------------------------------------
				String quick_txtResult = "";
				
				// Without CCF, only the dates and durations are reported and the quick_* outputs
				// are left untouched.
				if( param.compute_CCF==false )
				{
					if (Global.LANGUE == "FR")
					{
						txtOut.Text = txtOut.Text + "Date début de prise de vue : " + start_date.ToString("G") + "\r\n";								
						txtOut.Text = txtOut.Text + "Durée : " + expo.ToString("0.0") + " secondes\r\n";						
						// The day is printed with four decimals. A leading zero is added to the
						// month when start_date's month is below 10.
						if (start_date.Month < 10)
							quick_txtResult = myday.ToString(".0000") + "/0" + mymonth.ToString() + "/" + myyear.ToString();
						else
							quick_txtResult = myday.ToString(".0000") + "/" + mymonth.ToString() + "/" + myyear.ToString();
						txtOut.Text = txtOut.Text + "Date de milieu de prise de vue : " + quick_txtResult + "\r\n";	
						txtOut.Text = txtOut.Text + "Jour Julien du milieu de prise de vue : " + jd.ToString(".0000") + "\r\n";
					}
					else
					{
						txtOut.Text = txtOut.Text + "Acquisition starting date : " + start_date.ToString("G") + "\r\n";								
						txtOut.Text = txtOut.Text + "Duration : " + expo.ToString("0.0") + " secondes\r\n";						
						if (start_date.Month < 10)
							quick_txtResult = myday.ToString(".0000") + "/0" + mymonth.ToString() + "/" + myyear.ToString();
						else
							quick_txtResult = myday.ToString(".0000") + "/" + mymonth.ToString() + "/" + myyear.ToString();
						txtOut.Text = txtOut.Text + "Mid-exposure date : " + quick_txtResult + "\r\n";	
						txtOut.Text = txtOut.Text + "Mid-exposure Julian day : " + jd.ToString(".0000") + "\r\n";
					}
				}
		
				if( param.compute_CCF )
				{
					txtOut.Text = txtOut.Text + "--------------------------------------------------------------------------\r\n";
					// Runs the cross-correlation on the written order files, using prefix gen_out1
					// and mask prefix "mask_G2_", with the configured velocity, width 18, step
					// 0.05 and range 250.
					Exoplanete exo=new Exoplanete();
					String rad_mask_type = "G2";
					String rad_object_name = gen_out1 + "CCF";
					double mask_width = 18.0;
					double rad_vel = param.vitesse_radiale;
					double rad_step = 0.05;
					int rad_range = 250;
					double rv1=0;
					double rv2=0;

					exo.appel_correl_CCF3(path, gen_out1, "mask_" + rad_mask_type + "_", rad_object_name + "", 
						rad_vel, mask_width, rad_step, rad_range, ref rv1, ref rv2, txtOut);
					if (Global.LANGUE == "FR")
					{
						txtOut.Text = txtOut.Text + "Date début de prise de vue : " + start_date.ToString("G") + "\r\n";								
						txtOut.Text = txtOut.Text + "Durée : " + expo.ToString("0.0") + " secondes\r\n";						
						if (start_date.Month < 10)
							quick_txtResult = myday.ToString(".0000") + "/0" + mymonth.ToString() + "/" + myyear.ToString();
						else
							quick_txtResult = myday.ToString(".0000") + "/" + mymonth.ToString() + "/" + myyear.ToString();
						txtOut.Text = txtOut.Text + "Date de milieu de prise de vue : " + quick_txtResult + "\r\n";	
						txtOut.Text = txtOut.Text + "Jour Julien du milieu de prise de vue : " + jd.ToString(".0000") + "\r\n";
					}
					else
					{
						txtOut.Text = txtOut.Text + "Acquisition starting date : " + start_date.ToString("G") + "\r\n";								
						txtOut.Text = txtOut.Text + "Duration : " + expo.ToString("0.0") + " secondes\r\n";						
						if (start_date.Month < 10)
							quick_txtResult = myday.ToString(".0000") + "/0" + mymonth.ToString() + "/" + myyear.ToString();
						else
							quick_txtResult = myday.ToString(".0000") + "/" + mymonth.ToString() + "/" + myyear.ToString();
						txtOut.Text = txtOut.Text + "Mid-exposure date : " + quick_txtResult + "\r\n";	
						txtOut.Text = txtOut.Text + "Mid-exposure Julian day : " + jd.ToString(".0000") + "\r\n";
					}

					// The quick_* ref outputs are set only on this path.
					quick_jd = jd;
					quick_rv1 = rv1;
					quick_rv2 = rv2;
				}
				txtOut.Text = txtOut.Text + "Ok.\r\n"; 
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();

				return true;
			}
			catch (Exception e)
			{
				// Shows the full exception text and reports failure to the caller.
				MessageBox.Show("Erreur : " + e);
				return false;
			}
		}

		// -----------------------------------------
		// Trace une fonction du 1er au 4 ieme degré
		// -----------------------------------------
		private bool track_order_vhires(int[] p, 
			int py, int imax, int jmax, int wide_y, int degre, double[] A,
			int numero_ordre,
			System.Windows.Forms.TextBox txtOut)
		{
			// Follows one order across the tungsten frame and fits a polynomial of degree degre to
			// its Y centroids. On success A[0..degre] receives the coefficients in the order x^0
			// to x^degre. On failure a warning is shown and false is returned.
			int pos_x;
			int ddd = imax / 2;
			double pos_y = 0;
			// Interval
			int lim_inf = 5;
			int lim_sup = imax - 5;
			// The two sweeps cover columns ddd to imax - 6 and 4 to ddd - 1, exactly imax - 9
			// columns, so X, Y and sig cannot overflow.
			int n_data = Math.Abs(lim_sup - lim_inf + 1);
			double[] X = new double[n_data];
			double[] Y = new double[n_data];
			double[] sig = new double[n_data];
			Eshel eshel = new Eshel();
			// Sens ->
			int k = 0;
			// Rightward sweep from the centre column. Each centroid is measured within py ± wide_y
			// / 2, which is ±3 rows for wide_y 7.
			for (pos_x = ddd; pos_x < lim_sup; pos_x++) 
			{
				eshel.calc_cdg_y(p, imax, jmax, pos_x, py - wide_y / 2, py + wide_y / 2, ref pos_y);
				// A centroid more than 13 rows from the current track is skipped, and the track
				// keeps its previous position.
				if (Math.Abs(((int)pos_y) - py) > 13) continue; 
				X[k] = pos_x;
				Y[k] = pos_y;
				sig[k] = 1;
				// The track follows the accepted centroid, so a tilted order stays inside the
				// search window.
				py = (int)(pos_y + 0.5);
				k++;
			}
			// Sens <- 
			for (pos_x = ddd - 1; pos_x >= lim_inf - 1; pos_x--) 
			{
				eshel.calc_cdg_y(p, imax, jmax, pos_x, py - wide_y / 2, py + wide_y / 2, ref pos_y);
				if (Math.Abs(((int)pos_y) - py) > 13) continue; 
				X[k] = pos_x;
				Y[k] = pos_y;
				sig[k] = 1;
				py = (int)(pos_y + 0.5);
				k++;
			}
			// Ajustement
			MathUtil math = new MathUtil();
			double erreur_rms = 0;
			double[] A_out = new double[degre + 1];
			// Only accepted points enter the fit. If too few remain for the degree, fitPoly's
			// failure ends the run.
			int ngood = k;
			for (int j = 0; j <= degre; j++) 
			{
				A_out[j] = 0;
			}
			if (! math.fitPoly(ngood, degre, X, Y, sig, A_out, ref erreur_rms)) 
			{
				if (Global.LANGUE == "FR")
					MessageBox.Show("Problème d'ajustement de l'ordre " + numero_ordre.ToString(), Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Warning);
				else
					MessageBox.Show("Problem for fit order " + numero_ordre.ToString(), Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			for (int j = 0; j <= degre; j++) 
			{
				A[j] = A_out[j];
			}
			return true;
		}
		
		// -----------------------------------------
		// EXTRACTION DU SPECTRE
		// -----------------------------------------
		private bool extract_order_vhires(int[] p, 
			int imax, int jmax, double[] A, 
			int pos_y, int sky_delta_y, 
			int wide_y, 
			int[] p2, int imax2, int jmax2, 
			int min_x, int max_x, 
			int flag_sky, double[,] profil, 
			int flag_opt, int mode_interpol,
			int numero_ordre,
			int mode_median,
			double pixel_size,
			double focale,
			System.Windows.Forms.TextBox txtOut)
		{
			// Rectifies one order into a strip jmax2 rows high, with the trace placed on row jmax2
			// / 2. It then removes background, optionally median-filters, and extracts a profile
			// into profil. Returns false on user stop, fit failure or a failed extraction call,
			// and also on any exception after showing it.
			try 
			{
				int i;
			
				// Redressement des lignes pour positionner l'ordre au centre de l'image
				int degre = 2;
				Interpol inter = new Interpol();
				// Columns 0 to imax - 2 are shifted; column imax - 1 of p2 is never written.
				for (int x = 0; x < imax - 1; x++) 
				{
					System.Windows.Forms.Application.DoEvents();
					if( Form1.StopPgm ) 
					{
						if (Global.LANGUE == "FR")
							txtOut.Text = txtOut.Text + "Arrêt utilisateur." + Environment.NewLine; 
						else
							txtOut.Text = txtOut.Text + "User stop." + Environment.NewLine; 
						txtOut.SelectionStart = txtOut.TextLength;
						txtOut.ScrollToCaret();
						Application.DoEvents();
						return false;
					}
					// Trace row at column x from the quadratic A. The column is shifted by -(trace
					// - pos_y) so the trace lands on the strip centre.
					double new_py = 0;
					{
						for (i = 0; i <= degre; i++) 
						{
							new_py = new_py + A[i] * Math.Pow((double)x, (double) i);
						}
					}
					double delta_y = new_py - pos_y;
					translate_col_vhires(p, imax, jmax,
						x, -delta_y, pos_y, p2, imax2, jmax2, mode_interpol);
				}

				// Median_filtering
				Processing processing = new Processing();
				// Mode 1 uses a median window of 3, mode 2 a window of 7; any other value skips
				// filtering.
				if (mode_median == 1) 
				{
					processing.median_filter(p2, imax2, jmax2, 3);
				}		
				else if (mode_median == 2) 
				{
					processing.median_filter(p2, imax2, jmax2, 7);
				}

				// Le delta_y defini ou aller chercher le fond 
				int posym = jmax2 / 2 - sky_delta_y;
				int posyp = jmax2 / 2 + sky_delta_y;

				// Suppression du fond via l'ajustement de polynomes
				if (flag_sky == 0) 
				{
					MathUtil math = new MathUtil();
					int n_data;
					int lim_inf, lim_sup;
					int deg, deg_poly;
					double[] X, Y, sig, A_fond;
					double RMS;
					double dat;
					// Le fond inferieur
					lim_inf = min_x - 1;
					lim_sup = max_x - 1;
					n_data = Math.Abs(lim_sup - lim_inf + 1);
					X = new double[n_data];
					Y = new double[n_data];
					sig = new double[n_data];
					double seuil = 0;
					i = 0;
					// Mean of the lower band row over columns min_x - 1 to max_x - 2. Pixels more
					// than 1000 above that mean are excluded from the fit.
					while (lim_inf < lim_sup) 
					{
						seuil = seuil + p2[posym * imax2 + lim_inf];
						lim_inf = lim_inf + 1;
						i = i + 1;
					}
					seuil = seuil / i;
					i = 0;
					seuil = seuil + 1000;
					for (int ix = min_x - 1; ix < max_x - 1; ix++) 
					{
						dat = p2[posym * imax2 + ix];
						if (dat < seuil) 
						{
							X[i] = ix;
							Y[i] = dat;
							sig[i] = 1;
							i = i + 1;
						}
					} 	
					deg_poly = 5;
					RMS = 0;
					A_fond = new double[deg_poly + 1];
					for (int j = 0; j <= deg_poly; j++) 
					{
						A_fond[j] = 0;
					}
					// Degree-5 fit of the kept lower-band pixels against column index.
					if (! math.fitPoly(i, deg_poly, X, Y, sig, A_fond, ref RMS)) 
					{
						int ii = numero_ordre;
						if (Global.LANGUE == "FR")
							MessageBox.Show("Erreur d'ajustement du fond inter-ordre : " + ii.ToString(), Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
						else
							MessageBox.Show("Fitting error during inter-order evaluation : " + ii.ToString(), Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
						return false;
					}
					// Le fond superieur
					seuil = 0;
					i = 0;
					lim_inf = min_x - 1;
					while (lim_inf < lim_sup) 
					{
						seuil = seuil + p2[posyp * imax2 + lim_inf];
						lim_inf = lim_inf + 1;
						i = i + 1;
					}
					seuil = seuil / i;
					i = 0;
					seuil = seuil + 1000;
					for (int ix = min_x - 1; ix < max_x - 1; ix++) 
					{
						dat = p2[posyp * imax2 + ix];
						if (dat < seuil) 
						{
							X[i] = ix;
							Y[i] = dat;
							sig[i] = 1;
							i = i + 1;
						}
					} 	
					deg_poly = 5;
					RMS = 0;
					double[] B = new double[deg_poly + 1];
					for (int j = 0; j <= deg_poly; j++) 
					{
						B[j] = 0;
					}
					if (! math.fitPoly(i, deg_poly, X, Y, sig, B, ref RMS)) 
					{
						int ii = numero_ordre;
						if (Global.LANGUE == "FR")
							MessageBox.Show("Erreur d'ajutement du fond inter-ordre : " + ii.ToString(), Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
						else
							MessageBox.Show("Fitting error during inter-order evaluation : " + ii.ToString(), Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
						return false;
					}
					// Subtracts the truncated mean of the two band fits from every row of each
					// column.
					for (int ix = min_x - 1; ix < max_x; ix++) 
					{
						double y1 = 0;
						for (deg = 0; deg <= deg_poly; deg++) 
						{
							y1 = y1 + A_fond[deg] * Math.Pow((double)ix, (double) deg);
						}
						double y2 = 0;
						for (deg = 0; deg <= deg_poly; deg++) 
						{
							y2 = y2 + B[deg] * Math.Pow((double)ix, (double) deg);
						}
						int dat2 = (int)((y1 + y2) / 2);
						for (int iy = 0; iy < jmax2; iy++) 
						{
							int location = iy * imax2 + ix;
							p2[location] = p2[location] - dat2;
						}
					}
				}
				// Sinon utilisation l_sky
				else 
				{
					// Band half-height: 3 rows for pixel_size 15. With bands at 6 and 24, l_sky
					// receives rows 3–9 and 21–27.
					int yy11 = posym - (int)(54.48 / pixel_size * focale / 450.0 + 0.5);		// Plage de fond de ciel superieure
					int yy12 = posym + (int)(54.48 / pixel_size * focale / 450.0 + 0.5);
					int yy21 = posyp - (int)(54.48 / pixel_size * focale / 450.0 + 0.5);		// Plage de fond de ciel inferieur
					int yy22 = posyp + (int)(54.48 / pixel_size * focale / 450.0 + 0.5);
					processing.l_sky(p2, imax2, jmax2, yy11, yy12, yy21, yy22);					
				}

				// Extraction de l'ordre
				int py1 = jmax2 / 2 - wide_y / 2;
				int py2 = jmax2 / 2 + wide_y / 2;
				Eshel eshel = new Eshel();
				// flag_opt 0 runs l_opt over min_x to max_x. Otherwise l_opt2 runs over columns 2
				// to imax - 2.
				if (flag_opt == 0) 
				{
					if (! eshel.l_opt(p2, imax2, jmax2, py1, py2, min_x, max_x, profil)) return false;
				}
				else 
				{
					if (! eshel.l_opt2(p2, imax2, jmax2, py1, py2, 2, imax - 2, profil)) return false;
				}
				return true;
			}
			catch	(Exception e) 
			{
				MessageBox.Show("Erreur : " + e);
				return false;
			}
		}
		// -----------------------------------------
		private bool extract_order_vhires(int[] p, 
			int[] p_tung,
			int imax, int jmax, double[] A, 
			int pos_y, int sky_delta_y, 
			int wide_y, 
			int[] p2, int imax2, int jmax2, 
			int min_x, int max_x, 
			int flag_sky, double[,] profil, 
			int flag_opt, int mode_interpol,
			int numero_ordre,
			int mode_median,
			double pixel_size,
			double focale,
			System.Windows.Forms.TextBox txtOut)
		{
			// Same steps as the overload above, but l_opt also receives p_tung, the rectified
			// tungsten strip of the same order. It also prints the sky band rows.
			try 
			{
				int i;
			
				// Redressement des lignes pour positionner l'ordre au centre de l'image
				int degre = 2;
				Interpol inter = new Interpol();
				// Rectification with the tungsten trace A, so the ThAr or object strip lines up
				// with p_tung.
				for (int x = 0; x < imax - 1; x++) 
				{
					System.Windows.Forms.Application.DoEvents();
					if( Form1.StopPgm ) 
					{
						if (Global.LANGUE == "FR")
							txtOut.Text = txtOut.Text + "Arrêt utilisateur." + Environment.NewLine; 
						else
							txtOut.Text = txtOut.Text + "User stop." + Environment.NewLine; 
						txtOut.SelectionStart = txtOut.TextLength;
						txtOut.ScrollToCaret();
						Application.DoEvents();
						return false;
					}
					double new_py = 0;
					{
						for (i = 0; i <= degre; i++) 
						{
							new_py = new_py + A[i] * Math.Pow((double)x, (double) i);
						}
					}
					double delta_y = new_py - pos_y;
					translate_col_vhires(p, imax, jmax,
						x, -delta_y, pos_y, p2, imax2, jmax2, mode_interpol);
				}

				// Median_filtering
				Processing processing = new Processing();
				if (mode_median == 1) 
				{
					processing.median_filter(p2, imax2, jmax2, 3);
				}		
				else if (mode_median == 2) 
				{
					processing.median_filter(p2, imax2, jmax2, 7);
				}

				// Le delta_y defini ou aller chercher le fond 
				int posym = jmax2 / 2 - sky_delta_y;
				int posyp = jmax2 / 2 + sky_delta_y;

				// Suppression du fond via l'ajustement de polynomes
				if (flag_sky == 0) 
				{
					MathUtil math = new MathUtil();
					int n_data;
					int lim_inf, lim_sup;
					int deg, deg_poly;
					double[] X, Y, sig, A_fond;
					double RMS;
					double dat;
					// Le fond inferieur
					lim_inf = min_x - 1;
					lim_sup = max_x - 1;
					n_data = Math.Abs(lim_sup - lim_inf + 1);
					X = new double[n_data];
					Y = new double[n_data];
					sig = new double[n_data];
					double seuil = 0;
					i = 0;
					while (lim_inf < lim_sup) 
					{
						seuil = seuil + p2[posym * imax2 + lim_inf];
						lim_inf = lim_inf + 1;
						i = i + 1;
					}
					seuil = seuil / i;
					i = 0;
					seuil = seuil + 1000;
					for (int ix = min_x - 1; ix < max_x - 1; ix++) 
					{
						dat = p2[posym * imax2 + ix];
						if (dat < seuil) 
						{
							X[i] = ix;
							Y[i] = dat;
							sig[i] = 1;
							i = i + 1;
						}
					} 	
					deg_poly = 5;
					RMS = 0;
					A_fond = new double[deg_poly + 1];
					for (int j = 0; j <= deg_poly; j++) 
					{
						A_fond[j] = 0;
					}
					if (! math.fitPoly(i, deg_poly, X, Y, sig, A_fond, ref RMS)) 
					{
						int ii = numero_ordre;
						if (Global.LANGUE == "FR")
							MessageBox.Show("Erreur d'ajustement du fond inter-ordre : " + ii.ToString(), Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
						else
							MessageBox.Show("Fitting error during inter-order evaluation : " + ii.ToString(), Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
						return false;
					}
					// Le fond superieur
					seuil = 0;
					i = 0;
					lim_inf = min_x - 1;
					while (lim_inf < lim_sup) 
					{
						seuil = seuil + p2[posyp * imax2 + lim_inf];
						lim_inf = lim_inf + 1;
						i = i + 1;
					}
					seuil = seuil / i;
					i = 0;
					seuil = seuil + 1000;
					for (int ix = min_x - 1; ix < max_x - 1; ix++) 
					{
						dat = p2[posyp * imax2 + ix];
						if (dat < seuil) 
						{
							X[i] = ix;
							Y[i] = dat;
							sig[i] = 1;
							i = i + 1;
						}
					} 	
					deg_poly = 5;
					RMS = 0;
					double[] B = new double[deg_poly + 1];
					for (int j = 0; j <= deg_poly; j++) 
					{
						B[j] = 0;
					}
					if (! math.fitPoly(i, deg_poly, X, Y, sig, B, ref RMS)) 
					{
						int ii = numero_ordre;
						if (Global.LANGUE == "FR")
							MessageBox.Show("Erreur d'ajutement du fond inter-ordre : " + ii.ToString(), Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
						else
							MessageBox.Show("Fitting error during inter-order evaluation : " + ii.ToString(), Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
						return false;
					}
					for (int ix = min_x - 1; ix < max_x; ix++) 
					{
						double y1 = 0;
						for (deg = 0; deg <= deg_poly; deg++) 
						{
							y1 = y1 + A_fond[deg] * Math.Pow((double)ix, (double) deg);
						}
						double y2 = 0;
						for (deg = 0; deg <= deg_poly; deg++) 
						{
							y2 = y2 + B[deg] * Math.Pow((double)ix, (double) deg);
						}
						int dat2 = (int)((y1 + y2) / 2);
						for (int iy = 0; iy < jmax2; iy++) 
						{
							int location = iy * imax2 + ix;
							p2[location] = p2[location] - dat2;
						}
					}
				}
				// Sinon utilisation l_sky
				else 
				{
					int yy11 = posym - (int)(54.48 / pixel_size * focale / 450.0 + 0.5);		// Plage de fond de ciel superieure
					int yy12 = posym + (int)(54.48 / pixel_size * focale / 450.0 + 0.5);
					int yy21 = posyp - (int)(54.48 / pixel_size * focale / 450.0 + 0.5);		// Plage de fond de ciel inferieur
					int yy22 = posyp + (int)(54.48 / pixel_size * focale / 450.0 + 0.5);
					// Logs the four band limits so the sky rows can be checked against the saved
					// strips.
					txtOut.Text = txtOut.Text + "y11 = " + yy11.ToString() + "   y12 = " + yy12.ToString() + "   y21 = " + yy21.ToString() + "   y22 = " + yy22.ToString() + "\r\n";
					processing.l_sky(p2, imax2, jmax2, yy11, yy12, yy21, yy22);					
				}

				// Extraction de l'ordre
				int py1 = jmax2 / 2 - wide_y / 2;
				int py2 = jmax2 / 2 + wide_y / 2;
				Eshel eshel = new Eshel();
				if (flag_opt == 0) 
				{
					// The rectified tungsten is passed alongside the strip being extracted.
					if (! eshel.l_opt(p2, p_tung, imax2, jmax2, py1, py2, min_x, max_x, profil)) return false;
				}
				else 
				{
					if (! eshel.l_opt2(p2, imax2, jmax2, py1, py2, 2, imax - 2, profil)) return false;
				}
				return true;
			}
			catch	(Exception e) 
			{
				MessageBox.Show("Erreur : " + e);
				return false;
			}
		}
		// -----------------------------------------------------
		// Translate verticalement une colonne de l'image selon une ordonnee choisie
		// -----------------------------------------------------
		private void translate_col_vhires(int[] buf_entree, int imax, int jmax, int colonne, double delta_y, 
			int pos_y, int[] buf_result, int imax_result, int jmax_result, int mode)
		{
			// Fills column colonne of buf_result with jmax_result values resampled from the input
			// column. Output row j reads input row pos_y - jmax_result / 2 + j - delta_y. Example:
			// pos_y 1000, height 30 and delta_y -3.4 make row 15 read input 1003.4. Samples whose
			// neighbours fall outside the input are set to 0.
			int hauteur = jmax_result;
			int mid_y = pos_y - hauteur / 2;
			int yf = mid_y + hauteur;
			int dat_num = yf - mid_y;
			int[] tabout = new int[dat_num];

			// Lineaire
			if (mode == 0) 
			{
				double dat = 0;
				int nn = 0;
				for (int i = mid_y; i < yf; i++) 
				{
					// fi is the fractional source row; its integer part and fraction pick the
					// neighbours and the weight.
					double fi = i - delta_y;
					int entier1 = (int)fi;
					if ((entier1 >= 0) && ((entier1 + 1) < (jmax - 1))) 
					{
						int pos_av1 = entier1 * imax + colonne;
						double delta = fi - entier1;
						double dat1 = (double)buf_entree[pos_av1];
						double dat2 = (double)buf_entree[pos_av1 + imax];
						dat = dat1 + delta * (dat2 - dat1);
					}
					else 
					{
						dat = 0;
					}
					// Rounded by adding 0.5 before truncation, then stored after the loop.
					tabout[nn] = (int)(dat + 0.5);
					nn++;
				}
				for (int j = 0; j < dat_num; j++) 
				{
					buf_result[j * imax_result + colonne] = tabout[j];
				}
				return;
			}

			// Hermite
			else if (mode == 1) 
			{
				double dat = 0;
				int nn = 0;
				for (int i = mid_y; i < yf; i++) 
				{
					double fi = i - delta_y;
					int entier1 = (int)fi;
					// Modes 1 to 3 need one row above and two below, so entier1 must be at least
					// 1.
					if ((entier1 >= 1) && ((entier1 + 2) < (jmax - 1))) 
					{
						double m1 = -1.0 / 2.0;
						double p0 = 0.0;
						double p1 = 1.0 / 2.0;
						double delta = fi - entier1;
						double delta2 = delta * delta;
						double delta3 = delta2 * delta;
						int pos_av0 = entier1 * imax + colonne;
						double x0m1 = (double)buf_entree[pos_av0 - imax];
						double x0 = (double)buf_entree[pos_av0];
						double x0p1 = (double)buf_entree[(pos_av0) + imax];
						double x0p2 = (double)buf_entree[(pos_av0) + 2 * imax];
						// Tangents at the two middle rows are built from the neighbouring
						// differences with the fixed weights m1, p0 and p1.
						double n0m1 = (x0 - x0m1) * (1.0 + p0) * (1.0 - m1) * (1.0 - p1) / 2.0;
						n0m1 = n0m1 + (x0p1 - x0) * (1.0 - p0) * (1.0 - m1) * (1.0 + p1) / 2.0;
						double n0p1 = (x0p1 - x0) * (1.0 + p0) * (1.0 - m1) * (1.0 + p1) / 2.0;
						n0p1 = n0p1 + (x0p2 - x0p1) * (1.0 - p0) * (1.0 - m1) * (1.0 - p1) / 2.0;
						// Standard cubic Hermite basis: a0 and a3 weight the two middle values,
						// and a1 and a2 weight the two tangents.
						double a0 = 2.0 * delta3 - 3.0 * delta2 + 1.0;
						double a1 = delta3 - 2 * delta2 + delta;
						double a2 = delta3 - delta2;
						double a3 = -2.0 * delta3 + 3.0 * delta2;
						dat = a0 * x0 + a1 * n0m1 + a2 * n0p1 + a3 * x0p1;
					}
					else 
					{
						dat = 0;
					}
					tabout[nn] = (int)(dat + 0.5);
					nn++;
				}
				for (int j = 0; j < dat_num; j++) 
				{
					buf_result[j * imax_result + colonne] = tabout[j];
				}
				return;
			}	// Fin Hermite

			// Suivant pente quadratique 
			else if (mode == 2) 
			{
				double dat = 0;
				int nn = 0;
				for (int i = mid_y; i < yf; i++) 
				{
					double fi = i - delta_y;
					int entier1 = (int)fi;
					if ((entier1 >= 1) && ((entier1 + 2) < (jmax - 1))) 
					{
						double delta = fi - entier1;
						double delta2 = delta * delta;
						int pos_av0 = entier1 * imax + colonne;
						double y0m1 = (double)buf_entree[pos_av0 - imax];
						double y0 = (double)buf_entree[pos_av0];
						double y0p1 = (double)buf_entree[pos_av0 + imax];
						double y0p2 = (double)buf_entree[pos_av0 + 2 * imax];
						// This cubic passes through y0 at delta 0 and through y0p1 at delta 1,
						// since aa + bb + cc + dd simplifies to y0p1.
						double aa = ((y0p2 - y0p1) - (y0m1) + (y0));
						double bb = ((y0m1) - (y0) - (aa));
						double cc = (y0p1) - (y0m1);
						double dd = (y0);
						dat = aa * delta * delta2 + bb * delta2 + cc * delta + dd;
					}
					else 
					{
						dat = 0;
					}
					tabout[nn] = (int)(dat + 0.5);
					nn++;
				}
				for (int j = 0; j < dat_num; j++) 
				{
					buf_result[j * imax_result + colonne] = tabout[j];
				}
				return;
			}	// Fin quadratique

			// Suivant pente cubique
			else if (mode == 3) 
			{
				double dat = 0;
				int nn = 0;
				for (int i = mid_y; i < yf; i++) 
				{
					double fi = i - delta_y;
					int entier1 = (int)fi;
					if ((entier1 >= 1) && ((entier1 + 2) < (jmax - 1))) 
					{
						double delta = fi - entier1;
						double delta2 = delta * delta;
						int pos_av0 = entier1 * imax + colonne;
						double y0m1 = (double)buf_entree[pos_av0 - imax];
						double y0 = (double)buf_entree[pos_av0];
						double y0p1 = (double)buf_entree[pos_av0 + imax];
						double y0p2 = (double)buf_entree[pos_av0 + 2 * imax];

						// Catmull-Rom coefficients: the result is y0 at delta 0 and y0p1 at delta
						// 1, with slopes set by the outer neighbours.
						double aa = (-0.5 * y0m1 + 1.5 * y0 - 1.5 * y0p1 + 0.5 * y0p2);
						double bb = (y0m1 - 2.5 * y0 + 2 * y0p1 - 0.5 * y0p2);
						double cc = (-0.5 * y0m1 + 0.5 * y0p1);
						double dd = (y0);
						dat = aa * delta * delta2 + bb * delta2 + cc * delta + dd;
					}
					else 
					{
						dat = 0;
					}
					tabout[nn] = (int)(dat + 0.5);
					nn++;
				}
				for (int j = 0; j < dat_num; j++) 
				{
					buf_result[j * imax_result + colonne] = tabout[j];
				}
			}	// Fin cubique
		}

		// --------------------
		// Lissage gaussien
		// --------------------
		private bool filtre_gauss(double[,] profil, double sigma)
		{
			// Convolves row 1 of profil with a normalised Gaussian, mirroring at both ends, then
			// divides by the peak. Row 0 is untouched. Returns false after a message on any
			// exception.
			try 
			{
				int n = profil.Length / 2;
				// The kernel holds at most 500 taps. sigma 20 gives size = 5 * 20 + 1 = 101 and
				// halfsize 50.
				double[] dat = new double[500];

				// CALCUL DE LA TAILLE DU NOYAU
				int size = (int)(5.0 * sigma + 1.0);
				// Minimum size 3, always odd, so the kernel is centred on the sample.
				if (size < 3) size = 3;
				if ((size % 2) == 0) size++;
				int halfsize = (size - 1) / 2;
				if (halfsize < 2) halfsize = 2;

				// CALCUL DU NOYAU
				double sum = 0.0;
				for (int i = 0; i < size; i++) 
				{
					double dg = i - halfsize;
					dat[i] = Math.Exp(-dg * dg / 2.0 / sigma / sigma);
					sum += dat[i];
				}
				// NORMALISATION DU NOYAU
				for (int i = 0; i < size; i++) 
				{
					dat[i] = dat[i] / sum;
				}

				// convolution
				double[] filtered = new double[n];
				int offset, k;
				for (int i = 0; i < n; i++) 
				{
					sum = 0.0;
					for (int j = 0; j < size; j++) 
					{
						offset = (i + j) - halfsize;
						// Mirrored edges: offset -3 reads index 3, and with n 100, offset 102
						// reads 2 * 100 - 102 - 2 = 96.
						if (offset < 0) offset = (-offset);
						if (offset > (n - 1)) offset = 2 * n - offset - 2;
						sum = sum + dat[j] * profil[1, offset];
					}
					filtered[i] = sum;
				}
				// Recopie filtered
				for (int i = 0; i < n; i++) 
				{
					profil[1, i] = filtered[i];
				}
				// Peak search starts just below zero. If all values are at or below it, the
				// division uses that tiny negative value.
				sum = -1.0e-10;
				for (int i = 0; i < n; i++) 
				{
					if (profil[1, i] > sum) sum = profil[1, i];
				}
				for (int i = 0; i < n; i++) 
				{
					profil[1, i] = profil[1, i] / sum;
				}

				return true;
			}
			catch(Exception e) 
			{
				MessageBox.Show("Erreur : " + e);
				return false;
			}
		}

		// -----------------------------------------
		// CALIBRATION EN LONGUEUR D'ONDE VHIRES
		// -----------------------------------------
		public bool calib_file_vhires(String nom_liste,
			double ordre_courant, double[] etoile, double[] neon, 
			double pixel_size, double lambda_first_line,
			double pos_first_line, double diffraction_order, 
			double offset_x, 
			ref double[,] resultat,
			ref double a4, ref double a3, ref double a2, ref double a1, ref double a0,
			ref double rms, ref double resolution, bool flag_interpol,
			ref double[] liste_lambda, ref double[] liste_position,
			ref int taille_finale, 
			double focale,
			bool mode_quick,
			System.Windows.Forms.TextBox txtOut)
		{
			// Parametres optiques instrumentaux
			double r_mu = 0.0174532925199433;
		 	// Locates each listed ThAr line, fits wavelength against pixel, and resamples etoile
		 	// onto a wavelength grid in resultat. The model follows the grating-equation form λ =
		 	// 1e7 (sin α + sin β) / (order · a). r_mu converts degrees to radians, and the fixed
		 	// angle sum is 65.083° + 64.083°.
		 	double ref_d = 64.5;
		 	double a = 110.0;
			double b = 0.583;
		 	double n = 1.0;
		 	double r = 0.0;
			double pixel = pixel_size / 1000.0;		// taille pixel (mm)
			double f = focale;						// focale camera (mm)
			double theta1 = ref_d + b - n;
			double fx = pos_first_line;				// REFERENCE : position X
			double fl = lambda_first_line;			// REFERENCE : longueur d'onde
			double my_order = diffraction_order;
			// Central wavelength of the reference order. With diffraction_order 25 it evaluates to
			// about 6568.6.
			double cosThetaXCosgamma = 10000000.0 
				* Math.Cos(r * r_mu) * 
				(Math.Sin(( ref_d + b) * r_mu) + Math.Sin( theta1 * r_mu)) / 
				my_order / a;
			// Linear dispersion per pixel. For 15 µm pixels, order 25 and focale 328 it is about
			// 0.0727 per pixel.
			double r2KXCos2gamma = 10000000.0 * pixel 
				* Math.Cos(r * r_mu) *
				Math.Cos(theta1 * r_mu) /
				my_order / a / f;
			// Pixel position of the model centre, anchored on the reference line. ref 1000 px at
			// 6562.8 gives 1000 + 5.8 / 0.0727, which rounds to 1080.
			double x_fx = Math.Round ((double)(fx - (fl - cosThetaXCosgamma) / r2KXCos2gamma));

			// Lecture fichier
			FileIO fits = new FileIO();
			double[] data_work = new double[1];
			// List layout: polynomial degree, then dispersion, then the line wavelengths. A failed
			// read returns false.
			if (! fits.ChargeListe(nom_liste, ref data_work)) return false;
			int nombrededonnees = data_work.Length - 2;
			double[] data_lambda = new double[nombrededonnees];
			int i;
			for (i = 2; i < nombrededonnees + 2; i++) 
			{
				data_lambda[i - 2] = data_work[i];
			}
			int k = (int)data_work[0];				// Degre du polynome
			double dispersion = data_work[1];
			// The listed dispersion is rescaled from the 9.08 µm reference pixel: 0.1 with 15 µm
			// pixels becomes 0.165.
			dispersion = dispersion * pixel_size / 9.08;
			// The degree must be 1 to 4, and a dispersion above 500 is rejected, each with a
			// message and false.
			if ((k != 1) && (k != 2) && (k != 3) && (k != 4)) 
			{
				if (Global.LANGUE == "FR")
					MessageBox.Show("Ordre du polynôme dans le fichier " + nom_liste + " incorrect (doit être compris entre 1 et 4).", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
				else
					MessageBox.Show("Invalid polynom order in the file " + nom_liste + " (valid values between 1 and 4).", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}
			if (dispersion > 500.0) 
			{
				if (Global.LANGUE == "FR")
					MessageBox.Show("Valeur de la dispersion spectrale incorrecte dans le fichier " + nom_liste + ".", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
				else
					MessageBox.Show("Invalid dispersion value in the file " + nom_liste + ".", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}
			// Variables intermediaires
			int x0;
			int x1;

			double[] X1_s = new double[nombrededonnees];
			double[] Y1_s = new double[nombrededonnees];
			double[] A = new double[5];	// (k+1)
			// The line lists are replaced with fresh arrays sized to this file's line count, and
			// are filled as lines are measured.
			liste_lambda = new double[nombrededonnees];
			liste_position = new double[nombrededonnees];

			// ---------------------------------------
			Processing processing = new Processing();
			double max = 0.0;
			double y1 = 0.0;
			int itest = 0;
			double maxmean = 0.0;

			if( ! mode_quick) 
			{
				txtOut.Text = txtOut.Text + "Order : " + ordre_courant.ToString() + Environment.NewLine; 
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();
			}

			for (i = 0; i < nombrededonnees; i++) 
			{
				double lambda = data_lambda[i];
				// The prediction uses the actual order number, while x_fx stays tied to the
				// reference order.
				my_order = ordre_courant;
				cosThetaXCosgamma = 10000000.0 * Math.Cos(r * r_mu) * (Math.Sin((ref_d + b) * r_mu) + Math.Sin(theta1 * r_mu)) / my_order / a;
				r2KXCos2gamma = 10000000.0 * pixel * Math.Cos(r * r_mu)
					* Math.Cos(theta1 * r_mu) / my_order / a / f;
				// Predicted pixel of the line, including the per-order offset_x supplied by the
				// caller.
				double exacte = ((lambda - cosThetaXCosgamma) / r2KXCos2gamma + x_fx + offset_x);
				// The prediction must lie at least 3 guard widths from the start and 4 from the
				// end; each width is 1 pixel at 15 µm pixels. Any line outside this range aborts
				// the calibration.
				if( exacte < 3 * (int)(9.08 / pixel_size * focale / 450.0 + 1.0) 
					|| exacte > neon.Length - (4.0 * (int)(9.08 / pixel_size * focale / 450.0 + 1.0) ) )
				{
					if (Global.LANGUE == "FR")
						MessageBox.Show("La longueur d'onde " + data_lambda[i].ToString() + " A  dans le fichier " + nom_liste + " est incorrecte.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
					else
						MessageBox.Show("The wavelength " + data_lambda[i].ToString() + " A  in the file " + nom_liste + " is not valid.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false;
				}
				// Coarse search window of about ±7.5 pixels at 15 µm, where line_pos_emission
				// picks the line pixel itest.
				x0 = (int)(exacte - 154.36 / pixel_size * focale / 450.0);
				x1 = (int)(exacte + 154.36 / pixel_size * focale / 450.0);

				// Ameliore la position au pixel pres
				processing.line_pos_emission(neon, x0, x1, ref itest);

				if( ! mode_quick) 
				{
					if (Global.LANGUE == "FR")
						txtOut.Text = txtOut.Text + "Raie : " + data_lambda[i].ToString() + "    X0 = " + exacte.ToString() + "    X1 = " + itest.ToString() + Environment.NewLine; 
					else
						txtOut.Text = txtOut.Text + "Line : " + data_lambda[i].ToString() + "    X0 = " + exacte.ToString() + "   X1 = " + itest.ToString() + Environment.NewLine; 
					txtOut.SelectionStart = txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();
				}

				// Fine window of about ±2.6 pixels around itest. line_pos returns the refined
				// position y1 and the peak max.
				x0 = (int)(itest - 54.48 / pixel_size * focale / 450.0);
				x1 = (int)(itest + 54.48 / pixel_size * focale / 450.0);
				processing.line_pos(neon, x0, x1, ref max, ref y1);
				
				X1_s[i] = y1;
				Y1_s[i] = 1;
				// Peaks are averaged into maxmean, which feeds the resolution estimate.
				maxmean += max;
				liste_lambda[i] = data_lambda[i];
				liste_position[i] = y1;
			}

			maxmean = maxmean / nombrededonnees;
			double mydata = 0;
			// Calcul les coefficient du polynome
			MathLib math = new MathLib();
			A[4] = A[3] = A[2] = A[1] = A[0] = 0;
			// Fits wavelength against measured position, with unit weights, to degree k. Unused
			// higher coefficients remain 0.
			math.fitPoly(nombrededonnees, k, X1_s, data_lambda, Y1_s, A, ref rms);
			// The first call fixes taille_finale. Every later call passes it back so all resampled
			// spectra share that length.
			if (taille_finale == 0) 
			{
				processing.pic2data3(
					etoile, 
					ref resultat,
					A[4], A[3], A[2], A[1], A[0],
					0, A[0] + 0.02,
					dispersion / 2.0, 
					flag_interpol, ref mydata);

				taille_finale = resultat.Length / 2;
			}
			else
				processing.pic2data3(etoile, ref resultat,
					A[4], A[3], A[2], A[1], A[0],
					0, A[0] + 0.02,
					dispersion / 2.0,
					flag_interpol, taille_finale, ref mydata);
			a4 = A[4];
			a3 = A[3];
			a2 = A[2];
			a1 = A[1];
			a0 = A[0];
			// Resolution is derived from the fitted coefficients, the mean line peak and the
			// spectrum length.
			processing.compute_resolution(A[4], A[3], A[2], A[1], A[0], 0.0, maxmean, etoile.Length, ref resolution);
			return true;
		}

		// ------------------------------------------------------
		// Divise un spectre par une reponse
		// ------------------------------------------------------
		public bool divise_reponse(double[,] etoile,
			double[,] reponse, String nom_rep,
			System.Windows.Forms.TextBox txtOut)
		{
			// Divides row 1 of etoile, in place, by a spline through the response. Points outside
			// the response's wavelength range, or where the spline is 0, are divided by the
			// response mean instead. The response must be sorted by wavelength, with the first and
			// last rows as its range. Always returns true.
			FileIO fits0 = new FileIO();
			FileIO fits = new FileIO();
			double[] X, Y, Y2, B, C, D;
			int n = reponse.Length / 2;
			int N = etoile.Length / 2;

			if (Global.LANGUE == "FR")
				txtOut.Text = txtOut.Text + "Corrige par la réponse " + nom_rep + "\r\n"; 
			else
				txtOut.Text = txtOut.Text + "Correct by response " + nom_rep + "\r\n"; 
			txtOut.SelectionStart = txtOut.TextLength;
			txtOut.ScrollToCaret();
			Application.DoEvents();

			// Détermine la valeur moyenne de la réponse
			double valmax = 0;
			for (int i = 0; i < n; i++) 
			{
				valmax = valmax + reponse[i, 1];
			}
			// Mean response level, replaced by 1 when it is 0 so the fallback division stays
			// finite.
			valmax = valmax / n;
			if (valmax == 0) valmax = 1;
			X = new double[n];
			Y = new double[n];
			B = new double[n];
			C = new double[n];
			D = new double[n];
			Y2 = new double[n];
			for (int i = 0; i < n; i++) 
			{
				X[i] = reponse[i, 0];
				Y[i] = reponse[i, 1];
			}
			// Spline ajustement
			MathLib math = new MathLib();
			math.spline(n, X, Y, B, C, D);
			for (int k = 0; k < N; k++) 
			{
				double lambda = etoile[k, 0];
				if ((lambda < reponse[0, 0]) || (lambda > reponse[n - 1, 0])) 
				{
					etoile[k, 1] = etoile[k, 1] / valmax;
				}
				else 
				{
					// Interpolation
					double dat = math.seval(n, lambda, X, Y, B, C, D, false);
					if (dat != 0)
						etoile[k, 1] = etoile[k, 1] / dat;
					else 
						etoile[k, 1] = etoile[k, 1] / valmax;
				}
			}
			return true;
		}

		// -----------------------------------------
		// ECRITURE DU FICHIER FITS
		// -----------------------------------------
		public bool MakeFits_vhires(double[,] spectre, 
			String working_path, String subpath, String nom_objet, 
			int ordre_courant, double exposure_time, 
			DateTime date, string date_fits, double jd_start, double jd_mid, double jd_hel, 
			String true_exposure,
			String instrument, String site, String observateur, 
			double longitude, double latitude, double altitude,
			String resolution_power,
			ref int nb_ordre, ref String gen_out, ref String gen_out0,
			bool AddObserver)
		{
			try 
			{
				FITS header;
				String sy = date.Year.ToString();
				String sM = date.Month.ToString();
				if (date.Month < 10.0) 
					sM = "0" + sM;
				String sd = date.Day.ToString();
				if (date.Day < 10.0) 
					sd = "0" + sd;
				double sh = date.Hour;
				double sm = date.Minute;
				double ss = date.Second;
				// Day fraction for the name. The date rebuilt by the caller usually reproduces the
				// same three digits.
				double since_midnight = (sh + sm / 60.0 + ss / 3600.0) / 24.0;
				String decimale = since_midnight.ToString(".000", CultureInfo.InvariantCulture);
				decimale = decimale.Replace(".", "");
				// Prefix with a trailing underscore, for example "_mystar_" + YYYYMMDD + "_938_".
				// The order number and optional observer are appended to it.
				String time_date = "_" + nom_objet.Replace(" ","").ToLower() + "_" + sy + sM + sd + "_" + decimale + "_";

				// ------------------------------
				int num_ligne = spectre.Length / 2;
				double heliocentric_to_add = 0;
				// --------------
				header.bitpix = -32;
				header.naxis = 1;
				header.naxis1 = num_ligne;
				header.naxis2 = 0;
				header.crval1 = spectre[0, 0];
				// Linear step from the first and last wavelengths. It assumes the spectrum is
				// evenly spaced.
				header.cdelt1 = (spectre[num_ligne - 1, 0] - spectre[0, 0]) / (num_ligne - 1);
				header.objname = nom_objet;
				header.date_obs = date_fits;
				header.exptime = exposure_time; 
				header.bss_inst = instrument;
				header.bss_site = site;
				header.bss_typical_resolution = "";
				header.bss_resolution = "";
				header.bss_wave_resolution = "";
				
				// A non-empty resolution text must parse as a number, otherwise the catch returns
				// false.
				if( resolution_power!="" ) header.resolution = Convert.ToDouble(resolution_power); 
				else header.resolution=0;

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
				header.bss_vhel = Math.Round(heliocentric_to_add,3);
				header.bss_cosm = "Removed";
				header.bss_tell = "None";
				header.bss_norm = "None";
				header.bss_ord = time_date;
				header.version = Global.VERSION;
				header.comment1 = "Generated by ISIS software";
				header.comment2 = "";
				header.objra = "";
				header.objdec = "";
				header.objbmag = 0.0;
				header.objvmag = 0.0;
				header.sptype = "";
				header.objrv = 0.0;
				header.jd_obs = Math.Round(jd_start, 4);
				header.jd_mid = Math.Round(jd_mid,4);	
				header.jd_hel = Math.Round(jd_hel,4);	
				header.exptime2 = true_exposure;

				header.longitude = longitude;
				header.latitude = latitude;
				header.altitude = altitude;

				String working_path1;
				if (! AddObserver) working_path1 = working_path + time_date + ordre_courant.ToString() + Global.FITS;
				else working_path1 = working_path + time_date + ordre_courant.ToString() + "_" + observateur + Global.FITS;
				float[] datas = new float[num_ligne];
				for (int i = 0; i < num_ligne; i++) 
				{
					// Only intensities are stored; wavelengths are carried by crval1 and cdelt1.
					datas[i] = (float)spectre[i, 1];	// Ne pas confondre !  datas correspond à 1 ordre
				}
				FitsUtil f_util = new FitsUtil();
				f_util.writeFits_Bess(working_path1, datas, header);
				// ----------------------------
				gen_out = working_path1;
				gen_out0 = time_date;
			}
			catch(Exception e) 
			{
				MessageBox.Show("Erreur : " + e.Message);
				return false;
			}
			return true;
		}

		// --------------------------------------------------
		// Divise un spectre par une reponse version whires
		// --------------------------------------------------
		public void divise_reponse_whires(double[,] spectre,
			double[,] reponse)
		{
			// Same as divise_reponse, except that points outside the response's wavelength range
			// are set to 0 instead of scaled. It prints nothing and returns nothing.
			FileIO fits0 = new FileIO();
			FileIO fits = new FileIO();
			double[] X, Y, Y2, B, C, D;
			int n = reponse.Length / 2;
			int N = spectre.Length / 2;

			// Détermine la valeur moyenne de la réponse
			double valmax = 0;
			for (int i = 0; i < n; i++) valmax = valmax + reponse[i, 1];
			// A zero mean is replaced by 1, so the fallback division for a zero spline value stays
			// finite.
			valmax = valmax / n;
			if (valmax == 0) valmax = 1;
			X = new double[n];
			Y = new double[n];
			B = new double[n];
			C = new double[n];
			D = new double[n];
			Y2 = new double[n];
			for (int i = 0; i < n; i++) 
			{
				X[i] = reponse[i, 0];
				Y[i] = reponse[i, 1];
			}
			// Spline ajustement
			MathLib math = new MathLib();
			math.spline(n, X, Y, B, C, D);
			for (int k = 0; k < N; k++) 
			{
				double lambda = spectre[k, 0];
				if ((lambda < reponse[0, 0]) || (lambda > reponse[n - 1, 0])) 
				{
					spectre[k, 1] = 0.0;
				}
				else 
				{
					// Interpolation
					double dat = math.seval(n, lambda, X, Y, B, C, D, false);
					if (dat != 0.0)
						spectre[k, 1] = spectre[k, 1] / dat;
					else 
						spectre[k, 1] = spectre[k, 1] / valmax;
				}
			}
		}
		
		// -----------------------------------------
		// ECRITURE DU FICHIER XML EXTENDED HEADER
		// -----------------------------------------
		private void write_xml_vhires(String path,
			String generic, String nom_objet,
			String instrument, String observatoire, String observateur,
			String nom_generique, int nb,
			String nom_offset, String nom_dark, String nom_flat,
			String nom_tung, String nom_thar, 
			String nom_cosmetique,
			String reponse, bool cosmique,
			int PosX, int PosY, double DeltaHour, double PixelSize, double LambdaRef, int MedianFilter, int BinningFactor)
		{
			// Writes the run parameters to path + generic + "_full.xml" as UTF-8 with indentation
			// 2. Empty text values are written as "NA", and numbers use the current culture's
			// format.
			XmlTextWriter writer = new XmlTextWriter(path + generic + "_full.xml", Encoding.UTF8);
			writer.WriteStartDocument(true);
			writer.Formatting = Formatting.Indented;
			writer.Indentation = 2;
			writer.WriteComment(Global.VERSION);
			// VHIRES
			writer.WriteStartElement("VHIRES");
			// Object name
			writer.WriteElementString("ObjectName", nom_objet);
			// Processing date /time
			writer.WriteElementString("ProcessingDate", DateTime.Now.ToString("dd/MM/yyyy  HH:mm:ss"));
			// Path
			writer.WriteElementString("Path", path);
			// Instrument
			if (instrument.Length == 0) writer.WriteElementString("Instrument", "NA");
			else writer.WriteElementString("Instrument", instrument);
			// Observatory
			if (observatoire.Length == 0) writer.WriteElementString("Site", "NA");
			else writer.WriteElementString("Site", observatoire);
			// Operator
			if (observateur.Length == 0) writer.WriteElementString("Observer", "NA");
			else writer.WriteElementString("Observer", observateur);
			// Generic
			writer.WriteElementString("GenericName", nom_generique.Trim());
			// Number
			writer.WriteElementString("Number", nb.ToString());
			// Offset
			if (nom_offset.Trim().Length == 0) writer.WriteElementString("Offset", "NA");
			else writer.WriteElementString("Offset", nom_offset.Trim());
			// Dark
			if (nom_dark.Trim().Length == 0) writer.WriteElementString("Dark", "NA");
			else writer.WriteElementString("Dark", nom_dark.Trim());
			// Flat
			if (nom_flat.Trim().Length == 0) writer.WriteElementString("PRNU", "NA");
			else writer.WriteElementString("PRNU", nom_flat.Trim());
			// Tungsten
			if (nom_tung.Trim().Length == 0) writer.WriteElementString("Tungsten", "NA");
			else writer.WriteElementString("Tungsten", nom_tung.Trim());
			// Thorium
			if (nom_thar.Trim().Length == 0) writer.WriteElementString("ThAr", "NA");
			else writer.WriteElementString("ThAr", nom_thar.Trim());
			// Correction file
			if (nom_cosmetique.Trim().Length == 0) writer.WriteElementString("CosmeticFile", "NA");
			else writer.WriteElementString("CosmeticFile", nom_cosmetique.Trim());
			// Reponse instrumentale
			if (reponse.Trim().Length == 0) writer.WriteElementString("Response", "NA");
			else writer.WriteElementString("Response", reponse.Trim());
			// Cosmic
			if (cosmique) writer.WriteElementString("CosmicRaysFilter", "Yes");
			else writer.WriteElementString("CosmicRaysFilter", "No");
			// Parametres
			writer.WriteElementString("PosX", PosX.ToString());
			// Numeric parameters are written with ToString, so the decimal separator follows the
			// current culture.
			writer.WriteElementString("PosY", PosY.ToString());
			writer.WriteElementString("DeltaHour", DeltaHour.ToString());
			writer.WriteElementString("PixelSize", PixelSize.ToString());
			writer.WriteElementString("LambdaRef", LambdaRef.ToString());
			writer.WriteElementString("MedianFilter", MedianFilter.ToString());
			writer.WriteElementString("Binning", BinningFactor.ToString());

			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
			// Closing the writer flushes it and releases the file.
			writer.Close();
		}
	}
}
