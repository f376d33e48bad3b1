/*
 * Builds the surroundings the engine tests run in and a reflection wrapper that drives the
 * engines' non-public members. StandIns gives each test a new temporary working directory with a
 * copy of xda-pqvdl-config.xml. It also starts an XDAServer on localhost:8989, clears the shared
 * log, writes sites to pqview3.json, and reads back stored records, decoding uploaded blobs as
 * PQDIF. Engine creates a PQView4DE or XDAPQVDL DataExportEngine, fills its connection fields, and
 * calls its methods by name. The working directory, the port and the static log belong to the
 * whole process, so parallel test runs are turned off and each StandIns must be disposed before
 * the next is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using GSF.PQDIF.Logical;
using log4net;
using log4net.Appender;
using log4net.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using openXDA.Server;
using PQView.Core.Data;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PQViewXDA.Tests
{
    /// <summary>
    /// What a test runs the engines against: a working directory of its own with the stand-in PQView database
    /// and XDA-PQViewDataLoader's shipped settings, the openXDA stand-in on localhost:8989, and the engines' log.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        #region [ Members ]

        public const int VoltageAN = 0x1011;      // voltage, instantaneous, phase AN
        public const int CurrentBN = 0x2012;      // current, instantaneous, phase BN
        public const int RMSVoltageAN = 0x1041;   // voltage, RMS, phase AN

        /// <summary>
        /// One appender for the whole test run, cleared by each StandIns. Fixing the message keeps
        /// each event's rendered text as it was when logged.
        /// </summary>
        public static readonly MemoryAppender Log = new MemoryAppender() { Fix = log4net.Core.FixFlags.Message };

        /// <summary>
        /// Read when the instance is created, before the constructor changes directory, so Dispose
        /// can restore it.
        /// </summary>
        private readonly string m_previousDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// A new GUID per instance, so no two tests share files.
        /// </summary>
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly XDAServer m_server = new XDAServer("http://localhost:8989/");

        #endregion

        #region [ Constructors ]

        /// <summary>
        /// Runs once, before the first StandIns, attaching Log to the log4net repository of the
        /// PQView4DE assembly.
        /// </summary>
        static StandIns()
        {
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(PQView4DE.DataExportEngine).Assembly), Log);
        }

        public StandIns()
        {
            Directory.CreateDirectory(m_directory);
            // Each test edits only its own copy, so EditConfiguration changes never reach later
            // tests.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "xda-pqvdl-config.xml"), Path.Combine(m_directory, "xda-pqvdl-config.xml"));
            // From here on, relative paths such as pqview3.json, xda-pqvdl-config.xml and the
            // tests' PQDIF folder resolve inside this directory.
            Environment.CurrentDirectory = m_directory;
            Log.Clear();
            m_server.Start();
        }

        #endregion

        #region [ Methods ]

        public List<JObject> Records(string table) => m_server.Records(table);

        public string[] Messages() => Log.GetEvents().Select(loggingEvent => loggingEvent.RenderedMessage).ToArray();

        /// <summary>
        /// The FileBlob is found by its DataFileID, so a blob replaced through an update is read
        /// afresh. Single throws if the file has no blob or more than one.
        /// </summary>
        public byte[] Blob(JObject dataFile) => Records("FileBlob").Single(blob => (int)blob["DataFileID"] == (int)dataFile["ID"])["Blob"].ToObject<byte[]>();

        public ObservationRecord Parse(JObject dataFile)
        {
            // Decodes only the first observation record of the blob.
            using (LogicalParser parser = new LogicalParser(new MemoryStream(Blob(dataFile))))
                return parser.NextObservationRecord();
        }

        public void WriteDatabase(params object[] sites)
        {
            // NaN and infinities, such as the leading NaN in Event's CurrentBN record, are written
            // as JSON strings, since JSON has no literal for them.
            JsonSerializerSettings settings = new JsonSerializerSettings() { FloatFormatHandling = FloatFormatHandling.String };
            // Each call replaces the whole file, so a test must pass every site and sample again
            // to change one.
            File.WriteAllText("pqview3.json", JsonConvert.SerializeObject(new { Sites = sites }, settings));
        }

        public void EditConfiguration(Action<XDocument> edit)
        {
            // Loads and saves the copy in the working directory, so it must be called while this
            // StandIns is current.
            XDocument configuration = XDocument.Load("xda-pqvdl-config.xml");
            edit(configuration);
            configuration.Save("xda-pqvdl-config.xml");
        }

        public void Dispose()
        {
            // Closing the server first ends its listening loop. The directory is then left before
            // being deleted, because a process's current directory cannot always be removed.
            m_server.Dispose();
            Environment.CurrentDirectory = m_previousDirectory;
            Directory.Delete(m_directory, true);
        }

        /// <summary>
        /// One PQView site whose values feed the meter, location and line checks: nominalBaseVLL
        /// 13800, Latitude 35.25, Longitude -84.5, Line Length 12.5 and Vendor Dranetz. It has
        /// three named channels, and no events or samples unless given.
        /// </summary>
        public static object Site(int siteID, object[] events = null, object[] samples = null) => new
        {
            ID = siteID,
            siteName = $"Site {siteID}",
            extendedSiteName = $"Feeder of site {siteID}",
            nominalBaseVLL = 13800.0,
            Properties = new Dictionary<string, object>()
            {
                ["Latitude"] = new { ValueNumber = 35.25 },
                ["Longitude"] = new { ValueNumber = -84.5 },
                ["Line Length"] = new { ValueNumber = 12.5 },
                ["Vendor"] = new { ValueText = "Dranetz" }
            },
            Channels = new Dictionary<int, string>() { [VoltageAN] = "Va", [CurrentBN] = "Ib", [RMSVoltageAN] = "Va RMS" },
            Events = events ?? new object[0],
            Samples = samples ?? new object[0]
        };

        /// <summary>
        /// An event with a waveform that has timestamps, an evenly sampled one (led by a NaN) and an RMS record.
        /// </summary>
        public static object Event(int eventID, DateTime whenUTC) => new
        {
            EventID = eventID,
            EventType = "Sag",
            Category = "RMSVar",
            WhenUTC = whenUTC,
            WhenLocal = whenUTC.AddHours(-5),
            Records = new object[]
            {
                new { ChannelID = VoltageAN, SamplePeriod = 0.001, Samples = new { Timestamps = new[] { new[] { 0F, 0.001F, 0.002F } }, Values = new[] { new[] { 1F, 2F, 3F } } } },
                new { ChannelID = CurrentBN, SamplePeriod = 0.0005, Samples = new { Timestamps = (float[][])null, Values = new[] { new[] { float.NaN, 4F }, new[] { 5F, 6F } } } },
                new { ChannelID = RMSVoltageAN, SamplePeriod = 0.5, Samples = new { Timestamps = (float[][])null, Values = new[] { new[] { 120F } } } }
            }
        };

        /// <summary>
        /// One trend sample on the RMSVoltageAN channel. Format is Min, Max, Avg or Val, T is its
        /// time and S its value.
        /// </summary>
        public static object Sample(DateTime time, string format, double value) => new { Channel = RMSVoltageAN, Format = format, T = time, S = value };

        #endregion
    }

    /// <summary>
    /// One of the two engines, with the connections that Start() sets after the licence check.
    /// </summary>
    public class Engine
    {
        /// <summary>
        /// Static is included so the same flags find both instance fields and methods of either
        /// engine.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// PQView4DE uses Connections alone, while XDAPQVDL has separate EventConnections and
        /// TrendConnections.
        /// </summary>
        private static readonly string[] ConnectionFields = { "Connections", "EventConnections", "TrendConnections" };

        private readonly object m_engine;

        public Engine(string program)
        {
            // The cast gives both branches of the conditional a common type.
            m_engine = program == "PQView4DE" ? new PQView4DE.DataExportEngine() : (object)new XDAPQVDL.DataExportEngine();

            // Start, which normally sets these fields, is never called here. The ?. skips names an
            // engine type does not have.
            foreach (string field in ConnectionFields)
                m_engine.GetType().GetField(field, Private)?.SetValue(m_engine, new PQViewConnections());
        }

        /// <summary>
        /// Takes the engine's connections away, so that a timer tick after the test changes nothing.
        /// </summary>
        public void Disconnect()
        {
            foreach (string field in ConnectionFields)
                m_engine.GetType().GetField(field, Private)?.SetValue(m_engine, null);
        }

        /// <summary>
        /// Runs a loader as its timer does: connect to the PQView database, load, close the connection.
        /// </summary>
        public void Run(string loader)
        {
            // PQView4DE always uses its single Connections field. XDAPQVDL uses EventConnections
            // for LoadEvents and TrendConnections for any other loader.
            string field = m_engine is PQView4DE.DataExportEngine ? "Connections" : loader == "LoadEvents" ? "EventConnections" : "TrendConnections";
            PQViewConnections connections = (PQViewConnections)m_engine.GetType().GetField(field, Private).GetValue(m_engine);
            // The ID that Connect returns is the one closed in finally, so the connection is
            // closed even when the loader throws.
            int connectionID = connections.Connect(0, "PQView3Connection", "Data Source=localhost; Initial Catalog=pqview3");

            try
            {
                Call(loader);
            }
            finally
            {
                connections.CloseConnection(connectionID);
            }
        }

        public object Call(string method, params object[] args)
        {
            // Argument types come from GetType, so no argument may be null. The method is looked
            // up by these runtime types.
            Type[] types = args.Select(arg => arg.GetType()).ToArray();
            // GetMethod gives null when nothing matches, and Invoke wraps an exception thrown by
            // the method in a TargetInvocationException.
            return m_engine.GetType().GetMethod(method, Private, types).Invoke(m_engine, args);
        }
    }
}
