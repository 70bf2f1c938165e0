using System;
using UnityEngine;
namespace BelraLix
{
[Serializable]
public struct SpriteColorRef : IMarkupValue
{
/// <summary>Where the sprite's color comes from: its own entry, the text component's color, or an explicit override.</summary>
[Tooltip("Where the sprite's color comes from: its own entry, the text component's color, or an explicit override.")]
public SpriteColorSource source;
/// <summary>Color used when Source is Override.</summary>
[Tooltip("Color used when Source is Override.")]
public Color32 color;
public string ToToken()
{
// Sources other than Inherit and Override write an empty token, which Parse reads back as default.
return source switch
{
SpriteColorSource.Inherit => "i",
SpriteColorSource.Override => ColorParsing.FormatHex(color),
_ => "",
};
}
public void FromToken(string token)
{
// A null token becomes an empty span and resets to default.
this = Parse(token.AsSpan());
}
public static SpriteColorRef Parse(ReadOnlySpan<char> token)
{
if (token.IsEmpty) return default;
// Matched before hex parsing and ignoring case, so "I" also means Inherit.
if (token.EqualsIgnoreCase("i")) return new SpriteColorRef { source = SpriteColorSource.Inherit };
if (ColorParsing.TryParse(token, out var color))
{
return new SpriteColorRef { source = SpriteColorSource.Override, color = color };
}
return default;
}
}
}
