/*
 * Options page that shows version text, built once on first Initialize from the registry setup
 * version followed by the global versions string.
 */
using Welralin.Fnd.Library;
using JaltaRix;

namespace Selrador.OfficeAutomationCore.GUI
{
    public class VersionInfoViewModel : OptionsPageViewModel
    {
        string _versions;
        public override string Name
        {
            get { 
                return Properties.Resources.versioninfo; 
            }
        }

        public string Versions
        {
            get { return _versions; }
        }


        public override void Initialize()
        {
            // Later calls keep the text composed the first time.
            if (IsInitialized)
                return;
            IsInitialized = true;
            _versions = ComposeVersion();
        }

        public override void Save()
        {
            if (IsInitialized)
            {
                bool dummy = IsUpdated;                
            }
        }

        private string ComposeVersion()
        {
            // When the registry value is absent, "Unknown" is shown.
            string setupVersion = WelralinRegistry.ReadLocalMachine("Configuration", "SetupVersion", "Unknown", false, false);
            string Version = string.Format("Assembly version {0}", setupVersion);
            // The global text is appended directly, with no separator added.
            return Version + Globals.AGlobal.Versions;
        }
    }
}
