/*
 * Represents the s049 acknowledgement, which has no payload. PrepareDatagramInternal writes only
 * the response framing and the comstat from ErrorCode, and ParseInternal rewinds the parser and
 * reads that comstat.
 */
namespace selrodor.M400.Messages
{
    using Base;

    /// <summary>
    /// The s049 (response to set AOUT parameters command): SetAoSettingsResponseMessage.
    /// </summary>
    public class SetAoSettingsResponseMessage : M400ResponseMessage
    {
        public SetAoSettingsResponseMessage(byte[] bytes)
            : base("s049")
        {
            this.ParseInternal(bytes);
        }

        public SetAoSettingsResponseMessage()
            : this(M400ComstatErrorCode.NoError)
        {
        }

        /// <summary>
        /// Builds a reply with a chosen status; the parameterless constructor passes NoError here.
        /// </summary>
        public SetAoSettingsResponseMessage(M400ComstatErrorCode errorCode)
            : base("s049", errorCode)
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
