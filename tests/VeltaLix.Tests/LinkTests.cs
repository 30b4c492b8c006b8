using System;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace VeltaLix.Tests {
	/// <summary>The WLAN link against the stand-in device: connect, live screen, touch, disconnect, crawl.</summary>
	public class LinkTests {
		// the stand-in's colours as the program widens them from RGB565
		const string White = "fff8fcf8", Row = "ff0000f8", Highlight = "fff80000";

		static bool Connected(MainForm f, string version) {
			return App.Until(() => App.Status(f) == "Connected to Controller, SW-Version " + version);
		}

		[Fact]
		public void Connect_5McAnd3xxUnits_ShowTheirVersion() {
			using (new Device("127.0.0.2")) {
				App.Run(new[] { "127.0.0.2" }, f => Assert.True(Connected(f, "5.12 RC 3"), App.Status(f)));
			}
			using (new Device("127.0.0.3", "253.10.1.16=20")) {
				App.Run(new[] { "127.0.0.3" }, f => Assert.True(Connected(f, "1.05 RC 2"), App.Status(f)));
			}
		}

		[Fact]
		public void LiveScreen_ShowsTheDevicesFrame() {
			using (new Device("127.0.0.2")) {
				App.Run(new[] { "127.0.0.2" }, f => {
					// the frame's last message is the white below the menu rows
					Assert.True(App.Until(() => App.Pixel(f, 0, 239) == White));
					Assert.Equal(White, App.Pixel(f, 10, 44));
					Assert.Equal(Row, App.Pixel(f, 319, 45));
					Assert.Equal(Row, App.Pixel(f, 10, 180));
				});
			}
			// a block split across two reads, then a repeat that must still be read as a header
			using (var device = new Responder("127.0.0.4").Connectable()) {
				device.Screen = new ushort[] { 0x01, 0, 0, 8, 0, 0xF800, 0xF800, 0xF800, 0xF800, 0xF800, 0xF800, 0xF800, 0x001F, 0x02, 0, 1, 1, 0x001F };
				App.Run(new[] { "127.0.0.4" }, f => {
					Assert.True(App.Until(() => App.Pixel(f, 0, 1) == Row));
					Assert.Equal(new[] { Highlight, Highlight, Row }, new[] { App.Pixel(f, 0, 0), App.Pixel(f, 6, 0), App.Pixel(f, 7, 0) });
				});
			}
		}

		// clicks the second menu row; the device gets the touch as sent and highlights the row
		static void TouchSecondRow(string sent, params string[] device) {
			using (var standIn = new Device(device)) {
				App.Run(new[] { device[0] }, f => {
					Assert.True(App.Until(() => App.Pixel(f, 10, 100) == Row));
					App.Click(f, 10, 100);
					Assert.True(App.Until(() => App.Pixel(f, 10, 100) == Highlight));
					Assert.Contains("Touch " + sent, standIn.Output);
				});
			}
		}

		[Fact]
		public void Touch_ReachesTheDevice_MirroredWhenTurned() {
			TouchSecondRow("10,100", "127.0.0.2");
			TouchSecondRow("309,139", "127.0.0.3", "253.0.0.26=1");
		}

		[Fact]
		public void Disconnect_ByButton_AndAsConnectionLostAfter15sSilence() {
			using (new Device("127.0.0.2")) {
				App.Run(new[] { "127.0.0.2" }, f => {
					Assert.True(Connected(f, "5.12 RC 3"));
					App.Field<ToolStripButton>(f, "tsbConnectDisconnect").PerformClick();
					Assert.Equal("Connect", App.Field<ToolStripButton>(f, "tsbConnectDisconnect").Text);
					Assert.Equal("Disconneted", App.Status(f));
				});
			}
			// sends one alive header, then nothing
			using (new Responder("127.0.0.4").Connectable()) {
				App.Run(new[] { "127.0.0.4" }, f => {
					Assert.True(App.Until(() => App.Field<DateTime>(f, "LastReceivedTime") != DateTime.MinValue));
					Assert.False(App.Until(() => App.Status(f) == "Connection lost", 14));
					Assert.True(App.Until(() => App.Status(f) == "Connection lost", 3));
					Assert.Equal("Connect", App.Field<ToolStripButton>(f, "tsbConnectDisconnect").Text);
				});
			}
		}

		[Fact]
		public void Crawl_WalksTheMenus_AndWritesHtmWithImages() {
			var file = Path.Combine(Path.GetTempPath(), "veltalix-crawl-test.htm");
			App.EnableCrawl(true);
			try {
				using (new Device("127.0.0.6")) {
					App.Run(new[] { "127.0.0.6" }, f => {
						Assert.True(App.Until(() => App.Pixel(f, 0, 239) == White));
						App.SaveAs(file);
						App.Field<ToolStripButton>(f, "tsbCrawl").PerformClick();
						// the crawl steps every 2 s on a 1 s timer; the test lets it step at once
						App.Field<Timer>(f, "timerDisconnect").Interval = 50;
						// its last step opens the file, which Mono refuses (README, Under Mono)
						Assert.Throws<Win32Exception>(() => App.Until(() => {
							if (App.Field<DateTime>(f, "LastCrawlEventTime") != DateTime.MinValue) {
								App.SetField(f, "LastCrawlEventTime", DateTime.Now.AddSeconds(-3));
							}
							return false;
						}, 60));
						// Mono turns Idle off while DoEvents runs and back on when it returns
						Application.DoEvents();
						Assert.Equal("Crawl Ended", App.Status(f));
					});
				}
			} finally {
				App.EnableCrawl(false);
			}
			var html = File.ReadAllText(file);
			Assert.StartsWith("<html>", html);
			Assert.EndsWith("</html>" + Environment.NewLine, html);
			// the stand-in's four menus, each with no instances and four parameter lines
			Assert.Equal(8, Regex.Matches(html, "No Instances").Count);
			Assert.Equal(24, Regex.Matches(html, "<img src=\"data:image/png;base64,").Count);
		}
	}
}
