/*
 * Writes a two-entry message file to the temp folder and checks that XMLMessage returns the Msg
 * text matching each ID, asked out of file order.
 */
using System.IO;
using TAX.HTKK.Utilities.Entity;
using Xunit;

namespace HTKK.Tests
{
    public class MessageTests
    {
        [Fact]
        public void MessageIdIsLookedUpInTheMessageFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "htkk_msg_test.xml");
            File.WriteAllText(path, "<Root><Infor ID=\"0017\" Msg=\"Saved\"/><Infor ID=\"0018\" Msg=\"Not saved\"/></Root>");
            var messages = new XMLMessage(path);
            Assert.Equal("Not saved", messages.GetMessage("0018"));
            Assert.Equal("Saved", messages.GetMessage("0017"));
        }
    }
}
