using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit.Sdk;

namespace HTKK.Tests
{
    // A test of the screens ends with no window open: a window a failed test leaves (a dialog
    // it did not answer) would be taken for the next test's own.
    public class CloseFormsAttribute : BeforeAfterTestAttribute
    {
        public override void After(MethodInfo methodUnderTest)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
        }
    }
}
