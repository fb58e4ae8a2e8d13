/*
 * Shows a modal dialog filled from one StatusField and, on OK or Add, writes the cleaned-up inputs
 * back into that same object. Instance builds the dialog. The caller shows it, checks for an OK
 * result, and reads WasAddPressed to learn whether the edited field should be stored as a new one
 * or replace the original. Cancel closes the dialog without touching the field.
 */
namespace StatusBoard
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;

	/// <summary>
	/// Edits one StatusField: description, type, options (one a line) and value. OK and Add write
	/// the dialog into the field it was given.
	/// </summary>
	public class StatusFieldEditor : Form
	{
		private StatusField m_zStatusField;

		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.TextBox txtDescription;
		private System.Windows.Forms.Label lblType;
		private System.Windows.Forms.ComboBox comboType;
		private System.Windows.Forms.Label lblOptions;
		private System.Windows.Forms.TextBox txtOptions;
		private System.Windows.Forms.Label lblValue;
		private System.Windows.Forms.TextBox txtValue;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnCancel;

		/// <summary>
		/// True only when the Add button closed the dialog; both buttons run btnOK_Click.
		/// </summary>
		public bool WasAddPressed { get; private set; }

		private StatusFieldEditor(StatusField zField, bool bShowAdd)
		{
			InitializeComponent();
			m_zStatusField = zField;
			btnAdd.Visible = bShowAdd;

			comboType.Items.AddRange(new object[] { FieldType.CheckBox, FieldType.PullDownList, FieldType.ComboBox, FieldType.TextBox });
			comboType.SelectedItem = zField.Type;
			txtDescription.Text = zField.Description;
			txtOptions.Lines = (null != zField.Options) ? zField.Options : new string[0];
			txtValue.Text = zField.Value;
		}

		/// <param name="bShowAdd">true shows Add, which stores the edited field as a new one</param>
		public static StatusFieldEditor Instance(StatusField zField, bool bShowAdd)
		{
			return new StatusFieldEditor(zField, bShowAdd);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Each options line is trimmed and blank lines are dropped, so the lines " On ", ""
			// and "Off" become the two options "On" and "Off".
			List<string> listOptions = new List<string>();
			foreach (string sLine in txtOptions.Lines)
			{
				if (0 < sLine.Trim().Length)
				{
					listOptions.Add(sLine.Trim());
				}
			}

			FieldType eType = (FieldType)comboType.SelectedItem;
			// Returning without setting DialogResult keeps the dialog open and the field
			// unchanged, so the user can correct the options.
			if (FieldType.CheckBox == eType && 2 != listOptions.Count)
			{
				MessageBox.Show(this, "A check box takes two options: its checked text, then its unchecked text.", "Options", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			m_zStatusField.Description = txtDescription.Text;
			m_zStatusField.Type = eType;
			// A new array: the field may share the old one with the row on screen.
			m_zStatusField.Options = listOptions.ToArray();
			m_zStatusField.Value = txtValue.Text;

			WasAddPressed = (sender == btnAdd);
			DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			this.lblDescription = new System.Windows.Forms.Label();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.lblType = new System.Windows.Forms.Label();
			this.comboType = new System.Windows.Forms.ComboBox();
			this.lblOptions = new System.Windows.Forms.Label();
			this.txtOptions = new System.Windows.Forms.TextBox();
			this.lblValue = new System.Windows.Forms.Label();
			this.txtValue = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblDescription
			// 
			this.lblDescription.Location = new System.Drawing.Point(8, 8);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(80, 20);
			this.lblDescription.Text = "Description:";
			this.lblDescription.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(94, 8);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(270, 20);
			this.txtDescription.TabIndex = 0;
			// 
			// lblType
			// 
			this.lblType.Location = new System.Drawing.Point(8, 34);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(80, 20);
			this.lblType.Text = "Type:";
			this.lblType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// comboType
			// 
			this.comboType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboType.Location = new System.Drawing.Point(94, 34);
			this.comboType.Name = "comboType";
			this.comboType.Size = new System.Drawing.Size(270, 21);
			this.comboType.TabIndex = 1;
			// 
			// lblOptions
			// 
			this.lblOptions.Location = new System.Drawing.Point(8, 61);
			this.lblOptions.Name = "lblOptions";
			this.lblOptions.Size = new System.Drawing.Size(80, 20);
			this.lblOptions.Text = "Options:";
			this.lblOptions.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtOptions
			// 
			this.txtOptions.AcceptsReturn = true;
			this.txtOptions.Location = new System.Drawing.Point(94, 61);
			this.txtOptions.Multiline = true;
			this.txtOptions.Name = "txtOptions";
			this.txtOptions.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtOptions.Size = new System.Drawing.Size(270, 90);
			this.txtOptions.TabIndex = 2;
			// 
			// lblValue
			// 
			this.lblValue.Location = new System.Drawing.Point(8, 157);
			this.lblValue.Name = "lblValue";
			this.lblValue.Size = new System.Drawing.Size(80, 20);
			this.lblValue.Text = "Value:";
			this.lblValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtValue
			// 
			this.txtValue.Location = new System.Drawing.Point(94, 157);
			this.txtValue.Name = "txtValue";
			this.txtValue.Size = new System.Drawing.Size(270, 20);
			this.txtValue.TabIndex = 3;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(127, 187);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.Location = new System.Drawing.Point(208, 187);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(75, 23);
			this.btnAdd.TabIndex = 5;
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(289, 187);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			// 
			// StatusFieldEditor
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(372, 218);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.comboType);
			this.Controls.Add(this.lblOptions);
			this.Controls.Add(this.txtOptions);
			this.Controls.Add(this.lblValue);
			this.Controls.Add(this.txtValue);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StatusFieldEditor";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Status Field";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
