using System;

namespace BelraLix
{
	/// <summary>
	/// Marks a per-slot parameter field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ParameterAttribute : Attribute
	{
		public string Parser { get; set; }
		public string Operations { get; set; }
		/// <summary>
		/// Defaults to true, so a marked field counts as a descriptor unless the attribute sets
		/// this to false.
		/// </summary>
		public bool Descriptor { get; set; } = true;
		public string Invalidate { get; set; }
	}

	/// <summary>
	/// Marks a parameter with no slot concept behind it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SlotlessParameterAttribute : Attribute
	{
		/// <summary>
		/// Carries no Descriptor flag, unlike ParameterAttribute.
		/// </summary>
		public string Parser { get; set; }
		public string Operations { get; set; }
		public string Invalidate { get; set; }
	}

	/// <summary>
	/// Marks a class as a parameter provider.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class GenerateParametersAttribute : Attribute { }

	/// <summary>
	/// Marks a field exposing child parameter instances of a different container type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ParameterContainerAttribute : Attribute
	{
		public string Invalidate { get; set; }
	}

	/// <summary>
	/// Declares the physical units of a parameter field or union member.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class UnitAttribute : Attribute
	{
		public string Units { get; }

		/// <summary>
		/// The units text is stored as given; nothing here parses or checks it.
		/// </summary>
		public UnitAttribute(string units)
		{
			Units = units;
		}
	}

	/// <summary>
	/// Declares that the values of a member are picked from a named palette; the Key names the
	/// palette.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class OptionsAttribute : Attribute
	{
		public string Key { get; }

		/// <summary>
		/// The key is stored unchecked; a null or empty key is accepted here.
		/// </summary>
		public OptionsAttribute(string key)
		{
			Key = key;
		}
	}

	/// <summary>
	/// Declares a discriminated union on a plain (non-parameter) string field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class VariantAttribute : Attribute
	{
		/// <summary>
		/// The declared union, as source text.
		/// </summary>
		public string Spec { get; }

		/// <summary>
		/// How the union finds the variant.
		/// </summary>
		public string Discriminator { get; set; }

		/// <summary>
		/// Spec is stored as given; Discriminator stays null unless set separately.
		/// </summary>
		public VariantAttribute(string spec)
		{
			Spec = spec;
		}
	}

	/// <summary>
	/// Declares an essential slot-hierarchy node: a slot path that must resolve to a live
	/// layout node.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class EssentialAttribute : Attribute { }
}
