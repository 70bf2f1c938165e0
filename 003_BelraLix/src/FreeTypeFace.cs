using System;
using System.Runtime.InteropServices;

namespace BelraLix
{
    /// <summary>
    /// One open FreeType face. A face over bytes in memory keeps them pinned until it is
    /// disposed, since FreeType reads them in place.
    /// </summary>
    internal sealed class FreeTypeFace : IDisposable
    {
        private GCHandle pinned;

        private FreeTypeFace(IntPtr pointer, GCHandle pinned)
        {
            Pointer = pointer;
            this.pinned = pinned;
        }

        /// <summary>The FT_Face; zero once disposed.</summary>
        public IntPtr Pointer { get; private set; }

        /// <summary>
        /// Opens face <paramref name="faceIndex"/> of the source, from its file when it has one;
        /// null when the bytes are no font or have no such face. Initializes FreeType if needed.
        /// </summary>
        public static unsafe FreeTypeFace TryCreate(FontSource source, int faceIndex)
        {
            if (!FT.IsInitialized)
            {
                FT.Initialize();
            }

            if (source.FilePath != null)
            {
                IntPtr fromFile = FT.NewFace(source.FilePath, faceIndex);
                return fromFile == IntPtr.Zero ? null : new FreeTypeFace(fromFile, default);
            }

            byte[] data = source.Data;
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            IntPtr face = FT.NewMemoryFace((byte*)handle.AddrOfPinnedObject(), data.Length, faceIndex);
            if (face == IntPtr.Zero)
            {
                handle.Free();
                return null;
            }
            return new FreeTypeFace(face, handle);
        }

        public void Dispose()
        {
            if (Pointer == IntPtr.Zero)
            {
                return;
            }
            FT.DoneFace(Pointer);
            Pointer = IntPtr.Zero;
            if (pinned.IsAllocated)
            {
                pinned.Free();
            }
        }
    }
}
