/*
 * Defines what a check-in receives and two contracts around it. CheckInOptions carries the pane's
 * form values, including the chosen class and format, the object connections and the
 * sender/receiver data. ICheckInService offers three entry points, named close, continue and
 * release, that all take the same options. ISenderReceiverProvider supplies sender/receiver
 * properties, its object key, and whether that input is enabled.
 */
using System;
using System.Collections.Generic;
using JaltaRix;
using Welralin.Fnd.Base;
using Welralin.Fnd.Base.WelralinHelpers;

namespace Dorvalin.DocMan.GUI.DocManTaskPane.Services
{
    /// <summary>What the check-in pane hands to the check-in: the values its form holds.</summary>
    public class CheckInOptions
    {
        public string Title { get; set; }
        public List<WelralinConnectionObject> ConnectedObjects { get; set; }
        public List<WelralinConnectionObject> QuickConnectedObjects { get; set; }
        public DocClassFormat DocClassFormat { get; set; }
        public string SenderReceiver { get; set; }
        public string SenderReceiverIdentity { get; set; }
        public string SenderReceiverPartyTypeDb { get; set; }
        /// <summary>
        /// A DateTime rather than a nullable one, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime LetterDate { get; set; }
        public string Language { get; set; }
        public string PostType { get; set; }
        /// <summary>
        /// When true, a view copy is expected to be produced along with the check-in.
        /// </summary>
        public bool CreateViewCopy { get; set; }
        public string SecurityClass { get; set; }
        public string ArchiveNo { get; set; }
        public string ArchiveStatus { get; set; }
        public string Attention { get; set; }
        public string Reference { get; set; }
        public string LastResponseDate { get; set; }
        public string ResponsiblePerson { get; set; }
    }

    public interface ICheckInService
    {
        void CheckInAndClose(CheckInOptions options);
        void CheckInAndContinue(CheckInOptions options);
        void CheckInAndRelease(CheckInOptions options);
    }

    public interface ISenderReceiverProvider
    {
        SenderReceiverProperties GetSenderReceiverProperties();
        string GetSenderReceiverObjectKey();
        bool IsSenderReceiverEnabled();
    }
}
