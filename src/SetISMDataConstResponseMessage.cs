/*
 * Reply to S010 under opcode s010 that carries only a status byte, so its datagram is 11 bytes
 * with a length field of 7.
 */
using selrodor.M400.Messages.Base;

namespace selrodor.M400.Messages
{
    public class SetISMDataConstResponseMessage : M400ResponseMessage
    {
        /// <summary>
        /// Starts at NoError, then hands the array to ExtractComStat with the cursor at offset 8,
        /// where the status byte sits.
        /// </summary>
        public SetISMDataConstResponseMessage(byte[] bytes) : base(@"s010", M400ComstatErrorCode.NoError)
        {
            ParseInternal(bytes);
        }

        public SetISMDataConstResponseMessage() : this(M400ComstatErrorCode.NoError)
        {
        }

        public SetISMDataConstResponseMessage(M400ComstatErrorCode errorCode) : base("s010", errorCode)
        {
        }

        protected override void PrepareDatagramInternal()
        {
            InitializeResponseDatagram();
            FinalizeResponseDatagram(ErrorCode);
        }

        protected void ParseInternal(byte[] bytes)
        {
            ResetDatagramParser();
            ExtractComStat(bytes);
        }
    }
}
