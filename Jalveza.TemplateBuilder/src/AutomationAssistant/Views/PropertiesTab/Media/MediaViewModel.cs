/*
 * Shows a preview of the media item tied to the selected document property and lets the user drag
 * a full-size copy into the active document. It listens on the messenger for property-selection
 * and clear messages. Each selection clears the tab, resolves a ConnectedObject, and fills the
 * preview from the current document's media list or, when the item is not there, loads it on a
 * background task. PreDrag and PostDrag bracket a drag through the document's drag-drop flag.
 * PostDrag swaps a thumbnail for a freshly fetched image before inserting it through a temporary
 * PNG file.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using JaltaRix;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.PropertiesTabMessages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.LinkWrapExtensions;
using Jalveza.TemplateBuilder.Handlers;
using Jalveza.TemplateBuilder.Services;
using JaltaRix.GUI;
using JaltaRix.GUI.HtmlLibrary;
using Document = Microsoft.Office.Interop.Word.Document;
using Jalveza.TemplateBuilder.Properties;
using JaltaRix.ApplicationAPI;
using static JaltaRix.Globals;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Media
{
    public class MediaViewModel : ViewModelBase, IDragable
    {
        private readonly Messenger _messagesService;
        /// <summary>
        /// The object whose media is shown; it is shared by the selection handler, the background
        /// load (which compares against it to drop stale results) and PostDrag.
        /// </summary>
        private ConnectedObject _connectedObject;
        private bool _isDragable;
        private bool _isDragging;
        private BitmapImage _mediaImage;
        private string _mediaName;
        private string _mediaSize;
        private string _mediaType;
        private string _message;
        private readonly IApplicationApi _applicationObject = Globals.Instance.ApplicationApi;

        /// <summary>
        /// Registers the selection and clear handlers with the given messenger, so the instance
        /// receives them from construction on.
        /// </summary>
        public MediaViewModel(Messenger messenger)
        {
            _messagesService = messenger;
            _messagesService.Register<DocumentPropertySelectedMessage>(this,
                OnPropertySelected);
            _messagesService.Register<ClearMediaTabMessage>(this,
                ClearMediaTabDetails);
            Message = string.Empty;
        }

        public string MediaName
        {
            get { return _mediaName; }
            set
            {
                if (_mediaName != value)
                {
                    _mediaName = value;
                    RaisePropertyChanged(() => MediaName);
                }
            }
        }

        public string MediaSize
        {
            get
            {
                return _mediaSize;
            }
            set
            {
                if (_mediaSize != value)
                {
                    _mediaSize = value;
                    RaisePropertyChanged(() => MediaSize);
                }
            }
        }


        public string MediaType
        {
            get { return _mediaType; }
            set
            {
                if (_mediaType != value)
                {
                    _mediaType = value;
                    RaisePropertyChanged(() => MediaType);
                }
            }
        }


        public BitmapImage MediaImage
        {
            get { return _mediaImage; }
            set
            {
                if (_mediaImage != value)
                {
                    _mediaImage = value;
                    RaisePropertyChanged(() => MediaImage);
                }
            }
        }

        public bool IsDragable
        {
            get { return _isDragable; }
            set
            {
                if (_isDragable != value)
                {
                    _isDragable = value;
                    RaisePropertyChanged(() => IsDragable);
                }
            }
        }

        public bool IsDragging
        {
            get { return _isDragging; }
            set
            {
                if (_isDragging != value)
                {
                    _isDragging = value;
                    RaisePropertyChanged(() => IsDragging);
                }
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message != value) 
                {
                    _message = value; 
                    RaisePropertyChanged(() => Message);
                }
            }
        }

        /// <summary>
        /// Clears the drag-drop flag first, then inserts media only if a preview is showing and an
        /// object is connected. A thumbnail is replaced by a fetched item, which is also stored in
        /// the document's media list before insertion.
        /// </summary>
        public void PostDrag()
        {
            _applicationObject.CurrentDocumentInfo().DragDropFlag = false;
            if (MediaImage == null)
            {
                return;
            }
            if (_connectedObject == null)
                return;
            var mli = _applicationObject.CurrentDocumentInfo().GetMediaFromConnectedObjectMediaLibList(_connectedObject);
            if (mli != null && mli.IsThumbnail) // If small icon then get large image.
            {
                // Unlike the preview loads, which pass false, this call passes true and fetches
                // the item again by Lu_Name.
                var full = new DataAccess().GetMediaLibraryItem(_connectedObject.Lu_Name, _applicationObject, true);
                if (full != null)
                {
                    _applicationObject.CurrentDocumentInfo().AddImageToConnectedObjectMediaLibList(_connectedObject, full);
                }
                // Called even when the fetch returned null; AddFullSizeMediaImageToDoc then
                // returns without inserting.
                AddFullSizeMediaImageToDoc(full);
            }
            else
            {
                AddFullSizeMediaImageToDoc(mli);
            }
            // The simulated click runs after the image has been inserted on both paths.
            SendInputSimulator.MouseLeftClick();
        }

        /// <summary>
        /// Only sets the drag-drop flag; unlike the documents panel, no Excel alert handling is
        /// done here.
        /// </summary>
        public void PreDrag()
        {
            _applicationObject.CurrentDocumentInfo().DragDropFlag = true;
        }

        /// <summary>
        /// Handles a property selection. Clearing first means a message without a ConnectedObject
        /// leaves an empty tab.
        /// </summary>
        private void OnPropertySelected(DocumentPropertySelectedMessage msg)
        {
            ClearMediaTab();
            if (msg.ConnectedObject == null)
                return;

            // The default company media property maps to a fixed Lu_Name, whatever ConnectedObject
            // the message carries.
            if (msg.SelectionItem.Name.Equals("Pers_Default_Company_Media_Id", StringComparison.OrdinalIgnoreCase))
            {
                _connectedObject = new ConnectedObject { Lu_Name = "Pers_Default_Company_Media_Id", DisplayText = "Pers_Default_Company_Media_Id" };
            }

            else if (msg.SelectionItem.Name.ToUpper().Contains("_MELID"))
            {
                // The property's value is read from the global property collection and prefixed,
                // e.g. value 42 gives "Media_Item_42".
                string melId = AGlobal._docProp.PropertyCollection.Value(msg.SelectionItem.Name).ToString();
                _connectedObject = new ConnectedObject
                {
                    Lu_Name = "Media_Item_" + melId,
                    DisplayText = "Media_Item_" + melId
                };
            }
            else
            {
                _connectedObject = msg.ConnectedObject;
            }
            if (_connectedObject == null)
                return;
            var da = new DataAccess();
            // A synchronous lookup on the calling thread, done before the cache is checked.
            MediaLibraryItem li =  da.GetMediaLibraryItem(_connectedObject.Lu_Name, _applicationObject, false);
            if (li == null)
            {
                // The not-connected message is shown only when the object is flagged as handled
                // and not found; otherwise a null lookup falls through to the cache and the
                // background load.
                if (_connectedObject.MediaImageHandledAndNotFound)
                {
                    Message = JaltaRix.Properties.Resources.msgMediaImageNotConnected;
                    MediaImage = null;
                    return;
                }
            }
            var mli = _applicationObject.CurrentDocumentInfo().GetMediaFromConnectedObjectMediaLibList(_connectedObject);
            if (mli != null)
            {
                MediaImage = GetBitMapImageFrom(mli.ImageBytes);
                MediaName = string.Format("{0}", mli.DisplayText);
                // A zero scaled dimension falls back to the bitmap's own size, e.g. ScaledWidth 0,
                // ScaledHeight 150 and a 200-wide bitmap give "200x150".
                MediaSize = Jalveza.TemplateBuilder.Properties.Resources.lblMediaSize_Text + string.Format(": {0}x{1}", mli.ScaledWidth == 0 ? MediaImage.Width : mli.ScaledWidth, mli.ScaledHeight == 0 ? MediaImage.Height : mli.ScaledHeight);
                MediaType = Jalveza.TemplateBuilder.Properties.Resources.lblMediaType_Text + string.Format(": {0}", mli.FileFormat);
                IsDragable = true;
                return;
            }
            else
            {
                // Not in the document's media list, so it is loaded asynchronously.
                GetMediaItemThumbNail();
            }
        }

        /// <summary>
        /// Loads the item for the current object on a worker task and applies it in a continuation,
        /// storing it in the document's media list so a later selection of the same object finds it
        /// there.
        /// </summary>
        private void GetMediaItemThumbNail()
        {
            if (_applicationObject != null && _applicationObject.CurrentDocumentInfo() != null)
            {
                var da = new DataAccess();
                // Captured locally so the continuation can tell whether a newer selection or a
                // clear has replaced the object meanwhile.
                var connectedObject = _connectedObject;
                Task.Factory.StartNew(() =>
                {
                    IsBusy = true;
                    return da.GetMediaLibraryItem(connectedObject.Lu_Name, _applicationObject, false);
                }).ContinueWith(t =>
                {
                    var mli = t.Result;
                    // A result for an object that is no longer selected is dropped, leaving the
                    // newer state as it is.
                    if (connectedObject != _connectedObject)
                    {
                        IsBusy = false;
                        return;
                    }
                    if (mli != null && mli.ImageBytes != null)
                    {
                        MediaImage = GetBitMapImageFrom(mli.ImageBytes);
                        _applicationObject.CurrentDocumentInfo().AddImageToConnectedObjectMediaLibList(_connectedObject, mli);
                        MediaName = string.Format("{0}", mli.DisplayText);
                        MediaSize = Jalveza.TemplateBuilder.Properties.Resources.lblMediaSize_Text + string.Format(": {0}x{1}", mli.ScaledWidth == 0 ? MediaImage.Width : mli.ScaledWidth, mli.ScaledHeight == 0 ? MediaImage.Height : mli.ScaledHeight);
                        MediaType = Jalveza.TemplateBuilder.Properties.Resources.lblMediaType_Text + string.Format(": {0}", mli.FileFormat);
                        IsDragable = true;
                    }
                    else
                    {
                        // With no item or no image bytes, the data layer's last error is shown
                        // instead of a preview.
                        Message = da.GetLastError();
                        MediaImage = null;
                    }
                    IsBusy = false;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }

        }

        /// <summary>
        /// Inserts the item's image at the drop point when the cursor is inside an editable
        /// document; a null item or image inserts nothing.
        /// </summary>
        private void AddFullSizeMediaImageToDoc(MediaLibraryItem mli)
        {
            var img = mli?.GetImage();
            if (img == null)
                return;
            double  documentLeft, documentBottom, documentRight, documentTop, cursorX, cursorY; 

            DocumentCoordinatesService.GetDocumentAndCursorCoordinates(out documentLeft, out documentTop, out documentRight, out documentBottom, out cursorX, out cursorY);
            if (DocumentCoordinatesService.IsOnDocument(documentLeft, documentTop, documentRight, documentBottom, cursorX, cursorY)
                && !_applicationObject.CurrentDocumentInfo().IsReadOnly)
            {
                // GetTempFileName creates an empty .tmp file; it is deleted and the name is
                // switched to .png before saving, e.g. tmp1A2.tmp becomes tmp1A2.png.
                string temp = System.IO.Path.GetTempFileName();
                File.Delete(temp);
                temp = Path.ChangeExtension(temp, "png");
                img.Save(temp);
                _applicationObject.AddMediaItem(temp, _connectedObject);
            }
        }

        /// <summary>
        /// Resets every displayed field and the connected object; a null object also makes any
        /// in-flight load drop its result.
        /// </summary>
        private void ClearMediaTab()
        {
            MediaName = string.Empty;
            MediaSize = string.Empty;
            MediaType = string.Empty;
            IsDragable = false;
            MediaImage = null;
            _connectedObject = null;
            Message = string.Empty;
        }

        private void ClearMediaTabDetails(ClearMediaTabMessage msg)
        {
            ClearMediaTab();
        }

        /// <summary>
        /// Decodes from the given stream, which must be positioned at the image start; the stream
        /// is not disposed here.
        /// </summary>
        public static BitmapImage GetBitMapImageFrom(MemoryStream stream)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }

        /// <summary>
        /// Wraps the bytes in a stream, then rewinds it to position 0 so decoding starts at the
        /// first byte.
        /// </summary>
        public static BitmapImage GetBitMapImageFrom(byte[] data)
        {
            var stream = new MemoryStream(data);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
            return GetBitMapImageFrom(stream);
        }
    }
}
