/*
 * Turns a serialized root plus path into a file path or URL, and loads the document text as a
 * Rope. Load picks a route from the resolved location. A URL goes through an asynchronous
 * UnityWebRequest wrapped in WebLoad. A local path is read synchronously through FileTextSource
 * and handed to the callback before Load returns. The returned handle is null for local reads and
 * cancels the pending request for remote ones.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace BelraLix
{
    /// <summary>Owned reference document path, encoding, and file backend state.</summary>
    [Serializable]
    public sealed partial class FileDocumentSource : DocumentSource
    {
        [SerializeField, StateProperty] DocumentPathRoot root = DocumentPathRoot.StreamingAssets;

        [SerializeField, StateProperty, Tooltip("Path relative to the root, or the whole path for an absolute root.")]
        string path = string.Empty;

        [SerializeField, StateProperty] TextFileEncoding encoding;
        [SerializeField, StateProperty] FileTextBackend backend;

        public static string RootLocation(DocumentPathRoot root)
        {
            switch (root)
            {
                case DocumentPathRoot.StreamingAssets: return Application.streamingAssetsPath;
                case DocumentPathRoot.PersistentData: return Application.persistentDataPath;
                case DocumentPathRoot.Data: return Application.dataPath;
                case DocumentPathRoot.TemporaryCache: return Application.temporaryCachePath;
                // Roots not listed here yield an empty string, and Combine then returns the path
                // unchanged, as the whole location.
                default: return string.Empty;
            }
        }

        public static bool IsUrl(string location)
        {
            return location != null && location.Contains("://");
        }

        public override bool IsEmpty => string.IsNullOrEmpty(path);

        /// <summary>Absolute URL or file path of the resolved location.</summary>
        public string ResolvedLocation
        {
            get
            {
                if (string.IsNullOrEmpty(path))
                {
                    return string.Empty;
                }
                return Combine(RootLocation(root), path);
            }
        }

        public bool IsRemote => IsUrl(ResolvedLocation);

        static string Combine(string rootLocation, string relative)
        {
            if (string.IsNullOrEmpty(rootLocation))
            {
                return relative ?? string.Empty;
            }
            if (string.IsNullOrEmpty(relative))
            {
                return rootLocation;
            }
            if (IsUrl(rootLocation))
            {
                return rootLocation.TrimEnd('/') + "/" + relative.Replace('\\', '/').TrimStart('/');
            }
            // Path.Combine returns the relative part alone when it is itself rooted.
            return System.IO.Path.Combine(rootLocation, relative);
        }

        public override IDisposable Load(ScanProfile profile, Action<Rope> onLoaded)
        {
            if (onLoaded == null) throw new ArgumentNullException(nameof(onLoaded));
            string location = ResolvedLocation;
            if (string.IsNullOrEmpty(location))
            {
                throw new InvalidOperationException("FileDocumentSource has no path.");
            }
            if (IsUrl(location))
            {
                return new WebLoad(location, profile, encoding, onLoaded);
            }
            // Nothing is left pending here, so there is nothing to cancel and null is returned.
            onLoaded(FileTextSource.Load(location, profile, encoding, backend));
            return null;
        }

        sealed class WebLoad : IDisposable
        {
            UnityWebRequest request;
            bool canceled;

            public WebLoad(string url, ScanProfile profile, TextFileEncoding encoding, Action<Rope> onLoaded)
            {
                request = UnityWebRequest.Get(url);
                request.SendWebRequest().completed += _ =>
                {
                    // Clearing the field before disposing means a later Dispose will not call
                    // Abort on an already disposed request.
                    UnityWebRequest owned = request;
                    request = null;
                    using (owned)
                    {
                        // A canceled load still disposes the request but never invokes onLoaded.
                        if (canceled)
                        {
                            return;
                        }
                        if (owned.result != UnityWebRequest.Result.Success)
                        {
                            // The exception is raised inside the completion callback, after Load
                            // has returned, so the caller of Load cannot catch it there.
                            throw new IOException("Document '" + url + "' failed to load: " + owned.error);
                        }
                        onLoaded(FileTextSource.FromBytes(owned.downloadHandler.data, profile, encoding));
                    }
                };
            }

            public void Dispose()
            {
                // Setting the flag before Abort ensures that if the completion handler runs
                // afterwards it skips onLoaded.
                canceled = true;
                request?.Abort();
            }
        }
    }
}
