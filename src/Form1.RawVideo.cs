/*
 * These are the event handlers for one part of the main form. Four double-click handlers reset the
 * display thresholds from the loaded image's maximum, move the sliders to match and redraw
 * picDisplay. The exoplanet buttons read numbers with LitReel, lock the exoplanet controls and
 * hand the values to Exoplanete for radial velocity, period search or ephemeris output. The
 * raw-camera, CFA and SER buttons take the working folder from txtPath, add a trailing backslash,
 * and pass file names and header_2D_courant to FileIO. They all share buffer_display, m_bmpBuffer,
 * header_2D_courant and the txtOut100/txtOut101 log boxes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Data;

namespace dalsavan {
    public partial class Form1 : System.Windows.Forms.Form {

        /// <summary>
        /// Double-clicking this label sets the top of the display range to two thirds of the image
        /// maximum, counted above the lower bound typed in txtRangeMin. It then moves the sliders
        /// and redraws. Nothing happens until an image is loaded into buffer_display.pic. For
        /// example, with max 3000 and seuil_bas 100, cutsh is 2000, sh is 2100 and sb is 100.
        /// </summary>
        void label_seuil_haut_DoubleClick(object sender, EventArgs e) {
            if (this.buffer_display.pic != null) {
                Processing traitement = new Processing();
                int max = 0;
                // GetMax writes the image maximum into max by ref, so the starting 0 is only what
                // max holds before that call.
                traitement.GetMax(this.buffer_display, ref max);

                int seuil_haut;
                // Both range fields are parsed before anything else changes. A bad entry leaves
                // the thresholds, labels and sliders as they were.
                if (!int.TryParse(txtRangeMax.Text, out seuil_haut)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Seuils de visualisation : borne supérieure incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                        MessageBox.Show("Visualisation thershold: hi value not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                int seuil_bas;
                if (!int.TryParse(txtRangeMin.Text, out seuil_bas)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Seuils de visualisation : borne inférieure incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                        MessageBox.Show("Visualisation thershold: lo value not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // Dividing by 1.5 and casting to int truncates. max 1000 gives 666.67, which
                // becomes 666.
                int cutsh = (int)(max / 1.5);
                // valeurs réelles de sh et sb
                this.buffer_display.sh = cutsh + seuil_bas;
                this.buffer_display.sb = seuil_bas;
                // The labels show the values just stored in buffer_display. Double-clicking a
                // label makes its handler recompute them.
                this.lblDispSh.Text = this.buffer_display.sh.ToString();
                this.lblDispSb.Text = this.buffer_display.sb.ToString();

                // n is the width of the typed range and is the divisor below. When it is 0 the
                // handler stops, but sh, sb and the labels have already been changed and the image
                // is not redrawn.
                int n = seuil_haut - seuil_bas;
                if (n == 0)
                    return;
                // cutsh is scaled from image units into slider units over the range width. With
                // Maximum 1000, cutsh 2000 and n 4000, v is 500.
                int v = (int)((double)cutsh * trackBarSh.Maximum / n);
                // A result beyond the slider's end, such as cutsh 2000 with n 1000 and Maximum
                // 1000 giving 2000, ends the handler without moving the sliders or redrawing.
                if (v <= trackBarSh.Maximum) {
                    trackBarSh.Value = v;
                    // The low slider goes back to 0 along with sb being set to the lower bound of
                    // the range.
                    trackBarSb.Value = 0;
                }
                else
                    return;

                // These defaults reach Display only when the rainbow box is unchecked. When it is
                // checked, both values must parse from the text boxes.
                Double lambda1, lambda2;
                lambda1 = 3600;
                lambda2 = 7600;   // mets n'importe quoi...

                if (chkRainbow.Checked) {
                    // il faut que lambda 1 et 2 soient correctes
                    if (double.TryParse(txtRainbowLambda1.Text, out lambda1) == false) {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Borne lambda1 incorrecte (affichage arc-en-ciel).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else
                            MessageBox.Show("Invalid lambda1 (rainbow display).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // Leaving here skips the redraw, although the thresholds and sliders have
                        // already been updated above.
                        return;
                    }
                    if (double.TryParse(txtRainbowLambda2.Text, out lambda2) == false) {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Borne lambda2 incorrecte (affichage arc-en-ciel).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else
                            MessageBox.Show("Invalid lambda2 (rainbow display).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }

                // affichage
                Visu visualisation = new Visu();
                // Display is given the current m_bmpBuffer, and its return value replaces it.
                // Invalidate then asks picDisplay to repaint with the result.
                m_bmpBuffer = visualisation.Display(this.buffer_display, m_bmpBuffer, picDisplay, this.chkRainbow.Checked, lambda1, lambda2);
                picDisplay.Invalidate();
            }
        }
        /// <summary>
        /// This follows the same steps as the handler above, with the same 1.5 divisor, so
        /// double-clicking either threshold label gives the same result.
        /// </summary>
        void label_seuil_bas_DoubleClick(object sender, EventArgs e) {
            if (this.buffer_display.pic != null) {
                Processing traitement = new Processing();
                int max = 0;
                traitement.GetMax(this.buffer_display, ref max);

                int seuil_haut;
                if (!int.TryParse(txtRangeMax.Text, out seuil_haut)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Seuils de visualisation : borne supérieure incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                        MessageBox.Show("Visualisation thershold: hi value not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                int seuil_bas;
                if (!int.TryParse(txtRangeMin.Text, out seuil_bas)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Seuils de visualisation : borne inférieure incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                        MessageBox.Show("Visualisation thershold: lo value not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // With max 3000 this gives cutsh 2000. sh is then 2000 plus the lower bound.
                int cutsh = (int)(max / 1.5);
                // valeurs réelles de sh et sb
                this.buffer_display.sh = cutsh + seuil_bas;
                this.buffer_display.sb = seuil_bas;
                this.lblDispSh.Text = this.buffer_display.sh.ToString();
                this.lblDispSb.Text = this.buffer_display.sb.ToString();

                int n = seuil_haut - seuil_bas;
                if (n == 0)
                    return;
                // The same scaling applies here: cutsh 2000 over range width 4000 with Maximum
                // 1000 puts the high slider at 500.
                int v = (int)((double)cutsh * trackBarSh.Maximum / n);
                if (v <= trackBarSh.Maximum) {
                    trackBarSh.Value = v;
                    trackBarSb.Value = 0;
                }
                else
                    return;

                Double lambda1, lambda2;
                lambda1 = 3600;
                lambda2 = 7600;   // mets n'importe quoi...

                if (chkRainbow.Checked) {
                    // il faut que lambda 1 et 2 soient correctes
                    if (double.TryParse(txtRainbowLambda1.Text, out lambda1) == false) {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Borne lambda1 incorrecte (affichage arc-en-ciel).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else
                            MessageBox.Show("Invalid lambda1 (rainbow display).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    if (double.TryParse(txtRainbowLambda2.Text, out lambda2) == false) {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Borne lambda2 incorrecte (affichage arc-en-ciel).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else
                            MessageBox.Show("Invalid lambda2 (rainbow display).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }

                // affichage
                Visu visualisation = new Visu();
                m_bmpBuffer = visualisation.Display(this.buffer_display, m_bmpBuffer, picDisplay, this.chkRainbow.Checked, lambda1, lambda2);
                picDisplay.Invalidate();
            }
        }
        /// <summary>
        /// This uses the same sequence as the label handlers but puts the top at half the maximum.
        /// With max 3000 and seuil_bas 100, cutsh is 1500 and sh is 1600.
        /// </summary>
        void lblDispSh_DoubleClick(object sender, EventArgs e) {
            if (this.buffer_display.pic != null) {
                Processing traitement = new Processing();
                int max = 0;
                traitement.GetMax(this.buffer_display, ref max);

                int seuil_haut;
                if (!int.TryParse(txtRangeMax.Text, out seuil_haut)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Seuils de visualisation : borne supérieure incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                        MessageBox.Show("Visualisation thershold: hi value not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                int seuil_bas;
                if (!int.TryParse(txtRangeMin.Text, out seuil_bas)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Seuils de visualisation : borne inférieure incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                        MessageBox.Show("Visualisation thershold: lo value not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // Dividing by 2.0 and truncating turns an odd max such as 3001 into 1500.
                int cutsh = (int)(max / 2.0);
                // valeurs réelles de sh et sb
                this.buffer_display.sh = cutsh + seuil_bas;
                this.buffer_display.sb = seuil_bas;
                this.lblDispSh.Text = this.buffer_display.sh.ToString();
                this.lblDispSb.Text = this.buffer_display.sb.ToString();

                int n = seuil_haut - seuil_bas;
                if (n == 0)
                    return;
                // With cutsh 1500, n 3000 and Maximum 1000, the high slider goes to 500.
                int v = (int)((double)cutsh * trackBarSh.Maximum / n);
                if (v <= trackBarSh.Maximum) {
                    trackBarSh.Value = v;
                    trackBarSb.Value = 0;
                }
                else
                    return;

                Double lambda1, lambda2;
                lambda1 = 3600;
                lambda2 = 7600;   // mets n'importe quoi...

                if (chkRainbow.Checked) {
                    // il faut que lambda 1 et 2 soient correctes
                    if (double.TryParse(txtRainbowLambda1.Text, out lambda1) == false) {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Borne lambda1 incorrecte (affichage arc-en-ciel).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else
                            MessageBox.Show("Invalid lambda1 (rainbow display).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    if (double.TryParse(txtRainbowLambda2.Text, out lambda2) == false) {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Borne lambda2 incorrecte (affichage arc-en-ciel).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else
                            MessageBox.Show("Invalid lambda2 (rainbow display).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }

                // affichage
                Visu visualisation = new Visu();
                m_bmpBuffer = visualisation.Display(this.buffer_display, m_bmpBuffer, picDisplay, this.chkRainbow.Checked, lambda1, lambda2);
                picDisplay.Invalidate();
            }
        }
        /// <summary>
        /// This is identical to lblDispSh_DoubleClick: the top is half the maximum above the lower
        /// bound.
        /// </summary>
        void lblDispSb_DoubleClick(object sender, EventArgs e) {
            if (this.buffer_display.pic != null) {
                Processing traitement = new Processing();
                int max = 0;
                traitement.GetMax(this.buffer_display, ref max);

                int seuil_haut;
                if (!int.TryParse(txtRangeMax.Text, out seuil_haut)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Seuils de visualisation : borne supérieure incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                        MessageBox.Show("Visualisation thershold: hi value not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                int seuil_bas;
                if (!int.TryParse(txtRangeMin.Text, out seuil_bas)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Seuils de visualisation : borne inférieure incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                        MessageBox.Show("Visualisation thershold: lo value not valid.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // The half-maximum cut is what separates these two handlers from the two-thirds
                // cut used by the label_seuil handlers.
                int cutsh = (int)(max / 2.0);
                // valeurs réelles de sh et sb
                this.buffer_display.sh = cutsh + seuil_bas;
                this.buffer_display.sb = seuil_bas;
                this.lblDispSh.Text = this.buffer_display.sh.ToString();
                this.lblDispSb.Text = this.buffer_display.sb.ToString();

                int n = seuil_haut - seuil_bas;
                if (n == 0)
                    return;
                int v = (int)((double)cutsh * trackBarSh.Maximum / n);
                if (v <= trackBarSh.Maximum) {
                    trackBarSh.Value = v;
                    trackBarSb.Value = 0;
                }
                else
                    return;

                Double lambda1, lambda2;
                lambda1 = 3600;
                lambda2 = 7600;   // mets n'importe quoi...

                if (chkRainbow.Checked) {
                    // il faut que lambda 1 et 2 soient correctes
                    if (double.TryParse(txtRainbowLambda1.Text, out lambda1) == false) {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Borne lambda1 incorrecte (affichage arc-en-ciel).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else
                            MessageBox.Show("Invalid lambda1 (rainbow display).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    if (double.TryParse(txtRainbowLambda2.Text, out lambda2) == false) {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("Borne lambda2 incorrecte (affichage arc-en-ciel).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        else
                            MessageBox.Show("Invalid lambda2 (rainbow display).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }

                // affichage
                Visu visualisation = new Visu();
                m_bmpBuffer = visualisation.Display(this.buffer_display, m_bmpBuffer, picDisplay, this.chkRainbow.Checked, lambda1, lambda2);
                picDisplay.Invalidate();
            }
        }

        /// <summary>
        /// This handler is empty, so clicking the button has no effect.
        /// </summary>
        void btnEtalon_Click(object sender, EventArgs e) {}
        /// <summary>
        /// This handler reads four reals from the radial-velocity tab and asks ComputeRV to compare
        /// the spectrum with the reference. ComputeRV draws into a bitmap the size of picRV. Both
        /// velocities come back by ref and are logged to txtOut101 when ComputeRV reports success.
        /// </summary>
        void btnGoRV_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                // An empty path from Get_Current_Working_Path stops the handler before any field
                // is read.
                if (chemin == "") return;
                double largeur, pas, vh1, vh2;
                // LitReel is given the text box, the log box and a French and English label for
                // the field. When it returns false, the handler stops at the first field that does
                // not parse.
                if (!LitReel(txtRVLargeurCCF, txtOut101, "Largeur de la CCF", "CCF width", out largeur)) return;
                if (!LitReel(txtRVPasCCF, txtOut101, "Pas de la CCF", "CCF step", out pas)) return;
                if (!LitReel(txtRVVh1, txtOut101, "Vitesse héliocentrique 1", "heliocentric velocity 1", out vh1)) return;
                if (!LitReel(txtRVVh2, txtOut101, "Vitesse héliocentrique 2", "heliocentric velocity 2", out vh2)) return;
                double rv = 0.0, rv2 = 0.0;
                Exoplanete exo = new Exoplanete();
                // The exoplanet controls are disabled for the whole computation. They are
                // re-enabled both after a normal finish and in the catch block.
                EnableExo(false);
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(picRV.Width, picRV.Height);
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp);
                // The message is written only when ComputeRV returns true, with three decimals; rv
                // 12.3456 prints as 12.346. The bitmap is shown in picRV whatever the result.
                if (exo.ComputeRV(chemin, txtRVSpectre.Text.Trim(), txtRVReference.Text.Trim(), largeur, pas, vh1, vh2, ref rv, ref rv2, txtOut101, g, bmp.Width, bmp.Height))
                    Message(txtOut101, "Vitesse radiale = " + rv.ToString("0.000") + " km/s   (" + rv2.ToString("0.000") + " km/s)",
                        "Radial velocity = " + rv.ToString("0.000") + " km/s   (" + rv2.ToString("0.000") + " km/s)");
                // The Graphics is released once drawing is done. The bitmap itself stays alive as
                // picRV.Image.
                g.Dispose();
                picRV.Image = bmp;
                EnableExo(true);
            }
            catch (Exception ex)
            {
                // Any exception is shown with its full text, and the exoplanet controls are turned
                // back on so the tab stays usable.
                MessageBox.Show("Erreur : " + ex);
                EnableExo(true);
            }
        }
        /// <summary>
        /// This handler parses the start period, end period and step in that order, then hands them
        /// to ComputePeriod with the input name from txtPeriodIn. Results go to txtOut101.
        /// </summary>
        void btnPeriodGo_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                double start, end, step;
                if (!LitReel(txtPeriodStart, txtOut101, "Période de départ", "starting period", out start)) return;
                if (!LitReel(txtPeriodEnd, txtOut101, "Période de fin", "final period", out end)) return;
                if (!LitReel(txtPeriodStep, txtOut101, "Pas en période", "period step", out step)) return;
                Exoplanete exo = new Exoplanete();
                EnableExo(false);
                // The call runs on the UI thread. The tab stays disabled until it returns or
                // throws.
                exo.ComputePeriod(chemin, txtPeriodIn.Text.Trim(), start, end, step, txtOut101);
                EnableExo(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                EnableExo(true);
            }
        }
        /// <summary>
        /// This handler parses seven reals: the start and end JD, the step in days, the JD0 epoch,
        /// the period, the semi-amplitude K and the radial velocity. It passes them to
        /// ComputeEphemeride, which writes to the output name in txtEphemOut.
        /// </summary>
        void btnEphemGo_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                double jd1, jd2, step, jd0, p, k, rv;
                // The fields are checked in on-screen order, so only the first bad one is reported
                // before the handler stops.
                if (!LitReel(txtEphemJD1, txtOut101, "Date de départ (JD)", "starting date (JD)", out jd1)) return;
                if (!LitReel(txtEphemJD2, txtOut101, "Date de fin (JD)", "final date (JD)", out jd2)) return;
                if (!LitReel(txtEphemStep, txtOut101, "Pas (jours)", "step (days)", out step)) return;
                if (!LitReel(txtEphemJD0, txtOut101, "Epoque JD0", "JD0 epoch", out jd0)) return;
                if (!LitReel(txtEphemP, txtOut101, "Période", "period", out p)) return;
                if (!LitReel(txtEphemK, txtOut101, "Demi-amplitude K", "K semi-amplitude", out k)) return;
                if (!LitReel(txtEphemRV, txtOut101, "Vitesse radiale", "radial velocity", out rv)) return;
                Exoplanete exo = new Exoplanete();
                EnableExo(false);
                exo.ComputeEphemeride(chemin, txtEphemOut.Text.Trim(), jd1, jd2, step, jd0, p, k, rv, txtOut101);
                EnableExo(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                EnableExo(true);
            }
        }

        /// <summary>
        /// This handler counts consecutive numbered FITS files named prefix1, prefix2 and so on in
        /// the working folder. It shows the count in txt2DSoustraireNombre_bis. It stops at the
        /// first missing number, so if prefix1 to prefix3 exist but prefix4 does not, the result is
        /// 3 even when prefix5 exists.
        /// </summary>
        void btn2DSoustraireGetNb_bis_Click(object sender, EventArgs e) {
            string chemin = txtPath.Text.Trim();
            if (chemin == "") {
                MessageBox.Show("Le chemin du répertoire de travail n'est pas fourni.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Substring is only reached with a non-empty path, because the empty case returned
            // above. The backslash lets the file name be concatenated directly.
            if (chemin.Substring(chemin.Length - 1, 1) != @"\") chemin += @"\";
            string filename;
            int inom = 0;
            // The loop always tests at least prefix1. If none exist, inom ends at 1 and the
            // decrement gives 0.
            do {
                inom++;
                filename = chemin + txt2DSoustraireNom1_bis.Text.Trim() + inom.ToString() + Global.FITS;
            } while (File.Exists(filename));

            inom--;
            txt2DSoustraireNombre_bis.Text = inom.ToString();
        }

        /// <summary>
        /// Only dropped files with a camera raw extension are added to the list. The check is
        /// case-insensitive through ToLower, and other files are ignored without a message.
        /// </summary>
        void listRawDrop_DragDrop(object sender, DragEventArgs e) {
            string[] fileList = ((string[])e.Data.GetData(DataFormats.FileDrop, false));
            for (int i = 0; i < fileList.Length; i++) {
                if ((Path.GetExtension(fileList[i]).ToLower() == ".arw") ||
                    (Path.GetExtension(fileList[i]).ToLower() == ".cr2") ||
                   (Path.GetExtension(fileList[i]).ToLower() == ".nef") ||
                     (Path.GetExtension(fileList[i]).ToLower() == ".dng") ||
                     (Path.GetExtension(fileList[i]).ToLower() == ".mrw"))
                {
                    // Full paths are stored, so later conversions do not depend on the working
                    // folder to find the input.
                    this.listRawDrop.Items.Add(Path.GetFullPath(fileList[i]));
                }
            }
        }

        /// <summary>
        /// DragOver always allows a copy. Whether the drop carries files was already decided in
        /// DragEnter.
        /// </summary>
        void listRawDrop_DragOver(object sender, DragEventArgs e) {
            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// A copy is accepted only for file-list data; text or other formats show the no-drop
        /// cursor.
        /// </summary>
        void listRawDrop_DragEnter(object sender, DragEventArgs e) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Emptying the list means the next conversion has nothing to process until new files are
        /// dropped.
        /// </summary>
        void btnRawClear_Click(object sender, EventArgs e) {
            this.listRawDrop.Items.Clear();
        }

        /// <summary>
        /// Each listed raw file is converted through LoadImageRaw3 into an output named from
        /// txtRawOut plus a counter starting at 1. The loop stops at the first file the loader
        /// rejects, but "Ok." is still appended afterwards.
        /// </summary>
        void btnRawBW_Click(object sender, EventArgs e) {
            FileIO fitsio = new FileIO();

            // lecture du répertoire de travail
            string chemin = txtPath.Text.Trim();
            if (chemin == "") {
                MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                return;
            }

            if (chemin.Substring(chemin.Length - 1, 1) != @"\") chemin += @"\";

            // lecture de la liste de fichiers
            System.Collections.IEnumerator myEnumerator = listRawDrop.Items.GetEnumerator();
            int inom = 1;
            string filename, filenameout;
            // All four raw buttons are disabled during the loop so another conversion or a list
            // clear cannot start before this one ends.
            btnRawBW.Enabled = false;
            btnRawRGB.Enabled = false;
            btnRawCFA.Enabled = false;
            btnRawClear.Enabled = false;
            this.Cursor = Cursors.WaitCursor;
            while (myEnumerator.MoveNext()) {
                filename = myEnumerator.Current.ToString();
                // Names follow list order. With the prefix img, the first three files become img1,
                // img2 and img3.
                filenameout = txtRawOut.Text.Trim() + inom.ToString();
                // header_2D_courant is passed by ref, so the header left by the last converted
                // file stays in the form's shared field.
                if (!fitsio.LoadImageRaw3(chemin, filename, filenameout, ref header_2D_courant, txtOut100)) break;
                inom++;
            }
            this.Cursor = Cursors.Default;

            // fin du traitement
            txtOut100.Text = txtOut100.Text + "Ok." + Environment.NewLine;
            // Moving the caret to the end and calling ScrollToCaret keeps the newest log line
            // visible. DoEvents lets the box repaint before the buttons come back.
            txtOut100.SelectionStart = txtOut100.TextLength;
            txtOut100.ScrollToCaret();
            Application.DoEvents();

            btnRawBW.Enabled = true;
            btnRawRGB.Enabled = true;
            btnRawCFA.Enabled = true;
            btnRawClear.Enabled = true;
        }

        /// <summary>
        /// This has the same loop as the black-and-white conversion, but the prefix and the counter
        /// go to LoadImageRaw4 as separate arguments. The name is built inside that call.
        /// </summary>
        void btnRawRGB_Click(object sender, EventArgs e) {
            FileIO fitsio = new FileIO();

            // lecture du répertoire de travail
            string chemin = txtPath.Text.Trim();
            if (chemin == "") {
                MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                return;
            }

            if (chemin.Substring(chemin.Length - 1, 1) != @"\") chemin += @"\";

            // lecture de la liste de fichiers
            System.Collections.IEnumerator myEnumerator = listRawDrop.Items.GetEnumerator();
            int inom = 1;
            string filename, filenameout;
            btnRawBW.Enabled = false;
            btnRawRGB.Enabled = false;
            btnRawCFA.Enabled = false;
            btnRawClear.Enabled = false;
            this.Cursor = Cursors.WaitCursor;
            while (myEnumerator.MoveNext()) {
                filename = myEnumerator.Current.ToString();
                filenameout = txtRawOut.Text.Trim();
                // The counter still starts at 1 and only goes up after a successful file. A
                // rejected file ends the run with later files untouched.
                if (!fitsio.LoadImageRaw4(chemin, filename, filenameout, inom, ref header_2D_courant, txtOut100)) break;
                inom++;
            }
            this.Cursor = Cursors.Default;
            // fin du traitement
            txtOut100.Text = txtOut100.Text + "Ok." + Environment.NewLine;
            txtOut100.SelectionStart = txtOut100.TextLength;
            txtOut100.ScrollToCaret();
            Application.DoEvents();

            btnRawBW.Enabled = true;
            btnRawRGB.Enabled = true;
            btnRawCFA.Enabled = true;
            btnRawClear.Enabled = true;
        }

        /// <summary>
        /// This has the same loop as the black-and-white conversion, using LoadImageRaw5 with the
        /// prefix-plus-counter output name.
        /// </summary>
        void btnRawCFA_Click(object sender, EventArgs e) {
            FileIO fitsio = new FileIO();

            // lecture du répertoire de travail
            string chemin = txtPath.Text.Trim();
            if (chemin == "") {
                MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                return;
            }

            if (chemin.Substring(chemin.Length - 1, 1) != @"\") chemin += @"\";

            // lecture de la liste de fichiers
            System.Collections.IEnumerator myEnumerator = listRawDrop.Items.GetEnumerator();
            int inom = 1;
            string filename, filenameout;
            btnRawBW.Enabled = false;
            btnRawRGB.Enabled = false;
            btnRawCFA.Enabled = false;
            btnRawClear.Enabled = false;
            this.Cursor = Cursors.WaitCursor;
            while (myEnumerator.MoveNext()) {
                filename = myEnumerator.Current.ToString();
                filenameout = txtRawOut.Text.Trim() + inom.ToString();
                // The first false return stops the batch. Files already converted keep their
                // numbered outputs.
                if (!fitsio.LoadImageRaw5(chemin, filename, filenameout, ref header_2D_courant, txtOut100)) break;
                inom++;
            }
            this.Cursor = Cursors.Default;
            // fin du traitement
            txtOut100.Text = txtOut100.Text + "Ok." + Environment.NewLine;
            txtOut100.SelectionStart = txtOut100.TextLength;
            txtOut100.ScrollToCaret();
            Application.DoEvents();

            btnRawBW.Enabled = true;
            btnRawRGB.Enabled = true;
            btnRawCFA.Enabled = true;
            btnRawClear.Enabled = true;
        }

        /// <summary>
        /// This handler gathers one input name, four split output names, a fusion name, a sum name
        /// and an image count. It passes them, with the working folder and the shared header, to
        /// splitcfa2, which logs to txtOut100.
        /// </summary>
        void btnCFAOk_Click(object sender, EventArgs e) {
            FileIO fitsio = new FileIO();
            string entree = txtCFAEntree.Text.Trim();

            string sortie1 = txtCFASortie1.Text.Trim();
            string sortie2 = txtCFASortie2.Text.Trim();
            string sortie3 = txtCFASortie3.Text.Trim();
            string sortie4 = txtCFASortie4.Text.Trim();

            string fusion = txtCFAFusion.Text.Trim();
            string somme = txtCFASomme.Text.Trim();

            int n;
            // The count is checked before the path. A non-numeric value stops the handler with a
            // French or English error depending on Global.LANGUE.
            if (!int.TryParse(txtCFANombre.Text, out n)) {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Le nombre d'images est invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("Invalid number of images.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // lecture du répertoire de travail
            string chemin = txtPath.Text.Trim();
            if (chemin == "") {
                MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                return;
            }

            if (chemin.Substring(chemin.Length - 1, 1) != @"\") chemin += @"\";
            fitsio.splitcfa2(chemin, entree, sortie1, sortie2, sortie3, sortie4, fusion, somme, n, ref header_2D_courant, txtOut100);
        }

        /// <summary>
        /// This handler reads a SER sequence into outputs named from txtSERSortie. It optionally
        /// limits the read to a window and to a frame range with a step, then calls readSER on the
        /// UI thread.
        /// </summary>
        void btnSEROk_Click(object sender, EventArgs e) {
            FileIO fitsio = new FileIO();
            string entree = txtSEREntree.Text.Trim();
            string sortie = txtSERSortie.Text.Trim();
            bool wind;
            int X1, Y1, L, H;
            // Without the window option, all four window values are 0 and wind is false, so those
            // text boxes are never parsed.
            if (chkSERFenetre.Checked == false) {
                wind = false;
                X1 = 0;
                Y1 = 0;
                L = 0;
                H = 0;
            }
            else {
                wind = true;
                if (!int.TryParse(txtSERX1.Text, out X1)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Coordonnée X1 invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Invalid X1 coordinate.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (!int.TryParse(txtSERY1.Text, out Y1)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Coordonnée Y1 invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Invalid Y1 coordinate.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The values typed as X2 and Y2 are passed in the L and H positions of readSER.
                if (!int.TryParse(txtSERX2.Text, out L)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Coordonnée X2 invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Invalid X2 coordinate.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (!int.TryParse(txtSERY2.Text, out H)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Coordonnée Y2 invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Invalid Y2 coordinate.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // Without the zone option, start, end and step stay at 1. chkSERZone.Checked is also
            // passed so readSER can tell whether the range was chosen.
            int start0 = 1;
            int stop0 = 1;
            int step = 1;
            if (chkSERZone.Checked) {
                if (!int.TryParse(txtSERStart.Text, out start0)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Valeur de départ invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Invalid starting value.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (!int.TryParse(txtSEREnd.Text, out stop0)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Valeur de fin invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Invalid ending value.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (!int.TryParse(txtSERStep.Text, out step)) {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Valeur du pas invalide.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Invalid stepping value.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // lecture du répertoire de travail
            string chemin = txtPath.Text.Trim();
            if (chemin == "") {
                MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                return;
            }

            if (chemin.Substring(chemin.Length - 1, 1) != @"\") chemin += @"\";
            // StopPgm is cleared and the output box emptied before the read. The stop button is
            // enabled only while readSER runs, and OK is disabled so a second read cannot start.
            StopPgm = false;
            txtOut101.Text = "";
            btnSEROk.Enabled = false;
            btnSERStop.Enabled = true;
            fitsio.readSER(chemin, entree, sortie, wind, X1, Y1, L, H, start0, stop0, step, chkSERZone.Checked, ref header_2D_courant, txtOut101);
            btnSEROk.Enabled = true;
            btnSERStop.Enabled = false;
        }

        /// <summary>
        /// This handler logs information about the SER file named in txtSEREntree2 to txtOut101
        /// without converting it.
        /// </summary>
        void btnSEREntree2_Click(object sender, EventArgs e) {
            FileIO fitsio = new FileIO();
            string entree = this.txtSEREntree2.Text.Trim();

            // lecture du répertoire de travail
            string chemin = txtPath.Text.Trim();
            if (chemin == "") {
                MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                return;
            }
            if (chemin.Substring(chemin.Length - 1, 1) != @"\") chemin += @"\";
            fitsio.readSERInfo(chemin, entree, txtOut101);
        }

        /// <summary>
        /// The four window fields are editable only while the window box is checked, which matches
        /// when btnSEROk parses them.
        /// </summary>
        void chkSERFenetre_CheckedChanged(object sender, EventArgs e) {
            if (chkSERFenetre.Checked) {
                txtSERX1.Enabled = true;
                txtSERY1.Enabled = true;
                txtSERX2.Enabled = true;
                txtSERY2.Enabled = true;
            }
            else {
                txtSERX1.Enabled = false;
                txtSERY1.Enabled = false;
                txtSERX2.Enabled = false;
                txtSERY2.Enabled = false;
            }
        }

        /// <summary>
        /// Only dropped files with a FITS extension are added to the rename list, compared
        /// case-insensitively. If the list then has any items, the first one is selected.
        /// </summary>
        void listDropRename_DragDrop(object sender, DragEventArgs e) {
            string[] fileList = ((string[])e.Data.GetData(DataFormats.FileDrop, false));
            for (int i = 0; i < fileList.Length; i++) {
                if ((Path.GetExtension(fileList[i]).ToLower() == ".fit") ||
                    (Path.GetExtension(fileList[i]).ToLower() == ".fits") ||
                    (Path.GetExtension(fileList[i]).ToLower() == ".fts"))
                {
                    this.listDropRename.Items.Add(Path.GetFullPath(fileList[i]));
                }
            }
            // Selecting index 0 raises SelectedIndexChanged, whose handler is empty.
            if (this.listDropRename.Items.Count > 0)
                this.listDropRename.SelectedIndex = 0;
        }

        /// <summary>
        /// As with the raw list, a copy is offered only when the drag carries a file list.
        /// </summary>
        void listDropRename_DragEnter(object sender, DragEventArgs e) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// DragOver keeps the copy effect while the pointer moves over the list.
        /// </summary>
        void listDropRename_DragOver(object sender, DragEventArgs e) {
            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// This handler is empty, so changing the selection has no effect of its own.
        /// </summary>
        void listDropRename_SelectedIndexChanged(object sender, EventArgs e) {}
    }
}
