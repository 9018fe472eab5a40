namespace selrodor.M400.Messages
{
    using Base;

    /// <summary>
    /// The G003 (get raw temperature command): GetRawTempCommandMessage.
    /// Note: this message is exactly the same as G000
    /// </summary>
    public class GetRawTempCommandMessage : M400CommandMessage
    {
        public GetRawTempCommandMessage(byte[] bytes)
            : base("G003")
        {
        }

        public GetRawTempCommandMessage()
            : base("G003")
        {
        }

        /// <summary>
        /// G003 has no payload, so the datagram holds only the command framing.
        /// </summary>
        protected override void PrepareDatagramInternal()
        {
            this.InitializeCommandDatagram();
            this.FinalizeCommandDatagram();
        }
    }
}
