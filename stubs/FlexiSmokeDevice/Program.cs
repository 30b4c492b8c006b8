// Stand-in for the controller and its WLAN stick, so that VeltaLix can run and be tested without
// the device. It is not the device's firmware: it serves a fixed parameter table as XML over HTTP
// (port 80), sends a 320x240 screen of four menu rows over TCP (port 55555), and highlights the
// menu row that a touch packet hits.
// Usage: FlexiSmokeDevice.exe [address] [id=value ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace FlexiSmokeDevice {
	static class Program {
		const int Width = 320;
		const int Height = 240;
		const ushort TypeBuffer = 0x01;
		const ushort TypeRepeat = 0x02;
		const ushort TypeAlive = 0x08;
		const ushort White = 0xFFFF;
		const ushort RowColour = 0x001F;
		const ushort HighlightColour = 0xF800;
		// menu rows, 30 px high, centred at these lines
		static readonly int[] RowCentres = { 60, 100, 140, 180 };

		// a 5Mc unit by default; 253.10.1.16=20 or =23 makes it a 3xx unit
		static readonly SortedDictionary<string, string> parms = new SortedDictionary<string, string> {
			{ "253.10.1.16", "5" },                 // hardware type
			{ "253.0.0.26", "0" },                  // LCD orientation, non-zero: turned
			{ "253.10.2.19", "5.12" },              // 5Mc firmware version
			{ "253.10.2.32", "3" },                 // 5Mc release candidate
			{ "253.10.3.22", "2019-05-14 10:22" },  // 5Mc build time
			{ "253.10.1.19", "105" },               // 3xx firmware version times 100
			{ "253.10.1.32", "2" },                 // 3xx release candidate
			{ "253.10.1.22", "2019-05-14 10:22" },  // 3xx build time
		};
		static readonly object screenLock = new object();
		static int highlightedRow = -1;

		static void Main(string[] args) {
			string address = "127.0.0.1";
			foreach (var arg in args) {
				int eq = arg.IndexOf('=');
				if (eq > 0) {
					parms[arg.Substring(0, eq)] = arg.Substring(eq + 1);
				} else {
					address = arg;
				}
			}
			var http = new HttpListener();
			http.Prefixes.Add(string.Format("http://{0}:80/", address));
			http.Start();
			var screen = new TcpListener(IPAddress.Parse(address), 55555);
			screen.Start();
			Console.WriteLine("FlexiSmokeDevice stand-in on {0}: HTTP port 80, screen port 55555", address);
			new Thread(() => ServeHttp(http)) { IsBackground = true }.Start();
			while (true) {
				var client = screen.AcceptTcpClient();
				new Thread(() => ServeScreen(client)) { IsBackground = true }.Start();
			}
		}

		static void ServeHttp(HttpListener http) {
			while (true) {
				var context = http.GetContext();
				string path = context.Request.Url.AbsolutePath;
				string body = null;
				var match = Regex.Match(path, @"^/proc/ao/([0-9.]+)\.xml$");
				if (path == "/") {
					body = "<html><body><h1>FlexiSmokeDevice stand-in</h1><table border=\"1\">"
						+ string.Concat(parms.Select(p => string.Format("<tr><td>{0}</td><td>{1}</td></tr>", p.Key, SecurityElement.Escape(p.Value))))
						+ "</table></body></html>";
					context.Response.ContentType = "text/html";
				} else if (match.Success && match.Groups[1].Value == "255.255.255.255") {
					body = ParmXml(parms.Keys);
				} else if (match.Success && parms.ContainsKey(match.Groups[1].Value)) {
					body = ParmXml(new[] { match.Groups[1].Value });
				}
				context.Response.StatusCode = body == null ? 404 : 200;
				byte[] bytes = Encoding.UTF8.GetBytes(body ?? "not found");
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		static string ParmXml(IEnumerable<string> ids) {
			var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ao>\n");
			foreach (var id in ids) {
				int number;
				string hex = int.TryParse(parms[id], out number) ? string.Format(" hexvalue=\"0x{0:X8}\"", number) : string.Empty;
				xml.AppendFormat("<parm id=\"{0}\" value=\"{1}\"{2}/>\n", id, SecurityElement.Escape(parms[id]), hex);
			}
			return xml.Append("</ao>\n").ToString();
		}

		static void ServeScreen(TcpClient client) {
			var stream = client.GetStream();
			// the program drops the link after 15 s without data
			var alive = new Timer(state => Send(stream, TypeAlive, 0, 0, 0, 0), null, 5000, 5000);
			try {
				lock (screenLock) {
					SendRows(stream, 0, Height);
				}
				var received = new List<byte>();
				var chunk = new byte[64];
				int count;
				while ((count = stream.Read(chunk, 0, chunk.Length)) > 0) {
					received.AddRange(chunk.Take(count));
					while (received.Count >= 2 && !(received[0] == 0x12 && received[1] == 0x34)) {
						received.RemoveAt(0);
					}
					while (received.Count >= 6) {
						Touch(stream, received[2] * 256 + received[3], received[4] * 256 + received[5]);
						received.RemoveRange(0, 6);
					}
				}
			} catch (IOException) {
			} finally {
				alive.Dispose();
				client.Close();
			}
		}

		static void Touch(NetworkStream stream, int x, int y) {
			int screenX = x, screenY = y;
			if (int.Parse(parms["253.0.0.26"]) != 0) {
				screenX = Width - 1 - x;
				screenY = Height - 1 - y;
			}
			Console.WriteLine("Touch {0},{1} (screen {2},{3})", x, y, screenX, screenY);
			lock (screenLock) {
				int old = highlightedRow;
				highlightedRow = RowAt(screenY);
				foreach (int row in new[] { old, highlightedRow }.Distinct().Where(r => r >= 0)) {
					SendRows(stream, RowCentres[row] - 15, RowCentres[row] + 15);
				}
			}
		}

		// the menu row that line y belongs to, or -1
		static int RowAt(int y) {
			return Array.FindIndex(RowCentres, c => y >= c - 15 && y < c + 15);
		}

		static ushort ColourOf(int y) {
			int row = RowAt(y);
			return row < 0 ? White : row == highlightedRow ? HighlightColour : RowColour;
		}

		// white stretches go as one repeated colour that wraps from row to row, menu rows as one
		// pixel block a row
		static void SendRows(NetworkStream stream, int from, int to) {
			for (int y = from; y < to; ) {
				ushort colour = ColourOf(y);
				if (colour == White) {
					int end = y;
					while (end < to && ColourOf(end) == White) {
						end++;
					}
					Send(stream, TypeRepeat, 0, (ushort)y, (ushort)((end - y) * Width), White);
					y = end;
				} else {
					Send(stream, new ushort[] { TypeBuffer, 0, (ushort)y, Width, 0 }.Concat(Enumerable.Repeat(colour, Width)).ToArray());
					y++;
				}
			}
		}

		// one message in one write: 16-bit words, low byte first
		static void Send(NetworkStream stream, params ushort[] words) {
			var bytes = words.SelectMany(w => new[] { (byte)(w & 0xFF), (byte)(w >> 8) }).ToArray();
			try {
				lock (stream) {
					stream.Write(bytes, 0, bytes.Length);
				}
			} catch (Exception) {
				// the program has gone; the reading loop ends the connection
			}
		}
	}
}
