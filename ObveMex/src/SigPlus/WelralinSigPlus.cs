using System;
using JaltaRix;
using Topaz;

namespace ObveMex.SigPlus
{
    /// <summary>
    /// The editor's signature pad: the Topaz control (which answers whether its driver is installed and the pad
    /// connected) with the capture state and change flag the editor's models read.
    /// </summary>
    public class WelralinSigPlus : SigPlusNET
    {
        private string _captured = string.Empty;

        public event Action<bool> CaptureStateChanged;

        public bool HasNoSignature { get; set; } = true;

        /// <summary>True once the string on the pad differs from the one last loaded.</summary>
        public bool SignatureChanged => GetSigString() != _captured;

        /// <summary>The pad key that signing decodes stored signatures with (SignatureManager.CreateSignatureImage).</summary>
        public void SetSigSettings() => this.SetSigSettings(SignatureManager.EncryptionKey);

        public new void SetSigString(string sig)
        {
            base.SetSigString(sig);
            _captured = GetSigString();
        }

        public string GetSignatureString() => GetSigString();

        public void StartCapture()
        {
            SetTabletState(1);
            CaptureStateChanged?.Invoke(true);
        }

        public void StopCapture()
        {
            SetTabletState(0);
            CaptureStateChanged?.Invoke(false);
        }

        public void Clear()
        {
            ClearTablet();
            HasNoSignature = true;
        }
    }
}
