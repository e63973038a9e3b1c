// Request, response and data classes of the message-tracking contract, written from the client's use of them.
namespace Welralin.Fnd.Insights.MessageTrackingServiceReference {
    using System;
    using System.ServiceModel;
    using System.Xml.Serialization;

    /// <summary>
    /// A batch header to create, with its name and a header status.
    /// </summary>
    [XmlType(Namespace="urn:telbera-com:schemas:messagetracking:v1")]
    public class HeaderType {
        public string Name;
        public MessHeaderStatusType Status;
    }

    /// <summary>
    /// One logged step of a message, tied to its header by HeaderId, with stage, status, error
    /// category, text and a body of the given type.
    /// </summary>
    [XmlType(Namespace="urn:telbera-com:schemas:messagetracking:v1")]
    public class ItemType {
        public string HeaderId;
        public StageType Stage;
        public StatusType Status;
        public ErrorCategoryType ErrorCategory;
        public string Text;
        public MessageBodyType BodyType;
        public string Body;
    }

    /// <summary>
    /// The span a tracking query covers, from From to To.
    /// </summary>
    [XmlType(Namespace="urn:telbera-com:schemas:common:v1")]
    public class TimeIntervalType {
        public DateTime From;
        public DateTime To;
    }

    /// <summary>
    /// Outcome for one item of a reprocess call: its ItemId, status and text.
    /// </summary>
    [XmlType(Namespace="urn:telbera-com:schemas:common:v1")]
    public class ResultType {
        public string ItemId;
        public ResultStatusType Status;
        public string Text;
    }

    /// <summary>
    /// One row of a tracking query result, with the header it belongs to and its creation time.
    /// </summary>
    [XmlType(Namespace="urn:telbera-com:schemas:messagetracking:v1")]
    public class MessageTrackViewType {
        public string HeaderId;
        public string Name;
        public DateTime Created;
        public MessDetailStatusType Status;
    }

    /// <summary>
    /// Summary of a batch: header status and counts of items and errors.
    /// </summary>
    [XmlType(Namespace="urn:telbera-com:schemas:messagetracking:v1")]
    public class BatchViewType {
        public string HeaderId;
        public string Name;
        public MessHeaderStatusType Status;
        public int ItemCount;
        public int ErrorCount;
    }

    [XmlType(Namespace="urn:telbera-com:schemas:messagetracking:v1")]
    public class MessageViewType {
        public string HeaderId;
        public string Name;
        public MessDetailStatusType Status;
        /// <summary>
        /// Serialised as repeated Item elements with no wrapping element for the array.
        /// </summary>
        [XmlElement("Item")]
        public ItemViewType[] Item;
    }

    /// <summary>
    /// A logged item as read back; its MessageBodyId is the value GetBodyByIdRequest takes to fetch
    /// the body.
    /// </summary>
    [XmlType(Namespace="urn:telbera-com:schemas:messagetracking:v1")]
    public class ItemViewType {
        public string ItemId;
        public DateTime Created;
        public StageType Stage;
        public StatusType Status;
        public ErrorCategoryType ErrorCategory;
        public string Text;
        public string MessageBodyId;
    }

    /// <summary>
    /// A stored body: its id, type and content.
    /// </summary>
    [XmlType(Namespace="urn:telbera-com:schemas:messagetracking:v1")]
    public class MessageBodyViewType {
        public string MessageBodyId;
        public MessageBodyType BodyType;
        public string Content;
    }

    /// <summary>
    /// Creating a header returns a HeaderId, the value that items and the by-id requests carry.
    /// </summary>
    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class CreateMessageHeaderRequest {
        [MessageBodyMember] public HeaderType Header;
    }

    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class CreateMessageHeaderResponse {
        [MessageBodyMember] public string HeaderId;
    }

    /// <summary>
    /// Logging an item returns its new ItemId.
    /// </summary>
    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class LogMessageItemRequest {
        [MessageBodyMember] public ItemType Item;
    }

    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class LogMessageItemResponse {
        [MessageBodyMember] public string ItemId;
    }

    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class GetMessageTrackingsByQueryRequest {
        /// <summary>
        /// Order keeps TimeInterval before Status in the message body; Status is plain text here,
        /// not one of the status types.
        /// </summary>
        [MessageBodyMember(Order=0)] public TimeIntervalType TimeInterval;
        [MessageBodyMember(Order=1)] public string Status;
    }

    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class GetMessageTrackingsByQueryResponse {
        /// <summary>
        /// Matching rows come back as repeated MessageTrack elements.
        /// </summary>
        [MessageBodyMember] [XmlElement("MessageTrack")] public MessageTrackViewType[] MessageTrack;
    }

    /// <summary>
    /// Both by-id requests take a HeaderId; this one returns the batch summary, the next one the
    /// message with its items.
    /// </summary>
    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class GetBatchByIdRequest {
        [MessageBodyMember] public string HeaderId;
    }

    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class GetBatchByIdResponse {
        [MessageBodyMember] public BatchViewType Batch;
    }

    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class GetMessageByIdRequest {
        [MessageBodyMember] public string HeaderId;
    }

    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class GetMessageByIdResponse {
        [MessageBodyMember] public MessageViewType Message;
    }

    /// <summary>
    /// Fetches a body by the MessageBodyId taken from an item view.
    /// </summary>
    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class GetBodyByIdRequest {
        [MessageBodyMember] public string MessageBodyId;
    }

    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class GetBodyByIdResponse {
        [MessageBodyMember] public MessageBodyViewType MessageBody;
    }

    /// <summary>
    /// Reprocesses one item and returns a single result.
    /// </summary>
    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class ReprocessItemRequest {
        [MessageBodyMember] public string ItemId;
    }

    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class ReprocessItemResponse {
        [MessageBodyMember] public ResultType Result;
    }

    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class ReprocessAllBatchErrorsRequest {
        [MessageBodyMember] public string HeaderId;
    }

    [MessageContract(WrapperNamespace="urn:telbera-com:services:messagetracking:v1")]
    public class ReprocessAllBatchErrorsResponse {
        /// <summary>
        /// Results come back as repeated Result elements, one ResultType each.
        /// </summary>
        [MessageBodyMember] [XmlElement("Result")] public ResultType[] Result;
    }
}
