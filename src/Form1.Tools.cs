/*
 * Adds an exposure-time calculation tab to the main form and attaches extra controls to existing
 * containers: a folder box on the video tab, handlers for the two date and Julian-day conversion
 * buttons, and a button that shows an assistant window. InitEtcView must run once, after
 * tabControl1, tabVideo, Master, btnAnimJD and btnAnimDay exist, because it adds controls to them
 * and subscribes to their events. Each handler parses its text boxes and stops after a French or
 * English warning if any value is bad. Otherwise it passes the values to a new ETC or Vhelio
 * object and either lets that object write to txtOutETC or writes the returned values back into
 * the text boxes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dalsavan
{
    // Calculateur de temps de pose (ETC), dossier gnuplot et boutons date <-> jour julien de l'animation,
    // ouverture de l'assistant LISA 1
    partial class Form1
    {
        private TextBox txtAnimGnuplot;
        /// <summary>
        /// These four inputs are parsed as doubles by the first Go handler; txtOutETC is the only
        /// control the calculation objects receive.
        /// </summary>
        private TextBox txtETCMagnitude, txtETCDiametre, txtETCFNumber, txtETCEpsilon, txtOutETC;
        /// <summary>
        /// Only the selected index reaches the calculation, so item order is the code: Newton 0,
        /// SCT 1, Cassegrain 2 for the telescope, and 0 or 1 for the spectrograph list.
        /// </summary>
        private ComboBox comboETCTelescope, comboETCSpectro;
        private Button btnETCAlpyGo, btnETCUVEXGo, btnAssistantLISA1;

        partial void InitEtcView()
        {
            TabPage page = new TabPage("ETC");
            page.AutoScroll = true;
            FlowLayoutPanel flow = new FlowLayoutPanel();
            flow.FlowDirection = FlowDirection.TopDown;
            flow.WrapContents = false;
            flow.AutoSize = true;
            DialogTable t = new DialogTable(2);
            // Every field gets a default value right after creation, so the first Go click works
            // without any typing.
            txtETCMagnitude = t.Field("Magnitude");
            txtETCMagnitude.Text = "8";
            txtETCDiametre = t.Field("Diamètre / Diameter (cm)");
            txtETCDiametre.Text = "20";
            txtETCFNumber = t.Field("F/D");
            txtETCFNumber.Text = "5";
            txtETCEpsilon = t.Field("Obstruction (0-1)");
            txtETCEpsilon.Text = "0.3";
            comboETCTelescope = new ComboBox();
            // DropDownList forbids free text, and with SelectedIndex set to 0 just below, the
            // index passed to the calculation is never -1.
            comboETCTelescope.DropDownStyle = ComboBoxStyle.DropDownList;
            comboETCTelescope.Items.AddRange(new object[] { "Newton", "SCT", "Cassegrain" });
            comboETCTelescope.SelectedIndex = 0;
            t.Add("Télescope / Telescope", comboETCTelescope);
            comboETCSpectro = new ComboBox();
            comboETCSpectro.DropDownStyle = ComboBoxStyle.DropDownList;
            comboETCSpectro.Items.AddRange(new object[] { "Alpy", "LISA" });
            comboETCSpectro.SelectedIndex = 0;
            t.Add("Spectrographe / Spectrograph", comboETCSpectro);
            FlowLayoutPanel boutons = new FlowLayoutPanel();
            boutons.AutoSize = true;
            btnETCAlpyGo = new Button();
            btnETCAlpyGo.Text = "Go Alpy / LISA";
            btnETCAlpyGo.AutoSize = true;
            btnETCAlpyGo.Click += new System.EventHandler(this.btnETCAlpyGo_Click);
            boutons.Controls.Add(btnETCAlpyGo);
            btnETCUVEXGo = new Button();
            btnETCUVEXGo.Text = "Go UVEX";
            btnETCUVEXGo.AutoSize = true;
            btnETCUVEXGo.Click += new System.EventHandler(this.btnETCUVEXGo_Click);
            boutons.Controls.Add(btnETCUVEXGo);
            txtOutETC = new TextBox();
            txtOutETC.Multiline = true;
            txtOutETC.ScrollBars = ScrollBars.Both;
            txtOutETC.Size = new Size(700, 250);
            flow.Controls.Add(t);
            flow.Controls.Add(boutons);
            flow.Controls.Add(txtOutETC);
            page.Controls.Add(flow);
            // The new page is appended after the tabs that already exist.
            tabControl1.Controls.Add(page);

            // dossier de gnuplot des images de l'animation
            Label label = new Label();
            // Absolute positions inside tabVideo; the box is placed at y 1207, 3 pixels above the
            // label at 1210.
            label.Location = new Point(112, 1210);
            label.AutoSize = true;
            label.Text = "Gnuplot (dossier / folder)";
            txtAnimGnuplot = new TextBox();
            txtAnimGnuplot.Location = new Point(260, 1207);
            txtAnimGnuplot.Name = "txtAnimGnuplot";
            txtAnimGnuplot.Size = new Size(300, 20);
            this.tabVideo.Controls.Add(label);
            this.tabVideo.Controls.Add(txtAnimGnuplot);

            // Only the handlers are attached here; calling InitEtcView a second time would
            // subscribe again and each click would convert twice.
            btnAnimJD.Click += new System.EventHandler(this.btnAnimJD_Click);
            btnAnimDay.Click += new System.EventHandler(this.btnAnimDay_Click);

            btnAssistantLISA1 = new Button();
            btnAssistantLISA1.Location = new Point(1080, 657);
            btnAssistantLISA1.Name = "btnAssistantLISA1";
            btnAssistantLISA1.Size = new Size(150, 23);
            btnAssistantLISA1.Text = "Assistant LISA 1";
            btnAssistantLISA1.UseVisualStyleBackColor = true;
            btnAssistantLISA1.Click += new System.EventHandler(this.btnAssistantLISA1_Click);
            // Placed on the Master container at a fixed position, not on the new tab.
            this.Master.Controls.Add(btnAssistantLISA1);
        }

        private void btnAssistantLISA1_Click(object sender, System.EventArgs e)
        {
            frm_assistant_LISA1.Show();
        }

        // Rapport signal sur bruit Alpy 600 / LISA pour une etoile de magnitude V donnee
        private void btnETCAlpyGo_Click(object sender, System.EventArgs e)
        {
            double magnitude, diametre, fnumber, epsilon;
            // TryParse uses the current culture, so the decimal separator in a value such as "0.3"
            // must match the system settings. No range is checked, so a negative diameter or an
            // obstruction above 1 goes straight to the calculation.
            if (!double.TryParse(txtETCMagnitude.Text, out magnitude) || !double.TryParse(txtETCDiametre.Text, out diametre)
                || !double.TryParse(txtETCFNumber.Text, out fnumber) || !double.TryParse(txtETCEpsilon.Text, out epsilon))
            {
                // Exact, case-sensitive comparison: any value other than "FR" gives the English
                // message.
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Paramètre incorrect.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                else
                    MessageBox.Show("Invalid parameter.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            ETC etc = new ETC();
            // The calculation runs synchronously on the UI thread, and the button stays greyed for
            // exactly that time so it cannot be clicked again meanwhile.
            btnETCAlpyGo.Enabled = false;
            etc.Compute_ETC_Alpy(magnitude, diametre, fnumber, epsilon, comboETCTelescope.SelectedIndex, comboETCSpectro.SelectedIndex, txtOutETC);
            btnETCAlpyGo.Enabled = true;
        }

        // Rapport signal sur bruit du projet UVEX (parametres fixes dans le calcul)
        private void btnETCUVEXGo_Click(object sender, System.EventArgs e)
        {
            // Reads none of the input fields; only the output box is passed.
            ETC etc = new ETC();
            btnETCUVEXGo.Enabled = false;
            etc.Compute_ETC_UVEX(txtOutETC);
            btnETCUVEXGo.Enabled = true;
        }

        // Date (jour, mois, annee) -> jour julien
        private void btnAnimJD_Click(object sender, System.EventArgs e)
        {
            double jour;
            int mois, annee;
            // The day is parsed as a double, so a fraction such as 15.5 carries the time of day.
            // Month and year must be whole numbers, so "3.0" is rejected.
            if (!double.TryParse(txtAnimJour.Text, out jour) || !int.TryParse(txtAnimMois.Text, out mois) || !int.TryParse(txtAnimAnnee.Text, out annee))
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Date incorrecte.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                else
                    MessageBox.Show("Invalid date.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            Vhelio vhelio = new Vhelio();
            // "0.#####" keeps at most five decimals and drops trailing zeros: 2451545.123456 shows
            // as 2451545.12346, and 2451545.0 as 2451545.
            txtAnimJd.Text = vhelio.date2jd(jour, mois, annee).ToString("0.#####");
        }

        // Jour julien -> date (jour, mois, annee)
        private void btnAnimDay_Click(object sender, System.EventArgs e)
        {
            double jd;
            if (!double.TryParse(txtAnimJd.Text, out jd))
            {
                if (Global.LANGUE == "FR")
                    MessageBox.Show("Jour julien incorrect.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                else
                    MessageBox.Show("Invalid Julian day.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // ref arguments must be definitely assigned before the call, hence the zero
            // initialisers.
            double jour = 0;
            int mois = 0, annee = 0;
            Vhelio vhelio = new Vhelio();
            vhelio.jd2date(jd, ref jour, ref mois, ref annee);
            // With five decimals on the day, a Julian day to date to Julian day round trip can
            // differ by up to about 1e-5 day, under one second.
            txtAnimJour.Text = jour.ToString("0.#####");
            txtAnimMois.Text = mois.ToString();
            txtAnimAnnee.Text = annee.ToString();
        }
    }
}
