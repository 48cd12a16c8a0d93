/*
 * Shows Form1.TableEdit, a two-column array of doubles, in an editable grid. The Load handler
 * copies each row in, and the FormClosing handler copies every grid row back into the same slots.
 * The owner must therefore be a Form1, and TableEdit must be filled before the form loads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dalsavan
{
    // Edition des valeurs du profil courant (frm_editer) : la table est Form1.TableEdit,
    // remplie avant Show() ; a la fermeture (Close) les valeurs editees y retournent.
    public class Editer : System.Windows.Forms.Form
    {
        private DataGridView grid;

        public Editer()
        {
            grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            // With no add or delete rows, the grid keeps exactly TableEdit's row count, so the
            // write-back loop never indexes past TableEdit's bounds.
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.Columns.Add("lambda", "lambda");
            grid.Columns.Add("intensite", "intensité");
            grid.Columns[0].ValueType = typeof(double);
            grid.Columns[1].ValueType = typeof(double);
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.AutoSize = true;
            Button cancel = new Button();
            cancel.Text = "Annuler";
            cancel.Click += delegate { ((Form1)this.Owner).CancelEditer(); };
            buttons.Controls.Add(cancel);
            Controls.Add(grid);
            Controls.Add(buttons);
            Text = "Editer";
            ClientSize = new Size(320, 500);
            ShowInTaskbar = false;
            Load += delegate
            {
                Form1 f = (Form1)this.Owner;
                int n = f.TableEdit.GetLength(0);
                for (int i = 0; i < n; i++)
                {
                    grid.Rows.Add(f.TableEdit[i, 0], f.TableEdit[i, 1]);
                }
                f.Cursor = Cursors.Default;
            };
            FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                // Only a close the user starts writes the values back; other reasons, such as
                // application shutdown, leave TableEdit unchanged.
                if (e.CloseReason != CloseReason.UserClosing) return;
                Form1 f = (Form1)this.Owner;
                for (int i = 0; i < grid.Rows.Count; i++)
                {
                    f.TableEdit[i, 0] = Convert.ToDouble(grid.Rows[i].Cells[0].Value);
                    f.TableEdit[i, 1] = Convert.ToDouble(grid.Rows[i].Cells[1].Value);
                }
            };
        }
    }
}
