/*
 * Runs the main form and restarts its message loop on the same form after any exception;
 * STAThreadAttribute is declared here for Main.
 */
namespace PocketTopo {
using System;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;


public static class Program {
	[System.STAThread]
	public static void Main() {
		Form mf = new MainForm();
		while (true) try {
			Application.Run(mf);
			return;
		} catch {
			continue;
		}
	}
}
}

namespace System {

[System.Runtime.InteropServices.ComVisible(true)]
[AttributeUsage(AttributeTargets.Method)]
public sealed class STAThreadAttribute : Attribute {
	public STAThreadAttribute() {
	}
}
}
