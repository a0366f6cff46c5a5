using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Web;
using Autodesk.Productstream.Compass.Webserver.ComInterop;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
	/// <summary>
	/// Runs a server call on a worker thread registered with the application. The request thread
	/// waits until the call finishes or pauses for a modal window; a later request that answers
	/// the window resumes the worker through Resume and waits for it the same way.
	/// </summary>
	public sealed class InteropCaller
	{
		public delegate int RecordFunction(string FuncName, string Arg, string Text);
		public delegate int FolderFunction(IWebViewBase pView, string FuncName, string Arg, string Text);
		public delegate int UserFunction(string aimkey, string FuncName, string arg1, string argopt);

		private WebUserApplication _application;

		public InteropCaller(WebUserApplication application)
		{
			_application = application;
		}

		public object Execute(WebElement element, Delegate method, params object[] parameters)
		{
			object result = null;
			ExceptionDispatchInfo error = null;
			HttpContext context = HttpContext.Current;
			WebUserApplication.ThreadInfo info = null;
			info = _application.CreateThreadInfo(element, delegate()
			{
				HttpContext.Current = context;
				try
				{
					result = method.DynamicInvoke(parameters);
				}
				catch (TargetInvocationException exception)
				{
					error = ExceptionDispatchInfo.Capture(exception.InnerException);
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception exception)
				{
					error = ExceptionDispatchInfo.Capture(exception);
				}
				finally
				{
					info.Dispose();
				}
			});
			info.StartThread();
			wait(info);
			if (error != null)
				error.Throw();
			return result;
		}

		public static void Resume(WebUserApplication application, WebUserApplication.ThreadInfo info)
		{
			info.ResumeThread();
			wait(info);
		}

		/// <summary>
		/// Returns when the worker has finished (its events are then closed) or paused.
		/// </summary>
		private static void wait(WebUserApplication.ThreadInfo info)
		{
			try
			{
				if (WaitHandle.WaitAny(new WaitHandle[] { info.FinishedSignal, info.PausedSignal }) == 1)
					info.PausedSignal.Reset();
			}
			catch (ObjectDisposedException)
			{
			}
		}
	}
}
