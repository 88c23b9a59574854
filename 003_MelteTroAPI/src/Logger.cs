/*
 * Appends timestamped, indented lines to a log file found under a \log\ folder near the web
 * application, and every other class here uses it to trace its steps. The default file APILog.log
 * is resolved in the static constructor and again on any later call while it is still unresolved;
 * a name passed by the caller is resolved anew on each call. All state is static and shared by
 * every thread: a lock object per resolved path, a running line number and one indentation level
 * that callers raise and lower. Failures never reach the caller; the line is dropped instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;

namespace MelteTro.API {
    public class Logger {
        /// <summary>
        /// One lock object per resolved path, created on first use and kept for the life of the
        /// process; the empty path gets its own entry too.
        /// </summary>
        private static Dictionary<string, object> _writeLocks = new Dictionary<string, object>();
        /// <summary>
        /// Keyed by resolved path, holding the last UTC time that path was seen without a file.
        /// </summary>
        private static Dictionary<string, DateTime> _writeCheck = new Dictionary<string, DateTime>();
        /// <summary>
        /// Indent width in spaces, shared by all files and threads.
        /// </summary>
        private static int _indent = 0;
        /// <summary>
        /// Sequence number printed in each line, raised only after a line is actually written.
        /// </summary>
        private static int _logID = 1;
        /// <summary>
        /// Stays empty until a request context exists and a log location is found, and an empty
        /// name makes writes do nothing.
        /// </summary>
        private static string _logFilename = string.Empty;
        static Logger() {
            InitializeLogFile();
        }

        private static void InitializeLogFile() {
            _logFilename = InitializeLogFileForName("APILog.log");
        }
        
        private static string InitializeLogFileForName(string fileName)
        {
            string filename = string.Empty;
            // Without a request there is no physical application path, so resolution is postponed
            // by returning the empty string.
            if (HttpContext.Current == null)
            {
                return filename;
            }
            try
            {
                string logFilenameMask = @"\log\" + fileName;
                // First choice is <application root>\log\<fileName>, used only if that file
                // already exists.
                if (System.IO.File.Exists(HttpContext.Current.Request.PhysicalApplicationPath + logFilenameMask))
                {
                    filename = HttpContext.Current.Request.PhysicalApplicationPath + logFilenameMask;
                }
                else
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(HttpContext.Current.Request.PhysicalApplicationPath);
                    string pathPart = dirInfo.FullName;
                    // Unless the application folder is named id (any case), the search root is
                    // four levels up: for C:\r\a\b\c\web that is C:\r. A null Parent near the
                    // drive root throws and ends in the catch below.
                    if (!dirInfo.Name.ToLower().Equals("id"))
                    {
                        pathPart = dirInfo.Parent.Parent.Parent.Parent.FullName;
                    }
                    // Takes the first immediate subfolder of the search root that has a log
                    // folder; the returned path is not checked for the file, so writes skip it
                    // until the file exists.
                    var possibleLogFiles = from a in Directory.GetDirectories(pathPart)
                                           where Directory.Exists(a + @"\log\")
                                           select a;
                    if (possibleLogFiles.Count() > 0)
                    {
                        filename = possibleLogFiles.First() + logFilenameMask;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure leaves filename empty, which turns this call into a no-op.
                ex.ToString();
            }

            return filename;
        }
        
        public static void LogToAPILogFile(string text,
            bool includeStackTrace = false, 
            int indentChange = 0)
        {
            // A null name selects the default log file.
            LogToAPILogFile(text, includeStackTrace, indentChange, null);
        }

        public static void LogToAPILogFile(string text,
            bool includeStackTrace, 
            int indentChange, 
            string fileName)
        {
            string filename = _logFilename;
            // A caller-supplied name is resolved on every call and never cached.
            if (fileName != null)
            {
                filename = InitializeLogFileForName(fileName);
            }
            else
            {
                // Retries default resolution while it is empty, covering a static constructor that
                // ran outside a request.
                if (_logFilename.Equals(string.Empty)) { InitializeLogFile(); }
                filename = _logFilename;
            }

            DateTime lastCheck = DateTime.MinValue;
            lock (_writeCheck)
            {
                if (!_writeCheck.ContainsKey(filename))
                {
                    _writeCheck.Add(filename, DateTime.MinValue);
                }
                else
                {
                    lastCheck = _writeCheck[filename];
                }
            }

            // Only a resolved path with a recorded check time is throttled: such a call within one
            // second of the time its file was found missing returns early.
            if (!filename.Equals(String.Empty) && lastCheck != DateTime.MinValue)
            {
                DateTime dt = DateTime.UtcNow;
                if (dt.Subtract(lastCheck).TotalSeconds < 1)
                {
                    return;
                }
            }
            
            //logging to the log file should only be done by one thread at a time
            object writeLock = null;
            lock (_writeLocks)
            {
                if (_writeLocks.ContainsKey(filename))
                {
                    writeLock = _writeLocks[filename];
                }
                else
                {
                    writeLock = new object();
                    _writeLocks.Add(filename, writeLock);
                }
            }
            
            StreamWriter SW = null;
            // Waits up to 30 seconds for the per-path lock; on timeout the line is dropped
            // silently and the indent is left unchanged.
            if (!Monitor.TryEnter(writeLock, 30000)) return;
            try
            {
                // Negative changes apply before writing, clamped at zero, and positive ones apply
                // after, in finally. Example: at indent 0, a call with +2 writes at 0 and leaves
                // 2; a later call with -2 also writes at 0.
                if (indentChange < 0)
                {
                    Interlocked.Add(ref _indent, indentChange);
                    if (_indent < 0)
                    {
                        _indent = 0;
                    }
                }

                // Only an existing file is appended to; the logger never creates one.
                if ((!string.IsNullOrEmpty(filename) && System.IO.File.Exists(filename)))
                {
                    SW = new StreamWriter(filename, true);
                    
                    int processId = System.Diagnostics.Process.GetCurrentProcess().Id;
                    int appDomainThreadId = System.AppDomain.GetCurrentThreadId();
                    string friendlyName = System.AppDomain.CurrentDomain.FriendlyName;
                    string threadName = System.Threading.Thread.CurrentThread.Name;

                    // Line layout: UTC date and time, milliseconds taken from DateTime.Now, the
                    // line number padded to 4, the process ID and AppDomain.GetCurrentThreadId
                    // value padded to 6, the app domain name, the thread name, then indent spaces
                    // and the text.
                    SW.WriteLine(
                        DateTime.UtcNow.ToString("dd/MM/yyyy HH:mm:ss") + "." + DateTime.Now.Millisecond.ToString() + ": (" +
                        _logID.ToString().PadLeft(4) + "," +
                        processId.ToString().PadLeft(6) + "," +
                        appDomainThreadId.ToString().PadLeft(6) + ", " +
                        friendlyName + ", " +
                        threadName + ") - " +
                        string.Empty.PadRight(_indent) + text);
                    Interlocked.Increment(ref _logID);

                    if (includeStackTrace)
                    {
                        // Zero skips only GetStackTrace's own frame, so the trace starts at this
                        // method.
                        SW.WriteLine(GetStackTrace(0));
                    }

                    SW.Flush();
                }
                else if (!filename.Equals(string.Empty))
                {
                    // Stamps the time the resolved path was found without a file.
                    lock (_writeCheck) { _writeCheck[filename] = DateTime.UtcNow; }
                }
            }
            catch (Exception) { }
            finally
            {
                //release variables, close streams
                if (SW != null) { SW.Close(); }

                // The positive indent is applied even when nothing was written or the write threw.
                if (indentChange > 0)
                {
                    Interlocked.Add(ref _indent, indentChange);
                }
                // Reached only after TryEnter succeeded, so the lock is always held here.
                Monitor.Exit(writeLock);
            }
        }

        /// <summary>
        /// Builds one line per frame as Type.FullName.Method(ParamType, Optional ParamType). It
        /// starts below this method plus topFramesToIgnore more frames and stops after the first
        /// frame whose text starts with System.Web.
        /// </summary>
        public static string GetStackTrace(int topFramesToIgnore) {
            // The true argument requests file and line data, though only method signatures are
            // printed.
            StackTrace stackTrace = new StackTrace(true);
            StringBuilder sb = new StringBuilder("");
            for (int i = 1 + topFramesToIgnore; i < stackTrace.FrameCount; i++)
            {
                StackFrame sf = stackTrace.GetFrame(i);
                MethodBase method = sf.GetMethod();
                StringBuilder sbTmp = new StringBuilder(method.DeclaringType.FullName + "." + method.Name + "(");
                ParameterInfo[] parameters = method.GetParameters();
                foreach (ParameterInfo p in parameters)
                {
                    if (!sbTmp.ToString().EndsWith("(")) { sbTmp = sbTmp.Append(", "); }
                    if (p.IsOptional) { sbTmp = sbTmp.Append("Optional "); }
                    sbTmp = sbTmp.Append(p.ParameterType.Name);
                }
                sbTmp = sbTmp.Append(")");
                sb.Append(sbTmp);
                sb.Append("\r\n");
                // The System.Web frame is included before stopping, which cuts off the rest of the
                // page pipeline.
                if (sbTmp.ToString().StartsWith("System.Web."))
                {
                    break;
                }
            }
            return sb.ToString();
        }
    }
}
