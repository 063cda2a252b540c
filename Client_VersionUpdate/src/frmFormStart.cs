/*
 * Runs as the updater window. On load it kills running HTKK processes, reads encrypted connection
 * settings from AppSchedulerCf.xml, asks the update server whether a newer version exists, and
 * then runs the download-and-install sequence on a BackgroundWorker. The worker first replays any
 * unfinished rollback recorded in Rollback\Rollback.xml, checks that the server answers, compares
 * server files with local ones through CurrVersionMgt, downloads the differing files with
 * GetVerFilesClient, backs up the current files and installs, rolling back when the install fails.
 * The worker leaves its outcome in the shared fields update_result and update_msg, which
 * bw_RunWorkerCompleted reads on the UI thread to choose between the success path (rewrite config,
 * relaunch HTKK) and a failure message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Net;
using System.Windows.Forms;
using Ionic.Zip;

using System.Reflection;
using System.Management;
using Client_VersionUpdate;

namespace HTKK.Forms
{
    public partial class frmFormStart : Form
    {
      
        /// <summary>
        /// Created anew on each worker run inside bw_DoWork; after a failed download its error
        /// number selects the failure message.
        /// </summary>
        private FileTransfer.GetVerFilesClient get_client;
 
        private string app_dir;
        /// <summary>
        /// Outcome code shared by the worker and the completion handler: 0 means installed, 1 means
        /// nothing needed updating, -1 means failure. isNewVersion writes it too.
        /// </summary>
        private int update_result;
        private string update_msg;

        /// <summary>
        /// Default server URL from the app config; Load replaces it with the decrypted
        /// UrlAutoUpdates value when AppSchedulerCf.xml has that node.
        /// </summary>
        private string admin_serv_uri = System.Configuration.ConfigurationManager.AppSettings["UpdateServerUrl"];
      
        /// <summary>
        /// Filled as an out value by CheckLastestVersion, in isNewVersion and again in the worker;
        /// setUpdateSuccess writes it into AppVersion and uses it to locate the release notes file.
        /// </summary>
        private string lastest_version_code;

        /// <summary>
        /// Server file list for the latest version, compared in the worker with local files to
        /// decide what to download.
        /// </summary>
        private FileTransfer.DownloadFileInfo[] down_file_info_list;
        /// <summary>
        /// One worker shared by Load and btUpdate_Click; the IsBusy checks keep a second run from
        /// starting while one is active.
        /// </summary>
        private BackgroundWorker bw = new BackgroundWorker();

        /// <summary>
        /// Built in the constructor over the install root and its version folder; it answers
        /// version queries and installs downloaded files.
        /// </summary>
        FileTransfer.CurrVersionMgt version_mgt = null;
        private string rootPath = "";
        private string rootProject = "";
        public frmFormStart()
        {
            InitializeComponent();

            // Path.GetDirectoryName drops the last segment, so an updater started from
            // C:\App\Updater gets C:\App as rootPath, the folder holding Project, DataFiles,
            // Rollback and Buffer.
            rootPath = Path.GetDirectoryName(Application.StartupPath);

              version_mgt = new FileTransfer.CurrVersionMgt(rootPath, rootPath + @"\version");
             rootProject = Path.Combine(rootPath, "Project");
            // The Rollback folder must exist before BackupFile and the worker's directory scan use
            // it.
            if (!Directory.Exists(rootPath + @"\Rollback"))
                Directory.CreateDirectory(rootPath + @"\Rollback");
            // With no Rollback.xml present, the embedded Rollback resource is written as a zip to
            // the temp folder and unpacked into Rollback, overwriting same-named files; this seeds
            // the status file bw_DoWork reads.
            if (!File.Exists(rootPath + @"\Rollback\Rollback.xml"))
            {
                File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "Rollback.zip"), Client_VersionUpdate.Properties.Resources.Rollback);
                if (File.Exists(Path.Combine(Path.GetTempPath(), "Rollback.zip")))
                {
                    using (Ionic.Zip.ZipFile zip1 = Ionic.Zip.ZipFile.Read(Path.Combine(Path.GetTempPath(), "Rollback.zip")))
                    {
                        zip1.ExtractAll(rootPath + @"\Rollback", ExtractExistingFileAction.OverwriteSilently);
                    }
                }
               
            }
        }
        /// <summary>
        /// Connection settings filled from AppSchedulerCf.xml in Load; IsConnectServer compares the
        /// two flags with the text "1".
        /// </summary>
        string isProxy = string.Empty;
        string isUser = string.Empty;
        string userName = string.Empty;
        string pass = string.Empty;
        string appver = string.Empty;
        string timeExcute = string.Empty;
        string proxy = string.Empty;
        string port = string.Empty;
        /// <summary>
        /// Names of the DataFiles subfolders joined by "&lt;br/&gt;", sent to the server with
        /// version checks, downloads and result reports.
        /// </summary>
        string tax_code = string.Empty;
        /// <summary>
        /// Last file name logged by bw_ProgressChanged, so each file gets one log line when the
        /// reported name changes.
        /// </summary>
        string fileNameOld = "";
        private string clientGuiID=string.Empty;
        /// <summary>
        /// Version from the AppVersion config node; when empty the worker stops before contacting
        /// the server.
        /// </summary>
        string curr_version = string.Empty;
        /// <summary>
        /// Version to restore on rollback, taken from Rollback.xml or set to curr_version after a
        /// failed install; CheckRollBack retries with it.
        /// </summary>
        string rollback_version = string.Empty;

        private void frmFormStart_Load(object sender, EventArgs e)
        {
            FormClosing += new FormClosingEventHandler(frmFormStart_FormClosing);
       
                // Every running process named HTKK is killed first, so its files are not held open
                // while they are replaced.
                Process[] Processes = Process.GetProcessesByName("HTKK");
                foreach (Process p in Processes)
                {
                   p.Kill();
                }
            
                // The value returned here is the client id passed to the server in version checks,
                // downloads and result reports.
                clientGuiID = Foundation.HTKKSecurity.GetHDDSerialNo();

              
                //get mã số thuế
                DirectoryInfo dic = new DirectoryInfo(rootPath + @"\DataFiles");
                if (dic.Exists)
                {
                    // Each subfolder name is appended with a trailing "<br/>", then the last five
                    // characters, the final "<br/>", are cut off; folders A and B give "A<br/>B".
                    // With no subfolders tax_code stays empty.
                    DirectoryInfo[] dirs = dic.GetDirectories();
                    if (dirs.Length > 0)
                    {
                        foreach (DirectoryInfo dir in dirs)
                        {
                            tax_code = tax_code + dir.Name + "<br/>";
                        }
                        tax_code = tax_code.Substring(0, tax_code.Length - 5);//bỏ đi dấu <br/> cuối cùng
                    }
                }

            //lấy configin

            XmlDocument xmlConfig = new XmlDocument();
            // Only the first match of each path is read and missing nodes keep their defaults; all
            // values except the two flags and AppVersion are stored encrypted. The server URL is
            // replaced here, before isNewVersion uses it.
            string pathConfig = Application.StartupPath + @"\AppSchedulerCf.xml";
            if (File.Exists(pathConfig))
            {
                xmlConfig.Load(pathConfig);
                if (xmlConfig.SelectNodes("/AppSchedule/Task/UrlAutoUpdates").Count > 0)
                    admin_serv_uri = Foundation.HTKKSecurity.Decrypt(xmlConfig.SelectNodes("/AppSchedule/Task/UrlAutoUpdates")[0].InnerText);

                if (xmlConfig.SelectNodes("/AppSchedule/Task/UserName").Count > 0)
                    userName = Foundation.HTKKSecurity.Decrypt(xmlConfig.SelectNodes("/AppSchedule/Task/UserName")[0].InnerText);
                if (xmlConfig.SelectNodes("/AppSchedule/Task/PassWord").Count > 0)
                    pass = Foundation.HTKKSecurity.Decrypt(xmlConfig.SelectNodes("/AppSchedule/Task/PassWord")[0].InnerText);
                if (xmlConfig.SelectNodes("/AppSchedule/Task/Proxy").Count > 0)
                    proxy = Foundation.HTKKSecurity.Decrypt(xmlConfig.SelectNodes("/AppSchedule/Task/Proxy")[0].InnerText);
                if (xmlConfig.SelectNodes("/AppSchedule/Task/Port").Count > 0)
                    port = Foundation.HTKKSecurity.Decrypt(xmlConfig.SelectNodes("/AppSchedule/Task/Port")[0].InnerText);
                if (xmlConfig.SelectNodes("/AppSchedule/Task/IsProxy").Count > 0)
                    isProxy = xmlConfig.SelectNodes("/AppSchedule/Task/IsProxy")[0].InnerText;
                if (xmlConfig.SelectNodes("/AppSchedule/Task/IsUser").Count > 0)
                    isUser = xmlConfig.SelectNodes("/AppSchedule/Task/IsUser")[0].InnerText;
                if (xmlConfig.SelectNodes("/AppSchedule/Task/AppVersion").Count > 0)
                    curr_version = xmlConfig.SelectNodes("/AppSchedule/Task/AppVersion")[0].InnerText;

             
            }
            // isNewVersion contacts the server synchronously on the UI thread; a newer version
            // shows the panel with only the Continue button.
            if (isNewVersion())
            {
                panelUpdate.Visible = true;
                setFormUpdate(true);
                btUpdate.Visible = true;
                btStop.Visible = false;
                btCancel.Visible = false;
            }
            else
                panelUpdate.Visible = false;
            // Runs in both branches, so the message label shows and Stop hides until the lines
            // below switch the panel to progress mode.
            setFormUpdate(false);
            
            // Both flags must be set before RunWorkerAsync, otherwise ReportProgress and
            // CancelAsync throw InvalidOperationException.
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;

            // Handlers are attached once here; btUpdate_Click reuses the same worker, so attaching
            // them again elsewhere would run each twice.
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            app_dir = AppDomain.CurrentDomain.BaseDirectory;

            update_msg = "";

            // The worker starts here without waiting for a button press, so the update sequence
            // begins as soon as the form loads, whatever isNewVersion returned.
            if (!bw.IsBusy)
            {
                bw.RunWorkerAsync();
            }
            btStop.Visible = true;
            btUpdate.Visible = false;
            setFormUpdate(true);
        }
        void frmFormStart_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Starts HTKK.exe from the Project folder and ends the process at once with
        /// Environment.Exit, which skips normal form closing.
        /// </summary>
        private void btnThoat_Click(object sender, EventArgs e)
        {
            Process.Start(rootProject + @"\HTKK.exe");
            Environment.Exit(0);
        }

        private void btnXoa_Click(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Only hides the panel; a running worker keeps going.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            panelUpdate.Visible = false;
        }
        /// <summary>
        /// Switches between progress mode (bar and counter shown, message hidden) and message mode
        /// (message shown; bar, counter and Stop hidden). Callers set the other buttons themselves.
        /// </summary>
        private void setFormUpdate(bool isProcess)
        {
            if (!isProcess)
            {
                pgbar1.Visible = false;
                lb_process.Visible = false;
                lbMessVer.Visible = true;
                btStop.Visible = false;
            }
            else
            {
                pgbar1.Visible = true;
                lb_process.Visible = true;
                lbMessVer.Visible = false;
            }
        }

        /// <summary>
        /// Application.Exit closes forms through the message loop, unlike the Environment.Exit
        /// calls used on the relaunch paths.
        /// </summary>
        private void btExit_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }



        #region AutoUpdate

        /// <summary>
        /// Restarts the same worker after a stop or failure; bw_DoWork repeats the whole sequence,
        /// starting with the rollback check.
        /// </summary>
        private void btUpdate_Click(object sender, EventArgs e)
        {
            if (!bw.IsBusy)
            { 
                bw.RunWorkerAsync();
            }
            btStop.Visible = true;
            btUpdate.Visible = false;
            setFormUpdate(true); 

        }
        /// <summary>
        /// Static list of files that Rollback.RollbackFile could not restore, filled through ref
        /// and shown by CheckRollBack; cleared at the start of each run.
        /// </summary>
        static List<FileInfo> listRollbackErorr = new List<FileInfo>();
        /// <summary>
        /// Runs on a pool thread, so labels are set through the Invoke setters and every exit path
        /// must set update_result before returning; an exception thrown here reaches
        /// bw_RunWorkerCompleted as e.Error.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            listRollbackErorr.Clear();
            // A Status other than "1" marks an unfinished rollback, replayed with the Version
            // recorded in the file before any update. A missing Status or Version node throws when
            // read.
            if (File.Exists(rootPath + @"\Rollback\Rollback.xml"))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(rootPath + @"\Rollback\Rollback.xml");
                if (doc.SelectNodes("/Data/Rollback/Status")[0].InnerText != "1")
                {
                    rollback_version = doc.SelectNodes("/Data/Rollback/Version")[0].InnerText;
                    lblTitleUpdateVersionSetText("Cập nhật lại:Phiên bản " + doc.SelectNodes("/Data/Rollback/Version")[0].InnerText);
                    Rollback.RollbackFile(doc.SelectNodes("/Data/Rollback/Version")[0].InnerText, rootPath, ref listRollbackErorr);
                    CheckRollBack();
                }
            }
            // Without a known current version nothing is checked; result 0 still sends the
            // completion handler down the success path.
            if (string.IsNullOrEmpty(curr_version))
            {
                lblTitle_Version_bgSetText("Phiên bản: Không tìm thấy" + curr_version);
                update_result = 0;
                update_msg = "Current version is the lastest";
                return;
            }
                     lblTitle_Version_bgSetText("Phiên bản: " + curr_version);
            
                // This returns with update_result set to -1, so the completion handler reports a
                // failure.
                if (!IsConnectServer())
                {
                    
                    MessageBox.Show("Không kết nối được đến server.Vui lòng kiểm tra đường truyền internet.");
                    update_result = -1;
                    update_msg = "Could not connect to server";
                    return;
                }

                // The worker and the DoWork args are handed to GetVerFilesClient below.
                BackgroundWorker worker = sender as BackgroundWorker;

                   // UpdatePublicKey from the app config goes both to the file comparison and to
                   // the download client.
                   string public_key = System.Configuration.ConfigurationManager.AppSettings["UpdatePublicKey"];

                // The server is asked again here even though isNewVersion already asked; a
                // non-zero return ends the run as a failure.
                if (version_mgt.CheckLastestVersion(clientGuiID, tax_code, admin_serv_uri, out lastest_version_code, out down_file_info_list) != 0)
                {
                    update_result = -1;
                    update_msg = "Could not check version from server";
                    return;
                }	

                lblTitleUpdateVersionSetText("Cập nhật phần mềm: Phiên bản "+ lastest_version_code);

                
                // Only files that must be fetched come back; null or empty means the install
                // already matches, giving result 1.
                FileTransfer.DownloadFileInfo[] act_down_files = version_mgt.CompareCurrWithLastest(down_file_info_list, public_key);

                if (act_down_files == null || act_down_files.Length == 0)
                {
                    update_result = 1;
                    update_msg = "All files the same";
                    return;
                }
                // Downloaded data is buffered under the Buffer folder of the install root.
                get_client = new FileTransfer.GetVerFilesClient(admin_serv_uri, 3, rootPath + "\\Buffer", worker, e);
                get_client.SetPublicKey(public_key);

                string[] lst_temp_files;

                string update_reqid;

                int auto_update_seq;

                // On success lst_temp_files lists the downloaded temp files for UpdateVersion, and
                // update_reqid with auto_update_seq identify this attempt in SendUpdateResult.
                if (get_client.DownloadNewVersion(lastest_version_code, curr_version, clientGuiID, tax_code, act_down_files, out lst_temp_files, out update_reqid, out auto_update_seq) != 0)
                {

                    int get_client_errno = get_client.GetErrNo();
                    string get_client_errmsg = get_client.GetErrorMsg();

                    version_mgt.SetDownloadResult(lastest_version_code, true);

                    update_result = -1;

                    // Error numbers -9, -18, -20 and -19 each map to a message and any other gives
                    // a generic one; the failure is then reported to the server.
                    switch (get_client.GetErrNo())
                    {
                        case -9:
                            update_msg = "File signature not verified";
                            break;

                        case -18:
                            update_msg = "Data signature not verified";
                            break;

                        case -20:
                            update_msg = "Getting block data from server failed";
                            break;

                        case -19:
                            update_msg = "Saving block in temp file tailed";
                            break;

                        default:
                            update_msg = "Uknown error";
                            break;

                    }

                    get_client.SendUpdateResult(false, update_reqid, clientGuiID, tax_code, curr_version, auto_update_seq);

                }
                else
                {
                    // The current copies of the files to be replaced are backed up under
                    // curr_version. When that succeeds, each Rollback subfolder not named
                    // curr_version goes to DeleteAllDirectory and is then deleted; with folders
                    // 1.0.94 and 1.0.95 and curr_version 1.0.95, only 1.0.95 stays.
                    // Directory.Delete without the recursive flag throws if the folder still has
                    // contents.
                    if (Rollback.BackupFile(act_down_files, curr_version, rootPath))
                    {
                        string[] arrDirs = Directory.GetDirectories(rootPath + @"\Rollback");
                        foreach (var dir in arrDirs)
                        {
                            DirectoryInfo fl = new DirectoryInfo(dir);
                            if (curr_version != fl.Name)
                            {
                                Rollback.DeleteAllDirectory(curr_version, dir);
                                Directory.Delete(dir);
                            }
                        }
                        
                    }
                    //Tiến hành cập nhật
                    

                    if (version_mgt.UpdateVersion(lst_temp_files, lastest_version_code, act_down_files) == 0)
                    {
                        // UpdateVersion returning zero means the temp files were installed;
                        // success is reported and result 0 leads the completion handler to
                        // setUpdateSuccess.
                        get_client.SendUpdateResult(true, update_reqid, clientGuiID, tax_code, curr_version, auto_update_seq);
                        update_result = 0;
                    }
                    else
                    {
                        // On a failed install the backup of curr_version is restored at once;
                        // rollback_version is set first so that CheckRollBack retries the same
                        // version, and files that could not be restored collect in
                        // listRollbackErorr.
                        get_client.SendUpdateResult(false, update_reqid, clientGuiID, tax_code, curr_version, auto_update_seq);
                        update_result = -1;
                        rollback_version = curr_version;
                        Rollback.RollbackFile(curr_version, rootPath, ref listRollbackErorr);
                        // The error number from version_mgt picks the message for the failed
                        // install.
                        switch (version_mgt.GetErrNo())
                        {
                            case -1:
                                update_msg = "Access deined";
                                break;
                            case -4:
                                update_msg = "Directory not found";
                                break;
                            case -6:
                                update_msg = "Could not make directory";
                                break;

                            default:
                                update_msg = "Uknown error";
                                break;

                        }
                    }
                }
            

        }
        /// <summary>
        /// Runs on the UI thread, so controls are set directly. Cancellation and exceptions from
        /// DoWork are checked first; otherwise update_result chooses between success and failure
        /// handling.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                lbMessVer.Text = "Canceled!";
            }
            else if (e.Error != null)
            {
                lbMessVer.Text = "Error: " + e.Error.Message;
            }
            else
            {
                FileTransfer.DownloadProgress down_progr = (FileTransfer.DownloadProgress)e.UserState;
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
                    // On failure the buttons are re-enabled for another try; when files stayed
                    // locked during rollback the user is asked to close them, otherwise a generic
                    // failure text replaces fail_msg.
                    case -1:
                        string fail_msg = "Failed: " + update_msg;
                        lbMessVer.Text = fail_msg;
                        btCancel.Enabled = true;
                        btUpdate.Enabled = true;
                        btStop.Visible = false;
                        setFormUpdate(false);
                        if (listRollbackErorr.Count > 0)
                            CheckRollBack();
                        else
                            lbMessVer.Text = "Cập nhật không thành công!";
                        break;
                }
            }
        }
        /// <summary>
        /// Lists the names of the files in listRollbackErorr in a Yes/No box. Yes clears the list
        /// and retries RollbackFile for rollback_version, recursing while files still fail; No
        /// leaves the list as it is. It is called from the worker as well as from the completion
        /// handler, so its success text goes through lbMessVerSetText.
        /// </summary>
        private void CheckRollBack()
        {
            if (listRollbackErorr.Count > 0)
            { 
                string sms = string.Empty;
                foreach (FileInfo f in listRollbackErorr)
                {
                    sms += "\n\r" + f.Name;
                }
                DialogResult result = MessageBox.Show("Cập nhật không thành công.\n\rVui lòng đóng các file đang mở để thực hiện trở lại phiên bản trước." + sms,"Thông báo",
                 MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    listRollbackErorr.Clear();
                    Rollback.RollbackFile(rollback_version, rootPath, ref listRollbackErorr);
                    if (listRollbackErorr.Count > 0)
                        CheckRollBack();
                    else
                        lbMessVerSetText("Thực hiện trở lại phiên bản " + rollback_version + " thành công!");
                }
            }
        }
        string test_total_size = string.Empty;
        string test_downloaded_size = string.Empty;
        /// <summary>
        /// Runs on the UI thread for each report, with a DownloadProgress as UserState. The
        /// percentage counts files, in integer math: 3 of 8 files gives 300 / 8 = 37%. The byte
        /// sizes only feed the log and the test fields.
        /// </summary>
        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                FileTransfer.DownloadProgress down_progr = (FileTransfer.DownloadProgress)e.UserState;

                int total_size = down_progr.GetTotalSize();
                int total_num_files = down_progr.GetTotalNumFiles();
                // test_total_size receives the file count, not the size.
                test_total_size = total_num_files.ToString();
                int downloaded_size = down_progr.GetDownloadedSize();
                test_downloaded_size = downloaded_size.ToString();
                int downloaded_num_files = down_progr.GetDownloadedNumFiles();

                lbMessVer.Text = (((downloaded_num_files * 100) / total_num_files)).ToString() + "%";
                lb_process.Text = downloaded_num_files.ToString() + "/" + total_num_files.ToString()+" files";
                try
                {
                    // Values outside the bar's 0 to 100 range throw ArgumentOutOfRangeException,
                    // which the empty catch ignores.
                    pgbar1.Value = (((downloaded_num_files * 100) / total_num_files));
                }
                catch { }
                // One log line per new file: name padded to 50 characters, then the downloaded
                // size with "Kb" left-padded to 15, written to a file named by the current
                // ddMMyyyy date.
                if (fileNameOld != down_progr.GetDownFname())
                {
                    WriteLog(DateTime.Now.ToString("ddMMyyyy"), "Log Auto Update", "Download: " + down_progr.GetDownFname().PadRight(50, ' ') + (downloaded_size.ToString() + "Kb").PadLeft(15, ' '));
                    fileNameOld = down_progr.GetDownFname();
                }
            }
            catch (Exception ex)
            {
                 Foundation.Log.LogEvent(MethodInfo.GetCurrentMethod().Name,ex);
            }
           
    
        }
        /// <summary>
        /// CancelAsync only sets CancellationPending; work stops only where that flag is checked,
        /// while the buttons swap at once.
        /// </summary>
        private void btStop_Click(object sender, EventArgs e)
        {
            if (bw.WorkerSupportsCancellation)
            {
                bw.CancelAsync();
            }
            btStop.Visible = false;
            btUpdate.Visible = true;
        }
        #endregion
        /// <summary>
        /// Returns true only when the server check succeeds and the latest version differs from the
        /// local one; it also sets update_result and update_msg and fills lastest_version_code and
        /// down_file_info_list. A null local version gives false but the server is still asked; any
        /// exception is logged and gives false.
        /// </summary>
        private bool isNewVersion()
        {
            try
            {
                bool funcret = true;

                string current_version = version_mgt.GetCurrVersion();

                if (current_version == null)
                {
                    update_result = 0;
                    update_msg = "Current version is the lastest";
                    funcret = false;
                }
                if (version_mgt.CheckLastestVersion(clientGuiID, tax_code, admin_serv_uri, out lastest_version_code, out down_file_info_list) != 0)
                {
                    update_result = -1;
                    update_msg = "Could not check version from server";
                    funcret = false;
                }

                // Plain string comparison: "1.0.95" against "1.0.96" differs and keeps true, and
                // so would any other differing text.
                if (current_version == lastest_version_code)
                {
                    update_result = 1;
                    update_msg = "Current version is lastest";
                    funcret = false;
                }

                return funcret;
            }
            catch (Exception ex) { Foundation.Log.LogEvent(MethodInfo.GetCurrentMethod().Name, ex); return false; }
        }
        #region Check Network
        /// <summary>
        /// Sends one request to admin_serv_uri with TLS 1.2 set process-wide, a 30-second timeout
        /// and default credentials; only an HTTP 200 gives true. Exceptions, including the
        /// WebException that GetResponse throws for error statuses, are logged and give false.
        /// </summary>
        public bool IsConnectServer()
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(admin_serv_uri);

                myRequest.Timeout = 30000;
                myRequest.Credentials = CredentialCache.DefaultNetworkCredentials;
                if (isProxy == "1")
                {
                    WebProxy myProxy = new WebProxy("http://" + proxy + ":" + port, true);
                    if (isUser == "1" && !string.IsNullOrEmpty(userName))
                    {
                        string[] _userName = userName.Split('\\');
                        if (_userName.Length > 1)
                            myProxy.Credentials = new NetworkCredential(_userName[1], pass, _userName[0]);
                        else
                            myProxy.Credentials = new NetworkCredential(_userName[0], pass);
                    }
                    myRequest.Proxy = myProxy;
                }

                HttpWebResponse myResponse = myRequest != null ? (HttpWebResponse)myRequest.GetResponse() : null;


                if (myResponse != null && myResponse.StatusCode == HttpStatusCode.OK)
                {
                    myRequest = null;
                    myResponse.Close();
                    return true;
                }
              
                myRequest = null;
                myResponse.Close();
                return false;
            }
            catch (Exception ex)
            {
                Foundation.Log.LogEvent(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Called on the UI thread after result 0 or 1. Writes the current time into TimeExcute and
        /// lastest_version_code into AppVersion, reading AppScheduler.xml when AppSchedulerCf.xml
        /// is missing but always saving to AppSchedulerCf.xml, so the next Load reads the new
        /// version. It then offers the release notes; declining them, or having none, relaunches
        /// HTKK.exe and exits. Any exception is only logged.
        /// </summary>
        private void setUpdateSuccess()
        {

            try
            {
                btCancel.Enabled = false;
                btUpdate.Visible = true;
                btCancel.Enabled = false;
              btUpdate.Enabled = false;
              
                setFormUpdate(false);
                //update xml
                XmlDocument doc = new XmlDocument();
                string contextMenuGenarate = Application.StartupPath + @"\AppSchedulerCf.xml";
                if (!File.Exists(contextMenuGenarate))
                    contextMenuGenarate = Application.StartupPath + @"\AppScheduler.xml";
                
                doc.Load(contextMenuGenarate);

                #region gán thời gian vào cấu hình

                // Only direct children of the first Task node named TimeExcute or AppVersion
                // change; missing nodes are not added, and a missing Task node throws into the
                // catch.
                XmlNode taskNode = doc.SelectNodes("/AppSchedule/Task")[0];
                if (taskNode.HasChildNodes)
                {
                    foreach (XmlNode node in taskNode.ChildNodes) 
                    {
                        if (node.Name == "TimeExcute")
                        {
                            node.InnerText = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                        }
                        if (node.Name == "AppVersion")
                        {
                            node.InnerText = lastest_version_code;
                        }
                    }
                }

                contextMenuGenarate = Application.StartupPath + @"\AppSchedulerCf.xml";
                XmlTextWriter writeXML = new XmlTextWriter(contextMenuGenarate, System.Text.Encoding.UTF8);
                using (writeXML)
                {
                    writeXML.Formatting = Formatting.Indented;
                    doc.Save(writeXML);
                }
                #endregion

                lbMessVer.Text = "Cập nhật thành công!";

                panelUpdate.Visible = false;

                // For code 1.0.96 this is Version\VersionInfo\Version1.0.96.txt under the install
                // root.
                string rootVersion = Path.GetDirectoryName(Application.StartupPath) + @"\Version\VersionInfo\Version" + lastest_version_code + ".txt";
                if (File.Exists(rootVersion))
                {
                    DialogResult result = MessageBox.Show("Cập nhật phiên bản " + lastest_version_code + " thành công.\r\nBạn muốn xem thông tin cập nhật?", "Thông báo", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        // After the notes dialog closes, this branch neither relaunches HTKK nor
                        // exits.
                        frmVersionInfo ver = new frmVersionInfo(lastest_version_code, rootVersion);
                        ver.ShowDialog();
                    }
                    else
                    {
                        Process.Start(Path.Combine(rootProject, "HTKK.exe"));
                        Environment.Exit(0);
                    }
                   
                }
                else
                {
                    MessageBox.Show("Cập nhật thành công!\r\nKhông tìm thấy lịch sử cập nhật phiên bản "+lastest_version_code,"Thông báo");
                    Process.Start(Path.Combine(rootProject, "HTKK.exe"));
                    Environment.Exit(0);
                }
               
            }
            catch (Exception ex)
            {
                Foundation.Log.LogEvent(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Appends one line of current time, fnName and message to log\&lt;timestamp&gt;.log under
        /// the startup folder, creating the folder when needed; write errors are swallowed. A
        /// ddMMyyyy timestamp gives one file per day.
        /// </summary>
        public static void WriteLog(string timestamp, string fnName, string ex)
        {
            string LogMsg = String.Empty;
            LogMsg += Environment.NewLine + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + ": " + fnName + " - " + ex;

            DateTime myDate = DateTime.Now;
            StreamWriter log = null;
            String logName = timestamp + ".log";

            //Daily logger	
            if (!Directory.Exists(Application.StartupPath + @"\log"))
            {
                Directory.CreateDirectory(Application.StartupPath + @"\log");
            }
            String logPath = Path.Combine(Application.StartupPath + @"\log", logName);
            try
            {


                log = new StreamWriter(logPath, true);
                log.WriteLine(LogMsg);
            }
            catch
            {
            }
            finally
            {
                if (log != null)
                {
                    log.Dispose();
                    log.Close();
                }

            }
        }
        /// <summary>
        /// Delegate types for Invoke; all three setters below use lblTotalRequestSetTextDelegate.
        /// </summary>
        delegate void lbMessVerSetTextDelegate(string stringText);
        delegate void lblTitle_Version_bgSetTextDelegate(string stringText);
        delegate void lblTotalRequestSetTextDelegate(string stringText);

        /// <summary>
        /// When called off the UI thread this re-invokes itself on the control's thread with
        /// Invoke, which waits for completion; on the UI thread it sets Text directly. The two
        /// setters below follow the same pattern.
        /// </summary>
        private void lblTitleUpdateVersionSetText(string stringText)
        {
            if (lblTitleUpdateVersion.InvokeRequired)
            {
                lblTitleUpdateVersion.Invoke(new lblTotalRequestSetTextDelegate(this.lblTitleUpdateVersionSetText), new object[] { stringText });
            }
            else
            {
                lblTitleUpdateVersion.Text = stringText;
            }
        }
        private void lbMessVerSetText(string stringText)
        {
            if (lbMessVer.InvokeRequired)
            {
                lbMessVer.Invoke(new lblTotalRequestSetTextDelegate(this.lbMessVerSetText), new object[] { stringText });
            }
            else
            {
                lbMessVer.Text = stringText;
            }
        }
        private void lblTitle_Version_bgSetText(string stringText)
        {
            if (lblTitle_Version_bg.InvokeRequired)
            {
                lblTitle_Version_bg.Invoke(new lblTotalRequestSetTextDelegate(this.lblTitle_Version_bgSetText), new object[] { stringText });
            }
            else
            {
                lblTitle_Version_bg.Text = stringText;
            }
        }
      

    }

}
