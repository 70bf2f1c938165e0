/*
 * Exposes the dropdown's serialized state and its inherited Unity properties as named accessor
 * tables, so outside code can read or write them by entry instead of by member. The state
 * interfaces return the accessor arrays from the StateAccess class in the state partial.
 * PropertyAccess wraps each property in a reader or accessor lambda and joins them with those
 * state accessors into one table. A nested list-access object lets a StateList read and replace
 * the options array, and it restores the previous array if applying the change throws.
 */
using System;
using System.CodeDom.Compiler;
using System.Threading;
using BelraLix;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelraLix
{
	public partial class UniTextDropdown
	{
		/// <summary>
		/// Both tables come from the StateAccess class in the state partial, and the Marked list
		/// there is set to StateAccessors.None.
		/// </summary>
		StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
		StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;

		/// <summary>
		/// Read-only values get a PropertyReader with only a getter. Writable values get a
		/// PropertyAccessor with a getter, a setter and a value adapter.
		/// </summary>
		public static class PropertyAccess
		{
			public static readonly PropertyReader<UniTextDropdown, DropdownEvent> OnValueChanged = new PropertyReader<UniTextDropdown, DropdownEvent>("OnValueChanged", owner => owner.OnValueChanged);
			public static readonly PropertyReader<UniTextDropdown, bool> IsExpanded = new PropertyReader<UniTextDropdown, bool>("IsExpanded", owner => owner.IsExpanded);
			public static readonly PropertyReader<UniTextDropdown, Navigation> navigation = new PropertyReader<UniTextDropdown, Navigation>("navigation", owner => owner.navigation);
			/// <summary>
			/// The enum adapter converts through an int cast in both directions, and hideFlags
			/// below works the same way.
			/// </summary>
			public static readonly PropertyAccessor<UniTextDropdown, Selectable.Transition> transition = new PropertyAccessor<UniTextDropdown, Selectable.Transition>("transition", owner => owner.transition, (owner, value) => owner.transition = value, PropertyValueAdapters.Enum<Selectable.Transition>(value => (int)value, value => (Selectable.Transition)(int)value));
			public static readonly PropertyReader<UniTextDropdown, ColorBlock> colors = new PropertyReader<UniTextDropdown, ColorBlock>("colors", owner => owner.colors);
			public static readonly PropertyReader<UniTextDropdown, SpriteState> spriteState = new PropertyReader<UniTextDropdown, SpriteState>("spriteState", owner => owner.spriteState);
			public static readonly PropertyReader<UniTextDropdown, AnimationTriggers> animationTriggers = new PropertyReader<UniTextDropdown, AnimationTriggers>("animationTriggers", owner => owner.animationTriggers);
			public static readonly PropertyAccessor<UniTextDropdown, Graphic> targetGraphic = new PropertyAccessor<UniTextDropdown, Graphic>("targetGraphic", owner => owner.targetGraphic, (owner, value) => owner.targetGraphic = value, PropertyValueAdapters.Get<Graphic>());
			public static readonly PropertyAccessor<UniTextDropdown, bool> interactable = new PropertyAccessor<UniTextDropdown, bool>("interactable", owner => owner.interactable, (owner, value) => owner.interactable = value, PropertyValueAdapters.Get<bool>());
			public static readonly PropertyAccessor<UniTextDropdown, Image> image = new PropertyAccessor<UniTextDropdown, Image>("image", owner => owner.image, (owner, value) => owner.image = value, PropertyValueAdapters.Get<Image>());
			public static readonly PropertyReader<UniTextDropdown, Animator> animator = new PropertyReader<UniTextDropdown, Animator>("animator", owner => owner.animator);
			public static readonly PropertyReader<UniTextDropdown, CancellationToken> destroyCancellationToken = new PropertyReader<UniTextDropdown, CancellationToken>("destroyCancellationToken", owner => owner.destroyCancellationToken);
			public static readonly PropertyAccessor<UniTextDropdown, bool> useGUILayout = new PropertyAccessor<UniTextDropdown, bool>("useGUILayout", owner => owner.useGUILayout, (owner, value) => owner.useGUILayout = value, PropertyValueAdapters.Get<bool>());
			public static readonly PropertyReader<UniTextDropdown, bool> didStart = new PropertyReader<UniTextDropdown, bool>("didStart", owner => owner.didStart);
			public static readonly PropertyReader<UniTextDropdown, bool> didAwake = new PropertyReader<UniTextDropdown, bool>("didAwake", owner => owner.didAwake);
			public static readonly PropertyAccessor<UniTextDropdown, bool> enabled = new PropertyAccessor<UniTextDropdown, bool>("enabled", owner => owner.enabled, (owner, value) => owner.enabled = value, PropertyValueAdapters.Get<bool>());
			public static readonly PropertyReader<UniTextDropdown, bool> isActiveAndEnabled = new PropertyReader<UniTextDropdown, bool>("isActiveAndEnabled", owner => owner.isActiveAndEnabled);
			public static readonly PropertyReader<UniTextDropdown, Transform> transform = new PropertyReader<UniTextDropdown, Transform>("transform", owner => owner.transform);
			public static readonly PropertyReader<UniTextDropdown, TransformHandle> transformHandle = new PropertyReader<UniTextDropdown, TransformHandle>("transformHandle", owner => owner.transformHandle);
			public static readonly PropertyReader<UniTextDropdown, GameObject> gameObject = new PropertyReader<UniTextDropdown, GameObject>("gameObject", owner => owner.gameObject);
			public static readonly PropertyAccessor<UniTextDropdown, string> tag = new PropertyAccessor<UniTextDropdown, string>("tag", owner => owner.tag, (owner, value) => owner.tag = value, PropertyValueAdapters.Get<string>());
			public static readonly PropertyAccessor<UniTextDropdown, string> name = new PropertyAccessor<UniTextDropdown, string>("name", owner => owner.name, (owner, value) => owner.name = value, PropertyValueAdapters.Get<string>());
			public static readonly PropertyAccessor<UniTextDropdown, HideFlags> hideFlags = new PropertyAccessor<UniTextDropdown, HideFlags>("hideFlags", owner => owner.hideFlags, (owner, value) => owner.hideFlags = value, PropertyValueAdapters.Enum<HideFlags>(value => (int)value, value => (HideFlags)(int)value));
			/// <summary>
			/// The seven state accessors come first, followed by the inherited properties. Options
			/// has no entry here because it is a list and StateAccess holds no accessor for it.
			/// </summary>
			private static readonly IPropertyReader[] __lsOwnProperties = { StateAccess.Template, StateAccess.BlockerTemplate, StateAccess.CaptionText, StateAccess.CaptionImage, StateAccess.Placeholder, StateAccess.Value, StateAccess.FadeDuration, OnValueChanged, IsExpanded, navigation, transition, colors, spriteState, animationTriggers, targetGraphic, interactable, image, animator, destroyCancellationToken, useGUILayout, didStart, didAwake, enabled, isActiveAndEnabled, transform, transformHandle, gameObject, tag, name, hideFlags };
			public static readonly IPropertyReader[] __LS_Table = __lsOwnProperties;
		}
		/// <summary>
		/// Shares the same array instance as PropertyAccess.__LS_Table.
		/// </summary>
		IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;


		/// <summary>
		/// Gives a StateList indexed access to the options array. Every call casts its owner to
		/// UniTextDropdown, so any other owner type throws InvalidCastException.
		/// </summary>
		private sealed class __LS_options_StateListAccess : IStateListAccess<OptionData>
		{
			/// <summary>
			/// A null options array counts as 0. Get simply indexes the array, so an index outside
			/// 0..Count-1 throws.
			/// </summary>
			int IStateListAccess<OptionData>.Count(object owner) => ((UniTextDropdown)owner).options?.Length ?? 0;
			OptionData IStateListAccess<OptionData>.Get(object owner, int index) => ((UniTextDropdown)owner).options[index];
			/// <summary>
			/// Swaps in the whole mutated array and then reapplies it, rather than editing the
			/// existing array element by element.
			/// </summary>
			void IStateListAccess<OptionData>.Mutate(object owner, in StateListMutation<OptionData> mutation)
			{
				UniTextDropdown __lsOwner = (UniTextDropdown)owner;
				// The rollback snapshot is taken before the mutation is committed, so it can still
				// be used if applying the change fails.
				var __lsClone = mutation.CaptureRollback();
				mutation.CaptureCommitted();
				OptionData[] previous = __lsOwner.options;
				OptionData[] next = mutation.ToArray();
				__lsOwner.options = next;
				// Unlike SetOptionsState, this path never checks whether the content changed, so
				// ApplyOptionsChange always runs, even for an identical array.
				try { __lsOwner.CommitOptionsState(); }
				catch (Exception original)
				{
					{
						// On failure the rollback snapshot is committed instead of the new
						// contents.
						__lsClone.CaptureCommitted();
					}
					OptionData[] rejected = __lsOwner.options;
					// The old array is restored and then reapplied. If that reapply also throws,
					// both exceptions are wrapped in an AggregateException; otherwise the original
					// exception is rethrown.
					__lsOwner.options = previous;
					try { __lsOwner.CommitOptionsState(); }
					catch (Exception rollback) { throw new AggregateException("State transition failed and its rollback also failed.", original, rollback); }
					throw;
				}
			}
			/// <summary>
			/// Holds no fields, so a single shared instance serves every dropdown.
			/// </summary>
			internal static readonly __LS_options_StateListAccess Instance = new __LS_options_StateListAccess();
		}
	}
}
