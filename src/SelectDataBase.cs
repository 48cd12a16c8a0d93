/*
 * A Windows Forms dialog that lets the user pick one reference spectrum from several star
 * libraries and hands back its file path through Nom. The constructor reads optional list files
 * under Global.DATABASE into parallel arrays and fills each combo box from them, then fills the
 * Pickles, NOA and UVES combos from built-in names. m_flag_data_base decides which list Pickles
 * shows and which groups stay enabled. Each library button turns its combo's SelectedIndex into a
 * path, stores it in chemin_fichier and closes the form, so the caller reads Nom once the dialog
 * has closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace dalsavan
{
    /// <summary>
    /// Handlers index the arrays and the DataBase tables by combo SelectedIndex, so every array
    /// must stay in the same order as the items added to its combo.
    /// </summary>
    public class SelectDataBase : Form
    {
        /// <summary>
        /// Filled in the constructor with one slot per non-blank line of miles.lst; slot k
        /// describes the item at index k in comboMiles.
        /// </summary>
        private string[] miles_nom;
        private string[] miles_AD;
        private string[] miles_DEC;
        private string[] miles_type;
        private string[] miles_magnitude;
        
        /// <summary>
        /// Same layout as the Miles arrays, read from miles2.lst and aligned with comboMiles2.
        /// </summary>
        private string[] miles2_nom;
        private string[] miles2_AD;
        private string[] miles2_DEC;
        private string[] miles2_type;
        private string[] miles2_magnitude;

        /// <summary>
        /// Aligned with comboCALSPEC; read from calspec.lst, whose magnitude and type columns come
        /// in the opposite order from the Miles files.
        /// </summary>
        private string[] calspec_nom;
        private string[] calspec_AD;
        private string[] calspec_DEC;
        private string[] calspec_type;
        private string[] calspec_magnitude;
 
        /// <summary>
        /// First column of each non-blank line of mybase.lst, used by btnElodie_Click as the file
        /// name stem; it stays null if that file is absent.
        /// </summary>
        private string[] mybase_index;

        /// <summary>
        /// Result of the dialog: a full path set by a library button, or "" after button1. The
        /// caller can also set it before showing the form.
        /// </summary>
        public string Nom
        {
            get { return chemin_fichier; }
            set { chemin_fichier = value; }
        }
        /// <summary>
        /// Starts empty, so closing the window without pressing any button leaves Nom as "" unless
        /// the caller set it.
        /// </summary>
        private string chemin_fichier = "";

        /// <summary>
        /// Set once from the constructor argument. It picks the Pickles list and the Pickles click
        /// behaviour, and it decides the final enabled state of most groups.
        /// </summary>
        private bool m_flag_data_base;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.Button btnMiles2;
        private System.Windows.Forms.ComboBox comboMiles2;
        private System.Windows.Forms.Button btnMiles;
        private System.Windows.Forms.ComboBox comboMiles;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Button btnElodie;
        private System.Windows.Forms.ComboBox comboElodie;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button btnUVES;
        private System.Windows.Forms.ComboBox comboUVES;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btnNOA;
        private System.Windows.Forms.ComboBox comboNOA;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnPickles;
        private System.Windows.Forms.ComboBox comboPickles;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Button btnCALSPEC;
        private System.Windows.Forms.ComboBox comboCALSPEC;

        //*****************************************************************************

        public SelectDataBase(bool flag_data_base)
        {
            // Must run first, because it creates the combo boxes and buttons that the rest of the
            // constructor fills and enables.
            InitializeComponent();

            m_flag_data_base = flag_data_base;

            // Lecture de la base Miles
            string file_miles = Global.DATABASE + @"miles.lst";
            
            // A missing list file is not an error: that group is disabled here and its arrays stay
            // null.
            if (File.Exists(file_miles))
            {
                // The first pass only counts non-blank lines to size the arrays, and the second
                // pass fills them. For example, three star lines plus one blank line give k = 3.
                StreamReader SR = new StreamReader(file_miles);
				int k = 0;
				do
				{
				    string str = SR.ReadLine();
					if (str == null) break;
					// Whitespace-only lines are skipped the same way in both passes, so the count
					// matches the number of slots the second pass writes.
					if (str.Trim().Length == 0) continue;
                    k++;
				} while (true);
				SR.Close();
                SR.Dispose();
                miles_nom = new string[k];
                miles_AD = new string[k];
                miles_DEC = new string[k];
                miles_type = new string[k];
                miles_magnitude = new string[k];

				// Fields may be separated by any mix of spaces and tabs, and RemoveEmptyEntries
				// collapses runs of them into one gap.
				char[] delimiterChars = { ' ', '\t' };
				SR = new StreamReader(file_miles);
				k = 0;
				do
				{
				    string str = SR.ReadLine();
					if (str == null) break;
                    str = str.Trim();
					if (str.Length == 0) continue;
                   
                    // Each line needs at least nine tokens: name, three AD parts, three DEC parts,
                    // type, magnitude. The line "HD1 01 02 03.4 +45 06 07 G2V 8.1" gives AD
                    // "01:02:03.4", DEC "+45:06:07" and the combo text "HD1  (G2V)".
                    string[] mots = str.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                    string nom = mots[0];
                    miles_nom[k] = nom;
                    string a1 = mots[1];
                    string a2 = mots[2];
                    string a3 = mots[3];
                    miles_AD[k] = a1 + ":" + a2 + ":" + a3;
                    a1 = mots[4];
                    a2 = mots[5];
                    a3 = mots[6];
                    miles_DEC[k] = a1 + ":" + a2 + ":" + a3;
                    miles_type[k] = mots[7];
                    miles_magnitude[k] = mots[8];
                    
                    // Items are added in file order with the same k as the arrays, which keeps
                    // SelectedIndex usable as an array index.
                    string nn = nom + "  (" + mots[7] + ")";
                    comboMiles.Items.Add(nn);
					k++;
				} while (true);
				SR.Close();
                SR.Dispose();
                // The file must hold at least one non-blank line, because index 0 has to exist in
                // the combo here.
                comboMiles.SelectedIndex = 0;
                comboMiles.Enabled = true;
                btnMiles.Enabled = true;
            }
            else
            {
                // fichier de base Miles absent
                comboMiles.Enabled = false;
                btnMiles.Enabled = false;
                // pas fatal
            }

            // Lecture de la base Miles 2
            file_miles = Global.DATABASE + @"miles2.lst";

            if (File.Exists(file_miles))
            {
                // Same two-pass count-then-fill read as for miles.lst, with the same nine-token
                // line layout.
                StreamReader SR = new StreamReader(file_miles);
                int k = 0;
                do
                {
                    string str = SR.ReadLine();
                    if (str == null) break;
                    if (str.Trim().Length == 0) continue;
                    k++;
                } while (true);
                SR.Close();
                SR.Dispose();
                miles2_nom = new string[k];
                miles2_AD = new string[k];
                miles2_DEC = new string[k];
                miles2_type = new string[k];
                miles2_magnitude = new string[k];

                char[] delimiterChars = { ' ', '\t' };
                SR = new StreamReader(file_miles);
                k = 0;
                do
                {
                    string str = SR.ReadLine();
                    if (str == null) break;
                    str = str.Trim();
                    if (str.Length == 0) continue;

                    string[] mots = str.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                    string nom = mots[0];
                    miles2_nom[k] = nom;
                    string a1 = mots[1];
                    string a2 = mots[2];
                    string a3 = mots[3];
                    miles2_AD[k] = a1 + ":" + a2 + ":" + a3;
                    a1 = mots[4];
                    a2 = mots[5];
                    a3 = mots[6];
                    miles2_DEC[k] = a1 + ":" + a2 + ":" + a3;
                    miles2_type[k] = mots[7];
                    miles2_magnitude[k] = mots[8];

                    string nn = nom + "  (" + mots[7] + ")";
                    comboMiles2.Items.Add(nn);
                    k++;
                } while (true);
                SR.Close();
                SR.Dispose();
                comboMiles2.SelectedIndex = 0;
                comboMiles2.Enabled = true;
                btnMiles2.Enabled = true;
            }
            else
            {
                // pas de fichier miles2.lst
                comboMiles2.Enabled = false;
                btnMiles2.Enabled = false;
                // pas fatal
            }

            // Lecture de la base CALSPEC
            string file_calspec = Global.DATABASE + @"calspec.lst";

            // Same two-pass read for calspec.lst, also needing nine tokens per line.
            if (File.Exists(file_calspec))
            {
                StreamReader SR = new StreamReader(file_calspec);
                int k = 0;
                do
                {
                    string str = SR.ReadLine();
                    if (str == null) break;
                    if (str.Trim().Length == 0) continue;
                    k++;
                } while (true);
                SR.Close();
                SR.Dispose();
                calspec_nom = new string[k];
                calspec_AD = new string[k];
                calspec_DEC = new string[k];
                calspec_type = new string[k];
                calspec_magnitude = new string[k];

                char[] delimiterChars = { ' ', '\t' };
                SR = new StreamReader(file_calspec);
                k = 0;
                do
                {
                    string str = SR.ReadLine();
                    if (str == null) break;
                    str = str.Trim();
                    if (str.Length == 0) continue;

                    string[] mots = str.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                    string nom = mots[0];
                    calspec_nom[k] = nom;
                    string a1 = mots[1];
                    string a2 = mots[2];
                    string a3 = mots[3];
                    calspec_AD[k] = a1 + ":" + a2 + ":" + a3;
                    a1 = mots[4];
                    a2 = mots[5];
                    a3 = mots[6];
                    calspec_DEC[k] = a1 + ":" + a2 + ":" + a3;
                    // Column 7 is stored as magnitude and column 8 as type, the reverse of the
                    // Miles files. The combo shows only the name.
                    calspec_magnitude[k] = mots[7];
                    calspec_type[k] = mots[8];
                    
                    string nn = nom;
                    comboCALSPEC.Items.Add(nn);
                    k++;
                } while (true);
                SR.Close();
                SR.Dispose();
                comboCALSPEC.SelectedIndex = 0;
                comboCALSPEC.Enabled = true;
                btnCALSPEC.Enabled = true;
            }
            else
            {
                // fichier de base CALSPEC absent
                comboCALSPEC.Enabled = false;
                btnCALSPEC.Enabled = false;
                // pas fatal
            }

            // Lecture de la base Elodie
            string file_mybase = Global.DATABASE + @"mybase\mybase.lst";
            // The list sits in the mybase subfolder and each line needs at least three tokens:
            // index, name, type. Only the index is kept; name and type go to the display text.
            if (File.Exists(file_mybase))
            {
                StreamReader SR = new StreamReader(file_mybase);
                int k = 0;
                do
                {
                    string str = SR.ReadLine();
                    if (str == null) break;
                    if (str.Trim().Length == 0) continue;
                    k++;
                } while (true);
                SR.Close();
                SR.Dispose();
                mybase_index = new string[k];

                char[] delimiterChars = { ' ', '\t' };
                SR = new StreamReader(file_mybase);
                k = 0;
                do
                {
                    string str = SR.ReadLine();
                    if (str == null) break;
                    str = str.Trim();
                    if (str.Length == 0) continue;
                    string[] mots = str.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                    mybase_index[k] = mots[0];
                    string nom = mots[1];
                    string type = mots[2];
                    // The display text uses a single space before the parenthesis, unlike the
                    // Miles combos.
                    string nn = nom + " (" + type + ")";
                    comboElodie.Items.Add(nn);
                    k++;
                } while (true);
                SR.Close();
                SR.Dispose();
                comboElodie.SelectedIndex = 0;
                comboElodie.Enabled = true;
                btnElodie.Enabled = true;
            }
            else
            {
                // fichier de base mybase absent
                comboElodie.Enabled = false;
                btnElodie.Enabled = false;
                // pas fatal
            }

            // Pickles
            if (!flag_data_base)
            {
                comboPickles.Items.AddRange(new object[] { "O5V", "O9V", "B0V", "B1V", "B3V", "B8V", "B9V", "A0V", "A2V", "A3V",
                    "A5V", "A7V", "F0V", "F2V", "F5V", "F8V", "G0V", "G2V", "G5V", "G8V", "K0V" });
                comboPickles.SelectedIndex = 7;
            }
            else
            {
                // With the flag true the list is the longer set, and btnPickles_Click builds the
                // path from db.pickles2[k] rather than from this text, so the two must stay in the
                // same order.
                comboPickles.Items.AddRange(new object[] { "A0I", "A0III", "A0IV", "A0V", "A2I", "A2V", "A3III", "A3V", "A5III",
                        "A5V", "A7III", "A7V", "B0I", "B0V", "B1I", "B1V", "B2II", "B2IV", "B3I", "B3III", "B3V", "B5I", "B5II",
                        "B5III", "B6IV", "B8I", "B8V", "B9III", "B9V", "F0I", "F0II", "F0III", "F0V", "F2II", "F2V", "F5I", "F5III",
                        "F5IV", "F5V", "F6V", "F8I", "F8IV", "F8V", "G0I", "G0III", "G0IV", "G0V", "G2I", "G2IV", "G2V", "G5I", "G5II",
                        "G5III", "G5IV", "G5V", "G8I", "G8III", "G8IV", "G8V", "K0III", "K0IV", "K0V", "K1III", "K1IV", "K2I", "K2III",
                        "K2V", "K3I", "K3III", "K3IV", "K3V", "K4I", "K4III", "K4V", "K5III", "K5V", "K7V", "M0III", "M0V", "M1III", "M1V",
                        "M2I", "M2III", "M2V", "M3II", "M3III", "M3V", "M4III", "M4V", "M5III", "M5V", "M6III", "M6V", "M7III", "M8III",
                        "M9III", "O5V", "O8III", "O9V" });
                comboPickles.SelectedIndex = 0;
            }
            comboPickles.Enabled = true;


            // NOA
            comboNOA.Items.AddRange(new object[] { "HD224926 (B6IV)", "HD225132 (B9IV)", "HD358 (B8V)", "HD886 (B2IV)", "HD3360 (B2IV)",
                    "HD11636 (A5V)", "HD18296 (B9III)", "HD27295 (B9IV)", "HD30614 (O9.5e)", "HD30739 (A0V)", "HD33904 (B9IV)", "HD34578 (A5II)",
                    "HD36861 (O8III)", "HD38899 (B9IV)", "HD39283 (A2V)", "HD40183 (A2V)", "HD47105 (A0IV)", "HD51309 (B3Ib)", "HD56986 (F0IV)",
                    "HD58946 (F0V)", "HD60179 (A0V)", "HD74280 (B3V)", "HD79469 (B9.5V)", "HD81937 (F0IV)", "HD87141 (F5V)", "HD87737 (A0Ib)",
                    "HD89254 (F2III)", "HD97603 (A4V)", "HD98991 (F5III)", "HD100889 (B9.5V)", "HD103287 (A0V)", "HD106591 (A3V)", "HD114330 (A0IV)",
                    "HD114642 (F5.5V)", "HD118098 (A3V)", "HD130109 (A0V)", "HD135742 (B8V)", "HD141003 (A3V)", "HD145502 (B2IV)", "HD149757 (O9V)",
                    "HD152614 (B8V)", "HD153808 (A0V)", "HD161056 (B1.5V)", "HD161868 (A0V)", "HD166014 (B9V)", "HD167771 (O7III)", "HD177724 (A0V)",
                    "HD177817 (B7V)", "HD184930 (B5III)", "HD193432 (B9IV)", "HD195810 (B6III)", "HD196867 (B9V)", "HD198001 (A1V)", "HD205637(B3V)",
                    "HD206165 (B3I)", "HD214923 (B8V)", "HD222439 (B9V)" });
            // These labels are for display only; btnNOA_Click maps the index to db.noa[k], so the
            // order must match that table.
            comboNOA.SelectedIndex = 0;
            comboNOA.Enabled = true;

            // UVES POP Library
            comboUVES.Items.AddRange(new object[] { "Aldebaran (K5III)", "Altair (A7V)", "Arcturus (K1.5III)", "Bellatrix (B2III)",
                    "Castor (A2V)", "Procyon (F5IV)", "Regulus (B7V)", "Rigel (B8Iab)" });
            // Display labels only; btnUVES_Click uses db.uves[k] at the same index.
            comboUVES.SelectedIndex = 0;
            comboUVES.Enabled = true;

            // This block runs last and sets Enabled for NOA, UVES, Elodie, Miles and Miles2 from
            // the flag alone, replacing the earlier per-file choices. CALSPEC and Pickles are left
            // as they were.
            if (!flag_data_base)
            {
                comboNOA.Enabled = false;
                btnNOA.Enabled = false;
                comboUVES.Enabled = false;
                btnUVES.Enabled = false;
                comboElodie.Enabled = false;
                btnElodie.Enabled = false;
                comboMiles.Enabled = false;
                btnMiles.Enabled = false;
                comboMiles2.Enabled = false;
                btnMiles2.Enabled = false;
            }
            else
            {
                comboNOA.Enabled = true;
                btnNOA.Enabled = true;
                comboUVES.Enabled = true;
                btnUVES.Enabled = true;
                comboElodie.Enabled = true;
                btnElodie.Enabled = true;
                comboMiles.Enabled = true;
                btnMiles.Enabled = true;
                comboMiles2.Enabled = true;
                btnMiles2.Enabled = true;
            }
        }

        //*****************************************************************************

        private void button1_Click(object sender, EventArgs e)
        {
            // The path is cleared so the caller sees "" after this button even if Nom had been set
            // before.
            chemin_fichier = "";
            Close();
        }

        //*****************************************************************************
        
        // Selection d'un fichier dans la base "Pickles"
        private void btnPickles_Click(object sender, EventArgs e)
        {
            // A new DataBase is built on each click, and its init methods fill only the table that
            // this branch uses.
            DataBase db = new DataBase();

            if (!m_flag_data_base)
            {
                // Selection dans une sous-base du catalogue "Pickles"
                db.init_pickles();

                // k indexes the built-in Pickles table directly; nl is that spectrum's row count.
                int k = comboPickles.SelectedIndex;
                int nl = db.pickles[k].GetLength(0);
                // The spectrum is written under WORKING_PATH using the trimmed combo text, so
                // choosing "A0V" gives WORKING_PATH + "P_A0V.dat".
                string fichier = Global.WORKING_PATH + "P_" + comboPickles.Text.Trim() + ".dat";

                FileIO f = new FileIO();
                // Each row has two columns, copied one to one from db.pickles[k] into the spectrum
                // to save.
                f.spectre = new double[nl, 2];
                for (int i = 0; i < nl; i++)
                {
                    f.spectre[i, 0] = db.pickles[k][i, 0];
                    f.spectre[i, 1] = db.pickles[k][i, 1];
                }
                // The returned path is the file just written here, not a library file.
                f.SauveSpectre(fichier, nl);

                chemin_fichier = fichier;
            }
            else
            {
                // Selection dans la base des fichiers spectraux Pickles

                db.init_pickles2();
                string chemin_acces = Global.DATABASE;

                int k = comboPickles.SelectedIndex;

                // No file is written in this branch; the path points at a ready-made "P_" file in
                // the DATABASE folder.
                chemin_fichier = chemin_acces + "P_" + db.pickles2[k] + ".dat";
            }
            Close();
        }

        //*****************************************************************************

        // Selection d'un fichier dans la base NOAO IRAF Standard Stars Library
        private void btnNOA_Click(object sender, EventArgs e)
        {
            DataBase db = new DataBase();
            db.init_noa();

            string chemin_acces = Global.DATABASE;

            int k = comboNOA.SelectedIndex;
            
            // There is no -1 check here; the constructor always preselects index 0 in this fixed,
            // non-empty list.
            chemin_fichier = chemin_acces + db.noa[k] + ".dat";
            Close();
        }

        //*****************************************************************************

        // Selection d'un fichier dans la base Elodie
        private void btnElodie_Click(object sender, EventArgs e)
        {
            string chemin_acces = Global.DATABASE;

            int k = comboElodie.SelectedIndex;
            // SelectedIndex is -1 when mybase.lst was absent and the combo is empty. The guard
            // returns "" instead of indexing mybase_index, which is null in that case.
            if (k == -1)
            {
                chemin_fichier = "";
            }
            else
            {
                string nomfich = mybase_index[k];
                // The first column of the chosen line forms the file name: an index "s001" gives
                // DATABASE + "mybase\s001.fits".
                chemin_fichier = chemin_acces + @"mybase\" + nomfich + ".fits";
            }
            Close();
        }

        //*****************************************************************************

        // Selection d'un fichier dans la base ESO UVES POP Library
        private void btnUVES_Click(object sender, EventArgs e)
        {
            DataBase db = new DataBase();
            db.init_uves();

            string chemin_acces = Global.DATABASE;

            int k = comboUVES.SelectedIndex;

            chemin_fichier = chemin_acces + db.uves[k] + ".dat";
            Close();
        }

        //*****************************************************************************

        // Selection d'un fichier dans la base  MILES
        // Spectral Library http://www.ucm.es/info/Astrof/miles/MILES_atlas.html
        private void btnMiles_Click(object sender, EventArgs e)
        {
            string chemin_acces = Global.DATABASE;

            int k = comboMiles.SelectedIndex;
            if (k == -1)
            {
                chemin_fichier = "";
            }
            else
            {
                string nomfich = miles_nom[k];
                // Uses the name column only: "HD1" gives DATABASE + "m_HD1.fit".
                chemin_fichier = chemin_acces + @"m_" + nomfich + ".fit";
            }
            Close();
        }

        //*****************************************************************************

        // Selection d'un fichier dans la base  MILES
        // Supplementary spectra file
        private void btnMiles2_Click(object sender, EventArgs e)
        {
            string chemin_acces = Global.DATABASE;

            int k = comboMiles2.SelectedIndex;
            if (k == -1)
            {
                chemin_fichier = "";
            }
            else
            {
                string nomfich = miles2_nom[k];
                // Miles2 uses the same folder and "m_" prefix as Miles, so a name present in both
                // lists resolves to the same file.
                chemin_fichier = chemin_acces + @"m_" + nomfich + ".fit";
            }
            Close();
        }

        //*****************************************************************************

        // Selection d'un fichier dans la base  CALSPEC 
        // Libraryhttp://www.stsci.edu/hst/observatory/crds/calspec.html
        private void btnCALSPEC_Click(object sender, EventArgs e)
        {
            string chemin_acces = Global.DATABASE;

            int k = comboCALSPEC.SelectedIndex;
            if (k == -1)
            {
                chemin_fichier = "";
            }
            else
            {
                string nomfich = calspec_nom[k];
                // CALSPEC files use the "c_" prefix: a name "X" gives DATABASE + "c_X.fit".
                chemin_fichier = chemin_acces + @"c_" + nomfich + ".fit";
            }
            Close();
        }

        //*****************************************************************************

        protected override void Dispose(bool disposing)
        {
            // components is only disposed when Dispose comes from code rather than a finalizer,
            // and only if a container was created.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //*****************************************************************************

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectDataBase));
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.btnMiles2 = new System.Windows.Forms.Button();
            this.comboMiles2 = new System.Windows.Forms.ComboBox();
            this.btnMiles = new System.Windows.Forms.Button();
            this.comboMiles = new System.Windows.Forms.ComboBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.btnElodie = new System.Windows.Forms.Button();
            this.comboElodie = new System.Windows.Forms.ComboBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.btnUVES = new System.Windows.Forms.Button();
            this.comboUVES = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnNOA = new System.Windows.Forms.Button();
            this.comboNOA = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnPickles = new System.Windows.Forms.Button();
            this.comboPickles = new System.Windows.Forms.ComboBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.btnCALSPEC = new System.Windows.Forms.Button();
            this.comboCALSPEC = new System.Windows.Forms.ComboBox();
            this.groupBox7.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.btnMiles2);
            this.groupBox7.Controls.Add(this.comboMiles2);
            this.groupBox7.Controls.Add(this.btnMiles);
            this.groupBox7.Controls.Add(this.comboMiles);
            resources.ApplyResources(this.groupBox7, "groupBox7");
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.TabStop = false;
            // 
            // btnMiles2
            // 
            resources.ApplyResources(this.btnMiles2, "btnMiles2");
            this.btnMiles2.Name = "btnMiles2";
            this.btnMiles2.UseVisualStyleBackColor = true;
            this.btnMiles2.Click += new System.EventHandler(this.btnMiles2_Click);
            // 
            // comboMiles2
            // 
            this.comboMiles2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboMiles2.FormattingEnabled = true;
            resources.ApplyResources(this.comboMiles2, "comboMiles2");
            this.comboMiles2.Name = "comboMiles2";
            // 
            // btnMiles
            // 
            resources.ApplyResources(this.btnMiles, "btnMiles");
            this.btnMiles.Name = "btnMiles";
            this.btnMiles.UseVisualStyleBackColor = true;
            this.btnMiles.Click += new System.EventHandler(this.btnMiles_Click);
            // 
            // comboMiles
            // 
            this.comboMiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboMiles.FormattingEnabled = true;
            resources.ApplyResources(this.comboMiles, "comboMiles");
            this.comboMiles.Name = "comboMiles";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.btnElodie);
            this.groupBox5.Controls.Add(this.comboElodie);
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // btnElodie
            // 
            resources.ApplyResources(this.btnElodie, "btnElodie");
            this.btnElodie.Name = "btnElodie";
            this.btnElodie.UseVisualStyleBackColor = true;
            this.btnElodie.Click += new System.EventHandler(this.btnElodie_Click);
            // 
            // comboElodie
            // 
            this.comboElodie.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboElodie.FormattingEnabled = true;
            resources.ApplyResources(this.comboElodie, "comboElodie");
            this.comboElodie.Name = "comboElodie";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.btnUVES);
            this.groupBox4.Controls.Add(this.comboUVES);
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // btnUVES
            // 
            resources.ApplyResources(this.btnUVES, "btnUVES");
            this.btnUVES.Name = "btnUVES";
            this.btnUVES.UseVisualStyleBackColor = true;
            this.btnUVES.Click += new System.EventHandler(this.btnUVES_Click);
            // 
            // comboUVES
            // 
            this.comboUVES.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboUVES.FormattingEnabled = true;
            resources.ApplyResources(this.comboUVES, "comboUVES");
            this.comboUVES.Name = "comboUVES";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnNOA);
            this.groupBox2.Controls.Add(this.comboNOA);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // btnNOA
            // 
            resources.ApplyResources(this.btnNOA, "btnNOA");
            this.btnNOA.Name = "btnNOA";
            this.btnNOA.UseVisualStyleBackColor = true;
            this.btnNOA.Click += new System.EventHandler(this.btnNOA_Click);
            // 
            // comboNOA
            // 
            this.comboNOA.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboNOA.FormattingEnabled = true;
            resources.ApplyResources(this.comboNOA, "comboNOA");
            this.comboNOA.Name = "comboNOA";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnPickles);
            this.groupBox1.Controls.Add(this.comboPickles);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // btnPickles
            // 
            resources.ApplyResources(this.btnPickles, "btnPickles");
            this.btnPickles.Name = "btnPickles";
            this.btnPickles.UseVisualStyleBackColor = true;
            this.btnPickles.Click += new System.EventHandler(this.btnPickles_Click);
            // 
            // comboPickles
            // 
            this.comboPickles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboPickles.FormattingEnabled = true;
            resources.ApplyResources(this.comboPickles, "comboPickles");
            this.comboPickles.Name = "comboPickles";
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.btnCALSPEC);
            this.groupBox6.Controls.Add(this.comboCALSPEC);
            resources.ApplyResources(this.groupBox6, "groupBox6");
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.TabStop = false;
            // 
            // btnCALSPEC
            // 
            resources.ApplyResources(this.btnCALSPEC, "btnCALSPEC");
            this.btnCALSPEC.Name = "btnCALSPEC";
            this.btnCALSPEC.UseVisualStyleBackColor = true;
            this.btnCALSPEC.Click += new System.EventHandler(this.btnCALSPEC_Click);
            // 
            // comboCALSPEC
            // 
            this.comboCALSPEC.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboCALSPEC.FormattingEnabled = true;
            resources.ApplyResources(this.comboCALSPEC, "comboCALSPEC");
            this.comboCALSPEC.Name = "comboCALSPEC";
            // 
            // SelectDataBase
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.groupBox7);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectDataBase";
            this.groupBox7.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
