/*
 * Holds up to 13 calibration entries and the five coefficients of the dispersion polynomial, all
 * exposed as properties for Form1 to fill and read. Each entry has a wavelength text field, a
 * pixel position field and a radio button. Apply parses A0 to A4 and passes them to MakePic2Data.
 * The load and save buttons leave the file handling to Form1. Each numeric property has a _str
 * twin for raw text, so fields can be read or cleared without a parse exception.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Etalonnage en longueur d'onde du profil courant (frm_dispersion) :
    // raies (Lambda, position en pixels) pointees sur le profil, polynome A0..A4
    // lambda = A0 + A1.x + A2.x^2 + A3.x^3 + A4.x^4
    public class Dispersion : System.Windows.Forms.Form
    {
        /// <summary>
        /// Index i holds entry i + 1; the size of 13 matches the Lambda1 to Lambda13 property
        /// groups.
        /// </summary>
        private TextBox[] txtLambda = new TextBox[13];
        private TextBox[] txtPos = new TextBox[13];
        private RadioButton[] radioLine = new RadioButton[13];
        private TextBox txtA0, txtA1, txtA2, txtA3, txtA4;
        private CheckBox chkMode;

        public Dispersion()
        {
            DialogTable t = new DialogTable(3);
            // Fields are created per entry in the order wavelength, position, radio button.
            for (int i = 0; i < 13; i++)
            {
                txtLambda[i] = t.Field("Lambda" + (i + 1));
                txtPos[i] = t.Field("Pos" + (i + 1));
                radioLine[i] = t.Radio("CheckLine" + (i + 1));
            }
            // The first entry starts checked.
            radioLine[0].Checked = true;
            txtA0 = t.Field("A0");
            txtA1 = t.Field("A1");
            txtA2 = t.Field("A2");
            txtA3 = t.Field("A3");
            txtA4 = t.Field("A4");
            chkMode = t.Check("mode");
            // mode starts checked; Form1 reads it through the mode property.
            chkMode.Checked = true;
            t.Button("Appliquer", delegate
            {
                double[] coefs;
                // If any coefficient fails to parse, nothing is applied. The array index is the
                // power of x: with A0 = 4000, A1 = 2 and the rest 0, pixel 100 maps to 4000 + 2 *
                // 100 = 4200.
                try { coefs = new double[] { A0, A1, A2, A3, A4 }; }
                catch (Exception) { MessageBox.Show("Coefficients A0..A4 : valeur numérique attendue."); return; }
                ((Form1)this.Owner).MakePic2Data(coefs);
            });
            t.Button("Charger polynôme", delegate { ((Form1)this.Owner).LoadPolynom(); });
            t.Button("Sauver polynôme", delegate { ((Form1)this.Owner).SavePolynom(); });
            t.Button("Charger raies", delegate { ((Form1)this.Owner).LoadDispersionLineList(); });
            t.Button("Sauver raies", delegate { ((Form1)this.Owner).SaveDispersionLineList(); });
            t.Button("Fermer", delegate { ((Form1)this.Owner).Fermer_Dispersion(); });
            t.Place(this, "Dispersion");
            DialogTable.OnCross(this, delegate { ((Form1)this.Owner).Fermer_Dispersion(); });
        }

        /// <summary>
        /// Lets Form1 read or set the mode check box.
        /// </summary>
        public bool mode
        {
            get { return chkMode.Checked; }
            set { chkMode.Checked = value; }
        }

        /// <summary>
        /// Numeric getters throw FormatException on empty or non-numeric text; code that may meet
        /// empty fields should use the _str form.
        /// </summary>
        public double A0 { get { return double.Parse(txtA0.Text); } set { txtA0.Text = value.ToString(); } }
        /// <summary>
        /// Raw text, set and read without parsing, so an empty value is allowed.
        /// </summary>
        public string A0_str { get { return txtA0.Text; } set { txtA0.Text = value; } }

        public double A1 { get { return double.Parse(txtA1.Text); } set { txtA1.Text = value.ToString(); } }
        public string A1_str { get { return txtA1.Text; } set { txtA1.Text = value; } }

        public double A2 { get { return double.Parse(txtA2.Text); } set { txtA2.Text = value.ToString(); } }
        public string A2_str { get { return txtA2.Text; } set { txtA2.Text = value; } }

        public double A3 { get { return double.Parse(txtA3.Text); } set { txtA3.Text = value.ToString(); } }
        public string A3_str { get { return txtA3.Text; } set { txtA3.Text = value; } }

        public double A4 { get { return double.Parse(txtA4.Text); } set { txtA4.Text = value.ToString(); } }
        public string A4_str { get { return txtA4.Text; } set { txtA4.Text = value; } }

        /// <summary>
        /// The wavelength is kept as text only; any parsing is left to the reader.
        /// </summary>
        public string Lambda1 { get { return txtLambda[0].Text; } set { txtLambda[0].Text = value; } }
        /// <summary>
        /// Parsed on each read, with the same exception rule as the coefficients.
        /// </summary>
        public double Pos1 { get { return double.Parse(txtPos[0].Text); } set { txtPos[0].Text = value.ToString(); } }
        public string Pos_str1 { get { return txtPos[0].Text; } set { txtPos[0].Text = value; } }
        /// <summary>
        /// Reflects the radio button of this entry.
        /// </summary>
        public bool CheckLine1 { get { return radioLine[0].Checked; } set { radioLine[0].Checked = value; } }

        /// <summary>
        /// Entries 2 to 13 repeat the same four properties, each backed by the array index one less
        /// than its number.
        /// </summary>
        public string Lambda2 { get { return txtLambda[1].Text; } set { txtLambda[1].Text = value; } }
        public double Pos2 { get { return double.Parse(txtPos[1].Text); } set { txtPos[1].Text = value.ToString(); } }
        public string Pos_str2 { get { return txtPos[1].Text; } set { txtPos[1].Text = value; } }
        public bool CheckLine2 { get { return radioLine[1].Checked; } set { radioLine[1].Checked = value; } }

        public string Lambda3 { get { return txtLambda[2].Text; } set { txtLambda[2].Text = value; } }
        public double Pos3 { get { return double.Parse(txtPos[2].Text); } set { txtPos[2].Text = value.ToString(); } }
        public string Pos_str3 { get { return txtPos[2].Text; } set { txtPos[2].Text = value; } }
        public bool CheckLine3 { get { return radioLine[2].Checked; } set { radioLine[2].Checked = value; } }

        public string Lambda4 { get { return txtLambda[3].Text; } set { txtLambda[3].Text = value; } }
        public double Pos4 { get { return double.Parse(txtPos[3].Text); } set { txtPos[3].Text = value.ToString(); } }
        public string Pos_str4 { get { return txtPos[3].Text; } set { txtPos[3].Text = value; } }
        public bool CheckLine4 { get { return radioLine[3].Checked; } set { radioLine[3].Checked = value; } }

        public string Lambda5 { get { return txtLambda[4].Text; } set { txtLambda[4].Text = value; } }
        public double Pos5 { get { return double.Parse(txtPos[4].Text); } set { txtPos[4].Text = value.ToString(); } }
        public string Pos_str5 { get { return txtPos[4].Text; } set { txtPos[4].Text = value; } }
        public bool CheckLine5 { get { return radioLine[4].Checked; } set { radioLine[4].Checked = value; } }

        public string Lambda6 { get { return txtLambda[5].Text; } set { txtLambda[5].Text = value; } }
        public double Pos6 { get { return double.Parse(txtPos[5].Text); } set { txtPos[5].Text = value.ToString(); } }
        public string Pos_str6 { get { return txtPos[5].Text; } set { txtPos[5].Text = value; } }
        public bool CheckLine6 { get { return radioLine[5].Checked; } set { radioLine[5].Checked = value; } }

        public string Lambda7 { get { return txtLambda[6].Text; } set { txtLambda[6].Text = value; } }
        public double Pos7 { get { return double.Parse(txtPos[6].Text); } set { txtPos[6].Text = value.ToString(); } }
        public string Pos_str7 { get { return txtPos[6].Text; } set { txtPos[6].Text = value; } }
        public bool CheckLine7 { get { return radioLine[6].Checked; } set { radioLine[6].Checked = value; } }

        public string Lambda8 { get { return txtLambda[7].Text; } set { txtLambda[7].Text = value; } }
        public double Pos8 { get { return double.Parse(txtPos[7].Text); } set { txtPos[7].Text = value.ToString(); } }
        public string Pos_str8 { get { return txtPos[7].Text; } set { txtPos[7].Text = value; } }
        public bool CheckLine8 { get { return radioLine[7].Checked; } set { radioLine[7].Checked = value; } }

        public string Lambda9 { get { return txtLambda[8].Text; } set { txtLambda[8].Text = value; } }
        public double Pos9 { get { return double.Parse(txtPos[8].Text); } set { txtPos[8].Text = value.ToString(); } }
        public string Pos_str9 { get { return txtPos[8].Text; } set { txtPos[8].Text = value; } }
        public bool CheckLine9 { get { return radioLine[8].Checked; } set { radioLine[8].Checked = value; } }

        public string Lambda10 { get { return txtLambda[9].Text; } set { txtLambda[9].Text = value; } }
        public double Pos10 { get { return double.Parse(txtPos[9].Text); } set { txtPos[9].Text = value.ToString(); } }
        public string Pos_str10 { get { return txtPos[9].Text; } set { txtPos[9].Text = value; } }
        public bool CheckLine10 { get { return radioLine[9].Checked; } set { radioLine[9].Checked = value; } }

        public string Lambda11 { get { return txtLambda[10].Text; } set { txtLambda[10].Text = value; } }
        public double Pos11 { get { return double.Parse(txtPos[10].Text); } set { txtPos[10].Text = value.ToString(); } }
        public string Pos_str11 { get { return txtPos[10].Text; } set { txtPos[10].Text = value; } }
        public bool CheckLine11 { get { return radioLine[10].Checked; } set { radioLine[10].Checked = value; } }

        public string Lambda12 { get { return txtLambda[11].Text; } set { txtLambda[11].Text = value; } }
        public double Pos12 { get { return double.Parse(txtPos[11].Text); } set { txtPos[11].Text = value.ToString(); } }
        public string Pos_str12 { get { return txtPos[11].Text; } set { txtPos[11].Text = value; } }
        public bool CheckLine12 { get { return radioLine[11].Checked; } set { radioLine[11].Checked = value; } }

        public string Lambda13 { get { return txtLambda[12].Text; } set { txtLambda[12].Text = value; } }
        public double Pos13 { get { return double.Parse(txtPos[12].Text); } set { txtPos[12].Text = value.ToString(); } }
        public string Pos_str13 { get { return txtPos[12].Text; } set { txtPos[12].Text = value; } }
        /// <summary>
        /// Index 12 is the last slot. Adding entries means growing the three arrays, the
        /// constructor loop bound and the property groups together.
        /// </summary>
        public bool CheckLine13 { get { return radioLine[12].Checked; } set { radioLine[12].Checked = value; } }
    }
}
