/*
 * Reads one two-dimensional image from a FITS file into an IMAGE and fills a FITS_2D record with
 * the header values it recognizes. Each public reader walks the header one 80-byte card at a time:
 * it hands each card to decodeCard through the shared card field and then tests the key and val
 * fields. It then skips to the next 2880-byte boundary, checks the remaining length with
 * dimensionsValides and converts the big-endian pixel data to int through BSCALE and BZERO.
 * readFits16, readFits32 and readFits32r differ in the BITPIX they accept (16, 32, -32) and in how
 * they decode pixels, while readFits16_extension accepts 16-bit data placed in an extension after
 * a primary header with NAXIS 0 and EXTEND T. When the header date text parses, each reader also
 * sets p.jd to the Julian date.
 */
using System;
using System.Globalization;
using System.IO;


namespace dalsavan
{
    internal partial class FileIO
    {
      
       /// <summary>
       /// Returns true when a 16-bit, two-axis image was read. Returns false after a message box
       /// when the first card is not SIMPLE, when the header that ended the scan has NAXIS other
       /// than 2 or BITPIX other than 16, when the data cannot fit in the file, or on an
       /// IOException. Int32.Parse and Double.Parse errors on header values are not caught here and
       /// leave the method as exceptions, with the finally block closing the reader.
       /// </summary>
       public bool readFits16_extension(string path, ref IMAGE p, ref FITS_2D header)
       {
            // Clears any date left in p, so the Julian date step at the end runs only when this
            // file supplies DATE-OBS or DATE-BEG; otherwise p.jd keeps whatever value p carried
            // in.
            p.date = null;
            bool ok = true;
            string[] mots;
            // These defaults leave raw pixel values unchanged when the header has no BSCALE or
            // BZERO card: value * 1 + 0.
            double bscale = 1, bzero = 0;
            // nhdu counts every 80-byte card consumed from the start of the file, across both
            // headers, so nhdu * 80 is the stream position when the scan stops. extend is 1 while
            // a primary header that declared EXTEND = T is being read.
            int nhdu = 0, extend=0, cpt=1;
            BinaryReader fl = null;

            try
            {
                fl = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read));
                fl.BaseStream.Seek(0, SeekOrigin.Begin);
               
                            //Lecture de l'entête du fichier et test si fichier au fomat FITS                

                while(true) 
                {   
                     // Each pass consumes exactly one 80-byte card. decodeCard is run on the
                     // shared card field, and the tests below read the key and val fields after
                     // it.
                     mots = ByteArrayToStrings(fl.ReadBytes(80), 80);
                     this.card = mots[0];
                     decodeCard();
                     // Only the very first card is checked: a FITS file must open with SIMPLE, and
                     // any other first keyword ends the read with a warning in French or English
                     // according to Global.LANGUE. Later cards, such as an extension's XTENSION,
                     // pass because nhdu is then above 0.
                     if(key.CompareTo("SIMPLE") != 0 &&  nhdu == 0)
                     {
                         if(Global.LANGUE == "FR")
                             System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + path + " n'est pas au format FITS.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                         else
                             System.Windows.Forms.MessageBox.Show("Error: The file " + path + " is not a FITS type.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                         fl.Close();
                         return false;
                     }
                     #region entete FITS
                     // Keywords are matched exactly, so NAXIS does not match NAXIS1 or NAXIS2. A
                     // keyword met again in the extension header overwrites the primary header's
                     // value, so header and p end up holding the extension's BITPIX, NAXIS and
                     // sizes.
                     if (this.key.CompareTo("BITPIX") == 0)
                     {
                         header.bitpix = Int32.Parse(val);
                     }
                     if (this.key.CompareTo("NAXIS") == 0)
                     {
                        header.naxis = Int32.Parse(val);

                     }
                     if (this.key.CompareTo("NAXIS1") == 0)
                     {
                           // imax is the first axis length (NAXIS1) and jmax the second; p.pic is
                           // sized imax * jmax after the scan.
                           p.imax = Int32.Parse(val);
                           header.naxis1 = p.imax; 
                     }
                     if (this.key.CompareTo("NAXIS2") == 0)
                     {
                         p.jmax = Int32.Parse(val);
                         header.naxis2 = p.jmax; 
                     }
                     if (this.key.CompareTo("BSCALE") == 0)
                     {
                         // Parsed with the invariant culture, so a value such as 32768.0 reads the
                         // same whatever the user's decimal separator.
                         bscale = Double.Parse(val, CultureInfo.InvariantCulture);
                         header.bscale = bscale;
                     }
                     if (this.key.CompareTo("BZERO") == 0)
                     {
                         bzero = Double.Parse(val, CultureInfo.InvariantCulture);
                         header.bzero = bzero;
                     }
                     // BIN1 and BIN2 are copied to header only; pixel reading does not use them.
                     if (this.key.CompareTo("BIN1") == 0)
                     {
                         header.bin1 = Int32.Parse(val);
                     }
                      if (this.key.CompareTo("BIN2") == 0)
                     {
                         header.bin2 = Int32.Parse(val);
                     }
                     // DATE-OBS and DATE-BEG feed the same fields, so whichever of them comes last
                     // in the header decides p.date.
                     if (this.key.CompareTo("DATE-OBS") == 0)
                     {
                         p.date = val;
                         header.date_obs = p.date;
                     }
                     if (this.key.CompareTo("DATE-BEG") == 0)
                     {
                         p.date = val;
                         header.date_obs = p.date;
                     }
                     if (this.key.CompareTo("DATE-END") == 0)
                     {
                         header.date_end = val;
                     }
                     // OBSERVER, TELESCOP and the SITE cards are stored as the raw val text with
                     // no conversion.
                     if (this.key.CompareTo("OBSERVER") == 0)
                     {
                         header.observer = val;
                     }
                     if (this.key.CompareTo("TELESCOP") == 0)
                     {
                         header.telescop = val;
                     }
                     if (this.key.CompareTo("EXPTIME") == 0)
                     {
                         // EXPTIME and EXPOSURE both set the exposure through DoubleFits; if both
                         // appear, the later card wins.
                         p.exposure = DoubleFits(val);
                         header.exptime = p.exposure;
                     }
                     if (this.key.CompareTo("EXPOSURE") == 0)
                     {
                         p.exposure = DoubleFits(val);
                         header.exptime = p.exposure;
                     }
                     if (this.key.CompareTo("SWCREATE") == 0)
                     {
                         header.swcreate = val;
                     }
                      if (this.key.CompareTo("SITENAME") == 0)
                     {
                         header.sitename = val;
                     }
                      if (this.key.CompareTo("SITELONG") == 0)
                     {
                         header.sitelong = val;
                     }
                      if (this.key.CompareTo("SITELAT") == 0)
                     {
                         header.sitelat = val;
                     }
                      if (this.key.CompareTo("SITEELEV") == 0)
                     {
                         header.siteelev = val;
                     }
                     if (this.key.CompareTo("EXTEND") == 0)
                     {
                         // A value of T, after trimming and upper-casing, marks that extensions
                         // follow the primary header.
                         if (val.Trim().ToUpper() == "T") extend = 1; cpt++;
                     }
                     // END closes a header. The scan stops here unless the primary header
                     // announced extensions and carried no data (NAXIS 0); in that case extend is
                     // reset and the loop reads on into the next header. Example: with primary
                     // NAXIS = 0 and EXTEND = T, the first END continues, and the extension's END
                     // then sees extend 0 and stops.
                     if (this.key.CompareTo("END") == 0)
                     {
                         if(extend==0 || header.naxis != 0)
                         {
                              // The END card itself counts toward the bytes consumed before the
                              // fill.
                              nhdu++;
                              break;
                         }
                         extend = 0;
                          
                     }
                    #endregion
                    nhdu++;
                }
                     // test FITS
                if (header.naxis != 2)
                {
                    // These checks run only after the scan, on the values from the header that
                    // ended it, because the primary header of an extended file carries NAXIS 0.
                    System.Windows.Forms.MessageBox.Show("Erreur : le nombre d'axes est différent de 2");
                    fl.Close();
                    return false;
                }

                // Only 16-bit signed integer data can be decoded by the loop below.
                if (header.bitpix != 16)
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : le type de données est incorrect");
                    fl.Close();
                    return false;
                }

                //Lecture du tableau

                //Se positionner au début du tableau
                //for extend fits, skip one header unit
                int ubyte = ((nhdu * 80) % 2880);
                // ubyte is the blank fill up to the next 2880-byte block, where the data starts.
                // Example: 36 cards give 2880 % 2880 = 0, so nothing is skipped; 40 cards give
                // 3200 % 2880 = 320, so ubyte = 2880 - 320 = 2560 and the data starts at byte
                // 5760.
                if(ubyte > 0)
                    ubyte = 2880 - ubyte;
                // The bytes remaining after the fill must hold imax * jmax pixels of 2 bytes each;
                // see dimensionsValides.
                if (!dimensionsValides(p.imax, p.jmax, 2, fl.BaseStream.Length - fl.BaseStream.Position - ubyte))
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : les dimensions de l'image sont incorrectes");
                    fl.Close();
                    return false;
                }
                fl.BaseStream.Seek(ubyte, SeekOrigin.Current);   // se positionner au début du tableau                
                // p.pic is filled in file order, so element k holds column k % imax of row k /
                // imax, with the first axis varying fastest as FITS stores it.
                p.pic=new int[p.imax * p.jmax];
                int n = p.imax * p.jmax;
                byte[] data = new byte[2 * n];
                byte[] temp = new byte[2];
                short us;
                // The whole data array is read in one call, two bytes per pixel.
                fl.Read(data, 0, 2 * n);
                for (int k = 0; k < n; k++)
                {
                             // FITS stores integers big-endian, so the two bytes are swapped for
                             // BitConverter on a little-endian machine. Example: file bytes 0x01
                             // 0x02 become 0x02 0x01 and read as 258.
                             int k2 = k + k;
                             temp[0] = data[k2 + 1];
                             temp[1] = data[k2];
                             us = System.BitConverter.ToInt16(temp, 0);
                             // Physical value = raw * BSCALE + BZERO, and the int cast truncates
                             // toward zero. Example: with BZERO 32768 and BSCALE 1, raw -32768
                             // becomes 0 and raw 32767 becomes 65535.
                             p.pic[k] = (int)(us * bscale + bzero);
                }
                // la date du jour julien si la date est specifiée
                if (p.date != null)
                {
                    DateTime dd = new DateTime();
                    // If the date text does not parse, p.jd is set to 0 instead.
                    if (DateTime.TryParse(p.date, out dd))
                    {
                        dd = DateTime.Parse(p.date);
                        int A, B;
                        int y = dd.Year;
                        int m = dd.Month;
                        // d is the day of the month plus the time as a fraction of a day; for
                        // example, 12:00:00 adds 0.5.
                        double d = dd.Day + (dd.Hour + dd.Minute / 60.0 + dd.Second / 3600.0 + dd.Millisecond / 1000.0 / 3600.0) / 24.0;
                        // January and February count as months 13 and 14 of the previous year, so
                        // the leap day falls at the end of the counted year.
                        if (dd.Month == 1 || dd.Month == 2)
                        {
                            y = y - 1; m = m + 12;
                        }
                        // B is the Gregorian correction from the century number, using integer
                        // division: for y = 1999, A = 19 and B = 2 - 19 + 4 = -13.
                        A = y / 100;
                        B = 2 - A + A / 4;
                        // Julian date, whose day starts at noon. Example: 2000-01-01T12:00:00
                        // gives y = 1999, m = 13 and d = 1.5, so 2452653 + 428 - 13 - 1524.5 + 1.5
                        // = 2451545.0.
                        p.jd = Math.Floor(365.25 * (y + 4716)) + Math.Floor(30.6001 * (m + 1)) + B - 1524.5 + d;
                    }
                    else
                        p.jd = 0;
                }
            }

            catch (IOException e)
            {
                // Only IOException is caught. A missing or unreadable file shows this message and
                // makes the method return false.
                if(Global.LANGUE=="FR")
                    System.Windows.Forms.MessageBox.Show("L'erreur suivante s'est produite : "+ e.Message, Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error); 
                else
                    System.Windows.Forms.MessageBox.Show("Error: "+ e.Message, Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error); 

                ok = false;
             }
            finally
            {
                 // Closes the reader on every exit from the try block, including after the catch.
                 if(fl!=null)
                    fl.Close();
            }  
           return ok;
        }

/// <summary>
/// Reads a 16-bit, two-axis image from the primary header and its data. Unlike
/// readFits16_extension, it rejects BITPIX and NAXIS on the card where each appears, and the first
/// END ends the scan. A header lacking either card is not rejected by these checks.
/// </summary>
public bool readFits16(string path, ref IMAGE p, ref FITS_2D header)
       {
            // Cleared so that a date from an earlier image does not produce a Julian date for this
            // one.
            p.date = null;
            bool ok = true;
            string[] mots;
            double bscale = 1, bzero = 0;
            // Counts the cards read, END included, to find the fill before the data.
            int nhdu = 0;
            BinaryReader fl = null;

            try
            {
                fl = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read));
                fl.BaseStream.Seek(0, SeekOrigin.Begin);
               
                            //Lecture de l'entête du fichier et test si fichier au fomat FITS                

                while(true) 
                {   
                     // One card per pass: decodeCard is run on card, and the key and val fields
                     // are read after it.
                     mots = ByteArrayToStrings(fl.ReadBytes(80), 80);
                     this.card = mots[0];
                     decodeCard();
                     // A first card other than SIMPLE ends the read with the warning in the
                     // language chosen by Global.LANGUE.
                     if(key.CompareTo("SIMPLE") != 0 &&  nhdu == 0)
                     {
                         if(Global.LANGUE == "FR")
                             System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + path + " n'est pas au format FITS.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                         else
                             System.Windows.Forms.MessageBox.Show("Error: The file " + path + " is not a FITS type.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                         fl.Close();
                         return false;
                     }
                     #region entete FITS
                     if (this.key.CompareTo("BITPIX") == 0)
                     {
                         // Rejects the file as soon as its BITPIX card is read with a value other
                         // than 16, before any later card.
                         if (Int32.Parse(val) != 16)
                         {
                              System.Windows.Forms.MessageBox.Show("Erreur : le type de données est incorrect");
                              fl.Close();
                              return false;
                         }
                         header.bitpix = Int32.Parse(val);
                     }
                     if (this.key.CompareTo("NAXIS") == 0)
                     {
                        // Applies the same early rejection to any axis count other than 2.
                        if (Int32.Parse(val) != 2)
                        {
                              System.Windows.Forms.MessageBox.Show("Erreur : le nombre d'axes est différent de 2");
                              fl.Close();
                              return false;
                        }
                        header.naxis = Int32.Parse(val);

                     }
                     if (this.key.CompareTo("NAXIS1") == 0)
                     {
                           // NAXIS1 and NAXIS2 give imax and jmax, which size p.pic after the
                           // scan.
                           p.imax = Int32.Parse(val);
                           header.naxis1 = p.imax; 
                     }
                     if (this.key.CompareTo("NAXIS2") == 0)
                     {
                         p.jmax = Int32.Parse(val);
                         header.naxis2 = p.jmax; 
                     }
                     if (this.key.CompareTo("BSCALE") == 0)
                     {
                         bscale = Double.Parse(val, CultureInfo.InvariantCulture);
                         header.bscale = bscale;
                     }
                     if (this.key.CompareTo("BZERO") == 0)
                     {
                         bzero = Double.Parse(val, CultureInfo.InvariantCulture);
                         header.bzero = bzero;
                     }
                     if (this.key.CompareTo("BIN1") == 0)
                     {
                         header.bin1 = Int32.Parse(val);
                     }
                      if (this.key.CompareTo("BIN2") == 0)
                     {
                         header.bin2 = Int32.Parse(val);
                     }
                     // DATE-OBS and DATE-BEG both set the date; the later card in the header
                     // decides.
                     if (this.key.CompareTo("DATE-OBS") == 0)
                     {
                         p.date = val;
                         header.date_obs = p.date;
                     }
                     if (this.key.CompareTo("DATE-BEG") == 0)
                     {
                         p.date = val;
                         header.date_obs = p.date;
                     }
                     if (this.key.CompareTo("DATE-END") == 0)
                     {
                         header.date_end = val;
                     }
                     if (this.key.CompareTo("OBSERVER") == 0)
                     {
                         header.observer = val;
                     }
                     if (this.key.CompareTo("TELESCOP") == 0)
                     {
                         header.telescop = val;
                     }
                     if (this.key.CompareTo("EXPTIME") == 0)
                     {
                         p.exposure = DoubleFits(val);
                         header.exptime = p.exposure;
                     }
                     if (this.key.CompareTo("EXPOSURE") == 0)
                     {
                         p.exposure = DoubleFits(val);
                         header.exptime = p.exposure;
                     }
                     if (this.key.CompareTo("SWCREATE") == 0)
                     {
                         header.swcreate = val;
                     }
                      if (this.key.CompareTo("SITENAME") == 0)
                     {
                         header.sitename = val;
                     }
                      if (this.key.CompareTo("SITELONG") == 0)
                     {
                         header.sitelong = val;
                     }
                      if (this.key.CompareTo("SITELAT") == 0)
                     {
                         header.sitelat = val;
                     }
                      if (this.key.CompareTo("SITEELEV") == 0)
                     {
                         header.siteelev = val;
                     }
                     // The first END ends the scan, so any extension header after it is never read
                     // here.
                     if (this.key.CompareTo("END") == 0)
                     {
                         nhdu++;
                         break;
                     }
                    #endregion
                    nhdu++;
                }

                //Lecture du tableau
                //Se positionner au début du tableau
                int nbkb=(nhdu*80)%2880;
                // nbkb is the fill to the next 2880-byte boundary. For example, 10 cards use 800
                // bytes, so 2080 bytes are skipped.
                if(nbkb>0) nbkb=2880-nbkb;
                // Requires 2 * imax * jmax bytes to remain after the fill.
                if (!dimensionsValides(p.imax, p.jmax, 2, fl.BaseStream.Length - fl.BaseStream.Position - nbkb))
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : les dimensions de l'image sont incorrectes");
                    fl.Close();
                    return false;
                }
                fl.BaseStream.Seek(nbkb, SeekOrigin.Current);   // se positionner au début du tableau                
                p.pic=new int[p.imax * p.jmax];
                int n = p.imax * p.jmax;
                byte[] data = new byte[2 * n];
                byte[] temp = new byte[2];
                short us;
                // A single read of 2 * n bytes; the loop below decodes them in pairs.
                fl.Read(data, 0, 2 * n);
                for (int k = 0; k < n; k++)
                {
                             int k2 = k + k;
                             // Swaps each big-endian 16-bit value into little-endian order before
                             // BitConverter reads it.
                             temp[0] = data[k2 + 1];
                             temp[1] = data[k2];
                             us = System.BitConverter.ToInt16(temp, 0);
                             // BSCALE and BZERO map the raw value, and the int cast drops any
                             // fraction toward zero: 2.7 becomes 2 and -2.7 becomes -2.
                             p.pic[k] = (int)(us * bscale + bzero);
                }
                // la date du jour julien si la date est specifiée
                if (p.date != null)
                {
                    DateTime dd = new DateTime();
                    // A date that does not parse sets p.jd to 0; a header with no date leaves p.jd
                    // as it was.
                    if (DateTime.TryParse(p.date, out dd))
                    {
                        dd = DateTime.Parse(p.date);
                        int A, B;
                        int y = dd.Year;
                        int m = dd.Month;
                        double d = dd.Day + (dd.Hour + dd.Minute /60.0 + dd.Second /3600.0 + dd.Millisecond/1000.0/3600.0 )/24.0;
                        // Months 1 and 2 move to 13 and 14 of the year before; for example,
                        // 2021-02-10 gives y = 2020 and m = 14.
                        if (dd.Month == 1 || dd.Month == 2)
                        {
                            y = y - 1; m = m + 12;
                        }
                        A = y / 100;
                        B = 2 - A + A / 4;
                        // For 2021-02-10T00:00:00: A = 20 and B = -13, so 2460324 + 459 - 13 -
                        // 1524.5 + 10 = 2459255.5.
                        p.jd = Math.Floor(365.25 * (y + 4716)) + Math.Floor(30.6001 * (m + 1)) + B - 1524.5 + d;
                    }
                    else
                        p.jd = 0;
                }
            }

            catch (IOException e)
            {
                // An IOException, such as a missing file, is reported and makes the method return
                // false.
                if(Global.LANGUE=="FR")
                    System.Windows.Forms.MessageBox.Show("L'erreur suivante s'est produite : "+ e.Message, Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error); 
                else
                    System.Windows.Forms.MessageBox.Show("Error: "+ e.Message, Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error); 

                ok = false;
             }
            finally
            {
                 if(fl!=null)
                    fl.Close();
            }  
           return ok;
        }

       /// <summary>
       /// Reads a two-axis image of 32-bit signed integers (BITPIX 32) into p.pic after scaling.
       /// The header handling matches readFits16, except that DATE-BEG is not recognized.
       /// </summary>
       public bool readFits32(string path, ref IMAGE p, ref FITS_2D header)
        {
            p.date = null;
            bool ok = true;
            string[] mots;
            double bscale = 1, bzero = 0;
            int nhdu = 0;
            BinaryReader fl = null;

            try
            {
                fl = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read));
                fl.BaseStream.Seek(0, SeekOrigin.Begin);
               
                            //Lecture de l'entête du fichier et test si fichier au fomat FITS                

                while (true)
                {
                    mots = ByteArrayToStrings(fl.ReadBytes(80), 80);
                    this.card = mots[0];
                    decodeCard();
                    // A first card other than SIMPLE ends the read.
                    if (key.CompareTo("SIMPLE") != 0 && nhdu == 0)
                    {
                        if (Global.LANGUE == "FR")
                            System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + path + " n'est pas au format FITS.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        else
                            System.Windows.Forms.MessageBox.Show("Error: The file " + path + " is not a FITS type.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        fl.Close();
                        return false;
                    }
                    #region entete FITS
                    if (this.key.CompareTo("BITPIX") == 0)
                    {
                        // BITPIX must be 32 here. Files with 16 or -32 are rejected by this method
                        // and are read by readFits16 or readFits32r.
                        if (Int32.Parse(val) != 32)
                        {
                            System.Windows.Forms.MessageBox.Show("Erreur : le type de données est incorrect");
                            fl.Close();
                            return false;
                        }
                        header.bitpix = Int32.Parse(val);
                    }
                    if (this.key.CompareTo("NAXIS") == 0)
                    {
                        if (Int32.Parse(val) != 2)
                        {
                            System.Windows.Forms.MessageBox.Show("Erreur : le nombre d'axes est différent de 2");
                            fl.Close();
                            return false;
                        }
                        header.naxis = Int32.Parse(val);

                    }
                    if (this.key.CompareTo("NAXIS1") == 0)
                    {
                        p.imax = Int32.Parse(val);
                        header.naxis1 = p.imax;
                    }
                    if (this.key.CompareTo("NAXIS2") == 0)
                    {
                        p.jmax = Int32.Parse(val);
                        header.naxis2 = p.jmax;
                    }
                    if (this.key.CompareTo("BSCALE") == 0)
                    {
                        bscale = Double.Parse(val, CultureInfo.InvariantCulture);
                        header.bscale = bscale;
                    }
                    if (this.key.CompareTo("BZERO") == 0)
                    {
                        bzero = Double.Parse(val, CultureInfo.InvariantCulture);
                        header.bzero = bzero;
                    }
                    if (this.key.CompareTo("BIN1") == 0)
                    {
                        header.bin1 = Int32.Parse(val);
                    }
                    if (this.key.CompareTo("BIN2") == 0)
                    {
                        header.bin2 = Int32.Parse(val);
                    }
                    // Only DATE-OBS supplies the date in this reader.
                    if (this.key.CompareTo("DATE-OBS") == 0)
                    {
                        p.date = val;
                        header.date_obs = val;
                    }
                    if (this.key.CompareTo("DATE-END") == 0)
                    {
                        header.date_end = val;
                    }
                    if (this.key.CompareTo("EXPTIME") == 0)
                    {
                        p.exposure = DoubleFits(val);
                        header.exptime = p.exposure;
                    }
                    if (this.key.CompareTo("EXPOSURE") == 0)
                    {
                        p.exposure = DoubleFits(val);
                        header.exptime = p.exposure;
                    }
                    if (this.key.CompareTo("OBSERVER") == 0)
                    {
                        header.observer = val;
                    }
                    if (this.key.CompareTo("TELESCOP") == 0)
                    {
                        header.telescop = val;
                    }
                    if (this.key.CompareTo("SWCREATE") == 0)
                    {
                        header.swcreate = val;
                    }
                    if (this.key.CompareTo("SITENAME") == 0)
                    {
                        header.sitename = val;
                    }
                    if (this.key.CompareTo("SITELONG") == 0)
                    {
                        header.sitelong = val;
                    }
                    if (this.key.CompareTo("SITELAT") == 0)
                    {
                        header.sitelat = val;
                    }
                    if (this.key.CompareTo("SITEELEV") == 0)
                    {
                        header.siteelev = val;
                    }
                    // The first END ends the scan.
                    if (this.key.CompareTo("END") == 0)
                    {
                        nhdu++;
                        break;
                    }
                    #endregion
                    nhdu++;
                }

                //Lecture du tableau
                //Se positionner au début du tableau
                int nbkb = (nhdu * 80) % 2880;
                // Fill to the next 2880-byte block. For example, 20 cards use 1600 bytes, so 1280
                // bytes are skipped.
                if (nbkb > 0) nbkb = 2880 - nbkb;
                // Needs four bytes per pixel: a 100 x 100 image needs 40000 bytes after the fill.
                // The check also limits imax * jmax to Int32.MaxValue / 4, so 4 * n fits in an
                // int.
                if (!dimensionsValides(p.imax, p.jmax, 4, fl.BaseStream.Length - fl.BaseStream.Position - nbkb))
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : les dimensions de l'image sont incorrectes");
                    fl.Close();
                    return false;
                }
                fl.BaseStream.Seek(nbkb, SeekOrigin.Current);   // se positionner au début du tableau                
                p.pic = new int[p.imax * p.jmax];
                int n = p.imax * p.jmax;
                // The whole data array is read in one call, four bytes per pixel.
                byte[] data = new byte[4 * n];
                byte[] temp = new byte[4];
                int us;
                fl.Read(data, 0, 4 * n);
                for (int k = 0; k < n; k++)
                {
                    // Reverses the four bytes of each big-endian integer: file bytes b0 b1 b2 b3
                    // become b3 b2 b1 b0, the order BitConverter.ToInt32 expects on a
                    // little-endian machine. Example: 00 00 01 00 reads as 256.
                    int k4 = 4 * k;
                    temp[0] = data[k4 + 3];
                    temp[3] = data[k4];
                    temp[1] = data[k4 + 2];
                    temp[2] = data[k4 + 1];

                    us = System.BitConverter.ToInt32(temp, 0);
                    // us * bscale + bzero is computed in double and then cast to int.
                    p.pic[k] = (int)(us * bscale + bzero);
                }
                // la date du jour julien si la date est specifiée
                if (p.date != null)
                {
                    DateTime dd = new DateTime();
                    // As in the 16-bit readers, an unparsable date gives p.jd = 0.
                    if (DateTime.TryParse(p.date, out dd))
                    {
                        dd = DateTime.Parse(p.date);
                        int A, B;
                        int y = dd.Year;
                        int m = dd.Month;
                        double d = dd.Day + (dd.Hour + dd.Minute / 60.0 + dd.Second / 3600.0 + dd.Millisecond / 1000.0 / 3600.0) / 24.0;
                        if (dd.Month == 1 || dd.Month == 2)
                        {
                            y = y - 1; m = m + 12;
                        }
                        A = y / 100;
                        B = 2 - A + A / 4;
                        // Julian date from the year, month and fractional day; for example,
                        // 2000-01-01T00:00:00 gives 2451544.5.
                        p.jd = Math.Floor(365.25 * (y + 4716)) + Math.Floor(30.6001 * (m + 1)) + B - 1524.5 + d;
                    }
                    else
                        p.jd = 0;
                }
            }

            catch (IOException e)
            {
                if (Global.LANGUE == "FR")
                    System.Windows.Forms.MessageBox.Show("L'erreur suivante s'est produite : " + e.Message, Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                else
                    System.Windows.Forms.MessageBox.Show("Error: " + e.Message, Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

                ok = false;
            }
            finally
            {
                if (fl != null)
                    fl.Close();
            }
            return ok;
        }

       /// <summary>
       /// Reads a two-axis image of 32-bit IEEE floats (BITPIX -32), scales each value with BSCALE
       /// and BZERO and truncates it into p.pic. The header scan matches readFits32 apart from the
       /// BITPIX value it requires.
       /// </summary>
       public bool readFits32r(string path, ref IMAGE p, ref FITS_2D header)
       {
           p.date = null;
           bool ok = true;
           string[] mots;
           double bscale = 1, bzero = 0;
           int nhdu = 0;
           BinaryReader fl = null;

           try
           {
               fl = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read));
               fl.BaseStream.Seek(0, SeekOrigin.Begin);

               //Lecture de l'entête du fichier et test si fichier au fomat FITS                

               while (true)
               {
                   mots = ByteArrayToStrings(fl.ReadBytes(80), 80);
                   this.card = mots[0];
                   decodeCard();
                   if (key.CompareTo("SIMPLE") != 0 && nhdu == 0)
                   {
                       if (Global.LANGUE == "FR")
                           System.Windows.Forms.MessageBox.Show("Erreur : le fichier " + path + " n'est pas au format FITS.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                       else
                           System.Windows.Forms.MessageBox.Show("Error: The file " + path + " is not a FITS type.", Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                       fl.Close();
                       return false;
                   }
                    #region entete FITS
                   if (this.key.CompareTo("BITPIX") == 0)
                   {
                       // Only -32 passes; in FITS a negative BITPIX marks floating-point data.
                       if (Int32.Parse(val) != -32)
                       {
                           System.Windows.Forms.MessageBox.Show("Erreur : le type de données est incorrect");
                           fl.Close();
                           return false;
                       }
                       header.bitpix = Int32.Parse(val);
                   }
                   if (this.key.CompareTo("NAXIS") == 0)
                   {
                       if (Int32.Parse(val) != 2)
                       {
                           System.Windows.Forms.MessageBox.Show("Erreur : le nombre d'axes est différent de 2");
                           fl.Close();
                           return false;
                       }
                       header.naxis = Int32.Parse(val);

                   }
                   if (this.key.CompareTo("NAXIS1") == 0)
                   {
                       p.imax = Int32.Parse(val);
                       header.naxis1 = p.imax;
                   }
                   if (this.key.CompareTo("NAXIS2") == 0)
                   {
                       p.jmax = Int32.Parse(val);
                       header.naxis2 = p.jmax;
                   }
                   if (this.key.CompareTo("BSCALE") == 0)
                   {
                       bscale = Double.Parse(val, CultureInfo.InvariantCulture);
                       header.bscale = bscale;
                   }
                   if (this.key.CompareTo("BZERO") == 0)
                   {
                       bzero = Double.Parse(val, CultureInfo.InvariantCulture);
                       header.bzero = bzero;
                   }
                   if (this.key.CompareTo("BIN1") == 0)
                   {
                       header.bin1 = Int32.Parse(val);
                   }
                   if (this.key.CompareTo("BIN2") == 0)
                   {
                       header.bin2 = Int32.Parse(val);
                   }
                   if (this.key.CompareTo("DATE-OBS") == 0)
                   {
                       p.date = val;
                       header.date_obs = val;
                   }
                   if (this.key.CompareTo("DATE-END") == 0)
                   {
                       header.date_end = val;
                   }
                   if (this.key.CompareTo("EXPTIME") == 0)
                   {
                       p.exposure = DoubleFits(val);
                       header.exptime = p.exposure;
                   }
                   if (this.key.CompareTo("EXPOSURE") == 0)
                   {
                       p.exposure = DoubleFits(val);
                       header.exptime = p.exposure;
                   }
                   if (this.key.CompareTo("OBSERVER") == 0)
                   {
                       header.observer = val;
                   }
                   if (this.key.CompareTo("TELESCOP") == 0)
                   {
                       header.telescop = val;
                   }
                   if (this.key.CompareTo("SWCREATE") == 0)
                   {
                       header.swcreate = val;
                   }
                   if (this.key.CompareTo("SITENAME") == 0)
                   {
                       header.sitename = val;
                   }
                   if (this.key.CompareTo("SITELONG") == 0)
                   {
                       header.sitelong = val;
                   }
                   if (this.key.CompareTo("SITELAT") == 0)
                   {
                       header.sitelat = val;
                   }
                   if (this.key.CompareTo("SITEELEV") == 0)
                   {
                       header.siteelev = val;
                   }
                   if (this.key.CompareTo("END") == 0)
                   {
                       nhdu++;
                       break;
                   }
                    #endregion
                   nhdu++;
               }

               //Lecture du tableau
               //Se positionner au début du tableau
               int nbkb = (nhdu * 80) % 2880;
               // Fill up to the next 2880-byte boundary after the cards read.
               if (nbkb > 0) nbkb = 2880 - nbkb;
               // Four bytes per float pixel must remain after the fill.
               if (!dimensionsValides(p.imax, p.jmax, 4, fl.BaseStream.Length - fl.BaseStream.Position - nbkb))
               {
                   System.Windows.Forms.MessageBox.Show("Erreur : les dimensions de l'image sont incorrectes");
                   fl.Close();
                   return false;
               }
               fl.BaseStream.Seek(nbkb, SeekOrigin.Current);   // se positionner au début du tableau                
               p.pic = new int[p.imax * p.jmax];
               int n = p.imax * p.jmax;
               // us is a double here and holds the converted float.
               double us;
               // Unlike the other readers, this loop reads pixels from the stream one float at a
               // time instead of in one bulk read.
               for (int k = 0; k < n; k++)
               {
                   // ReadSingle takes four bytes as little-endian, and on a little-endian machine
                   // GetBytes returns them in the same order, so temp holds the file's bytes.
                   // Swapping 0 with 3 and 1 with 2 then gives ToSingle the order it expects.
                   byte[] temp = System.BitConverter.GetBytes(fl.ReadSingle()); // inversion des octets (big endian)
                   byte b3 = temp[0];
                   temp[0] = temp[3];
                   temp[3] = b3;
                   b3 = temp[1];
                   temp[1] = temp[2];
                   temp[2] = b3;
                   us = System.BitConverter.ToSingle(temp, 0);
                   // Example: with BSCALE 1 and BZERO 0, a pixel of 12.75 stores 12 and a pixel of
                   // -0.5 stores 0, because the int cast truncates toward zero.
                   p.pic[k] = (int)(us * bscale + bzero);
               }
               // la date du jour julien si la date est specifiée
               if (p.date != null)
               {
                   DateTime dd = new DateTime();
                   // The date conversion matches the other readers; date text that does not parse
                   // gives p.jd = 0.
                   if (DateTime.TryParse(p.date, out dd))
                   {
                       dd = DateTime.Parse(p.date);
                       int A, B;
                       int y = dd.Year;
                       int m = dd.Month;
                       // Milliseconds enter as hours: 500 ms adds 500 / 1000 / 3600 hours before
                       // the division by 24.
                       double d = dd.Day + (dd.Hour + dd.Minute / 60.0 + dd.Second / 3600.0 + dd.Millisecond / 1000.0 / 3600.0) / 24.0;
                       if (dd.Month == 1 || dd.Month == 2)
                       {
                           y = y - 1; m = m + 12;
                       }
                       A = y / 100;
                       B = 2 - A + A / 4;
                       p.jd = Math.Floor(365.25 * (y + 4716)) + Math.Floor(30.6001 * (m + 1)) + B - 1524.5 + d;
                   }
                   else
                       p.jd = 0;
               }
           }
           catch (IOException e)
           {
               // An IOException from opening or reading the file is reported, and the method
               // returns false.
               if (Global.LANGUE == "FR")
                   System.Windows.Forms.MessageBox.Show("L'erreur suivante s'est produite : " + e.Message, Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
               else
                   System.Windows.Forms.MessageBox.Show("Error: " + e.Message, Global.APPLICATION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

               ok = false;
           }
           finally
           {
               // Closes the reader on every exit from the try block.
               if (fl != null)
                   fl.Close();
           }
           return ok;
       }

       /// <summary>
       /// Checks that an imax by jmax image at octetsParPixel bytes per pixel has a byte size that
       /// fits in an int and in restant, the bytes left after the header fill. Negative sizes fail,
       /// and a zero size passes whenever restant is not negative.
       /// </summary>
       private static bool dimensionsValides(int imax, int jmax, int octetsParPixel, long restant)
       {
           if (imax < 0 || jmax < 0)
               return false;
           // The product is taken in long so large axis lengths cannot overflow; for example,
           // 50000 * 50000 = 2500000000 exceeds Int32.MaxValue.
           long n = (long)imax * jmax;
           // Keeps octetsParPixel * n, and with it the sizes the readers compute from it, within
           // an int. The limit is 1073741823 pixels for 2 bytes and 536870911 for 4.
           if (n > Int32.MaxValue / octetsParPixel)
               return false;
           // Example: 1000 x 1000 at 2 bytes needs 2000000 bytes, so a file with 1999999 bytes
           // left after the fill fails.
           return n * octetsParPixel <= restant;
       }
     }
}
