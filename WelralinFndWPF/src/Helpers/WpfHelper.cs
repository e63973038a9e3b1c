using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WelralinFndWPF.Infrastructure;

namespace WelralinFndWPF.Helpers
{
    public static class WpfHelper
    {
        private static EventHandler _requeryHandler;

        /// <summary>
        /// Sets the frame rate WPF animations run at by default.
        /// </summary>
        public static void SetDesiredFrameRate(int frameRate)
        {
            Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = frameRate });
        }

        /// <summary>
        /// Passes WPF's requery (focus, input, ...) on to the RelayCommands, so bound controls
        /// ask CanExecute again. The handler is kept here because CommandManager holds it weakly.
        /// </summary>
        public static void HookCommandRequery()
        {
            if (_requeryHandler != null) return;
            _requeryHandler = (s, e) => CommandRequery.Raise();
            CommandManager.RequerySuggested += _requeryHandler;
        }
    }
}
