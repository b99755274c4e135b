using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Obroria
{
    public static class StringExtender
    {
        public static string Left(this String str, Int32 length)
        {
            if (str == null)
                throw new ArgumentNullException("str");
            // length may equal str.Length (returns the whole string); 0 returns "".
            if (length < 0 || length > str.Length)
                throw new ArgumentOutOfRangeException("length");
            return str.Substring(0, length);
        }

        public static string Right(this String str, Int32 length)
        {
            if (str == null)
                throw new ArgumentNullException("str");
            if (length < 0 || length > str.Length)
                throw new ArgumentOutOfRangeException("length");
            // e.g. "abcdef".Right(2) is "ef".
            return str.Substring(str.Length - length, length);
        }

        public static string Mid(this String str, Int32 startIndex, Int32 length)
        {
            if (str == null)
                throw new ArgumentNullException("str");
            if (length < 0)
                throw new ArgumentOutOfRangeException("length");
            if (startIndex < 0)
                throw new ArgumentOutOfRangeException("startIndex");
            // A slice may end exactly at the end: "abc".Mid(1, 2) is "bc".
            if (startIndex + length > str.Length)
                throw new ArgumentOutOfRangeException("startIndex plus length indicates a position not within this instance", (Exception)null);
            return str.Substring(startIndex, length);
        }

        /// <summary>
        /// Puts a space before each uppercase letter: "FileName" gives "File Name", "fileName"
        /// gives "file Name", and "XMLFile" gives "X M L File".
        /// </summary>
        public static string SeparateUpperCase(this String str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var c in str)
            {
                if(char.IsUpper(c))
                    sb.Append(" ");
                sb.Append(c);
            }

            // Removes only the space added before an uppercase first character, so the result
            // never gains a leading space from it.
            if (sb.Length > 0 && char.IsUpper(str[0]))
                sb.Remove(0, 1);
            return sb.ToString();
        }
    }
}
