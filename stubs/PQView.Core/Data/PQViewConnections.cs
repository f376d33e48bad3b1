// Stand-in for the PQView4 SDK's PQViewConnections (PQView.Core.Data): answers every query from the
// stand-in database file (see Database.cs) and logs its connects and queries through PQView.Core.Logger.
// One object may be used by several threads at once.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PQView.Core.Logger;

namespace PQView.Core.Data
{
    public class PQViewConnections
    {
        #region [ Members ]

        private readonly SortedDictionary<int, Database> m_connections = new SortedDictionary<int, Database>();

        #endregion

        #region [ Properties ]

        public IEnumerable<int> ConnectionIDs
        {
            get
            {
                lock (m_connections)
                    return m_connections.Keys.ToArray();
            }
        }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Opens the database that the connection string's Initial Catalog names and returns the lowest connection ID not open.
        /// </summary>
        public int Connect(int connectionType, string connectionName, string connectionString)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            Database database = Database.Load(connectionString);
            int connectionID = 0;

            lock (m_connections)
            {
                while (m_connections.ContainsKey(connectionID))
                    connectionID++;

                m_connections.Add(connectionID, database);
            }

            Log.Write(LogLevel.Info, stopwatch.Elapsed, connectionName, $"Opened connection {connectionID} to a database of {database.Sites.Count} sites.");
            return connectionID;
        }

        public void CloseConnection(int connectionID)
        {
            lock (m_connections)
                m_connections.Remove(connectionID);

            Log.Write(LogLevel.Info, TimeSpan.Zero, nameof(CloseConnection), $"Closed connection {connectionID}.");
        }

        public void GetSites(KeyValuePair<int, object>[] siteIDs, ref Site[] sites, object sortOrder = null, object filter = null, bool refresh = false)
        {
            sites = Query(nameof(GetSites), () => siteIDs
                .Select(pair => FindSite(pair.Key, pair.Value))
                .Where(site => (object)site != null)
                .ToArray<Site>());
        }

        public void GetSitePropertyValues(KeyValuePair<int, object>[] siteIDs, KeyValuePair<int, object>[] propertyNames, ref SitePropertyValue[] sitePropertyValues)
        {
            sitePropertyValues = Query(nameof(GetSitePropertyValues), () => siteIDs
                .Zip(propertyNames, (site, name) => FindSite(site.Key, site.Value)?.Properties.GetValueOrDefault((string)name.Value))
                .Where(value => (object)value != null)
                .ToArray());
        }

        public string GetSiteName(int connectionID, int siteID, bool refresh)
        {
            return Query(nameof(GetSiteName), () => FindSite(connectionID, siteID)?.siteName);
        }

        public void GetEventList(List<EventListFilters> filters, ref List<EventInfo> eventList, bool refresh = false)
        {
            eventList = Query(nameof(GetEventList), () => filters
                .SelectMany(filter => (FindSite(filter.ConnectionID, filter.SiteSelector)?.Events ?? new List<EventData>())
                    .Where(eventData => eventData.WhenUTC >= filter.StartDate && eventData.WhenUTC <= filter.FinishDate)
                    .Where(eventData => IsShown(filter, eventData.Category)))
                .OrderBy(eventData => eventData.WhenUTC)
                .ToList<EventInfo>());
        }

        public void GetEventTrend(EventInfo eventInfo, ref EventTrend eventTrend)
        {
            eventTrend = Query(nameof(GetEventTrend), () => new EventTrend() { Records = ((EventData)eventInfo).Records.ToList() });
        }

        public void GetChannels(object channelFilter, int siteID, ref Channel[] channels, int[] connectionIDs = null, bool refresh = false)
        {
            int connectionID = connectionIDs?.FirstOrDefault() ?? ConnectionIDs.FirstOrDefault();

            channels = Query(nameof(GetChannels), () => (FindSite(connectionID, siteID)?.Channels.Keys ?? Enumerable.Empty<int>())
                .OrderBy(key => key)
                .Select(key => new Channel(key))
                .ToArray());
        }

        /// <summary>
        /// One sample list for each channel and each format of each selector, with the samples from start up to end.
        /// </summary>
        public void GetSteadyStateSamples(DateTime startTime, DateTime endTime, DataSelector[] dataSelectors, ref List<SampleList> sampleLists, Aggregation aggregation, bool refresh = false)
        {
            int connectionID = ConnectionIDs.FirstOrDefault();

            sampleLists = Query(nameof(GetSteadyStateSamples), () => dataSelectors
                .SelectMany(selector =>
                {
                    List<SampleData> siteSamples = FindSite(connectionID, selector.SiteSelector)?.Samples ?? new List<SampleData>();
                    string[] formats = selector.FormatSelector.Split(',').Select(format => format.Trim()).ToArray();

                    return (selector.ChannelSelector ?? new Channel[0]).SelectMany(channel => formats.Select(format => new SampleList()
                    {
                        Channel = channel.Key,
                        Format = format,
                        Samples = siteSamples
                            .Where(sample => sample.Channel == channel.Key && string.Equals(sample.Format, format, StringComparison.OrdinalIgnoreCase))
                            .Where(sample => sample.T >= startTime && sample.T < endTime)
                            .OrderBy(sample => sample.T)
                            .ToList<Sample>()
                    }));
                })
                .ToList());
        }

        public string GetChannelName(int channelKey)
        {
            return Query(nameof(GetChannelName), () => GetDatabase(ConnectionIDs.FirstOrDefault())?.Sites
                .Select(site => site.Channels.GetValueOrDefault(channelKey))
                .FirstOrDefault(name => (object)name != null) ?? Channel.EventChannelName(channelKey));
        }

        private Database GetDatabase(int connectionID)
        {
            lock (m_connections)
                return m_connections.GetValueOrDefault(connectionID);
        }

        private SiteData FindSite(int connectionID, object siteID)
        {
            return GetDatabase(connectionID)?.FindSite(Convert.ToInt32(siteID));
        }

        private static bool IsShown(EventListFilters filter, string category)
        {
            switch (category)
            {
                case "Freq":
                    return filter.ShowFreqEvents;

                case "RMSVar":
                    return filter.ShowRMSVarEvents;

                case "Trans":
                    return filter.ShowTransEvents;

                default:
                    return false;
            }
        }

        private static T Query<T>(string context, Func<T> query)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            T result = query();
            Log.Write(LogLevel.Debug, stopwatch.Elapsed, context, $"Query finished in {stopwatch.Elapsed.TotalMilliseconds:0.###} ms.");
            return result;
        }

        #endregion
    }
}
