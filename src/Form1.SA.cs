/*
 * Adds to the Master tab a table of fields for Star Analyser reduction and for the NOISE step,
 * plus a scrolling output box. Only the controls are created here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dalsavan
{
    // Champs des boutons Star Analyser (Spectro.Process_SA) et NOISE (Processing2.l_addnoise) de l'onglet Master
    partial class Form1
    {
        private TextBox txtSAEntree, txtSANombre, txtSAObjet, txtSACx, txtSACy, txtSAXSpectre, txtSAAngle, txtSAX0, txtSAY0;
        private CheckBox chkSACorrection, chkSAOpt, chkSACosmique;
        private TextBox txtNoiseIn, txtNoiseOut, txtNoiseSigma, txtNoiseAdu;
        private TextBox txtSAOut;

        void InitSAView()
        {
            DialogTable t = new DialogTable(2);
            // The table and the output box are placed at fixed coordinates on the Master tab
            // rather than in a layout panel. Moving one may mean moving the other.
            t.Location = new Point(6, 412);
            txtSAEntree = t.Field("SA générique / generic");
            txtSANombre = t.Field("SA nombre / number");
            txtSAObjet = t.Field("SA objet / object");
            txtSAAngle = t.Field("SA angle (°)");
            txtSACx = t.Field("SA ordre 0 X");
            txtSACy = t.Field("SA ordre 0 Y");
            txtSAXSpectre = t.Field("SA X spectre");
            txtSAX0 = t.Field("SA X0");
            txtSAY0 = t.Field("SA Y0");
            chkSACorrection = t.Check("SA offset/dark/flat");
            chkSAOpt = t.Check("SA binning optimal");
            chkSACosmique = t.Check("SA cosmiques / cosmics");
            Button b = new Button();
            b.Text = "Binning";
            b.AutoSize = true;
            // Opens the frm_binning form without blocking. Its settings are not read in this
            // method.
            b.Click += delegate { frm_binning.Show(); };
            t.Add("SA zone (binning)", b);
            txtNoiseIn = t.Field("NOISE entrée / input");
            txtNoiseOut = t.Field("NOISE sortie / output");
            txtNoiseSigma = t.Field("NOISE sigma");
            txtNoiseAdu = t.Field("NOISE e-/ADU");
            // SA number defaults to 1, and the angle, sigma and e-/ADU fields to 0.
            txtSANombre.Text = "1";
            txtSAAngle.Text = "0";
            txtNoiseSigma.Text = "0";
            txtNoiseAdu.Text = "0";
            this.Master.Controls.Add(t);

            txtSAOut = new TextBox();
            // The name is set so the box can be found by name in the Master tab's Controls
            // collection.
            txtSAOut.Name = "txtSAOut";
            txtSAOut.Multiline = true;
            txtSAOut.ScrollBars = ScrollBars.Vertical;
            txtSAOut.Location = new Point(6, 675);
            txtSAOut.Size = new Size(600, 150);
            this.Master.Controls.Add(txtSAOut);
        }
    }
}
