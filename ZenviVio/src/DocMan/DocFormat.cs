using System;
using System.Runtime.InteropServices;

namespace ZenviVio.DocMan
{
    /// <summary>
    /// Document combo box type class
    /// Object is used to store document combo ox
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("BE49F296-8A1D-4f37-BE44-24CD194B1D85")]
    [ComSourceInterfaces(typeof(IDocFormat))]
    [ComVisible(false)]
    public sealed class DocFormat : IDocFormat
    {
        private const string TitleDescription = "Description";
        private const string TitleValue = "Value";

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the doc class.
        /// </summary>
        /// <value>
        /// The doc class.
        /// </value>
        public string DocClass { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocFormat"/> class.
        /// </summary>
        public DocFormat()
        {
            // As in DocClass, the default Value and Description hold the swapped header labels;
            // DocClass starts empty instead of null.
            Value = TitleDescription;
            Description = TitleValue;
            DocClass = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocFormat" /> class.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <param name="desc">The description.</param>
        /// <param name="docclass">The docclass.</param>
        public DocFormat(string val, string desc, string docclass)
        {
            // The arguments are stored as given, with no null or empty check.
            Value = val;
            Description = desc;
            DocClass = docclass;
        }

    }
}
