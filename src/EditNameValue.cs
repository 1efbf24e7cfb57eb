/*
 * A modal dialog for entering or editing one name/value pair, titled as an environment variable.
 * The caller fills it with SetDataAndConfig before showing it and reads it with GetNameValue after
 * an OK result. Each edit clears the error provider, shows a tip for the edited box, and enables
 * OK only when the name is non-blank and neither field contains '='. OK re-checks the inputs and
 * keeps the dialog open while they are invalid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LorbeVan.CLProfiler
{
    public class EditNameValue : System.Windows.Forms.Form
    {
        /// <summary>
        /// Owns the error provider, so disposing it in Dispose releases the provider too.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.TextBox valueTextBox;
        private System.Windows.Forms.Label valueLabel;
        private System.Windows.Forms.Button okayButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.ErrorProvider errProviderOfNameValue;


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// OK starts disabled. A TextBox raises TextChanged when its Text is set to a different
        /// value, so prefilled valid data from SetDataAndConfig enables OK through the handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.nameLabel = new System.Windows.Forms.Label();
            this.valueTextBox = new System.Windows.Forms.TextBox();
            this.valueLabel = new System.Windows.Forms.Label();
            this.okayButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.errProviderOfNameValue = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errProviderOfNameValue)).BeginInit();
            this.SuspendLayout();
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new System.Drawing.Point(124, 27);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(198, 20);
            this.nameTextBox.TabIndex = 3;
            this.nameTextBox.TextChanged += new System.EventHandler(this.NameTextBox_TextChanged);
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new System.Drawing.Point(12, 29);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(77, 13);
            this.nameLabel.TabIndex = 2;
            this.nameLabel.Text = "Variable name:";
            // 
            // valueTextBox
            // 
            this.valueTextBox.Location = new System.Drawing.Point(124, 58);
            this.valueTextBox.Name = "valueTextBox";
            this.valueTextBox.Size = new System.Drawing.Size(198, 20);
            this.valueTextBox.TabIndex = 5;
            this.valueTextBox.TextChanged += new System.EventHandler(this.ValueTextBox_TextChanged);
            // 
            // valueLabel
            // 
            this.valueLabel.AutoSize = true;
            this.valueLabel.Location = new System.Drawing.Point(12, 60);
            this.valueLabel.Name = "valueLabel";
            this.valueLabel.Size = new System.Drawing.Size(77, 13);
            this.valueLabel.TabIndex = 4;
            this.valueLabel.Text = "Variable value:";
            // 
            // okayButton
            // 
            this.okayButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okayButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okayButton.Enabled = false;
            this.okayButton.Location = new System.Drawing.Point(169, 85);
            this.okayButton.Name = "okayButton";
            this.okayButton.Size = new System.Drawing.Size(75, 23);
            this.okayButton.TabIndex = 6;
            this.okayButton.Text = "OK";
            this.okayButton.UseVisualStyleBackColor = true;
            this.okayButton.Click += new System.EventHandler(this.OkayButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(247, 85);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 7;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // errProviderOfNameValue
            // 
            this.errProviderOfNameValue.ContainerControl = this;
            this.errProviderOfNameValue.RightToLeft = true;
            // 
            // EditNameValue
            // 
            this.AcceptButton = this.okayButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(348, 114);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okayButton);
            this.Controls.Add(this.valueTextBox);
            this.Controls.Add(this.valueLabel);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.nameLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "EditNameValue";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.EditNameValue_Load);
            ((System.ComponentModel.ISupportInitialize)(this.errProviderOfNameValue)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public EditNameValue()
        {
            InitializeComponent();
        }

        public void GetNameValue(out string name, out string value)
        {
            // The text is returned as typed; the name is not trimmed, even though validation trims
            // it.
            name = this.nameTextBox.Text.ToString();
            value = this.valueTextBox.Text.ToString();
        }

        public void SetDataAndConfig(string name, string value, bool openInAddMode)
        {
            this.nameTextBox.Text = name;
            this.valueTextBox.Text = value;
            // Passing false locks the name so only the value can change. It also picks the "Edit"
            // title in EditNameValue_Load, so this must be called before the form loads.
            this.nameTextBox.Enabled = openInAddMode;
        }

        private void EditNameValue_Load(object sender, System.EventArgs e)
        {
            if (nameTextBox.Enabled)
                this.Text = "Add";
            else
                this.Text = "Edit";

            this.Text += " " + "Environment Variable";
        }

        private void OkayButton_Click(object sender, System.EventArgs e)
        {
            if (!InputsAreValid(true))
            {
                // The button's DialogResult is OK, so it is reset to None here; that keeps the
                // modal dialog open on invalid input.
                DialogResult = DialogResult.None;
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }

        private bool InputsAreValid(bool showMsg)
        {
            // The && short-circuits, so the value is only checked when the name is valid, and
            // value errors are never shown from here.
            return (NameIsValid(showMsg) && ValueIsValid(false));
        }

        private bool NameIsValid(bool showMsg)
        {
            bool isValid = true;
            int eqPos = -1;
            // A name of only spaces counts as empty, but the '=' test below looks at the untrimmed
            // text.
            if(string.IsNullOrEmpty(nameTextBox.Text.ToString().Trim()))
            {
                isValid = false;
                if (showMsg)
                {
                    DisplayMessageTip("Enter variable name", nameTextBox);
                    nameTextBox.Focus();
                }
            }
            else if (-1 != (eqPos = this.nameTextBox.Text.ToString().IndexOf("=")))
            {
                isValid = false;
                if (showMsg)
                {
                    DisplayMessageTip("Name cannot contain \"=\"", nameTextBox);
                    nameTextBox.Focus();
                    // The selection covers the run of '=' starting at the first one. For "A==B",
                    // eqPos is 1, the loop stops at index 3, and 2 characters are selected.
                    nameTextBox.SelectionStart = eqPos;
                    string tmpStr = nameTextBox.Text.ToString();
                    int tmpPos = eqPos;
                    for (; tmpPos < nameTextBox.Text.ToString().Length; ++tmpPos)
                    {
                        char tmpCh = tmpStr[tmpPos];
                        if (!tmpCh.Equals('='))
                        {
                            break;
                        }
                    }
                    nameTextBox.SelectionLength = tmpPos - eqPos;
                }
            }
            return isValid;
        }

        private bool ValueIsValid(bool showMsg)
        {
            bool isValid = true;
            int eqPos = -1;
            // An empty value is accepted; only '=' makes it invalid.
            if (-1 != (eqPos = this.valueTextBox.Text.ToString().IndexOf("=")))
            {
                isValid = false;
                if (showMsg)
                {
                    DisplayMessageTip("Value cannot contain \"=\"", valueTextBox);
                    valueTextBox.Focus();
                    valueTextBox.SelectionStart = eqPos;
                    string tmpStr = valueTextBox.Text.ToString();
                    int tmpPos = eqPos;
                    for (; tmpPos < valueTextBox.Text.ToString().Length; ++tmpPos)
                    {
                        char tmpCh = tmpStr[tmpPos];
                        if (!tmpCh.Equals('='))
                        {
                            break;
                        }
                    }
                    valueTextBox.SelectionLength = tmpPos - eqPos;
                }
            }
            return isValid;
        }

        private void DisplayMessageTip(string msg, System.Windows.Forms.Control field)
        {
            this.errProviderOfNameValue.SetError(field, msg);
        }

        private void NameTextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Clearing removes tips from both boxes, so only the box being edited shows an error
            // after this.
            this.errProviderOfNameValue.Clear();
            NameIsValid(true);
            okayButton.Enabled = InputsAreValid(false);
        }

        private void ValueTextBox_TextChanged(object sender, System.EventArgs e)
        {
            this.errProviderOfNameValue.Clear();
            ValueIsValid(true);
            okayButton.Enabled = InputsAreValid(false);
        }
    }
}
