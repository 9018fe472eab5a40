/*
 * S011 command with no payload: GetBytes gives a 10-byte datagram with a length field of 6, and
 * the bytes constructor reads nothing.
 */
using selrodor.M400.Messages.Base;

namespace selrodor.M400.Messages
{
    public class SetISMResetTimeCommandMessage : M400CommandMessage
    {
        public SetISMResetTimeCommandMessage(byte[] bytes) : base(@"S011")
        {
        }

        public SetISMResetTimeCommandMessage() : base(@"S011")
        {
        }

        protected override void PrepareDatagramInternal()
        {
            InitializeCommandDatagram();
            FinalizeCommandDatagram();
        }
    }
}
