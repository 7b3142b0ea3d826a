/*
 * Runs Link against the instrument script over a real port. Each test's constructor starts a
 * script, points Config.portName at it and opens the link, and Dispose undoes these steps in
 * reverse. Tests call Poll in loops while they wait for a reading or a transfer. Parallel runs are
 * turned off because Link, Config and Calibrate hold static state that every test changes.
 */
using System;
using System.Reflection;
using System.Threading;
using PocketTopo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LinkTests : IDisposable
{
	/// <summary>
	/// This is built before the constructor body runs, so the script is already listening when
	/// Link.Open is called.
	/// </summary>
	readonly Instrument instrument = new Instrument(0.2);
	readonly string port;

	public LinkTests()
	{
		Config.Open();
		port = Config.portName;
		Config.portName = instrument.Port;
		Link.Open();
	}

	public void Dispose()
	{
		// The link is closed before the script is killed and its path deleted.
		Link.Cleanup();
		Config.portName = port;
		instrument.Dispose();
	}

	[Fact]
	public void ShotArrivesIsAcknowledgedAndItsRepeatsAreIgnored()
	{
		Assert.True(Link.IsConnected());
		instrument.Type("5.25 90 -10 45");
		Assert.True(instrument.WaitFor("sent again"));
		// The shot is now waiting in the port several times over: one tick takes the first copy.
		Thread.Sleep(500);
		int dist;
		short azimuth, incl;
		byte roll;
		// Worked units: 5.25 m arrives as 5250, and azimuth 90 of 360 arrives as 0x4000 of a
		// 0x10000 circle. Inclination −10 becomes −10 × 65536 / 360 = −1820.4, cut to −1820. Roll
		// 45 becomes 45 × 256 / 360 = 32.
		Assert.True(Link.Poll(out dist, out azimuth, out incl, out roll));
		Assert.Equal(5250, dist);
		Assert.Equal(0x4000, azimuth);
		Assert.Equal(-1820, incl);
		Assert.Equal(32, roll);
		// The repeated copies are dropped, so the next four ticks report nothing.
		for (int i = 0; i < 4; i++)
			Assert.False(Link.Poll(out dist, out azimuth, out incl, out roll));
		Assert.True(instrument.WaitFor("ack shot 5.25 90 -10 45"));
	}

	[Fact]
	public void AutoConnectReopensADisconnectedPort()
	{
		AssertAutoConnectReopens();
	}

	[Fact]
	public void AutoConnectGoesOnAfterTheCalibrationDialogIsClosed()
	{
		using (Window window = new Window())
		{
			System.Windows.Forms.Form calib = window.Get<CalibForm>("calibForm");
			// Activation comes from a window manager, which the tests run without: the dialog
			// is activated, and deactivated as it closes, as one reports it.
			Action<string> raise = name => typeof(System.Windows.Forms.Form).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(calib, new object[] { EventArgs.Empty });
			// Queued with BeginInvoke, so it runs only once messages are pumped, after
			// menuCalib_Click has brought the dialog up.
			window.Form.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate { raise("OnActivated"); calib.Close(); raise("OnDeactivate"); });
			window.Call("menuCalib_Click", null, EventArgs.Empty);
		}
		AssertAutoConnectReopens();
	}

	static void AssertAutoConnectReopens()
	{
		bool auto = Config.autoConnect;
		try
		{
			// Closing the link first shows that it is Poll that opens it again.
			Link.Close();
			Assert.False(Link.IsOpen());
			Config.autoConnect = true;
			int dist;
			short azimuth, incl;
			byte roll;
			// Every twelfth tick checks the connection.
			for (int i = 0; i < 12; i++)
				Link.Poll(out dist, out azimuth, out incl, out roll);
			Assert.True(Link.IsConnected());
		}
		finally
		{
			Config.autoConnect = auto;
		}
	}

	[Fact]
	public void CoefficientsAreWrittenToAndReadFromTheInstrument()
	{
		int steps = 0;
		EventHandler progress = (s, e) => steps++;
		Link.ProgressEvent += progress;
		try
		{
			// 48 distinct bytes, 0 to 235 in steps of 5, so a swapped or lost block would show up
			// in the comparison.
			byte[] coeff = new byte[48];
			for (int i = 0; i < coeff.Length; i++)
				coeff[i] = (byte)(i * 5);
			Assert.True(Link.StartWrite(Calibrate.COEFF_ADDR, coeff));
			PollWhileBusy();
			// The 48 bytes are reported as 12 steps, each raising ProgressEvent, so the write and
			// the read together give the 24 steps counted below.
			Assert.Equal(12, Link.Progress());
			Assert.True(instrument.WaitFor("write 0x803c"));

			byte[] read = new byte[48];
			Assert.True(Link.StartRead(Calibrate.COEFF_ADDR, read));
			PollWhileBusy();
			Assert.Equal(12, Link.Progress());
			Assert.Equal(coeff, read);
			Assert.Equal(24, steps);
		}
		finally
		{
			Link.ProgressEvent -= progress;
		}
	}

	[Fact]
	public void AReadThatCouldNotStartLeavesTheReadingsToALaterUpdate()
	{
		using (Window window = new Window())
		{
			CalibForm calib = window.Get<CalibForm>("calibForm");
			Calibrate.dirty = false;
			// A port name that does not exist keeps the read from starting.
			Config.portName = instrument.Port + "-gone";
			calib.menuRead_Click(null, EventArgs.Empty);
			Config.portName = instrument.Port;
			Calibrate.Initial();
			calib.menuUpdate_Click(null, EventArgs.Empty);
			PollWhileBusy();
			Assert.True(instrument.WaitFor("write 0x803c"));
			// The row still holds the value Initial gave it, so the read that failed left nothing
			// behind to overwrite the readings.
			Assert.Equal("24000", ((CalibEntry)Calibrate.database[1]).Gy);
		}
	}

	[Fact]
	public void CalibrationModeSendsReadingsThatArriveAsRows()
	{
		System.Windows.Forms.BindingSource database = new System.Windows.Forms.BindingSource();
		database.DataSource = typeof(CalibEntry);
		Calibrate.database = database;
		Calibrate.statusBar = new System.Windows.Forms.StatusBar();
		Assert.True(Link.StartCalib());
		Assert.True(instrument.WaitFor("calibration started"));
		// Six values on one line. The row shows the second value as Gy and the sixth as Mz.
		instrument.Type("100 -200 24000 24000 300 -50");
		int dist;
		short azimuth, incl;
		byte roll;
		// Polls until the instrument reports the acknowledgement, for at most about five seconds.
		for (int i = 0; i < 100 && !instrument.Output.Contains("ack M"); i++)
		{
			Thread.Sleep(50);
			Link.Poll(out dist, out azimuth, out incl, out roll);
		}
		CalibEntry e = (CalibEntry)Assert.Single(database);
		Assert.Equal("-200", e.Gy);
		Assert.Equal("-50", e.Mz);
		Assert.True(Link.StopCalib());
		Assert.True(instrument.WaitFor("calibration stopped"));
	}

	static void PollWhileBusy()
	{
		int dist;
		short azimuth, incl;
		byte roll;
		// At most 200 rounds of 20 ms, about four seconds, before the final assert fails.
		for (int i = 0; i < 200 && Link.Busy(); i++)
		{
			Thread.Sleep(20);
			Link.Poll(out dist, out azimuth, out incl, out roll);
		}
		Assert.False(Link.Busy());
	}
}
