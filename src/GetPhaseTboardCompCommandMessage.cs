namespace selrodor.M400.Messages
{
    using Base;

    /// <summary>
    /// The G000 (get phase and Tboard comp. settings command): GetPhaseTboardCompCommandMessage
    /// </summary>
    public class GetPhaseTboardCompCommandMessage : M400CommandMessage
    {
        public GetPhaseTboardCompCommandMessage(byte[] bytes)
            : base("G000")
        {
        }

        public GetPhaseTboardCompCommandMessage()
            : base("G000")
        {
        }

        /// <summary>
        /// G000 has no payload, so the datagram holds only the command framing.
        /// </summary>
        protected override void PrepareDatagramInternal()
        {
            this.InitializeCommandDatagram();
            this.FinalizeCommandDatagram();
        }
    }
}
