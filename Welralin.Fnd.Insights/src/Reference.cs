namespace Welralin.Fnd.Insights.MessageTrackingServiceReference {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telbera-com:schemas:messagetracking:v1")]
    public enum StageType {
        
        /// <remarks/>
        RECEIVED,
        
        /// <remarks/>
        PROCESSED,
        
        /// <remarks/>
        EXECUTED,
        
        /// <remarks/>
        SENT,
        
        /// <remarks/>
        SENT_WAIT_ACK,
        
        /// <remarks/>
        FINISHED,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telbera-com:schemas:messagetracking:v1")]
    public enum StatusType {
        
        /// <remarks/>
        OK,
        
        /// <remarks/>
        ERROR,
        
        /// <remarks/>
        WARNING,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telbera-com:schemas:common:v1")]
    public enum ErrorCategoryType {
        
        /// <remarks/>
        OTHER,
        
        /// <remarks/>
        APPLICATION,
        
        /// <remarks/>
        VALIDATION,
        
        /// <remarks/>
        TECHNICAL,
        
        /// <remarks/>
        SECURITY,
        
        /// <remarks/>
        FRAMEWORK,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telbera-com:schemas:common:v1")]
    public enum ResultStatusType {
        
        /// <remarks/>
        OK,
        
        /// <remarks/>
        ERROR,
        
        /// <remarks/>
        WARNING,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telbera-com:schemas:messagetracking:v1")]
    public enum MessHeaderStatusType {
        
        /// <remarks/>
        OK,
        
        /// <remarks/>
        CORRUPT,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telbera-com:schemas:messagetracking:v1")]
    public enum MessDetailStatusType {
        
        /// <remarks/>
        OK,
        
        /// <remarks/>
        ERROR,
        
        /// <remarks/>
        WARNING,
        
        /// <remarks/>
        CANCELLED,
        
        /// <remarks/>
        CORRUPT,
        
        /// <remarks/>
        PROCESSING,
        
        /// <remarks/>
        PARTIAL,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:telbera-com:schemas:messagetracking:v1")]
    public enum MessageBodyType {
        
        /// <remarks/>
        XML,
        
        /// <remarks/>
        TXT,
        
        /// <remarks/>
        JSON,
        
        /// <remarks/>
        PDF,
    }
}
