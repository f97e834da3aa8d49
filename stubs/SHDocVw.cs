// Stand-in for Internet Explorer's COM objects (Interop.SHDocVw), which this machine lacks: a browser is a
// plain Windows Forms window whose page is an empty panel, titled with the address it was sent to;
// ShellWindows lists the browsers that are open. Only the members LiquidVideo calls.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BandObjectLib;

namespace SHDocVw
{
	public interface IWebBrowser2
	{
		int HWND { get; }
		object Document { get; }
		bool Visible { get; set; }
		void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
	}

	[ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), CoClass(typeof(InternetExplorerClass))]
	public interface InternetExplorer : IWebBrowser2
	{
	}

	[ComImport, Guid("85CB6900-4D95-11CF-960C-0080C7F4EE85"), CoClass(typeof(ShellWindowsClass))]
	public interface ShellWindows : IEnumerable
	{
	}

	public class ShellWindowsClass : ShellWindows
	{
		internal static ArrayList open = new ArrayList();

		public IEnumerator GetEnumerator()
		{
			return ((ArrayList)open.Clone()).GetEnumerator();
		}
	}

	public class InternetExplorerClass : InternetExplorer
	{
		private Form _window = new Form();
		private Page _page = new Page();

		public InternetExplorerClass()
		{
			_page.Dock = DockStyle.Fill;
			_window.Controls.Add(_page);
			_window.FormClosed += delegate { ShellWindowsClass.open.Remove(this); };
			ShellWindowsClass.open.Add(this);
		}

		public int HWND
		{
			get { return _window.Handle.ToInt32(); }
		}

		public object Document
		{
			get { return _page; }
		}

		public bool Visible
		{
			get { return _window.Visible; }
			set { _window.Visible = value; }
		}

		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			// This only sets the title and ignores the other arguments, unlike Internet Explorer,
			// which loads the address.
			_window.Text = URL;
		}

		/// the window that shows the page
		private class Page : Panel, IOleWindow
		{
			public void GetWindow(out IntPtr phwnd)
			{
				phwnd = Handle;
			}
		}
	}
}
