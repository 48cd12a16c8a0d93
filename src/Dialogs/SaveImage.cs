/*
 * Modal dialog that collects a file name and an image format. The caller sets chemin, which is
 * shown read-only, and reads Nom and Image_Type after ShowDialog returns OK.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Nom et format d'enregistrement de l'image 2D affichee (ShowDialog dans Form1_ChargeDataBase.cs)
    public class SaveImage : System.Windows.Forms.Form
    {
        private TextBox txtNom, txtChemin;
        private CheckBox chkPng;

        public SaveImage()
        {
            DialogTable t = new DialogTable(1);
            txtChemin = t.Field("chemin");
            txtChemin.ReadOnly = true;
            txtNom = t.Field("Nom");
            txtNom.Width = 250;
            chkPng = t.Check("Image_Type (PNG)");
            Button ok = t.Button("OK", null);
            // Giving the buttons DialogResult values makes a click end ShowDialog with that
            // result; AcceptButton and CancelButton map Enter and Escape to them.
            ok.DialogResult = DialogResult.OK;
            Button cancel = t.Button("Annuler", null);
            cancel.DialogResult = DialogResult.Cancel;
            AcceptButton = ok;
            CancelButton = cancel;
            t.Place(this, "Enregistrer l'image");
        }

        public string Nom
        {
            // Trimmed, so surrounding spaces never reach the file name.
            get { return txtNom.Text.Trim(); }
            set { txtNom.Text = value; }
        }

        public string chemin
        {
            get { return txtChemin.Text; }
            set { txtChemin.Text = value; }
        }

        // true : PNG, false : FITS
        public bool Image_Type
        {
            get { return chkPng.Checked; }
            set { chkPng.Checked = value; }
        }
    }
}
