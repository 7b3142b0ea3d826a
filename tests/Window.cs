using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PocketTopo;

/// <summary>
/// The main window as Program.Main builds it, shown, with no survey restored at start. Its
/// private handlers are reached by name.
/// </summary>
sealed class Window : IDisposable
{
	internal readonly MainForm Form;
	internal readonly string Folder = Path.Combine(Path.GetTempPath(), "survey-" + Guid.NewGuid().ToString("N"));
	readonly string actual;

	/// <param name="restore">The survey that was open last time, in the window's folder, or null.</param>
	internal Window(string restore = null)
	{
		Directory.CreateDirectory(Folder);
		Config.Open();
		actual = Config.actualFile;
		Config.actualFile = restore == null ? "" : Path.Combine(Folder, restore);
		Form = new MainForm();
		Form.Show();
		Application.DoEvents();
	}

	internal Survey Survey
	{
		get { return Form.dataSet.survey; }
	}

	internal T Get<T>(string field)
	{
		return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
	}

	internal void Call(string method, params object[] args)
	{
		typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args);
		Application.DoEvents();
	}

	/// <summary>Types the shot into the last row as the grid editor does, then appends a row.</summary>
	internal void Shot(string from, string to, string dist, string azimuth, string incl)
	{
		BindingSource data = Survey.database;
		int row = data.Count - 1;
		string[] values = { from, to, dist, azimuth, incl };
		for (int col = 0; col < values.Length; col++)
			Survey.Change(data, row, col, values[col]);
		Survey.Append(data, new Station(ID.UNDEF, ID.UNDEF, Trip.NewIdx()));
	}

	/// <summary>The computed position of each station, by id.</summary>
	internal string Positions()
	{
		Survey.Update();
		System.Collections.Generic.SortedDictionary<string, string> list = new System.Collections.Generic.SortedDictionary<string, string>();
		foreach (Station s in Survey.database)
			if (s.to != ID.UNDEF)
				list[s.from + ">" + s.to] = string.Format("num {0} {1} {2} {3} d {4} {5} {6}", s.num, s.x, s.y, s.h, s.dx, s.dy, s.dh);
		return string.Join("; ", System.Linq.Enumerable.Select(list, p => p.Key + "=" + p.Value));
	}

	public void Dispose()
	{
		DataSet.Reset();
		Form.Dispose();
		Config.actualFile = actual;
		Directory.Delete(Folder, true);
	}
}
