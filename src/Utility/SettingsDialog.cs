/*
 * Shows the side, course source and Zoom/Offset read from the ini file, with P, CRSP and 50 where
 * they are absent. OK writes all three back and closes. Cancel closes through CancelButton without
 * writing.
 */
using System;
using System.Windows.Forms;

namespace Utility {
    /// <summary>
    /// "User Interface...": the side (P/C), the course source (CRSP/OBS1/OBS2) and the Zoom/Offset
    /// value, saved in the instrument's ini file under the keys the instrument reads. OK saves,
    /// Cancel doesn't.
    /// </summary>
    public sealed class SettingsDialog : Form {
        private System.Windows.Forms.Label sideLabel;
        private System.Windows.Forms.ComboBox sideComboBox;
        private System.Windows.Forms.Label sourceLabel;
        private System.Windows.Forms.ComboBox sourceComboBox;
        private System.Windows.Forms.Label offsetLabel;
        private System.Windows.Forms.NumericUpDown offsetUpDown;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;

        public SettingsDialog() {
            InitializeComponent();

            sideComboBox.SelectedItem = IniFiles.ReadInstrumentIni("Side", "P") ?? "P";
            sourceComboBox.SelectedItem = IniFiles.ReadInstrumentIni("Side", "Source") ?? "CRSP";
            // A stored Offset that isn't a number makes decimal.Parse throw. One outside the 1 to
            // 360 range set in InitializeComponent makes Value throw. Either way the constructor
            // fails.
            offsetUpDown.Value = decimal.Parse(IniFiles.ReadInstrumentIni("Zoom", "Offset") ?? "50");
        }

        private void Ok_Click(object sender, EventArgs e) {
            // Each write rereads and rewrites the whole file, so saving makes three full passes.
            IniFiles.WriteInstrumentIni("Side", "P", (string)sideComboBox.SelectedItem);
            IniFiles.WriteInstrumentIni("Side", "Source", (string)sourceComboBox.SelectedItem);
            IniFiles.WriteInstrumentIni("Zoom", "Offset", offsetUpDown.Value.ToString());
            Close();
        }

        private void InitializeComponent() {
            this.sideLabel = new System.Windows.Forms.Label();
            this.sideComboBox = new System.Windows.Forms.ComboBox();
            this.sourceLabel = new System.Windows.Forms.Label();
            this.sourceComboBox = new System.Windows.Forms.ComboBox();
            this.offsetLabel = new System.Windows.Forms.Label();
            this.offsetUpDown = new System.Windows.Forms.NumericUpDown();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.offsetUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // sideLabel, sideComboBox
            // 
            this.sideLabel.Location = new System.Drawing.Point(12, 15);
            this.sideLabel.Size = new System.Drawing.Size(90, 20);
            this.sideLabel.Text = "Side";
            this.sideComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sideComboBox.Items.AddRange(new object[] {"P", "C"});
            this.sideComboBox.Location = new System.Drawing.Point(110, 12);
            this.sideComboBox.Name = "sideComboBox";
            this.sideComboBox.Size = new System.Drawing.Size(100, 21);
            // 
            // sourceLabel, sourceComboBox
            // 
            this.sourceLabel.Location = new System.Drawing.Point(12, 45);
            this.sourceLabel.Size = new System.Drawing.Size(90, 20);
            this.sourceLabel.Text = "Course source";
            this.sourceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sourceComboBox.Items.AddRange(new object[] {"CRSP", "OBS1", "OBS2"});
            this.sourceComboBox.Location = new System.Drawing.Point(110, 42);
            this.sourceComboBox.Name = "sourceComboBox";
            this.sourceComboBox.Size = new System.Drawing.Size(100, 21);
            // 
            // offsetLabel, offsetUpDown
            // 
            this.offsetLabel.Location = new System.Drawing.Point(12, 75);
            this.offsetLabel.Size = new System.Drawing.Size(90, 20);
            this.offsetLabel.Text = "Zoom/Offset";
            this.offsetUpDown.Location = new System.Drawing.Point(110, 72);
            this.offsetUpDown.Maximum = new decimal(360);
            this.offsetUpDown.Minimum = new decimal(1);
            this.offsetUpDown.Name = "offsetUpDown";
            this.offsetUpDown.Size = new System.Drawing.Size(100, 20);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(54, 110);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.Ok_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(135, 110);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.Text = "Cancel";
            // 
            // SettingsDialog
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(222, 145);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.sideLabel, this.sideComboBox, this.sourceLabel, this.sourceComboBox,
            this.offsetLabel, this.offsetUpDown, this.okButton, this.cancelButton});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "User Interface";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.offsetUpDown)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
