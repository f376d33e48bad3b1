// Stand-in for GSF.PQDIF.Physical (Grid Solutions Framework): the elements and settings the engines set.

using System;

namespace GSF.PQDIF.Physical
{
    /// <summary>
    /// Only Real4 and Real8 exist in this stub; the GSF enum also has integer, boolean, character,
    /// complex, timestamp and GUID types.
    /// </summary>
    public enum PhysicalType
    {
        Real4,
        Real8
    }

    public enum CompressionStyle
    {
        None,
        RecordLevel
    }

    public enum CompressionAlgorithm
    {
        None,
        Zlib
    }

    public class ScalarElement
    {
        #region [ Properties ]

        public PhysicalType TypeOfValue { get; set; }

        internal double Value { get; private set; }

        #endregion

        #region [ Methods ]

        public void SetReal8(double value)
        {
            Value = value;
        }

        #endregion
    }

    public class VectorElement
    {
        #region [ Members ]

        private double[] m_values = new double[0];

        #endregion

        #region [ Properties ]

        public PhysicalType TypeOfValue { get; set; }

        public int Size
        {
            get => m_values.Length;
            set => Array.Resize(ref m_values, value);
        }

        internal double[] Values => m_values;

        #endregion

        #region [ Methods ]

        public void SetReal4(int index, float value)
        {
            m_values[index] = value;
        }

        public void SetReal8(int index, double value)
        {
            m_values[index] = value;
        }

        #endregion
    }
}
