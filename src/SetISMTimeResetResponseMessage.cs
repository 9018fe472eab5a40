/*
 * Reply to S011 under opcode s011 that carries only a status byte. When prepared it is 11 bytes,
 * with the CRC covering the opcode and the status byte.
 */
using selrodor.M400.Messages.Base;

namespace selrodor.M400.Messages
{
    public class SetISMTimeResetResponseMessage : M400ResponseMessage
    {
        /// <summary>
        /// Starts at NoError, then ResetDatagramParser moves the cursor to offset 8 before
        /// ExtractComStat reads the array.
        /// </summary>
        public SetISMTimeResetResponseMessage(byte[] bytes) : base(@"s011", M400ComstatErrorCode.NoError)
        {
            ParseInternal(bytes);
        }

        public SetISMTimeResetResponseMessage() : this(M400ComstatErrorCode.NoError)
        {
        }

        public SetISMTimeResetResponseMessage(M400ComstatErrorCode errorCode) : base(@"s011", errorCode)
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
