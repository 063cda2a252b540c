/*
 * Reacts to edits and clicks on the contract sheet (sheet index 2) of a tax form and, separately,
 * checks the declared period and runs the form's validators. CellChange_2 runs on each edit: it
 * looks up the edited row, groups the rows by the number before the dot in column B, and picks the
 * groups that share the same tax code in column J. It then recomputes the totals on the contract
 * rows, the sheet-level totals and the lock state. CellClick_2 saves the tax code before an edit
 * so that CellChange_2 can detect a change through the shared field _valueMstOld. _iRowClick
 * records the last clicked row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using System.Reflection;
using TAX.HTKK.Utilities.Control;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Lop xu ly to khai thue khoan
    /// </summary>
    public partial class ContractSheetHandler
    {
        /// <summary>
        /// Handles an edit at a 1-based row and column of sheet 2; every cell access subtracts 1.
        /// Each step is guarded by a test on the edited column, so one edit runs only the steps for
        /// its column, in the order written. Several early returns skip all later steps. These
        /// include the row-height update at the end.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // sView is read before the null check, so a missing sheet info stops the handler
                // only after the sheet itself has been fetched.
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                if (sInfo == null)
                {
                    return;
                }

                #region Khai bao bien
                // The variable names do not all match the letters they hold. colT holds column U,
                // colU holds T, colAB holds Z, colZ holds AA and colAA holds AB. Every later test
                // and call uses these variables, so keep this mapping in mind when reading the
                // ranges below.
                int colB = HTKKFile.ColumnLettersToIndex("B");//Row index thu tự
                int colD = HTKKFile.ColumnLettersToIndex("D");
                int colE = HTKKFile.ColumnLettersToIndex("E");
                int colF = HTKKFile.ColumnLettersToIndex("F");//Tên hợp đồng
                int colG = HTKKFile.ColumnLettersToIndex("G");
                int colJ = HTKKFile.ColumnLettersToIndex("J");//MST bên Việt Nam
                int colL = HTKKFile.ColumnLettersToIndex("L");
                int colO = HTKKFile.ColumnLettersToIndex("O");
                int colP = HTKKFile.ColumnLettersToIndex("P");
                int colQ = HTKKFile.ColumnLettersToIndex("Q");
                int colR = HTKKFile.ColumnLettersToIndex("R");
                int colS = HTKKFile.ColumnLettersToIndex("S");
                int colT = HTKKFile.ColumnLettersToIndex("U");
                int colU= HTKKFile.ColumnLettersToIndex("T");
                int colV = HTKKFile.ColumnLettersToIndex("V");
                int colW = HTKKFile.ColumnLettersToIndex("W");
                int colY = HTKKFile.ColumnLettersToIndex("Y");
                int colX = HTKKFile.ColumnLettersToIndex("X");
                int colAB = HTKKFile.ColumnLettersToIndex("Z");
                int colZ = HTKKFile.ColumnLettersToIndex("AA");
                int colAA = HTKKFile.ColumnLettersToIndex("AB");
                int colAC= HTKKFile.ColumnLettersToIndex("AC");
                int colAD = HTKKFile.ColumnLettersToIndex("AD");
                int colAE = HTKKFile.ColumnLettersToIndex("AE");
                int colAL = HTKKFile.ColumnLettersToIndex("AL");
                int colAM = HTKKFile.ColumnLettersToIndex("AM");
                int colAN = HTKKFile.ColumnLettersToIndex("AN");
                int colAO = HTKKFile.ColumnLettersToIndex("AO");
                int colAP = HTKKFile.ColumnLettersToIndex("AP");
                int colAQ = HTKKFile.ColumnLettersToIndex("AQ");
                int colAU = HTKKFile.ColumnLettersToIndex("AU");
                int colAT = HTKKFile.ColumnLettersToIndex("AT");
                int colAV = HTKKFile.ColumnLettersToIndex("AV");
                int colAI = HTKKFile.ColumnLettersToIndex("AI");
                int colAK = HTKKFile.ColumnLettersToIndex("AK");
                int colAJ = HTKKFile.ColumnLettersToIndex("AJ");

                // These XPath-like strings are matched against StaticCells paths on sheet 0 to
                // find the header cells that receive the contract code and the two sheet-level
                // totals.
                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";

                // These texts come from fixed zero-based rows of column E on the last sheet. They
                // are only passed on to the checks below as arguments.
                string valueColC = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string valueColCTemp = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string valueColCTemp1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string valueColTMSTCoQuan = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string valueColTNWeb = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string valueColTMKWeb = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // These column groups are handed unchanged to the stable-period and lock/unlock
                // helpers. columns and iNotClearDD both go to TinhKyThanhToanOnDinh and
                // TuDongTachNeuVatNam.
                List<int> columns = new List<int>();
                columns.Add(colG);
                columns.Add(colJ);
                columns.Add(colL);
                columns.Add(colO);
                columns.Add(colP);
                columns.Add(colQ);
                columns.Add(colR);
                columns.Add(colS);
                columns.Add(colT);
                columns.Add(colV);
                columns.Add(colW);
                columns.Add(colY);
                columns.Add(colAL);
                List<int> iNotClearDD = new List<int>();
                iNotClearDD.Add(colAB);
                iNotClearDD.Add(colAU);
                iNotClearDD.Add(colAV);
                List<int> iColAM = new List<int>();
                iColAM.Add(colAM);
                List<int> workColAL = new List<int>();
                workColAL.Add(colAL);
                workColAL.Add(colAP);
                workColAL.Add(colAQ);
                List<int> iColAD = new List<int>();
                iColAD.Add(colAD);
                List<int> iWColAA = new List<int>();
                iWColAA.Add(colAA);
                iWColAA.Add(colAC);
                iWColAA.Add(colAE);
                List<int> iConLai = new List<int>();
                iConLai.Add(colF);
                List<int> iColZ = new List<int>();
                iColZ.Add(colZ);
                List<int> iNotClearAM = new List<int>();
                iNotClearAM.Add(colAM);

                // Find returns null when no static cell has the path. The two results are used
                // only by the sheet-0 total steps near the end.
                HTKKCMCCellInfo cell23 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo item)
                {
                    return item.Path == pathCt23ToKhai;
                });
                HTKKCMCCellInfo cell24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo item)
                {
                    return item.Path == pathCt24ToKhai;
                });
                Dictionary<string, List<int>> cacHopDongTemp = new Dictionary<string, List<int>>();

                HTKKCMCTableInfo table23 = sInfo.Tables[0];

                #endregion

                // The text in colT (column U) is the lookup key. A two-element entry writes
                // element 0 into colU (column T) and element 1 back into the edited cell.
                if (iCol == colT)
                {
                    string[] dataMucDich = dicDMMucDich[sView.Cells[(int)iRow - 1, colT - 1].Text.Trim()];

                    if (dataMucDich.Length == 2)
                    {
                        sView.Cells[(int)iRow - 1, colU - 1].Text = dataMucDich[0];
                        sView.Cells[(int)iRow - 1, colT - 1].Text = dataMucDich[1];
                    }
                }

                if (iCol == colAU)
                {
                    string txtValueMTT = sView.Cells[(int)iRow - 1, colAU - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(txtValueMTT))
                    {
                        // An unknown code clears AT. An empty cell skips the lookup.
                        string[] dataMTTHD;
                        // TryGetValue lets an unmatched code clear AT. A matched entry of length
                        // two fills AT and rewrites AU. Other lengths leave both cells as they
                        // are.
                        if (!dicDMTTHopDong.TryGetValue(txtValueMTT, out dataMTTHD))
                            sView.Cells[(int)iRow - 1, colAT - 1].Text = "";
                        else if (dataMTTHD.Length == 2)
                        {
                            sView.Cells[(int)iRow - 1, colAT - 1].Text = dataMTTHD[0];
                            sView.Cells[(int)iRow - 1, colAU - 1].Text = dataMTTHD[1];
                        }
                    }
                }

                if (iCol == colY)
                {
                    string tenDonVi = sView.Cells[(int)iRow - 1, colY - 1].Text.Trim();
                    // The search is by value. When no entry matches, FirstOrDefault yields the
                    // default pair, whose Key and Value are null, and those nulls are written back
                    // into X and Y.
                    KeyValuePair<string, string> dataDonVi = dicDMPhuongXaTheoCQTTmp.FirstOrDefault(
                            delegate(KeyValuePair<string, string> item)
                            {
                                return item.Value == tenDonVi;
                            }
                        );
                    sView.Cells[(int)iRow - 1, colX - 1].Text = dataDonVi.Key;
                    sView.Cells[(int)iRow - 1, colY - 1].Text = dataDonVi.Value;
                }
                //Tu dong dien ma hop dong khi ten thay doi
                string valueMaHD = "";
                // A contract name is matched by value in dicDMHopDongTmp. Its key goes into column
                // E, and four checks run in this fixed order. When no name matches, valueMaHD
                // stays empty and none of the four checks runs.
                if (iCol == colF)
                {
                    string valueTenHD = sView.Cells[(int)iRow - 1, colF - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(valueTenHD))
                    {
                        var dataHopDong = dicDMHopDongTmp.FirstOrDefault(
                                delegate(KeyValuePair<string, string> item)
                                {
                                    return item.Value == valueTenHD;
                                }
                            );
                        valueMaHD = dataHopDong.Key;
                        if (!string.IsNullOrEmpty(valueMaHD))
                        {
                            sView.Cells[(int)iRow - 1, colE - 1].Text = valueMaHD;
                            CheckNeuTichChonHDKyThanhToan1Lan(sView, sInfo, PeriodInfo, valueMaHD, (int)iRow, colAA, colAC, colAD, colAI);
                            TinhLaiSTT(sView, sInfo, colB, colE);
                            CheckChonHopDongTrungKy(sView, sInfo, colB, colE, colF, valueColCTemp, true);
                            CheckChonHopDongDauTien(sView, sInfo, colB, colE, colF, valueColCTemp1, true);
                        }
                    }
                }
               
                // When the name lookup did not set a code, the code already in column E is used.
                // The later MA_HOP_DONG tests depend on it.
                if (string.IsNullOrEmpty(valueMaHD))
                {
                    valueMaHD = sView.Cells[(int)iRow - 1, colE - 1].Text.Trim();
                }
                // Only the part before the first dot identifies the contract. For example, "4.2"
                // and "4" both give "4". Split on an empty text returns one empty element, so
                // index 0 always exists.
                string txtTriGia = sView.Cells[(int)iRow - 1, colB - 1].Text.Trim();
                string[] sSTTCheck = txtTriGia.Split('.');
                string sSTTHD = sSTTCheck[0];
                Dictionary<string, List<int>> cacHopDong = LayCacHangCungHopDong(sView, sInfo, colB);

                // A row whose number is in no group ends the handler here, before any check or
                // total below.
                if (!cacHopDong.ContainsKey(sSTTHD))
                {
                    return;
                }
                // iRowHD is the 1-based first row of the contract's group, and it serves as the
                // contract row for the steps below.
                int iRowHD = cacHopDong[sSTTHD][0];
                cacHopDongTemp = TimHopDongCungMSTCungNam(sView, table23, iRowHD, colB, colJ, cacHopDong);
                // The comparison uses the tax code saved by CellClick_2. If that code is empty,
                // CheckCacHopDongAnhHuongSauKhiDieuChinhMST returns every group, so all contracts
                // are merged in. The saved value is then updated, so that a second edit compares
                // against the new code.
                if (iCol == colJ && _valueMstOld != sView.Cells[(int)iRow - 1, colJ - 1].Text.Trim())
                {
                    Dictionary<string, List<int>> cacHopDongAnhHuong = CheckCacHopDongAnhHuongSauKhiDieuChinhMST(sView, table23, iRowHD, colB, colJ, _valueMstOld, cacHopDong);
                    if (cacHopDongAnhHuong.Count > 0)
                    {
                        foreach (KeyValuePair<string, List<int>> item in cacHopDongAnhHuong)
                        {
                            if (!cacHopDongTemp.ContainsKey(item.Key))
                            {
                                cacHopDongTemp.Add(item.Key, item.Value);
                            }
                        }
                    }
                    _valueMstOld = sView.Cells[(int)iRow - 1, colJ - 1].Text.Trim();
                }

                if (iCol == colAA || iCol == colAC)
                {
                    // A failed date check on an AA or AC edit stops the handler, so none of the
                    // totals below are recomputed.
                    if (!CheckDenNgayNhoHonTuNgay(sView, iRowHD, (int)iRow, colAA, colAC, valueColTMSTCoQuan, valueColTNWeb, valueColTMKWeb, true, colAI))
                    {
                        return;
                    }
                }

                // This overload runs only for rows whose code differs from MA_HOP_DONG. An AA or
                // AC edit on such a row therefore runs both overloads of
                // CheckDongConCaNhanPhaiNopThue, this one first.
                if (valueMaHD != MA_HOP_DONG)
                {
                    if (iCol == colAA || iCol == colAC)
                    {
                        CheckDongConCaNhanPhaiNopThue(sView, colB, (int)iRow, colAI, colAA, colAC, sInfo);
                    }
                }
                if (iCol == colF || iCol == colAA || iCol == colAC || iCol == colAM || iCol == colAO)
                {
                    CheckDongConCaNhanPhaiNopThue(sView, colB, (int)iRow, colAP, colAI, colAA, colAC, colAO);
                }
                // For the D_D period type, a name edit while more than one group exists marks the
                // contract row's F cell pink and ends the handler. In every other case the mark is
                // removed and processing continues.
                if (iCol == colF)
                {
                    if (PeriodInfo.KieuKy == "D_D")
                    {
                        if (cacHopDong.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRowHD - 1, colF - 1, valueColC, 0);
                            return;
                        }
                    }
                    HTKKFile.RemoveValidate(sView, iRowHD - 1, colF - 1, false);
                }


                // The contract code is recomputed only when the edit is on the group's first row.
                if (iRowHD == iRow)
                {
                    if (iCol == colAU || iCol == colF || iCol == colAA)
                    {
                        TinhMaHopDong(sView, TTinChung, colAA, colE, colB, colAT, colAV, (int)iRow, ToKhaiInfo.SheetInfos[2].Tables[0]);
                    }
                }


                // For the D_D period type, the AV value of the contract row is copied into the
                // sheet-0 cell found by pathMaHDToKhai. An empty AV leaves that cell unchanged.
                if (PeriodInfo.KieuKy == "D_D" && (iCol == colF || iCol == colAU || iCol == colAV))
                {

                    string valueColAV = sView.Cells[iRowHD - 1, colAV - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(valueColAV))
                    {
                        HTKKCMCCellInfo itemCellMaHD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(item => item.Path == pathMaHDToKhai);
                        winFpSpread.Sheets[0].Cells[itemCellMaHD.CellTemplate.RowIndex - 1, itemCellMaHD.CellTemplate.ColIndex - 1].Text = valueColAV;
                    }
                }

                //Khoa ki thanh toan o dinh
                int valueKyHopDongOnDinh = 0;
                if (iCol == colF || iCol == colZ || iCol == colAA || iCol == colAC || iCol == colAD || iCol == colAE)
                {
                    // A non-zero result from either helper means the rows may have been renumbered
                    // or split. The numbering and both groupings are then rebuilt, so the steps
                    // below use current row indices.
                    valueKyHopDongOnDinh = TinhKyThanhToanOnDinh(sView, sInfo, PeriodInfo, colZ, (int)iRow, colE, colF, colAA, colAC, colAD, colAE, colB, colAI, columns, iNotClearDD, colD, iRowHD); 
                    if (valueKyHopDongOnDinh == 0)
                    {
                        valueKyHopDongOnDinh = TuDongTachNeuVatNam(sView, sInfo, (int)iRow, colE, colF, colAA, colAC, colAE, colB, colAI, columns, iNotClearDD, colD, colZ, iRowHD);
                    }
                    if (valueKyHopDongOnDinh > 0)
                    {
                        TinhLaiSTT(sView, sInfo, colB, colE);
                        cacHopDong = LayCacHangCungHopDong(sView, sInfo, colB);
                        cacHopDongTemp = TimHopDongCungMSTCungNam(sView, table23, iRowHD, colB, colJ, cacHopDong);
                    }
                }

                // The range test compares column indices. It covers AA through AL, while Z (colAB)
                // and AM fall outside it. The first row's index is read again because the groups
                // may have been rebuilt above.
                if (cacHopDong.Count > 0 && (iCol == colF || (iCol >= colZ && iCol < colAM)))
                {
                    iRowHD = cacHopDong[sSTTHD][0];
                    if (iCol == colF || iCol == colZ || iCol == colAA || iCol == colAC || iCol == colAD || iCol == colAE)
                    {
                        // AL on the contract row is zeroed only for structural edits, but AM is
                        // zeroed for every edit in the range. Then the group's first row gets AK =
                        // 0, and each later row gets AutoShowYear and then TinhTongGiaTriHD.
                        sView.Cells[iRowHD - 1, colAL - 1].Value = 0;
                    }
                    sView.Cells[iRowHD - 1, colAM - 1].Value = 0;

                    for (int i = 0; i < cacHopDong[sSTTHD].Count; i++)
                    {
                        int iSTTKyHopDong = cacHopDong[sSTTHD][i];
                        if (i == 0)
                        {
                            sView.Cells[iSTTKyHopDong - 1, colAK - 1].Value = 0;
                        }
                        else
                        {
                            AutoShowYear(sView, iSTTKyHopDong, colE, colAA, colAC, colAD);
                            bool isClear;
                            // isClear is true for the same six columns that trigger the
                            // stable-period step above, and false for the other columns in the
                            // range.
                            if (iCol == colF || iCol == colZ || iCol == colAA || iCol == colAC || iCol == colAD || iCol == colAE)
                            {
                                isClear = true;
                            }
                            else
                            {
                                isClear = false;
                            }
                            TinhTongGiaTriHD(sView, iRowHD, iSTTKyHopDong, colE, colAA, colAC, colAE, colAI, colAM, colAK, colAJ, colAL, isClear);
                        }


                    }
                }

                // These sums run only on an edit of AM itself, and only for rows whose code
                // differs from MA_HOP_DONG.
                if (valueMaHD != MA_HOP_DONG && iCol == colAM)
                {
                    SumTinhTongGiaTriHD(sView, cacHopDong[sSTTHD], colAM, colAA, colAC, colAI);
                }

                // The range limits grow step by step: below AN, below AQ, up to AM and up to AQ.
                // Each total runs only for edits that can change its inputs.
                if (cacHopDong.Count > 0 && (iCol == colF || (iCol >= colZ && iCol < colAN)))
                {
                    DoanhThuBinhQuanThangCuaHD(sView, colAM, colAN, colE, colAL, cacHopDong[sSTTHD]);
                }

                if (iCol == colF || iCol == colJ || iCol == colAM || iCol == colZ || iCol == colAA || iCol == colAC || iCol == colAE || iCol == colAL)
                {
                    // The yearly total and the payable-tax step work on cacHopDongTemp, the groups
                    // sharing the tax code. The two sheet-0 totals below work on every group in
                    // cacHopDong.
                    TongDoanhThuPhatSinhTrongNam(sView, cacHopDongTemp, colAD, colAM, colAO, colB, colJ);
                }
                if (iCol == colF || iCol == colJ || iCol == colAM || iCol == colZ || iCol == colAA || iCol == colAC || iCol == colAE || iCol == colAL || iCol == colAO)
                {
                    CaNhanPhaiNopThue(sView, cacHopDongTemp, PeriodInfo, colE, colAN, colAO, colB, colAP, colAA, colAC, colAI);
                }
                if (cacHopDongTemp.Count > 0 && (iCol == colF || iCol == colJ || (iCol >= colZ && iCol < colAQ)))
                {
                    DoanhThuTinhTheTrongKy(sView, cacHopDongTemp, colE, colB, colAP, colAQ, colAM, colAA, colAC);
                }
                if (valueMaHD != MA_HOP_DONG && iCol == colAQ)
                {
                    SumDoanhThuTinhTheTrongKy(sView, cacHopDong[sSTTHD], colAQ, colAA, colAC);
                }
                if (cacHopDong.Count > 0 && (iCol == colF || iCol == colJ || (iCol >= colZ && iCol <= colAM)))
                {
                    TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sView, PeriodInfo, cell23, cacHopDong, colAI, colAM, colAA, colAC, colE);
                }
                if (cacHopDong.Count > 0 && (iCol == colF || iCol == colJ || (iCol >= colZ && iCol <= colAQ)))
                {
                    TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sView, PeriodInfo, cell24, cacHopDong, colAI, colAQ, colAA, colAC, colE);
                }

                if (iCol == colF)
                {
                    // The zero-based row 51 of column E on the last sheet supplies the text passed
                    // to this check.
                    string value2HopDongKhongLienTu = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                    Check2HopDongKhongDuocLienTiep(sView, sInfo, colB, colE, colF, value2HopDongKhongLienTu, true);
                }

                if (iCol == colF || iCol == colJ || iCol == colZ || iCol == colAA || iCol == colAC || iCol == colAE || iCol == colAL || iCol == colAM || iCol == colAO)
                {
                    // Lock state is recomputed for the same-tax-code groups after all totals are
                    // updated.
                    LockUnLockDongHopDongHoacKy(sView, sInfo, colB, colE, colD, colAI, columns, iNotClearDD, iColZ, iWColAA, iColAM, iConLai, workColAL, colAA, colAC, iNotClearAM, colAO, colAP, iColAD, cacHopDongTemp);
                }

                if (iCol == colF)
                {
                    // A failed check here ends the handler before the contract columns are copied
                    // down and before the row height is set.
                    if (!CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo))
                    {
                        return;
                    }
                }

                //Tu dong dien xuong duoi cac thong tin cua dong hop dong
                if (iCol == colF || iCol == colZ || iCol == colAA || iCol == colAC || iCol == colAE || iCol == colAU || iCol == colAV)
                {
                    // The edited row's number is cut at the first dot, for example "3.1" becomes
                    // "3". For each same-tax-code group, the AT, AU and AV values from its first
                    // row are copied to its other rows. After the first pass the cut leaves value
                    // unchanged.
                    string value = sView.Cells[(int)iRow - 1, colB - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(value))
                    {
                        foreach (KeyValuePair<string, List<int>> item in cacHopDongTemp)
                        {
                            KeyValuePair<string, List<int>> itemHopDong = item;
                            string value1 = sView.Cells[itemHopDong.Value[0] - 1, colAT - 1].Text.Trim();
                            string value2 = sView.Cells[itemHopDong.Value[0] - 1, colAU - 1].Text.Trim();
                            string value3 = sView.Cells[itemHopDong.Value[0] - 1, colAV - 1].Text.Trim();
                            if (value.IndexOf(".") >= 0)
                            {
                                value = value.Substring(0, value.IndexOf("."));
                            }
                            Set1RowHDToAllRowKy(sView, itemHopDong.Value, colB, colAT, value1, value);
                            Set1RowHDToAllRowKy(sView, itemHopDong.Value, colB, colAU, value2, value);
                            Set1RowHDToAllRowKy(sView, itemHopDong.Value, colB, colAV, value3, value);
                        }
                    }
                }
                // This check runs once per same-tax-code group, with column AP, for the same
                // columns that trigger the lock step.
                if (iCol == colF || iCol == colJ || iCol == colZ || iCol == colAA || iCol == colAC || iCol == colAE || iCol == colAL || iCol == colAM || iCol == colAO)
                {
                    foreach (KeyValuePair<string, List<int>> item in cacHopDongTemp)
                    {
                        KeyValuePair<string, List<int>> itemHopDong = item;
                        CheckChiTieu23BoTichDongHD(sView, itemHopDong.Value, colAP);
                    }
                }

                // Row height is adjusted only when no early return was taken.
                GeneralFunctions.SetRowHeight(sView, (int)iRow);
            }
            catch (Exception ex)
            {
                // An exception ends the handler after logging. Cell writes made before the failure
                // stay in the sheet.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
       
        /// <summary>
        /// Returns the groups whose rows share the tax code in column J of row iRow. The result is
        /// a subset of cacHopDong keyed by the number before the dot.
        /// </summary>
        public Dictionary<string, List<int>> TimHopDongCungMSTCungNam(
            SheetView sView,
            HTKKCMCTableInfo table,
            int iRow,
            int colStt,
            int colMst,
            Dictionary<string, List<int>> cacHopDong
           )
        {
            Dictionary<string, List<int>> cacHopDongTemp = new Dictionary<string, List<int>>();
            try
            {
                // When the tax code is empty, rows are matched on the text in column B instead, so
                // the result is usually the row's own group.
                string valueColMst = sView.Cells[iRow - 1, colMst - 1].Text.Trim();
                string valueColSTT = sView.Cells[iRow - 1, colStt - 1].Text.Trim();
                List<int> columns = new List<int>();
                List<string> values = new List<string>();
                if (!string.IsNullOrEmpty(valueColMst))
                {
                    columns.Add(colMst);
                    values.Add(valueColMst);
                }
                else
                {
                    columns.Add(colStt);
                    values.Add(valueColSTT);
                }

                List<int> indexRow23Cua1HD = GeneralFunctions.GetRowIndexInSViewByCompares(sView, table,
                    columns, values);

                foreach (var row in indexRow23Cua1HD)
                {
                    string valueSTTHD = sView.Cells[row - 1, colStt - 1].Text.Trim();
                    string[] splitSTTHd = valueSTTHD.Split('.');
                    // The check on the key keeps each contract once, even when several of its rows
                    // match. The indexer on cacHopDong throws when a matched row's number has no
                    // group, and the catch then returns the full grouping.
                    if (!cacHopDongTemp.ContainsKey(splitSTTHd[0]))
                    {
                        cacHopDongTemp.Add(splitSTTHd[0], cacHopDong[splitSTTHd[0]]);
                    }
                }
                // With no matching rows, the whole grouping is returned, so callers always get a
                // non-empty set when cacHopDong is non-empty.
                if (cacHopDongTemp.Count > 0)
                {
                    return cacHopDongTemp;
                }
                return cacHopDong;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return cacHopDong;
            }
        }

        /// <summary>
        /// Tra ve list cac hop dong bi anh huong sau khi chinh sua ma so thue
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<int>> CheckCacHopDongAnhHuongSauKhiDieuChinhMST(
            SheetView sView,
            HTKKCMCTableInfo table,
            int iRow,
            int colStt,
            int colMst,
            string valueColMstOld,
            Dictionary<string, List<int>> cacHopDong
           )
        {
            Dictionary<string, List<int>> cacHopDongTemp = new Dictionary<string, List<int>>();
            try
            {
                // An empty previous tax code returns every group. CellChange_2 then merges all
                // contracts into its working set.
                if (string.IsNullOrEmpty(valueColMstOld))
                {
                    return cacHopDong;
                }
                List<int> columns = new List<int>();
                List<string> values = new List<string>();

                columns.Add(colMst);
                values.Add(valueColMstOld);

                // Rows are matched on the previous tax code only, to find the contracts that
                // shared it before the edit.
                List<int> indexRow23Cua1HD = GeneralFunctions.GetRowIndexInSViewByCompares(sView, table,
                    columns, values);

                foreach (var row in indexRow23Cua1HD)
                {
                    string valueSTTHD = sView.Cells[row - 1, colStt - 1].Text.Trim();
                    string[] splitSTTHd = valueSTTHD.Split('.');
                    if (!cacHopDongTemp.ContainsKey(splitSTTHd[0]))
                    {
                        cacHopDongTemp.Add(splitSTTHd[0], cacHopDong[splitSTTHd[0]]);
                    }
                }
                // Unlike TimHopDongCungMSTCungNam, no match or an exception gives an empty result,
                // so CellChange_2 adds nothing in those cases.
                if (cacHopDongTemp.Count > 0)
                {
                    return cacHopDongTemp;
                }
                return new Dictionary<string, List<int>>();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return new Dictionary<string, List<int>>();
            }
        }

        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Only the clicked row is recorded for sheet 1.
                _iRowClick = iRow;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        public void CellClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The clicked row is recorded for every column. The tax code is saved only for
                // clicks on column J.
                _iRowClick = iRow;

                int colJ = HTKKFile.ColumnLettersToIndex("J");//MST bên Việt Nam

                if (iCol == colJ)
                {
                    // The tax code is stored before editing so CellChange_2 can tell
                    // whether it changed.
                    _valueMstOld = winFpSpread.Sheets[2].Cells[(int)iRow - 1, colJ - 1].Text.Trim();
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Kiem tra thoi gian ke khai
        /// - Quy tu quy 3/2015
        /// - Khong ke khai thang, quy cho tuong lai
        /// </summary>
        /// <returns></returns>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Months are counted as (year - 1) * 12 + month. For example, month 12 of one year
                // and month 1 of the next differ by exactly 1, so a later period always has a
                // larger count.
                int dateMinMonth = ((DateTime.Now.Year - 1) * 12) + DateTime.Now.Month;
                // (month + 2) / 3 turns months 1–3 into 1, 4–6 into 2, and so on. For example,
                // month 5 gives 7 / 3 = 2 with integer division.
                int dateMinQuarter = ((DateTime.Now.Year - 1) * 4) + (DateTime.Now.Month + 2) / 3;
                // A year, month or quarter that is not a number makes int.Parse throw. The catch
                // logs the error and returns false without showing a message.
                int periodYear = int.Parse(PeriodInfo.Nam);
                if (PeriodInfo.KieuKy == "M")
                {
                    int periodMonth = ((periodYear - 1) * 12) + int.Parse(PeriodInfo.Thang);
                    // A month count of zero or below is rejected silently, with no message.
                    if (periodMonth > 0)
                    {
                        if (periodMonth > dateMinMonth)
                        {
                            frmMessage frm = new frmMessage("0062", "3", "", "Thông báo");
                            frm.ShowDialog();
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // A quarter after the current one fails first. The fixed earliest quarter is
                    // checked only afterward.
                    int periodQuarter = ((periodYear - 1) * 4) + int.Parse(PeriodInfo.Quy);
                    if (periodQuarter > dateMinQuarter)
                    {
                        frmMessage frm = new frmMessage("0045", "3", "", "Thông báo");
                        frm.ShowDialog();
                        return false;
                    }
                    // The limit is built with the same quarter formula as periodQuarter, so the
                    // two can be compared directly.
                    int iDauQuy32015 = ((2015 - 1) * 4) + 3;
                    if (periodQuarter < iDauQuy32015)
                    {
                        frmMessage frm = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        frm.ShowDialog();
                        return false;
                    }
                }
                // Period types other than M and Q pass without any check.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Validate so lieu trong to khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning"></param>
        /// <returns>Luon tra ve true</returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // The error log is cleared before the three validators run, in sheet order 0, 1, 2.
            // The return value does not depend on their outcome.
            HTKKFile.deleteLogErrorBigData();
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }
    }
}
