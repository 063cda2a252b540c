/*
 * A WinForms updater screen that, on load, ends every running HTKK process, gathers a client id
 * and the folder names under DataFiles, and reads connection settings from AppSchedulerCf.xml. It
 * then starts a BackgroundWorker. The worker first replays any pending rollback recorded in
 * Rollback\Rollback.xml. It then checks that the server answers, asks CurrVersionMgt for the
 * latest version and its file list, and downloads the differing files through GetVerFilesClient
 * into a per-run buffer folder. The worker hands its outcome to the UI thread through the
 * update_result and update_msg fields, which bw_RunWorkerCompleted reads. Success stamps the
 * config and relaunches either this updater or HTKK.exe. A failure that leaves files locked offers
 * rollback retries through CheckRollBack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Threading;

using System.Windows.Forms;
using System.Xml;
using Foundation;
using System.Net;

using System.Diagnostics;
using FileTransfer;
using System.IO.Compression;
using System.Globalization;
using Client_VersionUpdate;
using System.Reflection;
using Ionic.Zip;

using Ionic.Zlib;

namespace HTKK.Forms
{
    public class frmFormStartTest : Form
    {
        /// <summary>
        /// Created in the constructor from rootPath and its version subfolder; both isNewVersion
        /// and bw_DoWork query it.
        /// </summary>
        private CurrVersionMgt version_mgt = null;
        /// <summary>
        /// Default server address, replaced at load when the config has a UrlAutoUpdates node.
        /// </summary>
        private string admin_serv_uri = "http://203.0.113.10:81/ServerBalancer.asmx";
        /// <summary>
        /// Compared with "1" in IsConnectServer to decide whether a proxy is used; isUser gates
        /// proxy credentials the same way.
        /// </summary>
        private string isProxy = String.Empty;
        private string isUser = String.Empty;
        private string userName = String.Empty;
        private string pass = String.Empty;
        private string appver = String.Empty;
        private string timeExcute = String.Empty;
        private string proxy = String.Empty;
        private string port = String.Empty;
        /// <summary>
        /// DataFiles subfolder names joined by "&lt;br/&gt;", sent with every server call; stays
        /// empty when the folder is missing or has no subfolders.
        /// </summary>
        private string tax_code = String.Empty;
        /// <summary>
        /// Filled at load from HTKKSecurity.GetHDDSerialNo and passed to every server call.
        /// </summary>
        private string clientGuiID = String.Empty;
        private GetVerFilesClient get_client;

        private string app_dir;
        /// <summary>
        /// Outcome code read by bw_RunWorkerCompleted: 0 means done (downloaded, or no current
        /// version), 1 means nothing to fetch, and -1 means failure.
        /// </summary>
        private int update_result;
        private string update_msg;
        private string lastest_version_code;
        /// <summary>
        /// Out value of CheckLastestVersion; it is filled first by isNewVersion and again by the
        /// worker.
        /// </summary>
        private FileTransfer.DownloadFileInfo[] down_file_info_list;
        /// <summary>
        /// Last file name written to the log, so the progress handler logs each file once rather
        /// than on every report.
        /// </summary>
        private string fileNameOld = "";
		/// <summary>
		/// Single worker shared by the automatic start in Load and the continue button; both guard
		/// with IsBusy before starting it.
		/// </summary>
		BackgroundWorker bw = new BackgroundWorker();
        /// <summary>
        /// AppVersion from the config; it stays empty when that node is absent.
        /// </summary>
        private string curr_version = String.Empty;
        /// <summary>
        /// Set by the worker from Rollback.xml so that later retries in CheckRollBack restore the
        /// same version.
        /// </summary>
        private string rollback_version = String.Empty;


        public frmFormStartTest()
        {
            InitializeComponent();
            // rootPath is the parent of the startup folder, so an updater in C:\App\Updater works
            // on C:\App.
            rootPath = Application.StartupPath.Substring(0, Application.StartupPath.LastIndexOf("\\"));
            version_mgt = new CurrVersionMgt(rootPath, rootPath + "\\version");
            rootProject = rootPath + "\\Project";
            // The folder must exist before the embedded archive can be extracted into it.
            if (!Directory.Exists(rootPath + "\\Rollback"))
                Directory.CreateDirectory(rootPath + "\\Rollback");
            // Seeding only happens when Rollback.xml is missing: the embedded Rollback resource is
            // written to a temp zip and fully extracted, overwriting files already present.
            if (!File.Exists(rootPath + "\\Rollback\\Rollback.xml"))
            {
                string zipPath = Path.Combine(Path.GetTempPath(), "Rollback.zip");
                File.WriteAllBytes(zipPath, Client_VersionUpdate.Properties.Resources.Rollback);
                if (File.Exists(zipPath))
                {
                    using (ZipFile zip = ZipFile.Read(zipPath))
                    {
                        zip.ExtractAll(rootPath + "\\Rollback", ExtractExistingFileAction.OverwriteSilently);
                    }
                }
            }
            // random is static and must be set here, before RandomString runs on the next line.
            random = new Random();
            bufferRandom = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff", System.Globalization.CultureInfo.InvariantCulture);
            // The timestamp loses its dashes, colons and spaces, which leaves 17 digits; then 8
            // random characters are appended, so the name is "buffer_" followed by 25 characters
            // and differs on each run.
            bufferRandom = "buffer_" + bufferRandom.Replace("-", "").Replace(":", "").Replace(" ", "") + RandomString(8);

        }

        void frmFormStart_Load(object sender, EventArgs e)
        {

            // InitializeComponent also wires this handler, so it runs twice; its body is empty.
            this.FormClosing += new FormClosingEventHandler(frmFormStart_FormClosing);

            // tắt chương trình khác
            Process[] procs = Process.GetProcessesByName("HTKK");
            // Every process named HTKK is killed so that its files can be replaced or rolled back.
            foreach (Process proc in procs)
            {
                proc.Kill();
            }

            clientGuiID = HTKKSecurity.GetHDDSerialNo();
            DirectoryInfo dirDataFiles = new DirectoryInfo(rootPath + "\\DataFiles");
            if (dirDataFiles.Exists)
            {
                DirectoryInfo[] dirs;
                dirs = dirDataFiles.GetDirectories();
                if (dirs.Length > 0)
                {
                    foreach (DirectoryInfo d in dirs)
                    {
                        tax_code += d.Name + "<br/>";
                    }
                    // Drops the trailing five-character "<br/>", so "A<br/>B<br/>" becomes
                    // "A<br/>B".
                    tax_code = tax_code.Substring(0, tax_code.Length - 5);
                }
            }

            XmlDocument xmlDoc = new XmlDocument();
            string strPathCf = Application.StartupPath + "\\AppSchedulerCf.xml";
            if (File.Exists(strPathCf))
            {
                // Each node is optional, and a missing one keeps the field default. Every value
                // except IsProxy, IsUser and AppVersion goes through HTKKSecurity.Decrypt.
                xmlDoc.Load(strPathCf);
                if (xmlDoc.SelectNodes("/AppSchedule/Task/UrlAutoUpdates").Count > 0)
                {
                    admin_serv_uri = HTKKSecurity.Decrypt(xmlDoc.SelectNodes("/AppSchedule/Task/UrlAutoUpdates")[0].InnerText);
                }
                if (xmlDoc.SelectNodes("/AppSchedule/Task/UserName").Count > 0)
                {
                    userName = HTKKSecurity.Decrypt(xmlDoc.SelectNodes("/AppSchedule/Task/UserName")[0].InnerText);
                }
                if (xmlDoc.SelectNodes("/AppSchedule/Task/PassWord").Count > 0)
                {
                    pass = HTKKSecurity.Decrypt(xmlDoc.SelectNodes("/AppSchedule/Task/PassWord")[0].InnerText);
                }
                if (xmlDoc.SelectNodes("/AppSchedule/Task/Proxy").Count > 0)
                {
                    proxy = HTKKSecurity.Decrypt(xmlDoc.SelectNodes("/AppSchedule/Task/Proxy")[0].InnerText);
                }
                if (xmlDoc.SelectNodes("/AppSchedule/Task/Port").Count > 0)
                {
                    port = HTKKSecurity.Decrypt(xmlDoc.SelectNodes("/AppSchedule/Task/Port")[0].InnerText);
                }
                if (xmlDoc.SelectNodes("/AppSchedule/Task/IsProxy").Count > 0)
                {
                    isProxy = xmlDoc.SelectNodes("/AppSchedule/Task/IsProxy")[0].InnerText;
                }
                if (xmlDoc.SelectNodes("/AppSchedule/Task/IsUser").Count > 0)
                {
                    isUser = xmlDoc.SelectNodes("/AppSchedule/Task/IsUser")[0].InnerText;
                }
                if (xmlDoc.SelectNodes("/AppSchedule/Task/AppVersion").Count > 0)
                {
                    curr_version = xmlDoc.SelectNodes("/AppSchedule/Task/AppVersion")[0].InnerText;
                }
            }
            // isNewVersion calls the server synchronously on the UI thread before the worker
            // starts, and it decides whether panelUpdate is shown.
            if (isNewVersion())
            {

                panelUpdate.Visible = true;
                setFormUpdate(true);
                btUpdate.Visible = true;
                btStop.Visible = false;
                btCancel.Visible = false;

            }
            else
            {
                panelUpdate.Visible = false;
            }   

            // The worker starts below whatever isNewVersion returned; when it found no newer
            // version, panelUpdate stays hidden while the worker runs.
            setFormUpdate(false);
            
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            app_dir = AppDomain.CurrentDomain.BaseDirectory;
            update_msg = "";
            if (!bw.IsBusy)
            {
                bw.RunWorkerAsync();
            }
            btStop.Visible = true;
            btUpdate.Visible = false;
            setFormUpdate(true);
        }
        // Check into rollback
        static List<FileInfo> listRollbackErorr = new List<FileInfo>();

        #region "Nhũng hàm sự kiện thông thường"

        void frmFormStart_FormClosing(object sender, FormClosingEventArgs e)
        {

        }
        /// <summary>
        /// Starts HTKK.exe from the Project folder and then ends this process immediately.
        /// </summary>
        void btnThoat_Click(object sender, EventArgs e)
        {
            Process.Start(rootProject + "\\HTKK.exe");
            Environment.Exit(0);

        }
        void btnXoa_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Only hides the panel; a running worker continues.
        /// </summary>
        void btCancel_Click(object sender, EventArgs e)
        {
            this.panelUpdate.Visible = false;
        }

        /// <summary>
        /// true shows the progress bar and file count and hides the message label; false does the
        /// reverse and also hides btStop. The true branch leaves btStop alone, so callers set its
        /// visibility.
        /// </summary>
        void setFormUpdate(bool isProcess)
        {
            if (!isProcess)
            {
                this.pgbar1.Visible = false;
                this.lb_process.Visible = false;
                this.lbMessVer.Visible = true;
                this.btStop.Visible = false;
            }
            else
            {
                this.pgbar1.Visible = true;
                this.lb_process.Visible = true;
                this.lbMessVer.Visible = false;
            }

        }
        void btExit_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
        /// <summary>
        /// Same start sequence as Load. The IsBusy check matters because RunWorkerAsync throws
        /// InvalidOperationException while the worker is still running.
        /// </summary>
        void btUpdate_Click(object sender, EventArgs e)
        {
            if (!bw.IsBusy)
            {
                bw.RunWorkerAsync();
            }
            btStop.Visible = true;
            btUpdate.Visible = false;
            setFormUpdate(true);
        }
        #endregion
        #region "Tải và cập nhật"

        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
			// The list is static and shared with CheckRollBack and the completed handler, so it is
			// cleared at the start of each run.
			listRollbackErorr.Clear(); // xóa hết dữ liệu trong listRollback
            BackgroundWorker worker = sender as BackgroundWorker;
            // Public key handed both to CompareCurrWithLastest and to the download client.
            string PublicKeyRSA = "<RSAKeyValue><Modulus>hKjOzGK+iMViqcQCUUQxhujXSAd/RoAPD4qIFze2CVGd439fD+0LlmgsI/CSzjKFMXQJ5s1bmpAK7ZqgvpuFUeit4aa4C/1S/3EPYomit5SYUFLhIgpad0IEBxNMmKYAgAqnUxHhiu6ILefedmXBYJ+5dzDtVpQSuppzP+Vfvbk=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
            // A Status other than "1" marks a pending rollback. RollbackFile adds the files it
            // could not restore to listRollbackErorr, and CheckRollBack then prompts from this
            // worker thread. A missing node throws, and BackgroundWorker reports that exception
            // through e.Error.
            if (File.Exists(rootPath + "\\Rollback\\Rollback.xml"))
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(rootPath + "\\Rollback\\Rollback.xml");
                if (xml.SelectNodes("/Data/Rollback/Status")[0].InnerText != "1")
                {
                    rollback_version = xml.SelectNodes("/Data/Rollback/Version")[0].InnerText;
                    lblTitleUpdateVersionSetText("Cập nhật lại:Phiên bản " + xml.SelectNodes("/Data/Rollback/Version")[0].InnerText);
                    Client_VersionUpdate.Rollback.RollbackFile(xml.SelectNodes("/Data/Rollback/Version")[0].InnerText, rootPath, ref listRollbackErorr);
                    CheckRollBack();
                }
            }

            // A null version yields result 0, which the completed handler treats as a finished
            // update.
            if (curr_version == null)
            {
                lblTitle_Version_bgSetText("Phiên bản: Không tìm thấy" + curr_version);
                update_result = 0;
                update_msg = "Current version is the lastest";
            }
            else
            {
                lblTitle_Version_bgSetText("Phiên bản: " + curr_version);

                // Without a reachable server the worker records a failure and returns, so the
                // completed handler reports it as such.
                if (!IsConnectServer())
                {
                    MessageBox.Show("Không kết nối được đến server.Vui lòng kiểm tra đường truyền internet.");
                    update_result = -1;
                    update_msg = "Could not check version from server";
                    return;
                }

               
                // A nonzero return means the version check failed; on success,
                // lastest_version_code and down_file_info_list are refreshed.
                if (version_mgt.CheckLastestVersion(clientGuiID, tax_code, admin_serv_uri, out lastest_version_code, out down_file_info_list) != 0)
                {
                    update_result = -1;
                    update_msg = "Could not check version from server";
                }
                else
                {
                    lblTitleUpdateVersionSetText("Cập nhật phần mềm: Phiên bản " + lastest_version_code);

                    // dif holds the files that differ from the latest list; null or empty means
                    // that nothing needs downloading.
                    DownloadFileInfo[] dif = version_mgt.CompareCurrWithLastest(down_file_info_list, PublicKeyRSA);
                    if (dif == null || dif.Length == 0)
                    {
                        update_result = 1;
                        update_msg = "All files the same";
                    }
                    else
                    {
                        // Downloads go into rootPath\Buffer\bufferRandom. The worker and its event
                        // args are handed over, and bw_ProgressChanged expects DownloadProgress
                        // objects as the UserState of the reports.
                        get_client = new GetVerFilesClient(admin_serv_uri, 3, rootPath + "\\Buffer\\" + bufferRandom, worker, e);
                        get_client.SetPublicKey(PublicKeyRSA);
                        string[] files;
                        string errorMessage;
                        int noFiles;
                        // A nonzero return means failure: the download result is recorded, the
                        // client error number is mapped to a message (-18, -20, -19 and -9 are
                        // known, and anything else is unknown), and the failure is reported back
                        // to the server with the file count.
                        if (get_client.DownloadNewVersion(lastest_version_code, curr_version, clientGuiID, tax_code, dif, out files, out errorMessage, out noFiles) != 0)
                        {
                            version_mgt.SetDownloadResult(lastest_version_code, true);
                            update_result = -1;

                            switch (get_client.GetErrNo())
                            {
                                case -18: update_msg = "Data signature not verified"; break;
                                case -20: update_msg = "Getting block data from server failed"; break;
                                case -19: update_msg = "Saving block in temp file tailed"; break;
                                case -9: update_msg = "File signature not verified"; break;
                                default: update_msg = "Uknown error"; break;
                            }
                            get_client.SendUpdateResult(false, errorMessage, clientGuiID, tax_code, curr_version, noFiles);
                        }
                        else
                        {
                            update_result = 0;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs on the UI thread because the worker was started from it. Cancellation and
        /// exceptions take priority; otherwise update_result picks the branch.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            if (e.Cancelled == true)
            {
                this.lbMessVer.Text = "Canceled!";

            }
            else if (e.Error != null)
            {
                this.lbMessVer.Text = "Error: " + e.Error.Message;
            }
            else
            {
                switch (update_result)
                {
                    case 0:
                        lbMessVer.Text = "Done!";
                        setUpdateSuccess();
                        break;
                    case 1:
                        lbMessVer.Text = "Done: " + update_msg;
                        setUpdateSuccess();
                        break;
                    // Failure re-enables the buttons. If files still could not be restored, the
                    // user is offered the rollback retry; otherwise a generic failure text
                    // replaces the message.
                    case -1:
                        string strErr = "Failed: " + update_msg;
                        lbMessVer.Text = strErr;
                        btCancel.Enabled = true;
                        btUpdate.Enabled = true;
                        btStop.Visible = false;
                        setFormUpdate(false);
                        // hiển thị thông báo rollback file nếu
		                if (listRollbackErorr.Count > 0)
                        {
                            CheckRollBack();
                        }
                        else
                        {
                            lbMessVer.Text = "Cập nhật không thành công!";
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Kiểm tra Rollback
        /// </summary>
        private void CheckRollBack()
        {
            // Each Yes clears the list and retries RollbackFile with rollback_version, recursing
            // while any files remain. No ends the prompts and leaves the list filled. It can run
            // on the worker thread, which is why it writes the label through lbMessVerSetText.
            if (listRollbackErorr.Count > 0)
            {
                {
                    string s = string.Empty;
                    foreach (FileInfo fi in listRollbackErorr)
                    {
                        // Each file that could not be restored is listed on its own line in the
                        // prompt.
                        s += "\n\r" + fi.Name;
                    }
                    var confirmResult = MessageBox.Show("Cập nhật không thành công.\n\r" + "Vui lòng đóng các file đang mở để thực hiện trở lại phiên bản trước." + s,
                                            "Thông báo",
                                           MessageBoxButtons.YesNo);
                    if (confirmResult == DialogResult.Yes)
                    {
                        listRollbackErorr.Clear();
                        // This retry restores the same version written in Rollback.xml that the
                        // first attempt in bw_DoWork used.
                        Client_VersionUpdate.Rollback.RollbackFile(rollback_version, rootPath, ref listRollbackErorr);
                        if (listRollbackErorr.Count > 0)
                        {
                            CheckRollBack();
                        }
                        else
                        {
                            lbMessVerSetText("Thực hiện trở lại phiên bản " + rollback_version + " thành công!");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Percent uses integer division: 3 of 8 files gives 300 / 8 = 37. A total of zero throws
        /// DivideByZeroException, which the outer catch logs.
        /// </summary>
        void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                DownloadProgress download_progress = (DownloadProgress)e.UserState;

                Int32 total_size = download_progress.GetTotalSize();
                Int32 total_num_files = download_progress.GetTotalNumFiles();
                // Despite its name, test_total_size receives the file count, not the byte size.
                test_total_size = total_num_files.ToString();

                Int32 downloaded_size = download_progress.GetDownloadedSize();
                test_downloaded_size = downloaded_size.ToString();

                Int32 downloaded_num_files = download_progress.GetDownloadedNumFiles();
                lbMessVer.Text = (downloaded_num_files * 100 / total_num_files).ToString() + "%";
                lb_process.Text = downloaded_num_files.ToString() + "/" + total_num_files.ToString() + " files";

                // An out-of-range progress value is swallowed here so that the labels keep
                // updating.
                try
                {
                    pgbar1.Value = (downloaded_num_files * 100 / total_num_files);
                }
                catch
                {
                }
                // Writes one log line per new file name to the day's log: the name is padded to 50
                // characters and the size text is right-aligned in 15.
                if (fileNameOld != download_progress.GetDownFname())
                {
                    WriteLog(DateTime.Now.ToString("ddMMyyyy"), "Log Auto Update", "Download: " + download_progress.GetDownFname().PadRight(50, ' ') + (downloaded_size.ToString() + "Kb").PadLeft(15, ' '));
                    fileNameOld = download_progress.GetDownFname();
                }
            }
            catch (Exception ex)
            {
                Log.LogEvent(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending; the run ends as cancelled only if the code
        /// doing the work checks that flag.
        /// </summary>
        void btStop_Click(object sender, EventArgs e)
        {
            if (bw.WorkerSupportsCancellation == true)
            {
                bw.CancelAsync();
            }
            btStop.Visible = false;
            btUpdate.Visible = true;
        }
        #endregion

        #region "Check hợp lệ chương trình"

        /// <summary>
        /// The local curr_version comes from version_mgt, not from the config field it hides. Three
        /// checks can clear the flag, and each later one overwrites update_result and update_msg.
        /// It returns true only when a current version exists, the server check succeeds and the
        /// two versions differ. Any exception is logged and gives false.
        /// </summary>
        bool isNewVersion()
        {
            try
            {
                bool flag = true;
                string curr_version = version_mgt.GetCurrVersion();
                if (curr_version == null)
                {
                    update_result = 0;
                    update_msg = "Current version is the lastest";
                    flag = false;
                }
                if (version_mgt.CheckLastestVersion(clientGuiID, tax_code, admin_serv_uri, out lastest_version_code, out down_file_info_list) != 0)
                {
                    update_result = -1;
                    update_msg = "Could not check version from server";
                    flag = false;
                }
                if (curr_version == lastest_version_code)
                {
                    update_result = 1;
                    update_msg = "Current version is lastest";
                    flag = false;
                }
                return flag;
            }
            catch (Exception ex)
            {
                Log.LogEvent(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Sends a request with a 30-second timeout, through the configured proxy when isProxy is
        /// "1". Only a 200 OK response counts; exceptions, including those from GetResponse, are
        /// logged and give false.
        /// </summary>
        public bool IsConnectServer()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(admin_serv_uri);
                request.Timeout = 30000;
                request.Credentials = CredentialCache.DefaultNetworkCredentials;
                if (isProxy == "1")
                {
                    WebProxy proxy2 = new WebProxy("http://" + this.proxy + ":" + port, true);
                    if ((isUser == "1") && !string.IsNullOrEmpty(userName))
                    {
                        string[] auth = userName.Split('\\');
                        if (auth.Length > 1)
                            proxy2.Credentials = new NetworkCredential(auth[1], pass, auth[0]);
                        else
                            proxy2.Credentials = new NetworkCredential(auth[0], pass);
                    }
                    request.Proxy = proxy2;
                }
                HttpWebResponse response = request != null ? (HttpWebResponse)request.GetResponse() : null;
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    request = null;
                    response.Close();
                    return true;
                }
                request = null;
                response.Close();
                return false;
            }
            catch (Exception ex)
            {
                Log.LogEvent(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

          /// <summary>
          /// Loads AppSchedulerCf.xml, or AppScheduler.xml when the first is missing, sets
          /// TimeExcute to the current time, and saves to AppSchedulerCf.xml in either case. It
          /// then ends the process after launching the updater again (Yes) or HTKK.exe (No).
          /// Exceptions, such as a missing Task node, are logged and the form stays open.
          /// </summary>
          void setUpdateSuccess()
        {
            try
            {
                btCancel.Enabled = false;
                btUpdate.Visible = true;
                btCancel.Enabled = false;
                btUpdate.Enabled = false;
                setFormUpdate(false);
                XmlDocument xmlDoc = new XmlDocument();
                string strPathCf = Application.StartupPath + "\\AppSchedulerCf.xml";
                if (!File.Exists(strPathCf))
                    strPathCf = Application.StartupPath + "\\AppScheduler.xml";
                xmlDoc.Load(strPathCf);
                XmlNode nodeTask = xmlDoc.SelectNodes("/AppSchedule/Task")[0];
                if (nodeTask.HasChildNodes)
                {
                    foreach (XmlNode nodeChild in nodeTask)
                    {
                        if (nodeChild.Name == "TimeExcute")
                        {
                            nodeChild.InnerText = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                        }
                    }
                }
                strPathCf = Application.StartupPath + "\\AppSchedulerCf.xml";
                using (XmlTextWriter writer = new XmlTextWriter(strPathCf, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    xmlDoc.Save(writer);
                }
                lbMessVer.Text = "Cập nhật thành công!";


                panelUpdate.Visible = false;

                DialogResult confirmResult = MessageBox.Show("Cập nhật phiên bản " + lastest_version_code + " thành công." + "\r\n" + "Bạn muốn test lại không?",
                                                                            "Thông báo",
                                                                           MessageBoxButtons.YesNo);
                if (confirmResult == DialogResult.Yes)
                {
                    Process.Start(Application.StartupPath + "\\Client_VersionUpdate.exe");
                    Environment.Exit(0);                    
                }
                else
                {
                    Process.Start(rootProject + "\\HTKK.exe");
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                Log.LogEvent(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Standard designer disposal of the components container before the base Form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout. btStop and btUpdate share the same location, which is why the code
        /// always shows one and hides the other.
        /// </summary>
        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmFormStart));
            this.panelUpdate = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lbMessVer = new System.Windows.Forms.Label();
            this.pgbar1 = new System.Windows.Forms.ProgressBar();
            this.lb_process = new System.Windows.Forms.Label();
            this.btStop = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblTitleUpdateVersion = new System.Windows.Forms.Label();
            this.btExit = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.btUpdate = new System.Windows.Forms.Button();
            this.lblTitle_Version_bg = new System.Windows.Forms.Label();
            this.panelUpdate.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelUpdate
            // 
            this.panelUpdate.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelUpdate.Controls.Add(this.panel3);
            this.panelUpdate.Controls.Add(this.btStop);
            this.panelUpdate.Controls.Add(this.panel2);
            this.panelUpdate.Controls.Add(this.btExit);
            this.panelUpdate.Controls.Add(this.btCancel);
            this.panelUpdate.Controls.Add(this.btUpdate);
            this.panelUpdate.Location = new System.Drawing.Point(310, 172);
            this.panelUpdate.Name = "panelUpdate";
            this.panelUpdate.Size = new System.Drawing.Size(371, 155);
            this.panelUpdate.TabIndex = 1;
            this.panelUpdate.Visible = false;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.lbMessVer);
            this.panel3.Controls.Add(this.pgbar1);
            this.panel3.Controls.Add(this.lb_process);
            this.panel3.Location = new System.Drawing.Point(7, 40);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(354, 71);
            this.panel3.TabIndex = 7;
            // 
            // lbMessVer
            // 
            this.lbMessVer.AutoSize = true;
            this.lbMessVer.Location = new System.Drawing.Point(51, 29);
            this.lbMessVer.Name = "lbMessVer";
            this.lbMessVer.Size = new System.Drawing.Size(252, 13);
            this.lbMessVer.TabIndex = 2;
            this.lbMessVer.Text = "Có phiên bản mới hơn, bạn nên cập nhật phần mềm";
            // 
            // pgbar1
            // 
            this.pgbar1.Location = new System.Drawing.Point(68, 23);
            this.pgbar1.Name = "pgbar1";
            this.pgbar1.Size = new System.Drawing.Size(187, 23);
            this.pgbar1.TabIndex = 0;
            // 
            // lb_process
            // 
            this.lb_process.AutoSize = true;
            this.lb_process.Location = new System.Drawing.Point(261, 29);
            this.lb_process.Name = "lb_process";
            this.lb_process.Size = new System.Drawing.Size(54, 13);
            this.lb_process.TabIndex = 1;
            this.lb_process.Text = "Loading...";
            // 
            // btStop
            // 
            this.btStop.Location = new System.Drawing.Point(122, 120);
            this.btStop.Name = "btStop";
            this.btStop.Size = new System.Drawing.Size(75, 23);
            this.btStop.TabIndex = 7;
            this.btStop.Text = "Tạm dừng";
            this.btStop.UseVisualStyleBackColor = true;
            this.btStop.Click += new System.EventHandler(this.btStop_Click);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.LightSteelBlue;
            this.panel2.Controls.Add(this.lblTitleUpdateVersion);
            this.panel2.Location = new System.Drawing.Point(3, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(365, 24);
            this.panel2.TabIndex = 3;
            // 
            // lblTitleUpdateVersion
            // 
            this.lblTitleUpdateVersion.AutoSize = true;
            this.lblTitleUpdateVersion.Location = new System.Drawing.Point(6, 5);
            this.lblTitleUpdateVersion.Name = "lblTitleUpdateVersion";
            this.lblTitleUpdateVersion.Size = new System.Drawing.Size(102, 13);
            this.lblTitleUpdateVersion.TabIndex = 0;
            this.lblTitleUpdateVersion.Text = "Cập nhật phần mềm";
            // 
            // btExit
            // 
            this.btExit.Location = new System.Drawing.Point(203, 120);
            this.btExit.Name = "btExit";
            this.btExit.Size = new System.Drawing.Size(75, 23);
            this.btExit.TabIndex = 6;
            this.btExit.Text = "Thoát";
            this.btExit.UseVisualStyleBackColor = true;
            this.btExit.Click += new System.EventHandler(this.btExit_Click);
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(212, 120);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(98, 23);
            this.btCancel.TabIndex = 5;
            this.btCancel.Text = "Không cập nhật";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btUpdate
            // 
            this.btUpdate.Location = new System.Drawing.Point(122, 120);
            this.btUpdate.Name = "btUpdate";
            this.btUpdate.Size = new System.Drawing.Size(75, 23);
            this.btUpdate.TabIndex = 4;
            this.btUpdate.Text = "Tiếp tục";
            this.btUpdate.UseVisualStyleBackColor = true;
            this.btUpdate.Click += new System.EventHandler(this.btUpdate_Click);
            // 
            // lblTitle_Version_bg
            // 
            this.lblTitle_Version_bg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTitle_Version_bg.AutoSize = true;
            this.lblTitle_Version_bg.BackColor = System.Drawing.Color.Transparent;
            this.lblTitle_Version_bg.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle_Version_bg.ForeColor = System.Drawing.Color.DarkRed;
            this.lblTitle_Version_bg.Location = new System.Drawing.Point(901, 502);
            this.lblTitle_Version_bg.Name = "lblTitle_Version_bg";
            this.lblTitle_Version_bg.Size = new System.Drawing.Size(120, 15);
            this.lblTitle_Version_bg.TabIndex = 2;
            this.lblTitle_Version_bg.Text = "Phiên bản: 1.0.95";
            // 
            // frmFormStart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(1034, 582);
            this.Controls.Add(this.lblTitle_Version_bg);
            this.Controls.Add(this.panelUpdate);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmFormStart";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cập nhật phiên bản";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmFormStart_FormClosing);
            this.Load += new System.EventHandler(this.frmFormStart_Load);
            this.panelUpdate.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// timestamp names the file, so "ddMMyyyy" gives one log\&lt;day&gt;.log per day. The
        /// folder is created on demand, lines are appended, and write failures are ignored. The
        /// leading newline plus WriteLine leaves a blank line between entries.
        /// </summary>
        public static void WriteLog(string timestamp, string fnName, string ex)
        {
            string Message = string.Empty;
            Message = Environment.NewLine + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + ": " + fnName + " - " + ex;

            DateTime date = DateTime.Now;
            System.IO.StreamWriter sw = null;
            string f = timestamp + ".log";
            if (!Directory.Exists(System.Windows.Forms.Application.StartupPath + "\\log"))
            {
                Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + "\\log");
            }
            string writerPath = Path.Combine(System.Windows.Forms.Application.StartupPath + "\\log", f);
            try
            {
                sw = new System.IO.StreamWriter(writerPath, true);
                sw.WriteLine(Message);
            }
            catch { }
            finally
            {

                if (sw != null)
                {
                    sw.Dispose();
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Next(0, 36) excludes its upper bound, so every index falls in 0..35 of the 36-character
        /// alphabet.
        /// </summary>
        private string RandomString(int Size)
        {
            string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < Size; i++)
            {
                char ch = chars[random.Next(0, chars.Length)];
                builder.Append(ch);
            }
            return builder.ToString();
        }

        private string rootPath = "";
        private string rootProject = "";
        private string bufferRandom = "";
        /// <summary>
        /// Static, so every new form instance replaces it in its constructor.
        /// </summary>
        private static Random random;

        #region delegate

        /// <summary>
        /// Thay đổi text khi sử lý
        /// </summary>
        /// <param name="stringText">Tiêu đề</param>
        private void lblTitleUpdateVersionSetText(string stringText)
        {
            // Off the UI thread, the call marshals itself through the blocking Invoke and returns;
            // on the UI thread it sets the text directly.
            if (this.lblTitleUpdateVersion.InvokeRequired)
            {
                this.lblTitleUpdateVersion.Invoke(new lblTotalRequestSetTextDelegate(this.lblTitleUpdateVersionSetText), new object[] { stringText });
                return;
            }
            this.lblTitleUpdateVersion.Text = stringText;
        }


        private void lbMessVerSetText(string stringText)
        {
            // Same marshalling pattern as lblTitleUpdateVersionSetText; CheckRollBack relies on it
            // when run from the worker.
            if (this.lbMessVer.InvokeRequired)
            {
                this.lbMessVer.Invoke(new lbMessVerSetTextDelegate(this.lbMessVerSetText), new object[] { stringText });
                return;
            }
            this.lbMessVer.Text = stringText;
        }


        private void lblTitle_Version_bgSetText(string stringText)
        {
            // Same marshalling pattern; bw_DoWork uses it to show the current version from the
            // worker thread.
            if (this.lblTitle_Version_bg.InvokeRequired)
            {
                this.lblTitle_Version_bg.Invoke(new lblTitle_Version_bgSetTextDelegate(this.lblTitle_Version_bgSetText), new object[] { stringText });
                return;
            }
            this.lblTitle_Version_bg.Text = stringText;
        }
        /// <summary>
        /// Delegate types match the three setters' signature so that Invoke can call them back on
        /// the UI thread.
        /// </summary>
        private delegate void lblTotalRequestSetTextDelegate(string stringText);


        private delegate void lbMessVerSetTextDelegate(string stringText);

        private delegate void lblTitle_Version_bgSetTextDelegate(string stringText);
        #endregion

        private Panel panelUpdate;
        private ProgressBar pgbar1;
        private Label lb_process;
        private Panel panel2;
        private Button btExit;
        private Button btUpdate;
        private Label lblTitleUpdateVersion;
        private Panel panel3;
        private Label lbMessVer;
        private Button btStop;
        /// <summary>
        /// Written only by bw_ProgressChanged: the file count here and the downloaded size in the
        /// next field.
        /// </summary>
        private string test_total_size = string.Empty;
        private string test_downloaded_size = string.Empty;
        private Button btCancel;
        private Label lblTitle_Version_bg;
    }
}
