/*
 * Exercises the main form through the Window helper. Tests press toolbar buttons, call private
 * handlers by name, set private fields and tap grid cells. They then read back the survey
 * database, grid cells, the sketch and Config. Private members are reached by reflection, and
 * Application.DoEvents lets posted work finish before the asserts. Tests that change Config
 * restore it in a finally block, because Config is static and outlives the window that Dispose
 * closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PocketTopo;
using Xunit;

public class MainWindowTests : IDisposable
{
	readonly Window window = new Window();

	public void Dispose()
	{
		window.Dispose();
	}

	/// <summary>
	/// Serialises a drawing through FileWriter into bytes, so two sketches can be compared byte for
	/// byte.
	/// </summary>
	static byte[] Bytes(Drawing drawing)
	{
		MemoryStream ms = new MemoryStream();
		drawing.Write(new FileWriter(new BinaryWriter(ms)));
		return ms.ToArray();
	}

	[Fact]
	public void StartShowsTheFirstStationRow()
	{
		DataGrid grid = window.Get<DataGrid>("dataGrid");
		Assert.Same(window.Survey.database, grid.DataSource);
		Assert.Single(window.Survey.database);
		// Column 0 holds the From station of the single start row.
		Assert.Equal("1.0", grid[0, 0]);
	}

	/// <summary>A tap as the grid gets it: mouse down, then click.</summary>
	void Tap(DataGrid grid, int row, int col)
	{
		// Takes the centre of the cell in grid coordinates. The pointer is moved there on screen
		// too, so the pointer and the event agree.
		Rectangle cell = grid.GetCellBounds(row, col);
		MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0);
		Cursor.Position = grid.PointToScreen(e.Location);
		// OnMouseDown and OnClick are protected on Control, so reflection calls them in the order
		// a tap produces them.
		typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { e });
		typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { EventArgs.Empty });
		// Lets messages posted by the handlers run before the caller checks anything.
		Application.DoEvents();
	}

	[Fact]
	public void TappedCellIsEditedInTheProgramsEditorWhichRefusesABadValue()
	{
		DataGrid grid = window.Get<DataGrid>("dataGrid");
		TextBox textData = window.Get<TextBox>("textData");
		// The first tap only selects the cell; the second tap opens textData over it.
		Tap(grid, 0, 2);
		// The grid's own text box stays hidden, so the second tap reaches the grid.
		Assert.False(((DataGridTextBoxColumn)window.Get<DataGridTableStyle>("dataGridTableStyle1").GridColumnStyles[2]).TextBox.Visible);
		Assert.False(textData.Visible);
		Tap(grid, 0, 2);
		Assert.True(textData.Visible);

		textData.Text = "abc";
		window.Call("Form_KeyDown", window.Form, new KeyEventArgs(Keys.Return));
		Assert.True(textData.Visible);
		// "abc" is refused: the editor stays open and the cell keeps its old value of 0.000.
		Assert.Equal("0.000", grid[0, 2]);

		// Tab with a bad value keeps the editor on its own cell too.
		window.Call("Form_KeyDown", window.Form, new KeyEventArgs(Keys.Tab));
		Assert.True(textData.Visible);
		Assert.Equal(new DataGridCell(0, 2), grid.CurrentCell);

		// A valid length is shown with three decimals, so 12.5 becomes 12.500.
		textData.Text = "12.5";
		window.Call("Form_KeyDown", window.Form, new KeyEventArgs(Keys.Tab));
		// Tab enters the value and moves the editor on to the next column.
		Assert.Equal("12.500", grid[0, 2]);
		Assert.True(textData.Visible);
		Assert.Equal(new DataGridCell(0, 3), grid.CurrentCell);
	}

	[Fact]
	public void ShotLandsInTheEmptyGridOfAStartWhoseSurveyIsGone()
	{
		// A start on a file that is not there gives an empty survey.
		using (Window started = new Window("gone.top"))
		{
			Assert.Empty(started.Survey.database);
			// As the timer does when the link reports a shot.
			started.Survey.AppendNew(new Station(ID.UNDEF, ID.UNDEF, 5000, (Angle)0x4000, (Angle)0, 0, Trip.NewIdx()));
			Application.DoEvents();
			DataGrid grid = started.Get<DataGrid>("dataGrid");
			Assert.Same(started.Survey.database, grid.DataSource);
			// The 5000 stored in the station shows as 5.000 in the Dist column.
			Assert.Equal("5.000", grid[0, 2]);
		}
	}

	[Fact]
	public void SketchOfAStartWhoseSurveyIsGoneExportsToDxf()
	{
		using (Window started = new Window("gone.top"))
		{
			string file = Path.Combine(started.Folder, "plan.dxf");
			// An empty survey with an empty outline still exports without any message and writes a
			// complete file.
			Assert.Equal(0, Window.Messages(() => DXFWriter.WriteDXF(file, started.Survey, started.Form.dataSet.outline, 500, DXFWriter.Options.NONE)));
			Assert.EndsWith("EOF", File.ReadAllText(file).TrimEnd());
		}
	}

	[Fact]
	public void SavedSurveyOpensWithTheSameRowsSketchAndTemplates()
	{
		window.Shot("1.0", "1.1", "10", "90", "0");
		window.Shot("1.1", "1.2", "5", "0", "10");
		// Row 0, column 1 of the references gets 100. cave.top is written with this value before
		// the reference row is changed again below.
		window.Survey.Change(window.Survey.references, 0, 1, "100");
		Polygon line = Polygon.AddNew(window.Form.dataSet.outline, 10, 10, MainForm.black);
		line.AddPoint(60, 40);
		string file = Path.Combine(window.Folder, "cave.top");
		window.Form.dataSet.Write(file);
		string positions = window.Positions();
		// The positions and sketch are taken right after the write, so they describe cave.top.
		byte[] sketch = Bytes(window.Form.dataSet.outline);
		// A second file in the folder loads as a read-only template with its fixed point.
		window.Survey.Change(window.Survey.references, 0, 0, "2.0");
		window.Form.dataSet.Write(Path.Combine(window.Folder, "other.top"));

		// DataSet.Reset and a new cave clear everything, so the load has to bring all of it back.
		DataSet.Reset();
		window.Call("menuNewCave_Click", null, EventArgs.Empty);
		Config.actualFile = file;
		Assert.True(window.Form.dataSet.Load(file));
		Application.DoEvents();

		// Contains is used rather than Equal because the loaded text may hold more than the saved
		// positions.
		Assert.Contains(positions, window.Positions());
		Assert.Equal(sketch, Bytes(window.Form.dataSet.outline));
		// These are the opened file's reference and the template's reference.
		Assert.Equal(2, window.Survey.references.Count);
		Assert.Same(window.Survey.database, window.Get<DataGrid>("dataGrid").DataSource);
	}

	[Fact]
	public void SaveToAPathThatCannotBeWrittenShowsTheFileErrorAndKeepsTheChanges()
	{
		window.Shot("1.0", "1.1", "10", "90", "0");
		// The folder "missing" does not exist, so the save fails.
		Config.actualFile = Path.Combine(window.Folder, "missing", "cave.top");
		Assert.Equal(1, Window.Messages(() => window.Call("menuSave_Click", null, EventArgs.Empty)));
		// The failed save leaves the unsaved flag set.
		Assert.True(DataSet.Dirty);
	}

	[Fact]
	public void TableAndSketchEditsAreUndoneAndRedone()
	{
		window.Shot("1.0", "1.1", "10", "90", "10");
		Undo undo = window.Survey.undo;
		Station shot = (Station)window.Survey.database[1];
		// One undo reverts only the inclination, the last value Shot entered, which leaves 0.0.
		undo.DoUndo();
		Assert.Equal("0.0", shot.Incl);
		undo.DoRedo();
		Assert.Equal("10.0", shot.Incl);

		Drawing outline = window.Form.dataSet.outline;
		// The new polygon and its second point form one step, so a single Undo empties the
		// history.
		Polygon.AddNew(outline, 10, 10, MainForm.black).AddPoint(60, 40);
		Assert.True(outline.CanUndo());
		outline.Undo(window.Get<SketchView>("sketchView"));
		Assert.False(outline.CanUndo());
		Assert.True(outline.CanRedo());
		outline.Redo(window.Get<SketchView>("sketchView"));
		Assert.True(outline.CanUndo());
	}

	[Fact]
	public void DataPressedAgainShowsTheReferenceGrid()
	{
		// The data view is shown at start, so this press switches to the reference grid and the
		// next press switches back.
		window.Press("toolBarData");
		DataGrid grid = window.Get<DataGrid>("dataGridRef");
		Assert.True(grid.Visible);
		Assert.Same(window.Survey.references, grid.DataSource);
		Assert.Equal("1.0", grid[0, 0]);
		window.Press("toolBarData");
		Assert.False(grid.Visible);
	}

	[Fact]
	public void ContextMenuInsertsARowAtTheTappedRow()
	{
		window.Shot("1.0", "1.1", "10", "90", "0");
		DataGrid grid = window.Get<DataGrid>("dataGrid");
		Rectangle cell = grid.GetCellBounds(1, 2);
		// Places the context point two pixels inside row 1, column 2.
		window.Set("contextPos", new Point(cell.X + 2, cell.Y + 2));
		window.Call("menuInsert_Click", null, EventArgs.Empty);
		Assert.Equal(3, window.Survey.database.Count);
		Assert.Equal("", ((Station)window.Survey.database[1]).To);
		// The new empty row takes index 1 and pushes the 1.0 to 1.1 shot down to index 2.
		Assert.Equal("1.1", ((Station)window.Survey.database[2]).To);
	}

	[Fact]
	public void PlusStepsTheCurrentIdAndZoomsTheMap()
	{
		window.Shot("1.0", "1.1", "10", "90", "0");
		// Column 1 is the To station of row 1, so Plus steps 1.1 to 1.2.
		window.Get<DataGrid>("dataGrid").CurrentCell = new DataGridCell(1, 1);
		window.Press("toolBarPlus");
		Assert.Equal("1.2", ((Station)window.Survey.database[1]).To);

		window.Press("toolBarMap");
		Mapping map = window.Form.dataSet.mapMap;
		int scale = map.ScaleFactor();
		// With the map shown, the same button zooms instead.
		window.Press("toolBarPlus");
		Assert.NotEqual(scale, map.ScaleFactor());
	}

	[Fact]
	public void SketchKeysPickThePens()
	{
		window.Press("toolBarSketch");
		SketchView sketch = window.Get<SketchView>("sketchView");
		// D6 picks the red pen and shows its marker. D8 clears the pen and turns on erasing.
		window.Call("Form_KeyDown", window.Form, new KeyEventArgs(Keys.D6));
		Assert.Same(MainForm.red, sketch.pen);
		Assert.True(window.Get<PictureBox>("pictSelRed").Visible);
		window.Call("Form_KeyDown", window.Form, new KeyEventArgs(Keys.D8));
		Assert.Null(sketch.pen);
		Assert.True(sketch.erase);
	}

	[Fact]
	public void GradsOptionShowsAnglesInGrads()
	{
		window.Shot("1.0", "1.1", "10", "90", "0");
		window.Call("menuGrad_Click", null, EventArgs.Empty);
		try
		{
			Assert.Equal(400, Config.fullCircle);
			// 90 degrees is a quarter circle, which is 100 of 400 grads.
			Assert.Equal("100.0", ((Station)window.Survey.database[1]).Azimuth);
		}
		finally
		{
			// Always switches back to degrees, so later tests see a 360 circle.
			window.Call("menuDeg_Click", null, EventArgs.Empty);
		}
	}

	[Fact]
	public void ExtensionsInstallTheirMenuItems()
	{
		Assert.Contains(Exporter.menu.MenuItems.Cast<MenuItem>(), m => m.Text == "Toporobot...");
		Assert.Contains(Exporter.menu.MenuItems.Cast<MenuItem>(), m => m.Text == "VisualTopo...");
		Assert.Contains(Importer.menu.MenuItems.Cast<MenuItem>(), m => m.Text == "Toporobot...");
		Assert.Contains(Importer.menu.MenuItems.Cast<MenuItem>(), m => m.Text == "VisualTopo...");

		// A native DLL beside the program is no extension and does not stop the start.
		string native = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "native.dll");
		File.WriteAllBytes(native, new byte[] { 0x7f, 0x45, 0x4c, 0x46, 2, 1, 1, 0 });
		try
		{
			// Starting a second window loads the extensions again while the file is present.
			using (Window started = new Window())
				Assert.Contains(Exporter.menu.MenuItems.Cast<MenuItem>(), m => m.Text == "VisualTopo...");
		}
		finally
		{
			File.Delete(native);
		}
	}

	[Fact]
	public void TripDialogKeepsTheNextTripsComment()
	{
		string comment = Config.tripComment;
		try
		{
			TripForm trip = new TripForm(null, window.Survey, true);
			trip.Show();
			((TextBox)typeof(TripForm).GetField("textComment", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(trip)).Text = "Main passage";
			// Closing the dialog stores the comment typed into its private text box.
			trip.Close();
			Assert.Equal("Main passage", Config.tripComment);
		}
		finally
		{
			Config.tripComment = comment;
		}
	}

	[Fact]
	public void ReferenceGridTakesTabAndRefusesABadCoordinate()
	{
		window.Press("toolBarData");
		DataGrid grid = window.Get<DataGrid>("dataGridRef");
		TextBox textData = window.Get<TextBox>("textData");
		// Two taps open the editor on column 1 of the reference row.
		Tap(grid, 0, 1);
		Tap(grid, 0, 1);
		textData.Text = "abc";
		window.Call("Form_KeyDown", window.Form, new KeyEventArgs(Keys.Return));
		Assert.True(textData.Visible);
		// The refused value records no undo step.
		Assert.False(window.Survey.undo.CanUndo());

		textData.Text = "12.5";
		// Tab is sent through window.Key to textData itself. The value shows with two decimals as
		// 12.50, and the editor moves on to column 2.
		window.Key(textData, Keys.Tab);
		Assert.Equal("12.50", grid[0, 1]);
		Assert.True(textData.Visible);
		Assert.Equal(new DataGridCell(0, 2), grid.CurrentCell);
	}

	/// <summary>Opens the editor on the first row's Dist and has it refuse "abc".</summary>
	TextBox RefuseInDist(DataGrid grid)
	{
		TextBox textData = window.Get<TextBox>("textData");
		Tap(grid, 0, 2);
		Tap(grid, 0, 2);
		textData.Text = "abc";
		window.Call("Form_KeyDown", window.Form, new KeyEventArgs(Keys.Return));
		return textData;
	}

	[Fact]
	public void AfterARefusedValueEachSaveIsJudgedByItsOwnText()
	{
		DataGrid grid = window.Get<DataGrid>("dataGrid");
		RefuseInDist(grid);
		// Undo while the editor is open only cancels the edit.
		window.Press("toolBarUndo");
		// Opens textComm on column 5 of the same row. The tap back on Dist below saves "wet" into
		// column 5.
		Tap(grid, 0, 5);
		Tap(grid, 0, 5);
		window.Get<TextBox>("textComm").Text = "wet";
		Tap(grid, 0, 2);
		Assert.Equal("wet", ((Station)window.Survey.database[0]).Get(5));
		// Saving the comment left an undo step, so the earlier refusal did not block it.
		Assert.True(window.Survey.undo.CanUndo());

		TextBox textData = RefuseInDist(grid);
		// 0.000 matches the cell's value and is accepted, so the editor closes: each save is
		// judged on its own text.
		textData.Text = "0.000";
		window.Call("Form_KeyDown", window.Form, new KeyEventArgs(Keys.Return));
		Assert.False(textData.Visible);
	}

	[Fact]
	public void TapOnAnotherCellLeavesARefusedValueInItsOwnEditor()
	{
		DataGrid grid = window.Get<DataGrid>("dataGrid");
		TextBox textData = RefuseInDist(grid);
		// While Dist holds a refused value, taps elsewhere do not open textComm, and the editor
		// and the current cell stay on Dist.
		Tap(grid, 0, 5);
		Tap(grid, 0, 5);
		Assert.False(window.Get<TextBox>("textComm").Visible);
		Assert.Equal("abc", textData.Text);
		Assert.Equal(new DataGridCell(0, 2), grid.CurrentCell);

		textData.Text = "7";
		window.Call("Form_KeyDown", window.Form, new KeyEventArgs(Keys.Return));
		Assert.Equal("7.000", grid[0, 2]);
		// Column 5 stayed empty, since the comment editor never opened.
		Assert.Equal("", ((Station)window.Survey.database[0]).Get(5));
	}

	[Fact]
	public void DeletingTheCurrentLastRowLeavesAUsableGrid()
	{
		window.Shot("1.0", "1.1", "10", "90", "0");
		window.Shot("1.1", "1.2", "5", "0", "10");
		DataGrid grid = window.Get<DataGrid>("dataGrid");
		// Row 2 is the last of the three rows.
		grid.CurrentCell = new DataGridCell(2, 1);
		Rectangle cell = grid.GetCellBounds(2, 1);
		window.Set("contextPos", new Point(cell.X + 2, cell.Y + 2));
		window.Call("menuDelete_Click", null, EventArgs.Empty);
		Assert.Equal(2, window.Survey.database.Count);
		// After the delete only rows 0 and 1 exist, so the current row has moved below 2.
		Assert.True(grid.CurrentRowIndex < 2);
		// As a tap on another cell sets it.
		grid.CurrentCell = new DataGridCell(0, 2);
		Assert.Equal(new DataGridCell(0, 2), grid.CurrentCell);
	}

	[Fact]
	public void ArrowKeyPansTheShownMapAndKeepsTheFocus()
	{
		window.Press("toolBarMap");
		MapView view = window.Get<MapView>("mapView");
		view.Focus();
		int x, y;
		// Takes the world point one eighth of the view width from the left edge. After Right, the
		// left edge shows that point, so a pan moves by width / 8, for example 30 px in a
		// 240-pixel view.
		window.Form.dataSet.mapMap.Screen2World(view.Width >> 3, 0, out x, out y);
		window.Key(view, Keys.Right);
		int x0, y0;
		window.Form.dataSet.mapMap.Screen2World(0, 0, out x0, out y0);
		Assert.Equal(x, x0);
		Assert.True(view.Focused);
	}

	[Fact]
	public void PanelsEndAtTheToolbarsTopFromTheStart()
	{
		int top = window.Get<ToolBar>("toolBar").Top;
		// The data panel is shown at start, and each panel ends where the toolbar begins.
		Assert.Equal(top, window.Get<Panel>("panelData").Bottom);
		window.Press("toolBarMap");
		Assert.Equal(top, window.Get<Panel>("panelMap").Bottom);
		window.Press("toolBarSketch");
		Assert.Equal(top, window.Get<Panel>("panelPaint").Bottom);
	}

	[Fact]
	public void CrossSectionsAreVerticalInPlanAndAsChosenInSideView()
	{
		window.Shot("1.0", "1.1", "10", "90", "0");
		// Row 1 is the 1.0 to 1.1 shot at azimuth 90, stored as 0x4000.
		window.Set("contextStation", window.Survey.database[1]);
		FieldInfo direction = typeof(XSection).GetField("direction", BindingFlags.NonPublic | BindingFlags.Instance);
		// A horizontal section has no direction (-1); a vertical one faces along the shot.
		window.Call("menuXSect_Click", null, EventArgs.Empty);
		// The plain item gives a vertical section that faces along the shot.
		Assert.Equal(0x4000, direction.GetValue(XSection.actual));
		window.Call("menuXSectV_Click", null, EventArgs.Empty);
		Assert.Equal(0x4000, direction.GetValue(XSection.actual));
		window.Call("menuXSectH_Click", null, EventArgs.Empty);
		Assert.Equal(-1, direction.GetValue(XSection.actual));
		// XSection.actual is static, so it is cleared for the next test.
		XSection.actual = null;
	}

	[Fact]
	public void OptionsMenuChecksFeetAndTogglesTheTitleBar()
	{
		bool title = Config.titleVisible;
		try
		{
			window.Call("menuFeet_Click", null, EventArgs.Empty);
			// The popup handler sets the check marks, so it runs after the unit change.
			window.Call("menuOpt_Popup", null, EventArgs.Empty);
			Assert.True(window.Get<MenuItem>("menuFeet").Checked);
			Assert.False(window.Get<MenuItem>("menuMeter").Checked);

			Config.titleVisible = true;
			// Each click flips titleVisible. Two clicks end where they began, and the window stays
			// Normal.
			window.Call("menuTitle_Click", null, EventArgs.Empty);
			Assert.False(Config.titleVisible);
			window.Call("menuTitle_Click", null, EventArgs.Empty);
			Assert.True(Config.titleVisible);
			Assert.Equal(FormWindowState.Normal, window.Form.WindowState);
		}
		finally
		{
			// Puts the units back to meters for later tests.
			window.Call("menuMeter_Click", null, EventArgs.Empty);
			Config.titleVisible = title;
		}
	}

	[Fact]
	public void CalibrationSaveToAPathThatCannotBeWrittenShowsTheFileError()
	{
		CalibForm calib = window.Get<CalibForm>("calibForm");
		object result = null;
		// SaveFile is private. The "missing" folder makes the write fail with one message, and the
		// method returns Cancel.
		Assert.Equal(1, Window.Messages(() => result = typeof(CalibForm).GetMethod("SaveFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(calib, new object[] { Path.Combine(window.Folder, "missing", "calib.cal") })));
		Assert.Equal(DialogResult.Cancel, result);
	}

	[Fact]
	public void CalibrationGridClicksStepTheGroupWithNoTextBoxLeftOver()
	{
		CalibForm calib = window.Get<CalibForm>("calibForm");
		Calibrate.dirty = false;
		calib.Show();
		try
		{
			// Initial fills the calibration table, and DoEvents lets the grid show its rows before
			// the taps.
			typeof(CalibForm).GetMethod("menuInitial_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(calib, new object[] { null, EventArgs.Empty });
			Application.DoEvents();
			DataGrid grid = (DataGrid)typeof(CalibForm).GetField("dataGrid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(calib);
			CalibEntry entry = (CalibEntry)Calibrate.database[2];
			// A tap on column 1 steps the group from A to B. A second tap steps it to blank, and
			// the tap on row 3, column 5 leaves row 2's group alone.
			Tap(grid, 2, 1);
			Assert.Equal("B", entry.Group);
			Tap(grid, 2, 1);
			Tap(grid, 3, 5);
			Assert.Equal(" ", entry.Group);
			// No column's text box is left visible after the clicks.
			foreach (DataGridTextBoxColumn column in grid.TableStyles[0].GridColumnStyles)
				Assert.False(column.TextBox.Visible);
		}
		finally
		{
			calib.Hide();
		}
	}
}
