/*
 * Plain mutable record pairing a string code with a double amount.
 */
namespace TAX.HTKK.Business
{
	public class Item
	{
		private string ma;

		private double soTien;

		public string Ma
		{
			get
			{
				return ma;
			}
			set
			{
				ma = value;
			}
		}

		public double SoTien
		{
			get
			{
				return soTien;
			}
			set
			{
				soTien = value;
			}
		}
	}
}
