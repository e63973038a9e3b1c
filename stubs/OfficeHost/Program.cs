// Stand-in for the Office host: it does what Word, Excel, PowerPoint or Outlook does with a COM add-in.
// Usage: OfficeHost <word|excel|powerpoint|outlook> <add-in.dll> [--open <file>] [Callback[:controlId] ...]
// It creates the stand-in application, creates the add-in's Connect by its ProgId, calls OnConnection,
// GetCustomUI and the ribbon's onLoad, CTPFactoryAvailable and OnStartupComplete, invokes each named callback
// with a control of that id, and prints what each returned or threw, then what the add-in did to the application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop;

namespace OfficeHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: OfficeHost <word|excel|powerpoint|outlook> <add-in.dll> [--open <file>] [Callback[:controlId] ...]");
                return 2;
            }
            string addInPath = Path.GetFullPath(args[1]);
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string candidate = Path.Combine(Path.GetDirectoryName(addInPath), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
            };

            string host = args[0].ToLowerInvariant();
            object application = host == "word" ? new Microsoft.Office.Interop.Word.ApplicationClass()
                : host == "excel" ? new Microsoft.Office.Interop.Excel.ApplicationClass()
                : host == "powerpoint" ? new Microsoft.Office.Interop.PowerPoint.ApplicationClass()
                : host == "outlook" ? (object)new Microsoft.Office.Interop.Outlook.ApplicationClass()
                : throw new ArgumentException("Unknown host " + args[0]);
            string[] callbacks = args.Skip(2).ToArray();
            int open = Array.IndexOf(callbacks, "--open");
            if (open >= 0)
            {
                Open(application, Path.GetFullPath(callbacks[open + 1]));
                callbacks = callbacks.Where((a, i) => i != open && i != open + 1).ToArray();
            }

            Type connectType = LoadableTypes(Assembly.LoadFrom(addInPath))
                .FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>() != null && typeof(IDTExtensibility2).IsAssignableFrom(t));
            if (connectType == null)
            {
                Console.Error.WriteLine("No class with a ProgId implements IDTExtensibility2 in " + addInPath);
                return 1;
            }
            Console.WriteLine("ProgId: " + connectType.GetCustomAttribute<ProgIdAttribute>().Value);
            object connect = Activator.CreateInstance(connectType);
            var addIn = (IDTExtensibility2)connect;
            Array custom = new object[0];

            // AddInInst is null here, unlike Office, which passes the add-in's COMAddIn object, so
            // an add-in that reads that argument gets null.
            Run("OnConnection", () => { addIn.OnConnection(application, ext_ConnectMode.ext_cm_Startup, null, ref custom); return null; });
            string ribbonXml = connect is IRibbonExtensibility ribbon ? (string)Run("GetCustomUI", () => ribbon.GetCustomUI(RibbonId(host))) : null;
            string onLoad = ribbonXml == null ? null : (string)XDocument.Parse(ribbonXml).Root.Attribute("onLoad");
            if (onLoad != null)
                Run(onLoad, () => Invoke(connect, onLoad, null));
            if (connect is ICustomTaskPaneConsumer consumer)
                Run("CTPFactoryAvailable", () => { consumer.CTPFactoryAvailable(new CTPFactoryClass(progId => CreateByProgId(connectType.Assembly, progId))); return null; });
            Run("OnStartupComplete", () => { addIn.OnStartupComplete(ref custom); return null; });
            foreach (string callback in callbacks)
            {
                string[] parts = callback.Split(new[] { ':' }, 2);
                Run(callback, () => Invoke(connect, parts[0], parts.Length > 1 ? parts[1] : string.Empty));
            }
            Run("OnBeginShutdown", () => { addIn.OnBeginShutdown(ref custom); return null; });
            Run("OnDisconnection", () => { addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom); return null; });

            Console.WriteLine("Calls on the application:");
            StandIn.Log.ForEach(call => Console.WriteLine("  " + call));
            return 0;
        }

        private static void Open(object application, string file)
        {
            switch (application)
            {
                case Microsoft.Office.Interop.Word.ApplicationClass word: ((Microsoft.Office.Interop.Word.DocumentsClass)word.Documents).Open(file, false); break;
                case Microsoft.Office.Interop.Excel.ApplicationClass excel: excel.Workbooks.Open(file); break;
                case Microsoft.Office.Interop.PowerPoint.ApplicationClass powerPoint: powerPoint.Presentations.Open(file); break;
                case Microsoft.Office.Interop.Outlook.ApplicationClass outlook: ((Microsoft.Office.Interop.Outlook.MailItem)outlook.Session.OpenSharedItem(file)).Display(); break;
            }
        }

        /// <summary>A task pane's control, created as Office creates an ActiveX control: by the ProgId its class carries.</summary>
        private static object CreateByProgId(Assembly addIn, string progId) =>
            Activator.CreateInstance(LoadableTypes(addIn).FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == progId)
                ?? throw new TypeLoadException("No class with ProgId " + progId));

        /// <summary>The add-in's types that load here: under Mono those built on WPF do not.</summary>
        private static IEnumerable<Type> LoadableTypes(Assembly addIn)
        {
            try { return addIn.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        private static string RibbonId(string host) =>
            host == "word" ? "Microsoft.Word.Document" : host == "excel" ? "Microsoft.Excel.Workbook"
            : host == "powerpoint" ? "Microsoft.PowerPoint.Presentation" : "Microsoft.Outlook.Explorer";

        /// <summary>Calls a ribbon callback as Office does: by name, with the control (or the ribbon for onLoad) first.</summary>
        private static object Invoke(object connect, string name, string controlId)
        {
            MethodInfo method = connect.GetType().GetMethods().Where(m => m.Name == name)
                .OrderByDescending(m => m.GetParameters().FirstOrDefault()?.ParameterType == (controlId == null ? typeof(IRibbonUI) : typeof(IRibbonControl)))
                .FirstOrDefault() ?? throw new MissingMethodException(connect.GetType().Name, name);
            // A bool parameter always gets false, unlike Office, which passes a toggle button's
            // pressed state; a string parameter always gets the control id, where Office passes,
            // for example, a drop-down's selected item id.
            object[] arguments = method.GetParameters().Select(p =>
                p.ParameterType == typeof(IRibbonUI) ? new RibbonUIClass()
                : p.ParameterType == typeof(IRibbonControl) ? new RibbonControlClass(controlId)
                : p.ParameterType == typeof(string) ? controlId
                : p.ParameterType.IsByRef || p.ParameterType == typeof(bool) ? (object)false
                : null).ToArray();
            object result = method.Invoke(connect, arguments);
            return method.ReturnType == typeof(void) ? null : result ?? "(null)";
        }

        private static object Run(string step, Func<object> action)
        {
            try
            {
                object result = action();
                Console.WriteLine(result == null ? $"{step}: done" : $"{step}: {result}");
                return result;
            }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Console.WriteLine($"{step}: threw {inner.GetType().Name}: {inner.Message}");
                return null;
            }
        }
    }
}
