/*
 * Collects either a constant or four spectrum names and forwards them to the owning Form1.
 * Constant buttons send an operation code from 0 to 5 with the parsed value to MakeMath. Spectrum
 * buttons copy all four names into Form1 and then call MakeMath2 with a flag from 1 to 4. The
 * names travel both ways: they are loaded from Form1 each time the window is shown and written
 * back before every spectrum operation.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Operations arithmetiques sur le profil courant (frm_math) :
    // avec une constante (MakeMath) ou avec un autre spectre (MakeMath2)
    public class Arithmetique : System.Windows.Forms.Form
    {
        private TextBox txtValeur, txtAdd, txtSoust, txtDiv, txtMult;

        public Arithmetique()
        {
            DialogTable t = new DialogTable(1);
            txtValeur = t.Field("value");
            txtValeur.Text = "1";
            txtAdd = t.Field("NomMathAdd");
            txtSoust = t.Field("NomMathSoust");
            txtDiv = t.Field("NomMathDiv");
            txtMult = t.Field("NomMathMult");
            // MakeMath receives the code as is; what each code computes is decided there.
            t.Button("+ cst", delegate { Cst(0); });
            t.Button("x cst", delegate { Cst(1); });
            t.Button("Clip", delegate { Cst(2); });
            t.Button("/ cst", delegate { Cst(3); });
            t.Button("^ cst", delegate { Cst(4); });
            t.Button("/ max", delegate { Cst(5); });
            // Flags 1 to 4 go to MakeMath2, which chooses the name field matching the operation.
            t.Button("+ spectre", delegate { Spectre(1); });
            t.Button("- spectre", delegate { Spectre(2); });
            t.Button("/ spectre", delegate { Spectre(3); });
            t.Button("x spectre", delegate { Spectre(4); });
            // The button and the window cross both go through Fermer_Math, so closing behaves the
            // same either way.
            t.Button("Fermer", delegate { ((Form1)this.Owner).Fermer_Math(); });
            t.Place(this, "Arithmétique");
            DialogTable.OnCross(this, delegate { ((Form1)this.Owner).Fermer_Math(); });
            // les noms viennent de Form1, qui les lit dans les Settings apres avoir cree la fenetre
            VisibleChanged += delegate
            {
                // Hiding also raises VisibleChanged; returning early reloads the fields only when
                // the window is shown.
                if (!Visible) return;
                Form1 f = (Form1)this.Owner;
                txtAdd.Text = f.NomMathAdd;
                txtSoust.Text = f.NomMathSoust;
                txtDiv.Text = f.NomMathDiv;
                txtMult.Text = f.NomMathMult;
            };
        }

        private void Cst(int type)
        {
            double v;
            // An unparsable value shows a message and skips MakeMath. Parsing follows the current
            // culture's decimal separator.
            if (!double.TryParse(txtValeur.Text, out v)) { MessageBox.Show("value : valeur numérique attendue."); return; }
            ((Form1)this.Owner).MakeMath(type, v);
        }

        private void Spectre(int flag)
        {
            Form1 f = (Form1)this.Owner;
            // All four names are copied whatever the flag, so Form1 keeps edits to fields this
            // operation does not use; Trim removes surrounding spaces.
            f.NomMathAdd = txtAdd.Text.Trim();
            f.NomMathSoust = txtSoust.Text.Trim();
            f.NomMathDiv = txtDiv.Text.Trim();
            f.NomMathMult = txtMult.Text.Trim();
            f.MakeMath2(flag);
        }
    }
}
