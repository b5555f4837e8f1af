/*
 * Base for bindable objects: OnPropertyChanged takes the calling property's name by default.
 * SetField uses it so that a setter raises PropertyChanged only on an actual change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CS.BusinessLayer
{
	[DataContract, XmlRoot]
	public class NotifyPropertyChanged : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Stores the value and notifies; false when the value is unchanged.
		/// </summary>
		protected virtual bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			// Uses the type's default comparer, which means reference equality for classes without
			// their own Equals.
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}
	}
}
