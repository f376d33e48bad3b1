/*
 * Polls a PQView database on two self-rescheduling timers, turns event waveforms and daily trend
 * data into PQDIF files built in memory, and pushes them to openXDA through its web API. Start
 * checks the license, creates one connection object per timer and starts both timers. Each cycle
 * reloads xda-pqvdl-config.xml, connects, walks the configured sites and then closes the
 * connection. For each site GetOrUploadMeter ensures openXDA has a meter and its asset records;
 * the event path then writes one file per event and the trend path one file per UTC day, both
 * building channels through GetChannel. Files are matched in openXDA by a virtual path under
 * \pqview4 plus a CRC-32 hash of that path, and every upload ends with a request for openXDA to
 * process the file group.
 */
using GSF;
using GSF.IO;
using GSF.IO.Checksums;
using GSF.PQDIF.Logical;
using GSF.PQDIF.Physical;
using GSF.Security.Model;
using log4net;
using Newtonsoft.Json.Linq;
using openXDA.DataPusher;
using openXDA.Model;
using PQView.Core;
using PQView.Core.Data;
using PQView.Core.Logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using GSF.Threading;

namespace XDAPQVDL
{
    public class DataExportEngine
    {
        #region [Members]

        /// <summary>
        /// Settings read from the PQViewInfo element of the configuration. The polling intervals
        /// fall back to 5 minutes and 12 hours when their elements are missing or do not parse.
        /// </summary>
        private class PQViewInfo
        {
            public string ConnectionString;
            public double EventPollingMinutes;
            public double TrendPollingHours;
        }

        /// <summary>
        /// One SiteInfo element of the configuration. StationKey and LineKey may be null, and
        /// PQIFacility is -1 when no facility mapping should be created.
        /// </summary>
        private class SiteInfo
        {
            public SiteInfo(int siteID, string stationKey = null, string lineKey = null, int pqiFacility = -1)
            {
                SiteID = siteID;
                StationKey = stationKey;
                LineKey = lineKey;
                PQIFacility = pqiFacility;
            }

            public int SiteID { get; }
            public string StationKey { get; }
            public string LineKey { get; }
            public int PQIFacility { get; }
        }

        /// <summary>
        /// Address and credentials passed to every WebAPIHub call.
        /// </summary>
        private class XDAInfo
        {
            public string Address;
            public UserAccount User;
        }

        /// <summary>
        /// Description of a PQDIF channel that the static GetChannel either matches against an
        /// existing definition in the data source or uses to create a new one. SeriesValueTypes
        /// lists the value series in order; the time series is not in this list and is always added
        /// first.
        /// </summary>
        private class ChannelInfo
        {
            public string ChannelName;
            public Phase Phase;
            public QuantityMeasured QuantityMeasured;
            public Guid QuantityType;
            public Guid QuantityCharacteristic;
            public QuantityUnits QuantityUnits;
            public StorageMethods TimeStorageMethods;
            public Guid[] SeriesValueTypes;
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(DataExportEngine));

        /// <summary>
        /// Maps the value returned by Channel.Quantity to a PQDIF measured quantity; any key not
        /// listed falls back to QuantityMeasured.None in GetChannel.
        /// </summary>
        private static readonly Dictionary<int, QuantityMeasured> QuantityMeasuredLookup = new Dictionary<int, QuantityMeasured>()
        {
            { 0x1000, QuantityMeasured.Voltage },
            { 0x2000, QuantityMeasured.Current },
            { 0x3000, QuantityMeasured.Power },
            { 0x4000, QuantityMeasured.Temperature },
            { 0x5000, QuantityMeasured.Energy },
            { 0x65000, QuantityMeasured.Status }
        };

        /// <summary>
        /// Maps the value returned by Channel.Phase to a PQDIF phase; any unlisted value becomes
        /// Phase.None.
        /// </summary>
        private static readonly Dictionary<int, Phase> PhaseLookup = new Dictionary<int, Phase>()
        {
            { 1, Phase.AN },
            { 2, Phase.BN },
            { 3, Phase.CN },
            { 4, Phase.AB },
            { 5, Phase.BC },
            { 6, Phase.CA },
            { 7, Phase.NG },
            { 8, Phase.Residual },
            { 9, Phase.Net },
            { 10, Phase.Total },
            { 11, Phase.LineToNeutralAverage },
            { 12, Phase.LineToLineAverage }
        };

        /// <summary>
        /// Maps the value returned by Channel.Characteristic to a PQDIF quantity characteristic
        /// GUID. Unlisted values become QuantityCharacteristic.None. LoadEvent uses this table to
        /// keep only instantaneous waveform records.
        /// </summary>
        private static readonly Dictionary<int, Guid> QuantityCharacteristicLookup = new Dictionary<int, Guid>()
        {
            { 0x0000, QuantityCharacteristic.None },
            { 0x0010, QuantityCharacteristic.Instantaneous },
            { 0x0020, QuantityCharacteristic.Spectra },
            { 0x0030, QuantityCharacteristic.Peak },
            { 0x0040, QuantityCharacteristic.RMS },
            { 0x0050, QuantityCharacteristic.HRMS },
            { 0x0060, QuantityCharacteristic.TotalTHD },
            { 0x0070, QuantityCharacteristic.EvenTHD },
            { 0x0080, QuantityCharacteristic.OddTHD },
            { 0x0090, QuantityCharacteristic.Frequency },
            { 0x00A0, QuantityCharacteristic.CrestFactor },
            { 0x00B0, QuantityCharacteristic.FormFactor },
            { 0x00C0, QuantityCharacteristic.ArithSum },
            { 0x00D0, QuantityCharacteristic.S0S1 },
            { 0x00E0, QuantityCharacteristic.S2S1 },
            { 0x00F0, QuantityCharacteristic.SPos },
            { 0x0100, QuantityCharacteristic.TIF },
            { 0x0110, QuantityCharacteristic.FlkrMagAvg },
            { 0x0120, QuantityCharacteristic.FlkrMaxDVV },
            { 0x0130, QuantityCharacteristic.FlkrFreqMax },
            { 0x0140, QuantityCharacteristic.FlkrMagMax },
            { 0x0150, QuantityCharacteristic.FlkrWgtAvg },
            { 0x0160, QuantityCharacteristic.FlkrSpectrum },
            { 0x0170, QuantityCharacteristic.SNeg },
            { 0x0180, QuantityCharacteristic.SZero },
            { 0x0190, QuantityCharacteristic.FlkrPST },
            { 0x01A0, QuantityCharacteristic.FlkrPLT },
            { 0x01B0, QuantityCharacteristic.TIFRMS },
            { 0x01C0, QuantityCharacteristic.FlkrPLTSlide },
            { 0x0200, QuantityCharacteristic.IT },
            { 0x0210, QuantityCharacteristic.RMSDemand },
            { 0x0220, QuantityCharacteristic.ANSITDF },
            { 0x0230, QuantityCharacteristic.KFactor },
            { 0x0240, QuantityCharacteristic.TDD },
            { 0x0250, QuantityCharacteristic.RMSPeakDemand },
            { 0x02A0, QuantityCharacteristic.TotalTHDRMS },
            { 0x02B0, QuantityCharacteristic.OddTHDRMS },
            { 0x02C0, QuantityCharacteristic.EvenTHDRMS },
            { 0x02D0, QuantityCharacteristic.TID },
            { 0x02E0, QuantityCharacteristic.TIDRMS },
            { 0x02F0, QuantityCharacteristic.IHRMS },
            { 0x0300, QuantityCharacteristic.P },
            { 0x0310, QuantityCharacteristic.Q },
            { 0x0320, QuantityCharacteristic.S },
            { 0x0330, QuantityCharacteristic.PF },
            { 0x0340, QuantityCharacteristic.DF },
            { 0x0350, QuantityCharacteristic.PDemand },
            { 0x0360, QuantityCharacteristic.QDemand },
            { 0x0370, QuantityCharacteristic.SDemand },
            { 0x0380, QuantityCharacteristic.DFDemand },
            { 0x0390, QuantityCharacteristic.PFDemand },
            { 0x03A0, QuantityCharacteristic.PPredDemand },
            { 0x03B0, QuantityCharacteristic.QPredDemand },
            { 0x03C0, QuantityCharacteristic.SPredDemand },
            { 0x0400, QuantityCharacteristic.AvgImbal },
            { 0x0410, QuantityCharacteristic.PIntg },
            { 0x0420, QuantityCharacteristic.PIntgPos },
            { 0x0430, QuantityCharacteristic.PIntgNeg },
            { 0x0440, QuantityCharacteristic.QIntg },
            { 0x0450, QuantityCharacteristic.QIntgPos },
            { 0x0460, QuantityCharacteristic.QIntgNeg },
            { 0x0470, QuantityCharacteristic.SIntg },
            { 0x0480, QuantityCharacteristic.PIntgPosFund },
            { 0x0490, QuantityCharacteristic.PIntgNegFund },
            { 0x04A0, QuantityCharacteristic.QIntgPosFund },
            { 0x04B0, QuantityCharacteristic.QIntgNegFund },
            { 0x04C0, QuantityCharacteristic.SIntgFund },
            { 0x04D0, QuantityCharacteristic.PIVLIntg },
            { 0x04E0, QuantityCharacteristic.PIVLIntgPos },
            { 0x04F0, QuantityCharacteristic.PIVLIntgNeg },
            { 0x0500, QuantityCharacteristic.PCoQDemand },
            { 0x0510, QuantityCharacteristic.PCoSDemand },
            { 0x0520, QuantityCharacteristic.QCoPDemand },
            { 0x0530, QuantityCharacteristic.QCoSDemand },
            { 0x0540, QuantityCharacteristic.PFCoPDemand },
            { 0x0550, QuantityCharacteristic.PFCoQDemand },
            { 0x0560, QuantityCharacteristic.SCoPDemand },
            { 0x0570, QuantityCharacteristic.SCoQDemand },
            { 0x0580, QuantityCharacteristic.DFCoSDemand },
            { 0x0590, QuantityCharacteristic.PFCoSDemand },
            { 0x05A0, QuantityCharacteristic.AngleFund },
            { 0x05B0, QuantityCharacteristic.QFund },
            { 0x05C0, QuantityCharacteristic.SFund },
            { 0x05D0, QuantityCharacteristic.PFVector },
            { 0x05E0, QuantityCharacteristic.DFVector },
            { 0x05F0, QuantityCharacteristic.SVector },
            { 0x0600, QuantityCharacteristic.SVectorFund },
            { 0x0610, QuantityCharacteristic.PFArith },
            { 0x0620, QuantityCharacteristic.DFArith },
            { 0x0630, QuantityCharacteristic.SArith },
            { 0x0640, QuantityCharacteristic.SArithFund },
            { 0x0650, QuantityCharacteristic.PHarmonic },
            { 0x0660, QuantityCharacteristic.PHarmonicUnsigned },
            { 0x0670, QuantityCharacteristic.QIVLIntg },
            { 0x0680, QuantityCharacteristic.QIVLIntgPos },
            { 0x0690, QuantityCharacteristic.QIVLIntgNeg },
            { 0x06A0, QuantityCharacteristic.SIVLIntg },
            { 0x06B0, QuantityCharacteristic.PIVLIntgPosFund },
            { 0x06C0, QuantityCharacteristic.PIVLIntgNegFund },
            { 0x06D0, QuantityCharacteristic.QIVLIntgPosFund },
            { 0x06E0, QuantityCharacteristic.QIVLIntgNegFund },
            { 0x06F0, QuantityCharacteristic.SIVLIntgFund },
            { 0x0700, QuantityCharacteristic.SpectraHGroup },
            { 0x0710, QuantityCharacteristic.SpectraIGroup },
            { 0x07F0, QuantityCharacteristic.PFund }
        };

        /// <summary>
        /// Each timer has its own connection object and always uses connection ID 0 on it, so the
        /// two timers never open or close a connection the other is using.
        /// </summary>
        private PQViewConnections EventConnections;
        private PQViewConnections TrendConnections;

        #endregion

        #region [Constructors]

        /// <summary>
        /// Routes every message from the PQView SDK logger into log4net under this class's logger.
        /// The SDK's level is mapped to the nearest log4net level.
        /// </summary>
        public DataExportEngine()
        {
            PQView.Core.Logger.Log.AddLogger((level, timestamp, timeSpan, context, message) =>
            {
                // Builds one multi-line text block so that the level, timestamps, context and
                // message stay together in a single log entry.
                string text = new StringBuilder()
                    .AppendLine("PQView4 SDK logged a message:")
                    .AppendLine()
                    .AppendLine($"      Level: {level}")
                    .AppendLine($"  Timestamp: {timestamp}")
                    .AppendLine($"  Time span: {timeSpan}")
                    .AppendLine("    Context: " + context)
                    .AppendLine("    Message: " + message)
                    .ToString();

                switch (level)
                {
                    case LogLevel.Info:
                        Log.Info(text);
                        break;
                    case LogLevel.Warning:
                        Log.Warn(text);
                        break;
                    case LogLevel.Error:
                    case LogLevel.Fatal:
                        Log.Error(text);
                        break;
                    // Verbose, Debug and any level not listed all map to Debug, so no SDK message
                    // is dropped at this stage.
                    case LogLevel.Verbose:
                    case LogLevel.Debug:
                    default:
                        Log.Debug(text);
                        break;
                }
            });

            // Lets the SDK emit everything; filtering is then left to the log4net configuration.
            PQView.Core.Logger.Log.Level = LogLevel.Verbose;
        }

        #endregion

        #region [Methods]

        /// <summary>
        /// The license check comes first because it may end the process. The connection objects
        /// must be assigned before the timers start, because each timer runs its first cycle with
        /// no delay and reads these fields.
        /// </summary>
        public void Start()
        {
            CheckLicenseValidity();
            EventConnections = new PQViewConnections();
            TrendConnections = new PQViewConnections();

            StartEventTimer();
            StartTrendingTimer();
        }

        /// <summary>
        /// Logs why the license was rejected, preferring the overall validity code over the
        /// component check, and then terminates the process with exit code 0. The loader therefore
        /// never polls without a license that covers the SDK data layer component.
        /// </summary>
        private static void CheckLicenseValidity()
        {
            License.LoadLicenseFromFile("", null);
            PQViewLicense.LicenseValidity validity = License.LicenseValidity(true);

            bool isLicenseValid = validity == PQViewLicense.LicenseValidity.Valid;
            bool isComponentValid = License.IsComponentValid("SDK.DATALAYER");

            if (!isLicenseValid)
                Log.Error($"License is invalid or expired! Validity code: {validity}");
            else if (!isComponentValid)
                Log.Error("License is not valid for SDK");

            if (!isLicenseValid || !isComponentValid)
                Environment.Exit(0);
        }

        /// <summary>
        /// Hashes the UTF-16 bytes of the text with CRC-32. This is the value stored in and
        /// searched by the openXDA FilePathHash column, so every place that computes a path hash
        /// must keep using this encoding.
        /// </summary>
        private static int GetHashCode(string text)
        {
            return GetHashCode(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>
        /// Returns the unsigned CRC-32 value reinterpreted as int, so hashes above int.MaxValue
        /// come out negative; openXDA stores and queries the same signed value.
        /// </summary>
        private static int GetHashCode(byte[] data)
        {
            Crc32 crc32 = new Crc32();
            crc32.Update(data);
            return (int)crc32.Value;
        }

        /// <summary>
        /// Read from the working directory on each call, so edits to the file take effect on the
        /// next timer cycle without a restart.
        /// </summary>
        private XDocument GetConfiguration()
        {
            return XDocument.Load("xda-pqvdl-config.xml");
        }

        /// <summary>
        /// Each missing element casts to a null string. That makes TryParse fail and the defaults
        /// apply: 5 minutes for events and 12 hours for trends. The timers call this with an empty
        /// XDocument to get exactly these defaults.
        /// </summary>
        private PQViewInfo GetPQViewInfo(XDocument configuration)
        {
            string conn = (string)configuration.Descendants("PQViewInfo").Elements("ConnectionString").FirstOrDefault();
            string eventPollingMinutesStr = (string)configuration.Descendants("PQViewInfo").Elements("EventPollingMinutes").FirstOrDefault();
            string trendPollingHoursStr = (string)configuration.Descendants("PQViewInfo").Elements("TrendPollingHours").FirstOrDefault();

            if (!double.TryParse(eventPollingMinutesStr, out double eventPollingMinutes))
                eventPollingMinutes = 5;

            if (!double.TryParse(trendPollingHoursStr, out double trendPollingHours))
                trendPollingHours = 12;

            return new PQViewInfo
            {
                ConnectionString = conn,
                EventPollingMinutes = eventPollingMinutes,
                TrendPollingHours = trendPollingHours
            };
        }

        /// <summary>
        /// Entries whose SiteID is missing or not an integer are silently skipped. A missing or
        /// invalid PQIFacility becomes -1, which later suppresses the facility mapping.
        /// </summary>
        private List<SiteInfo> GetSiteList(XDocument configuration)
        {
            List<SiteInfo> sites = new List<SiteInfo>();

            foreach (XElement element in configuration.Descendants("SiteInfo"))
            {
                string siteIDStr = (string)element.Element("SiteID");
                string stationKey = (string)element.Element("StationKey");
                string lineKey = (string)element.Element("LineKey");
                string pqiStr = (string)element.Element("PQIFacility");

                if (int.TryParse(siteIDStr, out int siteID))
                {
                    if (!int.TryParse(pqiStr, out int pqiFacility))
                        pqiFacility = -1;

                    sites.Add(new SiteInfo(siteID, stationKey, lineKey, pqiFacility));
                }
            }

            return sites;
        }

        private XDAInfo GetXDAInfo(XDocument configuration)
        {
            string address = (string)configuration.Descendants("XDAInfo").Elements("Address").FirstOrDefault();
            string username = (string)configuration.Descendants("XDAInfo").Elements("Username").FirstOrDefault();
            string password = (string)configuration.Descendants("XDAInfo").Elements("Password").FirstOrDefault();

            UserAccount user = new UserAccount()
            {
                Name = username,
                Password = password
            };

            return new XDAInfo()
            {
                Address = address,
                User = user
            };
        }

        private bool GetDumpPQDIF(XDocument configuration)
        {
            return ((string)configuration.Descendants("DumpPQDIF").FirstOrDefault()).ParseBoolean();
        }

        /// <summary>
        /// Queries PQView for sites filtered by key 0 with the site ID and returns the first match,
        /// or null if the returned array is empty.
        /// </summary>
        private Site GetSite(PQViewConnections connections, int siteID)
        {
            KeyValuePair<int, object>[] args = { new KeyValuePair<int, object>(0, siteID) };
            Site[] sites = null;
            connections.GetSites(args, ref sites, null, null, false);
            return sites.FirstOrDefault();
        }

        /// <summary>
        /// Builds the asset key shared by the meter, the fallback meter location and line, and the
        /// file folders; site 12 gives "PQView4 12". It contains no quotes, so it can be placed in
        /// the query strings unescaped.
        /// </summary>
        private static string GetAssetKey(int siteID)
        {
            return $"PQView4 {siteID}";
        }

        /// <summary>
        /// Looks up one named site property for a site and returns the first value, or null when
        /// the site has no such property.
        /// </summary>
        private SitePropertyValue GetSitePropertyValue(PQViewConnections connections, int siteID, string propertyName)
        {
            KeyValuePair<int, object>[] siteArgs = { new KeyValuePair<int, object>(0, siteID) };
            KeyValuePair<int, object>[] propertyArgs = { new KeyValuePair<int, object>(0, propertyName) };
            SitePropertyValue[] propertyValues = null;
            connections.GetSitePropertyValues(siteArgs, propertyArgs, ref propertyValues);
            return propertyValues.FirstOrDefault();
        }

        /// <summary>
        /// The action reschedules itself at the end of every run, so cycles never overlap and the
        /// interval is counted from the end of the previous cycle.
        /// </summary>
        private void StartEventTimer()
        {
            Action timerAction = null;

            timerAction = () =>
            {
                // The defaults, until the configuration is loaded
                PQViewInfo pqViewInfo = GetPQViewInfo(new XDocument());

                try
                {
                    XDocument configuration = GetConfiguration();
                    pqViewInfo = GetPQViewInfo(configuration);

                    // Connects with ID 0. The finally block below closes that same ID even when
                    // LoadEvents throws.
                    Log.Debug($"Event timer connection ID: {EventConnections.Connect(0, "PQView3Connection", pqViewInfo.ConnectionString)}");

                    try
                    {
                        LoadEvents();
                    }
                    finally
                    {
                        EventConnections.CloseConnection(0);
                    }
                }
                catch (Exception e)
                {
                    // Any failure ends only this cycle; the reschedule below still runs, so the
                    // loop keeps going.
                    Log.Error(e.Message, e);
                }

                // Converts minutes to milliseconds; the default 5 minutes gives 300000 ms.
                int delay = (int)(pqViewInfo.EventPollingMinutes * 60.0D * 1000.0D);
                ActionExtensions.DelayAndExecute(timerAction, delay);
            };

            ActionExtensions.DelayAndExecute(timerAction, 0);
        }

        /// <summary>
        /// The configuration is read again here, so the site list, openXDA address and dump flag
        /// can change between cycles. Sites are processed one after another, and a site whose meter
        /// cannot be found or created is skipped.
        /// </summary>
        private void LoadEvents()
        {
            XDocument configuration = GetConfiguration();
            List<SiteInfo> siteList = GetSiteList(configuration);
            XDAInfo xdaInfo = GetXDAInfo(configuration);
            bool dumpPQDIF = GetDumpPQDIF(configuration);

            Stopwatch totalTimer = Stopwatch.StartNew();

            foreach (SiteInfo siteInfo in siteList)
            {
                int siteID = siteInfo.SiteID;
                string assetKey = GetAssetKey(siteID);
                string siteName = EventConnections.GetSiteName(0, siteID, true);

                Log.Info($"[Site {siteID}] Loading events for site [{siteName}]...");

                Meter meter = GetOrUploadMeter(EventConnections, xdaInfo, siteInfo);

                if (meter == null)
                    continue;

                foreach (EventInfo eventInfo in GetEventList(siteID))
                {
                    // Get truncated ticks
                    long utcTicksTimeOfDay = eventInfo.WhenUTC.Ticks % TimeSpan.TicksPerSecond;
                    long localTicksTimeOfDay = eventInfo.WhenLocal.Ticks % TimeSpan.TicksPerSecond;

                    // Compute truncated time
                    DateTime truncatedTime = eventInfo.WhenUTC.AddTicks(localTicksTimeOfDay - utcTicksTimeOfDay);

                    // Construct the PQDIF file path
                    int pqViewEventID = eventInfo.EventID;
                    // The file name combines the adjusted timestamp to the millisecond with the
                    // PQView event ID, giving a path such as \pqview4\events\PQView4
                    // 12\<timestamp>-345.pqd.
                    string fileName = $"{truncatedTime:yyyyMMddTHHmmssfff}-{pqViewEventID}.pqd";
                    string filePath = Path.Combine($"{Path.DirectorySeparatorChar}pqview4", "events", assetKey, fileName);

                    // An event is uploaded only once: if openXDA already has a data file with this
                    // exact path, the event is skipped. Later changes to that event in PQView are
                    // therefore not re-sent.
                    if (XDAHasFile(xdaInfo, filePath))
                        continue;

                    Log.Info($"[Site {siteID}] [Event {pqViewEventID}] Loading event into the PQDIF file...");

                    // Record-level Zlib compression is set on the container; the container record
                    // must be written before the observation record below.
                    ContainerRecord containerRecord = ContainerRecord.CreateContainerRecord();
                    containerRecord.FileName = Path.GetFileName(filePath);
                    containerRecord.CompressionStyle = CompressionStyle.RecordLevel;
                    containerRecord.CompressionAlgorithm = CompressionAlgorithm.Zlib;

                    // The data source is named after the PQView site. LoadEvent fills the
                    // observation with channel definitions and instances before the bytes are
                    // written.
                    ObservationRecord observationRecord = ObservationRecord.CreateObservationRecord(DataSourceRecord.CreateDataSourceRecord(siteName), null);
                    LoadEvent(observationRecord, eventInfo);

                    byte[] fileData;

                    using (MemoryStream fileStream = new MemoryStream())
                    using (LogicalWriter logicalWriter = new LogicalWriter(fileStream))
                    {
                        logicalWriter.Write(containerRecord);
                        logicalWriter.Write(observationRecord, false);
                        // The bytes are copied out while the writer is still open, so the array
                        // holds whatever the writer has flushed to the stream by this point.
                        fileData = fileStream.ToArray();
                    }

                    // When DumpPQDIF is set, a copy is also written under PQDIF\<asset key> in the
                    // working directory, with the same file name as in openXDA.
                    if (dumpPQDIF)
                    {
                        string path = Path.Combine("PQDIF", assetKey);
                        string localFilePath = Path.Combine(path, fileName);
                        Log.Info($"[Site {siteID}] [Event {pqViewEventID}] Creating local PQDIF file...");
                        Directory.CreateDirectory(path);
                        File.WriteAllBytes(localFilePath, fileData);
                    }

                    Log.Info($"[Site {siteID}] [Event {pqViewEventID}] Uploading PQDIF file to openXDA...");
                    Action<string> logger = message =>
                    {
                        Log.Info($"[Site {siteID}] [Event {pqViewEventID}] {message}");
                    };

                    // Returns the file group that openXDA should process: a new group for a new
                    // path, or the existing group when the path was already known.
                    int fileGroupID = UploadFileData(xdaInfo, filePath, fileData, logger);

                    Log.Info($"[Site {siteID}] [Event {pqViewEventID}] Requesting for openXDA to process the new file...");
                    SendProcessSignal(xdaInfo, meter.ID, fileGroupID);
                }

                Log.Info($"[Site {siteID}] Finished loading events into openXDA.");
            }

            Log.Debug($"Loaded events for all sites in {totalTimer.Elapsed}.");
        }

        /// <summary>
        /// Asks PQView for frequency, RMS-variation and transient events of one site whose times
        /// fall in the two days before now, in UTC. Because the window slides with every call, an
        /// event missed for more than two days is never loaded.
        /// </summary>
        private List<EventInfo> GetEventList(int siteID)
        {
            DateTime end = DateTime.UtcNow;
            DateTime start = end.AddDays(-2.0D);

            List<EventListFilters> filters = new List<EventListFilters>()
            {
                new EventListFilters()
                {
                    ShowFreqEvents = true,
                    ShowRMSVarEvents = true,
                    ShowTransEvents = true,
                    SiteSelector = siteID,
                    StartDate = start,
                    FinishDate = end
                }
            };

            List<EventInfo> eventList = null;
            EventConnections.GetEventList(filters, ref eventList, false);

            return eventList;
        }

        /// <summary>
        /// Sets the observation's name and start time from the event, then adds one channel
        /// instance per instantaneous waveform record in the event's trend data.
        /// </summary>
        private void LoadEvent(ObservationRecord observationRecord, EventInfo eventInfo)
        {
            DateTime timestamp = eventInfo.WhenUTC;

            // Only when the UTC time has no sub-second part is the local time's sub-second part
            // added. For example, with UTC at .000 and local at .400 the start time becomes UTC +
            // 0.4 s; a UTC time that already has a fraction is kept unchanged.
            if (timestamp.TimeOfDay.Ticks % TimeSpan.TicksPerSecond == 0)
                timestamp = timestamp.AddTicks(eventInfo.WhenLocal.TimeOfDay.Ticks % TimeSpan.TicksPerSecond);

            observationRecord.Name = eventInfo.EventType;
            observationRecord.StartTime = timestamp;

            EventTrend eventTrend = null;
            EventConnections.GetEventTrend(eventInfo, ref eventTrend);

            foreach (EventTrend.Record record in eventTrend.Records)
            {
                int characteristic = Channel.Characteristic((int)record.ChannelID);
                Guid quantityCharacteristic = QuantityCharacteristicLookup.TryGetValue(characteristic, out Guid type) ? type : QuantityCharacteristic.None;

                // Records whose characteristic is not instantaneous, such as RMS values, are left
                // out of the event file.
                if (quantityCharacteristic != QuantityCharacteristic.Instantaneous)
                    continue;

                ChannelDefinition channelDefinition = GetChannel(observationRecord.DataSource, record);
                LoadRecord(observationRecord.AddNewChannelInstance(channelDefinition), record);
            }
        }

        /// <summary>
        /// Describes an event waveform channel: a WaveForm quantity with one Val series. When the
        /// record carries no timestamps, the time series is stored as a scaled increment; otherwise
        /// it stores explicit values. The result must agree with how LoadRecord fills the series.
        /// </summary>
        private static ChannelDefinition GetChannel(DataSourceRecord dataSourceRecord, EventTrend.Record record)
        {
            int id = (int)record.ChannelID;
            int phase = Channel.Phase(id);
            int quantity = Channel.Quantity(id);
            int characteristic = Channel.Characteristic(id);
            QuantityMeasured quantityMeasured = QuantityMeasuredLookup.TryGetValue(quantity, out QuantityMeasured _quantityMeasured) ? _quantityMeasured : QuantityMeasured.None;
            Guid quantityCharacteristic = QuantityCharacteristicLookup.TryGetValue(characteristic, out Guid _quantityCharacteristic) ? _quantityCharacteristic : QuantityCharacteristic.None;

            ChannelInfo channelInfo = new ChannelInfo()
            {
                ChannelName = Channel.EventChannelName(id),
                Phase = PhaseLookup.TryGetValue(phase, out Phase _phase) ? _phase : Phase.None,
                QuantityMeasured = quantityMeasured,
                QuantityType = QuantityType.WaveForm,
                QuantityCharacteristic = quantityCharacteristic,
                QuantityUnits = GetQuantityUnits(quantityMeasured, quantityCharacteristic),
                TimeStorageMethods = record.Samples.Timestamps == null ? StorageMethods.Scaled | StorageMethods.Increment : StorageMethods.Values,
                SeriesValueTypes = new[] { SeriesValueType.Val }
            };

            return GetChannel(dataSourceRecord, channelInfo);
        }

        /// <summary>
        /// Adds the time series first and the waveform series second, matching the series
        /// definition order that the static GetChannel creates.
        /// </summary>
        private static void LoadRecord(ChannelInstance channelInstance, EventTrend.Record record)
        {
            SeriesInstance timeSeries = channelInstance.AddNewSeriesInstance();
            SeriesInstance waveSeries = channelInstance.AddNewSeriesInstance();

            List<float> timeValues = record.Samples.Timestamps?.SelectMany(arr => arr).ToList();
            // The sample blocks are flattened into one list. Leading NaN values are dropped only
            // when there are no timestamps, since an implicit time axis counts samples from the
            // first kept value.
            List<float> waveValues = record.Samples.Values.SelectMany(arr => arr).SkipWhile(val => timeValues == null && double.IsNaN(val)).ToList();

            // Without timestamps the time series holds one group: waveValues.Count samples with a
            // step of 1. The series scale of SamplePeriod turns those steps into seconds, in line
            // with the Scaled and Increment storage set in GetChannel.
            if (timeValues == null)
            {
                if (timeSeries.SeriesScale == null)
                    timeSeries.SeriesScale = new ScalarElement();

                timeSeries.SeriesScale.TypeOfValue = PhysicalType.Real8;
                timeSeries.SeriesScale.SetReal8(record.SamplePeriod);
                timeValues = new List<float>() { 1.0F, waveValues.Count, 1.0F };
            }

            if (timeSeries.SeriesValues == null)
                timeSeries.SeriesValues = new VectorElement();

            // Times and samples are both stored as 4-byte floats, the same precision as the values
            // that PQView returns.
            timeSeries.SeriesValues.TypeOfValue = PhysicalType.Real4;
            timeSeries.SeriesValues.Size = timeValues.Count;

            for (int i = 0; i < timeValues.Count; i++)
                timeSeries.SeriesValues.SetReal4(i, timeValues[i]);

            if (waveSeries.SeriesValues == null)
                waveSeries.SeriesValues = new VectorElement();

            waveSeries.SeriesValues.TypeOfValue = PhysicalType.Real4;
            waveSeries.SeriesValues.Size = waveValues.Count;

            for (int i = 0; i < waveValues.Count; i++)
                waveSeries.SeriesValues.SetReal4(i, waveValues[i]);
        }

        /// <summary>
        /// Same self-rescheduling pattern as the event timer, with its own connection object and an
        /// interval measured in hours.
        /// </summary>
        private void StartTrendingTimer()
        {
            Action timerAction = null;

            timerAction = () =>
            {
                // The defaults, until the configuration is loaded
                PQViewInfo pqViewInfo = GetPQViewInfo(new XDocument());

                try
                {
                    XDocument configuration = GetConfiguration();
                    pqViewInfo = GetPQViewInfo(configuration);

                    Log.Debug($"Trend timer connection ID: {TrendConnections.Connect(0, "PQView3Connection", pqViewInfo.ConnectionString)}");

                    try
                    {
                        LoadTrends();
                    }
                    finally
                    {
                        TrendConnections.CloseConnection(0);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.Message, e);
                }

                // Converts hours to milliseconds; the default 12 hours gives 43200000 ms.
                int delay = (int)(pqViewInfo.TrendPollingHours * 60.0D * 60.0D * 1000.0D);
                ActionExtensions.DelayAndExecute(timerAction, delay);
            };

            ActionExtensions.DelayAndExecute(timerAction, 0);
        }

        /// <summary>
        /// For each site with a meter, rebuilds the trend file for the current UTC day and for the
        /// previous day, so data that arrives after midnight still reaches the previous day's file.
        /// </summary>
        private void LoadTrends()
        {
            XDocument configuration = GetConfiguration();
            List<SiteInfo> siteList = GetSiteList(configuration);
            XDAInfo xdaInfo = GetXDAInfo(configuration);
            bool dumpPQDIF = GetDumpPQDIF(configuration);

            Stopwatch totalTimer = Stopwatch.StartNew();

            foreach (SiteInfo siteInfo in siteList)
            {
                int siteID = siteInfo.SiteID;
                string siteName = TrendConnections.GetSiteName(0, siteID, true);

                Log.Info($"[Site {siteID}] Loading trending data for site [{siteName}]...");

                Meter meter = GetOrUploadMeter(TrendConnections, xdaInfo, siteInfo);

                if (meter != null)
                {
                    Log.Info($"[Site {siteID}] Loading trending data for today...");
                    DateTime today = DateTime.UtcNow.Date;
                    LoadTrends(xdaInfo, siteID, meter, today, dumpPQDIF);

                    Log.Info($"[Site {siteID}] Loading trending data for yesterday...");
                    DateTime yesterday = today.AddDays(-1.0D);
                    LoadTrends(xdaInfo, siteID, meter, yesterday, dumpPQDIF);
                }
            }

            Log.Debug($"Loaded trending data for all sites in {totalTimer.Elapsed}.");
        }

        /// <summary>
        /// Builds one PQDIF file holding one UTC day of steady-state data for all of a site's
        /// channels, and uploads it only when it differs in shape from the copy already in openXDA.
        /// </summary>
        private void LoadTrends(XDAInfo xdaInfo, int siteID, Meter meter, DateTime date, bool dumpPQDIF)
        {
            Channel[] channels = null;
            TrendConnections.GetChannels(null, siteID, ref channels, new int[] { 0 }, false);

            DataSelector dataSelector = new DataSelector();
            dataSelector.SiteSelector = siteID;
            dataSelector.ChannelSelector = channels;
            // Asks for every statistic format; each channel then comes back as up to four sample
            // lists, which become separate value series.
            dataSelector.FormatSelector = "Min,Max,Avg,Val";

            List<SampleList> steadyStateSamples = null;
            // Covers the day from midnight up to the next midnight.
            TrendConnections.GetSteadyStateSamples(date, date.AddDays(1.0D), new[] { dataSelector }, ref steadyStateSamples, new Aggregation(), false);
            string assetKey = GetAssetKey(siteID);
            // The path depends only on the date, for example \pqview4\trends\PQView4
            // 12\<date>T000000.pqd. Each run for the same day therefore overwrites the same
            // openXDA data file instead of creating a new one.
            string fileName = $"{date:yyyyMMddTHHmmss}.pqd";
            string filePath = Path.Combine($"{Path.DirectorySeparatorChar}pqview4", "trends", assetKey, fileName);

            ContainerRecord containerRecord = ContainerRecord.CreateContainerRecord();
            containerRecord.FileName = fileName;
            containerRecord.CompressionStyle = CompressionStyle.RecordLevel;
            containerRecord.CompressionAlgorithm = CompressionAlgorithm.Zlib;

            ObservationRecord observationRecord = ObservationRecord.CreateObservationRecord(DataSourceRecord.CreateDataSourceRecord(TrendConnections.GetSiteName(0, siteID, true)), null);
            observationRecord.Name = $"{date:yyyy-MM-dd}";
            observationRecord.StartTime = date;

            // Drops sample lists with no samples, then groups the rest by channel ID in ascending
            // order, so each group becomes one channel instance with one series per statistic. The
            // query is deferred and is enumerated both by HasChanged and by the loop below.
            var samplesGroupings = steadyStateSamples
                .Where(s => s.Samples.Any())
                .GroupBy(s => s.Channel)
                .OrderBy(s => s.Key);

            // When openXDA's stored copy already has the same layout, nothing is rebuilt, uploaded
            // or sent for processing.
            if (!HasChanged(xdaInfo, filePath, samplesGroupings))
            {
                Log.Info($"[Site {siteID}] [Trend {date:yyyy-MM-dd}] No change detected in PQDIF file.");
                return;
            }

            Log.Info($"[Site {siteID}] [Trend {date:yyyy-MM-dd}] Loading trending data into PQDIF file...");

            foreach (var samplesGrouping in samplesGroupings)
            {
                LoadSampleList(observationRecord, samplesGrouping);
            }

            byte[] fileData;

            using (MemoryStream fileStream = new MemoryStream())
            using (LogicalWriter logicalWriter = new LogicalWriter(fileStream))
            {
                logicalWriter.Write(containerRecord);
                logicalWriter.Write(observationRecord, false);
                fileData = fileStream.ToArray();
            }

            if (dumpPQDIF)
            {
                Log.Info($"[Site {siteID}] [Trend {date:yyyy-MM-dd}] Creating local PQDIF file...");
                string path = Path.Combine("PQDIF", assetKey);
                string localFilePath = Path.Combine(path, fileName);
                Directory.CreateDirectory(path);
                File.WriteAllBytes(localFilePath, fileData);
            }

            Log.Info($"[Site {siteID}] [Trend {date:yyyy-MM-dd}] Uploading PQDIF file to openXDA...");
            Action<string> logger = message =>
            {
                Log.Info($"[Site {siteID}] [Trend {date:yyyy-MM-dd}] {message}");
            };

            // For a path already known to openXDA, this replaces the stored blob and returns the
            // existing file group, which is then sent for processing again.
            int fileGroupID = UploadFileData(xdaInfo, filePath, fileData, logger);

            Log.Info($"[Site {siteID}] [Trend {date:yyyy-MM-dd}] Requesting for openXDA to process the new file...");
            SendProcessSignal(xdaInfo, meter.ID, fileGroupID);
        }

        /// <summary>
        /// Describes a trend channel as a ValueLog quantity with explicit time values. It has one
        /// value series per sample list in the group, ordered Min, Max, Avg, Val. For example,
        /// lists in the order Avg, Min give series types [Min, Avg]. The channel name comes from
        /// the trend connection.
        /// </summary>
        private ChannelDefinition GetChannel(DataSourceRecord dataSourceRecord, IGrouping<int, SampleList> samplesGrouping)
        {
            int id = samplesGrouping.Key;
            int phase = Channel.Phase(id);
            int quantity = Channel.Quantity(id);
            int characteristic = Channel.Characteristic(id);
            QuantityMeasured quantityMeasured = QuantityMeasuredLookup.TryGetValue(quantity, out QuantityMeasured _quantityMeasured) ? _quantityMeasured : QuantityMeasured.None;
            Guid quantityCharacteristic = QuantityCharacteristicLookup.TryGetValue(characteristic, out Guid _quantityCharacteristic) ? _quantityCharacteristic : QuantityCharacteristic.None;

            ChannelInfo channelInfo = new ChannelInfo()
            {
                ChannelName = TrendConnections.GetChannelName(id),
                Phase = PhaseLookup.TryGetValue(phase, out Phase _phase) ? _phase : Phase.None,
                QuantityMeasured = quantityMeasured,
                QuantityType = QuantityType.ValueLog,
                QuantityCharacteristic = quantityCharacteristic,
                QuantityUnits = GetQuantityUnits(quantityMeasured, quantityCharacteristic),
                TimeStorageMethods = StorageMethods.Values,
                SeriesValueTypes = samplesGrouping
                    .OrderBy(GetOrderID)
                    .Select(samples => GetSeriesValueType((PQD.Format)PQD.GetFormatID(samples.Format)))
                    .ToArray()
            };

            return GetChannel(dataSourceRecord, channelInfo);
        }

        /// <summary>
        /// Finds the stored data file by path hash and exact path, then reads its blob's first
        /// observation record. A missing file, blob or observation counts as changed, so the day
        /// gets uploaded.
        /// </summary>
        private bool HasChanged(XDAInfo xdaInfo, string filePath, IEnumerable<IGrouping<int, SampleList>> samplesGroupings)
        {
            int hash = GetHashCode(filePath);
            DataFile file = WebAPIHub.GetRecordsWhere(xdaInfo.Address, "DataFile", $"FilePathHash = {hash}", xdaInfo.User).Cast<DataFile>().FirstOrDefault(f => f.FilePath == filePath);

            if (file == null)
                return true;

            FileBlob blob = WebAPIHub
                .GetRecordsWhere(xdaInfo.Address, "FileBlob", $"DataFileID = {file.ID}", xdaInfo.User)
                .FirstOrDefault();

            if (blob == null)
                return true;

            ObservationRecord observationRecord;

            using (MemoryStream fileStream = new MemoryStream(blob.Blob))
            using (LogicalParser logicalParser = new LogicalParser(fileStream))
            {
                if (!logicalParser.HasNextObservationRecord())
                    return true;

                observationRecord = logicalParser.NextObservationRecord();
            }

            // The day counts as changed as soon as any channel group lacks a matching instance in
            // the stored record.
            return samplesGroupings.Any(samplesGrouping => HasChanged(samplesGrouping, observationRecord));
        }

        /// <summary>
        /// Looks only at the channel definition, the number of series and the number of distinct
        /// timestamps; sample values are not compared. When GetChannel has to add a new definition
        /// to the parsed record, no stored instance uses it, so the channel reads as changed.
        /// </summary>
        private bool HasChanged(IGrouping<int, SampleList> samplesGrouping, ObservationRecord observationRecord)
        {
            DataSourceRecord dataSourceRecord = observationRecord.DataSource;
            ChannelDefinition channelDefinition = GetChannel(dataSourceRecord, samplesGrouping);

            List<DateTime> timeValues = samplesGrouping
                .SelectMany(samples => samples.Samples)
                .Select(sample => sample.T)
                .Distinct()
                .OrderBy(time => time)
                .ToList();

            return !observationRecord.ChannelInstances
                .Where(instance => instance.Definition == channelDefinition)
                .Where(instance => instance.SeriesInstances.Count == samplesGrouping.Count() + 1)
                .Where(instance => instance.SeriesInstances[0].OriginalValues.Count == timeValues.Count)
                .Any();
        }

        /// <summary>
        /// Writes one channel instance: a shared time series made of the union of all timestamps in
        /// the group, followed by one value series per statistic aligned to that time axis.
        /// </summary>
        private void LoadSampleList(ObservationRecord observationRecord, IGrouping<int, SampleList> samplesGrouping)
        {
            DataSourceRecord dataSourceRecord = observationRecord.DataSource;
            ChannelDefinition channelDefinition = GetChannel(dataSourceRecord, samplesGrouping);

            ChannelInstance channelInstance = observationRecord.AddNewChannelInstance(channelDefinition);
            SeriesInstance seriesInstance = channelInstance.AddNewSeriesInstance();

            List<DateTime> timeValues = samplesGrouping
                .SelectMany(samples => samples.Samples)
                .Select(sample => sample.T)
                .Distinct()
                .OrderBy(time => time)
                .ToList();

            if (seriesInstance.SeriesValues == null)
                seriesInstance.SeriesValues = new VectorElement();

            seriesInstance.SeriesValues.TypeOfValue = PhysicalType.Real8;
            seriesInstance.SeriesValues.Size = timeValues.Count;

            for (int i = 0; i < timeValues.Count; i++)
                seriesInstance.SeriesValues.SetReal8(i, timeValues[i].Subtract(observationRecord.StartTime).TotalSeconds);

            foreach (SampleList samples in samplesGrouping.OrderBy(GetOrderID))
            {
                SeriesInstance series = channelInstance.AddNewSeriesInstance();

                // Takes the first sample found at a given time, or NaN if this statistic has no
                // sample there. Every value series therefore has exactly as many entries as the
                // time series.
                Func<DateTime, IEnumerable<Sample>, double> selector = (t, samps) => samps
                    .Select(samp => samp.S)
                    .DefaultIfEmpty(double.NaN)
                    .First();

                // GroupJoin keeps the order and length of timeValues. For example, with times t1,
                // t2, t3 and a list holding only t1 and t3, the result is [s1, NaN, s3].
                List<double> sValues = timeValues.GroupJoin(samples.Samples, t => t, samp => samp.T, selector).ToList();

                if (series.SeriesValues == null)
                    series.SeriesValues = new VectorElement();

                series.SeriesValues.TypeOfValue = PhysicalType.Real8;
                series.SeriesValues.Size = timeValues.Count;

                for (int i = 0; i < timeValues.Count; i++)
                    series.SeriesValues.SetReal8(i, sValues[i]);
            }
        }

        /// <summary>
        /// Gives the sort position 0 to 3 for Min, Max, Avg and Val. GetSeriesValueType returns
        /// only these four types, so the index is never -1. The same order is used both for the
        /// definition's series types and for the series that LoadSampleList writes.
        /// </summary>
        private static int GetOrderID(SampleList samples)
        {
            Guid[] orderedTypes = {
                SeriesValueType.Min,
                SeriesValueType.Max,
                SeriesValueType.Avg,
                SeriesValueType.Val
            };

            Guid type = GetSeriesValueType((PQD.Format)PQD.GetFormatID(samples.Format));
            return Array.IndexOf(orderedTypes, type);
        }

        /// <summary>
        /// The hash narrows the query, and the exact path comparison removes other paths that share
        /// the same CRC-32.
        /// </summary>
        private bool XDAHasFile(XDAInfo xdaInfo, string filePath)
        {
            int hash = GetHashCode(filePath);
            return WebAPIHub.GetRecordsWhere(xdaInfo.Address, "DataFile", $"FilePathHash = {hash}", xdaInfo.User).Cast<DataFile>().Any(file => file.FilePath == filePath);
        }

        // The event and trend timers may look up a new site's meter at the same time: only one creates it
        [MethodImpl(MethodImplOptions.Synchronized)]
        private Meter GetOrUploadMeter(PQViewConnections connections, XDAInfo xdaInfo, SiteInfo siteInfo)
        {
            // An existing meter with this asset key is returned as is; none of its related records
            // are checked or created in that case.
            int siteID = siteInfo.SiteID;

            Log.Info($"[Site {siteID}] Loading meter from openXDA...");
            string assetKey = GetAssetKey(siteID);
            Meter meter = WebAPIHub.GetRecordsWhere(xdaInfo.Address, "Meter", $"AssetKey = '{assetKey}'", xdaInfo.User).FirstOrDefault();

            if (meter == null)
            {
                Log.Info($"[Site {siteID}] Meter not found for site in openXDA.");
                Site site = GetSite(connections, siteID);

                if (site == null)
                {
                    Log.Error($"[Site {siteID}] Site not found in PQView database!");
                    return null;
                }

                MeterLocation meterLocation = null;

                // The configured station key is quoted for the filter string by doubling any
                // single quote. Without a key, or when no location has that key, a new location is
                // created under the site's own asset key.
                if (siteInfo.StationKey != null)
                    meterLocation = WebAPIHub.GetRecordsWhere(xdaInfo.Address, "MeterLocation", $"AssetKey = '{siteInfo.StationKey.Replace("'", "''")}'", xdaInfo.User).FirstOrDefault();

                if (meterLocation == null)
                {
                    Log.Info($"[Site {siteID}] Loading meter location into openXDA database...");
                    meterLocation = new MeterLocation();
                    meterLocation.AssetKey = assetKey;
                    // Missing site properties fall back to 0 for the coordinates.
                    meterLocation.Latitude = GetSitePropertyValue(connections, siteID, "Latitude")?.ValueNumber ?? 0.0D;
                    meterLocation.Longitude = GetSitePropertyValue(connections, siteID, "Longitude")?.ValueNumber ?? 0.0D;
                    meterLocation.Name = site.siteName;
                    meterLocation.Description = site.extendedSiteName;
                    // The location's ID is needed as soon as the meter is built, so it has to be
                    // created first.
                    meterLocation.ID = WebAPIHub.CreateRecord(xdaInfo.Address, "MeterLocation", JObject.FromObject(meterLocation), xdaInfo.User);
                }

                Log.Info($"[Site {siteID}] Loading meter into openXDA database...");
                meter = new Meter();
                meter.MeterLocationID = meterLocation.ID;
                meter.AssetKey = assetKey;
                meter.Name = site.siteName;
                meter.Description = site.extendedSiteName;
                meter.Make = GetSitePropertyValue(connections, siteID, "Vendor")?.ValueText ?? "PQView4";
                meter.Model = GetSitePropertyValue(connections, siteID, "Equipment")?.ValueText ?? "Unknown";
                // The meter's time zone is set to UTC, in line with the UTC times written into the
                // trend files.
                meter.TimeZone = "UTC";
                // The new meter ID is needed by the MeterLine and MeterFacility records created
                // below.
                meter.ID = WebAPIHub.CreateRecord(xdaInfo.Address, "Meter", JObject.FromObject(meter), xdaInfo.User);
                
                Line line = null;

                // The line is reused by the configured line key when one exists; otherwise a new
                // line is created under the site's asset key.
                if (siteInfo.LineKey != null)
                    line = WebAPIHub.GetRecordsWhere(xdaInfo.Address, "Line", $"AssetKey = '{siteInfo.LineKey.Replace("'", "''")}'", xdaInfo.User).FirstOrDefault();

                if (line == null)
                {
                    Log.Info($"[Site {siteID}] Loading line into openXDA database...");
                    line = new Line();
                    line.AssetKey = assetKey;
                    line.Length = GetSitePropertyValue(connections, siteID, "Line Length")?.ValueNumber ?? 0.0D;
                    // PQView's nominal line-to-line voltage is divided by 1000 to get kV; 13800
                    // becomes 13.8.
                    line.VoltageKV = site.nominalBaseVLL / 1000.0D;
                    line.ID = WebAPIHub.CreateRecord(xdaInfo.Address, "Line", JObject.FromObject(line), xdaInfo.User);
                }

                // The location-to-line mapping is created only when absent, because both the
                // location and the line may have been reused.
                MeterLocationLine meterLocationLine = WebAPIHub.GetRecordsWhere(xdaInfo.Address, "MeterLocationLine", $"MeterLocationID = {meterLocation.ID} AND LineID = {line.ID}", xdaInfo.User).FirstOrDefault();

                if (meterLocationLine == null)
                {
                    Log.Info($"[Site {siteID}] Loading mapping for meter location to line into openXDA database...");
                    meterLocationLine = new MeterLocationLine();
                    meterLocationLine.MeterLocationID = meterLocation.ID;
                    meterLocationLine.LineID = line.ID;
                    meterLocationLine.ID = WebAPIHub.CreateRecord(xdaInfo.Address, "MeterLocationLine", JObject.FromObject(meterLocationLine), xdaInfo.User);
                }

                Log.Info($"[Site {siteID}] Loading mapping for meter to line into openXDA database...");
                // The meter-to-line mapping is always created, since the meter itself is new at
                // this point.
                MeterLine meterLine = new MeterLine();
                meterLine.MeterID = meter.ID;
                meterLine.LineID = line.ID;
                meterLine.LineName = site.siteName;
                meterLine.ID = WebAPIHub.CreateRecord(xdaInfo.Address, "MeterLine", JObject.FromObject(meterLine), xdaInfo.User);

                // Only a non-negative configured facility produces a facility mapping; -1 means
                // none.
                if (siteInfo.PQIFacility >= 0)
                {
                    Log.Info($"[Site {siteID}] Loading mapping for meter to PQI facility into openXDA database...");
                    MeterFacility meterFacility = new MeterFacility();
                    meterFacility.MeterID = meter.ID;
                    meterFacility.FacilityID = siteInfo.PQIFacility;
                    WebAPIHub.CreateRecord(xdaInfo.Address, "MeterFacility", JObject.FromObject(meterFacility), xdaInfo.User);
                }
            }

            return meter;
        }

        /// <summary>
        /// Stores the PQDIF bytes in openXDA under the given virtual path and returns the file
        /// group ID to process. A known path gets its blob created or replaced and keeps its
        /// original group. A new path gets a new FileGroup, DataFile and FileBlob, in that order,
        /// because each record needs the ID of the one before it.
        /// </summary>
        private int UploadFileData(XDAInfo xdaInfo, string filePath, byte[] fileData, Action<string> logger)
        {
            int hash = GetHashCode(filePath);
            DataFile dataFile = WebAPIHub.GetRecordsWhere(xdaInfo.Address, "DataFile", $"FilePathHash = {hash}", xdaInfo.User).Cast<DataFile>().FirstOrDefault(file => file.FilePath == filePath);
            FileBlob fileBlob;

            if (dataFile != null)
            {
                logger("Uploading PQDIF file data into openXDA...");

                fileBlob = WebAPIHub
                    .GetRecordsWhere(xdaInfo.Address, "FileBlob", $"DataFileID = {dataFile.ID}", xdaInfo.User)
                    .FirstOrDefault();

                if (fileBlob == null)
                {
                    fileBlob = new FileBlob() { DataFileID = dataFile.ID };
                    fileBlob.Blob = fileData;
                    WebAPIHub.CreateRecord(xdaInfo.Address, "FileBlob", JObject.FromObject(fileBlob), xdaInfo.User);
                }
                else
                {
                    fileBlob.Blob = fileData;
                    WebAPIHub.UpdateRecord(xdaInfo.Address, "FileBlob", JObject.FromObject(fileBlob), xdaInfo.User);
                }

                // The stored file size, times and group hash are left as they were; only the blob
                // content changes.
                return dataFile.FileGroupID;
            }

            logger("Uploading file group for PQDIF file into openXDA...");
            FileGroup fileGroup = new FileGroup();
            // The group hash is a CRC-32 of the file content, unlike the data file's hash, which
            // is taken over its path.
            fileGroup.FileHash = GetHashCode(fileData);
            fileGroup.ID = WebAPIHub.CreateRecord(xdaInfo.Address, "FileGroup", JObject.FromObject(fileGroup), xdaInfo.User);

            DateTime utcNow = DateTime.UtcNow;
            string timeZone = WebAPIHub.GetRecordsWhere(xdaInfo.Address, "Setting", $"Name = 'XDATimeZone'", xdaInfo.User)
                .Cast<Setting>()
                .Select(setting => setting.Value)
                .FirstOrDefault();

            // The XDATimeZone setting decides which time zone the file times are written in, with
            // UTC when the setting is absent. An ID that TimeZoneInfo cannot find throws, and that
            // aborts the current timer cycle.
            TimeZoneInfo xdaTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZone ?? "UTC");

            logger("Uploading data file for PQDIF file into openXDA...");
            dataFile = new DataFile();
            dataFile.FileGroupID = fileGroup.ID;
            dataFile.FilePath = filePath;
            dataFile.FilePathHash = GetHashCode(filePath);
            dataFile.FileSize = fileData.Length;
            dataFile.CreationTime = TimeZoneInfo.ConvertTimeFromUtc(utcNow, xdaTimeZone);
            dataFile.LastAccessTime = TimeZoneInfo.ConvertTimeFromUtc(utcNow, xdaTimeZone);
            dataFile.LastWriteTime = TimeZoneInfo.ConvertTimeFromUtc(utcNow, xdaTimeZone);
            dataFile.ID = WebAPIHub.CreateRecord(xdaInfo.Address, "DataFile", JObject.FromObject(dataFile), xdaInfo.User);

            logger("Uploading PQDIF file data into openXDA...");
            fileBlob = new FileBlob();
            fileBlob.DataFileID = dataFile.ID;
            fileBlob.Blob = fileData;
            fileBlob.ID = WebAPIHub.CreateRecord(xdaInfo.Address, "FileBlob", JObject.FromObject(fileBlob), xdaInfo.User);

            return fileGroup.ID;
        }

        /// <summary>
        /// Sends a JSON object with FileGroupID and MeterID; the meter is needed so that openXDA
        /// can link the file group to the right device.
        /// </summary>
        private void SendProcessSignal(XDAInfo xdaInfo, int meterID, int fileGroupID)
        {
            Dictionary<string, int> signal = new Dictionary<string, int>();
            signal.Add("FileGroupID", fileGroupID);
            signal.Add("MeterID", meterID);

            WebAPIHub.ProcessFileGroup(xdaInfo.Address, JObject.FromObject(signal), xdaInfo.User);
        }

        /// <summary>
        /// Checks run in order and the first match wins. Frequency gives Hertz, and the three THD
        /// characteristics give Percent. The power, reactive, apparent and energy families map to
        /// their units whatever is measured. Plain measurements such as RMS or Instantaneous depend
        /// on the measured quantity: for example, Voltage with RMS gives Volts, while Temperature
        /// with RMS or an unlisted characteristic gives None.
        /// </summary>
        private static QuantityUnits GetQuantityUnits(QuantityMeasured quantityMeasured, Guid quantityCharacteristic)
        {
            if (quantityCharacteristic == QuantityCharacteristic.Frequency)
                return QuantityUnits.Hertz;

            if (quantityCharacteristic == QuantityCharacteristic.TotalTHD)
                return QuantityUnits.Percent;

            if (quantityCharacteristic == QuantityCharacteristic.EvenTHD)
                return QuantityUnits.Percent;

            if (quantityCharacteristic == QuantityCharacteristic.OddTHD)
                return QuantityUnits.Percent;

            if (new[] {
                QuantityCharacteristic.P,
                QuantityCharacteristic.PDemand,
                QuantityCharacteristic.PPredDemand,
                QuantityCharacteristic.PPeakDemand,
                QuantityCharacteristic.PHarmonic,
                QuantityCharacteristic.PHarmonicUnsigned,
                QuantityCharacteristic.PFund
            }.Contains(quantityCharacteristic))
            {
                return QuantityUnits.Watts;
            }

            if (new[] {
                QuantityCharacteristic.Q,
                QuantityCharacteristic.QDemand,
                QuantityCharacteristic.QPredDemand,
                QuantityCharacteristic.QFund,
                QuantityCharacteristic.QPeakDemand
            }.Contains(quantityCharacteristic))
            {
                return QuantityUnits.Vars;
            }

            if (new[] {
                QuantityCharacteristic.S,
                QuantityCharacteristic.SDemand,
                QuantityCharacteristic.SPredDemand,
                QuantityCharacteristic.SVector,
                QuantityCharacteristic.SVectorFund,
                QuantityCharacteristic.SFund,
                QuantityCharacteristic.SArith,
                QuantityCharacteristic.SArithFund,
                QuantityCharacteristic.SPeakDemand
            }.Contains(quantityCharacteristic))
            {
                return QuantityUnits.VoltAmps;
            }

            if (new[] {
                QuantityCharacteristic.PIntg,
                QuantityCharacteristic.PIntgPos,
                QuantityCharacteristic.PIntgPosFund,
                QuantityCharacteristic.PIntgNeg,
                QuantityCharacteristic.PIntgNegFund,
                QuantityCharacteristic.PIVLIntg,
                QuantityCharacteristic.PIVLIntgPos,
                QuantityCharacteristic.PIVLIntgPosFund,
                QuantityCharacteristic.PIVLIntgNeg,
                QuantityCharacteristic.PIVLIntgNegFund
            }.Contains(quantityCharacteristic))
            {
                return QuantityUnits.WattHours;
            }

            if (new[] {
                QuantityCharacteristic.QIntg,
                QuantityCharacteristic.QIntgPos,
                QuantityCharacteristic.QIntgPosFund,
                QuantityCharacteristic.QIntgNegFund,
                QuantityCharacteristic.QIntgNeg,
                QuantityCharacteristic.QIVLIntg,
                QuantityCharacteristic.QIVLIntgPos,
                QuantityCharacteristic.QIVLIntgPosFund,
                QuantityCharacteristic.QIVLIntgNegFund,
                QuantityCharacteristic.QIVLIntgNeg
            }.Contains(quantityCharacteristic))
            {
                return QuantityUnits.VarHours;
            }

            if (new[] {
                QuantityCharacteristic.SIntg,
                QuantityCharacteristic.SIntgFund,
                QuantityCharacteristic.SIVLIntg,
                QuantityCharacteristic.SIVLIntgFund
            }.Contains(quantityCharacteristic))
            {
                return QuantityUnits.VoltAmpHours;
            }

            if (new[] {
                QuantityCharacteristic.Instantaneous,
                QuantityCharacteristic.Spectra,
                QuantityCharacteristic.Peak,
                QuantityCharacteristic.RMS,
                QuantityCharacteristic.HRMS,
                QuantityCharacteristic.ArithSum,
                QuantityCharacteristic.SPos,
                QuantityCharacteristic.SNeg,
                QuantityCharacteristic.SZero,
                QuantityCharacteristic.SpectraHGroup,
                QuantityCharacteristic.SpectraIGroup
            }.Contains(quantityCharacteristic))
            {
                if (quantityMeasured == QuantityMeasured.Voltage)
                    return QuantityUnits.Volts;

                if (quantityMeasured == QuantityMeasured.Current)
                    return QuantityUnits.Amps;

                if (quantityMeasured == QuantityMeasured.Power)
                    return QuantityUnits.Watts;

                if (quantityMeasured == QuantityMeasured.Energy)
                    return QuantityUnits.WattHours;
            }

            return QuantityUnits.None;
        }

        /// <summary>
        /// Any format other than Min, Max or Avg, including values this enum may add, is treated as
        /// a plain value series.
        /// </summary>
        private static Guid GetSeriesValueType(PQD.Format format)
        {
            switch (format)
            {
                case PQD.Format.Min:
                    return SeriesValueType.Min;
                case PQD.Format.Max:
                    return SeriesValueType.Max;
                case PQD.Format.Avg:
                    return SeriesValueType.Avg;
                default:
                    return SeriesValueType.Val;
            }
        }

        /// <summary>
        /// Reuses a definition only when the name, phase, measured quantity and quantity type all
        /// match, the series count is one more than the value types, and every value series matches
        /// in characteristic, units and value type in order. The time series must also have the
        /// same storage method. Otherwise it appends a new definition with a time series in seconds
        /// followed by one series per value type. Callers rely on this order: the time series
        /// first, then the value series in SeriesValueTypes order.
        /// </summary>
        private static ChannelDefinition GetChannel(DataSourceRecord dataSourceRecord, ChannelInfo channelInfo)
        {
            ChannelDefinition definition = dataSourceRecord.ChannelDefinitions
                .Where(channel => channel.ChannelName == channelInfo.ChannelName)
                .Where(channel => channel.Phase == channelInfo.Phase)
                .Where(channel => channel.QuantityMeasured == channelInfo.QuantityMeasured)
                .Where(channel => channel.QuantityTypeID == channelInfo.QuantityType)
                .Where(channel => channel.SeriesDefinitions.Count == channelInfo.SeriesValueTypes.Length + 1)
                .Where(channel => channel.SeriesDefinitions
                    .Skip(1)
                    .All(series => series.QuantityCharacteristicID == channelInfo.QuantityCharacteristic))
                .Where(channel => channel.SeriesDefinitions
                    .Skip(1)
                    .All(series => series.QuantityUnits == channelInfo.QuantityUnits))
                .Where(channel => channel.SeriesDefinitions
                    .Skip(1)
                    .Zip(channelInfo.SeriesValueTypes, (series, type) => series.ValueTypeID == type)
                    .All(b => b))
                .Where(channel => channel.SeriesDefinitions
                    .First()
                    .StorageMethodID == channelInfo.TimeStorageMethods)
                .FirstOrDefault();

            if (definition == null)
            {
                definition = dataSourceRecord.AddNewChannelDefinition();
                definition.ChannelName = channelInfo.ChannelName;
                definition.Phase = channelInfo.Phase;
                definition.QuantityMeasured = channelInfo.QuantityMeasured;
                definition.QuantityTypeID = channelInfo.QuantityType;

                SeriesDefinition timeSeriesDefinition = definition.AddNewSeriesDefinition();
                // The time series is always instantaneous time in seconds; only its storage method
                // varies, between explicit values for trends and timestamped events and a scaled
                // increment for events without timestamps.
                timeSeriesDefinition.QuantityCharacteristicID = QuantityCharacteristic.Instantaneous;
                timeSeriesDefinition.ValueTypeID = SeriesValueType.Time;
                timeSeriesDefinition.QuantityUnits = QuantityUnits.Seconds;
                timeSeriesDefinition.StorageMethodID = channelInfo.TimeStorageMethods;

                foreach (Guid seriesValueType in channelInfo.SeriesValueTypes)
                {
                    SeriesDefinition seriesDefinition = definition.AddNewSeriesDefinition();
                    seriesDefinition.QuantityCharacteristicID = channelInfo.QuantityCharacteristic;
                    seriesDefinition.ValueTypeID = seriesValueType;
                    seriesDefinition.QuantityUnits = channelInfo.QuantityUnits;
                }
            }

            return definition;
        }

        #endregion
    }
}
