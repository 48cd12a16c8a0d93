using System;
using System.Windows.Forms;
using System.IO;

namespace dalsavan
{
	/// <summary>
	/// Classe contenant les fonctions permettant de gerer l'appel des
	/// fonctions de lecture/ecriture de disque dur.
	/// </summary>
	partial class FileIO
	{
        #region GetFitsHeaderInfo
        /// <summary>
        /// Obtention des parametres du header du FITS.
        /// Version pour une donnee possedant des extensions
        /// </summary>
        /// <param name="path">Nom du fichier</param>
        /// <param name="codage">Format des donnees
        /// <list type="stype">
        /// <item>8 : entier 8-bits</item>
        /// <item>16 : entier 16-bits</item>
        /// <item>32 : entier 32-bits</item>
        /// <item>-32 : reel</item>
        /// </list>
        /// </param>
        /// <param name="imax">Dimension en x de l'image</param>
        /// <param name="jmax">Dimension en y de l'image</param>
        public bool GetFitsHeaderInfo_extension(string path, ref int codage, ref int imax, ref int jmax,
            int flag_message)
        {
            bool success = true;
            int naxis = 0;     // Nb. axis
            int extend = 0;
            int card_end = 0;

            System.IO.BinaryReader fitsReader = null;

            try
            {
                fitsReader = new BinaryReader(new FileStream(path, FileMode.Open, (System.IO.FileAccess.Read)));

                // Extraction du header
                // Ici, pour chaque carte de 80 caracteres, on va 
                // stocker dans une structure les valeurs
                fitsReader.BaseStream.Seek(0, SeekOrigin.Begin);
                while (true)
                {
                    string[] tmp_str = ByteArrayToStrings(fitsReader.ReadBytes(80), 80);
                    card = tmp_str[0];

                    // Interpretation de la carte
                    decodeCard();

                    // Verification de la signature SIMPLE et du 1er TAG
                    if (key.CompareTo("SIMPLE") != 0 && card_end == 0)
                    {
                        if (flag_message != 0)
						{
							#region Message
							if (Global.LANGUE == "FR")
							{
								MessageBox.Show("Erreur : le fichier " + path + " n'est pas au format FITS.",
									Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}
							else
							{
								MessageBox.Show("Error: The file " + path + " is not a FITS type.",
									Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}
							#endregion
						}

                        fitsReader.Close();
                        return false;
                    }
                    if (key.CompareTo("BITPIX") == 0)
                    {
                        codage = Int32.Parse(val);
                    }
                    if (key.CompareTo("NAXIS") == 0)
                    {
                        naxis = Int32.Parse(val);
                    }
                    if (key.CompareTo("NAXIS1") == 0)
                    {
                        imax = Int32.Parse(val);
                    }
                    if (key.CompareTo("NAXIS2") == 0)
                    {
                        jmax = Int32.Parse(val);
                    }
                    if (key.CompareTo("EXTEND") == 0)
                    {
                        // The value is trimmed and upper-cased before the test, so " t" also
                        // counts as true.
                        if (val.Trim().ToUpper() == "T") extend = 1;
                    }
                    if (key.CompareTo("END") == 0)
                    {
                        card_end++;
                        // Stop at this END unless the primary header set EXTEND = T and declared
                        // NAXIS = 0. In that case reading goes on from the card after END, and the
                        // next header's BITPIX, NAXIS, NAXIS1 and NAXIS2 overwrite the primary
                        // values. extend is cleared, so the END of that next header stops the loop
                        // unless it also sets EXTEND = T. Reaching the end of the file also stops
                        // the loop.
                        if (extend == 0 || naxis != 0 ||
                            fitsReader.BaseStream.Position >= fitsReader.BaseStream.Length) break;
                        else extend = 0;
                    }

                    // card_end counts every card read, and END adds one more. The SIMPLE test
                    // above needs card_end == 0, so it applies only to the first card of the file.
                    // Headers reached after an END need not begin with SIMPLE.
                    card_end++;
                }

                #region Message
                // This is checked only after the last header read, so with extensions the axis
                // count is that of the extension. The message appears even when flag_message is 0.
                if (naxis != 2)
                {
                    if (fitsReader != null)
                    {
                        if (Global.LANGUE == "FR")
						{
							MessageBox.Show("Erreur : le nombre d'axes est different de 2.",
								Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
						else
						{
							MessageBox.Show("Error: The number of axis is not 2.",
								Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
                        fitsReader.Close();
                    }
                    return false;
                }
				#endregion

            }
            catch (System.IO.IOException e)
            {
                #region Message
                // Only IOException is caught here. A FormatException from Int32.Parse on a badly
                // formed value reaches the caller.
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("L'erreur suivante s'est produite : " + e.Message, Global.APPLICATION,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
                else
				{
					MessageBox.Show("Error: " + e.Message, Global.APPLICATION,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
				#endregion

                success = false;
            }
            finally
            {
                // Close the streams.
                if (fitsReader != null) fitsReader.Close();
            }

            return success;
        }
		#endregion

		#region GetFitsHeaderInfo
		/// <summary>
		/// Renvoi les parametres de l'en-tete du FITS.
		/// </summary>
		/// <param name="path">Nom du fichier</param>
		/// <param name="codage">Format des donnees
		/// <list type="stype">
		/// <item>8 : entier 8-bits</item>
		/// <item>16 : entier 16-bits</item>
		/// <item>32 : entier 32-bits</item>
		/// <item>-32 : reel</item>
		/// </list>
		/// </param>
		/// <param name="imax">Dimension en x de l'image</param>
		/// <param name="jmax">Dimension en y de l'image</param>
		public bool GetFitsHeaderInfo(string path, ref int codage, ref int imax, ref int jmax,
			int flag_message)
		{
			bool success = true;
			int naxis = 0;     // Nb. axis
			int card_end = 0;

			BinaryReader fitsReader = null;

			try
			{
				fitsReader = new BinaryReader(new FileStream(path, FileMode.Open, (System.IO.FileAccess.Read)));

				// Extraction du header
				// Ici, pour chaque carte de 80 caracteres, on va 
				// stocker dans une structure les valeurs
				fitsReader.BaseStream.Seek(0, SeekOrigin.Begin);
				while (true)
				{
					string[] tmp_str = ByteArrayToStrings(fitsReader.ReadBytes(80), 80);
					card = tmp_str[0];

					// Interpretation de la carte
					decodeCard();

					// Verification de la signature SIMPLE et du 1er TAG
					if (key.CompareTo("SIMPLE") != 0 && card_end == 0)
					{
						if (flag_message != 0)
						{
							#region Message
							if (Global.LANGUE == "FR")
							{
								MessageBox.Show("Erreur : le fichier " + path + " n'est pas au format FITS.",
									Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}
							else
							{
								MessageBox.Show("Error: File " + path + " if not FITS type.",
									Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}
							#endregion
						}

						fitsReader.Close();
						return false;
					}
					if (key.CompareTo("BITPIX") == 0)
					{
						codage = Int32.Parse(val);
					}
					if (key.CompareTo("NAXIS") == 0)
					{
						naxis = Int32.Parse(val);
						// The axis count is checked as soon as the NAXIS card is seen, before
						// NAXIS1 and NAXIS2, so imax and jmax are left unchanged on this failure.
						// A primary header with NAXIS = 0 followed by extensions is rejected here,
						// while GetFitsHeaderInfo_extension accepts it. The message appears
						// whatever flag_message is.
						if (naxis != 2)
						{
							#region Message
							if (Global.LANGUE == "FR")
							{
								MessageBox.Show("Erreur : le nombre d'axes est different de 2.",
									Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}
							else
							{
								MessageBox.Show("Error: The number of axis is not 2.",
									Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}
							#endregion

							fitsReader.Close();
							return false;
						}
					}
					if (key.CompareTo("NAXIS1") == 0)
					{
						imax = Int32.Parse(val);
					}
					if (key.CompareTo("NAXIS2") == 0)
					{
						jmax = Int32.Parse(val);
					}
					if (key.CompareTo("END") == 0)
					{
						card_end++;
						// Only the first END is read; anything after the primary header is
						// ignored.
						break;
					}

					card_end++;
				}
			}
			catch (System.IO.IOException e)
			{
				#region Message
				if (Global.LANGUE == "FR")
				{
					MessageBox.Show("L'erreur suivante s'est produite : " + e.Message, Global.APPLICATION,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
					MessageBox.Show("Error: " + e.Message, Global.APPLICATION,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				#endregion

				success = false;
			}
			finally
			{
				// Close the streams.
				if (fitsReader != null) fitsReader.Close();
			}

			return success;
		}
		#endregion

        #region SauveSpectre
        /// <summary>
		/// Ecrit un spectre sur le disque du type (lambda_i, I_i)
		/// </summary>
		/// <param name="nom">Le nom du fichier ecrit</param>
		/// <param name="longueur">La longueur du spectre</param>
		/// <returns></returns>
		public int SauveSpectre(string nom, int longueur)
		{
			try
			{
				StreamWriter sw = new StreamWriter(nom);
				// longueur must not exceed the row count of spectre. An IndexOutOfRangeException
				// is caught and reported as -1.
				for (int i = 0; i < longueur; i++)
				{
					// The ".0000" format keeps four decimals and drops the leading zero, so 0.5 is
					// written ".5000" and 6562.8 "6562.8000". The decimal separator comes from the
					// current culture, as it does for the parsing in ChargeSpectre, so files
					// round-trip only under the same culture setting.
					string chaine = (spectre[i, 0]).ToString(".0000") + " "
						+ (spectre[i, 1]).ToString();
					sw.WriteLine(chaine);
				}
				sw.Flush();
				sw.Close();
			}
			catch (Exception e)
			{
				MessageBox.Show("Erreur : " + e.Message);
				return -1;
			}

			return 0;
		}

        /// <summary>
        /// Ecrit un spectre sur le disque du type (lambda_i, I_i)
        /// sans mettre de format.
        /// </summary>
        /// <param name="nom">Le nom du fichier ecrit</param>
        /// <param name="longueur">La longueur du spectre</param>
        /// <returns></returns>
        public int SauveSpectre_noformat(string nom, int longueur)
        {
            try
            {
                StreamWriter sw = new StreamWriter(nom);
                for (int i = 0; i < longueur; i++)
                {
                    string chaine = (spectre[i, 0]).ToString(".0000") + " "
						+ (spectre[i, 1]).ToString();
                    sw.WriteLine(chaine);
                }
                sw.Flush();
                sw.Close();
            }
            catch (Exception e)
            {
				MessageBox.Show("Erreur : " + e.Message);
                return -1;
            }

            return 0;
        }

		///<summary>
		///Ecrit un spectre dans un fichier FITS
		/// </summary> 
		public int SauveSpectreFits(string nom, int longueur)
		{
			try
			{
				int n = longueur;

                // header_profil is shared state. The fields not set below keep whatever the last
                // load or save left in them, such as the object name and observation date.
                header_profil.bitpix = -32;
                header_profil.naxis = 1;
                header_profil.naxis1 = n;
                header_profil.naxis2 = 0;
                header_profil.crval1 = spectre[0, 0];
                // The dispersion is taken as linear from the first and last wavelength only;
                // intermediate values of spectre[i, 0] are not stored. Example: 6500.0 to 6600.0
                // over n = 101 points gives cdelt1 = 100 / 100 = 1.0. With n = 1 the division is
                // 0.0 / 0.0, which gives NaN in double arithmetic, not an exception.
                header_profil.cdelt1 = (spectre[n - 1, 0] - spectre[0, 0]) / ((double)(n - 1));
                // Reference pixel 1 is the first sample, so crval1 is the wavelength of data[0].
                header_profil.crpix1 = 1.0;
                header_profil.bunit = "";
                header_profil.btype = "";
                header_profil.q_cal = 0;// no_cal
                header_profil.s_cal = "";
                header_profil.o_cal = "";
                header_profil.origin = "";

				float[] data = new float[n];

                // Intensities are narrowed to float to match BITPIX = -32; wavelengths survive
                // only through crval1 and cdelt1.
                for (int i = 0; i < n; i++) data[i] = (float)spectre[i, 1];

                writeFits_Bess(nom, data, header_profil);

				return 0;
			}
			catch (Exception e)
			{
                MessageBox.Show("Erreur : " + e.ToString());
				return -1;
			}
		}

        /// <summary>
        /// Ecrit les données en arguments dans un fihier texte
        /// </summary>
        /// <param name="nom">Fichier de sauvegarde</param>
        /// <param name="data">Données a écrire</param>
        /// <returns></returns>
        public bool SauveSpectre(string nom, double[,] data)
        {
            try
            {
                int n = data.Length / 2;

                StreamWriter sw = new StreamWriter(nom);

                for (int i = 0; i < n; i++)
                {
                    // Intensities use "0.########": at most eight decimals, no trailing zeros and
                    // no exponent. So 0.123456789 is written "0.12345679" and 1.5E-10 is written
                    // "0".
                    string chaine = (data[0, i]).ToString(".0000") + " "
                        + (data[1, i]).ToString("0.########");
                    sw.WriteLine(chaine);
                }
                sw.Flush();
                sw.Close();
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Ecrit les données en argument dans un fichier FITS
        /// </summary>
        /// <param name="nom">Nom du fichier à écrire</param>
        /// <param name="data">Données</param>
        /// <returns></returns>
        public bool SauveSpectreFits(string nom, double[,] data)
        {
            try
            {
                // data is laid out as [2, n]: row 0 holds wavelengths and row 1 intensities, the
                // transpose of spectre. Length counts every element, so a double[2, 500] gives
                // 1000 / 2 = 500.
                int n = data.Length / 2;

                // Unlike the longueur overload, bunit, btype, the calibration fields and origin
                // are not cleared here, so they keep their last values.
                header_profil.bitpix = -32;
                header_profil.naxis = 1;
                header_profil.naxis1 = n;
                header_profil.naxis2 = 0;
                header_profil.crval1 = data[0, 0];
                header_profil.cdelt1 = (data[0, n - 1] - data[0, 0]) / ((double)(n - 1));
                header_profil.crpix1 = 1.0;

                float[] profil = new float[n];
                for (int i = 0; i < n; i++)
                    profil[i] = (float)data[1, i];

                writeFits_Bess(nom, profil, header_profil);

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.ToString());
                return false;
            }
        }
        #endregion

        #region Charge spectres
        /// <summary>
		/// Charge un profil RAW (ttl) dans un fichier type ASCII
		/// </summary>
		/// <param name="path">Chemin d'acces au fichier</param>
		/// <param name="nom_in">Nom du fichier d'entree</param>
		/// <param name="nom_out">Nom du fichier de sortie</param>
		public bool loadASCII(string path, string nom_in, string nom_out,
			int w, int h, double coef, ref IMAGE buffer, ref FITS_2D header)
		{
			String txt;
			String nom_complet;

			try
			{
				// path is joined without a separator, so it must end with one; the input name
				// always gets ".dat" appended.
				StreamReader reader = new StreamReader(path + nom_in + ".dat");
				txt = reader.ReadToEnd();

				int imax = w;
				int jmax = h;

				// Every header field is reset, so nothing from a previously loaded image is
				// written to the new file. BITPIX 32 matches the int pixels held in buffer.pic.
				header.naxis = 2;
				header.naxis1 = imax;
				header.naxis2 = jmax;
				header.bitpix = 32;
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

                #region Variables
                buffer.pic = null;
				buffer.date = null;
				buffer.imax = imax;
				buffer.jmax = jmax;
				buffer.jd = 0.0;
				buffer.exposure = 0.0;
				buffer.sh = 4095;
				buffer.sb = 0;

				buffer.pic = new int[imax * jmax];
                #endregion

				#region Lecture en memoire du fichier texte
				String[] trame = txt.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);

				int curseur = 0;
				for (int j = 0; j < jmax; j++)
				{
					for (int i = 0; i < imax; i++)
					{
						// Values fill the image row by row with x fastest: with imax = 4, token 6
						// lands at (2, 1). Scaling by coef and then the int cast truncates toward
						// zero, so coef = 10 turns 3.47 into 34 and -3.47 into -34. Fewer than w*h
						// tokens throws IndexOutOfRangeException, which is caught and returns
						// false; extra tokens are ignored.
						buffer.pic[curseur] = (int)(coef * (double)Convert.ToDouble(trame[curseur]));
						curseur++;
					}
				}
				#endregion

				// Fermeture fichier source
				reader.Close();
				reader.Dispose();

				// Sauvegarde fichier fits
				nom_complet = path + nom_out + Global.FITS;
				// A failed write returns false with no further message here.
				if (!writeFits32(nom_complet, buffer, header))
					return false;

				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show("Erreur : " + e.Message);
				return false;
			}
		}

        /// <summary>
        /// Charge un profil ASCII sous forme de colonnes de deux reels.
        /// Nombre de points inconnu au depart.
        /// </summary>
        /// <param name="nom">Nom du fichier</param>
        /// <param name="nb_colonne">Nombre de colonnes en entree</param>
        /// <param name="longueur">Longueur du spectre</param>
        /// <returns>Retourne 0 si tout c'est bien passé, -1 sinon.</returns>
		public int ChargeSpectre(string nom, int nb_colonne, ref int longueur)
		{
			try
			{
				if (!System.IO.File.Exists(nom))
				{
					MessageBox.Show("Le fichier " + nom + " est introuvable.", Global.APPLICATION,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					return -1;
				}

				// This works in two passes: the first counts non-blank lines to size spectre
				// exactly, and the second fills it. White-space-only lines are skipped in both
				// passes, so the counts agree.
				StreamReader reader = new StreamReader(nom);
				String ligne;

				// Comptage du nom de lignes
				int count = 0;
				while ((ligne = reader.ReadLine()) != null)
				{
					ligne = ligne.Trim();
					if (ligne.Length != 0) count++;
				}
				reader.Close();
				reader.Dispose();

				if (count == 0)
				{
					MessageBox.Show("Le fichier " + nom + " est vide.", Global.APPLICATION,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					reader.Close();
					reader.Dispose();
					return -1;
				}

				// spectre is replaced before any line is checked, so the previous spectrum is lost
				// even when the load fails on a bad line.
				spectre = new double[count, 2];

				string[] valeurs;
				char[] delimiteur = new char[] { ' ', '\t' };

				// Chargement des donnees dans le tableau spectre[,]
				reader = new StreamReader(nom);
				count = 0;
				while ((ligne = reader.ReadLine()) != null)
				{
					ligne = ligne.Trim();
					if (ligne.Length != 0)
					{
						valeurs = ligne.Split(delimiteur, StringSplitOptions.RemoveEmptyEntries);
						//Decoupage de la ligne en colonnes separees par un delimiteur de type blanc.

						if (valeurs.Length != nb_colonne)
						{
							MessageBox.Show("Le nombre de colonnes est différent de " + nb_colonne.ToString() + "\r\n" +
								"dans la ligne : " + ligne + "\r\n" +
								"du fichier : " + nom,
								Global.APPLICATION,
								MessageBoxButtons.OK, MessageBoxIcon.Error);
							reader.Close();
							reader.Dispose();
							// longueur is 0 on this failure, while spectre keeps the rows read
							// before the bad line.
							longueur = 0;
							return -1;
						}

						// Only the first two columns are stored, whatever nb_colonne is. With
						// nb_colonne below 2, reading valeurs[1] throws and the method returns -1.
						spectre[count, 0] = Convert.ToDouble(valeurs[0]);
						spectre[count, 1] = Convert.ToDouble(valeurs[1]);
						count++;
					}
				}
				// Fermeture fichier
				reader.Close();
				reader.Dispose();

				longueur = count;

				return 0;
			}
			catch (Exception e)
			{
				MessageBox.Show("Erreur : " + e.Message);
				return -1;
			}
		}

        /// <summary>
        /// Charge un spectre ASCII d'exoplanètes. Le nombre de points n'est pas connu au
        /// début de la fonction.
        /// </summary>
        /// <param name="nom">Nom du fichier</param>
        /// <param name="erreur">Erreurs liées aux spectres</param>
        /// <param name="nb_col">Numéro de colonnes du fichier</param>
        /// <param name="longueur">longueur du spectre</param>
        /// <returns></returns>
        public int ChargeSpectre_exo(string nom, ref double[] erreur, ref int nb_col, ref int longueur)
        {
            try
            {
                if (!System.IO.File.Exists(nom))
                {
                    MessageBox.Show("Le fichier " + nom + " est introuvable.", Global.APPLICATION,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return -1;
                }

                StreamReader reader = new StreamReader(nom);
                String ligne;

                // Comptage du nom de lignes
                int count = 0;
                while ((ligne = reader.ReadLine()) != null)
                {
                    ligne = ligne.Trim();
                    if (ligne.Length != 0) count++;
                }
                reader.Close();
                reader.Dispose();

                if (count == 0)
                {
                    MessageBox.Show("Le fichier " + nom + " est vide.", Global.APPLICATION,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    reader.Close();
                    reader.Dispose();
                    return -1;
                }

                spectre = new double[count, 2];
                // erreur is a new zero-filled array, so lines with only two columns leave their
                // error at 0.0.
                erreur = new double[count];

                string[] valeurs;
                char[] delimiteur = new char[] { ' ', '\t' };

                // Chargement des donnees dans le tableau spectre[,]
                reader = new StreamReader(nom);
                count = 0;
                while ((ligne = reader.ReadLine()) != null)
                {
                    ligne = ligne.Trim();
                    if (ligne.Length != 0)
                    {
						// Decoupage de la ligne en colonnes separees par un delimiteur de type blanc.
                        valeurs = ligne.Split(delimiteur, StringSplitOptions.RemoveEmptyEntries);
                        
                        
                        // nb_col is overwritten on every line, so on return it holds the column
                        // count of the last non-blank line. Lines with two and three columns may
                        // be mixed.
                        nb_col = valeurs.Length;
                        if (nb_col != 2 && nb_col != 3)
                        {
                            MessageBox.Show("Le nombre de colonnes est différent de " + nb_col.ToString() + "\r\n" +
                                "dans la ligne : " + ligne + "\r\n" +
                                "du fichier : " + nom,
                                Global.APPLICATION,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            reader.Close();
                            reader.Dispose();
                            longueur = 0;
                            return -1;
                        }

                        if (nb_col == 2)
                        {
                            spectre[count, 0] = Convert.ToDouble(valeurs[0]);
                            spectre[count, 1] = Convert.ToDouble(valeurs[1]);
                        }
                        else
                        {
                            spectre[count, 0] = Convert.ToDouble(valeurs[0]);
                            spectre[count, 1] = Convert.ToDouble(valeurs[1]);
                            erreur[count] = Convert.ToDouble(valeurs[2]);
                        }
                        count++;
                    }
                }
                // Fermeture fichier
                reader.Close();
                reader.Dispose();

                longueur = count;

                return 0;
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return -1;
            }
        }

		/// <summary>
        /// Convertit un fichier de type ASCII en ASCII (x,y) 2D
		/// </summary>
		/// <param name="path">Chemin d'acces au fichier</param>
		/// <param name="nom_in">Nom du fichier d'entree</param>
		/// <param name="nom_out">Nom du fichier de sortie</param>
		/// <param name="col">Colonne contenant les intensites</param>
		public int ConvertDAT(string path, string nom_in0, string nom_out0, int col,
			TextBox txtOut)
		{
			String nom_complet;
			
			try
			{
				string nom_in = path + nom_in0 + ".dat";

				if (!System.IO.File.Exists(nom_in))
				{
					MessageBox.Show("Le fichier " + nom_in + " est introuvable.", Global.APPLICATION,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					return -1;
				}

				int count = 0;

				// Comptage du nombre de lignes
				StreamReader reader;
				reader = new StreamReader(nom_in);
				int val;
				string chaine;
				count = 0;
				while ((chaine = reader.ReadLine()) != null)
				{
					chaine = chaine.Trim();
					if (chaine.Length != 0) count++;
				}
				reader.Close();
				reader.Dispose();

				if (count == 0)
				{
					MessageBox.Show("Le fichier " + nom_in + " est vide.", Global.APPLICATION,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					reader.Close();
					reader.Dispose();
					return -1;
				}

				// count is reused as the row index in the second pass, so count2 keeps the total
				// for the write loop.
				int count2 = count;

				if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "Longueur : " + count.ToString() + "\r\n";
				else txtOut.Text = txtOut.Text + "Length: " + count.ToString() + "\r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				// This lets the TextBox repaint before the second pass. It also processes any
				// other pending window messages, so user input can run handlers while this method
				// is still in progress.
				Application.DoEvents();

				spectre = new double[count, 2];

				string[] valeurs;
				char[] delimiteur = new char[] { ' ', '\t' };

				reader = new StreamReader(nom_in);
				count = 0;
				while ((chaine = reader.ReadLine()) != null)
				{
					chaine = chaine.Trim();
					if (chaine.Length != 0)
					{
						valeurs = chaine.Split(delimiteur, StringSplitOptions.RemoveEmptyEntries);
						//Decoupage de la ligne en colonnes separees par un delimiteur de type blanc.

						val = valeurs.Length;
						// col is 1-based, so col = 3 takes the third token. It must be at least 1,
						// since valeurs[col - 1] is read below.
						if (val < col)
						{
							if (Global.LANGUE == "FR")
							{
								txtOut.Text = txtOut.Text + "ERREUR : vérifier le nombre de colonnes.\r\n";
								txtOut.Text = txtOut.Text + "(nb. col : " + val.ToString() + ")\r\n";
							}
							else
							{
								txtOut.Text = txtOut.Text + "ERROR: check column number.\r\n";
							}
							txtOut.Text = txtOut.Text + "(nb. col : " + val.ToString() + ")\r\n";
							return -1;
						}

						spectre[count, 0] = Convert.ToDouble(valeurs[0]);
						spectre[count, 1] = Convert.ToDouble(valeurs[col-1]);
						count++;
					}
				}

				// Fermeture fichier
				reader.Close();
				reader.Dispose();

				nom_complet = path + nom_out0 + ".dat";
				// The input is fully read and closed before the writer opens, so nom_out0 may be
				// the same as nom_in0.
				StreamWriter sw = new StreamWriter(nom_complet);
				for (int k = 0; k < count2; k++)
				{
					// Only the first column and column col are written, with the first in the
					// ".0000" format.
					string ligne = spectre[k, 0].ToString(".0000") + " " + spectre[k, 1].ToString();
					sw.WriteLine(ligne);
				}
				sw.Flush();
				sw.Close();
				return 0;
			}
			catch (Exception e)
			{
				MessageBox.Show("Erreur : " + e.Message);
				return -1;
			}
		}

        /// <summary>
        /// Charge les paramètres du spectre provenant d'un fichier FITS
        /// </summary>
        /// <param name="nom">Fichier spectre</param>
        /// <param name="longueur">Taille du profil</param>
        /// <returns>0 si réussite</returns>
		public int ChargeSpectreFits(string nom, ref int longueur)
		{
			try
			{
				if (!System.IO.File.Exists(nom))
				{
					MessageBox.Show("Le fichier " + nom + " est introuvable.", Global.APPLICATION,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					return -1;
				}

                //init paramètres
                header_profil.bitpix = -32;
                // Every field is reset before reading, so a key absent from the file does not keep
                // the value of the previous spectrum. cunit1 and ctype1 default to Angstrom and
                // Wavelength.
                header_profil.naxis = 1;
                header_profil.naxis1 = 0;
                header_profil.naxis2 = 0;
                header_profil.crval1 = 0.0;
                header_profil.cdelt1 = 0.0;
                header_profil.crpix1 = 1.0;
                header_profil.objname = "";
                header_profil.date_obs = "";
                header_profil.exptime = 0.0;
                header_profil.bss_inst = "";
                header_profil.bss_resolution = "";
                header_profil.bss_wave_resolution = "";
                header_profil.bss_typical_resolution = "";
                header_profil.bss_site = "";
                header_profil.observer = "";
                header_profil.cunit1 = "Angstrom";
                header_profil.ctype1 = "Wavelength";
                header_profil.bunit = "";
                header_profil.btype = "";
                header_profil.o_cal = "";
                header_profil.s_cal = "";
                header_profil.q_cal = 0;
                header_profil.origin = "";
                header_profil.bss_vhel = 0.0;
                header_profil.bss_cosm = "";
                header_profil.bss_tell = "";
                header_profil.bss_norm = "";
                header_profil.version = "";
                header_profil.bss_ord = "";
                header_profil.comment1 = "";
                header_profil.comment2 = "";
                header_profil.objra = "";
                header_profil.objdec = "";
                header_profil.objbmag = 0.0;
                header_profil.objvmag = 0.0;
                header_profil.sptype = "";
                header_profil.objrv = 0.0;
                header_profil.jd_obs = 0.0;
                header_profil.jd_mid = 0.0;
                header_profil.jd_hel = 0.0;
                header_profil.exptime2 = "";
				
				int n = 0;

                // readFits_Bess sets n to the number of points and fills header_profil. A false
                // return is passed on here without a message.
                if (!readFits_Bess(nom, ref n, ref header_profil)) return -1;

				longueur = n;

				return 0;
			}
			catch (Exception e)
			{
				MessageBox.Show("Erreur : " + e.Message);
				return -1;
			}
		}

        /// <summary>
        /// Charge un profil ASCII sous forme de colonnes de deux REELS.
        /// Nombre de points inconnu au depart.
        /// </summary>
        /// <param name="nom">Fichier spectre</param>
        /// <param name="nb_colonne">Profil choisi dans le fichier</param>
        /// <param name="data">Données du fichier</param>
        /// <returns></returns>
        public bool ChargeSpectre(string nom, int nb_colonne, ref double[,] data)
        {
            try
            {
                // There is no existence check here: a missing file raises FileNotFoundException,
                // which is reported and gives false.
                StreamReader reader = new StreamReader(nom);
                String ligne;

                // Comptage du nom de lignes
                int count = 0;
                while ((ligne = reader.ReadLine()) != null)
                {
                    ligne = ligne.Trim();
                    if (ligne.Length != 0) count++;
                }
                reader.Close();
                reader.Dispose();

                // An empty or blank file gives a [2, 0] array and returns true. data is replaced
                // before the lines are checked, so a column mismatch leaves it partly filled.
                data = new double[2, count];

                string[] valeurs;
                char[] delimiteur = new char[] { ' ', '\t' };

                // Chargement des donnees dans le tableau spectre[,]
                reader = new StreamReader(nom);
                count = 0;
                while ((ligne = reader.ReadLine()) != null)
                {
                    ligne = ligne.Trim();
                    if (ligne.Length != 0)
                    {
                        valeurs = ligne.Split(delimiteur, StringSplitOptions.RemoveEmptyEntries);
                        //Decoupage de la ligne en colonnes separees par un delimiteur de type blanc.
                        if (valeurs.Length != nb_colonne)
                        {
                            MessageBox.Show("ERREUR : le nombre de colonnes est différent de " + nb_colonne.ToString());
                            reader.Close();
                            reader.Dispose();
                            return false;
                        }
                        // Values are stored as [2, n], with row 0 wavelengths and row 1
                        // intensities, the same layout SauveSpectre(nom, data) expects.
                        data[0, count] = Convert.ToDouble(valeurs[0]);
                        data[1, count] = Convert.ToDouble(valeurs[1]);
                        count++;
                    }
                }
                // Fermeture fichier
                reader.Close();
                reader.Dispose();

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
        }


        /// <summary>
        /// Charge les parametres du spectre provenant d'un fichier FITS
        /// </summary>
        /// <param name="nom">Fichier spectre</param>
        /// <param name="data">Données du fichier</param>
        /// <returns></returns>
        public bool ChargeSpectreFits(string nom, ref double[,] data)
        {
            try
            {
                // This is the same reset as in the longueur overload, except that jd_obs, jd_mid,
                // jd_hel and exptime2 keep their previous values.
                header_profil.bitpix = -32;
                header_profil.naxis = 1;
                header_profil.naxis1 = 0;
                header_profil.naxis2 = 0;
                header_profil.crval1 = 0.0;
                header_profil.cdelt1 = 0.0;
                header_profil.crpix1 = 1.0;
                header_profil.objname = "";
                header_profil.date_obs = "";
                header_profil.exptime = 0.0;
                header_profil.bss_inst = "";
                header_profil.bss_resolution = "";
                header_profil.bss_wave_resolution = "";
                header_profil.bss_typical_resolution = "";
                header_profil.bss_site = "";
                header_profil.observer = "";
                header_profil.cunit1 = "Angstrom";
                header_profil.ctype1 = "Wavelength";
                header_profil.bunit = "";
                header_profil.btype = "";
                header_profil.o_cal = "";
                header_profil.s_cal = "";
                header_profil.q_cal = 0;
                header_profil.origin = "";
                header_profil.bss_vhel = 0.0;
                header_profil.bss_cosm = "";
                header_profil.bss_tell = "";
                header_profil.bss_norm = "";
                header_profil.version = "";
                header_profil.bss_ord = "";
                header_profil.comment1 = "";
                header_profil.comment2 = "";
                header_profil.objra = "";
                header_profil.objdec = "";
                header_profil.objbmag = 0.0;
                header_profil.objvmag = 0.0;
                header_profil.sptype = "";
                header_profil.objrv = 0.0;

                int n = 0;

                if (!readFits_Bess(nom, ref n, ref header_profil)) return false;

                // The data is copied from spectre, so this relies on readFits_Bess having filled
                // at least n rows of it.
                data = new double[2, n];
                for (int i = 0; i < n; i++)
                {
                    data[0, i] = spectre[i, 0];
                    data[1, i] = spectre[i, 1];
                }
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sauvegarde simple d'un profil en format ASCII
        /// </summary>
        /// <param name="nom">Nom du fichier</param>
        /// <param name="profil">Données à sauvegarder</param>
        /// <returns>True si réussite</returns>
        public bool SauveRawSpec(string nom, double[] profil)
        {
            try
            {
                StreamWriter sw = new StreamWriter(nom);
                for (int i = 0; i < profil.Length; i++)
                {
                    // The first column is the sample index, not a wavelength.
                    string chaine = i.ToString() + " " + profil[i].ToString();
                    sw.WriteLine(chaine);
                }
                sw.Flush();
                sw.Close();
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
        }
        #endregion
    }
}
