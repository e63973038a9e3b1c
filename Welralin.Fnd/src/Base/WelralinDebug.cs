/*
 * A process-wide trace log, created lazily as one instance that reads its level and file from the
 * current user's settings. Each write overload ends in WriteLine(message, status). That method
 * filters by level, keeps a capped in-memory list, appends to the file, shows a message box for
 * DISPLAYMESSAGE and mirrors the line into the optional debug window. The list and file writes
 * share one lock, and the window receives text through BeginInvoke, so lines written on other
 * threads are appended on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Welralin.Fnd.Library;

namespace Welralin.Fnd.Base
{
    public class WelralinLogItem
    {
        public DateTime Time { get; set; }
        public WELRALINTraceStatus Status { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The framework's trace log, also usable as a TraceListener. Messages at or below the trace level
    /// (setting Debug\TraceLevel, default Warning) are kept in LogItems and appended to the log file.
    /// </summary>
    public class WelralinDebug : TraceListener
    {
        /// <summary>
        /// When the 1001st item is added the oldest is removed, so at most the newest 1000 stay in
        /// memory.
        /// </summary>
        private const int MaxItems = 1000;
        private static readonly Lazy<WelralinDebug> _instance = new Lazy<WelralinDebug>(() => new WelralinDebug());
        private readonly object _lock = new object();
        private Form _window;
        private TextBox _text;

        public static WelralinDebug Instance => _instance.Value;

        public List<WelralinLogItem> LogItems { get; } = new List<WelralinLogItem>();
        public WELRALINTraceStatus TraceLevel { get; set; } = WELRALINTraceStatus.Warning;
        public string LogFile { get; set; }
        public ADDOMSOType HostType { get; private set; }

        private WelralinDebug()
        {
            Init(false);
        }

        /// <summary>Reads the trace level and log file from the settings; shows the log window when asked.</summary>
        public void Init(bool show)
        {
            // ignoreCase accepts "error" or "WARN". Empty or unknown text leaves the level at
            // Warning, and numeric text also parses.
            if (Enum.TryParse(WelralinRegistry.ReadCurrentUser("Debug", "TraceLevel", string.Empty), true, out WELRALINTraceStatus level))
                TraceLevel = level;
            string file = WelralinRegistry.ReadCurrentUser("Debug", "LogFile", string.Empty);
            // The default is %TEMP%\Welralin\Welralin.log. Its folder is created again on each
            // write.
            LogFile = string.IsNullOrEmpty(file) ? Path.Combine(Path.GetTempPath(), "Welralin", "Welralin.log") : file;
            if (show)
                Show();
        }

        /// <summary>Names the Office host in every line written afterwards.</summary>
        public void Host(ADDOMSOType appType)
        {
            // Only lines written after this call carry the new host. Earlier lines keep the old
            // one.
            HostType = appType;
        }

        public override void Write(string message)
        {
            // Write adds no line break of its own, so each Trace.Write call becomes a separate
            // Info line.
            WriteLine(message, WELRALINTraceStatus.Info);
        }

        public override void WriteLine(string message)
        {
            WriteLine(message, WELRALINTraceStatus.Info);
        }

        public void WriteLine(string format, params object[] args)
        {
            // With no args the text is not passed to string.Format, so braces in a plain message
            // are kept literally.
            WriteLine(args == null || args.Length == 0 ? format : string.Format(format, args), WELRALINTraceStatus.Info);
        }

        // A caller's own status enum (COM callers have one) is taken by its member's name.
        public void WriteLine(string message, Enum status) => WriteLine(message, (WELRALINTraceStatus)Enum.Parse(typeof(WELRALINTraceStatus), status.ToString()));

        public void WriteLine(string message, WELRALINTraceStatus status)
        {
            // A higher value means less severe. At the default Warning, the Info overloads above
            // write nothing.
            if (status > TraceLevel)
                return;
            var item = new WelralinLogItem { Time = DateTime.Now, Status = status, Message = message };
            // HostType and status print as enum names. For aliased values that may be any of the
            // aliases.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", item.Time, HostType, status, message);
            lock (_lock)
            {
                LogItems.Add(item);
                if (LogItems.Count > MaxItems)
                    LogItems.RemoveAt(0);
                try
                {
                    // IO and access errors are swallowed, so a locked or unwritable log file does
                    // not interrupt the caller. The item is still kept in LogItems.
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            // The modal box is shown outside the lock, so other threads can keep logging while it
            // is open.
            if (status == WELRALINTraceStatus.DISPLAYMESSAGE)
                MessageBox.Show(message, "Welralin", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // _text exists only after Show, so without the window nothing is mirrored.
            if (_text != null && !_text.IsDisposed)
                _text.BeginInvoke(new Action(() => _text.AppendText(line + Environment.NewLine)));
        }

        public void ClearItems()
        {
            // Only the in-memory list is emptied. The log file and the window's text stay.
            lock (_lock)
                LogItems.Clear();
        }

        private void Show()
        {
            if (_window == null || _window.IsDisposed)
            {
                // A closed window is disposed, so it is built again and replays LogItems. Replayed
                // lines omit the host, unlike later lines.
                _text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, WordWrap = false };
                _window = new Form { Text = "Welralin Debug", Width = 800, Height = 500 };
                _window.Controls.Add(_text);
                // The lock keeps writers from changing the list while it is enumerated.
                lock (_lock)
                    foreach (var item in LogItems)
                        _text.AppendText(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}: {2}{3}", item.Time, item.Status, item.Message, Environment.NewLine));
            }
            _window.Show();
            _window.Activate();
        }
    }
}
