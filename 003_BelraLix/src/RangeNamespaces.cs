// Namespaces InteractiveModifierBase imports (`using BelraLix.Motion; using BelraLix.Rich;`) while it uses
// no type of them: declared here so the imports resolve.
namespace BelraLix.Motion { }
namespace BelraLix.Rich { }
