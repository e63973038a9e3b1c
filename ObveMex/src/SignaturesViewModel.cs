/*
 * Wraps a signature pad control for the signature tab. It holds the pad, exposes it to WPF through
 * a WindowsFormsHost, and carries the name, employee number and signature string shown beside it.
 * Setting SignatureString to a non-empty value goes through the class's own PropertyChanged
 * handler into OnNewSignatureString, which configures the pad and loads the string into it. The
 * commands start capture after checking that the pad software is installed and the tablet
 * connected, clear the pad, and save the pad's signature string to a file or load it from one. A
 * missing installation can launch an installer shipped beside the assembly.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using WelralinFndWPF.Infrastructure;
using ObveMex.Properties;
using ObveMex.SigPlus;
using Microsoft.Win32;
using Welralin.Fnd.Base;

namespace ObveMex.ViewModels
{
	public class SignaturesViewModel : ViewModelBase
	{
		private string _name;
		private string _employeeNo;
		private string _signatureString;
		private bool _captureStarted;

		/// <summary>
		///     The SigPlusNet control
		/// </summary>
		public WelralinSigPlus SigPlusControl1 { get; set; } = new WelralinSigPlus();

		public SignaturesViewModel()
		{
			SigPlusControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			// The pad's capture-state event keeps CaptureStarted in step with the device,
			// alongside the direct assignments in the commands.
			SigPlusControl1.CaptureStateChanged += sigPlusControl1_CaptureStateChanged;
			
			// Subscribing to its own PropertyChanged routes every SignatureString change into the
			// pad.
			PropertyChanged += SignaturesModel_PropertyChanged;
		}

		public bool CaptureStarted
		{
			get { return _captureStarted; }
			set
			{
				if (value == _captureStarted) return;
				_captureStarted = value;
				RaisePropertyChanged(() => CaptureStarted);
			}
		}

		public string Name
		{
			get { return _name; }
			set
			{
				if (value == _name)
					return;
				_name = value;
				RaisePropertyChanged(() => Name);
			}
		}

		public string EmployeeNo
		{
			get { return _employeeNo; }
			set
			{
				if (value == _employeeNo)
					return;
				_employeeNo = value;
				RaisePropertyChanged(() => EmployeeNo);
			}
		}

		public string SignatureString
		{
			get { return _signatureString; }
			set
			{
				if (value == _signatureString)
					return;
				_signatureString = value;
				RaisePropertyChanged(() => SignatureString);
			}
		}

		/// <summary>
		/// Each read builds a new WindowsFormsHost around the same control; OnNewSignatureString
		/// raises the change for this property, so a binding reads it again after a new signature
		/// is loaded.
		/// </summary>
		public WindowsFormsHost SigPlusControlHost => new WindowsFormsHost {Child = SigPlusControl1};

		#region Command Properties

		/// <summary>
		///     StartSignatureCapture Command
		/// </summary>
		public ICommand StartSignatureCaptureCommand
		{
			get { return new RelayCommand(StartSignatureCapture); }
		}

		/// <summary>
		///     Clear the sigPlusControl1
		/// </summary>
		public ICommand ClearSignatureCommand
		{
			get { return new RelayCommand(ClearSignature); }
		}

		public ICommand SaveSignatureCommand
		{
			get { return new RelayCommand(SaveSignature); }
		}

		public ICommand OpenSignatureCommand
		{
			get { return new RelayCommand(OpenSignature); }
		}

		#endregion

		#region Event Methods

		private void sigPlusControl1_CaptureStateChanged(bool isCapturing)
		{
			CaptureStarted = isCapturing;
		}

		/// <summary>
		/// Only non-empty strings reach OnNewSignatureString, so setting null or empty leaves the
		/// pad's current content untouched.
		/// </summary>
		private void SignaturesModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(SignatureString))
			{
				if (!string.IsNullOrEmpty(SignatureString))
					OnNewSignatureString();
			}
		}

		#endregion

        #region Signature Methods
        /// <summary>
        /// Runs the same configuration sequence as OpenSignature before SetSigString. A failure
        /// while setting the string is only logged, and the host change notice is raised either
        /// way.
        /// </summary>
        private void OnNewSignatureString()
		{
			if (string.IsNullOrEmpty(SignatureString))
				return;
			CaptureStarted = false;
			SigPlusControl1.SetSigCompressionMode(1);
			SigPlusControl1.SetEncryptionMode(0);
			SigPlusControl1.AutoKeyStart();
			SigPlusControl1.SetSigSettings();
			SigPlusControl1.AutoKeyFinish();
			SigPlusControl1.SetEncryptionMode(2);
			try
			{
				SigPlusControl1.SetSigString(SignatureString);
				SigPlusControl1.HasNoSignature = false;
			}
			catch (Exception ex)
			{
				WelralinDebug.Instance.WriteLine("An exception occurred when setting the SigPlusControl1's signature string\r\n" + ex, WELRALINTraceStatus.Exception);
			}
			RaisePropertyChanged(() => SigPlusControlHost);
		}

		//set the signature to the signature to show everywhere
		public void SetSignatureString(string signatureString)
		{
			this.SignatureString = signatureString;
		}

		#endregion

		#region Signature Control Methods

		/// <summary>
		/// Throws on a null pad, offers the installer when GetIsInstalled is false, and starts
		/// capture only when TabletConnectQuery reports a connected tablet.
		/// </summary>
		private void StartSignatureCapture()
		{
			if (SigPlusControl1 == null)
				throw new ArgumentNullException("SigPlusControl1 cannot be null");

			if (!SigPlusControl1.GetIsInstalled())
			{
				var installResult = MessageBox.Show(Resources.signaturePadNotInstalled, Resources.signatureManagement, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
				if (installResult == MessageBoxResult.Yes)
					InstallTopazDriver();
				return;
			}

			if (SigPlusControl1.TabletConnectQuery())
			{
				SigPlusControl1.StartCapture();
				CaptureStarted = true;
			}
			else
				MessageBox.Show(Resources.signaturePadDisconneced, Resources.signatureManagement, MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		/// <summary>
		/// Looks for sigplussilentui.exe in the folder of the executing assembly and starts it with
		/// one argument: the text of sigplus.txt if that file exists, otherwise a fixed default.
		/// Errors are logged, not shown.
		/// </summary>
		private void InstallTopazDriver()
		{
			try
			{
				var installTopaz = new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "sigplussilentui.exe"));
				if (installTopaz.Exists)
				{
					// sigplus.txt is a relative path, so it resolves against the process's current
					// directory, not the assembly folder used to find the installer.
					var telberaDriver = @"EA";
					if (File.Exists("sigplus.txt"))
						telberaDriver = File.ReadAllText("sigplus.txt");
					
					Process.Start(installTopaz.FullName, telberaDriver);
				}
				else
					MessageBox.Show(Resources.topazInstallationNotFound, Resources.signatureManagement, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			catch (Exception ex)
			{
				WelralinDebug.Instance.WriteLine("Failed to start topaz installation.\r\n" + ex, WELRALINTraceStatus.Exception);
			}
		}

		/// <summary>
		///     Clear the signature control
		/// </summary>
		private void ClearSignature()
		{
			if (SigPlusControl1 == null)
			{
				throw new ArgumentNullException("SigPlusControl1 cannot be null");
			}
			SigPlusControl1.Clear();
		}

		/// <summary>
		///     Save the signature in sigPlusControl1 to disk
		/// </summary>
		private void SaveSignature()
		{
			if (SigPlusControl1 == null)
			{
				throw new ArgumentNullException("SigPlusControl1 cannot be null");
			}
			// CaptureStarted is cleared before the dialog opens, and a cancelled dialog writes
			// nothing.
			CaptureStarted = false;
			var saveFileDialog = new SaveFileDialog
			{
				DefaultExt = @"asi",
				AddExtension = true,
				Filter = @"Telbera Signature files (*.asi)|*.asi"
			};
			var result = saveFileDialog.ShowDialog();
			if (!result.HasValue || !result.Value)
				return;
			// The whole signature string is written as text with no line break, which
			// OpenSignature reads back with a single ReadLine.
			var strSig = SigPlusControl1.GetSignatureString();
			var file = new FileInfo(saveFileDialog.FileName);
			using (var streamWriter = file.CreateText())
			{
				streamWriter.Write(strSig);
				streamWriter.Close();
			}
		}

		/// <summary>
		///     Open a saved signature
		/// </summary>
		private void OpenSignature()
		{
			if (SigPlusControl1 == null)
				throw new ArgumentNullException("SigPlusControl1 cannot be null");

			// Capture is stopped before any file is chosen, so it stays stopped even if the dialog
			// is cancelled.
			SigPlusControl1.StopCapture();

			var openFileDialog = new OpenFileDialog
			{
				Filter = @"Telbera Signature files (*.asi)|*.asi",
				AddExtension = true
			};
			var result = openFileDialog.ShowDialog();
			if (!result.HasValue || !result.Value)
				return;
			var fileName = openFileDialog.FileName;
			string strSig;
			// Only the first line of the file is read; a missing file, an empty file or an empty
			// first line returns without changing the pad.
			if (File.Exists(fileName))
			{
				using (var reader = new StreamReader(fileName))
				{
					//Read
					strSig = reader.ReadLine();
					reader.Close();
				}
			}
			else
				return;

			if (string.IsNullOrEmpty(strSig))
				return;

			// Same setup sequence as OnNewSignatureString, after which the string is loaded
			// directly and HasNoSignature is set false.
			SigPlusControl1.SetSigCompressionMode(1);
			SigPlusControl1.SetEncryptionMode(0);
			SigPlusControl1.AutoKeyStart();
			SigPlusControl1.SetSigSettings();
			SigPlusControl1.AutoKeyFinish();
			SigPlusControl1.SetEncryptionMode(2);
			SigPlusControl1.SetSigString(strSig);
			SigPlusControl1.HasNoSignature = false;
		}

        #endregion
    }
}
