// The stand-in PQView database: the file <Initial Catalog>.json in the working directory, read whole on connect.
// It holds the sites, each with its property values, channels (key: name), events (with their waveform
// records) and steady-state samples:
// { "Sites": [ { "ID": 5304, "siteName": "...", "extendedSiteName": "...", "nominalBaseVLL": 13800,
//     "Properties": { "Latitude": { "ValueNumber": 35.1 }, "Vendor": { "ValueText": "..." } },
//     "Channels": { "4113": "V AN" },
//     "Events": [ { "EventID": 1, "EventType": "Sag", "Category": "RMSVar" (or "Freq", "Trans"),
//         "WhenUTC": "...", "WhenLocal": "...",
//         "Records": [ { "ChannelID": 4113, "SamplePeriod": 0.00026,
//             "Samples": { "Timestamps": [[0.0, 0.00026]] or null, "Values": [[1.0, "NaN"]] } } ] } ],
//     "Samples": [ { "Channel": 4161, "Format": "Avg", "T": "...", "S": 120.1 } ] } ] }

using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

#pragma warning disable CS0649 // the fields below are set by the JSON reader

namespace PQView.Core.Data
{
    internal class Database
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions()
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        public List<SiteData> Sites = new List<SiteData>();

        public SiteData FindSite(int siteID)
        {
            return Sites.FirstOrDefault(site => site.ID == siteID);
        }

        public static Database Load(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder() { ConnectionString = connectionString };
            string path = Path.Combine(Directory.GetCurrentDirectory(), $"{builder["Initial Catalog"]}.json");
            return JsonSerializer.Deserialize<Database>(File.ReadAllText(path), Options);
        }
    }

    internal class SiteData : Site
    {
        public int ID;
        public Dictionary<string, SitePropertyValue> Properties = new Dictionary<string, SitePropertyValue>();
        public Dictionary<int, string> Channels = new Dictionary<int, string>();
        public List<EventData> Events = new List<EventData>();
        public List<SampleData> Samples = new List<SampleData>();
    }

    internal class EventData : EventInfo
    {
        public string Category;
        public List<EventTrend.Record> Records = new List<EventTrend.Record>();
    }

    internal class SampleData : Sample
    {
        public int Channel;
        public string Format;
    }
}
