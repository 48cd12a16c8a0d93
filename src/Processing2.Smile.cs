/*
 * Routines that work on two-column curves (x, value) and on FITS images: continuum estimation by
 * repeated smoothing with an upper clamp, straight-line detrending of a tracking-error curve, sinc
 * resampling, circle fitting to the curvature of a bright line across rows, and batch operations
 * over image files (crop with a journal, column-sum scan, row-normalised flat). Curves pass
 * through a FileIO instance: ChargeSpectre fills its spectre array, the method rewrites that array
 * in place, and SauveSpectre writes it out, so the load must come before the save on the same
 * instance. compute_smile chains a per-row centroid search, a polynomial fit, compute_arc_center
 * and save_check, and resets the header_tmp field with Clear_Header_2D before saving. Progress
 * goes to a TextBox and is followed by Application.DoEvents so the form repaints during long
 * loops.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace dalsavan
{
	internal partial class Processing2
	{	
		/// <summary>
		/// Estimates an upper envelope of the curve in path+n_spectre+".dat" and writes it to
		/// path+n_continuum+".dat"; returns false when loading, smoothing or saving fails, and a
		/// smoothing failure also shows a message box.
		/// </summary>
		public bool find_continuum(string path,
		                           string n_spectre,
		                           string n_continuum,
		                           TextBox txtOut)
		{
			// ========================================================================
			// Continuum
			//
			int box_length=281; // pixels
			// Number of clamp-and-smooth passes; a pass can only raise values in yadble, never
			// lower them.
			int boxcar_reitations=80;
			
			txtOut.Text = txtOut.Text + "Evaluation du continuum... \r\n" ;
			
			// Position du curseur à la fin de la zone d'affichage
			txtOut.SelectionStart = txtOut.TextLength;
			
			// Fait défiler la zone d'affichage en fonction de la position du curseur
			txtOut.ScrollToCaret();
			

			// Lets the window process pending messages so the appended text shows before the work
			// that follows.
			Application.DoEvents();

			FileIO File_IO	= new FileIO();
			double a;
			int imax;
			double[] xdble;
			double[] ydble;
			double[] wdble;
			double[] yadble;
			double[] ydble2;
			
			//Chargement du fichier du spectre
			string file_spectre	= path + n_spectre + ".dat";
			int nn = 0;
			// A nonzero return aborts before any array is sized from nn.
			if ( File_IO.ChargeSpectre(file_spectre, 2, ref nn) != 0 ) { return false; }

			xdble = new double[nn];
			ydble = new double[nn];
			wdble = new double[nn];
			yadble = new double[nn];
			ydble2 = new double[nn];

			MathUtil mathutil = new MathUtil();
			
			//affectation dans les tableaux 
			for (int i = 0; i < nn; i++) {
				xdble[i] = File_IO.spectre[i,0];
				yadble[i] = ydble[i] = File_IO.spectre[i,1];
				wdble[i] = 1;
			}
			// x is shifted so the first sample sits at zero; the offset a is added back when the
			// result is stored, so the saved x column matches the input.
			a=xdble[0];
			for (int i=0; i<nn; i++)
			{xdble[i]=xdble[i]-a;}
			
			imax = nn;

			if(mathutil.smthMovingAverage(imax, box_length, ydble2) != 0 )
			{
				MessageBox.Show("Problème d'ajustement (fonction MovingAverage)"  , "Reshel", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}
			// Each pass lifts any point of yadble that lies below the current smoothed curve up to
			// it, copies yadble into ydble2 and smooths that copy again. Points above the curve
			// keep their measured value: a raw 5 under a smoothed 7 becomes 7 for the next pass,
			// while a raw 9 stays 9.
			for(int k = 0 ; k< boxcar_reitations ; k++)
			{
				for (int i=0; i<imax; i++)
				{
					if(yadble[i]<ydble2[i]) { yadble[i]=ydble2[i];}
				}
				for (int i=0; i<imax; i++)
				{
					ydble2[i]=yadble[i];
				}
				if(mathutil.smthMovingAverage(imax, box_length, ydble2) != 0 )
				{
					MessageBox.Show("Problème d'ajustement (fonction MovingAverage)"  , "Reshel", MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false;
				}
			}

			// The saved continuum is the last smoothed ydble2, not yadble; x gets its offset back.
			for (int i=0; i<imax; i++)
			{
				File_IO.spectre[i,0]=xdble[i]+a;
				File_IO.spectre[i,1]=ydble2[i];
			}

			file_spectre	= path + n_continuum + ".dat";
			// File_IO.spectre now holds the continuum, so the nn rows are saved under the
			// continuum name.
			if ( File_IO.SauveSpectre (file_spectre , nn) != 0 ) { return false; }

			// Global.LANGUE equal to "FR" selects French text; any other value selects English.
			if(Global.LANGUE=="FR")
			{
				txtOut.Text = txtOut.Text + "Ecriture du fichier : " + file_spectre + "\r\n" ;
			}
			else
			{
				txtOut.Text = txtOut.Text + "Write file : " + file_spectre + "\r\n" ;
			}
			
			// Position du curseur à la fin de la zone d'affichage
			txtOut.SelectionStart = txtOut.TextLength;
			
			// Fait défiler la zone d'affichage en fonction de la position du curseur
			txtOut.ScrollToCaret();
			

			Application.DoEvents();
			// ========================================================================	
			
			return true;
		}


		//*******************************************************************************
		// Suppression de l'erreur périodique de suivi
		//*******************************************************************************
		public bool PeriodicError(	string path,
		                          	string nom_in,
		                          	string nom_out,
		                          	double echelle,
		                          	double pas_temporel,
		                          	TextBox txtOut)
		{
			// Fits a straight line to the loaded curve and writes the residuals scaled by echelle
			// against x scaled by pas_temporel/60; any exception shows a message and returns
			// false.
			try
			{
			    FileIO File_IO	= new FileIO();
				MathUtil mathutil = new MathUtil();
				int xn=0,i;
				double[] dblex, dbley, dblew;
				double[] dblea = new double[2];
				double sigma;
								
				//Chargement du fichier
				string file_spectre0	= path + nom_in + ".dat";
				if ( File_IO.ChargeSpectre(file_spectre0, 2, ref xn) != 0 ) { return false; }
				
				txtOut.Text = txtOut.Text + "Fichier d'erreur périodique d'entrée : " + file_spectre0 + "\r\n" ;
				
				// Position du curseur à la fin de la zone d'affichage
				txtOut.SelectionStart = txtOut.TextLength;
				
				// Fait défiler la zone d'affichage en fonction de la position du curseur
				txtOut.ScrollToCaret();
			

				Application.DoEvents();

				dblex = new double[xn];
				dbley = new double[xn];
				dblew = new double[xn];

				for (i = 0; i < xn; i++)
				{
					dblex[i] = File_IO.spectre[i,0];
					dbley[i] = File_IO.spectre[i,1];
					dblew[i] = 1;
				}

				sigma = 0;
				// Degree-1 fit with unit weights: dblea[0] is used as the intercept and dblea[1]
				// as the slope in the residual below, and sigma is scaled into the same units as
				// the residuals.
				mathutil.fitPoly(xn, 1, dblex, dbley, dblew, dblea, ref sigma);
				sigma *= echelle;
				
				txtOut.Text = txtOut.Text + "A1 = " + dblea[1].ToString("#.#######") + "\r\n" ;
				txtOut.Text = txtOut.Text + "A0 = " + dblea[0].ToString("#.#######") + "\r\n" ;
				txtOut.Text = txtOut.Text + "Erreur RMS de suivi = " + sigma.ToString("#.##") + " arcsec \r\n" ;
				
				// Position du curseur à la fin de la zone d'affichage
				txtOut.SelectionStart = txtOut.TextLength;
				
				// Fait défiler la zone d'affichage en fonction de la position du curseur
				txtOut.ScrollToCaret();
			

				Application.DoEvents();
				
				for (i = 0; i < xn; i++)
				{
					// Example: with pas_temporel 2, an x of 30 becomes 30*2/60 = 1; with slope
					// 0.5, intercept 10, x 4 and y 13, the residual is 13 - 12 = 1, then
					// multiplied by echelle.
					File_IO.spectre[i,0] = dblex[i] * pas_temporel / 60;
					File_IO.spectre[i,1] = (dbley[i] - (dblea[1] * dblex[i] + dblea[0])) * echelle;
				}
	
				string file_spectre	= path + nom_out + ".dat";
				File_IO.SauveSpectre(file_spectre, xn);			
				txtOut.Text = txtOut.Text + "Fichier d'erreur périodique de sortie : " + file_spectre + "\r\n" ;
				
				// Position du curseur à la fin de la zone d'affichage
				txtOut.SelectionStart = txtOut.TextLength;
				
				// Fait défiler la zone d'affichage en fonction de la position du curseur
				txtOut.ScrollToCaret();
			

				Application.DoEvents();
			}
			catch (Exception Err)
			{
				MessageBox.Show("Erreur : " + Err);
				return false;
			}


		   return(true);
		}		

		//******************************************************************************************
		// interpolation par des sinc tronquées
		//******************************************************************************************
		public bool l_sinc(double[] entree, ref double[] sortie, double factor)
		{
			// 32-tap kernel: j runs from -15 to 16 around the floor of each source coordinate, and
			// apo gets mod/16, so Blackman weights reach zero at 16 samples from the coordinate.
			int taille_sinc=32;
			int taille_entree=entree.GetLength(0);
			// At least 17 input samples keep every mirrored index below inside the array.
			if(taille_entree<taille_sinc/2+1)
			{return(false);}
			
			// Output length is factor*n truncated; output sample i reads input coordinate
			// i/factor, so factor 2 on 100 samples gives 200 outputs spaced half an input step
			// apart.
			int taille_sortie=(int)(factor*taille_entree);
			sortie=new double[taille_sortie];

			int position, i, j;
			double coord;
			double somme;

			double mod;
			for (i=0; i<taille_sortie; i++)
			{
				coord = (double)i / factor;
				position = (int)(Math.Floor(coord));
			      
				somme = 0;
			      
				for (j = -taille_sinc / 2 + 1; j <= taille_sinc / 2; j++)
				{
					mod = coord - position - j;
					// Indices past either end are mirrored: a negative k reads -k (reflection
					// about sample 0), and k >= n reads 2n-k-2 (reflection about sample n-1), e.g.
					// n=100, k=101 reads 97.
					if (position + j < 0)
					{
						somme += entree[-(position + j)]* sinc(mod) * apo(mod / (taille_sinc / 2), 3);

					}
					else if (position + j >= taille_entree)
					{
						somme += entree[(2 * taille_entree - (position + j) - 2)] * sinc(mod) * apo(mod / (taille_sinc / 2), 3);

					}
					else
					{
						somme += entree[(position + j)] * sinc(mod) * apo(mod / (taille_sinc / 2), 3);

					}
				}

				sortie[i] = somme;
			}
			return(true);
		}
		
		/// <summary>
		/// Resamples an [n,2] array to a constant x step of sample and replaces spectre with the
		/// new array, whose x starts at the old first x; the input is treated as evenly spaced at
		/// its mean step.
		/// </summary>
		public  bool sinc_resample(ref double[,] spectre, double sample)
		{
			// 128 taps, but apo receives mod/(128/40) = mod/3.2, so only taps within 3.2 samples
			// of the coordinate carry any weight.
			int taille_sinc=128;
			double apodFactor=40;

			// Row count of an [n,2] array.
			int taille=(int)(spectre.Length/2);

			// At least 65 rows keep the mirrored indices in range for the widest tap offsets.
			if (taille < taille_sinc/2+1)
			{
				if(Global.LANGUE=="FR")
				{
					MessageBox.Show("Pas assez d'échantillons dans le spectre d'entrée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
				else
				{
					MessageBox.Show("Too low sapmling number in the input spectrum.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}

				return (false);
			}
				
			// Mean input step from the first and last x. Example: x from 6500 to 6600 over 101
			// rows gives 1; sample 0.5 then gives factor 2 and (int)(2*101) = 202 output rows.
			double oSample = (double)(spectre[(taille - 1), 0] - spectre[0, 0]) / (taille - 1);
			double factor = oSample / sample;

			double[,] spectre2 = new double[taille,2];

			int position;
			double coord;
			double Swave;
			double Sflux, mod;
			double newlen;

			int i, j;

			// The input is copied first because spectre is reassigned to the output array below;
			// through ref, the caller then holds the new array.
			for (i = 0; i < taille; i++)
			{
				spectre2[i, 0] = spectre[i, 0];
				spectre2[i, 1] = spectre[i, 1];
			}
			newlen = (int)(factor * taille);
			spectre = new double[(int)newlen, 2];

			
			for (i = 0; i < newlen; i++)
			{
				Swave = spectre2[0, 0]+ i * sample;
				spectre[i, 0] = Swave;
				coord = i / factor;
				position = (int)(Math.Floor(coord));
				Sflux = 0;
				for (j = -taille_sinc / 2 + 1; j <= taille_sinc / 2; j++)
				{
					mod = coord - position - j;
					if (position + j < 0)
					{
						Sflux += spectre2[-(position + j),1] * sinc(mod) * apo(mod / (taille_sinc / apodFactor), 3);

					}
					else if (position + j >= taille)
					{
						Sflux += spectre2[(2 * taille - (position + j) - 2),1] * sinc(mod) * apo(mod / (taille_sinc / apodFactor), 3);

					}
					else
					{
						Sflux += spectre2[(position + j),1] * sinc(mod) * apo(mod / (taille_sinc / apodFactor), 3);

					}
				}
				spectre[i, 1] = Sflux;
			}
			return (true);
		}
		

		//Fonction sinus cardinal
		private double sinc(double v)
		{
			// Normalised sinc sin(πv)/(πv), with v=0 returned as 1; it is zero at every other
			// integer v, so a coordinate that falls exactly on a sample reproduces that sample.
			v = v * Math.PI;
			if (v == 0)
			{
				return 1;
			}
			else
			{
				return Math.Sin(v) / v;
			}
		}
		
		//Fonctions des apodisations. v est la valeur à tester.mode un nombre désignant le mode.
		private double apo(double v, int mode)
		{
			// Windows over v in (-1,1): each mode gives 1 at v=0; near |v|=1 Hann and Blackman
			// fall to 0 while Hamming stays at 0.08. Outside the range, and for any mode other
			// than 1, 2 or 3, the result is 0.
			if (mode == 1)	//MODE HANN
			{
				if(Math.Abs(v)<1)
				{return 0.5 * Math.Cos(v * Math.PI) + 0.5;}
				else
				{return 0.0;}
			}
			else if (mode == 2)	//MODE HAMMING
			{
				if(Math.Abs(v)<1)
				{return 0.46 * Math.Cos(v * Math.PI) + 0.54;}
				else
				{return 0.0;}
			}
			else if (mode == 3)	//MODE BLACKMANN
			{
				if(Math.Abs(v)<1)
				{return 0.5 * Math.Cos(v * Math.PI) + 0.08 * Math.Cos(2 * v * Math.PI) + 0.42;}
				else
				{return 0.0;}
			}
			return 0.0;
		}
		
		//******************************************************************************************
		// Calcul du centre d'un arc de cercle
		// Rayon par moindres carrés
		// xc et yc doivent être initialisés à l'esxtérieur de la fonction
		//******************************************************************************************
		public bool compute_arc_center(double[,] pointage, ref double xc, ref double yc, ref double rayon)
		{
			// pointage is laid out [2, n]: row 0 holds x and row 1 holds y, so pts is the point
			// count.
			int pts = pointage.Length/2;
			
			double a11 = 0;
			double a12 = 0;
			double a13 = 0;
			double a22 = 0;

			double a31 = 0;
			double a32 = 0;
			double a33 = 0;
			double a34 = 0;
			double a35 = 0;

			// Sums used below: a11=Σx, a12=Σy, a31=Σx², a32=Σy², a33=Σxy, a13=Σx³, a22=Σy³,
			// a34=Σx²y, a35=Σxy².
			for (int i = 0; i < pts; i++)
			{
				//Ligne 11, 12, 13
				a11 += pointage[0,i];
				a12 += pointage[1,i];
				a13 += pointage[0,i] * pointage[0,i] * pointage[0,i];

				//Ligne 22
				a22 += pointage[1,i] * pointage[1,i] * pointage[1,i];

				//Ligne 31, 32, 33, 34, 35 
				a31 += (pointage[0,i] * pointage[0,i]);

				a32 += (pointage[1,i] * pointage[1,i]);
				a33 += pointage[0,i] * pointage[1,i];
				a34 += pointage[0,i] * pointage[0,i] * pointage[1,i];
				a35 += pointage[0,i] * pointage[1,i] * pointage[1,i];
			}


			// Least-squares circle fit: these terms form the system [Delta1 Delta2; Delta3
			// Delta4]·(xc, yc) = (Delta5, Delta6), solved by Cramer's rule with Delta8 as the
			// determinant.
			double Delta1 = 2 * (a11 * a11 - pts * a31);
			double Delta2 = 2 * (a11 * a12 - pts * a33);
			double Delta3 = Delta2;
			double Delta4 = 2 * (a12 * a12 - pts * a32);
			double Delta5 = a31 * a11 - pts * a13 + a11 * a32 - pts * a35;
			double Delta6 = a31 * a12 - pts * a22 + a12 * a32 - pts * a34;
			double Delta7 = Delta5 * Delta4 - Delta6 * Delta2;
			double Delta8 = Delta1 * Delta4 - Delta3 * Delta2;

			// A zero determinant, as with identical or collinear points, returns false and leaves
			// xc, yc and rayon untouched.
			if (Delta8 == 0)
			{
				return (false);
			}

			xc = Delta7 / Delta8;

			Delta7 = Delta1 * Delta6 - Delta3 * Delta5;

			yc = Delta7 / Delta8;
			// Radius is the root mean squared distance to the centre, Σ((x-xc)²+(y-yc)²)/n
			// expanded into the sums. Example: (1,0), (0,1), (-1,0) give Delta8 48, centre (0,0)
			// and radius 1.
			rayon = (a31 - 2 * a11 * xc + pts * xc*xc + a32 - 2 * a12 * yc + pts * yc*yc) / pts;
			rayon = Math.Sqrt(rayon);
			
            return (true);
		}

		//*******************************************************************************
		// Calcule la position y du centre de gravité d'un segment vertical d'une image
		//*******************************************************************************
		private bool calc_cdg_y(int[] p,int imax,int jmax, int x, int y1, int y2, ref double pos_y)
		{
			// Intensity-weighted mean row of column x over rows y1..y2 inclusive in a row-major
			// image of width imax. A row outside 0..jmax-1 returns false without setting pos_y; a
			// zero sum sets 0. Example: values 1 and 3 at rows 10 and 11 give 43/4 = 10.75.
			int j;
			double pi, SXIPI = 0, SIPI = 0;
			for (j=y1; j<=y2; j++) {
				if (j >= 0 && j < jmax)
				{
					pi = p[x + j * imax];
					SXIPI += j * pi;
					SIPI += pi;
				}
				else
				{
					return false;
				}
			}
			if (SIPI == 0)
			{ pos_y = 0; }
			else
			{ pos_y = SXIPI / SIPI; }

			return true;
		}
		
		//*******************************************************************************
		// Calcule la position x du centre de gravité d'un segment horizontal d'une image
		//*******************************************************************************
		private bool calc_cdg_x(int[] p, int imax, int jmax, int y, int x1, int x2, ref double pos_x)
		{
			// Same as calc_cdg_y along row y, with columns checked against imax.
			int i;
			double pi, SXIPI = 0, SIPI = 0;

			for (i = x1; i <= x2; i++) {
				if (i >= 0 && i < imax)
				{
					pi = p[i + y * imax];
					SXIPI += i * pi;
					SIPI += pi;
				}
				else
				{
					return (false);
				}
			}
			if (SIPI == 0)
			{ pos_x = 0; }
			else
			{ pos_x = SXIPI / SIPI; }

			return true;
		}
		
		//************************************************************************
		// Calcul du smile.
		// path	: chemin des images.
		// p	: image.
		// x1	: gauche de la bande d'intensité.
		// y1	: bas de la bande d'intensité.
		// x2	: droite de la bande d'intensité.
		// y2	: haut de la bande d'intensité.
		// px	: valeur en x du centre.
		// py	: valeur en y du centre.
		// rayon: rayon du cercle.
		//************************************************************************
		public void compute_smile(string path, IMAGE p,int x1, int y1, int x2, int y2, ref double px, ref double py, ref double rayon)
		{
			// Per row of the band, finds the brightest column, refines it by a
			// background-subtracted centroid, fits a polynomial of column against row and fits a
			// circle to the fitted points; results go to px, py and rayon, and two marker images
			// are saved.
			int imax = p.imax,jmax = p.jmax;

			int i, j, pi, max_pi = 0, pos, coeff = 0;

			Int32 P_i_j;
			// Marker images with p's layout: check gets Int16.MaxValue at each measured centroid
			// and check2 at each fitted point; everything else stays 0.
			int[] check= new int[imax*jmax];
			int[] check2= new int[imax*jmax];

			double position_x, position_y;

			if (x2 < x1) {int f = x2; x2 = x1; x1 = f; }
			if (y2 < y1) {int f = y2; y2 = y1; y1 = f; }

			// x1 below 1 becomes 2 and x2 beyond imax becomes imax-1, keeping the 0-based search
			// x1-1..x2-1 inside the row.
			if (x1 < 1) {x1 = 2;}
			if (x2 > imax) {x2 = imax - 1;}

			// One measurement per row, rows y1-1 through y2-2 (0-based), lg = y2-y1 in all.
			int lg =  y2 - y1;
			double[,] smile = new double[2,lg];
			int ind_smile = 0;
			
			int pos_x=0;

		    for (j = y1-1; j < y2-1; j++) 
		    {
				int jd=j;
				
				// Rows 0 and jmax-1 are replaced by their neighbour, so the first and last image
				// rows are never read.
				if (jd==0) { jd=jd+1; }
				if (jd==jmax-1) { jd=jd-1; }
				
				// Starts below any expected pixel so the first column sets pos_x; with the strict
				// comparison, ties keep the leftmost maximum.
				max_pi = -1032768;

				for (i = x1-1; i < x2; i++) 
				{
					pos = jd * imax + i;
					pi = p.pic[pos];
					if (pi > max_pi) 
					{
						pos_x = i;
						max_pi = pi;
					}
				}

				position_x = 0;
				position_y = 0;
				coeff = 1032767;

				// 15-column window pos_x-7..pos_x+7, clipped to the image; its minimum is
				// subtracted as background before the centroid. Example: values 10, 30, 20 at
				// columns 4, 5, 6 give weights 0, 20, 10 and centroid 160/30 = 5.33.
				for (int k = -7; k < 8; k++) {
					if (pos_x + k >= 0 && pos_x + k < imax)
					{
						pos = jd * imax + k + pos_x;
						pi = p.pic[pos];
						if (pi < coeff) { coeff = pi; }
					}
				}

				for (int k = -7; k < 8; k++) {
					if (pos_x + k >= 0 && pos_x + k < imax)
					{
						pos = jd * imax + k + pos_x;
						pi = p.pic[pos] - coeff;
						position_x += (double)(pos_x + k) * pi;
						position_y += pi;
					}
				}

				// +1 turns the 0-based centroid into a 1-based column; the row is stored 0-based
				// as jd.
				smile[0,ind_smile] = position_x / position_y + 1;
				smile[1,ind_smile] = jd;

				P_i_j = jd * imax + (int)smile[0,ind_smile];
				check[P_i_j] = Int16.MaxValue;
				
				ind_smile++;
			}

			MathLib mathlib = new MathLib();
			// Degree-3 fit of column (hyi) against row (hxi) with unit weights; the evaluation
			// below uses all five entries of ae.
			int n = 3;
			double[] hxi = new double[lg];
			double[] hyi = new double[lg];
			double[] yii = new double[lg];
			double[] ae = new double[5];
			// Zeroed before the fit, so any coefficient the fit does not set adds nothing.
			ae[4] = ae[3] = ae[2] = ae[1] = ae[0] = 0;
			for (int k = 0; k < lg; k++)
			{ 
				hxi[k] = smile[1,k];
				hyi[k] = smile[0,k];
				yii[k] = 1;
			}
			double sigma = 0;
			mathlib.fitPoly(lg, n, hxi, hyi, yii, ae, ref sigma);

			for (int k = 0; k < lg; k++)
			{ 
				double hxi1 = hxi[k];
				double hyi1 = ae[4] * hxi1 * hxi1 * hxi1 * hxi1 + ae[3] * hxi1 * hxi1 * hxi1 + ae[2] * hxi1 * hxi1 + ae[1] * hxi1 + ae[0];
				// Fitted points replace the measurements in the [2,n] layout compute_arc_center
				// expects: row 0 the fitted column, row 1 the row.
				smile[0,k] = hyi1;
				smile[1,k] = hxi1;
				
				P_i_j = (int)(hxi1 * imax) + (int)hyi1;
				check2[P_i_j] = Int16.MaxValue;
			}

			double c_x;
			double c_y;
			double r;

            c_x = 0;
			c_y = 0;
			r = 0;

            // Circle through the fitted curve with column as x and row as y; if the fit returns
            // false, c_x, c_y and r stay 0 and rayon becomes 0.
            compute_arc_center(smile, ref c_x, ref c_y, ref r);
            
			px = c_x;
            py = c_y;
            // The sign follows the centre's side: a centre at column -500 gives +r, a positive
            // column gives -r, and exactly 0 gives 0.
            rayon = - Math.Sign(c_x) * r;
		   
		   	Clear_Header_2D(ref header_tmp);
		   	save_check(path	, "check",check,imax,jmax,header_tmp);
		   	save_check(path	, "check2",check2,imax,jmax,header_tmp);
		}
		  
		//Remet les HEADER de l'images IMAGE à zéro
		private void Clear_Header_2D( ref FITS_2D header )
		{
			// Resets to a 16-bit, 2-axis, 256x256 default with unit binning and scale, zero offset
			// and exposure, and empty text fields.
			header.bitpix = 16;
			header.naxis = 2;
			header.naxis1 = 256;
			header.naxis2 = 256;
			header.bscale = 1.0;
			header.bzero = 0.0;
			header.bin1 = 1;
			header.bin2 = 1;
			header.date_obs = "";
			header.date_end = "";
			header.exptime = 0.0;
			header.objname = "";
			header.observer = "";
			header.telescop = "";
			header.swcreate = "";
			header.sitename = "";
			header.sitelong = "";
			header.sitelat = "";
			header.siteelev = "";
			header.comment1 = "";
			header.comment2 = "";
		}
		
		public bool save_check(string path	,
                           	   string name		,
		                   	   int[] check		,
                           	   int imax			,
		                   	   int jmax			,
                           	   FITS_2D header)
		{
	    	// Wraps check in an IMAGE of imax x jmax and writes it as 32-bit FITS to
	    	// path+name+Global.FITS; CopyTo throws if check holds more than imax*jmax values.
	    	IMAGE image2;	//image à sauvegardee
	    	image2.pic = null;
			image2.date = null;
			image2.imax = imax;
			image2.jmax = jmax;
			image2.jd = 0;
			image2.exposure = 0;
			image2.sh = 255;
			image2.sb = 0;
	
			// allocation memoire
		 	image2.pic = new int[image2.imax * image2.jmax]; 
		 
		 	FileIO File_IO = new FileIO();
		    string file_image = path	+ name + Global.FITS;
		    
		    check.CopyTo(image2.pic,0);
		 
		    if ( File_IO.writeFits32(file_image, image2, header) != true) { return false;}
			return true;
		}
		
		public bool crop_files(  string path_source,
		                       	 string path_destination,
		                       	 int x1            ,
		                       	 int y1            ,
		                       	 int x2            ,
		                       	 int y2            ,
		                       	 ref FITS_2D header,
		                       	 TextBox txtOut)
		{
			try{
				Processing prc = new Processing();
				// Adds a trailing backslash so file names can be appended; path_destination is
				// used as given, so it needs its own separator.
				if(path_source.Substring(path_source.Length-1,1)!=@"\"){path_source=path_source+@"\";}
				string[] pfile;
				string generique="*"+Global.FITS;
				// Each file matching "*"+Global.FITS is cropped by Window to the same name in
				// path_destination; the first failure returns false before the journal is written.
				pfile = Directory.GetFiles(path_source,generique);
	
				int nfile=pfile.Length;
	
				// The output box is cleared here, whereas the other methods append.
				txtOut.Text = "";
				for(int f=0;f<nfile;f++)
				{
					string n_image = System.IO.Path.GetFileName(pfile[f]);

					txtOut.Text = txtOut.Text+
			          path_source + n_image + "  --->  " + 
			          path_destination + n_image + "\r\n";
					// Position du curseur à la fin de la zone d'affichage
					txtOut.SelectionStart = txtOut.TextLength;
					// Fait défiler la zone d'affichage en fonction de la position du curseur
					txtOut.ScrollToCaret();
					Application.DoEvents();
			
					if(prc.Window(path_source	, 
					              path_destination	, 
					              n_image, 
					              n_image, 
					              x1, 
					              y1, 
					              x2, 
					              y2, 
					              ref header)
					   != true) { return false; }
				}
				
				// journal creation
				// parcours des fichiers
     			DateTime[] a = new DateTime[nfile];
       			DateTime[] a1 = new DateTime[nfile];
      			DateTime[] a2 = new DateTime[nfile];
      		    string[] af = new string[nfile];
      		    string[] af1 = new string[nfile];
      		    string[] af2 = new string[nfile];
      		    
      		    // Names, write times and sizes come from the source paths.
      		    for (int  i = 0; i < nfile; i++)
      		    {
      		    	// detail fichier
      		    	FileInfo fi = new FileInfo(pfile[i]);
					
					af1[i] = fi.LastWriteTime.ToString();
					af2[i] = fi.Length.ToString();
						
			   	   	a[i] = new FileInfo(pfile[i]).LastWriteTime;
			   	   	a1[i] = new FileInfo(pfile[i]).LastWriteTime;
			   	   	a2[i] = new FileInfo(pfile[i]).LastWriteTime;
					af[i] = System.IO.Path.GetFileName(pfile[i]);
      		    }
      		    
    	     	// Each of the name, time-string and size arrays is sorted by its own copy of the
    	     	// same LastWriteTime values, so the journal lists files from oldest to newest.
    	     	Array.Sort(a,af);
    	     	Array.Sort(a1,af1);
    	     	Array.Sort(a2,af2);

				// enregistrement journal
        		StreamWriter sw = new StreamWriter (path_destination + "journal_crop.lst");
        		for (int  i = 0; i < nfile; i++)
        		{
        			String ff=af[i]+"\t\t"+af1[i]+"\t"+af2[i];
					sw.WriteLine (ff);
					
        		}
	   			String cc="Crop coordinates: ("+x1+", "+y1+") - ("+x2+", "+y2+")";
       			sw.WriteLine (cc);
      			sw.Flush ();
				sw.Close ();
				
				if(Global.LANGUE=="FR")
				{
					txtOut.Text = txtOut.Text+"Nombre d'images : "+nfile+"\r\n";
				}
				else
				{
					txtOut.Text = txtOut.Text+"Images number: "+nfile+"\r\n";
				}

				// Position du curseur à la fin de la zone d'affichage
				txtOut.SelectionStart = txtOut.TextLength;
				// Fait défiler la zone d'affichage en fonction de la position du curseur
				txtOut.ScrollToCaret();
				Application.DoEvents();			
			}
			catch (Exception Err)
			{
				MessageBox.Show("Erreur : " + Err.Message);
				return false;
			}
   			return true;
		}
		
		public bool Make_Scan(string path		,
                              string generique	,
                              int nombre		, 
			                  string result   	,
			                  int x				,
			                  int y				,
			                  int lx			,
			                  int ly			,
			                  ref FITS_2D header,
                              TextBox txtOut	 )
		{
			try
			{
			    // Builds an image whose column f-1 is the profile of file generique+f, numbered
			    // 1..nombre: each output row holds the sum across the window's columns of one
			    // window row.
			    FileIO File_IO	= new FileIO();
				
				//chargement de la premiere image
				string n_image;
				
				// Only this first file is checked against the window bounds; later files are read
				// with the same indices.
				n_image = path	+ generique + "1" + Global.FITS;
				
				IMAGE image;
				image.pic = null;
				image.date = null;
				image.imax = 0;
				image.jmax = 0;
				image.jd = 0;
				image.exposure = 0;
				image.sh = 4095;
				image.sb = 0;
				
				if(File_IO.LoadImage(n_image, ref image, ref header) != true) { return false; }
				
				int x_min,x_max,y_min,y_max;
					
				// Window around the 1-based (x, y). Example: x 100, lx 10 gives columns 94 to 104;
				// y 50, ly 20 gives rows 39 to 61.
				x_min = x-1 - lx / 2;
				x_max = x-1 + lx / 2;
				y_min = y-1 - ly / 2;
				y_max = y+1 + ly / 2;
	
				if (x_min < 0 || x_max > image.imax-1 || y_min < 0 || y_max > image.jmax-1)
				{
					if(Global.LANGUE=="FR")
					{
						MessageBox.Show("Fenêtre de calcul en dehors de l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					}
					else
					{
						MessageBox.Show("Compute zone out of the image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					}
					return false;
				}
				
				//chargement de la deuxième image
				IMAGE image2;
				// One column per file and y_max - y_min + 1 rows.
				image2.pic = new int[nombre * (y_max - y_min + 1)];
				image2.date = null;
				image2.imax = nombre;
				image2.jmax = y_max - y_min + 1;
				image2.jd = 0;
				image2.exposure = 0;
				image2.sh = 4095;
				image2.sb = 0;
	
				int   som, pix, count1;

				for (int f=1; f<=nombre; f++)
				{
					n_image = path	+ generique + f.ToString() + Global.FITS;
					if(Global.LANGUE=="FR")
					{
						txtOut.Text = txtOut.Text+"Traitement de "+n_image.ToString()+"\r\n";
					}
					else
					{
						txtOut.Text = txtOut.Text+"Process "+n_image.ToString()+"\r\n";
					}
					
					// Position du curseur à la fin de la zone d'affichage
					txtOut.SelectionStart = txtOut.TextLength;
				
					// Fait défiler la zone d'affichage en fonction de la position du curseur
					txtOut.ScrollToCaret();
			

					Application.DoEvents();
					
					if(File_IO.LoadImage(n_image, ref image, ref header) != true) { return false; }
					
					count1 = 0;
					// Rows y_min..y_max-1 and columns x_min..x_max-1 are summed, upper bounds
					// excluded; the sum for row j lands in output row j - y_min of column f-1.
					for (int j = y_min; j < y_max; j++) {
						som = 0;
						for (int i = x_min; i < x_max; i++) {
							pix = i + j * image.imax;
							som += image.pic[pix];
						}
						int position = f-1 + count1 * image2.imax;
						image2.pic[position] = som;
						count1++;
					}
				}
				
				n_image = path	+ result + Global.FITS;
				if(Global.LANGUE=="FR")
				{
					txtOut.Text = txtOut.Text+"----> "+n_image.ToString()+"\r\n";
				}
				else
				{
					txtOut.Text = txtOut.Text+"----> "+n_image.ToString()+"\r\n";
				}
					
				// Position du curseur à la fin de la zone d'affichage
				txtOut.SelectionStart = txtOut.TextLength;
				// Fait défiler la zone d'affichage en fonction de la position du curseur
				txtOut.ScrollToCaret();
			
				Application.DoEvents();
				
				// header is the one filled by the last LoadImage in the loop.
				if(File_IO.writeFits32(n_image, image2, header) != true) { return false; }
			}
			catch (Exception Err)
			{
				MessageBox.Show("Erreur : " + Err);
				return false;
			}

   			return true;
   		}		
		
		public bool Trans_Flat(string path		,
                              string image_in 	,
                              string image_out	,
		                      double coef		,
			                  ref FITS_2D header )
		{
			try
			{
			    FileIO File_IO	= new FileIO();
				
				//chargement de l'image
				string n_image;
				
				n_image = path	+ image_in + Global.FITS;
				
				IMAGE image;
				image.pic = null;
				image.date = null;
				image.imax = 0;
				image.jmax = 0;
				image.jd = 0;
				image.exposure = 0;
				image.sh = 4095;
				image.sb = 0;
				
				if(File_IO.LoadImage(n_image, ref image, ref header) != true) { return false; }
				
	
				// Each row's mean over columns 10 to imax-11, skipping 10 edge columns on each
				// side, which is why the count below is imax-20.
				double[] flat_norm = new double[image.jmax];
				double som;
				int indice,indice2;
				
				for (int j = 0; j < image.jmax; j++) 
				{
					indice2 = j * image.imax;
					som = 0;
					for (int i = 10; i < image.imax - 10; i++) 
					{
						indice = i + indice2;
						som += image.pic[indice];
					}
					flat_norm[j] = som / (image.imax - 20.0);
				}
				
				// Each pixel is divided by its row mean, scaled by coef and rounded by adding 0.5
				// before truncation; rows whose mean is 0 are left as loaded. Example: mean 2000,
				// coef 1000, pixel 2100 gives 1050.
				for (int j = 0; j < image.jmax; j++) 
				{
					indice2 = j * image.imax;
					for (int i = 0; i < image.imax; i++) 
					{
						indice = i + indice2;
						if (flat_norm[j] != 0)
						{ image.pic[indice] =  (int)(coef * image.pic[indice] / flat_norm[j] + 0.5); }
						
					}
				}
				
				n_image = path +image_out + Global.FITS;
				
				if(File_IO.writeFits32(n_image, image, header) != true) { return false; }
			}
			catch (Exception Err)
			{
				MessageBox.Show("Erreur : " + Err);
				return false;
			}
   			return true;
		}
	}
}
