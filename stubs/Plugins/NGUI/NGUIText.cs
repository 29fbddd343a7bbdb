// NGUI replacement: the text helpers the game calls (symbol stripping).
using System.Text;

/// <summary>
/// Text helpers of the UI kit.
/// </summary>
public static class NGUIText
{
    /// <summary>
    /// Removes the markup symbols labels understand: colours [rrggbb], [rrggbbaa], alpha [aa],
    /// [-], [b] [i] [u] [s] [c] [sub] [sup] with their closing forms, [url=...] and [/url].
    /// </summary>
    public static string StripSymbols(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        StringBuilder sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; )
        {
            int length = text[i] == '[' ? SymbolLength(text, i) : 0;
            if (length > 0) i += length;
            else
            {
                sb.Append(text[i]);
                ++i;
            }
        }
        return sb.ToString();
    }

    static readonly string[] Tags = { "-", "b", "i", "u", "s", "c", "sub", "sup", "/b", "/i", "/u", "/s", "/c", "/sub", "/sup", "/url" };

    /// <summary>Length of the symbol starting at index (at a '['), or 0 when there is none.</summary>
    internal static int SymbolLength(string text, int index)
    {
        int close = text.IndexOf(']', index + 1);
        if (close < 0) return 0;
        string inner = text.Substring(index + 1, close - index - 1);
        if (System.Array.IndexOf(Tags, inner) >= 0 || inner.StartsWith("url=")) return close - index + 1;
        if ((inner.Length == 2 || inner.Length == 6 || inner.Length == 8) && IsHex(inner)) return close - index + 1;
        return 0;
    }

    static bool IsHex(string s)
    {
        foreach (char ch in s)
        {
            if (!((ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f') || (ch >= 'A' && ch <= 'F'))) return false;
        }
        return true;
    }
}
