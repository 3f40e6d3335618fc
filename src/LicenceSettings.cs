/*
 * Shows a settings dialog with the licence held by the given LicenceManager and four links. Renew,
 * usage and purchase all open the same web address. Deactivate asks for confirmation, then
 * deactivates the licence through the same manager and closes the application. The Close button is
 * the form's CancelButton, so Escape also dismisses the dialog.
 */
using System;using System.Collections.Generic;using System.ComponentModel;using System.Windows.Forms;using LorneLix.Licence;
namespace lornelix.NEMTicker
{
public class LicenceSettings : Form
{
/// <summary>
/// Kept so the deactivate link can act on the same manager whose licence is displayed.
/// </summary>
private readonly LicenceManager _licenceManager;
public LicenceSettings(LicenceManager licenceManager)
{
_licenceManager = licenceManager;
var licence = licenceManager.Licence;
// Must run first, because it creates the labels that the following lines fill in.
InitializeComponent();
// With no current licence, the null-conditional chain yields null, so the data labels stay blank
// instead of throwing.
lblProductNameData.Text =licence?.Product;
lblProductVersionData.Text = licence?.ProgramVersion;
lblRegisteredToData.Text = licence?.RegisteredTo;
lblLicenseData.Text = licence?.LicenceId.ToString();
lblExpiryData.Text = licence?.ExpiryDate.ToLongDateString();
lblLicenseData.Text = licence?.LicenceName;
}
/// <summary>
/// Clean up any resources being used.
/// </summary>
protected override void Dispose( bool disposing )
{
// True only on an explicit Dispose call, which is when managed members may be released.
if( disposing )
{
if (components != null) 
{
components.Dispose();
}
}
base.Dispose( disposing );
}

private void LnklRenew_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
{
System.Diagnostics.Process.Start("www.vendor.example/Secure");
}

private void LnklUsage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
{
System.Diagnostics.Process.Start("www.vendor.example/Secure");
}

private void LnklPurchase_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
{
System.Diagnostics.Process.Start("www.vendor.example/Secure");
}

private void LnklDeactivate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
{
// Only a Yes answer deactivates; No returns to the dialog with the licence untouched.
if (MessageBox.Show("You are about to deactivate your licence. Deactivating your Licence will make this copy of the NEMTicker unusable until you activate it using a valid licence.\n Do you wish to Continue? ",
"Deactivating Your Licence",MessageBoxButtons.YesNo)==DialogResult.Yes)
{
// Deactivation happens before the notice and exit, so the next start requires activation.
_licenceManager.Deactivate();
MessageBox.Show("The Licence has been deactivated. Next time you start the NEMTicker you will be asked to activate a valid licence. The Program will now exit", "Licence Deactivated, Program will now exit", MessageBoxButtons.OK);
Application.Exit();
}
}
#region Windows Form Designer generated code
/// <summary>
/// Required method for Designer support - do not modify
/// the contents of this method with the code editor.
/// </summary>
private void InitializeComponent()
{
lnklDeactivate = new System.Windows.Forms.LinkLabel();
lnklPurchase = new System.Windows.Forms.LinkLabel();
lnklUsage = new System.Windows.Forms.LinkLabel();
lnklRenew = new System.Windows.Forms.LinkLabel();
lblWantToHeading = new System.Windows.Forms.Label();
lblExpiryData = new System.Windows.Forms.Label();
lblLicenseData = new System.Windows.Forms.Label();
lblRegisteredToData = new System.Windows.Forms.Label();
lblProductVersionData = new System.Windows.Forms.Label();
lblProductNameData = new System.Windows.Forms.Label();
label2 = new System.Windows.Forms.Label();
lblLicenseID = new System.Windows.Forms.Label();
lblProductVersion = new System.Windows.Forms.Label();
lblProductName = new System.Windows.Forms.Label();
lblLicenseHeading = new System.Windows.Forms.Label();
lblRegisteredTo = new System.Windows.Forms.Label();
btnClose = new System.Windows.Forms.Button();
SuspendLayout();
// 
// lnklDeactivate
// 
lnklDeactivate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
lnklDeactivate.Location = new System.Drawing.Point(16, 280);
lnklDeactivate.Name = "lnklDeactivate";
lnklDeactivate.Size = new System.Drawing.Size(224, 24);
lnklDeactivate.TabIndex = 32;
lnklDeactivate.TabStop = true;
lnklDeactivate.Text = "4. Deactivate your Licence";
lnklDeactivate.LinkClicked += LnklDeactivate_LinkClicked;
// 
// lnklPurchase
// 
lnklPurchase.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
lnklPurchase.Location = new System.Drawing.Point(16, 256);
lnklPurchase.Name = "lnklPurchase";
lnklPurchase.Size = new System.Drawing.Size(224, 24);
lnklPurchase.TabIndex = 31;
lnklPurchase.TabStop = true;
lnklPurchase.Text = "3. Purchase Another Licence";
lnklPurchase.LinkClicked += LnklPurchase_LinkClicked;
// 
// lnklUsage
// 
lnklUsage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
lnklUsage.Location = new System.Drawing.Point(16, 232);
lnklUsage.Name = "lnklUsage";
lnklUsage.Size = new System.Drawing.Size(232, 24);
lnklUsage.TabIndex = 30;
lnklUsage.TabStop = true;
lnklUsage.Text = "2. Report on your Usage";
lnklUsage.LinkClicked += LnklUsage_LinkClicked;
// 
// lnklRenew
// 
lnklRenew.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
lnklRenew.Location = new System.Drawing.Point(16, 208);
lnklRenew.Name = "lnklRenew";
lnklRenew.Size = new System.Drawing.Size(232, 24);
lnklRenew.TabIndex = 29;
lnklRenew.TabStop = true;
lnklRenew.Text = "1. Renew Your Licence";
lnklRenew.LinkClicked += LnklRenew_LinkClicked;
// 
// lblWantToHeading
// 
lblWantToHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
lblWantToHeading.Location = new System.Drawing.Point(8, 176);
lblWantToHeading.Name = "lblWantToHeading";
lblWantToHeading.Size = new System.Drawing.Size(216, 24);
lblWantToHeading.TabIndex = 28;
lblWantToHeading.Text = "What would you like to do?";
// 
// lblExpiryData
// 
lblExpiryData.Location = new System.Drawing.Point(112, 144);
lblExpiryData.Name = "lblExpiryData";
lblExpiryData.Size = new System.Drawing.Size(288, 16);
lblExpiryData.TabIndex = 27;
// 
// lblLicenseData
// 
lblLicenseData.Location = new System.Drawing.Point(112, 120);
lblLicenseData.Name = "lblLicenseData";
lblLicenseData.Size = new System.Drawing.Size(288, 16);
lblLicenseData.TabIndex = 26;
// 
// lblRegisteredToData
// 
lblRegisteredToData.Location = new System.Drawing.Point(112, 96);
lblRegisteredToData.Name = "lblRegisteredToData";
lblRegisteredToData.Size = new System.Drawing.Size(288, 16);
lblRegisteredToData.TabIndex = 25;
// 
// lblProductVersionData
// 
lblProductVersionData.Location = new System.Drawing.Point(112, 72);
lblProductVersionData.Name = "lblProductVersionData";
lblProductVersionData.Size = new System.Drawing.Size(288, 16);
lblProductVersionData.TabIndex = 24;
// 
// lblProductNameData
// 
lblProductNameData.Location = new System.Drawing.Point(112, 48);
lblProductNameData.Name = "lblProductNameData";
lblProductNameData.Size = new System.Drawing.Size(288, 16);
lblProductNameData.TabIndex = 23;
// 
// label2
// 
label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
label2.Location = new System.Drawing.Point(8, 144);
label2.Name = "label2";
label2.Size = new System.Drawing.Size(80, 16);
label2.TabIndex = 22;
label2.Text = "Expiry Date:";
// 
// lblLicenseID
// 
lblLicenseID.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
lblLicenseID.Location = new System.Drawing.Point(8, 120);
lblLicenseID.Name = "lblLicenseID";
lblLicenseID.Size = new System.Drawing.Size(96, 16);
lblLicenseID.TabIndex = 21;
lblLicenseID.Text = "Your Licence ID: ";
// 
// lblProductVersion
// 
lblProductVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
lblProductVersion.Location = new System.Drawing.Point(8, 72);
lblProductVersion.Name = "lblProductVersion";
lblProductVersion.Size = new System.Drawing.Size(96, 16);
lblProductVersion.TabIndex = 19;
lblProductVersion.Text = "Product Version:";
// 
// lblProductName
// 
lblProductName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
lblProductName.Location = new System.Drawing.Point(8, 48);
lblProductName.Name = "lblProductName";
lblProductName.Size = new System.Drawing.Size(96, 16);
lblProductName.TabIndex = 18;
lblProductName.Text = "Product Name:";
// 
// lblLicenseHeading
// 
lblLicenseHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
lblLicenseHeading.Location = new System.Drawing.Point(8, 8);
lblLicenseHeading.Name = "lblLicenseHeading";
lblLicenseHeading.Size = new System.Drawing.Size(400, 24);
lblLicenseHeading.TabIndex = 17;
lblLicenseHeading.Text = "Your NEMTicker licence is currently configured as:";
// 
// lblRegisteredTo
// 
lblRegisteredTo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
lblRegisteredTo.Location = new System.Drawing.Point(8, 96);
lblRegisteredTo.Name = "lblRegisteredTo";
lblRegisteredTo.Size = new System.Drawing.Size(96, 16);
lblRegisteredTo.TabIndex = 20;
lblRegisteredTo.Text = "Registered To:";
// 
// btnClose
// 
btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
btnClose.Location = new System.Drawing.Point(320, 312);
btnClose.Name = "btnClose";
btnClose.TabIndex = 33;
btnClose.Text = "Close";
// 
// LicenceSettings
// 
AutoScaleBaseSize = new System.Drawing.Size(5, 13);
CancelButton = btnClose;
ClientSize = new System.Drawing.Size(408, 342);
Controls.Add(btnClose);
Controls.Add(lnklDeactivate);
Controls.Add(lnklPurchase);
Controls.Add(lnklUsage);
Controls.Add(lnklRenew);
Controls.Add(lblWantToHeading);
Controls.Add(lblExpiryData);
Controls.Add(lblLicenseData);
Controls.Add(lblRegisteredToData);
Controls.Add(lblProductVersionData);
Controls.Add(lblProductNameData);
Controls.Add(label2);
Controls.Add(lblLicenseID);
Controls.Add(lblProductVersion);
Controls.Add(lblProductName);
Controls.Add(lblLicenseHeading);
Controls.Add(lblRegisteredTo);
FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
MaximizeBox = false;
MinimizeBox = false;
Name = "LicenceSettings";
StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
Text = "LicenceSettings";
ResumeLayout(false);
}
#endregion
private Label lblWantToHeading;
private Label lblExpiryData;
private Label lblLicenseData;
private Label lblRegisteredToData;
private Label lblProductVersionData;
private Label lblProductNameData;
private Label label2;
private Label lblLicenseID;
private Label lblProductVersion;
private Label lblProductName;
private Label lblLicenseHeading;
private Label lblRegisteredTo;
private Button btnClose;
private LinkLabel lnklDeactivate;
private LinkLabel lnklPurchase;
private LinkLabel lnklUsage;
private LinkLabel lnklRenew;
private readonly Container components;
}
}
