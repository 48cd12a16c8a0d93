/*
 * Lays out a dialog built in code as a grid of label and control pairs, with a stack of button
 * rows under it, and fits the form to that content. A dialog creates one table, adds its fields in
 * display order, adds its buttons, then calls Place once; count decides where each next pair
 * lands. OnCross works on any form and turns the title-bar close into a hide or a callback.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dalsavan
{
    //------------------------------------------------------------
    // Table des champs d'une boite de dialogue construite dans le code :
    // chaque champ est precede d'un Label, une rangee de boutons suit
    //------------------------------------------------------------
    public class DialogTable : TableLayoutPanel
    {
        /// <summary>
        /// pairs is the number of label and control pairs per grid row; count is how many pairs
        /// have been placed so far.
        /// </summary>
        private int pairs, count;
        private FlowLayoutPanel buttons = new FlowLayoutPanel();
        private FlowLayoutPanel row;     // rangee courante de boutons (5 au plus)

        public DialogTable(int pairs)
        {
            this.pairs = pairs;
            ColumnCount = 2 * pairs;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttons.FlowDirection = FlowDirection.TopDown;
            buttons.WrapContents = false;
            buttons.AutoSize = true;
            buttons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        // ajoute "caption" + control a la place suivante
        public T Add<T>(string caption, T control) where T : Control
        {
            // Example with pairs = 3 and count = 4: col = 2 * (4 % 3) = 2 and row = 4 / 3 = 1, so
            // the label goes to column 2 and the control to column 3 of the second row. The local
            // row here is the grid row and hides the button-row field.
            int col = 2 * (count % pairs);
            int row = count / pairs;
            Label label = new Label();
            label.Text = caption;
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            Controls.Add(label, col, row);
            Controls.Add(control, col + 1, row);
            count++;
            return control;
        }

        public TextBox Field(string caption)
        {
            TextBox t = new TextBox();
            t.Width = 120;
            return Add(caption, t);
        }

        public CheckBox Check(string caption)
        {
            CheckBox c = new CheckBox();
            c.AutoSize = true;
            return Add(caption, c);
        }

        public RadioButton Radio(string caption)
        {
            RadioButton r = new RadioButton();
            r.AutoSize = true;
            return Add(caption, r);
        }

        public Button Button(string text, EventHandler click)
        {
            Button b = new Button();
            b.Text = text;
            b.AutoSize = true;
            b.Click += click;
            // A new row is started for the first button and after every fifth, so a sixth button
            // goes on a second line below the first.
            if (row == null || row.Controls.Count == 5)
            {
                row = new FlowLayoutPanel();
                row.WrapContents = false;
                row.AutoSize = true;
                row.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                row.Margin = new Padding(0);
                buttons.Controls.Add(row);
            }
            row.Controls.Add(b);
            return b;
        }

        // met la table et les boutons dans la fenetre
        public void Place(Form f, string title)
        {
            FlowLayoutPanel page = new FlowLayoutPanel();
            page.FlowDirection = FlowDirection.TopDown;
            page.WrapContents = false;
            page.AutoSize = true;
            page.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            page.Location = new Point(4, 4);
            page.Controls.Add(this);
            page.Controls.Add(buttons);
            f.Controls.Add(page);
            // The size is measured once here, so anything added to the table or to the buttons
            // after Place does not enlarge the form; the extra 8 pixels match the 4-pixel offset
            // on each side.
            Size s = page.GetPreferredSize(Size.Empty);
            f.ClientSize = new Size(s.Width + 8, s.Height + 8);
            f.Text = title;
            f.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            f.ShowInTaskbar = false;
            f.StartPosition = FormStartPosition.CenterParent;
        }

        // la croix de la fenetre cache la fenetre (Form1 la reutilise) en passant par close
        public static void OnCross(Form f, EventHandler close)
        {
            f.FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                // Only a user close is intercepted; closes for other reasons, such as application
                // exit or the owner closing, go ahead normally.
                if (e.CloseReason != CloseReason.UserClosing) return;
                e.Cancel = true;
                // When a callback is given the form is not hidden here, so hiding is left to that
                // callback.
                if (close != null) close(sender, e);
                else f.Hide();
            };
        }
    }
}
