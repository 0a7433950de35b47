/*
 * Copies the on-screen pixels of a WinForms window's client area into a new bitmap that the caller
 * must dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PptConverter.PowerPointDump{
	public class ScreenCapturing{
		// copia dallo schermo il rettangolo della finestra con quell'handle
		public static Bitmap GetWindowCaptureAsBitmap(int handle){
			Control window=Control.FromHandle(new IntPtr(handle));
			// CopyFromScreen reads screen coordinates, so anything drawn over the window is
			// captured too.
			Rectangle area=window.RectangleToScreen(window.ClientRectangle);
			Bitmap bitmap=new Bitmap(area.Width, area.Height);
			using(Graphics g=Graphics.FromImage(bitmap)){
				g.CopyFromScreen(area.Location, Point.Empty, area.Size);
			}
			return bitmap;
		}
	}
}
