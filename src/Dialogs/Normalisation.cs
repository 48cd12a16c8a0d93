/*
 * Continuum step on the current profile: smoothing with a coefficient or automatically at a given
 * order, then normalisation, with undo and redo. Every action is delegated to Form1. Form1 shows
 * the working path through the chemin property, and that path is passed back to both smoothing
 * calls.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Continuum : lissage du profil courant puis normalisation (frm_normalise)
    public class Normalisation : System.Windows.Forms.Form
    {
        private TextBox txtChemin, txtLissage, txtOrdre;

        public Normalisation()
        {
            DialogTable t = new DialogTable(1);
            txtChemin = t.Field("chemin");
            // Read-only for the user; only the chemin setter changes it.
            txtChemin.ReadOnly = true;
            txtLissage = t.Field("coef_lissage");
            txtLissage.Text = "1";
            txtOrdre = t.Field("ordre");
            txtOrdre.Text = "3";
            // coef_lissage is stored before lissage_spectre is called, so smoothing uses the
            // entered value.
            t.Button("Lisser", delegate { double v; if (!double.TryParse(txtLissage.Text, out v)) { MessageBox.Show("coef_lissage : valeur numérique attendue."); return; } ((Form1)this.Owner).coef_lissage = v; ((Form1)this.Owner).lissage_spectre(chemin); });
            // ordre is parsed as an integer, so text such as "3.5" is rejected.
            t.Button("Lissage auto", delegate { int n; if (!int.TryParse(txtOrdre.Text, out n)) { MessageBox.Show("ordre : valeur numérique attendue."); return; } ((Form1)this.Owner).lissage_spectre_automatique(chemin, n); });
            t.Button("Normaliser", delegate { ((Form1)this.Owner).normalisation_spectre(); });
            t.Button("Défaire", delegate { ((Form1)this.Owner).undo_normalisation(); });
            t.Button("Refaire", delegate { ((Form1)this.Owner).do_normalisation(); });
            t.Button("OK", delegate { ((Form1)this.Owner).OK_Normalise(); });
            t.Button("Annuler", delegate { ((Form1)this.Owner).Annuler_Normalise(); });
            t.Place(this, "Continuum");
            // The window cross cancels, exactly like Annuler.
            DialogTable.OnCross(this, delegate { ((Form1)this.Owner).Annuler_Normalise(); });
        }

        public string chemin
        {
            get { return txtChemin.Text; }
            set { txtChemin.Text = value; }
        }
    }
}
