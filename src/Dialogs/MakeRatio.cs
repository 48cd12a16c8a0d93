/*
 * Gathers a comparison spectrum name, lower and upper bounds, a shift and a ratio flag, and copies
 * them into Form1 through Valeurs before each compute or save. The mode and format check boxes are
 * passed as arguments instead. The format box is also reported to Form1 whenever it changes.
 * Fields are reloaded from Form1 each time the window is shown; OK, Annuler and the window cross
 * end the dialog through Form1.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Comparaison du profil courant avec un autre spectre (frm_ratio)
    public class MakeRatio : System.Windows.Forms.Form
    {
        private TextBox txtNom, txtBorneInf, txtBorneSup, txtShift;
        private CheckBox chkRatio, chkMode, chkFormat;

        public MakeRatio()
        {
            DialogTable t = new DialogTable(1);
            txtNom = t.Field("NomRatio");
            txtBorneInf = t.Field("BorneInf");
            txtBorneSup = t.Field("BorneSup");
            txtShift = t.Field("ShiftRatio");
            chkRatio = t.Check("CheckRatio");
            chkMode = t.Check("mode");
            chkFormat = t.Check("format (FITS)");
            // Checked is set before the handler is attached, so no call reaches Form1 during
            // construction while Owner is still unset.
            chkFormat.Checked = true;
            chkFormat.CheckedChanged += delegate { ((Form1)this.Owner).ComputeRatioChangeFileType(chkFormat.Checked); };
            // Calculer and Sauver run only if Valeurs succeeds, so Form1 always works from the
            // current field contents.
            t.Button("Calculer", delegate { if (Valeurs()) ((Form1)this.Owner).ComputeRatio(chkMode.Checked, chkFormat.Checked); });
            t.Button("Sauver", delegate { if (Valeurs()) ((Form1)this.Owner).ComputeRatioSave(chkMode.Checked, chkFormat.Checked); });
            t.Button("OK", delegate { ((Form1)this.Owner).OKRatio(); });
            t.Button("Annuler", delegate { ((Form1)this.Owner).CancelRatio(); });
            t.Place(this, "Comparer");
            DialogTable.OnCross(this, delegate { ((Form1)this.Owner).CancelRatio(); });
            // les valeurs viennent de Form1, qui les lit dans les Settings apres avoir cree la fenetre
            VisibleChanged += delegate
            {
                // Hiding also raises VisibleChanged; only showing reloads the fields.
                if (!Visible) return;
                Form1 f = (Form1)this.Owner;
                txtNom.Text = f.NomRatio;
                // Written with the current culture, which the TryParse calls in Valeurs also use.
                txtBorneInf.Text = f.BorneInf.ToString();
                txtBorneSup.Text = f.BorneSup.ToString();
                txtShift.Text = f.ShiftRatio.ToString();
            };
        }

        // passe les champs a Form1
        private bool Valeurs()
        {
            Form1 f = (Form1)this.Owner;
            double inf, sup, shift;
            // All three numbers are parsed before any assignment, so one bad field leaves every
            // Form1 value unchanged.
            if (!double.TryParse(txtBorneInf.Text, out inf) || !double.TryParse(txtBorneSup.Text, out sup) || !double.TryParse(txtShift.Text, out shift))
            { MessageBox.Show("BorneInf, BorneSup, ShiftRatio : valeur numérique attendue."); return false; }
            f.NomRatio = txtNom.Text.Trim();
            f.BorneInf = inf;
            f.BorneSup = sup;
            f.ShiftRatio = shift;
            // The ratio flag is copied along with the fields on each call.
            f.flagRatio = chkRatio.Checked;
            return true;
        }

        /// <summary>
        /// Lets Form1 read or set the ratio check box directly.
        /// </summary>
        public bool CheckRatio
        {
            get { return chkRatio.Checked; }
            set { chkRatio.Checked = value; }
        }
    }
}
