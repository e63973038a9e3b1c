namespace JaltaRix.Helpers
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Utility class used to allow some 'fluent' operations on objects in order to create cleaner more 'readable' code. These methods are
    /// not appropriate for all scenarios and should be avoided where they don't lead to code that is more readable than the
    /// code that would be written without using them.
    /// </summary>
    [DebuggerNonUserCode]
    public static class FluencyHelper
    {
        /// <summary>
        /// Provides a fluent version of a statement that would traditionally be void. This method should be used sparingly.
        /// </summary>
        /// <typeparam name="T">The type of the object on which an action is to be performed</typeparam>
        /// <param name="obj">The object on which an action is to be performed</param>
        /// <param name="action">The action that is to be carried out on the object</param>
        /// <returns>The object after the action has been performed</returns>
        public static T Fluent<T>(this T obj, Action<T> action)
        {
            // The action runs on the same instance, which is then returned so that calls can be
            // chained. A null action throws.
            action.Invoke(obj);
            return obj;
        }

        /// <summary>
        /// Allows the passing of a 'void' method to as a delegate where a function is required. Nasty but generally useful to just keep things ticking over and to stop
        /// the compiler from complaining about having to have different method signatures all the time.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TR"></typeparam>
        /// <param name="obj"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        public static TR Fluent<T, TR>(this T obj, Func<T, TR> func)
        {
            // The value returned by func is passed through as it is, so a call on a value can
            // continue as an expression.
            return func.Invoke(obj);
        }

        /// <summary>
        /// A nasty utility method (although very useful) that allows us to ignore the results of a method. Saves us from
        /// having to create 'useless' variables just to have something to point to the result of a function. We'll just stuff
        /// the result out of sight as it were
        /// </summary>
        /// <typeparam name="T">The type of the return value that is to be ignored</typeparam>
        /// <param name="obj">Provides the 'holder' for our return value</param>
        public static void Ignore<T>(this T obj)
        {
        }
    }
}
