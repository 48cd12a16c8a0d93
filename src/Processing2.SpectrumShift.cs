using System;
using System.IO;
using System.Windows.Forms;


namespace dalsavan
{
	internal partial class Processing2
	{
		private FITS_2D header_tmp;
		private double y2;
		private bool use_last;

		/// <summary>
		/// Loads two .dat profiles, puts the second on the first's abscissa, keeps the shared range
		/// minus margins and cross-correlates the intensities.
		/// </summary>
		public bool l_correl3(string path, string profil1, string profil2, ref double decalage, TextBox txtOut)
		{
			FileIO io = new FileIO();
			string nom = path + profil1 + ".dat";
			if (!File.Exists(nom))
			{
				if (Global.LANGUE == "FR") MessageBox.Show("Profil " + nom + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				else MessageBox.Show("Profile " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Chargement du premier profil
			double[,] profil01 = new double[1, 1];
			// This overload returns the profile as [2, n]: row 0 abscissa, row 1 intensity.
			if (!io.ChargeSpectre(nom, 2, ref profil01))
			{
				return false;
			}
			int segment1 = profil01.GetLength(1);


			nom = path + profil2 + ".dat";
			if (!File.Exists(nom))
			{
				if (Global.LANGUE == "FR") MessageBox.Show("Profil " + nom + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				else MessageBox.Show("Profile " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Chargement du deuxieme profil
			double[,] profil02 = new double[1, 1];
			if (!io.ChargeSpectre(nom, 2, ref profil02)) return false;
			int segment2 = profil02.GetLength(1);


			//---------------------------------------------------------------------
			//Les deux spectres sont-ils sur la meme base d'abscisse (label X)

			Processing traitement = new Processing();
			double[,] NewSpectrum = new double[1, 1];
			// NewSpectrum is the second profile on the first profile's abscissa. It is indexed
			// below with profil01 indices, so it needs at least as many columns. -32000 marks
			// samples without data.
			traitement.SameBase2(profil01, profil02, ref NewSpectrum, true);

			int segment = profil01.GetLength(1);
			int i, j;
			int k;
			i = 0;
			j = 0;

			//recherche du premier -32000
			for (; profil01[1, i] == (-32000.0) && i < (segment1 - 1); i++ )
			{}

			// i is the first sample not flagged -32000. k counts the following run of valid
			// samples, and the last index is never counted. In 100 samples with 0..2 flagged, i =
			// 3 and j = 96, covering 3..98.
			k = i;
			j = 0;
			while (profil01[1, k] != (-32000.0) && k < (segment1 - 1))
			{
				k++;
				j++;
			}

			double[,] p1 = new double[2, j];
			int a = j;
			for (int l = 0; l < j; l++)
			{
				p1[0, l] = profil01[0, l + i];
				p1[1, l] = profil01[1, l + i];
			}

			//-----------------------

			i = 0;
			j = 0;
            //recherche du premier -32000
            for (; NewSpectrum[1, i] == (-32000.0) && i < (segment1 - 1); i++)
            { }
            k = i;
			j = 0;
			while (NewSpectrum[1, k] != (-32000.0) && k < (segment1 - 1))
			{
				k++;
				j++;
			}

			double[,] p2 = new double[2, j];
			int b = j;
			for (int l = 0; l < j; l++)
			{
				p2[0, l] = NewSpectrum[0, l + i];
				p2[1, l] = NewSpectrum[1, l + i];
			}

			// la plage de valeurs commune
			double MIN, MAX;

			// The common range is the later start and the earlier end. 6500..6700 against
			// 6520..6720 gives 6520..6700.
			if (p1[0, 0] < p2[0, 0]) 
				MIN = p2[0, 0];
			else 
				MIN = p1[0, 0];

			if (p1[0, a - 1] > p2[0, b - 1])
				MAX = p2[0, b - 1];
			else 
				MAX = p1[0, a - 1];

			// recherche du premier index >  MIN et 
			// du nombre d'index <  MAX ;
			int N_skip = 10;
			// First index past MIN in both, moved N_skip samples inward to drop edge effects.
			int idx_P1 = 0;
			for (int l = 0; l < segment; l++)
			{
				if ((profil01[0, l] > MIN) && (NewSpectrum[0, l] > MIN))
				{
					idx_P1 = l;
					break;
				}
			}
			idx_P1 += N_skip;

			int idx_P2 = 0;
			for (int l = idx_P1; l < segment; l++)
			{
				if ((profil01[0, l] < MAX) && (NewSpectrum[0, l] < MAX))
				{ 
					idx_P2++;
				}
			}

			// idx_P2 is a count, not an index. After subtracting N_skip it is the number of
			// samples copied from idx_P1. Start 5 becomes 15; 300 samples below MAX gives 290
			// copied, indices 15..304.
			idx_P2-= N_skip;
			// idx_P1 et idx_P2 sont les plages d'indices commune

			// copie les donnees du profil
			double[,] mymesP1  = new double[2, idx_P2];
			double[,] mymesP2 = new double[2, idx_P2];
			int l2 = 0;
			for (int l = idx_P1; l < (idx_P2 + idx_P1); l++)
			{
				mymesP1[0,l2] = profil01[0, l];
				mymesP1[1,l2] = profil01[1, l];

				mymesP2[0, l2] = NewSpectrum[0, l];
				mymesP2[1, l2] = NewSpectrum[1, l];
				l2++;
			}

			//----------
			// extraction des intensites 
			double[] intens1 = new double[idx_P2];
			for(int l = 0; l < idx_P2; l++)
				intens1[l] = mymesP1[1,l];

			double[] intens2 = new double[idx_P2];
			for (int l = 0; l < idx_P2; l++)
				intens2[l] = mymesP2[1,l];
			//-------


			double val_max = 0;

			if (ComputeCorrel(path, intens1, intens2, ref val_max,txtOut)==false)
				return false;

			//-----------------------------------------------------
			double deltaX = (mymesP1[0, idx_P2 - 1] - mymesP1[0, 0]) / (idx_P2 - 1);

			// decalage stays in sample units; it is not multiplied by the step.
			decalage = val_max;
			return true;

		}//---------------------------------------- 

		/// <summary>
		/// FITS version that restricts the correlation to [lambda1, lambda2] and returns the shift
		/// in abscissa units.
		/// </summary>
		public bool l_correl4(string path, string profil1, string profil2,
								double lambda1, double lambda2,
								ref double decalage, int rang, TextBox txtOut)
		{
			FileIO io = new FileIO();
			string nom = path + profil1 + Global.FITS;
			if (!File.Exists(nom))
			{
				if (Global.LANGUE == "FR") MessageBox.Show("Profil " + nom + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				else MessageBox.Show("Profile " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Chargement du premier profil
			double[,] profil01 = new double[1, 1];
			if (!io.ChargeSpectreFits(nom, ref profil01))
			{
				return false;
			}
			int segment1 = profil01.GetLength(1);


			nom = path + profil2 + Global.FITS;
			if (!File.Exists(nom))
			{
				if (Global.LANGUE == "FR") MessageBox.Show("Profil " + nom + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				else MessageBox.Show("Profile " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Chargement du deuxieme profil
			double[,] profil02 = new double[1, 1];
			if (!io.ChargeSpectreFits(nom, ref profil02)) return false;
			int segment2 = profil02.GetLength(1);


			//---------------------------------------------------------------------
			//Les deux spectres sont-ils sur la meme base d'abscisse (label X)

			Processing traitement = new Processing();
			double[,] NewSpectrum = new double[1, 1];
			traitement.SameBase2(profil01, profil02, ref NewSpectrum, true);

			int segment = profil01.GetLength(1);
			int i, j;
			int k;
			i = 0;
			j = 0;

			//recherche du premier -32000
			for (; profil01[1, i] == (-32000.0) && i < (segment1 - 1); i++)
			{
			}

			k = i;
			j = 0;
			while (profil01[1, k] != (-32000.0) && k < (segment1 - 1))
			{
				k++;
				j++;
			}

			double[,] p1 = new double[2, j];
			int a = j;
			for (int l = 0; l < j; l++)
			{
				p1[0, l] = profil01[0, l + i];
				p1[1, l] = profil01[1, l + i];
			}

			//-----------------------

			i = 0;
			j = 0;
			//recherche du premier -32000
			for (; NewSpectrum[1, i] == (-32000.0) && i < (segment1 - 1); i++)
			{
			}
			k = i;
			j = 0;
			while (NewSpectrum[1, k] != (-32000.0) && k < (segment1 - 1))
			{
				k++;
				j++;
			}

			double[,] p2 = new double[2, j];
			int b = j;
			for (int l = 0; l < j; l++)
			{
				p2[0, l] = NewSpectrum[0, l + i];
				p2[1, l] = NewSpectrum[1, l + i];
			}

			// la plage de valeurs commune
			double MIN, MAX;

			if (p1[0, 0] < p2[0, 0])
				MIN = p2[0, 0];
			else
				MIN = p1[0, 0];

			if (p1[0, a - 1] > p2[0, b - 1])
				MAX = p2[0, b - 1];
			else
				MAX = p1[0, a - 1];

			// recherche du premier index >  MIN et 
			// du nombre d'index <  MAX ;
			int N_skip = 10;
			int idx_P1 = 0;
			for (int l = 0; l < segment; l++)
			{
				if ((profil01[0, l] > MIN) && (NewSpectrum[0, l] > MIN))
				{
					idx_P1 = l;
					break;
				}
			}
			idx_P1 += N_skip;

			int idx_P2 = 0;
			for (int l = idx_P1; l < segment; l++)
			{
				if ((profil01[0, l] < MAX) && (NewSpectrum[0, l] < MAX))
				{
					idx_P2++;
				}
			}

			idx_P2 -= N_skip;
			// idx_P1 et idx_P2 sont les plages d'indices commune

			// copie les donnees du profil
			double[,] mymesP1 = new double[2, idx_P2];
			double[,] mymesP2 = new double[2, idx_P2];
			int l2 = 0;
			for (int l = idx_P1; l < (idx_P2 + idx_P1); l++)
			{
				mymesP1[0, l2] = profil01[0, l];
				mymesP1[1, l2] = profil01[1, l];

				mymesP2[0, l2] = NewSpectrum[0, l];
				mymesP2[1, l2] = NewSpectrum[1, l];
				l2++;
			}

			// calcul des indices pour restriction à lambda1, lambda2
			int ind1 = 0;
			int ind2 = idx_P2 - 1;
			for (int l = 0; l < idx_P2; l++)
			{
				if (mymesP1[0, l] >= lambda1)
				{
					ind1 = l;
					break;
				}
			}

			for (int l = ind1; l < idx_P2; l++)
			{
				if (mymesP1[0, l] >= lambda2)
				{
					ind2 = l;
					break;
				}
			}

			double[] profil3 = new double[ind2-ind1+1];
			int l3 = 0;
			for (int l = ind1; l < ind2; l++)
				profil3[l3++] = mymesP1[1, l];

			double[] profil4 = new double[ind2 - ind1 + 1];
			l3 = 0;
			for (int l = ind1; l < ind2; l++)
				profil4[l3++] = mymesP2[1, l];



			double val_max = 0;

			if (ComputeCorrel_rang(path, profil3, profil4, ref val_max, rang, txtOut) == false)
				return false;

			//-----------------------------------------------------
			double deltaX = (mymesP1[0,ind2] - mymesP1[0,ind1]) / (ind2 -ind1);
			// The shift is converted to abscissa units with the mean step over the range.
			// 6550..6560 over 100 steps gives 0.1, so 2.5 samples becomes 0.25.
			decalage = val_max*deltaX;
			return true;

		}//---------------------------------------- 


		/// <summary>
		/// Same as l_correl4 but calls ComputeCorrel_bis, which has a wider lag range and no text
		/// output.
		/// </summary>
		public bool l_correl4_bis(string path, string profil1, string profil2,
								double lambda1, double lambda2,
								ref double decalage, int rang, TextBox txtOut)
		{
			FileIO io = new FileIO();
			string nom = path + profil1 + Global.FITS;
			if (!File.Exists(nom))
			{
				if (Global.LANGUE == "FR") MessageBox.Show("Profil " + nom + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				else MessageBox.Show("Profile " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Chargement du premier profil
			double[,] profil01 = new double[1, 1];
			if (!io.ChargeSpectreFits(nom, ref profil01))
			{
				return false;
			}
			int segment1 = profil01.GetLength(1);


			nom = path + profil2 + Global.FITS;
			if (!File.Exists(nom))
			{
				if (Global.LANGUE == "FR") MessageBox.Show("Profil " + nom + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				else MessageBox.Show("Profile " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Chargement du deuxieme profil
			double[,] profil02 = new double[1, 1];
			if (!io.ChargeSpectreFits(nom, ref profil02)) return false;
			int segment2 = profil02.GetLength(1);


			//---------------------------------------------------------------------
			//Les deux spectres sont-ils sur la meme base d'abscisse (label X)

			Processing traitement = new Processing();
			double[,] NewSpectrum = new double[1, 1];
			traitement.SameBase2(profil01, profil02, ref NewSpectrum, true);

			int segment = profil01.GetLength(1);
			int i, j;
			int k;
			i = 0;
			j = 0;

			//recherche du premier -32000
			for (; profil01[1, i] == (-32000.0) && i < (segment1 - 1); i++)
			{
			}

			k = i;
			j = 0;
			while (profil01[1, k] != (-32000.0) && k < (segment1 - 1))
			{
				k++;
				j++;
			}

			double[,] p1 = new double[2, j];
			int a = j;
			for (int l = 0; l < j; l++)
			{
				p1[0, l] = profil01[0, l + i];
				p1[1, l] = profil01[1, l + i];
			}

			//-----------------------

			i = 0;
			j = 0;
			//recherche du premier -32000
			for (; NewSpectrum[1, i] == (-32000.0) && i < (segment1 - 1); i++)
			{
			}
			k = i;
			j = 0;
			while (NewSpectrum[1, k] != (-32000.0) && k < (segment1 - 1))
			{
				k++;
				j++;
			}

			double[,] p2 = new double[2, j];
			int b = j;
			for (int l = 0; l < j; l++)
			{
				p2[0, l] = NewSpectrum[0, l + i];
				p2[1, l] = NewSpectrum[1, l + i];
			}

			// la plage de valeurs commune
			double MIN, MAX;

			if (p1[0, 0] < p2[0, 0])
				MIN = p2[0, 0];
			else
				MIN = p1[0, 0];

			if (p1[0, a - 1] > p2[0, b - 1])
				MAX = p2[0, b - 1];
			else
				MAX = p1[0, a - 1];

			// recherche du premier index >  MIN et 
			// du nombre d'index <  MAX ;
			int N_skip = 10;
			int idx_P1 = 0;
			for (int l = 0; l < segment; l++)
			{
				if ((profil01[0, l] > MIN) && (NewSpectrum[0, l] > MIN))
				{
					idx_P1 = l;
					break;
				}
			}
			idx_P1 += N_skip;

			int idx_P2 = 0;
			for (int l = idx_P1; l < segment; l++)
			{
				if ((profil01[0, l] < MAX) && (NewSpectrum[0, l] < MAX))
				{
					idx_P2++;
				}
			}

			idx_P2 -= N_skip;
			// idx_P1 et idx_P2 sont les plages d'indices commune

			// copie les donnees du profil
			double[,] mymesP1 = new double[2, idx_P2];
			double[,] mymesP2 = new double[2, idx_P2];
			int l2 = 0;
			for (int l = idx_P1; l < (idx_P2 + idx_P1); l++)
			{
				mymesP1[0, l2] = profil01[0, l];
				mymesP1[1, l2] = profil01[1, l];

				mymesP2[0, l2] = NewSpectrum[0, l];
				mymesP2[1, l2] = NewSpectrum[1, l];
				l2++;
			}

			// calcul des indices pour restriction à lambda1, lambda2
			int ind1 = 0;
			int ind2 = idx_P2 - 1;
			for (int l = 0; l < idx_P2; l++)
			{
				if (mymesP1[0, l] >= lambda1)
				{
					ind1 = l;
					break;
				}
			}

			for (int l = ind1; l < idx_P2; l++)
			{
				if (mymesP1[0, l] >= lambda2)
				{
					ind2 = l;
					break;
				}
			}

			double[] profil3 = new double[ind2 - ind1 + 1];
			int l3 = 0;
			for (int l = ind1; l < ind2; l++)
				profil3[l3++] = mymesP1[1, l];

			double[] profil4 = new double[ind2 - ind1 + 1];
			l3 = 0;
			for (int l = ind1; l < ind2; l++)
				profil4[l3++] = mymesP2[1, l];



			double val_max = 0;

			if (ComputeCorrel_bis(path, profil3, profil4, ref val_max, rang, txtOut) == false)
				return false;

			//-----------------------------------------------------
			double deltaX = (mymesP1[0, ind2] - mymesP1[0, ind1]) / (ind2 - ind1);
			decalage = val_max * deltaX;
			return true;

		}//---------------------------------------- 




		/// <summary>
		/// Upsamples both profiles by 8, removes their means, computes the normalised
		/// cross-correlation over a range of lags and fits a Gaussian near the peak. position is
		/// the shift in original sample units.
		/// </summary>
		public bool ComputeCorrel(string path, double[] profil01, double[] profil02, ref double position, TextBox txtOut)
		{
			try
			{
				// ---------------------------------------------------------
				// On interpole les profils pour avoir une precision
				//   sous-pixel sur le resultat final
				//
				// on cherche le maximum de correlation
				// et on deduit le desplacement du profil 2 par rapport au profil 1
				// ---------------------------------------------------------
				FileIO io = new FileIO();
				MathUtil math_util = new MathUtil();

				int Sampling = 8;
                int PowTwo = 40 * Sampling;   // demi-largeur de la plage de decalage
				// Lengths are checked first; the loops below assume line1 and line2 are the same
				// length.
				if (Global.LANGUE == "FR")
				{
					if (profil01.Length != profil02.Length)
					{
						MessageBox.Show("Les deux spectres n'ont pas la même taille.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

						return false;
					}
				}
				else
				{
					if (profil01.Length != profil02.Length)
					{
						MessageBox.Show("The two spectra are not of the same size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					}
				}

				//------------------------------------------------------------------
				// interpolation des lignes de pixels sur "Sampling" sous-pixels
				//------------------------------------------------------------------


				double[] line1 = new double[1];
				double[] line2 = new double[1];
				ResampleVecteur(profil01, ref line1, Sampling); // interpole le profil 1
				ResampleVecteur(profil02, ref line2, Sampling); // interpole le profil 2


				int N_value = line1.Length;

				//-----------------------------------------------------
				// Calcul de la moyenne de chacun des deux profils
				// On soustrait la moyenne aux valeurs des profils
				//--------------------------------------------------------

				double M01 = 0, M02 = 0;
				for (int ii = 0; ii < N_value; ii++)
				{
					M01 += line1[ii];
					M02 += line2[ii];
				}

				M01 = M01 / N_value;
				M02 = M02 / N_value;
				for (int ii = 0; ii < N_value; ii++)
				{
					line1[ii] -= M01;
					line2[ii] -= M02;
				}

				// Calcul facteur de normalisation
				double S1 = 0, S2 = 0;
				for (int ii = 0; ii < N_value; ii++)
				{
					S1 += line1[ii] * line1[ii];
					S2 += line2[ii] * line2[ii];
				}

				// The norm uses the full mean-removed profiles. If either profile is constant it
				// is 0, and the double division gives NaN or infinity rather than throwing.
				double normal = Math.Sqrt(S1 * S2); // facteur de normalisation


				//---
				// On deplace un profil par rapport a l'autre
				// Calcul de la correlation
				//---
				double[,] COR2 = new double[2 * PowTwo + 1, 2];
				int j = 0;
				int offset = 0;
				// Lags run from -PowTwo to +PowTwo in subsamples: 320 = 40 original samples each
				// way. Because ii stays in [PowTwo, N-PowTwo), kk = ii+Delta is always inside
				// line2 and every lag sums the same number of products. If N_value <= 2*PowTwo the
				// inner loop never runs and every correlation is 0.
				for (int Delta = -PowTwo + offset; Delta <= PowTwo + offset; Delta++)

				{

					double ADD = 0;
					for (int ii = PowTwo; ii < N_value - PowTwo; ii++)/// on travaille sur un segment central du profil01
					{

						int kk = ii + Delta; 
						if (kk >= 0 & kk < N_value)
						{

							ADD = ADD + line1[ii] * line2[kk];

						} // endif kk
					} //endfor ii

					double CORRELATION = ADD / normal;

					COR2[j, 0] = Delta;
					COR2[j, 1] = CORRELATION;

					j++;

				}// endfor Delta


				io.spectre = new double[j, 2];
				for (int jj = 0; jj < j; jj++)
				{

					// The saved correlation has its lag axis negated.
					io.spectre[jj, 0] = -COR2[jj, 0];
					io.spectre[jj, 1] = COR2[jj, 1];
				}

				// sauve la correlation dans un profil spatial
				string nom = path + "@correl.dat";
				// @correl.dat in path is overwritten on every call.
				io.SauveSpectre(nom, j);


				//--------------------------------------------
				// Recherche du pixel de correlation maximum 

				double[] YO = new double[j];
				double[] COEFF = new double[4];
				double SIGMA;


				for (int i = 0; i < j; i++)
					YO[i] = COR2[i, 1];


				// calage de la fonction gaussienne aux abords du maximum pour determiner le sous pixel
				COEFF[0] = -32000;   // It is the Peak Value heigth on the gaussian profile

				// POSITION
				COEFF[1] = 0; // recherche de la position du max
				// Strict > keeps the first of equal maxima. COEFF[1] is an index into COR2, not a
				// lag.
				for (int i = 0; i < j; i++)
				{
					if (YO[i] > COEFF[0])
					{
						COEFF[0] = YO[i];
						COEFF[1] = i;
					}
				}


				// LARGEUR du PIC de CORRELATION maximum
				double altitude = Sampling * 12;
				// Starting Gaussian width squared for the peak fit. 1.665109 is 2*sqrt(ln 2),
				// turning an assumed full width at half maximum of 96 subsamples (12 samples) into
				// w with exp(-x^2/w^2): (96/1.665109)^2 is about 3324.
				COEFF[2] = ((altitude / 1.665109) * (altitude / 1.665109)); //  width of gaussian curve** 2

				// The baseline is the mean of the two end values, and the peak height is taken
				// above it.
				COEFF[3] = (YO[0] + YO[j - 1]) / 2;
				COEFF[0] = COEFF[0] - COEFF[3];

				double S = 0;
				// COEFF is the starting guess, and the position is read back from COEFF[1] after
				// the call.
				math_util.MipsParaFit(j, YO, COEFF, ref S);

				SIGMA = Math.Sqrt(COEFF[2]);

				// Converts the index to a lag with COR2[0,0] = -PowTwo, then to original samples.
				// Index 330 gives 330-320 = 10, and 10/8 = 1.25 samples.
				position = COEFF[1] + COR2[0, 0];

				position = position / Sampling;

				if (Global.LANGUE == "FR")
					txtOut.Text += "Delta X = " + position.ToString("0.0000") + " (unité d'échantillon)\r\n";
				else
					txtOut.Text += "Delta X = " + position.ToString("0.0000") + " (sample unit)\r\n";

				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				System.Windows.Forms.Application.DoEvents();

			}
			catch (Exception ex)
			{
				MessageBox.Show("Erreur : " + ex.Message);
				return false;
			}

			return true;
		}// ============================ end of correl

		public bool ComputeCorrel_rang(string path, double[] profil01, double[] profil02,
			ref double position, int rang, TextBox txtOut)
		{
			try
			{
				// ---------------------------------------------------------
				// On interpole les profils pour avoir une precision
				//   sous-pixel sur le resultat final
				//
				// on cherche le maximum de correlation
				// et on deduit le desplacement du profil 2 par rapport au profil 1
				// ---------------------------------------------------------
				FileIO io = new FileIO();
				MathUtil math_util = new MathUtil();

				int Sampling = 8;
				// 640 subsamples = ±80 samples, with an initial peak width of 20 samples. The
				// output file is @correl<rang>.dat so each rang keeps its own file.
				int PowTwo = 5 * 16 * Sampling;   // demi-largeur de la plage de decalage

				if (Global.LANGUE == "FR")
				{
					if (profil01.Length != profil02.Length)
					{
						MessageBox.Show("Les deux spectres n'ont pas la même taille.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

						return false;
					}
				}
				else
				{
					if (profil01.Length != profil02.Length)
					{
						MessageBox.Show("The two spectra are not of the same size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					}
				}

				//------------------------------------------------------------------
				// interpolation des lignes de pixels sur "Sampling" sous-pixels
				//------------------------------------------------------------------


				double[] line1 = new double[1];
				double[] line2 = new double[1];
				ResampleVecteur(profil01, ref line1, Sampling); // interpole le profil 1
				ResampleVecteur(profil02, ref line2, Sampling); // interpole le profil 2


				int N_value = line1.Length;

				//-----------------------------------------------------
				// Calcul de la moyenne de chacun des deux profils
				// On soustrait la moyenne aux valeurs des profils
				//--------------------------------------------------------

				double M01 = 0, M02 = 0;
				for (int ii = 0; ii < N_value; ii++)
				{
					M01 += line1[ii];
					M02 += line2[ii];
				}

				M01 = M01 / N_value;
				M02 = M02 / N_value;
				for (int ii = 0; ii < N_value; ii++)
				{
					line1[ii] -= M01;
					line2[ii] -= M02;
				}

				// Calcul facteur de normalisation
				double S1 = 0, S2 = 0;
				for (int ii = 0; ii < N_value; ii++)
				{
					S1 += line1[ii] * line1[ii];
					S2 += line2[ii] * line2[ii];
				}

				double normal = Math.Sqrt(S1 * S2); // facteur de normalisation


				//---
				// On deplace un profil par rapport a l'autre
				// Calcul de la correlation
				//---
				double[,] COR2 = new double[2 * PowTwo + 1, 2];
				int j = 0;
				int offset = 0;
				for (int Delta = -PowTwo + offset; Delta <= PowTwo + offset; Delta++)
				{

					double ADD = 0;
					for (int ii = PowTwo; ii < N_value - PowTwo; ii++)
					{

						int kk = ii + Delta;
						if (kk >= 0 & kk < N_value)
						{
							ADD = ADD + line1[ii] * line2[kk];

						} // endif kk
					} //endfor ii

					double CORRELATION = ADD / normal;

					COR2[j, 0] = Delta;
					COR2[j, 1] = CORRELATION;

					j++;

				}// endfor Delta


				io.spectre = new double[j, 2];
				for (int jj = 0; jj < j; jj++)
				{

					io.spectre[jj, 0] = -COR2[jj, 0];
					io.spectre[jj, 1] = COR2[jj, 1];
				}

				// sauve la correlation dans un profil spatial
				string nom = path + "@correl" + rang.ToString() + ".dat";
				io.SauveSpectre(nom, j);


				//--------------------------------------------
				// Recherche du pixel de correlation maximum 

				double[] YO = new double[j];
				double[] COEFF = new double[4];
				double SIGMA;


				for (int i = 0; i < j; i++)
					YO[i] = COR2[i, 1];


				// calage de la fonction gaussienne aux abords du maximum pour determiner le sous pixel
				COEFF[0] = -32000;   // It is the Peak Value heigth on the gaussian profile

				// POSITION
				COEFF[1] = 0; // recherche de la position du max
				for (int i = 0; i < j; i++)
				{
					if (YO[i] > COEFF[0])
					{
						COEFF[0] = YO[i];
						COEFF[1] = i;
					}
				}


				// LARGEUR du PIC de CORRELATION maximum
				double altitude = Sampling * 20;
				COEFF[2] = ((altitude / 1.665109) * (altitude / 1.665109)); //  width of gaussian curve** 2

				COEFF[3] = (YO[0] + YO[j - 1]) / 2;
				COEFF[0] = COEFF[0] - COEFF[3];

				double S = 0;
				math_util.MipsParaFit(j, YO, COEFF, ref S);

				SIGMA = Math.Sqrt(COEFF[2]);

				position = COEFF[1] + COR2[0, 0];

				position = position / Sampling;

				if (Global.LANGUE == "FR")
					txtOut.Text += "Delta X = " + position.ToString("0.0000") + " (unité d'échantillon)\r\n";
				else
					txtOut.Text += "Delta X = " + position.ToString("0.0000") + " (sample unit)\r\n";

				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				System.Windows.Forms.Application.DoEvents();

			}
			catch (Exception ex)
			{
				MessageBox.Show("Erreur : " + ex.Message);
				return false;
			}

			return true;
		}// ============================ end of correl



		public bool ComputeCorrel_bis(string path, double[] profil01, double[] profil02,
			ref double position, int index, TextBox txtOut)
		{
			try
			{
				// ---------------------------------------------------------
				// On interpole les profils pour avoir une precision
				//   sous-pixel sur le resultat final
				//
				// on cherche le maximum de correlation
				// et on deduit le desplacement du profil 2 par rapport au profil 1
				// ---------------------------------------------------------
				FileIO io = new FileIO();
				MathUtil math_util = new MathUtil();

				int Sampling = 8;
				// 1040 subsamples = ±130 samples, so the resampled profiles need more than 2080
				// values. This variant writes nothing to txtOut.
				int PowTwo = 13 * 10 * Sampling;   // demi-largeur de la plage de decalage

				if (Global.LANGUE == "FR")
				{
					if (profil01.Length != profil02.Length)
					{
						MessageBox.Show("Les deux spectres n'ont pas la même taille.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

						return false;
					}
				}
				else
				{
					if (profil01.Length != profil02.Length)
					{
						MessageBox.Show("The two spectra are not of the same size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					}
				}

				//------------------------------------------------------------------
				// interpolation des lignes de pixels sur "Sampling" sous-pixels
				//------------------------------------------------------------------


				double[] line1 = new double[1];
				double[] line2 = new double[1];
				ResampleVecteur(profil01, ref line1, Sampling); // interpole le profil 1
				ResampleVecteur(profil02, ref line2, Sampling); // interpole le profil 2


				int N_value = line1.Length;

				//-----------------------------------------------------
				// Calcul de la moyenne de chacun des deux profils
				// On soustrait la moyenne aux valeurs des profils
				//--------------------------------------------------------

				double M01 = 0, M02 = 0;
				for (int ii = 0; ii < N_value; ii++)
				{
					M01 += line1[ii];
					M02 += line2[ii];
				}

				M01 = M01 / N_value;
				M02 = M02 / N_value;
				for (int ii = 0; ii < N_value; ii++)
				{
					line1[ii] -= M01;
					line2[ii] -= M02;
				}

				// Calcul facteur de normalisation
				double S1 = 0, S2 = 0;
				for (int ii = 0; ii < N_value; ii++)
				{
					S1 += line1[ii] * line1[ii];
					S2 += line2[ii] * line2[ii];
				}

				double normal = Math.Sqrt(S1 * S2); // facteur de normalisation


				//---
				// On deplace un profil par rapport a l'autre
				// Calcul de la correlation
				//---
				double[,] COR2 = new double[2 * PowTwo + 1, 2];
				int j = 0;
				int offset = 0;
				for (int Delta = -PowTwo + offset; Delta <= PowTwo + offset; Delta++)
				{

					double ADD = 0;
					for (int ii = PowTwo; ii < N_value - PowTwo; ii++)
					{

						int kk = ii + Delta;
						if (kk >= 0 & kk < N_value)
						{
							ADD = ADD + line1[ii] * line2[kk];

						} // endif kk
					} //endfor ii

					double CORRELATION = ADD / normal;

					COR2[j, 0] = Delta;
					COR2[j, 1] = CORRELATION;

					j++;

				}// endfor Delta


				io.spectre = new double[j, 2];
				for (int jj = 0; jj < j; jj++)
				{

					io.spectre[jj, 0] = -COR2[jj, 0];
					io.spectre[jj, 1] = COR2[jj, 1];
				}

				// sauve la correlation dans un profil spatial
				string nom = path + "@correl" + index.ToString() + ".dat";
				io.SauveSpectre(nom, j);


				//--------------------------------------------
				// Recherche du pixel de correlation maximum 

				double[] YO = new double[j];
				double[] COEFF = new double[4];
				double SIGMA;


				for (int i = 0; i < j; i++)
					YO[i] = COR2[i, 1];


				// calage de la fonction gaussienne aux abords du maximum pour determiner le sous pixel
				COEFF[0] = -32000;   // It is the Peak Value heigth on the gaussian profile

				// POSITION
				COEFF[1] = 0; // recherche de la position du max
				for (int i = 0; i < j; i++)
				{
					if (YO[i] > COEFF[0])
					{
						COEFF[0] = YO[i];
						COEFF[1] = i;
					}
				}


				// LARGEUR du PIC de CORRELATION maximum
				double altitude = Sampling * 20;
				COEFF[2] = ((altitude / 1.665109) * (altitude / 1.665109)); //  width of gaussian curve** 2

				COEFF[3] = (YO[0] + YO[j - 1]) / 2;
				COEFF[0] = COEFF[0] - COEFF[3];

				double S = 0;
				math_util.MipsParaFit(j, YO, COEFF, ref S);

				SIGMA = Math.Sqrt(COEFF[2]);

				position = COEFF[1] + COR2[0, 0];

				position = position / Sampling;

			}
			catch (Exception ex)
			{
				MessageBox.Show("Erreur : " + ex.Message);
				return false;
			}

			return true;
		}// ============================ end of correl

		/// <summary>
		/// .dat overload using ComputeCorrel_Alpy. decalage is val_max as returned.
		/// </summary>
		public bool l_correl4(string path, string profil1, string profil2, 
										ref double decalage,  TextBox txtOut)
		{
			FileIO io = new FileIO();
			string nom = path + profil1 + ".dat";
			if (!File.Exists(nom))
			{
				if (Global.LANGUE == "FR") MessageBox.Show("Profil " + nom + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				else MessageBox.Show("Profile " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Chargement du premier profil
			double[,] profil01 = new double[1, 1];
			if (!io.ChargeSpectre(nom, 2, ref profil01))
			{
				return false;
			}
			int segment1 = profil01.GetLength(1);
			

			nom = path + profil2 + ".dat";
			if (!File.Exists(nom))
			{
				if (Global.LANGUE == "FR") MessageBox.Show("Profil " + nom + " non trouvée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				else MessageBox.Show("Profile " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Chargement du deuxieme profil
			double[,] profil02 = new double[1, 1];
			if (!io.ChargeSpectre(nom, 2, ref profil02)) return false;
			int segment2 = profil02.GetLength(1);


			//---------------------------------------------------------------------
			//Les deux spectres sont-ils sur la meme base d'abscisse (label X)

			Processing traitement = new Processing();
			double[,] NewSpectrum = new double[1, 1];
			traitement.SameBase2(profil01, profil02, ref NewSpectrum, true);

			int segment = profil01.GetLength(1);
			int i, j;
			int k;
			i = 0;
			j = 0;

			//recherche du premier -32000
			for (; profil01[1, i] == (-32000.0) && i < (segment1 - 1); i++ )
			{}

			k = i;
			j = 0;
			while (profil01[1, k] != (-32000.0) && k < (segment1 - 1))
			{
				k++;
				j++;
			}

			double[,] p1 = new double[2, j];
			int a = j;
			for (int l = 0; l < j; l++)
			{
				p1[0, l] = profil01[0, l + i];
				p1[1, l] = profil01[1, l + i];
			}

			//-----------------------

			i = 0;
			j = 0;
            //recherche du premier -32000
            for (; NewSpectrum[1, i] == (-32000.0) && i < (segment1 - 1); i++)
            { }
            k = i;
			j = 0;
			while (NewSpectrum[1, k] != (-32000.0) && k < (segment1 - 1))
			{
				k++;
				j++;
			}

			double[,] p2 = new double[2, j];
			int b = j;
			for (int l = 0; l < j; l++)
			{
				p2[0, l] = NewSpectrum[0, l + i];
				p2[1, l] = NewSpectrum[1, l + i];
			}

			// la plage de valeurs commune
			double MIN, MAX;

			if (p1[0, 0] < p2[0, 0]) 
				MIN = p2[0, 0];
			else 
				MIN = p1[0, 0];

			if (p1[0, a - 1] > p2[0, b - 1])
				MAX = p2[0, b - 1];
			else 
				MAX = p1[0, a - 1];

			// recherche du premier index >  MIN et 
			// du nombre d'index <  MAX ;
			int N_skip = 50;
			int idx_P1 = 0;
			for (int l = 0; l < segment; l++)
			{
				if ((profil01[0, l] > MIN) && (NewSpectrum[0, l] > MIN))
				{
					idx_P1 = l;
					break;
				}
			}
			idx_P1 += N_skip;

			int idx_P2 = 0;
			for (int l = idx_P1; l < segment; l++)
			{
				if ((profil01[0, l] < MAX) && (NewSpectrum[0, l] < MAX))
				{ 
					idx_P2++;
				}
			}

			idx_P2-= N_skip;
			// idx_P1 et idx_P2 sont les plages d'indices commune

			// copie les donnees du profil
			double[,] mymesP1  = new double[2, idx_P2];
			double[,] mymesP2 = new double[2, idx_P2];
			int l2 = 0;
			for (int l = idx_P1; l < (idx_P2 + idx_P1); l++)
			{
				mymesP1[0,l2] = profil01[0, l];
				mymesP1[1,l2] = profil01[1, l];

				mymesP2[0, l2] = NewSpectrum[0, l];
				mymesP2[1, l2] = NewSpectrum[1, l];
				l2++;
			}

			//----------
			// extraction des intensites 
			double[] intens1 = new double[idx_P2];
			for(int l = 0; l < idx_P2; l++)
				intens1[l] = mymesP1[1,l];

			double[] intens2 = new double[idx_P2];
			for (int l = 0; l < idx_P2; l++)
				intens2[l] = mymesP2[1,l];
			//-------


			double val_max = 0;

			if (ComputeCorrel_Alpy(path, intens1, intens2, ref val_max,txtOut)==false)
				return false;

			//-----------------------------------------------------
			double deltaX = (mymesP1[0, idx_P2 - 1] - mymesP1[0, 0]) / (idx_P2 - 1);

			decalage = val_max;
			return true;

		}//---------------------------------------- 

	}
}
