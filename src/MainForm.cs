/*
 * Runs the whole user interface of a cave-survey program in one window. Two BindingSource lists,
 * database for stations and references for references, feed the two grids, and the Survey object
 * edits both of them. Three Mapping transforms and two Drawing sketches serve the map and the two
 * sketch views. A grid cell is edited in one of two overlay text boxes, textData and textComm.
 * OpenGridEdit places the box, and CloseGridEdit writes its text back through survey.Change or
 * drops it. DataSet ties the survey and drawings to files and backups, and the save questions run
 * before any step that would discard data.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;

namespace PocketTopo
{
    /// <summary>
    /// The main window. It switches between three panels (data grids, map and sketch) that share
    /// one toolbar. It routes each edit to the matching undo history and polls the measuring link
    /// once per timer tick.
    /// </summary>
    internal class MainForm : Form
    {
        private const int H = 12;

        /// <summary>
        /// These pens are internal and static, so any class in the assembly can draw with them
        /// without making its own. The static constructor sets the dash style of three of them.
        /// </summary>
        internal static Pen black = new Pen(Color.Black);
        internal static Pen gray = new Pen(Color.FromArgb(176, 176, 176));
        internal static Pen brown = new Pen(Color.Brown);
        internal static Pen blue = new Pen(Color.Blue);
        internal static Pen green = new Pen(Color.FromArgb(0, 192, 0));
        internal static Pen red = new Pen(Color.Red);
        internal static Pen lgray = new Pen(Color.FromArgb(224, 224, 224));
        internal static Pen shotRd = new Pen(Color.Red);
        internal static Pen shotOr = new Pen(Color.Orange);
        internal static Pen shotDa = new Pen(Color.Red);
        internal static Pen shotXs = new Pen(Color.Red);
        internal static Pen dashed = new Pen(Color.LightGray);
        internal static Pen selected = new Pen(Color.FromArgb(224, 0, 255));
        internal static Pen selectedDa = new Pen(Color.FromArgb(224, 0, 255));
        internal static Brush blackBrush = new SolidBrush(Color.Black);
        internal static Brush grayBrush = new SolidBrush(Color.Gray);
        internal static Font textFont = new Font("Tohama", 8f, FontStyle.Regular);
        internal static Font labelFont = new Font("Tohama", 7f, FontStyle.Regular);
        /// <summary>
        /// This flag is set only in CheckFramework, and only when reflection finds a MouseWheel
        /// event on Control. Otherwise it stays false.
        /// </summary>
        internal static bool pcLayout = false;

        /// <summary>
        /// This is the grid that the data panel shows, or null while the map or a sketch is
        /// showing. OpenGridEdit and CloseGridEdit do nothing while it is null.
        /// </summary>
        private DataGrid activeGrid;
        /// <summary>
        /// This is the column count of activeGrid: 6 for stations and 5 for references. The last
        /// column, numColumns - 1, holds the comment and is edited in textComm, and MoveGridEdit
        /// wraps before it reaches that column.
        /// </summary>
        private int numColumns;
        /// <summary>
        /// This is the cell that the overlay editor belongs to. A tap, MoveGridEdit and the comment
        /// menu items set it, and CloseGridEdit writes the edit into this cell rather than into the
        /// grid's current cell.
        /// </summary>
        private DataGridCell activeCell;
        /// <summary>
        /// This is true only between a MouseDown inside the cell that is already current and the
        /// Click or DoubleClick that follows it. CloseGridEdit and MoveGridEdit clear it.
        /// </summary>
        private bool cellClicked;
        /// <summary>
        /// There are three separate transforms: one for the map and two for sketchView. Plan and
        /// side view therefore keep their own origin and zoom even though they share one control.
        /// </summary>
        private Mapping mapMap;
        private Mapping outlineMap;
        private Mapping sideviewMap;
        /// <summary>
        /// This is the transform of the map or sketch on screen. The arrow keys, zoom and the
        /// context menus use it, and it is null while the data panel shows.
        /// </summary>
        private Mapping actualMap;
        /// <summary>
        /// Each sketch has its own undo history. Its UndoChanged event refreshes the toolbar
        /// buttons through menu_Enable.
        /// </summary>
        private Drawing outline;
        private Drawing sideview;
        /// <summary>
        /// This is the drawing whose history undo and redo use: outline, sideview, or dummy while
        /// the map shows. While the data panel shows it is null, which sends undo and redo to the
        /// survey's Undo instead.
        /// </summary>
        private Drawing actualList;
        /// <summary>
        /// This drawing has no mapping. It gives the map panel a non-null actualList, so undo and
        /// redo on the map use this history and never the survey's.
        /// </summary>
        private Drawing dummy;
        private Survey survey;
        private Undo undo;
        private CalibForm calibForm;
        private GraphicsForm dxfForm;
        private Form infoForm;
        internal DataSet dataSet;
        /// <summary>
        /// This is where a context menu opened, in the client coordinates of its control. The click
        /// handlers hit-test this point again, so they act on the row under the menu, which may
        /// differ from the current cell.
        /// </summary>
        private Point contextPos;
        /// <summary>
        /// This is the station or reference picked when the last context menu opened, or null when
        /// none was near. The jump items pass it to SwitchToData, SwitchToMap or SwitchToSketch.
        /// </summary>
        private Station contextStation;
        /// <summary>
        /// Both grids share this one text. It is null until the first copy and then holds the
        /// copied cell's text, which paste writes into a writable cell of either grid.
        /// </summary>
        private string clipboard;
        /// <summary>
        /// This is the head of a singly linked chain of extensions, newest first. CheckAssembly
        /// prepends each new one through its next field.
        /// </summary>
        private Extension extensions;
        // The empty lists that the grids show while their own lists have no rows (BindGrid).
        private BindingSource noStations = new BindingSource(typeof(Station), "");
        private BindingSource noReferences = new BindingSource(typeof(Reference), "");

        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuMenu;
        private System.Windows.Forms.MenuItem menuOpen;
        private System.Windows.Forms.MenuItem menuSave;
        private System.Windows.Forms.ToolBar toolBar;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ToolBarButton toolBarData;
        private System.Windows.Forms.ToolBarButton toolBarSketch;
        private System.Windows.Forms.ToolBarButton toolBarSep;
        private System.Windows.Forms.ToolBarButton toolBarPlus;
        private System.Windows.Forms.ToolBarButton toolBarMinus;
        private System.Windows.Forms.ToolBarButton toolBarUndo;
        private System.Windows.Forms.ToolBarButton toolBarRedo;
        private System.Windows.Forms.MenuItem menuTitle;
        private System.Windows.Forms.MenuItem menuSep2;
        private System.Windows.Forms.Panel panelPaint;
        private System.Windows.Forms.Panel panelMap;
        private System.Windows.Forms.Panel panelData;
        private System.Windows.Forms.ContextMenu dataContextMenu;
        private System.Windows.Forms.MenuItem menuComment;
        private System.Windows.Forms.BindingSource database;
        private System.Windows.Forms.DataGrid dataGrid;
        private System.Windows.Forms.MenuItem menuUndo;
        private System.Windows.Forms.MenuItem menuExit;
        private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn2;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn3;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn4;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn5;
        private System.Windows.Forms.TextBox textData;
        private System.Windows.Forms.MenuItem menuOpt;
        private System.Windows.Forms.MenuItem menuPort;
        private System.Windows.Forms.MenuItem menuCom1;
        private System.Windows.Forms.MenuItem menuCom2;
        private System.Windows.Forms.MenuItem menuCom3;
        private System.Windows.Forms.MenuItem menuCom4;
        private System.Windows.Forms.MenuItem menuCom5;
        private System.Windows.Forms.MenuItem menuCom6;
        private System.Windows.Forms.MenuItem menuCom7;
        private System.Windows.Forms.MenuItem menuCom8;
        private System.Windows.Forms.MenuItem menuRedo;
        private System.Windows.Forms.MenuItem menuD2M;
        private System.Windows.Forms.MenuItem menuD2O;
        private System.Windows.Forms.MenuItem menuUnit;
        private System.Windows.Forms.MenuItem menuDeg;
        private System.Windows.Forms.MenuItem menuGrad;
        private SketchView sketchView;
        private MapView mapView;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.MenuItem menuNone;
        private System.Windows.Forms.MenuItem menuSep4;
        private System.Windows.Forms.MenuItem menuInsert;
        private System.Windows.Forms.MenuItem menuDelete;
        private System.Windows.Forms.MenuItem menuSep5;
        private System.Windows.Forms.PictureBox moveLD;
        private System.Windows.Forms.PictureBox moveRD;
        private System.Windows.Forms.PictureBox moveLU;
        private System.Windows.Forms.PictureBox moveRU;
        private System.Windows.Forms.ContextMenu mapContextMenu;
        private System.Windows.Forms.MenuItem menuM2D;
        private System.Windows.Forms.MenuItem menuM2O;
        private System.Windows.Forms.MenuItem menuSep1;
        private System.Windows.Forms.MenuItem menuNewCave;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn6;
        private System.Windows.Forms.TextBox textComm;
        private System.Windows.Forms.MenuItem menuBluetooth;
        private System.Windows.Forms.MenuItem menuConnect;
        private System.Windows.Forms.MenuItem menuDisconn;
        private System.Windows.Forms.MenuItem menuAuto;
        private System.Windows.Forms.MenuItem menuSep6;
        private System.Windows.Forms.MenuItem menuO2D;
        private System.Windows.Forms.MenuItem menuO2M;
        private System.Windows.Forms.MenuItem menuStart;
        private System.Windows.Forms.MenuItem menuExport;
        private System.Windows.Forms.MenuItem menuExpText;
        private System.Windows.Forms.MenuItem menuExpDXF;
        private System.Windows.Forms.SaveFileDialog txtFileDialog;
        private System.Windows.Forms.PictureBox pictBlack;
        private System.Windows.Forms.PictureBox pictMove;
        private System.Windows.Forms.PictureBox pictRed;
        private System.Windows.Forms.PictureBox pictBlue;
        private System.Windows.Forms.PictureBox pictBrown;
        private System.Windows.Forms.PictureBox pictDelete;
        private System.Windows.Forms.PictureBox pictSelDelete;
        private System.Windows.Forms.PictureBox pictSelRed;
        private System.Windows.Forms.PictureBox pictSelBlue;
        private System.Windows.Forms.PictureBox pictSelBrown;
        private System.Windows.Forms.PictureBox pictSelGray;
        private System.Windows.Forms.PictureBox pictSelBlack;
        private System.Windows.Forms.PictureBox pictSelMove;
        private System.Windows.Forms.MenuItem menuCalib;
        internal System.Windows.Forms.Label saveChanges;
        private System.Windows.Forms.MenuItem menuO2S;
        private System.Windows.Forms.MenuItem menuM2S;
        private System.Windows.Forms.ContextMenu sideContextMenu;
        private System.Windows.Forms.MenuItem menuS2D;
        private System.Windows.Forms.MenuItem menuS2M;
        private System.Windows.Forms.MenuItem menuS2O;
        private System.Windows.Forms.MenuItem menuFlip;
        private System.Windows.Forms.MenuItem menuFlipAll;
        private System.Windows.Forms.MenuItem menuSep7;
        private System.Windows.Forms.MenuItem menuSep3;
        private System.Windows.Forms.MenuItem menuCopy;
        private System.Windows.Forms.MenuItem menuPaste;
        private System.Windows.Forms.MenuItem menuD2S;
        private System.Windows.Forms.MenuItem menuSep10;
        private System.Windows.Forms.MenuItem menuSep11;
        private System.Windows.Forms.MenuItem menuRasterS;
        private System.Windows.Forms.MenuItem menuNew;
        private System.Windows.Forms.MenuItem menuSaveAs;
        private System.Windows.Forms.MenuItem menuFile;
        private System.Windows.Forms.MenuItem menuTrip;
        private System.Windows.Forms.MenuItem menuSTrip;
        private System.Windows.Forms.MenuItem menuSep8;
        private System.Windows.Forms.ToolBarButton toolBarMap;
        private System.Windows.Forms.ContextMenu planContextMenu;
        private System.Windows.Forms.DataGrid dataGridRef;
        private System.Windows.Forms.DataGridTableStyle dataGridTableStyleRef;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumnR1;
        private System.Windows.Forms.BindingSource references;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumnR2;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumnR3;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumnR4;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumnR5;
        private System.Windows.Forms.MenuItem menuImport;
        private System.Windows.Forms.MenuItem menuToBranch;
        private System.Windows.Forms.MenuItem menuRenum;
        private System.Windows.Forms.ContextMenu refContextMenu;
        private System.Windows.Forms.MenuItem menuRComm;
        private System.Windows.Forms.MenuItem menuSep12;
        private System.Windows.Forms.MenuItem menuRInsert;
        private System.Windows.Forms.MenuItem menuRDelete;
        private System.Windows.Forms.MenuItem menuSep14;
        private System.Windows.Forms.MenuItem menuRStart;
        private System.Windows.Forms.MenuItem menuSep9;
        private System.Windows.Forms.MenuItem menuRCopy;
        private System.Windows.Forms.MenuItem menuRPaste;
        private System.Windows.Forms.MenuItem menuSep13;
        private System.Windows.Forms.MenuItem menuR2M;
        private System.Windows.Forms.MenuItem menuR2O;
        private System.Windows.Forms.MenuItem menuR2S;
        private System.Windows.Forms.MenuItem menuSep16;
        private System.Windows.Forms.MenuItem menuCom9;
        private System.Windows.Forms.MenuItem menuCom0;
        private System.Windows.Forms.MenuItem menuSep15;
        private System.Windows.Forms.MenuItem menuXSect;
        private System.Windows.Forms.MenuItem menuSep17;
        private System.Windows.Forms.MenuItem menuXSectV;
        private System.Windows.Forms.MenuItem menuXSectH;
        private System.Windows.Forms.MenuItem menuSep18;
        private System.Windows.Forms.MenuItem menuMeter;
        private System.Windows.Forms.MenuItem menuFeet;
        private System.Windows.Forms.MenuItem menuCont;
        private System.Windows.Forms.MenuItem menuSep19;
        private System.Windows.Forms.PictureBox pictSelGreen;
        private System.Windows.Forms.PictureBox pictGreen;
        private System.Windows.Forms.PictureBox pictGray;
        private System.Windows.Forms.MenuItem menuSep20;
        private System.Windows.Forms.MenuItem menuInfo;
        private System.Windows.Forms.MenuItem menuThick;
        private System.Windows.Forms.MenuItem menuThickP;
        private System.Windows.Forms.MenuItem menuThickS;
        private System.Windows.Forms.MenuItem menuExp3D;
        private System.Windows.Forms.MenuItem menuComX;
        internal System.Windows.Forms.Label fileError;
        private System.Windows.Forms.MenuItem menuSmart;
        private System.Windows.Forms.MenuItem menuReverse;
        private System.Windows.Forms.MenuItem menuOptP;
        private System.Windows.Forms.MenuItem menuRaster;
        private System.Windows.Forms.MenuItem menuAll;
        private System.Windows.Forms.MenuItem menuIdsP;
        private System.Windows.Forms.MenuItem menuOptS;
        private System.Windows.Forms.MenuItem menuIdsS;
        private System.Windows.Forms.MenuItem menuOptM;
        private System.Windows.Forms.MenuItem menuIds;

        /// <summary>
        /// Runs once, before the first instance is made. shotDa and selectedDa have the same
        /// colours as shotRd and selected and differ from them only by this dash style.
        /// </summary>
        static MainForm()
        {
            dashed.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            shotDa.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            selectedDa.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
        }

        /// <summary>
        /// This container owns the two BindingSource lists built in InitializeComponent, and
        /// Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        internal MainForm()
        {
            InitializeComponent();
            // The designer controls must exist before CheckFramework redocks them, hides row
            // headers and hooks the grids' text boxes.
            CheckFramework();
            // Config is opened before anything reads it: titleVisible just below, actualFile
            // further down.
            Config.Open();
            Trip.Reset();

            // With the title bar shown the window stays Normal. Form_Activated maximizes it only
            // while the title is hidden.
            if (Config.titleVisible)
                this.WindowState = FormWindowState.Normal;

            // The shorter side of the window decides the icon size. For example, a 480x640 window
            // gives 480, which switches to 32-pixel toolbar icons and passes 480 to
            // Mapping.SetVga. A 240x320 window gives 240 and keeps the designer sizes.
            int vga = Math.Min(this.Width, this.Height);
            if (vga >= 480)
            {
                imageList.ImageSize = new System.Drawing.Size(32, 32);
                Mapping.SetVga(vga);
            }

            // Survey receives menu_Enable as an event handler. When it calls that handler with a
            // non-null sender, the data becomes dirty and the matching grid comes up.
            this.survey = new Survey(database, references, new EventHandler(menu_Enable));
            // Changes to either list, and the creation of either grid's window, all rebind both
            // grids, because BindGrid needs both a list with rows and a created handle.
            database.ListChanged += new System.ComponentModel.ListChangedEventHandler(BindGrid);
            references.ListChanged += new System.ComponentModel.ListChangedEventHandler(BindGrid);
            dataGrid.HandleCreated += new EventHandler(BindGrid);
            dataGridRef.HandleCreated += new EventHandler(BindGrid);
            // Grid edits go into the survey's own undo history. menu_Enable and the undo and redo
            // handlers reach it through this field.
            this.undo = survey.undo;
            this.mapMap = new Mapping(mapView);
            this.outlineMap = new Mapping(sketchView);
            this.sideviewMap = new Mapping(sketchView);
            // The second argument is false for the plan and true for the side view, the same flag
            // that SwitchToSketch passes to sketchView.Setup for each of them.
            this.outline = new Drawing(outlineMap, false);
            this.outline.UndoChanged += new EventHandler(menu_Enable);
            this.sideview = new Drawing(sideviewMap, true);
            this.sideview.UndoChanged += new EventHandler(menu_Enable);
            this.dummy = new Drawing(null, false);
            this.actualList = null;
            // DataSet receives the survey, the map transform and both drawings, so it can only be
            // built once all of them exist.
            this.dataSet = new DataSet(survey, mapMap, outline, sideview);

            // These static fields are set before LoadAssemblies runs, so they are already in place
            // when an extension's Install is called.
            Exporter.main = this;
            Exporter.menu = this.menuExport;

            Importer.main = this;
            Importer.menu = this.menuImport;
            // The Therion item is appended in code after the three export items from the designer
            // and before any extension is installed.
            MenuItem text = new MenuItem();
            text.Text = "Therion...";
            text.Click += new EventHandler(menuExpTherion_Click);
            this.menuExport.MenuItems.Add(text);

            LoadAssemblies();

            // All four corner boxes pass their mouse events to the sketch view. symbol_Click shows
            // the boxes only while cornerMove is true.
            this.moveLD.MouseDown += new MouseEventHandler(sketchView.MoveMouseDown);
            this.moveLD.MouseMove += new MouseEventHandler(sketchView.MoveMouseMove);
            this.moveLD.MouseUp += new MouseEventHandler(sketchView.MoveMouseUp);
            this.moveRD.MouseDown += new MouseEventHandler(sketchView.MoveMouseDown);
            this.moveRD.MouseMove += new MouseEventHandler(sketchView.MoveMouseMove);
            this.moveRD.MouseUp += new MouseEventHandler(sketchView.MoveMouseUp);
            this.moveLU.MouseDown += new MouseEventHandler(sketchView.MoveMouseDown);
            this.moveLU.MouseMove += new MouseEventHandler(sketchView.MoveMouseMove);
            this.moveLU.MouseUp += new MouseEventHandler(sketchView.MoveMouseUp);
            this.moveRU.MouseDown += new MouseEventHandler(sketchView.MoveMouseDown);
            this.moveRU.MouseMove += new MouseEventHandler(sketchView.MoveMouseMove);
            this.moveRU.MouseUp += new MouseEventHandler(sketchView.MoveMouseUp);

            // The views and XSection share this one survey object. This class never replaces it,
            // only resets it in menuNewCave_Click, so they never need new references.
            this.mapView.survey = this.survey;
            this.mapView.map = this.mapMap;
            this.sketchView.survey = this.survey;
            this.sketchView.form = this;
            XSection.survey = this.survey;

            // A Windows Forms timer ticks on the UI thread, so timer_Tick cannot run before the
            // constructor returns and the message loop starts.
            this.timer.Enabled = true;

            // the first station is always undefined -> initialize at StartUp
            database.Add(new Station(ID.DEFAULT, ID.UNDEF, -1));
            // A default reference goes with the default first station, so each grid starts with
            // one row.
            references.Add(new Reference(ID.DEFAULT, new MetricLocation()));

            // Each dialog is created once and reused by its menu item on every call.
            calibForm = new CalibForm(this);
            dxfForm = new GraphicsForm(this);
            infoForm = new InfoForm();

            // The form starts on the station grid, with the map and sketch panels hidden.
            SwitchToData(1);

            // An empty name means no file was in use at the last run. Otherwise the backup is
            // restored and both grids move to their last rows.
            if (Config.actualFile != "")
            {
                dataSet.LoadBackup();
                SelectLast(true);
            }

            // Power.Start is paired with Power.Stop in Form_Closed.
            survey.Invalidate();
            Power.Start();
        }

        /// <summary>
        /// Adapts the form to the framework it runs on. It sets docking in code and turns off the
        /// grids' own new-row line. It also hooks some members through reflection, and only where
        /// the framework has them.
        /// </summary>
        private void CheckFramework()
        {
            SuspendLayout();
            ToolBar control = this.toolBar;
            // The toolbar docks at the bottom and the three panels at the top. SizeChanged later
            // gives each panel the toolbar's top as its height.
            control.Dock = DockStyle.Bottom;
            this.panelData.Dock = DockStyle.Top;
            this.panelMap.Dock = DockStyle.Top;
            this.panelPaint.Dock = DockStyle.Top;
            ResumeLayout();

            // With AllowNew false the grids show no empty new row. Rows are added by code through
            // survey.Append, survey.Insert or database.Add instead.
            database.AllowNew = false;
            references.AllowNew = false;
            noStations.AllowNew = false;

            // RowHeadersVisible on the table style is found by reflection. Where it is missing,
            // only the grid-level setting from InitializeComponent applies.
            PropertyInfo prop = typeof(DataGridTableStyle).GetProperty("RowHeadersVisible");
            if (prop != null)
            {
                prop.SetValue(dataGridTableStyle1, false, null);
                prop.SetValue(dataGridTableStyleRef, false, null);
            }

            // The desktop framework's DataGrid opens a text box of its own over a tapped cell,
            // which then takes the next tap. The grids are edited through textData and textComm,
            // so that box is hidden whenever it shows.
            foreach (DataGridTableStyle style in new DataGridTableStyle[] { dataGridTableStyle1, dataGridTableStyleRef })
                foreach (DataGridTextBoxColumn column in style.GridColumnStyles)
                    column.TextBox.VisibleChanged += new EventHandler(HideGridTextBox);

            // MouseWheel on Control is found by reflection. Where it exists, wheel turns in both
            // views go to MouseWheel, and pcLayout records that it was found.
            EventInfo msEi = typeof(Control).GetEvent("MouseWheel");
            if (msEi != null)
            {
                pcLayout = true;
                msEi.AddEventHandler(mapView, new MouseEventHandler(MouseWheel));
                msEi.AddEventHandler(sketchView, new MouseEventHandler(MouseWheel));
            }
            // Resize is hooked by reflection as well. Where it is missing, panel heights stay as
            // docking left them. Under Mono the toolbar takes its height only when it is shown,
            // which moves its top edge without a resize of the form.
            EventInfo rsEi = typeof(Control).GetEvent("Resize");
            if (rsEi != null)
            {
                // The same handler runs when the form resizes and when the toolbar moves.
                rsEi.AddEventHandler(this, new EventHandler(SizeChanged));
                control.LocationChanged += new EventHandler(SizeChanged);
            }
        }

        /// <summary>
        /// Mono's DataGrid moves to the current row whenever its list changes and fails when that
        /// row is not built yet (the first row of an empty list) or when the grid has no window
        /// yet. So a grid shows its list only while the list has rows and the grid a window, and
        /// an empty list otherwise. Both grids are checked, since binding one can bind the other
        /// to the form. Nor does it repaint a changed row by itself.
        /// </summary>
        private void BindGrid(object sender, EventArgs e)
        {
            BindGrid(dataGrid, database, noStations);
            BindGrid(dataGridRef, references, noReferences);
        }

        internal static void BindGrid(DataGrid grid, BindingSource bs, BindingSource empty)
        {
            // bs is chosen only when it has rows and the grid has a handle. Example: with two
            // stations and a created handle the grid shows database. After both rows are deleted
            // Count is 0, and it shows noStations.
            object source = (bs.Count > 0 && grid.IsHandleCreated) ? bs : empty;
            // Nor does it move its current row off a removed last row; binding again does.
            if (grid.DataSource == bs && grid.CurrentRowIndex >= bs.Count)
                grid.DataSource = empty;
            // DataSource is assigned only when it changes, so list events that leave the choice
            // the same do not rebind the grid.
            if (grid.DataSource != source)
                grid.DataSource = source;
            // Invalidate runs even when nothing was rebound, so a row edited in place is still
            // redrawn.
            grid.Invalidate();
        }

        /// <summary>
        /// Hides whichever column text box raised VisibleChanged. Setting Visible to false raises
        /// the event once more, and that second call finds the box already hidden and changes
        /// nothing.
        /// </summary>
        internal static void HideGridTextBox(object sender, EventArgs e)
        {
            ((Control)sender).Visible = false;
        }

        /// <summary>
        /// Each panel is docked to the top, so its height decides how much of the form it covers.
        /// Example: a client height of 294 with a 26-pixel toolbar puts toolBar.Top at 268, so each
        /// panel becomes 268 high and ends where the toolbar begins.
        /// </summary>
        private void SizeChanged(object sender, EventArgs e)
        {
            ToolBar toolBar = this.toolBar;
            this.panelData.Height = toolBar.Top;
            this.panelMap.Height = toolBar.Top;
            this.panelPaint.Height = toolBar.Top;
            this.Refresh();
        }

        /// <summary>
        /// Delta is read through reflection, since the event itself was hooked that way. PlusMinus
        /// receives the raw value: in a view only its sign counts, but in the station grid
        /// survey.Increment gets the whole number, such as +120 for one notch on the desktop
        /// framework.
        /// </summary>
        private void MouseWheel(object sender, MouseEventArgs e)
        {
            Type type = typeof(MouseEventArgs);
            PropertyInfo pi = type.GetProperty("Delta");
            int d = (int)pi.GetValue(e, null);
            PlusMinus(d);
        }

        /// <summary>
        /// Creates every subclass of Extension in the assembly by its full name, using its
        /// parameterless constructor. Each one is prepended to the chain and then installed. A type
        /// that cannot be created is skipped silently. One whose Install throws stays in the chain,
        /// because it is linked before Install runs.
        /// </summary>
        private void CheckAssembly(Assembly ass)
        {
            Type[] types = ass.GetTypes();

            for (int i = 0; i < types.Length;i++)
                if (types[i].IsSubclassOf(typeof(Extension)))
                    try
                    {
                        Extension ext = (Extension)ass.CreateInstance(types[i].FullName);
                        ext.next = extensions;
                        extensions = ext;
                        ext.Install();
                    }
                    catch
                    {
                    }
        }

        /// <summary>
        /// The running assembly is scanned first, then every .dll in its folder; a native .dll is
        /// skipped. Any other exception from Directory.GetFiles or Assembly.LoadFrom is not caught
        /// here, so it reaches the constructor.
        /// </summary>
        private void LoadAssemblies()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            CheckAssembly(assembly);

            // The folder searched for .dll files is the folder of the running module.
            string path = Path.GetDirectoryName(assembly.ManifestModule.FullyQualifiedName);
            string[] files = Directory.GetFiles(path, "*.dll");
            for (int i = 0; i < files.Length;i++)
            {
                try
                {
                    Assembly ass = Assembly.LoadFrom(files[i]);
                    if (ass != null)
                        CheckAssembly(ass);
                }
                catch (BadImageFormatException)
                {
                }
            }
        }

        /// <summary>
        /// Moves the station grid to column 1 of its last row and, when both is true, the reference
        /// grid to column 0 of its last row. Any exception, for example on an empty list where the
        /// row would be -1, is swallowed and leaves the selection as it was.
        /// </summary>
        internal void SelectLast(bool both)
        {
            try
            {
                dataGrid.CurrentCell = new DataGridCell(database.Count - 1, 1);
                if (both)
                    dataGridRef.CurrentCell = new DataGridCell(references.Count - 1, 0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// sel picks the grid: 1 for stations, 2 for references, 3 to toggle between them, and 0 to
        /// keep whichever was shown last. toolBarData.ImageIndex records the choice, 0 for stations
        /// and 1 for references.
        /// </summary>
        private void SwitchToData(int sel)
        {
            // An open editor is discarded, not saved, before the panel changes.
            CloseGridEdit(false);

            this.toolBarMap.Pushed = false;
            this.toolBarSketch.Pushed = false;

            this.panelMap.Visible = false;
            this.panelPaint.Visible = false;
            actualList = null;
            // With both cleared, undo and redo go to the survey history, and the arrow keys and
            // zoom leave the views alone.
            actualMap = null;

            this.panelData.Visible = true;
            if (sel == 1) this.toolBarData.ImageIndex = 0;
            else if (sel == 2) this.toolBarData.ImageIndex = 1;
            else if (sel == 3) this.toolBarData.ImageIndex = 1 - this.toolBarData.ImageIndex;
            if (this.toolBarData.ImageIndex == 1)
            {
                this.dataGridRef.Visible = true;
                activeGrid = dataGridRef;
                numColumns = 5;
            }
            else
            {
                this.dataGridRef.Visible = false;
                activeGrid = dataGrid;
                numColumns = 6;
            }

            this.toolBarData.Pushed = true;
            activeGrid.Focus();
            // Refreshes undo and redo for the survey history now that actualList is null.
            menu_Enable(null, EventArgs.Empty);
        }

        /// <summary>
        /// A reference opens in the reference grid at column 0. For a station, column 1 (to) is
        /// selected when its to equals its num, and column 0 (from) otherwise, so the cell holding
        /// the station's own number becomes current. A null station just shows the station grid.
        /// </summary>
        private void SwitchToData(Station at)
        {
            if (at == null)
            {
                SwitchToData(1);
            }
            else if (at is Reference)
            {
                SwitchToData(2);
                dataGridRef.CurrentCell = new DataGridCell(at.idx, 0);
            }
            else
            {
                SwitchToData(1);
                int col = at.to == at.num ? 1 : 0;
                dataGrid.CurrentCell = new DataGridCell(at.idx, col);
            }
        }

        private void SwitchToMap()
        {
            CloseGridEdit(false);

            this.toolBarData.Pushed = false;
            this.toolBarSketch.Pushed = false;

            this.panelData.Visible = false;
            this.panelPaint.Visible = false;
            activeGrid = null;
            // The map gets dummy as its history, so undo on the map never touches the survey's
            // grid edits.
            actualList = dummy;
            actualMap = mapMap;

            this.panelMap.Visible = true;
            this.toolBarMap.Pushed = true;
            menu_Enable(null, EventArgs.Empty);
            mapView.Setup();
            mapView.Focus();
        }

        /// <summary>
        /// With a station, the map origin is set to its x and y after survey.Update. With null, the
        /// map keeps its origin.
        /// </summary>
        private void SwitchToMap(Station at)
        {
            if (at != null)
            {
                survey.Update();
                mapMap.SetOrigin(at.x, at.y);
            }
            SwitchToMap();
        }

        /// <summary>
        /// sel means 1 for plan, 2 for side view, 3 to toggle and 0 to keep the last one.
        /// ImageIndex 3 stands for plan and 4 for side, so 7 - index maps 3 to 4 and 4 to 3.
        /// </summary>
        private void SwitchToSketch(int sel)
        {
            CloseGridEdit(false);

            this.toolBarData.Pushed = false;
            this.toolBarMap.Pushed = false;

            this.panelData.Visible = false;
            this.panelMap.Visible = false;
            activeGrid = null;

            if (sel == 1) this.toolBarSketch.ImageIndex = 3;
            else if (sel == 2) this.toolBarSketch.ImageIndex = 4;
            else if (sel == 3) this.toolBarSketch.ImageIndex = 7 - this.toolBarSketch.ImageIndex;
            if (this.toolBarSketch.ImageIndex == 3)
            {
                // There is no context menu while cornerMove is on, the same rule that symbol_Click
                // applies.
                sketchView.ContextMenu = sketchView.cornerMove ? null : planContextMenu;
                actualList = outline;
                actualMap = outlineMap;
                sketchView.Setup(outline, outlineMap, false);
            }
            else
            {
                sketchView.ContextMenu = sketchView.cornerMove ? null : sideContextMenu;
                actualList = sideview;
                actualMap = sideviewMap;
                sketchView.Setup(sideview, sideviewMap, true);
            }

            this.toolBarSketch.Pushed = true;
            this.panelPaint.Visible = true;
            menu_Enable(null, EventArgs.Empty);
            sketchView.Invalidate();
            sketchView.Focus();
        }

        /// <summary>
        /// The plan origin takes the station's x and y and the side-view origin its d and h. Both
        /// are set, so either sketch opens on the station whichever one sel picks.
        /// </summary>
        private void SwitchToSketch(Station at, int sel)
        {
            if (at != null)
            {
                survey.Update();
                outlineMap.SetOrigin(at.x, at.y);
                sideviewMap.SetOrigin(at.d, at.h);
            }
            SwitchToSketch(sel);
        }

        /// <summary>
        /// A dialog is shown when ask is true or when the name has no extension, which covers a
        /// new, unnamed survey. Any exception from the dialog or the write is shown and turns
        /// into Abort. Callers treat Abort differently from Cancel.
        /// </summary>
        private DialogResult SaveFile(string name, bool ask)
        {
            DialogResult ret = DialogResult.OK;

            try
            {
                if (ask || !Path.HasExtension(name))
                {
                    // The dialog starts at the current file name. Config.actualFile changes only
                    // when the user confirms with OK.
                    saveFileDialog.FileName = Config.actualFile;
                    ret = saveFileDialog.ShowDialog();
                    name = saveFileDialog.FileName;
                    if (ret == DialogResult.OK && Config.actualFile != name)
                    {
                        Config.actualFile = name;
                    }
                }

                if (ret == DialogResult.OK)
                {
                    // Write runs only after OK. After Cancel nothing is written and Cancel is
                    // returned.
                    dataSet.Write(name);
                    DataSet.Reset();
                }
            }
            catch
            {
                ret = DialogResult.Abort;
                // fileError's text is the message prefix, and the failing file name follows it.
                MessageBox.Show(fileError.Text + name);
            }
            return ret;
        }

        /// <summary>
        /// Returns false only when the user cancels, whether at the question or in the save dialog.
        /// Yes saves, and a failed save returns Abort, which is not Cancel, so the caller still
        /// goes on. No goes on without saving, and data that is not dirty skips the question.
        /// </summary>
        internal bool SaveDialog()
        {
            if (DataSet.Dirty)
            {
                DialogResult res = MessageBox.Show(
                    saveChanges.Text, this.Text,
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1);
                if (res == DialogResult.Yes)
                {
                    res = SaveFile(Config.actualFile, false);
                }
                if (res == DialogResult.Cancel)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// On each tick, once a second by the designer interval, asks Link.Poll for one shot. A
        /// shot becomes a station with undefined from and to ids and a trip index from Trip.NewIdx,
        /// and the survey appends it.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            int dist;
            short azimuth, incl;
            byte roll;

            if (Link.Poll(out dist, out azimuth, out incl, out roll))
            {
                Station newShot = new Station(ID.UNDEF, ID.UNDEF, dist, azimuth, incl, roll, Trip.NewIdx());
                survey.AppendNew(newShot);

                sketchView.Invalidate();
                mapView.Invalidate();
                // The grid follows the new shot only if its last row was current before the
                // append. Example: with 5 rows and row 4 current, the append makes 6 rows and 4 ==
                // 6 - 2, so row 5 is selected. With row 2 current nothing moves.
                if (dataGrid.CurrentCell.RowNumber == database.Count - 2)
                {
                    SelectLast(false);
                }
            }

            // The backup check runs on every tick, whether or not a shot arrived.
            dataSet.CheckBackup();
        }

        /// <summary>
        /// Link.appActive follows the window's activation: true here and false in Form_Deactivate.
        /// </summary>
        private void Form_Activated(object sender, EventArgs e)
        {
            Link.appActive = true;
            if (!Config.titleVisible)
                this.WindowState = FormWindowState.Maximized;
        }

        /// <summary>
        /// Leaving the window always returns it to Normal, and Form_Activated maximizes it again if
        /// the title is hidden.
        /// </summary>
        private void Form_Deactivate(object sender, EventArgs e)
        {
            Link.appActive = false;
            this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Runs only after Form_Closing let the close go ahead. It stops Power and resets the data
        /// set state.
        /// </summary>
        private void Form_Closed(object sender, EventArgs e)
        {
            Power.Stop();
            DataSet.Reset();
        }

        /// <summary>
        /// Asks about unsaved survey data first and calibration data second. The second question is
        /// skipped once the first is cancelled, and Link.Cleanup runs only when the close goes
        /// ahead.
        /// </summary>
        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!SaveDialog() || !calibForm.SaveDialog())
                e.Cancel = true;
            else
                Link.Cleanup();
        }

        private void Form_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// KeyPreview is on, so the form sees these keys before the focused control does.
        /// </summary>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            Keys keyCode = e.KeyCode;

            switch (keyCode)
            {
                case Keys.Tab:
                    // Tab saves the open data field and opens the next one, as MoveGridEdit
                    // describes.
                    MoveGridEdit();
                    break;

                case Keys.Return:
                    // Return closes and saves only the one-line data editor. With the comment box
                    // open it does nothing here.
                    if (textData.Visible)
                        CloseGridEdit(true);
                    break;

                case Keys.Up:
                    // The arrow keys shift the map or sketch on screen by an eighth of the sketch
                    // view's width, for example 30 pixels for a 240-pixel-wide view. In the data
                    // panel actualMap is null and nothing moves.
                    if (actualMap != null) actualMap.MoveOrigin(0, -(sketchView.Width >> 3));
                    break;

                case Keys.Down:
                    if (actualMap != null) actualMap.MoveOrigin(0, +(sketchView.Width >> 3));
                    break;

                case Keys.Left:
                    if (actualMap != null) actualMap.MoveOrigin(-(sketchView.Width >> 3), 0);
                    break;

                case Keys.Right:
                    if (actualMap != null) actualMap.MoveOrigin(+(sketchView.Width >> 3), 0);
                    break;

                case Keys.Add:
                    PlusMinus(+1);
                    break;

                case Keys.Subtract:
                    PlusMinus(-1);
                    break;

                // While the sketch panel shows, the digits pick a tool: 1 for move, 2 to 7 for the
                // six pens, 8 for erase. 9 passes null, which symbol_Click turns into offset mode.
                case Keys.D1:
                    if (panelPaint.Visible) symbol_Click(pictMove, EventArgs.Empty);
                    break;

                case Keys.D2:
                    if (panelPaint.Visible) symbol_Click(pictBlack, EventArgs.Empty);
                    break;

                case Keys.D3:
                    if (panelPaint.Visible) symbol_Click(pictGray, EventArgs.Empty);
                    break;

                case Keys.D4:
                    if (panelPaint.Visible) symbol_Click(pictBrown, EventArgs.Empty);
                    break;

                case Keys.D5:
                    if (panelPaint.Visible) symbol_Click(pictBlue, EventArgs.Empty);
                    break;

                case Keys.D6:
                    if (panelPaint.Visible) symbol_Click(pictRed, EventArgs.Empty);
                    break;

                case Keys.D7:
                    if (panelPaint.Visible) symbol_Click(pictGreen, EventArgs.Empty);
                    break;

                case Keys.D8:
                    if (panelPaint.Visible) symbol_Click(pictDelete, EventArgs.Empty);
                    break;    

                case Keys.D9:
                    if (panelPaint.Visible) symbol_Click(null, EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// The first tap only selects a cell. A tap inside the cell that is already current sets
        /// cellClicked, and Click or DoubleClick then opens the editor. Any open editor is saved
        /// first; one with a refused value stays open on its own cell.
        /// </summary>
        private void dataGrid_MouseDown(object sender, MouseEventArgs e)
        {
            CloseGridEdit(true);
            // If the save was refused, the data box is still open and this tap must not count as a
            // tap on a cell.
            if (textData.Visible)
            {
                cellClicked = false;
                return;
            }

            try
            {
                // activeCell records the grid's current cell, and the bounds test decides whether
                // the tap landed inside it. Any exception, for example with no current row, is
                // swallowed, and the tap then counts only as a selection.
                activeCell = activeGrid.CurrentCell;
                if (activeGrid.GetCellBounds(activeCell.RowNumber, activeCell.ColumnNumber).Contains(e.X, e.Y))
                {
                    cellClicked = true;
                }
            }
            catch
            {
            }
        }

        private void dataGrid_Click(object sender, EventArgs e)
        {
            if (cellClicked) OpenGridEdit();
            else if (textData.Visible)
            {
                // The grid has moved to the tapped cell; a refused value keeps its own.
                activeGrid.CurrentCell = activeCell;
                textData.Focus();
            }
        }

        /// <summary>
        /// A double tap outside the current cell that lands on a column header jumps to column 0 of
        /// the last row. Any exception from setting that cell, as on an empty list, is swallowed.
        /// </summary>
        private void dataGrid_DoubleClick(object sender, EventArgs e)
        {
            if (cellClicked) OpenGridEdit();
            else
            {
                contextPos = activeGrid.PointToClient(MousePosition);
                DataGrid.HitTestInfo hit = activeGrid.HitTest(contextPos.X, contextPos.Y);
                if (hit.Type == DataGrid.HitTestType.ColumnHeader)
                {
                    try
                    {
                        activeGrid.CurrentCell = new DataGridCell(((BindingSource)activeGrid.DataSource).Count - 1, 0);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Both grids raise this event. Moving to another cell saves an open editor first.
        /// survey.selectedRow is then always taken from the station grid's current row through
        /// Survey.First, even when the reference grid raised the event.
        /// </summary>
        private void dataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            CloseGridEdit(true);
            survey.selectedRow = Survey.First(database, dataGrid.CurrentCell.RowNumber);
        }

        /// <summary>
        /// Opens an editor for activeCell. The comment column gets textComm with the whole comment,
        /// read-only on a row that is not writable. Other columns get textData over the cell, and
        /// only on writable rows. While an editor is open, undo acts as cancel.
        /// </summary>
        private void OpenGridEdit()
        {
            if (activeGrid != null)
            {
                BindingSource bs = (BindingSource)activeGrid.DataSource;

                textComm.ReadOnly = false;
                if (activeCell.ColumnNumber == numColumns - 1)
                {
                    // The comment text is read with Get(5) in either grid.
                    textComm.Text = ((Station)bs[activeCell.RowNumber]).Get(5);
                    if (Survey.Writable(bs, activeCell.RowNumber))
                    {
                        try
                        {
                            // Any exception from Input.Enable is ignored, and the editor opens
                            // anyway.
                            Input.Enable();
                        }
                        catch
                        {
                        }

                        // The whole text is selected, so typing replaces it.
                        textComm.SelectionStart = 0;
                        textComm.SelectionLength = textComm.TextLength;
                    }
                    else
                    {
                        textComm.ReadOnly = true;
                    }
                    textComm.Visible = true;
                    textComm.Focus();
                }
                else if (Survey.Writable(bs, activeCell.RowNumber))
                {
                    Rectangle cellBounds = activeGrid.GetCellBounds(activeCell.RowNumber, activeCell.ColumnNumber);
                    int height = textData.Size.Height;
                    // Centres the box vertically on the cell. Example: a cell with top 40 and
                    // height 16 and a box 20 high give y = 40 - ((20 - 16) >> 1) = 38.
                    int y = cellBounds.Top - ((height - cellBounds.Height) >> 1);
                    int reserved = 0;
                    try
                    {
                        reserved = Input.Enable();
                    }
                    catch
                    {
                    }
                    // reserved is the lowest y that the box's bottom may reach, and a box that
                    // would pass it is lifted above it. Example: reserved 200, height 20 and y 190
                    // give 210 > 200, so y becomes 179.
                    if (y + height > reserved)
                    {
                        y = reserved - height - 1;
                    }

                    // The box reaches 4 pixels past the cell on each side, with its left edge kept
                    // at 0 or more. A cell at x 2 and 30 wide gives x 0 and width 38.
                    textData.Location = new Point(Math.Max(cellBounds.Left - 4, 0), y);
                    textData.Size = new Size(cellBounds.Width + 8, height);
                    // The editor starts from the text that the grid shows in that cell.
                    textData.Text = (string)activeGrid[activeCell.RowNumber, activeCell.ColumnNumber];
                    textData.Visible = true;
                    textData.Focus();
                    textData.SelectionStart = 0;
                    textData.SelectionLength = textData.TextLength;
                }

                // Undo stays enabled as the way to drop the edit, through CloseGridEdit(false) in
                // the undo handlers. Redo and plus/minus stay off until CloseGridEdit turns them
                // back on.
                toolBarUndo.Enabled = true;
                toolBarRedo.Enabled = false;
                toolBarPlus.Enabled = false;
                toolBarMinus.Enabled = false;
            }
        }

        /// <summary>
        /// With save true, the editor text goes through survey.Change into activeCell. With false,
        /// it is dropped. A comment is always written to column 5, whichever grid is active.
        /// </summary>
        private void CloseGridEdit(bool save)
        {
            if (activeGrid != null)
            {
                BindingSource bs = (BindingSource)activeGrid.DataSource;

                if (textData.Visible)
                {
                    if (save)
                    {
                        survey.Change(bs, activeCell.RowNumber, activeCell.ColumnNumber, textData.Text);
                        // A value refused by Change sets Station.error. The box then stays open,
                        // and the method returns before it refreshes the toolbar or clears
                        // cellClicked.
                        if (Station.error) return;
                    }
                    textData.Visible = false;
                    try
                    {
                        Input.Disable();
                    }
                    catch
                    {
                    }
                }
                else if (textComm.Visible)
                {
                    if (save)
                    {
                        // A comment is saved without a Station.error check, so the comment box
                        // always closes.
                        survey.Change(bs, activeCell.RowNumber, 5, textComm.Text);
                    }
                    textComm.Visible = false;
                    try
                    {
                        Input.Disable();
                    }
                    catch
                    {
                    }
                }
            }

            // This part runs whether or not an editor was open, so the Switch methods and
            // CurrentCellChanged can call this method at any time.
            menu_Enable(null, EventArgs.Empty);
            toolBarPlus.Enabled = true;
            toolBarMinus.Enabled = true;
            cellClicked = false;
        }

        private void MoveGridEdit()
        {
            // Only the data box advances. With only textComm open, Tab just clears cellClicked.
            if (textData.Visible)
            {
                CloseGridEdit(true);
                if (Station.error) return;
                // Tab moves through columns 0 to numColumns - 2, and reaching the comment column
                // wraps to column 0 of the next row. Example in the station grid: at row 7, column
                // 4 becomes 5, which is >= 5, so the editor moves to row 8, column 0.
                activeCell.ColumnNumber++;
                if (activeCell.ColumnNumber >= numColumns - 1)
                {
                    activeCell.ColumnNumber = 0;
                    ++activeCell.RowNumber;
                    if (activeGrid == dataGridRef)
                    {
                        // Past the last row a blank row is appended: a reference with an undefined
                        // id, or a station with undefined ids and a trip index from Trip.NewIdx.
                        // Tab can therefore keep entering data without the menu.
                        if (activeCell.RowNumber >= references.Count)
                        {
                            survey.Append(references, new Reference(ID.UNDEF, new MetricLocation()));
                        }
                    }
                    else
                    {
                        if (activeCell.RowNumber >= database.Count)
                        {
                            survey.Append(database, new Station(ID.UNDEF, ID.UNDEF, Trip.NewIdx()));
                        }
                    }
                }
                activeGrid.CurrentCell = activeCell;
                OpenGridEdit();
            }
            cellClicked = false;
        }

        /// <summary>
        /// Undo and redo follow actualList's history while a map or sketch shows, and the survey's
        /// history otherwise. Internal calls pass null. A non-null sender marks the data dirty, and
        /// when that sender is database or references, the matching grid is brought up.
        /// </summary>
        private void menu_Enable(object sender, EventArgs e)
        {
            if (actualList != null)
            {
                toolBarUndo.Enabled = actualList.CanUndo();
                toolBarRedo.Enabled = actualList.CanRedo();
            }
            else
            {
                toolBarUndo.Enabled = undo.CanUndo();
                toolBarRedo.Enabled = undo.CanRedo();
            }
            if (sender != null)
            {
                DataSet.MakeDirty();
                if (sender == database)
                    SwitchToData(1);
                if (sender == references)
                    SwitchToData(2);
            }
        }

        /// <summary>
        /// In the data panel only the station grid reacts, where survey.Increment changes the
        /// current cell by inc. In a view a positive inc calls Larger, a negative one Smaller, and
        /// zero does nothing.
        /// </summary>
        private void PlusMinus(int inc)
        {
            if (this.panelData.Visible)
            {
                if (activeGrid == dataGrid)
                {
                    DataGridCell current = activeGrid.CurrentCell;
                    survey.Increment(current.RowNumber, current.ColumnNumber, inc);
                }
            }
            else
            {
                if (inc > 0) actualMap.Larger();
                else if (inc < 0) actualMap.Smaller();
            }
        }

        private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            ToolBarButton btn = e.Button;

            if (btn == toolBarPlus)
            {
                PlusMinus(+1);
            }
            else if (btn == toolBarMinus)
            {
                PlusMinus(-1);
            }
            else if (btn == toolBarUndo)
            {
                // With an editor open, undo discards the editor instead of stepping back in a
                // history.
                if (textComm.Visible || textData.Visible) CloseGridEdit(false);
                else if (actualList != null) actualList.Undo(sketchView);
                else undo.DoUndo();
            }
            else if (btn == toolBarRedo)
            {
                if (actualList != null) actualList.Redo(sketchView);
                else undo.DoRedo();
            }

            else if (btn == toolBarData)
            {
                // A click on the data button while it is already pushed toggles between the grids.
                // Otherwise it shows the grid used last. The sketch button below follows the same
                // rule.
                if (toolBarData.Pushed) SwitchToData(3); else SwitchToData(0);
            }
            else if (btn == toolBarMap)
            {
                SwitchToMap();
            }
            else if (btn == toolBarSketch)
            {
                if (toolBarSketch.Pushed) SwitchToSketch(3); else SwitchToSketch(0);
            }
        }

        /// <summary>
        /// Resets all tool state and then sets the one picked: a pen for each of the six colours,
        /// erase, move (cornerMove off), or offset for a null sender. cornerMove stays true for
        /// every tool except move, which shows the four corner boxes and removes the context menu.
        /// Picking move brings back the plan or side context menu.
        /// </summary>
        private void symbol_Click(object sender, EventArgs e)
        {
            PictureBox pictBox = (PictureBox)sender;
            this.pictSelBlack.Visible = false;
            this.pictSelGray.Visible = false;
            this.pictSelBrown.Visible = false;
            this.pictSelBlue.Visible = false;
            this.pictSelGreen.Visible = false;
            this.pictSelRed.Visible = false;
            this.pictSelDelete.Visible = false;
            this.pictSelMove.Visible = false;

            sketchView.erase = false;
            sketchView.offset = false;
            sketchView.pen = null;
            sketchView.cornerMove = true;
            // XSection.actual is cleared with every change of tool.
            XSection.actual = null;

            if (pictBox == pictBlack)
            {
                sketchView.pen = black;
                this.pictSelBlack.Visible = true;
            }
            else if (pictBox == pictGray)
            {
                sketchView.pen = gray;
                this.pictSelGray.Visible = true;
            }
            else if (pictBox == pictBrown)
            {
                sketchView.pen = brown;
                this.pictSelBrown.Visible = true;
            }
            else if (pictBox == pictBlue)
            {
                sketchView.pen = blue;
                this.pictSelBlue.Visible = true;
            }
            else if (pictBox == pictGreen)
            {
                sketchView.pen = green;
                this.pictSelGreen.Visible = true;
            }
            else if (pictBox == pictRed)
            {
                sketchView.pen = red;
                this.pictSelRed.Visible = true;
            }
            else if (pictBox == pictDelete)
            {
                sketchView.erase = true;
                this.pictSelDelete.Visible = true;
            }
            else if (pictBox == pictMove)
            {
                sketchView.cornerMove = false;
                this.pictSelMove.Visible = true;
            }
            else if (pictBox == null)
            {
                sketchView.offset = true;
            }

            sketchView.ContextMenu = sketchView.cornerMove ? null : (actualList == sideview ? sideContextMenu : planContextMenu);
            this.moveLD.Visible = sketchView.cornerMove;
            this.moveRD.Visible = sketchView.cornerMove;
            this.moveLU.Visible = sketchView.cornerMove;
            this.moveRU.Visible = sketchView.cornerMove;

            sketchView.ResetFocus();
        }

        /// <summary>
        /// Each port item is checked when its text equals Config.portName, and n counts the
        /// matches. The custom item is checked when nothing matched and the name is not empty, for
        /// example a name such as COM12 that is not in the list.
        /// </summary>
        private void menuOpt_Popup(object sender, EventArgs e)
        {
            menuTitle.Checked = Config.titleVisible;
            menuSmart.Checked = Config.smartMode;
            menuReverse.Checked = Config.reverse;
            menuDeg.Checked = Config.fullCircle == 360;
            menuGrad.Checked = Config.fullCircle == 400;
            menuMeter.Checked = Config.unit == Config.METER;
            menuFeet.Checked = Config.unit == Config.FEET;

            string name = Config.portName;
            int i = 0, n = 0;
            while (i < menuPort.MenuItems.Count)
            {
                MenuItem mi = menuPort.MenuItems[i];
                mi.Checked = mi.Text == name;
                if (mi.Checked) ++n;
                ++i;
            }
            menuNone.Checked = name == "";
            menuComX.Checked = n == 0 && !menuNone.Checked;
        }

        /// <summary>
        /// An empty name means no port. Link.Close follows this and every other port change.
        /// </summary>
        private void menuNone_Click(object sender, EventArgs e)
        {
            Config.portName = "";
            Link.Close();
        }

        /// <summary>
        /// The item's text is itself the port name.
        /// </summary>
        private void menuCom_Click(object sender, System.EventArgs e)
        {
            Config.portName = ((MenuItem)sender).Text;
            Link.Close();
        }

        private void menuComX_Click(object sender, EventArgs e)
        {
            Form pf = new PortForm();
            pf.ShowDialog();
        }

        private void menuTitle_Click(object sender, EventArgs e)
        {
            if (!Config.titleVisible)
            {
                this.WindowState = FormWindowState.Normal;
                Config.titleVisible = true;
            }
            else
            {
                this.WindowState = FormWindowState.Maximized;
                Config.titleVisible = false;
            }
        }

        private void menuSmart_Click(object sender, EventArgs e)
        {
            Config.smartMode = !Config.smartMode;
        }

        private void menuReverse_Click(object sender, EventArgs e)
        {
            Config.reverse = !Config.reverse;
        }

        /// <summary>
        /// paintAll also decides, in the context menus, whether a read-only station may open the
        /// plan sketch.
        /// </summary>
        private void menuAll_Click(object sender, EventArgs e)
        {
            Config.paintAll = !Config.paintAll;
            sketchView.Invalidate();
        }

        /// <summary>
        /// Only the station grid is repainted here.
        /// </summary>
        private void menuDeg_Click(object sender, EventArgs e)
        {
            Config.fullCircle = 360;
            dataGrid.Invalidate();
        }

        private void menuGrad_Click(object sender, EventArgs e)
        {
            Config.fullCircle = 400;
            dataGrid.Invalidate();
        }

        private void menuMeter_Click(object sender, EventArgs e)
        {
            Config.metricUnits = true;
            dataGrid.Invalidate();
            mapView.Invalidate();
            sketchView.Invalidate();
        }

        private void menuFeet_Click(object sender, EventArgs e)
        {
            Config.metricUnits = false;
            dataGrid.Invalidate();
            mapView.Invalidate();
            sketchView.Invalidate();
        }

        /// <summary>
        /// Follows the toolbar's rule: during an edit undo means cancel and redo is off, and
        /// otherwise both follow the active history. It then refreshes the Bluetooth and options
        /// submenus, because neither has a Popup handler of its own.
        /// </summary>
        private void menuMenu_Popup(object sender, EventArgs e)
        {
            if (textData.Visible || textComm.Visible)
            {
                menuUndo.Enabled = true;
                menuRedo.Enabled = false;
            }
            else
            {
                if (actualList != null)
                {
                    menuUndo.Enabled = actualList.CanUndo();
                    menuRedo.Enabled = actualList.CanRedo();
                }
                else
                {
                    menuUndo.Enabled = undo.CanUndo();
                    menuRedo.Enabled = undo.CanRedo();
                }
            }

            menuBT_Popup(null, e);
            menuOpt_Popup(null, e);
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void menuUndo_Click(object sender, EventArgs e)
        {
            if (textData.Visible || textComm.Visible) CloseGridEdit(false);
            else if (actualList != null) actualList.Undo(sketchView);
            else undo.DoUndo();
        }

        /// <summary>
        /// Unlike undo, redo does not close an open editor. menuMenu_Popup keeps this item disabled
        /// while an editor is open.
        /// </summary>
        private void menuRedo_Click(object sender, EventArgs e)
        {
            if (actualList != null) actualList.Redo(sketchView);
            else undo.DoRedo();
        }

        /// <summary>
        /// After the save question, clears the survey, trips and dirty state and puts back the
        /// default first station, as the constructor does. It then resets both drawings with true,
        /// forgets the file name and resets the map transform.
        /// </summary>
        private void menuNewCave_Click(object sender, EventArgs e)
        {
            if (SaveDialog())
            {
                survey.Reset();
                survey.SetBoundary();
                Trip.Reset();
                DataSet.Reset();
                database.Add(new Station(ID.DEFAULT, ID.UNDEF, -1));
                survey.Invalidate();
                outline.Reset(true);
                sideview.Reset(true);
                Config.actualFile = "";
                sketchView.Invalidate();
                mapView.Invalidate();
                mapView.map.Reset();
            }
        }

        /// <summary>
        /// Without a file name this is the same as starting a new cave. Otherwise the file name
        /// becomes "new" in the current data directory and dataSet.Load gets an empty name. The
        /// drawings are reset with false here, not with true as in menuNewCave_Click.
        /// </summary>
        private void menuNew_Click(object sender, EventArgs e)
        {
            if (SaveDialog())
            {
                if (Config.actualFile == "")
                {
                    menuNewCave_Click(sender, e);
                }
                else
                {
                    Config.actualFile = Path.Combine(DataSet.ActualDirectory(), "new");
                    Cursor.Current = Cursors.WaitCursor;
                    dataSet.Load("");
                    DataSet.Reset();
                    outline.Reset(false);
                    sideview.Reset(false);
                    SelectLast(true);
                    sketchView.Invalidate();
                    mapView.Invalidate();
                    Cursor.Current = null;
                }
            }
        }

        /// <summary>
        /// The chosen name becomes the current file before loading. If Load returns false, the
        /// error message shows that name.
        /// </summary>
        private void menuOpen_Click(object sender, EventArgs e)
        {
            if (SaveDialog())
            {
                openFileDialog.FileName = Config.actualFile;
                openFileDialog.InitialDirectory = DataSet.ActualDirectory();
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string name = openFileDialog.FileName;
                    if (Config.actualFile != name)
                    {
                        Config.actualFile = name;
                    }

                    Cursor.Current = Cursors.WaitCursor;

                    if (dataSet.Load(name))
                    {
                        DataSet.Reset();
                        SelectLast(true);
                        sketchView.Invalidate();
                        mapView.Invalidate();
                    }
                    else
                    {
                        MessageBox.Show(fileError.Text + name);
                    }
                    Cursor.Current = null;
                }
            }
        }

        private void menuSave_Click(object sender, EventArgs e)
        {
            SaveFile(Config.actualFile, false);
        }

        private void menuSaveAs_Click(object sender, EventArgs e)
        {
            SaveFile(Config.actualFile, true);
        }

        private void menuCalib_Click(object sender, EventArgs e)
        {
            this.calibForm.ShowDialog();
            // The dialog's Deactivate told the link that the application went to the back, and
            // Mono raises no Activated on this window when a modal dialog closes.
            Link.appActive = true;
        }

        private void menuInfo_Click(object sender, EventArgs e)
        {
            infoForm.ShowDialog();
        }

        /// <summary>
        /// TripForm gets no trip here and true as its last argument. menuSTrip_Click passes the
        /// row's trip and the row's writability instead.
        /// </summary>
        private void menuTrip_Click(object sender, EventArgs e)
        {
            Form tripForm = new TripForm(null, survey, true);
            tripForm.ShowDialog();
        }

        /// <summary>
        /// Runs before the menu shows and fixes contextPos and contextStation for the click
        /// handlers. Row -1 means the tap hit no row, and most items then stay disabled. Insert
        /// still works below the rows, where it appends, but not on the column header.
        /// </summary>
        private void dataContextMenu_Popup(object sender, EventArgs e)
        {
            contextPos = dataGrid.PointToClient(MousePosition);
            DataGrid.HitTestInfo hit = dataGrid.HitTest(contextPos.X, contextPos.Y);
            int row = hit.Row;
            contextStation = null;
            if (row >= 0)
                contextStation = (Station)database[Survey.First(database, row)];

            this.menuComment.Enabled = row >= 0;
            this.menuSTrip.Enabled = row >= 0 && ((Station)database[row]).trip >= 0;
            this.menuDelete.Enabled = Survey.Writable(database, row);
            this.menuInsert.Enabled = (row < 0 && hit.Type != DataGrid.HitTestType.ColumnHeader)
                || Survey.Writable(database, row);
            this.menuCopy.Enabled = row >= 0;
            this.menuPaste.Enabled = clipboard != null && Survey.Writable(database, row);
            this.menuToBranch.Enabled = Survey.Writable(database, row);
            // The branch item's text shows the direction, swapping -> and <- according to
            // survey.ToBack.
            if (survey.ToBack(row))
            {
                this.menuToBranch.Text = this.menuToBranch.Text.Replace("->", "<-");
            }
            else
            {
                this.menuToBranch.Text = this.menuToBranch.Text.Replace("<-", "->");
            }
            this.menuRenum.Enabled = Survey.Writable(database, row);
            this.menuStart.Enabled = row >= 0;
            this.menuCont.Enabled = row >= 0;
            this.menuD2M.Enabled = contextStation != null;
            // A jump to the plan sketch needs a writable station unless paintAll is on. A jump to
            // the side view always needs one.
            this.menuD2O.Enabled = contextStation != null && (Config.paintAll || !contextStation.readOnly);
            this.menuD2S.Enabled = contextStation != null && !contextStation.readOnly;
        }

        /// <summary>
        /// Uses the same rules as the station menu, except that the reference is taken straight
        /// from the hit row.
        /// </summary>
        private void refContextMenu_Popup(object sender, EventArgs e)
        {
            contextPos = dataGridRef.PointToClient(MousePosition);
            DataGrid.HitTestInfo hit = dataGridRef.HitTest(contextPos.X, contextPos.Y);
            int row = hit.Row;
            contextStation = null;
            if (row >= 0)
                contextStation = (Reference)references[row];

            this.menuRComm.Enabled = row >= 0;
            this.menuRDelete.Enabled = Survey.Writable(references, row);
            this.menuRInsert.Enabled = (row < 0 && hit.Type != DataGrid.HitTestType.ColumnHeader)
                || Survey.Writable(references, row);
            this.menuRCopy.Enabled = row >= 0;
            this.menuRPaste.Enabled = clipboard != null && Survey.Writable(references, row);
            this.menuRStart.Enabled = row >= 0;
            this.menuR2M.Enabled = contextStation != null;
            this.menuR2O.Enabled = contextStation != null && (Config.paintAll || !contextStation.readOnly);
            this.menuR2S.Enabled = contextStation != null && !contextStation.readOnly;
        }

        /// <summary>
        /// Opens the comment editor on the row under the menu, in column 5, without moving the
        /// grid's current cell.
        /// </summary>
        private void menuComment_Click(object sender, System.EventArgs e)
        {
            activeCell.RowNumber = dataGrid.HitTest(contextPos.X, contextPos.Y).Row;
            if (activeCell.RowNumber >= 0)
            {
                activeCell.ColumnNumber = 5;
                OpenGridEdit();
            }
        }

        private void menuRComment_Click(object sender, System.EventArgs e)
        {
            activeCell.RowNumber = dataGridRef.HitTest(contextPos.X, contextPos.Y).Row;
            if (activeCell.RowNumber >= 0)
            {
                // Column 4 is numColumns - 1 for the reference grid, so OpenGridEdit takes the
                // comment branch.
                activeCell.ColumnNumber = 4;
                OpenGridEdit();
            }
        }

        private void menuSTrip_Click(object sender, EventArgs e)
        {
            int row = dataGrid.HitTest(contextPos.X, contextPos.Y).Row;
            if (row >= 0)
            {
                Station foundAt = (Station)database[row];
                // Rows with a negative trip index are skipped. The row's writability is passed on
                // to TripForm.
                if (foundAt.trip >= 0)
                {
                    Form tripForm = new TripForm(Trip.ByIndex(foundAt.trip), survey, Survey.Writable(database, row));
                    tripForm.ShowDialog();
                }
            }
        }

        private void menuToBranch_Click(object sender, System.EventArgs e)
        {
            DataGrid.HitTestInfo hit = dataGrid.HitTest(contextPos.X, contextPos.Y);
            if (hit.Row >= 0)
            {
                survey.TurnToBranch(hit.Row);
            }
        }

        private void menuRenum_Click(object sender, EventArgs e)
        {
            DataGrid.HitTestInfo hit = dataGrid.HitTest(contextPos.X, contextPos.Y);
            // Row 0 is never renumbered here, even though the menu item's state comes from
            // Survey.Writable alone.
            if (hit.Row > 0)
            {
                survey.Renumber(hit.Row);
            }
        }

        /// <summary>
        /// Picks the id to start from: the from id when column 0 was hit, the to id when column 1
        /// was hit, each only when defined, and the station's num otherwise. Example: a tap in
        /// column 1 of a row whose to is undefined falls back to num. The new row runs from that id
        /// to the id that ID.NewStart returns.
        /// </summary>
        private void menuStart_Click(object sender, System.EventArgs e)
        {
            DataGrid.HitTestInfo hit = dataGrid.HitTest(contextPos.X, contextPos.Y);
            if (hit.Row >= 0)
            {
                Station found = (Station)database[hit.Row];
                ID fromNum = found.num;
                if (hit.Column == 0 && found.from != ID.UNDEF) fromNum = found.from;
                if (hit.Column == 1 && found.to != ID.UNDEF) fromNum = found.to;
                Station null_station = new Station(fromNum, ID.NewStart(survey, fromNum), Trip.NewIdx());
                survey.Append(database, null_station);
                SelectLast(false);
            }
        }

        /// <summary>
        /// Starts a station row at the reference's id. The station grid is shown before SelectLast,
        /// so the new row becomes current where it can be seen.
        /// </summary>
        private void menuRStart_Click(object sender, EventArgs e)
        {
            DataGrid.HitTestInfo hit = dataGridRef.HitTest(contextPos.X, contextPos.Y);
            if (hit.Row >= 0)
            {
                Reference found = (Reference)references[hit.Row];
                Station null_station = new Station(found.num, ID.NewStart(survey, found.num), Trip.NewIdx());
                survey.Append(database, null_station);
                SwitchToData(1);
                SelectLast(false);
            }
        }

        /// <summary>
        /// Picks the id to start from as menuStart_Click does, but the new row's to stays
        /// undefined.
        /// </summary>
        private void menuCont_Click(object sender, EventArgs e)
        {
            DataGrid.HitTestInfo hit = dataGrid.HitTest(contextPos.X, contextPos.Y);
            if (hit.Row >= 0)
            {
                Station found = (Station)database[hit.Row];
                ID fromNum = found.num;
                if (hit.Column == 0 && found.from != ID.UNDEF) fromNum = found.from;
                if (hit.Column == 1 && found.to != ID.UNDEF) fromNum = found.to;
                Station null_station = new Station(fromNum, ID.UNDEF, Trip.NewIdx());
                survey.Append(database, null_station);
                SelectLast(false);
            }
        }

        /// <summary>
        /// A tap on the header inserts at row 0, and a tap below the rows appends. An inserted row
        /// takes the trip of the row it goes before, and an appended row gets Trip.NewIdx().
        /// </summary>
        private void menuInsert_Click(object sender, EventArgs e)
        {
            DataGrid.HitTestInfo hit = dataGrid.HitTest(contextPos.X, contextPos.Y);
            int row = hit.Row;
            Station newStation;
            if (row < 0 && hit.Type == DataGrid.HitTestType.ColumnHeader) row = 0;
            if (row >= 0)
            {
                newStation = new Station(ID.UNDEF, ID.UNDEF, ((Station)database[row]).trip);
                survey.Insert(database, newStation, row);
            }
            else
            {
                newStation = new Station(ID.UNDEF, ID.UNDEF, Trip.NewIdx());
                row = database.Count;
                survey.Append(database, newStation);
            }

            // The flags come from the row that the new one was inserted before.
            if (row + 1 < database.Count)
            {
                if (((Station)database[row + 1]).flipped) newStation.flipped = true;
                if (((Station)database[row + 1]).projected) newStation.projected = true;
            }
        }

        private void menuRInsert_Click(object sender, EventArgs e)
        {
            DataGrid.HitTestInfo hit = dataGridRef.HitTest(contextPos.X, contextPos.Y);
            int row = hit.Row;
            Reference newStation;
            // A tap on the header inserts at the top, and a tap below the rows appends.
            if (row < 0 && hit.Type == DataGrid.HitTestType.ColumnHeader) row = 0;
            newStation = new Reference(ID.UNDEF, new MetricLocation());
            if (row >= 0)
            {
                survey.Insert(references, newStation, row);
            }
            else
            {
                survey.Append(references, newStation);
            }
        }

        /// <summary>
        /// Writability was checked when the menu opened, not here.
        /// </summary>
        private void menuDelete_Click(object sender, System.EventArgs e)
        {
            int row = dataGrid.HitTest(contextPos.X, contextPos.Y).Row;
            if (row >= 0)
            {
                survey.Delete(database, row);
            }
        }

        private void menuRDelete_Click(object sender, EventArgs e)
        {
            int row = dataGridRef.HitTest(contextPos.X, contextPos.Y).Row;
            if (row >= 0)
            {
                survey.Delete(references, row);
            }
        }

        private void menuCopy_Click(object sender, System.EventArgs e)
        {
            DataGrid.HitTestInfo hit = dataGrid.HitTest(contextPos.X, contextPos.Y);
            if (hit.Row >= 0)
            {
                // Copies the text of the tapped column, read through Get, into the clipboard that
                // both grids share.
                clipboard = ((Station)database[hit.Row]).Get(hit.Column);
            }
        }

        private void menuRCopy_Click(object sender, EventArgs e)
        {
            DataGrid.HitTestInfo hit = dataGridRef.HitTest(contextPos.X, contextPos.Y);
            if (hit.Row >= 0)
            {
                clipboard = ((Reference)references[hit.Row]).Get(hit.Column);
            }
        }

        private void menuPaste_Click(object sender, EventArgs e)
        {
            DataGrid.HitTestInfo hit = dataGrid.HitTest(contextPos.X, contextPos.Y);
            // Writable is checked again at click time, and the pasted cell then becomes current.
            if (clipboard != null && Survey.Writable(database, hit.Row))
            {
                survey.Change(database, hit.Row, hit.Column, clipboard);
                dataGrid.CurrentCell = new DataGridCell(hit.Row, hit.Column);
            }
        }

        private void menuRPaste_Click(object sender, EventArgs e)
        {
            DataGrid.HitTestInfo hit = dataGridRef.HitTest(contextPos.X, contextPos.Y);
            if (clipboard != null && Survey.Writable(references, hit.Row))
            {
                survey.Change(references, hit.Row, hit.Column, clipboard);
                dataGridRef.CurrentCell = new DataGridCell(hit.Row, hit.Column);
            }
        }

        /// <summary>
        /// Converts the menu position to world coordinates and takes the nearest station within
        /// actualMap.Delta. The map passes true as the fourth argument where the plan sketch passes
        /// Config.paintAll.
        /// </summary>
        private void mapContextMenu_Popup(object sender, EventArgs e)
        {
            contextPos = mapView.PointToClient(MousePosition);
            int x, y;
            actualMap.Screen2World(contextPos.X, contextPos.Y, out x, out y);
            contextStation = survey.Nearest(x, y, actualMap.Delta, true, null, mapView.tapped);
            menuIds.Checked = Config.showMapId;
            menuThick.Checked = Config.thickLines;
            menuM2D.Enabled = contextStation != null;
            menuM2O.Enabled = contextStation != null && (Config.paintAll || !contextStation.readOnly);
            menuM2S.Enabled = contextStation != null && !contextStation.readOnly;
        }

        private void outlineContextMenu_Popup(object sender, EventArgs e)
        {
            contextPos = sketchView.PointToClient(MousePosition);
            int x, y;
            actualMap.Screen2World(contextPos.X, contextPos.Y, out x, out y);
            contextStation = survey.Nearest(x, y, actualMap.Delta, Config.paintAll, null, sketchView.tapped);
            menuRaster.Checked = Config.rasterVisible;
            menuAll.Checked = Config.paintAll;
            menuIdsP.Checked = Config.showSketchId;
            menuThickP.Checked = Config.thickLines;
            menuXSect.Enabled = contextStation != null && !contextStation.readOnly;
            menuO2D.Enabled = menuO2M.Enabled = (contextStation != null);
            menuO2S.Enabled = contextStation != null && !contextStation.readOnly;
        }

        /// <summary>
        /// The side view finds a point with NearestSide and replaces it with what
        /// survey.DefiningStation returns. The flip items work only for a station that is not a
        /// reference.
        /// </summary>
        private void sideContextMenu_Popup(object sender, EventArgs e)
        {
            contextPos = sketchView.PointToClient(MousePosition);
            int x, y;
            actualMap.Screen2World(contextPos.X, contextPos.Y, out x, out y);
            contextStation = survey.NearestSide(x, y, actualMap.Delta, null, sketchView.tapped);
            contextStation = survey.DefiningStation(contextStation);
            if (contextStation != null && !(contextStation is Reference))
            {
                menuFlip.Checked = contextStation.flipped;
                menuFlip.Enabled = true;
                menuFlipAll.Enabled = true;
            }
            else
            {
                menuFlip.Enabled = false;
                menuFlipAll.Enabled = false;
            }
            menuRasterS.Checked = Config.rasterVisible;
            menuIdsS.Checked = Config.showSketchId;
            menuThickS.Checked = Config.thickLines;
            menuXSectH.Enabled = menuXSectV.Enabled = contextStation != null && !contextStation.readOnly;
            menuS2D.Enabled = menuS2M.Enabled = contextStation != null;
            menuS2O.Enabled = contextStation != null && (Config.paintAll || !contextStation.readOnly);
        }

        private void menuRaster_Click(object sender, EventArgs e)
        {
            Config.rasterVisible = !Config.rasterVisible;
            sketchView.Invalidate();
        }

        private void menuIdsS_Click(object sender, System.EventArgs e)
        {
            Config.showSketchId = !Config.showSketchId;
            sketchView.Invalidate();
        }
        private void menuIds_Click(object sender, System.EventArgs e)
        {
            Config.showMapId = !Config.showMapId;
            mapView.Invalidate();
        }

        private void menuThick_Click(object sender, System.EventArgs e)
        {
            Config.thickLines = !Config.thickLines;
            mapView.Invalidate();
            sketchView.Invalidate();
        }

        /// <summary>
        /// The move tool's marker is hidden while a cross section is placed. ReenableMove shows it
        /// again.
        /// </summary>
        private void menuXSect_Click(object sender, EventArgs e)
        {
            XSection.Create(survey, contextStation, false);
            this.pictSelMove.Visible = false;
        }

        private void menuXSectV_Click(object sender, EventArgs e)
        {
            XSection.Create(survey, contextStation, false);
            this.pictSelMove.Visible = false;
        }

        private void menuXSectH_Click(object sender, EventArgs e)
        {
            // This horizontal item passes true, and the other two cross-section items pass false.
            XSection.Create(survey, contextStation, true);
            this.pictSelMove.Visible = false;
        }

        /// <summary>
        /// This method is internal, so code outside the form can show the move marker again.
        /// </summary>
        internal void ReenableMove()
        {
            this.pictSelMove.Visible = true;
        }

        /// <summary>
        /// menuFlip passes false and menuFlipAll true to survey.Flip, and both then repaint the
        /// sketch.
        /// </summary>
        private void menuFlip_Click(object sender, EventArgs e)
        {
            if (contextStation != null && !(contextStation is Reference))
            {
                survey.Flip(contextStation, false);
                sketchView.Invalidate();
            }
        }

        private void menuFlipAll_Click(object sender, EventArgs e)
        {
            if (contextStation != null && !(contextStation is Reference))
            {
                survey.Flip(contextStation, true);
                sketchView.Invalidate();
            }
        }

        private void menuProjection_Click(object sender, EventArgs e)
        {
            if (contextStation != null && !(contextStation is Reference))
            {
                survey.Project(contextStation);
                sketchView.Invalidate();
            }
        }

        /// <summary>
        /// The jump items only pass contextStation on. The Switch methods accept null and then keep
        /// the target view's origin.
        /// </summary>
        private void menuD2M_Click(object sender, EventArgs e)
        {
            SwitchToMap(contextStation);
        }

        private void menuD2O_Click(System.Object sender, System.EventArgs e)
        {
            SwitchToSketch(contextStation, 1);
        }

        private void menuD2S_Click(System.Object sender, System.EventArgs e)
        {
            SwitchToSketch(contextStation, 2);
        }

        private void menuM2D_Click(System.Object sender, System.EventArgs e)
        {
            SwitchToData(contextStation);
        }

        private void menuM2O_Click(System.Object sender, System.EventArgs e)
        {
            SwitchToSketch(contextStation, 1);
        }

        private void menuM2S_Click(System.Object sender, System.EventArgs e)
        {
            SwitchToSketch(contextStation, 2);
        }

        private void menuO2D_Click(System.Object sender, System.EventArgs e)
        {
            SwitchToData(contextStation);
        }

        private void menuO2M_Click(System.Object sender, System.EventArgs e)
        {
            SwitchToMap(contextStation);
        }

        private void menuO2S_Click(System.Object sender, System.EventArgs e)
        {
            SwitchToSketch(contextStation, 2);
        }

        private void menuS2D_Click(System.Object sender, System.EventArgs e)
        {
            SwitchToData(contextStation);
        }

        private void menuS2M_Click(System.Object sender, System.EventArgs e)
        {
            SwitchToMap(contextStation);
        }

        private void menuS2O_Click(System.Object sender, System.EventArgs e)
        {
            SwitchToSketch(contextStation, 1);
        }

        /// <summary>
        /// Connect needs a port name and no connection, and Disconnect needs an open link. The
        /// auto-connect item needs a port name and shows the current setting.
        /// </summary>
        internal void menuBT_Popup(object sender, EventArgs e)
        {
            menuDisconn.Enabled = Link.IsOpen();
            menuConnect.Enabled = Config.portName != "" && !Link.IsConnected();
            menuAuto.Enabled = Config.portName != "";
            menuAuto.Checked = Config.autoConnect;
        }

        internal void menuConnect_Click(object sender, EventArgs e)
        {
            Link.Reconnect();
        }

        internal void menuDisconn_Click(object sender, EventArgs e)
        {
            Link.Close();
        }

        internal void menuAuto_Click(object sender, EventArgs e)
        {
            Config.autoConnect = !Config.autoConnect;
        }

        /// <summary>
        /// Offers the current file name without its folder or extension.
        /// </summary>
        private void menuExpText_Click(object sender, EventArgs e)
        {
            txtFileDialog.FileName = Path.GetFileNameWithoutExtension(Config.actualFile);
            DialogResult ret = txtFileDialog.ShowDialog();
            if (ret == DialogResult.OK)
            {
                Exporter.WriteText(txtFileDialog.FileName, survey);
            }
        }

        /// <summary>
        /// Shares txtFileDialog with the text export and passes both sketches along with the
        /// survey.
        /// </summary>
        private void menuExpTherion_Click(object sender, EventArgs e)
        {
            txtFileDialog.FileName = Path.GetFileNameWithoutExtension(Config.actualFile);
            DialogResult ret = txtFileDialog.ShowDialog();
            if (ret == DialogResult.OK)
            {
                Therion.WriteExport(txtFileDialog.FileName, survey, outline, sideview);
            }
        }

        private void menuExpDXF_Click(object sender, EventArgs e)
        {
            dxfForm.ShowDialog();
        }

        /// <summary>
        /// Uses dxfForm's save dialog directly, without showing dxfForm, and passes false to
        /// WriteDXF.
        /// </summary>
        private void menuExp3D_Click(object sender, EventArgs e)
        {
            dxfForm.saveFileDialog.FileName = Path.GetFileNameWithoutExtension(Config.actualFile);
            DialogResult ret = dxfForm.saveFileDialog.ShowDialog();
            if (ret == DialogResult.OK)
            {
                ThreeD.WriteDXF(dxfForm.saveFileDialog.FileName, survey, false);
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Disposes the designer container, which holds both BindingSource lists, before the form
        /// itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menus, toolbar, panels, grids and dialogs, wires most of the handlers above,
        /// and sets the timer to 1000 ms. Texts, images and positions come from the form's
        /// resources. Afterwards CheckFramework changes the docking and row headers, and the
        /// constructor may change the icon size.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuMenu = new System.Windows.Forms.MenuItem();
            this.menuBluetooth = new System.Windows.Forms.MenuItem();
            this.menuConnect = new System.Windows.Forms.MenuItem();
            this.menuDisconn = new System.Windows.Forms.MenuItem();
            this.menuAuto = new System.Windows.Forms.MenuItem();
            this.menuOpt = new System.Windows.Forms.MenuItem();
            this.menuTitle = new System.Windows.Forms.MenuItem();
            this.menuSmart = new System.Windows.Forms.MenuItem();
            this.menuReverse = new System.Windows.Forms.MenuItem();
            this.menuUnit = new System.Windows.Forms.MenuItem();
            this.menuDeg = new System.Windows.Forms.MenuItem();
            this.menuGrad = new System.Windows.Forms.MenuItem();
            this.menuSep18 = new System.Windows.Forms.MenuItem();
            this.menuMeter = new System.Windows.Forms.MenuItem();
            this.menuFeet = new System.Windows.Forms.MenuItem();
            this.menuPort = new System.Windows.Forms.MenuItem();
            this.menuNone = new System.Windows.Forms.MenuItem();
            this.menuCom0 = new System.Windows.Forms.MenuItem();
            this.menuCom1 = new System.Windows.Forms.MenuItem();
            this.menuCom2 = new System.Windows.Forms.MenuItem();
            this.menuCom3 = new System.Windows.Forms.MenuItem();
            this.menuCom4 = new System.Windows.Forms.MenuItem();
            this.menuCom5 = new System.Windows.Forms.MenuItem();
            this.menuCom6 = new System.Windows.Forms.MenuItem();
            this.menuCom7 = new System.Windows.Forms.MenuItem();
            this.menuCom8 = new System.Windows.Forms.MenuItem();
            this.menuCom9 = new System.Windows.Forms.MenuItem();
            this.menuComX = new System.Windows.Forms.MenuItem();
            this.menuSep20 = new System.Windows.Forms.MenuItem();
            this.menuInfo = new System.Windows.Forms.MenuItem();
            this.menuSep16 = new System.Windows.Forms.MenuItem();
            this.menuTrip = new System.Windows.Forms.MenuItem();
            this.menuCalib = new System.Windows.Forms.MenuItem();
            this.menuSep2 = new System.Windows.Forms.MenuItem();
            this.menuFile = new System.Windows.Forms.MenuItem();
            this.menuNewCave = new System.Windows.Forms.MenuItem();
            this.menuNew = new System.Windows.Forms.MenuItem();
            this.menuOpen = new System.Windows.Forms.MenuItem();
            this.menuSave = new System.Windows.Forms.MenuItem();
            this.menuSaveAs = new System.Windows.Forms.MenuItem();
            this.menuImport = new System.Windows.Forms.MenuItem();
            this.menuExport = new System.Windows.Forms.MenuItem();
            this.menuExpDXF = new System.Windows.Forms.MenuItem();
            this.menuExp3D = new System.Windows.Forms.MenuItem();
            this.menuExpText = new System.Windows.Forms.MenuItem();
            this.menuSep6 = new System.Windows.Forms.MenuItem();
            this.menuUndo = new System.Windows.Forms.MenuItem();
            this.menuRedo = new System.Windows.Forms.MenuItem();
            this.menuSep1 = new System.Windows.Forms.MenuItem();
            this.menuExit = new System.Windows.Forms.MenuItem();
            this.toolBar = new System.Windows.Forms.ToolBar();
            this.toolBarData = new System.Windows.Forms.ToolBarButton();
            this.toolBarMap = new System.Windows.Forms.ToolBarButton();
            this.toolBarSketch = new System.Windows.Forms.ToolBarButton();
            this.toolBarSep = new System.Windows.Forms.ToolBarButton();
            this.toolBarPlus = new System.Windows.Forms.ToolBarButton();
            this.toolBarMinus = new System.Windows.Forms.ToolBarButton();
            this.toolBarUndo = new System.Windows.Forms.ToolBarButton();
            this.toolBarRedo = new System.Windows.Forms.ToolBarButton();
            this.imageList = new System.Windows.Forms.ImageList();
            this.dataContextMenu = new System.Windows.Forms.ContextMenu();
            this.menuComment = new System.Windows.Forms.MenuItem();
            this.menuSTrip = new System.Windows.Forms.MenuItem();
            this.menuSep4 = new System.Windows.Forms.MenuItem();
            this.menuInsert = new System.Windows.Forms.MenuItem();
            this.menuDelete = new System.Windows.Forms.MenuItem();
            this.menuSep8 = new System.Windows.Forms.MenuItem();
            this.menuToBranch = new System.Windows.Forms.MenuItem();
            this.menuRenum = new System.Windows.Forms.MenuItem();
            this.menuStart = new System.Windows.Forms.MenuItem();
            this.menuCont = new System.Windows.Forms.MenuItem();
            this.menuSep3 = new System.Windows.Forms.MenuItem();
            this.menuCopy = new System.Windows.Forms.MenuItem();
            this.menuPaste = new System.Windows.Forms.MenuItem();
            this.menuSep5 = new System.Windows.Forms.MenuItem();
            this.menuD2M = new System.Windows.Forms.MenuItem();
            this.menuD2O = new System.Windows.Forms.MenuItem();
            this.menuD2S = new System.Windows.Forms.MenuItem();
            this.panelPaint = new System.Windows.Forms.Panel();
            this.pictSelDelete = new System.Windows.Forms.PictureBox();
            this.pictSelGreen = new System.Windows.Forms.PictureBox();
            this.pictSelRed = new System.Windows.Forms.PictureBox();
            this.pictSelBlue = new System.Windows.Forms.PictureBox();
            this.pictSelBrown = new System.Windows.Forms.PictureBox();
            this.pictSelGray = new System.Windows.Forms.PictureBox();
            this.pictSelBlack = new System.Windows.Forms.PictureBox();
            this.pictSelMove = new System.Windows.Forms.PictureBox();
            this.pictDelete = new System.Windows.Forms.PictureBox();
            this.pictGreen = new System.Windows.Forms.PictureBox();
            this.pictRed = new System.Windows.Forms.PictureBox();
            this.pictBlue = new System.Windows.Forms.PictureBox();
            this.pictBrown = new System.Windows.Forms.PictureBox();
            this.pictGray = new System.Windows.Forms.PictureBox();
            this.pictBlack = new System.Windows.Forms.PictureBox();
            this.pictMove = new System.Windows.Forms.PictureBox();
            this.moveRD = new System.Windows.Forms.PictureBox();
            this.moveLD = new System.Windows.Forms.PictureBox();
            this.moveRU = new System.Windows.Forms.PictureBox();
            this.moveLU = new System.Windows.Forms.PictureBox();
            this.sketchView = new PocketTopo.SketchView();
            this.planContextMenu = new System.Windows.Forms.ContextMenu();
            this.menuOptP = new System.Windows.Forms.MenuItem();
            this.menuRaster = new System.Windows.Forms.MenuItem();
            this.menuAll = new System.Windows.Forms.MenuItem();
            this.menuIdsP = new System.Windows.Forms.MenuItem();
            this.menuThickP = new System.Windows.Forms.MenuItem();
            this.menuSep15 = new System.Windows.Forms.MenuItem();
            this.menuXSect = new System.Windows.Forms.MenuItem();
            this.menuSep10 = new System.Windows.Forms.MenuItem();
            this.menuO2D = new System.Windows.Forms.MenuItem();
            this.menuO2M = new System.Windows.Forms.MenuItem();
            this.menuO2S = new System.Windows.Forms.MenuItem();
            this.fileError = new System.Windows.Forms.Label();
            this.panelMap = new System.Windows.Forms.Panel();
            this.mapView = new PocketTopo.MapView();
            this.mapContextMenu = new System.Windows.Forms.ContextMenu();
            this.menuOptM = new System.Windows.Forms.MenuItem();
            this.menuIds = new System.Windows.Forms.MenuItem();
            this.menuThick = new System.Windows.Forms.MenuItem();
            this.menuSep19 = new System.Windows.Forms.MenuItem();
            this.menuM2D = new System.Windows.Forms.MenuItem();
            this.menuM2O = new System.Windows.Forms.MenuItem();
            this.menuM2S = new System.Windows.Forms.MenuItem();
            this.panelData = new System.Windows.Forms.Panel();
            this.textData = new System.Windows.Forms.TextBox();
            this.textComm = new System.Windows.Forms.TextBox();
            this.references = new System.Windows.Forms.BindingSource(this.components);
            this.dataGridRef = new System.Windows.Forms.DataGrid();
            this.refContextMenu = new System.Windows.Forms.ContextMenu();
            this.menuRComm = new System.Windows.Forms.MenuItem();
            this.menuSep12 = new System.Windows.Forms.MenuItem();
            this.menuRInsert = new System.Windows.Forms.MenuItem();
            this.menuRDelete = new System.Windows.Forms.MenuItem();
            this.menuSep14 = new System.Windows.Forms.MenuItem();
            this.menuRStart = new System.Windows.Forms.MenuItem();
            this.menuSep9 = new System.Windows.Forms.MenuItem();
            this.menuRCopy = new System.Windows.Forms.MenuItem();
            this.menuRPaste = new System.Windows.Forms.MenuItem();
            this.menuSep13 = new System.Windows.Forms.MenuItem();
            this.menuR2M = new System.Windows.Forms.MenuItem();
            this.menuR2O = new System.Windows.Forms.MenuItem();
            this.menuR2S = new System.Windows.Forms.MenuItem();
            this.dataGridTableStyleRef = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridTextBoxColumnR1 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumnR2 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumnR3 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumnR4 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumnR5 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.database = new System.Windows.Forms.BindingSource(this.components);
            this.dataGrid = new System.Windows.Forms.DataGrid();
            this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumn2 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumn3 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumn4 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumn5 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumn6 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.timer = new System.Windows.Forms.Timer();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.txtFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.saveChanges = new System.Windows.Forms.Label();
            this.sideContextMenu = new System.Windows.Forms.ContextMenu();
            this.menuFlip = new System.Windows.Forms.MenuItem();
            this.menuFlipAll = new System.Windows.Forms.MenuItem();
            this.menuSep11 = new System.Windows.Forms.MenuItem();
            this.menuOptS = new System.Windows.Forms.MenuItem();
            this.menuRasterS = new System.Windows.Forms.MenuItem();
            this.menuIdsS = new System.Windows.Forms.MenuItem();
            this.menuThickS = new System.Windows.Forms.MenuItem();
            this.menuSep17 = new System.Windows.Forms.MenuItem();
            this.menuXSectV = new System.Windows.Forms.MenuItem();
            this.menuXSectH = new System.Windows.Forms.MenuItem();
            this.menuSep7 = new System.Windows.Forms.MenuItem();
            this.menuS2D = new System.Windows.Forms.MenuItem();
            this.menuS2M = new System.Windows.Forms.MenuItem();
            this.menuS2O = new System.Windows.Forms.MenuItem();
            this.panelPaint.SuspendLayout();
            this.panelMap.SuspendLayout();
            this.panelData.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuMenu);
            // 
            // menuMenu
            // 
            this.menuMenu.MenuItems.Add(this.menuBluetooth);
            this.menuMenu.MenuItems.Add(this.menuOpt);
            this.menuMenu.MenuItems.Add(this.menuSep16);
            this.menuMenu.MenuItems.Add(this.menuTrip);
            this.menuMenu.MenuItems.Add(this.menuCalib);
            this.menuMenu.MenuItems.Add(this.menuSep2);
            this.menuMenu.MenuItems.Add(this.menuFile);
            this.menuMenu.MenuItems.Add(this.menuImport);
            this.menuMenu.MenuItems.Add(this.menuExport);
            this.menuMenu.MenuItems.Add(this.menuSep6);
            this.menuMenu.MenuItems.Add(this.menuUndo);
            this.menuMenu.MenuItems.Add(this.menuRedo);
            this.menuMenu.MenuItems.Add(this.menuSep1);
            this.menuMenu.MenuItems.Add(this.menuExit);
            resources.ApplyResources(this.menuMenu, "menuMenu");
            this.menuMenu.Popup += new System.EventHandler(this.menuMenu_Popup);
            // 
            // menuBluetooth
            // 
            this.menuBluetooth.MenuItems.Add(this.menuConnect);
            this.menuBluetooth.MenuItems.Add(this.menuDisconn);
            this.menuBluetooth.MenuItems.Add(this.menuAuto);
            resources.ApplyResources(this.menuBluetooth, "menuBluetooth");
            // 
            // menuConnect
            // 
            resources.ApplyResources(this.menuConnect, "menuConnect");
            this.menuConnect.Click += new System.EventHandler(this.menuConnect_Click);
            // 
            // menuDisconn
            // 
            resources.ApplyResources(this.menuDisconn, "menuDisconn");
            this.menuDisconn.Click += new System.EventHandler(this.menuDisconn_Click);
            // 
            // menuAuto
            // 
            resources.ApplyResources(this.menuAuto, "menuAuto");
            this.menuAuto.Click += new System.EventHandler(this.menuAuto_Click);
            // 
            // menuOpt
            // 
            this.menuOpt.MenuItems.Add(this.menuTitle);
            this.menuOpt.MenuItems.Add(this.menuSmart);
            this.menuOpt.MenuItems.Add(this.menuReverse);
            this.menuOpt.MenuItems.Add(this.menuUnit);
            this.menuOpt.MenuItems.Add(this.menuPort);
            this.menuOpt.MenuItems.Add(this.menuSep20);
            this.menuOpt.MenuItems.Add(this.menuInfo);
            resources.ApplyResources(this.menuOpt, "menuOpt");
            // 
            // menuTitle
            // 
            resources.ApplyResources(this.menuTitle, "menuTitle");
            this.menuTitle.Click += new System.EventHandler(this.menuTitle_Click);
            // 
            // menuSmart
            // 
            resources.ApplyResources(this.menuSmart, "menuSmart");
            this.menuSmart.Click += new System.EventHandler(this.menuSmart_Click);
            // 
            // menuReverse
            // 
            resources.ApplyResources(this.menuReverse, "menuReverse");
            this.menuReverse.Click += new System.EventHandler(this.menuReverse_Click);
            // 
            // menuUnit
            // 
            this.menuUnit.MenuItems.Add(this.menuDeg);
            this.menuUnit.MenuItems.Add(this.menuGrad);
            this.menuUnit.MenuItems.Add(this.menuSep18);
            this.menuUnit.MenuItems.Add(this.menuMeter);
            this.menuUnit.MenuItems.Add(this.menuFeet);
            resources.ApplyResources(this.menuUnit, "menuUnit");
            // 
            // menuDeg
            // 
            resources.ApplyResources(this.menuDeg, "menuDeg");
            this.menuDeg.Click += new System.EventHandler(this.menuDeg_Click);
            // 
            // menuGrad
            // 
            resources.ApplyResources(this.menuGrad, "menuGrad");
            this.menuGrad.Click += new System.EventHandler(this.menuGrad_Click);
            // 
            // menuSep18
            // 
            resources.ApplyResources(this.menuSep18, "menuSep18");
            // 
            // menuMeter
            // 
            resources.ApplyResources(this.menuMeter, "menuMeter");
            this.menuMeter.Click += new System.EventHandler(this.menuMeter_Click);
            // 
            // menuFeet
            // 
            resources.ApplyResources(this.menuFeet, "menuFeet");
            this.menuFeet.Click += new System.EventHandler(this.menuFeet_Click);
            // 
            // menuPort
            // 
            this.menuPort.MenuItems.Add(this.menuNone);
            this.menuPort.MenuItems.Add(this.menuCom0);
            this.menuPort.MenuItems.Add(this.menuCom1);
            this.menuPort.MenuItems.Add(this.menuCom2);
            this.menuPort.MenuItems.Add(this.menuCom3);
            this.menuPort.MenuItems.Add(this.menuCom4);
            this.menuPort.MenuItems.Add(this.menuCom5);
            this.menuPort.MenuItems.Add(this.menuCom6);
            this.menuPort.MenuItems.Add(this.menuCom7);
            this.menuPort.MenuItems.Add(this.menuCom8);
            this.menuPort.MenuItems.Add(this.menuCom9);
            this.menuPort.MenuItems.Add(this.menuComX);
            resources.ApplyResources(this.menuPort, "menuPort");
            // 
            // menuNone
            // 
            resources.ApplyResources(this.menuNone, "menuNone");
            this.menuNone.Click += new System.EventHandler(this.menuNone_Click);
            // 
            // menuCom0
            // 
            resources.ApplyResources(this.menuCom0, "menuCom0");
            this.menuCom0.Click += new System.EventHandler(this.menuCom_Click);
            // 
            // menuCom1
            // 
            resources.ApplyResources(this.menuCom1, "menuCom1");
            this.menuCom1.Click += new System.EventHandler(this.menuCom_Click);
            // 
            // menuCom2
            // 
            resources.ApplyResources(this.menuCom2, "menuCom2");
            this.menuCom2.Click += new System.EventHandler(this.menuCom_Click);
            // 
            // menuCom3
            // 
            resources.ApplyResources(this.menuCom3, "menuCom3");
            this.menuCom3.Click += new System.EventHandler(this.menuCom_Click);
            // 
            // menuCom4
            // 
            resources.ApplyResources(this.menuCom4, "menuCom4");
            this.menuCom4.Click += new System.EventHandler(this.menuCom_Click);
            // 
            // menuCom5
            // 
            resources.ApplyResources(this.menuCom5, "menuCom5");
            this.menuCom5.Click += new System.EventHandler(this.menuCom_Click);
            // 
            // menuCom6
            // 
            resources.ApplyResources(this.menuCom6, "menuCom6");
            this.menuCom6.Click += new System.EventHandler(this.menuCom_Click);
            // 
            // menuCom7
            // 
            resources.ApplyResources(this.menuCom7, "menuCom7");
            this.menuCom7.Click += new System.EventHandler(this.menuCom_Click);
            // 
            // menuCom8
            // 
            resources.ApplyResources(this.menuCom8, "menuCom8");
            this.menuCom8.Click += new System.EventHandler(this.menuCom_Click);
            // 
            // menuCom9
            // 
            resources.ApplyResources(this.menuCom9, "menuCom9");
            this.menuCom9.Click += new System.EventHandler(this.menuCom_Click);
            // 
            // menuComX
            // 
            resources.ApplyResources(this.menuComX, "menuComX");
            this.menuComX.Click += new System.EventHandler(this.menuComX_Click);
            // 
            // menuSep20
            // 
            resources.ApplyResources(this.menuSep20, "menuSep20");
            // 
            // menuInfo
            // 
            resources.ApplyResources(this.menuInfo, "menuInfo");
            this.menuInfo.Click += new System.EventHandler(this.menuInfo_Click);
            // 
            // menuSep16
            // 
            resources.ApplyResources(this.menuSep16, "menuSep16");
            // 
            // menuTrip
            // 
            resources.ApplyResources(this.menuTrip, "menuTrip");
            this.menuTrip.Click += new System.EventHandler(this.menuTrip_Click);
            // 
            // menuCalib
            // 
            resources.ApplyResources(this.menuCalib, "menuCalib");
            this.menuCalib.Click += new System.EventHandler(this.menuCalib_Click);
            // 
            // menuSep2
            // 
            resources.ApplyResources(this.menuSep2, "menuSep2");
            // 
            // menuFile
            // 
            this.menuFile.MenuItems.Add(this.menuNewCave);
            this.menuFile.MenuItems.Add(this.menuNew);
            this.menuFile.MenuItems.Add(this.menuOpen);
            this.menuFile.MenuItems.Add(this.menuSave);
            this.menuFile.MenuItems.Add(this.menuSaveAs);
            resources.ApplyResources(this.menuFile, "menuFile");
            // 
            // menuNewCave
            // 
            resources.ApplyResources(this.menuNewCave, "menuNewCave");
            this.menuNewCave.Click += new System.EventHandler(this.menuNewCave_Click);
            // 
            // menuNew
            // 
            resources.ApplyResources(this.menuNew, "menuNew");
            this.menuNew.Click += new System.EventHandler(this.menuNew_Click);
            // 
            // menuOpen
            // 
            resources.ApplyResources(this.menuOpen, "menuOpen");
            this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
            // 
            // menuSave
            // 
            resources.ApplyResources(this.menuSave, "menuSave");
            this.menuSave.Click += new System.EventHandler(this.menuSave_Click);
            // 
            // menuSaveAs
            // 
            resources.ApplyResources(this.menuSaveAs, "menuSaveAs");
            this.menuSaveAs.Click += new System.EventHandler(this.menuSaveAs_Click);
            // 
            // menuImport
            // 
            resources.ApplyResources(this.menuImport, "menuImport");
            // 
            // menuExport
            // 
            this.menuExport.MenuItems.Add(this.menuExpDXF);
            this.menuExport.MenuItems.Add(this.menuExp3D);
            this.menuExport.MenuItems.Add(this.menuExpText);
            resources.ApplyResources(this.menuExport, "menuExport");
            // 
            // menuExpDXF
            // 
            resources.ApplyResources(this.menuExpDXF, "menuExpDXF");
            this.menuExpDXF.Click += new System.EventHandler(this.menuExpDXF_Click);
            // 
            // menuExp3D
            // 
            resources.ApplyResources(this.menuExp3D, "menuExp3D");
            this.menuExp3D.Click += new System.EventHandler(this.menuExp3D_Click);
            // 
            // menuExpText
            // 
            resources.ApplyResources(this.menuExpText, "menuExpText");
            this.menuExpText.Click += new System.EventHandler(this.menuExpText_Click);
            // 
            // menuSep6
            // 
            resources.ApplyResources(this.menuSep6, "menuSep6");
            // 
            // menuUndo
            // 
            resources.ApplyResources(this.menuUndo, "menuUndo");
            this.menuUndo.Click += new System.EventHandler(this.menuUndo_Click);
            // 
            // menuRedo
            // 
            resources.ApplyResources(this.menuRedo, "menuRedo");
            this.menuRedo.Click += new System.EventHandler(this.menuRedo_Click);
            // 
            // menuSep1
            // 
            resources.ApplyResources(this.menuSep1, "menuSep1");
            // 
            // menuExit
            // 
            resources.ApplyResources(this.menuExit, "menuExit");
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // toolBar
            // 
            this.toolBar.Buttons.Add(this.toolBarData);
            this.toolBar.Buttons.Add(this.toolBarMap);
            this.toolBar.Buttons.Add(this.toolBarSketch);
            this.toolBar.Buttons.Add(this.toolBarSep);
            this.toolBar.Buttons.Add(this.toolBarPlus);
            this.toolBar.Buttons.Add(this.toolBarMinus);
            this.toolBar.Buttons.Add(this.toolBarUndo);
            this.toolBar.Buttons.Add(this.toolBarRedo);
            this.toolBar.ImageList = this.imageList;
            this.toolBar.Name = "toolBar";
            this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
            // 
            // toolBarData
            // 
            resources.ApplyResources(this.toolBarData, "toolBarData");
            this.toolBarData.Pushed = true;
            // 
            // toolBarMap
            // 
            resources.ApplyResources(this.toolBarMap, "toolBarMap");
            // 
            // toolBarSketch
            // 
            resources.ApplyResources(this.toolBarSketch, "toolBarSketch");
            // 
            // toolBarSep
            // 
            this.toolBarSep.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // toolBarPlus
            // 
            resources.ApplyResources(this.toolBarPlus, "toolBarPlus");
            // 
            // toolBarMinus
            // 
            resources.ApplyResources(this.toolBarMinus, "toolBarMinus");
            // 
            // toolBarUndo
            // 
            resources.ApplyResources(this.toolBarUndo, "toolBarUndo");
            // 
            // toolBarRedo
            // 
            resources.ApplyResources(this.toolBarRedo, "toolBarRedo");
            // 
            // imageList
            // 
            this.imageList.Images.Clear();
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource6"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource7"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource8"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource9"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource10"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource11"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource12"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource13"))));
            // 
            // dataContextMenu
            // 
            this.dataContextMenu.MenuItems.Add(this.menuComment);
            this.dataContextMenu.MenuItems.Add(this.menuSTrip);
            this.dataContextMenu.MenuItems.Add(this.menuSep4);
            this.dataContextMenu.MenuItems.Add(this.menuInsert);
            this.dataContextMenu.MenuItems.Add(this.menuDelete);
            this.dataContextMenu.MenuItems.Add(this.menuSep8);
            this.dataContextMenu.MenuItems.Add(this.menuToBranch);
            this.dataContextMenu.MenuItems.Add(this.menuRenum);
            this.dataContextMenu.MenuItems.Add(this.menuStart);
            this.dataContextMenu.MenuItems.Add(this.menuCont);
            this.dataContextMenu.MenuItems.Add(this.menuSep3);
            this.dataContextMenu.MenuItems.Add(this.menuCopy);
            this.dataContextMenu.MenuItems.Add(this.menuPaste);
            this.dataContextMenu.MenuItems.Add(this.menuSep5);
            this.dataContextMenu.MenuItems.Add(this.menuD2M);
            this.dataContextMenu.MenuItems.Add(this.menuD2O);
            this.dataContextMenu.MenuItems.Add(this.menuD2S);
            this.dataContextMenu.Popup += new System.EventHandler(this.dataContextMenu_Popup);
            // 
            // menuComment
            // 
            resources.ApplyResources(this.menuComment, "menuComment");
            this.menuComment.Click += new System.EventHandler(this.menuComment_Click);
            // 
            // menuSTrip
            // 
            resources.ApplyResources(this.menuSTrip, "menuSTrip");
            this.menuSTrip.Click += new System.EventHandler(this.menuSTrip_Click);
            // 
            // menuSep4
            // 
            resources.ApplyResources(this.menuSep4, "menuSep4");
            // 
            // menuInsert
            // 
            resources.ApplyResources(this.menuInsert, "menuInsert");
            this.menuInsert.Click += new System.EventHandler(this.menuInsert_Click);
            // 
            // menuDelete
            // 
            resources.ApplyResources(this.menuDelete, "menuDelete");
            this.menuDelete.Click += new System.EventHandler(this.menuDelete_Click);
            // 
            // menuSep8
            // 
            resources.ApplyResources(this.menuSep8, "menuSep8");
            // 
            // menuToBranch
            // 
            resources.ApplyResources(this.menuToBranch, "menuToBranch");
            this.menuToBranch.Click += new System.EventHandler(this.menuToBranch_Click);
            // 
            // menuRenum
            // 
            resources.ApplyResources(this.menuRenum, "menuRenum");
            this.menuRenum.Click += new System.EventHandler(this.menuRenum_Click);
            // 
            // menuStart
            // 
            resources.ApplyResources(this.menuStart, "menuStart");
            this.menuStart.Click += new System.EventHandler(this.menuStart_Click);
            // 
            // menuCont
            // 
            resources.ApplyResources(this.menuCont, "menuCont");
            this.menuCont.Click += new System.EventHandler(this.menuCont_Click);
            // 
            // menuSep3
            // 
            resources.ApplyResources(this.menuSep3, "menuSep3");
            // 
            // menuCopy
            // 
            resources.ApplyResources(this.menuCopy, "menuCopy");
            this.menuCopy.Click += new System.EventHandler(this.menuCopy_Click);
            // 
            // menuPaste
            // 
            resources.ApplyResources(this.menuPaste, "menuPaste");
            this.menuPaste.Click += new System.EventHandler(this.menuPaste_Click);
            // 
            // menuSep5
            // 
            resources.ApplyResources(this.menuSep5, "menuSep5");
            // 
            // menuD2M
            // 
            resources.ApplyResources(this.menuD2M, "menuD2M");
            this.menuD2M.Click += new System.EventHandler(this.menuD2M_Click);
            // 
            // menuD2O
            // 
            resources.ApplyResources(this.menuD2O, "menuD2O");
            this.menuD2O.Click += new System.EventHandler(this.menuD2O_Click);
            // 
            // menuD2S
            // 
            resources.ApplyResources(this.menuD2S, "menuD2S");
            this.menuD2S.Click += new System.EventHandler(this.menuD2S_Click);
            // 
            // panelPaint
            // 
            this.panelPaint.Controls.Add(this.pictSelDelete);
            this.panelPaint.Controls.Add(this.pictSelGreen);
            this.panelPaint.Controls.Add(this.pictSelRed);
            this.panelPaint.Controls.Add(this.pictSelBlue);
            this.panelPaint.Controls.Add(this.pictSelBrown);
            this.panelPaint.Controls.Add(this.pictSelGray);
            this.panelPaint.Controls.Add(this.pictSelBlack);
            this.panelPaint.Controls.Add(this.pictSelMove);
            this.panelPaint.Controls.Add(this.pictDelete);
            this.panelPaint.Controls.Add(this.pictGreen);
            this.panelPaint.Controls.Add(this.pictRed);
            this.panelPaint.Controls.Add(this.pictBlue);
            this.panelPaint.Controls.Add(this.pictBrown);
            this.panelPaint.Controls.Add(this.pictGray);
            this.panelPaint.Controls.Add(this.pictBlack);
            this.panelPaint.Controls.Add(this.pictMove);
            this.panelPaint.Controls.Add(this.moveRD);
            this.panelPaint.Controls.Add(this.moveLD);
            this.panelPaint.Controls.Add(this.moveRU);
            this.panelPaint.Controls.Add(this.moveLU);
            this.panelPaint.Controls.Add(this.sketchView);
            this.panelPaint.Controls.Add(this.fileError);
            resources.ApplyResources(this.panelPaint, "panelPaint");
            this.panelPaint.Name = "panelPaint";
            // 
            // pictSelDelete
            // 
            resources.ApplyResources(this.pictSelDelete, "pictSelDelete");
            this.pictSelDelete.Name = "pictSelDelete";
            // 
            // pictSelGreen
            // 
            resources.ApplyResources(this.pictSelGreen, "pictSelGreen");
            this.pictSelGreen.Name = "pictSelGreen";
            // 
            // pictSelRed
            // 
            resources.ApplyResources(this.pictSelRed, "pictSelRed");
            this.pictSelRed.Name = "pictSelRed";
            // 
            // pictSelBlue
            // 
            resources.ApplyResources(this.pictSelBlue, "pictSelBlue");
            this.pictSelBlue.Name = "pictSelBlue";
            // 
            // pictSelBrown
            // 
            resources.ApplyResources(this.pictSelBrown, "pictSelBrown");
            this.pictSelBrown.Name = "pictSelBrown";
            // 
            // pictSelGray
            // 
            resources.ApplyResources(this.pictSelGray, "pictSelGray");
            this.pictSelGray.Name = "pictSelGray";
            // 
            // pictSelBlack
            // 
            resources.ApplyResources(this.pictSelBlack, "pictSelBlack");
            this.pictSelBlack.Name = "pictSelBlack";
            // 
            // pictSelMove
            // 
            resources.ApplyResources(this.pictSelMove, "pictSelMove");
            this.pictSelMove.Name = "pictSelMove";
            // 
            // pictDelete
            // 
            resources.ApplyResources(this.pictDelete, "pictDelete");
            this.pictDelete.Name = "pictDelete";
            this.pictDelete.Click += new System.EventHandler(this.symbol_Click);
            // 
            // pictGreen
            // 
            resources.ApplyResources(this.pictGreen, "pictGreen");
            this.pictGreen.Name = "pictGreen";
            this.pictGreen.Click += new System.EventHandler(this.symbol_Click);
            // 
            // pictRed
            // 
            resources.ApplyResources(this.pictRed, "pictRed");
            this.pictRed.Name = "pictRed";
            this.pictRed.Click += new System.EventHandler(this.symbol_Click);
            // 
            // pictBlue
            // 
            resources.ApplyResources(this.pictBlue, "pictBlue");
            this.pictBlue.Name = "pictBlue";
            this.pictBlue.Click += new System.EventHandler(this.symbol_Click);
            // 
            // pictBrown
            // 
            resources.ApplyResources(this.pictBrown, "pictBrown");
            this.pictBrown.Name = "pictBrown";
            this.pictBrown.Click += new System.EventHandler(this.symbol_Click);
            // 
            // pictGray
            // 
            resources.ApplyResources(this.pictGray, "pictGray");
            this.pictGray.Name = "pictGray";
            this.pictGray.Click += new System.EventHandler(this.symbol_Click);
            // 
            // pictBlack
            // 
            resources.ApplyResources(this.pictBlack, "pictBlack");
            this.pictBlack.Name = "pictBlack";
            this.pictBlack.Click += new System.EventHandler(this.symbol_Click);
            // 
            // pictMove
            // 
            resources.ApplyResources(this.pictMove, "pictMove");
            this.pictMove.Name = "pictMove";
            this.pictMove.Click += new System.EventHandler(this.symbol_Click);
            // 
            // moveRD
            // 
            resources.ApplyResources(this.moveRD, "moveRD");
            this.moveRD.Name = "moveRD";
            // 
            // moveLD
            // 
            resources.ApplyResources(this.moveLD, "moveLD");
            this.moveLD.Name = "moveLD";
            // 
            // moveRU
            // 
            resources.ApplyResources(this.moveRU, "moveRU");
            this.moveRU.Name = "moveRU";
            // 
            // moveLU
            // 
            resources.ApplyResources(this.moveLU, "moveLU");
            this.moveLU.Name = "moveLU";
            // 
            // sketchView
            // 
            this.sketchView.ContextMenu = this.planContextMenu;
            resources.ApplyResources(this.sketchView, "sketchView");
            this.sketchView.Name = "sketchView";
            // 
            // planContextMenu
            // 
            this.planContextMenu.MenuItems.Add(this.menuOptP);
            this.planContextMenu.MenuItems.Add(this.menuSep15);
            this.planContextMenu.MenuItems.Add(this.menuXSect);
            this.planContextMenu.MenuItems.Add(this.menuSep10);
            this.planContextMenu.MenuItems.Add(this.menuO2D);
            this.planContextMenu.MenuItems.Add(this.menuO2M);
            this.planContextMenu.MenuItems.Add(this.menuO2S);
            this.planContextMenu.Popup += new System.EventHandler(this.outlineContextMenu_Popup);
            // 
            // menuOptP
            // 
            this.menuOptP.MenuItems.Add(this.menuRaster);
            this.menuOptP.MenuItems.Add(this.menuAll);
            this.menuOptP.MenuItems.Add(this.menuIdsP);
            this.menuOptP.MenuItems.Add(this.menuThickP);
            resources.ApplyResources(this.menuOptP, "menuOptP");
            // 
            // menuRaster
            // 
            resources.ApplyResources(this.menuRaster, "menuRaster");
            this.menuRaster.Click += new System.EventHandler(this.menuRaster_Click);
            // 
            // menuAll
            // 
            resources.ApplyResources(this.menuAll, "menuAll");
            this.menuAll.Click += new System.EventHandler(this.menuAll_Click);
            // 
            // menuIdsP
            // 
            resources.ApplyResources(this.menuIdsP, "menuIdsP");
            this.menuIdsP.Click += new System.EventHandler(this.menuIdsS_Click);
            // 
            // menuThickP
            // 
            resources.ApplyResources(this.menuThickP, "menuThickP");
            this.menuThickP.Click += new System.EventHandler(this.menuThick_Click);
            // 
            // menuSep15
            // 
            resources.ApplyResources(this.menuSep15, "menuSep15");
            // 
            // menuXSect
            // 
            resources.ApplyResources(this.menuXSect, "menuXSect");
            this.menuXSect.Click += new System.EventHandler(this.menuXSect_Click);
            // 
            // menuSep10
            // 
            resources.ApplyResources(this.menuSep10, "menuSep10");
            // 
            // menuO2D
            // 
            resources.ApplyResources(this.menuO2D, "menuO2D");
            this.menuO2D.Click += new System.EventHandler(this.menuO2D_Click);
            // 
            // menuO2M
            // 
            resources.ApplyResources(this.menuO2M, "menuO2M");
            this.menuO2M.Click += new System.EventHandler(this.menuO2M_Click);
            // 
            // menuO2S
            // 
            resources.ApplyResources(this.menuO2S, "menuO2S");
            this.menuO2S.Click += new System.EventHandler(this.menuO2S_Click);
            // 
            // fileError
            // 
            resources.ApplyResources(this.fileError, "fileError");
            this.fileError.Name = "fileError";
            // 
            // panelMap
            // 
            this.panelMap.Controls.Add(this.mapView);
            resources.ApplyResources(this.panelMap, "panelMap");
            this.panelMap.Name = "panelMap";
            // 
            // mapView
            // 
            this.mapView.ContextMenu = this.mapContextMenu;
            resources.ApplyResources(this.mapView, "mapView");
            this.mapView.Name = "mapView";
            // 
            // mapContextMenu
            // 
            this.mapContextMenu.MenuItems.Add(this.menuOptM);
            this.mapContextMenu.MenuItems.Add(this.menuSep19);
            this.mapContextMenu.MenuItems.Add(this.menuM2D);
            this.mapContextMenu.MenuItems.Add(this.menuM2O);
            this.mapContextMenu.MenuItems.Add(this.menuM2S);
            this.mapContextMenu.Popup += new System.EventHandler(this.mapContextMenu_Popup);
            // 
            // menuOptM
            // 
            this.menuOptM.MenuItems.Add(this.menuIds);
            this.menuOptM.MenuItems.Add(this.menuThick);
            resources.ApplyResources(this.menuOptM, "menuOptM");
            // 
            // menuIds
            // 
            resources.ApplyResources(this.menuIds, "menuIds");
            this.menuIds.Click += new System.EventHandler(this.menuIds_Click);
            // 
            // menuThick
            // 
            resources.ApplyResources(this.menuThick, "menuThick");
            this.menuThick.Click += new System.EventHandler(this.menuThick_Click);
            // 
            // menuSep19
            // 
            resources.ApplyResources(this.menuSep19, "menuSep19");
            // 
            // menuM2D
            // 
            resources.ApplyResources(this.menuM2D, "menuM2D");
            this.menuM2D.Click += new System.EventHandler(this.menuM2D_Click);
            // 
            // menuM2O
            // 
            resources.ApplyResources(this.menuM2O, "menuM2O");
            this.menuM2O.Click += new System.EventHandler(this.menuM2O_Click);
            // 
            // menuM2S
            // 
            resources.ApplyResources(this.menuM2S, "menuM2S");
            this.menuM2S.Click += new System.EventHandler(this.menuM2S_Click);
            // 
            // panelData
            // 
            this.panelData.Controls.Add(this.textData);
            this.panelData.Controls.Add(this.textComm);
            this.panelData.Controls.Add(this.dataGridRef);
            this.panelData.Controls.Add(this.dataGrid);
            resources.ApplyResources(this.panelData, "panelData");
            this.panelData.Name = "panelData";
            // 
            // textData
            // 
            resources.ApplyResources(this.textData, "textData");
            this.textData.Name = "textData";
            this.textData.TabStop = false;
            // 
            // textComm
            // 
            resources.ApplyResources(this.textComm, "textComm");
            this.textComm.Name = "textComm";
            this.textComm.TabStop = false;
            // 
            // references
            // 
            this.references.AllowNew = true;
            this.references.DataSource = typeof(PocketTopo.Reference);
            // 
            // dataGridRef
            // 
            this.dataGridRef.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.dataGridRef.ContextMenu = this.refContextMenu;
            this.dataGridRef.DataSource = this.references;
            resources.ApplyResources(this.dataGridRef, "dataGridRef");
            this.dataGridRef.Name = "dataGridRef";
            this.dataGridRef.RowHeadersVisible = false;
            this.dataGridRef.TableStyles.Add(this.dataGridTableStyleRef);
            this.dataGridRef.TabStop = false;
            this.dataGridRef.DoubleClick += new System.EventHandler(this.dataGrid_DoubleClick);
            this.dataGridRef.CurrentCellChanged += new System.EventHandler(this.dataGrid_CurrentCellChanged);
            this.dataGridRef.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dataGrid_MouseDown);
            this.dataGridRef.Click += new System.EventHandler(this.dataGrid_Click);
            // 
            // refContextMenu
            // 
            this.refContextMenu.MenuItems.Add(this.menuRComm);
            this.refContextMenu.MenuItems.Add(this.menuSep12);
            this.refContextMenu.MenuItems.Add(this.menuRInsert);
            this.refContextMenu.MenuItems.Add(this.menuRDelete);
            this.refContextMenu.MenuItems.Add(this.menuSep14);
            this.refContextMenu.MenuItems.Add(this.menuRStart);
            this.refContextMenu.MenuItems.Add(this.menuSep9);
            this.refContextMenu.MenuItems.Add(this.menuRCopy);
            this.refContextMenu.MenuItems.Add(this.menuRPaste);
            this.refContextMenu.MenuItems.Add(this.menuSep13);
            this.refContextMenu.MenuItems.Add(this.menuR2M);
            this.refContextMenu.MenuItems.Add(this.menuR2O);
            this.refContextMenu.MenuItems.Add(this.menuR2S);
            this.refContextMenu.Popup += new System.EventHandler(this.refContextMenu_Popup);
            // 
            // menuRComm
            // 
            resources.ApplyResources(this.menuRComm, "menuRComm");
            this.menuRComm.Click += new System.EventHandler(this.menuRComment_Click);
            // 
            // menuSep12
            // 
            resources.ApplyResources(this.menuSep12, "menuSep12");
            // 
            // menuRInsert
            // 
            resources.ApplyResources(this.menuRInsert, "menuRInsert");
            this.menuRInsert.Click += new System.EventHandler(this.menuRInsert_Click);
            // 
            // menuRDelete
            // 
            resources.ApplyResources(this.menuRDelete, "menuRDelete");
            this.menuRDelete.Click += new System.EventHandler(this.menuRDelete_Click);
            // 
            // menuSep14
            // 
            resources.ApplyResources(this.menuSep14, "menuSep14");
            // 
            // menuRStart
            // 
            resources.ApplyResources(this.menuRStart, "menuRStart");
            this.menuRStart.Click += new System.EventHandler(this.menuRStart_Click);
            // 
            // menuSep9
            // 
            resources.ApplyResources(this.menuSep9, "menuSep9");
            // 
            // menuRCopy
            // 
            resources.ApplyResources(this.menuRCopy, "menuRCopy");
            this.menuRCopy.Click += new System.EventHandler(this.menuRCopy_Click);
            // 
            // menuRPaste
            // 
            resources.ApplyResources(this.menuRPaste, "menuRPaste");
            this.menuRPaste.Click += new System.EventHandler(this.menuRPaste_Click);
            // 
            // menuSep13
            // 
            resources.ApplyResources(this.menuSep13, "menuSep13");
            // 
            // menuR2M
            // 
            resources.ApplyResources(this.menuR2M, "menuR2M");
            this.menuR2M.Click += new System.EventHandler(this.menuD2M_Click);
            // 
            // menuR2O
            // 
            resources.ApplyResources(this.menuR2O, "menuR2O");
            this.menuR2O.Click += new System.EventHandler(this.menuD2O_Click);
            // 
            // menuR2S
            // 
            resources.ApplyResources(this.menuR2S, "menuR2S");
            this.menuR2S.Click += new System.EventHandler(this.menuD2S_Click);
            // 
            // dataGridTableStyleRef
            // 
            this.dataGridTableStyleRef.GridColumnStyles.Add(this.dataGridTextBoxColumnR1);
            this.dataGridTableStyleRef.GridColumnStyles.Add(this.dataGridTextBoxColumnR2);
            this.dataGridTableStyleRef.GridColumnStyles.Add(this.dataGridTextBoxColumnR3);
            this.dataGridTableStyleRef.GridColumnStyles.Add(this.dataGridTextBoxColumnR4);
            this.dataGridTableStyleRef.GridColumnStyles.Add(this.dataGridTextBoxColumnR5);
            this.dataGridTableStyleRef.MappingName = "Reference";
            // 
            // dataGridTextBoxColumnR1
            // 
            resources.ApplyResources(this.dataGridTextBoxColumnR1, "dataGridTextBoxColumnR1");
            // 
            // dataGridTextBoxColumnR2
            // 
            resources.ApplyResources(this.dataGridTextBoxColumnR2, "dataGridTextBoxColumnR2");
            // 
            // dataGridTextBoxColumnR3
            // 
            resources.ApplyResources(this.dataGridTextBoxColumnR3, "dataGridTextBoxColumnR3");
            // 
            // dataGridTextBoxColumnR4
            // 
            resources.ApplyResources(this.dataGridTextBoxColumnR4, "dataGridTextBoxColumnR4");
            // 
            // dataGridTextBoxColumnR5
            // 
            resources.ApplyResources(this.dataGridTextBoxColumnR5, "dataGridTextBoxColumnR5");
            // 
            // database
            // 
            this.database.AllowNew = true;
            this.database.DataSource = typeof(PocketTopo.Station);
            // 
            // dataGrid
            // 
            this.dataGrid.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.dataGrid.ContextMenu = this.dataContextMenu;
            this.dataGrid.DataSource = this.database;
            resources.ApplyResources(this.dataGrid, "dataGrid");
            this.dataGrid.Name = "dataGrid";
            this.dataGrid.RowHeadersVisible = false;
            this.dataGrid.TableStyles.Add(this.dataGridTableStyle1);
            this.dataGrid.TabStop = false;
            this.dataGrid.DoubleClick += new System.EventHandler(this.dataGrid_DoubleClick);
            this.dataGrid.CurrentCellChanged += new System.EventHandler(this.dataGrid_CurrentCellChanged);
            this.dataGrid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dataGrid_MouseDown);
            this.dataGrid.Click += new System.EventHandler(this.dataGrid_Click);
            // 
            // dataGridTableStyle1
            // 
            this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn1);
            this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn2);
            this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn3);
            this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn4);
            this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn5);
            this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn6);
            this.dataGridTableStyle1.MappingName = "Station";
            // 
            // dataGridTextBoxColumn1
            // 
            resources.ApplyResources(this.dataGridTextBoxColumn1, "dataGridTextBoxColumn1");
            // 
            // dataGridTextBoxColumn2
            // 
            resources.ApplyResources(this.dataGridTextBoxColumn2, "dataGridTextBoxColumn2");
            // 
            // dataGridTextBoxColumn3
            // 
            resources.ApplyResources(this.dataGridTextBoxColumn3, "dataGridTextBoxColumn3");
            // 
            // dataGridTextBoxColumn4
            // 
            resources.ApplyResources(this.dataGridTextBoxColumn4, "dataGridTextBoxColumn4");
            // 
            // dataGridTextBoxColumn5
            // 
            resources.ApplyResources(this.dataGridTextBoxColumn5, "dataGridTextBoxColumn5");
            // 
            // dataGridTextBoxColumn6
            // 
            resources.ApplyResources(this.dataGridTextBoxColumn6, "dataGridTextBoxColumn6");
            // 
            // timer
            // 
            this.timer.Interval = 1000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // openFileDialog
            // 
            resources.ApplyResources(this.openFileDialog, "openFileDialog");
            // 
            // saveFileDialog
            // 
            resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
            // 
            // txtFileDialog
            // 
            resources.ApplyResources(this.txtFileDialog, "txtFileDialog");
            // 
            // saveChanges
            // 
            resources.ApplyResources(this.saveChanges, "saveChanges");
            this.saveChanges.Name = "saveChanges";
            // 
            // sideContextMenu
            // 
            this.sideContextMenu.MenuItems.Add(this.menuFlip);
            this.sideContextMenu.MenuItems.Add(this.menuFlipAll);
            this.sideContextMenu.MenuItems.Add(this.menuSep11);
            this.sideContextMenu.MenuItems.Add(this.menuOptS);
            this.sideContextMenu.MenuItems.Add(this.menuSep17);
            this.sideContextMenu.MenuItems.Add(this.menuXSectV);
            this.sideContextMenu.MenuItems.Add(this.menuXSectH);
            this.sideContextMenu.MenuItems.Add(this.menuSep7);
            this.sideContextMenu.MenuItems.Add(this.menuS2D);
            this.sideContextMenu.MenuItems.Add(this.menuS2M);
            this.sideContextMenu.MenuItems.Add(this.menuS2O);
            this.sideContextMenu.Popup += new System.EventHandler(this.sideContextMenu_Popup);
            // 
            // menuFlip
            // 
            resources.ApplyResources(this.menuFlip, "menuFlip");
            this.menuFlip.Click += new System.EventHandler(this.menuFlip_Click);
            // 
            // menuFlipAll
            // 
            resources.ApplyResources(this.menuFlipAll, "menuFlipAll");
            this.menuFlipAll.Click += new System.EventHandler(this.menuFlipAll_Click);
            // 
            // menuSep11
            // 
            resources.ApplyResources(this.menuSep11, "menuSep11");
            // 
            // menuOptS
            // 
            this.menuOptS.MenuItems.Add(this.menuRasterS);
            this.menuOptS.MenuItems.Add(this.menuIdsS);
            this.menuOptS.MenuItems.Add(this.menuThickS);
            resources.ApplyResources(this.menuOptS, "menuOptS");
            // 
            // menuRasterS
            // 
            resources.ApplyResources(this.menuRasterS, "menuRasterS");
            this.menuRasterS.Click += new System.EventHandler(this.menuRaster_Click);
            // 
            // menuIdsS
            // 
            resources.ApplyResources(this.menuIdsS, "menuIdsS");
            this.menuIdsS.Click += new System.EventHandler(this.menuIdsS_Click);
            // 
            // menuThickS
            // 
            resources.ApplyResources(this.menuThickS, "menuThickS");
            this.menuThickS.Click += new System.EventHandler(this.menuThick_Click);
            // 
            // menuSep17
            // 
            resources.ApplyResources(this.menuSep17, "menuSep17");
            // 
            // menuXSectV
            // 
            resources.ApplyResources(this.menuXSectV, "menuXSectV");
            this.menuXSectV.Click += new System.EventHandler(this.menuXSectV_Click);
            // 
            // menuXSectH
            // 
            resources.ApplyResources(this.menuXSectH, "menuXSectH");
            this.menuXSectH.Click += new System.EventHandler(this.menuXSectH_Click);
            // 
            // menuSep7
            // 
            resources.ApplyResources(this.menuSep7, "menuSep7");
            // 
            // menuS2D
            // 
            resources.ApplyResources(this.menuS2D, "menuS2D");
            this.menuS2D.Click += new System.EventHandler(this.menuS2D_Click);
            // 
            // menuS2M
            // 
            resources.ApplyResources(this.menuS2M, "menuS2M");
            this.menuS2M.Click += new System.EventHandler(this.menuS2M_Click);
            // 
            // menuS2O
            // 
            resources.ApplyResources(this.menuS2O, "menuS2O");
            this.menuS2O.Click += new System.EventHandler(this.menuS2O_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.toolBar);
            this.Controls.Add(this.panelPaint);
            this.Controls.Add(this.panelMap);
            this.Controls.Add(this.saveChanges);
            this.Controls.Add(this.panelData);
            this.KeyPreview = true;
            this.Menu = this.mainMenu;
            this.Name = "MainForm";
            this.Deactivate += new System.EventHandler(this.Form_Deactivate);
            this.Closed += new System.EventHandler(this.Form_Closed);
            this.Activated += new System.EventHandler(this.Form_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Form_Closing);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Form_KeyPress);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form_KeyDown);
            this.panelPaint.ResumeLayout(false);
            this.panelMap.ResumeLayout(false);
            this.panelData.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
