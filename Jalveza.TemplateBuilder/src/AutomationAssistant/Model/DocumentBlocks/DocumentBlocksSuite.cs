/*
 * Tree item that groups Block items under one suite node. The constructor fills Blocks with a
 * DispatcherFriendlyObservableCollection, and the setter raises a change notification only when a
 * different collection is assigned. The debugger steps over the type and its constructor.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using WelralinFndWPF.Threading;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model.DocumentBlocks
{
    [DebuggerStepThrough]
    public class DocumentBlocksSuite : DocumentBlockBase
    {
        private ObservableCollection<Block> _blocks;

        [DebuggerStepThrough]
        public DocumentBlocksSuite()
        {
            Blocks = new DispatcherFriendlyObservableCollection<Block>();
        }

        public ObservableCollection<Block> Blocks
        {
            get { return _blocks; }
            set
            {
                if (_blocks == value) return;
                _blocks = value;
                RaisePropertyChanged(() => Blocks);
            }
        }
    }
}
