/*
 * Converts the g124 ISM data response between a typed object and a datagram byte layout. Values
 * come either from a received byte array through ParseInternal or from constructor arguments, and
 * PrepareDatagramInternal writes them back in the same field order and widths. Text fields are
 * char arrays mapped one byte per char. Floats are four bytes with BitConverter's order reversed,
 * and single bytes go unchanged. The comstat is built from ErrorCode when writing and is read last
 * when parsing.
 */
namespace selrodor.M400.Messages
{
    using System;
    using System.Linq;

    using Base;

    /// <summary>
    /// The g124 (response to get ISM data command): (GetISMDataResponseMessage).
    /// </summary>
    public class GetISMDataResponseMessage : M400ResponseMessage
    {
        /// <summary>
        /// Builds from a received datagram: the base is given only the message code, and every
        /// property is then filled by ParseInternal.
        /// </summary>
        public GetISMDataResponseMessage(byte[] bytes)
            : base("g124")
        {
            ParseInternal(bytes);
        }

        public GetISMDataResponseMessage()
            : this(M400ComstatErrorCode.NoError)
        {
        }

        /// <summary>
        /// Each default text already has the width ParseInternal reads, so a datagram built from it
        /// parses back to the same values. For example, the first string is 13 chars and the two
        /// serial fields are 7 each. The bytes 3 and 5 go to the sensor types, 20 and 20 to the two
        /// maximum temperatures, and 0 to the unit code.
        /// </summary>
        public GetISMDataResponseMessage(M400ComstatErrorCode errorCode)
            : this(
                "6860i nA     ".ToCharArray(),
                "0000000".ToCharArray(),
                "0000000".ToCharArray(),
                "0.00".ToCharArray(),
                "0.00".ToCharArray(),
                "00000000".ToCharArray(),
                "00000000".ToCharArray(),
                3,
                5,
                "0000".ToCharArray(),
                "0x00000".ToCharArray(),
                "0x00000".ToCharArray(),
                20,
                20,
                0,
                errorCode)
        {
        }

        public GetISMDataResponseMessage(
            char[] model,
            char[] serialNr,
            char[] serialShaftNr,
            char[] swVer,
            char[] hwVer,
            char[] orderNr,
            char[] articleNr,
            byte sensorTypePrimary,
            byte sensorTypeSecondary,
            char[] firmwareGeneration,
            char[] sensorOperationTime,
            char[] spotOperationTime,
            float maxBoardTemp,
            float maxSpotTemp,
            byte tempUnitCode,
            M400ComstatErrorCode errorCode)
            : base("g124", errorCode)
        {
            this.Model = model;
            this.SerialNr = serialNr;
            this.SerialShaftNr = serialShaftNr;
            this.SWver = swVer;
            this.HWver = hwVer;
            this.OrderNr = orderNr;
            this.ArticleNr = articleNr;
            this.SensorTypePrimary = sensorTypePrimary;
            this.SensorTypeSecondary = sensorTypeSecondary;
            this.FirmwareGeneration = firmwareGeneration;
            this.SensorOperationTime = sensorOperationTime;
            this.SpotOperationTime = spotOperationTime;
            this.MaxBoardTemp = maxBoardTemp;
            this.MaxSpotTemp = maxSpotTemp;
            this.TempUnitCode = tempUnitCode;
        }

        public char[] Model { get; set; }

        public char[] SerialNr { get; set; }

        public char[] SerialShaftNr { get; set; }

        public char[] SWver { get; set; }

        public char[] HWver { get; set; }

        public char[] OrderNr { get; set; }

        public char[] ArticleNr { get; set; }

        public byte SensorTypePrimary { get; set; }

        public byte SensorTypeSecondary { get; set; }

        public char[] FirmwareGeneration { get; set; }

        public char[] SensorOperationTime { get; set; }

        public char[] SpotOperationTime { get; set; }

        public float MaxBoardTemp { get; set; }

        public float MaxSpotTemp { get; set; }

        public byte TempUnitCode { get; set; }

        protected override void PrepareDatagramInternal()
        {
            this.InitializeResponseDatagram();
            // Each char is cast to byte, keeping only its low eight bits, and each array is
            // written at its current length with no padding. A Model other than 13 chars therefore
            // shifts every later field against the fixed widths ParseInternal expects. A null
            // array throws in Select.
            this.AppendBytes(this.Model.Select(p => (byte) p).ToArray());
            this.AppendBytes(this.SerialNr.Select(p => (byte) p).ToArray());
            this.AppendBytes(this.SerialShaftNr.Select(p => (byte) p).ToArray());
            this.AppendBytes(this.SWver.Select(p => (byte) p).ToArray());
            this.AppendBytes(this.HWver.Select(p => (byte) p).ToArray());
            this.AppendBytes(this.OrderNr.Select(p => (byte) p).ToArray());
            this.AppendBytes(this.ArticleNr.Select(p => (byte) p).ToArray());
            this.AppendByte(this.SensorTypePrimary);
            this.AppendByte(this.SensorTypeSecondary);
            this.AppendBytes(this.FirmwareGeneration.Select(p => (byte) p).ToArray());
            this.AppendBytes(this.SensorOperationTime.Select(p => (byte) p).ToArray());
            this.AppendBytes(this.SpotOperationTime.Select(p => (byte) p).ToArray());
            // BitConverter gives host byte order, so reversing puts the most significant byte
            // first on a little-endian machine. ParseInternal reverses again before ToSingle.
            this.AppendBytes(BitConverter.GetBytes(this.MaxBoardTemp).Reverse().ToArray());
            this.AppendBytes(BitConverter.GetBytes(this.MaxSpotTemp).Reverse().ToArray());
            this.AppendByte(this.TempUnitCode);
            this.FinalizeResponseDatagram(this.ErrorCode);
        }

        protected void ParseInternal(byte[] bytes)
        {
            // Rewinds the extraction position so the following Extract calls read successive
            // fields from the start. The widths sum to 80 bytes (13+7+7+4+4+8+8+1+1+4+7+7+4+4+1)
            // before the comstat. This order must stay identical to PrepareDatagramInternal.
            this.ResetDatagramParser();
            this.Model = this.ExtractBytes(bytes, 13).Select(p => (char) p).ToArray();
            this.SerialNr = this.ExtractBytes(bytes, 7).Select(p => (char) p).ToArray();
            this.SerialShaftNr = this.ExtractBytes(bytes, 7).Select(p => (char) p).ToArray();
            this.SWver = this.ExtractBytes(bytes, 4).Select(p => (char) p).ToArray();
            this.HWver = this.ExtractBytes(bytes, 4).Select(p => (char) p).ToArray();
            this.OrderNr = this.ExtractBytes(bytes, 8).Select(p => (char) p).ToArray();
            this.ArticleNr = this.ExtractBytes(bytes, 8).Select(p => (char) p).ToArray();
            this.SensorTypePrimary = this.ExtractByte(bytes);
            this.SensorTypeSecondary = this.ExtractByte(bytes);
            this.FirmwareGeneration = this.ExtractBytes(bytes, 4).Select(p => (char) p).ToArray();
            this.SensorOperationTime = this.ExtractBytes(bytes, 7).Select(p => (char) p).ToArray();
            this.SpotOperationTime = this.ExtractBytes(bytes, 7).Select(p => (char) p).ToArray();
            // The four bytes are reversed back to host order before conversion, mirroring the
            // Reverse in PrepareDatagramInternal.
            this.MaxBoardTemp =
                BitConverter.ToSingle(this.ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            this.MaxSpotTemp =
                BitConverter.ToSingle(this.ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            this.TempUnitCode = this.ExtractByte(bytes);
            // Read last because the comstat comes after all payload fields.
            this.ExtractComStat(bytes);
        }
    }
}
