/*
 * Message holding a SQL expression string, given to the constructor and stored unchanged; no
 * parsing, trimming or null check is done here.
 */
namespace WelveVia.UI.SearchDialogLogic.Messages
{
    public class SearchQueryWasSetMessage 
    {

        #region PROPERTIES

        /// <summary>
        /// Gets or sets the sql expression
        /// </summary>
        public string SqlExpression { get; set; }
        #endregion

        #region CONSTRUCTOR

        public SearchQueryWasSetMessage(string sqlExpression)
        {
            SqlExpression = sqlExpression;
        }
        #endregion
    }
}
