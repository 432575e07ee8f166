/*
 * Settings dialog that copies the shared preferences object into its controls on construction and
 * lets the user edit them. When the confirm button passes validation, it writes the values back,
 * saves them and closes. Label text comes from file-based resources under the user's
 * application-data folder and is reloaded whenever a language radio button becomes checked. The
 * proxy checkbox drives the enabled state of the four proxy fields, and confirming either stores
 * those fields or blanks them.
 */
#region Using Directives
using System;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
#endregion

namespace Plugin
{
    public class FrmProfile : Form
	{
		#region Variables

		/// <summary>
		/// Stored in place of the now-playing pattern when that box is left empty on confirm.
		/// </summary>
		private const string DefaultPattern = "[b]NP: {ARTIST} - {TITLE}[/b]";
        CultureInfo EnglishCulture = new CultureInfo("en-US");
        CultureInfo FrenchCulture = new CultureInfo("fr-FR");
        Button cmdValider;
        private readonly IPlayerWatcher watcher;
		private PluginPrefs Prefs;
        private ResourceManager rm;
		private System.ComponentModel.IContainer components;
		private Label lblPassword;
		private TextBox txtPassword;
		private Label lblPseudo;
		private TextBox txtPseudo;
		private RadioButton radioEnglish;
		private RadioButton radioFrench;
		private Label lblStop;
		private TextBox txtPattSigStop;
		private Label lblReading;
		private TextBox txtPattSigReading;
		private Label lblNPPattern;
		private TextBox txtNPPattern;
		private GroupBox groupBox1;
		private Label lblProxyPort;
		private Label lblProxyURL;
		private TextBox txtProxyPort;
		private TextBox txtProxyURL;
		private CheckBox chkPluginOn;
		private Label lblProxyLogin;
		private Label lblProxyPass;
		private TextBox txtProxyLogin;
        private TextBox txtProxyPass;
		private CheckBox chkDiscofeel;
		private CheckBox chkProxy;
        #endregion

        #region Methods
        public FrmProfile(IPlayerWatcher watcher)
        {
            this.watcher = watcher;
            // Controls must exist before FillTextBoxes and UpdateLabels touch them, and rm must be
            // created before the first UpdateLabels call below.
            InitializeComponent();
			Prefs = PluginPrefs.GetInstance();
            FillTextBoxes();

			string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string ressources = AppData + "\\HFR Signature Update\\langages\\";
			// Looks up resource files built on the base name "chaines" in that folder; the null
			// type selects the default resource-set type.
			rm = ResourceManager.CreateFileBasedResourceManager("chaines", ressources, null);
			
            // Checking radioFrench on the next line fires radioFrench_CheckedChanged, which loads
            // the French strings again.
            UpdateLabels(FrenchCulture);
            radioFrench.Checked = true;

            chkProxy.Checked = Prefs.UseProxy;
            
            // The enabled state is set outright here because chkProxy_CheckedChanged only toggles.
            // With UseProxy true, the check set in FillTextBoxes flips the fields from enabled to
            // disabled, and EnableProxy(true) restores them. With UseProxy false, nothing fires,
            // and EnableProxy(false) disables them.
            if (chkProxy.Checked)
            {
                EnableProxy(true);
            }
            else
            {
                EnableProxy(false);
            }
        }


        protected override void Dispose(bool disposing)
		{
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The file-based resource manager keeps the strings' files open until released.
            if (disposing && rm != null)
            {
                rm.ReleaseAllResources();
            }

            base.Dispose(disposing);
		}

        private void InitializeComponent() {
			this.cmdValider = new System.Windows.Forms.Button();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.lblPseudo = new System.Windows.Forms.Label();
			this.txtPseudo = new System.Windows.Forms.TextBox();
			this.radioEnglish = new System.Windows.Forms.RadioButton();
			this.radioFrench = new System.Windows.Forms.RadioButton();
			this.lblStop = new System.Windows.Forms.Label();
			this.txtPattSigStop = new System.Windows.Forms.TextBox();
			this.lblReading = new System.Windows.Forms.Label();
			this.txtPattSigReading = new System.Windows.Forms.TextBox();
			this.lblNPPattern = new System.Windows.Forms.Label();
			this.txtNPPattern = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.chkProxy = new System.Windows.Forms.CheckBox();
			this.lblProxyPass = new System.Windows.Forms.Label();
			this.txtProxyLogin = new System.Windows.Forms.TextBox();
			this.lblProxyPort = new System.Windows.Forms.Label();
			this.lblProxyURL = new System.Windows.Forms.Label();
			this.txtProxyPort = new System.Windows.Forms.TextBox();
			this.txtProxyURL = new System.Windows.Forms.TextBox();
			this.txtProxyPass = new System.Windows.Forms.TextBox();
			this.lblProxyLogin = new System.Windows.Forms.Label();
			this.chkPluginOn = new System.Windows.Forms.CheckBox();
			this.chkDiscofeel = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// cmdValider
			// 
			this.cmdValider.Location = new System.Drawing.Point(349, 492);
			this.cmdValider.Name = "cmdValider";
			this.cmdValider.Size = new System.Drawing.Size(80, 24);
			this.cmdValider.TabIndex = 50;
			this.cmdValider.Click += new System.EventHandler(this.cmdValider_Click);
			// 
			// lblPassword
			// 
			this.lblPassword.Location = new System.Drawing.Point(9, 133);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(152, 23);
			this.lblPassword.TabIndex = 64;
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(173, 134);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(160, 20);
			this.txtPassword.TabIndex = 63;
			// 
			// lblPseudo
			// 
			this.lblPseudo.Location = new System.Drawing.Point(9, 101);
			this.lblPseudo.Name = "lblPseudo";
			this.lblPseudo.Size = new System.Drawing.Size(152, 23);
			this.lblPseudo.TabIndex = 62;
			// 
			// txtPseudo
			// 
			this.txtPseudo.Location = new System.Drawing.Point(173, 102);
			this.txtPseudo.Name = "txtPseudo";
			this.txtPseudo.Size = new System.Drawing.Size(160, 20);
			this.txtPseudo.TabIndex = 61;
			// 
			// radioEnglish
			// 
			this.radioEnglish.Location = new System.Drawing.Point(349, 28);
			this.radioEnglish.Name = "radioEnglish";
			this.radioEnglish.Size = new System.Drawing.Size(72, 28);
			this.radioEnglish.TabIndex = 60;
			this.radioEnglish.Text = "English";
			this.radioEnglish.CheckedChanged += new System.EventHandler(this.radioEnglish_CheckedChanged);
			// 
			// radioFrench
			// 
			this.radioFrench.Location = new System.Drawing.Point(349, 9);
			this.radioFrench.Name = "radioFrench";
			this.radioFrench.Size = new System.Drawing.Size(80, 21);
			this.radioFrench.TabIndex = 59;
			this.radioFrench.Text = "Français";
			this.radioFrench.CheckedChanged += new System.EventHandler(this.radioFrench_CheckedChanged);
			// 
			// lblStop
			// 
			this.lblStop.Location = new System.Drawing.Point(9, 275);
			this.lblStop.Name = "lblStop";
			this.lblStop.Size = new System.Drawing.Size(152, 48);
			this.lblStop.TabIndex = 58;
			// 
			// txtPattSigStop
			// 
			this.txtPattSigStop.Location = new System.Drawing.Point(173, 267);
			this.txtPattSigStop.Multiline = true;
			this.txtPattSigStop.Name = "txtPattSigStop";
			this.txtPattSigStop.Size = new System.Drawing.Size(256, 64);
			this.txtPattSigStop.TabIndex = 57;
			// 
			// lblReading
			// 
			this.lblReading.Location = new System.Drawing.Point(9, 203);
			this.lblReading.Name = "lblReading";
			this.lblReading.Size = new System.Drawing.Size(152, 48);
			this.lblReading.TabIndex = 56;
			// 
			// txtPattSigReading
			// 
			this.txtPattSigReading.Location = new System.Drawing.Point(173, 193);
			this.txtPattSigReading.Multiline = true;
			this.txtPattSigReading.Name = "txtPattSigReading";
			this.txtPattSigReading.Size = new System.Drawing.Size(256, 64);
			this.txtPattSigReading.TabIndex = 55;
			// 
			// lblNPPattern
			// 
			this.lblNPPattern.Location = new System.Drawing.Point(9, 166);
			this.lblNPPattern.Name = "lblNPPattern";
			this.lblNPPattern.Size = new System.Drawing.Size(152, 23);
			this.lblNPPattern.TabIndex = 54;
			// 
			// txtNPPattern
			// 
			this.txtNPPattern.Location = new System.Drawing.Point(173, 167);
			this.txtNPPattern.Name = "txtNPPattern";
			this.txtNPPattern.Size = new System.Drawing.Size(160, 20);
			this.txtNPPattern.TabIndex = 53;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.chkProxy);
			this.groupBox1.Controls.Add(this.lblProxyPass);
			this.groupBox1.Controls.Add(this.txtProxyLogin);
			this.groupBox1.Controls.Add(this.lblProxyPort);
			this.groupBox1.Controls.Add(this.lblProxyURL);
			this.groupBox1.Controls.Add(this.txtProxyPort);
			this.groupBox1.Controls.Add(this.txtProxyURL);
			this.groupBox1.Controls.Add(this.txtProxyPass);
			this.groupBox1.Controls.Add(this.lblProxyLogin);
			this.groupBox1.Location = new System.Drawing.Point(16, 344);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(296, 176);
			this.groupBox1.TabIndex = 52;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Proxy";
			// 
			// chkProxy
			// 
			this.chkProxy.Location = new System.Drawing.Point(8, 19);
			this.chkProxy.Name = "chkProxy";
			this.chkProxy.Size = new System.Drawing.Size(104, 24);
			this.chkProxy.TabIndex = 67;
			this.chkProxy.CheckedChanged += new System.EventHandler(this.chkProxy_CheckedChanged);
			// 
			// lblProxyPass
			// 
			this.lblProxyPass.Location = new System.Drawing.Point(24, 144);
			this.lblProxyPass.Name = "lblProxyPass";
			this.lblProxyPass.Size = new System.Drawing.Size(88, 23);
			this.lblProxyPass.TabIndex = 66;
			// 
			// txtProxyLogin
			// 
			this.txtProxyLogin.Location = new System.Drawing.Point(120, 112);
			this.txtProxyLogin.Name = "txtProxyLogin";
			this.txtProxyLogin.Size = new System.Drawing.Size(143, 20);
			this.txtProxyLogin.TabIndex = 4;
			// 
			// lblProxyPort
			// 
			this.lblProxyPort.Location = new System.Drawing.Point(24, 80);
			this.lblProxyPort.Name = "lblProxyPort";
			this.lblProxyPort.Size = new System.Drawing.Size(88, 23);
			this.lblProxyPort.TabIndex = 2;
			// 
			// lblProxyURL
			// 
			this.lblProxyURL.Location = new System.Drawing.Point(24, 48);
			this.lblProxyURL.Name = "lblProxyURL";
			this.lblProxyURL.Size = new System.Drawing.Size(88, 23);
			this.lblProxyURL.TabIndex = 2;
			// 
			// txtProxyPort
			// 
			this.txtProxyPort.Location = new System.Drawing.Point(120, 80);
			this.txtProxyPort.Name = "txtProxyPort";
			this.txtProxyPort.Size = new System.Drawing.Size(49, 20);
			this.txtProxyPort.TabIndex = 3;
			// 
			// txtProxyURL
			// 
			this.txtProxyURL.Location = new System.Drawing.Point(120, 48);
			this.txtProxyURL.Name = "txtProxyURL";
			this.txtProxyURL.Size = new System.Drawing.Size(143, 20);
			this.txtProxyURL.TabIndex = 2;
			// 
			// txtProxyPass
			// 
			this.txtProxyPass.Location = new System.Drawing.Point(120, 144);
			this.txtProxyPass.Name = "txtProxyPass";
			this.txtProxyPass.PasswordChar = '*';
			this.txtProxyPass.Size = new System.Drawing.Size(143, 20);
			this.txtProxyPass.TabIndex = 65;
			// 
			// lblProxyLogin
			// 
			this.lblProxyLogin.Location = new System.Drawing.Point(24, 112);
			this.lblProxyLogin.Name = "lblProxyLogin";
			this.lblProxyLogin.Size = new System.Drawing.Size(88, 23);
			this.lblProxyLogin.TabIndex = 65;
			// 
			// chkPluginOn
			// 
			this.chkPluginOn.Location = new System.Drawing.Point(12, 12);
			this.chkPluginOn.Name = "chkPluginOn";
			this.chkPluginOn.Size = new System.Drawing.Size(88, 17);
			this.chkPluginOn.TabIndex = 51;
			// 
			// chkDiscofeel
			// 
			this.chkDiscofeel.Location = new System.Drawing.Point(12, 35);
			this.chkDiscofeel.Name = "chkDiscofeel";
			this.chkDiscofeel.Size = new System.Drawing.Size(321, 17);
			this.chkDiscofeel.TabIndex = 65;
			this.chkDiscofeel.UseVisualStyleBackColor = true;
			// 
			// FrmProfile
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(441, 527);
			this.Controls.Add(this.chkDiscofeel);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.txtPseudo);
			this.Controls.Add(this.txtPattSigStop);
			this.Controls.Add(this.txtPattSigReading);
			this.Controls.Add(this.txtNPPattern);
			this.Controls.Add(this.lblPseudo);
			this.Controls.Add(this.radioEnglish);
			this.Controls.Add(this.radioFrench);
			this.Controls.Add(this.lblStop);
			this.Controls.Add(this.lblReading);
			this.Controls.Add(this.lblNPPattern);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.chkPluginOn);
			this.Controls.Add(this.cmdValider);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "FrmProfile";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Configuration";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Missing pseudo or password shows a warning and leaves the dialog open. With the proxy
		/// checked, a missing port or URL also warns and returns. Only when both checks pass are
		/// preferences copied, saved and the form closed.
		/// </summary>
		private void cmdValider_Click(object sender, EventArgs e)
		{
			// Validation des préférences
			// Pseudo
			if (PseudoIsEmpty())
			{
                MessageBox.Show(rm.GetString("Warning_Get_User_Pass"),
                    rm.GetString("Plugin_Title"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
			else
			{
                if (chkProxy.Checked)
                {
                    if (ProxyIsEmpty())
                    {
						MessageBox.Show(rm.GetString("Warning_Get_Proxy_URLAndPort"),
                            rm.GetString("Plugin_Title"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Hand);
						return;
                    }
                    else
                    {
                        UpdateProxyPrefs(true);
                    }
                }
                else
                {
                    // With the proxy unchecked, any stored proxy values are blanked, not kept.
                    UpdateProxyPrefs(false);
                }

                // Preferences are copied after the proxy check, so a proxy error that returns
                // early leaves them as they were.
                UpdatePrefsVariables();
                Prefs.SavePrefs();
				Close();
				return;
			}
		}
        
		/// <summary>
		/// True copies the four proxy boxes into the preferences; false sets all four to empty
		/// strings. UseProxy follows the flag either way.
		/// </summary>
		private void UpdateProxyPrefs(bool check)
		{
			Prefs.UseProxy = check;

			if (check)
			{
                Prefs.ProxyLogin = txtProxyLogin.Text;
                Prefs.ProxyPassword = txtProxyPass.Text;
                Prefs.ProxyPort = txtProxyPort.Text;
                Prefs.ProxyUrl = txtProxyURL.Text;
            }
            else
            {
            	Prefs.ProxyLogin = String.Empty;
                Prefs.ProxyPassword = String.Empty;
                Prefs.ProxyPort = String.Empty;
                Prefs.ProxyUrl = String.Empty;
            }
		}
        
		/// <summary>
		/// The thread's UI culture is set first because GetString without a culture argument
		/// resolves strings for CurrentUICulture; e.g. en-US loads the English set, falling back to
		/// neutral resources for missing keys.
		/// </summary>
		private void UpdateLabels(CultureInfo culture)
        {
            // Selon la langue sélectionnée, on traite.
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;

            lblNPPattern.Text = rm.GetString("Config_PluginConfig_NPPattern");
            lblPassword.Text = rm.GetString("Config_Generales_Pass");
            lblProxyPort.Text = rm.GetString("Config_PluginConfig_ProxyPort");
            lblProxyURL.Text = rm.GetString("Config_PluginConfig_ProxyUrl");
            lblProxyLogin.Text = rm.GetString("Config_PluginConfig_ProxyLogin");
            lblProxyPass.Text = rm.GetString("Config_PluginConfig_ProxyPass");
            chkProxy.Text = rm.GetString("Config_PluginConfig_ProxyUse");
            lblPseudo.Text = rm.GetString("Config_Generales_Pseudo");
            lblReading.Text = rm.GetString("Config_PluginConfig_SigLecture");
            lblStop.Text = rm.GetString("Config_PluginConfig_SigStop");
            chkPluginOn.Text = rm.GetString("Config_PluginConfig_Actif");
            chkDiscofeel.Text = rm.GetString("Config_PluginConfig_SiteActif");
            cmdValider.Text = rm.GetString("Config_BtValider");
        }
		
		private void UpdatePrefsVariables()
		{
			Prefs.GenPseudo = txtPseudo.Text;
			Prefs.GenPassword = txtPassword.Text;
			// Only an empty box gets the default pattern; whitespace-only text is stored as typed.
			if (txtNPPattern.Text != null && txtNPPattern.Text.Length == 0)
			{
				Prefs.SigPattern = DefaultPattern;
			}
			else
			{
				Prefs.SigPattern = txtNPPattern.Text;
			}
            Prefs.PatternLecture = txtPattSigReading.Text;
            Prefs.PatternStop = txtPattSigStop.Text;
            
            // Each checkbox maps directly onto its boolean preference.
            if (chkPluginOn.Checked)
			{
				Prefs.PluginActif = true;
			}
            else
			{
				Prefs.PluginActif = false;
			}
			if (chkDiscofeel.Checked)
			{
				Prefs.UseDiscofeel = true;
			}
            else
			{
				Prefs.UseDiscofeel = false;
            }
        }

        /// <summary>
        /// Copies every stored value into its control. Setting chkProxy.Checked here fires
        /// chkProxy_CheckedChanged whenever the value actually changes.
        /// </summary>
        private void FillTextBoxes()
        {
            // Remplissages des préférences
            txtPseudo.Text = Prefs.GenPseudo;
            txtPassword.Text = Prefs.GenPassword;
            txtProxyURL.Text = Prefs.ProxyUrl;
            txtProxyPort.Text = Prefs.ProxyPort;
            txtProxyLogin.Text = Prefs.ProxyLogin;
            txtProxyPass.Text = Prefs.ProxyPassword;
            txtNPPattern.Text = Prefs.SigPattern;
            txtPattSigReading.Text = Prefs.PatternLecture;
            txtPattSigStop.Text = Prefs.PatternStop;
            
            if (Prefs.PluginActif == true)
            {
                chkPluginOn.Checked = true;
            }
            else
            {
                chkPluginOn.Checked = false;
            }
			if (Prefs.UseProxy == true)
            {
                chkProxy.Checked = true;
            }
            else
            {
                chkProxy.Checked = false;
            }
			if (Prefs.UseDiscofeel == true)
			{
                chkDiscofeel.Checked = true;
            }
            else
            {
                chkDiscofeel.Checked = false;
            }
        }
        
		private void EnableProxy(bool state)
        {
            txtProxyLogin.Enabled = state;
            txtProxyPass.Enabled = state;
            txtProxyPort.Enabled = state;
            txtProxyURL.Enabled = state;
        }
        
		/// <summary>
		/// CheckedChanged fires both for the radio losing its check and for the one gaining it. The
		/// guard makes only the newly checked radio reload the labels, so each switch loads them
		/// once.
		/// </summary>
		private void radioFrench_CheckedChanged(object sender, EventArgs e)
        {
            if (!radioFrench.Checked)
			{
				return;
			}
            UpdateLabels(FrenchCulture);
        }

        private void radioEnglish_CheckedChanged(object sender, EventArgs e)
        {
			if (!radioEnglish.Checked)
			{
				return;
			}
            UpdateLabels(EnglishCulture);
        }

        /// <summary>
        /// Flips each field rather than reading Checked, so the fields' enabled state must match
        /// the checkbox before every change; the constructor sets that state with EnableProxy.
        /// </summary>
        private void chkProxy_CheckedChanged(object sender, EventArgs e)
        {
				txtProxyLogin.Enabled =	!txtProxyLogin.Enabled;
				txtProxyPass.Enabled = !txtProxyPass.Enabled;
				txtProxyPort.Enabled = !txtProxyPort.Enabled;
				txtProxyURL.Enabled = !txtProxyURL.Enabled;
        }

        /// <summary>
        /// True when either the pseudo or the password is empty; whitespace counts as filled.
        /// </summary>
        private bool PseudoIsEmpty()
        {
            return txtPseudo.Text.Length == 0 || txtPassword.Text.Length == 0;
        }

        /// <summary>
        /// Port and URL are both required; login and password may be empty.
        /// </summary>
        private bool ProxyIsEmpty()
        {
            return txtProxyPort.Text.Length == 0 || txtProxyURL.Text.Length == 0;
        }

        #endregion

    }
}
