/*
 * Drives a shown LiquidWindow end to end. Each test gets a fresh window from SetUp and sends real
 * pointer and key input through the xdotool program. Windows Forms handles that input while the
 * message loop is pumped. Results are checked through screen pixels, window rectangles and private
 * fields read by reflection. Xdo and Click run xdotool and then pump, Pick and ChooseFile script
 * whole interactions, and Play waits until the vlc field reports playing. Timing rests on fixed
 * pumps and on Until, which polls for about ten seconds.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using SHDocVw;
using BandObjectLib;

namespace LiquidVideo.Tests
{
	/// Each job of the LiquidWindow as Main starts it, driven with xdotool under X
	[TestFixture]
	public class LiquidWindowTests
	{
		/// <summary>
		/// The window under test, new for each test.
		/// </summary>
		private LiquidWindow w;

		[SetUp]
		public void Start()
		{
			w = new LiquidWindow();
			w.Show();
			// Pumping rather than sleeping lets the window paint and finish starting before any
			// input arrives.
			Pump(1500);
		}

		[TearDown]
		public void End()
		{
			// CloseButtonClosesTheWindow leaves it disposed, and its controls can no longer be
			// used.
			if (w.IsDisposed) return;
			Get<Button>("_btnStop").PerformClick();
			w.Close();
			Pump(300);
		}

		[Test]
		public void StartShowsTheSkinnedWindowAtItsPlaceWithTheEngine()
		{
			Win32.Rect r = WindowRect(w.Handle);
			Assert.AreEqual(new Point(300, 300), new Point(r.left, r.top));
			Assert.AreEqual(FormBorderStyle.None, w.FormBorderStyle);
			Assert.IsTrue(w.TopMost);
			Assert.AreEqual(new Size(398, 201), w.BackgroundImage.Size);
			Assert.IsNotNull(w.Icon);
			Assert.IsFalse(Get<Button>("_btnPlay").Enabled);
			Assert.IsNotNull(Get<VLC>("vlc"));
			Assert.AreEqual(new Size(32, 32), Get<PictureBox>("_pictureBox").Image.Size);
			// The screen saver timeout that xset q reports must be 0 once the window has started.
			Assert.That(Run("xset", "q"), Is.StringMatching(@"timeout:\s+0\s"));
		}

		[Test]
		public void DraggingTheBodyMovesTheWindow()
		{
			// A point 15 pixels inside the lower left of the client area, on the body rather than
			// on a button.
			Point body = w.PointToScreen(new Point(15, w.ClientSize.Height - 15));
			// Started without waiting, this later half moves 100 right and 40 down and releases
			// while the mousedown below is being handled. From 300,300 that gives 400,340.
			Process.Start("xdotool", string.Format("sleep 1 mousemove {0} {1} sleep 0.5 mouseup 1", body.X + 100, body.Y + 40));
			Xdo("mousemove {0} {1} mousedown 1", body.X, body.Y);
			Pump(1500);
			Win32.Rect r = WindowRect(w.Handle);
			Assert.AreEqual(new Point(400, 340), new Point(r.left, r.top));
		}

		[Test]
		public void DropperPicksTheWindowUnderThePointer()
		{
			Form target = Target();
			// The red corner, sampled mid-drag, shows the window under the pointer is highlighted.
			Color border = Pick(target);
			Assert.AreEqual(Color.Red.ToArgb(), border.ToArgb());
			Assert.IsTrue(Get<Button>("_btnPlay").Enabled);
			Assert.AreEqual(target.Handle.ToInt32().ToString(), Get<string>("_Handle"));
			// After the drop the corner is no longer red, so the highlight has been taken away.
			Assert.AreNotEqual(Color.Red.ToArgb(), Pixel(target.PointToScreen(new Point(1, 1))).ToArgb());
			target.Close();
		}

		[Test]
		public void FileChoosesAnExistingFile()
		{
			// A copy of the default file beside it, so the dialog opened in that folder can find
			// it by bare name.
			string other = Path.Combine(Path.GetDirectoryName(Get<string>("_defaultFile")), "other.mpg");
			File.Copy(Get<string>("_defaultFile"), other, true);
			// Exactly one FileOk is expected: the first Return accepts the file and the second
			// finds no dialog.
			Assert.AreEqual(1, ChooseFile(other, false));
			File.Delete(other);
			Assert.AreEqual(other, Get<string>("_fileName"));
		}

		[Test]
		public void FileFallsBackToTheDefaultWhenTheChoiceIsNoFile()
		{
			string other = Path.Combine(Path.GetDirectoryName(Get<string>("_defaultFile")), "other.mpg");
			File.Copy(Get<string>("_defaultFile"), other, true);
			// The file is deleted inside FileOk, so the chosen name is gone when the dialog closes
			// and _fileName must fall back to _defaultFile.
			ChooseFile(other, true);
			Assert.IsFalse(File.Exists(other));
			Assert.AreEqual(Get<string>("_defaultFile"), Get<string>("_fileName"));
		}

		[Test]
		public void PlayShowsTheVideoInThePickedWindow()
		{
			Form target = Target();
			Pick(target);
			Play();
			// 150,100 is the middle of the 300 by 200 target.
			Assert.IsTrue(IsVideo(Pixel(target.PointToScreen(new Point(150, 100)))));
			target.Close();
		}

		[Test]
		public void PlayInInternetExplorerPlaysInTheBrowserPage()
		{
			// Checking desktop and then browser shows that the two boxes exclude each other.
			Click(Get<CheckBox>("_cbDT"));
			Click(Get<CheckBox>("_cbIE"));
			Assert.IsFalse(Get<CheckBox>("_cbDT").Checked);
			Assert.IsTrue(Get<Button>("_btnPlay").Enabled);
			Play();
			foreach (IWebBrowser2 browser in new ShellWindows())
			{
				IntPtr page;
				((IOleWindow)browser.Document).GetWindow(out page);
				Win32.Rect r = WindowRect(page);
				Assert.IsTrue(IsVideo(Pixel(new Point((r.left + r.right) / 2, (r.top + r.bottom) / 2))));
			}
		}

		[Test]
		public void PlayInDesktopPlaysOnTheRootWindow()
		{
			PlayInDesktop();
			Rectangle screen = Screen.PrimaryScreen.Bounds;
			// A point near the right edge, three quarters down, clear of the LiquidWindow placed
			// at 300,300.
			Assert.IsTrue(IsVideo(Pixel(new Point(screen.Right - 5, screen.Height * 3 / 4))));
			// The reverse order: browser then desktop must clear browser.
			Click(Get<CheckBox>("_cbIE"));
			Click(Get<CheckBox>("_cbDT"));
			Assert.IsFalse(Get<CheckBox>("_cbIE").Checked);
		}

		[Test]
		public void StopStopsThePlayback()
		{
			PlayInDesktop();
			Get<Button>("_btnStop").PerformClick();
			Assert.IsTrue(Until(delegate { return !Get<VLC>("vlc").playing; }));
		}

		[Test]
		public void SnapTakesASnapshotOnlyWhilePlaying()
		{
			string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// Snapshots are counted rather than named, since older files in the folder also match
			// vlcsnap-*.png.
			int before = Directory.GetFiles(personal, "vlcsnap-*.png").Length;
			Click(Get<PictureBox>("_btnSnap"));
			Pump(1500);
			Assert.AreEqual(before, Directory.GetFiles(personal, "vlcsnap-*.png").Length);

			PlayInDesktop();
			Click(Get<PictureBox>("_btnSnap"));
			Assert.IsTrue(Until(delegate { return Directory.GetFiles(personal, "vlcsnap-*.png").Length > before; }));
			// Only files written in the last minute are removed, so older snapshots stay.
			foreach (string file in Directory.GetFiles(personal, "vlcsnap-*.png"))
				if (File.GetLastWriteTime(file) > DateTime.Now.AddMinutes(-1))
					File.Delete(file);
		}

		[Test]
		public void CloseButtonClosesTheWindow()
		{
			Click(Get<PictureBox>("_btnOK"));
			Assert.AreEqual(DialogResult.OK, w.DialogResult);
			Assert.IsTrue(w.IsDisposed);
		}

		[Test]
		public void ButtonSkinsFollowThePointer()
		{
			// Skins are compared by one pixel against the embedded bitmaps. Snap shows its down
			// skin while pressed, while close shows its down skin only on hover and keeps the
			// plain skin when pressed.
			PictureBox ok = Get<PictureBox>("_btnOK"), snap = Get<PictureBox>("_btnSnap");
			Point close = Center(ok), snapAt = Center(snap), body = w.PointToScreen(new Point(15, 15));
			Xdo("mousemove {0} {1} mousedown 1", snapAt.X, snapAt.Y);
			Assert.AreEqual(Skin("snapdn"), ImageColour(snap));
			Xdo("mouseup 1");
			Assert.AreEqual(Skin("snap"), ImageColour(snap));
			Xdo("mousemove {0} {1}", close.X, close.Y);
			Assert.AreEqual(Skin("closedn"), ImageColour(ok));
			Xdo("mousemove {0} {1}", body.X, body.Y);
			Assert.AreEqual(Skin("close"), ImageColour(ok));
			Xdo("mousemove {0} {1} mousedown 1", close.X, close.Y);
			Assert.AreEqual(Skin("close"), ImageColour(ok));
			Xdo("mouseup 1");
		}

		// Presses the dropper, drags it over the target and releases it there; gives the target's corner while dragged
		private Color Pick(Form target)
		{
			// The second move, one pixel on, makes sure a move message lands inside the target.
			// The corner is read before release because the highlight is gone afterwards.
			Point dropper = Center(Get<PictureBox>("_pictureBox")), over = target.PointToScreen(new Point(50, 50));
			Xdo("mousemove {0} {1} mousedown 1", dropper.X, dropper.Y);
			Xdo("mousemove {0} {1}", over.X, over.Y);
			Xdo("mousemove {0} {1}", over.X + 1, over.Y);
			Color border = Pixel(target.PointToScreen(new Point(1, 1)));
			Xdo("mouseup 1");
			return border;
		}

		// Types the name of the file, in the folder of the current one, into the dialog that File opens in the middle
		// of the screen below the window (keys go to the window under the pointer); removed once the dialog took it,
		// it is not there any more when the dialog is closed. A second Return would take a second dialog; gives how
		// many took the file
		private int ChooseFile(string file, bool remove)
		{
			// The handler counts each dialog that accepts the file and is detached afterwards, so
			// no other test is counted.
			OpenFileDialog dialog = Get<OpenFileDialog>("openFileDialog");
			int taken = 0;
			CancelEventHandler fileTaken = delegate { taken++; if (remove) File.Delete(file); };
			dialog.FileOk += fileTaken;
			// From launch: the name is typed at about 2 s, the first Return at 3 s, the second
			// Return at 4 s, then a one-pixel move.
			Process.Start("xdotool", "sleep 3 key Return sleep 1 key Return sleep 0.5 mousemove_relative 1 1");
			Rectangle screen = Screen.PrimaryScreen.Bounds;
			Xdo("mousemove {0} {1}", screen.Width / 2, screen.Height * 3 / 5);
			Process.Start("xdotool", "sleep 2 type --delay 20 " + Path.GetFileName(file));
			// PerformClick blocks while the modal dialog is open, so the scripted keys must
			// already be running.
			Get<Button>("_btnFile").PerformClick();
			dialog.FileOk -= fileTaken;
			return taken;
		}

		private void Play()
		{
			Get<Button>("_btnPlay").PerformClick();
			// Waits up to about ten seconds for libvlc to report playing, then 1.5 s more for
			// frames to reach the screen.
			Assert.IsTrue(Until(delegate { return Get<VLC>("vlc").playing; }));
			Pump(1500);
		}

		private void PlayInDesktop()
		{
			Click(Get<CheckBox>("_cbDT"));
			Play();
		}

		private static void Click(Control c)
		{
			Point p = Center(c);
			Xdo("mousemove {0} {1} click 1", p.X, p.Y);
		}

		private Form Target()
		{
			Form target = new Form();
			target.StartPosition = FormStartPosition.Manual;
			target.Bounds = new Rectangle(850, 100, 300, 200);
			target.Show();
			Pump(800);
			return target;
		}

		private T Get<T>(string field)
		{
			// Reads a private instance field of the window by name; a wrong name makes GetField
			// return null, and the call then throws NullReferenceException.
			return (T)typeof(LiquidWindow).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w);
		}

		private static Win32.Rect WindowRect(IntPtr hWnd)
		{
			Win32.Rect r = new Win32.Rect();
			Win32.GetWindowRect(hWnd, ref r);
			return r;
		}

		private static Point Center(Control c)
		{
			// The control's middle in screen coordinates; a 32 by 32 box gives client point 16,16.
			return c.PointToScreen(new Point(c.Width / 2, c.Height / 2));
		}

		// the colour of the placeholder image fish.mpg: blue
		private static bool IsVideo(Color c)
		{
			// Strong blue with little red counts as a video frame.
			return c.B > 150 && c.R < 80;
		}

		private static int ImageColour(PictureBox box)
		{
			// Pixel 4,4 stands for a whole skin, so two skins are told apart by that one colour.
			return ((Bitmap)box.Image).GetPixel(4, 4).ToArgb();
		}

		private static int Skin(string name)
		{
			// Resource names follow namespace and folder; snapdn gives
			// LiquidVideo.Resources.snapdn.bmp.
			Stream s = typeof(LiquidWindow).Assembly.GetManifestResourceStream("LiquidVideo.Resources." + name + ".bmp");
			return new Bitmap(s).GetPixel(4, 4).ToArgb();
		}

		private static Color Pixel(Point p)
		{
			// Copies one screen pixel into a 1 by 1 bitmap to read its colour.
			using (Bitmap b = new Bitmap(1, 1))
			{
				using (Graphics g = Graphics.FromImage(b))
					g.CopyFromScreen(p, Point.Empty, new Size(1, 1));
				return b.GetPixel(0, 0);
			}
		}

		private static bool Until(Func<bool> done)
		{
			// At most 100 polls of 100 ms, about ten seconds; the condition is checked once more
			// after the last wait.
			for (int i = 0; i < 100 && !done(); i++)
				Pump(100);
			return done();
		}

		private static void Xdo(string format, params object[] args)
		{
			// Runs xdotool to completion, then pumps 400 ms so the window handles the input.
			Run("xdotool", string.Format(format, args));
			Pump(400);
		}

		private static string Run(string program, string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo(program, arguments);
			start.UseShellExecute = false;
			// Output is read to its end before waiting, so a full pipe cannot stall the child.
			start.RedirectStandardOutput = true;
			using (Process p = Process.Start(start))
			{
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}

		private static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				// Handles pending messages so the window stays live while waiting; the 10 ms sleep
				// keeps the loop from spinning.
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}
	}
}
