/*
 * Reads two-column spectra from FITS files and derives polarimetric results from them, one
 * wavelength sample at a time. Each public method follows the same path. It checks that each input
 * exists and loads it through one shared FileIO instance, copying the values out before the next
 * load. It checks that every file has the first file's sample count, then computes the per-sample
 * values into plain arrays. It writes each result back through the same FileIO buffer and saves it
 * under a fixed suffix. Progress lines go to the caller's TextBox in French or English, chosen by
 * Global.LANGUE, and every method returns false on the first failure.
 */
using System;
using System.IO;
using System.Security.Permissions;
using System.Windows.Forms;
using dalsavan;

namespace dalsavan
{
    internal partial class Processing2
    {

        /// <summary>
        /// Combines four spectra, taken in the order P1, P2, P3, P4, into I, Q, U, degree of
        /// polarisation P and angle A, and writes them to five files. Inputs are path + name +
        /// Global.FITS; outputs are path + suffix + Global.FITS, so path is used as a plain string
        /// prefix (a directory needs its trailing separator). Swapping P1 with P3 flips the sign of
        /// Q, and swapping P2 with P4 flips U.
        /// </summary>
        public bool l_polarisation_45(string path, string P1, string P2, string P3, string P4, TextBox txtOut)
        {

            // traitement des fichiers
            FileIO F_Input;
            // FileInput and FileOutput are reused for every file, so each message and error shows
            // the file currently being handled.
            string FileInput, FileOutput;
            // Each copy is [samples, 2]: column 0 holds the abscissa read from the file and column
            // 1 the flux used in the formulas.
            double[,] spectre1, spectre2, spectre3, spectre4;
            // NBlambda is the reference sample count, fixed by the first file, which every later
            // file must match.
            int NBlambda = 0, NBl1 = 0, NBl2 = 0, NBl3 = 0, NBl4 = 0;
            double[] I, Q, U, P, A;

            // Any exception in loading, computing or saving lands in the single catch below, which
            // reports it and returns false.
            try
            {
                // One FileIO object serves every load and save; its spectre buffer is both where
                // loads are read from and what SauveSpectreFits writes.
                F_Input = new FileIO();
                // lecture du spectre 1
                FileInput = path + P1 + Global.FITS;
                // A missing input stops the whole run before anything is loaded or written.
                if (!File.Exists(FileInput))
                {
                    MessageBox.Show("Erreur : le fichier " + FileInput + " n'est pas trouvé.");
                    return false;
                }
                // A nonzero result from ChargeSpectreFits counts as failure; the method returns
                // false without a message of its own, leaving any report to the loader.
                if (F_Input.ChargeSpectreFits(FileInput, ref NBl1) != 0)
                {
                    return false;
                }
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + FileInput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Input spectrum: " + FileInput + "\r\n";
                }
                // Setting the caret at the end and scrolling keeps the newest log line visible.
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                // DoEvents pumps pending window messages so the log repaints while the long run
                // continues on the UI thread.
                System.Windows.Forms.Application.DoEvents();

                // on stocke les longeurs d'onde et le spectre 1 dans des résidus
                spectre1 = new double[NBl1, 2];
                // The values are copied out because the next ChargeSpectreFits call goes through
                // the same F_Input, whose spectre buffer is what gets read after each load.
                for (int i = 0; i < NBl1; i++)
                {
                    spectre1[i, 0] = F_Input.spectre[i, 0];
                    spectre1[i, 1] = F_Input.spectre[i, 1];
                }
                // Only after the first file is loaded is the reference length known.
                NBlambda = NBl1;

                // lecture du spectre 2
                FileInput = path + P2 + Global.FITS;
                if (!File.Exists(FileInput))
                {
                    MessageBox.Show("Erreur : le fichier " + FileInput + " n'est pas trouvé.");
                    return false;
                }
                if (F_Input.ChargeSpectreFits(FileInput, ref NBl2) != 0)
                {
                    return false;
                }
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + FileInput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Input spectrum: " + FileInput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
                // Only the sample count is compared; the abscissa values of later files are not
                // checked against the first file's, so samples are paired purely by index k.
                if (NBl2 != NBlambda)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Taille non homogène des fichiers d'entrée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("Non homegeneous input files size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }

                // on stocke le spectre 2
                spectre2 = new double[NBl2, 2];
                for (int i = 0; i < NBl2; i++)
                {
                    spectre2[i, 0] = F_Input.spectre[i, 0];
                    spectre2[i, 1] = F_Input.spectre[i, 1];
                }

                // lecture du spectre 3
                FileInput = path + P3 + Global.FITS;
                if (!File.Exists(FileInput))
                {
                    MessageBox.Show("Erreur : le fichier " + FileInput + " n'est pas trouvé.");
                    return false;
                }
                if (F_Input.ChargeSpectreFits(FileInput, ref NBl3) != 0)
                {
                    return false;
                }
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + FileInput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Input spectrum: " + FileInput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
                if (NBl3 != NBlambda)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Taille non homogène des fichiers d'entrée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("Non homegeneous input files size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }

                // on stocke le spectre 3
                spectre3 = new double[NBl3, 2];
                for (int i = 0; i < NBl3; i++)
                {
                    spectre3[i, 0] = F_Input.spectre[i, 0];
                    spectre3[i, 1] = F_Input.spectre[i, 1];
                }

                // lecture du spectre 4
                FileInput = path + P4 + Global.FITS;
                if (!File.Exists(FileInput))
                {
                    MessageBox.Show("Erreur : le fichier " + FileInput + " n'est pas trouvé.");
                    return false;
                }
                if (F_Input.ChargeSpectreFits(FileInput, ref NBl4) != 0)
                {
                    return false;
                }
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + FileInput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Input spectrum: " + FileInput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
                if (NBl4 != NBlambda)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Taille non homogène des fichiers d'entrée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("Non homegeneous input files size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }

                // on stocke le spectre 4
                spectre4 = new double[NBl4, 2];
                for (int i = 0; i < NBl4; i++)
                {
                    spectre4[i, 0] = F_Input.spectre[i, 0];
                    spectre4[i, 1] = F_Input.spectre[i, 1];
                }

                // calcul du résultat
                I = new double[NBlambda];
                Q = new double[NBlambda];
                U = new double[NBlambda];
                P = new double[NBlambda];
                A = new double[NBlambda];
                // Each sample k is computed independently from the four fluxes at the same index.
                for (int k = 0; k < NBlambda; k++)
                {
                    double vi, vq, vu;
                    vi = 0.5 * (spectre1[k, 1] + spectre2[k, 1] + spectre3[k, 1] + spectre4[k, 1]);
                    // Q is the difference of the first and third flux: 3 - 1 = 2 for the example
                    // above.
                    vq = spectre1[k, 1] - spectre3[k, 1];
                    // U is the difference of the second and fourth flux: 1 - 1 = 0 for the example
                    // above.
                    vu = spectre2[k, 1] - spectre4[k, 1];
                    double vp, va;
                    int quad;
                    // P is sqrt(Q² + U²) / I, giving 2 / 3 ≈ 0.667 for the example. Double
                    // division does not throw, so I = 0 gives an infinite or NaN P instead of an
                    // exception.
                    vp = Math.Sqrt(vq * vq + vu * vu) / vi;
                    quad = 0;
                    // quad picks the branch offset from the signs of U and Q. It is 0 when both
                    // are non-negative and 1 when U ≥ 0 with Q ≤ 0 or when both are negative. The
                    // remaining case, U ≤ 0 with Q ≥ 0, gives 2; ties at zero go to the first
                    // branch that matches.
                    if ((vu >= 0) && (vq >= 0))
                    {
                        quad = 0;
                    }
                    else if (((vu >= 0) && (vq <= 0)) || ((vu < 0) && (vq < 0)))
                    {
                        quad = 1;
                    }
                    else if ((vu <= 0) && (vq >= 0))
                    {
                        quad = 2;
                    }
                    // Half the arctangent of U/Q plus quad·π/2 gives 0–45° for quad 0, 45–135° for
                    // quad 1 and 135–180° for quad 2. Q = 0 makes U/Q infinite (arctangent ±π/2),
                    // and Q = U = 0 makes it NaN, which then passes through every later step
                    // unchanged because NaN fails all comparisons.
                    va = 0.5 * Math.Atan(vu / vq) + (double)(quad) * Math.PI / 2.0;
                    // The angle is converted from radians to degrees here, and every later step
                    // works in degrees.
                    va = va * 180 / Math.PI;
                    // The angle is mirrored as 180 minus itself. With Q = 1 and U = 1 the raw
                    // value is 22.5°, which becomes 157.5°.
                    va = 180 - va;
                    if (va > 180)
                    {
                        va = va - 180;
                    }
                    if (va < 0)
                    {
                        va = va + 180;
                    }
                    // Values below 90 are mirrored again, so every finite A ends up between 90 and
                    // 180. With Q = -1 and U = -1 the raw value is 22.5 + 90 = 112.5°, which
                    // becomes 67.5° and then 112.5°. With Q = 1 and U = 0 the raw value is 0°,
                    // which becomes 180°.
                    if (va < 90)
                    {
                        va = 180 - va;
                    }
                    // The loop fills all five arrays before anything is written, so a save failure
                    // cannot leave a half-computed result.
                    I[k] = vi;
                    Q[k] = vq;
                    U[k] = vu;
                    P[k] = vp;
                    A[k] = va;
                }


                // sauvegarde de I
                FileOutput = path + "_stocke_i" + Global.FITS;
                // The abscissa column of the shared buffer is reset from the first file's copy
                // once, here; the following saves rewrite only column 1 and rely on column 0
                // staying as set.
                for (int k = 0; k < NBlambda; k++)
                {
                    F_Input.spectre[k, 0] = spectre1[k, 0];
                    F_Input.spectre[k, 1] = I[k];
                }
                // The save writes the first NBlambda rows of the shared buffer under the fixed
                // name path + "_stocke_i"; an existing file of that name is handled however
                // SauveSpectreFits handles it.
                F_Input.SauveSpectreFits(FileOutput, NBlambda);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + FileOutput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + FileOutput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // sauvegarde de Q
                FileOutput = path + "_stocke_q" + Global.FITS;
                for (int k = 0; k < NBlambda; k++)
                {
                    F_Input.spectre[k, 1] = Q[k];
                }
                F_Input.SauveSpectreFits(FileOutput, NBlambda);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + FileOutput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + FileOutput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // sauvegarde de U
                FileOutput = path + "_stocke_u" + Global.FITS;
                // The U values replace the Q values in the same buffer, so this must follow the Q
                // save.
                for (int k = 0; k < NBlambda; k++)
                {
                    F_Input.spectre[k, 1] = U[k];
                }
                F_Input.SauveSpectreFits(FileOutput, NBlambda);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + FileOutput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + FileOutput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // sauvegarde de la polarisation
                FileOutput = path + "_polar_P" + Global.FITS;
                for (int k = 0; k < NBlambda; k++)
                {
                    F_Input.spectre[k, 1] = P[k];
                }
                F_Input.SauveSpectreFits(FileOutput, NBlambda);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + FileOutput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + FileOutput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // sauvegarde de l'angle de polarisation
                FileOutput = path + "_polar_A" + Global.FITS;
                // The angle file holds degrees between 90 and 180, or NaN where Q and U were both
                // zero.
                for (int k = 0; k < NBlambda; k++)
                {
                    F_Input.spectre[k, 1] = A[k];
                }
                F_Input.SauveSpectreFits(FileOutput, NBlambda);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + FileOutput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + FileOutput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
            }
            catch (Exception ex)
            {
                // Output files already saved before the exception stay on disk; only the return
                // value reports the failure.
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }

            // True is returned only after all five output files have been handed to
            // SauveSpectreFits.
            return true;
        }

        /// <summary>
        /// Combines three spectra, taken in the order P1, P2, P3, into I, Q, U, P and A. It uses
        /// the same load, length check, angle folding and output names as l_polarisation_45; only
        /// the formulas for I, Q and U differ.
        /// </summary>
        public bool l_polarisation_60(string path, string P1, string P2, string P3, TextBox txtOut)
        {

            // traitement des fichiers
            FileIO F_Input;
            string FileInput, FileOutput;
            double[,] spectre1, spectre2, spectre3;
            // The three per-file counts are each compared against NBlambda, which is taken from
            // the first file.
            int NBlambda = 0, NBl1 = 0, NBl2 = 0, NBl3 = 0;
            double[] I, Q, U, P, A;

            try
            {
                F_Input = new FileIO();
                // lecture du spectre 1
                FileInput = path + P1 + Global.FITS;
                if (!File.Exists(FileInput))
                {
                    MessageBox.Show("Erreur : le fichier " + FileInput + " n'est pas trouvé.");
                    return false;
                }
                // As in the four-file method, a nonzero loader result ends the run with false and
                // no message from this method.
                if (F_Input.ChargeSpectreFits(FileInput, ref NBl1) != 0)
                {
                    return false;
                }
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + FileInput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Input spectrum: " + FileInput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // on stocke les longeurs d'onde et le spectre 1 dans des résidus
                spectre1 = new double[NBl1, 2];
                // The first spectrum is copied out because later loads are read back through the
                // same F_Input buffer; its column 0 later becomes the abscissa of every output.
                for (int i = 0; i < NBl1; i++)
                {
                    spectre1[i, 0] = F_Input.spectre[i, 0];
                    spectre1[i, 1] = F_Input.spectre[i, 1];
                }
                NBlambda = NBl1;

                // lecture du spectre 2
                FileInput = path + P2 + Global.FITS;
                if (!File.Exists(FileInput))
                {
                    MessageBox.Show("Erreur : le fichier " + FileInput + " n'est pas trouvé.");
                    return false;
                }
                if (F_Input.ChargeSpectreFits(FileInput, ref NBl2) != 0)
                {
                    return false;
                }
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + FileInput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Input spectrum: " + FileInput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
                // A length mismatch stops the run before any output is written.
                if (NBl2 != NBlambda)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Taille non homogène des fichiers d'entrée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("Non homegeneous input files size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }

                // on stocke le spectre 2
                spectre2 = new double[NBl2, 2];
                // The second spectrum is kept as its own copy so the third load can be read
                // through F_Input without losing these values.
                for (int i = 0; i < NBl2; i++)
                {
                    spectre2[i, 0] = F_Input.spectre[i, 0];
                    spectre2[i, 1] = F_Input.spectre[i, 1];
                }

                // lecture du spectre 3
                FileInput = path + P3 + Global.FITS;
                if (!File.Exists(FileInput))
                {
                    MessageBox.Show("Erreur : le fichier " + FileInput + " n'est pas trouvé.");
                    return false;
                }
                if (F_Input.ChargeSpectreFits(FileInput, ref NBl3) != 0)
                {
                    return false;
                }
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + FileInput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Input spectrum: " + FileInput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
                if (NBl3 != NBlambda)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Taille non homogène des fichiers d'entrée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("Non homegeneous input files size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }

                // on stocke le spectre 3
                spectre3 = new double[NBl3, 2];
                for (int i = 0; i < NBl3; i++)
                {
                    spectre3[i, 0] = F_Input.spectre[i, 0];
                    spectre3[i, 1] = F_Input.spectre[i, 1];
                }

                // The five result arrays use the shared length, so every index k refers to the
                // same sample in all three inputs.
                I = new double[NBlambda];
                Q = new double[NBlambda];
                U = new double[NBlambda];
                P = new double[NBlambda];
                A = new double[NBlambda];
                for (int k = 0; k < NBlambda; k++)
                {
                    double vi, vq, vu;
                    vi = 2.0 / 3.0 * (spectre1[k, 1] + spectre2[k, 1] + spectre3[k, 1]);
                    // Q weights the first flux twice against the other two: 2/3 * (4 - 1 - 1) ≈
                    // 1.333 for the example above.
                    vq = 2.0 / 3.0 * (2.0 * spectre1[k, 1] - spectre2[k, 1] - spectre3[k, 1]);
                    // U is the difference of the second and third flux scaled by 2/√3; equal
                    // second and third fluxes give U = 0, as in the example.
                    vu = 2.0 / Math.Sqrt(3.0) * (spectre2[k, 1] - spectre3[k, 1]);
                    double vp, va;
                    int quad;
                    // For the example, P = 1.333 / 2.667 = 0.5. Equal fluxes in all three files
                    // give Q = U = 0, so P = 0 while the angle becomes NaN.
                    vp = Math.Sqrt(vq * vq + vu * vu) / vi;
                    quad = 0;
                    // These are the same sign tests as in l_polarisation_45. For the example, U =
                    // 0 and Q > 0 select quad 0.
                    if ((vu >= 0) && (vq >= 0))
                    {
                        quad = 0;
                    }
                    else if (((vu >= 0) && (vq <= 0)) || ((vu < 0) && (vq < 0)))
                    {
                        quad = 1;
                    }
                    else if ((vu <= 0) && (vq >= 0))
                    {
                        quad = 2;
                    }
                    // For the example, U/Q = 0 gives a raw angle of 0°, which the steps below turn
                    // into 180°.
                    va = 0.5 * Math.Atan(vu / vq) + (double)(quad) * Math.PI / 2.0;
                    va = va * 180 / Math.PI;
                    va = 180 - va;
                    if (va > 180)
                    {
                        va = va - 180;
                    }
                    if (va < 0)
                    {
                        va = va + 180;
                    }
                    // As in the four-file method, this last fold keeps every finite angle between
                    // 90 and 180 degrees.
                    if (va < 90)
                    {
                        va = 180 - va;
                    }
                    I[k] = vi;
                    Q[k] = vq;
                    U[k] = vu;
                    P[k] = vp;
                    A[k] = va;
                }


                // sauvegarde de I
                FileOutput = path + "_stocke_i" + Global.FITS;
                // The first spectrum's abscissas are restored into the shared buffer before the
                // first save, because column 0 still holds the third file's values.
                for (int k = 0; k < NBlambda; k++)
                {
                    F_Input.spectre[k, 0] = spectre1[k, 0];
                    F_Input.spectre[k, 1] = I[k];
                }
                // Output names match those of l_polarisation_45, so running both with the same
                // path prefix reuses the same output file names.
                F_Input.SauveSpectreFits(FileOutput, NBlambda);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + FileOutput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + FileOutput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // sauvegarde de Q
                FileOutput = path + "_stocke_q" + Global.FITS;
                // Only column 1 is replaced for each later output; column 0 keeps the abscissas
                // written for I.
                for (int k = 0; k < NBlambda; k++)
                {
                    F_Input.spectre[k, 1] = Q[k];
                }
                F_Input.SauveSpectreFits(FileOutput, NBlambda);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + FileOutput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + FileOutput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // sauvegarde de U
                FileOutput = path + "_stocke_u" + Global.FITS;
                for (int k = 0; k < NBlambda; k++)
                {
                    F_Input.spectre[k, 1] = U[k];
                }
                F_Input.SauveSpectreFits(FileOutput, NBlambda);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + FileOutput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + FileOutput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // sauvegarde de P
                FileOutput = path + "_polar_P" + Global.FITS;
                for (int k = 0; k < NBlambda; k++)
                {
                    F_Input.spectre[k, 1] = P[k];
                }
                F_Input.SauveSpectreFits(FileOutput, NBlambda);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + FileOutput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + FileOutput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // sauvegarde de A
                FileOutput = path + "_polar_A" + Global.FITS;
                // A is written last, after all other outputs.
                for (int k = 0; k < NBlambda; k++)
                {
                    F_Input.spectre[k, 1] = A[k];
                }
                F_Input.SauveSpectreFits(FileOutput, NBlambda);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + FileOutput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + FileOutput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
            }
            catch (Exception ex)
            {
                // Any exception, including one raised inside the computation or a save, is shown
                // with its message and turns into a false result.
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes existing I, Q and U spectra, in that order, and writes Q/I, U/I, the degree of
        /// polarisation and the angle. It does not write I, Q or U back out, and its output
        /// suffixes (_stockes_Qn, _stockes_Un, _polar_p, _polar_a) differ from those of the other
        /// two methods.
        /// </summary>
        public bool l_stockes(string path, string I, string Q, string U, TextBox txtOut)
        {

            // traitement des fichiers
            FileIO F_Input = default;
            string FileInput, FileOutput;
            double[,] spectre1, spectre2, spectre3;
            int NBlambda = 0, NBl1 = 0, NBl2 = 0, NBl3 = 0;
            // qq and uu hold Q and U divided by I, pp the degree of polarisation and aa the angle
            // in degrees.
            double[] qq, uu, pp, aa;

            try
            {
                F_Input = new FileIO();
                // lecture du spectre1
                FileInput = path + I + Global.FITS;
                if (!File.Exists(FileInput))
                {
                    MessageBox.Show("Erreur : le fichier " + FileInput + " n'est pas trouvé.");
                    return false;
                }
                if (F_Input.ChargeSpectreFits(FileInput, ref NBl1) != 0)
                {
                    return false;
                }
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + FileInput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Input spectrum: " + FileInput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // on stocke le spectre I et les longeurs d'onde dans des résidus
                spectre1 = new double[NBl1, 2];
                for (int i = 0; i < NBl1; i++)
                {
                    spectre1[i, 0] = F_Input.spectre[i, 0];
                    spectre1[i, 1] = F_Input.spectre[i, 1];
                }
                NBlambda = NBl1;

                // lecture du spectre Q
                FileInput = path + Q + Global.FITS;
                if (!File.Exists(FileInput))
                {
                    MessageBox.Show("Erreur : le fichier " + FileInput + " n'est pas trouvé.");
                    return false;
                }
                if (F_Input.ChargeSpectreFits(FileInput, ref NBl2) != 0)
                {
                    return false;
                }
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + FileInput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Input spectrum: " + FileInput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
                if (NBl2 != NBlambda)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Taille non homogène des fichiers d'entrée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("Non homegeneous input files size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }

                // on stocke le spectre Q
                spectre2 = new double[NBl2, 2];
                for (int i = 0; i < NBl2; i++)
                {
                    spectre2[i, 0] = F_Input.spectre[i, 0];
                    spectre2[i, 1] = F_Input.spectre[i, 1];
                }

                // lecture du spectre U
                FileInput = path + U + Global.FITS;
                if (!File.Exists(FileInput))
                {
                    MessageBox.Show("Erreur : le fichier " + FileInput + " n'est pas trouvé.");
                    return false;
                }
                if (F_Input.ChargeSpectreFits(FileInput, ref NBl3) != 0)
                {
                    return false;
                }
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre d'entrée : " + FileInput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Input spectrum: " + FileInput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
                // The same length rule applies to the U file.
                if (NBl3 != NBlambda)
                {
                    if (Global.LANGUE == "FR")
                    {
                        MessageBox.Show("Taille non homogène des fichiers d'entrée.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("Non homegeneous input files size.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }

                // on stocke le spectre U
                spectre3 = new double[NBl3, 2];
                for (int i = 0; i < NBl3; i++)
                {
                    spectre3[i, 0] = F_Input.spectre[i, 0];
                    spectre3[i, 1] = F_Input.spectre[i, 1];
                }

                // calcul du résultat
                qq = new double[NBlambda];
                uu = new double[NBlambda];
                pp = new double[NBlambda];
                aa = new double[NBlambda];
                // Each sample is handled on its own from the three fluxes at index k.
                for (int k = 0; k < NBlambda; k++)
                {
                    double vi = spectre1[k, 1];
                    double vq = spectre2[k, 1];
                    double vu = spectre3[k, 1];
                    // Normalising divides by I, so Q = 0.3 with I = 1.5 gives 0.2; I = 0 gives an
                    // infinite or NaN value rather than an exception.
                    double vqn = vq / vi;
                    double vun = vu / vi;
                    // P uses the raw Q and U: with I = 1, Q = 0.3 and U = 0.4 it is sqrt(0.09 +
                    // 0.16) = 0.5.
                    double vp = Math.Sqrt(vq * vq + vu * vu) / vi;
                    int quad;
                    quad = 0;
                    if ((vu >= 0) && (vq >= 0))
                    {
                        quad = 0;
                    }
                    else if (((vu >= 0) && (vq <= 0)) || ((vu < 0) && (vq < 0)))
                    {
                        quad = 1;
                    }
                    else if ((vu <= 0) && (vq >= 0))
                    {
                        quad = 2;
                    }
                    // For Q = 0.3 and U = 0.4, atan(1.333) ≈ 53.13°, so the raw angle is 26.57°.
                    // It becomes 153.43° after the mirror below and stays there, since it is
                    // already at least 90.
                    double va = 0.5 * Math.Atan(vu / vq) + (double)(quad) * Math.PI / 2.0;
                    va = va * 180 / Math.PI;
                    va = 180 - va;
                    if (va > 180)
                    {
                        va = va - 180;
                    }
                    if (va < 0)
                    {
                        va = va + 180;
                    }
                    // As in the other methods, every finite angle ends up between 90 and 180
                    // degrees.
                    if (va < 90)
                    {
                        va = 180 - va;
                    }
                    // The arrays are filled in a different order from the outputs, but the order
                    // does not matter since nothing is saved until the loop ends.
                    pp[k] = vp;
                    aa[k] = va;
                    qq[k] = vqn;
                    uu[k] = vun;
                }

                // sauvegarde de Q normalisée
                FileOutput = path + "_stockes_Qn" + Global.FITS;
                for (int k = 0; k < NBlambda; k++)
                {
                    F_Input.spectre[k, 0] = spectre1[k, 0];
                    F_Input.spectre[k, 1] = qq[k];
                }
                // The first output is the normalised Q, saved under path + "_stockes_Qn".
                F_Input.SauveSpectreFits(FileOutput, NBlambda);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + FileOutput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + FileOutput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // sauvegarde de U normalisée
                FileOutput = path + "_stockes_Un" + Global.FITS;
                for (int k = 0; k < NBlambda; k++)
                {
                    // Column 1 is overwritten with U/I; column 0 is left as set for the Qn save.
                    F_Input.spectre[k, 1] = uu[k];
                }
                F_Input.SauveSpectreFits(FileOutput, NBlambda);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + FileOutput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + FileOutput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // sauvegarde de la polarisation
                FileOutput = path + "_polar_p" + Global.FITS;
                // The polarisation degree comes from the raw Q and U divided by I, so it is not
                // recomputed from the normalised values.
                for (int k = 0; k < NBlambda; k++)
                {
                    F_Input.spectre[k, 1] = pp[k];
                }
                F_Input.SauveSpectreFits(FileOutput, NBlambda);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + FileOutput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + FileOutput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();

                // sauvegarde de l'angle de polarisation
                FileOutput = path + "_polar_a" + Global.FITS;
                // The angle file is written last, so a failure here leaves the three earlier
                // outputs in place.
                for (int k = 0; k < NBlambda; k++)
                {
                    F_Input.spectre[k, 1] = aa[k];
                }
                F_Input.SauveSpectreFits(FileOutput, NBlambda);
                if (Global.LANGUE == "FR")
                {
                    txtOut.Text = txtOut.Text + "Spectre de sortie : " + FileOutput + "\r\n";
                }
                else
                {
                    txtOut.Text = txtOut.Text + "Output spectrum: " + FileOutput + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength; // caret to the end
                txtOut.ScrollToCaret();
                System.Windows.Forms.Application.DoEvents();
            }
            catch (Exception ex)
            {
                // Output files already saved before an exception are not removed.
                MessageBox.Show("Erreur : " + ex.Message);
                return false;
            }

            // True means all four output files were passed to SauveSpectreFits without an
            // exception.
            return true;
        }

    } // Class
} // Namespace
