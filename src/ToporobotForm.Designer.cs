namespace PocketTopo
{
	partial class ToporobotForm
	{
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuCancel;
		private System.Windows.Forms.NumericUpDown numericCode;
		private System.Windows.Forms.Label labelCode;
		private System.Windows.Forms.Label labelTrip;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.NumericUpDown numericTrip;
		private System.Windows.Forms.CheckBox checkBoxAutoDecl;
		private System.Windows.Forms.CheckBox checkBoxGuidelines;
		private System.Windows.Forms.MenuItem menuSave;
		private System.Windows.Forms.CheckBox checkBoxAdd;
		private System.Windows.Forms.CheckBox checkBoxManDecl;
		internal System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.CheckBox checkBoxVertical;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToporobotForm));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuSave = new System.Windows.Forms.MenuItem();
			this.menuCancel = new System.Windows.Forms.MenuItem();
			this.numericCode = new System.Windows.Forms.NumericUpDown();
			this.labelCode = new System.Windows.Forms.Label();
			this.labelTrip = new System.Windows.Forms.Label();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.numericTrip = new System.Windows.Forms.NumericUpDown();
			this.checkBoxAutoDecl = new System.Windows.Forms.CheckBox();
			this.checkBoxGuidelines = new System.Windows.Forms.CheckBox();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.checkBoxAdd = new System.Windows.Forms.CheckBox();
			this.checkBoxManDecl = new System.Windows.Forms.CheckBox();
			this.checkBoxVertical = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			//
			// mainMenu
			//
			this.mainMenu.MenuItems.Add(this.menuSave);
			this.mainMenu.MenuItems.Add(this.menuCancel);
			//
			// menuSave
			//
			resources.ApplyResources(this.menuSave, "menuSave");
			this.menuSave.Click += new System.EventHandler(this.menuSave_Click);
			//
			// menuCancel
			//
			resources.ApplyResources(this.menuCancel, "menuCancel");
			this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
			//
			// numericCode
			//
			resources.ApplyResources(this.numericCode, "numericCode");
			this.numericCode.Maximum = new decimal(new int[] {
			100000,
			0,
			0,
			0});
			this.numericCode.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.numericCode.Name = "numericCode";
			this.numericCode.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			//
			// labelCode
			//
			resources.ApplyResources(this.labelCode, "labelCode");
			this.labelCode.Name = "labelCode";
			//
			// labelTrip
			//
			resources.ApplyResources(this.labelTrip, "labelTrip");
			this.labelTrip.Name = "labelTrip";
			//
			// saveFileDialog
			//
			resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
			//
			// numericTrip
			//
			resources.ApplyResources(this.numericTrip, "numericTrip");
			this.numericTrip.Maximum = new decimal(new int[] {
			100000,
			0,
			0,
			0});
			this.numericTrip.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.numericTrip.Name = "numericTrip";
			this.numericTrip.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			//
			// checkBoxAutoDecl
			//
			resources.ApplyResources(this.checkBoxAutoDecl, "checkBoxAutoDecl");
			this.checkBoxAutoDecl.Name = "checkBoxAutoDecl";
			//
			// checkBoxGuidelines
			//
			resources.ApplyResources(this.checkBoxGuidelines, "checkBoxGuidelines");
			this.checkBoxGuidelines.Checked = true;
			this.checkBoxGuidelines.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxGuidelines.Name = "checkBoxGuidelines";
			//
			// openFileDialog
			//
			resources.ApplyResources(this.openFileDialog, "openFileDialog");
			//
			// checkBoxAdd
			//
			resources.ApplyResources(this.checkBoxAdd, "checkBoxAdd");
			this.checkBoxAdd.Name = "checkBoxAdd";
			this.checkBoxAdd.CheckStateChanged += new System.EventHandler(this.checkBoxAdd_CheckStateChanged);
			//
			// checkBoxManDecl
			//
			resources.ApplyResources(this.checkBoxManDecl, "checkBoxManDecl");
			this.checkBoxManDecl.Name = "checkBoxManDecl";
			//
			// checkBoxVertical
			//
			resources.ApplyResources(this.checkBoxVertical, "checkBoxVertical");
			this.checkBoxVertical.Name = "checkBoxVertical";
			//
			// ToporobotForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.checkBoxVertical);
			this.Controls.Add(this.checkBoxManDecl);
			this.Controls.Add(this.checkBoxGuidelines);
			this.Controls.Add(this.checkBoxAdd);
			this.Controls.Add(this.checkBoxAutoDecl);
			this.Controls.Add(this.numericTrip);
			this.Controls.Add(this.numericCode);
			this.Controls.Add(this.labelTrip);
			this.Controls.Add(this.labelCode);
			this.Menu = this.mainMenu;
			this.Name = "ToporobotForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form_Closing);
			this.ResumeLayout(false);
		}
	}
}
