// Stand-in for the handheld's on-screen keyboard (Microsoft.WindowsCE.Forms.InputPanel), which
// exists only on the handheld. There is no keyboard panel here: switching it on or off changes
// nothing, and the desktop left visible is the whole working area of the screen.
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		public bool Enabled { get; set; }

		public Rectangle VisibleDesktop
		{
			get { return Screen.PrimaryScreen.WorkingArea; }
		}
	}
}
