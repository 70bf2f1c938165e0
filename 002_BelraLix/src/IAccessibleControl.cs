namespace BelraLix
{
   /// <summary>
   /// Declared on controls whose reading is contextual. The control adds its own content, role
   /// and meaning to the description of its focus.
   /// </summary>
   public interface IAccessibleControl
   {
      /// <summary>Adds this control's content, role, meaning and optional procedures.</summary>
      void Describe(ref AccessibleDescription description);

      /// <summary>Comp owned adjustment, returning whether it acted. Default declines.</summary>
      bool Adjust(int direction) => false;
   }
}
