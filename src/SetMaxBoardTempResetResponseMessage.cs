/*
 * Reply to S014 under opcode s014 that holds only a status byte, which FinalizeResponseDatagram
 * writes at offset 8 ahead of the two CRC bytes.
 */
using selrodor.M400.Messages.Base;

namespace selrodor.M400.Messages
{
    public class SetMaxBoardTempResetResponseMessage : M400ResponseMessage
    {
        /// <summary>
        /// Starts at NoError, then ParseInternal sets the cursor to offset 8 and passes the array
        /// to ExtractComStat.
        /// </summary>
        public SetMaxBoardTempResetResponseMessage(byte[] bytes) : base(@"s014", M400ComstatErrorCode.NoError)
        {
            ParseInternal(bytes);
        }

        public SetMaxBoardTempResetResponseMessage() : this(M400ComstatErrorCode.NoError)
        {
        }

        public SetMaxBoardTempResetResponseMessage(M400ComstatErrorCode errorCode) : base(@"s014", errorCode)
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
