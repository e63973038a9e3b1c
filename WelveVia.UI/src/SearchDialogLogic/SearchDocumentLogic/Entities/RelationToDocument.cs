/*
 * Wraps a RelationToDocumentEnum value fixed at construction and turns it into display text from
 * resources: Involved and Any get their resource strings, and any other value gets an empty
 * string.
 */
using WelveVia.UI.Properties;

namespace WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Entities
{
    public class RelationToDocument
    {
        public RelationToDocument(RelationToDocumentEnum relation)
        {
            Relation = relation;
        }

        public RelationToDocumentEnum Relation { get; private set; }

        public override string ToString()
        {
            switch (Relation)
            {
                case RelationToDocumentEnum.Involved:
                    return Resources.Involved;
                case RelationToDocumentEnum.Any:
                    return Resources.Any;
            }
            return string.Empty;
        }
    }
}
