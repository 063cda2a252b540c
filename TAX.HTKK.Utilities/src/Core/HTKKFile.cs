/*
 * Bundles the program's shared helpers: appending to log files, small file and folder operations,
 * XML lookups, and colouring and annotating validation cells on FarPoint Spread sheets. The log
 * writers build a file path under HTKKConfig.LOGPATH and append one entry per call. Most other
 * helpers catch every exception, pass it to Log with the current method's name, and return a
 * fallback value such as "", null, false or -1, so callers must check that value rather than
 * expect an exception. The XML readers that use LoadXml get their text through LoadFile, which
 * strips the template DOCTYPE lines first. The cell-marking methods also feed the
 * error_big_data.log file, which the last helpers read and delete.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using System.Diagnostics;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace TAX.HTKK.Utilities.Core
{
    /// <summary>
    /// Static and non-nested, which is what lets the methods declared with "this" act as extension
    /// methods on string and SheetView.
    /// </summary>
    public static class HTKKFile
    {
        /// <summary>The earliest year a catalogue date is compared from.</summary>
        public const int DEFAULT_YEAR = 1900;

        public static bool InVisualStudio()
        {
            // Any process named exactly "devenv" counts, including one unrelated to this program;
            // the name comparison is case-sensitive.
            System.Diagnostics.Process[] ps = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process p in ps)
            {
                if (p.ProcessName.Equals("devenv"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Appends a multi-line entry to that day's log (LOGPATH\yyyy-MM-dd.log): product name,
        /// version, timestamp with the method name, then the exception message and stack trace.
        /// </summary>
        public static void Log(string MethodName, Exception error)
        {
            string strLog = string.Empty;
            strLog += Environment.NewLine + "Product name :" + HTKKConfig.PRODUCT_NAME;
            strLog += Environment.NewLine + "Version :" + HTKKConfig.VERSION;
            strLog += Environment.NewLine + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + ":" + MethodName;
            strLog += Environment.NewLine + "Message :" + error.Message;
            strLog += Environment.NewLine + "StackTrace : " + error.StackTrace;
            DateTime _dt = DateTime.Now;
            StreamWriter sr = null;
            string fileName = _dt.ToString("yyyy-MM-dd") + ".log";
            // This check and the directory creation sit outside the try, so a failure to create
            // LOGPATH reaches the caller instead of being swallowed like a failed write.
            if (!System.IO.Directory.Exists(HTKKConfig.LOGPATH))
            {
                System.IO.Directory.CreateDirectory(HTKKConfig.LOGPATH);
            }
            string fullPath = Path.Combine(HTKKConfig.LOGPATH, fileName);
            try
            {
                // The true argument appends, so every call on the same day adds to the same file;
                // a failed open or write is ignored and nothing is logged.
                sr = new StreamWriter(fullPath, true);
                sr.WriteLine(strLog);
            }
            catch
            {
            }
            finally
            {
                if (sr != null)
                {
                    sr.Dispose();
                    sr.Close();
                }
            }
        }
        /// <summary>
        /// Writes the message as given, with no timestamp, into the same dated file that the
        /// exception overload uses.
        /// </summary>
        public static void Log(string message)
        {
            DateTime _dt = DateTime.Now;
            StreamWriter sr = null;
            string fileName = _dt.ToString("yyyy-MM-dd") + ".log";
            if (!System.IO.Directory.Exists(HTKKConfig.LOGPATH))
            {
                System.IO.Directory.CreateDirectory(HTKKConfig.LOGPATH);
            }
            string fullPath = Path.Combine(HTKKConfig.LOGPATH, fileName);
            try
            {
                sr = new StreamWriter(fullPath, true);
                sr.WriteLine(message);
            }
            catch
            {
            }
            finally
            {
                if (sr != null)
                {
                    sr.Dispose();
                    sr.Close();
                }
            }
        }
        /// <summary>
        /// Behaves the same as Log(string), writing to the same dated file.
        /// </summary>
        public static void SimpleLogException(string message)
        {
            StreamWriter sr = null;
            DateTime _dt = DateTime.Now;
            string fileName = _dt.ToString("yyyy-MM-dd") + ".log";

            if (!System.IO.Directory.Exists(HTKKConfig.LOGPATH))
            {
                System.IO.Directory.CreateDirectory(HTKKConfig.LOGPATH);
            }

            string fullPath = Path.Combine(HTKKConfig.LOGPATH, fileName);
            try
            {
                sr = new StreamWriter(fullPath, true);
                sr.WriteLine(message);
            }
            catch
            {
            }
            finally
            {
                if (sr != null)
                {
                    sr.Dispose();
                    sr.Close();
                }
            }
        }
        /// <summary>
        /// Appends a single timestamped "name - text" entry to a separate log_run_yyyy-MM-dd.log,
        /// which keeps run traces out of the error log.
        /// </summary>
        public static void LogRun(string fnName, string ex)
        {
            string strLog = string.Empty;
            strLog += Environment.NewLine + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + ": " + fnName + " - " + ex;
            DateTime _dt = DateTime.Now;
            StreamWriter sr = null;
            string fileName = "log_run_" + _dt.ToString("yyyy-MM-dd") + ".log";
            if (!System.IO.Directory.Exists(HTKKConfig.LOGPATH))
            {
                System.IO.Directory.CreateDirectory(HTKKConfig.LOGPATH);
            }
            string fullPath = Path.Combine(HTKKConfig.LOGPATH, fileName);
            try
            {
                sr = new StreamWriter(fullPath, true);
                sr.WriteLine(strLog);
            }
            catch
            {
            }
            finally
            {
                if (sr != null)
                {
                    sr.Dispose();
                    sr.Close();
                }
            }
        }
        public static string ErrorMessage = "";

        /// <summary>
        /// Appends content plus a newline to the file, creating the file if needed; the folder must
        /// already exist, and any failure is silently dropped.
        /// </summary>
        public static void saveFile(string pathFolder, string fileName, string content)
        {
            StreamWriter sr = null;
            string fullPath = Path.Combine(pathFolder, fileName);
            try
            {
                sr = new StreamWriter(fullPath, true);
                sr.WriteLine(content);
            }
            catch
            { }
            finally
            {
                if (sr != null)
                {
                    sr.Dispose();
                    sr.Close();
                }
            }
        }

        public static string GetFileName(string pathFile)
        {
            try
            {
                return "";
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        
        public static bool WriteFile()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }           

        /// <summary>
        /// Returns the whole file text with both template DOCTYPE forms removed;
        /// GetValueByNodeName, GetConfigFile and getCellFormat pass that text on to
        /// XmlDocument.LoadXml.
        /// </summary>
        public static string LoadFile(string pathFile)
        {
            try
            {
                StreamReader reader = new StreamReader(pathFile);
                string infor = reader.ReadToEnd();
                // Splitting on "###" yields the two literal declarations to remove: one without an
                // internal subset and one with an empty "[]" subset.
                string[] xmlHeaders = Regex.Split("<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">###<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\"[]>", "###");
                for (int i = 0; i < xmlHeaders.Length; i++)
                {
                    // Plain string replacement, so only these exact spellings are removed; any
                    // other DOCTYPE stays in the text.
                    infor = infor.Replace(xmlHeaders[i], "");
                }
                reader.Close();
                return infor;
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                // An empty result makes a caller's LoadXml throw, which lands in that caller's
                // catch.
                return string.Empty;
            }
        }

        public static bool Export(string maToKhai, string fileName, string pathFile)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        public static bool Import(string maToKhai, string pathFile)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        public static bool Backup(string fileName, string pathFile)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        public static bool Restore(string pathFile)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        public static bool CopyFile(string sSourcePath, string sPathEnd, string logPath)
        {
            try
            {
                // Setting the source to Normal clears attributes such as read-only before the
                // copy.
                System.IO.File.SetAttributes(sSourcePath, FileAttributes.Normal);
                System.IO.FileInfo fInfo = new FileInfo(sSourcePath);
                // The true argument overwrites an existing destination file.
                fInfo.CopyTo(sPathEnd, true);
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A file that does not exist counts as success and returns true.
        /// </summary>
        public static bool DeleteFile(string filePath)
        {
            try
            {
                if (System.IO.File.Exists(filePath))
                {
                    // Opening the file for reading first works as a probe: if another process
                    // blocks that open, the constructor throws and the method returns false
                    // without deleting.
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        // The probe handle is released before the delete so this method's own
                        // handle does not block it.
                        fileStream.Dispose();
                        // Clearing the read-only attribute is needed because File.Delete refuses
                        // read-only files.
                        System.IO.File.SetAttributes(filePath, FileAttributes.Normal);
                        System.IO.File.Delete(filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a two-column table (FileName, PathFile) with one row per top-level *.xml file. A
        /// missing directory gives an empty table, and only an exception gives null.
        /// </summary>
        public static DataTable GetDataTableFilesInDirectory(string pathDirectory)
        {
            try
            {
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("FileName", typeof(String));
                dataTable.Columns.Add("PathFile", typeof(String));
                if (System.IO.Directory.Exists(pathDirectory))
                {
                    DirectoryInfo d = new DirectoryInfo(pathDirectory);
                    foreach (var fileInfo in d.GetFiles("*.xml"))
                    {
                        DataRow drow = dataTable.NewRow();
                        drow["FileName"] = fileInfo.Name;
                        drow["PathFile"] = fileInfo.FullName;
                        dataTable.Rows.Add(drow);
                    }
                }
                return dataTable;
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Reads spreadsheet letters as base 26 with A=1 and expects uppercase letters. For
        /// example, "AB": 'B' gives 2×1 and 'A' gives 1×26, for a total of 28. An empty string
        /// gives 0, and null is caught and gives -1.
        /// </summary>
        public static int ColumnLettersToIndex(this string column)
        {
            try
            {
                int result = 0;
                for (int i = 0, j = column.Length; i < j; i++)
                    result += (column[j - i - 1] - 'A' + 1) * (int)Math.Pow(26, i); return result;
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return -1;
            }
        }

        public static string ColumnIndexToLetters(int value)
        {
            string s = string.Empty;

            // Subtracting 1 before each step makes Z=26 map to "Z" rather than "A" plus a zero
            // digit. For example, 28: 27 gives 'B', 27/26=1, then 0 gives 'A', so the result is
            // "AB". Zero or a negative value gives "".
            while ((value = (value - 1)) >= 0)
            {
                s = (char)('A' + value % 26) + s;
                value /= 26;
            }

            return s;
        }

        /// <summary>
        /// Builds a string of lengthSession decimal digits from cryptographic random bytes; a
        /// length of 0 gives an empty string.
        /// </summary>
        public static string GetSession(int lengthSession)
        {
            string pool = "0123456789";

            char[] chars = new char[lengthSession];

            using (RNGCryptoServiceProvider rd = new RNGCryptoServiceProvider())
            {
                byte[] bytes = new byte[chars.Length];
                rd.GetBytes(bytes);

                for (int i = 0; i < chars.Length; i++)
                {
                    // Each random byte is reduced modulo 10 to pick a digit from the pool.
                    chars[i] = pool[bytes[i] % pool.Length];
                }
            }

            return new String(chars);
        }
        public static string GetMessage(string IDmsg)
        {
            try
            {
                // The path is relative to the current working directory, and the file is loaded
                // again on every call.
                XMLMessage message = new XMLMessage("../Project/Message.xml");
                return message.GetMessage(IDmsg);
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                // On failure the exception text itself is returned, so the caller shows it where a
                // message was expected.
                return ex.ToString();
            }
        }
        public static string  GetMessage(this SheetView sView, int[] cell)
        {
            try
            {
                // Always reads from the last sheet of the spread, whatever sheet sView is; cell[0]
                // is the column and cell[1] is the row.
                Object val = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[cell[1], cell[0]].Value;
                string sVal = val == null ? "" : val.ToString();
                return sVal;
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return string.Empty;
            }
        }

        public static string GetMessage(FpSpread winFpSpread, int idxRow,int idxCol)
        {
            try
            {
                // The text comes from the sheet named "Header"; a missing sheet or a bad index
                // ends in the catch, which returns the exception text.
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets["Header"];
                string message = "";
                message = sView.Cells[idxRow, idxCol].Text;
                return message;
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return ex.ToString();
            }
        }

        /// <summary>
        /// Marks a cell as an error: pink background, the message as a popup note with a 5×5
        /// indicator, and a line in error_big_data.log.
        /// </summary>
        public static void SetNodeBackGroundPink(this SheetView sView, int rowIndex, int colIndex, string msg, int rowSTT=0)
        {
            try
            {
                sView.Cells[rowIndex, colIndex].BackColor = Color.Pink;
                sView.SetNote(rowIndex, colIndex, msg);
                sView.Cells[rowIndex, colIndex].NoteStyle = NoteStyle.PopupNote;
                sView.Cells[rowIndex, colIndex].NoteIndicatorSize = new Size(5, 5);
                // log
                string _msg = string.Format("[{0}: {1}] {2}: {3}", sView.SheetName, rowSTT, msg, sView.Cells[rowIndex, colIndex].Text);
                LogErrorBigData(_msg);
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Does the same as SetNodeBackGroundPink, but as a plain static method whose row label is
        /// a string.
        /// </summary>
        public static void SetNodeBackGroundPink2(SheetView sView, int rowIndex, int colIndex, string msg, string rowSTT = "")
        {
            try
            {
                sView.Cells[rowIndex, colIndex].BackColor = Color.Pink;
                sView.SetNote(rowIndex, colIndex, msg);
                sView.Cells[rowIndex, colIndex].NoteStyle = NoteStyle.PopupNote;
                sView.Cells[rowIndex, colIndex].NoteIndicatorSize = new Size(5, 5);
                // log
                string _msg = string.Format("[{0}: {1}] {2}: {3}", sView.SheetName, rowSTT, msg, sView.Cells[rowIndex, colIndex].Text);
                LogErrorBigData(_msg);
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Clears the note and sets the light blue (233,245,254) that RemoveValidate also gives to
        /// locked cells.
        /// </summary>
        public static void RemoveValidateBackGround(this SheetView sView, int rowIndex, int colIndex)
        {
            try
            {
                sView.Cells[rowIndex, colIndex].NoteStyle = NoteStyle.Hidden;
                sView.Cells[rowIndex, colIndex].ResetBackColor();
                sView.Cells[rowIndex, colIndex].ResetNote();
                // The reset comes first so that this explicit colour is the one left on the cell.
                sView.Cells[rowIndex, colIndex].BackColor = System.Drawing.Color.FromArgb(233, 245, 254);
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Does the same as RemoveValidateBackGround, but leaves the cell light grey (240,240,240).
        /// </summary>
        public static void RemoveValidateBackGround1(SheetView sView, int rowIndex, int colIndex)
        {
            try
            {
                sView.Cells[rowIndex, colIndex].NoteStyle = NoteStyle.Hidden;
                sView.Cells[rowIndex, colIndex].ResetBackColor();
                sView.Cells[rowIndex, colIndex].ResetNote();
                sView.Cells[rowIndex, colIndex].BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Marks a cell as a warning in LemonChiffon with a popup note; unlike the pink method, it
        /// writes nothing to the big-data log.
        /// </summary>
        public static void SetNodeBackGroundYellow(this SheetView sView, int rowIndex, int colIndex, string msg)
        {
            try
            {
                // A cell already pink keeps its error colour and note, so a later warning never
                // hides an error.
                if (sView.Cells[rowIndex, colIndex].BackColor != Color.Pink)
                {
                    sView.Cells[rowIndex, colIndex].BackColor = Color.LemonChiffon;
                    sView.SetNote(rowIndex, colIndex, msg);
                    sView.Cells[rowIndex, colIndex].NoteStyle = NoteStyle.PopupNote;
                    sView.Cells[rowIndex, colIndex].NoteIndicatorSize = new Size(5, 5);
                }

            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public static void RemoveValidate(this FarPoint.Win.Spread.SheetView sView, int rowIndex, int colIndex, bool testColor = false)
        {
            try
            {
                // Only a locked cell with testColor set gets the light blue; every other case,
                // including testColor false, makes it white.
                if (sView.Cells[rowIndex, colIndex].Locked && testColor) sView.Cells[rowIndex, colIndex].BackColor = Color.FromArgb(233, 245, 254);
                else sView.Cells[rowIndex, colIndex].BackColor = Color.White;
                // Hiding the note style and then resetting the note removes both the indicator and
                // the text left by the marking methods.
                sView.Cells[rowIndex, colIndex].NoteStyle = NoteStyle.Hidden;
                sView.Cells[rowIndex, colIndex].ResetNote();
            }

            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        public static void Create_Folder(string pathFolder)
        {
            try
            {
                if (!System.IO.Directory.Exists(pathFolder))
                {
                    System.IO.Directory.CreateDirectory(pathFolder);
                }
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Deletes the folder recursively with everything in it; a missing folder is a no-op.
        /// </summary>
        public static void Delete_Folder(string pathFolder)
        {
            try
            {
                if (System.IO.Directory.Exists(pathFolder))
                {
                    System.IO.DirectoryInfo dirInfo = new DirectoryInfo(pathFolder);
                    dirInfo.Delete(true);
                }
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Only *.xml files count, so a folder holding only other files is reported empty. A
        /// missing folder or an error also gives true.
        /// </summary>
        public static bool IsEmptyFolder(string pathFolder)
        {
            bool result = true;
            try
            {
                if (System.IO.Directory.Exists(pathFolder))
                {
                    DirectoryInfo d = new DirectoryInfo(pathFolder);
                    FileInfo[] files = d.GetFiles("*.xml");
                    if (files.Length > 0)
                        result = false;
                }
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return result;
        }

        /// <summary>
        /// pathAttributes is an XPath expression; the result is the "Value" attribute of the first
        /// node it matches.
        /// </summary>
        public static string GetValueByAttributes(string pathFileXml, string pathAttributes)
        {
            try
            {
                XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.XmlResolver = null;
                if (!System.IO.File.Exists(pathFileXml))
                    return "";
                // The file is loaded directly, without the DOCTYPE removal in LoadFile.
                xmlDocument.Load(pathFileXml);
                XmlNodeList nl = xmlDocument.SelectNodes(pathAttributes);
                if (nl.Count > 0)
                    return nl[0].Attributes["Value"].Value;
                return "";
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return "";
            }
        }

        public static string GetValueByNodeName(string pathFileXml, string pathNode)
        {
            try
            {
                XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.XmlResolver = null;
                // A missing file makes LoadFile return "", LoadXml then throws, and the result is
                // "" after two log entries.
                xmlDocument.LoadXml(HTKKFile.LoadFile(pathFileXml));
                XmlNode node = xmlDocument.SelectSingleNode(pathNode);
                if (node != null)
                    return node.InnerText;
                return "";
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return "";
            }
        }

        /// <summary>
        /// Trims the input and left-pads it with '0' to strLengh, so "42" with 5 gives "00042".
        /// Longer strings come back unchanged, not cut. A value HTKKFormater.isNullString rejects,
        /// or a null input (the Trim fails and the catch runs), gives null.
        /// </summary>
        public static string GetStrByLengh(string strInput, int strLengh)
        {
            try
            {
                string str = strInput.Trim();
                if (HTKKFormater.isNullString(str))
                    return null;
                if (str.Length > strLengh)
                    return str;
                return str.PadLeft(strLengh, '0');
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;
            try
            {
                // The open asks for exclusive read-write access, so any other open handle makes it
                // fail.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            // Exceptions that are not IOException, such as UnauthorizedAccessException, are not
            // caught here and propagate to the caller.
            return false;
        }
        /// <summary>
        /// Runs regsvr32 on the quoted path in a hidden window and blocks until it exits.
        /// </summary>
        public static void RegisterDll(string filePath)
        {
            try
            {
                System.Diagnostics.Process proccess = new System.Diagnostics.Process();
                proccess.StartInfo.FileName = "regsvr32.exe";
                proccess.StartInfo.Arguments = "\"" + filePath + "\"";
                proccess.StartInfo.UseShellExecute = false;
                proccess.StartInfo.CreateNoWindow = true;
                proccess.StartInfo.RedirectStandardOutput = true;
                proccess.Start();
                // The exit code is not read, so only a failure to start the process reaches the
                // catch and the log.
                proccess.WaitForExit();
                proccess.Close();
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Leaves key mapped to newValue whether or not it was present; a null key throws inside
        /// and is only logged.
        /// </summary>
        public static void AddOrUpdate(Dictionary<object, object> dic, object key, object newValue)
        {
            try
            {
                object val;
                if (dic.TryGetValue(key, out val))
                {
                    // yay, value exists!
                    dic[key] = newValue;
                }
                else
                {
                    // darn, lets add the value
                    dic.Add(key, newValue);
                }
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// GetConfigFile uses this, so a later element with the same name overwrites an earlier
        /// one.
        /// </summary>
        public static void AddOrUpdateDicStr(this Dictionary<string, string> dic,string key, string newValue)
        {
            try
            {
                string val;
                if (dic.TryGetValue(key, out val))
                {
                    // yay, value exists!
                    dic[key] = newValue;
                }
                else
                {
                    // darn, lets add the value
                    dic.Add(key, newValue);
                }
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public static string ReadFile(string pathFile)
        {
            try
            {
                string text = File.ReadAllText(pathFile);
                return text;
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
                // A read failure returns "", the same result as an empty file.
                return "";
            }
        }
        /// <summary>
        /// Maps each child of /Root in Config.xml, found relative to the working directory, from
        /// its element name to its inner text.
        /// </summary>
        public static Dictionary<string, string> GetConfigFile()
        {
            Dictionary<string, string> dicConfigs = new Dictionary<string, string>();
            try
            {
                XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(LoadFile("Config.xml"));
                // ChildNodes includes XML comments, which would be added under the key "#comment".
                XmlNodeList nodeList = xmlDocument.SelectNodes("/Root")[0].ChildNodes;
                foreach (XmlNode node in nodeList)
                {
                    AddOrUpdateDicStr(dicConfigs, node.Name, node.InnerText);
                }
            }
            catch (Exception ex)
            {
                // After an error, the entries read before the failure are still returned, possibly
                // none.
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return dicConfigs;
        }

        /// <summary>
        /// Starts cmd.exe /c with the given text in a hidden window; "runas" requests elevation. It
        /// returns without waiting for the command to finish.
        /// </summary>
        public static void EjecutarCMD(string Comando)
        {
            try
            {
                ProcessStartInfo start = new ProcessStartInfo("cmd.exe");
                start.Arguments = string.Format("/c {0}", Comando);
                start.WindowStyle = ProcessWindowStyle.Hidden;
                start.Verb = "runas";
                Process.Start(start);
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Looks up one child element of Cell_Dynamic_Format.xml, picked by typeBg: 1 is White, 2
        /// is Bg233245254, 3 is NoWhite. Any other typeBg leaves the list null and returns null.
        /// </summary>
        public static string getCellFormat(string id, int indexSheet, int indexTable, int typeBg)
        {
            string result = "";
            try
            {
                
                XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(HTKKFile.LoadFile("Cell_Dynamic_Format.xml"));
                XmlNodeList lstChild = null;
                if (typeBg == 1)
                {
                    // For example, id "01", sheet 0, table 1 gives
                    // /Tkhais/Tkhai[@id='01']/Sheet[@index='0'][@TableIndex='1']/White.
                    lstChild = xmlDocument.SelectNodes("/Tkhais/Tkhai[@id='" + id + "']/Sheet[@index='" + indexSheet + "'][@TableIndex='" + indexTable + "']" + "/White");
                }
                else if (typeBg == 2)
                {
                    lstChild = xmlDocument.SelectNodes("/Tkhais/Tkhai[@id='" + id + "']/Sheet[@index='" + indexSheet + "'][@TableIndex='" + indexTable + "']" + "/Bg233245254");
                }                
                else if (typeBg == 3)
                {
                    lstChild = xmlDocument.SelectNodes("/Tkhais/Tkhai[@id='" + id + "']/Sheet[@index='" + indexSheet + "'][@TableIndex='" + indexTable + "']" + "/NoWhite");
                }

                // Exactly one match is required; zero or several matches give null, while an
                // exception gives "".
                if (lstChild != null && lstChild.Count == 1)
                {
                    result = lstChild[0].InnerText;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return result;
        }

        /// <summary>
        /// Appends to one undated file that keeps growing until deleteLogErrorBigData removes it;
        /// the cell-marking methods write their entries here.
        /// </summary>
        public static void LogErrorBigData(string message)
        {
            DateTime _dt = DateTime.Now;
            StreamWriter sr = null;
            string fileName = "error_big_data.log";
            if (!System.IO.Directory.Exists(HTKKConfig.LOGPATH))
            {
                System.IO.Directory.CreateDirectory(HTKKConfig.LOGPATH);
            }
            string fullPath = Path.Combine(HTKKConfig.LOGPATH, fileName);
            try
            {
                sr = new StreamWriter(fullPath, true);
                sr.WriteLine(message);
            }
            catch
            {
            }
            finally
            {
                if (sr != null)
                {
                    sr.Dispose();
                    sr.Close();
                }
            }
        }

        public static void deleteLogErrorBigData()
        {
            try
            {
                // Builds the same LOGPATH\error_big_data.log path that LogErrorBigData writes to.
                string filePathLog = HTKKConfig.LOGPATH + "\\error_big_data.log";
                if (File.Exists(filePathLog))
                {
                    // Goes through DeleteFile, so a file held open elsewhere stays in place and
                    // the failure is only logged.
                    HTKKFile.DeleteFile(filePathLog);
                }
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        public static string readLogErrorBigData()
        {
            string result = "";
            try
            {
                string filePathLog = HTKKConfig.LOGPATH + "\\error_big_data.log";

                if (File.Exists(filePathLog))
                {
                    // Returns the whole log as one string, or "" when the file is absent or
                    // unreadable.
                    result = HTKKFile.ReadFile(filePathLog);
                }
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return result;
        }

        public static string addSpace(int num)
        {
            string result = "";
            return result;
        }

        /// <summary>
        /// The number a template position is known by among a sheet's static cells (their
        /// IntOrder): row × 1000 + column, both 1-based, so "E_12" gives "12005".
        /// </summary>
        public static string ConvertTemplateSoluong2ErrSolCode(HTKKCMCCellBasicInfo cell)
        {
            // RowIndex and ColIndex are used as already 1-based; for example, row 3, column 27
            // gives "3027".
            return (cell.RowIndex * 1000 + cell.ColIndex).ToString();
        }

        /// <summary>The parts of a joined template value such as the merged columns "G:H".</summary>
        public static List<string> FormatSplit(object value)
        {
            // A null value becomes "" and gives an empty list. Empty parts are dropped, so "G::H"
            // gives G and H, and a value without ':' gives one item.
            return new List<string>(Convert.ToString(value).Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
