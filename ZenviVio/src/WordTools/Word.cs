/*
 * Exposes the Word document's custom properties to COM callers as text values, each named by a
 * string. The constructor binds the current document only when an application API already exists.
 * SetProperty and GetProperty refuse to run without that document. Each call clears Result, runs
 * under a WelralinSwitchCulture scope and records the message of any failure in Result.Message.
 * Every failure then reaches the outer catch, which writes it to the shared debug output and
 * rethrows it as a WelralinException that carries only the message.
 */
using System;
using System.Runtime.InteropServices;
using Welralin.Fnd.Base;
using Welralin.Fnd.Office;
using JaltaRix;
using JaltaRix.ApplicationAPI;

namespace ZenviVio.WordTools
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("E963C596-1A66-4741-B637-3DE947736648")]
    [ComSourceInterfaces(typeof(IWord))]
    public sealed class Word : PowerToolsBaseWord, IWord, IComInterface
    {
        /// <summary>
        /// The document is bound only when an application API already exists.
        /// </summary>
        public Word()
        {
            // The base constructor has already run, so MsWordApplication holds the existing API's
            // application when that is a Word Application, and null otherwise.
            if (Globals.Instance.ApplicationApi == null)
            {
                // In this branch MsWordDocument stays null, so a Word built before any API existed
                // fails every later SetProperty or GetProperty call with the not-loaded message.
                var api = Globals.Instance.CreateApplicationApi(MsWordApplication);
                if (!(api is WordApi))
                    throw new WelralinException("PowerTools' IWord can be used in Word only.");
            }
            else
            {
                var api = Globals.Instance.CreateApplicationApi(MsWordApplication);
                // An existing API must be a WordApi, otherwise construction throws.
                if (!(api is WordApi))
                    throw new WelralinException("PowerTools' IWord can be used in Word only.");
                // The explicit cast throws InvalidCastException if the current document is not a
                // Word Document, and that exception escapes the constructor.
                MsWordDocument = (Microsoft.Office.Interop.Word.Document)Globals.Instance.ApplicationApi.CurrentDocument();
            }
        }

        /// <summary>
        /// Adds a text property when the name is missing, or overwrites the value when it exists.
        /// Result.Success is set only once the value has been stored.
        /// </summary>
        public void SetProperty(string propertyName, string value)
        {
            try
            {
                // The using scope is disposed on every exit from the block, including the rethrow
                // in the inner catch, before the outer catch runs.
                using (new WelralinSwitchCulture())
                {
                    // Clearing happens inside the scope, so Result reflects only this call.
                    Result.Clear();
                    try
                    {
                        // Without a bound document, the call fails before touching the property
                        // list.
                        if (MsWordDocument == null)
                        {
                            Result.Message = "Addin is not loaded successfully. Operation will be aborted";
                            throw new WelralinException(Result.Message);
                        }
                        WelralinDocumentProperties list = Globals.Instance.ApplicationApi.CurrentDocumentInfo().PropertiesList;
                        WelralinDocProperty prop = list.PropertyCollection.Item(propertyName);
                        if (prop == null)
                        {
                            // A new property is always created as text; an existing one keeps its
                            // type and only its Value is replaced.
                            prop = new WelralinDocProperty(propertyName, value, WELRALINDocPropType.adTxt, false);
                            list.PropertyCollection.Add(prop);
                        }
                        else
                        {
                            prop.Value = value;
                        }
                        Result.Success = true;
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        // Result.Message keeps the text for callers that inspect Result; the
                        // rethrow carries the same text up to the outer catch.
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is written to the debug output exactly once, here, whether it came
                // from the inner catch or from the culture scope itself.
                global::Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the property value as text. A missing property returns an empty string with
        /// Result.Success left false.
        /// </summary>
        public string GetProperty(string propertyName)
        {
            try
            {
                using (new WelralinSwitchCulture())
                {
                    Result.Clear();
                    try
                    {
                        if (MsWordDocument == null)
                        {
                            Result.Message = "Addin is not loaded successfully. Operation will be aborted";
                            throw new WelralinException(Result.Message);
                        }

                        var prop = Globals.Instance.ApplicationApi.CurrentDocumentInfo().PropertiesList.PropertyCollection.Item(propertyName);
                        if (prop != null)
                        {
                            Result.Success = true;
                            // The value's own ToString gives the text, so non-text properties come
                            // back in their default string form.
                            return prop.Value.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
                // Reached only when no property of that name was found; by then the culture scope
                // has already been disposed.
                return string.Empty;
            }
            catch (Exception ex)
            {

                global::Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }
    }
}
