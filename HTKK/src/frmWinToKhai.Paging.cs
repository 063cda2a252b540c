/*
 * Page buttons only rewrite the txtPage text, and the TextChanged handler alone turns that text
 * into a page: it stores the page zero-based in the shared GeneralFunctions._page and asks
 * WinDoWorkEvent to update the active sheet.
 */
using System;
using System.Windows.Forms;
using TAX.HTKK.Business;

namespace HTKK
{
	public partial class frmWinToKhai : Form
	{
		private void txtPage_TextChanged(object sender, EventArgs e)
		{
			int page;
			// Non-numeric text, such as an empty box, is ignored and the current page stays.
			if (!int.TryParse(txtPage.Text, out page))
				return;
			// The box is one-based and the stored value zero-based, so typing 3 stores 2.
			GeneralFunctions._page = page - 1;
			WinDoWorkEvent.UpadatePage(winFpSpread, winFpSpread.ActiveSheetIndex, GeneralFunctions._page);
		}

		private void btnPrivPage_Click(object sender, EventArgs e)
		{
			int page;
			if (int.TryParse(txtPage.Text, out page) && page > 1)
			{
				txtPage.Text = Convert.ToString(page - 1);
			}
		}

		private void btnFirstPage_Click(object sender, EventArgs e)
		{
			txtPage.Text = "1";
		}

		private void btnNextPage_Click(object sender, EventArgs e)
		{
			int page;
			// Stops at _totalPage, so the text, and with it the sheet, stays unchanged on the last
			// page.
			if (int.TryParse(txtPage.Text, out page) && page < GeneralFunctions._totalPage)
			{
				txtPage.Text = Convert.ToString(page + 1);
			}
		}

		private void btnEndPage_Click(object sender, EventArgs e)
		{
			txtPage.Text = GeneralFunctions._totalPage.ToString();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
