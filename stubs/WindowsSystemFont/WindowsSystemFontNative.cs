// Stand-in for WindowsSystemFontNative, the C# face of UniText's native Windows plugin that finds an
// installed font for runs of text; the plugin is not here. Written from its callers
// (003_BelraLix/src/WindowsFontBackend.cs), not the plugin's code: it reads the machine's installed
// fonts with FreeType and picks, per run, a face by family, italic, width and weight among those
// with glyphs for all of the run's code points. Like Windows' fallback, which maps text to outline
// fonts, it takes a face of colour bitmaps alone (Linux's Noto Color Emoji) only when no other has the glyphs.
// Compiled into the UniText assembly, whose SystemFontSourceMatch it fills.
using System;
using System.Collections.Generic;
using System.IO;

namespace BelraLix
{
    internal static class WindowsSystemFontNative
    {
        /// <summary>usWidthClass of a face that is neither condensed nor expanded.</summary>
        private const int NormalWidth = 5;

        private static readonly object gate = new object();
        private static List<InstalledFace> installed;

        private sealed class InstalledFace
        {
            public string path;
            public int faceIndex;
            public string family;
            public int weight;
            public int width;
            public bool italic;
            public bool colourStrikes;
        }

        /// <summary>
        /// Finds a face for each of the <paramref name="count"/> runs text[offsets[i]..offsets[i + 1]).
        /// The family (case-insensitive; empty for any) comes first, then italic, normal width and
        /// the closest weight; when no face of the family has the run's glyphs, any face that has
        /// them is taken. False when some run finds none; its match is then default.
        /// <paramref name="language"/> is not read.
        /// </summary>
        public static bool TryResolveBatch(string text, int[] offsets, int count, string language, string family,
            int weight, bool italic, SystemFontSourceMatch[] matches)
        {
            List<InstalledFace> ranked = RankedFaces(Scan(), family, weight, italic);
            bool all = true;
            for (int i = 0; i < count; i++)
            {
                InstalledFace found = null;
                foreach (InstalledFace candidate in ranked)
                {
                    if (Covers(candidate, text, offsets[i], offsets[i + 1]))
                    {
                        found = candidate;
                        break;
                    }
                }
                matches[i] = found == null ? default : new SystemFontSourceMatch { descriptor = found.path, faceIndex = found.faceIndex };
                all &= found != null;
            }
            return all;
        }

        /// <summary>Drops the scanned fonts; the next call scans again.</summary>
        public static void Shutdown()
        {
            lock (gate)
            {
                installed = null;
            }
        }

        private static List<InstalledFace> RankedFaces(List<InstalledFace> faces, string family, int weight, bool italic)
        {
            var ranked = new List<(int rank, int order, InstalledFace face)>(faces.Count);
            for (int i = 0; i < faces.Count; i++)
            {
                InstalledFace face = faces[i];
                bool otherFamily = !string.IsNullOrEmpty(family) && !string.Equals(face.family, family, StringComparison.OrdinalIgnoreCase);
                // Weight differences stay below 1000, width differences below 9.
                int rank = (face.colourStrikes ? 1_000_000_000 : 0) + (otherFamily ? 100_000_000 : 0) + (face.italic != italic ? 10_000_000 : 0)
                    + Math.Abs(face.width - NormalWidth) * 1000 + Math.Abs(face.weight - weight);
                ranked.Add((rank, i, face));
            }
            // Equal ranks keep the scan's path order.
            ranked.Sort((a, b) => a.rank != b.rank ? a.rank.CompareTo(b.rank) : a.order.CompareTo(b.order));
            return ranked.ConvertAll(r => r.face);
        }

        /// <summary>Whether the face maps every code point of text[start..end) but control characters.</summary>
        private static bool Covers(InstalledFace candidate, string text, int start, int end)
        {
            using FreeTypeFace face = FreeTypeFace.TryCreate(FontSource.FromFile(candidate.path), candidate.faceIndex);
            if (face == null)
            {
                return false;
            }
            for (int i = start; i < end; i++)
            {
                int codepoint = text[i];
                if (char.IsSurrogatePair(text, i))
                {
                    codepoint = char.ConvertToUtf32(text[i], text[++i]);
                }
                else if (char.IsControl(text[i]))
                {
                    continue;
                }
                if (FT.GetCharIndex(face.Pointer, codepoint) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Every face of every file under /usr/share/fonts, /usr/local/share/fonts and ~/.fonts,
        /// in path order, read once.
        /// </summary>
        private static List<InstalledFace> Scan()
        {
            lock (gate)
            {
                if (installed != null)
                {
                    return installed;
                }

                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };
                var files = new List<string>();
                foreach (string folder in new[] { "/usr/share/fonts", "/usr/local/share/fonts", Path.Combine(home, ".fonts") })
                {
                    if (Directory.Exists(folder))
                    {
                        files.AddRange(Directory.EnumerateFiles(folder, "*", options));
                    }
                }
                files.Sort(StringComparer.Ordinal);

                var found = new List<InstalledFace>();
                foreach (string path in files)
                {
                    // Files that are no font open no face; a collection tells its face count.
                    int faceCount = 1;
                    for (int index = 0; index < faceCount; index++)
                    {
                        using FreeTypeFace face = FreeTypeFace.TryCreate(FontSource.FromFile(path), index);
                        if (face == null)
                        {
                            break;
                        }
                        FT.FaceInfo info = FT.GetFaceInfo(face.Pointer);
                        faceCount = info.numFaces;
                        FT.TryGetWeightAndWidth(face.Pointer, out int weight, out int width);
                        found.Add(new InstalledFace
                        {
                            path = path,
                            faceIndex = index,
                            family = info.familyName ?? "",
                            // Without an OS/2 table, as in bitmap formats, the style flags tell.
                            weight = weight > 0 ? weight : info.isBold ? 700 : 400,
                            width = width > 0 ? width : NormalWidth,
                            italic = info.isItalic,
                            colourStrikes = info.hasColor && info.numFixedSizes > 0,
                        });
                    }
                }
                installed = found;
                return installed;
            }
        }
    }
}
