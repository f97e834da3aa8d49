/*
 * Shows a borderless, top-most, skin-shaped form that lets the user drag a dropper icon over any
 * window. The window under the cursor is outlined in red, and its handle, class, text and size are
 * recorded. A media file can then be played into that window, into a browser document window or
 * into the desktop window, through a `vlc` player run by a background task. Mouse capture ties
 * this together: a press on the dropper starts capture, WndProc sends each mouse move to
 * HandleMouseMovements while capturing, and the button release ends capture. The `vlc` object is
 * created in the Shown handler, so Play, Stop, Snap and File depend on that handler having run.
 */
using System;
using System.Drawing;
using System.IO; 
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text; 
using System.Diagnostics;  
using SHDocVw;
using BandObjectLib;  

namespace LiquidVideo
{
	public class LiquidWindow : System.Windows.Forms.Form
	{
		#region Required elements
		// Required to send a "click" message to the window
		public const int WM_NCLBUTTONDOWN = 0xA1;
		/// <summary>
		/// Sending WM_NCLBUTTONDOWN with HT_CAPTION makes Windows treat the press as one on a
		/// caption bar, so the borderless form can be dragged from any point outside the dropper.
		/// </summary>
		public const int HT_CAPTION = 0x2;

		[DllImportAttribute("user32.dll")]
		public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

		[DllImportAttribute("user32.dll")]
		public static extern bool ReleaseCapture();

		[DllImport("user32.dll", SetLastError=true)]
		public static extern int SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

		/// <summary>
		/// This overload takes a bool parameter; the constructor uses it to pass false as the
		/// screen saver flag.
		/// </summary>
		[DllImport("user32", CharSet=CharSet.Auto)]
		private static extern bool SystemParametersInfo(int uAction, 
		int uParam, bool lpvParam, int fuWinIni);

		/// <summary>
		/// FlushMemory calls this with -1, -1, which asks Windows to trim the process working set.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern bool SetProcessWorkingSetSize(System.IntPtr hProcess, int dwMinimumWorkingSetSize, int dwMaximumWorkingSetSize);

		#endregion

		#region Skin Seasoning 
		/// <summary>
		/// Builds a region from raw region-data bytes; _LoadSkin passes the whole skin file, so
		/// that file must hold a region in this binary layout.
		/// </summary>
		[DllImport("GDI32")]   
		public static extern System.IntPtr ExtCreateRegion(int lpXform, int  
			nCount, byte[] lpRgnData);   

		[DllImport("USER32")]   
		internal static extern int SetWindowRgn(System.IntPtr hWnd, System.IntPtr hRgn, bool bRedraw);  

		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		private static extern bool IsWindowVisible(IntPtr hWnd);
		#endregion

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.PictureBox _pictureBox;
		private System.Windows.Forms.Button _btnPlay;
		private System.Windows.Forms.Button _btnStop;
		private System.Windows.Forms.Button _btnFile;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		/// <summary>
		/// Media path handed to PlayerTask on Play; it starts as _defaultFile and changes only
		/// through the File dialog.
		/// </summary>
		string _fileName = string.Empty;
		string _defaultFile = string.Empty;  

		private System.Windows.Forms.PictureBox _btnOK;
		private System.Windows.Forms.PictureBox _btnSnap;
		private System.Windows.Forms.CheckBox _cbIE;
		private System.Windows.Forms.CheckBox _cbDT;  

		/// <summary>
		/// These fields describe the last window under the dropper; _Handle holds the handle as a
		/// decimal string and is empty when the cursor was over no window.
		/// </summary>
		string _Handle=string.Empty;  
		string _Class=string.Empty; 
		string _Text=string.Empty; 
		string _Style=string.Empty; 
		string _Rect=string.Empty; 

		private VLC vlc;
		private AsynTask _playerTask;  
		/// <summary>
		/// True from a dropper press until the matching button release; HandleMouseMovements does
		/// nothing while it is false.
		/// </summary>
		private bool _capturing;

		private Image _dropperBoxed;
		private Image _dropperUnboxed;

		private Cursor _cursorDefault;
		private Cursor _cursorDropper;

		/// <summary>
		/// The window currently outlined in red; its border is erased when the cursor leaves it or
		/// when capture ends.
		/// </summary>
		private IntPtr _hPreviousWindow;
		/// <summary>
		/// Set when the browser object is created and cleared at the end of OnButtonPlayClicked.
		/// </summary>
		private static bool bIELaunched = false;

		string vlcInstallDirectory=string.Empty;  

		// COM Objects for Internet Explorer support
		public SHDocVw.ShellWindows     SWs;
		public SHDocVw.InternetExplorer IE;

		public LiquidWindow()
		{
			// The skin file and the default media are both resolved against the folder of the
			// running assembly.
			vlcInstallDirectory=Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// Runs before InitializeComponent; reading this.Handle inside _LoadSkin creates the
			// window handle at this point.
			_LoadSkin("back.rgn");  

			_defaultFile = Path.Combine(vlcInstallDirectory, "media", "fish.mpg");
			_fileName = _defaultFile;  

			InitializeComponent();

			// Switch off the screen saver
			SystemParametersInfo(0x0011,0,false,0);

			_cursorDefault = Cursor.Current;

			// A missing resource only leaves that cursor or image unset; the error goes to debug
			// output and construction continues.
			try
			{
				_cursorDropper = Resource.LoadCursor("Resources.Dropper.cur");
				_dropperBoxed  = Resource.LoadBitmap("Resources.DropperBoxed.bmp");
				_dropperUnboxed= Resource.LoadBitmap("Resources.DropperUnboxed.bmp");
				_btnSnap.Image = Resource.LoadBitmap("Resources.snap.bmp"); 
				_btnOK.Image = Resource.LoadBitmap("Resources.close.bmp");
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(ex);          
			}

			_pictureBox.Image = _dropperBoxed;  

			// Event registration 
			_pictureBox.MouseDown += new MouseEventHandler(OnDropperToolMouseDown);
			_btnOK.Click += new EventHandler(OnButtonOKClicked);
			_btnPlay.Click += new EventHandler(OnButtonPlayClicked);   
			_btnStop.Click += new EventHandler(OnButtonStopClicked);  
			_btnSnap.Click += new EventHandler(OnButtonSnapClicked); 
			// Play stays disabled until a window is picked or one of the two check boxes is
			// ticked.
			_btnPlay.Enabled= false;
		}

		#region SKIN
		/// <summary>
		/// SWP_NOMOVE and SWP_NOSIZE make SetWindowPos ignore the -1000 coordinates, so it only
		/// places the form top-most and shows it before the region from the skin file is applied as
		/// the window's shape.
		/// </summary>
		private void _LoadSkin(string skinfile)
		{
			Win32.SetWindowPos(this.Handle, (IntPtr)Win32.HWND_TOPMOST,-1000,-1000, this.Width, this.Height, Win32.SWP_SHOWWINDOW | Win32.SWP_NOMOVE | Win32.SWP_NOSIZE);
			byte [] RegionData = null;
			using(FileStream fs=new FileStream(Path.Combine(vlcInstallDirectory,skinfile),FileMode.Open,FileAccess.Read,FileShare.Read))
			{
				BinaryReader br=new BinaryReader(fs);
				RegionData =br.ReadBytes((int)fs.Length);   
				IntPtr rgn = ExtCreateRegion(0,RegionData.Length,RegionData); 
				SetWindowRgn(this.Handle,rgn,true);       
			}
		}

		/// <summary>
		/// The hover and press handlers below reload their images from the embedded resources on
		/// every event.
		/// </summary>
		private void _btnOK_MouseEnter(object sender, System.EventArgs e)
		{
			_btnOK.Image = Resource.LoadBitmap("Resources.closedn.bmp");
		}

		private void _btnOK_MouseLeave(object sender, System.EventArgs e)
		{
			_btnOK.Image = Resource.LoadBitmap("Resources.close.bmp");
		}

		private void _btnOK_MouseDown(object sender, MouseEventArgs e)
		{
			_btnOK.Image = Resource.LoadBitmap("Resources.close.bmp");
		}

		private void _btnSnap_MouseLeave(object sender, System.EventArgs e)
		{
			_btnSnap.Image = Resource.LoadBitmap("Resources.snap.bmp");
		}

		private void _btnSnap_MouseDown(object sender, MouseEventArgs e)
		{
			_btnSnap.Image = Resource.LoadBitmap("Resources.snapdn.bmp");
		}

		private void _btnSnap_MouseUp(object sender, MouseEventArgs e)
		{
			_btnSnap.Image = Resource.LoadBitmap("Resources.snap.bmp");
		}  
		#endregion

		#region Window picking

		protected override void Dispose( bool disposing ) 
		{
			if( disposing ) 
			{
				if(components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region InitializeComponent

		private void InitializeComponent() 
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LiquidWindow));
			this._pictureBox = new System.Windows.Forms.PictureBox();
			this._btnPlay = new System.Windows.Forms.Button();
			this._btnStop = new System.Windows.Forms.Button();
			this._btnFile = new System.Windows.Forms.Button();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this._btnOK = new System.Windows.Forms.PictureBox();
			this._btnSnap = new System.Windows.Forms.PictureBox();
			this._cbIE = new System.Windows.Forms.CheckBox();
			this._cbDT = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).BeginInit();   
			((System.ComponentModel.ISupportInitialize)(this._btnOK)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._btnSnap)).BeginInit();
			this.SuspendLayout();
			// 
			// _pictureBox
			// 
			this._pictureBox.Location = new System.Drawing.Point(172, 86);
			this._pictureBox.Name = "_pictureBox";
			this._pictureBox.Size = new System.Drawing.Size(32, 32);
			this._pictureBox.TabIndex = 43;
			this._pictureBox.TabStop = false;
			// 
			// _btnPlay
			// 
			this._btnPlay.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnPlay.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._btnPlay.Location = new System.Drawing.Point(265, 116);
			this._btnPlay.Name = "_btnPlay";
			this._btnPlay.Size = new System.Drawing.Size(38, 22);
			this._btnPlay.TabIndex = 30;
			this._btnPlay.Text = "Play";
			// 
			// _btnStop
			// 
			this._btnStop.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._btnStop.Location = new System.Drawing.Point(288, 87);
			this._btnStop.Name = "_btnStop";
			this._btnStop.Size = new System.Drawing.Size(38, 22);
			this._btnStop.TabIndex = 45;
			this._btnStop.Text = "Stop";
			// 
			// _btnFile
			// 
			this._btnFile.BackColor = System.Drawing.SystemColors.Control;
			this._btnFile.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._btnFile.Location = new System.Drawing.Point(307, 56);
			this._btnFile.Name = "_btnFile";
			this._btnFile.Size = new System.Drawing.Size(38, 22);
			this._btnFile.TabIndex = 46;
			this._btnFile.Text = "File";
			this._btnFile.UseVisualStyleBackColor = false;
			this._btnFile.Click += new System.EventHandler(this.OnButtonFileClicked);
			// 
			// openFileDialog
			// 
			this.openFileDialog.FileName = "openFileDialog1";
			// 
			// _btnOK
			// 
			this._btnOK.BackColor = System.Drawing.Color.Transparent;
			this._btnOK.BackgroundImage = global::LiquidVideo.Properties.Resources.close;
			this._btnOK.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this._btnOK.Location = new System.Drawing.Point(333, 15);
			this._btnOK.Name = "_btnOK";
			this._btnOK.Size = new System.Drawing.Size(32, 28);
			this._btnOK.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this._btnOK.TabIndex = 48;
			this._btnOK.TabStop = false;
			this._btnOK.MouseLeave += new System.EventHandler(this._btnOK_MouseLeave);
			this._btnOK.MouseDown += new System.Windows.Forms.MouseEventHandler(this._btnOK_MouseDown);
			this._btnOK.MouseEnter += new System.EventHandler(this._btnOK_MouseEnter);
			// 
			// _btnSnap
			//
			this._btnSnap.BackColor = System.Drawing.Color.Transparent;
			this._btnSnap.BackgroundImage = global::LiquidVideo.Properties.Resources.snap;
			this._btnSnap.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this._btnSnap.Location = new System.Drawing.Point(216, 87);
			this._btnSnap.Name = "_btnSnap";
			this._btnSnap.Size = new System.Drawing.Size(32, 28);
			this._btnSnap.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this._btnSnap.TabIndex = 49;
			this._btnSnap.TabStop = false;
			this._btnSnap.MouseLeave += new System.EventHandler(this._btnSnap_MouseLeave);
			this._btnSnap.MouseDown += new System.Windows.Forms.MouseEventHandler(this._btnSnap_MouseDown);
			this._btnSnap.MouseUp += new System.Windows.Forms.MouseEventHandler(this._btnSnap_MouseUp);
			// 
			// _cbIE
			// 
			this._cbIE.BackColor = System.Drawing.Color.Transparent;
			this._cbIE.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._cbIE.Location = new System.Drawing.Point(118, 131);
			this._cbIE.Name = "_cbIE";
			this._cbIE.Size = new System.Drawing.Size(145, 18);
			this._cbIE.TabIndex = 50;
			this._cbIE.Text = "Play in Internet Explorer";
			this._cbIE.UseVisualStyleBackColor = false;
			this._cbIE.CheckStateChanged += new System.EventHandler(this._cbIE_CheckStateChanged);
			// 
			// _cbDT
			// 
			this._cbDT.BackColor = System.Drawing.Color.Transparent;
			this._cbDT.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._cbDT.Location = new System.Drawing.Point(170, 151);
			this._cbDT.Name = "_cbDT";
			this._cbDT.Size = new System.Drawing.Size(102, 17);
			this._cbDT.TabIndex = 51;
			this._cbDT.Text = "Play in Desktop";
			this._cbDT.UseVisualStyleBackColor = false;
			this._cbDT.CheckStateChanged += new System.EventHandler(this._cbDT_CheckStateChanged);
			// 
			// LiquidWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(398, 201);
			this.Controls.Add(this._cbDT);
			this.Controls.Add(this._cbIE);
			this.Controls.Add(this._btnSnap);
			this.Controls.Add(this._btnOK);
			this.Controls.Add(this._btnFile);
			this.Controls.Add(this._btnStop);
			this.Controls.Add(this._pictureBox);
			this.Controls.Add(this._btnPlay);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "LiquidWindow";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "LiquidVideo";
			this.TopMost = true;
			this.Shown += new System.EventHandler(this.LiquidWindow_Shown);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnDropperToolMouseDown);  
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._btnOK)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._btnSnap)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		/// <summary>
		/// While capture is held, moves and the release reach this form even over other windows,
		/// which is how the dropper tracks them; every message still goes on to the base handler.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case Win32.WM_LBUTTONUP: 
					CaptureMouse(false);
					break;
				case Win32.WM_MOUSEMOVE:
					HandleMouseMovements();
					break;
			}
			base.WndProc (ref m);
		}

		/// <summary>
		/// This handler is shared by the dropper box and the form background; the cursor is
		/// hit-tested in form client coordinates, so both senders behave the same. Example: a press
		/// at (180,100) lies inside (172,86)-(204,118) and starts capture, while any other point
		/// drags the form.
		/// </summary>
		private void OnDropperToolMouseDown(object sender, MouseEventArgs e)
		{
			Rectangle rect = new Rectangle(_pictureBox.Location, _pictureBox.Size);

			if( e.Button == System.Windows.Forms.MouseButtons.Left )
			{
				Point location = this.PointToClient(Control.MousePosition);
				if( rect.Contains(location) )
				{
					// Unticking both boxes makes Play use the picked handle instead of a browser
					// or desktop window.
					_cbIE.Checked = false ;
					_cbDT.Checked = false ;

					CaptureMouse(true);
				}
				else {
					// Capture is released first so that the caption press can start the system
					// move loop.
					ReleaseCapture();
					SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
				}
			}
		}

		/// <summary>
		/// The 256-character buffer includes the terminator, so at most 255 characters are
		/// returned.
		/// </summary>
		private string GetWindowText(IntPtr hWnd)
		{
			StringBuilder stringBuilder = new StringBuilder(256);
			Win32.GetWindowText(hWnd, stringBuilder, 256);
			return stringBuilder.ToString();
		}

		private string GetClassName(IntPtr hWnd)
		{
			StringBuilder stringBuilder = new StringBuilder(256);
			Win32.GetClassName(hWnd, stringBuilder, 256);
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Starting capture disables Play and shows the dropper cursor. Ending it restores the
		/// cursor, erases any outline and enables Play when an outlined window's recorded handle is
		/// positive.
		/// </summary>
		private void CaptureMouse(bool captured)
		{
			if( captured )
			{
				_btnPlay.Enabled =false ;
				Win32.SetCapture(this.Handle);
				Cursor.Current = _cursorDropper;
				_pictureBox.Image = _dropperUnboxed;
			}
			else
			{
				Win32.ReleaseCapture();
				Cursor.Current = _cursorDefault;
				_pictureBox.Image = _dropperBoxed;
				if( _hPreviousWindow != IntPtr.Zero )
				{
					BorderRefresh(_hPreviousWindow);
					_hPreviousWindow = IntPtr.Zero;
					if(int.Parse(_Handle)>0)
						_btnPlay.Enabled =true ;
				}
			}	    
			_capturing = captured;
		}

		/// <summary>
		/// Draws on the window DC, so the outline covers the non-client area, measured from the
		/// window's top-left corner. Example: a 200x100 window gets a 3-pixel red rectangle at 0,0
		/// with size 197x97. Nothing is drawn when no DC is returned.
		/// </summary>
		public static void CreateBorder(IntPtr hWnd)
		{
			Win32.Rect r = new Win32.Rect();
			Win32.GetWindowRect(hWnd, ref r);  

			IntPtr hdc = Win32.GetWindowDC(hWnd);  
			if(hdc!=IntPtr.Zero)
			{
				using(Pen p = new Pen(Color.Red, 3))
				using(Graphics g = Graphics.FromHdc(hdc)) 
				{ 
					g.DrawRectangle(p, 0, 0, r.right - r.left - 3, r.bottom-r.top -3); 
				} 
			}
			Win32.ReleaseDC(hWnd, hdc); 
		}

		/// <summary>
		/// Erases the red outline by invalidating the window and forcing it to repaint.
		/// </summary>
		public static void BorderRefresh(IntPtr hWnd)
		{  
			// mark the region that needs updating 
			Win32.InvalidateRect(hWnd, IntPtr.Zero, 1); 

			// update the invalidated region
			Win32.UpdateWindow(hWnd); 

			// redraw the current window just created
			Win32.RedrawWindow(hWnd,IntPtr.Zero,IntPtr.Zero,1409);
		}

		/// retrieve handle and information of window currently under the mouse cursor
		private void HandleMouseMovements()
		{
			if (!_capturing) return;
			try
			{ 
				IntPtr hWndCurrentWindow = Win32.WindowFromPoint(Cursor.Position); 
				Win32.Rect r = new Win32.Rect(); 
				// The old outline is erased only when the cursor reaches a different window, so
				// staying over one window does not repaint it on each move.
				if(_hPreviousWindow != IntPtr.Zero && _hPreviousWindow != hWndCurrentWindow)
					BorderRefresh(_hPreviousWindow);
				if(hWndCurrentWindow == IntPtr.Zero) 
				{      
					_Handle=string.Empty;
					_Class=string.Empty;
					_Text=string.Empty;
					_Style=string.Empty;
					_Rect=string.Empty;
				}        
				else
				{ 
					_hPreviousWindow = hWndCurrentWindow; 
    
					_Handle=hWndCurrentWindow.ToInt32().ToString(); 
					_Class=GetClassName(hWndCurrentWindow);
					_Text =GetWindowText(hWndCurrentWindow);   

					Win32.GetWindowRect(hWndCurrentWindow, ref r);  
					// Example: left 10, top 20, right 210, bottom 120 gives "[200 x 100],
					// (10,20)-(210,120)".
					_Rect =string.Format("[{0} x {1}], ({2},{3})-({4},{5})",r.right - r.left, r.bottom-r.top,r.left,r.top,r.right,r.bottom);	 

					// The border is redrawn on every move, including moves within the same window.
					CreateBorder(hWndCurrentWindow);
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(ex);
			}
		}
		#endregion

		private void OnButtonOKClicked(Object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}	   

		/// <summary>
		/// Picks the output handle in order: the browser's document window if "Play in Internet
		/// Explorer" is ticked, the desktop window if "Play in Desktop" is ticked, otherwise the
		/// parsed _Handle, which is 0 when it is empty or not a number. A PlayerTask starts only
		/// for a positive handle.
		/// </summary>
		private void OnButtonPlayClicked(Object sender, EventArgs e)
		{
			int hwnd=0;  

			#region IE-Window
			if(_cbIE.Checked)
			{
				bool bIERun=false;
				IntPtr prevHWND=IntPtr.Zero;
				if(!bIELaunched)
				{
					bIELaunched=true;  
					IE = new SHDocVw.InternetExplorerClass();
					// Become not invisible.
					IE.Visible             = true;		                      
					// Blank Web navigation to prevent an authentication dialog, which locks  
					// if the user continue invoking IE->Navigate by clicking 'Play in IE' button 
					object flags=new object();
					IE.Navigate("about:blank",ref flags,ref flags, ref flags, ref flags);
				}
	   
				// Looks through the open shell windows for the one whose HWND matches IE, and
				// takes its document's window if that window is visible.
				foreach (object item in new ShellWindows()) 
				{
					if (item is SHDocVw.IWebBrowser2 && (item as SHDocVw.IWebBrowser2).HWND == IE.HWND)
					{
						((item as SHDocVw.IWebBrowser2).Document as BandObjectLib.IOleWindow).GetWindow(out prevHWND);           
						if(IsWindowVisible(prevHWND))
						{
							bIERun=true; 
							hwnd=prevHWND.ToInt32();  
							break;
						}
					}
				}   
				// When no visible browser document window was found, the window at screen point
				// (350,350) is used.
				if(!bIERun)
				{
					Point ptScreen=new Point(350,350);
					hwnd=Win32.WindowFromPoint(ptScreen).ToInt32();
				}
			}
			#endregion

			else if(_cbDT.Checked)
			{  
				hwnd=Win32.GetDesktopWindow().ToInt32();	
			}
			else   
				int.TryParse(_Handle, out hwnd); 

			try
			{
				if(hwnd>0)
				{
					vlc.SetOutputWindow(hwnd);

					string[] options = {""};
					// create an asynchronous call to the player, which will run in a background thread
					_playerTask = new PlayerTask(10, 0, vlc, options, _fileName);
					_playerTask.Completed += new AsynTaskCompletedEventHandler(playerTask_Completed);
					_playerTask.Start();
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(ex);
			}
			bIELaunched=false;			 
		}

		/// <summary>
		/// Only acts while playing: it assigns S as the snapshot key, then reports S as pressed.
		/// </summary>
		private void OnButtonSnapClicked(Object sender, EventArgs e)
		{  
			try  
			{  
				if (vlc.playing)  
				{  
					ushort key = (ushort)Keys.S;  
					vlc.setVariable("key-snapshot", key);  
					vlc.setVariable("key-pressed", key);  
				}
			}  
			catch (Exception ex)  
			{  
				System.Diagnostics.Debug.Write (ex.Message);
			}  
		}


		/// <summary>
		/// Runs when PlayerTask finishes and reads its result as an object array.
		/// </summary>
		private void playerTask_Completed (object sender, AsynTaskCompletedEventArgs e)
		{
			object[] errors = (object[])e.Result;
		}

		/// <summary>
		/// Clears the playlist, adds the "vlc:quit" target, plays it and then stops; errors only go
		/// to debug output.
		/// </summary>
		private void OnButtonStopClicked(Object sender, EventArgs e)
		{
			try
			{
				vlc.playlistClear();
				vlc.addTarget("vlc:quit");
				vlc.play();
				vlc.stop();
			}
			catch(Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(ex);
			}  
		}

		/// <summary>
		/// The player is created here rather than in the constructor, and the form is placed
		/// top-most at (300,300).
		/// </summary>
		private void LiquidWindow_Shown(object sender, EventArgs e)
		{
			vlc = new VLC();
			Win32.SetWindowPos(this.Handle, (IntPtr)Win32.HWND_TOPMOST,300,300, this.Width, this.Height, 0x51);
		}

		/// <summary>
		/// Stops playback first, then pre-fills the dialog with the current name unless it contains
		/// "dvd:". After OK, a multi-selection takes the first file, and a single name is kept only
		/// if the file exists, otherwise the default file is used. Cancel keeps _fileName.
		/// </summary>
		private void OnButtonFileClicked(Object sender, EventArgs e)
		{
			try
			{
				vlc.playlistClear();  
				vlc.stop();
			}
			catch(Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(ex);
			} 

			if(!_fileName.Contains("dvd:"))
			{
				openFileDialog.FileName= _fileName;
			}
			else 
				openFileDialog.FileName = null;

			if(DialogResult.OK == openFileDialog.ShowDialog(this) )
			{
				if(openFileDialog.FileNames.Length>1)   
					_fileName=openFileDialog.FileNames[0];  
				else if (File.Exists(openFileDialog.FileName))
				{
					// dvd or mms should be excluded   
					_fileName=openFileDialog.FileName;  
				}
				else 
					_fileName=_defaultFile;  
			}
			FlushMemory();  
		}

		/// <summary>
		/// Runs a full collection and waits for finalizers; on NT-based Windows it then trims the
		/// working set.
		/// </summary>
		public void FlushMemory()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();

			if(Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				SetProcessWorkingSetSize(
					System.Diagnostics.Process.GetCurrentProcess().Handle, 
					-1, -1);
			}
		}

		/// <summary>
		/// The two check boxes exclude each other: ticking one unticks the other and enables Play,
		/// while unticking changes nothing.
		/// </summary>
		private void _cbIE_CheckStateChanged(object sender, System.EventArgs e)
		{
			if(_cbIE.Checked)  
			{
				_cbDT.Checked = false ;
				_btnPlay.Enabled =true ;
			}
		}

		private void _cbDT_CheckStateChanged(object sender, System.EventArgs e)
		{
			if(_cbDT.Checked)  
			{
				_cbIE.Checked = false ;
				_btnPlay.Enabled =true ;
			}
		}
	}
}
