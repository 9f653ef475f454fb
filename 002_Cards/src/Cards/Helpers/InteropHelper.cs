using System;
using System.Runtime.InteropServices;

namespace Cards.Helpers
{
	public static class InteropHelper
	{
		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		private static extern bool ShowWindow(IntPtr handle, int nCmdShow);

		public static void BringToFront(IntPtr hWnd)
		{
			// Show command 1 displays the window and restores it if minimized, so it is visible
			// before it takes focus.
			ShowWindow(hWnd, 1); 
			SetForegroundWindow(hWnd);
		}
	}
}
