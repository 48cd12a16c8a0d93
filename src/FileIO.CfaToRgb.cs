/*
 * Turns a raw colour-filter-array frame held in an IMAGE into red, green and blue planes, converts
 * SER video files into numbered FITS frames, reports SER header details and extracts zip archives.
 * The three cfa2rgb variants share one demosaic core: a pattern code picks a start offset, each
 * 2x2 cell is interpolated from its neighbours into three side buffers, and only afterwards is
 * buffer.pic overwritten plane by plane, each saved plane passing through writeFits16 before the
 * next replaces it. readSER parses the 178-byte SER header, averages groups of frames, optionally
 * crops, and writes each result with writeFits32. Progress goes to a caller-supplied TextBox,
 * Application.DoEvents keeps the window responsive, and user messages follow Global.LANGUE.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace dalsavan
{
	internal partial class FileIO
	{
		//**********************************************************************************
		//CFA2RGB
		//**********************************************************************************
		public bool cfa2rgb(string path, ref IMAGE buffer, uint matrice, int mode,FITS_2D header)
		{
			// Demosaics buffer.pic in place, saves the red, green, blue and summed planes as four
			// FITS files named from path, and returns false on an unknown pattern code or on the
			// first failed write.
			string name;
			int i,j;
			int offset_x,offset_y;

			int nb_pixels, nb_data, taille_carre;
			int[] rbuf,gbuf,bbuf;
			int[] carre;
			double[] val_carre;

			int image_x, image_y;
        
			// An unknown pattern code returns false before anything is allocated or overwritten.
			// Every offset is at least 2 because the cell code reads as far back as pos-2W-2 (W =
			// image width), which stays at or above index 0 only when i and j both start at 2 or
			// more.
			switch(matrice)
			{
				default:
					return false;
				case 0x94949494:
					offset_x   = 2;
					offset_y   = 3;
					break;
				case 0xB4B4B4B4:
					if (mode == 1)
					{
						offset_x   = 2;
						offset_y   = 2;
					}
					else
					{
						offset_x   = 2;
						offset_y   = 3;
					}
					break;
				case 0x61616161:
					offset_x   = 2;
					offset_y   = 3;
					break;
				case 0x1E1E1E1E:
					offset_x   = 3;
					offset_y   = 2;
					break;
				case 0x16161616:
					offset_x   = 3;
					offset_y   = 2;
					break;
			}

			// The 3x3 neighbourhood gives rayon = 1, which sets the loop bounds below and makes
			// pos start exactly at (offset_x, offset_y).
			taille_carre = 3;
			nb_data = taille_carre*taille_carre;
			image_x = (int)buffer.imax;
			image_y = (int)buffer.jmax;
			nb_pixels = image_x * image_y;
			                      
			rbuf = new int[nb_pixels];
			gbuf = new int[nb_pixels];
			bbuf = new int[nb_pixels];
			carre = new int[taille_carre*taille_carre];
			val_carre = new double[nb_data];
              
			// carre[n] holds index offsets from the centre pixel: entries 0-2 are the next row in
			// memory (+W-1, +W, +W+1), 3-5 the same row (-1, 0, +1), and 6-8 the previous row
			// (-W-1, -W, -W+1), so val_carre[4] is the centre itself.
			int  rayon = taille_carre / 2;

			/* initialise positionnement calcul. */
			for (i=0; i<taille_carre; i++)
				for (j=0; j<taille_carre; j++)
					carre[i+j*taille_carre] = (rayon-j)*image_x + i-rayon;

			// Each iteration fills the 2x2 cell pos, pos-1, pos-W and pos-W-1. Stopping at j <=
			// H-2 and i <= W-2 keeps the furthest read, pos+W+1, at most H*W-1. Pixels no cell
			// reaches, such as rows and columns before offset-1 and the last one or two, keep the
			// zero of the freshly allocated buffers.
			for (j=offset_y; j<image_y-rayon; j+=2)
			{
				int ligne = j*image_x;
				// Because rayon is 1, pos equals j*image_x + i, the index of the current pixel,
				// and it advances by 2 in step with i.
				int pos = ligne + offset_x + rayon -1;

				for (i=offset_x; i<image_x-rayon; i+=2, pos+=2)
				{
					int n;
					double val_vert1, val_vert2, val_rouge, val_bleu;
					for (n=0; n<nb_data; n++)
						val_carre[n] = buffer.pic[pos + carre[n]];

					// Pixel at pos: the red output takes its own value, the green output twice the
					// mean of its four orthogonal neighbours, the blue output the mean of its four
					// diagonals. Example: orthogonals 100, 101, 102, 103 give 2*101.5 + 0.5 =
					// 203.5, stored as 203; diagonals 10, 11, 12, 12 give 11.25 + 0.5, stored as
					// 11.
					val_vert2 = val_carre[4];
					val_vert1 = (val_carre[1] + val_carre[3] + val_carre[5] + val_carre[7]) / 4;
					val_rouge = (val_carre[0] + val_carre[2] + val_carre[6] + val_carre[8]) / 4;
					rbuf[ligne + i]   = (int)(val_vert2 + 0.5);
					gbuf[ligne + i]   = (int)(2 * val_vert1 + 0.5);
					bbuf[ligne + i]   = (int)(val_rouge + 0.5);

					// Pixel at pos-1: red is the mean of its horizontal neighbours pic[pos-2] and
					// pic[pos], green is twice its own value, and blue is the mean of its vertical
					// neighbours pic[pos+W-1] and pic[pos-W-1].
					val_vert2 = (buffer.pic[pos + carre[3]-1] + val_carre[4]) / 2.0;
					val_vert1 = val_carre[3];
					val_bleu  = (val_carre[0] + val_carre[6]) / 2.0;
					rbuf[ligne + i - 1] = (int)(val_vert2 + 0.5);
					gbuf[ligne + i - 1] = (int)(2.0 * val_vert1 + 0.5);
					bbuf[ligne + i - 1] = (int)(val_bleu + 0.5);

					// Pixel at pos-W: red is the mean of its vertical neighbours pic[pos] and
					// pic[pos-2W], green is twice its own value, and blue is the mean of its
					// horizontal neighbours pic[pos-W-1] and pic[pos-W+1].
					val_vert2 = (val_carre[4] + buffer.pic[pos + carre[7]-image_x]) / 2.0;
					val_rouge = val_carre[7];
					val_bleu  = (val_carre[6] + val_carre[8]) / 2.0;
					rbuf[ligne + i - image_x] = (int)(val_vert2 + 0.5);
					gbuf[ligne + i - image_x] = (int)(2.0 * val_rouge + 0.5);
					bbuf[ligne + i - image_x] = (int)(val_bleu + 0.5);

					// Pixel at pos-W-1: red is the mean of its diagonals pos, pos-2, pos-2W and
					// pos-2W-2, green is twice the mean of its orthogonals pos-1, pos-W-2, pos-W
					// and pos-2W-1, and blue is its own value. Samples outside the 3x3 window are
					// read straight from buffer.pic.
					val_vert2 = (buffer.pic[pos + carre[3]-1] + val_carre[4] + buffer.pic[pos + carre[6]-image_x-1] + buffer.pic[pos + carre[7]-image_x]) / 4.0;
					val_vert1 = (val_carre[3] + buffer.pic[pos + carre[6]-1] + val_carre[7] + buffer.pic[pos + carre[6]-image_x]) / 4.0;
					val_bleu  = val_carre[6];
					rbuf[ligne + i - image_x - 1] = (int)(val_vert2 + 0.5);
					gbuf[ligne + i - image_x - 1] = (int)(2.0 * val_vert1 + 0.5);
					bbuf[ligne + i - image_x - 1] = (int)(val_bleu + 0.5);
				}
			}

			/* now, save the new rgb data as fits images */
			int ii=0;

			// buffer.pic is overwritten only after the whole interpolation loop, because that loop
			// still reads raw neighbours from it; each plane reuses the buffer's size and the
			// header passed in.
			for (j=0; j<image_y; j++)
				for (i=0; i<image_x; i++, ii++)
				{
					double val_rouge   = rbuf[ii];
					buffer.pic[ii] = (int)(val_rouge);
				}

			// Each plane gets its own suffix (@r, @g, @b, @rgb) after path, followed by
			// Global.FITS.
			name = path + "@r" + Global.FITS;

			// On a failed write the method returns at once, leaving buffer.pic holding the plane
			// just copied and no later files written.
			if (!writeFits16(name,buffer,header,false)) 
			{
				return false;
			}

			//GREEN
			ii=0;

			for (j=0; j<image_y; j++)
				for (i=0; i<image_x; i++, ii++)
				{
					double val_green   = gbuf[ii];
					buffer.pic[ii] = (int)(val_green);
				}

			name = path + "@g" + Global.FITS;

			if (!writeFits16(name,buffer,header,false)) 
			{
				return false;
			}

			//BLUE
			ii=0;

			for (j=0; j<image_y; j++)
				for (i=0; i<image_x; i++, ii++)
				{
					var val_blue   = bbuf[ii];
					buffer.pic[ii] = (int)(val_blue);
				}

			name = path + "@b" + Global.FITS;

			if (!writeFits16(name,buffer,header,false)) 
			{
				return false;
			}

			//COLOR PHOTO
			ii=0;

			// The composite is the plain sum r + g + b. Since gbuf already holds doubled values,
			// green weighs twice its sample: r = 100, green sample 90 stored as 180, b = 80 give
			// 360. This sum stays in buffer.pic after the method returns.
			for (j=0; j<image_y; j++)
				for (i=0; i<image_x; i++, ii++)
				{
					var val_rouge   = rbuf[ii];
					var val_green   = gbuf[ii];
					var val_blue    = bbuf[ii];
					buffer.pic[ii] = (int)(val_rouge + val_green + val_blue);
				}

			name = path + "@rgb" + Global.FITS;

			if (!writeFits16(name,buffer,header,false)) 
			{
				return false;
			}

			return true;
		}
		//**********************************************************************************
		//CFA2RGB
		//**********************************************************************************
		public bool cfa2rgb2(string path, ref IMAGE buffer, uint matrice, int mode,FITS_2D header)
		{
			// Runs the same demosaic as cfa2rgb, but writes no file: on success buffer.pic ends up
			// holding only the summed r + g + b composite.
			int i,j;
			int offset_x,offset_y;

			int nb_pixels, nb_data, taille_carre;
			int[] rbuf,gbuf,bbuf;
			int[] carre;
			double[] val_carre;

			int image_x, image_y;
        
			// Same pattern-code table as cfa2rgb; an unknown code returns false and leaves buffer
			// untouched.
			switch(matrice)
			{
				default:
					return false;
				case 0x94949494:
					offset_x   = 2;
					offset_y   = 3;
					break;
				case 0xB4B4B4B4:
					if (mode == 1)
					{
						offset_x   = 2;
						offset_y   = 2;
					}
					else
					{
						offset_x   = 2;
						offset_y   = 3;
					}
					break;
				case 0x61616161:
					offset_x   = 2;
					offset_y   = 3;
					break;
				case 0x1E1E1E1E:
					offset_x   = 3;
					offset_y   = 2;
					break;
				case 0x16161616:
					offset_x   = 3;
					offset_y   = 2;
					break;
			}

			taille_carre = 3;
			nb_data = taille_carre*taille_carre;
			image_x = (int)buffer.imax;
			image_y = (int)buffer.jmax;
			nb_pixels = image_x * image_y;
			                      
			rbuf = new int[nb_pixels];
			gbuf = new int[nb_pixels];
			bbuf = new int[nb_pixels];
			carre = new int[taille_carre*taille_carre];
			val_carre = new double[nb_data];
              
			int  rayon = taille_carre / 2;

			/* initialise positionnement calcul. */
			for (i=0; i<taille_carre; i++)
				for (j=0; j<taille_carre; j++)
					carre[i+j*taille_carre] = (rayon-j)*image_x + i-rayon;

			// Same 2x2 cell interpolation as cfa2rgb, reading raw samples from buffer.pic before
			// anything in it is replaced.
			for (j=offset_y; j<image_y-rayon; j+=2)
			{
				int ligne = j*image_x;
				int pos = ligne + offset_x + rayon -1;

				for (i=offset_x; i<image_x-rayon; i+=2, pos+=2)
				{
					int n;
					double val_vert1, val_vert2, val_rouge, val_bleu;
					for (n=0; n<nb_data; n++)
						val_carre[n] = buffer.pic[pos + carre[n]];

					val_vert2 = val_carre[4];
					val_vert1 = (val_carre[1] + val_carre[3] + val_carre[5] + val_carre[7]) / 4;
					val_rouge = (val_carre[0] + val_carre[2] + val_carre[6] + val_carre[8]) / 4;
					rbuf[ligne + i]   = (int)(val_vert2 + 0.5);
					gbuf[ligne + i]   = (int)(2 * val_vert1 + 0.5);
					bbuf[ligne + i]   = (int)(val_rouge + 0.5);

					val_vert2 = (buffer.pic[pos + carre[3]-1] + val_carre[4]) / 2.0;
					val_vert1 = val_carre[3];
					val_bleu  = (val_carre[0] + val_carre[6]) / 2.0;
					rbuf[ligne + i - 1] = (int)(val_vert2 + 0.5);
					gbuf[ligne + i - 1] = (int)(2.0 * val_vert1 + 0.5);
					bbuf[ligne + i - 1] = (int)(val_bleu + 0.5);

					val_vert2 = (val_carre[4] + buffer.pic[pos + carre[7]-image_x]) / 2.0;
					val_rouge = val_carre[7];
					val_bleu  = (val_carre[6] + val_carre[8]) / 2.0;
					rbuf[ligne + i - image_x] = (int)(val_vert2 + 0.5);
					gbuf[ligne + i - image_x] = (int)(2.0 * val_rouge + 0.5);
					bbuf[ligne + i - image_x] = (int)(val_bleu + 0.5);

					val_vert2 = (buffer.pic[pos + carre[3]-1] + val_carre[4] + buffer.pic[pos + carre[6]-image_x-1] + buffer.pic[pos + carre[7]-image_x]) / 4.0;
					val_vert1 = (val_carre[3] + buffer.pic[pos + carre[6]-1] + val_carre[7] + buffer.pic[pos + carre[6]-image_x]) / 4.0;
					val_bleu  = val_carre[6];
					rbuf[ligne + i - image_x - 1] = (int)(val_vert2 + 0.5);
					gbuf[ligne + i - image_x - 1] = (int)(2.0 * val_vert1 + 0.5);
					bbuf[ligne + i - image_x - 1] = (int)(val_bleu + 0.5);
				}
			}

			int ii=0;

			//COLOR PHOTO
			ii=0;

			// The buffer is overwritten here in a single pass, which is safe only because all
			// reads of the raw data finished in the loop above.
			for (j=0; j<image_y; j++)
				for (i=0; i<image_x; i++, ii++)
				{
					var val_rouge   = rbuf[ii];
					var val_green   = gbuf[ii];
					var val_blue    = bbuf[ii];
					buffer.pic[ii] = (int)(val_rouge + val_green + val_blue);
				}

			return true;
		}
		//**********************************************************************************
		//CFA2RGB
		//**********************************************************************************
		public bool cfa2rgb3(string path, string nom_out, int index, ref IMAGE buffer, uint matrice, int mode, FITS_2D header, TextBox txtOut)
		{
			// Same demosaic as cfa2rgb, but saves only the R, G and B planes under names built
			// from path, nom_out and index, logging each name to txtOut; the summed composite is
			// left in buffer.pic and not written.
			string name;
			int i,j;
			int offset_x,offset_y;

			int nb_pixels, nb_data, taille_carre;
			int[] rbuf,gbuf,bbuf;
			int[] carre;
			double[] val_carre;

			int image_x, image_y;
        
			// Same pattern-code table as cfa2rgb; an unknown code returns false before any
			// allocation.
			switch(matrice)
			{
				default:
					return false;
				case 0x94949494:
					offset_x   = 2;
					offset_y   = 3;
					break;
				case 0xB4B4B4B4:
					if (mode == 1)
					{
						offset_x   = 2;
						offset_y   = 2;
					}
					else
					{
						offset_x   = 2;
						offset_y   = 3;
					}
					break;
				case 0x61616161:
					offset_x   = 2;
					offset_y   = 3;
					break;
				case 0x1E1E1E1E:
					offset_x   = 3;
					offset_y   = 2;
					break;
				case 0x16161616:
					offset_x   = 3;
					offset_y   = 2;
					break;
			}

			taille_carre = 3;
			nb_data = taille_carre*taille_carre;
			image_x = (int)buffer.imax;
			image_y = (int)buffer.jmax;
			nb_pixels = image_x * image_y;
			                      
			rbuf = new int[nb_pixels];
			gbuf = new int[nb_pixels];
			bbuf = new int[nb_pixels];
			carre = new int[taille_carre*taille_carre];
			val_carre = new double[nb_data];
              
			int  rayon = taille_carre / 2;

			/* initialise positionnement calcul. */
			for (i=0; i<taille_carre; i++)
				for (j=0; j<taille_carre; j++)
					carre[i+j*taille_carre] = (rayon-j)*image_x + i-rayon;

			// Same 2x2 cell interpolation as cfa2rgb.
			for (j=offset_y; j<image_y-rayon; j+=2)
			{
				int ligne = j*image_x;
				int pos = ligne + offset_x + rayon -1;

				for (i=offset_x; i<image_x-rayon; i+=2, pos+=2)
				{
					int n;
					double val_vert1, val_vert2, val_rouge, val_bleu;
					for (n=0; n<nb_data; n++)
						val_carre[n] = buffer.pic[pos + carre[n]];

					val_vert2 = val_carre[4];
					val_vert1 = (val_carre[1] + val_carre[3] + val_carre[5] + val_carre[7]) / 4;
					val_rouge = (val_carre[0] + val_carre[2] + val_carre[6] + val_carre[8]) / 4;
					rbuf[ligne + i]   = (int)(val_vert2 + 0.5);
					gbuf[ligne + i]   = (int)(2 * val_vert1 + 0.5);
					bbuf[ligne + i]   = (int)(val_rouge + 0.5);

					val_vert2 = (buffer.pic[pos + carre[3]-1] + val_carre[4]) / 2.0;
					val_vert1 = val_carre[3];
					val_bleu  = (val_carre[0] + val_carre[6]) / 2.0;
					rbuf[ligne + i - 1] = (int)(val_vert2 + 0.5);
					gbuf[ligne + i - 1] = (int)(2.0 * val_vert1 + 0.5);
					bbuf[ligne + i - 1] = (int)(val_bleu + 0.5);

					val_vert2 = (val_carre[4] + buffer.pic[pos + carre[7]-image_x]) / 2.0;
					val_rouge = val_carre[7];
					val_bleu  = (val_carre[6] + val_carre[8]) / 2.0;
					rbuf[ligne + i - image_x] = (int)(val_vert2 + 0.5);
					gbuf[ligne + i - image_x] = (int)(2.0 * val_rouge + 0.5);
					bbuf[ligne + i - image_x] = (int)(val_bleu + 0.5);

					val_vert2 = (buffer.pic[pos + carre[3]-1] + val_carre[4] + buffer.pic[pos + carre[6]-image_x-1] + buffer.pic[pos + carre[7]-image_x]) / 4.0;
					val_vert1 = (val_carre[3] + buffer.pic[pos + carre[6]-1] + val_carre[7] + buffer.pic[pos + carre[6]-image_x]) / 4.0;
					val_bleu  = val_carre[6];
					rbuf[ligne + i - image_x - 1] = (int)(val_vert2 + 0.5);
					gbuf[ligne + i - image_x - 1] = (int)(2.0 * val_vert1 + 0.5);
					bbuf[ligne + i - image_x - 1] = (int)(val_bleu + 0.5);
				}
			}

			/* now, save the new rgb data as fits images */
			int ii=0;

			//RED
			ii=0;

			for (j=0; j<image_y; j++)
				for (i=0; i<image_x; i++, ii++)
				{
					double val_rouge   = rbuf[ii];
					buffer.pic[ii] = (int)(val_rouge);
				}

			// Example: path "d/", nom_out "img" and index 7 give "d/imgR-7" followed by
			// Global.FITS.
			name = path + nom_out + "R-" + index.ToString() + Global.FITS;

			if (!writeFits16(name,buffer,header,false)) 
			{
				return false;
			}
			// The name is logged only after a successful write. DoEvents lets the form repaint and
			// handle input between the three writes.
			txtOut.Text = txtOut.Text + "--->" + name + "\r\n";
			txtOut.SelectionStart = txtOut.TextLength;
			txtOut.ScrollToCaret();
			Application.DoEvents();
			

			//GREEN
			ii=0;

			for (j=0; j<image_y; j++)
				for (i=0; i<image_x; i++, ii++)
				{
					double val_green   = gbuf[ii];
					buffer.pic[ii] = (int)(val_green);
				}

			name = path + nom_out + "G-" + index.ToString() + Global.FITS;

			if (!writeFits16(name,buffer,header,false)) 
			{
				return false;
			}
			txtOut.Text = txtOut.Text + "--->" + name + "\r\n";
			txtOut.SelectionStart = txtOut.TextLength;
			txtOut.ScrollToCaret();
			Application.DoEvents();

			//BLUE
			ii=0;

			for (j=0; j<image_y; j++)
				for (i=0; i<image_x; i++, ii++)
				{
					double val_blue   = bbuf[ii];
					buffer.pic[ii] = (int)(val_blue);
				}

			name = path + nom_out + "B-" + index.ToString() + Global.FITS;

			if (!writeFits16(name,buffer,header,false)) 
			{
				return false;
			}
			txtOut.Text = txtOut.Text + "--->" + name + "\r\n";
			txtOut.SelectionStart = txtOut.TextLength;
			txtOut.ScrollToCaret();
			Application.DoEvents();

			//COLOR PHOTO
			ii=0;

			// The final composite only replaces buffer.pic for the caller and is not saved by this
			// method.
			for (j=0; j<image_y; j++)
				for (i=0; i<image_x; i++, ii++)
				{
					double val_rouge   = rbuf[ii];
					double val_green   = gbuf[ii];
					double val_blue    = bbuf[ii];
					buffer.pic[ii] = (int)(val_rouge + val_green + val_blue);
				}
			return true;
		}
		//**********************************************************************************
		//UNZIP
		//**********************************************************************************
		public bool unzip(string path_in, string name_in, TextBox txtOut)
		{
			// Extracts every entry of the archive path_in + name_in into path_in, logging each
			// extracted name, and reports problems in message boxes instead of throwing.
			string path_file;

			try
			{
				path_file = path_in + name_in;

				// A missing archive is reported and false is returned without attempting to open
				// it.
				if (!File.Exists(path_file))
				{
					if(Global.LANGUE=="FR")
					{
						MessageBox.Show("Le fichier " + path_file + " est introuvable.",
							Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					else
					{
						MessageBox.Show("File " + path_file + " not found.", 
							Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					return false;
				}


				// The archive is opened read-only, and its entry list comes from the central
				// directory.
				ZipStorer zip = ZipStorer.Open(path_file, FileAccess.Read);

				foreach (ZipStorer.ZipFileEntry entry in zip.ReadCentralDir())
				{
					// Path.GetFileName drops any folder part of the entry name, so every entry
					// lands directly in path_in; "sub/a.fits" becomes path_in/a.fits.
					string src = Path.Combine(path_in, Path.GetFileName(entry.FilenameInZip));

					zip.ExtractFile(entry, src);
					if(Global.LANGUE=="FR")
					{
						txtOut.Text = txtOut.Text + "Extraction de : " + src.ToString() + "\r\n";
					}
					else
					{
						txtOut.Text = txtOut.Text +"Extract "+ src.ToString() + "\r\n";
					}
					txtOut.SelectionStart = txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();

				}
				// Reached only when every entry has been extracted.
				zip.Close();
				return true;
			}

			catch (InvalidDataException)
			{

				// An InvalidDataException raised while opening or extracting gets the invalid-zip
				// message; every other exception falls through to the general catch below.
				if(Global.LANGUE=="FR")
				{
					MessageBox.Show("Fichier Zip invalide ou non supporté.", 
						Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else
				{
					MessageBox.Show("Invalid or not supported Zip file.", 
						Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				return false;
			}

			catch
			{

				// Any other failure, such as an I/O error while extracting, gets a generic message
				// and returns false.
				if(Global.LANGUE=="FR")
				{
					MessageBox.Show("Erreur lors du traitement du fichier source.", 
						Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else
				{
					MessageBox.Show("Error while processing source file.", 
						Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				return false;
			}
		}
		//**********************************************************************************
		//READSER
		//**********************************************************************************
		public bool readSER(string path, string nom_in, string nom_out, bool flag,
			int x1, int y1, int x2, int y2, int start, int end , int step, bool flag_zone,
			ref FITS_2D header, TextBox txtOut)
		{					
			// Read header from .ser file and prepare .fits header from it
			string fileName = path + nom_in + ".ser";   

			// Converts frames start..end of path+nom_in+".ser" into FITS files path+nom_out+N,
			// where N counts from 1, averaging step frames into each file, with optional cropping
			// to (x1, y1)-(x2, y2). It fills header from the SER header as it goes.
			IMAGE img = new IMAGE();

			Boolean error = true;
			Boolean y16bits = true;
			BinaryReader stream = null;
			img.pic = null;
			int iTotalX1, iTotalY1, iTotalX2, iTotalY2;
			Processing imgProc = new Processing();

			try
			{
				stream = new BinaryReader(new FileStream( fileName, FileMode.Open, FileAccess.Read ));
				stream.BaseStream.Seek(0, SeekOrigin.Begin);

				// Header fields come in fixed order: a 14-byte ID, 4 skipped bytes, six 32-bit
				// integers (lumID, colorID, width, height, pixel depth, frame count) in the
				// machine's byte order, three 40-byte strings and two 64-bit timestamps, 178 bytes
				// in all.
				string sFileID = ByteArrayToStrings(stream.ReadBytes(14), 14)[0];
				stream.ReadBytes(4); //unknownField
				int lumID = BitConverter.ToInt32(stream.ReadBytes(4), 0);
				int colorID = BitConverter.ToInt32(stream.ReadBytes(4), 0);

				int iImageW = BitConverter.ToInt32(stream.ReadBytes(4), 0);
				header.naxis1 = img.imax = iImageW;
				int iImageH = BitConverter.ToInt32(stream.ReadBytes(4), 0);
				header.naxis2 = img.jmax = iImageH;
            
				int iPixDep = BitConverter.ToInt32(stream.ReadBytes(4), 0); 
				int iFrameCount = BitConverter.ToInt32(stream.ReadBytes(4), 0);

				// a frame must have a positive size, fit in an array and fit in the file
				long frameBytes = (long)iImageW * iImageH * (iPixDep > 8 ? 2 : 1);
				// The size check runs in long so that width * height cannot overflow. Example: 640
				// x 480 at 16-bit depth needs 614400 bytes, which must fit in an int and in the
				// bytes left in the stream at this point. Failure throws an IOException that the
				// catch below turns into a message and a false result.
				if (iImageW <= 0 || iImageH <= 0 || frameBytes > int.MaxValue
					|| frameBytes > stream.BaseStream.Length - stream.BaseStream.Position)
				{
					if(Global.LANGUE=="FR")
					{
						throw new IOException("En-tête du fichier invalide : " + fileName);
					}
					else
					{
						throw new IOException("Invalid file header: " + fileName);
					}
				}

				// Reading these strings and the two timestamps moves the stream to byte 178, where
				// the frame data starts.
				string instrume = ByteArrayToStrings(stream.ReadBytes(40), 40)[0];
				string observer = ByteArrayToStrings(stream.ReadBytes(40), 40)[0];
				string telescope = ByteArrayToStrings(stream.ReadBytes(40), 40)[0];

				long dt = BitConverter.ToInt64(stream.ReadBytes(8), 0);
				long dtut = BitConverter.ToInt64(stream.ReadBytes(8), 0);

				txtOut.Text = txtOut.Text + fileName + "\r\n";
				if(Global.LANGUE=="FR")
				{
					txtOut.Text = txtOut.Text + "Taille : " + img.imax.ToString() + " X " + img.jmax.ToString() + "\r\n";
				}
				else
				{
					txtOut.Text = txtOut.Text + "Size: " + img.imax.ToString() + " X " + img.jmax.ToString() + "\r\n";
				}

				if(Global.LANGUE=="FR")
				{
					txtOut.Text = txtOut.Text + "Nombre de trames : " + iFrameCount.ToString() + "\r\n";
				}
				else
				{
					txtOut.Text = txtOut.Text + "Number of frames: " + iFrameCount.ToString() + "\r\n";
				}

				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();

				img.jd = 0.0;	
				img.exposure = 0.0;	;

				img.sh = 4096;
				img.sb = 0;
				img.date = null;

				// These header values are shared by every frame written below.
				header.bin1 = 1;
				header.bin2 = 1;
				header.bitpix = 16;
				header.bscale = 1;
				header.bzero = 0;
				header.exptime = 0.0;
				header.naxis = 2;

				// The pixel array is sized to the full frame; crop may replace it with a smaller
				// one, which is why it is reallocated after each write.
				img.pic = new int[img.imax * img.jmax];

				// Without flag_zone every frame is processed one at a time; with it, start, end
				// and step come from the caller.
				int start_file = 1;
				int end_file = iFrameCount;
				int step_file = 1;

				if (flag_zone)
				{
					start_file = start;
					end_file = end;
					step_file = step;
				}
				

				// calculate the position from which to copy part of the image as per user settings
				iTotalX1 = x1;
				iTotalY1 = y1;
				iTotalX2 = x2;
				iTotalY2 = y2;

				int iTotalCount;
				
				// Depths above 8 take two bytes per pixel, anything else one byte.
				if (iPixDep > 8)
				{
					
					iTotalCount = img.imax * img.jmax;
					ushort val16;
					byte[] buff16 = new byte[2 * iTotalCount];
					byte[] buff2 = new byte[2]; //length=2

					// Frames 1 to start_file-1 are read into the scratch buffer and discarded, so
					// reading begins at frame start_file.
					for (int f = 1; f < start_file; f++) // skip frames
					{ 
						stream.Read(buff16, 0, 2 * iTotalCount);
					}

					int video = 1;

					// Each pass builds one output frame from a group of step_file frames starting
					// at k; only the frame count caps a group, not end_file, so the last group may
					// read frames past end_file.
					for (int k = start_file; k <= end_file; k++)
					{
						// DoEvents runs pending UI events, which gives Form1.StopPgm a chance to
						// be set, before each output frame.
						Application.DoEvents();
						if (Form1.StopPgm)
						{
							
							if(Global.LANGUE=="FR")
							{
								txtOut.Text = txtOut.Text + "Arrêt utilisateur." + Environment.NewLine;
							}
							else
							{
								txtOut.Text = txtOut.Text + "User stop." + Environment.NewLine;
							}
							txtOut.SelectionStart = txtOut.TextLength;
							txtOut.ScrollToCaret();
							Application.DoEvents();
							
							if (stream != null)
							{
								stream.Close();
							}

							return false;


						}
						if (!y16bits)
						{
							for (int s=1; s<=step_file; s++)
							{
								if ((k+s-1) >iFrameCount) break;
								stream.Read(buff16, 0, 2 * iTotalCount); //2 bytes per pixels
							}
							for (int i = 0; i < iTotalCount; i++)
							{
								int iCur = i + i;
								buff2[1] = buff16[iCur + 1];
								buff2[0] = buff16[iCur];
								val16 = BitConverter.ToUInt16(buff2, 0);
								img.pic[i] = val16;

							}
						}
						else //average of frames
						{
							// The group is averaged: pixels are zeroed, each frame of the group is
							// added, two bytes per pixel, and the sum is divided by the number of
							// frames actually read.
							for (int i = 0; i < iTotalCount; i++)
							{
								img.pic[i] = 0;
							}
							for (int s=1; s<=step_file; s++)
							{
								if ((k+s-1) >iFrameCount) break;
								stream.Read(buff16, 0, 2 * iTotalCount); //2 bytes per pixels
								for (int i = 0; i < iTotalCount; i++)
								{
									int iCur = i + i;
									buff2[1] = buff16[iCur + 1];
									buff2[0] = buff16[iCur];
									val16 = BitConverter.ToUInt16(buff2, 0);
									img.pic[i] += val16;

								}
							}

							for (int i = 0; i < iTotalCount; i++)
							{
								// Integer division truncates. Example: 10 frames, step 4, k = 9
								// reads frames 9 and 10, then stops at 11, and divides by min(4,
								// 10 - 9 + 1) = 2; Math.Max keeps the divisor at least 1.
								img.pic[i] = img.pic[i] / Math.Max(1, Math.Min(step_file, iFrameCount - k + 1));
							}					
						}

						// Output files are numbered by video, not by k, so they stay consecutive
						// (1, 2, 3...) whatever start and step are.
						string fits = path + nom_out + video.ToString() + Global.FITS;
					
					
						txtOut.Text = txtOut.Text + "---> " + fits + "\r\n";
						txtOut.SelectionStart = txtOut.TextLength;
						txtOut.ScrollToCaret();
						Application.DoEvents();
						
							
						//Mirrorx
						imgProc.Mirrorx(img);

						// Cropping follows imgProc.Mirrorx, so the crop corners refer to the frame
						// as it is after that call; a failed crop ends the method with false.
						if (flag){
							if (!imgProc.Crop(ref img, iTotalX1, iTotalY1, iTotalX2, iTotalY2))
								{
									return false;
							}
						}

						// Frames are written with writeFits32, and a failed write stops the whole
						// conversion.
						if (!writeFits32(fits,img,header))
						{
							return false;
						}
						
						video++;

						// Crop shrank img, so the full width, height and array are restored before
						// the next frame is summed into it.
						if (flag){
							img.imax = iImageW;
							img.jmax = iImageH;
							img.pic = new int[img.imax * img.jmax];
						}

						// Together with the loop's k++, this moves k forward by step_file, to the
						// first frame of the next group.
						k+=step_file-1;//traitement image par image
					
					} //image_end
				
				}
				else
				{
					// In the 8-bit branch the stop flag is also checked once, with a message,
					// before any frame is skipped.
					Application.DoEvents();
					if (Form1.StopPgm)
					{
							
						if(Global.LANGUE=="FR")
						{
							txtOut.Text = txtOut.Text + "Arrêt utilisateur." + Environment.NewLine;
						}
						else
						{
							txtOut.Text = txtOut.Text + "User stop." + Environment.NewLine;
						}
						txtOut.SelectionStart = txtOut.TextLength;
						txtOut.ScrollToCaret();
						Application.DoEvents();
							
						if (stream != null)
						{
							stream.Close();
						}

						return false;


					}
					
					// One byte per pixel, so the scratch buffer and every read are exactly one
					// frame of width * height bytes.
					iTotalCount = img.imax * img.jmax;

					ushort val8;
					byte[] buff8 = new byte[iTotalCount];
					byte[] va8 = new byte[2];

					for (int f = 1; f < start_file; f++) // skip frames
					{ 
						stream.Read(buff8, 0, iTotalCount);
					}

					int video = 1;

					for (int k = start_file; k <= end_file; k++)
					{
						// Inside this loop a stop returns false at once, with no message and no
						// DoEvents of its own.
						if (Form1.StopPgm) return false;
						if (!y16bits)
						{
							for (int s=1; s<=step_file; s++)
							{
								if ((k+s-1) >iFrameCount) break;
								stream.Read(buff8, 0, iTotalCount);
							}
							for (int i = 0; i < iTotalCount; i++)
							{
								va8[1] =  0;
								va8[0] = buff8[i];
								val8 = BitConverter.ToUInt16(va8, 0);
								img.pic[i] = val8;
							}
						}
						else
						{
							// Same group averaging as the 16-bit branch; each byte is widened with
							// a zero second byte before being added.
							for (int i = 0; i < iTotalCount; i++)
							{
								img.pic[i] = 0;
							}
							for (int s=1; s<=step_file; s++)
							{
								if ((k+s-1) >iFrameCount) break;
								stream.Read(buff8, 0, iTotalCount);
								for (int i = 0; i < iTotalCount; i++)
								{
									va8[1] =  0;
									va8[0] = buff8[i];
									val8 = BitConverter.ToUInt16(va8, 0);
									img.pic[i] += val8;
								}
							}
							
							for (int i = 0; i < iTotalCount; i++)
							{
								img.pic[i] = img.pic[i] / Math.Max(1, Math.Min(step_file, iFrameCount - k + 1));
							}	
						}

						string fits = path + nom_out + video.ToString() + Global.FITS;
					
					
						txtOut.Text = txtOut.Text + "---> " + fits + Environment.NewLine;
						txtOut.SelectionStart = txtOut.TextLength;
						txtOut.ScrollToCaret();

						Application.DoEvents();
						
						//Mirrorx
						imgProc.Mirrorx(img);

						if (flag){
							if (!imgProc.Crop(ref img, iTotalX1, iTotalY1, iTotalX2, iTotalY2))
							{
								return false;
							}
						}

						if (!writeFits32(fits,img,header))
						{
							return false;
						}
						
						video++;

						if (flag)
						{
							img.imax = iImageW;
							img.jmax = iImageH;
							img.pic = new int[img.imax * img.jmax];
						}

						k+=step_file-1; //traitement image par image
					
					} //image_end
				
				}
				// Logged only when every requested frame has been written.
				txtOut.Text = txtOut.Text + "OK.\r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();

			}
			catch ( IOException e )
			{
				// Only IOException is caught here; other exception types propagate after the
				// finally block has closed the stream.
				if(Global.LANGUE=="FR")
				{
					MessageBox.Show("L'erreur suivante s'est produite : " + e.Message,
						Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else
				{
					MessageBox.Show("Error: " + e.Message, 
						Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				error = false;
			}
			finally
			{
				// Runs on every exit, including the early returns inside try, so the file is
				// closed on each path.
				if (stream != null)
				{
					stream.Close();
				}
			}
			// The variable holds success despite its name: true unless an IOException was caught.
			return error;
		}
		//**********************************************************************************
		//READSERINFO
		//**********************************************************************************
		public bool readSERInfo(string path, string nom_in, TextBox txtOut)
		{					
			// Read header from .ser file
			string fileName = path + nom_in + ".ser";   
			// Reads the same 178-byte SER header as readSER and logs the file name, frame size and
			// frame count, without reading any frame data or checking the values.
			Boolean error = true;
			BinaryReader stream = null;

			try
			{
				stream = new BinaryReader(new FileStream( fileName, FileMode.Open, FileAccess.Read ));

				stream.BaseStream.Seek(0, SeekOrigin.Begin);

				// The field order matches readSER; every field is read even though only width,
				// height and frame count are logged, which keeps the offsets of the later fields
				// correct.
				string sFileID = ByteArrayToStrings(stream.ReadBytes(14), 14)[0];
				stream.ReadBytes(4); //unknownField
				int lumID = BitConverter.ToInt32(stream.ReadBytes(4), 0);
				int colorID = BitConverter.ToInt32(stream.ReadBytes(4), 0);

				int iImageW = BitConverter.ToInt32(stream.ReadBytes(4), 0);
				int iImageH = BitConverter.ToInt32(stream.ReadBytes(4), 0);
            
				int iPixDep = BitConverter.ToInt32(stream.ReadBytes(4), 0); 
				int iFrameCount = BitConverter.ToInt32(stream.ReadBytes(4), 0);

				string instrume = ByteArrayToStrings(stream.ReadBytes(40), 40)[0];
				string observer = ByteArrayToStrings(stream.ReadBytes(40), 40)[0];
				string telescope = ByteArrayToStrings(stream.ReadBytes(40), 40)[0];

				long dt = BitConverter.ToInt64(stream.ReadBytes(8), 0);
				long dtut = BitConverter.ToInt64(stream.ReadBytes(8), 0);

				// Values are logged exactly as read, so a damaged header shows here as odd sizes
				// or counts instead of an error.
				txtOut.Text = txtOut.Text + fileName + "\r\n";
				if(Global.LANGUE=="FR")
				{
					txtOut.Text = txtOut.Text + "Taille : " + iImageW.ToString() + " X " + iImageH.ToString() + "\r\n";
				}
				else
				{
					txtOut.Text = txtOut.Text + "Size: " + iImageW.ToString() + " X " + iImageH.ToString() + "\r\n";
				}

				if(Global.LANGUE=="FR")
				{
					txtOut.Text = txtOut.Text + "Nombre de trames : " + iFrameCount.ToString() + "\r\n";
				}
				else
				{
					txtOut.Text = txtOut.Text + "Number of frames: " + iFrameCount.ToString() + "\r\n";
				}

				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();
					
				txtOut.Text = txtOut.Text + "OK.\r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();

			}
			catch ( IOException e )
			{
				if(Global.LANGUE=="FR")
				{
					MessageBox.Show("L'erreur suivante s'est produite : " + e.Message,
						Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else
				{
					MessageBox.Show("Error: " + e.Message, 
						Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				error = false;
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
			// True unless opening or reading the file raised an IOException.
			return error;
		}
	}
}
