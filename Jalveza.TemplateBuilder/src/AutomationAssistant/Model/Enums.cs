namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model
{
 
    public enum GridQueryTreeItemType
    {
        Category,
        Report,
        Column
    }


    /// <summary>
    /// Kind of value a property holds; the Editable variants mark values the user can change.
    /// </summary>
    public enum PropertyType
    {
        String,
        StringEditable,
        Date,
        DateEditable,
        Float,
        Number,
        Media,//picture, shape, logo url, whatever...
        StringWarn
    }

    /// <summary>
    /// The removal rules below apply to both the group and the properties inside it.
    /// </summary>
    public enum PropertiesTreeItemType
    {
        StandardGroup, //that one cannot be removed from the tree nor its Properties
        RegularGroup, //unremovable, but it's Properties can be removed
        CustomGroup, //removable
        Property,//also removable
        DefaultProperties,
    }
}
