/*
 * Parses a wavelength shift, stores it in Form1.Shift_Value, then calls MakeShift with the mode
 * check box state. Annuler and the window cross both call CancelShift.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Decalage en longueur d'onde du profil courant (frm_shift)
    public class Shift : System.Windows.Forms.Form
    {
        private TextBox txtShift;
        private CheckBox chkMode;

        public Shift()
        {
            DialogTable t = new DialogTable(1);
            txtShift = t.Field("Shift_Value");
            // The shift starts at 0 and mode starts unchecked.
            txtShift.Text = "0";
            chkMode = t.Check("mode");
            t.Button("Décaler", delegate
            {
                double v;
                // Invalid text leaves Shift_Value unchanged and skips the shift.
                if (!double.TryParse(txtShift.Text, out v)) { MessageBox.Show("Shift_Value : valeur numérique attendue."); return; }
                ((Form1)this.Owner).Shift_Value = v;
                ((Form1)this.Owner).MakeShift(mode);
            });
            t.Button("Annuler", delegate { ((Form1)this.Owner).CancelShift(); });
            t.Place(this, "Décalage");
            DialogTable.OnCross(this, delegate { ((Form1)this.Owner).CancelShift(); });
        }

        /// <summary>
        /// Lets Form1 read or set the mode check box.
        /// </summary>
        public bool mode
        {
            get { return chkMode.Checked; }
            set { chkMode.Checked = value; }
        }
    }
}
