/*
 * Runs both engines, PQView4DE and XDAPQVDL, end to end against a StandIns fixture. Each test
 * builds PQView sites with StandIns.Site, Event and Sample and writes them out. It then drives an
 * engine through the Engine wrapper, either by running a loader once or by starting its timers. It
 * checks the records the server on localhost:8989 received and the messages in the shared log. The
 * Jobs tests cover uploads, timers, configuration and SDK logging. The Rules tests cover how
 * channel keys map to PQDIF definitions and what happens to a site PQView lacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using GSF.PQDIF.Logical;
using GSF.Security.Model;
using log4net.Core;
using Newtonsoft.Json.Linq;
using openXDA.DataPusher;
using PQView.Core.Data;
using Xunit;

namespace PQViewXDA.Tests
{
    public class EngineTests
    {
        #region [ Jobs ]

        /// <summary>
        /// Starts the built program as its own process, with no Engine wrapper, so the real Start
        /// path runs. The test passes only if the program exits on its own and prints the licence
        /// refusal.
        /// </summary>
        [Theory]
        [InlineData("PQView4-DE.dll")]
        [InlineData("XDA-PQViewDataLoader.dll")]
        public void StartLogsTheLicenceRefusalAndExits(string program)
        {
            // Runs "dotnet <dll>" from the test output directory, with the temp folder as working
            // directory and standard output captured so it can be searched after exit.
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, program))
            {
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetTempPath()
            };

            using (Process process = Process.Start(startInfo))
            {
                // Waits at most 60 000 ms. A process still running is killed before the assertion
                // fails, so it does not outlive the test.
                bool exited = process.WaitForExit(60000);

                if (!exited)
                    process.Kill();

                Assert.True(exited);
                Assert.Contains("License is invalid or expired! Validity code: NOT_FOUND", process.StandardOutput.ReadToEnd());
            }
        }

        /// <summary>
        /// Writes one site with two events, runs LoadEvents, and decodes the single uploaded file.
        /// It then runs LoadEvents again to show the same event is not uploaded twice.
        /// </summary>
        [Theory]
        [InlineData("PQView4DE")]
        [InlineData("XDAPQVDL")]
        public void EventsOfTheLastTwoDaysBecomeOnePQDIFFileEach(string program)
        {
            using (StandIns standIns = new StandIns())
            {
                // One hour ago falls inside the window. The second event, three days old, must be
                // left out, which the Single calls below enforce.
                DateTime when = DateTime.UtcNow.AddHours(-1);
                standIns.WriteDatabase(StandIns.Site(5304, new[] { StandIns.Event(11, when), StandIns.Event(12, DateTime.UtcNow.AddDays(-3)) }));
                Engine engine = new Engine(program);
                engine.Run("LoadEvents");

                JObject dataFile = Assert.Single(standIns.Records("DataFile"));
                JObject fileGroup = Assert.Single(standIns.Records("FileGroup"));
                JObject processRequest = Assert.Single(standIns.Records("ProcessFileGroup"));
                // The name is the event time as yyyyMMddTHHmmssfff (8 date digits, T, 6 time
                // digits, 3 millisecond digits), then "-" and event ID 11, under the site's meter
                // key.
                Assert.Equal($"/pqview4/events/PQView4 5304/{when:yyyyMMddTHHmmssfff}-11.pqd", (string)dataFile["FilePath"]);
                // The chain must link up: the DataFile points at the FileGroup, and the process
                // request names that same group and the only Meter created.
                Assert.Equal((int)fileGroup["ID"], (int)dataFile["FileGroupID"]);
                Assert.Equal((int)fileGroup["ID"], (int)processRequest["FileGroupID"]);
                Assert.Equal((int)Assert.Single(standIns.Records("Meter"))["ID"], (int)processRequest["MeterID"]);

                ObservationRecord observation = standIns.Parse(dataFile);
                Assert.Equal("Sag", observation.Name);
                // The site's event has three records, but only the VoltageAN and CurrentBN
                // waveforms become channels; the RMS record is expected to produce none.
                Assert.Equal(new[] { "V AN", "I BN" }, observation.ChannelInstances.Select(instance => instance.Definition.ChannelName));
                Assert.Equal(new object[] { 0F, 0.001F, 0.002F }, observation.ChannelInstances[0].SeriesInstances[0].OriginalValues);
                Assert.Equal(new object[] { 1F, 2F, 3F }, observation.ChannelInstances[0].SeriesInstances[1].OriginalValues);
                Assert.Equal(new object[] { 1F, 3F, 1F }, observation.ChannelInstances[1].SeriesInstances[0].OriginalValues);
                // The CurrentBN record holds NaN, 4 and 5, 6 in two arrays. The expected values 4,
                // 5, 6 mean the leading NaN is dropped and the arrays are joined.
                Assert.Equal(new object[] { 4F, 5F, 6F }, observation.ChannelInstances[1].SeriesInstances[1].OriginalValues);

                // A second run over the same data must neither add a DataFile nor send a second
                // process request.
                engine.Run("LoadEvents");

                Assert.Single(standIns.Records("DataFile"));
                Assert.Single(standIns.Records("ProcessFileGroup"));
                // With the shipped settings only PQView4DE is expected to leave a PQDIF folder in
                // the working directory.
                Assert.Equal(program == "PQView4DE", Directory.Exists("PQDIF"));
            }
        }

        /// <summary>
        /// Starts both timers with no WriteDatabase call, so the working directory holds no
        /// pqview3.json. The test waits up to 30 s for two messages starting "Could not find file",
        /// one per timer, which shows a failing tick is logged rather than stopping the timers.
        /// </summary>
        [Theory]
        [InlineData("PQView4DE")]
        [InlineData("XDAPQVDL")]
        public void ATimerTickThatCannotConnectIsLoggedAndTheTimersGoOn(string program)
        {
            using (StandIns standIns = new StandIns())
            {
                Engine engine = new Engine(program);

                try
                {
                    engine.Call("StartEventTimer");
                    engine.Call("StartTrendingTimer");

                    Assert.True(SpinWait.SpinUntil(() => standIns.Messages().Count(message => message.StartsWith("Could not find file")) == 2, 30000));
                }
                finally
                {
                    // Disconnect runs inside the using block, so the timers lose their connections
                    // before StandIns deletes the working directory and stops the server.
                    engine.Disconnect();
                }
            }
        }

        /// <summary>
        /// Both timers start at once over two new sites. Only one meter per site may appear even
        /// though both timers may create it.
        /// </summary>
        [Theory]
        [InlineData("PQView4DE")]
        [InlineData("XDAPQVDL")]
        public void TimersStartingTogetherCreateANewSitesMeterOnce(string program)
        {
            using (StandIns standIns = new StandIns())
            {
                standIns.WriteDatabase(StandIns.Site(7379), StandIns.Site(5304));
                Engine engine = new Engine(program);

                try
                {
                    engine.Call("StartEventTimer");
                    engine.Call("StartTrendingTimer");

                    // Waits up to 60 s for one "Loaded " message from each timer. The sorted
                    // AssetKeys must be exactly the two site keys, so a duplicate meter fails the
                    // test.
                    Assert.True(SpinWait.SpinUntil(() => standIns.Messages().Count(message => message.StartsWith("Loaded ")) == 2, 60000));
                    Assert.Equal(new[] { "PQView4 5304", "PQView4 7379" }, standIns.Records("Meter").Select(meter => (string)meter["AssetKey"]).OrderBy(key => key));
                }
                finally
                {
                    engine.Disconnect();
                }
            }
        }

        /// <summary>
        /// Turns on DumpPQDIF in this test's copy of the settings, runs XDAPQVDL's LoadEvents, and
        /// compares the local file with the uploaded blob byte for byte.
        /// </summary>
        [Fact]
        public void DumpPQDIFWritesTheLocalCopyOfEachFile()
        {
            using (StandIns standIns = new StandIns())
            {
                DateTime when = DateTime.UtcNow.AddHours(-1);
                standIns.WriteDatabase(StandIns.Site(5304, new[] { StandIns.Event(11, when) }));
                // Single throws unless the copied settings contain exactly one DumpPQDIF element.
                // The edit is saved before the engine is created.
                standIns.EditConfiguration(configuration => configuration.Descendants("DumpPQDIF").Single().Value = "true");
                new Engine("XDAPQVDL").Run("LoadEvents");

                // The path is relative to the fixture's working directory: PQDIF, then the meter
                // key, then the same file name as the uploaded DataFile.
                string localPath = Path.Combine("PQDIF", "PQView4 5304", $"{when:yyyyMMddTHHmmssfff}-11.pqd");
                Assert.Equal(standIns.Blob(Assert.Single(standIns.Records("DataFile"))), File.ReadAllBytes(localPath));
            }
        }

        /// <summary>
        /// Checks that trend samples are grouped into one PQDIF file per UTC day. Unchanged data is
        /// skipped, and a changed day replaces its existing blob rather than adding another.
        /// </summary>
        [Theory]
        [InlineData("PQView4DE")]
        [InlineData("XDAPQVDL")]
        public void TrendsOfTodayAndYesterdayBecomeOnePQDIFFileADay(string program)
        {
            using (StandIns standIns = new StandIns())
            {
                // Midnight UTC of today. The samples are offsets from it, so their times within
                // the day are known exactly.
                DateTime today = DateTime.UtcNow.Date;
                DateTime yesterday = today.AddDays(-1);

                // Today at 01:00 has all four formats and today at 02:00 has only Avg, which
                // leaves a gap in Min, Max and Val. Yesterday at 05:00 has one Avg.
                List<object> samples = new List<object>()
                {
                    StandIns.Sample(today.AddHours(1), "Min", 118.0),
                    StandIns.Sample(today.AddHours(1), "Max", 122.0),
                    StandIns.Sample(today.AddHours(1), "Avg", 120.0),
                    StandIns.Sample(today.AddHours(1), "Val", 121.0),
                    StandIns.Sample(today.AddHours(2), "Avg", 119.0),
                    StandIns.Sample(yesterday.AddHours(5), "Avg", 117.0)
                };

                standIns.WriteDatabase(StandIns.Site(5304, samples: samples.ToArray()));
                Engine engine = new Engine(program);
                engine.Run("LoadTrends");

                List<JObject> dataFiles = standIns.Records("DataFile");
                // Today's file is expected first. Its name is the day's midnight, so the time part
                // is always 000000.
                Assert.Equal(new[] { $"/pqview4/trends/PQView4 5304/{today:yyyyMMddTHHmmss}.pqd", $"/pqview4/trends/PQView4 5304/{yesterday:yyyyMMddTHHmmss}.pqd" }, dataFiles.Select(file => (string)file["FilePath"]));
                Assert.Equal(2, standIns.Records("ProcessFileGroup").Count);

                ChannelInstance channel = Assert.Single(standIns.Parse(dataFiles[0]).ChannelInstances);
                Assert.Equal("Va RMS", channel.Definition.ChannelName);
                Assert.Equal(new[] { SeriesValueType.Time, SeriesValueType.Min, SeriesValueType.Max, SeriesValueType.Avg, SeriesValueType.Val }, channel.Definition.SeriesDefinitions.Select(series => series.ValueTypeID));
                // The time series holds seconds since midnight: 01:00 gives 3600 and 02:00 gives
                // 7200.
                Assert.Equal(new object[] { 3600.0, 7200.0 }, channel.SeriesInstances[0].OriginalValues);
                // Min has a value only at 01:00, so the 02:00 slot is NaN rather than being left
                // out.
                Assert.Equal(new object[] { 118.0, double.NaN }, channel.SeriesInstances[1].OriginalValues);
                Assert.Equal(new object[] { 120.0, 119.0 }, channel.SeriesInstances[3].OriginalValues);

                // Nothing changed, so no process request may be added. Each of the two day files
                // logs "No change detected".
                engine.Run("LoadTrends");

                Assert.Equal(2, standIns.Records("ProcessFileGroup").Count);
                Assert.Equal(2, standIns.Messages().Count(message => message.EndsWith("No change detected in PQDIF file.")));

                // Adds a third sample to today only. WriteDatabase rewrites the whole file, so the
                // earlier samples must be passed again.
                samples.Add(StandIns.Sample(today.AddHours(3), "Avg", 118.5));
                standIns.WriteDatabase(StandIns.Site(5304, samples: samples.ToArray()));
                engine.Run("LoadTrends");

                Assert.Equal(3, standIns.Records("ProcessFileGroup").Count);
                // Still two blobs: today's blob is replaced through an update, not added. Only
                // today's group is processed again, giving three requests in all.
                Assert.Equal(2, standIns.Records("FileBlob").Count);
                // dataFiles[0] is the list read before this run, but Parse finds the blob by
                // DataFileID, so it decodes the updated blob with three times.
                Assert.Equal(3, standIns.Parse(dataFiles[0]).ChannelInstances[0].SeriesInstances[0].OriginalValues.Count);
            }
        }

        /// <summary>
        /// Checks which records each new site gets, and that a site tied to existing records reuses
        /// them. A second run must create nothing more.
        /// </summary>
        [Theory]
        [InlineData("PQView4DE")]
        [InlineData("XDAPQVDL")]
        public void NewSitesGetTheirMeterRecordsAndKnownMetersAreReused(string program)
        {
            using (StandIns standIns = new StandIns())
            {
                UserAccount user = new UserAccount() { Name = "test", Password = "test" };
                // The server numbers IDs per table from one, so on an empty server stationID and
                // lineID are both 1.
                int stationID = WebAPIHub.CreateRecord("http://localhost:8989/", "MeterLocation", JObject.FromObject(new { AssetKey = "S5278" }), user);
                int lineID = WebAPIHub.CreateRecord("http://localhost:8989/", "Line", JObject.FromObject(new { AssetKey = "L5355" }), user);
                standIns.WriteDatabase(StandIns.Site(7379), StandIns.Site(5304), StandIns.Site(6438));
                Engine engine = new Engine(program);
                engine.Run("LoadEvents");

                Dictionary<string, JObject> meters = standIns.Records("Meter").ToDictionary(meter => (string)meter["AssetKey"]);
                Assert.Equal(new[] { "PQView4 5304", "PQView4 6438", "PQView4 7379" }, meters.Keys.OrderBy(key => key));
                // Name and Description come from siteName and extendedSiteName, Make from the
                // Vendor property, and Model is expected to be "Unknown".
                Assert.Equal(new[] { "Site 5304", "Feeder of site 5304", "Dranetz", "Unknown" }, new[] { "Name", "Description", "Make", "Model" }.Select(name => (string)meters["PQView4 5304"][name]));

                JObject location = standIns.Records("MeterLocation").Single(record => (int)record["ID"] == (int)meters["PQView4 5304"]["MeterLocationID"]);
                // The new location takes the meter's key and the site's Latitude and Longitude
                // properties (35.25 and -84.5).
                Assert.Equal(("PQView4 5304", 35.25, -84.5), ((string)location["AssetKey"], (double)location["Latitude"], (double)location["Longitude"]));
                // Site 6438 must reuse the pre-created location rather than get a new one.
                Assert.Equal(stationID, (int)meters["PQView4 6438"]["MeterLocationID"]);

                List<JObject> lines = standIns.Records("Line");
                // Three lines in all: L5355 plus one new line each for 5304 and 7379. 6438 gets
                // none of its own.
                Assert.Equal(3, lines.Count);
                // VoltageKV is nominalBaseVLL in kV (13800 gives 13.8), and Length comes from the
                // "Line Length" property (12.5).
                Assert.Contains(lines, line => (string)line["AssetKey"] == "PQView4 5304" && (double)line["VoltageKV"] == 13.8 && (double)line["Length"] == 12.5);

                // ToDictionary throws on a repeated MeterID, so a meter with two MeterLine records
                // fails here. The next line requires exactly one per meter.
                Dictionary<int, int> meterLines = standIns.Records("MeterLine").ToDictionary(record => (int)record["MeterID"], record => (int)record["LineID"]);
                Assert.Equal(meters.Values.Select(meter => (int)meter["ID"]).OrderBy(id => id), meterLines.Keys.OrderBy(id => id));
                Assert.Equal(lineID, meterLines[(int)meters["PQView4 6438"]["ID"]]);
                Assert.Contains(standIns.Records("MeterLocationLine"), record => (int)record["MeterLocationID"] == stationID && (int)record["LineID"] == lineID);

                JObject facility = Assert.Single(standIns.Records("MeterFacility"));
                // Only 5304 gets a facility link, with FacilityID 299.
                Assert.Equal(((int)meters["PQView4 5304"]["ID"], 299), ((int)facility["MeterID"], (int)facility["FacilityID"]));

                // A second run must add no meters or meter lines, so known meters are found by key
                // and reused.
                engine.Run("LoadEvents");

                Assert.Equal(3, standIns.Records("Meter").Count);
                Assert.Equal(3, standIns.Records("MeterLine").Count);
            }
        }

        /// <summary>
        /// Calls the configuration readers directly on a hand-made XDocument, with no StandIns, so
        /// no file or server is involved.
        /// </summary>
        [Fact]
        public void ConfigurationFallsBackToDefaultsAndSkipsSitesWithoutANumericID()
        {
            // TrendPollingHours is not a number, EventPollingMinutes is missing, one site has a
            // non-numeric SiteID, and the other lacks PQIFacility.
            XDocument configuration = XDocument.Parse(
                "<Configuration><PQViewInfo><TrendPollingHours>often</TrendPollingHours></PQViewInfo>" +
                "<SiteInfo><SiteID>north</SiteID></SiteInfo><SiteInfo><SiteID>42</SiteID><StationKey>S1</StationKey></SiteInfo></Configuration>");

            Engine engine = new Engine("XDAPQVDL");
            object pqViewInfo = engine.Call("GetPQViewInfo", configuration);
            object site = Assert.Single((IEnumerable<object>)engine.Call("GetSiteList", configuration));

            // Missing or unreadable values fall back to 5 minutes for events and 12 hours for
            // trends.
            Assert.Equal(5.0D, pqViewInfo.GetType().GetField("EventPollingMinutes").GetValue(pqViewInfo));
            Assert.Equal(12.0D, pqViewInfo.GetType().GetField("TrendPollingHours").GetValue(pqViewInfo));
            // Only site 42 remains. PQIFacility defaults to -1 when absent, and DumpPQDIF to
            // false.
            Assert.Equal((42, "S1", -1), ((int)site.GetType().GetProperty("SiteID").GetValue(site), (string)site.GetType().GetProperty("StationKey").GetValue(site), (int)site.GetType().GetProperty("PQIFacility").GetValue(site)));
            Assert.False((bool)engine.Call("GetDumpPQDIF", configuration));
        }

        /// <summary>
        /// Checks that messages from the PQView SDK connection classes are written to the log with
        /// a prefix and at a level chosen by message kind.
        /// </summary>
        [Fact]
        public void PQViewSDKMessagesReachTheLogAtTheirMappedLevel()
        {
            using (StandIns standIns = new StandIns())
            {
                standIns.WriteDatabase(StandIns.Site(5304));
                // The engine is created only for the effect of constructing it and is not used
                // afterwards. The calls below go through a separate PQViewConnections.
                new Engine("XDAPQVDL");
                PQViewConnections connections = new PQViewConnections();
                connections.Connect(0, "PQView3Connection", "Initial Catalog=pqview3");
                connections.GetSiteName(0, 5304, true);

                // Expects an Info message carrying the SDK text "Opened connection 0", and a Debug
                // message naming the GetSiteName context.
                LoggingEvent[] events = StandIns.Log.GetEvents();
                Assert.Contains(events, loggingEvent => loggingEvent.Level == Level.Info && loggingEvent.RenderedMessage.StartsWith("PQView4 SDK logged a message:") && loggingEvent.RenderedMessage.Contains("Opened connection 0"));
                Assert.Contains(events, loggingEvent => loggingEvent.Level == Level.Debug && loggingEvent.RenderedMessage.Contains("Context: GetSiteName"));
            }
        }

        #endregion

        #region [ Rules ]

        /// <summary>
        /// Feeds channel keys to GetChannel and compares the resulting definitions with the
        /// expected phase, quantity, characteristic and units for each key in the table.
        /// </summary>
        [Theory]
        [InlineData("PQView4DE")]
        [InlineData("XDAPQVDL")]
        public void ChannelKeysGiveThePhaseQuantityCharacteristicAndUnits(string program)
        {
            (int Key, Phase Phase, QuantityMeasured Quantity, Guid Characteristic, QuantityUnits Units)[] channels =
            {
                (0x2012, Phase.BN, QuantityMeasured.Current, QuantityCharacteristic.Instantaneous, QuantityUnits.Amps),
                (0x1096, Phase.CA, QuantityMeasured.Voltage, QuantityCharacteristic.Frequency, QuantityUnits.Hertz),
                (0x1063, Phase.CN, QuantityMeasured.Voltage, QuantityCharacteristic.TotalTHD, QuantityUnits.Percent),
                (0x3304, Phase.AB, QuantityMeasured.Power, QuantityCharacteristic.P, QuantityUnits.Watts),
                (0x5415, Phase.BC, QuantityMeasured.Energy, QuantityCharacteristic.PIntg, QuantityUnits.WattHours),
                (0x6501B, Phase.LineToNeutralAverage, QuantityMeasured.Status, QuantityCharacteristic.Instantaneous, QuantityUnits.None),
                (0x7000, Phase.None, QuantityMeasured.None, QuantityCharacteristic.None, QuantityUnits.None)
            };

            Engine engine = new Engine(program);
            DataSourceRecord dataSource = DataSourceRecord.CreateDataSourceRecord("rules");
            // Each call builds a record with only a ChannelID and empty samples, so the definition
            // depends on the key alone. All calls share one DataSourceRecord.
            Func<int, ChannelDefinition> getChannel = key => (ChannelDefinition)engine.Call("GetChannel", dataSource, new EventTrend.Record() { ChannelID = key, Samples = new EventTrend.RecordSamples() });

            foreach (var channel in channels)
            {
                ChannelDefinition definition = getChannel(channel.Key);
                Assert.Equal((channel.Phase, channel.Quantity, QuantityType.WaveForm), (definition.Phase, definition.QuantityMeasured, definition.QuantityTypeID));
                Assert.Equal((channel.Characteristic, channel.Units), (definition.SeriesDefinitions[1].QuantityCharacteristicID, definition.SeriesDefinitions[1].QuantityUnits));
                // Series 0 is always time, in seconds, stored Scaled and Increment; series 1
                // carries the quantity.
                Assert.Equal((QuantityUnits.Seconds, StorageMethods.Scaled | StorageMethods.Increment), (definition.SeriesDefinitions[0].QuantityUnits, definition.SeriesDefinitions[0].StorageMethodID));
            }

            // Seven distinct keys give exactly seven definitions, so each new key adds one
            // definition to the data source.
            Assert.Equal(channels.Length, dataSource.ChannelDefinitions.Count);
            // Asking again for the first key must return the existing definition object, not add a
            // new one.
            Assert.Same(dataSource.ChannelDefinitions[0], getChannel(channels[0].Key));
        }

        /// <summary>
        /// Checks that a configured site absent from PQView is logged and skipped by both loaders.
        /// </summary>
        [Theory]
        [InlineData("PQView4DE")]
        [InlineData("XDAPQVDL")]
        public void ASiteMissingFromPQViewGetsNoMeterAndNoUpload(string program)
        {
            using (StandIns standIns = new StandIns())
            {
                // With no arguments the written database has an empty Sites array.
                standIns.WriteDatabase();
                Engine engine = new Engine(program);
                engine.Run("LoadEvents");
                engine.Run("LoadTrends");

                Assert.Empty(standIns.Records("Meter"));
                Assert.Empty(standIns.Records("DataFile"));
                Assert.Contains("[Site 5304] Site not found in PQView database!", standIns.Messages());
            }
        }

        #endregion
    }
}
