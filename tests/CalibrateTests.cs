/*
 * Drives the static Calibrate state through a table of CalibEntry rows bound to a BindingSource.
 * NewTable points Calibrate at a fresh table and status bar. Each test then fills the table with
 * Initial, fits it with Evaluate and reads the result back from the rows and the status bar text.
 * Every test replaces the same statics, so NewTable must run before anything else touches
 * Calibrate.
 */
using System.IO;
using System.Windows.Forms;
using PocketTopo;
using Xunit;

public class CalibrateTests
{
	/// <summary>
	/// Setting DataSource to the type gives an empty list typed for CalibEntry, so Initial can add
	/// rows to it.
	/// </summary>
	static BindingSource NewTable()
	{
		BindingSource database = new BindingSource();
		database.DataSource = typeof(CalibEntry);
		Calibrate.database = database;
		Calibrate.statusBar = new StatusBar();
		return database;
	}

	[Fact]
	public void InitialReadingsFitWithoutErrorAndGiveBackTheirAngles()
	{
		BindingSource database = NewTable();
		Calibrate.Initial();
		Calibrate.Evaluate(true);

		Assert.Equal(56, database.Count);
		Assert.EndsWith("Δ: 0.00", Calibrate.statusBar.Text);
		// The fifth reading is azimuth 90, level, roll 0; the last is azimuth 315, 35.26 down.
		CalibEntry e = (CalibEntry)database[4];
		Assert.Equal("90.0", e.Azimuth);
		Assert.Equal("0.0", e.Incl);
		e = (CalibEntry)database[55];
		Assert.Equal("315.0", e.Azimuth);
		Assert.Equal("-35.3", e.Incl);
	}

	[Fact]
	public void ToggledAndRegroupedReadingsChangeTheFit()
	{
		BindingSource database = NewTable();
		Calibrate.Initial();
		Calibrate.Evaluate(true);
		Assert.StartsWith("n: 56 ", Calibrate.statusBar.Text);

		CalibEntry e = (CalibEntry)database[20];
		e.ToggleValid();
		Calibrate.Evaluate(true);
		// Dropping reading 20 lowers the count in the status bar from 56 to 55 and blanks that
		// reading's delta.
		Assert.StartsWith("n: 55 ", Calibrate.statusBar.Text);
		Assert.Equal("", e.Delta);
		Assert.True(Calibrate.dirty);

		Assert.Equal("A", ((CalibEntry)database[0]).Group);
		((CalibEntry)database[0]).IncGroup();
		Assert.Equal("B", ((CalibEntry)database[0]).Group);
		((CalibEntry)database[0]).IncGroup();
		// A third step wraps the group round to a blank.
		Assert.Equal(" ", ((CalibEntry)database[0]).Group);
	}

	[Fact]
	public void SavedCalibrationOpensWithTheSameReadings()
	{
		BindingSource database = NewTable();
		Calibrate.Initial();
		((CalibEntry)database[3]).ToggleValid();
		MemoryStream ms = new MemoryStream();
		Calibrate.Write(new BinaryWriter(ms));
		// Write clears the unsaved flag. Read then refills the table and evaluates it again, so
		// the status bar counts the 55 readings still valid.
		Assert.False(Calibrate.dirty);

		Calibrate.New();
		Assert.Empty(database);
		Calibrate.Read(new BinaryReader(new MemoryStream(ms.ToArray())), 1);
		Assert.Equal(56, database.Count);
		Assert.Equal("", ((CalibEntry)database[3]).Valid);
		Assert.Equal("24000", ((CalibEntry)database[1]).Gy);
		Assert.StartsWith("n: 55 ", Calibrate.statusBar.Text);
	}
}
