/*
 * Dialog window that gathers the inputs of a spectral processing assistant and hands the actual
 * work to its owner form. The owner must be a Form1. It reads and fills the text boxes through the
 * upper-case properties, switches buttons on or off through write-only flags, and writes progress
 * into the info box. The local button handlers either fill a field from a FITS file the user picks
 * or call a Form1 method. The window has no control box, so closing also goes through the owner.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using dalsavan;

namespace dalsavan
{
  public class AssistantLISA : System.Windows.Forms.Form
  {
  private System.ComponentModel.IContainer components;
  private System.Windows.Forms.Button btnFermer;
  private System.Windows.Forms.GroupBox groupBox84;
  private System.Windows.Forms.Button btn_LISA_Nom_Auto;
  private System.Windows.Forms.Label label381;
  private System.Windows.Forms.TextBox txtLISA_Auto_Objet;
  private System.Windows.Forms.Label label93;
  private System.Windows.Forms.TextBox txtLISA_Auto_Image;
  private System.Windows.Forms.GroupBox groupBox61;
  private System.Windows.Forms.Button txtGenGetMoyenne2;
  private System.Windows.Forms.Button btnLISA_moyenne;
  private System.Windows.Forms.Button btnNombreMoyenne2;
  private System.Windows.Forms.TextBox txtOutMoyenne2;
  private System.Windows.Forms.TextBox txtNbMoyenne2;
  private System.Windows.Forms.TextBox txtGenMoyenne2;
  private System.Windows.Forms.Label label303;
  private System.Windows.Forms.Label label304;
  private System.Windows.Forms.Label label305;
  private System.Windows.Forms.GroupBox groupBox60;
  private System.Windows.Forms.Label label73;
  private System.Windows.Forms.Button btnLISA_GetEtoile;
  private System.Windows.Forms.TextBox txtLISA_NomNeon;
  private System.Windows.Forms.Label label27;
  private System.Windows.Forms.TextBox txtLISA_RV;
  private System.Windows.Forms.Label label241;
  private System.Windows.Forms.CheckBox chkLISA_UV;
  private System.Windows.Forms.TextBox txtLISA_PosY;
  private System.Windows.Forms.Label label302;
  private System.Windows.Forms.TextBox txtLISA_NomEtoile;
  private System.Windows.Forms.Label label295;
  private System.Windows.Forms.TextBox txtLISA_PosX;
  private System.Windows.Forms.Label label294;
  private System.Windows.Forms.Button btn_LISA_Etalonnage;
  private System.Windows.Forms.TextBox txtOutInfo;

    
    /// <summary>
    /// Builds every control; Owner must be set to a Form1 before any button is clicked, since the
    /// handlers cast it.
    /// </summary>
    public AssistantLISA()
    {
      InitializeComponent();
    }
    // links aux controles de la window
    public string AUTO_IMAGE
    {
      // Each text getter trims surrounding whitespace and falls back to an empty string if reading
      // the control throws, so callers test for "" instead of catching.
      get
      {
        try { return txtLISA_Auto_Image.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      // Setters write the value as given, untrimmed.
      set { txtLISA_Auto_Image.Text = value; }
    }
    public string AUTO_OBJET
    {
      get
      {
        try { return txtLISA_Auto_Objet.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtLISA_Auto_Objet.Text = value; }
    }
    public string GEN_MOYENNE
    {
      get
      {
        try { return txtGenMoyenne2.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtGenMoyenne2.Text = value; }
    }
    public string NB_MOYENNE
    {
      get
      {
        try { return txtNbMoyenne2.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtNbMoyenne2.Text = value; }
    }
    public string OUT_MOYENNE
    {
      get
      {
        try { return txtOutMoyenne2.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtOutMoyenne2.Text = value; }
    }
    public string NEON_NOM
    {
      get
      {
        try { return txtLISA_NomNeon.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtLISA_NomNeon.Text = value; }
    }
    public string NOM_ETOILE
    {
      get
      {
        try { return txtLISA_NomEtoile.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtLISA_NomEtoile.Text = value; }
    }
    public string LISA_POSX
    {
      get
      {
        try { return txtLISA_PosX.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtLISA_PosX.Text = value; }
    }
    public string LISA_POSY
    {
      get
      {
        try { return txtLISA_PosY.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtLISA_PosY.Text = value; }
    }
    public string LISA_RV
    {
      get
      {
        try { return txtLISA_RV.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtLISA_RV.Text = value; }
    }

    /// <summary>
    /// These flags have no getter; they only let the owner enable or disable buttons, for instance
    /// around a long computation.
    /// </summary>
    public bool BTN_LISA_ETALONNAGE
    {
      set { btn_LISA_Etalonnage.Enabled = value; }
    }
    public bool BTN_LISA_MOYENNE
    {
      set { btnLISA_moyenne.Enabled = value; }
    }
    public bool BTN_LISA_NOM_AUTO
    {
      set { btn_LISA_Nom_Auto.Enabled = value; }
    }
    public bool BTN_FERMER
    {
      set { btnFermer.Enabled = value; }
    }
    
    /// <summary>
    /// INTERFACE 
    /// </summary>
    private void btnFermer_Click(object sender, System.EventArgs e)
    {
      ((Form1)Owner).Fermer_AssistantLISA1();
    }
    /// <summary>
    /// Reads and writes the checkbox directly, with no fallback.
    /// </summary>
    public bool UV
    {
      get { return chkLISA_UV.Checked; }
      set { chkLISA_UV.Checked = value; }
    }
    /// <summary>
    /// Gives the owner the read-only info box to write messages into; assigning only swaps the
    /// field, the box added in InitializeComponent stays on screen.
    /// </summary>
    public TextBox BOXOUT
    {
      get
      {
        try { return txtOutInfo; }
        catch (Exception) { return null; }
      }
      set { txtOutInfo = value; }
    }
    /// <summary>
    /// Picks one FITS file of a series and derives the series' generic name: the extension is cut
    /// off, the rest split on '-', and every piece but the last rejoined, each followed by '-'. For
    /// example "etoile-12.fit" gives "etoile-", "a-b-3" gives "a-b-", and a name without a dash is
    /// kept whole.
    /// </summary>
    private void txtGenGetMoyenne2_Click(object sender, System.EventArgs e)
    {
      OpenFileDialog DlgOpenFits;
      string NomSequence;
      string[] separateurs;
      string[] l_sequence;
      string sequence;
      int i, j;
      
      DlgOpenFits = new OpenFileDialog();
      // The filter text follows the interface language and offers only the extension in
      // Global.FITS, which is what lets the later Remove cut exactly 4 or 5 characters.
      if (Global.LANGUE == "FR")
      {
        if (Global.FITS == ".fit")
          DlgOpenFits.Filter = "Image FITS (*.fit)|*.fit";
        else
          DlgOpenFits.Filter = "Image FITS (*.fits)|*.fits";
      }
      else
      {
        if (Global.FITS == ".fit")
          DlgOpenFits.Filter = "FITS image (*.fit)|*.fit";
        else
          DlgOpenFits.Filter = "FITS image (*.fits)|*.fits";
      }
      // Affichage de la boite de dialogue
      if (DlgOpenFits.ShowDialog() == DialogResult.OK)
      {
        if (DlgOpenFits.FileName.Length > 0)
        {
          NomSequence = DlgOpenFits.SafeFileName;
          if (Global.FITS == ".fit")
            NomSequence = NomSequence.Remove(NomSequence.Length - 4);
          else
            NomSequence = NomSequence.Remove(NomSequence.Length - 5);
          
          separateurs = new String[] { "-" };
          // Empty pieces are dropped, so "a--3" splits into two pieces and yields "a-".
          l_sequence = NomSequence.Split(separateurs, StringSplitOptions.RemoveEmptyEntries);
          sequence = "";
          // j is the index of the last piece; j equal to 0 means a single piece, i.e. no dash to
          // cut at.
          j = l_sequence.Length - 1;
          if (j == 0)
            sequence = NomSequence;
          else
            for (i = 0; i < j; i++)
              sequence += l_sequence[i] + "-";
          
          txtGenMoyenne2.Text = sequence;
          
        }
        DlgOpenFits.Dispose();
      }
    }
    /// <summary>
    /// Fills the star name with the chosen file's name minus folder and extension, e.g. "vega.fits"
    /// gives "vega"; cancelling leaves the field unchanged.
    /// </summary>
    private void btnLISA_GetEtoile_Click(object sender, System.EventArgs e)
    {
      OpenFileDialog DlgOpenFits = new OpenFileDialog();
      DlgOpenFits.Filter = Global.FITS == ".fit" ? "FITS (*.fit)|*.fit" : "FITS (*.fits)|*.fits";
      if (DlgOpenFits.ShowDialog() == DialogResult.OK)
        txtLISA_NomEtoile.Text = System.IO.Path.GetFileNameWithoutExtension(DlgOpenFits.SafeFileName);
      DlgOpenFits.Dispose();
    }
    /// <summary>
    /// Runs the owner's averaging first, then copies the output box into the star name so the
    /// averaged result becomes the input of the next step; the copy reads the box only after the
    /// owner's call returns.
    /// </summary>
    private void btnLISA_moyenne_Click(object sender, System.EventArgs e)
    {
      ((Form1)Owner).LISA_moyenne();
      
      txtLISA_NomEtoile.Text = txtOutMoyenne2.Text;
    }
    /// <summary>
    /// Delegates entirely to the owner; nothing is read or written here.
    /// </summary>
    private void btnNombreMoyenne2_Click(object sender, System.EventArgs e)
    {
      ((Form1)Owner).NombreMoyenne2();
    }
    
    /// <summary>
    /// Standard disposal: the component container is released only on an explicit dispose, then the
    /// base form cleans up its controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    } 
    /// <summary>
    /// Text, positions and sizes come from the form's resource file through ApplyResources; layout
    /// is suspended while controls go into the three group boxes and resumed at the end.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AssistantLISA));
      this.btnFermer = new System.Windows.Forms.Button();
      this.groupBox84 = new System.Windows.Forms.GroupBox();
      this.btn_LISA_Nom_Auto = new System.Windows.Forms.Button();
      this.label381 = new System.Windows.Forms.Label();
      this.txtLISA_Auto_Objet = new System.Windows.Forms.TextBox();
      this.label93 = new System.Windows.Forms.Label();
      this.txtLISA_Auto_Image = new System.Windows.Forms.TextBox();
      this.groupBox61 = new System.Windows.Forms.GroupBox();
      this.txtGenGetMoyenne2 = new System.Windows.Forms.Button();
      this.btnLISA_moyenne = new System.Windows.Forms.Button();
      this.btnNombreMoyenne2 = new System.Windows.Forms.Button();
      this.txtOutMoyenne2 = new System.Windows.Forms.TextBox();
      this.txtNbMoyenne2 = new System.Windows.Forms.TextBox();
      this.txtGenMoyenne2 = new System.Windows.Forms.TextBox();
      this.label303 = new System.Windows.Forms.Label();
      this.label304 = new System.Windows.Forms.Label();
      this.label305 = new System.Windows.Forms.Label();
      this.groupBox60 = new System.Windows.Forms.GroupBox();
      this.label73 = new System.Windows.Forms.Label();
      this.btnLISA_GetEtoile = new System.Windows.Forms.Button();
      this.txtLISA_NomNeon = new System.Windows.Forms.TextBox();
      this.label27 = new System.Windows.Forms.Label();
      this.txtLISA_RV = new System.Windows.Forms.TextBox();
      this.label241 = new System.Windows.Forms.Label();
      this.chkLISA_UV = new System.Windows.Forms.CheckBox();
      this.txtLISA_PosY = new System.Windows.Forms.TextBox();
      this.label302 = new System.Windows.Forms.Label();
      this.txtLISA_NomEtoile = new System.Windows.Forms.TextBox();
      this.label295 = new System.Windows.Forms.Label();
      this.txtLISA_PosX = new System.Windows.Forms.TextBox();
      this.label294 = new System.Windows.Forms.Label();
      this.btn_LISA_Etalonnage = new System.Windows.Forms.Button();
      this.txtOutInfo = new System.Windows.Forms.TextBox();
      this.groupBox84.SuspendLayout();
      this.groupBox61.SuspendLayout();
      this.groupBox60.SuspendLayout();
      this.SuspendLayout();
      // 
      // btnFermer
      // 
      resources.ApplyResources(this.btnFermer, "btnFermer");
      this.btnFermer.Name = "btnFermer";
      this.btnFermer.UseVisualStyleBackColor = true;
      this.btnFermer.Click += new System.EventHandler(this.btnFermer_Click);
      // 
      // groupBox84
      // 
      resources.ApplyResources(this.groupBox84, "groupBox84");
      this.groupBox84.Controls.Add(this.btn_LISA_Nom_Auto);
      this.groupBox84.Controls.Add(this.label381);
      this.groupBox84.Controls.Add(this.txtLISA_Auto_Objet);
      this.groupBox84.Controls.Add(this.label93);
      this.groupBox84.Controls.Add(this.txtLISA_Auto_Image);
      this.groupBox84.Name = "groupBox84";
      this.groupBox84.TabStop = false;
      // 
      // btn_LISA_Nom_Auto
      // 
      resources.ApplyResources(this.btn_LISA_Nom_Auto, "btn_LISA_Nom_Auto");
      this.btn_LISA_Nom_Auto.Name = "btn_LISA_Nom_Auto";
      // 
      // label381
      // 
      resources.ApplyResources(this.label381, "label381");
      this.label381.Name = "label381";
      // 
      // txtLISA_Auto_Objet
      // 
      resources.ApplyResources(this.txtLISA_Auto_Objet, "txtLISA_Auto_Objet");
      this.txtLISA_Auto_Objet.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
      this.txtLISA_Auto_Objet.Name = "txtLISA_Auto_Objet";
      // 
      // label93
      // 
      resources.ApplyResources(this.label93, "label93");
      this.label93.Name = "label93";
      // 
      // txtLISA_Auto_Image
      // 
      resources.ApplyResources(this.txtLISA_Auto_Image, "txtLISA_Auto_Image");
      this.txtLISA_Auto_Image.BackColor = System.Drawing.Color.Yellow;
      this.txtLISA_Auto_Image.Name = "txtLISA_Auto_Image";
      // 
      // groupBox61
      // 
      resources.ApplyResources(this.groupBox61, "groupBox61");
      this.groupBox61.Controls.Add(this.txtGenGetMoyenne2);
      this.groupBox61.Controls.Add(this.btnLISA_moyenne);
      this.groupBox61.Controls.Add(this.btnNombreMoyenne2);
      this.groupBox61.Controls.Add(this.txtOutMoyenne2);
      this.groupBox61.Controls.Add(this.txtNbMoyenne2);
      this.groupBox61.Controls.Add(this.txtGenMoyenne2);
      this.groupBox61.Controls.Add(this.label303);
      this.groupBox61.Controls.Add(this.label304);
      this.groupBox61.Controls.Add(this.label305);
      this.groupBox61.Name = "groupBox61";
      this.groupBox61.TabStop = false;
      // 
      // txtGenGetMoyenne2
      // 
      resources.ApplyResources(this.txtGenGetMoyenne2, "txtGenGetMoyenne2");
      this.txtGenGetMoyenne2.Name = "txtGenGetMoyenne2";
      this.txtGenGetMoyenne2.UseVisualStyleBackColor = true;
      this.txtGenGetMoyenne2.Click += new System.EventHandler(this.txtGenGetMoyenne2_Click);
      // 
      // btnLISA_moyenne
      // 
      resources.ApplyResources(this.btnLISA_moyenne, "btnLISA_moyenne");
      this.btnLISA_moyenne.Name = "btnLISA_moyenne";
      this.btnLISA_moyenne.UseVisualStyleBackColor = true;
      this.btnLISA_moyenne.Click += new System.EventHandler(this.btnLISA_moyenne_Click);
      // 
      // btnNombreMoyenne2
      // 
      resources.ApplyResources(this.btnNombreMoyenne2, "btnNombreMoyenne2");
      this.btnNombreMoyenne2.Name = "btnNombreMoyenne2";
      this.btnNombreMoyenne2.UseVisualStyleBackColor = true;
      this.btnNombreMoyenne2.Click += new System.EventHandler(this.btnNombreMoyenne2_Click);
      // 
      // txtOutMoyenne2
      // 
      resources.ApplyResources(this.txtOutMoyenne2, "txtOutMoyenne2");
      this.txtOutMoyenne2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(128)))));
      this.txtOutMoyenne2.Name = "txtOutMoyenne2";
      // 
      // txtNbMoyenne2
      // 
      resources.ApplyResources(this.txtNbMoyenne2, "txtNbMoyenne2");
      this.txtNbMoyenne2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
      this.txtNbMoyenne2.Name = "txtNbMoyenne2";
      // 
      // txtGenMoyenne2
      // 
      resources.ApplyResources(this.txtGenMoyenne2, "txtGenMoyenne2");
      this.txtGenMoyenne2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
      this.txtGenMoyenne2.Name = "txtGenMoyenne2";
      // 
      // label303
      // 
      resources.ApplyResources(this.label303, "label303");
      this.label303.Name = "label303";
      // 
      // label304
      // 
      resources.ApplyResources(this.label304, "label304");
      this.label304.Name = "label304";
      // 
      // label305
      // 
      resources.ApplyResources(this.label305, "label305");
      this.label305.Name = "label305";
      // 
      // groupBox60
      // 
      resources.ApplyResources(this.groupBox60, "groupBox60");
      this.groupBox60.Controls.Add(this.label73);
      this.groupBox60.Controls.Add(this.btnLISA_GetEtoile);
      this.groupBox60.Controls.Add(this.txtLISA_NomNeon);
      this.groupBox60.Controls.Add(this.label27);
      this.groupBox60.Controls.Add(this.txtLISA_RV);
      this.groupBox60.Controls.Add(this.label241);
      this.groupBox60.Controls.Add(this.chkLISA_UV);
      this.groupBox60.Controls.Add(this.txtLISA_PosY);
      this.groupBox60.Controls.Add(this.label302);
      this.groupBox60.Controls.Add(this.txtLISA_NomEtoile);
      this.groupBox60.Controls.Add(this.label295);
      this.groupBox60.Controls.Add(this.txtLISA_PosX);
      this.groupBox60.Controls.Add(this.label294);
      this.groupBox60.Controls.Add(this.btn_LISA_Etalonnage);
      this.groupBox60.Name = "groupBox60";
      this.groupBox60.TabStop = false;
      // 
      // label73
      // 
      resources.ApplyResources(this.label73, "label73");
      this.label73.Name = "label73";
      // 
      // btnLISA_GetEtoile
      // 
      resources.ApplyResources(this.btnLISA_GetEtoile, "btnLISA_GetEtoile");
      this.btnLISA_GetEtoile.Name = "btnLISA_GetEtoile";
      this.btnLISA_GetEtoile.Click += new System.EventHandler(this.btnLISA_GetEtoile_Click);
      // 
      // btn_LISA_Etalonnage
      // 
      resources.ApplyResources(this.btn_LISA_Etalonnage, "btn_LISA_Etalonnage");
      this.btn_LISA_Etalonnage.Name = "btn_LISA_Etalonnage";
      // 
      // txtLISA_NomNeon
      // 
      resources.ApplyResources(this.txtLISA_NomNeon, "txtLISA_NomNeon");
      this.txtLISA_NomNeon.BackColor = System.Drawing.SystemColors.ButtonFace;
      this.txtLISA_NomNeon.Name = "txtLISA_NomNeon";
      // 
      // label27
      // 
      resources.ApplyResources(this.label27, "label27");
      this.label27.Name = "label27";
      // 
      // txtLISA_RV
      // 
      resources.ApplyResources(this.txtLISA_RV, "txtLISA_RV");
      this.txtLISA_RV.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(255)))));
      this.txtLISA_RV.Name = "txtLISA_RV";
      // 
      // label241
      // 
      resources.ApplyResources(this.label241, "label241");
      this.label241.Name = "label241";
      // 
      // chkLISA_UV
      // 
      resources.ApplyResources(this.chkLISA_UV, "chkLISA_UV");
      this.chkLISA_UV.Name = "chkLISA_UV";
      this.chkLISA_UV.UseVisualStyleBackColor = true;
      // 
      // txtLISA_PosY
      // 
      resources.ApplyResources(this.txtLISA_PosY, "txtLISA_PosY");
      this.txtLISA_PosY.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
      this.txtLISA_PosY.Name = "txtLISA_PosY";
      // 
      // label302
      // 
      resources.ApplyResources(this.label302, "label302");
      this.label302.Name = "label302";
      // 
      // txtLISA_NomEtoile
      // 
      resources.ApplyResources(this.txtLISA_NomEtoile, "txtLISA_NomEtoile");
      this.txtLISA_NomEtoile.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
      this.txtLISA_NomEtoile.Name = "txtLISA_NomEtoile";
      // 
      // label295
      // 
      resources.ApplyResources(this.label295, "label295");
      this.label295.Name = "label295";
      // 
      // txtLISA_PosX
      // 
      resources.ApplyResources(this.txtLISA_PosX, "txtLISA_PosX");
      this.txtLISA_PosX.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
      this.txtLISA_PosX.Name = "txtLISA_PosX";
      // 
      // label294
      // 
      resources.ApplyResources(this.label294, "label294");
      this.label294.Name = "label294";
      // 
      // txtOutInfo
      // 
      resources.ApplyResources(this.txtOutInfo, "txtOutInfo");
      this.txtOutInfo.BackColor = System.Drawing.Color.White;
      this.txtOutInfo.Name = "txtOutInfo";
      this.txtOutInfo.ReadOnly = true;
      // 
      // AssistantLISA
      // 
      resources.ApplyResources(this, "$this");
      
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ControlBox = false;
      this.Controls.Add(this.txtOutInfo);
      this.Controls.Add(this.groupBox60);
      this.Controls.Add(this.groupBox61);
      this.Controls.Add(this.groupBox84);
      this.Controls.Add(this.btnFermer);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AssistantLISA";
      this.ShowInTaskbar = false;
      this.groupBox84.ResumeLayout(false);
      this.groupBox84.PerformLayout();
      this.groupBox61.ResumeLayout(false);
      this.groupBox61.PerformLayout();
      this.groupBox60.ResumeLayout(false);
      this.groupBox60.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
