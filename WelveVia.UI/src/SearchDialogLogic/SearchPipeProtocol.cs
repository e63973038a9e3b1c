using System;
using System.IO;
using Welralin.Fnd.Base;
using WelveVia.Library.FindDocumentService.Entities;

namespace WelveVia.UI.SearchDialogLogic
{
    /// <summary>
    /// The server side of the two named pipes through which OAS hands a search to a search dialog that
    /// is already open: "ValidationPipes" (release level, then object type answered with True/False) and
    /// "SettingViewModelPipes" (the search settings, one per line).
    /// </summary>
    public static class SearchPipeProtocol
    {
        public const string ValidationPipeName = "ValidationPipes";
        public const string SettingViewModelPipeName = "SettingViewModelPipes";

        /// <summary>What the validation exchange left: the release level and the object type to search in.</summary>
        public class Validation
        {
            public string ReleaseLevel { get; set; }
            public string ObjectType { get; set; }
        }

        /// <summary>A search sent through SettingViewModelPipes.</summary>
        public class SearchRequest
        {
            public bool Attribs { get; set; }
            public bool Objects { get; set; }
            public bool Contents { get; set; }
            public bool Defaults { get; set; }
            public bool KeyAttribs { get; set; }
            public string Search { get; set; }
            public string ApplicationType { get; set; }
            public string StandardQuery { get; set; }
            public Validation Validation { get; set; }
        }

        /// <summary>
        /// Reads the release level line and the object type line; an object type is answered with
        /// whether it is known, an empty one with True.
        /// </summary>
        public static Validation Validate(TextReader reader, TextWriter writer, Func<string, bool> isKnownObjectType)
        {
            var validation = new Validation { ReleaseLevel = reader.ReadLine(), ObjectType = reader.ReadLine() };
            bool valid = string.IsNullOrEmpty(validation.ObjectType) || isKnownObjectType(validation.ObjectType);
            writer.WriteLine(valid);
            writer.Flush();
            if (!valid)
                validation.ObjectType = null;
            return validation;
        }

        public static SearchRequest ReadSearchRequest(TextReader reader, Validation validation)
        {
            return new SearchRequest
            {
                Attribs = ReadBool(reader),
                Objects = ReadBool(reader),
                Contents = ReadBool(reader),
                Defaults = ReadBool(reader),
                KeyAttribs = ReadBool(reader),
                Search = reader.ReadLine() ?? string.Empty,
                ApplicationType = reader.ReadLine(),
                StandardQuery = reader.ReadLine(),
                Validation = validation
            };
        }

        /// <summary>
        /// The By Object tab's search that a request with a validated object type asks for: the documents connected to
        /// objects of that type whose key reference holds the search text where OBJECTS asks for it (any key otherwise),
        /// in the files of the application named. Null without an object type: the search goes by field.
        /// </summary>
        public static SearchOptions ObjectSearch(SearchRequest request)
        {
            if (string.IsNullOrEmpty(request.Validation?.ObjectType))
                return null;
            ADDOMSOType applicationType;
            Enum.TryParse(request.ApplicationType, out applicationType);
            return new SearchOptions { ApplicationType = applicationType, LuName = request.Validation.ObjectType, SearchKeyRef = "%" + (request.Objects ? request.Search : string.Empty) + "%", UseAnyTime = true };
        }

        private static bool ReadBool(TextReader reader)
        {
            bool value;
            return bool.TryParse(reader.ReadLine(), out value) && value;
        }
    }
}
