/*
 * Reads and writes the cell data of XML files made of Cells records, where each record holds Cell
 * elements whose identifier has the form column_row. WriteXml patches Value attributes and saves
 * the document. BindDataToDict and BindDataToArrayObject turn a data file into a row-keyed
 * dictionary or a rows-by-columns array, and AppendCellSetingToDictData pads such a dictionary
 * with empty rows. A second path builds empty rows on thread-pool workers into the static
 * DictDataObject, with _threadCounter tracking the queued workers and StopProcessing waiting for
 * it to reach zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Xml;
using System.IO;
using System.Threading;

namespace TAX.HTKK.Utilities.Implement
{
    public class HTKKToKhaiImpl : HTKKBase<HTKKToKhaiInfo>
    {
        /// <summary>
        /// Shared by every instance and every worker; it is keyed by row number as a string, and
        /// each entry holds one empty DictInfo per column. AppendCellSetingToDictData clears it.
        /// </summary>
        public static Dictionary<string, List<DictInfo>> DictDataObject = new Dictionary<string, List<DictInfo>>();
        /// <summary>
        /// Number of queued workers still running: CreateThread raises it before queuing, and
        /// LongRunningProcess lowers it after its rows are added.
        /// </summary>
        private static int _threadCounter = 0;

        /// <summary>
        /// Bundles the worker's inputs, since the thread-pool callback receives a single object.
        /// </summary>
        private class MethodParameters
        {
            public DateTime ThreadCreated { get; set; }
            public int ThreadId { get; set; }
            public int RowIndexEnd { get; set; }
            public int RowIndex { get; set; }
            public List<string> ListColumnName { get; set; }
        }

        #region Method

        /// <summary>
        /// For each ListConfigCells entry, the CellID is the key's text before its first comma. For
        /// example, key C12,abc with value 5 sets the Value of the first Cell whose CellID is C12
        /// to 5, and keys with no matching cell are skipped. The root Version attribute is then set
        /// and the document is saved to pathFile.
        /// </summary>
        public bool WriteXml(HTKKToKhaiInfo info, string xmlContent, string pathFile)
        {
            try
            {
                XmlDocument xDocument = new XmlDocument();
                xDocument.LoadXml(xmlContent);

                //Cau hinh lai CellValue
                XmlNodeList xNodeList;
                if (info.ListConfigCells != null && info.ListConfigCells.Count > 0)
                {
                    foreach (KeyValuePair<string, string> keyValue in info.ListConfigCells)
                    {
                        xNodeList = xDocument.SelectNodes("/Sections/Section/Cells/Cell[@CellID='" + keyValue.Key.Split(',')[0] + "']");
                        if (xNodeList != null && xNodeList.Count > 0)
                            xNodeList[0].Attributes["Value"].Value = keyValue.Value;
                    }
                }

                xDocument.DocumentElement.SetAttribute("Version", info.Version);
                // Disposing the writer flushes and closes the file before true is returned; a
                // failed save is caught and returns false.
                using (XmlTextWriter writer = new XmlTextWriter(pathFile, System.Text.Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    xDocument.Save(writer);
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// bind data from file HTKK_Sheet
        /// </summary>
        /// <param name="pathDataFile">File chua cau truc data</param>
        /// <param name="strAttributes">Attributes Cells</param>
        /// <returns></returns>
        public Dictionary<string, List<DictInfo>> BindDataToDict(string pathDataFile, string strAttributes)
        {
            // Each Cells element becomes one entry. Its key is the text after the first underscore
            // of the first Cell's strAttributes attribute, and its list holds every Cell's full
            // identifier and Value. For example, cells A_5 and B_5 give key 5 with entries A_5 and
            // B_5.
            Dictionary<string, List<DictInfo>> dictData = new Dictionary<string, List<DictInfo>>();
            try
            {
                string strXmlHTKK_DATA = HTKKFile.LoadFile(pathDataFile);
                var xDocument = new XmlDocument();
                xDocument.LoadXml(strXmlHTKK_DATA);
                XmlNodeList xNodeList = xDocument.GetElementsByTagName("Cells");
                if (xNodeList.Count > 0)
                {
                    //Vong lap lay du lieu vong for chay theo so ban ghi
                    for (int i = 0; i < xNodeList.Count; i++)
                    {                        
                        string key = string.Empty;
                        List<DictInfo> listStrValue = new List<DictInfo>();
                        var xTempDocument = new XmlDocument();
                        xTempDocument.LoadXml(xNodeList[i].OuterXml);
                        XmlNodeList xTempNodeList = xTempDocument.GetElementsByTagName("Cell");
                        foreach (XmlNode node in xTempNodeList)
                        {
                            if (String.IsNullOrEmpty(key))
                            {
                                // An identifier without an underscore throws here. Two records
                                // with the same row, or two with no cells at all (both keyed by
                                // the empty string), make the later Add throw. Either way the
                                // whole result is discarded and null is returned.
                                key = node.Attributes[strAttributes].Value.Split('_')[1];
                            }
                            DictInfo dictInfo = new DictInfo()
                            {
                                Key = node.Attributes[strAttributes].Value,
                                Value = node.Attributes["Value"].Value
                            };
                            listStrValue.Add(dictInfo);
                        }
                        dictData.Add(key, listStrValue);
                    }
                }
                return dictData;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Bind data from file HTKK_Sheet
        /// </summary>
        /// <param name="pathDataFile">File chua cau truc data</param>
        /// <returns></returns>
        public object[,] BindDataToArrayObject(string pathDataFile)
        {
            // Returns a rows-by-columns array of Value strings in document order, or null when the
            // file has no Cells elements or parsing fails.
            object[,] arrObject = null;
            try
            {
                int rowsCount = 0;
                int colsCount = 0;
                string strXmlHTKK_DATA = HTKKFile.LoadFile(pathDataFile);
                var xDocument = new XmlDocument();
                xDocument.LoadXml(strXmlHTKK_DATA);
                XmlNodeList xNodeList = xDocument.GetElementsByTagName("Cells");
                if (xNodeList.Count > 0)
                {
                    //Vong lap lay du lieu vong for chay theo so ban ghi
                    for (int i = 0; i < xNodeList.Count; i++)
                    {
                        var xTempDocument = new XmlDocument();
                        xTempDocument.LoadXml(xNodeList[i].OuterXml);
                        XmlNodeList xTempNodeList = xTempDocument.GetElementsByTagName("Cell");
                        // The size is fixed by the first record: the row count is the number of
                        // records and the column count is that record's Cell count. A later record
                        // with more cells throws and yields null, for example with widths 4, 4, 5.
                        // A record with fewer cells leaves its trailing slots null.
                        if (rowsCount == 0 && colsCount == 0)
                        {
                            rowsCount = xNodeList.Count;
                            colsCount = xTempNodeList.Count;
                            arrObject = new object[rowsCount, colsCount];
                        }
                        for (int j = 0; j < xTempNodeList.Count; j++)
                        {
                            arrObject[i, j] = xTempNodeList[j].Attributes["Value"].Value;
                        }
                    }
                }
                return arrObject;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion

        #region Append more space
        /// <summary>
        /// Them cac dong rong vao dict phuc vu cho viec fill ra view
        /// </summary>
        /// <param name="countRows">Dem gia tri rows trong dictrionary</param>
        /// <param name="dictData">Dictionary cu</param>
        public void AppendCellSetingToDictData(ref int countRows, ref Dictionary<string, List<DictInfo>> dictData, int rowIndexEnd)
        {
            // Pads dictData with empty rows from one past the last row key up to rowIndexEnd,
            // exclusive. For example, keys 1, 2, 3 whose row 1 holds A_1 and B_1, with rowIndexEnd
            // 6, get rows 4 and 5 added, each with A and B entries whose Value is empty.
            try
            {
                DictDataObject.Clear();
                //Lấy dòng cuối cùng
                int rowEnd = 0;
                string keyFirst = string.Empty;
                List<string> columnsName = new List<string>();
                foreach (KeyValuePair<string, List<DictInfo>> item in dictData)
                {
                    // rowEnd ends as the key enumerated last, parsed as an integer, and a
                    // non-numeric key throws before anything is added. With an empty dictData,
                    // rowEnd stays 0 and no column names are found, so rows 1 to rowIndexEnd - 1
                    // are added with empty lists.
                    rowEnd = int.Parse(item.Key);
                    if (columnsName.Count > 0)
                        continue;
                    foreach (DictInfo dictInfo in item.Value)
                    {
                        // Column names are gathered from the first row that has cells, so each
                        // new row gets each column once.
                        columnsName.Add(dictInfo.Key.Split('_')[0]);
                    }
                }
                // No rows are added when rowIndexEnd is at most rowEnd + 1. An exception part-way
                // through is only logged, and the rows added so far stay in dictData.
                for (int row = rowEnd + 1; row < rowIndexEnd; row++)
                {
                    List<DictInfo> listStrValue = new List<DictInfo>();
                    foreach (string colName in columnsName)
                    {
                        DictInfo dictInfo = new DictInfo()
                        {
                            Key = colName + "_" + row.ToString(),
                            Value = string.Empty
                        };
                        listStrValue.Add(dictInfo);
                    }
                    dictData.Add(row.ToString(), listStrValue);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Raises _threadCounter before queuing, so StopProcessing already counts the work before
        /// the worker starts. The worker then fills DictDataObject for rows rowIndex to rowIndexEnd
        /// - 1.
        /// </summary>
        private static void CreateThread(int threadId, int rowIndex, int rowIndexEnd, List<string> listColumnName)
        {
            try
            {
                Console.WriteLine("Creating Thread {0}", threadId);

                var myMethodParameters = new MethodParameters();
                myMethodParameters.ThreadId = threadId;
                myMethodParameters.ThreadCreated = DateTime.Now;
                myMethodParameters.RowIndex = rowIndex;
                myMethodParameters.RowIndexEnd = rowIndexEnd;
                myMethodParameters.ListColumnName = listColumnName;

                Interlocked.Increment(ref _threadCounter);
                ThreadPool.QueueUserWorkItem(new WaitCallback(LongRunningProcess), myMethodParameters);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private static void LongRunningProcess(Object input)
        {
            MethodParameters myMethodParameters;
            myMethodParameters = (MethodParameters)input;

            var r = new Random(((MethodParameters)input).ThreadId);

            try
            {
                // Builds the same empty rows as AppendCellSetingToDictData but adds them to the
                // static DictDataObject; the counter is lowered only after the last row is added.
                for (int row = myMethodParameters.RowIndex; row < myMethodParameters.RowIndexEnd; row++)
                {
                    List<DictInfo> listStrValue = new List<DictInfo>();
                    foreach (string colName in myMethodParameters.ListColumnName)
                    {
                        DictInfo dictInfo = new DictInfo()
                        {
                            Key = colName + "_" + row.ToString(),
                            Value = string.Empty
                        };
                        listStrValue.Add(dictInfo);
                    }
                    DictDataObject.Add(row.ToString(), listStrValue);
                }

                Interlocked.Decrement(ref _threadCounter);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Blocks the calling thread, checking every 500 ms, until _threadCounter falls to zero; it
        /// returns at once when no worker is counted.
        /// </summary>
        private static void StopProcessing()
        {
            try
            {
                while (_threadCounter > 0)
                    Thread.Sleep(500);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

    }
}
