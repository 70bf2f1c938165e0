/*
 * Passes one Request to either of two native entry points and returns a Result that carries the
 * request back with whatever the native side wrote. Build sizes a pixel buffer of four floats per
 * pixel before the call, while Describe leaves pixels null and fills only the plate and info
 * arrays. Both share one error path. A zero return copies the native message into error. Any
 * managed exception, such as an overflowing buffer size or a library that cannot be loaded, puts
 * its message there instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
namespace Blinky.URP
{
    /// <summary>
    /// Builds the projection map, or only describes it, through the native map libraries.
    /// A failed call leaves its message in Result.error.
    /// </summary>
    internal static class BlinkyMap
    {
        #region the native map libraries
        /// <summary>
        /// Native code writes into pixels, plates and info in place, and the float fields of the
        /// request widen to double at the call.
        /// </summary>
        [DllImport("BlinkyMap", EntryPoint = "BlinkyBuild", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int BlinkyBuild(string globe, string lens, int width, int height, int resolution, int zoom, int fov,
                                              double cells, double cell, double pad,
                                              [Out] float[] pixels, [Out] double[] plates, [Out] double[] info,
                                              StringBuilder error, int errorSize);

        [DllImport("BlinkyProjectionData", EntryPoint = "BlinkyDescribe", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int BlinkyDescribe(string globe, string lens, int width, int height, int resolution, int zoom, int fov,
                                                 double cells, double cell, double pad,
                                                 [Out] double[] plates, [Out] double[] info,
                                                 StringBuilder error, int errorSize);

        /// <summary>
        /// Returns a Result in every case, so callers tell success from failure by whether error is
        /// still null.
        /// </summary>
        internal static Result Build(Request request)
        {
            var result = new Result { request = request };
            try
            {
                // Checked multiplication turns an oversize buffer into an OverflowException, which
                // is caught below; for example, 1920 by 1080 gives 1920 * 1080 * 4 = 8,294,400
                // floats.
                result.pixels = new float[checked(request.width * request.height * 4)];
                // The capacity of 2048 is passed as errorSize, so the native side knows how much
                // message text fits.
                var message = new StringBuilder(2048);
                int ok = BlinkyBuild(request.globeSource, request.lensSource, request.width, request.height,
                                     request.resolution, request.zoom, request.fov,
                                     request.cells, request.cell, request.pad,
                                     result.pixels, result.plates, result.info, message, message.Capacity);
                if (ok == 0)
                    result.error = message.ToString();
            }
            catch (Exception e)
            {
                result.error = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Follows the same call pattern as Build without the pixel buffer, so pixels in its Result
        /// stays null.
        /// </summary>
        internal static Result Describe(Request request)
        {
            var result = new Result { request = request };
            try
            {
                var message = new StringBuilder(2048);
                int ok = BlinkyDescribe(request.globeSource, request.lensSource, request.width, request.height,
                                        request.resolution, request.zoom, request.fov,
                                        request.cells, request.cell, request.pad,
                                        result.plates, result.info, message, message.Capacity);
                if (ok == 0)
                    result.error = message.ToString();
            }
            catch (Exception e)
            {
                result.error = e.Message;
            }
            return result;
        }
        #endregion

        #region lens and globe names, by index
        /// <summary>
        /// Names are looked up by position, so reordering entries changes which name a given index
        /// picks.
        /// </summary>
        internal static readonly string[] Lenses =
        {
            "panini", "stereographic", "fisheye1", "fisheye2", "rectilinear", "equirect", "mercator", "hammer",
            "mollweide", "winkeltripel", "sinusoidal", "quincuncial", "cube", "debug", "miller", "cubestereo",
            "cylinder", "eckert1", "eckert4", "eckert5", "fahey", "gallstereo", "gins8", "gumby",
            "kavrayskiy7", "larrivee", "polyconic", "vandergrinten", "wagner6", "winkel1", "winkel2"
        };

        internal static readonly string[] Globes = { "cube", "cube_edge", "cube_corner", "trism", "tetra", "fast" };
        #endregion

        #region build request and result
        /// <summary>
        /// Equals compares every field, including both source strings, and returns false for null.
        /// </summary>
        internal sealed class Request : IEquatable<Request>
        {
            internal int width, height, resolution, globe, lens, zoom, fov;
            internal float cells, cell, pad;
            internal string globeSource, lensSource;
            public bool Equals(Request b)
            {
                return b != null && width == b.width && height == b.height &&
                       resolution == b.resolution && globe == b.globe && lens == b.lens &&
                       zoom == b.zoom && fov == b.fov && cells == b.cells &&
                       cell == b.cell && pad == b.pad && globeSource == b.globeSource && lensSource == b.lensSource;
            }
        }
        internal sealed class Result
        {
            internal Request request;
            internal float[] pixels;
            /// <summary>
            /// Preallocated to the fixed sizes the native calls write into: 6 * 7 = 42 plate values
            /// and seven info values.
            /// </summary>
            internal double[] plates = new double[6 * 7], info = new double[7];
            internal string error;
        }
        #endregion
    }
}
