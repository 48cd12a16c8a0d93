/*
 * Splits camera sensor mosaics into four half-size sub-images, one for each position in a 2x2
 * cell, and writes them as FITS files. Raw camera files are decoded through a native library
 * chosen by process bitness; the full mosaic and its four planes are then written. Numbered FITS
 * series are split frame by frame, and one variant also builds a per-frame sum of the four planes
 * and a running sum over all frames. Other routines re-save a numbered series at 16 bits, or walk
 * wavelength folders, average a pixel window in each plane and append one line per wavelength to
 * four data files. All of them update the caller's FITS header by reference, log each output path
 * to a text box and stop with false at the first missing file, failed read or failed write.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace dalsavan
{
    partial class FileIO
    {
        /// <summary>
        /// Decodes one raw camera file and writes its whole mosaic as "_R", then the four half-size
        /// planes as "_C1" to "_C4", all with the caller's header. A missing or undecodable file
        /// shows a message box and returns false. A failed write returns false with no message, and
        /// any files written before it stay on disk.
        /// </summary>
        public bool LoadImageRaw_SplitCFA(string path, string nom_in, string nom_out, ref FITS_2D header, TextBox txtOut)
        {
            // path and nom_in are joined directly, so path must already end with a separator.
            string name = path + nom_in;

            if (!File.Exists(name))
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Le fichier " + name + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("File " + name + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            IMAGE image = new IMAGE();
            image.pic = null;

            // Both wrappers are created, but only the one matching IntPtr.Size is called: 4 bytes
            // means a 32-bit process, and any other size uses the 64-bit library.
            LIBDCRAW.Libdcraw32 Libdcraw32 = new LIBDCRAW.Libdcraw32();
            LIBDCRAW.Libdcraw64 Libdcraw64 = new LIBDCRAW.Libdcraw64();
            LIBDCRAW.DataInfo info = new LIBDCRAW.DataInfo();
            int result = 0;
            if (IntPtr.Size == 4)
                Libdcraw32.getDLLVersion();
            else
                Libdcraw64.getDLLVersion();
            // fileRaw2Cfa fills info and returns the sensor samples in image.pic. The code below
            // reads them row by row, width*height in all. A negative result means the file could
            // not be decoded.
            if (IntPtr.Size == 4)
                result = Libdcraw32.fileRaw2Cfa(name, ref info, out image.pic);
            else
                result = Libdcraw64.fileRaw2Cfa(name, ref info, out image.pic);
            if (result >= 0)
            {
                // Width and height come from the decoder, not the caller, and drive every index
                // below: sample (i, j) sits at i + j * imax.
                int imax = image.imax = info.width;
                int jmax = image.jmax = info.height;

                image.jd = 0.0;
                image.exposure = 0.0;
                image.sh = 4096;
                image.sb = 0;
                image.date = null;

                // These fields are written into the caller's header, which is passed by ref and
                // keeps them after return. bitpix 16 with bzero 32768 is the FITS way of recording
                // unsigned 16-bit samples.
                header.bin1 = 1;
                header.bin2 = 1;
                header.bitpix = 16;
                header.bscale = 1.0;
                header.bzero = 32768;
                // Truncates the shutter time to four decimals: 0.033333 s gives 333.33, which is
                // cast to 333 and divided back to 0.0333.
                header.exptime = (int)(10000.0 * info.shutter) / 10000.0;
                header.naxis = 2;
                header.naxis1 = info.width;
                header.naxis2 = info.height;
                header.objname = "";
                header.observer = "";
                // make and model arrive as char arrays padded with NUL characters, which TrimEnd
                // strips before they are joined.
                header.comment1 = new String(info.make).TrimEnd('\0') + " " + new String(info.model).TrimEnd('\0') + ", ISO=" + info.iso_speed;
                header.comment2 = info.filters.ToString();

                // The decoder timestamp counts seconds from 1970-01-01. The end time is that start
                // plus the shutter duration, so a 30 s exposure starting at 22:00:00 ends at
                // 22:00:30.
                DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                dateTime = dateTime.AddSeconds((double)info.timestamp);
                header.date_obs = dateTime.ToString("yyyy-MM-ddTHH:mm:ss");

                dateTime = dateTime.AddSeconds(info.shutter);
                header.date_end = dateTime.ToString("yyyy-MM-ddTHH:mm:ss");

                // The full mosaic is written before naxis1 and naxis2 are halved below, so "_R"
                // carries the full dimensions and every "_C" file the half ones.
                string name_fits = path + nom_out + "_R" + Global.FITS;
                if (!writeFits32(name_fits, image, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "---> " + name_fits + Environment.NewLine;
                else
                    txtOut.Text += "---> " + name_fits + Environment.NewLine;
                // Moving the caret to the end and scrolling keeps the newest line visible.
                // DoEvents lets the form repaint while the work continues on the UI thread.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Integer halving: a 6 by 4 mosaic gives 3 by 2 planes of 6 samples each.
                int imax2 = image.imax / 2;
                int jmax2 = image.jmax / 2;
                // One plane buffer serves all four planes. Each copy loop rewrites every slot from
                // k = 0 before its write, so no clearing is needed between them.
                IMAGE image2 = new IMAGE();
                image2.pic = new int[imax2 * jmax2];
                image2.imax = imax2;
                image2.jmax = jmax2;
                image2.jd = 0.0;
                image2.exposure = 0.0;
                image2.sh = 4096;
                image2.sb = 0;
                image2.date = null;

                header.naxis1 = imax2;
                header.naxis2 = jmax2;

                // C1 takes even rows and even columns. For a mosaic 6 wide, k = 0, 1, 2 read
                // indices 0, 2, 4 and k = 3, 4, 5 read row 2 at 12, 14, 16.
                int k = 0;
                for (int j = 0; j < jmax; j += 2)
                    for (int i = 0; i < imax; i += 2)
                    {
                        int ind = i + j * imax;
                        image2.pic[k] = image.pic[ind];
                        k++;
                    }

                name_fits = path + nom_out + "_C1" + Global.FITS;
                if (!writeFits32(name_fits, image2, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "---> " + name_fits + Environment.NewLine;
                else
                    txtOut.Text += "---> " + name_fits + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // C2 keeps even rows but starts at column 1, so in the 6-wide example it reads
                // indices 1, 3, 5, 13, 15, 17.
                k = 0;
                for (int j = 0; j < jmax; j += 2)
                    for (int i = 1; i < imax; i += 2)
                    {
                        int ind = i + j * imax;
                        image2.pic[k] = image.pic[ind];
                        k++;
                    }

                name_fits = path + nom_out + "_C2" + Global.FITS;
                if (!writeFits32(name_fits, image2, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "---> " + name_fits + Environment.NewLine;
                else
                    txtOut.Text += "---> " + name_fits + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // C3 starts at row 1, column 0: indices 6, 8, 10, 18, 20, 22 in the same example.
                k = 0;
                for (int j = 1; j < jmax; j += 2)
                    for (int i = 0; i < imax; i += 2)
                    {
                        int ind = i + j * imax;
                        image2.pic[k] = image.pic[ind];
                        k++;
                    }

                name_fits = path + nom_out + "_C3" + Global.FITS;
                if (!writeFits32(name_fits, image2, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "---> " + name_fits + Environment.NewLine;
                else
                    txtOut.Text += "---> " + name_fits + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // C4 takes odd rows and odd columns, indices 7, 9, 11, 19, 21, 23, which completes
                // the four positions of each 2x2 cell.
                k = 0;
                for (int j = 1; j < jmax; j += 2)
                    for (int i = 1; i < imax; i += 2)
                    {
                        int ind = i + j * imax;
                        image2.pic[k] = image.pic[ind];
                        k++;
                    }

                name_fits = path + nom_out + "_C4" + Global.FITS;
                if (!writeFits32(name_fits, image2, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "---> " + name_fits + Environment.NewLine;
                else
                    txtOut.Text += "---> " + name_fits + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            else
            {
                // Nothing has been written on this path, so a failed decode leaves no output
                // files.
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Impossible de lire l'image RAW " + name, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("Unable to read RAW image " + name, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Splits a FITS series named nom_in plus 1..nombre into four planes per frame, written as
        /// nom_out plus "_C1-n" through "_C4-n". Only the first file is checked up front. A later
        /// file that is missing or unreadable ends the run when LoadImage returns false, and
        /// earlier frames stay written. With nombre at zero or below, the loop never runs and the
        /// method returns true.
        /// </summary>
        public bool splitcfa(string path, string nom_in, string nom_out, int nombre, ref FITS_2D header, TextBox txtOut)
        {
            string name = path + nom_in + "1" + Global.FITS;
            if (!File.Exists(name))
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Le fichier " + name + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("File " + name + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // One IMAGE is reused for every frame. Its fields other than pic are reset on each
            // pass before LoadImage is called.
            IMAGE image = new IMAGE();
            image.pic = null;
            for (int n = 1; n <= nombre; n++)
            {
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0.0;
                image.exposure = 0.0;
                image.sh = 4095;
                image.sb = 0;

                // The frame number is appended without padding, so frame 12 is read from nom_in +
                // "12" + the FITS extension.
                name = path + nom_in + n + Global.FITS;
                if (!LoadImage(name, ref image, ref header))
                    return false;

                // Dimensions are read again for each frame, so frames of different sizes each get
                // their own plane size and header axes.
                int imax = image.imax;
                int jmax = image.jmax;
                int imax2 = image.imax / 2;
                int jmax2 = image.jmax / 2;
                IMAGE image2 = new IMAGE();
                image2.pic = new int[imax2 * jmax2];
                image2.imax = imax2;
                image2.jmax = jmax2;
                image2.jd = 0.0;
                // The plane keeps the frame's exposure, while its date is left null.
                image2.exposure = image.exposure;
                image2.sh = 4096;
                image2.sb = 0;
                image2.date = null;

                // Writes halved dimensions into the caller's header, so after return it holds the
                // last frame's halved axes.
                header.naxis1 = imax2;
                header.naxis2 = jmax2;

                // The four loops follow the same parity pattern as the raw split: C1 even row and
                // even column, C2 even/odd, C3 odd/even, C4 odd/odd.
                int k = 0;
                for (int j = 0; j < jmax; j += 2)
                    for (int i = 0; i < imax; i += 2)
                    {
                        int ind = i + j * imax;
                        image2.pic[k] = image.pic[ind];
                        k++;
                    }

                string name2 = path + nom_out + "_C1-" + n + Global.FITS;
                if (!writeFits32(name2, image2, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                else
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                k = 0;
                for (int j = 0; j < jmax; j += 2)
                    for (int i = 1; i < imax; i += 2)
                    {
                        int ind = i + j * imax;
                        image2.pic[k] = image.pic[ind];
                        k++;
                    }

                name2 = path + nom_out + "_C2-" + n + Global.FITS;
                if (!writeFits32(name2, image2, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                else
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                k = 0;
                for (int j = 1; j < jmax; j += 2)
                    for (int i = 0; i < imax; i += 2)
                    {
                        int ind = i + j * imax;
                        image2.pic[k] = image.pic[ind];
                        k++;
                    }

                name2 = path + nom_out + "_C3-" + n + Global.FITS;
                if (!writeFits32(name2, image2, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                else
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                k = 0;
                for (int j = 1; j < jmax; j += 2)
                    for (int i = 1; i < imax; i += 2)
                    {
                        int ind = i + j * imax;
                        image2.pic[k] = image.pic[ind];
                        k++;
                    }

                name2 = path + nom_out + "_C4-" + n + Global.FITS;
                if (!writeFits32(name2, image2, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                else
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }

            return true;
        }

        /// <summary>
        /// For each frame, writes the four planes under four separate names, then a fusion image
        /// that adds that frame's four planes. After the loop it writes one sum image that adds
        /// every plane of every frame. The running sum is sized from frame 1, so every frame must
        /// have frame 1's dimensions.
        /// </summary>
        public bool splitcfa2(string path, string nom_in, string nom_out1, string nom_out2, string nom_out3, string nom_out4, string nom_fusion, string nom_somme,
                                int nombre, ref FITS_2D header, TextBox txtOut)
        {
            string name = path + nom_in + "1" + Global.FITS;
            if (!File.Exists(name))
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Le fichier " + name + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("File " + name + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            IMAGE image = new IMAGE();
            image.pic = null;

            image.date = null;
            image.imax = 0;
            image.jmax = 0;
            image.jd = 0.0;
            image.exposure = 0.0;
            image.sh = 4095;
            image.sb = 0;

            // Frame 1 is loaded here only to size the running sum; the loop loads it again at n =
            // 1.
            name = path + nom_in + "1" + Global.FITS;
            txtOut.Text += name + Environment.NewLine;
            if (!LoadImage(name, ref image, ref header))
                return false;

            int imax = image.imax;
            int jmax = image.jmax;

            int imax2 = image.imax / 2;
            int jmax2 = image.jmax / 2;
            // image3 is the running sum over all frames. A new int array starts zeroed, so the +=
            // below starts from zero.
            IMAGE image3 = new IMAGE();
            image3.pic = new int[imax2 * jmax2];
            image3.imax = imax2;
            image3.jmax = jmax2;
            image3.jd = 0.0;
            image3.exposure = 0.0;
            image3.sh = 4096;
            image3.sb = 0;
            image3.date = null;

            for (int n = 1; n <= nombre; n++)
            {
                name = path + nom_in + n + Global.FITS;
                txtOut.Text += name + Environment.NewLine;
                if (!LoadImage(name, ref image, ref header))
                    return false;

                // Exposures add up over the series, so three 30 s frames give 90 s for the sum
                // file. The sum's date is the first frame's.
                image3.exposure += image.exposure;
                if (n == 1)
                    image3.date = image.date;

                imax = image.imax;
                jmax = image.jmax;
                imax2 = image.imax / 2;
                jmax2 = image.jmax / 2;

                // image1 is the per-frame fusion and image2 the single plane being written. Both
                // are allocated anew for each frame.
                IMAGE image1 = new IMAGE();
                image1.pic = new int[imax2 * jmax2];
                image1.imax = imax2;
                image1.jmax = jmax2;
                image1.jd = 0.0;
                image1.exposure = image.exposure;
                image1.sh = 4096;
                image1.sb = 0;
                image1.date = image.date;

                IMAGE image2 = new IMAGE();
                image2.pic = new int[imax2 * jmax2];
                image2.imax = imax2;
                image2.jmax = jmax2;
                image2.jd = 0.0;
                image2.exposure = image.exposure;
                image2.sh = 4096;
                image2.sb = 0;
                image2.date = image.date;

                header.naxis1 = imax2;
                header.naxis2 = jmax2;

                // In this first pass image1 is assigned rather than added, which starts the
                // per-frame sum; the next three passes add to it. A 2x2 cell holding 10, 20, 30,
                // 40 gives image1 100 at that slot, and three such frames would give image3 300.
                int k = 0;
                for (int j = 0; j < jmax; j += 2)
                    for (int i = 0; i < imax; i += 2)
                    {
                        int ind = i + j * imax;
                        image2.pic[k] = image.pic[ind];
                        image1.pic[k] = image.pic[ind];
                        image3.pic[k] += image.pic[ind];
                        k++;
                    }

                // Output names are nom_outX + frame number with no separator, so nom_out1 "r" and
                // frame 3 give "r3".
                string name2 = path + nom_out1 + n + Global.FITS;
                if (!writeFits32(name2, image2, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                else
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                k = 0;
                for (int j = 0; j < jmax; j += 2)
                    for (int i = 1; i < imax; i += 2)
                    {
                        int ind = i + j * imax;
                        image2.pic[k] = image.pic[ind];
                        image1.pic[k] += image.pic[ind];
                        image3.pic[k] += image.pic[ind];
                        k++;
                    }

                name2 = path + nom_out2 + n + Global.FITS;
                if (!writeFits32(name2, image2, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                else
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                k = 0;
                for (int j = 1; j < jmax; j += 2)
                    for (int i = 0; i < imax; i += 2)
                    {
                        int ind = i + j * imax;
                        image2.pic[k] = image.pic[ind];
                        image1.pic[k] += image.pic[ind];
                        image3.pic[k] += image.pic[ind];
                        k++;
                    }

                name2 = path + nom_out3 + n + Global.FITS;
                if (!writeFits32(name2, image2, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                else
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                k = 0;
                for (int j = 1; j < jmax; j += 2)
                    for (int i = 1; i < imax; i += 2)
                    {
                        int ind = i + j * imax;
                        image2.pic[k] = image.pic[ind];
                        image1.pic[k] += image.pic[ind];
                        image3.pic[k] += image.pic[ind];
                        k++;
                    }

                name2 = path + nom_out4 + n + Global.FITS;
                if (!writeFits32(name2, image2, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                else
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The fusion image is written only after all four passes have added into it.
                name2 = path + nom_fusion + n + Global.FITS;
                if (!writeFits32(name2, image1, header))
                    return false;

                if (Global.LANGUE == "FR")
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                else
                    txtOut.Text += "---> " + name2 + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }

            // exptime and date_obs are set to the sum's totals before the sum is written. naxis
            // still holds the last frame's halved size, which matches the sum only when every
            // frame shares frame 1's size.
            header.exptime = image3.exposure;
            header.date_obs = image3.date;
            string name3 = path + nom_somme + Global.FITS;
            if (!writeFits32(name3, image3, header))
                return false;

            if (Global.LANGUE == "FR")
                txtOut.Text += "---> " + name3 + Environment.NewLine;
            else
                txtOut.Text += "---> " + name3 + Environment.NewLine;
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            txtOut.Text += "Ok" + Environment.NewLine;
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();

            return true;
        }

        /// <summary>
        /// Reads each numbered FITS file and writes it again through writeFits16, keeping the same
        /// number in the output name. zzero is false for every frame.
        /// </summary>
        public bool _32to16(string path, string nom_in, string nom_out, int nombre, ref FITS_2D header, TextBox txtOut)
        {
            bool zzero = false;

            for (int n = 1; n <= nombre; n++)
            {
                String name = path + nom_in + n + Global.FITS;
                // A fresh IMAGE is made for each frame, unlike splitcfa, so no pic array is
                // carried from one frame to the next.
                IMAGE image = new IMAGE();
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0.0;
                image.exposure = 0.0;
                image.sh = 4095;
                image.sb = 0;

                if (!LoadImage(name, ref image, ref header))
                    return false;

                String name2 = path + nom_out + n + Global.FITS;
                if (!writeFits16(name2, image, header, zzero))
                    return false;
                // "\r\n" here is the same sequence Environment.NewLine gives on Windows.
                txtOut.Text = txtOut.Text + name + " ----> " + name2 + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }

            return true;
        }

        /// <summary>
        /// Walks wavelength folders from 400 to 760 in steps of 8 under "coin_droit" and decodes
        /// one raw file per folder. Each file is split into four planes, and a fixed rectangular
        /// window is averaged in each plane. Each result is appended as "wavelength*10 value" to
        /// sp_c1..sp_c4.dat. The four writers stay open for the whole walk and are closed on every
        /// return path.
        /// </summary>
        public bool job_reduc_spectro(string path, ref FITS_2D header, TextBox txtOut)
        {
            int n = 1;

            StreamWriter fic1 = new StreamWriter(path + "coin_droit\\sp_c1.dat");
            StreamWriter fic2 = new StreamWriter(path + "coin_droit\\sp_c2.dat");
            StreamWriter fic3 = new StreamWriter(path + "coin_droit\\sp_c3.dat");
            StreamWriter fic4 = new StreamWriter(path + "coin_droit\\sp_c4.dat");
            string txt;
            // 400 to 760 in steps of 8 gives 46 folders. n runs 1, 6, 11, ... up to 1 + 5*45 =
            // 226, so the first folder reads file 1 and the last reads file 226.
            for (int wl = 400; wl <= 760; wl += 8)
            {
                string chaine = "";
                // Pads n to four digits: 6 gives "0006" and 226 gives "0226". From 1000 up chaine
                // would stay empty, but n never passes 226 here.
                if (n < 10)
                    chaine = "000" + n;
                else if (n < 100)
                    chaine = "00" + n;
                else if (n < 1000)
                    chaine = "0" + n;
                // For wl 408 and n 6 this is path + "coin_droit\408\VP1_0006.CR2".
                string name = path + "coin_droit\\" + wl + "\\VP1_" + chaine + ".CR2";
                if (!File.Exists(name))
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Le fichier " + name + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("File " + name + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // All four writers are closed before the early return, so the data files are
                    // released even though the walk is incomplete.
                    fic1.Close(); fic2.Close(); fic3.Close(); fic4.Close();
                    return false;
                }

                IMAGE image = new IMAGE();
                image.pic = null;

                LIBDCRAW.Libdcraw32 Libdcraw32 = new LIBDCRAW.Libdcraw32();
                LIBDCRAW.Libdcraw64 Libdcraw64 = new LIBDCRAW.Libdcraw64();
                LIBDCRAW.DataInfo info = new LIBDCRAW.DataInfo();
                int result = 0;
                if (IntPtr.Size == 4)
                    Libdcraw32.getDLLVersion();
                else
                    Libdcraw64.getDLLVersion();
                if (IntPtr.Size == 4)
                    result = Libdcraw32.fileRaw2Cfa(name, ref info, out image.pic);
                else
                    result = Libdcraw64.fileRaw2Cfa(name, ref info, out image.pic);
                if (result >= 0)
                {
                    int imax = image.imax = info.width;
                    int jmax = image.jmax = info.height;

                    image.jd = 0.0;
                    image.exposure = 0.0;
                    image.sh = 4096;
                    image.sb = 0;
                    image.date = null;

                    header.bin1 = 1;
                    header.bin2 = 1;
                    header.bitpix = 16;
                    header.bscale = 1.0;
                    header.bzero = 32768;
                    header.exptime = (int)(10000.0 * info.shutter) / 10000.0;
                    header.naxis = 2;
                    header.naxis1 = info.width;
                    header.naxis2 = info.height;
                    header.objname = "";
                    header.observer = "";
                    header.comment1 = new String(info.make).TrimEnd('\0') + " " + new String(info.model).TrimEnd('\0') + ", ISO=" + info.iso_speed;
                    header.comment2 = info.filters.ToString();

                    DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                    dateTime = dateTime.AddSeconds((double)info.timestamp);
                    header.date_obs = dateTime.ToString("yyyy-MM-ddTHH:mm:ss");

                    dateTime = dateTime.AddSeconds(info.shutter);
                    header.date_end = dateTime.ToString("yyyy-MM-ddTHH:mm:ss");

                    // The log line marks which raw file the following four plane values belong to.
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Image : " + name + Environment.NewLine;
                    else
                        txtOut.Text += "Image: " + name + Environment.NewLine;
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    int imax2 = image.imax / 2;
                    int jmax2 = image.jmax / 2;
                    IMAGE image2 = new IMAGE();
                    // One plane buffer is reused for all four planes of this file; each copy loop
                    // overwrites every slot before the window is read.
                    image2.pic = new int[imax2 * jmax2];
                    image2.imax = imax2;
                    image2.jmax = jmax2;
                    image2.jd = 0.0;
                    image2.exposure = 0.0;
                    image2.sh = 4096;
                    image2.sb = 0;
                    image2.date = null;

                    header.naxis1 = imax2;
                    header.naxis2 = jmax2;

                    // Window bounds are in half-size plane coordinates: columns X1 to X2-1 (66
                    // columns) and rows Y1 to Y2 inclusive (72 rows), 4752 samples in all. The
                    // plane must be at least X2 wide and Y2+1 tall for the indexing below to stay
                    // inside the array.
                    int X1 = 2626, X2 = 2692, Y1 = 335, Y2 = 406;
                    // RECUPERATION C1
                    int k = 0;
                    for (int j = 0; j < jmax; j += 2)
                        for (int i = 0; i < imax; i += 2)
                        {
                            int ind = i + j * imax;
                            image2.pic[k] = image.pic[ind];
                            k++;
                        }

                    // Adds each sample minus 2048 over the window, then divides by Nr. Nr starts
                    // at 1 and gains one per sample, so the divisor here is 4753.
                    double Median = 0;
                    int Nr = 1;
                    for (int j = Y1; j <= Y2; j++)
                        for (int i = X1; i < X2; i++)
                        {
                            // Indexed with imax2 because the window is read from the half-size
                            // plane, not the full mosaic.
                            int ind = i + j * imax2;
                            Median += image2.pic[ind] - 2048;
                            Nr++;
                        }

                    Median /= Nr;
                    txtOut.Text = txtOut.Text + "C1 = " + Median + Environment.NewLine;
                    // The first column is wl times ten, so 400 becomes 4000; the second is the
                    // window value.
                    int x = wl * 10;
                    txt = x + " " + Median;
                    fic1.WriteLine(txt);

                    // RECUPERATION C2
                    k = 0;
                    for (int j = 0; j < jmax; j += 2)
                        for (int i = 1; i < imax; i += 2)
                        {
                            int ind = i + j * imax;
                            image2.pic[k] = image.pic[ind];
                            k++;
                        }

                    // Median and Nr are reset for each plane so the four values stay independent.
                    Median = 0;
                    Nr = 1;
                    for (int j = Y1; j <= Y2; j++)
                        for (int i = X1; i < X2; i++)
                        {
                            int ind = i + j * imax2;
                            Median += image2.pic[ind] - 2048;
                            Nr++;
                        }

                    Median /= Nr;
                    txtOut.Text = txtOut.Text + "C2 = " + Median + Environment.NewLine;
                    x = wl * 10;
                    txt = x + " " + Median;
                    fic2.WriteLine(txt);


                    // RECUPERATION C3
                    k = 0;
                    for (int j = 1; j < jmax; j += 2)
                        for (int i = 0; i < imax; i += 2)
                        {
                            int ind = i + j * imax;
                            image2.pic[k] = image.pic[ind];
                            k++;
                        }

                    Median = 0;
                    Nr = 1;
                    for (int j = Y1; j <= Y2; j++)
                        for (int i = X1; i < X2; i++)
                        {
                            int ind = i + j * imax2;
                            Median += image2.pic[ind] - 2048;
                            Nr++;
                        }

                    Median /= Nr;
                    txtOut.Text = txtOut.Text + "C3 = " + Median + Environment.NewLine;
                    x = wl * 10;
                    txt = x + " " + Median;
                    fic3.WriteLine(txt);


                    // RECUPERATION C4
                    k = 0;
                    for (int j = 1; j < jmax; j += 2)
                        for (int i = 1; i < imax; i += 2)
                        {
                            int ind = i + j * imax;
                            image2.pic[k] = image.pic[ind];
                            k++;
                        }

                    Median = 0;
                    Nr = 1;
                    for (int j = Y1; j <= Y2; j++)
                        for (int i = X1; i < X2; i++)
                        {
                            int ind = i + j * imax2;
                            Median += image2.pic[ind] - 2048;
                            Nr++;
                        }

                    Median /= Nr;
                    txtOut.Text = txtOut.Text + "C4 = " + Median + Environment.NewLine;
                    x = wl * 10;
                    txt = x + " " + Median;
                    fic4.WriteLine(txt);

                }
                else
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Impossible d'image RAW " + name, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Unable to read RAW image " + name, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    fic1.Close(); fic2.Close(); fic3.Close(); fic4.Close();
                    return false;
                }
                // Advances by five per folder, so folder number f (counting from 0) reads file 1 +
                // 5f.
                n += 5;
            }

            // On success each writer is flushed and then closed; the early exits above call Close
            // alone.
            fic1.Flush();
            fic1.Close();

            fic2.Flush();
            fic2.Close();

            fic3.Flush();
            fic3.Close();

            fic4.Flush();
            fic4.Close();

            return true;
        }
    }
}
