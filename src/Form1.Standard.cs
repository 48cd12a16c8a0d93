/*
 * Builds the Standard reduction tab and its Go handler for a 2D spectrum. The handler takes the
 * working folder from the main form's txtPath, parses the numeric fields and the binning zone, and
 * prefixes non-empty file names with that folder. It chooses line-list or polynomial calibration,
 * then calls Spectro.Standard_Process with many fixed arguments. The Go button is disabled during
 * the call.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    // Vue de la reduction standard d'un spectre 2D (Spectro.Standard_Process)
    partial class Form1
    {
        private TextBox txtStdGenerique, txtStdNb, txtStdObjet, txtStdOffset, txtStdDark, txtStdFlat, txtStdCosme, txtStdCalib;
        private TextBox txtStdPosY, txtStdX1, txtStdX2, txtStdSlant, txtStdTilt, txtStdPixel, txtStdLambdaRef, txtStdPosRef;
        private TextBox txtStdListe, txtStdReponse, txtStdLa1, txtStdLa2, txtStdInstrument, txtStdSite, txtStdObservateur;
        private TextBox txtStdLongitude, txtStdLatitude, txtStdAltitude, txtStdOut;
        private CheckBox chkStdRV;
        private Button btnStdBinning, btnStdGo;

        partial void InitStandardView()
        {
            FlowLayoutPanel boutons;
            DialogTable t = AddReductionPage("Standard", out txtStdOut, out boutons);
            txtStdGenerique = t.Field("Nom générique / Generic name");
            txtStdNb = t.Field("Nombre / Number");
            txtStdObjet = t.Field("Objet / Object");
            txtStdOffset = t.Field("Offset");
            txtStdDark = t.Field("Dark");
            txtStdFlat = t.Field("Flat");
            txtStdCosme = t.Field("Cosmétique / Cosmetic");
            txtStdCalib = t.Field("Lampe étalon / Calibration lamp");
            txtStdPosY = t.Field("Position Y");
            txtStdX1 = t.Field("Limite X1");
            txtStdX2 = t.Field("Limite X2");
            txtStdSlant = t.Field("Slant (°)");
            txtStdTilt = t.Field("Tilt (°)");
            txtStdPixel = t.Field("Taille pixel / Pixel size");
            txtStdLambdaRef = t.Field("Lambda de référence / Ref. wavelength");
            txtStdPosRef = t.Field("X de référence / Ref. X");
            txtStdListe = t.Field("Liste de raies / Line list (vide : polynôme)");
            txtStdReponse = t.Field("Réponse / Response");
            txtStdLa1 = t.Field("Normalisation lambda 1");
            txtStdLa2 = t.Field("Normalisation lambda 2");
            txtStdInstrument = t.Field("Instrument");
            txtStdSite = t.Field("Site");
            txtStdObservateur = t.Field("Observateur / Observer");
            txtStdLongitude = t.Field("Longitude");
            txtStdLatitude = t.Field("Latitude");
            txtStdAltitude = t.Field("Altitude");
            chkStdRV = t.Check("Correction héliocentrique / Heliocentric RV");
            txtStdNb.Text = "1";
            // Offset, dark, flat and cosmetic names, the slant and the two normalisation
            // wavelengths come from the saved application settings. Nothing here writes them back.
            txtStdOffset.Text = dalsavan.Properties.Settings.Default.offset;
            txtStdDark.Text = dalsavan.Properties.Settings.Default.dark;
            txtStdFlat.Text = dalsavan.Properties.Settings.Default.flat;
            txtStdCosme.Text = dalsavan.Properties.Settings.Default.cosme;
            txtStdSlant.Text = dalsavan.Properties.Settings.Default.SlantAngle.ToString();
            txtStdLa1.Text = dalsavan.Properties.Settings.Default.Norme1.ToString();
            txtStdLa2.Text = dalsavan.Properties.Settings.Default.Norme2.ToString();
            txtStdTilt.Text = txtStdLambdaRef.Text = txtStdPosRef.Text = "0";
            txtStdLongitude.Text = txtStdLatitude.Text = txtStdAltitude.Text = "0";
            // Pixel size defaults to 9. Tilt, reference wavelength, reference X and the site
            // coordinates default to 0.
            txtStdPixel.Text = "9";
            // The Binning button shows frm_binning. The binning zone is read at Go time by
            // LitBinning.
            btnStdBinning = AddButton(boutons, "Binning", delegate { frm_binning.Show(); });
            btnStdGo = AddButton(boutons, "Go", btnStdGo_Click);
        }

        private void btnStdGo_Click(object sender, EventArgs e)
        {
            // The folder comes from txtPath on the main form, since this tab has no folder field.
            // An empty value stops the handler with a message box.
            string path = txtPath.Text.Trim();
            if (path == "")
            {
                MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                return;
            }
            // Only a backslash is checked for, e.g. "C:\spectres" becomes "C:\spectres\". The
            // string is non-empty here, so Substring is in range.
            if (path.Substring(path.Length - 1, 1) != "\\") path = path + "\\";

            STANDARD_PARAM param = new STANDARD_PARAM();
            param.path = path;
            param.objet = txtStdObjet.Text.Trim();
            param.reponse_name = txtStdReponse.Text.Trim();
            param.atmophere_name = "";
            // Each parse that fails ends the handler before anything is processed, and fields
            // after it are not read.
            if (!LitEntier(txtStdNb, txtStdOut, "Nombre", "number", out param.nombre)) return;
            if (!LitEntier(txtStdPosY, txtStdOut, "Position Y", "Y position", out param.pos_y)) return;
            if (!LitReel(txtStdSlant, txtStdOut, "Slant", "slant", out param.slant)) return;
            if (!LitReel(txtStdTilt, txtStdOut, "Tilt", "tilt", out param.tilt)) return;
            if (!LitReel(txtStdLa1, txtStdOut, "Normalisation lambda 1", "normalisation lambda 1", out param.lambda1)) return;
            if (!LitReel(txtStdLa2, txtStdOut, "Normalisation lambda 2", "normalisation lambda 2", out param.lambda2)) return;
            // These values are not part of STANDARD_PARAM and are passed to Standard_Process as
            // separate arguments.
            double pixel, lambda_ref, pos_ref, longitude, latitude, altitude;
            int x1, x2, biny1, biny2, biny3, biny4, hauteur;
            if (!LitReel(txtStdPixel, txtStdOut, "Taille pixel", "pixel size", out pixel)) return;
            if (!LitReel(txtStdLambdaRef, txtStdOut, "Lambda de référence", "reference wavelength", out lambda_ref)) return;
            if (!LitReel(txtStdPosRef, txtStdOut, "X de référence", "reference X", out pos_ref)) return;
            if (!LitEntier(txtStdX1, txtStdOut, "Limite X1", "X1 limit", out x1)) return;
            if (!LitEntier(txtStdX2, txtStdOut, "Limite X2", "X2 limit", out x2)) return;
            // One call fills the four biny limits and the height. A false result also ends the
            // handler.
            if (!LitBinning(txtStdOut, out biny1, out biny2, out biny3, out biny4, out hauteur)) return;
            if (!LitReel(txtStdLongitude, txtStdOut, "Longitude", "longitude", out longitude)) return;
            if (!LitReel(txtStdLatitude, txtStdOut, "Latitude", "latitude", out latitude)) return;
            if (!LitReel(txtStdAltitude, txtStdOut, "Altitude", "altitude", out altitude)) return;

            // noms complets ("" : etape non faite)
            string offset = txtStdOffset.Text.Trim(), dark = txtStdDark.Text.Trim(), flat = txtStdFlat.Text.Trim();
            string cosme = txtStdCosme.Text.Trim(), calib = txtStdCalib.Text.Trim(), liste = txtStdListe.Text.Trim();
            // With path "C:\s\" and offset "off", offset becomes "C:\s\off". The generic name and
            // the calibration lamp are prefixed in the call itself even when empty, so an empty
            // lamp name gives just the folder.
            if (offset != "") offset = path + offset;
            if (dark != "") dark = path + dark;
            if (flat != "") flat = path + flat;
            if (cosme != "") cosme = path + cosme;
            if (liste != "") liste = path + liste;

            // liste de raies (12) ou polynome de dispersion de la boite Dispersion (2)
            int flag_reseau = liste != "" ? 12 : 2;
            // The dispersion coefficients are copied from frm_dispersion into locals passed by
            // ref. Any values Standard_Process returns stay in these locals and are not copied
            // back to that form.
            double A0 = frm_dispersion.A0, A1 = frm_dispersion.A1, A2 = frm_dispersion.A2, A3 = frm_dispersion.A3, A4 = frm_dispersion.A4;
            // Both lists start with length 1 and are passed by ref.
            double[] liste_lambda = new double[1], liste_position = new double[1];
            string resolution = "", nom_out = "";
            bool flag_out_type = false;
            FITS_2D header = new FITS_2D();
            // Every text field of the new header is set to "" before the call.
            header.date_obs = header.date_end = header.objname = header.observer = header.telescop = header.swcreate = "";
            header.sitename = header.sitelong = header.sitelat = header.siteelev = header.comment1 = header.comment2 = "";

            Form1.StopPgm = false;
            // Go is disabled during the run and re-enabled once Standard_Process returns.
            btnStdGo.Enabled = false;
            Spectro spectro = new Spectro();
            // The interpolation choice and the six heliocentric RA/DEC boxes come from controls of
            // the main form, not from this tab. The object name is given both in param and as its
            // own argument.
            spectro.Standard_Process(path, path + txtStdGenerique.Text.Trim(), offset, dark, flat, path + calib, "", cosme,
                pixel, lambda_ref, pos_ref, 0.0,
                x1, x2, param, txtStdObjet.Text.Trim(), txtStdInstrument.Text.Trim(),
                txtStdSite.Text.Trim(), txtStdObservateur.Text.Trim(), ref resolution, 0.0, flag_reseau, 0, false, 1,
                ref A0, ref A1, ref A2, ref A3, ref A4, ref nom_out, ref header, false, false, 0.0,
                biny1, biny2, biny3, biny4,
                hauteur, false, 0.0, 0.0, 0.0, 1.0, true, radioInterpolSpline.Checked, false, false, false,
                0.0, chkStdRV.Checked, longitude, latitude, altitude,
                false, ref liste_lambda, ref liste_position, liste, true, false, ref flag_out_type, false, false, false, "", "", "", 0,
                txtHelioHeure.Text, txtHelioMinute.Text, txtHelioSeconde.Text, txtHelioDeg.Text, txtHelioMin.Text, txtHelioSec.Text,
                0.0, 0.0, txtStdOut);
            btnStdGo.Enabled = true;
        }
    }
}
