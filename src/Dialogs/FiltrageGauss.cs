/*
 * Parses a sigma coefficient, stores it in Form1.coef_sigma, then calls filtre_spectre so the
 * filter reads the value just set. The close button and the window cross both call
 * Fermer_Filtrage.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Filtrage gaussien du profil courant (frm_gauss)
    public class FiltrageGauss : System.Windows.Forms.Form
    {
        private TextBox txtSigma;

        public FiltrageGauss()
        {
            DialogTable t = new DialogTable(1);
            txtSigma = t.Field("coef_sigma");
            // Starts at 1.
            txtSigma.Text = "1";
            t.Button("Filtrer", delegate
            {
                double v;
                // Invalid text leaves coef_sigma unchanged and skips filtering.
                if (!double.TryParse(txtSigma.Text, out v)) { MessageBox.Show("coef_sigma : valeur numérique attendue."); return; }
                ((Form1)this.Owner).coef_sigma = v;
                ((Form1)this.Owner).filtre_spectre();
            });
            t.Button("Fermer", delegate { ((Form1)this.Owner).Fermer_Filtrage(); });
            t.Place(this, "Filtrage");
            DialogTable.OnCross(this, delegate { ((Form1)this.Owner).Fermer_Filtrage(); });
        }
    }
}
