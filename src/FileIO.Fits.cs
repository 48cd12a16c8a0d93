/*
 * Reads and writes FITS files made of 80-byte header cards followed by big-endian data. Both
 * header readers and the profile reader go through ReadCards, which decodes each card into the
 * shared key and val fields. It then calls a lambda that copies known keywords into a local copy
 * of the header, written back after the loop. readFits_Bess skips to the data block and fills
 * spectre with wavelength and intensity pairs. writeFits_Bess sets the same shared fields for
 * encodeCard, then writes END, space fill, reversed float bytes and zero fill.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace dalsavan
{
    partial class FileIO
    {
        /// <summary>
        /// Lecture de l'entete d'une image FITS : dimensions, date, temps de pose (sans les pixels)
        /// </summary>
        /// <param name="path">nom du fichier</param>
        /// <param name="p">image (imax, jmax, date, exposure, jd)</param>
        /// <returns>true si ok</returns>
        public bool readFitsHeader(string path, ref IMAGE p)
        {
            // Reuses the FITS_2D overload, which resets every field first, then keeps only size,
            // date and exposure; when that read fails, the method returns false with p untouched.
            FITS_2D header = new FITS_2D();
            if (!readFitsHeader(path, ref header)) return false;

            p.imax = header.naxis1;
            p.jmax = header.naxis2;
            // When no DATE-OBS or DATE-BEG card was found, date becomes null and the Julian day is
            // skipped, so p.jd keeps whatever value it had.
            p.date = header.date_obs.Length != 0 ? header.date_obs : null;
            p.exposure = header.exptime;
            // JourJulienFits returns 0 for a date that DateTime.TryParse cannot read.
            if (p.date != null) p.jd = JourJulienFits(p.date);
            return true;
        }

        /// <summary>
        /// Lecture de l'entete d'une image FITS dans la structure FITS_2D
        /// </summary>
        /// <param name="path">nom du fichier</param>
        /// <param name="header">structure FITS_2D</param>
        /// <returns>true si ok</returns>
        public bool readFitsHeader(string path, ref FITS_2D header)
        {
            bool ok = true;
            BinaryReader fl = null;

            // Every field gets a neutral default before reading (scale 1, offset 0, binning 1,
            // empty text), so keywords missing from the file never keep values from an earlier
            // header.
            header.bitpix = 0;
            header.naxis = 0;
            header.naxis1 = 0;
            header.naxis2 = 0;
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

            try
            {
                // A missing file raises FileNotFoundException, which is an IOException, so it ends
                // in the message below and a false result.
                fl = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read));
                // Lambdas cannot capture a ref parameter, so the cards are parsed into the local
                // copy h and copied back to header once ReadCards returns.
                FITS_2D h = header;
                int ncard = ReadCards(fl, path, nc =>
                {
                    // key and val are the shared fields that decodeCard has just set for the
                    // current card.
                    switch (key)
                    {
                        // Integer keywords use Int32.Parse, so a value such as 2.0 throws
                        // FormatException, which passes the IOException handler and reaches the
                        // caller. Real-valued keywords use DoubleFits, which gives 0 instead.
                        case "BITPIX": h.bitpix = Int32.Parse(val); break;
                        case "NAXIS": h.naxis = Int32.Parse(val); break;
                        case "NAXIS1": h.naxis1 = Int32.Parse(val); break;
                        case "NAXIS2": h.naxis2 = Int32.Parse(val); break;
                        case "BSCALE": h.bscale = DoubleFits(val); break;
                        case "BZERO": h.bzero = DoubleFits(val); break;
                        // Binning is parsed as a real and truncated, so 2.0 gives 2 and 1.9 gives
                        // 1.
                        case "BIN1": h.bin1 = (int)DoubleFits(val); break;
                        case "BIN2": h.bin2 = (int)DoubleFits(val); break;
                        // DATE-OBS and DATE-BEG fill the same field, as do EXPTIME and EXPOSURE
                        // below; when both appear, the later card wins.
                        case "DATE-OBS":
                        case "DATE-BEG": h.date_obs = val; break;
                        case "DATE-END": h.date_end = val; break;
                        case "EXPTIME":
                        case "EXPOSURE": h.exptime = DoubleFits(val); break;
                        case "OBJNAME": h.objname = val; break;
                        case "OBSERVER": h.observer = val; break;
                        case "TELESCOP": h.telescop = val; break;
                        case "SWCREATE": h.swcreate = val; break;
                        case "SITENAME": h.sitename = val; break;
                        case "SITELONG": h.sitelong = val; break;
                        case "SITELAT": h.sitelat = val; break;
                        case "SITEELEV": h.siteelev = val; break;
                        // nc is the number of COMMENT cards already seen, so the first two fill
                        // comment1 and comment2 and any later ones are dropped.
                        case "COMMENT":
                            if (nc == 0) h.comment1 = CommentFits();
                            else if (nc == 1) h.comment2 = CommentFits();
                            break;
                    }
                });
                header = h;
                // A negative count (file too short, or not starting with SIMPLE) gives false, with
                // header holding the defaults plus whatever cards were read before the failure.
                if (ncard < 0) ok = false;
            }
            catch (IOException e)
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("L'erreur suivante s'est produite : " + e.Message, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("Error: " + e.Message, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                ok = false;
            }
            finally
            {
                // Runs on success and on error, so the file is released either way.
                if (fl != null) fl.Close();
            }
            return ok;
        }

        /// <summary>
        /// Lecture des cartes d'un entete FITS jusqu'a END : pour chaque mot-cle (key, val decodes), carte est appelee
        /// avec le rang du commentaire courant
        /// </summary>
        /// <returns>nombre de cartes lues, -1 si le fichier est trop court ou n'est pas au format FITS (message)</returns>
        private int ReadCards(BinaryReader fl, string nom, Action<int> carte)
        {
            // ncard counts every card read, blank ones and END included, so the caller can work
            // out how many header bytes precede the data; ncomment counts COMMENT cards only.
            int ncard = 0;
            int ncomment = 0;
            while (true)
            {
                byte[] b = fl.ReadBytes(80);
                // Reaching end of file before an END card returns -1 without a message; only a
                // missing SIMPLE first card is reported.
                if (b.Length < 80) return -1;
                card = ByteArrayToStrings(b, 80)[0];
                // decodeCard sets the shared key and val fields that the callback reads, so each
                // card must be used before the next ReadBytes.
                decodeCard();
                // A FITS file must begin with SIMPLE, so the first card alone decides whether the
                // file is accepted.
                if (ncard == 0 && key != "SIMPLE")
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Erreur : le fichier " + nom + " n'est pas au format FITS.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                        MessageBox.Show("Error: The file " + nom + " is not a FITS type.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return -1;
                }
                ncard++;
                // A card with no keyword is counted but not passed on.
                if (key == null) continue;
                // END is counted too: SIMPLE, 30 keywords and END return 32, that is 2560 header
                // bytes.
                if (key == "END") return ncard;
                carte(ncomment);
                // Incrementing after the callback means the first COMMENT card is passed 0 and the
                // second is passed 1.
                if (key == "COMMENT") ncomment++;
            }
        }

        /// <summary>
        /// Lecture d'un profil 1D au format FITS BeSS : remplit spectre[n, 2] (lambda, intensite) et l'entete
        /// </summary>
        /// <param name="nom">nom du fichier</param>
        /// <param name="n">nombre de points lus</param>
        /// <param name="header">entete FITS (les mots-cles absents gardent leur valeur)</param>
        /// <returns>true si ok</returns>
        public bool readFits_Bess(string nom, ref int n, ref FITS header)
        {
            bool ok = true;
            BinaryReader fl = null;
            // Scale and offset stay local: they are applied to the intensities below but never
            // stored in header.
            double bscale = 1.0, bzero = 0.0;

            try
            {
                fl = new BinaryReader(new FileStream(nom, FileMode.Open, FileAccess.Read));
                // Only naxis2 is reset, so a file without NAXIS2 reports 0, while every other
                // missing keyword keeps the caller's value.
                header.naxis2 = 0;
                FITS h = header;
                // Same card loop as readFitsHeader, but with the BeSS keyword set; BSCALE and
                // BZERO go to the locals above.
                int ncard = ReadCards(fl, nom, nc =>
                {
                    switch (key)
                    {
                        case "BITPIX": h.bitpix = Int32.Parse(val); break;
                        case "NAXIS": h.naxis = Int32.Parse(val); break;
                        case "NAXIS1": h.naxis1 = Int32.Parse(val); break;
                        case "NAXIS2": h.naxis2 = Int32.Parse(val); break;
                        case "BSCALE": bscale = DoubleFits(val); break;
                        case "BZERO": bzero = DoubleFits(val); break;
                        case "CRVAL1": h.crval1 = DoubleFits(val); break;
                        case "CDELT1": h.cdelt1 = DoubleFits(val); break;
                        case "CRPIX1": h.crpix1 = DoubleFits(val); break;
                        case "CUNIT1": h.cunit1 = val; break;
                        case "CTYPE1": h.ctype1 = val; break;
                        case "BUNIT": h.bunit = val; break;
                        case "BTYPE": h.btype = val; break;
                        case "OBJNAME": h.objname = val; break;
                        case "DATE-OBS": h.date_obs = val; break;
                        case "EXPTIME": h.exptime = DoubleFits(val); break;
                        case "EXPTIME2": h.exptime2 = val; break;
                        case "OBSERVER": h.observer = val; break;
                        case "ORIGIN": h.origin = val; break;
                        case "BSS_INST": h.bss_inst = val; break;
                        case "BSS_SITE": h.bss_site = val; break;
                        case "BSS_ITRP": h.bss_typical_resolution = val; break;
                        case "BSS_ESRP": h.bss_resolution = val; break;
                        case "BSS_SRPW": h.bss_wave_resolution = val; break;
                        case "SPE_RPOW": h.resolution = DoubleFits(val); break;
                        case "O_CAL": h.o_cal = val; break;
                        case "S_CAL": h.s_cal = val; break;
                        case "Q_CAL": h.q_cal = (int)DoubleFits(val); break;
                        case "BSS_VHEL": h.bss_vhel = DoubleFits(val); break;
                        case "BSS_COSM": h.bss_cosm = val; break;
                        case "BSS_TELL": h.bss_tell = val; break;
                        case "BSS_NORM": h.bss_norm = val; break;
                        case "BSS_ORD": h.bss_ord = val; break;
                        case "VERSION": h.version = val; break;
                        case "OBJRA": h.objra = val; break;
                        case "OBJDEC": h.objdec = val; break;
                        case "OBJBMAG": h.objbmag = DoubleFits(val); break;
                        case "OBJVMAG": h.objvmag = DoubleFits(val); break;
                        case "SPTYPE": h.sptype = val; break;
                        case "OBJRV": h.objrv = DoubleFits(val); break;
                        case "JD-OBS": h.jd_obs = DoubleFits(val); break;
                        case "JD-MID": h.jd_mid = DoubleFits(val); break;
                        case "JD-HEL": h.jd_hel = DoubleFits(val); break;
                        case "GEO_LONG": h.longitude = DoubleFits(val); break;
                        case "GEO_LAT": h.latitude = DoubleFits(val); break;
                        case "GEO_ELEV": h.altitude = DoubleFits(val); break;
                        case "COMMENT":
                            if (nc == 0) h.comment1 = CommentFits();
                            else if (nc == 1) h.comment2 = CommentFits();
                            break;
                    }
                });
                header = h;
                if (ncard < 0) { fl.Close(); return false; }

                // debut des donnees : bloc de 2880 octets suivant
                fl.BaseStream.Seek(Padding(ncard * 80), SeekOrigin.Current);

                n = header.naxis1;
                // Bytes per sample come from |BITPIX| / 8: 8 gives 1, 16 gives 2, 32 and -32 give
                // 4, and -64 gives 8.
                int nb = Math.Abs(header.bitpix) / 8;
                byte[] data = fl.ReadBytes(n * nb);
                // A data block shorter than n samples returns false; n has already been set to
                // NAXIS1 by then.
                if (data.Length < n * nb) { fl.Close(); return false; }
                byte[] temp = new byte[nb];

                // spectre is replaced before any sample is checked. An unsupported BITPIX fails on
                // the first sample and leaves zeros. An NAXIS1 of 0 skips the loop and returns
                // true with an empty array.
                spectre = new double[n, 2];
                for (int i = 0; i < n; i++)
                {
                    // FITS stores samples big-endian; copying the nb bytes in reverse order gives
                    // the little-endian layout that BitConverter reads on x86 and x64 machines.
                    for (int k = 0; k < nb; k++) temp[k] = data[i * nb + nb - 1 - k];
                    double v;
                    switch (header.bitpix)
                    {
                        // 8-bit samples are a single byte, read straight from data with no
                        // reversal.
                        case 8: v = data[i]; break;
                        case 16: v = BitConverter.ToInt16(temp, 0); break;
                        case 32: v = BitConverter.ToInt32(temp, 0); break;
                        case -32: v = BitConverter.ToSingle(temp, 0); break;
                        case -64: v = BitConverter.ToDouble(temp, 0); break;
                        default: fl.Close(); return false;
                    }
                    // Wavelength follows the linear axis with 1-based pixels: with CRVAL1 6500,
                    // CRPIX1 1 and CDELT1 0.5, sample i = 0 gets 6500 and i = 4 gets 6502.
                    spectre[i, 0] = header.crval1 + (i + 1 - header.crpix1) * header.cdelt1;
                    // Stored values become physical ones as raw * BSCALE + BZERO, using 1 and 0
                    // when those keywords are absent.
                    spectre[i, 1] = v * bscale + bzero;
                }
            }
            catch (IOException e)
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("L'erreur suivante s'est produite : " + e.Message, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("Error: " + e.Message, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                ok = false;
            }
            finally
            {
                if (fl != null) fl.Close();
            }
            return ok;
        }

        /// <summary>
        /// Ecriture d'un profil 1D au format FITS BeSS (reels 32 bits)
        /// </summary>
        /// <param name="nom">nom du fichier</param>
        /// <param name="data">intensites</param>
        /// <param name="header">entete (CRVAL1, CDELT1, CRPIX1 donnent les longueurs d'onde)</param>
        /// <returns>0 si ok, -1 sinon</returns>
        public int writeFits_Bess(string nom, float[] data, FITS header)
        {
            BinaryWriter binWrite = null;
            // cpt counts the cards written, because the header fill after END depends on it.
            int cpt = 0;
            int retour = 0;

            try
            {
                // FileMode.Create replaces any existing file of the same name.
                binWrite = new BinaryWriter(File.Open(nom, FileMode.Create, FileAccess.Write));

                // SIMPLE, BITPIX, NAXIS and NAXIS1 come first, in this order, as FITS requires;
                // BITPIX -32 matches the 32-bit floats written at the end.
                cpt += CarteFits(binWrite, "SIMPLE", "T", false);
                cpt += CarteFits(binWrite, "BITPIX", "-32", false);
                cpt += CarteFits(binWrite, "NAXIS", "1", false);
                cpt += CarteFits(binWrite, "NAXIS1", data.Length.ToString(CultureInfo.InvariantCulture), false);
                // The double overload formats with "R" and the invariant culture, so values keep a
                // decimal point and are read back exactly by DoubleFits.
                cpt += CarteFits(binWrite, "CRVAL1", header.crval1);
                cpt += CarteFits(binWrite, "CDELT1", header.cdelt1);
                cpt += CarteFits(binWrite, "CRPIX1", header.crpix1);
                // The final true marks a string value for encodeCard, as opposed to the numbers
                // and logicals written with false.
                cpt += CarteFits(binWrite, "CUNIT1", header.cunit1, true);
                cpt += CarteFits(binWrite, "CTYPE1", header.ctype1, true);
                cpt += CarteFits(binWrite, "BUNIT", header.bunit, true);
                cpt += CarteFits(binWrite, "BTYPE", header.btype, true);
                cpt += CarteFits(binWrite, "OBJNAME", header.objname, true);
                cpt += CarteFits(binWrite, "DATE-OBS", header.date_obs, true);
                cpt += CarteFits(binWrite, "EXPTIME", header.exptime);
                cpt += CarteFits(binWrite, "EXPTIME2", header.exptime2, true);
                cpt += CarteFits(binWrite, "OBSERVER", header.observer, true);
                cpt += CarteFits(binWrite, "ORIGIN", header.origin, true);
                cpt += CarteFits(binWrite, "BSS_INST", header.bss_inst, true);
                cpt += CarteFits(binWrite, "BSS_SITE", header.bss_site, true);
                cpt += CarteFits(binWrite, "BSS_ITRP", header.bss_typical_resolution, true);
                cpt += CarteFits(binWrite, "BSS_ESRP", header.bss_resolution, true);
                cpt += CarteFits(binWrite, "BSS_SRPW", header.bss_wave_resolution, true);
                cpt += CarteFits(binWrite, "SPE_RPOW", header.resolution);
                cpt += CarteFits(binWrite, "O_CAL", header.o_cal, true);
                cpt += CarteFits(binWrite, "S_CAL", header.s_cal, true);
                // Q_CAL is written as an unquoted integer; readFits_Bess parses it through
                // DoubleFits and casts it back to int.
                cpt += CarteFits(binWrite, "Q_CAL", header.q_cal.ToString(CultureInfo.InvariantCulture), false);
                cpt += CarteFits(binWrite, "BSS_VHEL", header.bss_vhel);
                cpt += CarteFits(binWrite, "BSS_COSM", header.bss_cosm, true);
                cpt += CarteFits(binWrite, "BSS_TELL", header.bss_tell, true);
                cpt += CarteFits(binWrite, "BSS_NORM", header.bss_norm, true);
                cpt += CarteFits(binWrite, "BSS_ORD", header.bss_ord, true);
                cpt += CarteFits(binWrite, "VERSION", header.version, true);
                cpt += CarteFits(binWrite, "OBJRA", header.objra, true);
                cpt += CarteFits(binWrite, "OBJDEC", header.objdec, true);
                cpt += CarteFits(binWrite, "OBJBMAG", header.objbmag);
                cpt += CarteFits(binWrite, "OBJVMAG", header.objvmag);
                cpt += CarteFits(binWrite, "SPTYPE", header.sptype, true);
                cpt += CarteFits(binWrite, "OBJRV", header.objrv);
                cpt += CarteFits(binWrite, "JD-OBS", header.jd_obs);
                cpt += CarteFits(binWrite, "JD-MID", header.jd_mid);
                cpt += CarteFits(binWrite, "JD-HEL", header.jd_hel);
                cpt += CarteFits(binWrite, "GEO_LONG", header.longitude);
                cpt += CarteFits(binWrite, "GEO_LAT", header.latitude);
                cpt += CarteFits(binWrite, "GEO_ELEV", header.altitude);

                // les deux commentaires sont toujours ecrits (l'ordre donne comment1 / comment2 a la relecture)
                key = "COMMENT";
                val = null;
                isString = false;
                comment = header.comment1 ?? "";
                encodeCard(false);
                binWrite.Write(StringToByteArray(card));
                comment = header.comment2 ?? "";
                encodeCard(false);
                binWrite.Write(StringToByteArray(card));
                // Both COMMENT cards are added to cpt so the fill after END stays correct.
                cpt += 2;

                // END closes the header and is counted like any other card.
                key = "END";
                val = null;
                comment = null;
                isString = false;
                encodeCard(false);
                binWrite.Write(StringToByteArray(card));
                cpt++;

                // The header fill is ASCII spaces (32): 45 cards take 3600 bytes, so 2160 spaces
                // bring the header to 5760 bytes, two full 2880-byte blocks.
                byte[] v = new byte[Padding(cpt * 80)];
                for (int i = 0; i < v.Length; i++) v[i] = 32;
                binWrite.Write(v);

                // donnees en reels 32 bits, octets de poids fort en tete
                byte[] buf = new byte[4 * data.Length];
                for (int i = 0; i < data.Length; i++)
                {
                    // BitConverter gives little-endian bytes on x86 and x64, so each float is
                    // written b[3] first to get FITS big-endian order.
                    byte[] b = BitConverter.GetBytes(data[i]);
                    buf[4 * i] = b[3];
                    buf[4 * i + 1] = b[2];
                    buf[4 * i + 2] = b[1];
                    buf[4 * i + 3] = b[0];
                }
                binWrite.Write(buf);
                // The data block is filled with zero bytes the same way: 1000 samples take 4000
                // bytes, followed by 1760 zeros.
                binWrite.Write(new byte[Padding(4 * data.Length)]);
            }
            catch (IOException e)
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("L'erreur suivante s'est produite : " + e.Message, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("Error: " + e.Message, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Any IOException returns -1 and leaves the file as far as it was written.
                retour = -1;
            }
            finally
            {
                if (binWrite != null)
                {
                    // Flush and close run on every path, so buffered bytes reach the file before
                    // it is released.
                    binWrite.Flush();
                    binWrite.Close();
                }
            }
            return retour;
        }

        /// <summary>
        /// Chargement d'un masque de raies (CCF) : colonnes lambda debut, lambda fin, poids
        /// </summary>
        /// <param name="nom">nom du fichier</param>
        /// <param name="ll1">lambda debut des raies</param>
        /// <param name="ll2">lambda fin des raies</param>
        /// <param name="pondera">poids des raies</param>
        /// <param name="nbLine">nombre de raies</param>
        /// <returns>0 si ok, -1 sinon</returns>
        public int ChargeMask(string nom, ref double[] ll1, ref double[] ll2, ref double[] pondera, ref int nbLine)
        {
            try
            {
                // A missing file is reported and returns -1 before any array is touched.
                if (!File.Exists(nom))
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Le fichier " + nom + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("File " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return -1;
                }

                string[] lignes = File.ReadAllLines(nom);
                // Non-blank lines are counted first so that the three arrays can be allocated at
                // their exact size before parsing.
                int count = 0;
                foreach (string l in lignes)
                    if (l.Trim().Length != 0) count++;

                ll1 = new double[count];
                ll2 = new double[count];
                pondera = new double[count];

                char[] delimiteur = new char[] { ' ', '\t' };
                count = 0;
                foreach (string l in lignes)
                {
                    string ligne = l.Trim();
                    if (ligne.Length == 0) continue;
                    // Spaces and tabs both separate columns, runs of them count as one, and
                    // columns after the third are ignored: "6562.0  6564.5 1" gives 6562.0, 6564.5
                    // and 1.
                    string[] valeurs = ligne.Split(delimiteur, StringSplitOptions.RemoveEmptyEntries);
                    // A line with fewer than three columns sets nbLine to 0 and returns -1; the
                    // arrays have already been reallocated by then.
                    if (valeurs.Length < 3)
                    {
                        MessageBox.Show("Le nombre de colonnes est différent de 3\r\n" +
                            "dans la ligne : " + ligne + "\r\n" +
                            "du fichier : " + nom,
                            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        nbLine = 0;
                        return -1;
                    }
                    // Values go through DoubleFits, so a column that is not a number becomes 0
                    // rather than stopping the load.
                    ll1[count] = DoubleFits(valeurs[0]);
                    ll2[count] = DoubleFits(valeurs[1]);
                    pondera[count] = DoubleFits(valeurs[2]);
                    count++;
                }
                nbLine = count;
                return 0;
            }
            catch (Exception e)
            {
                // Any other failure, such as a read error, returns -1 with nbLine unchanged.
                MessageBox.Show("Erreur : " + e.Message);
                return -1;
            }
        }

        // ecrit une carte (valeur chaine ou non) ; renvoie 1 (nombre de cartes ecrites)
        private int CarteFits(BinaryWriter w, string k, string v, bool chaine)
        {
            // Sets the shared card fields that encodeCard reads, so cards must be written one at a
            // time. A null value is written as empty text. Returning 1 lets callers total cards
            // with +=.
            key = k;
            val = v ?? "";
            comment = null;
            isString = chaine;
            encodeCard(true);
            w.Write(StringToByteArray(card));
            return 1;
        }

        private int CarteFits(BinaryWriter w, string k, double v)
        {
            // Invariant "R" formatting keeps a decimal point under any culture: 6562.8 is written
            // as 6562.8, not 6562,8.
            return CarteFits(w, k, v.ToString("R", CultureInfo.InvariantCulture), false);
        }

        // texte d'une carte COMMENT (decodeCard ne le donne pas si la carte est vide)
        private string CommentFits()
        {
            // Keyword names fill the first 8 columns of a card, so the comment text starts at
            // index 8; a card of 8 characters or fewer gives empty text.
            return card.Length > 8 ? card.Substring(8).Trim() : "";
        }

        // nombre reel d'une carte : point decimal (norme FITS), sinon la culture courante
        private static double DoubleFits(string s)
        {
            double d;
            // The invariant culture is tried first. The current-culture fallback reads "6562,8" as
            // 6562.8 under a comma-decimal culture. Anything still unreadable gives 0.
            if (Double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            if (Double.TryParse(s, out d)) return d;
            return 0.0;
        }

        // jour julien d'une date FITS (meme calcul que readFits16)
        private static double JourJulienFits(string date)
        {
            DateTime dd;
            // DateTime.TryParse uses the current culture; a date it cannot read gives 0.
            if (!DateTime.TryParse(date, out dd)) return 0;
            int y = dd.Year;
            int m = dd.Month;
            // The time of day becomes a fraction of the day: 18 h 00 adds 0.75 to the day number.
            double d = dd.Day + (dd.Hour + dd.Minute / 60.0 + dd.Second / 3600.0 + dd.Millisecond / 1000.0 / 3600.0) / 24.0;
            // January and February are counted as months 13 and 14 of the previous year, so any
            // leap day falls at the end of the counted year.
            if (m == 1 || m == 2)
            {
                y = y - 1; m = m + 12;
            }
            // B is the Gregorian calendar correction from whole centuries: for year 1999, A = 19
            // and B = 2 - 19 + 4 = -13.
            int A = y / 100;
            int B = 2 - A + A / 4;
            return Math.Floor(365.25 * (y + 4716)) + Math.Floor(30.6001 * (m + 1)) + B - 1524.5 + d;
        }
    }
}
