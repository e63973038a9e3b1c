using Welralin.Fnd.Base;
using JaltaRix.ApplicationAPI;
using WelralinSwitchCulture = Welralin.Fnd.Base.WelralinSwitchCulture;

namespace JaltaRix.Helpers
{
    using Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Extension methods over the document property collection, and over IApplicationApi for
    /// reading the host window.
    /// </summary>
    public static class ClassExtensionHelper
    {
        #region WelralinDocPropertyCol

        /// <summary>
        /// Get the index of the item in the collection. Will search by name of the item and return -1 if not found.
        /// </summary>
        /// <param name="col"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static int IndexOf(this WelralinDocPropertyCol col, WelralinDocProperty item)
        {
            if (col == null || item == null) return -1;

            // This is a linear scan that returns the first match, so later items with the same
            // name are never found.
            for (int i = 0; i < col.Count; i++)
                if (col.Item(i).Name == item.Name)
                    return i;

            return -1;
        }

        /// <summary>
        /// Removes an item from a collection. Will use the name of the item to find the correct item to remove.
        /// </summary>
        /// <param name="col"></param>
        /// <param name="item"></param>
        public static void RemoveItem(this WelralinDocPropertyCol col, WelralinDocProperty item)
        {
            // A null collection or item is ignored. Otherwise only the first item with a matching
            // name is removed.
            if (col == null || item == null) return;

            col.Remove(col.IndexOf(item));
        }
        #endregion

        #region ApplicationApi

        /// <summary>
        /// Returns the CommandBars collection if the implementation of the SolutionApi is generic
        /// </summary>
        /// <param name="api"></param>
        /// <returns></returns>
        public static Microsoft.Office.Core.CommandBars CommandBars(this IApplicationApi api)
        {
            // The branch follows ApplicationType, and api.Application() must be the matching
            // interop Application type or the cast throws.
            switch (api.ApplicationType)
            {
                case ADDOMSOType.ADDOMSOXcel:
                    return ((Microsoft.Office.Interop.Excel.Application)api.Application()).CommandBars;
                case ADDOMSOType.ADDOMSOWord:
                    return ((Microsoft.Office.Interop.Word.Application)api.Application()).CommandBars;
                case ADDOMSOType.ADDOMSOPowerpnt:
                    return ((Microsoft.Office.Interop.PowerPoint.Application)api.Application()).CommandBars;
                case ADDOMSOType.ADDOMSOOutlook:
                    {
                        // Outlook bars and bounds come from the active window, which is either an
                        // Explorer or an Inspector.
                        dynamic oapp = ((Microsoft.Office.Interop.Outlook.Application)(api.Application())).ActiveWindow();
                        if (oapp is Explorer)
                        {
                            Explorer explorer = (Explorer)oapp;
                            return explorer.CommandBars;
                        }
                        else
                        {
                            // Any active window that is not an Explorer is cast to Inspector.
                            Inspector inspector = (Inspector)oapp;
                            return inspector.CommandBars;
                        }
                    }
                // Any other host type gives null, so callers must handle a missing CommandBars
                // collection.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the Top size
        /// </summary>
        /// <param name="api"></param>
        /// <returns></returns>
        public static double Top(this IApplicationApi api)
        {
            // The same dispatch is used for Left, Width and Height. Only the Excel branch runs
            // inside a WelralinSwitchCulture scope, and the using block disposes it after the value
            // is read.
            switch (api.ApplicationType)
            {
                case ADDOMSOType.ADDOMSOXcel:
                    {
                        using (new WelralinSwitchCulture())
                        {
                            // The return sits inside the using block, so the scope is disposed
                            // after the property is read.
                            return ((Microsoft.Office.Interop.Excel.Application)api.Application()).Top;
                        }
                    }

                case ADDOMSOType.ADDOMSOWord:
                    return ((Microsoft.Office.Interop.Word.Application)api.Application()).Top;
                case ADDOMSOType.ADDOMSOPowerpnt:
                    return ((Microsoft.Office.Interop.PowerPoint.Application)api.Application()).Top;
                case ADDOMSOType.ADDOMSOOutlook:
                    {
                        // As in CommandBars, the active Outlook window supplies the value, whether
                        // it is an Explorer or an Inspector.
                        dynamic oapp = ((Microsoft.Office.Interop.Outlook.Application)(api.Application())).ActiveWindow();
                        if (oapp is Explorer)
                        {
                            Explorer explorer = (Explorer)oapp;
                            return explorer.Top;
                        }
                        else
                        {
                            Inspector inspector = (Inspector)oapp;
                            return inspector.Top;
                        }
                    }
                // An unknown host type gives 0.0 rather than throwing, so a zero position cannot
                // be told apart from an unsupported host.
                default:
                    return 0.0;
            }
        }

        /// <summary>
        /// Returns the Left size
        /// </summary>
        /// <param name="api"></param>
        /// <returns></returns>
        public static double Left(this IApplicationApi api)
        {
            switch (api.ApplicationType)
            {
              
                case ADDOMSOType.ADDOMSOXcel:
                    {
                        // The Excel read is wrapped in the same WelralinSwitchCulture scope as Top.
                        using (new WelralinSwitchCulture())
                        {
                            return ((Microsoft.Office.Interop.Excel.Application)api.Application()).Left;
                        }
                    }
                case ADDOMSOType.ADDOMSOWord:
                    return ((Microsoft.Office.Interop.Word.Application)api.Application()).Left;
                case ADDOMSOType.ADDOMSOPowerpnt:
                    return ((Microsoft.Office.Interop.PowerPoint.Application)api.Application()).Left;
                case ADDOMSOType.ADDOMSOOutlook:
                    {
                        dynamic oapp = ((Microsoft.Office.Interop.Outlook.Application)(api.Application())).ActiveWindow();
                        if (oapp is Explorer)
                        {
                            Explorer explorer = (Explorer)oapp;
                            return explorer.Left;
                        }
                        else
                        {
                            Inspector inspector = (Inspector)oapp;
                            return inspector.Left;
                        }
                    }
                default:
                    // An unknown host type gives 0.0.
                    return 0.0;
            }
        }

        /// <summary>
        /// Returns the width size
        /// </summary>
        /// <param name="api"></param>
        /// <returns></returns>
        public static double Width(this IApplicationApi api)
        {
            switch (api.ApplicationType)
            {
               
                case ADDOMSOType.ADDOMSOXcel:
                    {
                        // The Excel read is wrapped in the same WelralinSwitchCulture scope as Top.
                        using (new WelralinSwitchCulture())
                        {
                            return ((Microsoft.Office.Interop.Excel.Application)api.Application()).Width;
                        }
                    }
                case ADDOMSOType.ADDOMSOWord:
                    return ((Microsoft.Office.Interop.Word.Application)api.Application()).Width;
                case ADDOMSOType.ADDOMSOPowerpnt:
                    return ((Microsoft.Office.Interop.PowerPoint.Application)api.Application()).Width;
                case ADDOMSOType.ADDOMSOOutlook:
                    {
                        dynamic oapp = ((Microsoft.Office.Interop.Outlook.Application)(api.Application())).ActiveWindow();
                        if (oapp is Explorer)
                        {
                            Explorer explorer = (Explorer)oapp;
                            return explorer.Width;
                        }
                        else
                        {
                            Inspector inspector = (Inspector)oapp;
                            return inspector.Width;
                        }
                    }
                // An unknown host type gives a width of 0.0.
                default:return 0.0;
            }
        }

        /// <summary>
        /// Returns the height size of the application window
        /// </summary>
        /// <param name="api"></param>
        /// <returns></returns>
        public static double Height(this IApplicationApi api)
        {
            switch (api.ApplicationType)
            {
               
                case ADDOMSOType.ADDOMSOXcel:
                    {
                        // The Excel read is wrapped in the same WelralinSwitchCulture scope as Top.
                        using (new WelralinSwitchCulture())
                        {
                            return ((Microsoft.Office.Interop.Excel.Application)api.Application()).Height;
                        }
                    }
                case ADDOMSOType.ADDOMSOWord:
                    return ((Microsoft.Office.Interop.Word.Application)api.Application()).Height;
                case ADDOMSOType.ADDOMSOPowerpnt:
                    return ((Microsoft.Office.Interop.PowerPoint.Application)api.Application()).Height;
                case ADDOMSOType.ADDOMSOOutlook:
                    {
                        dynamic oapp = ((Microsoft.Office.Interop.Outlook.Application)(api.Application())).ActiveWindow();
                        if (oapp is Explorer)
                        {
                            Explorer explorer = (Explorer)oapp;
                            return explorer.Height;
                        }
                        else
                        {
                            Inspector inspector = (Inspector)oapp;
                            return inspector.Height;
                        }
                    }
                default:
                    // An unknown host type gives a height of 0.0.
                    return 0.0;
            }
        }

        /// <summary>The macro run in the form that names the flag "silent": a silent run shows no error.</summary>
        public static void RunMacro(this IApplicationApi api, string name, bool silent) => api.RunMacro(name, !silent);

        #endregion
    }
}
