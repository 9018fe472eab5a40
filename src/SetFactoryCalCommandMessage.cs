/*
 * Holds the S001 command's calibration record and turns it into datagram bytes and back. The bytes
 * constructor fills the properties through ParseInternal, the other constructors set them
 * directly, and GetBytes serializes them through PrepareDatagramInternal. Both directions share
 * one field order and width, so a change to one must be made in the other.
 */
using selrodor.M400.Messages.Base;
using System;
using System.Linq;

namespace selrodor.M400.Messages
{
    public class SetFactoryCalCommandMessage : M400CommandMessage
    {
        /// <summary>
        /// The base opcode is fixed here and not read from the bytes, and parsing happens during
        /// construction.
        /// </summary>
        public SetFactoryCalCommandMessage(byte[] bytes) : base(@"S001")
        {
            ParseInternal(bytes);
        }

        /// <summary>
        /// Uses fixed defaults whose date and time arrays are 8 and 5 characters long, the widths
        /// ParseInternal reads back.
        /// </summary>
        public SetFactoryCalCommandMessage() : this(65, 35, 0, 0, 0, 0, 25, 25, 39, 0, 980, 0, 0, 980, 100, 0, @"10/12/09".ToCharArray(), @"14:30".ToCharArray())
        {
        }

        /// <summary>
        /// Builds the S001 command from explicit values. The payload is 60 bytes: 9 floats (36),
        /// the unit byte, pressure, humidity and salinity for calibration and process (10), then
        /// date (8) and time (5). The full datagram is 70 bytes with a length field of 66.
        /// </summary>
        public SetFactoryCalCommandMessage(float fcalPhi0Tbcorr,
                                           float fcalPhi100Tbcorr,
                                           float fcalPhi0Tref,
                                           float fcalPhi100Tref,
                                           float fcalKSV,
                                           float fcalKSVTref,
                                           float fcalTm0,
                                           float fcalTm100,
                                           float fcalTb,
                                           byte tempUnitCode,
                                           ushort fcalPressure,
                                           byte fcalHumidity,
                                           ushort fcalSalinity,
                                           ushort procPressure,
                                           byte procHumidity,
                                           ushort procSalinity,
                                           char[] dateString,
                                           char[] timeString) :
            base("S001")
        {
            FcalPhi0Tbcorr = fcalPhi0Tbcorr;
            FcalPhi100Tbcorr = fcalPhi100Tbcorr;
            FcalPhi0Tref = fcalPhi0Tref;
            FcalPhi100Tref = fcalPhi100Tref;
            FcalKSV = fcalKSV;
            FcalKSVTref = fcalKSVTref;
            FcalTm0 = fcalTm0;
            FcalTm100 = fcalTm100;
            FcalTb = fcalTb;
            TempUnitCode = tempUnitCode;
            FcalPressure = fcalPressure;
            FcalHumidity = fcalHumidity;
            FcalSalinity = fcalSalinity;
            ProcPressure = procPressure;
            ProcHumidity = procHumidity;
            ProcSalinity = procSalinity;
            DateString = dateString;
            TimeString = timeString;
        }

        public float FcalPhi0Tbcorr { get; set; }

        public float FcalPhi100Tbcorr { get; set; }

        public float FcalPhi0Tref { get; set; }

        public float FcalPhi100Tref { get; set; }

        public float FcalKSV { get; set; }

        public float FcalKSVTref { get; set; }

        public float FcalTm0 { get; set; }

        public float FcalTm100 { get; set; }

        public float FcalTb { get; set; }

        public byte TempUnitCode { get; set; }

        public ushort FcalPressure { get; set; }

        public byte FcalHumidity { get; set; }

        public ushort FcalSalinity { get; set; }

        public ushort ProcPressure { get; set; }

        public byte ProcHumidity { get; set; }

        public ushort ProcSalinity { get; set; }

        /// <summary>
        /// Written byte for byte with no length check, so a date other than 8 characters or a time
        /// other than 5 characters shifts what a parser reads after it.
        /// </summary>
        public char[] DateString { get; set; }

        public char[] TimeString { get; set; }

        /// <summary>
        /// Numbers go out big-endian: BitConverter gives host byte order and Reverse flips it,
        /// which on a little-endian host puts the most significant byte first. Chars keep only
        /// their low byte. DateString and TimeString must be non-null, since Select throws before
        /// AppendBytes sees a null.
        /// </summary>
        protected override void PrepareDatagramInternal()
        {
            InitializeCommandDatagram();
            AppendBytes(BitConverter.GetBytes(FcalPhi0Tbcorr).Reverse().ToArray());
            AppendBytes(BitConverter.GetBytes(FcalPhi100Tbcorr).Reverse().ToArray());
            AppendBytes(BitConverter.GetBytes(FcalPhi0Tref).Reverse().ToArray());
            AppendBytes(BitConverter.GetBytes(FcalPhi100Tref).Reverse().ToArray());
            AppendBytes(BitConverter.GetBytes(FcalKSV).Reverse().ToArray());
            AppendBytes(BitConverter.GetBytes(FcalKSVTref).Reverse().ToArray());
            AppendBytes(BitConverter.GetBytes(FcalTm0).Reverse().ToArray());
            AppendBytes(BitConverter.GetBytes(FcalTm100).Reverse().ToArray());
            AppendBytes(BitConverter.GetBytes(FcalTb).Reverse().ToArray());
            AppendByte(TempUnitCode);
            AppendBytes(BitConverter.GetBytes(FcalPressure).Reverse().ToArray());
            AppendByte(FcalHumidity);
            AppendBytes(BitConverter.GetBytes(FcalSalinity).Reverse().ToArray());
            AppendBytes(BitConverter.GetBytes(ProcPressure).Reverse().ToArray());
            AppendByte(ProcHumidity);
            AppendBytes(BitConverter.GetBytes(ProcSalinity).Reverse().ToArray());
            AppendBytes(DateString.Select(p => (byte)p).ToArray());
            AppendBytes(TimeString.Select(p => (byte)p).ToArray());
            FinalizeCommandDatagram();
        }

        /// <summary>
        /// Reads from offset 8 in the order PrepareDatagramInternal writes: floats at 8-43, the
        /// unit byte at 44, calibration pressure 45-46, humidity 47, salinity 48-49, process
        /// pressure 50-51, humidity 52, salinity 53-54, date 55-62 and time 63-67, leaving the CRC
        /// at 68-69. Opcode, CRC and length are not checked here.
        /// </summary>
        protected void ParseInternal(byte[] bytes)
        {
            ResetDatagramParser();
            // If fewer than 4 bytes remain, ExtractBytes returns a short array and
            // BitConverter.ToSingle throws ArgumentException, while the single-byte reads return
            // 0xff instead.
            FcalPhi0Tbcorr = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalPhi100Tbcorr = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalPhi0Tref = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalPhi100Tref = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalKSV = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalKSVTref = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalTm0 = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalTm100 = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalTb = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            TempUnitCode = ExtractByte(bytes);
            // Reversed back from big-endian: for example, bytes 0x03 0xD4 become 980.
            FcalPressure = BitConverter.ToUInt16(ExtractBytes(bytes, 2).Reverse().ToArray(), 0);
            FcalHumidity = ExtractByte(bytes);
            FcalSalinity = BitConverter.ToUInt16(ExtractBytes(bytes, 2).Reverse().ToArray(), 0);
            ProcPressure = BitConverter.ToUInt16(ExtractBytes(bytes, 2).Reverse().ToArray(), 0);
            ProcHumidity = ExtractByte(bytes);
            ProcSalinity = BitConverter.ToUInt16(ExtractBytes(bytes, 2).Reverse().ToArray(), 0);
            // Each byte widens to a char, and a truncated datagram gives a shorter array rather
            // than an error.
            DateString = ExtractBytes(bytes, 8).Select(p => (char)p).ToArray();
            TimeString = ExtractBytes(bytes, 5).Select(p => (char)p).ToArray();
        }
    }
}
