/*
 * Tests the generated message-tracking client against MessageTrackingService, hosted in-process on
 * a loopback port. Each test instance picks a free port, opens the host there and points a
 * BasicHttpBinding client at it; Dispose aborts the client and closes the host. LogError logs a
 * processed item with status ERROR, so tests can create failures under a header and then query,
 * read back and reprocess them.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using MessageTracking;
using Welralin.Fnd.Insights.MessageTrackingServiceReference;
using Xunit;

namespace Welralin.Fnd.Insights.Tests
{
    // 007's client against the message-tracking stand-in, started on a free loopback port.
    public class MessageTrackingClientTests : IDisposable
    {
        readonly ServiceHost host;
        readonly MessageTrackingServicePortTypeClient client;

        public MessageTrackingClientTests()
        {
            // Binding port 0 lets the system choose a free port; the listener is stopped before
            // the host opens it so the port can be reused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/MessageTracking";
            listener.Stop();
            host = MessageTrackingService.Open(address);
            client = new MessageTrackingServicePortTypeClient(new BasicHttpBinding(), new EndpointAddress(address));
        }

        public void Dispose()
        {
            client.Abort();
            host.Close();
        }

        string LogError(string headerId, string body) => client.LogMessageItem(new ItemType
        {
            HeaderId = headerId, Stage = StageType.PROCESSED, Status = StatusType.ERROR,
            ErrorCategory = ErrorCategoryType.VALIDATION, Text = "bad order", BodyType = MessageBodyType.XML, Body = body
        });

        [Fact]
        public void LoggedItemIsReadBackByQueryIdAndBody()
        {
            var headerId = client.CreateMessageHeader(new HeaderType { Name = "Order 17" });
            var itemId = LogError(headerId, "<order no=\"17\"/>");

            var track = client.GetMessageTrackingsByQuery(new TimeIntervalType { From = DateTime.Now.AddMinutes(-1), To = DateTime.Now.AddMinutes(1) }, "ERROR");
            Assert.Equal("Order 17", Assert.Single(track).Name);
            Assert.Null(client.GetMessageTrackingsByQuery(new TimeIntervalType { From = DateTime.Now.AddDays(-2), To = DateTime.Now.AddDays(-1) }, null));  // no elements: null

            var item = Assert.Single(client.GetMessageById(headerId).Item);
            Assert.Equal(itemId, item.ItemId);
            Assert.Equal(ErrorCategoryType.VALIDATION, item.ErrorCategory);
            var body = client.GetBodyById(item.MessageBodyId);
            Assert.Equal(MessageBodyType.XML, body.BodyType);
            Assert.Equal("<order no=\"17\"/>", body.Content);
            // The batch counts the one logged error.
            Assert.Equal(1, client.GetBatchById(headerId).ErrorCount);
        }

        [Fact]
        public void ReprocessedItemIsReceivedAgain()
        {
            var headerId = client.CreateMessageHeader(new HeaderType { Name = "Order 18" });
            var itemId = LogError(headerId, "<order/>");

            // Result.Text holds the id of the new item, which is found below in the RECEIVED stage
            // while the message is PROCESSING.
            var result = client.ReprocessItem(itemId);
            Assert.Equal(ResultStatusType.OK, result.Status);
            var message = client.GetMessageById(headerId);
            Assert.Equal(MessDetailStatusType.PROCESSING, message.Status);
            Assert.Equal(StageType.RECEIVED, message.Item.Single(i => i.ItemId == result.Text).Stage);
            // Reprocessing the same item a second time gives WARNING instead of OK.
            Assert.Equal(ResultStatusType.WARNING, client.ReprocessItem(itemId).Status);
        }

        [Fact]
        public void ReprocessAllBatchErrorsTakesEachErrorOnce()
        {
            var headerId = client.CreateMessageHeader(new HeaderType { Name = "Batch 3" });
            var errors = new[] { LogError(headerId, "<a/>"), LogError(headerId, "<b/>") };

            // One result per logged error, in logging order.
            Assert.Equal(errors, client.ReprocessAllBatchErrors(headerId).Select(r => r.ItemId));
            Assert.Equal(0, client.GetBatchById(headerId).ErrorCount);
            // The two reprocessed items are added next to the two originals, so the batch holds
            // four items and no errors.
            Assert.Equal(4, client.GetBatchById(headerId).ItemCount);
        }

        [Fact]
        public void UnknownHeaderComesBackAsFault()
        {
            // An unknown header id comes back as a SOAP fault, raised as FaultException.
            Assert.Throws<FaultException>(() => client.GetBatchById("none"));
        }
    }
}
