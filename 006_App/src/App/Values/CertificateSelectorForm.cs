/*
 * Runs a dialog for picking a certificate or key from the Windows user or machine stores, a PFX
 * file, a PEM or PPK key file, or pasted or loaded public-key and SSH data, and keeps the choice
 * in the certificate field. The form passes itself to CertificateManager as its callbacks object.
 * Listing calls such as ListUserStores and ListStoreCertificates report each result through
 * FireStoreList and FireCertList into the stores and list buffers, which the caller reads as soon
 * as the call returns. Switching tabs refreshes the store combos, a combo change points the
 * manager at a store and refills the list view, and a click or load sets the selection and enables
 * OK and Clear. SetSelectedCertificate runs the same path backwards to reopen the dialog on a
 * saved entry, and client mode hides the public-key tabs and lists only certificates that have a
 * private key.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace App.Values {
	internal class CertificateSelectorForm : System.Windows.Forms.Form, ICertificateCallbacks {
		protected System.Windows.Forms.CheckBox showPasswordCheck;
		protected System.Windows.Forms.Button cancelButton;
		protected System.Windows.Forms.Button okButton;
		protected System.Windows.Forms.Button clearButton;
		protected System.Windows.Forms.TabControl mainTabs;
		protected System.Windows.Forms.TabPage systemStoreTab;
		protected System.Windows.Forms.TabPage userStoreTab;
		protected System.Windows.Forms.TabPage pfxTab;
		protected System.Windows.Forms.TabPage pemTab;
		protected System.Windows.Forms.TabPage ppkTab;
		protected System.Windows.Forms.TabPage publicKeyTab;
		protected System.Windows.Forms.TabPage sshTab;
		protected System.Windows.Forms.GroupBox systemStoreGroup;
		protected System.Windows.Forms.GroupBox systemCertGroup;
		protected System.Windows.Forms.ComboBox systemStoreCombo;
		protected System.Windows.Forms.ListView systemCertList;
		protected System.Windows.Forms.ColumnHeader systemIssuedToHeader;
		protected System.Windows.Forms.ColumnHeader systemIssuedByHeader;
		protected System.Windows.Forms.ColumnHeader systemExpirationHeader;
		protected System.Windows.Forms.GroupBox userCertGroup;
		protected System.Windows.Forms.ListView userCertList;
		protected System.Windows.Forms.ColumnHeader userIssuedToHeader;
		protected System.Windows.Forms.ColumnHeader userIssuedByHeader;
		protected System.Windows.Forms.ColumnHeader userExpirationHeader;
		protected System.Windows.Forms.GroupBox userStoreGroup;
		protected System.Windows.Forms.ComboBox userStoreCombo;
		protected System.Windows.Forms.GroupBox userAccountGroup;
		protected System.Windows.Forms.GroupBox pfxCertGroup;
		protected System.Windows.Forms.ListView pfxCertList;
		protected System.Windows.Forms.ColumnHeader pfxIssuedToHeader;
		protected System.Windows.Forms.ColumnHeader pfxIssuedByHeader;
		protected System.Windows.Forms.ColumnHeader pfxExpirationHeader;
		protected System.Windows.Forms.GroupBox pfxFileGroup;
		protected System.Windows.Forms.Button pfxOpenButton;
		protected System.Windows.Forms.GroupBox pemKeyGroup;
		protected System.Windows.Forms.TextBox pemKeyText;
		protected System.Windows.Forms.GroupBox ppkKeyGroup;
		protected System.Windows.Forms.TextBox ppkKeyText;
		protected System.Windows.Forms.TextBox pfxPathBox;
		protected System.Windows.Forms.GroupBox publicKeyDataGroup;
		protected System.Windows.Forms.TextBox publicKeyDataText;
		protected System.Windows.Forms.GroupBox publicKeyGroup;
		protected System.Windows.Forms.Button publicKeyOpenButton;
		protected System.Windows.Forms.Button publicKeyBrowseButton;
		protected System.Windows.Forms.TextBox publicKeyPathBox;
		protected System.Windows.Forms.OpenFileDialog openFileDialog;
		protected System.Windows.Forms.Label currentUserLabel;
		protected System.Windows.Forms.Button changeUserButton;
		protected System.Windows.Forms.Label pfxPasswordLabel;
		protected System.Windows.Forms.TextBox pfxPasswordBox;
		protected System.Windows.Forms.Label pfxPathLabel;
		protected System.Windows.Forms.GroupBox pemFileGroup;
		protected System.Windows.Forms.Label pemPasswordLabel;
		protected System.Windows.Forms.TextBox pemPasswordBox;
		protected System.Windows.Forms.Label pemPathLabel;
		protected System.Windows.Forms.Button pemOpenButton;
		protected System.Windows.Forms.TextBox pemPathBox;
		protected System.Windows.Forms.Button pemBrowseButton;
		protected System.Windows.Forms.GroupBox ppkFileGroup;
		protected System.Windows.Forms.Label ppkPasswordLabel;
		protected System.Windows.Forms.TextBox ppkPasswordBox;
		protected System.Windows.Forms.Label ppkPathLabel;
		protected System.Windows.Forms.Button ppkOpenButton;
		protected System.Windows.Forms.TextBox ppkPathBox;
		protected System.Windows.Forms.Button ppkBrowseButton;
		protected System.Windows.Forms.GroupBox sshKeyDataGroup;
		protected System.Windows.Forms.TextBox sshKeyDataText;
		protected System.Windows.Forms.GroupBox sshKeyGroup;
		protected System.Windows.Forms.Button sshOpenButton;
		protected System.Windows.Forms.Button sshBrowseButton;
		protected System.Windows.Forms.TextBox sshPathBox;
		private System.Resources.ResourceManager resources;

		/// <summary>
		/// These store-type codes are shared with CertificateManager and CertificateEntry. They
		/// pick the listing call in refreshCertificateStore and the tab in SetSelectedCertificate,
		/// and the numbers have gaps between them.
		/// </summary>
		private const int StoreTypeUser = 0;
		private const int StoreTypeMachine = 1;
		private const int StoreTypePfxFile = 2;
		private const int StoreTypePemKeyFile = 6;
		private const int StoreTypePublicKeyFile = 8;
		private const int StoreTypePublicKeyBlob = 9;
		private const int StoreTypeSshPublicKeyBlob = 10;
		private const int StoreTypeSshPublicKeyFile = 13;
		private const int StoreTypePpkFile = 14;

		private static string FormatDateTime(string dt)
		{
			// Accepts only the fixed invariant-culture pattern, so "05-Mar-2030 14:00:00" becomes
			// the current culture's short date, such as 3/5/2030 in en-US. Any other format throws
			// a FormatException out of refreshCertificateList.
			return DateTime.ParseExact(dt, "dd-MMM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).ToShortDateString();
		}

		/// <summary>
		/// The default is non-client mode, which keeps all seven tabs.
		/// </summary>
		public CertificateSelectorForm() : this(false)
		{
		}

		/// <summary>
		/// Holds the current selection, or null when nothing is chosen or after Clear.
		/// </summary>
		private CertificateEntry certificate = null;
		private CertificateManager certificateManager = null;
		private UserManager userManager = null;
		/// <summary>
		/// Filled by FireCertList during ListStoreCertificates, and emptied before and after each
		/// refreshCertificateList.
		/// </summary>
		private System.Collections.ArrayList list = new System.Collections.ArrayList();
		/// <summary>
		/// Filled by FireStoreList during ListUserStores or ListMachineStores, and emptied by
		/// refreshCertificateStore.
		/// </summary>
		private System.Collections.ArrayList stores = new System.Collections.ArrayList();
		private bool isClient = false;

		public CertificateSelectorForm(bool isClient)
		{
			this.isClient = isClient;

			// The controls must exist before the tab removal and the tab refresh below can touch
			// them.
			InitializeComponent();

			certificateManager = new CertificateManager(this, this);
			userManager = new UserManager();
			
			if(this.isClient)
			{
				this.Name = "PrivateKeySelectorForm";
				this.Text = "Select a Private Key";
				mainTabs.TabPages.Remove(publicKeyTab);
				mainTabs.TabPages.Remove(sshTab);
			}

			mainTabs.SelectedTab = userStoreTab;
			// The explicit call makes sure the user-store tab is populated at construction.
			Tabs_SelectedIndexChanged(null, null);
		}

		private void InitializeComponent()
		{
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.clearButton = new System.Windows.Forms.Button();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.mainTabs = new System.Windows.Forms.TabControl();
			this.userStoreTab = new System.Windows.Forms.TabPage();
			this.userAccountGroup = new System.Windows.Forms.GroupBox();
			this.currentUserLabel = new System.Windows.Forms.Label();
			this.changeUserButton = new System.Windows.Forms.Button();
			this.userCertGroup = new System.Windows.Forms.GroupBox();
			this.userCertList = new System.Windows.Forms.ListView();
			this.userIssuedToHeader = new System.Windows.Forms.ColumnHeader();
			this.userIssuedByHeader = new System.Windows.Forms.ColumnHeader();
			this.userExpirationHeader = new System.Windows.Forms.ColumnHeader();
			this.userStoreGroup = new System.Windows.Forms.GroupBox();
			this.userStoreCombo = new System.Windows.Forms.ComboBox();
			this.systemStoreTab = new System.Windows.Forms.TabPage();
			this.systemCertGroup = new System.Windows.Forms.GroupBox();
			this.systemCertList = new System.Windows.Forms.ListView();
			this.systemIssuedToHeader = new System.Windows.Forms.ColumnHeader();
			this.systemIssuedByHeader = new System.Windows.Forms.ColumnHeader();
			this.systemExpirationHeader = new System.Windows.Forms.ColumnHeader();
			this.systemStoreGroup = new System.Windows.Forms.GroupBox();
			this.systemStoreCombo = new System.Windows.Forms.ComboBox();
			this.pfxTab = new System.Windows.Forms.TabPage();
			this.pfxCertGroup = new System.Windows.Forms.GroupBox();
			this.pfxCertList = new System.Windows.Forms.ListView();
			this.pfxIssuedToHeader = new System.Windows.Forms.ColumnHeader();
			this.pfxIssuedByHeader = new System.Windows.Forms.ColumnHeader();
			this.pfxExpirationHeader = new System.Windows.Forms.ColumnHeader();
			this.pfxFileGroup = new System.Windows.Forms.GroupBox();
			this.showPasswordCheck = new System.Windows.Forms.CheckBox();
			this.pfxPasswordLabel = new System.Windows.Forms.Label();
			this.pfxPathBox = new System.Windows.Forms.TextBox();
			this.pfxPasswordBox = new System.Windows.Forms.TextBox();
			this.pfxOpenButton = new System.Windows.Forms.Button();
			this.pfxPathLabel = new System.Windows.Forms.Label();
			this.pemTab = new System.Windows.Forms.TabPage();
			this.pemFileGroup = new System.Windows.Forms.GroupBox();
			this.pemPasswordLabel = new System.Windows.Forms.Label();
			this.pemPasswordBox = new System.Windows.Forms.TextBox();
			this.pemPathLabel = new System.Windows.Forms.Label();
			this.pemOpenButton = new System.Windows.Forms.Button();
			this.pemPathBox = new System.Windows.Forms.TextBox();
			this.pemBrowseButton = new System.Windows.Forms.Button();
			this.pemKeyGroup = new System.Windows.Forms.GroupBox();
			this.pemKeyText = new System.Windows.Forms.TextBox();
			this.ppkTab = new System.Windows.Forms.TabPage();
			this.ppkFileGroup = new System.Windows.Forms.GroupBox();
			this.ppkPasswordLabel = new System.Windows.Forms.Label();
			this.ppkPasswordBox = new System.Windows.Forms.TextBox();
			this.ppkPathLabel = new System.Windows.Forms.Label();
			this.ppkOpenButton = new System.Windows.Forms.Button();
			this.ppkPathBox = new System.Windows.Forms.TextBox();
			this.ppkBrowseButton = new System.Windows.Forms.Button();
			this.ppkKeyGroup = new System.Windows.Forms.GroupBox();
			this.ppkKeyText = new System.Windows.Forms.TextBox();
			this.publicKeyTab = new System.Windows.Forms.TabPage();
			this.publicKeyDataGroup = new System.Windows.Forms.GroupBox();
			this.publicKeyDataText = new System.Windows.Forms.TextBox();
			this.publicKeyGroup = new System.Windows.Forms.GroupBox();
			this.publicKeyOpenButton = new System.Windows.Forms.Button();
			this.publicKeyPathBox = new System.Windows.Forms.TextBox();
			this.publicKeyBrowseButton = new System.Windows.Forms.Button();
			this.sshTab = new System.Windows.Forms.TabPage();
			this.sshKeyDataGroup = new System.Windows.Forms.GroupBox();
			this.sshKeyDataText = new System.Windows.Forms.TextBox();
			this.sshKeyGroup = new System.Windows.Forms.GroupBox();
			this.sshOpenButton = new System.Windows.Forms.Button();
			this.sshPathBox = new System.Windows.Forms.TextBox();
			this.sshBrowseButton = new System.Windows.Forms.Button();
			this.mainTabs.SuspendLayout();
			this.userStoreTab.SuspendLayout();
			this.userAccountGroup.SuspendLayout();
			this.userCertGroup.SuspendLayout();
			this.userStoreGroup.SuspendLayout();
			this.systemStoreTab.SuspendLayout();
			this.systemCertGroup.SuspendLayout();
			this.systemStoreGroup.SuspendLayout();
			this.pfxTab.SuspendLayout();
			this.pfxCertGroup.SuspendLayout();
			this.pfxFileGroup.SuspendLayout();
			this.pemTab.SuspendLayout();
			this.pemFileGroup.SuspendLayout();
			this.pemKeyGroup.SuspendLayout();
			this.ppkTab.SuspendLayout();
			this.ppkFileGroup.SuspendLayout();
			this.ppkKeyGroup.SuspendLayout();
			this.publicKeyTab.SuspendLayout();
			this.publicKeyDataGroup.SuspendLayout();
			this.publicKeyGroup.SuspendLayout();
			this.sshTab.SuspendLayout();
			this.sshKeyDataGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(444, 334);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 5;
			this.okButton.Text = "OK";
			this.okButton.Enabled = false;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(525, 334);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 6;
			this.cancelButton.Text = "Cancel";
			// 
			// clearButton
			// 
			this.clearButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.clearButton.Location = new System.Drawing.Point(12, 334);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new System.Drawing.Size(75, 23);
			this.clearButton.TabIndex = 6;
			this.clearButton.Text = "Clear";
			this.clearButton.Click += new System.EventHandler(this.cmdReset_Click);
			this.clearButton.Enabled = false;
			// 
			// mainTabs
			// 
			this.mainTabs.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.mainTabs.Controls.Add(this.systemStoreTab);
			this.mainTabs.Controls.Add(this.userStoreTab);
			this.mainTabs.Controls.Add(this.pfxTab);
			this.mainTabs.Controls.Add(this.pemTab);
			this.mainTabs.Controls.Add(this.ppkTab);
			this.mainTabs.Controls.Add(this.publicKeyTab);
			this.mainTabs.Controls.Add(this.sshTab);
			this.mainTabs.Location = new System.Drawing.Point(12, 12);
			this.mainTabs.Name = "mainTabs";
			this.mainTabs.SelectedIndex = 0;
			this.mainTabs.Size = new System.Drawing.Size(588, 316);
			this.mainTabs.TabIndex = 7;
			this.mainTabs.SelectedIndexChanged += new System.EventHandler(this.Tabs_SelectedIndexChanged);
			// 
			// userStoreTab
			// 
			this.userStoreTab.Controls.Add(this.userAccountGroup);
			this.userStoreTab.Controls.Add(this.userCertGroup);
			this.userStoreTab.Controls.Add(this.userStoreGroup);
			this.userStoreTab.Location = new System.Drawing.Point(4, 22);
			this.userStoreTab.Name = "userStoreTab";
			this.userStoreTab.Size = new System.Drawing.Size(580, 290);
			this.userStoreTab.TabIndex = 1;
			this.userStoreTab.Text = "User Store";
			// 
			// userAccountGroup
			// 
			this.userAccountGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.userAccountGroup.Controls.Add(this.currentUserLabel);
			this.userAccountGroup.Controls.Add(this.changeUserButton);
			this.userAccountGroup.Location = new System.Drawing.Point(329, 3);
			this.userAccountGroup.Name = "userAccountGroup";
			this.userAccountGroup.Size = new System.Drawing.Size(248, 46);
			this.userAccountGroup.TabIndex = 1;
			this.userAccountGroup.TabStop = false;
			this.userAccountGroup.Text = "User Account";
			// 
			// currentUserLabel
			// 
			this.currentUserLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.currentUserLabel.Location = new System.Drawing.Point(6, 22);
			this.currentUserLabel.Name = "currentUserLabel";
			this.currentUserLabel.Size = new System.Drawing.Size(155, 18);
			this.currentUserLabel.TabIndex = 0;
			this.currentUserLabel.Text = "Current User";
			// 
			// changeUserButton
			// 
			this.changeUserButton.Location = new System.Drawing.Point(167, 17);
			this.changeUserButton.Name = "changeUserButton";
			this.changeUserButton.Size = new System.Drawing.Size(75, 23);
			this.changeUserButton.TabIndex = 1;
			this.changeUserButton.Text = "Change...";
			this.changeUserButton.Click += new System.EventHandler(this.cmdUserAccount_Click);
			// 
			// userCertGroup
			// 
			this.userCertGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.userCertGroup.Controls.Add(this.userCertList);
			this.userCertGroup.Location = new System.Drawing.Point(3, 55);
			this.userCertGroup.Name = "userCertGroup";
			this.userCertGroup.Size = new System.Drawing.Size(574, 232);
			this.userCertGroup.TabIndex = 2;
			this.userCertGroup.TabStop = false;
			this.userCertGroup.Text = "Certificates";
			// 
			// userCertList
			// 
			this.userCertList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.userCertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.userIssuedToHeader,
																							 this.userIssuedByHeader,
																							 this.userExpirationHeader});
			this.userCertList.Location = new System.Drawing.Point(6, 19);
			this.userCertList.Name = "userCertList";
			this.userCertList.MultiSelect = false;
			this.userCertList.HideSelection = false;
			this.userCertList.FullRowSelect = true;
			this.userCertList.Size = new System.Drawing.Size(562, 207);
			this.userCertList.TabIndex = 0;
			this.userCertList.View = System.Windows.Forms.View.Details;
			this.userCertList.Click += new System.EventHandler(this.lvItemClick);
			// 
			// userIssuedToHeader
			// 
			this.userIssuedToHeader.Text = "Issued To";
			this.userIssuedToHeader.Width = 204;
			// 
			// userIssuedByHeader
			// 
			this.userIssuedByHeader.Text = "Issued By";
			this.userIssuedByHeader.Width = 204;
			// 
			// userExpirationHeader
			// 
			this.userExpirationHeader.Text = "Expiration Date";
			this.userExpirationHeader.Width = 150;
			// 
			// userStoreGroup
			// 
			this.userStoreGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.userStoreGroup.Controls.Add(this.userStoreCombo);
			this.userStoreGroup.Location = new System.Drawing.Point(3, 3);
			this.userStoreGroup.Name = "userStoreGroup";
			this.userStoreGroup.Size = new System.Drawing.Size(320, 46);
			this.userStoreGroup.TabIndex = 0;
			this.userStoreGroup.TabStop = false;
			this.userStoreGroup.Text = "Store";
			// 
			// userStoreCombo
			// 
			this.userStoreCombo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.userStoreCombo.Location = new System.Drawing.Point(6, 19);
			this.userStoreCombo.Name = "userStoreCombo";
			this.userStoreCombo.Size = new System.Drawing.Size(308, 21);
			this.userStoreCombo.TabIndex = 0;
			this.userStoreCombo.SelectedIndexChanged += new System.EventHandler(this.cbUserStore_SelectedIndexChanged);
			// 
			// systemStoreTab
			// 
			this.systemStoreTab.Controls.Add(this.systemCertGroup);
			this.systemStoreTab.Controls.Add(this.systemStoreGroup);
			this.systemStoreTab.Location = new System.Drawing.Point(4, 22);
			this.systemStoreTab.Name = "systemStoreTab";
			this.systemStoreTab.Size = new System.Drawing.Size(580, 290);
			this.systemStoreTab.TabIndex = 0;
			this.systemStoreTab.Text = "System Store";
			// 
			// systemCertGroup
			// 
			this.systemCertGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.systemCertGroup.Controls.Add(this.systemCertList);
			this.systemCertGroup.Location = new System.Drawing.Point(3, 55);
			this.systemCertGroup.Name = "systemCertGroup";
			this.systemCertGroup.Size = new System.Drawing.Size(574, 232);
			this.systemCertGroup.TabIndex = 1;
			this.systemCertGroup.TabStop = false;
			this.systemCertGroup.Text = "Certificates";
			// 
			// systemCertList
			// 
			this.systemCertList.AllowColumnReorder = true;
			this.systemCertList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.systemCertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							  this.systemIssuedToHeader,
																							  this.systemIssuedByHeader,
																							  this.systemExpirationHeader});
			this.systemCertList.Location = new System.Drawing.Point(6, 19);
			this.systemCertList.Name = "systemCertList";
			this.systemCertList.MultiSelect = false;
			this.systemCertList.HideSelection = false;
			this.systemCertList.FullRowSelect = true;
			this.systemCertList.Size = new System.Drawing.Size(562, 207);
			this.systemCertList.TabIndex = 0;
			this.systemCertList.View = System.Windows.Forms.View.Details;
			this.systemCertList.Click += new System.EventHandler(this.lvItemClick);
			// 
			// systemIssuedToHeader
			// 
			this.systemIssuedToHeader.Text = "Issued To";
			this.systemIssuedToHeader.Width = 204;
			// 
			// systemIssuedByHeader
			// 
			this.systemIssuedByHeader.Text = "Issued By";
			this.systemIssuedByHeader.Width = 204;
			// 
			// systemExpirationHeader
			// 
			this.systemExpirationHeader.Text = "Expiration Date";
			this.systemExpirationHeader.Width = 150;
			// 
			// systemStoreGroup
			// 
			this.systemStoreGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.systemStoreGroup.Controls.Add(this.systemStoreCombo);
			this.systemStoreGroup.Location = new System.Drawing.Point(3, 3);
			this.systemStoreGroup.Name = "systemStoreGroup";
			this.systemStoreGroup.Size = new System.Drawing.Size(574, 46);
			this.systemStoreGroup.TabIndex = 0;
			this.systemStoreGroup.TabStop = false;
			this.systemStoreGroup.Text = "Store";
			// 
			// systemStoreCombo
			// 
			this.systemStoreCombo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.systemStoreCombo.Location = new System.Drawing.Point(6, 19);
			this.systemStoreCombo.Name = "systemStoreCombo";
			this.systemStoreCombo.Size = new System.Drawing.Size(562, 21);
			this.systemStoreCombo.TabIndex = 0;
			this.systemStoreCombo.SelectedIndexChanged += new System.EventHandler(this.cbSystemKeys_SelectedIndexChanged);
			// 
			// pfxTab
			// 
			this.pfxTab.Controls.Add(this.pfxCertGroup);
			this.pfxTab.Controls.Add(this.pfxFileGroup);
			this.pfxTab.Location = new System.Drawing.Point(4, 22);
			this.pfxTab.Name = "pfxTab";
			this.pfxTab.Size = new System.Drawing.Size(580, 290);
			this.pfxTab.TabIndex = 2;
			this.pfxTab.Text = "PFX File";
			// 
			// pfxCertGroup
			// 
			this.pfxCertGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pfxCertGroup.Controls.Add(this.pfxCertList);
			this.pfxCertGroup.Location = new System.Drawing.Point(3, 83);
			this.pfxCertGroup.Name = "pfxCertGroup";
			this.pfxCertGroup.Size = new System.Drawing.Size(574, 204);
			this.pfxCertGroup.TabIndex = 1;
			this.pfxCertGroup.TabStop = false;
			this.pfxCertGroup.Text = "Certificates";
			// 
			// pfxCertList
			// 
			this.pfxCertList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pfxCertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						   this.pfxIssuedToHeader,
																						   this.pfxIssuedByHeader,
																						   this.pfxExpirationHeader});
			this.pfxCertList.Location = new System.Drawing.Point(6, 19);
			this.pfxCertList.Name = "pfxCertList";
			this.pfxCertList.MultiSelect = false;
			this.pfxCertList.HideSelection = false;
			this.pfxCertList.FullRowSelect = true;
			this.pfxCertList.Size = new System.Drawing.Size(562, 179);
			this.pfxCertList.TabIndex = 0;
			this.pfxCertList.View = System.Windows.Forms.View.Details;
			this.pfxCertList.Click += new System.EventHandler(this.lvItemClick);
			// 
			// pfxIssuedToHeader
			// 
			this.pfxIssuedToHeader.Text = "Issued To";
			this.pfxIssuedToHeader.Width = 204;
			// 
			// pfxIssuedByHeader
			// 
			this.pfxIssuedByHeader.Text = "Issued By";
			this.pfxIssuedByHeader.Width = 204;
			// 
			// pfxExpirationHeader
			// 
			this.pfxExpirationHeader.Text = "Expiration Date";
			this.pfxExpirationHeader.Width = 150;
			// 
			// pfxFileGroup
			// 
			this.pfxFileGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pfxFileGroup.Controls.Add(this.showPasswordCheck);
			this.pfxFileGroup.Controls.Add(this.pfxPasswordLabel);
			this.pfxFileGroup.Controls.Add(this.pfxPathBox);
			this.pfxFileGroup.Controls.Add(this.pfxPasswordBox);
			this.pfxFileGroup.Controls.Add(this.pfxOpenButton);
			this.pfxFileGroup.Controls.Add(this.pfxPathLabel);
			this.pfxFileGroup.Location = new System.Drawing.Point(3, 3);
			this.pfxFileGroup.Name = "pfxFileGroup";
			this.pfxFileGroup.Size = new System.Drawing.Size(574, 74);
			this.pfxFileGroup.TabIndex = 0;
			this.pfxFileGroup.TabStop = false;
			this.pfxFileGroup.Text = "PFX File";
			// 
			// showPasswordCheck
			// 
			this.showPasswordCheck.AutoSize = true;
			this.showPasswordCheck.Location = new System.Drawing.Point(466, 49);
			this.showPasswordCheck.Name = "showPasswordCheck";
			this.showPasswordCheck.Size = new System.Drawing.Size(102, 17);
			this.showPasswordCheck.TabIndex = 5;
			this.showPasswordCheck.Text = "Show Password";
			this.showPasswordCheck.UseVisualStyleBackColor = true;
			this.showPasswordCheck.CheckedChanged += new System.EventHandler(this.cbPEMShowPassword_OnCheckedChanged);
			// 
			// pfxPasswordLabel
			// 
			this.pfxPasswordLabel.Location = new System.Drawing.Point(6, 50);
			this.pfxPasswordLabel.Name = "pfxPasswordLabel";
			this.pfxPasswordLabel.Size = new System.Drawing.Size(120, 13);
			this.pfxPasswordLabel.TabIndex = 3;
			this.pfxPasswordLabel.Text = "Password (Optional):";
			// 
			// pfxPathBox
			// 
			this.pfxPathBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pfxPathBox.Location = new System.Drawing.Point(132, 18);
			this.pfxPathBox.Name = "pfxPathBox";
			this.pfxPathBox.Size = new System.Drawing.Size(328, 20);
			this.pfxPathBox.TabIndex = 1;
			// 
			// pfxPasswordBox
			// 
			this.pfxPasswordBox.Location = new System.Drawing.Point(132, 47);
			this.pfxPasswordBox.Name = "pfxPasswordBox";
			this.pfxPasswordBox.Size = new System.Drawing.Size(328, 20);
			this.pfxPasswordBox.TabIndex = 4;
			this.pfxPasswordBox.UseSystemPasswordChar = true;
			// 
			// pfxOpenButton
			// 
			this.pfxOpenButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.pfxOpenButton.Location = new System.Drawing.Point(466, 16);
			this.pfxOpenButton.Name = "pfxOpenButton";
			this.pfxOpenButton.Size = new System.Drawing.Size(75, 23);
			this.pfxOpenButton.TabIndex = 2;
			this.pfxOpenButton.Text = "Open";
			this.pfxOpenButton.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// pfxPathLabel
			// 
			this.pfxPathLabel.Location = new System.Drawing.Point(6, 21);
			this.pfxPathLabel.Name = "pfxPathLabel";
			this.pfxPathLabel.Size = new System.Drawing.Size(120, 13);
			this.pfxPathLabel.TabIndex = 0;
			this.pfxPathLabel.Text = "PFX File Location:";
			// 
			// pemTab
			// 
			this.pemTab.Controls.Add(this.pemFileGroup);
			this.pemTab.Controls.Add(this.pemKeyGroup);
			this.pemTab.Location = new System.Drawing.Point(4, 22);
			this.pemTab.Name = "pemTab";
			this.pemTab.Size = new System.Drawing.Size(580, 290);
			this.pemTab.TabIndex = 3;
			this.pemTab.Text = "PEM";
			// 
			// pemFileGroup
			// 
			this.pemFileGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pemFileGroup.Controls.Add(this.pemPasswordLabel);
			this.pemFileGroup.Controls.Add(this.pemPasswordBox);
			this.pemFileGroup.Controls.Add(this.pemPathLabel);
			this.pemFileGroup.Controls.Add(this.pemOpenButton);
			this.pemFileGroup.Controls.Add(this.pemPathBox);
			this.pemFileGroup.Controls.Add(this.pemBrowseButton);
			this.pemFileGroup.Location = new System.Drawing.Point(3, 3);
			this.pemFileGroup.Name = "pemFileGroup";
			this.pemFileGroup.Size = new System.Drawing.Size(574, 74);
			this.pemFileGroup.TabIndex = 0;
			this.pemFileGroup.TabStop = false;
			this.pemFileGroup.Text = "PEM File";
			// 
			// pemPasswordLabel
			// 
			this.pemPasswordLabel.Location = new System.Drawing.Point(6, 50);
			this.pemPasswordLabel.Name = "pemPasswordLabel";
			this.pemPasswordLabel.Size = new System.Drawing.Size(120, 13);
			this.pemPasswordLabel.TabIndex = 3;
			this.pemPasswordLabel.Text = "Password (Optional):";
			// 
			// pemPasswordBox
			// 
			this.pemPasswordBox.Location = new System.Drawing.Point(132, 47);
			this.pemPasswordBox.Name = "pemPasswordBox";
			this.pemPasswordBox.Size = new System.Drawing.Size(200, 20);
			this.pemPasswordBox.TabIndex = 4;
			this.pemPasswordBox.UseSystemPasswordChar = true;
			// 
			// pemPathLabel
			// 
			this.pemPathLabel.Location = new System.Drawing.Point(6, 21);
			this.pemPathLabel.Name = "pemPathLabel";
			this.pemPathLabel.Size = new System.Drawing.Size(120, 13);
			this.pemPathLabel.TabIndex = 0;
			this.pemPathLabel.Text = "PEM File Location:";
			// 
			// pemOpenButton
			// 
			this.pemOpenButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.pemOpenButton.Location = new System.Drawing.Point(493, 45);
			this.pemOpenButton.Name = "bPEMOpen";
			this.pemOpenButton.Size = new System.Drawing.Size(75, 23);
			this.pemOpenButton.TabIndex = 5;
			this.pemOpenButton.Text = "Open";
			this.pemOpenButton.Click += new System.EventHandler(this.cmdOpenPEMKey_Click);
			// 
			// pemPathBox
			// 
			this.pemPathBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pemPathBox.Location = new System.Drawing.Point(132, 18);
			this.pemPathBox.Name = "pemPathBox";
			this.pemPathBox.Size = new System.Drawing.Size(355, 20);
			this.pemPathBox.TabIndex = 1;
			// 
			// pemBrowseButton
			// 
			this.pemBrowseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.pemBrowseButton.Location = new System.Drawing.Point(493, 16);
			this.pemBrowseButton.Name = "bPEMBrowse";
			this.pemBrowseButton.Size = new System.Drawing.Size(75, 23);
			this.pemBrowseButton.TabIndex = 2;
			this.pemBrowseButton.Text = "Browse...";
			this.pemBrowseButton.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// pemKeyGroup
			// 
			this.pemKeyGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pemKeyGroup.Controls.Add(this.pemKeyText);
			this.pemKeyGroup.Location = new System.Drawing.Point(3, 83);
			this.pemKeyGroup.Name = "pemKeyGroup";
			this.pemKeyGroup.Size = new System.Drawing.Size(574, 204);
			this.pemKeyGroup.TabIndex = 1;
			this.pemKeyGroup.TabStop = false;
			this.pemKeyGroup.Text = "PEM-Encoded Key";
			// 
			// pemKeyText
			// 
			this.pemKeyText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pemKeyText.Font = new System.Drawing.Font("Courier New", 8.25f);
			this.pemKeyText.Location = new System.Drawing.Point(6, 19);
			this.pemKeyText.Multiline = true;
			this.pemKeyText.Name = "pemKeyText";
			this.pemKeyText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.pemKeyText.Size = new System.Drawing.Size(562, 179);
			this.pemKeyText.TabIndex = 0;
			// 
			// ppkTab
			// 
			this.ppkTab.Controls.Add(this.ppkFileGroup);
			this.ppkTab.Controls.Add(this.ppkKeyGroup);
			this.ppkTab.Location = new System.Drawing.Point(4, 22);
			this.ppkTab.Name = "ppkTab";
			this.ppkTab.Size = new System.Drawing.Size(580, 290);
			this.ppkTab.TabIndex = 3;
			this.ppkTab.Text = "PPK";
			// 
			// ppkFileGroup
			// 
			this.ppkFileGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.ppkFileGroup.Controls.Add(this.ppkPasswordLabel);
			this.ppkFileGroup.Controls.Add(this.ppkPasswordBox);
			this.ppkFileGroup.Controls.Add(this.ppkPathLabel);
			this.ppkFileGroup.Controls.Add(this.ppkOpenButton);
			this.ppkFileGroup.Controls.Add(this.ppkPathBox);
			this.ppkFileGroup.Controls.Add(this.ppkBrowseButton);
			this.ppkFileGroup.Location = new System.Drawing.Point(3, 3);
			this.ppkFileGroup.Name = "ppkFileGroup";
			this.ppkFileGroup.Size = new System.Drawing.Size(574, 74);
			this.ppkFileGroup.TabIndex = 0;
			this.ppkFileGroup.TabStop = false;
			this.ppkFileGroup.Text = "PPK File";
			// 
			// ppkPasswordLabel
			// 
			this.ppkPasswordLabel.Location = new System.Drawing.Point(6, 50);
			this.ppkPasswordLabel.Name = "ppkPasswordLabel";
			this.ppkPasswordLabel.Size = new System.Drawing.Size(120, 13);
			this.ppkPasswordLabel.TabIndex = 3;
			this.ppkPasswordLabel.Text = "Password (Optional):";
			// 
			// ppkPasswordBox
			// 
			this.ppkPasswordBox.Location = new System.Drawing.Point(132, 47);
			this.ppkPasswordBox.Name = "ppkPasswordBox";
			this.ppkPasswordBox.Size = new System.Drawing.Size(200, 20);
			this.ppkPasswordBox.TabIndex = 4;
			this.ppkPasswordBox.UseSystemPasswordChar = true;
			// 
			// ppkPathLabel
			// 
			this.ppkPathLabel.Location = new System.Drawing.Point(6, 21);
			this.ppkPathLabel.Name = "ppkPathLabel";
			this.ppkPathLabel.Size = new System.Drawing.Size(120, 13);
			this.ppkPathLabel.TabIndex = 0;
			this.ppkPathLabel.Text = "PPK File Location:";
			// 
			// ppkOpenButton
			// 
			this.ppkOpenButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.ppkOpenButton.Location = new System.Drawing.Point(493, 45);
			this.ppkOpenButton.Name = "bPPKOpen";
			this.ppkOpenButton.Size = new System.Drawing.Size(75, 23);
			this.ppkOpenButton.TabIndex = 5;
			this.ppkOpenButton.Text = "Open";
			this.ppkOpenButton.Click += new System.EventHandler(this.cmdOpenPEMKey_Click);
			// 
			// ppkPathBox
			// 
			this.ppkPathBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.ppkPathBox.Location = new System.Drawing.Point(132, 18);
			this.ppkPathBox.Name = "ppkPathBox";
			this.ppkPathBox.Size = new System.Drawing.Size(355, 20);
			this.ppkPathBox.TabIndex = 1;
			// 
			// ppkBrowseButton
			// 
			this.ppkBrowseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.ppkBrowseButton.Location = new System.Drawing.Point(493, 16);
			this.ppkBrowseButton.Name = "bPPKBrowse";
			this.ppkBrowseButton.Size = new System.Drawing.Size(75, 23);
			this.ppkBrowseButton.TabIndex = 2;
			this.ppkBrowseButton.Text = "Browse...";
			this.ppkBrowseButton.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// ppkKeyGroup
			// 
			this.ppkKeyGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.ppkKeyGroup.Controls.Add(this.ppkKeyText);
			this.ppkKeyGroup.Location = new System.Drawing.Point(3, 83);
			this.ppkKeyGroup.Name = "ppkKeyGroup";
			this.ppkKeyGroup.Size = new System.Drawing.Size(574, 204);
			this.ppkKeyGroup.TabIndex = 1;
			this.ppkKeyGroup.TabStop = false;
			this.ppkKeyGroup.Text = "PEM-Encoded Key";
			// 
			// ppkKeyText
			// 
			this.ppkKeyText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.ppkKeyText.Font = new System.Drawing.Font("Courier New", 8.25f);
			this.ppkKeyText.Location = new System.Drawing.Point(6, 19);
			this.ppkKeyText.Multiline = true;
			this.ppkKeyText.Name = "ppkKeyText";
			this.ppkKeyText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.ppkKeyText.Size = new System.Drawing.Size(562, 179);
			this.ppkKeyText.TabIndex = 0;
			// 
			// publicKeyTab
			// 
			this.publicKeyTab.Controls.Add(this.publicKeyDataGroup);
			this.publicKeyTab.Controls.Add(this.publicKeyGroup);
			this.publicKeyTab.Location = new System.Drawing.Point(4, 22);
			this.publicKeyTab.Name = "publicKeyTab";
			this.publicKeyTab.Size = new System.Drawing.Size(580, 290);
			this.publicKeyTab.TabIndex = 4;
			this.publicKeyTab.Text = "Public Key / Certificate";
			// 
			// publicKeyDataGroup
			// 
			this.publicKeyDataGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.publicKeyDataGroup.Controls.Add(this.publicKeyDataText);
			this.publicKeyDataGroup.Location = new System.Drawing.Point(3, 55);
			this.publicKeyDataGroup.Name = "publicKeyDataGroup";
			this.publicKeyDataGroup.Size = new System.Drawing.Size(574, 232);
			this.publicKeyDataGroup.TabIndex = 1;
			this.publicKeyDataGroup.TabStop = false;
			this.publicKeyDataGroup.Text = "Public Key Data";
			// 
			// publicKeyDataText
			// 
			this.publicKeyDataText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.publicKeyDataText.Font = new System.Drawing.Font("Courier New", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.publicKeyDataText.Location = new System.Drawing.Point(6, 19);
			this.publicKeyDataText.Multiline = true;
			this.publicKeyDataText.Name = "publicKeyDataText";
			this.publicKeyDataText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.publicKeyDataText.Size = new System.Drawing.Size(562, 207);
			this.publicKeyDataText.TabIndex = 0;
			this.publicKeyDataText.ModifiedChanged += new EventHandler( tbSKeyData_ModifiedChanged );
			// 
			// publicKeyGroup
			// 
			this.publicKeyGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.publicKeyGroup.Controls.Add(this.publicKeyOpenButton);
			this.publicKeyGroup.Controls.Add(this.publicKeyPathBox);
			this.publicKeyGroup.Controls.Add(this.publicKeyBrowseButton);
			this.publicKeyGroup.Location = new System.Drawing.Point(3, 3);
			this.publicKeyGroup.Name = "publicKeyGroup";
			this.publicKeyGroup.Size = new System.Drawing.Size(574, 46);
			this.publicKeyGroup.TabIndex = 0;
			this.publicKeyGroup.TabStop = false;
			this.publicKeyGroup.Text = "Public Key";
			// 
			// publicKeyOpenButton
			// 
			this.publicKeyOpenButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.publicKeyOpenButton.Location = new System.Drawing.Point(493, 17);
			this.publicKeyOpenButton.Name = "publicKeyOpenButton";
			this.publicKeyOpenButton.Size = new System.Drawing.Size(75, 23);
			this.publicKeyOpenButton.TabIndex = 2;
			this.publicKeyOpenButton.Text = "Open";
			this.publicKeyOpenButton.Click += new System.EventHandler(this.cmdOpenPEMKey_Click);
			// 
			// publicKeyPathBox
			// 
			this.publicKeyPathBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.publicKeyPathBox.Location = new System.Drawing.Point(6, 19);
			this.publicKeyPathBox.Name = "publicKeyPathBox";
			this.publicKeyPathBox.Size = new System.Drawing.Size(400, 20);
			this.publicKeyPathBox.TabIndex = 0;
			// 
			// publicKeyBrowseButton
			// 
			this.publicKeyBrowseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.publicKeyBrowseButton.Location = new System.Drawing.Point(412, 17);
			this.publicKeyBrowseButton.Name = "publicKeyBrowseButton";
			this.publicKeyBrowseButton.Size = new System.Drawing.Size(75, 23);
			this.publicKeyBrowseButton.TabIndex = 1;
			this.publicKeyBrowseButton.Text = "Browse...";
			this.publicKeyBrowseButton.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// sshTab
			// 
			this.sshTab.Controls.Add(this.sshKeyGroup);
			this.sshTab.Controls.Add(this.sshKeyDataGroup);
			this.sshTab.Location = new System.Drawing.Point(4, 22);
			this.sshTab.Name = "sshTab";
			this.sshTab.Size = new System.Drawing.Size(580, 290);
			this.sshTab.TabIndex = 5;
			this.sshTab.Text = "SSH Public Key";
			// 
			// sshKeyDataGroup
			// 
			this.sshKeyDataGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.sshKeyDataGroup.Controls.Add(this.sshKeyDataText);
			this.sshKeyDataGroup.Location = new System.Drawing.Point(3, 55);
			this.sshKeyDataGroup.Name = "sshKeyDataGroup";
			this.sshKeyDataGroup.Size = new System.Drawing.Size(574, 232);
			this.sshKeyDataGroup.TabIndex = 1;
			this.sshKeyDataGroup.TabStop = false;
			this.sshKeyDataGroup.Text = "SSH Public Key Data";
			// 
			// sshKeyDataText
			// 
			this.sshKeyDataText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.sshKeyDataText.Font = new System.Drawing.Font("Courier New", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.sshKeyDataText.Location = new System.Drawing.Point(6, 19);
			this.sshKeyDataText.Multiline = true;
			this.sshKeyDataText.Name = "sshKeyDataText";
			this.sshKeyDataText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.sshKeyDataText.Size = new System.Drawing.Size(562, 207);
			this.sshKeyDataText.TabIndex = 0;
			this.sshKeyDataText.ModifiedChanged += new EventHandler( tbSKey_ModifiedChanged );
			// 
			// sshKeyGroup
			// 
			this.sshKeyGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.sshKeyGroup.Controls.Add(this.sshOpenButton);
			this.sshKeyGroup.Controls.Add(this.sshPathBox);
			this.sshKeyGroup.Controls.Add(this.sshBrowseButton);
			this.sshKeyGroup.Location = new System.Drawing.Point(3, 3);
			this.sshKeyGroup.Name = "sshKeyGroup";
			this.sshKeyGroup.Size = new System.Drawing.Size(574, 46);
			this.sshKeyGroup.TabIndex = 0;
			this.sshKeyGroup.TabStop = false;
			this.sshKeyGroup.Text = "SSH Public Key";
			// 
			// sshOpenButton
			// 
			this.sshOpenButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.sshOpenButton.Location = new System.Drawing.Point(493, 17);
			this.sshOpenButton.Name = "sshOpenButton";
			this.sshOpenButton.Size = new System.Drawing.Size(75, 23);
			this.sshOpenButton.TabIndex = 2;
			this.sshOpenButton.Text = "Open";
			this.sshOpenButton.Click += new System.EventHandler(this.cmdOpenPEMKey_Click);
			// 
			// sshPathBox
			// 
			this.sshPathBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.sshPathBox.Location = new System.Drawing.Point(6, 19);
			this.sshPathBox.Name = "sshPathBox";
			this.sshPathBox.Size = new System.Drawing.Size(400, 20);
			this.sshPathBox.TabIndex = 0;
			// 
			// sshBrowseButton
			// 
			this.sshBrowseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.sshBrowseButton.Location = new System.Drawing.Point(412, 17);
			this.sshBrowseButton.Name = "sshBrowseButton";
			this.sshBrowseButton.Size = new System.Drawing.Size(75, 23);
			this.sshBrowseButton.TabIndex = 1;
			this.sshBrowseButton.Text = "Browse...";
			this.sshBrowseButton.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// CertificateSelectorForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(612, 369);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this.mainTabs,
																		   this.okButton,
																		   this.clearButton,
																		   this.cancelButton});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "CertificateSelectorForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select a Public Key or Certificate";
			this.mainTabs.ResumeLayout(false);
			this.userStoreTab.ResumeLayout(false);
			this.userAccountGroup.ResumeLayout(false);
			this.userCertGroup.ResumeLayout(false);
			this.userStoreGroup.ResumeLayout(false);
			this.systemStoreTab.ResumeLayout(false);
			this.systemCertGroup.ResumeLayout(false);
			this.systemStoreGroup.ResumeLayout(false);
			this.pfxTab.ResumeLayout(false);
			this.pfxCertGroup.ResumeLayout(false);
			this.pfxFileGroup.ResumeLayout(false);
			this.pfxFileGroup.PerformLayout();
			this.pemTab.ResumeLayout(false);
			this.pemFileGroup.ResumeLayout(false);
			this.pemFileGroup.PerformLayout();
			this.pemKeyGroup.ResumeLayout(false);
			this.pemKeyGroup.PerformLayout();
			this.ppkTab.ResumeLayout(false);
			this.ppkFileGroup.ResumeLayout(false);
			this.ppkFileGroup.PerformLayout();
			this.ppkKeyGroup.ResumeLayout(false);
			this.ppkKeyGroup.PerformLayout();
			this.publicKeyTab.ResumeLayout(false);
			this.publicKeyDataGroup.ResumeLayout(false);
			this.publicKeyDataGroup.PerformLayout();
			this.publicKeyGroup.ResumeLayout(false);
			this.publicKeyGroup.PerformLayout();
			this.sshTab.ResumeLayout(false);
			this.sshKeyDataGroup.ResumeLayout(false);
			this.sshKeyDataGroup.PerformLayout();
			this.sshKeyGroup.ResumeLayout(false);
			this.sshKeyGroup.PerformLayout();
			this.ResumeLayout(false);

		}

		private void cmdReset_Click(object sender, System.EventArgs e)
		{
			// Clears the highlight in all three store lists and drops the selection. The PEM, PPK,
			// public-key and SSH text boxes keep their contents.
			systemCertList.SelectedItems.Clear();
			userCertList.SelectedItems.Clear();
			pfxCertList.SelectedItems.Clear();
			this.certificate = null;
			clearButton.Enabled = false;
		}

		private void Tabs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Keeps the designer from calling into the certificate manager.
			if(this.DesignMode) return;

			// OK stays disabled after any tab switch until a list refresh or load selects
			// something again.
			okButton.Enabled = false;

			// Only the two store tabs reload on a switch. The file and data tabs keep whatever
			// they last showed.
			if(mainTabs.SelectedTab == systemStoreTab)
			{
				refreshCertificateStore(StoreTypeMachine, systemStoreCombo);
			}
			else if(mainTabs.SelectedTab == userStoreTab)
			{
				refreshUserAccount();
			}
		}

		/*
		 * Implementation for ICertificateCallbacks
		 * */

		void ICertificateCallbacks.FireCertChain(byte[] certEncoded, string certEncodedB, string certSubject, string certIssuer, int status, int validFrom)
		{
			// not used
			return;
		}
		void ICertificateCallbacks.FireCertList(byte[] certEncoded, string certEncodedB, string certSubject, string certIssuer, bool hasPrivateKey)
		{
			// In client mode, certificates without a private key are skipped, so they never reach
			// the list view.
			if(isClient && !hasPrivateKey)
			{
				// if the client doesn't find a private key for the certificate, we'll move on to the next one.
				return;
			}

			// The entry takes the manager's current store type, password and store, so
			// setLocalStore must run before ListStoreCertificates.
			this.list.Add(new CertificateEntry(this.certificateManager.GetCertStoreType(), this.certificateManager.GetCertStorePassword(), this.certificateManager.GetCertStore(), certEncodedB));
		}
		void ICertificateCallbacks.FireKeyList(string keyId, int keyAlgorithm, string keyAlgorithmB, int keyBits)
		{
			// not used
			return;
		}
		void ICertificateCallbacks.FireError(int errorCode, string description)
		{
			// not used
			return;
		}
		void ICertificateCallbacks.FireStoreList(string storeName)
		{
			this.stores.Add(storeName);
		}


		/// <summary>
		/// Internal certificate passed back to the parent class
		/// </summary>
		protected CertificateEntry GetSelectedCertificate()
		{
			return this.certificate;
		}
		/// <summary>
		/// Internal certificate returned from the parent class
		/// </summary>
		protected void SetSelectedCertificate(CertificateEntry value)
		{
			try {
				// A null value falls back to the system store tab.
				if(value != null) {
					// set the tab based on the certificate dataType
					switch(value.GetStoreType()) {
						case StoreTypeUser :
							mainTabs.SelectedTab = userStoreTab;
							break;
						case StoreTypeMachine :
							mainTabs.SelectedTab = systemStoreTab;
							break;
						case StoreTypePfxFile :
							mainTabs.SelectedTab = pfxTab;
							break;
						case StoreTypePemKeyFile :
							mainTabs.SelectedTab = pemTab;
							break;
						case StoreTypePpkFile :
							mainTabs.SelectedTab = ppkTab;
							break;
						case StoreTypePublicKeyFile :
						case StoreTypePublicKeyBlob :
							mainTabs.SelectedTab = publicKeyTab;
							break;
						case StoreTypeSshPublicKeyBlob :
						case StoreTypeSshPublicKeyFile :
							mainTabs.SelectedTab = sshTab;
							break;
					}
				} else {
					mainTabs.SelectedTab = systemStoreTab;
				}

				// using the selected tab, set the certificate's value
				Tabs_SelectedIndexChanged(null, null);
				// ok, now set it
				switch( (value !=null) ? value.GetStoreType() : -1) {
					case StoreTypeUser:
						// The entry's store is chosen first, which lists its certificates.
						userStoreCombo.SelectedItem = ByteConverter.ToText(value.GetStore());
						// Matches by subject within the freshly listed store.
						selectCertificate(userCertList, value);
						break;
					case StoreTypeMachine:
						systemStoreCombo.SelectedItem = ByteConverter.ToText(value.GetStore());
						selectCertificate(systemCertList, value);
						break;
					case StoreTypePfxFile:
						pfxPathBox.Text = ByteConverter.ToText(value.GetStore());
						pfxPasswordBox.Text = value.GetStorePassword();
						// A PFX file has no combo whose change event would load it, so the store
						// is set and listed directly before the match.
						setLocalStore(StoreTypePfxFile, pfxPathBox.Text, pfxPasswordBox.Text);
						refreshCertificateList(this.pfxCertList);
						selectCertificate(pfxCertList, value);
						break;
					case StoreTypePemKeyFile:
						loadPEMKeyFromLocation(value);
						break;
					case StoreTypePpkFile:
						loadPPKFromLocation(value);
						break;
					case StoreTypePublicKeyFile:
					case StoreTypePublicKeyBlob:
						loadPublicKeyFromKeyData(value);
						break;
					case StoreTypeSshPublicKeyBlob:
					case StoreTypeSshPublicKeyFile:
						loadSSHPublicKeyFromLocation(value);
						break;
				}

			} catch(Exception ex) {
				// A failure at any step leaves the tab already chosen and reports the message
				// instead of throwing to the caller.
				MessageBox.Show(this, ex.Message, "Error Reloading Certificate", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void refreshUserAccount()
		{
			string userDomain = Environment.UserDomainName;
			string userName = Environment.UserName;
			if(userDomain.Length > 0) {
				this.currentUserLabel.Text = userDomain + @"\" + userName;
			} else {
				currentUserLabel.Text = userName;
			}

			refreshCertificateStore(StoreTypeUser, this.userStoreCombo);
		}

		private void refreshCertificateStore(int storeType, ComboBox comboBox) {
			// Store names left over from an earlier listing would otherwise show up in this combo.
			this.stores.Clear();
			comboBox.Items.Clear();
			// The type is set before listing so that the entries built in FireCertList carry the
			// right store type.
			certificateManager.SetCertStoreType(storeType);

			// get the store types
			switch(storeType)
			{
				case StoreTypeUser:
					certificateManager.ListUserStores();
					break;
				case StoreTypeMachine:
					certificateManager.ListMachineStores();
					break;
			}

			// populate the key store list
			foreach(string storeName in this.stores) {
				comboBox.Items.Add(storeName);
			}

			if(comboBox.Items.Count > 0) {
				// Selecting the first store fires the combo's SelectedIndexChanged handler, which
				// loads that store's certificates.
				comboBox.SelectedIndex = 0;
			}
			this.stores.Clear();
		}

		private void setLocalStore(int storeType, string store, string password) {
			certificateManager.SetCertStoreType(storeType);
			certificateManager.SetCertStorePassword(password);
			// The store name or file path is passed to the manager as bytes through
			// ByteConverter.ToBytes.
			certificateManager.SetCertStore(ByteConverter.ToBytes(store));
		}

		private void cbSystemKeys_SelectedIndexChanged(object sender, System.EventArgs e) {
			// System stores are opened with an empty password.
			setLocalStore(StoreTypeMachine, (string)((ComboBox)sender).SelectedItem, "");
			refreshCertificateList(this.systemCertList);
		}

		private void cbUserStore_SelectedIndexChanged(object sender, System.EventArgs e) {
			setLocalStore(StoreTypeUser, (string)((ComboBox)sender).SelectedItem, "");
			refreshCertificateList(this.userCertList);
		}

		private void refreshCertificateList(System.Windows.Forms.ListView lv) {
			lv.Items.Clear();
			lv.Focus();

			this.list.Clear();
			// The listing fills the list buffer through FireCertList before this call returns, and
			// the loop below reads it.
			this.certificateManager.ListStoreCertificates();

			foreach(CertificateEntry cert in this.list)
			{
				ListViewItem item = new ListViewItem();
				item.Text = cert.GetSubject();
				item.SubItems.Add(cert.GetIssuer());
				item.SubItems.Add(FormatDateTime(cert.GetExpirationDate()));
				item.Tag = cert;
				lv.Items.Add(item);
			}
			this.list.Clear();

			// The first row is selected automatically, which sets the certificate and re-enables
			// OK and Clear after a tab switch.
			if(lv.Items.Count > 0) {
				selectCertificate(lv, (CertificateEntry)lv.Items[0].Tag);
			}
		}

		private void lvItemClick(object sender, System.EventArgs e)
		{
			// the sender will always be a list view
			System.Windows.Forms.ListView lv = sender as System.Windows.Forms.ListView;
			// A click that leaves no row selected changes nothing.
			if(lv == null || lv.SelectedItems.Count <= 0) return;

			certificate = (CertificateEntry)lv.SelectedItems[0].Tag;
			// The manager is told about the choice at once, not when OK is pressed.
			certificateManager.SetCertificate(this.certificate);
			clearButton.Enabled = okButton.Enabled = true;
		}

		private void selectCertificate(System.Windows.Forms.ListView lv, CertificateEntry selectedCertificate)
		{
			lv.SelectedItems.Clear();
			lv.Focus();

			foreach(ListViewItem item in lv.Items)
			{
				CertificateEntry cert = (CertificateEntry)item.Tag;
				// Rows match by subject, not by encoded bytes. With MultiSelect off, the last
				// matching row stays selected and becomes the certificate. If nothing matches, the
				// selection and buttons stay as they were.
				if(ByteConverter.AreEqual(selectedCertificate.GetSubject(), cert.GetSubject())) {
					item.Selected = true;
					item.Focused = true;
					certificate = cert;
					clearButton.Enabled = okButton.Enabled = true;
				}
			}
		}

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			// The PFX Open button is wired here, so a single click picks the file and loads it.
			if(sender == pfxOpenButton) {
				if(fileBrowse(pfxPathBox, "PFX Files (*.pfx;*.p12)|*.pfx;*.p12")) {
					try
					{
						// The first attempt uses the password box as it stands. Any exception,
						// such as one from a wrong password, falls through to the password prompt.
						setLocalStore(StoreTypePfxFile, pfxPathBox.Text, pfxPasswordBox.Text);
						refreshCertificateList(this.pfxCertList);
					}
					catch(Exception)
					{
						tryLoadPFXPassword();
					}
				}
			} else if(sender == publicKeyBrowseButton) {
				fileBrowse(publicKeyPathBox, "Certificate Files (*.cer;*.der)|*.cer;*.der");
			} else if(sender == sshBrowseButton)  {
				fileBrowse(sshPathBox, "SSH Public Key Files (*)|*");
			} else if(sender == ppkBrowseButton) {
				fileBrowse(ppkPathBox, "PuTTY Private Key Files (*.ppk)|*.ppk");
			} else {
				// This branch serves the PEM Browse button. Client mode offers only private-key
				// file types.
				if(!isClient) {
					fileBrowse(pemPathBox, "Public Key Files (*.pem;*.pub)|*.pem;*.pub|Private Key Files (*.priv)|*.priv");
				} else {
					fileBrowse(pemPathBox, "Private Key Files (*.pem;*.priv)|*.pem;*.priv");
				} 
			}
		}

		private void tryLoadPFXPassword() {
			PasswordDialog pf = new PasswordDialog();

			bool success = false;
			// Prompts again after each failed load, and stops only when a load succeeds or the
			// user cancels.
			while(!success) {
				try {
					if (DialogResult.OK == pf.ShowDialog(this)) {
						setLocalStore(StoreTypePfxFile, pfxPathBox.Text, pf.GetPassword());
						refreshCertificateList(this.pfxCertList);
						success = true;
					} else {
						break;
					}
				} catch {
					success = false;
				}
			}

			// The password box is filled only when the prompted password actually loaded the file.
			if(success) pfxPasswordBox.Text = pf.GetPassword();

			// clean up
			pf.Dispose();
		}

		private bool fileBrowse(System.Windows.Forms.TextBox lblBox, string fileFilter) {
			// Appends a catch-all filter, so "PFX Files (*.pfx;*.p12)|*.pfx;*.p12" becomes that
			// filter followed by "|All Files (*.*)|*.*".
			this.openFileDialog.Filter = fileFilter + "|All Files (*.*)|*.*";
			if(this.openFileDialog.ShowDialog() == DialogResult.OK) {
				lblBox.Text = this.openFileDialog.FileName;
				// Returns true only when a file was picked, so callers load nothing after a
				// cancel.
				return true;
			} else {
				return false;
			}
		}

		private void loadPPKFromLocation(CertificateEntry cert)
		{
			ppkPathBox.Text = ByteConverter.ToText(cert.GetStore());
			ppkPasswordBox.Text = cert.GetStorePassword();
			ppkKeyText.Text = cert.GetPrivateKey();
			string encoded = ByteConverter.ToText(cert.GetEncoded());
			// The encoded part is appended on its own line under the private key only when it is
			// non-empty.
			if(encoded.Length > 0)
			{
				ppkKeyText.Text += "\r\n" + encoded;
			}
			this.certificate = cert;
			clearButton.Enabled = okButton.Enabled = true;
		}

		private void loadPEMKeyFromLocation(CertificateEntry cert)
		{
			pemPathBox.Text = ByteConverter.ToText(cert.GetStore());
			pemPasswordBox.Text = cert.GetStorePassword();
			pemKeyText.Text = cert.GetPrivateKey();
			string encoded = ByteConverter.ToText(cert.GetEncoded());
			// As with PPK, the encoded part follows the key text on a new line only when present.
			if(encoded.Length > 0)
			{
				pemKeyText.Text += "\r\n" + encoded;
			}
			this.certificate = cert;
			clearButton.Enabled = okButton.Enabled = true;
		}

		private void tbSKeyData_ModifiedChanged(object sender, EventArgs e) {

			string keyText;

			// Resetting Modified in loadPublicKeyFromKeyData also raises ModifiedChanged, and this
			// guard stops that from parsing again.
			if(!publicKeyDataText.Modified) {
				return;
			}

			try {
				keyText = publicKeyDataText.Text;
				// Emptying the box clears the selection and disables OK and Clear.
				if(keyText.Length == 0) {
					loadPublicKeyFromKeyData(null);
					return;
				} else {
					loadPublicKeyFromKeyData(new CertificateEntry(ByteConverter.ToBytes(keyText)));
				}
			} catch(Exception ex) {
				MessageBox.Show(this, ex.Message, "Error Parsing Public Key Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void loadPublicKeyFromKeyData(CertificateEntry cert)
		{
			if(cert != null)
			{
				// A file entry shows its path and encoded data. Any other entry shows its store
				// bytes as text and clears the path.
				if(cert.GetStoreType() == StoreTypePublicKeyFile)
				{
					publicKeyPathBox.Text = ByteConverter.ToText(cert.GetStore());
					publicKeyDataText.Text = ByteConverter.ToText(cert.GetEncoded());
				} else {
					publicKeyPathBox.Text = "";
					publicKeyDataText.Text = ByteConverter.ToText(cert.GetStore());
				}
				clearButton.Enabled = okButton.Enabled = true;
			} else {
				clearButton.Enabled = okButton.Enabled = false;
			}
			// Marks the box unmodified so that the next user edit raises ModifiedChanged again.
			publicKeyDataText.Modified = false;
			this.certificate = cert;
		}

		private void tbSKey_ModifiedChanged(object sender, System.EventArgs e) {

			string keyText;

			// Skips the event raised when loadSSHPublicKeyFromLocation resets Modified.
			if(!sshKeyDataText.Modified) {
				return;
			}

			try {
				keyText = sshKeyDataText.Text;
				if(keyText.Length == 0) {
					loadSSHPublicKeyFromLocation(null);
					return;
				} else {
					// Pasted text becomes an SSH blob entry with an empty password.
					loadSSHPublicKeyFromLocation(new CertificateEntry(StoreTypeSshPublicKeyBlob, ByteConverter.ToBytes(keyText), "", "*"));
				}
			} catch(Exception ex) {
				MessageBox.Show(this, ex.Message, "Error Parsing SSH Public Key Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void loadSSHPublicKeyFromLocation(CertificateEntry cert)
		{
			if(cert != null)
			{
				// Only the encoded key is shown. The SSH path box is left as typed.
				sshKeyDataText.Text = ByteConverter.ToText(cert.GetEncoded());
				clearButton.Enabled = okButton.Enabled = true;
			} else {
				clearButton.Enabled = okButton.Enabled = false;
			}
			// Clearing Modified lets the next edit raise ModifiedChanged again.
			sshKeyDataText.Modified = false;
			this.certificate = cert;
		}

		private void cmdOpenPEMKey_Click(object sender, System.EventArgs e)
		{
			try {
				// The four Open buttons share this handler and are told apart by sender. If the
				// entry constructor throws, no loader runs and the previous selection stays.
				if(sender == this.pemOpenButton) {
					loadPEMKeyFromLocation(new CertificateEntry(StoreTypePemKeyFile, pemPathBox.Text, pemPasswordBox.Text, "*"));
				} else if(sender == this.ppkOpenButton) {
					loadPPKFromLocation(new CertificateEntry(StoreTypePpkFile, ppkPathBox.Text, ppkPasswordBox.Text, "*"));
				} else if(sender == this.publicKeyOpenButton) {
					loadPublicKeyFromKeyData(new CertificateEntry(publicKeyPathBox.Text));
				} else if(sender == this.sshOpenButton) {
					loadSSHPublicKeyFromLocation(new CertificateEntry(StoreTypeSshPublicKeyFile, sshPathBox.Text, "", "*"));
				}
			} catch(Exception ex) {
				MessageBox.Show(this, ex.Message, "Error Opening File", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void cmdUserAccount_Click(object sender, System.EventArgs e)
		{
			try {
				using(UserChangeDialog userForm = new UserChangeDialog()) {
					userForm.SetResourceManager(GetResourceManager());
					if(userForm.ShowDialog(this) == DialogResult.OK) {
						// After the account changes, the label and the user store list are rebuilt
						// for it.
						this.userManager.ChangeUser(userForm.GetDomainName(), userForm.GetAccountName());
						refreshUserAccount();
					}
				}
			} catch(Exception ex) {
				// Covers failures in the dialog, ChangeUser and the refresh alike, and calls
				// RevertToSelf before showing the error.
				this.userManager.RevertToSelf();
				MessageBox.Show(this, ex.Message, "Failed User Change", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void cbPEMShowPassword_OnCheckedChanged(object sender, System.EventArgs e)
		{
			// Only the PFX password box is toggled. The PEM and PPK password boxes stay masked.
			if(sender == showPasswordCheck) {
				this.pfxPasswordBox.UseSystemPasswordChar = !showPasswordCheck.Checked;
			}
		}

		public System.Resources.ResourceManager GetResourceManager()
		{
			return this.resources;
		}
	}
}
