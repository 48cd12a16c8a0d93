/*
 * Holds Form1 event handlers and helpers for point-spread computation on a selected image area,
 * the LISA averaging wizard, counting numbered FITS files, relaying out the window on resize, the
 * instrument-response mode and a precession calculator. Response mode works through shared profile
 * arrays. btn_Reponse_Click opens frm_reponse and locks the profile buttons. ComputeReponse fills
 * profil_ratio and can shift profil_courant. OKReponse, or the close branch of btn_Reponse_Click,
 * writes the ratio into profil_courant and refreshes the backup copies. CancelReponse instead
 * restores profil_courant from profil_courant_copie. Most handlers first read txtPath and make
 * sure the working path ends with a backslash before building file names from it.
 */
namespace dalsavan
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;

    public partial class Form1 : Form
    {

        /// <summary>
        /// When radio_UneEtoile is checked, only the first translation pair stays editable, so the
        /// second and third X/Y boxes are disabled. Unchecking it enables all of them again.
        /// </summary>
        private void radio_UneEtoile_CheckedChanged(object sender, System.EventArgs e)
        {
            if (radio_UneEtoile.Checked)
            {
                txt2DTranslationX2.Enabled = false;
                txt2DTranslationY2.Enabled = false;
                txt2DTranslationX3.Enabled = false;
                txt2DTranslationY3.Enabled = false;
            }
            else
            {
                txt2DTranslationX2.Enabled = true;
                txt2DTranslationY2.Enabled = true;
                txt2DTranslationX3.Enabled = true;
                txt2DTranslationY3.Enabled = true;
            }
        }
   
        private void btnComputePSF_Click(object sender, System.EventArgs e)
        {
            string workingPath = txtPath.Text.Trim();
            if (workingPath == "")
            {
                MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                return;
            }
            // The empty check above guarantees at least one character, so Substring(Length - 1, 1)
            // reads the last character safely; for example "C:\data" becomes "C:\data\".
            if (workingPath.Substring(workingPath.Length - 1, 1) != "\\")
            {
                workingPath = workingPath + "\\";
            }

            if (buffer_display.pic != null)
            {
                int xx;

                // The corners are swapped in the fields themselves, so a drag from (300,200) to
                // (100,50) is stored as x1=100, x2=300, y1=50, y2=200 and stays normalised for
                // later handlers.
                if (this.m_rec_x2 < this.m_rec_x1)
                {
                    xx = this.m_rec_x1;
                    this.m_rec_x1 = this.m_rec_x2;
                    this.m_rec_x2 = xx;
                }
                if (this.m_rec_y2 < this.m_rec_y1)
                {
                    xx = this.m_rec_y1;
                    this.m_rec_y1 = this.m_rec_y2;
                    this.m_rec_y2 = xx;
                }
                // A zero width or zero height rejects the selection, and so does x1 equal to 0,
                // which is how an unset rectangle looks; a selection starting at column 0 is
                // rejected as well.
                if ((this.m_rec_x1 == this.m_rec_x2) || (this.m_rec_y1 == this.m_rec_y2) || (this.m_rec_x1 == 0))
                {
                    MessageBox.Show("Vous devez sélectionner une zone dans l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    Spectro spectro = new Spectro();
                    // compute_psf runs synchronously on the UI thread, so the button is re-enabled
                    // only after it returns.
                    this.btnComputePSF.Enabled = false;
                    spectro.compute_psf(workingPath, buffer_display, "@psf", this.m_rec_x1, this.m_rec_x2, this.m_rec_y1, this.m_rec_y2);
                    this.btnComputePSF.Enabled = true;
                }
            }
        }
        /// <summary>
        /// Same steps as btnComputePSF_Click, applied to buffer_display_Bis; it shares and
        /// normalises the same m_rec_* rectangle fields.
        /// </summary>
        private void btnComputePSFBis_Click(object sender, System.EventArgs e)
        {
            string workingPath = txtPath.Text.Trim();
            if (workingPath == "")
            {
                MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                return;
            }
            if (workingPath.Substring(workingPath.Length - 1, 1) != "\\")
            {
                workingPath = workingPath + "\\";
            }

            if (buffer_display_Bis.pic != null)
            {
                int xx;

                if (this.m_rec_x2 < this.m_rec_x1)
                {
                    xx = this.m_rec_x1;
                    this.m_rec_x1 = this.m_rec_x2;
                    this.m_rec_x2 = xx;
                }
                if (this.m_rec_y2 < this.m_rec_y1)
                {
                    xx = this.m_rec_y1;
                    this.m_rec_y1 = this.m_rec_y2;
                    this.m_rec_y2 = xx;
                }
                if ((this.m_rec_x1 == this.m_rec_x2) || (this.m_rec_y1 == this.m_rec_y2) || (this.m_rec_x1 == 0))
                {
                    MessageBox.Show("Vous devez sélectionner une zone dans l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    Spectro spectro = new Spectro();
                    this.btnComputePSF.Enabled = false;
                    spectro.compute_psf(workingPath, buffer_display_Bis, "@psf", this.m_rec_x1, this.m_rec_x2, this.m_rec_y1, this.m_rec_y2);
                    this.btnComputePSF.Enabled = true;
                }
            }
        }
     
        private void tabControl1_Selected(object sender, TabControlEventArgs e)
        {
        }

        /// <summary>
        /// Hide keeps the wizard form instance alive, so its field values are still there when it
        /// is shown again.
        /// </summary>
        public void Fermer_AssistantLISA1()
        {
            frm_assistant_LISA1.Hide();
        }

        /// <summary>
        /// Averages the images named by the LISA1 wizard: it validates the path and the image
        /// count, checks that every input file exists, then runs Processing.ComputeMoyenne with
        /// fixed flat parameters while the wizard buttons are locked.
        /// </summary>
        public void LISA_moyenne()
        {
            try
            {
                // PARAM is declared without new and then filled field by field, so it is a struct;
                // C# requires every field to be assigned before flat is passed, so a new PARAM
                // field needs a line here.
                PARAM flat;
                flat.wide_y = 30;         // hauteur de la zone du gen_calib a sommer
                flat.pos_y = 500;         // y position du spectre
                flat.coef_dark = 1.0;     // coef du dark
                flat.slant = 0;           // courbure
                flat.tilt = 0;			// correction d'inclinaison des spectres
                flat.lambda1 = 0;			// correspondance pixel lambda 
                flat.lambda2 = 0;			// correspondance pixel lambda 
                flat.radius = 0;			// correction yeux de poisson


                string workingPath = txtPath.Text.Trim();
                if (workingPath == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }
                if (workingPath.Substring(workingPath.Length - 1, 1) != "\\")
                {
                    workingPath = workingPath + "\\";
                }
                flat.path = workingPath;


                // Calibration files are looked for in a "calib" subfolder when it exists;
                // otherwise the working folder itself is used.
                if (System.IO.Directory.Exists(workingPath + "calib"))
                {
                    flat.path_calib = workingPath + "calib\\";
                }
                else
                {
                    flat.path_calib = workingPath;
                }
                string prefix_IN = workingPath + frm_assistant_LISA1.GEN_MOYENNE;
                string prefix_OUT = workingPath + frm_assistant_LISA1.OUT_MOYENNE;
                int nb;

                try
                {
                    // Int32.Parse throws on empty or non-numeric text, and the catch turns that
                    // into the invalid-count message; the nb < 1 check below also rejects 0 and
                    // negative counts.
                    nb = Int32.Parse(frm_assistant_LISA1.NB_MOYENNE);
                }
                catch
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Le nombre d'images est invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    else
                        MessageBox.Show("Invalid number of images.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);

                    return;
                }
                if (nb < 1)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Le nombre d'images est invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    else
                        MessageBox.Show("Invalid number of images.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);

                    return;
                }
                /* check existence */
                for (int i = 1; i <= nb; i++)
                {
                    // Files are numbered from 1; with prefix p and nb = 3 it checks p1, p2 and p3
                    // followed by Global.FITS, and stops at the first missing file.
                    string fileName = workingPath + frm_assistant_LISA1.GEN_MOYENNE.Trim() + i.ToString() + Global.FITS;
                    if (System.IO.File.Exists(fileName) == false)
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Le fichier " + fileName + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        else
                            MessageBox.Show("File " + fileName + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                }

                Processing process = new Processing();

                // The wizard buttons stay disabled during the synchronous ComputeMoyenne call.
                // header_2D_courant is passed by ref so the call can update the form's current
                // header.
                frm_assistant_LISA1.BTN_LISA_ETALONNAGE = false;
                frm_assistant_LISA1.BTN_LISA_MOYENNE = false;
                frm_assistant_LISA1.BTN_LISA_NOM_AUTO = false;
                frm_assistant_LISA1.BTN_FERMER = false;

                process.ComputeMoyenne(prefix_IN, prefix_OUT, nb, flat, ref header_2D_courant, flag_crop, frm_assistant_LISA1.BOXOUT);

                frm_assistant_LISA1.BTN_LISA_ETALONNAGE = true;
                frm_assistant_LISA1.BTN_LISA_MOYENNE = true;
                frm_assistant_LISA1.BTN_LISA_NOM_AUTO = true;
                frm_assistant_LISA1.BTN_FERMER = true;
            }
            catch (System.Exception ex)
            {
                // ex.ToString() includes the exception type and stack trace, not just the message.
                MessageBox.Show("Erreur : " + ex.ToString(), Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // Every return inside the try, including the early validation returns, goes
                // through this block, so the wizard never stays with its buttons disabled.
                frm_assistant_LISA1.BTN_LISA_ETALONNAGE = true;
                frm_assistant_LISA1.BTN_LISA_MOYENNE = true;
                frm_assistant_LISA1.BTN_LISA_NOM_AUTO = true;
                frm_assistant_LISA1.BTN_FERMER = true;
            }
        }

        private void btnAssistantLISA2_Click(object sender, System.EventArgs e)
        {
            frm_assistant_LISA2.Show();
        }

        public void Fermer_AssistantLISA2()
        {
            frm_assistant_LISA2.Hide();
        }

        /// <summary>
        /// Counts consecutive files GEN_FLAT3 + n + Global.FITS starting at 1. If files 1 to 3
        /// exist and 4 does not, the loop tests 4, stops with nb = 4, and the decrement stores 3. A
        /// gap ends the count, so with file 2 missing the result is 1; with no files it is 0.
        /// </summary>
        public void NombreFlat3()
        {
            string workingPath = txtPath.Text.Trim();
            if (workingPath == "")
            {
                MessageBox.Show("Le chemin du répertoire de travail n'est pas fourni.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            if (workingPath.Substring(workingPath.Length - 1, 1) != "\\")
            {
                workingPath = workingPath + "\\";
            }

            // check existence
            string fileName;
            int nb = 0;
            do
            {
                nb++;
                fileName = workingPath + frm_assistant_LISA2.GEN_FLAT3.Trim() + nb.ToString() + Global.FITS;
            }
            while (System.IO.File.Exists(fileName) == true);
            nb--;
            frm_assistant_LISA2.NB_FLAT3 = nb.ToString();
        }

        /// <summary>
        /// Same counting as NombreFlat3, using the GEN_MOYENNE prefix; the count written to
        /// NB_MOYENNE is the value LISA_moyenne later parses.
        /// </summary>
        public void NombreMoyenne2()
        {
            string workingPath = txtPath.Text.Trim();
            if (workingPath == "")
            {
                MessageBox.Show("Le chemin du répertoire de travail n'est pas fourni.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            if (workingPath.Substring(workingPath.Length - 1, 1) != "\\")
            {
                workingPath = workingPath + "\\";
            }

            // check existence
            string fileName;
            int nb = 0;
            do
            {
                nb++;
                fileName = workingPath + frm_assistant_LISA1.GEN_MOYENNE.Trim() + nb.ToString() + Global.FITS;
            }
            while (System.IO.File.Exists(fileName) == true);
            nb--;
            frm_assistant_LISA1.NB_MOYENNE = nb.ToString();
        }
        
        /// <summary>
        /// Runs the full relayout on every Resize event, not only when a resize ends.
        /// </summary>
        private void Form1_Resize(object sender, System.EventArgs e)
        {
            Move_Control();
        }

        private void Form1_ResizeEnd(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds control positions from stored reference layouts plus the change in window size.
        /// For example, a reference window of 1000x700 resized to 1200x800 gives deltaX = 200 and
        /// deltaY = 100; the tab control grows by 200x100, right-side buttons shift 200 to the
        /// right, and bottom bars move down 100 and widen by 200. pos and siz are reused for each
        /// control, so each Location or Size assignment must come right after its own values are
        /// set.
        /// </summary>
        private void Move_Control()
        {
            System.Drawing.Size sizeWin = this.Size;
            int deltaX = sizeWin.Width - m_ref_win_size.Width;
            int deltaY = sizeWin.Height - m_ref_win_size.Height;
            System.Drawing.Point pos = new System.Drawing.Point();
            System.Drawing.Size siz = new System.Drawing.Size();

            siz.Width = m_resize_calib.size_Tab.Width + deltaX;
            siz.Height = m_resize_calib.size_Tab.Height + deltaY;
            tabControl1.Size = siz;

            pos.X = m_resize_calib.pos_trackBarShBis.X;
            pos.Y = m_resize_calib.pos_trackBarShBis.Y + deltaY;
            siz.Width = m_resize_calib.size_trackBarShBis.Width + deltaX;
            siz.Height = m_resize_calib.size_trackBarShBis.Height;
            pos.X = m_resize_calib.pos_trackBarSbBis.X;
            pos.Y = m_resize_calib.pos_trackBarSbBis.Y + deltaY;
            siz.Width = m_resize_calib.size_trackBarSbBis.Width + deltaX;
            siz.Height = m_resize_calib.size_trackBarSbBis.Height;
            pos.X = m_resize_calib.panel_Etalonnage1.X + deltaX;
            pos.Y = m_resize_calib.panel_Etalonnage1.Y;
            pos.X = m_resize_calib.panel_Etalonnage2.X + deltaX;
            pos.Y = m_resize_calib.panel_Etalonnage2.Y + deltaY;
            pos.X = m_resize_calib.panel_Etalonnage3.X;
            pos.Y = m_resize_calib.panel_Etalonnage3.Y + deltaY;
            pos.X = m_resize_calib.panel_Etalonnage4.X;
            pos.Y = m_resize_calib.panel_Etalonnage4.Y + deltaY;
            pos.X = m_resize_calib.pos_hScrollBarBis.X;
            pos.Y = m_resize_calib.pos_hScrollBarBis.Y + deltaY;
            siz.Width = m_resize_calib.size_hScrollBarBis.Width + deltaX;
            siz.Height = m_resize_calib.size_hScrollBarBis.Height;
            pos.X = m_resize_calib.pos_vScrollBarBis.X + deltaX;
            pos.Y = m_resize_calib.pos_vScrollBarBis.Y;
            siz.Width = m_resize_calib.size_vScrollBarBis.Width;
            siz.Height = m_resize_calib.size_vScrollBarBis.Height + deltaY;

            // On the image tab, the trackbars move down with the bottom edge and stretch in width,
            // while the buttons and groupXY follow the right edge.
            pos.X = m_resize_image.pos_trackBarSh.X;
            pos.Y = m_resize_image.pos_trackBarSh.Y + deltaY;
            trackBarSh.Location = pos;
            siz.Width = m_resize_image.size_trackBarSh.Width + deltaX;
            siz.Height = m_resize_image.size_trackBarSh.Height;
            trackBarSh.Size = siz;

            pos.X = m_resize_image.pos_trackBarSb.X;
            pos.Y = m_resize_image.pos_trackBarSb.Y + deltaY;
            trackBarSb.Location = pos;
            siz.Width = m_resize_image.size_trackBarSb.Width + deltaX;
            siz.Height = m_resize_image.size_trackBarSb.Height;
            trackBarSb.Size = siz;

            pos.X = m_resize_image.pos_btnSaveImage.X + deltaX;
            pos.Y = m_resize_image.pos_btnSaveImage.Y;
            btnSaveImage.Location = pos;

            pos.X = m_resize_image.pos_btn_header_2D.X + deltaX;
            pos.Y = m_resize_image.pos_btn_header_2D.Y;
            btn_header_2D.Location = pos;

            pos.X = m_resize_image.pos_btnComputeFWHM.X + deltaX;
            pos.Y = m_resize_image.pos_btnComputeFWHM.Y;
            btnComputeFWHM.Location = pos;

            pos.X = m_resize_image.pos_btnComputeStat.X + deltaX;
            pos.Y = m_resize_image.pos_btnComputeStat.Y;
            btnComputeStat.Location = pos;

            pos.X = m_resize_image.pos_btnComputeTilt.X + deltaX;
            pos.Y = m_resize_image.pos_btnComputeTilt.Y;
            btnComputeTilt.Location = pos;

            pos.X = m_resize_image.pos_btnComputeSlant.X + deltaX;
            pos.Y = m_resize_image.pos_btnComputeSlant.Y;
            btnComputeSlant.Location = pos;

            pos.X = m_resize_image.pos_btnComputePSF.X + deltaX;
            pos.Y = m_resize_image.pos_btnComputePSF.Y;
            btnComputePSF.Location = pos;

            pos.X = m_resize_image.pos_groupXY.X + deltaX;
            pos.Y = m_resize_image.pos_groupXY.Y;
            groupXY.Location = pos;

            pos.X = m_resize_image.pos_lbl_Domaine.X + deltaX;
            pos.Y = m_resize_image.pos_lbl_Domaine.Y + deltaY;
            lbl_Domaine.Location = pos;

            pos.X = m_resize_image.pos_lblDispSh.X + deltaX;
            pos.Y = m_resize_image.pos_lblDispSh.Y + deltaY;
            lblDispSh.Location = pos;

            pos.X = m_resize_image.pos_lblDispSb.X + deltaX;
            pos.Y = m_resize_image.pos_lblDispSb.Y + deltaY;
            lblDispSb.Location = pos;

            pos.X = m_resize_image.pos_txtRangeMax.X + deltaX;
            pos.Y = m_resize_image.pos_txtRangeMax.Y + deltaY;
            txtRangeMax.Location = pos;

            pos.X = m_resize_image.pos_txtRangeMin.X + deltaX;
            pos.Y = m_resize_image.pos_txtRangeMin.Y + deltaY;
            txtRangeMin.Location = pos;

            pos.X = m_resize_image.panel_Image3.X;
            pos.Y = m_resize_image.panel_Image3.Y + deltaY;
            panel_Image3.Location = pos;

            pos.X = m_resize_image.panel_Image4.X;
            pos.Y = m_resize_image.panel_Image4.Y + deltaY;
            panel_Image4.Location = pos;

            pos.X = m_resize_image.pos_hScrollBar.X;
            pos.Y = m_resize_image.pos_hScrollBar.Y + deltaY;
            hScrollBar.Location = pos;
            siz.Width = m_resize_image.size_hScrollBar.Width + deltaX;
            siz.Height = m_resize_image.size_hScrollBar.Height;
            hScrollBar.Size = siz;
            pos.X = m_resize_image.pos_vScrollBar.X + deltaX;
            pos.Y = m_resize_image.pos_vScrollBar.Y;
            vScrollBar.Location = pos;
            siz.Width = m_resize_image.size_vScrollBar.Width;
            siz.Height = m_resize_image.size_vScrollBar.Height + deltaY;
            vScrollBar.Size = siz;
            siz.Width = m_resize_image.size_picDisplay.Width + deltaX;
            siz.Height = m_resize_image.size_picDisplay.Height + deltaY;
            picDisplay.Size = siz;
            // The cached viewport size drives the scroll-offset math below and the scrollbar
            // visibility tests.
            m_panWidth = picDisplay.Width;
            m_panHeight = picDisplay.Height;

            int value = hScrollBar.Value;
            // Maps the scroll value to an image offset between 0 and panWidth - imgWidth, which is
            // negative when the image is wider than the viewport. With pan 800, image 1200, range
            // 0..100 and value 50, (800 - 1200) * 50 / 100 gives -200, so the image is drawn 200
            // px to the left. Maximum must differ from Minimum for the integer division.
            int _X = (int)((m_panWidth - m_imgWidth) * (value - hScrollBar.Minimum) / (hScrollBar.Maximum - hScrollBar.Minimum));
            m_current_x0 = _X;
            value = vScrollBar.Value;
            int _Y = (int)((m_panHeight - m_imgHeight) * (value - vScrollBar.Minimum) / (vScrollBar.Maximum - vScrollBar.Minimum));
            m_current_y0 = _Y;
            // A scrollbar is shown only when the image is at least as large as the viewport in
            // that direction.
            if (m_imgWidth < m_panWidth)
            {
                hScrollBar.Visible = false;
            }
            else
            {
                hScrollBar.Visible = true;
            }
            if (m_imgHeight < m_panHeight)
            {
                vScrollBar.Visible = false;
            }
            else
            {
                vScrollBar.Visible = true;
            }

            pos.X = m_resize_profil.panel_Profil1.X + deltaX;
            pos.Y = m_resize_profil.panel_Profil1.Y;
            panel_Profil1.Location = pos;

            pos.X = m_resize_profil.panel_Profil2.X;
            pos.Y = m_resize_profil.panel_Profil2.Y + deltaY;
            panel_Profil2.Location = pos;

            pos.X = m_resize_profil.pos_hScrollNorm.X;
            pos.Y = m_resize_profil.pos_hScrollNorm.Y + deltaY;
            hScrollNorm.Location = pos;
            siz.Width = m_resize_profil.size_hScrollNorm.Width + deltaX;
            siz.Height = m_resize_profil.size_hScrollNorm.Height;
            hScrollNorm.Size = siz;

            siz.Width = m_resize_profil.size_picPlot3.Width + deltaX;
            siz.Height = m_resize_profil.size_picPlot3.Height + deltaY;
            picPlot3.Size = siz;
            m_panWidthNorm = picPlot3.Width;

            // repositionne dans le profil
            int index = comboZoom.SelectedIndex;
            // In zoom mode 0 the scale fits the whole profile in picPlot3, capped at 1 so a short
            // profile is not enlarged. Width 600 with a 1500-point profile gives 0.4; with a
            // 400-point profile, 1.5 is capped to 1.
            if (index == 0)
            {
                m_scale_profil = (double)m_panWidthNorm / (double)m_profilWidth;
                if (m_scale_profil > 1) m_scale_profil = 1;
            }
            // Fit mode always shows the profile from its start and returns here, skipping the
            // scrollbar handling below.
            if (index == 0)
            {
                m_profil_x0 = 0;
                return;
            }

            // Converts the profile offset to a scroll position over the scrollable span,
            // profilWidth minus the visible width (panWidthNorm / scale). With 2000 points, 500 px
            // at scale 1 and range 0..2000, offset 750 gives 750 * 2000 / 1500 = 1000.
            _X = (int)((double)m_profil_x0 * (hScrollNorm.Maximum - hScrollNorm.Minimum) / (m_profilWidth - m_panWidthNorm / m_scale_profil) + hScrollNorm.Minimum);
            // When the position reaches Maximum, the offset is clamped to Maximum minus the
            // visible width and the position is recomputed from it.
            if (_X >= hScrollNorm.Maximum)
            {
                int x = (int)(hScrollNorm.Maximum - m_panWidthNorm / m_scale_profil);
                _X = (int)((double)x * (hScrollNorm.Maximum - hScrollNorm.Minimum) / (m_profilWidth - m_panWidthNorm / m_scale_profil) + hScrollNorm.Minimum);
                m_profil_x0 = x;
            }
            // The value is read back, the range is reset to 0..profilWidth, and the offset is
            // recomputed as the inverse of the mapping above: value 1000 gives (2000 - 500) * 1000
            // / 2000 = 750.
            hScrollNorm.Value = _X;
            value = hScrollNorm.Value;
            hScrollNorm.Maximum = m_profilWidth;
            hScrollNorm.Minimum = 0;
            _X = (int)((m_profilWidth - m_panWidthNorm / m_scale_profil) * (value - hScrollNorm.Minimum) / (hScrollNorm.Maximum - hScrollNorm.Minimum));
            if (_X < m_profilWidth)
            {
                /* ok */
                m_profil_x0 = _X;
            }
            // A negative offset is reset to the start of the profile.
            if (m_profil_x0 < 0)
            {
                hScrollNorm.Value = 0;
                m_profil_x0 = 0;
            }

            // The scrollbar is hidden when the whole profile fits in the visible width.
            if (m_profilWidth <= m_panWidthNorm / m_scale_profil)
            {
                hScrollNorm.Visible = false;
            }
            else
            {
                hScrollNorm.Visible = true;
            }
            hScrollNorm.Maximum = m_profilWidth;
            hScrollNorm.Minimum = 0;
        }

        /// <summary>
        /// Toggles response mode. Opening shows frm_reponse, saves the working path in
        /// Global.WORKING_PATH and disables the profile-editing buttons. Closing commits the ratio
        /// the same way OKReponse does. The buttons come back through the close branch, OKReponse
        /// or CancelReponse.
        /// </summary>
        private void btn_Reponse_Click(object sender, System.EventArgs e)
        {
            if (!showStateReponse)
            {
                if (Global.LANGUE == "FR")
                {
                    btn_Reponse.Text = "Fermer";
                }
                else
                {
                    btn_Reponse.Text = "Close";
                }
                btn_Reponse.ForeColor = System.Drawing.Color.Red;

                Global.WORKING_PATH = Get_Current_Working_Path();

                frm_reponse.Show();
                this.picPlot3.Focus();
                this.btnSaveProfil.Enabled = false;
                this.btn_Decouper.Enabled = false;
                this.btn_Dispersion.Enabled = false;
                this.btn_Normalisation.Enabled = false;
                this.btn_Normalisation2.Enabled = false;
                this.btn_Filtrage.Enabled = false;
                this.btn_Shift.Enabled = false;
                this.btn_Math.Enabled = false;
                this.btn_FWHM.Enabled = false;
                this.btn_H2O.Enabled = false;
                this.btn_DisplayDataBase.Enabled = false;
                this.btn_Editer.Enabled = false;
                this.BtnCopier.Enabled = false;
                this.btn_Ratio.Enabled = false;
            }
            else
            {
                if (Global.LANGUE == "FR")
                {
                    btn_Reponse.Text = "Réponse";
                }
                else
                {
                    btn_Reponse.Text = "response";
                }
                btn_Reponse.ForeColor = System.Drawing.Color.Black;

                frm_reponse.Hide();

                // The ratio is copied only when its length matches the current profile; otherwise
                // profil_courant keeps its present values.
                int x = profil_courant.GetLength(0);
                if (x == profil_ratio.GetLength(0))
                {
                    for (int i = 0; i < x; i++)
                    {
                        profil_courant[i, 1] = profil_ratio[i, 1];
                    }
                }
                // Refreshing both backup copies makes the committed profile the new baseline; a
                // later CancelReponse or ComputeReponse then starts from these values.
                if (profil_courant != null)
                    for (int i = 0; i < x; i++)
                    {
                        profil_courant_copie[i, 0] = profil_courant[i, 0];
                        profil_courant_copie[i, 1] = profil_courant[i, 1];
                        profil_courant_copie2[i] = profil_courant[i, 1];
                    }
                // Setting one curve makes the next paint of picPlot3 show the profile alone;
                // Invalidate schedules that repaint.
                m_nb_graph_to_plot = 1;
                picPlot3.Invalidate();
                this.btnSaveProfil.Enabled = true;
                this.btn_Decouper.Enabled = true;
                this.btn_Dispersion.Enabled = true;
                this.btn_Normalisation.Enabled = true;
                this.btn_Normalisation2.Enabled = true;
                this.btn_Filtrage.Enabled = true;
                this.btn_Shift.Enabled = true;
                this.btn_Math.Enabled = true;
                this.btn_FWHM.Enabled = true;
                this.btn_H2O.Enabled = true;
                this.btn_DisplayDataBase.Enabled = true;
                this.btn_Editer.Enabled = true;
                this.BtnCopier.Enabled = true;
                this.btn_Ratio.Enabled = true;
            }
            // This flip runs after either branch, so each click alternates. OKReponse and
            // CancelReponse set the flag to false directly, so the next click opens the form
            // again.
            showStateReponse = !showStateReponse;
        }

        /// <summary>
        /// Leaves response mode without committing: column 1 of profil_courant is restored from
        /// profil_courant_copie, which discards the ratio and any shift applied by ComputeReponse.
        /// Column 0 is not touched.
        /// </summary>
        public void CancelReponse()
        {
            if (Global.LANGUE == "FR")
            {
                btn_Reponse.Text = "Réponse";
            }
            else
            {
                btn_Reponse.Text = "Response";
            }
            btn_Reponse.ForeColor = System.Drawing.Color.Black;

            frm_reponse.Hide();

            int x = profil_courant.GetLength(0);
            for (int i = 0; i < x; i++)
            {
                profil_courant[i, 1] = profil_courant_copie[i, 1];
            }

            m_nb_graph_to_plot = 1;
            picPlot3.Invalidate();

            this.btnSaveProfil.Enabled = true;
            this.btn_Decouper.Enabled = true;
            this.btn_Normalisation.Enabled = true;
            this.btn_Normalisation2.Enabled = true;
            this.btn_Filtrage.Enabled = true;
            this.btn_Shift.Enabled = true;
            this.btn_H2O.Enabled = true;
            this.btn_Dispersion.Enabled = true;
            this.btn_FWHM.Enabled = true;
            this.btn_Math.Enabled = true;
            this.btn_Ratio.Enabled = true;
            this.btn_Editer.Enabled = true;
            this.btn_DisplayDataBase.Enabled = true;
            this.BtnCopier.Enabled = true;
            showStateReponse = false;
        }

        /// <summary>
        /// Loads a reference response spectrum, matches it to the current profile, optionally
        /// smooths it and shifts the profile, then divides the profile by it into profil_ratio. The
        /// result is only drawn here; nothing reaches profil_courant's backups until OKReponse.
        /// Nothing happens while m_profil_valide is false.
        /// </summary>
        public void ComputeReponse(bool mode, bool format)
        {
            //  mode est false si horizontal, true s'il est vertical
            //  format est true .dat et false si .fits
            if (m_profil_valide)
            {
                double[,] spectreH2O;
                int m = 0;
                FitsUtil fitsH2O = new FitsUtil();
                FileIO H2O = new FileIO();


                string workingPath = txtPath.Text.Trim();
                if (workingPath == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }
                if (workingPath.Substring(workingPath.Length - 1, 1) != "\\")
                {
                    workingPath = workingPath + "\\";
                }

                if (format)
                {
                    string file_name;

                    // A name whose second character is ':' is used as a full drive path, for
                    // example "C:\ref\resp"; any other name is taken relative to the working
                    // folder. Substring(1, 1) needs at least two characters, which the length test
                    // ensures.
                    if (NomReponse.Length > 1)
                    {
                        if (NomReponse.Substring(1, 1) == ":")
                        {
                            file_name = NomReponse + Global.FITS;
                        }
                        else
                            file_name = workingPath + NomReponse + Global.FITS;
                    }
                    else
                        file_name = workingPath + NomReponse + Global.FITS;

                    this.Cursor = Cursors.WaitCursor;
                    // On a failed read the cursor is restored and the method returns with every
                    // profile array unchanged. The loader sets m, the row count, through ref.
                    if (fitsH2O.readFits_Bess(file_name, ref m, ref header_courant) == false)
                    {
                        this.Cursor = Cursors.Default;
                        return;
                    }
                }
                else
                {
                    string file_name;

                    if (NomReponse.Length > 2)
                    {
                        if (NomReponse.Substring(1, 1) == ":")
                        {
                            file_name = NomReponse + ".dat";
                        }
                        else
                            file_name = workingPath + NomReponse + ".dat";
                    }
                    else
                        file_name = workingPath + NomReponse + ".dat";

                    this.Cursor = Cursors.WaitCursor;
                    // ChargeSpectre reports failure with a non-zero return, which leaves the
                    // profiles untouched as in the FITS branch.
                    if (H2O.ChargeSpectre(file_name, 2, ref m) != 0)
                    {
                        this.Cursor = Cursors.Default;
                        return;
                    }
                }
                // The loaded spectrum is copied into a local two-column array of m rows, whichever
                // loader produced it.
                spectreH2O = new double[m, 2];
                if (format)
                {
                    for (int i = 0; i < m; i++)
                    {
                        spectreH2O[i, 0] = fitsH2O.spectre[i, 0];
                        spectreH2O[i, 1] = fitsH2O.spectre[i, 1];
                    }
                }
                else
                {
                    for (int i = 0; i < m; i++)
                    {
                        spectreH2O[i, 0] = H2O.spectre[i, 0];
                        spectreH2O[i, 1] = H2O.spectre[i, 1];
                    }
                }
                this.Cursor = Cursors.Default;

                // From here m is the length of the current profile. profil_ratio is reallocated on
                // each call, with column 0 taken from the backup and column 1 set to 1.0, so when
                // flagReponse is false the ratio stays at 1.
                m = profil_courant.GetLength(0);
                profil_ratio = new double[m, 2];
                for (int i = 0; i < m; i++)
                {
                    profil_ratio[i, 0] = profil_courant_copie[i, 0];
                    profil_ratio[i, 1] = 1.0;
                }


                Processing processing = new Processing();


                // copie le spectre courant dans profil_courant[,] normalement tracé
                for (int i = 0; i < m; i++)
                {
                    // Restoring from the backup makes each call start from the unmodified profile,
                    // so repeated calls with new settings do not stack shifts.
                    profil_courant[i, 1] = profil_courant_copie[i, 1];
                }



                // SameBase fills profil_H2O from the reference against profil_courant, passing
                // radioInterpolSpline.Checked. The loops below read m rows from profil_H2O, so it
                // must hold at least as many rows as the profile.
                processing.SameBase(profil_courant, spectreH2O, ref profil_H2O, radioInterpolSpline.Checked);
                // smtGauss takes a one-dimensional array, so column 1 is copied out and read back
                // afterwards; the result is expected in that same array. A FiltreReponse of 0
                // skips the smoothing.
                if (FiltreReponse != 0)
                {
                        double[] data = new double[m];
                        MathUtil maths = new MathUtil();
                        for (int i = 0; i < m; i++)
                        {
                            data[i] = profil_H2O[i, 1];
                        }
                        maths.smtGauss(data, FiltreReponse);
                        for (int i = 0; i < m; i++)
                        {
                            profil_H2O[i, 1] = data[i];
                        }
                }
                // The shift moves the observed profile, not the reference. mode false uses
                // TranslateSpectre and true uses TranslateSpectre2, and outRange is not read
                // afterwards in this method.
                if (ShiftReponse != 0)
                {
                    int[] outRange = new int[m];
                    if (mode == false)
                    {
                        processing.TranslateSpectre(profil_courant, outRange, ShiftReponse);
                    }
                    else
                    {
                        processing.TranslateSpectre2(profil_courant, outRange, ShiftReponse);
                    }
                }
                if (flagReponse == true)
                {
                    for (int i = 0; i < m; i++)
                    {
                        // Divides point by point: a profile value of 1200 over a reference of 800
                        // gives 1.5. Reference values equal to -32000.0, or with magnitude of 1e-4
                        // or less, give 1.0 instead of a division.
                        if (profil_H2O[i, 1] != -32000.0 && profil_H2O[i, 1] != 0 && System.Math.Abs(profil_H2O[i, 1]) > 1e-4)
                        {
                            profil_ratio[i, 1] = profil_courant[i, 1] * 1.0 / profil_H2O[i, 1];
                        }
                        else
                        {
                            profil_ratio[i, 1] = 1.0;
                        }
                    }
                }


                // The count of curves tells the picPlot3 painter what to draw: 4 without a ratio,
                // 5 when a ratio was computed.
                if (flagReponse == false)
                {
                    m_nb_graph_to_plot = 4;
                }
                else
                {
                    m_nb_graph_to_plot = 5;
                }
                picPlot3.Invalidate();
            }
        }
        
        /// <summary>
        /// Commits the response: it performs the same steps as the close branch of
        /// btn_Reponse_Click and sets showStateReponse to false itself, because it does not go
        /// through that toggle.
        /// </summary>
        public void OKReponse()
        {
            if (Global.LANGUE == "FR")
            {
                btn_Reponse.Text = "Réponse";
            }
            else
            {
                btn_Reponse.Text = "Response";
            }
            btn_Reponse.ForeColor = System.Drawing.Color.Black;

            frm_reponse.Hide();

            int x = profil_courant.GetLength(0);
            if (x == profil_ratio.GetLength(0))
            {
                for (int i = 0; i < x; i++)
                {
                    profil_courant[i, 1] = profil_ratio[i, 1];
                }
            }
            if (profil_courant != null)
                for (int i = 0; i < x; i++)
                {
                    profil_courant_copie[i, 0] = profil_courant[i, 0];
                    profil_courant_copie[i, 1] = profil_courant[i, 1];
                    profil_courant_copie2[i] = profil_courant[i, 1];
                }
            m_nb_graph_to_plot = 1;
            picPlot3.Invalidate();

            this.btnSaveProfil.Enabled = true;
            this.btn_Decouper.Enabled = true;
            this.btn_Normalisation.Enabled = true;
            this.btn_Normalisation2.Enabled = true;
            this.btn_Filtrage.Enabled = true;
            this.btn_Shift.Enabled = true;
            this.btn_H2O.Enabled = true;
            this.btn_Dispersion.Enabled = true;
            this.btn_FWHM.Enabled = true;
            this.btn_Math.Enabled = true;
            this.btn_Ratio.Enabled = true;
            this.btn_Editer.Enabled = true;
            this.btn_DisplayDataBase.Enabled = true;
            this.BtnCopier.Enabled = true;
            showStateReponse = false;
        }
        
        /// <summary>
        /// Precesses J2000 coordinates to the entered epoch and prints them. All seven fields must
        /// parse, or only the error message is shown.
        /// </summary>
        private void btnPrecGo_Click(object sender, System.EventArgs e)
        {
            double heure, minute, seconde, deg, min, sec, annee;
            if (!double.TryParse(txtPrecHeure.Text, out heure) || !double.TryParse(txtPrecMinute.Text, out minute) || !double.TryParse(txtPrecSeconde.Text, out seconde)
                || !double.TryParse(txtPrecDeg.Text, out deg) || !double.TryParse(txtPrecMin.Text, out min) || !double.TryParse(txtPrecSec.Text, out sec)
                || !double.TryParse(txtPrecAnnee.Text, out annee))
            {
                Message(txtOut101, "Date ou coordonnées invalides.", "Invalid date or coordinates.");
                return;
            }
            Vhelio vh = new Vhelio();
            // The declination sign is taken from the text because "-0" parses to 0 and would lose
            // the sign of a declination such as -0° 30'.
            double signe = txtPrecDeg.Text.Trim().StartsWith("-") ? -1.0 : 1.0;
            double alpha = 0, delta = 0;
            // The first argument is the epoch difference in Julian centuries; for 2025.0 it is
            // 0.25. RA is converted with a positive sign, since hours carry no sign.
            vh.precession((annee - 2000.0) / 100.0, vh.dms2dd(1.0, heure, minute, seconde), vh.dms2dd(signe, deg, min, sec), ref alpha, ref delta);
            // alpha is in radians: times 12/π gives hours, and times 360000 gives hundredths of a
            // time second, wrapped at 24 h by the modulo. For example, 4530050 formats as 12h 35m
            // 00.50s.
            long a = (long)Math.Round(alpha * 12.0 / Math.PI * 360000.0) % 8640000;      // centiemes de seconde de temps
            // The declination magnitude is in tenths of an arcsecond, with the sign added when
            // formatting. For example, delta = -π/4 gives 1620000, shown as -45d 00' 00.0".
            long d = (long)Math.Round(Math.Abs(delta) * 180.0 / Math.PI * 36000.0);        // dixiemes de seconde d'arc
            string ad = (a / 360000) + "h " + (a / 6000 % 60).ToString("00") + "m " + (a % 6000 / 100.0).ToString("00.00") + "s";
            string dc = (delta < 0 ? "-" : "+") + (d / 36000) + "d " + (d / 600 % 60).ToString("00") + "' " + (d % 600 / 10.0).ToString("00.0") + "\"";
            Message(txtOut101, "Précession J2000 -> " + annee.ToString("0.0") + " : AD = " + ad + "   DEC = " + dc,
                "Precession J2000 -> " + annee.ToString("0.0") + ": RA = " + ad + "   Dec = " + dc);
        }
    }
}
