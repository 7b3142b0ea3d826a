/*
 * Starts the Python script instrument.py from the nearest stubs folder, with a fresh temporary
 * path as its port. Type feeds it lines through standard input, and its standard output is
 * collected for WaitFor to search. Dispose ends the process and removes the path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

/// <summary>
/// Runs the instrument stand-in (stubs/instrument) on a pty linked to a fresh path, types lines
/// into it and collects what it prints.
/// </summary>
sealed class Instrument : IDisposable
{
	internal readonly string Port;
	readonly Process process;
	readonly StringWriter output = new StringWriter();

	internal Instrument(double resend)
	{
		string root = AppDomain.CurrentDomain.BaseDirectory;
		// BaseDirectory ends in a slash, and GetDirectoryName of such a path returns the same
		// folder. The slash is trimmed so each pass climbs one level.
		while (!Directory.Exists(Path.Combine(root, "stubs")))
			root = Path.GetDirectoryName(root.TrimEnd('/'));
		Port = Path.Combine(Path.GetTempPath(), "instrument-" + Guid.NewGuid().ToString("N"));
		ProcessStartInfo info = new ProcessStartInfo("python3",
			"\"" + Path.Combine(root, "stubs/instrument/instrument.py") + "\" \"" + Port + "\" " + resend.ToString(System.Globalization.CultureInfo.InvariantCulture));
		info.UseShellExecute = false;
		info.RedirectStandardInput = true;
		info.RedirectStandardOutput = true;
		process = Process.Start(info);
		// Output lines arrive on another thread, so the writer is locked both here and in Output.
		process.OutputDataReceived += (s, e) => { lock (output) output.WriteLine(e.Data); };
		process.BeginOutputReadLine();
		WaitFor("instrument on");
	}

	internal void Type(string line)
	{
		process.StandardInput.WriteLine(line);
		process.StandardInput.Flush();
	}

	internal string Output
	{
		get { lock (output) return output.ToString(); }
	}

	internal bool WaitFor(string text)
	{
		// Polls every 50 ms for at most 100 rounds, about five seconds, then returns whether the
		// text appeared.
		for (int i = 0; i < 100 && !Output.Contains(text); i++)
			Thread.Sleep(50);
		return Output.Contains(text);
	}

	public void Dispose()
	{
		process.Kill();
		process.WaitForExit();
		File.Delete(Port);
	}
}
