/*
 * Builds a dialog that lists reference spectra from several bases and asks the owning Form1 to
 * load the chosen one. Each base gets a drop-down and an Afficher button on one row: NOA, ELODIE
 * and UVES are filled from a DataBase object and load by position, MILES, CALSPEC and MYBASE are
 * filled from .lst files and load by name, and pickles is filled by flag_NOA. The Fermer button
 * and the window cross both go through the owner's Fermer_DataBase.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace dalsavan
{
    // Affichage d'un spectre des bases de donnees dans le profil courant (frm_display_database)
    public class DisplayDataBase : System.Windows.Forms.Form
    {
        private ComboBox comboPickles, comboNOA, comboElodie, comboUVES, comboMiles, comboCALSPEC, comboMyBase;
        private Button btnNOA, btnElodie, btnUVES;

        // flag_data_base : la base complete est presente (hd74280.dat)
        public DisplayDataBase(bool flag_data_base)
        {
            DataBase db = new DataBase();
            // Two pairs per row: a base's combo takes the left pair and its unlabelled button the
            // right one, so each base fills exactly one row.
            DialogTable t = new DialogTable(2);

            comboPickles = Combo(t, "pickles");
            // The pickles list is still empty here, so nothing is selected yet; the flag_NOA
            // assignment below fills it and selects its first entry.
            Afficher(t, "pickles", comboPickles);

            comboNOA = Combo(t, "NOA");
            db.init_noa();
            comboNOA.Items.AddRange(db.noa);
            btnNOA = Afficher(t, "NOA", comboNOA);

            comboElodie = Combo(t, "ELODIE");
            db.init_elodie();
            comboElodie.Items.AddRange(db.elodie);
            btnElodie = Afficher(t, "ELODIE", comboElodie);

            comboUVES = Combo(t, "UVES");
            db.init_uves();
            comboUVES.Items.AddRange(db.uves);
            btnUVES = Afficher(t, "UVES", comboUVES);

            comboMiles = Combo(t, "MILES");
            // The list file name is appended to Global.DATABASE with no separator added.
            Noms(Global.DATABASE + "miles.lst", comboMiles);
            AfficherNom(t, "MILES", comboMiles);

            comboCALSPEC = Combo(t, "CALSPEC");
            Noms(Global.DATABASE + "calspec.lst", comboCALSPEC);
            AfficherNom(t, "CALSPEC", comboCALSPEC);

            comboMyBase = Combo(t, "MYBASE");
            Noms(Global.DATABASE + "mybase\\mybase.lst", comboMyBase);
            AfficherNom(t, "MYBASE", comboMyBase);

            // These five buttons exactly fill one button row, and each asks for entry 0 of a named
            // spectrum.
            t.Button("SUN", delegate { ((Form1)this.Owner).ChargeDataBase("SUN", 0); });
            t.Button("VEGA", delegate { ((Form1)this.Owner).ChargeDataBase("VEGA", 0); });
            t.Button("TELLURIQUES", delegate { ((Form1)this.Owner).ChargeDataBase("TELLURIQUES", 0); });
            t.Button("TELLURIQUES2", delegate { ((Form1)this.Owner).ChargeDataBase("TELLURIQUES2", 0); });
            t.Button("Fermer", delegate { ((Form1)this.Owner).Fermer_DataBase(); });
            // Must come after every combo and button exists, since the setter touches comboPickles
            // and the NOA, ELODIE and UVES controls.
            flag_NOA = flag_data_base;
            t.Place(this, "Database");
            DialogTable.OnCross(this, delegate { ((Form1)this.Owner).Fermer_DataBase(); });
        }

        private ComboBox Combo(DialogTable t, string caption)
        {
            ComboBox c = new ComboBox();
            c.DropDownStyle = ComboBoxStyle.DropDownList;
            c.Width = 180;
            return t.Add(caption, c);
        }

        // bouton qui charge le spectre numero SelectedIndex de la base
        private Button Afficher(DialogTable t, string database, ComboBox c)
        {
            if (c.Items.Count > 0) c.SelectedIndex = 0;
            Button b = new Button();
            b.Text = "Afficher";
            // The index guard skips the load when the list is empty and nothing is selected.
            b.Click += delegate { if (c.SelectedIndex >= 0) ((Form1)this.Owner).ChargeDataBase(database, c.SelectedIndex); };
            return t.Add("", b);
        }

        // bouton qui charge le spectre de nom choisi dans la base
        private Button AfficherNom(DialogTable t, string database, ComboBox c)
        {
            if (c.Items.Count > 0) c.SelectedIndex = 0;
            Button b = new Button();
            b.Text = "Afficher";
            // With the drop-down list style, Text is the selected entry, so the owner receives the
            // spectrum name rather than its position.
            b.Click += delegate { if (c.SelectedIndex >= 0) ((Form1)this.Owner).ChargeDataBase(database, c.Text); };
            return t.Add("", b);
        }

        // premier mot de chaque ligne d'un fichier .lst de la base
        private void Noms(string file, ComboBox c)
        {
            // A missing file leaves the combo empty, and its button then does nothing.
            if (!File.Exists(file)) return;
            char[] delimiterChars = { ' ', '\t' };
            foreach (string line in File.ReadAllLines(file))
            {
                string[] mots = line.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                // Blank lines give no words and are skipped; a line "name col2 col3" adds only
                // "name", and a repeated name is added again.
                if (mots.Length > 0) c.Items.Add(mots[0]);
            }
        }

        // base NOA, ELODIE, UVES disponibles ; pickles : fichiers P_*.dat de la base, sinon spectres integres
        public bool flag_NOA
        {
            get { return comboNOA.Enabled; }
            set
            {
                DataBase db = new DataBase();
                db.init_pickles2();
                comboPickles.Items.Clear();
                // Each set rebuilds the pickles list from a fresh DataBase; selecting index 0
                // requires the chosen list to be non-empty, otherwise it throws.
                comboPickles.Items.AddRange(value ? db.pickles2 : db.pickles_type);
                comboPickles.SelectedIndex = 0;
                // The getter reflects comboNOA only; the pickles combo stays enabled either way.
                comboNOA.Enabled = btnNOA.Enabled = value;
                comboElodie.Enabled = btnElodie.Enabled = value;
                comboUVES.Enabled = btnUVES.Enabled = value;
            }
        }
    }
}
