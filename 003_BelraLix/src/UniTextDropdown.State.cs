using System;
using System.CodeDom.Compiler;
using BelraLix;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BelraLix
{
	public partial class UniTextDropdown
	{
		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public RectTransform Template { get => template; set => __LS_Set_template(value); }

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public Button BlockerTemplate { get => blockerTemplate; set => __LS_Set_blockerTemplate(value); }

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public UniText CaptionText { get => captionText; set => __LS_Set_captionText(value); }

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public Image CaptionImage { get => captionImage; set => __LS_Set_captionImage(value); }

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public Graphic Placeholder { get => placeholder; set => __LS_Set_placeholder(value); }

		private void __LS_Set_template(RectTransform candidate)
		{
			if (ReferenceEquals(template, candidate)) { template = candidate; return; }
			RectTransform previousValue = template;
			template = candidate;
			try { ApplyTemplateChange(); }
			catch (Exception original)
			{
				RectTransform rejectedValue = template;
				template = previousValue;
				try { ApplyTemplateChange(); }
				catch (Exception rollback) { throw new AggregateException("State transition failed and its rollback also failed.", original, rollback); }
				throw;
			}
		}

		private void __LS_Set_blockerTemplate(Button candidate)
		{
			if (ReferenceEquals(blockerTemplate, candidate)) { blockerTemplate = candidate; return; }
			Button previousValue = blockerTemplate;
			blockerTemplate = candidate;
			try { ApplyTemplateChange(); }
			catch (Exception original)
			{
				Button rejectedValue = blockerTemplate;
				blockerTemplate = previousValue;
				try { ApplyTemplateChange(); }
				catch (Exception rollback) { throw new AggregateException("State transition failed and its rollback also failed.", original, rollback); }
				throw;
			}
		}

		private void __LS_Set_captionText(UniText candidate)
		{
			if (ReferenceEquals(captionText, candidate)) { captionText = candidate; return; }
			UniText previousValue = captionText;
			captionText = candidate;
			try { RefreshShownValue(); }
			catch (Exception original)
			{
				UniText rejectedValue = captionText;
				captionText = previousValue;
				try { RefreshShownValue(); }
				catch (Exception rollback) { throw new AggregateException("State transition failed and its rollback also failed.", original, rollback); }
				throw;
			}
		}

		private void __LS_Set_captionImage(Image candidate)
		{
			if (ReferenceEquals(captionImage, candidate)) { captionImage = candidate; return; }
			Image previousValue = captionImage;
			captionImage = candidate;
			try { RefreshShownValue(); }
			catch (Exception original)
			{
				Image rejectedValue = captionImage;
				captionImage = previousValue;
				try { RefreshShownValue(); }
				catch (Exception rollback) { throw new AggregateException("State transition failed and its rollback also failed.", original, rollback); }
				throw;
			}
		}

		private void __LS_Set_placeholder(Graphic candidate)
		{
			if (ReferenceEquals(placeholder, candidate)) { placeholder = candidate; return; }
			Graphic previousValue = placeholder;
			placeholder = candidate;
			try { ApplyOptionsChange(); }
			catch (Exception original)
			{
				Graphic rejectedValue = placeholder;
				placeholder = previousValue;
				try { ApplyOptionsChange(); }
				catch (Exception rollback) { throw new AggregateException("State transition failed and its rollback also failed.", original, rollback); }
				throw;
			}
		}

		private void SetValueState(int candidate) => __LS_Set_value(candidate);
		private void __LS_Set_value(int candidate)
		{
			if (ValueEquality<int>.Same(value, candidate)) { value = candidate; return; }
			int previousValue = value;
			value = candidate;
			try { __LS_Notify_value(previousValue); }
			catch (Exception original)
			{
				int rejectedValue = value;
				value = previousValue;
				try { __LS_Notify_value(rejectedValue); }
				catch (Exception rollback) { throw new AggregateException("State transition failed and its rollback also failed.", original, rollback); }
				throw;
			}
		}
		private void __LS_Notify_value(int previous) => ApplyValueChange(previous, ref value);

		private void SetOptionsState(OptionData[] candidate)
		{
			candidate ??= Array.Empty<OptionData>();
			bool changed = !StateCollection.ContentEquals<OptionData, OptionData, SameTypeStateCollectionElement<OptionData, IdentityStateCollectionElement<OptionData>>>(options, candidate);
			var previous = options;
			int __lsPrevious = previous?.Length ?? 0;
			options = candidate;
			if (!changed) return;
			try { ApplyOptionsChange(); }
			catch (Exception original)
			{
				int __lsRejected = options?.Length ?? 0;
				options = previous;
				try { ApplyOptionsChange(); }
				catch (Exception rollback) { throw new AggregateException("State transition failed and its rollback also failed.", original, rollback); }
				throw;
			}
		}

		public StateList<OptionData> Options => new StateList<OptionData>(this, __LS_options_StateListAccess.Instance);
		private void CommitOptionsState() => ApplyOptionsChange();

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		public float FadeDuration { get => fadeDuration; set => __LS_Set_fadeDuration(value); }

		private void __LS_Set_fadeDuration(float candidate)
		{
			if (candidate < 0f) candidate = 0f;
			if (fadeDuration.Equals(candidate)) { fadeDuration = candidate; return; }
			ValidateFadeDuration(candidate);
			float previousValue = fadeDuration;
			fadeDuration = candidate;
			try { ApplyFadeDurationChange(); }
			catch (Exception original)
			{
				float rejectedValue = fadeDuration;
				fadeDuration = previousValue;
				try { ApplyFadeDurationChange(); }
				catch (Exception rollback) { throw new AggregateException("State transition failed and its rollback also failed.", original, rollback); }
				throw;
			}
		}

		protected virtual void __LS_InitializeOwnedStateCore() => StateOwnership.Initialize(this);
		protected virtual void __LS_VisitOwnedStateCore(IStateOwnershipVisitor visitor) { }
		protected virtual void __LS_BindStateCollectionsCore() { }
		protected virtual void __LS_ValidateDeserializedStateCore()
		{
			options ??= Array.Empty<OptionData>();
			ValidateFadeDuration(fadeDuration);
		}
		protected virtual bool __LS_ReplayStateMemberCore(IStateMemberReplay source, StateMember member)
		{
			if (source is UniTextDropdown owner)
			{
				if (member == Members.Template) { __LS_Set_template(owner.template); return true; }
				if (member == Members.BlockerTemplate) { __LS_Set_blockerTemplate(owner.blockerTemplate); return true; }
				if (member == Members.CaptionText) { __LS_Set_captionText(owner.captionText); return true; }
				if (member == Members.CaptionImage) { __LS_Set_captionImage(owner.captionImage); return true; }
				if (member == Members.Placeholder) { __LS_Set_placeholder(owner.placeholder); return true; }
				if (member == Members.Value) { __LS_Set_value(owner.value); return true; }
				if (member == Members.FadeDuration) { __LS_Set_fadeDuration(owner.fadeDuration); return true; }
			}
			return false;
		}
		void IStateOwnershipContainer.VisitOwnedState(IStateOwnershipVisitor visitor) => __LS_VisitOwnedStateCore(visitor);
		bool IStateMemberReplay.ReplayStateMember(IStateMemberReplay source, StateMember member)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (!member.IsValid) throw new ArgumentException("A generated member token is required.", nameof(member));
			return __LS_ReplayStateMemberCore(source, member);
		}

		[GeneratedCode("BelraLix.StateCodeGen", "1.0")]
		protected void CaptureStateAfterDeserialize()
		{
			__LS_ValidateDeserializedStateCore();
			__LS_InitializeOwnedStateCore();
			__LS_BindStateCollectionsCore();
		}

		public static class Members
		{
			public static readonly StateMember Template = StateMember.Create<UniTextDropdown>(1);
			public static readonly StateMember BlockerTemplate = StateMember.Create<UniTextDropdown>(2);
			public static readonly StateMember CaptionText = StateMember.Create<UniTextDropdown>(3);
			public static readonly StateMember CaptionImage = StateMember.Create<UniTextDropdown>(4);
			public static readonly StateMember Placeholder = StateMember.Create<UniTextDropdown>(5);
			public static readonly StateMember Value = StateMember.Create<UniTextDropdown>(6);
			public static readonly StateMember Options = StateMember.Create<UniTextDropdown>(7);
			public static readonly StateMember FadeDuration = StateMember.Create<UniTextDropdown>(8);
		}

		public static class StateAccess
		{
			public static readonly StateAccessor<UniTextDropdown, RectTransform> Template = new StateAccessor<UniTextDropdown, RectTransform>(
				Members.Template, nameof(template), __lsOwner => __lsOwner.template,
				(__lsOwner, __lsValue) => __lsOwner.__LS_Set_template(__lsValue), __lsOwner => __lsOwner.ApplyTemplateChange(),
				PropertyValueAdapters.Get<RectTransform>());
			public static readonly StateAccessor<UniTextDropdown, Button> BlockerTemplate = new StateAccessor<UniTextDropdown, Button>(
				Members.BlockerTemplate, nameof(blockerTemplate), __lsOwner => __lsOwner.blockerTemplate,
				(__lsOwner, __lsValue) => __lsOwner.__LS_Set_blockerTemplate(__lsValue), __lsOwner => __lsOwner.ApplyTemplateChange(),
				PropertyValueAdapters.Get<Button>());
			public static readonly StateAccessor<UniTextDropdown, UniText> CaptionText = new StateAccessor<UniTextDropdown, UniText>(
				Members.CaptionText, nameof(captionText), __lsOwner => __lsOwner.captionText,
				(__lsOwner, __lsValue) => __lsOwner.__LS_Set_captionText(__lsValue), __lsOwner => __lsOwner.RefreshShownValue(),
				PropertyValueAdapters.Get<UniText>());
			public static readonly StateAccessor<UniTextDropdown, Image> CaptionImage = new StateAccessor<UniTextDropdown, Image>(
				Members.CaptionImage, nameof(captionImage), __lsOwner => __lsOwner.captionImage,
				(__lsOwner, __lsValue) => __lsOwner.__LS_Set_captionImage(__lsValue), __lsOwner => __lsOwner.RefreshShownValue(),
				PropertyValueAdapters.Get<Image>());
			public static readonly StateAccessor<UniTextDropdown, Graphic> Placeholder = new StateAccessor<UniTextDropdown, Graphic>(
				Members.Placeholder, nameof(placeholder), __lsOwner => __lsOwner.placeholder,
				(__lsOwner, __lsValue) => __lsOwner.__LS_Set_placeholder(__lsValue), __lsOwner => __lsOwner.ApplyOptionsChange(),
				PropertyValueAdapters.Get<Graphic>());
			public static readonly StateAccessor<UniTextDropdown, int> Value = new StateAccessor<UniTextDropdown, int>(
				Members.Value, nameof(value), __lsOwner => __lsOwner.value,
				(__lsOwner, __lsValue) => __lsOwner.__LS_Set_value(__lsValue), (Action<UniTextDropdown>)null,
				PropertyValueAdapters.Get<int>());
			public static readonly StateAccessor<UniTextDropdown, float> FadeDuration = new StateAccessor<UniTextDropdown, float>(
				Members.FadeDuration, nameof(fadeDuration), __lsOwner => __lsOwner.fadeDuration,
				(__lsOwner, __lsValue) => __lsOwner.__LS_Set_fadeDuration(__lsValue), __lsOwner => __lsOwner.ApplyFadeDurationChange(),
				PropertyValueAdapters.Get<float>());
			private static readonly StateAccessor[] __lsOwnAccess = new StateAccessor[] { Template, BlockerTemplate, CaptionText, CaptionImage, Placeholder, Value, FadeDuration };
			public static readonly StateAccessor[] All = __lsOwnAccess;
			private static readonly StateAccessor[] __lsOwnMarked = StateAccessors.None;
			public static readonly StateAccessor[] Marked = __lsOwnMarked;
		}
	}
}
