/*
 * Drives one land tax sheet in a FarPoint spreadsheet. AutoBindData_0 writes
 * PeriodInfo.LanXuatBan, builds the address column list and applies the tax office province rules.
 * CellChange_0 reacts to single edits: it looks up a rate in an XML catalogue and rewrites
 * formulas that point at column AJ. Validate_0 marks missing or out of range cells pink and
 * colours the sheet tab. The instance field listDiaChi links these calls, so AutoBindData_0 is
 * expected to run first. Column fields hold 1-based indexes, so every cell access subtracts one,
 * while ArrayCellId results are used as zero-based [column, row] pairs.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class LandTaxSheetHandler
    {
        /// <summary>
        /// Address column indexes. CellChange_0 compares them directly with its 1-based iCol, and
        /// they are lowered by one wherever they index Cells.
        /// </summary>
        int colTenTinh = HTKKFile.ColumnLettersToIndex("C");
        int colMaTinh = HTKKFile.ColumnLettersToIndex("AO");
        int colTenHuyen = HTKKFile.ColumnLettersToIndex("F");
        int colMaHuyen = HTKKFile.ColumnLettersToIndex("AP");
        int colTenXa = HTKKFile.ColumnLettersToIndex("I");
        int colMaXa = HTKKFile.ColumnLettersToIndex("AQ");
        int colTo = HTKKFile.ColumnLettersToIndex("L");
        int colDuongPho = HTKKFile.ColumnLettersToIndex("N");
        int colSoNha = HTKKFile.ColumnLettersToIndex("P");
        /// <summary>
        /// colAJ is the index used to read column AJ. colAJStr is the letter prefix used to build
        /// formulas such as AJ20.
        /// </summary>
        int colAJ = HTKKFile.ColumnLettersToIndex("AJ");
        string colAJStr = "AJ";
        /// <summary>
        /// Filled in AutoBindData_0 and then read by CellChange_0 and UpdateFormula_0. If
        /// those run before AutoBindData_0, the list is empty. Each further call to
        /// AutoBindData_0 appends the same seven columns again.
        /// </summary>
        List<int> listDiaChi = new List<int>();

        /// <summary>
        /// AutoBindData_0
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // ArrayCellId returns [column, row], so element 1 is the row and element 0 the
                // column for Cells[row, col].
                int[] cellLanDauTimThauTNDN = GeneralFunctions.ArrayCellId("AK_8");
                sView.Cells[cellLanDauTimThauTNDN[1], cellLanDauTimThauTNDN[0]].Value = PeriodInfo.LanXuatBan;

                // The list must be filled before the SetAllValueInRowSame_Table call below, which
                // receives it.
                listDiaChi.Add(colTenTinh);
                listDiaChi.Add(colMaTinh);
                listDiaChi.Add(colTenXa);
                listDiaChi.Add(colMaXa);
                listDiaChi.Add(colTo);
                listDiaChi.Add(colDuongPho);
                listDiaChi.Add(colSoNha);

                // Thay doi tinh theo CQT
                GeneralFunctions.ThayDoiTinhTheoCQTDangBang2Cap(sView, ToKhaiInfo.SheetInfos[0], PeriodInfo, -1, colTenTinh, colMaTinh, colTenHuyen, colMaHuyen, colTenXa, colMaXa, -1, true);
                // Runs after ThayDoiTinhTheoCQTDangBang2Cap. Both calls work on the first table of
                // the first sheet.
                GeneralFunctions.SetAllValueInRowSame_Table(sView, ToKhaiInfo.SheetInfos[0].Tables[0], listDiaChi, true, false);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failure here can leave the sheet partly
                // bound without the caller being told.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Called with the 1-based row and column of the edited cell. Each block below tests the
        /// edited position on its own, so one edit can trigger several of them.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetinfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetinfo.Tables[0];
                // 1-based sheet row of the table's first data row. The Cells row index
                // dataFirstRow + i - 1 addresses data row i.
                int dataFirstRow = table.Location.DataLocationTemplateRowStart;

                int iColCD22N01      = HTKKFile.ColumnLettersToIndex("V");
                int iColCS           = HTKKFile.ColumnLettersToIndex("X");
                int iColCheTaiTinh   = HTKKFile.ColumnLettersToIndex("Z");
                int iColKVuc         = HTKKFile.ColumnLettersToIndex("AB");
                int iColCF           = HTKKFile.ColumnLettersToIndex("AH");
                int iColVT_XHUyKho   = HTKKFile.ColumnLettersToIndex("AR");
                int iColKhuVuc       = HTKKFile.ColumnLettersToIndex("AS");

                // Editing X or Z refills AB of the same row with the rate found for the codes in
                // AR and AS. iRow - 1 turns the 1-based row into the Cells index.
                if (iCol == iColCS || iCol == iColCheTaiTinh)
                {
                    string vt_xhuyKho = sView.Cells[(int)iRow - 1, iColVT_XHUyKho - 1].Text.Trim();
                    string khuVuc = sView.Cells[(int)iRow - 1, iColKhuVuc - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(vt_xhuyKho) && !string.IsNullOrEmpty(khuVuc))
                    {
                        // The AR text goes in as ma_loai_dat and the AS text as ma_hang_dat. A
                        // missing file or code pair returns -1, so only a positive rate is written
                        // and anything else becomes 0.
                        double dinhSuatThue = GetDinhSuatThue(vt_xhuyKho, khuVuc);
                        if (dinhSuatThue > 0)
                        {
                            sView.Cells[(int)iRow - 1, iColKVuc - 1].Value = dinhSuatThue;
                        }
                        else
                        {
                            sView.Cells[(int)iRow - 1, iColKVuc - 1].Value = 0;
                        }
                    }
                }

                // Editing any address name column re-applies SetAllValueInRowSame_Table with the
                // list built in AutoBindData_0. If that list is still empty, the call gets no
                // columns.
                if (iCol == colTenTinh
                    || iCol == colTenHuyen
                    || iCol == colTenXa
                    || iCol == colTo
                    || iCol == colDuongPho
                    || iCol == colSoNha)
                    GeneralFunctions.SetAllValueInRowSame_Table(sView, ToKhaiInfo.SheetInfos[0].Tables[0], listDiaChi, true, false);

                string pathCellCt22 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TinhThue/ct22";
                string pathCellCt21 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TinhThue/ct21";
                string pathCellCt20 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TinhThue/ct20";

                // Find returns the first static cell whose Path equals the given XML path. The
                // three cells are used below through their 1-based CellTemplate row and column.
                HTKKCMCCellInfo cellCt22 = sheetinfo.StaticCells.Find(cell => cell.Path.Equals(pathCellCt22));
                HTKKCMCCellInfo cellCt21 = sheetinfo.StaticCells.Find(cell => cell.Path.Equals(pathCellCt21));
                HTKKCMCCellInfo cellCt20 = sheetinfo.StaticCells.Find(cell => cell.Path.Equals(pathCellCt20));

                if (iCol == iColCD22N01 || iCol == iColKVuc)
                {
                    // Points AH of the edited row at AJ of the same row. For iRow 20 the formula
                    // is AJ20, and the target cell is Cells[19, AH - 1].
                    sView.Cells[(int)iRow - 1, iColCF - 1].Formula = colAJStr + iRow;
                }

                // Editing the ct22 cell rewrites the AH formula of every table row. For example,
                // with dataFirstRow 15, data row i = 2 gets Cells[16, AH - 1] = AJ17, again the
                // same sheet row.
                if (iCol == cellCt22.CellTemplate.ColIndex && iRow == cellCt22.CellTemplate.RowIndex)
                {
                    // Cap nhat lai cong thuc lay tu cot AJ cho cac dong o bang giai trinh
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        sView.Cells[dataFirstRow + i - 1, iColCF - 1].Formula = colAJStr + (dataFirstRow + i);
                    }
                }

                if (iCol == iColCD22N01 || iCol == iColKVuc
                    || (iCol == cellCt20.CellTemplate.ColIndex && iRow == cellCt20.CellTemplate.RowIndex))
                {
                    // Sets ct21 to read AJ two rows below ct20, so with ct20 on row 90 the formula
                    // is AJ92.
                    sView.Cells[cellCt21.CellTemplate.RowIndex - 1, cellCt21.CellTemplate.ColIndex - 1].Formula = colAJStr + (cellCt20.CellTemplate.RowIndex + 2);
                    // Also copies the current AJ value from ct21's own row into ct21. That is the
                    // same cell as the formula's target only when ct21 sits two rows below ct20.
                    sView.Cells[cellCt21.CellTemplate.RowIndex - 1, cellCt21.CellTemplate.ColIndex - 1].Value = sView.Cells[cellCt21.CellTemplate.RowIndex - 1, colAJ - 1].Value;
                }

            }
            catch (Exception ex)
            {
                // Every failure above ends here and is only logged. This includes a ct20, ct21 or
                // ct22 path that Find does not locate.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns true whenever Validate_0 returns. Problems found in the data show up as
        /// pink cells and tab colour, not as a false result.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Validate_0 catches its own exceptions, so this rethrow is reached only if
                // something fails before the call. Using "throw ex" resets the stack trace.
                throw ex;
            }
        }
        /// <summary>
        /// Checks every table row and a few fixed cells below the table. Each failing cell is
        /// marked pink with a message and each passing cell is cleared, then tab 0 is coloured
        /// pink, yellow or white. The level starts from levelWarning[0], or 0 when the key is
        /// absent. It stays local and only decides the tab colour.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetinfo = ToKhaiInfo.SheetInfos[0];
                int lv = 0;
                levelWarning.TryGetValue(0, out lv);

                int colLDiaChi = HTKKFile.ColumnLettersToIndex("C");
                int colCD11 = HTKKFile.ColumnLettersToIndex("F");
                int colLuong = HTKKFile.ColumnLettersToIndex("I");
                int colLoaiDat = HTKKFile.ColumnLettersToIndex("R");
                int coluKN_MaLoaiDat = HTKKFile.ColumnLettersToIndex("T");
                int colTichDatDung = HTKKFile.ColumnLettersToIndex("V");
                int colCS = HTKKFile.ColumnLettersToIndex("X");
                int colCheTaiTinh = HTKKFile.ColumnLettersToIndex("Z");
                int colKhuVuc = HTKKFile.ColumnLettersToIndex("AB");

                //Kiểm tra CS
                int[] cellCS = GeneralFunctions.ArrayCellId("M_77");
                int[] cellCheTaiTinh = GeneralFunctions.ArrayCellId("M_79");
                int[] cellCD22 = GeneralFunctions.ArrayCellId("M_81");
                int[] cellThueDatTamTinh = GeneralFunctions.ArrayCellId("M_85");
                int[] cellQuaTrinhSD = GeneralFunctions.ArrayCellId("AE_56");

                // Message texts are read from cells of the sheet itself. msg1 is used for empty or
                // zero values, msg3 for future dates and msg4 for the over-limit case.
                string msg1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string msg2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msg3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                string msg4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29"));

                HTKKCMCTableInfo tableInfo = sheetinfo.Tables[0];
                int dataFirstRow = tableInfo.Location.DataLocationTemplateRowStart;
                // Number of data rows beyond the first; the fixed cells under the table move down
                // by this many rows. With 3 data rows countRow is 2, so the M_77 check reads the
                // row two below its template position.
                int countRow = tableInfo.RowsValues.Count - 1;

                // Kiểm tra lưới chi tiết
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // Because of Trim, text checks treat whitespace-only text as empty. A cell
                    // that passes gets RemoveValidate, which clears a mark left by an earlier run.
                    string strTenXa = sView.Cells[dataFirstRow + i - 1, colLDiaChi - 1].Text.Trim();
                    if (string.IsNullOrEmpty(strTenXa))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, dataFirstRow + i - 1, colLDiaChi - 1, msg1, 0);
                        lv = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, dataFirstRow + i - 1, colLDiaChi - 1);

                    string strCD11 = sView.Cells[dataFirstRow + i - 1, colLuong - 1].Text.Trim();
                    if (string.IsNullOrEmpty(strCD11))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, dataFirstRow + i - 1, colLuong - 1, msg1, 0);
                        lv = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, dataFirstRow + i - 1, colLuong - 1);

                    string strVT_XHuyKho = sView.Cells[dataFirstRow + i - 1, colLoaiDat - 1].Text.Trim();
                    if (string.IsNullOrEmpty(strVT_XHuyKho))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, dataFirstRow + i - 1, colLoaiDat - 1, msg1, 0);
                        lv = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, dataFirstRow + i - 1, colLoaiDat - 1);

                    string strKhuVuc = sView.Cells[dataFirstRow + i - 1, coluKN_MaLoaiDat - 1].Text.Trim();
                    if (string.IsNullOrEmpty(strKhuVuc))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, dataFirstRow + i - 1, coluKN_MaLoaiDat - 1, msg1, 0);
                        lv = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, dataFirstRow + i - 1, coluKN_MaLoaiDat - 1);

                    double strCF = Convert.ToDouble(sView.Cells[dataFirstRow + i - 1, colTichDatDung - 1].Value);
                    if (strCF == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, dataFirstRow + i - 1, colTichDatDung - 1, msg1, 0);
                        lv = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, dataFirstRow + i - 1, colTichDatDung - 1);

                    string strCt20ANongThon = sView.Cells[dataFirstRow + i - 1, colCS - 1].Text.Trim();
                    if (string.IsNullOrEmpty(strCt20ANongThon))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, dataFirstRow + i - 1, colCS - 1, msg1, 0);
                        lv = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, dataFirstRow + i - 1, colCS - 1);

                    string strCtHeTaiTinh = sView.Cells[dataFirstRow + i - 1, colCheTaiTinh - 1].Text.Trim();
                    if (string.IsNullOrEmpty(strCtHeTaiTinh))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, dataFirstRow + i - 1, colCheTaiTinh - 1, msg1, 0);
                        lv = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, dataFirstRow + i - 1, colCheTaiTinh - 1);

                    double strCt20KVuc = Convert.ToDouble(sView.Cells[dataFirstRow + i - 1, colKhuVuc - 1].Value);
                    if (strCt20KVuc == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, dataFirstRow + i - 1, colKhuVuc - 1, msg1, 0);
                        lv = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, dataFirstRow + i - 1, colKhuVuc - 1);
                }

                #region [Check điều kiện ngày trong chi tiết]

                // Kiểm tra ngày nhập không được lớn hơn ngày hiện tại
                string ngayBanGiaoDat = sView.Cells[cellCS[1] + countRow, cellCS[0]].Text.Trim();

                // This date is required, and an empty cell is flagged with msg1.
                if (string.IsNullOrEmpty(ngayBanGiaoDat))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellCS[1] + countRow, cellCS[0], msg1, 0);
                    lv = 2;
                }
                else
                {
                    // ParseExact throws on text that is not in dd/MM/yyyy format. That ends
                    // validation early and marks the tab pink.
                    DateTime date = DateTime.ParseExact(ngayBanGiaoDat, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

                    // The parsed date is at midnight while DateTime.Now includes the time. A date
                    // equal to today therefore passes, and only a later day is flagged with msg3.
                    if (DateTime.Compare(date, DateTime.Now) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellCS[1] + countRow, cellCS[0], msg3, 0);
                        lv = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, cellCS[1] + countRow, cellCS[0]);
                }

                // Kiểm tra ngày nhập không được lớn hơn ngày hiện tại
                string ngayBanGiaoNha = sView.Cells[cellCheTaiTinh[1] + countRow, cellCheTaiTinh[0]].Text.Trim();

                // This second date is optional: an empty cell only clears any earlier mark.
                if (!string.IsNullOrEmpty(ngayBanGiaoNha))
                {
                    DateTime date = DateTime.ParseExact(ngayBanGiaoNha, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

                    if (DateTime.Compare(date, DateTime.Now) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellCheTaiTinh[1] + countRow, cellCheTaiTinh[0], msg3, 0);
                        lv = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, cellCheTaiTinh[1] + countRow, cellCheTaiTinh[0]);
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, cellCheTaiTinh[1] + countRow, cellCheTaiTinh[0]);
                }
                #endregion

                #region [Kiểm tra giá trị so với giới hạn]

                double gtCPbTheododienTich = Convert.ToDouble(sView.Cells[cellCD22[1] + countRow, cellCD22[0]].Value);
                // AE_56 is read at its template position without the countRow offset, unlike the
                // M_81 value it limits.
                double gtinNhaDatCT = Convert.ToDouble(sView.Cells[cellQuaTrinhSD[1], cellQuaTrinhSD[0]].Value);
                // Equal values pass; only an M_81 value strictly larger than AE_56 is flagged with
                // msg4.
                if (gtCPbTheododienTich > gtinNhaDatCT)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellCD22[1] + countRow, cellCD22[0], msg4, 0);
                    lv = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, cellCD22[1] + countRow, cellCD22[0]);
                }
                #endregion

                // Hỗ trợ kiểm tra số tiền
                HTKKFile.RemoveValidate(sView, cellThueDatTamTinh[1] + countRow, cellThueDatTamTinh[0]);
                // The mark was cleared just before this read. A nonzero amount therefore leaves
                // the cell unmarked, and zero or empty marks it again.
                double tienChuaKiem = Convert.ToDouble(sView.Cells[cellThueDatTamTinh[1] + countRow, cellThueDatTamTinh[0]].Value);
                if (tienChuaKiem == 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellThueDatTamTinh[1] + countRow, cellThueDatTamTinh[0], msg1, 0);
                    lv = 2;
                }

                //Sheet color
                if (lv == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (lv == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // Checks after the one that threw do not run, so their marks stay as they were
                // before this call.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
            }
        }

        /// <summary>
        /// Get Định suất thuế từ bảng mã
        /// </summary>
        /// <param name="ma_loai_dat"></param>
        /// <param name="ma_hang_dat"></param>
        /// <returns></returns>
        public double GetDinhSuatThue(string ma_loai_dat, string ma_hang_dat)
        {
            // The catalogue is reloaded from the HTKKConfig.INTERFACE_INI folder on every call,
            // and CellChange_0 makes a call for each edit of X or Z.
            string pathfile = HTKKConfig.INTERFACE_INI + @"\" + "Catalogue_Map_ThueSuatDat.xml";
            if (!System.IO.File.Exists(pathfile)) return -1;
            else
            {
                XmlDocument Document = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities.
                Document.XmlResolver = null;
                Document.Load(pathfile);
                XmlNodeList nodesList = Document.DocumentElement.SelectNodes("/Root/Map");
                if (nodesList != null && nodesList.Count > 0)
                {
                    // Picks the first Map whose MaLoaiDat matches exactly (ordinal,
                    // case-sensitive), then its first child whose MaHangDat matches. Later
                    // duplicates are ignored.
                    XmlNode node_Map = nodesList.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["MaLoaiDat"] != null && x.Attributes["MaLoaiDat"].Value == ma_loai_dat);
                    if (node_Map != null && node_Map.ChildNodes.Count > 0)
                    {
                        XmlNode nodeLoaiDat = node_Map.ChildNodes.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["MaHangDat"] != null && x.Attributes["MaHangDat"].Value == ma_hang_dat);

                        if (nodeLoaiDat != null && nodeLoaiDat.Attributes["ThueSuat"] != null)
                        {
                            // The ThueSuat text is converted with the current culture. A value of
                            // 0 or less comes back as is, and CellChange_0 writes such a value as
                            // 0.
                            return Convert.ToDouble(nodeLoaiDat.Attributes["ThueSuat"].Value);
                        }
                    }
                }
                // -1 covers every lookup miss here, the same value returned when the file is
                // absent.
                return -1;
            }
        }


        /// <summary>
        /// Hàm update lại công thức cho tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // This calls ThayDoiTinhTheoCQTDangBang, while AutoBindData_0 uses the
                // DangBang2Cap variant. Returns false only when an exception is logged.
                GeneralFunctions.ThayDoiTinhTheoCQTDangBang(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], PeriodInfo, -1, colTenTinh, colMaTinh, colTenHuyen, colMaHuyen, colTenXa, colMaXa, -1, true);
                // Reuses listDiaChi, so this depends on AutoBindData_0 having run on the same
                // instance.
                GeneralFunctions.SetAllValueInRowSame_Table(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0].Tables[0], listDiaChi, true, false);

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
    }
}
