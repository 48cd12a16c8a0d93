/*
 * Shows the header of the current spectrum profile as a three-column grid of editable fields, one
 * per keyword, with typed properties the owner uses to fill and read it. Numeric keywords are
 * parsed from and formatted into their text box on every access, the others are plain strings, so
 * the text boxes are the only storage. The Fermer button and the window cross both hand closing to
 * the owner's Fermer_Header1D.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Entete FITS du profil courant (frm_header)
    public class DisplayHeaderFits : System.Windows.Forms.Form
    {
        private TextBox txtBITPIX, txtNAXIS, txtNAXIS1, txtCRPIX1, txtCRVAL1, txtCDELT1, txtCTYPE1, txtCUNIT1, txtBTYPE, txtBUNIT, txtO_CAL, txtS_CAL, txtQ_CAL, txtORIGIN, txtDATE_OBS, txtEXPTIME, txtEXPTIME2, txtOBJNAME, txtOBSERVER, txtVERSION, txtBSS_COSM, txtBSS_INST, txtBSS_ESRP, txtBSS_SRPW, txtBSS_ITRP, txtBSS_NORM, txtBSS_SITE, txtBSS_ORD, txtBSS_VHEL, txtBSS_TELL, txtCOMMENT1, txtCOMMENT2, txtOBJRA, txtOBJDEC, txtOBJBMAG, txtOBJVMAG, txtSPTYPE, txtOBJRV, txtJD_OBS, txtJD_MID, txtJD_HEL, txtGEO_LONG, txtGEO_LAT, txtGEO_ELEV, txtSPE_RPOW;

        public DisplayHeaderFits()
        {
            // Three pairs per row: the 45 fields fill exactly 15 rows, from BITPIX, NAXIS and
            // NAXIS1 on the first to GEO_LAT, GEO_ELEV and SPE_RPOW on the last, so moving a Field
            // call here moves every later field in the grid.
            DialogTable t = new DialogTable(3);
            txtBITPIX = t.Field("BITPIX");
            txtNAXIS = t.Field("NAXIS");
            txtNAXIS1 = t.Field("NAXIS1");
            txtCRPIX1 = t.Field("CRPIX1");
            txtCRVAL1 = t.Field("CRVAL1");
            txtCDELT1 = t.Field("CDELT1");
            txtCTYPE1 = t.Field("CTYPE1");
            txtCUNIT1 = t.Field("CUNIT1");
            txtBTYPE = t.Field("BTYPE");
            txtBUNIT = t.Field("BUNIT");
            txtO_CAL = t.Field("O_CAL");
            txtS_CAL = t.Field("S_CAL");
            txtQ_CAL = t.Field("Q_CAL");
            txtORIGIN = t.Field("ORIGIN");
            txtDATE_OBS = t.Field("DATE_OBS");
            txtEXPTIME = t.Field("EXPTIME");
            txtEXPTIME2 = t.Field("EXPTIME2");
            txtOBJNAME = t.Field("OBJNAME");
            txtOBSERVER = t.Field("OBSERVER");
            txtVERSION = t.Field("VERSION");
            txtBSS_COSM = t.Field("BSS_COSM");
            txtBSS_INST = t.Field("BSS_INST");
            txtBSS_ESRP = t.Field("BSS_ESRP");
            txtBSS_SRPW = t.Field("BSS_SRPW");
            txtBSS_ITRP = t.Field("BSS_ITRP");
            txtBSS_NORM = t.Field("BSS_NORM");
            txtBSS_SITE = t.Field("BSS_SITE");
            txtBSS_ORD = t.Field("BSS_ORD");
            txtBSS_VHEL = t.Field("BSS_VHEL");
            txtBSS_TELL = t.Field("BSS_TELL");
            txtCOMMENT1 = t.Field("COMMENT1");
            txtCOMMENT2 = t.Field("COMMENT2");
            txtOBJRA = t.Field("OBJRA");
            txtOBJDEC = t.Field("OBJDEC");
            txtOBJBMAG = t.Field("OBJBMAG");
            txtOBJVMAG = t.Field("OBJVMAG");
            txtSPTYPE = t.Field("SPTYPE");
            txtOBJRV = t.Field("OBJRV");
            txtJD_OBS = t.Field("JD_OBS");
            txtJD_MID = t.Field("JD_MID");
            txtJD_HEL = t.Field("JD_HEL");
            txtGEO_LONG = t.Field("GEO_LONG");
            txtGEO_LAT = t.Field("GEO_LAT");
            txtGEO_ELEV = t.Field("GEO_ELEV");
            txtSPE_RPOW = t.Field("SPE_RPOW");
            // The owner must be a Form1; the button and the cross take the same closing path, and
            // the cross never disposes the form.
            t.Button("Fermer", delegate { ((Form1)this.Owner).Fermer_Header1D(); });
            t.Place(this, "Entête");
            DialogTable.OnCross(this, delegate { ((Form1)this.Owner).Fermer_Header1D(); });
        }

        public int BITPIX
        {
            // Integer keywords use int.Parse: empty, decimal or non-numeric text throws a
            // FormatException when read.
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
            // NAXIS and NAXIS1 are separate fields; nothing here keeps them consistent with each
            // other.
            get { return int.Parse(txtNAXIS1.Text); }
            set { txtNAXIS1.Text = value.ToString(); }
        }

        public double CRPIX1
        {
            // Floating keywords use double.Parse and ToString in the current culture, so text
            // written by the setter is read back with the same decimal separator.
            get { return double.Parse(txtCRPIX1.Text); }
            set { txtCRPIX1.Text = value.ToString(); }
        }

        public double CRVAL1
        {
            // Example: setting 6500.5 puts its text in the box and each get parses that text
            // again; a box the user has cleared throws instead of giving zero.
            get { return double.Parse(txtCRVAL1.Text); }
            set { txtCRVAL1.Text = value.ToString(); }
        }

        public double CDELT1
        {
            get { return double.Parse(txtCDELT1.Text); }
            set { txtCDELT1.Text = value.ToString(); }
        }

        public string CTYPE1
        {
            // Text keywords are returned exactly as the field shows them, with no trimming or
            // check.
            get { return txtCTYPE1.Text; }
            set { txtCTYPE1.Text = value; }
        }

        public string CUNIT1
        {
            get { return txtCUNIT1.Text; }
            set { txtCUNIT1.Text = value; }
        }

        public string BTYPE
        {
            get { return txtBTYPE.Text; }
            set { txtBTYPE.Text = value; }
        }

        public string BUNIT
        {
            get { return txtBUNIT.Text; }
            set { txtBUNIT.Text = value; }
        }

        public string O_CAL
        {
            get { return txtO_CAL.Text; }
            set { txtO_CAL.Text = value; }
        }

        public string S_CAL
        {
            get { return txtS_CAL.Text; }
            set { txtS_CAL.Text = value; }
        }

        /// <summary>
        /// Q_CAL is read as an integer, unlike O_CAL and S_CAL, so its field must hold a whole
        /// number when read.
        /// </summary>
        public int Q_CAL
        {
            get { return int.Parse(txtQ_CAL.Text); }
            set { txtQ_CAL.Text = value.ToString(); }
        }

        public string ORIGIN
        {
            get { return txtORIGIN.Text; }
            set { txtORIGIN.Text = value; }
        }

        public string DATE_OBS
        {
            // DATE_OBS stays text, so any date format typed in passes through unchecked.
            get { return txtDATE_OBS.Text; }
            set { txtDATE_OBS.Text = value; }
        }

        public double EXPTIME
        {
            get { return double.Parse(txtEXPTIME.Text); }
            // EXPTIME is parsed as a number while EXPTIME2 is free text.
            set { txtEXPTIME.Text = value.ToString(); }
        }

        public string EXPTIME2
        {
            get { return txtEXPTIME2.Text; }
            set { txtEXPTIME2.Text = value; }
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

        public string VERSION
        {
            // VERSION is plain text and is never parsed.
            get { return txtVERSION.Text; }
            set { txtVERSION.Text = value; }
        }

        public string BSS_COSM
        {
            get { return txtBSS_COSM.Text; }
            set { txtBSS_COSM.Text = value; }
        }

        public string BSS_INST
        {
            get { return txtBSS_INST.Text; }
            set { txtBSS_INST.Text = value; }
        }

        public string BSS_ESRP
        {
            get { return txtBSS_ESRP.Text; }
            set { txtBSS_ESRP.Text = value; }
        }

        public string BSS_SRPW
        {
            get { return txtBSS_SRPW.Text; }
            set { txtBSS_SRPW.Text = value; }
        }

        public string BSS_ITRP
        {
            get { return txtBSS_ITRP.Text; }
            set { txtBSS_ITRP.Text = value; }
        }

        public string BSS_NORM
        {
            get { return txtBSS_NORM.Text; }
            set { txtBSS_NORM.Text = value; }
        }

        public string BSS_SITE
        {
            get { return txtBSS_SITE.Text; }
            set { txtBSS_SITE.Text = value; }
        }

        public string BSS_ORD
        {
            get { return txtBSS_ORD.Text; }
            set { txtBSS_ORD.Text = value; }
        }

        /// <summary>
        /// BSS_VHEL is the only BSS_ keyword parsed as a number; the other BSS_ fields are text.
        /// </summary>
        public double BSS_VHEL
        {
            get { return double.Parse(txtBSS_VHEL.Text); }
            set { txtBSS_VHEL.Text = value.ToString(); }
        }

        public string BSS_TELL
        {
            get { return txtBSS_TELL.Text; }
            set { txtBSS_TELL.Text = value; }
        }

        public string COMMENT1
        {
            // The two comment fields are independent; text longer than one field is not split
            // between them.
            get { return txtCOMMENT1.Text; }
            set { txtCOMMENT1.Text = value; }
        }

        public string COMMENT2
        {
            get { return txtCOMMENT2.Text; }
            set { txtCOMMENT2.Text = value; }
        }

        /// <summary>
        /// Coordinates are kept as text in whatever notation the field holds, whereas the
        /// magnitudes just below are parsed.
        /// </summary>
        public string OBJRA
        {
            get { return txtOBJRA.Text; }
            set { txtOBJRA.Text = value; }
        }

        public string OBJDEC
        {
            get { return txtOBJDEC.Text; }
            set { txtOBJDEC.Text = value; }
        }

        public double OBJBMAG
        {
            // Magnitudes may be negative, since double.Parse accepts a leading minus sign.
            get { return double.Parse(txtOBJBMAG.Text); }
            set { txtOBJBMAG.Text = value.ToString(); }
        }

        public double OBJVMAG
        {
            get { return double.Parse(txtOBJVMAG.Text); }
            set { txtOBJVMAG.Text = value.ToString(); }
        }

        public string SPTYPE
        {
            get { return txtSPTYPE.Text; }
            set { txtSPTYPE.Text = value; }
        }

        public double OBJRV
        {
            // OBJRV is parsed like the other floating keywords, so a sign typed in the field is
            // accepted.
            get { return double.Parse(txtOBJRV.Text); }
            set { txtOBJRV.Text = value.ToString(); }
        }

        public double JD_OBS
        {
            // The three Julian date fields are parsed independently; nothing here checks their
            // order or ties them to DATE_OBS.
            get { return double.Parse(txtJD_OBS.Text); }
            set { txtJD_OBS.Text = value.ToString(); }
        }

        public double JD_MID
        {
            get { return double.Parse(txtJD_MID.Text); }
            set { txtJD_MID.Text = value.ToString(); }
        }

        public double JD_HEL
        {
            get { return double.Parse(txtJD_HEL.Text); }
            set { txtJD_HEL.Text = value.ToString(); }
        }

        public double GEO_LONG
        {
            // Longitude, latitude and elevation are parsed separately, each throwing on its own
            // empty field.
            get { return double.Parse(txtGEO_LONG.Text); }
            set { txtGEO_LONG.Text = value.ToString(); }
        }

        public double GEO_LAT
        {
            get { return double.Parse(txtGEO_LAT.Text); }
            set { txtGEO_LAT.Text = value.ToString(); }
        }

        public double GEO_ELEV
        {
            get { return double.Parse(txtGEO_ELEV.Text); }
            set { txtGEO_ELEV.Text = value.ToString(); }
        }

        public double SPE_RPOW
        {
            // Read as a floating value, so a whole number typed without decimals also parses.
            get { return double.Parse(txtSPE_RPOW.Text); }
            set { txtSPE_RPOW.Text = value.ToString(); }
        }
    }
}
