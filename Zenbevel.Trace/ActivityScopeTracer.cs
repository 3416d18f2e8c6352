/*
 * Marks a traced activity for the lifetime of a using block. The constructor records the ambient
 * correlation activity ID as the parent, creates a new ID and starts the activity; Dispose stops
 * it and puts the parent ID back. Start and stop each write Start/Stop events to the given
 * TraceSource, transfer events when a parent exists, and an Information record naming the first
 * stack frame outside this class. Because Dispose restores the ID captured at construction, nested
 * scopes must be disposed in reverse order of creation. TRACE is defined so that calls to
 * TraceSource methods, which are conditional on that symbol, stay compiled in.
 */
#define TRACE
using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace Zenbevel.Trace
{
    /// <summary>
    /// An activity scope class . 
    /// </summary>
    /// <example>
    ///  private void btnTest_Click(object sender, RoutedEventArgs e) {
    ///   using (new ActivityScopeTracer(TraceSources.DeployAgent, "Operation")) {
    ///     //some TraceSource.TraceEvent() call()
    ///   }
    ///  }
    /// </example>
    /// <seealso cref="Trace"/>
    /// <seealso cref="TraceTransfer"/>
    public class ActivityScopeTracer : IDisposable
    {
        private TraceSource TraceSource;

        private String ActivityName = String.Empty;
        private Guid ParentActivityID = Guid.Empty;
        private Guid CurrentActivityID = Guid.Empty;

        public ActivityScopeTracer(TraceSource ts, String activityName) {
            TraceSource = ts;
            ActivityName = activityName;

            // Captured before StartActivity overwrites it; Guid.Empty means no activity was
            // active, which suppresses both transfer events.
            ParentActivityID = System.Diagnostics.Trace.CorrelationManager.ActivityId;
            CurrentActivityID = Guid.NewGuid();

            StartActivity();
        }

        public void Dispose() {
            StopActivity();
        }

        internal void StartActivity() {
            if (ParentActivityID != Guid.Empty) {
                // Logged while ActivityId still holds the parent, so the transfer record belongs
                // to the parent and points at the new activity.
                TraceSource.TraceTransfer(0, "Transfer to new activity.", CurrentActivityID);
            }

            // Set before the Start event so that the Start record carries the new activity ID.
            System.Diagnostics.Trace.CorrelationManager.ActivityId = CurrentActivityID;
            TraceSource.TraceEvent(TraceEventType.Start, 0, "{0}", ActivityName);
            TraceScopeLocation("Tracing scope begin");
        }

        internal void StopActivity() {
            // Every record here, including the transfer back, is written while ActivityId is still
            // the current one; the parent is restored only as the last step.
            TraceIfUnhandledExceptionDetected();
            TraceScopeLocation("Tracing scope end");

            TraceSource.TraceEvent(TraceEventType.Stop, 0, "{0}", ActivityName);
            if (ParentActivityID != Guid.Empty) {
                TraceSource.TraceTransfer(0, "Transfer back to parent activity.", ParentActivityID);
            }
            System.Diagnostics.Trace.CorrelationManager.ActivityId = ParentActivityID;
        }

        internal void TraceScopeLocation(String scopeLocationDescription) {
            // The description is empty when the frame has no file information, for example without
            // debug symbols, and then nothing is logged.
            String sl = GetDescription(GetFirstExternalStackFrame()).Trim();
            if (!String.IsNullOrEmpty(sl)) {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "{0}: {1}", scopeLocationDescription, sl);
            }
        }

        internal void TraceIfUnhandledExceptionDetected() {
            // A non-zero code or pointer from Marshal means an exception is currently in flight,
            // so Dispose is probably running during stack unwinding rather than on a normal exit.
            // Mono does not implement these two calls, so no in-flight check is made there.
            Boolean exceptionDetected = Type.GetType("Mono.Runtime") == null && (Marshal.GetExceptionPointers() != IntPtr.Zero || Marshal.GetExceptionCode() != 0);
            if (exceptionDetected) {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "Within activity tracer scope detected any unhandled exception. Possibly it will be catching later.\nStack trace:\n{0}", ExternalStackTraceToString());
            }
        }

        public String ExternalStackTraceToString() {
            StringBuilder sb = new StringBuilder(256);
            List<StackFrame> followingStackFrame = GetExternalStack();
            // Runs from the last frame, the outermost caller, to the first, so the text reads from
            // the entry point down to the innermost call.
            for (Int32 i = followingStackFrame.Count - 1; i > -1; i--) {
                String sfs = GetDescription(followingStackFrame[i]);
                if (!String.IsNullOrEmpty(sfs)) {
                    sb.Append(sfs);
                }
            }
            return sb.ToString();
        }

        private StackFrame GetFirstExternalStackFrame() {
            // Only the declaring type of this method is used: frames whose method belongs to the
            // same type are skipped. The first frame returned is the innermost caller outside this
            // class.
            MethodBase currentMI = MethodBase.GetCurrentMethod();
            StackTrace stackTrace = new StackTrace(true);
            StackFrame[] stackFrames = stackTrace.GetFrames();

            foreach (var stackFrame in stackFrames) {
                if (currentMI.ReflectedType.FullName != stackFrame.GetMethod().ReflectedType.FullName) {
                    return stackFrame;
                }
            }
            return default(StackFrame);
        }

        private List<StackFrame> GetExternalStack() {
            List<StackFrame> result = new List<StackFrame>();
            MethodBase currentMI = MethodBase.GetCurrentMethod();
            StackTrace stackTrace = new StackTrace(true);

            StackFrame[] stackFrames = stackTrace.GetFrames();
            foreach (StackFrame sf in stackFrames) {
                // Unlike GetFirstExternalStackFrame, every frame outside this class is kept, not
                // only the first.
                if (currentMI.ReflectedType.FullName != sf.GetMethod().ReflectedType.FullName) {
                    result.Add(sf);
                }
            }
            return result;
        }

        private String GetDescription(StackFrame stackFrame) {
            StringBuilder sb = new StringBuilder(256);
            // A frame yields a file name only when symbols are available, because the StackTrace
            // was built with file info requested; otherwise an empty string is returned.
            String fileName = stackFrame.GetFileName();
            if (!String.IsNullOrEmpty(fileName)) {
                MethodBase methodInfo = stackFrame.GetMethod();
                sb.AppendLine(String.Format("[{0}] {1}:{2} {3}.{4}(...)", methodInfo.Module.Name, fileName,
                    stackFrame.GetFileLineNumber(),
                    methodInfo.ReflectedType.FullName,
                    methodInfo.Name
                ));
            }
            return sb.ToString();
        }
    }
}
