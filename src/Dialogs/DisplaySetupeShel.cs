/*
 * Builds the eShel reduction settings dialog as a three-column grid of fields and two check boxes,
 * each exposed as a typed property that reads or writes its control directly. AUTO_ORDRES drives
 * the enabled state of the SEUIL field, and the compute_def_lambda button hands work to the owning
 * Form1. Closing by the Fermer button or by the window cross goes through Fermer, which hides the
 * form and then tells the owner.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Parametres de la reduction eShel (frm_setup_eshel, lus par Eshel.Process_eShel)
    public class DisplaySetupeShel : System.Windows.Forms.Form
    {
        private TextBox txtORDRE_START, txtORDRE_END, txtBINNING, txtBOXSEARCH, txtNBITERCALIB, txtORDREREF, txtREFY, txtREFWAVE, txtREFWAVEX, txtSEUIL, txtALPHA, txtGAMMA, txtNBTRAITS, txtTAILLEX, txtTAILLEY, txtPIXEL, txtFOCALE, txtNUMERO_ORDRE, txtLAMBDA0, txtRECOVER, txtDEF_LAMBDA_FILE, txtLAMBDA1, txtLAMBDA2, txtLAMBDA3, txtORDRE1, txtORDRE2, txtORDRE3, txtCOSMIC_RAY, txtRESOLUTION, txtOPT_COEF, txtGAIN, txtRON;
        private CheckBox chkAUTO_ORDRES, chkDRAW_ZONE;

        public DisplaySetupeShel()
        {
            // Three pairs per row: 32 fields and 2 check boxes make 34 pairs, so 12 rows with
            // DRAW_ZONE alone on the last one (count 33 gives column 0, row 11).
            DialogTable t = new DialogTable(3);
            txtORDRE_START = t.Field("ORDRE_START");
            txtORDRE_END = t.Field("ORDRE_END");
            txtBINNING = t.Field("BINNING");
            txtBOXSEARCH = t.Field("BOXSEARCH");
            txtNBITERCALIB = t.Field("NBITERCALIB");
            txtORDREREF = t.Field("ORDREREF");
            txtREFY = t.Field("REFY");
            txtREFWAVE = t.Field("REFWAVE");
            txtREFWAVEX = t.Field("REFWAVEX");
            txtSEUIL = t.Field("SEUIL");
            txtALPHA = t.Field("ALPHA");
            txtGAMMA = t.Field("GAMMA");
            txtNBTRAITS = t.Field("NBTRAITS");
            txtTAILLEX = t.Field("TAILLEX");
            txtTAILLEY = t.Field("TAILLEY");
            txtPIXEL = t.Field("PIXEL");
            txtFOCALE = t.Field("FOCALE");
            txtNUMERO_ORDRE = t.Field("NUMERO_ORDRE");
            txtLAMBDA0 = t.Field("LAMBDA0");
            txtRECOVER = t.Field("RECOVER");
            txtDEF_LAMBDA_FILE = t.Field("DEF_LAMBDA_FILE");
            txtLAMBDA1 = t.Field("LAMBDA1");
            txtLAMBDA2 = t.Field("LAMBDA2");
            txtLAMBDA3 = t.Field("LAMBDA3");
            txtORDRE1 = t.Field("ORDRE1");
            txtORDRE2 = t.Field("ORDRE2");
            txtORDRE3 = t.Field("ORDRE3");
            txtCOSMIC_RAY = t.Field("COSMIC_RAY");
            txtRESOLUTION = t.Field("RESOLUTION");
            txtOPT_COEF = t.Field("OPT_COEF");
            txtGAIN = t.Field("GAIN");
            txtRON = t.Field("RON");
            chkAUTO_ORDRES = t.Check("AUTO_ORDRES");
            // Fires only on a change, so SEUIL stays enabled until AUTO_ORDRES is first toggled;
            // afterwards SEUIL is usable only while AUTO_ORDRES is checked. Setting AUTO_ORDRES
            // from code to a new value fires it too.
            chkAUTO_ORDRES.CheckedChanged += delegate { ENABLE_SEUIL = chkAUTO_ORDRES.Checked; };
            chkDRAW_ZONE = t.Check("DRAW_ZONE");
            // Both buttons fit on one button row; each requires the owner to be a Form1.
            t.Button("compute_def_lambda", delegate { ((Form1)this.Owner).compute_def_lambda(); });
            t.Button("Fermer", delegate { Fermer(); });
            t.Place(this, "Setup eShel");
            // The cross cancels the user close and runs Fermer, so the form is hidden, not
            // disposed, and the owner is told the same way as by the button.
            DialogTable.OnCross(this, delegate { Fermer(); });
        }

        private void Fermer()
        {
            // The form is hidden before the owner is told, so the owner's handler already finds it
            // not visible.
            Hide();
            ((Form1)this.Owner).Fermer_SetupESHEL();
        }

        public bool AUTO_ORDRES
        {
            get { return chkAUTO_ORDRES.Checked; }
            set { chkAUTO_ORDRES.Checked = value; }
        }

        public bool ENABLE_SEUIL
        {
            // Only the enabled state: SEUIL still parses the field text when the field is
            // disabled.
            get { return txtSEUIL.Enabled; }
            set { txtSEUIL.Enabled = value; }
        }

        public bool DRAW_ZONE
        {
            // DRAW_ZONE is a plain check box with no handler tied to it here.
            get { return chkDRAW_ZONE.Checked; }
            set { chkDRAW_ZONE.Checked = value; }
        }

        public int ORDRE_START
        {
            // int.Parse throws a FormatException on empty, decimal or non-numeric text, so every
            // integer setting must hold a whole number when read.
            get { return int.Parse(txtORDRE_START.Text); }
            set { txtORDRE_START.Text = value.ToString(); }
        }

        /// <summary>
        /// Nothing here checks that ORDRE_END is at least ORDRE_START.
        /// </summary>
        public int ORDRE_END
        {
            get { return int.Parse(txtORDRE_END.Text); }
            set { txtORDRE_END.Text = value.ToString(); }
        }

        public int BINNING
        {
            // This BINNING is its own field, independent of the Binning dialog.
            get { return int.Parse(txtBINNING.Text); }
            set { txtBINNING.Text = value.ToString(); }
        }

        public int BOXSEARCH
        {
            get { return int.Parse(txtBOXSEARCH.Text); }
            set { txtBOXSEARCH.Text = value.ToString(); }
        }

        public int NBITERCALIB
        {
            get { return int.Parse(txtNBITERCALIB.Text); }
            set { txtNBITERCALIB.Text = value.ToString(); }
        }

        public int ORDREREF
        {
            get { return int.Parse(txtORDREREF.Text); }
            set { txtORDREREF.Text = value.ToString(); }
        }

        public int REFY
        {
            get { return int.Parse(txtREFY.Text); }
            set { txtREFY.Text = value.ToString(); }
        }

        public double REFWAVE
        {
            // Floating settings use double.Parse and ToString with the current culture, so typed
            // text is read with that culture's decimal separator.
            get { return double.Parse(txtREFWAVE.Text); }
            set { txtREFWAVE.Text = value.ToString(); }
        }

        public double REFWAVEX
        {
            get { return double.Parse(txtREFWAVEX.Text); }
            set { txtREFWAVEX.Text = value.ToString(); }
        }

        public double SEUIL
        {
            // Parsed whether or not the field is enabled, so a disabled but empty SEUIL still
            // throws when read.
            get { return double.Parse(txtSEUIL.Text); }
            set { txtSEUIL.Text = value.ToString(); }
        }

        public double ALPHA
        {
            get { return double.Parse(txtALPHA.Text); }
            set { txtALPHA.Text = value.ToString(); }
        }

        public double GAMMA
        {
            get { return double.Parse(txtGAMMA.Text); }
            set { txtGAMMA.Text = value.ToString(); }
        }

        public int NBTRAITS
        {
            get { return int.Parse(txtNBTRAITS.Text); }
            set { txtNBTRAITS.Text = value.ToString(); }
        }

        public int TAILLEX
        {
            get { return int.Parse(txtTAILLEX.Text); }
            set { txtTAILLEX.Text = value.ToString(); }
        }

        public int TAILLEY
        {
            get { return int.Parse(txtTAILLEY.Text); }
            set { txtTAILLEY.Text = value.ToString(); }
        }

        public double PIXEL
        {
            get { return double.Parse(txtPIXEL.Text); }
            set { txtPIXEL.Text = value.ToString(); }
        }

        public double FOCALE
        {
            get { return double.Parse(txtFOCALE.Text); }
            set { txtFOCALE.Text = value.ToString(); }
        }

        public int NUMERO_ORDRE
        {
            get { return int.Parse(txtNUMERO_ORDRE.Text); }
            set { txtNUMERO_ORDRE.Text = value.ToString(); }
        }

        public double LAMBDA0
        {
            get { return double.Parse(txtLAMBDA0.Text); }
            set { txtLAMBDA0.Text = value.ToString(); }
        }

        /// <summary>
        /// RECOVER is read as a floating value, not an integer.
        /// </summary>
        public double RECOVER
        {
            get { return double.Parse(txtRECOVER.Text); }
            set { txtRECOVER.Text = value.ToString(); }
        }

        public string DEF_LAMBDA_FILE
        {
            // The file name is returned as typed; nothing checks that it exists.
            get { return txtDEF_LAMBDA_FILE.Text; }
            set { txtDEF_LAMBDA_FILE.Text = value; }
        }

        public double LAMBDA1
        {
            // LAMBDA1 to LAMBDA3 and ORDRE1 to ORDRE3 are six independent fields; nothing pairs or
            // orders them.
            get { return double.Parse(txtLAMBDA1.Text); }
            set { txtLAMBDA1.Text = value.ToString(); }
        }

        public double LAMBDA2
        {
            get { return double.Parse(txtLAMBDA2.Text); }
            set { txtLAMBDA2.Text = value.ToString(); }
        }

        public double LAMBDA3
        {
            get { return double.Parse(txtLAMBDA3.Text); }
            set { txtLAMBDA3.Text = value.ToString(); }
        }

        public int ORDRE1
        {
            get { return int.Parse(txtORDRE1.Text); }
            set { txtORDRE1.Text = value.ToString(); }
        }

        public int ORDRE2
        {
            get { return int.Parse(txtORDRE2.Text); }
            set { txtORDRE2.Text = value.ToString(); }
        }

        public int ORDRE3
        {
            get { return int.Parse(txtORDRE3.Text); }
            set { txtORDRE3.Text = value.ToString(); }
        }

        public int COSMIC_RAY
        {
            // COSMIC_RAY is an integer setting, unlike the floating RESOLUTION and OPT_COEF after
            // it.
            get { return int.Parse(txtCOSMIC_RAY.Text); }
            set { txtCOSMIC_RAY.Text = value.ToString(); }
        }

        public double RESOLUTION
        {
            get { return double.Parse(txtRESOLUTION.Text); }
            set { txtRESOLUTION.Text = value.ToString(); }
        }

        public double OPT_COEF
        {
            get { return double.Parse(txtOPT_COEF.Text); }
            set { txtOPT_COEF.Text = value.ToString(); }
        }

        public double GAIN
        {
            // GAIN and RON are parsed like the other floating settings; an empty field throws
            // rather than giving zero.
            get { return double.Parse(txtGAIN.Text); }
            set { txtGAIN.Text = value.ToString(); }
        }

        public double RON
        {
            get { return double.Parse(txtRON.Text); }
            set { txtRON.Text = value.ToString(); }
        }
    }
}
