namespace Welralin.Fnd.Insights.MessageTrackingServiceReference {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class MessageTrackingServicePortTypeClient : System.ServiceModel.ClientBase<IMessageTrackingServicePortType>, IMessageTrackingServicePortType {
        
        public MessageTrackingServicePortTypeClient() {
        }
        
        public MessageTrackingServicePortTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public MessageTrackingServicePortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MessageTrackingServicePortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MessageTrackingServicePortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CreateMessageHeaderResponse IMessageTrackingServicePortType.CreateMessageHeader(CreateMessageHeaderRequest request) {
            return base.Channel.CreateMessageHeader(request);
        }
        
        public string CreateMessageHeader(HeaderType Header) {
            CreateMessageHeaderRequest inValue = new CreateMessageHeaderRequest();
            inValue.Header = Header;
            CreateMessageHeaderResponse retVal = ((IMessageTrackingServicePortType)(this)).CreateMessageHeader(inValue);
            return retVal.HeaderId;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CreateMessageHeaderResponse> IMessageTrackingServicePortType.CreateMessageHeaderAsync(CreateMessageHeaderRequest request) {
            return base.Channel.CreateMessageHeaderAsync(request);
        }
        
        public System.Threading.Tasks.Task<CreateMessageHeaderResponse> CreateMessageHeaderAsync(HeaderType Header) {
            CreateMessageHeaderRequest inValue = new CreateMessageHeaderRequest();
            inValue.Header = Header;
            return ((IMessageTrackingServicePortType)(this)).CreateMessageHeaderAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LogMessageItemResponse IMessageTrackingServicePortType.LogMessageItem(LogMessageItemRequest request) {
            return base.Channel.LogMessageItem(request);
        }
        
        public string LogMessageItem(ItemType Item) {
            LogMessageItemRequest inValue = new LogMessageItemRequest();
            inValue.Item = Item;
            LogMessageItemResponse retVal = ((IMessageTrackingServicePortType)(this)).LogMessageItem(inValue);
            return retVal.ItemId;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LogMessageItemResponse> IMessageTrackingServicePortType.LogMessageItemAsync(LogMessageItemRequest request) {
            return base.Channel.LogMessageItemAsync(request);
        }
        
        public System.Threading.Tasks.Task<LogMessageItemResponse> LogMessageItemAsync(ItemType Item) {
            LogMessageItemRequest inValue = new LogMessageItemRequest();
            inValue.Item = Item;
            return ((IMessageTrackingServicePortType)(this)).LogMessageItemAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetMessageTrackingsByQueryResponse IMessageTrackingServicePortType.GetMessageTrackingsByQuery(GetMessageTrackingsByQueryRequest request) {
            return base.Channel.GetMessageTrackingsByQuery(request);
        }
        
        public MessageTrackViewType[] GetMessageTrackingsByQuery(TimeIntervalType TimeInterval, string Status) {
            GetMessageTrackingsByQueryRequest inValue = new GetMessageTrackingsByQueryRequest();
            inValue.TimeInterval = TimeInterval;
            inValue.Status = Status;
            GetMessageTrackingsByQueryResponse retVal = ((IMessageTrackingServicePortType)(this)).GetMessageTrackingsByQuery(inValue);
            return retVal.MessageTrack;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetMessageTrackingsByQueryResponse> IMessageTrackingServicePortType.GetMessageTrackingsByQueryAsync(GetMessageTrackingsByQueryRequest request) {
            return base.Channel.GetMessageTrackingsByQueryAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetMessageTrackingsByQueryResponse> GetMessageTrackingsByQueryAsync(TimeIntervalType TimeInterval, string Status) {
            GetMessageTrackingsByQueryRequest inValue = new GetMessageTrackingsByQueryRequest();
            inValue.TimeInterval = TimeInterval;
            inValue.Status = Status;
            return ((IMessageTrackingServicePortType)(this)).GetMessageTrackingsByQueryAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetBatchByIdResponse IMessageTrackingServicePortType.GetBatchById(GetBatchByIdRequest request) {
            return base.Channel.GetBatchById(request);
        }
        
        public BatchViewType GetBatchById(string HeaderId) {
            GetBatchByIdRequest inValue = new GetBatchByIdRequest();
            inValue.HeaderId = HeaderId;
            GetBatchByIdResponse retVal = ((IMessageTrackingServicePortType)(this)).GetBatchById(inValue);
            return retVal.Batch;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetBatchByIdResponse> IMessageTrackingServicePortType.GetBatchByIdAsync(GetBatchByIdRequest request) {
            return base.Channel.GetBatchByIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetBatchByIdResponse> GetBatchByIdAsync(string HeaderId) {
            GetBatchByIdRequest inValue = new GetBatchByIdRequest();
            inValue.HeaderId = HeaderId;
            return ((IMessageTrackingServicePortType)(this)).GetBatchByIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetMessageByIdResponse IMessageTrackingServicePortType.GetMessageById(GetMessageByIdRequest request) {
            return base.Channel.GetMessageById(request);
        }
        
        public MessageViewType GetMessageById(string HeaderId) {
            GetMessageByIdRequest inValue = new GetMessageByIdRequest();
            inValue.HeaderId = HeaderId;
            GetMessageByIdResponse retVal = ((IMessageTrackingServicePortType)(this)).GetMessageById(inValue);
            return retVal.Message;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetMessageByIdResponse> IMessageTrackingServicePortType.GetMessageByIdAsync(GetMessageByIdRequest request) {
            return base.Channel.GetMessageByIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetMessageByIdResponse> GetMessageByIdAsync(string HeaderId) {
            GetMessageByIdRequest inValue = new GetMessageByIdRequest();
            inValue.HeaderId = HeaderId;
            return ((IMessageTrackingServicePortType)(this)).GetMessageByIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetBodyByIdResponse IMessageTrackingServicePortType.GetBodyById(GetBodyByIdRequest request) {
            return base.Channel.GetBodyById(request);
        }
        
        public MessageBodyViewType GetBodyById(string MessageBodyId) {
            GetBodyByIdRequest inValue = new GetBodyByIdRequest();
            inValue.MessageBodyId = MessageBodyId;
            GetBodyByIdResponse retVal = ((IMessageTrackingServicePortType)(this)).GetBodyById(inValue);
            return retVal.MessageBody;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetBodyByIdResponse> IMessageTrackingServicePortType.GetBodyByIdAsync(GetBodyByIdRequest request) {
            return base.Channel.GetBodyByIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetBodyByIdResponse> GetBodyByIdAsync(string MessageBodyId) {
            GetBodyByIdRequest inValue = new GetBodyByIdRequest();
            inValue.MessageBodyId = MessageBodyId;
            return ((IMessageTrackingServicePortType)(this)).GetBodyByIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ReprocessItemResponse IMessageTrackingServicePortType.ReprocessItem(ReprocessItemRequest request) {
            return base.Channel.ReprocessItem(request);
        }
        
        public ResultType ReprocessItem(string ItemId) {
            ReprocessItemRequest inValue = new ReprocessItemRequest();
            inValue.ItemId = ItemId;
            ReprocessItemResponse retVal = ((IMessageTrackingServicePortType)(this)).ReprocessItem(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ReprocessItemResponse> IMessageTrackingServicePortType.ReprocessItemAsync(ReprocessItemRequest request) {
            return base.Channel.ReprocessItemAsync(request);
        }
        
        public System.Threading.Tasks.Task<ReprocessItemResponse> ReprocessItemAsync(string ItemId) {
            ReprocessItemRequest inValue = new ReprocessItemRequest();
            inValue.ItemId = ItemId;
            return ((IMessageTrackingServicePortType)(this)).ReprocessItemAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ReprocessAllBatchErrorsResponse IMessageTrackingServicePortType.ReprocessAllBatchErrors(ReprocessAllBatchErrorsRequest request) {
            return base.Channel.ReprocessAllBatchErrors(request);
        }
        
        public ResultType[] ReprocessAllBatchErrors(string HeaderId) {
            ReprocessAllBatchErrorsRequest inValue = new ReprocessAllBatchErrorsRequest();
            inValue.HeaderId = HeaderId;
            ReprocessAllBatchErrorsResponse retVal = ((IMessageTrackingServicePortType)(this)).ReprocessAllBatchErrors(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ReprocessAllBatchErrorsResponse> IMessageTrackingServicePortType.ReprocessAllBatchErrorsAsync(ReprocessAllBatchErrorsRequest request) {
            return base.Channel.ReprocessAllBatchErrorsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ReprocessAllBatchErrorsResponse> ReprocessAllBatchErrorsAsync(string HeaderId) {
            ReprocessAllBatchErrorsRequest inValue = new ReprocessAllBatchErrorsRequest();
            inValue.HeaderId = HeaderId;
            return ((IMessageTrackingServicePortType)(this)).ReprocessAllBatchErrorsAsync(inValue);
        }
    }
}
