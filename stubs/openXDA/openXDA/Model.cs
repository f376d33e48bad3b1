// Stand-in for openXDA's model (openXDA.Model): only the members the engines set or read.

using System;

namespace openXDA.Model
{
    public class Meter
    {
        public int ID { get; set; }
        public int MeterLocationID { get; set; }
        public string AssetKey { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string TimeZone { get; set; }
    }

    public class MeterLocation
    {
        public int ID { get; set; }
        public string AssetKey { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class Line
    {
        public int ID { get; set; }
        public string AssetKey { get; set; }
        public double Length { get; set; }
        public double VoltageKV { get; set; }
    }

    public class MeterLocationLine
    {
        public int ID { get; set; }
        public int MeterLocationID { get; set; }
        public int LineID { get; set; }
    }

    public class MeterLine
    {
        public int ID { get; set; }
        public int MeterID { get; set; }
        public int LineID { get; set; }
        public string LineName { get; set; }
    }

    public class MeterFacility
    {
        public int MeterID { get; set; }
        public int FacilityID { get; set; }
    }

    public class FileGroup
    {
        public int ID { get; set; }
        public int FileHash { get; set; }
    }

    public class DataFile
    {
        public int ID { get; set; }
        public int FileGroupID { get; set; }
        public string FilePath { get; set; }
        public int FilePathHash { get; set; }
        public long FileSize { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public DateTime LastWriteTime { get; set; }
    }

    public class FileBlob
    {
        public int ID { get; set; }
        public int DataFileID { get; set; }
        public byte[] Blob { get; set; }
    }

    public class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
