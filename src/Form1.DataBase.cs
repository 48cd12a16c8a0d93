/*
 * Loads a reference spectrum from the catalogue folder Global.DATABASE into the form's current
 * profile, and also holds button handlers for resampling, coordinate lookup, Star Analyser series
 * processing, noise addition, image saving and cosmetic correction. Both ChargeDataBase overloads
 * read a file (or a built-in table), copy it into profil_courant and its two copies, reset the
 * plot scale, scrollbar and zoom, fill the header dialog, then switch to the Profil tab and enable
 * the profile tools. The handlers share the working folder typed in txtPath, which must end with a
 * backslash before file names are appended.
 */
#pragma warning disable 1591

namespace dalsavan
{
    using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;   // Usage des "expressions regulieres"
using System.Drawing.Drawing2D;

public partial class Form1 : System.Windows.Forms.Form
{

    /// <summary>
    /// Selects the catalogue by the exact string in database and the entry by index, which is an
    /// index into that catalogue's name table (or built-in array for Pickles); an unknown database
    /// string loads nothing but still falls through to the tab switch and button enabling at the
    /// end.
    /// </summary>
    public void ChargeDataBase(string database, int index)
    {
        int n = 0;
        DataBase db = new DataBase();
        // A new empty path is made before any load is tried, so the previous normalisation drawing
        // is dropped even when the load later fails and the method returns early.
        gplotNorm = new GraphicsPath();

        // The Pickles catalogue has two sources: when the marker file hd74280.dat is present the
        // spectra are read from per-star files, otherwise they come from arrays compiled into
        // DataBase.
        if (database == "pickles")
        {
            // Fichier contenant hd74280 en 32bits float : c'est cette version qu'il faut charger
            if (File.Exists(Global.DATABASE + "hd74280.dat"))
            {

                FileIO fit = new FileIO();

                db.init_pickles2();
                n = 0;
                // File names are built as "P_" plus the name at position index in pickles2, plus
                // ".dat", all inside the catalogue folder.
                string nom = Global.DATABASE + "P_" + db.pickles2[index] + ".dat";
                Clear_Header_Profil();
                // A non-zero return code means the load failed; the method then returns before
                // touching the profile arrays, so the previous spectrum stays in memory while its
                // header has already been cleared.
                if (fit.ChargeSpectre(nom, 2, ref n) != 0)
                    return;

                // Column 0 holds the wavelength and column 1 the flux; profil_courant_copie keeps
                // both columns and profil_courant_copie2 keeps the flux alone, all sized to
                // exactly n points.
                profil_courant = new double[n, 2];
                profil_courant_copie = new double[n, 2];
                profil_courant_copie2 = new double[n];
                // The water-vapour and ratio profiles are reset to empty arrays so that results
                // computed on an earlier spectrum are not drawn over the new one.
                profil_H2O = new double[0, 0];
                profil_ratio = new double[0, 0];
                m_profilWidth = n;

                // The three arrays are filled with the same values, so later processing can change
                // profil_courant while the copies keep the spectrum as loaded.
                for (int i = 0; i < n; i++)
                {
                    profil_courant[i, 0] = fit.spectre[i, 0];
                    profil_courant[i, 1] = fit.spectre[i, 1];
                    profil_courant_copie[i, 0] = fit.spectre[i, 0];
                    profil_courant_copie[i, 1] = fit.spectre[i, 1];
                    profil_courant_copie2[i] = fit.spectre[i, 1];
                }

                // The scale maps points to panel pixels and is capped at 1, so a spectrum is never
                // stretched; for example a panel of 800 pixels and 2000 points gives 0.4, while
                // 400 points gives 2 which is clamped to 1.
                m_scale_profil = (double)m_panWidthNorm / m_profilWidth;
                if (m_scale_profil > 1.0)
                    m_scale_profil = 1.0;

                // The bar is shown only when the points do not fit the panel at the current scale;
                // with the 400-point example 800 / 1 = 800 and 400 <= 800, so it is hidden, while
                // with an unclamped scale both sides come out equal up to floating rounding.
                if (m_profilWidth <= m_panWidthNorm / m_scale_profil)
                {
                    hScrollNorm.Visible = false;
                }
                else
                {
                    hScrollNorm.Visible = true;
                    hScrollNorm.Value = 0;
                }
                // The view restarts at the first point of the spectrum, matching the scrollbar
                // value reset above.
                m_profil_x0 = 0;

                // Zoom returns to its first entry and a single graph is plotted, so a zoom chosen
                // for the previous spectrum is not applied to this one.
                comboZoom.Enabled = true;
                comboZoom.SelectedIndex = 0;
                m_nb_graph_to_plot = 1;
                // Invalidate only queues a repaint of the plot; drawing happens later on the paint
                // event, after the header dialog has also been filled.
                this.picPlot3.Invalidate();
                // Start and step come from the first two samples, so the header assumes an even
                // wavelength grid and the file needs at least two points; for example 3000.0 and
                // 3005.0 give start 3000 and step 5.
                double start = fit.spectre[0, 0];
                double step = fit.spectre[1, 0] - fit.spectre[0, 0];

                // The header dialog receives the point count, start, step and the star name that
                // was used to build the file name.
                Set_Header_Dialog_From_DAT(n, start, step, db.pickles2[index]);
            }
            else
            {
                // The built-in arrays are read directly from memory, so there is no load that can
                // fail, no early return and no call to Clear_Header_Profil in this branch.
                db.init_pickles();
                n = db.pickles[index].GetLength(0);

                profil_courant = new double[n, 2];
                profil_courant_copie = new double[n, 2];
                profil_courant_copie2 = new double[n];
                profil_H2O = new double[0, 0];
                profil_ratio = new double[0, 0];
                m_profilWidth = n;

                for (int i = 0; i < n; i++)
                {
                    profil_courant[i, 0] = db.pickles[index][i, 0];
                    profil_courant[i, 1] = db.pickles[index][i, 1];
                    profil_courant_copie[i, 0] = db.pickles[index][i, 0];
                    profil_courant_copie[i, 1] = db.pickles[index][i, 1];
                    profil_courant_copie2[i] = db.pickles[index][i, 1];
                }

                m_scale_profil = (double)m_panWidthNorm / m_profilWidth;
                if (m_scale_profil > 1.0)
                    m_scale_profil = 1.0;

                if (m_profilWidth <= m_panWidthNorm / m_scale_profil)
                {
                    hScrollNorm.Visible = false;
                }
                else
                {
                    hScrollNorm.Visible = true;
                    hScrollNorm.Value = 0;
                }
                m_profil_x0 = 0;

                comboZoom.Enabled = true;
                comboZoom.SelectedIndex = 0;
                m_nb_graph_to_plot = 1;
                this.picPlot3.Invalidate();
                double start = db.pickles[index][0, 0];
                double step = db.pickles[index][1, 0] - db.pickles[index][0, 0];

                // The built-in tables carry no name string here, so the header is given an empty
                // name.
                Set_Header_Dialog_From_DAT(n, start, step, "");
            }

        }
        else if (database == "NOA")
        {

            FileIO fit = new FileIO();

            // NOA, ELODIE and UVES follow the same pattern: the name table is filled first, then
            // the file is the name at index with ".dat" added, read with ChargeSpectre and copied
            // exactly as in the Pickles file branch.
            db.init_noa();
            int ret;

            ret = 0;
            n = 0;
            // The NOA name is used as the file name without any prefix, unlike the "P_" prefix of
            // the Pickles files.
            string nom = Global.DATABASE + db.noa[index] + ".dat";
            Clear_Header_Profil();
            ret = fit.ChargeSpectre(nom, 2, ref n);
            if (ret != 0)
                return;

            profil_courant = new double[n, 2];
            profil_courant_copie = new double[n, 2];
            profil_courant_copie2 = new double[n];
            profil_H2O = new double[0, 0];
            profil_ratio = new double[0, 0];
            m_profilWidth = n;

            for (int i = 0; i < n; i++)
            {
                profil_courant[i, 0] = fit.spectre[i, 0];
                profil_courant[i, 1] = fit.spectre[i, 1];
                profil_courant_copie[i, 0] = fit.spectre[i, 0];
                profil_courant_copie[i, 1] = fit.spectre[i, 1];
                profil_courant_copie2[i] = fit.spectre[i, 1];
            }

            m_scale_profil = (double)m_panWidthNorm / m_profilWidth;
            if (m_scale_profil > 1.0)
                m_scale_profil = 1.0;

            if (m_profilWidth <= m_panWidthNorm / m_scale_profil)
            {
                hScrollNorm.Visible = false;
            }
            else
            {
                hScrollNorm.Visible = true;
                hScrollNorm.Value = 0;
            }
            m_profil_x0 = 0;

            comboZoom.Enabled = true;
            comboZoom.SelectedIndex = 0;
            m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();
            double start = fit.spectre[0, 0];
            double step = fit.spectre[1, 0] - fit.spectre[0, 0];

            Set_Header_Dialog_From_DAT(n, start, step, db.noa[index]);
        }
        else if (database == "ELODIE")
        {

            FileIO fit = new FileIO();

            db.init_elodie();
            int ret;

            ret = 0;
            n = 0;
            // ELODIE files are looked up by the name at index in the elodie table, with ".dat"
            // added.
            string nom = Global.DATABASE + db.elodie[index] + ".dat";
            Clear_Header_Profil();
            ret = fit.ChargeSpectre(nom, 2, ref n);
            if (ret != 0)
                return;

            profil_courant = new double[n, 2];
            profil_courant_copie = new double[n, 2];
            profil_courant_copie2 = new double[n];
            profil_H2O = new double[0, 0];
            profil_ratio = new double[0, 0];
            m_profilWidth = n;

            for (int i = 0; i < n; i++)
            {
                profil_courant[i, 0] = fit.spectre[i, 0];
                profil_courant[i, 1] = fit.spectre[i, 1];
                profil_courant_copie[i, 0] = fit.spectre[i, 0];
                profil_courant_copie[i, 1] = fit.spectre[i, 1];
                profil_courant_copie2[i] = fit.spectre[i, 1];
            }

            m_scale_profil = (double)m_panWidthNorm / m_profilWidth;
            if (m_scale_profil > 1.0)
                m_scale_profil = 1.0;

            if (m_profilWidth <= m_panWidthNorm / m_scale_profil)
            {
                hScrollNorm.Visible = false;
            }
            else
            {
                hScrollNorm.Visible = true;
                hScrollNorm.Value = 0;
            }
            m_profil_x0 = 0;

            comboZoom.Enabled = true;
            comboZoom.SelectedIndex = 0;
            m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();
            double start = fit.spectre[0, 0];
            double step = fit.spectre[1, 0] - fit.spectre[0, 0];

            Set_Header_Dialog_From_DAT(n, start, step, db.elodie[index]);
        }
        else if (database == "UVES")
        {
            FileIO fit = new FileIO();

            db.init_uves();
            int ret;

            ret = 0;
            n = 0;
            // UVES files are looked up by the name at index in the uves table, with ".dat" added.
            string nom = Global.DATABASE + db.uves[index] + ".dat";
            Clear_Header_Profil();
            ret = fit.ChargeSpectre(nom, 2, ref n);
            if (ret != 0)
                return;

            profil_courant = new double[n, 2];
            profil_courant_copie = new double[n, 2];
            profil_courant_copie2 = new double[n];
            profil_H2O = new double[0, 0];
            profil_ratio = new double[0, 0];
            m_profilWidth = n;

            for (int i = 0; i < n; i++)
            {
                profil_courant[i, 0] = fit.spectre[i, 0];
                profil_courant[i, 1] = fit.spectre[i, 1];
                profil_courant_copie[i, 0] = fit.spectre[i, 0];
                profil_courant_copie[i, 1] = fit.spectre[i, 1];
                profil_courant_copie2[i] = fit.spectre[i, 1];
            }

            m_scale_profil = (double)m_panWidthNorm / m_profilWidth;
            if (m_scale_profil > 1.0)
                m_scale_profil = 1.0;

            if (m_profilWidth <= m_panWidthNorm / m_scale_profil)
            {
                hScrollNorm.Visible = false;
            }
            else
            {
                hScrollNorm.Visible = true;
                hScrollNorm.Value = 0;
            }
            m_profil_x0 = 0;

            comboZoom.Enabled = true;
            comboZoom.SelectedIndex = 0;
            m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();
            double start = fit.spectre[0, 0];
            double step = fit.spectre[1, 0] - fit.spectre[0, 0];

            Set_Header_Dialog_From_DAT(n, start, step, db.uves[index]);
        }
        else if (database == "SUN")
        {
            FileIO fit = new FileIO();

            int ret;

            ret = 0;
            n = 0;
            // SUN loads one fixed file, so index plays no part in choosing the file.
            string nom = Global.DATABASE + "sun.dat";
            Clear_Header_Profil();
            ret = fit.ChargeSpectre(nom, 2, ref n);
            if (ret != 0)
                return;

            profil_courant = new double[n, 2];
            profil_courant_copie = new double[n, 2];
            profil_courant_copie2 = new double[n];
            profil_H2O = new double[0, 0];
            profil_ratio = new double[0, 0];
            m_profilWidth = n;

            for (int i = 0; i < n; i++)
            {
                profil_courant[i, 0] = fit.spectre[i, 0];
                profil_courant[i, 1] = fit.spectre[i, 1];
                profil_courant_copie[i, 0] = fit.spectre[i, 0];
                profil_courant_copie[i, 1] = fit.spectre[i, 1];
                profil_courant_copie2[i] = fit.spectre[i, 1];
            }

            m_scale_profil = (double)m_panWidthNorm / m_profilWidth;
            if (m_scale_profil > 1.0)
                m_scale_profil = 1.0;

            if (m_profilWidth <= m_panWidthNorm / m_scale_profil)
            {
                hScrollNorm.Visible = false;
            }
            else
            {
                hScrollNorm.Visible = true;
                hScrollNorm.Value = 0;
            }
            m_profil_x0 = 0;

            comboZoom.Enabled = true;
            comboZoom.SelectedIndex = 0;
            m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();
            double start = fit.spectre[0, 0];
            double step = fit.spectre[1, 0] - fit.spectre[0, 0];

            Set_Header_Dialog_From_DAT(n, start, step, db.noa[index]);
        }
        else if (database == "VEGA")
        {
            FileIO fit = new FileIO();

            int ret;

            ret = 0;
            n = 0;
            // VEGA loads a single fixed FITS file through ChargeSpectreFits instead of the ".dat"
            // reader; the returned code is tested the same way, non-zero meaning failure.
            string nom = Global.DATABASE + "vega.fit";
            Clear_Header_Profil();
            ret = fit.ChargeSpectreFits(nom, ref n);
            if (ret != 0)
                return;

            profil_courant = new double[n, 2];
            profil_courant_copie = new double[n, 2];
            profil_courant_copie2 = new double[n];
            profil_H2O = new double[0, 0];
            profil_ratio = new double[0, 0];
            m_profilWidth = n;

            for (int i = 0; i < n; i++)
            {
                profil_courant[i, 0] = fit.spectre[i, 0];
                profil_courant[i, 1] = fit.spectre[i, 1];
                profil_courant_copie[i, 0] = fit.spectre[i, 0];
                profil_courant_copie[i, 1] = fit.spectre[i, 1];
                profil_courant_copie2[i] = fit.spectre[i, 1];
            }

            m_scale_profil = (double)m_panWidthNorm / m_profilWidth;
            if (m_scale_profil > 1.0)
                m_scale_profil = 1.0;

            if (m_profilWidth <= m_panWidthNorm / m_scale_profil)
            {
                hScrollNorm.Visible = false;
            }
            else
            {
                hScrollNorm.Visible = true;
                hScrollNorm.Value = 0;
            }
            m_profil_x0 = 0;

            comboZoom.Enabled = true;
            comboZoom.SelectedIndex = 0;
            m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();
            double start = fit.spectre[0, 0];
            double step = fit.spectre[1, 0] - fit.spectre[0, 0];

            Set_Header_Dialog_From_DAT(n, start, step, db.noa[index]);
        }
        else if (database == "TELLURIQUES")
        {
            FileIO fit = new FileIO();

            int ret;

            ret = 0;
            n = 0;
            // The telluric spectrum is one fixed FITS file read like VEGA; TELLURIQUES2 below
            // differs only by the file it loads.
            string nom = Global.DATABASE + "telluric_a1.fit";
            Clear_Header_Profil();
            ret = fit.ChargeSpectreFits(nom, ref n);
            if (ret != 0)
                return;

            profil_courant = new double[n, 2];
            profil_courant_copie = new double[n, 2];
            profil_courant_copie2 = new double[n];
            profil_H2O = new double[0, 0];
            profil_ratio = new double[0, 0];
            m_profilWidth = n;

            for (int i = 0; i < n; i++)
            {
                profil_courant[i, 0] = fit.spectre[i, 0];
                profil_courant[i, 1] = fit.spectre[i, 1];
                profil_courant_copie[i, 0] = fit.spectre[i, 0];
                profil_courant_copie[i, 1] = fit.spectre[i, 1];
                profil_courant_copie2[i] = fit.spectre[i, 1];
            }

            m_scale_profil = (double)m_panWidthNorm / m_profilWidth;
            if (m_scale_profil > 1.0)
                m_scale_profil = 1.0;

            if (m_profilWidth <= m_panWidthNorm / m_scale_profil)
            {
                hScrollNorm.Visible = false;
            }
            else
            {
                hScrollNorm.Visible = true;
                hScrollNorm.Value = 0;
            }
            m_profil_x0 = 0;

            comboZoom.Enabled = true;
            comboZoom.SelectedIndex = 0;
            m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();
            double start = fit.spectre[0, 0];
            double step = fit.spectre[1, 0] - fit.spectre[0, 0];

            Set_Header_Dialog_From_DAT(n, start, step, db.noa[index]);
        }
        else if (database == "TELLURIQUES2")
        {
            FileIO fit = new FileIO();

            int ret;

            ret = 0;
            n = 0;
            // Second telluric file, handled exactly like the TELLURIQUES branch above.
            string nom = Global.DATABASE + "telluric_a2.fit";
            Clear_Header_Profil();
            ret = fit.ChargeSpectreFits(nom, ref n);
            if (ret != 0)
                return;

            profil_courant = new double[n, 2];
            profil_courant_copie = new double[n, 2];
            profil_courant_copie2 = new double[n];
            profil_H2O = new double[0, 0];
            profil_ratio = new double[0, 0];
            m_profilWidth = n;

            for (int i = 0; i < n; i++)
            {
                profil_courant[i, 0] = fit.spectre[i, 0];
                profil_courant[i, 1] = fit.spectre[i, 1];
                profil_courant_copie[i, 0] = fit.spectre[i, 0];
                profil_courant_copie[i, 1] = fit.spectre[i, 1];
                profil_courant_copie2[i] = fit.spectre[i, 1];
            }

            m_scale_profil = (double)m_panWidthNorm / m_profilWidth;
            if (m_scale_profil > 1.0)
                m_scale_profil = 1.0;

            if (m_profilWidth <= m_panWidthNorm / m_scale_profil)
            {
                hScrollNorm.Visible = false;
            }
            else
            {
                hScrollNorm.Visible = true;
                hScrollNorm.Value = 0;
            }
            m_profil_x0 = 0;

            comboZoom.Enabled = true;
            comboZoom.SelectedIndex = 0;
            m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();
            double start = fit.spectre[0, 0];
            double step = fit.spectre[1, 0] - fit.spectre[0, 0];

            Set_Header_Dialog_From_DAT(n, start, step, db.noa[index]);
        }

        // Reached after any branch that did not return early, including when the database string
        // matched no branch; it brings the Profil tab to the front.
        this.tabControl1.SelectedTab = Profil;

        // Every profile tool is enabled here because a spectrum is now assumed to be loaded; these
        // are the same controls that the second overload enables at its end.
        btnSaveProfil.Enabled = true;
        btn_Decouper.Enabled = true;
        btn_H2O.Enabled = true;
        btn_Dispersion.Enabled = true;
        btn_Reponse.Enabled = true;
        btn_Normalisation.Enabled = true;
        btn_Normalisation2.Enabled = true;
        btn_Filtrage.Enabled = true;
        btn_header.Enabled = true;
        btn_Shift.Enabled = true;
        btn_Math.Enabled = true;
        btn_FWHM.Enabled = true;
        btn_Ratio.Enabled = true;
        BtnCopier.Enabled = true;
        btn_Editer.Enabled = true;

        // The automatic threshold checkbox and the high and low threshold fields with their labels
        // are enabled alongside the buttons.
        chkSeuilAuto2.Enabled = true;
        txtSeuilHaut.Enabled = true;
        txtSeuilBas.Enabled = true;
        lblSeuilHaut.Enabled = true;
        lblSeuilBas.Enabled = true;
    }

    /// <summary>
    /// Overload for catalogues addressed by spectrum name rather than by index; the name is turned
    /// into a file name with a catalogue-specific prefix and extension, and the FITS reader also
    /// fills header_courant.
    /// </summary>
    public void ChargeDataBase(string database, string nom_spectre)
    {
        gplotNorm = new GraphicsPath();
        // MILES files are named "m_" plus the spectrum name plus ".fit" inside the catalogue
        // folder.
        if (database == "MILES")
        {
            FitsUtil fitutil = new FitsUtil();
            string nom = Global.DATABASE + "m_" + nom_spectre + ".fit";
            Clear_Header_Profil();

            int n = 0;
            // readFits_Bess returns false on failure and fills n and header_courant by reference;
            // on false the method returns before the profile arrays are replaced.
            bool ok = fitutil.readFits_Bess(nom, ref n, ref header_courant);
            if (ok == false)
                return;

            profil_courant = new double[n, 2];
            profil_courant_copie = new double[n, 2];
            profil_courant_copie2 = new double[n];
            profil_H2O = new double[0, 0];
            profil_ratio = new double[0, 0];
            m_profilWidth = n;

            for (int i = 0; i < n; i++)
            {
                profil_courant[i, 0] = fitutil.spectre[i, 0];
                profil_courant[i, 1] = fitutil.spectre[i, 1];
                profil_courant_copie[i, 0] = fitutil.spectre[i, 0];
                profil_courant_copie[i, 1] = fitutil.spectre[i, 1];
                profil_courant_copie2[i] = fitutil.spectre[i, 1];
            }

            m_scale_profil = (double)m_panWidthNorm / m_profilWidth;
            if (m_scale_profil > 1.0)
                m_scale_profil = 1.0;

            if (m_profilWidth <= m_panWidthNorm / m_scale_profil)
            {
                hScrollNorm.Visible = false;
            }
            else
            {
                hScrollNorm.Visible = true;
                hScrollNorm.Value = 0;
            }
            m_profil_x0 = 0;

            comboZoom.Enabled = true;
            comboZoom.SelectedIndex = 0;
            m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();
            double start = fitutil.spectre[0, 0];
            // Here the step is the mean spacing over the whole spectrum rather than the first gap;
            // for example wavelengths from 3500 to 7500 over 4001 points give (7500 - 3500) / 4000
            // = 1.0.
            double step = (fitutil.spectre[n - 1, 0] - fitutil.spectre[0, 0]) / (n - 1);

            Set_Header_Dialog_From_DAT(n, start, step, nom_spectre);
        }
        else if (database == "CALSPEC")
        {
            FitsUtil fitutil = new FitsUtil();
            // CALSPEC is handled like MILES with the "c_" prefix instead of "m_".
            string nom = Global.DATABASE + "c_" + nom_spectre + ".fit";
            Clear_Header_Profil();

            int n = 0;
            bool ok = fitutil.readFits_Bess(nom, ref n, ref header_courant);
            if (ok == false)
                return;

            profil_courant = new double[n, 2];
            profil_courant_copie = new double[n, 2];
            profil_courant_copie2 = new double[n];
            profil_H2O = new double[0, 0];
            profil_ratio = new double[0, 0];
            m_profilWidth = n;

            for (int i = 0; i < n; i++)
            {
                profil_courant[i, 0] = fitutil.spectre[i, 0];
                profil_courant[i, 1] = fitutil.spectre[i, 1];
                profil_courant_copie[i, 0] = fitutil.spectre[i, 0];
                profil_courant_copie[i, 1] = fitutil.spectre[i, 1];
                profil_courant_copie2[i] = fitutil.spectre[i, 1];
            }

            m_scale_profil = (double)m_panWidthNorm / m_profilWidth;
            if (m_scale_profil > 1.0)
                m_scale_profil = 1.0;

            if (m_profilWidth <= m_panWidthNorm / m_scale_profil)
            {
                hScrollNorm.Visible = false;
            }
            else
            {
                hScrollNorm.Visible = true;
                hScrollNorm.Value = 0;
            }
            m_profil_x0 = 0;

            comboZoom.Enabled = true;
            comboZoom.SelectedIndex = 0;
            m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();
            double start = fitutil.spectre[0, 0];
            double step = (fitutil.spectre[n - 1, 0] - fitutil.spectre[0, 0]) / (n - 1);

            Set_Header_Dialog_From_DAT(n, start, step, nom_spectre);
        }
        else if (database == "MYBASE")
        {
            FitsUtil fitutil = new FitsUtil();
            int n = 0;
            string nom;

            // The user's own folder "mybase" is searched for a ".fits" file first and a ".fit"
            // file second; if neither exists the reader is left to report the failure.
            nom = Global.DATABASE + "mybase\\" + nom_spectre + ".fits";
            if (File.Exists(nom) == false)
                nom = Global.DATABASE + "mybase\\" + nom_spectre + ".fit";

            Clear_Header_Profil();
            bool ok = fitutil.readFits_Bess(nom, ref n, ref header_courant);
            if (ok == false)
                return;

            // The header dialog is filled from the FITS header just read, so this branch does not
            // call Set_Header_Dialog_From_DAT and computes no start or step.
            Set_Header_Dialog();

            profil_courant = new double[n, 2];
            profil_courant_copie = new double[n, 2];
            profil_courant_copie2 = new double[n];
            profil_H2O = new double[0, 0];
            profil_ratio = new double[0, 0];
            m_profilWidth = n;

            MathUtil mathutil = new MathUtil();
            // Runs of zero flux are filled by interpolation before the spectrum is copied; the
            // first and last points are never examined, so zeros at either end stay as they are.
            for (int i = 1; i < (n - 1); i++)
            {
                // A zero at i means the point before it (i - 1) is non-zero, either because it was
                // never zero or because it was already filled by an earlier run, so it serves as
                // the left anchor.
                if (fitutil.spectre[i, 1] == 0)
                {
                    int x1 = i - 1;
                    double y1 = fitutil.spectre[i - 1, 1];
                    int x3=0;
                    do
                    {
                        x3++;
                    } while ((i + x3 < n - 1) && (fitutil.spectre[i + x3, 1] == 0) && (x3 < 100));
                    // Trace: flux at 10, 11, 12, 13 equal to 5, 0, 0, 8; at i = 11 the left anchor
                    // is 10, x3 grows to 2, so the right anchor is 13 and points 11 and 12 are
                    // rewritten.
                    int x2 = i + x3;
                    double y2 = fitutil.spectre[i + x3, 1];
                    // Positions are sample indices, not wavelengths, so the fill is made along the
                    // pixel axis; after it the loop moves on and finds the filled points non-zero,
                    // so each run is processed once.
                    for (int x = x1 + 1; x < x2; x++)
                    {
                        double y = 0;
                        mathutil.interpol_2p(x1, y1, x2, y2, x, ref y);
                        fitutil.spectre[x, 1] = y;
                    }
                }
            }

            for (int i = 0; i < n; i++)
            {
                profil_courant[i, 0] = fitutil.spectre[i, 0];
                profil_courant[i, 1] = fitutil.spectre[i, 1];
                profil_courant_copie[i, 0] = fitutil.spectre[i, 0];
                profil_courant_copie[i, 1] = fitutil.spectre[i, 1];
                profil_courant_copie2[i] = fitutil.spectre[i, 1];
            }

            m_scale_profil = (double)m_panWidthNorm / m_profilWidth;
            if (m_scale_profil > 1.0)
                m_scale_profil = 1.0;

            if (m_profilWidth <= m_panWidthNorm / m_scale_profil)
            {
                hScrollNorm.Visible = false;
            }
            else
            {
                hScrollNorm.Visible = true;
                hScrollNorm.Value = 0;
            }
            m_profil_x0 = 0;

            comboZoom.Enabled = true;
            comboZoom.SelectedIndex = 0;
            m_nb_graph_to_plot = 1;
            this.picPlot3.Invalidate();
        }
        // As in the index overload, this block runs for any database string except after a failed
        // read, and enables the same set of profile controls.
        this.tabControl1.SelectedTab = Profil;
        btnSaveProfil.Enabled = true;
        btn_Decouper.Enabled = true;
        btn_H2O.Enabled = true;
        btn_Dispersion.Enabled = true;
        btn_Reponse.Enabled = true;
        btn_Normalisation.Enabled = true;
        btn_Normalisation2.Enabled = true;
        btn_Filtrage.Enabled = true;
        btn_header.Enabled = true;
        btn_Shift.Enabled = true;
        btn_Math.Enabled = true;
        btn_FWHM.Enabled = true;
        btn_Ratio.Enabled = true;
        BtnCopier.Enabled = true;
        btn_Editer.Enabled = true;

        chkSeuilAuto2.Enabled = true;
        txtSeuilHaut.Enabled = true;
        txtSeuilBas.Enabled = true;
        lblSeuilHaut.Enabled = true;
        lblSeuilBas.Enabled = true;
    }
    #region "Echantillonnage"

    /// <summary>
    /// Returns the trimmed working folder with a trailing backslash, or an empty string after
    /// showing an error box when the field is empty; callers test for the empty string and stop.
    /// </summary>
    public string Get_Current_Working_Path()
    {
        string s = txtPath.Text.Trim();
        if (s == "")
        {
            MessageBox.Show("Le chemin du répertoire de travail n'est pas fourni.",
            Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return "";
        }
        // Only a missing final backslash is added, so "C:\data" becomes "C:\data\" while
        // "C:\data\" is returned unchanged.
        if (s.Substring(s.Length - 1, 1) != "\\")
        {
            s = s + "\\";
        }
        return s;
    }
    /// <summary>
    /// Resamples a spectrum or a series through Spectro.ResampleSpectre using the input name,
    /// output name and coefficient typed on the form, in FITS or other mode depending on the radio
    /// button.
    /// </summary>
    private void btnEchantGo_Click(object sender, System.EventArgs e)
    {
        try
        {
            // The folder is checked inline rather than through Get_Current_Working_Path, with a
            // shorter message box that carries no title or icon.
            string dir = txtPath.Text.Trim();
            if (dir == "")
            {
                MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                return;
            }
            if (dir.Substring(dir.Length - 1, 1) != "\\")
            {
                dir = dir + "\\";
            }

            string entree = txtEchantEntree.Text;
            string sortie = txtEchantSortie.Text;
            double coeff;

            // The coefficient is parsed with the current culture, so the decimal separator must be
            // the one the system uses; text that does not parse stops the handler before any
            // button is disabled.
            if (double.TryParse(txtEchantValeur.Text, out coeff) == false)
            {
                MessageBox.Show("La coefficient d'échantillonnage n'est pas valable.",
                Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            bool mode_fits = radioEchantFITS.Checked;
            // Sampling type 0 is the default and 1 is chosen when the sinc checkbox is ticked.
            int type_echant = 0;
            if (chkEchantSinc.Checked == true)
                type_echant = 1;

            Spectro spectro = new Spectro();
            // The five conversion buttons are disabled so no second operation can be started while
            // the resampling call runs on the interface thread.
            btnRenameSpectre.Enabled = false;
            btnConvertFormatGo.Enabled = false;
            btnEchantGo.Enabled = false;
            btnMiroirGo.Enabled = false;
            btnFluxGo.Enabled = false;

            // Progress and messages go to txtOutInfo20; the buttons are re-enabled after the call
            // returns.
            spectro.ResampleSpectre(dir, entree, coeff, sortie, mode_fits, type_echant, txtOutInfo20);
            btnRenameSpectre.Enabled = true;
            btnConvertFormatGo.Enabled = true;
            btnEchantGo.Enabled = true;
            btnMiroirGo.Enabled = true;
            btnFluxGo.Enabled = true;
        }
        catch (System.Exception ex)
        {
            // On any exception the full exception text is shown and the same five buttons are
            // re-enabled, so the form is not left locked.
            MessageBox.Show("Erreur : " + ex);
            btnRenameSpectre.Enabled = true;
            btnConvertFormatGo.Enabled = true;
            btnEchantGo.Enabled = true;
            btnMiroirGo.Enabled = true;
            btnFluxGo.Enabled = true;
        }
    }
    #endregion
    #region "Simbad"
    // -------------------------------------------------------------------
    // Fenêtre en mode Post-Traitement : section "Barycentre,....der Velocity Correction" ==> cliquer sur le bouton "Get Coord"
    // Permet d'obtenir les coordonnées précises du centre de l'objet célèste à partir du nom de l'objet en anglais (saisie au clavier dans 
    // le champs "Name" à coté du bouton "Get Coord"
    private void btnGetSimbad_Click(object sender, System.EventArgs e)
    {
        string nom = this.txt_ObjetSimbad.Text.Trim();
        string dir = txtPath.Text.Trim();

        if (dir == "")
        {
            MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
            return;
        }
        if (dir.Substring(dir.Length - 1, 1) != "\\")
            dir = dir + "\\";

        Web internet = new Web();

        // The eight strings are set to empty before the call because they are passed by reference
        // and must be assigned first; whatever GetRaDec leaves in them is copied into the fields,
        // even when it stays empty.
        string hh, mm, ss, deg, arcmin, arcsec, sp_type, magn;

        hh = "";
        mm = "";
        ss = "";
        deg = "";
        arcmin = "";
        arcsec = "";
        sp_type = "";
        magn = "";
        // The working folder is passed along with the object name, and the results come back as
        // right ascension hours, minutes and seconds, declination degrees, arcminutes and
        // arcseconds, spectral type and V magnitude.
        internet.GetRaDec(dir, nom, ref hh, ref mm, ref ss, ref deg, ref arcmin, ref arcsec, ref sp_type, ref magn);
        this.txtHelioHeure.Text = hh;
        this.txtHelioMinute.Text = mm;
        this.txtHelioSeconde.Text = ss;
        this.txtHelioDeg.Text = deg;
        this.txtHelioMin.Text = arcmin;
        this.txtHelioSec.Text = arcsec;
        this.lblHelioType.Text = "Type = " + sp_type;
        this.lblHelioMagnitude.Text = "V = " + magn;
    }
    #endregion
    #region "SHIFT ET ROTATION"

    /// <summary>
    /// Only sets the shared static flag; btn_SA_Orientation_Click sets it back to false before
    /// starting Process_SA, so a click made earlier has no effect on a new run.
    /// </summary>
    private void btn_SAStop_Click(object sender, System.EventArgs e)
    {
        //Arrêt des calculs qui avaient commencé.
        StopPgm = true;
    }
    /// <summary>
    /// Counts the images of the series whose base name is in txtSAEntree, with the FITS extension,
    /// and writes the count into the image-number field; nothing happens if the working folder is
    /// empty.
    /// </summary>
    private void btnSANombreImage_Click(object sender, System.EventArgs e)
    {
        string chemin = Get_Current_Working_Path();
        if (chemin == "") return;
        txtSANombre.Text = CompteSerie(chemin, txtSAEntree.Text.Trim(), Global.FITS).ToString();
    }
    // Orientation du spectre Star Analyser mesurée de l'ordre 0 (1re image), puis
    // rotation/translation, somme et extraction de la série (Process_SA)
    private void btn_SA_Orientation_Click(object sender, System.EventArgs e)
    {
        try
        {
            string chemin = Get_Current_Working_Path();
            if (chemin == "") return;
            // Each reader returns false when its field cannot be parsed, and the handler then
            // stops; the French and English labels are passed for the messages written to
            // txtSAOut.
            int nombre, cx, cy, xs, biny1, biny2, biny3, biny4, hauteur;
            double x0, y0;
            if (!LitEntier(txtSANombre, txtSAOut, "Nombre d'images", "number of images", out nombre)) return;
            if (!LitEntier(txtSACx, txtSAOut, "Position X de l'ordre 0", "zero order X position", out cx)) return;
            if (!LitEntier(txtSACy, txtSAOut, "Position Y de l'ordre 0", "zero order Y position", out cy)) return;
            if (!LitEntier(txtSAXSpectre, txtSAOut, "Colonne du spectre", "spectrum column", out xs)) return;
            if (!LitReel(txtSAX0, txtSAOut, "Position X0", "X0 position", out x0)) return;
            if (!LitReel(txtSAY0, txtSAOut, "Position Y0", "Y0 position", out y0)) return;
            // The four binning limits and the height are read together by LitBinning and passed
            // unchanged to Process_SA.
            if (!LitBinning(txtSAOut, out biny1, out biny2, out biny3, out biny4, out hauteur)) return;
            string entree = txtSAEntree.Text.Trim();
            // Series files are named base name plus index plus extension, and the first image
            // (index 1) must exist because the angle is measured on it.
            string fichier = chemin + entree + "1" + Global.FITS;
            if (!File.Exists(fichier))
            {
                Message(txtSAOut, "L'image " + fichier + " est introuvable.", "Image " + fichier + " not found.");
                return;
            }

            // angle de la droite ordre 0 (colonne cx) - spectre (colonne xs)
            IMAGE image = new IMAGE();
            image.sh = 4095;
            FITS_2D header = new FITS_2D();
            // LoadImage returns false on failure, and the handler then stops without changing the
            // angle field.
            if (!new FileIO().LoadImage(fichier, ref image, ref header)) return;
            double angle = 0;
            // The angle is measured on the first image between the zero order at column cx, row 1,
            // and the spectrum column xs at the last row image.jmax, and is written back through
            // ref.
            new Processing().l_ori(image, cx, 1, xs, image.jmax, ref angle);
            txtSAAngle.Text = angle.ToString("0.000");
            Message(txtSAOut, "Angle du spectre : " + angle.ToString("0.000") + "°", "Spectrum angle : " + angle.ToString("0.000") + "°");

            // offset, dark, flat, cosmétique de l'onglet Master
            string calib = CheminCalib(chemin).Substring(chemin.Length);
            string cosme = txtOutCosme.Text.Trim();
            // The cosmetic file name stays empty when its field is empty, otherwise it is prefixed
            // with the calibration subpath like the offset, dark and flat names.
            if (cosme != "") cosme = calib + cosme;
            int posy0 = 0;
            // The stop flag is cleared before the run so that a stop requested earlier does not
            // end this one, and the button is disabled until Process_SA returns.
            Form1.StopPgm = false;
            btn_SA_Orientation.Enabled = false;
            Spectro spectro = new Spectro();
            // Process_SA receives the series, zero-order position, measured angle, X0 and Y0,
            // binning, option checkboxes and master names, writes the vertical position found into
            // posy0 and updates header_2D_courant by reference.
            spectro.Process_SA(chemin, txtSAObjet.Text.Trim(), entree, nombre, cx, cy, angle, x0, y0,
                biny1, biny2, biny3, biny4, hauteur, ref posy0, chkSAOpt.Checked, chkSACorrection.Checked,
                calib + txtOutOffset.Text.Trim(), calib + txtOutDark.Text.Trim(), calib + txtOutFlat.Text.Trim(), cosme,
                chkSACosmique.Checked, ref header_2D_courant, txtSAOut);
            btn_SA_Orientation.Enabled = true;
        }
        catch (System.Exception ex)
        {
            // The button is re-enabled after an exception so a new run can be started.
            MessageBox.Show("Erreur : " + ex);
            btn_SA_Orientation.Enabled = true;
        }
    }
    // Ajout d'un bruit (lecture + photons) à un spectre (Processing2.l_addnoise)
    private void btn_NOISE_Go_Click(object sender, System.EventArgs e)
    {
        try
        {
            string chemin = Get_Current_Working_Path();
            if (chemin == "") return;
            double sigma, adu;
            // Sigma and gain are read with the same readers as the Star Analyser fields and report
            // their errors to the same output box txtSAOut.
            if (!LitReel(txtNoiseSigma, txtSAOut, "Sigma du bruit", "noise sigma", out sigma)) return;
            if (!LitReel(txtNoiseAdu, txtSAOut, "Gain (e-/ADU)", "gain (e-/ADU)", out adu)) return;
            FileIO fio = new FileIO();
            // The one-by-one array is only an initial value; ChargeSpectreFits replaces it through
            // ref with the loaded spectrum.
            double[,] spectre = new double[1, 1];
            string fichier = chemin + txtNoiseIn.Text.Trim() + Global.FITS;
            Message(txtSAOut, "Chargement du spectre : " + fichier, "Load the spectrum : " + fichier);
            if (!fio.ChargeSpectreFits(fichier, ref spectre)) return;
            // The result is saved from the same array, so the noise must be added in place by
            // l_addnoise.
            new Processing2().l_addnoise(spectre, sigma, adu);
            fichier = chemin + txtNoiseOut.Text.Trim() + Global.FITS;
            Message(txtSAOut, "Sauvegarde du spectre : " + fichier, "Save the spectrum : " + fichier);
            // The output name is taken from txtNoiseOut with the FITS extension; a failed save
            // stops before the "Ok." message.
            if (!fio.SauveSpectreFits(fichier, spectre)) return;
            Message(txtSAOut, "Ok.", "Ok.");
        }
        catch (System.Exception ex)
        {
            MessageBox.Show("Erreur : " + ex);
        }
    }
    // Sauvegarde de l'image courante
    private void btnSaveImage_Click(object sender, System.EventArgs e)
    {
        try
        {
            // With no picture displayed there is nothing to save, so the handler returns without
            // any message.
            if (buffer_display.pic == null)
                return;

            string dir = txtPath.Text.Trim();
            if (dir == "")
            {
                MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                return;
            }
            if (dir.Substring(dir.Length - 1, 1) != "\\")
            {
                dir = dir + "\\";
            }
            // The dialog is pre-filled with the last name used, and the name chosen is stored back
            // only when the dialog closes with OK.
            string nom = save_nom_courant_image;

            SaveImage saveimage = new SaveImage();
            saveimage.Nom = nom;
            saveimage.chemin = dir;
            btnSaveImage.Enabled = false;

            DialogResult result = saveimage.ShowDialog();
            btnSaveImage.Enabled = true;
            if (result == DialogResult.OK)
            {
                save_nom_courant_image = saveimage.Nom;
                // The PNG choice writes m_bmpBuffer, the bitmap drawn on screen, while the FITS
                // choice writes buffer_display, the image data, as 32-bit values.
                if (saveimage.Image_Type == true)
                {
                    this.Cursor = Cursors.WaitCursor;
                    FileStream fs1 = new FileStream(dir + saveimage.Nom + ".png", FileMode.Create);
                    m_bmpBuffer.Save(fs1, ImageFormat.Png);
                    fs1.Close();
                    this.Cursor = Cursors.Default;
                }
                else
                {
                    FitsUtil fitutil = new FitsUtil();
                    // The 2D header is refreshed from the dialog fields before writing, so edits
                    // made in the header dialog are saved with the image.
                    Get_Header_2D_Dialog();
                    FileIO fit = new FileIO();
                    string nom2 = dir + saveimage.Nom + Global.FITS;
                    this.Cursor = Cursors.WaitCursor;
                    // writeFits32 returns false on failure and the handler then returns; the
                    // finally block resets the cursor in every case.
                    bool ok = fit.writeFits32(nom2, buffer_display, header_2D_courant);
                    if (ok == false)
                    {
                        this.Cursor = Cursors.Default;
                        return;
                    }
                    this.Cursor = Cursors.Default;
                }
            }


        }
        catch (System.Exception ex)
        {
            MessageBox.Show("Erreur : " + ex);
        }
        finally
        {
            this.Cursor = Cursors.Default;
        }
    }
    #endregion
    #region "Operations"
    private void txt_Cosme_Go_Click(object sender, System.EventArgs e)
    {
        try
        {
            string dir = txtPath.Text.Trim();
            if (dir == "")
            {
                MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                return;
            }
            if (dir.Substring(dir.Length - 1, 1) != "\\")
            {
                dir = dir + "\\";
            }
            string dir_out;

            // Results go to the "calib" subfolder when it exists, otherwise to the working folder
            // itself; the input files are still read from the working folder.
            Boolean IsExists = System.IO.Directory.Exists(dir + "calib");
            if (IsExists)
                dir_out = dir + "calib\\";
            else
                dir_out = dir;
            string FileName = txt_Cosme_Nom.Text.Trim();
            string ResultName = txt_Cosme_Resultat.Text.Trim();
            string MeanCosmeName = txt_Cosme_Fichier.Text.Trim();
            Processing process = new Processing();
            this.Cursor = Cursors.WaitCursor;
            // Eight buttons of the Operations tab are disabled and the output box cleared while
            // Cosmic_File runs on the interface thread.
            btnSomme2DGo.Enabled = false;
            btnCosmicGo.Enabled = false;
            btnConstanteGo.Enabled = false;
            btnGo32To16.Enabled = false;
            btnDivGo.Enabled = false;
            btnGoPermut.Enabled = false;
            txt_Cosme_Go.Enabled = false;
            btn2DSoustraireGo_bis.Enabled = false;
            txtOutInfo5.Text = "";
            // Cosmic_File corrects the series named in the form, writes results under ResultName
            // and uses the mean cosmetic file named by MeanCosmeName, updating header_2D_courant
            // by reference and writing progress to txtOutInfo5.
            process.Cosmic_File(dir, dir_out, FileName, ResultName, MeanCosmeName, ref header_2D_courant, this.txtOutInfo5);
            btnSomme2DGo.Enabled = true;
            btnCosmicGo.Enabled = true;
            btnConstanteGo.Enabled = true;
            btnGo32To16.Enabled = true;
            btnDivGo.Enabled = true;
            btnGoPermut.Enabled = true;
            txt_Cosme_Go.Enabled = true;
            btn2DSoustraireGo_bis.Enabled = true;
            this.Cursor = Cursors.Default;
        }
        catch (System.Exception ex)
        {
            // After an exception the same eight buttons are re-enabled before the error text is
            // shown, so the tab is not left locked.
            btnSomme2DGo.Enabled = true;
            btnCosmicGo.Enabled = true;
            btnConstanteGo.Enabled = true;
            btnGo32To16.Enabled = true;
            btnDivGo.Enabled = true;
            btnGoPermut.Enabled = true;
            txt_Cosme_Go.Enabled = true;
            btn2DSoustraireGo_bis.Enabled = true;
            MessageBox.Show("Erreur : " + ex);
        }
    }

    #endregion
    #region "eshel"

    public void Fermer_SetupESHEL()
    {
    }
    #endregion
    public void compute_def_lambda()
    {
    }
   }
}

#pragma warning restore 1591
