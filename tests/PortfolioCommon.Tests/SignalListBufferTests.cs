/*
 * Checks that SignalListBuffer recognizes only its own clipboard data and gives a saved list back
 * unchanged, order included.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using PortfolioCommon.Signals;
using Xunit;

namespace PortfolioCommon.Tests
{
    public class SignalListBufferTests
    {
        [Fact]
        public void SavedSignalListComesBackFromTheClipboard()
        {
            Clipboard.SetText("MACD LE");
            // Plain text, even with the same content, is not recognized.
            Assert.False(SignalListBuffer.IsMeInClipboard());

            SignalListBuffer.SaveRawDataToClipboard(new List<string> { "MACD LE", "MACD SE" });

            Assert.True(SignalListBuffer.IsMeInClipboard());
            Assert.Equal(new List<string> { "MACD LE", "MACD SE" }, SignalListBuffer.RestoreRawDataFromClipBoard());
        }
    }
}
