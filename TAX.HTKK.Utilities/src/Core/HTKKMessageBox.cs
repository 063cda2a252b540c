/*
 * Declares an empty class with only a parameterless constructor.
 */
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Utilities.Core
{
    public class HTKKMessageBox
    {
        public HTKKMessageBox() { }
    }
}
