/*
 * Wraps libvlc through P/Invoke so that every playback goes through one playlist. The constructor
 * creates an engine instance, a media player and a media list, then binds the player and the list
 * to a media list player. addTarget and playlistClear change the list under its lock, and play
 * stops the list player before starting it again at index 0. So targets must be added before play
 * is called. SetOutputWindow points the player's video at a native window, and setVariable stores
 * integer variables by name, taking a snapshot when a pressed key matches the stored snapshot key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace LiquidVideo
{
	/// The VLC engine through libvlc: one instance, its media player, and a playlist played by that player
	public class VLC
	{
		/// <summary>
		/// Native handles set once in the constructor; every other method uses them.
		/// </summary>
		private IntPtr _instance;
		private IntPtr _player;
		private IntPtr _playlist;
		private IntPtr _playlistPlayer;
		/// <summary>
		/// Last value given to each name by setVariable; only key-pressed and key-snapshot are read
		/// back.
		/// </summary>
		private Dictionary<string, int> _variables = new Dictionary<string, int>();

		public VLC()
		{
			_instance = libvlc_new(0, null);
			_player = libvlc_media_player_new(_instance);
			_playlist = libvlc_media_list_new(_instance);
			_playlistPlayer = libvlc_media_list_player_new(_instance);
			// After this binding, play() drives the playlist through _player, so its output window
			// applies to every item.
			libvlc_media_list_player_set_media_player(_playlistPlayer, _player);
			libvlc_media_list_player_set_media_list(_playlistPlayer, _playlist);
		}

		public bool playing
		{
			// libvlc returns an int flag; any nonzero value counts as playing.
			get { return libvlc_media_player_is_playing(_player) != 0; }
		}

		/// the window the video goes into
		public void SetOutputWindow(int handle)
		{
			// Zero or negative handles are ignored, leaving any earlier output window in place.
			if (handle <= 0) return;
			// On Windows NT the value is taken as an HWND; anywhere else it is an X11 window id,
			// hence the cast to uint.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				libvlc_media_player_set_hwnd(_player, (IntPtr)handle);
			else
				libvlc_media_player_set_xwindow(_player, (uint)handle);
		}

		public void addTarget(string target)
		{
			addTarget(target, new string[0]);
		}

		/// appends a file (as a path) or any other target (as a location) to the playlist
		public void addTarget(string target, string[] options)
		{
			// A name that exists as a local file is opened by path; anything else, such as a URL,
			// is passed on as an MRL location.
			IntPtr media = File.Exists(target) ? libvlc_media_new_path(_instance, target) : libvlc_media_new_location(_instance, target);
			// Options belong to this media only, not to the whole player.
			foreach (string option in options)
				libvlc_media_add_option(media, option);
			// libvlc expects a media list to be locked while it is changed.
			libvlc_media_list_lock(_playlist);
			libvlc_media_list_add_media(_playlist, media);
			libvlc_media_list_unlock(_playlist);
			// Adding to the list retains the media, so only this method's own reference is
			// released here.
			libvlc_media_release(media);
		}

		public void playlistClear()
		{
			libvlc_media_list_lock(_playlist);
			// Always removes index 0 until nothing is left; a list of 3 takes three removals.
			while (libvlc_media_list_count(_playlist) > 0)
				libvlc_media_list_remove_index(_playlist, 0);
			libvlc_media_list_unlock(_playlist);
		}

		/// plays the playlist from its first target, in a new video output on the output window
		public void play()
		{
			// Any current playback is stopped first, so the list player starts fresh.
			stop();
			// Starts the list at item 0; with an empty playlist nothing plays.
			libvlc_media_list_player_play_item_at_index(_playlistPlayer, 0);
		}

		public void stop()
		{
			libvlc_media_list_player_stop(_playlistPlayer);
		}

		/// keeps the variable; the key that "key-snapshot" holds, pressed while a video plays, takes a snapshot
		/// into the Personal folder
		public void setVariable(string name, int value)
		{
			int snapshotKey;
			_variables[name] = value;
			// A snapshot needs all four: the name is key-pressed, key-snapshot was stored earlier,
			// the two values are equal, and the player is playing. After
			// setVariable("key-snapshot", 5), a key-pressed value of 5 snaps and 6 does not.
			if (name == "key-pressed" && _variables.TryGetValue("key-snapshot", out snapshotKey) && snapshotKey == value && playing)
				libvlc_video_take_snapshot(_player, 0, Environment.GetFolderPath(Environment.SpecialFolder.Personal), 0, 0);
		}

		#region libvlc
		/// <summary>
		/// Native libvlc entry points; strings are marshalled with the platform default.
		/// </summary>
		[DllImport("libvlc")] private static extern IntPtr libvlc_new(int argc, string[] argv);
		[DllImport("libvlc")] private static extern IntPtr libvlc_media_player_new(IntPtr instance);
		[DllImport("libvlc")] private static extern IntPtr libvlc_media_list_new(IntPtr instance);
		[DllImport("libvlc")] private static extern IntPtr libvlc_media_list_player_new(IntPtr instance);
		[DllImport("libvlc")] private static extern void libvlc_media_list_player_set_media_player(IntPtr playlistPlayer, IntPtr player);
		[DllImport("libvlc")] private static extern void libvlc_media_list_player_set_media_list(IntPtr playlistPlayer, IntPtr playlist);
		[DllImport("libvlc")] private static extern int libvlc_media_list_player_play_item_at_index(IntPtr playlistPlayer, int index);
		[DllImport("libvlc")] private static extern void libvlc_media_list_player_stop(IntPtr playlistPlayer);
		[DllImport("libvlc")] private static extern int libvlc_media_player_is_playing(IntPtr player);
		[DllImport("libvlc")] private static extern void libvlc_media_player_set_xwindow(IntPtr player, uint drawable);
		[DllImport("libvlc")] private static extern void libvlc_media_player_set_hwnd(IntPtr player, IntPtr drawable);
		[DllImport("libvlc")] private static extern int libvlc_video_take_snapshot(IntPtr player, uint num, string path, uint width, uint height);
		[DllImport("libvlc")] private static extern IntPtr libvlc_media_new_path(IntPtr instance, string path);
		[DllImport("libvlc")] private static extern IntPtr libvlc_media_new_location(IntPtr instance, string mrl);
		[DllImport("libvlc")] private static extern void libvlc_media_add_option(IntPtr media, string option);
		[DllImport("libvlc")] private static extern void libvlc_media_release(IntPtr media);
		[DllImport("libvlc")] private static extern void libvlc_media_list_lock(IntPtr playlist);
		[DllImport("libvlc")] private static extern void libvlc_media_list_unlock(IntPtr playlist);
		[DllImport("libvlc")] private static extern int libvlc_media_list_add_media(IntPtr playlist, IntPtr media);
		[DllImport("libvlc")] private static extern int libvlc_media_list_count(IntPtr playlist);
		[DllImport("libvlc")] private static extern int libvlc_media_list_remove_index(IntPtr playlist, int index);
		#endregion
	}
}
