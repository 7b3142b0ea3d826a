using System.Windows.Forms;
using System.Globalization;

namespace PocketTopo
{
	/// <summary>
	/// Class encasulating all the methods needed to import a survey.
	/// To your own import add a new class derived from Importer.
	/// </summary>
	public abstract class Importer : Extension
	{
		CultureInfo inv = CultureInfo.InvariantCulture;
		/// <summary>
		/// the back-pointer to the main form
		/// </summary>
		internal static MainForm main;
		/// <summary>
		/// the main menu item under which your menu items want to appear
		/// </summary>
		internal static MenuItem menu;

		/// <summary>
		/// call this method from within your class' Install method to install
		/// a menu item under the import menu
		/// </summary>
		/// <param name="item">MenuItem to be installed</param>
		public void AddMenuItem(MenuItem item)
		{
			menu.MenuItems.Add(item);
		}
		/// <summary>
		/// Get the actual data set in the main form
		/// </summary>
		/// <returns>the current survey data</returns>
		public Survey ActualSurvey()
		{
			return main.dataSet.survey;
		}

		/// <summary>
		/// If your program (i.e. your import) applies changes to
		/// the main survey data try to save the actual one first
		/// </summary>
		/// <returns>the result of the main form's save dialog</returns>
		public bool SaveActual()
		{
			// Returns the main form's save dialog result so imports can give up before replacing
			// data.
			return main.SaveDialog();
		}

		/// <summary>
		/// Resets the data set, shows the wait cursor and suspends
		/// list change events for the import.
		/// </summary>
		public void Reset()
		{
			DataSet.Reset();
			Cursor.Current = Cursors.WaitCursor;
			main.dataSet.survey.database.RaiseListChangedEvents = false;
		}

		/// <summary>
		/// Resets the current survey and the trips before the import fills them.
		/// </summary>
		public void Open()
		{
			main.dataSet.survey.Reset();
			main.dataSet.survey.SetBoundary();
			Trip.Reset();
		}

		/// <summary>
		/// Invalidates the survey and marks the data set as changed.
		/// </summary>
		public void Close()
		{
			main.dataSet.survey.Invalidate();
			DataSet.MakeDirty();
		}

		/// <summary>
		/// Completes the import process.
		/// </summary>
		public void Update()
		{
			main.dataSet.survey.database.RaiseListChangedEvents = true;
			main.dataSet.survey.database.ResetBindings(false);
			Cursor.Current = null;
			main.dataSet.outline.Reset(true);
			main.dataSet.sideview.Reset(true);
			Config.actualFile = "";
			main.SelectLast(true);
		}

	}
}
