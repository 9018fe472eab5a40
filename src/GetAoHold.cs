/*
 * Defines the G052 request and its g052 reply, which reports a hold mode, a stored fixed current
 * and a test state. The command carries no payload, so it is the code alone. The reply is built in
 * one of two ways: from field values, which PrepareDatagramInternal writes as a mode byte, a
 * 4-byte float and a test byte, or from received bytes, which ParseInternal reads back in that
 * same order before the status.
 */
using System;
using System.Linq;
using selrodor.M400.Messages.Base;

namespace selrodor.M400.Messages
{
    public class GetAoHoldCommandMessage : M400CommandMessage
    {
        public GetAoHoldCommandMessage(byte[] bytes)
            : base("G052")
        {
        }

        public GetAoHoldCommandMessage()
            : base("G052")
        {
        }

        protected override void PrepareDatagramInternal()
        {
            // Nothing is appended between initialize and finalize, so the datagram holds only the
            // code given to the base constructor.
            InitializeCommandDatagram();
            FinalizeCommandDatagram();
        }
    }

    public class GetAoHoldResponseMessage : M400ResponseMessage
    {
        public GetAoHoldResponseMessage(byte[] bytes)
            : base("g052", M400ComstatErrorCode.NoError)
        {
            ParseInternal(bytes);
        }

        public GetAoHoldResponseMessage()
            : this(M400ComstatErrorCode.NoError)
        {
        }

        /// <summary>
        /// Defaults: fixed-current mode with a stored current of 13.3 and normal mode active.
        /// </summary>
        public GetAoHoldResponseMessage(M400ComstatErrorCode errorCode)
            : this(
            AoHoldModeType.FixedCurrent,
            13.3f,
            AoHoldTestType.NormalModeActive,
            errorCode)
        {
        }

        public GetAoHoldResponseMessage(
            AoHoldModeType aoHoldMode,
            float aoHoldFixedCurrent,
            AoHoldTestType aoHoldTest,
            M400ComstatErrorCode errorCode)
            : base("g052", errorCode)
        {
            AoHoldMode = aoHoldMode;
            AoHoldFixedCurrent = aoHoldFixedCurrent;
            AoHoldTest = aoHoldTest;
        }

        #region Arguments

        public AoHoldModeType AoHoldMode { get; set; }
        public float AoHoldFixedCurrent { get; set; }
        public AoHoldTestType AoHoldTest { get; set; }

        #endregion

        protected override void PrepareDatagramInternal()
        {
            InitializeResponseDatagram();

            AppendByte((byte)AoHoldMode);
            // BitConverter emits the float in host byte order, and Reverse flips it, so on a
            // little-endian host the value goes out most significant byte first. For example, 1.0f
            // gives 00 00 80 3F, which is sent as 3F 80 00 00.
            AppendBytes(BitConverter.GetBytes(AoHoldFixedCurrent).Reverse().ToArray());
            AppendByte((byte)AoHoldTest);

            FinalizeResponseDatagram(ErrorCode);
        }

        protected void ParseInternal(byte[] bytes)
        {
            ResetDatagramParser();

            // The Extract calls take no offset, so they read one after another from the position
            // that ResetDatagramParser sets. The order here must match PrepareDatagramInternal. A
            // byte cast to an enum is not checked against the defined members.
            AoHoldMode = (AoHoldModeType)ExtractByte(bytes);
            AoHoldFixedCurrent = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            AoHoldTest = (AoHoldTestType)ExtractByte(bytes);

            ExtractComStat(bytes);
        }
    }
}
