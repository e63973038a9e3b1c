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
    }
}
