namespace Welralin.Fnd.Insights.MessageTrackingServiceReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:telbera-com:services:messagetracking:v1", ConfigurationName="MessageTrackingServiceReference.IMessageTrackingServicePortType")]
    public interface IMessageTrackingServicePortType {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/C" +
            "reateMessageHeader", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/C" +
            "reateMessageHeaderResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CreateMessageHeaderResponse CreateMessageHeader(CreateMessageHeaderRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/C" +
            "reateMessageHeader", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/C" +
            "reateMessageHeaderResponse")]
        System.Threading.Tasks.Task<CreateMessageHeaderResponse> CreateMessageHeaderAsync(CreateMessageHeaderRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/L" +
            "ogMessageItem", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/L" +
            "ogMessageItemResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        LogMessageItemResponse LogMessageItem(LogMessageItemRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/L" +
            "ogMessageItem", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/L" +
            "ogMessageItemResponse")]
        System.Threading.Tasks.Task<LogMessageItemResponse> LogMessageItemAsync(LogMessageItemRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etMessageTrackingsByQuery", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etMessageTrackingsByQueryResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetMessageTrackingsByQueryResponse GetMessageTrackingsByQuery(GetMessageTrackingsByQueryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etMessageTrackingsByQuery", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etMessageTrackingsByQueryResponse")]
        System.Threading.Tasks.Task<GetMessageTrackingsByQueryResponse> GetMessageTrackingsByQueryAsync(GetMessageTrackingsByQueryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etBatchById", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etBatchByIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetBatchByIdResponse GetBatchById(GetBatchByIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etBatchById", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etBatchByIdResponse")]
        System.Threading.Tasks.Task<GetBatchByIdResponse> GetBatchByIdAsync(GetBatchByIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etMessageById", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etMessageByIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetMessageByIdResponse GetMessageById(GetMessageByIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etMessageById", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etMessageByIdResponse")]
        System.Threading.Tasks.Task<GetMessageByIdResponse> GetMessageByIdAsync(GetMessageByIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etBodyById", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etBodyByIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetBodyByIdResponse GetBodyById(GetBodyByIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etBodyById", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/G" +
            "etBodyByIdResponse")]
        System.Threading.Tasks.Task<GetBodyByIdResponse> GetBodyByIdAsync(GetBodyByIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/R" +
            "eprocessItem", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/R" +
            "eprocessItemResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ReprocessItemResponse ReprocessItem(ReprocessItemRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/R" +
            "eprocessItem", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/R" +
            "eprocessItemResponse")]
        System.Threading.Tasks.Task<ReprocessItemResponse> ReprocessItemAsync(ReprocessItemRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/R" +
            "eprocessAllBatchErrors", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/R" +
            "eprocessAllBatchErrorsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ReprocessAllBatchErrorsResponse ReprocessAllBatchErrors(ReprocessAllBatchErrorsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/R" +
            "eprocessAllBatchErrors", ReplyAction="urn:telbera-com:services:messagetracking:v1/IMessageTrackingServicePortType/R" +
            "eprocessAllBatchErrorsResponse")]
        System.Threading.Tasks.Task<ReprocessAllBatchErrorsResponse> ReprocessAllBatchErrorsAsync(ReprocessAllBatchErrorsRequest request);
    }
}
