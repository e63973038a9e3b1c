using System;
using System.Runtime.InteropServices;

namespace ZenviVio.DocMan
{
    /// <summary>
    /// Document combo box type class
    /// Object is used to store document combo ox
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("96F9472F-96BD-4198-8AC9-6B589C78D45C")]
    [ComSourceInterfaces(typeof(IDocClass))]
    [ComVisible(false)]
    public sealed class DocClass : IDocClass
    {
        private const string TitleDescription = "Description";
        private const string TitleValue = "Value";

        #region Properties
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
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DocClass"/> class.
        /// </summary>
        public DocClass()
        {
            // The parameterless constructor fills in the swapped header labels, so Value holds
            // "Description" and Description holds "Value".
            Value = TitleDescription;
            Description = TitleValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocClass" /> class.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <param name="desc">The description.</param>
        public DocClass(string val, string desc)
        {
            Value = val;
            Description = desc;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The separator appears only when both parts are present: Value A and Description
            // Alpha give "A - Alpha", while an empty Description gives "A".
            var sep = (string.IsNullOrEmpty(Value) || string.IsNullOrEmpty(Description)) ? "" : " - ";
            return string.Format("{0}{1}{2}", Value, sep, Description);
        }

    }
}
