/*
 * Drives the calibration buttons (offset, dark, cosmetic, flat) and the display side of the form:
 * loading an image, its scrollbars and its threshold trackbars. Each calibration handler reads the
 * working directory from txtPath and makes sure it ends with a backslash. It then prefers a
 * "calib" subfolder for master files, checks counts and that the numbered input files exist, greys
 * out the five calibration buttons and calls the matching Processing method synchronously.
 * header_2D_courant is shared by reference with every computation and with image loading.
 * buffer_display, m_bmpBuffer and the m_current_x0/y0 offsets tie loading, scrolling and threshold
 * changes to picDisplay.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization;
using System.Resources;
using System.IO;
using System.Media;

namespace dalsavan
{
  public partial class Form1 : System.Windows.Forms.Form
  {
		/// <summary>
		/// Static, so other code can read or set the ProgrammeStatus flag without holding a form
		/// instance.
		/// </summary>
		public static bool StopPgm {get {return ProgrammeStatus;} set {ProgrammeStatus=value;}}
		//-------------------------------------------------------------------------------
		// Calibration
		//-------------------------------------------------------------------------------
		private void btnGoOffset_Click_1(object sender, System.EventArgs e)
		{
			// Any exception raised during validation or computation is caught here and shown with
			// its full text in a message box.
			try
			{
				// Only path and path_calib carry user input for the offset. coef_dark is 1 and
				// every geometric or spectral field is 0.
				PARAM param=	new PARAM();
				param.wide_y = 0;
				param.pos_y = 0;
				param.coef_dark = 1;
				param.slant = 0;
				param.tilt = 0;
				param.lambda1 = 0;
				param.lambda2 = 0;
				param.radius = 0;
				//
				// Répertoire de travail
				//
				string buf1 = txtPath.Text.Trim();    // répertoire de travail 
				if (buf1 == "") 
				{
					MessageBox.Show("Le chemin du répertoire de travail n'est pas fourni.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
				// buf1 cannot be empty here, so Substring(Length-1, 1) is in range. The trailing
				// backslash lets the later concatenations form paths, e.g. "D:\obs" becomes
				// "D:\obs\".
				if (buf1.Substring(buf1.Length-1, 1) != "\\")   {buf1 += "\\";}
				param.path = buf1;
				// Master files are read from and written to "calib\" when that folder exists under
				// the working directory, otherwise to the working directory itself.
				if (Directory.Exists(buf1+"calib")) 
				{
					param.path_calib = buf1+"calib\\";
				}
				else 
				{
					param.path_calib = buf1;
				}
				//
				// FICHIERS
				//
				// FICHIERS IMAGES X bruts
				string buf2 = buf1+txtGenOffset.Text;                 		// SERIE d'IMAGES
				// The output offset goes to path_calib, while the raw series prefix in buf2 stays
				// relative to the working directory.
				string bufcalib = param.path_calib+txtOutOffset.Text;	// Offset
				// NOMBRE d'IMAGES X bruts
				int nb_data;
				// int.Parse throws on empty or non-numeric text. The catch turns that into a
				// message and aborts before any file is touched.
				try {nb_data = int.Parse(txtNbOffset.Text);}
				catch (Exception) 
				{
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Le nombre d'images est invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					else
					{
						MessageBox.Show("Invalid number of images.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);   
					}
				  return;
				}
				// Zero or a negative count parses fine but would leave the series empty, so it is
				// rejected as well.
				if (nb_data < 1) 
				{
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Le nombre d'images est invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					else
					{
						MessageBox.Show("Invalid number of images.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);   
					}
					return;
				}
				//
				// Existence des fichiers
				//
				for (int i=1; i<=nb_data; i++)
				{
					// Input names are prefix + index + Global.FITS, with the index running from 1
					// to nb_data. Prefix "off" with nb_data 3 checks off1, off2 and off3. The
					// first missing file aborts the whole run.
					string buf6 = buf1+txtGenOffset.Text.Trim()+i.ToString()+Global.FITS;
					if (!File.Exists(buf6)) 
					{
						MessageBox.Show("Le fichier "+buf6+" est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return;
					}
				}
				
				//-----------------------------------------------------------
				// Calcul de l'offset
				//-----------------------------------------------------------

				Processing processing = new Processing();
				
				// All five calibration buttons are greyed out before the synchronous call and
				// re-enabled after it returns.
				btnGoOffset.Enabled = false;
				btnGoDark.Enabled = false;
				btnGoFlat.Enabled = false;
				btnGoCosme.Enabled = false;
				btnGoConstante.Enabled = false;
				// header_2D_courant is passed by reference, so the computation can replace the
				// header the form later shows. The txtOutInfo1 control is handed over along with
				// the crop flag.
				processing.ComputeOffset(buf2, bufcalib, nb_data, param, ref header_2D_courant, flag_crop, txtOutInfo1);
				btnGoDark.Enabled = true;
				btnGoFlat.Enabled = true;
				btnGoOffset.Enabled = true;
				btnGoCosme.Enabled = true;
				btnGoConstante.Enabled = true;
			}
			catch (System.Exception error)
			{
				MessageBox.Show("Erreur : "+error, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		
		/// <summary>
		/// Same sequence as the offset handler, but coef_dark comes from the user and an offset
		/// master is read in addition to the raw series.
		/// </summary>
		private void btnGoDark_Click_1(object sender, System.EventArgs e)
		{
			try
			{
				PARAM param=	new PARAM();
				double lbuf;
				// TryParse is used instead of Parse, so a bad coefficient is reported without an
				// exception.
				if (!double.TryParse(txtCoefDark.Text, out lbuf)) 
				{
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("La valeur du coefficient est incorrect", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					else
					{
						MessageBox.Show("The coefficient value is not valide", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					return;
				}
				param.coef_dark = lbuf;
				param.slant = 0;
				param.tilt = 0;
				param.lambda1 = 0;
				param.lambda2 = 0;
				param.wide_y = 0;
				param.pos_y = 0;
				param.radius = 0;
				//
				// Répertoire de travail
				//
				string buf1 = txtPath.Text.Trim();
				if (buf1 == "") 
				{
					MessageBox.Show("Le chemin du répertoire de travail n'est pas fourni.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
				if (buf1.Substring(buf1.Length-1, 1) != "\\")   {buf1 += "\\";}
				param.path = buf1;
				if (Directory.Exists(buf1+"calib")) 
				{
					param.path_calib = buf1+"calib\\";
				}
				else 
				{
					param.path_calib = buf1;
				}
				//
				// FICHIERS
				//
				// FICHIERS IMAGES X bruts
				string buf2 = buf1+txtGenDark.Text;							// SERIE d'IMAGES
				// The offset and dark names resolve against path_calib, the folder the offset
				// handler writes to. A master produced there can therefore be named directly.
				string bufoffset = param.path_calib+txtOffsetDark.Text;		// OFFSET
				string bufdark = param.path_calib+txtOutDark.Text;	// DARK
				// NOMBRE d'IMAGES X bruts
				int nb_data;
				try {nb_data = int.Parse(txtNbDark.Text);}
				catch (Exception) 
				{
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Le nombre d'images est incorrect.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					else
					{
						MessageBox.Show("Invalid number of images.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);   
					}
				  return;
				}
				if (nb_data < 1) 
				{
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Le nombre d'images est invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					else
					{
						MessageBox.Show("Invalid number of images.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);   
					}
					return;
				}
				//
				// Existence des fichiers
				//
				for (int i=1; i<=nb_data; i++)
				{
					// Unlike the offset handler, the missing-file message here follows
					// Global.LANGUE.
					string buf6 = buf1+txtGenDark.Text.Trim()+i.ToString()+Global.FITS;
					if (!File.Exists(buf6)) 
				  {
						if (Global.LANGUE == "FR")
						{
							MessageBox.Show("Le fichier "+buf6+" est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
						else
						{
							MessageBox.Show("File "+buf6+" not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}      
				    return;
				  }
				}

				//-----------------------------------------------------------
				// Calcul du dark
				//-----------------------------------------------------------

				Processing processing = new Processing();
				btnGoOffset.Enabled = false;
				btnGoDark.Enabled = false;
				btnGoFlat.Enabled = false;
				btnGoCosme.Enabled = false;
				btnGoConstante.Enabled = false;
				processing.ComputeDark(buf2, bufoffset, bufdark, nb_data, param, ref header_2D_courant, flag_crop, txtOutInfo1);
				btnGoOffset.Enabled = true;
				btnGoDark.Enabled = true;
				btnGoFlat.Enabled = true;
				btnGoCosme.Enabled = true;
				btnGoConstante.Enabled = true;
			}			
			catch (System.Exception error)
			{
				MessageBox.Show("Erreur : "+error, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
  
		/// <summary>
		/// Needs no PARAM and no image count. It has no try/catch of its own and does not check
		/// that the dark file exists before computing.
		/// </summary>
		private void btnGoCosme_Click_1(object sender, System.EventArgs e)
		{
			//
			// Répertoire de travail
			//
			string buf1 = txtPath.Text.Trim();
			if (buf1 == "") 
			{
				MessageBox.Show("Le chemin du répertoire de travail n'est pas fourni.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			// path_calib is kept in a local here because no PARAM is built for this computation.
			if (buf1.Substring(buf1.Length-1, 1) != "\\")   {buf1 += "\\";}
			string path_calib;
			if (Directory.Exists(buf1+"calib")) 
			{
				path_calib = buf1+"calib\\";
			}
			else 
			{
				path_calib = buf1;
			}
			//
			// FICHIERS
			//
			string buf2 = path_calib+txtCosmeDark.Text;		// DARK
			// Both the input dark and the output cosmetic file live in the calibration folder.
			string bufcosme = path_calib+txtOutCosme.Text;	// COSME

			int seuil;
			// The threshold must be an integer. Any parse failure aborts with a message.
			try {seuil = int.Parse(txtCosmeSeuil.Text);}
			catch(Exception)
			{
				if (Global.LANGUE == "FR")
				{
					MessageBox.Show("La valeur du seuil est incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else
				{
					MessageBox.Show("Incorrect threshold value.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				return;
			}
			//-----------------------------------------------------------
			// Calcul du cosme
			//-----------------------------------------------------------
			Processing processing = new Processing();
			btnGoOffset.Enabled = false;
			btnGoDark.Enabled = false;
			btnGoFlat.Enabled = false;
			btnGoCosme.Enabled = false;
			btnGoConstante.Enabled = false;
			// Takes only the dark path, the output path, the threshold, the header and the info
			// control. No crop flag is passed.
			processing.ComputeCosme(buf2, bufcosme, seuil, ref header_2D_courant, txtOutInfo1);
			
			btnGoOffset.Enabled = true;
			btnGoDark.Enabled = true;
			btnGoFlat.Enabled = true;
			btnGoCosme.Enabled = true;
			btnGoConstante.Enabled = true;
		}

		/// <summary>
		/// Dark and offset masters are optional here, and a column-gain correction can be requested
		/// with a Y range.
		/// </summary>
		private void btnGoFlat_Click_1(object sender, System.EventArgs e)
		{
			try
			{
				// Same neutral PARAM as the offset handler. Only the two paths are filled from the
				// form.
				PARAM param=	new PARAM();
				param.wide_y = 0;
				param.pos_y = 0;
				param.coef_dark = 1;
				param.slant =0;
				param.tilt = 0;
				param.lambda1 = 0;
				param.lambda2 = 0;
				param.radius = 0;
				//
				// Répertoire de travail
				//
				string buf1 = txtPath.Text.Trim();
				if (buf1 == "") 
				{
					MessageBox.Show("Le chemin du répertoire de travail n'est pas fourni.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
				if (buf1.Substring(buf1.Length-1, 1) != "\\")   {buf1 += "\\";}
				param.path = buf1;
				if (Directory.Exists(buf1+"calib")) 
				{
					param.path_calib = buf1+"calib\\";
				}
				else 
				{
					param.path_calib = buf1;
				}
				//
				// FICHIERS
				//
				string buf2 = buf1+txtGenFlat.Text.Trim();		// SERIE d'IMAGES
				string bufdark;
				// An empty dark name is passed as "" instead of path_calib alone, so ComputeFlat
				// receives an empty string when no dark is given.
				if (txtDarkFlat.Text.Trim() == "") {bufdark="";}
				else{bufdark = param.path_calib+txtDarkFlat.Text.Trim();}
				string bufoffset;
				// The offset master follows the same rule: empty text gives "".
				if (txtOffsetFlat.Text.Trim() == "") {bufoffset = "";}
				else {bufoffset = param.path_calib+txtOffsetFlat.Text.Trim();}
				string bufflat = param.path_calib+txtOutFlat.Text.Trim();
				// NOMBRE d'IMAGES X bruts
				int nb_data;
				try {nb_data = int.Parse(txtNbFlat.Text);}
				catch (Exception) 
				{
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Le nombre d'images est invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					else
					{
						MessageBox.Show("Invalid number of images.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);   
					}
				  return;
				}
				if (nb_data < 1) 
				{
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Le nombre d'images est invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					else
					{
						MessageBox.Show("Invalid number of images.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);   
					}
				return;
			}
			//
			// Coordonnées gainages
			//
				int y_gain_max;
				// Both Y coordinates must parse as integers even when column gain is unchecked,
				// because they are always passed to ComputeFlat.
				if (!int.TryParse(txtGainColonneYmax.Text, out y_gain_max)) 
				{
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Coordonnée Ymax incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					else
					{
						MessageBox.Show("Invalid Ymax coordinate value.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					return;
				}
				int y_gain_min;
				if (!int.TryParse(txtGainColonneYmin.Text, out y_gain_min)) 
				{
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Coordonnée Ymin incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					else
					{
						MessageBox.Show("Invalid Ymin coordinate value.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					return;
				}
				// target stays 0 on every path through this handler.
				double target=0 ;
				// The range checks apply only when column gain is checked. A coordinate equal to 0
				// is rejected, and so is Ymin greater than Ymax. Ymin 50 with Ymax 50 passes.
				if (chkGainColonne.Checked)
				{
					if ( (y_gain_max==0) || (y_gain_min==0) ) 
					{
						if (Global.LANGUE == "FR")
						{
							MessageBox.Show("Coordonnée incorrecte (Ymin = Ymax).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
						else
						{
							MessageBox.Show("Invalid coordinate (Ymin = Ymax).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
						return;
					}
					if (y_gain_min>y_gain_max) 
					{
						if (Global.LANGUE == "FR")
						{
							MessageBox.Show("Coordonnée incorrecte (Ymin > Y max).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
						else
						{
							MessageBox.Show("Invalid Coordinate (Ymin > Y max).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);   
						}
						return;
					}
				}
				//
				// Existence des fichiers
				//
				for (int i=1; i<=nb_data; i++)
				{
					string buf6 = buf1+txtGenFlat.Text.Trim()+i.ToString()+Global.FITS;
					if (!File.Exists(buf6)) 
					{
						if (Global.LANGUE == "FR")
						{
							MessageBox.Show("Le fichier "+buf6+" est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
						else
						{
							MessageBox.Show("File "+buf6+" not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
				    return;
				  }
				}

				//-----------------------------------------------------------
				// Calcul du flat
				//-----------------------------------------------------------

				Processing processing = new Processing();
				btnGoOffset.Enabled = false;
				btnGoDark.Enabled = false;
				btnGoFlat.Enabled = false;
				btnGoCosme.Enabled = false;
				btnGoConstante.Enabled = false;
				// The checkbox state and the Y range are forwarded as they stand, so with the box
				// unchecked the coordinates still travel but were not range-checked.
				processing.ComputeFlat(buf2, bufdark, bufoffset, bufflat, nb_data, param, ref header_2D_courant, flag_crop, chkGainColonne.Checked, y_gain_min, y_gain_max, target, txtOutInfo1);
				
				btnGoOffset.Enabled = true;
				btnGoDark.Enabled = true;
				btnGoFlat.Enabled = true;
				btnGoCosme.Enabled = true;
				btnGoConstante.Enabled = true;
			}
			catch (System.Exception error)
			{
				MessageBox.Show("Erreur : "+error, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		
		//-------------------------------------------------------------
		// Scroll
		//-------------------------------------------------------------
		private void vScrollBar_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			// Maps the scrollbar value linearly onto a pixel offset. The difference m_panHeight -
			// m_imgHeight is negative when the image is taller than the panel. With panel 500,
			// image 800, range 0..100 and value 50: (500-800)*50/100 = -150. Multiplying before
			// dividing keeps integer precision.
			int myval = vScrollBar.Value;
			int mypos = (m_panHeight-m_imgHeight)*(myval-vScrollBar.Minimum)/(vScrollBar.Maximum-vScrollBar.Minimum);
			// The new offset is stored and picDisplay is invalidated, which requests a repaint.
			m_current_y0 = mypos;
			picDisplay.Invalidate();
		}
		//
		private void hScrollBar_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			int myval = hScrollBar.Value;
			// Horizontal counterpart of the vertical mapping, using widths instead of heights.
			int mypos = (m_panWidth-m_imgWidth)*(myval-hScrollBar.Minimum)/(hScrollBar.Maximum-hScrollBar.Minimum);
			m_current_x0 = mypos;
			picDisplay.Invalidate();
		}
		//----------------------------------------------------------------
		// Open an image, then display it
		//----------------------------------------------------------------
		/// <summary>load an image and display it</summary>
		/// <param name="flag">0=from path+filename, 1=from dialog</param>
		/// <param name="dialog_name">fichier image</param>
		/// <returns>true=OK, false=NOK</returns>
		private bool ChargeAfficheImage(int flag, string dialog_name)
		{
			//
			// Chemins complets des fichiers images
			//
			string buf;
			// The previous dimensions are kept so that scrollbars are reset later only when the
			// new image has a different size.
			int old_width = 0;
			int old_height = 0;
			if (buffer_display.pic != null)
			{
				old_width = buffer_display.imax;
				old_height = buffer_display.jmax;;
			}
			// Chemins d'accès
			string path1 = txtPath.Text.Trim();    // répertoire de travail 
			if (path1 == "") 
			{
				MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
				return false;
			}
			// Same trailing-backslash rule as the calibration handlers. path1 is also handed to
			// the RAW loader.
			if (path1.Substring(path1.Length-1, 1) != "\\")   {path1 += "\\";}
			FileIO fileio;
			// Nom du fichier image
			if (flag == 0)
			{
				string fbuf1 = txtLoadName.Text.Trim();
				// With flag 0 the name comes from txtLoadName and gets the Global.FITS suffix
				// added.
				buf = path1+fbuf1+Global.FITS;   // fichier nom + .fit
			}
			else
			{
				// With flag 1, dialog_name is already a full path and is used unchanged.
				buf = dialog_name;  // par browse, chemin et fichiers complet
			}
			//---------------------------------------
			// Nouvelle image
			//---------------------------------------
			buffer_display.pic = null;
			buffer_display.date = null;
			buffer_display.imax = 0;
			buffer_display.jmax = 0;
			buffer_display.jd = 0;
			buffer_display.exposure = 0;
			Clear_Header_2D(ref header_2D_courant);
			fileio = new FileIO();
			//------------------------------------
			// Load the image
			//------------------------------------
			if (Global.LANGUE == "FR")
			{
				lblDisplayImage.Text = "Image affichée : "+buf.ToLower();
			}
			else
			{
				lblDisplayImage.Text = "Displayed image : "+buf.ToLower();
			}
			// The extension is taken from dialog_name, not buf. Callers with flag 0 pass "", which
			// gives an empty extension and always routes to the FITS loader.
			string extension = Path.GetExtension(dialog_name.ToLower());
			// These camera RAW extensions go through LoadImageRaw. The RAW branch loads only when
			// flag is 1, and other flag values load nothing.
			if (extension == ".cr2" || extension == ".nef" || extension == ".pef" || extension == ".mrw" || extension == ".raf" || extension == ".arw" || extension == ".orf" || extension == ".dng")
			{
				// load first image after RAW charcterization
				if (flag == 1) 
				{
				    this.Cursor = Cursors.WaitCursor;
					// The wait cursor is restored on both the failure and the success path.
					if (!fileio.LoadImageRaw(path1, buf, ref buffer_display, ref header_2D_courant))
				    {
				    	this.Cursor = Cursors.Default;
						return false;
				    }
					this.Cursor = Cursors.Default;  
				}
			}
			// regular FITS image or a processing...
			else
			{
				this.Cursor = Cursors.WaitCursor;
				// Every other extension, including a path built from txtLoadName, goes through the
				// regular loader.
				if (!fileio.LoadImage(buf, ref buffer_display, ref header_2D_courant))
		    {
		    	this.Cursor = Cursors.Default;
		    	return false;
		    }
				this.Cursor = Cursors.Default;
			}
			//------------------------------------
			// image loaded
			//------------------------------------
			m_rec_x1 = 0;
			m_rec_x2 = 0;
			m_rec_y1 = 0;
			m_rec_y2 = 0;
			Set_Header_2D_Dialog();
			lbl_display_date.Text = buffer_display.date;
			if (Global.LANGUE == "FR")
			{
				lbl_display_ti.Text = "Exposition : "+buffer_display.exposure.ToString("0.0")+" s";
			}
			else
			{
				lbl_display_ti.Text = "Exposure : "+buffer_display.exposure.ToString("0.0")+" s";
			}
			// The scroll handlers use these sizes to compute offsets, so they must match the
			// loaded buffer.
			m_imgWidth = buffer_display.imax;
			m_imgHeight = buffer_display.jmax;
			//---------------------------
			// Range display
			//---------------------------
			int buf_sh;
			// A bad range bound aborts display after the image is already loaded into
			// buffer_display, so the trackbar handler can still redraw it later.
			if (!int.TryParse(txtRangeMax.Text, out buf_sh)) 
			{
				if (Global.LANGUE == "FR")
				{
					MessageBox.Show("Seuils de visualisation : borne supérieure incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
				{
					MessageBox.Show("Visualisation threshold: hi value not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				return false;
			}
			int buf_sb;
			if (!int.TryParse(txtRangeMin.Text, out buf_sb)) 
			{
				if (Global.LANGUE == "FR")
				{
					MessageBox.Show("Seuils de visualisation : borne inférieure incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
				{
					MessageBox.Show("Visualisation threshold: lo value not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				return false;
			}
			// Sh
			buffer_display.sh = (int)(((double)trackBarSh.Value/(double)trackBarSh.Maximum)*(buf_sh-buf_sb));
			// Sb
			buffer_display.sb = (int)(((double)trackBarSb.Value/(double)trackBarSh.Maximum)*(buf_sh-buf_sb));
			// Adding buf_sb shifts both thresholds from a 0-based span into lo..hi. With lo 1000
			// and hi 5000, a half-way slider gives 2000 + 1000 = 3000.
			buffer_display.sh = buffer_display.sh+buf_sb;
			buffer_display.sb = buffer_display.sb+buf_sb;
			lblDispSh.Text = buffer_display.sh.ToString();
			lblDispSb.Text = buffer_display.sb.ToString();
			//-------------------------------------
			// Values of lambda1 and lambda2 for display rainbow
			//-------------------------------------
			double lambda1 = 3600;
			double lambda2 = 7600;
			if (chkRainbow.Checked == true)
			{
				if (!double.TryParse(txtRainbowLambda1.Text, out lambda1)) 
				{
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Borne lambda1 incorrecte (affichage arc-en-ciel).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					else
					{
						MessageBox.Show("Invalid lambda1 (rainbow display).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					return false;
				}
				if (!double.TryParse(txtRainbowLambda2.Text, out lambda2)) 
				{
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Borne lambda2 incorrecte (affichage arc-en-ciel).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					else
					{
						MessageBox.Show("Invalid lambda2 (rainbow display).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					return false;
				}
			}
			//---------------------------
			// Display
			//--------------------------- 
			Visu visu = new Visu();
			// Visu.Display receives the current m_bmpBuffer and its return value replaces it.
			m_bmpBuffer = visu.Display(buffer_display, m_bmpBuffer, picDisplay, chkRainbow.Checked, lambda1, lambda2);
			// Adjust scroll box
			if ( (buffer_display.imax != old_width) || (buffer_display.jmax != old_height))
			{
				if (m_imgWidth < m_panWidth) {hScrollBar.Visible=false;}
				else {hScrollBar.Visible=true; hScrollBar.Value=0;}
				if (m_imgHeight < m_panHeight) {vScrollBar.Visible=false;}
				else {vScrollBar.Visible=true; vScrollBar.Value=0;}
				m_current_x0 = 0;
				m_current_y0 = 0;
			}
			//----------------------
			// Enable buttons
			//----------------------
			btnComputeSlant.Enabled = (true);
			btnComputeTilt.Enabled = (true);
			btnComputeStat.Enabled = (true);
			btnComputeFWHM.Enabled = (true);
			btnComputePSF.Enabled = (true);
			btnSaveImage.Enabled = (true);
			btn_header_2D.Enabled = (true);
			//
			picDisplay.Invalidate();
			return true;
		}
		//-------------------------------------------------------------------------
		// btnLoad_Click
		//-------------------------------------------------------------------------
		private void btnLoad_Click(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			// flag 0 with an empty dialog name always takes the FITS path built from txtLoadName.
			// The returned bool is ignored because failures were already reported.
			ChargeAfficheImage(0, "");
			this.Cursor = Cursors.Default;
		}
		//
		// Load image on a key press (txtLoadName.TextChanged provoque une lecture à chaque
		// caractère et n'est pas utilisable 
		//
		private void txtLoadName_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Only Enter triggers a load. Setting Handled stops the carriage return from being
			// processed further by the text box.
			if (e.KeyChar == '\r')
			{
				this.Cursor = Cursors.WaitCursor;
				ChargeAfficheImage(0, "");
				this.Cursor = Cursors.Default;
				e.Handled = true;
			}
		}
		//-------------------------------------------------------------------------
		// Track Bar
		//-------------------------------------------------------------------------
		private void trackBarSh_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Recomputes the thresholds and redraws the image already in memory, without reading
			// the file again. It does nothing when no image has been loaded.
			if (buffer_display.pic != null)
			{
				int buf_sh;
				if (!int.TryParse(txtRangeMax.Text, out buf_sh)) 
				{
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Seuils de visualisation : borne supérieure incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					else
					{
						MessageBox.Show("Visualisation thershold: hi value not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					return;
				}
				int buf_sb;
				if (!int.TryParse(txtRangeMin.Text, out buf_sb)) 
				{
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Seuils de visualisation : borne inférieure incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					else
					{
						MessageBox.Show("Visualisation thershold: lo value not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					return;
				}
				//
				// les crans 
				//
				int buf1 = (int)(((double)trackBarSh.Value/(double)trackBarSh.Maximum)*(buf_sh-buf_sb));
				buffer_display.sh = buf1 + buf_sb;
				
				// Here sb is scaled against trackBarSb's own maximum.
				int buf2 = (int)(((double)trackBarSb.Value/(double)trackBarSb.Maximum)*(buf_sh-buf_sb));
				buffer_display.sb = buf2 + buf_sb;
				lblDispSh.Text = buffer_display.sh.ToString();
				lblDispSb.Text = buffer_display.sb.ToString();
				//
				// ArcEnCiel borne lambda
				//
				double l1 = 3600, l2 = 7600;
				if (chkRainbow.Checked == true)
				{
					if (!double.TryParse(txtRainbowLambda1.Text, out l1)) 
					{
						if (Global.LANGUE == "FR")
						{
							MessageBox.Show("Borne lambda1 incorrecte (affichage arc-en-ciel).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
						else
						{
							MessageBox.Show("Invalid lambda1 (rainbow display).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
						return;
					}
					if (!double.TryParse(txtRainbowLambda2.Text, out l2)) 
					{
						if (Global.LANGUE == "FR")
						{
							MessageBox.Show("Borne lambda2 incorrecte (affichage arc-en-ciel).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
						else
						{
							MessageBox.Show("Invalid lambda2 (rainbow display).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
						return;
					}
				}
				//------------------------------------------
				// Affiche image settings (range display, chkbox...)
				//------------------------------------------
				Visu visu = new Visu();
				// The header, buffer and scroll offsets are left as they were. Only the rendered
				// bitmap changes.
				m_bmpBuffer = visu.Display(buffer_display, m_bmpBuffer, picDisplay, chkRainbow.Checked, l1, l2);
				picDisplay.Invalidate();
			}
		}
	}
}
