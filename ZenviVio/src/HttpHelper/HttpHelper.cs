/*
 * COM-visible helper for Excel that talks to outside services and the database. HttpPost sends
 * named parameters as Base64-encoded JSON, and HttpGetBasic fetches a URL. SendSMS posts a SOAP
 * envelope and maps the reply to an integer status. Construct and AddAttribute build line-based
 * messages, and SendEmail hands each one to a database event command. BatchGetDocumentCopy parses
 * a document list into an Exporter window and shows it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Logic;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using ZenviVio.GUI;
using System.Xml.Linq;
using System.Xml;

namespace ZenviVio.HttpHelper
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("d23096c5-2e38-4fc1-ad62-17d97a234fe5")]
	[ComSourceInterfaces(typeof (IHttpHelper))]
	public sealed class HttpHelper : PowerToolsBaseExcel, IHttpHelper, IComInterface
	{
		/// <summary>
		/// A message has a head line "!name", then one "$name=value" line per attribute, and each
		/// continuation line of a value starts with "-".
		/// </summary>
		private static readonly string NewLine = char.ToString('\n');
		private static readonly string HeadMarker = char.ToString('!');
		private static readonly string SegmentMarker = char.ToString('#');
		private static readonly string AttributeMarker = char.ToString('$');
		private static readonly string ValueMarker = char.ToString('=');
		private static readonly string ContinuationMarker = char.ToString('-');

		/// <summary>
		/// Throws a WelralinException outside Excel. MsExcelDocument is bound to the current
		/// document only when an application API already existed.
		/// </summary>
		public HttpHelper()
		{
			if (Globals.Instance.ApplicationApi == null)
			{
				if (!(Globals.Instance.CreateApplicationApi(MsExcelApplication) is ExcelApi))
					throw new WelralinException("PowerTools can be used in Excel only.");
			}
			else
			{
				if (!(Globals.Instance.CreateApplicationApi(MsExcelApplication) is ExcelApi))
					throw new WelralinException("PowerTools can be used in Excel only.");
				MsExcelDocument = (Microsoft.Office.Interop.Excel.Workbook) Globals.Instance.ApplicationApi.CurrentDocument();
			}
		}

		public string HttpPost(string runAs, string url, string docClass, string docFormat, string docLanguage,
			string data, string sequence)
		{
			string str = string.Empty;
			try
			{
				// DataContractJsonSerializer writes this dictionary as a JSON array of objects
				// with Key and Value members, not as a single object.
				var dictionary = new Dictionary<string, string>();
				dictionary.Add("RUN_AS", runAs);
				dictionary.Add("DOC_CLASS", docClass);
				dictionary.Add("DOC_FORMAT", docFormat);
				dictionary.Add("DOC_LANGUAGE", docLanguage);
				dictionary.Add("DATA", data);
				dictionary.Add("FOLDER_SEQUENCE", sequence);
				str = Post(url, Serialize(dictionary));
			}
			catch (Exception ex)
			{
				// Only the original exception's message survives, and callers receive a plain
				// Exception.
				throw new Exception(string.Format("Http request failed!{0}{1}", Environment.NewLine, ex.Message));
			}
			return str;
		}

		public string HttpGetBasic(string url)
		{
			string str = string.Empty;
			try
			{
				// A URL ending in "items" is requested as "items/".
				if (!url.EndsWith("/"))
					url += "/";
				str = HttpGet(url);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Http request failed!{0}{1}", Environment.NewLine, ex.Message));
			}
			return str;
		}

		public string UrlEncodeSearchUri(string url)
		{
			return Globals.UrlEncodeSearchUri(url);
		}

		public string Construct(string messageName)
		{
			return HeadMarker + messageName;
		}

		public string AddAttribute(string message, string name, string value)
		{
			// Example: message "!ORDER", name "A" and value "x\ny" give "!ORDER\n$A=x\n-y"; a null
			// value throws.
			message = message + NewLine + AttributeMarker + name + ValueMarker +
					  value.Replace(NewLine, NewLine + ContinuationMarker);
			return message;
		}

		public int SendEmail(string[] messages, string luName, string eventId)
		{
			var aGlobal = WelralinGlobals.Instance(false);
			// Up to ten messages run at once against the same globals instance. Null or empty
			// messages are skipped, failures only reach the console, and the method returns 1 in
			// every case.
			Parallel.ForEach(messages, new ParallelOptions() { MaxDegreeOfParallelism = 10 }, message =>
			{
				if(string.IsNullOrEmpty(message))
                {
                    return;
                }
                EventExecute(aGlobal, luName, eventId, message);
            });
			return 1;
		}

		public int SendBatchEmail(string[] addresses, bool removeDuplicates)
		{
			return 1;
		}

		private void EventExecute(WelralinGlobals aGlobal, string luName, string eventId, string message)
		{
			// The resource is a command template with {luName}, {eventId} and {message}
			// placeholders. Single quotes in each value are doubled as in SQL string literals, and
			// a null luName or eventId replaces its placeholder with nothing.
			var builder = new StringBuilder(global::Welralin.Fnd.Logic.Properties.Resources.EventExecute);
			builder.Replace("{luName}", luName?.Replace("'", "''"));
			builder.Replace("{eventId}", eventId?.Replace("'", "''"));
			builder.Replace("{message}", message.Replace("'", "''"));
			var command = new DBCommand {CommandString = builder.ToString()};
			command.Columns.Add(new DBAttribute("DUMMY", string.Empty, WELRALINAttrType.AT_UNKNOWN,
				WELRALINAttrDirection.AD_OUTPUT));

			// On failure, the last error and messages of the data access result are written to the
			// console.
			if (aGlobal._gDbAccess.RunPLSQLCommand(command)) 
				return;
			Console.WriteLine(aGlobal._gDbAccess.DataAccess._result.LastErrorMessage);
			Console.WriteLine(aGlobal._gDbAccess.DataAccess._result.LastMessage);
			Console.WriteLine(aGlobal._gDbAccess.DataAccess._result.LastMessage2);
		}

		public int SendSMS(string url, string xmlEnvelope)
		{
			var result = RESPONSE.UNKNOWN;
			var doc = new XmlDocument();
			// The envelope is parsed before any request is made, so malformed XML throws without
			// anything being sent.
			doc.LoadXml(xmlEnvelope);
			var request = CreateWebRequest(url);
			using (
				var stream = request.GetRequestStream()) 
					doc.Save(stream);
			// Blocking on the wait handle until the response arrives makes the call synchronous.
			var asyncResult = request.BeginGetResponse(null, null);
			asyncResult.AsyncWaitHandle.WaitOne(); // wait for web request to finish
			string soapResult;
			using (var webResponse = request.EndGetResponse(asyncResult))
			using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
			{
				soapResult = streamReader.ReadToEnd();
			}
			try
			{
				bool success;
				// The root element's text decides the status: "true" gives SUCCESS (1), "false"
				// gives FAILURE (-1), and any other text or an unparsable reply leaves UNKNOWN
				// (0).
				if (bool.TryParse(XDocument.Parse(soapResult).Root.Value, out success))
					if (success)
					    result = RESPONSE.SUCCESS;
					else if (!success)
					    result = RESPONSE.FAILURE;
			}
			catch (Exception)
			{
			}

			return (int) result;
		}

		public int BatchGetDocumentCopy(string mergeClass, string dir, string data)
		{
			var response = RESPONSE.SUCCESS;
			var exporter = new Exporter();
			// Example: "@@DOCA1-01-B@@DOCA2-02-C" splits into two segments, each read as
			// number-sheet-revision.
			var segments = data.Split(new[] {"@@DOC"}, StringSplitOptions.RemoveEmptyEntries);
			var documentList = new List<Document>();
			foreach (var segment in segments)
			{
				var fields = segment.Split(new[] {"-"}, StringSplitOptions.None);
				if (fields.Length == 3)
				{
					var document = new Document();
					document.DocNo = fields[0];
					document.DocSheet = fields[1];
					document.DocRev = fields[2];
					documentList.Add(document);
				}

				// Segments with fewer than three fields are dropped, and fields past the third are
				// ignored. A number or sheet containing "-" shifts the fields. Add_to_list takes
				// the revision before the sheet.
				if (fields.Length >= 3)
					exporter.Add_to_list(mergeClass, fields[0], fields[2], fields[1]);
			}

			exporter.Get_Values(mergeClass, dir);
			// Show does not wait for the window, so SUCCESS is returned before any export runs.
			exporter.Show();
			return (int) response;
		}

		private static string Serialize(object obj)
		{
			using (var memoryStream = new MemoryStream())
			{
				new DataContractJsonSerializer(obj.GetType()).WriteObject(memoryStream, obj);
				return Encoding.UTF8.GetString(memoryStream.ToArray());
			}
		}

		private static object Deserialize(string json, Type toType)
		{
			using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
				return new DataContractJsonSerializer(toType).ReadObject(memoryStream);
		}

		private static string HttpGet(string url)
		{
			string text;
			var request = WebRequest.Create(url) as HttpWebRequest;
			using (var response = request.GetResponse() as HttpWebResponse)
			    text = new StreamReader(response.GetResponseStream()).ReadToEnd();
			Console.WriteLine(text);
			return text;
		}

		private static string Post(string url, string data)
		{
			// The body is the Base64 text of the UTF-8 JSON, sent as UTF-8 bytes with no content
			// type set.
			string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
			byte[] bytes = Encoding.UTF8.GetBytes(base64);
			var httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
			httpWebRequest.Method = "POST";
			httpWebRequest.ContentLength = bytes.Length;
			httpWebRequest.GetRequestStream().Write(bytes, 0, bytes.Length);
			return new StreamReader(httpWebRequest.GetResponse().GetResponseStream()).ReadToEnd();
		}

		private static HttpWebRequest CreateWebRequest(string url)
		{
			HttpWebRequest webRequest = (HttpWebRequest) WebRequest.Create(url);
			// Add(string) splits at the colon, so this sends a header named SOAP with the value
			// Action.
			webRequest.Headers.Add("SOAP:Action");
			webRequest.ContentType = "text/xml;charset=\"utf-8\"";
			webRequest.Accept = "text/xml";
			webRequest.Method = "POST";
			return webRequest;
		}

		/// <summary>
		/// These numeric values are what SendSMS and BatchGetDocumentCopy return to callers.
		/// </summary>
		private enum RESPONSE
		{
			FAILURE = -1,
			UNKNOWN = 0,
			SUCCESS = 1
		}

		private class Document
		{
			public string DocNo;
			public string DocRev;
			public string DocSheet;
		}
	}
}
