/*
 * Holds a person's contact and identity fields as bindable string properties, each raising
 * PropertyChanged only when its value actually changes. Every property carries the ChangeWatch
 * attribute, whose type EditorWindowModel passes to HasChanges when deciding whether there is
 * anything to save. The profile hyperlink command forwards to the OnEditProfileHyperlinkClicked
 * delegate, which the editor window model assigns after loading data.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using WelralinFndWPF.Infrastructure;
using ObveMex.Helpers.Reflection;

namespace ObveMex.ViewModels
{
	public class PersonalInfoViewModel : ViewModelBase
	{
		private string _persName;
		private string _persEmpNo;
		private string _persIdentity;
		private string _persOracleUser;
		private string _persDefaultCompanyName;
		private string _persDefaultPhone;
		private string _persDefaultEmail;
		private string _persDefaultMobile;
		private string _persDefaultFax;
		private string _persHomeAddress;

		/// <summary>
		/// Assigned by EditorWindowModel.InitializeDataAsync; until then the hyperlink command
		/// invokes nothing.
		/// </summary>
		public Action OnEditProfileHyperlinkClicked;

		/// <summary>
		/// Marked with ChangeWatch, the attribute type EditorWindowModel passes to HasChanges;
		/// every property in this class follows the same pattern.
		/// </summary>
		[ChangeWatcher.ChangeWatch]
        public string PersName
        {
            get { return _persName; }
            set
            {
                // String == compares by value, so assigning an equal string, or null over null,
                // raises no event; the same guard repeats in each setter.
                if (value == _persName)
                    return;
                _persName = value;
                RaisePropertyChanged(() => PersName);
            }
        }

		[ChangeWatcher.ChangeWatch]
        public string PersEmpNo
        {
            get { return _persEmpNo; }
            set
            {
                if (value == _persEmpNo)
                    return;
                _persEmpNo = value;
                RaisePropertyChanged(() => PersEmpNo);
            }
        }

		[ChangeWatcher.ChangeWatch]
        public string PersIdentity
        {
            get { return _persIdentity; }
            set
            {
                if (value == _persIdentity)
                    return;
                _persIdentity = value;
                RaisePropertyChanged(() => PersIdentity);
            }
        }

		/// <summary>
		/// The key the editor window uses to load and save the media item and to build the profile
		/// URL; an empty value makes the hyperlink and saving return early.
		/// </summary>
		[ChangeWatcher.ChangeWatch]
        public string PersOracleUser
        {
            get { return _persOracleUser; }
            set
            {
                if (value == _persOracleUser)
                    return;
                _persOracleUser = value;
                RaisePropertyChanged(() => PersOracleUser);
            }
        }

		[ChangeWatcher.ChangeWatch]
        public string PersDefaultCompanyName
        {
            get { return _persDefaultCompanyName; }
            set
            {
                if (value == _persDefaultCompanyName)
                    return;
                _persDefaultCompanyName = value;
                RaisePropertyChanged(() => PersDefaultCompanyName);
            }
        }

		[ChangeWatcher.ChangeWatch]
        public string PersDefaultPhone
        {
            get { return _persDefaultPhone; }
            set
            {
                if (value == _persDefaultPhone)
                    return;
                _persDefaultPhone = value;
                RaisePropertyChanged(() => PersDefaultPhone);
            }
        }

		[ChangeWatcher.ChangeWatch]
		public string PersDefaultMobile
		{
			get { return _persDefaultMobile; }
			set
			{
				if (value == _persDefaultMobile)
					return;
				_persDefaultMobile = value;
				RaisePropertyChanged(() => PersDefaultMobile);
			}
		}

		[ChangeWatcher.ChangeWatch]
        public string PersDefaultFax
        {
            get { return _persDefaultFax; }
            set
            {
                if (value == _persDefaultFax)
                    return;
                _persDefaultFax = value;
                RaisePropertyChanged(() => PersDefaultFax);
            }
        }

		[ChangeWatcher.ChangeWatch]
		public string PersHomeAddress
		{
			get { return _persHomeAddress; }
			set
			{
				if (value == _persHomeAddress)
					return;
				_persHomeAddress = value;
				RaisePropertyChanged(() => PersHomeAddress);
			}
		}

		[ChangeWatcher.ChangeWatch]
        public string PersDefaultEmail
        {
            get { return _persDefaultEmail; }
            set
            {
                if (value == _persDefaultEmail)
                    return;
                _persDefaultEmail = value;
                RaisePropertyChanged(() => PersDefaultEmail);
            }
        }

		/// <summary>
		///     EditProfileHyperlinkClickedCommand Command
		/// </summary>
		public ICommand EditProfileHyperlinkClickedCommand
		{
			// A new RelayCommand is built on each read and bound to the private forwarder, so the
			// delegate is looked up when the command executes rather than when it was created.
			get { return new RelayCommand(_onEditProfileHyperlinkClicked); }
		}

		private void _onEditProfileHyperlinkClicked()
		{
			OnEditProfileHyperlinkClicked?.Invoke();
		}

		/// <summary>
		/// Does nothing; every field stays null until the data load fills it.
		/// </summary>
		public PersonalInfoViewModel()
        {
            
        }
	}
}
