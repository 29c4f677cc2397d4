/*
 * Keeps only rows with the five value codes, plus raw rows when EnableRawOutput is set, and frames
 * them as one checksummed packet; when no row is kept, zero bytes are returned.
 */
using System.Collections.Generic;
using RalvoVia.ThinkGear;

namespace ThinkGear.Formatters {
	// The rows as one ThinkGear packet: 0xAA 0xAA, payload length, payload, inverted low byte of the payload sum.
	public class ConnectorBinaryPacketFormatter : IPacketGenerator {
		public bool EnableRawOutput { get; set; }

		public byte[] Packetize(DataRow[] rows)
		{
			List<byte> payload = new List<byte>();
			foreach(DataRow row in rows) {
				switch(row.Type) {
					case Code.Raw:
						if(!EnableRawOutput)
							continue;
						break;
					case Code.PoorSignal:
					case Code.Attention:
					case Code.Meditation:
					case Code.Blink:
					case Code.EegPowerInt:
						break;
					default:
						continue;
				}
				payload.Add((byte)row.Type);
				// Rows with codes at or above Raw carry a length byte before their data, while
				// lower codes carry their data alone.
				if(row.Type >= Code.Raw)
					payload.Add((byte)row.Data.Length);
				payload.AddRange(row.Data);
			}
			if(payload.Count == 0)
				return new byte[0];

			// Byte addition wraps modulo 256, so 0x80 plus 0x90 sums to 0x10 and the checksum is
			// ~0x10, which is 0xEF.
			byte sum = 0;
			foreach(byte b in payload)
				sum += b;
			// Count is read before the header is inserted, so the length byte covers the payload
			// only.
			payload.InsertRange(0, new byte[] { 0xAA, 0xAA, (byte)payload.Count });
			payload.Add((byte)~sum);
			return payload.ToArray();
		}
	}
}
