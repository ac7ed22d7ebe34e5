using System;
using Microsoft.VisualStudio.Text;
using DradaVia.VisualAssist.Interop;

namespace DradaVia.VisualAssist
{
    internal static class VaEditorUtils
    {
        /// <summary>
        /// The IDE version, as the native engine reports it in the settings.
        /// </summary>
        public static Version GetVsVersion()
        {
            VaSettings settings = VaManagedService.Get().Settings;
            return new Version(settings.IdeVersion, settings.IdeVersionMinor);
        }

        /// <summary>
        /// Whether the IDE's major version lies between min and max, both included.
        /// </summary>
        public static bool Is(int minVersion, int maxVersion)
        {
            int major = GetVsVersion().Major;
            return major >= minVersion && major <= maxVersion;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        /// <summary>
        /// The identifier at or just before the point on its line; empty when there is none.
        /// </summary>
        public static string GetWord(SnapshotPoint point)
        {
            return GetWord(point, out _, out _);
        }

        private static string GetWord(SnapshotPoint point, out int start, out int length)
        {
            ITextSnapshotLine line = point.GetContainingLine();
            string text = line.GetText();
            int begin = point.Position - line.Start.Position;
            int end = begin;
            while (begin > 0 && IsWordChar(text[begin - 1]))
                begin--;
            while (end < text.Length && IsWordChar(text[end]))
                end++;

            start = line.Start.Position + begin;
            length = end - begin;
            return text.Substring(begin, length);
        }

        /// <summary>
        /// The name at the point when the point lies inside a comment of its line, with its buffer
        /// position and length; null when it does not.
        /// </summary>
        public static string GetCommentNameFromPos(SnapshotPoint point, out int start, out int length)
        {
            ITextSnapshotLine line = point.GetContainingLine();
            string before = line.GetText().Substring(0, point.Position - line.Start.Position);
            string name = null;
            start = length = 0;
            if (before.Contains("//") || before.Contains("/*"))
            {
                name = GetWord(point, out start, out length);
                if (name.Length == 0)
                {
                    name = null;
                    start = length = 0;
                }
            }

            return name;
        }
    }
}
