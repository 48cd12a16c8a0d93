/*
 * Modal dialog that collects a profile file name, a format and a FileExist flag. The caller fills
 * chemin and Nom2, both read-only to the user, and reads Nom, Type and FileExist after ShowDialog
 * returns OK.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Nom et format d'enregistrement du profil courant (ShowDialog dans btnSaveProfil_Click)
    public class SaveProfil : System.Windows.Forms.Form
    {
        private TextBox txtNom, txtNom2, txtChemin;
        private RadioButton radioFits, radioDat;
        private CheckBox chkFileExist;

        public SaveProfil()
        {
            DialogTable t = new DialogTable(1);
            txtChemin = t.Field("chemin");
            txtChemin.ReadOnly = true;
            txtNom = t.Field("Nom");
            txtNom.Width = 250;
            txtNom2 = t.Field("Nom2");
            txtNom2.ReadOnly = true;
            txtNom2.Width = 250;
            radioFits = t.Radio("Type FITS");
            radioDat = t.Radio("Type DAT");
            radioFits.Checked = true;
            chkFileExist = t.Check("FileExist");
            // Appends the read-only suffix to the trimmed name, so "star " plus "_02" gives
            // "star_02"; each further click appends it again.
            t.Button("Nom + Nom2", delegate { txtNom.Text = txtNom.Text.Trim() + txtNom2.Text; });
            Button ok = t.Button("OK", null);
            ok.DialogResult = DialogResult.OK;
            Button cancel = t.Button("Annuler", null);
            cancel.DialogResult = DialogResult.Cancel;
            AcceptButton = ok;
            CancelButton = cancel;
            t.Place(this, "Enregistrer le profil");
        }

        public string Nom
        {
            // Nom is trimmed on read, while Nom2 is returned as typed.
            get { return txtNom.Text.Trim(); }
            set { txtNom.Text = value; }
        }

        public string Nom2
        {
            get { return txtNom2.Text; }
            set { txtNom2.Text = value; }
        }

        // 0 : FITS, 1 : DAT
        public int Type
        {
            // Returns 1 whenever FITS is not checked, including when neither radio is checked.
            get { return radioFits.Checked ? 0 : 1; }
            // Both radios are set explicitly so they stay consistent whatever their container
            // does; any non-zero value selects DAT.
            set { radioFits.Checked = value == 0; radioDat.Checked = value != 0; }
        }

        public string chemin
        {
            get { return txtChemin.Text; }
            set { txtChemin.Text = value; }
        }

        public bool FileExist
        {
            get { return chkFileExist.Checked; }
            set { chkFileExist.Checked = value; }
        }
    }
}
