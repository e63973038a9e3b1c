/*
 * Declares HTTP helpers for COM: a basic GET, a POST that carries document class, format and
 * language, URL encoding, SMS and email sending, batch document copies and message building.
 * Construct starts a message from a name. AddAttribute returns a string, and since .NET strings
 * are immutable, the caller must keep the returned text and pass it to the next AddAttribute call.
 */
using Welralin.Fnd.Base;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace ZenviVio.HttpHelper
{
    public interface IHttpHelper : IComInterface
    {
        [DispId(0)]
        string HttpGetBasic(string url);
        [DispId(1)]
        string HttpPost(string runas, string url, string docClass, string docFormat
            , string docLanguage, string data, string sequence);
        [DispId(2)]
        string UrlEncodeSearchUri(string url);
        [DispId(3)]
        int SendSMS(string url, string xmlEnvelope);
        [DispId(4)]
        int SendEmail(string[] messages, string luName, string eventId);
        [DispId(5)]
        int SendBatchEmail(string[] addresses, bool removeDuplicates);
        [DispId(6)]
        int BatchGetDocumentCopy(string mergeClass, string dir, string data);
        [DispId(7)]
        string Construct(string messageName);
        [DispId(8)]
        string AddAttribute(string message, string name, string value);
    }
}
