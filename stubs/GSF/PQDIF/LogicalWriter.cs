// Stand-in for GSF.PQDIF.Logical.LogicalWriter (Grid Solutions Framework).
//
// The stand-in's own compact binary encoding, PQDIF's record structure in spirit (not the IEEE 1159.3 byte layout):
//   file              := record*
//   record            := tag:byte length:int32 body:byte[length]      tag: 1 container, 2 data source, 3 observation
//   container         := FileName:string CompressionStyle:int32 CompressionAlgorithm:int32
//   data source       := Name:string count:int32 channelDefinition*
//   channelDefinition := ChannelName:string Phase:int32 QuantityMeasured:int32 QuantityTypeID:guid count:int32 seriesDefinition*
//   seriesDefinition  := QuantityCharacteristicID:guid ValueTypeID:guid QuantityUnits:int32 StorageMethodID:int32
//   observation       := Name:string StartTime:int64 (ticks) count:int32 channelInstance*
//   channelInstance   := definition index in the data source:int32 count:int32 seriesInstance*
//   seriesInstance    := SeriesScale:element SeriesValues:element
//   element           := present:bool [TypeOfValue:int32 count:int32 value*]   (Real4 as float32, Real8 as float64)
//   string            := present:bool [length-prefixed UTF-8]
// An observation belongs to the data source record written before it. When the container asks for
// RecordLevel compression with Zlib, the body of every record after it is a zlib stream.

using System;
using System.IO;
using System.IO.Compression;
using GSF.PQDIF.Physical;

namespace GSF.PQDIF.Logical
{
    public class LogicalWriter : IDisposable
    {
        #region [ Members ]

        internal const byte ContainerTag = 1;
        internal const byte DataSourceTag = 2;
        internal const byte ObservationTag = 3;

        private readonly Stream m_stream;
        private bool m_compress;
        private DataSourceRecord m_dataSource;

        #endregion

        #region [ Constructors ]

        public LogicalWriter(Stream stream)
        {
            m_stream = stream;
        }

        #endregion

        #region [ Methods ]

        public void Write(ContainerRecord containerRecord)
        {
            WriteRecord(ContainerTag, writer =>
            {
                WriteString(writer, containerRecord.FileName);
                writer.Write((int)containerRecord.CompressionStyle);
                writer.Write((int)containerRecord.CompressionAlgorithm);
            });

            m_compress = containerRecord.CompressionStyle == CompressionStyle.RecordLevel && containerRecord.CompressionAlgorithm == CompressionAlgorithm.Zlib;
        }

        /// <summary>
        /// The lastRecord argument is ignored in this stub and records are simply appended; in GSF
        /// it marks the observation as the file's final record, so the record header gets no link
        /// to a following record.
        /// </summary>
        public void Write(ObservationRecord observationRecord, bool lastRecord = true)
        {
            DataSourceRecord dataSource = observationRecord.DataSource;

            if (dataSource != m_dataSource)
            {
                WriteRecord(DataSourceTag, writer => WriteDataSource(writer, dataSource));
                m_dataSource = dataSource;
            }

            WriteRecord(ObservationTag, writer =>
            {
                WriteString(writer, observationRecord.Name);
                writer.Write(observationRecord.StartTime.Ticks);
                writer.Write(observationRecord.ChannelInstances.Count);

                foreach (ChannelInstance channelInstance in observationRecord.ChannelInstances)
                {
                    writer.Write(dataSource.ChannelDefinitions.IndexOf(channelInstance.Definition));
                    writer.Write(channelInstance.SeriesInstances.Count);

                    foreach (SeriesInstance seriesInstance in channelInstance.SeriesInstances)
                    {
                        WriteElement(writer, seriesInstance.SeriesScale?.TypeOfValue, seriesInstance.SeriesScale == null ? null : new[] { seriesInstance.SeriesScale.Value });
                        WriteElement(writer, seriesInstance.SeriesValues?.TypeOfValue, seriesInstance.SeriesValues?.Values);
                    }
                }
            });
        }

        public void Dispose()
        {
            m_stream.Flush();
        }

        private void WriteRecord(byte tag, Action<BinaryWriter> writeBody)
        {
            MemoryStream body = new MemoryStream();

            using (BinaryWriter writer = new BinaryWriter(body))
                writeBody(writer);

            byte[] data = body.ToArray();

            if (m_compress)
            {
                MemoryStream compressed = new MemoryStream();

                using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal))
                    zlib.Write(data);

                data = compressed.ToArray();
            }

            m_stream.WriteByte(tag);
            m_stream.Write(BitConverter.GetBytes(data.Length));
            m_stream.Write(data);
            m_stream.Flush();
        }

        private static void WriteDataSource(BinaryWriter writer, DataSourceRecord dataSource)
        {
            WriteString(writer, dataSource.Name);
            writer.Write(dataSource.ChannelDefinitions.Count);

            foreach (ChannelDefinition channelDefinition in dataSource.ChannelDefinitions)
            {
                WriteString(writer, channelDefinition.ChannelName);
                writer.Write((int)channelDefinition.Phase);
                writer.Write((int)channelDefinition.QuantityMeasured);
                writer.Write(channelDefinition.QuantityTypeID.ToByteArray());
                writer.Write(channelDefinition.SeriesDefinitions.Count);

                foreach (SeriesDefinition seriesDefinition in channelDefinition.SeriesDefinitions)
                {
                    writer.Write(seriesDefinition.QuantityCharacteristicID.ToByteArray());
                    writer.Write(seriesDefinition.ValueTypeID.ToByteArray());
                    writer.Write((int)seriesDefinition.QuantityUnits);
                    writer.Write((int)seriesDefinition.StorageMethodID);
                }
            }
        }

        private static void WriteElement(BinaryWriter writer, PhysicalType? typeOfValue, double[] values)
        {
            writer.Write((object)values != null);

            if ((object)values == null)
                return;

            writer.Write((int)typeOfValue.GetValueOrDefault());
            writer.Write(values.Length);

            foreach (double value in values)
            {
                if (typeOfValue == PhysicalType.Real4)
                    writer.Write((float)value);
                else
                    writer.Write(value);
            }
        }

        private static void WriteString(BinaryWriter writer, string value)
        {
            writer.Write((object)value != null);

            if ((object)value != null)
                writer.Write(value);
        }

        #endregion
    }
}
