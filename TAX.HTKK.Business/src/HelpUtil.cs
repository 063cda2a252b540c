/*
 * Opens a topic in a help file through WinForms Help.ShowHelp, using the file path and topic
 * folder held in static properties shared by all callers.
 */
using System;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
	public class HelpUtil
	{
		private static string helpPath;

		private static string htmFolder;

		public static string HelpPath
		{
			get
			{
				return helpPath;
			}
			set
			{
				helpPath = value;
			}
		}

		public static string HtmFolder
		{
			get
			{
				return htmFolder;
			}
			set
			{
				htmFolder = value;
			}
		}

		public static void Show(Form frmParent, string helpId)
		{
			try
			{
				// Null, empty or short ids (three characters or fewer, e.g. "abc") fall back to
				// "outline_0"; any failure below is swallowed.
				if (HTKKFormater.isNullString(helpId) || helpId.Length <= 3)
				{
					helpId = "outline_0";
				}
				string navigator = (string.IsNullOrEmpty(HtmFolder) ? (helpId + ".htm") : string.Format("{0}\\{1}.htm", HtmFolder, helpId));
				Help.ShowHelp(frmParent, string.Format("file://{0}", HelpPath), navigator);
			}
			catch (Exception)
			{
			}
		}
	}
}
