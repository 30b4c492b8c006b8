/*
 * Tests that drive MainForm through the App helper. Each test seeds settings with App.Save, starts
 * the form with command-line arguments and a callback, and asserts on private controls fetched by
 * field name. Tests that change a shared setting (crawl, TcpPort) set it back in a finally block,
 * so later runs see the usual values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace VeltaLix.Tests {
	/// <summary>Start, About, Save Image, Copy, the log panel, the settings and the browser menus.</summary>
	public class StartTests {
		/// <summary>
		/// Looks up the address combo box by its field name; the start and settings tests both read
		/// it.
		/// </summary>
		static ToolStripComboBox Port(MainForm f) {
			return App.Field<ToolStripComboBox>(f, "tscbPort");
		}

		[Fact]
		public void Start_ShowsSavedLastIP_CrawlButtonByEnableCrawl_AndIgnoresInvalidAddress() {
			App.Save("LastIP", "127.0.0.7");
			App.Save("LastComIndex", 0);
			App.Run(new[] { "300.1.2.3" }, f => {
				Assert.True(f.Visible);
				Assert.NotNull(App.Field<PictureBox>(f, "pbScreen").BackgroundImage);
				Assert.Equal(new[] { "127.0.0.7" }, Port(f).Items.Cast<string>());
				Assert.Equal("127.0.0.7", Port(f).Text);
				Assert.False(App.Field<ToolStripButton>(f, "tsbCrawl").Available);
				// Status must stay empty through the short wait, showing that the rejected
				// argument started no connect attempt.
				Assert.False(App.Until(() => App.Status(f) != string.Empty, 1));
				Assert.Equal("Connect", App.Field<ToolStripButton>(f, "tsbConnectDisconnect").Text);
			});
			// The crawl button's availability follows EnableCrawl, so a second run with it on must
			// show the button.
			App.EnableCrawl(true);
			try {
				App.Run(new string[0], f => Assert.True(App.Field<ToolStripButton>(f, "tsbCrawl").Available));
			} finally {
				// Turning crawl off again in finally keeps the button hidden for any test that
				// runs afterwards.
				App.EnableCrawl(false);
			}
		}

		[Fact]
		public void About_ShowsTitleAndVersion() {
			App.Run(new string[0], f => {
				string shown = null;
				App.WhenDialog(dialog => {
					// Joining the text of every control with "|" lets one Contains call find both
					// the title and the version.
					shown = string.Join("|", dialog.Controls.Cast<Control>().Select(c => c.Text));
					// Single requires the dialog to have exactly one button, which closes it.
					dialog.Controls.OfType<Button>().Single().PerformClick();
				});
				App.Field<ToolStripMenuItem>(f, "aboutToolStripMenuItem").PerformClick();
				Assert.Contains("VeltaLix", shown);
				Assert.Contains("1.0.2.10", shown);
			});
		}

		[Fact]
		public void SaveImage_WritesPng_CopyPutsPictureOnClipboard() {
			var file = Path.Combine(Path.GetTempPath(), "veltalix-save-test.png");
			App.Run(new string[0], f => {
				App.SaveAs(file);
				App.Field<ToolStripButton>(f, "tsbSaveImage").PerformClick();
				using (var image = Image.FromFile(file)) {
					Assert.Equal(ImageFormat.Png.Guid, image.RawFormat.Guid);
					// The saved PNG is expected to be 320 by 240.
					Assert.Equal(new Size(320, 240), image.Size);
				}
				// The clipboard is cleared before each copy path, so each assertion proves its own
				// path put the image there.
				Clipboard.Clear();
				App.Call(f, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.C));
				Assert.True(Clipboard.ContainsImage());
				Clipboard.Clear();
				App.Field<ToolStripMenuItem>(f, "tsmiCopy").PerformClick();
				Assert.True(Clipboard.ContainsImage());
			});
		}

		[Fact]
		public void LogPanel_ShowsFailedConnect_AndMovesBackAndFront() {
			// nothing answers on 127.0.0.9
			App.Run(new[] { "127.0.0.9" }, f => {
				// The second argument is the failure message, so a failing run shows the status it
				// actually reached.
				Assert.True(App.Until(() => App.Status(f) == "Failed to connect. Please check IP address and try again."), App.Status(f));
				// DoConnect sets the button after the status
				Assert.True(App.Until(() => App.Field<ToolStripButton>(f, "tsbConnectDisconnect").Text == "Connect"));
				var log = App.Field<ListBox>(f, "lbLog");
				App.Call(App.Field<StatusStrip>(f, "ssStatus"), "OnDoubleClick", EventArgs.Empty);
				Assert.True(log.Visible);
				Assert.True(App.Field<CheckBox>(f, "cbVerbose").Visible);
				Assert.Contains("Failed to connect. Please check IP address and try again.", App.Log(f));
				// Child index 0 is the front of the z-order, so the log starts in front; one click
				// sends it to the back (last index) and the next brings it forward again.
				Assert.Equal(0, f.Controls.GetChildIndex(log));
				App.Call(log, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
				Assert.Equal(f.Controls.Count - 1, f.Controls.GetChildIndex(log));
				App.Call(log, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
				Assert.Equal(0, f.Controls.GetChildIndex(log));
			});
		}

		[Fact]
		public void Settings_TypedTextSavedAsLastIP_ChosenIndexAsLastComIndex() {
			App.Save("LastComIndex", 3);
			App.Run(new string[0], f => {
				// typing clears the selection on Windows; Mono keeps it, so the test clears it
				Port(f).SelectedIndex = -1;
				Port(f).Text = "127.0.0.8";
			});
			// After the first run the typed text is saved as LastIP, while LastComIndex keeps its
			// seeded 3.
			Assert.Equal("127.0.0.8", App.Settings()["LastIP"]);
			Assert.Equal(3, App.Settings()["LastComIndex"]);
			App.Run(new string[0], f => Assert.Equal("127.0.0.8", Port(f).Text));
			// The second run starts from the saved typed address, and after it LastComIndex reads
			// 0.
			Assert.Equal(0, App.Settings()["LastComIndex"]);
		}

		[Fact]
		public void TcpPortSetting_IsThePortConnectUses() {
			App.Save("TcpPort", 55556);
			try {
				using (new Responder("127.0.0.5", 55556).Connectable()) {
					App.Run(new[] { "127.0.0.5" }, f => Assert.True(App.Until(() => App.Status(f).StartsWith("Connected to Controller")), App.Status(f)));
				}
			} finally {
				// Restoring 55555 keeps the port setting from leaking into later tests.
				App.Save("TcpPort", 55555);
			}
		}

		[Fact]
		public void OpenInBrowser_WebAndXml_MeetMonoProcessStartLimit() {
			// Mono's Process.Start(url) always throws on Linux (README, Under Mono)
			App.Run(new[] { "127.0.0.9" }, f => {
				// The Win32Exception propagates out of PerformClick, so both menu items must reach
				// Process.Start without catching the exception.
				Assert.Throws<Win32Exception>(() => App.Field<ToolStripMenuItem>(f, "webToolStripMenuItem").PerformClick());
				Assert.Throws<Win32Exception>(() => App.Field<ToolStripMenuItem>(f, "xmlToolStripMenuItem").PerformClick());
			});
		}
	}
}
