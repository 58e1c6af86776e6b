// Stand-in for the trading platform's SDK (PowerLanguage), which is part of the host program and
// can't be had here: only the enums, structs and strings that this library uses, written for this
// project from its callers. The enum values are this stand-in's own.
using System;

namespace PowerLanguage
{
    public enum ESymbolCategory
    {
        unknow
    }

    public enum EResolution
    {
        E_TICK,
        E_SECOND,
        E_MINUTE,
        E_HOUR,
        E_DAY,
        E_WEEK,
        E_MONTH,
        E_RANGE,
        E_KAGI,
        E_LINEBREAK,
        E_RENKO,
        E_POINTANDFIGURE,
        E_STUDY,
        Minute = E_MINUTE
    }

    [Serializable]
    public struct Resolution
    {
        public Resolution(EResolution _type, uint _size)
            : this()
        {
            Type = _type;
            Size = _size;
        }

        public EResolution Type { get; private set; }

        public uint Size { get; private set; }
    }

    public enum RequestQuoteField
    {
        Market
    }

    public enum RequestTimeZone
    {
        MarketTime
    }

    public enum OptionType
    {
        unknow
    }

    public enum BuildVolumeOn
    {
        unknow
    }

    public enum ChartType
    {
        BAR,
        PLUGIN
    }

    [Serializable]
    public struct Pair<T>
    {
        public Pair(T _first, T _second)
            : this()
        {
            First = _first;
            Second = _second;
        }

        public T First { get; private set; }

        public T Second { get; private set; }
    }

    public class Pair<T1, T2>
    {
        public Pair(T1 _first, T2 _second)
        {
            First = _first;
            Second = _second;
        }

        public T1 First { get; private set; }

        public T2 Second { get; private set; }
    }

    /// <summary>
    /// The platform's default grid colours, as hex strings.
    /// </summary>
    public static class ResourcesPublic
    {
        public const string DefaultGridBackground = "#FFFFFF";
        public const string DefaultGridForeground = "#000000";
        public const string DefaultGridFlatBackground = "#FFFFFF";
        public const string DefaultGridFlatForeground = "#000000";
        public const string DefaultGridLongBackground = "#1E90FF";
        public const string DefaultGridLongForeground = "#000000";
        public const string DefaultGridNegativeBackground = "#EF4341";
        public const string DefaultGridNegativeForeground = "#000000";
        public const string DefaultGridPositiveBackground = "#3C9E3C";
        public const string DefaultGridPositiveForeground = "#000000";
        public const string DefaultGridShortBackground = "#FF0000";
        public const string DefaultGridShortForeground = "#000000";
    }
}
