using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using GSF.IO.Checksums;
using GSF.PQDIF.Logical;
using GSF.PQDIF.Physical;
using GSF.Security.Model;
using GSF.Threading;
using log4net;
using Newtonsoft.Json.Linq;
using openXDA.Model;

using DB = PQView.Core.Data;
using License = PQView.Core.License;
using PQViewLicense = PQView.Core.PQViewLicense;
using Phase = GSF.PQDIF.Logical.Phase;
using QuantityMeasured = GSF.PQDIF.Logical.QuantityMeasured;

namespace PQView4DE
{
    public class DataExportEngine
    {
        #region [ Constants ]

#if DEBUG
        private static readonly string XDAAddress = "http://localhost:8989/";
#else
        private static readonly string XDAAddress = "http://xda.example:8989/";
#endif
        private static readonly string XDAUsername = "PQView4";
        private static readonly string XDAPassword = Environment.GetEnvironmentVariable("PQVIEW4DE_XDA_PASSWORD");
        private static readonly string PQViewPassword = Environment.GetEnvironmentVariable("PQVIEW4DE_DB_PASSWORD");
        private static readonly ILog Log = LogManager.GetLogger(typeof(DataExportEngine));

        private static readonly Dictionary<int, QuantityMeasured> QuantityMeasuredLookup = new Dictionary<int, QuantityMeasured>()
        {
            [4096] = QuantityMeasured.Voltage,
            [8192] = QuantityMeasured.Current,
            [12288] = QuantityMeasured.Power,
            [16384] = QuantityMeasured.Temperature,
            [20480] = QuantityMeasured.Energy,
            [413696] = QuantityMeasured.Status
        };

        private static readonly Dictionary<int, Phase> PhaseLookup = new Dictionary<int, Phase>()
        {
            [1] = Phase.AN,
            [2] = Phase.BN,
            [3] = Phase.CN,
            [4] = Phase.AB,
            [5] = Phase.BC,
            [6] = Phase.CA,
            [7] = Phase.NG,
            [8] = Phase.Residual,
            [9] = Phase.Total,
            [10] = Phase.All,
            [11] = Phase.LineToNeutralAverage,
            [12] = Phase.LineToLineAverage
        };

        private static readonly Dictionary<int, Guid> QuantityCharacteristicLookup = new Dictionary<int, Guid>()
        {
            [0] = QuantityCharacteristic.None,
            [16] = QuantityCharacteristic.Instantaneous,
            [32] = QuantityCharacteristic.Spectra,
            [48] = QuantityCharacteristic.Peak,
            [64] = QuantityCharacteristic.RMS,
            [80] = QuantityCharacteristic.HRMS,
            [96] = QuantityCharacteristic.TotalTHD,
            [112] = QuantityCharacteristic.EvenTHD,
            [128] = QuantityCharacteristic.OddTHD,
            [144] = QuantityCharacteristic.Frequency,
            [160] = QuantityCharacteristic.CrestFactor,
            [176] = QuantityCharacteristic.FormFactor,
            [192] = QuantityCharacteristic.ArithSum,
            [208] = QuantityCharacteristic.S0S1,
            [224] = QuantityCharacteristic.S2S1,
            [240] = QuantityCharacteristic.SPos,
            [256] = QuantityCharacteristic.TIF,
            [272] = QuantityCharacteristic.FlkrMagAvg,
            [288] = QuantityCharacteristic.FlkrMaxDVV,
            [304] = QuantityCharacteristic.FlkrFreqMax,
            [320] = QuantityCharacteristic.FlkrMagMax,
            [336] = QuantityCharacteristic.FlkrWgtAvg,
            [352] = QuantityCharacteristic.FlkrSpectrum,
            [368] = QuantityCharacteristic.SNeg,
            [384] = QuantityCharacteristic.SZero,
            [400] = QuantityCharacteristic.FlkrPST,
            [416] = QuantityCharacteristic.FlkrPLT,
            [432] = QuantityCharacteristic.TIFRMS,
            [448] = QuantityCharacteristic.FlkrPLTSlide,
            [512] = QuantityCharacteristic.IT,
            [528] = QuantityCharacteristic.RMSDemand,
            [544] = QuantityCharacteristic.ANSITDF,
            [560] = QuantityCharacteristic.KFactor,
            [576] = QuantityCharacteristic.TDD,
            [592] = QuantityCharacteristic.RMSPeakDemand,
            [672] = QuantityCharacteristic.TotalTHDRMS,
            [688] = QuantityCharacteristic.OddTHDRMS,
            [704] = QuantityCharacteristic.EvenTHDRMS,
            [720] = QuantityCharacteristic.TID,
            [736] = QuantityCharacteristic.TIDRMS,
            [752] = QuantityCharacteristic.IHRMS,
            [768] = QuantityCharacteristic.P,
            [784] = QuantityCharacteristic.Q,
            [800] = QuantityCharacteristic.S,
            [816] = QuantityCharacteristic.PF,
            [832] = QuantityCharacteristic.DF,
            [848] = QuantityCharacteristic.PDemand,
            [864] = QuantityCharacteristic.QDemand,
            [880] = QuantityCharacteristic.SDemand,
            [896] = QuantityCharacteristic.DFDemand,
            [912] = QuantityCharacteristic.PFDemand,
            [928] = QuantityCharacteristic.PPredDemand,
            [944] = QuantityCharacteristic.QPredDemand,
            [960] = QuantityCharacteristic.SPredDemand,
            [1024] = QuantityCharacteristic.AvgImbal,
            [1040] = QuantityCharacteristic.PIntg,
            [1056] = QuantityCharacteristic.PIntgPos,
            [1072] = QuantityCharacteristic.PIntgNeg,
            [1088] = QuantityCharacteristic.QIntg,
            [1104] = QuantityCharacteristic.QIntgPos,
            [1120] = QuantityCharacteristic.QIntgNeg,
            [1136] = QuantityCharacteristic.SIntg,
            [1152] = QuantityCharacteristic.PIntgPosFund,
            [1168] = QuantityCharacteristic.PIntgNegFund,
            [1184] = QuantityCharacteristic.QIntgPosFund,
            [1200] = QuantityCharacteristic.QIntgNegFund,
            [1216] = QuantityCharacteristic.SIntgFund,
            [1232] = QuantityCharacteristic.PIVLIntg,
            [1248] = QuantityCharacteristic.PIVLIntgPos,
            [1264] = QuantityCharacteristic.PIVLIntgNeg,
            [1280] = QuantityCharacteristic.PCoQDemand,
            [1296] = QuantityCharacteristic.PCoSDemand,
            [1312] = QuantityCharacteristic.QCoPDemand,
            [1328] = QuantityCharacteristic.QCoSDemand,
            [1344] = QuantityCharacteristic.PFCoPDemand,
            [1360] = QuantityCharacteristic.PFCoQDemand,
            [1376] = QuantityCharacteristic.SCoPDemand,
            [1392] = QuantityCharacteristic.SCoQDemand,
            [1408] = QuantityCharacteristic.DFCoSDemand,
            [1424] = QuantityCharacteristic.PFCoSDemand,
            [1440] = QuantityCharacteristic.AngleFund,
            [1456] = QuantityCharacteristic.QFund,
            [1472] = QuantityCharacteristic.SFund,
            [1488] = QuantityCharacteristic.PFVector,
            [1504] = QuantityCharacteristic.DFVector,
            [1520] = QuantityCharacteristic.SVector,
            [1536] = QuantityCharacteristic.SVectorFund,
            [1552] = QuantityCharacteristic.PFArith,
            [1568] = QuantityCharacteristic.DFArith,
            [1584] = QuantityCharacteristic.SArith,
            [1600] = QuantityCharacteristic.SArithFund,
            [1616] = QuantityCharacteristic.PHarmonic,
            [1632] = QuantityCharacteristic.PHarmonicUnsigned,
            [1648] = QuantityCharacteristic.QIVLIntg,
            [1664] = QuantityCharacteristic.QIVLIntgPos,
            [1680] = QuantityCharacteristic.QIVLIntgNeg,
            [1696] = QuantityCharacteristic.SIVLIntg,
            [1712] = QuantityCharacteristic.PIVLIntgPosFund,
            [1728] = QuantityCharacteristic.PIVLIntgNegFund,
            [1744] = QuantityCharacteristic.QIVLIntgPosFund,
            [1760] = QuantityCharacteristic.QIVLIntgNegFund,
            [1776] = QuantityCharacteristic.SIVLIntgFund,
            [1792] = QuantityCharacteristic.SpectraHGroup,
            [1808] = QuantityCharacteristic.SpectraIGroup,
            [2032] = QuantityCharacteristic.PFund
        };

        private class SiteInfo
        {
            public int SiteID { get; }
            public string StationKey { get; }
            public string LineKey { get; }
            public int PQIFacility { get; }

            public SiteInfo(int siteID, string stationKey = null, string lineKey = null, int pqiFacility = -1)
            {
                SiteID = siteID;
                StationKey = stationKey;
                LineKey = lineKey;
                PQIFacility = pqiFacility;
            }
        }

        private readonly UserAccount XDAUser = new UserAccount()
        {
            Name = XDAUsername,
            Password = XDAPassword
        };

        private readonly List<SiteInfo> SiteList = new List<SiteInfo>()
        {
            new SiteInfo(7379, null, null),
            new SiteInfo(5304, "S5279", null, 299),
            new SiteInfo(7313, "S5279", null, 299),
            new SiteInfo(3349, "S5A03", null, 341),
            new SiteInfo(6440, "S5A03", null, 341),
            new SiteInfo(2211, "S5223", null, 302),
            new SiteInfo(7124, "S5223", null, 302),
            new SiteInfo(6439, "S5278", null, 336),
            new SiteInfo(6438, "S5278", "L5355"),
            new SiteInfo(6437, "S5278", "L5604"),
            new SiteInfo(6640, "S5735"),
            new SiteInfo(6639, "S5735"),
            new SiteInfo(6644, "S5735"),
            new SiteInfo(6645, "S5735"),
            new SiteInfo(323, "S5141"),
            new SiteInfo(324, "S5544"),
            new SiteInfo(327, "S5282"),
            new SiteInfo(336, "S1001"),
            new SiteInfo(354, "S5380"),
            new SiteInfo(411, "S4220"),
            new SiteInfo(667, "S3436"),
            new SiteInfo(680, "S2473"),
            new SiteInfo(746, "S5299"),
            new SiteInfo(747, "S5299"),
            new SiteInfo(748, "S5299"),
            new SiteInfo(749, "S5299"),
            new SiteInfo(792, "S5100"),
            new SiteInfo(1849, "S5685"),
            new SiteInfo(1850, "S5685"),
            new SiteInfo(1851, "S5685"),
            new SiteInfo(2144, "S5746"),
            new SiteInfo(2203, "S5717"),
            new SiteInfo(2223, "S5490"),
            new SiteInfo(2231, "S3719"),
            new SiteInfo(2233, "S2490"),
            new SiteInfo(2233, "S5A54"),
            new SiteInfo(2240, "S3851"),
            new SiteInfo(2241, "S5699"),
            new SiteInfo(2245, "S4988"),
            new SiteInfo(2317, "S4031"),
            new SiteInfo(2325, "S5967"),
            new SiteInfo(2349, "S5723"),
            new SiteInfo(2350, "S5723"),
            new SiteInfo(2361, "S5262"),
            new SiteInfo(2367, "S5038"),
            new SiteInfo(2383, "S3791"),
            new SiteInfo(2383, "S5465"),
            new SiteInfo(2387, "S2462"),
            new SiteInfo(2395, "S6079"),
            new SiteInfo(2396, "S5525"),
            new SiteInfo(2589, "S5685"),
            new SiteInfo(2598, "S5009"),
            new SiteInfo(2611, "S5102"),
            new SiteInfo(2612, "S5670"),
            new SiteInfo(2651, "S5632"),
            new SiteInfo(2652, "S5632"),
            new SiteInfo(2653, "S5632"),
            new SiteInfo(2970, "S3761"),
            new SiteInfo(2989, "S5470"),
            new SiteInfo(2990, "S5470"),
            new SiteInfo(3019, "S5152"),
            new SiteInfo(3020, "S5152"),
            new SiteInfo(3090, "S5657"),
            new SiteInfo(3091, "S5802"),
            new SiteInfo(3100, "S5778"),
            new SiteInfo(3110, "S5853"),
            new SiteInfo(3148, "S5033"),
            new SiteInfo(3149, "S7006"),
            new SiteInfo(3150, "S4008"),
            new SiteInfo(3151, "S5834"),
            new SiteInfo(3152, "S5834"),
            new SiteInfo(3154, "S5891"),
            new SiteInfo(3155, "S5891"),
            new SiteInfo(3156, "S5853"),
            new SiteInfo(3157, "S5853"),
            new SiteInfo(3159, "S5866"),
            new SiteInfo(3160, "S5866"),
            new SiteInfo(3161, "S5866"),
            new SiteInfo(3163, "S6073"),
            new SiteInfo(3164, "S6073"),
            new SiteInfo(3165, "S5272"),
            new SiteInfo(3167, "S2161"),
            new SiteInfo(3169, "S5917"),
            new SiteInfo(3170, "S5827"),
            new SiteInfo(3171, "S5827"),
            new SiteInfo(3172, "S3879"),
            new SiteInfo(3173, "S3038"),
            new SiteInfo(3174, "S5246"),
            new SiteInfo(3175, "S3360"),
            new SiteInfo(3176, "S4007"),
            new SiteInfo(3177, "S5875"),
            new SiteInfo(3178, "S5856"),
            new SiteInfo(3179, "S5856"),
            new SiteInfo(3180, "S5074"),
            new SiteInfo(3181, "S5074"),
            new SiteInfo(3182, "S5807"),
            new SiteInfo(3183, "S5854"),
            new SiteInfo(3184, "S5854"),
            new SiteInfo(3185, "S3034"),
            new SiteInfo(3186, "S3034"),
            new SiteInfo(3187, "S5865"),
            new SiteInfo(3188, "S5895"),
            new SiteInfo(3189, "S5895"),
            new SiteInfo(3190, "S5805"),
            new SiteInfo(3191, "S5805"),
            new SiteInfo(3192, "S5862"),
            new SiteInfo(3193, "S5862"),
            new SiteInfo(3195, "S5897"),
            new SiteInfo(3196, "S1103"),
            new SiteInfo(3197, "S5033"),
            new SiteInfo(3198, "S5246"),
            new SiteInfo(3199, "S5887"),
            new SiteInfo(3200, "S5520"),
            new SiteInfo(3201, "S5225"),
            new SiteInfo(3204, "S3831"),
            new SiteInfo(3205, "S3774"),
            new SiteInfo(3206, "S5881"),
            new SiteInfo(3207, "S5881"),
            new SiteInfo(3208, "S5824"),
            new SiteInfo(3209, "S3856"),
            new SiteInfo(3210, "S3856"),
            new SiteInfo(3211, "S3360"),
            new SiteInfo(3212, "S4007"),
            new SiteInfo(3213, "S5859"),
            new SiteInfo(3214, "S5870"),
            new SiteInfo(3215, "S5870"),
            new SiteInfo(3216, "S5567"),
            new SiteInfo(3217, "S5875"),
            new SiteInfo(3218, "S5344"),
            new SiteInfo(3220, "S5701"),
            new SiteInfo(3221, "S5851"),
            new SiteInfo(3222, "S3711"),
            new SiteInfo(3225, "S3717"),
            new SiteInfo(3226, "S1102"),
            new SiteInfo(3227, "S5047"),
            new SiteInfo(3228, "S5047"),
            new SiteInfo(3229, "S5860"),
            new SiteInfo(3230, "S5860"),
            new SiteInfo(3231, "S5634"),
            new SiteInfo(3232, "S5865"),
            new SiteInfo(3233, "S1A01"),
            new SiteInfo(3234, "S5880"),
            new SiteInfo(3235, "S5880"),
            new SiteInfo(3237, "S6427"),
            new SiteInfo(3238, "S5384"),
            new SiteInfo(3242, "S5791"),
            new SiteInfo(3243, "S5791"),
            new SiteInfo(3245, "S5868"),
            new SiteInfo(3248, "S5272"),
            new SiteInfo(3249, "S5A01"),
            new SiteInfo(3250, "S5A01"),
            new SiteInfo(3251, "S5917"),
            new SiteInfo(3252, "S5800"),
            new SiteInfo(3253, "S5800"),
            new SiteInfo(3254, "S5175"),
            new SiteInfo(3261, "S5752"),
            new SiteInfo(3262, "S5752"),
            new SiteInfo(3271, "S3353"),
            new SiteInfo(3272, "S5702"),
            new SiteInfo(3323, "S5235"),
            new SiteInfo(3326, "S4980"),
            new SiteInfo(3328, "S5327"),
            new SiteInfo(3331, "S4980"),
            new SiteInfo(3332, "S5A14"),
            new SiteInfo(3333, "S5A14"),
            new SiteInfo(3334, "S5938"),
            new SiteInfo(3335, "S5938"),
            new SiteInfo(3336, "S3A01"),
            new SiteInfo(3337, "S5094"),
            new SiteInfo(3340, "S5864"),
            new SiteInfo(3344, "S5141"),
            new SiteInfo(3351, "S5380"),
            new SiteInfo(3352, "S5867"),
            new SiteInfo(3353, "S5171"),
            new SiteInfo(3354, "S5999"),
            new SiteInfo(3355, "S5999"),
            new SiteInfo(3357, "S5811"),
            new SiteInfo(3365, "S2466"),
            new SiteInfo(3366, "S5353"),
            new SiteInfo(3368, "S5A19"),
            new SiteInfo(3369, "S5A27"),
            new SiteInfo(3371, "S5A26"),
            new SiteInfo(3372, "S5A35"),
            new SiteInfo(3373, "S5A35"),
            new SiteInfo(3375, "S5327"),
            new SiteInfo(3376, "S5848"),
            new SiteInfo(3377, "S5384"),
            new SiteInfo(3380, "S5345"),
            new SiteInfo(3384, "S5984"),
            new SiteInfo(3423, "S5311"),
            new SiteInfo(3424, "S5311"),
            new SiteInfo(3539, "S5825"),
            new SiteInfo(3546, "S5064"),
            new SiteInfo(3547, "S5064"),
            new SiteInfo(3548, "S5303"),
            new SiteInfo(3549, "S5303"),
            new SiteInfo(3566, "S5061"),
            new SiteInfo(3567, "S5061"),
            new SiteInfo(3571, "S5896"),
            new SiteInfo(3574, "S5982"),
            new SiteInfo(3581, "S5309"),
            new SiteInfo(3582, "S5309"),
            new SiteInfo(3583, "S5977"),
            new SiteInfo(3584, "S5977"),
            new SiteInfo(3585, "S5A21"),
            new SiteInfo(3591, "S5804"),
            new SiteInfo(3592, "S5804"),
            new SiteInfo(3598, "S5850"),
            new SiteInfo(3607, "S5025"),
            new SiteInfo(3612, "S5A36"),
            new SiteInfo(3619, "S5887"),
            new SiteInfo(3620, "S2A01"),
            new SiteInfo(3680, "S5A37"),
            new SiteInfo(3681, "S5A37"),
            new SiteInfo(3682, "S5318"),
            new SiteInfo(3853, "S5025"),
            new SiteInfo(3854, "S5375"),
            new SiteInfo(3859, "S5316"),
            new SiteInfo(3876, "S2001"),
            new SiteInfo(3888, "S3852"),
            new SiteInfo(3889, "S2466"),
            new SiteInfo(3895, "S2434"),
            new SiteInfo(3896, "S2122"),
            new SiteInfo(3897, "S3765"),
            new SiteInfo(3898, "S3765"),
            new SiteInfo(3899, "S5491"),
            new SiteInfo(3900, "S5491"),
            new SiteInfo(3904, "S5288"),
            new SiteInfo(3905, "S1462"),
            new SiteInfo(3906, "S2481"),
            new SiteInfo(3907, "S2695"),
            new SiteInfo(3910, "S3919"),
            new SiteInfo(3911, "S5A46"),
            new SiteInfo(3912, "S5A46"),
            new SiteInfo(3913, "S5A22"),
            new SiteInfo(3914, "S5A22"),
            new SiteInfo(3915, "S2583"),
            new SiteInfo(3918, "S5376"),
            new SiteInfo(3919, "S5376"),
            new SiteInfo(3920, "S3917"),
            new SiteInfo(3921, "S3917"),
            new SiteInfo(3922, "S3918"),
            new SiteInfo(3923, "S2944"),
            new SiteInfo(3924, "S5475"),
            new SiteInfo(3925, "S5475"),
            new SiteInfo(3926, "S3358"),
            new SiteInfo(3929, "S5463"),
            new SiteInfo(3931, "S5A15"),
            new SiteInfo(3932, "S5A15"),
            new SiteInfo(3933, "S3928"),
            new SiteInfo(3934, "S3928"),
            new SiteInfo(3938, "S5086"),
            new SiteInfo(3942, "S5A34"),
            new SiteInfo(3943, "S2116"),
            new SiteInfo(3953, "S3340"),
            new SiteInfo(3963, "S3906"),
            new SiteInfo(3970, "S5597"),
            new SiteInfo(3971, "S5013"),
            new SiteInfo(3972, "S5013"),
            new SiteInfo(3989, "S3A03"),
            new SiteInfo(3990, "S3A03"),
            new SiteInfo(3992, "S5768"),
            new SiteInfo(3995, "S3893"),
            new SiteInfo(4003, "S5536"),
            new SiteInfo(4014, "S5748"),
            new SiteInfo(4015, "S5748"),
            new SiteInfo(4016, "S5748"),
            new SiteInfo(4017, "S5748"),
            new SiteInfo(4018, "S3815"),
            new SiteInfo(4019, "S3815"),
            new SiteInfo(4021, "S5841"),
            new SiteInfo(4022, "S5841"),
            new SiteInfo(4024, "S5A48"),
            new SiteInfo(4025, "S5A13"),
            new SiteInfo(4026, "S4221"),
            new SiteInfo(4029, "S7001"),
            new SiteInfo(4030, "S7001"),
            new SiteInfo(4032, "S4A01"),
            new SiteInfo(4033, "S4A01"),
            new SiteInfo(4034, "S5A41"),
            new SiteInfo(4035, "S5A41"),
            new SiteInfo(4038, "S5A52"),
            new SiteInfo(4039, "S5A61"),
            new SiteInfo(4040, "S5A61"),
            new SiteInfo(4043, "S3A02"),
            new SiteInfo(4044, "S3A02"),
            new SiteInfo(4045, "S5A56"),
            new SiteInfo(4046, "S5015"),
            new SiteInfo(4047, "S5015"),
            new SiteInfo(4048, "S5A25"),
            new SiteInfo(4049, "S4987"),
            new SiteInfo(4050, "S4987"),
            new SiteInfo(4063, "S3030"),
            new SiteInfo(4072, "S3030"),
            new SiteInfo(4085, "S5126"),
            new SiteInfo(4086, "S5126"),
            new SiteInfo(4092, "S5A29"),
            new SiteInfo(4093, "S5A29"),
            new SiteInfo(4094, "S5247"),
            new SiteInfo(4095, "S5247"),
            new SiteInfo(4098, "S4982"),
            new SiteInfo(4103, "S5A50"),
            new SiteInfo(4112, "S5420"),
            new SiteInfo(4113, "S5420"),
            new SiteInfo(4114, "S5428"),
            new SiteInfo(4115, "S5932"),
            new SiteInfo(4121, "S5408"),
            new SiteInfo(4122, "S5104"),
            new SiteInfo(4123, "S5104"),
            new SiteInfo(4134, "S5086"),
            new SiteInfo(4138, "S2511"),
            new SiteInfo(4269, "S2501"),
            new SiteInfo(4271, "S5020"),
            new SiteInfo(4277, "S5173"),
            new SiteInfo(4278, "S6252"),
            new SiteInfo(4282, "S5050"),
            new SiteInfo(4284, "S5123"),
            new SiteInfo(4288, "S5123"),
            new SiteInfo(4289, "S5621"),
            new SiteInfo(4290, "S5621"),
            new SiteInfo(4294, "S5A28"),
            new SiteInfo(4295, "S5A28"),
            new SiteInfo(4296, "S5987"),
            new SiteInfo(4297, "S5A51"),
            new SiteInfo(4298, "S6213"),
            new SiteInfo(4299, "S5A51"),
            new SiteInfo(4306, "S5330"),
            new SiteInfo(4308, "S3832"),
            new SiteInfo(4310, "S5315"),
            new SiteInfo(4311, "S5315"),
            new SiteInfo(4312, "S5241"),
            new SiteInfo(4314, "S5241"),
            new SiteInfo(4315, "S5241"),
            new SiteInfo(4316, "S5241"),
            new SiteInfo(4317, "S5241"),
            new SiteInfo(4324, "S3832"),
            new SiteInfo(4325, "S3832"),
            new SiteInfo(4326, "S5885"),
            new SiteInfo(4327, "S5743"),
            new SiteInfo(4357, "S5469"),
            new SiteInfo(4360, "S5058"),
            new SiteInfo(4361, "S5058"),
            new SiteInfo(4378, "S2117"),
            new SiteInfo(4379, "S5404"),
            new SiteInfo(4380, "S5404"),
            new SiteInfo(4384, "S5280"),
            new SiteInfo(4385, "S5280"),
            new SiteInfo(4386, "S5280"),
            new SiteInfo(4390, "S5703"),
            new SiteInfo(4396, "S5A45"),
            new SiteInfo(4397, "S2449"),
            new SiteInfo(4398, "S3A05"),
            new SiteInfo(4399, "S3A05"),
            new SiteInfo(4403, "S6051"),
            new SiteInfo(4404, "S6051"),
            new SiteInfo(4405, "S6051"),
            new SiteInfo(4406, "S6051"),
            new SiteInfo(4407, "S6051"),
            new SiteInfo(4408, "S6051"),
            new SiteInfo(4411, "S3647"),
            new SiteInfo(4413, "S2685"),
            new SiteInfo(4414, "S5568"),
            new SiteInfo(4415, "S5568"),
            new SiteInfo(4416, "S5368"),
            new SiteInfo(4417, "S5368"),
            new SiteInfo(4418, "S5876"),
            new SiteInfo(4419, "S5026"),
            new SiteInfo(4420, "S5433"),
            new SiteInfo(4421, "S5433"),
            new SiteInfo(4422, "S3889"),
            new SiteInfo(4427, "S5085"),
            new SiteInfo(4428, "S5396"),
            new SiteInfo(4429, "S5830"),
            new SiteInfo(4441, "S5403"),
            new SiteInfo(4447, "S5391"),
            new SiteInfo(4477, "S5043"),
            new SiteInfo(4482, "S3916"),
            new SiteInfo(4483, "S3916"),
            new SiteInfo(4484, "S5562"),
            new SiteInfo(4494, "S6079"),
            new SiteInfo(4498, "S5355"),
            new SiteInfo(4499, "S5080"),
            new SiteInfo(4500, "S5080"),
            new SiteInfo(4503, "S5556"),
            new SiteInfo(4504, "S5675"),
            new SiteInfo(4507, "S5965"),
            new SiteInfo(4832, "S5896"),
            new SiteInfo(4833, "S3720"),
            new SiteInfo(4907, "S5265"),
            new SiteInfo(4908, "S5265"),
            new SiteInfo(4909, "S5A65"),
            new SiteInfo(4910, "S5A65"),
            new SiteInfo(5085, "S2631"),
            new SiteInfo(5114, "S5195"),
            new SiteInfo(5115, "S5195"),
            new SiteInfo(5127, "S3895"),
            new SiteInfo(5133, "S3792"),
            new SiteInfo(5134, "S3959"),
            new SiteInfo(5138, "S5A49"),
            new SiteInfo(5139, "S3768"),
            new SiteInfo(5142, "S5699"),
            new SiteInfo(5145, "S5226"),
            new SiteInfo(5146, "S5226"),
            new SiteInfo(5147, "S5528"),
            new SiteInfo(5148, "S5528"),
            new SiteInfo(5150, "S5A20"),
            new SiteInfo(5152, "S5192"),
            new SiteInfo(5153, "S5178"),
            new SiteInfo(5154, "S5211"),
            new SiteInfo(5155, "S5335"),
            new SiteInfo(5156, "S5335"),
            new SiteInfo(5159, "S3826"),
            new SiteInfo(5160, "S3785"),
            new SiteInfo(5161, "S3754"),
            new SiteInfo(5165, "S5352"),
            new SiteInfo(5166, "S5352"),
            new SiteInfo(5167, "S5066"),
            new SiteInfo(5171, "S6079"),
            new SiteInfo(5172, "S5959"),
            new SiteInfo(5185, "S3437"),
            new SiteInfo(5186, "S3776"),
            new SiteInfo(5189, "S3534"),
            new SiteInfo(5190, "S6071"),
            new SiteInfo(5191, "S6071"),
            new SiteInfo(5193, "S6071"),
            new SiteInfo(5194, "S6071"),
            new SiteInfo(5203, "S3781"),
            new SiteInfo(5204, "S3315"),
            new SiteInfo(5205, "S5333"),
            new SiteInfo(5206, "S5333"),
            new SiteInfo(5207, "S5333"),
            new SiteInfo(5209, "S5340"),
            new SiteInfo(5210, "S5340"),
            new SiteInfo(5211, "S5148"),
            new SiteInfo(5212, "S5959"),
            new SiteInfo(5213, "S5432"),
            new SiteInfo(5216, "S5A67"),
            new SiteInfo(5217, "S5A67"),
            new SiteInfo(5218, "S2516"),
            new SiteInfo(5219, "S5266"),
            new SiteInfo(5220, "S5A66"),
            new SiteInfo(5241, "S3991"),
            new SiteInfo(5243, "S3013"),
            new SiteInfo(5244, "S5329"),
            new SiteInfo(5245, "S5A39"),
            new SiteInfo(5246, "S5A39"),
            new SiteInfo(5247, "S3742"),
            new SiteInfo(5258, "S3844"),
            new SiteInfo(5260, "S5387"),
            new SiteInfo(5261, "S5203"),
            new SiteInfo(5262, "S5203"),
            new SiteInfo(5263, "S3956"),
            new SiteInfo(5264, "S3384"),
            new SiteInfo(5265, "S3384"),
            new SiteInfo(5266, "S5185"),
            new SiteInfo(5267, "S5185"),
            new SiteInfo(5269, "S5911"),
            new SiteInfo(5270, "S5911"),
            new SiteInfo(5271, "S2682"),
            new SiteInfo(5272, "S5052"),
            new SiteInfo(5274, "S5278"),
            new SiteInfo(5275, "S5103"),
            new SiteInfo(5276, "S5939"),
            new SiteInfo(5279, "S5520"),
            new SiteInfo(5280, "S5A24"),
            new SiteInfo(5281, "S5059"),
            new SiteInfo(5289, "S2529"),
            new SiteInfo(5290, "S5300"),
            new SiteInfo(5292, "S5210"),
            new SiteInfo(5293, "S5210"),
            new SiteInfo(5299, "S2530"),
            new SiteInfo(5300, "S5650"),
            new SiteInfo(5301, "S5650"),
            new SiteInfo(5306, "S3002"),
            new SiteInfo(5307, "S2076"),
            new SiteInfo(5312, "S5459"),
            new SiteInfo(5315, "S5454"),
            new SiteInfo(5316, "S5454"),
            new SiteInfo(5317, "S5848"),
            new SiteInfo(5319, "S5264"),
            new SiteInfo(5322, "S4219"),
            new SiteInfo(5326, "S3023"),
            new SiteInfo(5327, "S3337"),
            new SiteInfo(5328, "S3337"),
            new SiteInfo(5329, "S2121"),
            new SiteInfo(5334, "S3922"),
            new SiteInfo(5335, "S3922"),
            new SiteInfo(5336, "S3940"),
            new SiteInfo(5337, "S3845"),
            new SiteInfo(5338, "S3773"),
            new SiteInfo(5339, "S5112"),
            new SiteInfo(5340, "S5112"),
            new SiteInfo(5341, "S5517"),
            new SiteInfo(5343, "S5499"),
            new SiteInfo(5344, "S5499"),
            new SiteInfo(5345, "S5908"),
            new SiteInfo(5346, "S5908"),
            new SiteInfo(5347, "S5A70"),
            new SiteInfo(5350, "S5579"),
            new SiteInfo(5351, "S5261"),
            new SiteInfo(5352, "S5261"),
            new SiteInfo(5353, "S5090"),
            new SiteInfo(5354, "S3058"),
            new SiteInfo(5355, "S2038"),
            new SiteInfo(5356, "S3A06"),
            new SiteInfo(5357, "S5A24"),
            new SiteInfo(5358, "S3302"),
            new SiteInfo(5360, "S1A04"),
            new SiteInfo(5361, "S5430"),
            new SiteInfo(5362, "S5430"),
            new SiteInfo(5363, "S5092"),
            new SiteInfo(5364, "S5092"),
            new SiteInfo(5367, "S5354"),
            new SiteInfo(5373, "S5090"),
            new SiteInfo(5376, "S2591"),
            new SiteInfo(5384, "S5589"),
            new SiteInfo(5385, "S5A60"),
            new SiteInfo(5386, "S5A60"),
            new SiteInfo(5387, "S3907"),
            new SiteInfo(5388, "S5564"),
            new SiteInfo(5394, "S3716"),
            new SiteInfo(5395, "S3324"),
            new SiteInfo(5396, "S3378"),
            new SiteInfo(5397, "S3861"),
            new SiteInfo(5398, "S3799"),
            new SiteInfo(5399, "S5385"),
            new SiteInfo(5400, "S5385"),
            new SiteInfo(5402, "S3016"),
            new SiteInfo(5404, "S5350"),
            new SiteInfo(5405, "S5943"),
            new SiteInfo(5407, "S5979"),
            new SiteInfo(5411, "S2037"),
            new SiteInfo(5414, "S2689"),
            new SiteInfo(5425, "S3A19"),
            new SiteInfo(5426, "S3A19"),
            new SiteInfo(5429, "S5216"),
            new SiteInfo(5430, "S3813"),
            new SiteInfo(5431, "S5056"),
            new SiteInfo(5432, "S5056"),
            new SiteInfo(5433, "S5095"),
            new SiteInfo(5440, "S3923"),
            new SiteInfo(5441, "S3923"),
            new SiteInfo(5444, "S5A62"),
            new SiteInfo(5445, "S5A74"),
            new SiteInfo(5446, "S5412"),
            new SiteInfo(5453, "S2514"),
            new SiteInfo(5477, "S5A69"),
            new SiteInfo(5478, "S5A69"),
            new SiteInfo(5479, "S5397"),
            new SiteInfo(5480, "S5397"),
            new SiteInfo(5481, "S5922"),
            new SiteInfo(5719, "S5240"),
            new SiteInfo(5720, "S5651"),
            new SiteInfo(5722, "S5240"),
            new SiteInfo(5723, "S5651"),
            new SiteInfo(5917, "S5379"),
            new SiteInfo(5918, "S5379"),
            new SiteInfo(5919, "S3744"),
            new SiteInfo(5986, "S2146"),
            new SiteInfo(6008, "S5915"),
            new SiteInfo(6011, "S3366"),
            new SiteInfo(6012, "S5961"),
            new SiteInfo(6013, "S5961"),
            new SiteInfo(6014, "S5975"),
            new SiteInfo(6015, "S5975"),
            new SiteInfo(6018, "S5369"),
            new SiteInfo(6020, "S5934"),
            new SiteInfo(6021, "S5934"),
            new SiteInfo(6022, "S5920"),
            new SiteInfo(6023, "S5920"),
            new SiteInfo(6062, "S5139"),
            new SiteInfo(6124, "S5957"),
            new SiteInfo(6130, "S2974"),
            new SiteInfo(6137, "S4926"),
            new SiteInfo(6138, "S4926"),
            new SiteInfo(6139, "S5980"),
            new SiteInfo(6143, "S4982"),
            new SiteInfo(6276, "S5307"),
            new SiteInfo(6278, "S2954"),
            new SiteInfo(6280, "S3661"),
            new SiteInfo(6283, "S5412"),
            new SiteInfo(6293, "S5412"),
            new SiteInfo(6341, "S3339"),
            new SiteInfo(6342, "S3339"),
            new SiteInfo(6359, "S5732"),
            new SiteInfo(6364, "S7074"),
            new SiteInfo(6368, "S5332"),
            new SiteInfo(6441, "S5A33"),
            new SiteInfo(6446, "S5617"),
            new SiteInfo(6563, "S2042"),
            new SiteInfo(6574, "S5530"),
            new SiteInfo(6588, "S5A90"),
            new SiteInfo(6589, "S5A90"),
            new SiteInfo(6591, "S5925"),
            new SiteInfo(6592, "S5198"),
            new SiteInfo(6593, "S5B03"),
            new SiteInfo(6603, "S2468"),
            new SiteInfo(6605, "S2585"),
            new SiteInfo(6612, "S5991"),
            new SiteInfo(6616, "S5461"),
            new SiteInfo(6617, "S5224"),
            new SiteInfo(6618, "S5360"),
            new SiteInfo(6619, "S5360"),
            new SiteInfo(6621, "S5586"),
            new SiteInfo(6622, "S5828"),
            new SiteInfo(6625, "S5828"),
            new SiteInfo(6628, "S2618"),
            new SiteInfo(6632, "S5266"),
            new SiteInfo(6634, "S2658"),
            new SiteInfo(6646, "S2417"),
            new SiteInfo(6650, "S5113"),
            new SiteInfo(6651, "S5923"),
            new SiteInfo(6655, "S5183"),
            new SiteInfo(6656, "S5183"),
            new SiteInfo(6659, "S5764"),
            new SiteInfo(6660, "S5291"),
            new SiteInfo(6665, "S2138"),
            new SiteInfo(6666, "S5087"),
            new SiteInfo(6669, "S5087"),
            new SiteInfo(6670, "S3780"),
            new SiteInfo(6671, "S3863"),
            new SiteInfo(6685, "S5431"),
            new SiteInfo(6686, "S5431"),
            new SiteInfo(6706, "S2046"),
            new SiteInfo(6709, "S5374"),
            new SiteInfo(6710, "S5374"),
            new SiteInfo(6711, "S5133"),
            new SiteInfo(6716, "S5563"),
            new SiteInfo(6717, "S2144"),
            new SiteInfo(6718, "S5550"),
            new SiteInfo(6720, "S3A08"),
            new SiteInfo(6721, "S3A08"),
            new SiteInfo(6732, "S2034"),
            new SiteInfo(6733, "S5954"),
            new SiteInfo(6734, "S2143"),
            new SiteInfo(6735, "S2019"),
            new SiteInfo(6738, "S5A91"),
            new SiteInfo(6742, "S3839"),
            new SiteInfo(6743, "S3788"),
            new SiteInfo(6745, "S2027"),
            new SiteInfo(6747, "S2890"),
            new SiteInfo(6748, "S3094"),
            new SiteInfo(6749, "S5808"),
            new SiteInfo(6750, "S5808"),
            new SiteInfo(6753, "S5425"),
            new SiteInfo(6757, "S3803"),
            new SiteInfo(6758, "S3835"),
            new SiteInfo(6760, "S5693"),
            new SiteInfo(6765, "S5719"),
            new SiteInfo(6766, "S5719"),
            new SiteInfo(6769, "S5027"),
            new SiteInfo(6774, "S5976"),
            new SiteInfo(6784, "S5457"),
            new SiteInfo(6786, "S5502"),
            new SiteInfo(6789, "S5502"),
            new SiteInfo(6790, "S3362"),
            new SiteInfo(6796, "S3738"),
            new SiteInfo(6797, "S3710"),
            new SiteInfo(6798, "S5642"),
            new SiteInfo(6799, "S5642"),
            new SiteInfo(6806, "S5266"),
            new SiteInfo(6811, "S3700"),
            new SiteInfo(6819, "S2108"),
            new SiteInfo(6823, "S3885"),
            new SiteInfo(6824, "S3760"),
            new SiteInfo(6825, "S3395"),
            new SiteInfo(6827, "S3066"),
            new SiteInfo(6828, "S5192"),
            new SiteInfo(6832, "S3858"),
            new SiteInfo(6834, "S3898"),
            new SiteInfo(6836, "S3951"),
            new SiteInfo(6837, "S5549"),
            new SiteInfo(6842, "S3705"),
            new SiteInfo(6843, "S3372"),
            new SiteInfo(6849, "S5019"),
            new SiteInfo(6850, "S5562"),
            new SiteInfo(6857, "S5A77"),
            new SiteInfo(6858, "S5A77"),
            new SiteInfo(6859, "S5194"),
            new SiteInfo(6860, "S5552"),
            new SiteInfo(6862, "S2438"),
            new SiteInfo(6864, "S2613"),
            new SiteInfo(6865, "S3860"),
            new SiteInfo(6866, "S5498"),
            new SiteInfo(6867, "S5498"),
            new SiteInfo(6868, "S5099"),
            new SiteInfo(6871, "S2043"),
            new SiteInfo(6874, "S3424"),
            new SiteInfo(6877, "S5292"),
            new SiteInfo(6878, "S2472"),
            new SiteInfo(6879, "S5837"),
            new SiteInfo(6885, "S5645"),
            new SiteInfo(6886, "S5645"),
            new SiteInfo(6896, "S5252"),
            new SiteInfo(6897, "S5252"),
            new SiteInfo(6898, "S5346"),
            new SiteInfo(6899, "S2547"),
            new SiteInfo(6901, "S5952"),
            new SiteInfo(6902, "S5952"),
            new SiteInfo(6903, "S5266"),
            new SiteInfo(6904, "S5266"),
            new SiteInfo(6905, "S5B04"),
            new SiteInfo(6906, "S5B04"),
            new SiteInfo(6907, "S3343"),
            new SiteInfo(6908, "S3343"),
            new SiteInfo(6910, "S5139"),
            new SiteInfo(6916, "S5305"),
            new SiteInfo(6917, "S5305"),
            new SiteInfo(6920, "S3328"),
            new SiteInfo(6921, "S3328"),
            new SiteInfo(6924, "S3728"),
            new SiteInfo(6925, "S3728"),
            new SiteInfo(6936, "S3835"),
            new SiteInfo(6944, "S5762"),
            new SiteInfo(6946, "S6156"),
            new SiteInfo(6955, "S3620"),
            new SiteInfo(6956, "S5B01"),
            new SiteInfo(6957, "S5052"),
            new SiteInfo(6958, "S5566"),
            new SiteInfo(6959, "S5377"),
            new SiteInfo(6960, "S2413"),
            new SiteInfo(6961, "S5A93"),
            new SiteInfo(6962, "S5A93"),
            new SiteInfo(6963, "S5A93"),
            new SiteInfo(6964, "S5A93"),
            new SiteInfo(6965, "S5A93"),
            new SiteInfo(6966, "S5A93"),
            new SiteInfo(6968, "S5A68"),
            new SiteInfo(6971, "S6156"),
            new SiteInfo(6972, "S2461"),
            new SiteInfo(6973, "S2476"),
            new SiteInfo(6975, "S5A98"),
            new SiteInfo(6976, "S5A98"),
            new SiteInfo(6986, "S3764"),
            new SiteInfo(6987, "S5735"),
            new SiteInfo(6988, "S5021"),
            new SiteInfo(6992, "S5103"),
            new SiteInfo(6994, "S5903"),
            new SiteInfo(6995, "S5792"),
            new SiteInfo(6996, "S5792"),
            new SiteInfo(6997, "S5748"),
            new SiteInfo(6998, "S5748"),
            new SiteInfo(6999, "S5748"),
            new SiteInfo(7001, "S5452"),
            new SiteInfo(7005, "S2109"),
            new SiteInfo(7007, "S2484"),
            new SiteInfo(7009, "S5259"),
            new SiteInfo(7011, "S5999"),
            new SiteInfo(7012, "S2665"),
            new SiteInfo(7013, "S7018"),
            new SiteInfo(7014, "S7018"),
            new SiteInfo(7015, "S5022"),
            new SiteInfo(7016, "S5639"),
            new SiteInfo(7017, "S5418"),
            new SiteInfo(7018, "S5098"),
            new SiteInfo(7019, "S5067"),
            new SiteInfo(7021, "S5748"),
            new SiteInfo(7022, "S3703"),
            new SiteInfo(7027, "S5982"),
            new SiteInfo(7028, "S2451"),
            new SiteInfo(7029, "S2451"),
            new SiteInfo(7032, "S3807"),
            new SiteInfo(7033, "S3762"),
            new SiteInfo(7034, "S5561"),
            new SiteInfo(7036, "S5692"),
            new SiteInfo(7037, "S5383"),
            new SiteInfo(7040, "S3329"),
            new SiteInfo(7041, "S3843"),
            new SiteInfo(7042, "S3843"),
            new SiteInfo(7043, "S3081"),
            new SiteInfo(7044, "S5103"),
            new SiteInfo(7045, "S5128"),
            new SiteInfo(7046, "S5415"),
            new SiteInfo(7047, "S5676"),
            new SiteInfo(7048, "S5411"),
            new SiteInfo(7049, "S2509"),
            new SiteInfo(7050, "S2509"),
            new SiteInfo(7051, "S5B20"),
            new SiteInfo(7057, "S3792"),
            new SiteInfo(7058, "S3792"),
            new SiteInfo(7059, "S5600"),
            new SiteInfo(7063, "S3363"),
            new SiteInfo(7064, "S3363"),
            new SiteInfo(7065, "S3363"),
            new SiteInfo(7066, "S3363"),
            new SiteInfo(7073, "S3735"),
            new SiteInfo(7076, "S3319"),
            new SiteInfo(7077, "S3772"),
            new SiteInfo(7078, "S5041"),
            new SiteInfo(7079, "S5041"),
            new SiteInfo(7088, "S3322"),
            new SiteInfo(7089, "S2045"),
            new SiteInfo(7090, "S5936"),
            new SiteInfo(7091, "S5042"),
            new SiteInfo(7092, "S5042"),
            new SiteInfo(7095, "S5253"),
            new SiteInfo(7097, "S5202"),
            new SiteInfo(7098, "S5311"),
            new SiteInfo(7099, "S5953"),
            new SiteInfo(7100, "S5953"),
            new SiteInfo(7101, "S5202"),
            new SiteInfo(7102, "S5623"),
            new SiteInfo(7103, "S5623"),
            new SiteInfo(7104, "S5117"),
            new SiteInfo(7105, "S5117"),
            new SiteInfo(7106, "S5260"),
            new SiteInfo(7107, "S5260"),
            new SiteInfo(7108, "S5260"),
            new SiteInfo(7109, "S5409"),
            new SiteInfo(7110, "S5182"),
            new SiteInfo(7111, "S5182"),
            new SiteInfo(7112, "S1033"),
            new SiteInfo(7113, "S1909"),
            new SiteInfo(7114, "S5101"),
            new SiteInfo(7115, "S5101"),
            new SiteInfo(7116, "S1908"),
            new SiteInfo(7117, "S5904"),
            new SiteInfo(7118, "S5558"),
            new SiteInfo(7119, "S5558"),
            new SiteInfo(7120, "S5114"),
            new SiteInfo(7121, "S5158"),
            new SiteInfo(7122, "S5217"),
            new SiteInfo(7123, "S3027"),
            new SiteInfo(7125, "S1094"),
            new SiteInfo(7126, "S1094"),
            new SiteInfo(7127, "S5527"),
            new SiteInfo(7128, "S5984"),
            new SiteInfo(7129, "S2133"),
            new SiteInfo(7131, "S5190"),
            new SiteInfo(7133, "S5503"),
            new SiteInfo(7134, "S5503"),
            new SiteInfo(7135, "S5503"),
            new SiteInfo(7136, "S5158"),
            new SiteInfo(7137, "S5158"),
            new SiteInfo(7138, "S5129"),
            new SiteInfo(7143, "S5515"),
            new SiteInfo(7144, "S5458"),
            new SiteInfo(7145, "S1914"),
            new SiteInfo(7146, "S1914"),
            new SiteInfo(7147, "S5260"),
            new SiteInfo(7148, "S5260"),
            new SiteInfo(7149, "S5110"),
            new SiteInfo(7150, "S5159"),
            new SiteInfo(7151, "S3908"),
            new SiteInfo(7152, "S5216"),
            new SiteInfo(7153, "S5216"),
            new SiteInfo(7154, "S5260"),
            new SiteInfo(7155, "S2106"),
            new SiteInfo(7156, "S5477"),
            new SiteInfo(7157, "S5477"),
            new SiteInfo(7158, "S5809"),
            new SiteInfo(7159, "S5063"),
            new SiteInfo(7160, "S2941"),
            new SiteInfo(7161, "S5479"),
            new SiteInfo(7162, "S5479"),
            new SiteInfo(7163, "S5479"),
            new SiteInfo(7164, "S5479"),
            new SiteInfo(7165, "S5479"),
            new SiteInfo(7166, "S5479"),
            new SiteInfo(7168, "S2135"),
            new SiteInfo(7169, "S6406"),
            new SiteInfo(7170, "S6406"),
            new SiteInfo(7171, "S5A63"),
            new SiteInfo(7172, "S2438"),
            new SiteInfo(7173, "S2039"),
            new SiteInfo(7174, "S2039"),
            new SiteInfo(7175, "S6001"),
            new SiteInfo(7177, "S3009"),
            new SiteInfo(7179, "S3009"),
            new SiteInfo(7183, "S3029"),
            new SiteInfo(7186, "S5983"),
            new SiteInfo(7187, "S5921"),
            new SiteInfo(7189, "S5665"),
            new SiteInfo(7190, "S3924"),
            new SiteInfo(7191, "S5A73"),
            new SiteInfo(7192, "S5155"),
            new SiteInfo(7193, "S5A73"),
            new SiteInfo(7194, "S5515"),
            new SiteInfo(7195, "S5515"),
            new SiteInfo(7196, "S5515"),
            new SiteInfo(7197, "S5515"),
            new SiteInfo(7200, "S5250"),
            new SiteInfo(7201, "S5206"),
            new SiteInfo(7202, "S5356"),
            new SiteInfo(7203, "S5356"),
            new SiteInfo(7204, "S5164"),
            new SiteInfo(7206, "S5A81"),
            new SiteInfo(7207, "S5A81"),
            new SiteInfo(7208, "S5A81"),
            new SiteInfo(7209, "S5A81"),
            new SiteInfo(7210, "S5711"),
            new SiteInfo(7211, "S5711"),
            new SiteInfo(7212, "S6398"),
            new SiteInfo(7213, "S6398"),
            new SiteInfo(7214, "S6398"),
            new SiteInfo(7215, "S6398"),
            new SiteInfo(7216, "S6398"),
            new SiteInfo(7217, "S5164"),
            new SiteInfo(7218, "S5144"),
            new SiteInfo(7219, "S5777"),
            new SiteInfo(7220, "S6399"),
            new SiteInfo(7221, "S6398"),
            new SiteInfo(7222, "S5143"),
            new SiteInfo(7223, "S5290"),
            new SiteInfo(7224, "S1A07"),
            new SiteInfo(7225, "S5705"),
            new SiteInfo(7226, "S5705"),
            new SiteInfo(7227, "S5705"),
            new SiteInfo(7234, "S5177"),
            new SiteInfo(7236, "S5177"),
            new SiteInfo(7238, "S5A57"),
            new SiteInfo(7239, "S5A57"),
            new SiteInfo(7240, "S5708"),
            new SiteInfo(7241, "S3901"),
            new SiteInfo(7242, "S5238"),
            new SiteInfo(7243, "S5326"),
            new SiteInfo(7244, "S5398"),
            new SiteInfo(7245, "S5643"),
            new SiteInfo(7246, "S5193"),
            new SiteInfo(7248, "S3802"),
            new SiteInfo(7249, "S3802"),
            new SiteInfo(7250, "S5798"),
            new SiteInfo(7251, "S5408"),
            new SiteInfo(7252, "S5A57"),
            new SiteInfo(7253, "S5A85"),
            new SiteInfo(7255, "S5572"),
            new SiteInfo(7256, "S2411"),
            new SiteInfo(7260, "S5801"),
            new SiteInfo(7262, "S5241"),
            new SiteInfo(7263, "S5870"),
            new SiteInfo(7264, "S5241"),
            new SiteInfo(7265, "S5915"),
            new SiteInfo(7266, "S6427"),
            new SiteInfo(7271, "S5456"),
            new SiteInfo(7272, "S5456"),
            new SiteInfo(7274, "S5525"),
            new SiteInfo(7276, "S5688"),
            new SiteInfo(7279, "S5245"),
            new SiteInfo(7280, "S5553"),
            new SiteInfo(7281, "S5553"),
            new SiteInfo(7282, "S5486"),
            new SiteInfo(7283, "S5486"),
            new SiteInfo(7284, "S5486"),
            new SiteInfo(7285, "S5688"),
            new SiteInfo(7287, "S5241"),
            new SiteInfo(7288, "S5882"),
            new SiteInfo(7289, "S5011"),
            new SiteInfo(7290, "S5011"),
            new SiteInfo(7291, "S5988"),
            new SiteInfo(7292, "S5038"),
            new SiteInfo(7293, "NULL"),
            new SiteInfo(7294, "S5935"),
            new SiteInfo(7295, "S5935"),
            new SiteInfo(7296, "S5193"),
            new SiteInfo(7297, "S5003"),
            new SiteInfo(7298, "S5003"),
            new SiteInfo(7299, "S5003"),
            new SiteInfo(7300, "S5453"),
            new SiteInfo(7301, "S5190"),
            new SiteInfo(7302, "S5946"),
            new SiteInfo(7303, "S5131"),
            new SiteInfo(7304, "S5249"),
            new SiteInfo(7305, "S5093"),
            new SiteInfo(7306, "S5989"),
            new SiteInfo(7308, "S6079"),
            new SiteInfo(7309, "S5736"),
            new SiteInfo(7310, "S5736"),
            new SiteInfo(7311, "S6432"),
            new SiteInfo(7312, "S6432"),
            new SiteInfo(7314, "S5644"),
            new SiteInfo(7315, "S5607"),
            new SiteInfo(7316, "S5458"),
            new SiteInfo(7317, "S5983"),
            new SiteInfo(7318, "S5492"),
            new SiteInfo(7319, "S5492"),
            new SiteInfo(7320, "S5573"),
            new SiteInfo(7321, "S5588"),
            new SiteInfo(7322, "S5588"),
            new SiteInfo(7323, "S5588"),
            new SiteInfo(7324, "S5665"),
            new SiteInfo(7325, "S5B18"),
            new SiteInfo(7326, "S5B18"),
            new SiteInfo(7327, "S2126"),
            new SiteInfo(7328, "S5028"),
            new SiteInfo(7329, "S5028"),
            new SiteInfo(7330, "S5021"),
            new SiteInfo(7333, "S3029"),
            new SiteInfo(7334, "S5469"),
            new SiteInfo(7335, "S3887"),
            new SiteInfo(7336, "S3887"),
            new SiteInfo(7338, "S5643"),
            new SiteInfo(7339, "S5350"),
            new SiteInfo(7340, "S5466"),
            new SiteInfo(7341, "S6172"),
            new SiteInfo(7342, "S6172"),
            new SiteInfo(7343, "S6172"),
            new SiteInfo(7344, "S6172"),
            new SiteInfo(7345, "S6172"),
            new SiteInfo(7346, "S6172"),
            new SiteInfo(7347, "S5241"),
            new SiteInfo(7348, "S3890"),
            new SiteInfo(7349, "S5153"),
            new SiteInfo(7350, "S5866"),
            new SiteInfo(7351, "S5A40"),
            new SiteInfo(7352, "S5A40"),
            new SiteInfo(7353, "S3749"),
            new SiteInfo(7354, "S5341"),
            new SiteInfo(7355, "S2504"),
            new SiteInfo(7356, "S3796"),
            new SiteInfo(7357, "S3320"),
            new SiteInfo(7358, "S3810"),
            new SiteInfo(7363, "S6172"),
            new SiteInfo(7364, "S6172"),
            new SiteInfo(7365, "S5345"),
            new SiteInfo(7367, "S5318"),
            new SiteInfo(7368, "S5701"),
            new SiteInfo(7369, "S3875"),
            new SiteInfo(7370, "S3875"),
            new SiteInfo(7371, "S2653"),
            new SiteInfo(7378, "S2403"),
            new SiteInfo(7381, "S3354"),
            new SiteInfo(7382, "S3354"),
            new SiteInfo(7383, "S5479"),
            new SiteInfo(7384, "S5479"),
            new SiteInfo(7385, "S3010"),
            new SiteInfo(7386, "S5479"),
            new SiteInfo(7387, "S5479"),
            new SiteInfo(7388, "S3338"),
            new SiteInfo(7389, "S5479"),
            new SiteInfo(7390, "S5479"),
            new SiteInfo(7391, "S5254"),
            new SiteInfo(7392, "S2077"),
            new SiteInfo(7393, "S5402"),
            new SiteInfo(7394, "S5241"),
            new SiteInfo(7395, "S5002"),
            new SiteInfo(7396, "S5002"),
            new SiteInfo(7397, "S7017"),
            new SiteInfo(7398, "S7017"),
            new SiteInfo(7399, "S5186"),
            new SiteInfo(7400, "S5149"),
            new SiteInfo(7401, "S3847"),
            new SiteInfo(7402, "S3729"),
            new SiteInfo(7403, "S1919"),
            new SiteInfo(7406, "S2047"),
            new SiteInfo(7407, "S5093"),
            new SiteInfo(7408, "S5024"),
            new SiteInfo(7410, "S5918"),
            new SiteInfo(7411, "S5084"),
            new SiteInfo(7412, "S5966"),
            new SiteInfo(7415, "S5494"),
            new SiteInfo(7416, "S5494"),
            new SiteInfo(7417, "S5731"),
            new SiteInfo(7418, "S3376"),
            new SiteInfo(7419, "S2051"),
            new SiteInfo(7420, "S5987"),
            new SiteInfo(7421, "S5987"),
            new SiteInfo(7422, "S5951"),
            new SiteInfo(7425, "S5A80"),
            new SiteInfo(7426, "S5755"),
            new SiteInfo(7427, "S5755"),
            new SiteInfo(7428, "S5444"),
            new SiteInfo(7429, "S2423"),
            new SiteInfo(7430, "S5574"),
            new SiteInfo(7431, "S5049"),
            new SiteInfo(7432, "S5488"),
            new SiteInfo(7433, "S5B35"),
            new SiteInfo(7434, "S5487"),
            new SiteInfo(7436, "S5658"),
            new SiteInfo(7437, "S5658"),
            new SiteInfo(7438, "S5531"),
            new SiteInfo(7439, "S5124"),
            new SiteInfo(7440, "S5124"),
            new SiteInfo(7441, "S5124"),
            new SiteInfo(7442, "S5124"),
            new SiteInfo(7443, "S5508"),
            new SiteInfo(7444, "S5508"),
            new SiteInfo(7445, "S5110"),
            new SiteInfo(7447, "S5460"),
            new SiteInfo(7448, "S5460"),
            new SiteInfo(7450, "S5507"),
            new SiteInfo(7451, "S5608"),
            new SiteInfo(7455, "S5802"),
            new SiteInfo(7456, "S2156"),
            new SiteInfo(7457, "S3500"),
            new SiteInfo(7460, "382083"),
            new SiteInfo(7461, "S5889"),
            new SiteInfo(7462, "S2531"),
            new SiteInfo(7463, "S5598"),
            new SiteInfo(7464, "S5410"),
            new SiteInfo(7465, "S5775"),
            new SiteInfo(7466, "S5775"),
            new SiteInfo(7467, "S5490"),
            new SiteInfo(7468, "S5A75"),
            new SiteInfo(7469, "S5A47"),
            new SiteInfo(7470, "S5799"),
            new SiteInfo(7471, "S4223"),
            new SiteInfo(7472, "S4223"),
            new SiteInfo(7473, "S5799"),
            new SiteInfo(7474, "S5164"),
            new SiteInfo(7475, "S5164"),
            new SiteInfo(7476, "S5842"),
            new SiteInfo(7477, "S5842"),
            new SiteInfo(7479, "S5987"),
            new SiteInfo(7480, "S5695"),
            new SiteInfo(7481, "S5168"),
            new SiteInfo(7482, "S5168"),
            new SiteInfo(7483, "S4227"),
            new SiteInfo(7484, "S2430"),
            new SiteInfo(7485, "S5667"),
            new SiteInfo(7486, "S5771"),
            new SiteInfo(7487, "S5771"),
            new SiteInfo(7488, "S5001"),
            new SiteInfo(7490, "S5B30"),
            new SiteInfo(7495, "S5111"),
            new SiteInfo(7496, "S5111"),
            new SiteInfo(7497, "S5746"),
            new SiteInfo(7498, "S2470"),
            new SiteInfo(7499, "S5B30"),
            new SiteInfo(7500, "S4004"),
            new SiteInfo(7501, "S3739"),
            new SiteInfo(7502, "S2635"),
            new SiteInfo(7503, "S5111"),
            new SiteInfo(7504, "S5111"),
            new SiteInfo(7505, "S5070"),
            new SiteInfo(7506, "S5598"),
            new SiteInfo(7507, "S2446"),
            new SiteInfo(7508, "S2446"),
            new SiteInfo(7509, "S5070"),
            new SiteInfo(7511, "S5987"),
            new SiteInfo(7512, "S5B18"),
            new SiteInfo(7513, "S5342"),
            new SiteInfo(7514, "S5111"),
            new SiteInfo(7515, "S5111"),
            new SiteInfo(7516, "S5742"),
            new SiteInfo(7521, "S4001"),
            new SiteInfo(7522, "S4001"),
            new SiteInfo(7523, "S5065"),
            new SiteInfo(7524, "S5512"),
            new SiteInfo(7525, "S5A36"),
            new SiteInfo(7526, "S5A36"),
            new SiteInfo(7527, "S5981"),
            new SiteInfo(7528, "S3964"),
            new SiteInfo(7529, "S3759"),
            new SiteInfo(7530, "S5255"),
            new SiteInfo(7531, "S5731"),
            new SiteInfo(7532, "S5338"),
            new SiteInfo(7533, "S5168"),
            new SiteInfo(7534, "S5168"),
            new SiteInfo(7535, "S5205"),
            new SiteInfo(7536, "S5770"),
            new SiteInfo(7538, "S5689"),
            new SiteInfo(7539, "S5493"),
            new SiteInfo(7540, "S5493"),
            new SiteInfo(7541, "S2442"),
            new SiteInfo(6909, null),
            new SiteInfo(7414, null),
            new SiteInfo(7510, null),
            new SiteInfo(7537, null),
            new SiteInfo(7542, null),
            new SiteInfo(7544, null),
            new SiteInfo(7545, null),
            new SiteInfo(7546, null),
            new SiteInfo(7547, null)
        };

        #endregion

        #region [ Fields ]

        private DB.PQViewConnections Connections;

        #endregion

        #region [ Methods ]

        public void Start()
        {
            CheckLicenseValidity();

            Connections = new DB.PQViewConnections();
            StartEventTimer();
            StartTrendingTimer();
        }

        private static void CheckLicenseValidity()
        {
            License.LoadLicenseFromFile();
            PQViewLicense.LicenseValidity validity = License.LicenseValidity(true);
            bool valid = validity == PQViewLicense.LicenseValidity.VALID;
            bool sdkValid = License.IsComponentValid("SDK.DATALAYER");

            if (!valid)
                Log.Error($"License is invalid or expired! Validity code: {validity}");
            else if (!sdkValid)
                Log.Error("License is not valid for SDK");

            if (!valid || !sdkValid)
                Environment.Exit(0);
        }

        private static int GetHashCode(string text)
        {
            byte[] data = Encoding.Unicode.GetBytes(text);
            return GetHashCode(data);
        }

        private static int GetHashCode(byte[] data)
        {
            Crc32 crc32 = new Crc32();
            crc32.Update(data);
            return (int)crc32.Value;
        }

        private DB.Site GetSite(int siteID)
        {
            KeyValuePair<int,object>[] args = Connections.ConnectionIDs.Select(connectionID => new KeyValuePair<int,object>(connectionID, siteID)).ToArray();
            DB.Site[] sites = null;
            Connections.GetSites(args, ref sites);

            return sites.FirstOrDefault();
        }

        private static string GetAssetKey(int siteID)
        {
            return $"PQView4 {siteID}";
        }

        private DB.SitePropertyValue GetSitePropertyValue(int siteID, string propertyName)
        {
            KeyValuePair<int,object>[] siteIDArgs =
                Connections.ConnectionIDs.Select(connectionID => new KeyValuePair<int,object>(connectionID, siteID)).ToArray();

            KeyValuePair<int,object>[] propertyNameArgs =
                Connections.ConnectionIDs.Select(connectionID => new KeyValuePair<int,object>(connectionID, propertyName)).ToArray();

            DB.SitePropertyValue[] sitePropertyValues = null;
            Connections.GetSitePropertyValues(siteIDArgs, propertyNameArgs, ref sitePropertyValues);

            return sitePropertyValues.FirstOrDefault();
        }

        private void StartEventTimer()
        {
            const int interval = 300000;   // 5 Minutes

            Action timerAction = null;
            timerAction = () =>
            {
                int connectionID;

                try
                {
                    connectionID = Connections.Connect(0, "PQView3Connection", $"Data Source=pqsql.example; Initial Catalog=pqview3; User Id=pqview; Password={PQViewPassword}");

                    try
                    {
                        LoadEvents();
                    }
                    finally
                    {
                        Connections.CloseConnection(connectionID);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message, ex);
                }

                timerAction.DelayAndExecute(interval);
            };

            timerAction.DelayAndExecute(0);
        }

        private void LoadEvents()
        {
            Stopwatch allSitesStopwatch = Stopwatch.StartNew();

            foreach (SiteInfo siteInfo in SiteList)
            {
                int siteID = siteInfo.SiteID;
                string assetKey = GetAssetKey(siteID);
                string siteName = Connections.GetSiteName(Connections.ConnectionIDs.First(), siteID, true);

                Log.Info($"[Site {siteID}] Loading events for site [{siteName}]...");

                Meter meter = GetOrUploadMeter(siteInfo);

                if ((object)meter == null)
                    continue;

                List<DB.EventInfo> eventList = GetEventList(siteID);

                foreach (DB.EventInfo eventInfo in eventList)
                {
                    long whenTicksUTC = eventInfo.WhenUTC.Ticks % TimeSpan.TicksPerSecond;
                    long whenTicksLocal = eventInfo.WhenLocal.Ticks % TimeSpan.TicksPerSecond;
                    DateTime when = eventInfo.WhenUTC.AddTicks(whenTicksLocal - whenTicksUTC);
                    string fileName = $"{when:yyyyMMddTHHmmssfff}-{eventInfo.EventID}.pqd";
                    string filePath = Path.Combine(Path.DirectorySeparatorChar + "pqview4", "events", assetKey, fileName);

                    if (XDAHasFile(filePath))
                        continue;

                    Log.Info($"[Site {siteID}] [Event {eventInfo.EventID}] Loading event into the PQDIF file...");

                    ContainerRecord containerRecord = ContainerRecord.CreateContainerRecord();
                    containerRecord.FileName = Path.GetFileName(filePath);
                    containerRecord.CompressionStyle = CompressionStyle.RecordLevel;
                    containerRecord.CompressionAlgorithm = CompressionAlgorithm.Zlib;

                    DataSourceRecord dataSourceRecord = DataSourceRecord.CreateDataSourceRecord(siteName);
                    ObservationRecord observationRecord = ObservationRecord.CreateObservationRecord(dataSourceRecord);
                    LoadEvent(observationRecord, eventInfo);

                    byte[] fileData;

                    using (MemoryStream stream = new MemoryStream())
                    using (LogicalWriter writer = new LogicalWriter(stream))
                    {
                        writer.Write(containerRecord);
                        writer.Write(observationRecord);
                        fileData = stream.ToArray();
                    }

                    string pqdPath = Path.Combine("PQDIF", assetKey);
                    string localPath = Path.Combine(pqdPath, fileName);

                    Log.Info($"[Site {siteID}] [Event {eventInfo.EventID}] Creating local PQDIF file...");

                    Directory.CreateDirectory(pqdPath);
                    File.WriteAllBytes(localPath, fileData);

                    Log.Info($"[Site {siteID}] [Event {eventInfo.EventID}] Uploading PQDIF file to openXDA...");

                    Action<string> logger = message =>
                        Log.Info($"[Site {siteID}] [Event {eventInfo.EventID}] {message}");

                    int fileGroupID = UploadFileData(filePath, fileData, logger);

                    Log.Info($"[Site {siteID}] [Event {eventInfo.EventID}] Requesting for openXDA to process the new file...");

                    SendProcessSignal(meter.ID, fileGroupID);
                }

                Log.Info($"[Site {siteID}] Finished loading events into openXDA.");
            }

            Log.Debug($"Loaded events for all sites in {allSitesStopwatch.Elapsed}.");
        }

        private List<DB.EventInfo> GetEventList(int siteID)
        {
            DateTime now = DateTime.UtcNow;
            DateTime startDate = now.AddDays(-2);

            List<DB.EventListFilters> filters = new List<DB.EventListFilters>()
            {
                new DB.EventListFilters()
                {
                    ConnectionID = Connections.ConnectionIDs.First(),
                    ShowFreqEvents = true,
                    ShowRMSVarEvents = true,
                    ShowTransEvents = true,
                    SiteSelector = siteID,
                    StartDate = startDate,
                    FinishDate = now
                }
            };

            List<DB.EventInfo> eventList = null;
            Connections.GetEventList(filters, ref eventList);

            return eventList;
        }

        private void LoadEvent(ObservationRecord observationRecord, DB.EventInfo eventInfo)
        {
            DateTime when = eventInfo.WhenUTC;

            if (when.TimeOfDay.Ticks % TimeSpan.TicksPerSecond == 0)
                when = when.AddTicks(eventInfo.WhenLocal.TimeOfDay.Ticks % TimeSpan.TicksPerSecond);

            observationRecord.Name = eventInfo.EventType;
            observationRecord.StartTime = when;

            DB.EventTrend eventTrend = null;
            Connections.GetEventTrend(eventInfo, ref eventTrend);

            foreach (DB.EventTrend.Record record in eventTrend.Records)
            {
                int channelKey = (int)record.ChannelID;
                int characteristic = DB.Channel.Characteristic(channelKey);
                Guid quantityCharacteristic = QuantityCharacteristicLookup.TryGetValue(characteristic, out Guid id) ? id : QuantityCharacteristic.None;

                if (quantityCharacteristic != QuantityCharacteristic.Instantaneous)
                    continue;

                ChannelDefinition channelDefinition = GetChannel(observationRecord.DataSource, record);
                ChannelInstance channelInstance = observationRecord.AddNewChannelInstance(channelDefinition);
                LoadRecord(channelInstance, record);
            }
        }

        private static ChannelDefinition GetChannel(DataSourceRecord dataSourceRecord, DB.EventTrend.Record record)
        {
            int channelKey = (int)record.ChannelID;
            int phase = DB.Channel.Phase(channelKey);
            int quantity = DB.Channel.Quantity(channelKey);
            int characteristic = DB.Channel.Characteristic(channelKey);
            QuantityMeasured quantityMeasured = QuantityMeasuredLookup.TryGetValue(quantity, out QuantityMeasured measured) ? measured : QuantityMeasured.None;
            Guid quantityCharacteristic = QuantityCharacteristicLookup.TryGetValue(characteristic, out Guid id) ? id : QuantityCharacteristic.None;

            ChannelInfo channelInfo = new ChannelInfo()
            {
                ChannelName = DB.Channel.EventChannelName(channelKey),
                Phase = PhaseLookup.TryGetValue(phase, out Phase p) ? p : Phase.None,
                QuantityMeasured = quantityMeasured,
                QuantityType = QuantityType.WaveForm,
                QuantityCharacteristic = quantityCharacteristic,
                QuantityUnits = GetQuantityUnits(quantityMeasured, quantityCharacteristic),
                TimeStorageMethods = (record.Samples.Timestamps == null) ? StorageMethods.Scaled | StorageMethods.Increment : StorageMethods.Values,
                SeriesValueTypes = new[] { SeriesValueType.Val }
            };

            return GetChannel(dataSourceRecord, channelInfo);
        }

        private static void LoadRecord(ChannelInstance channelInstance, DB.EventTrend.Record record)
        {
            SeriesInstance seriesInstance = channelInstance.AddNewSeriesInstance();
            SeriesInstance valueInstance = channelInstance.AddNewSeriesInstance();
            List<float> timeValues = record.Samples.Timestamps?.SelectMany(arr => arr).ToList();
            List<float> values = record.Samples.Values.SelectMany(arr => arr).SkipWhile(val => timeValues == null && float.IsNaN(val)).ToList();

            if ((object)timeValues == null)
            {
                if ((object)seriesInstance.SeriesScale == null)
                    seriesInstance.SeriesScale = new ScalarElement();

                seriesInstance.SeriesScale.TypeOfValue = PhysicalType.Real8;
                seriesInstance.SeriesScale.SetReal8(record.SamplePeriod);

                timeValues = new List<float>()
                {
                    1f,                 // Sample start index
                    values.Count,       // Number of samples
                    1f                  // Step size
                };
            }

            if ((object)seriesInstance.SeriesValues == null)
                seriesInstance.SeriesValues = new VectorElement();

            seriesInstance.SeriesValues.TypeOfValue = PhysicalType.Real4;
            seriesInstance.SeriesValues.Size = timeValues.Count;

            for (int i = 0; i < timeValues.Count; i++)
                seriesInstance.SeriesValues.SetReal4(i, timeValues[i]);

            if ((object)valueInstance.SeriesValues == null)
                valueInstance.SeriesValues = new VectorElement();

            valueInstance.SeriesValues.TypeOfValue = PhysicalType.Real4;
            valueInstance.SeriesValues.Size = values.Count;

            for (int i = 0; i < values.Count; i++)
                valueInstance.SeriesValues.SetReal4(i, values[i]);
        }

        private void StartTrendingTimer()
        {
            const int interval = 3600000 * 12;   // 12 hours

            Action timerAction = null;
            timerAction = () =>
            {
                int connectionID;

                try
                {
                    connectionID = Connections.Connect(0, "PQView3Connection", $"Data Source=pqsql.example; Initial Catalog=pqview3; User Id=pqview; Password={PQViewPassword}");

                    try
                    {
                        LoadTrends();
                    }
                    finally
                    {
                        Connections.CloseConnection(connectionID);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message, ex);
                }

                timerAction.DelayAndExecute(interval);
            };

            timerAction.DelayAndExecute(0);
        }

        private void LoadTrends()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            foreach (SiteInfo siteInfo in SiteList)
            {
                int siteID = siteInfo.SiteID;
                string siteName = Connections.GetSiteName(Connections.ConnectionIDs.First(), siteID, true);

                Log.Info($"[Site {siteID}] Loading trending data for site [{siteName}]...");

                Meter meter = GetOrUploadMeter(siteInfo);

                if ((object)meter == null)
                    continue;

                Log.Info($"[Site {siteID}] Loading trending data for today...");

                DateTime today = DateTime.UtcNow.Date;
                LoadTrends(siteID, meter, today);

                Log.Info($"[Site {siteID}] Loading trending data for yesterday...");

                DateTime yesterday = today.AddDays(-1);
                LoadTrends(siteID, meter, yesterday);
            }

            Log.Debug($"Loaded trending data for all sites in {stopwatch.Elapsed}.");
        }

        private void LoadTrends(int siteID, Meter meter, DateTime date)
        {
            // Gather all the channel info for trending
            DB.Channel[] channels = null;
            Connections.GetChannels(null, siteID, ref channels);

            DB.DataSelector dataSelector = new DB.DataSelector()
            {
                SiteSelector = siteID,
                ChannelSelector = channels,
                FormatSelector = "Min,Max,Avg,Val"
            };

            List<DB.SampleList> steadyStateSamples = null;
            DB.Aggregation aggregation = new DB.Aggregation();
            Connections.GetSteadyStateSamples(date, date.AddDays(1), new[] { dataSelector }, ref steadyStateSamples, aggregation);

            string assetKey = GetAssetKey(siteID);
            string fileName = $"{date:yyyyMMddTHHmmss}.pqd";
            ContainerRecord containerRecord = ContainerRecord.CreateContainerRecord();
            containerRecord.FileName = fileName;
            containerRecord.CompressionStyle = CompressionStyle.RecordLevel;
            containerRecord.CompressionAlgorithm = CompressionAlgorithm.Zlib;
            string siteName = Connections.GetSiteName(Connections.ConnectionIDs.First(), siteID, true);
            DataSourceRecord dataSourceRecord = DataSourceRecord.CreateDataSourceRecord(siteName);
            ObservationRecord observationRecord = ObservationRecord.CreateObservationRecord(dataSourceRecord);
            observationRecord.Name = $"{date:yyyy-MM-dd}";
            observationRecord.StartTime = date;
            string filePath = Path.Combine(Path.DirectorySeparatorChar + "pqview4", "trends", assetKey, fileName);

            IEnumerable<IGrouping<int, DB.SampleList>> samplesGroupings = steadyStateSamples
                .Where(samples => samples.Samples.Any())
                .GroupBy(samples => samples.Channel)
                .OrderBy(samples => samples.Key);

            if (!HasChanged(filePath, samplesGroupings))
            {
                Log.Info($"[Site {siteID}] [Trend {date:yyyy-MM-dd}] No change detected in PQDIF file.");
                return;
            }

            Log.Info($"[Site {siteID}] [Trend {date:yyyy-MM-dd}] Loading trending data into PQDIF file...");

            foreach (IGrouping<int, DB.SampleList> grouping in samplesGroupings)
                LoadSampleList(observationRecord, grouping);

            byte[] fileData;

            using (MemoryStream stream = new MemoryStream())
            using (LogicalWriter writer = new LogicalWriter(stream))
            {
                writer.Write(containerRecord);
                writer.Write(observationRecord);
                fileData = stream.ToArray();
            }

            Log.Info($"[Site {siteID}] [Trend {date:yyyy-MM-dd}] Creating local PQDIF file...");

            string pqdPath = Path.Combine("PQDIF", assetKey);
            string localPath = Path.Combine(pqdPath, fileName);
            Directory.CreateDirectory(pqdPath);
            File.WriteAllBytes(localPath, fileData);

            Log.Info($"[Site {siteID}] [Trend {date:yyyy-MM-dd}] Uploading PQDIF file to openXDA...");

            Action<string> logger = message =>
                Log.Info($"[Site {siteID}] [Trend {date:yyyy-MM-dd}] {message}");

            int fileGroupID = UploadFileData(filePath, fileData, logger);

            Log.Info($"[Site {siteID}] [Trend {date:yyyy-MM-dd}] Requesting for openXDA to process the new file...");

            SendProcessSignal(meter.ID, fileGroupID);
        }

        private ChannelDefinition GetChannel(DataSourceRecord dataSourceRecord, IGrouping<int, DB.SampleList> samplesGrouping)
        {
            int key = samplesGrouping.Key;
            int phase = DB.Channel.Phase(key);
            int quantity = DB.Channel.Quantity(key);
            int characteristic = DB.Channel.Characteristic(key);
            QuantityMeasured quantityMeasured = QuantityMeasuredLookup.TryGetValue(quantity, out QuantityMeasured measured) ? measured : QuantityMeasured.None;
            Guid quantityCharacteristic = QuantityCharacteristicLookup.TryGetValue(characteristic, out Guid id) ? id : QuantityCharacteristic.None;

            ChannelInfo channelInfo = new ChannelInfo()
            {
                ChannelName = Connections.GetChannelName(key),
                Phase = PhaseLookup.TryGetValue(phase, out Phase p) ? p : Phase.None,
                QuantityMeasured = quantityMeasured,
                QuantityType = QuantityType.ValueLog,
                QuantityCharacteristic = quantityCharacteristic,
                QuantityUnits = GetQuantityUnits(quantityMeasured, quantityCharacteristic),
                TimeStorageMethods = StorageMethods.Values,
                SeriesValueTypes = samplesGrouping.OrderBy(GetOrderID).Select(samples => GetSeriesValueType((DB.PQD.Format)DB.PQD.GetFormatID(samples.Format))).ToArray()
            };

            return GetChannel(dataSourceRecord, channelInfo);
        }

        private bool HasChanged(string filePath, IEnumerable<IGrouping<int, DB.SampleList>> samplesGroupings)
        {
            int hashCode = GetHashCode(filePath);

            DataFile dataFile = openXDA.DataPusher.WebAPIHub.GetRecordsWhere(XDAAddress, nameof(DataFile), $"FilePathHash = {hashCode}", XDAUser)
                .Cast<DataFile>()
                .FirstOrDefault(file => file.FilePath == filePath);

            if ((object)dataFile == null)
                return true;

            FileBlob fileBlob = openXDA.DataPusher.WebAPIHub.GetRecordsWhere(XDAAddress, nameof(FileBlob), $"DataFileID = {dataFile.ID}", XDAUser)
                .FirstOrDefault();

            if ((object)fileBlob == null)
                return true;

            ObservationRecord observationRecord;

            using (MemoryStream stream = new MemoryStream(fileBlob.Blob))
            using (LogicalParser parser = new LogicalParser(stream))
            {
                if (!parser.HasNextObservationRecord())
                    return true;

                observationRecord = parser.NextObservationRecord();
            }

            foreach (IGrouping<int, DB.SampleList> samplesGrouping in samplesGroupings)
            {
                if (HasChanged(samplesGrouping, observationRecord))
                    return true;
            }

            return false;
        }

        private bool HasChanged(IGrouping<int, DB.SampleList> samplesGrouping, ObservationRecord observationRecord)
        {
            DataSourceRecord dataSourceRecord = observationRecord.DataSource;
            ChannelDefinition channelDefinition = GetChannel(dataSourceRecord, samplesGrouping);

            List<DateTime> timeValues = samplesGrouping
                .SelectMany(samples => samples.Samples)
                .Select(sample => sample.T)
                .Distinct()
                .OrderBy(time => time)
                .ToList();

            bool matchingInstanceFound = observationRecord.ChannelInstances
                .Where(instance => instance.Definition == channelDefinition)
                .Where(instance => instance.SeriesInstances.Count == samplesGrouping.Count() + 1)
                .Where(instance => instance.SeriesInstances[0].OriginalValues.Count == timeValues.Count)
                .Any();

            return !matchingInstanceFound;
        }

        private void LoadSampleList(ObservationRecord observationRecord, IGrouping<int, DB.SampleList> samplesGrouping)
        {
            DataSourceRecord dataSourceRecord = observationRecord.DataSource;
            ChannelDefinition channelDefinition = GetChannel(dataSourceRecord, samplesGrouping);
            ChannelInstance channelInstance = observationRecord.AddNewChannelInstance(channelDefinition);

            SeriesInstance timeInstance = channelInstance.AddNewSeriesInstance();

            List<DateTime> timeValues = samplesGrouping
                .SelectMany(samples => samples.Samples)
                .Select(sample => sample.T)
                .Distinct()
                .OrderBy(time => time)
                .ToList();

            if ((object)timeInstance.SeriesValues == null)
                timeInstance.SeriesValues = new VectorElement();

            timeInstance.SeriesValues.TypeOfValue = PhysicalType.Real8;
            timeInstance.SeriesValues.Size = timeValues.Count;

            for (int i = 0; i < timeValues.Count; i++)
                timeInstance.SeriesValues.SetReal8(i, (timeValues[i] - observationRecord.StartTime).TotalSeconds);

            foreach (DB.SampleList samplesList in samplesGrouping.OrderBy(GetOrderID))
            {
                SeriesInstance seriesInstance = channelInstance.AddNewSeriesInstance();

                Func<DateTime, IEnumerable<DB.Sample>, double> sampleSelector =
                    (t, samps) => samps
                        .Select(samp => samp.S)
                        .DefaultIfEmpty(double.NaN)
                        .First();

                List<double> values = timeValues
                    .GroupJoin(samplesList.Samples, t => t, samp => samp.T, sampleSelector)
                    .ToList();

                if ((object)seriesInstance.SeriesValues == null)
                    seriesInstance.SeriesValues = new VectorElement();

                seriesInstance.SeriesValues.TypeOfValue = PhysicalType.Real8;
                seriesInstance.SeriesValues.Size = timeValues.Count;

                for (int i = 0; i < timeValues.Count; i++)
                    seriesInstance.SeriesValues.SetReal8(i, values[i]);
            }
        }

        private static int GetOrderID(DB.SampleList samples)
        {
            Guid[] seriesValueTypes = new[]
            {
                SeriesValueType.Min,
                SeriesValueType.Max,
                SeriesValueType.Avg,
                SeriesValueType.Val
            };

            DB.PQD.Format format = (DB.PQD.Format)DB.PQD.GetFormatID(samples.Format);
            Guid type = GetSeriesValueType(format);
            return Array.IndexOf(seriesValueTypes, type);
        }

        private bool XDAHasFile(string filePath)
        {
            int hashCode = GetHashCode(filePath);

            return openXDA.DataPusher.WebAPIHub.GetRecordsWhere(XDAAddress, nameof(DataFile), $"FilePathHash = {hashCode}", XDAUser)
                .Cast<DataFile>()
                .Any(file => file.FilePath == filePath);
        }

        // The event and trend timers may look up a new site's meter at the same time: only one creates it
        [MethodImpl(MethodImplOptions.Synchronized)]
        private Meter GetOrUploadMeter(SiteInfo siteInfo)
        {
            int siteID = siteInfo.SiteID;

            Log.Info($"[Site {siteID}] Loading meter from openXDA...");

            string assetKey = GetAssetKey(siteID);

            // If meter has already been uploaded, just return that instance
            Meter meter = openXDA.DataPusher.WebAPIHub.GetRecordsWhere(XDAAddress, nameof(Meter), $"AssetKey = '{assetKey}'", XDAUser)
                .FirstOrDefault();

            if ((object)meter == null)
            {
                Log.Info($"[Site {siteID}] Meter not found for site in openXDA.");

                DB.Site site = GetSite(siteID);

                if ((object)site == null)
                {
                    Log.Error($"[Site {siteID}] Site not found in PQView database!");
                    return null;
                }

                MeterLocation meterLocation = null;

                if (siteInfo.StationKey != null)
                {
                    meterLocation = openXDA.DataPusher.WebAPIHub.GetRecordsWhere(XDAAddress, nameof(MeterLocation), $"AssetKey = '{siteInfo.StationKey}'", XDAUser)
                        .FirstOrDefault();
                }

                if ((object)meterLocation == null)
                {
                    Log.Info($"[Site {siteID}] Loading meter location into openXDA database...");

                    meterLocation = new MeterLocation();
                    meterLocation.AssetKey = assetKey;
                    meterLocation.Latitude = GetSitePropertyValue(siteID, "Latitude")?.ValueNumber ?? 0.0D;
                    meterLocation.Longitude = GetSitePropertyValue(siteID, "Longitude")?.ValueNumber ?? 0.0D;
                    meterLocation.Name = site.siteName;
                    meterLocation.Description = site.extendedSiteName;
                    meterLocation.ID = openXDA.DataPusher.WebAPIHub.CreateRecord(XDAAddress, nameof(MeterLocation), JObject.FromObject(meterLocation), XDAUser);
                }

                Log.Info($"[Site {siteID}] Loading meter into openXDA database...");

                meter = new Meter();
                meter.MeterLocationID = meterLocation.ID;
                meter.AssetKey = assetKey;
                meter.Name = site.siteName;
                meter.Description = site.extendedSiteName;
                meter.Make = GetSitePropertyValue(siteID, "Vendor")?.ValueText ?? "PQView4";
                meter.Model = GetSitePropertyValue(siteID, "Equipment")?.ValueText ?? "Unknown";
                meter.ID = openXDA.DataPusher.WebAPIHub.CreateRecord(XDAAddress, nameof(Meter), JObject.FromObject(meter), XDAUser);

                Line line = null;

                if (siteInfo.LineKey != null)
                {
                    line = openXDA.DataPusher.WebAPIHub.GetRecordsWhere(XDAAddress, nameof(Line), $"AssetKey = '{siteInfo.LineKey}'", XDAUser)
                        .FirstOrDefault();
                }

                if ((object)line == null)
                {
                    Log.Info($"[Site {siteID}] Loading line into openXDA database...");

                    line = new Line();
                    line.AssetKey = assetKey;
                    line.Length = GetSitePropertyValue(siteID, "Line Length")?.ValueNumber ?? 0.0D;
                    line.VoltageKV = site.nominalBaseVLL / 1000.0D;
                    line.ID = openXDA.DataPusher.WebAPIHub.CreateRecord(XDAAddress, nameof(Line), JObject.FromObject(line), XDAUser);
                }

                MeterLocationLine meterLocationLine = openXDA.DataPusher.WebAPIHub.GetRecordsWhere(XDAAddress, nameof(MeterLocationLine), $"MeterLocationID = {meterLocation.ID} AND LineID = {line.ID}", XDAUser)
                    .FirstOrDefault();

                if ((object)meterLocationLine == null)
                {
                    Log.Info($"[Site {siteID}] Loading mapping for meter location to line into openXDA database...");

                    meterLocationLine = new MeterLocationLine();
                    meterLocationLine.MeterLocationID = meterLocation.ID;
                    meterLocationLine.LineID = line.ID;
                    meterLocationLine.ID = openXDA.DataPusher.WebAPIHub.CreateRecord(XDAAddress, nameof(MeterLocationLine), JObject.FromObject(meterLocationLine), XDAUser);
                }

                Log.Info($"[Site {siteID}] Loading mapping for meter to line into openXDA database...");

                MeterLine meterLine = new MeterLine();
                meterLine.MeterID = meter.ID;
                meterLine.LineID = line.ID;
                meterLine.LineName = site.siteName;
                meterLine.ID = openXDA.DataPusher.WebAPIHub.CreateRecord(XDAAddress, nameof(MeterLine), JObject.FromObject(meterLine), XDAUser);

                if (siteInfo.PQIFacility >= 0)
                {
                    Log.Info($"[Site {siteID}] Loading mapping for meter to PQI facility into openXDA database...");

                    MeterFacility meterFacility = new MeterFacility();
                    meterFacility.MeterID = meter.ID;
                    meterFacility.FacilityID = siteInfo.PQIFacility;
                    openXDA.DataPusher.WebAPIHub.CreateRecord(XDAAddress, nameof(MeterFacility), JObject.FromObject(meterFacility), XDAUser);
                }
            }

            return meter;
        }

        private int UploadFileData(string filePath, byte[] fileData, Action<string> logger)
        {
            int hashCode = GetHashCode(filePath);

            DataFile dataFile = openXDA.DataPusher.WebAPIHub.GetRecordsWhere(XDAAddress, nameof(DataFile), $"FilePathHash = {hashCode}", XDAUser)
                .Cast<DataFile>()
                .FirstOrDefault(file => file.FilePath == filePath);

            if ((object)dataFile != null)
            {
                logger("Uploading PQDIF file data into openXDA...");

                FileBlob fileBlob = openXDA.DataPusher.WebAPIHub.GetRecordsWhere(XDAAddress, nameof(FileBlob), $"DataFileID = {dataFile.ID}", XDAUser)
                    .FirstOrDefault();

                if ((object)fileBlob == null)
                {
                    fileBlob = new FileBlob()
                    {
                        DataFileID = dataFile.ID,
                    };

                    fileBlob.Blob = fileData;

                    openXDA.DataPusher.WebAPIHub.CreateRecord(XDAAddress, nameof(FileBlob), JObject.FromObject(fileBlob), XDAUser);
                }
                else
                {
                    fileBlob.Blob = fileData;
                    openXDA.DataPusher.WebAPIHub.UpdateRecord(XDAAddress, nameof(FileBlob), JObject.FromObject(fileBlob), XDAUser);
                }

                return dataFile.FileGroupID;
            }

            logger("Uploading file group for PQDIF file into openXDA...");

            FileGroup fileGroup = new FileGroup();
            fileGroup.FileHash = GetHashCode(fileData);
            fileGroup.ID = openXDA.DataPusher.WebAPIHub.CreateRecord(XDAAddress, nameof(FileGroup), JObject.FromObject(fileGroup), XDAUser);

            DateTime now = DateTime.UtcNow;
            string timeZoneID = openXDA.DataPusher.WebAPIHub.GetRecordsWhere(XDAAddress, nameof(Setting), "Name = 'XDATimeZone'", XDAUser)
                .Cast<Setting>()
                .Select(setting => setting.Value)
                .FirstOrDefault() ?? "UTC";

            TimeZoneInfo xdaTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneID);

            logger("Uploading data file for PQDIF file into openXDA...");

            dataFile = new DataFile();
            dataFile.FileGroupID = fileGroup.ID;
            dataFile.FilePath = filePath;
            dataFile.FilePathHash = GetHashCode(filePath);
            dataFile.FileSize = fileData.Length;
            dataFile.CreationTime = TimeZoneInfo.ConvertTimeFromUtc(now, xdaTimeZone);
            dataFile.LastAccessTime = TimeZoneInfo.ConvertTimeFromUtc(now, xdaTimeZone);
            dataFile.LastWriteTime = TimeZoneInfo.ConvertTimeFromUtc(now, xdaTimeZone);
            dataFile.ID = openXDA.DataPusher.WebAPIHub.CreateRecord(XDAAddress, nameof(DataFile), JObject.FromObject(dataFile), XDAUser);

            logger("Uploading PQDIF file data into openXDA...");

            FileBlob blob = new FileBlob();
            blob.DataFileID = dataFile.ID;
            blob.Blob = fileData;
            blob.ID = openXDA.DataPusher.WebAPIHub.CreateRecord(XDAAddress, nameof(FileBlob), JObject.FromObject(blob), XDAUser);

            return fileGroup.ID;
        }

        private void SendProcessSignal(int meterID, int fileGroupID)
        {
            Dictionary<string, int> processInfo = new Dictionary<string, int>();
            processInfo.Add("FileGroupID", fileGroupID);
            processInfo.Add("MeterID", meterID);
            openXDA.DataPusher.WebAPIHub.ProcessFileGroup(XDAAddress, JObject.FromObject(processInfo), XDAUser);
        }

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

            if (new[] { QuantityCharacteristic.P, QuantityCharacteristic.PDemand, QuantityCharacteristic.PPredDemand, QuantityCharacteristic.PPeakDemand, QuantityCharacteristic.PHarmonic, QuantityCharacteristic.PHarmonicUnsigned, QuantityCharacteristic.PFund }.Contains(quantityCharacteristic))
                return QuantityUnits.Watts;

            if (new[] { QuantityCharacteristic.Q, QuantityCharacteristic.QDemand, QuantityCharacteristic.QPredDemand, QuantityCharacteristic.QFund, QuantityCharacteristic.QPeakDemand }.Contains(quantityCharacteristic))
                return QuantityUnits.Vars;

            if (new[] { QuantityCharacteristic.S, QuantityCharacteristic.SDemand, QuantityCharacteristic.SPredDemand, QuantityCharacteristic.SVector, QuantityCharacteristic.SVectorFund, QuantityCharacteristic.SFund, QuantityCharacteristic.SArith, QuantityCharacteristic.SArithFund, QuantityCharacteristic.SPeakDemand }.Contains(quantityCharacteristic))
                return QuantityUnits.VoltAmps;

            if (new[] { QuantityCharacteristic.PIntg, QuantityCharacteristic.PIntgPos, QuantityCharacteristic.PIntgPosFund, QuantityCharacteristic.PIntgNeg, QuantityCharacteristic.PIntgNegFund, QuantityCharacteristic.PIVLIntg, QuantityCharacteristic.PIVLIntgPos, QuantityCharacteristic.PIVLIntgPosFund, QuantityCharacteristic.PIVLIntgNeg, QuantityCharacteristic.PIVLIntgNegFund }.Contains(quantityCharacteristic))
                return QuantityUnits.WattHours;

            if (new[] { QuantityCharacteristic.QIntg, QuantityCharacteristic.QIntgPos, QuantityCharacteristic.QIntgPosFund, QuantityCharacteristic.QIntgNegFund, QuantityCharacteristic.QIntgNeg, QuantityCharacteristic.QIVLIntg, QuantityCharacteristic.QIVLIntgPos, QuantityCharacteristic.QIVLIntgPosFund, QuantityCharacteristic.QIVLIntgNegFund, QuantityCharacteristic.QIVLIntgNeg }.Contains(quantityCharacteristic))
                return QuantityUnits.VarHours;

            if (new[] { QuantityCharacteristic.SIntg, QuantityCharacteristic.SIntgFund, QuantityCharacteristic.SIVLIntg, QuantityCharacteristic.SIVLIntgFund }.Contains(quantityCharacteristic))
                return QuantityUnits.VoltAmpHours;

            if (new[] { QuantityCharacteristic.Instantaneous, QuantityCharacteristic.Spectra, QuantityCharacteristic.Peak, QuantityCharacteristic.RMS, QuantityCharacteristic.HRMS, QuantityCharacteristic.ArithSum, QuantityCharacteristic.SPos, QuantityCharacteristic.SNeg, QuantityCharacteristic.SZero, QuantityCharacteristic.SpectraHGroup, QuantityCharacteristic.SpectraIGroup }.Contains(quantityCharacteristic))
            {
                if (quantityMeasured == QuantityMeasured.Voltage) return QuantityUnits.Volts;
                if (quantityMeasured == QuantityMeasured.Current) return QuantityUnits.Amps;
                if (quantityMeasured == QuantityMeasured.Power) return QuantityUnits.Watts;
                if (quantityMeasured == QuantityMeasured.Energy) return QuantityUnits.WattHours;
            }

            return QuantityUnits.None;
        }

        private static Guid GetSeriesValueType(DB.PQD.Format format)
        {
            switch (format)
            {
                case DB.PQD.Format.Min:
                    return SeriesValueType.Min;

                case DB.PQD.Format.Max:
                    return SeriesValueType.Max;

                case DB.PQD.Format.Avg:
                    return SeriesValueType.Avg;

                default:
                    return SeriesValueType.Val;
            }
        }

        private static ChannelDefinition GetChannel(DataSourceRecord dataSourceRecord, ChannelInfo channelInfo)
        {
            ChannelDefinition channelDefinition = dataSourceRecord.ChannelDefinitions
                .Where(channel => channel.ChannelName == channelInfo.ChannelName)
                .Where(channel => channel.Phase == channelInfo.Phase)
                .Where(channel => channel.QuantityMeasured == channelInfo.QuantityMeasured)
                .Where(channel => channel.QuantityTypeID == channelInfo.QuantityType)
                .Where(channel => channel.SeriesDefinitions.Count == channelInfo.SeriesValueTypes.Length + 1)
                .Where(channel => channel.SeriesDefinitions.Skip(1).All(series => series.QuantityCharacteristicID == channelInfo.QuantityCharacteristic))
                .Where(channel => channel.SeriesDefinitions.Skip(1).All(series => series.QuantityUnits == channelInfo.QuantityUnits))
                .Where(channel => channel.SeriesDefinitions.Skip(1).Zip(channelInfo.SeriesValueTypes, (series, type) => series.ValueTypeID == type).All(b => b))
                .Where(channel => channel.SeriesDefinitions[0].StorageMethodID == channelInfo.TimeStorageMethods)
                .FirstOrDefault();

            if ((object)channelDefinition == null)
            {
                channelDefinition = dataSourceRecord.AddNewChannelDefinition();
                channelDefinition.ChannelName = channelInfo.ChannelName;
                channelDefinition.Phase = channelInfo.Phase;
                channelDefinition.QuantityMeasured = channelInfo.QuantityMeasured;
                channelDefinition.QuantityTypeID = channelInfo.QuantityType;

                SeriesDefinition timeDefinition = channelDefinition.AddNewSeriesDefinition();
                timeDefinition.QuantityCharacteristicID = QuantityCharacteristic.Instantaneous;
                timeDefinition.ValueTypeID = SeriesValueType.Time;
                timeDefinition.QuantityUnits = QuantityUnits.Seconds;
                timeDefinition.StorageMethodID = channelInfo.TimeStorageMethods;

                foreach (Guid seriesValueType in channelInfo.SeriesValueTypes)
                {
                    SeriesDefinition seriesDefinition = channelDefinition.AddNewSeriesDefinition();
                    seriesDefinition.QuantityCharacteristicID = channelInfo.QuantityCharacteristic;
                    seriesDefinition.ValueTypeID = seriesValueType;
                    seriesDefinition.QuantityUnits = channelInfo.QuantityUnits;
                }
            }

            return channelDefinition;
        }

        #endregion

        #region [ Helper Types ]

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

        #endregion
    }
}
