using System.Windows.Forms;
using PocketTopo;
using Xunit;

public class CalibrateTests
{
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
}
