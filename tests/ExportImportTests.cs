/*
 * Exports a three-shot survey to text, Therion, DXF, 3D DXF, VisualTopo and Toporobot files, and
 * imports some of them back. xUnit builds a new instance for each test, so the constructor's
 * declination and shots, and the restore in Dispose, wrap every single test. Round trips compare
 * the text of Window.Positions before and after. Tests of failing files expect exactly one message
 * from Window.Messages and check what the import kept.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using PocketTopo;
using Xunit;

public class ExportImportTests : IDisposable
{
	readonly Window window = new Window();
	/// <summary>
	/// Field initializers run before the constructor body, so this keeps the declination that was
	/// in force before the constructor changes it.
	/// </summary>
	readonly Angle decl = Config.declCorr;

	public ExportImportTests()
	{
		// Trips take the declination set for the next trip.
		Config.declCorr = new Angle(2.5, 360);
		window.Shot("1.0", "1.1", "10", "90", "0");
		window.Shot("1.1", "1.2", "5", "0", "10");
		window.Shot("1.2", "1.3", "7.5", "200", "-20");
	}

	public void Dispose()
	{
		Config.declCorr = decl;
		window.Dispose();
	}

	/// <summary>
	/// This helper's name hides the System.IO.File type inside the class, so the tests name that
	/// type in full.
	/// </summary>
	string File(string name)
	{
		return Path.Combine(window.Folder, name);
	}

	[Fact]
	public void TextExportListsEveryShot()
	{
		Exporter.WriteText(File("cave.txt"), window.Survey);
		string text = System.IO.File.ReadAllText(File("cave.txt"));
		Assert.Contains("1.2", text);
		Assert.Contains("7.500", text);
		Assert.Contains("200.0", text);
	}

	[Fact]
	public void TherionExportWritesAReversedRepeatOnlyInItsFirstRow()
	{
		// This is the reverse of the 1.2 to 1.3 shot: same length, azimuth 200 − 180 = 20, and
		// inclination −20 turned into 20.
		window.Shot("1.3", "1.2", "7.5", "20", "20");
		Therion.WriteExport(File("cave.th"), window.Survey, window.Form.dataSet.outline, window.Form.dataSet.sideview);
		string[] lines = System.IO.File.ReadAllLines(File("cave.th"));
		Assert.Contains(lines, l => l.StartsWith("1.2\t1.3\t"));
		Assert.DoesNotContain(lines, l => l.StartsWith("1.3\t1.2\t"));
		Assert.Contains("ELEVATION", lines);
	}

	[Fact]
	public void DxfExportWritesPlanAndSideViewWithDecimalPointsInAnyCulture()
	{
		CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		// German formatting uses a comma as the decimal separator, so any number written with the
		// thread's culture would leave a comma in the file. The finally block puts the culture
		// back even when a write throws.
		Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			DXFWriter.Options opt = DXFWriter.Options.ENS | DXFWriter.Options.ENL;
			DXFWriter.WriteDXF(File("plan.dxf"), window.Survey, window.Form.dataSet.outline, 500, opt);
			DXFWriter.WriteDXF(File("side.dxf"), window.Survey, window.Form.dataSet.sideview, 500, opt | DXFWriter.Options.SIDE);
		}
		finally
		{
			Thread.CurrentThread.CurrentCulture = culture;
		}
		foreach (string name in new string[] { "plan.dxf", "side.dxf" })
		{
			string text = System.IO.File.ReadAllText(File(name));
			Assert.Contains("ENTITIES", text);
			Assert.Contains("1.3", text);
			// The dash pattern and the label height too.
			Assert.DoesNotContain(",", text);
			Assert.EndsWith("EOF", text.TrimEnd());
		}
	}

	[Fact]
	public void ThreeDExportWritesTheShots()
	{
		ThreeD.WriteDXF(File("cave3d.dxf"), window.Survey, false);
		string text = System.IO.File.ReadAllText(File("cave3d.dxf"));
		Assert.Contains("ENTITIES", text);
		Assert.Contains("LINE", text);
	}

	[Fact]
	public void VisualTopoExportReadsBackWithTheSamePositions()
	{
		string positions = window.Positions();
		new VisualTopoExp().WriteExport(File("cave.tro"));
		// 2.5 degrees east, as VisualTopo writes it: the sign apart from the unit, then d.mmss.
		Assert.Contains("Clino Degd -2.2957 ", System.IO.File.ReadAllText(File("cave.tro")));

		VisualTopoImp import = new VisualTopoImp();
		import.Reset();
		import.ReadImport(File("cave.tro"));
		import.Update();
		Assert.Equal(positions, window.Positions());
	}

	[Fact]
	public void ExportsToAPathThatCannotBeWrittenShowTheFileError()
	{
		// The subfolder "missing" is never created, so opening a file inside it fails.
		string missing = Path.Combine(window.Folder, "missing", "cave");
		Assert.Equal(1, Window.Messages(() => Exporter.WriteText(missing + ".txt", window.Survey)));
		Assert.Equal(1, Window.Messages(() => new ToporobotExp().WriteExport(null, missing + ".Text", 1, 1, false, false, true, false)));
	}

	[Fact]
	public void ImportsOfABadFileShowTheFileErrorAndKeepWhatWasRead()
	{
		// The first shot reads. The second has "ten" for its length, so the read stops there with
		// one message, and Update still applies the first shot.
		System.IO.File.WriteAllLines(File("bad.tro"), new string[] {
			"Param Deca Degd Clino Degd 0.0000 Dir,Dir,Dir Inc Std",
			"1_0 1_1 10.00 90.00 0.00 * * * * N I",
			"1_1 1_2 ten 90.00 0.00 * * * * N I" });
		VisualTopoImp visualTopo = new VisualTopoImp();
		visualTopo.Reset();
		Assert.Equal(1, Window.Messages(() => visualTopo.ReadImport(File("bad.tro"))));
		visualTopo.Update();
		Assert.True(DataSet.Dirty);
		Assert.Equal("1.1=100 0 0", window.Positions());

		System.IO.File.WriteAllText(File("bad.Text"), "not a Toporobot file\r\n");
		ToporobotImp toporobot = new ToporobotImp();
		toporobot.Reset();
		bool read = true;
		// The assignment sits inside the lambda so that the return value can be checked after
		// Window.Messages has run the call.
		Assert.Equal(1, Window.Messages(() => read = toporobot.ReadImport(File("bad.Text"))));
		toporobot.Update();
		Assert.False(read);
		Assert.True(DataSet.Dirty);
	}

	[Fact]
	public void VisualTopoImportTurnsLettersIntoNumbers()
	{
		System.IO.File.WriteAllLines(File("letters.tro"), new string[] {
			"Version 5.02",
			"Param Deca Degd Clino Degd 0.0000 Dir,Dir,Dir Inc Std",
			"1A AB 10.00 90.00 0.00 * * * * N I" });
		VisualTopoImp import = new VisualTopoImp();
		import.Reset();
		import.ReadImport(File("letters.tro"));
		import.Update();
		Station s = (Station)window.Survey.database[0];
		Assert.Equal("101", s.From);
		Assert.Equal("102", s.To);
	}

	[Fact]
	public void ToporobotExportReadsBackWithTheSamePositions()
	{
		string positions = window.Positions();
		// A null first argument writes a new file. The merge test below passes an existing file
		// there instead.
		new ToporobotExp().WriteExport(null, File("cave.Text"), 1, 1, false, false, true, false);

		ToporobotImp import = new ToporobotImp();
		import.Reset();
		Assert.True(import.ReadImport(File("cave.Text")));
		import.Update();
		Assert.Equal(positions, window.Positions());
	}

	[Fact]
	public void ToporobotMergeKeepsTheFilesCaveName()
	{
		ToporobotExp export = new ToporobotExp();
		export.WriteExport(null, File("cave.Text"), 1, 1, false, false, true, false);
		window.Shot("1.3", "1.4", "3", "90", "0");
		// Source and target are the same file, so the second write merges the added shot into what
		// the first write produced.
		export.WriteExport(File("cave.Text"), File("cave.Text"), 1, 1, false, false, true, false);
		// Toporobot text is read with MacEncoding, the same encoding it is written in.
		using (StreamReader r = new StreamReader(File("cave.Text"), new MacEncoding()))
			Assert.Equal("cave", ((Toporobot.Reference)Toporobot.Read(r).refs[1]).name);
	}
}
