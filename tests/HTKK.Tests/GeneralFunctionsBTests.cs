/*
 * Checks two GeneralFunctions helpers. ArrayCellId turns a cell name into a zero-based column and
 * row. GetCatalogueFileName picks catalogue files from the INTERFACE_INI folder by the month and
 * year in their names. The catalogue test fills a temp folder with empty files, points the shared
 * setting at it, and restores the setting in finally.
 */
using System;
using System.IO;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;
using Xunit;

namespace HTKK.Tests
{
    // Changes HTKKConfig.INTERFACE_INI, which the working-folder tests read, so it runs apart from them.
    [Collection("WorkingFolder")]
    public class GeneralFunctionsBTests
    {
        [Fact]
        public void CellIdGivesZeroBasedColumnThenRow()
        {
            int[] cell = GeneralFunctions.ArrayCellId("AB_12");
            // AB is column 28 when A counts as 1 (1 × 26 + 2), so 27 zero-based; row 12 becomes
            // 11.
            Assert.Equal(new[] { 27, 11 }, cell);
            // The forms also write the letters in lower case ("j_21").
            Assert.Equal(GeneralFunctions.ArrayCellId("J_21"), GeneralFunctions.ArrayCellId("j_21"));
        }

        [Fact]
        public void CatalogueInForceAtADateIsTheLatestIssuedByThen()
        {
            string folder = Path.Combine(Path.GetTempPath(), "htkk_catalogue_test");
            Directory.CreateDirectory(folder);
            foreach (string name in new[] { "Catalogue_052008_01.xml", "Catalogue_072010_01.xml", "Catalogue_072010_02.xml", "Catalogue_022014_01.xml" })
                File.WriteAllText(Path.Combine(folder, name), "<Root/>");
            string saved = HTKKConfig.INTERFACE_INI;
            HTKKConfig.INTERFACE_INI = folder;
            try
            {
                string[] files = GeneralFunctions.GetCatalogueFileName(new DateTime(2010, 6, 30));
                Assert.Equal(folder + "\\Catalogue_052008_01.xml", files[0]);
                // On 30/06/2010 only the 05/2008 issue is in force, and it has no second file, so
                // the second slot comes back empty.
                Assert.Equal("", files[1]);

                files = GeneralFunctions.GetCatalogueFileName(new DateTime(2010, 7, 1));
                Assert.Equal(folder + "\\Catalogue_072010_01.xml", files[0]);
                Assert.Equal(folder + "\\Catalogue_072010_02.xml", files[1]);

                files = GeneralFunctions.GetCatalogueFileName(new DateTime(2020, 1, 1));
                Assert.Equal(folder + "\\Catalogue_022014_01.xml", files[0]);
                Assert.Equal(folder + "\\Catalogue_072010_02.xml", files[1]);
            }
            finally
            {
                HTKKConfig.INTERFACE_INI = saved;
            }
        }
    }
}
