/*
 * S014 command with an empty payload: its datagram is header, opcode and CRC, 10 bytes with a
 * length field of 6, and the array given to the bytes constructor is not read.
 */
using selrodor.M400.Messages.Base;

namespace selrodor.M400.Messages
{
    public class SetMaxBoardTempResetCommandMessage : M400CommandMessage
    {
        public SetMaxBoardTempResetCommandMessage(byte[] bytes) : base(@"S014")
        {
        }

        public SetMaxBoardTempResetCommandMessage() : base(@"S014")
        {
        }

        protected override void PrepareDatagramInternal()
        {
            InitializeCommandDatagram();
            FinalizeCommandDatagram();
        }
    }
}
