/*
 * Wires the second set of main-window buttons and builds extra controls at run time: an output box
 * for the linearity tools on the Reglages tab, a column of labelled input fields and a picture box
 * on tabVideo, and file drag-and-drop on listDataDrop. The linearity handlers read their
 * parameters from form text boxes, lock both linearity buttons while a Processing call runs and
 * pass the shared header_2D_courant by reference. The Maxim handlers convert a numbered FITS
 * series or the dropped file list, which the drag handlers fill. InitJobHandlers2 has to run
 * before these controls or handlers are used.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dalsavan
{
    // Handlers of the main window's buttons, second part:
    // linéarité (onglet Reglages), vitesses radiales / période / éphémérides (Exoplanete)
    public partial class Form1 : System.Windows.Forms.Form
    {
        private TextBox txtLinInfo;
        /// <summary>
        /// These fields are assigned from Champ in InitJobHandlers2 and stay null until that method
        /// has run.
        /// </summary>
        private TextBox txtRVSpectre, txtRVReference, txtRVLargeurCCF, txtRVPasCCF, txtRVVh1, txtRVVh2;
        private PictureBox picRV;
        private TextBox txtPeriodIn, txtPeriodStart, txtPeriodEnd, txtPeriodStep;
        private TextBox txtEphemOut, txtEphemJD1, txtEphemJD2, txtEphemStep, txtEphemJD0, txtEphemP, txtEphemK, txtEphemRV;

        /// <summary>
        /// Call it once: each call attaches the Click and drag handlers again and creates a new set
        /// of controls.
        /// </summary>
        void InitJobHandlers2()
        {
            this.btnMaximGo.Click += new System.EventHandler(this.btnMaximGo_Click);
            this.btnMaximConvert.Click += new System.EventHandler(this.btnMaximConvert_Click);
            this.btnGoLin.Click += new System.EventHandler(this.btnGoLin_Click);
            this.btnLinGo.Click += new System.EventHandler(this.btnLinGo_Click);

            // sortie des calculs de linéarité
            this.txtLinInfo = new TextBox();
            this.txtLinInfo.Name = "txtLinInfo";
            this.txtLinInfo.Multiline = true;
            this.txtLinInfo.ScrollBars = ScrollBars.Vertical;
            this.txtLinInfo.Location = new Point(629, 315);
            this.txtLinInfo.Size = new Size(630, 150);
            this.Reglages.Controls.Add(this.txtLinInfo);

            // valeurs des calculs Exoplanete, à droite des boutons
            int y = 921;
            // Each Champ call places its pair at the current y and moves y down 27 pixels, so call
            // order is screen order: the first field sits at y 921 and the eighteenth, txtEphemRV,
            // at 921 + 17 × 27 = 1380.
            txtRVSpectre = Champ("txtRVSpectre", "RV spectre", "", ref y);
            txtRVReference = Champ("txtRVReference", "RV reference", "", ref y);
            txtRVLargeurCCF = Champ("txtRVLargeurCCF", "RV CCF width", "100", ref y);
            txtRVPasCCF = Champ("txtRVPasCCF", "RV CCF step", "1", ref y);
            txtRVVh1 = Champ("txtRVVh1", "RV Vh 1", "0", ref y);
            txtRVVh2 = Champ("txtRVVh2", "RV Vh 2", "0", ref y);
            // The picture box has its own fixed position right of the field column (x 1490 against
            // 1384 for the text boxes) and leaves y unchanged, so the period fields follow the RV
            // fields directly.
            this.picRV = new PictureBox();
            this.picRV.Name = "picRV";
            this.picRV.BorderStyle = BorderStyle.FixedSingle;
            this.picRV.Location = new Point(1490, 921);
            this.picRV.Size = new Size(300, 150);
            this.tabVideo.Controls.Add(this.picRV);
            txtPeriodIn = Champ("txtPeriodIn", "Period In", "", ref y);
            txtPeriodStart = Champ("txtPeriodStart", "Period start", "1", ref y);
            txtPeriodEnd = Champ("txtPeriodEnd", "Period end", "10", ref y);
            txtPeriodStep = Champ("txtPeriodStep", "Period step", "0.01", ref y);
            txtEphemOut = Champ("txtEphemOut", "Ephem Out", "", ref y);
            txtEphemJD1 = Champ("txtEphemJD1", "Ephem JD 1", "", ref y);
            txtEphemJD2 = Champ("txtEphemJD2", "Ephem JD 2", "", ref y);
            txtEphemStep = Champ("txtEphemStep", "Ephem step", "0.1", ref y);
            txtEphemJD0 = Champ("txtEphemJD0", "Ephem JD 0", "", ref y);
            txtEphemP = Champ("txtEphemP", "Ephem P", "", ref y);
            txtEphemK = Champ("txtEphemK", "Ephem K", "", ref y);
            txtEphemRV = Champ("txtEphemRV", "Ephem RV", "0", ref y);
            InitSAView();

            // liste de dépôt de fichiers (onglet Video), comme listRawDrop / listDropRename
            this.listDataDrop.AllowDrop = true;
            // AllowDrop, set just above, is needed for these drag events to be raised at all.
            this.listDataDrop.DragDrop += new System.Windows.Forms.DragEventHandler(this.listDataDrop_DragDrop);
            this.listDataDrop.DragEnter += new System.Windows.Forms.DragEventHandler(this.listDataDrop_DragEnter);
            this.listDataDrop.DragOver += new System.Windows.Forms.DragEventHandler(this.listDataDrop_DragOver);
        }

        /// <summary>
        /// Adds a label and a text box, both 100 × 20, on tabVideo at row y; the label sits 3
        /// pixels lower to line up with the box text. Only the text box is returned, so the label
        /// can be reached only through tabVideo.Controls.
        /// </summary>
        private TextBox Champ(string nom, string legende, string valeur, ref int y)
        {
            Label label = new Label();
            label.Text = legende;
            label.Location = new Point(1278, y + 3);
            label.Size = new Size(100, 20);
            TextBox txt = new TextBox();
            txt.Name = nom;
            txt.Text = valeur;
            txt.Location = new Point(1384, y);
            txt.Size = new Size(100, 20);
            this.tabVideo.Controls.Add(label);
            this.tabVideo.Controls.Add(txt);
            y += 27;
            return txt;
        }

        #region Linéarité
        /// <summary>
        /// Every integer is read before anything is disabled, so a failed read returns with both
        /// buttons still enabled; file names from txtGenLin and txtOutLin are taken relative to the
        /// working path.
        /// </summary>
        private void btnGoLin_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                int n, x1, y1, x2, y2;
                if (!LitEntier(txtNbLin, txtLinInfo, "Nombre d'images", "number of images", out n)) return;
                if (!LitEntier(txtX1Lin, txtLinInfo, "Coordonnée X1", "X1 coordinate", out x1)) return;
                if (!LitEntier(txtY1Lin, txtLinInfo, "Coordonnée Y1", "Y1 coordinate", out y1)) return;
                if (!LitEntier(txtX2Lin, txtLinInfo, "Coordonnée X2", "X2 coordinate", out x2)) return;
                if (!LitEntier(txtY2Lin, txtLinInfo, "Coordonnée Y2", "Y2 coordinate", out y2)) return;
                double[] coefficient = new double[5];
                Processing pr = new Processing();
                // Both linearity buttons are disabled so neither operation can start again during
                // this one; they are re-enabled after the call or in the catch block.
                btnGoLin.Enabled = false;
                btnLinGo.Enabled = false;
                // header_2D_courant is the form's shared current header; passing it by reference
                // lets ComputeLinearity change it for later operations.
                pr.ComputeLinearity(chemin + txtGenLin.Text.Trim(), chemin + txtOutLin.Text.Trim(), n, x1, y1, x2, y2, ref header_2D_courant, coefficient, txtLinInfo);
                btnGoLin.Enabled = true;
                btnLinGo.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                btnGoLin.Enabled = true;
                btnLinGo.Enabled = true;
            }
        }

        private void btnLinGo_Click(object sender, EventArgs e)
        {
            try
            {
                string chemin = Get_Current_Working_Path();
                if (chemin == "") return;
                double a0, a1, a2;
                if (!LitReel(txtLinA0, txtLinInfo, "Coefficient a0", "a0 coefficient", out a0)) return;
                if (!LitReel(txtLinA1, txtLinInfo, "Coefficient a1", "a1 coefficient", out a1)) return;
                if (!LitReel(txtLinA2, txtLinInfo, "Coefficient a2", "a2 coefficient", out a2)) return;
                Processing pr = new Processing();
                btnGoLin.Enabled = false;
                btnLinGo.Enabled = false;
                // Only three coefficients come from the form; the two following coefficient
                // arguments of RectifLinearity3 are fixed at 0.0.
                pr.RectifLinearity3(chemin + txtLinIn.Text.Trim(), chemin + txtLinOut.Text.Trim(), a0, a1, a2, 0.0, 0.0, ref header_2D_courant, txtLinInfo);
                btnGoLin.Enabled = true;
                btnLinGo.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex);
                btnGoLin.Enabled = true;
                btnLinGo.Enabled = true;
            }
        }
        #endregion

        #region Exoplanete
        private void EnableExo(bool flag)
        {
            btnGoRV.Enabled = flag;
            btnPeriodGo.Enabled = flag;
            btnEphemGo.Enabled = flag;
        }

        #endregion

        #region Maxim
        // Conversion d'une série FITS à entête spécifique (MaxIm DL) en FITS standard
        private void btnMaximGo_Click(object sender, EventArgs e)
        {
            string chemin = Get_Current_Working_Path();
            if (chemin == "") return;
            int n;
            if (!LitEntier(txtMaximNombre, txtOut101, "Nombre d'images", "number of images", out n)) return;
            FileIO fileio = new FileIO();
            EnableVideo(false);
            // Names are working path + prefix + index + Global.FITS, images numbered 1..n; the
            // loop stops at the first file ConvertFitsToFits reports as failed, leaving later
            // images unconverted.
            for (int i = 1; i <= n; i++)
                if (!fileio.ConvertFitsToFits(chemin + txtMaximIn.Text.Trim() + i.ToString() + Global.FITS, chemin + txtMaximOut.Text.Trim() + i.ToString() + Global.FITS, ref header_2D_courant, txtOut101)) break;
            Message(txtOut101, "Ok.", "Ok.");
            EnableVideo(true);
        }

        // Conversion des fichiers déposés dans la liste "Data" en FITS standard sous le nom générique donné
        private void btnMaximConvert_Click(object sender, EventArgs e)
        {
            ConvertitListe(listDataDrop, txtDataOut);
        }
        #endregion

        #region Data drop
        void listDataDrop_DragDrop(object sender, DragEventArgs e)
        {
            // With DataFormats.FileDrop the payload is an array of path strings; each is made
            // absolute and appended, so a file dropped twice is listed twice.
            string[] fileList = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            for (int i = 0; i < fileList.Length; i++)
            {
                this.listDataDrop.Items.Add(System.IO.Path.GetFullPath(fileList[i]));
            }
            if (this.listDataDrop.Items.Count > 0)
                this.listDataDrop.SelectedIndex = 0;
        }

        /// <summary>
        /// Only file drops get the Copy effect; any other data shows the no-drop cursor.
        /// </summary>
        void listDataDrop_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        void listDataDrop_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
        }
        #endregion
    }
}
