using System;

namespace LiquidVideo
{
	/// Plays a file once through VLC's playlist; its result holds what went wrong, if anything did
	public class PlayerTask : AsynTask
	{
		private VLC _vlc;
		private string[] _options;
		private string _file;

		public PlayerTask(int interval, int timeout, VLC vlc, string[] options, string file) : base(interval, timeout)
		{
			_vlc = vlc;
			_options = options;
			_file = file;
		}

		/// <summary>
		/// The result is an empty array on success, or a one-element array holding the exception.
		/// Clearing first makes the file the playlist's only item, at index 0.
		/// </summary>
		protected override object DoTask()
		{
			try
			{
				_vlc.playlistClear();
				_vlc.addTarget(_file, _options);
				_vlc.play();
				return new object[0];
			}
			catch (Exception ex)
			{
				return new object[] { ex };
			}
		}
	}
}
