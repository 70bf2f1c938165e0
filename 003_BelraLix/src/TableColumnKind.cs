namespace BelraLix;

/// <summary>How a table column's width is decided.</summary>
internal enum TableColumnKind : byte
{
    /// <summary>As wide as its content (<c>l</c>, <c>c</c>, <c>r</c>).</summary>
    Auto = 0,
    /// <summary>A declared width (<c>p{}</c>, <c>m{}</c>, <c>b{}</c>, <c>w{}{}</c>).</summary>
    Fixed = 1,
    /// <summary>A share of the width left over (<c>X</c>).</summary>
    Flex = 2,
}
