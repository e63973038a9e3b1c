/*
 * Builds the links that open a document's info, overview, distribution, approval, access,
 * revision, connection, check-in, release or process pages. The link's form depends on the url
 * group returned by Globals.ReadUrlGroup: SPP, IFS_W, IFS_AURENA, IFS_C or IFS_EE. Document
 * identity travels in a Hashtable keyed Welralin_DocClass, Welralin_DocNo, Welralin_DocRevision
 * and Welralin_DocSheet, which DocIdProperties fills from a WelralinDocumentInfo. Many branches
 * pass a process key, a parameter key and extra query text to ComposeUrl, which joins the server
 * url with parts read from the DocMan registry and fills {$name} placeholders from that table;
 * other branches format the link inline. Helpers recognise client links, turn them into hyperlink
 * ids ending in _EXTERNAL and map those ids back to connected-object view urls.
 */
using Welralin.Fnd.Base;
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Welralin.Fnd.Library;
using Welralin.Fnd.Globals;
using Welralin.Fnd.DataAccess;
using System.Collections.Generic;
using JaltaRix.ApplicationAPI;

namespace JaltaRix
{
    /// <summary>
    /// URL REWRITE
    /// </summary>
    public static class UrlConfig
    {
        #region Public Methods

        /// <summary>
        /// Retrieve an URL string from the registry where the requested url type.
        /// Supported url types are "info" and "release"
        /// </summary>
        /// <param name="type">Url type that used to get the URL string from its registry configuration</param>
        /// <param name="props">DocId properties hash table</param>
        /// <returns>URL to the DocumentId</returns>
        public static string GetDocumentUrl(string type, Hashtable props)
        {
            // The result stays string.Empty for any type other than "info" or "release", which are
            // compared after ToLower, so an unknown type gives an empty link rather than null. The
            // chosen builder can still return null when ComposeUrl finds no registry value.
            string urlString = string.Empty;

            switch (type.ToLower())
            {
                case "info":
                    // The info link is always requested in light mode here, which only changes the
                    // SPP branch by adding &RunLightMode=True to its query.
                    urlString = DocumentInfoUrl(props, true);
                    WelralinDebug.Instance.WriteLine(string.Format("Document Info: {0}", urlString));
                    break;
                case "release":
                    urlString = ReleaseDocumentUrl(props);
                    WelralinDebug.Instance.WriteLine(string.Format("Check In and Release: {0}", urlString));
                    break;
            }

            return urlString;
        }

        public static string MyDocumentsUnderWork(Hashtable props)
        {
            // Only the SPP group has a documents-under-work page; every other group gets
            // string.Empty.
            if (Globals.ReadUrlGroup() == "SPP")
            {
                string serverUrl = Globals.ReadServerUrl();
                // Unlike most builders in this class, an empty server url is tolerated: no slash
                // is added, so the result is just the default.aspx path with its ConfigID query.
                if (!string.IsNullOrEmpty(serverUrl) && !serverUrl.EndsWith("/"))
                    serverUrl += "/";

                return serverUrl + "default.aspx?ConfigID=b5761d80-7684-428e-8097-dcacedfe5b7c";
            }
            return string.Empty;
        }

        /// <summary>
        /// Retrieve the document distribution url
        /// </summary>
        /// <param name="props">DocId properties hash table</param>
        /// <returns>Url to the DocumentId</returns>
        public static string EmailDocumentUrl(Hashtable props)
        {
            string urlGroup = Globals.ReadUrlGroup();
            // SPP passes no parameter key to ComposeUrl, so the document identity comes only from
            // the inline DOC_CLASS, DOC_NO, DOC_SHEET and DOC_REV values. A key missing from props
            // is interpolated as an empty value, leaving for example DOC_SHEET= with nothing after
            // it.
            if (urlGroup == "SPP")
            {
                string urlString = $"ConfigID=31c0f4cf-4334-4e9f-a650-46a34ba80a36" +
                                          $"&APP=InfoDetail" +
                                          $"&DisplayDocument=true" +
                                          $"&Telbera=true" +
                                          $"&ConfigType=FORM" +
                                          $"&DOC_CLASS={props["Welralin_DocClass"]}" +
                                          $"&DOC_NO={props["Welralin_DocNo"]}" +
                                          $"&DOC_SHEET={props["Welralin_DocSheet"]}" +
                                          $"&DOC_REV={props["Welralin_DocRevision"]}" +
                                          $"&LU_NAME=DocIssue" +
                                          $"&APP=InfoDetail";
                // ComposeUrl returns null when the SppProcessUrl registry entry is missing, so
                // this method can return null as well as string.Empty.
                return ComposeUrl("SppProcessUrl", string.Empty, urlString, props);
            }
            if (urlGroup == "IFS_W")
            {
                DataAccess dataAccess = new DataAccess();
                // IsSenderFieldAvailable chooses between a direct DocumentPortal.page link built
                // here and a link composed from the IfsProcessUrl7 and DocIdParams registry
                // entries. A new DataAccess is created on every call.
                bool senderFieldAvailable = dataAccess.IsSenderFieldAvailable(string.Empty);
                if (senderFieldAvailable)
                {
                    string serverUrl = Globals.ReadServerUrl();
                    if (!serverUrl.EndsWith("/"))
                        serverUrl += "/";

                    // Values are inserted as they are, with no url encoding. For example, class
                    // DOC, number 100, revision A1 and sheet 1 give
                    // DOC_CLASS=DOC&DOC_NO=100&DOC_REV=A1&DOC_SHEET=1.
                    string queryParams = $"DOC_CLASS={props["Welralin_DocClass"]}" +
                                        $"&DOC_NO={props["Welralin_DocNo"]}" +
                                        $"&DOC_REV={props["Welralin_DocRevision"]}" +
                                        $"&DOC_SHEET={props["Welralin_DocSheet"]}";

                    return $"{serverUrl}secured/docmaw/DocumentPortal.page?{queryParams}";
                }
                else
                {
                    return ComposeUrl("IfsProcessUrl7", "DocIdParams", string.Empty, props);
                }
            }
            // The IFS_AURENA branch builds the same link as IFS_W, including the sender-field
            // check and the registry fallback.
            if (urlGroup == "IFS_AURENA")
            {
                DataAccess dataAccess = new DataAccess();
                bool senderFieldAvailable = dataAccess.IsSenderFieldAvailable(string.Empty);
                if (senderFieldAvailable)
                {
                    string serverUrl = Globals.ReadServerUrl();
                    if (!serverUrl.EndsWith("/"))
                        serverUrl += "/";

                    string queryParams = $"DOC_CLASS={props["Welralin_DocClass"]}" +
                                        $"&DOC_NO={props["Welralin_DocNo"]}" +
                                        $"&DOC_REV={props["Welralin_DocRevision"]}" +
                                        $"&DOC_SHEET={props["Welralin_DocSheet"]}";

                    return $"{serverUrl}secured/docmaw/DocumentPortal.page?{queryParams}";
                }
                else
                {
                    return ComposeUrl("IfsProcessUrl7", "DocIdParams", string.Empty, props);
                }
            }
            if (urlGroup == "IFS_C")
            {
                // The desktop link uses the ifsapf: scheme with no server part. The query is
                // written already percent-encoded in the literal, and only class, number and
                // revision are inserted; the sheet is not part of it.
                string protocolSuffix = "ifsapf:";
                string hostSuffix = $"frmDocumentContainer?" +
                                    $"%5F%5FQUERY=" +
                                    $"(DOC%5FCLASS%2CDOC%5FNO%2CDOC%5FREV)%20in%20((%3A%5FgB%1Fs%40{props["Welralin_DocClass"]}%1C%2C" +
                                    $"%3A%5FgB%1Fs%40{props["Welralin_DocNo"]}%1C%2C" +
                                    $"%3A%5FgB%1Fs%40{props["Welralin_DocRevision"]}%1C))";

                return $"{protocolSuffix}//{hostSuffix}";
            }
            if (urlGroup == "IFS_EE")
            {
                // ReadServerUrl must return a non-null value here, because EndsWith is called on
                // it directly. The missing trailing slash is added so that the client/runtime path
                // joins correctly.
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";

                // The condition is a quoted, SQL-like where clause over all four key columns. The
                // whole clause goes through Globals.UrlEncodeSearchUri before it becomes the
                // CLIENTSEARCH value.
                string sqlQuery = $"DOC_CLASS = '{props["Welralin_DocClass"]}' and " +
                                   $"DOC_NO = '{props["Welralin_DocNo"]}' and " +
                                   $"DOC_REV = '{props["Welralin_DocRevision"]}' and " +
                                   $"DOC_SHEET = '{props["Welralin_DocSheet"]}'";
                // Add what ever needed to UrlQuery for client app hyperlink
                string urlQuery = $":frmDocumentContainer?CLIENTSEARCH={Globals.UrlEncodeSearchUri(sqlQuery)}";
                // The result has the shape
                // server/client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf:frmDocumentContainer?CLIENTSEARCH=…,
                // which IsIfsUrl and IsHyperLinkToDocument later recognise.
                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf{urlQuery}";
            }
            return string.Empty;
        }

        public static string CreateDocumentUrl(Hashtable props, 
            string format)
        {
            // None of the cases reads props: ComposeUrl only consults it for placeholders in a
            // parameter string, and every call here passes an empty parameter key. The format
            // value is inserted into the query unencoded.
            switch (Globals.ReadUrlGroup())
            {
                case "SPP":
                    string urlStringSPP = $"MenuConfigID=0cf01ddc-ce15-4462-a921-a08b5d32772a&FILE_FORMAT={format}";
                    return ComposeUrl("SppDefaultUrl", string.Empty, urlStringSPP, props);
                case "IFS_W":
                    string urlStringIFSW = $"FILE_FORMAT={format}";
                    // For CreateNewDocumentUrl, ComposeUrl replaces the registry value with
                    // docmaw/CreateNewDocument.page. The link is therefore the server url, that
                    // path and ?FILE_FORMAT=docx for a format of docx.
                    return ComposeUrl("CreateNewDocumentUrl", string.Empty, urlStringIFSW, props);
                case "IFS_AURENA":
                    string urlStringIFSAurena = $"FILE_FORMAT={format}";
                    return ComposeUrl("CreateNewDocumentUrl", string.Empty, urlStringIFSAurena, props);
                case "IFS_C":
                    // The desktop import window needs no document identity, so this link is a
                    // fixed ifsapf: target with no server part.
                    string protocolSuffix = "ifsapf:";
                    string hostSuffix = "tbwFileImport";
                    return $"{protocolSuffix}//{hostSuffix}";
                case "IFS_EE":
                    {
                        // Appropriate server url retrieved from registry and make sure it ends with a "/"
                        string serverUrl = Globals.ReadServerUrl();
                        if (!serverUrl.EndsWith("/"))
                            serverUrl += "/";

                        // Compose(): Add what ever needed to UrlQuery for client app hyperlink
                        string urlQuery = $":tbwFileImport";
                        // Here the whole :tbwFileImport suffix, colon included, goes through
                        // UrlEncodeSearchUri, whereas the document links encode only their search
                        // condition.
                        return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf{Globals.UrlEncodeSearchUri(urlQuery)}";
                    }
                default:
                    return string.Empty;
            }
        }

        public static string DocumentOverviewUrl(Hashtable props)
        {
            string urlGroup = Globals.ReadUrlGroup();
            if (urlGroup == "SPP")
            {
                // The SPP overview is composed with the DocIdParams registry entry, so its {$name}
                // placeholders are filled from props. If that entry is missing, ComposeUrl returns
                // null.
                string urlString = $"MenuConfigID=38207248-6868-4728-9db8-8ceb906a0cac";
                return ComposeUrl("SppDefaultUrl", "DocIdParams", urlString, props);
            }
            if (urlGroup == "IFS_W")
            {
                // DocInfoOverviewUrl maps to the fixed path docmaw/DocTitleOvw.page inside
                // ComposeUrl. With no parameters, the link is just the server url followed by that
                // path.
                return ComposeUrl("DocInfoOverviewUrl", string.Empty, string.Empty, props);
            }
            if (urlGroup == "IFS_AURENA")
            {
                return ComposeUrl("DocInfoOverviewUrl", string.Empty, string.Empty, props);
            }
            if (urlGroup == "IFS_C")
            {
                // The desktop overview opens the document titles window with a fixed USER query
                // and no document identity.
                string protocolSuffix = "ifsapf:";
                string hostSuffix = "tbwDocTitles?%5F%5FQUERY=USER";
                return $"{protocolSuffix}//{hostSuffix}";
            }
            if (urlGroup == "IFS_EE")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";

                // Query portion of the URL needs to pass through the special quoting facility
                string sqlQuery = ((IDbAccessIFS)((WelralinDataAccessBase)Globals.AGlobal._gDbAccess).DataAccess).CreateSearchUri("USER_CREATED = fnd_session_api.Get_Fnd_User", null, null);
                // Add what ever needed to UrlQuery for client app hyperlink
                string urlQuery = $":tbwDocTitles?CLIENTSEARCH={sqlQuery}";
                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf{urlQuery}";
            }
            return string.Empty;
        }

        /// <summary>
        /// Lists the documents the current user created. IFS_C and IFS_EE sort them by OBJVERSION
        /// DESC, IFS_AURENA filters on UserCreated with no order, and IFS_W reuses the plain
        /// overview link.
        /// </summary>
        public static string DocumentThirtyUrl(Hashtable props)
        {
            string urlGroup = Globals.ReadUrlGroup();
            if (urlGroup == "SPP")
            {
                string urlString = $"ConfigType=GRID&ConfigID=8f5c6f39-fb76-441c-b831-e53f6b3a266c";
                return ComposeUrl("SppDefaultUrl", "DocIdParams", urlString, props);
            }
            if (urlGroup == "IFS_W")
            {
                return ComposeUrl("DocInfoOverviewUrl", string.Empty, string.Empty, props);
            }
            if (urlGroup == "IFS_AURENA")
            {
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";

                // The connection's UserID is placed unencoded between %27 quotes in the $filter.
                // For example, user ABC gives $filter=UserCreated%20eq%20%27ABC%27.
                string user = Globals.AGlobal._gConnection.UserID;
                return $"{serverUrl}main/ifsapplications/web/page/DocumentTitles/List;$filter=UserCreated%20eq%20%27{user}%27";
            }
            if (urlGroup == "IFS_C")
            {
                string protocolSuffix = "ifsapf:";
                string hostSuffix = "tbwDocTitles?%5F%5FQUERY=USER%5FCREATED%20%3Duser&%5F%5FORDER=OBJVERSION%20DESC";
                return $"{protocolSuffix}//{hostSuffix}";
            }
            if (urlGroup == "IFS_EE")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";

                // Query portion of the URL needs to pass through the special quoting facility
                string sqlQuery = ((IDbAccessIFS)((WelralinDataAccessBase)Globals.AGlobal._gDbAccess).DataAccess).CreateSearchUri("USER_CREATED = fnd_session_api.Get_Fnd_User", "OBJVERSION DESC", null);
                // Add what ever needed to UrlQuery for client app hyperlink
                string urlQuery = $":tbwDocTitles?CLIENTSEARCH={sqlQuery}";
                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf{urlQuery}";
            }
            return string.Empty;
        }

        /// <summary>
        /// Retrieve the document info url
        /// </summary>
        /// <param name="props">DocId properties hash table</param>
        /// <param name="lightmode">Share Point process light mode</param>
        /// <returns>Url to the DocumentId</returns>
        public static string DocumentInfoUrl(Hashtable props, bool lightmode = false)
        {
            // Versions above 9 count as the cloud release. The flag only matters in the IFS_W and
            // IFS_AURENA branches, where it chooses between $filter page links and the older
            // DocumentPortal.page links.
            int ifsVer = (int)Globals.AGlobal.Connection.IFSVersion;
            bool isIFSCloud = ifsVer > 9;
            string urlGroup = Globals.ReadUrlGroup();
            if (urlGroup == "SPP")
            {
                // lightmode only adds &RunLightMode=True. GetDocumentUrl passes true, while direct
                // callers default to false. The document identity comes from the DocIdParams
                // registry entry, not from this string.
                string urlString = $"ConfigID=31c0f4cf-4334-4e9f-a650-46a34ba80a36" +
                                            $"&ConfigType=FORM" +
                                            $"&APP=InfoDetail" +
                                            $"&LU_NAME=DocIssue" +
                                            $"{(lightmode ? "&RunLightMode=True" : string.Empty)}";
                return ComposeUrl("SppProcessUrl", "DocIdParams", urlString, props);
            }
            if (urlGroup == "IFS_W")
            {
                DataAccess dataAccess = new DataAccess();
                bool senderFieldAvailable = dataAccess.IsSenderFieldAvailable(string.Empty);
                // Without the sender field, the link falls back to the IfsProcessUrl7 and
                // DocIdParams registry entries whatever the version, and is null if either entry
                // is missing.
                if (senderFieldAvailable)
                {
                    string serverUrl = Globals.ReadServerUrl();
                    if (!serverUrl.EndsWith("/"))
                        serverUrl += "/";

                    if (isIFSCloud)
                    {
                        // The cloud filter matches class, number and revision only; the sheet is
                        // left out. Class DOC, number 100 and revision A1 first give DocClass eq
                        // 'DOC' and DocNo eq '100' and DocRev eq 'A1'. Uri.EscapeDataString then
                        // encodes the whole filter, turning the spaces into %20.
                        serverUrl += "main/ifsapplications/web/page/ManageDocuments/DocumentDetail;$filter=";
                        string queryParams = $"DocClass eq '{props["Welralin_DocClass"]}' and " +
                                        $"DocNo eq '{props["Welralin_DocNo"]}' and " +
                                        $"DocRev eq '{props["Welralin_DocRevision"]}'";

                        queryParams = Uri.EscapeDataString(queryParams);

                        return $"{serverUrl}{queryParams}";
                    }
                    else
                    {
                        // The pre-cloud portal link carries all four key values as plain query
                        // parameters, the same shape EmailDocumentUrl builds.
                        string queryParams = $"DOC_CLASS={props["Welralin_DocClass"]}" +
                                        $"&DOC_NO={props["Welralin_DocNo"]}" +
                                        $"&DOC_REV={props["Welralin_DocRevision"]}" +
                                        $"&DOC_SHEET={props["Welralin_DocSheet"]}";
                        return $"{serverUrl}secured/docmaw/DocumentPortal.page?{queryParams}";
                    }
                }
                else
                {
                    return ComposeUrl("IfsProcessUrl7", "DocIdParams", string.Empty, props);
                }
            }
            if (urlGroup == "IFS_AURENA")
            {
                DataAccess dataAccess = new DataAccess();
                bool senderFieldAvailable = dataAccess.IsSenderFieldAvailable(string.Empty);
                if (senderFieldAvailable)
                {
                    string serverUrl = Globals.ReadServerUrl();
                    if (!serverUrl.EndsWith("/"))
                        serverUrl += "/";

                    if (isIFSCloud)
                    {
                        // IFS_AURENA differs from IFS_W only in the cloud page: it uses
                        // DocumentRevision/Form instead of ManageDocuments/DocumentDetail.
                        serverUrl += "main/ifsapplications/web/page/DocumentRevision/Form;$filter=";
                        string queryParams = $"DocClass eq '{props["Welralin_DocClass"]}' and " +
                                        $"DocNo eq '{props["Welralin_DocNo"]}' and " +
                                        $"DocRev eq '{props["Welralin_DocRevision"]}'";

                        queryParams = Uri.EscapeDataString(queryParams);

                        return $"{serverUrl}{queryParams}";
                    }
                    else
                    {
                        string queryParams = $"DOC_CLASS={props["Welralin_DocClass"]}" +
                                    $"&DOC_NO={props["Welralin_DocNo"]}" +
                                    $"&DOC_REV={props["Welralin_DocRevision"]}" +
                                    $"&DOC_SHEET={props["Welralin_DocSheet"]}";
                        return $"{serverUrl}secured/docmaw/DocumentPortal.page?{queryParams}";
                    }
                }
                else
                {
                    return ComposeUrl("IfsProcessUrl7", "DocIdParams", string.Empty, props);
                }
            }
            if (urlGroup == "IFS_C")
            {
                string protocolSuffix = "ifsapf:";
                string hostSuffix = $"frmDocumentContainer?" +
                                    $"%5F%5FQUERY=" +
                                    $"(DOC%5FCLASS%2CDOC%5FNO%2CDOC%5FREV)%20in%20((%3A%5FgB%1Fs%40{props["Welralin_DocClass"]}%1C%2C" +
                                    $"%3A%5FgB%1Fs%40{props["Welralin_DocNo"]}%1C%2C" +
                                    $"%3A%5FgB%1Fs%40{props["Welralin_DocRevision"]}%1C))";
                return $"{protocolSuffix}//{hostSuffix}";
            }
            if (urlGroup == "IFS_EE")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";

                // Query portion of the URL needs to pass through the special quoting facility
                string sqlQuery = $"DOC_CLASS = '{props["Welralin_DocClass"]}' and " +
                                   $"DOC_NO = '{props["Welralin_DocNo"]}' and " +
                                   $"DOC_REV = '{props["Welralin_DocRevision"]}' and " +
                                   $"DOC_SHEET = '{props["Welralin_DocSheet"]}'";
                // Add what ever needed to UrlQuery for client app hyperlink
                string urlQuery = $":frmDocumentContainer?CLIENTSEARCH={Globals.UrlEncodeSearchUri(sqlQuery)}";
                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf{urlQuery}";
            }
            return string.Empty;
        }

        public static bool IsIfsUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            // This is a plain, case-sensitive substring test for the IFS_EE client runtime path,
            // and null or empty input gives false. The IFS_EE links built in this class contain
            // this path; the ifsapf: desktop links and the cloud $filter links do not.
            return url.Contains("client/runtime/Ifs.Fnd.Explorer.application?url=");
        }

        public static bool HasUrlExternalParameters(string url)
        {
            if (!IsIfsUrl(url))
                return false;

            // True only for client links that carry both a CLIENTSEARCH query and an ifshome:
            // target. That is the shape from which CreateHyperlinkIdFromUrl takes a view name.
            return url.Contains("?CLIENTSEARCH=") && url.Contains("url=ifshome:");
        }

        public static bool IsHyperLinkToDocument(string url)
        {
            if (!IsIfsUrl(url))
                return false;

            // This matches the frmDocumentContainer CLIENTSEARCH links made by the IFS_EE document
            // builders. The action=get link from ReleaseDocumentUrl does not match, because it has
            // no CLIENTSEARCH query.
            return url.Contains("ifsapf:frmDocumentContainer?CLIENTSEARCH=");
        }

        public static string GetConnectedObjectViewNameFromUrl(string url)
        {
            // Returns null for a url that is not a client url. A client url without a
            // url=ifshome:view. part gives an empty string, because an unmatched group's Value is
            // empty. For …url=ifshome:view.DocTitle?CLIENTSEARCH=…, the \w+ group stops at the ?
            // and yields DocTitle. The unescaped dot in the pattern matches any character.
            if (!IsIfsUrl(url))
                return null;
            // Regex which business with Named capturing groups.
            var regex = new Regex("url=ifshome:view.(?<conObj>\\w+)");
            // Extracting the needed string with substring
            return regex.Match(url).Groups["conObj"].Value;
        }

        public static string DocumentInfoUrlForEmptyView(string viewName)
        {
            // An empty view name gives string.Empty before the url group is read.
            if (string.IsNullOrEmpty(viewName))
                return string.Empty;
            // Code below is valid for only Waf_EE card.
            string urlGroup = Globals.ReadUrlGroup();
            // Only IFS_EE yields a link. Its ifshome:view.{viewName} form, with no query, is the
            // form GetConnectedObjectViewNameFromUrl parses back into a view name.
            if (urlGroup == "IFS_EE")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";
                // We do not need Query for Empty view
                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifshome:view.{viewName}";
            }
            return string.Empty;
        }

        // Object data with parametes (sDOC_NO = "C1028080" and sDOC_CLASS = "DOC" and sDOC_REV = "G01" and sDOC_SHEET = "1")
        public static string DocumentInfoUrlForViewWithData(string viewName, string objectname, string parameters)
        {
            var ver = Globals.AGlobal.Connection.IFSVersion;
            // Both the view name and the condition must be present, even for IFS_AURENA, where the
            // page is named by objectname and viewName is not otherwise used.
            if (string.IsNullOrEmpty(viewName) || string.IsNullOrEmpty(parameters))
                return string.Empty;
            // Code below is valid for only Waf_EE card.
            string urlGroup = Globals.ReadUrlGroup();
            // IFS_EE puts the view returned by Globals.GetView directly after url= and encodes the
            // whole parameters condition as the CLIENTSEARCH value.
            if (urlGroup == "IFS_EE")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";
                // Constructing the query according to the IFS 9 Rest API documentation
                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url={Globals.GetView(viewName)}?CLIENTSEARCH={Globals.UrlEncodeSearchUri(parameters)}";
            }
            else if (urlGroup == "IFS_AURENA")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";
                // Url structure for IFS Cloud
                string cond = ExtractString(parameters);
                // ExtractString turns a NAME_PART = value condition into a camel-cased comparison.
                // For example, DOC_NO = 'A1' becomes DocNo%20eq%20'A1', which gives
                // …/page/{objectname}/Form;$filter=DocNo%20eq%20'A1'.
                return $"{serverUrl}main/ifsapplications/web/page/{objectname}/Form;$filter={cond}";
            }
            // Any other url group gets an empty string.
            return "";
        }

        public static string DocumentInfoUrlToForm(string docNo)
        {
            if (string.IsNullOrEmpty(docNo))
                return string.Empty;

            // The doc_no condition is encoded by Globals.EndcodeQueryForIfsView before the url
            // group is checked. It goes into external_search rather than CLIENTSEARCH.
            string search = Globals.EndcodeQueryForIfsView("doc_no=" + docNo);

            // Code below is valid for only Waf_EE card.
            string urlGroup = Globals.ReadUrlGroup();
            if (urlGroup == "IFS_EE")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";

                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf:tbwDocTitles?external_search={search}";
            }
            return string.Empty;
        }

        public static string GetUrlToWorkOrderFormWithData(string woNo)
        {
            if (string.IsNullOrEmpty(woNo))
                return string.Empty;
            // Code below is valid for only Waf_EE card.
            string urlGroup = Globals.ReadUrlGroup();
            if (urlGroup == "IFS_EE")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"

                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";

                // The target's colon, ?, = and & are written pre-encoded as %3A, %3F, %3D and %26,
                // while the work order number is appended as it is. Number 42, for example, ends
                // the link with %3Faction%3Dget%26key1%3D42.
                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf%3A" + "frmWorkOrderPrepareTab" + "%3Faction%3Dget%26key1%3D" + woNo;
            }
            return string.Empty;
        }

        public static string GetUrlToWorkOrderEmptyForm()
        {
            // Code below is valid for only Waf_EE card.
            string urlGroup = Globals.ReadUrlGroup();
            if (urlGroup == "IFS_EE")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"

                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";

                // Without a work order, the target is the bare ifsapf:frmWorkOrderPrepareTab form,
                // with no encoding and no action.
                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf:" + "frmWorkOrderPrepareTab";
            }
            return string.Empty;
        }

        /// <summary>
        /// The distribution, approval and access links have the same shape in every group except
        /// SPP, where each uses its own ConfigID with the DocIdParams placeholders. IFS_AURENA
        /// always uses the ManageDocuments/DocumentDetail filter page, whatever the version, unlike
        /// DocumentInfoUrl.
        /// </summary>
        public static string DocumentDistributionUrl(Hashtable props)
        {
            string urlGroup = Globals.ReadUrlGroup();
            if (urlGroup == "SPP")
            {
                string urlString = $"ConfigID=c9c91d9e-949e-4acd-a751-82a2e49be767" +
                                            $"&ConfigType=FORM" +
                                            $"&RunLightMode=true";
                return ComposeUrl("SppProcessUrl", "DocIdParams", urlString, props);
            }
            if (urlGroup == "IFS_W")
            {
                // IFS_W has no sender-field check here and always goes through the IfsProcessUrl7
                // and DocIdParams registry entries, returning null if either is missing.
                return ComposeUrl("IfsProcessUrl7", "DocIdParams", string.Empty, props);
            }
            if (urlGroup == "IFS_AURENA")
            {
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";

                serverUrl += "main/ifsapplications/web/page/ManageDocuments/DocumentDetail;$filter=";
                string queryParams = $"DocClass eq '{props["Welralin_DocClass"]}' and " +
                                     $"DocNo eq '{props["Welralin_DocNo"]}' and " +
                                     $"DocRev eq '{props["Welralin_DocRevision"]}'";

                queryParams = Uri.EscapeDataString(queryParams);

                return $"{serverUrl}{queryParams}";
            }
            if (urlGroup == "IFS_C")
            {
                string protocolSuffix = "ifsapf:";
                // This desktop query inserts only class and number; revision and sheet are not
                // part of it.
                string hostSuffix = $"frmDocumentContainer?%5F%5FQUERY=(DOC%5FCLASS%2CDOC%5FNO)%20in%20((%3A%5FgB%1Fs%40{props["Welralin_DocClass"]}%1C%2C%3A%5FgB%1Fs%40{props["Welralin_DocNo"]}%1C))";
                return $"{protocolSuffix}//{hostSuffix}";
            }
            if (urlGroup == "IFS_EE")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";
                // Query portion of the URL needs to pass through the special quoting facility
                string sqlQuery = $"DOC_CLASS = '{props["Welralin_DocClass"]}' and " +
                                   $"DOC_NO = '{props["Welralin_DocNo"]}' and " +
                                   $"DOC_REV = '{props["Welralin_DocRevision"]}' and " +
                                   $"DOC_SHEET = '{props["Welralin_DocSheet"]}'";
                // Add what ever needed to UrlQuery for client app hyperlink
                string urlQuery = $":frmDocumentContainer?CLIENTSEARCH={Globals.UrlEncodeSearchUri(sqlQuery)}";
                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf{urlQuery}";
            }
            return string.Empty;
        }

        public static string DocumentApprovalUrl(Hashtable props)
        {
            string urlGroup = Globals.ReadUrlGroup();
            if (urlGroup == "SPP")
            {
                // Unlike the distribution and access links, the SPP approval link asks for
                // ConfigType=GRID and names LU_NAME=DocIssue. Identity again comes from
                // DocIdParams.
                string urlString = $"ConfigID=2f738741-b120-4cc7-bf22-860b2f8df79a" +
                                              $"&ConfigType=GRID" +
                                              $"&LU_NAME=DocIssue" +
                                              $"&RunLightMode=true";
                return ComposeUrl("SppProcessUrl", "DocIdParams", urlString, props);
            }
            if (urlGroup == "IFS_W")
            {
                return ComposeUrl("IfsProcessUrl7", "DocIdParams", string.Empty, props);
            }
            if (urlGroup == "IFS_AURENA")
            {
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";

                serverUrl += "main/ifsapplications/web/page/ManageDocuments/DocumentDetail;$filter=";
                string queryParams = $"DocClass eq '{props["Welralin_DocClass"]}' and " +
                                     $"DocNo eq '{props["Welralin_DocNo"]}' and " +
                                     $"DocRev eq '{props["Welralin_DocRevision"]}'";

                queryParams = Uri.EscapeDataString(queryParams);

                return $"{serverUrl}{queryParams}";
            }
            if (urlGroup == "IFS_C")
            {
                string protocolSuffix = "ifsapf:";
                string hostSuffix = $"frmDocumentContainer?%5F%5FQUERY=(DOC%5FCLASS%2CDOC%5FNO)%20in%20((%3A%5FgB%1Fs%40{props["Welralin_DocClass"]}%1C%2C%3A%5FgB%1Fs%40{props["Welralin_DocNo"]}%1C))";
                return $"{protocolSuffix}//{hostSuffix}";
            }
            if (urlGroup == "IFS_EE")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";
                // Query portion of the URL needs to pass through the special quoting facility
                string sqlQuery = $"DOC_CLASS = '{props["Welralin_DocClass"]}' and " +
                                   $"DOC_NO = '{props["Welralin_DocNo"]}' and " +
                                   $"DOC_REV = '{props["Welralin_DocRevision"]}' and " +
                                   $"DOC_SHEET = '{props["Welralin_DocSheet"]}'";
                // Add what ever needed to UrlQuery for client app hyperlink
                string urlQuery = $":frmDocumentContainer?CLIENTSEARCH={Globals.UrlEncodeSearchUri(sqlQuery)}";
                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf{urlQuery}";
            }
            return string.Empty;
        }

        public static string DocumentAccessUrl(Hashtable props)
        {
            string urlGroup = Globals.ReadUrlGroup();
            if (urlGroup == "SPP")
            {
                // Only the ConfigID differs from the SPP distribution link; light mode is on and
                // the identity comes from DocIdParams.
                string urlString = $"ConfigID=deb26701-1250-423c-9755-2017bf07bec1" +
                                              $"&ConfigType=FORM" +
                                              $"&RunLightMode=true";
                return ComposeUrl("SppProcessUrl", "DocIdParams", urlString, props);
            }
            if (urlGroup == "IFS_W")
            {
                return ComposeUrl("IfsProcessUrl7", "DocIdParams", string.Empty, props);
            }
            if (urlGroup == "IFS_AURENA")
            {
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";

                serverUrl += "main/ifsapplications/web/page/ManageDocuments/DocumentDetail;$filter=";
                string queryParams = $"DocClass eq '{props["Welralin_DocClass"]}' and " +
                                     $"DocNo eq '{props["Welralin_DocNo"]}' and " +
                                     $"DocRev eq '{props["Welralin_DocRevision"]}'";

                queryParams = Uri.EscapeDataString(queryParams);

                return $"{serverUrl}{queryParams}";
            }
            if (urlGroup == "IFS_C")
            {
                string protocolSuffix = "ifsapf:";
                string hostSuffix = $"frmDocumentContainer?%5F%5FQUERY=(DOC%5FCLASS%2CDOC%5FNO)%20in%20((%3A%5FgB%1Fs%40{props["Welralin_DocClass"]}%1C%2C%3A%5FgB%1Fs%40{props["Welralin_DocNo"]}%1C))";
                return $"{protocolSuffix}//{hostSuffix}";
            }
            if (urlGroup == "IFS_EE")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";
                // Query portion of the URL needs to pass through the special quoting facility
                string sqlQuery = $"DOC_CLASS = '{props["Welralin_DocClass"]}' and " +
                                   $"DOC_NO = '{props["Welralin_DocNo"]}' and " +
                                   $"DOC_REV = '{props["Welralin_DocRevision"]}' and " +
                                   $"DOC_SHEET = '{props["Welralin_DocSheet"]}'";
                // Add what ever needed to UrlQuery for client app hyperlink
                string urlQuery = $":frmDocumentContainer?CLIENTSEARCH={Globals.UrlEncodeSearchUri(sqlQuery)}";
                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf{urlQuery}";
            }
            return string.Empty;
        }

        public static string DocumentRevisionUrl(Hashtable props)
        {
            string urlGroup = Globals.ReadUrlGroup();
            if (urlGroup == "SPP")
            {
                string urlString = $"ConfigID=5362215f-adb9-4737-929b-ac927820f870" +
                                              $"&ConfigType=FORM" +
                                              $"&RunLightMode=true";
                return ComposeUrl("SppProcessUrl", "DocIdParams", urlString, props);
            }
            if (urlGroup == "IFS_W")
            {
                // CREATE_NEW_REV=TRUE is appended after the substituted DocIdParams values and
                // joined with &, so ?DOC_NO=100 becomes ?DOC_NO=100&CREATE_NEW_REV=TRUE.
                // IFS_AURENA uses the same composed link.
                return ComposeUrl("IfsProcessUrl7", "DocIdParams", "CREATE_NEW_REV=TRUE", props);
            }
            if (urlGroup == "IFS_AURENA")
            {
                return ComposeUrl("IfsProcessUrl7", "DocIdParams", "CREATE_NEW_REV=TRUE", props);
            }
            if (urlGroup == "IFS_C")
            {
                string protocolSuffix = "ifsapf:";
                string hostSuffix = $"frmDocumentContainer?%5F%5FQUERY=(DOC%5FCLASS%2CDOC%5FNO)%20in%20((%3A%5FgB%1Fs%40{props["Welralin_DocClass"]}%1C%2C%3A%5FgB%1Fs%40{props["Welralin_DocNo"]}%1C))";
                return $"{protocolSuffix}//{hostSuffix}";
            }
            if (urlGroup == "IFS_EE")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";
                // Query portion of the URL needs to pass through the special quoting facility
                string sqlQuery = $"DOC_CLASS = '{props["Welralin_DocClass"]}' and " +
                                   $"DOC_NO = '{props["Welralin_DocNo"]}' and " +
                                   $"DOC_REV = '{props["Welralin_DocRevision"]}' and " +
                                   $"DOC_SHEET = '{props["Welralin_DocSheet"]}'";
                // Add what ever needed to UrlQuery for client app hyperlink
                string urlQuery = $":frmDocumentContainer?CLIENTSEARCH={Globals.UrlEncodeSearchUri(sqlQuery)}";
                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf{urlQuery}";
            }
            return string.Empty;
        }

        public static string DocumentConnectionUrl(Hashtable props)
        {
            string urlGroup = Globals.ReadUrlGroup();
            if (urlGroup == "SPP")
            {
                string urlString = $"ConfigID=1e7b608c-8648-46ca-ab60-83e9051f6824" +
                                              $"&ConfigType=FORM" +
                                              $"&RunLightMode=true";
                return ComposeUrl("SppProcessUrl", "DocIdParams", urlString, props);
            }
            if (urlGroup == "IFS_W")
            {
                // DocInfoObjectConnectionUrl has no fixed-path override in ComposeUrl, so its
                // process part must exist in the registry. SEARCH=Y follows the substituted
                // DocIdParams values.
                return ComposeUrl("DocInfoObjectConnectionUrl", "DocIdParams", "SEARCH=Y", props);
            }
            if (urlGroup == "IFS_AURENA")
            {
                return ComposeUrl("DocInfoObjectConnectionUrl", "DocIdParams", "SEARCH=Y", props);
            }
            if (urlGroup == "IFS_C")
            {
                string protocolSuffix = "ifsapf:";
                // The desktop connections link carries no document identity and opens the object
                // references window as it is.
                string hostSuffix = "tbwObjectReferences";
                return $"{protocolSuffix}//{hostSuffix}";
            }
            if (urlGroup == "IFS_EE")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";
                // Query portion of the URL needs to pass through the special quoting facility
                string sqlQuery = $"DOC_CLASS = '{props["Welralin_DocClass"]}' and " +
                                   $"DOC_NO = '{props["Welralin_DocNo"]}' and " +
                                   $"DOC_REV = '{props["Welralin_DocRevision"]}' and " +
                                   $"DOC_SHEET = '{props["Welralin_DocSheet"]}'";
                // Add what ever needed to UrlQuery for client app hyperlink
                string urlQuery = $":tbwObjectReferences?CLIENTSEARCH={Globals.UrlEncodeSearchUri(sqlQuery)}";
                // IFS_EE reuses the four-column condition but targets the tbwObjectReferences
                // window instead of the document container.
                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf{urlQuery}";
            }
            return string.Empty;
        }

        public static string ReleaseDocumentUrl(Hashtable props)
        {
            string urlGroup = Globals.ReadUrlGroup();
            if (urlGroup == "SPP")
            {
                // This uses the same ConfigID as the SPP info and email links, but with APP=NewRev
                // and light mode always on.
                string urlString = $"ConfigID=31c0f4cf-4334-4e9f-a650-46a34ba80a36" +
                                              $"&ConfigType=FORM" +
                                              $"&APP=NewRev" +
                                              $"&LU_NAME=DocIssue" +
                                              $"&RunLightMode=true";
                return ComposeUrl("SppProcessUrl", "DocIdParams", urlString, props);
            }
            if (urlGroup == "IFS_W")
            {
                return ComposeUrl("IfsProcessUrl7", "DocIdParams", string.Empty, props);
            }
            if (urlGroup == "IFS_AURENA")
            {
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";

                serverUrl += "main/ifsapplications/web/page/ManageDocuments/DocumentDetail;$filter=";
                string queryParams = $"DocClass eq '{props["Welralin_DocClass"]}' and " +
                                     $"DocNo eq '{props["Welralin_DocNo"]}' and " +
                                     $"DocRev eq '{props["Welralin_DocRevision"]}'";

                queryParams = Uri.EscapeDataString(queryParams);

                return $"{serverUrl}{queryParams}";
            }
            if (urlGroup == "IFS_C")
            {
                string protocolSuffix = "ifsapf:";
                string hostSuffix = $"frmDocumentContainer?%5F%5FQUERY=(DOC%5FCLASS%2CDOC%5FNO)%20in%20((%3A%5FgB%1Fs%40{props["Welralin_DocClass"]}%1C%2C%3A%5FgB%1Fs%40{props["Welralin_DocNo"]}%1C))";
                return $"{protocolSuffix}//{hostSuffix}";
            }
            if (urlGroup == "IFS_EE")
            {
                // Appropriate server url retrieved from registry and make sure it ends with a "/"
                string serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";
                // Query portion of the URL needs to pass through the special quoting facility
                string sqlQuery = $"{props["Welralin_DocClass"]}^{props["Welralin_DocNo"]}^{props["Welralin_DocRevision"]}^{props["Welralin_DocSheet"]}";
                // Add what ever needed to UrlQuery for client app hyperlink
                string urlQuery = $":frmDocumentContainer?action=get&key1={Globals.UrlEncodeSearchUri(sqlQuery)}";
                // IFS_EE addresses the document by a caret-joined key instead of a condition:
                // class DOC, number 100, revision A1 and sheet 1 give DOC^100^A1^1. The key is
                // encoded when it is placed in key1, and then the whole
                // :frmDocumentContainer?action=get&key1=… suffix goes through UrlEncodeSearchUri
                // again.
                return $"{serverUrl}client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf{Globals.UrlEncodeSearchUri(urlQuery)}";
            }
            return string.Empty;
        }

        public static string ReleaseArchiveDocumentUrl(Hashtable props)
        {
            // There is no url group check. The link is always composed from the SppProcessUrl and
            // DocIdParams registry entries, and it is null when either is missing, whatever group
            // is configured.
            string urlString = $"ConfigID=4ab8b4dc-d8f4-46f8-90b9-37fa8c6f10f3" +
                                      $"&ConfigType=FORM" +
                                      $"&P360FROMOFFICE=TRUE";
            return ComposeUrl("SppProcessUrl", "DocIdParams", urlString, props);
        }

        public static string CheckInDocumentUrl(Hashtable props, string filename, string title)
        {
            string urlGroup = Globals.ReadUrlGroup();
            if (urlGroup == "SPP")
            {
                // Need to replace the space with %20 in the filename string
                string urlString = $"ConfigID=0cf01ddc-ce15-4462-a921-a08b5d32772a" +
                                              $"&ConfigType=FORM" +
                                              $"&FileFromLib={filename.Replace(" ", "%20")}" +
                                              $"&FileTitle={title}";
                // Only the spaces in the file name are replaced; the title and every other
                // character go in unencoded. For example, My Doc.docx becomes
                // FileFromLib=My%20Doc.docx. Other groups get an empty string.
                return ComposeUrl("SppProcessUrl", string.Empty, urlString, props);
            }

            return string.Empty;
        }

        public static string SearchUrlSpp()
        {
            string urlString = $"ConfigID=65b2fee9-cde9-4c8f-8d4e-1582434360b5";
            // An empty table is enough because no parameter key is given, so ComposeUrl performs
            // no placeholder substitution.
            return ComposeUrl("SppDefaultUrl", string.Empty, urlString, new Hashtable());
        }
        #endregion

        #region Private Methods

        ///<summary>
        /// Compose the url string
        /// </summary>
        /// <param name="processKey">Key to process part of the url in the registry</param>
        /// <param name="paramsKey">Key to parameter part of the url in the registry</param>
        /// <param name="additional">Additional parameters to be appended to the url after parameter</param>
        /// <param name="props">Hash table that contains key value that needs to be replaced with actual values</param>
        /// <returns>Url string that is requested</returns>
        private static string ComposeUrl(string processKey, string paramsKey, string additional, Hashtable props)
        {
            // Appropriate server url retrieved from registry and make sure it ends with a "/"
            string serverUrl = Globals.ReadServerUrl();
            // An empty server url stays empty, which leaves a relative link starting with the
            // process part.
            if (!string.IsNullOrEmpty(serverUrl) && !serverUrl.EndsWith("/"))
                serverUrl += "/";

            // Process part of the url
            string aprocessString = WelralinRegistry.ReadLocalMachine("DocMan", processKey, null, false, false);
            // These two keys always get fixed paths, replacing whatever the registry holds for
            // them. Every other key depends on its DocMan registry value and makes the link null
            // when that value is empty.
            if (processKey == "CreateNewDocumentUrl")
            {
                aprocessString = "docmaw/CreateNewDocument.page";
            }
            else if (processKey == "DocInfoOverviewUrl")
            {
                aprocessString = "docmaw/DocTitleOvw.page";
            }

            // Returns null if there is no even a process part was found
            if (string.IsNullOrEmpty(aprocessString))
                return null;

            // Cleanup the process url part
            if (aprocessString.StartsWith("/"))
                aprocessString = aprocessString.Substring(1);
            // A leading slash is dropped so that it does not double the slash ending the server
            // url, and a trailing ? is dropped because the parameter part adds its own. For
            // example, /docmaw/X.page? becomes docmaw/X.page.
            if (aprocessString.EndsWith("?"))
                aprocessString = aprocessString.Substring(0, aprocessString.Length - 1);

            // Parameter part of the url
            string paramsString = string.Empty;
            if (!string.IsNullOrEmpty(paramsKey))
            {
                // A missing parameter entry makes the whole link null, even though the process
                // part was found.
                paramsString = WelralinRegistry.ReadLocalMachine("DocMan", paramsKey, null, false, false);
                if (string.IsNullOrEmpty(paramsString))
                    return null;

                // Cleanup the params url part
                if (!paramsString.StartsWith("?"))
                    paramsString = "?" + paramsString;
                // Each {$name} placeholder in the registry parameter string is replaced by
                // props[name], with the braces and dollar sign removed. A key that is missing or
                // null becomes an empty string, so the parameter stays in the url with no value.
                // For example, "DOC_NO={$Welralin_DocNo}" with Welralin_DocNo = "100" gives
                // "?DOC_NO=100".
                paramsString = Regex.Replace(paramsString, "\\{\\$(?<prop>.*?)\\}", m =>
                            props[m.Result("${prop}")] == null ? null : props[m.Result("${prop}")].ToString());
            }

            // This is additional parameter to be appended after the parameter part
            if (!string.IsNullOrEmpty(additional))
            {
                // Any leading & is removed from the extra text. The text is then joined with & or,
                // when there are no parameters, starts the query with ?. For example, DocIdParams
                // giving ?DOC_NO=100 plus SEARCH=Y yields ?DOC_NO=100&SEARCH=Y.
                if (additional.StartsWith("&"))
                    additional = additional.Substring(1);
                if (string.IsNullOrEmpty(paramsString))
                    paramsString = "?" + additional;
                else
                    paramsString = paramsString + "&" + additional;
            }

            // The result is the server url, the process path and an optional query, for example
            // server/docmaw/X.page?DOC_NO=100&SEARCH=Y.
            return serverUrl + aprocessString + paramsString;
        }
        #endregion

        /// <summary>
        /// Get a hash table from DocumentIdClass
        /// </summary>
        /// <param name="doc">Document Id Class to be used</param>
        public static Hashtable DocIdProperties(this WelralinDocumentInfo doc)
        {
            // These are the keys the inline builders read and the names a {$name} placeholder in
            // DocIdParams must use to be filled. As an extension method on WelralinDocumentInfo,
            // it is called as doc.DocIdProperties().
            return new Hashtable
            {
                ["Welralin_DocClass"] = doc.Class,
                ["Welralin_DocNo"] = doc.No,
                ["Welralin_DocRevision"] = doc.Rev,
                ["Welralin_DocSheet"] = doc.Sheet,
            };
        }

        /// <summary>
        /// Extract the hyperlink id from the hyperlink url string
        /// </summary>
        /// <param name="url">Hyperlink url string</param>
        /// <returns>Id of the hyperlink</returns>
        public static string CreateHyperlinkIdFromUrl(string url)
        {
            // Returns null for a url that is not a client url, and an empty string for a client
            // url that matches neither shape below.
            if (!IsIfsUrl(url))
                return null;

            // Create id based on the requested url
            StringBuilder id = new StringBuilder();
            // The external-view shape is tested first. Its id is the view name plus _EXTERNAL, so
            // a link to ifshome:view.DocTitle with CLIENTSEARCH gives DocTitle_EXTERNAL, a suffix
            // GetUrlToExternalView later strips. If no view name is found, the id stays empty.
            if (HasUrlExternalParameters(url))
            {
                string viewName = GetConnectedObjectViewNameFromUrl(url);
                if (!string.IsNullOrEmpty(viewName))
                {
                    id.Append(viewName);
                    id.Append("_EXTERNAL");
                }
            }
            else if (IsHyperLinkToDocument(url))
            {
                // Document container links get the fixed id DOC_INFO_EXTERNAL, which
                // GetUrlToExternalView turns back into the view name DOC_INFO.
                id.Append("DOC_INFO");
                id.Append("_EXTERNAL");
            }
            return id.ToString();
        }

        /// <summary>
        /// Extract the string from the url
        /// </summary>
        private static string ExtractString(string parameter)
        {
            // Spaces are removed first, so DOC_NO = 'A1' becomes DOC_NO='A1'. The part before the
            // first = is the column name, and the part between the first and second = is the
            // value.
            parameter = parameter.Replace(" ", "");

            string[] protocolAndViewParameters = parameter.Split('=');
            string protocol = protocolAndViewParameters[0];
            string viewParameter = protocolAndViewParameters[1];

            // Since there is no refference where string couounts words, use of underscore to split them
            string[] propertyWithSplitter = protocol.Split('_');
            // Only the first two underscore-separated words are used. They are lower-cased and
            // then title-cased with the current culture, so DOC_NO gives Doc and No, joined as
            // DocNo.
            var firstElement = propertyWithSplitter[0].ToLower();
            var secondElement = propertyWithSplitter[1].ToLower();

            // To be sure big letter exceeds the first element
            TextInfo textInfo = CultureInfo.CurrentCulture.TextInfo;
            var firstProperty = textInfo.ToTitleCase(firstElement);
            // Similar operation performed with second confition
            var secondProperty = textInfo.ToTitleCase(secondElement);

            // compose one property with string used by url
            return $"{firstProperty + secondProperty}%20eq%20{viewParameter}";
        }

        public static string GetUrlToExternalView(string url, DocumentInfo documentInfo)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            string viewName = null;
            string gotoUrlString = null;

            // An id from CreateHyperlinkIdFromUrl ends in the nine characters _EXTERNAL, which are
            // cut off to leave the view name: ABC_EXTERNAL gives ABC. A full client url is parsed
            // with the view regex instead. Anything else leaves the view name null, and the method
            // returns null.
            if (url.EndsWith("_EXTERNAL"))
            {
                int viewPostition = url.Length - ("_EXTERNAL").Length;
                viewName = url.Substring(0, viewPostition);
            }
            else if (IsIfsUrl(url))
            {
                // Client url
                viewName = GetConnectedObjectViewNameFromUrl(url);
            }

            if (string.IsNullOrEmpty(viewName))
                return null;

            // The connected object is looked up by view name, or added when it is absent, and then
            // builds the target url from documentInfo. A null object gives a null result.
            ConnectedObject connectedObject = ConnectedObjectCollection.GetOrAddConnectedObjectByViewName(viewName);
            if (connectedObject != null)
            {
                gotoUrlString = connectedObject.GetUrlToViewWithData(documentInfo);
            }

            return gotoUrlString;
        }

        public static string GetProcessUrl(Hashtable props, 
            string processType)
        {
            string urlGroup = Globals.ReadUrlGroup();

            int ifsVer = (int)Globals.AGlobal.Connection.IFSVersion;
            bool isIFSCloud = ifsVer > 9;

            // processType passes only if it occurs inside the text "VIEW CHECKOUT", such as VIEW
            // or CHECKOUT. Anything else returns null before any url is read.
            if (!"VIEW CHECKOUT".Contains(processType))
                return null;

            // A B2EServerURL environment value takes precedence. It is used as it is, with only a
            // trailing ? ensured, and no page path is appended.
            string serverUrl = Globals.GetEnvironmentValue("B2EServerURL");
            if (string.IsNullOrEmpty(serverUrl))
            {
                serverUrl = Globals.ReadServerUrl();
                if (!serverUrl.EndsWith("/"))
                    serverUrl += "/";
                // Without that value, the path depends on version and group. At version 9 or
                // lower, every group uses b2e/secured/docmaw/EdmMacro.page?. Cloud versions add a
                // group-specific path for IFS_EE, IFS_W and IFS_AURENA, and nothing for SPP or
                // IFS_C.
                if (isIFSCloud)
                {
                    if (urlGroup == "IFS_EE")
                    {
                        serverUrl += $"client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf:frmDocumentContainer";
                    }
                    else if (urlGroup == "IFS_W")
                    {
                        serverUrl += "main/ifsapplications/web/page/ManageDocuments/DocumentDetail;$filter=";
                    }
                    else if (urlGroup == "IFS_AURENA")
                    {
                        serverUrl += "main/ifsapplications/web/page/DocumentRevision/Form;$filter=";
                    }

                }
                else
                {
                    serverUrl += "b2e/secured/docmaw/EdmMacro.page?";
                }

            }
            else
            {
                if (!serverUrl.EndsWith("?"))
                    serverUrl += "?";
            }

            string parameter = string.Empty;
            if (isIFSCloud)
            {
                if (urlGroup == "IFS_EE")
                {
                    parameter = $"?DOC_CLASS={props["Welralin_DocClass"]}" +
                                    $"&DOC_NO={props["Welralin_DocNo"]}" +
                                    $"&DOC_SHEET={props["Welralin_DocSheet"]}" +
                                    $"&DOC_REV={props["Welralin_DocRevision"]}" +
                                    $"&ACTION={processType}";
                    // For cloud IFS_EE, the query, leading ? included, is escaped as a whole by
                    // Uri.EscapeDataString, so ?, = and & after frmDocumentContainer become %3F,
                    // %3D and %26.
                    parameter = Uri.EscapeDataString(parameter);
                }
                else if (urlGroup == "IFS_W")
                {
                    // IFS_W and IFS_AURENA reuse the $filter condition from DocumentInfoUrl, and
                    // processType is not part of it. For SPP or IFS_C on a cloud version, the
                    // parameter stays empty and only the server part is returned.
                    parameter = $"DocClass eq '{props["Welralin_DocClass"]}' and " +
                                 $"DocNo eq '{props["Welralin_DocNo"]}' and " +
                                 $"DocRev eq '{props["Welralin_DocRevision"]}'";
                    parameter = Uri.EscapeDataString(parameter);
                }
                else if (urlGroup == "IFS_AURENA")
                {
                    parameter = $"DocClass eq '{props["Welralin_DocClass"]}' and " +
                                $"DocNo eq '{props["Welralin_DocNo"]}' and " +
                                $"DocRev eq '{props["Welralin_DocRevision"]}'";
                    parameter = Uri.EscapeDataString(parameter);
                }

            }
            else
            {
                // DocIdProperties does not fill Welralin_DocType, so DOC_TYPE is empty unless the
                // caller added that key to props.
                parameter = $"PROCESS_DB={processType}" +
                             $"&DOC_TYPE={props["Welralin_DocType"]}" +
                             $"&DOC_CLASS={props["Welralin_DocClass"]}" +
                             $"&DOC_NO={props["Welralin_DocNo"]}" +
                             $"&DOC_SHEET={props["Welralin_DocSheet"]}" +
                             $"&DOC_REV={props["Welralin_DocRevision"]}";
            }

            // Below cloud, with no B2EServerURL, the result reads
            // server/b2e/secured/docmaw/EdmMacro.page?PROCESS_DB=VIEW&DOC_TYPE=&DOC_CLASS=DOC&DOC_NO=100&DOC_SHEET=1&DOC_REV=A1.
            return serverUrl + parameter;
        }
    }
}
