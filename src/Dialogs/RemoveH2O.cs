/*
 * Lets the user tune a water-line correction with three sliders and a flag. Every slider move, and
 * the Calculer button, converts the slider positions into absolute values using the three *_MAX
 * fields. Those values and flag_Na are pushed into the owner Form1, which then runs CorrectionH20.
 * OK hands off to the owner's OKH2O; Annuler and the window cross hand off to CancelH2O.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Correction des raies telluriques H2O du profil courant (frm_H2O)
    // Les curseurs vont de 0 a la valeur maximale de leur champ *_MAX.
    public class RemoveH2O : System.Windows.Forms.Form
    {
        private TextBox txtFwhmMax, txtIntensiteMax, txtDecalageMax;
        private TrackBar trackSigma, trackIntensite, trackShift;
        private CheckBox chkNa;

        public RemoveH2O()
        {
            DialogTable t = new DialogTable(1);
            txtFwhmMax = t.Field("FWHM_MAX");
            txtIntensiteMax = t.Field("INTENSITE_MAX");
            txtDecalageMax = t.Field("DECALAGE_STEP_MAX");
            trackSigma = t.Add("H2O_Sigma", NewTrack(50));
            trackIntensite = t.Add("H2O_Intensite", NewTrack(50));
            trackShift = t.Add("H2O_Shift", NewTrack(50));
            chkNa = t.Check("flag_Na");
            t.Button("Calculer", delegate { Correction(); });
            t.Button("OK", delegate { ((Form1)this.Owner).OKH2O(); });
            t.Button("Annuler", delegate { ((Form1)this.Owner).CancelH2O(); });
            t.Place(this, "H2O");
            DialogTable.OnCross(this, delegate { ((Form1)this.Owner).CancelH2O(); });
        }

        private TrackBar NewTrack(int value)
        {
            TrackBar b = new TrackBar();
            b.Minimum = 0;
            b.Maximum = 100;
            b.TickFrequency = 10;
            // Sliders start at 50, the middle of 0..100, which for the shift slider means zero
            // shift.
            b.Value = value;
            b.Width = 200;
            b.Scroll += delegate { Correction(); };
            return b;
        }

        // passe les valeurs des curseurs a Form1 et recalcule la correction
        private void Correction()
        {
            Form1 f = (Form1)this.Owner;
            // Sigma and intensity scale linearly from 0 up to their maximum: with FWHM_MAX 2 and
            // the slider at 50, H2O_Sigma is 2 * 50 / 100 = 1.
            f.H2O_Sigma = FWHM_MAX * trackSigma.Value / 100.0;
            f.H2O_Intensite = INTENSITE_MAX * trackIntensite.Value / 100.0;
            // The shift is centred on 50 and spans minus max to plus max: with DECALAGE_STEP_MAX
            // 3, slider 75 gives 3 * 25 / 50 = 1.5 and slider 0 gives -3.
            f.H2O_Shift = DECALAGE_STEP_MAX * (trackShift.Value - 50) / 50.0;
            f.flag_Na = chkNa.Checked;
            f.CorrectionH20();
        }

        public double FWHM_MAX
        {
            // A non-numeric max field makes double.Parse throw FormatException when Correction
            // reads it.
            get { return double.Parse(txtFwhmMax.Text); }
            set { txtFwhmMax.Text = value.ToString(); }
        }

        public double INTENSITE_MAX
        {
            get { return double.Parse(txtIntensiteMax.Text); }
            set { txtIntensiteMax.Text = value.ToString(); }
        }

        public double DECALAGE_STEP_MAX
        {
            get { return double.Parse(txtDecalageMax.Text); }
            set { txtDecalageMax.Text = value.ToString(); }
        }
    }
}
