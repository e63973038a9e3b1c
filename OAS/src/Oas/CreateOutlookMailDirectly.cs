/*
 * Creates an Outlook mail without showing a window. The order info is looked up as a document
 * table, and the mail is generated only when that table has at least one row.
 */
using Oas.Model;
using System.Data;

namespace Oas
{
    class CreateOutlookMailDirectly
    {
        EmailModel EM = new EmailModel();

        public CreateOutlookMailDirectly()
        {
        }

        public void CreateMail(string[] orderInfo)
        {
            DataTable dtDoc = EM.GetDocListDetails(orderInfo);
            if (dtDoc != null && dtDoc.Rows.Count > 0)
            {                
                EM.GenerateOutlookMail(dtDoc, orderInfo);
            }
        }
    }
}
