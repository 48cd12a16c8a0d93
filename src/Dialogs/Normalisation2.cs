/*
 * Reads two wavelengths, stores them in Form1.Normalise_Lambda1 and Normalise_Lambda2, then calls
 * Make_Normalisation. The close button and the window cross both call Fermer_Normaliser.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Normalisation du profil courant entre deux longueurs d'onde (frm_normalise2)
    public class Normalisation2 : System.Windows.Forms.Form
    {
        private TextBox txtLambda1, txtLambda2;

        public Normalisation2()
        {
            DialogTable t = new DialogTable(1);
            txtLambda1 = t.Field("Lambda1");
            txtLambda2 = t.Field("Lambda2");
            t.Button("Normaliser", delegate
            {
                double l1, l2;
                // A parse exception from either getter stops everything before any assignment, so
                // Form1 keeps its previous bounds.
                try { l1 = Lambda1; l2 = Lambda2; }
                catch (Exception) { MessageBox.Show("Lambda1, Lambda2 : valeur numérique attendue."); return; }
                ((Form1)this.Owner).Normalise_Lambda1 = l1;
                ((Form1)this.Owner).Normalise_Lambda2 = l2;
                ((Form1)this.Owner).Make_Normalisation();
            });
            t.Button("Fermer", delegate { ((Form1)this.Owner).Fermer_Normaliser(); });
            t.Place(this, "Normaliser");
            DialogTable.OnCross(this, delegate { ((Form1)this.Owner).Fermer_Normaliser(); });
        }

        /// <summary>
        /// double.Parse in the current culture; throws on empty or non-numeric text.
        /// </summary>
        public double Lambda1
        {
            get { return double.Parse(txtLambda1.Text); }
            set { txtLambda1.Text = value.ToString(); }
        }

        public double Lambda2
        {
            get { return double.Parse(txtLambda2.Text); }
            set { txtLambda2.Text = value.ToString(); }
        }
    }
}
