namespace JaltaRix.ApplicationAPI
{
    // The PDF adapter's part of signing: the document already is a PDF, so "save as PDF" saves it.
    public partial class PdfApi
    {
        public bool SaveAsPdf(bool publishAll)
        {
            if (!_appType.IsOpened) return false;
            _appType.SaveFile();
            return true;
        }

        public void InsertSignature(string filename)
        {
            _appType.SignatureImage = filename;
        }

        public void ClearSignature()
        {
            _appType.SignatureImage = null;
        }

        /// <summary>As in PowerPoint: a property the fetched info left without a value shows "{NAME N\A}".</summary>
        public void ReplaceAllMappedPropertiesWithStub()
        {
            foreach (PdfCustomProperty prop in _appType.CustomProperties.Properties.CustomProperties)
                if (string.IsNullOrEmpty(_infoCurrent.PropertiesList.PropertyCollection.Item(prop.Name)?.Value?.ToString()))
                    prop.Value = "{" + prop.Name + " N\\A}";
            _appType.MapPropertiesToFields();
        }
    }
}
