/*
 * Watches Windows CE power notifications on a background thread. Start creates a message queue,
 * registers it for notifications and starts DoWork. Each loop waits up to a second, closes Link
 * when certain bits of a received message are set, and carries out a Link.Open that another thread
 * requested through Open. If Start did not complete, Open opens the link directly.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace PocketTopo {
	static class Power {
		[DllImport("coredll.dll")]
		static extern IntPtr RequestPowerNotifications(IntPtr hMsgQ, uint Flags);

		[DllImport("coredll.dll")]
		static extern uint WaitForSingleObject(IntPtr hHandle, int wait);

		[DllImport("coredll.dll")]
		static extern IntPtr CreateMsgQueue(string name, ref MsgQOptions options);

		[DllImport("coredll.dll")]
		static extern bool ReadMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, uint cbBufSize, ref uint lpNumRead, Int32 dwTimeout, ref uint pdwFlags);

		/// <summary>
		/// This layout is passed to CreateMsgQueue by reference; dwSize is filled in from its
		/// marshalled size.
		/// </summary>
		private struct MsgQOptions {
			internal uint dwSize;
			internal uint dwFlags;
			internal uint dwMaxMessages;
			internal uint cbMaxMessage;
			internal bool bReadAccess;	
		}

		private static IntPtr ptr = IntPtr.Zero;
		private static Thread t = null;
		private static bool done = false;
		private static bool open = false;
		private static bool init = false;

		internal static void Start() {
			try {
				MsgQOptions opt = new MsgQOptions();
				opt.dwFlags = 0x00000000;
				opt.dwMaxMessages = 20;
				opt.cbMaxMessage = 256;
				opt.bReadAccess = true;
				opt.dwSize = (uint)Marshal.SizeOf(opt);
				ptr = CreateMsgQueue("Test", ref opt);
				RequestPowerNotifications(ptr, 1);
				t = new Thread(new ThreadStart(DoWork));
				t.Start();
				init = true;
			} catch {
			}
		}

		internal static void Stop() {
			if (init) {
				// done stops the loop, and Abort ends a thread that is blocked waiting.
				done = true;
				t.Abort();
			}
		}

		static private void DoWork() {
			byte[] bytes = new byte[256];
			uint received = 0;
			uint flags = 0;
			uint value = 0;

			while (!done) {
				// A result of 0 means a message is waiting; the one-second timeout lets the loop
				// notice done and open.
				value = WaitForSingleObject(ptr, 1000);
				if (value == 0) {
					ReadMsgQueue(ptr, bytes, (uint)bytes.Length, ref received, -1, ref flags);
					// When any bit of 0x22 is set in byte 6 of the message, the port is closed.
					if ((bytes[6] & 0x22) != 0) Link.Close();
				}
				// A request set by Open is cleared before opening, so each request opens once.
				if (open) {
					open = false;
					Link.Open();
				}
			}
		}

		internal static void Open() {
			if (init) open = true; else Link.Open();
		}
	}
}
