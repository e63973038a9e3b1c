using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace Welralin.Fnd.Base
{
    /// <summary>Runs a block in the en-US culture (the Office object model's) and restores the thread's cultures.</summary>
    public sealed class WelralinSwitchCulture : IDisposable
    {
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;

        /// <summary>The culture the thread had before the switch.</summary>
        public CultureInfo CurrentCulture => _culture;

        public WelralinSwitchCulture() : this("en-US") { }

        public WelralinSwitchCulture(string culture)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(culture);
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
        }
    }

    /// <summary>Shows the application-wide wait cursor for a block (the AppStarting cursor when asked).</summary>
    public sealed class WelralinSwitchGlobalCursor : IDisposable
    {
        private readonly Cursor _previous = Cursor.Current;

        public WelralinSwitchGlobalCursor() : this(false) { }

        public WelralinSwitchGlobalCursor(bool appStarting)
        {
            Cursor.Current = appStarting ? Cursors.AppStarting : Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = _previous;
        }
    }

    /// <summary>Shows the wait cursor over one control for a block.</summary>
    public sealed class WelralinSwitchCursor<T> : IDisposable where T : Control
    {
        private readonly T _control;
        private readonly Cursor _previous;

        public WelralinSwitchCursor(T control)
        {
            _control = control;
            _previous = control.Cursor;
            control.Cursor = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            if (!_control.IsDisposed)
                _control.Cursor = _previous;
        }
    }
}
