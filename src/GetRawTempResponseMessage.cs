/*
 * Converts the g003 raw temperature response between properties and datagram bytes: a four-byte
 * float TmRaw and one unit byte, then the comstat. Both directions use the same order and reverse
 * BitConverter's host byte order for the float.
 */
namespace selrodor.M400.Messages
{
    using System;
    using System.Linq;

    using Base;

    /// <summary>
    /// The g003 (response to get raw temperature command): GetRawTempResponseMessage.
    /// </summary>
    public class GetRawTempResponseMessage : M400ResponseMessage
    {
        public GetRawTempResponseMessage(byte[] bytes)
            : base("g003")
        {
            ParseInternal(bytes);
        }

        public GetRawTempResponseMessage()
            : this(M400ComstatErrorCode.NoError)
        {
        }

        /// <summary>
        /// TmRaw and TempUnitCode both default to zero.
        /// </summary>
        public GetRawTempResponseMessage(M400ComstatErrorCode errorCode)
            : this(
                0,
                0,
                errorCode)
        {
        }

        public GetRawTempResponseMessage(
            float tmRaw,
            byte tempUnitCode,
            M400ComstatErrorCode errorCode)
            : base("g003", errorCode)
        {
            this.TmRaw = tmRaw;
            this.TempUnitCode = tempUnitCode;
        }

        public float TmRaw { get; set; }

        public byte TempUnitCode { get; set; }

        protected override void PrepareDatagramInternal()
        {
            this.InitializeResponseDatagram();
            this.AppendBytes(BitConverter.GetBytes(this.TmRaw).Reverse().ToArray());
            this.AppendByte(this.TempUnitCode);
            this.FinalizeResponseDatagram(this.ErrorCode);
        }

        protected void ParseInternal(byte[] bytes)
        {
            // Reads 5 payload bytes from the rewound position, 4 for the float and 1 for the unit,
            // before the comstat.
            this.ResetDatagramParser();
            this.TmRaw = BitConverter.ToSingle(this.ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            this.TempUnitCode = this.ExtractByte(bytes);
            this.ExtractComStat(bytes);
        }
    }
}
