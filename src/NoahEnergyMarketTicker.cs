/*
 * An options dialog for the ticker with two settings. The first is a transparency slider, two-way
 * bound to the parent form's Transparency property. The second is a grid over the plugin config's
 * Scale table, where the start and end values of existing rows can be edited. The constructor
 * builds the controls, binds the slider and hooks its change handler, then stores the config and
 * passes its Scale table to SetScales. OK and Cancel only set the dialog result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data;
using lornelix.Plugins.Display;

namespace lornelix.NEMTicker {
    public class OptionsForm : System.Windows.Forms.Form {

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.TrackBar trackBar_Transparency;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label_TransparencyPercent;
        private System.Windows.Forms.DataGrid dataGrid1;
        private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn2;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private readonly System.ComponentModel.Container components;
        private int _Transparency;
        #region Properties

        public int Transparency {
            get { return this._Transparency; }
            set { this._Transparency = value; }
        }
        #endregion
        /// <summary>
        /// Grid edits change this config's Scale table directly, because the grid edits through
        /// that table's own view.
        /// </summary>
        public lornelix.Plugins.Display.DisplayPluginConfig Config;

        public OptionsForm(NEMTickerForm parent, lornelix.Plugins.Display.DisplayPluginConfig config) {

            InitializeComponent();

            // link the opacity slider value to the parent form property.
            trackBar_Transparency.DataBindings.Add("Value",parent,"Transparency");
            trackBar_Transparency.ValueChanged+=new EventHandler(TrackBar_Transparency_ValueChanged);
            
            // set up the colour scale
            Config=config;
            // The config must not be null, since its Scale table is read here straight away.
            SetScales(Config.Scale);
            }

        public void SetScales(DisplayPluginConfig.ScaleDataTable scales) {

            dataGrid1.DataSource = scales;
            // The grid reaches the table through its default DataView from the CurrencyManager, so
            // the add and delete limits must be set on that view. The cast works only when the
            // source is a DataTable.
            CurrencyManager cm = (CurrencyManager)this.BindingContext[dataGrid1.DataSource, dataGrid1.DataMember];
            DataView dv = (DataView)cm.List;
            // Rows can be edited but not added or deleted, and Id is read-only, so the set of
            // named scales stays fixed.
            dv.AllowNew = false;
            dv.AllowDelete = false;
            dv.AllowEdit = true;
        }

        /// <summary>
            /// Clean up any resources being used.
            /// </summary>
            protected override void Dispose( bool disposing )
            {
                if( disposing )
                {
                    if(components != null)
                    {
                        components.Dispose();
                    }
                }
                base.Dispose( disposing );
            }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            panel1 = new Panel();
            button_Cancel = new Button();
            button_OK = new Button();
            trackBar_Transparency = new TrackBar();
            label1 = new Label();
            label_TransparencyPercent = new Label();
            dataGrid1 = new DataGrid();
            dataGridTableStyle1 = new DataGridTableStyle();
            dataGridTextBoxColumn1 = new DataGridTextBoxColumn();
            dataGridTextBoxColumn2 = new DataGridTextBoxColumn();
            dataGridTextBoxColumn3 = new DataGridTextBoxColumn();
            groupBox1 = new GroupBox();
            groupBox2 = new GroupBox();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)trackBar_Transparency).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dataGrid1).BeginInit();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.Controls.Add(button_Cancel);
            panel1.Controls.Add(button_OK);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new Point(0, 182);
            panel1.Name = "panel1";
            panel1.Size = new Size(336, 40);
            panel1.TabIndex = 0;
            // 
            // button_Cancel
            // 
            button_Cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button_Cancel.DialogResult = DialogResult.Cancel;
            button_Cancel.FlatStyle = FlatStyle.System;
            button_Cancel.Location = new Point(264, 8);
            button_Cancel.Name = "button_Cancel";
            button_Cancel.Size = new Size(64, 24);
            button_Cancel.TabIndex = 0;
            button_Cancel.Text = "Cancel";
            // 
            // button_OK
            // 
            button_OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button_OK.DialogResult = DialogResult.OK;
            button_OK.FlatStyle = FlatStyle.System;
            button_OK.Location = new Point(184, 8);
            button_OK.Name = "button_OK";
            button_OK.Size = new Size(64, 24);
            button_OK.TabIndex = 0;
            button_OK.Text = "OK";
            // 
            // trackBar_Transparency
            // 
            trackBar_Transparency.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            trackBar_Transparency.Location = new Point(8, 24);
            trackBar_Transparency.Maximum = 100;
            trackBar_Transparency.Name = "trackBar_Transparency";
            trackBar_Transparency.Size = new Size(304, 45);
            trackBar_Transparency.TabIndex = 1;
            trackBar_Transparency.TickFrequency = 5;
            // 
            // label1
            // 
            label1.Location = new Point(16, 8);
            label1.Name = "label1";
            label1.Size = new Size(72, 16);
            label1.TabIndex = 2;
            label1.Text = "Tranparency";
            // 
            // label_TransparencyPercent
            // 
            label_TransparencyPercent.Location = new Point(88, 8);
            label_TransparencyPercent.Name = "label_TransparencyPercent";
            label_TransparencyPercent.Size = new Size(48, 16);
            label_TransparencyPercent.TabIndex = 3;
            // 
            // dataGrid1
            // 
            dataGrid1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGrid1.CaptionBackColor = SystemColors.Control;
            dataGrid1.CaptionVisible = false;
            dataGrid1.DataMember = "";
            dataGrid1.HeaderForeColor = SystemColors.ControlText;
            dataGrid1.Location = new Point(8, 16);
            dataGrid1.Name = "dataGrid1";
            dataGrid1.PreferredColumnWidth = 100;
            dataGrid1.RowHeadersVisible = false;
            dataGrid1.Size = new Size(300, 72);
            dataGrid1.TabIndex = 4;
            dataGrid1.TableStyles.AddRange(new DataGridTableStyle[] {
            dataGridTableStyle1});
            // 
            // dataGridTableStyle1
            // 
            dataGridTableStyle1.DataGrid = dataGrid1;
            dataGridTableStyle1.GridColumnStyles.AddRange(new DataGridColumnStyle[] {
            dataGridTextBoxColumn1,
            dataGridTextBoxColumn2,
            dataGridTextBoxColumn3});
            dataGridTableStyle1.HeaderForeColor = SystemColors.ControlText;
            dataGridTableStyle1.MappingName = "Scale";
            dataGridTableStyle1.PreferredColumnWidth = 100;
            dataGridTableStyle1.RowHeadersVisible = false;
            // 
            // dataGridTextBoxColumn1
            // 
            dataGridTextBoxColumn1.Format = "";
            dataGridTextBoxColumn1.FormatInfo = null;
            dataGridTextBoxColumn1.HeaderText = "Scale Name";
            dataGridTextBoxColumn1.MappingName = "Id";
            dataGridTextBoxColumn1.ReadOnly = true;
            dataGridTextBoxColumn1.Width = 120;
            // 
            // dataGridTextBoxColumn2
            // 
            dataGridTextBoxColumn2.Format = "";
            dataGridTextBoxColumn2.FormatInfo = null;
            dataGridTextBoxColumn2.HeaderText = "Start Value (Blue)";
            dataGridTextBoxColumn2.MappingName = "Start";
            dataGridTextBoxColumn2.Width = 90;
            // 
            // dataGridTextBoxColumn3
            // 
            dataGridTextBoxColumn3.Format = "";
            dataGridTextBoxColumn3.FormatInfo = null;
            dataGridTextBoxColumn3.HeaderText = "End Value (Red)";
            dataGridTextBoxColumn3.MappingName = "End";
            dataGridTextBoxColumn3.Width = 90;
            // 
            // groupBox1
            // 
            groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(label_TransparencyPercent);
            groupBox1.Controls.Add(trackBar_Transparency);
            groupBox1.Location = new Point(8, 0);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(320, 72);
            groupBox1.TabIndex = 5;
            groupBox1.TabStop = false;
            // 
            // groupBox2
            // 
            groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            groupBox2.Controls.Add(dataGrid1);
            groupBox2.Location = new Point(8, 80);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(320, 96);
            groupBox2.TabIndex = 6;
            groupBox2.TabStop = false;
            groupBox2.Text = "Colour Scale";
            // 
            // OptionsForm
            // 
            AutoScaleBaseSize = new Size(5, 13);
            ClientSize = new Size(336, 222);
            Controls.Add(groupBox2);
            Controls.Add(groupBox1);
            Controls.Add(panel1);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            MinimumSize = new Size(344, 248);
            Name = "OptionsForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Options";
            panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)trackBar_Transparency).EndInit();
            ((System.ComponentModel.ISupportInitialize)dataGrid1).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Runs on every slider change. For example, a value of 40 shows "40 %". EndCurrentEdit
        /// pushes the value to the parent's Transparency at once.
        /// </summary>
        private void TrackBar_Transparency_ValueChanged(object sender, EventArgs e) {
            this.label_TransparencyPercent.Text = this.trackBar_Transparency.Value.ToString()+" %";
            this.trackBar_Transparency.DataBindings["Value"].BindingManagerBase.EndCurrentEdit();
        }
    }

    /// <summary>
    /// Minimal takes the value 1 by implicit increment.
    /// </summary>
    public enum NEMTickerMode {

        Standard = 0,
        Minimal
    }
}
