/*
 * Turns the Windows CE soft input panel on and off; Enable also returns the height of the desktop
 * area still visible.
 */
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace PocketTopo
{
	class Input
	{
		static InputPanel inputPanel = new InputPanel();
		internal static int Enable()
		{
			inputPanel.Enabled = true;
			return inputPanel.VisibleDesktop.Height;
		}
		internal static void Disable()
		{
			inputPanel.Enabled = false;
		}
	}
}
