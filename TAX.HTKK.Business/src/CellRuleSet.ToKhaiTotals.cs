  /*
   * Fills cells of the main declaration sheet of a corporate income tax form held in a FarPoint
   * spread, either by copying values or by adding up totals from appendix sheets PL03_3a to
   * PL03_3d. Most methods copy the value in column P of a target cell's own row into that target
   * cell, or copy one fixed cell into another. The C11, C12, C13 and D7 methods instead add up
   * footer or header cells from every table of the appendix sheets. Cell positions come from
   * ConvertPathToCellId or GeneralFunctions.ArrayCellId as arrays holding the column at index 0
   * and the row at index 1, which is why every write uses Cells[id[1], id[0]]. Each cell-writing
   * method except the two AutoBindData ones catches any exception, logs it under the method name
   * and, because the write is its last step, leaves the target cell unchanged.
   */
  using System;
  using TAX.HTKK.Utilities.Entity;
  using TAX.HTKK.Utilities.Core;
  using FarPoint.Win.Spread;
  using FarPoint.Win.Spread.CellType;
  using System.Windows.Forms;
  using System.IO;
  using System.Reflection;

  namespace TAX.HTKK.Business {
      public partial class CellRuleSet {
          /// <summary>
          /// Tự bind dữ liệu từ PL03_3a, 3b, 3c, 3d 
          /// </summary>
          /// <param name="winFpSpread"></param>
          /// <param name="PeriodInfo"></param>
          /// <param name="ToKhaiInfo"></param>
          public void AutoBindData_21(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo) {
              // Reads sheet layouts from the _ToKhaiInfo field rather than from the ToKhaiInfo
              // argument. Each lock/unlock call must pair a sheet and its sheet info through the
              // same index field, or one appendix's rules would run against another sheet's
              // layout.
              SetPhuLucND92(winFpSpread);
              LockUnlockMucBUuDaiCungTinh_PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);
              LockUnlockMucBUuDaiCungTinh_PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);
              LockUnlockMucBUuDaiCungTinh_PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);
              LockUnlockMucBUuDaiCungTinh_PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);
          }

          /// <summary>
          /// Tự bind dữ liệu
          /// C7 - Tên thuế suất và thuế suất từ chỉ tiêu C9
          /// </summary>
          public void AutoBindData_22(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo) {
              // Works only on the first sheet and its sheet info; for any LoaiToKhai other than
              // "B" the method does nothing.
              SheetView spread = winFpSpread.Sheets[0];
              HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

              if (PeriodInfo.LoaiToKhai == "B") {
                  int[] celC7_tenThueSuat = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC7_tenThueSuat");
                  int[] celC7_thueSuat = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC7_thueSuat");
                  int[] celC9 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC9");
                  // C9's text is taken from the fixed column C on C9's own row, not from C9's
                  // mapped column.
                  string strC9 = spread.Cells[celC9[1], HTKKFile.ColumnLettersToIndex("C") - 1].Text;
                  // Flattens the multi-line cell text into a one-line caption, so "a\nb" becomes
                  // "a b"; only "\n" is replaced, so a "\r" from a "\r\n" pair stays in the text.
                  strC9 = strC9.Replace("\n", " ");
                  // Writes the displayed text of the C7 rate-name cell as the Caption attribute of
                  // the ctC7_thueSuat entry in this menu's file map, where the entry is matched on
                  // its MCTPath.
                  GeneralFunctions.UpdateFileMapMctKhbs(PeriodInfo.menuID, "MCTPath", "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC7_thueSuat", "Caption", spread.Cells[celC7_tenThueSuat[1], celC7_tenThueSuat[0]].Text);
                  // C9's entry gets the flattened column C text from above as its caption.
                  GeneralFunctions.UpdateFileMapMctKhbs(PeriodInfo.menuID, "MCTPath", "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC9", "Caption", strC9);
              }
          }

          /// <summary>
          /// Maps a fiscal-year start given as "dd/MM" to the last day of the quarter beginning on
          /// that day, in the year iNam + 1; for example "01/04" gives "30/06/" followed by iNam +
          /// 1. Any other start string leaves the empty result. A null ngayBdNamTc throws inside
          /// Equals, is logged, and also yields the empty string.
          /// </summary>
          private string getDenNgayNC(string ngayBdNamTc, int iNam) {
              string dNgayLuaChon = "";
              try {
                  // String.Equals is exact and ordinal here, so "1/1" or a value with a trailing
                  // space matches no branch.
                  if (ngayBdNamTc.Equals("01/01")) {
                      dNgayLuaChon = "31/03/" + ConvertHelpers.ConvertToString(iNam + 1);
                  } else if (ngayBdNamTc.Equals("01/04")) {
                      dNgayLuaChon = "30/06/" + ConvertHelpers.ConvertToString(iNam + 1);
                  } else if (ngayBdNamTc.Equals("01/07")) {
                      dNgayLuaChon = "30/09/" + ConvertHelpers.ConvertToString(iNam + 1);
                  } else if (ngayBdNamTc.Equals("01/10")) {
                      dNgayLuaChon = "31/12/" + ConvertHelpers.ConvertToString(iNam + 1);
                  }
              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }

              return dNgayLuaChon;
          }

          /// <summary>
          /// Tổng hợp 01-1A-3/TNDN-TK!O35
          /// </summary>
          /// <param name="sView_TK"></param>
          public void TongHopCtA1_TK(SheetView sView_TK) {
              // Copies P35 into O35 using fixed cell names rather than the sheet's path map. The
              // whole Value object is copied, so an empty P35 clears O35 and a text value passes
              // through unchanged.
              try {
                  int[] celo35 = GeneralFunctions.ArrayCellId("O_35");
                  int[] celP35 = GeneralFunctions.ArrayCellId("P_35");
                  sView_TK.Cells[celo35[1], celo35[0]].Value = sView_TK.Cells[celP35[1], celP35[0]].Value;
              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }

          /// <summary>
          /// Tổng hợp 01-1B-3/TNDN-TK!O51
          /// </summary>
          /// <param name="sView_TK"></param>
          public void TongHopCtB15_TK(SheetView sView_TK) {
              // Same copy as TongHopCtA1_TK but on row 51, P51 into O51, so it relies on the form
              // placing both cells at those fixed names.
              try {
                  int[] celo51 = GeneralFunctions.ArrayCellId("O_51");
                  int[] celP51 = GeneralFunctions.ArrayCellId("P_51");
                  sView_TK.Cells[celo51[1], celo51[0]].Value = sView_TK.Cells[celP51[1], celP51[0]].Value;
              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }

          #region Tổng hợp C15 TK
          /// <summary>
          /// C15	[15]Hoạt động sản xuất
          /// </summary>
          /// <param name="sView_TK"></param>
          /// <param name="sInfo"></param>
          public void TongHopCtC15_TK(SheetView sView_TK, HTKKCMCSheetInfo sInfo) {
              // Finds C15 through the path map and then builds the name of the column P cell on
              // the same row. The +1 turns the zero-based row index into the row number used in
              // cell names, so C15 at row index 14 reads "P_15", matching the fixed "P_35" style
              // used above.
              try {
                  int[] celc15 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC15");
                  int[] celP15 = GeneralFunctions.ArrayCellId("P_" + (celc15[1] + 1));
                  sView_TK.Cells[celc15[1], celc15[0]].Value = sView_TK.Cells[celP15[1], celP15[0]].Value;
              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }
          #endregion

          #region Tổng hợp C16 TK
          /// <summary>
          /// C16	[16]Hoạt động kinh doanh 
          /// </summary>
          /// <param name="sView_TK"></param>
          /// <param name="sInfo"></param>
          public void TongHopCtC16_TK(SheetView sView_TK, HTKKCMCSheetInfo sInfo) {
              // C16 uses the same same-row copy from column P as C15.
              try {
                  int[] celc16 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC16");
                  int[] celP16 = GeneralFunctions.ArrayCellId("P_" + (celc16[1] + 1));
                  sView_TK.Cells[celc16[1], celc16[0]].Value = sView_TK.Cells[celP16[1], celP16[0]].Value;
              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }
          #endregion

          #region Tổng hợp D2 TK
          /// <summary>
          /// D2	[2]Địa chỉ nhận thông báo KQ QĐ 
          /// </summary>
          /// <param name="sView_TK"></param>
          /// <param name="sInfo"></param>
          public void TongHopCtD2_TK(SheetView sView_TK, HTKKCMCSheetInfo sInfo) {
              // D2 is filled the same way; because the whole Value is copied, a text address in
              // column P reaches D2 unchanged.
              try {
                  int[] celcD2 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctD2");
                  int[] celPD2 = GeneralFunctions.ArrayCellId("P_" + (celcD2[1] + 1));
                  sView_TK.Cells[celcD2[1], celcD2[0]].Value = sView_TK.Cells[celPD2[1], celPD2[0]].Value;
              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }
          #endregion

          #region Tổng hợp E6 TK
          /// <summary>
          /// E6	[6]Phí nước ngoài trả 
          /// </summary>
          /// <param name="sView_TK"></param>
          /// <param name="sInfo"></param>
          public void TongHopCtE6_TK(SheetView sView_TK, HTKKCMCSheetInfo sInfo) {
              // E6 takes column P of its own row. TinhCtE5_TK reads E6, so E6 has to be refreshed
              // first for E5 to see the new value.
              try {
                  int[] celcE6 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctE6");
                  int[] celPE6 = GeneralFunctions.ArrayCellId("P_" + (celcE6[1] + 1));
                  sView_TK.Cells[celcE6[1], celcE6[0]].Value = sView_TK.Cells[celPE6[1], celPE6[0]].Value;
              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }
          #endregion

          #region Tính E5 TK
          /// <summary>
          /// E5	[5]Phí nước ngoài trả 
          /// </summary>
          /// <param name="sView_TK"></param>
          /// <param name="sInfo"></param>
          public void TinhCtE5_TK(SheetView sView_TK, HTKKCMCSheetInfo sInfo) {
              // E5 does not read column P. It copies E6's cell, so it mirrors whatever E6 holds at
              // call time, and running it before TongHopCtE6_TK carries over the previous E6
              // value.
              try {
                  int[] celcE5 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctE5");
                  int[] celce6 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctE6");
                  sView_TK.Cells[celcE5[1], celcE5[0]].Value = sView_TK.Cells[celce6[1], celce6[0]].Value;
              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }
          #endregion

          #region Tổng hợp G5 TK
          /// <summary>
          /// G5	Số thuế TNDN miễn giảm
          /// </summary>
          /// <param name="sView_TK"></param>
          /// <param name="sInfo"></param>
          public void TongHopCtG5_TK(SheetView sView_TK, HTKKCMCSheetInfo sInfo) {
              // G5 uses the same same-row copy from column P as C15.
              try {
                  int[] celcG5 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctG5");
                  int[] celpG5 = GeneralFunctions.ArrayCellId("P_" + (celcG5[1] + 1));
                  sView_TK.Cells[celcG5[1], celcG5[0]].Value = sView_TK.Cells[celpG5[1], celpG5[0]].Value;
              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }
          #endregion

          #region Tính C11 TK
          /// <summary>
          /// Tính C11. [11] TNDN hoạt động sản xuất được miễn, giảm
          /// </summary>
          /// <param name="sInfo"></param>
          public void TinhCtC11_TK(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo) {
              // C11 is the sum of the tong12 footer cells of the PL03_3a tables whose duAn header
              // cell is false, plus tong12 of every PL03_3b table. TinhCtD7_TK takes the PL03_3a
              // tables whose duAn is true, so the two methods split PL03_3a's tong12 totals
              // between C11 and D7.
              try {
                  double soThueMienGiamCtC11 = 0;
                  double soThueMienGiam03_3b = 0;

                  // sInfo is used only to find C11; appendix sheets and layouts come from the
                  // index fields and _ToKhaiInfo.
                  SheetView sView_TK = winFpSpread.Sheets[idxToKhai];
                  int[] celcC11 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC11");
                  HTKKCMCSheetInfo sInfo3_3a = _ToKhaiInfo.SheetInfos[idxPL03_3a];
                  SheetView sView3_3a = winFpSpread.Sheets[idxPL03_3a];

                  #region PL 03_3a
                  // A null sheet info skips the appendix, which then adds 0. The sheet view is
                  // fetched before this check.
                  if (sInfo3_3a != null) {
                      foreach (var table in sInfo3_3a.Tables) {
                          HTKKCMCCellInfo CellInfoDuAn, CellInfoTong20;
                          // Find returns null when a table lacks the path. Reading through that
                          // null throws, the catch logs it, and C11 keeps its previous value
                          // because the write comes last.
                          CellInfoDuAn = table.Header.StaticCells.Find(cell => cell.Path.Equals("duAn"));
                          CellInfoTong20 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/tong12"));
                          // Template indexes are one-based, and the -1 converts them to the
                          // sheet's zero-based indexes. Convert.ToBoolean of an empty (null) cell
                          // gives false, so a table with no duAn value counts toward C11, not D7.
                          bool IsHangHoa = Convert.ToBoolean(sView3_3a.Cells[CellInfoDuAn.CellTemplate.RowIndex - 1, CellInfoDuAn.CellTemplate.ColIndex - 1].Value);
                          if (!IsHangHoa) {
                              soThueMienGiamCtC11 = soThueMienGiamCtC11 + Convert.ToDouble(sView3_3a.Cells[CellInfoTong20.CellTemplate.RowIndex - 1, CellInfoTong20.CellTemplate.ColIndex - 1].Value);
                          }
                      }
                  }
                  #endregion

                  #region PL 03_3b
                  HTKKCMCSheetInfo sInfo3_3b = _ToKhaiInfo.SheetInfos[idxPL03_3b];
                  SheetView sView3_3b = winFpSpread.Sheets[idxPL03_3b];
                  if (sInfo3_3b != null) {
                      foreach (var table in sInfo3_3b.Tables) {
                          HTKKCMCCellInfo CellInfoTong20;
                          CellInfoTong20 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/tong12"));
                          // Every PL03_3b table contributes; there is no duAn check on this
                          // appendix.
                          soThueMienGiam03_3b = soThueMienGiam03_3b + Convert.ToDouble(sView3_3b.Cells[CellInfoTong20.CellTemplate.RowIndex - 1, CellInfoTong20.CellTemplate.ColIndex - 1].Value);
                      }
                  }
                  #endregion

                  // For example, 140 from PL03_3a plus 25 from PL03_3b stores the double 165 in
                  // C11.
                  sView_TK.Cells[celcC11[1], celcC11[0]].Value = soThueMienGiamCtC11 + soThueMienGiam03_3b;
              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }
          #endregion

          #region Tính C12 TK
          /// <summary>
          /// Tính C12. [12] TNDN hoạt động kinh doanh được miễn, giảm
          /// </summary>
          /// <param name="sInfo"></param>
          public void TinhCtC12_TK(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo) {
              // C12 follows the same pattern as C11 but reads tong13 from unflagged PL03_3a tables
              // and from every PL03_3b table, and also adds the tong20 footer of every PL03_3d
              // table.
              try {
                  double soThueMienGiamCtC12 = 0;
                  double soThueMienGiam03_3b = 0;
                  double soThueMienGiam03_3d_ctVB = 0;

                  SheetView sView_TK = winFpSpread.Sheets[idxToKhai];
                  int[] celcC12 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC12");
                  HTKKCMCSheetInfo sInfo3_3a = _ToKhaiInfo.SheetInfos[idxPL03_3a];
                  SheetView sView3_3a = winFpSpread.Sheets[idxPL03_3a];

                  #region PL 03_3a
                  if (sInfo3_3a != null) {
                      foreach (var table in sInfo3_3a.Tables) {
                          HTKKCMCCellInfo CellInfoDuAn, CellInfoTong20;
                          CellInfoDuAn = table.Header.StaticCells.Find(cell => cell.Path.Equals("duAn"));
                          // Despite the local name, the footer path read here is tong13.
                          CellInfoTong20 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/tong13"));
                          bool IsHangHoa = Convert.ToBoolean(sView3_3a.Cells[CellInfoDuAn.CellTemplate.RowIndex - 1, CellInfoDuAn.CellTemplate.ColIndex - 1].Value);
                          if (!IsHangHoa) {
                              soThueMienGiamCtC12 = soThueMienGiamCtC12 + Convert.ToDouble(sView3_3a.Cells[CellInfoTong20.CellTemplate.RowIndex - 1, CellInfoTong20.CellTemplate.ColIndex - 1].Value);
                          }
                      }
                  }
                  #endregion

                  #region PL 03_3b
                  HTKKCMCSheetInfo sInfo3_3b = _ToKhaiInfo.SheetInfos[idxPL03_3b];
                  SheetView sView3_3b = winFpSpread.Sheets[idxPL03_3b];
                  if (sInfo3_3b != null) {
                      foreach (var table in sInfo3_3b.Tables) {
                          HTKKCMCCellInfo CellInfoTong20;
                          CellInfoTong20 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/tong13"));
                          soThueMienGiam03_3b = soThueMienGiam03_3b + Convert.ToDouble(sView3_3b.Cells[CellInfoTong20.CellTemplate.RowIndex - 1, CellInfoTong20.CellTemplate.ColIndex - 1].Value);
                      }
                  }
                  #endregion

                  #region PL 03_3d
                  HTKKCMCSheetInfo sInfo3_3d = _ToKhaiInfo.SheetInfos[idxPL03_3d];
                  SheetView sView3_3d = winFpSpread.Sheets[idxPL03_3d];
                  if (sInfo3_3d != null) {
                      foreach (var table in sInfo3_3d.Tables) {
                          HTKKCMCCellInfo CellInfoTong20;
                          CellInfoTong20 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/tong20"));
                          // PL03_3d has no duAn split, so each table's tong20 footer is added.
                          soThueMienGiam03_3d_ctVB = soThueMienGiam03_3d_ctVB + Convert.ToDouble(sView3_3d.Cells[CellInfoTong20.CellTemplate.RowIndex - 1, CellInfoTong20.CellTemplate.ColIndex - 1].Value);
                      }
                  }
                  #endregion

                  // For example, 80 from PL03_3a, 30 from PL03_3b and 15 from PL03_3d give 125.
                  sView_TK.Cells[celcC12[1], celcC12[0]].Value = soThueMienGiamCtC12 + soThueMienGiam03_3b + soThueMienGiam03_3d_ctVB;

              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }
          #endregion

          #region Tính C13 TK
          /// <summary>
          /// Tính C13 TK
          /// </summary>
          /// <param name="sInfo"></param>
          public void TinhCtC13_TK(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo) {
              // C13 adds five separately accumulated sources, and a failure in any appendix leaves
              // C13 unchanged rather than partly updated.
              try {
                  double soThueMienGiamCtC13 = 0;
                  double soThueMienGiam03_3b = 0;
                  double soThueMienGiam03_3c_ctVA = 0;
                  double soThueMienGiam03_3c_ctVD = 0;
                  double soThueMienGiam03_3d_ctVA = 0;

                  SheetView sView_TK = winFpSpread.Sheets[idxToKhai];
                  int[] celcC13 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC13");
                  HTKKCMCSheetInfo sInfo3_3a = _ToKhaiInfo.SheetInfos[idxPL03_3a];
                  SheetView sView3_3a = winFpSpread.Sheets[idxPL03_3a];

                  #region PL 03_3a
                  if (sInfo3_3a != null) {
                      foreach (var table in sInfo3_3a.Tables) {
                          HTKKCMCCellInfo CellInfoDuAn, CellInfoTong20;
                          CellInfoDuAn = table.Header.StaticCells.Find(cell => cell.Path.Equals("duAn"));
                          CellInfoTong20 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/tong14"));
                          bool IsHangHoa = Convert.ToBoolean(sView3_3a.Cells[CellInfoDuAn.CellTemplate.RowIndex - 1, CellInfoDuAn.CellTemplate.ColIndex - 1].Value);
                          if (!IsHangHoa) {
                              soThueMienGiamCtC13 = soThueMienGiamCtC13 + Convert.ToDouble(sView3_3a.Cells[CellInfoTong20.CellTemplate.RowIndex - 1, CellInfoTong20.CellTemplate.ColIndex - 1].Value);
                          }
                      }
                  }
                  #endregion

                  #region PL 03_3b
                  HTKKCMCSheetInfo sInfo3_3b = _ToKhaiInfo.SheetInfos[idxPL03_3b];
                  SheetView sView3_3b = winFpSpread.Sheets[idxPL03_3b];
                  if (sInfo3_3b != null) {
                      foreach (var table in sInfo3_3b.Tables) {
                          HTKKCMCCellInfo CellInfoTong20;
                          CellInfoTong20 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/tong14"));
                          soThueMienGiam03_3b = soThueMienGiam03_3b + Convert.ToDouble(sView3_3b.Cells[CellInfoTong20.CellTemplate.RowIndex - 1, CellInfoTong20.CellTemplate.ColIndex - 1].Value);
                      }
                  }
                  #endregion

                  #region PL 03_3c
                  HTKKCMCSheetInfo sInfo3_3c = _ToKhaiInfo.SheetInfos[idxPL03_3c];
                  SheetView sView3_3c = winFpSpread.Sheets[idxPL03_3c];
                  if (sInfo3_3c != null) {
                      foreach (var table in sInfo3_3c.Tables) {
                          HTKKCMCCellInfo CellInfoTong20;
                          // PL03_3c contributes one header cell, ct16, per table, not a footer
                          // total.
                          CellInfoTong20 = table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct16"));
                          soThueMienGiam03_3c_ctVA = soThueMienGiam03_3c_ctVA + Convert.ToDouble(sView3_3c.Cells[CellInfoTong20.CellTemplate.RowIndex - 1, CellInfoTong20.CellTemplate.ColIndex - 1].Value);
                      }
                  }
                  #endregion

                  #region PL 03_3d
                  HTKKCMCSheetInfo sInfo3_3d = _ToKhaiInfo.SheetInfos[idxPL03_3d];
                  SheetView sView3_3d = winFpSpread.Sheets[idxPL03_3d];
                  if (sInfo3_3d != null) {
                      foreach (var table in sInfo3_3d.Tables) {
                          HTKKCMCCellInfo CellInfoTong20;
                          // PL03_3d gives two values per table: the header cell ct14 here and the
                          // footer tong21 below.
                          CellInfoTong20 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct14"));
                          soThueMienGiam03_3d_ctVA = soThueMienGiam03_3d_ctVA + Convert.ToDouble(sView3_3d.Cells[CellInfoTong20.CellTemplate.RowIndex - 1, CellInfoTong20.CellTemplate.ColIndex - 1].Value);

                          // The same local is reused for the footer cell. Its tong21 sum goes into
                          // soThueMienGiam03_3c_ctVD, although the values are read from the
                          // PL03_3d sheet.
                          CellInfoTong20 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/tong21"));
                          soThueMienGiam03_3c_ctVD = soThueMienGiam03_3c_ctVD + Convert.ToDouble(sView3_3d.Cells[CellInfoTong20.CellTemplate.RowIndex - 1, CellInfoTong20.CellTemplate.ColIndex - 1].Value);
                      }
                  }
                  #endregion

                  // C13 = PL03_3a (unflagged tables, tong14) + PL03_3b (tong14) + PL03_3c ct16 +
                  // PL03_3d ct14 + PL03_3d tong21. For example, 100 + 50 + 10 + 20 + 5 gives 185.
                  sView_TK.Cells[celcC13[1], celcC13[0]].Value = soThueMienGiamCtC13 + soThueMienGiam03_3b + soThueMienGiam03_3c_ctVA + soThueMienGiam03_3d_ctVA + soThueMienGiam03_3c_ctVD;

              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }
          #endregion

          #region Tính D7 TK
          /// <summary>
          /// Tính D7. [7] Hoạt động sản xuất
          /// </summary>
          /// <param name="sInfo"></param>
          public void TinhCtD7_TK(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo) {
              // D7 uses the same loop as C11 with the opposite duAn test, so it sums tong12 only
              // for PL03_3a tables flagged true.
              try {
                  double thueTNDNdeNghiD7 = 0;

                  SheetView sView_TK = winFpSpread.Sheets[idxToKhai];
                  int[] celcD7 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctD7");
                  HTKKCMCSheetInfo sInfo3_3a = _ToKhaiInfo.SheetInfos[idxPL03_3a];
                  SheetView sView3_3a = winFpSpread.Sheets[idxPL03_3a];

                  #region PL 03_3a
                  if (sInfo3_3a != null) {
                      foreach (var table in sInfo3_3a.Tables) {
                          HTKKCMCCellInfo CellInfoDuAn, CellInfoTong20;
                          CellInfoDuAn = table.Header.StaticCells.Find(cell => cell.Path.Equals("duAn"));
                          CellInfoTong20 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/tong12"));
                          bool IsHangHoa = Convert.ToBoolean(sView3_3a.Cells[CellInfoDuAn.CellTemplate.RowIndex - 1, CellInfoDuAn.CellTemplate.ColIndex - 1].Value);
                          // An empty duAn converts to false, so that table goes to C11 and is
                          // skipped here.
                          if (IsHangHoa) {
                              thueTNDNdeNghiD7 = thueTNDNdeNghiD7 + Convert.ToDouble(sView3_3a.Cells[CellInfoTong20.CellTemplate.RowIndex - 1, CellInfoTong20.CellTemplate.ColIndex - 1].Value);
                          }
                      }
                  }
                  #endregion

                  // With no flagged tables, or no PL03_3a sheet info, D7 is set to 0 rather than
                  // left unchanged.
                  sView_TK.Cells[celcD7[1], celcD7[0]].Value = thueTNDNdeNghiD7;

              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }
          #endregion

          #region Tính G4 TK
          /// <summary>
          /// G4.	Hoạt động khác được WTO chấp nhận
          /// </summary>
          /// <param name="sInfo"></param>
          public void TinhCtG4_TK(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo) {
              // G4 uses the same-row copy from column P; only the declaration sheet at idxToKhai
              // is read from winFpSpread.
              try {
                  SheetView sView_TK = winFpSpread.Sheets[idxToKhai];
                  int[] celcG4 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctG4");
                  int[] celpG4 = GeneralFunctions.ArrayCellId("P_" + (celcG4[1] + 1));

                  sView_TK.Cells[celcG4[1], celcG4[0]].Value = sView_TK.Cells[celpG4[1], celpG4[0]].Value;
              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }
          #endregion

          #region Tính G3 TK
          /// <summary>
          /// G3.	Hoạt động kinh doanh do trung ương cấp giấy chứng nhận
          /// </summary>
          /// <param name="sInfo"></param>
          public void TinhCtG3_TK(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo) {
              // G3 uses the same-row copy from column P as G4.
              try {
                  SheetView sView_TK = winFpSpread.Sheets[idxToKhai];
                  int[] celcG3 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctG3");
                  int[] celpG3 = GeneralFunctions.ArrayCellId("P_" + (celcG3[1] + 1));

                  sView_TK.Cells[celcG3[1], celcG3[0]].Value = sView_TK.Cells[celpG3[1], celpG3[0]].Value;
              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }
          #endregion

          #region Tính G2 TK
          /// <summary>
          /// G2.	Thu từ hoạt động nghiên cứu khoa học
          /// </summary>
          /// <param name="sInfo"></param>
          public void TinhCtG2_TK(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo) {
              // G2 uses the same-row copy from column P as G4.
              try {
                  SheetView sView_TK = winFpSpread.Sheets[idxToKhai];
                  int[] celcG2 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctG2");
                  int[] celpG2 = GeneralFunctions.ArrayCellId("P_" + (celcG2[1] + 1));

                  sView_TK.Cells[celcG2[1], celcG2[0]].Value = sView_TK.Cells[celpG2[1], celpG2[0]].Value;
              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }
          #endregion

          #region Tính G1 TK
          /// <summary>
          /// G1.	Hoạt động phát triển công nghệ cao
          /// </summary>
          /// <param name="sInfo"></param>
          public void TinhCtG1_TK(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo) {
              // G1 uses the same-row copy from column P as G4.
              try {
                  SheetView sView_TK = winFpSpread.Sheets[idxToKhai];
                  int[] celcG1 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctG1");
                  int[] celpG1 = GeneralFunctions.ArrayCellId("P_" + (celcG1[1] + 1));

                  sView_TK.Cells[celcG1[1], celcG1[0]].Value = sView_TK.Cells[celpG1[1], celpG1[0]].Value;
              } catch (Exception ex) {
                  HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
              }
          }
          #endregion
      }
  }
