/*
 * Builds a settings dialog for one encoding: on load, Fill walks the encoding's Params and stacks
 * a labelled text box, drop-down list, check box or numeric box for each param into a scrolling
 * panel, seeded from the BarcodeEncoding's stored fields or the param's default. Each editor keeps
 * its Param in Tag and marks the form modified when changed. When the form closes with OK, Save
 * reads each tagged editor back, converts it to the param's type and writes only values that
 * differ from the current ones; Modified then tells the caller whether anything was written.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using Alnotor.DataCollection;
using Alnotor.Warehouse;
using Alnotor.Warehouse.Compact;

namespace Alnotor.BS
{
	public class EditDecoderForm : Form
	{
		Encoding encoding;
		BarcodeEncoding setting;
		Panel editPanel;
		Button okButton;
		Button cancelButton;
		Label label1;
		/// <summary>
		/// First editor created, focused after Fill so input starts at the top field.
		/// </summary>
		Control firstFocus = null;
		bool modified = false;

		/// <summary>
		/// Y position for the next editor in editPanel; each field adds its label height and its
		/// control height plus a 2-pixel gap.
		/// </summary>
		int currentHeight = 2;
		private System.ComponentModel.IContainer components = null;

		public EditDecoderForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fill reads encoding and setting, so this constructor must be used before the form loads.
		/// </summary>
		public EditDecoderForm(Encoding enc, BarcodeEncoding be)
			: this()
		{
			encoding = enc;
			setting = be;

			this.Text = encoding.Name;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			WindowState = FormWindowState.Maximized;
			TopMost = true;

			Fill();

			if (firstFocus != null)
				firstFocus.Focus();
		}

		public bool Modified
        {
			get { return modified; }
        }

		/// <summary>
		/// Params whose type maps to none of string, bool or int get no editor and so are never
		/// saved.
		/// </summary>
		private void Fill()
		{
			foreach (Param p in encoding.Parameters)
			{
				if (p.NetType == typeof(string))
				{
					string val = setting.GetField(p.Id) as string;

					if (val == null)
						val = p.Default;
					// A param with listed Values becomes a drop-down list; otherwise it gets free
					// text.
					if (p.Values.Count > 0)
						CreateComboBox(p, val);
					else
						CreateTextBox(p, val);
				}
				else
					if (p.NetType == typeof(bool))
					{
						bool val = true;
						// A missing field, or one that fails to convert, falls back to
						// DefaultBool.
						if (setting.GetField(p.Id) != null)
						{
							try
							{
								val = (Boolean)Convertion.Convert(setting.GetField(p.Id), typeof(Boolean));
							}
							catch
							{
								val = p.DefaultBool;
							}
						}
						else
							val = p.DefaultBool;
						CreateCheckBox(p, val);
					}
					else
						if (p.NetType == typeof(int))
						{
							int val = 0;
							// As with bool, a missing or unconvertible field falls back to the
							// param's default, converted to int.
							if (setting.GetField(p.Id) != null)
							{
								try
								{
									val = (int)Convertion.Convert(setting.GetField(p.Id), typeof(int));
								}
								catch
								{
									val = (int)p.DefaultObj;
								}
							}
							else
								val = (int)p.DefaultObj;

							CreateNumericBox(p, val);
						}
			}
			// Once the fields are taller than 200 pixels, a blank control is appended below them
			// to extend the panel's scroll area by 100 pixels; Save skips it because it has no
			// Tag.
			if (currentHeight > 200)
			{
				Control cn = new Control();
				cn.BackColor = System.Drawing.Color.White;
				cn.Location = new Point(2, currentHeight);
				cn.Width = editPanel.Width - 24;
				cn.Height = 100;
				cn.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
				editPanel.Controls.Add(cn);
			}
		}

		private void CreateNumericBox(Param p, int val)
		{
			Label lb = new Label();
			lb.Text = p.Name + ":";
			lb.Location = new Point(2, currentHeight);
			lb.Width = editPanel.Width - 4;
			lb.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			editPanel.Controls.Add(lb);
			currentHeight += lb.Height;

			NumericUpDown nud = new NumericUpDown();
			// Tag links the editor to its Param so Save can read it back.
			nud.Tag = p;
			nud.Minimum = p.MinValue;
			nud.Maximum = p.MaxValue;
			nud.Value = val;
			nud.Increment = 1;
			nud.Location = new Point(2, currentHeight);
			nud.Width = editPanel.Width - 24;
			nud.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			nud.ValueChanged += new EventHandler(nud_ValueChanged);
			editPanel.Controls.Add(nud);

			currentHeight += 2 + nud.Height;

			if (firstFocus == null)
				firstFocus = nud;
		}

		void nud_ValueChanged(object sender, EventArgs e)
		{
			modified = true;
		}

		private void CreateComboBox(Param p, string val)
		{
			Label lb = new Label();
			lb.Text = p.Name + ":";
			lb.Location = new Point(2, currentHeight);
			lb.Width = editPanel.Width - 4;
			lb.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			editPanel.Controls.Add(lb);
			currentHeight += lb.Height;

			ComboBox c = new ComboBox();
			c.Tag = p;
			c.DropDownStyle = ComboBoxStyle.DropDownList;
			foreach (Value v in p.Values)
				c.Items.Add(v);
			// Selects the Value whose Id equals the stored string; if none matches, the first
			// Value is used, which exists because Fill only calls this when Values is non-empty.
			Value valItem = null;
			foreach (Value v in p.Values)
				if (v.Id == val)
				{
					valItem = v;
					break;
				}
			if (valItem == null)
				valItem = p.Values[0];
			c.SelectedItem = valItem;
			c.Location = new Point(2, currentHeight);
			c.Width = editPanel.Width - 24;
			c.Height = 100;
			c.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			c.SelectedIndexChanged += new EventHandler(cb_SelectedIndexChanged);
			editPanel.Controls.Add(c);

			currentHeight += 2 + c.Height;

			if (firstFocus == null)
				firstFocus = c;
		}

		void cb_SelectedIndexChanged(object sender, EventArgs e)
		{
			modified = true;
		}

		private void CreateTextBox(Param p, string val)
		{
			Label lb = new Label();
			lb.Text = p.Name + ":";
			lb.Location = new Point(2, currentHeight);
			lb.Width = editPanel.Width - 4;
			lb.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			editPanel.Controls.Add(lb);
			currentHeight += lb.Height;

			TextBox tb = new TextBox();
			tb.Tag = p;
			tb.Text = (val == null ? "" : val);
			tb.Location = new Point(2, currentHeight);
			tb.Width = editPanel.Width - 24;
			tb.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			tb.TextChanged += new EventHandler(tb_TextChanged);
			tb.Validating += new System.ComponentModel.CancelEventHandler(tb_Validating);
			editPanel.Controls.Add(tb);

			currentHeight += 2 + tb.Height;

			if (firstFocus == null)
				firstFocus = tb;
		}

		private void tb_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		void tb_TextChanged(object sender, EventArgs e)
		{
			modified = true;
		}

		private void CreateCheckBox(Param p, bool val)
		{
			CheckBox chB = new CheckBox();
			chB.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			chB.Checked = val;
			chB.Tag = p;
			chB.Text = p.Name;		
			chB.Location = new Point(2, currentHeight);
			chB.Width = editPanel.Width - 4;
			chB.CheckStateChanged += new EventHandler(chB_CheckStateChanged);
			editPanel.Controls.Add(chB);

			currentHeight += 2 + chB.Height;

			if (firstFocus == null)
				firstFocus = chB;
		}

		void chB_CheckStateChanged(object sender, EventArgs e)
		{
			modified = true;
		}

		/// <summary>
		/// Returns the stored field converted to the param's type, or the param's default when the
		/// field is missing or conversion throws; Save compares against this to skip unchanged
		/// values.
		/// </summary>
		public object GetValue(Param p)
		{
			if (setting.GetField(p.Id) != null)
			{
				try
				{
					return Convertion.Convert(setting.GetField(p.Id), p.NetType);
				}
				catch
				{
					return p.DefaultObj;
				}
			}
			else
				return p.DefaultObj;
		}

		private void Save()
		{
			// Nothing is written unless a change handler fired; modified is then reset to whether
			// any field was actually written.
			if (!modified) return;
			bool m = false;
			foreach (Control c in editPanel.Controls)
			{
				if (c.Tag == null) continue;
				Param p = c.Tag as Param;
				if (p == null) continue;
				object valFromControl = GetValueFromControl(c);
				// Drop-down items are Value objects, so their Id is what gets stored.
				if (valFromControl is Value)
					valFromControl = (valFromControl as Value).Id;
				// If conversion throws, the raw control value is kept and still compared and
				// stored.
				try
				{
					valFromControl = Convertion.Convert(valFromControl, p.NetType);
				}
				catch { }
				if (valFromControl == null) continue;
				object curVal = GetValue(p);
				// Fields whose edited value equals the current one are left untouched, so Modified
				// ends false if every edit was reverted.
				if (valFromControl.Equals(curVal)) continue;
				setting.SetField(p.Id, valFromControl);
				m = true;
			}
			modified = m;
		}

		private object GetValueFromControl(Control c)
		{
			if (c is CheckBox)
				return (c as CheckBox).Checked;
			if (c is TextBox)
				return (c as TextBox).Text;
			if (c is ComboBox)
				return (c as ComboBox).SelectedItem;
			if (c is NumericUpDown)
				return (c as NumericUpDown).Value;
			return null;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		protected override void OnClosed(EventArgs e)
		{
			// Saving happens only on close with OK, so Cancel, Escape or any other close discards
			// edits.
			if (DialogResult == DialogResult.OK)
				Save();

			base.OnClosed(e);
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// KeyPreview is on, so Escape cancels from any focused control.
		/// </summary>
		private void EditDecoderForm_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Return on a focused button picks its result, as a click would.
		/// </summary>
		private void cancelButton_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
				DialogResult = DialogResult.Cancel;
		}

		private void okButton_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
				DialogResult = DialogResult.OK;
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            this.editPanel = new System.Windows.Forms.Panel();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // editPanel
            // 
            this.editPanel.Anchor = (System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.editPanel.AutoScroll = true;
            this.editPanel.BackColor = System.Drawing.SystemColors.Window;
            this.editPanel.Location = new System.Drawing.Point(0, 29);
            this.editPanel.Name = "editPanel";
            this.editPanel.Size = new System.Drawing.Size(638, 397);
            // 
            // okButton
            // 
            this.okButton.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.okButton.Location = new System.Drawing.Point(488, 431);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(71, 20);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "Ок";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            this.okButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.okButton_KeyDown);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.cancelButton.Location = new System.Drawing.Point(564, 431);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(72, 20);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Отмена";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            this.cancelButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cancelButton_KeyDown);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 20);
            this.label1.Text = "Настройки:";
            // 
            // EditDecoderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(638, 455);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.editPanel);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditDecoderForm";
            this.Text = "Кодировка";
            this.TopMost = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.EditDecoderForm_KeyDown);
            this.ResumeLayout(false);
		}

		#endregion
	}
}
