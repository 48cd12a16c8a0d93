/*
 * Shows the header keywords of the current 2D image as editable text fields, with typed properties
 * the owner uses to fill and read them. Integer and floating keywords are converted with Parse and
 * ToString on each access, text keywords pass straight through, and the text boxes are the only
 * storage. The Fermer button and the window cross both call the owner's Fermer_Header2D, and the
 * cross does not dispose the form.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Entete FITS de l'image 2D courante (frm_header_2D)
    public class DisplayHeader2D : System.Windows.Forms.Form
    {
        private TextBox txtBITPIX, txtNAXIS, txtNAXIS1, txtNAXIS2, txtBSCALE, txtBZERO, txtBIN1, txtBIN2, txtDATE_OBS, txtDATE_END, txtEXPTIME, txtOBJNAME, txtOBSERVER, txtTELESCOP, txtSWCREATE, txtSITENAME, txtSITELONG, txtSITELAT, txtSITELEV, txtCOMMENT1, txtCOMMENT2;

        public DisplayHeader2D()
        {
            // Two pairs per row: the 21 fields take 11 rows, the last holding only COMMENT2.
            DialogTable t = new DialogTable(2);
            txtBITPIX = t.Field("BITPIX");
            txtNAXIS = t.Field("NAXIS");
            txtNAXIS1 = t.Field("NAXIS1");
            txtNAXIS2 = t.Field("NAXIS2");
            txtBSCALE = t.Field("BSCALE");
            txtBZERO = t.Field("BZERO");
            txtBIN1 = t.Field("BIN1");
            txtBIN2 = t.Field("BIN2");
            txtDATE_OBS = t.Field("DATE_OBS");
            txtDATE_END = t.Field("DATE_END");
            txtEXPTIME = t.Field("EXPTIME");
            txtOBJNAME = t.Field("OBJNAME");
            txtOBSERVER = t.Field("OBSERVER");
            txtTELESCOP = t.Field("TELESCOP");
            txtSWCREATE = t.Field("SWCREATE");
            txtSITENAME = t.Field("SITENAME");
            txtSITELONG = t.Field("SITELONG");
            txtSITELAT = t.Field("SITELAT");
            txtSITELEV = t.Field("SITELEV");
            txtCOMMENT1 = t.Field("COMMENT1");
            txtCOMMENT2 = t.Field("COMMENT2");
            // Requires Owner to be a Form1; the button and the cross share the same close path.
            t.Button("Fermer", delegate { ((Form1)this.Owner).Fermer_Header2D(); });
            t.Place(this, "Entête 2D");
            DialogTable.OnCross(this, delegate { ((Form1)this.Owner).Fermer_Header2D(); });
        }

        public int BITPIX
        {
            // int.Parse throws a FormatException on empty or non-numeric text and an
            // OverflowException outside the int range, so a field cleared by the user fails when
            // read.
            get { return int.Parse(txtBITPIX.Text); }
            set { txtBITPIX.Text = value.ToString(); }
        }

        public int NAXIS
        {
            get { return int.Parse(txtNAXIS.Text); }
            set { txtNAXIS.Text = value.ToString(); }
        }

        public int NAXIS1
        {
            get { return int.Parse(txtNAXIS1.Text); }
            set { txtNAXIS1.Text = value.ToString(); }
        }

        public int NAXIS2
        {
            get { return int.Parse(txtNAXIS2.Text); }
            set { txtNAXIS2.Text = value.ToString(); }
        }

        public double BSCALE
        {
            // double.Parse and ToString both use the current culture, so text written by the
            // setter is read back with the same decimal separator, and typed text is read in that
            // culture too.
            get { return double.Parse(txtBSCALE.Text); }
            set { txtBSCALE.Text = value.ToString(); }
        }

        public double BZERO
        {
            get { return double.Parse(txtBZERO.Text); }
            set { txtBZERO.Text = value.ToString(); }
        }

        public int BIN1
        {
            // Read on its own; nothing ties it to BIN2 or to NAXIS1 and NAXIS2.
            get { return int.Parse(txtBIN1.Text); }
            set { txtBIN1.Text = value.ToString(); }
        }

        public int BIN2
        {
            get { return int.Parse(txtBIN2.Text); }
            set { txtBIN2.Text = value.ToString(); }
        }

        public string DATE_OBS
        {
            // Dates are kept as text with no parsing or format check.
            get { return txtDATE_OBS.Text; }
            set { txtDATE_OBS.Text = value; }
        }

        public string DATE_END
        {
            get { return txtDATE_END.Text; }
            set { txtDATE_END.Text = value; }
        }

        public double EXPTIME
        {
            // Parsed like BSCALE; an empty field throws rather than giving zero.
            get { return double.Parse(txtEXPTIME.Text); }
            set { txtEXPTIME.Text = value.ToString(); }
        }

        public string OBJNAME
        {
            get { return txtOBJNAME.Text; }
            set { txtOBJNAME.Text = value; }
        }

        public string OBSERVER
        {
            get { return txtOBSERVER.Text; }
            set { txtOBSERVER.Text = value; }
        }

        public string TELESCOP
        {
            get { return txtTELESCOP.Text; }
            set { txtTELESCOP.Text = value; }
        }

        public string SWCREATE
        {
            get { return txtSWCREATE.Text; }
            set { txtSWCREATE.Text = value; }
        }

        public string SITENAME
        {
            get { return txtSITENAME.Text; }
            set { txtSITENAME.Text = value; }
        }

        /// <summary>
        /// Site coordinates stay as text here, unlike the numeric GEO_ keywords of the profile
        /// header dialog.
        /// </summary>
        public string SITELONG
        {
            get { return txtSITELONG.Text; }
            set { txtSITELONG.Text = value; }
        }

        public string SITELAT
        {
            get { return txtSITELAT.Text; }
            set { txtSITELAT.Text = value; }
        }

        public string SITELEV
        {
            get { return txtSITELEV.Text; }
            set { txtSITELEV.Text = value; }
        }

        public string COMMENT1
        {
            // Free text, returned exactly as the field shows it.
            get { return txtCOMMENT1.Text; }
            set { txtCOMMENT1.Text = value; }
        }

        public string COMMENT2
        {
            get { return txtCOMMENT2.Text; }
            set { txtCOMMENT2.Text = value; }
        }
    }
}
