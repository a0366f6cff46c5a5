/*
 * Builds and owns one user's web application as the root element of an XML document. Construction
 * scans the loaded assemblies and any cmp*.dll files for WebView subclasses (keyed by their static
 * GuiID or GuiIDs fields), Dialog subclasses and a menu element type. It then resolves a root view
 * through a chain of fallbacks and creates the main window page. Child nodes are window elements,
 * and views become elements through constructors found by reflection, with fallback types when no
 * constructor fits. A list of ThreadInfo entries, newest last and always accessed under a lock,
 * tracks worker threads for modal interaction: a worker pauses in WaitForModalResume until
 * ThreadResume records an answer and hands the entry to InteropCaller. Nested classes provide that
 * thread bookkeeping, a delegate stack, and tracers that write timed begin and end messages.
 */
using Compass2000Server;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security;
using System.Threading;
using System.Web.SessionState;
using System.Xml;
using Autodesk.Productstream.Compass.Webserver.Configuration.WebViews;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.UI.Dialog;
using EventHandler = System.EventHandler;
using System.IO;
using Autodesk.Productstream.Compass.Webserver.UI.Pages;
using System.Web;
using Autodesk.Productstream.Compass.Threading;
namespace Autodesk.Productstream.Compass.Webserver.Application {
    public sealed class WebUserApplication : WebElement, IWebInternalApplication {
        #region Constants
        /// <summary>
        /// GetConfiguration maps this exact string to CONFIGTYPE.VIEW_TYPE.
        /// </summary>
        public const string ViewDefinitionText = "VIEW_DEFINITION";
        /// <summary>
        /// initialize compares each exported type's full name to this string, and the type that
        /// matches is stored in MenuElementType.
        /// </summary>
        private const string _menuElementName =
            "Autodesk.Productstream.Compass.Webserver.Application.ControlElement";
        #endregion
        #region Creation control
        /// <summary>
        /// OnDispose clears this and sets it to null, so reading ObjectCollection after disposal
        /// returns null.
        /// </summary>
        private HybridDictionary _objectCollection = new HybridDictionary();
        public HybridDictionary ObjectCollection => _objectCollection;
        private object _lastThreadAnswer;
        /// <summary>
        /// When an Exception was stored as the answer, every read rethrows it wrapped in a
        /// TargetInvocationException. That includes the read made by WriteAttributesTo.
        /// </summary>
        public object LastThreadAnswer {
            get {
                if (_lastThreadAnswer is Exception exception) {
                    throw new TargetInvocationException(exception);
                }

                return _lastThreadAnswer;
            }
            set { _lastThreadAnswer = value; }
        }

        public string Title = string.Empty;
        public RenderablePage LastThreadPage;
        /// <summary>
        /// isElementAllowedByModalStack only checks the top of this stack.
        /// </summary>
        public Stack<WebElement> ModalWebElements = new Stack<WebElement>();

        /// <summary>
        /// Entries are kept in creation order, newest last. The members of this class lock this
        /// object around every multi-step access.
        /// </summary>
        private ThreadCollection threadCollection = new ThreadCollection();

        /// <summary>
        /// Under the lock, this picks the newest Suspended entry and records the answer and page
        /// for the resumed code. It also replaces the entry's CreateElement with the page's
        /// element. It throws InvalidOperationException when the list is empty or holds no
        /// Suspended entry. InteropCaller.Resume is called only after the lock is released.
        /// </summary>
        public void ThreadResume(object answer, RenderablePage currentPage) {
            if (threadCollection == null) {
                return;
            }
            ThreadInfo info = null;
            lock (threadCollection) {
                if (threadCollection.Count == 0) {
                    throw new InvalidOperationException(
                        "Attemted to resume thread (e.g. for modal window) although no threads are present");
                }
                info = threadCollection.GetLastToResume();
                if (info == null) {
                    throw new InvalidOperationException(
                        "Attemted to resume thread (e.g. for modal window) although no threads can be resumed");
                }
                LastThreadAnswer = answer;
                LastThreadPage = currentPage;
                info.CreateElement = currentPage.WebElement;
            }
            InteropCaller.Resume(this, info);
        }

        /// <summary>
        /// Keys are GuiIDs, compared case-sensitively by the default comparer. The map is filled by
        /// registerViewComponent, and a later type registered under the same key replaces the
        /// earlier one.
        /// </summary>
        public Dictionary<string, Type> ViewComponents = new Dictionary<string, Type>();

        /// <summary>
        /// Keys are dialog type simple names, compared case-insensitively. Two dialogs whose names
        /// differ only in case collide in initialize, and the first one registered is kept.
        /// </summary>
        public Dictionary<string, Type> DialogComponents =
            new Dictionary<string, Type>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Reads a public static field named GuiID, including one inherited from a base class
        /// through FlattenHierarchy, and returns null when no such field exists. A field of another
        /// type fails the cast. initialize's outer catch then logs the failure and skips the rest
        /// of that assembly's types.
        /// </summary>
        private string getGuiID(Type view) {
            FieldInfo field = view.GetField(
                "GuiID",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            if (field == null) {
                    return null;
            }
            return (string)field.GetValue(null);
        }

        /// <summary>
        /// Same lookup as getGuiID, for a public static string[] field named GuiIDs.
        /// </summary>
        private string[] getGuiIDs(Type view) {
            FieldInfo field = view.GetField(
                "GuiIDs",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            if (field == null) {
                    return null;
            }
            return (string[])field.GetValue(null);
        }

        /// <summary>
        /// The order of these steps matters. The element becomes the document's root before
        /// anything else, and _user is set before Title, because User reads _user. The view
        /// configuration is loaded before initialize, because initialize resolves the root view
        /// through getWebView(string), which reads guiViewComponent.
        /// </summary>
        public WebUserApplication(string rootGuiViewName,
            HttpSessionState session, XmlDocument document, WebUser user)
            : base("WebUserApplication", document) {
            document.AppendChild(this);
            _user = user;
            Title = user.Substitute("$COMPASS_Headline_0");
            User.WebUserApplication = this;
            guiViewComponent = User.GetConfiguration(Compass2000Server.CONFIGTYPE.VIEW_TYPE);
            initialize(rootGuiViewName);
        }
        #endregion

        #region destruct
        ~WebUserApplication() {
            Dispose();
        }
        private WebConfigurationComponent guiViewComponent;

        private WebUser _user;

        public override WebUser User => _user;

        /// <summary>
        /// Collects the topmost elements that need a refresh and does not descend below a flagged
        /// element. For example, with window A not flagged, its child B flagged and B's child C
        /// flagged, the list holds only B.
        /// </summary>
        public IList<WebElement> GetElementsToRefresh() {
            List<WebElement> refreshElements = new List<WebElement>();
            GetElementsToRefresh(refreshElements, Windows);
            return refreshElements;
        }
        /// <summary>
        /// Recursion entry for the window list. Flagged windows are added whole; for the rest, the
        /// search continues in their child nodes.
        /// </summary>
        public void GetElementsToRefresh(List<WebElement> refreshElements,
            List<WindowElement> list) {
            if (list == null) {
                return;
            }
            foreach (WindowElement element in list) {
                if (element.RefreshNeeded) {
                    refreshElements.Add(element);
                } else {
                    GetElementsToRefresh(refreshElements, element.ChildNodes);
                }
            }
        }

        /// <summary>
        /// The foreach casts every child node to WebElement, so a child of any other node type
        /// throws InvalidCastException.
        /// </summary>
        public void GetElementsToRefresh(List<WebElement> refreshElements,
            XmlNodeList list) {
            if (list == null) {
                return;
            }
            foreach (WebElement element in list) {
                if (element.RefreshNeeded) {
                    refreshElements.Add(element);
                } else {
                    GetElementsToRefresh(refreshElements, element.ChildNodes);
                }
            }
        }

        /// <summary>
        /// Returns null when there are no windows, or when the first child is not a
        /// MainWindowElement.
        /// </summary>
        public MainWindowElement MainWindow {
            get {
                List<WindowElement> list = Windows;
                if (list.Count > 0) {
                    return Windows[0] as MainWindowElement;
                }

                return null;
            }
        }

        /// <summary>
        /// Null unless initialize found an exported type with the name in _menuElementName.
        /// </summary>
        public Type MenuElementType;

        /// <summary>
        /// Tears down in a fixed order: abort tracked threads, unlink the user, dispose child
        /// elements, the type factory and the view configuration, clear the collections, and
        /// finally raise DisposeEvent. Handlers therefore run after User has become null and the
        /// collections are gone.
        /// </summary>
        protected override void OnDispose() {
            bool hadActiveThreads = threadCollection.Count != 0;
            if (hadActiveThreads) {
                GlobalFunctions.logError(User, "Killing still active threads...");
            }
            // A ThreadStateException from one entry is logged, and the loop goes on with the next
            // entry.
            for (int n = 0; n < threadCollection.Count; n++) {
                try {
                    threadCollection[n].AbortThread();
                } catch (ThreadStateException ex) {
                    GlobalFunctions.logError(User, "Thread stack corrupted", ex);
                }
            }
            if (hadActiveThreads) {
                GlobalFunctions.logError(User, "All still active threads killed.");
            }
            // From here on, User returns null.
            _user.WebUserApplication = null;
            _user = null;
            // Enumerates this element's child nodes. Any exception from one element is swallowed
            // so the remaining elements are still disposed.
            foreach (WebElement element in this) {
                try {
                    if (element != null) {
                        lock (element) {
                            element.Dispose();
                        }
                    }
                } catch (Exception) {
                }
            }

            if (_typeFactory != null) {
                lock (_typeFactory) {
                    _typeFactory.Dispose();
                }
            }

            guiViewComponent.Dispose();
            guiViewComponent = null;

            _objectCollection.Clear();
            _objectCollection = null;
            LastThreadPage = null;
            ModalWebElements.Clear();
            ModalWebElements = null;
            _tracer = null;
            ViewComponents.Clear();
            ViewComponents = null;
            {
                // The handler list is dropped right after the event is raised.
                EventHandler h = (EventHandler)Events["Dispose"];
                h?.Invoke(this, EventArgs.Empty);
                _events = null;
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Created on first use by the Events property.
        /// </summary>
        private EventHandlerList _events;

        private EventHandlerList Events {
            get {
                if (_events == null) {
                    _events = new EventHandlerList();
                }
                return _events;
            }
        }
        /// <summary>
        /// Handlers are stored under the key "Dispose" and invoked once at the end of OnDispose.
        /// </summary>
        public event EventHandler DisposeEvent {
            add => Events.AddHandler("Dispose", value);
            remove => Events.RemoveHandler("Dispose", value);
        }
        #endregion

        /// <summary>
        /// Each call builds a fresh list, so callers can change it without touching the tree. Each
        /// child node is cast to WindowElement, so a child of another type throws
        /// InvalidCastException.
        /// </summary>
        public List<WindowElement> Windows {
            get {
                List<WindowElement> list =
                    new List<WindowElement>(ChildNodes.Count);
                foreach (WindowElement window in ChildNodes) {
                    list.Add(window);
                }
                return list;
            }
        }

        /// <summary>
        /// Runs on the worker thread. It marks the newest Running entry as Suspended, sets
        /// PausedSignal, and blocks until ResumeSignal is set, which ThreadInfo.ResumeThread does.
        /// It then resets the signal so the next pause blocks again. It expects at least one
        /// Running entry to exist.
        /// </summary>
        public void WaitForModalResume() {
            ThreadInfo info = null;
            lock (threadCollection) {
                info = threadCollection.GetLastToPause();
            }
            info.PauseThread();
            info.ResumeSignal.WaitOne();
            info.ResumeSignal.Reset();
        }

        /// <summary>
        /// Creates an unstarted thread that takes the user's culture when one is set, and pushes
        /// its entry as the newest. It refuses, with InvalidOperationException, when the caller is
        /// the newest tracked thread and the element's window has a CreatingElement other than that
        /// entry's CreateElement. The caller must still call StartThread.
        /// </summary>
        public ThreadInfo CreateThreadInfo(WebElement createdElement,
            ThreadStart startMethod) {
            ThreadInfo newInfo;
            lock (threadCollection) {
                if (threadCollection.Count != 0) {
                    ThreadInfo lastThreadInfo = GetLastThread();
                    if (lastThreadInfo.IsThread(Thread.CurrentThread) &&
                        createdElement.Window.CreatingElement !=
                        lastThreadInfo.CreateElement) {
                        throw new InvalidOperationException(
                            "Cannot execute multiple functions parallel");
                    }
                }
                Thread thread = new Thread(startMethod);
                
                if (User.Culture != null) {
                    thread.CurrentCulture = User.Culture;
                }
                // The three events start unsignaled and are passed in resume, finished, paused
                // order to match the ThreadInfo constructor.
                ThreadInfo info = new ThreadInfo(
                    thread,
                    new ManualResetEvent(false),
                    new ManualResetEvent(false),
                    new ManualResetEvent(false),
                    createdElement);
                threadCollection.Push(info);
                newInfo = info;
            }
            return newInfo;
        }

        /// <summary>
        /// Takes the threadCollection lock that the other members use, so no scan sees the list
        /// shrink.
        /// </summary>
        public void DeleteThread(ThreadInfo info) {
            // Called from ThreadInfo.finishThread. Removing an entry that is not in the list does
            // nothing.
            lock (threadCollection) {
                threadCollection.Remove(info);
            }
        }

        /// <summary>
        /// The list must not be empty. With no entries, the index is -1 and the indexer throws
        /// ArgumentOutOfRangeException; CreateThreadInfo checks Count before calling this.
        /// </summary>
        public ThreadInfo GetLastThread() {
            ThreadInfo info;
            lock (threadCollection) {
                info = threadCollection[threadCollection.Count - 1];
            }
            return info;    
        }

        /// <summary>
        /// Searches from newest to oldest, so the most recent entry for the thread wins. Returns
        /// null when no entry matches.
        /// </summary>
        public ThreadInfo GetThreadInfo(Thread compareThread) {
            lock (threadCollection) {
                for (int i = threadCollection.Count - 1; i != -1; i--) {
                    ThreadInfo info = threadCollection[i];
                    if (info.IsThread(compareThread)) {
                        return info;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the newest entry whose tracked state is Stopped, or null when there is none.
        /// </summary>
        public ThreadInfo GetLastFinishedThread() {
            lock (threadCollection) {
                for (int i = threadCollection.Count - 1; i != -1; i--) {
                    ThreadInfo info = threadCollection[i];
                    if (info.ThreadState == ThreadState.Stopped) {
                        return info;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A null element, or an empty modal stack, is always allowed. Otherwise the element must
        /// lie in the subtree of the top modal element, matched by StructureId. A null top entry
        /// blocks every element. If Peek finds the stack empty, the element is allowed.
        /// </summary>
        public bool isElementAllowedByModalStack(WebElement webElement) {
            if (webElement == null) {
                return true;
            }
            WebElement currentModalItem = null;
            try {
                if (ModalWebElements.Count > 0) {
                    currentModalItem = ModalWebElements.Peek();
                } else {
                    return true;
                }
            } catch (InvalidOperationException) {
                return true;
            }
            if (currentModalItem == null) {
                return false;
            }
            return currentModalItem.IsDescendantOrSelf(webElement.StructureId);
        }

        /// <summary>
        /// Looks up the component's GUID (empty string if absent) in ViewComponents and needs a
        /// constructor taking (WebConfigurationComponent, WebUser). With no component, the result
        /// is FallbackView(User); with no matching type or constructor, it is
        /// FallbackView(component, User). ConstructorInfo.Invoke wraps exceptions thrown by the
        /// constructor in TargetInvocationException, so only COMExceptions raised outside that call
        /// reach the log-and-rethrow handler.
        /// </summary>
        public WebView getWebView(WebConfigurationComponent component) {
            ConstructorInfo info = null;
            try {
                if (component != null) {
                    string GUID = GlobalFunctions.TryGetString(component, "GUID", string.Empty);
                    Type viewType = null;
                    if (ViewComponents.ContainsKey(GUID)) {
                        viewType = ViewComponents[GUID];
                    }
                    if (viewType != null) {
                        info = viewType.GetConstructor(new Type[] {
                        typeof(WebConfigurationComponent), typeof(WebUser)
                    });
                    }
                }
                if (info == null) {
                    if (component == null) {
                        return
                            new FallbackView(User);
                    }
                    return
                        new FallbackView(component, User);
                }
                return (WebView)info.Invoke(new object[] { component, User });
            } catch (COMException ex) {
                GlobalFunctions.logError(User,
                    string.Format("FAILED to load gui view due to {0} - {1}:\n{2}",
                        ex.ErrorCode,
                        ex.Message,
                        ex.StackTrace),
                    4);
                throw;
            }
        }

        #region Tracer
        private TraceFactory _tracer;

        /// <summary>
        /// Created on first use and dropped on dispose. A later read after disposal creates a new
        /// factory.
        /// </summary>
        public TraceFactory Tracer {
            get {
                if (_tracer == null) {
                    _tracer = new TraceFactory(this);
                }
                return _tracer;
            }
        }

        /// <summary>
        /// Pairs a thread with three ManualResetEvents and keeps its own ThreadState value, set by
        /// the methods below rather than read from the thread. The usual sequence is Unstarted,
        /// then Running after StartThread, Suspended after PauseThread, Running again after
        /// ResumeThread, and finally Stopped after Dispose, or Aborted after AbortThread.
        /// </summary>
        public sealed class ThreadInfo : IDisposable {
            #region Fields
            private WebUserApplication _application;
            private ManualResetEvent _resumeSignal;
            private ManualResetEvent _finishedSignal;
            private ManualResetEvent _pausedSignal;
            private Thread _thread;
            /// <summary>
            /// Set at creation and overwritten by WebUserApplication.ThreadResume with the current
            /// page's element.
            /// </summary>
            public WebElement CreateElement;
            private ThreadState _threadState;
            #endregion
            #region Constructor
            public ThreadInfo(
                Thread thread,
                ManualResetEvent signal,
                ManualResetEvent finishedSignal,
                ManualResetEvent pausedSignal, WebElement createElement) {
                _resumeSignal = signal;
                _finishedSignal = finishedSignal;
                _pausedSignal = pausedSignal;
                _thread = thread;
                CreateElement = createElement;
                // The creating element must be non-null, and its Application must be set, because
                // finishThread removes the entry through it.
                _application = createElement.Application;
                _threadState = thread.ThreadState;
            }
            #endregion
            #region Name
            public string Name {
                get => _thread.Name;
                set => _thread.Name = value;
            }
            #endregion
            #region ResumeSignal
            public ManualResetEvent ResumeSignal => _resumeSignal;
            #endregion
            #region Thread
            /// <summary>
            /// Marks the entry Stopped, removes it from the application's list, and only then sets
            /// FinishedSignal.
            /// </summary>
            private void finishThread() {
                _threadState = ThreadState.Stopped;
                _application.DeleteThread(this);
                FinishedSignal.Set();
            }

            /// <summary>
            /// The state becomes Running before the signal is set, so once the waiting thread
            /// wakes, GetLastToPause can find it again.
            /// </summary>
            public void ResumeThread() {
                _threadState = ThreadState.Running;
                ResumeSignal.Set();
            }

            public void StartThread() {
                _threadState = ThreadState.Running;
                _thread.Start();
            }

            public void AbortThread() {
                _threadState = ThreadState.Aborted;
                _thread.Abort();
            }

            /// <summary>
            /// The state becomes Suspended before PausedSignal is set, so anyone woken by the
            /// signal already finds this entry through GetLastToResume.
            /// </summary>
            public void PauseThread() {
                _threadState = ThreadState.Suspended;
                PausedSignal.Set();
            }

            public bool IsThread(Thread compareThread) {
                return _thread == compareThread;
            }
            #endregion
            #region FinishedSignal
            public ManualResetEvent FinishedSignal => _finishedSignal;
            #endregion
            #region PausedSignal
            public ManualResetEvent PausedSignal => _pausedSignal;
            #endregion
            #region ThreadState
            public ThreadState ThreadState => _threadState;
            #endregion
            #region IDisposable Members
            /// <summary>
            /// Finishes the entry first and then closes the three events. After this, waiting on
            /// any of them throws ObjectDisposedException.
            /// </summary>
            public void Dispose() {
                finishThread();
                ResumeSignal.Close();
                FinishedSignal.Close();
                PausedSignal.Close();
            }
            #endregion
        }

        /// <summary>
        /// Behaves like a stack over a synchronized ArrayList, with the newest entry at the end.
        /// Single calls are atomic, but scans that take several steps rely on the outer lock that
        /// WebUserApplication takes on this object.
        /// </summary>
        public sealed class ThreadCollection : ICollection, ICloneable {
            #region InternalCollection
            private ArrayList _collection;

            /// <summary>
            /// Created on first access.
            /// </summary>
            private ArrayList internalCollection {
                get {
                    if (_collection == null) {
                        _collection = ArrayList.Synchronized(new ArrayList());
                    }
                    return _collection;
                }
            }
            #endregion
            #region ICollection Members
            public bool IsSynchronized => internalCollection.IsSynchronized;

            public void CopyTo(Array array, int index) {
                internalCollection.CopyTo(array, index);
            }

            public int Count => internalCollection.Count;

            /// <summary>
            /// This returns the synchronized ArrayList, which is not the object that
            /// WebUserApplication locks.
            /// </summary>
            public object SyncRoot => internalCollection;

            #endregion
            #region IEnumerable Members
            public IEnumerator GetEnumerator() {
                return internalCollection.GetEnumerator();
            }
            #endregion
            #region ICloneable Members
            /// <summary>
            /// Returns a shallow ArrayList copy, not a ThreadCollection.
            /// </summary>
            public object Clone() {
                return internalCollection.Clone();
            }
            #endregion

            public bool Contains(ThreadInfo info) {
                return internalCollection.Contains(info);
            }

            public ThreadInfo this[int index] {
                get => (ThreadInfo)internalCollection[index];
                set => internalCollection[index] = value;
            }

            public ThreadInfo GetLastToPause() {
                return GetLast(ThreadState.Running);
            }

            /// <summary>
            /// Linear scan from newest to oldest that returns the first entry in the given state,
            /// or null when none matches.
            /// </summary>
            private ThreadInfo GetLast(ThreadState state) {
                for (int i = internalCollection.Count - 1; i != -1; i--) {
                    ThreadInfo info = (ThreadInfo)internalCollection[i];
                    if (info.ThreadState == state) {
                        return info;
                    }
                }
                return null;
            }

            public ThreadInfo GetLastToResume() {
                return GetLast(ThreadState.Suspended);
            }

            /// <summary>
            /// On an empty collection, the index is -1 and ArgumentOutOfRangeException is thrown.
            /// </summary>
            public ThreadInfo Pop() {
                ThreadInfo info = (ThreadInfo)internalCollection[Count - 1];
                internalCollection.RemoveAt(Count - 1);
                return info;
            }

            public void Push(ThreadInfo info) {
                internalCollection.Add(info);
            }

            public void Remove(ThreadInfo info) {
                internalCollection.Remove(info);
            }
        }

        #endregion

        #region MethodStack
        /// <summary>
        /// Last-in-first-out store of VoidMethod delegates. Peek and Pop on an empty stack throw
        /// InvalidOperationException.
        /// </summary>
        public class MethodStack {
            private Stack<VoidMethod> _stack = new Stack<VoidMethod>();

            public int Count => _stack.Count;

            public void Push(VoidMethod method) {
                _stack.Push(method);
            }

            public VoidMethod Peek() {
                return _stack.Peek();
            }

            public VoidMethod Pop() {
                return _stack.Pop();
            }
        }
        #region Tracers
        /// <summary>
        /// Writes its message once, at construction. Subclasses decide whether anything is written
        /// later.
        /// </summary>
        private abstract class BaseTracer : ITracer {
            #region Fields
            protected TraceContext context;
            protected string category;
            private int _traceId;
            #endregion

            protected BaseTracer(int traceId, string traceCategory,
                string traceMessage, TraceContext traceContext) {
                context = traceContext;
                category = traceCategory;
                _traceId = traceId;

                // The stack trace is appended only when the TraceStackPermission demand succeeds.
                // A SecurityException is swallowed, and the message is written without it.
                TraceStackPermission perm = new TraceStackPermission();
                try {
                    perm.Demand();
                    traceMessage = traceMessage + "\n" + Utils.getStackTrace(10, 3);
                } catch (SecurityException) {
                }
                Write(traceMessage);
            }

            /// <summary>
            /// The "trace.default" app setting is read through Utils.validateBoolValue, with true
            /// as the second argument. When that yields true, the message goes to the request's
            /// TraceContext if there is one and never to the file. Otherwise it is appended to
            /// trace.txt, but only when a context exists and is enabled. A null context writes
            /// nothing either way.
            /// </summary>
            protected void Write(string message) {
                bool writeToTraceWindow = Utils.validateBoolValue(
                    ConfigurationManager.AppSettings["trace.default"], true);
                if (writeToTraceWindow) {
                    if (context != null) {
                        context.Write(category, message);
                    }
                    return;
                }
                if (context == null || !context.IsEnabled) {
                    return;
                }


                WriterLock aWriteLock = null;
                StreamWriter writer = null;
                try {
                    // The lock is one static ReaderWriterLock shared by every tracer in the
                    // process. The finally block closes the file and releases the lock even if the
                    // write fails.
                    aWriteLock = Utils.getWriterLock(writeLock);
                    writer = File.AppendText("trace.txt");
                    // Each line holds the weekday, month, day, time and year, then the trace id,
                    // category and message.
                    writer.WriteLine("{0}: {1} Category: {2} Message: {3}",
                            DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy"),
                            _traceId,
                            category,
                            message);
                } finally {
                    if (writer != null) {
                        writer.Close();
                    }
                    Utils.removeWriterLock(aWriteLock);

                }
            }

            public virtual void Dispose() { }

            private static ReaderWriterLock writeLock = new ReaderWriterLock();



        }

        /// <summary>
        /// Writes a single message. Its Dispose does nothing.
        /// </summary>
        private sealed class MessageTracer : BaseTracer {

            public MessageTracer(int traceId, string category, string name,
                TraceContext context)
                : base(traceId, category, name, context) { }
        }

        /// <summary>
        /// Writes "Begin name" when created and "End name - took X" on the first Dispose. If the
        /// tracer is never disposed, the finalizer writes the end line with "by GarbageCollector"
        /// instead.
        /// </summary>
        private sealed class BeginEndTracer : BaseTracer {

            #region Fields
            private string _name;
            /// <summary>
            /// Field initializers run before the base constructor, so the measured time includes
            /// writing the begin line.
            /// </summary>
            private DateTime _beginTime = DateTime.Now;
            private bool _isDisposed;
            #endregion
            public BeginEndTracer(int traceId, string category, string name,
                 TraceContext context)
                : base(traceId, category, "Begin " + name, context) {
                _name = name;
            }

            #region GarbageCollector
            ~BeginEndTracer() {
                Dispose("by GarbageCollector");
            }
            #endregion

            /// <summary>
            /// Durations over one second are shown in seconds and the rest in milliseconds. For
            /// example, 1.5 seconds gives "1.5s" and 0.25 seconds gives "250ms". Exactly one second
            /// is not over the limit and shows as "1000ms".
            /// </summary>
            private string TakenTime {
                get {
                    TimeSpan span = DateTime.Now.Subtract(_beginTime);
                    string retValue = string.Empty;
                    if (span.TotalSeconds > 1) {
                        retValue += span.TotalSeconds + "s";
                    } else {
                        retValue += span.TotalMilliseconds + "ms";
                    }
                    return retValue;
                }
            }
            /// <summary>
            /// Suppressing finalization keeps the finalizer from writing a second end line. The
            /// _isDisposed flag also guards against that.
            /// </summary>
            public override void Dispose() {
                Dispose(string.Empty);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Writes the end line at most once, whichever of Dispose or the finalizer runs first.
            /// </summary>
            private void Dispose(string text) {
                if (_isDisposed) {
                    return;
                }
                _isDisposed = true;
                Write(string.Format("End   {0} {1} - took {2}",
                    _name, text, TakenTime));
            }
        }

        public sealed class TraceFactory {
            private WebUserApplication _application;

            public TraceFactory(WebUserApplication application) {
                _application = application;
            }
            /// <summary>
            /// One static counter shared by all factories. It is read before it is incremented, so
            /// the first id is 0.
            /// </summary>
            private static int traceId = 0;
            private int NextTraceId {
                get {
                    try {
                        return traceId++;
                    } catch (Exception) {
                        return traceId = 0;
                    }
                }
            }

            public ITracer BeginTrace(string category, string message, TraceContext context) {
                return new BeginEndTracer(NextTraceId, category, message, context);
            }

            /// <summary>
            /// Uses the current request's Trace. Outside a request the context is null, and
            /// BaseTracer.Write then writes nothing.
            /// </summary>
            public ITracer BeginTrace(string category, string message) {
                HttpContext c = HttpContext.Current;
                TraceContext t = null;
                if (c != null) {
                    t = c.Trace;
                }
                return BeginTrace(category, message, t);
            }

            public ITracer Trace(string category, string message, TraceContext context) {
                return new MessageTracer(NextTraceId, category, message, context);
            }

            /// <summary>
            /// Same context lookup as BeginTrace, for a single message.
            /// </summary>
            public ITracer Trace(string category, string message) {
                HttpContext c = HttpContext.Current;
                TraceContext t = null;
                if (c != null) {
                    t = c.Trace;
                }
                return Trace(category, message, t);
            }
        }
        #endregion
        #endregion

        #region Initialization
        /// <summary>
        /// Builds a map of cmp*.dll names in the top level of the private search path and marks the
        /// ones already loaded. It loads the rest by simple name, then scans the exported types of
        /// every assembly for the menu type, views and dialogs, and finally resolves the root view.
        /// </summary>
        private void initialize(string rootGuiViewName) {
            AppDomain current = System.AppDomain.CurrentDomain;
            string[] cmpdlls = Directory.GetFiles(current.RelativeSearchPath, "cmp*.dll",
                SearchOption.TopDirectoryOnly);
            Dictionary<string, bool> bcompassassemblies =
                new Dictionary<string, bool>(cmpdlls.Length);
            foreach (string dll in cmpdlls) {
                bcompassassemblies.Add(Path.GetFileNameWithoutExtension(dll), false);
            }

            Assembly[] assemblies = current.GetAssemblies();
            foreach (Assembly ass in assemblies) {
                string assemblyname = ass.GetName().Name;
                bool value;
                // Files are matched to loaded assemblies by simple name against the file name
                // without its extension. The !value test leaves entries that are already marked
                // unchanged.
                if (bcompassassemblies.TryGetValue(assemblyname, out value) &&
                   !value) {
                    bcompassassemblies[assemblyname] = true;
                }
            }

            // The list holds every loaded assembly, not only the cmp ones, followed by those
            // loaded here.
            List<Assembly> list = new List<Assembly>(assemblies.Length + bcompassassemblies.Count);
            list.AddRange(assemblies);
            foreach (KeyValuePair<string, bool> queueassembly in bcompassassemblies) {
                if (!queueassembly.Value) {
                    AssemblyName name = new AssemblyName();
                    name.Name = queueassembly.Key;
                    // Loads by simple name only. A file that does not load is logged and left
                    // out.
                    try {
                        list.Add(current.Load(name));
                    } catch (Exception e) {
                        GlobalFunctions.logError(User, "Unable to load assembly " + name.Name, e);
                    }
                }
            }

            foreach (Assembly assembly in list) {
                try {
                    Type[] types = null;
                    try {
                        // Dynamic assemblies throw NotSupportedException from GetExportedTypes.
                        // They are treated as having no types.
                        types = assembly.GetExportedTypes();
                    } catch (NotSupportedException) {
                        types = new Type[0];
                    }
                    foreach (Type type in types) {
                        // The menu name is checked first, so a type with that name is never also
                        // registered as a view or dialog.
                        if (type.FullName == _menuElementName) {
                            MenuElementType = type;
                        } else if (type.IsSubclassOf(typeof(WebView))) {
                            string guiId = getGuiID(type);
                            if (guiId != null && guiId.Length > 0) {
                                registerViewComponent(guiId, type);
                            }
                            string[] guiIds = getGuiIDs(type);
                            if (guiIds != null) {
                                foreach (string type_guiId in guiIds) {
                                    registerViewComponent(type_guiId, type);
                                }
                            }
                        } else if (type.IsSubclassOf(typeof(UI.Dialog.Dialog))) {
                            try {
                                DialogComponents.Add(type.Name, type);
                            } catch (ArgumentException e) {
                                GlobalFunctions.logError(User, "Unhandled Exception", e);
                            }
                        }
                    }
                } catch (FileNotFoundException) {
                } catch (Exception e) {
                    GlobalFunctions.logError(User, "Unable to load assembly " +
                        assembly.FullName, e);
                }
            }
            WebView rootView = null;
            // Fallback chain for the root view: the requested name, then WEBROOTVIEW, then
            // ROOTVIEW. The rethrow when the requested name already is WEBROOTVIEW sends it
            // straight to ROOTVIEW.
            // getWebView gives a FallbackView for a view it cannot read, which counts as missing.
            try {
                rootView = getWebView(rootGuiViewName);
                if (rootView is FallbackView) {
                    throw new ConfigurationErrorsException("Gui view " + rootGuiViewName + " not found");
                }
            } catch (ConfigurationErrorsException) {
                try {
                    if (string.Compare(rootGuiViewName, "WEBROOTVIEW", true) == 0) {
                        throw;
                    }
                    rootView = getWebView("WEBROOTVIEW");
                    if (rootView is FallbackView) {
                        throw new ConfigurationErrorsException("Gui view WEBROOTVIEW not found");
                    }
                }
                catch (ConfigurationErrorsException) {
                    // getWebView(string) catches every exception and returns a FallbackView, so
                    // this last step cannot throw. A missing ROOTVIEW still leaves a FallbackView
                    // as the root.
                    rootView = getWebView("ROOTVIEW");
                }
            }

            MainWindowPage.create(this, rootView);
        }
        #endregion
        #region Components
        /// <summary>
        /// A later registration replaces an earlier one and logs both type names. The winner
        /// therefore depends on the order of the assembly list.
        /// </summary>
        private void registerViewComponent(string guiId, Type type) {
            Type currentType = null;
            if (ViewComponents.ContainsKey(guiId)) {
                currentType = ViewComponents[guiId];
            }
            if (currentType != null) {
                GlobalFunctions.logError(User, "Reregister of GuiID " + guiId
                    + ". Replaced type " + currentType.FullName + " with " + type.FullName);
            }
            ViewComponents[guiId] = type;
        }
        #endregion

        #region TypeFactory
        private TypeFactory _typeFactory;
        /// <summary>
        /// Created on first use. OnDispose disposes it under a lock on the factory itself.
        /// </summary>
        public TypeFactory Types {
            get {
                if (_typeFactory == null) {
                    _typeFactory = new TypeFactory(this);
                }
                return _typeFactory;
            }
        }
        #endregion

        public XmlAttribute CreateAttribute(string name) {
            return OwnerDocument.CreateAttribute(name);
        }

        /// <summary>
        /// Searches the whole document for the first element, in document order, whose id attribute
        /// equals structureid. Returns null when there is none. The id is placed inside apostrophes
        /// in the XPath, so it must not contain one.
        /// </summary>
        public WebElement getNode(string structureid) {
            return (WebElement)SelectSingleNode(
                "//*[@id='" + structureid + "']");
        }

        /// <summary>
        /// Any failure while fetching or building the named view is logged, and a
        /// FallbackView(User) is returned in its place.
        /// </summary>
        public WebView getWebView(string name) {
            try {
                return getWebView(
                    guiViewComponent.GetChildComponent(
                    name, false));
            } catch (Exception) {
                GlobalFunctions.logError(User, "Gui view " + name
                    + " could not be retrieved");
            }
            return new FallbackView(User);
        }

        /// <summary>
        /// Needs the view's ElementType and a public constructor taking (WebElement, the view's
        /// runtime type). When the view, the type or the constructor is missing, a FallbackElement
        /// is returned, so the result is never null.
        /// </summary>
        public WebElement createWebElement(WebElement parentElement,
            WebView webView) {
            if (webView != null) {
                Type elementType = webView.ElementType;
                if (elementType != null) {
                    ConstructorInfo info =
                        elementType.GetConstructor(new Type[] {
                            typeof(WebElement), webView.GetType()});
                    if (info != null) {
                        return (WebElement)info.Invoke(new object[] {
                        parentElement, webView});
                    }
                }
            }
            return new FallbackElement(parentElement, webView);
        }

        /// <summary>
        /// Returns null when the created element is not a ViewElement.
        /// </summary>
        public ViewElement createViewElement(WebElement parentElement,
            WebView webView) {
            return createWebElement(parentElement, webView) as ViewElement;
        }

        /// <summary>
        /// Adds a LastAnswerOfThread attribute, written as "(null)" when there is no answer. A
        /// stored Exception makes the getter throw, so writing the attributes throws too.
        /// </summary>
        public override void WriteAttributesTo(XmlWriter w) {
            base.WriteAttributesTo(w);
            XmlAttribute attr =
                CreateAttribute("LastAnswerOfThread");
            attr.Value = LastThreadAnswer == null ? "(null)" :
                LastThreadAnswer.ToString();
            attr.WriteTo(w);
        }

        public long windowCounter = 0;

        /// <summary>
        /// Returns the current value and then increments it, so successive reads give 0, 1, 2, and
        /// so on.
        /// </summary>
        public long NextWindowCount {
            get {
                return windowCounter++;
            }
        }

        public WebUser GetUser()
        {
            return null;
        }

        public int get_ImageListSmall(string Name, out int pList)
        {
            pList = 0;
            return 0;
        }

        public int get_ImageListLarge(string Name, out int pList)
        {
            pList = 0;
            return 0;
        }

        public int EmergencyView => 0;

        public WebUser CompassUser => User;

        /// <summary>
        /// Every read throws NotImplementedException.
        /// </summary>
        public IInternalConfiguration Configuration => throw new NotImplementedException(
                    "Configuration not implemented in WebServer Application");

        /// <summary>
        /// Sends the name and message to the error log in "{0} {1}" form. Category is not used.
        /// </summary>
        public void Trace(int Category, string Name, string Msg)
        {
            GlobalFunctions.logError(User, "{0} {1}", Name, Msg);
        }

        /// <summary>
        /// Maps a type string, matched exactly and case-sensitively, to a CONFIGTYPE and asks the
        /// user for that configuration. Unknown strings throw ArgumentException.
        /// </summary>
        public WebConfigurationComponent GetConfiguration(string TypeString)
        {

            CONFIGTYPE type;

            switch (TypeString)
            {
                case ViewDefinitionText:
                    {
                        type = CONFIGTYPE.VIEW_TYPE;
                        break;
                    }
                case "FOLDER":
                    {
                        type = CONFIGTYPE.FOLDER_TYPE;
                        break;
                    }
                case "FOLDER_STRUCTURE":
                    {
                        type = CONFIGTYPE.FOLDER_STRUCTURE;
                        break;
                    }
                case "FILE_TYPE":
                    {
                        type = CONFIGTYPE.FILE_CONFIG_TYPE;
                        break;
                    }
                case "FILE_TYPE_STRUCTURE":
                    {
                        type = CONFIGTYPE.FILE_CONFIG_STRUCTURE;
                        break;
                    }
                case "ENTITY_TYPE":
                    {
                        type = CONFIGTYPE.ENTITY_CONFIG_TYPE;
                        break;
                    }
                case "ENTITY_TYPE_STRUCTURE":
                    {
                        type = CONFIGTYPE.ENTITY_CONFIG_STRUCTURE;
                        break;
                    }
                case "APPLICATION_TYPE":
                    {
                        type = CONFIGTYPE.APPLICATION_TYPE;
                        break;
                    }
                case "APPLICATION_TYPE_STRUCTURE":
                    {
                        type = CONFIGTYPE.APPLICATION_STRUCTURE;
                        break;
                    }
                case "STATUS":
                    {
                        type = CONFIGTYPE.STATUS_TYPE;
                        break;
                    }
                default:
                    {
                        throw new ArgumentException(
                            "Cannot get configuration for type " + TypeString);
                    }
            }

            return CompassUser.GetConfiguration(type);
        }

        /// <summary>
        /// Refreshes every window. A COMException from one window is logged and makes the result
        /// false, but the remaining windows are still refreshed. Other exceptions propagate.
        /// </summary>
        public bool DoRefresh()
        {
            bool returnvalue = true;
            foreach (WindowElement window in Windows)
            {
                try
                {
                    window.DoRefresh();
                }
                catch (COMException e)
                {
                    GlobalFunctions.logError(User, "Returns false in catch-block.",
                        e);
                    returnvalue = false;
                }
            }

            return returnvalue;
        }

        public string Substitute(string InputString)
        {
            return CompassUser.Substitute(InputString);
        }

        public IWebFolder get_Folder(string Name)
        {
            return null;
        }

        /// <summary>
        /// Fixed id for this root element. isElementAllowedByModalStack compares elements by these
        /// ids.
        /// </summary>
        public override string StructureId => "struct";
    }
}
