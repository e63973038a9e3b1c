/*
 * Holds a name and a description as a settable pair, both assigned together by the constructor.
 */
namespace Jalveza.TemplateBuilder.GUI
{
    public class BussinesObjectLabelsMailing
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public BussinesObjectLabelsMailing(string name, string description)
        {
            Name = name;
            Description = description;
        }
    }
}
