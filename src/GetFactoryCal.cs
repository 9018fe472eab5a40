/*
 * Defines the G002 request and its g002 reply, which carries factory calibration values and
 * process conditions. The command has no payload. The reply holds nine floats, a unit byte, a mix
 * of 16-bit words and single bytes, then an 8-character date and a 5-character time.
 * PrepareDatagramInternal writes these fields in a fixed order, reversing each multi-byte number
 * from host order. ParseInternal reads them back in the same order with the same widths, 60
 * payload bytes in all, before the status. Any change to a field's position or size must be made
 * in both methods together.
 */
using System;
using System.Linq;
using selrodor.M400.Messages.Base;

namespace selrodor.M400.Messages
{
    public class GetFactoryCalCommandMessage : M400CommandMessage
    {
        public GetFactoryCalCommandMessage(byte[] bytes)
            : base("G002")
        {
        }

        public GetFactoryCalCommandMessage()
            : base("G002")
        {
        }

        protected override void PrepareDatagramInternal()
        {
            InitializeCommandDatagram();
            FinalizeCommandDatagram();
        }
    }

    public class GetFactoryCalResponseMessage : M400ResponseMessage
    {
        public GetFactoryCalResponseMessage(byte[] bytes)
            : base("g002", M400ComstatErrorCode.NoError)
        {
            ParseInternal(bytes);
        }

        public GetFactoryCalResponseMessage()
            : this(M400ComstatErrorCode.NoError)
        {
        }

        /// <summary>
        /// The default date "10/12/09" has 8 characters and the time "14:30" has 5, which are
        /// exactly the counts ParseInternal extracts. A serialized default therefore parses back
        /// field for field.
        /// </summary>
        public GetFactoryCalResponseMessage(M400ComstatErrorCode errorCode)
            : this(
            65.0f, 
            35.0f, 
            0.0f, 
            0.0f, 
            0.0f, 
            0.0f, 
            25.0f, 
            25.0f, 
            39.0f, 
            0, 
            980, 
            0, 
            0, 
            980, 
            100, 
            0, 
            "10/12/09".ToCharArray(), 
            "14:30".ToCharArray(), 
            errorCode)
        {
        }

        /// <summary>
        /// Arrays are reference types, so DateString and TimeString share the caller's arrays
        /// rather than copies. Later changes to those arrays change what gets serialized.
        /// </summary>
        public GetFactoryCalResponseMessage(
            float fcalPhi0Tbcorr,
            float fcalPhi100Tbcorr,
            float fcalPhi0Tref,
            float fcalPhi100Tref,
            float fcalKSV,
            float fcalKSVTref,
            float fcalTm0,
            float fcalTm100,
            float fcalTb,
            byte tempUnitCode,
            UInt16 fcalPressure,
            byte fcalHumidity,
            UInt16 fcalSalinity,
            UInt16 procPressure,
            byte procHumidity,
            UInt16 procSalinity,
            char[] dateString,
            char[] timeString,
            M400ComstatErrorCode errorCode)
            : base("g002", errorCode)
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

        #region Arguments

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
        public UInt16 FcalPressure { get; set; }
        public byte FcalHumidity { get; set; }
        public UInt16 FcalSalinity { get; set; }
        public UInt16 ProcPressure { get; set; }
        public byte ProcHumidity { get; set; }
        public UInt16 ProcSalinity { get; set; }
        public char[] DateString { get; set; }
        public char[] TimeString { get; set; }

        #endregion

        protected override void PrepareDatagramInternal()
        {
            InitializeResponseDatagram();

            // These nine floats take 4 bytes each, 36 bytes in all, and each is reversed from host
            // order.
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
            // A UInt16 takes 2 bytes. For example, the default 980 (0x03D4) comes out of
            // BitConverter as D4 03 on a little-endian host and is sent as 03 D4.
            AppendBytes(BitConverter.GetBytes(FcalPressure).Reverse().ToArray());
            AppendByte(FcalHumidity);
            AppendBytes(BitConverter.GetBytes(FcalSalinity).Reverse().ToArray());
            AppendBytes(BitConverter.GetBytes(ProcPressure).Reverse().ToArray());
            AppendByte(ProcHumidity);
            AppendBytes(BitConverter.GetBytes(ProcSalinity).Reverse().ToArray());
            // Casting each char to byte keeps only its low 8 bits. The array length is written as
            // is, so a date that is not 8 characters, or a time that is not 5, shifts what
            // ParseInternal reads for the time and the status.
            AppendBytes(DateString.Select(p => (byte)p).ToArray());
            AppendBytes(TimeString.Select(p => (byte)p).ToArray());

            FinalizeResponseDatagram(ErrorCode);
        }

        protected void ParseInternal(byte[] bytes)
        {
            // The Extract calls take no offset and advance from the reset position. The sequence
            // below must mirror PrepareDatagramInternal field for field.
            ResetDatagramParser();

            FcalPhi0Tbcorr = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalPhi100Tbcorr = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalPhi0Tref = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalPhi100Tref = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalKSV = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalKSVTref = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalTm0 = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalTm100 = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            FcalTb = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            // TempUnitCode is kept as a raw byte, with no enum conversion.
            TempUnitCode = ExtractByte(bytes);
            FcalPressure = BitConverter.ToUInt16(ExtractBytes(bytes, 2).Reverse().ToArray(), 0);
            FcalHumidity = ExtractByte(bytes);
            FcalSalinity = BitConverter.ToUInt16(ExtractBytes(bytes, 2).Reverse().ToArray(), 0);
            ProcPressure = BitConverter.ToUInt16(ExtractBytes(bytes, 2).Reverse().ToArray(), 0);
            ProcHumidity = ExtractByte(bytes);
            ProcSalinity = BitConverter.ToUInt16(ExtractBytes(bytes, 2).Reverse().ToArray(), 0);
            // The date and time are read as fixed 8 and 5 bytes, each widened to a char.
            DateString = ExtractBytes(bytes, 8).Select(p => (char)p).ToArray();
            TimeString = ExtractBytes(bytes, 5).Select(p => (char)p).ToArray();

            // The status is read only after the 60 payload bytes above.
            ExtractComStat(bytes);
        }
    }
}
