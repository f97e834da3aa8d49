using System;
using System.Threading;
using System.Windows.Forms;

namespace LiquidVideo
{
	public delegate void AsynTaskCompletedEventHandler(object sender, AsynTaskCompletedEventArgs e);

	public class AsynTaskCompletedEventArgs : EventArgs
	{
		private object _result;

		public AsynTaskCompletedEventArgs(object result)
		{
			_result = result;
		}

		public object Result
		{
			get { return _result; }
		}
	}

	/// A task run on a background thread: looked at every interval seconds and waited for at most timeout
	/// seconds (0: no limit), then its result goes to Completed on the thread of the handler's control
	public abstract class AsynTask
	{
		private int _interval;
		private int _timeout;

		public event AsynTaskCompletedEventHandler Completed;

		protected AsynTask(int interval, int timeout)
		{
			_interval = interval;
			_timeout = timeout;
		}

		protected abstract object DoTask();

		public void Start()
		{
			Thread thread = new Thread(new ThreadStart(Run));
			thread.IsBackground = true;
			thread.Start();
		}

		private void Run()
		{
			object result = null;
			// DoTask runs on a thread of its own so that Run can stop waiting at the timeout. If
			// the timeout passes first, result is still null and that thread keeps running.
			Thread task = new Thread(delegate() { result = DoTask(); });
			task.IsBackground = true;
			task.Start();
			DateTime end = DateTime.Now.AddSeconds(_timeout);
			while (!task.Join(_interval * 1000) && (_timeout == 0 || DateTime.Now < end)) ;
			OnCompleted(new AsynTaskCompletedEventArgs(result));
		}

		private void OnCompleted(AsynTaskCompletedEventArgs e)
		{
			if (Completed == null) return;
			foreach (AsynTaskCompletedEventHandler handler in Completed.GetInvocationList())
			{
				// A handler whose target is a control of another thread is posted to it with
				// BeginInvoke; a disposed control gets nothing. Other handlers run on this
				// background thread.
				Control control = handler.Target as Control;
				if (control == null || !control.InvokeRequired)
					handler(this, e);
				else if (!control.IsDisposed)
					control.BeginInvoke(handler, this, e);
			}
		}
	}
}
