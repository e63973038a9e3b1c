namespace ZenviVio.WebServices.NOBB {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ImportServiceSoapClient : System.ServiceModel.ClientBase<ZenviVio.WebServices.NOBB.ImportServiceSoap>, ZenviVio.WebServices.NOBB.ImportServiceSoap {
        
        /// <remarks/>
        public ImportServiceSoapClient() {
        }
        
        /// <remarks/>
        public ImportServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public ImportServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public ImportServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public ImportServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void ZenviVio.WebServices.NOBB.ImportServiceSoap.ImportPriser(ZenviVio.WebServices.NOBB.ImportPriser request) {
            base.Channel.ImportPriser(request);
        }
        
        /// <remarks/>
        public void ImportPriser(string priserXml, System.Nullable<System.DateTime> prisStartDato, string username, string password) {
            ZenviVio.WebServices.NOBB.ImportPriser inValue = new ZenviVio.WebServices.NOBB.ImportPriser();
            inValue.Body = new ZenviVio.WebServices.NOBB.ImportPriserBody();
            inValue.Body.priserXml = priserXml;
            inValue.Body.prisStartDato = prisStartDato;
            inValue.Body.username = username;
            inValue.Body.password = password;
            ((ZenviVio.WebServices.NOBB.ImportServiceSoap)(this)).ImportPriser(inValue);
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void ZenviVio.WebServices.NOBB.ImportServiceSoap.ImportProdukter(ZenviVio.WebServices.NOBB.ImportProdukter request) {
            base.Channel.ImportProdukter(request);
        }
        
        /// <remarks/>
        public void ImportProdukter(string produkterXml, string username, string password) {
            ZenviVio.WebServices.NOBB.ImportProdukter inValue = new ZenviVio.WebServices.NOBB.ImportProdukter();
            inValue.Body = new ZenviVio.WebServices.NOBB.ImportProdukterBody();
            inValue.Body.produkterXml = produkterXml;
            inValue.Body.username = username;
            inValue.Body.password = password;
            ((ZenviVio.WebServices.NOBB.ImportServiceSoap)(this)).ImportProdukter(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ZenviVio.WebServices.NOBB.ImportPriserExResponse ZenviVio.WebServices.NOBB.ImportServiceSoap.ImportPriserEx(ZenviVio.WebServices.NOBB.ImportPriserExRequest request) {
            return base.Channel.ImportPriserEx(request);
        }
        
        /// <remarks/>
        public ZenviVio.WebServices.NOBB.ImportResult ImportPriserEx(string priserXml, System.Nullable<System.DateTime> prisStartDato, string username, string password) {
            ZenviVio.WebServices.NOBB.ImportPriserExRequest inValue = new ZenviVio.WebServices.NOBB.ImportPriserExRequest();
            inValue.Body = new ZenviVio.WebServices.NOBB.ImportPriserExRequestBody();
            inValue.Body.priserXml = priserXml;
            inValue.Body.prisStartDato = prisStartDato;
            inValue.Body.username = username;
            inValue.Body.password = password;
            ZenviVio.WebServices.NOBB.ImportPriserExResponse retVal = ((ZenviVio.WebServices.NOBB.ImportServiceSoap)(this)).ImportPriserEx(inValue);
            return retVal.Body.ImportPriserExResult;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ZenviVio.WebServices.NOBB.ImportProdukterExResponse ZenviVio.WebServices.NOBB.ImportServiceSoap.ImportProdukterEx(ZenviVio.WebServices.NOBB.ImportProdukterExRequest request) {
            return base.Channel.ImportProdukterEx(request);
        }
        
        /// <remarks/>
        public ZenviVio.WebServices.NOBB.ImportResult ImportProdukterEx(string produkterXml, string username, string password) {
            ZenviVio.WebServices.NOBB.ImportProdukterExRequest inValue = new ZenviVio.WebServices.NOBB.ImportProdukterExRequest();
            inValue.Body = new ZenviVio.WebServices.NOBB.ImportProdukterExRequestBody();
            inValue.Body.produkterXml = produkterXml;
            inValue.Body.username = username;
            inValue.Body.password = password;
            ZenviVio.WebServices.NOBB.ImportProdukterExResponse retVal = ((ZenviVio.WebServices.NOBB.ImportServiceSoap)(this)).ImportProdukterEx(inValue);
            return retVal.Body.ImportProdukterExResult;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ZenviVio.WebServices.NOBB.ImportSortimentResponse ZenviVio.WebServices.NOBB.ImportServiceSoap.ImportSortiment(ZenviVio.WebServices.NOBB.ImportSortimentRequest request) {
            return base.Channel.ImportSortiment(request);
        }
        
        /// <remarks/>
        public ZenviVio.WebServices.NOBB.ImportResult ImportSortiment(string sortimentXml, string username, string password) {
            ZenviVio.WebServices.NOBB.ImportSortimentRequest inValue = new ZenviVio.WebServices.NOBB.ImportSortimentRequest();
            inValue.Body = new ZenviVio.WebServices.NOBB.ImportSortimentRequestBody();
            inValue.Body.sortimentXml = sortimentXml;
            inValue.Body.username = username;
            inValue.Body.password = password;
            ZenviVio.WebServices.NOBB.ImportSortimentResponse retVal = ((ZenviVio.WebServices.NOBB.ImportServiceSoap)(this)).ImportSortiment(inValue);
            return retVal.Body.ImportSortimentResult;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ZenviVio.WebServices.NOBB.ImportPriserSyncResponse ZenviVio.WebServices.NOBB.ImportServiceSoap.ImportPriserSync(ZenviVio.WebServices.NOBB.ImportPriserSyncRequest request) {
            return base.Channel.ImportPriserSync(request);
        }
        
        public string ImportPriserSync(string priserXml, ZenviVio.WebServices.NOBB.PrisImportDetails details) {
            ZenviVio.WebServices.NOBB.ImportPriserSyncRequest inValue = new ZenviVio.WebServices.NOBB.ImportPriserSyncRequest();
            inValue.Body = new ZenviVio.WebServices.NOBB.ImportPriserSyncRequestBody();
            inValue.Body.priserXml = priserXml;
            inValue.Body.details = details;
            ZenviVio.WebServices.NOBB.ImportPriserSyncResponse retVal = ((ZenviVio.WebServices.NOBB.ImportServiceSoap)(this)).ImportPriserSync(inValue);
            return retVal.Body.ImportPriserSyncResult;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ZenviVio.WebServices.NOBB.ImportVarerSyncResponse ZenviVio.WebServices.NOBB.ImportServiceSoap.ImportVarerSync(ZenviVio.WebServices.NOBB.ImportVarerSyncRequest request) {
            return base.Channel.ImportVarerSync(request);
        }
        
        /// <remarks/>
        public string ImportVarerSync(string produkterXml, ZenviVio.WebServices.NOBB.ImportDetails details) {
            ZenviVio.WebServices.NOBB.ImportVarerSyncRequest inValue = new ZenviVio.WebServices.NOBB.ImportVarerSyncRequest();
            inValue.Body = new ZenviVio.WebServices.NOBB.ImportVarerSyncRequestBody();
            inValue.Body.produkterXml = produkterXml;
            inValue.Body.details = details;
            ZenviVio.WebServices.NOBB.ImportVarerSyncResponse retVal = ((ZenviVio.WebServices.NOBB.ImportServiceSoap)(this)).ImportVarerSync(inValue);
            return retVal.Body.ImportVarerSyncResult;
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ZenviVio.WebServices.NOBB.GetUnderkjenteVarerResponse ZenviVio.WebServices.NOBB.ImportServiceSoap.GetUnderkjenteVarer(ZenviVio.WebServices.NOBB.GetUnderkjenteVarerRequest request) {
            return base.Channel.GetUnderkjenteVarer(request);
        }

        /// <remarks/>
        public string GetUnderkjenteVarer(string userName, string password) {
            ZenviVio.WebServices.NOBB.GetUnderkjenteVarerRequest inValue = new ZenviVio.WebServices.NOBB.GetUnderkjenteVarerRequest();
            inValue.Body = new ZenviVio.WebServices.NOBB.GetUnderkjenteVarerRequestBody();
            inValue.Body.userName = userName;
            inValue.Body.password = password;
            ZenviVio.WebServices.NOBB.GetUnderkjenteVarerResponse retVal = ((ZenviVio.WebServices.NOBB.ImportServiceSoap)(this)).GetUnderkjenteVarer(inValue);
            return retVal.Body.GetUnderkjenteVarerResult;
        }
    }
}
