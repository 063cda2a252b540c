/*
 * Plain field record; the int fields default to -1 and the string fields to empty.
 */
namespace TAX.HTKK.Business
{
	public class MapCongThuc
	{
		public int Dynamic = -1;

		public int SheetIndex = -1;

		public string MCTPath = "";

		public string Formula = "";

		public string TablePath = "";

		public string References = "";
	}
}
