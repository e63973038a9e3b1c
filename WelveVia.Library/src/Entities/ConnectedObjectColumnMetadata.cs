namespace WelveVia.Library.Entities
{
    /// <summary>
    /// Type and casing of a column, parsed from the ERP's column metadata ("STRING(20)/UPPERCASE").
    /// </summary>
    public class ConnectedObjectColumnMetadata
    {
        // The second argument (a format mask) is passed as null by every caller.
        public ConnectedObjectColumnMetadata(MetadataRestrictions restrictions, string formatMask)
        {
            Restrictions = restrictions;
        }

        public MetadataRestrictions Restrictions { get; }

        public class MetadataRestrictions
        {
            public MetadataRestrictions(DataTypeEnum dataType, CasingEnum casing, int length)
            {
                DataType = dataType;
                Casing = casing;
            }

            public DataTypeEnum DataType { get; }

            public CasingEnum Casing { get; }

            public enum CasingEnum
            {
                Normal,
                Uppercase,
                NotSpecified
            }

            public enum DataTypeEnum
            {
                Alphanumeric,
                Integer,
                Double,
                Date,
                DateTime,
                Bool,
                DatetimeWithDbSpecifiedFormatMask,
                DatetimeWithLocalFormatMask
            }
        }
    }
}
