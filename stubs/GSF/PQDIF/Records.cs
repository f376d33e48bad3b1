// Stand-in for the records of GSF.PQDIF.Logical (Grid Solutions Framework): only the members the engines call.

using System;
using System.Collections.Generic;
using System.Linq;
using GSF.PQDIF.Physical;

namespace GSF.PQDIF.Logical
{
    public class ContainerRecord
    {
        public string FileName { get; set; }

        public CompressionStyle CompressionStyle { get; set; }

        public CompressionAlgorithm CompressionAlgorithm { get; set; }

        public static ContainerRecord CreateContainerRecord()
        {
            return new ContainerRecord();
        }
    }

    public class DataSourceRecord
    {
        internal string Name;

        public IList<ChannelDefinition> ChannelDefinitions { get; } = new List<ChannelDefinition>();

        public ChannelDefinition AddNewChannelDefinition()
        {
            ChannelDefinition channelDefinition = new ChannelDefinition();
            ChannelDefinitions.Add(channelDefinition);
            return channelDefinition;
        }

        public static DataSourceRecord CreateDataSourceRecord(string dataSourceName)
        {
            return new DataSourceRecord() { Name = dataSourceName };
        }
    }

    public class ChannelDefinition
    {
        internal ChannelDefinition()
        {
        }

        public string ChannelName { get; set; }

        public Phase Phase { get; set; }

        public QuantityMeasured QuantityMeasured { get; set; }

        public Guid QuantityTypeID { get; set; }

        public IList<SeriesDefinition> SeriesDefinitions { get; } = new List<SeriesDefinition>();

        public SeriesDefinition AddNewSeriesDefinition()
        {
            SeriesDefinition seriesDefinition = new SeriesDefinition();
            SeriesDefinitions.Add(seriesDefinition);
            return seriesDefinition;
        }
    }

    public class SeriesDefinition
    {
        internal SeriesDefinition()
        {
        }

        public Guid QuantityCharacteristicID { get; set; }

        public Guid ValueTypeID { get; set; }

        public QuantityUnits QuantityUnits { get; set; }

        public StorageMethods StorageMethodID { get; set; }
    }

    public class ObservationRecord
    {
        private ObservationRecord(DataSourceRecord dataSource)
        {
            DataSource = dataSource;
        }

        public string Name { get; set; }

        public DateTime StartTime { get; set; }

        public DataSourceRecord DataSource { get; }

        public IList<ChannelInstance> ChannelInstances { get; } = new List<ChannelInstance>();

        public ChannelInstance AddNewChannelInstance(ChannelDefinition channelDefinition)
        {
            ChannelInstance channelInstance = new ChannelInstance(channelDefinition);
            ChannelInstances.Add(channelInstance);
            return channelInstance;
        }

        /// <summary>
        /// The monitorSettings argument is ignored in this stub, so the observation keeps only its
        /// data source; in GSF the monitor settings record passed here is linked to the
        /// observation.
        /// </summary>
        public static ObservationRecord CreateObservationRecord(DataSourceRecord dataSource, object monitorSettings = null)
        {
            return new ObservationRecord(dataSource);
        }
    }

    public class ChannelInstance
    {
        internal ChannelInstance(ChannelDefinition definition)
        {
            Definition = definition;
        }

        public ChannelDefinition Definition { get; }

        public IList<SeriesInstance> SeriesInstances { get; } = new List<SeriesInstance>();

        public SeriesInstance AddNewSeriesInstance()
        {
            SeriesInstance seriesInstance = new SeriesInstance();
            SeriesInstances.Add(seriesInstance);
            return seriesInstance;
        }
    }

    public class SeriesInstance
    {
        internal SeriesInstance()
        {
        }

        public ScalarElement SeriesScale { get; set; }

        public VectorElement SeriesValues { get; set; }

        /// <summary>
        /// The stored values, each as the type it was stored in.
        /// </summary>
        public IList<object> OriginalValues => (object)SeriesValues == null
            ? new List<object>()
            : SeriesValues.Values.Select(value => SeriesValues.TypeOfValue == PhysicalType.Real4 ? (object)(float)value : value).ToList();
    }
}
