using System.Drawing;

namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// The checks a template cell carries: bounds, maximum length, a value it must equal or exceed,
    /// the message shown when a check fails, and the back colour the cell returns to.
    /// </summary>
    public class HTKKCMCValidate
    {
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string MaxLen { get; set; }
        public string Bang { get; set; }
        public string LonHon { get; set; }
        public string MessageID { get; set; }
        public Color ColorDefault { get; set; }
        public bool IsReset { get; set; }
    }
}
