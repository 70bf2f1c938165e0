using UnityEngine;

namespace BelraLix {
    /// <summary>
    /// The active cameras of the frame in progress, gathered once and shared by
    /// everything that needs them. The gather runs once per frame the moment
    /// anything asks, so a consumer's view of the set is settled for that frame
    /// and a camera that starts rendering mid-frame joins the next one.
    /// </summary>
    internal static class FrameCameras {
        private static Camera[] cameras = new Camera[8];
        private static Plane[][] frusta = Frusta(8);
        private static int frame = -1;
        private static int count;

        internal static int Gather() {
            // Once per frame, so cameras enabled later in the frame are seen only on the next
            // frame's first call.
            if (frame == CoreLoop.Frame) return count;
            frame = CoreLoop.Frame;
            int active = Camera.allCamerasCount;
            if (cameras.Length < active) {
                // Twice the active count leaves headroom, so a few added cameras do not
                // reallocate. The existing plane arrays are carried over into the larger table.
                cameras = new Camera[active * 2];
                frusta = Frusta(cameras.Length, frusta);
            }

            int all = Camera.GetAllCameras(cameras);
            count = 0;
            for (int i = 0; i < all; i++) {
                Camera camera = cameras[i];
                if (camera == null || !camera.isActiveAndEnabled) continue;
                // Compacts in place, which is safe because count never exceeds i, so a write never
                // overtakes an unread entry.
                cameras[count] = camera;
                GeometryUtility.CalculateFrustumPlanes(camera, frusta[count]);
                count++;
            }

            return count;
        }

        /// <summary>
        /// Valid only below the count the last Gather returned. Entries past it may hold stale or
        /// inactive cameras.
        /// </summary>
        internal static Camera CameraAt(int index) => cameras[index];
        internal static Plane[] FrustumAt(int index) => frusta[index];

        private static Plane[][] Frusta(int length, Plane[][] kept = null) {
            Plane[][] frusta = new Plane[length][];
            for (int i = 0; i < length; i++)
                frusta[i] = kept != null && i < kept.Length ? kept[i] : new Plane[6];
            return frusta;
        }
    }
}
