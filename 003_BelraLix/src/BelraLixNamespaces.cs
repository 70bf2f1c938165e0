// Namespaces the first-commit files import (`using BelraLix.Motion;` and the rest) while they use no
// type of them: declared here so the imports resolve.
namespace BelraLix.Motion { }
namespace BelraLix.Collections { }
namespace BelraLix.EditorBridge { }
namespace BelraLix.LSUnsafe { }
namespace BelraLix.Memory { }
namespace BelraLix.Rich { }
