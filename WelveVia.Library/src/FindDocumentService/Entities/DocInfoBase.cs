/*
 * Holds the document fields shared by search hits and revisions. Most are plain auto-properties.
 * FileState and ObjectConnections raise change events. ActionStatus and ApplicationType instead
 * notify CanCheckOut, because that flag is computed from both of them. ObjectConnectionsText and
 * HasViewFile are also computed on each read.
 */
using Welralin.Fnd.Base;
using System;
using WelralinFndWPF.Infrastructure;
using JaltaRix;

namespace WelveVia.Library.FindDocumentService.Entities
{
    public class DocInfoBase : ViewModelBase
    {
        private string _fileState;
        private string _objectConnections;
        private DocAccess _actionStatus;
        private ADDOMSOType _applicationType;

        public string ObjId { get; set; }
        public string ObjKey { get; set; }
        public string Class { get; set; }
        public string ClassDescription { get; set; }
        public string No { get; set; }
        public string Sheet { get; set; }
        public string Format { get; set; }
        public string FormatDescription { get; set; }
        public string DocumentState { get; set; }
        public string ObjectState { get; set; }
        public string Title { get; set; }
        public string FileState
        {
            get { return _fileState; }
            set
            {
                // Only a real change raises the event; setting the same string again is silent.
                if (_fileState != value)
                {
                    _fileState = value;
                    RaisePropertyChanged(() => FileState);
                }
            }
        }

        public string FileExtension { get; set; }
        public string DocumentType { get; set; }
        public string ObjectConnections
        {
            get { return _objectConnections; }
            set
            {
                if (_objectConnections != value)
                {
                    _objectConnections = value;
                    RaisePropertyChanged(() => ObjectConnections);
                    // ObjectConnectionsText is computed from ObjectConnections, so it is notified
                    // together with it.
                    RaisePropertyChanged(() => ObjectConnectionsText);
                }
            }
        }
        public string ObjectConnectionsText
        {
            get
            {
                // Counts the non-empty lines, so "A\nB\n" gives "2". A null or empty value gives
                // an empty string rather than "0". The number is formatted with the invariant
                // culture.
                if (!string.IsNullOrEmpty(ObjectConnections))
                    return ObjectConnections.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length.ToString(System.Globalization.CultureInfo.InvariantCulture);

                return string.Empty;
            }
        }
        public DocAccess ActionStatus
        {
            get { return _actionStatus; }
            set
            {
                if (_actionStatus != value)
                {
                    _actionStatus = value;
                    // Only CanCheckOut is notified here; no event names ActionStatus itself.
                    RaisePropertyChanged(() => CanCheckOut);
                }
            }
        }
        public ADDOMSOType ApplicationType
        {
            get { return _applicationType; }
            set
            {
                if (_applicationType != value)
                {
                    _applicationType = value;
                    RaisePropertyChanged(() => CanCheckOut);
                }
            }
        }
        public string ViewFile { get; set; }
        public string FileName { get; set; }
        public string Rev { get; set; }
        public bool CanCheckOut
        {
            get
            {
                // Requires an application type other than odbc. Only the bits of ActionStatus
                // inside the literal mask 6 are compared with DocAccess.Write, so flags outside
                // that mask do not affect the result.
                return ApplicationType != ADDOMSOType.odbc &&
                                     (ActionStatus & (DocAccess)6) == DocAccess.Write;
            }
        }
        public bool HasViewFile
        {
            // True for any non-empty ViewFile value.
            get { return !string.IsNullOrEmpty(ViewFile); }
        }
    }
}
