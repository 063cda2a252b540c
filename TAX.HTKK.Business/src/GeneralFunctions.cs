/*
 * Declares small private predicate objects for GeneralFunctions. Each one holds its search keys in
 * public fields and exposes methods that take one candidate and return whether it matches. A
 * candidate can be an XML element, a JSON property, table, cell or segment info, or a DiaBanXa or
 * CQTDiaBan record. No constructor sets the fields, so a caller must assign them before passing a
 * method as a filter.
 */
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public static partial class GeneralFunctions
	{
		private sealed partial class AttributeValueMatcher
		{
			/// <summary>
			/// Casts the attribute to string, so a missing attribute gives null and matches only
			/// when findAttributeValue is null too.
			/// </summary>
			public bool MatchAttribute(XElement x)
			{
				return (string)x.Attribute(findAttribute) == findAttributeValue;
			}
		}

		private sealed class TablePathMatcher
		{
			public string tablePath;

			public TablePathMatcher()
			{
			}

			public bool MatchTablePath(HTKKCMCTableInfo x)
			{
				return x.TablePath == tablePath;
			}
		}

		private sealed class ValueMaMatcher
		{
			public string valueMaSview;

			public ValueMaMatcher()
			{
			}

			public bool MatchValueMa(JProperty p)
			{
				// The name test is case-sensitive; a missing "valueMa" key gives null, which never
				// equals a non-null valueMaSview.
				return p.Name.StartsWith("cap") && (string)p.Value["valueMa"] == valueMaSview;
			}
		}

		private sealed class PreviousCapMatcher
		{
			public ValueMaMatcher valueMaFilter;

			public string capHienTaiSo;

			public PreviousCapMatcher()
			{
			}

			public bool MatchPreviousCap(CapSumInTable x)
			{
				// Example: capHienTaiSo "3" matches Cap "cap2"; non-numeric text throws
				// FormatException, while null becomes 0 and looks for "cap-1".
				return x.Cap == "cap" + (Convert.ToInt32(capHienTaiSo) - 1);
			}
		}

		private sealed class TablePathRangeMatcher
		{
			public string tablePathFrom;

			public string tablePathTo;

			public TablePathRangeMatcher()
			{
			}

			public bool MatchTablePathFrom(HTKKCMCTableInfo x)
			{
				return x.TablePath == tablePathFrom;
			}

			public bool MatchTablePathTo(HTKKCMCTableInfo x)
			{
				return x.TablePath == tablePathTo;
			}
		}

		private sealed class UnitCellMatcher
		{
			public string pathTenDonViTien;

			public string pathMaDonViTien;

			public UnitCellMatcher()
			{
			}

			public bool MatchUnitNameCell(HTKKCMCCellInfo x)
			{
				return x.Path == pathTenDonViTien;
			}

			public bool MatchUnitCodeCell(HTKKCMCCellInfo x)
			{
				return x.Path == pathMaDonViTien;
			}
		}

		private sealed class AttributeContainsMatcher
		{
			public string attr;

			public string valueAttr;

			public AttributeContainsMatcher()
			{
			}

			public bool MatchAttributeValue(XElement x)
			{
				// Null-checks the attribute first, so elements without it are skipped rather than
				// throwing; the value test is a case-sensitive substring search.
				return x.Attribute(attr) != null && x.Attribute(attr).Value.Contains(valueAttr);
			}
		}

		private sealed class LocationCodeMatcher
		{
			public string pathMaDiaDiemKD;

			public LocationCodeMatcher()
			{
			}

			public bool MatchCellLocation(HTKKCMCCellInfo x)
			{
				// Only the candidate path is lower-cased, so pathMaDiaDiemKD must itself be lower
				// case to match; a match anywhere inside the path counts.
				return x.Path.ToLower().IndexOf(pathMaDiaDiemKD) >= 0;
			}

			public bool MatchTableCellLocation(HTKKCMCTableCellInfo x)
			{
				return x.Path.ToLower().IndexOf(pathMaDiaDiemKD) >= 0;
			}

			public bool MatchCellLocationOnly(HTKKCMCCellInfo x)
			{
				return x.Path.ToLower().IndexOf(pathMaDiaDiemKD) >= 0;
			}
		}

		private sealed class SegmentTableIndexMatcher
		{
			public int tableIndex;

			public SegmentTableIndexMatcher()
			{
			}

			public bool MatchSegmentTableIndex(SheetTablePageSegment x)
			{
				return x.TableIndex == tableIndex;
			}
		}

		private sealed class SegmentTableIndexFilter
		{
			public int tableIndex;

			public SegmentTableIndexFilter()
			{
			}

			public bool MatchSegmentTableIndexCopy(SheetTablePageSegment x)
			{
				return x.TableIndex == tableIndex;
			}
		}

		private sealed class TableCellPathMatcher
		{
			public string path;

			public TableCellPathMatcher()
			{
			}

			public bool MatchTableCellPath(HTKKCMCTableCellInfo x)
			{
				return x.Path == path;
			}
		}

		private sealed class TableCellExactPathMatcher
		{
			public string path;

			public TableCellExactPathMatcher()
			{
			}

			public bool MatchTableCellExactPath(HTKKCMCTableCellInfo x)
			{
				return x.Path == path;
			}
		}

		private sealed class CqtMatcher
		{
			public string maCQT;

			public CqtMatcher()
			{
			}

			public bool MatchWardPrefix(DiaBanXa x)
			{
				// Compares only the first three characters of maCQT, e.g. "10101" gives "101"; a
				// maCQT shorter than three characters throws.
				return x.MaTinh == maCQT.Substring(0, 3);
			}

			public bool MatchCqtCode(CQTDiaBan x)
			{
				return x.MaCQT == maCQT;
			}
		}

		private sealed class CqtWardMatcher
		{
			public CqtMatcher cqtMatcher;

			public CQTDiaBan itemCqt;

			public CqtWardMatcher()
			{
			}

			public bool MatchWardOfCqt(DiaBanXa x)
			{
				// Matches on MaXa alone; itemCqt must be set first or this throws
				// NullReferenceException.
				return x.MaXa == itemCqt.MaXa;
			}
		}
	}
}
