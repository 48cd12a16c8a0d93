/*
 * Batch-processes numbered FITS frames. File names are built as a prefix, a 1-based index and
 * Global.FITS. Frames are loaded through FileIO.LoadImage, worked on as a flat row-major int pixel
 * array where a pixel's index is x + y * imax, and saved through writeFits32. Two routines work
 * frame by frame: one applies an optional median filter and 2x2 sum binning; the other adds dark
 * and offset subtraction, a thresholded median filter placed before or after a Gaussian filter,
 * and N x N binning. Three others keep a whole sequence in a [frame, pixel] array and write one
 * stacked image. All of them log progress to the TextBox, pump messages with Application.DoEvents,
 * and turn any exception into a message box and a false return.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace dalsavan
{
    partial class Processing
    {
        /// <summary>
        /// Handles frames path+nom_in+1 through nombre one at a time and writes each result to
        /// path+nom_out with the same index. Returns true only when every frame has been saved. A
        /// taille_kernel of 0 skips median filtering, and the binning factor is fixed at 2. The
        /// header is passed by ref to each LoadImage call and then to writeFits32, so each output
        /// gets whatever header state the load of its own frame leaves behind.
        /// </summary>
        public bool cmos_burst(string path, string nom_in, string nom_out, int nombre, int taille_kernel, ref FITS_2D header, TextBox txtOut)
        {
            string fic;
            // Side of the square block summed into one output pixel, so a 2000x1500 frame becomes
            // 1000x750.
            int bin_factor = 2;
            if (Global.LANGUE == "FR")
                txtOut.Text += "Calcul de la mediane et du binning 2x2 d'une séquence...\r\n";
            else
                txtOut.Text += "Compute median and 2x2 binning of a sequence...\r\n";
            // Moving the caret to the end and scrolling keeps the newest log line visible.
            // DoEvents lets the box repaint, because the whole method runs synchronously on the
            // calling thread.
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();
            try
            {
                // Every input file is checked before any is loaded, so a missing frame stops the
                // run before a single output file is written.
                for (int i = 1; i <= nombre; i++)
                {
                    fic = path + nom_in + i.ToString() + Global.FITS;
                    if (File.Exists(fic) == false)
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("L'image " + fic + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("Image " + fic + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                FileIO fi = new FileIO();
                // One IMAGE is reused for every frame; its fields are reset here before the first
                // LoadImage call fills them.
                IMAGE img = new IMAGE();
                img.pic = null;
                img.date = null;
                img.imax = 0;
                img.jmax = 0;
                img.jd = 0;
                img.exposure = 0;
                img.sh = 4095;
                img.sb = 0;
                for (int k = 1; k <= nombre; k++)
                {
                    fic = path + nom_in + k.ToString() + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Chargement de l'image " + fic + "\r\n";
                    else
                        txtOut.Text += "Load image " + fic + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    // A false return from LoadImage ends the run without a message from this
                    // method, and outputs already saved for earlier frames stay on disk.
                    if (fi.LoadImage(fic, ref img, ref header) == false)
                        return false;
                    int imax = img.imax;
                    int jmax = img.jmax;
                    // Filtre median de la image
                    if (taille_kernel != 0)
                    {
                        if (Global.LANGUE == "FR")
                            txtOut.Text += "Filtrage médian...\r\n";
                        else
                            txtOut.Text += "Median filter...\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        // With taille_kernel 3 the radius is 1, and H holds the 9 pixels of a 3x3
                        // window.
                        int radius = taille_kernel / 2;
                        int[] H = new int[taille_kernel * taille_kernel];
                        // Windows are read from img.pic while results go to the copy b, so each
                        // median uses unfiltered neighbours. Pixels within radius of any edge are
                        // never visited and keep their copied original values.
                        int[] b = new int[imax * jmax];
                        img.pic.CopyTo(b, 0);
                        for (int y = radius; y < jmax - radius; y++)
                        {
                            // yy is the offset of the start of row y; moving j rows up or down
                            // adds j * imax to an index.
                            int yy = y * imax;
                            for (int x = radius; x < imax - radius; x++)
                            {
                                int l = 0;
                                int xy = yy + x;
                                for (int j = -radius; j <= radius; j++)
                                {
                                    int xyj = xy + j * imax;
                                    for (int i = -radius; i <= radius; i++)
                                    {
                                        H[l] = img.pic[xyj + i];
                                        l++;
                                    }
                                }
                                // Here the centre pixel is always replaced by the window median,
                                // with no threshold test.
                                int median = hmedian(ref H);
                                b[yy + x] = median;
                            }
                        }
                        b.CopyTo(img.pic, 0);
                    }
                    // Réduction 2x2
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Opération de binning...\r\n";
                    else
                        txtOut.Text += "Binning operation...\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    // Integer division drops a trailing odd row or column: a 101-pixel-wide frame
                    // gives imax2 = 50, and source column 100 never enters any sum.
                    int imax2 = img.imax / bin_factor;
                    int jmax2 = img.jmax / bin_factor;
                    int size2 = imax2 * jmax2;
                    int[] Buffer = new int[size2];
                    for (int j = 0; j < jmax2; j++)
                    {
                        for (int i = 0; i < imax2; i++)
                        {
                            int ii = i * bin_factor;
                            int jj = j * bin_factor;
                            // Pixel values are summed, not averaged: a block of 10, 20, 30 and 40
                            // gives 100, so output levels grow by up to bin_factor squared.
                            int sb = 0;
                            for (int jy = 0; jy < bin_factor; jy++)
                            {
                                int jy2 = jj + jy;
                                if (jy2 > jmax - 1)
                                    break;
                                for (int ix = 0; ix < bin_factor; ix++)
                                {
                                    int ix2 = ii + ix;
                                    if (ix2 > imax - 1)
                                        break;
                                    // The source index uses the full-size width imax, while the
                                    // destination index below uses the reduced width imax2.
                                    int xy = ix2 + jy2 * imax;
                                    sb += img.pic[xy];
                                }
                            }
                            int xy2 = i + j * imax2;
                            Buffer[xy2] = sb;
                        }
                    }
                    // The reduced array replaces img.pic, and the width and height are updated
                    // with it, so the saved image has matching dimensions and pixel count.
                    img.pic = new int[size2];
                    img.imax = imax2;
                    img.jmax = jmax2;
                    Buffer.CopyTo(img.pic, 0);
                    // Sauvegarde du résultat
                    fic = path + nom_out + k.ToString() + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Sauvegarde de l'image " + fic + "\r\n";
                    else
                        txtOut.Text += "Save image " + fic + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    // Frame k of nom_in becomes frame k of nom_out, written from the binned IMAGE.
                    if (fi.writeFits32(fic, img, header) == false)
                        return false;
                }
            }
            catch (Exception e)
            {
                // Any exception raised during loading, filtering, binning or saving is shown with
                // its full text and reported as a false return.
                MessageBox.Show("Erreur : " + e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calibrates and reduces either one unnumbered frame (when nombre &lt; 1) or frames 1
        /// through nombre. Each frame goes through optional scaled dark subtraction, optional
        /// offset subtraction, a median filter that replaces only outlying pixels, a Gaussian
        /// filter of the given sigma, bin_factor x bin_factor sum binning, and then a save. When
        /// reverse is true, the median filter moves from before the Gaussian filter to after
        /// binning, where it works on the smaller image. The dark and offset masters are loaded
        /// once and reused for every frame.
        /// </summary>
        public bool cmos_burst_full(string path, string nom_in, string nom_out, int nombre, string nom_offset, string nom_dark, int taille_kernel, int bin_factor, double sigma, bool reverse, ref FITS_2D header, TextBox txtOut)
        {
            string fic;
            string dir;
            // Dark and offset masters come from a calib subfolder of path when it exists,
            // otherwise from path itself; the frames to process always come from path.
            if (Directory.Exists(path + "calib"))
                dir = path + "calib\\";
            else
                dir = path;
            if (Global.LANGUE == "FR")
                txtOut.Text += "Calcul de la mediane et du binning " + bin_factor.ToString() + "x" + bin_factor.ToString() + " d'une séquence...\r\n";
            else
                txtOut.Text += "Compute median filter and " + bin_factor.ToString() + "x" + bin_factor.ToString() + " binning of a sequence...\r\n";
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();
            try
            {
                // A nombre below 1 selects single-file mode: the input name has no index, and only
                // that one file has to exist.
                if (nombre < 1)
                {
                    fic = path + nom_in + Global.FITS;
                    if (File.Exists(fic) == false)
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("L'image " + fic + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("Image " + fic + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                else
                {
                    for (int i = 1; i <= nombre; i++)
                    {
                        fic = path + nom_in + i.ToString() + Global.FITS;
                        if (File.Exists(fic) == false)
                        {
                            if (Global.LANGUE == "FR")
                                MessageBox.Show("L'image " + fic + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            else
                                MessageBox.Show("Image " + fic + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                    }
                }
                // buffer is reused for each frame and is replaced by its binned version before
                // each save, while the dark and offset buffers stay at full size for all frames.
                FileIO fi = new FileIO();
                IMAGE buffer = new IMAGE();
                buffer.pic = null;
                buffer.date = null;
                buffer.imax = 0;
                buffer.jmax = 0;
                buffer.jd = 0;
                buffer.exposure = 0;
                buffer.sh = 4095;
                buffer.sb = 0;
                IMAGE buffer_dark = new IMAGE();
                buffer_dark.pic = null;
                buffer_dark.date = null;
                buffer_dark.imax = 0;
                buffer_dark.jmax = 0;
                buffer_dark.jd = 0;
                buffer_dark.exposure = 0;
                buffer_dark.sh = 4095;
                buffer_dark.sb = 0;
                IMAGE buffer_offset = new IMAGE();
                buffer_offset.pic = null;
                buffer_offset.date = null;
                buffer_offset.imax = 0;
                buffer_offset.jmax = 0;
                buffer_offset.jd = 0;
                buffer_offset.exposure = 0;
                buffer_offset.sh = 4095;
                buffer_offset.sb = 0;
                double pose_dark = 0;
                // An empty nom_dark skips the dark load; pose_dark then stays 0, and the dark step
                // in the frame loop is not run.
                if (nom_dark.Length != 0)
                {
                    fic = dir + nom_dark + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Chargement de l'image dark : " + fic + "\r\n";
                    else
                        txtOut.Text += "Load dark image : " + fic + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    // The header is passed by ref to this load as well, and the frame loads in the
                    // loop later receive the same reference.
                    if (fi.LoadImage(fic, ref buffer_dark, ref header) == false)
                        return false;
                    // The dark exposure becomes the divisor of the scaling coefficient, so a value
                    // of zero stops the run before any frame is processed.
                    if (buffer_dark.exposure == 0)
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le temps de pose de l'image " + fic + " est nul\rou entête FITS non conforme (mot clef EXPTIME absent)", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else
                            MessageBox.Show("The exposure time of image " + fic + " is null\ror FITS header not valid (EXPTIME key not found)", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    pose_dark = buffer_dark.exposure;
                }
                if (nom_offset.Length != 0)
                {
                    fic = dir + nom_offset + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Chargement de l'image offset : " + fic + "\r\n";
                    else
                        txtOut.Text += "Load offset image : " + fic + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    if (fi.LoadImage(fic, ref buffer_offset, ref header) == false)
                        return false;
                }
                // fic_exist records which naming mode applies. nombre is forced to 1 in
                // single-file mode, so the loop below runs exactly once.
                int fic_exist;
                if (nombre < 1)
                {
                    fic_exist = 0;
                    nombre = 1;
                }
                else
                {
                    fic_exist = 1;
                }
                for (int k = 1; k <= nombre; k++)
                {
                    if (fic_exist == 0)
                        fic = path + nom_in + Global.FITS;
                    else
                        fic = path + nom_in + k.ToString() + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Chargement de l'image " + fic + "\r\n";
                    else
                        txtOut.Text += "Load image " + fic + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    if (fi.LoadImage(fic, ref buffer, ref header) == false)
                        return false;
                    // imax and jmax hold the full-size dimensions during the dark, offset and
                    // pre-binning median steps.
                    int imax = buffer.imax;
                    int jmax = buffer.jmax;
                    // Sizes are compared only when both a dark and an offset are named; with just
                    // one of them, no size check is made before the per-pixel subtraction.
                    if (nom_dark.Length != 0 && nom_offset.Length != 0)
                    {
                        if (imax != buffer_dark.imax || jmax != buffer_dark.jmax || imax != buffer_offset.imax || jmax != buffer_offset.jmax)
                        {
                            if (Global.LANGUE == "FR")
                                MessageBox.Show("Tailles des images incompatible.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            else
                                MessageBox.Show("Incompatible images size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                    }
                    if (nom_dark.Length != 0)
                    {
                        // The dark is scaled by the ratio of exposures: a 30 s frame with a 60 s
                        // dark gives coef 0.5, so a dark pixel of 200 removes 100.
                        double pose_image = buffer.exposure;
                        double coef = 1;
                        if (pose_dark != 0)
                            coef = pose_image / pose_dark;
                        if (Global.LANGUE == "FR")
                            txtOut.Text += "Coefficient du dark = " + coef.ToString("0.0000") + "\r\n";
                        else
                            txtOut.Text += "Dark coefficient = " + coef.ToString("0.0000") + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        // Each iteration touches one distinct pixel index, so the parallel loop
                        // needs no locking. The cast truncates toward zero, so a scaled value of
                        // 100.7 removes 100.
                        System.Threading.Tasks.Parallel.For(0, buffer.pic.Length, i => 
                        {
                            buffer.pic[i] -= (int)((double)buffer_dark.pic[i] * coef);
                        });
                    }
                    if (nom_offset.Length != 0)
                    {
                        // Offset pixels are subtracted one for one after the dark step, without
                        // any scaling.
                        System.Threading.Tasks.Parallel.For(0, buffer.pic.Length, i =>
                        {
                            buffer.pic[i] -= (int)(double)buffer_offset.pic[i];
                        });
                    }
                    // Filtre median
                    if (reverse == false && taille_kernel > 1)
                    {
                        if (Global.LANGUE == "FR")
                            txtOut.Text += "Filtrage médian (" + taille_kernel.ToString() + "x" + taille_kernel.ToString() + ")...\r\n";
                        else
                            txtOut.Text += "Median filter (" + taille_kernel.ToString() + "x" + taille_kernel.ToString() + ")...\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        // With taille_kernel 5 the radius is 2: H holds 25 window pixels and D
                        // holds 24 absolute deviations.
                        int radius = taille_kernel / 2;
                        int[] H = new int[taille_kernel * taille_kernel];
                        int[] D = new int[H.Length - 1];
                        // Windows are read from buffer.pic while results are written to the copy
                        // b, so replaced values never feed later windows. Border pixels within
                        // radius of an edge keep their values.
                        int[] b = new int[imax * jmax];
                        buffer.pic.CopyTo(b, 0);
                        for (int y = radius; y < jmax - radius; y++)
                        {
                            int yy = y * imax;
                            for (int x = radius; x < imax - radius; x++)
                            {
                                int l = 0;
                                int xy = yy + x;
                                // Populate buffer
                                for (int j = -radius; j <= radius; j++)
                                {
                                    int xyj = xy + j * imax;
                                    for (int i = -radius; i <= radius; i++)
                                    {
                                        H[l] = buffer.pic[xyj + i];
                                        l++;
                                    }
                                }
                                // Compute median
                                int median = hmedian(ref H);
                                // Compute absolute difference
                                l = 0;
                                for (int i = 0; i < H.Length; i++)
                                {
                                    if (i != H.Length / 2)
                                    {
                                        D[l] = System.Math.Abs(H[l] - median);
                                        l++;
                                    }
                                }
                                // mad is the median of the deviations in D, and the centre pixel
                                // is replaced only when its distance from the window median
                                // exceeds mad. For example, with median 100 and mad 4, a centre of
                                // 120 gives 20 > 4 and becomes 100, while a centre of 103 is kept.
                                int mad = hmedian(ref D);
                                if (System.Math.Abs(b[yy + x] - median) > mad)
                                    b[yy + x] = median;
                            }
                        }
                        b.CopyTo(buffer.pic, 0);
                    }
                    // Filtre gaussien
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Opération de filtrage gaussien (sigma = " + sigma.ToString() + ")...\r\n";
                    else
                        txtOut.Text += "Gaussian filtering operation (sigma = " + sigma.ToString() + ")...\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    // The Gaussian filter runs on every frame at full resolution before binning,
                    // whatever the value of sigma.
                    gauss_filter(ref buffer, sigma);
                    // Réduction (binning)
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Opération de binning...\r\n";
                    else
                        txtOut.Text += "Binning operation...\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    // With bin_factor 3, a 1000x800 frame becomes 333x266: the leftover column 999
                    // and rows 798 and 799 are dropped, and each output pixel is the sum of 9
                    // inputs.
                    int imax2 = imax / bin_factor;
                    int jmax2 = jmax / bin_factor;
                    int size2 = imax2 * jmax2;
                    int[] Buffer = new int[size2];
                    for (int j = 0; j < jmax2; j++)
                    {
                        for (int i = 0; i < imax2; i++)
                        {
                            int ii = i * bin_factor;
                            int jj = j * bin_factor;
                            int sb = 0;
                            for (int jy = 0; jy < bin_factor; jy++)
                            {
                                int jy2 = jj + jy;
                                if (jy2 > jmax - 1)
                                    break;
                                for (int ix = 0; ix < bin_factor; ix++)
                                {
                                    int ix2 = ii + ix;
                                    if (ix2 > imax - 1)
                                        break;
                                    int xy = ix2 + jy2 * imax;
                                    sb += buffer.pic[xy];
                                }
                            }
                            int xy2 = i + j * imax2;
                            Buffer[xy2] = sb;
                        }
                    }
                    buffer.pic = new int[size2];
                    // imax and jmax are updated along with buffer, so the reverse-order median
                    // filter below walks the binned image.
                    imax = buffer.imax = imax2;
                    jmax = buffer.jmax = jmax2;
                    Buffer.CopyTo(buffer.pic, 0);
                    //Filtre median
                    if (reverse == true && taille_kernel > 1)
                    {
                        if (Global.LANGUE == "FR")
                            txtOut.Text += "Filtrage médian (" + taille_kernel.ToString() + "x" + taille_kernel.ToString() + ")...\r\n";
                        else
                            txtOut.Text += "Median filter (" + taille_kernel.ToString() + "x" + taille_kernel.ToString() + ")...\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        int radius = taille_kernel / 2;
                        int[] H = new int[taille_kernel * taille_kernel];
                        int[] D = new int[H.Length - 1];
                        int[] b = new int[imax * jmax];
                        buffer.pic.CopyTo(b, 0);
                        for (int y = radius; y < jmax - radius; y++)
                        {
                            int yy = y * imax;
                            for (int x = radius; x < imax - radius; x++)
                            {
                                int l = 0;
                                int xy = yy + x;
                                // Populate buffer
                                for (int j = -radius; j <= radius; j++)
                                {
                                    int xyj = xy + j * imax;
                                    for (int i = -radius; i <= radius; i++)
                                    {
                                        H[l] = buffer.pic[xyj + i];
                                        l++;
                                    }
                                }
                                // Compute median
                                int median = hmedian(ref H);
                                // Compute absolute difference
                                l = 0;
                                for (int i = 0; i < H.Length; i++)
                                {
                                    if (i != H.Length / 2)
                                    {
                                        D[l] = System.Math.Abs(H[l] - median);
                                        l++;
                                    }
                                }
                                int mad = hmedian(ref D);
                                if (System.Math.Abs(b[yy + x] - median) > mad)
                                    b[yy + x] = median;
                            }
                        }
                        b.CopyTo(buffer.pic, 0);
                    }

                    // Output naming follows the input mode: a single nom_out file in single-file
                    // mode, otherwise nom_out plus the frame index.
                    if (fic_exist == 0)
                        fic = path + nom_out + Global.FITS;
                    else
                        fic = path + nom_out + k.ToString() + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Sauvegarde de l'image " + fic + "\r\n";
                    else
                        txtOut.Text += "Save image " + fic + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    if (fi.writeFits32(fic, buffer, header) == false)
                        return false;
                }
                // Ok is logged only after every frame has been written.
                txtOut.Text += "Ok.\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Averages frames nom_in+1 through nombre pixel by pixel into the single file nom_out;
        /// both names are used as given, with no path prefix. The header of frame 1 sets the size
        /// of the [frame, pixel] buffer, so all frames must share its width and, when not cropping,
        /// its height. With flag_crop, each frame is first cut to a full-width band of param.wide_y
        /// rows around param.pos_y.
        /// </summary>
        public bool ComputeMoyenne(string nom_in, string nom_out, int nombre, PARAM param, ref FITS_2D header, bool flag_crop, TextBox txtOut)
        {
            try
            {
                FileIO fi = new FileIO();
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Calcul d'une image moyenne...\r\n";
                else
                    txtOut.Text += "Compute mean image...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                IMAGE img = new IMAGE();
                img.pic = null;
                img.date = null;
                img.imax = 0;
                img.jmax = 0;
                img.jd = 0;
                img.exposure = 0;
                img.sh = 4095;
                img.sb = 0;
                // Only the header of frame 1 is read here, to size Buffer before any pixels are
                // loaded.
                string fic = nom_in + "1" + Global.FITS;
                if (fi.readFitsHeader(fic, ref img) == false)
                    return false;
                // Buffer holds every frame at once, one row of pixels per frame, so memory grows
                // with nombre times the frame size.
                int[,] Buffer;
                if (flag_crop)
                    Buffer = new int[nombre, img.imax * param.wide_y];
                else
                    Buffer = new int[nombre, img.imax * img.jmax];
                for (int k = 1; k <= nombre; k++)
                {
                    fic = nom_in + k.ToString() + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text += "Chargement de l'image " + fic + "\r\n";
                    else
                        txtOut.Text += "Load image " + fic + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    if (fi.LoadImage(fic, ref img, ref header) == false)
                        return false;
                    if (flag_crop)
                    {
                        int x1 = 1;
                        int y1;
                        int x2 = img.imax;
                        // Calcul de y1 et y2 pour y avoir une largeur de wide_y pixels
                        y1 = param.pos_y - param.wide_y / 2;
                        int y2 = y1 + param.wide_y - 1;                                   
                        // A failed crop stops the whole averaging run with false.
                        if (Crop(ref img, x1, y1, x2, y2) == false)
                            return false;
                    }
                    // img.pic now holds the cropped or full frame, and its length has to fit the
                    // second dimension of Buffer.
                    for (int i = 0; i < img.pic.Length; i++)
                        Buffer[k - 1, i] = img.pic[i];
                }
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Traitement... \r\n";
                else
                    txtOut.Text += "Processing... \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                // The last loaded image supplies the pixel count and receives the result, so the
                // saved image keeps that frame's dimensions.
                for (int i = 0; i < img.pic.Length; i++)
                {
                    int sb = 0;
                    for (int k = 0; k < nombre; k++)
                        sb += Buffer[k, i];
                    // Integer division truncates the mean: values 10, 11, 12 and 12 sum to 45,
                    // which gives 11 for nombre 4.
                    img.pic[i] = sb / nombre;
                }
                fic = nom_out + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text += "Sauvegarde de l'image " + fic + "\r\n";
                else
                    txtOut.Text += "Save image " + fic + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                if (fi.writeFits32(fic, img, header) == false)
                    return false;
                txtOut.Text += "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
            return true;
        }



        /// <summary>
        /// Stacks frames path+nom_in+1 through nombre and writes the pixel-wise maximum to
        /// path+nom_out; its progress text is in French only. Like ComputeMoyenne, it keeps every
        /// frame in a [frame, pixel] array sized from the header of frame 1, and it reuses the last
        /// loaded image to hold the result.
        /// </summary>
        public bool ComputeMax(string path, string nom_in, string nom_out, int nombre, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                string fic;
                FileIO fi = new FileIO();
                txtOut.Text += "Calcul d'une image max...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                IMAGE img = new IMAGE();
                img.pic = null;
                img.date = null;
                img.imax = 0;
                img.jmax = 0;
                img.jd = 0;
                img.exposure = 0;
                img.sh = 4095;
                img.sb = 0;
                fic = path + nom_in + "1" + Global.FITS;
                if (fi.readFitsHeader(fic, ref img) == false)
                    return false;
                // With nombre 10 and a 2000x1500 frame, this array holds 30 million ints.
                int[,] Buffer = new int[nombre, img.imax * img.jmax];
                for (int k = 1; k <= nombre; k++)
                {
                    fic = path + nom_in + k.ToString() + Global.FITS;
                    txtOut.Text += "Chargement de l'image " + fic + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    if (fi.LoadImage(fic, ref img, ref header) == false)
                        return false;
                    for (int i = 0; i < img.pic.Length; i++)
                        Buffer[k - 1, i] = img.pic[i];
                }
                txtOut.Text += "Traitement... \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                // Ma gathers one pixel's value from every frame before hmax reduces it to the
                // output value, so for values 12, 40 and 7 the output pixel is 40.
                int[] Ma = new int[nombre];
                for (int i = 0; i < img.pic.Length; i++)
                {
                    for (int k = 0; k < nombre; k++)
                        Ma[k] = Buffer[k, i];
                    img.pic[i] = hmax(ref Ma);
                }
                fic = path + nom_out + Global.FITS;
                txtOut.Text += "Sauvegarde de l'image " + fic + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                if (fi.writeFits32(fic, img, header) == false)
                    return false;
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a master offset from frames nom_in+1 through nombre, with names used without a
        /// path prefix. Each frame is first shifted so that its overall median matches the last
        /// frame's. The output pixel is then the median of that pixel across the shifted frames,
        /// written to nom_out.
        /// </summary>
        public bool ComputeOffset(string nom_in, string nom_out, int nombre, PARAM param, ref FITS_2D header, bool flag_crop, TextBox txtOut)
        {
            try
            {
                string fic;
                FileIO fi = new FileIO();
                txtOut.Text += "Calcul d'une image d'offset...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                IMAGE img = new IMAGE();
                img.pic = null;
                img.date = null;
                img.imax = 0;
                img.jmax = 0;
                img.jd = 0;
                img.exposure = 0;
                img.sh = 4095;
                img.sb = 0;
                fic = nom_in + "1" + Global.FITS;
                if (fi.readFitsHeader(fic, ref img) == false)
                    return false;
                int[,] Buffer = new int[nombre, img.imax * img.jmax];
                int[] Median = new int[nombre];
                for (int k = 1; k <= nombre; k++)
                {
                    fic = nom_in + k.ToString() + Global.FITS;
                    txtOut.Text += "Chargement de l'image " + fic + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    if (fi.LoadImage(fic, ref img, ref header) == false)
                        return false;
                    // hmedian takes its array by ref, so it is given a copy; img.pic must stay as
                    // loaded because it is copied into Buffer next.
                    int[] MedianBuf = new int[img.pic.Length];
                    img.pic.CopyTo(MedianBuf, 0);
                    Median[k - 1] = hmedian(ref MedianBuf);
                    for (int i = 0; i < img.pic.Length; i++)
                        Buffer[k - 1, i] = img.pic[i];
                }
                txtOut.Text += "Traitement... \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                // Levels are matched to the last frame: if its median is 1000 and frame k has 990,
                // diff is 10 and every pixel of frame k gains 10. A frame-wide level difference
                // therefore does not shift the stacked value.
                for (int k = 0; k < nombre; k++)
                {
                    int diff = Median[nombre - 1] - Median[k];
                    for (int i = 0; i < img.pic.Length; i++)
                        Buffer[k, i] += diff;
                }
                int[] Ma = new int[nombre];
                for (int i = 0; i < img.pic.Length; i++)
                {
                    for (int k = 0; k < nombre; k++)
                        Ma[k] = Buffer[k, i];
                    // The cross-frame median for each pixel goes into the last loaded image, which
                    // is then saved with the header reference that every LoadImage call received.
                    img.pic[i] = hmedian(ref Ma);
                }
                fic = nom_out + Global.FITS;
                txtOut.Text += "Sauvegarde de l'image " + fic + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                if (fi.writeFits32(fic, img, header) == false)
                    return false;
                txtOut.Text += "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e);
                return false;
            }
            return true;
        }




    }
}
