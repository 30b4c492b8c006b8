using System;
using System.Linq;
using System.Threading;
using System.Xml;
using Xunit;

namespace VeltaLix.Tests {
	/// <summary>The rules beneath the links: the stream and serial parsers and the XML parameter reads.</summary>
	public class RuleTests {
		static int Message(MainForm f, params ushort[] words) {
			return (int)App.Call(f, "ProcessMessage", (object)words);
		}

		// the serial path: port_DataReceived hands ProcessMessage one word at a time
		static void Words(MainForm f, params ushort[] words) {
			foreach (var word in words) {
				App.Call(f, "ProcessMessage", word);
			}
		}

		static void Draw(MainForm f) {
			App.Call(f, "timerProcessQueue_Tick", null, EventArgs.Empty);
		}

		[Fact]
		public void StreamParser_DrawsRepeatsBlocksAndSteps_RefusesOffScreenStarts_LogsInvalidTypes() {
			App.Run(new string[0], f => {
				var waitState = App.Field<object>(f, "WaitState").GetType();
				App.SetField(f, "WaitState", Enum.Parse(waitState, "waitHeader")); // as Connect sets it
				Assert.Equal(5, Message(f, 0x02, 5, 7, 2, 0xF800));
				Assert.Equal(2, Message(f, 0x01, 10, 7, 2, 0));
				Assert.Equal(5, Message(f, 0x07E0, 0x001F));
				Assert.Equal(5, Message(f, 0x06, 3, 238, 3, 0xFFFF));
				Assert.Equal(5, Message(f, 0x02, 319, 20, 2, 0xF800));
				Assert.Equal(5, Message(f, 0x02, 320, 30, 1, 0xF800));
				Assert.Equal(1, Message(f, 0x01, 320, 40, 1, 0));
				Assert.Equal(5, Message(f, 0xF800));
				App.SetField(f, "LastReceivedTime", DateTime.MinValue);
				Assert.Equal(5, Message(f, 0x08, 1, 1, 1, 0xF800));
				Assert.NotEqual(DateTime.MinValue, App.Field<DateTime>(f, "LastReceivedTime"));
				Assert.Equal(5, Message(f, 0x10, 2, 2, 1, 0xF800));
				Draw(f);
				// repeated colour, RGB565 widened to 8 bits
				Assert.Equal(new[] { "fff80000", "fff80000", "0" }, new[] { App.Pixel(f, 5, 7), App.Pixel(f, 6, 7), App.Pixel(f, 7, 7) });
				// pixel block
				Assert.Equal(new[] { "ff00fc00", "ff0000f8" }, new[] { App.Pixel(f, 10, 7), App.Pixel(f, 11, 7) });
				// vertical stepping wraps to the top of the next column, horizontal to the next row
				Assert.Equal(new[] { "fff8fcf8", "fff8fcf8", "fff8fcf8", "0" }, new[] { App.Pixel(f, 3, 238), App.Pixel(f, 3, 239), App.Pixel(f, 4, 0), App.Pixel(f, 3, 0) });
				Assert.Equal(new[] { "fff80000", "fff80000" }, new[] { App.Pixel(f, 319, 20), App.Pixel(f, 0, 21) });
				// x = 320 is off the screen: nothing is drawn at the start of the next row
				Assert.Equal(new[] { "0", "0" }, new[] { App.Pixel(f, 0, 31), App.Pixel(f, 0, 41) });
				Assert.Contains("WriteRepeat() input of of range. x=320, y=30", App.Log(f));
				Assert.Contains("Write() input of of range. x=320, y=40", App.Log(f));
				// alive and invalid headers draw nothing
				Assert.Equal(new[] { "0", "0" }, new[] { App.Pixel(f, 1, 1), App.Pixel(f, 2, 2) });
				Assert.Contains("Received invalid header type: 0x0010", App.Log(f));
			});
		}

		[Fact]
		public void SerialWordParser_AoGetReplies_PixelBlock_InvalidType_Gap() {
			// Mono raises no DataReceived and a pseudo terminal refuses 128000 baud (README, Under Mono),
			// so the words are handed on here; a TCP link to a silent device takes the touch
			using (var device = new Responder("127.0.0.5").Connectable()) {
				App.Run(new[] { "127.0.0.5" }, f => {
					Assert.True(App.Until(() => App.Status(f).StartsWith("Connected to Controller")), App.Status(f));
					Words(f, 0x10, 0x00FD, 0x1A00, 1, 0); // 253.0.0.26 = 1: the screen is turned
					App.Click(f, 10, 20);
					Assert.True(App.Until(() => { lock (device.Received) return device.Received.Count == 6; }));
					Assert.Equal(new byte[] { 0x12, 0x34, 0x01, 0x35, 0x00, 0xDB }, device.Received);
					Words(f, 0x10, 0x0AFD, 0x2001, 2, 0); // 253.10.1.32: RC 2
					using (var pty = new Pty()) { // 253.10.1.19: version times 100, in events of 3 and 7 bytes
						pty.Receive(f, 0x10, 0, 0xFD);
						pty.Receive(f, 0x0A, 0x01, 0x13, 105, 0, 0, 0);
					}
					Assert.Equal("Connected to Controller, SW-Version 1.05 RC 2", App.Status(f));
					Words(f, 0x10, 0x0AFD, 0x1301, 0x0300, 0x0503); // major.minor, RC in the high byte
					Assert.Equal("Connected to Controller, SW-Version 5.03 RC 3", App.Status(f));
					Words(f, 0x01, 5, 9, 2, 0, 0xF800);
					Words(f, 0x001F);
					Words(f, 0x20, 0, 0, 0, 0);
					Words(f, 0x02, 1);
					Thread.Sleep(600);
					Words(f, 0x02, 0, 11, 1, 0xF800);
					Draw(f);
					Assert.Equal(new[] { "fff80000", "ff0000f8" }, new[] { App.Pixel(f, 5, 9), App.Pixel(f, 6, 9) });
					Assert.Equal("fff80000", App.Pixel(f, 0, 11));
					Assert.Contains("Received invalid header type: 0x0020", App.Log(f));
				});
			}
		}

		[Fact]
		public void XmlInterface_ReadsHexvalue_RefusesOtherIdsMissingAndMalformedReplies() {
			using (var device = new Responder("127.0.0.4")) {
				device.Bodies["/proc/ao/9.1.xml"] = Responder.ParmXml("9.1", "31", "0x1F");
				device.Bodies["/proc/ao/9.2.xml"] = Responder.ParmXml("9.2", "-1", "0xFFFFFFFF");
				device.Bodies["/proc/ao/9.3.xml"] = Responder.ParmXml("9.3", "5", "5");
				device.Bodies["/proc/ao/9.4.xml"] = Responder.ParmXml("9.5", "5", "0x5");
				device.Bodies["/proc/ao/9.6.xml"] = "<ao><parm id=";
				var xml = Activator.CreateInstance(typeof(MainForm).Assembly.GetType("VeltaLix.FlexiSmokeXmlInterface"));
				Func<string, int?> readInt = id => {
					var args = new object[] { "127.0.0.4", id, 0 };
					return (bool)App.Call(xml, "getParmInt", args) ? (int?)args[2] : null;
				};
				Assert.Equal(31, readInt("9.1"));
				Assert.Equal(-1, readInt("9.2"));
				Assert.Null(readInt("9.3"));
				Assert.Equal("31", App.Call(xml, "getParmString", "127.0.0.4", "9.1", false));
				Assert.Null(App.Call(xml, "getParmString", "127.0.0.4", "9.4", false));
				Assert.Null(App.Call(xml, "getParmString", "127.0.0.4", "9.5", false));
				Assert.Throws<XmlException>(() => App.Call(xml, "getParmString", "127.0.0.4", "9.6", false));
			}
		}
	}
}
