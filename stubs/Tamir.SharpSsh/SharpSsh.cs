// A small replacement for SharpSSH (namespace Tamir.SharpSsh), written for Welveno on top of
// SSH.NET. It keeps only the members Welveno uses: password-authenticated SCP uploads with
// progress and end-of-transfer events.

using System;
using System.IO;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Tamir.SharpSsh
{
    /// <summary>Reports the progress or the end of one file transfer.</summary>
    public delegate void FileTransferEvent(string src, string dst, int transferredBytes, int totalBytes, string message);

    /// <summary>A file transfer over SSH to one host as one user.</summary>
    public abstract class SshTransferProtocolBase
    {
        protected SshTransferProtocolBase(string host, string user)
        {
            Host = host;
            User = user;
        }

        public string Host { get; }
        public string User { get; }
        public string Password { get; set; }

        /// <summary>Raised, on the uploading thread, as bytes of the current file are sent.</summary>
        public event FileTransferEvent OnTransferProgress;

        /// <summary>Raised, on the uploading thread, once a file has been sent completely.
        /// A handler may start the next Put on the same connection.</summary>
        public event FileTransferEvent OnTransferEnd;

        public abstract bool Connected { get; }
        public abstract void Connect();
        public abstract void Close();

        /// <summary>Uploads a local file; returns once it is sent (and OnTransferEnd has run).</summary>
        public abstract void Put(string localPath, string remotePath);

        protected void SendTransferProgress(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
            OnTransferProgress?.Invoke(src, dst, transferredBytes, totalBytes, message);
        }

        protected void SendTransferEnd(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
            OnTransferEnd?.Invoke(src, dst, transferredBytes, totalBytes, message);
        }
    }

    /// <summary>SCP uploads on port 22 with password authentication.</summary>
    public class Scp : SshTransferProtocolBase
    {
        private const int Port = 22;

        private ScpClient client;

        // The file the current Put sends, for the Uploading handler.
        private string currentSrc;
        private string currentDst;

        public Scp(string host, string user) : base(host, user)
        {
        }

        public override bool Connected
        {
            get { return client != null && client.IsConnected; }
        }

        public override void Connect()
        {
            Close();
            client = new ScpClient(Host, Port, User, Password ?? "");
            client.Uploading += OnUploading;
            try
            {
                client.Connect();
            }
            catch
            {
                Close();
                throw;
            }
        }

        public override void Put(string localPath, string remotePath)
        {
            ScpClient scp = client;
            if (scp == null || !scp.IsConnected)
            {
                throw new InvalidOperationException("Not connected.");
            }

            FileInfo file = new FileInfo(localPath);
            int total = (int) file.Length;
            currentSrc = localPath;
            currentDst = remotePath;
            scp.Upload(file, remotePath);

            // Raised after Upload has returned, so a handler that calls Put again starts a fresh
            // transfer on the same connection.
            SendTransferEnd(localPath, remotePath, total, total, "Transfer ended");
        }

        public override void Close()
        {
            ScpClient scp = client;
            client = null;
            if (scp == null)
            {
                return;
            }

            scp.Uploading -= OnUploading;
            try
            {
                if (scp.IsConnected)
                {
                    scp.Disconnect();
                }
            }
            finally
            {
                scp.Dispose();
            }
        }

        private void OnUploading(object sender, ScpUploadEventArgs e)
        {
            SendTransferProgress(currentSrc, currentDst, (int) e.Uploaded, (int) e.Size, "Uploading");
        }
    }
}
