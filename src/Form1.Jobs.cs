/*
 * Runs the main window's batch jobs on numbered FITS image series, 1D spectra and video captures,
 * and counts how many files each series holds. Each Go handler follows one pattern: it gets the
 * working folder and gives up if that is empty, parses its text boxes and reports a bad value in
 * its output box, disables its group of buttons, calls a Processing, Processing2, FileIO or
 * Spectro object, and then enables the group again, also inside the catch. Jobs share the form's
 * header_2D_courant, which most calls receive by ref, and the StopPgm flag. The Stop buttons set
 * that flag, and a click on them can only be handled while a job lets the message loop run.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace dalsavan
{
    // Handlers of the main window's buttons
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Threshold for the transversalium correction. The box is built in code in
        /// InitJobHandlers, not by the designer, and btnTransOk_Click parses it as an integer.
        /// </summary>
        private TextBox txtTransSeuil;
        /// <summary>
        /// Coefficient for the transversalium correction. It starts at "1000" and btnTransOk_Click
        /// parses it as a double.
        /// </summary>
        private TextBox txtTransCoef;

        /// <summary>
        /// Partial method whose declaration lives in the form's other part. It must run only once,
        /// because every run adds each handler again (one click would start the job twice) and adds
        /// a second pair of text boxes to groupBox132.
        /// </summary>
        partial void InitJobHandlers()
        {
            this.btn2DSoustraireGetNb.Click += new System.EventHandler(this.btn2DSoustraireGetNb_Click);
            this.btn2DSoustraireGo.Click += new System.EventHandler(this.btn2DSoustraireGo_Click);
            this.btn2DSoustraireGo_bis.Click += new System.EventHandler(this.btn2DSoustraireGo_bis_Click);
            this.btn2DTranslationNb.Click += new System.EventHandler(this.btn2DTranslationNb_Click);
            this.btn2DTranslationGo.Click += new System.EventHandler(this.btn2DTranslationGo_Click);
            this.btn2DOffsetGo.Click += new System.EventHandler(this.btn2DOffsetGo_Click);
            this.btn2DSubskyGo.Click += new System.EventHandler(this.btn2DSubskyGo_Click);
            this.btn2DSommeNb.Click += new System.EventHandler(this.btn2DSommeNb_Click);
            this.btn2DSommeGo.Click += new System.EventHandler(this.btn2DSommeGo_Click);
            this.chk2DSommeRejection.CheckedChanged += new System.EventHandler(this.chk2DSommeRejection_CheckedChanged);
            this.btn2DCropGo.Click += new System.EventHandler(this.btn2DCropGo_Click);
            this.btn2DCropFiles.Click += new System.EventHandler(this.btn2DCropFiles_Click);
            this.btnRenameSpectreGetNb.Click += new System.EventHandler(this.btnRenameSpectreGetNb_Click);
            this.btnRenameSpectre.Click += new System.EventHandler(this.btnRenameSpectre_Click);
            this.btnMiroirGo.Click += new System.EventHandler(this.btnMiroirGo_Click);
            this.btnFluxGo.Click += new System.EventHandler(this.btnFluxGo_Click);
            this.btnConvertFormatGo.Click += new System.EventHandler(this.btnConvertFormatGo_Click);
            this.txtConvertFormatGetNb.Click += new System.EventHandler(this.txtConvertFormatGetNb_Click);
            this.txtSommeSpectreGetNombre.Click += new System.EventHandler(this.txtSommeSpectreGetNombre_Click);
            this.txtSoustraireSpectreGetNombre.Click += new System.EventHandler(this.txtSoustraireSpectreGetNombre_Click);
            this.btnExtractProfil.Click += new System.EventHandler(this.btnExtractProfil_Click);
            this.btnRenameEffacer.Click += new System.EventHandler(this.btnRenameEffacer_Click);
            this.btnRenameDrop.Click += new System.EventHandler(this.btnRenameDrop_Click);
            this.btnCrop2Go.Click += new System.EventHandler(this.btnCrop2Go_Click);
            this.btnSmileOk.Click += new System.EventHandler(this.btnSmileOk_Click);
            this.btnTransOk.Click += new System.EventHandler(this.btnTransOk_Click);
            this.btnSERFrameOK.Click += new System.EventHandler(this.btnSERFrameOK_Click);
            this.btnCFAGetNb.Click += new System.EventHandler(this.btnCFAGetNb_Click);
            this.btnSERGeoOK.Click += new System.EventHandler(this.btnSERGeoOK_Click);
            this.btnSERQuikOK.Click += new System.EventHandler(this.btnSERQuikOK_Click);
            // The Smile Stop button and the SER Stop button share one handler, so both only set
            // StopPgm.
            this.btnSmileStop.Click += new System.EventHandler(this.btnSERStop_Click);
            this.btnSERStop.Click += new System.EventHandler(this.btnSERStop_Click);
            this.btnMaximGetNb.Click += new System.EventHandler(this.btnMaximGetNb_Click);
            this.btnDataClear.Click += new System.EventHandler(this.btnDataClear_Click);
            this.btnBasePath.Click += new System.EventHandler(this.btnBasePath_Click);

            // seuil et coefficient de la correction du transversalium
            this.txtTransSeuil = new TextBox();
            // Initial text "0" for the threshold and "1000" for the coefficient, so the Trans job
            // can be run without typing either value.
            this.txtTransSeuil.Name = "txtTransSeuil";
            this.txtTransSeuil.Text = "0";
            this.txtTransSeuil.Size = new System.Drawing.Size(60, 20);
            this.txtTransCoef = new TextBox();
            this.txtTransCoef.Name = "txtTransCoef";
            this.txtTransCoef.Text = "1000";
            this.txtTransCoef.Size = new System.Drawing.Size(60, 20);
            // Both boxes go on one new row at y = 98 in groupBox132. Each label sits at y = 101
            // just to its left: x = 6 for the threshold (box at 109) and x = 215 for the
            // coefficient (box at 318).
            this.txtTransSeuil.Location = new System.Drawing.Point(109, 98);
            this.txtTransCoef.Location = new System.Drawing.Point(318, 98);
            this.groupBox132.Controls.Add(new Label { Text = "Trans Seuil", Location = new System.Drawing.Point(6, 101), Size = new System.Drawing.Size(100, 20) });
            this.groupBox132.Controls.Add(this.txtTransSeuil);
            this.groupBox132.Controls.Add(new Label { Text = "Trans Coef", Location = new System.Drawing.Point(215, 101), Size = new System.Drawing.Size(100, 20) });
            this.groupBox132.Controls.Add(this.txtTransCoef);
            // The group grows by 26 pixels to hold the new row: a box 20 high plus a margin.
            this.groupBox132.Height += 26;
            // The remaining event wiring continues in InitJobHandlers2, after these boxes exist.
            InitJobHandlers2();
        }

        // Nombre d'images d'une série numérotée (nom1.fit, nom2.fit, ...)
        private int CompteSerie(string chemin, string generique, string extension)
        {
            string filename;
            int inom = 0;
            // Tries generique1, generique2, … under chemin and stops at the first name that does
            // not exist. For example, with nom1.fit, nom2.fit and nom3.fit present, the loop exits
            // with inom = 4. A gap ends the count: with nom1, nom2 and nom4 present, the result is
            // 2.
            do
            {
                inom++;
                filename = chemin + generique + inom.ToString() + extension;
            } while (File.Exists(filename));
            // inom points one past the last file found, so one is taken off. When generique1 is
            // missing the result is 0.
            inom--;
            return inom;
        }

        // Répertoire des images de calibration (sous-répertoire calib s'il existe)
        private string CheminCalib(string chemin)
        {
            // chemin is joined to "calib" with no separator, so it must already end with one. The
            // calib folder is returned with a trailing backslash, in the same form, so callers can
            // append file names to it directly.
            if (Directory.Exists(chemin + "calib"))
                return chemin + "calib\\";
            return chemin;
        }

        // une ligne (français ou anglais) dans la boîte de sortie, affichée tout de suite
        internal static void Message(TextBox txtOut, string fr, string us)
        {
            // Any value of Global.LANGUE other than "FR" gives the English text.
            if (Global.LANGUE == "FR")
                txtOut.Text += fr + "\r\n";
            else
                txtOut.Text += us + "\r\n";
            // Moves the caret to the end and scrolls there, so the newest line stays visible as
            // the box fills.
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            // Jobs run on the UI thread. Without DoEvents, nothing would appear until the handler
            // returned. This call also lets pending clicks, such as a Stop button, be handled in
            // the middle of a job, which is why each job disables its own Go buttons before it
            // starts.
            Application.DoEvents();
        }

        /// <summary>
        /// Parses the trimmed text as an int. On failure it writes "&lt;fr&gt; invalide." or
        /// "Invalid &lt;us&gt;." to txtOut and returns false, and valeur is then 0. Callers return
        /// at once on false, so nothing is run with a half-read set of values.
        /// </summary>
        private bool LitEntier(TextBox txt, TextBox txtOut, string fr, string us, out int valeur)
        {
            if (!int.TryParse(txt.Text.Trim(), out valeur))
            {
                Message(txtOut, fr + " invalide.", "Invalid " + us + ".");
                return false;
            }
            return true;
        }

        private bool LitReel(TextBox txt, TextBox txtOut, string fr, string us, out double valeur)
        {
            // With no culture given, double.TryParse uses the current culture, so the decimal
            // separator expected depends on the machine's regional settings (for example "1,5"
            // rather than "1.5" under a French locale).
            if (!double.TryParse(txt.Text.Trim(), out valeur))
            {
                Message(txtOut, fr + " invalide.", "Invalid " + us + ".");
                return false;
            }
            return true;
        }

        // zone de binning du dialogue Binning (Y1..Y4, hauteur)
        private bool LitBinning(TextBox txtOut, out int biny1, out int biny2, out int biny3, out int biny4, out int hauteur)
        {
            // The out parameters are set in advance because the || chain below stops at the first
            // failure and would leave the later ones unassigned. biny1 is always assigned by the
            // first TryParse.
            biny2 = biny3 = biny4 = hauteur = 0;
            // All five values come as strings from the frm_binning dialog, and all five must parse
            // for the zone to be accepted.
            if (!int.TryParse(frm_binning.BINY1, out biny1) || !int.TryParse(frm_binning.BINY2, out biny2) ||
                !int.TryParse(frm_binning.BINY3, out biny3) || !int.TryParse(frm_binning.BINY4, out biny4) ||
                !int.TryParse(frm_binning.HAUTEUR, out hauteur))
            {
                Message(txtOut, "Zone de binning invalide.", "Invalid binning zone.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns the Go buttons of the 2D image tabs on or off together. Handlers turn them off
        /// just before a long call, so that clicks handled during DoEvents cannot start a second
        /// job, and turn them on again after it, including in the catch.
        /// </summary>
        private void Enable2D(bool flag)
        {
            btn2DSoustraireGo.Enabled = flag;
            btn2DSoustraireGo_bis.Enabled = flag;
            btn2DTranslationGo.Enabled = flag;
            btn2DOffsetGo.Enabled = flag;
            btn2DSubskyGo.Enabled = flag;
            btn2DSommeGo.Enabled = flag;
            btn2DCropGo.Enabled = flag;
            btn2DCropFiles.Enabled = flag;
        }

        /// <summary>
        /// Same role for the spectrum tools.
        /// </summary>
        private void EnableSpectre(bool flag)
        {
            btnRenameSpectre.Enabled = flag;
            btnConvertFormatGo.Enabled = flag;
            btnEchantGo.Enabled = flag;
            btnMiroirGo.Enabled = flag;
            btnFluxGo.Enabled = flag;
        }

        /// <summary>
        /// Same role for the video tools. btnSERStop is not in this group: the quick SER scan turns
        /// it on and off itself.
        /// </summary>
        private void EnableVideo(bool flag)
        {
            btnSmileOk.Enabled = flag;
            btnTransOk.Enabled = flag;
            btnSERFrameOK.Enabled = flag;
            btnSERGeoOK.Enabled = flag;
            btnSERQuikOK.Enabled = flag;
            btnCrop2Go.Enabled = flag;
            btnRenameDrop.Enabled = flag;
        }

        #region Numbered series
        /// <summary>
        /// Each "GetNb" handler writes into the matching count box how many consecutive files
        /// name1, name2, … exist in the working folder. An empty working path stops the handler
        /// without changing anything.
        /// </summary>
        private void btn2DSoustraireGetNb_Click(object sender, EventArgs e)
        {
            string chemin = Get_Current_Working_Path();
            if (chemin == "") return;
            txt2DSoustraireNombre.Text = CompteSerie(chemin, txt2DSoustraireNom1.Text.Trim(), Global.FITS).ToString();
        }

        private void btn2DTranslationNb_Click(object sender, EventArgs e)
        {
            string chemin = Get_Current_Working_Path();
            if (chemin == "") return;
            txt2DTranslationNombre.Text = CompteSerie(chemin, txt2DTranslationNom1.Text.Trim(), Global.FITS).ToString();
        }

        private void btn2DSommeNb_Click(object sender, EventArgs e)
        {
            string chemin = Get_Current_Working_Path();
            if (chemin == "") return;
            txt2DSommeNombre.Text = CompteSerie(chemin, txt2DSommeNom1.Text.Trim(), Global.FITS).ToString();
        }

        private void btnRenameSpectreGetNb_Click(object sender, EventArgs e)
        {
            string chemin = Get_Current_Working_Path();
            if (chemin == "") return;
            txtRenameSpectreNb.Text = CompteSerie(chemin, txtRenameSpectreIn.Text.Trim(), Global.FITS).ToString();
        }

        private void txtConvertFormatGetNb_Click(object sender, EventArgs e)
        {
            string chemin = Get_Current_Working_Path();
            if (chemin == "") return;
            // When converting .dat to FITS, the input series is counted with the .dat extension.
            // This radio button also sets the direction in btnConvertFormatGo_Click, so the count
            // and the conversion look at the same files.
            string ext = radioDatToFits.Checked ? ".dat" : Global.FITS;
            txtConvertFormatNb.Text = CompteSerie(chemin, txtConvertFormatIn.Text.Trim(), ext).ToString();
        }

        private void txtSommeSpectreGetNombre_Click(object sender, EventArgs e)
        {
            string chemin = Get_Current_Working_Path();
            if (chemin == "") return;
            txtSommeSpectreNombre.Text = CompteSerie(chemin, txtSommeSpectreNom.Text.Trim(), Global.FITS).ToString();
        }

        private void txtSoustraireSpectreGetNombre_Click(object sender, EventArgs e)
        {
            string chemin = Get_Current_Working_Path();
            if (chemin == "") return;
            txtSoustraireSpectreNombre.Text = CompteSerie(chemin, txtSoustraireSpectreNom1.Text.Trim(), Global.FITS).ToString();
        }

        private void btnCFAGetNb_Click(object sender, EventArgs e)
        {
            string chemin = Get_Current_Working_Path();
            if (chemin == "") return;
            txtCFANombre.Text = CompteSerie(chemin, txtCFAEntree.Text.Trim(), Global.FITS).ToString();
        }

        private void btnMaximGetNb_Click(object sender, EventArgs e)
        {
            string chemin = Get_Current_Working_Path();
            if (chemin == "") return;
            txtMaximNombre.Text = CompteSerie(chemin, txtMaximIn.Text.Trim(), Global.FITS).ToString();
        }
        #endregion

        #region Image 2
        private void btn2DSoustraireGo_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int n;
                // The count is parsed before the buttons are disabled, so an early return leaves
                // them enabled.
                if (!LitEntier(txt2DSoustraireNombre, txt2DOut, "Nombre d'images", "number of images", out n)) return;
                Processing pr = new Processing();
                Enable2D(false);
                // Gets both the working folder and, through CheminCalib, the calib subfolder when
                // there is one. The three names and n come from the form, and the shared 2D header
                // is passed by ref.
                pr.Soust2D(chemin, CheminCalib(chemin), txt2DSoustraireNom1.Text.Trim(), txt2DSoustraireNom2.Text.Trim(), txt2DSoustraireNom3.Text.Trim(), n, ref header_2D_courant, txt2DOut);
                Enable2D(true);
            }
            catch (Exception ex)
            {
                // Adding ex to a string uses ex.ToString(), so the box shows the type, message and
                // stack trace. The buttons are enabled again, since the exception skipped the line
                // that did it.
                MessageBox.Show("Erreur : " + ex);
                Enable2D(true);
            }
        }

        private void btn2DSoustraireGo_bis_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int n;
                if (!LitEntier(txt2DSoustraireNombre_bis, txt2DOut, "Nombre d'images", "number of images", out n)) return;
                Processing pr = new Processing();
                Enable2D(false);
                // Same flow as the plain subtraction, but it calls Soust2D_ajuste with the "_bis"
                // fields and their own image count.
                pr.Soust2D_ajuste(chemin, CheminCalib(chemin), txt2DSoustraireNom1_bis.Text.Trim(), txt2DSoustraireNom2_bis.Text.Trim(), txt2DSoustraireNom3_bis.Text.Trim(), n, ref header_2D_courant, txt2DOut);
                Enable2D(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                Enable2D(true);
            }
        }

        private void btn2DTranslationGo_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int n, x, y, w;
                if (!LitEntier(txt2DTranslationNombre, txt2DOut, "Nombre d'images", "number of images", out n)) return;
                if (!LitEntier(txt2DTranslationX, txt2DOut, "Coordonnée X", "X coordinate", out x)) return;
                if (!LitEntier(txt2DTranslationY, txt2DOut, "Coordonnée Y", "Y coordinate", out y)) return;
                if (!LitEntier(txt2DTranslationW, txt2DOut, "Largeur", "width", out w)) return;
                Processing pr = new Processing();
                Enable2D(false);
                if (radio_UneEtoile.Checked)
                {
                    // Single-star mode: the search window is the square of half-width w around (x,
                    // y). For example x = 500, y = 300, w = 20 gives the corners (480, 280) and
                    // (520, 320). The spline radio button picks the interpolation.
                    pr.registration(chemin, txt2DTranslationNom1.Text.Trim(), txt2DTranslationNom2.Text.Trim(), n, x - w, y - w, x + w, y + w, radioInterpolSpline.Checked, ref header_2D_courant, txt2DOut);
                }
                else
                {
                    // The second and third points are read only in three-point mode. This happens
                    // after Enable2D(false), so a parse failure must enable the buttons again
                    // before returning.
                    int x2, y2, x3, y3;
                    if (!LitEntier(txt2DTranslationX2, txt2DOut, "Coordonnée X2", "X2 coordinate", out x2)
                        || !LitEntier(txt2DTranslationY2, txt2DOut, "Coordonnée Y2", "Y2 coordinate", out y2)
                        || !LitEntier(txt2DTranslationX3, txt2DOut, "Coordonnée X3", "X3 coordinate", out x3)
                        || !LitEntier(txt2DTranslationY3, txt2DOut, "Coordonnée Y3", "Y3 coordinate", out y3))
                    {
                        Enable2D(true);
                        return;
                    }
                    // The arrays pair up by index: point k is (xs[k], ys[k]), with (x, y) as the
                    // first point. Here w is passed as is, instead of being turned into a window.
                    pr.registration3p(chemin, txt2DTranslationNom1.Text.Trim(), txt2DTranslationNom2.Text.Trim(), n, new int[] { x, x2, x3 }, new int[] { y, y2, y3 }, w, radioInterpolSpline.Checked, ref header_2D_courant, txt2DOut);
                }
                Enable2D(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                Enable2D(true);
            }
        }

        private void btn2DOffsetGo_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int constante;
                if (!LitEntier(txt2DOffsetConstante, txt2DOut, "Constante", "constant", out constante)) return;
                Processing pr = new Processing();
                Enable2D(false);
                pr.Offset(chemin, txt2DOffsetNom1.Text.Trim(), constante, txt2DOffsetNom2.Text.Trim(), ref header_2D_courant, txt2DOut);
                // "Ok." is written whenever Offset returns without throwing.
                Message(txt2DOut, "Ok.", "Ok.");
                Enable2D(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                Enable2D(true);
            }
        }

        private void btn2DSubskyGo_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                // nb_valid must hold a value before it can be passed by ref. subsky_mask can
                // change it.
                int ordre, seuil, nb_valid = 0;
                if (!LitEntier(txt2DSubskyOrdre, txt2DOut, "Ordre", "order", out ordre)) return;
                if (!LitEntier(txt2DSubskySeuil, txt2DOut, "Seuil", "threshold", out seuil)) return;
                Processing pr = new Processing();
                Enable2D(false);
                // "Ok." appears only when subsky_mask returns true. On false, the buttons are
                // enabled again and nothing more is written.
                if (pr.subsky_mask(chemin, txt2DSubskyNom1.Text.Trim(), txt2DSubskyNom2.Text.Trim(), ordre, seuil, ref nb_valid, ref header_2D_courant, txt2DOut))
                    Message(txt2DOut, "Ok.", "Ok.");
                Enable2D(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                Enable2D(true);
            }
        }

        private void chk2DSommeRejection_CheckedChanged(object sender, EventArgs e)
        {
            // The threshold box can only be edited while rejection is checked. btn2DSommeGo_Click
            // also reads it only in that case.
            txt2DSommeSeuil.Enabled = chk2DSommeRejection.Checked;
        }

        private void btn2DSommeGo_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int n;
                if (!LitEntier(txt2DSommeNombre, txt2DOut, "Nombre d'images", "number of images", out n)) return;
                Processing pr = new Processing();
                Enable2D(false);
                // With rejection checked, the sum goes through Add_clip with an integer threshold.
                // Otherwise Add2 does a plain sum of the same n images.
                if (chk2DSommeRejection.Checked)
                {
                    int seuil;
                    // The threshold is parsed after the buttons are disabled, so they must be
                    // enabled again on failure.
                    if (!LitEntier(txt2DSommeSeuil, txt2DOut, "Seuil", "threshold", out seuil))
                    {
                        Enable2D(true);
                        return;
                    }
                    pr.Add_clip(chemin, txt2DSommeNom1.Text.Trim(), n, txt2DSommeNom2.Text.Trim(), seuil, ref header_2D_courant, txt2DOut);
                }
                else
                    pr.Add2(chemin, txt2DSommeNom1.Text.Trim(), n, txt2DSommeNom2.Text.Trim(), ref header_2D_courant, txt2DOut);
                Enable2D(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                Enable2D(true);
            }
        }
        #endregion

        #region Image 3
        private void btn2DCropGo_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int x1, y1, x2, y2;
                // Errors on the crop tab go to txt2DOut2, not txt2DOut.
                if (!LitEntier(txt2DCropX1, txt2DOut2, "Coordonnée X1", "X1 coordinate", out x1)) return;
                if (!LitEntier(txt2DCropY1, txt2DOut2, "Coordonnée Y1", "Y1 coordinate", out y1)) return;
                if (!LitEntier(txt2DCropX2, txt2DOut2, "Coordonnée X2", "X2 coordinate", out x2)) return;
                if (!LitEntier(txt2DCropY2, txt2DOut2, "Coordonnée Y2", "Y2 coordinate", out y2)) return;
                Processing pr = new Processing();
                Enable2D(false);
                // Crops one image, nom1, to the rectangle (x1, y1)–(x2, y2) and saves it as nom2.
                // The full output path is reported only when Window returns true.
                if (pr.Window(chemin, txt2DCropNom1.Text.Trim(), txt2DCropNom2.Text.Trim(), x1, y1, x2, y2, ref header_2D_courant))
                    Message(txt2DOut2, chemin + txt2DCropNom2.Text.Trim() + Global.FITS + "\r\nOk.", chemin + txt2DCropNom2.Text.Trim() + Global.FITS + "\r\nOk.");
                Enable2D(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                Enable2D(true);
            }
        }

        private void btn2DCropFiles_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                string source = txt2DSourcePath.Text.Trim();
                // crop_files reads from a separate source folder and writes into the working
                // folder, so an empty source is turned away before any number is parsed.
                if (source == "")
                {
                    Message(txt2DOut2, "Le répertoire source n'est pas fourni.", "Source folder not given.");
                    return;
                }
                int x1, y1, x2, y2;
                if (!LitEntier(txtCropX12, txt2DOut2, "Coordonnée X1", "X1 coordinate", out x1)) return;
                if (!LitEntier(txtCropY12, txt2DOut2, "Coordonnée Y1", "Y1 coordinate", out y1)) return;
                if (!LitEntier(txtCropX22, txt2DOut2, "Coordonnée X2", "X2 coordinate", out x2)) return;
                if (!LitEntier(txtCropY22, txt2DOut2, "Coordonnée Y2", "Y2 coordinate", out y2)) return;
                Processing2 pr = new Processing2();
                Enable2D(false);
                pr.crop_files(source, chemin, x1, y1, x2, y2, ref header_2D_courant, txt2DOut2);
                Enable2D(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                Enable2D(true);
            }
        }
        #endregion

        #region Spectres
        private void btnRenameSpectre_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int n, first;
                if (!LitEntier(txtRenameSpectreNb, txtOutInfo20, "Nombre de spectres", "number of spectra", out n)) return;
                if (!LitEntier(txtRenameFirstIndex, txtOutInfo20, "Premier index", "first index", out first)) return;
                FileIO fileio = new FileIO();
                EnableSpectre(false);
                // Renames n spectra starting from index first. It uses the 1D header
                // header_courant, not the 2D one.
                fileio.RenommeSpectre(chemin, txtRenameSpectreIn.Text.Trim(), txtRenameSpectreOut.Text.Trim(), first, n, ref header_courant, txtOutInfo20);
                EnableSpectre(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                EnableSpectre(true);
            }
        }

        private void btnConvertFormatGo_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int n;
                if (!LitEntier(txtConvertFormatNb, txtOutInfo20, "Nombre de spectres", "number of spectra", out n)) return;
                FileIO fileio = new FileIO();
                EnableSpectre(false);
                // radioDatToFits.Checked selects the direction of the conversion.
                fileio.ConvertFormat(chemin, txtConvertFormatIn.Text.Trim(), txtConvertFormatOut.Text.Trim(), n, radioDatToFits.Checked, txtOutInfo20);
                EnableSpectre(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                EnableSpectre(true);
            }
        }

        private void btnMiroirGo_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                double lambda;
                // The wavelength is parsed with the current culture (see LitReel) before it is
                // passed to MiroirSpectre.
                if (!LitReel(txtMiroirLambda, txtOutInfo20, "Longueur d'onde", "wavelength", out lambda)) return;
                Spectro spectro = new Spectro();
                EnableSpectre(false);
                spectro.MiroirSpectre(chemin, txtMiroirEntree.Text.Trim(), lambda, txtMiroirSortie.Text.Trim(), txtOutInfo20);
                EnableSpectre(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                EnableSpectre(true);
            }
        }

        private void btnFluxGo_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                double magnitude;
                // The magnitude is parsed as a double with the current culture, like the
                // wavelength.
                if (!LitReel(txtFluxMagnitude, txtOutInfo20, "Magnitude", "magnitude", out magnitude)) return;
                Spectro spectro = new Spectro();
                EnableSpectre(false);
                spectro.FluxConverter(chemin, txtFluxEntree.Text.Trim(), magnitude, txtFluxSortie.Text.Trim(), txtOutInfo20);
                EnableSpectre(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                EnableSpectre(true);
            }
        }

        private void btnExtractProfil_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int pos_y, hauteur;
                double slant;
                // Only BINY1, used here as the row position, and HAUTEUR are read from the binning
                // dialog. The other binning fields are not needed, so LitBinning is not used.
                if (!int.TryParse(frm_binning.BINY1, out pos_y) || !int.TryParse(frm_binning.HAUTEUR, out hauteur))
                {
                    Message(txtOutInfo9, "Zone de binning invalide.", "Invalid binning zone.");
                    return;
                }
                // txtSlantAngle is shared with btnSmileOk_Click, so one angle serves both jobs.
                if (!LitReel(txtSlantAngle, txtOutInfo9, "Angle de slant", "slant angle", out slant)) return;
                string sortie = txtExtractProfilSortie.Text.Trim();
                Spectro spectro = new Spectro();
                // This job turns off its own button and the spectrum sum and subtract buttons by
                // hand instead of through EnableSpectre. The catch turns the same three on again.
                this.btnSommeSpectreGo.Enabled = false;
                this.btnSoustraireSpectreGo.Enabled = false;
                this.btnExtractProfil.Enabled = false;
                // The same output name fills both name parameters. Errors and progress go to
                // txtOutInfo9.
                spectro.ExtractProfil(chemin, CheminCalib(chemin), txtExtractProfilEntree.Text.Trim(), txtExtractProfilDark.Text.Trim(), txtExtractProfilOffset.Text.Trim(),
                    slant, 0.0, 0.0, 0.0, pos_y, hauteur, radioInterpolSpline.Checked, sortie, sortie, 1, ref header_2D_courant, txtOutInfo9);
                this.btnSommeSpectreGo.Enabled = true;
                this.btnSoustraireSpectreGo.Enabled = true;
                this.btnExtractProfil.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                this.btnSommeSpectreGo.Enabled = true;
                this.btnSoustraireSpectreGo.Enabled = true;
                this.btnExtractProfil.Enabled = true;
            }
        }
        #endregion

        #region Video
        private void btnRenameEffacer_Click(object sender, EventArgs e)
        {
            this.listDropRename.Items.Clear();
        }

        private void btnDataClear_Click(object sender, EventArgs e)
        {
            this.listDataDrop.Items.Clear();
        }

        private void btnRenameDrop_Click(object sender, EventArgs e)
        {
            // Copies the files dropped in listDropRename into the working folder under the name
            // typed in txtRenameDrop.
            ConvertitListe(listDropRename, txtRenameDrop);
        }

        // Copie les fichiers d'une liste de dépôt dans le répertoire de travail, en FITS standard, sous le nom générique donné
        private void ConvertitListe(ListBox liste, TextBox txtNom)
        {
            // Takes a drop list and a name box so it can be reused for any drop list. Messages
            // always go to txtOut101.
            string chemin = Get_Current_Working_Path();
            if (chemin == "") return;
            string nom = txtNom.Text.Trim();
            if (nom == "")
            {
                Message(txtOut101, "Le nom générique n'est pas fourni.", "Generic name not given.");
                return;
            }
            FileIO fileio = new FileIO();
            EnableVideo(false);
            // Outputs are numbered from 1 in list order. For example, with nom "im" and three
            // items, it writes im1, im2 and im3 with the FITS extension.
            int inom = 1;
            foreach (object item in liste.Items)
            {
                // Stops at the first file that fails to convert. Files already written are kept,
                // and the later items are not tried.
                if (!fileio.ConvertFitsToFits(item.ToString(), chemin + nom + inom.ToString() + Global.FITS, ref header_2D_courant, txtOut101)) break;
                inom++;
            }
            // Written once the loop ends, whether it went through the whole list or stopped at a
            // failure.
            Message(txtOut101, "Ok.", "Ok.");
            EnableVideo(true);
        }

        private void btnCrop2Go_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int n, x1, y1, x2, y2;
                if (!LitEntier(txt2DCropNombre, txtOut101, "Nombre d'images", "number of images", out n)) return;
                if (!LitEntier(txtCrop2X1, txtOut101, "Coordonnée X1", "X1 coordinate", out x1)) return;
                if (!LitEntier(txtCrop2Y1, txtOut101, "Coordonnée Y1", "Y1 coordinate", out y1)) return;
                if (!LitEntier(txtCrop2X2, txtOut101, "Coordonnée X2", "X2 coordinate", out x2)) return;
                if (!LitEntier(txtCrop2Y2, txtOut101, "Coordonnée Y2", "Y2 coordinate", out y2)) return;
                Processing pr = new Processing();
                EnableVideo(false);
                // Crops nom3 1 … nom3 n into nom4 1 … nom4 n with one rectangle. For example, n =
                // 3 with "a" and "b" gives a1 → b1, a2 → b2 and a3 → b3.
                for (int i = 1; i <= n; i++)
                {
                    string entree = txt2DCropNom3.Text.Trim() + i.ToString();
                    string sortie = txt2DCropNom4.Text.Trim() + i.ToString();
                    // The first image that Window cannot process ends the loop. Images already
                    // cropped are kept.
                    if (!pr.Window(chemin, entree, sortie, x1, y1, x2, y2, ref header_2D_courant)) break;
                    Message(txtOut101, chemin + entree + Global.FITS + " ---> " + chemin + sortie + Global.FITS, chemin + entree + Global.FITS + " ---> " + chemin + sortie + Global.FITS);
                }
                Message(txtOut101, "Ok.", "Ok.");
                EnableVideo(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                EnableVideo(true);
            }
        }

        private void btnSmileOk_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int n;
                double y0, rayon, angle;
                if (!LitEntier(txtSmileNumber, txtOut101, "Nombre d'images", "number of images", out n)) return;
                if (!LitReel(txtSmileY, txtOut101, "Coordonnée Y", "Y coordinate", out y0)) return;
                if (!LitReel(txtSmileRadius, txtOut101, "Rayon", "radius", out rayon)) return;
                if (!LitReel(txtSlantAngle, txtOut101, "Angle de slant", "slant angle", out angle)) return;
                Processing pr = new Processing();
                // Clears any earlier Stop click so it cannot cut short this new run.
                StopPgm = false;
                EnableVideo(false);
                // Slant3 runs only when Smile2 returns true and the angle is not zero. It reads
                // and writes the output series in place: its input and output names are both
                // txtSmileOut. (int)y0 drops the fraction toward zero, so 312.7 becomes 312.
                if (pr.Smile2(chemin, txtSmileIn.Text.Trim(), txtSmileOut.Text.Trim(), n, header_2D_courant, (int)y0, rayon, radioInterpolSpline.Checked, txtOut101) && angle != 0.0)
                    pr.Slant3(chemin, txtSmileOut.Text.Trim(), txtSmileOut.Text.Trim(), n, header_2D_courant, (int)y0, angle, radioInterpolSpline.Checked, txtOut101);
                EnableVideo(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                EnableVideo(true);
            }
        }

        private void btnTransOk_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int x1, x2, seuil;
                double coef;
                if (!LitEntier(txtTransX1, txtOut101, "Coordonnée X1", "X1 coordinate", out x1)) return;
                if (!LitEntier(txtTransX2, txtOut101, "Coordonnée X2", "X2 coordinate", out x2)) return;
                if (!LitEntier(txtTransSeuil, txtOut101, "Seuil", "threshold", out seuil)) return;
                if (!LitReel(txtTransCoef, txtOut101, "Coefficient", "coefficient", out coef)) return;
                Processing pr = new Processing();
                EnableVideo(false);
                // Corrects the image named in txtTransIn using the image named in txtTransRef,
                // between columns x1 and x2. It passes the integer threshold and double
                // coefficient from the boxes built in InitJobHandlers. The output path is reported
                // only on success.
                if (pr.CorrectTransversalium(chemin, txtTransIn.Text.Trim(), txtTransRef.Text.Trim(), txtTransOut.Text.Trim(), header_2D_courant, x1, x2, seuil, coef))
                    Message(txtOut101, chemin + txtTransOut.Text.Trim() + Global.FITS + "\r\nOk.", chemin + txtTransOut.Text.Trim() + Global.FITS + "\r\nOk.");
                EnableVideo(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                EnableVideo(true);
            }
        }

        private void btnSERFrameOK_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int n;
                if (!LitEntier(txtSERFrameN, txtOut101, "Numéro de trame", "frame number", out n)) return;
                FileIO fileio = new FileIO();
                EnableVideo(false);
                // Extracts frame n of the SER file into a FITS image. The horizontal radio button
                // gives the orientation.
                fileio.readSERFrame(chemin, txtSERFrameIn.Text.Trim(), txtSERFrameOut.Text.Trim(), n, true, radioSERHorizontal.Checked, ref header_2D_courant, txtOut101);
                EnableVideo(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                EnableVideo(true);
            }
        }

        private void btnSERGeoOK_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                double fx, fy, slant;
                if (!LitReel(txtSERGeoX, txtOut101, "Facteur X", "X factor", out fx)) return;
                if (!LitReel(txtSERGeoY, txtOut101, "Facteur Y", "Y factor", out fy)) return;
                if (!LitReel(txtSERGeoSlant, txtOut101, "Angle de slant", "slant angle", out slant)) return;
                Processing pr = new Processing();
                EnableVideo(false);
                // The scale factors and slant angle are doubles parsed with the current culture.
                // The test checkbox is passed through to ScanGeometrie.
                if (pr.ScanGeometrie(chemin, txtSERGeoIn.Text.Trim(), txtSERGeoOut.Text.Trim(), header_2D_courant, fx, fy, slant, chkSERGeoTest.Checked, txtOut101))
                    Message(txtOut101, "Ok.", "Ok.");
                EnableVideo(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                EnableVideo(true);
            }
        }

        private void btnSERQuikOK_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int dx;
                if (!LitEntier(txtSERQuickDX, txtOut101, "Largeur DX", "DX width", out dx)) return;
                FileIO fileio = new FileIO();
                // tableX starts as null and is filled by the first call through ref. It is then
                // passed to quickSERscan, which runs only when that first call returns true.
                int[] tableX = null;
                StopPgm = false;
                EnableVideo(false);
                // The Stop button is active only during the scan. StopPgm was reset just above, so
                // an earlier click has no effect on this run.
                btnSERStop.Enabled = true;
                if (fileio.appel_quickSERscan_tableX(chemin, txtSERQuickEntree.Text.Trim(), ref tableX, radioSERHorizontal.Checked, ref header_2D_courant))
                    fileio.quickSERscan(chemin, txtSERQuickEntree.Text.Trim(), txtSERQuickSortie.Text.Trim(), ref tableX, dx, true, radioSERHorizontal.Checked, ref header_2D_courant, txtOut101);
                btnSERStop.Enabled = false;
                EnableVideo(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                EnableVideo(true);
            }
        }

        private void btnSERStop_Click(object sender, EventArgs e)
        {
            // Only sets the flag that the running job reads. The click is handled only while that
            // job lets the message loop run, as Message does through DoEvents.
            StopPgm = true;
        }

        private void btnBasePath_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.SelectedPath = txtDataBase.Text.Trim();
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                string path = dlg.SelectedPath;
                // Adds a trailing backslash if there is none, so file names can be appended
                // directly. For example, "D:\data" becomes "D:\data\", while "C:\" stays as it is.
                if (path.Substring(path.Length - 1, 1) != @"\") path += @"\";
                txtDataBase.Text = path;
                // The chosen folder is stored both in the text box and in Global.DATABASE, so code
                // that reads the global sees the new base path at once.
                Global.DATABASE = path;
            }
        }
        #endregion
    }
}
