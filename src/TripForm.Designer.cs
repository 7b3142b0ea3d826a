namespace PocketTopo
{
	partial class TripForm
	{
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuNew;
		private System.Windows.Forms.TextBox textDecl;
		private System.Windows.Forms.TextBox textNextId;
		private System.Windows.Forms.Label labelDecl;
		private System.Windows.Forms.Label labelNextId;
		private System.Windows.Forms.DateTimePicker dateTimePicker;
		private System.Windows.Forms.Label labelDate;
		private System.Windows.Forms.TextBox textComment;
		private System.Windows.Forms.MenuItem menuCancel;
		private System.Windows.Forms.CheckBox checkBoxAuto;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TripForm));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuCancel = new System.Windows.Forms.MenuItem();
			this.menuNew = new System.Windows.Forms.MenuItem();
			this.textDecl = new System.Windows.Forms.TextBox();
			this.textNextId = new System.Windows.Forms.TextBox();
			this.labelDecl = new System.Windows.Forms.Label();
			this.labelNextId = new System.Windows.Forms.Label();
			this.dateTimePicker = new System.Windows.Forms.DateTimePicker();
			this.labelDate = new System.Windows.Forms.Label();
			this.textComment = new System.Windows.Forms.TextBox();
			this.checkBoxAuto = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			//
			// mainMenu
			//
			this.mainMenu.MenuItems.Add(this.menuCancel);
			this.mainMenu.MenuItems.Add(this.menuNew);
			//
			// menuCancel
			//
			resources.ApplyResources(this.menuCancel, "menuCancel");
			this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
			//
			// menuNew
			//
			resources.ApplyResources(this.menuNew, "menuNew");
			this.menuNew.Click += new System.EventHandler(this.menuNew_Click);
			//
			// textDecl
			//
			resources.ApplyResources(this.textDecl, "textDecl");
			this.textDecl.Name = "textDecl";
			//
			// textNextId
			//
			resources.ApplyResources(this.textNextId, "textNextId");
			this.textNextId.Name = "textNextId";
			//
			// labelDecl
			//
			resources.ApplyResources(this.labelDecl, "labelDecl");
			this.labelDecl.Name = "labelDecl";
			//
			// labelNextId
			//
			resources.ApplyResources(this.labelNextId, "labelNextId");
			this.labelNextId.Name = "labelNextId";
			//
			// dateTimePicker
			//
			this.dateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			resources.ApplyResources(this.dateTimePicker, "dateTimePicker");
			this.dateTimePicker.Name = "dateTimePicker";
			this.dateTimePicker.Value = new System.DateTime(2008, 1, 1, 0, 0, 0, 0);
			this.dateTimePicker.ValueChanged += new System.EventHandler(this.CheckDecl);
			//
			// labelDate
			//
			resources.ApplyResources(this.labelDate, "labelDate");
			this.labelDate.Name = "labelDate";
			//
			// textComment
			//
			resources.ApplyResources(this.textComment, "textComment");
			this.textComment.Name = "textComment";
			//
			// checkBoxAuto
			//
			resources.ApplyResources(this.checkBoxAuto, "checkBoxAuto");
			this.checkBoxAuto.Name = "checkBoxAuto";
			this.checkBoxAuto.CheckStateChanged += new System.EventHandler(this.CheckDecl);
			//
			// TripForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.checkBoxAuto);
			this.Controls.Add(this.dateTimePicker);
			this.Controls.Add(this.textNextId);
			this.Controls.Add(this.textDecl);
			this.Controls.Add(this.labelDate);
			this.Controls.Add(this.labelDecl);
			this.Controls.Add(this.labelNextId);
			this.Controls.Add(this.textComment);
			this.Menu = this.mainMenu;
			this.Name = "TripForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form_Closing);
			this.ResumeLayout(false);
		}
	}
}
