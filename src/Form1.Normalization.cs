/*
 * Loads a spectrum profile from a FITS or .dat file into the form's working buffers, then drives
 * the continuum-normalisation and H2O-correction modes that edit those buffers. profil_courant
 * holds the working wavelength/intensity pairs, and profil_courant_copie holds the last committed
 * profile that cancel and undo restore from. profil_courant_copie2 holds an intensity-only copy
 * that manual edits update and that smoothing reads as its input. Each mode hides or shows its
 * companion form and disables or re-enables the other tool buttons. OK commits profil_courant into
 * both copies, while Cancel restores profil_courant from profil_courant_copie. Repaints go through
 * picPlot3.Invalidate, with m_nb_graph_to_plot choosing how many curves the painter draws.
 */
#region Using directives

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

using Microsoft.Win32;

using System.Resources;
#endregion

namespace dalsavan
{
	/// <summary>
	/// Description résumée de Form1.
	/// </summary>
	public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Loads a profile and resets the display; returns false on any load error. flag 0 builds
        /// the file name from the working directory and name box, 1 reads a FITS file named by
        /// dialog_name, and 2 reads a .dat file named by dialog_name. The reader's spectre array is
        /// copied into freshly allocated buffers, and scale, scroll and zoom are reset.
        /// </summary>
        private bool ChargeAfficheSpectre(int flag, string dialog_name)
        {
            string Nom;

            if (flag == 0)
            {
                String path = txtPath.Text.Trim();
                if (path == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return false;
                }
                // Ensures a trailing separator so that "C:\data" and "C:\data\" both give
                // "C:\data\" before the file name is appended.
                if (path.Substring(path.Length - 1, 1) != "\\") path = path + "\\";

                String NomFich = txtLoadNameNorm.Text.Trim();

                // The radio button picks both the extension here and, further down, which reader
                // (FitsUtil or FileIO) is used.
                if (radio_FITS.Checked==true)
                {
                    Nom = path + NomFich + Global.FITS;
                }
                else
                {
                    Nom = path + NomFich + ".dat";
                }

              
            }
            else
            {
                // For flags 1 and 2 the caller supplies the full path, so the working-directory
                // text box is not consulted.
                Nom = dialog_name;
            }
                int taille = 0;

			// A new GraphicsPath replaces the previous plot path so no points from the old profile
			// carry over.
			gplotNorm=new System.Drawing.Drawing2D.GraphicsPath();
			
			Visu Mvisu=new Visu();
			
			FitsUtil MFits=new FitsUtil();
			FileIO MyfileIO=new FileIO();
			
			//chargement du profil

			if (flag==0)
			{
				// Cas simple (flag = 0), correspond au chargement d'un spectre depuis le chemin de travail
				if (radio_FITS.Checked)
				{
                    // The header is cleared before reading; readFits_Bess fills header_courant by
                    // reference and reports failure by returning false.
                    Clear_Header_Profil();
					// On a read failure the tool buttons are re-enabled and false is returned
					// before any buffer is reallocated, so the previously loaded profile stays in
					// place.
					if (MFits.readFits_Bess(Nom,ref taille,ref header_courant)==false)
					{
						// erreur de lecture du fichier FITS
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
                        btn_DisplayDataBase.Enabled = true;
                        btn_Editer.Enabled = true;
                        chkSeuilAuto2.Enabled = true;
                        txtSeuilHaut.Enabled = true;
                        txtSeuilBas.Enabled = true;
                        lblSeuilHaut.Enabled = true;
                        lblSeuilBas.Enabled = true;
						return false;
					}
					//Mise à jour des champs des labels.
				
					lblPlot11.Text=Nom.ToLower();
					lblPlot12.Text=header_courant.objname;
                    lblPlot13.Text = header_courant.date_obs;
                    lblPlot14.Text=header_courant.exptime.ToString()+" s";
                    Set_Header_Dialog();
				}
				else
				{
                    Clear_Header_Profil();
                    
                    // ChargeSpectre signals success with 0, and any other value is treated as a
                    // read error handled the same way as a failed FITS read.
                    if (MyfileIO.ChargeSpectre(Nom,2, ref taille) != 0)
					{
						// erreur de lecture du fichier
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
                        btn_DisplayDataBase.Enabled = true;
                        btn_Editer.Enabled = true;
                        chkSeuilAuto2.Enabled = true;
                        txtSeuilHaut.Enabled = true;
                        txtSeuilBas.Enabled = true;
                        lblSeuilHaut.Enabled = true;
                        lblSeuilBas.Enabled = true;
						return false;
					}
					//Mise à jour des champs des labels.
                   
				
					lblPlot11.Text=Nom.ToLower();
					lblPlot12.Text="";
					lblPlot13.Text="";
                    lblPlot14.Text = "";
                    // A .dat file has no header, so one is synthesised from the data: the start is
                    // the first wavelength and the step is the gap between the first two samples,
                    // e.g. 6500.0 and 6500.5 give a step of 0.5, which assumes even spacing.
                    double wave_start = MyfileIO.spectre[0, 0];
                    double wave_step = MyfileIO.spectre[1, 0] - MyfileIO.spectre[0, 0];
                    Set_Header_Dialog_From_DAT(taille,  wave_start,  wave_step, "");
				}
			}
			else if (flag==1)
			{
				// chargement depuis Dialog FileOpen d'un fits
                Clear_Header_Profil();
				if (MFits.readFits_Bess(Nom,ref taille, ref header_courant)==false)
				{
					// erreur de lecture du fichier FITS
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
                    btn_DisplayDataBase.Enabled = true;
                    btn_Editer.Enabled = true;
                    chkSeuilAuto2.Enabled = true;
                    txtSeuilHaut.Enabled = true;
                    txtSeuilBas.Enabled = true;
                    lblSeuilHaut.Enabled = true;
                    lblSeuilBas.Enabled = true;
					return false;
				}
				//Mise à jour des champs des labels.
				lblPlot11.Text=Nom.ToLower();
				lblPlot12.Text=header_courant.objname;
				lblPlot13.Text=header_courant.date_obs;
                lblPlot14.Text = header_courant.exptime.ToString() + " s";
                
				Set_Header_Dialog();
			}
			else if (flag==2)
			{
				// chargement depuis Dialog fileopen d'un profil aligné

                Clear_Header_Profil();
				if (MyfileIO.ChargeSpectre(Nom,2, ref taille)!=0)
				{
					// erreur de lecture du fichier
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
                    btn_DisplayDataBase.Enabled = true;
                    btn_Editer.Enabled = true;
                    chkSeuilAuto2.Enabled = true;
                    txtSeuilHaut.Enabled = true;
                    txtSeuilBas.Enabled = true;
                    lblSeuilHaut.Enabled = true;
                    lblSeuilBas.Enabled = true;
					return false;
				}
				//Mise à jour des champs des labels.
				lblPlot11.Text=	Nom.ToLower();
				lblPlot12.Text="";
				lblPlot13.Text="";
                lblPlot14.Text = "";
                double wave_start = MyfileIO.spectre[0, 0];
                double wave_step = MyfileIO.spectre[1, 0] - MyfileIO.spectre[0, 0];
                Set_Header_Dialog_From_DAT(taille,  wave_start,  wave_step, "");
			}

			// All three buffers are sized to the loaded sample count. profil_courant is the one
			// being edited, profil_courant_copie is the reference kept for cancel and undo, and
			// profil_courant_copie2 is the intensity-only input for smoothing.
			m_profilWidth=taille;
			
			profil_courant=new double[taille,2];
			profil_courant_copie = new double[taille, 2];
			profil_courant_copie2=new double[taille];
            // The H2O and ratio profiles are emptied so that a correction computed for the
            // previous spectrum is not shown against the new one.
            profil_H2O = new double[0, 0];
            profil_ratio = new double[0, 0];
			
			if (flag==0)
			{
				// cas simple du chargement direct depuis le chemin de travail
				if (radio_FITS.Checked)
				{
					for (int i=0;i<taille;i++)
					{
						profil_courant[i,0]=MFits.spectre[i,0];
						profil_courant[i,1]=MFits.spectre[i,1];
						profil_courant_copie[i,0] =MFits.spectre[i,0];
						profil_courant_copie[i,1] =MFits.spectre[i,1];
						profil_courant_copie2[i]  =MFits.spectre[i,1];
					}
				}
				else
				{
					for (int i=0;i<taille;i++)
					{
						profil_courant[i,0]=MyfileIO.spectre[i,0];
						profil_courant[i,1]=MyfileIO.spectre[i,1];
						profil_courant_copie[i,0] =MyfileIO.spectre[i,0];
						profil_courant_copie[i,1] =MyfileIO.spectre[i,1];
						profil_courant_copie2[i]  =MyfileIO.spectre[i,1];
					}
				}
			}
			else if (flag==1)
			{
				//chargement depuis Dialog FileOpen d'un fits
				for (int i=0;i<taille;i++)
				{
					profil_courant[i,0]=MFits.spectre[i,0];
					profil_courant[i,1]=MFits.spectre[i,1];
					profil_courant_copie[i,0] =MFits.spectre[i,0];
					profil_courant_copie[i,1] =MFits.spectre[i,1];
					profil_courant_copie2[i]  =MFits.spectre[i,1];
				}
			}
			else if (flag==2)
			{
				// chargement depuis Dialog fileopen d'un profil aligné
				for (int i=0;i<taille;i++)
				{
					profil_courant[i,0]=MyfileIO.spectre[i,0];
					profil_courant[i,1]=MyfileIO.spectre[i,1];
					profil_courant_copie[i,0] =MyfileIO.spectre[i,0];
					profil_courant_copie[i,1] =MyfileIO.spectre[i,1];
					profil_courant_copie2[i]  =MyfileIO.spectre[i,1];
				}
			}

			// The scale maps samples to panel pixels and is capped at 1, so short profiles are not
			// stretched. For example, 500 samples in an 800-pixel panel give 1.6, which is capped
			// to 1; since 500 <= 800 the scroll bar is hidden.
			m_scale_profil=((double)m_panWidthNorm / (double)m_profilWidth);
			if (m_scale_profil>1) m_scale_profil = 1;
			
			if (m_profilWidth<=(m_panWidthNorm/m_scale_profil))
			{
				hScrollNorm.Visible=false;
			}
			else
			{
				hScrollNorm.Visible=true;
				hScrollNorm.Value=0;
			}
			
			// The view always restarts at the first sample after a load.
			m_profil_x0=0;

            comboZoom.Enabled = true;
			// Zoom is reset to its first entry.
			comboZoom.SelectedIndex=0;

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
            btn_DisplayDataBase.Enabled = true;
            btn_Editer.Enabled = true;
            chkSeuilAuto2.Enabled = true;
            txtSeuilHaut.Enabled = true;
            txtSeuilBas.Enabled = true;
            lblSeuilHaut.Enabled = true;
            lblSeuilBas.Enabled = true;
			// Invalidate only queues a repaint, so the override on the next line is the value the
			// painter sees. While the normalisation window is open, two curves are drawn.
			m_nb_graph_to_plot=1;
			picPlot3.Invalidate();
            if (showStateNormalise) m_nb_graph_to_plot = 2;

			return true;
		}

		/// <summary>
		/// The wait cursor covers the load from the working directory; the boolean result is not
		/// used here.
		/// </summary>
		private void btnLoadNorm_Click(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
            ChargeAfficheSpectre(0, "");
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Toggles the continuum-normalisation mode. Opening it shows frm_normalise and locks out
		/// tools that could change the profile underneath it. Closing it hides the form and commits
		/// the current profile as the new reference.
		/// </summary>
		private void btn_Normalisation_Click(object sender, System.EventArgs e)
		{
			if (showStateNormalise ==false)
			{
                if (Global.LANGUE == "FR") btn_Normalisation.Text="Fermer";
                else btn_Normalisation.Text = "Close";
				btn_Normalisation.ForeColor=Color.Red;
				// btn_Normalisation itself stays enabled because it is the button that closes the
				// mode.
				frm_normalise.Show();

                btnSaveProfil.Enabled = false;
                btn_Decouper.Enabled = false;
                btn_H2O.Enabled = false;
                btn_Dispersion.Enabled = false;
                btn_Reponse.Enabled = false;
                btn_Normalisation2.Enabled = false;
                btn_Filtrage.Enabled = false;
                btn_Shift.Enabled = false;
                btn_Math.Enabled = false;
                btn_FWHM.Enabled = false;
                btn_Ratio.Enabled = false;
                BtnCopier.Enabled = false;
                btn_DisplayDataBase.Enabled = false;
                btn_Editer.Enabled = false;

                // The companion form receives the working directory with a trailing separator. An
                // empty path returns here, before showStateNormalise is flipped at the end, so the
                // next click takes this opening branch again.
                string path = txtPath.Text.Trim();
                if (path == "")
                {
                    MessageBox.Show("Erreur : le chemin du répertoire de travail n'est pas fourni.");
                    return;
                }
                if (path.Substring(path.Length - 1, 1) != "\\") path = path + "\\";
                frm_normalise.chemin = path;
			}
			else
			{
                btn_Normalisation.Text = "Continuum";
				btn_Normalisation.ForeColor=Color.Black;
				// Closing through this button keeps the edits, just as OK_Normalise does, by
				// copying profil_courant into both reference buffers.
				frm_normalise.Hide();
				//repasser dans l'état de normalisation étape 1.
				if (profil_courant!=null)
				{
					int taille = profil_courant.GetLength(0);
					for (int i=0;i<taille;i++)
					{
						profil_courant_copie[i,0] =profil_courant[i,0];
						profil_courant_copie[i,1] =profil_courant[i,1];
						profil_courant_copie2[i]  =profil_courant[i,1];
					}
					m_nb_graph_to_plot=1;
					picPlot3.Invalidate();
				}
                btnSaveProfil.Enabled = true;
                btn_Decouper.Enabled = true;
                btn_H2O.Enabled = true;
                btn_Dispersion.Enabled = true;
                btn_Reponse.Enabled = true;
                btn_Normalisation2.Enabled = true;
                btn_Filtrage.Enabled = true;
                btn_Shift.Enabled = true;
                btn_Math.Enabled = true;
                btn_FWHM.Enabled = true;
                btn_Ratio.Enabled = true;
                BtnCopier.Enabled = true;
                btn_DisplayDataBase.Enabled = true;
                btn_Editer.Enabled = true;
			}
			// The flag flips only after either branch finishes, so it always reflects the mode
			// just entered.
			showStateNormalise=!showStateNormalise;
		}

	    /// <summary>
	    /// Accepts the normalisation: the current profile becomes the reference in both copies, the
	    /// form is hidden, all tools are re-enabled and the mode flag is cleared, so the next
	    /// button click reopens the mode.
	    /// </summary>
	    public void OK_Normalise()
		{
            if (profil_courant!=null)
			{
                 if (profil_courant!=null)
            {
				int taille = profil_courant.GetLength(0);
				for (int i=0;i<taille;i++)
				{
					profil_courant_copie[i,0] =profil_courant[i,0];
					profil_courant_copie[i,1] =profil_courant[i,1];
					profil_courant_copie2[i]  =profil_courant[i,1];
				}
				m_nb_graph_to_plot=1;
				picPlot3.Invalidate();
			}
			}
            btn_Normalisation.Text = "Continuum";
			btn_Normalisation.ForeColor=Color.Black;
			frm_normalise.Hide();
            btnSaveProfil.Enabled = true;
            btn_Decouper.Enabled = true;
            btn_H2O.Enabled = true;
            btn_Dispersion.Enabled = true;
            btn_Reponse.Enabled = true;
            btn_Normalisation.Enabled = true;
            btn_Normalisation2.Enabled = true;
            btn_Filtrage.Enabled = true;
            btn_Shift.Enabled = true;
            btn_Math.Enabled = true;
            btn_FWHM.Enabled = true;
            btn_Ratio.Enabled = true;
            BtnCopier.Enabled = true;
            btn_DisplayDataBase.Enabled = true;
            btn_Editer.Enabled = true;
			showStateNormalise=false;
		}

		/// <summary>
		/// Discards the normalisation work by restoring intensities from profil_courant_copie into
		/// the working profile and into the smoothing input. The form is hidden and the tools
		/// re-enabled whether or not a profile is loaded.
		/// </summary>
		public void Annuler_Normalise()
		{
			if (profil_courant!=null)
			{
				// on remet la copie de la copie dans le profil courant
				// on efface la copie temporaire de travail
				int taille = profil_courant.GetLength(0);
				for (int i=0;i<taille;i++)
				{
					// Only column 1 is restored; the edits in this mode never change the
					// wavelength column.
					profil_courant[i,1]=profil_courant_copie[i,1];
					profil_courant_copie2[i]  =profil_courant_copie[i,1];
				}
                btn_Normalisation.Text = "Continuum";
				btn_Normalisation.ForeColor=Color.Black;
				frm_normalise.Hide();
				m_nb_graph_to_plot=1;
				picPlot3.Invalidate();
			}
			else
			{
                btn_Normalisation.Text = "Continuum";
				btn_Normalisation.ForeColor=Color.Black;
				frm_normalise.Hide();
			}
            btnSaveProfil.Enabled = true;
            btn_Decouper.Enabled = true;
            btn_Normalisation.Enabled = true;
            btn_Normalisation2.Enabled = true;
            btn_Filtrage.Enabled = true;
            btn_Shift.Enabled = true;
            btn_H2O.Enabled = true;
            btn_Dispersion.Enabled = true;
            btn_Reponse.Enabled = true;
            btn_Math.Enabled = true;
            btn_FWHM.Enabled = true;
            btn_Ratio.Enabled = true;
            BtnCopier.Enabled = true;
            btn_DisplayDataBase.Enabled = true;
            btn_Editer.Enabled = true;

			showStateNormalise=false;
		}

        /// <summary>
        /// Reverts the last segment replaced by do_normalisation, over [last_pos1, last_pos2),
        /// using the reference copy. last_pos1 == -1 means there is nothing to undo.
        /// </summary>
        public void undo_normalisation()
        {
            if (last_pos1 != -1)
            {
                m_nb_graph_to_plot = 2;
                for (int i = last_pos1; i < last_pos2; i++)
                {
                    profil_courant[i, 1] = profil_courant_copie[i, 1];
                    profil_courant_copie2[i] = profil_courant_copie[i, 1];
                }
                // The undone range moves to erase_pos so that do_normalisation can reapply it.
                // Clearing last_pos makes a second undo a no-op until another edit is made.
                erase_pos1 = last_pos1;
                erase_pos2 = last_pos2;
                last_pos1 = -1;
                last_pos2 = -1;
                picPlot3.Invalidate();
            }
        }

		
		/// <summary>
		/// Replaces the intensities between two chosen samples with values from interpol_2p through
		/// the end points, writing both the working profile and the smoothing input. It runs only
		/// while erase_pos1 marks a pending range.
		/// </summary>
		public void do_normalisation()
		{
			if (erase_pos1!=-1)
			{
				m_nb_graph_to_plot = 2;
				MathUtil Mmath=new MathUtil();
				// extraction des points utilisés dans le profil
				double x1=profil_courant[pos1,0];
				double y1=profil_courant[pos1,1];

				double x2=profil_courant[pos2,0];
				double y2=profil_courant[pos2,1];
					
				double Y=0;
					
				// The loop stops before pos2, so sample pos2 keeps its own value.
				for (int i=pos1;i<pos2;i++) 
				{
					double x=profil_courant[i,0];
					Mmath.interpol_2p(x1,y1,x2,y2,x,ref Y);
					profil_courant[i,1]=Y;
					profil_courant_copie2[i]  =Y;
				}

                // Recording the range in last_pos and clearing erase_pos pairs this method with
                // undo_normalisation: each call arms the other.
                last_pos1 = erase_pos1;
                last_pos2 = erase_pos2;
                erase_pos1 = -1;
                erase_pos2 = -1;
				picPlot3.Invalidate();
			}
		}


		public void lissage_spectre(string path)
		{
			if (m_profil_valide==true)
			{
				int taille = profil_courant.Length / 2;
			
				m_nb_graph_to_plot=2;

				MathUtil Mmath=new MathUtil();
				// on extrait les x,y,z du spectre en cours
				double[] xx = new double[taille+1];
				double[] yy = new double[taille+1];
				double[] zz = new double[taille+1];
				double[] xxx = new double[taille + 1];
				double[] temp= new double[taille + 1];
				// The smoothing factor grows with the sample count. For example, coef_lissage 2
				// with 2500 samples gives s = 2*2500/25000 = 0.2.
				double s = coef_lissage*taille/25000.0;

				for (int i=0;i<taille;i++)
				{
					xx[i+1]=profil_courant[i,0];
					yy[i+1]=profil_courant_copie2[i];
					zz[i+1]=1; // poids
					xxx[i+1]=profil_courant[i,0];
				}

				this.Cursor=System.Windows.Forms.Cursors.WaitCursor;
				Mmath.interpol_spline(1,taille,xx,yy,zz,s,taille, xxx, temp);
				this.Cursor=System.Windows.Forms.Cursors.Default;
				// The loop stops at taille-1, so the last sample keeps its previous intensity.
				for (int i=0;i<taille-1;i++)
				{
					profil_courant[i,1]=temp[i+1];
				}

				// enregistrement du spectre obtenu lissé
				FileIO MfileIO=new FileIO();
				MfileIO.spectre=new double[taille,2];
				for (int i=0;i<taille;i++)
				{
					MfileIO.spectre[i,0]=profil_courant[i,0];
					MfileIO.spectre[i,1]=profil_courant[i,1];
				}
				// Each smoothing run overwrites the same @fit.dat file in the working directory.
				string myfile=path+"@fit.dat"; // le nom du fichier lissé est toujours le même
				MfileIO.SauveSpectre(myfile,taille);

				picPlot3.Invalidate();
            
			}
		}


        public void lissage_spectre_automatique(string path,int ordre)
        {
            if (m_profil_valide == true)
            {
                int taille1 = profil_courant.Length / 2;

                m_nb_graph_to_plot = 2;
                int taille = 0;
                for (int i = 0; i < taille1; i++)
                {
                     taille++;
                }

                // The counting loop leaves taille equal to taille1. These arrays are 0-based,
                // unlike the spline version.
                double[] xx = new double[taille];
                double[] yy = new double[taille];
                double[] zz = new double[taille];
                double[] wb = new double[7];

                int k = 0;
                int u=0;
                while (u < taille1)
                {
                    xx[k] = profil_courant[u, 0];
                    yy[k] = profil_courant_copie2[u];
                    zz[k] = 1;
                    u++;
                    k++;
                    
                }


                MathLib Mmath1 = new MathLib();
                
                wb[6] = 0;
                wb[5] = 0;
                wb[4] = 0;
                wb[3] = 0;
                wb[2] = 0;
                wb[1] = 0;
                wb[0] = 0;
                double Rms = 0.0D;
                alglib.barycentricinterpolant bar=new alglib.barycentricinterpolant();
                // bar is passed as an object, so the fit is read back from it afterwards; Rms
                // receives the fit residual by reference.
                Mmath1.interpolPoly_alglib(taille, ordre, xx, yy, bar, ref Rms);

                // As in the spline version, the last sample is not re-evaluated and keeps its
                // previous intensity.
                for (int i = 0; i < taille1 - 1; i++)
                {
                    profil_courant[i, 1] = alglib.barycentriccalc(bar, profil_courant[i, 0]);
                }

                // enregistrement du spectre obtenu lissé
                FileIO MfileIO1 = new FileIO();
                MfileIO1.spectre = new double[taille1, 2];
                for (int i = 0; i < taille1; i++)
                {
                    MfileIO1.spectre[i, 0] = profil_courant[i, 0];
                    MfileIO1.spectre[i, 1] = profil_courant[i, 1];
                }
                string myfile1 = path + "@fit.dat"; // le nom du fichier lissé est toujours le même
                MfileIO1.SauveSpectre(myfile1, taille1);

                picPlot3.Invalidate();

            }
        }

        /// <summary>
        /// Divides the reference intensities by the continuum currently held in profil_courant,
        /// turning the working profile into the normalised spectrum. For example, an original value
        /// of 1200 over a continuum of 1000 gives 1.2.
        /// </summary>
        public void normalisation_spectre() 
        {
            if (m_profil_valide == true)
            {
                int taille1 = profil_courant.Length / 2;
                //diviser chaque point du spectre par le continuum
                for (int i =0; i<taille1;i++)
                {
                    // Where the continuum is exactly zero, the original intensity is kept instead
                    // of dividing.
                    if (profil_courant[i, 1] != 0.0D)
                    {
                        profil_courant[i, 1] = profil_courant_copie[i,1]/ profil_courant[i,1];
                    }
                    else
                    {
                        profil_courant[i, 1] = profil_courant_copie[i, 1];
                    }
                } 
                // Only the normalised result is drawn after division.
                m_nb_graph_to_plot = 1;
                picPlot3.Invalidate();
            }
        }

        
            

		/// <summary>
		/// Computes a telluric H2O model and the corrected ratio profile from the current reference
		/// spectrum, using the sigma, intensity and shift settings. The results are left in
		/// profil_H2O and profil_ratio for OKH2O to commit.
		/// </summary>
		public void CorrectionH20()
		{
			if (m_profil_valide==true)
			{
				Processing ProfilProc=new Processing();

				int taille = profil_courant.GetLength(0);
				// Working intensities are reset from the reference first, so each call with new
				// parameters starts from the uncorrected spectrum.
				for (int i=0;i<taille;i++)
				{
					profil_courant[i,1]=profil_courant_copie[i,1];
				}
				
				// flag_Na chooses between MakeH2OProfil2 and MakeH2OProfil3, both of which
				// allocate or fill profil_H2O and profil_ratio by reference.
				if (!flag_Na) ProfilProc.MakeH2OProfil2(profil_courant, ref profil_H2O, ref profil_ratio,
					H2O_Sigma,H2O_Intensite,H2O_Shift,flag_Na);
				else ProfilProc.MakeH2OProfil3(profil_courant, ref profil_H2O, ref profil_ratio,
					 H2O_Sigma,H2O_Intensite,H2O_Shift,flag_Na);
				// Three curves are drawn: the spectrum, the H2O model and the ratio.
				m_nb_graph_to_plot=3;
				picPlot3.Invalidate();
			}
		}

	

	/// <summary>
	/// Accepts the H2O correction by copying the ratio intensities into the working profile and
	/// committing them to both reference copies. It then hides the H2O form, re-enables the tools
	/// and clears showStateH2O.
	/// </summary>
	public void OKH2O()
	{
        btn_H2O.Text ="H2O";
		btn_H2O.ForeColor=Color.Black;
		frm_H2O.Hide();

		int taille = profil_courant.GetLength(0);

		for (int i=0;i<taille;i++)
		{
			// profil_ratio must have at least as many rows as profil_courant, which holds when
			// CorrectionH20 has run on the current profile.
			profil_courant[i,1]=profil_ratio[i,1];
		}

		if (profil_courant!=null)
		{
			// After this commit, a later cancel or undo in any mode returns to the corrected
			// spectrum, not the original.
			for (int i=0;i<taille;i++)
			{
				profil_courant_copie[i,0] =profil_courant[i,0];
				profil_courant_copie[i,1] =profil_courant[i,1];
				profil_courant_copie2[i]  =profil_courant[i,1];
			}
		}
		m_nb_graph_to_plot=1;
		picPlot3.Invalidate();
        btnSaveProfil.Enabled = true;
        btn_Decouper.Enabled = true;
        btn_Normalisation.Enabled = true;
        btn_Normalisation2.Enabled = true;
        btn_Filtrage.Enabled = true;
        btn_Shift.Enabled = true;
        btn_H2O.Enabled = true;
        btn_Dispersion.Enabled = true;
        btn_Reponse.Enabled = true;
        btn_FWHM.Enabled = true;
        btn_Math.Enabled = true;
        btn_Ratio.Enabled = true;
        BtnCopier.Enabled = true;
        btn_DisplayDataBase.Enabled = true;
        btn_Editer.Enabled = true;

		showStateH2O=false;

		
	}

	/// <summary>
	/// Rejects the H2O correction by restoring working intensities from profil_courant_copie,
	/// leaving profil_H2O and profil_ratio as computed. It then hides the form, re-enables the
	/// tools and clears showStateH2O.
	/// </summary>
	public void CancelH2O()
	{
        btn_H2O.Text = "H2O";
		btn_H2O.ForeColor=Color.Black;
		frm_H2O.Hide();
		
			int taille = profil_courant.GetLength(0);
			for (int i=0;i<taille;i++)
			{
				// profil_courant_copie2 is not touched here, since CorrectionH20 only changes
				// profil_courant.
				profil_courant[i,1]=profil_courant_copie[i,1];
			}
			m_nb_graph_to_plot=1;
			picPlot3.Invalidate();
        btnSaveProfil.Enabled = true;
        btn_Decouper.Enabled = true;
        btn_Normalisation.Enabled = true;
        btn_Normalisation2.Enabled = true;
        btn_Filtrage.Enabled = true;
        btn_Shift.Enabled = true;
        btn_H2O.Enabled = true;
        btn_Dispersion.Enabled = true;
        btn_Reponse.Enabled = true;
        btn_FWHM.Enabled = true;
        btn_Math.Enabled = true;
        btn_Ratio.Enabled = true;
        BtnCopier.Enabled = true;
        btn_DisplayDataBase.Enabled = true;
        btn_Editer.Enabled = true;

		showStateH2O=false;
	}
	}
}
