/*
 * Sets up the main window's starting state from saved user settings and shared static values in
 * Global. The order matters: the interface language and file extension are read first,
 * InitializeComponent then builds the controls, and only after that does the constructor record
 * the designer layout, normalize the database folder into Global.DATABASE and switch number
 * formatting to a "." decimal separator. It then creates each tool dialog once with this form as
 * owner. Finally it copies stored settings into text boxes, radio buttons and dialog properties,
 * leaving many action buttons and option fields disabled.
 */
#region Using directives
using System.IO;
using System.Resources;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
#endregion

namespace dalsavan

{
    public partial class Form1 : System.Windows.Forms.Form
    {
        // US culture
        System.Globalization.CultureInfo EnglishCulture = new System.Globalization.CultureInfo("en-US");
        // French culture
        System.Globalization.CultureInfo FrenchCulture = new System.Globalization.CultureInfo("fr-FR");
        int wide_y = 150; // graph height (small)
        int m_file_priority = 1;
        int m_index_input_dialog_box = 1;
        bool m_work_directory = true;
        /// <summary>
        /// Has a fixed ten slots. Every entry starts as null, so code reading the history must
        /// allow for null until a command has been stored in that slot.
        /// </summary>
        string[] Command_History_List = new string[10];
        /// <summary>
        /// These four positions start at -1, which is not a valid zero-based position, until other
        /// code in the class assigns them.
        /// </summary>
        int last_pos1 = -1;
        int last_pos2 = -1;
        int erase_pos1 = -1;
        int erase_pos2 = -1;
        /// <summary>
        /// Starts as an empty string rather than null, so string operations on it do not throw
        /// before a name has been saved.
        /// </summary>
        string save_nom_courant = "";
        /// <summary>
        /// The 2.0 default does not last: the constructor overwrites it with the stored RatioMax
        /// setting before the form can be shown.
        /// </summary>
        public double BorneSup = 2.0;
        string save_nom_courant_image = "";

        //------------------------
        // Construction du Form
        //------------------------
        public Form1()
        {
            // language
            Global.LANGUE = dalsavan.Properties.Settings.Default.LANGUE;
            if (Global.LANGUE == "FR")
            {
                // Setting CurrentUICulture before InitializeComponent matters when the designer
                // code loads localized resources, because a ResourceManager picks resources by
                // this culture. Set afterwards, it would only affect resources read later.
                System.Threading.Thread.CurrentThread.CurrentUICulture = FrenchCulture;
            }
            else
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = EnglishCulture;
            }

            // file type
            Global.FITS = dalsavan.Properties.Settings.Default.FITS;

            //
            // Requis pour la prise en charge du Concepteur Windows Forms
            //
            InitializeComponent();

            //------------------------------------------
            // Management of all different form components
            //------------------------------------------
            m_ref_win_size = this.Size;
            // m_resize_calib keeps only the tab control's position and size. m_resize_image holds
            // the image tab's track bars, buttons, group box, labels, range boxes, panels, scroll
            // bars and picture size. m_resize_profil holds the profile panels, the normalization
            // scroll bar and the plot size.
            m_resize_calib.pos_Tab = tabControl1.Location;
            m_resize_calib.size_Tab = tabControl1.Size;
            m_resize_image.pos_trackBarSh = trackBarSh.Location;
            m_resize_image.size_trackBarSh = trackBarSh.Size;
            m_resize_image.pos_trackBarSb = trackBarSb.Location;
            m_resize_image.size_trackBarSb = trackBarSb.Size;
            m_resize_image.pos_btnSaveImage = btnSaveImage.Location;
            m_resize_image.pos_btn_header_2D = btn_header_2D.Location;
            m_resize_image.pos_btnComputeFWHM = btnComputeFWHM.Location;
            m_resize_image.pos_btnComputeStat = btnComputeStat.Location;
            m_resize_image.pos_btnComputeTilt = btnComputeTilt.Location;
            m_resize_image.pos_btnComputeSlant = btnComputeSlant.Location;
            m_resize_image.pos_btnComputePSF = btnComputePSF.Location;
            m_resize_image.pos_groupXY = groupXY.Location;
            m_resize_image.pos_lbl_Domaine = lbl_Domaine.Location;
            m_resize_image.pos_lblDispSh = lblDispSh.Location;
            m_resize_image.pos_lblDispSb = lblDispSb.Location;
            m_resize_image.pos_txtRangeMax = txtRangeMax.Location;
            m_resize_image.pos_txtRangeMin = txtRangeMin.Location;
            // panel_Image3 and panel_Image4 receive Locations even though their names lack the
            // pos_ prefix used by the surrounding position fields.
            m_resize_image.panel_Image3 = panel_Image3.Location;
            m_resize_image.panel_Image4 = panel_Image4.Location;
            m_resize_image.pos_hScrollBar = hScrollBar.Location;
            m_resize_image.pos_vScrollBar = vScrollBar.Location;
            m_resize_image.size_hScrollBar = hScrollBar.Size;
            m_resize_image.size_vScrollBar = vScrollBar.Size;
            // Only the picture box's size is kept, not its position.
            m_resize_image.size_picDisplay = picDisplay.Size;
            //
            m_resize_profil.panel_Profil1 = panel_Profil1.Location;
            m_resize_profil.panel_Profil2 = panel_Profil2.Location;
            m_resize_profil.pos_hScrollNorm = hScrollNorm.Location;
            m_resize_profil.size_hScrollNorm = hScrollNorm.Size;
            m_resize_profil.size_picPlot3 = picPlot3.Size;
            //
            Global.APPLICATION = "i-Spec";
            Global.VERSION = "i=Spec V1.0.0";
            // Both branches assign the same caption, so the chosen language does not change the
            // window title.
            if (Global.LANGUE == "FR")
            {
                this.Text = "i-Spec - V1.0.0";
            }
            else
            {
                this.Text = "i-Spec - V1.0.0";
            }
            // Checking one radio button of a pair is enough: a WinForms radio button with
            // AutoCheck set clears the other buttons in the same container when it becomes
            // checked.
            if (Global.LANGUE == "FR")
            {
                radioFrancais.Checked = true;
            }
            else
            {
                radioAnglais.Checked = true;
            }
            if (Global.FITS == ".fit")
            {
                radioFIT.Checked = true;
            }
            else
            {
                radioFITS.Checked = true;
            }
            //
            txtDataBase.Text = dalsavan.Properties.Settings.Default.DataBase;
            string d = dalsavan.Properties.Settings.Default.DataBase;
            // Ensures a non-empty folder ends with a backslash, so file names can be appended by
            // plain concatenation. For example, "D:\Spectra" becomes "D:\Spectra\", and
            // "D:\Spectra\" stays as it is. An empty setting stays empty, which turns later
            // lookups into bare file names.
            if (d.Length > 0)
            {
                if (d.Substring(d.Length - 1, 1) != "\\")
                {
                    d = d + "\\";
                }
            }
            Global.DATABASE = d;
            //------------------------
            // change programme culture
            //------------------------
            CultureInfo clonculture = (CultureInfo)CultureInfo.CurrentCulture.Clone(); // check modif
            clonculture.NumberFormat.NumberDecimalSeparator = "."; // check modif
            // From here on, number-to-text conversions on this thread use "." as the decimal
            // separator. A stored 1.5 fills its box as "1.5" even under a French culture that
            // would show "1,5". Parsing with the current culture on this thread also expects ".";
            // the settings ToString calls below rely on this statement coming first.
            Thread.CurrentThread.CurrentCulture = clonculture;

            //------------------
            // Windows Display
            //------------------
            frm_normalise = new Normalisation();
            frm_normalise.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_normalise2 = new Normalisation2();
            frm_normalise2.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_decouper = new Decouper();
            frm_decouper.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_H2O = new RemoveH2O();
            frm_H2O.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_gauss = new FiltrageGauss();
            frm_gauss.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_header = new DisplayHeaderFits();
            frm_header.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_header_2D = new DisplayHeader2D();
            frm_header_2D.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_setup_eshel = new DisplaySetupeShel();
            frm_setup_eshel.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_shift = new Shift();
            frm_shift.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_math = new Arithmetique();
            frm_math.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_dispersion = new Dispersion();
            frm_dispersion.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_binning = new Binning();
            frm_binning.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_fwhm = new Fwhm();
            frm_fwhm.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box

            // flag records whether hd74280.dat exists in the database folder. It must be computed
            // after Global.DATABASE is set. The same value goes to the DisplayDataBase constructor
            // and its flag_NOA property, and to the AssistantLISA2 and MakeReponse constructors,
            // so all three start with one consistent answer.
            bool flag;
            // With an empty database setting this path is only the file name, which File.Exists
            // resolves against the process's current directory.
            if (File.Exists(Global.DATABASE + "hd74280.dat"))
            {
                frm_display_database = new DisplayDataBase(true);
                frm_display_database.flag_NOA = true;
                flag = true;
            }
            else
            {
                frm_display_database = new DisplayDataBase(false);
                frm_display_database.flag_NOA = false;
                flag = false;
            }
            frm_display_database.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box

            // Created before the settings block because frm_assistant_LISA1 and
            // frm_assistant_LISA2 receive many stored values as properties later in this
            // constructor.
            frm_assistant_LISA1 = new AssistantLISA();
            frm_assistant_LISA1.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            // Has to follow the file check, since its constructor takes flag.
            frm_assistant_LISA2 = new AssistantLISA2(flag);
            frm_assistant_LISA2.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_ratio = new MakeRatio();
            frm_ratio.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_reponse = new MakeReponse(flag);
            frm_reponse.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            frm_editer = new Editer();
            frm_editer.Owner = this; // interdire de faire "back" sur la fenetre mère du dialog box
            //
            // initialisation des variables
            //
            // display window
            trackBarSh.Value = trackBarSh.Maximum;
            trackBarSb.Value = 0;
            // These pan dimensions copy the picture boxes' current sizes. Because they are read
            // after InitializeComponent and before any resize, they match the designer layout.
            m_panWidth = picDisplay.Width;
            m_panHeight = picDisplay.Height;
            m_panWidthNorm = picPlot3.Width;
            //
            m_scale_profil = 0.05;
            m_mouse_x_profil = 0; // ligne colorée dans le profil actif
            m_profil_valide = false; // profil défini ou non
            m_courant_max = 0.0; // Définition du maximum de la courbe du profil
            m_courant_min = 0.0; // Définition du minimum de la courbe du profil (pour le résidu)
            m_cursor_color = 0;
            m_nb_graph_to_plot = 1;
            //
            radio_FITS.Checked = true;
            radioHorizontal.Checked = true;
            radioMaxim1.Checked = true;
            radioSomme.Checked = true;
            radioSomme2D.Checked = true;
            //
            btnSaveProfil.Enabled = false;
            btnSaveImage.Enabled = false;
            btn_header_2D.Enabled = false;
            //
            btn_Decouper.Enabled = false;
            btn_H2O.Enabled = false;
            btn_Dispersion.Enabled = false;
            btn_Reponse.Enabled = false;
            btn_Normalisation.Enabled = false;
            btn_Normalisation2.Enabled = false;
            btn_Filtrage.Enabled = false;
            btn_header.Enabled = false;
            btn_Shift.Enabled = false;
            btn_Math.Enabled = false;

            btnComputeSlant.Enabled = false;
            btnComputeTilt.Enabled = false;
            btnComputeStat.Enabled = false;
            btnComputeFWHM.Enabled = false;
            btnComputePSF.Enabled = false;
            btn_DisplayDataBase.Enabled = true;
            btn_FWHM.Enabled = false;
            btn_Ratio.Enabled = false;
            BtnCopier.Enabled = false;
            btn_Editer.Enabled = false;
            BtnCopier.Enabled = false;
            btnSmileStop.Enabled = false;
            btnSERStop.Enabled = false;

            // header_2D_courant is passed by ref, so Clear_Header_2D works on the field itself
            // rather than on a copy.
            Clear_Header_Profil();
            Clear_Header_2D(ref header_2D_courant);

            // The position and intensity labels start with their axis prefixes only. The other
            // display labels start empty, so no stale designer text shows before data is loaded.
            lblPos2X.Text = "X :";
            lblPos2Y.Text = "Y :";
            lblIntensite2.Text = "I : ";
            lblDisplayImage.Text = "";
            lbl_display_date.Text = "";
            lbl_display_ti.Text = "";
            lblPlot11.Text = "";
            lblPlot12.Text = "";
            lblPlot13.Text = "";
            lblPlot14.Text = "";
            lblHelioType.Text = "";
            lblHelioMagnitude.Text = "";
            //
            m_SelectRcPen = new System.Drawing.Pen(Color.OrangeRed);
            m_SelectRcPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            // A zero-sized rectangle at the origin means nothing is selected yet.
            m_SelectRcDraw.X = 0;
            m_SelectRcDraw.Y = 0;
            m_SelectRcDraw.Width = 0;
            m_SelectRcDraw.Height = 0;
            m_SelectRcSky = new System.Drawing.Pen(Color.GreenYellow);
            m_SelectRcSky.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            m_SelectRcBin = new System.Drawing.Pen(Color.LightSkyBlue);
            m_SelectRcBin.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

            //
            if (Global.LANGUE == "FR")
            {
                this.comboZoom.Items.AddRange(new object[] { "Complet", "x 0.10", "x 0.25", "x 0.50", "x 1.00", "x 2.00" });
            }
            else
            {
                this.comboZoom.Items.AddRange(new object[] { "Full", "x 0.10", "x 0.25", "x 0.50", "x 1.00", "x 2.00" });
            }
            this.comboZoom.SelectedIndex = 0;
            comboZoom.Enabled = false;
            // Both drawing surfaces use a crosshair cursor for picking points.
            picDisplay.Cursor = Cursors.Cross;
            picPlot3.Cursor = Cursors.Cross;
            //
            txtPath.Text = dalsavan.Properties.Settings.Default.working_path;
            // m_check_file_exist is copied straight from its setting.
            m_check_file_exist = dalsavan.Properties.Settings.Default.check_file_exist;
            txtAnimJour.Text = dalsavan.Properties.Settings.Default.AnimJour;
            txtAnimMois.Text = dalsavan.Properties.Settings.Default.AnimMois;
            txtAnimAnnee.Text = dalsavan.Properties.Settings.Default.AnimAnnee;
            txtAnimJd.Text = dalsavan.Properties.Settings.Default.AnimJd;
            txtHelioJour.Text = dalsavan.Properties.Settings.Default.HelioJour;
            txtHelioMois.Text = dalsavan.Properties.Settings.Default.HelioMois;
            txtHelioAnnee.Text = dalsavan.Properties.Settings.Default.HelioAnnee;
            txtHelioHeure.Text = dalsavan.Properties.Settings.Default.HelioHeure;
            txtHelioMinute.Text = dalsavan.Properties.Settings.Default.HelioMinute;
            txtHelioSeconde.Text = dalsavan.Properties.Settings.Default.HelioSeconde;
            txtHelioDeg.Text = dalsavan.Properties.Settings.Default.HelioDeg;
            txtHelioMin.Text = dalsavan.Properties.Settings.Default.HelioMin;
            txtHelioSec.Text = dalsavan.Properties.Settings.Default.HelioSec;
            txt_ObjetSimbad.Text = dalsavan.Properties.Settings.Default.NameSimbad;
            txtShiftIn.Text = dalsavan.Properties.Settings.Default.shift_in;
            txtShiftOut.Text = dalsavan.Properties.Settings.Default.shift_out;
            // The ShiftMode setting selects only between the km/s and angstrom radio buttons: true
            // checks km/s and false checks angstroms.
            txtShiftVitesse.Text = dalsavan.Properties.Settings.Default.shift_vitesse.ToString();
            if (dalsavan.Properties.Settings.Default.ShiftMode == true)
            {
                radioShift_kms.Checked = true;
            }
            else
            {
                radioShift_angstroms.Checked = true;
            }
            // InterpolMode true checks spline interpolation; false checks linear.
            if (dalsavan.Properties.Settings.Default.InterpolMode == true)
            {
                radioInterpolSpline.Checked = true;
            }
            else
            {
                radioInterpolLinear.Checked = true;
            }
            // The threshold boxes and the auto-threshold option are filled from settings. Then all
            // of these threshold controls and their labels are disabled regardless of the saved
            // SeuilAuto value.
            txtSeuilHaut.Text = dalsavan.Properties.Settings.Default.SeuilHaut.ToString();
            txtSeuilBas.Text = dalsavan.Properties.Settings.Default.SeuilBas.ToString();
            if (dalsavan.Properties.Settings.Default.SeuilAuto == true)
            {
                chkSeuilAuto2.Checked = true;
            }
            else
            {
                chkSeuilAuto2.Checked = false;
            }
            chkSeuilAuto2.Enabled = false;
            txtSeuilHaut.Enabled = false;
            txtSeuilBas.Enabled = false;
            lblSeuilHaut.Enabled = false;
            lblSeuilBas.Enabled = false;
            // Some settings go to dialog properties instead of text boxes. This only works because
            // frm_assistant_LISA2 and frm_assistant_LISA1 were already created above. The numeric
            // counts are passed as text through ToString.
            frm_assistant_LISA2.GEN_FLAT3 = dalsavan.Properties.Settings.Default.gen_flat3;
            frm_assistant_LISA2.NB_FLAT3 = dalsavan.Properties.Settings.Default.nb_flat3.ToString();
            frm_assistant_LISA2.OUT_FLAT3 = dalsavan.Properties.Settings.Default.flat3;
            txtGenPermut.Text = dalsavan.Properties.Settings.Default.GenPermut;
            txtNbPermut.Text = dalsavan.Properties.Settings.Default.NbPermut.ToString();
            txtOutPermut.Text = dalsavan.Properties.Settings.Default.OutPermut;
            txtSomme1.Text = dalsavan.Properties.Settings.Default.Somme1;
            txtSomme2.Text = dalsavan.Properties.Settings.Default.Somme2;
            txtSommeOut.Text = dalsavan.Properties.Settings.Default.SommeOut;
            txtSomme2D1.Text = dalsavan.Properties.Settings.Default.Somme2D1;
            txtSomme2D2.Text = dalsavan.Properties.Settings.Default.Somme2D2;
            txtSomme2DOut.Text = dalsavan.Properties.Settings.Default.Somme2DOut;
            txtDiv2D1.Text = dalsavan.Properties.Settings.Default.Div2D1;
            txtDiv2D2.Text = dalsavan.Properties.Settings.Default.Div2D2;
            txtDiv2DResult.Text = dalsavan.Properties.Settings.Default.Div2DResultat;
            txtDivCoef2D.Text = dalsavan.Properties.Settings.Default.Div2DCoef.ToString();
            txtConstanteEntree.Text = dalsavan.Properties.Settings.Default.ConstanteEntree;
            txtConstanteResultat.Text = dalsavan.Properties.Settings.Default.ConstanteResultat;
            txtConstanteValeur.Text = dalsavan.Properties.Settings.Default.ConstanteValeur.ToString();
            txtCosmicEntree.Text = dalsavan.Properties.Settings.Default.CosmicEntree;
            txtCosmicResult.Text = dalsavan.Properties.Settings.Default.CosmicResult;
            txtImage32bits.Text = dalsavan.Properties.Settings.Default.NomFits32;
            txtImage16bits.Text = dalsavan.Properties.Settings.Default.NomFits16;
            txtGenOffset.Text = dalsavan.Properties.Settings.Default.gen_offset;
            txtNbOffset.Text = dalsavan.Properties.Settings.Default.nb_offset.ToString();
            txtOutOffset.Text = dalsavan.Properties.Settings.Default.offset;
            frm_assistant_LISA1.GEN_MOYENNE = dalsavan.Properties.Settings.Default.gen_moyenne2;
            frm_assistant_LISA1.NB_MOYENNE = dalsavan.Properties.Settings.Default.nb_moyenne2.ToString();
            frm_assistant_LISA1.OUT_MOYENNE = dalsavan.Properties.Settings.Default.out_moyenne2;
            txtAddIn.Text = dalsavan.Properties.Settings.Default.AddIn;
            txtAddValue.Text = dalsavan.Properties.Settings.Default.AddValue.ToString();
            txtAddOut.Text = dalsavan.Properties.Settings.Default.AddOut;
            txtAddIn2.Text = dalsavan.Properties.Settings.Default.AddIn2;
            txtAddIncr.Text = dalsavan.Properties.Settings.Default.AddIncr.ToString();
            txtAddNb.Text = dalsavan.Properties.Settings.Default.AddNb.ToString();
            txtAddOut2.Text = dalsavan.Properties.Settings.Default.AddOut2;
            txtMultIn.Text = dalsavan.Properties.Settings.Default.MultIn;
            txtMultValue.Text = dalsavan.Properties.Settings.Default.MultValue.ToString();
            txtMultOut.Text = dalsavan.Properties.Settings.Default.MultOut;
            txtEchantEntree.Text = dalsavan.Properties.Settings.Default.EchantEntree;
            txtEchantSortie.Text = dalsavan.Properties.Settings.Default.EchantSortie;
            txtEchantValeur.Text = dalsavan.Properties.Settings.Default.EchantValeur.ToString();
            // EchantFITS true checks the FITS output option; false checks the .dat option.
            if (dalsavan.Properties.Settings.Default.EchantFITS == true)
            {
                radioEchantFITS.Checked = true;
            }
            else
            {
                radioEchantDAT.Checked = true;
            }
            txtMiroirEntree.Text = dalsavan.Properties.Settings.Default.MiroirEntree;
            txtMiroirSortie.Text = dalsavan.Properties.Settings.Default.MiroirSortie;
            txtMiroirLambda.Text = dalsavan.Properties.Settings.Default.MiroirLambda.ToString();
            txtFluxEntree.Text = dalsavan.Properties.Settings.Default.FluxEntree;
            txtFluxSortie.Text = dalsavan.Properties.Settings.Default.FluxSortie;
            txtFluxMagnitude.Text = dalsavan.Properties.Settings.Default.FluxMagnitude.ToString();
            txtBinIn.Text = dalsavan.Properties.Settings.Default.BinIn;
            txtBinCoef.Text = dalsavan.Properties.Settings.Default.BinCoef.ToString();
            txtBinOut.Text = dalsavan.Properties.Settings.Default.BinOut;
            txtExtractProfilEntree.Text = dalsavan.Properties.Settings.Default.ExtractProfilEntree;
            txtExtractProfilSortie.Text = dalsavan.Properties.Settings.Default.ExtractProfilSortie;
            txtExtractProfilDark.Text = dalsavan.Properties.Settings.Default.ExtractProfilDark;
            txtExtractProfilOffset.Text = dalsavan.Properties.Settings.Default.ExtractProfilOffset;
            //
            txtGenDark.Text = dalsavan.Properties.Settings.Default.gen_dark;
            txtNbDark.Text = dalsavan.Properties.Settings.Default.nb_dark.ToString();
            txtOffsetDark.Text = dalsavan.Properties.Settings.Default.offset_dark;
            txtOutDark.Text = dalsavan.Properties.Settings.Default.dark;
            txtCoefDark.Text = dalsavan.Properties.Settings.Default.coef_dark.ToString();
            //
            txtGenFlat.Text = dalsavan.Properties.Settings.Default.gen_flat;
            txtNbFlat.Text = dalsavan.Properties.Settings.Default.nb_flat.ToString();
            txtDarkFlat.Text = dalsavan.Properties.Settings.Default.dark_flat;
            txtOffsetFlat.Text = dalsavan.Properties.Settings.Default.offset_flat;
            txtOutFlat.Text = dalsavan.Properties.Settings.Default.flat;
            //
            if (dalsavan.Properties.Settings.Default.GainColonne == false)
            {
                chkGainColonne.Checked = false;
                txtGainColonneYmin.Enabled = false;
                txtGainColonneYmax.Enabled = false;
            }
            else
            {
                chkGainColonne.Checked = true;
                txtGainColonneYmin.Enabled = true;
                txtGainColonneYmax.Enabled = true;
            }
            txtGainColonneYmax.Text = dalsavan.Properties.Settings.Default.GainColonneYmax.ToString();
            txtGainColonneYmin.Text = dalsavan.Properties.Settings.Default.GainColonneYmin.ToString();
            //
            txtCosmeDark.Text = dalsavan.Properties.Settings.Default.dark_cosme;
            txtCosmeSeuil.Text = dalsavan.Properties.Settings.Default.seuil_cosme.ToString();
            txtOutCosme.Text = dalsavan.Properties.Settings.Default.cosme;

            txtRawOut.Text = dalsavan.Properties.Settings.Default.RawOut;

            // The checkbox is set from the setting first and then read back. The four SER window
            // coordinate boxes are enabled exactly when the window option is checked.
            chkSERFenetre.Checked = dalsavan.Properties.Settings.Default.SERWindow;
            if (chkSERFenetre.Checked == false)
            {
                txtSERX1.Enabled = false;
                txtSERY1.Enabled = false;
                txtSERX2.Enabled = false;
                txtSERY2.Enabled = false;
            }
            else
            {
                txtSERX1.Enabled = true;
                txtSERY1.Enabled = true;
                txtSERX2.Enabled = true;
                txtSERY2.Enabled = true;
            }
            // Same pattern for the SER zone: the start, end and step boxes are editable only when
            // the zone option is checked.
            chkSERZone.Checked = dalsavan.Properties.Settings.Default.SERZone;
            if (chkSERZone.Checked == false)
            {
                txtSERStart.Enabled = false;
                txtSEREnd.Enabled = false;
                txtSERStep.Enabled = false;
            }
            else
            {
                txtSERStart.Enabled = true;
                txtSEREnd.Enabled = true;
                txtSERStep.Enabled = true;
            }
            //
            txtSmileNumber.Enabled = false;
            //
            txtSERDistorEntree.Text = dalsavan.Properties.Settings.Default.SERDistorEntree;
            txtSERDistorX1.Text = dalsavan.Properties.Settings.Default.SERDistorX1.ToString();
            txtSERDistorY1.Text = dalsavan.Properties.Settings.Default.SERDistorY1.ToString();
            txtSERDistorX2.Text = dalsavan.Properties.Settings.Default.SERDistorX2.ToString();
            txtSERDistorY2.Text = dalsavan.Properties.Settings.Default.SERDistorY2.ToString(); 
            txtSERX1.Text = dalsavan.Properties.Settings.Default.SERX1.ToString();
            txtSERY1.Text = dalsavan.Properties.Settings.Default.SERY1.ToString();
            txtSERX2.Text = dalsavan.Properties.Settings.Default.SERX2.ToString();
            txtSERY2.Text = dalsavan.Properties.Settings.Default.SERY2.ToString();
            txtSERStart.Text = dalsavan.Properties.Settings.Default.SERStart.ToString();
            txtSEREnd.Text = dalsavan.Properties.Settings.Default.SEREnd.ToString();
            txtSERStep.Text = dalsavan.Properties.Settings.Default.SERStep.ToString();
            txtSERQuickEntree.Text = dalsavan.Properties.Settings.Default.SERQuickEntree;
            txtSERQuickSortie.Text = dalsavan.Properties.Settings.Default.SERQuickSortie;
            txtSERQuickDX.Text = dalsavan.Properties.Settings.Default.SERQuickDX.ToString();

            txtSEREntree.Text = dalsavan.Properties.Settings.Default.SEREntree;
            txtSEREntree2.Text = dalsavan.Properties.Settings.Default.SEREntree2;
            txtSERSortie.Text = dalsavan.Properties.Settings.Default.SERSortie;
            txtSERFrameIn.Text = dalsavan.Properties.Settings.Default.SERFrameIn;
            txtSERFrameOut.Text = dalsavan.Properties.Settings.Default.SERFrameOut;
            txtSERFrameN.Text = dalsavan.Properties.Settings.Default.SERFrameN.ToString();
            // A false flag only unchecks the horizontal option. No other button in its group is
            // checked here.
            if (dalsavan.Properties.Settings.Default.SERFlagFlip == true)
            {
                radioSERHorizontal.Checked = true;
            }
            else
            {
                radioSERHorizontal.Checked = false;
            }
            //
            txtSmileIn.Text = dalsavan.Properties.Settings.Default.SmileIn;
            txtSmileOut.Text = dalsavan.Properties.Settings.Default.SmileOut;
            txtSmileNumber.Text = dalsavan.Properties.Settings.Default.SmileNumber.ToString();
            // The format "0.000E00" gives three decimals and at least two exponent digits; for
            // example, 0.0025 shows as "2.500E-03". The radius uses "0.0", so 12.34 shows as
            // "12.3". Both use the "." separator set earlier.
            txtSmileY.Text = dalsavan.Properties.Settings.Default.SmileY.ToString("0.000E00");
            txtSmileRadius.Text = dalsavan.Properties.Settings.Default.SmileRadius.ToString("0.0");
            txtSlantAngle.Text = dalsavan.Properties.Settings.Default.SlantAngle.ToString("0.000E00");

            //
            txtTransIn.Text = dalsavan.Properties.Settings.Default.TransIn;
            txtTransOut.Text = dalsavan.Properties.Settings.Default.TransOut;
            txtTransRef.Text = dalsavan.Properties.Settings.Default.TransRef;
            txtTransX1.Text = dalsavan.Properties.Settings.Default.TransX1.ToString();
            txtTransX2.Text = dalsavan.Properties.Settings.Default.TransX2.ToString();
            //
            txtScanX.Text = dalsavan.Properties.Settings.Default.ScanX.ToString();
            chkScanNoise.Checked = dalsavan.Properties.Settings.Default.ScanNoise;
            //
            txtSERGeoIn.Text = dalsavan.Properties.Settings.Default.SERGeoIn;
            txtSERGeoOut.Text = dalsavan.Properties.Settings.Default.SERGeoOut;
            txtSERGeoX.Text = dalsavan.Properties.Settings.Default.SERGeoX.ToString();
            txtSERGeoY.Text = dalsavan.Properties.Settings.Default.SERGeoY.ToString();
            txtSERGeoSlant.Text = dalsavan.Properties.Settings.Default.SERGeoSlant.ToString();
            //
            txtCFAEntree.Text = dalsavan.Properties.Settings.Default.CFAEntree;
            txtCFASortie1.Text = dalsavan.Properties.Settings.Default.CFASortie1;
            txtCFASortie2.Text = dalsavan.Properties.Settings.Default.CFASortie2;
            txtCFASortie3.Text = dalsavan.Properties.Settings.Default.CFASortie3;
            txtCFASortie4.Text = dalsavan.Properties.Settings.Default.CFASortie4;
            txtCFAFusion.Text = dalsavan.Properties.Settings.Default.CFAFusion;
            txtCFASomme.Text = dalsavan.Properties.Settings.Default.CFASomme;
            txtCFANombre.Text = dalsavan.Properties.Settings.Default.CFANombre.ToString();
            //
            txt2DSoustraireNom1.Text = dalsavan.Properties.Settings.Default.Soust2DNom1;
            txt2DSoustraireNom2.Text = dalsavan.Properties.Settings.Default.Soust2DNom2;
            txt2DSoustraireNombre.Text = dalsavan.Properties.Settings.Default.Soust2DNombre.ToString();
            txt2DSoustraireNom3.Text = dalsavan.Properties.Settings.Default.Soust2DNom3;
            txt2DSoustraireNom4.Text = dalsavan.Properties.Settings.Default.Soust2DNom4;
            //
            txt2DSoustraireNom1_bis.Text = dalsavan.Properties.Settings.Default.Soust2DNom1_2;
            txt2DSoustraireNom2_bis.Text = dalsavan.Properties.Settings.Default.Soust2DNom2_2;
            txt2DSoustraireNombre_bis.Text = dalsavan.Properties.Settings.Default.Soust2DNombre_2.ToString();
            txt2DSoustraireNom3_bis.Text = dalsavan.Properties.Settings.Default.Soust2DNom3_2;
            //
            txt2DDiviserNom2.Text = dalsavan.Properties.Settings.Default.Div2DNom2;
            //
            txt2DOffsetNom1.Text = dalsavan.Properties.Settings.Default.Offset2DNom1;
            txt2DOffsetNom2.Text = dalsavan.Properties.Settings.Default.Offset2DNom2;
            txt2DOffsetConstante.Text = dalsavan.Properties.Settings.Default.Offset2DConstante.ToString();
            //
            txt2DSubskyNom1.Text = dalsavan.Properties.Settings.Default.Subsky2DNom1;
            txt2DSubskyNom2.Text = dalsavan.Properties.Settings.Default.Subsky2DNom2;
            txt2DSubskyOrdre.Text = dalsavan.Properties.Settings.Default.Subsky2DOrdre.ToString();
            txt2DSubskySeuil.Text = dalsavan.Properties.Settings.Default.Subsky2DSeuil;
            //
            txt2DCosmetiqueNom2.Text = dalsavan.Properties.Settings.Default.Cosme2DNom2;
            //
            txt2DSommeNom1.Text = dalsavan.Properties.Settings.Default.Somme2DNom1;
            txt2DSommeNom2.Text = dalsavan.Properties.Settings.Default.Somme2DNom2;
            txt2DSommeNombre.Text = dalsavan.Properties.Settings.Default.Somme2DNombre.ToString();
            txt2DSommeSeuil.Text = dalsavan.Properties.Settings.Default.Somme2DSeuil.ToString();
            //
            if (dalsavan.Properties.Settings.Default.Somme2DRejection == false)
            {
                chk2DSommeRejection.Checked = false;
                txt2DSommeSeuil.Enabled = false;
            }
            else
            {
                chk2DSommeRejection.Checked = true;
                txt2DSommeSeuil.Enabled = true;
            }
            txtRenameDrop.Text = dalsavan.Properties.Settings.Default.RenameDrop;
            //
            txt2DCropNom1.Text = dalsavan.Properties.Settings.Default.Crop2DNom1;
            txt2DCropNom2.Text = dalsavan.Properties.Settings.Default.Crop2DNom2;
            txt2DCropNom3.Text = dalsavan.Properties.Settings.Default.Crop2DNom3;
            txt2DCropNom4.Text = dalsavan.Properties.Settings.Default.Crop2DNom4;
            txt2DCropNombre.Text = dalsavan.Properties.Settings.Default.Crop2DNombre.ToString();
            txt2DCropX1.Text = dalsavan.Properties.Settings.Default.Crop2DX1.ToString();
            txt2DCropY1.Text = dalsavan.Properties.Settings.Default.Crop2DY1.ToString();
            txt2DCropX2.Text = dalsavan.Properties.Settings.Default.Crop2DX2.ToString();
            txt2DCropY2.Text = dalsavan.Properties.Settings.Default.Crop2DY2.ToString();
            //
            txtCrop2X1.Text = dalsavan.Properties.Settings.Default.Crop2X1.ToString();
            txtCrop2Y1.Text = dalsavan.Properties.Settings.Default.Crop2Y1.ToString();
            txtCrop2X2.Text = dalsavan.Properties.Settings.Default.Crop2X2.ToString();
            txtCrop2Y2.Text = dalsavan.Properties.Settings.Default.Crop2Y2.ToString();
            //
            txt2DSourcePath.Text = dalsavan.Properties.Settings.Default.Crop2DSourcePath;
            txtCropX12.Text = dalsavan.Properties.Settings.Default.Crop2DX12.ToString();
            txtCropY12.Text = dalsavan.Properties.Settings.Default.Crop2DY12.ToString();
            txtCropX22.Text = dalsavan.Properties.Settings.Default.Crop2DX22.ToString();
            txtCropY22.Text = dalsavan.Properties.Settings.Default.Crop2DY22.ToString();
            //
            txt2DTranslationNom1.Text = dalsavan.Properties.Settings.Default.Trans2DNom1;
            txt2DTranslationNom2.Text = dalsavan.Properties.Settings.Default.Trans2DNom2;
            txt2DTranslationNombre.Text = dalsavan.Properties.Settings.Default.Trans2DNombre.ToString();
            txt2DTranslationX.Text = dalsavan.Properties.Settings.Default.Trans2DX.ToString();
            txt2DTranslationY.Text = dalsavan.Properties.Settings.Default.Trans2DY.ToString();
            txt2DTranslationX2.Text = dalsavan.Properties.Settings.Default.Trans2DX2.ToString();
            txt2DTranslationY2.Text = dalsavan.Properties.Settings.Default.Trans2DY2.ToString();
            txt2DTranslationX3.Text = dalsavan.Properties.Settings.Default.Trans2DX3.ToString();
            txt2DTranslationY3.Text = dalsavan.Properties.Settings.Default.Trans2DY3.ToString();
            txt2DTranslationW.Text = dalsavan.Properties.Settings.Default.Trans2DW.ToString();
            // One-star mode unchecks the three-star option and disables the second and third star
            // coordinate boxes. Three-star mode does the reverse. Both radio states are set
            // explicitly rather than relying on grouping.
            if (dalsavan.Properties.Settings.Default.Trans2DUneEtoile == true)
            {
                radio_UneEtoile.Checked = true;
                radio_TroisEtoiles.Checked = false;
                txt2DTranslationX2.Enabled = false;
                txt2DTranslationY2.Enabled = false;
                txt2DTranslationX3.Enabled = false;
                txt2DTranslationY3.Enabled = false;
            }
            else
            {
                radio_UneEtoile.Checked = false;
                radio_TroisEtoiles.Checked = true;
                txt2DTranslationX2.Enabled = true;
                txt2DTranslationY2.Enabled = true;
                txt2DTranslationX3.Enabled = true;
                txt2DTranslationY3.Enabled = true;
            }
            //
            txtSommeSpectreNom.Text = dalsavan.Properties.Settings.Default.SommeSpectreNom;
            txtSommeSpectreNombre.Text = dalsavan.Properties.Settings.Default.SommeSpectreNombre.ToString();
            txtSommeSpectreSortie.Text = dalsavan.Properties.Settings.Default.SommeSpectreSortie;
            //
            txtSoustraireSpectreNom1.Text = dalsavan.Properties.Settings.Default.SoustSpectreNom1;
            txtSoustraireSpectreNom2.Text = dalsavan.Properties.Settings.Default.SoustSpectreNom2;
            txtSoustraireSpectreNombre.Text = dalsavan.Properties.Settings.Default.SoustSpectreNombre.ToString();
            txtSoustraireSpectreSortie.Text = dalsavan.Properties.Settings.Default.SoustSpectreSortie;
            //
            frm_assistant_LISA1.NOM_ETOILE = dalsavan.Properties.Settings.Default.LISA_NomEtoile;
            frm_assistant_LISA2.NOM_ETALON = dalsavan.Properties.Settings.Default.LISA_NomEtalon;
            frm_assistant_LISA2.LISA_REPONSE = dalsavan.Properties.Settings.Default.LISA_Reponse;
            frm_assistant_LISA2.LISSAGE = dalsavan.Properties.Settings.Default.LISA_Lissage.ToString();
            frm_assistant_LISA1.LISA_POSX = dalsavan.Properties.Settings.Default.LISA_PosX.ToString();
            frm_assistant_LISA1.LISA_POSY = dalsavan.Properties.Settings.Default.LISA_PosY.ToString();
            frm_assistant_LISA1.LISA_RV = dalsavan.Properties.Settings.Default.LISA_RV.ToString();
            // The UV flag is copied to the assistant as a boolean. The automatic object and image
            // settings that follow are passed as text.
            if (dalsavan.Properties.Settings.Default.LISA_UV == true)
            {
                frm_assistant_LISA1.UV = true;
            }
            else
            {
                frm_assistant_LISA1.UV = false;
            }
            frm_assistant_LISA1.AUTO_OBJET = dalsavan.Properties.Settings.Default.LISA_Auto_Objet.ToString();
            frm_assistant_LISA1.AUTO_IMAGE = dalsavan.Properties.Settings.Default.LISA_Auto_Nom.ToString();
            //
            txtConvertFormatIn.Text = dalsavan.Properties.Settings.Default.ConvertFormatIn;
            txtConvertFormatOut.Text = dalsavan.Properties.Settings.Default.ConvertFormatOut;
            txtConvertFormatNb.Text = dalsavan.Properties.Settings.Default.ConvertFormatNb.ToString();
            // ConvertFormatMode true means .dat to FITS, and false means FITS to .dat. Both radio
            // buttons are set explicitly in each branch.
            if (dalsavan.Properties.Settings.Default.ConvertFormatMode == true)
            {
                radioDatToFits.Checked = true;
                radioFitsToDat.Checked = false;
            }
            else
            {
                radioFitsToDat.Checked = true;
                radioDatToFits.Checked = false;
            }
            //
            radio_Flux1.Checked = true;
            //
            txtRenameSpectreIn.Text = dalsavan.Properties.Settings.Default.RenameSpectrumIn;
            txtRenameSpectreOut.Text = dalsavan.Properties.Settings.Default.RenameSpectrumOut;
            txtRenameSpectreNb.Text = dalsavan.Properties.Settings.Default.RenameSpectrumNb.ToString();
            txtRangeMax.Text = dalsavan.Properties.Settings.Default.RangeMax.ToString();
            txtRangeMin.Text = dalsavan.Properties.Settings.Default.RangeMin.ToString();
            // The rainbow option and its two wavelength bounds are restored together.
            chkRainbow.Checked = dalsavan.Properties.Settings.Default.RainbowFlag;
            txtRainbowLambda1.Text = dalsavan.Properties.Settings.Default.RainbowLambda1.ToString();
            txtRainbowLambda2.Text = dalsavan.Properties.Settings.Default.RainbowLambda2.ToString();
            // The dispersion dialog receives its five coefficients and thirteen reference
            // wavelengths directly from settings, without passing through text boxes.
            frm_dispersion.A0 = dalsavan.Properties.Settings.Default.CoefA0;
            frm_dispersion.A1 = dalsavan.Properties.Settings.Default.CoefA1;
            frm_dispersion.A2 = dalsavan.Properties.Settings.Default.CoefA2;
            frm_dispersion.A3 = dalsavan.Properties.Settings.Default.CoefA3;
            frm_dispersion.A4 = dalsavan.Properties.Settings.Default.CoefA4;
            frm_dispersion.Lambda1 = dalsavan.Properties.Settings.Default.DispLambda1;
            frm_dispersion.Lambda2 = dalsavan.Properties.Settings.Default.DispLambda2;
            frm_dispersion.Lambda3 = dalsavan.Properties.Settings.Default.DispLambda3;
            frm_dispersion.Lambda4 = dalsavan.Properties.Settings.Default.DispLambda4;
            frm_dispersion.Lambda5 = dalsavan.Properties.Settings.Default.DispLambda5;
            frm_dispersion.Lambda6 = dalsavan.Properties.Settings.Default.DispLambda6;
            frm_dispersion.Lambda7 = dalsavan.Properties.Settings.Default.DispLambda7;
            frm_dispersion.Lambda8 = dalsavan.Properties.Settings.Default.DispLambda8;
            frm_dispersion.Lambda9 = dalsavan.Properties.Settings.Default.DispLambda9;
            frm_dispersion.Lambda10 = dalsavan.Properties.Settings.Default.DispLambda10;
            frm_dispersion.Lambda11 = dalsavan.Properties.Settings.Default.DispLambda11;
            frm_dispersion.Lambda12 = dalsavan.Properties.Settings.Default.DispLambda12;
            frm_dispersion.Lambda13 = dalsavan.Properties.Settings.Default.DispLambda13;
            // frm_shift.mode is always set to true here. The ShiftMode setting only drives the
            // km/s and angstrom radio buttons above.
            frm_shift.mode = true;
            // The crop dialog's two wavelength limits come from the stored crop bounds.
            frm_decouper.W1 = dalsavan.Properties.Settings.Default.CropLambda1;
            frm_decouper.W2 = dalsavan.Properties.Settings.Default.CropLambda2;
            //
            txtA0ref.Text = dalsavan.Properties.Settings.Default.A0ref.ToString();
            txtA1ref.Text = dalsavan.Properties.Settings.Default.A1ref.ToString();
            txtA2ref.Text = dalsavan.Properties.Settings.Default.A2ref.ToString();
            txtA3ref.Text = dalsavan.Properties.Settings.Default.A3ref.ToString();
            txtA4ref.Text = dalsavan.Properties.Settings.Default.A4ref.ToString();
            txtA0comp.Text = dalsavan.Properties.Settings.Default.A0comp.ToString();
            txtA1comp.Text = dalsavan.Properties.Settings.Default.A1comp.ToString();
            txtA2comp.Text = dalsavan.Properties.Settings.Default.A2comp.ToString();
            txtA3comp.Text = dalsavan.Properties.Settings.Default.A3comp.ToString();
            txtA4comp.Text = dalsavan.Properties.Settings.Default.A4comp.ToString();
            txtCompaStep.Text = dalsavan.Properties.Settings.Default.CompaStep.ToString();
            //
            txtAnimX1.Text = dalsavan.Properties.Settings.Default.AnimLambda1.ToString();
            txtAnimX2.Text = dalsavan.Properties.Settings.Default.AnimLambda2.ToString();
            txtAnimLambdaPas.Text = dalsavan.Properties.Settings.Default.AnimStepLambda.ToString();
            //
            txtAnimJD1.Text = dalsavan.Properties.Settings.Default.AnimJD1.ToString();
            txtAnimJD2.Text = dalsavan.Properties.Settings.Default.AnimJD2.ToString();
            txtAnimJdPas.Text = dalsavan.Properties.Settings.Default.AnimStepJD.ToString();
            txtAnimY1.Text = dalsavan.Properties.Settings.Default.AnimY1.ToString();
            txtAnimY2.Text = dalsavan.Properties.Settings.Default.AnimY2.ToString();
            txtAnimCoef.Text = dalsavan.Properties.Settings.Default.AnimCoef.ToString();
            // The GIF option is a checkbox bound directly to its boolean setting, unlike the radio
            // pairs that need explicit branching.
            chkMakeGif.Checked = dalsavan.Properties.Settings.Default.AnimGIF;
            txtAnimDelay.Text = dalsavan.Properties.Settings.Default.AnimDelay.ToString();
            //
            txt_JD0.Text = dalsavan.Properties.Settings.Default.JD0_Phase.ToString();
            txt_Periode.Text = dalsavan.Properties.Settings.Default.Periode_Phase.ToString();
            txtAnimIn.Text = dalsavan.Properties.Settings.Default.NomPhaseIn;
            txtAnimOut2.Text = dalsavan.Properties.Settings.Default.NomPhaseOut;
            txtAnimInList.Text = dalsavan.Properties.Settings.Default.AnimInList;
            txtAnimNomInterpol.Text = dalsavan.Properties.Settings.Default.AnimNomInterpol;
            txtAnimTitre.Text = dalsavan.Properties.Settings.Default.AnimTitre;
            txtAnimInSpectres.Text = dalsavan.Properties.Settings.Default.AnimInSpectres;
            txtAnimNombre.Text = dalsavan.Properties.Settings.Default.AnimNombre.ToString();
            // A false AnimFits flag only unchecks radioAnimFits. It does not check any other
            // option.
            if (dalsavan.Properties.Settings.Default.AnimFits == true)
            {
                radioAnimFits.Checked = true;
            }
            else
            {
                radioAnimFits.Checked = false;
            }
            //
            txtLoadName.Text = dalsavan.Properties.Settings.Default.LoadName;
            txtLoadNameNorm.Text = dalsavan.Properties.Settings.Default.LoadProfil;
            // The two normalization wavelengths go to form fields, not to controls.
            Normalise_Lambda1 = dalsavan.Properties.Settings.Default.Norme1;
            Normalise_Lambda2 = dalsavan.Properties.Settings.Default.Norme2;

            txtRVIn.Text = dalsavan.Properties.Settings.Default.RVIn;
            txtRVOut.Text = dalsavan.Properties.Settings.Default.RVOut;
            txtRVLambda.Text = dalsavan.Properties.Settings.Default.RVLambda.ToString();
            txtRVIncrement.Text = dalsavan.Properties.Settings.Default.RVIncrement.ToString();
            // Both the inversion and FITS-scale checkboxes follow their settings one to one.
            if (dalsavan.Properties.Settings.Default.RVInversion == false)
            {
                chkRVInversion.Checked = false;
            }
            else
            {
                chkRVInversion.Checked = true;
            }

            if (dalsavan.Properties.Settings.Default.FlagFitsScale == false)
            {
                chkFitsScale.Checked = false;
            }
            else
            {
                chkFitsScale.Checked = true;
            }

            // Précession
            txtPrecAnnee.Text = "2000.0";
            txtPrecDeg.Text = "0";
            txtPrecMin.Text = "0";
            txtPrecSec.Text = "0";
            txtPrecHeure.Text = "0";
            txtPrecMinute.Text = "0";
            txtPrecSeconde.Text = "0";

            // flag Dimension Fenetre 2D
            if (dalsavan.Properties.Settings.Default.BinFlag == false)
            {
                frm_binning.BIN_FLAG = false;
                if (dalsavan.Properties.Settings.Default.bin_auto_value == 1)
                { frm_binning.BIN1 = true; }
                else if (dalsavan.Properties.Settings.Default.bin_auto_value == 2)
                { frm_binning.BIN2 = true; }
                else if (dalsavan.Properties.Settings.Default.bin_auto_value == 3)
                { frm_binning.BIN3 = true; }
                else if (dalsavan.Properties.Settings.Default.bin_auto_value == 4)
                { frm_binning.BIN4 = true; }
                frm_binning.BIN1_ENABLED = false;
                frm_binning.BIN2_ENABLED = false;
                frm_binning.BIN3_ENABLED = false;
                frm_binning.BIN4_ENABLED = false;
                frm_binning.BINY1_ENABLED = true;
                frm_binning.BINY2_ENABLED = true;
                frm_binning.BINY3_ENABLED = true;
                frm_binning.BINY4_ENABLED = true;
                frm_binning.HAUTEUR_ENABLED = true;
                frm_binning.BINY1 = dalsavan.Properties.Settings.Default.BinY1.ToString();
                frm_binning.BINY2 = dalsavan.Properties.Settings.Default.BinY2.ToString();
                frm_binning.BINY3 = dalsavan.Properties.Settings.Default.BinY3.ToString();
                frm_binning.BINY4 = dalsavan.Properties.Settings.Default.BinY4.ToString();
                frm_binning.HAUTEUR = dalsavan.Properties.Settings.Default.BinHauteur.ToString();
            }
            else
            {
                frm_binning.BIN_FLAG = true;
                if (dalsavan.Properties.Settings.Default.bin_auto_value == 1)
                { frm_binning.BIN1 = true; }
                else if (dalsavan.Properties.Settings.Default.bin_auto_value == 2)
                { frm_binning.BIN2 = true; }
                else if (dalsavan.Properties.Settings.Default.bin_auto_value == 3)
                { frm_binning.BIN3 = true; }
                else if (dalsavan.Properties.Settings.Default.bin_auto_value == 4)
                { frm_binning.BIN4 = true; }
                frm_binning.BIN1_ENABLED = true;
                frm_binning.BIN2_ENABLED = true;
                frm_binning.BIN3_ENABLED = true;
                frm_binning.BIN4_ENABLED = true;
                frm_binning.BINY1_ENABLED = false;
                frm_binning.BINY2_ENABLED = false;
                frm_binning.BINY3_ENABLED = false;
                frm_binning.BINY4_ENABLED = false;
                frm_binning.HAUTEUR_ENABLED = false;
            }
            // The sky reticle and binning zone display flags pass straight through to the binning
            // dialog.
            if (dalsavan.Properties.Settings.Default.SkyReticule == false)
            { frm_binning.RETICULE = false; }
            else
            { frm_binning.RETICULE = true; }
            if (dalsavan.Properties.Settings.Default.BinReticule == false)
            { frm_binning.BIN_ZONE = false; }
            else
            { frm_binning.BIN_ZONE = true; }
            //
            NomRatio = dalsavan.Properties.Settings.Default.RatioNom;
            BorneSup = dalsavan.Properties.Settings.Default.RatioMax;
            BorneInf = dalsavan.Properties.Settings.Default.RatioMin;
            ShiftRatio = dalsavan.Properties.Settings.Default.RatioShift;
            NomMathAdd = dalsavan.Properties.Settings.Default.Math2Somme;
            NomMathSoust = dalsavan.Properties.Settings.Default.Math2Soustraction;
            NomMathDiv = dalsavan.Properties.Settings.Default.Math2Division;
            NomMathMult = dalsavan.Properties.Settings.Default.NomMathMult;
            txt_Cosme_Nom.Text = dalsavan.Properties.Settings.Default.COSME_NOM;
            txt_Cosme_Fichier.Text = dalsavan.Properties.Settings.Default.COSME_FICHIER;
            txt_Cosme_Resultat.Text = dalsavan.Properties.Settings.Default.COSME_RESULTAT;
            //
            txtMaximIn.Text = dalsavan.Properties.Settings.Default.MaximIn;
            txtMaximOut.Text = dalsavan.Properties.Settings.Default.MaximOut;
            txtMaximNombre.Text = dalsavan.Properties.Settings.Default.MaximNb.ToString();
            //
            txtPrecAnnee.Text = dalsavan.Properties.Settings.Default.Equinox;
            //
            frm_H2O.FWHM_MAX = dalsavan.Properties.Settings.Default.H2O_FWHM;
            frm_H2O.INTENSITE_MAX = dalsavan.Properties.Settings.Default.H2O_INTENSITY;
            frm_H2O.DECALAGE_STEP_MAX = dalsavan.Properties.Settings.Default.H2O_STEP;
            //
            frm_setup_eshel.ORDRE_START = dalsavan.Properties.Settings.Default.ESHEL_ORDRE_START;
            frm_setup_eshel.ORDRE_END = dalsavan.Properties.Settings.Default.ESHEL_ORDRE_END;
            frm_setup_eshel.BINNING = dalsavan.Properties.Settings.Default.ESHEL_BINNING;
            frm_setup_eshel.BOXSEARCH = dalsavan.Properties.Settings.Default.ESHEL_BOXSEARCH;
            frm_setup_eshel.NBITERCALIB = dalsavan.Properties.Settings.Default.ESHEL_NBITERCALIB;
            frm_setup_eshel.ORDREREF = dalsavan.Properties.Settings.Default.ESHEL_ORDREREF;
            frm_setup_eshel.REFY = dalsavan.Properties.Settings.Default.ESHEL_REFY;
            frm_setup_eshel.REFWAVE = dalsavan.Properties.Settings.Default.ESHEL_REFWAVE;
            frm_setup_eshel.REFWAVEX = dalsavan.Properties.Settings.Default.ESHEL_REFWAVEX;
            frm_setup_eshel.SEUIL = dalsavan.Properties.Settings.Default.ESHEL_SEUIL;
            frm_setup_eshel.ALPHA = dalsavan.Properties.Settings.Default.ESHEL_ALPHA;
            frm_setup_eshel.GAMMA = dalsavan.Properties.Settings.Default.ESHEL_GAMMA;
            frm_setup_eshel.NBTRAITS = dalsavan.Properties.Settings.Default.ESHEL_NBTRAITS;
            frm_setup_eshel.TAILLEX = dalsavan.Properties.Settings.Default.ESHEL_TAILLEX;
            frm_setup_eshel.TAILLEY = dalsavan.Properties.Settings.Default.ESHEL_TAILLEY;
            frm_setup_eshel.PIXEL = dalsavan.Properties.Settings.Default.ESHEL_PIXEL;
            frm_setup_eshel.FOCALE = dalsavan.Properties.Settings.Default.ESHEL_FOCALE;
            frm_setup_eshel.NUMERO_ORDRE = dalsavan.Properties.Settings.Default.ESHEL_NUMERO_ORDRE;
            frm_setup_eshel.LAMBDA0 = dalsavan.Properties.Settings.Default.ESHEL_LAMBDA0;
            frm_setup_eshel.RECOVER = dalsavan.Properties.Settings.Default.ESHEL_RECOVER;
            frm_setup_eshel.DEF_LAMBDA_FILE = dalsavan.Properties.Settings.Default.ESHEL_DEF_LAMBDA_FILE;
            frm_setup_eshel.LAMBDA1 = dalsavan.Properties.Settings.Default.ESHEL_LAMBDA1;
            frm_setup_eshel.LAMBDA2 = dalsavan.Properties.Settings.Default.ESHEL_LAMBDA2;
            frm_setup_eshel.LAMBDA3 = dalsavan.Properties.Settings.Default.ESHEL_LAMBDA3;
            frm_setup_eshel.ORDRE1 = dalsavan.Properties.Settings.Default.ESHEL_ORDRE1;
            frm_setup_eshel.ORDRE2 = dalsavan.Properties.Settings.Default.ESHEL_ORDRE2;
            frm_setup_eshel.ORDRE3 = dalsavan.Properties.Settings.Default.ESHEL_ORDRE3;
            frm_setup_eshel.ORDRE3 = dalsavan.Properties.Settings.Default.ESHEL_ORDRE3;
            frm_setup_eshel.COSMIC_RAY = dalsavan.Properties.Settings.Default.ESHEL_COSMIC_RAY;
            frm_setup_eshel.RESOLUTION = dalsavan.Properties.Settings.Default.ESHEL_RESOLUTION;
            // The automatic-order flag drives AUTO_ORDRES and ENABLE_SEUIL together, so the two
            // are equal once construction finishes.
            if (dalsavan.Properties.Settings.Default.ESHEL_AUTO_ORDER == true)
            { frm_setup_eshel.AUTO_ORDRES = true; frm_setup_eshel.ENABLE_SEUIL = true; }
            else
            { frm_setup_eshel.AUTO_ORDRES = false; frm_setup_eshel.ENABLE_SEUIL = false; }
            // The optimization coefficient, gain and read-noise values complete the eShel setup.
            frm_setup_eshel.OPT_COEF = dalsavan.Properties.Settings.Default.ESHEL_OPT_COEF;
            frm_setup_eshel.GAIN = dalsavan.Properties.Settings.Default.ESHEL_GAIN;
            frm_setup_eshel.RON = dalsavan.Properties.Settings.Default.ESHEL_RON;
            //
            txtPlotTailleX2.Text = dalsavan.Properties.Settings.Default.PlotTailleX2.ToString();
            txtPlotTailleY2.Text = dalsavan.Properties.Settings.Default.PlotTailleY2.ToString();
        }
    }
}
