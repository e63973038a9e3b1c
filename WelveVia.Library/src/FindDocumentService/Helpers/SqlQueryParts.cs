/*
 * Holds Oracle SQL text fragments that are joined into document search queries over document
 * revisions (Dir), their files (Ef) and file applications (Ea), plus one complete revision-history
 * query. The fragments fall into select-list columns, FROM-list inline views, and WHERE conditions
 * that begin with "and". A fragment's leading or trailing comma, or its leading "and", fixes where
 * it can sit. Most object names carry a {0} placeholder for a schema prefix, and values arrive
 * through named bind variables such as :PERSON_ID, :FROM_DATE or :KEY_ATTRIB_TEXT. Pairs labelled
 * by version in their SQL comments are alternative forms of the same column or join, so only one
 * of each pair belongs in a query.
 */
namespace WelveVia.Library.FindDocumentService.Helpers
{
    /// <summary>
    /// Has only const string members and no instance fields, so it serves purely as a named
    /// container for the SQL text; an instance carries nothing.
    /// </summary>
    public struct SqlQueryParts
    {
        /// <summary>
        /// Opens the select list with document keys, descriptions and file columns. It ends with
        /// "Dir.objid, ", so another column must follow, either one of the ObjectConnections
        /// fragments or SelectStartPart2. The Application case compares extensions case-sensitively
        /// and takes the first match, for example 'DOCX' gives 'WORD' and 'MSG' gives 'OUTLOOK'; an
        /// unlisted extension such as 'TXT' falls back to Ea.File_Type. Checked_Out_Sign is only
        /// filled while the file is 'Checked Out', and is null otherwise.
        /// </summary>
        public const string SelectStartPart1 = @"  select 
                Dir.Doc_Class,
                {0}.Doc_Class_Api.Get_Name(Dir.Doc_Class) Doc_Class_Desc,
                Dir.Doc_No,
                Dir.Doc_Sheet,
                Dir.Doc_Rev,
                Dir.Format_Size Doc_Format,
                {0}.Doc_Format_Api.Get_Description(Dir.Format_Size) Doc_Format_Desc,
                DIR.STATE DOCUMENT_STATE,
                Dir.Objstate Objstate,
                {0}.Doc_Title_Api.Get_Title(Dir.Doc_Class, Dir.Doc_No) Title,
                Dir.Doc_Resp_Sign,
                {0}.Person_Info_Api.Get_Name(Dir.Doc_Resp_Sign) Doc_Resp_Name,
                case
                    when Ea.File_Extention in ('DOC', 'DOCX', 'DOCM', 'DOTX', 'DOTM') then
                    'WORD'
                    when Ea.File_Extention in ('XLSX', 'XLS', 'XLSM', 'XLTX', 'XLSB', 'XLTM') then
                    'EXCEL'
                    when Ea.File_Extention = 'MSG' then
                    'OUTLOOK'
                    when Ea.File_Extention in ('PPTX', 'PPT', 'PPTM', 'POTX') then
                    'POWERPOINT'
                    when Ea.File_Extention in ('PDF') then
                    'PDF'
                    else
                    Ea.File_Type
                end as Application,
                Ef.Objstate File_State,
                case
                    when Ef.Objstate = 'Checked Out' then
                    Ef.Checked_Out_Sign
                end Checked_Out_Sign,
                Ea.File_Extention,
                Ef.Doc_Type,
                Dir.Language_Code,
                (select {0}.Person_Info_Api.Get_Name(Created_By) || '^' || Date_Created || '^' || Info_Category || '^' || Note
                    from {0}.Document_Issue_History Dh3
                    where Dh3.Doc_Class = Dir.Doc_Class
                    and Dh3.Doc_No = Dir.Doc_No
                    and Dh3.Doc_Sheet = Dir.Doc_Sheet
                    and Dh3.Doc_Rev = Dir.Doc_Rev
                    and Dh3.Line_No = (select Nvl(max(Line_No), 0)
                                        from {0}.Document_Issue_History
                                        where Doc_Class = Dir.Doc_Class
                                            and Doc_No = Dir.Doc_No
                                            and Doc_Rev = Dir.Doc_Rev
                                            and Doc_Sheet = Dir.Doc_Sheet)) Hi_Created_By,
                    (select Date_Created
                    from IFSAPP.Document_Issue_History Dh4
                    where Dh4.Doc_Class = Dir.Doc_Class
                    and Dh4.Doc_No = Dir.Doc_No
                    and Dh4.Doc_Sheet = Dir.Doc_Sheet
                    and Dh4.Doc_Rev = Dir.Doc_Rev
                    and Dh4.Line_No = (select Nvl(max(Line_No), 0)
                                        from IFSAPP.Document_Issue_History
                                        where Doc_Class = Dir.Doc_Class
                                            and Doc_No = Dir.Doc_No
                                            and Doc_Rev = Dir.Doc_Rev
                                            and Doc_Sheet = Dir.Doc_Sheet)) Last_Change,
                Ef.File_Name,
                (select File_Name
                    from {0}.Edm_File Ef2
                    where Ef2.Doc_Class = Dir.Doc_Class
                    and Ef2.Doc_No = Dir.Doc_No
                    and Ef2.Doc_Rev = Dir.Doc_Rev
                    and Ef2.Doc_Sheet = Dir.Doc_Sheet
                    and Ef2.Doc_Type = 'VIEW') View_File, 
Dir.objid, 
";

        /// <summary>
        /// Adds an Object_Connections column listing at most nine connected objects, because Rownum
        /// &lt; 10 stops the subquery after nine rows. Each entry is the LU name, two tab
        /// characters (Chr(9)) and the instance description, and Listagg puts a newline (Chr(10))
        /// between entries ordered by LU name. It ends with a comma, so SelectStartPart2 must
        /// follow it.
        /// </summary>
        public const string ObjectConnectionsColumnPartIfs8Ifs9 = @"
        /* IFS 8 and 9 only Start*/      
          (select Listagg(Lu_Name || Chr(9) || Chr(9) || {0}.Object_Connection_Sys.Get_Instance_Description(Lu_Name, null, Key_Ref), Chr(10)) Within group(order by Lu_Name)
            from {0}.Doc_Reference_Object
                where Doc_Class = Dir.Doc_Class
                and Doc_No = Dir.Doc_No
                and Doc_Sheet = Dir.Doc_Sheet
                and Doc_Rev = Dir.Doc_Rev
                and Rownum < 10) Object_Connections, 
       /* IFS 8 and 9 only  End*/
        ";

        /// <summary>
        /// Produces the same Object_Connections column through wm_concat, which takes no separator
        /// argument, so the entries are not newline-separated as in the Listagg form and have no
        /// defined order. The same nine-row Rownum limit applies, and the trailing comma again
        /// requires SelectStartPart2 to follow.
        /// </summary>
        public const string ObjectConnectionsColumnPartIfs7 = @"
         /* IFS 7  Start*/
       (select wm_concat(Lu_Name || Chr(9) || Chr(9) || {0}.Object_Connection_Sys.Get_Instance_Description(Lu_Name, null, Key_Ref)) 
                from {0}.Doc_Reference_Object
                where Doc_Class = Dir.Doc_Class
                and Doc_No = Dir.Doc_No
                and Doc_Sheet = Dir.Doc_Sheet
                and Doc_Rev = Dir.Doc_Rev
                and Rownum < 10) Object_Connections, 
        /* IFS 7  End*/
  ";

        /// <summary>
        /// Computes Doc_Action_Status, a caret-separated token list such as 'VIEW^EDIT^' or
        /// 'VIEW^CHECKED_OUT_SIGN:&lt;sign&gt;^', from the revision state, the file state and the
        /// access API results. Each inner case takes the first WHEN that holds, so a Preliminary,
        /// checked-in file with edit access yields 'VIEW^EDIT^' even though view access is also
        /// TRUE. A checkout by the current user is tested before the plain view-access branch, so
        /// that user gets EDIT and CHECK_IN. The fragment binds both :USER_ID and :PERSON_ID, so
        /// both must be supplied. It ends without a comma, so any later column has to start with
        /// its own comma.
        /// </summary>
        public const string SelectStartPart2 = @"
        case
         when Dir.Objstate = 'Preliminary' then
          case
            when Ef.Objstate = 'Checked In' and {0}.Doc_Issue_Api.Get_Edit_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
             'VIEW^EDIT^'
            when Ef.Objstate = 'Checked In' and {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
             'VIEW^'
            when Ef.Objstate = 'Checked In' and {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'FALSE' then
             'NO_ACCESS^'
            when Ef.Objstate = 'Checked Out' and Checked_Out_Sign = :USER_ID then
             'VIEW^EDIT^CHECK_IN^COMMENT:Checked Out to current user^'
            when Ef.Objstate = 'Checked Out' and {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
             'VIEW^CHECKED_OUT_SIGN:' || Ef.Checked_Out_Sign || '^'
            when Ef.Objstate = 'Checked Out' and {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'FALSE' then
             'NO_ACCESS^'
            else
             'UNDEFINED^'
          end
         when Dir.Objstate = 'Released' then
          case
            when {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
             'VIEW^'
            else
             'NO_ACCESS^'
          end
         when Dir.Objstate = 'Approved' then
          case
            when {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
             'VIEW^'
            else
             'NO_ACCESS^'
          end
         when Dir.Objstate = 'Approval In Progress' then
          case
            when Dir.Approval_Update = 'TRUE' then
             case
               when Ef.Objstate = 'Checked In' and {0}.Doc_Issue_Api.Get_Edit_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                'VIEW^EDIT^COMMENT:Update allowed during approval^'
               when Ef.Objstate = 'Checked In' and {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                'VIEW^COMMENT:Update allowed during approval, user has only view access^'
               when Ef.Objstate = 'Checked Out' and Checked_Out_Sign = :PERSON_ID then
                'VIEW^EDIT^CHECK_IN^CHECKED_OUT_SIGN:' || :PERSON_ID || '^COMMENT:Update allowed during approval, and checked out to current user^'
               when Ef.Objstate = 'Checked Out' and {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                'VIEW^CHECKED_OUT_SIGN:' || Ef.Checked_Out_Sign || '^COMMENT:Update allowed during approval, checked out by other user^'
               when Ef.Objstate = 'Operation In Progress' then
                'UNDEFINED^'
               else
                'NO_ACCESS^COMMENT:Update allowed during approval, user has no access'
             end
            else
             case
               when Ef.Objstate = 'Operation In Progress' then
                'UNDEFINED'
               when {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                'VIEW^COMMENT:Update not allowed during approval^'
               else
                'NO_ACCESS^COMMENT:Update not allowed during approval^'
             end
          end
         when Dir.Objstate = 'Obsolete' then
          case
            when {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
             'VIEW^COMMENT:Obsolete document^'
            else
             'NO_ACCESS^COMMENT:Obsolete document^'
          end
         else
          'UNDEFINED'
       end Doc_Action_Status";

        /// <summary>
        /// Adds a Hit_Rate column from the text-search rank. The leading comma lets it follow
        /// Doc_Action_Status directly. It names the Doc_Content alias, so one of the ContentsPart2
        /// inline views must be present in the FROM list.
        /// </summary>
        public const string ContentsPart1 = @"
        /* CONTENTS query 1 Start */
              ,  Doc_Content.Rank Hit_Rate
        /* CONTENTS query  1 End */";

        /// <summary>
        /// Builds the Doc_Content inline view from the application search function, which returns
        /// Title as a document key together with a Rank. :ORA_CONTENT_TEXT carries the search text.
        /// The trailing comma means another FROM source must follow it. Rows are matched to
        /// documents through ContentsPart3Ifs9, not by separate key columns.
        /// </summary>
        public const string ContentsPart2Ifs9 = @"
       /*-----------------------------------------------------*/
       /* IFS 9 CONTENTS query 2 - Start                         */       
       
             (select Title Doc_Key, Rank, Hits
        from table({0}.Application_Search_Sys.Get_Search_Result__('DocumentContent', :ORA_CONTENT_TEXT, '1000', 'FALSE'))
       order by Rank desc) Doc_Content,
       
       /* IFS 9 CONTENTS query 2 End                               */
      ";

        /// <summary>
        /// Builds Doc_Content with Oracle Text directly. The label 1 in Contains(..., 1) ties it to
        /// Score(1), so each matching stored file gets a relevance score. Grouping by the four
        /// document keys and taking max(Score(1)) collapses several matching files of one revision
        /// into a single row that carries the best score. The search text is converted by
        /// Convert_Search_Criteria__ before Contains sees it.
        /// </summary>
        public const string ContentsPart2Ifs8 = @"
       /* IFS 8 CONTENTS query 2 - Start                             */
       
      (select Doc_Class, Doc_No, Doc_Sheet, Doc_Rev, max(Score(1)) Rank
          from {0}.Edm_File_Storage_Sd --'DocumentContent'
         where Contains(Text_Id$, {0}.Application_Search_Sys.Convert_Search_Criteria__(:ORA_CONTENT_TEXT), 1) > 0
         group by Doc_Class, Doc_No, Doc_Sheet, Doc_Rev
         order by max(Score(1)) desc) Doc_Content,
       
       /* IFS 8 CONTENTS query 2 - End      */                      
      ";

        /// <summary>
        /// Joins Dir to the search-function results by rebuilding the same key text, class, number,
        /// sheet and revision separated by ' - '. For example class 'A', number '100', sheet '1'
        /// and revision 'B' must equal 'A - 100 - 1 - B' exactly for the row to be kept.
        /// </summary>
        public const string ContentsPart3Ifs9 = @"
       /*-----------------------------------------------------*/
       /* IFS 9 CONTENTS query 3 - Start                        */       
       
            and Dir.Doc_Class || ' - ' || Dir.Doc_No || ' - ' || Dir.Doc_Sheet || ' - ' || Dir.Doc_Rev = Doc_Content.Doc_Key
       
       /* IFS 9 CONTENTS query 3 End                               */
      ";

        /// <summary>
        /// Joins Dir to the Oracle Text view on the four separate key columns, matching the
        /// grouping keys that ContentsPart2Ifs8 produces.
        /// </summary>
        public const string ContentsPart3Ifs8 = @"
       /* IFS 8 CONTENTS query 3 - Start                             */
       
            and Dir.Doc_Class = Doc_Content.Doc_Class
            and Dir.Doc_No = Doc_Content.Doc_No
            and Dir.Doc_Sheet = Doc_Content.Doc_Sheet
            and Dir.Doc_Rev = Doc_Content.Doc_Rev
       
       /* IFS 8 CONTENTS query 3 - End                            */
      ";

        /// <summary>
        /// Sorts the best text matches first. It refers to doc_content, so it is only valid when a
        /// ContentsPart2 view is in the FROM list.
        /// </summary>
        public const string ContentsOrderBy = @"
        /* If CONTENTS query                                */
         order by doc_content.rank desc
        ";

        /// <summary>
        /// Starts the FROM list on Doc_Issue. The trailing comma means an inline view or table must
        /// follow, and the Dir, Ef and Ea aliases it defines are the ones every other fragment
        /// refers to.
        /// </summary>
        public const string SelectFromPart1 = @"
          from {0}.Doc_Issue       Dir,
               {0}.Edm_File        Ef,
               {0}.Edm_Application Ea, ";

        /// <summary>
        /// Is the same FROM start as SelectFromPart1 but reads revisions from Doc_Issue_Cfv under
        /// the same Dir alias, so the rest of the query stays unchanged. The trailing comma again
        /// requires another source after it.
        /// </summary>
        public const string SelectFromPart3 = @"
          from {0}.Doc_Issue_Cfv   Dir,
               {0}.Edm_File        Ef,
               {0}.Edm_Application Ea, ";

        /// <summary>
        /// Reduces the whole issue history to one row per revision key, keeping the highest line
        /// number and the latest creation date. Only history rows created by :USERID_INVOLVED
        /// count, so revisions that person never handled drop out. TimeSpanPart2 joins this Dh view
        /// to Dir.
        /// </summary>
        public const string AnyTimePartInvolved1 = @"
       /*-----------------------------------------------------*/
       /* ANYTIME query 1 - Start                            */
       (select Doc_Class, Doc_No, Doc_Sheet, Doc_Rev, max(Dh.Line_No) Max_Line_No, max(Dh.Date_Created) Latest_Handling
          from {0}.Document_Issue_History Dh
         where Created_By = :USERID_INVOLVED
         group by Doc_Class, Doc_No, Doc_Sheet, Doc_Rev) Dh, 
       /* ANYTIME query 1 - end                              */
       /*-----------------------------------------------------*/
        ";

        /// <summary>
        /// Is the same Dh view without any person or date filter, so every revision with at least
        /// one history row appears together with its latest handling date.
        /// </summary>
        public const string AnyTimePart1 = @"
       /*-----------------------------------------------------*/
       /* ANYTIME query 1 - Start                            */
       (select Doc_Class, Doc_No, Doc_Sheet, Doc_Rev, max(Dh.Line_No) Max_Line_No, max(Dh.Date_Created) Latest_Handling
          from {0}.Document_Issue_History Dh
         group by Doc_Class, Doc_No, Doc_Sheet, Doc_Rev) Dh, 
       /* ANYTIME query 1 - end                              */
       /*-----------------------------------------------------*/
        ";

        /// <summary>
        /// Keeps history rows whose Date_Created lies within the :FROM_DATE to :TO_DATE range, both
        /// parsed with the 'YYYY-MM-DD-HH24.MI.SS' mask. Subtracting and adding 1 moves each bound
        /// by one day in Oracle date arithmetic, so a three-day range actually covers five days.
        /// </summary>
        public const string TimeSpanPart1 = @"
       /*-----------------------------------------------------*/
       /* TIMESPAN query 1 - Start                            */
       (select Doc_Class, Doc_No, Doc_Sheet, Doc_Rev, max(Dh.Line_No) Max_Line_No, max(Dh.Date_Created) Latest_Handling
          from {0}.Document_Issue_History Dh
         where Dh.Date_Created between To_Date(:FROM_DATE, 'YYYY-MM-DD-HH24.MI.SS') - 1 and To_Date(:TO_DATE, 'YYYY-MM-DD-HH24.MI.SS') + 1
         group by Doc_Class, Doc_No, Doc_Sheet, Doc_Rev) Dh, 
       /* TIMESPAN query 1 - end                              */
       /*-----------------------------------------------------*/
        ";

        /// <summary>
        /// Applies the widened date window of TimeSpanPart1 and also limits history rows to those
        /// created by :USERID_INVOLVED.
        /// </summary>
        public const string TimeSpanPartInvolved1 = @"
       /*-----------------------------------------------------*/
       /* TIMESPAN query 1 - Start                            */
       (select Doc_Class, Doc_No, Doc_Sheet, Doc_Rev, max(Dh.Line_No) Max_Line_No, max(Dh.Date_Created) Latest_Handling
          from {0}.Document_Issue_History Dh
         where Dh.Date_Created between To_Date(:FROM_DATE, 'YYYY-MM-DD-HH24.MI.SS') - 1 and To_Date(:TO_DATE, 'YYYY-MM-DD-HH24.MI.SS') + 1
         and Created_By = :USERID_INVOLVED
         group by Doc_Class, Doc_No, Doc_Sheet, Doc_Rev) Dh, 
       /* TIMESPAN query 1 - end                              */
       /*-----------------------------------------------------*/
        ";
        /// <summary>
        /// Selects revisions by their creation date Dt_Cre within the widened window, instead of by
        /// history dates. History rows are matched on Doc_No alone, so Latest_Handling is the
        /// latest date among every history row sharing that document number, whatever its class,
        /// sheet or revision. Unlike the history-based forms, this view has no Max_Line_No column.
        /// Its names are fixed to IFSAPP rather than {0}.
        /// </summary>
        public const string TimeSpanPartReferDate1 = @"
       /*-----------------------------------------------------*/
       /* TIMESPAN query 1 - Start                            */
       (select Dh.Doc_Class, Dh.Doc_No, Dh.Doc_Sheet, Dh.Doc_Rev, max(dhist.Date_Created) Latest_Handling
          from IFSAPP.Doc_Issue Dh, IFSAPP.Document_Issue_History dhist
         where Dh.Dt_Cre between To_Date(:FROM_DATE, 'YYYY-MM-DD-HH24.MI.SS') - 1 and To_Date(:TO_DATE, 'YYYY-MM-DD-HH24.MI.SS') + 1
         and Dh.Doc_No = dhist.doc_no
         group by Dh.Doc_Class, Dh.Doc_No, Dh.Doc_Sheet, Dh.Doc_Rev) Dh, 
       /* TIMESPAN query 1 - end                              */
       /*-----------------------------------------------------*/
        ";

        /// <summary>
        /// Is TimeSpanPartReferDate1 with an extra filter on USER_CREATED = :USERID_INVOLVED,
        /// keeping only revisions that this person created.
        /// </summary>
        public const string TimeSpanPartReferDateInvolved1 = @"
       /*-----------------------------------------------------*/
       /* TIMESPAN query 1 - Start                            */
       (select Dh.Doc_Class, Dh.Doc_No, Dh.Doc_Sheet, Dh.Doc_Rev, max(dhist.Date_Created) Latest_Handling
          from IFSAPP.Doc_Issue Dh, IFSAPP.Document_Issue_History dhist
         where Dh.Dt_Cre between To_Date(:FROM_DATE, 'YYYY-MM-DD-HH24.MI.SS') - 1 and To_Date(:TO_DATE, 'YYYY-MM-DD-HH24.MI.SS') + 1
         and USER_CREATED = :USERID_INVOLVED
         and Dh.Doc_No = dhist.doc_no
         group by Dh.Doc_Class, Dh.Doc_No, Dh.Doc_Sheet, Dh.Doc_Rev) Dh, 
       /* TIMESPAN query 1 - end                              */
       /*-----------------------------------------------------*/
        ";


        /// <summary>
        /// Links the Dh view to Dir on all four revision keys. Any AnyTime or TimeSpan view needs
        /// this fragment, otherwise Dh would be cross-joined with every revision.
        /// </summary>
        public const string TimeSpanPart2 = @"
      /*---------------------------------------------------*/
      /* TIMESPAN query 2 - Start                            */
      
       and Dir.Doc_Class = Dh.Doc_Class
       and Dir.Doc_No = Dh.Doc_No
       and Dir.Doc_Rev = Dh.Doc_Rev
       and Dir.Doc_Sheet = Dh.Doc_Sheet
   
      /* TIMESPAN query 2 - End                            */
      /*---------------------------------------------------*/
        ";

        /// <summary>
        /// Puts the most recently handled revisions first. It needs one of the Dh views in the FROM
        /// list.
        /// </summary>
        public const string TimeSpanOrderBy = @"
        /* Else if  TIMESPAN */
         order by Dh.Latest_Handling desc
        ";

        /// <summary>
        /// Sorts the same way as TimeSpanOrderBy, for queries built on the ReferDate views.
        /// </summary>
        public const string ReferDateOrderBy = @"
        order by Dh.latest_handling desc
        ";

        /// <summary>
        /// Collects document class and number pairs whose text matches :KEY_ATTRIB_TEXT as a
        /// substring. Matches can come from the title, from the concatenated class, creator and
        /// info, from the document number, from the correspondent code, from the reference, or from
        /// the customer or supplier correspondent name. All of these tests ignore case except the
        /// Doc_No test, which is case-sensitive. UNION ALL keeps duplicates, and the outer GROUP BY
        /// then collapses them, so a document matched by both title and number appears once. When
        /// the correspondent code itself already matches, the name lookup receives '' (null in
        /// Oracle) instead of the code.
        /// </summary>
        public const string AttributePart1 = @"
       /* ---------------------------------------------------*/
       /* ATTRIBUTE Query 1 Start                            */
       
       (select Doc_Class, Doc_No
          from (select Dt2.Doc_Class, Dt2.Doc_No
                  from {0}.Doc_Title Dt2
                 where (Upper(Dt2.Title) like '%' || Upper(:KEY_ATTRIB_TEXT) || '%')
                union all
                select Dt2.Doc_Class, Dt2.Doc_No
                  from {0}.Doc_Title Dt2
                 where Upper(Dt2.Doc_Class || Dt2.User_Created || Dt2.Info) like '%' || Upper(:KEY_ATTRIB_TEXT) || '%'
                union all
                select Dt2.Doc_Class, Dt2.Doc_No from {0}.Doc_Title Dt2 where Dt2.Doc_No like '%' || :KEY_ATTRIB_TEXT || '%'
                UNION ALL
                SELECT DI.Doc_Class, DI.Doc_No
                FROM IFSAPP.Doc_Issue DI
                WHERE UPPER(DI.CORRESPONDENT) LIKE '%' || UPPER(:KEY_ATTRIB_TEXT) || '%'
                UNION ALL
                SELECT DI.Doc_Class, DI.Doc_No
                FROM IFSAPP.Doc_Issue DI
                WHERE UPPER(DI.REFERENCE) LIKE '%' || UPPER(:KEY_ATTRIB_TEXT) || '%'
                UNION ALL
                SELECT DI.Doc_Class, DI.Doc_No
                FROM IFSAPP.Doc_Issue DI
                WHERE UPPER(IFSAPP.Doc_Issue_Api.Get_Correspondent_Name(
                    CASE WHEN UPPER(DI.CORRESPONDENT) NOT LIKE '%' || UPPER(:KEY_ATTRIB_TEXT) || '%' 
                         THEN DI.CORRESPONDENT 
                         ELSE '' 
                    END, 'CUSTOMER')) LIKE '%' || UPPER(:KEY_ATTRIB_TEXT) || '%'
                UNION ALL
                SELECT DI.Doc_Class, DI.Doc_No
                FROM IFSAPP.Doc_Issue DI
                WHERE UPPER(IFSAPP.Doc_Issue_Api.Get_Correspondent_Name(
                    CASE WHEN UPPER(DI.CORRESPONDENT) NOT LIKE '%' || UPPER(:KEY_ATTRIB_TEXT) || '%' 
                         THEN DI.CORRESPONDENT 
                         ELSE '' 
                    END, 'SUPPLIER')) LIKE '%' || UPPER(:KEY_ATTRIB_TEXT) || '%')
         group by Doc_Class, Doc_No) Doc_Attrib,
       
       /* ATTRIBUTE Query End                                */
       /* ---------------------------------------------------*/
        ";

        /// <summary>
        /// Joins the Doc_Attrib view to Dir on class and number only, so every sheet and revision
        /// of a matching document qualifies.
        /// </summary>
        public const string AttributePart2 = @"
      /* ATTRIBUTE query 2 Start                             */
      
       and Dir.Doc_Class = Doc_Attrib.Doc_Class
       and Dir.Doc_No = Doc_Attrib.Doc_No

        /* ATTRIBUTE query 2 End                               */
        ";

        /// <summary>
        /// Defines Doc_Seq, the set of revision keys the person in :PERSON_ID may view. Access can
        /// be granted directly or through group membership, and a member row with person_id '*'
        /// counts for every person. UNION removes duplicates, so a revision reachable both ways
        /// gives one key instead of doubling the result rows. Having no trailing comma, it must be
        /// the last FROM source.
        /// </summary>
        public const string SelectFromPart2 = @"
        (select Doc_Class, Doc_No, Doc_Sheet, Doc_Rev
                  from {0}.Document_Issue_Access Da
                 where View_Access = 1
                   and Person_Id = :PERSON_ID
                union
                select Doc_Class, Doc_No, Doc_Sheet, Doc_Rev
                  from {0}.Document_Issue_Access Da, {0}.Document_Group_Members Dgm
                 where View_Access = 1
                   and (Dgm.Person_Id = :PERSON_ID or dgm.person_id = '*')
                   and Da.Group_Id = Dgm.Group_Id) Doc_Seq ";

        /// <summary>
        /// Starts the WHERE clause. It joins each revision to its files and each file to its
        /// application, keeps only the 'ORIGINAL' file, and restricts rows to the keys in Doc_Seq.
        /// Every later "and" fragment depends on this WHERE being present. A revision without an
        /// ORIGINAL file never appears.
        /// </summary>
        public const string SelectWherePart1 = @"
         where Dir.Doc_Class = Ef.Doc_Class
           and Dir.Doc_No = Ef.Doc_No
           and Dir.Doc_Sheet = Ef.Doc_Sheet
           and Dir.Doc_Rev = Ef.Doc_Rev
           and Ef.File_Type = Ea.File_Type
           and Ef.Doc_Type = 'ORIGINAL'
           and Dir.Doc_Class = Doc_Seq.Doc_Class
           and Dir.Doc_No = Doc_Seq.Doc_No
           and Dir.Doc_Rev = Doc_Seq.Doc_Rev
           and Dir.Doc_Sheet = Doc_Seq.Doc_Sheet";

        /// <summary>
        /// Gives the same file joins and ORIGINAL filter without the Doc_Seq conditions, so view
        /// access is not limited by the access tables. It must therefore be paired with a FROM list
        /// that does not include Doc_Seq, or Doc_Seq would be cross-joined.
        /// </summary>
        public const string SelectWherePart1WithoutAccessGroup = @"
         where Dir.Doc_Class = Ef.Doc_Class
           and Dir.Doc_No = Ef.Doc_No
           and Dir.Doc_Sheet = Ef.Doc_Sheet
           and Dir.Doc_Rev = Ef.Doc_Rev
           and Ef.File_Type = Ea.File_Type
           and Ef.Doc_Type = 'ORIGINAL'";

        /// <summary>
        /// Limits results to Word extensions plus 'LNK' and 'URL'. Because it begins with "and", it
        /// must follow a WHERE fragment. Extensions are compared exactly as stored.
        /// </summary>
        public const string FileTypesWord = @"/*---------------------------------------------------*/
      /*  File types for WORD BEGIN */

            and EA.FILE_EXTENTION in ('DOC', 'DOCX', 'DOCM', 'DOTX', 'DOTM', 'LNK', 'URL')   
      
      /*  File types WORD END */
      /*---------------------------------------------------*/
";

        /// <summary>
        /// Limits results to Excel extensions plus 'LNK' and 'URL', using the same "and" form as
        /// FileTypesWord. Its list is not identical to the EXCEL branch of the Application case in
        /// SelectStartPart1.
        /// </summary>
        public const string FileTypesExcel = @"/*--------------------------------------------------- */
      /*  File types for Excel BEGIN */
  
            and EA.FILE_EXTENTION in ('XLSX', 'XLS', 'XLSM', 'XLST', 'XLSB', 'XLTM', 'LNK', 'URL')
            
      /*  File types Excel END */
      /*---------------------------------------------------*/
";

        /// <summary>
        /// Limits results to PowerPoint extensions plus 'LNK' and 'URL', matching the extensions of
        /// the POWERPOINT branch in SelectStartPart1.
        /// </summary>
        public const string FileTypesPowerPoint = @"/*---------------------------------------------------*/
      /*  File types for PowerPoint BEGIN */
  
            and EA.FILE_EXTENTION in ('PPTX', 'PPT', 'PPTM', 'POTX', 'LNK', 'URL')
      
      /*  File types PowerPoint END */
      /*---------------------------------------------------*/
";

        /// <summary>
        /// Limits results to 'PDF' plus 'LNK' and 'URL'.
        /// </summary>
        public const string FileTypesAcrobat = @"/*---------------------------------------------------*/
      /*  File types for Acrobat BEGIN */
  
            and EA.FILE_EXTENTION in ('PDF', 'LNK', 'URL')      

      /*  File types Acrobat END */
      /*---------------------------------------------------*/
";

        /// <summary>
        /// Limits results to 'MSG' plus 'LNK' and 'URL'.
        /// </summary>
        public const string FileTypesOutlook = @"/*---------------------------------------------------*/
      /*  File types for Outlook BEGIN */
  
            and EA.FILE_EXTENTION in ('MSG', 'LNK', 'URL')
      
      /*  File types Outlook END */
      /*---------------------------------------------------*/
";

        /// <summary>
        /// Keeps a revision only when it has a reference object whose LU name equals :LU_NAME. The
        /// {1} slot takes SelectObjectTypesObjectIdentityPart to narrow the match to one object, or
        /// nothing to accept any object of that type. The correlation on all four Dir keys ties
        /// each reference to a single revision.
        /// </summary>
        public const string SelectObjectTypes = @"
        /*---------------------------------------------------*/
        /*Search for object types 1  START         */
        and exists (select 'x' from      
               {0}.Doc_Reference_Object Dro
               where Lu_Name = :LU_NAME

               {1}
                            
             and Dro.Doc_Class = dir.Doc_Class
             and Dro.Doc_No = dir.Doc_No
             and Dro.Doc_Rev = dir.Doc_Rev
             and Dro.Doc_Sheet = dir.Doc_Sheet)
            /*  Search for object  identity end */

        /*  Search for object types 1  END
        ---------------------------------------------------*/
";

        /// <summary>
        /// Fills the {1} slot of SelectObjectTypes. LIKE lets wildcards in the bound :KEY_REF value
        /// match several key references, and without wildcards it matches one key exactly.
        /// </summary>
        public const string SelectObjectTypesObjectIdentityPart = @"
        /*  Search for object  identity start */
             and Dro.Key_Ref LIKE :KEY_REF";

        /// <summary>
        /// Keeps only the highest Rev_No among the non-Obsolete revisions of the same class, number
        /// and sheet. For example, with revisions 1, 2 and 3 where 3 is Obsolete, only revision 2
        /// passes. If every revision is Obsolete, the grouped subquery returns no row, the
        /// comparison is never true and the document drops out.
        /// </summary>
        public const string SelectLatestRevision = @"
        /* Search for latest revision*/

          and Dir.Rev_No = (select max(Rev_No) Rev_No
                               from {0}.Doc_Issue Di4
                              where Di4.Doc_Class = Dir.Doc_Class
                                and Di4.Doc_No = Dir.Doc_No
                                and Di4.Doc_Sheet = Dir.Doc_Sheet
                                and Di4.Objstate <> 'Obsolete' 
                              group by Di4.Doc_Class, Di4.Doc_No, Di4.Doc_Sheet)

        /*Search for Latest Revision END */
";

        /// <summary>
        /// Keeps only the highest Rev_No among revisions in state 'Released'. For example, with
        /// revisions 1 and 2 Released and 3 Preliminary, only revision 2 passes. A document with no
        /// Released revision drops out entirely.
        /// </summary>
        public const string SelectLatestReleased = @"
        /*  Search for latest RELEASED revision START */
 
         and Dir.Rev_No = (select max(Rev_No) Rev_No
                               from {0}.Doc_Issue Di4
                              where Di4.Doc_Class = Dir.Doc_Class
                                and Di4.Doc_No = Dir.Doc_No
                                and Di4.Doc_Sheet = Dir.Doc_Sheet
                                and Objstate = 'Released'
                              group by Di4.Doc_Class, Di4.Doc_No, Di4.Doc_Sheet, Objstate)

        /*  Search for latest RELEASED revision END       */   
        /*---------------------------------------------------*/
";

        /// <summary>
        /// Is a complete standalone query returning every revision whose number equals :docnum,
        /// newest Rev_No first, across all classes sharing that number. Unlike the search fragments
        /// it reads Doc_Issue_Reference, and it compares extensions through Upper. It maps PDF to
        /// 'ACROBAT' rather than 'PDF' and adds a View_Access column. The {1} slot is inserted
        /// inside quotes as literal text, so it must hold the signature to compare against
        /// Checked_Out_Sign rather than a bind variable. Apart from that, its status case follows
        /// the same first-match order as SelectStartPart2.
        /// </summary>
        public const string RevisionsHistory = @"



select Dir.Doc_Class,
       {0}.Doc_Class_Api.Get_Name(Dir.Doc_Class) Doc_Class_Desc,
       Dir.Doc_No,
       Dir.Doc_Sheet,
       Dir.Format_Size Doc_Format,
       {0}.Doc_Format_Api.Get_Description(Dir.Format_Size) Doc_Format_Desc,
       Dir.Doc_Rev,
       Doc_Rev_Text,
       Dir.Reason_For_Issue,
       {0}.Document_Reason_For_Issue_Api.Get_Description(Dir.Reason_For_Issue) Reason_For_Issue_Descr,
       dir.dt_doc_rev revision_date, 
       Dir.state Document_State,
       Dir.Objstate Objstate_State,
       Title,
       case
         when Upper(Ea.File_Extention) in ('DOC', 'DOCX', 'DOCM', 'DOTX', 'DOTM') then
          'WORD'
         when Upper(Ea.File_Extention) in ('XLXS', 'XLS', 'XLSM', 'XLSX', 'XLSB', 'XLTM') then
          'EXCEL'
         when Upper(Ea.File_Extention) = 'MSG' then
          'OUTLOOK'
         when Upper(Ea.File_Extention) in ('PPTX', 'PPT', 'PPTM', 'POTX') then
          'POWERPOINT'
         when Upper(Ea.File_Extention) in ('PDF') then
          'ACROBAT'
         else
          Ea.File_Type
       end as Application,
       Ef.Objstate File_State,
       Ea.File_Extention,
       Ef.Doc_Type,
       Dir.Language_Code,
       {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) View_Access,
       Ef.File_Name,
       (select File_Name
          from {0}.Edm_File Ef2
         where Ef2.Doc_Class = Dir.Doc_Class
           and Ef2.Doc_No = Dir.Doc_No
           and Ef2.Doc_Rev = Dir.Doc_Rev
           and Ef2.Doc_Sheet = Dir.Doc_Sheet
           and Ef2.Doc_Type = 'VIEW') View_File,

        case
		    when Dir.Objstate = 'Preliminary' then
			    case
				    when Ef.Objstate = 'Checked In' and {0}.Doc_Issue_Api.Get_Edit_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
					    'VIEW^EDIT^'
				    when Ef.Objstate = 'Checked In' and {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
					    'VIEW^'
				    when Ef.Objstate = 'Checked In' and {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'FALSE' then
					    'NO_ACCESS^'
				    when Ef.Objstate = 'Checked Out' and Ef.Checked_Out_Sign = '{1}' then
					    'VIEW^EDIT^CHECK_IN^COMMENT:Checked Out to current user^'
				    when Ef.Objstate = 'Checked Out' and {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
					    'VIEW^CHECKED_OUT_SIGN:' || Ef.Checked_Out_Sign || '^'
				    when Ef.Objstate = 'Checked Out' and {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'FALSE' then
					    'NO_ACCESS^'
				    else
					    'UNDEFINED^'
			    end
		    when Dir.Objstate = 'Released' then
			    case
				    when {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
					    'VIEW^'
				    else
					    'NO_ACCESS^'
			    end
		    when Dir.Objstate = 'Approved' then
			    case
				    when {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
					    'VIEW^'
				    else
					    'NO_ACCESS^'
			    end
		    when Dir.Objstate = 'Approval In Progress' then
			    case
				    when Dir.Approval_Update = 'TRUE' then
					    case
						    when Ef.Objstate = 'Checked In' and {0}.Doc_Issue_Api.Get_Edit_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
							    'VIEW^EDIT^COMMENT:Update allowed during approval^'
						    when Ef.Objstate = 'Checked In' and {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
							    'VIEW^COMMENT:Update allowed during approval, user has only view access^'
						    when Ef.Objstate = 'Checked Out' and Ef.Checked_Out_Sign = '{1}' then
							    'VIEW^EDIT^CHECK_IN^CHECKED_OUT_SIGN:' || '{1}' || '^COMMENT:Update allowed during approval, and checked out to current user^'
						    when Ef.Objstate = 'Checked Out' and {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
							    'VIEW^CHECKED_OUT_SIGN:' || Ef.Checked_Out_Sign || '^COMMENT:Update allowed during approval, checked out by other user^'
						    when Ef.Objstate = 'Operation In Progress' then
							    'UNDEFINED^'
						    else
							    'NO_ACCESS^COMMENT:Update allowed during approval, user has no access'
					    end
				    else
					    case
						    when Ef.Objstate = 'Operation In Progress' then
							    'UNDEFINED'
						    when {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
							    'VIEW^COMMENT:Update not allowed during approval^'
						    else
							    'NO_ACCESS^COMMENT:Update not allowed during approval^'
					    end
			    end
		    when Dir.Objstate = 'Obsolete' then
			    case
				    when {0}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
					    'VIEW^COMMENT:Obsolete document^'
				    else
					    'NO_ACCESS^COMMENT:Obsolete document^'
			    end
		    else
			    'UNDEFINED'
	    end DOC_ACTION_STATUS

    from {0}.Doc_Issue_Reference Dir, {0}.Edm_File Ef, {0}.Edm_Application Ea
    where Dir.Doc_Class = Ef.Doc_Class
   and Dir.Doc_No = Ef.Doc_No
   and Dir.Doc_Sheet = Ef.Doc_Sheet
   and Dir.Doc_Rev = Ef.Doc_Rev
   and Ef.File_Type = Ea.File_Type
   and Ef.Doc_Type = 'ORIGINAL'
   and Dir.Doc_No = :docnum
 order by Dir.Rev_No desc
";

        /// <summary>
        /// Keeps revisions that have a distribution-list entry for :PERSON_ID in state 'Pending' or
        /// 'Distributed'. Names are prefixed with &amp;AO rather than {0}, and a {0} substitution
        /// leaves that token unchanged.
        /// </summary>
        public const string DistributedToMePart = @"      /*---------------------------------------------------*/
      /* Distributed to me START */
       and exists (select 'x'
       from &AO.DOC_DIST_LIST DLH
       where DLH.RECEIVER_PERSON = :PERSON_ID
       and DLH.OBJSTATE IN ('Pending','Distributed')     
       and DIR.DOC_CLASS = DLH.DOC_CLASS
       and DIR.DOC_NO = DLH.DOC_NO
       and DIR.DOC_REV = DLH.DOC_REV
       and DIR.DOC_SHEET = DLH.DOC_SHEET)
      /* Distributed to me  END */
      /*---------------------------------------------------*/

";

        /// <summary>
        /// Defines APPR, the approval-routing rows on their current step for DocIssue objects whose
        /// status is null or 'REJ'. A row belongs to :PERSON_ID either directly or through its
        /// GROUP_ID. In the group branch, max(GROUP_ID) is correlated on AR.GROUP_ID, so it returns
        /// that same group when the person is a member and null otherwise, which fails the
        /// equality. UNION removes rows found both ways. The trailing comma requires another FROM
        /// source after it, and names again use &amp;AO.
        /// </summary>
        public const string DocumentsForApprovalPart1 = @"/*---------------------------------------------------*/      
       /*  My documents for approval I START */
       (select LU_NAME, KEY_REF
          from (select LU_NAME, KEY_REF
                  from &AO.APPROVAL_ROUTING AR
                 where CURRENT_STEP_NO = STEP_NO
                   and LU_NAME = 'DocIssue'
                   and (APPROVAL_STATUS is null or APPROVAL_STATUS = 'REJ')
                   and PERSON_ID = :PERSON_ID
                union
                select LU_NAME, KEY_REF
                  from &AO.APPROVAL_ROUTING AR
                 where CURRENT_STEP_NO = STEP_NO
                   and LU_NAME = 'DocIssue'
                   and (APPROVAL_STATUS is null or APPROVAL_STATUS = 'REJ')
                   and GROUP_ID = (select max(GROUP_ID)
                                     from &AO.DOCUMENT_GROUP_MEMBERS DGM
                                    where PERSON_ID = :PERSON_ID
                                      and AR.GROUP_ID = DGM.GROUP_ID))) APPR,  

          /*  My documents for approval I END */
          /*---------------------------------------------------*/
";

        /// <summary>
        /// Matches each revision to APPR by rebuilding the routing key text, for example
        /// 'DOC_CLASS=A^DOC_NO=100^DOC_REV=B^DOC_SHEET=1^'. The field order and the final caret
        /// must match KEY_REF exactly, or no approval row joins.
        /// </summary>
        public const string DocumentsForApprovalPart2 = @"/*---------------------------------------------------*/
      /*  My documents for approval 2 START */    
      and 'DOC_CLASS=' || DIR.DOC_CLASS || '^DOC_NO=' || DIR.DOC_NO || '^DOC_REV=' || DIR.DOC_REV || '^DOC_SHEET=' ||
           DIR.DOC_SHEET || '^' = APPR.KEY_REF
      and APPR.LU_NAME = 'DocIssue'
      /*  My documents for approval 2 END */
      /*---------------------------------------------------*/
";
    }
}
