// Stand-in for GSF.PQDIF.Logical.LogicalParser (Grid Solutions Framework): reads back what the
// stand-in LogicalWriter wrote, in the encoding described at the top of LogicalWriter.cs.

using System;
using System.IO;
using System.IO.Compression;
using GSF.PQDIF.Physical;

namespace GSF.PQDIF.Logical
{
    public class LogicalParser : IDisposable
    {
        #region [ Members ]

        private readonly Stream m_stream;
        private bool m_compressed;
        private DataSourceRecord m_dataSource;
        private ObservationRecord m_nextObservationRecord;

        #endregion

        #region [ Constructors ]

        public LogicalParser(Stream stream)
        {
            m_stream = stream;
        }

        #endregion

        #region [ Methods ]

        public bool HasNextObservationRecord()
        {
            while ((object)m_nextObservationRecord == null)
            {
                int tag = m_stream.ReadByte();

                if (tag < 0)
                    return false;

                byte[] length = new byte[sizeof(int)];
                m_stream.ReadExactly(length);
                byte[] body = new byte[BitConverter.ToInt32(length)];
                m_stream.ReadExactly(body);

                Stream source = new MemoryStream(body);

                if (m_compressed && tag != LogicalWriter.ContainerTag)
                    source = new ZLibStream(source, CompressionMode.Decompress);

                using (BinaryReader reader = new BinaryReader(source))
                {
                    if (tag == LogicalWriter.ContainerTag)
                    {
                        ReadString(reader);
                        CompressionStyle compressionStyle = (CompressionStyle)reader.ReadInt32();
                        CompressionAlgorithm compressionAlgorithm = (CompressionAlgorithm)reader.ReadInt32();
                        m_compressed = compressionStyle == CompressionStyle.RecordLevel && compressionAlgorithm == CompressionAlgorithm.Zlib;
                    }
                    else if (tag == LogicalWriter.DataSourceTag)
                    {
                        m_dataSource = ReadDataSource(reader);
                    }
                    else if (tag == LogicalWriter.ObservationTag)
                    {
                        m_nextObservationRecord = ReadObservation(reader, m_dataSource);
                    }
                }
            }

            return true;
        }

        public ObservationRecord NextObservationRecord()
        {
            if (!HasNextObservationRecord())
                return null;

            ObservationRecord observationRecord = m_nextObservationRecord;
            m_nextObservationRecord = null;
            return observationRecord;
        }

        /// <summary>
        /// This stub releases nothing here, and the stream stays open for its owner to dispose;
        /// GSF's parser instead disposes the physical parser it reads through.
        /// </summary>
        public void Dispose()
        {
        }

        private static DataSourceRecord ReadDataSource(BinaryReader reader)
        {
            DataSourceRecord dataSource = DataSourceRecord.CreateDataSourceRecord(ReadString(reader));
            int channelCount = reader.ReadInt32();

            for (int i = 0; i < channelCount; i++)
            {
                ChannelDefinition channelDefinition = dataSource.AddNewChannelDefinition();
                channelDefinition.ChannelName = ReadString(reader);
                channelDefinition.Phase = (Phase)reader.ReadInt32();
                channelDefinition.QuantityMeasured = (QuantityMeasured)reader.ReadInt32();
                channelDefinition.QuantityTypeID = new Guid(reader.ReadBytes(16));
                int seriesCount = reader.ReadInt32();

                for (int j = 0; j < seriesCount; j++)
                {
                    SeriesDefinition seriesDefinition = channelDefinition.AddNewSeriesDefinition();
                    seriesDefinition.QuantityCharacteristicID = new Guid(reader.ReadBytes(16));
                    seriesDefinition.ValueTypeID = new Guid(reader.ReadBytes(16));
                    seriesDefinition.QuantityUnits = (QuantityUnits)reader.ReadInt32();
                    seriesDefinition.StorageMethodID = (StorageMethods)reader.ReadInt32();
                }
            }

            return dataSource;
        }

        private static ObservationRecord ReadObservation(BinaryReader reader, DataSourceRecord dataSource)
        {
            ObservationRecord observationRecord = ObservationRecord.CreateObservationRecord(dataSource);
            observationRecord.Name = ReadString(reader);
            observationRecord.StartTime = new DateTime(reader.ReadInt64());
            int channelCount = reader.ReadInt32();

            for (int i = 0; i < channelCount; i++)
            {
                ChannelInstance channelInstance = observationRecord.AddNewChannelInstance(dataSource.ChannelDefinitions[reader.ReadInt32()]);
                int seriesCount = reader.ReadInt32();

                for (int j = 0; j < seriesCount; j++)
                {
                    SeriesInstance seriesInstance = channelInstance.AddNewSeriesInstance();
                    VectorElement scale = ReadElement(reader);
                    seriesInstance.SeriesValues = ReadElement(reader);

                    if ((object)scale != null)
                    {
                        seriesInstance.SeriesScale = new ScalarElement() { TypeOfValue = scale.TypeOfValue };
                        seriesInstance.SeriesScale.SetReal8(scale.Values[0]);
                    }
                }
            }

            return observationRecord;
        }

        private static VectorElement ReadElement(BinaryReader reader)
        {
            if (!reader.ReadBoolean())
                return null;

            VectorElement element = new VectorElement();
            element.TypeOfValue = (PhysicalType)reader.ReadInt32();
            element.Size = reader.ReadInt32();

            for (int i = 0; i < element.Size; i++)
                element.SetReal8(i, element.TypeOfValue == PhysicalType.Real4 ? reader.ReadSingle() : reader.ReadDouble());

            return element;
        }

        private static string ReadString(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        #endregion
    }
}
