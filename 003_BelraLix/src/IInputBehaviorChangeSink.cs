namespace BelraLix
{
    /// <summary>Hears of changes to the behaviors it holds: a member, a list's structure, or a member of a nested item.</summary>
    public interface IInputBehaviorChangeSink
    {
        void BehaviorChanged(InputBehavior behavior, StateMember member);
        void BehaviorStructureChanged(InputBehavior behavior, StateMember member);
        void BehaviorNestedChanged(InputBehavior behavior, object nested, StateMember member);
    }
}
