using ZenviVio.WebServices.NOBB;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Xml.Serialization;

namespace ZenviVio.WebServices
{
    public interface INOBBWebService
    {
        void SetEndpointAddress(string uri);
        string ImportPriserSync(PrisImport pris, PrisImportDetails details);    
    }

    [System.SerializableAttribute()]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.18020")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://NOBB.Schemas.Common/6.0")]
    public enum PrisTypeEnum
    {
        NOBBIndeksPris,

        InnkjopsPris,

        UtsalgsPris,

        SelvkostPris,
    }
}
namespace ZenviVio.WebServices.NOBB
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://byggtjeneste.no/ERP/Import", ConfigurationName = "WebServices.NOBB.ImportServiceSoap")]
    public interface ImportServiceSoap
    {

        [System.ServiceModel.OperationContractAttribute(IsOneWay = true, Action = "http://byggtjeneste.no/ERP/Import/ImportPriser")]
        void ImportPriser(ImportPriser request);

        [System.ServiceModel.OperationContractAttribute(IsOneWay = true, Action = "http://byggtjeneste.no/ERP/Import/ImportProdukter")]
        void ImportProdukter(ImportProdukter request);

        // CODEGEN: Generating message contract since the wrapper name (ImportPriserExRequest) of message ImportPriserExRequest does not match the default value (ImportPriserEx)
        [System.ServiceModel.OperationContractAttribute(Action = "http://byggtjeneste.no/ERP/Import/ImportPriserEx", ReplyAction = "*")]
        ImportPriserExResponse ImportPriserEx(ImportPriserExRequest request);

        // CODEGEN: Generating message contract since the wrapper name (ImportProdukterExRequest) of message ImportProdukterExRequest does not match the default value (ImportProdukterEx)
        [System.ServiceModel.OperationContractAttribute(Action = "http://byggtjeneste.no/ERP/Import/ImportProdukterEx", ReplyAction = "*")]
        ImportProdukterExResponse ImportProdukterEx(ImportProdukterExRequest request);

        // CODEGEN: Generating message contract since the wrapper name (ImportSortimentRequest) of message ImportSortimentRequest does not match the default value (ImportSortiment)
        [System.ServiceModel.OperationContractAttribute(Action = "http://byggtjeneste.no/ERP/Import/ImportSortiment", ReplyAction = "*")]
        ImportSortimentResponse ImportSortiment(ImportSortimentRequest request);

        // CODEGEN: Generating message contract since the wrapper name (ImportPriserSyncRequest) of message ImportPriserSyncRequest does not match the default value (ImportPriserSync)
        [System.ServiceModel.OperationContractAttribute(Action = "http://byggtjeneste.no/ERP/Import/ImportPriserSync", ReplyAction = "*")]
        ImportPriserSyncResponse ImportPriserSync(ImportPriserSyncRequest request);

        // CODEGEN: Generating message contract since the wrapper name (ImportVarerSyncRequest) of message ImportVarerSyncRequest does not match the default value (ImportVarerSync)
        [System.ServiceModel.OperationContractAttribute(Action = "http://byggtjeneste.no/ERP/Import/ImportVarerSync", ReplyAction = "*")]
        ImportVarerSyncResponse ImportVarerSync(ImportVarerSyncRequest request);

        // CODEGEN: Generating message contract since the wrapper name (GetUnderkjenteVarerRequest) of message GetUnderkjenteVarerRequest does not match the default value (GetUnderkjenteVarer)
        [System.ServiceModel.OperationContractAttribute(Action = "http://byggtjeneste.no/ERP/Import/GetUnderkjenteVarer", ReplyAction = "*")]
        GetUnderkjenteVarerResponse GetUnderkjenteVarer(GetUnderkjenteVarerRequest request);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "ImportResultStatus", Namespace = "http://byggtjeneste.no/ERP/Import")]
    public enum ImportResultStatus
    {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImportStarted,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        LoginFailed,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SchemaValidationError,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnknownError,
    }
}
