using System;
using System.Runtime.CompilerServices;
using BelraLix;

namespace BelraLix
{
	/// <summary>
	/// Marks a type as a source of named properties.
	/// </summary>
	[AttributeUsage(
		AttributeTargets.Class |
		AttributeTargets.Struct,
		Inherited = false)]
	public sealed class PropertySourceAttribute : Attribute
	{
	}

	/// <summary>
	/// Immutable read route to a named property.
	/// </summary>
	public sealed class PropertyReader<TOwner, TValue>
		: IPropertyReader<TOwner, TValue>
    {
        private readonly Func<TOwner, TValue> getter;

        public string Name
        {
            get;
        }

        /// <summary>
        /// Same text as Name.
        /// </summary>
        public string PropertyName =>
            Name;

        public Type OwnerType =>
            typeof( TOwner );

        public Type ValueType =>
            typeof( TValue );

        public PropertyReader(
            string name,
            Func<TOwner, TValue> getter )
        {
            // A null name or getter fails at construction, not on first read.
            Name = name ??
                throw new ArgumentNullException(
                    nameof( name
                    )
                );

            this.getter =
                getter ??
                throw new ArgumentNullException(
                    nameof( getter
                    )
                );
        }

        /// <summary>
        /// Reads the value without creating a boxed value wrapper.
        /// </summary>
        public TValue Get(
            TOwner owner
        )
        {
            // Typed path with no cast or boxing.
            return getter(
                owner
            );
        }

		/// <summary>
		/// Untyped path: a wrong owner type throws InvalidCastException, and a value-typed result
		/// is boxed.
		/// </summary>
		public object ReadObject(object owner)
			=> getter((TOwner)owner);
    }

}
