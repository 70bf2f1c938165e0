/*
 * Serializable value holders that pass property values between bindings and raise Changed when
 * they publish a change. PropertyValue<T> adds a typed Value. PropertyValueAdapter<T> groups the
 * delegates that convert between T and PropertyValue and blend two T values. Binding states call
 * it for each capture, write and interpolation step.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BelraLix
{
	/// <summary>
	/// Unitless property transfer point, read and written through a
	/// PropertyValueAdapter.
	/// </summary>
	[Serializable]
	[StateSource]
	public abstract class PropertyValue : IStateChangeSource
	{
		/// <summary>
		/// NonSerialized on the backing field keeps subscribers out of the serialized data.
		/// </summary>
		[field: NonSerialized]
		public event StateChangedHandler Changed;

		protected void PublishStateChange(StateMember member)
		{
			// Reported as a Value change, with -1 in both numeric fields of the StateChange.
			var change = new StateChange(member, StateChangeKind.Value, -1, -1);
			PublishStateChange(this, in change);
		}

		protected void PublishStateChange(IStateChangeSource source, in StateChange change)
			=> Changed?.Invoke(source, in change);
	}

	[Serializable]
	public abstract class PropertyValue<T> : PropertyValue
	{
		public abstract T Value { get; set; }
	}

	public sealed class PropertyValueAdapter<T> : IPropertyValueAdapter
	{
		public Type ValueType => typeof(T);
		public IPropertyValueAdapter Underlying { get; }
		public Func<PropertyValue, T> Read { get; }
		public Func<T, PropertyValue> Write { get; }
		public Func<T, T, float, T> Lerp { get; }
		/// <summary>
		/// Runs Write on default(T) on each read of this property.
		/// </summary>
		public PropertyValue DefaultValue => Write(default);

		public PropertyValueAdapter(
			Func<PropertyValue, T> read,
			Func<T, PropertyValue> write,
			Func<T, T, float, T> lerp,
			IPropertyValueAdapter underlying = null)
		{
			Read = read ?? throw new ArgumentNullException(nameof(read));
			Write = write ?? throw new ArgumentNullException(nameof(write));
			Lerp = lerp ?? throw new ArgumentNullException(nameof(lerp));
			// Optional, and may stay null.
			Underlying = underlying;
		}
	}
}
