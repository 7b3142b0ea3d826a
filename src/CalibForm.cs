/*
 * Shows calibration entries in a grid that is read-only apart from click toggles, and runs the
 * calibration workflow from its menus. It saves and loads the table as a binary file, exports it
 * as text, and sends start, stop, read and write commands to the device through Link. The
 * constructor hands the form's BindingSource and status bar to Calibrate and subscribes to Link's
 * progress event. A device read is asynchronous: menuRead_Click allocates readData, and
 * ShowProgress passes it to Calibrate.ReadDevice when the link reports completion. Commands that
 * would start a new table first go through SaveDialog, so unsaved changes can be saved.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace PocketTopo {
	class CalibForm : Form {
		private System.Windows.Forms.MainMenu calibMenu;
		private System.Windows.Forms.MenuItem menuMenu;
		private System.Windows.Forms.DataGrid dataGrid;
		private System.Windows.Forms.MenuItem menuOpen;
		private System.Windows.Forms.MenuItem menuSave;
		private System.Windows.Forms.MenuItem menuExport;
		private System.Windows.Forms.MenuItem menuNew;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.SaveFileDialog txtFileDialog;
		private System.Windows.Forms.BindingSource database;
		private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn2;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn3;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn4;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn5;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn6;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn7;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn8;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn9;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn10;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn11;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn12;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn13;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn14;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn15;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn16;
		private System.Windows.Forms.MenuItem menuBT;
		private System.Windows.Forms.MenuItem menuSep1;
		private System.Windows.Forms.MenuItem menuConnect;
		private System.Windows.Forms.MenuItem menuDisconn;
		private System.Windows.Forms.MenuItem menuAuto;
		private System.Windows.Forms.MenuItem menuSep2;
		private System.Windows.Forms.MenuItem menuStart;
		private System.Windows.Forms.MenuItem menuStop;
		private System.Windows.Forms.MenuItem menuUpdate;
		// The empty list that the grid shows while the table has no rows (BindGrid).
		private BindingSource noEntries = new BindingSource( typeof( CalibEntry ), "" );
		private System.Windows.Forms.Label connFailed;
		private System.Windows.Forms.Label inProgress;
		private System.Windows.Forms.MenuItem menuEvaluate;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.MenuItem menuRead;
		private System.Windows.Forms.MenuItem menuSep3;
		private System.Windows.Forms.MenuItem menuCoeff;
		private System.Windows.Forms.MenuItem menuInitial;

		MainForm	mainForm;
		/// <summary>
		/// Buffer for a pending coefficient read. It stays non-null only between menuRead_Click and
		/// the next completion or failure reported to ShowProgress.
		/// </summary>
		byte[]		readData;

		private IContainer components = null;
		protected override void Dispose( bool disposing ) {
			if( disposing && ( components != null ) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalibForm));
			this.calibMenu = new System.Windows.Forms.MainMenu();
			this.menuMenu = new System.Windows.Forms.MenuItem();
			this.menuBT = new System.Windows.Forms.MenuItem();
			this.menuConnect = new System.Windows.Forms.MenuItem();
			this.menuDisconn = new System.Windows.Forms.MenuItem();
			this.menuAuto = new System.Windows.Forms.MenuItem();
			this.menuSep1 = new System.Windows.Forms.MenuItem();
			this.menuNew = new System.Windows.Forms.MenuItem();
			this.menuOpen = new System.Windows.Forms.MenuItem();
			this.menuSave = new System.Windows.Forms.MenuItem();
			this.menuExport = new System.Windows.Forms.MenuItem();
			this.menuSep2 = new System.Windows.Forms.MenuItem();
			this.menuStart = new System.Windows.Forms.MenuItem();
			this.menuStop = new System.Windows.Forms.MenuItem();
			this.menuUpdate = new System.Windows.Forms.MenuItem();
			this.menuSep3 = new System.Windows.Forms.MenuItem();
			this.menuCoeff = new System.Windows.Forms.MenuItem();
			this.menuInitial = new System.Windows.Forms.MenuItem();
			this.menuRead = new System.Windows.Forms.MenuItem();
			this.menuEvaluate = new System.Windows.Forms.MenuItem();
			this.database = new System.Windows.Forms.BindingSource(this.components);
			this.dataGrid = new System.Windows.Forms.DataGrid();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
			this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn15 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn14 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn11 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn12 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn13 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn2 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn3 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn4 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn5 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn6 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn7 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn8 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn9 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn10 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn16 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.txtFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.connFailed = new System.Windows.Forms.Label();
			this.inProgress = new System.Windows.Forms.Label();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.panel = new System.Windows.Forms.Panel();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// calibMenu
			// 
			this.calibMenu.MenuItems.Add( this.menuMenu );
			this.calibMenu.MenuItems.Add( this.menuEvaluate );
			// 
			// menuMenu
			// 
			this.menuMenu.MenuItems.Add( this.menuBT );
			this.menuMenu.MenuItems.Add( this.menuSep1 );
			this.menuMenu.MenuItems.Add( this.menuNew );
			this.menuMenu.MenuItems.Add( this.menuOpen );
			this.menuMenu.MenuItems.Add( this.menuSave );
			this.menuMenu.MenuItems.Add( this.menuExport );
			this.menuMenu.MenuItems.Add( this.menuSep2 );
			this.menuMenu.MenuItems.Add( this.menuStart );
			this.menuMenu.MenuItems.Add( this.menuStop );
			this.menuMenu.MenuItems.Add( this.menuUpdate );
			this.menuMenu.MenuItems.Add( this.menuSep3 );
			this.menuMenu.MenuItems.Add( this.menuCoeff );
			resources.ApplyResources( this.menuMenu, "menuMenu" );
			this.menuMenu.Popup += new System.EventHandler( this.menuMenu_Popup );
			// 
			// menuBT
			// 
			this.menuBT.MenuItems.Add( this.menuConnect );
			this.menuBT.MenuItems.Add( this.menuDisconn );
			this.menuBT.MenuItems.Add( this.menuAuto );
			resources.ApplyResources( this.menuBT, "menuBT" );
			// 
			// menuConnect
			// 
			resources.ApplyResources( this.menuConnect, "menuConnect" );
			this.menuConnect.Click += new System.EventHandler( this.menuConnect_Click );
			// 
			// menuDisconn
			// 
			resources.ApplyResources( this.menuDisconn, "menuDisconn" );
			this.menuDisconn.Click += new System.EventHandler( this.menuDisconn_Click );
			// 
			// menuAuto
			// 
			resources.ApplyResources( this.menuAuto, "menuAuto" );
			this.menuAuto.Click += new System.EventHandler( this.menuAuto_Click );
			// 
			// menuSep1
			// 
			resources.ApplyResources( this.menuSep1, "menuSep1" );
			// 
			// menuNew
			// 
			resources.ApplyResources( this.menuNew, "menuNew" );
			this.menuNew.Click += new System.EventHandler( this.menuNew_Click );
			// 
			// menuOpen
			// 
			resources.ApplyResources( this.menuOpen, "menuOpen" );
			this.menuOpen.Click += new System.EventHandler( this.menuOpen_Click );
			// 
			// menuSave
			// 
			resources.ApplyResources( this.menuSave, "menuSave" );
			this.menuSave.Click += new System.EventHandler( this.menuSave_Click );
			// 
			// menuExport
			// 
			resources.ApplyResources( this.menuExport, "menuExport" );
			this.menuExport.Click += new System.EventHandler( this.menuExpText_Click );
			// 
			// menuSep2
			// 
			resources.ApplyResources( this.menuSep2, "menuSep2" );
			// 
			// menuStart
			// 
			resources.ApplyResources( this.menuStart, "menuStart" );
			this.menuStart.Click += new System.EventHandler( this.menuStart_Click );
			// 
			// menuStop
			// 
			resources.ApplyResources( this.menuStop, "menuStop" );
			this.menuStop.Click += new System.EventHandler( this.menuStop_Click );
			// 
			// menuUpdate
			// 
			resources.ApplyResources( this.menuUpdate, "menuUpdate" );
			this.menuUpdate.Click += new System.EventHandler( this.menuUpdate_Click );
			// 
			// menuSep3
			// 
			resources.ApplyResources( this.menuSep3, "menuSep3" );
			// 
			// menuCoeff
			// 
			this.menuCoeff.MenuItems.Add( this.menuInitial );
			this.menuCoeff.MenuItems.Add( this.menuRead );
			resources.ApplyResources( this.menuCoeff, "menuCoeff" );
			// 
			// menuInitial
			// 
			resources.ApplyResources( this.menuInitial, "menuInitial" );
			this.menuInitial.Click += new System.EventHandler( this.menuInitial_Click );
			// 
			// menuRead
			// 
			resources.ApplyResources( this.menuRead, "menuRead" );
			this.menuRead.Click += new System.EventHandler( this.menuRead_Click );
			// 
			// menuEvaluate
			// 
			resources.ApplyResources( this.menuEvaluate, "menuEvaluate" );
			this.menuEvaluate.Click += new System.EventHandler( this.menuEvaluate_Click );
			// 
			// database
			// 
			this.database.DataSource = typeof(PocketTopo.CalibEntry);
			// 
			// dataGrid
			// 
			this.dataGrid.BackgroundColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 128 ) ) ) ), ( (int)( ( (byte)( 128 ) ) ) ), ( (int)( ( (byte)( 128 ) ) ) ) );
			this.dataGrid.ContextMenu = this.contextMenu;
			this.dataGrid.DataSource = this.database;
			resources.ApplyResources( this.dataGrid, "dataGrid" );
			this.dataGrid.Name = "dataGrid";
			this.dataGrid.RowHeadersVisible = false;
			this.dataGrid.TableStyles.Add( this.dataGridTableStyle1 );
			this.dataGrid.TabStop = false;
			this.dataGrid.DoubleClick += new System.EventHandler( this.dataGrid_Click );
			this.dataGrid.CurrentCellChanged += new System.EventHandler( this.dataGrid_CurrentCellChanged );
			this.dataGrid.Click += new System.EventHandler( this.dataGrid_Click );
			// 
			// dataGridTableStyle1
			// 
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn1 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn15 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn14 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn11 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn12 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn13 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn2 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn3 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn4 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn5 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn6 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn7 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn8 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn9 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn10 );
			this.dataGridTableStyle1.GridColumnStyles.Add( this.dataGridTextBoxColumn16 );
			this.dataGridTableStyle1.MappingName = "CalibEntry";
			// 
			// dataGridTextBoxColumn1
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn1, "dataGridTextBoxColumn1" );
			// 
			// dataGridTextBoxColumn15
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn15, "dataGridTextBoxColumn15" );
			// 
			// dataGridTextBoxColumn14
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn14, "dataGridTextBoxColumn14" );
			// 
			// dataGridTextBoxColumn11
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn11, "dataGridTextBoxColumn11" );
			// 
			// dataGridTextBoxColumn12
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn12, "dataGridTextBoxColumn12" );
			// 
			// dataGridTextBoxColumn13
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn13, "dataGridTextBoxColumn13" );
			// 
			// dataGridTextBoxColumn2
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn2, "dataGridTextBoxColumn2" );
			// 
			// dataGridTextBoxColumn3
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn3, "dataGridTextBoxColumn3" );
			// 
			// dataGridTextBoxColumn4
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn4, "dataGridTextBoxColumn4" );
			// 
			// dataGridTextBoxColumn5
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn5, "dataGridTextBoxColumn5" );
			// 
			// dataGridTextBoxColumn6
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn6, "dataGridTextBoxColumn6" );
			// 
			// dataGridTextBoxColumn7
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn7, "dataGridTextBoxColumn7" );
			// 
			// dataGridTextBoxColumn8
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn8, "dataGridTextBoxColumn8" );
			// 
			// dataGridTextBoxColumn9
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn9, "dataGridTextBoxColumn9" );
			// 
			// dataGridTextBoxColumn10
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn10, "dataGridTextBoxColumn10" );
			// 
			// dataGridTextBoxColumn16
			// 
			resources.ApplyResources( this.dataGridTextBoxColumn16, "dataGridTextBoxColumn16" );
			// 
			// openFileDialog
			// 
			resources.ApplyResources( this.openFileDialog, "openFileDialog" );
			// 
			// saveFileDialog
			// 
			resources.ApplyResources( this.saveFileDialog, "saveFileDialog" );
			// 
			// txtFileDialog
			// 
			resources.ApplyResources( this.txtFileDialog, "txtFileDialog" );
			// 
			// connFailed
			// 
			resources.ApplyResources( this.connFailed, "connFailed" );
			this.connFailed.Name = "connFailed";
			// 
			// inProgress
			// 
			resources.ApplyResources( this.inProgress, "inProgress" );
			this.inProgress.Name = "inProgress";
			// 
			// statusBar
			// 
			resources.ApplyResources( this.statusBar, "statusBar" );
			this.statusBar.Name = "statusBar";
			// 
			// panel
			// 
			this.panel.Controls.Add( this.dataGrid );
			resources.ApplyResources( this.panel, "panel" );
			this.panel.Name = "panel";
			// 
			// CalibForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			resources.ApplyResources( this, "$this" );
			this.Controls.Add( this.panel );
			this.Controls.Add( this.statusBar );
			this.Controls.Add( this.connFailed );
			this.Controls.Add( this.inProgress );
			this.Menu = this.calibMenu;
			this.Name = "CalibForm";
			this.Deactivate += new System.EventHandler( this.CalibForm_Deactivate );
			this.Activated += new System.EventHandler( this.CalibForm_Activated );
			this.panel.ResumeLayout( false );
			this.ResumeLayout( false );
		}
#endregion


		/// <summary>
		/// InitializeComponent must run first, because CheckFramework and BindGrid use the grid,
		/// its table style and the binding source it creates. Calibrate's static fields then point
		/// at this form's data and status bar.
		/// </summary>
		internal CalibForm( MainForm main ) {
			InitializeComponent();
			CheckFramework();
			mainForm = main;
			Calibrate.database	= database;
			Calibrate.statusBar	= statusBar;
			statusBar.Text		= "";
			Link.ProgressEvent += new EventHandler( ShowProgress );
			database.ListChanged += new ListChangedEventHandler( BindGrid );
			dataGrid.HandleCreated += new EventHandler( BindGrid );
		}

		/// <summary>
		/// The grid shows the table only while it has rows and the grid a window, as the main
		/// window's grids do (MainForm.BindGrid).
		/// </summary>
		void BindGrid( object sender, EventArgs e ) {
			MainForm.BindGrid( dataGrid, database, noEntries );
		}

		/// <summary>
		/// Reflection sets these members only where the running framework provides them, and
		/// otherwise skips them without failing.
		/// </summary>
		void CheckFramework() {
			PropertyInfo	prop = typeof( DataGridTableStyle ).GetProperty( "RowHeadersVisible" );
			if( prop != null )
				prop.SetValue( dataGridTableStyle1, false, null );
			EventInfo ev = typeof( Control ).GetEvent( "Resize" );
			if( ev != null )
				ev.AddEventHandler( this, new EventHandler( this.SizeChanged ) );
			database.AllowNew = false;
			prop = typeof( BindingSource ).GetProperty( "AllowEdit" );
			if( prop != null && prop.CanWrite )
				prop.SetValue( database, false, null );
			prop = typeof( BindingSource ).GetProperty( "AllowRemove" );
			if( prop != null && prop.CanWrite )
				prop.SetValue( database, false, null );
			// Where these cannot be set, the grid's own text box, which would write its text back
			// into a cell, is hidden whenever it shows (MainForm.HideGridTextBox).
			foreach( DataGridTextBoxColumn column in dataGridTableStyle1.GridColumnStyles )
				column.TextBox.VisibleChanged += new EventHandler( MainForm.HideGridTextBox );
		}
		void SizeChanged( object sender, EventArgs e ) {
			// Keeps the grid panel filling the space above the status bar after every resize.
			panel.Height = statusBar.Top;
			Refresh();
		}
		internal void LoadFile() {
			DialogResult	dres = openFileDialog.ShowDialog();
			if( dres == DialogResult.OK ) {
				string	path	= openFileDialog.FileName;
				// Remembers the opened path, so Save defaults to the same file and text export
				// defaults to the same base name.
				saveFileDialog.FileName	= path;
				txtFileDialog.FileName	= Path.GetFileNameWithoutExtension( path );
				try {
					using( FileStream fs = File.OpenRead( path ) ) {
						using( BinaryReader br = new BinaryReader( fs ) ) {
							int		sig		= br.ReadInt32();
							int		ver		= sig >> 24;
							// SaveFile writes the bytes 'C','a','l',1. ReadInt32 is little-endian,
							// so this reads back as 0x016c6143: the low 24 bits 0x6c6143 are the
							// tag and the top byte is version 1.
							if( ( sig & 0xffffff ) == 0x6c6143 && ver == 1 ) {
								Calibrate.Read( br, ver );
								// Yes marks success. A wrong tag, another version or any exception
								// leaves OK, and that produces the error message below.
								dres = DialogResult.Yes;
							}
							br.Close();
						}
					}
				} catch {
				}
				if( dres != DialogResult.Yes ) {
					MessageBox.Show( mainForm.fileError.Text + path );
				}
			}
		}
		/// <summary>
		/// A null name asks the user for a path. Any failure is shown and returns Cancel, so
		/// SaveDialog makes the caller stop.
		/// </summary>
		DialogResult SaveFile( string name ) {
			DialogResult	dres = DialogResult.OK;
			try {
				if( name == null ) {
					dres = saveFileDialog.ShowDialog();
					name = saveFileDialog.FileName;
				}
				if( dres == DialogResult.OK ) {
					using( FileStream fs = File.Open( name, FileMode.Create ) ) {
						using( BinaryWriter bw = new BinaryWriter( fs ) ) {
							// Four-byte header that LoadFile checks before it reads the rest.
							bw.Write( (byte)'C' );
							bw.Write( (byte)'a' );
							bw.Write( (byte)'l' );
							bw.Write( (byte)1 );
							Calibrate.Write( bw );
							bw.Close();
						}
					}
				}
			} catch {
				dres = DialogResult.Cancel;
				MessageBox.Show( mainForm.fileError.Text + name );
			}
			return dres;
		}
		/// <summary>
		/// Returns false only when the user cancels or the save fails. Answering No discards the
		/// changes and lets the caller continue.
		/// </summary>
		internal bool SaveDialog() {
			if( Calibrate.dirty ) {
				DialogResult	dres = MessageBox.Show( mainForm.saveChanges.Text, this.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1 );
				if( dres == DialogResult.Yes ) {
					dres = this.SaveFile( null );
				}
				if( dres == DialogResult.Cancel ) {
					return false;
				}
			}
			return true;
		}
		internal void ShowProgress( object o, EventArgs e ) {
			int	i = Link.Progress();
			// A negative progress value means the connection failed, 12 or more means the transfer
			// is done, and values in between count steps.
			if( i < 0 ) {
				readData = null;								//  Discard read data if no connection
				statusBar.Text = connFailed.Text;
			}
			else if( i >= 12 ) {
				// readData is null when the finished transfer was not a read, so only a completed
				// read reaches Calibrate.
				if( readData != null )
					Calibrate.ReadDevice( readData );
				readData = null;
				statusBar.Text = "OK";
			}
			else {
				// Shows one dot per step, so a progress of 3 gives the in-progress text followed
				// by "...". Here i stays between 0 and 11, within the 12-dot string.
				statusBar.Text = inProgress.Text + "............".Substring( 0, i );
			}
		}
		internal void menuEvaluate_Click(object sender, EventArgs e) {
			Calibrate.Evaluate( true );
		}
		
		void menuMenu_Popup(object sender, EventArgs e) {
			// Device commands need a configured port. Update also needs an idle link and valid
			// coefficients, and Read needs an idle link.
			menuStart.Enabled	= Config.portName != "";
			menuStop.Enabled	= Config.portName != "";
			menuUpdate.Enabled	= Config.portName != "" && ! Link.Busy() && Calibrate.CoeffValid();
			menuRead.Enabled	= Config.portName != "" && ! Link.Busy();
			// Also refreshes the connection submenu's state each time the main menu opens.
			menuBT_Popup(null, e);
		}

		internal void menuStart_Click(object sender, EventArgs e) {
			if( ! Link.StartCalib() )
				statusBar.Text = connFailed.Text;
		}

		internal void menuStop_Click(object sender, EventArgs e) {
			if( ! Link.StopCalib() )
				statusBar.Text = connFailed.Text;
		}

		internal void menuUpdate_Click(object sender, EventArgs e) {
			// Evaluates first, so the coefficients reflect the current table before their validity
			// is checked and they are written to the device.
			Calibrate.Evaluate( true );
			if( Calibrate.CoeffValid() ) {
				if( ! Link.StartWrite( Calibrate.COEFF_ADDR, Calibrate.GetCoeff() ) )
					statusBar.Text = connFailed.Text;
			}
		}

		internal void menuRead_Click(object sender, EventArgs e) {
			// Offers to save unsaved changes first, as New, Initial and Open do.
			if( SaveDialog() ) {
				// 48 bytes are read from the coefficient address. If the read cannot start, the
				// buffer is dropped so a later progress event does not use it.
				readData = new byte[48];
				if( ! Link.StartRead( Calibrate.COEFF_ADDR, readData ) ) {
					readData = null;
					statusBar.Text = connFailed.Text;
				}
			}
		}

		void menuNew_Click(object sender, EventArgs e) {
			if( SaveDialog() ) {
				Calibrate.New();
			}
		}

		void menuInitial_Click(object sender, EventArgs e) {
			if( SaveDialog() ) {
				Calibrate.Initial();
			}
		}

		void menuOpen_Click(object sender, EventArgs e) {
			if( SaveDialog() ) {
				LoadFile();
			}
		}

		void menuSave_Click( object sender, EventArgs e ) {
			SaveFile( null );
		}
		void menuExpText_Click( object sender, EventArgs e ) {
			DialogResult	dres = txtFileDialog.ShowDialog();
			if( dres == DialogResult.OK ) {
				try {
					using( FileStream fs = File.Open( txtFileDialog.FileName, FileMode.Create ) ) {
						using( TextWriter tw = new StreamWriter( fs ) ) {
							Calibrate.SaveText( tw );
							tw.Close();
						}
					}
				} catch {
					MessageBox.Show( mainForm.fileError.Text + txtFileDialog.FileName );
				}
			}
		}

		void dataGrid_Click(object sender, EventArgs e) {
			// Click events carry no position, so the current mouse position is hit-tested. Double
			// clicks use this same handler.
			Point				pc = dataGrid.PointToClient( MousePosition );
			DataGrid.HitTestInfo	hit = dataGrid.HitTest( pc.X, pc.Y );
			if( hit.Row >= 0 && hit.Row < database.Count ) {
				// Columns 0 and 15 toggle an entry's validity, and column 1 advances its group.
				// ResetItem repaints that row and Evaluate(false) recomputes the results.
				if( hit.Column == 0 || hit.Column == 15 ) {
					CalibEntry	entry = (CalibEntry)database[hit.Row];
					entry.ToggleValid();
					database.ResetItem( hit.Row );
					Calibrate.Evaluate( false );
				}
				else if( hit.Column == 1 ) {
					CalibEntry	entry = (CalibEntry)database[hit.Row];
					entry.IncGroup();
					database.ResetItem( hit.Row );
					Calibrate.Evaluate( false );
				}
			}
		}
		internal void menuBT_Popup(object sender, EventArgs e) {
			menuDisconn.Enabled	= Link.IsOpen();
			// Disconnect is available whenever the link is open, and Connect only when a port is
			// set and no connection exists.
			menuConnect.Enabled	= ( Config.portName != "" && ! Link.IsConnected() );
			menuAuto.Enabled	= Config.portName != "";
			menuAuto.Checked	= Config.autoConnect;
		}
		internal void menuConnect_Click(object sender, EventArgs e) {
			Link.Reconnect();
		}
		internal void menuDisconn_Click( object sender, EventArgs e ) {
			Link.Close();
		}
		internal void menuAuto_Click(object sender, EventArgs e) {
			// Flips the automatic-connection setting. The menu's check mark follows it on the next
			// popup.
			Config.autoConnect = ! Config.autoConnect;
		}

		void dataGrid_CurrentCellChanged(object sender, EventArgs e) {
		}

		void CalibForm_Activated( object sender, EventArgs e ) {
			// Tells Link whether this form is in the foreground. Deactivate clears the flag again.
			Link.appActive = true;
		}

		void CalibForm_Deactivate( object sender, EventArgs e ) {
			Link.appActive = false;
		}
	}
}
