/*
 * Two plain value types for a position: latitude, longitude and altitude, or whole-number easting
 * and northing with altitude.
 */
namespace PocketTopo {
	public struct Location {
		public double lat;
		public double lon;
		public int alt;
		public Location(double lat, double lon, int alt) {
			this.lat = lat;
			this.lon = lon;
			this.alt = alt;
		}
	}

	public struct MetricLocation {
		public long e, n;
		public int alt;
		public MetricLocation(long e, long n, int alt) {
			this.e = e;
			this.n = n;
			this.alt = alt;
		}
	}
}
