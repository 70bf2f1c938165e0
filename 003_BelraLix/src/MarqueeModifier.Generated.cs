// Generated half of MarqueeModifier, written in the forms BelraLix.StateCodeGen and BelraLix.UniText.ParamCodeGen give.
using System.CodeDom.Compiler;

namespace BelraLix
{
    public partial class MarqueeModifier : IStateAccessSource, IPropertySource
    {
        public static class Members
        {
            public static readonly StateMember Speed = StateMember.Create<MarqueeModifier>(1);
            public static readonly StateMember Mode = StateMember.Create<MarqueeModifier>(2);
            public static readonly StateMember Pause = StateMember.Create<MarqueeModifier>(3);
            public static readonly StateMember Gap = StateMember.Create<MarqueeModifier>(4);
            public static readonly StateMember Always = StateMember.Create<MarqueeModifier>(5);
            public static readonly StateMember Fade = StateMember.Create<MarqueeModifier>(6);
            public static readonly StateMember Phase = StateMember.Create<MarqueeModifier>(7);
            public static readonly StateMember Clock = StateMember.Create<MarqueeModifier>(8);
        }

        public new static class StateAccess
        {
            public static readonly StateAccessor<MarqueeModifier, UnitValue> Speed = new(Members.Speed, nameof(speed), owner => owner.speed, (owner, value) => owner.Speed = value, owner => owner.MarkMotionDirty(Members.Speed), BelraLix.GeneratedPropertyValues.__Value_BelraLix_002eUnitValue.Adapter);
            public static readonly StateAccessor<MarqueeModifier, MarqueeMode> Mode = new(Members.Mode, nameof(mode), owner => owner.mode, (owner, value) => owner.Mode = value, owner => owner.MarkMotionDirty(Members.Mode), PropertyValueAdapters.Enum<MarqueeMode>(value => (long)value, value => (MarqueeMode)value));
            public static readonly StateAccessor<MarqueeModifier, float> Pause = new(Members.Pause, nameof(pause), owner => owner.pause, (owner, value) => owner.Pause = value, owner => owner.MarkMotionDirty(Members.Pause), PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<MarqueeModifier, UnitValue> Gap = new(Members.Gap, nameof(gap), owner => owner.gap, (owner, value) => owner.Gap = value, owner => owner.MarkMotionDirty(Members.Gap), BelraLix.GeneratedPropertyValues.__Value_BelraLix_002eUnitValue.Adapter);
            public static readonly StateAccessor<MarqueeModifier, bool> Always = new(Members.Always, nameof(always), owner => owner.always, (owner, value) => owner.Always = value, owner => owner.MarkMotionDirty(Members.Always), PropertyValueAdapters.Get<bool>());
            public static readonly StateAccessor<MarqueeModifier, UnitValue> Fade = new(Members.Fade, nameof(fade), owner => owner.fade, (owner, value) => owner.Fade = value, owner => owner.MarkMotionDirty(Members.Fade), BelraLix.GeneratedPropertyValues.__Value_BelraLix_002eUnitValue.Adapter);
            public static readonly StateAccessor<MarqueeModifier, float> Phase = new(Members.Phase, nameof(phase), owner => owner.phase, (owner, value) => owner.Phase = value, owner => owner.MarkPhaseDirty(Members.Phase), PropertyValueAdapters.Get<float>());
            public static readonly StateAccessor<MarqueeModifier, PlaybackClock> Clock = new(Members.Clock, nameof(clock), owner => owner.clock, (owner, value) => owner.Clock = value, owner => owner.ApplyClockChange(Members.Clock), PropertyValueAdapters.Enum<PlaybackClock>(value => (long)value, value => (PlaybackClock)value));

            private static readonly StateAccessor[] __lsOwnAccess = { Speed, Mode, Pause, Gap, Always, Fade, Phase, Clock };
            public static readonly StateAccessor[] All = StateArray.Concat(BaseModifier.StateAccess.All, __lsOwnAccess);
            public static readonly StateAccessor[] Marked = StateArray.Concat(BaseModifier.StateAccess.Marked, __lsOwnAccess);
        }

        public new static class PropertyAccess
        {
            private static readonly IPropertyReader[] __lsOwnProperties = { StateAccess.Speed, StateAccess.Mode, StateAccess.Pause, StateAccess.Gap, StateAccess.Always, StateAccess.Fade, StateAccess.Phase, StateAccess.Clock };
            public static readonly IPropertyReader[] __LS_Table = StateArray.Concat(BaseModifier.PropertyAccess.__LS_Table, __lsOwnProperties);
        }

        StateAccessor[] IStateAccessSource.StateAccessors => StateAccess.All;
        StateAccessor[] IStateAccessSource.MarkedStateAccessors => StateAccess.Marked;
        IPropertyReader[] IPropertySource.PropertyAccessors => PropertyAccess.__LS_Table;

        public static class Param
        {
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<MarqueeModifier, UnitValue> Speed = ParameterDescriptor.From(StateAccess.Speed, 0);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<MarqueeModifier, MarqueeMode> Mode = ParameterDescriptor.FromEnum(StateAccess.Mode, 1);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<MarqueeModifier, float> Pause = ParameterDescriptor.From(StateAccess.Pause, 2);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<MarqueeModifier, UnitValue> Gap = ParameterDescriptor.From(StateAccess.Gap, 3);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<MarqueeModifier, bool> Always = ParameterDescriptor.From(StateAccess.Always, 4);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<MarqueeModifier, UnitValue> Fade = ParameterDescriptor.From(StateAccess.Fade, 5);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptor<MarqueeModifier, float> Phase = ParameterDescriptor.From(StateAccess.Phase, -1);
            [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")] public static readonly ParameterDescriptorSet All = new(typeof(MarqueeModifier), 6, null, Speed, Mode, Pause, Gap, Always, Fade, Phase);
        }

        [GeneratedCode("BelraLix.UniText.ParamCodeGen", "1.0")]
        protected internal override ParameterDescriptorSet Descriptors => Param.All;

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public UnitValue Speed
        {
            get => speed;
            set
            {
                if (ValueEquality<UnitValue>.Same(speed, value)) return;
                speed = value;
                MarkMotionDirty(Members.Speed);
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public MarqueeMode Mode
        {
            get => mode;
            set
            {
                if (mode == value) return;
                mode = value;
                MarkMotionDirty(Members.Mode);
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Pause
        {
            get => pause;
            set
            {
                if (ValueEquality<float>.Same(pause, value)) return;
                pause = value;
                MarkMotionDirty(Members.Pause);
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public UnitValue Gap
        {
            get => gap;
            set
            {
                if (ValueEquality<UnitValue>.Same(gap, value)) return;
                gap = value;
                MarkMotionDirty(Members.Gap);
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public bool Always
        {
            get => always;
            set
            {
                if (always == value) return;
                always = value;
                MarkMotionDirty(Members.Always);
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public UnitValue Fade
        {
            get => fade;
            set
            {
                if (ValueEquality<UnitValue>.Same(fade, value)) return;
                fade = value;
                MarkMotionDirty(Members.Fade);
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public float Phase
        {
            get => phase;
            set
            {
                if (ValueEquality<float>.Same(phase, value)) return;
                phase = value;
                MarkPhaseDirty(Members.Phase);
            }
        }

        [GeneratedCode("BelraLix.StateCodeGen", "1.0")]
        public PlaybackClock Clock
        {
            get => clock;
            set
            {
                if (clock == value) return;
                clock = value;
                ApplyClockChange(Members.Clock);
            }
        }
    }
}
