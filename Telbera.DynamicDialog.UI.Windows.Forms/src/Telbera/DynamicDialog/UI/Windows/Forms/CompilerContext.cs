using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.CSharp;

namespace Telbera.DynamicDialog.UI.Windows.Forms
{
    /// <summary>
    /// Runs the C# scripts of a dialog (OnCheckInClick, OnButtonClick, ...) with Mono's evaluator.
    /// One evaluator is shared, so what a script declares stays for the next one.
    /// </summary>
    public static class CompilerContext
    {
        private static readonly object _create = new object();
        private static readonly object _sync = new object();
        private static readonly StringWriter _messages = new StringWriter();
        private static readonly HashSet<Assembly> _referenced = new HashSet<Assembly>();
        private static Evaluator _evaluator;

        /// <summary>
        /// Scripts see every assembly loaded so far, including those loaded since the last script.
        /// </summary>
        private static void ReferenceLoadedAssemblies(Evaluator evaluator)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && _referenced.Add(a)))
            {
                evaluator.ReferenceAssembly(assembly);
            }
        }

        private static Evaluator Evaluator
        {
            get
            {
                lock (_create)
                {
                    if (_evaluator == null)
                    {
                        var evaluator = new Evaluator(new Mono.CSharp.CompilerContext(new CompilerSettings(), new StreamReportPrinter(_messages)));
                        foreach (AssemblyName name in typeof(CompilerContext).Assembly.GetReferencedAssemblies())
                        {
                            try
                            {
                                Assembly.Load(name);
                            }
                            catch (Exception)
                            {
                                // Not on this machine (WPF under Mono): scripts cannot use it.
                            }
                        }
                        ReferenceLoadedAssemblies(evaluator);
                        evaluator.InteractiveBaseClass = typeof(CompilerBase);
                        evaluator.Run("using System; using System.Collections.Generic; using System.Linq;");
                        _evaluator = evaluator;
                    }
                    return _evaluator;
                }
            }
        }

        /// <summary>
        /// Returns the value of the script's last expression, or null when it ends in a statement.
        /// A script that does not compile throws with the compiler's messages.
        /// </summary>
        public static object EvaluateCode(string code)
        {
            Evaluator evaluator = Evaluator;
            lock (_sync)
            {
                ReferenceLoadedAssemblies(evaluator);
                _messages.GetStringBuilder().Clear();
                object result;
                bool resultSet;
                string rest = evaluator.Evaluate(code, out result, out resultSet);
                string messages = _messages.ToString();
                if (rest != null || messages.Contains("error"))
                {
                    throw new InvalidOperationException("The script could not be run: " + (rest != null ? "incomplete input" : messages));
                }
                return resultSet ? result : null;
            }
        }

        public static class CShell
        {
            /// <summary>
            /// Stops a script that is running; the first call also creates the evaluator.
            /// </summary>
            public static void Interrupt()
            {
                Evaluator.Interrupt();
            }
        }

        /// <summary>
        /// The scripts' base class: its static members are in scope in every script.
        /// </summary>
        public class CompilerBase : InteractiveBase
        {
            public static Dictionary<string, object> CommonParams = new Dictionary<string, object>();
        }
    }
}
