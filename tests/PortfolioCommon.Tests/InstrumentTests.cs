using System.Globalization;
using System.Linq;
using PMAdapterInterface.portfolio;
using PowerLanguage;
using Xunit;

#pragma warning disable 618 // SymbolInfo is kept for compatibility and marked obsolete

namespace PortfolioCommon.Tests
{
    public class InstrumentTests
    {
        static readonly string Sep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

        // A scanner row as another program writes it: quoted fields, no separator after the last.
        static readonly string[] Fields = { "0", "AAPL", "Apple", "IQFeed", "5", "2", "0", "0", "RTH", "0", "0", "100",
            "275", "45000", "NASDAQ", "0", "1", "1", "1", "1", "Info", "Params" };

        static string Row(params string[] fields)
        {
            return string.Join(Sep, fields.Select(f => "\"" + f + "\""));
        }

        [Fact]
        public void ScannerRowAndSymbolInfoGiveTheInstrumentBack()
        {
            var ins = new Instrument("ESZ5", "CQG")
            {
                Description = "E-mini", Exchange = "CME", Category = (ESymbolCategory)2,
                Resolution = new Resolution(EResolution.E_MINUTE, 5), QuoteField = (RequestQuoteField)1,
                SessionName = "RTH", BVO = (BuildVolumeOn)1, BuildDayFromMinutes = true, BreakOnSession = true,
                ChartType = (int)ChartType.PLUGIN, PluginInfo = "Heikin Ashi", PluginParams = "3"
            };

            Instrument row = Instrument.ParseScannerRow(ins.AsScannerRow()).Value;
            Instrument info = new Instrument(ins.AsSymbolInfo) { Description = ins.Description };

            Assert.Equal(ins, row);
            Assert.Equal("Heikin Ashi", row.PluginInfo);
            Assert.Equal(ins, info);
            Assert.Equal(new[] { "Heikin Ashi", "3" }, new[] { info.PluginInfo, info.PluginParams });
        }

        [Fact]
        public void ScannerRowNeedsFifteenFieldsAndReadsTrailingOnesOnlyWhenThere()
        {
            Assert.Null(Instrument.ParseScannerRow(Row(Fields.Take(14).ToArray())));

            Instrument full = Instrument.ParseScannerRow(Row(Fields)).Value;
            Assert.Equal(new object[] { "AAPL", "IQFeed", "NASDAQ", 1, true, "Info", "Params" },
                new object[] { full.Name, full.DataFeed, full.Exchange, full.ChartType, full.BreakOnSession, full.PluginInfo, full.PluginParams });

            Instrument shortRow = Instrument.ParseScannerRow(Row(Fields.Take(17).ToArray())).Value;
            Assert.Equal(new Resolution(EResolution.E_MINUTE, 5), shortRow.Resolution);
            Assert.Equal(new object[] { 0, false, null }, new object[] { shortRow.ChartType, shortRow.BuildDayFromMinutes, shortRow.PluginInfo });

            // An unquoted first column is cut off and the others are read one place earlier.
            Instrument unquoted = Instrument.ParseScannerRow("0" + Sep + Row(Fields.Skip(1).Take(15).ToArray())).Value;
            Assert.Equal(new[] { "AAPL", "IQFeed", "RTH", "NASDAQ" },
                new[] { unquoted.Name, unquoted.DataFeed, unquoted.SessionName, unquoted.Exchange });
        }

        [Theory]
        [InlineData(0, "Asia", "", "")]
        [InlineData(1, "Asia", "24 Hour", "")]
        [InlineData(100, "Asia", "Asia", "Asia")]
        public void SessionTypeGivesSessionNameAndBack(int type, string name, string session, string nameBack)
        {
            var ins = new Instrument(new SymbolInfo("ES", "CQG", "CME", 2, new SymbolInfo.Resolution(2, 5), 1, type, name));

            Assert.Equal(session, ins.SessionName);
            Assert.Equal(type, ins.AsSymbolInfo.SessionType_);
            Assert.Equal(nameBack, ins.AsSymbolInfo.SessionName_);
        }

        [Theory]
        [InlineData("Free Quotes", EResolution.E_MINUTE, 5, ChartType.BAR, EResolution.E_DAY, 1, false)]
        [InlineData("Free Quotes", EResolution.E_WEEK, 2, ChartType.BAR, EResolution.E_WEEK, 2, true)]
        [InlineData("CQG", EResolution.E_RENKO, 3, ChartType.PLUGIN, EResolution.E_MINUTE, 3, false)]
        [InlineData("CQG", EResolution.E_RANGE, 3, ChartType.PLUGIN, EResolution.E_RANGE, 3, true)]
        [InlineData("CQG", EResolution.E_KAGI, 3, ChartType.BAR, EResolution.E_KAGI, 3, true)]
        [InlineData("", EResolution.E_KAGI, 3, ChartType.PLUGIN, EResolution.E_KAGI, 3, true)]
        public void ResolutionIsCheckedAgainstFeedAndChartType(string feed, EResolution type, int size, ChartType chart,
            EResolution newType, int newSize, bool ok)
        {
            var ins = new Instrument("ES", feed) { Resolution = new Resolution(type, (uint)size), ChartType = (int)chart };

            Assert.Equal(ok, ins.check_resolutuion());
            Assert.Equal(new Resolution(newType, (uint)newSize), ins.Resolution);
        }
    }
}
