/*
 * Second assistant window, holding the inputs of a response step and of a flat averaging step,
 * with the work itself done by its owner form, which must be a Form1. The owner reads and fills
 * the trimmed text fields and the gain checkbox through the upper-case properties, switches
 * buttons through write-only flags, and writes messages into the info box. The local handlers only
 * fill fields: a generic flat name from a chosen FITS file and a reference name from a database
 * selection dialog.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using dalsavan;

namespace dalsavan
{
  public class AssistantLISA2 : System.Windows.Forms.Form
  {
    /// <summary>
    /// Passed unchanged to every database selection dialog opened by btnSelectSpectre_Click.
    /// </summary>
    bool m_flag_data_base;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button btnFermer;
    private System.Windows.Forms.GroupBox groupBox90;
    private System.Windows.Forms.Button btn_LISA_Reponse;
    private System.Windows.Forms.TextBox txtLISA_Reponse;
    private System.Windows.Forms.Label label300;
    private System.Windows.Forms.TextBox txtLISA_Lissage;
    private System.Windows.Forms.Label label298;
    private System.Windows.Forms.TextBox txtLISA_NomEtalon;
    private System.Windows.Forms.Label label296;
    private System.Windows.Forms.TextBox txtOutInfo;
    private System.Windows.Forms.GroupBox groupBox79;
    private System.Windows.Forms.Button btnGenGetFlat3;
    private System.Windows.Forms.Button btnNombreFlat3;
    private System.Windows.Forms.Button btnGoFlat3;
    private System.Windows.Forms.TextBox txtOutFlat3;
    private System.Windows.Forms.TextBox txtNbFlat3;
    private System.Windows.Forms.TextBox txtGenFlat3;
    private System.Windows.Forms.Label label384;
    private System.Windows.Forms.Label label385;
    private System.Windows.Forms.Label label386;
    private System.Windows.Forms.Button btnSelectSpectre;
    private System.Windows.Forms.CheckBox chkGainFlat3;
    
    /// <summary>
    /// Controls are built first, then the flag is kept for later dialogs.
    /// </summary>
    public AssistantLISA2(bool flag_data_base)
    {
      InitializeComponent();
      m_flag_data_base = flag_data_base;
    }
    // links aux controles de la window
    public bool GAIN
    {
      get { return chkGainFlat3.Checked; }
      set { chkGainFlat3.Checked = value; }
    }
    public string NOM_ETALON
    {
      get
      {
        // Trims the text and returns an empty string if reading the control throws; the other text
        // getters follow the same pattern.
        try { return txtLISA_NomEtalon.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtLISA_NomEtalon.Text = value; }
    }
    public string LISA_REPONSE
    {
      get
      {
        try { return txtLISA_Reponse.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtLISA_Reponse.Text = value; }
    }
    public string LISSAGE
    {
      get
      {
        try { return txtLISA_Lissage.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtLISA_Lissage.Text = value; }
    }
    /// <summary>
    /// No getter; the owner uses these flags to enable or disable buttons.
    /// </summary>
    public bool BTN_LISA_LISA_REPONSE
    {
      set { btn_LISA_Reponse.Enabled = value; }
    }
    public bool BTN_GO_FLAT3
    {
      set { btnGoFlat3.Enabled = value; }
    }
    public bool BTN_FERMER
    {
      set { btnFermer.Enabled = value; }
    }
    public string GEN_FLAT3
    {
      get
      {
        try { return txtGenFlat3.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtGenFlat3.Text = value; }
    }
    public string NB_FLAT3
    {
      get
      {
        try { return txtNbFlat3.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtNbFlat3.Text = value; }
    }
    public string OUT_FLAT3
    {
      get
      {
        try { return txtOutFlat3.Text.Trim(); }
        catch (Exception) { return ""; }
      }
      set { txtOutFlat3.Text = value; }
    }
    public TextBox BOXOUT
    {
      get
      {
        // Gives the owner the info box; assigning only replaces the field, not the control shown
        // on the form.
        try { return txtOutInfo; }
        catch (Exception) { return null; }
      }
      set { txtOutInfo = value; }
    }
    /// <summary>
    /// INTERFACE 
    /// </summary>
    private void btnFermer_Click(object sender, System.EventArgs e)
    {
      ((Form1)Owner).Fermer_AssistantLISA2();
    }
    private void btnNombreFlat3_Click(object sender, System.EventArgs e)
    {
      ((Form1)Owner).NombreFlat3();
    }
    /// <summary>
    /// LastIndexOf keeps every dash but the last, so "a-b-7" gives "a-b-", while a name without a
    /// dash is kept whole; cancelling leaves the field untouched.
    /// </summary>
    private void btnGenGetFlat3_Click(object sender, System.EventArgs e)
    {
      OpenFileDialog DlgOpenFits = new OpenFileDialog();
      DlgOpenFits.Filter = Global.FITS == ".fit" ? "FITS (*.fit)|*.fit" : "FITS (*.fits)|*.fits";
      if (DlgOpenFits.ShowDialog() == DialogResult.OK)
      {
        // nom generique : le nom sans son dernier numero ("flat-3" -> "flat-")
        string nom = System.IO.Path.GetFileNameWithoutExtension(DlgOpenFits.SafeFileName);
        txtGenFlat3.Text = nom.Contains("-") ? nom.Substring(0, nom.LastIndexOf('-') + 1) : nom;
      }
      DlgOpenFits.Dispose();
    }
    /// <summary>
    /// Opens the selection dialog modally; an empty Nom afterwards means nothing was chosen and the
    /// field keeps its value, otherwise the name is stored in lower case.
    /// </summary>
    private void btnSelectSpectre_Click(object sender, System.EventArgs e)
    {
      SelectDataBase SelectDataBase = new SelectDataBase(m_flag_data_base);
      SelectDataBase.ShowDialog();
      if (SelectDataBase.Nom != "")
        txtLISA_NomEtalon.Text = SelectDataBase.Nom.ToLower();
    }
    
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    } 
    /// <summary>
    /// Resources supply text and layout for the response group and the flat group, and layout is
    /// resumed at the end. The control box is off, so the window closes only through btnFermer,
    /// which asks the owner to do it.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AssistantLISA2));
      this.btnFermer = new System.Windows.Forms.Button();
      this.groupBox90 = new System.Windows.Forms.GroupBox();
      this.btnSelectSpectre = new System.Windows.Forms.Button();
      this.btn_LISA_Reponse = new System.Windows.Forms.Button();
      this.txtLISA_Reponse = new System.Windows.Forms.TextBox();
      this.label300 = new System.Windows.Forms.Label();
      this.txtLISA_Lissage = new System.Windows.Forms.TextBox();
      this.label298 = new System.Windows.Forms.Label();
      this.txtLISA_NomEtalon = new System.Windows.Forms.TextBox();
      this.label296 = new System.Windows.Forms.Label();
      this.txtOutInfo = new System.Windows.Forms.TextBox();
      this.groupBox79 = new System.Windows.Forms.GroupBox();
      this.chkGainFlat3 = new System.Windows.Forms.CheckBox();
      this.btnGenGetFlat3 = new System.Windows.Forms.Button();
      this.btnNombreFlat3 = new System.Windows.Forms.Button();
      this.btnGoFlat3 = new System.Windows.Forms.Button();
      this.txtOutFlat3 = new System.Windows.Forms.TextBox();
      this.txtNbFlat3 = new System.Windows.Forms.TextBox();
      this.txtGenFlat3 = new System.Windows.Forms.TextBox();
      this.label384 = new System.Windows.Forms.Label();
      this.label385 = new System.Windows.Forms.Label();
      this.label386 = new System.Windows.Forms.Label();
      this.groupBox90.SuspendLayout();
      this.groupBox79.SuspendLayout();
      this.SuspendLayout();
      // 
      // btnFermer
      // 
      resources.ApplyResources(this.btnFermer, "btnFermer");
      this.btnFermer.Name = "btnFermer";
      this.btnFermer.UseVisualStyleBackColor = true;
      this.btnFermer.Click += new System.EventHandler(this.btnFermer_Click);
      // 
      // groupBox90
      // 
      this.groupBox90.Controls.Add(this.btnSelectSpectre);
      this.groupBox90.Controls.Add(this.btn_LISA_Reponse);
      this.groupBox90.Controls.Add(this.txtLISA_Reponse);
      this.groupBox90.Controls.Add(this.label300);
      this.groupBox90.Controls.Add(this.txtLISA_Lissage);
      this.groupBox90.Controls.Add(this.label298);
      this.groupBox90.Controls.Add(this.txtLISA_NomEtalon);
      this.groupBox90.Controls.Add(this.label296);
      resources.ApplyResources(this.groupBox90, "groupBox90");
      this.groupBox90.Name = "groupBox90";
      this.groupBox90.TabStop = false;
      // 
      // btnSelectSpectre
      // 
      resources.ApplyResources(this.btnSelectSpectre, "btnSelectSpectre");
      this.btnSelectSpectre.Name = "btnSelectSpectre";
      this.btnSelectSpectre.UseVisualStyleBackColor = true;
      this.btnSelectSpectre.Click += new System.EventHandler(this.btnSelectSpectre_Click);
      // 
      // btn_LISA_Reponse
      // 
      resources.ApplyResources(this.btn_LISA_Reponse, "btn_LISA_Reponse");
      this.btn_LISA_Reponse.Name = "btn_LISA_Reponse";
      // 
      // txtLISA_Reponse
      // 
      this.txtLISA_Reponse.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(128)))));
      resources.ApplyResources(this.txtLISA_Reponse, "txtLISA_Reponse");
      this.txtLISA_Reponse.Name = "txtLISA_Reponse";
      // 
      // label300
      // 
      resources.ApplyResources(this.label300, "label300");
      this.label300.Name = "label300";
      // 
      // txtLISA_Lissage
      // 
      this.txtLISA_Lissage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
      resources.ApplyResources(this.txtLISA_Lissage, "txtLISA_Lissage");
      this.txtLISA_Lissage.Name = "txtLISA_Lissage";
      // 
      // label298
      // 
      resources.ApplyResources(this.label298, "label298");
      this.label298.Name = "label298";
      // 
      // txtLISA_NomEtalon
      // 
      this.txtLISA_NomEtalon.BackColor = System.Drawing.SystemColors.Control;
      resources.ApplyResources(this.txtLISA_NomEtalon, "txtLISA_NomEtalon");
      this.txtLISA_NomEtalon.Name = "txtLISA_NomEtalon";
      // 
      // label296
      // 
      resources.ApplyResources(this.label296, "label296");
      this.label296.Name = "label296";
      // 
      // txtOutInfo
      // 
      this.txtOutInfo.BackColor = System.Drawing.Color.White;
      resources.ApplyResources(this.txtOutInfo, "txtOutInfo");
      this.txtOutInfo.Name = "txtOutInfo";
      this.txtOutInfo.ReadOnly = true;
      // 
      // groupBox79
      // 
      this.groupBox79.Controls.Add(this.chkGainFlat3);
      this.groupBox79.Controls.Add(this.btnGenGetFlat3);
      this.groupBox79.Controls.Add(this.btnNombreFlat3);
      this.groupBox79.Controls.Add(this.btnGoFlat3);
      this.groupBox79.Controls.Add(this.txtOutFlat3);
      this.groupBox79.Controls.Add(this.txtNbFlat3);
      this.groupBox79.Controls.Add(this.txtGenFlat3);
      this.groupBox79.Controls.Add(this.label384);
      this.groupBox79.Controls.Add(this.label385);
      this.groupBox79.Controls.Add(this.label386);
      resources.ApplyResources(this.groupBox79, "groupBox79");
      this.groupBox79.Name = "groupBox79";
      this.groupBox79.TabStop = false;
      // 
      // chkGainFlat3
      // 
      resources.ApplyResources(this.chkGainFlat3, "chkGainFlat3");
      this.chkGainFlat3.Name = "chkGainFlat3";
      this.chkGainFlat3.UseVisualStyleBackColor = true;
      // 
      // btnGenGetFlat3
      // 
      resources.ApplyResources(this.btnGenGetFlat3, "btnGenGetFlat3");
      this.btnGenGetFlat3.Name = "btnGenGetFlat3";
      this.btnGenGetFlat3.Click += new System.EventHandler(this.btnGenGetFlat3_Click);
      // 
      // btnGoFlat3
      // 
      resources.ApplyResources(this.btnGoFlat3, "btnGoFlat3");
      this.btnGoFlat3.Name = "btnGoFlat3";
      // 
      // btnNombreFlat3
      // 
      resources.ApplyResources(this.btnNombreFlat3, "btnNombreFlat3");
      this.btnNombreFlat3.Name = "btnNombreFlat3";
      this.btnNombreFlat3.UseVisualStyleBackColor = true;
      this.btnNombreFlat3.Click += new System.EventHandler(this.btnNombreFlat3_Click);
      // 
      // txtOutFlat3
      // 
      this.txtOutFlat3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(128)))));
      resources.ApplyResources(this.txtOutFlat3, "txtOutFlat3");
      this.txtOutFlat3.Name = "txtOutFlat3";
      // 
      // txtNbFlat3
      // 
      this.txtNbFlat3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
      resources.ApplyResources(this.txtNbFlat3, "txtNbFlat3");
      this.txtNbFlat3.Name = "txtNbFlat3";
      // 
      // txtGenFlat3
      // 
      this.txtGenFlat3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
      resources.ApplyResources(this.txtGenFlat3, "txtGenFlat3");
      this.txtGenFlat3.Name = "txtGenFlat3";
      // 
      // label384
      // 
      resources.ApplyResources(this.label384, "label384");
      this.label384.Name = "label384";
      // 
      // label385
      // 
      resources.ApplyResources(this.label385, "label385");
      this.label385.Name = "label385";
      // 
      // label386
      // 
      resources.ApplyResources(this.label386, "label386");
      this.label386.Name = "label386";
      // 
      // AssistantLISA2
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ControlBox = false;
      this.Controls.Add(this.groupBox79);
      this.Controls.Add(this.txtOutInfo);
      this.Controls.Add(this.groupBox90);
      this.Controls.Add(this.btnFermer);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AssistantLISA2";
      this.ShowInTaskbar = false;
      this.groupBox90.ResumeLayout(false);
      this.groupBox90.PerformLayout();
      this.groupBox79.ResumeLayout(false);
      this.groupBox79.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
