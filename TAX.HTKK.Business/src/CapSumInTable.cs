/*
 * Plain mutable record with no logic, exposing a cap label, an int row sum, a list of child rows,
 * and string value and column-sum fields.
 */
using System.Collections.Generic;

namespace TAX.HTKK.Business
{
	public class CapSumInTable
	{
		private string cap;

		private int rowSum;

		private List<int> rowsChilden;

		private string value;

		private string colsSum;

		/// <summary>
		/// Compared elsewhere as "cap" plus a number, e.g. "cap2" for current level 3.
		/// </summary>
		public string Cap
		{
			get
			{
				return cap;
			}
			set
			{
				cap = value;
			}
		}

		public int RowSum
		{
			get
			{
				return rowSum;
			}
			set
			{
				rowSum = value;
			}
		}

		public List<int> RowsChilden
		{
			get
			{
				return rowsChilden;
			}
			set
			{
				rowsChilden = value;
			}
		}

		public string Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}

		public string ColsSum
		{
			get
			{
				return colsSum;
			}
			set
			{
				colsSum = value;
			}
		}
	}
}
