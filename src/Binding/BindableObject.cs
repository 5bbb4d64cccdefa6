/*
 * Gives derived objects change notification: the constructor fills each non-public
 * BindableHolder<T> field by reflection with a holder whose Value setter raises PropertyChanged
 * under the field's name.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Zalsatec.Binding.Object
{
	/// <summary>
	/// Creates each BindableHolder field of the object it builds: a set of lastUse raises LastUse.
	/// </summary>
	public abstract class BindableObject : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected BindableObject()
		{
			// Scans the runtime type after derived field initializers have already run, so any
			// holder they assign is replaced here.
			foreach(FieldInfo field in this.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
			{
				if(field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(BindableHolder<>))
				{
					// A field named count is reported as Count.
					PropertyChangedEventArgs args = new PropertyChangedEventArgs(char.ToUpperInvariant(field.Name[0]) + field.Name.Substring(1));
					Action changed = () => this.PropertyChanged?.Invoke(this, args);
					field.SetValue(this, Activator.CreateInstance(field.FieldType, changed));
				}
			}
		}
	}

	public sealed class BindableHolder<T>
	{
		private readonly Action changed;
		private T value;

		public BindableHolder(Action changed)
		{
			this.changed = changed;
		}

		public T Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
				// Fires on every set, even when the new value equals the old one.
				this.changed();
			}
		}
	}
}
