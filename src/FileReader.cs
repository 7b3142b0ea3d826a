/*
 * Holds a BinaryReader together with the version number of the data being read.
 */
using System.IO;
using System.Windows.Forms;

namespace PocketTopo {
	class FileReader {
		internal BinaryReader r;
		internal int version;

		internal FileReader(BinaryReader r, int version) {
			this.r = r;
			this.version = version;
		}
	}
}
