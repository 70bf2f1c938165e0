// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity web request module); written from Unity's
// documentation and this project's callers, not Unity's code. The machine has no network: a file:// address is
// read from disk, any other address fails as a connection error. The request completes in the next frame.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        UnityWebRequestAsyncOperation m_Operation;

        public string url { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public bool isDone => m_Operation != null && m_Operation.isDone;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Action complete = null;
            complete = () =>
            {
                StandIn.Host.EarlyUpdate -= complete;
                if (!m_Operation.isDone) Finish();
            };
            StandIn.Host.EarlyUpdate += complete;
            return m_Operation;
        }

        void Finish()
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile && File.Exists(uri.LocalPath))
            {
                downloadHandler.data = File.ReadAllBytes(uri.LocalPath);
                result = Result.Success;
            }
            else
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
            m_Operation.Complete();
        }

        /// <summary>A request still in progress ends at once as a connection error, "Request aborted".</summary>
        public void Abort()
        {
            if (m_Operation == null || m_Operation.isDone) return;
            result = Result.ConnectionError;
            error = "Request aborted";
            m_Operation.Complete();
        }

        public void Dispose() => Abort();
    }
}
