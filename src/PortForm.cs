/*
 * Dialog for entering the serial port name. It starts with Config.portName, or "COM1" when that is
 * empty. On closing, the text is stored back unless the cancel menu item was used. Input is
 * enabled while the form is open and disabled when it closes, and errors from either call are
 * ignored.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PocketTopo {
	/// <summary>COM port selection</summary>
	public class PortForm : System.Windows.Forms.Form {
		/// <summary>
		/// Set only by the cancel menu item; otherwise every close saves the text.
		/// </summary>
		private bool canceled = false;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.TextBox textBox;
		private System.Windows.Forms.MenuItem menuCancel;
		private System.Windows.Forms.Label label;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public PortForm() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			textBox.Text = Config.portName == "" ? "COM1" : Config.portName;

			try {
				Input.Enable();
			} catch {
			}
		}

		private void menuCancel_Click(object sender, System.EventArgs e) {
			canceled = true;
			Close();
		}
		
		private void PortForm_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			if (!canceled) {
				Config.portName = textBox.Text;
			}
			
			try {
				Input.Disable();
			} catch {
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuCancel = new System.Windows.Forms.MenuItem();
			this.textBox = new System.Windows.Forms.TextBox();
			this.label = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuCancel);
			// 
			// menuCancel
			// 
			resources.ApplyResources(this.menuCancel, "menuCancel");
			this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
			// 
			// textBox
			// 
			resources.ApplyResources(this.textBox, "textBox");
			this.textBox.Name = "textBox";
			// 
			// label
			// 
			resources.ApplyResources(this.label, "label");
			this.label.Name = "label";
			// 
			// PortForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.label);
			this.Controls.Add(this.textBox);
			this.Menu = this.mainMenu1;
			this.Name = "PortForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PortForm_Closing);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
