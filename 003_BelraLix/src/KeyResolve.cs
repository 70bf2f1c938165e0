namespace BelraLix
{
    /// <summary>A key on its way through a field's key resolvers, which settle its action.</summary>
    public struct KeyResolve
    {
        public NativeKeyCode key;
        public NativeModifiers modifiers;
        public EditAction action;
    }
}
