// Stand-in for GSF.IO.Checksums.Crc32 (Grid Solutions Framework): hands the work on to System.IO.Hashing.

namespace GSF.IO.Checksums
{
    public class Crc32
    {
        #region [ Members ]

        private readonly System.IO.Hashing.Crc32 m_crc32 = new System.IO.Hashing.Crc32();

        #endregion

        #region [ Properties ]

        public uint Value => m_crc32.GetCurrentHashAsUInt32();

        #endregion

        #region [ Methods ]

        public void Update(byte[] buffer)
        {
            m_crc32.Append(buffer);
        }

        #endregion
    }
}
