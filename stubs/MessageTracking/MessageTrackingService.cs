// Stand-in for the message-tracking service: stores headers, items and bodies in memory and answers from what it stored.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Welralin.Fnd.Insights.MessageTrackingServiceReference;

namespace MessageTracking
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MessageTrackingService : IMessageTrackingServicePortType
    {
        class Header { public string Id; public HeaderType Data; public DateTime Created; }
        class Item { public string Id, BodyId; public ItemType Data; public DateTime Created; public bool Reprocessed; }

        readonly List<Header> headers = new List<Header>();
        readonly List<Item> items = new List<Item>();

        // Opens the service at an address on this machine (http://127.0.0.1:port/...).
        public static ServiceHost Open(string address)
        {
            var host = new ServiceHost(new MessageTrackingService(), new Uri(address));
            host.AddServiceEndpoint(typeof(IMessageTrackingServicePortType), new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, "");
            host.Open();
            return host;
        }

        public CreateMessageHeaderResponse CreateMessageHeader(CreateMessageHeaderRequest request)
        {
            var header = new Header { Id = Guid.NewGuid().ToString("N"), Data = request.Header, Created = DateTime.Now };
            lock (items) headers.Add(header);
            return new CreateMessageHeaderResponse { HeaderId = header.Id };
        }

        public LogMessageItemResponse LogMessageItem(LogMessageItemRequest request)
        {
            lock (items)
            {
                FindHeader(request.Item.HeaderId);
                return new LogMessageItemResponse { ItemId = Add(request.Item, Guid.NewGuid().ToString("N")).Id };
            }
        }

        public GetMessageTrackingsByQueryResponse GetMessageTrackingsByQuery(GetMessageTrackingsByQueryRequest request)
        {
            var from = request.TimeInterval?.From ?? DateTime.MinValue;
            var to = request.TimeInterval?.To ?? DateTime.MaxValue;
            lock (items)
                return new GetMessageTrackingsByQueryResponse
                {
                    MessageTrack = headers.Where(h => h.Created >= from && h.Created <= to)
                        .Select(h => new MessageTrackViewType { HeaderId = h.Id, Name = h.Data.Name, Created = h.Created, Status = StatusOf(h) })
                        .Where(t => string.IsNullOrEmpty(request.Status) || t.Status.ToString() == request.Status).ToArray()
                };
        }

        public GetBatchByIdResponse GetBatchById(GetBatchByIdRequest request)
        {
            lock (items)
            {
                var h = FindHeader(request.HeaderId);
                var own = ItemsOf(h).ToList();
                return new GetBatchByIdResponse
                {
                    Batch = new BatchViewType { HeaderId = h.Id, Name = h.Data.Name, Status = h.Data.Status, ItemCount = own.Count, ErrorCount = own.Count(InError) }
                };
            }
        }

        public GetMessageByIdResponse GetMessageById(GetMessageByIdRequest request)
        {
            lock (items)
            {
                var h = FindHeader(request.HeaderId);
                return new GetMessageByIdResponse
                {
                    Message = new MessageViewType
                    {
                        HeaderId = h.Id, Name = h.Data.Name, Status = StatusOf(h),
                        Item = ItemsOf(h).Select(i => new ItemViewType
                        {
                            ItemId = i.Id, Created = i.Created, Stage = i.Data.Stage, Status = i.Data.Status,
                            ErrorCategory = i.Data.ErrorCategory, Text = i.Data.Text, MessageBodyId = i.BodyId
                        }).ToArray()
                    }
                };
            }
        }

        public GetBodyByIdResponse GetBodyById(GetBodyByIdRequest request)
        {
            lock (items)
            {
                var i = items.FirstOrDefault(x => x.BodyId == request.MessageBodyId)
                    ?? throw new FaultException("Message body " + request.MessageBodyId + " not found.");
                return new GetBodyByIdResponse { MessageBody = new MessageBodyViewType { MessageBodyId = i.BodyId, BodyType = i.Data.BodyType, Content = i.Data.Body } };
            }
        }

        public ReprocessItemResponse ReprocessItem(ReprocessItemRequest request)
        {
            lock (items)
            {
                var i = items.FirstOrDefault(x => x.Id == request.ItemId);
                return new ReprocessItemResponse
                {
                    Result = i == null ? new ResultType { ItemId = request.ItemId, Status = ResultStatusType.ERROR, Text = "Item not found." } : Reprocess(i)
                };
            }
        }

        public ReprocessAllBatchErrorsResponse ReprocessAllBatchErrors(ReprocessAllBatchErrorsRequest request)
        {
            lock (items)
                return new ReprocessAllBatchErrorsResponse { Result = ItemsOf(FindHeader(request.HeaderId)).Where(InError).ToList().Select(Reprocess).ToArray() };
        }

        // An item in error is received again: a new item at stage RECEIVED with the same body; the old one is marked done.
        ResultType Reprocess(Item i)
        {
            if (!InError(i))
                return new ResultType { ItemId = i.Id, Status = ResultStatusType.WARNING, Text = "Item is not in error." };
            i.Reprocessed = true;
            var again = Add(new ItemType
            {
                HeaderId = i.Data.HeaderId, Stage = StageType.RECEIVED, Status = StatusType.OK,
                Text = "Reprocessing of item " + i.Id, BodyType = i.Data.BodyType, Body = i.Data.Body
            }, i.BodyId);
            return new ResultType { ItemId = i.Id, Status = ResultStatusType.OK, Text = again.Id };
        }

        Item Add(ItemType data, string bodyId)
        {
            var item = new Item { Id = Guid.NewGuid().ToString("N"), BodyId = bodyId, Data = data, Created = DateTime.Now };
            items.Add(item);
            return item;
        }

        Header FindHeader(string id) =>
            headers.FirstOrDefault(h => h.Id == id) ?? throw new FaultException("Message header " + id + " not found.");

        IEnumerable<Item> ItemsOf(Header h) => items.Where(i => i.Data.HeaderId == h.Id);

        static bool InError(Item i) => i.Data.Status == StatusType.ERROR && !i.Reprocessed;

        // The message's state is its header's if corrupt, else that of its last item.
        MessDetailStatusType StatusOf(Header h)
        {
            if (h.Data.Status == MessHeaderStatusType.CORRUPT) return MessDetailStatusType.CORRUPT;
            var last = ItemsOf(h).LastOrDefault();
            if (last == null) return MessDetailStatusType.PROCESSING;
            if (last.Data.Status == StatusType.ERROR) return MessDetailStatusType.ERROR;
            if (last.Data.Status == StatusType.WARNING) return MessDetailStatusType.WARNING;
            return last.Data.Stage == StageType.FINISHED ? MessDetailStatusType.OK : MessDetailStatusType.PROCESSING;
        }

        public Task<CreateMessageHeaderResponse> CreateMessageHeaderAsync(CreateMessageHeaderRequest request) => Task.FromResult(CreateMessageHeader(request));
        public Task<LogMessageItemResponse> LogMessageItemAsync(LogMessageItemRequest request) => Task.FromResult(LogMessageItem(request));
        public Task<GetMessageTrackingsByQueryResponse> GetMessageTrackingsByQueryAsync(GetMessageTrackingsByQueryRequest request) => Task.FromResult(GetMessageTrackingsByQuery(request));
        public Task<GetBatchByIdResponse> GetBatchByIdAsync(GetBatchByIdRequest request) => Task.FromResult(GetBatchById(request));
        public Task<GetMessageByIdResponse> GetMessageByIdAsync(GetMessageByIdRequest request) => Task.FromResult(GetMessageById(request));
        public Task<GetBodyByIdResponse> GetBodyByIdAsync(GetBodyByIdRequest request) => Task.FromResult(GetBodyById(request));
        public Task<ReprocessItemResponse> ReprocessItemAsync(ReprocessItemRequest request) => Task.FromResult(ReprocessItem(request));
        public Task<ReprocessAllBatchErrorsResponse> ReprocessAllBatchErrorsAsync(ReprocessAllBatchErrorsRequest request) => Task.FromResult(ReprocessAllBatchErrors(request));
    }
}
