/*
 * Copies the main form's current input into the generated application settings while the form
 * closes, then persists everything with one Save call at the end. The data comes from this form's
 * text boxes, check boxes and radio buttons, from a few fields of this class, and from members of
 * the frm_ objects. Text is stored trimmed, and check states become booleans or fixed strings.
 * Numbers are parsed under the current culture, each inside its own try block with an empty catch,
 * so a bad entry leaves only its own setting at its previous value and copying continues.
 */
using System;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using System.Windows.Forms.DataVisualization.Charting;

namespace dalsavan
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs on FormClosing, before the controls are disposed, so each one still holds the
        /// user's last entry. It never sets e.Cancel, so what gets stored has no effect on whether
        /// the form closes. Several statements sit outside any try block. If one of them throws,
        /// for example Trim on a null string, the handler stops before Save and this call persists
        /// none of its assignments.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
		//Sauvegarde de la configuration par defaut
    		dalsavan.Properties.Settings.Default.working_path = txtPath.Text.Trim();
    		dalsavan.Properties.Settings.Default.DataBase = txtDataBase.Text.Trim();
    		// This comes from a field of the form rather than a control, and is copied exactly as
    		// currently held.
    		dalsavan.Properties.Settings.Default.check_file_exist = m_check_file_exist;
    		// aux is shared by every double parse below. It is read only right after a Parse that
    		// succeeded, so a failed parse can never write a leftover value from an earlier field.
    		double aux;
    		try {
    			// double.Parse follows the current culture. Under a French culture "1,5" gives
    			// 1.5, while "1.5" or an empty box throws FormatException. The catch discards the
    			// error and A0ref keeps the value it had before.
    			aux = double.Parse(txtA0ref.Text);
    			dalsavan.Properties.Settings.Default.A0ref = aux;
    		} catch(Exception) {
    		}
    		try {
    			// A1ref to A4ref repeat the A0ref pattern in separate try blocks, so one
    			// unreadable coefficient does not stop the others from being stored.
    			aux = double.Parse(txtA1ref.Text);
    			dalsavan.Properties.Settings.Default.A1ref = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(txtA2ref.Text);
    			dalsavan.Properties.Settings.Default.A2ref = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(txtA3ref.Text);
    			dalsavan.Properties.Settings.Default.A3ref = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(txtA4ref.Text);
    			dalsavan.Properties.Settings.Default.A4ref = aux;
    		} catch(Exception) {
    		}
    		try {
    			// The five comp coefficients follow the same per-field rule as the ref ones. Each
    			// stores only if its own text parses as a double.
    			aux = double.Parse(txtA0comp.Text);
    			dalsavan.Properties.Settings.Default.A0comp = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(txtA1comp.Text);
    			dalsavan.Properties.Settings.Default.A1comp = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(txtA2comp.Text);
    			dalsavan.Properties.Settings.Default.A2comp = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(txtA3comp.Text);
    			dalsavan.Properties.Settings.Default.A3comp = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(txtA4comp.Text);
    			dalsavan.Properties.Settings.Default.A4comp = aux;
    		} catch(Exception) {
    		}
    		try {
    			// CompaStep is stored only when its text parses. There is no range check, so zero
    			// or negative steps are kept as typed.
    			aux = double.Parse(txtCompaStep.Text);
    			dalsavan.Properties.Settings.Default.CompaStep = aux;
    		} catch(Exception) {
    		}
    		// The date and time fields for Anim and Helio are saved as trimmed text with no
    		// numeric check. Whatever is typed, even letters, is kept for the next session.
    		dalsavan.Properties.Settings.Default.AnimJour = txtAnimJour.Text.Trim();
    		dalsavan.Properties.Settings.Default.AnimMois = txtAnimMois.Text.Trim();
    		dalsavan.Properties.Settings.Default.AnimAnnee = txtAnimAnnee.Text.Trim();
    		dalsavan.Properties.Settings.Default.AnimJd = txtAnimJd.Text.Trim();
    		dalsavan.Properties.Settings.Default.HelioJour = txtHelioJour.Text.Trim();
    		dalsavan.Properties.Settings.Default.HelioMois = txtHelioMois.Text.Trim();
    		dalsavan.Properties.Settings.Default.HelioAnnee = txtHelioAnnee.Text.Trim();
    		dalsavan.Properties.Settings.Default.HelioHeure = txtHelioHeure.Text.Trim();
    		dalsavan.Properties.Settings.Default.HelioMinute = txtHelioMinute.Text.Trim();
    		dalsavan.Properties.Settings.Default.HelioSeconde = txtHelioSeconde.Text.Trim();
    		// The degree, minute and second parts are stored separately as text. Nothing here
    		// combines them or checks that minutes stay below 60.
    		dalsavan.Properties.Settings.Default.HelioDeg = txtHelioDeg.Text.Trim();
    		dalsavan.Properties.Settings.Default.HelioMin = txtHelioMin.Text.Trim();
    		dalsavan.Properties.Settings.Default.HelioSec = txtHelioSec.Text.Trim();
    		dalsavan.Properties.Settings.Default.NameSimbad = txt_ObjetSimbad.Text.Trim();
    
    		// shift_in and shift_out are text, but the velocity beside them is parsed as a double
    		// and is skipped when it does not parse.
    		dalsavan.Properties.Settings.Default.shift_in = txtShiftIn.Text.Trim();
    		dalsavan.Properties.Settings.Default.shift_out = txtShiftOut.Text.Trim();
    		try {
    			aux = double.Parse(txtShiftVitesse.Text);
    			dalsavan.Properties.Settings.Default.shift_vitesse = aux;
    		} catch(Exception) {
    		}
    		// ShiftMode is true only when radioShift_kms is checked. Every other state stores
    		// false, so the setting always gets written.
    		if (radioShift_kms.Checked == true) {
    			dalsavan.Properties.Settings.Default.ShiftMode = true;
    		}
    		else {
    			dalsavan.Properties.Settings.Default.ShiftMode = false;
    		}
    		// InterpolMode follows the same two-way rule: true for spline, false otherwise.
    		if (radioInterpolSpline.Checked == true) {
    			dalsavan.Properties.Settings.Default.InterpolMode = true;
    		}
    		else {
    			dalsavan.Properties.Settings.Default.InterpolMode = false;
    		}
    		
    		dalsavan.Properties.Settings.Default.gen_offset = txtGenOffset.Text.Trim();
    		// These three strings come from frm_assistant_LISA2, not from this form. Their Trim
    		// calls are not guarded, so each value must be non-null here or the handler ends
    		// before Save.
    		dalsavan.Properties.Settings.Default.gen_flat3 = frm_assistant_LISA2.GEN_FLAT3.Trim();
    		dalsavan.Properties.Settings.Default.flat3 = frm_assistant_LISA2.OUT_FLAT3.Trim();
    		// aux2 plays the role of aux for integer settings and is likewise read only after a
    		// successful parse.
    		int aux2;
    		try {
    			// int.Parse rejects "3.0" and "" with FormatException, and "3000000000" with
    			// OverflowException. All three are swallowed, so nb_flat3 keeps its previous
    			// count.
    			aux2 = int.Parse(frm_assistant_LISA2.NB_FLAT3);
    			dalsavan.Properties.Settings.Default.nb_flat3 = aux2;
    		} catch(Exception) {
    		}
    		// The LISA1 averaging names are stored trimmed under the same non-null precondition as
    		// the LISA2 values above.
    		dalsavan.Properties.Settings.Default.gen_moyenne2 = frm_assistant_LISA1.GEN_MOYENNE.Trim();
    		dalsavan.Properties.Settings.Default.out_moyenne2 = frm_assistant_LISA1.OUT_MOYENNE.Trim();
    		try {
    			aux2 = int.Parse(frm_assistant_LISA1.NB_MOYENNE);
    			dalsavan.Properties.Settings.Default.nb_moyenne2 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			// Both thresholds are stored independently. Their relative order is not compared
    			// here, so a high value below the low one is saved as typed.
    			aux = double.Parse(txtSeuilHaut.Text);
    			dalsavan.Properties.Settings.Default.SeuilHaut = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(txtSeuilBas.Text);
    			dalsavan.Properties.Settings.Default.SeuilBas = aux;
    		} catch(Exception) {
    		}
    		// Operand and output names for the sum, 2D sum and 2D division tools are stored as
    		// trimmed text.
    		dalsavan.Properties.Settings.Default.Somme1 = txtSomme1.Text.Trim();
    		dalsavan.Properties.Settings.Default.Somme2 = txtSomme2.Text.Trim();
    		dalsavan.Properties.Settings.Default.SommeOut = txtSommeOut.Text.Trim();
    		dalsavan.Properties.Settings.Default.Somme2D1 = txtSomme2D1.Text.Trim();
    		dalsavan.Properties.Settings.Default.Somme2D2 = txtSomme2D2.Text.Trim();
    		dalsavan.Properties.Settings.Default.Somme2DOut = txtSomme2DOut.Text.Trim();
    		dalsavan.Properties.Settings.Default.Div2D1 = txtDiv2D1.Text.Trim();
    		dalsavan.Properties.Settings.Default.Div2D2 = txtDiv2D2.Text.Trim();
    		dalsavan.Properties.Settings.Default.Div2DResultat = txtDiv2DResult.Text.Trim();
    		try {
    			// The division coefficient is saved only when it parses. A value of zero is
    			// accepted and stored.
    			aux = double.Parse(txtDivCoef2D.Text);
    			dalsavan.Properties.Settings.Default.Div2DCoef = aux;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.ConstanteEntree = txtConstanteEntree.Text.Trim();
    		dalsavan.Properties.Settings.Default.ConstanteResultat = txtConstanteResultat.Text.Trim();
    		try {
    			// The constant value uses the same culture-dependent parse. A failure leaves
    			// ConstanteValeur unchanged while the two names above are still updated.
    			aux = double.Parse(txtConstanteValeur.Text);
    			dalsavan.Properties.Settings.Default.ConstanteValeur = aux;
    		} catch(Exception) {
    		}
    		// These file names, including the 32-bit and 16-bit FITS names, are copied as trimmed
    		// text with no check that the files exist.
    		dalsavan.Properties.Settings.Default.CosmicEntree = txtCosmicEntree.Text.Trim();
    		dalsavan.Properties.Settings.Default.CosmicResult = txtCosmicResult.Text.Trim();
    		dalsavan.Properties.Settings.Default.NomFits32 = txtImage32bits.Text.Trim();
    		dalsavan.Properties.Settings.Default.NomFits16 = txtImage16bits.Text.Trim();
    		dalsavan.Properties.Settings.Default.OutPermut = txtOutPermut.Text.Trim();
    		dalsavan.Properties.Settings.Default.GenPermut = txtGenPermut.Text.Trim();
    		try {
    			// NbPermut must be an integer string. A failed parse leaves the count unchanged
    			// even though OutPermut and GenPermut were just updated.
    			aux2 = int.Parse(txtNbPermut.Text);
    			dalsavan.Properties.Settings.Default.NbPermut = aux2;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.AddIn = txtAddIn.Text.Trim();
    		dalsavan.Properties.Settings.Default.AddOut = txtAddOut.Text.Trim();
    		try {
    			// AddValue is a double, so fractional offsets such as 0.25 are kept.
    			aux = double.Parse(txtAddValue.Text);
    			dalsavan.Properties.Settings.Default.AddValue = aux;
    		} catch(Exception) {
    		}
    		
    		dalsavan.Properties.Settings.Default.EchantEntree = txtEchantEntree.Text.Trim();
    		dalsavan.Properties.Settings.Default.EchantSortie = txtEchantSortie.Text.Trim();
    		try {
    			aux = double.Parse(txtEchantValeur.Text);
    			dalsavan.Properties.Settings.Default.EchantValeur = aux;
    		} catch(Exception) {
    		}
    		// EchantFITS takes the radio state directly. This gives the same result as the if/else
    		// pattern used for the other radio groups.
    		dalsavan.Properties.Settings.Default.EchantFITS = radioEchantFITS.Checked;
    		
    		dalsavan.Properties.Settings.Default.MiroirEntree= txtMiroirEntree.Text.Trim();
    		dalsavan.Properties.Settings.Default.MiroirSortie = txtMiroirSortie.Text.Trim();
    		try {
    			// MiroirLambda is stored only when it parses. The surrounding names are saved
    			// regardless.
    			aux = double.Parse(txtMiroirLambda.Text);
    			dalsavan.Properties.Settings.Default.MiroirLambda = aux;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.FluxEntree = txtFluxEntree.Text.Trim();
    		dalsavan.Properties.Settings.Default.FluxSortie = txtFluxSortie.Text.Trim();
    		try {
    			// FluxMagnitude accepts negative and fractional values such as -1.5, because
    			// double.Parse allows a leading sign.
    			aux = double.Parse(txtFluxMagnitude.Text);
    			dalsavan.Properties.Settings.Default.FluxMagnitude = aux;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.MultIn = txtMultIn.Text.Trim();
    		dalsavan.Properties.Settings.Default.MultOut = txtMultOut.Text.Trim();
    		try {
    			// MultValue follows the per-field parse rule, and zero is stored like any other
    			// value.
    			aux = double.Parse(txtMultValue.Text);
    			dalsavan.Properties.Settings.Default.MultValue = aux;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.BinIn = txtBinIn.Text.Trim();
    		dalsavan.Properties.Settings.Default.BinOut = txtBinOut.Text.Trim();
    		try {
    			// BinCoef is parsed as an integer, so "2.5" fails and the previous coefficient
    			// stays.
    			aux2 = int.Parse(txtBinCoef.Text);
    			dalsavan.Properties.Settings.Default.BinCoef = aux2;
    		} catch(Exception) {
    		}
    		
    		// The star name, reference name and response come from the two LISA objects, with
    		// unguarded Trim calls that need non-null strings.
    		dalsavan.Properties.Settings.Default.LISA_NomEtoile = frm_assistant_LISA1.NOM_ETOILE.Trim();
    		dalsavan.Properties.Settings.Default.LISA_NomEtalon = frm_assistant_LISA2.NOM_ETALON.Trim();
    		dalsavan.Properties.Settings.Default.LISA_Reponse = frm_assistant_LISA2.LISA_REPONSE.Trim();
    		try {
    			// Here the LISA strings go to double.Parse inside a try. A null value throws
    			// ArgumentNullException, which the catch absorbs, unlike the Trim calls above.
    			aux = double.Parse(frm_assistant_LISA2.LISSAGE);
    			dalsavan.Properties.Settings.Default.LISA_Lissage = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(frm_assistant_LISA1.LISA_RV);
    			dalsavan.Properties.Settings.Default.LISA_RV = aux;
    		} catch(Exception) {
    		}
    		try {
    			// PosX and PosY are parsed separately. If only one succeeds, the stored position
    			// mixes one new coordinate with one old one.
    			aux2 = int.Parse(frm_assistant_LISA1.LISA_POSX);
    			dalsavan.Properties.Settings.Default.LISA_PosX = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(frm_assistant_LISA1.LISA_POSY);
    			dalsavan.Properties.Settings.Default.LISA_PosY = aux2;
    		} catch(Exception) {
    		}
    		// UV is assigned as it stands, without Trim or parsing.
    		dalsavan.Properties.Settings.Default.LISA_UV = frm_assistant_LISA1.UV;
    		dalsavan.Properties.Settings.Default.LISA_Auto_Objet = frm_assistant_LISA1.AUTO_OBJET.Trim();
    		dalsavan.Properties.Settings.Default.LISA_Auto_Nom = frm_assistant_LISA1.AUTO_IMAGE.Trim();
    		
    		dalsavan.Properties.Settings.Default.ConvertFormatIn = txtConvertFormatIn.Text.Trim();
    		dalsavan.Properties.Settings.Default.ConvertFormatOut = txtConvertFormatOut.Text.Trim();
    		try {
    			aux2 = int.Parse(txtConvertFormatNb.Text);
    			dalsavan.Properties.Settings.Default.ConvertFormatNb = aux2;
    		} catch(Exception) {
    		}
    		// ConvertFormatMode is true only for the dat-to-FITS direction and false for any other
    		// state.
    		if (radioDatToFits.Checked == true) {
    			dalsavan.Properties.Settings.Default.ConvertFormatMode = true;
    		}
    		else {
    			dalsavan.Properties.Settings.Default.ConvertFormatMode = false;
    		}
    		
    		dalsavan.Properties.Settings.Default.RenameSpectrumIn = txtRenameSpectreIn.Text.Trim();
    		dalsavan.Properties.Settings.Default.RenameSpectrumOut = txtRenameSpectreOut.Text.Trim();
    		try {
    			// RenameSpectrumNb is stored only when it parses as an integer, so a blank box
    			// leaves the earlier count.
    			aux2 = int.Parse(txtRenameSpectreNb.Text);
    			dalsavan.Properties.Settings.Default.RenameSpectrumNb = aux2;
    		} catch(Exception) {
    		}
    		// The profile extraction file names, including dark and offset, are saved trimmed
    		// without validation.
    		dalsavan.Properties.Settings.Default.ExtractProfilEntree = txtExtractProfilEntree.Text.Trim();
    		dalsavan.Properties.Settings.Default.ExtractProfilSortie = txtExtractProfilSortie.Text.Trim();
    		dalsavan.Properties.Settings.Default.ExtractProfilDark = txtExtractProfilDark.Text.Trim();
    		dalsavan.Properties.Settings.Default.ExtractProfilOffset = txtExtractProfilOffset.Text.Trim();
    		dalsavan.Properties.Settings.Default.AddIn2 = txtAddIn2.Text.Trim();
    		dalsavan.Properties.Settings.Default.AddOut2 = txtAddOut2.Text.Trim();
    		try {
    			// AddIncr is a double and AddNb an integer, each parsed in its own try so either
    			// can fail alone.
    			aux = double.Parse(txtAddIncr.Text);
    			dalsavan.Properties.Settings.Default.AddIncr = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtAddNb.Text);
    			dalsavan.Properties.Settings.Default.AddNb = aux2;
    		} catch(Exception) {
    		}
    		// The offset, dark and flat preprocessing block starts here. Names are stored as text,
    		// and frame counts and the dark coefficient are parsed.
    		dalsavan.Properties.Settings.Default.offset = txtOutOffset.Text.Trim();
    		dalsavan.Properties.Settings.Default.gen_dark = txtGenDark.Text.Trim();
    		try {
    			// nb_offset and nb_dark are integers. "10 " parses because surrounding white space
    			// is allowed, but "10 frames" does not.
    			aux2 = int.Parse(txtNbOffset.Text);
    			dalsavan.Properties.Settings.Default.nb_offset = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtNbDark.Text);
    			dalsavan.Properties.Settings.Default.nb_dark = aux2;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.offset_dark= txtOffsetDark.Text.Trim();
    		dalsavan.Properties.Settings.Default.dark = txtOutDark.Text.Trim();
    		try {
    			// coef_dark is parsed as a double, so values like 0.95 are kept.
    			aux = double.Parse(txtCoefDark.Text);
    			dalsavan.Properties.Settings.Default.coef_dark = aux;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.gen_flat = txtGenFlat.Text.Trim();
    		try {
    			// nb_flat is the flat frame count. A failed parse keeps the old count while the
    			// flat file names below are still updated.
    			aux2 = int.Parse(txtNbFlat.Text);
    			dalsavan.Properties.Settings.Default.nb_flat = aux2;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.offset_flat= txtOffsetFlat.Text.Trim();
    		dalsavan.Properties.Settings.Default.dark_flat = txtDarkFlat.Text.Trim();
    		dalsavan.Properties.Settings.Default.flat = txtOutFlat.Text.Trim();
    		
    		// GainColonne mirrors the check box. Ymax and Ymin are parsed separately, and their
    		// order is not compared here.
    		dalsavan.Properties.Settings.Default.GainColonne = chkGainColonne.Checked;
    		try {
    			aux2 = int.Parse(txtGainColonneYmax.Text);
    			dalsavan.Properties.Settings.Default.GainColonneYmax = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtGainColonneYmin.Text);
    			dalsavan.Properties.Settings.Default.GainColonneYmin = aux2;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.dark_cosme = txtCosmeDark.Text.Trim();
    		try {
    			// seuil_cosme is an integer threshold, so "12.5" fails and the old threshold
    			// stays.
    			aux2 = int.Parse(txtCosmeSeuil.Text);
    			dalsavan.Properties.Settings.Default.seuil_cosme = aux2;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.cosme = txtOutCosme.Text.Trim();
    		
    		dalsavan.Properties.Settings.Default.RawOut = txtRawOut.Text.Trim();
    		
    		dalsavan.Properties.Settings.Default.SERDistorEntree = txtSERDistorEntree.Text.Trim();
    		try {
    			// The four distortion coordinates are parsed one by one. If X1 is "10" and Y1 is
    			// "a", X1 becomes 10 while Y1 keeps its old value.
    			aux2 = int.Parse(txtSERDistorX1.Text);
    			dalsavan.Properties.Settings.Default.SERDistorX1 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtSERDistorY1.Text);
    			dalsavan.Properties.Settings.Default.SERDistorY1 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtSERDistorX2.Text);
    			dalsavan.Properties.Settings.Default.SERDistorX2 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtSERDistorY2.Text);
    			dalsavan.Properties.Settings.Default.SERDistorY2 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			// The second SER rectangle follows the same per-coordinate rule, so a partly
    			// invalid entry stores a rectangle mixing new and old corners.
    			aux2 = int.Parse(txtSERX1.Text);
    			dalsavan.Properties.Settings.Default.SERX1 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtSERY1.Text);
    			dalsavan.Properties.Settings.Default.SERY1 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtSERX2.Text);
    			dalsavan.Properties.Settings.Default.SERX2 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtSERY2.Text);
    			dalsavan.Properties.Settings.Default.SERY2 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			// Start, end and step are independent integers. A step of zero or an end below the
    			// start is stored as typed.
    			aux2 = int.Parse(txtSERStart.Text);
    			dalsavan.Properties.Settings.Default.SERStart = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtSEREnd.Text);
    			dalsavan.Properties.Settings.Default.SEREnd = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtSERStep.Text);
    			dalsavan.Properties.Settings.Default.SERStep = aux2;
    		} catch(Exception) {
    		}
    		// Window and zone flags copy the two check boxes directly.
    		dalsavan.Properties.Settings.Default.SERWindow = chkSERFenetre.Checked;
    		dalsavan.Properties.Settings.Default.SERZone = chkSERZone.Checked;
    		
    		dalsavan.Properties.Settings.Default.SERQuickEntree = txtSERQuickEntree.Text.Trim();
    		dalsavan.Properties.Settings.Default.SERQuickSortie = txtSERQuickSortie.Text.Trim();
    		try {
    			// SERQuickDX must parse as an integer. The quick-process input and output names
    			// above are stored regardless.
    			aux2 = int.Parse(txtSERQuickDX.Text);
    			dalsavan.Properties.Settings.Default.SERQuickDX = aux2;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.SEREntree = txtSEREntree.Text.Trim();
    		dalsavan.Properties.Settings.Default.SEREntree2 = txtSEREntree2.Text.Trim();
    		dalsavan.Properties.Settings.Default.SERSortie = txtSERSortie.Text.Trim();
    		dalsavan.Properties.Settings.Default.SERFrameIn = txtSERFrameIn.Text.Trim();
    		dalsavan.Properties.Settings.Default.SERFrameOut = txtSERFrameOut.Text.Trim();
    		try {
    			// SERFrameN is an integer frame count. The frame input and output names are saved
    			// as text whether or not it parses.
    			aux2 = int.Parse(txtSERFrameN.Text);
    			dalsavan.Properties.Settings.Default.SERFrameN = aux2;
    		} catch(Exception) {
    		}
    		// SERFlagFlip is true when the horizontal radio is checked and false in every other
    		// case.
    		dalsavan.Properties.Settings.Default.SERFlagFlip = radioSERHorizontal.Checked;
    		dalsavan.Properties.Settings.Default.SmileIn = txtSmileIn.Text.Trim();
    		dalsavan.Properties.Settings.Default.SmileOut = txtSmileOut.Text.Trim();
    		try {
    			// SmileNumber is an integer, while SmileY and SmileRadius below are doubles, so a
    			// fractional row position such as 120.5 is kept.
    			aux2 = int.Parse(txtSmileNumber.Text);
    			dalsavan.Properties.Settings.Default.SmileNumber = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(txtSmileY.Text);
    			dalsavan.Properties.Settings.Default.SmileY = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(txtSmileRadius.Text);
    			dalsavan.Properties.Settings.Default.SmileRadius = aux;
    		} catch(Exception) {
    		}
    		try {
    			// SlantAngle is parsed as a double under the current culture, with the same
    			// decimal separator rule as every other double here.
    			aux = double.Parse(txtSlantAngle.Text);
    			dalsavan.Properties.Settings.Default.SlantAngle = aux;
    		} catch(Exception) {
    		}
    		
    		dalsavan.Properties.Settings.Default.TransIn = txtTransIn.Text.Trim();
    		dalsavan.Properties.Settings.Default.TransOut = txtTransOut.Text.Trim();
    		dalsavan.Properties.Settings.Default.TransRef = txtTransRef.Text.Trim();
    		// TransX1 and TransX2 are integer columns, and the scan column below follows the same
    		// rule.
    		try {
    			aux2 = int.Parse(txtTransX1.Text);
    			dalsavan.Properties.Settings.Default.TransX1 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtTransX2.Text);
    			dalsavan.Properties.Settings.Default.TransX2 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtScanX.Text);
    			dalsavan.Properties.Settings.Default.ScanX = aux2;
    		} catch(Exception) {
    		}
    		
    		// ScanNoise copies its check box as a plain boolean.
    		dalsavan.Properties.Settings.Default.ScanNoise = chkScanNoise.Checked;
    		
    		dalsavan.Properties.Settings.Default.SERGeoIn = txtSERGeoIn.Text.Trim();
    		dalsavan.Properties.Settings.Default.SERGeoOut = txtSERGeoOut.Text.Trim();
    		try {
    			// The geometry X, Y and slant are doubles parsed separately, so one bad field
    			// keeps only its own old value.
    			aux = double.Parse(txtSERGeoX.Text);
    			dalsavan.Properties.Settings.Default.SERGeoX = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(txtSERGeoY.Text);
    			dalsavan.Properties.Settings.Default.SERGeoY = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(txtSERGeoSlant.Text);
    			dalsavan.Properties.Settings.Default.SERGeoSlant = aux;
    		} catch(Exception) {
    		}
    		
    		// The CFA input, four outputs, fusion and sum names are stored as trimmed text.
    		dalsavan.Properties.Settings.Default.CFAEntree = txtCFAEntree.Text.Trim();
    		dalsavan.Properties.Settings.Default.CFASortie1 = txtCFASortie1.Text.Trim();
    		dalsavan.Properties.Settings.Default.CFASortie2 = txtCFASortie2.Text.Trim();
    		dalsavan.Properties.Settings.Default.CFASortie3 = txtCFASortie3.Text.Trim();
    		dalsavan.Properties.Settings.Default.CFASortie4 = txtCFASortie4.Text.Trim();
    		dalsavan.Properties.Settings.Default.CFAFusion = txtCFAFusion.Text.Trim();
    		dalsavan.Properties.Settings.Default.CFASomme = txtCFASomme.Text.Trim();
    		try {
    			// CFANombre is the only numeric CFA setting and is skipped when its text is not an
    			// integer.
    			aux2 = int.Parse(txtCFANombre.Text);
    			dalsavan.Properties.Settings.Default.CFANombre = aux2;
    		} catch(Exception) {
    		}
    		
    		dalsavan.Properties.Settings.Default.Soust2DNom1 = txt2DSoustraireNom1.Text.Trim();
    		dalsavan.Properties.Settings.Default.Soust2DNom2 = txt2DSoustraireNom2.Text.Trim();
    		dalsavan.Properties.Settings.Default.Soust2DNom3 = txt2DSoustraireNom3.Text.Trim();
    		dalsavan.Properties.Settings.Default.Soust2DNom4 = txt2DSoustraireNom4.Text.Trim();
    		// The first 2D subtraction count is parsed. The four names above are stored
    		// regardless.
    		try {
    			aux2 = int.Parse(txt2DSoustraireNombre.Text);
    			dalsavan.Properties.Settings.Default.Soust2DNombre = aux2;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.Soust2DNom1_2 = txt2DSoustraireNom1_bis.Text.Trim();
    		dalsavan.Properties.Settings.Default.Soust2DNom2_2 = txt2DSoustraireNom2_bis.Text.Trim();
    		dalsavan.Properties.Settings.Default.Soust2DNom3_2 = txt2DSoustraireNom3_bis.Text.Trim();
    		// The second subtraction set, with the _bis controls, has its own count and names in
    		// separate settings.
    		try {
    			aux2 = int.Parse(txt2DSoustraireNombre_bis.Text);
    			dalsavan.Properties.Settings.Default.Soust2DNombre_2 = aux2;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.Div2DNom2 = txt2DDiviserNom2.Text.Trim();
    		dalsavan.Properties.Settings.Default.Offset2DNom1 = txt2DOffsetNom1.Text.Trim();
    		dalsavan.Properties.Settings.Default.Offset2DNom2 = txt2DOffsetNom2.Text.Trim();
    		try {
    			// Offset2DConstante is parsed as an integer, so "100.5" fails and the previous
    			// constant remains.
    			aux2 = int.Parse(txt2DOffsetConstante.Text);
    			dalsavan.Properties.Settings.Default.Offset2DConstante = aux2;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.Subsky2DNom1 = txt2DSubskyNom1.Text.Trim();
    		dalsavan.Properties.Settings.Default.Subsky2DNom2 = txt2DSubskyNom2.Text.Trim();
    		try {
    			// The sky subtraction order is an integer, while Subsky2DSeuil on the next line is
    			// kept as raw trimmed text.
    			aux2 = int.Parse(txt2DSubskyOrdre.Text);
    			dalsavan.Properties.Settings.Default.Subsky2DOrdre = aux2;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.Subsky2DSeuil = txt2DSubskySeuil.Text.Trim();
    		dalsavan.Properties.Settings.Default.Cosme2DNom2 = txt2DCosmetiqueNom2.Text.Trim();
    		dalsavan.Properties.Settings.Default.Somme2DNom1 = txt2DSommeNom1.Text.Trim();
    		dalsavan.Properties.Settings.Default.Somme2DNom2 = txt2DSommeNom2.Text.Trim();
    		try {
    			aux2 = int.Parse(txt2DSommeNombre.Text);
    			dalsavan.Properties.Settings.Default.Somme2DNombre = aux2;
    		} catch(Exception) {
    		}
    		try {
    			// Somme2DSeuil is an integer, and the rejection flag after it copies the check
    			// box.
    			aux2 = int.Parse(txt2DSommeSeuil.Text);
    			dalsavan.Properties.Settings.Default.Somme2DSeuil = aux2;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.Somme2DRejection = chk2DSommeRejection.Checked;
    		dalsavan.Properties.Settings.Default.RenameDrop = txtRenameDrop.Text.Trim();
    		dalsavan.Properties.Settings.Default.Crop2DNom1 = txt2DCropNom1.Text.Trim();
    		dalsavan.Properties.Settings.Default.Crop2DNom2 = txt2DCropNom2.Text.Trim();
    		dalsavan.Properties.Settings.Default.Crop2DNom3 = txt2DCropNom3.Text.Trim();
    		dalsavan.Properties.Settings.Default.Crop2DNom4 = txt2DCropNom4.Text.Trim();
    		try {
    			// The four 2D crop corners are parsed independently, so a partly invalid entry
    			// stores a mix of new and old coordinates.
    			aux2 = int.Parse(txt2DCropX1.Text);
    			dalsavan.Properties.Settings.Default.Crop2DX1 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txt2DCropY1.Text);
    			dalsavan.Properties.Settings.Default.Crop2DY1 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txt2DCropX2.Text);
    			dalsavan.Properties.Settings.Default.Crop2DX2 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txt2DCropY2.Text);
    			dalsavan.Properties.Settings.Default.Crop2DY2 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			// The second crop rectangle, with the Crop2 controls, follows the same
    			// per-coordinate rule.
    			aux2 = int.Parse(txtCrop2X1.Text);
    			dalsavan.Properties.Settings.Default.Crop2X1 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtCrop2Y1.Text);
    			dalsavan.Properties.Settings.Default.Crop2Y1 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtCrop2X2.Text);
    			dalsavan.Properties.Settings.Default.Crop2X2 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtCrop2Y2.Text);
    			dalsavan.Properties.Settings.Default.Crop2Y2 = aux2;
    		} catch(Exception) {
    		}
    		
    		try {
    			// Crop2DNombre is the crop file count. The source path after it is stored as text
    			// whether or not the count parses.
    			aux2 = int.Parse(txt2DCropNombre.Text);
    			dalsavan.Properties.Settings.Default.Crop2DNombre = aux2;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.Crop2DSourcePath = txt2DSourcePath.Text.Trim();
    		try {
    			// The X12, Y12, X22 and Y22 coordinates form a further rectangle with the same
    			// independent parsing.
    			aux2 = int.Parse(txtCropX12.Text);
    			dalsavan.Properties.Settings.Default.Crop2DX12 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtCropY12.Text);
    			dalsavan.Properties.Settings.Default.Crop2DY12 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtCropX22.Text);
    			dalsavan.Properties.Settings.Default.Crop2DX22 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtCropY22.Text);
    			dalsavan.Properties.Settings.Default.Crop2DY22 = aux2;
    		} catch(Exception) {
    		}
    		
    		dalsavan.Properties.Settings.Default.Trans2DNom1 = txt2DTranslationNom1.Text.Trim();
    		dalsavan.Properties.Settings.Default.Trans2DNom2 = txt2DTranslationNom2.Text.Trim();
    		try {
    			// The translation count and the three star coordinate pairs are integers. Each is
    			// stored only when it parses.
    			aux2 = int.Parse(txt2DTranslationNombre.Text);
    			dalsavan.Properties.Settings.Default.Trans2DNombre = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txt2DTranslationX.Text);
    			dalsavan.Properties.Settings.Default.Trans2DX = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txt2DTranslationY.Text);
    			dalsavan.Properties.Settings.Default.Trans2DY = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txt2DTranslationX2.Text);
    			dalsavan.Properties.Settings.Default.Trans2DX2 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txt2DTranslationY2.Text);
    			dalsavan.Properties.Settings.Default.Trans2DY2 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txt2DTranslationX3.Text);
    			dalsavan.Properties.Settings.Default.Trans2DX3 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txt2DTranslationY3.Text);
    			dalsavan.Properties.Settings.Default.Trans2DY3 = aux2;
    		} catch(Exception) {
    		}
    		try {
    			// Trans2DW is parsed like the coordinates, and a failure leaves its old value.
    			aux2 = int.Parse(txt2DTranslationW.Text);
    			dalsavan.Properties.Settings.Default.Trans2DW = aux2;
    		} catch(Exception) {
    		}
    		// The two star-mode flags are always written as opposites. A checked radio_UneEtoile
    		// gives (true, false), and any other state gives (false, true).
    		if (radio_UneEtoile.Checked == true) {
    			dalsavan.Properties.Settings.Default.Trans2DUneEtoile = true;
    			dalsavan.Properties.Settings.Default.Trans2DTroisEtoiles = false;
    		}
    		else {
    			dalsavan.Properties.Settings.Default.Trans2DUneEtoile = false;
    			dalsavan.Properties.Settings.Default.Trans2DTroisEtoiles = true;
    		}
    		
    		dalsavan.Properties.Settings.Default.SoustSpectreNom1 = txtSoustraireSpectreNom1.Text.Trim();
    		dalsavan.Properties.Settings.Default.SoustSpectreNom2 = txtSoustraireSpectreNom2.Text.Trim();
    		dalsavan.Properties.Settings.Default.SoustSpectreSortie = txtSoustraireSpectreSortie.Text.Trim();
    		try {
    			// SoustSpectreNombre and the sum count below are integers, and their names are
    			// stored regardless of the parse.
    			aux2 = int.Parse(txtSoustraireSpectreNombre.Text);
    			dalsavan.Properties.Settings.Default.SoustSpectreNombre = aux2;
    		} catch(Exception) {
    		}
    		dalsavan.Properties.Settings.Default.SommeSpectreNom = txtSommeSpectreNom.Text.Trim();
    		dalsavan.Properties.Settings.Default.SommeSpectreSortie = txtSommeSpectreSortie.Text.Trim();
    		try {
    			aux2 = int.Parse(txtSommeSpectreNombre.Text);
    			dalsavan.Properties.Settings.Default.SommeSpectreNombre = aux2;
    		} catch(Exception) {
    		}
    		try {
    			// RangeMax and RangeMin are parsed separately, and their order is not compared.
    			aux2 = int.Parse(txtRangeMax.Text);
    			dalsavan.Properties.Settings.Default.RangeMax = aux2;
    		} catch(Exception) {
    		}
    		try {
    			aux2 = int.Parse(txtRangeMin.Text);
    			dalsavan.Properties.Settings.Default.RangeMin = aux2;
    		} catch(Exception) {
    		}
    		// RainbowFlag copies its check box. The two wavelengths are doubles and are stored
    		// only when each parses.
    		dalsavan.Properties.Settings.Default.RainbowFlag = chkRainbow.Checked;
    		try {
    			aux = double.Parse(txtRainbowLambda1.Text);
    			dalsavan.Properties.Settings.Default.RainbowLambda1 = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(txtRainbowLambda2.Text);
    			dalsavan.Properties.Settings.Default.RainbowLambda2 = aux;
    		} catch(Exception) {
    		}
    		
    		// LoadProfil is filled from txtLoadNameNorm, not from a control named like the
    		// setting.
    		dalsavan.Properties.Settings.Default.LoadName = txtLoadName.Text.Trim();
    		dalsavan.Properties.Settings.Default.LoadProfil = txtLoadNameNorm.Text.Trim();
    		
    		try {
    			// frm_dispersion values are assigned without parsing. Each read has its own try,
    			// so anything thrown leaves only that coefficient at its old value.
    			dalsavan.Properties.Settings.Default.CoefA0 = frm_dispersion.A0;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.CoefA1 = frm_dispersion.A1;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.CoefA2 = frm_dispersion.A2;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.CoefA3 = frm_dispersion.A3;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.CoefA4 = frm_dispersion.A4;
    		} catch(Exception) {
    		}
    		try {
    			// Each of the thirteen calibration wavelengths has its own try block, so one
    			// failing read does not stop the rest.
    			dalsavan.Properties.Settings.Default.DispLambda1 = frm_dispersion.Lambda1;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.DispLambda2 = frm_dispersion.Lambda2;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.DispLambda3 = frm_dispersion.Lambda3;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.DispLambda4 = frm_dispersion.Lambda4;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.DispLambda5 = frm_dispersion.Lambda5;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.DispLambda6 = frm_dispersion.Lambda6;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.DispLambda7 = frm_dispersion.Lambda7;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.DispLambda8 = frm_dispersion.Lambda8;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.DispLambda9 = frm_dispersion.Lambda9;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.DispLambda10 = frm_dispersion.Lambda10;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.DispLambda11 = frm_dispersion.Lambda11;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.DispLambda12 = frm_dispersion.Lambda12;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.DispLambda13 = frm_dispersion.Lambda13;
    		} catch(Exception) {
    		}
    		
    		try {
    			// The crop wavelengths come from frm_decouper.W1 and W2, each guarded on its own.
    			dalsavan.Properties.Settings.Default.CropLambda1 = frm_decouper.W1;
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.CropLambda2 = frm_decouper.W2;
    		} catch(Exception) {
    		}
    		
    		dalsavan.Properties.Settings.Default.RVIn = txtRVIn.Text.Trim();
    		dalsavan.Properties.Settings.Default.RVOut = txtRVOut.Text.Trim();
    		try {
    			// RVLambda and RVIncrement are doubles parsed separately, and a failure keeps only
    			// that value unchanged.
    			aux = double.Parse(txtRVLambda.Text);
    			dalsavan.Properties.Settings.Default.RVLambda = aux;
    		} catch(Exception) {
    		}
    		try {
    			aux = double.Parse(txtRVIncrement.Text);
    			dalsavan.Properties.Settings.Default.RVIncrement = aux;
    		} catch(Exception) {
    		}
    		// RVInversion is true only when the check box is checked, and false otherwise.
    		if (chkRVInversion.Checked == true) {
    			dalsavan.Properties.Settings.Default.RVInversion = true;
    		}
    		else {
    			dalsavan.Properties.Settings.Default.RVInversion = false;
    		}
    		
    		// BinFlag mirrors frm_binning.BIN_FLAG and is written in both branches.
    		if (frm_binning.BIN_FLAG == true) {
    			dalsavan.Properties.Settings.Default.BinFlag = true;
    		}
    		else {
    			dalsavan.Properties.Settings.Default.BinFlag = false;
    		}
    		// The first true flag in the order BIN1 to BIN4 wins. With BIN2 and BIN4 both true, 2
    		// is stored. With none true, bin_auto_value is not assigned and keeps its old value.
    		if (frm_binning.BIN1 == true) {
    			dalsavan.Properties.Settings.Default.bin_auto_value = 1;
    		}
    		else if (frm_binning.BIN2 == true) {
    			dalsavan.Properties.Settings.Default.bin_auto_value = 2;
    		}
    		else if (frm_binning.BIN3 == true) {
    			dalsavan.Properties.Settings.Default.bin_auto_value = 3;
    		}
    		else if (frm_binning.BIN4 == true) {
    			dalsavan.Properties.Settings.Default.bin_auto_value = 4;
    		}
    		
    		// RETICULE maps to SkyReticule, and BIN_ZONE below maps to BinReticule. The setting
    		// names differ from the source names.
    		if (frm_binning.RETICULE == true) {
    			dalsavan.Properties.Settings.Default.SkyReticule = true;
    		}
    		else {
    			dalsavan.Properties.Settings.Default.SkyReticule = false;
    		}
    		if (frm_binning.BIN_ZONE == true) {
    			dalsavan.Properties.Settings.Default.BinReticule = true;
    		}
    		else {
    			dalsavan.Properties.Settings.Default.BinReticule = false;
    		}
    		
    		try {
    			// The binning rows are parsed directly in the assignment. If int.Parse throws, the
    			// setting is left untouched.
    			dalsavan.Properties.Settings.Default.BinY1 = int.Parse(frm_binning.BINY1);
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.BinY2 = int.Parse(frm_binning.BINY2);
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.BinY3 = int.Parse(frm_binning.BINY3);
    		}catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.BinY4 = int.Parse(frm_binning.BINY4);
    		}catch(Exception) {
    		}
    		try {
    			// BinHauteur is the binning height, parsed the same way.
    			dalsavan.Properties.Settings.Default.BinHauteur = int.Parse(frm_binning.HAUTEUR);
    		} catch(Exception) {
    		}
    		
    		try {
    			// The wavelength range and its step for the animation are doubles, each parsed in
    			// its own try.
    			dalsavan.Properties.Settings.Default.AnimLambda1 = double.Parse(txtAnimX1.Text);
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.AnimLambda2 = double.Parse(txtAnimX2.Text);
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.AnimStepLambda = double.Parse(txtAnimLambdaPas.Text);
    		} catch(Exception) {
    		}
    		try {
    			// The JD start, end and step use the same rule, so a fractional Julian date such
    			// as 2459000.5 is kept.
    			dalsavan.Properties.Settings.Default.AnimJD1 = double.Parse(txtAnimJD1.Text);
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.AnimJD2 = double.Parse(txtAnimJD2.Text);
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.AnimStepJD = double.Parse(txtAnimJdPas.Text);
    		} catch(Exception) {
    		}
    		try {
    			// The animation Y bounds and coefficient are doubles, and each is skipped alone on
    			// failure.
    			dalsavan.Properties.Settings.Default.AnimY1 = double.Parse(txtAnimY1.Text);
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.AnimY2 = double.Parse(txtAnimY2.Text);
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.AnimCoef = double.Parse(txtAnimCoef.Text);
    		} catch(Exception) {
    		}
    		// AnimGIF copies the check box. AnimDelay must be an integer, so "0.1" fails and the
    		// old delay stays.
    		dalsavan.Properties.Settings.Default.AnimGIF = chkMakeGif.Checked;
    		try {
    			dalsavan.Properties.Settings.Default.AnimDelay = int.Parse(txtAnimDelay.Text);
    		} catch(Exception) {
    		}
    		try {
    			// The phase origin JD0 and the period are doubles, parsed under the current
    			// culture like the rest.
    			dalsavan.Properties.Settings.Default.JD0_Phase = double.Parse(txt_JD0.Text);
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.Periode_Phase = double.Parse(txt_Periode.Text);
    		} catch(Exception) {
    		}
    		
    		// These two names are stored without Trim, so surrounding spaces are kept, unlike most
    		// text settings here.
    		dalsavan.Properties.Settings.Default.NomPhaseIn = txtAnimIn.Text;
    		dalsavan.Properties.Settings.Default.NomPhaseOut = txtAnimOut2.Text;
    		
    		dalsavan.Properties.Settings.Default.AnimInList = txtAnimInList.Text.Trim();
    		dalsavan.Properties.Settings.Default.AnimNomInterpol = txtAnimNomInterpol.Text.Trim();
    		dalsavan.Properties.Settings.Default.AnimTitre = txtAnimTitre.Text.Trim();
    		dalsavan.Properties.Settings.Default.AnimInSpectres = txtAnimInSpectres.Text.Trim();
    		try {
    			// AnimNombre is stored only when it parses as an integer. The four animation names
    			// above are saved regardless.
    			dalsavan.Properties.Settings.Default.AnimNombre = int.Parse(txtAnimNombre.Text);
    		} catch(Exception) {
    		}

    		// AnimFits copies the radio state directly.
    		dalsavan.Properties.Settings.Default.AnimFits = radioAnimFits.Checked;
    		
    		// The normalisation wavelengths come from fields of this class, not from controls, and
    		// are copied as held.
    		dalsavan.Properties.Settings.Default.Norme1 = Normalise_Lambda1;
    		dalsavan.Properties.Settings.Default.Norme2 = Normalise_Lambda2;
    		
    		// The ratio name, bounds and shift, and the second math tool names, are also fields of
    		// this class and are copied without conversion.
    		dalsavan.Properties.Settings.Default.RatioNom = NomRatio;
    		dalsavan.Properties.Settings.Default.RatioMax = BorneSup;
    		dalsavan.Properties.Settings.Default.RatioMin = BorneInf;
    		dalsavan.Properties.Settings.Default.RatioShift = ShiftRatio;
    		dalsavan.Properties.Settings.Default.Math2Somme = NomMathAdd;
    		dalsavan.Properties.Settings.Default.Math2Soustraction = NomMathSoust;
    		dalsavan.Properties.Settings.Default.Math2Division = NomMathDiv;
    		dalsavan.Properties.Settings.Default.NomMathMult = NomMathMult;
    		
    		// LANGUE holds the literal "FR" when radioFrancais is checked and "US" in every other
    		// case.
    		if (radioFrancais.Checked == true) {
    			dalsavan.Properties.Settings.Default.LANGUE = "FR";
    		}
    		else {
    			dalsavan.Properties.Settings.Default.LANGUE = "US";
    		}
    		// The FITS extension setting is ".fit" when radioFIT is checked and ".fits" otherwise,
    		// so it always gets one of these two strings.
    		if (radioFIT.Checked == true) {
    			dalsavan.Properties.Settings.Default.FITS = ".fit";
    		}
    		else {
    			dalsavan.Properties.Settings.Default.FITS = ".fits";
    		}
    		
    		// The cosmetic name, file and result are trimmed text. MaximNb below is an integer
    		// that is skipped when its text does not parse.
    		dalsavan.Properties.Settings.Default.COSME_NOM = txt_Cosme_Nom.Text.Trim();
    		dalsavan.Properties.Settings.Default.COSME_FICHIER = txt_Cosme_Fichier.Text.Trim();
    		dalsavan.Properties.Settings.Default.COSME_RESULTAT = txt_Cosme_Resultat.Text.Trim();
    		dalsavan.Properties.Settings.Default.MaximIn = txtMaximIn.Text.Trim();
    		dalsavan.Properties.Settings.Default.MaximOut = txtMaximOut.Text.Trim();
    		try {
    			dalsavan.Properties.Settings.Default.MaximNb = int.Parse(txtMaximNombre.Text);
    		} catch(Exception) {
    		}
    		
    		// Equinox is kept as trimmed text from the precession year box, with no numeric check.
    		dalsavan.Properties.Settings.Default.Equinox = txtPrecAnnee.Text.Trim();
		
    		try {
    			// The plot sizes are integers parsed separately, so a failure keeps only that
    			// dimension's old value.
    			dalsavan.Properties.Settings.Default.PlotTailleX2 = int.Parse(txtPlotTailleX2.Text);
    		} catch(Exception) {
    		}
    		try {
    			dalsavan.Properties.Settings.Default.PlotTailleY2 = int.Parse(txtPlotTailleY2.Text);
    		} catch(Exception) {
    		}
    		
    		// The H2O values are assigned directly, without parsing or try blocks.
    		dalsavan.Properties.Settings.Default.H2O_FWHM = frm_H2O.FWHM_MAX;
    		dalsavan.Properties.Settings.Default.H2O_INTENSITY = frm_H2O.INTENSITE_MAX;
    		dalsavan.Properties.Settings.Default.H2O_STEP = frm_H2O.DECALAGE_STEP_MAX;
    		// The eshel setup values are copied one to one from frm_setup_eshel. None is inside a
    		// try, so an exception while reading any of them ends the handler before Save.
    		dalsavan.Properties.Settings.Default.ESHEL_ORDRE_START = frm_setup_eshel.ORDRE_START;
    		dalsavan.Properties.Settings.Default.ESHEL_ORDRE_END = frm_setup_eshel.ORDRE_END;
    		dalsavan.Properties.Settings.Default.ESHEL_BINNING = frm_setup_eshel.BINNING;
    		dalsavan.Properties.Settings.Default.ESHEL_BOXSEARCH = frm_setup_eshel.BOXSEARCH;
    		dalsavan.Properties.Settings.Default.ESHEL_NBITERCALIB = frm_setup_eshel.NBITERCALIB;
    		dalsavan.Properties.Settings.Default.ESHEL_ORDREREF = frm_setup_eshel.ORDREREF;
    		dalsavan.Properties.Settings.Default.ESHEL_REFY = frm_setup_eshel.REFY;
    		dalsavan.Properties.Settings.Default.ESHEL_REFWAVE = frm_setup_eshel.REFWAVE;
    		dalsavan.Properties.Settings.Default.ESHEL_REFWAVEX = frm_setup_eshel.REFWAVEX;
    		dalsavan.Properties.Settings.Default.ESHEL_SEUIL = frm_setup_eshel.SEUIL;
    		dalsavan.Properties.Settings.Default.ESHEL_ALPHA = frm_setup_eshel.ALPHA;
    		dalsavan.Properties.Settings.Default.ESHEL_GAMMA = frm_setup_eshel.GAMMA;
    		dalsavan.Properties.Settings.Default.ESHEL_NBTRAITS = frm_setup_eshel.NBTRAITS;
    		dalsavan.Properties.Settings.Default.ESHEL_TAILLEX = frm_setup_eshel.TAILLEX;
    		dalsavan.Properties.Settings.Default.ESHEL_TAILLEY = frm_setup_eshel.TAILLEY;
    		dalsavan.Properties.Settings.Default.ESHEL_PIXEL = frm_setup_eshel.PIXEL;
    		dalsavan.Properties.Settings.Default.ESHEL_FOCALE = frm_setup_eshel.FOCALE;
    		dalsavan.Properties.Settings.Default.ESHEL_NUMERO_ORDRE = frm_setup_eshel.NUMERO_ORDRE;
    		dalsavan.Properties.Settings.Default.ESHEL_LAMBDA0 = frm_setup_eshel.LAMBDA0;
    		dalsavan.Properties.Settings.Default.ESHEL_RECOVER = frm_setup_eshel.RECOVER;
    		dalsavan.Properties.Settings.Default.ESHEL_DEF_LAMBDA_FILE = frm_setup_eshel.DEF_LAMBDA_FILE;
    		dalsavan.Properties.Settings.Default.ESHEL_LAMBDA1 = frm_setup_eshel.LAMBDA1;
    		dalsavan.Properties.Settings.Default.ESHEL_LAMBDA2 = frm_setup_eshel.LAMBDA2;
    		dalsavan.Properties.Settings.Default.ESHEL_LAMBDA3 = frm_setup_eshel.LAMBDA3;
    		dalsavan.Properties.Settings.Default.ESHEL_ORDRE1 = frm_setup_eshel.ORDRE1;
    		dalsavan.Properties.Settings.Default.ESHEL_ORDRE2 = frm_setup_eshel.ORDRE2;
    		dalsavan.Properties.Settings.Default.ESHEL_ORDRE3 = frm_setup_eshel.ORDRE3;
    		dalsavan.Properties.Settings.Default.ESHEL_COSMIC_RAY = frm_setup_eshel.COSMIC_RAY;
    		dalsavan.Properties.Settings.Default.ESHEL_RESOLUTION = frm_setup_eshel.RESOLUTION;
    		dalsavan.Properties.Settings.Default.ESHEL_OPT_COEF = frm_setup_eshel.OPT_COEF;
    		dalsavan.Properties.Settings.Default.ESHEL_GAIN = frm_setup_eshel.GAIN;
    		dalsavan.Properties.Settings.Default.ESHEL_RON = frm_setup_eshel.RON;
    		dalsavan.Properties.Settings.Default.ESHEL_AUTO_ORDER = frm_setup_eshel.AUTO_ORDRES;
    		// ESHEL_SIGMACLIPPING is always written as false, whatever it held before. It is the
    		// last assignment before the settings are saved.
    		dalsavan.Properties.Settings.Default.ESHEL_SIGMACLIPPING = false;
    		
    		//Enregistrement de la configuration
    		dalsavan.Properties.Settings.Default.Save();
    		
        }
    }
}
