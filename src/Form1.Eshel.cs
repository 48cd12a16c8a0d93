/*
 * Builds two reduction tabs on the main form, one for the eShel chain (Eshel.Process_eShel) and
 * one for the very high resolution chain (Vhires.Process_Vhires). Each tab comes from
 * AddReductionPage and holds a table of labelled text and check boxes, a row of buttons and a
 * multi-line output box. Each Go handler copies the controls into a parameter object, parsing the
 * numeric fields in a fixed order and stopping at the first one that fails. It then normalises the
 * folder path, clears Form1.StopPgm and starts the processing. The form's header_2D_courant is
 * passed by reference, so a run can replace the current 2D header.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dalsavan
{
    // Vues des reductions eShel (Eshel.Process_eShel) et tres haute resolution (Vhires.Process_Vhires)
    partial class Form1
    {
        /// <summary>
        /// Controls of the eShel tab. InitEshelView creates and labels them, and btnEshelGo_Click
        /// reads them. The handler is attached only after they exist.
        /// </summary>
        private TextBox txtEshelPath, txtEshelGenerique, txtEshelNb, txtEshelObjet, txtEshelOffset, txtEshelDark, txtEshelFlat;
        private TextBox txtEshelTung, txtEshelLed, txtEshelThar, txtEshelCosmetique, txtEshelAtmosphere, txtEshelReponse;
        private TextBox txtEshelInstrument, txtEshelSite, txtEshelObservateur, txtEshelLongitude, txtEshelLatitude, txtEshelAltitude;
        private TextBox txtEshelAOD, txtEshelTemperature, txtEshelLa1, txtEshelLa2, txtEshelShiftRV, txtEshelDecalage, txtEshelResolution;
        private TextBox txtEshelRA_H, txtEshelRA_M, txtEshelRA_S, txtEshelDEC_D, txtEshelDEC_M, txtEshelDEC_S, txtEshelOut;
        private CheckBox chkEshelAtmoAuto, chkEshelBinOpt, chkEshelMerging, chkEshelCosmique, chkEshelAddObservateur, chkEshelNorme;
        private CheckBox chkEshelRV, chkEshelMedian, chkEshelPerOrder, chkEshelSigma, chkEshelSmoothBlaze, chkEshelSumBefore;
        private CheckBox chkEshelTest, chkEshelTest2, chkEshelDelTempo, chkEshelInterpol;
        private Button btnEshelSetup, btnEshelGo;

        /// <summary>
        /// Controls of the Vhires tab. They are created by InitVhiresView and read by
        /// btnVhiresGo_Click.
        /// </summary>
        private TextBox txtVhiresPath, txtVhiresGenerique, txtVhiresNb, txtVhiresObjet, txtVhiresOffset, txtVhiresDark, txtVhiresFlat;
        private TextBox txtVhiresTung, txtVhiresThar, txtVhiresCosmetique, txtVhiresReponse, txtVhiresInstrument, txtVhiresSite;
        private TextBox txtVhiresObservateur, txtVhiresLongitude, txtVhiresLatitude, txtVhiresAltitude, txtVhiresBinning, txtVhiresPixel;
        private TextBox txtVhiresRefLambda, txtVhiresRefX, txtVhiresRefY, txtVhiresDecalage, txtVhiresVitesse, txtVhiresModeMedian;
        private TextBox txtVhiresForceCosmique, txtVhiresOut;
        private CheckBox chkVhiresCCF, chkVhiresCosmique, chkVhiresDivTung, chkVhiresVerif, chkVhiresNormalisation;
        private CheckBox chkVhiresAddObservateur, chkVhiresMedian, chkVhiresDelTempo, chkVhiresInterpol;
        private Button btnVhiresGo;

        // une page de l'onglet : table des champs, rangee de boutons, boite de sortie
        private DialogTable AddReductionPage(string titre, out TextBox txtOutPage, out FlowLayoutPanel boutons)
        {
            // Each call creates a new TabPage and appends it to tabControl1, so the order of the
            // Init calls sets the tab order. AutoScroll lets a field table taller than the tab be
            // scrolled.
            TabPage page = new TabPage(titre);
            page.AutoScroll = true;
            // A top-down panel that does not wrap and sizes itself stacks the table, the button
            // row and the output box vertically. When the stack grows past the tab, the page's
            // AutoScroll takes over.
            FlowLayoutPanel flow = new FlowLayoutPanel();
            flow.FlowDirection = FlowDirection.TopDown;
            flow.WrapContents = false;
            flow.AutoSize = true;
            // The field table is returned to the caller, which fills it row by row with Field and
            // Check calls. Rows appear in the order of those calls.
            DialogTable t = new DialogTable(3);
            boutons = new FlowLayoutPanel();
            boutons.AutoSize = true;
            // The output box is handed back through an out parameter. The caller keeps it in its
            // own field (txtEshelOut, txtVhiresOut, txtStdOut) and gives it to the parsing helpers
            // and the processing call.
            txtOutPage = new TextBox();
            txtOutPage.Multiline = true;
            txtOutPage.ScrollBars = ScrollBars.Both;
            txtOutPage.Size = new Size(900, 250);
            flow.Controls.Add(t);
            flow.Controls.Add(boutons);
            flow.Controls.Add(txtOutPage);
            page.Controls.Add(flow);
            tabControl1.Controls.Add(page);
            return t;
        }

        /// <summary>
        /// Buttons are appended to the row in call order, so on the eShel tab Setup sits before Go.
        /// The handler is wired here, so the caller only supplies the delegate.
        /// </summary>
        private Button AddButton(FlowLayoutPanel boutons, string texte, EventHandler click)
        {
            Button b = new Button();
            b.Text = texte;
            b.AutoSize = true;
            b.Click += click;
            boutons.Controls.Add(b);
            return b;
        }

        partial void InitEshelView()
        {
            FlowLayoutPanel boutons;
            DialogTable t = AddReductionPage("eShel", out txtEshelOut, out boutons);
            txtEshelPath = t.Field("Répertoire / Folder");
            // The folder field is preset to Global.WORKING_PATH. All other fields start empty
            // until the defaults at the end of this method.
            txtEshelPath.Text = Global.WORKING_PATH;
            txtEshelGenerique = t.Field("Nom générique / Generic name");
            txtEshelNb = t.Field("Nombre / Number");
            txtEshelObjet = t.Field("Objet / Object");
            txtEshelOffset = t.Field("Offset (calib\\)");
            txtEshelDark = t.Field("Dark (calib\\)");
            txtEshelFlat = t.Field("PRNU (calib\\)");
            txtEshelTung = t.Field("Tungstène / Tungsten");
            txtEshelLed = t.Field("LED");
            txtEshelThar = t.Field("ThAr");
            txtEshelCosmetique = t.Field("Cosmétique / Cosmetic");
            txtEshelAtmosphere = t.Field("Transmission atmosphérique");
            txtEshelReponse = t.Field("Réponse / Response");
            txtEshelInstrument = t.Field("Instrument");
            txtEshelSite = t.Field("Site");
            txtEshelObservateur = t.Field("Observateur / Observer");
            txtEshelLongitude = t.Field("Longitude");
            txtEshelLatitude = t.Field("Latitude");
            txtEshelAltitude = t.Field("Altitude");
            txtEshelAOD = t.Field("AOD");
            txtEshelTemperature = t.Field("Température tungstène (K)");
            txtEshelLa1 = t.Field("Normalisation lambda 1");
            txtEshelLa2 = t.Field("Normalisation lambda 2");
            txtEshelShiftRV = t.Field("Décalage en vitesse / RV shift");
            txtEshelDecalage = t.Field("Delta heure / Delta hour");
            txtEshelResolution = t.Field("Résolution / Resolution");
            txtEshelRA_H = t.Field("AD / RA (h)");
            txtEshelRA_M = t.Field("AD / RA (m)");
            txtEshelRA_S = t.Field("AD / RA (s)");
            txtEshelDEC_D = t.Field("DEC (°)");
            txtEshelDEC_M = t.Field("DEC (')");
            txtEshelDEC_S = t.Field("DEC (\")");
            // Check boxes follow the text fields in the same table and all start unchecked. Most
            // of them map one to one onto a boolean of ESHEL_PARAM in the Go handler.
            chkEshelAtmoAuto = t.Check("Transmission atmo. auto");
            chkEshelBinOpt = t.Check("Extraction optimale / Optimal binning");
            chkEshelMerging = t.Check("Ajustement fusion / Order merging");
            chkEshelCosmique = t.Check("Cosmiques / Cosmic rays");
            chkEshelAddObservateur = t.Check("Ajouter observateur / Add observer");
            chkEshelNorme = t.Check("Normalisation");
            chkEshelRV = t.Check("Correction héliocentrique / Heliocentric RV");
            chkEshelMedian = t.Check("Filtre médian / Median filter");
            chkEshelPerOrder = t.Check("Réponse par ordre / Response per order");
            chkEshelSigma = t.Check("Sigma clipping");
            chkEshelSmoothBlaze = t.Check("Lisser blaze / Smooth blaze");
            chkEshelSumBefore = t.Check("Somme avant / Sum before");
            chkEshelTest = t.Check("Contrôle calibration / Calibration check");
            chkEshelTest2 = t.Check("Contrôle ordres / Orders check");
            chkEshelDelTempo = t.Check("Effacer intermédiaires / Remove temporary");
            chkEshelInterpol = t.Check("Interpolation spline");
            // Number, AOD, temperature, site coordinates, normalisation wavelengths, RV shift and
            // hour offset get numeric defaults, e.g. AOD 0.1 and tungsten temperature 2800 K.
            // Without them, a first Go would hand these fields to the parser with no value typed
            // in.
            txtEshelNb.Text = "1";
            txtEshelAOD.Text = "0.1";
            txtEshelTemperature.Text = "2800";
            txtEshelLongitude.Text = txtEshelLatitude.Text = txtEshelAltitude.Text = "0";
            txtEshelLa1.Text = txtEshelLa2.Text = txtEshelShiftRV.Text = txtEshelDecalage.Text = "0";
            // Setup shows the frm_setup_eshel form without recreating it. The same instance is
            // read again at Go time: its AUTO_ORDRES goes into param, and the form itself is
            // passed to Process_eShel.
            btnEshelSetup = AddButton(boutons, "Setup", delegate { frm_setup_eshel.Show(); });
            btnEshelGo = AddButton(boutons, "Go", btnEshelGo_Click);
        }

        private void btnEshelGo_Click(object sender, EventArgs e)
        {
            ESHEL_PARAM param = new ESHEL_PARAM();
            param.nom_generique = txtEshelGenerique.Text.Trim();
            // Parsing helpers return false to stop the handler at the first field they reject.
            // Fields after that one are not read, and the partly filled ESHEL_PARAM is discarded
            // without any processing. For example, a bad Nombre stops the handler before Longitude
            // is looked at.
            if (!LitEntier(txtEshelNb, txtEshelOut, "Nombre", "number", out param.nb)) return;
            param.nom_objet = txtEshelObjet.Text.Trim();
            param.nom_offset = txtEshelOffset.Text.Trim();
            param.nom_dark = txtEshelDark.Text.Trim();
            param.nom_flat = txtEshelFlat.Text.Trim();
            param.nom_tung = txtEshelTung.Text.Trim();
            param.nom_led = txtEshelLed.Text.Trim();
            param.nom_thar = txtEshelThar.Text.Trim();
            param.nom_cosmetique = txtEshelCosmetique.Text.Trim();
            param.nom_atmosphere = txtEshelAtmosphere.Text.Trim();
            // File names and text fields are only trimmed, never checked here. An empty box gives
            // an empty string to the processing.
            param.reponse = txtEshelReponse.Text.Trim();
            param.instrument = txtEshelInstrument.Text.Trim();
            param.observatoire = txtEshelSite.Text.Trim();
            param.observateur = txtEshelObservateur.Text.Trim();
            // Real-valued fields are read top to bottom in the table's order, so the first invalid
            // one in that order is the one that ends the click.
            if (!LitReel(txtEshelLongitude, txtEshelOut, "Longitude", "longitude", out param.longitude)) return;
            if (!LitReel(txtEshelLatitude, txtEshelOut, "Latitude", "latitude", out param.latitude)) return;
            if (!LitReel(txtEshelAltitude, txtEshelOut, "Altitude", "altitude", out param.altitude)) return;
            if (!LitReel(txtEshelAOD, txtEshelOut, "AOD", "AOD", out param.AOD)) return;
            if (!LitReel(txtEshelTemperature, txtEshelOut, "Température tungstène", "tungsten temperature", out param.temperature)) return;
            if (!LitReel(txtEshelLa1, txtEshelOut, "Normalisation lambda 1", "normalisation lambda 1", out param.la1)) return;
            if (!LitReel(txtEshelLa2, txtEshelOut, "Normalisation lambda 2", "normalisation lambda 2", out param.la2)) return;
            if (!LitReel(txtEshelShiftRV, txtEshelOut, "Décalage en vitesse", "RV shift", out param.shift_RV)) return;
            if (!LitReel(txtEshelDecalage, txtEshelOut, "Delta heure", "delta hour", out param.decalage)) return;
            // Resolution is kept as trimmed text and not parsed. The RA/DEC boxes are likewise
            // passed as raw text in the processing call.
            param.resolution = txtEshelResolution.Text.Trim();
            param.atmo_auto = chkEshelAtmoAuto.Checked;
            // This flag comes from the Setup form, not from this tab, so it reflects whatever was
            // set there before Go.
            param.auto_ordres = frm_setup_eshel.AUTO_ORDRES;
            param.bin_opt = chkEshelBinOpt.Checked;
            param.compute_order_merging = chkEshelMerging.Checked;
            param.cosmique = chkEshelCosmique.Checked;
            param.flag_add_nom_observateur = chkEshelAddObservateur.Checked;
            param.flag_norme = chkEshelNorme.Checked;
            param.flag_RV = chkEshelRV.Checked;
            param.median_filter = chkEshelMedian.Checked;
            param.per_order = chkEshelPerOrder.Checked;
            param.sigma_clipping = chkEshelSigma.Checked;
            param.smooth_blaze = chkEshelSmoothBlaze.Checked;
            param.sum_before = chkEshelSumBefore.Checked;
            param.test = chkEshelTest.Checked;
            param.test2 = chkEshelTest2.Checked;

            // A missing trailing separator is added, e.g. "D:\obs" becomes "D:\obs\", while
            // "D:\obs\" and "D:/obs/" are left as they are. An empty folder stays empty.
            string path = txtEshelPath.Text.Trim();
            if (path.Length != 0 && !path.EndsWith("\\") && !path.EndsWith("/")) path = path + "\\";
            // Receives a name from Process_eShel through ref. It is dropped when the handler
            // returns.
            string gen_out2 = "";
            // The static StopPgm flag is cleared before each run, so a value left true by an
            // earlier run does not carry into this one.
            Form1.StopPgm = false;
            // A new Eshel is created per click. Between runs only header_2D_courant and the Setup
            // form carry state.
            Eshel eshel = new Eshel();
            // The check boxes for removing intermediate files and for spline interpolation are
            // passed as separate arguments rather than through param. txtEshelOut is the output
            // box given to the run.
            eshel.Process_eShel(path, frm_setup_eshel, param, ref header_2D_courant, ref gen_out2, chkEshelDelTempo.Checked, chkEshelInterpol.Checked,
                txtEshelRA_H.Text, txtEshelRA_M.Text, txtEshelRA_S.Text, txtEshelDEC_D.Text, txtEshelDEC_M.Text, txtEshelDEC_S.Text, txtEshelOut);
        }

        /// <summary>
        /// Same layout as the eShel tab, but without a Setup button. All settings for this chain
        /// come from the tab itself.
        /// </summary>
        partial void InitVhiresView()
        {
            FlowLayoutPanel boutons;
            DialogTable t = AddReductionPage("Vhires", out txtVhiresOut, out boutons);
            txtVhiresPath = t.Field("Répertoire / Folder");
            txtVhiresPath.Text = Global.WORKING_PATH;
            txtVhiresGenerique = t.Field("Nom générique / Generic name");
            txtVhiresNb = t.Field("Nombre / Number");
            txtVhiresObjet = t.Field("Objet / Object");
            txtVhiresOffset = t.Field("Offset (calib\\)");
            txtVhiresDark = t.Field("Dark (calib\\)");
            txtVhiresFlat = t.Field("PRNU (calib\\)");
            txtVhiresTung = t.Field("Tungstène / Tungsten");
            txtVhiresThar = t.Field("ThAr");
            txtVhiresCosmetique = t.Field("Cosmétique / Cosmetic");
            txtVhiresReponse = t.Field("Réponse / Response");
            txtVhiresInstrument = t.Field("Instrument");
            txtVhiresSite = t.Field("Site");
            txtVhiresObservateur = t.Field("Observateur / Observer");
            txtVhiresLongitude = t.Field("Longitude");
            txtVhiresLatitude = t.Field("Latitude");
            txtVhiresAltitude = t.Field("Altitude");
            txtVhiresBinning = t.Field("Binning");
            txtVhiresPixel = t.Field("Pixel (microns)");
            txtVhiresRefLambda = t.Field("Lambda de référence / Ref. wavelength");
            txtVhiresRefX = t.Field("X de référence / Ref. X");
            txtVhiresRefY = t.Field("Y de référence / Ref. Y");
            txtVhiresDecalage = t.Field("Delta heure / Delta hour");
            txtVhiresVitesse = t.Field("Vitesse radiale / Radial velocity");
            txtVhiresModeMedian = t.Field("Mode médian (0, 1, 2)");
            txtVhiresForceCosmique = t.Field("Force cosmiques / Cosmic strength");
            chkVhiresCCF = t.Check("Calcul CCF / Compute CCF");
            chkVhiresCosmique = t.Check("Cosmiques / Cosmic rays");
            chkVhiresDivTung = t.Check("Division tungstène / Divide by tungsten");
            chkVhiresVerif = t.Check("Mode vérification / Check mode");
            chkVhiresNormalisation = t.Check("Normalisation");
            chkVhiresAddObservateur = t.Check("Ajouter observateur / Add observer");
            chkVhiresMedian = t.Check("Filtre médian / Median filter");
            chkVhiresDelTempo = t.Check("Effacer intermédiaires / Remove temporary");
            chkVhiresInterpol = t.Check("Interpolation spline");
            // Number and binning default to 1, and the other numeric fields to 0. Pixel size has
            // no default, unlike the rest.
            txtVhiresNb.Text = "1";
            txtVhiresBinning.Text = "1";
            txtVhiresLongitude.Text = txtVhiresLatitude.Text = txtVhiresAltitude.Text = "0";
            txtVhiresRefLambda.Text = txtVhiresRefX.Text = txtVhiresRefY.Text = "0";
            txtVhiresDecalage.Text = txtVhiresVitesse.Text = txtVhiresModeMedian.Text = txtVhiresForceCosmique.Text = "0";
            btnVhiresGo = AddButton(boutons, "Go", btnVhiresGo_Click);
        }

        /// <summary>
        /// Nombre, binning, median mode and cosmic strength are read as integers and the rest as
        /// reals. As on the eShel tab, the first rejected field ends the handler.
        /// </summary>
        private void btnVhiresGo_Click(object sender, EventArgs e)
        {
            VHIRES_PARAM param = new VHIRES_PARAM();
            param.nom_generique = txtVhiresGenerique.Text.Trim();
            if (!LitEntier(txtVhiresNb, txtVhiresOut, "Nombre", "number", out param.nb)) return;
            param.nom_objet = txtVhiresObjet.Text.Trim();
            param.nom_offset = txtVhiresOffset.Text.Trim();
            param.nom_dark = txtVhiresDark.Text.Trim();
            param.nom_flat = txtVhiresFlat.Text.Trim();
            param.nom_tung = txtVhiresTung.Text.Trim();
            param.nom_thar = txtVhiresThar.Text.Trim();
            param.nom_cosmetique = txtVhiresCosmetique.Text.Trim();
            param.nom_reponse = txtVhiresReponse.Text.Trim();
            param.instrument = txtVhiresInstrument.Text.Trim();
            param.observatoire = txtVhiresSite.Text.Trim();
            param.observateur = txtVhiresObservateur.Text.Trim();
            if (!LitReel(txtVhiresLongitude, txtVhiresOut, "Longitude", "longitude", out param.longitude)) return;
            if (!LitReel(txtVhiresLatitude, txtVhiresOut, "Latitude", "latitude", out param.latitude)) return;
            if (!LitReel(txtVhiresAltitude, txtVhiresOut, "Altitude", "altitude", out param.altitude)) return;
            if (!LitEntier(txtVhiresBinning, txtVhiresOut, "Binning", "binning", out param.binning)) return;
            if (!LitReel(txtVhiresPixel, txtVhiresOut, "Pixel", "pixel", out param.pixel_size)) return;
            if (!LitReel(txtVhiresRefLambda, txtVhiresOut, "Lambda de référence", "reference wavelength", out param.ref_lambda)) return;
            if (!LitReel(txtVhiresRefX, txtVhiresOut, "X de référence", "reference X", out param.ref_x)) return;
            if (!LitReel(txtVhiresRefY, txtVhiresOut, "Y de référence", "reference Y", out param.ref_y)) return;
            if (!LitReel(txtVhiresDecalage, txtVhiresOut, "Delta heure", "delta hour", out param.decalage)) return;
            if (!LitReel(txtVhiresVitesse, txtVhiresOut, "Vitesse radiale", "radial velocity", out param.vitesse_radiale)) return;
            if (!LitEntier(txtVhiresModeMedian, txtVhiresOut, "Mode médian", "median mode", out param.mode_median)) return;
            if (!LitEntier(txtVhiresForceCosmique, txtVhiresOut, "Force cosmiques", "cosmic strength", out param.force_cosmique)) return;
            // Only these five boxes go into VHIRES_PARAM. Add-observer, median filter,
            // temporary-file removal and interpolation are passed as separate arguments of
            // Process_Vhires.
            param.compute_CCF = chkVhiresCCF.Checked;
            param.cosmique = chkVhiresCosmique.Checked;
            param.div_tung = chkVhiresDivTung.Checked;
            param.mode_verif = chkVhiresVerif.Checked;
            param.normalisation = chkVhiresNormalisation.Checked;

            string path = txtVhiresPath.Text.Trim();
            // Same separator rule as the eShel handler: "D:\obs" becomes "D:\obs\", and an empty
            // folder stays empty.
            if (path.Length != 0 && !path.EndsWith("\\") && !path.EndsWith("/")) path = path + "\\";
            // Locals that only receive Process_Vhires's by-ref results: output names, the
            // wavelength and position lists, coefficients A0 to A4 and the quick JD and RV values.
            // The lists start with length 0, and everything is discarded when the handler returns.
            string gen_out2 = "", nom_sortie = "";
            double[] liste_lambda = new double[0], liste_position = new double[0];
            double A0 = 0, A1 = 0, A2 = 0, A3 = 0, A4 = 0, quick_jd = 0, quick_rv1 = 0, quick_rv2 = 0;
            Form1.StopPgm = false;
            Vhires vhires = new Vhires();
            // header_2D_courant is passed by reference, so the run can replace the form's current
            // 2D header, as on the eShel tab.
            vhires.Process_Vhires(path, param, ref header_2D_courant, ref gen_out2, chkVhiresDelTempo.Checked, chkVhiresInterpol.Checked,
                ref liste_lambda, ref liste_position, ref A0, ref A1, ref A2, ref A3, ref A4,
                chkVhiresAddObservateur.Checked, ref nom_sortie, ref quick_jd, ref quick_rv1, ref quick_rv2,
                chkVhiresMedian.Checked, txtVhiresOut);
        }
    }
}
