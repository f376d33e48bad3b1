// Stand-in for the PQView4 SDK's data types (PQView.Core.Data): only the members the engines use.

using System;
using System.Collections.Generic;

namespace PQView.Core.Data
{
    public class Site
    {
        public string siteName;
        public string extendedSiteName;
        public double nominalBaseVLL;
    }

    public class SitePropertyValue
    {
        public double? ValueNumber;
        public string ValueText;
    }

    public class EventListFilters
    {
        public int ConnectionID;
        public bool ShowFreqEvents;
        public bool ShowRMSVarEvents;
        public bool ShowTransEvents;
        public int SiteSelector;
        public DateTime StartDate;
        public DateTime FinishDate;
    }

    public class EventInfo
    {
        public int EventID;
        public string EventType;
        public DateTime WhenUTC;
        public DateTime WhenLocal;
    }

    public class EventTrend
    {
        public List<Record> Records = new List<Record>();

        public class Record
        {
            public long ChannelID;
            public double SamplePeriod;
            public RecordSamples Samples;
        }

        public class RecordSamples
        {
            public List<float[]> Timestamps;
            public List<float[]> Values;
        }
    }

    /// <summary>
    /// A channel key holds the phase in its low four bits, the characteristic in the next eight and the quantity above them.
    /// </summary>
    public class Channel
    {
        #region [ Members ]

        private static readonly Dictionary<int, string> QuantityNames = new Dictionary<int, string>()
        {
            [0x1000] = "V",
            [0x2000] = "I",
            [0x3000] = "P",
            [0x4000] = "T",
            [0x5000] = "E",
            [0x65000] = "Status"
        };

        private static readonly string[] PhaseNames = { "", "AN", "BN", "CN", "AB", "BC", "CA", "NG", "RES", "NET", "TOT", "LN AVG", "LL AVG" };

        internal readonly int Key;

        #endregion

        #region [ Constructors ]

        internal Channel(int key)
        {
            Key = key;
        }

        #endregion

        #region [ Methods ]

        public static int Phase(int channelKey) => channelKey & 0x000F;

        public static int Characteristic(int channelKey) => channelKey & 0x0FF0;

        public static int Quantity(int channelKey) => channelKey & ~0x0FFF;

        public static string EventChannelName(int channelKey)
        {
            string quantity = QuantityNames.TryGetValue(Quantity(channelKey), out string name) ? name : "Unknown";
            int phase = Phase(channelKey);
            return phase < PhaseNames.Length ? $"{quantity} {PhaseNames[phase]}".Trim() : quantity;
        }

        #endregion
    }

    public class DataSelector
    {
        public int SiteSelector;
        public Channel[] ChannelSelector;
        public string FormatSelector;
    }

    public class Aggregation
    {
    }

    public class SampleList
    {
        public int Channel;
        public string Format;
        public List<Sample> Samples;
    }

    public class Sample
    {
        public DateTime T;
        public double S;
    }

    public static class PQD
    {
        public enum Format
        {
            Min,
            Max,
            Avg,
            Val
        }

        public static int GetFormatID(string format)
        {
            return (int)Enum.Parse<Format>(format, true);
        }
    }
}
