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

	internal void Set(string field, object value)
	{
		typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, value);
	}

	/// <summary>A press of the toolbar button as the toolbar reports it.</summary>
	internal void Press(string button)
	{
		Call("toolBar_ButtonClick", null, new ToolBarButtonClickEventArgs(Get<ToolBarButton>(button)));
	}

	/// <summary>A key press as Mono's message loop hands it to the focused control.</summary>
	internal void Key(Control focused, Keys key)
	{
		Message m = Message.Create(focused.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
		if (focused.PreProcessControlMessage(ref m) != PreProcessControlState.MessageProcessed)
			typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(focused, new object[] { m });
		Application.DoEvents();
	}

	internal void Call(string method, params object[] args)
	{
		typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args);
		Application.DoEvents();
	}

	/// <summary>Runs the action, closing each message box that it shows; returns how many it showed.</summary>
	internal static int Messages(Action action)
	{
		int shown = 0;
		using (Timer timer = new Timer())
		{
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f.GetType().DeclaringType == typeof(MessageBox))
					{
						shown++;
						f.Close();
						return;
					}
			};
			timer.Start();
			action();
		}
		return shown;
	}

	/// <summary>Appends a row and types the shot into it, as Tab and the grid editor do.</summary>
	internal void Shot(string from, string to, string dist, string azimuth, string incl)
	{
		BindingSource data = Survey.database;
		Survey.Append(data, new Station(ID.UNDEF, ID.UNDEF, Trip.NewIdx()));
		string[] values = { from, to, dist, azimuth, incl };
		for (int col = 0; col < values.Length; col++)
			Survey.Change(data, data.Count - 1, col, values[col]);
	}

	/// <summary>The computed position of each station, by id, in decimetres.</summary>
	internal string Positions()
	{
		Survey.Update();
		System.Collections.Generic.SortedDictionary<string, string> list = new System.Collections.Generic.SortedDictionary<string, string>();
		foreach (Station s in Survey.database)
			if (s.to != ID.UNDEF)
				list[s.num.ToString()] = string.Format("{0} {1} {2}", Math.Round(s.x / 100.0), Math.Round(s.y / 100.0), Math.Round(s.h / 100.0));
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
