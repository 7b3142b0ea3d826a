/*
 * Wraps a BinaryWriter so it can be passed around as one object.
 */
using System.IO;
using System.Windows.Forms;

namespace PocketTopo {
	class FileWriter {
		internal BinaryWriter w;
		
		internal FileWriter(BinaryWriter w) {
			this.w = w;
		}
	}
}
