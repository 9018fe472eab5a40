/*
 * Represents the s052 acknowledgement, which carries no payload. The datagram holds only the
 * response framing and the comstat built from ErrorCode, and parsing reads just that comstat after
 * rewinding the parser.
 */
namespace selrodor.M400.Messages
{
    using Base;

    /// <summary>
    /// The s052 (response to set AOUT hold command): SetAoHoldResponseMessage.
    /// </summary>
    public class SetAoHoldResponseMessage : M400ResponseMessage
    {
        /// <summary>
        /// Only the message code goes to the base; ParseInternal then reads the comstat from the
        /// bytes.
        /// </summary>
        public SetAoHoldResponseMessage(byte[] bytes)
            : base("s052")
        {
            this.ParseInternal(bytes);
        }

        public SetAoHoldResponseMessage()
            : this(M400ComstatErrorCode.NoError)
        {
        }

        public SetAoHoldResponseMessage(M400ComstatErrorCode errorCode)
            : base("s052", errorCode)
        {
        }

        protected override void PrepareDatagramInternal()
        {
            this.InitializeResponseDatagram();
            this.FinalizeResponseDatagram(this.ErrorCode);
        }

        protected void ParseInternal(byte[] bytes)
        {
            this.ResetDatagramParser();
            this.ExtractComStat(bytes);
        }
    }
}
