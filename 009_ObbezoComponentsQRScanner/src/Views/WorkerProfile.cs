/*
 * Wraps a string dictionary of user data as a bindable profile: name and company are read from
 * fixed keys, a selection flag raises change notifications, and profiles are compared by their
 * "cod" entry.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SolviTro.Core.Extensions;

namespace Obbezo.Components.QRScanner.Views
{
	public class WorkerProfile : Obbezo.Infraestructure.ViewModels.NotifyPropertyChangedImpl
	{
        bool _isSelected;
		public Dictionary<string, string> UserData { get; }
		public string Name => UserData.TryGetValue("suj");
		/// <summary>
		/// Uses the "emp" entry, falling back to "cod" when "emp" gives null after
		/// NullIfEmptyOrWhitespace.
		/// </summary>
		public string Company => UserData.TryGetValue("emp").NullIfEmptyOrWhitespace() ?? UserData.TryGetValue("cod").NullIfEmptyOrWhitespace();
		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}

			set
			{
				// Setting the current value again raises no change notification.
				if (value != _isSelected)
				{
					_isSelected = value;
					OnPropertyChanged();
				}
			}
		}

		public WorkerProfile(Dictionary<string, string> userData)
		{
			UserData = userData ?? throw new ArgumentNullException(nameof(userData));
		}

		/// <summary>
		/// Compares the "cod" lookups by string value; a null profile never matches.
		/// </summary>
		public bool Matches(WorkerProfile otherProfile) => otherProfile != null && otherProfile.UserData.TryGetValue("cod") == UserData.TryGetValue("cod");

	}
}
