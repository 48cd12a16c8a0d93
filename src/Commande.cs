/*
 * Interprets one line of a text command language for astronomical image and spectrum files and
 * runs it. GoCommande splits the line on spaces and tabs, switches on the first word, checks the
 * argument count, converts numeric arguments with Convert, then calls a method on Processing,
 * Processing2, Processing3, FileIO, Spectro, Exoplanete, Web or Vhelio, passing the working
 * directory path and the names as typed. Progress, results and errors are appended to the txtOut
 * text box, which is scrolled to the end and repainted with Application.DoEvents after each write.
 * The field m_texte carries the syntax line for the current command to the helpers msg and msg2,
 * so each case sets it before either helper can run. The boolean result is false only on branches
 * that return false explicitly; every branch that ends in break returns true.
 */
using System;
using System.Windows.Forms;
using System.Media;
using System.IO;

namespace dalsavan
{
    /// <summary>
    /// Command interpreter driven by GoCommande. The only state kept from one call to the next is
    /// m_texte; every processing and file-access object is created anew inside each call, so one
    /// Commande instance can run any sequence of commands and nothing but that syntax string
    /// carries over between them.
    /// </summary>
    class Commande
    {
        /// <summary>
        /// Syntax line for the command now running, in French or English depending on
        /// Global.LANGUE. Cases assign it before their count check so that msg and msg2 can append
        /// it after their error line. It is never cleared, so cases that never assign it
        /// (dispersion, test_rv, test_p) make msg2 show whatever an earlier command left here. On
        /// the very first call it is null, which string concatenation turns into an empty line.
        /// </summary>
        private string m_texte;

        /// <summary>
        /// Affiche un  message à l'utilisateur
        /// </summary>
        /// <param name="txtOut">Champ text pour la dernière commande</param>
        private void msg(TextBox txtOut)
        {
            // Only the exact value "FR" selects French. "fr", null or any other value falls to the
            // English branch; the same test recurs in every case below, so adding a language means
            // touching each of them.
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Nombre de paramètres invalide." + Environment.NewLine;
            }
            else
            {
                txtOut.Text = txtOut.Text + "Invalid parameters number." + Environment.NewLine;
            }
            // m_texte is appended without a check. A null value becomes an empty string in the
            // concatenation, giving a blank line rather than an exception.
            txtOut.Text = txtOut.Text + m_texte + Environment.NewLine;
            // Setting SelectionStart to TextLength puts the caret after the last character, and
            // ScrollToCaret then brings that point into view, so the newest line is visible. The
            // same pair follows every write in this file.
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            // DoEvents pumps the pending window messages so the text box repaints now instead of
            // after the whole command. It also lets any other queued UI event run at this point,
            // in the middle of GoCommande.
            Application.DoEvents();
            // The system beep plays after the text is visible, marking the line as an error to the
            // user.
            System.Media.SystemSounds.Beep.Play();
        }

        /// <summary>
        /// Affiche un  message à l'utilisateur
        /// </summary>
        /// <param name="txtOut">Champ text pour la dernière commande</param>
        private void msg2(TextBox txtOut)
        {
            // Same language switch as msg: only an exact "FR" gives French.
            if (Global.LANGUE == "FR")
            {
                txtOut.Text = txtOut.Text + "Paramètre incorrect." + Environment.NewLine;
            }
            else
            {
                txtOut.Text = txtOut.Text + "Invalid parameter." + Environment.NewLine;
            }
            // As in msg, m_texte is appended as stored; for the commands that never set it this is
            // the syntax of an earlier command.
            txtOut.Text = txtOut.Text + m_texte + Environment.NewLine;
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();
            System.Media.SystemSounds.Beep.Play();
        }

        /// <summary>
        /// Test si la commande est valide et l execute.
        /// </summary>
        /// <param name="path">Nom du repertoire contenant les fichiers temporaires</param>
        /// <param name="command">Commande à traiter.</param>
        /// <param name="buffer">Image courante.</param>
        /// <param name="header">Entête Fits</param>
        /// <param name="flag_interpol">>Vrai=Interpolation de la valeur des pixels, 
        /// Faux=dans l'autre cas </param>
        /// <param name="frm_disp">Formulaire pour l'étalonnage en longueur d'onde.</param>
        /// <param name="txtOut">Champ text pour la dernière commande</param>
        /// <returns>Retourne vrai si la commande est valide.</returns>
        public bool GoCommande(string path, string command, IMAGE buffer, FITS_2D header, bool flag_interpol, dalsavan.Dispersion frm_disp, TextBox txtOut)
        {           
            // Three processing objects and a FileIO are built on every call, whatever the command.
            // Most cases use only one of them, and several cases build further FileIO or Spectro
            // instances of their own.
            Processing mytraitement = new Processing();
            Processing2 mytraitement2 = new Processing2();
            Processing3 mytraitement3 = new Processing3();
            // mainIO serves l_gainx and l_convertdat; the other file commands create their own
            // FileIO locally.
            FileIO mainIO = new FileIO();

           
            string[] param;
            // Space and tab are the only separators. Commas and quotes are ordinary characters, so
            // a file name can contain neither a blank nor a tab, and a quoted name is split like
            // any other text.
            char[] charSeparators = new char[] { ' ', '\t' };
            // RemoveEmptyEntries collapses runs of separators. For example, "add  a<tab>b c" gives
            // ["add","a","b","c"] and param.Length 4. Length always includes the command word, so
            // a command taking N arguments is checked against N+1.
            param = command.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
            // If command holds only blanks or tabs, param is empty and param[0] throws
            // IndexOutOfRangeException. This line sits outside every try block, so that exception
            // reaches the caller of GoCommande.
            String cde = param[0];

            // The match is ordinal and case-sensitive: "Save" or "ADD" matches no label and falls
            // to default. Some bodies serve two labels: sub and soust, sub2 and soust2, slant and
            // slantx, l_snr and l_rsb.
            switch (cde)
            {
                ///////////////////////////////////////////////////////////////////////
                // Save: sauvegarde une image au format FITS avec appointage astro
                //
                // save [nom]
                //
                case "save":
                    // Every case opens the same way: it echoes the typed line with a "> " prefix,
                    // moves the caret, scrolls and repaints. This way the user sees which command
                    // is running before any slow file work blocks the UI thread.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // The syntax text goes into m_texte before the count check because msg and
                    // msg2 read it from there. If this assignment came after the check, a wrong
                    // count would display the syntax of the previous command.
                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : save [nom]";
                    }
                    else
                    {
                        m_texte = "Syntax: save [nom]";
                    }
                    // Exactly one argument, the file name, is required. "save" alone (Length 1) or
                    // "save a b" (Length 3) stops here before any file is touched.
                    if (param.Length != 2)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        // Only buffer.pic is tested. The image written is the in-memory buffer
                        // passed by the caller, not a file named on the command line; without
                        // pixel data nothing is written.
                        if (buffer.pic != null)
                        {
                            FileIO mySave = new FileIO();
                            // The name is a plain concatenation. With path "C:\obs\" and argument
                            // m31 the target is "C:\obs\m31" followed by Global.FITS, so path has
                            // to end with a directory separator for the file to land inside it.
                            String name = path + param[1] + Global.FITS;
                            // A false result from writeFits32 returns false at once. Nothing is
                            // printed here, no beep plays and the Ok. line is skipped; only an
                            // exception from the call goes to msg2.
                            if (!mySave.writeFits32(name, buffer, header)) return false;
                        }
                        else
                        {
                            // The no-image message is written inline rather than through msg, so
                            // the syntax line in m_texte is not shown. The method then returns
                            // false.
                            if (Global.LANGUE == "FR")
                            {
                                txtOut.Text = txtOut.Text + "Opération impossible : aucune image en mémoire.\r\n";
                            }
                            else
                            {
                                txtOut.Text = txtOut.Text + "Invalid operation, no image in memory.\r\n";
                            }

                            txtOut.SelectionStart = txtOut.TextLength;
                            txtOut.ScrollToCaret();
                            Application.DoEvents();
                            System.Media.SystemSounds.Beep.Play();
                            return false;
                        }
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        // Any exception from building the name or from writeFits32 lands here. It
                        // is discarded, and the user sees only the generic message followed by the
                        // save syntax.
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Crop_0: rogne une image
                // crop_0 [entrée] [sortie] [x1] [y1] [x2] [y2]
                //
                case "crop0":
                    // crop0 takes its window as two corners, x1 y1 then x2 y2, after the input and
                    // output names, so param[3] to param[6] are the coordinates in that order.
                    // Window receives path, both names, the four integers in command-line order
                    // and header by reference.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : crop0 [entrée] [sortie] [x1] [y1] [x2] [y2]";
                    }
                    else
                    {
                        m_texte = "Syntax: crop0 [input] [output] [x1] [y1] [x2] [y2]";
                    }
                    // Six arguments give Length 7. Any other count shows the crop0 syntax and
                    // returns false before anything is parsed.
                    if (param.Length != 7)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String cmd_InName = param[1];
                        String cmd_OutName = param[2];
                        // Convert.ToInt32 on a string accepts only whole numbers in the current
                        // culture. "10" parses; "10.5" raises FormatException and "3000000000"
                        // raises OverflowException. Both are caught below, and Window is not
                        // called.
                        Int32 cmd_x1 = Convert.ToInt32(param[3]);
                        Int32 cmd_y1 = Convert.ToInt32(param[4]);
                        Int32 cmd_x2 = Convert.ToInt32(param[5]);
                        Int32 cmd_y2 = Convert.ToInt32(param[6]);
                        // header goes by reference, so Window may replace the object it refers to.
                        // header is itself a by-value parameter of GoCommande, so such a
                        // replacement is seen by the rest of this call only, not by the method
                        // that called GoCommande.
                        mytraitement.Window(path, cmd_InName, cmd_OutName, cmd_x1, cmd_y1, cmd_x2, cmd_y2, ref header);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Crop: rogne une image
                // crop [entrée] [sortie] [cx] [cy] [wx] [wy]
                //
                case "crop":
                    // crop describes the window by a centre (cx, cy) and requested sizes (wx, wy)
                    // instead of two corners. crop_Window sends back through out_wx and out_wy the
                    // sizes it ended up with, and those are printed before Ok.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : crop [entrée] [sortie] [cx] [cy] [wx] [wy]";
                    }
                    else
                    {
                        m_texte = "Syntax: crop [input] [output] [cx] [cy] [wx] [wy]";
                    }
                    if (param.Length != 7)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String cmd_InName = param[1];
                        String cmd_OutName = param[2];
                        Int32 cmd_cx = Convert.ToInt32(param[3]);
                        Int32 cmd_cy = Convert.ToInt32(param[4]);
                        Int32 cmd_wx = Convert.ToInt32(param[5]);
                        Int32 cmd_wy = Convert.ToInt32(param[6]);
                        // Both outputs start at 0. A ref argument need not be assigned by the
                        // callee, so if crop_Window leaves them alone the report reads wx = 0 - wy
                        // = 0.
                        Int32 out_wx = 0;
                        Int32 out_wy = 0;
                        mytraitement.crop_Window(path, cmd_InName, cmd_OutName, cmd_cx, cmd_cy, cmd_wx, cmd_wy, ref out_wx, ref out_wy, ref header);

                        // This report line has no language switch; the "wx =" and "wy =" labels
                        // are the same in French and English.
                        txtOut.Text = txtOut.Text + "wx = " + out_wx.ToString() + "  -  wy = "+ out_wy.ToString() +Environment.NewLine;
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Add: additionne(+) deux images ou deux spectres
                //
                // add [image 1] [image 2] [résultat]
                //
                case "add":
                    // add and sub share Processing.AddDif and differ only in the integer in fourth
                    // position: 0 here, 1 in sub. This call passes no text box, so AddDif cannot
                    // write progress lines to txtOut for an add.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : add [image 1] [image 2] [résultat]";
                    }
                    else
                    {
                        m_texte = "Syntax: add [image #1] [image #2] [result]";
                    }
                    // Three names are expected: two inputs and the result. param.Length must be 4.
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String cmd_InName1 = param[1];
                        String cmd_InName2 = param[2];
                        String cmd_OutName = param[3];

                        // The names are passed as typed with path given separately. Nothing here
                        // checks that the inputs exist; a missing file surfaces as whatever AddDif
                        // throws, and that lands in msg2.
                        mytraitement.AddDif(path, cmd_InName1, cmd_InName2, 0, cmd_OutName, ref header);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Add2: additionne(+) une valeur à  l image
                //
                // add2 [entrée] [nombre] [résultat]
                //
                case "add2":
                    // add2 parses its second argument as an Int32. "add2 img 100 out" is accepted,
                    // while "add2 img 0.5 out" fails in Convert.ToInt32 and shows msg2. The
                    // command-line order (input, number, output) is the order passed to Add2,
                    // followed by header by reference and txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : add2 [entrée] [nombre] [résultat]";
                    }
                    else
                    {
                        m_texte = "Syntax: add2 [input] [number] [result]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String cmd_InName = param[1];
                        Int32 cmd_bb = Convert.ToInt32(param[2]);
                        String cmd_OutName = param[3];

                        mytraitement.Add2(path, cmd_InName, cmd_bb, cmd_OutName, ref header, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Sub: soustrait(-) deux images ou deux spectres
                //
                // sub [image 1] [image 2] [résultat]
                //
                case "sub":
                case "soust":
                    // This body serves both sub and soust. The call differs from add only in the
                    // mode value 1 and in passing txtOut, so AddDif can write to the box when
                    // subtracting.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : sub [image 1] [image 2] [résultat]";
                    }
                    else
                    {
                        m_texte = "Syntax: sub [image #1] [image #2] [result]";
                    }
                    // Same count as add: three names and Length 4. A fourth token makes the
                    // command fail here even if it looks like a number.
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String cmd_InName1 = param[1];
                        String cmd_InName2 = param[2];
                        String cmd_OutName = param[3];

                        mytraitement.AddDif(path, cmd_InName1, cmd_InName2, 1, cmd_OutName, ref header, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Sub2: soustrait(-) un nombre  
                //
                // sub2 [entrée] [operande] [sortie] [nombre]
                //
                case "sub2":
                case "soust2":
                    // This body serves both sub2 and soust2. Unlike add2, the integer comes last,
                    // after the output name. For example, "sub2 a b c 500" gives In1 = a, In2 = b,
                    // Out = c and bb = 500, and Soust2 receives them in that same order, followed
                    // by header by reference and txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : sub2 [entrée] [operande] [sortie] [nombre]";
                    }
                    else
                    {
                        m_texte = "Syntax: sub2 [input] [operand] [output] [number]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String cmd_In1Name = param[1];
                        String cmd_In2Name = param[2];
                        String cmd_OutName = param[3];
                        // Only whole numbers pass here. Because this is the last token, a command
                        // with a fractional value fails after the three names have been read, but
                        // before Soust2 runs.
                        Int32 cmd_bb = Convert.ToInt32(param[4]);

                        mytraitement.Soust2(path, cmd_In1Name, cmd_In2Name, cmd_OutName, cmd_bb, ref header, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Div: divise / deux images ou deux spectres
                //
                // div [image 1] [image 2] [coefficient] [résultat]
                //
                case "div":
                    // div takes two inputs, a double coefficient and the output. DivImg receives
                    // the output name before the coefficient, so the method's argument order
                    // differs from the command line.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : div [image 1] [image 2] [coefficient] [résultat]";
                    }
                    else
                    {
                        m_texte = "Syntax: div [image #1] [image #2] [coefficient] [result]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String cmd_InName1 = param[1];
                        String cmd_InName2 = param[2];
                        Double cmd_Coef = Convert.ToDouble(param[3]);
                        String cmd_OutName = param[4];

                        mytraitement.DivImg(path, cmd_InName1, cmd_InName2, cmd_OutName, cmd_Coef, ref header);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Multi: multiplie(+) deux images ou deux spectres
                //
                // multi [image 1] [image 2] [coefficient] [résultat]
                //
                case "prod":
                    // The label matched is prod, not multi. The argument layout, the double
                    // coefficient and the reordering (output before coefficient) are the same as
                    // in div, with ProdImg in place of DivImg.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : prod [image 1] [image 2] [coefficient] [résultat]";
                    }
                    else
                    {
                        m_texte = "Syntax: prod [image #1] [image #2] [coefficient] [result]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String cmd_InName1 = param[1];
                        String cmd_InName2 = param[2];
                        Double cmd_Coef = Convert.ToDouble(param[3]);
                        String cmd_OutName = param[4];

                        mytraitement.ProdImg(path, cmd_InName1, cmd_InName2, cmd_OutName, cmd_Coef, ref header);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Multi2: Multiplie(+) une valeur à  l image
                //
                // mult [entrée] [coefficient] [sortie]
                //
                case "mult":
                    // mult works on a single input and a double factor; unlike prod there is no
                    // second image. CoefMult receives input, factor and output in command-line
                    // order, then header by reference.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : mult [entrée] [coefficient] [sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: mult [input] [coefficient] [output]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String cmd_InName = param[1];
                        Double cmd_Val = Convert.ToDouble(param[2]);
                        String cmd_OutName = param[3];
                       
                        mytraitement.CoefMult(path, cmd_InName, cmd_Val, cmd_OutName, ref header);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Offset: ajoute(+) un niveau de luminosité continu uniforme  
                //
                // offset [entrée] [constante] [sortie]
                //
                case "offset":
                    // The constant is parsed as Int32, so only whole values are accepted. "offset
                    // img 100 out" works; "offset img 12.5 out" fails to msg2. Offset receives
                    // input, constant and output in command-line order.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : offset [entrée] [constante] [sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: offset [input] [constant] [output]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String cmd_InName = param[1];
                        Int32 cmd_Val = Convert.ToInt32(param[2]);
                        String cmd_OutName = param[3];

                        mytraitement.Offset(path, cmd_InName, cmd_Val, cmd_OutName, ref header);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // divfit: divise(/) une image par ajustement de polynomes
                //
                // divfit [entrée] [sortie]
                //
                case "divfit":
                    // divfit does not use m_texte. Its syntax and error lines are written inline
                    // in French whatever Global.LANGUE holds, and it is served by Processing2
                    // rather than Processing.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // Two names give Length 3. The inline French syntax is printed instead of
                    // calling msg, so m_texte keeps its previous value.
                    if (param.Length != 3)
                    {
                        txtOut.Text = txtOut.Text + "Syntaxe : divfit [entrée] [sortie] " + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    try
                    {
                        String cmd_InName = param[1];
                        String cmd_OutName = param[2];
                        // Only the two names and header by reference are passed; DivFit receives
                        // no text box, so anything it reports cannot reach txtOut.
                        mytraitement2.DivFit(path, cmd_InName, cmd_OutName, ref header);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        // The inline error repeats msg2's French text and then the syntax. The
                        // beep and the false return give the same outcome as msg2 whatever the
                        // language.
                        txtOut.Text = txtOut.Text + "Paramètre incorrect." + Environment.NewLine;
                        txtOut.Text = txtOut.Text + "Syntaxe : divfit [entrée] [sortie] " + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // subsky: soustrait un fond de ciel ajusté en polynôme à l'image
                //
                // subsky [entrée] [sortie] [ordre]
                //
                case "subsky":
                    // subsky reads an integer order as its third argument and has subsky fill
                    // nb_point by reference. The count is printed with a French label in either
                    // language, just before Ok.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : subsky [entrée] [sortie] [ordre]";
                    }
                    else
                    {
                        m_texte = "Syntax: subsky [input] [output] [degree]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String cmd_InName = param[1];
                        String cmd_OutName = param[2];
                        Int32 cmd_ordre = Convert.ToInt32(param[3]);
                        // nb_point starts at 0. If subsky leaves it untouched, the report shows 0.
                        Int32 nb_point = 0;
                        // The arguments reach subsky as input, output, order, then the ref count
                        // and header; no text box is passed.
                        mytraitement.subsky(path, cmd_InName, cmd_OutName, cmd_ordre, ref nb_point, ref header);

                        txtOut.Text = txtOut.Text + "Nombre de pointages = " + nb_point.ToString() + Environment.NewLine;
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // subsky2: soustrait un fond de ciel ajusté en polynôme à l'image
                //
                // subsky2 [entrée] [sortie] [ordre] [seuil]
                //
                case "subsky2":
                    // subsky2 adds an integer threshold as fourth argument and passes txtOut;
                    // otherwise it runs like subsky. It calls subsky_mask, and the count label
                    // after it is again French only.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : subsky [entrée] [sortie] [ordre] [seuil]";
                    }
                    else
                    {
                        m_texte = "Syntax: subsky [input] [output] [degree] [thershold]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String cmd_InName = param[1];
                        String cmd_OutName = param[2];
                        Int32 cmd_ordre = Convert.ToInt32(param[3]);
                        // The threshold is an Int32, so "subsky2 a b 2 150" works while a
                        // fractional threshold fails to msg2.
                        Int32 cmd_bb = Convert.ToInt32(param[4]);
                        Int32 nb_point = 0;
                        mytraitement.subsky_mask(path, cmd_InName, cmd_OutName, cmd_ordre, cmd_bb, ref nb_point, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Nombre de pointages = " + nb_point.ToString() + Environment.NewLine;
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // trans: translation d'une image (0 == XCUBE)
                //
                // trans [entrée] [sortie] [dx] [dy]
                //
                case "trans":
                    // trans parses dx and dy as doubles, so fractional shifts such as 0.5 are
                    // passed on unrounded. This case prints no Ok. on success; any report comes
                    // from TransImage through txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : trans [entrée] [sortie] [dx] [dy]";
                    }
                    else
                    {
                        m_texte = "Syntax: trans [input] [output] [dx] [dy]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Double dx = Convert.ToDouble(param[3]);
                        Double dy = Convert.ToDouble(param[4]);
                        // TransImage receives the names, both shifts, header by reference and
                        // txtOut, in that order.
                        mytraitement.TransImage(path, in_name, out_name, dx, dy, ref header, txtOut);
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // rot: rotation d'une image (0 == XCUBE)
                //
                // rot [entrée] [sortie] [x] [y] [angle]
                //
                case "rot":
                    // rot parses the centre and the angle as doubles. Nothing here converts the
                    // angle's units; it goes to RotImage exactly as typed.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : rot [entrée] [sortie] [x] [y] [angle]";
                    }
                    else
                    {
                        m_texte = "Syntax: rot [input] [output] [x] [y] [angle]";
                    }
                    // Five arguments (input, output, x, y, angle) make Length 6.
                    if (param.Length != 6)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Double rot_x = Convert.ToDouble(param[3]);
                        Double rot_y = Convert.ToDouble(param[4]);
                        Double angle = Convert.ToDouble(param[5]);
                        // As with trans, success adds no Ok. line. The user sees only what
                        // RotImage writes to txtOut.
                        mytraitement.RotImage(path, in_name, out_name, rot_x, rot_y, angle, ref header, txtOut);
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // keystone: correction de gamma d'une image (0 == XCUBE)
                //
                // keystone [entrée] [sortie] [gamma] [y0]
                //
                case "keystone":
                    // keystone reads gamma and y0 as doubles and hands them, with header by
                    // reference and txtOut, to KeystoneImage. Success prints no Ok. line here.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : keystone [entrée] [sortie] [gamma] [y0]";
                    }
                    else
                    {
                        m_texte = "Syntax: keystone [input] [output] [gamma] [y0]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Double gamma = Convert.ToDouble(param[3]);
                        Double y0 = Convert.ToDouble(param[4]);
                        mytraitement.KeystoneImage(path, in_name, out_name, gamma, y0, ref header, txtOut);
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;

                ///////////////////////////////////////////////////////////////////////
                // L_add: profils de raies : fait la moyenne entre y1 et y2
                //
                // l_add [image] [profil] [y1] [y2]
                //
                case "l_add":
                    // l_add reads the rows y1 and y2 as integers. Processing.l_add receives only
                    // path, the image name, the profile name and the two rows, with no header or
                    // text box, so it cannot report to txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe :  l_add [image] [profil] [y1] [y2]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_add [image] [profile] [y1] [y2]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String name = param[2];
                        // No order is imposed on y1 and y2; "l_add img p 120 80" passes 120 and 80
                        // unchanged, leaving any swap to l_add.
                        Int32 y1 = Convert.ToInt32(param[3]);
                        Int32 y2 = Convert.ToInt32(param[4]);

                        mytraitement.l_add(path, in_name, name, y1, y2);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // L_CopyAdd: copie un profil de raie plusieurs fois
                //
                // l_copyadd [input] [output] [number] [nbin]
                //
                case "l_copyadd":
                    // l_copyadd is served by a new Spectro instead of the Processing objects. It
                    // is one of the few profile commands that receives flag_interpol, the caller's
                    // interpolation choice. The third argument goes into cmd_binNumber and the
                    // fourth into nb_add.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe :  l_copyadd [entrée] [sortie] [nombre total] [nb add]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_copyadd [input] [output] [total number] [number to add]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        // Both counts are Int32. A fractional or non-numeric count stops the
                        // command in msg2 before the Spectro is built.
                        Int32 cmd_binNumber = Convert.ToInt32(param[3]);
                        Int32 nb_add = Convert.ToInt32(param[4]);

                        Spectro mySpec = new Spectro();
                        mySpec.copyadd(path, in_name, out_name, cmd_binNumber, nb_add, flag_interpol, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
             //////////////////////////////////////////////////////////////////////
             // l_rename: renomme les profils [genre_1.dat] --> [genre_<integer>.dat]
             //
             // l_rename l_rename [input] [outout] [nombre]
             //
                case "l_rename":
                    // l_rename takes the input generic name, the output generic name and an
                    // integer count, and passes them with txtOut to Spectro.RenameProfils.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe :  l_rename l_rename [entrée] [sortie] [nombre]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_rename [input] [output] [number]";
                    }
                    // Three arguments give Length 4. A missing count is caught here and does not
                    // reach Convert.ToInt32.
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Int32 nb = Convert.ToInt32(param[3]);

                        Spectro mySpec = new Spectro();
                        mySpec.RenameProfils(path, in_name, out_name, nb, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // L_Opt: profils de raies, recherche du maximum
                //
                // l_opt [image] [profil] [y1] [y2]
                //
                case "l_opt":
                    // l_opt has the same shape as l_add: image, profile, integer y1 and y2. It
                    // calls Processing.l_opt without header or text box.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_opt [image] [profil] [y1] [y2]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_opt [image] [profile] [y1] [y2]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String name = param[2];
                        Int32 y1 = Convert.ToInt32(param[3]);
                        Int32 y2 = Convert.ToInt32(param[4]);

                        mytraitement.l_opt(path, in_name, name, y1, y2);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // L_Opt5: profils de raies, recherche du maximum
                //
                // l_opt5 [image] [profil] [y1] [y2]
                //
                case "l_opt5":
                    // l_opt5 repeats the l_opt layout and differs only in calling
                    // Processing.l_opt5; argument count and types are the same.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_opt5 [image] [profil] [y1] [y2]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_opt5 [image] [profile] [y1] [y2]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String name = param[2];
                        Int32 y1 = Convert.ToInt32(param[3]);
                        Int32 y2 = Convert.ToInt32(param[4]);

                        mytraitement.l_opt5(path, in_name, name, y1, y2);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // L_Opt6: profils de raies, recherche du maximum
                //
                // l_opt6 [image] [profil] [y1] [y2] [coef]
                //
                case "l_opt6":
                    // l_opt6 adds a double coef as fifth argument, giving Length 6. Two more
                    // values, 1.7 and 0.376, are fixed here and always sent as coef1 and coef2, so
                    // the command line cannot change them.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_opt6 [image] [profil] [y1] [y2] [coef]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_opt6 [image] [profile] [y1] [y2] [coef]";
                    }
                    if (param.Length != 6)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String name = param[2];
                        Int32 y1 = Convert.ToInt32(param[3]);
                        Int32 y2 = Convert.ToInt32(param[4]);
                        Double coef = Convert.ToDouble(param[5]);
                        Double coef1 = 1.7;
                        Double coef2 = .376;

                        mytraitement.l_opt6(path, in_name, name, y1, y2, coef, coef1, coef2);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////
                //  L_Sky: fond de ciel spectral, linéaire par segment
                //
                // l_sky [entrée] [sortie] [y11] [y12] [y21] [y22]
                //
                case "l_sky":
                    // l_sky reads four integer rows, y11 y12 y21 y22, after the two names. header
                    // is passed without ref, so l_sky receives the current header object and
                    // cannot replace the header variable of this call.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_sky [entrée] [sortie] [y11] [y12] [y21] [y22]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_sky [input] [output] [y11] [y12] [y21] [y22]";
                    }
                    if (param.Length != 7)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Int32 y11 = Convert.ToInt32(param[3]);
                        Int32 y12 = Convert.ToInt32(param[4]);
                        Int32 y21 = Convert.ToInt32(param[5]);
                        Int32 y22 = Convert.ToInt32(param[6]);

                        // The rows go in command-line order after header. No text box is passed,
                        // so the only feedback is the Ok. line or msg2.
                        mytraitement.l_sky(path, in_name, out_name, header, y11, y12, y21, y22);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                /////////////////////////////////////////////////////////////////////
                //  L_Sky2: fond de ciel spectral, polynomial  2iem ordre
                //
                // l_sky2 [entrée] [sortie] [y11] [y12] [y21] [y22]
                //
                case "l_sky2":
                    // l_sky2 uses the same six-argument layout and value-passed header as l_sky;
                    // only the Processing method called differs.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_sky2 [entrée] [sortie] [y11] [y12] [y21] [y22]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_sky2 [input] [output] [y11] [y12] [y21] [y22]";
                    }
                    if (param.Length != 7)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Int32 y11 = Convert.ToInt32(param[3]);
                        Int32 y12 = Convert.ToInt32(param[4]);
                        Int32 y21 = Convert.ToInt32(param[5]);
                        Int32 y22 = Convert.ToInt32(param[6]);

                        mytraitement.l_sky2(path, in_name, out_name, header, y11, y12, y21, y22);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                /////////////////////////////////////////////////////////////////////
                // tilt : redresse une image selon la courbure du spectre
                //
                // tilt [entrée] [sortie] [x0] [facteur_hyperbole]
                //
                case "tilt":
                    // tilt reads an integer x0 and a double coefficient and forwards
                    // flag_interpol, so the caller's interpolation setting decides how Tilt22
                    // resamples.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : tilt [entrée] [sortie] [x0] [alpha]";
                    }
                    else
                    {
                        m_texte = "Syntax: tilt [input] [output] [x0] [alpha]";
                    }
                    // Four arguments give Length 5. This count check still goes through msg and
                    // returns false, like the other cases.
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Int32 x0 = Convert.ToInt32(param[3]);
                        Double cmd_coef = Convert.ToDouble(param[4]);
                        // header is passed without ref here, as in slant and smile.
                        mytraitement.Tilt22(path, in_name, out_name, header, x0, cmd_coef, flag_interpol);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch(Exception err)
                    {
                        // This handler differs from the others. It shows the exception in a modal
                        // MessageBox using its full ToString text, which includes the stack trace,
                        // and it does not return. Control reaches break, so GoCommande returns
                        // true after a failed tilt and prints no syntax line.
                        MessageBox.Show("Erreur : " + err);
                    }
                    break;
                /////////////////////////////////////////////////////////////////////
                // slant : translation d'une image
                //
                // slant [entrée] [sortie] [y0] [facteur_hyperbole]
                //
                case "slant":
                case "slantx":
                    // This body serves both slant and slantx. y0 is an integer and alpha a double;
                    // Slant22 receives header without ref plus flag_interpol. slanty, further
                    // down, is a separate case served by Slanty.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : slant [entrée] [sortie] [y0] [alpha]";
                    }
                    else
                    {
                        m_texte = "Syntax: slant [input] [output] [y0] [alpha]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        // Convert.ToInt32 rejects a fractional y0 such as "100.5", which sends the
                        // command to msg2 before Slant22 runs.
                        Int32 y0 = Convert.ToInt32(param[3]);
                        Double cmd_coef = Convert.ToDouble(param[4]);
                        mytraitement.Slant22(path, in_name, out_name, header, y0, cmd_coef, flag_interpol);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // smile : translation d'une image (Effet smile)
                //
                // smile [entrée] [sortie] [y0] [rayon]
                //
                case "smile":
                    // smile reads an integer y0 and a double radius. It passes header without ref
                    // and forwards flag_interpol, the same handling as slant.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : smile [entrée] [sortie] [y0] [rayon]";
                    }
                    else
                    {
                        m_texte = "Syntax: smile [input] [output] [y0] [radius]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Int32 y0 = Convert.ToInt32(param[3]);
                        Double cmd_r0 = Convert.ToDouble(param[4]);
                        mytraitement.Smile(path, in_name, out_name, header, y0, cmd_r0, flag_interpol);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // L_drizzle: sous resolution spectrale
                //
                // l_drizzle [image] [profil]
                //
                case "l_drizzle":
                    // l_drizzle writes its syntax and error lines inline in French and never
                    // touches m_texte. Only the two names come from the command line; the other
                    // values are fixed in the calls below.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // Two names give Length 3. The inline message and the beep replace msg here.
                    if (param.Length != 3)
                    {
                        txtOut.Text = txtOut.Text + "Syntaxe : l_drizzle [image] [profil]" + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String name = param[2];
                        // _y starts as a one-element array. find_x_pos receives it by reference
                        // and may replace it, and whatever array it holds afterwards is the one
                        // passed to dithering_profil.
                        double[] _y = new double[1];
                        // 20 and 220 are fixed and go to both calls in the same positions, and the
                        // 2 given to dithering_profil is fixed as well. The two calls must stay in
                        // this order because the second uses the _y left by the first. No Ok. line
                        // follows on success.
                        mytraitement2.find_x_pos(path, in_name, 20, 220, ref _y, ref header, txtOut);
                        mytraitement2.dithering_profil(path, in_name, 20, 220, _y, 2, name, ref header, txtOut);
                    }
                    catch
                    {
                        // A failure in either call ends here with an inline French message naming
                        // the command, then a beep and false.
                        txtOut.Text = txtOut.Text + "Exécution incorrecte de l_drizzle" + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_correl2: recherche la corrélation (xcross) entre 2 profils
                //
                // l_correl [profil #1] [profil #2]
                //
                case "l_correl":
                    // The command word is l_correl; the call goes to Processing2.l_correl2 with
                    // the two profile names and txtOut. No output file name is taken, so any
                    // result is written to the box.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_correl [profil #1] [profil #2]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_correl [profile #1] [profile #2]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name1 = param[1];
                        string in_name2 = param[2];
                        mytraitement2.l_correl2(path, in_name1, in_name2, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_shift: modifie la longueur d'onde de départ du profil
                //
                // l_shift [profil d'entrée] [profil de sortie] [valeur de décalage] 
                //
                case "l_shift":
                    // l_shift reads a double shift value as its third argument and passes it after
                    // the input and output names to Processing2.l_shift.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_shift [profil d'entrée] [profil de sortie] [valeur de décalage] ";
                    }
                    else
                    {
                        m_texte = "Syntax: l_shift [input profile] [output profile] [shift value]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name1 = param[1];
                        string in_name2 = param[2];
                        // The shift is culture-dependent: "l_shift a b 1,5" parses under French
                        // settings, while under the same settings "1.5" is not read as a decimal
                        // number and ends in msg2.
                        Double cmd_bb = Convert.ToDouble(param[3]);
                        mytraitement2.l_shift(path, in_name1, in_name2, cmd_bb, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_shift2: modifie la longueur d'onde de départ du profil
                //
                // l_shift2 [profil d'entrée] [profil de sortie] [constante de décalage] 
                //
                case "l_shift2":
                    // l_shift2 has the same layout as l_shift but calls Processing2.l_shift2; the
                    // third argument is again a double.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_shift2 [profil d'entrée] [profil de sortie] [constante de décalage] ";
                    }
                    else
                    {
                        m_texte = "Syntax: l_shift2 [input profile] [output profile] [constant value]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name1 = param[1];
                        string in_name2 = param[2];
                        Double cmd_bb = Convert.ToDouble(param[3]);
                        mytraitement2.l_shift2(path, in_name1, in_name2, cmd_bb, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // L_job: spectre ILS micro
                //
                // l_job [profil d'entrée] [valeur] [profil de sortie]
                //
                case "l_job":
                    // l_job has a French-only inline syntax. The number is the middle argument:
                    // "l_job in 1.5 out" gives cmd_bb = 1.5 and name = out, and l_ILS_micro
                    // receives input, output, then the value.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // Three arguments give Length 4. This case does not set m_texte, which keeps
                    // its previous value.
                    if (param.Length != 4)
                    {
                        txtOut.Text = txtOut.Text + "Syntaxe : l_job [profil d'entrée] [valeur] [profil de sortie]" + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        Double cmd_bb = Convert.ToDouble(param[2]);
                        string name = param[3];
                        mytraitement2.l_ILS_micro(path, in_name, name, cmd_bb, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        // The inline failure message names l_job in French, and the method returns
                        // false after the beep.
                        txtOut.Text = txtOut.Text + "Exécution incorrecte de l_job" + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_erase : efface une bande de longueur d'onde 
                //
                // l_erase [profil d'entrée] [profil de sortie] [lambda1] [lambda2]
                //
                case "l_erase":
                    // l_erase reads lambda1 and lambda2 as doubles and passes them in typed order;
                    // nothing here checks that lambda1 is below lambda2.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_erase [profil d'entrée] [profil de sortie] [lambda1] [lambda2]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_erase [input profile] [output profile] [lambda1] [lambda2]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name1 = param[1];
                        string in_name2 = param[2];
                        Double lambda1 = Convert.ToDouble(param[3]);
                        Double lambda2 = Convert.ToDouble(param[4]);
                        mytraitement2.l_erase(path, in_name1, in_name2, lambda1, lambda2, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                //  l_mean: mesure la moyenne d'un profil entre lambda1 et lambda2
                //
                // l_mean [profil] [lambda1] [lambda2]
                //
                case "l_mean":
                    // l_mean takes a profile and two bounds but no output name. The values go to
                    // Processing2.l_mean_median with txtOut, so anything it reports appears in the
                    // box before Ok.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_mean [profil] [lambda1] [lambda2]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_mean [profile] [lambda1] [lambda2]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        Double lambda1 = Convert.ToDouble(param[2]);
                        Double lambda2 = Convert.ToDouble(param[3]);
                        mytraitement2.l_mean_median(path, in_name, lambda1, lambda2, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // l_merge: concatène 2 profils
                // 
                // l_merge [profil 1] [profil 2] [profil de sortie]
                //
                case "l_merge":
                    // l_merge passes two input profiles and an output name to
                    // Processing.merge_spectre. No header or text box is passed, so the only
                    // feedback is Ok. or msg2.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_merge [profil 1] [profil 2] [profil de sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_merge [profile #1] [profile #2] [output profile]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name1 = param[1];
                        string in_name2 = param[2];
                        string name = param[3];

                        mytraitement.merge_spectre(path, in_name1, in_name2, name);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // L_continuum: spectre continu (magnitude = -10)
                //
                // l_continuum [profil d'entrée] [profil du continuum]
                //
                case "l_continuum":
                    // l_continuum writes its syntax and error inline in French and leaves m_texte
                    // alone. It passes the input and continuum names to Processing2.find_continuum
                    // with txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (param.Length != 3)
                    {
                        txtOut.Text = txtOut.Text + "Syntaxe : l_continuum [profil d'entrée] [profil du continuum]" + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        mytraitement2.find_continuum(path, in_name, name, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        txtOut.Text = txtOut.Text + "Exécution incorrecte de l_continuum" + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_resample: rééchantillonne un profil de raie
                //
                // l_resample [profil d'entrée] [profil de sortie] [pas]
                //
                case "l_resample":
                    // l_resample reads the step as a double and passes it after the two names to
                    // make_resample. A zero or negative step is not rejected here.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_resample [profil d'entrée] [profil de sortie] [pas]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_resample [input profile] [output profile] [step]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Double pas = Convert.ToDouble(param[3]);

                        mytraitement2.make_resample(path, in_name, out_name, pas, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // L_wave_scale: multiplie une courbe par un coefficient (scale)
                //
                // l_wave_scale [profil d'entrée] [profil de sortie] [coefficient]
                //
                case "l_wave_scale":
                    // l_wave_scale reads a double coefficient and calls Processing2.wave_scale
                    // with input, output, coefficient and txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_wave_scale [profil d'entrée] [profil de sortie] [coefficient]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_wave_scale [input profile] [output profile] [coefficient]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Double val = Convert.ToDouble(param[3]);

                        mytraitement2.wave_scale(path, in_name, out_name, val, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // L_power: multiplie une courbe par une logarithme du coefficient 
                //
                // l_power [profil d'entrée] [profil de sortie] [puissance]
                //
                case "l_power":
                    // l_power has the same three-argument shape as l_wave_scale; the double goes
                    // to Processing2.l_power.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_power [profil d'entrée] [profil de sortie] [puissance]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_power [input profile] [output profile] [power]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Double val = Convert.ToDouble(param[3]);

                        mytraitement2.l_power(path, in_name, out_name, val, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // loadppm: Charge une image ppm
                //
                // loadppm [image ppm] [image sortie]
                //
                case "loadppm":
                    // loadppm reads a PPM named by the first argument and produces a FITS under
                    // the second; both names go to loadppm, which builds the file paths from path.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : loadppm [nom de l'image d'entrée (ppm)] [nom de l'image de sortie (fits)]";
                    }
                    else
                    {
                        m_texte = "Syntax: loadppm [input image (ppm)] [output image (fits)]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {                      
                        string inppmName = param[1];
                        string outFitsName = param[2];

                        FileIO myIO = new FileIO();
                        // buffer and header are passed by reference, but both are by-value
                        // parameters of GoCommande, so any variable replacement made by loadppm
                        // stays inside this call. A false result prints a French-only message and
                        // still reaches break, so GoCommande returns true.
                        if (!myIO.loadppm(path, inppmName, outFitsName, ref buffer, ref header))
                        {
                            txtOut.Text = txtOut.Text + "Problème de lecture du fichier ppm." + Environment.NewLine;
                        }
                        else
                        {
                            txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        }
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Coef: calcule le rapport de deux coefficient
                //
                // coef [A] [B] --> A/B
                //
                case "coef":
                    // coef computes A / B from two doubles and touches no file, which makes it
                    // usable as a calculator from the command line.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : coef [A] [B]";
                    }
                    else
                    {
                        m_texte = "Syntax: coef [A] [B]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        Double _a = Convert.ToDouble(param[1]);
                        Double _b = Convert.ToDouble(param[2]);
                        Double _c = 0;

                        // An exact zero divisor gives the fixed value 1e20 instead of infinity.
                        // "coef 6 3" prints 2 and "coef 6 0" prints 1E+20. Only exactly 0 takes
                        // this branch; a very small B such as 1e-300 is still divided.
                        if (_b != 0)
                        {
                             _c = _a / _b;
                        }
                        else
                        {
                            _c = 1e20;
                        }

                        // The result is formatted with the current culture, so under French
                        // settings 2.5 prints as 2,5.
                        txtOut.Text = txtOut.Text + "A / B = " + _c.ToString() + Environment.NewLine;
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Clear: efface les fichiers temporaires d'un repertoire
                //
                // clear
                //
                case "clear":
                    // clear works on path itself and accepts no argument; anything after the word
                    // fails the count check with an inline French syntax line.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (param.Length != 1)
                    {
                        txtOut.Text = txtOut.Text + "Syntaxe : clear" + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    try
                    {
                        DialogResult myRes;

                        if (Global.LANGUE == "FR")
                        {
                            // Button2, No, is the default, so pressing Enter on the dialog cancels
                            // and deletes nothing.
                            myRes = MessageBox.Show("Voulez-vous réellement effacer les fichiers temporaires du répertoire " + path, "Clear", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                        }
                        else
                        {
                            myRes = MessageBox.Show("Are you to delete all temporary file of directory " + path, "Clear", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                        }
                        // Declining skips deletion, but execution still continues to the Ok. line
                        // and the method returns true.
                        if (myRes == DialogResult.Yes)
                        {
                            // The first pass deletes every file directly in path whose name starts
                            // with "@", the second every one starting with "#"; subfolders are not
                            // searched. Each name is printed before File.Delete, so if a delete
                            // throws, the last printed name is the file that failed and later
                            // files stay in place.
                            foreach (string existingFile in Directory.GetFiles(path, "@*.*", SearchOption.TopDirectoryOnly))
                            {
                                if (Global.LANGUE == "FR")
                                {
                                    txtOut.Text = txtOut.Text + "Suppression du fichier : " + existingFile + Environment.NewLine;
                                    txtOut.SelectionStart = txtOut.TextLength;
                                    txtOut.ScrollToCaret();
                                    Application.DoEvents();
                                }
                                else
                                {
                                    txtOut.Text = txtOut.Text + "Delete file : " + existingFile + Environment.NewLine;
                                    txtOut.SelectionStart = txtOut.TextLength;
                                    txtOut.ScrollToCaret();
                                    Application.DoEvents();
                                }
                                System.IO.File.Delete(existingFile);
                            }
                            foreach (string existingFile in Directory.GetFiles(path, "#*.*", SearchOption.TopDirectoryOnly))
                            {
                                if (Global.LANGUE == "FR")
                                {
                                    txtOut.Text = txtOut.Text + "Suppression du fichier : " + existingFile + Environment.NewLine;
                                    txtOut.SelectionStart = txtOut.TextLength;
                                    txtOut.ScrollToCaret();
                                    Application.DoEvents();
                                }
                                else
                                {
                                    txtOut.Text = txtOut.Text + "Delete file : " + existingFile + Environment.NewLine;
                                    txtOut.SelectionStart = txtOut.TextLength;
                                    txtOut.ScrollToCaret();
                                    Application.DoEvents();
                                }
                                System.IO.File.Delete(existingFile);
                            }
                        }

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        // An exception from GetFiles or Delete ends here with an inline French
                        // message, a beep and false; files already deleted stay deleted.
                        txtOut.Text = txtOut.Text + "Exécution incorrecte de clear" + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Put: met un pixel à une valeur donnée
                //
                // put [entrée] [sortie] [X] [Y] [V]
                //
                case "put":
                    // put reads X, Y and V as Int32, so a fractional pixel value is rejected with
                    // msg2. PutPixel receives input, output, x, y, value and header by reference.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : put [entrée] [sortie] [X] [Y] [V]";
                    }
                    else
                    {
                        m_texte = "Syntax: put [input] [output] [X] [Y] [V]";
                    }
                    // Five arguments give Length 6; the output name is required even when it
                    // equals the input.
                    if (param.Length != 6)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String cmd_InName = param[1];
                        String cmd_OutName = param[2];
                        Int32 cmd_x = Convert.ToInt32(param[3]);
                        Int32 cmd_y = Convert.ToInt32(param[4]);
                        Int32 cmd_v = Convert.ToInt32(param[5]);
                        mytraitement.PutPixel(path, cmd_InName, cmd_OutName, cmd_x, cmd_y, cmd_v, ref header);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Get: Récupère la valeur d'un pixel
                // 
                // get [entrée] [X] [Y]
                //
                case "get":
                    // get reads a pixel through GetPixel, which returns the value by reference as
                    // an Int32. The printed line repeats X and Y with V; this case prints no Ok.
                    // line.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : get [entrée] [X] [Y]";
                    }
                    else
                    {
                        m_texte = "Syntax: get [input] [X] [Y]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String cmd_InName = param[1];
                        Int32 cmd_x = Convert.ToInt32(param[2]);
                        Int32 cmd_y = Convert.ToInt32(param[3]);
                        // cmd_v starts at 0, so if GetPixel leaves it unassigned the report shows
                        // V = 0.
                        Int32 cmd_v = 0;
                        mytraitement.GetPixel(path, cmd_InName, cmd_x, cmd_y, ref cmd_v, ref header);

                        txtOut.Text = txtOut.Text + "X = " + cmd_x.ToString() + "   Y = " + cmd_y.ToString() + "   V = " + cmd_v.ToString() + Environment.NewLine;                     
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // convert_index: convertit une séquence de fichiers PNG --> IUF
                // 
                // convert_index [entrée] [sortie] [nb]
                //
                case "convert_index":
                    // convert_index reads input name, output name and an integer count, and passes
                    // true as a fixed flag to Convert_Index.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : convert_index [entrée] [sortie] [nombre d'images]";
                    }
                    else
                    {
                        m_texte = "Syntax: convert_index [input] [output] [number]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Int32 nb = Convert.ToInt32(param[3]);
                        FileIO myIO = new FileIO();
                        // If Convert_Index returns false the method returns false at once, with no
                        // message or beep here; any explanation has to come from Convert_Index
                        // through txtOut.
                        if (!myIO.Convert_Index(path, in_name, out_name, nb, true, ref header, txtOut))
                        {
                            return false;
                        }
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // Miles : Met à jour à la libraire MILES
                //
                // miles
                //
                case "miles":
                    // miles takes no argument. It calls Web.MilesDataBase3 with header by
                    // reference and txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (param.Length != 1)
                    {
                        txtOut.Text = txtOut.Text + "Syntaxe : miles" + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    try
                    {
                        Web myWeb = new Web();
                        myWeb.MilesDataBase3(ref header, txtOut);
                       
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        // The catch prints the French parameter error even though no parameter was
                        // parsed, since any exception from MilesDataBase3 lands here.
                        txtOut.Text = txtOut.Text + "Paramètre incorrect." + Environment.NewLine;
                        txtOut.Text = txtOut.Text + "Syntaxe : miles" + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_norm        : normalise un profil
                //
                // l_norm input output [number] [lambda1] [lambda2]
                //
                case "l_norm":
                    // l_norm reads an integer count and two double wavelength bounds, and passes
                    // them after the two names to Processing2.l_norme with txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_norm [entrée] [sortie] [nombre] [lambda1] [lambda2]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_norm [input] [ouput] [number] [lambda1] [lambda2]";
                    }
                    if (param.Length != 6)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        // For example, "l_norm a b 10 6500 6600" gives nb = 10, lambda1 = 6500 and
                        // lambda2 = 6600.
                        Int32 nb = Convert.ToInt32(param[3]);
      
                        Double lambda1 = Convert.ToDouble(param[4]);
                        Double lambda2 = Convert.ToDouble(param[5]);

                        mytraitement2.l_norme(path, in_name, out_name, nb, lambda1, lambda2, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_gainx       : comparaison de profils dans une zone
                //
                // l_gainx input output x1 y1 x2 y2
                //
                case "l_gainx":
                    // Unlike most cases, l_gainx does its own load, process and write. It uses a
                    // French-only inline syntax and leaves m_texte alone.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (param.Length != 7)
                    {
                        txtOut.Text = txtOut.Text + "Syntaxe : l_gainx [entrée] [sortie] [x1] [y1] [x2] [y2]" + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];

                        Int32 x1 = Convert.ToInt32(param[3]);
                        Int32 y1 = Convert.ToInt32(param[4]);
                        Int32 x2 = Convert.ToInt32(param[5]);
                        Int32 y2 = Convert.ToInt32(param[6]);

                        IMAGE image = new IMAGE();
                        // mainIO.LoadImage fills a fresh IMAGE and header from path + name +
                        // Global.FITS. A false result returns false with no message, before
                        // l_gainx runs.
                        if (!mainIO.LoadImage(path + in_name + Global.FITS, ref image, ref header)) return false;
                        // Processing.l_gainx changes the image in memory through ref, using the
                        // four integer corners in command-line order.
                        mytraitement.l_gainx(ref image, x1, y1, x2, y2);
                        // The modified image is written with the header loaded above. If
                        // writeFits32 returns false the method returns false silently, and the
                        // input file is left unchanged.
                        if (!mainIO.writeFits32(path + out_name + Global.FITS, image, header)) return false;

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        txtOut.Text = txtOut.Text + "Paramètre incorrect." + Environment.NewLine;
                        txtOut.Text = txtOut.Text + "Syntaxe : l_gainx [entrée] [sortie] [x1] [y1] [x2] [y2]" + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // Unzip : décompresse un fichier économisant de l'espace disque
                //
                // unzip [fichier zip]
                //
                case "unzip":
                    // unzip takes one archive name and hands it with path and txtOut to a local
                    // FileIO; extraction details belong to FileIO.unzip.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : unzip [fichier zip]";
                    }
                    else
                    {
                        m_texte = "Syntax: unzip [zip file]";
                    }
                    if (param.Length != 2)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string zipName = param[1];
                        FileIO myIO = new FileIO();
                        myIO.unzip(path, zipName, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // dithering2D : sous echantillonage sur 2 axes
                //
                // dithering [séquence d'entrée] [nombre] [image de sortie]
                //
                case "dithering":
                    // dithering writes its syntax and error inline in French. The syntax shown
                    // there includes a fourth argument, resolution, which the count check of 5
                    // requires.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (param.Length != 5)
                    {
                        txtOut.Text = txtOut.Text + "Syntaxe : dithering [séquence d'entrée] [nombre] [image de sortie] [resolution]" + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        Int32 nb = Convert.ToInt32(param[2]);
                        string out_name = param[3];
                        Double cmd_inv = Convert.ToDouble(param[4]);
                        // The command-line order is input, count, output, resolution, but
                        // dithering2D receives input, output, resolution, count. For example,
                        // "dithering seq 10 out 0.5" passes out, 0.5 and 10 in that order.
                        mytraitement2.dithering2D(path, in_name, out_name, cmd_inv, nb, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        txtOut.Text = txtOut.Text + "Paramètre incorrect." + Environment.NewLine;
                        txtOut.Text = txtOut.Text + "Syntaxe : dithering [séquence d'entrée] [nombre] [image de sortie] [resolution]" + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_fill: profil synthétique Gaussien  (flat)
                //
                // l_fill [sortie] [lambda1] [lambda2] [pas] [intensité]
                //
                case "l_fill":
                    // l_fill reads no input profile: the output name, two wavelength bounds, a
                    // step and an intensity, all doubles after the name. Spectro.l_fill receives
                    // them in that order without txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_fill [sortie] [lambda1] [lambda2] [pas] [intensité]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_fill [output] [lambda1] [lambda2] [step] [intensity]";
                    }
                    if (param.Length != 6)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string out_name = param[1];
                        Double lambda1 = Convert.ToDouble(param[2]);
                        Double lambda2 = Convert.ToDouble(param[3]);
                        // lambda3 holds the step, the fourth argument, despite its name.
                        Double lambda3 = Convert.ToDouble(param[4]);
                        Double backg = Convert.ToDouble(param[5]);

                        Spectro mySpec = new Spectro();
                        mySpec.l_fill(path, out_name, lambda1, lambda2, lambda3, backg);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // scale : modifie la taille d'une image (loupe)
                //
                // scale [entree] [sortie] [facteur_x] [facteur_y] [mode]
                //
                case "scale":
                    // scale reads double factors for x and y and an integer mode. scale2D is
                    // always given 1 in the seventh position, so that value cannot be chosen from
                    // the command line.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : scale [entree] [sortie] [facteur_x] [facteur_y] [mode]";
                    }
                    else
                    {
                        m_texte = "Syntax: scale [input] [output] [x_factor] [y_factor] [mode]";
                    }
                    if (param.Length != 6)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string cmd_in = param[1];
                        string cmd_out = param[2];
                        Double factor_x = Convert.ToDouble(param[3]);
                        Double factor_y = Convert.ToDouble(param[4]);
                        Int32 mode = Convert.ToInt32(param[5]);
                        Int32 out_sx = 0;
                        Int32 out_sy = 0;
                        // The mode goes before the factors in the call although it is typed after
                        // them on the command line.
                        mytraitement.scale2D(path, cmd_in, cmd_out, mode, factor_x, factor_y, 1, ref out_sx, ref out_sy, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // fill_area   : remplie une image (TV) entre les coordonnées x1 x2 et y1 y2
                //
                // fill_area [entrée] [sortie] [x1] [x2] [y1] [y2]
                //
                case "fill_area":
                    // fill_area reads its coordinates in x1 x2 y1 y2 order, unlike the x1 y1 x2 y2
                    // of crop0 and fill, and passes them to Fill_Area in that order after header,
                    // which is passed without ref.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : fill_area [entrée] [sortie] [x1] [x2] [y1] [y2]";
                    }
                    else
                    {
                        m_texte = "Syntax: fill_area [input] [output] [x1] [x2] [y1] [y2]";
                    }
                    if (param.Length != 7)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Int32 cmd_x1 = Convert.ToInt32(param[3]);
                        Int32 cmd_x2 = Convert.ToInt32(param[4]);
                        Int32 cmd_y1 = Convert.ToInt32(param[5]);
                        Int32 cmd_y2 = Convert.ToInt32(param[6]);
                        // Fill_Area receives txtOut, so it can report to the box before the Ok.
                        // line.
                        mytraitement.Fill_Area(path, in_name, out_name, header, cmd_x1, cmd_x2, cmd_y1, cmd_y2, txtOut);
                     
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_expand    : convertit un profil de raie en image noire
                //
                // l_expand [spectre d'entrée] [image de sortie] [taille x] [taille y] [coefficient]
                //
                case "l_expand":
                    // l_expand reads one integer size and a double coefficient after the two
                    // names, four arguments in all, and passes them with header by reference to
                    // Processing2.l_expand.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_expand [spectre d'entrée] [image de sortie] [taille y] [coefficient]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_expand [input spectrum] [output image] [y-size] [coefficient]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Int32 cmd_ssy = Convert.ToInt32(param[3]);
                        Double cmd_coef = Convert.ToDouble(param[4]);
                        mytraitement2.l_expand(path, in_name, out_name, cmd_ssy, cmd_coef, ref header, txtOut);
                       
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_put : met le% de d'intensité a une longueur d'onde donnée
                //
                // l_put [profil d'entrée] [profil de sortie] [longueur d'onde] [intensité]
                //
                case "l_put":
                    // l_put reads a wavelength and a level, both doubles, and passes them after
                    // the two profile names to Processing2.l_put.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_put [profil d'entrée] [profil de sortie] [longueur d'onde] [intensité]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_put [input profile] [output profile] [wavelength] [intensity]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        Double lambda = Convert.ToDouble(param[3]);
                        Double level = Convert.ToDouble(param[4]);

                        mytraitement2.l_put(path, in_name, name, lambda, level, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_fill2: profil synthétique Gaussien  (flat)
                //
                // l_fill2 [profil d'entrée] [profil de sortie] [intensité]
                //
                case "l_fill2":
                    // l_fill2 takes two profile names and one double. It calls Processing2.l_fill,
                    // not the Spectro.l_fill used by the l_fill command.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_fill [profil d'entrée] [profil de sortie] [intensité]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_fill [input profile] [output profile] [intensity]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        Double val = Convert.ToDouble(param[3]);

                        mytraitement2.l_fill(path, in_name, name, val, txtOut);
                       
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_synthe_flat: profil de raies à partir d'un Flat
                //
                // l_synthe_flat [entrée] [sortie] [x1] [x2] [y1] [y2]
                //
                case "l_synthe_flat":
                    // l_synthe_flat reads its integer coordinates in x1 x2 y1 y2 order and passes
                    // them after header, without ref, to Processing.l_synthe_flat.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_synthe_flat [entrée] [sortie] [x1] [x2] [y1] [y2]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_synhe_flat [input] [output] [x1] [x2] [y1] [y2]";
                    }
                    if (param.Length != 7)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 x1 = Convert.ToInt32(param[3]);
                        Int32 x2 = Convert.ToInt32(param[4]);
                        Int32 y1 = Convert.ToInt32(param[5]);
                        Int32 y2 = Convert.ToInt32(param[6]);
                        mytraitement.l_synthe_flat(path, in_name, out_name, header, x1, x2, y1, y2);
                     
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // Crop_files: rogne une sequence d'images
                //
                // crop_files [répertoire source] [x1] [y1] [x2] [y2]
                //
                case "crop_files":
                    // crop_files takes a directory instead of a file name, followed by x1 y1 x2 y2
                    // in the same order as crop0. crop_files receives that directory first and
                    // path second.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : crop_files [répertoire source] [x1] [y1] [x2] [y2]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_crop_files [source diretory] [x1] [y1] [x2] [y2]";
                    }
                    if (param.Length != 6)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        // The directory token is used exactly as typed and is not combined with
                        // path here.
                        string dir = param[1];
                        Int32 x1 = Convert.ToInt32(param[2]);
                        Int32 y1 = Convert.ToInt32(param[3]);
                        Int32 x2 = Convert.ToInt32(param[4]);
                        Int32 y2 = Convert.ToInt32(param[5]);

                        mytraitement2.crop_files(dir, path, x1, y1, x2, y2, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_name2name: renomme une séquence de profils
                //
                // l_name2name [nom générique] [nom générique de sortie] [nombre] [premier index]
                //
                case "l_name2name":
                    // l_name2name reads two generic names, an integer count and an integer first
                    // index. For example, "l_name2name a b 10 1" passes nb = 10 and first = 1 to
                    // Processing2.l_name2name.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_name2name [nom générique] [nom générique de sortie] [nombre] [premier index]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_name2name [input generic name] [output generic name] [number] [first index]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string gen_in = param[1];
                        string gen_out = param[2];
                        Int32 nb = Convert.ToInt32(param[3]);
                        Int32 first = Convert.ToInt32(param[4]);

                        mytraitement2.l_name2name(path, gen_in, gen_out, nb, first, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_planck     : spectre d'un corps noir
                //
                // l_planck [courbe de Planck] [température (K)] [lambda 1] [lambda 2] [pas]
                //
                case "l_planck":
                    // l_planck creates a profile from nothing but numbers: temperature, two bounds
                    // and a step, all doubles, go after the output name to Processing2.l_planck.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_planck [courbe de Planck] [température (K)] [lambda 1] [lambda 2] [pas]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_planck [Planck curve] [temperature (K)] [lambda 1] [lambda 2] [step]";
                    }
                    if (param.Length != 6)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name = param[1];
                        Double temp = Convert.ToDouble(param[2]);
                        Double lambda1 = Convert.ToDouble(param[3]);
                        Double lambda2 = Convert.ToDouble(param[4]);
                        Double step = Convert.ToDouble(param[5]);
                        mytraitement2.l_planck(path, name, temp, lambda1, lambda2, step, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // dispersion   : étalonne en longueur d'onde un spectre ou tout le repertoire
                //
                // dispersion   : utilise la fenetre "étalonnage en longueur d'onde
                //
                case "dispersion":
                    // dispersion has no count check and no syntax line, so any words after it are
                    // ignored. It copies frm_disp.A0 to A4 and passes them in that order with path
                    // and txtOut to disersion_file.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    try
                    {
                        // A null frm_disp throws here and lands in msg2. This case never sets
                        // m_texte, so msg2 shows the syntax of whatever command ran before.
                        double a0 = frm_disp.A0;
                        double a1 = frm_disp.A1;
                        double a2 = frm_disp.A2;
                        double a3 = frm_disp.A3;
                        double a4 = frm_disp.A4;
                        mytraitement2.disersion_file(path, a0, a1, a2, a3, a4, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_pad        : pad un spectre avec les valeurs du premier plan
                //
                // l_pad [profil d'entrée] [profil de sortie] [lambda 1] [lambda 2]
                //
                case "l_pad":
                    // l_pad passes two profile names and two double wavelengths, in typed order,
                    // to Processing2.l_pad.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_pad [profil d'entrée] [profil de sortie] [lambda 1] [lambda 2]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_pad [input profile] [output profile] [lambda 1] [lambda 2]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name = param[1];
                        string name2 = param[2];
                        Double lambda1 = Convert.ToDouble(param[3]);
                        Double lambda2 = Convert.ToDouble(param[4]);
                        mytraitement2.l_pad(path, name, name2, lambda1, lambda2, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_band       : isole une bande spectrale
                //
                // l_band [profil d'entrée] [profil de sortie] [lambda 1] [lambda 2]
                //
                case "l_band":
                    // l_band reads two profile names and two double wavelengths and passes them in
                    // typed order to Processing2.l_band.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_band [profil d'entrée] [profil de sortie] [lambda 1] [lambda 2]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_band [input profile] [output profile] [lambda 1] [lambda 2]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name = param[1];
                        string name2 = param[2];
                        Double lambda1 = Convert.ToDouble(param[3]);
                        Double lambda2 = Convert.ToDouble(param[4]);
                        // The whole text box is cleared after parsing and before the call, so the
                        // echoed command and all earlier output disappear; only l_band's output
                        // and Ok. remain. l_band2, l_ew, l_register and l_ccf2 clear the box the
                        // same way.
                        txtOut.Text = "";
                        mytraitement2.l_band(path, name, name2, lambda1, lambda2, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                /////////////////////////////////////////////////////////////////////////
                //  l_band2      : profils de raies, recherche du maximum d'une bande
                //           L'utilisateur propose une integer pour une longeur d'onde
                //           le systeme calcul le maximum du flux pour cet ordre
                // l_band2 [profil_entrée] [ordre] [lambda_min] [lambda_max] [J-2400000.0-5] [delta_mag] [fichier photométrique]
                case "l_band2":
                    // l_band2 takes seven arguments (Length 8): profile, integer count, two double
                    // bounds, a time offset, a magnitude offset and a photometric file name,
                    // passed in that order to Processing2.l_band2.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_band2 [profil d'entrée] [nombre] [lambda 1] [lambda 2] [delta JD] [delta_mag] [fichier photométrique]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_band2 [input profile] [number] [lambda 1] [lambda 2] [delta JD] [delta_mag] [photometric file]";
                    }
                    if (param.Length != 8)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name = param[1];

                        int nb = Convert.ToInt32(param[2]);
                        double lambda1 = Convert.ToDouble(param[3]);
                        double lambda2 = Convert.ToDouble(param[4]);
                        double delta_time = Convert.ToDouble(param[5]);
                        double delta_mag = Convert.ToDouble(param[6]);
                        string phot_file = param[7];
                        // Clearing happens only after every conversion succeeded, so a typing
                        // error keeps the earlier output visible next to the msg2 text.
                        txtOut.Text = "";
                        mytraitement2.l_band2(path, name, nb, lambda1, lambda2, delta_time, delta_mag, phot_file, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_ew        : profils de raies, mesure la raie la plus intense
                //
                // l_ew [profil_entrée] [nombre] [lambda_min] [lambda_max] [continuum nb point] [J-2400000.0-5] [l_ew_file]
                case "l_ew":
                    // l_ew also takes seven arguments, but the fifth is an integer point count for
                    // the continuum and there is no magnitude offset. Conversion order matches the
                    // call order to Processing2.l_ew.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_ew [profil d'entrée] [nombre] [lambda 1] [lambda 2] [nb point continuum] [delta JD] [fichier EW]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_ew [input profile] [number] [lambda 1] [lambda 2] [continuum nb point] [delta JD] [EW file]";
                    }
                    if (param.Length != 8)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name = param[1];

                        int nb = Convert.ToInt32(param[2]);
                        double lambda1 = Convert.ToDouble(param[3]);
                        double lambda2 = Convert.ToDouble(param[4]);
                        int npt = Convert.ToInt32(param[5]);
                        double delta_time = Convert.ToDouble(param[6]);
                        string ew_file = param[7];
                        // As in l_band, the box is emptied just before the call.
                        txtOut.Text = "";
                        mytraitement2.l_ew(path, name, nb, lambda1, lambda2, npt, delta_time, ew_file, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_temperature        : calcul la loi de Wien entre les lambda11 et lambda21
                //
                // l_temperature [profil_entrée] [nombre] [lambda_min1] [lambda_max1] [lambda_min2] [lambda_max2] [J-2400000.0-5] [l_ew_file]
                case "l_temperature":
                    // l_temperature takes eight arguments (Length 9): profile, integer count, two
                    // pairs of double bounds, a time offset and an output file name. Unlike l_ew
                    // it does not clear the box before the call.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_temperature [profil d'entrée] [nombre] [lambda 11] [lambda 12] [lambda 21] [lambda 22] [delta JD] [fichier EW]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_temperature [input profile] [number] [lambda 11] [lambda 12] [lambda 21] [lambda 22]   [delta JD] [EW file]";
                    }
                    if (param.Length != 9)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name = param[1];

                        int nb = Convert.ToInt32(param[2]);
                        double lambda11 = Convert.ToDouble(param[3]);
                        double lambda12 = Convert.ToDouble(param[4]);
                        double lambda21 = Convert.ToDouble(param[5]);
                        double lambda22 = Convert.ToDouble(param[6]);
                        double delta_time = Convert.ToDouble(param[7]);
                        string ew_file = param[8];
                        mytraitement2.l_temperature(path, name, nb, lambda11, lambda12, lambda21, lambda22, delta_time, ew_file, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_register        : recalle à l'identique un profil de raie
                //
                // l_register [séquence d'entrée] [profil référence] [séquence de sortie] [number] [lambda1] [lanmda2]
                //
                case "l_register":
                    // l_register reads input sequence, reference profile, output sequence, an
                    // integer count and two double bounds, and passes them in that order to
                    // Processing2.l_register after clearing the box.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_register [séquence entrée] [profil reference] [séquence sortie] [nombre] [lambda 1] [lambda 2]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_register [input sequence] [reference profile] [output sequence] [number] [lambda 1] [lambda 2]";
                    }
                    if (param.Length != 7)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string ref_name = param[2];
                        string out_name = param[3];
                        int nb = Convert.ToInt32(param[4]);
                        double lambda1 = Convert.ToDouble(param[5]);
                        double lambda2 = Convert.ToDouble(param[6]);
                        txtOut.Text = "";
                        mytraitement2.l_register(path, in_name, ref_name, out_name, nb, lambda1, lambda2,txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // Scan: fait le scan d'une sequence - alignement selon la target
                //
                // scan [entrée] [nombre] [résultat] [X] [Y] [LX] [LY]
                //
                case "scan":
                    // scan reads the input, an integer count, the output name and four integers X,
                    // Y, LX and LY, and passes them in command-line order with header by reference
                    // to Processing2.Make_Scan.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : scan [entrée] [nombre] [résultat] [X] [Y] [LX] [LY]";
                    }
                    else
                    {
                        m_texte = "Syntax: scan [input] [number] [result] [X] [Y] [LX] [LY]";
                    }
                    if (param.Length != 8)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        int nb = Convert.ToInt32(param[2]);
                        string out_name = param[3];
                        int x = Convert.ToInt32(param[4]);
                        int y = Convert.ToInt32(param[5]);
                        int lx = Convert.ToInt32(param[6]);
                        int ly = Convert.ToInt32(param[7]);

                        mytraitement2.Make_Scan(path, in_name, nb, out_name, x, y, lx, ly, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_scale_abs        : remet un profil de raie au niveau relatif 1
                //
                // l_scale_abs [profil d'entrée] [profil de sortie] [coefficient]
                //
                case "l_scale_abs":
                    // l_scale_abs reads one double coefficient and calls Processing2.l_scale_abs
                    // with input, output, coefficient and txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_scale_abs [profil d'entrée] [profil de sortie] [coefficient]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_scale_abs [input profile] [output profile] [coefficient]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        Double cmd_bb = Convert.ToDouble(param[3]);
                        mytraitement2.l_scale_abs(path, in_name, name, cmd_bb, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_invert   : inverse le sens de propagation du profil
                //
                // l_invert [profil d'entrée] [profil de sortie]
                //
                case "l_invert":
                    // l_invert takes only two profile names and passes them with txtOut to
                    // Processing2.l_invert.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_invert [profil d'entrée] [profil de sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_invert [input profile] [output profile]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        mytraitement2.l_invert(path, in_name, name, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_swap   : echange les axes (x y0 --> x0 y)
                //
                // l_swap [profil d'entrée] [profil de sortie]
                //
                case "l_swap":
                    // l_swap has the same two-name form and calls Processing2.l_swap.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_swap [profil d'entrée] [profil de sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_swap [input profile] [output profile]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        mytraitement2.l_swap(path, in_name, name, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_swap_dat  : inverse les colonnes des fichiers .dat
                //
                // l_swap_dat [profil d'entrée] [profil de sortie]
                //
                case "l_swap_dat":
                    // l_swap_dat has the same two-name form and calls Processing2.l_swap_dat.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_swap_dat [profil d'entrée] [profil de sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_swap_dat [input profile] [output profile]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        mytraitement2.l_swap_dat(path, in_name, name, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_vacuum2air    : converti les longueurs d'onde (vacuum-->air) [Wam.Sma.Rod.Kre.Mor.96]
                //
                // l_vacuum2air [profil d'entrée] [profil de sortie]
                //
                case "l_vacuum2air":
                    // l_vacuum2air takes two profile names and calls Processing2.l_vacuum2air; any
                    // conversion is done there, as no number is parsed here.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_vacuum2air [profil d'entrée] [profil de sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_vacuum2air [input profile] [output profile]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        mytraitement2.l_vacuum2air(path, in_name, name, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_air2vacuum    : converti les longueurs d'onde (air-->vacuum) [Ciddor 1996]
                //
                // l_air2vacuum [profil d'entrée] [profil de sortie]
                //
                case "l_air2vacuum":
                    // l_air2vacuum is the two-name counterpart, calling Processing2.l_air2vacuum.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_air2vacuum [profil d'entrée] [profil de sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_air2vacuum [input profile] [output profile]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        mytraitement2.l_air2vacuum(path, in_name, name, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // trans_flat: translation d'une image avec échelle de la longueur d'onde
                //
                // trans_flat [entrée] [sortie] [coefficient]
                //
                case "trans_flat":
                    // trans_flat reads one double and calls Processing2.Trans_Flat with header by
                    // reference but no text box, so the only feedback is Ok. or msg2.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : trans_flat [entrée] [sortie] [coefficient]";
                    }
                    else
                    {
                        m_texte = "Syntax: trans_flat [input] [output] [coefficient]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Double pas = Convert.ToDouble(param[3]);

                        mytraitement2.Trans_Flat(path, in_name, out_name, pas, ref header);
                      
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // polar_45      : Analyse de polarisation
                //
                // polar_45 ["0°"] ["45°"] ["90°"]  ["135°"]
                //
                case "polar_45":
                    // polar_45 takes four profile names and no number. Both branches of the
                    // language test store the same French syntax text.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : polar_45 [p(0°)] [p(45°)] [p(90°)] [P(135°)]";
                    }
                    else
                    {
                        m_texte = "Syntaxe : polar_45 [p(0°)] [p(45°)] [p(90°)] [P(135°)]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name1 = param[1];
                        string name2 = param[2];
                        string name3 = param[3];
                        string name4 = param[4];
                        // The names reach l_polarisation_45 in typed order, which is the order of
                        // the four angles in the syntax line.
                        mytraitement2.l_polarisation_45(path, name1, name2, name3, name4,txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // polar_60      : Analyse de polarisation
                //
                // polar_60 ["0°"] ["60°"] ["120°"]
                //
                case "polar_60":
                    // polar_60 takes three names and otherwise follows the polar_45 pattern,
                    // including the identical text in both language branches.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : polar_60 [p(0°)] [p(60°)] [p(120°)]";
                    }
                    else
                    {
                        m_texte = "Syntaxe : polar_60 [p(0°)] [p(60°)] [p(120°)]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name1 = param[1];
                        string name2 = param[2];
                        string name3 = param[3];
                        mytraitement2.l_polarisation_60(path, name1, name2, name3, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                //  stockes      : Polarisation de Stockes
                //
                // stockes ["I"] ["Q"] ["U"]
                //
                case "stockes":
                    // stockes takes three names in I, Q, U order and passes them unchanged to
                    // Processing2.l_stockes.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : stockes [I] [Q] [U]";
                    }
                    else
                    {
                        m_texte = "Syntax: stockes [I] [Q] [U]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name1 = param[1];
                        string name2 = param[2];
                        string name3 = param[3];
                        mytraitement2.l_stockes(path, name1, name2, name3, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                //  stockes2     : Polarisation de Stockes
                //
                // stockes2 [Qn] [Un]
                //
                case "stockes2":
                    // stockes2 takes two names and calls Processing2.l_stockes2.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : stockes2 [Qn] [Un]";
                    }
                    else
                    {
                        m_texte = "Syntax: stockes2 [Qn] [Un]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name1 = param[1];
                        string name2 = param[2];
                        mytraitement2.l_stockes2(path, name1, name2, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                //  l_histo      : effet d'histogramme
                //
                // l_histo [profil d'entrée] [profil de sortie] [facteur] [intensité]
                //
                case "l_histo":
                    // l_histo reads an integer factor and a double intensity. "l_histo a b 3 0.8"
                    // passes amp = 3 and lev = 0.8 (in an invariant-style culture) to
                    // Processing2.l_histo_effect.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_histo [profil d'entrée] [profil de sortie] [facteur] [intensité]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_histo [input profile] [output profile] [facteur] [intensity]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name1 = param[1];
                        string name2 = param[2];
                        int amp = Convert.ToInt32(param[3]);
                        Double lev = Convert.ToDouble(param[4]);
                        mytraitement2.l_histo_effect(path, name1, name2, amp, lev, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                //  l_blackbody      : spectre continu "blackbody" calculé en photons
                //
                // l_blackbody [profil de sortie] [magnitude V] [correction bolométrique] [temperature] [output mode  0: l_ergs.cm-2 1: photons]
                //
                case "l_blackbody":
                    // l_blackbody takes output name, V magnitude, bolometric correction,
                    // temperature and an output-mode integer. The mode only selects the boolean
                    // passed to Processing2.l_blackbody.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_blackbody [profil de sortie] [magnitude V] [correction bolométrique] [temperature] [0: erg, 1: photons]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_blackbody [output profile] [V magnitude] [bolometric correction] [temperature] [0: ergs, 1: photons]";
                    }
                    if (param.Length != 6)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name = param[1];
                        Double mag = Convert.ToDouble(param[2]);
                        Double bc = Convert.ToDouble(param[3]);
                        Double temp = Convert.ToDouble(param[4]);
                        // Only 0 gives false. Any other integer, such as 1, 2 or -1, gives true,
                        // so "l_blackbody out 5 0 5800 2" behaves like mode 1.
                        if (Convert.ToInt32(param[5]) == 0)
                        {
                            mytraitement2.l_blackbody(path, name, mag, bc, temp, false, txtOut);
                        }
                        else
                        {
                            mytraitement2.l_blackbody(path, name, mag, bc, temp, true, txtOut);
                        }
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                //  l_ccf      : calcul corrélation CCF sans étalonnage
                //
                // l_ccf [profil d'entrée] [CCF] [ordre]
                //
                case "l_ccf":
                    // l_ccf builds an Exoplanete and sends it the input, the fixed mask prefix
                    // "mask_G2_", the integer order and the output name. The velocity settings
                    // below are fixed, so only names and order come from the command line.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_ccf [profil d'entrée] [CCF] [ordre]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_ccf [input profile] [CCF] [order]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name = param[1];
                        string name2 = param[2];
                        int ordre = Convert.ToInt32(param[3]);

                        Exoplanete myEx = new Exoplanete();
                        Double EX_v0 = 0.000; //Vrad en km/s 
                        Double EX_velocityRange = 30.0;  // Plage de recherche de la RV cible en km/s
                        Double EX_velTol = 0.1;   // EX_velocityRange/pas ==> Ne peut pas descendre au dessous de la résolution instrumentale 
                                               

                        // The point count 25 is fixed here and passed as typed.
                        Int32 EX_Npoints = 25;
                        myEx.appel_correl_CCF(path, name, "mask_G2_", ordre, name2, EX_v0, EX_velocityRange, EX_velTol, EX_Npoints, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                //  l_ccf_fpi      : calcul corrélation CCF avec etalonnage FPI
                //
                // l_ccf_fpi [profil d'entrée] [CCF]
                //
                case "l_ccf_fpi":
                    // l_ccf_fpi takes only two names. The mask name "masque_fpi", the range of 720
                    // and the step of 2 are fixed, and no order argument is passed to
                    // appel_correl_CCF_FPI.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_ccf_fpi [profil d'entrée] [CCF]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_ccf_ccf_fpi [input profile] [CCF]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name = param[1];
                        string name2 = param[2];

                        Exoplanete myEx = new Exoplanete();

                        Double EX_v0 = 0.000; //Vrad en km/s 
                        Double EX_velocityRange = 720.0;  // Plage de recherche de la RV cible en km/s
                        Double EX_velTol = 2.0;
                        
                        // EX_velocityRange/pas ==> Ne peut pas descendre au dessous de la résolution instrumentale 
                        Int32 EX_Npoints = 0;           // 0 = auto
                        myEx.appel_correl_CCF_FPI(path, name, "masque_fpi", name2, EX_v0, EX_velocityRange, EX_velTol, EX_Npoints, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                //  l_ccf2      : calcul corrélation CCF sans étalonnage
                //
                // l_ccf2 [profil d'entrée] [CCF] [cible RV]
                //
                case "l_ccf2":
                    // l_ccf2 takes a target RV as a double. The range 18, the step 0.05 and 250
                    // points are fixed, and the box is cleared before the call.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_ccf2 [profil d'entrée] [CCF] [cible RV]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_ccf2 [input profile] [CCF] [target RV]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name = param[1];
                        string name2 = param[2];
                        Double RV_cible = Convert.ToDouble(param[3]);

                        Exoplanete myEx = new Exoplanete();
                        Double EX_velocityRange = 18.0;  // Plage de recherche de la RV cible en km/s
                        Double EX_velTol = 0.05;         // EX_velocityRange/pas ==> Ne peut pas descendre au dessous de la résolution instrumentale    
                        Int32 EX_Npoints = 250;

                        txtOut.Text = "";
                        Double gaussResult=0.0;
                        Double contrast=0.0;

                        // gaussResult and contrast start at 0 and are passed by reference with the
                        // other settings to appel_correl_CCF3.
                        myEx.appel_correl_CCF3(path, name, "mask_G2_", name2, RV_cible, EX_velocityRange, EX_velTol, EX_Npoints, ref gaussResult, ref contrast, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                //  test_rv      : test des fonctions de calcul de la RV terrestre
                //
                // test_rv
                //
                case "test_rv":
                    // test_rv prints no echo and has no count check, so extra words are ignored.
                    // It calls Vhelio.test_compute_helio with no argument; m_texte is not set, so
                    // a failure shows an earlier command's syntax through msg2.
                    try
                    {
                        Vhelio vh = new Vhelio();
                        vh.test_compute_helio();

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                //  test_p      : test moindre carré
                //
                // test_p
                //
                case "test_p":
                    try
                    {
                        // test_p samples y = 2x^2 - 3x + 8 at x = 0.65, 0.75 and 0.85 and shows
                        // each y in its own modal box, three boxes the user must close one by one.
                        double[] X = new double[3];
                        double[] Y = new double[3];
                        X[0] = 0.65;
                        X[1] = 0.75;
                        X[2] = 0.85;

                        for (int i = 0; i < 3; i++)
                        {
                            // For example, the three values are 6.895, 6.875 and 6.895.
                            Y[i] = 2 * X[i] * X[i] - 3 * X[i] + 8;
                            MessageBox.Show(Y[i].ToString());
                        }

                        // Three-point parabola vertex: res = X[1] - 0.5(Y2 - Y0)/(Y2 + Y0 - 2Y1).
                        // With the values above num = 0 and den = 0.04, so res = 0.75, which is
                        // the true vertex 3/(2*2) of the sampled curve. Equally spaced X values
                        // are assumed by the formula.
                        double num = 0.5 * (Y[2] - Y[0]);
                        // den is 0 when the three points are collinear; in that case the division
                        // gives infinity or NaN, not an exception, so the result box shows that
                        // value.
                        double den = Y[2] + Y[0] - 2 * Y[1];
                        double res = X[1] - (num / den);

                        MessageBox.Show("-> " + res.ToString());

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_abs  : corrèle un profil de raies avec un profil synthétique 
                //
                // l_abs [profil_entrée] [profil_sortie]
                //
                case "l_abs":
                    // l_abs takes two profile names and calls Processing2.l_abs with txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_abs [profil d'entrée] [profil de sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_abs [input profile] [output profile]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String name = param[2];

                        mytraitement2.l_abs(path, in_name, name, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_erase_z  : corrèle un profil de raies avec un profil synthétique 
                //
                // l_erase_z [profil_entrée] [profil_sortie]
                //
                case "l_erase_z":
                    // l_erase_z has the same two-name layout as l_abs and calls
                    // Processing2.l_erase_z.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_erase_z [profil d'entrée] [profil de sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_erase_z [input profile] [output profile]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String name = param[2];

                        mytraitement2.l_erase_z(path, in_name, name, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_copyadd0 : copie un profil de raie plusieurs fois (Add Zero)
                //
                // l_copyadd0 [entrée] [sortie] [nbin]
                //
                case "l_copyadd0":
                    // l_copyadd0 reads an integer bin count and calls Processing2.l_copyadd0.
                    // Unlike l_copyadd it passes no flag_interpol and does not use Spectro.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_copyadd0 [entrée] [sortie] [nbin]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_copyadd0 [output] [input] [nbin]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 cmd_binNumber = Convert.ToInt32(param[3]);
                        mytraitement2.l_copyadd0(path, in_name, out_name, cmd_binNumber, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // savetiff: convertit trois images fits en une image 24 bits Tiff
                //
                // savetiff [r] [v] [b] [sortie]
                //
                case "savetiff":
                    // savetiff takes three FITS names, one per colour, and an output name, and
                    // passes them in r, v, b, output order to Processing2.savetiff with header by
                    // reference.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : savetiff [r] [v] [b] [sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: savetiff [r] [g] [b] [out]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string cmd_r = param[1];
                        string cmd_v = param[2];
                        string cmd_b = param[3];
                        string outName = param[4];
                        mytraitement2.savetiff(path, cmd_r, cmd_v, cmd_b, outName, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;

                // loadtiff takes an input and an output name and calls Processing2.loadtiff2 with
                // header by reference and txtOut.
                case "loadtiff":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : loadtiff [entrée] [sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: loadtiff [in] [out]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string outName = param[2];
                        mytraitement2.loadtiff2(path, in_name, outName, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // loadjpeg uses Processing.loadjpg, not the Processing2 object that loadtiff uses.
                case "loadjpeg":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : loadjpeg [entrée] [sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: loadjpeg [in] [out]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string outName = param[2];
                        mytraitement.loadjpg(path, in_name, outName, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // loadraw builds its own FileIO and calls LoadImageRaw2 with the two names, header
                // by reference and txtOut.
                case "loadraw":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : loadraw [entrée] [sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: loadraw [in] [out]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string outName = param[2];
                        FileIO myIO = new FileIO();
                        myIO.LoadImageRaw2(path, in_name, outName, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // loadraw2 differs from loadraw only in calling LoadImageRaw_SplitCFA.
                case "loadraw2":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : loadraw2 [entrée] [sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: loadraw2 [in] [out]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string outName = param[2];
                        FileIO myIO = new FileIO();
                        myIO.LoadImageRaw_SplitCFA(path, in_name, outName, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // splitcfa reads a third, integer argument and passes it to FileIO.splitcfa. A
                // fractional value fails in Convert.ToInt32.
                case "splitcfa":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : splitcfa [entrée] [sortie] [nombre]";
                    }
                    else
                    {
                        m_texte = "Syntax: splitcfa [in] [out] [number]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string outName = param[2];
                        Int32 cmd_cFA_value = Convert.ToInt32(param[3]); // valeur du CFA
                        FileIO myIO = new FileIO();
                        myIO.splitcfa(path, in_name, outName, cmd_cFA_value, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // The command word starts with a digit; matching is by exact string, so "32to16"
                // must be typed as shown. The integer count goes to FileIO._32to16.
                case "32to16":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : 32to16 [entrée] [sortie] [nombre]";
                    }
                    else
                    {
                        m_texte = "Syntax: 32to16 [in] [out] [number]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string outName = param[2];
                        Int32 nb = Convert.ToInt32(param[3]);
                        FileIO myIO = new FileIO();
                        myIO._32to16(path, in_name, outName, nb, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // readser takes only two names. Every other readSER parameter is fixed in this
                // call: lucky false, four zeros, three ones and a final false.
                case "readser":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : readser [entrée] [sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: readser [in] [out]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string outName = param[2];
                        FileIO myIO = new FileIO();
                        bool lucky = false;
                       
                        myIO.readSER(path, in_name, outName, lucky, 0, 0, 0, 0, 1, 1, 1, false, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // casper takes no argument and calls FileIO.job_reduc_spectro on path with header
                // by reference and txtOut.
                case "casper":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : casper";
                    }
                    else
                    {
                        m_texte = "Syntax: casper";
                    }
                    if (param.Length != 1)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        FileIO myIO = new FileIO();
                        myIO.job_reduc_spectro(path, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // smean and smedian share Processing.smean; this case passes 0 as mode after the
                // count.
                case "smean":
                    //
                    //  smean [input] [output] [number]
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : smean [entrée] [sortie] [nb]";
                    }
                    else
                    {
                        m_texte = "Syntax: smean [output] [input] [nb]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Int32 nb = Convert.ToInt32(param[3]);
                        mytraitement.smean(path, in_name, out_name, nb, 0, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // smedian is the same call with mode 1.
                case "smedian":
                    //
                    //  smedian [input] [output] [number]
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : smedian [entrée] [sortie] [nb]";
                    }
                    else
                    {
                        m_texte = "Syntax: smedian [output] [input] [nb]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Int32 nb = Convert.ToInt32(param[3]);
                        mytraitement.smean(path, in_name, out_name, nb, 1, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // l_w2p takes two profile names and calls Processing2.l_w2p with txtOut.
                case "l_w2p":

                    //
                    // l_w2p
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_w2p [profil d'entrée] [profil de sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_w2p [input profile] [output profile]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        mytraitement2.l_w2p(path, in_name, name, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Cregister: align deux image par recherche des centroid à moitié flux
                //
                // cregister [entrée] [sortie] [niveau] [nb]
                //
                case "cregister":
                    // cregister reads an integer level and an integer count. Processing3.cregister
                    // receives them around flag_interpol: input, output, level, flag_interpol,
                    // count, then header by reference and txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : cregister [entrée] [sortie] [niveau] [nb]";
                    }
                    else
                    {
                        m_texte = "Syntax: cregister [input] [output] [level] [nb]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 level = Convert.ToInt32(param[3]);
                        Int32 nb = Convert.ToInt32(param[4]);
                        mytraitement3.cregister(path, in_name, out_name, level, flag_interpol, nb, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Circle: mesure le niveau d'intensité moyen sur une image par segmentation
                //
                // circle [entrée] [niveau]
                //
                case "circle":
                    // circle takes one image name and an integer level and passes them to
                    // Processing3.appel_center; there is no output file name.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : circle [entrée] [niveau]";
                    }
                    else
                    {
                        m_texte = "Syntax: circle [input] [level]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        Int32 level = Convert.ToInt32(param[2]);
                        mytraitement3.appel_center(path, in_name,  level, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Circle2: mesure le niveau d'intensité moyen sur une image par segmentation
                //
                // circle2 [entrée][sortie][niveau]
                //
                case "circle2":
                    // circle2 adds an output name between input and level and calls appel_center2.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : circle2 [entrée] [sortie] [niveau]";
                    }
                    else
                    {
                        m_texte = "Syntax: circle2 [input] [ouput] [level]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 level = Convert.ToInt32(param[3]);
                        mytraitement3.appel_center2(path, in_name, out_name, level, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;

                // poly_line reads four integer coordinates after the image name. Three doubles
                // start at 0 and go by reference to Processing3.poly_line together with
                // flag_interpol.
                case "poly_line":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : poly_line [entrée] [x1] [y1] [x2] [y2]";
                    }
                    else
                    {
                        m_texte = "Syntax: poly_line [input] [x1] [y1] [x2] y2]";
                    }
                    if (param.Length != 6)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        Int32 x1 = Convert.ToInt32(param[2]);
                        Int32 y1 = Convert.ToInt32(param[3]);
                        Int32 x2 = Convert.ToInt32(param[4]);
                        Int32 y2 = Convert.ToInt32(param[5]);
                        Double val = 0;
                        Double backg = 0;
                        Double sig = 0;
                        mytraitement3.poly_line(path, in_name, x1, y1, x2, y2, ref val, ref backg, ref sig, flag_interpol, ref header, txtOut);
                        // The success line is spelled "OK." here, unlike the "Ok." of every other
                        // case.
                        txtOut.Text = txtOut.Text + "OK." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // disk1 reads the centre xc, yc and the radius as integers and calls
                // Processing3.fill_disk1.
                case "disk1":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : disk1 [entrée] [sortie] [xc] [yc] [rayon]";
                    }
                    else
                    {
                        m_texte = "Syntax: disk1 [input] [ouput] [xc] [yc] [radius]";
                    }
                    if (param.Length != 6)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 xc = Convert.ToInt32(param[3]);
                        Int32 yc = Convert.ToInt32(param[4]);
                        Int32 rayon = Convert.ToInt32(param[5]);
                        mytraitement3.fill_disk1(path, in_name, out_name, xc, yc, rayon, ref header, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // disk2 repeats disk1's layout and calls fill_disk2.
                case "disk2":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : disk2 [entrée] [sortie] [xc] [yc] [rayon]";
                    }
                    else
                    {
                        m_texte = "Syntax: disk2 [input] [ouput] [xc] [yc] [radius]";
                    }
                    if (param.Length != 6)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 xc = Convert.ToInt32(param[3]);
                        Int32 yc = Convert.ToInt32(param[4]);
                        Int32 rayon = Convert.ToInt32(param[5]);
                        mytraitement3.fill_disk2(path, in_name, out_name, xc, yc, rayon, ref header, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // synthe_sun takes seven arguments (Length 8). The seventh is parsed as Int32 into
                // slope, so a fractional value there fails to msg2.
                case "synthe_sun":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : synthe_sun [entrée] [sortie] [xc] [yc] [rayon][lambda] [intensité]";
                    }
                    else
                    {
                        m_texte = "Syntax: synthe_sun [input] [ouput] [xc] [yc] [radius] [lambda] [intensity]";
                    }
                    if (param.Length != 8)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 xc = Convert.ToInt32(param[3]);
                        Int32 yc = Convert.ToInt32(param[4]);
                        Int32 rayon = Convert.ToInt32(param[5]);
                        // Only lambda is a double; the centre and radius must be whole numbers.
                        Double cmd_lambda = Convert.ToDouble(param[6]);
                        Int32 slope = Convert.ToInt32(param[7]);
                        mytraitement3.synthe_sun(path, in_name, out_name, xc, yc, rayon, cmd_lambda, slope, ref header);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // fft2d takes input and output names and calls Processing3._computeFFD with header
                // by reference and txtOut.
                case "fft2d":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : fft2d [entrée] [sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: fft2d [input] [output]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        mytraitement3._computeFFD(path, in_name, out_name, ref header, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // pregister reads an integer count. Processing3.pregister receives input, output,
                // flag_interpol, count, header by reference and txtOut.
                case "pregister":
                    //
                    // pregister: align deux images par étirement
                    //
                    //  pregister [input] [output] [number]
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : pregister [entrée] [sortie] [nb]";
                    }
                    else
                    {
                        m_texte = "Syntax: pregister [output] [input] [nb]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Int32 nb = Convert.ToInt32(param[3]);
                        mytraitement3.pregister(path, in_name, out_name, flag_interpol, nb, ref header, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // unsharp and unsharp2 both call Processing3._unsharp with sigma and coefficient
                // as doubles; this case passes false as the flag.
                case "unsharp":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : unsharp [entrée] [sortie] [sigma] [coef]";
                    }
                    else
                    {
                        m_texte = "Syntax: unsharp [output] [input] [sigma] [coef]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Double _sigma = Convert.ToDouble(param[3]);
                        Double _beta = Convert.ToDouble(param[4]);
                        mytraitement3._unsharp(path, in_name, out_name, _sigma, _beta, false, ref header);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // unsharp2 is identical except that the flag passed to _unsharp is true.
                case "unsharp2":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : unsharp2 [entrée] [sortie] [sigma] [coef]";
                    }
                    else
                    {
                        m_texte = "Syntax: unsharp2 [output] [input] [sigma] [coef]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Double _sigma = Convert.ToDouble(param[3]);
                        Double _beta = Convert.ToDouble(param[4]);
                        mytraitement3._unsharp(path, in_name, out_name, _sigma, _beta, true, ref header);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // extend reads two integers and calls Processing.Extend with header passed without
                // ref, before the two values.
                case "extend":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : extend [entrée] [sortie] [dx] [dy]";
                    }
                    else
                    {
                        m_texte = "Syntax: extend [output] [input] [dx] [dy]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 _a = Convert.ToInt32(param[3]);
                        Int32 _b = Convert.ToInt32(param[4]);
                        mytraitement.Extend(path, in_name, out_name, header, _a, _b);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                // slanty reads an integer x0 and a double alpha and calls Processing.Slanty with
                // header without ref and flag_interpol; slant and slantx go to Slant22 instead.
                case "slanty":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : slanty [entrée] [sortie] [x0] [alpha]";
                    }
                    else
                    {
                        m_texte = "Syntax: slanty [input] [output] [x0] [alpha]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 x0 = Convert.ToInt32(param[3]);
                        Double alpha = Convert.ToDouble(param[4]);
                        mytraitement.Slanty(path, in_name, out_name, header, x0, alpha, flag_interpol);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////////
                // clipmax [input] [output] [threshold]
                //
                case "clipmax":
                    // clipmax and clipmin share Processing2.ClipImage; the integer after the
                    // threshold is 1 here.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : clipmax [entrée] [sortie] [seuil]";
                    }
                    else
                    {
                        m_texte = "Syntax: clipmax [input] [output] [threshold]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        // The threshold is Int32, so "clipmax a b 1000" works and "clipmax a b
                        // 999.5" fails to msg2.
                        Int32 th = Convert.ToInt32(param[3]);

                        mytraitement2.ClipImage(path, in_name, out_name, th, 1, header);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////////
                // clipmin [input] [output] [threshold]
                //
                case "clipmin":
                    // clipmin passes 2 as the mode value to the same ClipImage; header goes
                    // without ref in both cases.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : clipmin [entrée] [sortie] [seuil]";
                    }
                    else
                    {
                        m_texte = "Syntax: clipmin [input] [output] [threshold]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 th = Convert.ToInt32(param[3]);

                        mytraitement2.ClipImage(path, in_name, out_name, th, 2, header);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_zeeman : renvoie les longueur d'ondes des pics zeeman
                //
                // l_zeeman [sortie] [ordre]
                //
                case "l_zeeman":
                    // l_zeeman puts the first argument in out_name and the second in name, and
                    // passes them to Processing.l_zeeman in that order.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_zeeman [sortie] [ordre]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_zeeman [output] [ordre]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string out_name = param[1];
                        string name = param[2];
                        mytraitement.l_zeeman(path, out_name, name, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_wavelet : effet 'ondelette' local sur un profil de raie
                //
                // l_wavelet [entree] [sortie]
                //
                case "l_wavelet":
                    // l_wavelet follows the same mapping as l_zeeman: the first argument goes to
                    // out_name and the second to name, in that order, to Processing.l_wavelet.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_wavelet [entrée] [sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_wavelet [input] [output]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string out_name = param[1];
                        string name = param[2];
                        mytraitement.l_wavelet(path, out_name, name, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // LoadASCII: charge une image depuis un fichier ASCII
                //
                // loadascii [entrée] [sortie] [taille X] [taille Y] [coef]
                //
                case "loadascii":
                    // loadascii reads two integer sizes and a double coefficient. FileIO.loadASCII
                    // receives buffer and header by reference, but since both are by-value
                    // parameters of GoCommande, a replacement of either variable stays inside this
                    // call.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : loadascii [entrée] [sortie] [taille X] [taille Y] [coef]";
                    }
                    else
                    {
                        m_texte = "Syntax: loadascii [input] [output] [X size] [Y size] [coef]";
                    }
                    if (param.Length != 6)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string inputName = param[1];
                        string outputName = param[2];
                        Int32 n_width = Convert.ToInt32(param[3]);
                        Int32 n_height = Convert.ToInt32(param[4]);
                        Double coef = Convert.ToDouble(param[5]);

                        FileIO myIO = new FileIO();
                        myIO.loadASCII(path, inputName, outputName, n_width, n_height, coef, ref  buffer, ref header);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // mult2 : multiplie une image par un coefficient + offset
                //
                // mult2 [entrée] [sortie] [coefficient] [nombre]
                //
                case "mult2":
                    // mult2 reads a double coefficient and an integer count and passes them after
                    // the two names to Processing.Mult2 with header by reference.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : mult2 [entrée] [sortie] [coefficient] [nombre]";
                    }
                    else
                    {
                        m_texte = "Syntax: mult2 [input] [output] [coefficient] [number]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Double coefficient = Convert.ToDouble(param[3]);
                        Int32 nb = Convert.ToInt32(param[4]);
                        mytraitement.Mult2(path, in_name, out_name, coefficient, nb, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // Shift: déplace les coordonnées x d'une image 
                //
                // shift [entrée] [sortie] [décalage]
                //
                case "shift":
                    // shift reads one integer offset and calls Processing.Shift. A fractional
                    // offset fails to msg2.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : shift [entrée] [sortie] [décalage]";
                    }
                    else
                    {
                        m_texte = "Syntax: shift [input] [output] [shift]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 delta_x = Convert.ToInt32(param[3]);
                        mytraitement.Shift(path, in_name, out_name, delta_x, ref header);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // Median: filtre median
                //
                // median [entrée] [sortie] [taille kernel]
                //
                case "median":
                    // median reads an integer kernel size and calls Processing.call_median_filter.
                    // Nothing here checks that the size is odd or positive.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : median [entrée] [sortie] [taille kernel]";
                    }
                    else
                    {
                        m_texte = "Syntax: median [input] [output] [kernel size]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 k_size = Convert.ToInt32(param[3]);
                        mytraitement.call_median_filter(path, in_name, out_name, k_size, ref header);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;

                    ///////////////////////////////////////////////////////////////////////
                // MedianOpt: filtre median optimisé
                //
                // median_opt [entrée] [sortie] [taille kernel]
                //
                case "median_opt":
                    // median_opt has the same layout as median but calls call_median_filter_opt.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : median_opt [entrée] [sortie] [taille kernel]";
                    }
                    else
                    {
                        m_texte = "Syntax: median_opt [input] [output] [kernel size]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 k_size = Convert.ToInt32(param[3]);
                        mytraitement.call_median_filter_opt(path, in_name, out_name, k_size, ref header);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Convert: convertie une image sur 16 bits en 8 bits non signé
                //                  
                // convert [entrée] [sortie]
                //
                case "convert":
                    // convert takes two names and calls Processing.Conversion with header by
                    // reference and txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : convert [entrée] [sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: convert [input] [output]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        mytraitement.Conversion(path, in_name, out_name, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // ConvertMicro: convertie une image sur 16 bits en 8 bits non signé
                //
                // convertm [entrée] [sortie]
                //
                case "convertmicro":
                    // convertmicro has convert's layout and calls ConversionMicro.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : convertmicro [entrée] [sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: convertmicro [input] [output]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        mytraitement.ConversionMicro(path, in_name, out_name, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Convert2: convertie une image sur 8 bits sur ou non signé en 8 bits non signé
                //                  
                // convert2 [entrée] [sortie] [nombre]
                //
                case "convert2":
                    // convert2 adds an integer count and calls Processing.Conversion2.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : convert2 [entrée] [sortie] [nombre]";
                    }
                    else
                    {
                        m_texte = "Syntax: convert2 [input] [output] [number]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 nb = Convert.ToInt32(param[3]);
                        mytraitement.Conversion2(path, in_name, out_name, nb, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // ConvertMicro2: convertie une image sur 8 bits sur ou non signé en 8 bits non signé
                //
                // convertm2 [entrée] [sortie] [nombre]
                //
                case "convertmicro2":
                    // convertmicro2 has convert2's layout and calls ConversionMicro2.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : convertmicro2 [entrée] [sortie] [nombre]";
                    }
                    else
                    {
                        m_texte = "Syntax: convertmicro2 [input] [output] [number]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 nb = Convert.ToInt32(param[3]);
                        mytraitement.ConversionMicro2(path, in_name, out_name, nb, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // DrawAiry: dessine une image synthétique représentant la tâche d'Airy
                // [name_out] [n_width] [n_height] [xc] [yc] [flux_max] [diam_mm] [lambda_microns] [180]
                //
                //
                case "draw_airy":
                    // draw_airy takes nine arguments (Length 10): output name, two integer sizes,
                    // an integer centre, then four doubles. No input file is read.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : draw_airy [sortie] [taille x] [taille y] [x] [y] [I0] [diamètre (mm)] [lambda (microns)] [echelle (arsec/pixel)]";
                    }
                    else
                    {
                        m_texte = "Syntax: draw_airy [output] [x-size] [y-size] [x] [y] [i0] [diameter (mm)] [lambda (micron)] [scale] (arcsec/pixel)]";
                    }
                    if (param.Length != 10)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string name = param[1];
                        Int32 n_width = Convert.ToInt32(param[2]);
                        Int32 n_height = Convert.ToInt32(param[3]);
                        // The centre is typed 1-based and stored 0-based: "draw_airy out 200 200
                        // 100 100 ..." gives xc = 99 and yc = 99.
                        Int32 xc = Convert.ToInt32(param[4]) - 1;
                        Int32 yc = Convert.ToInt32(param[5]) - 1;
                        Double flux_max = Convert.ToDouble(param[6]);
                        Double diam_mm = Convert.ToDouble(param[7]);
                        Double lambda_microns = Convert.ToDouble(param[8]); // Lambda en microns
                        Double speed = Convert.ToDouble(param[9]);

                        // A fixed 0.0 goes between diam_mm and lambda_microns, and the ninth
                        // argument, held in speed, comes last before txtOut.
                        mytraitement3.draw_airy(path, name, n_width, n_height, xc, yc, flux_max, diam_mm, 0.0, lambda_microns, speed, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // l_sinc: spectre synthethique sinc
                // 
                // l_sinc [profil d'entrée] [profil de sortie] [facteur d'échelle]
                //
                case "l_sinc":
                    // l_sinc reads a double scale factor and calls Processing3.l_sinc with the two
                    // profile names and txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_sinc [profil d'entrée] [profil de sortie] [facteur d'échelle]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_sinc [input profile] [output profile] [scale factor]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String name = param[2];
                        Double cmd_bb = Convert.ToDouble(param[3]);

                        mytraitement3.l_sinc(path, in_name, name, cmd_bb, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // binning_image: regroupe les éléments de la matrice
                //
                // binxy  [entree] [sortie] [facteur de binning]
                //                  
                case "binxy":
                    // binxy reads an integer binning factor and calls Processing.binning_image
                    // with header by reference and txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : binxy [entree] [sortie] [facteur de binning]";
                    }
                    else
                    {
                        m_texte = "Syntax: binxy [input] [output] [binning factor]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 bin = Convert.ToInt32(param[3]);
                        mytraitement.binning_image(path, in_name, out_name, bin, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // gauss2D: effectue un flou gaussien sur l'image
                //
                // gauss2d [entree] [sortie] [sigma]
                //                  
                case "gauss2":
                    // The command word is gauss2. It reads a double sigma and calls
                    // Processing.gauss2.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : gauss2 [entree] [sortie] [sigma]";
                    }
                    else
                    {
                        m_texte = "Syntax: gauss2 [input] [output] [sigma]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Double sigma = Convert.ToDouble(param[3]);
                        mytraitement.gauss2(path, in_name, out_name, sigma, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // gauss_opt: effectue un flou gaussien sur l'image
                //
                // gauss_opt [entree] [sortie] [sigma] [limite X]
                //                  
                case "gauss_opt":
                    // gauss_opt adds an integer x limit after sigma and calls
                    // Processing.gauss_opt.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : gauss_opt [entree] [sortie] [sigma] [limite X]";
                    }
                    else
                    {
                        m_texte = "Syntax: gauss_opt [input] [output] [sigma] [x-limit]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Double sigma = Convert.ToDouble(param[3]);
                        Int32 limitX = Convert.ToInt32(param[4]);
                        mytraitement.gauss_opt(path, in_name, out_name, sigma, limitX, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Frame: remplace les bords par une constante
                //
                // frame [entree] [sortie] [valeur]
                //                  
                case "frame":
                    // frame reads an integer value and calls Processing2.FrameImage with header
                    // passed without ref.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : frame [entree] [sortie] [valeur]";
                    }
                    else
                    {
                        m_texte = "Syntax: frame [input] [output] [value]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 v = Convert.ToInt32(param[3]);
                        mytraitement2.FrameImage(path, in_name, out_name, v, header);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_fft        : transformé de F. d'un spectre en 2D
                //
                // l_fft [entrée] [sortie]
                //
                case "l_fft":
                    // l_fft takes two profile names and calls Processing3.l_fft.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_fft [profil d'entrée] [profil de sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_fft [input profile] [output profile]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        mytraitement3.l_fft(path, in_name, name, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_sin      : spectre synthethique sinus
                //
                // l_sin [profil d'entrée] [profil de sortie] [période]
                //
                case "l_sin":
                    // l_sin reads a double period and calls Processing3.l_sin.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_sin [profil d'entrée] [profil de sortie] [période]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_sin [input profile] [output profile] [period]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        Double val = Convert.ToDouble(param[3]);

                        mytraitement3.l_sin(path, in_name, name, val, txtOut);
                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_log: Log Intensité ou longueur d'onde
                //
                // l_log [profil d'entrée] [profil de sortie]
                //
                case "l_log":
                    // l_log takes two profile names and calls Processing2.make_log.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_log [profil d'entrée] [profil de sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_log [input profile] [output profil]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        mytraitement2.make_log(path, in_name, name, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_mag: Magnitude Intensité ou longueur d'onde (absorption)
                //
                // l_mag [profil d'entrée] [profil de sortie]
                //
                case "l_mag":
                    // l_mag has the same form and calls Processing2.make_mag.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_mag [profil d'entrée] [profil de sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_mag [input profile] [output profil]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        mytraitement2.make_mag(path, in_name, name, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // Convertdat: converti le contenu d'un fichier texte(colonne espace) en .dat
                //
                // l_convertdat [entrée] [sortie]
                // 
                case "l_convertdat":
                    // l_convertdat reads an integer column rank and uses the shared mainIO rather
                    // than a new FileIO, calling ConvertDAT with txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_convertdat [profil d'entrée] [profil de sortie] [rang colonne]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_convertdat [input profile] [output profil] [column rank]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string name = param[2];
                        Int32 n = Convert.ToInt32(param[3]);
                        mainIO.ConvertDAT(path, in_name, name, n,txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                //////////////////////////////////////////////////////////////////////
                // l_noise  : calcul le niveau de bruit
                //
                // l_noise [image] [profil] [y1] [y2]
                //
                case "l_noise":
                    // l_noise has the l_add layout, two names and integer rows y1 and y2, and
                    // calls Processing.l_noise without header or text box.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe :  l_noise [image] [profil] [y1] [y2]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_noise [image] [profile] [y1] [y2]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String name = param[2];
                        Int32 y1 = Convert.ToInt32(param[3]);
                        Int32 y2 = Convert.ToInt32(param[4]);

                        mytraitement.l_noise(path, in_name, name, y1, y2);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // l_limit_mag : calcul la magnitude limite
                //
                // l_limit_mag [profil magnitude] [profil SNR] [SRN target] [limit mag. profile]
                //
                case "l_limit_mag":
                    // l_limit_mag takes the output name last: magnitude profile, SNR profile,
                    // double target, then output, passed in that order to Processing2.l_limit_mag.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_limit_mag [profil magnitude objet] [profil RSB objet] [objectif RSB] [profil mag. limite]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_limit_mag [object magnitude profile] [SNR object profile] [SRN target] [limit mag. profile]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String profil_magnitude = param[1];
                        String profil_rsb = param[2];
                        Double objectif_rsb = Convert.ToDouble(param[3]);
                        String out_limit = param[4];

                        mytraitement2.l_limit_mag(path, profil_magnitude, profil_rsb, objectif_rsb, out_limit, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // l_gauss  : profil gaussien
                //
                // l_gauss [entrée] [sortie] [sigma]
                //
                case "l_gauss":
                    // l_gauss reads a double sigma and calls Processing2.l_gauss.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_gauss [entrée] [sortie] [sigma]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_gauss [input] [output] [sigma]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String name = param[2];
                        Double cmd_sigma = Convert.ToDouble(param[3]);

                        mytraitement2.l_gauss(path, in_name, name, cmd_sigma, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // l_snr      : calcul le rapport signal sur bruit du profil
                //
                // l_snr [signal] [bruit] [t1] [t2] [pixel/FWHM] [SNR]
                // l_rsb est valable aussi..
                case "l_snr":
                case "l_rsb":
                    // This body serves both l_snr and l_rsb. It reads the signal and noise names,
                    // three doubles and a result name, passed in typed order to Processing2.l_rsb.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : l_rsb [signal] [bruit] [t1] [t2] [pixel/FWHM] [RSB]";
                    }
                    else
                    {
                        m_texte = "Syntax: l_snr [signal] [noise] [t1] [t2] [pixel/FWHM] [SNR]";
                    }
                    if (param.Length != 7)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        String sgn_name = param[1];
                        String noise_name = param[2];
                        Double t1 = Convert.ToDouble(param[3]);
                        Double t2 = Convert.ToDouble(param[4]);
                        Double pixel_fwhm = Convert.ToDouble(param[5]);
                        String result_name = param[6];

                        mytraitement2.l_rsb(path, sgn_name, noise_name, t1, t2, pixel_fwhm, result_name, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // cmos  : retire les éclairs sur image CMOS
                //
                // cmos [entree] [sortie] [nombre] [taille kernel]
                //
                case "cmos":
                    // cmos reads an integer count and an integer kernel size and calls
                    // Processing.cmos_burst with header by reference.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : cmos [entree] [sortie] [nombre] [taille kernel]";
                    }
                    else
                    {
                        m_texte = "Syntax: cmos [input] [output] [number] [taille kernel]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 nb = Convert.ToInt32(param[3]);
                        int k_size = Convert.ToInt32(param[4]);

                        mytraitement.cmos_burst(path, in_name, out_name, nb, k_size, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // cmos_full  : retire les éclairs sur image CMOS
                //
                // cmos_full [entree] [sortie] [nombre] [offset] [dark] [kernel] [sigma]
                //
                case "cmos_full":
                    // cmos_full names an offset and a dark file as the fourth and fifth arguments.
                    // cmos_burst_full receives a fixed 2 after the kernel size and false after
                    // sigma.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : cmos_full [entree] [sortie] [nombre] [offset] [dark] [taille kernel] [sigma]";
                    }
                    else
                    {
                        m_texte = "Syntax: cmos_full [input] [output] [number] [offset] [dark] [taille kernel] [sigma]";
                    }
                    if (param.Length != 8)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 nb = Convert.ToInt32(param[3]);
                        string offset_name = param[4];
                        string dark_name = param[5];
                        int k_size = Convert.ToInt32(param[6]);
                        Double sigma = Convert.ToDouble(param[7]);

                        mytraitement.cmos_burst_full(path, in_name, out_name, nb, offset_name, dark_name, k_size, 2, sigma, false, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // cmos_full2  : retire les éclairs sur image CMOS
                //
                // cmos_full2 [entree] [sortie] [nombre] [offset] [dark] [taille kernel] [sigma]
                //
                case "cmos_full2":
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : cmos_full2 [entree] [sortie] [nombre] [offset] [dark] [taille kernel] [sigma] ";
                    }
                    else
                    {
                        m_texte = "Syntax: cmos_full2 [input] [output] [number] [offset] [dark] [taille kernel] [sigma]";
                    }
                    if (param.Length != 8)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 nb = Convert.ToInt32(param[3]);
                        string offset_name = param[4];
                        string dark_name = param[5];
                        int k_size = Convert.ToInt32(param[6]);
                        Double sigma = Convert.ToDouble(param[7]);

                        // cmos_full2 differs from cmos_full only in passing 3 instead of 2 in that
                        // position.
                        mytraitement.cmos_burst_full(path, in_name, out_name, nb, offset_name, dark_name, k_size, 3, sigma, false, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                //  cfa2rgb: convertie une image au format sony ICCD
                //
                // cfa2rgb [entrée] [sortie]
                //
                case "cfa2rgb":
                    // cfa2rgb takes two names and calls Processing.cfa2rgb with header by
                    // reference and txtOut.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe :  cfa2rgb [entrée] [sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: cfa2rgb [input] [output]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];

                        mytraitement.cfa2rgb(path, in_name, out_name, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                //  cfa2rgb2: convertie une image au format sony ICCD
                //
                // cfa2rgb2 [entrée] [sortie] [nombre]
                //
                case "cfa2rgb2":
                    // cfa2rgb2 adds an integer count and calls cfa2rgb2.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe :  cfa2rgb2 [entrée] [sortie] [nombre]";
                    }
                    else
                    {
                        m_texte = "Syntax: cfa2rgb2 [input] [output] [number]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 nb = Convert.ToInt32(param[3]);
                        mytraitement.cfa2rgb2(path, in_name, out_name,nb ,ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Max: effectue la moyenne d'N image
                // max [générique entrée] [sortie] [nombre]
                //
                case "max":
                    // max takes a generic input name, an output name and an integer count, and
                    // calls Processing.ComputeMax.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe :  max [générique entrée] [sortie] [nombre]";
                    }
                    else
                    {
                        m_texte = "Syntax: max [input generic] [output] [number]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 nb = Convert.ToInt32(param[3]);
                        mytraitement.ComputeMax(path, in_name, out_name, nb, ref header, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Fill: remplit une image avec une valeur donnée
                // fill [entrée] [sortie] [x1] [y1] [x2] [y2] [valeur]
                //
                case "fill":
                    // fill reads x1 y1 x2 y2 and a value, all Int32. ImageFill receives the input,
                    // the four coordinates and the value before the output name.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : fill [entrée] [sortie] [x1] [y1] [x2] [y2] [valeur]";
                    }
                    else
                    {
                        m_texte = "Syntax: fill [input] [output] [x1] [y1] [x2] [y2] [value]";
                    }
                    if (param.Length != 8)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 cmd_x1 = Convert.ToInt32(param[3]);
                        Int32 cmd_y1 = Convert.ToInt32(param[4]);
                        Int32 cmd_x2 = Convert.ToInt32(param[5]);
                        Int32 cmd_y2 = Convert.ToInt32(param[6]);
                        Int32 cmd_value = Convert.ToInt32(param[7]);

                        mytraitement.ImageFill(path, in_name, cmd_x1, cmd_y1, cmd_x2, cmd_y2, cmd_value, out_name, ref header);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Fill_Left: remplit une image avec une valeur donnée
                // fill_left [entrée] [sortie] [x] [valeur]
                //
                case "fill_left":
                    // fill_left reads one integer column and an integer value; ImageFillLeft gets
                    // the output name after them.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : fill_left [entrée] [sortie] [x] [valeur]";
                    }
                    else
                    {
                        m_texte = "Syntax: fill_left [input] [output] [x] [value]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 cmd_x = Convert.ToInt32(param[3]);
                        Int32 cmd_value = Convert.ToInt32(param[4]);

                        mytraitement.ImageFillLeft(path, in_name, cmd_x, cmd_value, out_name, ref header);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Fill_Right: remplit une image avec une valeur donnée
                // fill_right [entrée] [sortie] [x] [valeur]
                //
                case "fill_right":
                    // fill_right mirrors fill_left and calls ImageFillRight.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : fill_right [entrée] [sortie] [x] [valeur]";
                    }
                    else
                    {
                        m_texte = "Syntax: fill_right [input] [output] [x] [value]";
                    }
                    if (param.Length != 5)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];
                        Int32 cmd_x = Convert.ToInt32(param[3]);
                        Int32 cmd_value = Convert.ToInt32(param[4]);

                        mytraitement.ImageFillRight(path, in_name, cmd_x, cmd_value, out_name, ref header);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Log : log image
                // log [entrée] [sortie]
                //
                case "log":
                    // log takes two names and calls Processing.Log with header by reference.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : log [entrée] [sortie]";
                    }
                    else
                    {
                        m_texte = "Syntax: log [input] [output]";
                    }
                    if (param.Length != 3)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        string out_name = param[2];

                        mytraitement.Log(path, in_name, out_name, ref header);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // detect_bord: détecte le bord sur un axe d'une image
                //
                // detect_bord [entrée] [axe] [offset]
                //
                case "detect_bord":
                    // detect_bord reads an integer axis and offset. Processing3.detect_bord
                    // returns two integers by reference, and they are printed as A1 and A2 before
                    // Ok.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (Global.LANGUE == "FR")
                    {
                        m_texte = "Syntaxe : detect_bord [entrée] [axe] [offset]";
                    }
                    else
                    {
                        m_texte = "Syntax: detect_bord [input] [axis] [offset]";
                    }
                    if (param.Length != 4)
                    {
                        msg(txtOut);
                        return false;
                    }
                    try
                    {
                        string in_name = param[1];
                        int axe = Convert.ToInt32(param[2]);
                        int offset = Convert.ToInt32(param[3]);
                        // Both results start at 0, so a detect_bord that leaves them unassigned
                        // prints A1 = 0 and A2 = 0.
                        int cmd_x1 = 0;
                        int cmd_x2 = 0;

                        mytraitement3.detect_bord(path, in_name, axe, offset, ref cmd_x1, ref cmd_x2, ref header);
                        txtOut.Text = txtOut.Text + "A1 = " + cmd_x1.ToString() + "    A2 = " + cmd_x2.ToString() + Environment.NewLine;

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        msg2(txtOut);
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                //  perror: Erreur periodique d'une image
                // perror [entrée] [sortie] [pas temporel] [échelle]
                //
                case "perror":
                    // perror writes its syntax and error inline in French and leaves m_texte
                    // alone.
                    txtOut.Text = txtOut.Text + "> " + command + "\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    if (param.Length != 5)
                    {
                        txtOut.Text = txtOut.Text + "Syntaxe : perror [fichier d'entrée] [fichier de sortie] [pas temporel (s)] [échelle (\"/pixels)]" + "\r\n";
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    try
                    {
                        String in_name = param[1];
                        String out_name = param[2];
                        Double pas = Convert.ToDouble(param[3]);
                        Double scale = Convert.ToDouble(param[4]);
                        // The command line gives the time step before the scale, but PeriodicError
                        // receives scale first and step second.
                        mytraitement2.PeriodicError(path, in_name, out_name, scale, pas, txtOut);

                        txtOut.Text = txtOut.Text + "Ok." + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                    }
                    catch
                    {
                        txtOut.Text = txtOut.Text + "Exécution incorrecte de perror" + Environment.NewLine;
                        txtOut.SelectionStart = txtOut.TextLength;
                        txtOut.ScrollToCaret();
                        Application.DoEvents();
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    break;
                ///////////////////////////////////////////////////////////////////////
                // Default:
                //
                //
                default:
                    // An unknown word echoes the whole line inside quotes and beeps, then breaks,
                    // so GoCommande returns true. The message is French whatever Global.LANGUE
                    // holds.
                    txtOut.Text = txtOut.Text + "Commande  ' " + command + " ' inconnue. \r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                    System.Media.SystemSounds.Beep.Play();
                    break;
            }
            // Reached after every break, whether the command succeeded, was unknown, or ran into
            // the tilt handler.
            return true;
        }
    }
}
