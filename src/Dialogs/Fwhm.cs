/*
 * Displays read-only measurement results for a selected zone, with a mode check box the owner can
 * read or set. The owner fills each field through the double properties. Both the Fermer button
 * and the window cross hand closing to Form1.Fermer_FWHM, so the owner must be a Form1.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Mesures sur la zone choisie du profil courant (frm_fwhm, remplie par picPlot3_DoubleClick)
    public class Fwhm : System.Windows.Forms.Form
    {
        private CheckBox chkMode;
        private TextBox txtFWHM, txtFWHM2, txtPosition, txtEW, txtSNR, txtSNR2, txtSNR3, txtSUM, txtSUM2, txtAVERAGE, txtMEDIAN, txtSTD, txtMAX, txtMIN;

        public Fwhm()
        {
            DialogTable t = new DialogTable(2);
            chkMode = t.Check("mode");
            // Mode starts checked, so mode reads true until the user or the owner changes it.
            chkMode.Checked = true;
            txtPosition = Result(t, "Position");
            txtFWHM = Result(t, "FWHM");
            txtFWHM2 = Result(t, "FWHM2");
            txtEW = Result(t, "EW");
            txtSNR = Result(t, "SNR");
            txtSNR2 = Result(t, "SNR2");
            txtSNR3 = Result(t, "SNR3");
            txtSUM = Result(t, "SUM");
            txtSUM2 = Result(t, "SUM2");
            txtAVERAGE = Result(t, "AVERAGE");
            txtMEDIAN = Result(t, "MEDIAN");
            txtSTD = Result(t, "STD");
            txtMAX = Result(t, "MAX");
            txtMIN = Result(t, "MIN");
            t.Button("Fermer", delegate { ((Form1)this.Owner).Fermer_FWHM(); });
            t.Place(this, "FWHM");
            // The window's close cross triggers the same owner call as the Fermer button, so both
            // ways of closing end in Fermer_FWHM.
            DialogTable.OnCross(this, delegate { ((Form1)this.Owner).Fermer_FWHM(); });
        }

        private TextBox Result(DialogTable t, string caption)
        {
            TextBox b = t.Field(caption);
            // Results are display-only; the properties below are the way values reach them.
            b.ReadOnly = true;
            return b;
        }

        public bool mode
        {
            get { return chkMode.Checked; }
            set { chkMode.Checked = value; }
        }

        /// <summary>
        /// Each property round-trips through its text box with the current culture: the setter
        /// writes value.ToString() and the getter parses it back with double.Parse. Under a
        /// comma-decimal culture, 1.5 is shown as 1,5 and read again as 1.5. An empty or
        /// non-numeric box makes the getter throw FormatException.
        /// </summary>
        public double FWHM { get { return double.Parse(txtFWHM.Text); } set { txtFWHM.Text = value.ToString(); } }
        public double FWHM2 { get { return double.Parse(txtFWHM2.Text); } set { txtFWHM2.Text = value.ToString(); } }
        public double Position { get { return double.Parse(txtPosition.Text); } set { txtPosition.Text = value.ToString(); } }
        public double EW { get { return double.Parse(txtEW.Text); } set { txtEW.Text = value.ToString(); } }
        public double SNR { get { return double.Parse(txtSNR.Text); } set { txtSNR.Text = value.ToString(); } }
        public double SNR2 { get { return double.Parse(txtSNR2.Text); } set { txtSNR2.Text = value.ToString(); } }
        public double SNR3 { get { return double.Parse(txtSNR3.Text); } set { txtSNR3.Text = value.ToString(); } }
        public double SUM { get { return double.Parse(txtSUM.Text); } set { txtSUM.Text = value.ToString(); } }
        public double SUM2 { get { return double.Parse(txtSUM2.Text); } set { txtSUM2.Text = value.ToString(); } }
        public double AVERAGE { get { return double.Parse(txtAVERAGE.Text); } set { txtAVERAGE.Text = value.ToString(); } }
        public double MEDIAN { get { return double.Parse(txtMEDIAN.Text); } set { txtMEDIAN.Text = value.ToString(); } }
        public double STD { get { return double.Parse(txtSTD.Text); } set { txtSTD.Text = value.ToString(); } }
        public double MAX { get { return double.Parse(txtMAX.Text); } set { txtMAX.Text = value.ToString(); } }
        public double MIN { get { return double.Parse(txtMIN.Text); } set { txtMIN.Text = value.ToString(); } }
    }
}
