/*
 * Turns spectrum and image files into derived files, reporting each file it reads or writes in the
 * given TextBox. The spectrum methods load one-dimensional FITS spectra through a fresh FileIO per
 * call, whose spectre buffer holds the last loaded file. Each method copies out what it needs,
 * changes the y column and saves through the same buffer, so output x values come from the last
 * file loaded. The image methods move pixels between FITS images (IMAGE structs) and TIFF files,
 * flipping rows in the BitmapEx paths. Most methods return false on a missing file or failed load,
 * and several also catch exceptions and show the message.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Windows.Media.Imaging;

namespace dalsavan
{
    partial class Processing2
    {

        /// <summary>
        /// Reads two spectra of equal length named Qn and Un and, point by point, writes the
        /// magnitude sqrt(Q²+U²) to path_polar_p and a folded angle in degrees to path_polar_a.
        /// Returns false if a file is missing, a load fails, the point counts differ or any
        /// exception is thrown.
        /// </summary>
        public Boolean l_stockes2(string path, string Qn, string Un, TextBox txtOut)
        {
            try
            {
                // One FileIO serves both loads. Each ChargeSpectreFits call replaces
                // fileIO.spectre, so the Q values must be copied out before the U file is read.
                FileIO fileIO = new FileIO();
                int size, i;
                double[,] spectreQ = null;
                double[,] spectreU = null;

                //lit Q
                String fits = path + Qn + Global.FITS;
                if (!File.Exists(fits))
                {
                    MessageBox.Show("Erreur : le fichier " + fits + " n'est pas trouvé.");
                    return false;
                }

                // ChargeSpectreFits reports the number of points through s. A nonzero return code
                // is treated as failure.
                int s = 0;
                if (fileIO.ChargeSpectreFits(fits, ref s) != 0)
                    return false;


                if (Global.LANGUE == "FR")
                {
                    txtOut.Text += "Spectre d'entrée : " + fits + "\r\n";
                }
                else
                {
                    txtOut.Text += "Input spectrum: " + fits + "\r\n";
                }

                // Moving the caret to the end and calling DoEvents lets the log scroll and repaint
                // while the UI thread is still busy inside this method.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
                size = s;
                // spectreQ keeps both columns, but only column 1 (the values) is used below. Point
                // i of Q is paired with point i of U with no check that their x columns match.
                spectreQ = new double[size, 2];
                for (i = 0; i < size; i++)
                {
                    spectreQ[i, 0] = fileIO.spectre[i, 0];
                    spectreQ[i, 1] = fileIO.spectre[i, 1];
                }

                //lit U
                fits = path + Un + Global.FITS;
                if (!File.Exists(fits))
                {
                    MessageBox.Show("Erreur : le fichier " + fits + " n'est pas trouvé.");
                    return false;
                }

                s = 0;
                if (fileIO.ChargeSpectreFits(fits, ref s) != 0)
                    return false;

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text += "Spectre d'entrée : " + fits + "\r\n";
                }
                else
                {
                    txtOut.Text += "Input spectrum: " + fits + "\r\n";
                }

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // The pairing below is by index, so both files must have the same number of
                // points. Otherwise nothing is written.
                if (s != size)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Taille non homogène des fichiers d'entrée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("Non homegeneous input files size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    return false;
                }

                spectreU = new double[s, 2];
                for (i = 0; i < s; i++)
                {
                    spectreU[i, 0] = fileIO.spectre[i, 0];
                    spectreU[i, 1] = fileIO.spectre[i, 1];
                }

                //calcul module et angle
                double[] vModule = new double[size];
                double[] vPeriod = new double[size];
            

                for (i = 0; i < size; i++)
                {
                    double Q = spectreQ[i, 1];
                    double U = spectreU[i, 1];

                    // For example, Q = 3 and U = 4 give a magnitude of 5.
                    double module = Math.Sqrt(Q * Q + U * U);

                    // The quadrant adds 0, 90 or 180 degrees to half the arctangent. U ≥ 0 and Q ≥
                    // 0 is checked first, so Q = 0 with U ≥ 0 selects 0 rather than 1.
                    double quadrant = 0;

                    if (U >= 0 && Q >= 0)
                    {
                        quadrant = 0;
                    }
                    else if ((U >= 0 && Q <= 0) || (U < 0 && Q < 0))
                    {
                        quadrant = 1;
                    }
                    else if (U <= 0 && Q >= 0)
                    {
                        quadrant = 2;
                    }

                    // Math.Atan returns values in (−π/2, π/2), so half of it lies in (−45°, 45°)
                    // before the quadrant offset. Q = 1, U = 1 gives 22.5°, then 180 − 22.5 =
                    // 157.5. Q = −1, U = 1 gives −22.5 + 90 = 67.5°, then 112.5. Q = 0 with U = 0
                    // makes U/Q NaN, and NaN passes through all the comparisons below unchanged.
                    double angle = 0.5 * Math.Atan(U / Q) + quadrant * Math.PI / 2;
                    angle = angle * 180 / Math.PI;
                    angle = 180 - angle;
                    // These lines fold the angle into [0, 180] and then mirror anything below 90,
                    // so every finite result ends in [90, 180]. Q = 1, U = −1: −22.5 + 180 = 157.5
                    // → 22.5 → mirrored to 157.5.
                    if (angle > 180) angle -= 180;
                    if (angle < 0) angle += 180;
                    if (angle < 90) angle = 180 - angle;

                    vModule[i] = module;
                    vPeriod[i] = angle;
                    
                }

                // The output names are built from path alone, without Qn or Un. Only column 1 of
                // fileIO.spectre is overwritten, so the x values saved are those of the U file.
                fits = path + "_polar_p" + Global.FITS;

                for ( i = 0; i < size; i++)
                {
                    fileIO.spectre[i, 1] = vModule[i];
                }
                fileIO.SauveSpectreFits(fits, size);

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text += "Spectre de sortie : " + fits + "\r\n";
                }
                else
                {
                    txtOut.Text += "Output spectrum: " + fits + "\r\n";
                }

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // The same buffer is reused for the angle file. Its x column is still the U
                // file's, and only the y values are replaced.
                fits = path + "_polar_a" + Global.FITS;

                for (i = 0; i < size; i++)
                {
                    fileIO.spectre[i, 1] = vPeriod[i];
                }
                fileIO.SauveSpectreFits(fits, size);

                if (Global.LANGUE == "FR")
                {
                    txtOut.Text += "Spectre de sortie : " + fits + "\r\n";
                }
                else
                {
                    txtOut.Text += "Output spectrum: " + fits + "\r\n";
                }

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
            }
            catch (System.Exception ex)
            {
                // Any exception in reading, computing or saving ends the method with a message box
                // and false.
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads nom_in and fills runs of exactly-zero values by interpolating between the nonzero
        /// neighbours, then saves the result as nom_out. The first and last points are never
        /// changed.
        /// </summary>
        public Boolean l_erase_z(string path, string nom_in, string nom_out, TextBox txtOut)
        {
            try
            {
                String fits = path + nom_in + Global.FITS;
                FileIO fileIO = new FileIO();
                MathUtil math = new MathUtil();

                

                //charge le spectre a retoucher
                if (File.Exists(fits))
                {
                    int s = 0;
                    if (fileIO.ChargeSpectreFits(fits, ref s) != 0)
                        return false;

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Spectre d'entrée : " + fits + "\r\n";
                    }
                    else
                    {
                        txtOut.Text += "Input spectrum: " + fits + "\r\n";
                    }

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();


                    //boucle sur toues les points
                    for (int i = 1; i < s - 1; i++)
                    {
                        //Si le point est à 0, on le recalcul
                        if (fileIO.spectre[i, 1] == 0)
                        {

                            //recupere le point précédent
                            int n1 = i - 1;
                            // i runs from 1 to s−2, so the left neighbour i−1 always exists.
                            // Because earlier gaps are already filled when the loop moves on, the
                            // left neighbour of a zero is normally a filled or original value.
                            double x1 = fileIO.spectre[i - 1, 1];
                            //recherche le point suivant
                            int c = 0;
                            // The search steps right while the point is zero, stopping at index
                            // s−1 or after 100 steps. For values [5, 0, 0, 8] with i = 1: c
                            // becomes 1, then 2, and stops because 1 + 2 is not below s − 1 = 3,
                            // so n2 = 3.
                            do
                            {

                                c++;

                            } while (i + c < s - 1 && fileIO.spectre[i + c, 1] == 0 && c < 100);

                            //recupere le point suivant
                            int n2 = i + c;
                            // x2 is taken as found, even if the search stopped on the last point
                            // or on the 100-step limit while that point is still zero.
                            double x2 = fileIO.spectre[i + c, 1];

                            //interploation lineaire
                            for (int j = n1 + 1; j < n2; j++)
                            {
                                double x = 0;
                                // Each index strictly between n1 and n2 gets the value interpol_2p
                                // returns for the two known points (n1, x1) and (n2, x2). In the
                                // example these are indices 1 and 2.
                                math.interpol_2p(n1, x1, n2, x2, j, ref x);
                                fileIO.spectre[j, 1] = x;
                            }
                        }
                    }

                   


                    // The x column is untouched, so the output keeps the input's wavelengths and
                    // point count.
                    fits = path + nom_out + Global.FITS;
                    fileIO.SauveSpectreFits(fits, s);

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Spectre de sortie : " + fits + "\r\n";
                    }
                    else
                    {
                        txtOut.Text += "Output spectrum: " + fits + "\r\n";
                    }

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else
                {
                    // A missing input file is reported and nothing is written.
                    MessageBox.Show("Erreur : le fichier " + fits + " n'est pas trouvé.");
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sums numbered input spectra nom_in1, nom_in2, … in consecutive groups of nbin and writes
        /// each group's sum as nom_out1, nom_out2, …. With nbin = 3 and files 1 to 7, the outputs
        /// are 1+2+3, 4+5+6 and 7 alone. The loop then stops because file 10 is missing. An nbin of
        /// zero or less sums nothing, writes nothing and returns true.
        /// </summary>
        public Boolean l_copyadd0(String path, String nom_in, String nom_out, int nbin, TextBox txtOut)
        {
            try
            {
                FileIO fileIO = new FileIO();
                MathUtil math = new MathUtil();
                int s = 0, s0 = 0;
                // File 1 is loaded here only to learn the point count s0 that every later file
                // must match. It is loaded again inside the loop.
                string fits = path + nom_in + "1" + Global.FITS;
                //charge un spectre entree
                if (File.Exists(fits))
                {
                    if (fileIO.ChargeSpectreFits(fits, ref s) != 0)
                        return false;
                    s0 = s;
                }
                else
                {
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Spectre " + fits + " nom trouvé.\r\n";
                    }
                    else
                    {
                        txtOut.Text += "Input spectrum: " + fits + " not found\r\n";
                    }

                    return false;
                }

                // spectre_out accumulates column 1 of the current group. It is cleared at the
                // start of every group.
                double[] spectre_out = new double[s0];
                int c0 = 0;
                // i is the number of the first file in a group. The 10000 cap bounds the scan even
                // if files keep existing.
                for (int i = 1; i < 10000; i += nbin)
                {

                    //si nbin = 10, on somme les fichiers 1 à 10, puis 11 à 20 ...

                    for (int k = 0; k < s0; k++) spectre_out[k] = 0;

                    // nb counts the files actually summed in this group, so a short last group is
                    // still written with fewer terms. The sum is not divided by nb.
                    int nb = 0;
                    for (int j = 0; j < nbin; j++)
                    {
                        int k = i + j;
                        fits = path + nom_in + k.ToString() + Global.FITS;

                        // The first missing number ends the current group. Files beyond a
                        // numbering gap are never reached, because the next group starts past it
                        // and finds nothing.
                        if (!File.Exists(fits)) break; //fin d'un lot

                        if (fileIO.ChargeSpectreFits(fits, ref s) != 0)
                            return false;

                        txtOut.Text += fits + "\r\n";
                        // A size mismatch aborts the whole run. Groups already saved stay on disk.
                        if (s != s0)
                        {
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text += "Taille des spectres incompatible.\r\n";
                            }
                            else
                            {
                                txtOut.Text += "Incompatible size.\r\n";
                            }
                            return false;
                        }

                        for (int l = 0; l < s0; l++) spectre_out[l] += fileIO.spectre[l, 1];
                        nb++;
                    }

                    // An empty group means the first file of the group does not exist, which ends
                    // the batching.
                    if (nb == 0) break;

                    // Output numbering starts at 1 and advances only for groups that were written.
                    c0++;

                    // The sums replace column 1 of the last loaded file, so each output takes its
                    // x values from the last file of its group.
                    for (int l = 0; l < s0; l++) fileIO.spectre[l, 1] = spectre_out[l];
                    fits = path + nom_out + c0.ToString() + Global.FITS;
                    fileIO.SauveSpectreFits(fits, s0);
                    txtOut.Text += "----> "+ fits + "\r\n";

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Merges three FITS images of the same size into one TIFF: in_r, in_g and in_b go to
        /// channels 0, 1 and 2 of each pixel, with a fixed fourth channel. A failed load or a size
        /// mismatch returns false. Exceptions are not caught here.
        /// </summary>
        public Boolean savetiff(String path, String in_r, String in_g, String in_b,String nom_out,ref FITS_2D header, TextBox txtOut)
        {
            FileIO fileIO = new FileIO();
            int i, j;
            IMAGE image1;
            // Every field of the IMAGE struct is assigned before it is passed by ref, as C#
            // requires for a local struct. LoadImage then fills pic and the dimensions.
            image1.pic = null; image1.date = null; image1.imax = 0; image1.jmax = 0; image1.jd = 0; image1.exposure = 0; image1.sh = 4095; image1.sb = 0;
            String fits = path + in_r + Global.FITS;
            // The same header is passed to all three loads. The header variable is then not used
            // to build the TIFF.
            if (!fileIO.LoadImage(fits, ref image1, ref header))
            {
                return false;
            }

            IMAGE image2;
            image2.pic = null; image2.date = null; image2.imax = 0; image2.jmax = 0; image2.jd = 0; image2.exposure = 0; image2.sh = 4095; image2.sb = 0;
            fits = path + in_g + Global.FITS;
            if (!fileIO.LoadImage(fits, ref image2, ref header))
            {
                return false;
            }

            // The green and blue images must match the red image in both width (imax) and height
            // (jmax), because one running index k walks all three pixel arrays.
            if (image1.imax != image2.imax || image1.jmax != image2.jmax)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Format d'images incompatible.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Incompatible file format", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                return false;
            }

            IMAGE image3;
            image3.pic = null; image3.date = null; image3.imax = 0; image3.jmax = 0; image3.jd = 0; image3.exposure = 0; image3.sh = 4095; image3.sb = 0;
            fits = path + in_b + Global.FITS;
            if (!fileIO.LoadImage(fits, ref image3, ref header))
            {
                return false;
            }

            if (image1.imax != image3.imax || image1.jmax != image3.jmax)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Format d'images incompatible.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Incompatible file format", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                return false;
            }

            // Height can be taken from image2 because it was checked equal to image1's.
            int width = image1.imax;
            int height = image2.jmax;
            BitmapEx bmp = new BitmapEx(width, height);
            // LockBits exposes the pixel memory through Scan0. It stays locked until UnlockBits
            // below, before Save.
            bmp.LockBits();

            unsafe
            {
                ushort* p = (ushort*)(void*)bmp.Scan0;
                // nOffset is the length of one bitmap row counted in ushort elements: Width ×
                // ChannelCount, with no extra padding added.
                int nOffset = bmp.Width * bmp.ChannelCount;

               
                int k = 0;

                for ( i = 0; i < height; ++i)
                {
                    // FITS row i is written to bitmap row height−1−i, so the image is flipped
                    // vertically. Row 0 of the FITS data becomes the bottom row of the TIFF.
                    int e = height - i - 1;

                    for ( j = 0; j < width; ++j)
                    {
                        // For example, with width 100 and 4 channels, FITS row 0 of a 50-row image
                        // lands at bitmap row 49. Pixel j = 2 then starts at 49·400 + 8 = 19608.
                        int id = e * nOffset + j * bmp.ChannelCount;

                        // The cast to ushort keeps the low 16 bits of the int, so values outside
                        // 0..65535 wrap. For example, 70000 becomes 4464 and −1 becomes 65535.
                        p[id] = (ushort)image1.pic[k];
                        p[id + 1] = (ushort)image2.pic[k];
                        p[id + 2] = (ushort)image3.pic[k];

                        // The fourth channel is set to the full 16-bit value for every pixel.
                        p[id + 3] = 65535;

                        k++;
                    }
                }
            }

            // UnlockBits comes before Save so the saved file sees the written pixel data.
            bmp.UnlockBits();

            // The output always gets the .tif extension, whatever the input names were.
            String finalnom = path + nom_out + ".tif";
            bmp.Save(finalnom);

            return true;
        }

        /// <summary>
        /// Reads path+nom_in.tif through BitmapEx, splits it into channel planes and writes FITS
        /// files. A one-channel image gives one file. A multi-channel image gives a luminance file
        /// plus _R, _G and _B files, chosen by the IsBGR channel order. Rows are flipped so the
        /// bottom TIFF row becomes FITS row 0.
        /// </summary>
        public unsafe Boolean loadtiff2(String path, String nom_in, String nom_out, ref FITS_2D header, TextBox txtOut)
        {
            FileIO fileIO = new FileIO();
            BitmapEx bmpSrc = new BitmapEx(path + nom_in + ".tif");
            bmpSrc.LockBits();

            int nWidth = bmpSrc.Width;
            int nHeight = bmpSrc.Height;
            int nSize = nWidth * nHeight;
            IMAGE image;
            // Four full-size planes are allocated even for a one-channel image. The colour planes
            // then stay zero and are not written.
            image.pic = new int[nSize];
            image.date = null;
            image.imax = nWidth;
            image.jmax = nHeight;
            image.jd = 0;
            image.exposure = 0;
            image.sh = 4096;
            image.sb = 0;

            IMAGE imageColor1;
            imageColor1.pic = new int[nSize];
            imageColor1.date = null;
            imageColor1.imax = nWidth;
            imageColor1.jmax = nHeight;
            imageColor1.jd = 0;
            imageColor1.exposure = 0;
            imageColor1.sh = 4096;
            imageColor1.sb = 0;

            IMAGE imageColor2;
            imageColor2.pic = new int[nSize];
            imageColor2.date = null;
            imageColor2.imax = nWidth;
            imageColor2.jmax = nHeight;
            imageColor2.jd = 0;
            imageColor2.exposure = 0;
            imageColor2.sh = 4096;
            imageColor2.sb = 0;

            IMAGE imageColor3;
            imageColor3.pic = new int[nSize];
            imageColor3.date = null;
            imageColor3.imax = nWidth;
            imageColor3.jmax = nHeight;
            imageColor3.jd = 0;
            imageColor3.exposure = 0;
            imageColor3.sh = 4096;
            imageColor3.sb = 0;



            if (Global.LANGUE == "FR")
            {
                txtOut.Text += "Taille : " + nWidth.ToString() + " X " + nHeight.ToString() + Environment.NewLine;
            }
            else
            {
                txtOut.Text += "Size: " + nWidth.ToString() + " X " + nHeight.ToString() + Environment.NewLine;
            }

            if (Global.LANGUE == "FR")
            {
                txtOut.Text += "Nombre de canaux : " + bmpSrc.ChannelCount.ToString() + "    -    Bits par canal : " + bmpSrc.BitDepth.ToString() + Environment.NewLine;
            }
            else
            {
                txtOut.Text += "Channel number: " + bmpSrc.ChannelCount.ToString() + "     -     Bits per channel: " + bmpSrc.BitDepth.ToString() + Environment.NewLine;
            }

            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();

            // nOffset counts one row in channel elements, so it serves both the byte view and the
            // ushort view below.
            int nOffset = bmpSrc.Width * bmpSrc.ChannelCount;

            // Both pointers address the same locked buffer. The byte view is used for 8-bit data
            // and the ushort view for every other bit depth.
            byte* ptrBytePixel = (byte*)(void*)bmpSrc.Scan0;
            ushort* ptrUShortPixel = (ushort*)(void*)bmpSrc.Scan0;

            int k;

            // Only BitDepth 8 selects byte reads. Any other depth, not only 16, is read as 16-bit
            // values.
            if (bmpSrc.BitDepth == 8)
            {
                k = 0;

                for (int i = 0; i < nHeight; ++i)
                {
                    // Reading bitmap row nHeight−1−i into FITS row i mirrors the flip done when
                    // writing in savetiff.
                    int e = nHeight - i - 1;

                    for (int j = 0; j < nWidth; ++j)
                    {
                        int id = e * nOffset + j * bmpSrc.ChannelCount;

                        // In BGR order channel 0 is blue and channel 2 is red, so image holds blue
                        // and imageColor2 holds red in this branch.
                        if (bmpSrc.IsBGR)
                        {
                            image.pic[k] = ptrBytePixel[id];

                            if (bmpSrc.ChannelCount > 1)
                            {
                                imageColor1.pic[k] = ptrBytePixel[id + 1];
                                imageColor2.pic[k] = ptrBytePixel[id + 2];
                                // The luminance uses weights 0.299 for red, 0.587 for green and
                                // 0.114 for blue, truncated to int. For B = 10, G = 20, R = 30:
                                // 8.97 + 11.74 + 1.14 = 21.85, stored as 21.
                                imageColor3.pic[k] = (int)(imageColor2.pic[k] * 0.299 + imageColor1.pic[k] * 0.587 + image.pic[k] * 0.114);
                            }
                               
                        }
                        else
                        {
                            image.pic[k] = ptrBytePixel[id];

                            if (bmpSrc.ChannelCount > 1)
                            {
                                imageColor1.pic[k] = ptrBytePixel[id + 1];
                                imageColor2.pic[k] = ptrBytePixel[id + 2];
                                // In RGB order channel 0 is red, so the 0.299 weight now applies
                                // to image rather than imageColor2.
                                imageColor3.pic[k] = (int)(image.pic[k] * 0.299 + imageColor1.pic[k] * 0.587 + imageColor2.pic[k] * 0.114);
                            }
                        }

                        k++;
                    }
                }
            }
            else
            {
                // Same layout and flip as the 8-bit branch, with each channel read as a 16-bit
                // value.
                k = 0;

                for (int i = 0; i < nHeight; ++i)
                {
                    int e = nHeight - i - 1;

                    for (int j = 0; j < nWidth; ++j)
                    {
                        int id = e * nOffset + j * bmpSrc.ChannelCount;

                        if (bmpSrc.IsBGR)
                        {
                            image.pic[k] = ptrUShortPixel[id];

                            if (bmpSrc.ChannelCount > 1)
                            {
                                imageColor1.pic[k] = ptrUShortPixel[id + 1];
                                imageColor2.pic[k] = ptrUShortPixel[id + 2];
                                imageColor3.pic[k] = (int)(imageColor2.pic[k] * 0.299 + imageColor1.pic[k] * 0.587 + image.pic[k] * 0.114);
                            }
                               
                        }
                        else
                        {
                            image.pic[k] = ptrUShortPixel[id];

                            if (bmpSrc.ChannelCount > 1)
                            {
                                imageColor1.pic[k] = ptrUShortPixel[id + 1];
                                imageColor2.pic[k] = ptrUShortPixel[id + 2];
                                imageColor3.pic[k] = (int)(image.pic[k] * 0.299 + imageColor1.pic[k] * 0.587 + imageColor2.pic[k] * 0.114);
                            }
                               
                        }

                        k++;
                    }
                }
            }

            // A single-channel TIFF is written unchanged as one FITS file with no colour suffix.
            if (bmpSrc.ChannelCount == 1)
            {
                String finalnom = path + nom_out + Global.FITS;
                if (!fileIO.writeFits32(finalnom, image, header))
                {
                    return false;
                }

                txtOut.Text += "---> " + finalnom + Environment.NewLine;
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
            }
            else
            {
                // With BGR order, red sits in imageColor2, green in imageColor1 and blue in image.
                // Each plane is written under its colour suffix, and the luminance goes to the
                // unsuffixed name.
                if (bmpSrc.IsBGR)
                {
                    String finalnom = path + nom_out + Global.FITS;
                    if (!fileIO.writeFits32(finalnom, imageColor3, header))
                    {
                        return false;
                    }

                    txtOut.Text += "---> " + finalnom + Environment.NewLine;
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    finalnom = path + nom_out + "_R" + Global.FITS;
                    if (!fileIO.writeFits32(finalnom, imageColor2, header))
                    {
                        return false;
                    }

                    txtOut.Text += "---> " + finalnom + Environment.NewLine;
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    finalnom = path + nom_out + "_G" + Global.FITS;
                    if (!fileIO.writeFits32(finalnom, imageColor1, header))
                    {
                        return false;
                    }

                    txtOut.Text += "---> " + finalnom + Environment.NewLine;
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    finalnom = path + nom_out + "_B" + Global.FITS;
                    if (!fileIO.writeFits32(finalnom, image, header))
                    {
                        return false;
                    }

                    txtOut.Text += "---> " + finalnom + Environment.NewLine;
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
                else
                {
                    // With RGB order the planes map as image → _R, imageColor1 → _G and
                    // imageColor2 → _B.
                    String finalnom = path + nom_out + Global.FITS;
                    if (!fileIO.writeFits32(finalnom, imageColor3, header))
                    {
                        return false;
                    }

                    txtOut.Text += "---> " + finalnom + Environment.NewLine;
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    finalnom = path + nom_out + "_R" + Global.FITS;
                    if (!fileIO.writeFits32(finalnom, image, header))
                    {
                        return false;
                    }

                    txtOut.Text += "---> " + finalnom + Environment.NewLine;
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    finalnom = path + nom_out + "_G" + Global.FITS;
                    if (!fileIO.writeFits32(finalnom, imageColor1, header))
                    {
                        return false;
                    }

                    txtOut.Text += "---> " + finalnom + Environment.NewLine;
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    finalnom = path + nom_out + "_B" + Global.FITS;
                    if (!fileIO.writeFits32(finalnom, imageColor2, header))
                    {
                        return false;
                    }

                    txtOut.Text += "---> " + finalnom + Environment.NewLine;
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();
                }
            }

            // UnlockBits is reached only after every file has been written.
            bmpSrc.UnlockBits();
            return true;
        }

        /// <summary>
        /// Reads the first frame of path+nom_in.tif, or .tiff if no .tif exists, with the WPF TIFF
        /// decoder. It writes the pixels as one FITS image named nom_out. Exceptions are caught and
        /// shown, returning false.
        /// </summary>
        public Boolean loadtiff(string path, string nom_in, string nom_out, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                FileIO fileIO = new FileIO();
                MathUtil math = new MathUtil();

                //cherche le fichier
                string fichier = path + nom_in + ".tif";
                // The .tif name is tried first. If neither file exists, the not-found message
                // shows the .tiff name.
                if (!File.Exists(fichier))
                {
                    fichier = path + nom_in + ".tiff";
                }
                if (File.Exists(fichier))
                {
                    // PreservePixelFormat keeps the file's own pixel format instead of converting
                    // it. OnLoad reads the whole frame into memory at once.
                    BitmapFrame source = new TiffBitmapDecoder(new Uri(fichier), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];

                    int nWidth = source.PixelWidth;
                    int nHeight = source.PixelHeight;
                    int nSize = nWidth * nHeight;
                    IMAGE image;
                    image.pic = new int[nSize];
                    image.date = null;
                    image.imax = nWidth;
                    image.jmax = nHeight;
                    image.jd = 0;
                    image.exposure = 0;
                    image.sh = 4096;
                    image.sb = 0;

                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text += "Taille : " + nWidth.ToString() + " X " + nHeight.ToString() + Environment.NewLine;
                    }
                    else
                    {
                        txtOut.Text += "Size: " + nWidth.ToString() + " X " + nHeight.ToString() + Environment.NewLine;
                    }

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    System.Windows.Forms.Application.DoEvents();

                    ushort[] temp = new ushort[source.PixelWidth * source.PixelHeight];
                    // The stride of PixelWidth×2 bytes reads each row as PixelWidth 16-bit values,
                    // one per pixel. This matches a single-channel 16-bit image. A format that
                    // does not fit this stride ends in the catch block.
                    source.CopyPixels(temp, source.PixelWidth * 2, 0);

                    // Pixels are copied in decoder row order with no vertical flip, unlike
                    // loadtiff2.
                    for (int i = 0; i < nSize; i++) image.pic[i] = temp[i];

                    string finalnom = path + nom_out + Global.FITS;
                    if (!fileIO.writeFits32(finalnom, image, header))
                    {
                        return false;
                    }

                }
                else
                {
                    if (Global.LANGUE == "FR")
                    {
                        // A missing file is reported in the log rather than in a message box, and
                        // false is returned.
                        txtOut.Text += "Fichier " + fichier + " nom trouvé.\r\n";
                    }
                    else
                    {
                        txtOut.Text += "File "+ fichier + " not found\r\n";
                    }

                    return false;
                }
            }
            catch (System.Exception ex)
            {
                // Decoder and FITS-writing exceptions are shown here and turn into false.
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ajoute un bruit rayonnement à un spectre
        /// </summary>
        /// <param name="spectre">Le spectre à modifier</param>
        /// <param name="sigma">Valeur sigma de la gaussienne</param>
        /// <param name="adu">Conversion electrons vers adu</param>
        public void l_addnoise(double[,] spectre, double sigma, double adu)
        {
            // Length of a two-dimensional array is its total element count, so for an [n, 2] array
            // this is n.
            int size = spectre.Length / 2;
            Random ra = new Random();

            for (int i = 0; i < size; i++)
            {
                double sigma2;
                // An adu below 0.0001 means only the fixed sigma is used. Otherwise the signal
                // over adu is added as a variance term: sigma = 2, signal 100, adu = 4 give sqrt(4
                // + 25) ≈ 5.39.
                if (adu < 0.0001)
                {
                    sigma2 = sigma;
                }
                else
                {


                    sigma2 = Math.Sqrt(sigma * sigma + spectre[1, i] / adu);
                }

                // Each point gets an independent zero-mean Gaussian value scaled by its own
                // sigma2, drawn from the one Random created above.
                double rand = box_muller(0, sigma2, ra);
                spectre[1, i] = spectre[1, i] + rand;
            }

        }

        /// <summary>
        /// Fonction de Box Muller
        /// </summary>
        /// <param name="mean">Moyenne de la gaussienne</param>
        /// <param name="sigma">Sigma de la gaussienne</param>
        /// <param name="rd">Instance de la classe Random</param>
        /// <returns>la valeur</returns>
        private double box_muller(double mean, double sigma, Random rd)
        {
            double x1, x2, w, y;
            // Uniform values are built from integers 0..n−1, which bounds the resolution of x1 and
            // x2.
            int n = 100000;

            // Each accepted pair yields two Gaussian values. The second is kept in the y2 field
            // and returned on the next call, with use_last marking that it is waiting.
            if (use_last)
            {
                y = y2;
                use_last = false;
            }
            else
            {

                do
                {
                    // rd.Next(n) gives 0..99999, so x1 runs from −1 up to 2·99999/100001 − 1 ≈
                    // 0.99998. Exactly 0 would need 50000.5, which is not an integer, so w is
                    // never zero.
                    x1 = 2.0 * rd.Next(n) / (n + 1) - 1.0;
                    x2 = 2.0 * rd.Next(n) / (n + 1) - 1.0;
                    w = x1 * x1 + x2 * x2;

                } while (w >= 1.0);

                // Points with w ≥ 1 were rejected above, so w is in (0, 1). −2·ln(w)/w is then
                // positive and its square root scales both coordinates to standard normal values.
                w = Math.Sqrt((-2.0 * Math.Log(w)) / w);
                y = x1 * w;
                // y2 is stored without mean and sigma applied, so a later call with different
                // parameters can still scale it correctly.
                y2 = x2 * w;
                use_last = true;
            }

            // The standard normal value y is shifted by mean and scaled by sigma.
            return (mean + y * sigma);
        }

        /// <summary>
        /// Combines two spectra point by point, op1 and op2, by flag: 1 adds, 2 subtracts, 3
        /// multiplies, 4 divides. The result is saved as nom_sortie, using op1's x values and point
        /// count. Any other flag saves op1 unchanged. Failures to load return false, and exceptions
        /// are not caught here.
        /// </summary>
        public Boolean l_math(string path, string nom_op1, string nom_op2, string nom_sortie, int flag)
        {
            FileIO fileIO = new FileIO();
            Processing proc = new Processing();
            int s1 = 0;

            // The second operand is loaded first and copied into spectre1, because the next load
            // replaces fileIO.spectre.
            String fits = path + nom_op2 + Global.FITS;
            int s = 0;

            if (fileIO.ChargeSpectreFits(fits, ref s) != 0)
                return false;

            // spectre2 starts as a one-row placeholder and is passed by ref so SameBase can
            // replace it. The loops below index it up to s1 rows.
            double[,] spectre2 = new double[1, 2]; //note: Référence
            double[,] spectre1 = new double[s, 2];

            for (int i = 0; i < s; i++)
            {
                spectre1[i, 0] = fileIO.spectre[i, 0];
                spectre1[i, 1] = fileIO.spectre[i, 1];
            }

            fits = path + nom_op1 + Global.FITS;
            if (fileIO.ChargeSpectreFits(fits, ref s1) != 0)
                return false;
            // spectre3 receives the result in place. spectreA is filled with the same data.
            double[,] spectre3 = new double[s1, 2];
            double[,] spectreA = new double[s1, 2];

            for (int i = 0; i < s1; i++)
            {
                spectre3[i, 0] = spectreA[i, 0] = fileIO.spectre[i, 0];
                spectre3[i, 1] = spectreA[i, 1] = fileIO.spectre[i, 1];
            }

            // The result spectrum spectre3 and the op2 data spectre1 go in, and spectre2 comes
            // back as the op2 values the loops combine index by index with op1.
            proc.SameBase(spectre3, spectre1, ref spectre2, true);
            //Addition
            if (flag == 1)
            {
                for (int i = 0; i < s1; i++)
                {
                    // Points of op1 equal to −32000 are left as they are for addition, subtraction
                    // and multiplication.
                    if (spectre3[i, 1] != -32000) spectre3[i, 1] = spectre3[i, 1] + spectre2[i, 1];
                }
            }
            //Soustraction
            else if (flag == 2)
            {
                for (int i = 0; i < s1; i++)
                    if (spectre3[i, 1] != -32000) spectre3[i, 1] = spectre3[i, 1] - spectre2[i, 1];
            }
            //multiplication
            else if (flag == 3)
            {
                for (int i = 0; i < s1; i++)
                    if (spectre3[i, 1] != -32000) spectre3[i, 1] = spectre3[i, 1] * spectre2[i, 1];
            }
            //Division
            else if (flag == 4)
            {
                // For division the test is on the divisor instead. A divisor of −32000 or 0 leaves
                // the op1 value unchanged, so no division by zero occurs.
                for (int i = 0; i < s1; i++)
                    if (spectre2[i, 1] != -32000 && spectre2[i, 1] != 0) spectre3[i, 1] = spectre3[i, 1] / spectre2[i, 1];
            }

            // A fresh array sized to op1 replaces the buffer, so the save writes exactly s1 points
            // whatever size the last load had.
            fileIO.spectre = new double[s1, 2];

            for (int i = 0; i < s1; i++)
            {
                fileIO.spectre[i, 0] = spectre3[i, 0];
                fileIO.spectre[i, 1] = spectre3[i, 1];
            }

            fits = path + nom_sortie + Global.FITS;
            fileIO.SauveSpectreFits(fits, s1);

            return true;
        }

        /// <summary>
        /// Loads a FITS image and zeroes pixels on one side of seuil: with flag 1, values above it,
        /// otherwise values below it. A value equal to seuil is kept in both modes, so with seuil
        /// 1000 and flag 1, 1500 becomes 0 and 1000 stays.
        /// </summary>
        public Boolean ClipImage(string path, string nom_entree, string nom_sortie, int seuil, int flag, FITS_2D header)
        {
            FileIO fileIO = new FileIO();

            String fits = path + nom_entree + Global.FITS;

            IMAGE image;
            image.pic = null; image.date = null; image.imax = 0; image.jmax = 0; image.jd = 0; image.exposure = 0; image.sh = 4095; image.sb = 0;

            // The header read from the file goes into the header_tmp field. The header parameter
            // is what gets written with the result.
            if (!fileIO.LoadImage(fits, ref image, ref header_tmp))
            {
                return false;
            }

            int k = 0;

            // The nested loops visit every pixel once in row-major order. k alone indexes pic, and
            // i and j only count.
            if (flag == 1)
            {
                for (int j = 0; j < image.jmax; j++)
                {
                    for (int i = 0; i < image.imax; i++)
                    {
                        if (image.pic[k] > seuil) image.pic[k] = 0;
                        k++;
                    }
                }
            }
            else
            {
                for (int j = 0; j < image.jmax; j++)
                {
                    for (int i = 0; i < image.imax; i++)
                    {
                        if (image.pic[k] < seuil) image.pic[k] = 0;
                        k++;
                    }
                }
            }

            fits = path + nom_sortie + Global.FITS;
            // The output is written with the caller's header, not the one loaded from the input
            // file.
            if (!fileIO.writeFits32(fits, image, header))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads a FITS image, sets every pixel of its outer border (first and last column, first
        /// and last row) to valeur and writes the result with the caller's header.
        /// </summary>
        public Boolean FrameImage(string path, string nom_entree, string nom_sortie, int valeur, FITS_2D header)
        {
            FileIO fileIO = new FileIO();

            String fits = path + nom_entree + Global.FITS;

            IMAGE image;
            image.pic = null; image.date = null; image.imax = 0; image.jmax = 0; image.jd = 0; image.exposure = 0; image.sh = 4095; image.sb = 0;

            if (!fileIO.LoadImage(fits, ref image, ref header_tmp))
            {
                return false;
            }


            for (int j = 0; j < image.jmax; j++)
            {
                // Pixels are stored row by row, so k is the first pixel of row j and k + imax − 1
                // is its last.
                int k = j * image.imax;

                image.pic[k] = valeur;
                image.pic[k + image.imax - 1] = valeur;
            }

            for (int i = 0; i < image.imax; i++)
            {
                // Index i is in the top row and i + (jmax−1)·imax in the bottom row. The corners
                // are written twice with the same value.
                image.pic[i] = valeur;
                image.pic[i + (image.jmax - 1) * image.imax] = valeur;
            }


            fits = path + nom_sortie + Global.FITS;
            // As in ClipImage, the loaded header sits in header_tmp while the header parameter
            // goes to the output file.
            if (!fileIO.writeFits32(fits, image, header))
            {
                return false;
            }

            return true;
        }
    }
}
