using System;

namespace BelraLix {

/// <summary>
/// Spans cannot outlive the call, so copy remove and add before storing them.
/// </summary>
internal delegate bool UndoSplice(int index, ReadOnlySpan<char> remove, ReadOnlySpan<char> add, out EditShape shape);

}
