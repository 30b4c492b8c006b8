/*
 * Mirrors a remote 320x240 screen in a picture box and sends clicks back to it, over either a TCP
 * connection or a serial port chosen in the port combo box. Both links turn little-endian byte
 * pairs into 16-bit words. Five words make a header, which either carries one repeated RGB565
 * colour or announces a following block of pixel words. Decoded runs go into a locked queue that
 * the 50 ms UI timer drains into the bitmap, because the TCP callbacks and serial events run off
 * the UI thread. A one-second timer disconnects after 15 s without TCP data and drives an optional
 * crawl state machine, which clicks through the remote menus and writes each screen into an HTML
 * table as an embedded PNG.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using System.Net;
using System.Drawing;
using Microsoft.Win32;
using System.IO.Ports;

namespace VeltaLix {
	public partial class MainForm : Form {
		/// <summary>
		/// Dotted parameter ids passed to the parser in Connect to read hardware type, orientation,
		/// firmware version, release candidate and build time.
		/// </summary>
		const string WxCHardwareType = "253.10.1.16";
		const string Wsa5McLcdOrientation = "253.0.0.26";
		const string Wsa5McFirmwareVersion = "253.10.2.19";
		const string Wsa5McRCFirmwareVersion = "253.10.2.32";
		const string Wsa3xxFirmwareVersion = "253.10.1.19";
		const string Wsa3xxRCFirmwareVersion = "253.10.1.32";
		const string Wsa5McBuildTime = "253.10.3.22";
		const string Wsa3xxBuildTime = "253.10.1.22";
		/// <summary>
		/// Filled by Connect or by the serial AO replies and shown in the status bar; a
		/// ReleaseCandidate that is empty or "0" shows no RC suffix.
		/// </summary>
		private string FirmwareVersion = string.Empty;
		private string ReleaseCandidate = string.Empty;
		private string BuildTime = string.Empty;


		/// <summary>
		/// Non-zero means clicks are mirrored to (319-x, 239-y) before sending, both for user
		/// clicks and crawl clicks.
		/// </summary>
		private int orientation;
		/// <summary>
		/// TCP port for the pixel stream, loaded from settings in the constructor and saved back
		/// when the form closes.
		/// </summary>
		private int tcpPortNo = 55555;
		/// <summary>
		/// Type bits of header word 0; the TCP path rejects any header with bits in 0xFFF0, while
		/// the serial path rejects only 0xFFE0 so that it also accepts AO_GET.
		/// </summary>
		const ushort GUI_TCP_TYPE_BUFFER = 0x01;
		const ushort GUI_TCP_TYPE_REPEAT = 0x02;
		const ushort GUI_TCP_TYPE_VERTICAL = 0x04;
		const ushort GUI_TCP_TYPE_ALIVE = 0x08;
		const ushort GUI_TCP_TYPE_AO_GET = 0x10;
		/// <summary>
		/// Mirrors the Verbose log check box; when set, non-info log lines and a hex dump of every
		/// received block are written.
		/// </summary>
		bool Verbose = false;
		/// <summary>
		/// Start position and stepping direction of the message being decoded, carried from its
		/// header to its pixel block and into the queued entry.
		/// </summary>
		int XPos;
		int YPos;
		bool Vertical;

		/// <summary>
		/// Set by every accepted TCP header or pixel block; MinValue switches off the 15 s
		/// disconnect check.
		/// </summary>
		private DateTime LastReceivedTime = DateTime.MinValue;
		/// <summary>
		/// Set after each crawl step; two seconds later the disconnect timer runs the next step,
		/// and MinValue means no step is pending.
		/// </summary>
		private DateTime LastCrawlEventTime = DateTime.MinValue;

		/// <summary>
		/// Per-connection read state, passed as the AsyncState of every BeginRead.
		/// </summary>
		private class Connection {
			public TcpClient client;
			/// <summary>
			/// Room for a full 320x240 frame of 16-bit words.
			/// </summary>
			public byte[] buffer = new byte[ 320 * 240 * 2 ];
			/// <summary>
			/// Bytes of the message being read that are already in buffer.
			/// </summary>
			public int received;
			public Connection(TcpClient client) {
				this.client = client;
			}
		}

		/// <summary>
		/// Header length in 16-bit words; reads ask for twice this many bytes.
		/// </summary>
		const int headerLength = 5;
		// wait states
		enum waitState { Idle, waitHeader, WaitWrite };
		/// <summary>
		/// waitHeader expects a five-word header next; WaitWrite expects a block of WaitCount pixel
		/// words.
		/// </summary>
		waitState WaitState;
		/// <summary>
		/// Word count announced by the last buffer or repeat header; for repeat entries it is the
		/// run length.
		/// </summary>
		int WaitCount;

		/// <summary>
		/// One decoded RGB565 pixel with channels still at 5, 6 and 5 bits; Write widens them to 8
		/// bits.
		/// </summary>
		public struct pix {
			public byte r;
			public byte g;
			public byte b;
		}

		/// <summary>
		/// Serial path only: words of the current message, collected one at a time until a header
		/// or the announced pixel block is complete.
		/// </summary>
		List<ushort> buffer = new List<ushort>();
		/// <summary>
		/// Time of the last serial word, used by the 500 ms gap rule and to decide whether a kept
		/// odd byte is still fresh.
		/// </summary>
		DateTime lastRx = DateTime.Now;
		// a longer gap between serial words discards a partial message
		const int gapMilliseconds = 500;
		// the first byte of a word that the next serial event completes, -1 for none
		int oddByte = -1;
		/// <summary>
		/// One queued draw: either count copies of r,g,b (repeat) or count explicit pixels,
		/// starting at x,y and stepping along rows or, if vertical, down columns.
		/// </summary>
		private class PixelData {
			public bool repeat;
			public int x;
			public int y;
			public pix[] pixels;
			public int count;
			public byte r;
			public byte g;
			public byte b;
			public bool vertical;
		}
		/// <summary>
		/// Filled by the receive threads and drained on the UI thread; every access locks on the
		/// queue object itself.
		/// </summary>
		Queue<PixelData> pixelDataQueue = new Queue<PixelData>();

		/// <summary>
		/// When non-null, Send uses TCP; the serial port is used only while tcpClient is null.
		/// </summary>
		TcpClient tcpClient;
		SerialPort port = null;


		// constructor
		public MainForm(string[] args) {
			// Settings are read after the controls exist, because the combo box and crawl button
			// are filled from them.
			InitializeComponent();
			var config = new Properties.Settings();
			tcpPortNo = config.TcpPort;
			// A new Bitmap(320,240) is 32 bpp ARGB, which gives the 4 bytes per pixel that Write
			// and WriteRepeat assume.
			pbScreen.Image = new Bitmap(320, 240);
			timerProcessQueue.Enabled = true;

			// The IP address is added first (from the command line if it is valid IPv4, otherwise
			// the last saved one), then the matching COM ports.
			if (args.Length > 0 && ValidateIPv4(args[0])) {
				tscbPort.Items.Add(args[0]);
			} else {
				tscbPort.Items.Add(config.LastIP);
			}
			tscbPort.Items.AddRange(ComPortNames("C1CA", "BABE").ToArray());
			

			// The saved index is restored only if the list is still that long; otherwise the first
			// item is selected.
			if (config.LastComIndex < tscbPort.Items.Count) {
				tscbPort.SelectedIndex = config.LastComIndex;
			}
			else {
				tscbPort.SelectedIndex = 0;
			}
			// A valid IP address on the command line starts a connection at once by clicking the
			// connect button in code.
			if (args.Length > 0 && ValidateIPv4(args[0])) {
				tsbConnectDisconnect.PerformClick();
			}

			tsbCrawl.Visible = config.EnableCrawl;

		}
		/// <summary>
		/// Walks HKLM\SYSTEM\CurrentControlSet\Enum for device ids that start with VID_&lt;VID&gt;,
		/// any one character, then PID_&lt;PID&gt;, ignoring case. It returns each instance's
		/// PortName that is also a currently present serial port. Any exception, such as a missing
		/// subkey, ends the walk and returns the ports found so far.
		/// </summary>
		private List<string> ComPortNames(String VID, String PID) {
			var pattern = new Regex(string.Format("^VID_{0}.PID_{1}", VID, PID), RegexOptions.IgnoreCase);
			var comports = new List<string> {  };
			try {
				RegistryKey enumKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum");
				foreach (String enumerator in enumKey.GetSubKeyNames()) {
					RegistryKey enumeratorKey = enumKey.OpenSubKey(enumerator);
					foreach (String deviceId in enumeratorKey.GetSubKeyNames()) {
						if (pattern.Match(deviceId).Success) {
							RegistryKey deviceKey = enumeratorKey.OpenSubKey(deviceId);
							foreach (String instance in deviceKey.GetSubKeyNames()) {
								RegistryKey parametersKey = deviceKey.OpenSubKey(instance).OpenSubKey("Device Parameters");
								string portName = (string)parametersKey.GetValue("PortName");
								if (SerialPort.GetPortNames().Contains(portName)) {
									comports.Add(portName);
								}
							}
						}
					}
				}
			}
			catch (Exception) { } // should not happen, so ignore
			return comports;
		}

		// add delegate for thread save logging
		delegate void LogDelegate(string s, bool info);

		/// <summary>
		/// Adds a timestamped line when info is true or Verbose is on. Off the UI thread it
		/// re-posts itself with BeginInvoke, so the time is taken again on the UI thread. Selecting
		/// the last item and then clearing the selection scrolls the list to the newest line.
		/// </summary>
		private void Log(string s, bool info) {
			var time = DateTime.Now;
			var line = string.Format("{0}: {1}", time.ToString("yyyy-MM-dd HH:mm:ss.fff"), s);

			if (Verbose || info) {
				if (lbLog.InvokeRequired) {
					lbLog.BeginInvoke(new LogDelegate(Log), new object[] { s, info });
				}
				else {
					lbLog.Items.Add(line);
					lbLog.SelectedIndex = lbLog.Items.Count - 1;
					lbLog.SelectedIndex = -1;
				}
			}

		}

		// add delegate for thread safe status update
		delegate void SetStatusTextDelegate(StatusStrip ss, string t);

		/// <summary>
		/// Sets the text of the first status item; off the UI thread it marshals synchronously with
		/// Invoke, so the caller waits for the UI thread.
		/// </summary>
		private void SetStatusText(StatusStrip ss, string t) {
			if (ss.InvokeRequired) {
				ss.Invoke(new SetStatusTextDelegate(SetStatusText), new object[] { ss, t });
			} else {
				if (ss.Items.Count > 0)
					ss.Items[0].Text = t;
			}
		}

		delegate void SetToolStripButtonTextDelegate(ToolStripButton ss, string t);

		/// <summary>
		/// Uses the form's InvokeRequired, because a ToolStripButton is not a Control.
		/// </summary>
		private void SetToolStripButtonText(ToolStripButton ss, string t) {
			if (this.InvokeRequired) {
				this.Invoke(new SetToolStripButtonTextDelegate(SetToolStripButtonText), new object[] { ss, t });
			} else {
				ss.Text = t;
			}
		}

		// add delegate for enable control
		delegate void EnableDelegate(Control c, bool e);

		/// <summary>
		/// Marshals asynchronously with BeginInvoke, so the change may land after the caller has
		/// moved on.
		/// </summary>
		private void Enable(Control c, bool e) {
			if (c.InvokeRequired) {
				c.BeginInvoke(new EnableDelegate(Enable), new object[] { c, e });
			} else {
				c.Enabled = e;
			}
		}

		// add delegate for combobox
		delegate void EnableToolStripComboBoxDelegate(ToolStripComboBox c, bool e);

		/// <summary>
		/// Combo box overload; a ToolStripComboBox is not a Control, so the form decides about
		/// marshalling.
		/// </summary>
		private void Enable(ToolStripComboBox c, bool e) {
			if (this.InvokeRequired) {
				this.BeginInvoke(new EnableToolStripComboBoxDelegate(Enable), new object[] { c, e });
			} else {
				c.Enabled = e;
			}
		}

		// add delegate for process queue (thread save writing to picturebox
		delegate void ProcessQueueDelegate(Control c, Queue<PixelData> pixelDataQueue);

		/// <summary>
		/// On the UI thread, drains the queue under its lock and draws each entry into the bitmap
		/// in arrival order. It then invalidates the picture box once, so the whole batch repaints
		/// together. Receive threads that enqueue block on the lock while a batch is drawn.
		/// </summary>
		private void ProcessQueue(Control c, Queue<PixelData> pixelDataQueue) {
			if (c.InvokeRequired) {
				c.Invoke(new ProcessQueueDelegate(ProcessQueue), new object[] { c, pixelDataQueue });
			} else {
				lock (pixelDataQueue) {
					while (pixelDataQueue.Count > 0) {
						PixelData p = pixelDataQueue.Dequeue();
						if (p.repeat) {
							WriteRepeat(p.x, p.y, p.count, p.r, p.g, p.b, p.vertical);
						} else {
							Write(p.x, p.y, p.count, p.pixels, p.vertical);
						}

					}
					pixelDataQueue.Clear();
				}
				pbScreen.Invalidate();
			}
		}

		// add delegate for write repeat
		delegate void WriteRepeatDelegate(Control c, int x, int y, int len, byte r, byte g, byte b, bool vertical);
		/// <summary>
		/// Control-marshalling wrappers around the bitmap writers further down.
		/// </summary>
		private void WriteRepeat(Control c, int x, int y, int len, byte r, byte g, byte b, bool vertical) {
			if (c.InvokeRequired) {
				c.Invoke(new WriteRepeatDelegate(WriteRepeat), new object[] { c, x, y, len, r, g, b, vertical });
			} else {
				WriteRepeat(x, y, len, r, g, b, vertical);
			}
		}
		delegate void WriteDelegate(Control c, int x, int y, int len, pix[] pixels, bool vertical);
		private void Write(Control c, int x, int y, int len, pix[] pixels, bool vertical) {
			if (c.InvokeRequired) {
				c.Invoke(new WriteDelegate(Write), new object[] { c, x, y, len, pixels, vertical });
			} else {
				Write(x, y, len, pixels, vertical);
			}
		}






		/// <summary>
		/// Shows the error in the status bar and puts the button and combo box back into the
		/// disconnected state; it can be called from any thread, because each helper marshals to
		/// the UI thread.
		/// </summary>
		private void ConnectError(Exception ex) {

			SetStatusText(ssStatus, string.Format("Connect exception: {0} {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty));

			SetToolStripButtonText(tsbConnectDisconnect, "Connect");
			Enable(tscbPort, true);
		}





		/// <summary>
		/// Closes the socket and clears tcpClient, so Send stops using TCP and falls through to the
		/// serial port, if one is open.
		/// </summary>
		public void Stop() {
			if (tcpClient != null && tcpClient.Client != null) {
				tcpClient.Client.Close();
			}
			tcpClient = null;
		}

		// connect or disconnect to/from wlan stick
		private bool Connect(string ipa) {
			// Reads the device parameters through the XML parser before opening the TCP stream. It
			// returns false without connecting if the hardware type or the orientation cannot be
			// read.
			bool result = false;
			try {
				this.ReleaseCandidate = string.Empty;
				var parser = new VeltaLix.FlexiSmokeXmlInterface();
				int hwType = 0;
				if (!parser.getParmInt(ipa, WxCHardwareType, ref hwType)) {
					return false;
				}
				if (!parser.getParmInt(ipa, Wsa5McLcdOrientation, ref this.orientation)) {
					return false;
				}
				int value = 0;
				int rc = 0;
				
				// For hardware types 20 and 23 a firmware value up to 255 is a plain number: 212
				// shows as "2.12", with the RC read separately. A larger value holds packed bytes:
				// 0x030C0200 gives buff[3]=3 and buff[2]=12, so "3.12", and buff[1]=2 is the RC.
				if ((hwType == 20) || (hwType == 23)) {

					parser.getParmInt(ipa, Wsa3xxFirmwareVersion, ref value);
					if (value <= 255) {
						if (value != 0) {
							parser.getParmInt(ipa, Wsa3xxRCFirmwareVersion, ref rc);
						}
						FirmwareVersion = string.Format("{0}.{1:00}", value / 100, value % 100);
						this.ReleaseCandidate = string.Format("{0}", rc);
					} else {
						byte[] buff = BitConverter.GetBytes(value);
						FirmwareVersion = string.Format("{0}.{1:00}", buff[3], buff[2]);
						this.ReleaseCandidate = string.Format("{0}", buff[1]);
					}

					BuildTime = parser.getParmString(ipa, Wsa3xxBuildTime, false);
				}
				else {
					// For other types the version comes back as a string. The RC is queried unless
					// the type is 12 or no version came back, and an RC of 0 leaves
					// ReleaseCandidate empty.
					FirmwareVersion = parser.getParmString(ipa, Wsa5McFirmwareVersion, false);
					if ((hwType != 12) && !string.IsNullOrEmpty(FirmwareVersion)) {
						parser.getParmInt(ipa, Wsa5McRCFirmwareVersion, ref rc);
						if (rc != 0) {
							this.ReleaseCandidate = string.Format("{0}", rc);
						}
					}
					BuildTime = parser.getParmString(ipa, Wsa5McBuildTime, false);
				}

				tcpClient = new TcpClient();
				Connection c = new Connection(tcpClient);
				c.client.Connect(new IPEndPoint(IPAddress.Parse(ipa), tcpPortNo));

				// Must be waitHeader before the first read, because TCPDataCallback sizes the
				// block it waits for from this state.
				WaitState = waitState.waitHeader;
				// Asks for exactly one header, 10 bytes; from here the callback chain keeps
				// issuing reads.
				c.client.GetStream().BeginRead(c.buffer, 0, headerLength * 2, new AsyncCallback(TCPDataCallback), c);
				result = true;
			}
			catch (Exception ex) {
				// Any failure, including a refused connection, is logged, the socket closed and
				// the UI reset; the method returns false, so DoConnect also reports the failure.
				Log(string.Format("Connect exception: {0} {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty), true);
				Stop();
				ConnectError(ex);
			}
			return result;
		}

		// data from wlan stick
		private void TCPDataCallback(System.IAsyncResult ar) {
			// Completes one BeginRead. Once the wanted block is complete, it turns the bytes into
			// words and passes them to ProcessMessage, which returns the size of the next block in
			// words. A read of 0 bytes or a disconnected client ends the loop without starting
			// another read.
			Connection c = (Connection)ar.AsyncState;
			try {
				if (c.client.Connected) {
					int bytesRead;
					if ((bytesRead = c.client.GetStream().EndRead(ar)) > 0) {
						// A read may return less than was asked for, for example a block that
						// spans network segments. The rest is read into the buffer behind it.
						int bytesWanted = (WaitState == waitState.WaitWrite ? WaitCount : headerLength) * 2;
						if ((c.received += bytesRead) < bytesWanted) {
							c.client.GetStream().BeginRead(c.buffer, c.received, bytesWanted - c.received, new AsyncCallback(TCPDataCallback), c);
							return;
						}
						// Example: while waiting for a 10-byte header, reads of 6 and then 4 bytes
						// bring received to 10, so the block is processed and received goes back
						// to 0 for the next one.
						bytesRead = c.received;
						c.received = 0;
						// Low byte first: the bytes 0x01, 0x00 become the word 0x0001.
						ushort[] buf = new ushort[bytesRead / 2];
						int n = 0;
						for (int i = 0; i < bytesRead - 1; i = i + 2) {  // should align on word-boundaries
							buf[n++] = (ushort)(c.buffer[i + 1] * 256 + c.buffer[i]);
						}
						if (Verbose) {
							StringBuilder sb = new StringBuilder();
							for (int i = 0; i < buf.Length; i++) {
								sb.AppendFormat("{0:X4} ", buf[i]);
							}
							Log(string.Format("Received: {0}", sb.ToString()), false);
						}

						// process the message
						int bytesToRead = ProcessMessage(buf);

						if (Verbose) {
							Log(string.Format("Wait for {0} bytes", bytesToRead * 2), false);
						}
						// wait for next portion
						c.client.GetStream().BeginRead(c.buffer, 0, bytesToRead * 2, new AsyncCallback(TCPDataCallback), c);
					}
				}
			}
			catch (Exception ex) {
				// Any read or decode error closes the socket and resets the UI; no further read is
				// started.
				Log(string.Format("TCPDataCallback exception: {0} {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty), true);
				if (c.client != null && c.client.Client != null) {
					c.client.Client.Close();
				}
				ConnectError(ex);
			}
		}


		/// <summary>
		/// Handles one whole message, which may take more than one TCP read. The header is a type
		/// word, then x, y, count and a colour word. Type bit 0 means a pixel buffer follows, bit 1
		/// a repeated colour, bit 2 vertical stepping and bit 3 alive.
		/// </summary>
		private int ProcessMessage(ushort[] buf) {
			// Returns the number of words the next read must fetch: WaitCount after a buffer
			// header, headerLength otherwise. A block whose length differs from what was expected
			// is dropped, and the state goes back to waitHeader.
			switch (this.WaitState) {
				case waitState.waitHeader:
					// should have 5 words
					if (buf.Length == headerLength) {
						// filter invalid message types (testing!)
						if ((buf[0] & 0xFFF0) != 0) {
							Log(string.Format("Received invalid header type: 0x{0:X4}", buf[0]), true);
						} else {
							// filter alive, do nothing
							if ((buf[0] & GUI_TCP_TYPE_ALIVE) != 0) { // alive, no valid data
								// Alive headers only refresh the timeout; bit 3 is tested before
								// bits 0 and 1, so it wins over them.
								LastReceivedTime = DateTime.Now;
								Log(string.Format("Received alive header: 0x{0:X4}", buf[0]), false);
							} else {
								// filter buffer types
								if ((buf[0] & GUI_TCP_TYPE_BUFFER) != 0) { // bit 0 set
									LastReceivedTime = DateTime.Now;
									Vertical = (buf[0] & GUI_TCP_TYPE_VERTICAL) != 0;
									XPos = buf[1];
									YPos = buf[2];
									WaitCount = buf[3];
									WaitState = waitState.WaitWrite;
									// Returns early and stays in WaitWrite, so the next WaitCount
									// words are read as pixels for this position.
									return WaitCount;
								} else if ((buf[0] & GUI_TCP_TYPE_REPEAT) != 0) {
									LastReceivedTime = DateTime.Now;
									Vertical = (buf[0] & GUI_TCP_TYPE_VERTICAL) != 0;
									XPos = buf[1];
									YPos = buf[2];
									WaitCount = buf[3];
									// The fifth word is one RGB565 colour; for example 0xF800
									// splits into r=31, g=0, b=0.
									byte b = (byte)(buf[4] & 0x1F);
									byte g = (byte)((buf[4] >> 5) & 0x3F);
									byte r = (byte)((buf[4] >> 11) & 0x1F);
									lock (pixelDataQueue) {
										pixelDataQueue.Enqueue(new PixelData { repeat = true, x = XPos, y = YPos, count = WaitCount, r = r, g = g, b = b, vertical = Vertical });
									}
								}
							}
						}
					}
					// A header of the wrong length, or one with none of bits 0, 1 or 3 set, falls
					// through here and is ignored.
					break;
				case waitState.WaitWrite:
					// should have count words
					if (buf.Length == WaitCount) {
						LastReceivedTime = DateTime.Now;
						// Pixels are decoded here on the receive thread; only the drawing waits
						// for the UI timer.
						pix[] pixels = new pix[WaitCount];
						for (int i = 0; i < WaitCount; i++) {
							pixels[i].b = (byte)(buf[i] & 0x1F);
							pixels[i].g = (byte)((buf[i] >> 5) & 0x3F);
							pixels[i].r = (byte)((buf[i] >> 11) & 0x1F); // 6 bit unused
						}
						lock (pixelDataQueue) {
							pixelDataQueue.Enqueue(new PixelData { repeat = false, x = XPos, y = YPos, count = WaitCount, pixels = pixels, vertical = Vertical });
						}
					}
					break;
			}
			// Reached after every header except a buffer header, and after every pixel block, so
			// the next read is always a header.
			WaitState = waitState.waitHeader;
			return headerLength; // next header
		}

		// process incoming words
		private void ProcessMessage( ushort s ) {
			// workaround
			TimeSpan ts = DateTime.Now - lastRx;
			// A word that arrives more than 500 ms after the previous one discards any partially
			// collected message, so a lost byte stops shifting the words of later messages.
			if (ts.TotalMilliseconds > gapMilliseconds && buffer.Count > 0) {
				buffer.Clear();
			}
			lastRx = DateTime.Now;
			buffer.Add( s );


			// Each call adds one word and acts only when the buffer reaches the header length or
			// the announced pixel count.
			switch (WaitState) {
				// new commandary
				case waitState.waitHeader:
					// should have all now
					if (buffer.Count == headerLength) { // header is 5 words long
						// filter invalid message types (testing!)
						if ((buffer[0] & 0xFFE0) != 0) {
							// Any header that is rejected, ignored or handled is cleared from the
							// buffer further down, so the next word starts a new header.
							Log(string.Format("Received invalid header type: 0x{0:X4}", buffer[0]), true);
						
						} else {
							// filter alive, do nothing
							if ((buffer[0] & GUI_TCP_TYPE_ALIVE) != 0) { // alive, no valid data
								Log(string.Format("Received alive header: 0x{0:X4}", buffer[0]), false);
							
							} else {
								// filter buffer types
								if ((buffer[0] & GUI_TCP_TYPE_BUFFER) != 0) { // bit 0 set
									Vertical = (buffer[0] & GUI_TCP_TYPE_VERTICAL) != 0;
									XPos = buffer[1];
									YPos = buffer[2];
									WaitCount = buffer[3];
									// Unlike the TCP path, this path returns no block size; the
									// state change makes later words collect as pixels until
									// WaitCount of them have arrived.
									WaitState = waitState.WaitWrite;
								} else if ((buffer[0] & GUI_TCP_TYPE_REPEAT) != 0) {
									Vertical = (buffer[0] & GUI_TCP_TYPE_VERTICAL) != 0;
									XPos = buffer[1];
									YPos = buffer[2];
									WaitCount = buffer[3];
									byte b = (byte)(buffer[4] & 0x1F);
									byte g = (byte)((buffer[4] >> 5) & 0x3F);
									byte r = (byte)((buffer[4] >> 11) & 0x1F);
									lock (pixelDataQueue) {
										pixelDataQueue.Enqueue(new PixelData { repeat = true, x = XPos, y = YPos, count = WaitCount, r = r, g = g, b = b, vertical = Vertical });
									}
								} else if ((buffer[0] & GUI_TCP_TYPE_AO_GET) != 0) { // ao settings have to be read
									// 40 xx 05 xx YY-YY 00-1A 4B V-V
									byte[] arr1 = BitConverter.GetBytes(buffer[1]);
									byte[] arr2 = BitConverter.GetBytes(buffer[2]);
									if ((arr1[0] == 253) && (arr1[1] == 0) && (arr2[0] == 0) && (arr2[1] == 26)) { // landscape vs portrait
										orientation = buffer[3];
									} else if ((arr1[0] == 253) && (arr1[1] == 10) && (arr2[0] == 1) && (arr2[1] == 19)) { // JalmeNia5 SW-Version
										var rc = string.Empty;
										// If word 4 is below 0xFF, word 3 is a plain number: 312
										// shows as "3.12", plus any RC already known. Otherwise
										// word 4 holds major in the high byte and minor in the low
										// byte (0x030C gives "3.12"), and the high byte of word 3
										// is the RC.
										if (buffer[4] < 0xFF) {
											FirmwareVersion = string.Format("{0}.{1:00}", buffer[3] / 100, buffer[3] % 100);
											if (!string.IsNullOrEmpty(this.ReleaseCandidate) && (this.ReleaseCandidate != "0")) {
												rc = string.Format(" RC {0}", this.ReleaseCandidate);
											}										
										} else {
											FirmwareVersion = string.Format("{0}.{1:00}", (byte)(buffer[4]/0x100), (byte)(buffer[4] & 0xFF));
											if (buffer[3] != 0) {
												// This stores ReleaseCandidate with the " RC "
												// prefix already in place, which also makes it
												// non-empty, so the RC-only reply below is then
												// skipped.
												rc = this.ReleaseCandidate = string.Format(" RC {0}", (byte)(buffer[3] / 0x100));
											}
										}
										
										SetStatusText(ssStatus, string.Format("Connected to Controller, SW-Version {0}{1}", FirmwareVersion, rc));
									} else if ((arr1[0] == 253) && (arr1[1] == 10) && (arr2[0] == 1) && (arr2[1] == 32) && (string.IsNullOrEmpty(this.ReleaseCandidate))) { // JalmeNia5 SW-Version (release candidate)
										ReleaseCandidate = string.Format("{0}", buffer[3]);
										var rc = string.Empty;
										if (!string.IsNullOrEmpty(ReleaseCandidate) && (ReleaseCandidate != "0")) {
											rc = string.Format(" RC {0}", ReleaseCandidate);
										}
										SetStatusText(ssStatus, string.Format("Connected to Controller, SW-Version {0}{1}", FirmwareVersion, rc));
									}
								} else {
									// Headers with no recognised type bit end up here and are only
									// logged.
									Log(string.Format("Received alive header: 0x{0:X4}", buffer[0]), false);
								}
							}
						}
						// The buffer is cleared after any complete header, whether it was valid or
						// not.
						buffer.Clear();
					}
					break;
				case waitState.WaitWrite:
					if (buffer.Count == WaitCount) {
						pix[] pixels = new pix[WaitCount];
						for (int i = 0; i < WaitCount; i++) {
							pixels[i].b = (byte)(buffer[i] & 0x1F);
							pixels[i].g = (byte)((buffer[i] >> 5) & 0x3F);
							pixels[i].r = (byte)((buffer[i] >> 11) & 0x1F); // 6 bit unused
						}
						lock (pixelDataQueue) {
							pixelDataQueue.Enqueue(new PixelData { repeat = false, x = XPos, y = YPos, count = WaitCount, pixels = pixels, vertical = Vertical });
						}
						buffer.Clear();
						// WaitWrite is left only here, once the announced number of pixel words
						// has been queued.
						WaitState = waitState.waitHeader;
					}
					break;

			}
		}

		// routine to connect to wlan-stick
		public void DoConnect(object ipa) {
			// Runs on a thread-pool thread, so every UI update goes through the marshalling
			// helpers.
			if (Connect((string)ipa)) {
				Log(string.Format("Connected to Controller, SW-Version {0}, built {1}", FirmwareVersion, BuildTime), true);
				
				var rc = string.Empty;
				// An empty or "0" release candidate adds no RC suffix; "2" shows as " RC 2".
				if (!string.IsNullOrEmpty(this.ReleaseCandidate) && !string.Equals(this.ReleaseCandidate,"0")) {
					rc = string.Format(" RC {0}", this.ReleaseCandidate);
				}	
				SetStatusText(ssStatus, string.Format("Connected to Controller, SW-Version {0}{1}", FirmwareVersion, rc));
			} else {
				Log("Failed to connect. Please check IP address and try again.", true);
				SetStatusText(ssStatus, "Failed to connect. Please check IP address and try again.");
				SetToolStripButtonText(tsbConnectDisconnect, "Connect");
				Enable(tscbPort, true);
			}
		}

		/// <summary>
		/// Writes one command packet over TCP if a client exists, skipping it when that client is
		/// not connected; otherwise it writes to the serial port if one is open, and with neither
		/// it does nothing. A TCP write error closes the socket and resets the UI.
		/// </summary>
		private void Send(byte[] buffer) {
			if (tcpClient != null) {
				if (tcpClient.Connected) {
					try {
						tcpClient.GetStream().Write(buffer, 0, buffer.Length);
						Log("Send", false);
					} catch (Exception ex) {
						Log(string.Format("Send exception: {0} {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty), true);
						if (tcpClient != null && tcpClient.Client != null) {
							tcpClient.Client.Close();
						}
						ConnectError(ex);
					}

				}
			} else if (port != null) {
				try {
					port.Write(buffer, 0, buffer.Length);
				} catch (Exception ex) {
					Log(string.Format("Send exception: {0} {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty), true);
					ConnectError(ex);
				}
			}
		}

		private void pbScreen_MouseDown(object sender, MouseEventArgs e) {
			// send mouse event
			int x = (int)((double)e.X / pbScreen.Width * 320d);
			int y = (int)((double)e.Y / pbScreen.Height * 240d);
			if (orientation != 0) {
				x = 319 - x;
				y = 239 - y;
			}
			// The packet is two fixed bytes, then x and y as big-endian 16-bit values: x=300
			// becomes 0x01, 0x2C.
			byte xh = (byte)(x >> 8);
			byte xl = (byte)(x & 255);
			byte yh = (byte)(y >> 8);
			byte yl = (byte)(y & 255);
			// During a crawl the status bar shows the sent coordinates and the colour name read at
			// that bitmap position.
			if (Crawl_State > 0) {
				SetStatusText(ssStatus, "last Mouse down postion: X:" + x.ToString() + " Y:" + y.ToString() + " Color:" + Crawl_GetPixelColor(x, y));
			}
			Send(new byte[] { 0x12, 0x34, xh, xl, yh, yl });
		}

		// set starting position
		private bool SetPosition(int x, int y) {
			// Accepts only coordinates on the 320x240 screen and logs any others.
			if (x >= 0 && x < 320 && y >= 0 && y < 240) {
				XPos = x;
				YPos = y;
				return true;
			} else {
				Log(string.Format("SetPosition() input of of range. x={0}, y={1}", x, y), true);
				return false;
			}
		}


		// routines to draw pixels on picturebox
		// write and write repeat
		private void WriteRepeat(int x, int y, int len, byte r, byte g, byte b, bool vertical) {
			// A start outside the 320x240 screen is refused, as SetPosition does.
			if (x < 320 && y < 240) {
				// draw repeated point here
				Bitmap bitmap = (Bitmap)pbScreen.Image;

				// Locks the whole bitmap, copies it to a managed array, edits the pixels there and
				// copies it back; at 320x240 and 32 bpp that is 307200 bytes per call.
				Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
				System.Drawing.Imaging.BitmapData bmpData =
					bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);

				// get the address of the first pixel data
				IntPtr ptr = bmpData.Scan0;

				//   (4 bytes per pixel for rgba)
				int bytes = Math.Abs(bmpData.Stride) * bitmap.Height;
				byte[] rgbaValues = new byte[bytes];

				// copy the values into the array
				System.Runtime.InteropServices.Marshal.Copy(ptr, rgbaValues, 0, bytes);


				for (int i = 0; i < len; i++) {
					// Byte offset of (x,y): with a stride of 1280, x=10 and y=2 give
					// 2*1280+40=2600, and the bytes there are stored blue, green, red, alpha.
					int n = y * bmpData.Stride + 4 * x;
					// A run that walks past the end of the bitmap stops here instead of throwing.
					if (n < 0 || n + 3 >= rgbaValues.Length) {
						Log(string.Format("WriteRepeat(). Index of of range. n = {0}, rgbValues.Length = {1}, x = {2}, y = {3}, i = {4}", n, rgbaValues.Length, x, y, i), false);
						break;
					}
					// Channels are widened by shifting, so a 5-bit 31 becomes 248 and a 6-bit 63
					// becomes 252, with the low bits zero.
					rgbaValues[n] = (byte)(b << 3);
					rgbaValues[++n] = (byte)(g << 2);
					rgbaValues[++n] = (byte)(r << 3);
					rgbaValues[++n] = 255; // no alpha channel!
					// Horizontal runs wrap from x=319 to x=0 of the next row; vertical runs wrap
					// from y=239 to y=0 of the next column.
					if (vertical == false) {
						if (x + 1 < 320) {
							x++;
						} else {
							x = 0;
							y++;
						}
					} else {
						if (y + 1 < 240) {
							y++;
						} else {
							y = 0;
							x++;
						}
					}
				}



				// Copy the RGB values back to the bitmap
				System.Runtime.InteropServices.Marshal.Copy(rgbaValues, 0, ptr, bytes);

				// Unlock the bits.
				bitmap.UnlockBits(bmpData);

			} else {
				Log(string.Format("WriteRepeat() input of of range. x={0}, y={1}", x, y), true);
			}
		}
		/// <summary>
		/// Same traversal and widening as WriteRepeat, except that colour i comes from pixels[i].
		/// </summary>
		private void Write(int x, int y, int len, pix[] pixels, bool vertical) {
			if (x < 320 && y < 240) {
				Bitmap bitmap = (Bitmap)pbScreen.Image;

				Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
				System.Drawing.Imaging.BitmapData bmpData =
					bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);

				// get the address of the first pixel data
				IntPtr ptr = bmpData.Scan0;

				//   (4 bytes per pixel for rgba)
				int bytes = Math.Abs(bmpData.Stride) * bitmap.Height;
				byte[] rgbaValues = new byte[bytes];

				// copy the values into the array
				System.Runtime.InteropServices.Marshal.Copy(ptr, rgbaValues, 0, bytes);


				for (int i = 0; i < len; i++) {
					int n = y * bmpData.Stride + 4 * x;
					// A position outside the array, or a pixel array shorter than len, is logged
					// and skipped, but stepping continues so later pixels keep their places.
					if (n + 3 < rgbaValues.Length && i < pixels.Length) {
						rgbaValues[n] = (byte)(pixels[i].b << 3);
						rgbaValues[++n] = (byte)(pixels[i].g << 2);
						rgbaValues[++n] = (byte)(pixels[i].r << 3);
						rgbaValues[++n] = 255; // no alpha channel!
					} else {
						Log(string.Format("Write(). Index of of range. n = {0}, rgbValues.Length = {1}, x = {2}, y = {3}, i = {4}, pixels.Length = {5}", n, rgbaValues.Length, x, y, i, pixels.Length), false);
					}
					if (vertical == false) {
						if (x + 1 < 320) {
							x++;
						} else {
							x = 0;
							y++;
						}
					} else {
						if (y + 1 < 240) {
							y++;
						} else {
							y = 0;
							x++;
						}
					}
				}



				// Copy the RGB values back to the bitmap
				System.Runtime.InteropServices.Marshal.Copy(rgbaValues, 0, ptr, bytes);

				// Unlock the bits.
				bitmap.UnlockBits(bmpData);
			} else {
				Log(string.Format("Write() input of of range. x={0}, y={1}", x, y), true);
			}
		}


		/// <summary>
		/// Saves the bitmap currently shown as a PNG file.
		/// </summary>
		private void tsbSaveImage_Click(object sender, EventArgs e) {
			using (SaveFileDialog dlg = new SaveFileDialog()) {
				dlg.Filter = "PNG file (*.png)|*.png";
				if (dlg.ShowDialog() == DialogResult.OK) {
					pbScreen.Image.Save(dlg.FileName, System.Drawing.Imaging.ImageFormat.Png);
				}
			}
		}
		/// <summary>
		/// SelectedIndex -1 means the text was typed in, and it is saved as LastIP; a selected item
		/// saves only its index, leaving LastIP as it was.
		/// </summary>
		private void MainForm_FormClosed(object sender, FormClosedEventArgs e) {
			var config = new Properties.Settings();
			if (tscbPort.SelectedIndex == -1) {
				config.LastIP = tscbPort.Text;
			} else {
				config.LastComIndex = tscbPort.SelectedIndex;
			}
			config.TcpPort = tcpPortNo;
			config.Save();
			this.Stop();
		}

		/// <summary>
		/// Reads the count under the lock, so the UI thread drains the queue only when work is
		/// waiting.
		/// </summary>
		private void timerProcessQueue_Tick(object sender, EventArgs e) {

			int count = 0;
			lock (pixelDataQueue) {
				count = pixelDataQueue.Count;
			}
			if (count > 0) {
				Log(string.Format("TimerInvalidate_Tick: Number of items to process: {0}", count), false);
				ProcessQueue(this, pixelDataQueue);
			}
		}

		/// <summary>
		/// Whether the log list is in front of the picture box; each click on the list flips it.
		/// </summary>
		private bool lbLogFront = false;

		/// <summary>
		/// Double-clicking the status bar toggles the log list and the verbose check box; showing
		/// the log also brings it to the front.
		/// </summary>
		private void ssStatus_DoubleClick(object sender, EventArgs e) {
			lbLog.Visible = !lbLog.Visible;
			cbVerbose.Visible = !cbVerbose.Visible;
			if (lbLog.Visible) { lbLog.BringToFront(); lbLogFront = true; }
		}


		/// <summary>
		/// Requires exactly four dot-separated parts before calling IPAddress.TryParse, which on
		/// its own also accepts short forms such as "10.1".
		/// </summary>
		public static bool validIp(string s, out IPAddress ip) {
			ip = null;
			if (s.Split('.').GetLength(0) != 4) {
				return false;
			}
			if (IPAddress.TryParse(s, out ip)) {
				return true;
			} else {
				return false;
			}
		}

		public bool ValidateIPv4(string ipString) {
			if (String.IsNullOrWhiteSpace(ipString)) {
				return false;
			}

			string[] splitValues = ipString.Split('.');
			if (splitValues.Length != 4) {
				return false;
			}

			byte tempForParsing;

			return splitValues.All(r => byte.TryParse(r, out tempForParsing));
		}

		/// <summary>
		/// Expects sender to be a TextBox whose Tag holds its ErrorProvider; the parsed address
		/// goes into the provider's Tag, or null when it is invalid.
		/// </summary>
		private bool ipValidate(object sender) { // valuate controls and show error if illegal (used with switchtontav)
			var t = (TextBox)sender;
			var ep = (ErrorProvider)t.Tag;

			IPAddress ip = null;
			if (validIp(t.Text, out ip)) {
				ep.Tag = ip;
				ep.SetError(t, string.Empty);
				return true;
			} else {
				ep.Tag = null;
				ep.SetError(t, string.Format("Illegal ip address"));
				return false;
			}
		}

		private void timerDisconnect_Tick(object sender, EventArgs e) {
			// check last received time, if more than 15 seconds old > disconnect
			if (LastReceivedTime != DateTime.MinValue) {
				var timeDiff = DateTime.Now - LastReceivedTime;
				// After 15 s without data it calls the button handler with a null sender; while
				// the button reads "Disconnect", that disconnects and reports "Connection lost".
				if (timeDiff > TimeSpan.FromSeconds(15)) {
					tsbConnectDisconnect_Click(null, null);
				}
			}
			// Crawl TimerCheck
			if (LastCrawlEventTime != DateTime.MinValue) {
				var timeDiff = DateTime.Now - LastCrawlEventTime;
				// The time is cleared before the next crawl step runs, so a step that does not set
				// it again ends the chain.
				if (timeDiff > TimeSpan.FromSeconds(2)) {
					LastCrawlEventTime = DateTime.MinValue;
					Crawl_TimerEvent(null, null);
				}
			}
		}

		private void cbVerbose_CheckedChanged(object sender, EventArgs e) {
			Verbose = cbVerbose.Checked;
		}

		private void lbLog_MouseClick(object sender, MouseEventArgs e) {
			if (lbLogFront) {
				lbLog.SendToBack();
			} else {
				lbLog.BringToFront();
			}
			lbLogFront = !lbLogFront;
		}

		/// <summary>
		/// KeyPreview is on, so Ctrl+C copies the screen and Enter toggles the connection whichever
		/// control has focus.
		/// </summary>
		private void MainForm_KeyDown(object sender, KeyEventArgs e) {
			if ((e.KeyCode == Keys.C) && (e.Control)) {
				if (pbScreen.Image != null) {
					Clipboard.SetImage(pbScreen.Image);
				}
			} else if (e.KeyCode == Keys.Return) {
				tsbConnectDisconnect_Click(null, null);
			}
		}

		private void tsmiCopy_Click(object sender, EventArgs e) {
			if (pbScreen.Image != null) {
				Clipboard.SetImage(pbScreen.Image);
			}
		}

		private void aboutToolStripMenuItem_Click(object sender, EventArgs e) {
			using (var frm = new VeltaLix.Forms.About()) {
				frm.ShowDialog();
			}
		}

		/// <summary>
		/// Uses the combo box text as the host, so it only makes sense while an IP address is
		/// selected or typed.
		/// </summary>
		private void webToolStripMenuItem_Click(object sender, EventArgs e) {
			System.Diagnostics.Process.Start(string.Format("http://{0}/", tscbPort.Text));
		}

		private void xmlToolStripMenuItem_Click(object sender, EventArgs e) {
			System.Diagnostics.Process.Start(string.Format("http://{0}/proc/ao/255.255.255.255.xml", tscbPort.Text));
		}

		/// <summary>
		/// Reads whatever is buffered. An odd trailing byte is kept and starts the next event's
		/// words, so a word split across two events is put together, unless the gap of more than
		/// 500 ms that discards a partial message comes between.
		/// </summary>
		private void port_DataReceived(object sender, SerialDataReceivedEventArgs e) {
			try {
				// Runs on the SerialPort event thread; BytesToRead is read once, and the array has
				// one spare slot for a kept odd byte.
				int bytesRead = (sender as SerialPort).BytesToRead;
				byte[] buffer = new byte[bytesRead + 1];
				int kept = 0;
				// The kept byte is used only if it is at most 500 ms old, matching the gap rule in
				// the word-at-a-time ProcessMessage.
				if (oddByte >= 0 && (DateTime.Now - lastRx).TotalMilliseconds <= gapMilliseconds) {
					buffer[kept++] = (byte)oddByte;
				}
				bytesRead = kept + (sender as SerialPort).Read(buffer, kept, bytesRead);
				// Example: a kept byte plus 5 new bytes gives 6 bytes, three words and nothing
				// kept; 5 bytes alone give two words and keep the fifth.
				oddByte = (bytesRead % 2 != 0) ? buffer[bytesRead - 1] : -1;
				ushort[] buf = new ushort[bytesRead / 2];
				int n = 0;
				for (int i = 0; i < bytesRead - 1; i = i + 2) {  // should align on word-boundaries
					buf[n++] = (ushort)(buffer[i + 1] * 256 + buffer[i]);
				}
				if (Verbose) {
					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < buf.Length; i++) {
						sb.AppendFormat("{0:X4} ", buf[i]);
					}
					Log(string.Format("Received: {0}", sb.ToString()), false);
				}
				// Each word goes through the word-at-a-time ProcessMessage, whose buffer and state
				// carry over between events.
				foreach (var u in buf) {
					ProcessMessage(u);
				}
			} catch (Exception ex) {
				ConnectError(ex);
			}
		}

		private void NewBuffer(byte[] rx) {

		}

		/// <summary>
		/// Runs on a thread-pool thread. It closes any earlier port, opens the named one at 128000
		/// baud, 8N1, and writes three parameter requests and one two-byte command; replies arrive
		/// through port_DataReceived.
		/// </summary>
		public void ComPortOpen(object comPort) {
			ComPortClose();

			try {
				if (port != null) {
					port.Dispose();
					port = null;
				}
				// Reset so that the new link starts with a header, and so that the RC reply, which
				// is accepted only while ReleaseCandidate is empty, is applied.
				WaitState = waitState.waitHeader;
				this.ReleaseCandidate = string.Empty;
				port = new SerialPort((string)comPort, 128000, Parity.None, 8, StopBits.One);
				port.ReadTimeout = 1000;
				port.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
				port.Open();
				SetStatusText(ssStatus, "Connected");

				// The data handler is attached before Open, and DTR is raised only once the port
				// is open, before the requests are written.
				port.DtrEnable = true;
				port.Write(new byte[] { 0x12, 0x37, 0xfd, 0x00, 0x00, 0x1A }, 0, 6);
				port.Write(new byte[] { 0x12, 0x37, 0xfd, 0x0a, 0x01, 0x13 }, 0, 6);
				port.Write(new byte[] { 0x12, 0x37, 0xfd, 0x0a, 0x01, 0x20 }, 0, 6);
				port.Write(new byte[] { 0x12, 0x35 }, 0, 2);

			} catch (Exception ex) {
				ConnectError(ex);
			}
		}

		/// <summary>
		/// Lowers DTR and closes an open port before disposing it; any error is swallowed, and
		/// finally always sets port to null.
		/// </summary>
		public void ComPortClose() {

			if (port != null) {
				try {
					if (port.IsOpen) {
						port.DtrEnable = false;
						port.Close();
					}
					port.Dispose();
				} catch (Exception) {

				} finally {
					port = null;
				}
			}


		}


		/// <summary>
		/// The button's text holds the connection state: "Connect" starts a connection, and any
		/// other text disconnects.
		/// </summary>
		private void tsbConnectDisconnect_Click(object sender, EventArgs e) {
			// Clearing the time stops the 15 s timeout until data arrives again.
			LastReceivedTime = DateTime.MinValue;
			if (tsbConnectDisconnect.Text.Equals("Connect")) {
				tsbConnectDisconnect.Text = "Disconnect";
				tscbPort.Enabled = false;
				Log("Connect: Trying to connect ...", true);
				SetStatusText(ssStatus, "Trying to connect ...");
				// Index 0 or -1 (typed text) goes to TCP and any other item is opened as a COM
				// port, both on the thread pool so the UI thread does not block.
				if (tscbPort.SelectedIndex == 0 || tscbPort.SelectedIndex == -1) {
					ThreadPool.QueueUserWorkItem(DoConnect, tscbPort.Text); // parameter must be an object!
				} else {
					ThreadPool.QueueUserWorkItem(ComPortOpen, tscbPort.Text); // parameter must be an object!
				}
			} else {
				SetStatusText(ssStatus, string.Empty);
				tsbConnectDisconnect.Text = "Connect";
				Enable(tscbPort, true);
				// The splash image is replaced by a new blank 320x240 bitmap at the end of this
				// branch, which the next connection draws into.
				pbScreen.Image = VeltaLix.Properties.Resources.JalmeNiaSplash;

				if ((tscbPort.SelectedIndex == 0) || tscbPort.SelectedIndex == -1) {
					LastReceivedTime = DateTime.MinValue;
					Stop();
					// A null sender means the timeout or the Enter key called this, and both
					// report "Connection lost".
					Log((sender == null) ? "Connection lost" : "Disconneted", true);
					SetStatusText(ssStatus, (sender == null) ? "Connection lost" : "Disconneted");
				} else {
					ComPortClose();
				}
				pbScreen.Image = new Bitmap(320, 240);
			}

		}

		/// <summary>
		/// Rebuilds the list each time it opens, from the saved LastIP and the COM ports present
		/// now, then reselects the saved index if it is still in range.
		/// </summary>
		private void tscbPort_DropDown(object sender, EventArgs e) {
			var config = new Properties.Settings();
			tscbPort.Items.Clear();
			tscbPort.Items.Add(config.LastIP);
			tscbPort.Items.AddRange(ComPortNames("C1CA", "BABE").ToArray());
			if (config.LastComIndex < tscbPort.Items.Count) {
				tscbPort.SelectedIndex = config.LastComIndex;
			} else {
				tscbPort.SelectedIndex = 0;
			}
		}


		// Crawl object variables
		string CrawlfileName = String.Empty;
		StreamWriter Crawlfile;
		int Crawl_State = 0; // 0 Idle, 1 Init Html, 2 MenuCrawl, 3 InstanceCrawl, 4 ParamCrawl, 5 MouseRight, 6 MouseDown, 7 MouseMenu, 8 Finish
		/// <summary>
		/// Menu row, instance pass and parameter row being visited; Crawl_WriteImage writes them as
		/// a label before each image.
		/// </summary>
		int Crawl_MainMenuNo = 0;
		int Crawl_InstanceNo = 0;
		int Crawl_ParmLineNo = 0;
		/// <summary>
		/// Whether a &lt;tr&gt; is open for the current row, so cells are not written outside a
		/// row.
		/// </summary>
		Boolean Crawl_RowAdded = false;


		// start and stop crawl
		private void tsbCrawl_Click(object sender, EventArgs e) {
			// Picks the output file, closes any earlier one and runs step 1 directly; later steps
			// come from timerDisconnect_Tick. The button stays disabled until step 9 finishes or
			// the file cannot be created.
			using (SaveFileDialog dlg = new SaveFileDialog()) {
				dlg.Filter = "htm file (*.htm)|*.htm";
				if (dlg.ShowDialog() == DialogResult.OK) {
					CrawlfileName = String.Empty;
					if (Crawlfile != null) {
						Crawlfile.Close();
					}
					tsbCrawl.Enabled = false;
					try {
						CrawlfileName = dlg.FileName;
						Crawlfile = new StreamWriter(CrawlfileName);
						Crawl_State = 1;
						Crawl_TimerEvent(null, null);
					} catch (Exception ex) {
						MessageBox.Show(string.Format("Exception creating file: {0}", ex.Message), "Exception");
						tsbCrawl.Enabled = true;
					}
				}
			}
		}

		// Crawl state machine
		private void Crawl_TimerEvent(object sender, EventArgs e) {
			// Each call performs one step: it reads probe pixels of the current screen, writes
			// HTML and images, usually sends a click, and sets LastCrawlEventTime so the next step
			// runs two seconds later.
			SetStatusText(ssStatus, "Crawl timer event state: " + Crawl_State.ToString());
			switch (Crawl_State) {
				case 0: // idle
					Crawl_MainMenuNo = 0; Crawl_ParmLineNo = 0; Crawl_InstanceNo = 0;
					break;
				case 1: // Init Html
					Crawlfile.WriteLine("<html>");
					Crawlfile.WriteLine("<body>");
					Crawlfile.WriteLine("<table border=\"1\">");
					Crawl_State++;
					LastCrawlEventTime = DateTime.Now;
					break;
				case 2: // MenuCrawl
					Crawl_ParmLineNo = 0;
					Crawl_InstanceNo = 0;
					Crawl_RowAdded = true;
					// After four menu rows, the colour at (51,44) decides: on a match it clicks
					// (300,220) and starts again from row 0, otherwise it finishes at step 9.
					if (Crawl_MainMenuNo > 3) {
						if ( Crawl_GetPixelColor(51,44) == "ffd8ecf0" ) { // Pixelf ummer 6 ist schon der Konfig -> Schluss
							Crawl_WriteMouse(300, 220); // Close Menu
							Crawl_MainMenuNo = 0;
						}  else {
							Crawl_State = 9;
						}
						LastCrawlEventTime = DateTime.Now;
					} else {
						Crawl_MainMenuNo++;
						// Row n is probed at (10, 20+40n), so row 1 at y=60 and row 4 at y=180. A
						// probe equal to the fixed colour ends the crawl; otherwise the menu
						// screen is saved and that row is clicked.
						if (Crawl_GetPixelColor(10, 20 + 40 * Crawl_MainMenuNo) != "fff8fcf8") {
							Crawlfile.WriteLine("<tr>");
							Crawlfile.WriteLine("<td rowspan=2 >");
							Crawl_WriteImage(Crawlfile);
							Crawlfile.WriteLine("</td>");
							Crawl_WriteMouse(10, 20 + Crawl_MainMenuNo * 40);
							Crawl_State++;
						} else {
							Crawl_State = 9; // write only pictures not used menu rows
						}
						LastCrawlEventTime = DateTime.Now;
					}
					break;
				case 3: // InstanceCrawl
					var color = Crawl_GetPixelColor(51, 44);
					// Runs up to three times per menu. Pass 0 saves the image and clicks (40,60)
					// if the probe matches, or else sets instance 3 for "No Instances". Pass 1
					// opens a second row of cells and clicks (80,60). The last pass closes the
					// table, clicks (24,210) unless the instance is 3, and returns to step 2.
					if (Crawl_InstanceNo == 0) {
						if (color == "ff302c40") {						
							Crawlfile.WriteLine("<td rowspan=2>");
							Crawl_WriteImage(Crawlfile);	
							Crawl_WriteMouse(40, 60);
							Crawl_InstanceNo = 1;	
						} else {
							Crawlfile.WriteLine("<td rowspan=1>");
							Crawlfile.WriteLine("No Instances");
							Crawl_InstanceNo = 3; // write pictures but no instances							
						}
						Crawlfile.WriteLine("</td>");
						Crawlfile.WriteLine("<td>");
						Crawlfile.WriteLine("<table border=\"1\">");
						Crawlfile.WriteLine("<tr>");
						Crawl_RowAdded = true;
						Crawl_State++;
					} else if (Crawl_InstanceNo == 1) {
						Crawlfile.WriteLine("</table>");
						Crawlfile.WriteLine("</td>");
						Crawlfile.WriteLine("</tr>");
						Crawlfile.WriteLine("<tr>");
						Crawlfile.WriteLine("<td>");
						Crawlfile.WriteLine("<table border=\"1\">");
						Crawlfile.WriteLine("<tr>");
						Crawl_RowAdded = true;
						if (color == "ff302c40") {
							Crawl_WriteMouse(80, 60);
						}						
						Crawl_InstanceNo = 2;
						Crawl_State++;
					} else {
						Crawlfile.WriteLine("</table>");
						Crawlfile.WriteLine("</td>");
						Crawlfile.WriteLine("</tr>");
						if (Crawl_InstanceNo != 3) {
							Crawl_WriteMouse(24, 210);
						} else {
							Crawlfile.WriteLine("<tr>");
							Crawlfile.WriteLine("<td rowspan=1>");
							Crawlfile.WriteLine("No Instances");
							Crawlfile.WriteLine("</td>");
							Crawlfile.WriteLine("</tr>");
						}
						Crawl_RowAdded = false;
						Crawl_State = 2; // go back to menu crawl
					}
					LastCrawlEventTime = DateTime.Now;
					break;
				case 4: // ParamCrawl
					// After the first pass, parameter rows 2 to 4 are checked. Row 2, for example,
					// tests the 100x20 window at y 90 to 109. A window entirely of the fixed
					// colour becomes an empty numbered cell; otherwise a click at (10,100) starts
					// steps 5 to 7 for that row.
					if (Crawl_ParmLineNo == 0) {  // set the first Mouse Pos
						if (!Crawl_RowAdded) {
							Crawlfile.WriteLine("<tr>");
							Crawl_RowAdded = true;
						}
						Crawlfile.WriteLine("<td rowspan=4>");
						Crawl_WriteImage(Crawlfile);
						Crawlfile.WriteLine("</td>");
						Crawl_ParmLineNo = 1;
						// This packet uses the click format: x=0x000A (10), y=0x003C (60), sent
						// without the orientation mirroring of Crawl_WriteMouse.
						Send(new byte[] { 0x12, 0x34, 0x0,  0xa, 0x0, 0x3c }); // clear the screen
						Crawl_State++;
					} else if (Crawl_ParmLineNo < 4) { // for the next for rows do parameter crawling
						Crawl_ParmLineNo++;
						if (Crawl_WindowHasOnlyColor(10, 10 + Crawl_ParmLineNo * 40, 100, 20, "fff8fcf8")) {
							if (!Crawl_RowAdded) {
								Crawlfile.WriteLine("<tr>");
								Crawl_RowAdded = true;
							}
							Crawlfile.WriteLine("<td>" + Crawl_ParmLineNo.ToString() + "</td>");						
							Crawlfile.WriteLine("</tr>");
							Crawl_RowAdded = false;
						} else {
							Crawl_WriteMouse(10, 20 + Crawl_ParmLineNo * 40);
							Crawl_State++;
						}
					} else {
						// After the last row, if (300,220) matches, a click there restarts the
						// parameter rows; otherwise a click at (24,210) returns to the instance
						// step.
						if (Crawl_GetPixelColor(300, 220) == "ffd8ecf0") {
							Crawl_WriteMouse(300, 220);
							Crawl_ParmLineNo = 0;
						} else {
							Crawl_WriteMouse(24, 210);
							Crawl_State = 3;
							Crawl_ParmLineNo = 0;
						}
					}
					LastCrawlEventTime = DateTime.Now;
					break;
				case 5: // MouseRight
					if (!Crawl_RowAdded) {
						Crawlfile.WriteLine("<tr>");
						Crawl_RowAdded = true;
					}
					Crawlfile.WriteLine("<td>");
					Crawl_WriteImage(Crawlfile);
					Crawlfile.WriteLine("</td>");
					Send(new byte[] { 0x12, 0x34, 0x0, 0xa, 0x0, 0x3c }); // delete the screen
					Crawl_State++;
					LastCrawlEventTime = DateTime.Now;
					break;
				case 6: // MouseDown
					// While the probe at (51,44) matches, it saves another image and stays in this
					// step. Otherwise, if (316, 4+40n) matches, it clicks (300, 20+40n) and moves
					// on; if not, it closes the row and returns to step 4.
					if (Crawl_GetPixelColor(51, 44) == "ffe0f4f8") { // Pixel mit Bildname wenn nicht weiter gescrollt werden kann, sonst gesrollte Zeile
						Crawlfile.WriteLine("<td>");
						Crawl_WriteImage(Crawlfile);
						Crawlfile.WriteLine("</td>");
						Send(new byte[] { 0x12, 0x34, 0x0, 0xa, 0x0, 0x3c }); // delete the screen
					} else if (Crawl_GetPixelColor(316, 4 + Crawl_ParmLineNo * 40) == "ff302c40") { // not the last parameter -> weiter scrollen
						Crawl_WriteMouse(300, 20 + Crawl_ParmLineNo * 40);
						Crawl_State++;
					} else { // last parameter
						Crawlfile.WriteLine("</tr>");
						Crawl_RowAdded = false;
						Crawl_State = 4;  // ParamCrawl						
					}
					LastCrawlEventTime = DateTime.Now;
					break;
				case 7: // MouseMenu
					// Saves the image. If (300,220) matches, it clicks there and stays in this
					// step; otherwise it ends the row, clicks (10,220) and returns to step 4.
					var MenuColor = Crawl_GetPixelColor(300, 220);
					Crawlfile.WriteLine("<td>");
					Crawl_WriteImage(Crawlfile);
					Crawlfile.WriteLine("</td>");
					if (MenuColor == "ffd8ecf0") {
						Crawl_WriteMouse(300, 220); // forward mouse to correct position
					} else {
						Crawlfile.WriteLine("</tr>");
						Crawl_RowAdded = false;
						Crawl_State = 4;  // ParamCrawl	
						Crawl_WriteMouse(10, 220); // set mouse to next parameter
					}
					LastCrawlEventTime = DateTime.Now;
					break;
				case 8: // Finish
					// Clicks (24,210) as long as that pixel matches, then moves on to step 9.
					if (Crawl_GetPixelColor(24, 210) == "ff302c40") {
						Crawl_WriteMouse(24, 210); // click AO Instance settings
					} else {
						Crawl_State++;
					}
					LastCrawlEventTime = DateTime.Now;
					break;
				case 9: // write and end Html
					// Closes the outer table and the file, re-enables the button and opens the
					// file through the shell; step 0 sets no time, so no further step runs.
					Crawlfile.WriteLine("</table>");
					Crawlfile.WriteLine("</body>");
					Crawlfile.WriteLine("</html>");
					Crawlfile.Close();
					SetStatusText(ssStatus, "Crawl Ended");
					Crawl_State = 0;
					tsbCrawl.Enabled = true;
					System.Diagnostics.Process.Start(string.Format("file://{0}/", CrawlfileName));
					break;
			}
		}



		// hilfs routinen
		private void Crawl_WriteMouse(int X, int Y) {
			// Same mirroring and packet format as pbScreen_MouseDown, but the coordinates are
			// already screen pixels, independent of the picture box size.
			if (orientation != 0) {
				X = 319 - X;
				Y = 239 - Y;
			}
			byte xh = (byte)(X >> 8);
			byte xl = (byte)(X & 255);
			byte yh = (byte)(Y >> 8);
			byte yl = (byte)(Y & 255);
			Send(new byte[] { 0x12, 0x34, xh, xl, yh, yl });
		}

		/// <summary>
		/// Writes a label line with the step and counters, then the current bitmap as a base64 PNG
		/// data URI in an img tag, so the HTML needs no separate image files.
		/// </summary>
		private void Crawl_WriteImage(StreamWriter file) {
			// write picture of parameter with head line and right
			using (var stream = new MemoryStream()) {
				pbScreen.Image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);

				// convert stream to byte array to string (base64)
				var base64 = Convert.ToBase64String(stream.ToArray());
				base64 = "<img src=\"data:image/png;base64," + base64 + "\"width=\"320\" height=\"240\" alt=\"Flexi\">";
				file.WriteLine(Crawl_State.ToString() + ": " + Crawl_MainMenuNo.ToString() + ", " + Crawl_InstanceNo.ToString() + ", " + Crawl_ParmLineNo.ToString());
				file.WriteLine(base64);
			}
		}

		/// <summary>
		/// Returns Color.Name, which for a pixel read by GetPixel is eight lowercase hex digits in
		/// ARGB order, such as "ff302c40". Coordinates outside the bitmap make GetPixel throw.
		/// </summary>
		private string Crawl_GetPixelColor(int X, int Y) {
			Bitmap bitmap = (Bitmap)pbScreen.Image;
			return bitmap.GetPixel(X, Y).Name;
		}

		/// <summary>
		/// Tests every pixel of the W by H window (2000 GetPixel calls for 100x20) and returns
		/// false if any pixel's name differs from color.
		/// </summary>
		private Boolean Crawl_WindowHasOnlyColor(int Xstart, int Ystart, int W, int H, string color) {
			Bitmap bitmap = (Bitmap)pbScreen.Image;
			bool result = true;
			for (int x = Xstart; x < Xstart + W; x++) {
				for (int y = Ystart; y < Ystart + H; y++) {
					if (bitmap.GetPixel(x, y).Name != color) {
						result = false;
					}
				}
			}
			return result;

		}


	}
}
