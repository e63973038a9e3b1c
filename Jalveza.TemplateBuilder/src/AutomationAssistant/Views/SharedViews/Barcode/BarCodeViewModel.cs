/*
 * Turns a chosen text value into a barcode image that can be dragged into the current document.
 * Toggling IsBarCode1DChecked rebuilds Formats and selects its first entry, and a new
 * SelectedFormat regenerates the image through BarCodeServices; changing Value, Width or Height
 * alone does not. InitBarcodeFor loads a property name and value and renders them, and
 * ResetBarcode clears both and the image. Dragging runs PreDrag, which raises the document's
 * drag-drop flag, then PostDrag, which re-encodes the image to a temporary file, inserts it and
 * deletes the file. Create, unlike the bare constructor, also registers for the notification
 * message.
 */
#region

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using WelralinFndWPF.Notifications;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.GUI;
using ZXing;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services;

#endregion

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.SharedViews.Barcode
{
    /// <summary>
    /// Exposes the barcode state for binding and implements IDragable through PreDrag and PostDrag,
    /// which both return at once while BarCodeSource is null.
    /// </summary>
    public class BarcodeViewModel : ViewModelBase, IDragable
    {
        public BarcodeViewModel(Messenger messenger)
        {
            _messagesService = messenger;
            // The format lists are filled before IsBarCode1DChecked is set below, because that
            // setter calls UpdateFormatsCollection, which copies from them. The lists are static,
            // so each new instance replaces the lists shared by all instances.
            barCodes1D = new List<BarcodeFormat>
            {
                BarcodeFormat.PLESSEY,
                BarcodeFormat.MSI,
                BarcodeFormat.CODABAR,
                BarcodeFormat.ITF,
                BarcodeFormat.CODE_128,
                BarcodeFormat.CODE_39,
                BarcodeFormat.UPC_A,
                BarcodeFormat.EAN_13,
                BarcodeFormat.EAN_8
            };
            barCodes2D = new List<BarcodeFormat>
            {
                BarcodeFormat.QR_CODE,
                BarcodeFormat.PDF_417,
                BarcodeFormat.AZTEC,
                BarcodeFormat.DATA_MATRIX
            };
            // Starting in 1D mode puts the nine 1D formats in Formats and selects PLESSEY; with
            // Value still null, that selection only sets BarCodeSource to null. Width and Height
            // are set after this, so both are 100 by the time a real value is encoded.
            IsBarCode1DChecked = true;
            Height = Width = 100;
        }
        private static List<BarcodeFormat> barCodes1D;
        private static List<BarcodeFormat> barCodes2D;
        /// <summary>
        /// Read from the Globals instance when the object is built; the drag methods use it to
        /// reach the current document's info.
        /// </summary>
        private readonly ApplicationAPI.IApplicationApi _applicationObject = Globals.Instance.ApplicationApi;
        private readonly Messenger _messagesService;
        private bool _isDragable;
        private bool _isDragging;
        private BitmapSource _barCodeSource;

        private ObservableCollection<BarcodeFormat> _formats;
        private int _height;
        private bool _isBarCode1DChecked;
        private bool _isBarCode2DChecked;

        private BarcodeFormat _selectedFormat;
        private string _selectedProperty;
        private string _value;
        private int _width;

        public ObservableCollection<BarcodeFormat> Formats
        {
            get
            {
                return _formats;
            }
            set
            {
                if (_formats == value) return;

                _formats = value;

                RaisePropertyChanged(() => Formats);
            }
        }

        public BarcodeFormat SelectedFormat
        {
            get
            {
                return _selectedFormat;
            }
            set
            {
                if (_selectedFormat == value)
                    return;

                _selectedFormat = value;

                // The image is regenerated before the change is raised, so bindings that react to
                // SelectedFormat already see the image for the new format.
                GenerateBarcode();

                RaisePropertyChanged(() => SelectedFormat);
            }
        }

        public string SelectedProperty
        {
            get
            {
                return _selectedProperty;
            }
            set
            {
                if (_selectedProperty == value)
                    return;

                _selectedProperty = value;

                RaisePropertyChanged(() => SelectedProperty);
            }
        }

        public bool IsBarCode1DChecked
        {
            get
            {
                return _isBarCode1DChecked;
            }
            set
            {
                if (_isBarCode1DChecked == value)
                    return;

                _isBarCode1DChecked = value;

                // Rebuilding Formats also resets SelectedFormat to the first entry of the new
                // list, which in turn regenerates the image.
                UpdateFormatsCollection();

                RaisePropertyChanged(() => IsBarCode1DChecked);
            }
        }

        public bool IsBarCode2DChecked
        {
            get
            {
                return _isBarCode2DChecked;
            }
            set
            {
                if (_isBarCode2DChecked == value)
                    return;

                _isBarCode2DChecked = value;

                // Formats depends only on IsBarCode1DChecked: while it is true the 1D list is used
                // even if this flag is also true, and while it is false the 2D list is used.
                UpdateFormatsCollection();

                RaisePropertyChanged(() => IsBarCode2DChecked);
            }
        }

        /// <summary>
        /// Set by the GlobalObjectsInitializedMessage handler registered in RegisterForMessages;
        /// stays null for instances built without Create.
        /// </summary>
        private Notification Notification { get; set; }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value == value)
                    return;

                // Storing a new Value does not regenerate the image; that happens through
                // InitBarcodeFor or a format change.
                _value = value;

                RaisePropertyChanged(() => Value);
            }
        }

        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                if (_width == value)
                    return;

                // A new size takes effect only at the next GenerateBarcode or PostDrag, which read
                // Width and Height when they run.
                _width = value;

                RaisePropertyChanged(() => Width);
            }
        }

        public int Height
        {
            get
            {
                return _height;
            }
            set
            {
                if (_height == value)
                    return;

                _height = value;

                RaisePropertyChanged(() => Height);
            }
        }

        public BitmapSource BarCodeSource
        {
            get
            {
                return _barCodeSource;
            }
            set
            {
                if (_barCodeSource == value) return;

                _barCodeSource = value;

                // Keeps IsDragable in step with the image: a null image turns dragging off and any
                // image turns it on.
                IsDragable = _barCodeSource != null;

                RaisePropertyChanged(() => BarCodeSource);
            }
        }

        public bool IsDragable
        {
            get
            {
                return _isDragable;
            }
            set
            {
                if (_isDragable == value) return;

                _isDragable = value;

                RaisePropertyChanged(() => IsDragable);
            }
        }

        public bool IsDragging
        {
            get
            {
                return _isDragging;
            }
            set
            {
                if (_isDragging == value) return;

                _isDragging = value;

                RaisePropertyChanged(() => IsDragging);
            }
        }

        private void UpdateFormatsCollection()
        {
            // Example: with IsBarCode1DChecked false this yields the four 2D formats, and the next
            // line selects QR_CODE.
            Formats = IsBarCode1DChecked
                ? new ObservableCollection<BarcodeFormat>(barCodes1D)
                : new ObservableCollection<BarcodeFormat>(barCodes2D);

            SelectedFormat = Formats[0];
        }

        #region Factories

        /// <summary>
        /// Builds the view model and registers its message handler; the constructor alone leaves
        /// Notification unset.
        /// </summary>
        internal static BarcodeViewModel Create(Messenger messenger)
        {
            var viewModel = new BarcodeViewModel(messenger);
            viewModel.RegisterForMessages();
            return viewModel;
        }

        public void InitBarcodeFor(string name, string value)
        {
            // A null or empty name clears the panel instead of rendering. Otherwise the image is
            // rendered even when the format is unchanged, since the SelectedFormat setter would
            // not fire for the same value.
            if (!string.IsNullOrEmpty(name))
            {
                SelectedProperty = name;
                Value = value;
                GenerateBarcode();
            }
            else
            {
                ResetBarcode();
            }
        }

        private void GenerateBarcode()
        {
            // A null or empty Value clears the image, which also turns IsDragable off.
            if (!string.IsNullOrEmpty(Value))
            {
                try
                {
                    BarCodeSource = BarCodeServices.EncodeToBitmapSource(Value, Width, Height, SelectedFormat);
                }
                catch (System.Exception err)
                {
                    // An encoding failure is shown in a message dialog and leaves the previous
                    // image in BarCodeSource.
                    OfficeDialog.ShowMessage(err.Message);
                }
            }
            else
            {
                BarCodeSource = null;
            }
        }

        public void ResetBarcode()
        {
            SelectedProperty = string.Empty;
            Value = string.Empty;
            BarCodeSource = null;
        }

        private void RegisterForMessages()
        {
            _messagesService.Register<Messages.GlobalObjectsInitializedMessage>(this, m => Notification = m.Notification);
        }
        #endregion

        #region  Overrides

        public void PreDrag()
        {
            // With no image there is nothing to drop, so the document's drag-drop flag is left
            // untouched.
            if (BarCodeSource == null) return;

            _applicationObject.CurrentDocumentInfo().DragDropFlag = true;
        }

        public void PostDrag()
        {
            if (BarCodeSource == null) return;

            try
            {
                // The image is encoded again from the current Value, size and format rather than
                // taken from BarCodeSource, and the result is written to a temporary file path.
                var imageTmpFilePath = BarCodeServices.GetBarcodeImagePath(BarCodeServices.EncodeString(Value, Width, Height, SelectedFormat));

                // The flag raised in PreDrag is cleared and a left click is simulated before the
                // image is inserted with the property name, height, width and format.
                _applicationObject.CurrentDocumentInfo().DragDropFlag = false;

                SendInputSimulator.MouseLeftClick();

                BarCodeServices.AddBarCodeImage(imageTmpFilePath, SelectedProperty, Height, Width, SelectedFormat);

                // The temporary file is removed only after AddBarCodeImage returns.
                File.Delete(imageTmpFilePath);
            }
            catch (System.Exception err)
            {
                // Any failure in these steps is shown in a message dialog instead of propagating
                // out of the drag.
                OfficeDialog.ShowMessage(err.Message);
            }
        }
        #endregion
    }
}
