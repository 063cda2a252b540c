/*
 * Keeps a per-row cache in the first sheet's dicVar dictionary, keyed by four cell texts from one
 * spreadsheet row. It also supplies two small predicate holders that match row values on their
 * third and fourth entries. reloadCacheTuSoDenSo reads seven columns of a row and builds a
 * tilde-joined key and value. It replaces any entry under that key but keeps the first three parts
 * of the old value, and any error is logged and rethrown.
 */
namespace TAX.HTKK.Business
{
    using System;
    using System.Reflection;
    using FarPoint.Win.Spread;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public partial class InvoiceSheetValidator
    {
        private Dictionary<string, string[]> invoiceCategoryMap = new Dictionary<string, string[]>();
        private Dictionary<string, string> unitCategoryMap = new Dictionary<string, string>();
        private Dictionary<string, string> dicDMHoaDonTmp = new Dictionary<string, string>();
        private bool isExistsDlKyTruoc = false;
        /// <summary>
        /// Slash-separated paths into the declaration's element tree, for the representative,
        /// report date and preparer entries.
        /// </summary>
        private string pathCellNguoiDaiDien = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiDaiDien";
        private string pathCellNgayBaoCao = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayBCao";
        private string pathCellNguoiLapBieu = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiLapBieu";

        public void reloadCacheTuSoDenSo(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, long iRow)
        {
            int iColMauSoHD, iColKyHieuHD, iColSoBang, iColSuDung, iColDaSD;

            int iColMau, iColKyHieu, iColSoHd;

            string valueMauSoHD, valueKyHieuHD, valueSoTT, valueSuDung, valueDaSD, valueSoLuong;
            try
            {
                iColMauSoHD = HTKKFile.ColumnLettersToIndex("D");
                iColKyHieuHD = HTKKFile.ColumnLettersToIndex("V");
                iColSoBang = HTKKFile.ColumnLettersToIndex("Y");
                iColDaSD = HTKKFile.ColumnLettersToIndex("AA");
                iColSuDung = HTKKFile.ColumnLettersToIndex("S");
                iColMau = HTKKFile.ColumnLettersToIndex("O");
                iColSoHd = HTKKFile.ColumnLettersToIndex("C");


                // Each lookup uses the column index minus one; the columns read are V for
                // valueMauSoHD, Y for valueKyHieuHD, C for valueSoTT, D for valueSuDung, O for
                // valueDaSD and S for valueSoLuong.
                valueMauSoHD = sView.Cells[(int)iRow, iColKyHieuHD - 1].Text;
                valueKyHieuHD = sView.Cells[(int)iRow, iColSoBang - 1].Text;
                // Column C is read through Value rather than Text, so an empty cell makes ToString
                // throw, which the catch below logs and rethrows.
                valueSoTT = sView.Cells[(int)iRow, iColSoHd - 1].Value.ToString();
                valueSuDung = sView.Cells[(int)iRow, iColMauSoHD - 1].Text;
                valueDaSD = sView.Cells[(int)iRow, iColMau - 1].Text;
                valueSoLuong = sView.Cells[(int)iRow, iColSuDung - 1].Text;
                // For example, C=5, D=01, O=AB and S=10 give the key 5~01~AB~10.
                string valueNew = valueSoTT + "~" + valueSuDung + "~" + valueDaSD + "~" + valueSoLuong;
                object tmp = sView.Cells[(int)iRow, iColDaSD - 1].Value;
                string valueCache = "";
                // An existing entry must have at least three tilde parts for the indexing to
                // succeed, and it is removed first because Add throws on a duplicate key.
                if (ToKhaiInfo.SheetInfos[0].dicVar.ContainsKey(valueNew))
                {
                    string[] arrValue = ToKhaiInfo.SheetInfos[0].dicVar[valueNew].ToString().Split('~');
                    valueCache = arrValue[0] + "~" + arrValue[1] + "~" + arrValue[2] + "~" + valueMauSoHD + "~" + valueKyHieuHD + "~" + tmp;
                    ToKhaiInfo.SheetInfos[0].dicVar.Remove(valueNew);
                }
                else
                {
                    // With no earlier entry the first three parts are # placeholders, so the value
                    // has six parts either way; a null AA value becomes an empty last part.
                    valueCache = "#~#~#~" + valueMauSoHD + "~" + valueKyHieuHD + "~" + tmp;
                }
                ToKhaiInfo.SheetInfos[0].dicVar.Add(valueNew, valueCache);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private sealed class InvoiceRowFilter
        {
            public string valueMauSoHD;
            public string valueKyHieuHD;

            /// <summary>
            /// Uses Equals on the row's own entries, so a null third or fourth entry throws instead
            /// of returning false.
            /// </summary>
            public bool MatchesInvoiceSeries(HTKKCMCRowValue p)
            {
                return p.RowValue[2].Equals(valueMauSoHD) && p.RowValue[3].Equals(valueKyHieuHD);
            }
        }

        private sealed class ColumnPairFilter
        {
            public string valueCot3;
            public string valueCot4;

            /// <summary>
            /// Applies the same test as MatchesInvoiceSeries, against the column pair fields.
            /// </summary>
            public bool MatchesColumnPair(HTKKCMCRowValue p)
            {
                return p.RowValue[2].Equals(valueCot3) && p.RowValue[3].Equals(valueCot4);
            }
        }
    }
}
