/*
 * String helpers that turn metadata into file and folder names through slugging, truncation and
 * removal of invalid path characters.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DrasaNia.Facade.Utils
{
    static class StringExtension
    {
        public static string ToSlug(this string text)
        {
            // After accents are stripped and the text is lowercased, every character other than
            // letters, digits, whitespace and hyphens is dropped. Whitespace runs then collapse to
            // one space and spaces become hyphens, so 'Rex  Bar!' becomes 'rex-bar'.
            string normalized =RemoveAccent(text).ToLower();
            normalized = Regex.Replace(normalized, @"[^a-zA-Z0-9\s-]", "");
            normalized = Regex.Replace(normalized, @"\s+", " ").Trim();
            normalized = Regex.Replace(normalized, @"\s", "-");
            return normalized;
        }

        public static string RemoveAccent(this string txt)
        {
            byte[] bytes = Encoding.GetEncoding("Cyrillic").GetBytes(txt);
            return Encoding.ASCII.GetString(bytes);
        }

        public static string Trunc(this string txt, byte nbchars)
        {
            return txt.Substring(0, txt.Length <= nbchars ? txt.Length : nbchars).Trim();
        }

        public static string MakeValidPathName(this string text)
        {
            char[] invalidFileChars = Path.GetInvalidFileNameChars();
            return string.Join("", text.Split(invalidFileChars, System.StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
