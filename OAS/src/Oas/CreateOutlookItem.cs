/*
 * Forwards an argument array to an EmailModel, which first reads the attachment details and then
 * creates one Outlook item, as a meeting or not according to the flag given to the constructor.
 */
using Oas.Model;

namespace Oas
{
    class CreateOutlookItem
    {
        EmailModel EM = new EmailModel();
        bool _meeting = true;

        public CreateOutlookItem(bool meeting = true)
        {
            _meeting = meeting;
        }

        public void CreateItem(string[] itemArgs)
        {
            EM.GetAttachmentsListDetails(itemArgs);            
            if (_meeting)
            {
                EM.CreateOutlookItem(itemArgs, true);
            }
            else
            {
                EM.CreateOutlookItem(itemArgs, _meeting);
            }
        }
    }
    
}
