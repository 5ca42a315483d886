/*
 * Masks listed words by walking the text once, collecting each run of letters and digits and, when
 * a run ends, looking it up in a case-insensitive set.
 */
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Masks listed words in a text with asterisks, whole words only and ignoring case.
/// </summary>
public class Censor
{
    private readonly HashSet<string> words = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

    public Censor(IEnumerable<string> badWords)
    {
        foreach (var word in badWords)
        {
            var trimmed = word.Trim();
            // Blank entries are dropped; a listed word with inner spaces or punctuation never
            // matches, as runs hold only letters and digits.
            if (trimmed.Length > 0)
            {
                words.Add(trimmed);
            }
        }
    }

    public string CensorText(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        var sb = new StringBuilder(text);
        int start = -1;
        // Runs up to Length so that a run at the very end is checked too: with "darn" listed, "Oh
        // DARN" gives "Oh ****".
        for (int i = 0; i <= text.Length; i++)
        {
            bool letter = i < text.Length && char.IsLetterOrDigit(text[i]);
            if (letter && start < 0)
            {
                start = i;
            }
            else if (!letter && start >= 0)
            {
                if (words.Contains(text.Substring(start, i - start)))
                {
                    for (int j = start; j < i; j++)
                    {
                        sb[j] = '*';
                    }
                }
                start = -1;
            }
        }
        return sb.ToString();
    }
}
