/*
 * Holds two groups of members for the 'Mau_286_ENC' sheet of this form: cell filters and cell-id
 * lookups. The 29 static Predicate<HTKKCMCCellInfo> fields have no initial values, so each stays
 * null until some member of the partial class assigns it. Because they are static, every
 * DirectRefundForm instance shares them. Each private int[] property passes its matching cellId_
 * field to GeneralFunctions.ArrayCellId and returns the array that call produces.
 */
using System;
using System.Windows.Forms;

using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class DirectRefundForm
    {

        #region Definitions of predicates

        #region Predicates of sheet ('Mau_286_ENC') [revision : all]

        /// <summary>
        /// Starts as null because there is no initializer, so invoking it before assignment throws
        /// a NullReferenceException. The field is static, so assigning it from any one form
        /// instance replaces the filter that every other instance sees.
        /// </summary>
        private static Predicate<HTKKCMCCellInfo> CellFilter01;

        private static Predicate<HTKKCMCCellInfo> CellFilter02;

        private static Predicate<HTKKCMCCellInfo> CellFilter03;

        private static Predicate<HTKKCMCCellInfo> CellFilter04;

        private static Predicate<HTKKCMCCellInfo> CellFilter05;

        private static Predicate<HTKKCMCCellInfo> CellFilter06;

        private static Predicate<HTKKCMCCellInfo> CellFilter07;

        private static Predicate<HTKKCMCCellInfo> CellFilter08;

        private static Predicate<HTKKCMCCellInfo> CellFilter09;

        private static Predicate<HTKKCMCCellInfo> CellFilter10;

        private static Predicate<HTKKCMCCellInfo> CellFilter11;

        private static Predicate<HTKKCMCCellInfo> CellFilter12;

        private static Predicate<HTKKCMCCellInfo> CellFilter13;

        private static Predicate<HTKKCMCCellInfo> CellFilter14;

        private static Predicate<HTKKCMCCellInfo> CellFilter15;

        private static Predicate<HTKKCMCCellInfo> CellFilter16;

        private static Predicate<HTKKCMCCellInfo> CellFilter17;

        private static Predicate<HTKKCMCCellInfo> CellFilter18;

        private static Predicate<HTKKCMCCellInfo> CellFilter19;

        private static Predicate<HTKKCMCCellInfo> CellFilter20;

        private static Predicate<HTKKCMCCellInfo> CellFilter21;

        private static Predicate<HTKKCMCCellInfo> CellFilter22;

        private static Predicate<HTKKCMCCellInfo> CellFilter23;

        private static Predicate<HTKKCMCCellInfo> CellFilter24;

        private static Predicate<HTKKCMCCellInfo> CellFilter25;

        private static Predicate<HTKKCMCCellInfo> CellFilter26;

        private static Predicate<HTKKCMCCellInfo> CellFilter27;

        private static Predicate<HTKKCMCCellInfo> CellFilter28;

        /// <summary>
        /// Last of the 29 filters. CellFilter02 through CellFilter29 follow the same rules as
        /// CellFilter01: each is null until assigned and shared across all instances.
        /// </summary>
        private static Predicate<HTKKCMCCellInfo> CellFilter29;

        #endregion
        #endregion

        #region Constructor and class members

        #region Constructor and class members for sheet 'Mau_286_ENC'

        /// <summary>
        /// Every read calls GeneralFunctions.ArrayCellId again on cellId_SoDeNghiHoan. The property
        /// keeps no copy of the result, so whether the array is cached or reused depends on
        /// ArrayCellId alone.
        /// </summary>
        private int[] CellId_SoDeNghiHoan
        {
            get { return GeneralFunctions.ArrayCellId(cellId_SoDeNghiHoan); }
        }


        private int[] CellId_HTTruocKTSau
        {
            get { return GeneralFunctions.ArrayCellId(cellId_HTTruocKTSau); }
        }


        private int[] CellId_KTTruocHTSau
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KTTruocHTSau); }
        }


        private int[] CellId_LoaiHT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_LoaiHT); }
        }


        private int[] CellId_CQTCuc
        {
            get { return GeneralFunctions.ArrayCellId(cellId_CQTCuc); }
        }


        private int[] CellId_CQTChiCuc
        {
            get { return GeneralFunctions.ArrayCellId(cellId_CQTChiCuc); }
        }


        private int[] CellId_LyDoHT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_LyDoHT); }
        }


        private int[] CellId_MaLoaiHT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_MaLoaiHT); }
        }


        /// <summary>
        /// From here to CellId_KeKhai_Den_Nam, _Tu and _Den each have a separate _Nam counterpart
        /// backed by its own field. Code that needs both parts must read both properties, and
        /// changing one field's value moves only that property's cells.
        /// </summary>
        private int[] CellId_KeKhai_Thang
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Thang); }
        }


        private int[] CellId_KeKhai_Quy
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Quy); }
        }


        private int[] CellId_KeKhai_Tu
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Tu); }
        }


        private int[] CellId_KeKhai_Tu_Nam
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Tu_Nam); }
        }


        private int[] CellId_KeKhai_Den
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Den); }
        }


        private int[] CellId_KeKhai_Den_Nam
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Den_Nam); }
        }


        /// <summary>
        /// None of these getters checks the returned array for null or length. Callers receive
        /// exactly what ArrayCellId yields for the field, including an empty array, and must guard
        /// before indexing.
        /// </summary>
        private int[] CellId_SoTienDeNghiHoan
        {
            get { return GeneralFunctions.ArrayCellId(cellId_SoTienDeNghiHoan); }
        }


        /// <summary>
        /// The two _BangChu properties follow the same delegating pattern as
        /// CellId_SoTienDeNghiHoan above, each backed by its own field.
        /// </summary>
        private int[] CellId_TongTienNSNN_BangChu
        {
            get { return GeneralFunctions.ArrayCellId(cellId_TongTienNSNN_BangChu); }
        }


        private int[] CellId_TongTienHoanTra_BangChu
        {
            get { return GeneralFunctions.ArrayCellId(cellId_TongTienHoanTra_BangChu); }
        }


        /// <summary>
        /// The _DADT group runs through CellId_CoQuanBHDADT. Like every property in this region,
        /// each is getter-only, so the array cannot be replaced through the property.
        /// </summary>
        private int[] CellId_TenChuDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_TenChuDADT); }
        }


        private int[] CellId_MSTDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_MSTDADT); }
        }


        private int[] CellId_TenDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_TenDADT); }
        }


        private int[] CellId_NgayHoanThanhDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_NgayHoanThanhDADT); }
        }


        private int[] CellId_DiaChiDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_DiaChiDADT); }
        }


        private int[] CellId_SoDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_SoDADT); }
        }


        private int[] CellId_NgayDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_NgayDADT); }
        }


        /// <summary>
        /// Last lookup for 'Mau_286_ENC'. Adding a cell for this sheet in the same style takes both
        /// a cellId_ backing field and a getter that forwards it to ArrayCellId.
        /// </summary>
        private int[] CellId_CoQuanBHDADT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_CoQuanBHDADT); }
        }
        #endregion
        #endregion

    }
}
