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
		Assert.Equal("1.0", grid[0, 0]);
	}

	/// <summary>A tap as the grid gets it: mouse down, then click.</summary>
	void Tap(DataGrid grid, int row, int col)
	{
		Rectangle cell = grid.GetCellBounds(row, col);
		MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0);
		typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { e });
		typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { EventArgs.Empty });
		Application.DoEvents();
	}

	[Fact]
	public void TappedCellIsEditedInTheProgramsEditorWhichRefusesABadValue()
	{
		DataGrid grid = window.Get<DataGrid>("dataGrid");
		TextBox textData = window.Get<TextBox>("textData");
		Tap(grid, 0, 2);
		// The grid's own text box stays hidden, so the second tap reaches the grid.
		Assert.False(((DataGridTextBoxColumn)window.Get<DataGridTableStyle>("dataGridTableStyle1").GridColumnStyles[2]).TextBox.Visible);
		Assert.False(textData.Visible);
		Tap(grid, 0, 2);
		Assert.True(textData.Visible);

		textData.Text = "abc";
		window.Call("Form_KeyDown", window.Form, new KeyEventArgs(Keys.Return));
		Assert.True(textData.Visible);
		Assert.Equal("0.000", grid[0, 2]);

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
		using (Window started = new Window("gone.top"))
		{
			Assert.Empty(started.Survey.database);
			// As the timer does when the link reports a shot.
			started.Survey.AppendNew(new Station(ID.UNDEF, ID.UNDEF, 5000, (Angle)0x4000, (Angle)0, 0, Trip.NewIdx()));
			Application.DoEvents();
			DataGrid grid = started.Get<DataGrid>("dataGrid");
			Assert.Same(started.Survey.database, grid.DataSource);
			Assert.Equal("5.000", grid[0, 2]);
		}
	}

	[Fact]
	public void SavedSurveyOpensWithTheSameRowsSketchAndTemplates()
	{
		window.Shot("1.0", "1.1", "10", "90", "0");
		window.Shot("1.1", "1.2", "5", "0", "10");
		window.Survey.Change(window.Survey.references, 0, 1, "100");
		Polygon line = Polygon.AddNew(window.Form.dataSet.outline, 10, 10, MainForm.black);
		line.AddPoint(60, 40);
		string file = Path.Combine(window.Folder, "cave.top");
		window.Form.dataSet.Write(file);
		string positions = window.Positions();
		byte[] sketch = Bytes(window.Form.dataSet.outline);
		// A second file in the folder loads as a read-only template with its fixed point.
		window.Survey.Change(window.Survey.references, 0, 0, "2.0");
		window.Form.dataSet.Write(Path.Combine(window.Folder, "other.top"));

		DataSet.Reset();
		window.Call("menuNewCave_Click", null, EventArgs.Empty);
		Config.actualFile = file;
		Assert.True(window.Form.dataSet.Load(file));
		Application.DoEvents();

		Assert.Contains(positions, window.Positions());
		Assert.Equal(sketch, Bytes(window.Form.dataSet.outline));
		Assert.Equal(2, window.Survey.references.Count);
		Assert.Same(window.Survey.database, window.Get<DataGrid>("dataGrid").DataSource);
	}

	[Fact]
	public void TableAndSketchEditsAreUndoneAndRedone()
	{
		window.Shot("1.0", "1.1", "10", "90", "10");
		Undo undo = window.Survey.undo;
		Station shot = (Station)window.Survey.database[1];
		undo.DoUndo();
		Assert.Equal("0.0", shot.Incl);
		undo.DoRedo();
		Assert.Equal("10.0", shot.Incl);

		Drawing outline = window.Form.dataSet.outline;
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
		typeof(MainForm).GetField("contextPos", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window.Form, new Point(cell.X + 2, cell.Y + 2));
		window.Call("menuInsert_Click", null, EventArgs.Empty);
		Assert.Equal(3, window.Survey.database.Count);
		Assert.Equal("", ((Station)window.Survey.database[1]).To);
		Assert.Equal("1.1", ((Station)window.Survey.database[2]).To);
	}

	[Fact]
	public void PlusStepsTheCurrentIdAndZoomsTheMap()
	{
		window.Shot("1.0", "1.1", "10", "90", "0");
		window.Get<DataGrid>("dataGrid").CurrentCell = new DataGridCell(1, 1);
		window.Press("toolBarPlus");
		Assert.Equal("1.2", ((Station)window.Survey.database[1]).To);

		window.Press("toolBarMap");
		Mapping map = window.Form.dataSet.mapMap;
		int scale = map.ScaleFactor();
		window.Press("toolBarPlus");
		Assert.NotEqual(scale, map.ScaleFactor());
	}

	[Fact]
	public void SketchKeysPickThePens()
	{
		window.Press("toolBarSketch");
		SketchView sketch = window.Get<SketchView>("sketchView");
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
			Assert.Equal("100.0", ((Station)window.Survey.database[1]).Azimuth);
		}
		finally
		{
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
			trip.Close();
			Assert.Equal("Main passage", Config.tripComment);
		}
		finally
		{
			Config.tripComment = comment;
		}
	}
}
