/*
 * Builds a one-column dialog of binning settings and exposes each control's value and enabled flag
 * as a property for the owner to read and write. BIN_FLAG switches between two groups: when
 * checked the four radio buttons are usable and the four zone fields plus the height field are
 * greyed, and the reverse when cleared. Closing by the button or by the window cross only hides
 * the form, so it keeps its values for the next showing.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Zone de binning de l'image 2D (frm_binning) : binning automatique (BIN1..BIN4)
    // ou zones fixes (BINY1..BINY4, HAUTEUR)
    public class Binning : System.Windows.Forms.Form
    {
        private CheckBox chkBinFlag, chkReticule, chkBinZone;
        private RadioButton radioBin1, radioBin2, radioBin3, radioBin4;
        private TextBox txtBinY1, txtBinY2, txtBinY3, txtBinY4, txtHauteur;

        public Binning()
        {
            // One pair per row, so the twelve controls stack vertically, each to the right of a
            // label that carries its property name.
            DialogTable t = new DialogTable(1);
            chkBinFlag = t.Check("BIN_FLAG");
            // The four radio buttons share one parent, the table, so checking one clears the other
            // three.
            radioBin1 = t.Radio("BIN1");
            radioBin2 = t.Radio("BIN2");
            radioBin3 = t.Radio("BIN3");
            radioBin4 = t.Radio("BIN4");
            txtBinY1 = t.Field("BINY1");
            txtBinY2 = t.Field("BINY2");
            txtBinY3 = t.Field("BINY3");
            txtBinY4 = t.Field("BINY4");
            txtHauteur = t.Field("HAUTEUR");
            chkReticule = t.Check("RETICULE");
            chkBinZone = t.Check("BIN_ZONE");
            // Runs only when the checked state changes, including when BIN_FLAG is set from code
            // to a new value; until then the radio buttons and fields keep whatever enabled state
            // they have, which is enabled unless the owner sets the *_ENABLED properties.
            chkBinFlag.CheckedChanged += delegate
            {
                bool flag = chkBinFlag.Checked;
                BIN1_ENABLED = BIN2_ENABLED = BIN3_ENABLED = BIN4_ENABLED = flag;
                BINY1_ENABLED = BINY2_ENABLED = BINY3_ENABLED = BINY4_ENABLED = HAUTEUR_ENABLED = !flag;
            };
            t.Button("Fermer", delegate { Hide(); });
            t.Place(this, "Binning");
            // With a null callback the cross cancels the user close and hides the form instead of
            // disposing it.
            DialogTable.OnCross(this, null);
        }

        public bool BIN_FLAG { get { return chkBinFlag.Checked; } set { chkBinFlag.Checked = value; } }
        public bool BIN1 { get { return radioBin1.Checked; } set { radioBin1.Checked = value; } }
        public bool BIN2 { get { return radioBin2.Checked; } set { radioBin2.Checked = value; } }
        public bool BIN3 { get { return radioBin3.Checked; } set { radioBin3.Checked = value; } }
        public bool BIN4 { get { return radioBin4.Checked; } set { radioBin4.Checked = value; } }
        public bool BIN1_ENABLED { get { return radioBin1.Enabled; } set { radioBin1.Enabled = value; } }
        public bool BIN2_ENABLED { get { return radioBin2.Enabled; } set { radioBin2.Enabled = value; } }
        public bool BIN3_ENABLED { get { return radioBin3.Enabled; } set { radioBin3.Enabled = value; } }
        public bool BIN4_ENABLED { get { return radioBin4.Enabled; } set { radioBin4.Enabled = value; } }
        /// <summary>
        /// Zone values are returned as raw text; nothing here parses or checks them, so callers
        /// must convert them.
        /// </summary>
        public string BINY1 { get { return txtBinY1.Text; } set { txtBinY1.Text = value; } }
        public string BINY2 { get { return txtBinY2.Text; } set { txtBinY2.Text = value; } }
        public string BINY3 { get { return txtBinY3.Text; } set { txtBinY3.Text = value; } }
        public string BINY4 { get { return txtBinY4.Text; } set { txtBinY4.Text = value; } }
        public string HAUTEUR { get { return txtHauteur.Text; } set { txtHauteur.Text = value; } }
        public bool BINY1_ENABLED { get { return txtBinY1.Enabled; } set { txtBinY1.Enabled = value; } }
        public bool BINY2_ENABLED { get { return txtBinY2.Enabled; } set { txtBinY2.Enabled = value; } }
        public bool BINY3_ENABLED { get { return txtBinY3.Enabled; } set { txtBinY3.Enabled = value; } }
        public bool BINY4_ENABLED { get { return txtBinY4.Enabled; } set { txtBinY4.Enabled = value; } }
        public bool HAUTEUR_ENABLED { get { return txtHauteur.Enabled; } set { txtHauteur.Enabled = value; } }
        public bool RETICULE { get { return chkReticule.Checked; } set { chkReticule.Checked = value; } }
        public bool BIN_ZONE { get { return chkBinZone.Checked; } set { chkBinZone.Checked = value; } }
    }
}
