/*
 * Talks to the measuring device over a serial port, using static state shared by all callers. Poll
 * is called repeatedly: every 12th call may reconnect, and each call reads at most one 8-byte
 * packet. Data packets are acknowledged, duplicates are dropped, and mode 1 is returned as a shot
 * while modes 2 and 3 feed Calibrate. Memory transfers started by StartRead or StartWrite move
 * four bytes per reply, and a countdown in Poll drives resends and a timeout.
 */
using System;
using System.IO.Ports;

namespace PocketTopo {
	/// <summary>Implementation of the serial data link layer</summary>
	static class Link {
		/// <summary>
		/// The top bit of the packet type selects which byte is sent back: type &gt;&gt; 7 is 0 or
		/// 1.
		/// </summary>
		private static byte[] ack = {0x55, 0xd5};	

		private static SerialPort port;
		private static byte[] input = new byte[8];
		/// <summary>
		/// Counts Poll calls between connection checks; Close resets it.
		/// </summary>
		private static int timer = 0;
		internal static bool appActive = true;

		/// <summary>
		/// The last accepted packet, kept so that an identical repeat can be ignored.
		/// </summary>
		private static byte type0 = 0;
		private static int dist0;
		private static short azi0;
		private static short incl0;

		/// <summary>Open the serial port</summary>
		internal static void Open() {
			string portName = Config.portName;
			if (portName != "") {
				// A new port object is made only when the name changes, and the old one is
				// disposed first.
				if (port == null || port.PortName != portName) {
					Cleanup();
					port = new SerialPort(portName);

				}
				if (!port.IsOpen) {
					// Failures to open are swallowed, so callers see the result through IsOpen.
					try {
						port.Open();
					} catch {
					}
				}
			}
		}

		/// <summary>Close the serial port</summary>
		internal static void Close() {
			if (port != null && port.IsOpen) {
				try {
					port.Close();
				} catch {
				}
			}
			timer = 0;
		}

		/// <summary>Free all resources used by the port</summary>
		internal static void Cleanup() {
			Close();
			if (port != null) {
				port.Dispose();
				port = null;
			}
		}

		/// <summary>Close the port and request it to be opened again</summary>
		internal static void Reconnect() {
			Close();
			// Reopening goes through Power, which defers it to its worker thread when that thread
			// is running.
			Power.Open();
		}

		/// <summary>Returns true if the port is open</summary>
		internal static bool IsOpen() {
			return (port != null && port.IsOpen);
		}

		/// <summary>Returns true if the port is open and the device is connected</summary>
		internal static bool IsConnected() {
			try {
				return port != null && port.IsOpen && port.DsrHolding;
			} catch {
				return false;
			}
		}

		/// <summary>Poll for incoming shots</summary>
		internal static bool Poll(out int dist, out short azimuth, out short incl, out byte roll) {
			dist = 0;
			azimuth = 0;
			incl = 0;
			roll = 0;

			if (Config.portName != "") {
				try {
					timer++;
					// Every 12th call checks the connection and reconnects if auto-connect is on
					// while the app is active.
					if (timer >= 12) {
						if (appActive && Config.autoConnect && !IsConnected()) {
							Reconnect();
						}
						timer = 0;
					}
					if (IsOpen()) {
						// Nothing is read until a full 8-byte packet is buffered.
						if (port.BytesToRead >= 8) {
							port.Read(input, 0, 8);
							byte type = input[0];
							int mode = type & 0x3f;
							if (mode == 1 || mode == 2 || mode == 3) {
								// Bytes 1-2 are little-endian and bit 6 of the type becomes bit
								// 16; for example, type 0x41 with bytes 0x10, 0x27 gives 10000 +
								// 65536 = 75536.
								dist = input[1] + (input[2] << 8) + ((type & 0x40) << 10);
								azimuth = (short)(input[3] + (input[4] << 8));
								incl = (short)(input[5] + (input[6] << 8));
								roll = input[7];
								// The acknowledgement is sent before the duplicate check, so
								// repeats are still acknowledged.
								port.Write(ack, type >> 7, 1);
								if (type == type0 && dist == dist0 && azimuth == azi0 && incl == incl0) {
									return false;
								}
								dist0 = dist;
								azi0 = azimuth;
								incl0 = incl;
								type0 = type;
								// Modes 2 and 3 feed calibration and fall through to return false;
								// each mode 3 packet also re-evaluates.
								if (mode == 1) {
									return true;
								} else if (mode == 2) {
									Calibrate.AddG((short)dist, azimuth, incl);
								} else {
									Calibrate.AddM((short)dist, azimuth, incl);
									Calibrate.Evaluate(false);
								}
							} else if (type == 0x38) {
								// A reply counts only if its address matches the pending one; in a
								// write, a reply whose four bytes differ from those sent is
								// ignored, so a later resend repeats that chunk.
								if (actData != null && input[1] + (input[2] << 8) == address) {
									if (write && (input[3] != actData[index] || input[4] != actData[index + 1] || input[5] != actData[index + 2] || input[6] != actData[index + 3])) {
									} else {
										actData[index] = input[3];
										actData[index + 1] = input[4];
										actData[index + 2] = input[5];
										actData[index + 3] = input[6];
										index += 4;
										address += 4;
										ProgressEvent(null, EventArgs.Empty);
										// After each chunk, the next one is requested and the
										// countdown restarts at 12.
										if (index < actData.Length) {
											Transfer(address, actData, index);
											timeout = 12;
										} else {
											actData = null;
										}

									}
								}
							}
						}
						// Counting down from 12, the request is resent at 8 and at 4, and at 0 the
						// transfer is abandoned with index -1.
						if (actData != null) {
							timeout--;
							if (timeout == 0) {
								actData = null;
								index = -1;
								ProgressEvent(null, EventArgs.Empty);
							} else if ((timeout & 3) == 0) {
								Transfer(address, actData, index);
							}
						}
					}
				} catch {
				}
			}
			return false;
		}

		/// <summary>Start calibration</summary>
		internal static bool StartCalib() {
			Open();
			if (IsConnected()) {
				// A single command byte is written only after the device reports as connected.
				byte[] data = {0x31};
				port.Write(data, 0, 1);
				return true;
			}
			return false;
		}

		/// <summary>Stop calibration</summary>
		internal static bool StopCalib() {
			Open();
			if (IsConnected()) {
				byte[] data = {0x30};
				port.Write(data, 0, 1);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Non-null while a transfer is running; write selects its direction.
		/// </summary>
		static byte[] actData;
		static bool write;

		/// <summary>Start transferring data from the device</summary>
		internal static bool StartRead(int addr, byte[] data) {
			Open();
			if (IsConnected()) {
				actData = data;
				address = addr;
				index = 0;
				write = false;
				Transfer(addr, data, 0);
				timeout = 12;
				return true;
			}
			return false;
		}

		/// <summary>Start transferring data to the device</summary>
		internal static bool StartWrite(int addr, byte[] data) {
			Open();
			if (IsConnected()) {
				actData = data;
				address = addr;
				index = 0;
				write = true;
				Transfer(addr, data, 0);
				timeout = 12;
				return true;
			}
			return false;
		}

		static int address;
		static int index;
		private static int timeout;

		/// <summary>
		/// A write frame is 0x39, the address low byte then high byte, and four data bytes, so data
		/// must hold index+3; a read frame is 0x38 and the address.
		/// </summary>
		private static void Transfer(int addr, byte[] data, int index) {
			if (write) {
				byte[] addr_data = {0x39, (byte)(addr), (byte)(addr >> 8), data[index], data[index + 1], data[index + 2], data[index + 3]};
				port.Write(addr_data, 0, 7);
			} else {
				byte[] addr_data = {0x38, (byte)(addr), (byte)(addr >> 8)};
				port.Write(addr_data, 0, 3);
			}
		}

		internal static event EventHandler ProgressEvent;

		/// <summary>Check the progress of the current read/write operation</summary>
		internal static int Progress() {
			// Gives the number of 4-byte chunks done; after a timeout this is -1, since -1 >> 2 is
			// -1.
			return index >> 2;
		}

		/// <summary>Check the status of the current read/write operation</summary>
		internal static bool Busy() {
			return actData != null;
		}
	}
}
