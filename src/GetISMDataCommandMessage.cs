using selrodor.M400.Messages.Base;

namespace selrodor.M400.Messages
{
    /// <summary>
    /// Command G124, which has no payload. Its reply is GetISMDataResponseMessage.
    /// </summary>
    public class GetISMDataCommandMessage : M400CommandMessage
    {
        public GetISMDataCommandMessage(byte[] bytes)
            : base("G124")
        {
        }

        public GetISMDataCommandMessage()
            : base("G124")
        {
        }

        protected override void PrepareDatagramInternal()
        {
            InitializeCommandDatagram();
            FinalizeCommandDatagram();
        }
    }
}
