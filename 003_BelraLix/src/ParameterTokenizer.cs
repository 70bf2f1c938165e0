using System;
using System.Text;

namespace BelraLix
{
    /// <summary>
    /// Splits markup parameters: segments separated by ';' hold tokens separated by ','. A
    /// parenthesised group is one token whatever it holds, and a backslash makes the next char
    /// literal (see <see cref="Encode"/>).
    /// </summary>
    internal static class ParameterTokenizer
    {
        /// <summary>
        /// The part of text before the first separator outside a group, and the chars to skip to
        /// reach the part after it (the separator included).
        /// </summary>
        public static int Next(ReadOnlySpan<char> text, char separator, out ReadOnlySpan<char> token)
        {
            int depth = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\')
                {
                    i++;
                    continue;
                }
                if (c == '(') depth++;
                else if (c == ')' && depth > 0) depth--;
                else if (c == separator && depth == 0)
                {
                    token = text.Slice(0, i);
                    return i + 1;
                }
            }
            token = text;
            return text.Length;
        }

        /// <summary>Whether the whole text is one group: '(' at the start whose ')' is the last char.</summary>
        public static bool HasOuterGroup(ReadOnlySpan<char> text)
        {
            if (text.Length < 2 || text[0] != '(' || text[text.Length - 1] != ')') return false;
            int depth = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\')
                {
                    i++;
                    continue;
                }
                if (text[i] == '(') depth++;
                else if (text[i] == ')' && --depth == 0) return i == text.Length - 1;
            }
            return false;
        }

        /// <summary>The text as one literal token: separators, parentheses and backslashes get a backslash.</summary>
        public static string Encode(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var builder = new StringBuilder(text.Length + 4);
            foreach (char c in text)
            {
                if (c == ',' || c == ';' || c == '(' || c == ')' || c == '\\') builder.Append('\\');
                builder.Append(c);
            }
            return builder.ToString();
        }

        /// <summary>An encoded token back as its text: each backslash gives the char after it.</summary>
        public static string Decode(ReadOnlySpan<char> token)
        {
            if (token.IndexOf('\\') < 0) return SpanIntern.Get(token);
            var builder = new StringBuilder(token.Length);
            for (int i = 0; i < token.Length; i++)
            {
                if (token[i] == '\\' && i + 1 < token.Length) i++;
                builder.Append(token[i]);
            }
            return builder.ToString();
        }
    }
}
