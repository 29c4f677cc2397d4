/*
 * Maps each known row code to a JSON field. Attention and meditation are nested under eSense, and
 * EEG power is split into eight named bands. Unknown codes are skipped, and raw values are kept
 * only when EnableRawOutput is set.
 */
using System.Collections.Generic;
using System.Text;
using RalvoVia.ThinkGear;
using Jayrock.Json.Conversion;

namespace ThinkGear.Formatters {
	// The rows as one JSON object ended by a carriage return, e.g. {"poorSignalLevel":200}\r.
	public class JsonPacketFormatter : IPacketGenerator {
		static readonly string[] eegPowerNames = { "delta", "theta", "lowAlpha", "highAlpha", "lowBeta", "highBeta", "lowGamma", "highGamma" };

		public bool EnableRawOutput { get; set; }

		public byte[] Packetize(DataRow[] rows)
		{
			Dictionary<string, object> json = new Dictionary<string, object>();
			foreach(DataRow row in rows) {
				switch(row.Type) {
					case Code.PoorSignal:
						json["poorSignalLevel"] = row.Data[0];
						break;
					case Code.Attention:
						ESense(json)["attention"] = row.Data[0];
						break;
					case Code.Meditation:
						ESense(json)["meditation"] = row.Data[0];
						break;
					case Code.Blink:
						json["blinkStrength"] = row.Data[0];
						break;
					case Code.Raw:
						if(EnableRawOutput)
							json["rawEeg"] = (short)(row.Data[0] << 8 | row.Data[1]);
						break;
					case Code.EegPowerInt:
						Dictionary<string, int> power = new Dictionary<string, int>();
						for(int i = 0; i < eegPowerNames.Length; i++)
							power[eegPowerNames[i]] = row.Data[3 * i] << 16 | row.Data[3 * i + 1] << 8 | row.Data[3 * i + 2];
						json["eegPower"] = power;
						break;
				}
			}
			// When no row is recognised, nothing is sent rather than an empty {}.
			if(json.Count == 0)
				return new byte[0];
			return Encoding.UTF8.GetBytes(JsonConvert.ExportToString(json) + "\r");
		}

		/// <summary>
		/// Creates the nested eSense object on first use, so attention and meditation end up in the
		/// same object.
		/// </summary>
		static Dictionary<string, object> ESense(Dictionary<string, object> json)
		{
			if(!json.ContainsKey("eSense"))
				json["eSense"] = new Dictionary<string, object>();
			return (Dictionary<string, object>)json["eSense"];
		}
	}
}
