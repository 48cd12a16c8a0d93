/*
 * Handles the spectrum profile panel picPlot3 of Form1. The current profile lives in
 * profil_courant, an n-by-2 array whose column 0 is the wavelength and column 1 the intensity.
 * Pixels map to rows through m_profil_x0 and m_scale_profil. Pairs of double-clicks select a span;
 * the active mode flag then decides what happens to it: normalise overwrites the span with
 * interpolated values, crop shrinks the profile to it, FWHM measures a line in it, and dispersion
 * records a line position. Paint redraws the frame, cursor and one to three curves chosen by
 * m_nb_graph_to_plot, and only a completed paint sets m_profil_valide. MouseMove, filtre_spectre,
 * MakeShift and Make_Normalisation need that flag, and the last three rebuild intensities from
 * profil_courant_copie, the saved reference copy.
 */
#pragma warning disable 1591

namespace dalsavan
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    public partial class Form1 : Form
    {
        /// <summary>
        /// Two-step selection: the first double-click stores pos1 and sets StateSelect; the second
        /// stores pos2, clears StateSelect and runs the action for whichever mode flag is set,
        /// checked in the order normalise, crop, FWHM, dispersion.
        /// </summary>
        private void picPlot3_DoubleClick(object sender, EventArgs e)
        {
            if (this.showStateNormalise || this.showStateDecouper || this.showStateFwhm || this.showStateDispersion && this.profil_courant != null)
            {
                if (!this.StateSelect)
                {
                    Point mouse_position1 = System.Windows.Forms.Cursor.Position;
                    mouse_position1 = this.picPlot3.PointToClient(mouse_position1);
                    // Pixel to row: row = m_profil_x0 + X / m_scale_profil. For example, x0 = 100,
                    // scale 0.5 and X = 40 give row 180. The result is then clamped to the range
                    // 0..n-1.
                    this.pos1 = this.m_profil_x0 + (int)((double)mouse_position1.X / this.m_scale_profil);
                    // Length counts every element of the two-column array, so Length / 2 is the
                    // number of rows.
                    int spectreLength1 = this.profil_courant.Length / 2;
                    if (this.pos1 < 0)
                        this.pos1 = 0;
                    if (this.pos1 > (spectreLength1 - 1))
                        this.pos1 = spectreLength1 - 1;

                    // Flipping the flag sends the next double-click into the second-point branch.
                    // Cursor colour 1 makes Paint draw the thick black marker while the first
                    // point is pending.
                    this.StateSelect = !this.StateSelect;
                    this.m_cursor_color = 1;  // color_line = black

                    if (this.showStateDecouper)
                    {
                        // The crop dialog is shown the wavelength of the clicked row, not the row
                        // index.
                        this.frm_decouper.W1 = this.profil_courant[this.pos1, 0];
                    }
                }
                else
                {
                    Point mouse_position2 = System.Windows.Forms.Cursor.Position;
                    mouse_position2 = this.picPlot3.PointToClient(mouse_position2);
                    this.pos2 = this.m_profil_x0 + (int)((double)mouse_position2.X / this.m_scale_profil);
                    int spectreLength2 = this.profil_courant.Length / 2;
                    if (this.pos2 < 0)
                        this.pos2 = 0;
                    if (this.pos2 > (spectreLength2 - 1))
                        this.pos2 = spectreLength2 - 1;

                    this.StateSelect = !this.StateSelect;
                    this.m_cursor_color = 0; // color_line = Orange

                    if (this.showStateDecouper)
                    {
                        this.frm_decouper.W2 = this.profil_courant[this.pos2, 0];
                    }

                    // The rows are put in order so that pos1 <= pos2 for every branch below. W1
                    // and W2 were already sent to the crop dialog in click order, before this
                    // swap.
                    if (this.pos2 < this.pos1)
                    {
                        int corr = this.pos2;
                        this.pos2 = this.pos1;
                        this.pos1 = corr;
                    }

                    if (this.showStateNormalise)
                    {
                        // calcul du slope
                        MathUtil fctMath = new MathUtil();
                        // Each end level is the mean of up to five samples centred on the clicked
                        // row. Only rows strictly inside 0 < row < n-1 count, so the first and
                        // last samples never take part. For example, pos1 = 1 averages rows 1, 2
                        // and 3 only.
                        double X1 = this.profil_courant[this.pos1, 0];
                        double X2 = this.profil_courant[this.pos2, 0];
                        double sum = 0;
                        int n = 0;
                        for (int k = -2; k <= 2; k++)
                        {
                            int pos = this.pos1 + k;
                            if (pos > 0 && pos < this.profil_courant.Length / 2 - 1)
                            {
                                sum += this.profil_courant[pos, 1];
                                n++;
                            }
                        }
                        double Y1 = sum / n;
                        sum = 0;
                        n = 0;
                        for (int k = -2; k <= 2; k++)
                        {
                            int pos = this.pos2 + k;
                            if (pos > 0 && pos < this.profil_courant.Length / 2 - 1)
                            {
                                sum += this.profil_courant[pos, 1];
                                n++;
                            }
                        }
                        double Y2 = sum / n;

                        double Y_interpol = 0;
                        // Rows pos1 up to but not including pos2 are replaced by the value
                        // interpol_2p gives between (X1,Y1) and (X2,Y2) at that row's wavelength.
                        // The same values are written into profil_courant_copie2 so both arrays
                        // stay in step.
                        for (int i = this.pos1; i < this.pos2; i++)
                        {
                            double X_inter = this.profil_courant[i, 0];
                            fctMath.interpol_2p(X1, Y1, X2, Y2, X_inter, ref Y_interpol);
                            this.profil_courant[i, 1] = Y_interpol;
                            this.profil_courant_copie2[i] = Y_interpol;
                        }

                        this.last_pos1 = this.pos1;
                        this.last_pos2 = this.pos2;
                    }
                    else if (this.showStateDecouper)
                    {
                        // Crop branch. wide3 counts both ends, so clicks 10 and 12 keep 3 rows.
                        int wide2 = this.profil_courant.Length / 2;
                        int wide3 = this.pos2 - this.pos1 + 1;
                        // A span of fewer than two rows is refused with only a repaint, because
                        // the header step below reads profil_courant[1, 0].
                        if (wide3 < 2)
                        {
                            this.picPlot3.Invalidate();
                            return;
                        }
                        // The span is first copied into profil_courant_copie (both columns) and
                        // profil_courant_copie2 (intensity only). These become the new reference
                        // arrays, and profil_courant is then rebuilt from them at the new size.
                        this.profil_courant_copie = new double[wide3, 2];
                        this.profil_courant_copie2 = new double[wide3];
                        int j = 0;
                        for (int i = this.pos1; i <= this.pos2; i++)
                        {
                            this.profil_courant_copie[j, 0] = this.profil_courant[i, 0];
                            this.profil_courant_copie[j, 1] = this.profil_courant[i, 1];
                            this.profil_courant_copie2[j] = this.profil_courant[i, 1];
                            j++;
                        }

                        wide2 = wide3;
                        this.m_profilWidth = wide2;
                        this.profil_courant = new double[wide2, 2];

                        for (int i = 0; i < wide2; i++)
                        {
                            this.profil_courant[i, 0] = this.profil_courant_copie[i, 0];
                            this.profil_courant[i, 1] = this.profil_courant_copie[i, 1];
                        }


                        // The header is rewritten as one-dimensional. Its start value is the first
                        // wavelength, and its step is taken from the first two samples only.
                        this.header_courant.naxis = 1;
                        this.header_courant.naxis1 = wide2;
                        this.header_courant.naxis2 = 0;
                        this.header_courant.crval1 = this.profil_courant[0, 0];
                        this.header_courant.cdelt1 = this.profil_courant[1, 0] - this.profil_courant[0, 0];

                        this.frm_header.NAXIS1 = this.header_courant.naxis1;
                        this.frm_header.CRVAL1 = this.header_courant.crval1;
                        this.frm_header.CDELT1 = this.header_courant.cdelt1;

                        // Scale is panel width over sample count, capped at 1 so short profiles
                        // are not stretched. For example, 800 pixels and 2000 samples give 0.4,
                        // and 800 / 0.4 = 2000 is not above the width, so the scrollbar stays
                        // hidden.
                        this.m_scale_profil = (double)this.m_panWidthNorm / (double)this.m_profilWidth;
                        if (this.m_scale_profil > 1)
                            this.m_scale_profil = 1;
                        if (this.m_profilWidth <= (this.m_panWidthNorm / this.m_scale_profil))
                            this.hScrollNorm.Visible = false;
                        else
                        {
                            this.hScrollNorm.Visible = true;
                            this.hScrollNorm.Value = 0;
                        }
                        // View, zoom and plot mode go back to the start, showing the whole cropped
                        // profile as a single curve.
                        this.m_profil_x0 = 0;

                        this.comboZoom.Enabled = true;
                        this.comboZoom.SelectedIndex = 0;
                        this.m_nb_graph_to_plot = 1;  // Courant
                    }
                    else if (this.showStateFwhm)
                    {
                        // FWHM branch. The intensity column is copied to a flat array, and the
                        // span is passed 1-based (pos1 + 1, pos2 + 1), matching the position - 1
                        // applied to the result.
                        int wide = this.profil_courant.Length / 2;
                        double[] dataProfil = new double[wide];
                        for (int i = 0; i < wide; i++)
                        {
                            dataProfil[i] = this.profil_courant[i, 1];
                        }
                        Processing proc2 = new Processing();
                        double wd = 0;
                        double position = 0;
                        if (this.frm_fwhm.mode)
                            proc2.line_pos(dataProfil, this.pos1 + 1, this.pos2 + 1, ref wd, ref position);
                        else
                            proc2.line_pos_absorption(dataProfil, this.pos1 + 1, this.pos2 + 1, ref wd, ref position);

                        // dx is the mean wavelength step over the whole profile. For example, 6500
                        // to 6600 over 1001 rows gives dx = 0.1, and a returned position of 201
                        // becomes (201 - 1) * 0.1 + 6500 = 6520.
                        double dx = (this.profil_courant[wide - 1, 0] - this.profil_courant[0, 0]) / (wide - 1);
                        position = (position - 1) * dx + this.profil_courant[0, 0];
                        this.frm_fwhm.FWHM = wd * dx;
                        // Converts the width into a velocity, using 299792.458, the speed of light
                        // in km/s: width times dx, divided by the line wavelength.
                        this.frm_fwhm.FWHM2 = (299792.458) * wd * dx / position;
                        this.frm_fwhm.Position = position;

                        double EW = 0;
                        proc2.equivalent_width(dataProfil, this.pos1 + 1, this.pos2 + 1, dx, ref EW);
                        this.frm_fwhm.EW = EW;

                        double SNR = 0;
                        double SNR2 = 0;
                        double SNR3 = 0;
                        double sum = 0;
                        double averageValue = 0;
                        double medianValue = 0;
                        double stdValue = 0;
                        double maxValue = 0;
                        double minValue = 0;
                        // Statistics are taken over the same 1-based span and pushed to the FWHM
                        // dialog field by field.
                        proc2.compute_snr(dataProfil, this.pos1 + 1, this.pos2 + 1, ref SNR, ref SNR2, ref SNR3, ref sum, ref averageValue, ref medianValue, ref stdValue, ref maxValue, ref minValue);
                        this.frm_fwhm.SNR = SNR;
                        this.frm_fwhm.SNR2 = SNR2;
                        this.frm_fwhm.SNR3 = SNR3;
                        this.frm_fwhm.SUM = sum;
                        this.frm_fwhm.AVERAGE = averageValue;
                        this.frm_fwhm.MEDIAN = medianValue;
                        this.frm_fwhm.STD = stdValue;
                        this.frm_fwhm.MAX = maxValue;
                        this.frm_fwhm.MIN = minValue;

                        // wc is recomputed exactly as dx, so SUM2 is the plain sum multiplied by
                        // the mean wavelength step.
                        double wc = (this.profil_courant[wide - 1, 0] - this.profil_courant[0, 0]) / (wide - 1);
                        this.frm_fwhm.SUM2 = sum * wc;
                    }
                    else if (this.showStateDispersion)
                    {
                        // Dispersion branch. It finds the line the same way as FWHM but keeps the
                        // position as a 0-based fractional row instead of converting it to a
                        // wavelength.
                        int wide = this.profil_courant.Length / 2;
                        double[] dataProfil = new double[wide];
                        for (int i = 0; i < wide; i++)
                        {
                            dataProfil[i] = this.profil_courant[i, 1];
                        }
                        Processing proc2 = new Processing();
                        double wd = 0;
                        double position = 0;
                        if (this.frm_dispersion.mode)
                            proc2.line_pos(dataProfil, this.pos1 + 1, this.pos2 + 1, ref wd, ref position);
                        else
                            proc2.line_pos_absorption(dataProfil, this.pos1 + 1, this.pos2 + 1, ref wd, ref position);
                        position--;

                        // The first slot whose CheckLine flag is set, searched from 1 to 13,
                        // receives the position. The next slot's flag is then set. Slot 13 sets
                        // nothing further.
                        if (this.frm_dispersion.CheckLine1)
                        {
                            this.frm_dispersion.Pos1 = position;
                            this.frm_dispersion.CheckLine2 = true;
                        }
                        else if (this.frm_dispersion.CheckLine2)
                        {
                            this.frm_dispersion.Pos2 = position;
                            this.frm_dispersion.CheckLine3 = true;
                        }
                        else if (this.frm_dispersion.CheckLine3)
                        {
                            this.frm_dispersion.Pos3 = position;
                            this.frm_dispersion.CheckLine4 = true;
                        }
                        else if (this.frm_dispersion.CheckLine4)
                        {
                            this.frm_dispersion.Pos4 = position;
                            this.frm_dispersion.CheckLine5 = true;
                        }
                        else if (this.frm_dispersion.CheckLine5)
                        {
                            this.frm_dispersion.Pos5 = position;
                            this.frm_dispersion.CheckLine6 = true;
                        }
                        else if (this.frm_dispersion.CheckLine6)
                        {
                            this.frm_dispersion.Pos6 = position;
                            this.frm_dispersion.CheckLine7 = true;
                        }
                        else if (this.frm_dispersion.CheckLine7)
                        {
                            this.frm_dispersion.Pos7 = position;
                            this.frm_dispersion.CheckLine8 = true;
                        }
                        else if (this.frm_dispersion.CheckLine8)
                        {
                            this.frm_dispersion.Pos8 = position;
                            this.frm_dispersion.CheckLine9 = true;
                        }
                        else if (this.frm_dispersion.CheckLine9)
                        {
                            this.frm_dispersion.Pos9 = position;
                            this.frm_dispersion.CheckLine10 = true;
                        }
                        else if (this.frm_dispersion.CheckLine10)
                        {
                            this.frm_dispersion.Pos10 = position;
                            this.frm_dispersion.CheckLine11 = true;
                        }
                        else if (this.frm_dispersion.CheckLine11)
                        {
                            this.frm_dispersion.Pos11 = position;
                            this.frm_dispersion.CheckLine12 = true;
                        }
                        else if (this.frm_dispersion.CheckLine12)
                        {
                            this.frm_dispersion.Pos12 = position;
                            this.frm_dispersion.CheckLine13 = true;
                        }
                        else if (this.frm_dispersion.CheckLine13)
                        {
                            this.frm_dispersion.Pos13 = position;
                        }
                    }
                }
                // Repaint after either click, so the cursor colour and any changed data show at
                // once.
                this.picPlot3.Invalidate();
            }
        }

        /// <summary>
        /// Draws nothing until both gplotNorm and profil_courant exist. Any failed plot call or
        /// invalid threshold returns early and leaves m_profil_valide unchanged.
        /// </summary>
        private void picPlot3_Paint(object sender, PaintEventArgs e)
        {
            if (this.gplotNorm != null)
            {
                if (this.profil_courant != null)
                {
                    int wide = this.picPlot3.Width;
                    int height = this.picPlot3.Height;
                    int margin = 0;
                    int x1 = margin;
                    int y1 = margin;
                    int x2 = wide - (2 * margin) - 1;
                    int y2 = height - (2 * margin) - 1;
                    Pen p;
                    e.Graphics.Clear(Color.White);
                    p = new Pen(Color.Black);
                    e.Graphics.DrawRectangle(p, x1, y1, x2, y2);

                    // With no point pending (colour 0), the cursor is a single orange line. While
                    // a first point is pending, it is three black lines at x - 1, x and x + 1.
                    if (this.m_cursor_color == 0)
                        p = new Pen(Color.Orange);
                    else
                        p = new Pen(Color.Black);
                    Point pt1 = new Point();
                    Point pt2 = new Point();
                    pt1.X = this.m_mouse_x_profil;
                    pt1.Y = 0;
                    pt2.X = this.m_mouse_x_profil;
                    pt2.Y = height;
                    e.Graphics.DrawLine(p, pt1, pt2);
                    if (this.m_cursor_color != 0)
                    {
                        pt1.X = this.m_mouse_x_profil - 1;
                        pt2.X = this.m_mouse_x_profil - 1;
                        e.Graphics.DrawLine(p, pt1, pt2);
                        pt1.X = this.m_mouse_x_profil + 1;
                        pt2.X = this.m_mouse_x_profil + 1;
                        e.Graphics.DrawLine(p, pt1, pt2);
                    }

                    System.Drawing.Graphics graphCourant = this.picPlot3.CreateGraphics();

                    Visu visu = new Visu();

                    int lengthProfil = this.profil_courant.Length / 2;

                    // Mode 1 draws only the current profile, in blue. Each PlotProfil call fills a
                    // new GraphicsPath that is then drawn onto e.Graphics.
                    if (this.m_nb_graph_to_plot == 1)
                    {
                        this.gplotNorm = new System.Drawing.Drawing2D.GraphicsPath();
                        double min = 0;
                        double max = 0;
                        // Outside normalise mode, the vertical range comes either from
                        // PlotProfil2, which returns min and max by ref, or from the two threshold
                        // boxes. The chosen range is kept in m_courant_min and m_courant_max.
                        if (!this.showStateNormalise)
                        {
                            if (this.chkSeuilAuto2.Checked)
                            {
                                bool res = visu.PlotProfil2(this.profil_courant, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, ref min, ref max);
                                if (!res)
                                    return;
                            }
                            else
                            {
                                // A box that does not parse turns red and painting stops. The
                                // previous range fields stay as they were.
                                if (!double.TryParse(this.txtSeuilHaut.Text, out max))
                                {
                                    this.txtSeuilHaut.ForeColor = Color.Red;
                                    return;
                                }
                                if (!double.TryParse(this.txtSeuilBas.Text, out min))
                                {
                                    this.txtSeuilBas.ForeColor = Color.Red;
                                    return;
                                }
                                // Bounds closer than 1e-15 are treated as equal and both boxes
                                // turn red, so a zero-height range is never plotted.
                                if (Math.Abs(max - min) < 0.000000000000001)
                                {
                                    this.txtSeuilHaut.ForeColor = Color.Red;
                                    this.txtSeuilBas.ForeColor = Color.Red;
                                    return;
                                }
                                this.txtSeuilHaut.ForeColor = Color.Black;
                                this.txtSeuilBas.ForeColor = Color.Black;
                                bool res = visu.PlotProfil3(this.profil_courant, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, min, max);
                                if (!res)
                                    return;
                            }
                            this.m_courant_max = max;
                            this.m_courant_min = min;
                        }
                        else
                        {
                            // In normalise mode the stored range is reused, so the vertical scale
                            // stays fixed while segments are overwritten.
                            bool res = visu.PlotProfil3(this.profil_courant, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, this.m_courant_min, this.m_courant_max);
                            if (!res)
                                return;
                        }

                        p = new Pen(Color.Blue);
                        e.Graphics.DrawPath(p, this.gplotNorm);
                    }
                    else if (this.m_nb_graph_to_plot == 2)
                    {
                        this.gplotNorm = new System.Drawing.Drawing2D.GraphicsPath();
                        double min = 0;
                        double max = 0;
                        if (this.chkSeuilAuto2.Checked)
                        {
                            bool res = visu.PlotProfil2(this.profil_courant_copie, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, ref min, ref max);
                            if (!res)
                                return;
                        }
                        else
                        {
                            if (!double.TryParse(this.txtSeuilHaut.Text, out max))
                            {
                                this.txtSeuilHaut.ForeColor = Color.Red;
                                return;
                            }
                            if (!double.TryParse(this.txtSeuilBas.Text, out min))
                            {
                                this.txtSeuilBas.ForeColor = Color.Red;
                                return;
                            }
                            if (Math.Abs(max - min) < 0.000000000000001)
                            {
                                this.txtSeuilHaut.ForeColor = Color.Red;
                                this.txtSeuilBas.ForeColor = Color.Red;
                                return;
                            }
                            this.txtSeuilHaut.ForeColor = Color.Black;
                            this.txtSeuilBas.ForeColor = Color.Black;
                            bool res = visu.PlotProfil3(this.profil_courant_copie, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, min, max);
                            if (!res)
                                return;
                        }

                        p = new Pen(Color.Red);
                        e.Graphics.DrawPath(p, this.gplotNorm);

                        this.gplotNorm = new System.Drawing.Drawing2D.GraphicsPath();
                        {
                            bool res = visu.PlotProfil3(this.profil_courant, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, min, max);
                            if (!res)
                                return;
                        }
                        p = new Pen(Color.Blue);
                        e.Graphics.DrawPath(p, this.gplotNorm);
                    }
                    else if (this.m_nb_graph_to_plot == 3)
                    {
                        this.gplotNorm = new System.Drawing.Drawing2D.GraphicsPath();
                        double min = 0;
                        double max = 0;
                        if (this.chkSeuilAuto2.Checked)
                        {
                            bool res = visu.PlotProfil2(this.profil_courant, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, ref min, ref max);
                            if (!res)
                                return;
                        }
                        else
                        {
                            if (!double.TryParse(this.txtSeuilHaut.Text, out max))
                            {
                                this.txtSeuilHaut.ForeColor = Color.Red;
                                return;
                            }
                            if (!double.TryParse(this.txtSeuilBas.Text, out min))
                            {
                                this.txtSeuilBas.ForeColor = Color.Red;
                                return;
                            }
                            if (Math.Abs(max - min) < 0.000000000000001)
                            {
                                this.txtSeuilHaut.ForeColor = Color.Red;
                                this.txtSeuilBas.ForeColor = Color.Red;
                                return;
                            }
                            this.txtSeuilHaut.ForeColor = Color.Black;
                            this.txtSeuilBas.ForeColor = Color.Black;
                            bool res = visu.PlotProfil3(this.profil_courant, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, min, max);
                            if (!res)
                                return;
                        }

                        p = new Pen(Color.Blue);
                        e.Graphics.DrawPath(p, this.gplotNorm);

                        this.gplotNorm = new System.Drawing.Drawing2D.GraphicsPath();
                        {
                            bool res = visu.PlotProfil3(this.profil_H2O, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, min, max);
                            if (!res)
                                return;
                        }
                        p = new Pen(Color.Red);
                        e.Graphics.DrawPath(p, this.gplotNorm);

                        this.gplotNorm = new System.Drawing.Drawing2D.GraphicsPath();
                        {
                            bool res = visu.PlotProfil3(this.profil_ratio, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, min, max);
                            if (!res)
                                return;
                        }
                        p = new Pen(Color.Green);
                        e.Graphics.DrawPath(p, this.gplotNorm);
                    }
                    else if (this.m_nb_graph_to_plot == 4)
                    {
                        this.gplotNorm = new System.Drawing.Drawing2D.GraphicsPath();
                        double max = BorneSup;
                        double min = BorneInf;
                        bool res = visu.PlotProfil3(this.profil_courant, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, min, max);
                        if (!res)
                            return;
                        p = new Pen(Color.Blue);
                        e.Graphics.DrawPath(p, this.gplotNorm);

                        this.gplotNorm = new System.Drawing.Drawing2D.GraphicsPath();
                        {
                            bool res2 = visu.PlotProfil3(this.profil_H2O, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, min, max);
                            if (!res2)
                                return;
                        }
                        p = new Pen(Color.Red);
                        e.Graphics.DrawPath(p, this.gplotNorm);
                    }
                    else if (this.m_nb_graph_to_plot == 5)
                    {
                        this.gplotNorm = new System.Drawing.Drawing2D.GraphicsPath();
                        double max = BorneSup;
                        double min = BorneInf;
                        bool res = visu.PlotProfil3(this.profil_courant, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, min, max);
                        if (!res)
                            return;
                        // In mode 5 the current and H2O curves use alpha 60, so they are faint
                        // behind the opaque green ratio curve drawn last.
                        p = new Pen(Color.FromArgb(60, 0, 0, 255));
                        e.Graphics.DrawPath(p, this.gplotNorm);

                        this.gplotNorm = new System.Drawing.Drawing2D.GraphicsPath();
                        {
                            bool res2 = visu.PlotProfil3(this.profil_H2O, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, min, max);
                            if (!res2)
                                return;
                        }
                        p = new Pen(Color.FromArgb(60, 255, 0, 0));
                        e.Graphics.DrawPath(p, this.gplotNorm);

                        this.gplotNorm = new System.Drawing.Drawing2D.GraphicsPath();
                        {
                            bool res3 = visu.PlotProfil3(this.profil_ratio, lengthProfil, this.gplotNorm, height, this.m_profil_x0, this.m_scale_profil, min, max);
                            if (!res3)
                                return;
                        }
                        p = new Pen(Color.Green);
                        e.Graphics.DrawPath(p, this.gplotNorm);
                    }
                    graphCourant.Dispose();
                    // Only reached after every curve was drawn. This is what enables mouse
                    // readout, filtering, shifting and normalisation.
                    this.m_profil_valide = true;
                }
            }
        }

        private void picPlot3_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.m_profil_valide)
                {
                    // Same pixel-to-row mapping as the double-click handler. Rows past the end
                    // return without updating the readout or the cursor.
                    int n = this.m_profil_x0 + (int)((double)e.X / this.m_scale_profil);
                    if (n > ((this.profil_courant.Length / 2) - 1))
                        return;
                    double wavelength = this.profil_courant[n, 0];
                    double data = this.profil_courant[n, 1];

                    // Decimals depend on the first wavelength's magnitude: 100 to 999 shows 4, 10
                    // to 99 shows 5, below 10 shows 6, and 1000 or more shows 3. For example,
                    // 6562.8 shows as 6562.800.
                    if ((this.profil_courant[0, 0] < 1000) & this.profil_courant[0, 0] >= 100)
                        this.txt_wavelength2.Text = wavelength.ToString("0.0000");
                    else if ((this.profil_courant[0, 0] < 100) & this.profil_courant[0, 0] >= 10)
                        this.txt_wavelength2.Text = wavelength.ToString("0.00000");
                    else if (this.profil_courant[0, 0] < 10)
                        this.txt_wavelength2.Text = wavelength.ToString("0.000000");
                    else
                        this.txt_wavelength2.Text = wavelength.ToString("0.000");

                    // Length / 4 is the middle row. If its intensity is non-zero and below 0.01
                    // (negatives included), or above 10000, the readout switches to scientific
                    // notation.
                    double comparValue = this.profil_courant[this.profil_courant.Length / 4, 1];
                    if ((comparValue < 0.01 && comparValue != 0) || comparValue > 10000)
                        this.txt_intensite.Text = data.ToString("0.0000E00");
                    else
                        this.txt_intensite.Text = data.ToString("0.000000");

                    // Storing the x position and invalidating makes Paint move the cursor line to
                    // the pointer.
                    this.m_mouse_x_profil = e.X;
                    this.picPlot3.Invalidate();
                }
            }
            catch (Exception err)
            {
                MessageBox.Show("Erreur : " + err);
            }
        }

        private void picPlot3_MouseLeave(object sender, EventArgs e)
        {
            // MouseEnterNormalise is true only between the Enter and Leave events of picPlot3.
            this.MouseEnterNormalise = false;
        }

        private void picPlot3_MouseEnter(object sender, EventArgs e)
        {
            this.MouseEnterNormalise = true;
        }

        /// <summary>
        /// Crops the current profile to a wavelength interval given in numbers rather than clicks,
        /// then leaves crop mode. It returns false with a localized error box when the interval
        /// cannot be used.
        /// </summary>
        public bool Cropping(double lambda1, double lambda2)
        {
            int wide2 = this.profil_courant.Length / 2;
            if (lambda1 > lambda2)
            {
                double corr = lambda2;
                lambda2 = lambda1;
                lambda1 = corr;
            }

            // x1 is the first row whose wavelength is strictly above lambda1. x2 is the row just
            // before the first wavelength strictly above lambda2. Both stay 0 when no row
            // qualifies. For example, rows 6500 to 6600 in 0.1 steps with lambda1 = 6520 and
            // lambda2 = 6580 give x1 = 201 and x2 = 800.
            int x1 = 0;
            for (int i = 0; i < wide2; i++)
            {
                if (this.profil_courant[i, 0] > lambda1)
                {
                    x1 = i;
                    break;
                }
            }

            int x2 = 0;
            for (int i = 0; i < wide2; i++)
            {
                if (this.profil_courant[i, 0] > lambda2)
                {
                    x2 = i - 1;
                    break;
                }
            }

            // x1 < 1 covers both a lambda1 at or below the first wavelength and a lambda1 beyond
            // the last one, where x1 stayed 0.
            if (x1 < 1)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("La coupure inférieure demandée (" + lambda1.ToString("0.000") + " A)\r" +
                        "est hors du domaine de longueur d'onde \r" +
                        "du spectre courant (" + this.profil_courant[0, 0].ToString("0.000") + " A).",
                        Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("The inferior cutoff (" + lambda1.ToString("0.000") + " A)\r" +
                        "is not in the wavelength spectral range \r" +
                        "of current spectrum (" + this.profil_courant[0, 0].ToString("0.000") + " A).",
                        Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }

            if (x2 > (wide2 - 1))
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("La coupure supérieure demandée (" + lambda2.ToString("0.000") + " A)\r" +
                        "est hors du domaine de longueur d'onde \r" +
                        "du spectre courant (" + this.profil_courant[wide2 - 1, 0].ToString("0.000") + " A).",
                        Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("The superior cutoff (" + lambda2.ToString("0.000") + " A)\r" +
                        "is not in the wavelength spectral range \r" +
                        "of current spectrum (" + this.profil_courant[wide2 - 1, 0].ToString("0.000") + " A).",
                        Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
            // x2 == 0 means no wavelength exceeded lambda2. x2 <= x1 leaves fewer than two rows,
            // which the step computation further down cannot use.
            if (x2 == 0 || x2 <= x1)
            {
                if (Global.LANGUE == "FR")
                {
                    MessageBox.Show("Longueur d'onde hors du domaine spectral courant."
                        , Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Wavelength out of current spectral domain.",
                        Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }

            // From here the data update mirrors the double-click crop: copy the span into the
            // reference arrays, rebuild profil_courant, rewrite the header, and reset scale,
            // scroll and zoom.
            int wide3 = x2 - x1 + 1;
            this.profil_courant_copie = new double[wide3, 2];
            this.profil_courant_copie2 = new double[wide3];
            int j = 0;
            for (int i = x1; i <= x2; i++)
            {
                this.profil_courant_copie[j, 0] = this.profil_courant[i, 0];
                this.profil_courant_copie[j, 1] = this.profil_courant[i, 1];
                this.profil_courant_copie2[j] = this.profil_courant[i, 1];
                j++;
            }

            wide2 = wide3;
            this.m_profilWidth = wide2;
            this.profil_courant = new double[wide2, 2];

            for (int i = 0; i < wide2; i++)
            {
                this.profil_courant[i, 0] = this.profil_courant_copie[i, 0];
                this.profil_courant[i, 1] = this.profil_courant_copie[i, 1];
            }

            this.header_courant.naxis = 1;
            this.header_courant.naxis1 = wide2;
            this.header_courant.naxis2 = 0;
            this.header_courant.crval1 = this.profil_courant[0, 0];
            this.header_courant.cdelt1 = this.profil_courant[1, 0] - this.profil_courant[0, 0];

            this.frm_header.NAXIS1 = this.header_courant.naxis1;
            this.frm_header.CRVAL1 = this.header_courant.crval1;
            this.frm_header.CDELT1 = this.header_courant.cdelt1;

            this.m_scale_profil = (double)this.m_panWidthNorm / (double)this.m_profilWidth;
            if (this.m_scale_profil > 1)
                this.m_scale_profil = 1;
            if (this.m_profilWidth <= (this.m_panWidthNorm / this.m_scale_profil))
                this.hScrollNorm.Visible = false;
            else
            {
                this.hScrollNorm.Visible = true;
                this.hScrollNorm.Value = 0;
            }
            this.m_profil_x0 = 0;

            this.comboZoom.Enabled = true;
            this.comboZoom.SelectedIndex = 0;
            this.m_nb_graph_to_plot = 1;

            this.picPlot3.Invalidate();
            // Restores the crop button and re-enables the tool buttons that crop mode uses.
            if (Global.LANGUE == "FR")
                this.btn_Decouper.Text = "Découper";
            else
                this.btn_Decouper.Text = "Crop";
            this.btn_Decouper.ForeColor = Color.Black;

            this.btnSaveProfil.Enabled = true;
            this.btn_H2O.Enabled = true;
            this.btn_Dispersion.Enabled = true;
            this.btn_Reponse.Enabled = true;
            this.btn_Normalisation.Enabled = true;
            this.btn_Normalisation2.Enabled = true;
            this.btn_Filtrage.Enabled = true;
            this.btn_Shift.Enabled = true;
            this.btn_Math.Enabled = true;
            this.btn_FWHM.Enabled = true;
            this.btn_Ratio.Enabled = true;
            this.BtnCopier.Enabled = true;
            this.btn_DisplayDataBase.Enabled = true;
            this.btn_Editer.Enabled = true;

            this.StateSelect = false;
            this.m_cursor_color = 0;
            this.frm_decouper.Hide();
            // This is a flip rather than a clear, so it ends crop mode only when the flag was on.
            this.showStateDecouper = !this.showStateDecouper;


            return true;
        }

        /// <summary>
        /// Leaves crop mode without touching the data: the same button, selection and dialog reset
        /// as the end of Cropping.
        /// </summary>
        public void Fermer_Cropping()
        {
            if (Global.LANGUE == "FR")
                this.btn_Decouper.Text = "Découper";
            else
                this.btn_Decouper.Text = "Crop";
            this.btn_Decouper.ForeColor = Color.Black;

            this.btnSaveProfil.Enabled = true;
            this.btn_H2O.Enabled = true;
            this.btn_Dispersion.Enabled = true;
            this.btn_Reponse.Enabled = true;
            this.btn_Normalisation.Enabled = true;
            this.btn_Normalisation2.Enabled = true;
            this.btn_Filtrage.Enabled = true;
            this.btn_Shift.Enabled = true;
            this.btn_Math.Enabled = true;
            this.btn_FWHM.Enabled = true;
            this.btn_Ratio.Enabled = true;
            this.BtnCopier.Enabled = true;
            this.btn_DisplayDataBase.Enabled = true;
            this.btn_Editer.Enabled = true;

            this.StateSelect = false;
            this.m_cursor_color = 0;
            this.frm_decouper.Hide();
            this.showStateDecouper = !this.showStateDecouper;
        }

        /// <summary>
        /// Smoothing always starts from profil_courant_copie, so calling it again with a new
        /// coef_sigma replaces the earlier result instead of smoothing twice. The result is read
        /// back from r1 after smtGauss. The copy must have at least as many rows as profil_courant.
        /// </summary>
        public void filtre_spectre()
        {
            if (this.m_profil_valide)
            {
                int wide = this.profil_courant.Length / 2;
                double[] r1 = new double[wide];

                MathUtil fctMath = new MathUtil();
                for (int i = 0; i < wide; i++)
                {
                    r1[i] = this.profil_courant_copie[i, 1];
                }
                fctMath.smtGauss(r1, this.coef_sigma);
                for (int i = 0; i < wide; i++)
                {
                    this.profil_courant[i, 1] = r1[i];
                }
                this.m_nb_graph_to_plot = 1;
                this.picPlot3.Invalidate();
            }
        }

        /// <summary>
        /// Each call first restores intensities from profil_courant_copie, so shifts never
        /// accumulate. A Shift_Value of 0 just shows the unshifted reference. mode picks
        /// TranslateSpectre or TranslateSpectre2.
        /// </summary>
        public void MakeShift(bool mode)
        {
            if (this.m_profil_valide)
            {
                // Copie du courant  
                Processing shift_fct = new Processing();
                // For the two-column array, GetLength(0) is the same row count as Length / 2.
                int spectreLength1 = this.profil_courant.GetLength(0);
                for (int i = 0; i < spectreLength1; i++)
                {
                    this.profil_courant[i, 1] = this.profil_courant_copie[i, 1];
                }

                int[] r1 = new int[spectreLength1];
                if (this.Shift_Value != 0)
                {
                    if (mode)
                        shift_fct.TranslateSpectre(this.profil_courant, r1, this.Shift_Value);
                    else
                        shift_fct.TranslateSpectre2(this.profil_courant, r1, this.Shift_Value);
                }

                this.m_nb_graph_to_plot = 1;
                this.picPlot3.Invalidate();
            }
        }

        /// <summary>
        /// Unlike the shift and filter, this works on profil_courant as it stands, so a second call
        /// normalises already normalised data.
        /// </summary>
        public void Make_Normalisation()
        {
            if (this.m_profil_valide)
            {
                int spectreLength1 = this.profil_courant.GetLength(0);
                // The swap is written back to the fields, so the stored bounds stay ordered after
                // this call.
                if (this.Normalise_Lambda1 > this.Normalise_Lambda2)
                {
                    double corr = this.Normalise_Lambda1;
                    this.Normalise_Lambda1 = this.Normalise_Lambda2;
                    this.Normalise_Lambda2 = corr;
                }
                // Both bounds must lie within the first and last wavelengths. Otherwise the
                // profile is left untouched and only a French message is shown.
                if ((this.Normalise_Lambda1 < this.profil_courant[0, 0]) ||
                    (this.Normalise_Lambda2 > this.profil_courant[spectreLength1 - 1, 0]))
                {
                    MessageBox.Show("Longueur d'onde de normalisation incorrecte."
                        , Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
            
                    return;
                }
                Processing proc = new Processing();
                proc.Compute_Normalisation(this.profil_courant, this.Normalise_Lambda1, this.Normalise_Lambda2);

                this.m_nb_graph_to_plot = 1;
                this.picPlot3.Invalidate();
            }
        }

        /// <summary>
        /// Closes the shift dialog and puts back the unshifted intensities from
        /// profil_courant_copie. It does this whether or not m_profil_valide is set.
        /// </summary>
        public void CancelShift()
        {
            if (Global.LANGUE == "FR")
                this.btn_Shift.Text = "Décalage";
            else
                this.btn_Shift.Text = "Shift";
            this.btn_Shift.ForeColor = Color.Black;
            this.frm_shift.Hide();
            int spectreLength1 = this.profil_courant.GetLength(0);
            for (int i = 0; i < spectreLength1; i++)
            {
                this.profil_courant[i, 1] = this.profil_courant_copie[i, 1];
            }
            this.m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();

            // Re-enables the tool buttons and clears showStateShift, which ends shift mode.
            this.btnSaveProfil.Enabled = true;
            this.btn_Decouper.Enabled = true;
            this.btn_Normalisation.Enabled = true;
            this.btn_Normalisation2.Enabled = true;
            this.btn_Filtrage.Enabled = true;
            this.btn_H2O.Enabled = true;
            this.btn_Dispersion.Enabled = true;
            this.btn_Reponse.Enabled = true;
            this.btn_FWHM.Enabled = true;
            this.btn_Math.Enabled = true;
            this.btn_Ratio.Enabled = true;
            this.BtnCopier.Enabled = true;
            this.btn_DisplayDataBase.Enabled = true;
            this.btn_Editer.Enabled = true;

            this.showStateShift = false;
        }
    }
}
