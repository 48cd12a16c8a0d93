/*
 * Reads two wavelength bounds and passes them to Form1.Cropping; the close button and the window
 * cross both call Fermer_Cropping.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Decoupage du profil courant entre W1 et W2 (frm_decouper)
    public class Decouper : System.Windows.Forms.Form
    {
        private TextBox txtW1, txtW2;

        public Decouper()
        {
            DialogTable t = new DialogTable(1);
            txtW1 = t.Field("W1");
            txtW2 = t.Field("W2");
            t.Button("Découper", delegate
            {
                double w1, w2;
                // The W1 and W2 getters call double.Parse, which throws on empty or non-numeric
                // text; the catch shows a message and no cropping happens.
                try { w1 = W1; w2 = W2; }
                catch (Exception) { MessageBox.Show("W1, W2 : valeur numérique attendue."); return; }
                ((Form1)this.Owner).Cropping(w1, w2);
            });
            t.Button("Fermer", delegate { ((Form1)this.Owner).Fermer_Cropping(); });
            t.Place(this, "Découper");
            DialogTable.OnCross(this, delegate { ((Form1)this.Owner).Fermer_Cropping(); });
        }

        /// <summary>
        /// Read and written in the current culture, so a value set by Form1 reads back through the
        /// same format.
        /// </summary>
        public double W1
        {
            get { return double.Parse(txtW1.Text); }
            set { txtW1.Text = value.ToString(); }
        }

        public double W2
        {
            get { return double.Parse(txtW2.Text); }
            set { txtW2.Text = value.ToString(); }
        }
    }
}
