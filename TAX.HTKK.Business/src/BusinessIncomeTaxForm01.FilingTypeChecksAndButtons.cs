/*
 * Checks the filing-type ticks on sheet 0 of BusinessIncomeTaxForm01 against which appendix sheets
 * exist, locks and clears parts of the grid, opens .xls templates from button handlers, and copies
 * values into cells 28 to 31 after an import. The six option cells are read through coordinate
 * pairs that store the column at index 0 and the row at index 1.
 * CheckChonPhuLucVaHinhThucKhongThoaMan applies its rules in a fixed order and passes each failure
 * to ThongBaoVeChonHinhThuc, which marks cells with a message. An appendix counts as present when
 * its entry in ToKhaiInfo.SheetInfos at a fixed index is not null. The stored positions of cells
 * 28 to 31 are shifted down by the number of extra rows in the first table of sheet 0.
 * FinishImportExcel chains its recalculation steps in a fixed order and only logs their errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
    public partial class BusinessIncomeTaxForm01
    { 
        /// <summary>
        /// kiểm tra tích chọn không thỏa gồm
        /// tích chọn không thỏa hình thức tích chọn
        /// tích chọn không thỏa phui lục
        /// tích chọn không thỏa hình thức + phụ lục
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <returns></returns>
        public bool CheckChonPhuLucVaHinhThucKhongThoaMan(SheetView sView, HTKKPeriodInfo PeriodInfo,
            HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Each option cell is read with Convert.ToBoolean, so a null value reads as false and
            // a ticked checkbox as true. Every position array is indexed as Cells[array[1],
            // array[0]], that is, row then column.
            bool _HKD_CNKDNopThueKhoan = Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value);
            bool _CNKDNopPs = Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value);
            bool _TCCNKhaiNopThay = Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value);
            bool _HKD_CNKDNopKeKhai = Convert.ToBoolean(sView.Cells[declarationFilingCellPosition[1], declarationFilingCellPosition[0]].Value);
            bool _HKD_CNKD_NNXDDoanhThu = Convert.ToBoolean(sView.Cells[contractorRevenueOption[1], contractorRevenueOption[0]].Value);
            bool _HKDChuyenDoiPpTinhThue = Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value);
            // All six option cells go through RemoveValidate before any rule can mark them with
            // ThongBaoVeChonHinhThuc. Keep these calls ahead of the checks so they never run over
            // a mark this call has just set.
            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sView, HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0], false);
            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sView, CNKDNopPs[1], CNKDNopPs[0], false);
            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sView, TCCNKhaiNopThay[1], TCCNKhaiNopThay[0], false);
            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sView, declarationFilingCellPosition[1], declarationFilingCellPosition[0], false);
            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sView, contractorRevenueOption[1], contractorRevenueOption[0], false);
            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sView, HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0], false);
            string strMsg;
            // The rules are tried in order and the first failure wins. The sheet-pair rule runs
            // before any tick is examined, so having both sheet 1 and sheet 2 fails even when the
            // ticks would otherwise pass.
            if (ToKhaiInfo.SheetInfos[1] != null && ToKhaiInfo.SheetInfos[2] != null)
            {
                // trường hợp vừa có Bảng PL01-1 và vừa có Bảng PL01-2
                strMsg = _xmlMessage.GetMessage("0532");
                // With all set and the six Show flags false, ThongBaoVeChonHinhThuc marks every
                // ticked option, or every unlocked option when nothing is ticked, because no
                // single option is at fault.
                ThongBaoVeChonHinhThuc(sView, strMsg, false, false, false, false, false, false,true);
                return false;
            }
            else if (!_HKD_CNKDNopThueKhoan && !_CNKDNopPs && !_TCCNKhaiNopThay && !_HKD_CNKDNopKeKhai && !_HKD_CNKD_NNXDDoanhThu && !_HKDChuyenDoiPpTinhThue)
            {
                // Người nộp thuế chưa thực hiện tích chọn trường hình thức thực hiện tích chọn một trong các trường hình tích chọn không thỏa mãn
                strMsg = _xmlMessage.GetMessage("0565");
                // Nothing is ticked here, so the all flag sends ThongBaoVeChonHinhThuc into its
                // unlocked-cell branch, and every option cell that is not Locked gets the message.
                ThongBaoVeChonHinhThuc(sView, strMsg, false, false, false, false, false, false,true);
                return false;

            }
            else if(_HKD_CNKD_NNXDDoanhThu && !_HKD_CNKDNopThueKhoan && !_CNKDNopPs && !_TCCNKhaiNopThay && !_HKD_CNKDNopKeKhai && !_HKDChuyenDoiPpTinhThue)
            {
                // Người nộp thuế đã thực hiện tích chọn trường hình thức thực hiện tích chọn sai theo qui định.Người nộp thuế vui lòng kiểm tra trường hình thức thực hiện tích chọn
                strMsg = _xmlMessage.GetMessage("0560");
                // Reached only when contractorRevenueOption is the sole tick, and only that cell
                // is marked. When it is paired with declarationFilingCellPosition and nothing
                // else, the else block below handles it instead.
                ThongBaoVeChonHinhThuc(sView, strMsg, false, false, false, false, true, false, false);
                return false;
            }
            else if(_HKDChuyenDoiPpTinhThue && !_HKD_CNKDNopThueKhoan && !_CNKDNopPs && !_TCCNKhaiNopThay && !_HKD_CNKDNopKeKhai && !_HKD_CNKD_NNXDDoanhThu)
            {
                // Người nộp thuế đã thực hiện tích chọn trường hình thức thực hiện tích chọn sai theo qui định.Người nộp thuế vui lòng kiểm tra trường hình thức thực hiện tích chọn
                strMsg = _xmlMessage.GetMessage("0561");
                // Same pattern for HKDChuyenDoiPpTinhThue ticked on its own: only that cell is
                // marked, with message 0561.
                ThongBaoVeChonHinhThuc(sView, strMsg, false, false, false, false, false, true, false);
                return false;
            }
            else
            {
                // TCCNKhaiNopThay is tested first and regardless of the other ticks, so any
                // combination that includes it must meet the sheet rules below: sheet 1 present,
                // sheets 4 and 5 absent. Each failure marks only the TCCNKhaiNopThay cell.
                if (_TCCNKhaiNopThay)
                {
                    // nếu tích chon Khai bổ sung, khai thay
                    // kiem tra phụ lục 01-1 phải va không đựoc tồn tại
                    if (ToKhaiInfo.SheetInfos[1] == null)
                    {
                        // trường hợp tích chọn khai bổ sung khai thay mà không có PHỤ LỤC 01-1
                        strMsg = _xmlMessage.GetMessage("0562");
                        ThongBaoVeChonHinhThuc(sView, strMsg, false, false, true, false, false, false, false);
                        return false; 

                    }
                    else if (ToKhaiInfo.SheetInfos[4] != null)
                    {
                        // Đối với hình thức khai bổ sung, khai thay được tích chọn Người nộp thuế phải có Phụ lục 01-1/TNDN-TT40 và không được có Phụ lục 01-4/TNDN-TT40. Người nộp thuế kiểm tra lại các trường hình thức tích chọn
                        strMsg = _xmlMessage.GetMessage("0636");
                        // Sheet 4 is checked before sheet 5, so when both exist only message 0636
                        // is shown.
                        ThongBaoVeChonHinhThuc(sView, strMsg, false, false, true, false, false, false, false);
                        return false; 
                    }
                    else if (ToKhaiInfo.SheetInfos[5] != null)
                    {
                        // Đối với hình thức khai bổ sung, khai thay được tích chọn Người nộp thuế phải có Phụ lục 01-1/TNDN-TT40 và không được có Phụ lục 01-5/TNDN-TT40. Người nộp thuế kiểm tra lại các trường hình thức tích chọn
                        strMsg = _xmlMessage.GetMessage("0648");
                        ThongBaoVeChonHinhThuc(sView, strMsg, false, false, true, false, false, false, false);
                        return false; 
                    }
                }
                else if (!_HKD_CNKDNopThueKhoan && !_CNKDNopPs && !_TCCNKhaiNopThay && _HKD_CNKDNopKeKhai && !_HKD_CNKD_NNXDDoanhThu &&
                    !_HKDChuyenDoiPpTinhThue)
                {
                    // This branch is for declarationFilingCellPosition ticked alone. Sheet 2 must
                    // exist; otherwise message 0563 marks that cell alone.
                    if (ToKhaiInfo.SheetInfos[2] == null)
                    {
                        strMsg = _xmlMessage.GetMessage("0563");
                        ThongBaoVeChonHinhThuc(sView, strMsg, false, false, false, true, false, false, false);
                        return false;
                    }
                }
                else if (!_HKD_CNKDNopThueKhoan && !_CNKDNopPs && !_TCCNKhaiNopThay && _HKD_CNKDNopKeKhai && _HKD_CNKD_NNXDDoanhThu &&
                    !_HKDChuyenDoiPpTinhThue)
                {
                    // kiểm tra phụ lục
                    if (ToKhaiInfo.SheetInfos[1] != null || ToKhaiInfo.SheetInfos[2] != null)
                    {
                        // This branch is for declarationFilingCellPosition plus
                        // contractorRevenueOption with nothing else ticked. Both sheet 1 and sheet
                        // 2 must then be absent; if either is present the check fails and every
                        // ticked option is marked.
                        strMsg = _xmlMessage.GetMessage("0564");
                        ThongBaoVeChonHinhThuc(sView, strMsg, false, false, false, false, false, false, true);
                        return false; 
                    }
                }
            }
            // Any combination not caught above passes without a sheet check, provided sheets 1 and
            // 2 are not both present. For example, HKD_CNKDNopThueKhoan alone, or CNKDNopPs
            // together with HKD_CNKDNopThueKhoan, returns true.
            return true;

        }

        /// <summary>
        /// Marks option cells with message through HTKKFile.SetNodeBackGroundPink. A cell is marked
        /// when its own Show flag is true. When all is true, more cells are added: the ticked ones
        /// if at least one option is ticked, otherwise every unlocked one. Example: all=true with
        /// only CNKDNopPs ticked marks CNKDNopPs alone; all=true with nothing ticked marks each
        /// option cell that is not Locked.
        /// </summary>
        public void ThongBaoVeChonHinhThuc(SheetView sView,string message, bool HKD_CNKDNopThueKhoanShow, bool CNKDNopPsShow, bool TCCNKhaiNopThayShow, bool HKD_CNKDNopKeKhaiShow, bool HKD_CNKD_NNXDDoanhThuShow, bool HKDChuyenDoiPpTinhThueShow,bool all)
        {
            bool isNotChoose = false;
            // isNotChoose becomes true as soon as any one of the six option cells reads true. Its
            // only use is to decide which cells the all flag adds.
            if (Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value) || Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value) || Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value) || Convert.ToBoolean(sView.Cells[declarationFilingCellPosition[1], declarationFilingCellPosition[0]].Value) || Convert.ToBoolean(sView.Cells[contractorRevenueOption[1], contractorRevenueOption[0]].Value) || Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value)) isNotChoose = true;
            if (isNotChoose)
            {
                // Show flags take effect in both branches; in this branch, all adds a cell only if
                // that cell is ticked.
                if (HKD_CNKDNopThueKhoanShow || (all && Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value))) TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0], message, 0);
                if (CNKDNopPsShow || (all && Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value))) TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sView, CNKDNopPs[1], CNKDNopPs[0], message, 0);
                if (TCCNKhaiNopThayShow || (all && Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value))) TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sView, TCCNKhaiNopThay[1], TCCNKhaiNopThay[0], message, 0);

                if (HKD_CNKDNopKeKhaiShow || (all && Convert.ToBoolean(sView.Cells[declarationFilingCellPosition[1], declarationFilingCellPosition[0]].Value))) TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sView, declarationFilingCellPosition[1], declarationFilingCellPosition[0], message, 0);

                if (HKD_CNKD_NNXDDoanhThuShow || (all && Convert.ToBoolean(sView.Cells[contractorRevenueOption[1], contractorRevenueOption[0]].Value))) TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sView, contractorRevenueOption[1], contractorRevenueOption[0], message, 0);
                if (HKDChuyenDoiPpTinhThueShow || (all && Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value))) TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sView, HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0], message, 0);
            }
            else
            {
                // No option is ticked here, so all adds each option cell whose Locked property is
                // false, whatever its value.
                if (HKD_CNKDNopThueKhoanShow || (all && !sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Locked)) TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0], message, 0);
                if (CNKDNopPsShow || (all && !sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Locked)) TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sView, CNKDNopPs[1], CNKDNopPs[0], message, 0);
                if (TCCNKhaiNopThayShow || (all && !sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Locked)) TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sView, TCCNKhaiNopThay[1], TCCNKhaiNopThay[0], message, 0);

                if (HKD_CNKDNopKeKhaiShow || (all && !sView.Cells[declarationFilingCellPosition[1], declarationFilingCellPosition[0]].Locked)) TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sView, declarationFilingCellPosition[1], declarationFilingCellPosition[0], message, 0);

                if (HKD_CNKD_NNXDDoanhThuShow || (all && !sView.Cells[contractorRevenueOption[1], contractorRevenueOption[0]].Locked)) TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sView, contractorRevenueOption[1], contractorRevenueOption[0], message, 0);
                if (HKDChuyenDoiPpTinhThueShow || (all && !sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Locked)) TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sView, HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0], message, 0);
            }

        }

        /// <summary>
        ///1. Khi nhập xong mã hoặc tích vào ô “Không có hàng hóa, dịch vụ PS”: Chương trình sẽ tự động khóa toàn bộ và làm sạch các cột số liệu trên sheet Bảng 01/TNDN.
        ///3. Tích vào ô “Không có phát sinh số thuế phải nộp đẫ khai tại tờ khai thuế 02/TNDN” thì khóa tất cả trên sheet này.
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="isLock"></param>
        /// <param name="isDelete"></param>
        public void LockAndDeleteNN(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isLock, bool isDelete) { 
            // The column index and the template row are both reduced by 1 at every use, so they
            // are treated as one-based while sView is addressed zero-based. Only column F of the
            // first table on sheet 0 is locked or unlocked here.
            int F = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("F");
            
            // Only table 0 of sheet 0 is handled. Its template row is the first data row, and
            // every later row is addressed as that row plus an offset.
            HTKKCMCTableInfo tbl = ToKhaiInfo.SheetInfos[0].Tables[0];
            int rowTemplate = tbl.Location.DataLocationTemplateRowStart;

            if (isDelete)
            {
                // With one row or none, nothing is removed. Otherwise RemoveDataRows receives the
                // zero-based template row and a count one less than the row count; for example, 4
                // rows gives a count of 3.
                if (tbl.RowsValues.Count > 1)
                {
                    GeneralFunctions.RemoveDataRows(
                        sView
                        , 0
                        , rowTemplate - 1
                        , tbl.RowsValues.Count - 1
                        , ToKhaiInfo.SheetInfos[0]  
                        );
                }

                // The template row's F and colAC cells are emptied with an empty string rather
                // than a default value.
                sView.Cells[rowTemplate - 1, F - 1].Value = "";
                sView.Cells[rowTemplate - 1, colAC - 1].Value = "";

                // This lock is not final. The loop below sets F on every row from isLock, so
                // isDelete=true with isLock=false ends with F unlocked.
                sView.Cells[rowTemplate - 1, F - 1].Locked = true;
            }

            if (isLock)
            {
                //3. Tích vào ô “Không có phát sinh số thuế phải nộp đẫ khai tại tờ khai thuế 02/TNDN” thì khóa tất cả trên sheet này.
                for (int r = 0; r < tbl.RowsValues.Count; r++)
                {
                    // The loop walks from the template row down for tbl.RowsValues.Count rows,
                    // using whatever count the table reports after any removal above; the two
                    // branches differ only in the Locked value written.
                    sView.Cells[rowTemplate + r - 1, F - 1].Locked = true;
                }
            }
            else
            {
                for (int r = 0; r < tbl.RowsValues.Count; r++)
                {
                    sView.Cells[rowTemplate + r - 1, F - 1].Locked = false;
                }
            }

        }

        public void LockAndDeleteABC(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isLock, bool isDelete)
        {
            // Columns C, M, P and Q are the only ones unlocked again in the tables after the
            // first. Locking, by contrast, covers every column listed in a table's RowsInfo.Cells.
            int C = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("C");
            int M = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("M");
            int P = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("P");
            int Q = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("Q");
            int X = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("X");

            // Rows 28 to 31 sit at stored coordinates that shift down by the extra rows of table
            // 0. With 3 rows in that table, rowIndex is 2, so each a or c cell is addressed two
            // rows below its stored position.
            int rowIndex = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

            // The a and c cells of rows 28 to 31 are locked or unlocked together here.
            sView.Cells[cell28ACoordinates[1] + rowIndex, cell28ACoordinates[0]].Locked = isLock ? true : false;
            sView.Cells[cell29ACoordinates[1] + rowIndex, cell29ACoordinates[0]].Locked = isLock ? true : false;
            sView.Cells[cell30ACoordinates[1] + rowIndex, cell30ACoordinates[0]].Locked = isLock ? true : false;
            sView.Cells[cell31ACoordinates[1] + rowIndex, cell31ACoordinates[0]].Locked = isLock ? true : false;

            sView.Cells[cell28CCoordinates[1] + rowIndex, cell28CCoordinates[0]].Locked = isLock ? true : false;
            sView.Cells[cell29CCoordinates[1] + rowIndex, cell29CCoordinates[0]].Locked = isLock ? true : false;
            sView.Cells[cell30CCoordinates[1] + rowIndex, cell30CCoordinates[0]].Locked = isLock ? true : false;
            sView.Cells[cell31CCoordinates[1] + rowIndex, cell31CCoordinates[0]].Locked = isLock ? true : false;

            // Locked was just set from isLock, so these eight tests amount to checking isLock:
            // locking always zeroes the a and c cells, while unlocking keeps their values.
            if (sView.Cells[cell28ACoordinates[1] + rowIndex, cell28ACoordinates[0]].Locked) sView.Cells[cell28ACoordinates[1] + rowIndex, cell28ACoordinates[0]].Value = 0;
            if (sView.Cells[cell29ACoordinates[1] + rowIndex, cell29ACoordinates[0]].Locked) sView.Cells[cell29ACoordinates[1] + rowIndex, cell29ACoordinates[0]].Value = 0;
            if (sView.Cells[cell30ACoordinates[1] + rowIndex, cell30ACoordinates[0]].Locked) sView.Cells[cell30ACoordinates[1] + rowIndex, cell30ACoordinates[0]].Value = 0;
            if (sView.Cells[cell31ACoordinates[1] + rowIndex, cell31ACoordinates[0]].Locked) sView.Cells[cell31ACoordinates[1] + rowIndex, cell31ACoordinates[0]].Value = 0;

            if (sView.Cells[cell28CCoordinates[1] + rowIndex, cell28CCoordinates[0]].Locked) sView.Cells[cell28CCoordinates[1] + rowIndex, cell28CCoordinates[0]].Value = 0;
            if (sView.Cells[cell29CCoordinates[1] + rowIndex, cell29CCoordinates[0]].Locked) sView.Cells[cell29CCoordinates[1] + rowIndex, cell29CCoordinates[0]].Value = 0;
            if (sView.Cells[cell30CCoordinates[1] + rowIndex, cell30CCoordinates[0]].Locked) sView.Cells[cell30CCoordinates[1] + rowIndex, cell30CCoordinates[0]].Value = 0;
            if (sView.Cells[cell31CCoordinates[1] + rowIndex, cell31CCoordinates[0]].Locked) sView.Cells[cell31CCoordinates[1] + rowIndex, cell31CCoordinates[0]].Value = 0;

            if (isDelete)
            {
                // isDelete zeroes the same eight cells whether or not they are locked, so
                // isLock=false with isDelete=true still clears them.
                sView.Cells[cell28ACoordinates[1] + rowIndex, cell28ACoordinates[0]].Value = 0;
                sView.Cells[cell29ACoordinates[1] + rowIndex, cell29ACoordinates[0]].Value = 0;
                sView.Cells[cell30ACoordinates[1] + rowIndex, cell30ACoordinates[0]].Value = 0;
                sView.Cells[cell31ACoordinates[1] + rowIndex, cell31ACoordinates[0]].Value = 0;

                sView.Cells[cell28CCoordinates[1] + rowIndex, cell28CCoordinates[0]].Value = 0;
                sView.Cells[cell29CCoordinates[1] + rowIndex, cell29CCoordinates[0]].Value = 0;
                sView.Cells[cell30CCoordinates[1] + rowIndex, cell30CCoordinates[0]].Value = 0;
                sView.Cells[cell31CCoordinates[1] + rowIndex, cell31CCoordinates[0]].Value = 0;
            }

            if (isDelete)
            {
                // Tables from index 1 onward are reset only when isDelete is set. Extra data rows
                // are removed, and each template cell receives the DefaultValue of its column from
                // RowsInfo.Cells.
                for (int i = 1; i < ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
                {
                    HTKKCMCTableInfo tbl = ToKhaiInfo.SheetInfos[0].Tables[i];
                    int rowTemplate = tbl.Location.DataLocationTemplateRowStart;
                    if (tbl.RowsValues.Count > 1)
                    {
                        GeneralFunctions.RemoveDataRows(
                            sView
                            , 0
                            , rowTemplate - 1
                            , tbl.RowsValues.Count - 1
                            , ToKhaiInfo.SheetInfos[0]
                            );
                    }

                    foreach (HTKKCMCTableCellInfo cell_i in tbl.RowsInfo.Cells)
                    {
                        HTKKCMCTableCellInfo cell = cell_i;
                        sView.Cells[rowTemplate - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                    }
                }
            }


            // This pass runs on every call and covers every row the table now reports. When
            // locking, each listed column is locked. When unlocking, only C, M, P and Q are
            // unlocked, repeated once per listed cell, so any other column keeps its current lock
            // state.
            for (int i = 1; i < ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
            {
                HTKKCMCTableInfo tbl = ToKhaiInfo.SheetInfos[0].Tables[i];
                int rowTemplate = tbl.Location.DataLocationTemplateRowStart;
                for (int j = 0; j < tbl.RowsValues.Count; j++)
                {
                    foreach (HTKKCMCTableCellInfo cell_i in tbl.RowsInfo.Cells)
                    {
                        HTKKCMCTableCellInfo cell = cell_i;
                        if(isLock)
                            sView.Cells[rowTemplate + j - 1, cell.CellTemplate.ColIndex - 1].Locked = true;
                        else
                        {
                            sView.Cells[rowTemplate + j - 1, C - 1].Locked = false;
                            sView.Cells[rowTemplate + j - 1, M - 1].Locked = false;
                            sView.Cells[rowTemplate + j - 1, P - 1].Locked = false;
                            sView.Cells[rowTemplate + j - 1, Q - 1].Locked = false;
                        }
                        // With isDelete, the defaults are written to every row, including the
                        // template row that was already reset above.
                        if(isDelete)
                            sView.Cells[rowTemplate + j - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;

                    }

                }
            }
        }

        public void CheckPhuLuc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Writes "1" as text into the cellCoPhuLuc cell of sheet 0 when sheet 1 is present in
            // ToKhaiInfo.SheetInfos, and "0" when that entry is null.
            winFpSpread.Sheets[0].Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Text = (ToKhaiInfo.SheetInfos[1] == null) ? "0" : "1";
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                 // The button is identified by the active cell of the active sheet, counted from
                 // zero. Only row 7, column 1 opens a template; a click on any other cell does
                 // nothing.
                 int _ActiveColumnIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                    int _ActiveRowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;
                    int _ActiveSheetIndex = winFpSpread.ActiveSheetIndex;

                    SheetView baseSheetView = winFpSpread.Sheets[0]; //Sheet Tạm chứa các hàm
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    if (_ActiveRowIndex == 7 && _ActiveColumnIndex == 1)
                    {
                        // dòng 8 col B
                        ShowBangKe("BangKe_01_CNKD_TT40.xls");
                    }
                }
            catch (Exception ex)
            {
                // Exceptions are logged under this method's name and rethrown to the caller.
                // ShowBangKe, by contrast, handles its own failures, so errors from opening the
                // file do not reach this catch.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Same dispatch as ButtonClick_1, but for active row 1, column 2, which opens a
                // different template.
                int _ActiveColumnIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int _ActiveRowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;
                int _ActiveSheetIndex = winFpSpread.ActiveSheetIndex;

                SheetView baseSheetView = winFpSpread.Sheets[0]; //Sheet Tạm chứa các hàm
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (_ActiveRowIndex == 1 && _ActiveColumnIndex == 2)
                {
                    // dòng 2 col C
                    ShowBangKe("BangKe_01_2_CNKD_TT40.xls");
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                 // Unlike the first two handlers, the cell comes from the idxRow and idxCol
                 // arguments rather than the active cell. Only row 0, column 2 opens a file.
                 if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_ND15_CNKD_TT40.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Opens its template only for row 0, column 3 as given by the caller.
                if (idxRow == 0 && idxCol == 3)
                {
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_23_24_CNKD_TT40.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Tests the same row 0, column 3 as ButtonClick_4 but opens another template, so
                // the file shown depends on which handler is invoked.
                if (idxRow == 0 && idxCol == 3)
                {
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_NQ142_CNKD_TT40.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }



        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath ends with a directory separator, so the file name can be
                // appended directly. The template is copied there with overwrite on, so a later
                // click replaces an earlier copy, and the file under
                // HTKKConfig.INTERFACE_TEMPLATES is not opened itself.
                String tempFileTemplatePath = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, tempFileTemplatePath, true);
                // Process.Start on a file path opens it with the application the shell associates
                // with its extension.
                Process.Start(tempFileTemplatePath);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing template or a temp copy that cannot be
                // overwritten, is logged and reported with message 0433 instead of being thrown.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                frmMessage frm = new frmMessage("0433", "3", "", @"Thông báo");
                frm.ShowDialog();
            }
        }
        public void TinhBenToKhaiCot28Den31_b_d(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int colW = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("W");

                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                FarPoint.Win.Spread.SheetView sheetPL01_1 = winFpSpread.Sheets[1];



                // rowIndex shifts the stored rows of cells 28 to 31 by the extra rows of table 0,
                // in the same way as LockAndDeleteABC.
                int rowIndex = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

                    // The b cells copy from a formula column chosen by which sheets exist. The
                    // three checks are not exclusive and run in the order 3, 4, 5, so the last
                    // sheet present wins. With sheets 3 and 5 both present, the PL01_5 column's
                    // values are what remain.
                    if (ToKhaiInfo.SheetInfos[3] != null)
                    {
                        sView.Cells[cell28BCoordinates[1] + rowIndex, cell28BCoordinates[0]].Value = sView.Cells[cell28BCoordinates[1] + rowIndex, colCongThucCot28_31_b - 1].Value;
                        sView.Cells[cell29BCoordinates[1] + rowIndex, cell29BCoordinates[0]].Value = sView.Cells[cell29BCoordinates[1] + rowIndex, colCongThucCot28_31_b - 1].Value;
                        sView.Cells[cell30BCoordinates[1] + rowIndex, cell30BCoordinates[0]].Value = sView.Cells[cell30BCoordinates[1] + rowIndex, colCongThucCot28_31_b - 1].Value;
                        sView.Cells[cell31BCoordinates[1] + rowIndex, cell31BCoordinates[0]].Value = sView.Cells[cell31BCoordinates[1] + rowIndex, colCongThucCot28_31_b - 1].Value;
                    }

                    if (ToKhaiInfo.SheetInfos[4] != null)
                    {
                        // PL01-4
                        sView.Cells[cell28BCoordinates[1] + rowIndex, cell28BCoordinates[0]].Value = sView.Cells[cell28BCoordinates[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                        sView.Cells[cell29BCoordinates[1] + rowIndex, cell29BCoordinates[0]].Value = sView.Cells[cell29BCoordinates[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                        sView.Cells[cell30BCoordinates[1] + rowIndex, cell30BCoordinates[0]].Value = sView.Cells[cell30BCoordinates[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                        sView.Cells[cell31BCoordinates[1] + rowIndex, cell31BCoordinates[0]].Value = sView.Cells[cell31BCoordinates[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                    }

                    if (ToKhaiInfo.SheetInfos[5] != null)
                    {
                        // PL01-5
                        sView.Cells[cell28BCoordinates[1] + rowIndex, cell28BCoordinates[0]].Value = sView.Cells[cell28BCoordinates[1] + rowIndex, colCongThucCot28_31_b_PL01_5 - 1].Value;
                        sView.Cells[cell29BCoordinates[1] + rowIndex, cell29BCoordinates[0]].Value = sView.Cells[cell29BCoordinates[1] + rowIndex, colCongThucCot28_31_b_PL01_5 - 1].Value;
                        sView.Cells[cell30BCoordinates[1] + rowIndex, cell30BCoordinates[0]].Value = sView.Cells[cell30BCoordinates[1] + rowIndex, colCongThucCot28_31_b_PL01_5 - 1].Value;
                        sView.Cells[cell31BCoordinates[1] + rowIndex, cell31BCoordinates[0]].Value = sView.Cells[cell31BCoordinates[1] + rowIndex, colCongThucCot28_31_b_PL01_5 - 1].Value;
                    }
                    // When none of sheets 3, 4 or 5 is present, the PL01_4 formula column is still
                    // used.
                    if (ToKhaiInfo.SheetInfos[3] == null && ToKhaiInfo.SheetInfos[4] == null && ToKhaiInfo.SheetInfos[5] == null)
                    {
                        sView.Cells[cell28BCoordinates[1] + rowIndex, cell28BCoordinates[0]].Value = sView.Cells[cell28BCoordinates[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                        sView.Cells[cell29BCoordinates[1] + rowIndex, cell29BCoordinates[0]].Value = sView.Cells[cell29BCoordinates[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                        sView.Cells[cell30BCoordinates[1] + rowIndex, cell30BCoordinates[0]].Value = sView.Cells[cell30BCoordinates[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                        sView.Cells[cell31BCoordinates[1] + rowIndex, cell31BCoordinates[0]].Value = sView.Cells[cell31BCoordinates[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                    }
                    // The d cells always copy from colCongThucCot28_31_d. The value is read on the
                    // row of the matching c cell and written to the d cell.
                    sView.Cells[cell28DCoordinates[1] + rowIndex, cell28DCoordinates[0]].Value = sView.Cells[cell28CCoordinates[1] + rowIndex, colCongThucCot28_31_d - 1].Value;
                    sView.Cells[cell29DCoordinates[1] + rowIndex, cell29DCoordinates[0]].Value = sView.Cells[cell29CCoordinates[1] + rowIndex, colCongThucCot28_31_d - 1].Value;
                    sView.Cells[cell30DCoordinates[1] + rowIndex, cell30DCoordinates[0]].Value = sView.Cells[cell30CCoordinates[1] + rowIndex, colCongThucCot28_31_d - 1].Value;
                    sView.Cells[cell31DCoordinates[1] + rowIndex, cell31DCoordinates[0]].Value = sView.Cells[cell31CCoordinates[1] + rowIndex, colCongThucCot28_31_d - 1].Value;

            }
            catch (Exception ex)
            {
                // Errors are only logged; the method returns normally, so callers are not told
                // that the copy stopped partway.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);

            }


        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // ClearDataCt28DenCt31, the rate steps for sheets 4 and 5, and
                // ThayDoiToKhai28Den31_a_c all run before TinhBenToKhaiCot28Den31_b_d. Keep that
                // order so the b and d copy reads the values the earlier steps leave.
                ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);

                // The spread's sheets 4 and 5 are passed directly. TinhLaiThueSuatPL01_4 returns
                // at once when SheetInfos[4] is null, so it changes nothing when sheet 4 is
                // absent.
                TinhLaiThueSuatPL01_4(winFpSpread.Sheets[4], ToKhaiInfo);

                TinhLaiThueSuatPL01_5(winFpSpread.Sheets[5], ToKhaiInfo);

                ThayDoiToKhai28Den31_a_c(winFpSpread, ToKhaiInfo);

                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);

                SheetView sheetPL01_1 = winFpSpread.Sheets[3];
                HTKKCMCSheetInfo sheetInfo_PL01_1 = ToKhaiInfo.SheetInfos[3];

                // When sheet 3 is present, the b and d copy runs a second time with the same
                // inputs.
                if (sheetInfo_PL01_1 != null)
                {
                    
                    TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                // An exception that escapes any step is logged and not rethrown, and the steps
                // after it are skipped.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);

            }

        }

        public void TinhLaiThueSuatPL01_4(SheetView sViewPL, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The method works only when sheet 4 exists in ToKhaiInfo.SheetInfos, and sViewPL
                // is expected to be that sheet's view.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[4];
                if (sheetInfo == null)
                    return;

                int colF = HTKKFile.ColumnLettersToIndex("F");
                int colJ = HTKKFile.ColumnLettersToIndex("J");

                HTKKCMCTableInfo tbl = sheetInfo.Tables[0];
                int rowTemplate = tbl.Location.DataLocationTemplateRowStart;
                // For each data row, J is filled from F when J's trimmed text is empty or exactly
                // "0" and F has text. Example: F "5" with J "0" gives J "5"; J "10" or J "0.0" is
                // left as it is; an empty F leaves J untouched.
                for (int i = 0; i < tbl.RowsValues.Count; i++)
                {
                    var t = sViewPL.Cells[rowTemplate + i - 1, colJ - 1].Text.Trim();
                    if (string.IsNullOrEmpty(t) || t == "0")
                    {
                        var f = sViewPL.Cells[rowTemplate + i - 1, colF - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(f))
                        {
                            sViewPL.Cells[rowTemplate + i - 1, colJ - 1].Text = f;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so FinishImportExcel goes on to its next
                // step.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

    }
}
