namespace BelraLix
{
    /// <summary>The platform's key conventions: the primary shortcut modifier is Cmd on Apple platforms, Ctrl elsewhere.</summary>
    public static class PlatformKeySemantics
    {
        public static NativeModifiers PrimaryModifier =>
            System.OperatingSystem.IsMacOS() || System.OperatingSystem.IsIOS() ? NativeModifiers.Cmd : NativeModifiers.Ctrl;
    }
}
