/*
 * Converts Vietnamese text between the encodings of CharacterSet by position lookups in vowel
 * tables read from files beside the executable. The Unicode table is the common key: one-character
 * encodings map the character at position p of one table to position p of the other, while VIQR
 * and VNI use a line-per-vowel list or a map file loaded into mPopulate. Convert picks the tables,
 * fills mPopulate when a multi-character set is involved, then runs one of three translation
 * loops. Every call rereads the table files from disk.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.VisualBasic;
using VB = Microsoft.VisualBasic;

namespace TAX.HTKK.Utilities
{
    public class clsUnicodeConvert
    {
        public enum CharacterSet
        {
            UNICODE = 1,
            VPS = 2,
            VISCII = 3,
            VNI = 4,
            TCVN = 5,
            VIQR = 6
        }

        private static clsUnicodeConvert _DefaultInstance = null;

        /// <summary>
        /// Created on first access and then reused, so every caller of this instance also shares
        /// its mPopulate field.
        /// </summary>
        public static clsUnicodeConvert DefaultInstance
        {
            get
            {
                if (_DefaultInstance == null)
                {
                    _DefaultInstance = new clsUnicodeConvert();
                }
                return _DefaultInstance;
            }
        }

        private XmlDocument mDOMTextFile = null;
        private string mXMLPath = "";
        /// <summary>
        /// Filled by PopulateFromFile and read by UnicodeToMultichar and MulticharToUnicode, so it
        /// must be loaded for the right set and direction before either runs; Convert keeps that
        /// order.
        /// </summary>
        private string[] mPopulate = null;

        public clsUnicodeConvert()
        {
        }
        
        private string GetLocalDirectory()
        {
            string pstrDir;
            
            pstrDir = System.IO.Path.GetDirectoryName(Application.ExecutablePath);

            // Checks the last character for a backslash: for C:\ from a root-level executable it
            // is kept as is, while C:\App becomes C:\App\.
            if (pstrDir.Substring(Math.Max(pstrDir.Length - 1, 0)) != @"\")
            {
                pstrDir += @"\";
            }

            return pstrDir;
        }

        private string ReadUnicode(string TXMLPath)
        {
            mDOMTextFile = new XmlDocument();
            // With no resolver, external DTDs and entities named in the document are not fetched.
            mDOMTextFile.XmlResolver = null;
            mXMLPath = TXMLPath;
            mDOMTextFile.Load(mXMLPath);
            XmlElement pelement = mDOMTextFile.DocumentElement;
            // InnerText joins the text of every node under the root, so the Unicode table is read
            // as one string in document order even if split across child elements.
            return pelement.InnerText;
        }

        private string ReadTextFile(string FileName)
        {
            // ReadAllText honours a byte order mark and otherwise decodes as UTF-8, so a table
            // file in another encoding without a mark would misalign positions with the Unicode
            // table.
            return System.IO.File.ReadAllText(FileName);
        }

        private string GetVowels(CharacterSet pCharSet, bool pFlag)
        {
            string pstrVowels = "";

            switch (pCharSet)
            {
                case CharacterSet.TCVN:
                    pstrVowels = ReadTextFile(GetLocalDirectory() + "TCVNVowels.txt");
                    break;
                case CharacterSet.UNICODE:
                    pstrVowels = ReadUnicode(GetLocalDirectory() + "UnicodeVowels.xml");
                    break;
                case CharacterSet.VIQR:
                    // pFlag selects the reverse map file instead of the vowel list, only for VIQR
                    // and VNI; the other sets ignore it.
                    if (!pFlag)
                    {
                        pstrVowels = ReadTextFile(GetLocalDirectory() + "VIQRVowels.txt");
                    }
                    else
                    {
                        pstrVowels = ReadTextFile(GetLocalDirectory() + "VIQRVowelMap.txt");
                    }

                    break;
                case CharacterSet.VISCII:
                    pstrVowels = ReadTextFile(GetLocalDirectory() + "VISCIIVowels.txt");
                    break;
                case CharacterSet.VNI:
                    if (!pFlag)
                    {
                        pstrVowels = ReadTextFile(GetLocalDirectory() + "VNIVowels.txt");
                    }
                    else
                    {
                        pstrVowels = ReadTextFile(GetLocalDirectory() + "VNIVowelMap.txt");
                    }

                    break;
                case CharacterSet.VPS:
                    pstrVowels = ReadTextFile(GetLocalDirectory() + "VPSVowels.txt");
                    break;
            }

            return pstrVowels;
        }

        /// <summary>
        /// Maps one single-character encoding to another: a character found at 1-based position p
        /// of Vowel1 becomes the character at position p of Vowel2, and any other character is
        /// copied. With Vowel1 "ab" and Vowel2 "xy", "cab" becomes "cxy".
        /// </summary>
        private string StringToString(string pString, ref string Vowel1, string Vowel2)
        {
            string pstrchar = null;
            StringBuilder pstrbuffer = new StringBuilder();
            int pintindex = 0;

            string pString2 = pString;
            for (int i = 1; i <= Strings.Len(pString2); i++)
            {
                pstrchar = pString2.Substring(i - 1, Math.Min(1, pString2.Length - (i - 1)));
                // Line breaks are appended without a lookup, so a table containing CR or LF cannot
                // remap them.
                if (pstrchar == "\r")
                {
                    pstrbuffer.Append("\r");
                }
                else if (pstrchar == "\n")
                {
                    pstrbuffer.Append("\n");
                }
                else
                {

                    // IndexOf returns the first match, so a duplicated character in Vowel1 always
                    // maps to its first position. The search is ordinal: a culture search lets a
                    // plain letter match inside an accented vowel or an ignorable soft hyphen.
                    pintindex = Vowel1.IndexOf(pstrchar, StringComparison.Ordinal) + 1;
                    if (pintindex < 1)
                    {
                        pstrbuffer.Append(pstrchar);
                    }
                    else
                    {
                        pstrbuffer.Append(Vowel2.Substring(pintindex - 1, Math.Min(1, Vowel2.Length - (pintindex - 1))));
                    }
                }
            }

            return pstrbuffer.ToString();
        }

        private void PopulateFromFile(CharacterSet pCharSet, bool pFlag)
        {
            string pstrVowels = "";


            switch (pCharSet)
            {
                case CharacterSet.TCVN:
                    pstrVowels = GetVowels(CharacterSet.TCVN, false);
                    break;
                case CharacterSet.UNICODE:
                    pstrVowels = GetVowels(CharacterSet.UNICODE, false);
                    break;
                case CharacterSet.VIQR:
                    pstrVowels = GetVowels(CharacterSet.VIQR, pFlag);
                    break;
                case CharacterSet.VISCII:
                    pstrVowels = GetVowels(CharacterSet.VISCII, false);
                    break;
                case CharacterSet.VNI:
                    pstrVowels = GetVowels(CharacterSet.VNI, pFlag);
                    break;
                case CharacterSet.VPS:
                    pstrVowels = GetVowels(CharacterSet.VPS, false);
                    break;
            }

            // Splits only on CRLF, so a file with bare LF line ends yields one element holding the
            // whole text, and a trailing CRLF yields a final empty element.
            mPopulate = pstrVowels.Split(new[] { "\r\n" }, StringSplitOptions.None);
        }

        /// <summary>
        /// Expands each Unicode vowel into its multi-character form: the vowel at 1-based position
        /// p of UVowels becomes line p of mPopulate, so line k of the list file must match
        /// character k of the Unicode table.
        /// </summary>
        private string UnicodeToMultichar(string pString, ref string UVowels)
        {
            string pstrchar = null;
            StringBuilder pstrbuffer = new StringBuilder();
            int pintindex = 0;

            string pString2 = pString;
            for (int i = 1; i <= Strings.Len(pString2); i++)
            {
                pstrchar = pString2.Substring(i - 1, Math.Min(1, pString2.Length - (i - 1)));
                if (pstrchar == "\r")
                {
                    pstrbuffer.Append("\r");
                }
                else if (pstrchar == "\n")
                {
                    pstrbuffer.Append("\n");
                }
                else
                {

                    pintindex = UVowels.IndexOf(pstrchar, StringComparison.Ordinal) + 1;
                    if (pintindex < 1)
                    {
                        pstrbuffer.Append(pstrchar);
                    }
                    else
                    {
                        pstrbuffer.Append(mPopulate[pintindex - 1]);
                    }
                }
            }

            return pstrbuffer.ToString();
        }

        /// <summary>
        /// Converts multi-character text back to Unicode in two passes: first each map line's key
        /// sequence is replaced by a marker, a bar followed by that line's last three characters,
        /// then each marker is turned into the Unicode vowel at that number.
        /// </summary>
        private string MulticharToUnicode(string pString, string UVowels)
        {
            string pstrchar = null;
            StringBuilder pstrbuffer = new StringBuilder();
            int pintindex = 0;
            string pstrarray = "";
            string pstrnafter = "";
            double pintn = 0;

            string pString2 = pString;
            // Stops one before the final element of mPopulate, which is empty when the map file
            // ends with CRLF.
            for (pintindex = 0; pintindex <= mPopulate.GetUpperBound(0) - 1; pintindex++)
            {
                pstrarray = mPopulate[pintindex];
                // The key is up to the first three characters with trailing whitespace removed, so
                // a line "ab 007" gives key "ab" and marker "|007".
                pstrchar = pstrarray.Substring(0, Math.Min(3, pstrarray.Length)).TrimEnd(new char[] { });
                pstrnafter = "|" + pstrarray.Substring(Math.Max(pstrarray.Length - 3, 0));
                // Lines are applied in file order to text already rewritten, so a key that is a
                // prefix of a later key consumes it first; longer sequences must come earlier in
                // the file.
                pString2 = Strings.Replace(pString2, pstrchar, pstrnafter);
            }

            pintindex = 1;
            int pintlen = Strings.Len(pString2);
            while (pintindex <= pintlen)
            {
                pstrchar = pString2.Substring(pintindex - 1, Math.Min(1, pString2.Length - (pintindex - 1)));
                if (pstrchar == "\r")
                {
                    pstrbuffer.Append("\r");
                    pintindex += 1;
                }
                else if (pstrchar == "\n")
                {
                    pstrbuffer.Append("\n");
                    pintindex += 1;
                }
                else if (pstrchar != "|")
                {
                    pstrbuffer.Append(pstrchar);
                    pintindex += 1;
                }
                else
                {
                    // Val reads the number in the three characters after the bar, 7 for "|007"; at
                    // the end of the text the substring is empty and Val gives 0, so the bar is
                    // copied as is.
                    pintn = Conversion.Val(pString2.Substring(pintindex, Math.Min(3, pString2.Length - pintindex)));
                    if (pintn == 0)
                    {
                        pstrbuffer.Append(pstrchar);
                        pintindex += 1;
                    }
                    else
                    {
                        // Appends the Unicode vowel at 1-based position n, then skips the bar and
                        // its three digits, four characters in all.
                        pstrbuffer.Append(UVowels.Substring(System.Convert.ToInt32(pintn) - 1, Math.Min(1, UVowels.Length - (System.Convert.ToInt32(pintn) - 1))));
                        pintindex += 4;
                    }
                }
            }

            return pstrbuffer.ToString();
        }

        /// <summary>
        /// From Unicode the text is translated into pTo; for any other pFrom it is translated from
        /// pFrom into Unicode.
        /// </summary>
        public string Convert(string pString, CharacterSet pFrom, CharacterSet pTo)
        {
            string pstrTo2UConvert = "";
            string pstrReturn = "";
            string pstrVowels = "";

            if (pString == "" || pFrom == pTo)
            {
                return pString;
            }
            //data source
            string pstrUVowels = GetVowels(CharacterSet.UNICODE, false);

            if (pFrom == CharacterSet.UNICODE)
            {
                pstrVowels = GetVowels(pTo, false);
                switch (pTo)
                {
                    case CharacterSet.VPS:
                    case CharacterSet.VISCII:
                    case CharacterSet.TCVN:
                        pstrReturn = StringToString(pString, ref pstrUVowels, pstrVowels);
                        break;
                    case CharacterSet.VIQR:
                        // The list file is loaded (flag false) because UnicodeToMultichar indexes
                        // mPopulate by Unicode vowel position.
                        PopulateFromFile(CharacterSet.VIQR, false);
                        pstrReturn = UnicodeToMultichar(pString, ref pstrUVowels);
                        break;
                    case CharacterSet.VNI:
                        PopulateFromFile(CharacterSet.VNI, false);
                        pstrReturn = UnicodeToMultichar(pString, ref pstrUVowels);
                        break;
                }
            }
            else
            {
                pstrVowels = GetVowels(pFrom, false);

                switch (pFrom)
                {
                    case CharacterSet.VPS:
                    case CharacterSet.VISCII:
                    case CharacterSet.TCVN:
                        pstrReturn = StringToString(pString, ref pstrVowels, pstrUVowels);
                        break;
                    case CharacterSet.VIQR:
                        // The map file is loaded (flag true) because MulticharToUnicode expects a
                        // key and a three-character number on each line.
                        PopulateFromFile(CharacterSet.VIQR, true);
                        pstrReturn = MulticharToUnicode(pString, pstrUVowels);
                        break;
                    case CharacterSet.VNI:
                        PopulateFromFile(CharacterSet.VNI, true);
                        pstrReturn = MulticharToUnicode(pString, pstrUVowels);
                        break;
                }
            }
            return pstrReturn;
        }
    }
}
