/*
 * Runs the toggle buttons that open and close the profile tool windows (crop, H2O, shift,
 * normalise, FWHM, filter, arithmetic and the two headers), plus zoom and scrolling of the profile
 * plot, spectrum loading and profile saving. Each toggle keeps a showState flag that is false
 * while its window is hidden. A click takes the branch for that flag and only flips the flag as
 * its last step. The public Fermer_ methods repeat a close branch for callers outside this file
 * and flip the same flag. Closing some tools (H2O, Shift, the second normalisation and the filter)
 * copies profil_courant into profil_courant_copie and profil_courant_copie2, so later tools start
 * from the edited profile.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Xml.Schema;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace dalsavan
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Opens or closes the crop window. While it is open, the save button and the other
        /// processing buttons listed below are disabled, so no other tool can start on the profile.
        /// Closing re-enables the same buttons. Unlike the H2O, shift, normalise and filter tools,
        /// closing the crop window does not refresh profil_courant_copie or profil_courant_copie2.
        /// </summary>
        private void btn_Decouper_Click(object sender, System.EventArgs e)
        {
            // showStateDecouper still holds the state from before this click, because it is
            // inverted only after both branches have run.
            if (showStateDecouper == false)
            {
                if (Global.LANGUE == "FR")
                    this.btn_Decouper.Text = "Fermer";
                else
                    this.btn_Decouper.Text = "Close";
                this.btn_Decouper.ForeColor = System.Drawing.Color.Red;
                frm_decouper.Show();
                // Focus goes back to the plot after the crop window is shown.
                this.picPlot3.Focus();

                // This list has fourteen buttons and leaves out btn_Decouper itself, so that the
                // same button stays usable to close the tool.
                btnSaveProfil.Enabled = false;
                btn_H2O.Enabled = false;
                btn_Dispersion.Enabled = false;
                btn_Reponse.Enabled = false;
                btn_Normalisation.Enabled = false;
                btn_Normalisation2.Enabled = false;
                btn_Filtrage.Enabled = false;
                btn_Shift.Enabled = false;
                btn_Math.Enabled = false;
                btn_FWHM.Enabled = false;
                btn_Ratio.Enabled = false;
                BtnCopier.Enabled = false;
                btn_DisplayDataBase.Enabled = false;
                btn_Editer.Enabled = false;
            }
            else
            {
                if (Global.LANGUE == "FR")
                    this.btn_Decouper.Text = "Découper";
                else
                    this.btn_Decouper.Text = "Crop";
                this.btn_Decouper.ForeColor = System.Drawing.Color.Black;
                frm_decouper.Hide();

                btnSaveProfil.Enabled = true;
                btn_H2O.Enabled = true;
                btn_Dispersion.Enabled = true;
                btn_Reponse.Enabled = true;
                btn_Normalisation.Enabled = true;
                btn_Normalisation2.Enabled = true;
                btn_Filtrage.Enabled = true;
                btn_Shift.Enabled = true;
                btn_Math.Enabled = true;
                btn_FWHM.Enabled = true;
                btn_Ratio.Enabled = true;
                BtnCopier.Enabled = true;
                btn_DisplayDataBase.Enabled = true;
                btn_Editer.Enabled = true;

                // Closing also clears StateSelect and puts m_cursor_color back to 0, so the next
                // crop session starts from these reset values and not from the previous session's
                // leftovers.
                StateSelect = false;
                m_cursor_color = 0;
            }
            showStateDecouper = !showStateDecouper;
        }
        /// <summary>
        /// Opens or closes the H2O window. When it opens, the profile is snapshotted. When it
        /// closes, the intensities from that snapshot are written back, the working copies are
        /// refreshed and the plot is redrawn.
        /// </summary>
        private void btn_H2O_Click(object sender, System.EventArgs e)
        {
            int i;
            // With no profile loaded the click does nothing, and showStateH2O is not flipped, so
            // the button label and the flag stay in step.
            if (profil_courant == null)
                return;
            if (showStateH2O == false)
            {
                if (Global.LANGUE == "FR")
                    this.btn_H2O.Text = "Fermer";
                else
                    this.btn_H2O.Text = "Close";
                this.btn_H2O.ForeColor = System.Drawing.Color.Red;
                frm_H2O.Show();
                this.picPlot3.Focus();

                // Sauvegarde du profil original
                i = profil_courant.GetLength(0);
                // profil_ratio is reallocated at the current length each time the window opens.
                // For example, a 1500-point profile gives a fresh 1500×2 array holding both the x
                // and the y columns.
                profil_ratio = new double[i,2];
                for (int j = 0; j < i; j++)
                {
                    profil_ratio[j,0] = profil_courant[j,0];
                    profil_ratio[j,1] = profil_courant[j,1];
                }

                btnSaveProfil.Enabled = false;
                btn_Decouper.Enabled = false;
                btn_Dispersion.Enabled = false;
                btn_Reponse.Enabled = false;
                btn_Normalisation.Enabled = false;
                btn_Normalisation2.Enabled = false;
                btn_Filtrage.Enabled = false;
                btn_Shift.Enabled = false;
                btn_Math.Enabled = false;
                btn_FWHM.Enabled = false;
                btn_Ratio.Enabled = false;
                BtnCopier.Enabled = false;
                btn_DisplayDataBase.Enabled = false;
                btn_Editer.Enabled = false;
            }
            else
            {
                btn_H2O.Text = "H2O";
                this.btn_H2O.ForeColor = System.Drawing.Color.Black;
                frm_H2O.Hide();

                // Restaure le profil après le traitement éventuel
                i = profil_courant.GetLength(0);
                // Only column 1, the intensity, is written back from the snapshot, so changes the
                // H2O window made to the intensities do not remain in profil_courant after
                // closing. The loop needs profil_ratio to have at least as many rows as
                // profil_courant, which holds as long as the profile length has not changed since
                // the window opened.
                for (int j = 0; j < i; j++)
                {
                    profil_courant[j,1] = profil_ratio[j,1];
                }
                if (profil_courant != null)
                {
                    // Copies x and y into profil_courant_copie, and y alone into
                    // profil_courant_copie2, so both working copies match the restored profile.
                    // Both arrays must have at least as many rows as profil_courant.
                    for (int j = 0; j < i; j++)
                    {
                        profil_courant_copie[j,0] = profil_courant[j,0];
                        profil_courant_copie[j,1] = profil_courant[j,1];
                        profil_courant_copie2[j] = profil_courant[j,1];
                    }
                }
                // Sets the plot count to one before the repaint that Invalidate requests.
                m_nb_graph_to_plot = 1;
                picPlot3.Invalidate();

                btnSaveProfil.Enabled = true;
                btn_Decouper.Enabled = true;
                btn_Dispersion.Enabled = true;
                btn_Reponse.Enabled = true;
                btn_Normalisation.Enabled = true;
                btn_Normalisation2.Enabled = true;
                btn_Filtrage.Enabled = true;
                btn_Shift.Enabled = true;
                btn_Math.Enabled = true;
                btn_FWHM.Enabled = true;
                btn_Ratio.Enabled = true;
                BtnCopier.Enabled = true;
                btn_DisplayDataBase.Enabled = true;
                btn_Editer.Enabled = true;
            }
            showStateH2O = !showStateH2O;
        }
        /// <summary>
        /// Opens or closes the shift window, following the same enable and disable pattern as the
        /// crop tool. On close, whatever shift is now in profil_courant is kept, and it is copied
        /// into the working copies.
        /// </summary>
        private void btn_Shift_Click(object sender, System.EventArgs e)
        {
            if (showStateShift == false)
            {
                if (Global.LANGUE == "FR")
                    this.btn_Shift.Text = "Fermer";
                else
                    this.btn_Shift.Text = "Close";
                this.btn_Shift.ForeColor = System.Drawing.Color.Red;
                frm_shift.Show();
                this.picPlot3.Focus();

                btnSaveProfil.Enabled = false;
                btn_Decouper.Enabled = false;
                btn_H2O.Enabled = false;
                btn_Dispersion.Enabled = false;
                btn_Reponse.Enabled = false;
                btn_Normalisation.Enabled = false;
                btn_Normalisation2.Enabled = false;
                btn_Filtrage.Enabled = false;
                btn_Math.Enabled = false;
                btn_FWHM.Enabled = false;
                btn_Ratio.Enabled = false;
                BtnCopier.Enabled = false;
                btn_DisplayDataBase.Enabled = false;
                btn_Editer.Enabled = false;
            }
            else
            {
                if (Global.LANGUE == "FR")
                    this.btn_Shift.Text = "Décalage";
                else
                    this.btn_Shift.Text = "Shift";
                this.btn_Shift.ForeColor = System.Drawing.Color.Black;
                frm_shift.Hide();

                // Here, unlike H2O, nothing is restored: the working copies are resynced from the
                // shifted profil_courant, so the next tool starts from the shifted data. The null
                // check skips the copy when no profile is loaded.
                if (profil_courant != null)
                {
                    int i = profil_courant.GetLength(0);
                    for (int j = 0; j < i; j++)
                    {
                        profil_courant_copie[j,0] = profil_courant[j,0];
                        profil_courant_copie[j,1] = profil_courant[j,1];
                        profil_courant_copie2[j] = profil_courant[j,1];
                    }
                }

                btnSaveProfil.Enabled = true;
                btn_Decouper.Enabled = true;
                btn_H2O.Enabled = true;
                btn_Dispersion.Enabled = true;
                btn_Reponse.Enabled = true;
                btn_Normalisation.Enabled = true;
                btn_Normalisation2.Enabled = true;
                btn_Filtrage.Enabled = true;
                btn_Math.Enabled = true;
                btn_FWHM.Enabled = true;
                btn_Ratio.Enabled = true;
                BtnCopier.Enabled = true;
                btn_DisplayDataBase.Enabled = true;
                btn_Editer.Enabled = true;
            }
            showStateShift = !showStateShift;
        }
        /// <summary>
        /// Opens or closes the second normalisation window (frm_normalise2). On open it hands the
        /// window the stored Lambda1 and Lambda2 values. On close it keeps the normalised profile
        /// and resyncs the working copies.
        /// </summary>
        private void btn_Normalisation2_Click(object sender, System.EventArgs e)
        {
            if (showStateNormalisation2 == false)
            {
                if (Global.LANGUE == "FR")
                    this.btn_Normalisation2.Text = "Fermer";
                else
                    this.btn_Normalisation2.Text = "Close";
                this.btn_Normalisation2.ForeColor = System.Drawing.Color.Red;
                frm_normalise2.Show();
                // The bounds are assigned again at every opening, after Show, so the window
                // reflects the current values of Normalise_Lambda1 and Normalise_Lambda2 and not
                // the values from its last session.
                frm_normalise2.Lambda1 = Normalise_Lambda1;
                frm_normalise2.Lambda2 = Normalise_Lambda2;
                this.picPlot3.Focus();

                btnSaveProfil.Enabled = false;
                btn_Decouper.Enabled = false;
                btn_H2O.Enabled = false;
                btn_Dispersion.Enabled = false;
                btn_Reponse.Enabled = false;
                btn_Normalisation.Enabled = false;
                btn_Filtrage.Enabled = false;
                btn_Shift.Enabled = false;
                btn_Math.Enabled = false;
                btn_FWHM.Enabled = false;
                btn_Ratio.Enabled = false;
                BtnCopier.Enabled = false;
                btn_DisplayDataBase.Enabled = false;
                btn_Editer.Enabled = false;
            }
            else
            {
                if (Global.LANGUE == "FR")
                    this.btn_Normalisation2.Text = "Normaliser";
                else
                    this.btn_Normalisation2.Text = "Normalize";
                this.btn_Normalisation2.ForeColor = System.Drawing.Color.Black;
                frm_normalise2.Hide();

                if (profil_courant != null)
                {
                    int i = profil_courant.GetLength(0);
                    for (int j = 0; j < i; j++)
                    {
                        profil_courant_copie[j,0] = profil_courant[j,0];
                        profil_courant_copie[j,1] = profil_courant[j,1];
                        profil_courant_copie2[j] = profil_courant[j,1];
                    }
                }

                btnSaveProfil.Enabled = true;
                btn_Decouper.Enabled = true;
                btn_H2O.Enabled = true;
                btn_Dispersion.Enabled = true;
                btn_Reponse.Enabled = true;
                btn_Normalisation.Enabled = true;
                btn_Filtrage.Enabled = true;
                btn_Shift.Enabled = true;
                btn_Math.Enabled = true;
                btn_FWHM.Enabled = true;
                btn_Ratio.Enabled = true;
                BtnCopier.Enabled = true;
                btn_DisplayDataBase.Enabled = true;
                btn_Editer.Enabled = true;
            }
            showStateNormalisation2 = !showStateNormalisation2;
        }
        /// <summary>
        /// Performs the same steps as the close branch of btn_Normalisation2_Click, for callers
        /// outside this file. The flag is toggled, not set to false, so this must only be called
        /// while the window is open. Otherwise the next click on btn_Normalisation2 would take the
        /// close branch again.
        /// </summary>
        public void Fermer_Normaliser()
        {
            if (Global.LANGUE == "FR")
                btn_Normalisation2.Text = "Normaliser";
            else
                btn_Normalisation2.Text = "Normalize";
            this.btn_Normalisation2.ForeColor = System.Drawing.Color.Black;
            frm_normalise2.Hide();

            // Syncs the working copies from the normalised profil_courant, as the button's close
            // branch does.
            if (profil_courant != null)
            {
                int i = profil_courant.GetLength(0);
                for (int j = 0; j < i; j++)
                {
                    profil_courant_copie[j,0] = profil_courant[j,0];
                    profil_courant_copie[j,1] = profil_courant[j,1];
                    profil_courant_copie2[j] = profil_courant[j,1];
                }
            }

            btnSaveProfil.Enabled = true;
            btn_Decouper.Enabled = true;
            btn_H2O.Enabled = true;
            btn_Dispersion.Enabled = true;
            btn_Reponse.Enabled = true;
            btn_Normalisation.Enabled = true;
            btn_Filtrage.Enabled = true;
            btn_Shift.Enabled = true;
            btn_Math.Enabled = true;
            btn_FWHM.Enabled = true;
            btn_Ratio.Enabled = true;
            BtnCopier.Enabled = true;
            btn_DisplayDataBase.Enabled = true;
            btn_Editer.Enabled = true;
            showStateNormalisation2 = !showStateNormalisation2;
        }
        /// <summary>
        /// Opens or closes the FWHM window with the usual enable and disable pattern. Neither
        /// branch touches profil_courant or its working copies, so nothing this window does is
        /// copied into them on close.
        /// </summary>
        private void btn_FWHM_Click(object sender, System.EventArgs e)
        {
            if (showStateFwhm == false)
            {
                if (Global.LANGUE == "FR")
                    this.btn_FWHM.Text = "Fermer";
                else
                    this.btn_FWHM.Text = "Close";
                this.btn_FWHM.ForeColor = System.Drawing.Color.Red;
                frm_fwhm.Show();
                this.picPlot3.Focus();

                btnSaveProfil.Enabled = false;
                btn_Decouper.Enabled = false;
                btn_H2O.Enabled = false;
                btn_Dispersion.Enabled = false;
                btn_Reponse.Enabled = false;
                btn_Normalisation.Enabled = false;
                btn_Normalisation2.Enabled = false;
                btn_Filtrage.Enabled = false;
                btn_Shift.Enabled = false;
                btn_Math.Enabled = false;
                btn_Ratio.Enabled = false;
                BtnCopier.Enabled = false;
                btn_DisplayDataBase.Enabled = false;
                btn_Editer.Enabled = false;
            }
            else
            {
                this.btn_FWHM.Text = "FWHM";
                this.btn_FWHM.ForeColor = System.Drawing.Color.Black;
                frm_fwhm.Hide();

                btnSaveProfil.Enabled = true;
                btn_Decouper.Enabled = true;
                btn_H2O.Enabled = true;
                btn_Dispersion.Enabled = true;
                btn_Reponse.Enabled = true;
                btn_Normalisation.Enabled = true;
                btn_Normalisation2.Enabled = true;
                btn_Filtrage.Enabled = true;
                btn_Shift.Enabled = true;
                btn_Math.Enabled = true;
                btn_Ratio.Enabled = true;
                BtnCopier.Enabled = true;
                btn_DisplayDataBase.Enabled = true;
                btn_Editer.Enabled = true;
            }
            showStateFwhm = !showStateFwhm;
        }
        /// <summary>
        /// Performs the close branch of btn_FWHM_Click for callers outside this file. Because it
        /// inverts showStateFwhm, it must only be called while the FWHM window is open, or the flag
        /// and the button label fall out of step.
        /// </summary>
        public void Fermer_FWHM()
        {
            this.btn_FWHM.Text = "FWHM";
            this.btn_FWHM.ForeColor = System.Drawing.Color.Black;
            frm_fwhm.Hide();

            btnSaveProfil.Enabled = true;
            btn_Decouper.Enabled = true;
            btn_H2O.Enabled = true;
            btn_Dispersion.Enabled = true;
            btn_Reponse.Enabled = true;
            btn_Normalisation.Enabled = true;
            btn_Normalisation2.Enabled = true;
            btn_Filtrage.Enabled = true;
            btn_Shift.Enabled = true;
            btn_Math.Enabled = true;
            btn_Ratio.Enabled = true;
            BtnCopier.Enabled = true;
            btn_DisplayDataBase.Enabled = true;
            btn_Editer.Enabled = true;

            showStateFwhm = !showStateFwhm;
        }

        /// <summary>
        /// Opens or closes the filter window (frm_gauss). On close, the filtered profil_courant is
        /// copied into both working copies, so later tools and plots start from the filtered data.
        /// </summary>
        private void btn_Filtrage_Click(object sender, System.EventArgs e)
        {
            if (showStateFiltrage == false)
            {
                if (Global.LANGUE == "FR")
                    this.btn_Filtrage.Text = "Fermer";
                else
                    this.btn_Filtrage.Text = "Close";
                this.btn_Filtrage.ForeColor = System.Drawing.Color.Red;
                frm_gauss.Show();
                this.picPlot3.Focus();

                btnSaveProfil.Enabled = false;
                btn_Decouper.Enabled = false;
                btn_H2O.Enabled = false;
                btn_Dispersion.Enabled = false;
                btn_Reponse.Enabled = false;
                btn_Normalisation.Enabled = false;
                btn_Normalisation2.Enabled = false;
                btn_Shift.Enabled = false;
                btn_Math.Enabled = false;
                btn_Ratio.Enabled = false;
                BtnCopier.Enabled = false;
                btn_FWHM.Enabled = false;
                btn_DisplayDataBase.Enabled = false;
                btn_Editer.Enabled = false;
            }
            else
            {
                if (Global.LANGUE == "FR")
                    this.btn_Filtrage.Text = "Filtrer";
                else
                    this.btn_Filtrage.Text = "Filter";
                this.btn_Filtrage.ForeColor = System.Drawing.Color.Black;
                frm_gauss.Hide();

                // profil_courant_copie2 receives only the intensity column, while
                // profil_courant_copie receives both columns.
                if (profil_courant != null)
                {
                    int i = profil_courant.GetLength(0);
                    for (int j = 0; j < i; j++)
                    {
                        profil_courant_copie[j,0] = profil_courant[j,0];
                        profil_courant_copie[j,1] = profil_courant[j,1];
                        profil_courant_copie2[j] = profil_courant[j,1];
                    }
                }

                btnSaveProfil.Enabled = true;
                btn_Decouper.Enabled = true;
                btn_H2O.Enabled = true;
                btn_Dispersion.Enabled = true;
                btn_Reponse.Enabled = true;
                btn_Normalisation.Enabled = true;
                btn_Normalisation2.Enabled = true;
                btn_Shift.Enabled = true;
                btn_Math.Enabled = true;
                btn_FWHM.Enabled = true;
                btn_Ratio.Enabled = true;
                BtnCopier.Enabled = true;
                btn_DisplayDataBase.Enabled = true;
                btn_Editer.Enabled = true;
            }
            showStateFiltrage = !showStateFiltrage;
        }
        /// <summary>
        /// Performs the close branch of btn_Filtrage_Click for callers outside this file. The
        /// caption depends on the language, and the colour is reset to black in both cases.
        /// showStateFiltrage is inverted at the end, so this must only run while the filter window
        /// is open.
        /// </summary>
        public void Fermer_Filtrage()
        {
            if (Global.LANGUE == "FR")
            {
                this.btn_Filtrage.Text = "Filtrer";
                this.btn_Filtrage.ForeColor = System.Drawing.Color.Black;
            }
            else
            {
                this.btn_Filtrage.Text = "Filter";
                this.btn_Filtrage.ForeColor = System.Drawing.Color.Black;
            }
            frm_gauss.Hide();

            // Syncs the working copies from the filtered profile, the same way the button's close
            // branch does.
            if (profil_courant != null)
            {
                int i = profil_courant.GetLength(0);
                for (int j = 0; j < i; j++)
                {
                    profil_courant_copie[j,0] = profil_courant[j,0];
                    profil_courant_copie[j,1] = profil_courant[j,1];
                    profil_courant_copie2[j] = profil_courant[j,1];
                }
            }

            btnSaveProfil.Enabled = true;
            btn_Decouper.Enabled = true;
            btn_H2O.Enabled = true;
            btn_Dispersion.Enabled = true;
            btn_Reponse.Enabled = true;
            btn_Normalisation.Enabled = true;
            btn_Normalisation2.Enabled = true;
            btn_Shift.Enabled = true;
            btn_Math.Enabled = true;
            btn_Math.Enabled = true;
            btn_FWHM.Enabled = true;
            btn_Ratio.Enabled = true;
            BtnCopier.Enabled = true;
            btn_DisplayDataBase.Enabled = true;
            btn_Editer.Enabled = true;
            showStateFiltrage = !showStateFiltrage;
        }
        /// <summary>
        /// Maps the scroll bar position to m_profil_x0, the first profile column drawn, then
        /// repaints.
        /// </summary>
        private void hScrollNorm_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            // The scroll bar has no effect until m_profil_valide marks a profile as loaded.
            if (m_profil_valide == false)
                return;

            int position;
            // Value is read before Maximum and Minimum are set again to m_profilWidth and 0, so
            // the range used below always matches the current profile width.
            position = this.hScrollNorm.Value;
            hScrollNorm.Maximum = m_profilWidth;
            hScrollNorm.Minimum = 0;
            // The panel shows m_panWidthNorm / m_scale_profil columns, and the scroll range is
            // spread over the columns left over. Example: width 2000, panel 500, scale 0.5 gives
            // 1000 visible columns; position 1000 gives (2000 − 1000) × 1000 / 2000 = 500. An
            // offset at or beyond m_profilWidth is not applied, and m_profil_x0 keeps its previous
            // value.
            int p0 = (int)((m_profilWidth - m_panWidthNorm / m_scale_profil) * (position - hScrollNorm.Minimum) / (hScrollNorm.Maximum - hScrollNorm.Minimum));

            // Mise à jour de la position de la visualisation 
            if (p0 < m_profilWidth)
                m_profil_x0 = p0;

            picPlot3.Invalidate();
        }
        /// <summary>
        /// Both picDisplay and picDisplayBis set the same MouseEnterImage flag, so the flag does
        /// not record which of the two images the pointer entered.
        /// </summary>
        private void picDisplay_MouseEnter(object sender, System.EventArgs e)
        {
            MouseEnterImage = true;
        }
        private void picDisplayBis_MouseEnter(object sender, System.EventArgs e)
        {
            MouseEnterImage = true;
        }
        /// <summary>
        /// Applies a new zoom level to the profile plot, then either hides the scroll bar or
        /// repositions it so the current view stays in place. Index 0 fits the whole profile into
        /// the panel. Indices 1 to 5 select fixed scales from 0.1 to 2.0. Any other index keeps the
        /// previous scale.
        /// </summary>
        private void comboZoom_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            int k = comboZoom.SelectedIndex;
            // Selecting the same index again does nothing, because previousSelectedIndex already
            // holds it.
            if (k != previousSelectedIndex)
            {
                hScrollNorm.Maximum = m_profilWidth;
                hScrollNorm.Minimum = 0;
                previousSelectedIndex = k;

                if (k == 0)
                {
                    // Fit mode: for a 600-wide panel and a 2400-column profile the scale is 0.25.
                    // A 400-column profile would give 1.5, which is capped at 1 so that short
                    // profiles are not enlarged.
                    m_scale_profil = (double)m_panWidthNorm / (double)m_profilWidth;
                    if (m_scale_profil > 1)
                    {
                        m_scale_profil = 1;
                    }
                }
                else if (k == 1)
                    m_scale_profil = 0.1;
                else if (k == 2)
                    m_scale_profil = 0.25;
                else if (k == 3)
                    m_scale_profil = 0.5;
                else if (k == 4)
                    m_scale_profil = 1.0;
                else if (k == 5)
                    m_scale_profil = 2.0;

                // m_panWidthNorm / m_scale_profil is the number of profile columns the panel can
                // show. For example, a 500 panel at scale 0.5 shows 1000 columns, so an 800-column
                // profile fits. When the profile fits, or in fit mode, the view restarts at column
                // 0 and the scroll bar is hidden.
                if (((double)m_profilWidth <= m_panWidthNorm / m_scale_profil) || (k == 0))
                {
                    hScrollNorm.Visible = false;
                    m_profil_x0 = 0;
                    hScrollNorm.Value = 0;
                }
                else
                {
                    hScrollNorm.Visible = true;
                    // This reverses the mapping in hScrollNorm_Scroll, turning the current
                    // m_profil_x0 back into a scroll value under the new scale.
                    int position = (int)(((double)m_profil_x0) * (hScrollNorm.Maximum - hScrollNorm.Minimum) / (m_profilWidth - m_panWidthNorm / m_scale_profil) + hScrollNorm.Minimum);
                    // Clamp case. With width 2000, panel 500, scale 1 and x0 = 1600, the position
                    // is 1600 × 2000 / 1500 = 2133, which is at or past Maximum. x0 becomes 2000 −
                    // 500 = 1500 and the position becomes 1500 × 2000 / 1500 = 2000, so the last
                    // 500 columns are in view.
                    if (position >= hScrollNorm.Maximum)
                    {
                        int position2 = (int)(hScrollNorm.Maximum - m_panWidthNorm / m_scale_profil);
                        position = (int)(((double)position2) * (hScrollNorm.Maximum - hScrollNorm.Minimum) / (m_profilWidth - m_panWidthNorm / m_scale_profil) + hScrollNorm.Minimum);
                        m_profil_x0 = position2;
                    }
                    hScrollNorm.Value = position;
                }
                picPlot3.Invalidate();
            }
        }
        /// <summary>
        /// Pressing Enter in the name box loads the spectrum through ChargeAfficheSpectre with mode
        /// 0 and an empty file name. The dialog path instead passes 1 or 2 with a full path.
        /// </summary>
        private void txtLoadNameNorm_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                ChargeAfficheSpectre(0, "");
                // Marking the key as handled keeps the carriage return from reaching the text
                // box's default handling.
                e.Handled = true;
            }
        }
        /// <summary>
        /// Opens or closes the 1D header window. Unlike the processing tools, it does not enable or
        /// disable any other button, so it can stay open alongside them.
        /// </summary>
        private void btn_header_Click(object sender, System.EventArgs e)
        {
            if (showStateHeader == false)
            {
                if (Global.LANGUE == "FR")
                    this.btn_header.Text = "Fermer";
                else
                    this.btn_header.Text = "Close";
                this.btn_header.ForeColor = System.Drawing.Color.Red;
                frm_header.Show();
                this.picPlot3.Focus();
            }
            else
            {
                if (Global.LANGUE == "FR")
                    this.btn_header.Text = "Entête";
                else
                    this.btn_header.Text = "Header";
                this.btn_header.ForeColor = System.Drawing.Color.Black;
                frm_header.Hide();
            }
            showStateHeader = !showStateHeader;
        }
        /// <summary>
        /// Performs the close branch of btn_header_Click for callers outside this file.
        /// showStateHeader is inverted, not cleared, so this must only be called while the header
        /// window is open.
        /// </summary>
        public void Fermer_Header1D()
        {
            if (Global.LANGUE == "FR")
                this.btn_header.Text = "Entête";
            else
                this.btn_header.Text = "Header";
            this.btn_header.ForeColor = System.Drawing.Color.Black;
            frm_header.Hide();
            showStateHeader = !showStateHeader;
        }
        /// <summary>
        /// Saves profil_courant as a FITS file or as a .dat file in the working directory. The
        /// SaveProfil dialog chooses the name and the type, and its choices are stored so the next
        /// save reopens with them. An existing file is replaced only after confirmation, and only
        /// when the check option is on. Any exception in the whole process ends in a message box
        /// that shows the exception text.
        /// </summary>
        private void btnSaveProfil_Click(object sender, System.EventArgs e)
        {
            string path;
            string nom;
            string num;
            DateTime dt;
            SaveProfil f;

            try
            {
                // Nothing is saved, and no message is shown, when no profile is loaded.
                if (profil_courant == null)
                    return;

                // Chemin du répertoire
                path = txtPath.Text.Trim();
                if (path == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }
                // path is non-empty at this point because of the check above. A trailing backslash
                // is appended when it is missing, so the file names below can be concatenated
                // directly onto it.
                if (path.Substring(path.Length - 1, 1) != "\\")
                    path = path + "\\";

                FitsUtil fits = new FitsUtil();

                // Récupération des paramètres courants
                Get_Header_Dialog();
                nom = save_nom_courant;

                // Calcul du nom de l'enregistrement
                if (DateTime.TryParse(header_courant.date_obs, out dt) == true)
                {
                    string year = dt.Year.ToString();

                    string month = dt.Month.ToString();
                    // Month and day are padded to two digits, so month 5 becomes "05" and the date
                    // part is always eight characters.
                    if (dt.Month < 10) month = "0" + month;

                    string day = dt.Day.ToString();
                    if (dt.Day < 10) day = "0" + day;

                    double hours = dt.Hour;
                    double minutes = dt.Minute;
                    double seconds = dt.Second;
                    // The time of day becomes a fraction of a day written with three decimals,
                    // with the point removed. For example, 18:00:00 gives (18 + 0 + 0) / 24 =
                    // 0.75, formatted as ".750", which gives "750". The invariant culture
                    // guarantees that the separator being removed is a point.
                    double somme = (hours + minutes / 60.0 + seconds / 3600.0) / 24.0;
                    string somme2 = somme.ToString(".000", System.Globalization.CultureInfo.InvariantCulture);
                    somme2 = somme2.Replace(".", "");

                    string objname = header_courant.objname;
                    // Object name "My Star" with a time of 18:00:00 gives a suffix "_mystar_"
                    // followed by the eight date digits, "_" and "750". Spaces are removed and the
                    // name is lower-cased.
                    num = "_" + objname.Replace(" ", "").ToLower() + "_" + year + month + day + "_" + somme2;
                }
                else
                    num = "";

                // Passage des parametres a save profil
                f = new SaveProfil();
                f.Nom = nom;
                f.Nom2 = num;
                f.Type = save_type_courant;
                f.chemin = path;
                f.FileExist = m_check_file_exist;

                // The save button is disabled while the modal dialog is up and is enabled again
                // once it returns, whatever the result.
                btnSaveProfil.Enabled = false;
                DialogResult r = f.ShowDialog();
                btnSaveProfil.Enabled = true;

                // Sauvegarde
                if (r == DialogResult.OK)
                {
                    // Only an OK result stores the dialog's name, type and file-check option and
                    // goes on to write the file. Any other result leaves the previous values in
                    // place and writes nothing.
                    save_nom_courant = f.Nom;
                    save_type_courant = f.Type;
                    m_check_file_exist = f.FileExist;

                    // Type 0 writes a FITS file, with the extension from Global.FITS, together
                    // with header_courant. Any other type writes a .dat file.
                    if (f.Type == 0)
                    {
                        // Vérification d'existence du fichier
                        if (m_check_file_exist == true)
                        {
                            string nom_complet = path + save_nom_courant + Global.FITS;
                            if (System.IO.File.Exists(nom_complet) == true)
                            {
                                DialogResult decision;
                                if (Global.LANGUE == "FR")
                                    decision = MessageBox.Show("Le fichier " + nom_complet + " existe déjà, voulez vous le remplacer.", Global.APPLICATION,
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                else
                                    decision = MessageBox.Show("File " + nom_complet + " already exist, you confirm the replacement.", Global.APPLICATION,
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                // Answering No aborts the save without writing anything. The
                                // stored name and type are kept for the next attempt.
                                if (decision == DialogResult.No)
                                    return;
                            }
                        }
                        this.Cursor = Cursors.WaitCursor;
                        // The wait cursor is shown only around the write call.
                        fits.WriteMemory2BeSS(profil_courant, path, save_nom_courant, header_courant);
                        this.Cursor = Cursors.Default;
                    }
                    else
                    {
                        string nom_complet2;
                        FileIO fichier = new FileIO();
                        // The .dat path copies both profile columns into a fresh ncol×2 array
                        // owned by the FileIO object, and that copy is what gets written.
                        int ncol = profil_courant.GetLength(0);
                        fichier.spectre = new double[ncol, 2];
                        for (int j = 0; j < ncol; j++)
                        {
                            fichier.spectre[j,0] = profil_courant[j,0];
                            fichier.spectre[j,1] = profil_courant[j,1];
                        }

                        // Vérification d'existence du fichier
                        if (m_check_file_exist == true)
                        {
                            nom_complet2 = path + save_nom_courant + ".dat";
                            if (System.IO.File.Exists(nom_complet2) == true)
                            {
                                DialogResult decision;
                                if (Global.LANGUE == "FR")
                                    decision = MessageBox.Show("Le fichier " + nom_complet2 + " existe déjà, voulez vous le remplacer.", Global.APPLICATION,
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                else
                                    decision = MessageBox.Show("File " + nom_complet2 + " already exist, you confirm the replacement.", Global.APPLICATION,
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                if (decision == DialogResult.No)
                                    return;
                            }
                        }

                        // Sauvegarde
                        nom_complet2 = path + save_nom_courant + ".dat";
                        this.Cursor = Cursors.WaitCursor;
                        fichier.SauveSpectre(nom_complet2, ncol);
                        this.Cursor = Cursors.Default;
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
            }
        }
        /**
         * Chercher le spectre d'étalonnage
         */
        private void btnLoadNorm2_Click(object sender, System.EventArgs e)
        {
            // Lets the user pick a spectrum file, loads and displays it, and updates the name box
            // and the format radio buttons. The type of the last file loaded decides which filter
            // comes first the next time.
            string name;
            double expo;
            string itime;
            string etime;
            OpenFileDialog dialog = new OpenFileDialog();

            // Filtre
            if (Global.LANGUE == "FR")
            {
                // m_file_priority 1 lists FITS first; any other value lists DAT first. The FITS
                // filter uses Global.FITS to choose between .fit and .fits.
                if (m_file_priority == 1)
                {
                    if (Global.FITS == ".fit")
                        dialog.Filter = "Fichier FITS (*.fit)|*.fit|Fichier DAT (*.dat)|*.dat";
                    else
                        dialog.Filter = "Fichier FITS (*.fits)|*.fits|Fichier DAT (*.dat)|*.dat";
                }
                else
                {
                    if (Global.FITS == ".fit")
                        dialog.Filter = "Fichier DAT (*.dat)|*.dat|Fichier FITS (*.fit)|*.fit";
                    else
                        dialog.Filter = "Fichier DAT (*.dat)|*.dat|Fichier FITS (*.fits)|*.fits";
                }
            }
            else
            {
                if (m_file_priority == 1)
                {
                    if (Global.FITS == ".fit")
                        dialog.Filter = "FITS file (*.fit)|*.fit|DAT file (*.dat)|*.dat";
                    else
                        dialog.Filter = "FITS file (*.fits)|*.fits|DAT file (*.dat)|*.dat";
                }
                else
                {
                    if (Global.FITS == ".fit")
                        dialog.Filter = "DAT file (*.dat)|*.dat|FITS file (*.fit)|*.fit";
                    else
                        dialog.Filter = "DAT file (*.dat)|*.dat|FITS file (*.fits)|*.fits";
                }
            }

            // Préchargement du répertoire de travail
            if (m_work_directory == true)
            {
                dialog.InitialDirectory = txtPath.Text.Trim();
                m_work_directory = false;
            }

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                if (dialog.FileName.Length > 0)
                {
                    // Only the last three characters of the name, lower-cased, decide the type.
                    // Any name that does not end in "dat" goes down the FITS branch.
                    if (dialog.FileName.Substring(dialog.FileName.Length - 3, 3).ToLower() == "dat")
                    {
                        // The DAT type becomes the priority, so the next dialog lists DAT first.
                        // The full path appears lower-cased in lblPlot11, and the three detail
                        // labels are cleared.
                        m_file_priority = 2;
                        lblPlot11.Text = dialog.FileName.ToLower();

                        lblPlot12.Text = "";
                        lblPlot13.Text = "";
                        lblPlot14.Text = "";

                        // Charge le fichier
                        ChargeAfficheSpectre(2, dialog.FileName);

                        // Mise à jour du Combo
                        name = dialog.SafeFileName;
                        // SafeFileName has no directory, so removing the last four characters
                        // turns "spec.dat" into "spec" for the name box.
                        name = name.Remove(name.Length - 4);
                        txtLoadNameNorm.Text = name;
                        radio_DAT.Checked = true;
                    }
                    else // Le spectre d'entrée est de type FITS
                    {
                        // itime and etime are null and expo is 0, so lblPlot12 and lblPlot13 end
                        // up blank and lblPlot14 reads "0 s".
                        itime = null;
                        etime = null;
                        expo = 0;
                        m_file_priority = 1;

                        name = dialog.FileName.ToLower();
                        lblPlot11.Text = name;
                        lblPlot12.Text = itime;
                        lblPlot13.Text = etime;
                        lblPlot14.Text = expo.ToString() + " s";

                        // Charge le fichier
                        ChargeAfficheSpectre(1, dialog.FileName);

                        // Mise à jour du Combo
                        name = dialog.SafeFileName;
                        // The number of characters removed comes from Global.FITS, not from the
                        // selected file: four for ".fit" and five otherwise. For example,
                        // "spec.fits" becomes "spec".
                        if (Global.FITS == ".fit")
                            name = name.Remove(name.Length - 4);
                        else
                            name = name.Remove(name.Length - 5);
                        txtLoadNameNorm.Text = name;
                        radio_FITS.Checked = true;
                    }
                    
                }
            }
            // The dialog is disposed once the selection has been handled, whether or not a file
            // was chosen.
            dialog.Dispose();
        }
        /// <summary>
        /// Opens or closes the 2D header window and moves focus to picDisplay rather than to the
        /// profile plot. On close, Get_Header_2D_Dialog runs after the window is hidden, so it sees
        /// the window's final state. No other button is enabled or disabled.
        /// </summary>
        private void btn_header_2D_Click(object sender, System.EventArgs e)
        {
            if (showStateHeader2D == false)
            {
                if (Global.LANGUE == "FR")
                    this.btn_header_2D.Text = "Fermer";
                else
                    this.btn_header_2D.Text = "Close";
                this.btn_header_2D.ForeColor = System.Drawing.Color.Red;
                frm_header_2D.Show();
                this.picDisplay.Focus();
            }
            else
            {
                if (Global.LANGUE == "FR")
                    this.btn_header_2D.Text = "Entête";
                else
                    this.btn_header_2D.Text = "Header";
                this.btn_header_2D.ForeColor = System.Drawing.Color.Black;
                frm_header_2D.Hide();

                Get_Header_2D_Dialog();
            }
            showStateHeader2D = !showStateHeader2D;
        }
        /// <summary>
        /// Performs the close branch of btn_header_2D_Click for callers outside this file,
        /// including the Get_Header_2D_Dialog call. showStateHeader2D is inverted, so this must
        /// only run while the window is open.
        /// </summary>
        public void Fermer_Header2D()
        {
            if (Global.LANGUE == "FR")
                this.btn_header_2D.Text = "Entête";
            else
                this.btn_header_2D.Text = "Header";
            this.btn_header_2D.ForeColor = System.Drawing.Color.Black;
            frm_header_2D.Hide();

            Get_Header_2D_Dialog();
            showStateHeader2D = !showStateHeader2D;
        }
        /// <summary>
        /// Opens or closes the arithmetic window with the usual enable and disable pattern. Closing
        /// does not copy profil_courant into its working copies.
        /// </summary>
        private void btn_Math_Click(object sender, System.EventArgs e)
        {
            if (showStateMath == false)
            {
                if (Global.LANGUE == "FR")
                    this.btn_Math.Text = "Fermer";
                else
                    this.btn_Math.Text = "Close";
                this.btn_Math.ForeColor = System.Drawing.Color.Red;
                frm_math.Show();
                this.picPlot3.Focus();

                btnSaveProfil.Enabled = false;
                btn_H2O.Enabled = false;
                btn_Dispersion.Enabled = false;
                btn_Reponse.Enabled = false;
                btn_Normalisation.Enabled = false;
                btn_Normalisation2.Enabled = false;
                btn_Filtrage.Enabled = false;
                btn_Shift.Enabled = false;
                btn_Decouper.Enabled = false;
                btn_FWHM.Enabled = false;
                btn_Ratio.Enabled = false;
                BtnCopier.Enabled = false;
                btn_DisplayDataBase.Enabled = false;
                btn_Editer.Enabled = false;
            }
            else
            {
                if (Global.LANGUE == "FR")
                    this.btn_Math.Text = "Arithmétique";
                else
                    this.btn_Math.Text = "Arithmetic";
                this.btn_Math.ForeColor = System.Drawing.Color.Black;
                frm_math.Hide();

                btnSaveProfil.Enabled = true;
                btn_H2O.Enabled = true;
                btn_Dispersion.Enabled = true;
                btn_Reponse.Enabled = true;
                btn_Normalisation.Enabled = true;
                btn_Normalisation2.Enabled = true;
                btn_Filtrage.Enabled = true;
                btn_Shift.Enabled = true;
                btn_Decouper.Enabled = true;
                btn_FWHM.Enabled = true;
                btn_Ratio.Enabled = true;
                BtnCopier.Enabled = true;
                btn_DisplayDataBase.Enabled = true;
                btn_Editer.Enabled = true;
            }
            showStateMath = !showStateMath;
        }
        /// <summary>
        /// Performs the close branch of btn_Math_Click for callers outside this file. It inverts
        /// showStateMath, so it must only be called while the arithmetic window is open, or the
        /// next click would take the close branch again.
        /// </summary>
        public void Fermer_Math()
        {
            if (Global.LANGUE == "FR")
                this.btn_Math.Text = "Arithmétique";
            else
                this.btn_Math.Text = "Arithmetic";
            this.btn_Math.ForeColor = System.Drawing.Color.Black;
            frm_math.Hide();

            btnSaveProfil.Enabled = true;
            btn_H2O.Enabled = true;
            btn_Dispersion.Enabled = true;
            btn_Reponse.Enabled = true;
            btn_Normalisation.Enabled = true;
            btn_Normalisation2.Enabled = true;
            btn_Filtrage.Enabled = true;
            btn_Shift.Enabled = true;
            btn_Decouper.Enabled = true;
            btn_FWHM.Enabled = true;
            btn_Ratio.Enabled = true;
            BtnCopier.Enabled = true;
            btn_DisplayDataBase.Enabled = true;
            btn_Editer.Enabled = true;
            showStateMath = !showStateMath;
        }
    }
}
