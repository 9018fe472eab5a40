/*
 * Converts the g000 phase and Tboard compensation response between properties and datagram bytes:
 * two floats, a unit byte and two 16-bit status words, followed by the comstat.
 * PrepareDatagramInternal and ParseInternal use the same order and widths, so a built datagram
 * parses back to the same values.
 */
namespace selrodor.M400.Messages
{
    using System;
    using System.Linq;

    using Base;

    /// <summary>
    /// The g000 (response to get phase and Tboard comp. settings command): GetPhaseTboardCompResponseMessage.
    /// </summary>
    public class GetPhaseTboardCompResponseMessage : M400ResponseMessage
    {
        /// <summary>
        /// Only the message code goes to the base; ParseInternal then fills every property from the
        /// bytes.
        /// </summary>
        public GetPhaseTboardCompResponseMessage(byte[] bytes)
            : base("g000")
        {
            ParseInternal(bytes);
        }

        public GetPhaseTboardCompResponseMessage()
            : this(M400ComstatErrorCode.NoError)
        {
        }

        /// <summary>
        /// All five payload values default to zero; only the error code varies.
        /// </summary>
        public GetPhaseTboardCompResponseMessage(M400ComstatErrorCode errorCode)
            : this(0, 0, 0, 0, 0, errorCode)
        {
        }

        public GetPhaseTboardCompResponseMessage(
            float phiTbcorr,
            float tm,
            byte tempUnitCode,
            ushort status,
            ushort extStatus,
            M400ComstatErrorCode errorCode)
            : base("g000", errorCode)
        {
            this.PhiTbcorr = phiTbcorr;
            this.Tm = tm;
            this.TempUnitCode = tempUnitCode;
            this.Status = status;
            this.ExtStatus = extStatus;
        }

        public float PhiTbcorr { get; set; }

        public float Tm { get; set; }

        public byte TempUnitCode { get; set; }

        public ushort Status { get; set; }

        public ushort ExtStatus { get; set; }

        protected override void PrepareDatagramInternal()
        {
            this.InitializeResponseDatagram();
            this.AppendBytes(BitConverter.GetBytes(this.PhiTbcorr).Reverse().ToArray());
            this.AppendBytes(BitConverter.GetBytes(this.Tm).Reverse().ToArray());
            this.AppendByte(this.TempUnitCode);
            // The ushort becomes two bytes, reversed from BitConverter's host order like the
            // floats, so 0x0102 is written as 01 02 on a little-endian machine.
            this.AppendBytes(BitConverter.GetBytes(this.Status).Reverse().ToArray());
            this.AppendBytes(BitConverter.GetBytes(this.ExtStatus).Reverse().ToArray());
            this.FinalizeResponseDatagram(this.ErrorCode);
        }

        protected void ParseInternal(byte[] bytes)
        {
            // The payload is 4+4+1+2+2 = 13 bytes, read in order from the rewound parser position,
            // after which ExtractComStat reads the trailing status.
            this.ResetDatagramParser();
            this.PhiTbcorr =
                BitConverter.ToSingle(this.ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            this.Tm = BitConverter.ToSingle(this.ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            this.TempUnitCode = this.ExtractByte(bytes);
            this.Status = BitConverter.ToUInt16(this.ExtractBytes(bytes, 2).Reverse().ToArray(), 0);
            this.ExtStatus =
                BitConverter.ToUInt16(this.ExtractBytes(bytes, 2).Reverse().ToArray(), 0);
            this.ExtractComStat(bytes);
        }
    }
}
