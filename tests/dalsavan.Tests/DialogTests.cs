/*
 * Drives the main window's profile and image tabs through their own controls. Loaded writes a
 * 200-point synthetic spectrum with FileIO.SauveSpectre and loads it with the profile tab's Load
 * button; ImageLoaded does the same for a 20 x 10 FITS image on the image tab. Each fact then
 * opens one dialog by its main window button, sets its properties or text boxes, presses its
 * buttons by caption, and reads profil_courant or a header back through the window's accessors.
 * Open and Close also check the main window while a dialog is up: the opening button turns red and
 * btnSaveProfil is disabled, and both are restored on closing. Each fact builds its own MainWindow
 * and folder and disposes the window at the end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

// the tests drive WinForms windows, which Mono's WinForms and libgdiplus do not bear from parallel threads
namespace dalsavan.Tests
{
    // The profile tab's dialogs, each opened by its button of the main window, working on the loaded profile.
    public class DialogTests
    {
        /// <summary>
        /// Sample count. At 1 A a sample from 6500, sample i is at 6500 + i, up to 6699.
        /// </summary>
        const int N = 200;

        // a spectrum 6500..6699 A (1 A a pixel): continuum 100 + a slope, an emission line at 6550, an absorption at 6620
        static double Flux(int i)
        {
            double l = 6500 + i;
            // With 8 = 2 * 2^2 both lines have a sigma of 2 A. At i = 50 (6550) the flux is 100 +
            // 5 + 50 = 155. At i = 120 (6620) it is 100 + 12 - 40 = 72.
            return 100 + 0.1 * i + 50 * Math.Exp(-(l - 6550) * (l - 6550) / 8.0) - 40 * Math.Exp(-(l - 6620) * (l - 6620) / 8.0);
        }

        // the spectrum written as .dat by the program's writer and loaded with the Load button of the profile tab
        static MainWindow Loaded(out string dir)
        {
            dir = MainWindow.NewFolder();
            var f = new FileIO { spectre = new double[N, 2] };
            // Column 0 holds the wavelength and column 1 the flux; SauveSpectre is given N, the
            // number of rows to write.
            for (int i = 0; i < N; i++) { f.spectre[i, 0] = 6500 + i; f.spectre[i, 1] = Flux(i); }
            f.SauveSpectre(dir + "star.dat", N);
            var w = new MainWindow();
            ShowTab(w, "Profil");
            // The folder, the name without extension and radio_DAT together pick star.dat for the
            // Load button.
            w.Text("txtPath", dir);
            w.Text("txtLoadNameNorm", "star");
            w.Check("radio_DAT");
            w.Click("btnLoadNorm");
            // The load must keep every one of the N samples.
            Assert.Equal(N, Profil(w).GetLength(0));
            // the profile is valid once drawn: with the cuts at their first-start value (0, 0) it is drawn in automatic cuts
            w.Check("chkSeuilAuto2");
            w.Get<PictureBox>("picPlot3").Refresh();
            // Refresh paints the plot, and the private m_profil_valide flag of Form1 must then be
            // set before the window is handed to a test.
            Assert.True((bool)typeof(Form1).GetField("m_profil_valide", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(w.Form));
            return w;
        }

        // a button is clicked only on the page shown
        static void ShowTab(MainWindow w, string page)
        {
            w.Get<TabControl>("tabControl1").SelectedTab = w.Get<TabPage>(page);
            // DoEvents lets the tab change be processed before any button on it is clicked.
            Application.DoEvents();
        }

        /// <summary>
        /// Rows are samples: column 0 holds the wavelength and column 1 the flux, as every test
        /// here reads them.
        /// </summary>
        static double[,] Profil(MainWindow w) { return w.Get<double[,]>("profil_courant"); }

        /// <summary>
        /// Depth-first search through nested controls for a Button whose caption matches exactly.
        /// It returns the first match, or null, which makes the following PerformClick throw and
        /// fail the test.
        /// </summary>
        static Button ButtonOf(Control c, string text)
        {
            foreach (Control x in c.Controls)
            {
                if (x is Button b && b.Text == text) return b;
                var r = ButtonOf(x, text);
                if (r != null) return r;
            }
            return null;
        }

        static T Field<T>(object o, string name)
        {
            // GetField on the runtime type without FlattenHierarchy finds only fields declared on
            // that type; an unknown name gives null and the call throws.
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        // opens the dialog by its main window button
        static T Open<T>(MainWindow w, string button, string field) where T : Form
        {
            w.Click(button);
            var d = w.Get<T>(field);
            // The dialog must be shown, its button marked red, and saving the profile blocked
            // while it is open.
            Assert.True(d.Visible);
            Assert.Equal(Color.Red, w.Get<Button>(button).ForeColor);
            Assert.False(w.Get<Button>("btnSaveProfil").Enabled);
            return d;
        }

        // the dialog's button hides it and gives the main window its buttons back
        static void Close(MainWindow w, Form d, string text, string button)
        {
            // The dialog's own button is what hides it, and DoEvents lets the main window process
            // the change before the checks.
            ButtonOf(d, text).PerformClick();
            Application.DoEvents();
            Assert.False(d.Visible);
            Assert.Equal(Color.Black, w.Get<Button>(button).ForeColor);
            Assert.True(w.Get<Button>("btnSaveProfil").Enabled);
        }

        // double click on the profile at the pixels x1 then x2 (the profile is drawn at one pixel a point)
        static void Select(MainWindow w, int x1, int x2)
        {
            var pic = w.Get<PictureBox>("picPlot3");
            foreach (int x in new[] { x1, x2 })
            {
                // The handler is called with EventArgs.Empty, which carries no position, so the
                // real cursor is moved over the plot first and DoEvents lets the move register. At
                // one pixel a point, x = 40 and x = 60 are samples 6540 and 6560, around the
                // emission at 6550.
                Cursor.Position = pic.PointToScreen(new Point(x, 10));
                Application.DoEvents();
                w.Call("picPlot3_DoubleClick", pic, EventArgs.Empty);
            }
        }

        [Fact]
        public void MainWindowShowsItsTabsWithCaptionedControls()
        {
            using (var w = new MainWindow())
            {
                var tabs = w.Get<TabControl>("tabControl1");
                // At least seven tabs, each with a caption.
                Assert.True(tabs.TabPages.Count >= 7);
                foreach (TabPage p in tabs.TabPages) Assert.False(string.IsNullOrEmpty(p.Text));
                Assert.Equal("Lin In", w.Text("label190"));
                Assert.Equal("Cosme Resultat", w.Text("label342"));
                Assert.Equal("Permut", w.Text("groupBox17"));
                Assert.Equal("Commande", w.Text("tabPage13"));
                // no label, box or page shows a bare designer name, but the unused test box (groupBox13)
                var bare = new Regex(@"^(label|lbl|groupBox|tabPage)\d+$");
                var skip = w.Get<GroupBox>("groupBox13");
                // Scans every non-public instance field of Form1 that holds a Label, GroupBox or
                // TabPage. Only controls placed directly inside groupBox13 are skipped.
                foreach (var f in typeof(Form1).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    if (!(f.GetValue(w.Form) is Control c) || !(c is Label || c is GroupBox || c is TabPage)) continue;
                    if (c.Parent == skip) continue;
                    Assert.False(bare.IsMatch(c.Text), f.Name + " shows " + c.Text);
                }
            }
        }

        [Fact]
        public void CropKeepsTheRangeTyped()
        {
            using (var w = Loaded(out _))
            {
                var d = Open<Decouper>(w, "btn_Decouper", "frm_decouper");
                // On the 1 A grid the bounds 6540.5 and 6560.5 keep exactly the samples inside
                // them: 6541 through 6560.
                d.W1 = 6540.5; d.W2 = 6560.5;
                ButtonOf(d, "Découper").PerformClick();
                var p = Profil(w);
                Assert.Equal(6541.0, p[0, 0]);
                Assert.Equal(6560.0, p[p.GetLength(0) - 1, 0]);
                Close(w, d, "Fermer", "btn_Decouper");
            }
        }

        [Fact]
        public void NormaliseBetweenTwoWavelengthsGivesUnitMean()
        {
            using (var w = Loaded(out _))
            {
                var d = Open<Normalisation2>(w, "btn_Normalisation2", "frm_normalise2");
                d.Lambda1 = 6600; d.Lambda2 = 6610;
                ButtonOf(d, "Normaliser").PerformClick();
                var p = Profil(w);
                double s = 0;
                // 6600..6610 are indices 100..110, 11 samples, whose mean must be 1 within two
                // decimals. Closing the dialog then leaves 6600 in Normalise_Lambda1.
                for (int i = 100; i <= 110; i++) s += p[i, 1];
                Assert.Equal(1.0, s / 11, 2);
                Close(w, d, "Fermer", "btn_Normalisation2");
                Assert.Equal(6600.0, (double)w.Get<object>("Normalise_Lambda1"));
            }
        }

        [Fact]
        public void GaussFilterLowersTheLinePeak()
        {
            using (var w = Loaded(out _))
            {
                var d = Open<FiltrageGauss>(w, "btn_Filtrage", "frm_gauss");
                // A sigma of 3 on the emission of sigma 2 and height 50 widens it to about 3.6 and
                // lowers the peak by roughly 22. The range Flux(50) - 40 .. Flux(50) - 5 takes
                // that. After Fermer, profil_courant_copie must hold the filtered value.
                Field<TextBox>(d, "txtSigma").Text = "3";
                ButtonOf(d, "Filtrer").PerformClick();
                Assert.InRange(Profil(w)[50, 1], Flux(50) - 40, Flux(50) - 5);
                Close(w, d, "Fermer", "btn_Filtrage");
                Assert.Equal(Profil(w)[50, 1], w.Get<double[,]>("profil_courant_copie")[50, 1]);
            }
        }

        [Fact]
        public void ShiftMovesTheProfileAndCancelRestoresIt()
        {
            using (var w = Loaded(out _))
            {
                var d = Open<Shift>(w, "btn_Shift", "frm_shift");
                // Shifting by 10 moves the line away from sample 50. Annuler must bring back the
                // loaded flux there within 3 decimals.
                Field<TextBox>(d, "txtShift").Text = "10";
                ButtonOf(d, "Décaler").PerformClick();
                var p = Profil(w);
                Assert.NotEqual(Flux(50), p[50, 1], 3);
                Close(w, d, "Annuler", "btn_Shift");
                Assert.Equal(Flux(50), Profil(w)[50, 1], 3);
            }
        }

        [Fact]
        public void ArithmeticMultipliesByTheConstant()
        {
            using (var w = Loaded(out _))
            {
                var d = Open<Arithmetique>(w, "btn_Math", "frm_math");
                // The value typed goes through the text box, and "x cst" multiplies every flux by
                // it: sample 10 becomes 2 * Flux(10).
                Field<TextBox>(d, "txtValeur").Text = "2";
                ButtonOf(d, "x cst").PerformClick();
                Assert.Equal(2 * Flux(10), Profil(w)[10, 1], 3);
                Close(w, d, "Fermer", "btn_Math");
            }
        }

        // the polynomial typed in the dialog (lambda = A0 + A1.x) gives the profile its wavelengths
        [Fact]
        public void DispersionPolynomialCalibratesTheProfile()
        {
            using (var w = Loaded(out _))
            {
                var d = Open<Dispersion>(w, "btn_Dispersion", "frm_dispersion");
                // lambda = 4000 + 2x over 200 pixels gives 4000..4398 with x from 0, or 4002..4400
                // with x from 1; both fit the ranges checked.
                d.A0 = 4000; d.A1 = 2; d.A2 = 0; d.A3 = 0; d.A4 = 0;
                ButtonOf(d, "Appliquer").PerformClick();
                var p = Profil(w);
                Assert.InRange(p[0, 0], 3995, 4005);
                Assert.InRange(p[p.GetLength(0) - 1, 0], 4390, 4410);
                Close(w, d, "Fermer", "btn_Dispersion");
            }
        }

        // a line picked on the profile (two double clicks around it) fills the next line's position
        [Fact]
        public void DispersionLinePickedOnTheProfile()
        {
            using (var w = Loaded(out _))
            {
                var d = Open<Dispersion>(w, "btn_Dispersion", "frm_dispersion");
                // Clicks at 40 and 60 bracket the emission at pixel 50, which must land in Pos1
                // and tick the second line's check box.
                Select(w, 40, 60);
                Assert.InRange(d.Pos1, 49.5, 50.5);
                Assert.True(d.CheckLine2);
                Close(w, d, "Fermer", "btn_Dispersion");
            }
        }

        [Fact]
        public void FwhmMeasuresTheLineSelected()
        {
            using (var w = Loaded(out _))
            {
                var d = Open<Fwhm>(w, "btn_FWHM", "frm_fwhm");
                Select(w, 40, 60);
                // The position is read in wavelength, 6550. With sigma 2 the FWHM is about 4.71.
                // SUM must equal the plain sum of Flux over the 21 samples 40..60.
                Assert.InRange(d.Position, 6549.5, 6550.5);
                Assert.InRange(d.FWHM, 4.0, 5.5);   // 2.355 * 2
                Assert.Equal(Enumerable.Range(40, 21).Sum(i => Flux(i)), d.SUM, 6);   // both ends included
                Close(w, d, "Fermer", "btn_FWHM");
            }
        }

        [Fact]
        public void ContinuumFitThenNormaliseGivesAFlatProfile()
        {
            using (var w = Loaded(out string dir))
            {
                var d = Open<Normalisation>(w, "btn_Normalisation", "frm_normalise");
                // chemin must lie in the working folder, since Lisser writes its fit there as
                // @fit.dat. After Normaliser and OK, sample 180 (6680, far from both lines) must
                // be 1 to one decimal.
                Assert.StartsWith(dir, d.chemin);
                ButtonOf(d, "Lisser").PerformClick();
                Assert.True(File.Exists(dir + "@fit.dat"));
                ButtonOf(d, "Normaliser").PerformClick();
                Close(w, d, "OK", "btn_Normalisation");
                Assert.Equal(1.0, Profil(w)[180, 1], 1);
            }
        }

        [Fact]
        public void TelluricCorrectionKeptByOk()
        {
            using (var w = Loaded(out _))
            {
                var d = Open<RemoveH2O>(w, "btn_H2O", "frm_H2O");
                // The three search limits are set to 1 before Calculer. profil_ratio is cloned so
                // the comparison below uses its values as they were before OK.
                d.FWHM_MAX = 1; d.INTENSITE_MAX = 1; d.DECALAGE_STEP_MAX = 1;
                ButtonOf(d, "Calculer").PerformClick();
                var ratio = (double[,])w.Get<double[,]>("profil_ratio").Clone();
                Close(w, d, "OK", "btn_H2O");
                var p = Profil(w);
                for (int i = 0; i < N; i++) Assert.Equal(ratio[i, 1], p[i, 1]);
                // OK must copy the ratio into the profile sample by sample, and at least one
                // sample must differ from the loaded flux by more than 1e-3.
                Assert.Contains(Enumerable.Range(0, N), i => Math.Abs(p[i, 1] - Flux(i)) > 1e-3);
            }
        }

        // the ratio of the profile to a spectrum named in the dialog
        [Fact]
        public void RatioWithAnotherSpectrumKeptByOk()
        {
            using (var w = Loaded(out string dir))
            {
                var f = new FileIO { spectre = new double[N, 2] };
                // The reference is Flux / 4, so profile over reference is 4 at every sample; index
                // 100 (6600) is the one checked.
                for (int i = 0; i < N; i++) { f.spectre[i, 0] = 6500 + i; f.spectre[i, 1] = Flux(i) / 4; }
                f.SauveSpectre(dir + "ref.dat", N);
                var d = Open<MakeRatio>(w, "btn_Ratio", "frm_ratio");
                Field<TextBox>(d, "txtNom").Text = "ref";
                // The bounds cover the whole 6500..6699 range, with no shift. After OK the name
                // "ref" must be kept in NomRatio.
                Field<TextBox>(d, "txtBorneInf").Text = "6500";
                Field<TextBox>(d, "txtBorneSup").Text = "6699";
                Field<TextBox>(d, "txtShift").Text = "0";
                Field<CheckBox>(d, "chkFormat").Checked = false;
                d.CheckRatio = true;
                ButtonOf(d, "Calculer").PerformClick();
                Close(w, d, "OK", "btn_Ratio");
                Assert.Equal(4.0, Profil(w)[100, 1], 2);
                Assert.Equal("ref", w.Get<string>("NomRatio"));
            }
        }

        [Fact]
        public void EditedValueGoesBackToTheProfile()
        {
            using (var w = Loaded(out _))
            {
                // btn_Editer opens the grid, one row per sample, on its first click. The second
                // click writes the edited cells back, so row 5, cell 1 becomes the flux of sample
                // 5.
                w.Click("btn_Editer");
                var d = w.Get<Editer>("frm_editer");
                Assert.True(d.Visible);
                var grid = Field<DataGridView>(d, "grid");
                Assert.Equal(N, grid.Rows.Count);
                grid.Rows[5].Cells[1].Value = 1234.0;
                w.Click("btn_Editer");
                Assert.Equal(1234.0, Profil(w)[5, 1]);
                Assert.True(w.Get<Button>("btnSaveProfil").Enabled);
            }
        }

        // the header window's fields are read back into the profile's header
        [Fact]
        public void HeaderEditedInItsWindow()
        {
            using (var w = Loaded(out _))
            {
                w.Click("btn_header");
                var d = w.Get<DisplayHeaderFits>("frm_header");
                Assert.True(d.Visible);
                Field<TextBox>(d, "txtOBJNAME").Text = "gam Cas";
                ButtonOf(d, "Fermer").PerformClick();
                Assert.False(d.Visible);
                // Fermer only hides the header window. Get_Header_Dialog, called by reflection, is
                // what copies its text boxes into header_courant.
                w.Call("Get_Header_Dialog");
                Assert.Equal("gam Cas", ((FITS)w.Get<object>("header_courant")).objname);
            }
        }

        // a small FITS image written by the program's writer and loaded with the Load button of the image tab
        static MainWindow ImageLoaded(out string dir)
        {
            dir = MainWindow.NewFolder();
            // Every pixel holds its own index, so pic[57] = 57 identifies the same image after a
            // round trip.
            var img = new IMAGE { imax = 20, jmax = 10, pic = new int[200], sh = 100 };
            for (int i = 0; i < 200; i++) img.pic[i] = i;
            var h = new FITS_2D
            {
                naxis = 2, naxis1 = 20, naxis2 = 10, bitpix = 32, bscale = 1, date_obs = "", date_end = "", objname = "", observer = "",
                telescop = "", swcreate = "", sitename = "", sitelong = "", sitelat = "", siteelev = "", comment1 = "", comment2 = "",
            };
            Assert.True(new FileIO().writeFits32(dir + "img" + Global.FITS, img, h));
            var w = new MainWindow();
            ShowTab(w, "Visualisation");
            w.Text("txtPath", dir);
            w.Text("txtLoadName", "img");
            w.Click("btnLoad");
            return w;
        }

        // the 2D header window opens once an image is loaded; closing it reads its fields into the image header
        [Fact]
        public void Header2DEditedInItsWindow()
        {
            using (var w = ImageLoaded(out _))
            {
                // The 2D header window must show the loaded width of 20 in NAXIS1. Its Fermer
                // writes the typed object name into header_2D_courant.
                w.Click("btn_header_2D");
                var d = w.Get<DisplayHeader2D>("frm_header_2D");
                Assert.True(d.Visible);
                Assert.Equal(20, d.NAXIS1);
                Field<TextBox>(d, "txtOBJNAME").Text = "M 57";
                ButtonOf(d, "Fermer").PerformClick();
                Assert.False(d.Visible);
                Assert.Equal("M 57", ((FITS_2D)w.Get<object>("header_2D_courant")).objname);
            }
        }

        // the name typed in the save window is the FITS file written
        [Fact]
        public void ImageSavedUnderTheNameTyped()
        {
            using (var w = ImageLoaded(out string dir))
            {
                // The timer ticks every 50 ms on the UI thread, through the message loop, so it
                // can act while the window opened by btnSaveImage is showing. It stops itself
                // before typing the name and pressing OK, so that is done once.
                var t = new Timer { Interval = 50 };
                t.Tick += (s, e) =>
                {
                    var f = Application.OpenForms.OfType<SaveImage>().FirstOrDefault(x => x.Visible);
                    if (f == null) return;
                    t.Stop();
                    f.Nom = "copie";
                    ButtonOf(f, "OK").PerformClick();
                };
                t.Start();
                w.Click("btnSaveImage");
                var img = new IMAGE();
                var h = new FITS_2D();
                // copie must load back with the width of 20 and pixel 57 equal to 57, the image
                // written by ImageLoaded.
                Assert.True(new FileIO().LoadImage(dir + "copie" + Global.FITS, ref img, ref h));
                Assert.Equal(20, img.imax);
                Assert.Equal(57, img.pic[57]);
            }
        }

        // the instrumental response: the profile divided by the reference spectrum named in the dialog
        [Fact]
        public void ResponseToAReferenceKeptByOk()
        {
            using (var w = Loaded(out string dir))
            {
                var f = new FileIO { spectre = new double[N, 2] };
                // The reference is twice the profile, so the response, profile divided by
                // reference, is 0.5 at sample 100 (6600).
                for (int i = 0; i < N; i++) { f.spectre[i, 0] = 6500 + i; f.spectre[i, 1] = Flux(i) * 2; }
                f.SauveSpectre(dir + "ref.dat", N);
                var d = Open<MakeReponse>(w, "btn_Reponse", "frm_reponse");
                Field<TextBox>(d, "txtNom").Text = "ref";
                Field<CheckBox>(d, "chkFormat").Checked = false;
                ButtonOf(d, "Calculer").PerformClick();
                Close(w, d, "OK", "btn_Reponse");
                Assert.Equal(0.5, Profil(w)[100, 1], 2);
            }
        }
    }
}
