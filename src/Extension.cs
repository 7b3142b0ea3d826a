namespace PocketTopo
{
	/// <summary>
	/// Extensions are chained through next into a linked list.
	/// </summary>
	public abstract class Extension
	{
		// needed to build linked list
		internal Extension next;

		/// <summary>
		/// called before start.
		/// set your own menu item with help of Exporter.menu
		/// </summary>
		public abstract void Install();
	}
}
