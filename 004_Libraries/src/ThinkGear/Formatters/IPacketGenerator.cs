using RalvoVia.ThinkGear;

namespace ThinkGear.Formatters {
	// Turns the data rows of one headset packet into the bytes sent to a client; no bytes when nothing is to be sent.
	public interface IPacketGenerator {
		bool EnableRawOutput { get; set; }
		byte[] Packetize(DataRow[] rows);
	}
}
