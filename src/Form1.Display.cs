/*
 * Handles the main form's image view and several processing buttons. Releasing the threshold
 * slider turns both sliders and the range boxes into display thresholds, renders the image through
 * Visu into the shared bitmap m_bmpBuffer, and invalidates the picture box. The Paint handler
 * draws that bitmap at the pan offset, plus a rubber-band rectangle while m_MouseStatus is set.
 * The mouse handlers turn picture-box pixels into 1-based image coordinates with Y flipped, read
 * back intensities and store the selection corners in m_rec_x1..m_rec_y2. The remaining methods
 * load a file, build a constant image, run the animation chain, and copy FITS header fields
 * between the header records and the header dialogs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Windows.Forms.DataVisualization.Charting;
using Cursor = System.Windows.Forms.Cursor;


namespace dalsavan
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Recomputes both thresholds, not only the one for this slider. Each slider gives its
        /// fraction of the [min, max] range typed in the text boxes. If either bound does not
        /// parse, a warning is shown and nothing changes.
        /// </summary>
        private void trackBarSb_MouseUp(object sender, MouseEventArgs e)
        {
            if (buffer_display.pic != null)
            {
                if (!int.TryParse(txtRangeMax.Text, out var result))
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Seuils de visualisation : borne supérieure incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        MessageBox.Show("Visualisation thershold: hi value not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    return;
                }
                if (!int.TryParse(txtRangeMin.Text, out var result2))
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Seuils de visualisation : borne inférieure incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        MessageBox.Show("Visualisation thershold: lo value not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    return;
                }
                // Fraction of the slider's travel times the range width, truncated by the int cast
                // and then offset by the lower bound. For example, with min 0, max 1000 and
                // trackBarSh at 75 of 100: 0.75 * 1000 = 750, so sh becomes 750.
                int num = (int)((double)trackBarSh.Value / (double)trackBarSh.Maximum * (double)(result - result2));
                buffer_display.sh = num + result2;
                int num2 = (int)((double)trackBarSb.Value / (double)trackBarSb.Maximum * (double)(result - result2));
                buffer_display.sb = num2 + result2;
                lblDispSh.Text = buffer_display.sh.ToString();
                lblDispSb.Text = buffer_display.sb.ToString();
                // Default wavelength bounds, passed to Display even when rainbow mode is off; the
                // boxes are read only when chkRainbow is checked.
                double rainbowL = 3600.0;
                double rainbowL2 = 7600.0;
                if (chkRainbow.Checked)
                {
                    // A failed parse returns here after sh, sb and their labels have already been
                    // updated, so the stored thresholds change but the picture is not redrawn.
                    if (!double.TryParse(txtRainbowLambda1.Text, out rainbowL))
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("Borne lambda1 incorrecte (affichage arc-en-ciel).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else
                        {
                            MessageBox.Show("Invalid lambda1 (rainbow display).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        return;
                    }
                    if (!double.TryParse(txtRainbowLambda2.Text, out rainbowL2))
                    {
                        if (Global.LANGUE == "FR")
                        {
                            MessageBox.Show("Borne lambda2 incorrecte (affichage arc-en-ciel).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else
                        {
                            MessageBox.Show("Invalid lambda2 (rainbow display).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        return;
                    }
                }
                Visu visu = new Visu();
                // Display returns the bitmap to use from now on; it is stored back into
                // m_bmpBuffer because picDisplay_Paint draws from that field.
                m_bmpBuffer = visu.Display(buffer_display, m_bmpBuffer, picDisplay, chkRainbow.Checked, rainbowL, rainbowL2);
                picDisplay.Invalidate();
            }
        }

        /// <summary>
        /// Draws the rendered bitmap with its top-left corner at the pan offset (m_current_x0,
        /// m_current_y0). With no bitmap yet, it returns before drawing the selection rectangle.
        /// </summary>
        private void picDisplay_Paint(object sender, PaintEventArgs e)
        {
            if (m_bmpBuffer != null)
            {
                e.Graphics.DrawImage(m_bmpBuffer, new Point(m_current_x0, m_current_y0));
            }
            else
            {
                return;
            }
            Graphics graphics = e.Graphics;
            if (!m_MouseStatus)
            {
                return;
            }
            // DrawRectangle needs a positive width and height, so each branch moves the origin
            // back by any negative extent. A drag from (100,50) to (60,80) gives Width -40 and
            // Height 30, drawn at (60,50) with size 40x30. A zero width or height matches no
            // branch, so nothing is drawn.
            if (m_SelectRcDraw.Width > 0 && m_SelectRcDraw.Height > 0)
            {
                graphics.DrawRectangle(m_SelectRcPen, m_SelectRcDraw.X, m_SelectRcDraw.Y, m_SelectRcDraw.Width, m_SelectRcDraw.Height);
            }
            else if (m_SelectRcDraw.Width < 0 && m_SelectRcDraw.Height > 0)
            {
                graphics.DrawRectangle(m_SelectRcPen, m_SelectRcDraw.X + m_SelectRcDraw.Width, m_SelectRcDraw.Y, -m_SelectRcDraw.Width, m_SelectRcDraw.Height);
            }
            else if (m_SelectRcDraw.Width > 0 && m_SelectRcDraw.Height < 0)
            {
                graphics.DrawRectangle(m_SelectRcPen, m_SelectRcDraw.X, m_SelectRcDraw.Y + m_SelectRcDraw.Height, m_SelectRcDraw.Width, -m_SelectRcDraw.Height);
            }
            else if (m_SelectRcDraw.Width < 0 && m_SelectRcDraw.Height < 0)
            {
                graphics.DrawRectangle(m_SelectRcPen, m_SelectRcDraw.X + m_SelectRcDraw.Width, m_SelectRcDraw.Y + m_SelectRcDraw.Height, -m_SelectRcDraw.Width, -m_SelectRcDraw.Height);
            }
        }

        /// <summary>
        /// Same drawing as picDisplay_Paint, but for the second picture box with its own bitmap and
        /// offset. It reads the same m_MouseStatus and m_SelectRcDraw, so the selection state is
        /// shared with the main view.
        /// </summary>
        private void picDisplayBis_Paint(object sender, PaintEventArgs e)
        {
            if (m_bmpBuffer_Bis != null)
            {
                e.Graphics.DrawImage(m_bmpBuffer_Bis, new Point(m_current_x0_Bis, m_current_y0_Bis));
            }
            else
            {
                return;
            }
            Graphics graphics = e.Graphics;
            if (!m_MouseStatus)
            {
                return;
            }
            if (m_SelectRcDraw.Width > 0 && m_SelectRcDraw.Height > 0)
            {
                graphics.DrawRectangle(m_SelectRcPen, m_SelectRcDraw.X, m_SelectRcDraw.Y, m_SelectRcDraw.Width, m_SelectRcDraw.Height);
            }
            else if (m_SelectRcDraw.Width < 0 && m_SelectRcDraw.Height > 0)
            {
                graphics.DrawRectangle(m_SelectRcPen, m_SelectRcDraw.X + m_SelectRcDraw.Width, m_SelectRcDraw.Y, -m_SelectRcDraw.Width, m_SelectRcDraw.Height);
            }
            else if (m_SelectRcDraw.Width > 0 && m_SelectRcDraw.Height < 0)
            {
                graphics.DrawRectangle(m_SelectRcPen, m_SelectRcDraw.X, m_SelectRcDraw.Y + m_SelectRcDraw.Height, m_SelectRcDraw.Width, -m_SelectRcDraw.Height);
            }
            else if (m_SelectRcDraw.Width < 0 && m_SelectRcDraw.Height < 0)
            {
                graphics.DrawRectangle(m_SelectRcPen, m_SelectRcDraw.X + m_SelectRcDraw.Width, m_SelectRcDraw.Y + m_SelectRcDraw.Height, -m_SelectRcDraw.Width, -m_SelectRcDraw.Height);
            }
        }

        /// <summary>
        /// The file filter depends on the interface language and on whether Global.FITS is ".fit"
        /// or ".fits". The photo entry lists the camera raw extensions.
        /// </summary>
        private void btnLoad2_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            if (Global.LANGUE == "FR")
            {
                if (Global.FITS == ".fit")
                {
                    openFileDialog.Filter = "Image FITS (*.fit)|*.fit|Photo (*.cr2,*.nef,*.pef,*.mrw,*.raf,*.arw,*.orf,*.dng)|*.cr2;*.nef;*.pef,*.mrw;*.raf;*.arw;*.orf;*.dng";
                }
                else
                {
                    openFileDialog.Filter = "Image FITS (*.fits)|*.fits|Photo (*.cr2,*.nef,*.pef,*.mrw,*.raf,*.arw,*.orf,*.dng)|*.cr2;*.nef;*.pef,*.mrw;*.raf;*.arw;*.orf;*.dng";
                }
            }
            else if (Global.FITS == ".fit")
            {
                openFileDialog.Filter = "FITS image (*.fit)|*.fit|Photo (*.cr2,*.nef,*.pef,*.mrw,*.raf,*.arw,*.orf,*.dng)|*.cr2;*.nef;*.pef,*.mrw;*.raf;*.arw;*.orf;*.dng";
            }
            else
            {
                openFileDialog.Filter = "FITS image (*.fits)|*.fits|Photo (*.cr2,*.nef,*.pef,*.mrw,*.raf,*.arw,*.orf,*.dng)|*.cr2;*.nef;*.pef,*.mrw;*.raf;*.arw;*.orf;*.dng";
            }
            // Restores the filter last chosen; OpenFileDialog filter indexes start at 1.
            openFileDialog.FilterIndex = m_index_input_dialog_box;
            // The working folder from txtPath is used once. Clearing the flag means later dialogs
            // no longer get this InitialDirectory set.
            if (m_work_directory)
            {
                openFileDialog.InitialDirectory = txtPath.Text.Trim();
                m_work_directory = false;
            }
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                if (openFileDialog.FileName.Length > 0)
                {
                    m_index_input_dialog_box = openFileDialog.FilterIndex;
                    // When loading fails, the method returns at once, so the name box and the
                    // selection corners keep their old values.
                    if (!ChargeAfficheImage(1, openFileDialog.FileName))
                    {
                        return;
                    }
                    string name = openFileDialog.SafeFileName;
                    // Strips the extension by length, which is picked only from Global.FITS:
                    // "m31.fits" becomes "m31" with 5 characters removed, and "m31.fit" also
                    // becomes "m31" with 4 removed.
                    name = ((!(Global.FITS == ".fit")) ? name.Remove(name.Length - 5) : name.Remove(name.Length - 4));
                    txtLoadName.Text = name;
                }
                openFileDialog.Dispose();
            }
            // Reached after a successful load or a cancelled dialog: the stored selection corners
            // are zeroed, so any earlier selection no longer applies.
            m_rec_x1 = 0;
            m_rec_x2 = 0;
            m_rec_y1 = 0;
            m_rec_y2 = 0;
        }

        /// <summary>
        /// Shows the 1-based pixel position and intensity under the cursor, and stretches the
        /// rubber-band rectangle while a button is held.
        /// </summary>
        private void picDisplay_MouseMove(object sender, MouseEventArgs e)
        {
            // Raises the form's own mouse-move handling with these picture-box coordinates.
            OnMouseMove(e);
            if (buffer_display.pic != null)
            {
                int num = e.X - m_current_x0;
                // Image rows count from the bottom, so Y is flipped. With jmax 200 and no pan, e.Y
                // = 0 gives row 199, shown as "Y : 200".
                int num2 = buffer_display.jmax - e.Y + m_current_y0 - 1;
                int num3 = num + 1;
                int num4 = num2 + 1;
                // The cursor must lie inside both the image and the visible panel (m_panWidth by
                // m_panHeight) before pic is indexed.
                if (num > -1 && num < buffer_display.imax && num2 > -1 && num2 < buffer_display.jmax && e.X < m_panWidth && e.Y < m_panHeight && e.X >= 0 && e.Y >= 0)
                {
                    // Row-major index into the flat pixel array: with imax 640, column 10 and row
                    // 3 give 10 + 640*3 = 1930.
                    int num5 = num + buffer_display.imax * num2;
                    int num6 = buffer_display.pic[num5];
                    lblPos2X.Text = "X : " + num3;
                    lblPos2Y.Text = "Y : " + num4;
                    lblIntensite2.Text = "I  : " + num6;
                    if (m_MouseStatus)
                    {
                        m_SelectRcDraw.Width = e.X - m_SelectRcDraw.X;
                        m_SelectRcDraw.Height = e.Y - m_SelectRcDraw.Y;
                        picDisplay.Invalidate(ClientRectangle);
                    }
                }
            }
            // This second update keeps the rectangle following the cursor even outside the image
            // or before any image is loaded. It invalidates with the form's ClientRectangle so
            // that picDisplay_Paint redraws.
            if (m_MouseStatus)
            {
                m_SelectRcDraw.Width = e.X - m_SelectRcDraw.X;
                m_SelectRcDraw.Height = e.Y - m_SelectRcDraw.Y;
                picDisplay.Invalidate(ClientRectangle);
            }
        }

        /// <summary>
        /// Anchors the rubber band in picture-box pixels and starts tracking. The first corner is
        /// also stored in 1-based image coordinates, with the same Y flip as the mouse-move
        /// readout. There is no bounds check, so the corner can fall outside the image.
        /// </summary>
        private void picDisplay_MouseDown(object sender, MouseEventArgs e)
        {
            m_SelectRcDraw.X = e.X;
            m_SelectRcDraw.Y = e.Y;
            m_MouseStatus = true;
            if (buffer_display.pic != null)
            {
                int num = e.X - m_current_x0;
                int num2 = buffer_display.jmax - e.Y + m_current_y0 - 1;
                m_rec_x1 = num + 1;
                m_rec_y1 = num2 + 1;
            }
        }

        /// <summary>
        /// Stops rubber-band tracking and stores the second corner with the same mapping. The
        /// corners are not ordered, so m_rec_x2 may be smaller than m_rec_x1. No repaint is
        /// requested here.
        /// </summary>
        private void picDisplay_MouseUp(object sender, MouseEventArgs e)
        {
            m_MouseStatus = false;
            if (buffer_display.pic != null)
            {
                int num = e.X - m_current_x0;
                int num2 = buffer_display.jmax - e.Y + m_current_y0 - 1;
                m_rec_x2 = num + 1;
                m_rec_y2 = num2 + 1;
            }
        }

        /// <summary>
        /// Clears the position and intensity labels and drops MouseEnterImage, so Form1_KeyDown
        /// stops moving the cursor.
        /// </summary>
        private void picDisplay_MouseLeave(object sender, EventArgs e)
        {
            lblPosX.Text = "X :";
            lblPosY.Text = "Y :";
            lblIntensite.Text = "I  :";
            MouseEnterImage = false;
        }

        /// <summary>
        /// While the pointer is over the image or the normalise area, each arrow key moves the
        /// system cursor by one screen pixel. The resulting mouse-move events update the readouts,
        /// which allows pixel-by-pixel inspection.
        /// </summary>
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            if (MouseEnterNormalise || MouseEnterImage)
            {
                switch (e.KeyCode)
                {
                    case Keys.Down:
                        Cursor.Position = new Point(Cursor.Position.X, Cursor.Position.Y + 1);
                        break;
                    case Keys.Left:
                        Cursor.Position = new Point(Cursor.Position.X - 1, Cursor.Position.Y);
                        break;
                    case Keys.Right:
                        Cursor.Position = new Point(Cursor.Position.X + 1, Cursor.Position.Y);
                        break;
                    case Keys.Up:
                        Cursor.Position = new Point(Cursor.Position.X, Cursor.Position.Y - 1);
                        break;
                }
                // Marks every key as handled while either flag is set, not only the arrows.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Writes a constant-valued image to the working folder. Its size is taken from the
        /// displayed image's imax and jmax, so an image must be shown first.
        /// </summary>
        private void btnGoConstante_Click(object sender, EventArgs e)
        {
            if (buffer_display.pic != null)
            {
                string text = txtPath.Text.Trim();
                if (text == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }
                // Appends the folder separator; the empty-path check above ensures Substring has
                // at least one character to look at.
                if (text.Substring(text.Length - 1, 1) != "\\")
                {
                    text += "\\";
                }
                string objname = txtConstanteName.Text.Trim();
                if (!int.TryParse(txtConstanteValue.Text, out var result))
                {
                    MessageBox.Show("Paramètre incorrect.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    int imax = buffer_display.imax;
                    int jmax = buffer_display.jmax;
                    Processing processing = new Processing();
                    // The processing buttons are disabled for the duration of the call and enabled
                    // again afterwards.
                    btnGoOffset.Enabled = false;
                    btnGoDark.Enabled = false;
                    btnGoFlat.Enabled = false;
                    btnGoCosme.Enabled = false;
                    btnGoConstante.Enabled = false;
                    btnComputeSlant.Enabled = false;
                    // header_tmp is reset to the default 2D header before being handed to
                    // make_constant_image.
                    Clear_Header_2D(ref header_tmp);
                    processing.make_constant_image(text, objname, result, imax, jmax, header_tmp, txtOutInfo1);
                    btnGoOffset.Enabled = true;
                    btnGoDark.Enabled = true;
                    btnGoFlat.Enabled = true;
                    btnGoCosme.Enabled = true;
                    btnGoConstante.Enabled = true;
                    btnComputeSlant.Enabled = true;
                }
            }
            else
            {
                MessageBox.Show("Vous devez visualiser une image en premier", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Runs the animation chain: input list (FITS mode only), list of interpolated outputs,
        /// interpolated data, image, gnuplot frames and an optional animated GIF. Each step runs
        /// only if the previous ones returned true. Any exception re-enables the button and shows
        /// the error.
        /// </summary>
        private void btnGoAnimation_Click(object sender, EventArgs e)
        {
            try
            {
                string path = txtPath.Text.Trim();
                if (path == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }
                if (path.Substring(path.Length - 1, 1) != "\\")
                {
                    path += "\\";
                }
                // dossier de gnuplot (bin\pgnuplot.exe, std.gnu), avec son separateur final
                string path_gnuplot = txtAnimGnuplot.Text.Trim();
                // An empty gnuplot folder stays empty; otherwise a trailing backslash is added
                // unless the path already ends with either separator.
                if (path_gnuplot.Length != 0 && !path_gnuplot.EndsWith("\\") && !path_gnuplot.EndsWith("/"))
                {
                    path_gnuplot += "\\";
                }

                double x1, x2, pas, jd1, jd2, pas_jd, y1, y2, coef;
                int taille_x, taille_y, delai, nombre_in;
                string nom = txtAnimNomInterpol.Text.Trim();
                // Any field that fails to parse, or an empty name, rejects the whole run. The
                // count from txtAnimNombre matters only in FITS mode: the && makes its parse
                // failure harmless otherwise.
                if (!double.TryParse(txtAnimX1.Text, out x1) || !double.TryParse(txtAnimX2.Text, out x2)
                    || !double.TryParse(txtAnimLambdaPas.Text, out pas) || !double.TryParse(txtAnimJD1.Text, out jd1)
                    || !double.TryParse(txtAnimJD2.Text, out jd2) || !double.TryParse(txtAnimJdPas.Text, out pas_jd)
                    || !double.TryParse(txtAnimY1.Text, out y1) || !double.TryParse(txtAnimY2.Text, out y2)
                    || !double.TryParse(txtAnimCoef.Text, out coef) || !int.TryParse(txtPlotTailleX2.Text, out taille_x)
                    || !int.TryParse(txtPlotTailleY2.Text, out taille_y) || !int.TryParse(txtAnimDelay.Text, out delai)
                    || (!int.TryParse(txtAnimNombre.Text, out nombre_in) && radioAnimFits.Checked) || nom == "")
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Paramètre incorrect.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    else
                        MessageBox.Show("Invalid parameter.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                AnimData anim = new AnimData();
                // The output list name is the interpolation name prefixed with "@". The FITS
                // branch reads its input list under the fixed name "@@".
                string out_list = "@" + nom;       // liste des spectres interpoles : nom1, nom2, ... et leur jour julien
                int nombre = 0;
                bool ok = true;
                btnGoAnimation.Enabled = false;
                txtOut101.Text = "";
                if (radioAnimFits.Checked)
                {
                    // liste @@.lst des spectres FITS nom1 ... nomN et de leur jour julien
                    ok = anim.gen_in(path, txtAnimInSpectres.Text.Trim(), nombre_in, txtOut101);
                    // gen_out receives nombre by reference and sets the count used by the later
                    // steps.
                    ok = ok && anim.gen_out(path, out_list, nom, jd1, jd2, pas_jd, ref nombre, txtOut101);
                    ok = ok && anim.data_anim_fits(path, "@@", out_list, x1, x2, pas, true, txtOut101);
                }
                else
                {
                    ok = anim.gen_out(path, out_list, nom, jd1, jd2, pas_jd, ref nombre, txtOut101);
                    // In data-file mode no input list is generated; the list named in
                    // txtAnimInList is passed directly.
                    ok = ok && anim.data_anim_dat(path, txtAnimInList.Text.Trim(), out_list, x1, x2, pas, true, txtOut101);
                }
                ok = ok && anim.data2image(path, out_list, nom, coef, txtOut101);
                // plot_anim also takes nombre by reference, and the value it leaves is the frame
                // count given to make_animated_gif.
                ok = ok && anim.plot_anim(path, path_gnuplot, out_list, x1, x2, y1, y2, taille_x, taille_y, ref nombre, txtAnimTitre.Text.Trim(), txtOut101);
                if (ok && chkMakeGif.Checked)
                {
                    // The GIF step's result is not checked; it runs only when every earlier step
                    // succeeded and the box is ticked.
                    anim.make_animated_gif(path, nom, nombre, delai, txtOut101);
                }
                btnGoAnimation.Enabled = true;
            }
            catch (Exception ex)
            {
                btnGoAnimation.Enabled = true;
                MessageBox.Show("Erreur : " + ex);
            }
        }

        /// <summary>
        /// Copies the 1D spectrum header dialog into header_courant, mirroring Set_Header_Dialog
        /// field for field. The FITS keyword names map onto differently named fields, e.g. BSS_ESRP
        /// to bss_resolution, GEO_LONG to longitude and SPE_RPOW to resolution. naxis2 is not read
        /// back.
        /// </summary>
        private void Get_Header_Dialog()
        {
            header_courant.bitpix = frm_header.BITPIX;
            header_courant.naxis = frm_header.NAXIS;
            header_courant.naxis1 = frm_header.NAXIS1;
            header_courant.crpix1 = frm_header.CRPIX1;
            header_courant.crval1 = frm_header.CRVAL1;
            header_courant.cdelt1 = frm_header.CDELT1;
            header_courant.cunit1 = frm_header.CUNIT1;
            header_courant.ctype1 = frm_header.CTYPE1;
            header_courant.bunit = frm_header.BUNIT;
            header_courant.btype = frm_header.BTYPE;
            header_courant.o_cal = frm_header.O_CAL;
            header_courant.s_cal = frm_header.S_CAL;
            header_courant.q_cal = frm_header.Q_CAL;
            header_courant.origin = frm_header.ORIGIN;
            header_courant.date_obs = frm_header.DATE_OBS;
            header_courant.exptime = frm_header.EXPTIME;
            header_courant.exptime2 = frm_header.EXPTIME2;
            header_courant.objname = frm_header.OBJNAME;
            header_courant.observer = frm_header.OBSERVER;
            header_courant.version = frm_header.VERSION;
            header_courant.bss_cosm = frm_header.BSS_COSM;
            header_courant.bss_inst = frm_header.BSS_INST;
            header_courant.bss_resolution = frm_header.BSS_ESRP;
            header_courant.bss_wave_resolution = frm_header.BSS_SRPW;
            header_courant.bss_typical_resolution = frm_header.BSS_ITRP;
            header_courant.bss_norm = frm_header.BSS_NORM;
            header_courant.bss_site = frm_header.BSS_SITE;
            header_courant.bss_ord = frm_header.BSS_ORD;
            header_courant.bss_vhel = frm_header.BSS_VHEL;
            header_courant.bss_tell = frm_header.BSS_TELL;
            header_courant.comment1 = frm_header.COMMENT1;
            header_courant.comment2 = frm_header.COMMENT2;
            header_courant.objra = frm_header.OBJRA;
            header_courant.objdec = frm_header.OBJDEC;
            header_courant.objbmag = frm_header.OBJBMAG;
            header_courant.objvmag = frm_header.OBJVMAG;
            header_courant.sptype = frm_header.SPTYPE;
            header_courant.objrv = frm_header.OBJRV;
            header_courant.jd_mid = frm_header.JD_MID;
            header_courant.jd_obs = frm_header.JD_OBS;
            header_courant.jd_hel = frm_header.JD_HEL;
            header_courant.longitude = frm_header.GEO_LONG;
            header_courant.latitude = frm_header.GEO_LAT;
            header_courant.altitude = frm_header.GEO_ELEV;
            header_courant.resolution = frm_header.SPE_RPOW;
        }

        /// <summary>
        /// Reads back only 12 of the 2D dialog's fields. BIN1/BIN2, DATE_END, TELESCOP, SWCREATE
        /// and the site fields, which Set_Header_2D_Dialog writes, keep their previous values in
        /// header_2D_courant.
        /// </summary>
        private void Get_Header_2D_Dialog()
        {
            header_2D_courant.bitpix = frm_header_2D.BITPIX;
            header_2D_courant.naxis = frm_header_2D.NAXIS;
            header_2D_courant.naxis1 = frm_header_2D.NAXIS1;
            header_2D_courant.naxis2 = frm_header_2D.NAXIS2;
            header_2D_courant.bscale = frm_header_2D.BSCALE;
            header_2D_courant.bzero = frm_header_2D.BZERO;
            header_2D_courant.date_obs = frm_header_2D.DATE_OBS;
            header_2D_courant.exptime = frm_header_2D.EXPTIME;
            header_2D_courant.objname = frm_header_2D.OBJNAME;
            header_2D_courant.observer = frm_header_2D.OBSERVER;
            header_2D_courant.comment1 = frm_header_2D.COMMENT1;
            header_2D_courant.comment2 = frm_header_2D.COMMENT2;
        }

        /// <summary>
        /// Pushes header_courant into the 1D header dialog; the inverse of Get_Header_Dialog over
        /// the same fields.
        /// </summary>
        private void Set_Header_Dialog()
        {
            frm_header.BITPIX = header_courant.bitpix;
            frm_header.NAXIS = header_courant.naxis;
            frm_header.NAXIS1 = header_courant.naxis1;
            frm_header.CRPIX1 = header_courant.crpix1;
            frm_header.CRVAL1 = header_courant.crval1;
            frm_header.CDELT1 = header_courant.cdelt1;
            frm_header.CTYPE1 = header_courant.ctype1;
            frm_header.CUNIT1 = header_courant.cunit1;
            frm_header.BTYPE = header_courant.btype;
            frm_header.BUNIT = header_courant.bunit;
            frm_header.O_CAL = header_courant.o_cal;
            frm_header.S_CAL = header_courant.s_cal;
            frm_header.Q_CAL = header_courant.q_cal;
            frm_header.ORIGIN = header_courant.origin;
            frm_header.DATE_OBS = header_courant.date_obs;
            frm_header.EXPTIME = header_courant.exptime;
            frm_header.EXPTIME2 = header_courant.exptime2;
            frm_header.OBJNAME = header_courant.objname;
            frm_header.OBSERVER = header_courant.observer;
            frm_header.VERSION = header_courant.version;
            frm_header.BSS_COSM = header_courant.bss_cosm;
            frm_header.BSS_INST = header_courant.bss_inst;
            frm_header.BSS_ESRP = header_courant.bss_resolution;
            frm_header.BSS_SRPW = header_courant.bss_wave_resolution;
            frm_header.BSS_ITRP = header_courant.bss_typical_resolution;
            frm_header.BSS_NORM = header_courant.bss_norm;
            frm_header.BSS_SITE = header_courant.bss_site;
            frm_header.BSS_ORD = header_courant.bss_ord;
            frm_header.BSS_VHEL = header_courant.bss_vhel;
            frm_header.BSS_TELL = header_courant.bss_tell;
            frm_header.COMMENT1 = header_courant.comment1;
            frm_header.COMMENT2 = header_courant.comment2;
            frm_header.OBJRA = header_courant.objra;
            frm_header.OBJDEC = header_courant.objdec;
            frm_header.OBJBMAG = header_courant.objbmag;
            frm_header.OBJVMAG = header_courant.objvmag;
            frm_header.SPTYPE = header_courant.sptype;
            frm_header.OBJRV = header_courant.objrv;
            frm_header.JD_OBS = header_courant.jd_obs;
            frm_header.JD_MID = header_courant.jd_mid;
            frm_header.JD_HEL = header_courant.jd_hel;
            frm_header.GEO_LONG = header_courant.longitude;
            frm_header.GEO_LAT = header_courant.latitude;
            frm_header.GEO_ELEV = header_courant.altitude;
            frm_header.SPE_RPOW = header_courant.resolution;
        }

        /// <summary>
        /// Fills all 21 fields of the 2D header dialog from header_2D_courant, including the
        /// binning, end date, telescope, software and site fields that Get_Header_2D_Dialog does
        /// not copy back.
        /// </summary>
        private void Set_Header_2D_Dialog()
        {
            frm_header_2D.BITPIX = header_2D_courant.bitpix;
            frm_header_2D.NAXIS = header_2D_courant.naxis;
            frm_header_2D.NAXIS1 = header_2D_courant.naxis1;
            frm_header_2D.NAXIS2 = header_2D_courant.naxis2;
            frm_header_2D.BSCALE = header_2D_courant.bscale;
            frm_header_2D.BZERO = header_2D_courant.bzero;
            frm_header_2D.BIN1 = header_2D_courant.bin1;
            frm_header_2D.BIN2 = header_2D_courant.bin2;
            frm_header_2D.DATE_OBS = header_2D_courant.date_obs;
            frm_header_2D.DATE_END = header_2D_courant.date_end;
            frm_header_2D.EXPTIME = header_2D_courant.exptime;
            frm_header_2D.OBJNAME = header_2D_courant.objname;
            frm_header_2D.OBSERVER = header_2D_courant.observer;
            frm_header_2D.TELESCOP = header_2D_courant.telescop;
            frm_header_2D.SWCREATE = header_2D_courant.swcreate;
            frm_header_2D.SITENAME = header_2D_courant.sitename;
            frm_header_2D.SITELONG = header_2D_courant.sitelong;
            frm_header_2D.SITELAT = header_2D_courant.sitelat;
            frm_header_2D.SITELEV = header_2D_courant.siteelev;
            frm_header_2D.COMMENT1 = header_2D_courant.comment1;
            frm_header_2D.COMMENT2 = header_2D_courant.comment2;
        }

        /// <summary>
        /// Builds a header for a spectrum read from a data file and shows it in the dialog. It uses
        /// a 32-bit float FITS type (BITPIX -32) and a single axis of nb_point samples. The first
        /// pixel sits at crval1 and each step adds cdelt1: with 1000 points, 6500 and 0.1, the last
        /// sample lies at 6599.9. Every other field is blanked, except resolution, which keeps its
        /// previous value.
        /// </summary>
        private void Set_Header_Dialog_From_DAT(int nb_point, double crval1, double cdelt1, string nom)
        {
            header_courant.bitpix = -32;
            header_courant.naxis = 1;
            header_courant.naxis1 = nb_point;
            header_courant.naxis2 = 0;
            header_courant.crval1 = crval1;
            header_courant.cdelt1 = cdelt1;
            header_courant.crpix1 = 1;
            header_courant.ctype1 = "";
            header_courant.cunit1 = "";
            header_courant.btype = "";
            header_courant.bunit = "";
            header_courant.o_cal = "";
            header_courant.s_cal = "";
            header_courant.q_cal = 0;
            header_courant.origin = "";
            header_courant.date_obs = "";
            header_courant.exptime = 0.0;
            header_courant.exptime2 = "";
            header_courant.objname = nom;
            header_courant.observer = "";
            header_courant.version = "";
            header_courant.bss_cosm = "";
            header_courant.bss_inst = "";
            header_courant.bss_resolution = "";
            header_courant.bss_wave_resolution = "";
            header_courant.bss_typical_resolution = "";
            header_courant.bss_norm = "";
            header_courant.bss_site = "";
            header_courant.bss_ord = "";
            header_courant.bss_vhel = 0.0;
            header_courant.bss_tell = "";
            header_courant.comment1 = "";
            header_courant.comment2 = "";
            header_courant.objra = "";
            header_courant.objdec = "";
            header_courant.objbmag = 0.0;
            header_courant.objvmag = 0.0;
            header_courant.sptype = "";
            header_courant.objrv = 0.0;
            header_courant.jd_obs = 0.0;
            header_courant.jd_mid = 0.0;
            header_courant.jd_hel = 0.0;
            header_courant.longitude = 0.0;
            header_courant.latitude = 0.0;
            header_courant.altitude = 0.0;
            // The dialog must be refreshed last, after every field of header_courant has been set.
            Set_Header_Dialog();
        }

        /// <summary>
        /// Resets header_courant to defaults for a new profile: 100 float samples on a wavelength
        /// axis in Angstrom, with zero start and step. Unlike Set_Header_Dialog_From_DAT, it does
        /// not update the dialog, and it leaves resolution unchanged.
        /// </summary>
        private void Clear_Header_Profil()
        {
            header_courant.bitpix = -32;
            header_courant.naxis = 1;
            header_courant.naxis1 = 100;
            header_courant.naxis2 = 0;
            header_courant.crval1 = 0.0;
            header_courant.cdelt1 = 0.0;
            header_courant.objname = "";
            header_courant.date_obs = "";
            header_courant.exptime = 0.0;
            header_courant.exptime2 = "";
            header_courant.bss_inst = "";
            header_courant.bss_resolution = "";
            header_courant.bss_wave_resolution = "";
            header_courant.bss_typical_resolution = "";
            header_courant.bss_site = "";
            header_courant.observer = "";
            header_courant.cunit1 = "Angstrom";
            header_courant.ctype1 = "Wavelength";
            header_courant.bunit = "";
            header_courant.btype = "";
            header_courant.o_cal = "";
            header_courant.s_cal = "";
            header_courant.q_cal = 0;
            header_courant.origin = "";
            header_courant.crpix1 = 1;
            header_courant.bss_vhel = 0.0;
            header_courant.bss_cosm = "";
            header_courant.bss_tell = "";
            header_courant.bss_norm = "";
            header_courant.version = "";
            header_courant.bss_ord = "";
            header_courant.comment1 = "";
            header_courant.comment2 = "";
            header_courant.objra = "";
            header_courant.objdec = "";
            header_courant.objbmag = 0.0;
            header_courant.objvmag = 0.0;
            header_courant.sptype = "";
            header_courant.objrv = 0.0;
            header_courant.jd_mid = 0.0;
            header_courant.jd_obs = 0.0;
            header_courant.jd_hel = 0.0;
            header_courant.longitude = 0.0;
            header_courant.latitude = 0.0;
            header_courant.altitude = 0.0;
        }

        /// <summary>
        /// Resets a 2D header to a 256x256 image of 16-bit integers with 1x1 binning and blank text
        /// fields. BSCALE 1 and BZERO 0 make stored values equal physical values, since FITS
        /// computes physical = BZERO + BSCALE * stored. The header is passed by reference, as
        /// btnGoConstante_Click does with header_tmp.
        /// </summary>
        private void Clear_Header_2D(ref FITS_2D header)
        {
            header.bitpix = 16;
            header.naxis = 2;
            header.naxis1 = 256;
            header.naxis2 = 256;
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
        }
    }
}
