/*
 * Main application window built on the control window, under local name MainWindow with page
 * mainwindow.aspx. It remembers the record last focused in its live view. It skips the start-up
 * ShowMaster notifications and clears focusLastRecord after construction. It saves the focused
 * record into RootView.LastRecord on child-change notifications and before disposal. Depending on
 * the user's password state, it can also switch the page to the login password page.
 */
using System;
using System.Xml.XPath;


using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;

namespace Autodesk.Productstream.Compass.Webserver.Application
{
	/**
	 * Window that by itself consists of a window. Its inner xml
	 * is applicable by itself. 
	 */
	public sealed class MainWindowElement : ControlWindowElement
	{
        /// <summary>
        /// When true, every read of PageName checks the user's password state.
        /// </summary>
        public bool PreChangePassword = false;

		public MainWindowElement(WebElement creatingElement, WebUserApplication application, WebView View, WebRecord record)
			: base(creatingElement, "MainWindow", application, View, record, false, true)
		{
			PageName = "mainwindow.aspx";
			// The base constructor has already focused the stored record, so the flag is cleared
			// and the next child-change notification saves the record the user chose.
			focusLastRecord = false;
		}

		public override string PageName
		{
			get
			{
                if (PreChangePassword)
                {
                    // Null state returns the login password page. Unchanged disposes
                    // authentication on each read and then returns the base page. Changed returns
                    // the base page.
                    switch (User.PasswordState)
                    {
                        case PasswordState.Changed:
                            break;
                        case PasswordState.Unchanged:
                            try
                            {
                            }
                            finally
                            {
                                Utils.disposeAuthentification();
                            }
                            break;
                        case PasswordState.Null:
                            return "loginpassword.aspx";
                    }
                }
				return base.PageName;
			}
		}

		/// <summary>
		/// Left empty, so no ShowMaster notifications are sent during construction.
		/// </summary>
		protected override void initializeChildren()
		{
		}

		protected override void OnDispose()
		{
			// Has to run before base disposal, which clears the RootView that SaveLastRecord
			// writes to.
			SaveLastRecord();
			base.OnDispose();
		}

		#region Refresh

		public override bool RefreshNeeded
		{
			get { return GetBaseRefreshNeeded(); }
			set { SetBaseRefreshNeeded(value); }
		}

		#endregion

		#region IWebViewBase

		public override void NotifyChildChanged(IWebViewBase pView)
		{
			// The base call marks the control child for refresh even when pView turns out to be
			// null.
			base.NotifyChildChanged(pView);

			if (null == pView)
			{
				throw new ArgumentException("IWebViewBase mustn't be null on NotifyChildChanged on MainWindowElement");
			}

			if (focusLastRecord)
			{
				focusLastRecord = false;
				GotoFolderRecord(this.parentRecord);
			}
			else
			{
				SaveLastRecord();
			}
		}

		#endregion

		#region Save last record

		public void SaveLastRecord()
		{
			// Nothing is saved while the stored record is still waiting to be focused.
			if (focusLastRecord) { return; }
			try
			{
				ViewElement view = RootViewElement;
				if (null != view)
				{
					ViewElement live_view = getSaveable(view);
					if (null != live_view)
					{
						IWebSelection wselection = live_view.get_Focus(live_view);
						if (null != wselection && wselection.Count != 0)
						{
							// Only the first record of a non-empty focus selection is stored;
							// failures are logged, not thrown.
							RootView.LastRecord = wselection.GetRecordAt(0);
						}
					}
				}
			}
			catch (Exception e)
			{
				GlobalFunctions.logError(Application.GetUser(), "Could not save last record", e);
			}
		}

		/*
		 * Gets an element that is currently showing. Is important in existent
		 * XML-Webview structures.
		 */
		public ViewElement getSaveable(ViewElement element)
		{
			return element.getSaveable();
		}

		#endregion
	}
}
