/*
 * Shows one StatusField as a row with a description label, an editor chosen by field type, a
 * last-updated label and edit/up/down buttons. UpdateVariables pushes the field into the editors.
 * User changes write the field's Value and send it to the owner's UIClient through
 * RequestEditItem. The edit button works on a copy in a dialog, the arrows ask the owner to
 * reorder by Id, and a timer refreshes the relative time label.
 */
namespace StatusBoard
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Text;
	using System.Windows.Forms;

	public class StatusFieldControl : UserControl
	{
		public const int				STATUS_FIELD_CONTROL_HEIGHT = 28;
		/// <summary>
		/// Set while UpdateVariables fills the editors, so change events raised by setting Checked
		/// or SelectedIndex return early instead of sending the field back as an edit.
		/// </summary>
		private bool					m_bIgnoreEvents = false;
		private object					m_zLockObject = new object();
		private ToolTip					m_zToolTip = new ToolTip();
		/// <summary>
		/// Owner of this row; supplies the UIClient for add and edit requests and reorders rows in
		/// AdjustControlIndex.
		/// </summary>
		private StatusClientControl		m_zStatusClientControl;
		private System.Windows.Forms.Timer
										m_zUpdateTimeTimer = new System.Windows.Forms.Timer();
		private StatusField				m_zStatusField;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TextBox txtValue;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Button btnUp;
		private System.Windows.Forms.Button btnDown;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.ComboBox comboValue;
		private System.Windows.Forms.CheckBox checkValue;
		private System.Windows.Forms.Label lblDateTime;

		private delegate void NoParameterDelegate();

		// Don't let anyone make one of these without a field and a client control
		private StatusFieldControl()
		{
		}

		public StatusFieldControl(StatusField zField, StatusClientControl zControl)
		{
			InitializeComponent();
			btnUp.Image = global::StatusBoard.Properties.Resources.btnUp;
			btnDown.Image = global::StatusBoard.Properties.Resources.btnDown;
			btnEdit.Image = global::StatusBoard.Properties.Resources.btnEdit;

			m_zStatusClientControl = zControl;

			// Must be set before UpdateVariables, which reads it.
			StatusField = zField;
			UpdateVariables();

			m_zUpdateTimeTimer.Tick += new EventHandler(m_zUpdateTimeTimer_Tick);
			m_zUpdateTimeTimer.Interval = 65000;		// Roughly every minute
			m_zUpdateTimeTimer.Enabled = false;
			m_zUpdateTimeTimer.Enabled = true;

			m_zToolTip.AutoPopDelay = 5000;
			m_zToolTip.InitialDelay = 750;
			m_zToolTip.ReshowDelay = 500;
			m_zToolTip.SetToolTip(btnEdit, "Edit Status Field");
			m_zToolTip.SetToolTip(btnUp, "Move Status Field Up");
			m_zToolTip.SetToolTip(btnDown, "Move Status Field Down");
		}

		public StatusField StatusField
		{
			get
			{
				return m_zStatusField;
			}
			set
			{
				m_zStatusField = value;
			}
		}

		/// <summary>
		/// Updates the member variables to reflect the control's contents.
		/// </summary>
		public void UpdateVariables()
		{
			if (true == InvokeRequired)
			{
				// Invoke reruns this on the UI thread and waits for it, so other threads may call
				// it.
				Invoke(new NoParameterDelegate(UpdateVariables));
				return;
			}

			// Raised on the UI thread only, so a user's change handled there is never dropped.
			m_bIgnoreEvents = true;

			lock (m_zLockObject)
			{
				UpdateDateTime();

				lblDescription.Text = StatusField.Description;

				switch (StatusField.Type)
				{
					case FieldType.CheckBox:
						checkValue.Visible = true;
						checkValue.Text = string.Empty;
						comboValue.Visible = false;
						txtValue.Visible = false;

						// A checkbox needs exactly two options, checked meaning Options[0] and
						// unchecked Options[1]; with any other count, or none, the box is left
						// unchanged apart from its text being cleared.
						if (null != StatusField.Options && 2 == StatusField.Options.Length)
						{
							// Example: Options {"On","Off"} with Value "On" checks the box
							// labelled On; any other Value, such as "True", unchecks it and shows
							// Off.
							checkValue.Checked = StatusField.Value.Equals(StatusField.Options[0]);
							checkValue.Text = checkValue.Checked ? StatusField.Options[0] : StatusField.Options[1];
						}

						break;

					case FieldType.PullDownList:
						checkValue.Visible = false;
						comboValue.Visible = true;
						txtValue.Visible = false;

						comboValue.Items.Clear();
						int nSelectedIndex = -1;

						foreach (string sOption in StatusField.Options ?? new string[0])
						{
							comboValue.Items.Add(sOption);
							if (sOption.Equals(StatusField.Value))
							{
								// A later match overwrites an earlier one, so Options
								// {"A","B","A"} with Value "A" selects index 2.
								nSelectedIndex = comboValue.Items.Count - 1;
							}
						}

						comboValue.DropDownStyle = ComboBoxStyle.DropDownList;

						// With no match the first option is shown, but since events are ignored
						// here StatusField.Value is not changed to it.
						if (-1 != nSelectedIndex)
						{
							comboValue.SelectedIndex = nSelectedIndex;
						}
						else if (0 < comboValue.Items.Count)
						{
							// Just pick the first one
							comboValue.SelectedIndex = 0;
						}

						break;

					case FieldType.ComboBox:
						checkValue.Visible = false;
						comboValue.Visible = true;
						txtValue.Visible = false;

						comboValue.Items.Clear();
						foreach (string sOption in StatusField.Options ?? new string[0])
						{
							comboValue.Items.Add(sOption);
						}

						// DropDown style allows typed values not in the list, so Value is set as
						// text rather than matched to an item.
						comboValue.DropDownStyle = ComboBoxStyle.DropDown;
						comboValue.Text = StatusField.Value;

						break;

					case FieldType.TextBox:
						checkValue.Visible = false;
						comboValue.Visible = false;
						txtValue.Visible = true;

						txtValue.Text = StatusField.Value;
						break;
				}
			}

			m_bIgnoreEvents = false;
		}

		/// <summary>
		/// Also wired to comboValue's KeyPress; only Enter commits, taking the sender's text, and
		/// m_bIgnoreEvents is not checked.
		/// </summary>
		public void txtValue_KeyPress(object sender, KeyPressEventArgs e)
		{
			if ('\r' == e.KeyChar)
			{
				lock (m_zLockObject)
				{
					StatusField.Value = ((Control)sender).Text;
				}

				m_zStatusClientControl.UIClient.RequestEditItem(StatusField);
			}
		}

		public void comboValue_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_bIgnoreEvents == true)
			{
					return;
			}

			lock (m_zLockObject)
			{
				StatusField.Value = comboValue.Text;
			}

			m_zStatusClientControl.UIClient.RequestEditItem(StatusField);
		}

		public void checkValue_CheckedChanged(object sender, EventArgs e)
		{
			if (m_bIgnoreEvents == true)
			{
					return;
			}

			lock (m_zLockObject)
			{
				if (null != StatusField.Options && 2 == StatusField.Options.Length)
				{
					// With another option count Value stays as is, yet the edit request below
					// still goes out.
					StatusField.Value = checkValue.Checked ? StatusField.Options[0] : StatusField.Options[1];
				}
			}

			m_zStatusClientControl.UIClient.RequestEditItem(StatusField);
		}

		public void btnEdit_Click(object sender, EventArgs e)
		{
			// Editing a copy leaves the shown field untouched if the dialog is cancelled.
			StatusField statusField = m_zStatusField.DeepCopy();
			StatusFieldEditor editForm = StatusFieldEditor.Instance(statusField, true);
			if (DialogResult.OK == editForm.ShowDialog(this.m_zStatusClientControl))
			{
				if (editForm.WasAddPressed == true)
				{
					// The edited copy goes out as a new item while this row keeps its own field.
					m_zStatusClientControl.UIClient.RequestAddItem(statusField);
				}
				else
				{
					m_zStatusField = statusField;

					UpdateVariables();
					m_zStatusClientControl.UIClient.RequestEditItem(statusField);
				}
			}
		}

		public void btnUpDown_Click(object sender, EventArgs e)
		{
			// Both arrows share this handler; the second argument is true only for btnUp.
			m_zStatusClientControl.AdjustControlIndex(StatusField.Id, sender == this.btnUp, true);
		}

		private void m_zUpdateTimeTimer_Tick(object sender, EventArgs e)
		{
			// Only the relative form changes with time, so absolute text is not redrawn.
			if (true == ClientInfoSet.Instance.ShowUpdatedAsTimeSince)
			{
				lock (m_zLockObject)
				{
					UpdateDateTime();
				}
			}
		}

		public void ShutdownLastUpdatedTimer()
		{
			if (null != m_zUpdateTimeTimer)
			{
				m_zUpdateTimeTimer.Enabled = false;
			}
		}

		private void UpdateDateTime()
		{
			DateTime zDateTime = TimeZone.CurrentTimeZone.ToLocalTime(m_zStatusField.LastUpdated);

			if (true == ClientInfoSet.Instance.ShowUpdatedAsTimeSince)
			{
				TimeSpan zTimeFromNow = (DateTime.Now - zDateTime);

				StringBuilder sbTimeSince = new StringBuilder();
				if (0 < zTimeFromNow.Days)
				{
					sbTimeSince.Append(zTimeFromNow.Days + " days ");
				}

				// Days appear only from one full day on, always as "days": 1 day 2 hours 1 minute
				// gives "1 days 2 hours 1 minute ago", 5 minutes gives "0 hours 5 minutes ago".
				sbTimeSince.Append(zTimeFromNow.Hours + (1 == zTimeFromNow.Hours ? " hour " : " hours ")
					+ zTimeFromNow.Minutes + (1 == zTimeFromNow.Minutes ? " minute " : " minutes ") + "ago");
				lblDateTime.Text = sbTimeSince.ToString();
			}
			else
			{
				// hh is the 12-hour clock and the format has no AM/PM marker.
				lblDateTime.Text = "Updated: " + zDateTime.ToString("hh:mm MM/dd/yy");
			}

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
		/// The text box, combo box and checkbox sit at the same spot, 149,4; UpdateVariables shows
		/// just one, and the row height is STATUS_FIELD_CONTROL_HEIGHT.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtValue = new System.Windows.Forms.TextBox();
			this.btnEdit = new System.Windows.Forms.Button();
			this.btnUp = new System.Windows.Forms.Button();
			this.btnDown = new System.Windows.Forms.Button();
			this.lblDescription = new System.Windows.Forms.Label();
			this.comboValue = new System.Windows.Forms.ComboBox();
			this.checkValue = new System.Windows.Forms.CheckBox();
			this.lblDateTime = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// txtValue
			// 
			this.txtValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.txtValue.Location = new System.Drawing.Point(149, 4);
			this.txtValue.Name = "txtValue";
			this.txtValue.Size = new System.Drawing.Size(302, 20);
			this.txtValue.TabIndex = 0;
			this.txtValue.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtValue_KeyPress);
			// 
			// btnEdit
			// 
			this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnEdit.Location = new System.Drawing.Point(601, 4);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(24, 20);
			this.btnEdit.TabIndex = 1;
			this.btnEdit.TabStop = false;
			this.btnEdit.UseVisualStyleBackColor = true;
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// btnUp
			// 
			this.btnUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnUp.Location = new System.Drawing.Point(631, 4);
			this.btnUp.Name = "btnUp";
			this.btnUp.Size = new System.Drawing.Size(12, 9);
			this.btnUp.TabIndex = 2;
			this.btnUp.TabStop = false;
			this.btnUp.UseVisualStyleBackColor = true;
			this.btnUp.Click += new System.EventHandler(this.btnUpDown_Click);
			// 
			// btnDown
			// 
			this.btnDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDown.Location = new System.Drawing.Point(631, 15);
			this.btnDown.Name = "btnDown";
			this.btnDown.Size = new System.Drawing.Size(12, 9);
			this.btnDown.TabIndex = 3;
			this.btnDown.TabStop = false;
			this.btnDown.UseVisualStyleBackColor = true;
			this.btnDown.Click += new System.EventHandler(this.btnUpDown_Click);
			// 
			// lblDescription
			// 
			this.lblDescription.Location = new System.Drawing.Point(4, 4);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(139, 20);
			this.lblDescription.TabIndex = 4;
			this.lblDescription.Text = "Description";
			this.lblDescription.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// comboValue
			// 
			this.comboValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.comboValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboValue.FormattingEnabled = true;
			this.comboValue.Location = new System.Drawing.Point(149, 4);
			this.comboValue.Name = "comboValue";
			this.comboValue.Size = new System.Drawing.Size(302, 21);
			this.comboValue.TabIndex = 5;
			this.comboValue.SelectedIndexChanged += new System.EventHandler(this.comboValue_SelectedIndexChanged);
			this.comboValue.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtValue_KeyPress);
			// 
			// checkValue
			// 
			this.checkValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.checkValue.Location = new System.Drawing.Point(149, 4);
			this.checkValue.Name = "checkValue";
			this.checkValue.Size = new System.Drawing.Size(302, 20);
			this.checkValue.TabIndex = 6;
			this.checkValue.Text = "Value";
			this.checkValue.UseVisualStyleBackColor = true;
			this.checkValue.CheckedChanged += new System.EventHandler(this.checkValue_CheckedChanged);
			// 
			// lblDateTime
			// 
			this.lblDateTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblDateTime.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.lblDateTime.Location = new System.Drawing.Point(457, 4);
			this.lblDateTime.Name = "lblDateTime";
			this.lblDateTime.Size = new System.Drawing.Size(138, 20);
			this.lblDateTime.TabIndex = 8;
			this.lblDateTime.Text = "Updated: 04:53 04-11-2011";
			this.lblDateTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// StatusFieldControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lblDateTime);
			this.Controls.Add(this.checkValue);
			this.Controls.Add(this.comboValue);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.btnDown);
			this.Controls.Add(this.btnUp);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.txtValue);
			this.Name = "StatusFieldControl";
			this.Size = new System.Drawing.Size(650, STATUS_FIELD_CONTROL_HEIGHT);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
