/*
 * Reads and writes two-dimensional FITS images, reads a fixed-layout binary 16-bit image, and
 * reads one- or two-column text spectra. FITS header cards pass through shared class state.
 * encodeCard builds the field card from the fields key, val, comment and isString, and decodeCard
 * splits card back into those same fields. So each writer sets all four fields before every
 * encodeCard call, and the reader calls decodeCard right after loading card. Readers fill an
 * IMAGE's pixel array and dimensions, and for FITS also a FITS_2D header; writers emit header
 * cards, pad to a 2880-byte boundary with Padding, then write big-endian pixels and pad again. I/O
 * errors are shown in a message box and turned into a false return.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;

namespace dalsavan
{
    // -----------------------------------------------------------------------------
    // Gestion des les fichiers FITS
    // -----------------------------------------------------------------------------
    internal partial class FileIO
    {
        // -----------------------------------------------------------------------------
        // Ouverture d’un fichier au format FITS
        // -----------------------------------------------------------------------------

        /// <summary>
        /// Lecture d'une image au format FITS en lui-même. L'image est en 32 bits.
        /// BZERO et BSCALE sont appliqués à la lecture des images.
        /// 
        /// Un fichier FITS est une succession de paires (80 bytes record, serie de données), 
        /// avec chaque paire un multiple de 2880 bytes. 
        /// </summary>
        /// <param name="path">chemin du fichier</param>
        /// <param name="p">structure image</param>
        /// <param name="header">structure FITS_2D</param>
        /// <returns>True : pas d'erreur</returns>
        public bool readFits64r(String path, ref IMAGE p, ref FITS_2D header)
        {
            // Holds the strings cut from each 80-byte record; only element 0 is used because each
            // read is exactly one card long.
            String[] s;
            // These defaults leave a raw pixel value unchanged (v * 1 + 0) when the header has no
            // BSCALE or BZERO card.
            double bscale = 1;  // mettre BZERO=0 et BSCALE=1 si pas trouvées dans le fichier
            double bzero = 0;
            double temps;
            int o;
            // Cleared so that the Julian day step after the pixels only runs when this file
            // supplied DATE-OBS; otherwise a date left in p by an earlier image would be
            // converted.
            p.date = null;
            bool no_error = true;
            // Declared outside the try so the finally block can close it on every exit path. The
            // early returns below also close it first, so Close can run twice, which BinaryReader
            // accepts.
            BinaryReader binReader = null;

            // --------- Lecture du fichier dans le répertoire
            try
            {
                // --- Ouverture du fichier FITS en mode lecture

                binReader = new BinaryReader(File.Open(path, FileMode.Open, FileAccess.Read));

                // -------------- Lecture du header FITS

                // Etape 1 : vérification en-tête du fichier. Il est découpé en une série de record de 80 bytes chacun.
                // Chaque record renseignent des données sur le fichier.

                int cpt = 0;

                binReader.BaseStream.Seek(0, SeekOrigin.Begin); // première ligne de l’entête

                // One 80-byte card per pass until END. cpt counts every card read, END included,
                // because the data offset computed after the loop depends on that total.
                while (true)
                {
                    // ByteArrayToStrings trims the card. An END card padded with blanks therefore
                    // becomes just "END", which decodeCard returns whole as the key because it is
                    // shorter than 9 characters.
                    s = ByteArrayToStrings(binReader.ReadBytes(80), 80); // 80 bytes par item
                    card = s[0];
                    // decodeCard reads the shared card field and sets key, val, comment and
                    // isString. Fields it does not assign on a given path keep their values from
                    // earlier cards, so the tests below only act on key, and a matching key always
                    // comes with its own val.
                    decodeCard();
                    // Only the very first card (cpt == 0) is checked for SIMPLE, so a file that
                    // does not start with it is rejected before anything is stored in p or header.
                    if (key.CompareTo("SIMPLE") != 0 && cpt == 0)
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Erreur : le fichier " + path + " n'est pas au format FITS.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else
                            MessageBox.Show("Error: The file " + path + " is not a FITS type.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        binReader.Close();
                        return (false);
                    }
                    // Only BITPIX -64, 8-byte IEEE doubles, is accepted, because the pixel loop
                    // below reads exactly 8 bytes per pixel. Any other value ends the read with
                    // false.
                    if (key.CompareTo("BITPIX") == 0)
                    {
                        if (int.Parse(val) != -64)
                        {
                            MessageBox.Show("Erreur : le type de données est incorrect");
                            binReader.Close();
                            return (false);
                        }
                        header.bitpix = int.Parse(val);
                    }
                    // The image must have exactly two axes; header.naxis is only stored after this
                    // check passes.
                    if (key.CompareTo("NAXIS") == 0)
                    {
                        if (int.Parse(val) != 2)
                        {
                            MessageBox.Show("Erreur : le nombre d'axes est différent de 2");
                            binReader.Close();
                            return (false);
                        }
                        header.naxis = int.Parse(val);
                    }
                    if (key.CompareTo("NAXIS1") == 0)
                    {
                        // NAXIS1 is the width imax and NAXIS2 the height jmax. Their product sizes
                        // the pixel array, so if either card is missing, the value already in p is
                        // used.
                        p.imax = int.Parse(val);
                        header.naxis1 = p.imax;
                    }

                    if (key.CompareTo("NAXIS2") == 0)
                    {
                        p.jmax = int.Parse(val);
                        header.naxis2 = p.jmax;
                    }
                    // Parsed with the invariant culture so that a '.' decimal separator is read
                    // correctly whatever the user's locale is.
                    if (key.CompareTo("BSCALE") == 0)
                    {
                        bscale = double.Parse(val, CultureInfo.InvariantCulture);
                        header.bscale = bscale;
                    }
                    if (key.CompareTo("BZERO") == 0)
                    {
                        bzero = double.Parse(val, CultureInfo.InvariantCulture);
                        header.bzero = bzero;
                    }
                    if (key.CompareTo("BIN1") == 0)
                    {
                        header.bin1 = int.Parse(val);
                    }
                    if (key.CompareTo("BIN2") == 0)
                    {
                        header.bin2 = int.Parse(val);
                    }
                    // The raw DATE-OBS text is kept in p.date so it can be turned into a Julian
                    // day once the pixels are read.
                    if (key.CompareTo("DATE-OBS") == 0)
                    {
                        p.date = val;
                        header.date_obs = val;
                    }
                    if (key.CompareTo("DATE-END") == 0)
                    {
                        header.date_end = val;
                    }
                    // EXPTIME and EXPOSURE fill the same fields, so whichever card comes later in
                    // the header wins.
                    if (key.CompareTo("EXPTIME") == 0)
                    {
                        p.exposure = DoubleFits(val);
                        header.exptime = p.exposure;
                    }
                    if (key.CompareTo("EXPOSURE") == 0)
                    {
                        p.exposure = DoubleFits(val);
                        header.exptime = p.exposure;
                    }
                    if (key.CompareTo("OBSERVER") == 0)
                    {
                        header.observer = val;
                    }
                    if (key.CompareTo("TELESCOP") == 0)
                    {
                        header.telescop = val;
                    }
                    if (key.CompareTo("SWCREATE") == 0)
                    {
                        header.swcreate = val;
                    }
                    if (key.CompareTo("SITENAME") == 0)
                    {
                        header.sitename = val;
                    }
                    if (key.CompareTo("SITELONG") == 0)
                    {
                        header.sitelong = val;
                    }
                    if (key.CompareTo("SITELAT") == 0)
                    {
                        header.sitelat = val;
                    }
                    if (key.CompareTo("SITEELEV") == 0)
                    {
                        header.siteelev = val;
                    }
                    // END is counted before breaking, so the header length used below includes the
                    // END card.
                    if (key.CompareTo("END") == 0)
                    {
                        cpt++;
                        break;
                    }
                    cpt++;
                }

                // Déplacement de la position du curseur dans le fichier (premier record pour une longueur de 80 bytes (lu plus haut)) et ignore la série de données
                // le lecteur doit se trouver au début du premier multiple de 2880 bytes

                o = (cpt * 80) % 2880;
                // Rounds the header up to the next 2880-byte boundary. For example, 12 cards are
                // 960 bytes, so o = 960 and the seek skips 1920 bytes; 36 cards fill exactly 2880
                // bytes, so o = 0 and no seek happens.
                if (o > 0) o = 2880 - o;
                // The seek is relative to the current position, which is just after the END card.
                binReader.BaseStream.Seek(o, SeekOrigin.Current);

                // Lit l'image octet par octet – passe en revue les image p.imax / p.jmax dans l’ensemble des données

                p.pic = new int[p.imax * p.jmax];
                // Pixels are stored in file order, one row after another, so pixel (column i, row
                // j) sits at index j * imax + i.
                int size = p.imax * p.jmax;

                for (int i = 0; i < size; i++)
                {
                    // BinaryReader.ReadDouble treats the 8 bytes as little-endian, while FITS data
                    // is big-endian. The swap below reverses all 8 bytes, so that BitConverter on
                    // a little-endian machine yields the stored value.
                    double v = binReader.ReadDouble();
                    byte[] b0, b1;
                    // Two copies are taken so that b0 stays intact while b1 is mirrored; reversing
                    // a single array in place would overwrite bytes that are still to be read.
                    b0 = BitConverter.GetBytes(v);
                    b1 = BitConverter.GetBytes(v);
                    b1[7] = b0[0];
                    b1[6] = b0[1];
                    b1[5] = b0[2];
                    b1[4] = b0[3];
                    b1[3] = b0[4];
                    b1[2] = b0[5];
                    b1[1] = b0[6];
                    b1[0] = b0[7];
                    temps = BitConverter.ToDouble(b1, 0);
                    // The physical value is raw * BSCALE + BZERO, and the cast to int truncates
                    // toward zero. For example, raw 2.7 with BSCALE 2 and BZERO 10 gives 15.4,
                    // which is stored as 15.
                    p.pic[i] = (int)(temps * bscale + bzero);
                }

                // Lecture de la date de l'observation en julian day

                if (p.date != null)
                {
                    DateTime date;
                    // TryParse uses the current culture. A date it cannot read sets p.jd to 0,
                    // while a file without DATE-OBS leaves p.jd untouched.
                    if (DateTime.TryParse(p.date, out date))
                    {
                        date = DateTime.Parse(p.date);
                        int yi, c;
                        int yr = date.Year;
                        int mi = date.Month;
                        // Day of month plus the fraction of the day. For example, the 15th at
                        // 18:00:00 gives 15 + 18/24 = 15.75.
                        double d = (date.Day + (date.Hour + date.Minute / 60.0 + date.Second / 3600.0 + date.Millisecond / 1000.0 / 3600.0) / 24.0);
                        // January and February are counted as months 13 and 14 of the previous
                        // year, so a leap day falls at the end of the computed year, as the
                        // Gregorian-to-Julian-day formula requires.
                        if (date.Month == 1 || date.Month == 2)
                        {
                            yr = yr - 1;
                            mi = mi + 12;
                        }

                        yi = yr / 100;
                        // c is the Gregorian calendar correction, using integer divisions. For
                        // example, yr 1999 gives yi = 19 and c = 2 - 19 + 4 = -13.
                        c = 2 - yi + yi / 4;
                        // Worked case for 2000-01-01 12:00:00: yr = 1999, mi = 13, d = 1.5, c =
                        // -13. floor(365.25 * 6715) = 2452653 and floor(30.6001 * 14) = 428, so
                        // the sum is 2452653 + 428 - 13 + 1.5 - 1524.5 = 2451545.0.
                        p.jd = Math.Floor(365.25 * (yr + 4716)) + Math.Floor(30.6001 * (mi + 1)) + c + d - 1524.5;
                    }
                    else
                        p.jd = 0;
                }
            }

            catch (IOException e) // Catch la méthode IO de la plus spécifique : IOException
            {
                // Only IOException is caught here. The message language follows Global.LANGUE, and
                // the method then returns false.
                if (Global.LANGUE == "FR")
                    MessageBox.Show("L'erreur suivante s'est produite : " + e.Message, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("Error: " + e.Message, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                no_error = false;
            }
            finally
            {
                // Runs on every exit from the try, including the returns inside it, so the file
                // handle is released.
                if (binReader != null)
                    binReader.Close();
            }
            return (no_error);
        }


        // -----------------------------------------------------------------------------
        // Sauvegarde des images
        // -----------------------------------------------------------------------------

        /// <summary>
        /// Fonction d'enregistrement d'une image au format FITS en 32 bits
        /// </summary>
        /// <param name="path"> nom du fichier </param>
        /// <param name="p">image</param>
        /// <param name="header">structure FITS_2D</param>
        /// <returns></returns>
        public bool writeFits32(String path, IMAGE p, FITS_2D header)
        {
            // Receives every pixel's four bytes, filled in parallel, so the whole data block can
            // go out in one write.
            byte[] buf;
            BinaryWriter binWrite = null;
            // Counts the header cards written; cpt * 80 is the header length that Padding rounds
            // up to 2880.
            int cpt = 0;
            bool no_error = true;


            try
            {
                // FileMode.Create replaces any existing file of that name.
                binWrite = new BinaryWriter(File.Open(path, FileMode.Create, FileAccess.Write));
                // Every card follows the same pattern: set key, val, comment and isString, then
                // call encodeCard and write its 80 bytes. All four fields are set each time
                // because encodeCard reads whatever the previous card left in them.
                key = "SIMPLE";
                val = "T";
                comment = null;
                isString = false;
                encodeCard(true);
                // StringToByteArray maps each character to one byte, so the 80-character card
                // becomes exactly 80 bytes.
                byte[] v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                // BITPIX 32 declares 4-byte signed big-endian integers, which matches the byte
                // order produced in the pixel loop below.
                key = "BITPIX";
                val = "32";
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                key = "NAXIS";
                val = "2";
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                key = "NAXIS1";
                val = p.imax.ToString();
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                key = "NAXIS2";
                val = p.jmax.ToString();
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                // BZERO 0 and BSCALE 1 declare that the pixel integers are written as they are,
                // with no scaling.
                key = "BZERO";
                val = "0";
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                key = "BSCALE";
                val = "1";
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                // BIN1 and BIN2 are always written, even when they are zero.
                key = "BIN1";
                val = header.bin1.ToString();
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                key = "BIN2";
                val = header.bin2.ToString();
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                // Optional text cards are only written when the string is non-empty; reading
                // .Length requires each of these header strings to be non-null.
                if (header.date_obs.Length != 0)
                {
                    key = "DATE-OBS";
                    val = header.date_obs;
                    comment = "Date of observation start";
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.date_end.Length != 0)
                {
                    key = "DATE-END";
                    val = header.date_end;
                    comment = "Date of observation end";
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                // EXPTIME is always written, with isString false, so its value is right-aligned as
                // a number.
                key = "EXPTIME";
                val = header.exptime.ToString();
                comment = "[s] Total time of exposure";
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                // readFits64r does not look for OBJNAME, so this value is not restored into the
                // header when the file is read back.
                if (header.objname.Length != 0)
                {
                    key = "OBJNAME";
                    val = header.objname;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.observer.Length != 0)
                {
                    key = "OBSERVER";
                    val = header.observer;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.telescop.Length != 0)
                {
                    key = "TELESCOP";
                    val = header.telescop;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.swcreate.Length != 0)
                {
                    key = "SWCREATE";
                    val = header.swcreate;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.sitename.Length != 0)
                {
                    key = "SITENAME";
                    val = header.sitename;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.sitelong.Length != 0)
                {
                    key = "SITELONG";
                    val = header.sitelong;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.sitelat.Length != 0)
                {
                    key = "SITELAT";
                    val = header.sitelat;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.siteelev.Length != 0)
                {
                    key = "SITEELEV";
                    val = header.siteelev;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                // A COMMENT card is encoded with nullable false and val null, so no "= " is
                // written and the text follows the 8-column key directly. Text that would go past
                // column 80 is cut off.
                if (header.comment1.Length != 0)
                {
                    key = "COMMENT";
                    val = null;
                    comment = header.comment1;
                    isString = true;
                    encodeCard(false);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.comment2.Length != 0)
                {
                    key = "COMMENT";
                    val = null;
                    comment = header.comment2;
                    isString = true;
                    encodeCard(false);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                // END takes only its key, and encodeCard pads the rest of the 80 columns with
                // blanks.
                key = "END";
                val = null;
                comment = null;
                isString = false;
                encodeCard(false);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                // Ajout éventuel des blancs pour arriver à un multiple de 2880

                v = new byte[Padding((cpt * 80))];
                // Byte 32 is the ASCII space. For example, 14 cards make 1120 bytes, so 1760
                // spaces complete the 2880-byte block.
                for (int i = 0; i < v.Length; i++)
                {
                    v[i] = 32;
                }
                binWrite.Write(v);

                // Recopie les données de l'image en mode 32 bits

                int size = p.imax * p.jmax;
                buf = new byte[4 * size];
                // Each iteration k writes only bytes 4k to 4k+3 of buf, so the iterations touch
                // separate ranges and need no locking.
                Parallel.For(0, size, k =>
                {
                    int j = 4 * k;
                    byte[] b = BitConverter.GetBytes(p.pic[k]);
                    // BitConverter gives the bytes in machine order, little-endian on usual hosts.
                    // Writing b[3] first produces big-endian order, for example 0x01020304 becomes
                    // 01 02 03 04.
                    buf[j] = b[3];
                    buf[j + 3] = b[0];
                    buf[j + 1] = b[2];
                    buf[j + 2] = b[1];
                });
                binWrite.Write(buf, 0, 4 * size);

                // Ajout des blancs

                v = new byte[Padding((4 * p.imax * p.jmax))];
                // The data is padded the same way. For example, 100 x 100 pixels are 40000 bytes;
                // 40000 % 2880 = 2560, so 320 bytes are added.
                for (int i = 0; i < v.Length; i++)
                {
                    v[i] = 32;
                }
                binWrite.Write(v);
            }
            catch (IOException e) // Catch la méthode IO de la plus spécifique : IOException
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("L'erreur suivante s'est produite : " + e.Message, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("Error: " + e.Message, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                no_error = false;
            }
            finally
            {
                // Flushes buffered bytes before closing; the null check covers a failure inside
                // File.Open.
                if (binWrite != null)
                    binWrite.Flush();
                if (binWrite != null)
                    binWrite.Close();
            }
            // True unless an IOException was caught while writing.
            return (no_error);
        }


        /// <summary>
        /// fonction d'écriture d'une image au format FITS en 16 bits
        /// c'est à dire en integer signé
        /// </summary>
        /// <param name="path">nom du fichier</param>
        /// <param name="p">image</param>
        /// <param name="header">structure FITS_2D</param>
        /// <param name="flag">si true un changement d'echelle est opéré</param>
        /// <returns>si True -> ok</returns>
        public bool writeFits16(String path, IMAGE p, FITS_2D header, bool flag)
        {
            BinaryWriter binWrite = null;
            int cpt = 0;
            bool no_error = true;

            try
            {

                // ------ test of scaling

                double multi = 1;
                // With flag set, every pixel is multiplied by multi so that the largest one fits
                // in 32767. The search starts at -32000, so any larger pixel replaces it.
                if (flag == true)
                {
                    int maxi = -32000;
                    for (int t = 0; t < p.pic.Length; t++)
                    {
                        if (p.pic[t] > maxi)
                            maxi = p.pic[t];
                    }
                    // Values are only scaled down, never up. For example, a maximum of 65534 gives
                    // multi = 0.5, while a maximum of 30000 keeps multi = 1. Negative values are
                    // not considered here and are only clamped later.
                    if (maxi > 32767)
                        multi = 32767 / (double)maxi;
                    else
                        multi = 1;
                }

                // BZERO and BSCALE will be put to 0 and 1 resp.
                binWrite = new BinaryWriter(File.Open(path, FileMode.Create, FileAccess.Write));
                key = "SIMPLE";
                val = "T";
                comment = null;
                isString = false;
                encodeCard(true);
                byte[] v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                // BITPIX 16 declares 2-byte signed big-endian integers, which matches the Int16
                // loop below.
                key = "BITPIX";
                val = "16";
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                key = "NAXIS";
                val = "2";
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                key = "NAXIS1";
                val = p.imax.ToString();
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                key = "NAXIS2";
                val = p.jmax.ToString();
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                // BZERO 0 and BSCALE 1 are written even when multi is below 1, so the scaling
                // factor does not appear in the header.
                key = "BZERO";
                val = "0";
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                key = "BSCALE";
                val = "1";
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                key = "BIN1";
                val = header.bin1.ToString();
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                key = "BIN2";
                val = header.bin2.ToString();
                comment = null;
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                if (header.date_obs.Length != 0)
                {
                    key = "DATE-OBS";
                    val = header.date_obs;
                    comment = "Date of observation start";
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.date_end.Length != 0)
                {
                    key = "DATE-END";
                    val = header.date_end;
                    comment = "Date of observation end";
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                key = "EXPTIME";
                val = header.exptime.ToString();
                comment = "[s] Total time of exposure";
                isString = false;
                encodeCard(true);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;

                if (header.objname.Length != 0)
                {
                    key = "OBJNAME";
                    val = header.objname;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.observer.Length != 0)
                {
                    key = "OBSERVER";
                    val = header.observer;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.telescop.Length != 0)
                {
                    key = "TELESCOP";
                    val = header.telescop;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.swcreate.Length != 0)
                {
                    key = "SWCREATE";
                    val = header.swcreate;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.sitename.Length != 0)
                {
                    key = "SITENAME";
                    val = header.sitename;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.sitelong.Length != 0)
                {
                    key = "SITELONG";
                    val = header.sitelong;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.sitelat.Length != 0)
                {
                    key = "SITELAT";
                    val = header.sitelat;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.siteelev.Length != 0)
                {
                    key = "SITEELEV";
                    val = header.siteelev;
                    comment = null;
                    isString = true;
                    encodeCard(true);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.comment1.Length != 0)
                {
                    key = "COMMENT";
                    val = null;
                    comment = header.comment1;
                    isString = true;
                    encodeCard(false);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                if (header.comment2.Length != 0)
                {
                    key = "COMMENT";
                    val = null;
                    comment = header.comment2;
                    isString = true;
                    encodeCard(false);
                    v = StringToByteArray(card.ToString());
                    binWrite.Write(v);
                    cpt++;
                }

                key = "END";
                val = null;
                comment = null;
                isString = false;
                encodeCard(false);
                v = StringToByteArray(card.ToString());
                binWrite.Write(v);
                cpt++;
                // The header is padded with spaces to a multiple of 2880 bytes before the data
                // starts.
                v = new byte[Padding((cpt * 80))];
                for (int i = 0; i < v.Length; i++)
                {
                    v[i] = 32;
                }
                binWrite.Write(v);

                // --- enregistre les data sur 16 bits

                int size = 0;

                // Rows in the outer loop and columns in the inner loop keep size equal to j * imax
                // + i, the same row-major index that the readers use.
                for (int j = 0; j < p.jmax; j++)
                {
                    for (int i = 0; i < p.imax; i++)
                    {
                        double temps = p.pic[size] * multi;
                        Int16 s;
                        // Clamps to the Int16 range before the cast; the cast then truncates
                        // toward zero. For example, 40000 becomes 32767 and -3.7 becomes -3.
                        if (temps > 32767) s = 32767;
                        else
                          if (temps < -32768) s = -32768;
                        else s = (Int16)temps;
                        // Swapping the two bytes turns BitConverter's little-endian output into
                        // FITS big-endian order, so 0x0102 is written as 01 02.
                        byte[] yt = BitConverter.GetBytes(s);
                        byte yy = yt[0];
                        yt[0] = yt[1];
                        yt[1] = yy;
                        binWrite.Write(yt);
                        size++;
                    }
                }

                // Pads the 2-byte data. For example, 100 x 100 pixels are 20000 bytes; 20000 %
                // 2880 = 2720, so 160 bytes are added.
                v = new byte[Padding((2 * p.imax * p.jmax))];
                for (int i = 0; i < v.Length; i++)
                {
                    v[i] = 32;
                }
                binWrite.Write(v);
            }
            catch (IOException e) // Catch la méthode la plus spécifique : IOException
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("L'erreur suivante s'est produite : " + e.Message, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("Error: " + e.Message, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                no_error = false;
            }
            finally
            {
                if (binWrite != null)
                    binWrite.Flush();
                if (binWrite != null)
                    binWrite.Close();
            }
            return (no_error);
        }

        // -----------------------------------------------------------------------------
        // Ouverture d’un fichier image binaire 16 bits
        //  en passant par la lecture des octets
        // -----------------------------------------------------------------------------

        // Chargement d'une image binaire en 16 bits

        public unsafe bool LoadPic(string nom, ref IMAGE p)
        {
            // Both handles are declared outside the try so the finally block can close them,
            // including on the early return when the file is missing.
            FileStream fStream = null;
            BinaryReader reader = null;

            // --------- Lecture du fichier dans le répertoire
            try
            {
                // A missing file returns false before anything is opened; the finally block still
                // runs and finds both handles null.
                if (!File.Exists(nom))
                {
                    MessageBox.Show("Erreur : image " + nom + " non trouvée.");
                    return (false);
                }

                // --- Ouverture du fichier

                fStream = new System.IO.FileStream(nom, System.IO.FileMode.Open);
                // ASCII encoding makes each ReadChar and ReadChars consume one byte per character,
                // which keeps the fixed header offsets exact.
                reader = new BinaryReader(fStream, System.Text.Encoding.ASCII);
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                // The header fields are read in this exact order only to move the stream forward.
                // Every value is discarded except the two dimensions, so any change to this
                // sequence shifts the start of the pixel data.
                reader.ReadChar();
                reader.ReadChar();
                reader.ReadInt16();                       // Empty space
                reader.ReadChars(32);                     // Free format comment
                reader.ReadInt16();
                reader.ReadDouble();                      // Total time of exposure
                reader.ReadDouble();                      // Zero Dose Time [hours]
                reader.ReadInt16();                       // Year of observation
                reader.ReadInt16();                       // Month of observation
                reader.ReadChars(10);                     // Title of observation
                // Width and height are read as little-endian shorts, because BinaryReader always
                // reads little-endian.
                short n = reader.ReadInt16();             // Number of dots along X-axis
                short n1 = reader.ReadInt16();            // Number of dots along y-axis
                reader.ReadInt16();                       // complex image indicator (>0 => yes)
                reader.ReadInt16();                       // first exposure column position
                reader.ReadInt16();                       // last exposure column position
                reader.ReadInt16();                       // number of row position where data begin
                reader.ReadInt16();                       // Number of line where data end
                reader.ReadInt16();                       // Number of scans
                reader.ReadInt16();                       // nirvana scan indicator (>0 => yes)
                reader.ReadInt16();                       // number of averages or collections for this image
                reader.ReadInt16();
                reader.ReadInt16();
                reader.ReadInt16();
                reader.ReadChars(10);                     // observer name
                reader.ReadChars(14);                     // history
                reader.ReadInt16();                       // identification code for Look-up tables
                reader.ReadInt16();                       // First code in LUT
                reader.ReadInt16();                       // Last code in LUT
                reader.ReadInt16();                       // number of spectroscopy sectors
                reader.ReadInt32();                       // number of wavelenghts
                reader.ReadInt16();                       // upper level
                reader.ReadInt16();                       // lower level
                reader.ReadInt16();                       // second upper level
                reader.ReadDouble();                      // rest wavelength in world coordinates
                reader.ReadDouble();                      // blue limit of wavelength in world coordinates
                reader.ReadDouble();                      // red limit of wavelength in world coordinates
                reader.ReadDouble();                      // wavelength scale
                reader.ReadDouble();                      // wavelength absorption threshold
                reader.ReadSingle();                      // conversion factor for Solar line
                reader.ReadSingle();                      // additive factor  for Solar line
                reader.ReadSingle();                      // Mean western limb correction
                reader.ReadDouble();                      // spatial identification number of the instrument (/ORIGIN)
                reader.ReadDouble();                      // position of north increasing Y axis
                reader.ReadDouble();                      // position of east increasing X axis
                reader.ReadDouble();                      // number of sectors move during the observation
                reader.ReadDouble();                      // index of spacial coordinates system
                reader.ReadDouble();                      // first value of X coordinate along the slit
                reader.ReadDouble();                      // last value of X coordinate along the slit
                reader.ReadDouble();                      // first value of Y coordinate along the slit
                reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt16();
                reader.ReadInt16();
                reader.ReadInt16();
                reader.ReadInt16();
                reader.ReadInt16();
                reader.ReadSingle();                      // Chanel Resolution
                reader.ReadSingle();                      // Spattial resolution
                // After these 12 characters the stream is at the first pixel byte.
                reader.ReadChars(12);                     // comment position for time measurement unit (msec or 10-2s)

                int imax = n;
                int jmax = n1;
                p.pic = new int[imax * jmax];
                p.imax = imax;
                p.jmax = jmax;
                short[] chaine = new short[imax * jmax];
                byte[] chaine16 = new byte[2 * imax * jmax];
                // ReadBytes returns fewer bytes if the file ends early, and the returned array
                // replaces the one allocated just above.
                chaine16 = reader.ReadBytes(2 * imax * jmax);
                // Marshal.SizeOf of a byte is 1, so size equals the number of bytes actually read.
                int size = System.Runtime.InteropServices.Marshal.SizeOf(chaine16[0]) * chaine16.Length;
                // fixed pins chaine so the garbage collector cannot move it while Marshal.Copy
                // writes through the pointer. The bytes are copied raw, so each short takes the
                // machine's byte order, and any shorts past the bytes read stay 0.
                fixed (short* chaineP = chaine)
                {
                    System.Runtime.InteropServices.Marshal.Copy(chaine16, 0, (IntPtr)chaineP, size);

                }
                // Widens each short into p.pic using the same row-major index.
                int offset = 0;
                for (int j = 0; j < jmax; j++)
                {
                    for (int i = 0; i < imax; i++)
                    {
                        p.pic[offset] = chaine[offset];
                        offset++;
                    }


                    // ---- fin enrgistre les données 16 bits du fichier image dans p.pic

                } // fin for (j...
                // Returning from inside the try still runs the finally block, which closes the
                // stream.
                return (true);
            } // fin try
            catch (Exception err)
            {
                // Any exception is caught here, including an EndOfStreamException from a file
                // shorter than the fixed header; it is shown to the user and the method returns
                // false.
                MessageBox.Show("Erreur : " + err.Message);
                return (false);
            }
            finally
            {

                // The FileStream and reader.BaseStream are the same stream, so the second close
                // has no further effect.
                if (fStream != null)
                    fStream.Close();
                if (reader != null)
                    reader.BaseStream.Close();

            }
        }

        // -----------------------------------------------------------------------------
        // Gestion des records dans le fichier du format FITS et recomposition des images
        // Conversion des données dans les fomats pour traitement, etc....
        // -----------------------------------------------------------------------------

        // --- fonction de décodage des renseignements contenus dans les cards ou records.
        /// <summary>
        /// Décode une carte FITS
        /// </summary>
        public void decodeCard()
        {
            // Only the first 80 characters form a card; anything longer is cut.
            if (card.Length > 80)
                card = card.Substring(0, 80);
            // Cards under 9 characters, such as a trimmed "END", become the key as a whole, and
            // val and comment keep their previous values.
            if (card.Length < 9)
            {
                key = card;
                return;
            }
            // The keyword occupies columns 1 to 8, and trailing blanks are trimmed off.
            key = card.Substring(0, 8).Trim();
            // A blank keyword marks commentary text, so everything from column 9 goes to comment.
            if (key.Length == 0)
            {
                key = "";
                comment = card.Substring(8);
                return;
            }
            // A card of exactly 9 characters has a key and an empty value.
            if (card.Length < 10)
            {
                val = "";
                return;
            }
            // COMMENT and HISTORY cards, and any card without "= " in columns 9 and 10, hold text
            // only: the rest of the card goes to comment and val keeps its previous value.
            if (key.Equals("COMMENT") ||
                key.Equals("HISTORY") ||
                (!card.Substring(8, 2).Equals("= ")))
            {
                comment = card.Substring(8).Trim();
                return;
            }
            // The value field starts at column 11.
            String value = card.Substring(10).Trim();
            if (value.Length == 0)
            {
                val = "";
                return;
            }
            int slash = -1;
            // A value starting with a quote is a string. The loop looks for its closing quote,
            // stepping over doubled quotes.
            if (value[0] == '\'')
            {
                // Trace for 'AB''C' / x: the quote at index 3 is followed by another quote, so i
                // becomes 5. The quote at index 6 is followed by a space, so the loop stops with
                // slash = 6 and val = AB''C, doubled quote kept.
                for (int i = 1; i < value.Length; )
                {
                    slash = StringIndexOf(value, '\'', i);
                    // A quote at the last position closes the string and leaves nothing for a
                    // comment.
                    if (slash == value.Length - 1)
                        break;
                    // With no closing quote the card cannot be split: key becomes null and the
                    // whole card is kept as comment.
                    if (slash == -1)
                    {
                        key = null;
                        comment = card;
                        return;
                    }
                    if (value[slash + 1] != '\'')
                        break;
                    i = slash + 2;
                }
                // Trim removes the blanks that encodeCard pads inside the quotes, so 'T       ' is
                // read back as T.
                val = value.Substring(1, slash - 1).Trim();
                if (slash + 1 >= value.Length)
                    comment = null;
                else
                {
                    comment = value.Substring(slash + 1).Trim();
                    // Drops the '/' that separates value and comment, and the result is trimmed. A
                    // lone "/" leaves an empty comment, which the next check turns into null.
                    if (comment[0] == '/')
                    {
                        if (comment.Length > 1)
                            comment = comment.Substring(1);
                        else
                            comment = "";
                    }
                    if (comment.Length == 0)
                        comment = null;
                }
                // isString is only set here. The numeric paths never reset it, so it can still
                // hold true from an earlier string card.
                isString = true;
                return;
            }
            // A numeric value runs up to the first '/'. For example, "512 / width" gives val 512
            // and comment width.
            int valueEnd = value.IndexOf('/');
            if (valueEnd != -1)
            {
                comment = value.Substring(valueEnd + 1).Trim();
                val = value.Substring(0, valueEnd).Trim();
                return;
            }
            // Without a '/' the whole field is the value, and comment keeps its previous content.
            val = value;
        }

        // --- fonction d'encodage des cards pour le format FITS

        /// <summary>
        /// fonction d'encodage des cards pour le format FITS
        /// </summary>
        /// <param name="nullable">si true le signe = est écrit même sans valeur</param>  
        public void encodeCard(bool nullable)
        {
            // Eighty spaces that Substring cuts padding from; no padding request in this method is
            // longer than 80.
            string stringDefaultx = "                                                                                ";
            StringBuilder sb = new StringBuilder(80);
            if (key != null)
            {
                // Keys are padded to 8 columns. Longer keys are not cut here; only the final
                // 80-column limit applies.
                sb.Append(key);
                if (key.Length < 8)
                    sb.Append(stringDefaultx.Substring(0, 8 - sb.Length));
            }
            // nullable true writes "= " even when val is null, and then 20 blanks stand in for the
            // value.
            if (val != null || nullable)
            {
                sb.Append("= ");
                if (val != null)
                {
                    // A string opens with a quote and is padded so that the closing quote lands no
                    // earlier than column 20, then the card is padded to column 30. For example,
                    // OBSERVER= 'ABC is 14 characters, so 5 spaces follow before the quote.
                    if (isString)
                    {
                        sb.Append('\'');
                        sb.Append(val);
                        if (sb.Length < 19)
                            sb.Append(stringDefaultx.Substring(0, 19 - sb.Length));
                        sb.Append('\'');
                        if (sb.Length < 30)
                            sb.Append(stringDefaultx.Substring(0, 30 - sb.Length));
                    }
                    else
                    {
                        // Numbers are right-aligned so they end at column 30: 8 key columns + "= "
                        // + 20. For example, NAXIS with value 2 gets 19 spaces and then 2.
                        if (val.Length < 20)
                            sb.Append(stringDefaultx.Substring(0, 20 - val.Length));
                        sb.Append(val);
                    }
                }
                else
                    sb.Append(stringDefaultx.Substring(0, 20));
                // A comment follows as " / text", with exactly one space before the text unless it
                // already starts with a space.
                if (comment != null)
                    sb.Append(" /" + (comment.StartsWith(" ") ? comment : " " + comment));
            }
            else if (comment != null && comment.StartsWith("= "))
                sb.Append("  " + comment);
            else if (comment != null)
                sb.Append(comment);
            // The card always ends up exactly 80 characters long, by truncating or by padding. For
            // example, END becomes END followed by 77 spaces.
            if (sb.Length > 80)
                sb.Length = 80;
            else if (sb.Length < 80)
                sb.Append(stringDefaultx.Substring(0, 80 - sb.Length));
            // The result goes into the shared card field; callers turn it into bytes with
            // StringToByteArray.
            card = sb.ToString();
        }

        /// <summary>
        ///  valide la complétion de 2880 octets en fin de fichier FITS
        /// </summary>
        /// <param name="size">taille du fichier en octets ASCII à compléter </param>
        /// <returns>La fonction renvoit la taille en octets qu'il faut ajouter au fichier</returns>
        public int Padding(int size)
        {
            // Returns how many bytes complete the last 2880-byte block. For example, 800 gives
            // 2080, 2880 gives 0 and 3000 gives 2760.
            int pad = size % 2880;
            if (pad > 0)
                pad = 2880 - pad;
            return (pad);
        }

        /// <summary>
        /// Fonction de conversion d'une chaine de caractère en tableau d'octets
        /// </summary>
        /// <param name="sourceString">chaine à convertir</param>
        /// <returns>retourne un tableau d'octets</returns>
        public byte[] StringToByteArray(string sourceString)
        {
            // Each character keeps only its low 8 bits, so one character always becomes exactly
            // one byte.
            byte[] bytes = new byte[sourceString.Length];
            for (int i = 0; i < sourceString.Length; i++)
                bytes[i] = (byte)sourceString[i];
            return bytes;
        }

        /// <summary>
        /// Fonction de conversion de tableau de bytes en chaines de caractère
        /// </summary>
        /// <param name="o">tableau à convertir</param>
        /// <param name="maxLen">longueur de chaque chaine</param>
        /// <returns>La fonction retourne un tableau de chaines</returns>
        public static string[] ByteArrayToStrings(byte[] o, int maxLen)
        {
            // One string per full maxLen bytes; a shorter tail is dropped, so 80 bytes give one
            // string and 79 bytes give an empty array.
            string[] tmpString = new string[o.Length / maxLen];
            for (int i = 0; i < tmpString.Length; i++)
            {
                // Bytes are widened one-to-one into characters; the whole array is converted each
                // time and slice i is taken from it.
                char[] t = new char[o.Length];
                o.CopyTo(t, 0);
                // Trims both ends, which removes the blank padding around keys and values.
                tmpString[i] = new string(t, i * maxLen, maxLen).Trim();
            }
            return (tmpString);
        }

        /// <summary>
        /// Wraps IndexOf so that a start index past the end gives -1 instead of an exception.
        /// decodeCard treats -1 as a string with no closing quote.
        /// </summary>
        private static int StringIndexOf(string s, char c, int startIndex)
        {
            int position = -1;
            try
            {
                position = s.IndexOf(c, startIndex);
            }
            catch (Exception)
            {
                position = -1;
            }
            return position;
        }

        // -----------------------------------------------------------------------------
        // Ouverture d’un fichier texte de spectre d'une seule colonne
        // -----------------------------------------------------------------------------

        /// <summary>
        /// Chargement d'un fichier tableau contenant uniquement des nb réels en ascii
        /// opération inverse de la procédure SaveL( ) de la classe FileIO 
        /// </summary>
        /// <param name="nom">nom du fichier</param>
        /// <param name="table">tableau à charger</param>
        /// <returns>si true ok</returns>
        public bool ChargeListe(string nom, ref double[] table)
        {
            try
            {
                string ligne;
                int i = 0;
                // The first pass only counts non-empty lines, so that the table can be sized
                // exactly before any value is parsed.
                StreamReader sr = new StreamReader(nom);

                while ((ligne = sr.ReadLine()) != null)
                {
                    ligne = ligne.Trim();
                    if (ligne.Length == 0) // on évite les lignes vides
                        continue;
                    i++;
                }
                sr.Close();
                sr.Dispose();
                // The caller's array is replaced here, so if a later line is rejected, the caller
                // is left holding a new, partly filled array.
                table = new double[i];
                // Spaces and tabs both separate columns, and RemoveEmptyEntries merges runs of
                // separators.
                char[] delim = { ' ', '\t' };
                string[] tmp;
                sr = new StreamReader(nom);
                i = 0;
                while ((ligne = sr.ReadLine()) != null)
                {
                    ligne = ligne.Trim();
                    if (ligne.Length == 0) // on évite les lignes vides
                        continue;
                    tmp = ligne.Split(delim, StringSplitOptions.RemoveEmptyEntries);
                    // Every non-empty line must hold exactly one number; the first line that does
                    // not stops the load with false.
                    if (tmp.Length != 1)
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le nombre de colonnes est différent de l'unité dans le fichier : " + nom + ".", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("The column number is not equal to unity in the file " + nom + ".", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        sr.Close();
                        sr.Dispose();
                        return (false);
                    }
                    table[i] = Convert.ToDouble(tmp[0]);
                    i++;
                }
                sr.Close();
                sr.Dispose();
                return (true);
            }
            catch (Exception err)
            {
                // Exceptions such as a missing file or a value that cannot be parsed are shown to
                // the user, and the method returns false.
                MessageBox.Show("Erreur : " + err.Message);
                return (false);
            }
        }

        // -----------------------------------------------------------------------------
        // Ouverture d’un fichier texte de spectre
        // -----------------------------------------------------------------------------

        /// <summary>
        /// Retourne les limites pour la présentation du graphique du spectre
        /// </summary>
        /// <param name="nom">nom du fichier</param>
        /// <param name="nb_colonne">nombre de colonnes à tester</param>
        /// <param name="lambda1">première valeur de l'intervalle</param>
        /// <param name="lambda2">dernière valeur de l'intervalle</param>
        /// <param name="Max">retourne la valeur maximale</param>
        /// <param name="Min">retourne la valeur minimale</param>
        /// <returns>True : pas d'erreur</returns>
        public bool SpectreMinMax(string nom, int nb_colonne, double lambda1, double lambda2, ref double Max, ref double Min)
        {
            try
            {
                // Starting values for the search. If no line falls inside the range, Max and Min
                // come back as -1e10 and 1e10.
                double max = -1e10;
                double min = 1e10;
                StreamReader sr;
                string ligne;
                string[] tmp;
                char[] delim = { ' ', '\t' };

                sr = new StreamReader(nom);
                while ((ligne = sr.ReadLine()) != null)
                {
                    ligne = ligne.Trim();
                    if (ligne.Length == 0) // on évite les lignes vides
                        continue;
                    tmp = ligne.Split(delim, StringSplitOptions.RemoveEmptyEntries);
                    // Every non-empty line must have exactly nb_colonne fields, including lines
                    // outside the wavelength range.
                    if (tmp.Length != nb_colonne)
                    {
                        MessageBox.Show("ERREUR : le nombre de colonnes est différent de " + nb_colonne.ToString());
                        sr.Close();
                        sr.Dispose();
                        return (false);
                    }
                    // Column 0 is the abscissa and column 1 the value. An nb_colonne below 2 makes
                    // tmp[1] throw, which the catch turns into false.
                    double a1 = Convert.ToDouble(tmp[0]);
                    double a2 = Convert.ToDouble(tmp[1]);
                    // The range is inclusive. For example, rows (4000, 1.2), (4500, 0.8) and
                    // (5000, 1.5) with range 4100 to 5000 give max 1.5 and min 0.8.
                    if (a1 < lambda1) continue;
                    if (a1 > lambda2) continue;

                    if (a2 > max)
                        max = a2;
                    if (a2 < min)
                        min = a2;

                }

                sr.Close();
                sr.Dispose();
                // The ref outputs are only written on success and keep the caller's values
                // otherwise.
                Max = max;
                Min = min;
                return (true);
            }
            catch (Exception err)
            {
                MessageBox.Show("Erreur : " + err.Message);
                return (false);
            }
        }

    }  // fin classe de gestion des fichiers
}
