/*
 * Gathers a reference spectrum name, a shift, a filter value and a flag, copies them into Form1,
 * then calls ComputeReponse with the mode and format check boxes as arguments. OK, Annuler and the
 * window cross end the dialog through Form1. The constructor receives whether the full database is
 * present and keeps it in m_flag_data_base.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Reponse instrumentale : profil courant compare a un spectre de reference (frm_reponse)
    public class MakeReponse : System.Windows.Forms.Form
    {
        private TextBox txtNom, txtShift, txtFiltre;
        private CheckBox chkReponse, chkMode, chkFormat;
        private bool m_flag_data_base;   // base de donnees complete presente (hd74280.dat)

        public MakeReponse(bool flag_data_base)
        {
            m_flag_data_base = flag_data_base;
            DialogTable t = new DialogTable(1);
            txtNom = t.Field("NomReponse");
            txtShift = t.Field("ShiftReponse");
            // Shift and filter start at 0.
            txtShift.Text = "0";
            txtFiltre = t.Field("FiltreReponse");
            txtFiltre.Text = "0";
            chkReponse = t.Check("flagReponse");
            // flagReponse starts checked, and the FITS format box does too.
            chkReponse.Checked = true;
            chkMode = t.Check("mode");
            chkFormat = t.Check("format (FITS)");
            chkFormat.Checked = true;
            t.Button("Calculer", delegate
            {
                Form1 f = (Form1)this.Owner;
                double shift, filtre;
                // Both values are parsed before anything is written, so a bad field leaves Form1
                // untouched and skips the computation.
                if (!double.TryParse(txtShift.Text, out shift) || !double.TryParse(txtFiltre.Text, out filtre)) { MessageBox.Show("ShiftReponse, FiltreReponse : valeur numérique attendue."); return; }
                f.NomReponse = txtNom.Text.Trim();
                f.ShiftReponse = shift;
                f.FiltreReponse = filtre;
                f.flagReponse = chkReponse.Checked;
                // ComputeReponse runs after the four assignments, so it sees the values just
                // entered.
                f.ComputeReponse(chkMode.Checked, chkFormat.Checked);
            });
            t.Button("OK", delegate { ((Form1)this.Owner).OKReponse(); });
            t.Button("Annuler", delegate { ((Form1)this.Owner).CancelReponse(); });
            t.Place(this, "Réponse");
            DialogTable.OnCross(this, delegate { ((Form1)this.Owner).CancelReponse(); });
        }
    }
}
