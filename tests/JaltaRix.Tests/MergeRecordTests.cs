/*
 * Checks what ToMergeRecord makes of a business object: its fields, nested tables and MergeId
 * text. It also checks how SendProgress counts a document that fails after its status moved on.
 * The record test runs under a switched German culture, so the expected texts show that values are
 * rendered without that culture's formats. The progress test chains its calls in the order a send
 * makes them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using JaltaRix.Welvoro;
using JaltaRix.Welvoro.Annotations;
using JaltaRix.Welvoro.Impl;
using Xunit;

namespace JaltaRix.Tests
{
    // What the mail merge's data source takes from a business object: one record, its fields and nested tables.
    public class MergeRecordTests
    {
        /// <summary>
        /// Line's MergeId is No, so a line has an id even when Part is unset.
        /// </summary>
        public class Line { [MergeId] public int No { get; set; } public string Part { get; set; } }

        /// <summary>
        /// Order brings together each attribute the record honours: an id, a display name, an
        /// ignored property and a nested list.
        /// </summary>
        public class Order
        {
            [MergeId] public string OrderNo { get; set; }
            [DisplayName("Delivery date")] public DateTime Delivery { get; set; }
            public decimal Amount { get; set; }
            [MergeIgnore] public string Internal { get; set; }
            public List<Line> Lines { get; set; }
        }

        [Fact]
        public void RecordHoldsInvariantFieldsAndNestedTables()
        {
            // German culture is on until the method ends; the expected texts below use a dot
            // decimal and month-first dates, so they hold only if formatting ignores the current
            // culture.
            using var culture = new Welralin.Fnd.Base.WelralinSwitchCulture("de-DE");
            var order = new Order { OrderNo = "CO1", Delivery = new DateTime(2026, 12, 13), Amount = 1234.5m, Internal = "x", Lines = new List<Line> { new Line { No = 1, Part = "P1" }, new Line { No = 2 } } };

            var record = order.ToMergeRecord();

            // Fields follow declaration order: Delivery goes under its DisplayName, Internal is
            // left out, and Lines is absent because it goes to Tables.
            Assert.Equal(new[] { "OrderNo=CO1", "Delivery date=12/13/2026 00:00:00", "Amount=1234.5" },
                record.Fields.Select(f => f.Key.MergeDisplayName() + "=" + f.Value));
            var lines = record.Tables.Single(t => t.Key.Name == "Lines").Value;
            // The second line never set Part, and its field value stays null rather than becoming
            // an empty string.
            Assert.Equal(new[] { "P1", null }, lines.Select(l => l.Fields.Single(f => f.Key.Name == "Part").Value));
            Assert.Equal(@"[""No"" = 2]", lines[1].MergeId());
            Assert.Equal(@"[""OrderNo"" = CO1]", order.MergeId());
            // A null element in a nested list raises an assertion exception instead of being
            // skipped.
            Assert.Throws<JaltaRix.Helpers.Assertions.AssertionException>(() => new Order { Lines = new List<Line> { null } }.ToMergeRecord());
        }
    }

    // The merge's send progress: a document that fails while it is sent is counted failed at the stage it reached.
    public class SendProgressTests
    {
        [Fact]
        public void ADocumentThatFailsWhileSendingIsNotShownAsSucceeded()
        {
            // One document in all: the chain moves to it, advances its status one step to Sending,
            // then fails it there.
            var progress = new JaltaRix.Welvoro.Api.SendProgress(1).NextDocument("letter").NextStatus().FailDocument();

            Assert.Equal(JaltaRix.Welvoro.Api.SendDocumentStatus.Sending, progress.DocumentStatus);
            // The failed document counts as processed and failed, but not as successful.
            Assert.Equal((1, 0, 1), (progress.Processed, progress.Successful, progress.Failed));
        }
    }
}
