// Stand-in for the enumerations and identifiers of GSF.PQDIF.Logical (Grid Solutions Framework).
// Each identifier is a fixed Guid of this stand-in's own, distinct from every other.

using System;

namespace GSF.PQDIF.Logical
{
    public enum QuantityMeasured
    {
        None,
        Voltage,
        Current,
        Power,
        Temperature,
        Energy,
        Status
    }

    public enum Phase
    {
        None,
        AN,
        BN,
        CN,
        AB,
        BC,
        CA,
        NG,
        Residual,
        Net,
        Total,
        All,
        LineToNeutralAverage,
        LineToLineAverage
    }

    public enum QuantityUnits
    {
        None,
        Seconds,
        Volts,
        Amps,
        Watts,
        Vars,
        VoltAmps,
        WattHours,
        VarHours,
        VoltAmpHours,
        Hertz,
        Percent
    }

    [Flags]
    public enum StorageMethods
    {
        Values = 1,
        Scaled = 2,
        Increment = 4
    }

    internal static class Identifier
    {
        public static Guid Create(short kind, int id)
        {
            // The id fills the first four bytes and the kind the next two, with fixed bytes after
            // them, so these are the stub's own values; GSF's QuantityType, SeriesValueType and
            // QuantityCharacteristic fields instead hold the GUIDs the PQDIF standard assigns to
            // each tag.
            return new Guid(id, kind, 0x5051, 0x44, 0x49, 0x46, 0x53, 0x54, 0x41, 0x4E, 0x44);
        }
    }

    public static class QuantityType
    {
        public static readonly Guid WaveForm = Identifier.Create(1, 0);
        public static readonly Guid ValueLog = Identifier.Create(1, 1);
    }

    public static class SeriesValueType
    {
        public static readonly Guid Val = Identifier.Create(2, 0);
        public static readonly Guid Min = Identifier.Create(2, 1);
        public static readonly Guid Max = Identifier.Create(2, 2);
        public static readonly Guid Avg = Identifier.Create(2, 3);
        public static readonly Guid Time = Identifier.Create(2, 4);
    }

    public static class QuantityCharacteristic
    {
        private static Guid Create(int id) => Identifier.Create(3, id);

        public static readonly Guid None = Create(0);
        public static readonly Guid Instantaneous = Create(1);
        public static readonly Guid Spectra = Create(2);
        public static readonly Guid Peak = Create(3);
        public static readonly Guid RMS = Create(4);
        public static readonly Guid HRMS = Create(5);
        public static readonly Guid TotalTHD = Create(6);
        public static readonly Guid EvenTHD = Create(7);
        public static readonly Guid OddTHD = Create(8);
        public static readonly Guid Frequency = Create(9);
        public static readonly Guid CrestFactor = Create(10);
        public static readonly Guid FormFactor = Create(11);
        public static readonly Guid ArithSum = Create(12);
        public static readonly Guid S0S1 = Create(13);
        public static readonly Guid S2S1 = Create(14);
        public static readonly Guid SPos = Create(15);
        public static readonly Guid TIF = Create(16);
        public static readonly Guid FlkrMagAvg = Create(17);
        public static readonly Guid FlkrMaxDVV = Create(18);
        public static readonly Guid FlkrFreqMax = Create(19);
        public static readonly Guid FlkrMagMax = Create(20);
        public static readonly Guid FlkrWgtAvg = Create(21);
        public static readonly Guid FlkrSpectrum = Create(22);
        public static readonly Guid SNeg = Create(23);
        public static readonly Guid SZero = Create(24);
        public static readonly Guid FlkrPST = Create(25);
        public static readonly Guid FlkrPLT = Create(26);
        public static readonly Guid TIFRMS = Create(27);
        public static readonly Guid FlkrPLTSlide = Create(28);
        public static readonly Guid IT = Create(29);
        public static readonly Guid RMSDemand = Create(30);
        public static readonly Guid ANSITDF = Create(31);
        public static readonly Guid KFactor = Create(32);
        public static readonly Guid TDD = Create(33);
        public static readonly Guid RMSPeakDemand = Create(34);
        public static readonly Guid TotalTHDRMS = Create(35);
        public static readonly Guid OddTHDRMS = Create(36);
        public static readonly Guid EvenTHDRMS = Create(37);
        public static readonly Guid TID = Create(38);
        public static readonly Guid TIDRMS = Create(39);
        public static readonly Guid IHRMS = Create(40);
        public static readonly Guid P = Create(41);
        public static readonly Guid Q = Create(42);
        public static readonly Guid S = Create(43);
        public static readonly Guid PF = Create(44);
        public static readonly Guid DF = Create(45);
        public static readonly Guid PDemand = Create(46);
        public static readonly Guid QDemand = Create(47);
        public static readonly Guid SDemand = Create(48);
        public static readonly Guid DFDemand = Create(49);
        public static readonly Guid PFDemand = Create(50);
        public static readonly Guid PPredDemand = Create(51);
        public static readonly Guid QPredDemand = Create(52);
        public static readonly Guid SPredDemand = Create(53);
        public static readonly Guid AvgImbal = Create(54);
        public static readonly Guid PIntg = Create(55);
        public static readonly Guid PIntgPos = Create(56);
        public static readonly Guid PIntgNeg = Create(57);
        public static readonly Guid QIntg = Create(58);
        public static readonly Guid QIntgPos = Create(59);
        public static readonly Guid QIntgNeg = Create(60);
        public static readonly Guid SIntg = Create(61);
        public static readonly Guid PIntgPosFund = Create(62);
        public static readonly Guid PIntgNegFund = Create(63);
        public static readonly Guid QIntgPosFund = Create(64);
        public static readonly Guid QIntgNegFund = Create(65);
        public static readonly Guid SIntgFund = Create(66);
        public static readonly Guid PIVLIntg = Create(67);
        public static readonly Guid PIVLIntgPos = Create(68);
        public static readonly Guid PIVLIntgNeg = Create(69);
        public static readonly Guid PCoQDemand = Create(70);
        public static readonly Guid PCoSDemand = Create(71);
        public static readonly Guid QCoPDemand = Create(72);
        public static readonly Guid QCoSDemand = Create(73);
        public static readonly Guid PFCoPDemand = Create(74);
        public static readonly Guid PFCoQDemand = Create(75);
        public static readonly Guid SCoPDemand = Create(76);
        public static readonly Guid SCoQDemand = Create(77);
        public static readonly Guid DFCoSDemand = Create(78);
        public static readonly Guid PFCoSDemand = Create(79);
        public static readonly Guid AngleFund = Create(80);
        public static readonly Guid QFund = Create(81);
        public static readonly Guid SFund = Create(82);
        public static readonly Guid PFVector = Create(83);
        public static readonly Guid DFVector = Create(84);
        public static readonly Guid SVector = Create(85);
        public static readonly Guid SVectorFund = Create(86);
        public static readonly Guid PFArith = Create(87);
        public static readonly Guid DFArith = Create(88);
        public static readonly Guid SArith = Create(89);
        public static readonly Guid SArithFund = Create(90);
        public static readonly Guid PHarmonic = Create(91);
        public static readonly Guid PHarmonicUnsigned = Create(92);
        public static readonly Guid QIVLIntg = Create(93);
        public static readonly Guid QIVLIntgPos = Create(94);
        public static readonly Guid QIVLIntgNeg = Create(95);
        public static readonly Guid SIVLIntg = Create(96);
        public static readonly Guid PIVLIntgPosFund = Create(97);
        public static readonly Guid PIVLIntgNegFund = Create(98);
        public static readonly Guid QIVLIntgPosFund = Create(99);
        public static readonly Guid QIVLIntgNegFund = Create(100);
        public static readonly Guid SIVLIntgFund = Create(101);
        public static readonly Guid SpectraHGroup = Create(102);
        public static readonly Guid SpectraIGroup = Create(103);
        public static readonly Guid PFund = Create(104);
        public static readonly Guid PPeakDemand = Create(105);
        public static readonly Guid QPeakDemand = Create(106);
        public static readonly Guid SPeakDemand = Create(107);
    }
}
