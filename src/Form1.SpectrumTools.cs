/*
 * Handles the spectrum tools of the main form. It divides the current profile by a reference
 * spectrum read from a FITS or .dat file, and can shift that reference and write it back. It also
 * sums or subtracts numbered series of spectra, measures FWHM in a selected image rectangle, runs
 * radial-velocity conversion and polynomial comparison, and counts numbered calibration frames.
 * Most handlers build the working directory from txtPath with a trailing backslash, check the text
 * inputs, then hand the work to Processing, Spectro, FitsUtil or FileIO. The ratio, editor and
 * database code share form fields: profil_courant and its copies, this.profil_H2O, profil_ratio,
 * m_nb_graph_to_plot and the show-state flags. The editor and database toggles disable a common
 * set of profile buttons while their window is open and re-enable them when it closes.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Security.Permissions;
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;

namespace dalsavan {
    public partial class Form1 : Form
    {
        /// <summary>
        /// Does nothing unless m_profil_valide is set. It reads the reference named by NomRatio, as
        /// FITS when format is true and as .dat otherwise. It then resets profil_courant's
        /// intensities from profil_courant_copie and lets SameBase fill the field this.profil_H2O
        /// from the profile and the raw reference. Next it may shift the profile by ShiftRatio,
        /// with mode choosing TranslateSpectre2 over TranslateSpectre. When flagRatio is set it
        /// fills profil_ratio with profile divided by reference. Any read failure returns before
        /// profil_ratio or the plot are touched.
        /// </summary>
        public void ComputeRatio(bool mode, bool format)
        {
            if (m_profil_valide)
            {
                string path = (string)txtPath.Text.Trim();
                if (path == "")
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }
                // A trailing backslash lets file names be appended directly, e.g. "C:\data"
                // becomes "C:\data\" and then "C:\data\ref.dat".
                if (path.Substring(path.Length - 1, 1) != @"\") path += @"\";

                int Nombre_spectre = 0;
                FitsUtil spec_lecture = new FitsUtil();
                FileIO spec_lecture2 = new FileIO();
                if (format)
                {
                    string FileName;
                    // A name whose second character is ':' counts as a drive-qualified path (e.g.
                    // "D:\spectra\ref") and is used as is. Any other name is placed under the
                    // working directory. Global.FITS supplies ".fit" or ".fits".
                    if (NomRatio.Length > 1)
                    {
                        if (NomRatio.Substring(1, 1) == ":")
                            FileName = NomRatio + Global.FITS;
                        else FileName = path + NomRatio + Global.FITS;
                    }
                    else FileName = path + NomRatio + Global.FITS;
                    this.Cursor = Cursors.WaitCursor;
                    // readFits_Bess reports the point count through Nombre_spectre and fills
                    // header_courant. On failure the wait cursor is cleared and the method stops.
                    if (!spec_lecture.readFits_Bess(FileName, ref Nombre_spectre, ref header_courant))
                    {
                        this.Cursor = Cursors.Default;
                        return;
                    }
                }
                else
                {
                    string FileName;
                    // Same drive-letter test as the FITS branch, but only names longer than two
                    // characters are tested. Shorter ones are always joined to the working
                    // directory.
                    if (NomRatio.Length > 2)
                    {
                        if (NomRatio.Substring(1, 1) == ":")
                            FileName = NomRatio + ".dat";
                        else FileName = path + NomRatio + ".dat";
                    }
                    else FileName = path + NomRatio + ".dat";
                    this.Cursor = Cursors.WaitCursor;
                    // Any non-zero return from ChargeSpectre is treated as a failed load, and the
                    // method stops with the cursor restored.
                    if (spec_lecture2.ChargeSpectre(FileName, 2, ref Nombre_spectre) != 0)
                    {
                        this.Cursor = Cursors.Default;
                        return;
                    }
                }
                // This local array shadows the field this.profil_H2O. The local holds the
                // reference as read, while the field receives SameBase's output on the profile's
                // pixel count.
                double[,] profil_H2O = new double[Nombre_spectre, 2];
                if (format)
                {
                    for (int i = 0; i < Nombre_spectre; i++)
                    { profil_H2O[i, 0] = spec_lecture.spectre[i, 0]; profil_H2O[i, 1] = spec_lecture.spectre[i, 1]; }
                }
                else
                {
                    for (int i = 0; i < Nombre_spectre; i++)
                    { profil_H2O[i, 0] = spec_lecture2.spectre[i, 0]; profil_H2O[i, 1] = spec_lecture2.spectre[i, 1]; }
                }
                this.Cursor = Cursors.Default;
                // The profile's length, not the reference's, sets the size of profil_ratio and of
                // every loop below.
                int Nombre_pixels = profil_courant.GetLength(0);

                // Each ratio pixel starts at 1.0 with its wavelength from profil_courant_copie.
                // Pixels skipped by the guard below, or every pixel when flagRatio is false,
                // therefore stay at a flat 1.0.
                profil_ratio = new double[Nombre_pixels, 2];
                for (int i = 0; i < Nombre_pixels; i++)
                {
                    profil_ratio[i, 0] = profil_courant_copie[i, 0];
                    profil_ratio[i, 1] = 1.0;
                }

                Processing traiteSpectre = new Processing();
                // Intensities are restored from profil_courant_copie before any shift. Repeated
                // calls with, say, ShiftRatio 2 and then 3 therefore give shifts of 2 and 3, not
                // 5. Only column 1 is restored.
                for (int i = 0; i < Nombre_pixels; i++)
                {
                    profil_courant[i, 1] = profil_courant_copie[i, 1];
                }
                // SameBase writes into the field this.profil_H2O, and radioInterpolSpline.Checked
                // passes the interpolation choice set in the form.
                traiteSpectre.SameBase(profil_courant, profil_H2O, ref this.profil_H2O, radioInterpolSpline.Checked);

                // A ShiftRatio of 0 skips translation. pixel_x is a scratch array sized to the
                // profile and passed to the translate call.
                if (ShiftRatio != 0)
                {
                    int[] pixel_x = new int[Nombre_pixels];
                    if (!mode) traiteSpectre.TranslateSpectre(profil_courant, pixel_x, ShiftRatio);
                    else traiteSpectre.TranslateSpectre2(profil_courant, pixel_x, ShiftRatio);
                }

                if (flagRatio)
                {
                    for (int k = 0; k < Nombre_pixels; k++)
                    {
                        // Reference values equal to -32000.0 or with magnitude at or below 1e-19
                        // give a ratio of 1.0 instead of a division. For example, 0.8 over 0.5
                        // gives 1.6, while 0.8 over -32000.0 gives 1.0.
                        if (this.profil_H2O[k, 1] != -32000.0 && this.profil_H2O[k, 1] != 0.0 && Math.Abs(this.profil_H2O[k, 1]) > 1.0e-19)
                        {
                            profil_ratio[k, 1] = profil_courant[k, 1] / this.profil_H2O[k, 1];
                        }
                        else profil_ratio[k, 1] = 1.0;
                    }
                }
                // Sets how many curves picPlot3 draws: 5 when a ratio was computed, 4 otherwise.
                // Invalidate then asks picPlot3 to repaint.
                if (!flagRatio) m_nb_graph_to_plot = 4;
                else m_nb_graph_to_plot = 5;
                this.picPlot3.Invalidate();
            }
        }

        /// <summary>
        /// Reads the same reference file as ComputeRatio and shifts it by -ShiftRatio. It then
        /// overwrites that file under the same name and format, so the reference moves the opposite
        /// way from how ComputeRatio shifts the profile. The profile, profil_ratio and the plot are
        /// left unchanged. Every read or write failure returns with the default cursor.
        /// </summary>
        public void ComputeRatioSave(bool mode, bool format)
        {
            if (m_profil_valide)
            {
                string path = (string)txtPath.Text.Trim();
                if (path == "")
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }
                if (path.Substring(path.Length - 1, 1) != @"\") path += @"\";

                int Nombre_spectre = 0;
                FitsUtil spec_lecture = new FitsUtil();
                FileIO spec_lecture2 = new FileIO();
                if (format)
                {
                    string FileName;
                    if (NomRatio.Length > 1)
                    {
                        if (NomRatio.Substring(1, 1) == ":")
                            FileName = NomRatio + Global.FITS;
                        else FileName = path + NomRatio + Global.FITS;
                    }
                    else FileName = path + NomRatio + Global.FITS;
                    this.Cursor = Cursors.WaitCursor;
                    if (!spec_lecture.readFits_Bess(FileName, ref Nombre_spectre, ref header_courant))
                    {
                        this.Cursor = Cursors.Default;
                        return;
                    }
                }
                else
                {
                    string FileName;
                    if (NomRatio.Length > 2)
                    {
                        if (NomRatio.Substring(1, 1) == ":")
                            FileName = NomRatio + ".dat";
                        else FileName = path + NomRatio + ".dat";
                    }
                    else FileName = path + NomRatio + ".dat";
                    this.Cursor = Cursors.WaitCursor;
                    if (spec_lecture2.ChargeSpectre(FileName, 2, ref Nombre_spectre) != 0)
                    {
                        this.Cursor = Cursors.Default;
                        return;
                    }
                }
                // A working copy of the reference. The shift is applied to this copy and then
                // copied back into the reader object before writing.
                double[,] profil_H2O = new double[Nombre_spectre, 2];

                if (format)
                {
                    for (int i = 0; i < Nombre_spectre; i++)
                    { profil_H2O[i, 0] = spec_lecture.spectre[i, 0]; profil_H2O[i, 1] = spec_lecture.spectre[i, 1]; }
                }
                else
                {
                    for (int i = 0; i < Nombre_spectre; i++)
                    { profil_H2O[i, 0] = spec_lecture2.spectre[i, 0]; profil_H2O[i, 1] = spec_lecture2.spectre[i, 1]; }
                }
                this.Cursor = Cursors.Default;

                Processing traiteSpectre = new Processing();

                if (ShiftRatio != 0)
                {
                    // Here pixel_x is sized to the reference's point count, because the reference
                    // array is the one translated.
                    int[] pixel_x = new int[Nombre_spectre];
                    if (!mode) traiteSpectre.TranslateSpectre(profil_H2O, pixel_x, -ShiftRatio);
                    else traiteSpectre.TranslateSpectre2(profil_H2O, pixel_x, -ShiftRatio);
                }
                // writeFits_Bess and SauveSpectre receive no data array, only a file name and a
                // header or count. The shifted values are therefore put back into the spectre
                // buffer of the object that read the file.
                if (format)
                {
                    for (int i = 0; i < Nombre_spectre; i++)
                    {
                        spec_lecture.spectre[i, 0] = profil_H2O[i, 0]; spec_lecture.spectre[i, 1] = profil_H2O[i, 1];
                    }
                }
                else
                {
                    for (int i = 0; i < Nombre_spectre; i++)
                    {
                        spec_lecture2.spectre[i, 0] = profil_H2O[i, 0]; spec_lecture2.spectre[i, 1] = profil_H2O[i, 1];
                    }
                }
                // The file name is rebuilt by the same rules as the read, so the output replaces
                // the file that was loaded.
                if (format)
                {
                    string FileName;
                    if (NomRatio.Length > 1)
                    {
                        if (NomRatio.Substring(1, 1) == ":")
                            FileName = NomRatio + Global.FITS;
                        else FileName = path + NomRatio + Global.FITS;
                    }
                    else FileName = path + NomRatio + Global.FITS;
                    this.Cursor = Cursors.WaitCursor;
                    // header_courant was filled by readFits_Bess above, so the FITS file keeps the
                    // header it was read with. A non-zero result stops the method.
                    if (spec_lecture.writeFits_Bess(FileName, header_courant) != 0)
                    {
                        this.Cursor = Cursors.Default;
                        return;
                    }
                }
                else
                {
                    string FileName;
                    if (NomRatio.Length > 2)
                    {
                        if (NomRatio.Substring(1, 1) == ":")
                            FileName = NomRatio + ".dat";
                        else FileName = path + NomRatio + ".dat";
                    }
                    else FileName = path + NomRatio + ".dat";
                    this.Cursor = Cursors.WaitCursor;
                    // Writes Nombre_spectre points, the count reported when the file was loaded.
                    if (spec_lecture2.SauveSpectre(FileName, Nombre_spectre) != 0)
                    {
                        this.Cursor = Cursors.Default;
                        return;
                    }
                }
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Sets both radio buttons explicitly so that only one is checked: FITS when mode is true,
        /// DAT otherwise.
        /// </summary>
        public void ComputeRatioChangeFileType( bool mode)
        {
            if (mode)
            {
                radio_FITS.Checked = true;
                radio_DAT.Checked = false;
            }
            else
            {
                radio_FITS.Checked = false;
                radio_DAT.Checked = true;
            }
        }

        /// <summary>
        /// Other handlers test Global.LANGUE against "FR" to choose French text, and any other
        /// value gets English.
        /// </summary>
        private void radioFrancais_CheckedChanged(object sender, EventArgs e)
        {
            Global.LANGUE = "FR";
        }

        /// <summary>
        /// "US" is a non-"FR" value, so messages chosen by a test against "FR" fall to their
        /// English text.
        /// </summary>
        private void radioAnglais_CheckedChanged(object sender, EventArgs e)
        {
            Global.LANGUE = "US";
        }

        /// <summary>
        /// Acts only when an image is shown in buffer_display. It puts the selection corners in
        /// order, rejects an empty selection, and passes the rectangle to l_fwhm. It then shows the
        /// widths, position and intensity that l_fwhm returns through its ref parameters.
        /// </summary>
        private void btnComputeFWHM_Click(object sender, EventArgs e)
        {
            if (buffer_display.pic != null)
            {
                // corrige les valeurs de m_rec_x* et m_rec_y* si nécessaire
                int value;
                // Swapping makes x1 ≤ x2 whatever the drag direction. A drag from x=120 to x=80
                // gives x1=80 and x2=120. The y pair below is handled the same way.
                if (m_rec_x2 < m_rec_x1)
                {
                    value = m_rec_x1;
                    m_rec_x1 = m_rec_x2;
                    m_rec_x2 = value;
                }

                if (m_rec_y2 < m_rec_y1)
                {
                    value = m_rec_y1;
                    m_rec_y1 = m_rec_y2;
                    m_rec_y2 = value;
                }

                // refuse le calcul si la selection de l'utilisateur est invalide
                if (m_rec_x1 == m_rec_x2 || m_rec_y1 == m_rec_y2 || m_rec_x1 == 0)
                {
                    System.Windows.Forms.MessageBox.Show("Vous devez sélectionner une zone dans l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return;
                }
                else
                {
                    Processing traiteSpectre = new Processing();

                    double fwhm_x = 0.0;
                    double fwhm_y = 0.0;
                    double x0 = 0.0;
                    double y0 = 0.0;
                    double intensity = 0.0;
                    // The button is disabled only for the length of the l_fwhm call.
                    btnComputeFWHM.Enabled = false;
                    traiteSpectre.l_fwhm(this.buffer_display, m_rec_x1, m_rec_y1, m_rec_x2, m_rec_y2, ref fwhm_x, ref fwhm_y, ref x0, ref y0, ref intensity);
                    btnComputeFWHM.Enabled = true;
                    // Widths and positions use two decimals, and intensity uses scientific
                    // notation, so 12345.678 shows as "1.2346E4".
                    System.Windows.Forms.MessageBox.Show("FWHM X = " + fwhm_x.ToString("0.00") + "    FWHM Y = " + fwhm_y.ToString("0.00") + "\r\n" + "Pos X = " + x0.ToString("0.00") + "     Pos Y = " + y0.ToString("0.00") + "\r\n" + " I = " + intensity.ToString("0.0000E0"));
                }
            }
        }

        /// <summary>
        /// Sums a numbered series of spectra by calling AddSpectre2 with the working directory, the
        /// base name, the output name, the count and the interpolation choice. Progress text goes
        /// to txtOutInfo9.
        /// </summary>
        private void btnSommeSpectreGo_Click(object sender, EventArgs e)
        {
            try
            {
                string path = (string)txtPath.Text.Trim();
                if (path == "")
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }
                if (path.Substring(path.Length - 1, 1) != @"\") path += @"\";

                string nom = (string)txtSommeSpectreNom.Text;
                string sortie = (string)txtSommeSpectreSortie.Text;
                int nombre;
                // Text that is not an integer and counts below 1 are both rejected with the same
                // message, in French or English according to Global.LANGUE.
                if (!int.TryParse(txtSommeSpectreNombre.Text, out nombre))
                {
                    if (Global.LANGUE == "FR")
                    {
                        System.Windows.Forms.MessageBox.Show("Le nombre de spectres est invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Invalid number of spectra.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return;
                }
                if (nombre < 1)
                {
                    if (Global.LANGUE == "FR")
                    {
                        System.Windows.Forms.MessageBox.Show("Le nombre de spectres est invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Invalid number of spectra.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return;
                }
                Spectro spec_Add = new Spectro();
                // The sum, subtract and extract buttons are disabled together while the work runs.
                // They are re-enabled after a normal return and also in the catch block.
                this.btnSommeSpectreGo.Enabled = false;
                this.btnSoustraireSpectreGo.Enabled = false;
                this.btnExtractProfil.Enabled = false;
                spec_Add.AddSpectre2(path, nom, sortie, nombre, radioInterpolSpline.Checked, this.txtOutInfo9);
                this.btnSommeSpectreGo.Enabled = true;
                this.btnSoustraireSpectreGo.Enabled = true;
                this.btnExtractProfil.Enabled = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex);
                this.btnSommeSpectreGo.Enabled = true;
                this.btnSoustraireSpectreGo.Enabled = true;
                this.btnExtractProfil.Enabled = true;
            }
        }

        /// <summary>
        /// Works like the sum handler but takes two base names. It calls SoustSpectre2 with the
        /// same count, interpolation and output box.
        /// </summary>
        private void btnSoustraireSpectreGo_Click(object sender, EventArgs e)
        {
            try
            {
                string path = (string)txtPath.Text.Trim();
                if (path == "")
                {
                    System.Windows.Forms.MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }
                if (path.Substring(path.Length - 1, 1) != @"\") path += @"\";

                string nom1 = (string)txtSoustraireSpectreNom1.Text;
                string nom2 = (string)txtSoustraireSpectreNom2.Text;
                string sortie = (string)txtSoustraireSpectreSortie.Text;
                int nombre;
                // The count goes through the same integer and ≥1 checks as in the sum handler.
                if (!int.TryParse(txtSoustraireSpectreNombre.Text, out nombre))
                {
                    if (Global.LANGUE == "FR")
                    {
                        System.Windows.Forms.MessageBox.Show("Le nombre de spectres est invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Invalid number of spectra.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return;
                }
                if (nombre < 1)
                {
                    if (Global.LANGUE == "FR")
                    {
                        System.Windows.Forms.MessageBox.Show("Le nombre de spectres est invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Invalid number of spectra.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return;
                }
                Spectro spec_Add = new Spectro();
                this.btnSommeSpectreGo.Enabled = false;
                this.btnSoustraireSpectreGo.Enabled = false;
                this.btnExtractProfil.Enabled = false;
                // The three buttons stay disabled until SoustSpectre2 returns or throws. The catch
                // below re-enables them.
                spec_Add.SoustSpectre2(path, nom1, nom2, sortie, nombre, radioInterpolSpline.Checked, this.txtOutInfo9);
                this.btnSommeSpectreGo.Enabled = true;
                this.btnSoustraireSpectreGo.Enabled = true;
                this.btnExtractProfil.Enabled = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Erreur : " + ex);
                this.btnSommeSpectreGo.Enabled = true;
                this.btnSoustraireSpectreGo.Enabled = true;
                this.btnExtractProfil.Enabled = true;
            }
        }

        /// <summary>
        /// Toggles the profile editor. Opening copies profil_courant into TableEdit and shows a new
        /// Editer owned by this form. Closing copies TableEdit back into profil_courant and both of
        /// its copies, so changes made to TableEdit while the editor is open take effect on close.
        /// showStateEditer, flipped at the end, decides which branch runs.
        /// </summary>
        private void btn_Editer_Click(object sender, EventArgs e)
        {
            if (!showStateEditer)
            {
                if (Global.LANGUE == "FR") this.btn_Editer.Text = "Fermer";
                else this.btn_Editer.Text = "Close";
                this.btn_Editer.ForeColor = Color.Red;
                // A new Editer is made on each opening. Setting Owner keeps it above the main form
                // and closes or minimizes it with that form.
                frm_editer = new Editer();
                frm_editer.Owner = this;

                int pixel; ;
                pixel = profil_courant.GetLength(0);
                // TableEdit is a fresh copy with the same point count as profil_courant, e.g. 1000
                // rows by 2 columns for a 1000-point profile.
                TableEdit = new double[pixel, 2];
                for (int i = 0; i < pixel; i++)
                { TableEdit[i, 0] = profil_courant[i, 0]; TableEdit[i, 1] = profil_courant[i, 1]; }
                this.Cursor = Cursors.WaitCursor;
                frm_editer.Show();
                picPlot3.Focus();
                // Every tool that could change or save the profile is disabled while editing,
                // including the database button, so the editor and the database window are not
                // open together.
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
                btn_H2O.Enabled = false;
                btn_Ratio.Enabled = false;
                BtnCopier.Enabled = false;
                btn_DisplayDataBase.Enabled = false;
            }
            else
            {
                if (Global.LANGUE == "FR") this.btn_Editer.Text = "Editer";
                else this.btn_Editer.Text = "Edit";
                this.btn_Editer.ForeColor = Color.Black;
                // Close disposes the form, which is why the opening branch always creates a new
                // Editer.
                frm_editer.Close();
                int pixel;
                pixel = profil_courant.GetLength(0);

                if (profil_courant != null)
                {
                    // Writing the edits into profil_courant_copie and profil_courant_copie2 as
                    // well matters for ComputeRatio. It restores intensities from
                    // profil_courant_copie, so without this step it would bring back the values
                    // from before editing.
                    for (int i = 0; i < pixel; i++)
                    {
                        this.profil_courant[i, 0] = TableEdit[i, 0];
                        this.profil_courant[i, 1] = TableEdit[i, 1];

                        this.profil_courant_copie[i, 0] = this.profil_courant[i, 0];
                        this.profil_courant_copie[i, 1] = this.profil_courant[i, 1];
                        this.profil_courant_copie2[i] = this.profil_courant[i, 1];
                    }
                    // A value of 1 draws the single profile curve again, dropping any ratio curves
                    // from earlier.
                    m_nb_graph_to_plot = 1;
                    this.picPlot3.Invalidate();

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
                    btn_H2O.Enabled = true;
                    btn_Ratio.Enabled = true;
                    BtnCopier.Enabled = true;
                    btn_DisplayDataBase.Enabled = true;
                    btn_Editer.Enabled = true;
                }
            }
            // Flipped after either branch, so the next click runs the other branch.
            this.showStateEditer = !this.showStateEditer;
        }

        /// <summary>
        /// Closes the editor by hiding it, not closing it. It does not copy TableEdit back, so
        /// profil_courant keeps its values from before editing. It restores the same buttons as the
        /// close branch and sets showStateEditer to false directly, so the next btn_Editer click
        /// opens a new editor.
        /// </summary>
        public void CancelEditer()
        {
            if (Global.LANGUE == "FR") this.btn_Editer.Text = "Editer";
            else this.btn_Editer.Text = "Edit";
            this.btn_Editer.ForeColor = Color.Black;
            frm_editer.Hide();

            m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();

            btnSaveProfil.Enabled = true;
            btn_Decouper.Enabled = true;
            btn_Normalisation.Enabled = true;
            btn_Normalisation2.Enabled = true;
            btn_Filtrage.Enabled = true;
            btn_Shift.Enabled = true;
            btn_H2O.Enabled = true;
            btn_Dispersion.Enabled = true;
            btn_Reponse.Enabled = true;
            btn_FWHM.Enabled = true;
            btn_Math.Enabled = true;
            btn_Ratio.Enabled = true;
            BtnCopier.Enabled = true;
            btn_DisplayDataBase.Enabled = true;
            btn_Editer.Enabled = true;
            this.showStateEditer = false;
        }


            /// <summary>
            /// Gets the directory from Get_Current_Working_Path and returns quietly when it is
            /// empty. It then parses the wavelength and step and calls ConvertRV with the input and
            /// output names and the inversion checkbox. Messages are appended to txtOut101.
            /// </summary>
            private void btnRVGo_Click(object sender, EventArgs e)
        {
            string path = Get_Current_Working_Path();
            if (path == "")
                return;
            double lambda0, increment;
            // Because || short-circuits, a bad wavelength stops before the step is parsed. Either
            // failure gives the same message.
            if (!double.TryParse(txtRVLambda.Text, out lambda0) || !double.TryParse(txtRVIncrement.Text, out increment))
            {
                if (Global.LANGUE == "FR")
                    txtOut101.Text += "Longueur d'onde ou pas invalide.\r\n";
                else
                    txtOut101.Text += "Invalid wavelength or step.\r\n";
                return;
            }
            Spectro spec_RV = new Spectro();
            // btnRVGo is disabled only while ConvertRV runs. No catch is present, so an exception
            // from ConvertRV leaves it disabled.
            btnRVGo.Enabled = false;
            spec_RV.ConvertRV(path, txtRVIn.Text.Trim(), txtRVOut.Text.Trim(), lambda0, increment, chkRVInversion.Checked, txtOut101);
            btnRVGo.Enabled = true;
        }

        /// <summary>
        /// Global.FITS is added to every FITS name built in this form, including ratio files and
        /// the frame counts below.
        /// </summary>
        private void radioFIT_CheckedChanged(object sender, EventArgs e)
        {
            Global.FITS = ".fit";
        }

        /// <summary>
        /// Choosing this button makes later FITS names end in ".fits", e.g. "offset3.fits".
        /// </summary>
        private void radioFITS_CheckedChanged(object sender, EventArgs e)
        {
            Global.FITS = ".fits";
        }

        /// <summary>
        /// Parses the pixel step and two sets of five polynomial coefficients, A0 to A4 for the
        /// reference and for the comparison. Each failed field shows its own message and stops. The
        /// values are then passed to ComparaisonPoly with output to txtOutInfo9.
        /// </summary>
        private void btnPolyCompaGo_Click(object sender, EventArgs e)
        {
            string path = (string)txtPath.Text.Trim();
            if (path == "")
            {
                System.Windows.Forms.MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                return;
            }
            if (path.Substring(path.Length - 1, 1) != @"\") path += @"\";

            double pas;
            if (!double.TryParse(txtCompaStep.Text, out pas))
            {
                System.Windows.Forms.MessageBox.Show("Pas de calcul en pixels non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            double a0ref;
            if (!double.TryParse(txtA0ref.Text, out a0ref))
            {
                System.Windows.Forms.MessageBox.Show("A0 ref non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            double a1ref;
            if (!double.TryParse(txtA1ref.Text, out a1ref))
            {
                System.Windows.Forms.MessageBox.Show("A1 ref non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            double a2ref;
            if (!double.TryParse(txtA2ref.Text, out a2ref))
            {
                System.Windows.Forms.MessageBox.Show("A2 ref non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            double a3ref;
            if (!double.TryParse(txtA3ref.Text, out a3ref))
            {
                System.Windows.Forms.MessageBox.Show("A3 ref non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            double a4ref;
            if (!double.TryParse(txtA4ref.Text, out a4ref))
            {
                System.Windows.Forms.MessageBox.Show("A4 ref non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            double a0comp;
            if (!double.TryParse(txtA0comp.Text, out a0comp))
            {
                System.Windows.Forms.MessageBox.Show("A0 compa non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            double a1comp;
            if (!double.TryParse(txtA1comp.Text, out a1comp))
            {
                System.Windows.Forms.MessageBox.Show("A1 compa non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            double a2comp;
            if (!double.TryParse(txtA2comp.Text, out a2comp))
            {
                System.Windows.Forms.MessageBox.Show("A2 compa non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            double a3comp;
            if (!double.TryParse(txtA3comp.Text, out a3comp))
            {
                System.Windows.Forms.MessageBox.Show("A3 compa non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            double a4comp;
            if (!double.TryParse(txtA4comp.Text, out a4comp))
            {
                System.Windows.Forms.MessageBox.Show("A4 compa non valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Spectro spec_RV = new Spectro();
            int x1, x2;
            // The pixel range passed to ComparaisonPoly is fixed at 1 to 1391, whatever image or
            // profile is loaded.
            x1 = 1; x2 = 1391;
            spec_RV.ComparaisonPoly(path, a0ref, a1ref, a2ref, a3ref, a4ref, a0comp, a1comp, a2comp, a3comp, a4comp, x1, x2, pas, txtOutInfo9);
        }

        /// <summary>
        /// The Ymin and Ymax boxes can be edited only while the column-gain option is checked.
        /// </summary>
        private void chkGainColonne_CheckedChanged(object sender, EventArgs e)
        {
            if (chkGainColonne.Checked)
            {
                txtGainColonneYmin.Enabled = true;
                txtGainColonneYmax.Enabled = true;
            }
            else
            {
                txtGainColonneYmin.Enabled = false;
                txtGainColonneYmax.Enabled = false;
            }
        }

        /// <summary>
        /// Counts offset frames named base+1, base+2, and so on in the working directory, and stops
        /// at the first missing number. With offset1, offset2 and offset3 present, the loop ends at
        /// i=4 and reports 3. If offset2 is missing, it reports 1 even when offset3 exists.
        /// </summary>
        private void btbNombreOffset_Click(object sender, EventArgs e)
        {
            string path = (String)txtPath.Text.Trim();
            if (path == "")
            {
                System.Windows.Forms.MessageBox.Show("Le chemin du répertoire de travail n'est pas fourni.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (path.Substring(path.Length - 1, 1) != @"\") path += @"\";
            string fileName;
            int i = 0;
            do
            {
                i++;
                fileName = path + txtGenOffset.Text.Trim() + i.ToString() + Global.FITS;
            } while (System.IO.File.Exists(fileName));
            // The loop always goes one past the last existing file, so one is taken off. When
            // base+1 does not exist, the result is 0.
            i--;
            txtNbOffset.Text = i.ToString();
        }

        /// <summary>
        /// Same counting as for offsets, using the dark base name. With dark1 to dark5 present it
        /// reports 5.
        /// </summary>
        private void btnNombreDark_Click(object sender, EventArgs e)
        {
            string path = (String)txtPath.Text.Trim();
            if (path == "")
            {
                System.Windows.Forms.MessageBox.Show("Le chemin du répertoire de travail n'est pas fourni.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (path.Substring(path.Length - 1, 1) != @"\") path += @"\";
            string fileName;
            int i = 0;
            do
            {
                i++;
                fileName = path + txtGenDark.Text.Trim() + i.ToString() + Global.FITS;
            } while (System.IO.File.Exists(fileName));
            i--;
            txtNbDark.Text = i.ToString();
        }

        /// <summary>
        /// Same counting as for offsets, using the flat base name. The result goes to txtNbFlat.
        /// </summary>
        private void btnNombreFlat_Click(object sender, EventArgs e)
        {
            string path = (String)txtPath.Text.Trim();
            if (path == "")
            {
                System.Windows.Forms.MessageBox.Show("Le chemin du répertoire de travail n'est pas fourni.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (path.Substring(path.Length - 1, 1) != @"\") path += @"\";
            string fileName;
            int i = 0;
            do
            {
                i++;
                fileName = path + txtGenFlat.Text.Trim() + i.ToString() + Global.FITS;
            } while (System.IO.File.Exists(fileName));
            i--;
            txtNbFlat.Text = i.ToString();
        }

        /// <summary>
        /// Toggles the database window. Opening stores txtDataBase's directory in Global.DATABASE,
        /// with a trailing backslash unless it is empty. It sets flag_NOA on the reused
        /// frm_display_database according to whether hd74280.dat exists there, then shows the
        /// window and disables the profile tools. Closing hides the window and re-enables the
        /// tools.
        /// </summary>
        private void btn_DisplayDataBase_Click(object sender, EventArgs e)
        {
            if (!showStateDisplayDataBase)
            {
                string path = txtDataBase.Text.Trim();
                if (path.Length != 0)
                {
                    if (path.Substring(path.Length - 1, 1) != @"\") path += @"\";
                }
                Global.DATABASE = path;
                // With an empty path, Global.DATABASE is "" and the test checks hd74280.dat
                // relative to the process's current directory.
                if (File.Exists(Global.DATABASE + "hd74280.dat") ) frm_display_database.flag_NOA = true;
                else frm_display_database.flag_NOA = false;

                if (Global.LANGUE == "FR") this.btn_DisplayDataBase.Text = "Fermer";
                else this.btn_DisplayDataBase.Text = "Close";
                this.btn_DisplayDataBase.ForeColor = Color.Red;

                // frm_display_database is shown and hidden, never recreated here, unlike the
                // editor.
                frm_display_database.Show();
                picPlot3.Focus();
                // btn_Editer is disabled here, and the editor disables this button in turn, so
                // only one of the two windows can be open at a time. btn_DisplayDataBase stays
                // enabled so it can close the window.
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
                btn_FWHM.Enabled = false;
                btn_Editer.Enabled = false;
            }
            else
            {
                // The closed label is "Database" in both languages, unlike the editor's French or
                // English label.
                this.btn_DisplayDataBase.Text = "Database";
                this.btn_DisplayDataBase.ForeColor = Color.Black;
                frm_display_database.Hide();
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
                btn_FWHM.Enabled = true;
                btn_Editer.Enabled = true;
            }
            this.showStateDisplayDataBase = !this.showStateDisplayDataBase;
        }

        /// <summary>
        /// Does the same hide and re-enable as the closing branch of btn_DisplayDataBase_Click. It
        /// toggles showStateDisplayDataBase instead of setting it, so the flag ends up false only
        /// when this is called while it is true, that is, while the window is open.
        /// </summary>
        public void Fermer_DataBase()
        {
            this.btn_DisplayDataBase.Text = "Database";
            this.btn_DisplayDataBase.ForeColor = Color.Black;
            frm_display_database.Hide();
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
            btn_FWHM.Enabled = true;
            btn_Editer.Enabled = true;
            this.showStateDisplayDataBase = !this.showStateDisplayDataBase;

        }
    }
}
