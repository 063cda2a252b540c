using System;
using Xunit;

namespace HTKK.Tests
{
    // The program reaches a form's handlers only by name on the class the menu names; these
    // handlers stood under other names, so they never ran. The classes are made in an install's
    // working folder (some read Project/Message.xml when made), so they share its collection.
    [Collection("WorkingFolder")]
    public class DispatchTests
    {
        [Theory]
        [InlineData("CellRuleSet", "UpdateFormula_5")]
        [InlineData("CellRuleSet", "UpdateFormula_6")]
        [InlineData("CellRuleSet", "UpdateFormula_7")]
        [InlineData("CellRuleSet", "UpdateFormula_8")]
        [InlineData("CellRuleSet", "UpdateFormula_14")]
        [InlineData("CellRuleSet", "UpdateFormula_15")]
        [InlineData("Tndn03ViewNckt245", "CellChange_14")]
        [InlineData("Tndn03ViewNckt245", "ClearData_14")]
        [InlineData("BusinessForm01Tt40", "ClearData_5")]
        [InlineData("VatReturn01Handler", "SetActivePrintSheet_1")]
        [InlineData("Gtgt01ViewNckt250", "SetActivePrintSheet_1")]
        [InlineData("PersonalIncomeTaxForm02", "ExportXML_1")]
        [InlineData("PersonalIncomeTaxForm02", "ExportXML_2")]
        [InlineData("PitForm02Circular80Revised", "ExportXML_1")]
        [InlineData("PitForm02Circular80Revised", "ExportXML_2")]
        [InlineData("HouseholdBusinessTaxForm", "GetDMKSBVMT")]
        public void AFormsHandlerIsFoundByTheNameTheProgramLooksUp(string className, string handler)
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                TestInstall.Make("htkk_dispatch");
                WinSettings.InstanceClass = WinDoWorkEvent.GetInstance(className);

                Assert.NotNull(WinDoWorkEvent.GetMethod(handler));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }
    }
}
