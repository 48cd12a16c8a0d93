/*
 * Makes spectrum plots by writing a gnuplot command file and running pgnuplot.exe on it, and
 * divides one two-row spectrum by another. Most plotting methods follow the same path: find
 * pgnuplot.exe under the bin or binary subfolder of path_gnuplot, check that the needed .gnu
 * script exists, convert a FITS spectrum through FileIO into a fixed-name .dat file, write
 * gnuplot.txt with a cd line and a call line, then start the process and wait for it to exit.
 * Because gnuplot.txt and the @ data files have fixed names, each call overwrites the files left
 * by the one before. Errors appear in message boxes whose language follows Global.LANGUE, and any
 * exception is caught and returns false. DivSpectre works on .dat files directly, leaves the
 * division to Processing.divise_spectre and trims the result before saving it.
 */
using System;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Forms;


namespace dalsavan
{
    partial class Spectro
    {
        /// <summary>
        /// Plots one FITS spectrum with std.gnu and reports the PNG path in txtOut. path0 is where
        /// the FITS file is read and @.dat is written, while path becomes gnuplot's working folder,
        /// so the relative name_graph.png is created there.
        /// </summary>
        public bool plot_spectre_manu(string path0, string path, string path_gnuplot, string name_plot,  string name_graph, double x1, double y1, double x2, double y2, int TailleX, int TailleY,  string titre, TextBox txtOut)
        {
            try
            {
                string rep, exe;
                string spectre;
                string fcmd;

                rep = "bin";
                // path_gnuplot is joined without a separator, so it must end with a backslash, for
                // example "C:\gp\" gives "C:\gp\bin\pgnuplot.exe". The bin folder is tried first,
                // and rep keeps whichever folder matched so that the process path built later
                // points to the same executable.
                exe = path_gnuplot + rep + "\\pgnuplot.exe";
                if (!File.Exists(exe))
                {
                    rep = "binary";
                    exe = path_gnuplot + rep + "\\pgnuplot.exe";
                    if (!File.Exists(exe))
                    {
                        if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + exe + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else MessageBox.Show("File " + exe + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                // The script must sit directly in path_gnuplot. Checking it here stops the method
                // before any data file is written.
                spectre = path_gnuplot + "std.gnu";
                if (!File.Exists(spectre))
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + spectre + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("File " + spectre + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // chargement des dnnées

                FileIO fcfg = new FileIO();

                spectre = path0 + name_plot + Global.FITS ;

                int naxis1 = 0;
                // A nonzero return from ChargeSpectreFits means failure, and the method returns
                // false without a message of its own. naxis1 receives the length that the
                // following save needs.
                if (fcfg.ChargeSpectreFits(spectre, ref naxis1) != 0)
                {
                    return false;
                }

                spectre = path0 + "@.dat";
 
                // The result of this save is not checked; the existence test below is the only
                // sign that it worked.
                fcfg.SauveSpectre_noformat(spectre, naxis1);

                // trace gnuplot

                spectre = path + "@.dat";
                // The test looks in path, not path0, so plotting goes ahead only when the file
                // written above can also be found under path.
                if (File.Exists(spectre))
                {
                    // The command file is rewritten in the gnuplot folder on every call and is
                    // shared by all the plotting methods.
                    StreamWriter swg = new StreamWriter(path_gnuplot + "gnuplot.txt");
                    // The cd makes gnuplot resolve the relative PNG name against path.
                    fcmd = "cd '" + path + "'";
                    swg.WriteLine(fcmd);
             
                    // Only the script path gets doubled backslashes; the cd path and the data path
                    // are written exactly as given.
                    string bb = path_gnuplot.Replace("\\", "\\\\");

                    // std.gnu receives its arguments by position: data file, title, x range, y
                    // range, size, output name. Changing this order means changing the script as
                    // well.
                    fcmd = "call '" + bb + "std.gnu' '" + spectre + "' ";

                    // A null title becomes empty, and each single quote is doubled because gnuplot
                    // reads '' inside a single-quoted string as one quote, so l'axe is written as
                    // 'l''axe'.
                    fcmd += "'" + (titre ?? "").Replace("'", "''") + "' ";

                    // The invariant culture keeps a dot as the decimal separator whatever the
                    // system locale is: 6562.8 is written "6562.8" and never "6562,8", which
                    // gnuplot would not read as a range.
                    fcmd +=   "'" + x1.ToString(CultureInfo.InvariantCulture) + ":" + x2.ToString(CultureInfo.InvariantCulture) + "' ";
                    fcmd +=   "'" + y1.ToString(CultureInfo.InvariantCulture) + ":" + y2.ToString(CultureInfo.InvariantCulture) + "' ";
                    // The size goes out as one quoted pair, for example '800, 600'.
                    fcmd +=  "'" + TailleX.ToString() + ", " + TailleY.ToString() + "' ";
                    fcmd += "'" + name_graph + ".png'";

                    swg.WriteLine(fcmd);
                    // pause -1 makes gnuplot wait for input before it ends its script.
                    fcmd = "pause -1";
                    swg.WriteLine(fcmd);

                    // The writer must be closed before the process starts, otherwise pgnuplot
                    // could read a file that is not fully flushed.
                    swg.Close();
                    swg.Dispose();

                    Process process = new Process();
                    process.StartInfo.FileName = path_gnuplot + rep + "\\pgnuplot.exe";

                    process.StartInfo.Arguments = path_gnuplot + "gnuplot.txt";
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    process.Start();
                    // This blocks the UI thread until gnuplot exits. The exit code is not
                    // examined, so "Ok." is reported whatever gnuplot returned.
                    process.WaitForExit();     // Waits here for the process to exit.
                    int exitCode = process.ExitCode;

                    process.Close();

                    spectre = path + name_graph + ".png";
                    // Doubled backslashes in path are collapsed only for the message shown to the
                    // user.
                    spectre = spectre.Replace("\\\\", "\\");
                    txtOut.Text = "";
                    if (Global.LANGUE == "FR") txtOut.Text += "Ecriture de : " + spectre + "\r\n";
                    else txtOut.Text += "Write : " + spectre + "\r\n";
                    txtOut.Text += "Ok. \r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    // DoEvents lets the text box repaint while the method is still running on the
                    // UI thread.
                    Application.DoEvents();
                }
                else
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + spectre + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("File " + spectre + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }

                return true;

            }
            catch (Exception exc)
            {
                // The message shows the whole exception text, stack trace included.
                MessageBox.Show("Erreur : " + exc);
                return false;
            }
        }

        /// <summary>
        /// Plots an existing path + name_plot.dat with std.gnu, with no FITS conversion and no text
        /// box report. The PNG takes the data file's base name, and the command file has no pause
        /// line.
        /// </summary>
        public bool plot_spectre_manu2(string path, string path_gnuplot, string name_plot, double x1, double y1, double x2, double y2, int TailleX, int TailleY, string titre)
        {
            try
            {
                string rep, exe;
                string spectre;
                string fcmd;

                rep = "bin";
                exe = path_gnuplot + rep + "\\pgnuplot.exe";
                if (!File.Exists(exe))
                {
                    rep = "binary";
                    exe = path_gnuplot + rep + "\\pgnuplot.exe";
                    if (!File.Exists(exe))
                    {
                        if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + exe + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else MessageBox.Show("File " + exe + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                spectre = path_gnuplot + "std.gnu";
                if (!File.Exists(spectre))
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + spectre + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("File " + spectre + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                FileIO fcfg = new FileIO();

                // trace gnuplot

                spectre = path + name_plot + ".dat" ;
                // The data file is looked up in path, and the cd below uses the same folder, so
                // both the data and the PNG live there.
                if (File.Exists(spectre))
                {
                    StreamWriter swg = new StreamWriter(path_gnuplot + "gnuplot.txt");
                    fcmd = "cd '" + path + "'";
                    swg.WriteLine(fcmd);

                    string bb = path_gnuplot.Replace("\\", "\\\\");

                    fcmd = "call '" + bb + "std.gnu' '" + spectre + "' ";

                    fcmd += "'" + (titre ?? "").Replace("'", "''") + "' ";

                    fcmd += "'" + x1.ToString(CultureInfo.InvariantCulture) + ":" + x2.ToString(CultureInfo.InvariantCulture) + "' ";
                    fcmd += "'" + y1.ToString(CultureInfo.InvariantCulture) + ":" + y2.ToString(CultureInfo.InvariantCulture) + "' ";
                    fcmd += "'" + TailleX.ToString() + ", " + TailleY.ToString() + "' ";
                    fcmd += "'" + name_plot + ".png'";

                    // Unlike the other plotting methods, no "pause -1" line is written after the
                    // call.
                    swg.WriteLine(fcmd);
                    

                    swg.Close();
                    swg.Dispose();

                    Process process = new Process();
                    process.StartInfo.FileName = path_gnuplot + rep + "\\pgnuplot.exe";

                    process.StartInfo.Arguments = path_gnuplot + "gnuplot.txt";
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    process.Start();
                    process.WaitForExit();     // Waits here for the process to exit.
                    int exitCode = process.ExitCode;

                    process.Close();
                }
                else
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + spectre + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("File " + spectre + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }

                return true;

            }
            catch (Exception exc)
            {
                MessageBox.Show("Erreur : " + exc);
                return false;
            }
        }

        /// <summary>
        /// Same as plot_spectre_manu but uses std2y.gnu with a second y range. The parameter order
        /// is x1, y1, y3, x2, y2, y4, and the ranges are formed as x1:x2, y1:y2 and y3:y4.
        /// </summary>
        public bool plot_spectre_manu_2axes(string path0, string path, string path_gnuplot, string name_plot, string name_graph, double x1, double y1, double y3,  double x2, double y2, double y4,  int TailleX, int TailleY, string titre, TextBox txtOut)
        {
            try
            {
                string rep, exe;
                string spectre;
                string fcmd;

                rep = "bin";
                exe = path_gnuplot + rep + "\\pgnuplot.exe";
                if (!File.Exists(exe))
                {
                    rep = "binary";
                    exe = path_gnuplot + rep + "\\pgnuplot.exe";
                    if (!File.Exists(exe))
                    {
                        if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + exe + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else MessageBox.Show("File " + exe + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                // This method checks for std2y.gnu instead of std.gnu.
                spectre = path_gnuplot + "std2y.gnu";
                if (!File.Exists(spectre))
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + spectre + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("File " + spectre + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // chargement des dnnées

                FileIO fcfg = new FileIO();

                spectre = path0 + name_plot + Global.FITS;

                int naxis1 = 0;
                if (fcfg.ChargeSpectreFits(spectre, ref naxis1) != 0)
                {
                    return false;
                }

                spectre = path0 + "@.dat";

                fcfg.SauveSpectre_noformat(spectre, naxis1);

                // trace gnuplot

                spectre = path + "@.dat";
                if (File.Exists(spectre))
                {
                    StreamWriter swg = new StreamWriter(path_gnuplot + "gnuplot.txt");
                    fcmd = "cd '" + path + "'";
                    swg.WriteLine(fcmd);

                    string bb = path_gnuplot.Replace("\\", "\\\\");

                    fcmd = "call '" + bb + "std2y.gnu' '" + spectre + "' ";

                    fcmd += "'" + (titre ?? "").Replace("'", "''") + "' ";

                    fcmd += "'" + x1.ToString(CultureInfo.InvariantCulture) + ":" + x2.ToString(CultureInfo.InvariantCulture) + "' ";
                    fcmd += "'" + y1.ToString(CultureInfo.InvariantCulture) + ":" + y2.ToString(CultureInfo.InvariantCulture) + "' ";
                    // The second y range comes between the first y range and the size, and it must
                    // match the argument positions that std2y.gnu expects.
                    fcmd += "'" + y3.ToString(CultureInfo.InvariantCulture) + ":" + y4.ToString(CultureInfo.InvariantCulture) + "' ";
                    fcmd += "'" + TailleX.ToString() + ", " + TailleY.ToString() + "' ";
                    fcmd += "'" + name_graph + ".png'";

                    swg.WriteLine(fcmd);
                    fcmd = "pause -1";
                    swg.WriteLine(fcmd);

                    swg.Close();
                    swg.Dispose();

                    Process process = new Process();
                    process.StartInfo.FileName = path_gnuplot + rep + "\\pgnuplot.exe";

                    process.StartInfo.Arguments = path_gnuplot + "gnuplot.txt";
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    process.Start();
                    process.WaitForExit();     // Waits here for the process to exit.
                    int exitCode = process.ExitCode;

                    process.Close();

                    spectre = path + name_graph + ".png";
                    spectre = spectre.Replace("\\\\", "\\");
                    txtOut.Text = "";
                    if (Global.LANGUE == "FR") txtOut.Text += "Ecriture de : " + spectre + "\r\n";
                    else txtOut.Text += "Write : " + spectre + "\r\n";
                    txtOut.Text += "Ok. \r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                else
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + spectre + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("File " + spectre + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }

                return true;

            }
            catch (Exception exc)
            {
                MessageBox.Show("Erreur : " + exc);
                return false;
            }
        }


        /// <summary>
        /// Reads the headers of frames 1 to nombre to build the date-based PNG name and, when
        /// flag_titre_auto is 1, a title, then converts the FITS spectrum and plots it with
        /// std.gnu. When flag_echelle_auto is 1, the y range is computed from the data instead of
        /// y1 and y2.
        /// </summary>
        public bool plot_spectre(
            string path0,
                string path_gnuplot,
                string name_plot,
                string spectre_name,
                int nombre,
                double delta_heure,
                string objet,
                string instrument,
                string path,
                double x1, double y1, double x2, double y2,
                int TailleX, int TailleY,
                int flag_titre_auto,
                int flag_echelle_auto,
                string user_titre,
                bool flag_add_nom_observateur,
                string observateur,
                TextBox txtOut
                )
        {
            try
            {
                int i;
                string fic;

                FileIO fcfg = new FileIO();

                DateTime obsdate = DateTime.Now;
                DateTime end_date = DateTime.Now;
                // The image fields are reset before readFitsHeader fills date and exposure for
                // each frame.
                IMAGE image = new IMAGE();
                double last_expo = 0.0,  moyenne_expo = 0.0;
                image.pic = null;
                image.date = null;
                image.imax = image.jmax = 0;
                image.jd = image.exposure = 0.0;
                image.sh = 4095;
                image.sb = 0;

                string rep = "bin";
                string exe = path_gnuplot + rep + "\\pgnuplot.exe";
                if (!File.Exists(exe))
                {
                    rep = "binary";
                    exe = path_gnuplot + rep + "\\pgnuplot.exe";
                    if (!File.Exists(exe))
                    {
                        if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + exe + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else MessageBox.Show("File " + exe + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

            
               //lecture des temps de pose et DATE

                for (i = 1; i <= nombre; i++)
                {
                    // Frame names are spectre_name followed by the index, so spectre_name "raw-"
                    // gives raw-1, raw-2 and so on, each with Global.FITS appended.
                    fic = path0 + spectre_name + i.ToString() + Global.FITS;
                    // Any header that cannot be read aborts the method with false and no message
                    // from this code.
                    if (!fcfg.readFitsHeader(fic, ref image))
                    {
                        return false;
                    }
                   
                    // DateTime.Parse uses the current culture; a date it cannot parse throws and
                    // ends in the catch below. Only the first and last frames' dates and the last
                    // frame's exposure are kept.
                    if (i == 1) obsdate = DateTime.Parse(image.date);
                    if (i == (nombre)) end_date = DateTime.Parse(image.date);
                    if (i == nombre) last_expo = image.exposure;
                    moyenne_expo += image.exposure;
                }

                // With nombre at 0 the loop does not run, so the mean becomes 0/0 (NaN) and both
                // dates stay at DateTime.Now.
                moyenne_expo /= nombre;

                // Both dates are moved by delta_heure hours, which may be negative, before any
                // name or title is built from them.
                obsdate = obsdate.AddHours(delta_heure);
                end_date = end_date.AddHours(delta_heure);
           
               string year = (obsdate.Year).ToString();
                // Month and day are zero-padded to two digits, so March gives "03".
                string mm = (obsdate.Month).ToString(); if (obsdate.Month < 10) mm = "0" + mm;
                string dd1 = (obsdate.Day).ToString(); if (obsdate.Day < 10) dd1 = "0" + dd1;


                double h = (double)obsdate.Hour;
                double m = (double)obsdate.Minute;
                double s = (double)obsdate.Second;
                // The time of day becomes a fraction of a day, and the dot is then removed:
                // 18:00:00 gives 0.75, then ".750", then "750". The ".000" format has no leading
                // zero, but from about 23:59:17 the value rounds to "1.000", which gives "1000".
                double jd = (h + m / 60.0 + s / 3600.0) / 24.0;
                string jds = jd.ToString(".000", CultureInfo.InvariantCulture);
                jds = jds.Replace(".", "");


                // For objet "My Star" the suffix starts "_mystar_", then the eight-digit
                // year-month-day, then the day fraction, for example "_mystar_YYYYMMDD_750". It
                // uses the start time, because the shift to mid-time happens later.
                string suffix = "_" + objet.Replace(" ", "").ToLower() + "_" + year + mm + dd1 + "_" + jds;
                // The trimmed observer name is added last. The whole suffix is used as the PNG
                // base name.
                if (flag_add_nom_observateur) suffix = suffix + "_" + observateur.Trim();

                string title;
               
                if (flag_titre_auto == 1)
                {
                    // Only the Hours, Minutes and Seconds parts are used, so any whole days in a
                    // span of 24 hours or more are dropped.
                    TimeSpan t = end_date.Subtract(obsdate);

                    double hh = (double)t.Hours;
                    double mm1 = (double)t.Minutes;
                    double ss = (double)t.Seconds;

                    // The span runs from the first frame's start to the end of the last exposure.
                    // Starts at 20:00:00 and 20:10:00 with a last exposure of 60 s give 660 s, so
                    // the date moves to the mid-time 20:05:30.
                    double dureeTotale = 3600.0 * hh + 60 * mm1 + ss + last_expo;
               
                    obsdate = obsdate.AddSeconds(dureeTotale / 2.0);
                    // The "g" format gives the short date and short time of the current culture.
                    string s_obsdate = obsdate.ToString("g");

                    // The mean exposure is rounded to whole seconds, for example 5 x 299.6 gives
                    // "5 x 300 s".
                    title = objet + " - " + s_obsdate + " - " + instrument + " - " + nombre.ToString() + " x " + moyenne_expo.ToString("0") + " s";
                }
                else
                {
                    title = user_titre;
                }
           
                // chargement des donnees

                string spectre = path0 + name_plot + Global.FITS;

                int naxis1 = 0;
                if (fcfg.ChargeSpectreFits(spectre, ref naxis1) != 0)
                {
                    return false;
                }

                spectre = path0 + "@.dat";

                // This method saves with SauveSpectre, while the manual plot methods use
                // SauveSpectre_noformat.
                fcfg.SauveSpectre(spectre, naxis1);

                // trace gnuplot

                spectre = path + "@.dat";
                if (File.Exists(spectre))
                {
                    // calcul echelle en y

                    if (flag_echelle_auto == 1)
                    {
                        double y_max = 0.0, y_min = 0.0;
                        // Min and max are read from column 2 of the @.dat file under path. If that
                        // read fails, the method returns false; otherwise the caller's y1 and y2
                        // are replaced.
                        if (!fcfg.SpectreMinMax2(spectre, 2, ref y_max, ref y_min)) return false;

                        // A margin is added around the data: a minimum of 0.2 and a maximum of 1.8
                        // give a range of 0.194 to 1.89.
                        y1 = 0.97 * y_min;
                        y2 = 1.05 * y_max;

                    }

                    StreamWriter swg = new StreamWriter(path_gnuplot + "gnuplot.txt");
                    string fcmd = "cd '" + path + "'";
                    swg.WriteLine(fcmd);

                    string bb = path_gnuplot.Replace("\\", "\\\\");

                    fcmd = "call '" + bb + "std.gnu' '" + spectre + "' ";

                    fcmd += "'" + (title ?? "").Replace("'", "''") + "' ";

                    fcmd += "'" + x1.ToString(CultureInfo.InvariantCulture) + ":" + x2.ToString(CultureInfo.InvariantCulture) + "' ";
                    fcmd += "'" + y1.ToString(CultureInfo.InvariantCulture) + ":" + y2.ToString(CultureInfo.InvariantCulture) + "' ";
                    fcmd += "'" + TailleX.ToString() + ", " + TailleY.ToString() + "' ";
                    // The suffix holds the object and observer text, so its single quotes are
                    // doubled the same way as the title's.
                    fcmd += "'" + suffix.Replace("'", "''") + ".png'";

                    swg.WriteLine(fcmd);
                    fcmd = "pause -1";
                    swg.WriteLine(fcmd);

                    swg.Close();
                    swg.Dispose();

                    Process process = new Process();
                    process.StartInfo.FileName = path_gnuplot + rep + "\\pgnuplot.exe";

                    process.StartInfo.Arguments = path_gnuplot + "gnuplot.txt";
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    process.Start();
                    process.WaitForExit();     // Waits here for the process to exit.
                    int exitCode = process.ExitCode;

                    process.Close();

                    // The report shows the same suffix-based name that gnuplot was given as its
                    // output.
                    spectre = path + suffix + ".png";

                    spectre = spectre.Replace("\\\\", "\\");
                    txtOut.Text = "";
                    if (Global.LANGUE == "FR") txtOut.Text += "Ecriture de : " + spectre + "\r\n";
                    else txtOut.Text += "Write : " + spectre + "\r\n";
                    txtOut.Text += "Ok. \r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }
                else
                {
                    // When the data file is missing, an error box is shown but the method still
                    // goes on to return true.
                    if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + spectre + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("File " + spectre + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                return true;

            }
            catch (Exception exc)
            {
                MessageBox.Show("Erreur : " + exc);
                return false;
            }
        }

        public bool plot_spectre_manu_double(string path0, string path, string path_gnuplot, string name_plot1, string name_plot2, string name_graph, double x1, double y1, double x2, double y2, int TailleX, int TailleY, string titre, TextBox txtOut)
        {
            try
            {
                string rep, exe;
                string spectre;
                string fcmd;

                rep = "bin";
                exe = path_gnuplot + rep + "\\pgnuplot.exe";
                if (!File.Exists(exe))
                {
                    rep = "binary";
                    exe = path_gnuplot + rep + "\\pgnuplot.exe";
                    if (!File.Exists(exe))
                    {
                        if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + exe + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else MessageBox.Show("File " + exe + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                spectre = path_gnuplot + "std2.gnu";
                if (!File.Exists(spectre))
                {
                    if (Global.LANGUE == "FR") MessageBox.Show("Le fichier " + spectre + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else MessageBox.Show("File " + spectre + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // chargement des données

                FileIO fcfg = new FileIO();

                spectre = path0 + name_plot1 + Global.FITS;

                int naxis1 = 0;
                if (fcfg.ChargeSpectreFits(spectre, ref naxis1) != 0)
                {
                    return false;
                }

                spectre = path0 + "@1.dat";

                fcfg.SauveSpectre_noformat(spectre, naxis1);

                spectre = path0 + name_plot2 + Global.FITS;

                // naxis1 is reset so that the second load does not start from the first spectrum's
                // length.
                naxis1 = 0;
                if (fcfg.ChargeSpectreFits(spectre, ref naxis1) != 0)
                {
                    return false;
                }

                spectre = path0 + "@2.dat";

                fcfg.SauveSpectre_noformat(spectre, naxis1);

                // trace gnuplot

                string s1 = path + "@1.dat";
                // These two messages are in French only, whatever Global.LANGUE is set to.
                if (!File.Exists(s1))
                {
                    MessageBox.Show("Le fichier " + s1 + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                string s2 = path + "@2.dat";
                if (!File.Exists(s2))
                {
                    MessageBox.Show("Le fichier " + s2 + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

            
                StreamWriter swg = new StreamWriter(path_gnuplot + "gnuplot.txt");
                fcmd = "cd '" + path + "'";
                swg.WriteLine(fcmd);

                string bb = path_gnuplot.Replace("\\", "\\\\");

                // Argument order for std2.gnu: first data file, second data file, title, x range,
                // y range, size, first name, second name, output PNG.
                fcmd = "call '" + bb + "std2.gnu' ";
                fcmd += "'" + s1 + "' ";
                fcmd += "'" + s2 + "' ";
                fcmd += "'" + (titre ?? "").Replace("'", "''") + "' ";

                fcmd += "'" + x1.ToString(CultureInfo.InvariantCulture) + ":" + x2.ToString(CultureInfo.InvariantCulture) + "' ";
                fcmd += "'" + y1.ToString(CultureInfo.InvariantCulture) + ":" + y2.ToString(CultureInfo.InvariantCulture) + "' ";
                fcmd += "'" + TailleX.ToString() + ", " + TailleY.ToString() + "' ";

                // The two names are written without quote doubling, unlike the title.
                fcmd += "'" + name_plot1 + "' ";
                fcmd += "'" + name_plot2 + "' ";

                fcmd += "'" + name_graph + ".png'";

                swg.WriteLine(fcmd);
                fcmd = "pause -1";
                swg.WriteLine(fcmd);

                swg.Close();
                swg.Dispose();

                Process process = new Process();
                process.StartInfo.FileName = path_gnuplot + rep + "\\pgnuplot.exe";

                process.StartInfo.Arguments = path_gnuplot + "gnuplot.txt";
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                process.Start();
                process.WaitForExit();     // Waits here for the process to exit.
                int exitCode = process.ExitCode;

                process.Close();

                spectre = path + name_graph + ".png";
                spectre = spectre.Replace("\\\\", "\\");
                txtOut.Text = "";
                if (Global.LANGUE == "FR") txtOut.Text += "Ecriture de : " + spectre + "\r\n";
                else txtOut.Text += "Write : " + spectre + "\r\n";
                txtOut.Text += "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                return true;

            }
            catch (Exception exc)
            {
                MessageBox.Show("Erreur : " + exc);
                return false;
            }
        }

        /// <summary>
        /// Loads path + num.dat and path + den.dat, has Processing divide the first by the second,
        /// keeps the first unbroken run of valid values and saves it as path + result.dat. Progress
        /// messages are appended to txtOut in French only, and the box is never cleared here.
        /// </summary>
        public bool DivSpectre(string path, string num, string den, string result, bool flag_interpol, TextBox txtOut)
        {
            try
            {

                FileIO fcfg = new FileIO();
                Processing processing = new Processing();

                txtOut.Text += "Division de deux spectres... \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // chargement du spectres en entree

                double[,] spectro = new double[1, 1]; 
                string spectre = path + num  + ".dat";

                txtOut.Text += "Chargement de :  " + spectre + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // ChargeSpectre with 2 columns replaces the 1x1 placeholder with a two-row array:
                // the code below uses rows 0 and 1, and dimension 1 counts the points.
                if (!fcfg.ChargeSpectre(spectre, 2, ref spectro))
                {
                    return false;
                }

                int size_x_num = spectro.GetLength(1);

                // chargement du spectres en entree

                double[,] ref_spectro = new double[1, 1];
                spectre = path + den + ".dat";

                txtOut.Text += "Chargement de :  " + spectre + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                if (!fcfg.ChargeSpectre(spectre, 2, ref ref_spectro))
                {
                    return false;
                }

                int size_x_den = ref_spectro.GetLength(1);

               //division numspectre par spectre
              
                txtOut.Text += "Division... \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // The code after this call reads the quotient from spectro, so divise_spectre has
                // to leave its result in that array. flag_interpol is passed through to it.
                processing.divise_spectre(spectro, size_x_num, ref_spectro, size_x_den, flag_interpol);

                // purge du resultat

                int debut = 0, fin = 0;

                // recherche debut
                
                for (debut = 0; (spectro[1, debut] == -32000.0) && debut < (size_x_num - 1); debut++) ;

                // The start index skips entries whose row-1 value is -32000.0. If every entry has
                // that value, the start index ends at size - 1.
                int j = debut;

                fin = 0;
                // The count stops at the next -32000.0 and also stops before index size - 1. With
                // six points of which the first two are -32000.0, the start index is 2 and the
                // count is 3, so indices 2 to 4 are kept, the last point is not, and anything
                // after a later gap is dropped.
                while (spectro[1, j] != -32000.0 && j < (size_x_num - 1))
                {
                    ++j;
                    fin++;
                }
              
                // The count can be 0, in which case an empty array is saved.
                double[,] si = new double[2, fin];

                j = 0;

                for (; j < fin; j++)
                {
                    // Points are copied from the start index on, so the result begins at index 0
                    // of the new array.
                    si[0, j] = spectro[0, j + debut];
                    si[1, j] = spectro[1, j + debut];

                }

                // ecriture resultat

                spectre = path + result + ".dat";

                txtOut.Text += "Sauvegarde de :  " + spectre + " ...\r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // This overload writes the trimmed array directly, with no length argument.
                fcfg.SauveSpectre(spectre, si);

                txtOut.Text += "Ok \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                
                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show("Erreur : " + exc);
                return false;
            }
        }

    }
}
