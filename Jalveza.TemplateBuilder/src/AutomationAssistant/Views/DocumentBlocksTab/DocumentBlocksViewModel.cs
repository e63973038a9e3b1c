/*
 * View model for the building-blocks tab, which holds one root suite whose Blocks list mirrors
 * Context.DocumentBlocks. The create, edit and delete commands open a CustomQueryDialog or a
 * confirmation prompt, update both the context list and the tree, and then call
 * DocumentBlocksServices.WriteBlocksIntoDocument to store the whole list. Context is assigned only
 * when a LoadTaskPaneContextMessage arrives. Instances must therefore come from Create, which
 * registers the message handlers, before the commands can reach a context. Every command and
 * handler works on DocumentBlocksSuite[0], the suite added in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static WelralinFndWPF.Controls.WelralinDialog;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using WelralinFndWPF.Notifications;
using JaltaRix;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.DocumentBlocks;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model.DocumentBlocks;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services;
using Jalveza.TemplateBuilder.GUI.CustomQueryDialog;
using Jalveza.TemplateBuilder.Properties;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.DocumentBlocksTab
{
    public class DocumentBlocksViewModel : ViewModelBase
    {
        /// <summary>
        /// Messenger supplied by Create, used only to register this instance for the messages that
        /// set the context and reload, clear or collapse the blocks.
        /// </summary>
        private readonly Messenger _messagesService;
        
        private Visibility _areAdminCommandsVisible;
        private ICommand _createBlockCommand;
        private ICommand _deleteBlockCommand;
        private ObservableCollection<DocumentBlocksSuite> _documentBlocksSuite;

        /// <summary>
        /// Kept from construction and passed to ReloadBuildingBlocks on every reload message.
        /// </summary>
        private bool _licenseAvailable;
        private ICommand _editBlockCommand;
        private bool _isExpanded = true;
        private ICommand _openInWebCommand;
        /// <summary>
        /// Taken from the global instance when the view model is built; the delete command asks it
        /// for the current document.
        /// </summary>
        private readonly JaltaRix.ApplicationAPI.IApplicationApi _applicationObject = JaltaRix.Globals.Instance.ApplicationApi;

        /// <summary>
        /// Private so that callers go through Create, which also registers for messages.
        /// </summary>
        private DocumentBlocksViewModel(Messenger messenger, bool licenseAvailable)
        {
            _messagesService = messenger;
            _licenseAvailable = licenseAvailable;

            DocumentBlocksSuite = new ObservableCollection<DocumentBlocksSuite>();
            // The single root suite, titled from resources; all later code addresses it as index
            // 0.
            DocumentBlocksSuite suite = DocumentBlockBase.Create<DocumentBlocksSuite>(Properties.Resources.nodeDocuments_Text);
            DocumentBlocksSuite.Add(suite);

            // The admin commands are shown only when the configuration contains that menu item; a
            // null configuration list leaves them collapsed.
            var areAdminCommandsVisible = JaltaRix.Globals.Instance.ConfigObjects != null && JaltaRix.Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_INFORMATION_MERGER_menuBuildingBlocks");
            AreAdminCommandsVisible = areAdminCommandsVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private AutomationAssistantContext Context { get; set; }
        private Notification Notification { get; set; }

        public ObservableCollection<DocumentBlocksSuite> DocumentBlocksSuite
        {
            get => _documentBlocksSuite;
            set
            {
                if (_documentBlocksSuite == value) return;
                _documentBlocksSuite = value;
                RaisePropertyChanged(() => DocumentBlocksSuite);
            }
        }

        /// <summary>
        /// Each command is built on first access and then cached in its field, so bindings get the
        /// same instance.
        /// </summary>
        public ICommand CreateBlockCommand => _createBlockCommand ?? (_createBlockCommand = new RelayCommand(OnCreateBlockCommand));
        public ICommand EditBlockCommand => _editBlockCommand ?? (_editBlockCommand = new RelayCommand(OnEditBlockCommand));

        public ICommand DeleteBlockCommand => _deleteBlockCommand ?? (_deleteBlockCommand = new RelayCommand(OnDeleteBlockCommand));
        public ICommand OpenInWebCommand => _openInWebCommand ?? (_openInWebCommand = new RelayCommand(OnOpenInWebCommand));

        private void OnOpenInWebCommand()
        {
            
        }

        public Visibility AreAdminCommandsVisible
        {
            get => _areAdminCommandsVisible;
            set
            {
                if (_areAdminCommandsVisible == value) return;
                _areAdminCommandsVisible = value;
                RaisePropertyChanged(() => AreAdminCommandsVisible);
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
            }
        }

        /// <summary>
        /// Construction and message registration happen together here, so a view model is never
        /// handed out without its handlers.
        /// </summary>
        internal static DocumentBlocksViewModel Create(Messenger messenger, bool licenseAvailable)
        {
            var viewModel = new DocumentBlocksViewModel(messenger, licenseAvailable);
            viewModel.RegisterForMessages();
            return viewModel;
        }

        private void OnCreateBlockCommand()
        {
            try
            {
                var block = new DocumentBlock();
                // The titles of the existing blocks go to the dialog's view model together with
                // the new, empty DocumentBlock.
                var currentBlocks = DocumentBlocksSuite[0].Blocks.Select(bl => bl.Title).ToList();
                var customQueryVm = new CustomQueryVm(block, currentBlocks);
                var customQueryDialog = new CustomQueryDialog.CustomQueryDialog(customQueryVm);
                var result = customQueryDialog.ShowDialog();
                // ShowDialog returns a nullable bool, so both false and null count as cancel and
                // nothing is added.
                if (result != true) return;

                // The new block goes into the context first, because WriteBlocksIntoDocument below
                // writes from Context.
                Context.DocumentBlocks.Add(block);

                var nblock = Block.Create(block);

                // Every block node carries one EmptyDocument entry as its child. Edit, clear and
                // load follow the same pattern.
                nblock.Documents.Add(EmptyDocument.Get());
                DocumentBlocksSuite[0].Blocks.Add(nblock);
                DocumentBlocksServices.WriteBlocksIntoDocument(Context);
            }
            catch (Exception e)
            {
                OfficeDialog.ShowMessage("Creation of the building block has failed: \n" + e.Message, null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error);
            }
        }

        private void OnEditBlockCommand()
        {
            try
            {
                // The command acts on the first block whose IsSelected is true; with no selection
                // it does nothing.
                var block = DocumentBlocksSuite[0].Blocks.FirstOrDefault(b => b.IsSelected);
                if (block == null) return;

                var nblock = block.DocumentBlock;
                var currentBlocks = DocumentBlocksSuite[0].Blocks.Select(bl => bl.Title).ToList();
                // The dialog receives the block's own DocumentBlock, so the edits land on that
                // object and BlockName is read back from it afterwards.
                var customQueryVm = new CustomQueryVm(nblock,currentBlocks);
                var customQueryDialog = new CustomQueryDialog.CustomQueryDialog(customQueryVm);
                var result = customQueryDialog.ShowDialog();
                if (result != true)
                    return;

                block.Title = nblock.BlockName;
                // After an edit the node is collapsed and its children reset to the single
                // placeholder, matching a freshly created block.
                block.IsExpanded = false;

                block.Documents.Clear();
                block.Documents.Add(EmptyDocument.Get());
                DocumentBlocksServices.WriteBlocksIntoDocument(Context);
            }
            catch (Exception e)
            {
                OfficeDialog.ShowMessage("Editing of the building block has failed: \n" + e.Message, null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error);
            }
        }

        private void OnDeleteBlockCommand()
        {
            try
            {
                var block = DocumentBlocksSuite[0].Blocks.FirstOrDefault(b => b.IsSelected);
                if (block == null) return;
                var doc = block.DocumentBlock;
                if (doc == null) return;

                // Deletion needs a Word document; if the current document is anything else, the
                // command returns without removing anything.
                if(!(_applicationObject.CurrentDocument() is Microsoft.Office.Interop.Word.Document currentDocument)) return;

                // Looks for a content control with the building-block tag whose title equals the
                // block name. Confirmation is asked only when the block is in use in the document;
                // unused blocks are deleted without a prompt.
                var exists = currentDocument.ContentControls.Cast<Microsoft.Office.Interop.Word.ContentControl>().Any(cc => cc.Tag == "ADDOBUILDINGBLOCK" && cc.Title == doc.BlockName);
                if (exists)
                {
                    var answer = OfficeDialog.ShowMessage(Resources.msgWarningDeleteDocumentBlock, null, MessageBoxButton.YesNo, null, null, MessageBoxIcon.Question);
                    if (answer != MessageBoxResult.Yes) return;
                }
                
                // Removed from both the context and the tree before the list is written back, so
                // the two stay in step.
                Context.DocumentBlocks.Remove(doc);
                DocumentBlocksSuite[0].Blocks.Remove(block);
                DocumentBlocksServices.WriteBlocksIntoDocument(Context);
            }
            catch (Exception e)
            {
                OfficeDialog.ShowMessage("Deleting of the building block has failed: \n" + e.Message, null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error);
            }
        }

        private void RegisterForMessages()
        {
            // Each lambda or handler runs whenever the matching message is sent; collapsing on
            // PanelIsHiddenMessage only changes IsExpanded.
            _messagesService.Register<GlobalObjectsInitializedMessage>(this, m => Notification = m.Notification);
            _messagesService.Register<LoadTaskPaneContextMessage>(this, OnLoadContext);
            _messagesService.Register<ClearBuildingBlocksMessage>(this, OnClearBuildingBlocks);
            _messagesService.Register<ReloadBuildingBlocksMessage>(this, OnReloadBuildingBlocks);
            _messagesService.Register<PanelIsHiddenMessage>(this, m => IsExpanded = false);
        }

        /// <summary>
        /// The handler is async void, so the awaited call is wrapped in try/catch to keep its
        /// exceptions out of the message dispatch.
        /// </summary>
        private async void OnReloadBuildingBlocks(ReloadBuildingBlocksMessage msg)
        {
            try
            {
                await DocumentBlocksServices.ReloadBuildingBlocks(Context, _licenseAvailable);
            }
            catch (Exception e)
            {
                OfficeDialog.ShowMessage(e.Message);
            }
        }

        /// <summary>
        /// The services clear their data first; then every tree node is collapsed and reduced to
        /// one placeholder child, while the block list itself is kept.
        /// </summary>
        private void OnClearBuildingBlocks(ClearBuildingBlocksMessage msg)
        {
            try
            {
                DocumentBlocksServices.ClearBuildingBlocks();
                if (DocumentBlocksSuite[0].Blocks.Count == 0) return;
                foreach (var block in DocumentBlocksSuite[0].Blocks)
                {
                    block.IsExpanded = false;
                    block.Documents.Clear();
                    block.Documents.Add(EmptyDocument.Get());
                }
            }
            catch (Exception e)
            {
                OfficeDialog.ShowMessage(e.Message);
            }
        }
        
        private void OnLoadContext(LoadTaskPaneContextMessage msg)
        {
            // The context is looked up by the message's document id; if none is found, the
            // previous context and tree stay as they are.
            var context = TaskPaneContextService<AutomationAssistantContext>.GetContext(msg.DocumentId);
            if (context == null) return;

            Context = context;

            // The tree shows the blocks of the loaded context only.
            DocumentBlocksSuite[0].Blocks.Clear();
            // Block.Create may return null for some entries, and those are skipped. For example,
            // three context blocks with one null result give two tree nodes.
            foreach (var newBlock in Context.DocumentBlocks.Select(Block.Create).Where(b => b != null))
            {
                newBlock.Documents.Add(EmptyDocument.Get());
                DocumentBlocksSuite[0].Blocks.Add(newBlock);
            }
        }
    }
}
