using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;

namespace Ellemex.Framework.Toolkit
{
	/// <summary>
	/// Runs a call on a worker thread while the calling thread's dispatcher keeps pumping, so the
	/// windows of that thread stay alive until the call ends.
	/// </summary>
	public static class NonBlocking
	{
		public static T Invoke<T>(Func<T> call)
		{
			T result = default(T);
			Exception error = null;
			DispatcherFrame frame = new DispatcherFrame();
			Thread worker = new Thread(() => {
				try
				{
					result = call();
				}
				catch (Exception e_)
				{
					error = e_;
				}
				finally
				{
					// Setting Continue from another thread wakes the dispatcher, which leaves the frame
					frame.Continue = false;
				}
			});
			worker.Start();
			Dispatcher.PushFrame(frame);

			if (error != null)
			{
				ExceptionDispatchInfo.Capture(error).Throw();
			}
			return result;
		}

		public static void Invoke(Action call)
		{
			Invoke<object>(() => { call(); return null; });
		}
	}
}
