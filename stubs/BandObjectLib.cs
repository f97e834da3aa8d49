// Stand-in for BandObjectLib, the library of Internet Explorer's band objects: its IOleWindow,
// the interface that gives the window an OLE object (here a browser's document) shows in.
using System;

namespace BandObjectLib
{
	public interface IOleWindow
	{
		void GetWindow(out IntPtr phwnd);
	}
}
