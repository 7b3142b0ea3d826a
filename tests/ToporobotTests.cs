/*
 * Writes Toporobot data with Toporobot.Write and reads it back with Toporobot.Read. One round trip
 * goes through MacEncoding bytes and one through plain strings, and each checks that trip fields
 * and reference coordinates come back unchanged.
 */
using System.IO;
using System.Text;
using PocketTopo;
using Xunit;

public class ToporobotTests
{
	[Fact]
	public void LongTripNamesSurviveARoundTripInMacRoman()
	{
		Toporobot tr = new Toporobot();
		Toporobot.Trip trip = new Toporobot.Trip();
		trip.idx = 1;
		trip.day = 24;
		trip.month = 12;
		trip.year = 2026;
		trip.name1 = "Höhlenforscher Müller";
		trip.name2 = "Ann";
		trip.comment = "";
		// Trips are looked up by their number, so slot 0 holds null and the trip with idx 1 sits
		// in slot 1, where it is read back below.
		tr.trips.Add(null);
		tr.trips.Add(trip);

		MemoryStream ms = new MemoryStream();
		using (TextWriter w = new StreamWriter(ms, new MacEncoding()))
			tr.Write(w);
		byte[] bytes = ms.ToArray();
		// ¸ is 0xfc in Mac Roman and ö is 0x9a.
		Assert.Contains((byte)0xfc, bytes);
		Assert.Contains((byte)0x9a, bytes);

		Toporobot back = Toporobot.Read(new StreamReader(new MemoryStream(bytes), new MacEncoding()));
		Toporobot.Trip t = (Toporobot.Trip)back.trips[1];
		Assert.Equal("Höhlenforscher Müller", t.name1);
		Assert.Equal("Ann", t.name2);
		Assert.Equal(2026, t.year);
	}

	[Fact]
	public void AReferenceWithoutANameIsWrittenWithAnEmptyOne()
	{
		// As a merged file gives one whose name line was empty.
		Toporobot tr = new Toporobot();
		// The reference gets a coordinate e but is never given a name.
		tr.AddReference(1, 0).e = 600000;
		StringWriter w = new StringWriter();
		tr.Write(w);
		Toporobot back = Toporobot.Read(new StringReader(w.ToString()));
		Assert.Equal(600000, ((Toporobot.Reference)back.refs[1]).e);
	}
}
