using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace FileTransfer
{
    /// <summary>
    /// Downloads the files of a new version from the update server, block by block, into the buffer
    /// folder, checking each block's data signature and each file's signature and hash against the
    /// public key. Progress and cancellation go through the BackgroundWorker that runs it.
    /// Error numbers: -9 file signature not verified, -18 data signature not verified, -19 saving a
    /// block in the temp file failed, -20 getting block data from the server failed, -21 canceled.
    /// </summary>
    public class GetVerFilesClient
    {
        private string serv_uri;
        private int num_tries;
        private string buffer_dir;
        private BackgroundWorker worker;
        private DoWorkEventArgs work_args;
        private string public_key;
        private int err_no;
        private string err_msg = "";

        /// <param name="numTries">How many times a block is asked for before the download fails.</param>
        public GetVerFilesClient(string servUri, int numTries, string bufferDir, BackgroundWorker worker, DoWorkEventArgs e)
        {
            serv_uri = servUri;
            num_tries = numTries;
            buffer_dir = bufferDir;
            this.worker = worker;
            work_args = e;
        }

        public void SetPublicKey(string rsaPublicKey)
        {
            public_key = rsaPublicKey;
        }

        /// <summary>
        /// Opens an update request on the server (its id and sequence number come back in
        /// updateReqId and autoUpdateSeq) and downloads files into the buffer folder; tempFiles holds
        /// the downloaded copies in the order of files. Returns 0, or the error number.
        /// </summary>
        public int DownloadNewVersion(string lastestVersion, string currVersion, string clientGuiID, string taxCodes, DownloadFileInfo[] files, out string[] tempFiles, out string updateReqId, out int autoUpdateSeq)
        {
            tempFiles = new string[files.Length];
            updateReqId = "";
            autoUpdateSeq = 0;
            try
            {
                XmlDocument reply = Call(serv_uri, "BeginUpdate", "lastestVersion", lastestVersion, "currVersion", currVersion, "clientGuiID", clientGuiID, "taxCodes", taxCodes);
                updateReqId = reply.SelectSingleNode("/BeginUpdateResult/UpdateReqId").InnerText;
                autoUpdateSeq = int.Parse(reply.SelectSingleNode("/BeginUpdateResult/AutoUpdateSeq").InnerText);
                Directory.CreateDirectory(buffer_dir);
            }
            catch (Exception ex)
            {
                Foundation.Log.LogEvent("DownloadNewVersion", ex);
                return Fail(-20, "Could not begin the update: " + ex.Message);
            }

            int total_size = (int)(files.Sum(f => f.FileSize) / 1024);
            long downloaded = 0;
            for (int i = 0; i < files.Length; i++)
            {
                DownloadFileInfo f = files[i];
                if (!f.IsSignedFor(public_key, f.FileSize, f.FileHash))
                    return Fail(-9, "File signature not verified: " + f.FileName);
                tempFiles[i] = Path.Combine(buffer_dir, i + "_" + Path.GetFileName(DownloadFileInfo.LocalPath("", f.FileName)));
                int num_blocks = f.BlockSize > 0 ? (int)((f.FileSize + f.BlockSize - 1) / f.BlockSize) : 0;
                try
                {
                    using (FileStream fs = new FileStream(tempFiles[i], FileMode.Create))
                    {
                        for (int block = 0; block < num_blocks; block++)
                        {
                            if (worker.CancellationPending)
                            {
                                work_args.Cancel = true;
                                return Fail(-21, "Download canceled");
                            }
                            byte[] data = GetBlock(lastestVersion, updateReqId, f, block);
                            if (data == null)
                                return err_no;
                            fs.Write(data, 0, data.Length);
                            downloaded += data.Length;
                            worker.ReportProgress(i * 100 / files.Length, new DownloadProgress(total_size, files.Length, (int)(downloaded / 1024), i, f.FileName));
                        }
                    }
                }
                catch (IOException ex)
                {
                    Foundation.Log.LogEvent("DownloadNewVersion", ex);
                    return Fail(-19, "Saving block in temp file failed: " + f.FileName);
                }
                if (DownloadFileInfo.HashFile(tempFiles[i]) != f.FileHash)
                    return Fail(-9, "File signature not verified: " + f.FileName);
                worker.ReportProgress((i + 1) * 100 / files.Length, new DownloadProgress(total_size, files.Length, (int)(downloaded / 1024), i + 1, f.FileName));
            }
            return 0;
        }

        /// <summary>Asks for one block up to num_tries times; null when every try failed.</summary>
        private byte[] GetBlock(string version, string updateReqId, DownloadFileInfo f, int block)
        {
            for (int t = 0; t < num_tries; t++)
            {
                try
                {
                    XmlDocument reply = Call(serv_uri, "GetBlock", "updateReqId", updateReqId, "version", version, "fileName", f.FileName, "block", block.ToString());
                    byte[] data = Convert.FromBase64String(reply.SelectSingleNode("/GetBlockResult/Data").InnerText);
                    if (DownloadFileInfo.Verify(public_key, data, reply.SelectSingleNode("/GetBlockResult/Signature").InnerText))
                        return data;
                    Fail(-18, "Data signature not verified: " + f.FileName + ", block " + block);
                }
                catch (Exception ex)
                {
                    Foundation.Log.LogEvent("GetBlock", ex);
                    Fail(-20, "Getting block data from server failed: " + f.FileName + ", block " + block);
                }
            }
            return null;
        }

        /// <summary>Tells the server how the update ended.</summary>
        public void SendUpdateResult(bool isSuccess, string updateReqId, string clientGuiID, string taxCodes, string currVersion, int autoUpdateSeq)
        {
            try
            {
                Call(serv_uri, "SendUpdateResult", "ok", isSuccess ? "1" : "0", "updateReqId", updateReqId, "clientGuiID", clientGuiID, "taxCodes", taxCodes, "currVersion", currVersion, "autoUpdateSeq", autoUpdateSeq.ToString());
            }
            catch (Exception ex)
            {
                Foundation.Log.LogEvent("SendUpdateResult", ex);
            }
        }

        public int GetErrNo()
        {
            return err_no;
        }

        public string GetErrorMsg()
        {
            return err_msg;
        }

        private int Fail(int errNo, string errMsg)
        {
            err_no = errNo;
            err_msg = errMsg;
            return errNo;
        }

        /// <summary>
        /// One call to the update server: an HTTP POST of the operation and its arguments as form
        /// fields; the server answers XML.
        /// </summary>
        internal static XmlDocument Call(string serverUri, string operation, params string[] namesAndValues)
        {
            NameValueCollection values = new NameValueCollection();
            values.Add("op", operation);
            for (int i = 0; i < namesAndValues.Length; i += 2)
                values.Add(namesAndValues[i], namesAndValues[i + 1]);
            using (WebClient client = new WebClient())
            {
                XmlDocument reply = new XmlDocument();
                reply.LoadXml(Encoding.UTF8.GetString(client.UploadValues(serverUri, "POST", values)));
                return reply;
            }
        }
    }
}
