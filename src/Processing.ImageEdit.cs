/*
 * Resamples and shifts one-dimensional spectra by spline interpolation, scales a spectrum by its
 * mean in a wavelength band, and runs FITS image operations: pixel-wise sum or difference, reading
 * and writing one pixel, rectangular crops, summing a numbered series, scaling a series and
 * rewriting images with a reset header. The image methods share one path: build an empty IMAGE,
 * fill it with FileIO.LoadImage or LoadImageExtension, change the pixels, then save with
 * writeFits32 or writeFits16. Most file names are folder plus base name plus Global.FITS, and
 * batch methods append a counter 1..nombre to the base name. In methods that load into the header
 * parameter, each load replaces it, so it ends with the last loaded file's header plus any edits
 * made before writing. Progress goes to a TextBox, and Application.DoEvents lets the window
 * repaint during long loops.
 */
using System;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace dalsavan
{
    internal partial class Processing
    {
        /// <summary>
        /// Resamples the spectrum in table_input onto the abscissas of table_ref. Both tables are
        /// laid out [2, points], with row 0 holding abscissas and row 1 values, and table_output is
        /// replaced by a new [2, nref] table. The range test uses table_input[0, 0] and
        /// table_input[0, n - 1] as bounds, so the input abscissas are expected in ascending order.
        /// Reference points outside that range get the value -32000 instead of an interpolated
        /// value. flag_interpol is passed to seval unchanged.
        /// </summary>
        public void SameBase2(double[,] table_ref, double[,] table_input, ref double[,] table_output, bool flag_interpol)
        {
            int nref = table_ref.GetLength(1);     // Nombre de points du spectre de référence en pixels
            int n = table_input.GetLength(1);      // Nombre de points du spectre d'entrée en pixels

            // spline is given x, y and the work arrays z, sig and b, and the same arrays are then
            // handed to every seval call below, so none of them may be altered between the two
            // steps.
            double[] x = new double[n];
            double[] y = new double[n];
            double[] z = new double[n];
            double[] sig = new double[n];
            double[] b = new double[n];
            double[] pt = new double[n];

            // The output size follows the reference, not the input: with nref = 500 and n = 800
            // the result has 500 columns.
            table_output = new double[2, nref];

            for (int j = 0; j < n; j++)
            {
                x[j] = table_input[0, j];
                y[j] = table_input[1, j];
            }

            MathLib calcul = new MathLib();

            // spline runs once for the whole input and must come before any seval call, which
            // reads the arrays it was given.
            calcul.spline(n, x, y, z, sig, b);

            for (int i = 0; i < nref; i++)
            {
                double t = table_ref[0, i];

                // Example: if the input covers 4000 to 7000 and a reference abscissa is 3990, the
                // point gets -32000 as its value while keeping 3990 as its abscissa; a point at
                // exactly 4000 or 7000 is still interpolated.
                if (t < table_input[0, 0] || t > table_input[0, n - 1])
                {
                    table_output[1, i] = -32000;
                    table_output[0, i] = t;
                }
                else
                {
                    // The abscissa is copied to row 0 in both branches, so table_output[0, i]
                    // always equals table_ref[0, i].
                    double pt1 = calcul.seval(n, t, x, y, z, sig, b, flag_interpol);

                    table_output[1, i] = pt1;
                    table_output[0, i] = t;

                }
            }
        }


       /// <summary>
       /// Shifts a spectrum in place along its abscissa by delta_lambda. Unlike SameBase2, spectre
       /// is laid out [points, 2], with column 0 holding wavelengths and column 1 values. Each
       /// value is replaced by the spline value at its wavelength minus delta_lambda, so features
       /// move toward larger wavelengths when delta_lambda is positive. The samples at the edge
       /// uncovered by the shift are then set to the nearest filled value and flagged with 1 in
       /// mask, which needs at least n entries. Any exception is shown in a message box and is not
       /// passed to the caller.
       /// </summary>
       public void TranslateSpectre(double[,] spectre, int[] mask, double delta_lambda)
        {
            try
            {
                MathUtil calcul = new MathUtil();
                int n = spectre.GetLength(0);

                double[] x = new double[n];
                double[] y = new double[n];
                double[] z = new double[n];
                double[] sig = new double[n];
                double[] b = new double[n];

                // The columns are copied out first because the loop below overwrites spectre[i,
                // 1]. The spline is built from these copies, so each interpolation still reads the
                // unshifted values.
                for (int j = 0; j < n; j++)
                {
                    x[j] = spectre[j, 0];
                    y[j] = spectre[j, 1];
                }

                calcul.spline(n, x, y, z, sig, b);

                for (int i = 0; i < n; i++)
                {
                    // Example: with delta_lambda = 0.5, the value stored at 6563.0 is the spline
                    // value at 6562.5.
                    double t = spectre[i, 0] - delta_lambda;

                    // interpolation
                    double pt1 = calcul.seval(n, t, x, y, z, sig, b);

                    spectre[i, 1] = pt1;
                }

    

                // dlambda is the mean sampling step: the full span divided by n - 1 intervals. For
                // 1001 points from 6000 to 7000 it is 1.0.
                double dlambda = (spectre[n - 1, 0] - spectre[0, 0]) / (n - 1);


                // ni is the number of edge samples to fill: the shift in steps, rounded down, plus
                // one. Example: delta_lambda = 0.25 with a step of 0.1 gives (int)2.5 + 1 = 3.
                int ni = (int)(Math.Abs(delta_lambda) / dlambda) + 1;
                

                // A positive shift makes the first samples look up wavelengths below spectre[0,
                // 0], so the start is filled with the first sample past the gap, spectre[ni, 1]. A
                // zero or negative shift fills the end with spectre[n - ni - 1, 1] instead; with
                // delta_lambda = 0 this still marks the last sample.
                if (delta_lambda > 0)
                {
                    for (int i = 0; i < ni; i++)
                    {
                        spectre[i, 1] = spectre[ni, 1];
                        mask[i] = 1;
                    }
                }
                else
                {
                     for (int i = n - ni; i < n; i++)
                    {
                        spectre[i, 1] = spectre[n - ni - 1, 1];
                        mask[i] = 1;
                    }
                }
               
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
            }
        }

        /// <summary>
        /// Applies the same in-place shift and edge fill as TranslateSpectre, but the shift is
        /// given as a velocity. It is converted for each sample into a wavelength offset
        /// proportional to that sample's wavelength, so redder samples move further.
        /// </summary>
        public void TranslateSpectre2(double[,] spectre, int[] mask,double shift)
        {
            try
            {
                MathUtil calcul = new MathUtil();
                int n = spectre.GetLength(0);

                double[] x = new double[n];
                double[] y = new double[n];
                double[] z = new double[n];
                double[] sig = new double[n];
                double[] b = new double[n];
                // The speed of light in km/s, so shift is expected in km/s.
                double v = 299792.458;

                for (int j = 0; j < n; j++)
                {
                    x[j] = spectre[j, 0];
                    y[j] = spectre[j, 1];
                }

                calcul.spline(n, x, y, z, sig, b);
                double dl = 0;
                for (int i = 0; i < n; i++)
                {
                     // Example: shift = 30 with a sample at 6563 gives dl = 30 / 299792.458 × 6563
                     // ≈ 0.657, so the value stored there is read from about 6562.343.
                     dl = (shift/v)*spectre[i,0];

                    double t = spectre[i, 0] - dl;

                    // interpolation
                    double pt1 = calcul.seval(n, t, x, y, z, sig, b);

                    spectre[i, 1] = pt1;
                }



                // After the loop, dl still holds the offset of the last sample. When wavelengths
                // ascend, that is the largest offset, so the edge width below is sized for that
                // sample.
                double dlambda = (spectre[n - 1, 0] - spectre[0, 0]) / (n - 1);


                // Example: dl ≈ 0.657 and a step of 0.1 give (int)6.57 + 1 = 7 edge samples.
                int ni = (int)(Math.Abs(dl) / dlambda) + 1;


                // This is the same sign test as in TranslateSpectre: a positive velocity fills the
                // start from spectre[ni, 1], otherwise the end is filled from spectre[n - ni - 1,
                // 1], and each filled index is marked in mask.
                if (dl > 0)
                {
                    for (int i = 0; i < ni; i++)
                    {
                        spectre[i, 1] = spectre[ni, 1];
                        mask[i] = 1;
                    }
                }
                else
                {
                    for (int i = n - ni; i < n; i++)
                    {
                        spectre[i, 1] = spectre[n - ni - 1, 1];
                        mask[i] = 1;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message);
            }
        }

        /// <summary>
        /// Divides every value of spectre (layout [points, 2]) by the mean value found strictly
        /// between lambda1 and lambda2, so that band then averages to 1. The bounds may be given in
        /// either order. When no sample lies in the band, a message in the language set by
        /// Global.LANGUE is shown and the spectrum is left unchanged.
        /// </summary>
        public void Compute_Normalisation(double[,] spectre, double lambda1, double lambda2)
        {
            int n = spectre.GetLength(0);

            if (lambda1 > lambda2)
            {
                double t = lambda1;
                lambda1 = lambda2;
                lambda2 = t;
            }

            double v = 0;
            int icpt = 0;
            for (int i = 0; i < n; i++)
            {
                // The strict comparisons exclude samples sitting exactly on a bound: with bounds
                // 6500 and 6600, a sample at 6500.0 is not counted.
                if (spectre[i, 0] > lambda1 && spectre[i, 0] < lambda2)
                {
                    v += spectre[i, 1];
                    icpt++;
                }
            }

            if (icpt == 0)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Normalisation impossible du profil spectral dans le domaine ( " + lambda1.ToString() + " - " + lambda2.ToString() + " ).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Unable to normalize spectral profile in the domain ( " + lambda1.ToString() + " - " + lambda2.ToString() + " ).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
                return;
            }

            // Example: in-band values 2 and 4 give vm = 3, so a value of 6 becomes 2. A zero mean
            // is replaced by 1 so the division stays defined, which leaves the spectrum as it was.
            double vm = v / icpt;
            if (vm == 0) vm = 1;
            for (int i = 0; i < n; i++)
            {
                spectre[i, 1] = spectre[i, 1] / vm;
            }


        }


        /// <summary>
        /// Adds (flag 0) or subtracts (any other flag) image2 from image1 pixel by pixel and writes
        /// the result as result plus Global.FITS, logging each step to txtOut in the language set
        /// by Global.LANGUE. Returns false when a load or write fails, when the sizes differ, or
        /// when an exception occurs; exceptions are also shown in a message box.
        /// </summary>
        public bool AddDif(string path, string image1, string image2, int flag, string result, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                FileIO f = new FileIO();
                string path1 = path + image1 + Global.FITS;
                string path2 = path + image2 + Global.FITS;
                if (Global.LANGUE == "FR")
                {
                    if (flag == 0)
                        txtOut.Text = txtOut.Text + "Calcul de " + path1 + " + " + path2 + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Calcul de " + path1 + " - " + path2 + "\r\n";
                }
                else
                {
                    if (flag == 0)
                        txtOut.Text = txtOut.Text + "Compute " + path1 + " + " + path2 + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Compute " + path1 + " - " + path2 + "\r\n";
                }
                // Moving the caret to the end and scrolling keeps the newest line visible, and
                // DoEvents lets the TextBox repaint before the file loads hold the UI thread.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                // Each IMAGE starts with no pixels and zeroed size fields, with sh at 4095 and sb
                // at 0, before LoadImage fills it.
                IMAGE buffer2 = new IMAGE();
                buffer2.pic = null;
                buffer2.date = null;
                buffer2.imax = 0;
                buffer2.jmax = 0;
                buffer2.jd = 0;
                buffer2.exposure = 0;
                buffer2.sh = 4095;
                buffer2.sb = 0;
                // image2 is loaded before image1 into the same header, so exp2 must be read right
                // after this load, before image1's keywords replace it.
                if (!f.LoadImage(path2, ref buffer2, ref header)) return false;
                double exp2 = header.exptime;

                IMAGE buffer1 = new IMAGE();
                buffer1.pic = null;
                buffer1.date = null;
                buffer1.imax = 0;
                buffer1.jmax = 0;
                buffer1.jd = 0;
                buffer1.exposure = 0;
                buffer1.sh = 4095;
                buffer1.sb = 0;
                if (!f.LoadImage(path1, ref buffer1, ref header)) return false;
                double exp1 = header.exptime;

                // Pixels are paired by index, so both images must have the same width imax and
                // height jmax.
                if (buffer1.imax != buffer2.imax || buffer1.jmax != buffer2.jmax)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("La taille des images est incompatible.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("The image sizes are not compatible.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (flag == 0)
                {
                    // Each index is written only by its own iteration, so the parallel loop needs
                    // no locking. The sum is stored back into buffer1, which becomes the output.
                    System.Threading.Tasks.Parallel.For(0, buffer1.pic.Length, i =>
                    {
                        buffer1.pic[i] = buffer1.pic[i] + buffer2.pic[i];
                    });

                    // Only a sum changes the exposure: adding a 60 s frame and a 30 s frame gives
                    // 90 s, while a difference keeps image1's exposure.
                    header.exptime = exp2 + exp1; 
                }
                else
                {
                    System.Threading.Tasks.Parallel.For(0, buffer1.pic.Length, i =>
                    {
                        buffer1.pic[i] = buffer1.pic[i] - buffer2.pic[i];
                    });
                }
                string path3 = path + result + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de l'image resultat : " + path3 + System.Environment.NewLine;
                else
                    txtOut.Text = txtOut.Text + "Save result image : " + path3 + System.Environment.NewLine;

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                // Both flags write buffer1 with image1's header through writeFits32.
                if (!f.writeFits32(path3, buffer1,header)) return false;
                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
                return false;
            }
        }


        /// <summary>
        /// Sets one pixel of entree to v and saves the whole image under sortie; px and py are a
        /// 1-based column and row. Returns false without writing when the coordinates fall outside
        /// 1..imax or 1..jmax, or when a load or write fails.
        /// </summary>
        public bool PutPixel(string path, string entree, string sortie, int px, int py, int v, ref FITS_2D header)
        {
            try
            {

                FileIO f = new FileIO();
                string path1 = path + entree + Global.FITS;

                IMAGE buffer1 = new IMAGE();
                buffer1.pic = null;
                buffer1.date = null;
                buffer1.imax = 0;
                buffer1.jmax = 0;
                buffer1.jd = 0;
                buffer1.exposure = 0;
                buffer1.sh = 4095;
                buffer1.sb = 0;
                if (!f.LoadImage(path1, ref buffer1, ref header)) return false;

                // The image is loaded before the coordinates are checked, so a bad position still
                // costs a full read, and header has already been replaced when false is returned.
                if (px < 1 || py < 1) return false;
                if (px > buffer1.imax || py > buffer1.jmax) return false;

                // Pixels are stored row by row with imax pixels per row. Example: px = 3 and py =
                // 2 on an image 100 pixels wide give m = 1 × 100 + 2 = 102.
                int m = (py - 1) * buffer1.imax + (px - 1);

                buffer1.pic[m] = v;

                path1 = path + sortie + Global.FITS;

                if (!f.writeFits32(path1, buffer1,header)) return false;

                return true;
            }
            catch (Exception ed)
            {
                MessageBox.Show("Erreur : " + ed);
                return false;
            }
        }

        /// <summary>
        /// Reads one pixel of entree into v, using the same 1-based coordinates, bounds checks and
        /// row-major index as PutPixel. Nothing is written to disk, and v is left untouched when
        /// false is returned.
        /// </summary>
        public bool GetPixel(string path, string entree, int px, int py, ref int v,ref FITS_2D header)
        {
            try
            {

                FileIO f = new FileIO();
                string path1 = path + entree + Global.FITS;
                IMAGE buffer1 = new IMAGE();
                buffer1.pic = null;
                buffer1.date = null;
                buffer1.imax = 0;
                buffer1.jmax = 0;
                buffer1.jd = 0;
                buffer1.exposure = 0;
                buffer1.sh = 4095;
                buffer1.sb = 0;
                if (!f.LoadImage(path1, ref buffer1, ref header)) return false;

                if (px < 1 || py < 1) return false;
                if (px > buffer1.imax || py > buffer1.jmax) return false;

                int m = (py - 1) * buffer1.imax + (px - 1);

                v = buffer1.pic[m];

                return true;

            }
            catch (Exception ed)
            {
                MessageBox.Show("Erreur : " + ed.ToString());
                return false;
            }
        }



        /// <summary>
        /// Crops entree to the rectangle (x1, y1)–(x2, y2) with Crop and saves it as sortie. The
        /// corner convention and checks belong to Crop, and a false from Crop stops the call before
        /// anything is written.
        /// </summary>
        public bool Window(string path, string entree, string sortie, int x1, int y1, int x2, int y2,  ref FITS_2D header)
        {
            try
            {

                FileIO f = new FileIO();
                string path1 = path + entree + Global.FITS;
                string path2 = path + sortie + Global.FITS;

      

                IMAGE buffer1 = new IMAGE();
                buffer1.pic = null;
                buffer1.date = null;
                buffer1.imax = 0;
                buffer1.jmax = 0;
                buffer1.jd = 0;
                buffer1.exposure = 0;
                buffer1.sh = 4095;
                buffer1.sb = 0;
                if (!f.LoadImage(path1, ref buffer1, ref header)) return false;

                if (!Crop(ref buffer1, x1, y1, x2, y2)) return false;


                if (!f.writeFits32(path2, buffer1,header)) return false;



                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
                return false;
            }
        }


        /// <summary>
        /// Batch version of the crop: each numbered entree file is cut to the same rectangle and
        /// saved as the numbered sortie file. It stops at the first failure, and the outputs
        /// written before that stay on disk.
        /// </summary>
        public bool Window(string path, string entree, string sortie,int nombre, int x1, int y1, int x2, int y2, ref FITS_2D header, TextBox txtOut)
        {
            try
            {

                FileIO f = new FileIO();
                // One IMAGE is reused for every file, so each LoadImage call is passed the buffer
                // left by the previous file.
                IMAGE buffer1 = new IMAGE();
                buffer1.pic = null;
                buffer1.date = null;
                buffer1.imax = 0;
                buffer1.jmax = 0;
                buffer1.jd = 0;
                buffer1.exposure = 0;
                buffer1.sh = 4095;
                buffer1.sb = 0;
                for (int kk = 1; kk <= nombre; kk++)
                {
                    // Names are built as base name plus counter with no padding: entree "img" and
                    // kk = 3 give path + "img3" + Global.FITS.
                    string path1 = path + entree + (kk.ToString()) + Global.FITS;
                    string path2 = path + sortie + (kk.ToString()) + Global.FITS;

                    if (!f.LoadImage(path1, ref buffer1, ref header)) return false;

                    if (!Crop(ref buffer1, x1, y1, x2, y2)) return false;

                    if (!f.writeFits32(path2, buffer1, header)) return false;

                    // A line is logged only after the write succeeds, so the log lists exactly the
                    // files produced.
                    txtOut.Text = txtOut.Text + path1 + " ---> " + path2 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
                return false;
            }
        }



        /// <summary>
        /// Crops like the first Window overload, but reads from path_in, writes to path_out, and
        /// uses entree and sortie as complete file names with no Global.FITS added. No check
        /// follows Crop2, so the image is written after it in every case that does not throw.
        /// </summary>
        public bool Window(string path_in, string path_out, string entree, string sortie, int x1, int y1, int x2, int y2, ref FITS_2D header)
        {
            try
            {

                FileIO f = new FileIO();
                string path1 = path_in + entree;
                string path2 = path_out + sortie;



                IMAGE buffer1 = new IMAGE();
                buffer1.pic = null;
                buffer1.date = null;
                buffer1.imax = 0;
                buffer1.jmax = 0;
                buffer1.jd = 0;
                buffer1.exposure = 0;
                buffer1.sh = 4095;
                buffer1.sb = 0;
                if (!f.LoadImage(path1, ref buffer1, ref header)) return false;

                Crop2(ref buffer1, x1, y1, x2, y2);


                if (!f.writeFits32(path2, buffer1,header)) return false;



                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
                return false;
            }
        }


        /// <summary>
        /// Crops a window of size wx by wy centred on (cx, cy) in 1-based coordinates and clamps it
        /// to the image. The window is saved as sortie, and the new width and height are returned
        /// through imax and jmax.
        /// </summary>
        public bool crop_Window(string path, string entree, string sortie, int cx, int cy, int wx, int wy, ref int imax, ref int jmax, ref FITS_2D header)
        {
            try
            {
                FileIO f = new FileIO();
                string path1 = path + entree + Global.FITS;
                string path2 = path + sortie + Global.FITS;

                IMAGE buffer1 = new IMAGE();
                buffer1.pic = null;
                buffer1.date = null;
                buffer1.imax = 0;
                buffer1.jmax = 0;
                buffer1.jd = 0;
                buffer1.exposure = 0;
                buffer1.sh = 4095;
                buffer1.sb = 0;
                if (!f.LoadImage(path1, ref buffer1, ref header)) return false;

                // Example: cx = 100 and wx = 50 give x1 = 75 and x2 = 124, which is 50 columns; an
                // odd wx = 51 also gives 50 because wx / 2 truncates to 25. Near the border, cx =
                // 10 gives x1 = -15, which is raised to 1, so the window comes out narrower.
                int x1 = cx - wx / 2; if (x1 < 1) x1 = 1;
                int x2 = cx + wx / 2 - 1; if (x2 > buffer1.imax) x2 = buffer1.imax;
                int y1 = cy - wy / 2; if (y1 < 1) y1 = 1;
                int y2 = cy + wy / 2 - 1; if (y2 > buffer1.jmax) y2 = buffer1.jmax;

                if (!Crop(ref buffer1, x1, y1, x2, y2)) return false;

                if (!f.writeFits32(path2, buffer1,header)) return false;

                // imax and jmax are read after Crop, so they give the cropped size, and they are
                // set only when the write succeeds.
                imax = buffer1.imax;
                jmax = buffer1.jmax;

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
                return false;
            }
        }

         /// <summary>
         /// Applies the same add or subtract as the other AddDif, without progress output; its
         /// size-mismatch message is always in French.
         /// </summary>
         public  bool AddDif(string path, string image1, string image2,int flag, string result, ref FITS_2D header)
        {
            try
            {
                FileIO f = new FileIO();
                string path1 = path + image1 + Global.FITS;
                string path2 = path + image2 + Global.FITS;
              
                IMAGE buffer2 = new IMAGE();
                buffer2.pic = null;
                buffer2.date = null;
                buffer2.imax = 0;
                buffer2.jmax = 0;
                buffer2.jd = 0;
                buffer2.exposure = 0;
                buffer2.sh = 4095;
                buffer2.sb = 0;
                // As in the overload above, image2 is read first, so exp2 is saved before image1's
                // header replaces it.
                if (!f.LoadImage(path2, ref buffer2, ref header)) return false;
                double exp2 = header.exptime;

                IMAGE buffer1 = new IMAGE();
                buffer1.pic = null;
                buffer1.date = null;
                buffer1.imax = 0;
                buffer1.jmax = 0;
                buffer1.jd = 0;
                buffer1.exposure = 0;
                buffer1.sh = 4095;
                buffer1.sb = 0;
                if (!f.LoadImage(path1, ref buffer1, ref header)) return false;
                double exp1 = header.exptime;

                if (buffer1.imax != buffer2.imax || buffer1.jmax != buffer2.jmax)
                {
     
                    MessageBox.Show("La taille des images est incompatible.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }
                if (flag == 0)
                {
                    System.Threading.Tasks.Parallel.For(0, buffer1.pic.Length, i =>
                    {
                        buffer1.pic[i] = buffer1.pic[i] + buffer2.pic[i];
                    });

                    // exptime becomes the sum only for addition; subtraction keeps image1's value.
                    header.exptime = exp1 + exp2;

                }
                else
                {
                    System.Threading.Tasks.Parallel.For(0, buffer1.pic.Length, i =>
                    {
                        buffer1.pic[i] = buffer1.pic[i] - buffer2.pic[i];
                    });
                }
                string path3 = path + result + Global.FITS;
                if (!f.writeFits32(path3, buffer1,header)) return false;
              
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sums the numbered generique files into result. The first image is copied to result, then
        /// each following image is added into it through AddDif, so result is reread and rewritten
        /// once per image and holds a running total on disk. Progress reaches txtOut through
        /// AddDif. With nombre = 1, the result is just a copy of the first file.
        /// </summary>
        public bool Add2(string path, string generique,int nombre,  string result, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                FileIO f = new FileIO();
                string path1;
                IMAGE buffer1 = new IMAGE();
                buffer1.pic = null;
                buffer1.date = null;
                buffer1.imax = 0;
                buffer1.jmax = 0;
                buffer1.jd = 0;
                buffer1.exposure = 0;
                buffer1.sh = 4095;
                buffer1.sb = 0;

                path1 = path + generique + "1" + Global.FITS;
                if (!f.LoadImage(path1, ref buffer1, ref header)) return false;
                path1 = path + result + Global.FITS;
                if (!f.writeFits32(path1, buffer1,header)) return false;

                for (int kk = 2; kk <= nombre; kk++)
                {
                    path1 = generique + kk.ToString();
                    // result is passed both as image2 and as the output, so it is loaded first and
                    // overwritten last. The header kept is image kk's with the accumulated
                    // exposure: three 60 s frames end with exptime 180.
                    if (!AddDif(path, path1, result, 0, result, ref header, txtOut)) return false;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
            }
            return true;
        }


        /// <summary>
        /// Builds the same running sum as the Add2 above, through the AddDif overload that writes
        /// no progress.
        /// </summary>
        public bool Add2(string path, string generique, int nombre, string result, ref FITS_2D header)
        {
            try
            {
                FileIO f = new FileIO();
                string path1;
                IMAGE buffer1 = new IMAGE();
                buffer1.pic = null;
                buffer1.date = null;
                buffer1.imax = 0;
                buffer1.jmax = 0;
                buffer1.jd = 0;
                buffer1.exposure = 0;
                buffer1.sh = 4095;
                buffer1.sb = 0;

                path1 = path + generique + "1" + Global.FITS;
                if (!f.LoadImage(path1, ref buffer1, ref header)) return false;
                path1 = path + result + Global.FITS;
                if (!f.writeFits32(path1, buffer1,header)) return false;

                for (int kk = 2; kk <= nombre; kk++)
                {
                    path1 = generique + kk.ToString();
                    if (!AddDif(path, path1, result, 0, result, ref header)) return false;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
            }
            return true;
        }
        /// <summary>
        /// Applies CoefMult with coef to each numbered entree file, writes the matching numbered
        /// sortie file, and logs each pair. The first CoefMult returning false stops the series
        /// with false.
        /// </summary>
        public bool Mult2(string path, string entree, string sortie,double coef, int nombre, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                FileIO f = new FileIO();
                string path1,path2;
   
                for (int kk = 1; kk <= nombre; kk++)
                {
                    path1 = entree + kk.ToString();
                    path2 = sortie + kk.ToString();
                    // Names are passed without path or extension because CoefMult takes path
                    // separately; header goes to every call by ref.
                    if (!CoefMult(path, path1, coef, path2, ref header)) return false;
                    txtOut.Text = txtOut.Text + path1 + " ---> " + path2 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
            }
            return true;
        }


        /// <summary>
        /// Rewrites entree as a 16-bit image named sortie + ".fit". The image is loaded into the
        /// class field header_tmp, not into header. Most of header_tmp's fields are then reset to
        /// fixed values or blank text before writeFits16 receives it, so date, exposure, object and
        /// site fields are cleared.
        /// </summary>
        public bool Conversion(string path, string entree, string sortie, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                FileIO f = new FileIO();
                string path1,path2;

                path1 = path + entree + Global.FITS;
                path2 = path + sortie + ".fit";

                IMAGE buffer1 = new IMAGE();
                buffer1.pic = null;
                buffer1.date = null;
                buffer1.imax = 0;
                buffer1.jmax = 0;
                buffer1.jd = 0;
                buffer1.exposure = 0;
                buffer1.sh = 4095;
                buffer1.sb = 0;
                if (!f.LoadImage(path1, ref buffer1, ref header_tmp)) return false;

                path2 = path + sortie + ".fit";

                // These fixed values, including naxis1 and naxis2 of 256, replace whatever the
                // loaded file declared, while the pixels in buffer1 keep the size LoadImage gave
                // them.
                header_tmp.bitpix = 16;
                header_tmp.naxis = 2;
                header_tmp.naxis1 = 256;
                header_tmp.naxis2 = 256;
                header_tmp.bscale = 1;
                header_tmp.bzero = 0;
                header_tmp.bin1 = 1;
                header_tmp.bin2 = 1;

                header_tmp.date_obs = "";
                header_tmp.date_end = "";
                header_tmp.exptime = 0;
                header_tmp.objname = "";
                header_tmp.observer = "";
                header_tmp.telescop = "";
                header_tmp.swcreate = "";
                header_tmp.sitename = "";
                header_tmp.sitelong = "";
                header_tmp.sitelat = "";
                header_tmp.siteelev = "";
                header_tmp.comment1 = "";
                header_tmp.comment2 = "";

                if (!f.writeFits16(path2, buffer1, header_tmp, false)) return false;

                txtOut.Text = txtOut.Text + path1 + " ---> " + path2 + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
            }
            return true;
        }



        /// <summary>
        /// Works like Conversion, but loads with LoadImageExtension and names the output with
        /// Global.FITS instead of ".fit".
        /// </summary>
        public bool ConversionMicro(string path, string entree, string sortie, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                FileIO f = new FileIO();
                string path1,path2;

                path1 = path + entree + Global.FITS;
                path2 = path + sortie + Global.FITS;

                IMAGE buffer1 = new IMAGE();
                buffer1.pic = null;
                buffer1.date = null;
                buffer1.imax = 0;
                buffer1.jmax = 0;
                buffer1.jd = 0;
                buffer1.exposure = 0;
                buffer1.sh = 4095;
                buffer1.sb = 0;
                if (!f.LoadImageExtension(path1, ref buffer1, ref header_tmp)) return false;


                header_tmp.bitpix = 16;
                header_tmp.naxis = 2;
                header_tmp.naxis1 = 256;
                header_tmp.naxis2 = 256;
                header_tmp.bscale = 1;
                header_tmp.bzero = 0;
                header_tmp.bin1 = 1;
                header_tmp.bin2 = 1;

                header_tmp.date_obs = "";
                header_tmp.date_end = "";
                header_tmp.exptime = 0;
                header_tmp.objname = "";
                header_tmp.observer = "";
                header_tmp.telescop = "";
                header_tmp.swcreate = "";
                header_tmp.sitename = "";
                header_tmp.sitelong = "";
                header_tmp.sitelat = "";
                header_tmp.siteelev = "";
                header_tmp.comment1 = "";
                header_tmp.comment2 = "";

                if (!f.writeFits16(path2, buffer1, header_tmp, false)) return false;

                txtOut.Text = txtOut.Text + path1 + " ---> " + path2 + "\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
            }
            return true;
        }


        /// <summary>
        /// Batch form of Conversion for the numbered entree files, writing each as sortie plus
        /// counter plus ".fit". A new IMAGE is built for each file, header_tmp is reloaded and
        /// reset every time, and the first load or write failure returns false.
        /// </summary>
        public bool Conversion2(string path, string entree, string sortie, int nombre, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                FileIO f = new FileIO();
                for (int kk = 1; kk <= nombre; kk++)
                {
                    string path1 = path + entree + kk.ToString() + Global.FITS;
                    IMAGE buffer1 = new IMAGE();
                    buffer1.pic = null;
                    buffer1.date = null;
                    buffer1.imax = 0;
                    buffer1.jmax = 0;
                    buffer1.jd = 0;
                    buffer1.exposure = 0;
                    buffer1.sh = 4095;
                    buffer1.sb = 0;

                    if (!f.LoadImage(path1, ref buffer1, ref header_tmp)) return false;

                    string path2 = path + sortie + kk.ToString() + ".fit";

                    header_tmp.bitpix = 16;
                    header_tmp.naxis = 2;
                    header_tmp.naxis1 = 256;
                    header_tmp.naxis2 = 256;
                    header_tmp.bscale = 1;
                    header_tmp.bzero = 0;
                    header_tmp.bin1 = 1;
                    header_tmp.bin2 = 1;

                    header_tmp.date_obs = "";
                    header_tmp.date_end = "";
                    header_tmp.exptime = 0;
                    header_tmp.objname = "";
                    header_tmp.observer = "";
                    header_tmp.telescop = "";
                    header_tmp.swcreate = "";
                    header_tmp.sitename = "";
                    header_tmp.sitelong = "";
                    header_tmp.sitelat = "";
                    header_tmp.siteelev = "";
                    header_tmp.comment1 = "";
                    header_tmp.comment2 = "";

                    if (!f.writeFits16(path2, buffer1, header_tmp,false)) return false;
                    txtOut.Text = txtOut.Text + path1 + " ---> " + path2 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
            }
            return true;
        }


        /// <summary>
        /// Batch form of ConversionMicro: each numbered file is loaded with LoadImageExtension, its
        /// header_tmp is reset, and it is written as sortie plus counter plus Global.FITS. The
        /// first load or write failure returns false.
        /// </summary>
        public bool ConversionMicro2(string path, string entree, string sortie, int nombre, ref FITS_2D header, TextBox txtOut)
        {
            try
            {
                FileIO f = new FileIO();
                for (int kk = 1; kk <= nombre; kk++)
                {
                    string path1 = path + entree + kk.ToString() + Global.FITS;
                    IMAGE buffer1 = new IMAGE();
                    buffer1.pic = null;
                    buffer1.date = null;
                    buffer1.imax = 0;
                    buffer1.jmax = 0;
                    buffer1.jd = 0;
                    buffer1.exposure = 0;
                    buffer1.sh = 4095;
                    buffer1.sb = 0;

                    if (!f.LoadImageExtension(path1, ref buffer1, ref header_tmp)) return false;

                    string path2 = path + sortie + kk.ToString() + Global.FITS;

                    header_tmp.bitpix = 16;
                    header_tmp.naxis = 2;
                    header_tmp.naxis1 = 256;
                    header_tmp.naxis2 = 256;
                    header_tmp.bscale = 1;
                    header_tmp.bzero = 0;
                    header_tmp.bin1 = 1;
                    header_tmp.bin2 = 1;

                    header_tmp.date_obs = "";
                    header_tmp.date_end = "";
                    header_tmp.exptime = 0;
                    header_tmp.objname = "";
                    header_tmp.observer = "";
                    header_tmp.telescop = "";
                    header_tmp.swcreate = "";
                    header_tmp.sitename = "";
                    header_tmp.sitelong = "";
                    header_tmp.sitelat = "";
                    header_tmp.siteelev = "";
                    header_tmp.comment1 = "";
                    header_tmp.comment2 = "";

                    if (!f.writeFits16(path2, buffer1, header_tmp, false)) return false;
                    txtOut.Text = txtOut.Text + path1 + " ---> " + path2 + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.ToString());
            }
            return true;
        }

    }
}
