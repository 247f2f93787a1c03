using System;
using System.Text;
using System.Linq;

namespace System
{
    /// <summary>
    /// This file, much like the one whose methods may be used, is not specific to any project
    /// so it should be included with any new project made as it may contain useful extensions.
    /// </summary>
    public static class ExtensionMethods
    {
        #region String Extensions
        /// <summary>
        /// Returns the string repeated the given number of times.
        /// </summary>
        public static string Replicate(this string src, int repl_cnt)
        {
            if (string.IsNullOrEmpty(src)) { return string.Empty; }
            if (repl_cnt <= 0) { return string.Empty; }
            // Caps the count so Length times count fits in an int. E.g. a 2-character string asked
            // for 2^30 copies gets (int.MaxValue / 2) - 1 = 1073741822, so the result can be
            // shorter than requested.
            if (((long)repl_cnt * src.Length) > int.MaxValue)
            {
                repl_cnt = (int.MaxValue / src.Length) - 1;
            }
            StringBuilder sb = new StringBuilder(src.Length * repl_cnt);
            for (int i = repl_cnt; i > 0; i--) { sb.Append(src); }
            return sb.ToString();
        }

        #endregion

        public static string ReplaceMany(this string src, string replacement, params string[] to_replace)
        {
            if (string.IsNullOrEmpty(src)) { return string.Empty; }
            if (to_replace == null || to_replace.Count() <= 0) { return src; }
            if (replacement == null) { replacement = string.Empty; }

            // Replacements run in array order on the running result. A null or empty entry makes
            // string.Replace throw.
            foreach (string obj in to_replace)
            {
                src = src.Replace(obj, replacement);
            }
            return src;
        }
    }
}
