using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace dalsavan
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// Changes the current profile by the constant value, with type choosing the operation: 0
        /// adds, 1 multiplies, 2 clips, 3 divides, 4 raises to a power and 5 divides by the largest
        /// sample. Each step reads profil_courant_copie and writes back into it, so repeated calls
        /// build on each other: multiplying by 2 twice gives four times the starting values. A type
        /// outside 0 to 5 changes no sample but still triggers the redraw.
        /// </summary>
        public void MakeMath(int type, double value)
        {

            // Any exception is shown in a message box, and btnSommeSpectreGo is enabled again
            // before the method ends.
            try
            {

                // When no valid profile is loaded, the method does nothing, not even the redraw.
                if (m_profil_valide == true)
                {

                    // The row count comes from profil_courant, and the same index is used on
                    // profil_courant_copie and profil_courant_copie2, so both must have at least n
                    // rows.
                    int n = profil_courant.GetLength(0);

                    if (type == 0)
                    {
                        // Add
                        for (int i = 0; i < n; i++)
                        {
                            // For example, with value 0.5 a sample of 1.2 becomes 1.7. The working
                            // copy is updated first, and the two display arrays are then set from
                            // it.
                            profil_courant_copie[i, 1] = profil_courant_copie[i, 1] + value;
                            profil_courant[i, 1] = profil_courant_copie[i, 1];
                            profil_courant_copie2[i] = profil_courant[i, 1];
                        }
                    }
                    else if (type == 1)
                    {
                        // Mult
                        for (int i = 0; i < n; i++)
                        {
                            // The product is kept in the working copy, so a later call multiplies
                            // the already scaled values again.
                            profil_courant_copie[i, 1] = profil_courant_copie[i, 1] * value;
                            profil_courant[i, 1] = profil_courant_copie[i, 1];
                            profil_courant_copie2[i] = profil_courant[i, 1];
                        }
                    }
                    else if (type == 2)
                    {
                        // Clipping      
                        for (int i = 0; i < n; i++)
                        {
                            // Only samples above value are lowered. With value 1.0, a sample of
                            // 1.3 becomes 1.0 and a sample of 0.7 stays as it is.
                            if (profil_courant_copie[i, 1] > value)
                                profil_courant_copie[i, 1] = value;
                            profil_courant[i, 1] = profil_courant_copie[i, 1];
                            profil_courant_copie2[i] = profil_courant[i, 1];
                        }
                    }
                    else if (type == 3)
                    {
                        // Div       
                        if (value == 0)
                            return;

                        // A divisor of zero returns before this loop, so no sample changes and no
                        // redraw is requested.
                        for (int i = 0; i < n; i++)
                        {
                            profil_courant_copie[i, 1] = profil_courant_copie[i, 1] / value;
                            profil_courant[i, 1] = profil_courant_copie[i, 1];
                            profil_courant_copie2[i] = profil_courant[i, 1];
                        }
                    }
                    else if (type == 4)
                    {
                        // ^Cst       
                        for (int i = 0; i < n; i++)
                        {
                            // For example, 4 raised to 0.5 gives 2. Math.Pow returns NaN for a
                            // negative sample with a non-integer exponent.
                            profil_courant_copie[i, 1] = Math.Pow(profil_courant_copie[i, 1], value);
                            profil_courant[i, 1] = profil_courant_copie[i, 1];
                            profil_courant_copie2[i] = profil_courant[i, 1];
                        }
                    }
                    else if (type == 5)
                    {
                        // The first loop finds the largest intensity, and the second loop divides
                        // every sample by it. For example, 2, 4 and 8 become 0.25, 0.5 and 1.
                        double max = 0;

                        for (int i = 0; i < n; i++)
                        {
                            if (profil_courant_copie[i, 1] > max) max = profil_courant_copie[i, 1];
                        }

                        for (int i = 0; i < n; i++)
                        {
                            profil_courant_copie[i, 1] = profil_courant_copie[i, 1] / max;
                            profil_courant[i, 1] = profil_courant_copie[i, 1];
                            profil_courant_copie2[i] = profil_courant[i, 1];
                        }
                    }

                    
                     // The plot is told to draw one graph, and invalidating picPlot3 makes its
                     // paint code run again with the updated arrays.
                     m_nb_graph_to_plot = 1;

                    
                     picPlot3.Invalidate();
                     
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, goes into the message box.
                MessageBox.Show("Erreur : " + ex);
                btnSommeSpectreGo.Enabled = true;
            }
        }

        /// <summary>
        /// Combines the current profile with a spectrum file chosen by flag: 1 adds, 2 subtracts, 3
        /// divides and 4 multiplies. It returns false when the working path is empty or the file
        /// cannot be read. In every other case it returns true, including when no valid profile is
        /// loaded and nothing has changed.
        /// </summary>
        public bool MakeMath2(int flag)
        {

            if (m_profil_valide == true)
            {

                // Every later path is built as folder plus file name, so the folder must end with
                // a separator.
                String Rep = txtPath.Text.Trim();

                if (Rep == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return false;
                }

                // The string is known to be non-empty here, so taking its last character is safe.
                // For example, "c:\data" becomes "c:\data\".
                if (Rep.Substring(Rep.Length - 1, 1) != "\\")
                    Rep = Rep + "\\";


                // n2 receives the number of points that the loader reports.
                int n2 = 0;
                FitsUtil ff2 = new FitsUtil();
                FileIO fi2 = new FileIO();
                String fichier_in_H2O = "";

                // The flag picks the base name of the operand file. Any other flag leaves the name
                // empty, so the path becomes the folder plus the extension alone.
                if (flag == 1)
                {
                    fichier_in_H2O = NomMathAdd;
                }
                else if (flag == 2)
                {
                    fichier_in_H2O = NomMathSoust;
                }
                else if (flag == 3)
                {
                    fichier_in_H2O = NomMathDiv;
                }
                else if (flag == 4)
                {
                    fichier_in_H2O = NomMathMult;
                }

                // The radio_FITS option decides both the file extension and which loader's spectre
                // array is copied further down.
                if (radio_FITS.Checked == true)
                {
                    // header_courant is passed by ref, so the FITS read can replace the header
                    // that the form holds for the current spectrum.
                    String path2 = Rep + fichier_in_H2O + Global.FITS;
                    this.Cursor = Cursors.WaitCursor;

                    // The wait cursor is restored before each early return, so a failed read does
                    // not leave the cursor busy.
                    if (ff2.readFits_Bess(path2, ref n2, ref header_courant) == false)
                    {
                        this.Cursor = Cursors.Default;
                        return false;
                    }
                }
                else
                {
                    // ChargeSpectre reports success with 0. Any other value is treated as a failed
                    // read.
                    String path2 = Rep + fichier_in_H2O + ".dat";
                    this.Cursor = Cursors.WaitCursor;

                    // The second argument, 2, is passed to the loader as it is.
                    if (fi2.ChargeSpectre(path2, 2, ref n2) != 0)
                    {
                        this.Cursor = Cursors.Default;
                        return false;
                    }
                }

                // The loaded points are copied into a two-column array: column 0 from spectre
                // column 0 and column 1 from its intensity column.
                double[,] profil_H2O_Math = new double[n2, 2];

                // The branch has to match the loader used above, because only that loader's
                // spectre array was filled.
                if (radio_FITS.Checked == true)
                {
                    for (int j = 0; j < n2; j++)
                    {
                        profil_H2O_Math[j, 0] = ff2.spectre[j, 0];
                        profil_H2O_Math[j, 1] = ff2.spectre[j, 1];
                    }

                }
                else
                {
                    for (int j = 0; j < n2; j++)
                    {
                        profil_H2O_Math[j, 0] = fi2.spectre[j, 0];
                        profil_H2O_Math[j, 1] = fi2.spectre[j, 1];
                    }
                }

                // The wait cursor stays on through loading and copying and ends here on the
                // success path.
                this.Cursor = Cursors.Default;


                // The loops below run over the current profile's length, not over n2, so the
                // result always has the current profile's length.
                int n = profil_courant.GetLength(0);

                Processing pr = new Processing();

                // The current profile is reset from the working copy before resampling, so
                // SameBase and the combination both start from the copy's values.
                for (int i = 0; i < n; i++)
                {
                    profil_courant[i, 1] = profil_courant_copie[i, 1];
                }


                // SameBase receives the current profile, the loaded profile and the spline choice,
                // and fills profil_H2O. The loops below read profil_H2O by the current profile's
                // index up to n, so it must have at least n rows.
                pr.SameBase(profil_courant, profil_H2O_Math, ref profil_H2O, radioInterpolSpline.Checked);

                // In each branch, a point where profil_H2O holds -32000 gets no operand value.
                // That point is set to 0 in all three arrays instead of being combined.
                if (flag == 1) // add
                {

                    for (int i = 0; i < n; i++)
                    {
                        // For example, a current value of 10 with an operand of 2 gives 12. An
                        // operand of -32000 gives 0.
                        if (profil_H2O[i, 1] != -32000)
                        {
                            profil_courant[i, 1] = profil_courant[i, 1] + profil_H2O[i, 1];
                            profil_courant_copie[i, 1] = profil_courant[i, 1];
                            profil_courant_copie2[i] = profil_courant[i, 1];
                        }
                        else
                        {
                            profil_courant[i, 1] = 0;
                            profil_courant_copie[i, 1] = 0;
                            profil_courant_copie2[i] = 0; ;
                        }
                    }

                }
                else if (flag == 2) // sub
                {

                    // Subtraction keeps the same order as the addition: the current value minus
                    // the resampled operand.
                    for (int i = 0; i < n; i++)
                    {
                        if (profil_H2O[i, 1] != -32000)
                        {
                            profil_courant[i, 1] = profil_courant[i, 1] - profil_H2O[i, 1];
                            profil_courant_copie[i, 1] = profil_courant[i, 1];
                            profil_courant_copie2[i] = profil_courant[i, 1];
                        }
                        else
                        {
                            profil_courant[i, 1] = 0;
                            profil_courant_copie[i, 1] = 0;
                            profil_courant_copie2[i] = 0; ;
                        }
                    }

                }
                else if (flag == 3) // div
                {

                    for (int i = 0; i < n; i++)
                    {
                        // A zero divisor is handled like the -32000 marker, so the point becomes 0
                        // rather than an infinite value. For example, 10 divided by 2 gives 5, and
                        // 10 divided by 0 gives 0.
                        if ((profil_H2O[i, 1] != -32000) && (profil_H2O[i, 1] != 0))
                        {
                            profil_courant[i, 1] = profil_courant[i, 1] / profil_H2O[i, 1];
                            profil_courant_copie[i, 1] = profil_courant[i, 1];
                            profil_courant_copie2[i] = profil_courant[i, 1];
                        }
                        else
                        {
                            profil_courant[i, 1] = 0;
                            profil_courant_copie[i, 1] = 0;
                            profil_courant_copie2[i] = 0; ;
                        }
                    }
                }
                else if (flag == 4) // mult
                {

                    for (int i = 0; i < n; i++)
                    {
                        if (profil_H2O[i, 1] != -32000)
                        {
                            profil_courant[i, 1] = profil_courant[i, 1] * profil_H2O[i, 1];
                            profil_courant_copie[i, 1] = profil_courant[i, 1];
                            profil_courant_copie2[i] = profil_courant[i, 1];
                        }
                        else
                        {
                            profil_courant[i, 1] = 0;
                            profil_courant_copie[i, 1] = 0;
                            profil_courant_copie2[i] = 0; ;
                        }
                    }
                }


                 // The redraw runs for any flag, even one that matched no operation, because the
                 // current profile has already been reset from the copy.
                 m_nb_graph_to_plot = 1;

                
                 picPlot3.Invalidate();
                 
            }
            // Reached both after a completed operation and when m_profil_valide is false.
            return true;

        }

        #region Slant et Tilt
        // IndexAngle
        // ----------
        private void btnComputeSlant_Click(object sender, EventArgs e)
        {

            // The handler does nothing until an image is loaded in buffer_display.
            if (buffer_display.pic != null)
            {
                // The corners are swapped in the shared m_rec fields themselves, so x1 and y1 hold
                // the smaller values from here on, and later handlers see the sorted rectangle.
                int itmp;
                if (m_rec_x2 < m_rec_x1)
                {
                    itmp = m_rec_x1;
                    m_rec_x1 = m_rec_x2;
                    m_rec_x2 = itmp;
                }
                if (m_rec_y2 < m_rec_y1)
                {
                    itmp = m_rec_y1;
                    m_rec_y1 = m_rec_y2;
                    m_rec_y2 = itmp;
                }
                // A selection with zero width, zero height or a left edge at column 0 counts as no
                // selection.
                if ((m_rec_x1 == m_rec_x2) || (m_rec_y1 == m_rec_y2) || (m_rec_x1 == 0))
                {

                    MessageBox.Show("Vous devez sélectionner une zone dans l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;

                }

                Processing pr = new Processing();
                double slant = 0;

                // The buttons are disabled only for the duration of l_slant, and the same buttons
                // are enabled again right after the call returns.
                btnGoOffset.Enabled = false;
                btnGoDark.Enabled = false;
                btnGoFlat.Enabled = false;
                btnGoCosme.Enabled = false;
                btnGoConstante.Enabled = false;
                btnComputeSlant.Enabled = false;

                // l_slant measures the selected rectangle and returns the angle through the ref
                // argument.
                pr.l_slant(buffer_display, m_rec_x1, m_rec_y1, m_rec_x2, m_rec_y2, ref slant);

                btnGoOffset.Enabled = true;
                btnGoDark.Enabled = true;
                btnGoFlat.Enabled = true;
                btnGoCosme.Enabled = true;
                btnGoConstante.Enabled = true;
                btnComputeSlant.Enabled = true;


                // Global.LANGUE decides the language of the message. Any value other than "FR"
                // gives the English text.
                if (Global.LANGUE == "FR")
                {
                    // The angle is shown with two decimals followed by a degree sign.
                    MessageBox.Show("Angle de slant = " + slant.ToString("0.00") + "°");
                }
                else
                {
                    MessageBox.Show("Slant angle = " + slant.ToString("0.00") + "°");
                }
            }

        }

        #region SlantAngle
        /// <summary>
        /// Uses the same selection checks as the main-image slant handler, but measures
        /// buffer_display_Bis. It shares the m_rec corner fields with the other rectangle handlers.
        /// </summary>
        private void btnComputeSlantBis_Click(object sender, EventArgs e)
        {

            if (buffer_display_Bis.pic != null)
            {
                // The corners are sorted in place, as in the other rectangle handlers.
                int itmp;
                if (m_rec_x2 < m_rec_x1)
                {
                    itmp = m_rec_x1;
                    m_rec_x1 = m_rec_x2;
                    m_rec_x2 = itmp;
                }
                if (m_rec_y2 < m_rec_y1)
                {
                    itmp = m_rec_y1;
                    m_rec_y1 = m_rec_y2;
                    m_rec_y2 = itmp;
                }
                if ((m_rec_x1 == m_rec_x2) || (m_rec_y1 == m_rec_y2) || (m_rec_x1 == 0))
                {

                    MessageBox.Show("Vous devez sélectionner une zone dans l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;

                }

                Processing pr = new Processing();

                double slant = 0;

                // The angle is returned into the local slant variable, and this handler shows no
                // message.
                pr.l_slant(buffer_display_Bis, m_rec_x1, m_rec_y1, m_rec_x2, m_rec_y2, ref slant);

           }

        }
        #endregion

        #region TiltAngle
        /// <summary>
        /// Measures an orientation angle with Processing.l_ori over the rectangle selected on
        /// buffer_display.
        /// </summary>
        private void btnComputeTilt_Click(object sender, EventArgs e)
        {

            if (buffer_display.pic != null)
            {
                // The corner fields are sorted in place, and the selection test is the same as in
                // the slant handler.
                int itmp;
                if (m_rec_x2 < m_rec_x1)
                {
                    itmp = m_rec_x1;
                    m_rec_x1 = m_rec_x2;
                    m_rec_x2 = itmp;
                }
                if (m_rec_y2 < m_rec_y1)
                {
                    itmp = m_rec_y1;
                    m_rec_y1 = m_rec_y2;
                    m_rec_y2 = itmp;
                }
                if ((m_rec_x1 == m_rec_x2) || (m_rec_y1 == m_rec_y2) || (m_rec_x1 == 0))
                {

                    MessageBox.Show("Vous devez sélectionner une zone dans l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;

                }

                Processing pr = new Processing();
                double angle = 0;

                // Unlike the slant handler, this one leaves the processing buttons enabled while
                // l_ori runs.
                pr.l_ori(buffer_display, m_rec_x1, m_rec_y1, m_rec_x2, m_rec_y2, ref angle);


                if (Global.LANGUE == "FR")
                {
                    // The tilt angle is shown with two decimals followed by a degree sign.
                    MessageBox.Show("Angle de tilt = " + angle.ToString("0.00") + "°");
                }
                else
                {
                    MessageBox.Show("Tilt angle = " + angle.ToString("0.00") + "°");
                }
            }


        }
        #endregion
        #endregion

        #region Form 1D = code avant la spectroscopie

        #region Choix du répertoire de travail OK
        // -----------------
        private void btnWorkingPath_Click(object sender, EventArgs e)
        {
            // The dialog title follows Global.LANGUE.
            if (Global.LANGUE == "FR")
            {
                folderBrowser.Description = "Selectionnez votre répertoire de travail";
            }
            else
            {
                folderBrowser.Description = "Select your working directory";
            }

            // Clearing SelectedPath makes the dialog open without a preselected folder.
            folderBrowser.SelectedPath = "";

            // The path is stored only when the user confirms with OK. Cancelling keeps the old
            // txtPath text.
            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                // The chosen path is stored in lower case.
                txtPath.Text = folderBrowser.SelectedPath.ToLower();
            }
        }
        #endregion

        #region Opération : Addition / dataPath est un fits OK
        // -------------------------------
        private void btnAdd_Click(object sender, EventArgs e)
        {
            // The one-dimensional handlers below share the same button group: btnAdd, btnAdd2,
            // btnMult, btnSommeGo and btnBin.
            try
            {

                String Rep = txtPath.Text.Trim();

                // An empty working path stops the handler before any button is disabled.
                if (Rep == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }

                if (Rep.Substring(Rep.Length - 1, 1) != "\\")
                    Rep = Rep + "\\";

                // These names are used without trimming, unlike the two-spectrum handler further
                // down.
                string FileIn1 = txtAddIn.Text;
                string FileOut = txtAddOut.Text;
                double val;

                // double.TryParse uses the current culture, so the decimal separator must match
                // the system settings.
                if (double.TryParse(txtAddValue.Text, out val) == false)
                {
                    MessageBox.Show("La constante n'est pas valable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                Spectro spectro = new Spectro();

                btnAdd.Enabled = false;
                btnAdd2.Enabled = false;
                btnMult.Enabled = false;
                btnSommeGo.Enabled = false;
                btnBin.Enabled = false;

                // AddSpectre adds the constant to the input spectrum and writes the output under
                // the working folder. It reports progress to txtOutInfo2.
                spectro.AddSpectre(Rep, FileIn1, val, FileOut, txtOutInfo2);

                btnAdd.Enabled = true;
                btnAdd2.Enabled = true;
                btnMult.Enabled = true;
                btnSommeGo.Enabled = true;
                btnBin.Enabled = true;
            }
            catch (Exception ex)
            {
                // The catch block enables the same five buttons as the normal path, so a failing
                // operation does not leave the group disabled.
                MessageBox.Show("Erreur : " + ex);
                btnAdd.Enabled = true;
                btnAdd2.Enabled = true;
                btnMult.Enabled = true;
                btnSommeGo.Enabled = true;
                btnBin.Enabled = true;

            }
        }
        #endregion

        #region Sérié d'additions
        // ----------------------
        private void btnAdd2_Click(object sender, EventArgs e)
        {
            // Writes a series of spectra built from one input, with incr as the increment and n as
            // the count.
            try
            {

                String Rep = txtPath.Text.Trim();

                if (Rep == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }

                if (Rep.Substring(Rep.Length - 1, 1) != "\\")
                    Rep = Rep + "\\";

                string FileIn1 = txtAddIn2.Text;
                string FileOut = txtAddOut2.Text;
                double incr;
                int n;

                // Each invalid input shows its own message in the current language and returns
                // before any button is disabled.
                if (double.TryParse(txtAddIncr.Text, out incr) == false)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("La valeur de l'incrément n'est pas valide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        MessageBox.Show("Invalid increment value number.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    return;
                }
                // The count must be an integer, and the check below also rejects zero and negative
                // values.
                if (int.TryParse(txtAddNb.Text, out n) == false)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Le nombre de spectres est invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        MessageBox.Show("Invalid number of spectra.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    return;
                }
                // A count below 1, such as 0, is rejected with the same message as text that does
                // not parse.
                if (n < 1)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Le nombre de spectres est invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        MessageBox.Show("Invalid number of spectra.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    return;
                }

                Spectro spectro = new Spectro();

                btnAdd.Enabled = false;
                btnAdd2.Enabled = false;
                btnMult.Enabled = false;
                btnSommeGo.Enabled = false;
                btnBin.Enabled = false;

                // The increment, count and output name go to AddSpectreInc, which writes to
                // txtOutInfo2.
                spectro.AddSpectreInc(Rep, FileIn1, FileOut, incr, n, txtOutInfo2);

                btnAdd.Enabled = true;
                btnAdd2.Enabled = true;
                btnMult.Enabled = true;
                btnSommeGo.Enabled = true;
                btnBin.Enabled = true;

            }

            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                btnAdd.Enabled = true;
                btnAdd2.Enabled = true;
                btnMult.Enabled = true;
                btnSommeGo.Enabled = true;
                btnBin.Enabled = true;
            }
        }
        #endregion

        #region Opérations entre deux spectres : dataPath est un fits OK
        // ----------------------------------
        private void btnSommeGo_Click(object sender, EventArgs e)
        {
            // Combines two spectrum files with an operation chosen by radio buttons.
            try
            {

                String Rep = txtPath.Text.Trim();

                if (Rep == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }

                if (Rep.Substring(Rep.Length - 1, 1) != "\\")
                    Rep = Rep + "\\";

                string FileIn1 = txtSomme1.Text.Trim();
                string FileIn2 = txtSomme2.Text.Trim();
                string FileOut = txtSommeOut.Text.Trim();

                // Type codes: 0 for sum, 1 for difference, 2 for multiply and 3 for divide. When
                // no radio button is checked the type stays 0.
                int type = 0;

                if (radioSomme.Checked == true)
                    type = 0;
                else if (radioDifference.Checked == true)
                    type = 1;
                else if (radioMultiplier.Checked == true)
                    type = 2;
                else if (radioDiviser.Checked == true)
                    type = 3;

                Spectro spectro = new Spectro();

                btnAdd.Enabled = false;
                btnAdd2.Enabled = false;
                btnMult.Enabled = false;
                btnSommeGo.Enabled = false;
                btnBin.Enabled = false;

                // The spline choice is passed on, so it applies to this operation as it does in
                // MakeMath2.
                spectro.ArithmetiqueSpectre(Rep, FileIn1, FileIn2, type, FileOut, radioInterpolSpline.Checked, txtOutInfo2);

                btnAdd.Enabled = true;
                btnAdd2.Enabled = true;
                btnMult.Enabled = true;
                btnSommeGo.Enabled = true;
                btnBin.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                btnAdd.Enabled = true;
                btnAdd2.Enabled = true;
                btnMult.Enabled = true;
                btnSommeGo.Enabled = true;
                btnBin.Enabled = true;
            }
        }
        #endregion

        #region Correction Héliocentrique
        // ------------------------------
        private void btnHelioGo_Click(object sender, EventArgs e)
        {
            // Every field is parsed, and any parse failure shows one combined message in txtOut101
            // without calling the Vhelio computation.
            double jour, heure, minute, seconde, deg, min, sec;
            int mois, annee;
            if (!double.TryParse(txtHelioJour.Text, out jour) || !int.TryParse(txtHelioMois.Text, out mois) || !int.TryParse(txtHelioAnnee.Text, out annee)
                || !double.TryParse(txtHelioHeure.Text, out heure) || !double.TryParse(txtHelioMinute.Text, out minute) || !double.TryParse(txtHelioSeconde.Text, out seconde)
                || !double.TryParse(txtHelioDeg.Text, out deg) || !double.TryParse(txtHelioMin.Text, out min) || !double.TryParse(txtHelioSec.Text, out sec))
            {
                Message(txtOut101, "Date ou coordonnées invalides.", "Invalid date or coordinates.");
                return;
            }
            Vhelio vh = new Vhelio();
            // The sign is taken from the text rather than from the parsed degrees, so an entry
            // such as -0 still passes -1 to dms2dd.
            double signe = txtHelioDeg.Text.Trim().StartsWith("-") ? -1.0 : 1.0;
            double rv = 0, bjd = 0, rjd = 0, hauteur = 0, masse_air = 0, vb = 0, hjd = 0, ra_date = 0;
            // The time of day is converted with a positive sign, and the signed angle is passed
            // next. compute_helio fills the results through its ref arguments.
            vh.compute_helio(jour, mois, annee, vh.dms2dd(1.0, heure, minute, seconde), vh.dms2dd(signe, deg, min, sec), 0.0, 0.0, 0.0,
                ref rv, ref bjd, ref rjd, ref hauteur, ref masse_air, ref vb, ref hjd, ref ra_date);
            // JD is rebuilt by adding 2400000 to rjd. JD, HJD and BJD are shown with five
            // decimals, and the two corrections with three.
            string jd = " km/s\r\nJD = " + (rjd + 2400000.0).ToString("0.00000") + "   HJD = " + hjd.ToString("0.00000") + "   BJD = " + bjd.ToString("0.00000");
            // Message receives both the French and the English text and chooses between them.
            Message(txtOut101, "Correction héliocentrique = " + rv.ToString("0.000") + " km/s\r\nCorrection barycentrique = " + vb.ToString("0.000") + jd,
                "Heliocentric correction = " + rv.ToString("0.000") + " km/s\r\nBarycentric correction = " + vb.ToString("0.000") + jd);
        }
        #endregion

        #region Shift de longueur d'onde
        // -------------------------------
        private void btnShiftGo_Click(object sender, EventArgs e)
        {
            // Get_Current_Working_Path returns an empty string when no folder is available, and
            // the handler then stops.
            String Rep = Get_Current_Working_Path();
            if (Rep == "")
                return;
            double shift;
            // An invalid shift is reported in txtOut101 in the current language, and nothing runs.
            if (!double.TryParse(txtShiftVitesse.Text, out shift))
            {
                if (Global.LANGUE == "FR")
                    txtOut101.Text += "Valeur du décalage invalide.\r\n";
                else
                    txtOut101.Text += "Invalid shift value.\r\n";
                return;
            }
            Spectro spectro = new Spectro();
            btnShiftGo.Enabled = false;
            // The km/s option sends the shift to ShiftSpectral2. Otherwise it goes to
            // ShiftSpectral0. Both receive the same file names.
            if (radioShift_kms.Checked == true)
                spectro.ShiftSpectral2(Rep, txtShiftIn.Text.Trim(), txtShiftOut.Text.Trim(), shift, txtOut101);
            else
                spectro.ShiftSpectral0(Rep, txtShiftIn.Text.Trim(), txtShiftOut.Text.Trim(), shift, txtOut101);
            btnShiftGo.Enabled = true;
        }
        #endregion

        #region Application du shift de phase
        // -------------------------------------
        private void btnGoPhase_Click(object sender, EventArgs e)
        {
            String Rep = Get_Current_Working_Path();
            if (Rep == "")
                return;
            double jd0, periode;
            // Both the reference date and the period must parse before convert_phase is called.
            if (!double.TryParse(txt_JD0.Text, out jd0) || !double.TryParse(txt_Periode.Text, out periode))
            {
                if (Global.LANGUE == "FR")
                    txtOut101.Text += "JD0 ou période invalide.\r\n";
                else
                    txtOut101.Text += "Invalid JD0 or period.\r\n";
                return;
            }
            AnimData anim = new AnimData();
            btnGoPhase.Enabled = false;
            // convert_phase receives the input and output names with jd0 and the period, and
            // writes to txtOut101.
            anim.convert_phase(Rep, txtAnimIn.Text.Trim(), txtAnimOut2.Text.Trim(), jd0, periode, txtOut101);
            btnGoPhase.Enabled = true;
        }
        #endregion

        #region Stop
        // ---------
        private void btnStopPro_Click(object sender, EventArgs e)
        {


            // Only sets the shared StopPgm flag. None of the handlers here clears it.
            StopPgm = true;


        }
        #endregion

        #endregion

        #region Form2D = code avant l'imagerie

        #region Somme de 2 fichiers FITS OK
        // -------------------------------
        private void btnSomme2DGo_Click(object sender, EventArgs e)
        {
            // The two-dimensional handlers share their own button group, which includes the
            // txt_Cosme_Go control.
            try
            {
                String Rep = txtPath.Text.Trim();

                if (Rep == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }

                if (Rep.Substring(Rep.Length - 1, 1) != "\\")
                    Rep = Rep + "\\";

                string FileIn1 = txtSomme2D1.Text.Trim();
                string FileIn2 = txtSomme2D2.Text.Trim();
                string FileOut = txtSomme2DOut.Text.Trim();
                int type;

                // Type 0 adds the two images. Any other radio choice passes 1.
                if (radioSomme2D.Checked == true)
                    type = 0;
                else
                    type = 1;

                Processing pr = new Processing();

                btnSomme2DGo.Enabled = false;
                btnCosmicGo.Enabled = false;
                btnConstanteGo.Enabled = false;
                btnGo32To16.Enabled = false;
                btnDivGo.Enabled = false;
                btnGoPermut.Enabled = false;
                txt_Cosme_Go.Enabled = false;
                btn2DSoustraireGo_bis.Enabled = false;

                // header_2D_courant is passed by ref, so AddDif can replace the form's current
                // image header.
                pr.AddDif(Rep, FileIn1, FileIn2, type, FileOut, ref header_2D_courant, txtOutInfo5);

                btnSomme2DGo.Enabled = true;
                btnCosmicGo.Enabled = true;
                btnConstanteGo.Enabled = true;
                btnGo32To16.Enabled = true;
                btnDivGo.Enabled = true;
                btnGoPermut.Enabled = true;
                txt_Cosme_Go.Enabled = true;
                btn2DSoustraireGo_bis.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                btnSomme2DGo.Enabled = true;
                btnCosmicGo.Enabled = true;
                btnConstanteGo.Enabled = true;
                btnGo32To16.Enabled = true;
                btnDivGo.Enabled = true;
                btnGoPermut.Enabled = true;
                txt_Cosme_Go.Enabled = true;
                btn2DSoustraireGo_bis.Enabled = true;

            }
        }
        #endregion

        #region Produit par une constante
        // -------------------------------
        private void btnConstanteGo_Click(object sender, EventArgs e)
        {
            try
            {
                String Rep = txtPath.Text.Trim();

                if (Rep == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }

                if (Rep.Substring(Rep.Length - 1, 1) != "\\")
                    Rep = Rep + "\\";

                string FileIn1 = txtConstanteEntree.Text.Trim();
                string FileOut = txtConstanteResultat.Text.Trim();
                // double.Parse throws on invalid text. This happens before the buttons are
                // disabled, and the catch block shows the error.
                double val = double.Parse(txtConstanteValeur.Text);

                Processing pr = new Processing();

                btnSomme2DGo.Enabled = false;
                btnCosmicGo.Enabled = false;
                btnConstanteGo.Enabled = false;
                btnGo32To16.Enabled = false;
                btnDivGo.Enabled = false;
                btnGoPermut.Enabled = false;
                txt_Cosme_Go.Enabled = false;
                btn2DSoustraireGo_bis.Enabled = false;

                // CoefMult multiplies the input image by the constant and may update
                // header_2D_courant through ref.
                pr.CoefMult(Rep, FileIn1, val, FileOut, ref header_2D_courant, txtOutInfo5);

                btnSomme2DGo.Enabled = true;
                btnCosmicGo.Enabled = true;
                btnConstanteGo.Enabled = true;
                btnGo32To16.Enabled = true;
                btnDivGo.Enabled = true;
                btnGoPermut.Enabled = true;
                txt_Cosme_Go.Enabled = true;
                btn2DSoustraireGo_bis.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                btnSomme2DGo.Enabled = true;
                btnCosmicGo.Enabled = true;
                btnConstanteGo.Enabled = true;
                btnGo32To16.Enabled = true;
                btnDivGo.Enabled = true;
                btnGoPermut.Enabled = true;
                txt_Cosme_Go.Enabled = true;
                btn2DSoustraireGo_bis.Enabled = true;
            }

        }
        #endregion

        #region Compute statistics
        // ------------------------
        private void btnComputeStat_Click(object sender, EventArgs e)
        {
            // Shows statistics for the rectangle selected on buffer_display, with the same corner
            // sorting and selection check as the angle handlers.
            if (buffer_display.pic != null)
            {
                int itmp;
                if (m_rec_x2 < m_rec_x1)
                {
                    itmp = m_rec_x1;
                    m_rec_x1 = m_rec_x2;
                    m_rec_x2 = itmp;
                }
                if (m_rec_y2 < m_rec_y1)
                {
                    itmp = m_rec_y1;
                    m_rec_y1 = m_rec_y2;
                    m_rec_y2 = itmp;
                }
                if ((m_rec_x1 == m_rec_x2) || (m_rec_y1 == m_rec_y2) || (m_rec_x1 == 0))
                {

                    MessageBox.Show("Vous devez sélectionner une zone dans l'image.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;

                }

                Processing pr = new Processing();
                // l_stat returns max, min and the column sum as integers, and mean, sigma and both
                // totals as doubles.
                int max = 0, min = 0;
                double mean = 0, sigma = 0, sumtotal = 0;
                int sumcolonne = 0;
                double sum = 0;

                btnComputeStat.Enabled = false;

                // All results come back through ref arguments, and the button is disabled only
                // during the call.
                pr.l_stat(buffer_display, m_rec_x1, m_rec_y1, m_rec_x2, m_rec_y2, ref max, ref min, ref mean, ref sigma, ref sumcolonne, ref sum, ref sumtotal);

                btnComputeStat.Enabled = true;

                if (Global.LANGUE == "FR")
                {
                    // The total count is shown in scientific notation. Mean and sigma are shown
                    // with two and three decimals.
                    MessageBox.Show("Max = " + max.ToString() + "   Min = " + min.ToString() + "\r\nMoyenne = " + mean.ToString("0.00") + "\r\nSigma = " + sigma.ToString("0.000") + "\r\nSomme totale = " + sumtotal.ToString() + " ADU\r\nComptes (colonne) = " + sumcolonne.ToString() + " ADU\r\nComptes (total) = " + sum.ToString("0.000E00") + " ADU", "Statistique");
                }
                else
                {
                    MessageBox.Show("Max = " + max.ToString() + "   Min = " + min.ToString() + "\r\nMean = " + mean.ToString("0.00") + "\r\nSigma = " + sigma.ToString("0.000") + "\r\nTotal sum = " + sumtotal.ToString() + " ADU\r\nCount (column) = " + sumcolonne.ToString() + " ADU\r\nCount (total) = " + sum.ToString("0.000E00") + " ADU", "Statistic");
                }
            }
        }

        #endregion

        #region Suppression des rayon cosmiques
        // ------------------------------------
        private void btnCosmicGo_Click(object sender, EventArgs e)
        {
            try
            {
                String Rep = txtPath.Text.Trim();

                if (Rep == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }

                if (Rep.Substring(Rep.Length - 1, 1) != "\\")
                    Rep = Rep + "\\";

                string FileIn1 = txtCosmicEntree.Text.Trim();
                string FileOut = txtCosmicResult.Text.Trim();

                Processing pr = new Processing();

                btnSomme2DGo.Enabled = false;
                btnCosmicGo.Enabled = false;
                btnConstanteGo.Enabled = false;
                btnGo32To16.Enabled = false;
                btnDivGo.Enabled = false;
                btnGoPermut.Enabled = false;
                txt_Cosme_Go.Enabled = false;
                btn2DSoustraireGo_bis.Enabled = false;


                // The value 100 is passed to cosmic_removal as it is. The header goes in by value
                // here, not by ref as in the other image operations.
                pr.cosmic_removal(Rep, FileIn1, FileOut, 100, header_2D_courant, txtOutInfo5);

                btnSomme2DGo.Enabled = true;
                btnCosmicGo.Enabled = true;
                btnConstanteGo.Enabled = true;
                btnGo32To16.Enabled = true;
                btnDivGo.Enabled = true;
                btnGoPermut.Enabled = true;
                txt_Cosme_Go.Enabled = true;
                btn2DSoustraireGo_bis.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                btnSomme2DGo.Enabled = true;
                btnCosmicGo.Enabled = true;
                btnConstanteGo.Enabled = true;
                btnGo32To16.Enabled = true;
                btnDivGo.Enabled = true;
                btnGoPermut.Enabled = true;
                txt_Cosme_Go.Enabled = true;
                btn2DSoustraireGo_bis.Enabled = true;
            }
        }
        #endregion

        #region Convertir une image 32 bits en 16 bits
        // -----------------------------------------
        private void btnGo32To16_Click(object sender, EventArgs e)
        {
            // Converts a FITS image in the working folder to a 16-bit FITS file and reports the
            // result in txtOut101.
            String Rep = Get_Current_Working_Path();
            if (Rep == "")
                return;
            FileIO fileio = new FileIO();
            IMAGE image = new IMAGE();
            String nom_in = Rep + txtImage32bits.Text.Trim() + Global.FITS;
            String nom_out = Rep + txtImage16bits.Text.Trim() + Global.FITS;
            btnGo32To16.Enabled = false;
            // The && means the 16-bit file is written only when loading succeeds, and the success
            // line appears only when both steps succeed. chkFitsScale is passed to writeFits16.
            if (fileio.LoadImage(nom_in, ref image, ref header_2D_courant) && fileio.writeFits16(nom_out, image, header_2D_courant, chkFitsScale.Checked))
                txtOut101.Text += nom_in + " ---> " + nom_out + "\r\nOk.\r\n";
            btnGo32To16.Enabled = true;
        }
        #endregion

        #region Division d'un fits crée à partir d'un rapport
        // -------------------------------
        private void btnDivGo_Click(object sender, EventArgs e)
        {

            try
            {

                String Rep = txtPath.Text.Trim();

                if (Rep == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }

                if (Rep.Substring(Rep.Length - 1, 1) != "\\")
                    Rep = Rep + "\\";

                string FileIn1 = txtDiv2D1.Text.Trim();
                string FileIn2 = txtDiv2D2.Text.Trim();
                string FileOut = txtDiv2DResult.Text.Trim();
                // The coefficient is parsed with double.Parse, so text that does not parse throws
                // and reaches the catch block before any button is disabled.
                double coef = double.Parse(txtDivCoef2D.Text);

                Processing pr = new Processing();

                btnSomme2DGo.Enabled = false;
                btnCosmicGo.Enabled = false;
                btnConstanteGo.Enabled = false;
                btnGo32To16.Enabled = false;
                btnDivGo.Enabled = false;
                btnGoPermut.Enabled = false;
                txt_Cosme_Go.Enabled = false;
                btn2DSoustraireGo_bis.Enabled = false;

                // DivImg takes both input images and the coefficient, and can update
                // header_2D_courant through ref.
                pr.DivImg(Rep, FileIn1, FileIn2, FileOut, coef, ref header_2D_courant, txtOutInfo5);

                btnSomme2DGo.Enabled = true;
                btnCosmicGo.Enabled = true;
                btnConstanteGo.Enabled = true;
                btnGo32To16.Enabled = true;
                btnDivGo.Enabled = true;
                btnGoPermut.Enabled = true;
                txt_Cosme_Go.Enabled = true;
                btn2DSoustraireGo_bis.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                btnSomme2DGo.Enabled = true;
                btnCosmicGo.Enabled = true;
                btnConstanteGo.Enabled = true;
                btnGo32To16.Enabled = true;
                btnDivGo.Enabled = true;
                btnGoPermut.Enabled = true;
                txt_Cosme_Go.Enabled = true;
                btn2DSoustraireGo_bis.Enabled = true;

            }
        }
        #endregion

        #region Binning
        // -------------
        private void btnBin_Click(object sender, EventArgs e)
        {
            try
            {

                String Rep = txtPath.Text.Trim();

                if (Rep == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }

                if (Rep.Substring(Rep.Length - 1, 1) != "\\")
                    Rep = Rep + "\\";

                string FileIn1 = txtBinIn.Text;
                string FileOut = txtBinOut.Text;
                int coef;

                // The binning factor must parse as an integer. The handler does not check its
                // range and leaves that to BinSpectre.
                if (int.TryParse(txtBinCoef.Text, out coef) == false)
                {
                    MessageBox.Show("Le coefficient n'est pas valable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                Spectro spectro = new Spectro();

                btnAdd.Enabled = false;
                btnAdd2.Enabled = false;
                btnMult.Enabled = false;
                btnSommeGo.Enabled = false;
                btnBin.Enabled = false;

                // BinSpectre uses the one-dimensional button group and reports to txtOutInfo2.
                spectro.BinSpectre(Rep, FileIn1, coef, FileOut, txtOutInfo2);
                btnAdd.Enabled = true;
                btnAdd2.Enabled = true;
                btnMult.Enabled = true;
                btnSommeGo.Enabled = true;
                btnBin.Enabled = true;

            }

            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                btnAdd.Enabled = true;
                btnAdd2.Enabled = true;
                btnMult.Enabled = true;
                btnSommeGo.Enabled = true;
                btnBin.Enabled = true;
            }
        }
        #endregion

        #endregion

        #region CLI
        // -----------
        private void txtCommande_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only the Enter key, character 13, runs a command. Other keys are typed into the box
            // as usual.
            if (e.KeyChar == (char)13)
            {
                string text;
                text = txtCommande.Text;
                // The box is cleared before ExecuteCommand runs, so it is empty even if the
                // command takes a while.
                txtCommande.Text = "";
                ExecuteCommand(text);
                // Marking the key handled keeps the text box from processing the Enter character
                // itself.
                e.Handled = true;
            }
        }
        #endregion


    }
}
