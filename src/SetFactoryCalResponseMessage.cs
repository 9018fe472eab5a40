/*
 * Reply to S001 that carries only a status byte under the lowercase opcode s001. When built it is
 * 11 bytes with a length field of 7.
 */
using selrodor.M400.Messages.Base;

namespace selrodor.M400.Messages
{
    public class SetFactoryCalResponseMessage : M400ResponseMessage
    {
        /// <summary>
        /// Starts at NoError, then ParseInternal points the cursor at offset 8, where the status
        /// byte sits, before calling ExtractComStat.
        /// </summary>
        public SetFactoryCalResponseMessage(byte[] bytes) : base(@"s001", M400ComstatErrorCode.NoError)
        {
            ParseInternal(bytes);
        }

        public SetFactoryCalResponseMessage() : this(M400ComstatErrorCode.NoError)
        {
        }

        public SetFactoryCalResponseMessage(M400ComstatErrorCode errorCode) : base(@"s001", errorCode)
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
