/*
 * Describes one chart instrument as a serializable value type and converts it to and from two
 * other shapes: a SymbolInfo record, and a scanner row of quoted values joined by the list
 * separator. The SymbolInfo constructor and AsSymbolInfo map session names to numeric session
 * types in opposite directions, so a round trip keeps the session. AsScannerRow and
 * ParseScannerRow share the ScannerFld column order. Both take the separator from the current
 * culture, so a row must be read under the same list separator it was written with.
 * check_resolutuion and check_chart_type adjust Resolution in place and report whether it had to
 * change.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace PMAdapterInterface.portfolio
{
    /// <summary>
    /// Being a struct, every assignment, list read or property get yields a copy, so the in-place
    /// checks below only affect the variable they are called on. Equality covers every property
    /// except PluginInfo and PluginParams, and GetHashCode uses the same set.
    /// </summary>
    [Serializable]
    public struct Instrument : IEquatable<Instrument>
    {
        /// <summary>
        /// Sets only the name and feed; every other property keeps its default, so Empty is false
        /// only when both strings are non-empty.
        /// </summary>
        public Instrument(string name, string dataFeed)
            : this()
        {
            Name = name;
            DataFeed = dataFeed;
        }
        /// <summary>
        /// True when either Name or DataFeed is null or empty; e.g. Instrument("ES") has DataFeed
        /// "" and is Empty. No other property is consulted.
        /// </summary>
        public bool Empty
        {
            get
            {
                return (String.IsNullOrEmpty(Name) || String.IsNullOrEmpty(DataFeed));
            }
        }
        /// <summary>
        /// Copies a SymbolInfo field by field, casting its integer codes to the PowerLanguage
        /// enums. Root, Description, Expiration, TimeZone, StrikePrice, OptionType, Margin,
        /// PriceScale, BigPointValue and MinMove are not set here and stay at their defaults.
        /// </summary>
        public Instrument(SymbolInfo _si)
            : this()
        {
            Name = _si.Name_;
            DataFeed = _si.DataFeed_;
            Exchange = _si.Exchange_;
            Category = (PowerLanguage.ESymbolCategory)(_si.Category_);
            Resolution = new PowerLanguage.Resolution((PowerLanguage.EResolution)(_si.Resolution_.Type_), (uint)(_si.Resolution_.Size_));
            QuoteField = (PowerLanguage.RequestQuoteField)(_si.FieldType_);
            
            // Session type 0 maps to an empty name and 1 to the fixed name "24 Hour"; any other
            // code takes the record's own session name. AsSymbolInfo reverses this mapping.
            switch (_si.SessionType_)
            {
                case 0:         // default
                        SessionName = "";
                        break;
                        
                case 1:         // 24 hours
                        SessionName = "24 Hour";
                        break;
                        
                default:        // from name
                        SessionName = _si.SessionName_;
                        break;
            }
            BVO = (PowerLanguage.BuildVolumeOn)_si.VolumeType_;
            BuildDayFromMinutes = _si.BuildDayFromMinutes_;
            BreakOnSession = _si.BreakOnSession_;
            ChartType = _si.ChartType_;
            PluginInfo = _si.PluginInfo_;
            PluginParams = _si.PluginParams_;
        }
        //
        public SymbolInfo AsSymbolInfo
        {
            // Reverses the constructor's session mapping: an empty name gives type 0 with an empty
            // name, "24 Hour" gives type 1, and any other name gives type 100 with the name passed
            // along, e.g. "Regular" becomes (100, "Regular"). Root, Description, Expiration,
            // TimeZone, the price fields and OptionType are not passed to SymbolInfo.
            get
            {
                int _session_type = 0;      // default
                string _session_name = "";
                
                if (!String.IsNullOrEmpty(SessionName))
                {
                    if ("24 Hour" == SessionName)
                    {                       // 24 hours
                        _session_type = 1;
                    }
                    else
                    {   _session_type = 100;    // from name
                        _session_name = SessionName;
                    }
                }

                return new SymbolInfo(
                    Name, DataFeed, Exchange, (int)Category
                    , new SymbolInfo.Resolution((Int32)Resolution.Type, (Int32)Resolution.Size)
                    , (int)QuoteField, _session_type, _session_name, (int)BVO
                    , BuildDayFromMinutes, BreakOnSession, ChartType, PluginInfo, PluginParams
                    );
            }
        }
        /// <summary>
        /// Sets every property from its argument; unlike the SymbolInfo path, this also fills the
        /// descriptive, expiration, time zone and pricing fields.
        /// </summary>
        public Instrument(string name, string dataFeed,
                string exchange,
                PowerLanguage.ESymbolCategory category,
                PowerLanguage.Resolution resolution,
                string root,
                string description,
                DateTime expiration,
                PowerLanguage.RequestTimeZone timeZone,
                PowerLanguage.RequestQuoteField quoteField,
                string sessionName,
                double strikePrice,
                PowerLanguage.OptionType optionType,
                PowerLanguage.BuildVolumeOn bvo,
                double margin,
                double priceScale,
                double bigPointValue,
                double minMove,
                bool buildDayFromMinutes,
                bool breakOnSession,
                int chartType,
                string pluginInfo,
                string pluginParams
            )
            : this()
        {
            Name = name;
            DataFeed = dataFeed;
            Exchange = exchange;
            Category = category;
            Resolution = resolution;
            Root = root;
            Description = description;
            Expiration = expiration;
            TimeZone = timeZone;
            QuoteField = quoteField;
            SessionName = sessionName;
            StrikePrice = strikePrice;
            OptionType = optionType;
            BVO = bvo;
            Margin = margin;
            PriceScale = priceScale;
            BigPointValue = bigPointValue;
            MinMove = minMove;
            BuildDayFromMinutes = buildDayFromMinutes;
            BreakOnSession = breakOnSession;
            ChartType = chartType;
            PluginInfo = pluginInfo;
            PluginParams = pluginParams;
        }
        /// <summary>
        /// Leaves DataFeed as an empty string, so the result is always Empty.
        /// </summary>
        public Instrument(string name)
            : this(name, "")
        {
        }

        #region IEquatable<Instrument> Members

        /// <summary>
        /// Compares field by field, using ordinal string equality and each field's own Equals.
        /// PluginInfo and PluginParams are not part of the comparison, so two instruments that
        /// differ only there are equal.
        /// </summary>
        public bool Equals(Instrument other)
        {
            return
                String.Equals(Name, other.Name)
                && String.Equals(DataFeed, other.DataFeed)
                && String.Equals(Exchange, other.Exchange)
                && Category.Equals(other.Category)
                && Resolution.Equals(other.Resolution)
                && String.Equals(Root, other.Root)
                && String.Equals(Description, other.Description)
                && Expiration.Equals(other.Expiration)
                && TimeZone.Equals(other.TimeZone)
                && QuoteField.Equals(other.QuoteField)
                && String.Equals(SessionName, other.SessionName)
                && StrikePrice.Equals(other.StrikePrice)
                && OptionType.Equals(other.OptionType)
                && BVO.Equals(other.BVO)
                && Margin.Equals(other.Margin)
                && PriceScale.Equals(other.PriceScale)
                && BigPointValue.Equals(other.BigPointValue)
                && MinMove.Equals(other.MinMove)
                && BuildDayFromMinutes.Equals(other.BuildDayFromMinutes)
                && BreakOnSession.Equals(other.BreakOnSession)
                && ChartType.Equals(other.ChartType);
        }

        #endregion

        /// <summary>
        /// Returns false for null and for any object that is not a boxed Instrument, then defers to
        /// the typed Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (Object.ReferenceEquals(null, obj)) return false;
            return obj is Instrument && Equals((Instrument)obj);
        }

        /// <summary>
        /// Folds the same fields as Equals. The running value is multiplied by 397 before each
        /// field's hash is XOR-ed in, and null strings contribute 0, so equal instruments always
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int result = (Name != null ? Name.GetHashCode() : 0);
            result = (result * 397) ^ (DataFeed != null ? DataFeed.GetHashCode() : 0);
            result = (result * 397) ^ (Exchange != null ? Exchange.GetHashCode() : 0);
            result = (result * 397) ^ Category.GetHashCode();
            result = (result * 397) ^ Resolution.GetHashCode();
            result = (result * 397) ^ (Root != null ? Root.GetHashCode() : 0);
            result = (result * 397) ^ (Description != null ? Description.GetHashCode() : 0);
            result = (result * 397) ^ Expiration.GetHashCode();
            result = (result * 397) ^ TimeZone.GetHashCode();
            result = (result * 397) ^ QuoteField.GetHashCode();
            result = (result * 397) ^ (SessionName != null ? SessionName.GetHashCode() : 0);
            result = (result * 397) ^ StrikePrice.GetHashCode();
            result = (result * 397) ^ OptionType.GetHashCode();
            result = (result * 397) ^ BVO.GetHashCode();
            result = (result * 397) ^ Margin.GetHashCode();
            result = (result * 397) ^ PriceScale.GetHashCode();
            result = (result * 397) ^ BigPointValue.GetHashCode();
            result = (result * 397) ^ MinMove.GetHashCode();
            result = (result * 397) ^ BuildDayFromMinutes.GetHashCode();
            result = (result * 397) ^ BreakOnSession.GetHashCode();
            result = (result * 397) ^ ChartType.GetHashCode();
            return result;
        }

        /// <summary>
        /// Value equality, not identity, since the operands are copies of the struct.
        /// </summary>
        public static bool operator ==(Instrument left, Instrument right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Instrument left, Instrument right)
        {
            return !left.Equals(right);
        }
        
        /// <summary>
        /// Treats second, minute, range, Kagi, line-break, Renko, point-and-figure and study
        /// resolutions as intraday; every other type, such as daily, returns false.
        /// </summary>
        public static bool IsIntradayResolutuin(PowerLanguage.EResolution _type)
        {
            switch (_type)
            {
                case PowerLanguage.EResolution.E_SECOND:
                case PowerLanguage.EResolution.E_MINUTE:
                case PowerLanguage.EResolution.E_RANGE:
                case PowerLanguage.EResolution.E_KAGI:
                case PowerLanguage.EResolution.E_LINEBREAK:
                case PowerLanguage.EResolution.E_RENKO:
                case PowerLanguage.EResolution.E_POINTANDFIGURE:
                case PowerLanguage.EResolution.E_STUDY:
                        return true;
            }
            return false;
        }
        
        /// <summary>
        /// Only the plugin chart type is checked. There, a Kagi, line-break, Renko or
        /// point-and-figure resolution is replaced by a minute resolution of the same size and
        /// false is returned, e.g. Renko size 10 becomes 10 Minute. Bar and any other chart type
        /// leave Resolution unchanged and return true.
        /// </summary>
        public bool check_chart_type()
        {
            bool _res_ok = true;
            
            // The default label sits before PLUGIN, but the order of case labels has no effect in
            // C#, so it only catches values other than BAR and PLUGIN.
            switch ((PowerLanguage.ChartType)ChartType)
            {
                case PowerLanguage.ChartType.BAR:
                        break;
                        
                default:
                        break;
                        
                case PowerLanguage.ChartType.PLUGIN:
                        switch (Resolution.Type)
                        {
                            case PowerLanguage.EResolution.E_KAGI:
                            case PowerLanguage.EResolution.E_LINEBREAK:
                            case PowerLanguage.EResolution.E_RENKO:
                            case PowerLanguage.EResolution.E_POINTANDFIGURE:
                                Resolution = 
                                        new PowerLanguage.Resolution(PowerLanguage.EResolution.E_MINUTE, Resolution.Size);
                                _res_ok = false;
                                break;
                        }
                        break;
            }
            
            return _res_ok;
        }
        
        /// <summary>
        /// An empty DataFeed short-circuits to true without running the chart type check.
        /// </summary>
        public bool check_resolutuion()
        {
            bool _res_ok = true;
            
            if (String.IsNullOrEmpty(DataFeed))
            {   return true;
            }
            
            // For the literal feed name "Free Quotes", any intraday resolution is replaced by 1
            // Day and the result becomes false; e.g. 5 Minute becomes 1 Day.
            if (DataFeed.Equals("Free Quotes"))
            {   if (IsIntradayResolutuin(Resolution.Type))
                {
                    Resolution = new PowerLanguage.Resolution(PowerLanguage.EResolution.E_DAY, 1);
                    _res_ok = false;
                }
            }

            // Runs after the feed check, so it sees the possibly replaced resolution; either
            // adjustment alone makes the method return false.
            if (!check_chart_type())
            {   _res_ok = false;
            }
            
            return _res_ok;
        }

        #region Properties
        public string Name { get; set; }

        public string DataFeed { get; set; }

        public string Exchange { get; set; }

        public PowerLanguage.ESymbolCategory Category { get; set; }

        public PowerLanguage.Resolution Resolution { get; set; }

        public string Root { get; set; }

        public string Description { get; set; }

        public DateTime Expiration { get; set; }

        public PowerLanguage.RequestTimeZone TimeZone { get; set; }

        public PowerLanguage.RequestQuoteField QuoteField { get; set; }

        /// <summary>
        /// Empty means the default session; the fixed text "24 Hour" is the round-trip marker for
        /// session type 1.
        /// </summary>
        public string SessionName { get; set; }

        public double StrikePrice { get; set; }

        public PowerLanguage.OptionType OptionType { get; set; }

        public PowerLanguage.BuildVolumeOn BVO { get; set; }

        public double Margin { get; set; }

        public double PriceScale { get; set; }

        public double BigPointValue { get; set; }

        public double MinMove { get; set; }

        public bool BuildDayFromMinutes { get; set; }

        public bool BreakOnSession { get; set; }

        /// <summary>
        /// Stored as an int; check_chart_type casts it to PowerLanguage.ChartType.
        /// </summary>
        public int ChartType { get; set; }

        public string PluginInfo { get; set; }

        public string PluginParams { get; set; }
        #endregion

        /// <summary>
        /// Writes all 22 columns in ScannerFld order. Each value is wrapped in double quotes and
        /// followed by the culture's list separator, so the row ends with a separator, e.g.
        /// "0";"ES";...;. The active cell, session number, time zone, bars-back, back type and
        /// last-data columns get fixed values here rather than instrument data.
        /// </summary>
        public string AsScannerRow()
        {
            string[] _row_items = new string [(int)ScannerFld.Size];
            
            _row_items[(int)ScannerFld.iActiveCell] = makeScannerRowFld("0");
            _row_items[(int)ScannerFld.sSybolName] = makeScannerRowFld(Name);
            _row_items[(int)ScannerFld.sDescription] = makeScannerRowFld(Description);
            _row_items[(int)ScannerFld.sDataFeed] = makeScannerRowFld(DataFeed);
            _row_items[(int)ScannerFld.lRes] = makeScannerRowFld((int)Resolution.Size);
            _row_items[(int)ScannerFld.lResType] = makeScannerRowFld((int)Resolution.Type);
            _row_items[(int)ScannerFld.lField] = makeScannerRowFld((int)QuoteField);
            _row_items[(int)ScannerFld.lSession] = makeScannerRowFld(0);
            // An empty session name is written as Default, and ParseScannerRow reads that text
            // back into SessionName as it stands.
            _row_items[(int)ScannerFld.sSession] = makeScannerRowFld(String.IsNullOrEmpty(SessionName) ? "Default" : SessionName);
            _row_items[(int)ScannerFld.lVolume] = makeScannerRowFld((int)BVO);
            _row_items[(int)ScannerFld.lTimeZone] = makeScannerRowFld(0);
            _row_items[(int)ScannerFld.lBarsBack] = makeScannerRowFld(100);
            _row_items[(int)ScannerFld.lBackType] = makeScannerRowFld(275);
            // The finish date is today's OLE Automation date truncated to whole days.
            _row_items[(int)ScannerFld.lFinishDate] = makeScannerRowFld((int)DateTime.Now.ToOADate());
            _row_items[(int)ScannerFld.sExchange] = makeScannerRowFld(Exchange);
            _row_items[(int)ScannerFld.lCategory] = makeScannerRowFld((int)Category);
            _row_items[(int)ScannerFld.bLastData] = makeScannerRowFld(1);
            // Booleans are written as a quoted 1 or 0.
            _row_items[(int)ScannerFld.bBuildFromMinute] = makeScannerRowFld(BuildDayFromMinutes);
            _row_items[(int)ScannerFld.bBreakOnSession] = makeScannerRowFld(BreakOnSession);
            _row_items[(int)ScannerFld.lChartType] = makeScannerRowFld(ChartType);
            _row_items[(int)ScannerFld.sChartTypePluginInfo] = makeScannerRowFld(PluginInfo);
            _row_items[(int)ScannerFld.sChartTypePluginParams] = makeScannerRowFld(PluginParams);
            
            string _separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            string record = "";
            for (int _row_item = 0; _row_item < (int)ScannerFld.Size; _row_item ++)
            {   record += _row_items[_row_item] + _separator;
            }

            return record;
        }
        
        /// <summary>
        /// Trims surrounding whitespace first, then any leading or trailing double quotes left over
        /// from splitting on quote-separator-quote; inner quotes are kept.
        /// </summary>
        private static string parseStringValue(string str)
        {
            string res = str;
            res = res.Trim();
            res = res.Trim(new char[] { '\"' });
            return res;
        }
        
        private static string makeScannerRowFld(bool val)
        {
            int _val = val ? 1 : 0;
            return makeScannerRowFld(_val);
        }
        
        private static string makeScannerRowFld(int val)
        {
            return "\"" + val.ToString() + '\"';
        }
        
        private static string makeScannerRowFld(string val)
        {
            return "\"" + val + '\"';
        }
        
        /// <summary>
        /// Column positions of a scanner row. Each member's value is its zero-based index, from 0
        /// for the active cell to 21 for plugin parameters, and Size equals the column count, 22.
        /// </summary>
        private enum ScannerFld : int
        {   iActiveCell,
            sSybolName,
            sDescription,
            sDataFeed,
            lRes,
            lResType,
            lField,
            lSession,
            sSession,       // name of session if session_type == 100
            lVolume,
            lTimeZone,
            lBarsBack,
            lBackType,
            lFinishDate,
            sExchange,
            lCategory,
            bLastData,
            bBuildFromMinute,
            bBreakOnSession,
            lChartType,
            sChartTypePluginInfo,
            sChartTypePluginParams,
            
            Size        // last element
        }
        
        /// <summary>
        /// Returns null when the row ends before the category column (16 fields, 15 when a leading
        /// part was cut off). A non-numeric value in a numeric
        /// column makes Int32.Parse or uint.Parse throw. Optional trailing columns are read only
        /// when present.
        /// </summary>
        public static Instrument? ParseScannerRow(string row)
        {
            // Splitting on quote, separator, quote keeps a bare separator inside a quoted value
            // intact. It leaves a stray quote on the first and last pieces, which parseStringValue
            // strips.
            string[] separator = new string[] {"\"" + 
                          System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator +
                        "\"" };

            // If the row has text before its first quote, that unquoted leading part is dropped
            // and every column index shifts down by one; e.g. a row starting 0;"ES" keeps ES at
            // index 0 instead of 1. A row with no quote at all splits into one piece and returns
            // null.
            int _first_quote_pos = row.IndexOf('\"');
            int _quote_compensator = 0;
            
            if (_first_quote_pos > 0)
            {   _quote_compensator = 1;
                row = row.Substring(_first_quote_pos);
            }
            
            // Starts from default values, so columns not read below, such as time zone and
            // expiration, keep their defaults.
            Instrument _instrument = new Instrument();
            string[] fields = row.Split(separator, StringSplitOptions.None);

            if (fields.Length <= (int)ScannerFld.lCategory - _quote_compensator)
            {
                return null;
            }
            
            _instrument.DataFeed = parseStringValue(fields[(int)ScannerFld.sDataFeed - _quote_compensator]);
            _instrument.Name = parseStringValue(fields[(int)ScannerFld.sSybolName - _quote_compensator]);
            _instrument.Description =
                parseStringValue(fields[(int)ScannerFld.sDescription - _quote_compensator]);
            _instrument.Exchange = parseStringValue(fields[(int)ScannerFld.sExchange - _quote_compensator]);
            // Category is the last mandatory column, and the length check above guarantees that it
            // exists.
            _instrument.Category = (PowerLanguage.ESymbolCategory)(Int32.Parse(parseStringValue(fields[(int)ScannerFld.lCategory - _quote_compensator])));
            _instrument.ChartType = 0;
            
            // The size is parsed as uint, so a negative number throws OverflowException.
            uint _resolution_size = uint.Parse(parseStringValue(fields[(int)ScannerFld.lRes - _quote_compensator]));
            int _resolution_type = Int32.Parse(parseStringValue(fields[(int)ScannerFld.lResType - _quote_compensator]));
            _instrument.Resolution
                = new PowerLanguage.Resolution((PowerLanguage.EResolution)_resolution_type, _resolution_size);
            
            _instrument.QuoteField
                = (PowerLanguage.RequestQuoteField)(Int32.Parse(parseStringValue(fields[(int)ScannerFld.lField - _quote_compensator])));
            _instrument.SessionName = parseStringValue(fields[(int)ScannerFld.sSession - _quote_compensator]);
            _instrument.BVO = (PowerLanguage.BuildVolumeOn)(Int32.Parse(parseStringValue(fields[(int)ScannerFld.lVolume - _quote_compensator])));
            
            // Each optional column is read only when the split produced enough pieces for its
            // index, so shorter rows still parse. E.g. 19 pieces without the shift read up to
            // index 18, break-on-session, and leave ChartType 0 and the plugin strings null.
            if(fields.Length > (int)ScannerFld.bBuildFromMinute - _quote_compensator)
            {
                _instrument.BuildDayFromMinutes = Int32.Parse(parseStringValue(fields[(int)ScannerFld.bBuildFromMinute - _quote_compensator])) != 0;
            }
            if(fields.Length > (int)ScannerFld.bBreakOnSession - _quote_compensator)
            {
                _instrument.BreakOnSession = Int32.Parse(parseStringValue(fields[(int)ScannerFld.bBreakOnSession - _quote_compensator])) != 0;
            }
            if (fields.Length > (int)ScannerFld.lChartType - _quote_compensator)
            {
                _instrument.ChartType = Int32.Parse(parseStringValue(fields[(int)ScannerFld.lChartType - _quote_compensator]));
            }
            if (fields.Length > (int)ScannerFld.sChartTypePluginInfo - _quote_compensator)
            {
                _instrument.PluginInfo = parseStringValue(fields[(int)ScannerFld.sChartTypePluginInfo - _quote_compensator]);
            }
            if (fields.Length > (int)ScannerFld.sChartTypePluginParams - _quote_compensator)
            {
                _instrument.PluginParams = parseStringValue(fields[(int)ScannerFld.sChartTypePluginParams - _quote_compensator]);
            }
            
            return _instrument;
        }
    }
}
