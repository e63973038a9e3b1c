/*
 * Holds one named, typed variable tied to a report, with a title hidden from property grids and
 * equality over its identity fields.
 */
using System;

namespace Jalveza.TemplateBuilder
{
    public class XmlVariable
    {


        public String ReportID { get; set; }
        public String ReportName { get; set; }
        public String VarName { get; set; }

        public String VarValue { get; set; }
        public string VarType { get; set; }
        [System.ComponentModel.Browsable(false)]
        public String ItemTitle
        {
            get
            {
                // For example, ReportID "7" and ReportName "Sales" give "7/Sales"; a null part
                // becomes empty.
                return ReportID + "/" + ReportName;
            }
            
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is XmlVariable))
                return false;


            XmlVariable otherObj = (XmlVariable)obj;

            // VarValue is not compared, so two variables that differ only in value count as equal.
            return (ReportID == otherObj.ReportID && ReportName==otherObj.ReportName &&
                    VarName == otherObj.VarName && VarType == otherObj.VarType);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
