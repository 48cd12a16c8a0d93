/*
 * Loads astronomical images into an IMAGE buffer and a FITS_2D header, either from FITS files or
 * from camera RAW files through the LIBDCRAW wrappers. FITS loading reads BITPIX from the header
 * first and then dispatches to a reader matched to that pixel type. The RAW loaders share one
 * sequence: check the file exists, pick the 32- or 64-bit wrapper by process pointer size, call
 * fileRaw2Cfa, copy the returned DataInfo into the header, then hand the CFA buffer to cfa2rgb or
 * cfa2rgb3 and, in some variants, write a FITS file and log its name. Failures show a French or
 * English MessageBox depending on Global.LANGUE and return false; no exception is caught here.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing;

namespace dalsavan
{
    partial class FileIO
    {
        public double[,] spectre;

        string card;
        string key;
        string val;
        string comment;
        bool isString;

        public FITS header_profil;

        /// <summary>
        /// Resets every field of the shared header_profil to a default before a one-dimensional
        /// profile header is filled, so values from a previously loaded profile cannot carry over
        /// into the next one.
        /// </summary>
        public void clear_header_profil()
        {
            // BITPIX -32 is the FITS code for 32-bit IEEE floating-point samples, and NAXIS 1
            // marks a one-dimensional array, so the default describes a float spectrum with no
            // length yet (naxis1 = 0).
            header_profil.bitpix = -32;
            header_profil.naxis = 1;
            header_profil.naxis1 = 0;
            header_profil.naxis2 = 0;
            header_profil.crval1 = 0.0;
            header_profil.cdelt1 = 0.0;
            // CRPIX1 is 1 because FITS pixel indices start at 1; with crval1 and cdelt1 at 0 the
            // wavelength axis is undefined until a loader sets them.
            header_profil.crpix1 = 1;
            header_profil.objname = "";
            header_profil.date_obs = "";
            header_profil.exptime = 0.0;
            header_profil.bss_inst = "";
            header_profil.bss_resolution = "";
            header_profil.bss_wave_resolution = "";
            header_profil.bss_typical_resolution = "";
            header_profil.bss_site = "";
            header_profil.observer = "";
            // The axis unit and type default to Angstrom and Wavelength; these two are the only
            // string fields reset to a non-empty value.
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
            header_profil.jd_mid = 0.0;
            header_profil.jd_obs = 0.0;
            header_profil.jd_hel = 0.0;
            header_profil.exptime2 = "";
        }
        
        /// <summary>
        /// Reads a FITS image file named by nom into buffer and header; returns true only when the
        /// file exists, its header parses and BITPIX is one of the four supported values.
        /// </summary>
        public bool LoadImage(string nom, ref IMAGE buffer, ref FITS_2D header)
        {
            // test existence fichier
            if (!File.Exists(nom))
            {
                // A missing file is reported and rejected before any header parsing, so the
                // readers below can assume the path exists at the moment of the check.
                if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + nom + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else MessageBox.Show("File " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // header
            int bitpix = 0;
            // imax and jmax are filled by the header reader but not used in this method; only
            // bitpix drives the choice of reader.
            int imax = 0;
            int jmax = 0;

            // The header is parsed on its own first because the pixel type decides which reader to
            // call; a header failure returns false without showing a further message here.
            if (!GetFitsHeaderInfo(nom, ref bitpix, ref imax, ref jmax, 1)) return false;

            // Lecture image
            if (bitpix == 16)
            {
                // BITPIX 16 is the FITS code for 16-bit signed integer samples.
                if (!readFits16(nom, ref buffer, ref header)) return false;
            }
            else if (bitpix == 32)
            {
                // BITPIX 32 is the FITS code for 32-bit signed integer samples.
                if (!readFits32(nom, ref buffer, ref header)) return false;
            }
            else if (bitpix == -32)
            {
                // BITPIX -32 selects the 32-bit floating-point reader.
                if (!readFits32r(nom, ref buffer, ref header)) return false;
            }
            else if (bitpix == -64)
            {
                // BITPIX -64 selects the 64-bit floating-point reader.
                if (!readFits64r(nom, ref buffer, ref header)) return false;
            }
            else
            {
                // Any other BITPIX, for example 8 or 64, stops the load with a message that quotes
                // the value found.
                if(Global.LANGUE=="FR") MessageBox.Show("Format de fichier FITS incompatible (BITPIX = " + bitpix.ToString()+")", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                else MessageBox.Show("FITS file format not compatible (BITPIX =  " + bitpix.ToString() + ")", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Reached only when the matching reader returned true.
            return true;
        }

        /// <summary>
        /// Same flow as LoadImage, but the header is parsed by the extension variant and 16-bit
        /// data goes to readFits16_extension; the 32, -32 and -64 cases call the same readers that
        /// LoadImage uses.
        /// </summary>
        public bool LoadImageExtension(string nom, ref IMAGE buffer, ref FITS_2D header)
        {
            // test existence fichier
            if (!File.Exists(nom))
            {
                if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + nom + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else MessageBox.Show("File " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // header
            int bitpix = 0;
            int imax = 0;
            int jmax = 0;

            // The extension-aware header parser supplies the BITPIX that selects the reader below.
            if (!GetFitsHeaderInfo_extension(nom, ref bitpix, ref imax, ref jmax, 1)) return false;

            // Lecture image
            if (bitpix == 16)
            {
                // Only the 16-bit branch differs from LoadImage.
                if (!readFits16_extension(nom, ref buffer, ref header)) return false;
            }
            else if (bitpix == 32)
            {
                if (!readFits32(nom, ref buffer, ref header)) return false;
            }
            else if (bitpix == -32)
            {
                if (!readFits32r(nom, ref buffer, ref header)) return false;
            }
            else if (bitpix == -64)
            {
                if (!readFits64r(nom, ref buffer, ref header)) return false;
            }
            else
            {
                if (Global.LANGUE == "FR") MessageBox.Show("Format de fichier FITS incompatible (BITPIX = " + bitpix.ToString() + ")", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                else MessageBox.Show("FITS file format not compatible (BITPIX =  " + bitpix.ToString() + ")", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decodes a camera RAW file into the caller's buffer and header; path is used only as the
        /// folder argument of cfa2rgb, while nom must be a full file name.
        /// </summary>
        public bool LoadImageRaw(string path, string nom, ref IMAGE buffer, ref FITS_2D header)
        {
            // test existence fichier
            if (!File.Exists(nom))
            {
                if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + nom + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else MessageBox.Show("File " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // lecture
            LIBDCRAW.Libdcraw32 lib32 = new LIBDCRAW.Libdcraw32();
            // Both wrappers are created, but only the one that matches the process bitness is
            // called below.
            LIBDCRAW.Libdcraw64 lib64 = new LIBDCRAW.Libdcraw64();
            LIBDCRAW.DataInfo dataInfo;
            dataInfo = new LIBDCRAW.DataInfo();
            int retVal = 0;
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so this picks the native
            // library build that can load into the current process; the version value returned is
            // discarded.
            if (IntPtr.Size == 4) lib32.getDLLVersion();
            else lib64.getDLLVersion();

            // fileRaw2Cfa fills dataInfo and hands the pixel data back through buffer.pic; a
            // negative return value is treated as a read failure.
            if (IntPtr.Size == 4) retVal = lib32.fileRaw2Cfa(nom, ref dataInfo, out buffer.pic);
            else retVal = lib64.fileRaw2Cfa(nom, ref dataInfo, out buffer.pic);
      
            // Only a non-negative result leads to filling the header; otherwise the RAW read error
            // message is shown.
            if (retVal >= 0)
            {
                // Image width and height come from the RAW decoder and are used both as buffer
                // dimensions and as NAXIS1 and NAXIS2.
                buffer.imax = dataInfo.width;
                buffer.jmax = dataInfo.height;

                // The header describes unbinned 16-bit data with BZERO 32768, the FITS convention
                // for storing unsigned 16-bit values in signed integers: a stored value of -32768
                // reads back as 0 and 32767 as 65535.
                header.bin1 = 1;
                header.bin2 = 1;
                header.bitpix = 16;
                header.bscale = 1.0;
                header.bzero = 32768.0;

                // Exposure is truncated to four decimals: a shutter of 0.0333333 s gives 333.333,
                // cast to 333, so exptime is 0.0333.
                header.exptime = (int)(10000.0 * dataInfo.shutter) / 10000.0;
                header.naxis = 2;
                header.naxis1 = dataInfo.width;
                header.naxis2 = dataInfo.height;
                header.objname = "";
                header.observer = "";
                // make and model are fixed-length character arrays padded with NUL characters;
                // TrimEnd removes only the trailing padding before they are joined with the ISO
                // value into comment1.
                header.comment1 = new string(dataInfo.make).TrimEnd('\x0') + " " + new string(dataInfo.model).TrimEnd('\x0') + ", ISO=" + dataInfo.iso_speed.ToString();
                header.comment2 = dataInfo.filters.ToString();
                // The RAW timestamp is counted in seconds from 1970-01-01 00:00:00, so a timestamp
                // of 86400 gives a DATE-OBS of 1970-01-02T00:00:00.
                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                dt = dt.AddSeconds((double)dataInfo.timestamp);
                header.date_obs = dt.ToString("yyyy-MM-ddTHH:mm:ss");
                // DATE-END is DATE-OBS plus the shutter time: with the example above and a 30 s
                // shutter it becomes 1970-01-02T00:00:30.
                dt = dt.AddSeconds((double)dataInfo.shutter);
                header.date_end = dt.ToString("yyyy-MM-ddTHH:mm:ss");

                // The CFA pattern code from the decoder is also stored as text in comment2, so it
                // can be read back from the header later.
                uint filter = dataInfo.filters;
                string modele = new string(dataInfo.model).TrimEnd('\x0');
                int tc = 0;
                // tc is 1 for exactly three model strings and 0 for every other camera; the model
                // must match exactly after NUL trimming, including case and spacing.
                if (modele == "EOS 5D Mark II" || modele == "EOS 60D" || modele == "EOS 600D") tc = 1;

                // A false result from cfa2rgb is reported as an unknown CFA type and makes the
                // whole load fail, even though the RAW data was read.
                if (!cfa2rgb(path, ref buffer, filter, tc, header))
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Type CFA inconnu.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("Unknow CFA type.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            else
            {
                // Reached when fileRaw2Cfa returned a negative value; buffer.pic is left as the
                // decoder set it.
                if (Global.LANGUE == "FR") MessageBox.Show("Impossible de lire l'image RAW " + nom, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else MessageBox.Show("Unable to read RAW image " + nom, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Batch form of the RAW loader: it reads path + nom_in into a local buffer, runs cfa2rgb,
        /// writes the result to path + nom_out + Global.FITS and appends the output name to txtOut.
        /// </summary>
        public bool LoadImageRaw2(string path, string nom_in, string nom_out, ref FITS_2D header, TextBox txtOut)
        {
            // The names are joined with no separator, so path must already end with a directory
            // separator, for example "C:\data\" + "img01.cr2".
            string nom = path + nom_in;

            // test existence fichier
            if (!File.Exists(nom))
            {
                if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + nom + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else MessageBox.Show("File " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // lecture
            IMAGE buffer = new IMAGE();
            // The buffer is local and starts with no pixel array; fileRaw2Cfa supplies it through
            // the out parameter.
            buffer.pic = null;
            LIBDCRAW.Libdcraw32 lib32 = new LIBDCRAW.Libdcraw32();
            LIBDCRAW.Libdcraw64 lib64 = new LIBDCRAW.Libdcraw64();
            LIBDCRAW.DataInfo dataInfo;
            dataInfo = new LIBDCRAW.DataInfo();
            int retVal = 0;
            if (IntPtr.Size == 4) lib32.getDLLVersion();
            else lib64.getDLLVersion();

            if (IntPtr.Size == 4) retVal = lib32.fileRaw2Cfa(nom, ref dataInfo, out buffer.pic);
            else retVal = lib64.fileRaw2Cfa(nom, ref dataInfo, out buffer.pic);

            if (retVal >= 0)
            {
                buffer.imax = dataInfo.width;
                buffer.jmax = dataInfo.height;
                buffer.jd = 0.0;
                buffer.exposure = 0.0;
                // The remaining buffer fields are given fixed values because this buffer is new
                // and is written straight to disk, unlike the caller-owned buffer in LoadImageRaw.
                buffer.sh = 4096;
                buffer.sb = 0;
                buffer.date = null;

                header.bin1 = 1;
                header.bin2 = 1;
                header.bitpix = 16;
                header.bscale = 1.0;
                header.bzero = 32768.0;

                header.exptime = (int)(10000.0 * dataInfo.shutter) / 10000.0;
                header.naxis = 2;
                header.naxis1 = dataInfo.width;
                header.naxis2 = dataInfo.height;
                header.objname = "";
                header.observer = "";
                header.comment1 = new string(dataInfo.make).TrimEnd('\x0') + " " + new string(dataInfo.model).TrimEnd('\x0') + ", ISO=" + dataInfo.iso_speed.ToString();
                header.comment2 = dataInfo.filters.ToString();
                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                dt = dt.AddSeconds((double)dataInfo.timestamp);
                header.date_obs = dt.ToString("yyyy-MM-ddTHH:mm:ss");
                dt = dt.AddSeconds((double)dataInfo.shutter);
                header.date_end = dt.ToString("yyyy-MM-ddTHH:mm:ss");

                uint filter = dataInfo.filters;
                string modele = new string(dataInfo.model).TrimEnd('\x0');
                int tc = 0;
                if (modele == "EOS 5D Mark II" || modele == "EOS 60D" || modele == "EOS 600D") tc = 1;

                // cfa2rgb receives path as its folder argument, the same folder that the output
                // file name is built from.
                if (!cfa2rgb(path, ref buffer, filter, tc, header))
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Type CFA inconnu.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("Unknow CFA type.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                          
                // The output name is path, then nom_out, then the extension held in Global.FITS;
                // an existing file of that name is handled by writeFits32.
                string nom2 = path + nom_out + Global.FITS;

                // Ecriture fichier résultat
                if (!writeFits32(nom2, buffer, header)) return false;
                // Both language branches append the same line, "---> " followed by the output file
                // name.
                if(Global.LANGUE=="FR") txtOut.Text = txtOut.Text + "---> " + nom2 + Environment.NewLine;
                else txtOut.Text = txtOut.Text + "---> " + nom2 + Environment.NewLine;
                // Moving the caret to the end and scrolling keeps the newest line visible as names
                // accumulate.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                // DoEvents processes pending window messages so the text box repaints while this
                // method runs on the UI thread.
                Application.DoEvents();
            }
            else
            {
                if (Global.LANGUE == "FR") MessageBox.Show("Impossible de lire l'image RAW " + nom, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else MessageBox.Show("Unable to read RAW image " + nom, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as LoadImageRaw2 except that nom_in is already a full file name; path is used only
        /// for cfa2rgb and for the output name.
        /// </summary>
        public bool LoadImageRaw3(string path, string nom_in, string nom_out, ref FITS_2D header, TextBox txtOut)
        {
            // No path prefix is added here, unlike LoadImageRaw2.
            string nom = nom_in;

            // test existence fichier
            if (!File.Exists(nom))
            {
                if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + nom + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else MessageBox.Show("File " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // lecture
            IMAGE buffer = new IMAGE();
            buffer.pic = null;
            LIBDCRAW.Libdcraw32 lib32 = new LIBDCRAW.Libdcraw32();
            LIBDCRAW.Libdcraw64 lib64 = new LIBDCRAW.Libdcraw64();
            LIBDCRAW.DataInfo dataInfo;
            dataInfo = new LIBDCRAW.DataInfo();
            int retVal = 0;
            if (IntPtr.Size == 4) lib32.getDLLVersion();
            else lib64.getDLLVersion();

            if (IntPtr.Size == 4) retVal = lib32.fileRaw2Cfa(nom, ref dataInfo, out buffer.pic);
            else retVal = lib64.fileRaw2Cfa(nom, ref dataInfo, out buffer.pic);

            if (retVal >= 0)
            {
                buffer.imax = dataInfo.width;
                buffer.jmax = dataInfo.height;
                buffer.jd = 0.0;
                buffer.exposure = 0.0;
                buffer.sh = 4096;
                buffer.sb = 0;
                buffer.date = null;

                header.bin1 = 1;
                header.bin2 = 1;
                header.bitpix = 16;
                header.bscale = 1.0;
                header.bzero = 32768.0;

                header.exptime = (int)(10000.0 * dataInfo.shutter) / 10000.0;
                header.naxis = 2;
                header.naxis1 = dataInfo.width;
                header.naxis2 = dataInfo.height;
                header.objname = "";
                header.observer = "";
                header.comment1 = new string(dataInfo.make).TrimEnd('\x0') + " " + new string(dataInfo.model).TrimEnd('\x0') + ", ISO=" + dataInfo.iso_speed.ToString();
                header.comment2 = dataInfo.filters.ToString();
                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                dt = dt.AddSeconds((double)dataInfo.timestamp);
                header.date_obs = dt.ToString("yyyy-MM-ddTHH:mm:ss");
                dt = dt.AddSeconds((double)dataInfo.shutter);
                header.date_end = dt.ToString("yyyy-MM-ddTHH:mm:ss");

                uint filter = dataInfo.filters;
                string modele = new string(dataInfo.model).TrimEnd('\x0');
                int tc = 0;
                if (modele == "EOS 5D Mark II" || modele == "EOS 60D" || modele == "EOS 600D") tc = 1;

                if (!cfa2rgb(path, ref buffer, filter, tc, header))
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Type CFA inconnu.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("Unknow CFA type.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // The output still goes into path even when nom_in points to another folder.
                string nom2 = path + nom_out + Global.FITS;

                // Ecriture fichier résultat
                if (!writeFits32(nom2, buffer, header)) return false;
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "---> " + nom2 + Environment.NewLine;
                else txtOut.Text = txtOut.Text + "---> " + nom2 + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            else
            {
                if (Global.LANGUE == "FR") MessageBox.Show("Impossible de lire l'image RAW " + nom, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else MessageBox.Show("Unable to read RAW image " + nom, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Variant that passes path, nom_out, index and txtOut to cfa2rgb3 and writes no file
        /// itself; any output and logging after decoding happen inside cfa2rgb3.
        /// </summary>
        public bool LoadImageRaw4(string path, string nom_in, string nom_out, int index, ref FITS_2D header, TextBox txtOut)
        {
            // nom_in is used as a full file name, as in LoadImageRaw3.
            string nom = nom_in;

            // test existence fichier
            if (!File.Exists(nom))
            {
                if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + nom + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else MessageBox.Show("File " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // lecture
            IMAGE buffer = new IMAGE();
            buffer.pic = null;
            LIBDCRAW.Libdcraw32 lib32 = new LIBDCRAW.Libdcraw32();
            LIBDCRAW.Libdcraw64 lib64 = new LIBDCRAW.Libdcraw64();
            LIBDCRAW.DataInfo dataInfo;
            dataInfo = new LIBDCRAW.DataInfo();
            int retVal = 0;
            if (IntPtr.Size == 4) lib32.getDLLVersion();
            else lib64.getDLLVersion();

            if (IntPtr.Size == 4) retVal = lib32.fileRaw2Cfa(nom, ref dataInfo, out buffer.pic);
            else retVal = lib64.fileRaw2Cfa(nom, ref dataInfo, out buffer.pic);

            if (retVal >= 0)
            {
                buffer.imax = dataInfo.width;
                buffer.jmax = dataInfo.height;
                buffer.jd = 0.0;
                buffer.exposure = 0.0;
                buffer.sh = 4096;
                buffer.sb = 0;
                buffer.date = null;

                header.bin1 = 1;
                header.bin2 = 1;
                header.bitpix = 16;
                header.bscale = 1.0;
                header.bzero = 32768.0;

                header.exptime = (int)(10000.0 * dataInfo.shutter) / 10000.0;
                header.naxis = 2;
                header.naxis1 = dataInfo.width;
                header.naxis2 = dataInfo.height;
                header.objname = "";
                header.observer = "";
                header.comment1 = new string(dataInfo.make).TrimEnd('\x0') + " " + new string(dataInfo.model).TrimEnd('\x0') + ", ISO=" + dataInfo.iso_speed.ToString();
                header.comment2 = dataInfo.filters.ToString();
                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                dt = dt.AddSeconds((double)dataInfo.timestamp);
                header.date_obs = dt.ToString("yyyy-MM-ddTHH:mm:ss");
                dt = dt.AddSeconds((double)dataInfo.shutter);
                header.date_end = dt.ToString("yyyy-MM-ddTHH:mm:ss");

                uint filter = dataInfo.filters;
                string modele = new string(dataInfo.model).TrimEnd('\x0');
                int tc = 0;
                if (modele == "EOS 5D Mark II" || modele == "EOS 60D" || modele == "EOS 600D") tc = 1;

                // A false result from cfa2rgb3 is reported as an unknown CFA type, the same as for
                // cfa2rgb.
                if (!cfa2rgb3(path, nom_out, index, ref buffer, filter, tc, header, txtOut))
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Type CFA inconnu.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("Unknow CFA type.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            else
            {
                if (Global.LANGUE == "FR") MessageBox.Show("Impossible de lire l'image RAW " + nom, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else MessageBox.Show("Unable to read RAW image " + nom, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Variant that skips CFA processing: the pixel data from fileRaw2Cfa is written to path +
        /// nom_out + Global.FITS as it was read, with the same header fields as the other RAW
        /// loaders.
        /// </summary>
        public bool LoadImageRaw5(string path, string nom_in, string nom_out, ref FITS_2D header, TextBox txtOut)
        {
            // nom_in is used as a full file name, as in LoadImageRaw3 and LoadImageRaw4.
            string nom = nom_in;

            // test existence fichier
            if (!File.Exists(nom))
            {
                if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + nom + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else MessageBox.Show("File " + nom + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // lecture
            IMAGE buffer = new IMAGE();
            buffer.pic = null;
            LIBDCRAW.Libdcraw32 lib32 = new LIBDCRAW.Libdcraw32();
            LIBDCRAW.Libdcraw64 lib64 = new LIBDCRAW.Libdcraw64();
            LIBDCRAW.DataInfo dataInfo;
            dataInfo = new LIBDCRAW.DataInfo();
            int retVal = 0;
            if (IntPtr.Size == 4) lib32.getDLLVersion();
            else lib64.getDLLVersion();

            if (IntPtr.Size == 4) retVal = lib32.fileRaw2Cfa(nom, ref dataInfo, out buffer.pic);
            else retVal = lib64.fileRaw2Cfa(nom, ref dataInfo, out buffer.pic);

            if (retVal >= 0)
            {
                buffer.imax = dataInfo.width;
                buffer.jmax = dataInfo.height;
                buffer.jd = 0.0;
                buffer.exposure = 0.0;
                buffer.sh = 4096;
                buffer.sb = 0;
                buffer.date = null;

                header.bin1 = 1;
                header.bin2 = 1;
                header.bitpix = 16;
                header.bscale = 1.0;
                header.bzero = 32768.0;

                header.exptime = (int)(10000.0 * dataInfo.shutter) / 10000.0;
                header.naxis = 2;
                header.naxis1 = dataInfo.width;
                header.naxis2 = dataInfo.height;
                header.objname = "";
                header.observer = "";
                header.comment1 = new string(dataInfo.make).TrimEnd('\x0') + " " + new string(dataInfo.model).TrimEnd('\x0') + ", ISO=" + dataInfo.iso_speed.ToString();
                header.comment2 = dataInfo.filters.ToString();
                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                dt = dt.AddSeconds((double)dataInfo.timestamp);
                header.date_obs = dt.ToString("yyyy-MM-ddTHH:mm:ss");
                dt = dt.AddSeconds((double)dataInfo.shutter);
                header.date_end = dt.ToString("yyyy-MM-ddTHH:mm:ss");

                // No filter code or model check is done here because no CFA conversion follows;
                // comment2 still records the filter code.
                string nom2 = path + nom_out + Global.FITS;

                // Ecriture fichier résultat
                if (!writeFits32(nom2, buffer, header)) return false;
                if (Global.LANGUE == "FR") txtOut.Text = txtOut.Text + "---> " + nom2 + Environment.NewLine;
                else txtOut.Text = txtOut.Text + "---> " + nom2 + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                // Lets the log text box repaint before control returns, as in the other batch
                // variants.
                Application.DoEvents();
            }
            else
            {
                if (Global.LANGUE == "FR") MessageBox.Show("Impossible de lire l'image RAW " + nom, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else MessageBox.Show("Unable to read RAW image " + nom, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }


    } // fin class
}
