/*
 * Plain holder of string values with no logic of its own; each auto-property stays null until a
 * caller sets it, and callers fill and read them directly.
 */
namespace JaltaRix 
{
    public class ConnectedObjectProperties
    {
        public string KeyRef { get; set; }

        /// <summary>
        /// Apart from MruObjIds, each Mru-prefixed property has an unprefixed counterpart below;
        /// nothing here keeps the two sets in step.
        /// </summary>
        public string MruKeyNames { get; set; }

        public string MruColNames { get; set; }

        public string MruColPromts { get; set; }

        public string MruColTypes { get; set; }

        public string MruColRefs { get; set; }

        public string MruColDbNames { get; set; }

        public string MruSortInfo { get; set; }

        public string MruObjIds { get; set; }

        public string MruViewName { get; set; }

        public string KeyNames { get; set; }

        public string ColNames { get; set; }

        public string ColPromts { get; set; }

        public string ColTypes { get; set; }

        public string ColRefs { get; set; }

        public string ColDbNames { get; set; }

        public string SortInfo { get; set; }

        public string ViewName { get; set; }

        /// <summary>
        /// BaseViewName has no Mru-prefixed counterpart.
        /// </summary>
        public string BaseViewName { get; set; }
    }
} // End JaltaRix
