/*
 * Runs part of the main spectrum window: a command box with a ring-buffer history, opening and
 * closing the dispersion and ratio tool panels, saving and loading polynomial coefficients and
 * calibration line lists as text files, and two batch buttons that check their inputs before
 * calling Processing or Spectro. Opening a tool panel disables the profile-editing buttons and
 * flips a state flag; closing it, through its button or through Fermer_Dispersion, OKRatio or
 * CancelRatio, enables them again. The current profile lives in profil_courant, and
 * profil_courant_copie and profil_courant_copie2 are rewritten when MakePic2Data builds a profile
 * or a ratio result is committed. CancelRatio restores from profil_courant_copie. Each .lst writer
 * has a matching reader: one token per line for the five coefficients, and two tokens per line for
 * up to thirteen line entries, with NA marking an empty value.
 */
namespace dalsavan
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;

    public partial class Form1 : Form
    {
        /// <summary>
        /// Lets the arrow keys step through Command_History_List, a ring buffer written by
        /// ExecuteCommand. Command_History_Pointer is the next slot to write, and
        /// Command_Scrolling_Index is an offset from that slot in the range 0 to Length-1. Every
        /// key press wraps both values modulo the array length, so the history array must have at
        /// least one element or the modulo divides by zero.
        /// </summary>
        private void txtCommande_KeyDown(object sender, KeyEventArgs e)
        {
            // 0x26 is 38, the value of Keys.Up; the other branch tests 40, the value of Keys.Down.
            if (e.KeyValue == 0x26)
            {
                this.Command_Scrolling_Index--;
                // Going below zero wraps to Length-1, which makes the first Up press after a
                // command land on the slot just before the pointer, the most recent entry.
                if (this.Command_Scrolling_Index < 0)
                {
                    this.Command_Scrolling_Index = this.Command_History_List.Length - 1;
                }
                // Adding Length keeps the sum non-negative before the modulo. For example, with
                // Length 10 and pointer 3, the first Up gives scroll 9 and index (10+3+9)%10 = 2,
                // the slot ExecuteCommand wrote last. A second Up gives scroll 8 and index 1.
                int index = ((this.Command_History_List.Length + this.Command_History_Pointer) + this.Command_Scrolling_Index) % this.Command_History_List.Length;
                this.txtCommande.Text = this.Command_History_List[index];
                // Moves the caret to the end of the recalled text so the user can keep typing
                // after it.
                this.txtCommande.SelectionStart = this.txtCommande.TextLength;
                // Marks the key as handled so the text box does not also apply its default
                // arrow-key caret movement.
                e.Handled = true;
            }
            else if (e.KeyValue == 40)
            {
                // Down walks the ring forward from the pointer. With Length 10 and pointer 3,
                // scroll 1 gives slot 4, then slot 5, and past Length-1 the scroll wraps to 0,
                // which is slot 3 itself.
                this.Command_Scrolling_Index++;
                if (this.Command_Scrolling_Index > (this.Command_History_List.Length - 1))
                {
                    this.Command_Scrolling_Index = 0;
                }
                // The formula is the same as in the Up branch; only the direction of the scroll
                // offset differs.
                int num2 = ((this.Command_History_List.Length + this.Command_History_Pointer) + this.Command_Scrolling_Index) % this.Command_History_List.Length;
                this.txtCommande.Text = this.Command_History_List[num2];
                this.txtCommande.SelectionStart = this.txtCommande.TextLength;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Normalises the command, records it in the history ring and passes it to
        /// Commande.GoCommande together with the working directory and the current display buffer,
        /// 2D header, interpolation choice, dispersion panel and output box. A command that is
        /// empty after trimming is neither stored nor run.
        /// </summary>
        private void ExecuteCommand(string command)
        {
            // Resets the scroll offset so the next Up or Down press starts again from the newest
            // entry.
            this.Command_Scrolling_Index = 0;
            command = command.Trim();
            // Lower-casing happens before storing, so history entries and GoCommande both see the
            // lower-case form. Repeated commands are stored again and are not de-duplicated.
            command = command.ToLower();
            if (command != "")
            {
                // Overwrites the slot at the pointer; once the ring is full, this drops the oldest
                // command.
                this.Command_History_List[this.Command_History_Pointer] = command;
                this.Command_History_Pointer++;
                // Wraps the pointer back to slot 0 after the last slot. For example, with Length
                // 10, writing at slot 9 moves the pointer to 0.
                if (this.Command_History_Pointer > (this.Command_History_List.Length - 1))
                {
                    this.Command_History_Pointer = 0;
                }
                // The command is already in the history at this point, so a missing working
                // directory still leaves it recallable even though it is not run.
                string str = this.txtPath.Text.Trim();
                if (str == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                }
                else
                {
                    // The string is non-empty here, so Substring on the last character is valid.
                    // The trailing backslash lets callees build file paths by plain concatenation.
                    if (str.Substring(str.Length - 1, 1) != @"\")
                    {
                        str = str + @"\";
                    }
                    Commande commande = new Commande();
                    // The spline radio button is read at call time, so GoCommande receives the
                    // interpolation choice current when the command is run.
                    commande.GoCommande(str, command, this.buffer_display, this.header_2D_courant, this.radioInterpolSpline.Checked, this.frm_dispersion, this.txtOutInfo21);
                }
            }
        }

        /// <summary>
        /// Toggles the dispersion panel based on showStateDispersion. Opening shows frm_dispersion
        /// and locks the profile-editing buttons, and closing hides it and unlocks them. The flag
        /// is inverted at the end, so it always records the state just entered.
        /// </summary>
        private void btn_Dispersion_Click(object sender, EventArgs e)
        {
            // Opening branch: the button turns into a red localized close button.
            if (!this.showStateDispersion)
            {
                if (Global.LANGUE == "FR")
                {
                    this.btn_Dispersion.Text = "Fermer";
                }
                else
                {
                    this.btn_Dispersion.Text = "Close";
                }
                this.btn_Dispersion.ForeColor = Color.Red;
                this.frm_dispersion.Show();
                // These buttons, including btn_Ratio, stay disabled while the panel is open, so no
                // other profile operation or the ratio panel can run on profil_courant at the same
                // time.
                this.btnSaveProfil.Enabled = false;
                this.btn_Decouper.Enabled = false;
                this.btn_Reponse.Enabled = false;
                this.btn_H2O.Enabled = false;
                this.btn_Normalisation.Enabled = false;
                this.btn_Normalisation2.Enabled = false;
                this.btn_Filtrage.Enabled = false;
                this.btn_Shift.Enabled = false;
                this.btn_Math.Enabled = false;
                this.btn_FWHM.Enabled = false;
                this.btn_Ratio.Enabled = false;
                this.BtnCopier.Enabled = false;
                this.btn_DisplayDataBase.Enabled = false;
                this.btn_Editer.Enabled = false;
                // Gives focus back to the plot so it receives keyboard input while the panel is
                // shown.
                this.picPlot3.Focus();
            }
            else
            {
                // The label "Dispersion" is the same in both languages, so no Global.LANGUE test
                // is needed here.
                this.btn_Dispersion.Text = "Dispersion";
                this.btn_Dispersion.ForeColor = Color.Black;
                this.frm_dispersion.Hide();
                this.btnSaveProfil.Enabled = true;
                this.btn_Reponse.Enabled = true;
                this.btn_Decouper.Enabled = true;
                this.btn_H2O.Enabled = true;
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
            }
            this.showStateDispersion = !this.showStateDispersion;
        }

        /// <summary>
        /// Closes the dispersion panel in the same way as the close branch of btn_Dispersion_Click.
        /// The flag is inverted rather than cleared, so this must run only while the panel is open.
        /// Otherwise showStateDispersion ends up saying "open" while the panel is hidden.
        /// </summary>
        public void Fermer_Dispersion()
        {
            this.btn_Dispersion.Text = "Dispersion";
            this.btn_Dispersion.ForeColor = Color.Black;
            this.frm_dispersion.Hide();
            this.btnSaveProfil.Enabled = true;
            this.btn_Decouper.Enabled = true;
            this.btn_Reponse.Enabled = true;
            this.btn_H2O.Enabled = true;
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
            this.showStateDispersion = !this.showStateDispersion;
        }

        /// <summary>
        /// Builds a new current profile from the intensities of profil_courant and a five-element
        /// coefficient array by calling Processing.pic2data3. It then rewrites the header, every
        /// profile buffer and the view settings, and repaints. coef must hold at least five values.
        /// </summary>
        public void MakePic2Data(double[] coef)
        {
            // For a [n,2] array, Length counts all elements, so halving it gives the row count n.
            // Only column 1, the intensities, is passed on.
            int length = this.profil_courant.Length / 2;
            double[] x = new double[length];
            // This 1x1 array is a placeholder; pic2data3 receives it by ref, and the code below
            // reads it as a two-row array.
            double[,] data = new double[1, 1];
            for (int i = 0; i < length; i++)
            {
                x[i] = this.profil_courant[i, 1];
            }
            Processing processing = new Processing();
            // sigma is derived from coef[1]; for example, coef[1] = 3.0 gives sigma 2.0.
            double sigma = coef[1] / 1.5;
            double dispersion = 0.0;
            // The coefficients are passed in reverse order, coef[4] first, with coef[0] given
            // twice (the second time as coef[0] + 0.0). The dispersion value returned by ref is
            // not read afterwards.
            processing.pic2data3(x, ref data, coef[4], coef[3], coef[2], coef[1], coef[0], 0.0, coef[0] + 0.0, sigma, this.radioInterpolSpline.Checked, ref dispersion);
            this.Clear_Header_Profil();
            // The result is a [2, n] array: row 0 holds the x values and row 1 the intensities, so
            // Length/2 is the new point count.
            length = data.Length / 2;
            double dHeaderCRVAL1_Profil = data[0, 0];
            // The header gets the first x value as its start and the gap between the first two x
            // values as its step. For example, x values 4000.0 and 4000.5 give start 4000.0 and
            // step 0.5. This needs at least two points.
            double dispersion_profil = data[0, 1] - data[0, 0];
            this.Set_Header_Dialog_From_DAT(length, dHeaderCRVAL1_Profil, dispersion_profil, "");
            this.m_profilWidth = length;
            // All three profile buffers are reallocated at the new length, so they stay the same
            // size as profil_courant.
            this.profil_courant = new double[length, 2];
            this.profil_courant_copie = new double[length, 2];
            this.profil_courant_copie2 = new double[length];
            // The water and ratio profiles are emptied to 0x0. A later ratio commit therefore sees
            // a row count of 0 and skips copying until a new ratio profile is built.
            this.profil_H2O = new double[0, 0];
            this.profil_ratio = new double[0, 0];
            for (int j = 0; j < length; j++)
            {
                this.profil_courant[j, 0] = data[0, j];
                this.profil_courant[j, 1] = data[1, j];
                this.profil_courant_copie[j, 0] = this.profil_courant[j, 0];
                this.profil_courant_copie[j, 1] = this.profil_courant[j, 1];
                this.profil_courant_copie2[j] = this.profil_courant[j, 1];
            }
            // The scale is the panel width divided by the profile width, capped at 1 so a short
            // profile is never stretched. For example, panel 800 and profile 500 give 1.6, capped
            // to 1.0.
            this.m_scale_profil = (double)this.m_panWidthNorm / this.m_profilWidth;
            if (this.m_scale_profil > 1.0)
            {
                this.m_scale_profil = 1.0;
            }
            // The scroll bar is hidden when the profile fits in the panel width divided by the
            // scale. With the numbers above, 800/1.0 = 800 >= 500, so it is hidden. It is shown
            // only when the profile is wider, and then it restarts at 0.
            if (this.m_profilWidth <= (((double)this.m_panWidthNorm) / this.m_scale_profil))
            {
                this.hScrollNorm.Visible = false;
            }
            else
            {
                this.hScrollNorm.Visible = true;
                this.hScrollNorm.Value = 0;
            }
            // Resets the view to the first sample with the first zoom entry and a single curve,
            // then requests a repaint of the plot.
            this.m_profil_x0 = 0;
            this.comboZoom.Enabled = true;
            this.comboZoom.SelectedIndex = 0;
            this.m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();
        }

        /// <summary>
        /// Writes the five coefficient strings A0_str to A4_str from the dispersion panel, one per
        /// line in that order, to a user-chosen .lst file. LoadPolynom reads this layout back. Any
        /// I/O error is shown in a message box instead of being thrown.
        /// </summary>
        public void SavePolynom()
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                if (Global.LANGUE == "FR")
                {
                    dialog.Filter = "Fichier LST (*.lst)|*.lst";
                }
                else
                {
                    dialog.Filter = "LST file (*.lst)|*.lst";
                }
                // With CheckFileExists off, a new file name can be typed and accepted.
                dialog.CheckFileExists = false;
                string str = "";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // If the dialog returns OK with an empty name, str stays "". The StreamWriter
                    // constructor then throws, and the catch below reports it.
                    if (dialog.FileName.Length > 0)
                    {
                        str = dialog.FileName;
                    }
                }
                else
                {
                    return;
                }
                // StreamWriter(string) creates the file or overwrites an existing one; it does not
                // append.
                StreamWriter writer = new StreamWriter(str);
                // The values are written exactly as the panel holds them, without parsing, so any
                // text in the field goes into the file.
                string str2 = this.frm_dispersion.A0_str;
                writer.WriteLine(str2);
                str2 = this.frm_dispersion.A1_str;
                writer.WriteLine(str2);
                str2 = this.frm_dispersion.A2_str;
                writer.WriteLine(str2);
                str2 = this.frm_dispersion.A3_str;
                writer.WriteLine(str2);
                str2 = this.frm_dispersion.A4_str;
                writer.WriteLine(str2);
                writer.Flush();
                writer.Close();
            }
            catch (Exception exception)
            {
                MessageBox.Show("Erreur : " + exception.Message);
            }
        }

        /// <summary>
        /// Writes thirteen lines of the form "lambda position", taken from the dispersion panel's
        /// Lambda1..13 and Pos_str1..13 in order. LoadDispersionLineList reads this layout back.
        /// </summary>
        public void SaveDispersionLineList()
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                if (Global.LANGUE == "FR")
                {
                    dialog.Filter = "Fichier LST (*.lst)|*.lst";
                }
                else
                {
                    dialog.Filter = "LST file (*.lst)|*.lst";
                }
                dialog.CheckFileExists = false;
                string str = "";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    if (dialog.FileName.Length > 0)
                    {
                        str = dialog.FileName;
                    }
                }
                else
                {
                    return;
                }
                StreamWriter writer = new StreamWriter(str);
                string lambda1 = this.frm_dispersion.Lambda1;
                string str3 = this.frm_dispersion.Pos_str1;
                // An empty lambda is written as "NA NA", so that line still has the two tokens
                // LoadDispersionLineList requires. The position is replaced too, whatever it held.
                if (lambda1.Length == 0)
                {
                    lambda1 = "NA";
                    str3 = "NA";
                }
                string str4 = lambda1 + " " + str3;
                writer.WriteLine(str4);
                lambda1 = this.frm_dispersion.Lambda2;
                str3 = this.frm_dispersion.Pos_str2;
                if (lambda1.Length == 0)
                {
                    lambda1 = "NA";
                    str3 = "NA";
                }
                str4 = lambda1 + " " + str3;
                writer.WriteLine(str4);
                lambda1 = this.frm_dispersion.Lambda3;
                str3 = this.frm_dispersion.Pos_str3;
                if (lambda1.Length == 0)
                {
                    lambda1 = "NA";
                    str3 = "NA";
                }
                str4 = lambda1 + " " + str3;
                writer.WriteLine(str4);
                lambda1 = this.frm_dispersion.Lambda4;
                str3 = this.frm_dispersion.Pos_str4;
                if (lambda1.Length == 0)
                {
                    lambda1 = "NA";
                    str3 = "NA";
                }
                str4 = lambda1 + " " + str3;
                writer.WriteLine(str4);
                lambda1 = this.frm_dispersion.Lambda5;
                str3 = this.frm_dispersion.Pos_str5;
                if (lambda1.Length == 0)
                {
                    lambda1 = "NA";
                    str3 = "NA";
                }
                str4 = lambda1 + " " + str3;
                writer.WriteLine(str4);
                lambda1 = this.frm_dispersion.Lambda6;
                str3 = this.frm_dispersion.Pos_str6;
                if (lambda1.Length == 0)
                {
                    lambda1 = "NA";
                    str3 = "NA";
                }
                str4 = lambda1 + " " + str3;
                writer.WriteLine(str4);
                lambda1 = this.frm_dispersion.Lambda7;
                str3 = this.frm_dispersion.Pos_str7;
                if (lambda1.Length == 0)
                {
                    lambda1 = "NA";
                    str3 = "NA";
                }
                str4 = lambda1 + " " + str3;
                writer.WriteLine(str4);
                lambda1 = this.frm_dispersion.Lambda8;
                str3 = this.frm_dispersion.Pos_str8;
                if (lambda1.Length == 0)
                {
                    lambda1 = "NA";
                    str3 = "NA";
                }
                str4 = lambda1 + " " + str3;
                writer.WriteLine(str4);
                lambda1 = this.frm_dispersion.Lambda9;
                str3 = this.frm_dispersion.Pos_str9;
                if (lambda1.Length == 0)
                {
                    lambda1 = "NA";
                    str3 = "NA";
                }
                str4 = lambda1 + " " + str3;
                writer.WriteLine(str4);
                lambda1 = this.frm_dispersion.Lambda10;
                str3 = this.frm_dispersion.Pos_str10;
                if (lambda1.Length == 0)
                {
                    lambda1 = "NA";
                    str3 = "NA";
                }
                str4 = lambda1 + " " + str3;
                writer.WriteLine(str4);
                lambda1 = this.frm_dispersion.Lambda11;
                str3 = this.frm_dispersion.Pos_str11;
                if (lambda1.Length == 0)
                {
                    lambda1 = "NA";
                    str3 = "NA";
                }
                str4 = lambda1 + " " + str3;
                writer.WriteLine(str4);
                lambda1 = this.frm_dispersion.Lambda12;
                str3 = this.frm_dispersion.Pos_str12;
                if (lambda1.Length == 0)
                {
                    lambda1 = "NA";
                    str3 = "NA";
                }
                str4 = lambda1 + " " + str3;
                writer.WriteLine(str4);
                lambda1 = this.frm_dispersion.Lambda13;
                str3 = this.frm_dispersion.Pos_str13;
                if (lambda1.Length == 0)
                {
                    lambda1 = "NA";
                    str3 = "NA";
                }
                str4 = lambda1 + " " + str3;
                writer.WriteLine(str4);
                // Flush then Close writes all buffered lines before the file is released.
                writer.Flush();
                writer.Close();
            }
            catch (Exception exception)
            {
                MessageBox.Show("Erreur : " + exception.Message);
            }
        }

        /// <summary>
        /// Reads up to five coefficients from a .lst file into A0_str..A4_str of the dispersion
        /// panel, in line order. It takes two passes: the first counts non-blank lines, and the
        /// second checks and assigns them.
        /// </summary>
        public void LoadPolynom()
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                if (Global.LANGUE == "FR")
                {
                    dialog.Filter = "Fichier LST (*.lst)|*.lst";
                }
                else
                {
                    dialog.Filter = "LST file (*.lst)|*.lst";
                }
                dialog.CheckFileExists = false;
                string path = "";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    if (dialog.FileName.Length > 0)
                    {
                        path = dialog.FileName;
                    }
                }
                else
                {
                    return;
                }
                StreamReader reader = new StreamReader(path);
                int num = 0;
                string input;
                // First pass: only lines that are non-blank after trimming are counted, so blank
                // lines anywhere in the file are ignored.
                while (true)
                {
                    input = reader.ReadLine();
                    if (input == null)
                    {
                        break;
                    }
                    input = input.Trim();
                    if (input.Length != 0)
                    {
                        num++;
                    }
                }
                reader.Close();
                reader.Dispose();
                // Rejects a file with no non-blank lines or more than five before assigning
                // anything. A file with fewer than five lines is accepted, and coefficients after
                // the last line keep their previous values.
                if (num == 0)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Le fichier " + path + " est vide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        MessageBox.Show("The file " + path + " is empty.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                else if (num > 5)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Le fichier " + path + " n'est pas compatible (trop de lignes).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        MessageBox.Show("The file " + path + " is not compatible (too many lines).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                else
                {
                    string[] strArray;
                    // Tokens may be separated by spaces or tabs, and empty entries are dropped, so
                    // runs of whitespace count as one separator.
                    char[] separator = new char[] { ' ', '\t' };
                    // Second pass: the file is reopened from the start because the first reader
                    // was already closed at end of file.
                    reader = new StreamReader(path);
                    num = 0;
                    while (true)
                    {
                        input = reader.ReadLine();
                        if (input == null)
                        {
                            break;
                        }
                        input = input.Trim();
                        if (input.Length != 0)
                        {
                            strArray = input.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                            // Each line must hold exactly one token. On the first bad line the
                            // method stops, but lines before it have already been written to the
                            // panel.
                            if (strArray.Length != 1)
                            {
                                if (Global.LANGUE == "FR")
                                {
                                    MessageBox.Show("Le nombre de colonnes est différent de l'unité \r\ndans la ligne : " + input + "\r\ndu fichier : " + path, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                else
                                {
                                    MessageBox.Show("The number of colum is different to unity \r\ndat the line: " + input + "\r\nof file: " + path, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                reader.Close();
                                reader.Dispose();
                                return;
                            }
                            string str2 = strArray[0].Trim();
                            // NA, as written for an empty value, loads as "0", so that coefficient
                            // becomes zero.
                            if (str2 == "NA")
                            {
                                str2 = "0";
                            }
                            // num counts accepted lines, so the first line fills A0_str, the
                            // second A1_str, and so on.
                            num++;
                            if (num == 1)
                            {
                                this.frm_dispersion.A0_str = str2;
                            }
                            else if (num == 2)
                            {
                                this.frm_dispersion.A1_str = str2;
                            }
                            else if (num == 3)
                            {
                                this.frm_dispersion.A2_str = str2;
                            }
                            else if (num == 4)
                            {
                                this.frm_dispersion.A3_str = str2;
                            }
                            else if (num == 5)
                            {
                                this.frm_dispersion.A4_str = str2;
                            }
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show("Erreur : " + exception.Message);
            }
        }

        /// <summary>
        /// Reads up to thirteen "lambda position" pairs into Lambda1..13 and Pos_str1..13 of the
        /// dispersion panel, in line order. It makes the same two passes as LoadPolynom: count,
        /// then check and assign.
        /// </summary>
        public void LoadDispersionLineList()
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                if (Global.LANGUE == "FR")
                {
                    dialog.Filter = "Fichier LST (*.lst)|*.lst";
                }
                else
                {
                    dialog.Filter = "LST file (*.lst)|*.lst";
                }
                dialog.CheckFileExists = false;
                string path = "";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    if (dialog.FileName.Length > 0)
                    {
                        path = dialog.FileName;
                    }
                }
                else
                {
                    return;
                }
                StreamReader reader = new StreamReader(path);
                int num = 0;
                string input;
                while (true)
                {
                    input = reader.ReadLine();
                    if (input == null)
                    {
                        break;
                    }
                    input = input.Trim();
                    if (input.Length != 0)
                    {
                        num++;
                    }
                }
                reader.Close();
                reader.Dispose();
                // Rejects an empty file or one with more than thirteen non-blank lines. With fewer
                // lines, the later entries keep their previous values.
                if (num == 0)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Le fichier " + path + " est vide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        MessageBox.Show("The file " + path + " is empty.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                else if (num > 13)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Le fichier " + path + " n'est pas compatible (trop de lignes).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        MessageBox.Show("The file " + path + " is not compatible (too many lines).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                else
                {
                    string[] strArray;
                    char[] separator = new char[] { ' ', '\t' };
                    reader = new StreamReader(path);
                    num = 0;
                    while (true)
                    {
                        input = reader.ReadLine();
                        if (input == null)
                        {
                            break;
                        }
                        input = input.Trim();
                        if (input.Length != 0)
                        {
                            strArray = input.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                            // Each line needs exactly two tokens; the first line that breaks this
                            // rule aborts loading, and earlier entries stay assigned.
                            if (strArray.Length != 2)
                            {
                                if (Global.LANGUE == "FR")
                                {
                                    MessageBox.Show("Le nombre de colonnes est différent de 2 \r\ndans la ligne : " + input + "\r\ndu fichier : " + path, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                else
                                {
                                    MessageBox.Show("The number of colum is different to 2 \r\ndat the line: " + input + "\r\nof file: " + path, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                reader.Close();
                                reader.Dispose();
                                return;
                            }
                            string str2 = strArray[0].Trim();
                            string str3 = strArray[1].Trim();
                            // NA becomes an empty string for each column on its own. A saved "NA
                            // NA" line therefore reloads as an empty lambda and an empty position,
                            // the reverse of SaveDispersionLineList.
                            if (str2 == "NA")
                            {
                                str2 = "";
                            }
                            if (str3 == "NA")
                            {
                                str3 = "";
                            }
                            // num counts accepted pairs and selects which of the thirteen slots
                            // receives this pair.
                            num++;
                            if (num == 1)
                            {
                                this.frm_dispersion.Lambda1 = str2;
                                this.frm_dispersion.Pos_str1 = str3;
                            }
                            else if (num == 2)
                            {
                                this.frm_dispersion.Lambda2 = str2;
                                this.frm_dispersion.Pos_str2 = str3;
                            }
                            else if (num == 3)
                            {
                                this.frm_dispersion.Lambda3 = str2;
                                this.frm_dispersion.Pos_str3 = str3;
                            }
                            else if (num == 4)
                            {
                                this.frm_dispersion.Lambda4 = str2;
                                this.frm_dispersion.Pos_str4 = str3;
                            }
                            else if (num == 5)
                            {
                                this.frm_dispersion.Lambda5 = str2;
                                this.frm_dispersion.Pos_str5 = str3;
                            }
                            else if (num == 6)
                            {
                                this.frm_dispersion.Lambda6 = str2;
                                this.frm_dispersion.Pos_str6 = str3;
                            }
                            else if (num == 7)
                            {
                                this.frm_dispersion.Lambda7 = str2;
                                this.frm_dispersion.Pos_str7 = str3;
                            }
                            else if (num == 8)
                            {
                                this.frm_dispersion.Lambda8 = str2;
                                this.frm_dispersion.Pos_str8 = str3;
                            }
                            else if (num == 9)
                            {
                                this.frm_dispersion.Lambda9 = str2;
                                this.frm_dispersion.Pos_str9 = str3;
                            }
                            else if (num == 10)
                            {
                                this.frm_dispersion.Lambda10 = str2;
                                this.frm_dispersion.Pos_str10 = str3;
                            }
                            else if (num == 11)
                            {
                                this.frm_dispersion.Lambda11 = str2;
                                this.frm_dispersion.Pos_str11 = str3;
                            }
                            else if (num == 12)
                            {
                                this.frm_dispersion.Lambda12 = str2;
                                this.frm_dispersion.Pos_str12 = str3;
                            }
                            else if (num == 13)
                            {
                                this.frm_dispersion.Lambda13 = str2;
                                this.frm_dispersion.Pos_str13 = str3;
                            }
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show("Erreur : " + exception.Message);
            }
        }

        /// <summary>
        /// Checks the inputs for ComputeMirror and then runs it: the working directory, the base
        /// input name, the output name and the image count. It confirms the input FITS files exist
        /// and passes an orientation code from the radio buttons. The related batch buttons are
        /// disabled while it runs.
        /// </summary>
        private void btnGoPermut_Click(object sender, EventArgs e)
        {
            try
            {
                string str = this.txtPath.Text.Trim();
                if (str == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                }
                else
                {
                    if (str.Substring(str.Length - 1, 1) != @"\")
                    {
                        str = str + @"\";
                    }
                    // Both names are joined to the working directory. ComputeMirror receives the
                    // base name without extension or index and the full output name.
                    string path = str + this.txtGenPermut.Text.Trim();
                    string autoBackFileName = str + this.txtOutPermut.Text.Trim();
                    int result = 0;
                    // The count must parse as an integer; zero and negative values are accepted
                    // and mean a single file with no index.
                    if (!int.TryParse(this.txtNbPermut.Text, out result))
                    {
                        MessageBox.Show("ERREUR : nombre d'images incorrect");
                    }
                    else
                    {
                        string str4;
                        // For count N >= 1, every file base1..baseN plus the Global.FITS extension
                        // must exist. For example, base "img" and N = 3 check img1, img2 and img3.
                        // The first missing file stops the method.
                        if (result >= 1)
                        {
                            for (int i = 1; i <= result; i++)
                            {
                                str4 = str + this.txtGenPermut.Text.Trim() + i.ToString() + Global.FITS;
                                if (!System.IO.File.Exists(str4))
                                {
                                    MessageBox.Show("Le fichier " + str4 + " est introuvable", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // With count <= 0, only the unnumbered base name plus the extension is
                            // checked.
                            str4 = str + this.txtGenPermut.Text.Trim() + Global.FITS;
                            if (!System.IO.File.Exists(str4))
                            {
                                MessageBox.Show("Le fichier " + str4 + " est introuvable", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                return;
                            }
                        }
                        // Orientation code: 0 for horizontal, 1 for vertical, and 2 when neither
                        // of those radio buttons is checked.
                        int num3 = 0;
                        if (this.radioHorizontal.Checked)
                        {
                            num3 = 0;
                        }
                        else if (this.radioVertical.Checked)
                        {
                            num3 = 1;
                        }
                        else
                        {
                            num3 = 2;
                        }
                        Processing processing = new Processing();
                        // The batch buttons are disabled around the call and enabled again
                        // afterwards; the catch block enables them too, so an exception does not
                        // leave them disabled.
                        this.btnSomme2DGo.Enabled = false;
                        this.btnCosmicGo.Enabled = false;
                        this.btnConstanteGo.Enabled = false;
                        this.btnGo32To16.Enabled = false;
                        this.btnDivGo.Enabled = false;
                        this.btnGoPermut.Enabled = false;
                        this.txt_Cosme_Go.Enabled = false;
                        this.btn2DSoustraireGo_bis.Enabled = false;
                        // header_2D_courant is passed by ref, so ComputeMirror can replace the
                        // form's current 2D header.
                        processing.ComputeMirror(path, autoBackFileName, result, num3, ref this.header_2D_courant, this.txtOutInfo5);
                        this.btnSomme2DGo.Enabled = true;
                        this.btnCosmicGo.Enabled = true;
                        this.btnConstanteGo.Enabled = true;
                        this.btnGo32To16.Enabled = true;
                        this.btnDivGo.Enabled = true;
                        this.btnGoPermut.Enabled = true;
                        this.txt_Cosme_Go.Enabled = true;
                        this.btn2DSoustraireGo_bis.Enabled = true;
                    }
                }
            }
            catch (Exception exception)
            {
                // Concatenating the exception object itself shows its full ToString text,
                // including the stack trace, not just Message.
                MessageBox.Show("Erreur : " + exception);
                this.btnSomme2DGo.Enabled = true;
                this.btnCosmicGo.Enabled = true;
                this.btnConstanteGo.Enabled = true;
                this.btnGo32To16.Enabled = true;
                this.btnDivGo.Enabled = true;
                this.btnGoPermut.Enabled = true;
                this.txt_Cosme_Go.Enabled = true;
                this.btn2DSoustraireGo_bis.Enabled = true;
            }
        }

        /// <summary>
        /// Checks a coefficient and calls Spectro.MultSpectre with the working directory, input
        /// name, coefficient and output name. It disables the related spectrum buttons around the
        /// call.
        /// </summary>
        private void btnMult_Click(object sender, EventArgs e)
        {
            try
            {
                string str = this.txtPath.Text.Trim();
                if (str == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                }
                else
                {
                    if (str.Substring(str.Length - 1, 1) != @"\")
                    {
                        str = str + @"\";
                    }
                    // Unlike the path, these names are passed without trimming, so any spaces
                    // around them reach MultSpectre.
                    string strIn = this.txtMultIn.Text;
                    string strOut = this.txtMultOut.Text;
                    double result = 0.0;
                    // double.TryParse follows the current culture, so the decimal separator
                    // expected here depends on system settings.
                    if (!double.TryParse(this.txtMultValue.Text, out result))
                    {
                        MessageBox.Show("Le coefficient n'est pas valable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        Spectro spectro = new Spectro();
                        // btnGoPermut is also locked here, so the mirror and multiply operations
                        // cannot start together from these buttons.
                        this.btnAdd.Enabled = false;
                        this.btnAdd2.Enabled = false;
                        this.btnMult.Enabled = false;
                        this.btnSommeGo.Enabled = false;
                        this.btnBin.Enabled = false;
                        this.btnGoPermut.Enabled = false;
                        spectro.MultSpectre(str, strIn, result, strOut, this.txtOutInfo2);
                        this.btnAdd.Enabled = true;
                        this.btnAdd2.Enabled = true;
                        this.btnMult.Enabled = true;
                        this.btnSommeGo.Enabled = true;
                        this.btnBin.Enabled = true;
                        this.btnGoPermut.Enabled = true;
                    }
                }
            }
            catch (Exception exception)
            {
                // The catch enables the same six buttons again, so an exception from MultSpectre
                // does not leave them disabled.
                MessageBox.Show("Erreur : " + exception);
                this.btnAdd.Enabled = true;
                this.btnAdd2.Enabled = true;
                this.btnMult.Enabled = true;
                this.btnSommeGo.Enabled = true;
                this.btnBin.Enabled = true;
                this.btnGoPermut.Enabled = true;
            }
        }

        /// <summary>
        /// Toggles the ratio panel based on showStateRatio. Opening shows frm_ratio and locks the
        /// profile buttons, including btn_Dispersion. Closing copies the ratio result into the
        /// current profile if the panel asks for it and the row counts match, refreshes both backup
        /// copies, and repaints.
        /// </summary>
        private void btn_Ratio_Click(object sender, EventArgs e)
        {
            // Opening branch: the button becomes a red localized close button; btn_Ratio itself
            // stays enabled so it can close the panel.
            if (!this.showStateRatio)
            {
                if (Global.LANGUE == "FR")
                {
                    this.btn_Ratio.Text = "Fermer";
                }
                else
                {
                    this.btn_Ratio.Text = "Close";
                }
                this.btn_Ratio.ForeColor = Color.Red;
                this.frm_ratio.Show();
                this.picPlot3.Focus();
                this.btnSaveProfil.Enabled = false;
                this.btn_Decouper.Enabled = false;
                this.btn_Dispersion.Enabled = false;
                this.btn_Reponse.Enabled = false;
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
            }
            else
            {
                if (Global.LANGUE == "FR")
                {
                    this.btn_Ratio.Text = "Comparer";
                }
                else
                {
                    this.btn_Ratio.Text = "Compare";
                }
                this.btn_Ratio.ForeColor = Color.Black;
                this.frm_ratio.Hide();
                // Row count of the current profile; it must match profil_ratio before any values
                // are copied.
                int length = this.profil_courant.GetLength(0);
                // Only the intensity column is replaced, and the x values are kept. A size
                // mismatch skips the copy without a message. For example, after MakePic2Data
                // empties profil_ratio to 0x0, a 1000-row profile gives 0 != 1000, so nothing is
                // copied.
                if (this.frm_ratio.CheckRatio && (length == this.profil_ratio.GetLength(0)))
                {
                    for (int i = 0; i < length; i++)
                    {
                        this.profil_courant[i, 1] = this.profil_ratio[i, 1];
                    }
                }
                if (this.profil_courant != null)
                {
                    // Rewrites both backups from the current profile, so the committed state
                    // becomes the base that CancelRatio restores later. The backups must have at
                    // least as many rows as profil_courant.
                    for (int j = 0; j < length; j++)
                    {
                        this.profil_courant_copie[j, 0] = this.profil_courant[j, 0];
                        this.profil_courant_copie[j, 1] = this.profil_courant[j, 1];
                        this.profil_courant_copie2[j] = this.profil_courant[j, 1];
                    }
                }
                // A single curve is plotted again and the plot is repainted to show the result.
                this.m_nb_graph_to_plot = 1;
                this.picPlot3.Invalidate();
                this.btnSaveProfil.Enabled = true;
                this.btn_Decouper.Enabled = true;
                this.btn_Dispersion.Enabled = true;
                this.btn_Reponse.Enabled = true;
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
            }
            // The flag is inverted after either branch, so it stays in step with whether frm_ratio
            // is visible.
            this.showStateRatio = !this.showStateRatio;
        }

        /// <summary>
        /// Commits and closes the ratio panel. It applies the same copy and backup refresh as the
        /// close branch of btn_Ratio_Click, then unlocks the profile buttons.
        /// </summary>
        public void OKRatio()
        {
            if (Global.LANGUE == "FR")
            {
                this.btn_Ratio.Text = "Comparer";
            }
            else
            {
                this.btn_Ratio.Text = "Compare";
            }
            this.btn_Ratio.ForeColor = Color.Black;
            this.frm_ratio.Hide();
            int length = this.profil_courant.GetLength(0);
            // The same size rule applies: the ratio intensities are copied only when the panel's
            // CheckRatio is set and the row counts are equal.
            if (this.frm_ratio.CheckRatio && (length == this.profil_ratio.GetLength(0)))
            {
                for (int i = 0; i < length; i++)
                {
                    this.profil_courant[i, 1] = this.profil_ratio[i, 1];
                }
            }
            if (this.profil_courant != null)
            {
                for (int j = 0; j < length; j++)
                {
                    this.profil_courant_copie[j, 0] = this.profil_courant[j, 0];
                    this.profil_courant_copie[j, 1] = this.profil_courant[j, 1];
                    this.profil_courant_copie2[j] = this.profil_courant[j, 1];
                }
            }
            this.m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();
            this.btnSaveProfil.Enabled = true;
            this.btn_Decouper.Enabled = true;
            this.btn_Normalisation.Enabled = true;
            this.btn_Normalisation2.Enabled = true;
            this.btn_Filtrage.Enabled = true;
            this.btn_Shift.Enabled = true;
            this.btn_H2O.Enabled = true;
            this.btn_Dispersion.Enabled = true;
            this.btn_Reponse.Enabled = true;
            this.btn_FWHM.Enabled = true;
            this.btn_Math.Enabled = true;
            // Unlike the toggle's close branch, this also enables btn_Ratio itself, since the
            // panel may be closed from this method whatever state the button was left in.
            this.btn_Ratio.Enabled = true;
            this.btn_Editer.Enabled = true;
            this.btn_DisplayDataBase.Enabled = true;
            this.BtnCopier.Enabled = true;
            // The flag is set to false rather than inverted, so a call leaves it closed whatever
            // its earlier value was.
            this.showStateRatio = false;
        }

        /// <summary>
        /// Closes the ratio panel without committing. It restores the intensity column of
        /// profil_courant from profil_courant_copie, so values written there since the last backup
        /// refresh are discarded, then repaints and unlocks the buttons.
        /// </summary>
        public void CancelRatio()
        {
            if (Global.LANGUE == "FR")
            {
                this.btn_Ratio.Text = "Comparer";
            }
            else
            {
                this.btn_Ratio.Text = "Compare";
            }
            this.btn_Ratio.ForeColor = Color.Black;
            this.frm_ratio.Hide();
            int length = this.profil_courant.GetLength(0);
            // Only column 1 is restored and the x column is left as it is. profil_courant_copie
            // must have at least as many rows as profil_courant.
            for (int i = 0; i < length; i++)
            {
                this.profil_courant[i, 1] = this.profil_courant_copie[i, 1];
            }
            this.m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();
            this.btnSaveProfil.Enabled = true;
            this.btn_Decouper.Enabled = true;
            this.btn_Normalisation.Enabled = true;
            this.btn_Normalisation2.Enabled = true;
            this.btn_Filtrage.Enabled = true;
            this.btn_Shift.Enabled = true;
            this.btn_H2O.Enabled = true;
            this.btn_Dispersion.Enabled = true;
            this.btn_Reponse.Enabled = true;
            this.btn_FWHM.Enabled = true;
            this.btn_Math.Enabled = true;
            this.btn_Ratio.Enabled = true;
            this.btn_Editer.Enabled = true;
            this.btn_DisplayDataBase.Enabled = true;
            this.BtnCopier.Enabled = true;
            // As in OKRatio, the flag is set to false directly, so it ends up closed however the
            // panel was opened.
            this.showStateRatio = false;
        }
    }
}
